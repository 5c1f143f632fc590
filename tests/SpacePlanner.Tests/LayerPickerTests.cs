/*
 * Drives the Layer Picker through a simulated host and canvas. A drawing with nested layers is
 * built and the picker is placed. Left clicks at the centres of computed rectangles then expand
 * rows, tick boxes and press the All, None and Refresh buttons, and each check reads the picker's
 * row list or casts its volatile data to a layer tree. The button rectangles are worked out from
 * the attributes' bounds, so they are only right once the picker has been placed and laid out.
 * Saving and reading back, switching the active document and the wall component's layer input are
 * covered as well.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Rhino;
using Xunit;

namespace SpacePlanner.Tests
{
    /// <summary>Jobs 1 to 4: the Layer Picker on the canvas and the layer parameter.</summary>
    public class LayerPickerTests
    {
        /// <summary>
        /// Layers are added in this order, and "::" nests a layer under the named parent. The
        /// picker therefore lists Walls, Inner, Outer, Furniture, with Inner and Outer as sublayers
        /// of Walls.
        /// </summary>
        private static Host Drawing(string name = "plan.3dm")
        {
            var host = new Host(name);
            host.Layer("Walls");
            host.Layer("Walls::Inner");
            host.Layer("Walls::Outer");
            host.Layer("Furniture");
            return host;
        }

        /// <summary>
        /// Rows are matched by leaf name ("Inner", not "Walls::Inner"), so names must be unique in
        /// the drawing; First throws when no row has the name.
        /// </summary>
        private static GH_Layer Row(Comp_LayerPicker picker, string name) => picker.LayerDataTree.First(l => l.LayerName == name);
        /// <summary>
        /// The cast throws if the volatile data is not a layer tree, so this only suits the
        /// picker's own output.
        /// </summary>
        private static GH_Structure<GH_Layer> Output(Comp_LayerPicker picker) => (GH_Structure<GH_Layer>)picker.VolatileData;
        private static string[] Names(IGH_Param param) => ((GH_Structure<GH_Layer>)param.VolatileData).Select(l => l.LayerName).ToArray();

        private static void Click(Host host, RectangleF target)
        {
            // Press and release happen at the same point, the rectangle's centre: a target at (10,
            // 20) sized 30 by 40 is clicked at (25, 40).
            var centre = new PointF(target.X + target.Width / 2, target.Y + target.Height / 2);
            host.Canvas.MouseDown(centre, MouseButtons.Left);
            host.Canvas.MouseUp(centre, MouseButtons.Left);
        }

        /// <summary>The All, None and Refresh buttons under the list, as the picker lays them out.</summary>
        private static RectangleF Button(Comp_LayerPicker picker, string name)
        {
            var b = picker.Attributes.Bounds;
            // The buttons form one row 20 high whose bottom is 6 above the component's bottom
            // edge, inside a board inset 6 from each side; top works out to Bottom - 26.
            float boardLeft = b.Left + 6, boardRight = b.Right - 6, top = b.Bottom - 6 - 20 - 3 + 3;
            // All and None share what is left of the board after the 20-wide Refresh button and
            // two 3-wide gaps. Bounds from 0 to 200 give a board of 6 to 194 and (188 - 26) / 2 +
            // 6 = 87, so All spans 6 to 87, None 90 to 171 and Refresh 174 to 194.
            float allRight = (boardRight - boardLeft - 20 - 6) / 2 + boardLeft;
            switch (name)
            {
                case "All": return RectangleF.FromLTRB(boardLeft, top, allRight, top + 20);
                case "None": return RectangleF.FromLTRB(allRight + 3, top, boardRight - 23, top + 20);
                // Any name other than All or None falls through to Refresh.
                default: return RectangleF.FromLTRB(boardRight - 20, top, boardRight, top + 20);
            }
        }

        [Fact]
        public void PlacedPickerListsEveryLayerWithSublayersFoldedUnderTheirParent()
        {
            using (var host = Drawing())
            {
                var picker = host.Place(new Comp_LayerPicker());

                // Sublayers keep only their leaf name and an indent of 1, and they follow their
                // parent directly; only Walls reports sublayers.
                var rows = picker.LayerDataTree.Select(l => (l.LayerName, l.IndentMultiplier, l.HasSubLayers)).ToList();
                Assert.Equal(new[] { ("Walls", 0, true), ("Inner", 1, false), ("Outer", 1, false), ("Furniture", 0, false) }, rows);
                // Rows start collapsed, so only top-level layers are visible.
                var shown = picker.LayerDataTree.Where(l => l.IsVisible(picker.LayerDataTree)).Select(l => l.LayerName);
                Assert.Equal(new[] { "Walls", "Furniture" }, shown);
                // Nothing is ticked when the picker is placed, so its output is empty.
                Assert.True(Output(picker).IsEmpty);
            }
        }

        [Fact]
        public void MouseExpandsTicksAndScrollsTheList()
        {
            using (var host = Drawing())
            {
                var picker = host.Place(new Comp_LayerPicker());

                Click(host, Row(picker, "Walls").ExpandCollapseBounds);
                // The canvas is redrawn before Inner's bounds are read; its checkbox then sits to
                // the right of its parent's, which shows the indent.
                host.Canvas.Refresh();
                Assert.True(Row(picker, "Inner").IsVisible(picker.LayerDataTree));
                Assert.True(Row(picker, "Inner").CheckBoxBounds.Left > Row(picker, "Walls").CheckBoxBounds.Left);

                // Ticking a parent ticks its sublayers too. Top-level layers go in branch {0} and
                // the sublayers of the first top-level layer in {0;0}.
                Click(host, Row(picker, "Walls").CheckBoxBounds);
                Assert.Equal(new[] { "{0}", "{0;0}" }, Output(picker).Paths.Select(p => p.ToString()));
                Assert.Equal(new[] { "Walls", "Inner", "Outer" }, Output(picker).Select(l => l.LayerName));

                // With one sublayer unticked, the parent is partly checked but stays in the output
                // beside the sublayer that is still ticked.
                Click(host, Row(picker, "Inner").CheckBoxBounds);
                Assert.Equal(CheckFlag.CheckedSome, Row(picker, "Walls").CheckFlag(picker.LayerDataTree));
                Assert.Equal(new[] { "Walls", "Outer" }, Output(picker).Select(l => l.LayerName));

                Click(host, Button(picker, "None"));
                Assert.True(Output(picker).IsEmpty);
                Click(host, Button(picker, "All"));
                // All ticks all four layers, sublayers included.
                Assert.Equal(4, Output(picker).DataCount);

                Click(host, Row(picker, "Walls").ExpandCollapseBounds);
                host.Canvas.Refresh();
                // Collapsing hides the sublayer again.
                Assert.False(Row(picker, "Inner").IsVisible(picker.LayerDataTree));

                // Twenty layers added after placement show up once Refresh is clicked, and they
                // make the list long enough to need scrolling.
                for (int i = 0; i < 20; i++) host.Layer("Level " + i);
                Click(host, Button(picker, "Refresh"));
                Assert.Contains(picker.LayerDataTree, l => l.LayerName == "Level 19");

                // Drag the scroll grip (at the top of the bar on the board's right edge) down.
                float top = Row(picker, "Walls").CheckBoxBounds.Top;
                // The grip sits 5 in from the board's right edge and 25 below the component's top.
                // Dragging it 60 down scrolls the list, so the scroll ratio turns positive and the
                // Walls row moves up.
                var grip = new PointF(picker.Attributes.Bounds.Right - 6 - 5, picker.Attributes.Bounds.Top + 25);
                host.Canvas.MouseDown(grip, MouseButtons.Left);
                host.Canvas.MouseMove(new PointF(grip.X, grip.Y + 60), MouseButtons.Left);
                host.Canvas.MouseUp(new PointF(grip.X, grip.Y + 60), MouseButtons.Left);
                host.Canvas.Refresh();
                Assert.True(((Attr_LayerPicker)picker.Attributes).ScrollRatio > 0);
                Assert.True(Row(picker, "Walls").CheckBoxBounds.Top < top);
            }
        }

        [Fact]
        public void SavedTicksComeBackOnlyInTheSameDrawing()
        {
            using (var host = Drawing())
            {
                // Furniture ticked and Walls expanded are written to an archive and kept as XML
                // text.
                var picker = host.Place(new Comp_LayerPicker());
                Click(host, Row(picker, "Walls").ExpandCollapseBounds);
                Click(host, Row(picker, "Furniture").CheckBoxBounds);
                var archive = new GH_Archive();
                picker.Write(archive.CreateTopLevelNode("Layer Picker"));
                string saved = archive.Serialize_Xml();

                // Reopen reads whatever XML saved holds at the time of the call into a new picker
                // and places it. Because the local function captures saved, reassigning saved
                // below changes what later calls read.
                Comp_LayerPicker Reopen()
                {
                    var file = new GH_Archive();
                    file.Deserialize_Xml(saved);
                    var copy = new Comp_LayerPicker();
                    copy.Read(file.GetRootNode);
                    return host.Place(copy, 200);
                }

                // Read back in the same drawing, the tick, the expansion and the output all
                // return.
                var same = Reopen();
                Assert.True(Row(same, "Furniture").IsChecked);
                Assert.True(Row(same, "Walls").IsExpanded);
                Assert.Equal(new[] { "Furniture" }, Output(same).Select(l => l.LayerName));

                // The same layers in a drawing saved under another name get nothing.
                host.Doc.SaveAs("copy.3dm");
                var other = Reopen();
                Assert.DoesNotContain(other.LayerDataTree, l => l.IsChecked || l.IsExpanded);

                // Written again after the drawing got its name, the ticks come back in it.
                archive = new GH_Archive();
                picker.Write(archive.CreateTopLevelNode("Layer Picker"));
                saved = archive.Serialize_Xml();
                Assert.True(Row(Reopen(), "Furniture").IsChecked);
            }
        }

        [Fact]
        public void PickerFollowsTheActiveDocumentUnticked()
        {
            using (var host = Drawing())
            {
                var picker = host.Place(new Comp_LayerPicker());
                Click(host, Row(picker, "Furniture").CheckBoxBounds);

                // Opening a second drawing makes it active, and the picker empties at once, before
                // that drawing has any layers.
                var second = RhinoDoc.Open("second.3dm");
                Assert.Empty(picker.LayerDataTree);
                second.Layers.Add("Site", Color.Green);
                RhinoDoc.ActiveDoc = host.Doc;

                // Back in the first drawing, the picker lists its four layers again but the
                // earlier tick on Furniture is gone. Site belongs only to the second drawing and
                // is not listed.
                Assert.Equal(4, picker.LayerDataTree.DataCount);
                Assert.DoesNotContain(picker.LayerDataTree, l => l.IsChecked);
                Assert.True(Output(picker).IsEmpty);
            }
        }

        [Fact]
        public void LayerParameterPicksFromAPickerAndFollowsItsLayers()
        {
            using (var host = Drawing())
            {
                var walls = host.Place(new Comp_CreateWall(), 400, 300);
                // The menu of the wall component's first input offers an item that creates a
                // picker and wires it in.
                var input = walls.Params.Input[0];
                var menu = new ToolStripDropDown();
                input.AppendMenuItems(menu);
                menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "Pick Layer(s) from Layer Picker Component").PerformClick();

                var picker = host.GhDoc.Objects.OfType<Comp_LayerPicker>().Single();
                // The new picker is placed 170 to the left of and 125 above the input's pivot, and
                // it becomes the input's only source.
                Assert.Equal(new PointF(input.Attributes.Pivot.X - 170, input.Attributes.Pivot.Y - 125), picker.Attributes.Pivot);
                Assert.Same(picker, input.Sources.Single());

                Click(host, Row(picker, "Walls").CheckBoxBounds);
                // Ticking Walls in the picker flows into the input as Walls and both of its
                // sublayers.
                Assert.Equal(new[] { "Walls", "Inner", "Outer" }, Names(input));

                // Renaming Furniture, which is not picked, starts no new solution; renaming the
                // picked Inner starts exactly one.
                int solutions = host.GhDoc.SolutionCount;
                host.Doc.Layers.First(l => l.Name == "Furniture").Name = "Desks";
                Assert.Equal(solutions, host.GhDoc.SolutionCount);
                host.Doc.Layers.First(l => l.Name == "Inner").Name = "Core";
                Assert.Equal(solutions + 1, host.GhDoc.SolutionCount);

                // After the drawing closes, the layers the input refers to can no longer be found,
                // and the input reports this as a warning.
                host.Doc.Close();
                Click(host, Button(picker, "All"));
                Assert.Contains("Referenced Layer(s) could not be found in Rhino Document",
                    ((GH_ActiveObject)input).RuntimeMessages(GH_RuntimeMessageLevel.Warning));
            }
        }

        [Fact]
        public void OutputPathsAreDenseAndCollapsedAncestorsHideRows()
        {
            using (var host = new Host())
            {
                // Two levels under A and one under D give three depths of branch path.
                foreach (var path in new[] { "A", "A::B", "A::B::C", "D", "D::E" }) host.Layer(path);
                var picker = host.Place(new Comp_LayerPicker());
                Click(host, Button(picker, "All"));

                // Each branch is printed as its path, a colon and its layer names, e.g. "{0;0}:B".
                var branches = Output(picker).Paths.Select(p => p + ":" + string.Join(",", Output(picker).get_Branch(p).Select(l => l.LayerName)));
                // Paths count children within their parent. A and D are top-level in {0}, B as A's
                // first child goes in {0;0}, and C under B in {0;0;0}. E, the first child of D
                // (the second top-level layer), goes in {0;1}.
                Assert.Equal(new[] { "{0}:A,D", "{0;0}:B", "{0;0;0}:C", "{0;1}:E" }, branches);

                // C shows only when both A and B are expanded.
                Row(picker, "B").IsExpanded = true;
                Assert.False(Row(picker, "C").IsVisible(picker.LayerDataTree));
                Row(picker, "A").IsExpanded = true;
                Assert.True(Row(picker, "C").IsVisible(picker.LayerDataTree));

                // A parent unticked over a ticked sublayer is partly checked as well.
                Click(host, Button(picker, "None"));
                // Setting IsChecked directly, without a click, still counts toward the parent. A
                // has nothing ticked anywhere below it, so it stays unchecked.
                Row(picker, "E").IsChecked = true;
                Assert.Equal(CheckFlag.CheckedSome, Row(picker, "D").CheckFlag(picker.LayerDataTree));
                Assert.Equal(CheckFlag.Unchecked, Row(picker, "A").CheckFlag(picker.LayerDataTree));
            }
        }
    }
}
