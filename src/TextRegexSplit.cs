/*
 * Grasshopper component that splits one text with a .NET regular expression and outputs the pieces
 * as a list. Both inputs must be present, or nothing is output.
 */
using System;
using System.Text.RegularExpressions;

using Grasshopper.Kernel;

namespace Sasquatch
{
    public class TextRegexSplit : GH_Component
    {
        public TextRegexSplit()
          : base("Text Regex Split", "RegexSplit",
              "Split text with a text pattern.", "Sasquatch", "Utilities")
        {
        }

        /// <summary>
        /// Secondary exposure puts the component in the second group of its panel.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Text", "T", "Text to split.", GH_ParamAccess.item);
            pManager.AddTextParameter("Pattern", "P", "Pattern to use for text splitting.", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Text Result", "T", "Split text result", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string text = "";
            if (!DA.GetData(0, ref text)) { return; }
            string pattern = "";
            if (!DA.GetData(1, ref pattern)) { return; }

            // Regex.Split cuts at every match: "a1b22c" with \d+ gives a, b, c. Capture groups
            // keep the matched text, so (\d) on "a1b" gives a, 1, b. Adjacent matches, or matches
            // at either end, produce empty strings.
            DA.SetDataList(0, Regex.Split(text, pattern));
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resource.TextRegexSplit;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("aa828814-7ee4-4e9a-b08a-e4b27212432f"); }
        }
    }
}
