/*
 * Builds rooms as region curves with a name and colour, then checks their area, label text and
 * unit, label placement, containment, the inner-point helpers, and the room parameter's preview
 * and bake. One test makes the regions from wall bounds; the others pass region curves in directly
 * through the Room helper, outer loop first and holes after. Square and Preview come statically
 * from ReferencedParamTests.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel.Data;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Xunit;
using static SpacePlanner.Tests.ReferencedParamTests;

namespace SpacePlanner.Tests
{
    /// <summary>
    /// Jobs 6 and 10 through the parts that load without WPF: rooms made from the regions of
    /// the walls, and the room output parameter's preview and bake.
    /// </summary>
    public class RoomTests
    {
        /// <summary>
        /// Makes a room with no walls from the region curves, the name and colour as its attribute,
        /// 0.5, and the document's properties.
        /// </summary>
        private static GH_Room Room(RhinoDoc doc, string name, Color colour, params Curve[] region) =>
            new GH_Room(new List<GH_Wall>(), region, new RoomAttribute(name, colour), 0.5, new DocProperty(doc));

        [Fact]
        public void ClosedOutlineEnclosesOneRoomOfItsInsideArea()
        {
            using (var host = new Host())
            {
                // A single closed 10 by 10 outline on the Walls layer, running from (40, 0) to
                // (50, 10).
                host.Curve(host.Layer("Walls"), 40, 0, 50, 0, 50, 10, 40, 10, 40, 0);
                var walls = WallCreatorTests.Walls(host);
                // Each wall in the first output's tree contributes its bound.
                var bounds = ((GH_Structure<GH_Wall>)walls.Params.Output[0].VolatileData).Select(w => w.WallBound).ToList();

                // As Room Generator does: every region of the wall outlines, less the wall insides.
                var props = new DocProperty(host.Doc);
                var regions = Curve.CreateBooleanRegions(bounds, Plane.WorldXY, false, props.ModelAbsTolerance);
                // A region is kept only when its inner point lies inside none of the bounds,
                // judged at the model's absolute tolerance.
                var rooms = Enumerable.Range(0, regions.RegionCount).Select(regions.RegionCurves)
                    .Where(r => bounds.All(b => b.Contains(FindInnerPoint.FromRegionCurves(r, Plane.WorldXY, props), Plane.WorldXY, props.ModelAbsTolerance) != PointContainment.Inside))
                    .Select(r => new GH_Room(new List<GH_Wall>(), r, new RoomAttribute("Unassigned", Color.Aquamarine), 0.5, props)).ToList();

                var room = Assert.Single(rooms);
                // One room is left, with area 81. Its label is the name, a line break, then the
                // area and m2, and its origin is the outline's centre, (45, 5, 0).
                Assert.Equal(81, room.RM_Area);
                Assert.Equal("Unassigned\n81 m2", room.RM_Label.Value.PlainText);
                Assert.True(room.Contains(room.RM_LabelOrigin));
                Assert.Equal(new Point3d(45, 5, 0), room.RM_RoomOrigin);
            }
        }

        [Fact]
        public void HolesAreSubtractedAndTheLabelAvoidsThem()
        {
            using (var host = new Host())
            {
                // In feet the area unit prints as SF; the 4 by 4 hole takes 16 off the 10 by 10
                // square, leaving 84.
                host.Doc.ModelUnitSystem = UnitSystem.Feet;
                var room = Room(host.Doc, "Hall", Color.Khaki, Square(0, 0, 10), Square(3, 3, 4));
                Assert.Equal(84, room.RM_Area);
                Assert.Equal("Hall\n84 SF", room.RM_Label.Value.PlainText);
                Assert.True(room.Contains(room.RM_RoomOrigin));
                // The pole sits in a corner band, where it is 3*sqrt(2)/(1+sqrt(2)) from both loops.
                Assert.Equal(1.757, room.RoomRegion.Min(c => { c.ClosestPoint(room.RM_RoomOrigin, out double t); return c.PointAt(t).DistanceTo(room.RM_RoomOrigin); }), 2);
                // A point on the hole's edge or inside the hole is not in the room.
                Assert.False(room.Contains(new Point3d(3, 5, 0)));
                Assert.False(room.Contains(new Point3d(5, 5, 0)));

                // Moving the label to (5, 5), inside the hole, turns on the leader and marks the
                // label origin as changed.
                room.TranslateLabelOrigin(new Point3d(5, 5, 0) - room.RM_LabelOrigin);
                Assert.True(room.IsLeaderVisible);
                Assert.True(room.LabelOriginChanged);
            }
        }

        [Fact]
        public void InnerPointLiesInsideAnLShapeAndNeedsClosedCurves()
        {
            using (var host = new Host())
            {
                var props = new DocProperty(host.Doc);
                // An L shape with arms 2 wide: the centre of its box, (5, 5), lies outside it, yet
                // both the inner point and the label point that are found fall inside.
                var l = new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(10, 0, 0), new Point3d(10, 2, 0), new Point3d(2, 2, 0), new Point3d(2, 10, 0), new Point3d(0, 10, 0), new Point3d(0, 0, 0) });
                var inner = FindInnerPoint.FromRegionCurves(new Curve[] { l }, Plane.WorldXY, props);
                Assert.Equal(PointContainment.Inside, l.Contains(inner, Plane.WorldXY, 0.001));
                Assert.Equal(PointContainment.Inside, l.Contains(PolylinePole.FindLabelPointFromRegionCurves(host.Doc, new Curve[] { l }), Plane.WorldXY, 0.001));
                // An open curve yields Point3d.Unset.
                Assert.Equal(Point3d.Unset, FindInnerPoint.FromRegionCurves(new Curve[] { new LineCurve(new Point3d(0, 0, 0), new Point3d(1, 1, 0)) }, Plane.WorldXY, props));
                // A C whose notch holds the box centre, started on the top arm: the first two
                // crossings along the curve are the top and bottom edges, across the notch.
                var c = new PolylineCurve(new[] { new Point3d(10, 6, 0), new Point3d(10, 10, 0), new Point3d(0, 10, 0), new Point3d(0, 0, 0), new Point3d(10, 0, 0),
                    new Point3d(10, 4, 0), new Point3d(3, 4, 0), new Point3d(3, 6, 0), new Point3d(10, 6, 0) });
                Assert.Equal(PointContainment.Inside, c.Contains(FindInnerPoint.FromClosedCurve(c, Plane.WorldXY, props), Plane.WorldXY, 0.001));
            }
        }

        [Fact]
        public void RoomParameterPreviewsAndBakesByLayerAndDisplayOrder()
        {
            using (var host = new Host())
            {
                // Office is 10 by 10 and navy, and Store is 5 by 5 and gold beside it; dragging
                // Store's label 20 along x gives it a leader.
                var office = Room(host.Doc, "Office", Color.Navy, Square(0, 0, 10));
                var store = Room(host.Doc, "Store", Color.Gold, Square(10, 0, 5));
                store.DragLabel(new Vector3d(20, 0, 0));
                var param = new Param_Room();
                param.SetPersistentData(office, store);
                host.Place(param);

                // The preview holds the navy fill, a black outline 2 thick for each room, white
                // Office text, black Store text, and green leader lines matching Store's leader.
                var records = Preview(host, param).Records;
                Assert.Contains(records, r => r.Kind == "Hatch" && r.Color == Color.Navy);
                Assert.Equal(2, records.Count(r => r.Kind == "Curve" && r.Color == Color.Black && r.Thickness == 2));
                Assert.Contains(records, r => r.Kind == "Text" && r.Text.StartsWith("Office") && r.Color == Color.White);
                Assert.Contains(records, r => r.Kind == "Text" && r.Text.StartsWith("Store") && r.Color == Color.Black);
                Assert.Contains(records, r => r.Kind == "Line");
                Assert.All(records.Where(r => r.Kind == "Line"), r => Assert.Equal((store.GetLabelLeader, Color.Green), ((Line)r.Geometry, r.Color)));

                // With Store's label hidden, neither its text nor a leader is drawn.
                store.IsLabelVisible = false;
                Assert.DoesNotContain(Preview(host, param).Records, r => r.Kind == "Line" || r.Text != null && r.Text.StartsWith("Store"));

                // Curves already at display order 7 and -3 set the range the bake works from. Room
                // hatches go 100 below the lowest, to -103, and every other baked object goes 100
                // above the highest, to 107.
                host.Doc.Objects.AddCurve(new LineCurve(new Point3d(0, 0, 0), new Point3d(1, 0, 0)), new ObjectAttributes { DisplayOrder = 7 });
                host.Doc.Objects.AddCurve(new LineCurve(new Point3d(0, 0, 0), new Point3d(1, 0, 0)), new ObjectAttributes { DisplayOrder = -3 });
                store.IsLabelVisible = true;
                var ids = new List<Guid>();
                param.BakeGeometry(host.Doc, ids);

                // Only the baked objects are grouped, so the two plain curves are left out.
                var baked = host.Doc.Objects.Where(o => o.Attributes.GetGroupList() != null).ToList();
                Assert.Equal(new[] { -103, -103 }, baked.Where(o => o.ObjectType == ObjectType.Hatch).Select(o => o.Attributes.DisplayOrder));
                Assert.Equal(new[] { 107, 107, 107 }, baked.Where(o => o.ObjectType != ObjectType.Hatch).Select(o => o.Attributes.DisplayOrder));
                // Each room gets its own group, and the first group holds two objects.
                Assert.Equal(2, host.Doc.Groups.Count);
                Assert.Equal(2, host.Doc.Objects.FindByGroup(0).Length);
                var layer = host.Doc.Layers.FindIndex(baked[0].Attributes.LayerIndex);
                // Everything baked lands on one layer, a sublayer of the bake layer whose name
                // starts with "Bake @ ".
                Assert.StartsWith(DocProperty.BAKELAYERNAME + "::Bake @ ", layer.FullPath);
                Assert.All(baked, o => Assert.Equal(layer.Index, o.Attributes.LayerIndex));
            }
        }
    }
}
