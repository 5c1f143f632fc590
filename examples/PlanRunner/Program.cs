using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace SpacePlanner.Examples
{
    /// <summary>
    /// Does the host's part for a plan file: opens it as the active drawing, places a Layer Picker,
    /// a Wall Creator and a Room Generator wired to it, clicks All on the picker, prints the walls
    /// and rooms, and saves the canvas as a PNG.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: PlanRunner.exe plan.txt [canvas.png]");
                return 2;
            }
            string png = args.Length > 1 ? args[1] : "canvas.png";
            var doc = RhinoDoc.Open(Path.GetFileName(args[0]));
            double thickness = 0.5, offset = 0;
            Layer layer = null;
            foreach (string raw in File.ReadAllLines(args[0]))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[")) layer = doc.Layers.FindIndex(doc.Layers.Add(line.Trim('[', ']'), Color.Black));
                else if (line.StartsWith("thickness ")) thickness = Number(line.Substring(10));
                else if (line.StartsWith("offset ")) offset = Number(line.Substring(7));
                else
                {
                    var points = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(p => p.Split(',')).Select(p => new Point3d(Number(p[0]), Number(p[1]), 0)).ToArray();
                    Curve curve = points.Length == 2 ? (Curve)new LineCurve(points[0], points[1]) : new PolylineCurve(points);
                    doc.Objects.AddCurve(curve, new ObjectAttributes { LayerIndex = layer.Index });
                }
            }

            var ghDoc = new GH_Document();
            var canvas = new GH_Canvas { Document = ghDoc };
            Instances.ActiveCanvas = canvas;
            var picker = new Comp_LayerPicker();
            ghDoc.AddObject(picker, true);
            var walls = Place(ghDoc, new Comp_CreateWall(), 0, picker, 2, thickness, offset);
            IGH_Component rooms = PlaceRoomGenerator(ghDoc, picker, thickness, offset);

            // Click All under the list, as a user would.
            canvas.Refresh();
            var all = new PointF(picker.Attributes.Bounds.Left + 12, picker.Attributes.Bounds.Bottom - 16);
            canvas.MouseDown(all, MouseButtons.Left);
            canvas.MouseUp(all, MouseButtons.Left);

            Console.WriteLine("Walls:");
            foreach (GH_Wall wall in (GH_Structure<GH_Wall>)walls.Params.Output[0].VolatileData)
            {
                string layerName = doc.Objects.FindId(wall.LocCrvId).Attributes.LayerIndex is int i ? doc.Layers.FindIndex(i).FullPath : "";
                Console.WriteLine("  wall {0} on {1}, thickness {2}: {3}", wall.Index, layerName, F(wall.WallThickness),
                    wall.WallBound == null ? wall.IsValidWhyNot : string.Join(" ", Vertices(wall.WallBound)));
            }
            if (rooms != null)
            {
                Console.WriteLine("Rooms:");
                foreach (var goo in rooms.Params.Output[0].VolatileData.Paths.SelectMany(p => rooms.Params.Output[0].VolatileData.get_Branch(p).Cast<IGH_Goo>()))
                {
                    var room = (GH_Room)goo;
                    Console.WriteLine("  {0}: {1} {2}, label at {3}", room.RM_Attribute.AttributeName, F(room.RM_Area), new DocProperty(doc).DocUnit, P(room.RM_LabelOrigin));
                }
            }

            canvas.Refresh();
            canvas.Image.Save(png, System.Drawing.Imaging.ImageFormat.Png);
            Console.WriteLine("Canvas saved to {0}", png);
            return 0;
        }

        /// <summary>Room Generator holds a WPF dialog, so it loads only where WPF does.</summary>
        private static IGH_Component PlaceRoomGenerator(GH_Document ghDoc, IGH_Param layers, double thickness, double offset)
        {
            try
            {
                return CreateRoomGenerator(ghDoc, layers, thickness, offset);
            }
            catch (Exception e) when (e is TypeLoadException || e is FileNotFoundException)
            {
                Console.WriteLine("Room Generator needs WPF, which does not load here ({0}); rooms are skipped.", e.GetType().Name);
                return null;
            }
        }

        private static IGH_Component CreateRoomGenerator(GH_Document ghDoc, IGH_Param layers, double thickness, double offset) =>
            Place(ghDoc, new Comp_RoomGen(), 120, layers, 1, thickness, offset);

        /// <summary>Places the component right of the picker, its layer input wired to the picker,
        /// and the thickness and offset inputs (from index thicknessInput) set.</summary>
        private static T Place<T>(GH_Document ghDoc, T component, float y, IGH_Param layers, int thicknessInput, double thickness, double offset) where T : GH_Component
        {
            component.Attributes.Pivot = new PointF(200, y);
            ((Param_Number)component.Params.Input[thicknessInput]).SetPersistentData(new GH_Number(thickness));
            ((Param_Number)component.Params.Input[thicknessInput + 1]).SetPersistentData(new GH_Number(offset));
            component.Params.Input[0].AddSource(layers);
            ghDoc.AddObject(component, true);
            return component;
        }

        private static double Number(string s) => double.Parse(s.Trim(), CultureInfo.InvariantCulture);
        private static string F(double v) => Math.Round(v, 6).ToString(CultureInfo.InvariantCulture);
        private static string P(Point3d p) => "(" + F(p.X) + "," + F(p.Y) + ")";
        private static string[] Vertices(Curve c) =>
            Enumerable.Range(0, c.SpanCount + 1).Select(i => P(c.PointAt(i < c.SpanCount ? c.SpanDomain(i).T0 : c.Domain.T1))).ToArray();
    }
}
