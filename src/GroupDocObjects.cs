using Grasshopper.Kernel;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Collections;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel.Types;

namespace Sasquatch
{
    /// <summary>
    /// GroupDocObjects component.
    /// </summary>
    public class GroupDocObjects : GH_Component
    {
        private RhinoDoc RhinoDocument;

        /// <summary>
        /// Initializes a new instance of the GroupDocObjects class.
        /// </summary>
        public GroupDocObjects()
          : base("Group Document Objects", "GroupObjs", "Groups lists of geometry within the document if the geometry is referenced geometry.", "Sasquatch", "Utilities")
        {
            this.RhinoDocument = RhinoDoc.ActiveDoc;
        }
        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometry Objects", "O", "List of geometry objects to gorup in active document.", GH_ParamAccess.list);
            pManager.AddBooleanParameter("Activate", "A", "Set to true to activate grouping", GH_ParamAccess.item);
        }
        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBooleanParameter("Ran", "R", "True if the component ran sucessfully. Doesn't necissarily mean geometry was grouped if the geometry could not be found", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var inputGeom = new List<IGH_GeometricGoo>();

            if (!DA.GetDataList(0, inputGeom)) { return; }
            var activeVal = false;
            if (!DA.GetData(1, ref activeVal)) { return; }
            
            if (activeVal)
            {
                RhinoDocument = RhinoDoc.ActiveDoc;
                var objGuid = new List<Guid>();
                // ReferenceID is only meaningful for geometry referenced from the document; for
                // other geometry it does not point to any object in the document.
                foreach (var g in inputGeom)
                    if (g != null)
                        objGuid.Add(g.ReferenceID);
                // Each solve with Activate true adds a new group, so repeated solves create
                // repeated groups.
                RhinoDocument.Groups.Add(objGuid);
            }

            // Ran only echoes Activate; it does not report whether the group was created.
            var outputBool = false;
            if (activeVal)
                outputBool = true;
            DA.SetData(0, outputBool);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resource.GroupInDocument;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("5d24a166-0148-48a6-9343-d92f74b81c50"); }
        }
    }
}
