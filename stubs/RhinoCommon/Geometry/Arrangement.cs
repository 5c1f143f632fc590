// Stand-in for the host: the planar arrangement behind Curve.CreateBooleanRegions and
// Curve.CreateBooleanUnion. The curves (in plane coordinates) are split at all their mutual and
// self intersections, points within the tolerance snap to one node, coincident edges are kept
// once, dangling edges are dropped and the faces are traced from the half-edges.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry.Intersect;

namespace Rhino.Geometry
{
    internal class Arrangement
    {
        /// <summary>A piece of input curve Curve over [T0, T1], running from node From to node To.</summary>
        internal class Edge
        {
            public int From, To, Curve;
            public double T0, T1;
            public List<Point3d> Points;
            public bool Dead;
        }

        /// <summary>A bounded face: its counter-clockwise outer cycle and the outer cycles of the
        /// components nested in it (its holes).</summary>
        internal class Face
        {
            public int Outer;
            public List<int> Holes = new List<int>();
        }

        private readonly double _tol;
        private readonly List<Point3d> _nodes = new List<Point3d>();
        private readonly List<Edge> _edges = new List<Edge>();
        private int[] _next, _cycleOf;
        /// <summary>Cycles of half-edges; half-edge 2e runs along edge e, 2e+1 against it.</summary>
        internal readonly List<List<int>> Cycles = new List<List<int>>();
        internal readonly List<Face> Faces = new List<Face>();
        /// <summary>Per cycle: the face it bounds from inside (counter-clockwise cycles) or the face
        /// it is a hole of (clockwise cycles); -1 for the unbounded face.</summary>
        private int[] _faceOf;

        internal Arrangement(IList<Curve> curves, double tol)
        {
            _tol = Math.Max(tol, RhinoMath.ZeroTolerance);
            var splits = curves.Select(c => new List<(double t, int node)>()).ToArray();
            for (int k = 0; k < curves.Count; k++)
            {
                if (curves[k] == null) continue;
                splits[k].Add((curves[k].Domain.T0, Node(curves[k].PointAtStart)));
                splits[k].Add((curves[k].Domain.T1, Node(curves[k].PointAtEnd)));
                var box = curves[k].GetBoundingBox(true);
                box.Inflate(_tol);
                for (int m = k + 1; m < curves.Count; m++)
                    if (curves[m] != null && box.Overlaps(curves[m].GetBoundingBox(true)))
                        foreach (var e in Intersection.CurveCurve(curves[k], curves[m], _tol, _tol)) AddEvent(splits[k], splits[m], e);
                foreach (var e in Intersection.CurveSelf(curves[k], _tol))
                {
                    var other = new IntersectionEvent { IsPoint = e.IsPoint, PointA = e.PointB, PointA2 = e.PointB2, OverlapA = e.OverlapB };
                    AddEvent(splits[k], splits[k], e);
                    AddEvent(splits[k], splits[k], other);
                }
            }
            for (int k = 0; k < curves.Count; k++)
                if (curves[k] != null) Split(k, curves[k], splits[k]);
            RemoveDuplicates();
            Prune();
            Trace();
        }

        private int Node(Point3d p)
        {
            for (int i = 0; i < _nodes.Count; i++)
                if (_nodes[i].DistanceTo(p) <= _tol) return i;
            _nodes.Add(p);
            return _nodes.Count - 1;
        }

        /// <summary>Records the event's ends as split points on A (and on B, unless B is A).</summary>
        private void AddEvent(List<(double, int)> a, List<(double, int)> b, IntersectionEvent e)
        {
            int n0 = Node(e.PointA), n1 = e.IsPoint ? n0 : Node(e.PointA2);
            a.Add((e.OverlapA.T0, n0));
            if (!e.IsPoint) a.Add((e.OverlapA.T1, n1));
            if (a == b) return;
            b.Add((e.OverlapB.T0, n0));
            if (!e.IsPoint) b.Add((e.OverlapB.T1, n1));
        }

        /// <summary>Cuts curve k into edges between its consecutive split points.</summary>
        private void Split(int k, Curve c, List<(double t, int node)> splits)
        {
            var s = splits.OrderBy(x => x.t).ToList();
            Point3d[] p = c.Points;
            double[] ts = c.Parameters;
            int cur = 0;
            for (int i = 1; i < s.Count; i++)
            {
                var (t0, a) = s[cur];
                var (t1, b) = s[i];
                if (!(t1 > t0)) continue;
                var poly = new List<Point3d> { _nodes[a] };
                for (int j = 0; j < ts.Length; j++)
                    if (ts[j] > t0 && ts[j] < t1 && p[j].DistanceTo(_nodes[a]) > _tol && p[j].DistanceTo(_nodes[b]) > _tol) poly.Add(p[j]);
                poly.Add(_nodes[b]);
                cur = i;
                if (a == b && Length(poly) <= _tol) continue;
                _edges.Add(new Edge { From = a, To = b, Curve = k, T0 = t0, T1 = t1, Points = poly });
            }
        }

