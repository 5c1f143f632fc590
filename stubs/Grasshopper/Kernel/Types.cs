// Stand-in for the host: Grasshopper.Kernel.Types — the goo wrappers that carry data between
// parameters, and the plain value goo the plug-in casts from and to.
using System;
using System.Drawing;
using System.Globalization;
using GH_IO.Serialization;
using Rhino;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
    public interface IGH_Goo
    {
        bool IsValid { get; }
        string IsValidWhyNot { get; }
        string TypeName { get; }
        string TypeDescription { get; }
        IGH_Goo Duplicate();
        bool CastFrom(object source);
        bool CastTo<Q>(out Q target);
        object ScriptVariable();
        bool Write(GH_IWriter writer);
        bool Read(GH_IReader reader);
    }

    public abstract class GH_Goo<T> : IGH_Goo
    {
        protected T m_value;
        protected GH_Goo() { }
        protected GH_Goo(T internal_data) { m_value = internal_data; }

        public virtual T Value { get => m_value; set => m_value = value; }
        public abstract bool IsValid { get; }
        public virtual string IsValidWhyNot => IsValid ? string.Empty : "Invalid " + TypeName;
        public abstract string TypeName { get; }
        public abstract string TypeDescription { get; }
        public abstract IGH_Goo Duplicate();
        public abstract override string ToString();
        /// <summary>
        /// Only takes a source that already holds a T, and CastTo only gives a target type that the
        /// value already is; the Grasshopper value goo also convert between related kinds, such as
        /// parsing a number from text.
        /// </summary>
        public virtual bool CastFrom(object source)
        {
            if (source is T t) { m_value = t; return true; }
            return false;
        }
        public virtual bool CastTo<Q>(out Q target)
        {
            if (m_value is Q q) { target = q; return true; }
            target = default(Q);
            return false;
        }
        public virtual object ScriptVariable() => m_value;
        public virtual bool Write(GH_IWriter writer) => true;
        public virtual bool Read(GH_IReader reader) => true;
    }

    public interface IGH_GeometricGoo : IGH_Goo
    {
        BoundingBox Boundingbox { get; }
        Guid ReferenceID { get; set; }
        bool IsReferencedGeometry { get; }
        bool LoadGeometry();
        bool LoadGeometry(RhinoDoc doc);
        IGH_GeometricGoo DuplicateGeometry();
        BoundingBox GetBoundingBox(Transform xform);
        IGH_GeometricGoo Transform(Transform xform);
        IGH_GeometricGoo Morph(SpaceMorph xmorph);
    }

    public abstract class GH_GeometricGoo<T> : GH_Goo<T>, IGH_GeometricGoo
    {
        protected GH_GeometricGoo() { }
        protected GH_GeometricGoo(T internal_data) : base(internal_data) { }
        public abstract BoundingBox Boundingbox { get; }
        public virtual Guid ReferenceID { get; set; }
        public virtual bool IsReferencedGeometry => ReferenceID != Guid.Empty;
        public bool LoadGeometry() => LoadGeometry(RhinoDoc.ActiveDoc);
        public virtual bool LoadGeometry(RhinoDoc doc) => false;
        public override IGH_Goo Duplicate() => DuplicateGeometry();
        public abstract IGH_GeometricGoo DuplicateGeometry();
        public abstract BoundingBox GetBoundingBox(Transform xform);
        public abstract IGH_GeometricGoo Transform(Transform xform);
        public abstract IGH_GeometricGoo Morph(SpaceMorph xmorph);
    }

    /// <summary>Plain value goo: valid when it holds a value, duplicated by copy.</summary>
    public abstract class GH_ValueGoo<T> : GH_Goo<T>
    {
        protected GH_ValueGoo() { }
        protected GH_ValueGoo(T value) : base(value) { }
        public override bool IsValid => m_value != null;
        public override string TypeName => GetType().Name.Substring(3);
        public override string TypeDescription => "A " + TypeName.ToLowerInvariant() + " value";
        public override IGH_Goo Duplicate() => (IGH_Goo)MemberwiseClone();
        protected static string F(double v) => v.ToString(CultureInfo.InvariantCulture);
    }

    public class GH_Number : GH_ValueGoo<double>
    {
        public GH_Number() { }
        public GH_Number(double value) : base(value) { }
        public override string ToString() => F(m_value);
    }
    public class GH_Integer : GH_ValueGoo<int>
    {
        public GH_Integer() { }
        public GH_Integer(int value) : base(value) { }
        public override string ToString() => m_value.ToString(CultureInfo.InvariantCulture);
    }
    public class GH_Boolean : GH_ValueGoo<bool>
    {
        public GH_Boolean() { }
        public GH_Boolean(bool value) : base(value) { }
        public override string ToString() => m_value ? "True" : "False";
    }
    public class GH_String : GH_ValueGoo<string>
    {
        public GH_String() { }
        public GH_String(string value) : base(value) { }
        public override string ToString() => m_value;
    }
    public class GH_Guid : GH_ValueGoo<Guid>
    {
        public GH_Guid() { }
        public GH_Guid(Guid value) : base(value) { }
        public override string ToString() => m_value.ToString();
    }
    public class GH_Time : GH_ValueGoo<DateTime>
    {
        public GH_Time() { }
        public GH_Time(DateTime value) : base(value) { }
        public override string ToString() => m_value.ToString(CultureInfo.InvariantCulture);
    }
    public class GH_Colour : GH_ValueGoo<Color>
    {
        public GH_Colour() { }
        public GH_Colour(Color value) : base(value) { }
        public override string ToString() => $"{m_value.R},{m_value.G},{m_value.B}";
    }
    public class GH_Interval : GH_ValueGoo<Interval>
    {
        public GH_Interval() { }
        public GH_Interval(Interval value) : base(value) { }
        public override string ToString() => $"{F(m_value.T0)} To {F(m_value.T1)}";
    }
    /// <summary>
    /// This derives from plain value goo here. So, unlike Grasshopper's GH_Point, it is not
    /// IGH_GeometricGoo and has no bounding box, transform or reference id. The same holds for the
    /// vector, plane, rectangle and curve goo below.
    /// </summary>
    public class GH_Point : GH_ValueGoo<Point3d>
    {
        public GH_Point() { }
        public GH_Point(Point3d value) : base(value) { }
        public override string ToString() => $"{{{F(m_value.X)}, {F(m_value.Y)}, {F(m_value.Z)}}}";
    }
    public class GH_Vector : GH_ValueGoo<Vector3d>
    {
        public GH_Vector() { }
        public GH_Vector(Vector3d value) : base(value) { }
        public override string ToString() => $"{{{F(m_value.X)}, {F(m_value.Y)}, {F(m_value.Z)}}}";
    }
    public class GH_Plane : GH_ValueGoo<Plane>
    {
        public GH_Plane() { }
        public GH_Plane(Plane value) : base(value) { }
        public override bool IsValid => m_value.IsValid;
        public override string ToString() =>
            $"O({F(m_value.OriginX)},{F(m_value.OriginY)},{F(m_value.OriginZ)}) Z({F(m_value.ZAxis.X)},{F(m_value.ZAxis.Y)},{F(m_value.ZAxis.Z)})";
    }
    public class GH_Rectangle : GH_ValueGoo<Rectangle3d>
    {
        public GH_Rectangle() { }
        public GH_Rectangle(Rectangle3d value) : base(value) { }
        public override string ToString() => m_value.ToString();
    }
    public class GH_Curve : GH_ValueGoo<Curve>
    {
        public GH_Curve() { }
        public GH_Curve(Curve value) : base(value) { }
        public override bool IsValid => m_value != null && m_value.IsValid;
        public override IGH_Goo Duplicate() => new GH_Curve(m_value?.DuplicateCurve());
        public override string ToString() => m_value?.ToString() ?? "Null Curve";
    }
}
