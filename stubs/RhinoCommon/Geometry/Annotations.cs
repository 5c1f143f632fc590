// Stand-in for the host: hatches, text entities, dimension styles and fonts. A text's box is laid
// out from its lines, height, scale and alignment with a fixed glyph width, so labels get a real
// extent without a font renderer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Rhino.DocObjects;

namespace Rhino.Geometry
{
    /// <summary>
    /// Hatches come from nesting closed planar loops. Annotations resolve their style only when it
    /// is read: each property setter stores an action under its field name, and reading
    /// DimensionStyle replays those actions on a fresh copy of the parent, so later edits to the
    /// parent object still show through fields that are not overridden. TextEntity keeps only plain
    /// text plus bold and italic flags. RichText builds RTF from them and parses RTF back by
    /// dropping the font table and braces, turning \par into line breaks and noting \b and \i.
    /// Extents lays the lines out, and GetBoundingBox maps that box through the text plane and the
    /// dimension scale.
    /// </summary>
    public enum TextHorizontalAlignment { Left = 0, Center = 1, Right = 2, Auto = 3 }
    public enum TextVerticalAlignment { Top = 0, MiddleOfTop = 1, BottomOfTop = 2, Middle = 3, MiddleOfBottom = 4, Bottom = 5, BottomOfBoundary = 6 }
    public enum TextOrientation { InPlane = 0, InView = 1 }

    /// <summary>A hatch fills one outer loop minus its inner loops (holes).</summary>
    public class Hatch : GeometryBase
    {
        internal Curve Outer;
        internal List<Curve> Inner = new List<Curve>();
        internal Hatch() { }
        public int PatternIndex { get; set; }
        public double PatternRotation { get; set; }
        public double PatternScale { get; set; }
        public static Hatch[] Create(IEnumerable<Curve> curves, int hatchPatternIndex, double rotationRadians, double scale) =>
            Create(curves, hatchPatternIndex, rotationRadians, scale, 0.001);
        /// <summary>Closed planar loops by nesting depth: a loop inside an even number of others is
        /// an outer loop and gets a hatch, the others are holes of the loop right around them.
        /// Empty when a curve is open or the loops are not in one plane.</summary>
        public static Hatch[] Create(IEnumerable<Curve> curves, int hatchPatternIndex, double rotationRadians, double scale, double tolerance)
        {
            var loops = curves?.ToList() ?? new List<Curve>();
            if (loops.Count == 0 || loops.Any(c => c == null || !c.IsClosed) || !loops[0].TryGetPlane(out Plane plane, tolerance)
                || loops.Any(c => !c.IsInPlane(plane, tolerance))) return new Hatch[0];
            var flat = loops.Select(c => c.Points.Select(p => CurveKernel.ToPlane(plane, p)).ToList()).ToList();
            var area = flat.Select(l => Math.Abs(CurveKernel.Area(l))).ToList();
            // Each loop's container: the smallest larger loop around a point of it that is off that loop.
            var parent = new int[loops.Count];
            for (int i = 0; i < loops.Count; i++)
            {
                parent[i] = -1;
                var probes = flat[i].Concat(flat[i].Zip(flat[i].Skip(1), (a, b) => (a + b) / 2));
                for (int j = 0; j < loops.Count; j++)
                {
                    if (j == i || area[j] <= area[i] || (parent[i] >= 0 && area[j] >= area[parent[i]])) continue;
                    var probe = probes.Where(p => CurveKernel.Distance(flat[j], p) > tolerance).Select(p => (Point3d?)p).FirstOrDefault();
                    if (probe != null && CurveKernel.Inside(flat[j], probe.Value)) parent[i] = j;
                }
            }
            int Depth(int i) => parent[i] < 0 ? 0 : 1 + Depth(parent[i]);
            var hatches = new Dictionary<int, Hatch>();
            for (int i = 0; i < loops.Count; i++)
                if (Depth(i) % 2 == 0)
                    hatches[i] = new Hatch { Outer = loops[i].DuplicateCurve(), PatternIndex = hatchPatternIndex, PatternRotation = rotationRadians, PatternScale = scale };
            for (int i = 0; i < loops.Count; i++)
                if (Depth(i) % 2 == 1) hatches[parent[i]].Inner.Add(loops[i].DuplicateCurve());
            return hatches.Values.ToArray();
        }
        /// <summary>Outer loops when true, inner loops (holes) when false.</summary>
        public Curve[] Get3dCurves(bool outer) =>
            outer ? new[] { Outer.DuplicateCurve() } : Inner.Select(c => c.DuplicateCurve()).ToArray();
        public override BoundingBox GetBoundingBox(bool accurate) => Outer.GetBoundingBox(accurate);
        public override bool Transform(Transform xform)
        {
            Outer.Transform(xform);
            foreach (var c in Inner) c.Transform(xform);
            return true;
        }
        public override GeometryBase Duplicate() => new Hatch
        {
            Outer = Outer.DuplicateCurve(),
            Inner = Inner.Select(c => c.DuplicateCurve()).ToList(),
            PatternIndex = PatternIndex,
            PatternRotation = PatternRotation,
            PatternScale = PatternScale,
        };
    }

