/*
 * Logs each mouse-down canvas location and each key-down key to the Rhino command line. After
 * logging, it passes both events to the default component handling, so the component behaves as
 * usual apart from the log output.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;

using Rhino;
using Rhino.Geometry;

namespace SpacePlanner
{
    public class Attr_SpaceGenerator : GH_ComponentAttributes
    {
        public

        Attr_SpaceGenerator(IGH_Component owner) : base(owner)
        {
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Writes the canvas coordinates of each click.
            RhinoApp.WriteLine("mouse down, {0}", e.CanvasLocation.ToString());

            return base.RespondToMouseDown(sender, e);
        }

        public override GH_ObjectResponse RespondToKeyDown(GH_Canvas sender, System.Windows.Forms.KeyEventArgs e)
        {
            RhinoApp.WriteLine("key down, {0}", e.KeyData.ToString());
            return base.RespondToKeyDown(sender, e);
        }
    }
}
