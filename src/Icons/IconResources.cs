using System.Drawing;

namespace SpacePlanner.Icons
{
    /// <summary>
    /// Icons shown for the library, its components and parameters. The art is not part of the
    /// source, so each icon is a blank 24x24 placeholder.
    /// </summary>
    public static class IconResources
    {
        private static Bitmap Blank() => new Bitmap(24, 24);

        public static Bitmap Icon_Comp_SpaceGenerator => Blank();
        public static Bitmap Icon_Comp_Wall => Blank();
        public static Bitmap Icon_Comp_LayerPicker => Blank();
        public static Bitmap Icon_Param_Layer => Blank();
        public static Bitmap Icon_Param_Hatch => Blank();
        public static Bitmap Icon_Param_TextEntity => Blank();
    }
}
