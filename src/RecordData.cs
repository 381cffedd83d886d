using Grasshopper.Kernel;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Sasquatch
{
    /// <summary>
    /// RecordData component.
    /// </summary>
    public class RecordData : GH_Component
    {
        // For setting outputs on repeated solve in non list manner
        private List<List<Object>> recordedData;
        /// <summary>
        /// The toggle fields hold last solve's input values, which AfterSolveInstance syncs, so a
        /// solve can detect rising and falling edges.
        /// </summary>
        private bool resetToggle;
        private bool reset;
        private bool recordToggle;
        private bool record;
        private bool recOnResetToggle;
        private bool recOnReset;


        /// <summary>
        /// Initializes a new instance of the RecordData class.
        /// </summary>
        public RecordData()
          : base("Record Data", "Record", "Records Data", "Sasquatch", "Utilities")
        {
            this.recordedData = new List<List<object>>();
            this.resetToggle = false;
            this.reset = false;
            this.recordToggle = false;
            this.record = false;
            // These start true to match the default of the Record First Data on Reset input, so no
            // change is detected on the first solve.
            this.recOnResetToggle = true;
            this.recOnReset = true;
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;
        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Data", "D", "Data to Record", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Record", "S", "True to Start Recording", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("Reset", "R", "True to reset data", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Record First Data on Reset", "F", "True to record first set of data immediately after reset. False records next update to data", GH_ParamAccess.item, true);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Recorded Data", "D", "Recorded Data", GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            //Handle Input
            var data = new object();
            if (!DA.GetData(0, ref data)) { return; }
            if (!DA.GetData(1, ref record)) { return; }
            if (!DA.GetData(2, ref reset)) { return; }
            if (!DA.GetData(3, ref recOnReset)) { return; }

            var index = DA.Iteration;



            // Clearing happens only at iteration 0 so a reset empties every branch once and not
            // each time it is revisited.
            if (reset && index == 0)
            {
                this.recordedData.Clear();
                this.recordedData.TrimExcess();
            }

            // One recorded list is kept per iteration; lists are added so that the index is always
            // in range.
            if (index >= recordedData.Count)
            {
                var missing = index + 1 - recordedData.Count;
                for (int i = 0; i < missing; i++)
                {
                    recordedData.Add(new List<Object>());
                }
            }

            // Data is recorded in two cases: right after reset goes back to false when recording
            // on reset is enabled, or when recording is on and no reset is active or has just
            // ended.
            if ((recOnReset && resetToggle && !reset) || (record && !resetToggle && !reset))
            {
                // A solve in which the on-reset setting has just changed records nothing.
                if (recOnReset == recOnResetToggle)
                {
                    // When the on-reset setting is off, the solve in which Record toggles is
                    // skipped, so recording starts on the next data change.
                    if ((record == recordToggle) || recOnReset)
                        recordedData[index].Add(data);
                }
            }

            //Handle Output
            DA.SetDataList(0, recordedData[index]);
        }

        protected override void AfterSolveInstance()
        {
            // Runs once after all iterations, so every iteration of a solve compares against the
            // same previous values.
            if (reset != resetToggle)
                resetToggle = !resetToggle;
            if (record != recordToggle)
                recordToggle = !recordToggle;
            if (recOnReset != recOnResetToggle)
                recOnResetToggle = !recOnResetToggle;
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resource.RecordData;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("03d0617e-c042-42fc-982c-eb4d1da84d32"); }
        }
    }
}
