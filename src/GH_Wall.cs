/*
 * Models a wall as a location curve with a thickness and a clamped offset, and builds its two side
 * curves in the constructor through CurveAnalyzer.CurveOffset. Any offset failure marks the wall
 * invalid and records a CrvHealthResult reason. MiterCutAtOtherJoint and MiterCutAtSegment then
 * trim or extend those side curves in place. ComputeWallBound joins the sides with start and end
 * caps into one closed outline, so it reads whatever the miter calls have left in OffsetedCurves.
 * CurveAnalyzer turns curve checks into health results and type labels, and IntersectingWallData
 * carries one wall's data at a joint.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Rhino;
using Rhino.Collections;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Geometry.Intersect;
using Rhino.Runtime;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;

namespace SpacePlanner
{
    public class GH_Wall : GH_GeometricGoo<GH_Wall>
    {
        /// <summary>
        /// Taken from the location curve alone in the constructor, so the side curves and any later
        /// mitering do not widen it.
        /// </summary>
        BoundingBox _bBox;
        /// <summary>
        /// The plane comes from the document properties and is the plane every offset is computed
        /// in; the tolerances come from there as well.
        /// </summary>
        Plane _basePlane;
        double _modelTolerance, _angleTolerance;

        #region properties
        public override string TypeName => "Wall";
        public override string TypeDescription => "Wall Object";
        public override string ToString()
        {
            if (!IsValid)
            {
                // Invalid walls show the recorded health reason instead of their index and
                // thickness.
                return String.Format("Invalid Wall | {0}", IsValidWhyNot);
            }
            else
            {
                // For example, a wall with index 3 and thickness 200 prints "Wall 3, Thickness:
                // 200".
                return String.Format("Wall {0}, Thickness: {1}", Index, WallThickness);
            }
        }
        public override BoundingBox Boundingbox { get { return this._bBox; } }

        #region testing
        /// <summary>
        /// Set by GetOffsetedCurves and ComputeWallBound whenever a check fails, and read back as
        /// text through IsValidWhyNot.
        /// </summary>
        public CrvHealthResult _isValidWhyNot { get; private set; }
        public override string IsValidWhyNot { get { return _isValidWhyNot.ToString(); } }
        bool _isValid { get; set; }
        public override bool IsValid { get { return _isValid; } }
        #endregion

        #endregion

        #region IGHgeometricGoo implementation
        public override IGH_GeometricGoo DuplicateGeometry()
        {
            // Writes a notice to the Rhino command line and returns null instead of a copy.
            RhinoApp.WriteLine("DuplicateGeometry is curretly not supported");
            return null;
        }

        public override BoundingBox GetBoundingBox(Transform xform)
        {
            // The transform is ignored; the untransformed location-curve box is returned.
            RhinoApp.WriteLine("GetBoundingBox is curretly not supported");
            return this.Boundingbox;
        }

        public override IGH_GeometricGoo Transform(Transform xform)
        {
            // Returns null after the notice, so no transformed wall is produced.
            RhinoApp.WriteLine("Transform is curretly not supported");
            return null;
        }

        public override IGH_GeometricGoo Morph(SpaceMorph xmorph)
        {
            RhinoApp.WriteLine("Morph is curretly not supported");
            return null;
        }
        #endregion

        #region Property
        //Public fields refers to the original values as set in the Wall's constructer. Stored for reference only. 

        public int Index { get; private set; }
        public GH_Wall Sibling { get; private set; }
        public Guid LocCrvId { get; private set; }
        public Curve LocationCurve { get; private set; }
        public double WallThickness { get; private set; }
        public double WallOffset { get; private set; }
        public Curve[] OffsetedCurves { get; private set; }
        public bool IsClosed { get { return LocationCurve.IsClosed; } }
        /// <summary>
        /// Two flags, both false after construction and again after ResetCaps.
        /// </summary>
        public bool[] StartCapResolved { get; private set; }
        public bool[] EndCapResolved { get; private set; }
        /// <summary>
        /// Each cap polyline starts with one point, the matching end of the location curve, and may
        /// be changed from outside.
        /// </summary>
        public Polyline StartJointCap { get; set; }
        public Polyline EndJointCap { get; set; }

        //Computed props
        public bool ZeroThickness => WallThickness == 0;
        /// <summary>
        /// Width on the offset-0 side: half the thickness plus the clamped offset, so it always
        /// lies between 0 and WallThickness. For example, thickness 200 with offset 50 gives 150.
        /// </summary>
        public double Thickness_R
        {
            get
            {
                if (WallThickness != 0)
                {
                    return WallThickness / 2 + WallOffset;
                }
                else
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// The remainder of the thickness, so the two sides always add up to WallThickness. With
        /// thickness 200 and offset 50 this is 50, and with offset -100 it is 200.
        /// </summary>
        public double Thickness_L
        {
            get
            {
                if (WallThickness != 0)
                {
                    return WallThickness - Thickness_R;
                }
                else
                {
                    return 0;
                }
            }
        }
        public Point3d StartJoint { get { return LocationCurve.PointAtStart; } }
        public Point3d EndJoint { get { return LocationCurve.PointAtEnd; } }
        public Curve WallBound { get; private set; }
        #endregion

        public GH_Wall()
        {

        }

        public GH_Wall(int index, Guid id, Curve locationCurve, double thickness, double offset, DocProperty docProperty)
        {
            //setting...
            this.Index = index;
            this.LocCrvId = id;
            this.LocationCurve = locationCurve;
            this.Sibling = null;
            this.WallThickness = thickness;
            // Clamps the offset to half the thickness either way, so for thickness 200 an offset
            // of 300 becomes 100. That keeps both side widths non-negative.
            this.WallOffset = Math.Max(-WallThickness / 2, Math.Min(WallThickness / 2, offset));

            this._basePlane = docProperty.BasePlane;
            this._modelTolerance = docProperty.ModelAbsTolerance;
            this._angleTolerance = docProperty.ModelAngleToleranceRadians;
            this._isValid = true;

            // The box must be set before GetOffsetedCurves runs, because a failed offset returns
            // early and leaves only this state behind.
            this._bBox = locationCurve.GetBoundingBox(false);
            //Offset the non-zero-thickness wall curves Both sides from locstionCurve
            this.OffsetedCurves = GetOffsetedCurves();
            this.StartJointCap = new Polyline();
            this.EndJointCap = new Polyline();
            this.StartJointCap.Add(this.LocationCurve.PointAtStart);
            this.EndJointCap.Add(this.LocationCurve.PointAtEnd);
            this.StartCapResolved = new bool[] { false, false };
            this.EndCapResolved = new bool[] { false, false };
            this.WallBound = null;
        }

        /// <summary>
        /// The positive distance Thickness_R goes to index 0 and the negative distance Thickness_L
        /// to index 1. A side with zero width gets a copy of the location curve, so both entries
        /// stay usable for joining.
        /// </summary>
        public Curve[] GetOffsetedCurves()
        {
            Curve[] crvs = new Curve[2];
            if (this.WallThickness > 0)
            {
                if (Thickness_R != 0)
                {
                    // The first unhealthy result stops the method. The wall becomes invalid with
                    // that reason, and the left side is never tried.
                    this._isValidWhyNot = CurveAnalyzer.CurveOffset(LocationCurve, this._basePlane, Thickness_R, _modelTolerance, out crvs[0]);
                    if (this._isValidWhyNot != CrvHealthResult.Healthy)
                    {
                        this._isValid = false;
                        crvs = null;
                        return crvs;
                    }
                }
                else if (Thickness_R == 0)
                {
                    crvs[0] = LocationCurve.DuplicateCurve();
                }
                if (Thickness_L != 0)
                {
                    // The negative distance puts this side opposite index 0 in the base plane.
                    this._isValidWhyNot = CurveAnalyzer.CurveOffset(LocationCurve, this._basePlane, -Thickness_L, _modelTolerance, out crvs[1]);
                    if (this._isValidWhyNot != CrvHealthResult.Healthy)
                    {
                        this._isValid = false;
                        crvs = null;
                        return crvs;
                    }
                }
                else if (Thickness_L == 0)
                {
                    crvs[1] = LocationCurve.DuplicateCurve();
                }
            }
            else
            {
                // A wall with zero or negative thickness keeps only a copy of its centre line at
                // index 0, and index 1 stays null.
                crvs[0] = LocationCurve.DuplicateCurve();
                crvs[1] = null;
            }
            return crvs;
        }

        /// <summary>
        /// Only stores the reference; nothing here links the sibling back to this wall.
        /// </summary>
        public void SetSiblingWall(GH_Wall sibling)
        {
            Sibling = sibling;
        }

        //cutting on offset0, Index 0 = RIGHT, Index 1 = LEFT
        public bool MiterCutAtOtherJoint(int offsetCrvIndex, CurveEnd curveEnd, Curve capLine, double tolerance)
        {
            // The side curve is intersected with the cap line at the model tolerance passed in.
            // The shortening or lengthening applies to the chosen end only.
            Interval newDomain = Interval.Unset;
            CurveIntersections cx = Intersection.CurveCurve(OffsetedCurves[offsetCrvIndex], capLine, tolerance, tolerance);
            if (cx.Count > 0)
            {
                if (curveEnd == CurveEnd.Start)
                {
                    // At the start, the curve keeps everything from the first reported crossing
                    // onward; at the end it keeps everything up to the last reported crossing.
                    newDomain = new Interval(cx[0].ParameterA, OffsetedCurves[offsetCrvIndex].Domain.Max);
                }
                else if (curveEnd == CurveEnd.End)
                {
                    newDomain = new Interval(OffsetedCurves[offsetCrvIndex].Domain.Min, cx[cx.Count - 1].ParameterA);
                }
                Curve trim = OffsetedCurves[offsetCrvIndex].Trim(newDomain);
                // If Trim fails, the curve is left as it was and the method still returns true.
                if (trim != null)
                {
                    OffsetedCurves[offsetCrvIndex] = trim;
                }
            }
            else //extend line
            {
                // With no crossing, the side is extended by a straight line to reach the cap line.
                // False is returned only when that extension also fails.
                Curve[] crvs = new Curve[] { capLine };
                Curve extended = OffsetedCurves[offsetCrvIndex].ExtendByLine(curveEnd, crvs);
                if (extended != null)
                {
                    OffsetedCurves[offsetCrvIndex] = extended;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }
        //extend offsetCrv to extendToCrv at the given end, then trim it at trimAtCrv
        public bool MiterCutAtSegment(int offsetCrvIndex, CurveEnd currentEnd, Curve extendToCrv, Curve trimAtCrv, double tolerance)
        {
            // Both curves are needed: one to reach by extension, the other to cut at.
            if (trimAtCrv == null || extendToCrv == null)
            {
                return false;
            }
            Curve[] crvs = new Curve[] { extendToCrv };
            Curve extended = OffsetedCurves[offsetCrvIndex].ExtendByLine(currentEnd, crvs);
            // A failed extension is not fatal; the unextended side is still tested against
            // trimAtCrv.
            if (extended == null)
            {
                extended = OffsetedCurves[offsetCrvIndex];
            }
            // Nothing is written back unless the curve actually meets trimAtCrv. A miss returns
            // false and also drops any extension.
            CurveIntersections cx = Intersection.CurveCurve(extended, trimAtCrv, tolerance, tolerance);
            if (cx.Count > 0)
            {
                Interval newDomain = Interval.Unset;
                if (currentEnd == CurveEnd.Start)
                {
                    newDomain = new Interval(cx[0].ParameterA, extended.Domain.Max);
                }
                else if (currentEnd == CurveEnd.End)
                {
                    newDomain = new Interval(extended.Domain.Min, cx[cx.Count - 1].ParameterA);
                }
                // If Trim fails, the extended curve is stored untrimmed and true is still
                // returned.
                Curve trim = extended.Trim(newDomain);
                if (trim != null)
                {
                    extended = trim;
                }
                OffsetedCurves[offsetCrvIndex] = extended;
                return true;
            }
            return false;
        }

        public CrvHealthResult ComputeWallBound()
        {
            // A zero-thickness wall gets no outline but is not marked invalid, unlike the join
            // failures below.
            if (this.ZeroThickness)
            {
                this.WallBound = null;
                return CrvHealthResult.ZeroThicknessWall;
            }
            else
            {
                // Reads both side curves as the miter calls left them, so both entries must be
                // present. That is only guaranteed for a valid wall with positive thickness.
                Point3d ptRightStart = this.OffsetedCurves[0].PointAtStart;
                Point3d ptCenterStart = this.LocationCurve.PointAtStart;
                Point3d ptLeftStart = this.OffsetedCurves[1].PointAtStart;
                Point3d ptRightEnd = this.OffsetedCurves[0].PointAtEnd;
                Point3d ptCenterEnd = this.LocationCurve.PointAtEnd;
                Point3d ptLeftEnd = this.OffsetedCurves[1].PointAtEnd;

                Polyline startPline = new Polyline();
                Polyline endPline = new Polyline();

                //direction: right
                if (this.Thickness_L != 0 || ptLeftStart != ptCenterStart)
                {
                    startPline.Add(ptLeftStart);
                }
                startPline.Add(ptCenterStart);
                if (this.Thickness_R != 0 || ptRightStart != ptCenterStart)
                {
                    startPline.Add(ptRightStart);
                }
                if (this.Thickness_R != 0 || ptRightEnd != ptCenterEnd)
                {
                    endPline.Add(ptRightEnd);
                }
                // The end cap runs right to left, the reverse of the start cap. Together with the
                // reversed left side this gives one continuous loop: start cap, right side, end
                // cap, left side back to the start.
                endPline.Add(ptCenterEnd);

                //direction: left
                if (this.Thickness_L != 0 || ptLeftEnd != ptCenterEnd)
                {
                    endPline.Add(ptLeftEnd);
                }

                Curve leftOffsetCrv = this.OffsetedCurves[1].DuplicateCurve();
                leftOffsetCrv.Reverse();
                // Joining with preserved direction relies on the loop order above. Any gap larger
                // than the model tolerance leaves several pieces.
                Curve[] jointCrvs = Curve.JoinCurves(new Curve[] { startPline.ToPolylineCurve(), this.OffsetedCurves[0], endPline.ToPolylineCurve(), leftOffsetCrv }, _modelTolerance, true);

                if (jointCrvs.Length > 1)
                {
                    this._isValid = false;
                    this._isValidWhyNot = CrvHealthResult.WallBoundJoinFailed;
                    return CrvHealthResult.WallBoundJoinFailed;
                }
                else if (!jointCrvs[0].IsClosed)
                {
                    this._isValid = false;
                    this._isValidWhyNot = CrvHealthResult.WallBoundCloseFailed;
                    return CrvHealthResult.WallBoundCloseFailed;
                }
                else
                {
                    this.WallBound = jointCrvs[0];
                    return CrvHealthResult.Healthy;
                }
            }
        }

        /// <summary>
        /// Only the resolved flags are cleared; the cap polylines and the mitered side curves are
        /// kept.
        /// </summary>
        public void ResetCaps()
        {
            this.StartCapResolved = new bool[] { false, false };
            this.EndCapResolved = new bool[] { false, false };
        }

        /// <summary>
        /// Disposes the curve object that was passed to the constructor, since the constructor kept
        /// that reference, together with every non-null side curve.
        /// </summary>
        public void Dispose()
        {
            if (LocationCurve != null)
            {
                LocationCurve.Dispose();
            }
            if (OffsetedCurves != null && OffsetedCurves.Length != 0)
            {
                foreach (Curve crv in OffsetedCurves)
                {
                    if (crv != null)
                    {
                        crv.Dispose();
                    }
                }
            }
        }
    }

    public class CurveAnalyzer
    {
        public static CrvHealthResult Line(Line line)
        {
            // A valid line of length exactly zero counts as short; any non-zero length passes.
            if (!line.IsValid) return CrvHealthResult.InvalidCurve;
            if (line.Length == 0) return CrvHealthResult.ShortCurve;
            return CrvHealthResult.Healthy;
        }

        /// <summary>
        /// Checks run in order null, then invalid, then IsShort at the given tolerance, and the
        /// first failure is returned.
        /// </summary>
        public static CrvHealthResult Curve(Curve curve, double tolerance)
        {
            if (curve == null)
            {
                return CrvHealthResult.NullCurve;
            }
            if (!curve.IsValid)
            {
                return CrvHealthResult.InvalidCurve;
            }
            if (curve.IsShort(tolerance))
            {
                return CrvHealthResult.ShortCurve;
            }
            return CrvHealthResult.Healthy;
        }

        /// <summary>
        /// Offsets with sharp corners and accepts only a single piece that is itself healthy, so a
        /// split offset is reported as ExcessiveOffsets.
        /// </summary>
        public static CrvHealthResult CurveOffset(Curve curve, Plane plane, double thickness, double tolerance, out Curve offsetCurve)
        {
            //Offset curve
            Curve[] crvs = curve.Offset(plane, thickness, tolerance, CurveOffsetCornerStyle.Sharp);
            if (crvs == null)
            {
                offsetCurve = null;
                return CrvHealthResult.NullOffset;
            }
            if (crvs.Length != 1)
            {
                offsetCurve = null;
                return CrvHealthResult.ExcessiveOffsets;
            }
            CrvHealthResult offsetCurveResult = CurveAnalyzer.Curve(crvs[0], tolerance);
            if (offsetCurveResult != CrvHealthResult.Healthy)
            {
                offsetCurve = null;
                return offsetCurveResult;
            }
            // An open source curve whose offset closes on itself is rejected.
            if (!curve.IsClosed && crvs[0].IsClosed)
            {
                offsetCurve = null;
                return CrvHealthResult.SelfClosingOffset;
            }
            //Join curve for bounding area preview
            LineCurve l0 = new LineCurve(crvs[0].PointAtStart, curve.PointAtStart);
            LineCurve l1 = new LineCurve(curve.PointAtEnd, crvs[0].PointAtEnd);
            Curve[] jointCrvs = Rhino.Geometry.Curve.JoinCurves(new Curve[] { l0, curve, l1, crvs[0] }, tolerance, false);
            if (jointCrvs == null || jointCrvs.Length != 1)
            {
                offsetCurve = null;
                return CrvHealthResult.OffsetBoundFailed;
            }
            //self intersection of the offset bound
            CurveIntersections ci1 = Intersection.CurveSelf(jointCrvs[0], tolerance);
            if (ci1 != null && ci1.Count > 0)
            {
                offsetCurve = null;
                return CrvHealthResult.InvertedOffset;
            }
            //Output
            offsetCurve = crvs[0];
            return CrvHealthResult.Healthy;
        }

        /// <summary>
        /// Returns Healthy for every input without examining the curve.
        /// </summary>
        public static CrvHealthResult CloseCurve(Curve curve)
        {
            return CrvHealthResult.Healthy;
        }

        /// <summary>
        /// The PolyCurve test comes first, so a polycurve of straight pieces is still a PolyCurve.
        /// Degree 1 with one span is a Line, for example a two-point curve, and with three spans it
        /// is a PolyLine. Degree 3 or higher falls through to NurbsCurve.
        /// </summary>
        public static CurveType GetCurveType(Curve curve)
        {
            if (curve is PolyCurve) return CurveType.PolyCurve;
            else if (curve.Degree == 1)
            {
                if (curve.SpanCount == 1) return CurveType.Line;
                else return CurveType.PolyLine;
            }
            else if (curve.Degree == 2) return CurveType.Degree2Curve;
            else return CurveType.NurbsCurve;
        }

        public static CrvHealthResult Polyline(Polyline pline, double tolerance)
        {
            // Converts the polyline to a curve and applies the same null, validity and shortness
            // checks.
            CrvHealthResult pLineTest = CurveAnalyzer.Curve(pline.ToPolylineCurve(), tolerance);
            if (pLineTest != CrvHealthResult.Healthy)
            {
                return pLineTest;
            }
            return CrvHealthResult.Healthy;
        }

        public static CurveType GetPolyCurveSegmentType(Curve curve, double parameter)
        {
            PolyCurve pCrv = curve.DuplicateCurve() as PolyCurve;
            // Flattening nested polycurves makes SegmentIndex and SegmentCurve refer to leaf
            // segments, so the type describes a single piece.
            pCrv.RemoveNesting();
            int currentIndex = pCrv.SegmentIndex(parameter);

            //given the index of the segment, what the type of the segment should be
            Curve seg = pCrv.SegmentCurve(currentIndex).DuplicateCurve();
            // The segment is copied, so it can still be typed after the duplicate is disposed.
            pCrv.Dispose();
            return GetCurveType(seg);
        }
    }

    /// <summary>
    /// Being a struct, it is copied on assignment, so SetNewCurveEnd changes only the copy it is
    /// called on.
    /// </summary>
    public struct IntersectingWallData
    {
        /// <summary>
        /// Reads through Wall, so it needs a wall set by the constructor; a default instance has
        /// none.
        /// </summary>
        public int WallIndex => Wall.Index;
        public GH_Wall Wall { get; private set; }
        public Vector3d ExamVector { get; private set; }
        public double Param { get; private set; }
        public double AngleToStartJoint { get; private set; }
        public CurveEnd CurveEnd { get; private set; }
        public int Reverse { get; private set; }

        public void SetNewCurveEnd(CurveEnd curveEnd)
        {
            this.CurveEnd = curveEnd;
        }

        /// <summary>
        /// Stores the values as given without checking them; the parameter named Reverse is kept as
        /// an int.
        /// </summary>
        public IntersectingWallData(GH_Wall wall, CurveEnd curveEnd, Vector3d Vector, double angle, double param, int Reverse)
        {
            this.Wall = wall;
            this.CurveEnd = curveEnd;
            this.ExamVector = Vector;
            this.AngleToStartJoint = angle;
            this.Param = param;
            this.Reverse = Reverse;
        }
    }
}
