using Grasshopper.Kernel;
using Rhino;
using Rhino.DocObjects;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
namespace Sasquatch
{
    /// <summary>
    /// FindReplaceText Component
    /// </summary>
    public class FindReplaceText : GH_Component
    {    
        /// <summary>
        /// Initializes a new instance of the FindReplaceText class.
        /// </summary>
        public FindReplaceText()
          : base("Replace Text List", "FindReplace", "A list compatible componet for finding and replacing text", "Sasquatch", "Utilities")
        {

        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;
        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Text", "T", "Text to operate on.", GH_ParamAccess.item);
            pManager.AddTextParameter("Find", "F", "Text to find", GH_ParamAccess.list);
            pManager.AddTextParameter("Replace", "R", "Text to replace", GH_ParamAccess.list);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Resulting Text", "T", "Text with matcing strings replaced", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var text = "";
            // The component outputs nothing unless the text and both lists are supplied.
            if (!DA.GetData(0, ref text)) { return; }
            var findInput = new List<string>();
            if (!DA.GetDataList(1, findInput)) { return; }
            var replaceInput = new List<string>();
            if (!DA.GetDataList(2, replaceInput)) { return; }

            // Only pairs present in both lists are applied, so extra Find or Replace entries are
            // ignored and unequal lengths never throw.
            var pairCount = Math.Min(findInput.Count, replaceInput.Count);
            var newString = text;
            for (int i = 0; i < pairCount; i++)
            {
                // Each replacement runs on the output of the previous one, so order matters: with
                // Find "a","b" and Replace "b","c", the text "a" becomes "c". An empty Find
                // text matches nothing, so its pair is skipped.
                if (string.IsNullOrEmpty(findInput[i]))
                    continue;
                newString = text.Replace(findInput[i], replaceInput[i]);
                text = newString; // Update original string to allow for compounded strings
            }
            
            // When both lists are empty the input text passes through unchanged.
            DA.SetData(0, newString);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resource.FindReplaceText;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("aacc6740-f20d-48a8-a54a-a092c300f66a"); }
        }
    }
}
