using Grasshopper.Kernel;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Drawing;
using System.Linq;

namespace Sasquatch
{
    /// <summary>
    /// RenameBlock Component
    /// </summary>
    public class RenameBlock : GH_Component
    {
        private RhinoDoc RhinoDocument;

        /// <summary>
        /// Initializes a new instance of the RenameBlock class.
        /// </summary>
        public RenameBlock()
          : base("Rename Block", "RenameBlk", "Renames blocks inside the active document.", "Sasquatch", "Utilities")
        {
            this.RhinoDocument = RhinoDoc.ActiveDoc;
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Original Name", "O", "Name of the block to change.", GH_ParamAccess.item);
            pManager.AddTextParameter("New Name", "N", "New Name of block instance.", GH_ParamAccess.item);
            pManager.AddTextParameter("New Description", "D", "Optional description of block. If nothing is input here, the original description will be used", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Activate", "A", "Set to True to activate block renaming.", GH_ParamAccess.item);

            // Only the description is optional; a missing name or activation stops the solve.
            pManager[2].Optional = true;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBooleanParameter("Ran", "R", "Set to true if renaming succeeded", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            //Handle Input
            string key = null;
            if (!DA.GetData(0, ref key)) { return; }
            string newName = null;
            if (!DA.GetData(1, ref newName)) { return; }
            string newDescription = null;
            // GetData returns false when no description is given, and then the existing
            // description is kept.
            bool newDescThere = DA.GetData(2, ref newDescription);
            bool activation = false;
            if (!DA.GetData(3, ref activation)) { return; }
            
            
            RhinoDocument = RhinoDoc.ActiveDoc;
            // Find looks up the definition by its name; an unknown name produces false.
            InstanceDefinition instanceDef = RhinoDocument.InstanceDefinitions.Find(key);

            // Ran stays false whenever Activate is false, even when the block exists.
            bool changeStatus = false;
            if (instanceDef == null)
                changeStatus = false;
            else if (activation && newDescThere)
                changeStatus = RhinoDocument.InstanceDefinitions.Modify(instanceDef, newName, newDescription, true);
            else if (activation && !newDescThere)
                changeStatus = RhinoDocument.InstanceDefinitions.Modify(instanceDef, newName, instanceDef.Description, true);

            DA.SetData(0, changeStatus);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resource.RenameBlock;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("d621bb04-437e-4a57-8456-6b5f7a206abf"); }
        }
    }
}
