using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Geometry;

namespace SpacePlanner
{
    /// <summary>
    /// Finds the pole of inaccessibility of a room region: the point inside the outer loop and
    /// outside every hole that lies farthest from all loops, so the label sits in the widest part
    /// of the room. Square cells over the outer loop are split best first until no cell can hold a
    /// point farther away by more than the document's tolerance.
    /// </summary>
    public class PolylinePole
    {
        /// <summary>
        /// One square cell: its centre, half size, signed distance from the centre to the nearest
        /// loop (negative outside the region) and the largest distance any point of it can have.
        /// </summary>
        private struct Cell
        {
            public Cell(double x, double y, double halfSize, Curve[] loops, double tolerance)
            {
                X = x;
                Y = y;
                HalfSize = halfSize;
                Distance = SignedDistance(new Point3d(x, y, 0), loops, tolerance);
                MaxDistance = Distance + halfSize * Math.Sqrt(2);
            }
            public double X, Y, HalfSize, Distance, MaxDistance;
        }

        /// <summary>
        /// regionCurves holds the outer loop first, then the holes. The search runs in the outer
        /// loop's plane and the point is returned in world coordinates.
        /// </summary>
        public static Point3d FindLablePointFromRegionCurves(RhinoDoc doc, Curve[] regionCurves)
        {
            double tolerance = doc.ModelAbsoluteTolerance;
            if (!regionCurves[0].TryGetPlane(out Plane plane, tolerance))
                plane = Plane.WorldXY;
            Transform toWorldXY = Transform.PlaneToPlane(plane, Plane.WorldXY);
            Curve[] loops = regionCurves.Select(c => c.DuplicateCurve()).ToArray();
            foreach (Curve loop in loops)
                loop.Transform(toWorldXY);

            BoundingBox box = loops[0].GetBoundingBox(true);
            double cellSize = Math.Min(box.Max.X - box.Min.X, box.Max.Y - box.Min.Y);
            Cell best = new Cell(box.Center.X, box.Center.Y, 0, loops, tolerance);
            var cells = new List<Cell>();
            if (cellSize > 0)
            {
                for (double x = box.Min.X; x < box.Max.X; x += cellSize)
                    for (double y = box.Min.Y; y < box.Max.Y; y += cellSize)
                        cells.Add(new Cell(x + cellSize / 2, y + cellSize / 2, cellSize / 2, loops, tolerance));
            }

            while (cells.Count > 0)
            {
                // Most promising cell first.
                int next = 0;
                for (int i = 1; i < cells.Count; i++)
                    if (cells[i].MaxDistance > cells[next].MaxDistance) next = i;
                Cell cell = cells[next];
                cells.RemoveAt(next);

                if (cell.Distance > best.Distance) best = cell;
                if (cell.MaxDistance - best.Distance <= tolerance) continue;

                double h = cell.HalfSize / 2;
                cells.Add(new Cell(cell.X - h, cell.Y - h, h, loops, tolerance));
                cells.Add(new Cell(cell.X + h, cell.Y - h, h, loops, tolerance));
                cells.Add(new Cell(cell.X - h, cell.Y + h, h, loops, tolerance));
                cells.Add(new Cell(cell.X + h, cell.Y + h, h, loops, tolerance));
            }

            Point3d pole = new Point3d(best.X, best.Y, 0);
            pole.Transform(Transform.PlaneToPlane(Plane.WorldXY, plane));
            return pole;
        }

        /// <summary>
        /// Distance to the nearest loop, positive inside the outer loop and outside every hole.
        /// </summary>
        private static double SignedDistance(Point3d point, Curve[] loops, double tolerance)
        {
            double distance = double.MaxValue;
            foreach (Curve loop in loops)
            {
                loop.ClosestPoint(point, out double t);
                distance = Math.Min(distance, point.DistanceTo(loop.PointAt(t)));
            }
            bool inside = loops[0].Contains(point, Plane.WorldXY, tolerance) == PointContainment.Inside;
            for (int i = 1; inside && i < loops.Length; i++)
                inside = loops[i].Contains(point, Plane.WorldXY, tolerance) == PointContainment.Outside;
            return inside ? distance : -distance;
        }
    }
}
