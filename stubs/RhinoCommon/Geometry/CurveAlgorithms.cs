// Stand-in for the host: the curve algorithms of Rhino.Geometry on piecewise linear curves.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry.Intersect;

namespace Rhino.Geometry
{
    public abstract partial class Curve
    {
        /// <summary>
        /// Piecewise linear curve algorithms work on the vertex and parameter arrays of Points and
        /// Parameters and build results through Create, so parameters survive trimming, offsetting
        /// and extension. ExtendTo and ParameterBeyond move an end vertex along its end span's line
        /// and are shared by Extend, ExtendByLine and the zero-radius fillet's ToCorner. JoinCurves
        /// chains duplicates into poly curves and snaps their joints. Region and union results come
        /// from an Arrangement of flattened curves and are mapped back onto the plane. The RTree,
        /// area properties and intersection classes wrap plain lists and CurveKernel results.
        /// </summary>
        public bool IsPlanar() => IsPlanar(RhinoMath.ZeroTolerance);
        public bool IsPlanar(double tolerance) => TryGetPlane(out _, tolerance);
        /// <summary>The plane through the start point spanned by the direction to the farthest
        /// vertex and the vertex farthest off that line; for a straight curve the plane through
        /// it whose normal is nearest world Z. The normal points up when it can.</summary>
        public bool TryGetPlane(out Plane plane, double tolerance)
        {
            plane = Plane.Unset;
            var p = Points;
            Point3d o = p[0];
            Vector3d d = p.Select(q => q - o).OrderByDescending(v => v.Length).First();
            if (!d.Unitize()) return false;
            Vector3d n = Vector3d.Zero;
            foreach (var q in p)
            {
                var c = Vector3d.CrossProduct(d, q - o);
                if (c.Length > n.Length) n = c;
            }
            if (n.Length <= tolerance)
            {
                n = Vector3d.ZAxis - d * d.Z;
                if (n.Length < 1e-12) n = Vector3d.XAxis;
            }
            if (n.Z < 0) n = -n;
            var candidate = new Plane(o, n);
            if (!IsInPlane(candidate, tolerance)) return false;
            plane = candidate;
            return true;
        }
        public bool IsInPlane(Plane testPlane) => IsInPlane(testPlane, RhinoMath.ZeroTolerance);
        public bool IsInPlane(Plane testPlane, double tolerance) => Points.All(p => Math.Abs(testPlane.DistanceTo(p)) <= tolerance);
        public static Curve ProjectToPlane(Curve curve, Plane plane)
        {
            var c = curve.DuplicateCurve();
            c.Transform(Rhino.Geometry.Transform.PlanarProjection(plane));
            return c;
        }

        /// <summary>Merges consecutive spans whose directions differ by at most the angle
        /// tolerance and drops zero-length spans; null when nothing changes.</summary>
        public Curve Simplify(CurveSimplifyOptions options, double distanceTolerance, double angleToleranceRadians)
        {
            // The options and distanceTolerance arguments are ignored in this stub, while
            // RhinoCommon's Simplify uses both.
            var p = Points;
            var t = Parameters;
            var keep = new List<int> { 0 };
            for (int i = 1; i < p.Length; i++)
            {
                int last = keep[keep.Count - 1];
                if (p[i].DistanceTo(p[last]) <= RhinoMath.ZeroTolerance)
                {
                    if (i == p.Length - 1 && keep.Count > 1) keep[keep.Count - 1] = i;
                    continue;
                }
                if (keep.Count > 1 && Vector3d.VectorAngle(p[last] - p[keep[keep.Count - 2]], p[i] - p[last]) <= angleToleranceRadians)
                    keep.RemoveAt(keep.Count - 1);
                keep.Add(i);
            }
            if (keep.Count == p.Length || keep.Count < 2) return null;
            return Create(keep.Select(i => p[i]).ToList(), keep.Select(i => t[i]).ToList());
        }
        /// <summary>
        /// This always returns null in this stub, so an end is never simplified, while RhinoCommon
        /// returns a simplified curve when it can.
        /// </summary>
        public Curve SimplifyEnd(CurveEnd end, CurveSimplifyOptions options, double distanceTolerance, double angleToleranceRadians) => null;

