// Stand-in for the host: the value types of Rhino.Geometry (points, vectors, planes, intervals,
// transforms, boxes, lines and polylines), computed for real.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Rhino.Geometry
{
    public struct Point2d
    {
        public Point2d(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public struct Point3d : IEquatable<Point3d>
    {
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Point3d(Point3d point) { X = point.X; Y = point.Y; Z = point.Z; }
        public Point3d(Vector3d vector) { X = vector.X; Y = vector.Y; Z = vector.Z; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public static Point3d Origin => new Point3d(0, 0, 0);
        public static Point3d Unset => new Point3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);
        public bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y) && RhinoMath.IsValidDouble(Z);
        public double DistanceTo(Point3d other) => (this - other).Length;
        public void Transform(Transform xform) { this = xform * this; }
        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
        public static Point3d operator -(Point3d p, Vector3d v) => new Point3d(p.X - v.X, p.Y - v.Y, p.Z - v.Z);
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Point3d operator +(Point3d a, Point3d b) => new Point3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Point3d operator *(Point3d p, double t) => new Point3d(p.X * t, p.Y * t, p.Z * t);
        public static Point3d operator *(double t, Point3d p) => p * t;
        public static Point3d operator /(Point3d p, double t) => new Point3d(p.X / t, p.Y / t, p.Z / t);
        public static bool operator ==(Point3d a, Point3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Point3d a, Point3d b) => !(a == b);
        public bool Equals(Point3d other) => this == other;
        public override bool Equals(object obj) => obj is Point3d p && this == p;
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
    }

    public struct Vector3d : IEquatable<Vector3d>
    {
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Vector3d(Vector3d vector) { X = vector.X; Y = vector.Y; Z = vector.Z; }
        public Vector3d(Point3d point) { X = point.X; Y = point.Y; Z = point.Z; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public static Vector3d Zero => new Vector3d(0, 0, 0);
        public static Vector3d Unset => new Vector3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);
        public bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y) && RhinoMath.IsValidDouble(Z);
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
        public bool Unitize()
        {
            double l = Length;
            if (l == 0 || !IsValid) return false;
            X /= l; Y /= l; Z /= l;
            return true;
        }
        /// <summary>Rotates counter-clockwise about the axis (right hand rule).</summary>
        public bool Rotate(double angleRadians, Vector3d rotationAxis)
        {
            this = Rhino.Geometry.Transform.Rotation(angleRadians, rotationAxis, Point3d.Origin) * this;
            return true;
        }
        public void Transform(Transform xform) { this = xform * this; }
        public static double Multiply(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        public static Vector3d CrossProduct(Vector3d a, Vector3d b) =>
            new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        /// <summary>Angle between the vectors in [0, pi].</summary>
        public static double VectorAngle(Vector3d a, Vector3d b)
        {
            double la = a.Length, lb = b.Length;
            if (la == 0 || lb == 0) return RhinoMath.UnsetValue;
            double c = Multiply(a, b) / (la * lb);
            return Math.Acos(Math.Max(-1, Math.Min(1, c)));
        }
        /// <summary>Angle from a to b measured counter-clockwise about the plane's Z, in [0, 2pi).</summary>
        public static double VectorAngle(Vector3d a, Vector3d b, Plane plane)
        {
            double ax = Multiply(a, plane.XAxis), ay = Multiply(a, plane.YAxis);
            double bx = Multiply(b, plane.XAxis), by = Multiply(b, plane.YAxis);
            double angle = Math.Atan2(by, bx) - Math.Atan2(ay, ax);
            while (angle < 0) angle += 2 * Math.PI;
            while (angle >= 2 * Math.PI) angle -= 2 * Math.PI;
            return angle;
        }
        /// <summary>Angle from a to b counter-clockwise about the given normal, in [0, 2pi).</summary>
        public static double VectorAngle(Vector3d a, Vector3d b, Vector3d vNormal) =>
            VectorAngle(a, b, new Plane(Point3d.Origin, vNormal));
        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3d operator -(Vector3d a) => new Vector3d(-a.X, -a.Y, -a.Z);
        public static Vector3d operator *(Vector3d a, double t) => new Vector3d(a.X * t, a.Y * t, a.Z * t);
        public static Vector3d operator *(double t, Vector3d a) => a * t;
        public static double operator *(Vector3d a, Vector3d b) => Multiply(a, b);
        public static Vector3d operator /(Vector3d a, double t) => new Vector3d(a.X / t, a.Y / t, a.Z / t);
        public static bool operator ==(Vector3d a, Vector3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Vector3d a, Vector3d b) => !(a == b);
        public bool Equals(Vector3d other) => this == other;
        public override bool Equals(object obj) => obj is Vector3d v && this == v;
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
    }


    public static class RhinoMath
    {
        public const double UnsetValue = -1.23432101234321E+308;
        public const double ZeroTolerance = 2.3283064365386963e-10;
        public const double SqrtEpsilon = 1.490116119385000000e-8;
        public static bool IsValidDouble(double x) => x != UnsetValue && !double.IsNaN(x) && !double.IsInfinity(x);
    }

    public struct Interval
    {
        public Interval(double t0, double t1) { T0 = t0; T1 = t1; }
        public double T0 { get; set; }
        public double T1 { get; set; }
        public double Min => Math.Min(T0, T1);
        public double Max => Math.Max(T0, T1);
        public double Mid => 0.5 * (T0 + T1);
        public double Length => T1 - T0;
        public bool IsValid => RhinoMath.IsValidDouble(T0) && RhinoMath.IsValidDouble(T1);
        public double ParameterAt(double normalized) => T0 + normalized * (T1 - T0);
        public static Interval Unset => new Interval(RhinoMath.UnsetValue, RhinoMath.UnsetValue);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0} To {1}", T0, T1);
    }

    public struct Plane : IEquatable<Plane>
    {
        private Point3d _origin;
        private Vector3d _x, _y, _z;

        public Plane(Plane other) { this = other; }
        public Plane(Point3d origin, Vector3d normal)
        {
            _origin = origin;
            _z = normal; _z.Unitize();
            // A perpendicular X chosen the host's way: world X projected when possible.
            Vector3d seed = Math.Abs(_z.Z) > 0.9 ? Vector3d.XAxis : Vector3d.ZAxis;
            if (Math.Abs(_z.Z) > 0.9)
            {
                _y = Vector3d.CrossProduct(_z, seed); _y.Unitize();
                _x = Vector3d.CrossProduct(_y, _z); _x.Unitize();
            }
            else
            {
                _x = Vector3d.CrossProduct(seed, _z); _x.Unitize();
                _y = Vector3d.CrossProduct(_z, _x); _y.Unitize();
            }
        }
        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
        {
            _origin = origin;
            _x = xDirection; _x.Unitize();
            _z = Vector3d.CrossProduct(xDirection, yDirection); _z.Unitize();
            _y = Vector3d.CrossProduct(_z, _x); _y.Unitize();
        }
        public Point3d Origin { get => _origin; set => _origin = value; }
        public double OriginX => _origin.X;
        public double OriginY => _origin.Y;
        public double OriginZ => _origin.Z;
        public Vector3d XAxis { get => _x; set => _x = value; }
        public Vector3d YAxis { get => _y; set => _y = value; }
        public Vector3d ZAxis { get => _z; set => _z = value; }
        public Vector3d Normal => _z;
        public bool IsValid => _origin.IsValid && _x.IsValid && _z.IsValid && _z.Length > 0;
        public static Plane WorldXY => new Plane(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis);
        public static Plane Unset => new Plane { _origin = Point3d.Unset, _x = Vector3d.Unset, _y = Vector3d.Unset, _z = Vector3d.Unset };

        public Point3d PointAt(double u, double v) => _origin + _x * u + _y * v;
        /// <summary>Signed distance along the normal.</summary>
        public double DistanceTo(Point3d p) => Vector3d.Multiply(p - _origin, _z);
        public Point3d ClosestPoint(Point3d p) => p - _z * DistanceTo(p);
        public bool ClosestParameter(Point3d p, out double s, out double t)
        {
            var d = p - _origin;
            s = Vector3d.Multiply(d, _x);
            t = Vector3d.Multiply(d, _y);
            return true;
        }
        public bool Transform(Transform xform)
        {
            var o = xform * _origin;
            var x = xform * (_origin + _x) - o;
            var y = xform * (_origin + _y) - o;
            this = new Plane(o, x, y);
            return true;
        }

        public static bool operator ==(Plane a, Plane b) => a._origin == b._origin && a._x == b._x && a._y == b._y && a._z == b._z;
        public static bool operator !=(Plane a, Plane b) => !(a == b);
        public bool Equals(Plane other) => this == other;
        public override bool Equals(object obj) => obj is Plane p && this == p;
        public override int GetHashCode() => _origin.GetHashCode() ^ _z.GetHashCode();
        public override string ToString() => string.Format(CultureInfo.InvariantCulture,
            "Origin={0} XAxis={1}, YAxis={2}, ZAxis={3}", _origin, _x, _y, _z);
    }

    /// <summary>A 4x4 matrix acting on column vectors.</summary>
    public struct Transform
    {
        /// <summary>
        /// The matrix lives in a lazily allocated array, so once any entry has been read or
        /// written, copies of a Transform share that array, and writing through the indexer of one
        /// copy changes the others. RhinoCommon's Transform is a plain value type whose copies are
        /// independent.
        /// </summary>
        private double[] _m;
        private double[] M => _m ?? (_m = new double[16]);
        public double this[int row, int column]
        {
            get => M[row * 4 + column];
            set => M[row * 4 + column] = value;
        }

        public static Transform Identity
        {
            get
            {
                var t = new Transform();
                for (int i = 0; i < 4; i++) t[i, i] = 1;
                return t;
            }
        }
        /// <summary>
        /// A default Transform reports false here because its array is still null. In RhinoCommon a
        /// default Transform is a zero matrix, and IsValid on it is true because all sixteen values
        /// are valid numbers.
        /// </summary>
        public bool IsValid => _m != null && _m.All(RhinoMath.IsValidDouble);
        public static Transform Translation(Vector3d motion)
        {
            var t = Identity;
            t[0, 3] = motion.X; t[1, 3] = motion.Y; t[2, 3] = motion.Z;
            return t;
        }
        public static Transform Translation(double dx, double dy, double dz) => Translation(new Vector3d(dx, dy, dz));
        public static Transform Scale(Point3d anchor, double scaleFactor)
        {
            var t = Identity;
            for (int i = 0; i < 3; i++) t[i, i] = scaleFactor;
            t[0, 3] = anchor.X * (1 - scaleFactor);
            t[1, 3] = anchor.Y * (1 - scaleFactor);
            t[2, 3] = anchor.Z * (1 - scaleFactor);
            return t;
        }
        public static Transform Rotation(double angleRadians, Vector3d axis, Point3d center)
        {
            var a = axis; a.Unitize();
            double c = Math.Cos(angleRadians), s = Math.Sin(angleRadians), k = 1 - c;
            var r = Identity;
            r[0, 0] = c + a.X * a.X * k; r[0, 1] = a.X * a.Y * k - a.Z * s; r[0, 2] = a.X * a.Z * k + a.Y * s;
            r[1, 0] = a.Y * a.X * k + a.Z * s; r[1, 1] = c + a.Y * a.Y * k; r[1, 2] = a.Y * a.Z * k - a.X * s;
            r[2, 0] = a.Z * a.X * k - a.Y * s; r[2, 1] = a.Z * a.Y * k + a.X * s; r[2, 2] = c + a.Z * a.Z * k;
            return Translation(new Vector3d(center)) * r * Translation(-new Vector3d(center));
        }
        /// <summary>Maps the frame of plane0 onto the frame of plane1.</summary>
        public static Transform PlaneToPlane(Plane plane0, Plane plane1)
        {
            var toWorld = ChangeBasisFromPlane(plane1);
            var fromPlane0 = Identity;
            fromPlane0[0, 0] = plane0.XAxis.X; fromPlane0[0, 1] = plane0.XAxis.Y; fromPlane0[0, 2] = plane0.XAxis.Z;
            fromPlane0[1, 0] = plane0.YAxis.X; fromPlane0[1, 1] = plane0.YAxis.Y; fromPlane0[1, 2] = plane0.YAxis.Z;
            fromPlane0[2, 0] = plane0.ZAxis.X; fromPlane0[2, 1] = plane0.ZAxis.Y; fromPlane0[2, 2] = plane0.ZAxis.Z;
            return toWorld * fromPlane0 * Translation(-new Vector3d(plane0.Origin));
        }
        private static Transform ChangeBasisFromPlane(Plane p)
        {
            var t = Identity;
            t[0, 0] = p.XAxis.X; t[1, 0] = p.XAxis.Y; t[2, 0] = p.XAxis.Z;
            t[0, 1] = p.YAxis.X; t[1, 1] = p.YAxis.Y; t[2, 1] = p.YAxis.Z;
            t[0, 2] = p.ZAxis.X; t[1, 2] = p.ZAxis.Y; t[2, 2] = p.ZAxis.Z;
            t[0, 3] = p.OriginX; t[1, 3] = p.OriginY; t[2, 3] = p.OriginZ;
            return t;
        }
        public static Transform PlanarProjection(Plane plane)
        {
            var n = plane.ZAxis;
            var t = Identity;
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    t[i, j] -= Get(n, i) * Get(n, j);
            double d = Vector3d.Multiply(new Vector3d(plane.Origin), n);
            t[0, 3] = n.X * d; t[1, 3] = n.Y * d; t[2, 3] = n.Z * d;
            return t;
        }
        private static double Get(Vector3d v, int i) => i == 0 ? v.X : i == 1 ? v.Y : v.Z;

        public static Transform operator *(Transform a, Transform b)
        {
            var r = new Transform();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                {
                    double s = 0;
                    for (int k = 0; k < 4; k++) s += a[i, k] * b[k, j];
                    r[i, j] = s;
                }
            return r;
        }
        public static Point3d operator *(Transform t, Point3d p)
        {
            double w = t[3, 0] * p.X + t[3, 1] * p.Y + t[3, 2] * p.Z + t[3, 3];
            if (w == 0) w = 1;
            return new Point3d(
                (t[0, 0] * p.X + t[0, 1] * p.Y + t[0, 2] * p.Z + t[0, 3]) / w,
                (t[1, 0] * p.X + t[1, 1] * p.Y + t[1, 2] * p.Z + t[1, 3]) / w,
                (t[2, 0] * p.X + t[2, 1] * p.Y + t[2, 2] * p.Z + t[2, 3]) / w);
        }
        public static Vector3d operator *(Transform t, Vector3d v) => new Vector3d(
            t[0, 0] * v.X + t[0, 1] * v.Y + t[0, 2] * v.Z,
            t[1, 0] * v.X + t[1, 1] * v.Y + t[1, 2] * v.Z,
            t[2, 0] * v.X + t[2, 1] * v.Y + t[2, 2] * v.Z);
    }

    public struct BoundingBox
    {
        public BoundingBox(Point3d min, Point3d max) { Min = min; Max = max; }
        public BoundingBox(double minX, double minY, double minZ, double maxX, double maxY, double maxZ)
        {
            Min = new Point3d(minX, minY, minZ); Max = new Point3d(maxX, maxY, maxZ);
        }
        public BoundingBox(IEnumerable<Point3d> points)
        {
            this = Empty;
            foreach (var p in points) Union(p);
        }
        public Point3d Min { get; set; }
        public Point3d Max { get; set; }
        public static BoundingBox Empty => new BoundingBox(new Point3d(1, 0, 0), new Point3d(-1, 0, 0));
        public static BoundingBox Unset => new BoundingBox(Point3d.Unset, Point3d.Unset);
        public bool IsValid => Min.IsValid && Max.IsValid && Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;
        public Point3d Center => new Point3d(0.5 * (Min.X + Max.X), 0.5 * (Min.Y + Max.Y), 0.5 * (Min.Z + Max.Z));
        public Vector3d Diagonal => Max - Min;
        public double Area
        {
            get
            {
                var d = Diagonal;
                return 2 * (d.X * d.Y + d.Y * d.Z + d.Z * d.X);
            }
        }
        public void Union(Point3d p)
        {
            if (!p.IsValid) return;
            if (!IsValid) { Min = p; Max = p; return; }
            Min = new Point3d(Math.Min(Min.X, p.X), Math.Min(Min.Y, p.Y), Math.Min(Min.Z, p.Z));
            Max = new Point3d(Math.Max(Max.X, p.X), Math.Max(Max.Y, p.Y), Math.Max(Max.Z, p.Z));
        }
        public void Union(BoundingBox other)
        {
            if (!other.IsValid) return;
            if (!IsValid) { this = other; return; }
            Union(other.Min); Union(other.Max);
        }
        public static BoundingBox Union(BoundingBox a, BoundingBox b) { a.Union(b); return a; }
        public void Inflate(double amount) { Inflate(amount, amount, amount); }
        public void Inflate(double x, double y, double z)
        {
            if (!IsValid) return;
            Min = new Point3d(Min.X - x, Min.Y - y, Min.Z - z);
            Max = new Point3d(Max.X + x, Max.Y + y, Max.Z + z);
        }
        public Point3d[] GetCorners()
        {
            var c = new Point3d[8];
            int i = 0;
            foreach (var z in new[] { Min.Z, Max.Z })
                foreach (var y in new[] { Min.Y, Max.Y })
                    foreach (var x in new[] { Min.X, Max.X })
                        c[i++] = new Point3d(x, y, z);
            return c;
        }
        public bool Transform(Transform xform)
        {
            if (!IsValid) return false;
            this = new BoundingBox(GetCorners().Select(p => xform * p));
            return true;
        }
        public bool Contains(Point3d p) => IsValid && p.X >= Min.X && p.X <= Max.X && p.Y >= Min.Y && p.Y <= Max.Y && p.Z >= Min.Z && p.Z <= Max.Z;
        internal bool Overlaps(BoundingBox o) => IsValid && o.IsValid
            && Min.X <= o.Max.X && o.Min.X <= Max.X && Min.Y <= o.Max.Y && o.Min.Y <= Max.Y && Min.Z <= o.Max.Z && o.Min.Z <= Max.Z;
        public override string ToString() => $"{Min} - {Max}";
    }

    public struct Box
    {
        public Box(BoundingBox bbox)
        {
            Plane = Plane.WorldXY;
            X = new Interval(bbox.Min.X, bbox.Max.X);
            Y = new Interval(bbox.Min.Y, bbox.Max.Y);
            Z = new Interval(bbox.Min.Z, bbox.Max.Z);
        }
        public Box(Plane basePlane, Interval xSize, Interval ySize, Interval zSize)
        {
            Plane = basePlane; X = xSize; Y = ySize; Z = zSize;
        }
        public Plane Plane { get; set; }
        public Interval X { get; set; }
        public Interval Y { get; set; }
        public Interval Z { get; set; }
        public static Box Empty => new Box(Plane.WorldXY, new Interval(0, 0), new Interval(0, 0), new Interval(0, 0));
        public Point3d PointAt(double x, double y, double z) =>
            Plane.Origin + Plane.XAxis * X.ParameterAt(x) + Plane.YAxis * Y.ParameterAt(y) + Plane.ZAxis * Z.ParameterAt(z);
        /// <summary>Moves the box; a uniform scale scales its extents, other maps keep the frame's axes.</summary>
        public bool Transform(Transform xform)
        {
            var o = xform * Plane.Origin;
            var xa = xform * Plane.XAxis;
            var ya = xform * Plane.YAxis;
            var za = xform * Plane.ZAxis;
            double sx = xa.Length, sy = ya.Length, sz = za.Length;
            Plane = new Plane(o, xa, ya);
            X = new Interval(X.T0 * sx, X.T1 * sx);
            Y = new Interval(Y.T0 * sy, Y.T1 * sy);
            Z = new Interval(Z.T0 * sz, Z.T1 * sz);
            return true;
        }
    }

    public struct Rectangle3d
    {
        public Rectangle3d(Plane plane, Interval x, Interval y) { Plane = plane; X = x; Y = y; }
        public Plane Plane { get; }
        public Interval X { get; }
        public Interval Y { get; }
        public double Width => Math.Abs(X.Length);
        public double Height => Math.Abs(Y.Length);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "R({0} x {1})", Width, Height);
    }

    public struct Sphere
    {
        public Sphere(Point3d center, double radius) { Center = center; Radius = radius; }
        public Point3d Center { get; set; }
        public double Radius { get; set; }
    }

    public struct Line
    {
        public Line(Point3d from, Point3d to) { From = from; To = to; }
        public Point3d From { get; set; }
        public Point3d To { get; set; }
        public double Length => From.DistanceTo(To);
        public bool IsValid => From.IsValid && To.IsValid && From != To;
        public Point3d PointAt(double t) => From + (To - From) * t;
        public override string ToString() => $"{From},{To}";
    }

    public class Polyline : List<Point3d>
    {
        public Polyline() { }
        public Polyline(IEnumerable<Point3d> points) : base(points) { }
        public double Length
        {
            get
            {
                double l = 0;
                for (int i = 1; i < Count; i++) l += this[i - 1].DistanceTo(this[i]);
                return l;
            }
        }
        public bool IsValid => Count >= 2 && Length > 0;
        public bool IsClosed => Count > 2 && this[0] == this[Count - 1];
        public int SegmentCount => Math.Max(0, Count - 1);
        public PolylineCurve ToPolylineCurve() => new PolylineCurve(this);
    }

    public struct ComponentIndex
    {
        public ComponentIndex(ComponentIndexType type, int index) { ComponentIndexType = type; Index = index; }
        public ComponentIndexType ComponentIndexType { get; }
        public int Index { get; }
        public static ComponentIndex Unset => new ComponentIndex(ComponentIndexType.InvalidType, -1);
    }

    /// <summary>
    /// Only InvalidType is declared in this stub, while RhinoCommon's ComponentIndexType also lists
    /// the vertex, edge, face and other component kinds.
    /// </summary>
    public enum ComponentIndexType { InvalidType = 0 }

    /// <summary>The host's space morphs bend geometry; the plug-in only names the type.</summary>
    public abstract class SpaceMorph
    {
    }

    /// <summary>
    /// This stub has no members besides Default, while RhinoCommon's MeshingParameters carries
    /// mesh-density and tolerance settings.
    /// </summary>
    public class MeshingParameters
    {
        public static MeshingParameters Default => new MeshingParameters();
    }
}
