/*
 * Covers the hatch and text parameters and their goo, which can point at objects in the drawing by
 * id. Objects are picked from the current selection through context menu items and previewed into
 * a recording display pipeline whose records are then inspected. They are also baked back into the
 * document, saved to XML and read again, and cast to and from other data types. Square, ClickMenu
 * and Preview are internal so that other test classes can use them. Reopened and Saved make every
 * round trip go through real XML text.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Xunit;
using Font = Rhino.DocObjects.Font;

namespace SpacePlanner.Tests
{
    /// <summary>Jobs 11 and 12: hatches and texts referenced from the drawing.</summary>
    public class ReferencedParamTests
    {
        /// <summary>
        /// Builds a closed square as a five-point polyline whose last point repeats the first, at z
        /// = 0: Square(20, 0, 5) covers x 20 to 25 and y 0 to 5.
        /// </summary>
        internal static Curve Square(double x, double y, double size) =>
            new PolylineCurve(new[] { new Point3d(x, y, 0), new Point3d(x + size, y, 0), new Point3d(x + size, y + size, 0), new Point3d(x, y + size, 0), new Point3d(x, y, 0) });

        internal static void ClickMenu(IGH_DocumentObject obj, string text)
        {
            // Single throws unless exactly one item carries the exact text, so the menu wording
            // must match, spelling included.
            var menu = new ToolStripDropDown();
            obj.AppendMenuItems(menu);
            menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == text).PerformClick();
        }

        internal static DisplayPipeline Preview(Host host, IGH_PreviewObject obj)
        {
            // The mesh pass runs before the wire pass, and both record into the same fresh
            // pipeline, which is returned for its records.
            var pipeline = new DisplayPipeline();
            var args = new GH_PreviewArgs(host.Doc, host.Doc.Views.ActiveView.MainViewport, pipeline);
            obj.DrawViewportMeshes(args);
            obj.DrawViewportWires(args);
            return pipeline;
        }

        /// <summary>What the writer wrote, saved to XML and opened again.</summary>
        private static GH_IReader Reopened(Action<GH_IWriter> write)
        {
            // The writer fills one archive, which is serialized to XML and deserialized into a
            // second, so the reader sees only what survives the XML.
            var archive = new GH_Archive();
            write(archive.CreateTopLevelNode("Item"));
            var file = new GH_Archive();
            file.Deserialize_Xml(archive.Serialize_Xml());
            return file.GetRootNode;
        }

        private static T Saved<T>(T goo) where T : IGH_Goo, new()
        {
            // The new() constraint lets a blank goo of the same type read the saved data.
            var copy = new T();
            copy.Read(Reopened(w => goo.Write(w)));
            return copy;
        }

        private static GH_Structure<T> Data<T>(GH_Param<T> param) where T : class, IGH_Goo => (GH_Structure<T>)param.VolatileData;

        [Fact]
        public void HatchesArePickedPreviewedBakedAndGoStaleWhenDeleted()
        {
            using (var host = new Host())
            {
                // Two hatches and a line drawn between them are all selected, so the pick menus
                // must pass over the line.
                var first = host.Doc.Objects.AddHatch(Hatch.Create(new[] { Square(0, 0, 10) }, 0, 0, 1)[0]);
                var line = host.Curve(host.Layer("Lines"), 0, 20, 10, 20);
                var second = host.Doc.Objects.AddHatch(Hatch.Create(new[] { Square(20, 0, 5) }, 0, 0, 1)[0]);
                foreach (var id in new[] { first, line, second }) host.Doc.Objects.Select(id);
                var param = host.Place(new Param_Hatch());

                // "Hatchs" is the menu's own spelling. Multiple takes both hatches in the order
                // they were added; one keeps only the first.
                ClickMenu(param, "Set Multiple Hatchs");
                Assert.Equal(new[] { first, second }, Data(param).Select(h => h.ReferenceID));
                ClickMenu(param, "Set one Hatch");
                Assert.Equal(first, Data(param).Single().ReferenceID);

                // The wire pass draws the outline in the hatch's own colour when overridden, else in the preview colour.
                Color Outline() => Preview(host, param).Records.Single(r => r.Kind == "Hatch" && r.Color == Color.Transparent).Color2;
                // With no override the outline comes out as (150, 0, 0); once the override is set,
                // it is orange.
                Assert.Equal(Color.FromArgb(150, 0, 0), Outline());
                Data(param).Single().OverwriteColor(true, Color.Orange, Color.Orange);
                Assert.Equal(Color.Orange, Outline());

                // A null entry (such as data that did not cast) is passed over in the bake.
                param.SetPersistentData(Data(param).Single(), null);
                // Expiring re-collects the data with the null entry. The bake still yields exactly
                // one object, a hatch that carries the override colour.
                param.ExpireSolution(true);
                var baked = new System.Collections.Generic.List<Guid>();
                param.BakeGeometry(host.Doc, baked);
                var copy = host.Doc.Objects.FindId(baked.Single());
                Assert.Equal(ObjectType.Hatch, copy.ObjectType);
                Assert.Equal(Color.Orange, copy.Attributes.ObjectColor);

                // Once the referenced hatch is deleted and the solution expires, the item stays in
                // the data but reports invalid, and the parameter holds two warnings.
                host.Doc.Objects.Delete(first, true);
                param.ExpireSolution(true);
                Assert.False(Data(param).First().IsValid);
                Assert.Equal(2, param.RuntimeMessages(GH_RuntimeMessageLevel.Warning).Count);
            }
        }

        [Fact]
        public void SavedHatchKeepsItsLoopsPatternAndReference()
        {
            using (var host = new Host())
            {
                // The hatch is a 10 by 10 square with a 2 by 2 hole at (4, 4), using pattern 2,
                // rotation 0.5 and scale 3. Read back, its area is 100 - 4 = 96 and the hole is
                // its only inner loop.
                var local = new GH_Hatch(Hatch.Create(new[] { Square(0, 0, 10), Square(4, 4, 2) }, 2, 0.5, 3)[0]);
                var copy = Saved(local).Value;
                Assert.Equal(96, AreaMassProperties.Compute(copy).Area, 9);
                Assert.Single(copy.Get3dCurves(false));
                Assert.Equal((2, 0.5, 3.0), (copy.PatternIndex, copy.PatternRotation, copy.PatternScale));
                // A blank hatch goo does not become valid by being saved and read.
                Assert.False(Saved(new GH_Hatch()).IsValid);

                var id = host.Doc.Objects.AddHatch(Hatch.Create(new[] { Square(0, 0, 4) }, 0, 0, 1)[0]);
                // A hatch known only by its reference saves its geometry: the 4 by 4 square reads
                // back with area 16. Once the object is deleted, the saved copy is invalid.
                var referenced = new GH_Hatch(new ObjRef(id));
                Assert.Equal(16, AreaMassProperties.Compute(Saved(referenced).Value).Area, 9);
                host.Doc.Objects.Delete(id, true);
                Assert.False(Saved(referenced).IsValid);
            }
        }

        [Fact]
        public void ReferencesToDeletedObjectsAreSavedAndComeBackWithUndo()
        {
            using (var host = new Host())
            {
                // The adds and the deletes each end with their own command, and the Undo further
                // down reverts the deletes while the adds stay.
                var hatch = host.Doc.Objects.AddHatch(Hatch.Create(new[] { Square(0, 0, 4) }, 0, 0, 1)[0]);
                var text = host.Doc.Objects.AddText(TextEntity.Create("Hall", Plane.WorldXY, new DimensionStyle(), false, 0, 0));
                host.Doc.EndCommand("Paste");
                foreach (var id in new[] { hatch, text }) host.Doc.Objects.Select(id);
                var hatches = host.Place(new Param_Hatch());
                var texts = host.Place(new Param_TextEntity());
                ClickMenu(hatches, "Set one Hatch");
                ClickMenu(texts, "Set one 3d Text");
                host.Doc.Objects.Delete(hatch, true);
                host.Doc.Objects.Delete(text, true);
                host.Doc.EndCommand("Delete");

                // Each parameter is expired while its object is deleted, then written, read into a
                // fresh parameter, and written again from there. The whole round trip runs with
                // the referenced objects gone.
                foreach (var (param, reopened) in new (IGH_Param, IGH_Param)[] { (hatches, new Param_Hatch()), (texts, new Param_TextEntity()) })
                {
                    param.ExpireSolution(true);
                    reopened.Read(Reopened(w => param.Write(w)));
                    reopened.Write(new GH_Archive().CreateTopLevelNode("Param"));
                }
                // After Undo brings the objects back, the original parameters resolve to the same
                // ids and are valid again.
                host.Doc.Undo();
                hatches.ExpireSolution(true);
                texts.ExpireSolution(true);
                Assert.True(Data(hatches).Single().IsValid && Data(texts).Single().IsValid);
                Assert.Equal((hatch, text), (Data(hatches).Single().ReferenceID, Data(texts).Single().ReferenceID));
            }
        }

        [Fact]
        public void TextsArePickedPreviewedAndBakedWithTheirStyle()
        {
            using (var host = new Host())
            {
                // The style sets a 2.5 height, a Serif font and centred text; the text also gets a
                // mask and italic.
                var style = new DimensionStyle { TextHeight = 2.5, Font = new Font("Serif"), TextHorizontalAlignment = TextHorizontalAlignment.Center };
                var text = TextEntity.Create("Lobby", Plane.WorldXY, style, false, 0, 0);
                text.MaskEnabled = true;
                text.SetItalic(true);
                var first = host.Doc.Objects.AddText(text);
                var second = host.Doc.Objects.AddText(TextEntity.Create("Hall", new Plane(new Point3d(0, 10, 0), Vector3d.ZAxis), style, false, 0, 0));
                var hatch = host.Doc.Objects.AddHatch(Hatch.Create(new[] { Square(0, 0, 1) }, 0, 0, 1)[0]);
                // A hatch sits in the selection, but Multiple keeps just the two texts, each shown
                // with a "<Referenced> " prefix.
                foreach (var id in new[] { hatch, first, second }) host.Doc.Objects.Select(id);
                var param = host.Place(new Param_TextEntity());

                ClickMenu(param, "Set Multiple 3d Texts");
                Assert.Equal(new[] { "<Referenced> Lobby", "<Referenced> Hall" }, Data(param).Select(t => t.ToString()));
                ClickMenu(param, "Set one 3d Text");
                Assert.Equal(first, Data(param).Single().ReferenceID);

                // A duplicate moves on its own; a reference read back gets the text's box.
                var moved = (GH_TextEntity)Data(param).Single().Duplicate();
                moved.TranslateOrigin(new Vector3d(0, 5, 0));
                Assert.Equal(Point3d.Origin, Data(param).Single().Value.Plane.Origin);
                Assert.Equal(Data(param).Single().Boundingbox.Max, Saved(Data(param).Single()).Boundingbox.Max);

                // Without an override the bake keeps the attributes' colour.
                var baked = new System.Collections.Generic.List<Guid>();
                param.BakeGeometry(host.Doc, baked);
                Assert.Equal(ObjectColorSource.ColorFromLayer, host.Doc.Objects.FindId(baked.Single()).Attributes.ColorSource);

                // The text preview defaults to (150, 0, 0) and follows a colour override once one
                // is set.
                Assert.Equal(Color.FromArgb(150, 0, 0), Preview(host, param).Records.First(r => r.Kind == "Text").Color);
                Data(param).Single().OverwriteColor(true, Color.Teal);
                Assert.Equal(Color.Teal, Preview(host, param).Records.First(r => r.Kind == "Text").Color);

                // With the persistent entry nulled and re-collected, the bake still yields one
                // text. That text keeps the teal override and copies the content, height, font,
                // alignment, mask and italic, and its parent is the document's current dimension
                // style.
                param.SetPersistentData(Data(param).Single(), null);
                param.ExpireSolution(true);
                baked.Clear();
                param.BakeGeometry(host.Doc, baked);
                Assert.Equal(Color.Teal, host.Doc.Objects.FindId(baked.Single()).Attributes.ObjectColor);
                var copy = (TextEntity)host.Doc.Objects.FindId(baked.Single()).Geometry;
                Assert.Equal(("Lobby", 2.5, "Serif", TextHorizontalAlignment.Center, true),
                    (copy.PlainText, copy.TextHeight, copy.Font.EnglishFamilyName, copy.TextHorizontalAlignment, copy.MaskEnabled));
                Assert.True(copy.IsAllItalic() && !copy.IsAllBold());
                Assert.Same(host.Doc.DimStyles.Current, copy.ParentDimensionStyle);
            }
        }

        [Fact]
        public void SavedTextKeepsItsContentPlaneFontStyleAndMask()
        {
            // The style uses a scale of 2, a bold italic underlined Mono font, right and bottom
            // alignment, and a yellow mask offset 0.1. The plane sits at (3, 4, 0) and is turned
            // so that its x axis runs along world y.
            var style = new DimensionStyle { TextHeight = 0.8, DimensionScale = 2, Font = new Font("Mono", Font.FontWeight.Bold, Font.FontStyle.Italic, true, false),
                TextHorizontalAlignment = TextHorizontalAlignment.Right, TextVerticalAlignment = TextVerticalAlignment.Bottom,
                MaskColorSource = DimensionStyle.MaskType.MaskColor, MaskColor = Color.Yellow, MaskOffset = 0.1 };
            var plane = new Plane(new Point3d(3, 4, 0), new Vector3d(0, 1, 0), new Vector3d(-1, 0, 0));
            var text = TextEntity.Create("Kitchen\n12 m2", plane, style, false, 0, 0.5);
            text.MaskEnabled = true;
            // The content spans two lines, and bold is set on the text itself as well as on the
            // style's font.
            text.SetBold(true);
            var goo = new GH_TextEntity(text);
            var saved = Saved(goo);
            var copy = saved.Value;
            // Read back, the copy has the same bounding box and every value checked below.
            Assert.Equal((goo.Boundingbox.Min, goo.Boundingbox.Max), (saved.Boundingbox.Min, saved.Boundingbox.Max));
            Assert.False(Saved(new GH_TextEntity()).IsValid);

            Assert.Equal("Kitchen\n12 m2", copy.PlainText);
            Assert.True(copy.IsAllBold());
            Assert.Equal(text.Plane, copy.Plane);
            Assert.Equal(("Mono", Font.FontWeight.Bold, Font.FontStyle.Italic, true), (copy.Font.EnglishFamilyName, copy.Font.Weight, copy.Font.Style, copy.Font.Underlined));
            Assert.Equal((0.8, 2.0, TextHorizontalAlignment.Right, TextVerticalAlignment.Bottom), (copy.TextHeight, copy.DimensionScale, copy.TextHorizontalAlignment, copy.TextVerticalAlignment));
            Assert.Equal((true, DimensionStyle.MaskType.MaskColor, Color.Yellow.ToArgb(), 0.1), (copy.MaskEnabled, copy.MaskColorSource, copy.MaskColor.ToArgb(), copy.MaskOffset));
        }

        [Fact]
        public void TextsCastFromValuesAndToPointsPlanesRectanglesAndNormals()
        {
            // A point becomes text of its coordinates joined by commas, placed at the point, and
            // the clipping box holds that point.
            var fromPoint = new GH_TextEntity();
            Assert.True(fromPoint.CastFrom(new GH_Point(new Point3d(1, 2, 3))));
            Assert.Equal(("1,2,3", new Point3d(1, 2, 3)), (fromPoint.Value.PlainText, fromPoint.Value.Plane.Origin));
            Assert.True(fromPoint.ClippingBox.Contains(new Point3d(1, 2, 3)));

            var fromPlane = new GH_TextEntity();
            // A plane built from a point and the x axis as its normal is kept as the text's plane,
            // so the text's Z axis is world X.
            Assert.True(fromPlane.CastFrom(new GH_Plane(new Plane(new Point3d(5, 0, 0), Vector3d.XAxis))));
            Assert.Equal(Vector3d.XAxis, fromPlane.Value.Plane.ZAxis);

            // Strings, numbers, integers and booleans become their string form on the world XY
            // plane, e.g. 2.5 as "2.5" and true as "True".
            foreach (var (source, expected) in new (object, string)[] { (new GH_String("Hall"), "Hall"), (new GH_Number(2.5), "2.5"), (new GH_Integer(7), "7"), (new GH_Boolean(true), "True") })
            {
                var text = new GH_TextEntity();
                Assert.True(text.CastFrom(source));
                Assert.Equal((expected, Plane.WorldXY), (text.Value.PlainText, text.Value.Plane));
            }
            var fromVector = new GH_TextEntity();
            // A vector is taken as a point: (0, 4, 0) becomes the origin.
            Assert.True(fromVector.CastFrom(new GH_Vector(new Vector3d(0, 4, 0))));
            Assert.Equal(new Point3d(0, 4, 0), fromVector.Value.Plane.Origin);
            using (var host = new Host())
            {
                var fromLayer = new GH_TextEntity();
                host.Layer("Plan");
                host.Layer("Plan::Doors");
                // A layer becomes its full path, not its leaf name.
                Assert.True(fromLayer.CastFrom(new GH_Layer(host.Doc.Layers.FindName("Doors"))));
                Assert.Equal("Plan::Doors", fromLayer.Value.PlainText);
            }
            // Curves are refused.
            Assert.False(new GH_TextEntity().CastFrom(new GH_Curve(Square(0, 0, 1))));

            // Casting back, a point gives the text's origin, a plane its plane, and a vector its
            // plane's normal.
            Assert.True(fromPoint.CastTo(out GH_Point origin));
            Assert.Equal(new Point3d(1, 2, 3), origin.Value);
            Assert.True(fromPlane.CastTo(out GH_Plane plane));
            Assert.Equal(new Point3d(5, 0, 0), plane.Value.Origin);
            Assert.True(fromPlane.CastTo(out GH_Vector normal));
            Assert.Equal(Vector3d.XAxis, normal.Value);
            // Height 1, top-left aligned: "1,2,3" is 5 glyphs wide and one line high.
            Assert.True(fromPoint.CastTo(out GH_Rectangle rectangle));
            // Each glyph counts as 0.6 of the height wide, so 5 glyphs give 3 by 1; both sides are
            // rounded to 9 places to absorb floating-point error.
            Assert.Equal((5 * 0.6, 1.0), (Math.Round(rectangle.Value.Width, 9), Math.Round(rectangle.Value.Height, 9)));
        }
    }
}