        private static double Length(List<Point3d> poly)
        {
            double l = 0;
            for (int i = 1; i < poly.Count; i++) l += poly[i - 1].DistanceTo(poly[i]);
            return l;
        }

        /// <summary>Edges with the same ends that lie on each other are kept once (the first).</summary>
        private void RemoveDuplicates()
        {
            var byEnds = new Dictionary<(int, int), List<Edge>>();
            foreach (var e in _edges)
            {
                var key = (Math.Min(e.From, e.To), Math.Max(e.From, e.To));
                if (!byEnds.TryGetValue(key, out var list)) byEnds[key] = list = new List<Edge>();
                if (list.Any(o => e.Points.All(p => CurveKernel.Distance(o.Points, p) <= _tol) && o.Points.All(p => CurveKernel.Distance(e.Points, p) <= _tol)))
                    e.Dead = true;
                else list.Add(e);
            }
        }

        /// <summary>Drops dangling edges until every node has two or more edge ends.</summary>
        private void Prune()
        {
            for (bool changed = true; changed;)
            {
                changed = false;
                var degree = new int[_nodes.Count];
                foreach (var e in _edges.Where(e => !e.Dead)) { degree[e.From]++; degree[e.To]++; }
                foreach (var e in _edges.Where(e => !e.Dead && (degree[e.From] < 2 || degree[e.To] < 2)))
                {
                    e.Dead = true;
                    changed = true;
                }
            }
        }

        private int Origin(int h) => h % 2 == 0 ? _edges[h / 2].From : _edges[h / 2].To;
        private int Dest(int h) => Origin(h ^ 1);
        /// <summary>The half-edge's points in its own direction.</summary>
        private List<Point3d> HalfPoints(int h)
        {
            var p = _edges[h / 2].Points;
            return h % 2 == 0 ? p : Enumerable.Reverse(p).ToList();
        }

        /// <summary>Links each half-edge to the next one around its left face (the next clockwise
        /// around the end node from its twin) and collects the cycles, the bounded faces and the
        /// face each component's outer cycle lies in.</summary>
        private void Trace()
        {
            int nh = _edges.Count * 2;
            var around = new List<int>[_nodes.Count];
            for (int h = 0; h < nh; h++)
            {
                if (_edges[h / 2].Dead) continue;
                (around[Origin(h)] ?? (around[Origin(h)] = new List<int>())).Add(h);
            }
            _next = Enumerable.Repeat(-1, nh).ToArray();
            foreach (var list in around.Where(l => l != null))
            {
                list.Sort((x, y) => Angle(x).CompareTo(Angle(y)));
                for (int i = 0; i < list.Count; i++)
                {
                    int twinOfIncoming = list[i];
                    _next[twinOfIncoming ^ 1] = list[(i - 1 + list.Count) % list.Count];
                }
            }
            _cycleOf = Enumerable.Repeat(-1, nh).ToArray();
            for (int h = 0; h < nh; h++)
            {
                if (_next[h] < 0 || _cycleOf[h] >= 0) continue;
                var cycle = new List<int>();
                for (int g = h; _cycleOf[g] < 0; g = _next[g]) { _cycleOf[g] = Cycles.Count; cycle.Add(g); }
                Cycles.Add(cycle);
            }

            // Components by union-find over the edges.
            var root = Enumerable.Range(0, _nodes.Count).ToArray();
            int Find(int x) => root[x] == x ? x : root[x] = Find(root[x]);
            foreach (var e in _edges.Where(e => !e.Dead)) root[Find(e.From)] = Find(e.To);

            var loops = Cycles.Select(Loop).ToList();
            var areas = loops.Select(CurveKernel.Area).ToList();
            _faceOf = Enumerable.Repeat(-1, Cycles.Count).ToArray();
            for (int c = 0; c < Cycles.Count; c++)
                if (areas[c] > _tol * _tol) { _faceOf[c] = Faces.Count; Faces.Add(new Face { Outer = c }); }
            for (int c = 0; c < Cycles.Count; c++)
            {
                if (areas[c] > 0) continue;
                int comp = Find(Origin(Cycles[c][0]));
                Point3d probe = _nodes[Origin(Cycles[c][0])];
                var container = Faces.Where(f => Find(Origin(Cycles[f.Outer][0])) != comp && CurveKernel.Inside(loops[f.Outer], probe))
                    .OrderBy(f => areas[f.Outer]).FirstOrDefault();
                if (container == null) continue;
                container.Holes.Add(c);
                _faceOf[c] = Faces.IndexOf(container);
            }
        }

