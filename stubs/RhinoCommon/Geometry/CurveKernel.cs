// Stand-in for the host: the shared geometry behind the curve algorithms of Rhino.Geometry (span
// against span intersection, plane coordinates, polygon area and point in polygon).
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry.Intersect;

namespace Rhino.Geometry
{
    internal static class CurveKernel
    {
        /// <summary>One meeting of two spans in normalized span parameters (0..1; any value on an
        /// unbounded line); an overlap runs from (A0, B0) to (A1, B1).</summary>
        internal struct Hit { public bool Overlap; public double A0, A1, B0, B1; }

        internal static double Lerp(double a, double b, double s) => s == 1 ? b : a + (b - a) * s;
        internal static Point3d Lerp(Point3d a, Point3d b, double s) => s == 1 ? b : a + (b - a) * s;
        private static double Clamp01(double s) => Math.Max(0, Math.Min(1, s));
        private static double DistanceToLine(Point3d p, Point3d origin, Vector3d dir) =>
            Vector3d.CrossProduct(p - origin, dir).Length / dir.Length;

        /// <summary>Where span a0-a1 meets span b0-b1 (the unbounded line through b0, b1 when
        /// bLine): collinear spans sharing more than tol give one overlap; otherwise the closest
        /// points, when they are within tol.</summary>
        internal static Hit? SpanSpan(Point3d a0, Point3d a1, Point3d b0, Point3d b1, bool bLine, double tol)
        {
            Vector3d u = a1 - a0, v = b1 - b0;
            double a = u * u, e = v * v;
            if (a == 0 || e == 0) return null;
            bool collinear = DistanceToLine(a0, b0, v) <= tol && DistanceToLine(a1, b0, v) <= tol
                || !bLine && DistanceToLine(b0, a0, u) <= tol && DistanceToLine(b1, a0, u) <= tol;
            if (collinear)
            {
                double lo = 0, hi = 1;
                if (!bLine)
                {
                    double s0 = (b0 - a0) * u / a, s1 = (b1 - a0) * u / a;
                    lo = Math.Max(0, Math.Min(s0, s1));
                    hi = Math.Min(1, Math.Max(s0, s1));
                }
                if ((hi - lo) * Math.Sqrt(a) > tol)
                {
                    double OnB(double s) { double t = (Lerp(a0, a1, s) - b0) * v / e; return bLine ? t : Clamp01(t); }
                    return new Hit { Overlap = true, A0 = lo, A1 = hi, B0 = OnB(lo), B1 = OnB(hi) };
                }
            }
            // Closest points of the two segments (the second one unbounded for a line).
            Vector3d r = a0 - b0;
            double b = u * v, c = u * r, f = v * r, denom = a * e - b * b;
            double sa = denom > 1e-14 * a * e ? Clamp01((b * f - c * e) / denom) : 0;
            double sb = (b * sa + f) / e;
            if (!bLine && sb < 0) { sb = 0; sa = Clamp01(-c / a); }
            else if (!bLine && sb > 1) { sb = 1; sa = Clamp01((b - c) / a); }
            if (Lerp(a0, a1, sa).DistanceTo(Lerp(b0, b1, sb)) > tol) return null;
            return new Hit { A0 = sa, A1 = sa, B0 = sb, B1 = sb };
        }

        private static bool Apart(Point3d a0, Point3d a1, Point3d b0, Point3d b1, double tol) =>
            Math.Min(a0.X, a1.X) > Math.Max(b0.X, b1.X) + tol || Math.Min(b0.X, b1.X) > Math.Max(a0.X, a1.X) + tol ||
            Math.Min(a0.Y, a1.Y) > Math.Max(b0.Y, b1.Y) + tol || Math.Min(b0.Y, b1.Y) > Math.Max(a0.Y, a1.Y) + tol ||
            Math.Min(a0.Z, a1.Z) > Math.Max(b0.Z, b1.Z) + tol || Math.Min(b0.Z, b1.Z) > Math.Max(a0.Z, a1.Z) + tol;