        public Curve[] Split(double t)
        {
            var d = Domain;
            if (!(t > d.T0 && t < d.T1)) return null;
            Curve a = Trim(d.T0, t), b = Trim(t, d.T1);
            return a == null || b == null ? null : new[] { a, b };
        }
        /// <summary>The part over [t0, t1] (clamped to the domain) with the original parameters.</summary>
        public Curve Trim(double t0, double t1)
        {
            var d = Domain;
            t0 = Math.Max(t0, d.T0);
            t1 = Math.Min(t1, d.T1);
            if (!(t0 < t1)) return null;
            var p = Points;
            var ts = Parameters;
            Point3d At(double t) { int i = Array.IndexOf(ts, t); return i >= 0 ? p[i] : PointAt(t); }
            var pts = new List<Point3d> { At(t0) };
            var prm = new List<double> { t0 };
            for (int i = 0; i < ts.Length; i++)
                if (ts[i] > t0 && ts[i] < t1) { pts.Add(p[i]); prm.Add(ts[i]); }
            pts.Add(At(t1));
            prm.Add(t1);
            var c = Create(pts, prm);
            return c.GetLength() > 0 ? c : null;
        }
        public Curve Trim(Interval domain) => Trim(domain.T0, domain.T1);
        public bool Reverse()
        {
            if (this is PolyCurve pc)
            {
                pc.ReverseSegments();
                return true;
            }
            // Lines, polylines and NURBS curves hand out their own arrays, so these flip in place.
            Array.Reverse(Points);
            var t = Parameters;
            Array.Reverse(t);
            for (int i = 0; i < t.Length; i++) t[i] = -t[i];
            return true;
        }

        public bool ClosestPoint(Point3d testPoint, out double t) => ClosestPoint(testPoint, out t, 0);
        public bool ClosestPoint(Point3d testPoint, out double t, double maximumDistance)
        {
            var p = Points;
            var ts = Parameters;
            double best = double.MaxValue;
            t = ts[0];
            for (int i = 0; i + 1 < p.Length; i++)
            {
                Vector3d v = p[i + 1] - p[i];
                double l2 = v * v;
                double s = l2 == 0 ? 0 : Math.Max(0, Math.Min(1, (testPoint - p[i]) * v / l2));
                double dist = CurveKernel.Lerp(p[i], p[i + 1], s).DistanceTo(testPoint);
                if (dist < best)
                {
                    best = dist;
                    t = CurveKernel.Lerp(ts[i], ts[i + 1], s);
                }
            }
            return maximumDistance <= 0 || best <= maximumDistance;
        }

        /// <summary>Offsets every span to the right (seen from the plane's +Z) and mitres the
        /// corners, keeping the parameters; null when the curve is not in the plane.</summary>
        public Curve[] Offset(Plane plane, double distance, double tolerance, CurveOffsetCornerStyle cornerStyle)
        {
            // cornerStyle is ignored, so corners are always mitred, while RhinoCommon gives
            // rounded, smooth or chamfered corners for those styles.
            if (!IsInPlane(plane, tolerance)) return null;
            var q = Points.Select(p => CurveKernel.ToPlane(plane, p)).ToArray();
            int n = q.Length - 1;
            bool closed = IsClosed;
            var dir = new Vector3d[n];
            var shift = new Vector3d[n];
            for (int i = 0; i < n; i++)
            {
                dir[i] = new Vector3d(q[i + 1].X - q[i].X, q[i + 1].Y - q[i].Y, 0);
                dir[i].Unitize();
                shift[i] = new Vector3d(dir[i].Y, -dir[i].X, 0) * distance;
            }
            var r = new Point3d[n + 1];
            for (int j = 0; j <= n; j++)
            {
                int before = j > 0 ? j - 1 : closed ? n - 1 : -1, after = j < n ? j : closed ? 0 : -1;
                if (before < 0) r[j] = q[j] + shift[after];
                else if (after < 0) r[j] = q[j] + shift[before];
                else
                {
                    // Where the two offset span lines meet; straight on, the vertex moves square.
                    double cross = dir[before].X * dir[after].Y - dir[before].Y * dir[after].X;
                    Vector3d w = shift[after] - shift[before];
                    r[j] = Math.Abs(cross) < 1e-12 ? q[j] + shift[after]
                        : q[j] + shift[before] + dir[before] * ((w.X * dir[after].Y - w.Y * dir[after].X) / cross);
                }
            }
            if (closed) r[n] = r[0];
            var pts = r.Select(p => plane.PointAt(p.X, p.Y) + plane.ZAxis * p.Z).ToList();
            return new[] { Create(pts, Parameters) };
        }

