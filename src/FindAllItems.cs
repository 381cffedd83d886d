/*
 * Outputs every index in a list whose item equals a search item. The search item and each list
 * entry both pass through ConvertGoo, which unwraps Grasshopper data into a plain bool, int,
 * double, Complex, string, DateTime, Color or Guid where a cast succeeds, so the comparison runs
 * on the underlying values. An entry matches only when its converted type and value both equal
 * those of the search item.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using System.Drawing;

namespace Sasquatch
{
    public class FindAllItems : GH_Component
    {
        public FindAllItems()
          : base("Find All Items", "FindAll", "Returns the index of all items matching an item being searched for in a list.", "Sasquatch", "Utilities")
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
            pManager.AddGenericParameter("List", "L", "List to search.", GH_ParamAccess.list);
            pManager.AddGenericParameter("Item", "I", "Item to search for.", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Item Indeces", "I", "All indeces of items in list", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<IGH_Goo> list = new List<IGH_Goo>();
            if (!DA.GetDataList(0, list))
            {
                return;
            }

            IGH_Goo item = null;
            if (!DA.GetData(1, ref item))
            {
                return;
            }

            dynamic compare = ConvertGoo(item);
            List<int> indexList = new List<int>();
            if (list.Count > 0)
                for (int i = 0; i < list.Count; i++)
                {
                    // A null item matches nothing.
                    if (list[i] == null)
                        continue;
                    dynamic current = ConvertGoo(list[i]);
                    // The type check runs first and && stops on a mismatch, so an int 1 never
                    // matches a double 1.0, which dynamic == alone would treat as equal, and a
                    // string is never compared with a number, which dynamic == would reject with a
                    // runtime binder error.
                    if (current.GetType() == compare.GetType() && current == compare)
                    {
                        indexList.Add(i);
                    }
                }
            // An empty list, or a list with no match, gives an empty output list.
            DA.SetDataList(0, indexList);
        }

        /// <summary>
        /// Tries the casts in a fixed order and returns the first that succeeds, so the order
        /// decides which type a value is compared as; when no cast succeeds, the goo wrapper itself
        /// is returned and compared through its own == operator.
        /// </summary>
        public object ConvertGoo(IGH_Goo goo)
        {
            bool tempBool;
            if (goo.CastTo(out tempBool))
                return tempBool;

            int tempInt;
            if (goo.CastTo(out tempInt))
                return tempInt;

            double tempDub;
            if (goo.CastTo(out tempDub))
                return tempDub;

            Complex tempComplex;
            if (goo.CastTo(out tempComplex))
                return tempComplex;

            string tempString;
            if (goo.CastTo(out tempString))
                return tempString;

            DateTime tempDateTime;
            if (goo.CastTo(out tempDateTime))
                return tempDateTime;

            System.Drawing.Color tempColor;
            if (goo.CastTo(out tempColor))
                return tempColor;

            Guid tempGuid;
            if (goo.CastTo(out tempGuid))
                return tempGuid;            

            return goo;
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resource.FindAllItems;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("612f03b9-9594-4046-922b-b845ca7975a9"); }
        }
    }
}
