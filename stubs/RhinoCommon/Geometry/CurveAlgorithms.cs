// Stand-in for the host: the curve algorithms of Rhino.Geometry on piecewise linear curves.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public abstract partial class Curve
    {
        public bool IsPlanar() => IsPlanar(RhinoMath.ZeroTolerance);
        public bool IsPlanar(double tolerance) => throw new NotImplementedException();
        public bool TryGetPlane(out Plane plane) => TryGetPlane(out plane, RhinoMath.ZeroTolerance);
        public bool TryGetPlane(out Plane plane, double tolerance) => throw new NotImplementedException();
        public bool IsInPlane(Plane testPlane) => IsInPlane(testPlane, RhinoMath.ZeroTolerance);
        public bool IsInPlane(Plane testPlane, double tolerance) => throw new NotImplementedException();
        public static Curve ProjectToPlane(Curve curve, Plane plane) => throw new NotImplementedException();
        public Curve Simplify(CurveSimplifyOptions options, double distanceTolerance, double angleToleranceRadians) => throw new NotImplementedException();
        public Curve SimplifyEnd(CurveEnd end, CurveSimplifyOptions options, double distanceTolerance, double angleToleranceRadians) => throw new NotImplementedException();
        public Curve[] Split(double t) => throw new NotImplementedException();
        public Curve Trim(double t0, double t1) => throw new NotImplementedException();
        public Curve Trim(Interval domain) => Trim(domain.T0, domain.T1);
        public bool Reverse() => throw new NotImplementedException();
        public bool ClosestPoint(Point3d testPoint, out double t) => throw new NotImplementedException();
        public bool ClosestPoint(Point3d testPoint, out double t, double maximumDistance) => throw new NotImplementedException();
        public Curve[] Offset(Plane plane, double distance, double tolerance, CurveOffsetCornerStyle cornerStyle) => throw new NotImplementedException();
        public Curve ExtendByLine(CurveEnd side, IEnumerable<GeometryBase> geometry) => throw new NotImplementedException();
        public Curve Extend(CurveEnd side, double length, CurveExtensionStyle style) => throw new NotImplementedException();
        public PointContainment Contains(Point3d testPoint, Plane plane, double tolerance) => throw new NotImplementedException();
        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves) => JoinCurves(inputCurves, 0.0, false);
        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves, double joinTolerance, bool preserveDirection) => throw new NotImplementedException();
        public static Curve[] CreateFilletCurves(Curve curve0, Point3d point0, Curve curve1, Point3d point1, double radius,
            bool join, bool trim, bool arcExtension, double tolerance, double angleTolerance) => throw new NotImplementedException();
        public static CurveBooleanRegions CreateBooleanRegions(IEnumerable<Curve> curves, Plane plane, bool combineRegions, double tolerance) => throw new NotImplementedException();
        public static Curve[] CreateBooleanUnion(IEnumerable<Curve> curves, double tolerance) => throw new NotImplementedException();
    }

    public class CurveBooleanRegions : IDisposable
    {
        public int RegionCount => throw new NotImplementedException();
        public Curve[] RegionCurves(int regionIndex) => throw new NotImplementedException();
        public int BoundaryCount(int regionIndex) => throw new NotImplementedException();
        public int SegmentCount(int regionIndex, int boundaryIndex) => throw new NotImplementedException();
        public int SegmentDetails(int regionIndex, int boundaryIndex, int segmentIndex, out Interval subDomain, out bool reversed) => throw new NotImplementedException();
        public void Dispose() { }
    }

    public class AreaMassProperties
    {
        public double Area { get; private set; }
        public static AreaMassProperties Compute(Hatch hatch) => throw new NotImplementedException();
        public static AreaMassProperties Compute(Curve closedPlanarCurve) => throw new NotImplementedException();
    }

    public class RTreeEventArgs : EventArgs
    {
        public int Id { get; internal set; }
        public bool Cancel { get; set; }
    }

    public class RTree : IDisposable
    {
        public bool Insert(BoundingBox box, int elementId) => throw new NotImplementedException();
        public bool Search(BoundingBox box, EventHandler<RTreeEventArgs> callback) => throw new NotImplementedException();
        public bool Search(Sphere sphere, EventHandler<RTreeEventArgs> callback) => throw new NotImplementedException();
        public int Count => throw new NotImplementedException();
        public void Dispose() { }
    }
}

namespace Rhino.Geometry.Intersect
{
    public class IntersectionEvent
    {
        public bool IsPoint { get; internal set; }
        public bool IsOverlap => !IsPoint;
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
        public static CurveIntersections CurveCurve(Curve curveA, Curve curveB, double tolerance, double overlapTolerance) => throw new NotImplementedException();
        public static CurveIntersections CurveLine(Curve curve, Line line, double tolerance, double overlapTolerance) => throw new NotImplementedException();
        public static CurveIntersections CurveSelf(Curve curve, double tolerance) => throw new NotImplementedException();
    }
}