    /// <summary>Text-like geometry whose look comes from a parent style plus its own overrides.</summary>
    public abstract class AnnotationBase : GeometryBase
    {
        private DimensionStyle _parent = new DimensionStyle();
        private readonly Dictionary<string, Action<DimensionStyle>> _overrides = new Dictionary<string, Action<DimensionStyle>>();

        public DimensionStyle ParentDimensionStyle { get => _parent; set => _parent = value ?? new DimensionStyle(); }
        /// <summary>The style in effect: the parent itself, or a copy of it with this entity's
        /// overridden fields; fields not overridden follow the parent.</summary>
        public DimensionStyle DimensionStyle
        {
            get
            {
                if (_overrides.Count == 0) return _parent;
                var s = _parent.Duplicate();
                foreach (var o in _overrides.Values) o(s);
                return s;
            }
        }
        public void ClearPropertyOverrides() { _overrides.Clear(); }
        protected void Override(string field, Action<DimensionStyle> set) { _overrides[field] = set; }
        protected void CopyOverrides(AnnotationBase source)
        {
            _overrides.Clear();
            foreach (var o in source._overrides) _overrides[o.Key] = o.Value;
        }

        public double TextHeight { get => DimensionStyle.TextHeight; set => Override("TextHeight", s => s.TextHeight = value); }
        public double DimensionScale { get => DimensionStyle.DimensionScale; set => Override("DimensionScale", s => s.DimensionScale = value); }
        public Font Font { get => DimensionStyle.Font; set => Override("Font", s => s.Font = value); }
        public TextHorizontalAlignment TextHorizontalAlignment { get => DimensionStyle.TextHorizontalAlignment; set => Override("TextHorizontalAlignment", s => s.TextHorizontalAlignment = value); }
        public TextVerticalAlignment TextVerticalAlignment { get => DimensionStyle.TextVerticalAlignment; set => Override("TextVerticalAlignment", s => s.TextVerticalAlignment = value); }
        public bool DrawForward { get => DimensionStyle.DrawForward; set => Override("DrawForward", s => s.DrawForward = value); }
        public TextOrientation TextOrientation { get => DimensionStyle.TextOrientation; set => Override("TextOrientation", s => s.TextOrientation = value); }
        public bool MaskEnabled { get => DimensionStyle.DrawTextMask; set => Override("DrawTextMask", s => s.DrawTextMask = value); }
        public DimensionStyle.MaskType MaskColorSource { get => DimensionStyle.MaskColorSource; set => Override("MaskColorSource", s => s.MaskColorSource = value); }
        public System.Drawing.Color MaskColor { get => DimensionStyle.MaskColor; set => Override("MaskColor", s => s.MaskColor = value); }
        public double MaskOffset { get => DimensionStyle.MaskOffset; set => Override("MaskOffset", s => s.MaskOffset = value); }
    }

    public class TextEntity : AnnotationBase
    {
        private bool _bold, _italic;
        public TextEntity() { Plane = Plane.WorldXY; PlainText = ""; }

        public Plane Plane { get; set; }
        public string PlainText { get; set; }
        public double FormatWidth { get; set; }
        public bool TextIsWrapped { get; set; }
        public double TextRotationRadians { get; set; }

        public static TextEntity Create(string text, Plane plane, DimensionStyle style, bool wrapped, double rectWidth, double rotationRadians)
        {
            var t = new TextEntity
            {
                PlainText = text ?? "",
                ParentDimensionStyle = style,
                TextIsWrapped = wrapped,
                FormatWidth = rectWidth,
                TextRotationRadians = rotationRadians,
            };
            if (rotationRadians != 0) plane.Transform(Rhino.Geometry.Transform.Rotation(rotationRadians, plane.ZAxis, plane.Origin));
            t.Plane = plane;
            return t;
        }
        public static TextEntity CreateWithRichText(string richTextString, Plane plane, DimensionStyle style, bool wrapped, double rectWidth, double rotationRadians)
        {
            var t = Create("", plane, style, wrapped, rectWidth, rotationRadians);
            t.RichText = richTextString;
            return t;
        }