        private double Angle(int h)
        {
            var p = HalfPoints(h);
            return Math.Atan2(p[1].Y - p[0].Y, p[1].X - p[0].X);
        }

        /// <summary>The cycle's points as a closed loop (last = first).</summary>
        internal List<Point3d> Loop(List<int> cycle)
        {
            var loop = new List<Point3d>();
            foreach (int h in cycle) loop.AddRange(HalfPoints(h).Take(_edges[h / 2].Points.Count - 1));
            loop.Add(loop[0]);
            return loop;
        }
        internal List<Point3d> Loop(int cycle) => Loop(Cycles[cycle]);

        /// <summary>The cycle cut into maximal pieces of one input curve: the curve index, the
        /// piece's subdomain on that curve and whether it runs against the curve.</summary>
        internal List<(int curve, Interval domain, bool reversed)> Pieces(int cycle)
        {
            var hs = Cycles[cycle];
            bool Continues(int prev, int h)
            {
                Edge a = _edges[prev / 2], b = _edges[h / 2];
                if (a.Curve != b.Curve || prev % 2 != h % 2) return false;
                return h % 2 == 0 ? a.T1 == b.T0 : a.T0 == b.T1;
            }
            int start = Enumerable.Range(0, hs.Count).FirstOrDefault(i => !Continues(hs[(i + hs.Count - 1) % hs.Count], hs[i]));
            var pieces = new List<(int, Interval, bool)>();
            for (int i = 0; i < hs.Count; i++)
            {
                int h = hs[(start + i) % hs.Count];
                Edge e = _edges[h / 2];
                if (i > 0 && Continues(hs[(start + i - 1) % hs.Count], h))
                {
                    var (curve, d, rev) = pieces[pieces.Count - 1];
                    pieces[pieces.Count - 1] = (curve, new Interval(Math.Min(d.T0, e.T0), Math.Max(d.T1, e.T1)), rev);
                }
                else pieces.Add((e.Curve, new Interval(e.T0, e.T1), h % 2 == 1));
            }
            return pieces;
        }

        /// <summary>The boundary loops of the union of the faces for which inside(face) is true:
        /// outer loops counter-clockwise, holes clockwise.</summary>
        internal List<List<Point3d>> Boundary(Func<Face, bool> inside)
        {
            var inFace = Faces.Select(inside).ToArray();
            bool In(int h) => _faceOf[_cycleOf[h]] >= 0 && inFace[_faceOf[_cycleOf[h]]];
            bool OnBoundary(int h) => _next[h] >= 0 && In(h) && !In(h ^ 1);
            var done = new bool[_next.Length];
            var loops = new List<List<Point3d>>();
            for (int h = 0; h < _next.Length; h++)
            {
                if (done[h] || !OnBoundary(h)) continue;
                var cycle = new List<int>();
                for (int g = h; !done[g];)
                {
                    done[g] = true;
                    cycle.Add(g);
                    g = _next[g];
                    while (!OnBoundary(g)) g = _next[g ^ 1];
                }
                loops.Add(Loop(cycle));
            }
            return loops;
        }

        /// <summary>A point well inside the face (clear of its holes): the middle of the widest
        /// stretch inside the face along a horizontal line halfway between vertex heights.</summary>
        internal Point3d InnerPoint(Face face)
        {
            var loops = new[] { face.Outer }.Concat(face.Holes).Select(Loop).ToList();
            var ys = loops.SelectMany(l => l.Select(p => p.Y)).Distinct().OrderBy(y => y).ToList();
            Point3d best = _nodes[Origin(Cycles[face.Outer][0])];
            double bestScore = -1;
            for (int i = 0; i + 1 < ys.Count; i++)
            {
                double y = (ys[i] + ys[i + 1]) / 2, gap = ys[i + 1] - ys[i];
                var xs = new List<double>();
                foreach (var l in loops)
                    for (int j = 0; j + 1 < l.Count; j++)
                        if ((l[j].Y > y) != (l[j + 1].Y > y))
                            xs.Add(l[j].X + (y - l[j].Y) * (l[j + 1].X - l[j].X) / (l[j + 1].Y - l[j].Y));
                xs.Sort();
                for (int j = 0; j + 1 < xs.Count; j += 2)
                {
                    double score = Math.Min(xs[j + 1] - xs[j], gap);
                    if (score > bestScore) { bestScore = score; best = new Point3d((xs[j] + xs[j + 1]) / 2, y, 0); }
                }
            }
            return best;
        }
    }
}
