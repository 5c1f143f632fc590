/*
 * Builds a closed region from a set of divider segments. Each SubDivider's span of its parent
 * curve is trimmed, optionally offset by half the divider thickness, and oriented. The resulting
 * curves are cornered end to end, extended to the first parent region when marked as outer, and
 * stitched into one curve. The constructor runs these two steps in that order and stores both
 * outputs. IsValid reports whether the stitched region came out closed, and Dispose releases the
 * computed curves.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;

namespace SpacePlanner.Archives
{
    public class Boundary : IDisposable
    {
        //Fields
        public bool IsOutterRegion { get; private set; } = false;
        /// <summary>
        /// Holds one entry per SubDivider whose trim and offset succeeded, in SubDividers order. A
        /// divider whose offset yields no curve or several curves is left out, so indexes need not
        /// match SubDividers.
        /// </summary>
        public List<Curve> OffsetedCrvs { get; private set; } // Offseted SubDivider Curves
        public Curve[] ParentRegions { get; private set; }
        public Curve OffsetedRegion { get; set; } // Offseted Computational Boundary
        public List<SubDivider> SubDividers { get; private set; }

        public bool IsValid
        {
            get
            {
                // Closedness is required because a single offset curve is stored as-is, and so is
                // a stitch that failed to meet, and either may be open.
                if (OffsetedRegion != null && OffsetedRegion.IsValid && OffsetedRegion.IsClosed)
                    return true;
                else return false;
            }
        }

        //contructor
        public Boundary(Curve[] parentRegions, List<SubDivider> subDividers, bool isOutterRegion, Plane basePlane, DocProperty docProperty)
        {
            this.ParentRegions = parentRegions;
            this.SubDividers = subDividers;
            this.IsOutterRegion = isOutterRegion;
            // OffsetedCrvs must be computed before the region step, which consumes it.
            // IsOutterRegion is assigned first because GetExtendedOffsetedRegion reads it from the
            // instance, not from a parameter.
            this.OffsetedCrvs = GetOffsetedDomainCrvs(subDividers, basePlane, docProperty);
            this.OffsetedRegion = GetExtendedOffsetedRegion(ParentRegions, OffsetedCrvs, basePlane, docProperty);
        }

        //Methods

        public List<Curve> GetOffsetedDomainCrvs(List<SubDivider> subDividers, Plane basePlane, DocProperty docProperty)
        {
            List<Curve> offsetTempCrvs = new List<Curve>();
            foreach (var subDiv in subDividers)
            {
                // Cuts the subdivider's own parameter span out of the full divider curve; for
                // example, T0=2 and T1=5 on a domain of [0,10] keeps the middle piece.
                Curve trimCrv = subDiv.ParentDivider.LocationCurve.Trim(subDiv.SubDomain.T0, subDiv.SubDomain.T1);

                // SimplifyEnd returns null when it cannot simplify, so the unsimplified piece is
                // kept instead.
                Curve simpleTrimCrv = trimCrv.SimplifyEnd(CurveEnd.Both, CurveSimplifyOptions.All, docProperty.ModelAbsTolerance, docProperty.ModelAngleToleranceRadians);
                if (simpleTrimCrv == null && trimCrv != null)
                    simpleTrimCrv = trimCrv;

                if (subDiv.ParentDivider.Thickness > 0)
                {
                    // The offset distance is half the thickness, with the side measured relative
                    // to basePlane. A thickness of 200 gives -100 normally and +100 when Reversed.
                    int sign = -1;
                    if (subDiv.Reversed)
                        sign *= -1;

                    Curve[] offsetedCrvs = simpleTrimCrv.Offset(basePlane, (sign * subDiv.ParentDivider.Thickness / 2), docProperty.ModelAbsTolerance, CurveOffsetCornerStyle.Sharp);
                    // Only a single-piece offset is accepted; a null or split result drops this
                    // subdivider from the output.
                    if (offsetedCrvs != null && offsetedCrvs.Length == 1)
                    {
                        if (subDiv.Reversed)
                        {
                            Curve simplifiedOffCrv = offsetedCrvs[0].SimplifyEnd(CurveEnd.Both, CurveSimplifyOptions.All, docProperty.ModelAbsTolerance, docProperty.ModelAngleToleranceRadians);
                            if (simplifiedOffCrv == null && offsetedCrvs[0] != null)
                                simplifiedOffCrv = offsetedCrvs[0];

                            // A reversed subdivider is offset to the other side and then flipped,
                            // because later steps treat each curve's end as the point that meets
                            // the next curve's start.
                            simplifiedOffCrv.Reverse();
                            offsetedCrvs[0] = simplifiedOffCrv;
                        }

                        offsetTempCrvs.Add(offsetedCrvs[0]);
                    }
                }
                else
                {
                    // A zero or negative thickness uses the trimmed centerline itself, flipped
                    // only when Reversed.
                    if (subDiv.Reversed)
                        simpleTrimCrv.Reverse();

                    offsetTempCrvs.Add(simpleTrimCrv);
                }
            }
            return offsetTempCrvs;
        }

        /// <summary>
        /// An older variant of GetExtendedOffsetedRegion without the outer-region extension. It keeps
        /// the boundary with the largest bounding-box area from the boolean regions.
        /// </summary>
        Curve GetOffsetedRegion(List<Curve> boundaryCrvs, Plane basePlane, DocProperty docProperty)
        {
            if (boundaryCrvs.Count == 1)
                return boundaryCrvs[0];


            List<Curve> tempBoundaryCrvs = new List<Curve>();
            Curve fromCrv = null;
            Curve toCrv = null;

            // Walks consecutive pairs, carrying each possibly cornered toCrv forward as the next
            // fromCrv. On the last step toCrv is the first stored curve, so the loop closes back
            // on itself and that first entry is overwritten with its cornered version.
            for (int i = 0; i < boundaryCrvs.Count; i++)
            {
                if (toCrv == null)
                    fromCrv = boundaryCrvs[i];
                else fromCrv = toCrv;

                if (i == boundaryCrvs.Count - 1)
                    toCrv = tempBoundaryCrvs[0];
                else toCrv = boundaryCrvs[(i + 1) % boundaryCrvs.Count];

                // v1 points back along fromCrv from its end and v2 forward along toCrv. The angle
                // between them is measured about the plane normal, and the test below holds only
                // when that angle is under π.
                Vector3d v1 = -fromCrv.TangentAtEnd;
                Vector3d v2 = toCrv.TangentAtStart;

                if (Math.PI * 2 - Vector3d.VectorAngle(v1, v2, basePlane.ZAxis) > Math.PI)
                {
                    // Only curves that do not already cross are cornered. A zero-radius fillet
                    // with trimming and arc extension extends or trims both ends until they meet
                    // at a sharp point, and returns the two pieces separately.
                    if (Intersection.CurveCurve(fromCrv, toCrv, docProperty.ModelAbsTolerance, docProperty.ModelAbsTolerance).Count == 0)
                    {
                        Curve[] filletCrvs = Curve.CreateFilletCurves(fromCrv, fromCrv.PointAtEnd, toCrv, toCrv.PointAtStart, 0,
                            false, true, true, docProperty.ModelAbsTolerance, docProperty.ModelAngleToleranceRadians);

                        if (filletCrvs.Length == 2)
                        {
                            fromCrv = filletCrvs[0];
                            toCrv = filletCrvs[1];
                        }
                    }
                }


                if (i == boundaryCrvs.Count - 1)
                {
                    tempBoundaryCrvs[0] = toCrv;
                }
                tempBoundaryCrvs.Add(fromCrv);
            }



            double maxArea = 0;
            Curve maxCurve = null;
            // Regions are formed from all cornered curves in the plane. Among their boundaries,
            // the one with the largest bounding-box area (not enclosed area) is kept, and null is
            // returned when no region forms.
            CurveBooleanRegions regionsUnion = Curve.CreateBooleanRegions(tempBoundaryCrvs, basePlane, false, docProperty.ModelAbsTolerance);
            for (int i = 0; i < regionsUnion.RegionCount; i++)
            {
                int boundaryCount = regionsUnion.BoundaryCount(i);

                for (int j = 0; j < boundaryCount; j++)
                {
                    Curve[] crvs = regionsUnion.RegionCurves(i);
                    if (crvs.Length == 0) continue;
                    Curve boundaryCrv = crvs[j];
                    double boundingBoxArea = boundaryCrv.GetBoundingBox(false).Area;

                    if (boundingBoxArea > maxArea)
                    {
                        maxArea = boundingBoxArea;
                        maxCurve = boundaryCrv;
                    }
                }
            }

            return maxCurve;
        }

        private Curve GetExtendedOffsetedRegion(Curve[] parentRegions, List<Curve> boundaryCrvs, Plane basePlane, DocProperty docProperty)
        {
            List<Curve> tempCrvs = new List<Curve>();
            // The first parent region is the only curve the outer extension can reach. A single
            // boundary curve is returned as-is before any cornering, possibly open.
            tempCrvs.Add(parentRegions[0]);//outter region
            //fillet operation & extend operation

            if (boundaryCrvs.Count == 1)
                return boundaryCrvs[0];
            List<Curve> tempBoundaryCrvs = new List<Curve>();
            Curve fromCrv = null;
            Curve toCrv = null;

            //fillet operation
            for (int i = 0; i < boundaryCrvs.Count; i++)
            {
                // This is the same cornering pass as GetOffsetedRegion: each step's toCrv becomes
                // the next fromCrv, and the last step wraps to the first stored curve.
                if (toCrv == null)
                    fromCrv = boundaryCrvs[i];
                else fromCrv = toCrv;

                if (i == boundaryCrvs.Count - 1)
                    toCrv = tempBoundaryCrvs[0];
                else toCrv = boundaryCrvs[(i + 1) % boundaryCrvs.Count];

                Vector3d v1 = -fromCrv.TangentAtEnd;
                Vector3d v2 = toCrv.TangentAtStart;



                if (Math.PI * 2 - Vector3d.VectorAngle(v1, v2, basePlane.ZAxis) > Math.PI)
                {
                    if (Intersection.CurveCurve(fromCrv, toCrv, docProperty.ModelAbsTolerance, docProperty.ModelAbsTolerance).Count == 0)
                    {
                        Curve[] filletCrvs = Curve.CreateFilletCurves(fromCrv, fromCrv.PointAtEnd, toCrv, toCrv.PointAtStart, 0,
                            false, true, true, docProperty.ModelAbsTolerance, docProperty.ModelAngleToleranceRadians);

                        if (filletCrvs.Length == 2)
                        {
                            fromCrv = filletCrvs[0];
                            toCrv = filletCrvs[1];
                        }

                    }
                }
                else if (this.IsOutterRegion)//약 180도 넘어갈 떄,
                {
                    // For a corner measured at π or more on an outer region, each side is instead
                    // extended with a straight line until it reaches the first parent region. A
                    // failed extension keeps the curve unchanged.
                    fromCrv = fromCrv.ExtendByLine(CurveEnd.End, tempCrvs) ?? fromCrv;
                    toCrv = toCrv.ExtendByLine(CurveEnd.Start, tempCrvs) ?? toCrv;
                }

                // The wrapped-around first curve is replaced by its updated version so its start
                // changes are not lost.
                if (i == boundaryCrvs.Count - 1)
                {
                    tempBoundaryCrvs[0] = toCrv;
                }
                tempBoundaryCrvs.Add(fromCrv);
            }

            // The second pass stitches tempBoundaryCrvs in order into one curve held in fromCrv,
            // and never pairs the last entry back with the first.
            fromCrv = null;
            toCrv = null;
            for (int i = 0; i < tempBoundaryCrvs.Count - 1; i++)
            {
                if (fromCrv == null)
                    fromCrv = tempBoundaryCrvs[i];
                toCrv = tempBoundaryCrvs[(i + 1) % tempBoundaryCrvs.Count];

                CurveIntersections CCXevents = Intersection.CurveCurve(fromCrv, toCrv, docProperty.ModelAbsTolerance, docProperty.ModelAbsTolerance);
                // A pair that does not intersect leaves toCrv out of the stitched curve.
                if (CCXevents.Count > 0)
                {
                    // Uses the last intersection event and picks points 1% of each domain length
                    // before it on fromCrv and after it on toCrv. For example, domains [0,10] and
                    // [0,20] with hits at 4 and 5 give from=3.9 and to=5.2, which selects the
                    // sides the fillet keeps.
                    double paramA = CCXevents[CCXevents.Count - 1].ParameterA;
                    double paramB = CCXevents[CCXevents.Count - 1].ParameterB;

                    double from = paramA - (fromCrv.Domain.Max - fromCrv.Domain.Min) / 100.0;
                    double to = paramB + (toCrv.Domain.Max - toCrv.Domain.Min) / 100.0;
                    // If either pick point falls off its curve, this toCrv is skipped and fromCrv
                    // stays as it was.
                    if (from < fromCrv.Domain.Min)
                    {
                        RhinoApp.WriteLine("@hit continue1");
                        continue;
                    }
                    if (to > toCrv.Domain.Max)
                    {
                        RhinoApp.WriteLine("@hit continue2");
                        continue;
                    }

                    // When the crossing sits at fromCrv's end and toCrv's start, within 1/10000 of
                    // each domain length, the curves are joined directly rather than filleted.
                    if (Math.Abs(paramA - fromCrv.Domain.Max) < Math.Abs(fromCrv.Domain.Length) / 10000.0 )
                    {
                        if (Math.Abs(paramB - toCrv.Domain.Min) < Math.Abs(toCrv.Domain.Length) / 10000.0 )
                        {
                            fromCrv = Curve.JoinCurves(new List<Curve>() { fromCrv, toCrv }, docProperty.ModelAbsTolerance, true)[0];
                            continue;
                        }

                    }

                    // A zero-radius fillet with joining trims both curves back to the crossing and
                    // merges them. If it yields nothing, fromCrv is kept and this toCrv is
                    // dropped.
                    fromCrv = Curve.CreateFilletCurves(fromCrv, fromCrv.PointAt(from), toCrv, toCrv.PointAt(to), 0,
                        true, true, true, docProperty.ModelAbsTolerance, docProperty.ModelAngleToleranceRadians)?.FirstOrDefault() ?? fromCrv;
                }
            }

            if (fromCrv != null)
            {
                // If the stitched chain crosses itself, for example where the last curve runs over
                // the first, it is cut to the span between the first self-crossing's two
                // parameters. Both of those parameters lie at the crossing point.
                CurveIntersections CSXevents = Intersection.CurveSelf(fromCrv, docProperty.ModelAbsTolerance);
                if (CSXevents.Count > 0)
                {
                    fromCrv = fromCrv.Trim(CSXevents[0].ParameterA, CSXevents[0].ParameterB);
                }

            }

            return fromCrv;
        }

        public void Dispose()
        {
            // Only curves this object computed are disposed; ParentRegions and SubDividers are not
            // touched.
            foreach (var offsetCrv in this.OffsetedCrvs) offsetCrv?.Dispose();

            OffsetedRegion?.Dispose();
        }
    }
}