        /// <summary>The curve with its start (or end) moved to parameter t along the end span's
        /// line; the other vertices and parameters stay as they are.</summary>
        private Curve ExtendTo(bool start, double t)
        {
            var p = Points.ToArray();
            var ts = Parameters.ToArray();
            int i = start ? 0 : p.Length - 1;
            p[i] = PointAt(t);
            ts[i] = t;
            return Create(p, ts);
        }
        /// <summary>The parameter a given length beyond the start (or end) along the end span.</summary>
        private double ParameterBeyond(bool start, double length)
        {
            var d = SpanDomain(start ? 0 : SpanCount - 1);
            double perLength = d.Length / PointAt(d.T0).DistanceTo(PointAt(d.T1));
            return start ? d.T0 - length * perLength : d.T1 + length * perLength;
        }
        private static bool Has(CurveEnd side, CurveEnd end) => (side & end) != 0;

        public Curve ExtendByLine(CurveEnd side, IEnumerable<GeometryBase> geometry)
        {
            double tol = RhinoMath.SqrtEpsilon;
            // Only curves among the geometry are used as targets in this stub, while RhinoCommon
            // also extends to surfaces and breps.
            var targets = geometry.OfType<Curve>().ToList();
            Curve c = this;
            bool hit = false;
            foreach (bool start in new[] { true, false })
            {
                if (!Has(side, start ? CurveEnd.Start : CurveEnd.End)) continue;
                Point3d end = start ? c.PointAtStart : c.PointAtEnd;
                var ray = new Line(end, end + (start ? -c.TangentAtStart : c.TangentAtEnd));
                var reach = targets.SelectMany(target => Intersection.CurveLine(target, ray, tol, tol))
                    .SelectMany(e => e.IsPoint ? new[] { e.ParameterB } : new[] { e.OverlapB.T0, e.OverlapB.T1 })
                    .Where(t => t >= -tol).DefaultIfEmpty(double.NaN).Min();
                if (double.IsNaN(reach)) continue;
                c = c.ExtendTo(start, c.ParameterBeyond(start, reach));
                hit = true;
            }
            return hit ? c : null;
        }
        public Curve Extend(CurveEnd side, double length, CurveExtensionStyle style)
        {
            // style is ignored, so every extension is a straight continuation of the end span,
            // while RhinoCommon extends with an arc or smoothly for those styles.
            if (side == CurveEnd.None) return null;
            Curve c = this;
            if (Has(side, CurveEnd.Start)) c = c.ExtendTo(true, c.ParameterBeyond(true, length));
            if (Has(side, CurveEnd.End)) c = c.ExtendTo(false, c.ParameterBeyond(false, length));
            return c;
        }