        /// <summary>Rich text as RTF: one \par per line, \b and \i for an all-bold or all-italic text.</summary>
        public string RichText
        {
            get
            {
                var sb = new StringBuilder();
                sb.Append("{\\rtf1\\deff0{\\fonttbl{\\f0 ").Append(Font?.EnglishFamilyName ?? "Arial").Append(";}}{\\f0");
                if (_bold) sb.Append("\\b");
                if (_italic) sb.Append("\\i");
                sb.Append(' ');
                var lines = Lines(PlainText);
                for (int i = 0; i < lines.Length; i++)
                {
                    if (i > 0) sb.Append("\\par ");
                    sb.Append(lines[i].Replace("\\", "\\\\").Replace("{", "\\{").Replace("}", "\\}"));
                }
                sb.Append("}}");
                return sb.ToString();
            }
            set
            {
                _bold = _italic = false;
                string rtf = value ?? "";
                int table = rtf.IndexOf("{\\fonttbl", StringComparison.Ordinal);
                if (table >= 0)
                {
                    int depth = 0, end = table;
                    for (; end < rtf.Length; end++)
                    {
                        if (rtf[end] == '\\') { end++; continue; }
                        if (rtf[end] == '{') depth++;
                        if (rtf[end] == '}' && --depth == 0) break;
                    }
                    rtf = rtf.Remove(table, Math.Min(end + 1, rtf.Length) - table);
                }
                var text = new StringBuilder();
                for (int i = 0; i < rtf.Length; i++)
                {
                    char c = rtf[i];
                    if (c == '{' || c == '}') continue;
                    if (c != '\\') { text.Append(c); continue; }
                    if (i + 1 < rtf.Length && "\\{}".IndexOf(rtf[i + 1]) >= 0) { text.Append(rtf[++i]); continue; }
                    int j = i + 1;
                    while (j < rtf.Length && char.IsLetterOrDigit(rtf[j])) j++;
                    string word = rtf.Substring(i + 1, j - i - 1);
                    if (j < rtf.Length && rtf[j] == ' ') j++;
                    if (word == "par") text.Append('\n');
                    if (word == "b") _bold = true;
                    if (word == "i") _italic = true;
                    i = j - 1;
                }
                PlainText = text.ToString();
            }
        }

        public bool IsAllBold() => _bold || (Font != null && Font.Bold);
        public bool IsAllItalic() => _italic || (Font != null && Font.Italic);
        public bool SetBold(bool bold) { _bold = bold; return true; }
        public bool SetItalic(bool italic) { _italic = italic; return true; }

        private static string[] Lines(string text) => (text ?? "").Replace("\r\n", "\n").Split('\n');

        /// <summary>Glyph cell width as a share of the text height.</summary>
        internal const double CharWidth = 0.6;
        /// <summary>Distance between baselines as a share of the text height.</summary>
        internal const double LineSpacing = 1.6;

        /// <summary>The text's rectangle in its own plane, before the style scale, after alignment.</summary>
        internal void Extents(out double x0, out double x1, out double y0, out double y1)
        {
            // FormatWidth and TextIsWrapped never break or narrow lines in this stub, so a wrapped
            // text keeps its longest line's width, while RhinoCommon wraps a wrapped text at its
            // format width.
            var lines = Lines(PlainText);
            double h = TextHeight;
            double w = lines.Max(l => l.Length) * CharWidth * h;
            double height = h + (lines.Length - 1) * LineSpacing * h;
            switch (TextHorizontalAlignment)
            {
                case TextHorizontalAlignment.Center: x0 = -w / 2; break;
                case TextHorizontalAlignment.Right: x0 = -w; break;
                default: x0 = 0; break;
            }
            switch (TextVerticalAlignment)
            {
                case TextVerticalAlignment.Middle: case TextVerticalAlignment.MiddleOfTop: case TextVerticalAlignment.MiddleOfBottom:
                    y0 = -height / 2; break;
                case TextVerticalAlignment.Bottom: case TextVerticalAlignment.BottomOfBoundary: case TextVerticalAlignment.BottomOfTop:
                    y0 = 0; break;
                default: y0 = -height; break;
            }
            x1 = x0 + w;
            y1 = y0 + height;
        }

