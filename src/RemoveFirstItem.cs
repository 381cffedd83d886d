/*
 * Removes a given number of items from the front of a list of any data and outputs the rest,
 * leaving the list whole when the count is zero or negative.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;

using System.Drawing;


namespace Sasquatch
{
    public class RemoveFirstItem : GH_Component
    {
        public RemoveFirstItem()
          : base("Remove First Item", "ReFirst", "Removes the first items from a list", "Sasquatch", "Utilities")
        {
        }

        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.secondary;
            }
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("List", "L", "List to remove items from.", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Number of Items", "I", "Number of items to remove. Default is 1", GH_ParamAccess.item, 1);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("List", "L", "List with items removed.", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Items are read as plain objects, so data of any type passes through unchanged.
            List<object> list = new List<object>();
            // With no list data, the solve ends here and nothing is output.
            if (!DA.GetDataList(0, list))
            {
                return;
            }

            int count = 1;
            if (!DA.GetData(1, ref count))
            {
                return;
            }

            if (list.Count != 0 && list != null)
            {
                // Clamp so asking for more items than exist empties the list instead of throwing,
                // e.g. 5 items with count 8 removes 5.
                if (list.Count < count)
                    count = list.Count;

                // A negative count removes nothing.
                list.RemoveRange(0, Math.Max(count, 0));
            }
            // An empty input list comes out empty, and with a zero or negative count the list
            // comes out whole.
            DA.SetDataList(0, list);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resource.RemoveFirstItem;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("84566cf9-e04a-45ff-ba4c-3403d91b45a4"); }
        }
    }
}