        public PointContainment Contains(Point3d testPoint, Plane plane, double tolerance)
        {
            if (!IsClosed) return PointContainment.Unset;
            var loop = Points.Select(p => CurveKernel.ToPlane(plane, p)).ToList();
            var q = CurveKernel.ToPlane(plane, testPoint);
            if (CurveKernel.Distance(loop, q) <= tolerance) return PointContainment.Coincident;
            return CurveKernel.Inside(loop, q) ? PointContainment.Inside : PointContainment.Outside;
        }

        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves) => JoinCurves(inputCurves, 0.0, false);
        /// <summary>Chains curves whose ends meet within the tolerance, snapping each joint and a
        /// closing end exactly; a chain of several curves becomes a poly curve.</summary>
        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves, double joinTolerance, bool preserveDirection)
        {
            double tol = Math.Max(joinTolerance, RhinoMath.ZeroTolerance);
            var pool = inputCurves.Where(c => c != null && c.GetLength() > 0).Select(c => c.DuplicateCurve()).ToList();
            var used = new bool[pool.Count];
            var joined = new List<Curve>();
            for (int i = 0; i < pool.Count; i++)
            {
                if (used[i]) continue;
                used[i] = true;
                var chain = new List<Curve> { pool[i] };
                bool Closes() => chain[chain.Count - 1].PointAtEnd.DistanceTo(chain[0].PointAtStart) <= tol
                    && (chain.Count > 1 || chain[0].Points.Length > 2);
                (int, bool, bool) Next()
                {
                    foreach (bool atEnd in new[] { true, false })
                    {
                        Point3d at = atEnd ? chain[chain.Count - 1].PointAtEnd : chain[0].PointAtStart;
                        for (int j = 0; j < pool.Count; j++)
                        {
                            if (used[j]) continue;
                            Point3d near = atEnd ? pool[j].PointAtStart : pool[j].PointAtEnd, far = atEnd ? pool[j].PointAtEnd : pool[j].PointAtStart;
                            if (near.DistanceTo(at) <= tol) return (j, atEnd, false);
                            if (!preserveDirection && far.DistanceTo(at) <= tol) return (j, atEnd, true);
                        }
                    }
                    return (-1, false, false);
                }
                while (!Closes())
                {
                    var (j, atEnd, flip) = Next();
                    if (j < 0) break;
                    used[j] = true;
                    if (flip) pool[j].Reverse();
                    if (atEnd) chain.Add(pool[j]);
                    else chain.Insert(0, pool[j]);
                }
                for (int k = 1; k < chain.Count; k++) chain[k] = chain[k].WithEndPoint(true, chain[k - 1].PointAtEnd);
                if (Closes()) chain[chain.Count - 1] = chain[chain.Count - 1].WithEndPoint(false, chain[0].PointAtStart);
                if (chain.Count == 1)
                {
                    joined.Add(chain[0]);
                    continue;
                }
                var pc = new PolyCurve();
                foreach (var c in chain) pc.Append(c);
                joined.Add(pc);
            }
            return joined.ToArray();
        }
        /// <summary>This curve, or a copy with its start (or end) vertex moved exactly onto p.</summary>
        private Curve WithEndPoint(bool start, Point3d p)
        {
            var pts = Points.ToArray();
            int i = start ? 0 : pts.Length - 1;
            if (pts[i] == p) return this;
            pts[i] = p;
            return Create(pts, Parameters);
        }

        /// <summary>Radius 0 only: each curve trimmed or straight-extended to the corner where the
        /// two meet, keeping the part that holds its pick point; the far end keeps its parameter.</summary>
        public static Curve[] CreateFilletCurves(Curve curve0, Point3d point0, Curve curve1, Point3d point1, double radius,
            bool join, bool trim, bool arcExtension, double tolerance, double angleTolerance)
        {
            // trim, arcExtension and angleTolerance are ignored in this stub, so the curves are
            // always trimmed or extended straight, while RhinoCommon leaves them untrimmed when
            // trim is false.
            if (curve0 == null || curve1 == null) return null;
            curve0.ClosestPoint(point0, out double pick0);
            curve1.ClosestPoint(point1, out double pick1);
            // Corner candidates: the points where the curves meet and the corner of the infinite
            // lines of the spans nearest the pick points; the one nearest the picks wins.
            var corners = Intersection.CurveCurve(curve0, curve1, tolerance, tolerance).Where(e => e.IsPoint)
                .Select(e => (t0: e.ParameterA, t1: e.ParameterB)).ToList();
            int i = curve0.SpanIndexAt(pick0), j = curve1.SpanIndexAt(pick1);
            Point3d a0 = curve0.Points[i], b0 = curve1.Points[j];
            Vector3d u = curve0.Points[i + 1] - a0, v = curve1.Points[j + 1] - b0, r = a0 - b0;
            double a = u * u, b = u * v, c = u * r, e = v * v, f = v * r, denom = a * e - b * b;
            if (denom > 1e-12 * a * e)
                corners.Add((CurveKernel.Lerp(curve0.Parameters[i], curve0.Parameters[i + 1], (b * f - c * e) / denom),
                    CurveKernel.Lerp(curve1.Parameters[j], curve1.Parameters[j + 1], (a * f - b * c) / denom)));
            if (corners.Count == 0) return null;
            var (tc0, tc1) = corners.OrderBy(x => point0.DistanceTo(curve0.PointAt(x.t0)) + point1.DistanceTo(curve1.PointAt(x.t1))).First();
            var result = new[] { curve0.ToCorner(tc0, pick0, tolerance), curve1.ToCorner(tc1, pick1, tolerance) };
            if (result.Any(x => x == null)) return null;
            return join ? JoinCurves(result, tolerance, false) : result;
        }
        /// <summary>The whole curve when the corner is at an end (extended when beyond it), else
        /// the part on the pick point's side of the corner.</summary>
        private Curve ToCorner(double tc, double pick, double tolerance)
        {
            var d = Domain;
            if (tc < d.T0) return ExtendTo(true, tc);
            if (tc > d.T1) return ExtendTo(false, tc);
            Point3d corner = PointAt(tc);
            if (corner.DistanceTo(PointAtStart) <= tolerance || corner.DistanceTo(PointAtEnd) <= tolerance) return DuplicateCurve();
            return pick < tc ? Trim(d.T0, tc) : Trim(tc, d.T1);
        }

        public static CurveBooleanRegions CreateBooleanRegions(IEnumerable<Curve> curves, Plane plane, bool combineRegions, double tolerance)
        {
            // combineRegions is ignored here and each bounded face stays its own region, while
            // RhinoCommon merges adjacent regions when it is true.
            var flat = curves.Select(c => c == null ? null : CurveKernel.Flatten(c, plane)).ToList();
            return new CurveBooleanRegions(new Arrangement(flat, tolerance), plane);
        }
        /// <summary>The boundary loops of the union of the areas inside the closed curves.</summary>
        public static Curve[] CreateBooleanUnion(IEnumerable<Curve> curves, double tolerance)
        {
            var closed = curves.Where(c => c != null && c.IsClosed).ToList();
            if (closed.Count == 0 || !closed[0].TryGetPlane(out Plane plane, tolerance)) return new Curve[0];
            var flat = closed.Select(c => CurveKernel.Flatten(c, plane)).ToList();
            var arrangement = new Arrangement(flat, tolerance);
            var loops = arrangement.Boundary(face =>
            {
                var p = arrangement.InnerPoint(face);
                return flat.Any(c => CurveKernel.Inside(c.Points, p));
            });
            return loops.Select(l => CurveKernel.ToCurve(l, plane)).ToArray();
        }
    }

    /// <summary>The bounded faces of an arrangement: per region its boundary curves (outer first,
    /// then holes) and per boundary its pieces of input curves.</summary>
    public class CurveBooleanRegions : IDisposable
    {
        private readonly List<Curve[]> _curves = new List<Curve[]>();
        private readonly List<List<(int curve, Interval domain, bool reversed)>[]> _pieces = new List<List<(int, Interval, bool)>[]>();
        internal CurveBooleanRegions(Arrangement arrangement, Plane plane)
        {
            foreach (var face in arrangement.Faces)
            {
                var cycles = new[] { face.Outer }.Concat(face.Holes).ToList();
                _curves.Add(cycles.Select(c => CurveKernel.ToCurve(arrangement.Loop(c), plane)).ToArray());
                _pieces.Add(cycles.Select(arrangement.Pieces).ToArray());
            }
        }
        public int RegionCount => _curves.Count;
        public Curve[] RegionCurves(int regionIndex) => _curves[regionIndex].Select(c => c.DuplicateCurve()).ToArray();
        public int BoundaryCount(int regionIndex) => _curves[regionIndex].Length;
        public int SegmentCount(int regionIndex, int boundaryIndex) => _pieces[regionIndex][boundaryIndex].Count;
        public int SegmentDetails(int regionIndex, int boundaryIndex, int segmentIndex, out Interval subDomain, out bool reversed)
        {
            var piece = _pieces[regionIndex][boundaryIndex][segmentIndex];
            subDomain = piece.domain;
            reversed = piece.reversed;
            return piece.curve;
        }
        public void Dispose() { }
    }

    public class AreaMassProperties
    {
        public double Area { get; private set; }
        public static AreaMassProperties Compute(Hatch hatch) => hatch == null ? null : new AreaMassProperties
        {
            Area = CurveKernel.Area3d(hatch.Outer.Points) - hatch.Inner.Sum(c => CurveKernel.Area3d(c.Points)),
        };
        public static AreaMassProperties Compute(Curve closedPlanarCurve) =>
            closedPlanarCurve == null || !closedPlanarCurve.IsClosed ? null : new AreaMassProperties { Area = CurveKernel.Area3d(closedPlanarCurve.Points) };
    }

    public class RTreeEventArgs : EventArgs
    {
        public int Id { get; internal set; }
        public bool Cancel { get; set; }
    }

    /// <summary>A plain list of boxes searched one by one.</summary>
    public class RTree : IDisposable
    {
        private readonly List<(BoundingBox box, int id)> _items = new List<(BoundingBox, int)>();
        public bool Insert(BoundingBox box, int elementId)
        {
            _items.Add((box, elementId));
            return true;
        }
        public bool Search(BoundingBox box, EventHandler<RTreeEventArgs> callback) => Search(b => b.Overlaps(box), callback);
        public bool Search(Sphere sphere, EventHandler<RTreeEventArgs> callback) => Search(b =>
        {
            Point3d c = sphere.Center;
            double dx = Math.Max(0, Math.Max(b.Min.X - c.X, c.X - b.Max.X));
            double dy = Math.Max(0, Math.Max(b.Min.Y - c.Y, c.Y - b.Max.Y));
            double dz = Math.Max(0, Math.Max(b.Min.Z - c.Z, c.Z - b.Max.Z));
            return b.IsValid && Math.Sqrt(dx * dx + dy * dy + dz * dz) <= sphere.Radius;
        }, callback);
        private bool Search(Func<BoundingBox, bool> touches, EventHandler<RTreeEventArgs> callback)
        {
            foreach (var (box, id) in _items.ToList())
            {
                if (!touches(box)) continue;
                var args = new RTreeEventArgs { Id = id };
                callback(this, args);
                if (args.Cancel) break;
            }
            return true;
        }
        public int Count => _items.Count;
        public void Dispose() { }
    }
}