        /// <summary>Maps the text's own layout space onto its plane at the given scale.</summary>
        public Transform GetTextTransform(double textscale, DimensionStyle dimstyle) =>
            Rhino.Geometry.Transform.PlaneToPlane(Plane.WorldXY, Plane) * Rhino.Geometry.Transform.Scale(Point3d.Origin, textscale);

        public override BoundingBox GetBoundingBox(bool accurate)
        {
            Extents(out double x0, out double x1, out double y0, out double y1);
            var xf = GetTextTransform(DimensionScale, DimensionStyle);
            return new BoundingBox(new[] { new Point3d(x0, y0, 0), new Point3d(x1, y0, 0), new Point3d(x1, y1, 0), new Point3d(x0, y1, 0) }.Select(p => xf * p));
        }
        public override bool Transform(Transform xform)
        {
            var p = Plane;
            p.Transform(xform);
            Plane = p;
            return true;
        }
        public override GeometryBase Duplicate()
        {
            var t = new TextEntity
            {
                Plane = Plane, PlainText = PlainText, FormatWidth = FormatWidth, TextIsWrapped = TextIsWrapped,
                TextRotationRadians = TextRotationRadians, ParentDimensionStyle = ParentDimensionStyle, _bold = _bold, _italic = _italic,
            };
            t.CopyOverrides(this);
            return t;
        }
        public override GeometryBase DuplicateShallow() => Duplicate();
        public override string ToString() => PlainText;
    }
}

namespace Rhino.DocObjects
{
    public class Font
    {
        public enum FontWeight { Unset = 0, Thin = 1, Ultralight = 2, Light = 3, Normal = 4, Medium = 5, Semibold = 6, Bold = 7, Ultrabold = 8, Heavy = 9 }
        public enum FontStyle { Unset = 0, Upright = 1, Italic = 2, Oblique = 3 }

        public Font(string familyName) : this(familyName, FontWeight.Normal, FontStyle.Upright, false, false) { }
        public Font(string familyName, FontWeight weight, FontStyle style, bool underlined, bool strikethrough)
        {
            EnglishFamilyName = familyName;
            Weight = weight;
            Style = style;
            Underlined = underlined;
            Strikeout = strikethrough;
        }
        public string EnglishFamilyName { get; }
        public FontWeight Weight { get; }
        public FontStyle Style { get; }
        public bool Underlined { get; }
        public bool Strikeout { get; }
        public bool Bold => Weight >= FontWeight.Bold;
        public bool Italic => Style == FontStyle.Italic;
    }

    public class DimensionStyle
    {
        public enum MaskType { BackgroundColor = 0, MaskColor = 1 }

        public DimensionStyle() { Id = Guid.NewGuid(); }
        public Guid Id { get; internal set; }
        public int Index { get; internal set; } = -1;
        public string Name { get; set; } = "";
        public Font Font { get; set; } = new Font("Arial");
        public double TextHeight { get; set; } = 1.0;
        public double DimensionScale { get; set; } = 1.0;
        public Rhino.Geometry.TextHorizontalAlignment TextHorizontalAlignment { get; set; } = Rhino.Geometry.TextHorizontalAlignment.Left;
        public Rhino.Geometry.TextVerticalAlignment TextVerticalAlignment { get; set; } = Rhino.Geometry.TextVerticalAlignment.Top;
        public bool DrawForward { get; set; } = true;
        public Rhino.Geometry.TextOrientation TextOrientation { get; set; } = Rhino.Geometry.TextOrientation.InPlane;
        public bool DrawTextMask { get; set; }
        public MaskType MaskColorSource { get; set; } = MaskType.BackgroundColor;
        public System.Drawing.Color MaskColor { get; set; } = System.Drawing.Color.White;
        public double MaskOffset { get; set; }

        /// <summary>A copy that is not in any document's table.</summary>
        public DimensionStyle Duplicate()
        {
            var d = new DimensionStyle();
            d.CopyFrom(this);
            return d;
        }
        internal void CopyFrom(DimensionStyle s)
        {
            Name = s.Name; Font = s.Font; TextHeight = s.TextHeight; DimensionScale = s.DimensionScale;
            TextHorizontalAlignment = s.TextHorizontalAlignment; TextVerticalAlignment = s.TextVerticalAlignment;
            DrawForward = s.DrawForward; TextOrientation = s.TextOrientation; DrawTextMask = s.DrawTextMask;
            MaskColorSource = s.MaskColorSource; MaskColor = s.MaskColor; MaskOffset = s.MaskOffset;
        }
    }
}
