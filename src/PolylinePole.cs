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
    /// point farther away by more than the precision: a thousandth of the first cells' size, never
    /// finer than the document's tolerance.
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
        /// Cells kept as a binary heap on MaxDistance, so the most promising cell comes first.
        /// </summary>
        private class CellQueue
        {
            private readonly List<Cell> _cells = new List<Cell>();
            public int Count => _cells.Count;

            public void Add(Cell cell)
            {
                _cells.Add(cell);
                for (int i = _cells.Count - 1; i > 0 && _cells[(i - 1) / 2].MaxDistance < _cells[i].MaxDistance; i = (i - 1) / 2)
                    Swap(i, (i - 1) / 2);
            }

            public Cell TakeBest()
            {
                Cell best = _cells[0];
                _cells[0] = _cells[_cells.Count - 1];
                _cells.RemoveAt(_cells.Count - 1);
                for (int i = 0, next = 0; ; i = next)
                {
                    int left = 2 * i + 1, right = left + 1;
                    if (left < _cells.Count && _cells[left].MaxDistance > _cells[next].MaxDistance) next = left;
                    if (right < _cells.Count && _cells[right].MaxDistance > _cells[next].MaxDistance) next = right;
                    if (next == i) return best;
                    Swap(i, next);
                }
            }

            private void Swap(int a, int b)
            {
                Cell cell = _cells[a];
                _cells[a] = _cells[b];
                _cells[b] = cell;
            }
        }

        /// <summary>
        /// regionCurves holds the outer loop first, then the holes. The search runs in the outer
        /// loop's plane and the point is returned in world coordinates.
        /// </summary>
        public static Point3d FindLabelPointFromRegionCurves(RhinoDoc doc, Curve[] regionCurves)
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
            double precision = Math.Max(tolerance, cellSize / 1000);
            Cell best = new Cell(box.Center.X, box.Center.Y, 0, loops, tolerance);
            var cells = new CellQueue();
            if (cellSize > 0)
            {
                for (double x = box.Min.X; x < box.Max.X; x += cellSize)
                    for (double y = box.Min.Y; y < box.Max.Y; y += cellSize)
                        cells.Add(new Cell(x + cellSize / 2, y + cellSize / 2, cellSize / 2, loops, tolerance));
            }

            while (cells.Count > 0)
            {
                Cell cell = cells.TakeBest();

                if (cell.Distance > best.Distance) best = cell;
                // No cell left can beat the best point by more than the precision.
                if (cell.MaxDistance - best.Distance <= precision) break;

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