namespace Rhino.Geometry.Intersect
{
    public class IntersectionEvent
    {
        public bool IsPoint { get; internal set; }
        public Point3d PointA { get; internal set; }
        public Point3d PointA2 { get; internal set; }
        public Point3d PointB { get; internal set; }
        public Point3d PointB2 { get; internal set; }
        public double ParameterA { get; internal set; }
        public double ParameterB { get; internal set; }
        public Interval OverlapA { get; internal set; }
        public Interval OverlapB { get; internal set; }
    }

    public class CurveIntersections : IEnumerable<IntersectionEvent>, IDisposable
    {
        private readonly List<IntersectionEvent> _events;
        internal CurveIntersections(IEnumerable<IntersectionEvent> events) { _events = events.ToList(); }
        public int Count => _events.Count;
        public IntersectionEvent this[int index] => _events[index];
        public IEnumerator<IntersectionEvent> GetEnumerator() => _events.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        public void Dispose() { }
    }

    public static class Intersection
    {
        /// <summary>
        /// overlapTolerance is ignored in this stub, while RhinoCommon uses it to judge overlaps.
        /// </summary>
        public static CurveIntersections CurveCurve(Curve curveA, Curve curveB, double tolerance, double overlapTolerance) =>
            new CurveIntersections(CurveKernel.Intersect(curveA, curveB.Points, curveB.Parameters, false, false, tolerance));
        /// <summary>The line is unbounded; ParameterB is t of line.PointAt(t).</summary>
        public static CurveIntersections CurveLine(Curve curve, Line line, double tolerance, double overlapTolerance) =>
            new CurveIntersections(CurveKernel.Intersect(curve, new[] { line.From, line.To }, new[] { 0.0, 1.0 }, true, false, tolerance));
        public static CurveIntersections CurveSelf(Curve curve, double tolerance) =>
            new CurveIntersections(CurveKernel.Intersect(curve, curve.Points, curve.Parameters, false, true, tolerance));
    }
}
