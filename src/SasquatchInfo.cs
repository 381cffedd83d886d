/*
 * Supplies the metadata Grasshopper reads when it loads the assembly: display name, icon,
 * description, identity and author contact. Each one is a fixed value returned from a read-only
 * property override.
 */
using System;
using System.Drawing;

using Grasshopper.Kernel;

namespace Sasquatch
{
    public class SasquatchInfo : GH_AssemblyInfo
    {
        public override string Name
        {
            get
            {
                return "Sasquatch";
            }
        }
        public override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resource.Sasquatch;
            }
        }

        public override string Description
        {
            get
            {
                return "Assorted general-purpose tools for Grasshopper";
            }
        }
        /// <summary>
        /// Grasshopper identifies the plugin by this value, so it must stay the same across builds
        /// for existing definitions to keep resolving it.
        /// </summary>
        public override Guid Id
        {
            get
            {
                return new Guid("d245ad73-c64f-494b-90c5-026bd3de00a2");
            }
        }

        public override string AuthorName
        {
            get
            {
                return "Jordan Example, Example Design Studio";
            }
        }

        public override string AuthorContact
        {
            get
            {
                return "author@studio.example";
            }
        }
    }
}
