using System;
using Grasshopper.Kernel;

namespace SpacePlanner
{
    /// <summary>
    /// Assembly description that Grasshopper reads to list this library.
    /// </summary>
    public class SpacePlannerInfo : GH_AssemblyInfo
    {
        public override string Name => "SpacePlanner";

        //Return a 24x24 pixel bitmap to represent this GHA library.
        public override System.Drawing.Bitmap Icon => Icons.IconResources.Icon_Comp_SpaceGenerator;

        //Return a short string describing the purpose of this GHA library.
        public override string Description => "This plugin streamlines architectural planning and design with an efficient way to create color-coded plan layouts complete with room labels and areas.";

        /// <summary>
        /// Grasshopper identifies the library by this Id. Changing it makes the library appear to
        /// be a different plug-in.
        /// </summary>
        public override Guid Id => new Guid("f58b9371-076c-4c3c-851e-b22181776904");

        //Return a string identifying you or your company.
        public override string AuthorName => "Jane Doe";

        //Return a string representing your preferred contact details.
        public override string AuthorContact => "jane.doe@mail.example";
    }
}
