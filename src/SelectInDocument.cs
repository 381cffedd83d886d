using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Rhino;
using System;
using GH_IO.Serialization;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Sasquatch
{
    /// <summary>
    /// SelectInDocument component.
    /// </summary>
    public class SelectInDocument : GH_Component
    {
        private RhinoDoc RhinoDocument;
        /// <summary>
        /// Public so that Write and Read can save it with the definition; it is set from the
        /// context menu.
        /// </summary>
        public bool unselect;
        
        /// <summary>
        /// Initializes a new instance of the SelectInDocument class.
        /// </summary>
        public SelectInDocument()
          : base("Select In Document", "Select", "Selects objects in Rhino Document if they are referenced objects.", "Sasquatch", "Utilities")
        {
            this.RhinoDocument = RhinoDoc.ActiveDoc;
            unselect = false;
        }

        public override bool Write(GH_IWriter writer)
        {
            // The key must match the one in Read, or saved files lose the setting.
            writer.SetBoolean("unselectSelInDoc", unselect);

            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            reader.TryGetBoolean("unselectSelInDoc", ref unselect);

            return base.Read(reader);
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {

            base.AppendAdditionalMenuItems(menu);

            Menu_AppendItem(menu, "De-select currently selected objects before selecting new objects", Menu_UnselectClicked, true, unselect);

        }

        private void Menu_UnselectClicked(object sender, EventArgs e)
        {
            // Recorded before the change so that undo restores the previous menu state.
            RecordUndoEvent("Select Setting");
            unselect = !unselect;
        }


        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometry Object", "O", "Geometry object to select in active document.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Select", "S", "Set to true to select geometry", GH_ParamAccess.item);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBooleanParameter("Ran", "R", "True if the component ran sucessfully. Doesn't necissarily mean geometry was selected if the geometry could not be found or was hidden", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            //Handle Input
            IGH_GeometricGoo geomObj = null;
            // A missing object is not fatal here; only the Select input is required.
            var result = DA.GetData(0, ref geomObj);
            var toggle = false;
            if (!DA.GetData(1, ref toggle)) { return; }
            RhinoDocument = RhinoDoc.ActiveDoc;

            // Clearing only on the first iteration stops later items in the same solve from
            // undoing earlier selections.
            if(unselect && toggle && DA.Iteration == 0)
            {
                RhinoDocument.Objects.UnselectAll();
            }

            if (toggle)
            {
                if (result)
                {
                    // The selection depends on ReferenceID, so only referenced geometry can be
                    // matched to a document object.
                    RhinoDocument.Objects.Select(geomObj.ReferenceID);
                }
            }

            // Handle Output
            var output = false;
            // Ran mirrors the Select input and not whether anything was selected.
            if (toggle)
                output = true;

            DA.SetData(0, output);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resource.SelectObjects;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("375058cf-ab10-470c-97c3-5cc065eb05e5"); }
        }
    }
}
