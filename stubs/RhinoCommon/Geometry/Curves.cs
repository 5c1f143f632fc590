// Stand-in for the host: Rhino.Geometry curves. Every curve here is piecewise linear (lines,
// polylines and poly curves of lines); arcs and splines are out of scope. Each curve exposes its
// vertices and the curve parameter at each vertex, and the algorithms work on that model.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Runtime;

namespace Rhino.Geometry
{
    public enum CurveEnd { None = 0, Start = 1, End = 2, Both = 3 }
    public enum CurveOffsetCornerStyle { None = 0, Sharp = 1, Round = 2, Smooth = 3, Chamfer = 4 }
    public enum CurveExtensionStyle { Line = 0, Arc = 1, Smooth = 2 }
    public enum PointContainment { Unset, Inside, Outside, Coincident }
    [Flags]
    public enum CurveSimplifyOptions
    {
        None = 0, SplitAtFullyMultipleKnots = 1, RebuildLines = 2, RebuildArcs = 4,
        RebuildRationals = 8, AdjustG1 = 16, Merge = 32, All = 63
    }

    public abstract class GeometryBase : CommonObject
    {
        public abstract BoundingBox GetBoundingBox(bool accurate);
        public virtual BoundingBox GetBoundingBox(Transform xform)
        {
            var dup = Duplicate();
            dup.Transform(xform);
            return dup.GetBoundingBox(true);
        }
        public abstract bool Transform(Transform xform);
        public abstract GeometryBase Duplicate();
        public virtual GeometryBase DuplicateShallow() => Duplicate();
    }