        /// <summary>The events of all span pairs of curve A against curve B (an unbounded line
        /// when bLine, with parameters 0 and 1 at its two points). With self, B is A: only pairs
        /// of different spans count, and the shared vertex of adjacent spans (and the seam of a
        /// closed curve) is left out. Overlaps that continue each other are chained, points inside
        /// an overlap dropped, hits found twice (at a shared vertex) merged, and the result sorted
        /// along A.</summary>
        internal static List<IntersectionEvent> Intersect(Curve curveA, Point3d[] bp, double[] bt, bool bLine, bool self, double tol)
        {
            tol = Math.Max(tol, RhinoMath.ZeroTolerance);
            Point3d[] ap = curveA.Points;
            double[] at = curveA.Parameters;
            int na = ap.Length - 1, nb = bp.Length - 1;
            bool closed = self && curveA.IsClosed;
            var raw = new List<IntersectionEvent>();
            for (int i = 0; i < na; i++)
                for (int j = self ? i + 1 : 0; j < nb; j++)
                {
                    if (!bLine && Apart(ap[i], ap[i + 1], bp[j], bp[j + 1], tol)) continue;
                    var h = SpanSpan(ap[i], ap[i + 1], bp[j], bp[j + 1], bLine, tol);
                    if (h == null) continue;
                    var hit = h.Value;
                    var ev = new IntersectionEvent
                    {
                        IsPoint = !hit.Overlap,
                        PointA = Lerp(ap[i], ap[i + 1], hit.A0), PointA2 = Lerp(ap[i], ap[i + 1], hit.A1),
                        PointB = Lerp(bp[j], bp[j + 1], hit.B0), PointB2 = Lerp(bp[j], bp[j + 1], hit.B1),
                        ParameterA = Lerp(at[i], at[i + 1], hit.A0), ParameterB = Lerp(bt[j], bt[j + 1], hit.B0),
                    };
                    ev.OverlapA = new Interval(ev.ParameterA, Lerp(at[i], at[i + 1], hit.A1));
                    ev.OverlapB = new Interval(ev.ParameterB, Lerp(bt[j], bt[j + 1], hit.B1));
                    if (self && ev.IsPoint)
                    {
                        bool adjacent = j == i + 1, seam = closed && i == 0 && j == na - 1 && na > 2;
                        Point3d joint = adjacent ? ap[j] : ap[0];
                        if ((adjacent || seam) && ev.PointA.DistanceTo(joint) <= tol && ev.PointB.DistanceTo(joint) <= tol) continue;
                    }
                    raw.Add(ev);
                }

            var result = new List<IntersectionEvent>();
            foreach (var o in raw.Where(e => !e.IsPoint).OrderBy(e => e.ParameterA))
            {
                var last = result.LastOrDefault();
                if (last != null && last.PointA2.DistanceTo(o.PointA) <= tol && last.PointB2.DistanceTo(o.PointB) <= tol)
                {
                    last.PointA2 = o.PointA2;
                    last.PointB2 = o.PointB2;
                    last.OverlapA = new Interval(last.OverlapA.T0, o.OverlapA.T1);
                    last.OverlapB = new Interval(last.OverlapB.T0, o.OverlapB.T1);
                }
                else result.Add(o);
            }
            var overlaps = result.ToList();
            foreach (var p in raw.Where(e => e.IsPoint))
            {
                bool inOverlap = overlaps.Any(o => (p.ParameterA >= o.OverlapA.T0 && p.ParameterA <= o.OverlapA.T1)
                    || p.PointA.DistanceTo(o.PointA) <= tol || p.PointA.DistanceTo(o.PointA2) <= tol);
                bool seen = result.Any(q => q.IsPoint && q.PointA.DistanceTo(p.PointA) <= tol && q.PointB.DistanceTo(p.PointB) <= tol);
                if (!inOverlap && !seen) result.Add(p);
            }
            return result.OrderBy(e => e.ParameterA).ToList();
        }

