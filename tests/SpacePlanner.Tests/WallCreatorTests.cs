/*
 * Builds Grasshopper documents through a test host and checks how the wall creator turns layer
 * curves into wall outlines. The Walls helper wires a layer picker into a creator with fixed
 * thickness and offset and clicks the picker. Each test then reads the flattened wall output and
 * checks corner vertices, areas and side curves against hand-worked geometry. Other tests cover
 * direct joining through the core class, per-branch thickness, and the warnings from empty inputs.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Xunit;

namespace SpacePlanner.Tests
{
    /// <summary>Job 5: Wall Creator fed by a Layer Picker with every layer ticked.</summary>
    public class WallCreatorTests
    {
        /// <summary>
        /// Thickness and offset are set as persistent data before the picker is wired to input 0
        /// and the creator is placed, so the first solve already sees them. The click lands 12
        /// right of the picker's left edge and 18 above its bottom, which these tests rely on to
        /// tick every layer.
        /// </summary>
        internal static Comp_CreateWall Walls(Host host, double thickness = 1, double offset = 0)
        {
            var picker = host.Place(new Comp_LayerPicker());
            var creator = new Comp_CreateWall();
            ((Param_Number)creator.Params.Input[2]).SetPersistentData(new GH_Number(thickness));
            ((Param_Number)creator.Params.Input[3]).SetPersistentData(new GH_Number(offset));
            creator.Params.Input[0].AddSource(picker);
            host.Place(creator, 300);
            var all = picker.Attributes.Bounds;
            host.Canvas.MouseDown(new PointF(all.Left + 12, all.Bottom - 18), MouseButtons.Left);
            host.Canvas.MouseUp(new PointF(all.Left + 12, all.Bottom - 18), MouseButtons.Left);
            return creator;
        }

        /// <summary>
        /// Flattens the output tree in branch order, so list indices follow curve order within each
        /// layer; the cast throws if the output holds anything but walls.
        /// </summary>
        private static List<GH_Wall> Output(Comp_CreateWall creator) => ((GH_Structure<GH_Wall>)creator.Params.Output[0].VolatileData).ToList();
        private static double Area(Curve c) => AreaMassProperties.Compute(c).Area;
        /// <summary>
        /// Takes each span's start point plus the curve's end point. A single line has one span and
        /// gives its two ends; a polyline gives its corners, and a closed one repeats its first
        /// point.
        /// </summary>
        private static IEnumerable<Point3d> Vertices(Curve c) => Enumerable.Range(0, c.SpanCount + 1).Select(i => c.PointAt(i < c.SpanCount ? c.SpanDomain(i).T0 : c.Domain.T1));
        /// <summary>
        /// Matches a vertex within 1e-6 of (x, y) on the plane z = 0.
        /// </summary>
        private static bool Has(Curve c, double x, double y) => Vertices(c).Any(p => p.DistanceTo(new Point3d(x, y, 0)) < 1e-6);

        [Fact]
        public void CornersTeesAndClosedOutlinesBecomeClosedWalls()
        {
            using (var host = new Host())
            {
                var layer = host.Layer("Walls");
                host.Curve(layer, 0, 0, 10, 0);
                host.Curve(layer, 0, 0, 0, 10);
                host.Curve(layer, 20, 0, 30, 0);
                host.Curve(layer, 25, 0, 25, 10);
                host.Curve(layer, 40, 0, 50, 0, 50, 10, 40, 10, 40, 0);
                var creator = Walls(host);

                var walls = Output(creator);
                // Six walls: two from the L, two from the T and two siblings from the closed
                // outline, in that order.
                Assert.Equal(6, walls.Count);
                Assert.All(walls, w => Assert.True(w.IsValid && w.WallBound.IsClosed));

                // L: two walls of area 10 sharing the mitre (-0.5,-0.5) - (0,0) - (0.5,0.5).
                foreach (var w in walls.Take(2))
                {
                    // A 10-long, 1-thick wall with a mitre at the origin is a trapezoid with sides
                    // 10.5 and 9.5, so its area is (10.5 + 9.5) / 2 × 1 = 10.
                    Assert.Equal(10, Area(w.WallBound), 6);
                    Assert.True(Has(w.WallBound, -0.5, -0.5) && Has(w.WallBound, 0, 0) && Has(w.WallBound, 0.5, 0.5));
                }
                // T: the stem's sides end on the face y = 0.5; the crossing wall is not cut.
                Assert.Equal(new[] { 0.5, 0.5 }, walls[3].OffsetedCurves.Select(c => c.PointAtStart.Y));
                // The crossing bar's second side still runs the full 10, showing that the stem's
                // end does not cut it.
                Assert.Equal(10, walls[2].OffsetedCurves[1].GetLength(), 9);
                // Closed outline: two siblings covering the ring 39.5..50.5 minus 40.5..49.5.
                Assert.Same(walls[5], walls[4].Sibling);
                // Ring area is 11² − 9² = 121 − 81 = 40.
                Assert.Equal(40, Area(walls[4].WallBound) + Area(walls[5].WallBound), 6);

                var pipeline = new DisplayPipeline();
                ((IGH_PreviewObject)creator.Params.Output[0]).DrawViewportWires(new GH_PreviewArgs(host.Doc, host.Doc.Views.ActiveView.MainViewport, pipeline));
                // One deep-pink curve record is expected per wall.
                Assert.Equal(6, pipeline.Records.Count(r => r.Kind == "Curve" && r.Color == Color.DeepPink));
                // A null item is passed over in both preview passes.
                var loose = host.Place(new Param_Wall(), 0, 600);
                loose.SetPersistentData(walls[0], null);
                loose.ExpireSolution(true);
                // Only walls[0] may add deep-pink records here; the null item must add none.
                Assert.Equal(2, ReferencedParamTests.Preview(host, loose).Records.Count(r => r.Color == Color.DeepPink));

                host.Curve(layer, 0, 30, 10, 30);
                // The new curve is picked up only once the command ends, which brings the output
                // to 7.
                host.Doc.EndCommand("Line");
                Assert.Equal(7, Output(creator).Count);
            }
        }

        [Fact]
        public void NewWallsJoinExistingWallsAndEachOther()
        {
            using (var host = new Host())
            {
                var layer = host.Layer("Walls");
                var props = new DocProperty(host.Doc);
                var core = new Core_CreateWall(host.Doc);
                // Single() requires each curve to yield exactly one wall at thickness 1 and offset
                // 0.
                GH_Wall Wall(int index, params double[] xy) => core.CreateWallFromCrvObj(index, host.Doc.Objects.FindId(host.Curve(layer, xy)), 1, 0, props).Single();
                var existing = Wall(0, 0, 0, 10, 0);
                var added = new List<GH_Wall> { Wall(1, 10, 0, 10, 10), Wall(2, 10, 10, 0, 10) };

                // Bounds are computed after joining so that they reflect the new mitres.
                core.ComputeNewWallJoints(added, new List<GH_Wall> { existing }, props);
                foreach (var w in added.Append(existing)) w.ComputeWallBound();
                // The outer corner of the joint at (10, 0) is (10.5, −0.5), shared by the existing
                // wall and the first added wall; (10, 10) likewise gives (10.5, 10.5).
                Assert.True(Has(existing.WallBound, 10.5, -0.5) && Has(added[0].WallBound, 10.5, -0.5));
                Assert.True(Has(added[0].WallBound, 10.5, 10.5) && Has(added[1].WallBound, 10.5, 10.5));
            }
        }

        [Fact]
        public void StraightRunsOffsetsAndShortCurvesFollowTheirRules()
        {
            using (var host = new Host())
            {
                var layer = host.Layer("Walls");
                host.Curve(layer, 0, 0, 10, 0);
                host.Curve(layer, 10, 0, 20, 0);
                // A curve 0.0005 long must produce no wall.
                host.Curve(layer, 0, 5, 0.0005, 5);
                var walls = Output(Walls(host, 1, 0.25));

                // Two walls in a straight run keep square ends at the joint; the short curve gives none.
                Assert.Equal(2, walls.Count);
                // Collinear walls meet at x = 10 with square ends and no mitre point.
                Assert.True(Has(walls[0].WallBound, 10, -0.75) && Has(walls[0].WallBound, 10, 0.25));
                Assert.True(Has(walls[1].WallBound, 10, -0.75) && Has(walls[1].WallBound, 10, 0.25));
                // Offset 0.25 moves both sides to the right: y = -0.75 and y = 0.25.
                Assert.Equal(new[] { -0.75, 0.25 }, walls[0].OffsetedCurves.Select(c => c.PointAtStart.Y));
                // The offset shifts the wall sideways but leaves its area at 10 × 1.
                Assert.Equal(10, Area(walls[0].WallBound), 6);
            }
        }

        [Fact]
        public void ThicknessBranchesFollowLayerBranchesAndEmptyInputsWarn()
        {
            using (var host = new Host())
            {
                host.Curve(host.Layer("Walls"), 0, 0, 10, 0);
                // The nested layer becomes a second branch, so thickness branch {1} applies to it.
                host.Curve(host.Layer("Walls::Inner"), 0, 5, 10, 5);
                var creator = Walls(host);
                var thickness = (Param_Number)creator.Params.Input[2];
                thickness.PersistentData.Clear();
                thickness.PersistentData.Append(new GH_Number(1), new GH_Path(0));
                thickness.PersistentData.Append(new GH_Number(0.2), new GH_Path(1));
                creator.ExpireSolution(true);
                // 1 applies to the "Walls" wall and 0.2 to the "Walls::Inner" wall.
                Assert.Equal(new[] { 1, 0.2 }, Output(creator).Select(w => w.WallThickness));
                ReferencedParamTests.ClickMenu(thickness, "Clear values");
                // Clearing thickness on a wired creator must not raise an error.
                Assert.Empty(creator.RuntimeMessages(GH_RuntimeMessageLevel.Error));

                var empty = host.Place(new Comp_CreateWall(), 0, 400);
                ReferencedParamTests.ClickMenu(empty.Params.Input[2], "Clear values");
                ReferencedParamTests.ClickMenu(empty.Params.Input[3], "Clear values");
                // Each optional input reports its own collection warning, in input order: Ly has
                // no source, and T and O were cleared.
                Assert.Equal(new[] { "Input parameter Ly failed to collect data", "Input parameter T failed to collect data", "Input parameter O failed to collect data" },
                    empty.Params.Input.Where(p => p.Optional).SelectMany(p => ((GH_ActiveObject)p).RuntimeMessages(GH_RuntimeMessageLevel.Warning)));
            }
        }
    }
}