    /// <summary>A point object's geometry.</summary>
    public class Point : GeometryBase
    {
        public Point(Point3d location) { Location = location; }
        public Point3d Location { get; set; }
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Location, Location);
        public override bool Transform(Transform xform) { Location = xform * Location; return true; }
        public override GeometryBase Duplicate() => new Point(Location);
    }

    public abstract partial class Curve : GeometryBase
    {
        /// <summary>Vertices of the piecewise linear curve, in order.</summary>
        internal abstract Point3d[] Points { get; }
        /// <summary>Curve parameter at each vertex, strictly increasing.</summary>
        internal abstract double[] Parameters { get; }

        public Interval Domain => new Interval(Parameters[0], Parameters[Parameters.Length - 1]);
        public virtual int Degree => 1;
        public virtual int SpanCount => Points.Length - 1;
        public Interval SpanDomain(int spanIndex) => new Interval(Parameters[spanIndex], Parameters[spanIndex + 1]);
        public override bool IsValid => Points.Length >= 2 && Points.All(p => p.IsValid) && GetLength() > 0;
        public bool IsClosed => Points.Length > 2 && Points[0].DistanceTo(Points[Points.Length - 1]) <= RhinoMath.ZeroTolerance;
        public Point3d PointAtStart => Points[0];
        public Point3d PointAtEnd => Points[Points.Length - 1];
        public Vector3d TangentAtStart => TangentAt(Domain.T0);
        public Vector3d TangentAtEnd => TangentAt(Domain.T1);
        public double GetLength()
        {
            double l = 0;
            var p = Points;
            for (int i = 1; i < p.Length; i++) l += p[i - 1].DistanceTo(p[i]);
            return l;
        }
        public bool IsShort(double tolerance) => GetLength() <= tolerance;
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Points);
        public Curve DuplicateCurve() => (Curve)Duplicate();

        /// <summary>Index of the span holding t; a vertex parameter belongs to the span after it,
        /// the end parameter to the last span. Parameters outside the domain use the end spans.</summary>
        internal int SpanIndexAt(double t)
        {
            var ts = Parameters;
            if (t <= ts[0]) return 0;
            for (int i = 0; i < ts.Length - 1; i++)
                if (t < ts[i + 1]) return i;
            return ts.Length - 2;
        }
        /// <summary>Evaluates linearly in the span; outside the domain the end spans extend straight.</summary>
        public Point3d PointAt(double t)
        {
            int i = SpanIndexAt(t);
            var ts = Parameters; var p = Points;
            double s = (t - ts[i]) / (ts[i + 1] - ts[i]);
            return p[i] + (p[i + 1] - p[i]) * s;
        }
        /// <summary>Unit direction of the span at t (the span after a vertex, the last span at the end).</summary>
        public Vector3d TangentAt(double t)
        {
            int i = SpanIndexAt(t);
            var v = Points[i + 1] - Points[i];
            v.Unitize();
            return v;
        }

        /// <summary>Builds the host's curve type for the given vertices and parameters: a line curve
        /// for two vertices, a polyline curve otherwise.</summary>
        internal static Curve Create(IList<Point3d> points, IList<double> parameters)
        {
            if (points.Count == 2) return new LineCurve(points[0], points[1], parameters[0], parameters[1]);
            return new PolylineCurve(points, parameters);
        }
    }

    public class LineCurve : Curve
    {
        private Point3d[] _p;
        private double[] _t;
        public LineCurve(Point3d from, Point3d to) : this(from, to, 0, from.DistanceTo(to)) { }
        public LineCurve(Line line) : this(line.From, line.To) { }
        public LineCurve(Point3d from, Point3d to, double t0, double t1) { _p = new[] { from, to }; _t = new[] { t0, t1 }; }
        internal override Point3d[] Points => _p;
        internal override double[] Parameters => _t;
        public Line Line => new Line(_p[0], _p[1]);
        public override GeometryBase Duplicate() => new LineCurve(_p[0], _p[1], _t[0], _t[1]);
        public override bool Transform(Transform xform)
        {
            _p = _p.Select(p => xform * p).ToArray();
            return true;
        }
        public override string ToString() => "Line Curve";
    }

    public class PolylineCurve : Curve
    {
        private Point3d[] _p;
        private double[] _t;
        public PolylineCurve(IEnumerable<Point3d> points)
        {
            _p = points.ToArray();
            _t = Enumerable.Range(0, _p.Length).Select(i => (double)i).ToArray();
        }
        internal PolylineCurve(IEnumerable<Point3d> points, IEnumerable<double> parameters)
        {
            _p = points.ToArray();
            _t = parameters.ToArray();
        }
        internal override Point3d[] Points => _p;
        internal override double[] Parameters => _t;
        public Point3d Point(int index) => _p[index];
        public override GeometryBase Duplicate() => new PolylineCurve(_p, _t);
        public override bool Transform(Transform xform)
        {
            _p = _p.Select(p => xform * p).ToArray();
            return true;
        }
        public override string ToString() => "Polyline Curve";
    }

    /// <summary>Segments joined end to end; their domains chain into the poly curve's domain.</summary>
    public class PolyCurve : Curve
    {
        private readonly List<Curve> _segments = new List<Curve>();
        public PolyCurve() { }
        public int SegmentCount => _segments.Count;
        public Curve SegmentCurve(int index) => _segments[index];
        public Interval SegmentDomain(int segmentIndex) => _segments[segmentIndex].Domain;
        public int SegmentIndex(double polycurveParameter)
        {
            for (int i = 0; i < _segments.Count; i++)
                if (polycurveParameter < _segments[i].Domain.T1) return i;
            return _segments.Count - 1;
        }
        /// <summary>Appends a copy of the curve, moving its domain to start where this one ends.</summary>
        public bool Append(Curve curve)
        {
            if (curve == null) return false;
            if (curve is PolyCurve pc)
            {
                foreach (var s in pc._segments) Append(s);
                return true;
            }
            var dup = curve.DuplicateCurve();
            if (_segments.Count > 0)
            {
                double shift = _segments[_segments.Count - 1].Domain.T1 - dup.Domain.T0;
                dup = Create(dup.Points, dup.Parameters.Select(t => t + shift).ToArray());
            }
            _segments.Add(dup);
            return true;
        }
        /// <summary>Reverses the order of the segments and each segment, for Curve.Reverse.</summary>
        internal void ReverseSegments()
        {
            _segments.Reverse();
            foreach (var s in _segments) s.Reverse();
        }
        /// <summary>Nested poly curves are flattened on Append, so there is nothing left to do.</summary>
        public bool RemoveNesting() => false;
        internal override Point3d[] Points => Joined(s => s.Points);
        internal override double[] Parameters => Joined(s => s.Parameters);
        /// <summary>The segments' values end to end, each shared end taken once.</summary>
        private T[] Joined<T>(Func<Curve, T[]> of)
        {
            var all = new List<T>();
            foreach (var s in _segments) all.AddRange(all.Count == 0 ? of(s) : of(s).Skip(1));
            return all.ToArray();
        }
        public override GeometryBase Duplicate()
        {
            var pc = new PolyCurve();
            foreach (var s in _segments) pc._segments.Add(s.DuplicateCurve());
            return pc;
        }
        public override bool Transform(Transform xform)
        {
            foreach (var s in _segments) s.Transform(xform);
            return true;
        }
        public override string ToString() => "Polycurve";
    }
}
