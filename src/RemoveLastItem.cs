/*
 * Removes a given number of items from the end of a list of any data. It reverses the list,
 * removes items from the front, and reverses the list back, so the kept items stay in their
 * original order.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using System.Drawing;

namespace Sasquatch
{
    public class RemoveLastItem : GH_Component
    {
        public RemoveLastItem()
          : base("Remove Last Item", "ReLast", "Removes the last items from a list", "Sasquatch", "Utilities")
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
            List<object> list = new List<object>();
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
                // After reversing, the last items sit at the front, so the same RemoveRange from
                // index 0 takes them; e.g. [a, b, c, d] with count 1 becomes [d, c, b, a], then
                // [c, b, a], then [a, b, c].
                list.Reverse();

                // Clamp so asking for more items than exist empties the list, e.g. 3 items with
                // count 10 removes all 3.
                if (list.Count < count)
                    count = list.Count;

                // A negative count removes nothing.
                list.RemoveRange(0, Math.Max(count, 0));
                list.Reverse();
            }
            // An empty input list, or a count of zero or less, comes out unchanged.
            DA.SetDataList(0, list);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resource.RemoveLastItem;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("6e7217aa-a1cc-4e72-9c31-8f1af66efd7e"); }
        }
    }
}
