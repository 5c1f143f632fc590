/*
 * Models a divider as a location curve with a thickness and turns it into planar geometry. That
 * geometry is either offset curves half the thickness to each side, or closed outlines of the band
 * the divider fills. Offsets use a base plane and tolerance fixed at construction. A failed offset
 * or join sets IsValid to false and yields null instead of throwing. SubDivider ties a parent
 * divider to a sub-interval of its domain and a reversed flag.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace SpacePlanner.Archives
{
    public struct SubDivider
    {
        public SubDivider(Divider parentDivider, Interval subDomain, bool reversed)
        {
            this.ParentDivider = parentDivider;
            this.SubDomain = subDomain;
            this.Reversed = reversed;
        }

        public Divider ParentDivider { get; private set; }
        public Interval SubDomain { get; private set; }
        public bool Reversed { get; private set; }
    }

    public class Divider
    {
        private Plane _basePlane;
        private double _tolerance;
        private Curve[] _offsetedCurves;

        public Curve LocationCurve { get; set; }
        public double Thickness { get; set; }
        public int Index { get; private set; }
        public Guid Id { get; private set; }
        /// <summary>
        /// Starts true, and the geometry builders only ever set it to false, so one failure stays
        /// recorded.
        /// </summary>
        public bool IsValid { get; set; }

        /// <summary>
        /// Returns two slots: slot 0 holds the +Thickness/2 offset and slot 1 the −Thickness/2
        /// offset. A side that yields zero curves or several aborts the whole result. Example:
        /// Thickness 200 offsets each side by 100, then lengthens each curve by 200 at both ends
        /// with straight lines.
        /// </summary>
        private Curve[] GetOffsetedCurves()
        {
            Curve[] outputCurves = new Curve[2];

            if (this.Thickness > 0)
            {
                Curve[] curves = this.LocationCurve.Offset(_basePlane, this.Thickness / 2, _tolerance, CurveOffsetCornerStyle.Sharp);

                if (curves == null || curves.Length != 1)
                {
                    this.IsValid = false;
                    return null;
                }

                // When Extend returns null, the unextended offset is kept instead of failing.
                Curve extendedCurve = curves[0].Extend(CurveEnd.Both, this.Thickness, CurveExtensionStyle.Line);
                if (extendedCurve == null)
                {
                    extendedCurve = curves[0];
                }
                outputCurves[0] = extendedCurve;

                curves = this.LocationCurve.Offset(_basePlane, -this.Thickness / 2, _tolerance, CurveOffsetCornerStyle.Sharp);
                if (curves == null || curves.Length != 1)
                {
                    this.IsValid = false;
                    return null;
                }

                extendedCurve = curves[0].Extend(CurveEnd.Both, this.Thickness, CurveExtensionStyle.Line);
                if (extendedCurve == null)
                {
                    extendedCurve = curves[0];
                }
                outputCurves[1] = extendedCurve;
            }
            else //Thickness가 0이면 위치선을 그대로 넣어 인식해야 함.
            {
                // Slot 1 stays null here, so zero or negative thickness gives one usable curve.
                outputCurves[0] = this.LocationCurve.DuplicateCurve();
            }

            return outputCurves;
        }

        /// <summary>
        /// Builds one band outline per segment from its two offsets plus two capping lines, one
        /// joining the start points and one joining the end points. Example: an open straight line
        /// of length 1000 with Thickness 200 gives a 1000 by 200 rectangle. If any segment fails,
        /// the outlines already built are discarded.
        /// </summary>
        public List<Curve> GetSubtractors()
        {
            List<Curve> segments = new List<Curve>();
            List<Curve> outputCurves = new List<Curve>();
            // Only a thickness of exactly zero is rejected here. A negative one passes and just
            // swaps the side each offset lands on.
            if (Math.Abs(Thickness) <= 0)
            {
                this.IsValid = false;
                return null;
            }

            if (this.LocationCurve.IsClosed)
            {
                // A closed curve is cut at its domain midpoint into two open halves, because the
                // check below rejects closed offsets.
                segments.AddRange(this.LocationCurve.Split(this.LocationCurve.Domain.Mid));
            }
            else
            {
                segments.Add(this.LocationCurve);
            }

            foreach (var segment in segments)
            {
                List<Curve> subtractingCurve = new List<Curve>();
                Curve[] curves0 = segment.Offset(_basePlane, this.Thickness / 2, _tolerance, CurveOffsetCornerStyle.Sharp);
                Curve[] curves1 = segment.Offset(_basePlane, -this.Thickness / 2, _tolerance, CurveOffsetCornerStyle.Sharp);

                if (curves0 == null || curves0.Length != 1 || curves0[0].IsClosed || curves1 == null || curves1.Length != 1 || curves1[0].IsClosed)
                {
                    this.IsValid = false;
                    return null;
                }

                subtractingCurve.Add(curves0[0]);
                subtractingCurve.Add(curves1[0]);
                subtractingCurve.Add(new LineCurve(curves0[0].PointAtStart, curves1[0].PointAtStart));
                subtractingCurve.Add(new LineCurve(curves0[0].PointAtEnd, curves1[0].PointAtEnd));
                Curve[] joinedSubtractor = Curve.JoinCurves(subtractingCurve);

                if (joinedSubtractor == null || joinedSubtractor.Length != 1)
                {
                    this.IsValid = false;
                    return null;
                }
                outputCurves.Add(joinedSubtractor[0]);
            }
            return outputCurves;
        }


        public Curve[] OffsetedCurves
        {
            get
            {
                return this._offsetedCurves;
            }
        }

        public Divider(Guid id, int index, Curve locationCurve, double thickness)
        {
            this.Id = id;
            this.Index = index;
            this.LocationCurve = locationCurve;
            this.Thickness = thickness;
            this.IsValid = true;

            this._basePlane = Plane.WorldXY;
            this._tolerance = 0.1;
        }

        public Divider(Guid id, int index, Curve locationCurve, double thickness, Plane basePlane, double tolerance)
        {
            this.Id = id;
            this.Index = index;
            this.LocationCurve = locationCurve;
            this.Thickness = thickness;
            this.IsValid = true;

            this._basePlane = basePlane;
            this._tolerance = tolerance;
            // Runs after the plane and tolerance are set, because GetOffsetedCurves reads both.
            // Later edits to LocationCurve or Thickness don't refresh OffsetedCurves.
            this._offsetedCurves = this.GetOffsetedCurves();
        }
    }
}
