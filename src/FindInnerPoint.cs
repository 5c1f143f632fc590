/*
 * Finds a point inside a closed outline, or inside a region bounded by several closed curves. It
 * casts lines in turn from a bounding-box center and returns the midpoint between two consecutive
 * sorted crossings that are both single points. Directions step through a fixed fan of angles.
 * Point3d.Unset is returned when any curve is open or no direction gives a usable pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace SpacePlanner
{
    public class FindInnerPoint
    {
        public struct IntersectEvent
        {
            public IntersectEvent(double param, bool isPt)
            {
                Parameter = param;
                IsPoint = isPt;
            }
            public double Parameter;
            public bool IsPoint;
        }

        public static Point3d FromClosedCurve(Curve crv, Plane basePlane, DocProperty docProperty)
        {
            if (!crv.IsClosed)
                return Point3d.Unset;

            BoundingBox crvBbox = crv.GetBoundingBox(false);
            // Z comes from the base plane origin, so the cast line lies at the plane's height.
            Point3d startPt = new Point3d(crvBbox.Center.X, crvBbox.Center.Y, basePlane.OriginZ);
            double angle = 0;
            Point3d endPt = Point3d.Unset;
            Point3d finalPt = Point3d.Unset;
            // Tries ten directions, 5° to 50° from +Y, and stops at the first usable one.
            for (int i = 0; i < 10; i++)
            {
                angle += Math.PI / 36; //5도씩 증가.
                // (sin, cos) is a unit step turned from +Y toward +X, so line parameters equal
                // distances from startPt.
                endPt = new Point3d(startPt.X + Math.Sin(angle), startPt.Y + Math.Cos(angle), startPt.Z);
                Line exLine = new Line(startPt, endPt);
                // Events come sorted along the curve; sorted along exLine instead, the first two
                // bound a stretch inside the outline.
                IntersectionEvent[] crossings = Intersection.CurveLine(crv, exLine, docProperty.ModelAbsTolerance, docProperty.ModelAbsTolerance).OrderBy(x => x.ParameterB).ToArray();
                int crossingCount = crossings.Length;

                // Entries and exits can only pair up when the count is even. The two crossings
                // must be point events, since an overlap has no single parameter.
                if (crossingCount % 2 == 0)
                {
                    if (crossings[0].IsPoint && crossings[1].IsPoint)
                    {
                        // Example: crossings at parameters 2 and 6 give the point 4 units from
                        // startPt.
                        finalPt = exLine.PointAt(((crossings[1].ParameterB - crossings[0].ParameterB) / 2 + crossings[0].ParameterB));
                        break;
                    }
                }
            }
            return finalPt;
        }

        public static Point3d FromRegionCurves(Curve[] curves, Plane basePlane, DocProperty docProperty)
        {
            foreach (Curve curve in curves) 
            {
                if (!curve.IsClosed)
                    return Point3d.Unset;
            }

            BoundingBox crvBbox = curves[0].GetBoundingBox(false);
            Point3d startPt = new Point3d(crvBbox.Center.X, crvBbox.Center.Y, basePlane.OriginZ);
            double angle = 0;
            Point3d endPt = Point3d.Unset;
            Point3d finalPt = Point3d.Unset;
            bool ptFound = false;
            // Up to 90 directions in 2° steps, from 2° through 180°, ending once a point is found.
            for (int i = 0; ptFound == false && i < 90; i++)
            {
                int lineIntersectionCount = 0;
                angle += Math.PI / 90; //2도씩 증가.
                endPt = new Point3d(startPt.X + Math.Sin(angle), startPt.Y + Math.Cos(angle), startPt.Z);
                Line exLine = new Line(startPt, endPt);
                SortedList<double, IntersectEvent> intersectedEvent = new SortedList<double, IntersectEvent>();

                foreach (Curve crv in curves)
                {
                    CurveIntersections crossings = Intersection.CurveLine(crv, exLine, docProperty.ModelAbsTolerance, docProperty.ModelAbsTolerance);
                    lineIntersectionCount += crossings.Count;
                    
                    // An odd count on one curve stops collecting from the remaining curves for
                    // this direction. The total parity check below then decides whether pairs are
                    // read.
                    if (crossings.Count % 2 != 0)
                        break;

                    foreach (IntersectionEvent interEvent in crossings)
                    {
                        double parameter = interEvent.ParameterB;
                        // Equal parameters from different curves would clash as keys. The key is
                        // nudged by 1e-8 until it is free, while the stored event keeps the true
                        // parameter.
                        while (intersectedEvent.ContainsKey(parameter))
                        {
                            parameter += 0.00000001;
                        }
                        intersectedEvent.Add(parameter, new IntersectEvent(interEvent.ParameterB, interEvent.IsPoint));
                    }
                }

                if (lineIntersectionCount % 2 == 0)
                {
                    // Sorted crossings are read in pairs (0,1), (2,3) and so on. The first pair of
                    // two point events gives the midpoint.
                    for (int j = 0; j < intersectedEvent.Count; j += 2)
                    {
                        if (intersectedEvent.Values[j].IsPoint && intersectedEvent.Values[j + 1].IsPoint)
                        {
                            finalPt = exLine.PointAt(((intersectedEvent.Values[j + 1].Parameter - intersectedEvent.Values[j].Parameter) / 2 + intersectedEvent.Values[j].Parameter));
                            ptFound = true;
                            break;
                        }
                    }
                }
            }
            return finalPt;
        }
    }
}