        /// <summary>Plane coordinates (x, y in the plane, z the height above it).</summary>
        internal static Point3d ToPlane(Plane plane, Point3d p)
        {
            plane.ClosestParameter(p, out double u, out double v);
            return new Point3d(u, v, plane.DistanceTo(p));
        }

        /// <summary>The curve in plane coordinates flattened onto the plane, with its parameters.</summary>
        internal static Curve Flatten(Curve c, Plane plane) =>
            Curve.Create(c.Points.Select(p => { var q = ToPlane(plane, p); return new Point3d(q.X, q.Y, 0); }).ToList(), c.Parameters);

        /// <summary>Signed area (counter-clockwise positive) of a closed loop of plane points (last = first).</summary>
        internal static double Area(IList<Point3d> loop)
        {
            double s = 0;
            for (int i = 0; i + 1 < loop.Count; i++) s += loop[i].X * loop[i + 1].Y - loop[i + 1].X * loop[i].Y;
            return s / 2;
        }

        /// <summary>Area of a closed planar polygon in space, from its vector area.</summary>
        internal static double Area3d(IList<Point3d> loop)
        {
            var sum = Vector3d.Zero;
            for (int i = 1; i + 1 < loop.Count; i++) sum += Vector3d.CrossProduct(loop[i] - loop[0], loop[i + 1] - loop[0]);
            return sum.Length / 2;
        }

        /// <summary>Even-odd test of a plane point against a closed loop of plane points.</summary>
        internal static bool Inside(IList<Point3d> loop, Point3d p)
        {
            bool inside = false;
            for (int i = 0; i + 1 < loop.Count; i++)
            {
                Point3d a = loop[i], b = loop[i + 1];
                if ((a.Y > p.Y) != (b.Y > p.Y) && p.X < a.X + (p.Y - a.Y) * (b.X - a.X) / (b.Y - a.Y)) inside = !inside;
            }
            return inside;
        }

        /// <summary>Distance in the plane from p to a polyline of plane points.</summary>
        internal static double Distance(IList<Point3d> poly, Point3d p)
        {
            double best = double.MaxValue;
            for (int i = 0; i + 1 < poly.Count; i++)
            {
                double dx = poly[i + 1].X - poly[i].X, dy = poly[i + 1].Y - poly[i].Y, l2 = dx * dx + dy * dy;
                double s = l2 == 0 ? 0 : Clamp01(((p.X - poly[i].X) * dx + (p.Y - poly[i].Y) * dy) / l2);
                best = Math.Min(best, Math.Sqrt(Math.Pow(poly[i].X + s * dx - p.X, 2) + Math.Pow(poly[i].Y + s * dy - p.Y, 2)));
            }
            return best;
        }

        /// <summary>A closed polyline curve in space from a loop of plane points (last = first),
        /// leaving out vertices in the middle of a straight run.</summary>
        internal static Curve ToCurve(IList<Point3d> loop, Plane plane)
        {
            var pts = loop.Take(loop.Count - 1).ToList();
            for (bool changed = true; changed && pts.Count > 3;)
            {
                changed = false;
                for (int i = 0; i < pts.Count && pts.Count > 3; i++)
                {
                    Vector3d a = pts[i] - pts[(i + pts.Count - 1) % pts.Count], b = pts[(i + 1) % pts.Count] - pts[i];
                    if (Math.Abs(a.X * b.Y - a.Y * b.X) <= 1e-12 * a.Length * b.Length && a * b > 0) { pts.RemoveAt(i--); changed = true; }
                }
            }
            pts.Add(pts[0]);
            return new PolylineCurve(pts.Select(p => plane.PointAt(p.X, p.Y)));
        }
    }
}
