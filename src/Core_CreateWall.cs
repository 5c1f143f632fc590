/*
 * Builds wall objects from Rhino curves and then trims or extends the walls' offset edge curves
 * where walls meet. Each layer in a layer tree is paired with a thickness and an offset by its
 * branch and item position, falling back to the last value available. Every valid curve on a layer
 * becomes one wall, or two sibling walls when the curve is closed. Joint computation indexes walls
 * in an RTree by bounding box and first joins each sibling pair at its two shared ends. It then
 * gathers, for every remaining wall end, the walls touching that point, sorts them by angle and
 * corner-trims each neighbouring pair. The walls' StartCapResolved and EndCapResolved flags are
 * shared state: each trim marks the offset side it handled, and later passes skip ends whose two
 * sides are both marked.
 */
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Vector2 = System.Numerics.Vector2;

namespace SpacePlanner
{
    /// <summary>
    /// Holds the Rhino document whose object table CreateWallsFromLayers searches for curves; every
    /// other method works only on its arguments.
    /// </summary>
    public class Core_CreateWall
    {
        public RhinoDoc Doc { get; private set; }
        public Core_CreateWall(RhinoDoc doc)
        {
            Doc = doc;
        }

        /// <summary>
        /// Reads one number from a tree, clamping the request to what exists: a path index past the
        /// last path uses the last path, and an item index past the branch end uses the branch's
        /// last item. For example, with branches {0}:[0.2] and {1}:[0.3, 0.4], the request (3, 5)
        /// returns 0.4 and (0, 2) returns 0.2. This lets a single thickness or offset value serve
        /// every layer.
        /// </summary>
        public double GetMatchingValueFromTree(GH_Structure<GH_Number> sourceTree, int pathIndex, int itemIndex)
        {
            double value;
            // True only when pathIndex is beyond the last path; the lower bound is not checked.
            if (sourceTree.PathCount -1 < pathIndex)
            {
                var path = sourceTree.Paths[sourceTree.PathCount - 1];
                IList list = sourceTree.get_Branch(path);
                
                // Same clamp on the item index within the last branch.
                if (list.Count - 1 < itemIndex) 
                {
                    value = sourceTree.get_DataItem(path, list.Count - 1).Value;
                }
                else
                {
                    
                    value = sourceTree.get_DataItem(path, itemIndex).Value;
                }
            }
            else
            {
                // The path index is in range, so only the item index may need clamping.
                var path = sourceTree.Paths[pathIndex];
                IList list = sourceTree.get_Branch(path);
                if (list.Count - 1 < itemIndex)
                {
                    
                    value = sourceTree.get_DataItem(path, list.Count - 1).Value;
                }
                else
                {
                    
                    value = sourceTree.get_DataItem(path, itemIndex).Value;
                }
            }

            return value;
        }

        /// <summary>
        /// Turns one curve object into walls. It returns null when there is no object or the curve
        /// fails the health check, and otherwise a list that holds zero, one or two walls, since
        /// only walls that pass IsValid are added. Wall indexes start at index and rise by one for
        /// each wall added.
        /// </summary>
        public List<GH_Wall> CreateWallFromCrvObj(int index, RhinoObject crvObj, double thickness, double offset, DocProperty docProperty)
        {
            var wallList = new List<GH_Wall>();

            double tol = docProperty.ModelAbsTolerance;
            double angleTol = docProperty.AcuteAngleRadians;
            Plane basePl = docProperty.BasePlane;

            // This runs after docProperty has been read, so docProperty must be non-null even when
            // crvObj is null.
            if (crvObj == null) return null;

            // The cast requires a curve object; CreateWallsFromLayers only passes objects found
            // with a curve type filter.
            Curve crv = ((CurveObject)crvObj).CurveGeometry;

            // An unhealthy curve is reported on the command line together with the detected
            // result, and no wall is built from it.
            CrvHealthResult crvHealthCheck = CurveAnalyzer.Curve(crv, tol);
            if (crvHealthCheck != CrvHealthResult.Healthy)
            {
                RhinoApp.WriteLine("@-Input Curve is not healthy, detecting {0}", crvHealthCheck.ToString());
                return null;
            }
            // Walls are laid out in the base plane, so a curve that is not planar, or is planar
            // but in another plane, is projected onto it first.
            if (!crv.IsPlanar() || !crv.IsInPlane(basePl)) crv = Curve.ProjectToPlane(crv, basePl);

            // A null result means there was nothing to simplify, and the projected curve is kept.
            var simplifiedCrv = crv.Simplify(CurveSimplifyOptions.All, tol, angleTol);

            if (simplifiedCrv != null)
            {
                crv = simplifiedCrv;
            }

            List<Curve> splittedCrvs = new List<Curve>();

            // A closed curve has no free ends to join, so it is cut into two open pieces. These
            // pieces meet end to end at both ends, and the joint passes later treat them as
            // siblings.
            if (crv.IsClosed)
            {
                var curveType = CurveAnalyzer.GetCurveType(crv);
                
                if(curveType == CurveType.PolyCurve)
                {
                    var polyCrv = (PolyCurve)crv;
                    // The cut is at the start of the last segment, so the second piece is exactly
                    // the last segment. For example, a four-segment rectangle becomes a
                    // three-sided wall and a one-sided wall.
                    splittedCrvs.AddRange(crv.Split(polyCrv.SegmentDomain(polyCrv.SegmentCount-1).Min));
                }
                else if (curveType == CurveType.PolyLine)
                {
                    // Polylines are cut the same way at the start of their last span.
                    splittedCrvs.AddRange(crv.Split(crv.SpanDomain(crv.SpanCount - 1).Min));
                }
                else
                {
                    // Any other closed curve, such as a smooth loop, is cut at its domain midpoint
                    // into two halves. Both pieces are read at positions 0 and 1 below, so the
                    // split must yield at least two curves.
                    splittedCrvs.AddRange(crv.Split(crv.Domain.Mid));
                }

                // if Closed split in two sub curves

                var newWall = new GH_Wall(index + wallList.Count, crvObj.Id, splittedCrvs[0], thickness, offset, docProperty);
                // The local wallList is empty at this point, so the first piece gets index. The
                // second piece gets index + 1 if the first was added, or index otherwise, which
                // keeps each Index equal to its later position in the caller's list.
                if (newWall.IsValid)
                {
                    wallList.Add(newWall);
                }
                else
                {
                    RhinoApp.WriteLine("@-Wall creation is failed, detecting {0}", newWall._isValidWhyNot.ToString());
                }

                // This index uses the count after the first wall, so it does not collide with the
                // first wall's index.
                var newWall2 = new GH_Wall(index + wallList.Count, crvObj.Id, splittedCrvs[1], thickness, offset, docProperty);
                if (newWall2.IsValid)
                {
                    wallList.Add(newWall2);
                }
                else
                {
                    RhinoApp.WriteLine("@-Wall creation is failed, detecting {0}", newWall2._isValidWhyNot.ToString());
                }

                // Sibling links are set only when both halves are valid. A lone valid half keeps
                // Sibling null and is joined through SearchAllJoints like an open wall.
                if(newWall.IsValid && newWall2.IsValid)
                {
                    newWall.SetSiblingWall(newWall2);
                    newWall2.SetSiblingWall(newWall);
                }

            }
            else
            {
                // An open curve gives a single wall, with no split and no sibling.
                var newWall = new GH_Wall(index, crvObj.Id, crv, thickness, offset, docProperty);
                if (newWall.IsValid)
                {
                    wallList.Add(newWall);
                }
                else
                {
                    RhinoApp.WriteLine("@-Wall creation is failed, detecting {0}", newWall._isValidWhyNot.ToString());
                }
            }

            // The list can be empty when every wall failed validation, which is distinct from the
            // null returned for missing or unhealthy input.
            return wallList;
        }

        /// <summary>
        /// Walks every layer item in the tree and builds walls from the curve objects on each
        /// layer. Thickness and offset come from the same branch and item position in their own
        /// trees, clamped by GetMatchingValueFromTree. Null layers and the user data layer are
        /// skipped. The result lists walls in layer-tree order and, within a layer, in the order
        /// the document returns the objects.
        /// </summary>
        public List<GH_Wall> CreateWallsFromLayers(GH_Structure<GH_Layer> layerTree, GH_Structure<GH_Number> thicknessTree, GH_Structure<GH_Number> offsetTree, DocProperty docProperty)
        {
            var wallList = new List<GH_Wall>();

            for (int i = 0; i < layerTree.PathCount; i++)
            {
                for (int j = 0; j < layerTree.get_Branch(layerTree.Paths[i]).Count; j++)
                {
                    // The indices i and j are tree positions rather than layer indexes. A shorter
                    // thickness or offset tree therefore repeats its last value for the remaining
                    // layers.
                    double thickness = this.GetMatchingValueFromTree(thicknessTree, i, j);
                    double offset = this.GetMatchingValueFromTree(offsetTree, i, j);
                    GH_Layer currentLayer = layerTree.get_DataItem(layerTree.Paths[i], j);

                    if(currentLayer != null)
                    {
                        // The layer named by DocProperty.USERDATALAYERNAME never produces walls.
                        if(currentLayer.FullName != DocProperty.USERDATALAYERNAME)
                        {
                            // Select all curve objects on the current layer, hidden ones included

                            var getOption = new ObjectEnumeratorSettings();
                            getOption.ObjectTypeFilter = ObjectType.Curve;
                            getOption.LayerIndexFilter = currentLayer.Index;
                            getOption.HiddenObjects = true;

                            // This search is the only place the class reads from Doc.
                            RhinoObject[] currentObjRefs = this.Doc.Objects.FindByFilter(getOption);

                            if (currentObjRefs.Length != 0)
                            {
                                foreach (RhinoObject curveRef in currentObjRefs)
                                {
                                    // Passing wallList.Count as the start index makes every wall's
                                    // Index equal its position in the returned list.
                                    // ComputeWallJoints relies on this: RTree ids are list
                                    // positions, and SearchAllJoints excludes a wall from its own
                                    // search by comparing Index.
                                    var tempWalls = CreateWallFromCrvObj(wallList.Count, curveRef, thickness, offset, docProperty);
                                    // A null result means the curve was missing or unhealthy; the
                                    // loop moves on to the next object.
                                    if (tempWalls == null) continue;
                                    
                                    foreach (var wall in tempWalls)
                                    {
                                        if(wall != null)
                                        {
                                            wallList.Add(wall);
                                        }
                                        
                                    }
                                }

                            }
                        }
                    }
                }
            }

            return wallList;
        }

        /// <summary>
        /// Looks up the thickness and offset that CreateWallsFromLayers would use for the layer
        /// with the given document index. It scans the tree in the same order and clamps values the
        /// same way, so both methods pair values with layers identically.
        /// </summary>
        public bool GetWallData(int layerIndex, GH_Structure<GH_Layer> layerTree, GH_Structure<GH_Number> thicknessTree, GH_Structure<GH_Number> offsetTree, out double thickness, out double offset)
        {
            for (int i = 0; i < layerTree.PathCount; i++)
            {
                for (int j = 0; j < layerTree.get_Branch(layerTree.Paths[i]).Count; j++)
                {
                    
                    GH_Layer currentLayer = layerTree.get_DataItem(layerTree.Paths[i], j);

                    if (currentLayer != null)
                    {
                        if (currentLayer.FullName != DocProperty.USERDATALAYERNAME)
                        {
                            // The first tree item with this layer index wins, so a layer listed
                            // twice always gets the values of its first position.
                            if (currentLayer.Index == layerIndex)
                            {

                                thickness = this.GetMatchingValueFromTree(thicknessTree, i, j);
                                offset = this.GetMatchingValueFromTree(offsetTree, i, j);
                                return true;
                            }
                        }
                    }
                }
            }
            // When no item matches, or the only match is the user data layer, both outputs are NaN
            // and the method returns false.
            thickness = double.NaN;
            offset = double.NaN;
            return false;
        }

        /// <summary>
        /// Same as ComputeWallJoints, but new walls are joined against both the new walls and the
        /// connectingWalls list. The RTree ids are positions in allWalls, connectingWalls first,
        /// and SearchAllJoints looks them up there.
        /// </summary>
        public bool ComputeNewWallJoints(List<GH_Wall> newWalls, List<GH_Wall> connectingWalls, DocProperty docProperty)
        {
            // Each tree id is a position in allWalls, which is built next with connectingWalls
            // first.
            var testRTree = new RTree();
            // The order of the concatenation fixes the id mapping: ids 0 to connectingWalls.Count
            // - 1 are connecting walls and the rest are new walls.
            List<GH_Wall> allWalls = connectingWalls.Concat(newWalls).ToList();

            for (int i = 0; i < connectingWalls.Count; i++)
            {
                // Zero-thickness walls have no offset edges to trim and are left out of the tree;
                // the tree id is the index in allWalls.
                if (!connectingWalls[i].ZeroThickness) testRTree.Insert(connectingWalls[i].Boundingbox, i);
            }
            for (int i = 0; i < newWalls.Count; i++)
            {
                // New walls are offset by the connecting count. For example, with 3 connecting
                // walls the first new wall gets id 3, which is allWalls[3].
                if (!newWalls[i].ZeroThickness) testRTree.Insert(newWalls[i].Boundingbox, connectingWalls.Count + i);
            }

            // Only new walls start searches. Connecting walls change only when they are the other
            // wall in a trim.
            foreach (GH_Wall currentWall in newWalls)
            {
                if (!currentWall.ZeroThickness)
                {
                    // A sibling's partner is joined directly and not through the RTree search.
                    if (currentWall.Sibling != null)
                    {
                        #region // Exteior Trim
                        if (!currentWall.StartCapResolved[0] || !currentWall.StartCapResolved[1])
                        {
                            // Start of this wall against end of the sibling. Both exam vectors
                            // point from the joint into their wall: the start uses the start
                            // tangent with Reverse 1, and the end uses the negated end tangent
                            // with Reverse -1.
                            IntersectingWallData wallData_1 = new IntersectingWallData(currentWall, CurveEnd.Start, currentWall.LocationCurve.TangentAtStart, 0.0, currentWall.LocationCurve.Domain.Min, 1);
                            IntersectingWallData wallData_2 = new IntersectingWallData(currentWall.Sibling, CurveEnd.End, -currentWall.Sibling.LocationCurve.TangentAtEnd, 0.0, currentWall.Sibling.LocationCurve.Domain.Max, -1);

                            // Each call trims one pair of facing offset sides and marks them
                            // resolved. The swapped call handles the other pair, so after both
                            // calls both flags at this end are set unless a trim returned early.
                            TrimOrExtend(wallData_1, wallData_2, docProperty);
                            TrimOrExtend(wallData_2, wallData_1, docProperty);
                        }
                        #endregion

                        #region // Interior Trim
                        // End of this wall against start of the sibling, at the other point where
                        // the two pieces of the closed curve meet.
                        if (!currentWall.EndCapResolved[0] || !currentWall.EndCapResolved[1])
                        {
                            IntersectingWallData wallData_1 = new IntersectingWallData(currentWall, CurveEnd.End, -currentWall.LocationCurve.TangentAtEnd, 0.0, currentWall.LocationCurve.Domain.Max, -1);
                            IntersectingWallData wallData_2 = new IntersectingWallData(currentWall.Sibling, CurveEnd.Start, currentWall.Sibling.LocationCurve.TangentAtStart, 0.0, currentWall.Sibling.LocationCurve.Domain.Min, 1);

                            TrimOrExtend(wallData_1, wallData_2, docProperty);
                            TrimOrExtend(wallData_2, wallData_1, docProperty);
                        }
                        #endregion
                    }
                }
            }


            // Loop for Non-Sibling Wall process

            foreach (GH_Wall currentWall in newWalls)
            {
                // Walls with zero thickness have no offset edges and are skipped as search
                // origins, just as they are left out of the tree.
                if (!currentWall.ZeroThickness)
                {
                    if (currentWall.Sibling == null)
                    {
                        CurveEnd currentCrvEnd = CurveEnd.Start;
                        #region //When current Wall has only one side joint
                        if (!currentWall.StartCapResolved[0] || !currentWall.StartCapResolved[1])
                        {
                            // The search uses allWalls because tree ids index into it.
                            SearchAllJoints(currentWall, currentCrvEnd, testRTree, allWalls, docProperty);
                        }
                        #endregion

                        currentCrvEnd = CurveEnd.End;
                        #region //When current Wall has only one side joint
                        if (!currentWall.EndCapResolved[0] || !currentWall.EndCapResolved[1])
                        {
                            SearchAllJoints(currentWall, currentCrvEnd, testRTree, allWalls, docProperty);
                        }
                        #endregion

                    }
                }

            }


            // The tree is local to this call and is released before returning. The method has no
            // failure path and returns true.
            testRTree.Dispose();
            return true;
        }

        /// <summary>
        /// Joins all walls in one list. Tree ids are list positions, so SearchAllJoints reads
        /// wallList[e.Id] directly. Sibling pairs are handled first. The general search then runs
        /// only for walls without a sibling, and only at ends where a side is still unresolved,
        /// including ends that an earlier search resolved as the other wall in a trim.
        /// </summary>
        public bool ComputeWallJoints(List<GH_Wall> wallList, DocProperty docProperty)
        {
            var testRTree = new RTree();

            for (int i = 0; i < wallList.Count; i++)
            {
                // Zero-thickness walls are left out of the tree, so searches never find them.
                if (!wallList[i].ZeroThickness) testRTree.Insert(wallList[i].Boundingbox, i);
            }

            foreach (GH_Wall currentWall in wallList)
            {
                if (!currentWall.ZeroThickness)
                {
                    if (currentWall.Sibling != null)
                    {
                        #region // Exteior Trim
                        // Each sibling pair is visited once from each wall. The second visit finds
                        // the flags already set and is skipped, unless the first trim returned
                        // early.
                        if (!currentWall.StartCapResolved[0] || !currentWall.StartCapResolved[1])
                        {
                            // Start of this wall against end of its sibling, at one of the two
                            // points where the halves of the closed curve meet.
                            IntersectingWallData wallData_1 = new IntersectingWallData(currentWall, CurveEnd.Start, currentWall.LocationCurve.TangentAtStart, 0.0, currentWall.LocationCurve.Domain.Min, 1);
                            IntersectingWallData wallData_2 = new IntersectingWallData(currentWall.Sibling, CurveEnd.End, -currentWall.Sibling.LocationCurve.TangentAtEnd, 0.0, currentWall.Sibling.LocationCurve.Domain.Max, -1);

                            // The second call swaps roles, so it picks the opposite offset sides
                            // and sets the other flag index.
                            TrimOrExtend(wallData_1, wallData_2, docProperty);
                            TrimOrExtend(wallData_2, wallData_1, docProperty);
                        }
                        #endregion

                        #region // Interior Trim
                        if (!currentWall.EndCapResolved[0] || !currentWall.EndCapResolved[1])
                        {
                            // End of this wall against start of its sibling, at the other shared
                            // point.
                            IntersectingWallData wallData_1 = new IntersectingWallData(currentWall, CurveEnd.End, -currentWall.LocationCurve.TangentAtEnd, 0.0, currentWall.LocationCurve.Domain.Max, -1);
                            IntersectingWallData wallData_2 = new IntersectingWallData(currentWall.Sibling, CurveEnd.Start, currentWall.Sibling.LocationCurve.TangentAtStart, 0.0, currentWall.Sibling.LocationCurve.Domain.Min, 1);

                            TrimOrExtend(wallData_1, wallData_2, docProperty);
                            TrimOrExtend(wallData_2, wallData_1, docProperty);
                        }
                        #endregion
                    }
                }
            }


            // Loop for Non-Sibling Wall process

            foreach (GH_Wall currentWall in wallList)
            {
                if (!currentWall.ZeroThickness)
                {
                    if (currentWall.Sibling == null)
                    {
                        // Each end is searched on its own, because an end may already have been
                        // resolved from another wall's search.
                        CurveEnd currentCrvEnd = CurveEnd.Start;
                        #region //When current Wall has only one side joint
                        if (!currentWall.StartCapResolved[0] || !currentWall.StartCapResolved[1])
                        {
                            // The tree and wallList must use the same ids, because the callback
                            // indexes wallList with the tree id.
                            SearchAllJoints(currentWall, currentCrvEnd, testRTree, wallList, docProperty);
                        }
                        #endregion

                        currentCrvEnd = CurveEnd.End;
                        #region //When current Wall has only one side joint
                        if (!currentWall.EndCapResolved[0] || !currentWall.EndCapResolved[1])
                        {
                            // The end search uses the EndJoint point and the reversed end tangent.
                            SearchAllJoints(currentWall, currentCrvEnd, testRTree, wallList, docProperty);
                        }
                        #endregion

                    }
                }

            }


            // Returns true on every path.
            testRTree.Dispose();
            return true;
        }

        /// <summary>
        /// Finds every wall whose location curve touches this wall's joint point and orders them by
        /// angle around that point. It then trims each pair of angular neighbours, including the
        /// last with the first. Walls touched at an end add one entry. Walls passed through
        /// mid-curve add two, one for each direction leaving the point.
        /// </summary>
        public void SearchAllJoints(GH_Wall currentWall, CurveEnd currentCrvEnd, RTree wallRtree, List<GH_Wall> wallList, DocProperty docProperty)
        {
            Plane basePl = docProperty.BasePlane;
            double modelTol = docProperty.ModelAbsTolerance;
            double angleTol = docProperty.ModelAngleToleranceRadians;

            Point3d currentPoint = Point3d.Unset;
            Vector3d currentVector = Vector3d.Unset;
            double currentCrvParam = double.NaN;
            int currentvecFlag = 1;
            
            // Sets up the exam vector so that it always points from the joint into the wall. The
            // start uses the start tangent with flag 1; the end uses the negated end tangent with
            // flag -1.
            switch (currentCrvEnd)
            {
                case CurveEnd.Start:
                    currentPoint = currentWall.StartJoint;
                    currentVector = currentWall.LocationCurve.TangentAtStart;
                    currentCrvParam = currentWall.LocationCurve.Domain.Min;
                    currentvecFlag = 1;
                    break;
                case CurveEnd.End:
                    currentPoint = currentWall.EndJoint;
                    currentVector = -currentWall.LocationCurve.TangentAtEnd;
                    currentCrvParam = currentWall.LocationCurve.Domain.Max;
                    currentvecFlag = -1;
                    break;
                default:
                    // On this path the point stays Unset, so the search below has no real
                    // location.
                    RhinoApp.WriteLine("@-Curve End failed to collect on Current Curve: {0}", currentWall.Index);
                    break;
            }

            // The sphere's radius is the model tolerance, so only walls whose bounding box lies
            // within tolerance of the joint are reported.
            var currentSphere = new Sphere(currentPoint, modelTol);

            // Collect All Intersecting Walls
            SortedList<double, IntersectingWallData> foundIntersectingWalls = new SortedList<double, IntersectingWallData>();
            // The current wall goes in at key 0, which is its own angle to its own vector. Every
            // other wall is keyed by its angle from this vector.
            foundIntersectingWalls.Add(0, new IntersectingWallData(currentWall, currentCrvEnd, currentVector, 0, currentCrvParam, currentvecFlag));

            wallRtree.Search(currentSphere, (sender, e) =>
            {
                // e.Id is the position the tree was filled with, so wallList must be the list used
                // to build the tree.
                GH_Wall foundWall = wallList[e.Id];
                // Self-exclusion uses Index, so walls sharing one tree must have distinct indexes.
                if (foundWall.Index != currentWall.Index) // Exclude itself
                {
                    double curveParam = double.NaN;
                    int vecFlag = 1;
                    bool joinable = true;
                    CurveEnd assignedCrvEnd = CurveEnd.None;
                    

                    // The closest point search is limited to modelTol. A wall whose box touched
                    // the sphere but whose curve lies farther away is dropped.
                    if (foundWall.LocationCurve.ClosestPoint(currentPoint, out curveParam, modelTol))
                    {
                        // Converts the model tolerance into a parameter tolerance using the ratio
                        // of domain length to arc length. For example, tolerance 0.01 on a curve
                        // of length 5 with domain [0, 1] gives 0.002.
                        double parmTol = modelTol * foundWall.LocationCurve.Domain.Length / foundWall.LocationCurve.GetLength();
                        
                        // A hit within that parameter distance of the domain start counts as a
                        // joint at the found wall's start.
                        if (Math.Abs(curveParam - foundWall.LocationCurve.Domain.Min) < parmTol)
                        {
                            vecFlag = 1;
                            joinable = true;
                            assignedCrvEnd = CurveEnd.Start;
                        }
                        else if (Math.Abs(curveParam - foundWall.LocationCurve.Domain.Max) < parmTol)
                        {
                            vecFlag = -1;
                            joinable = true;
                            assignedCrvEnd = CurveEnd.End;
                        }
                        else
                        {
                            // The hit is in the middle of the found wall, a T-junction, so the
                            // found wall continues in both directions from the point.
                            joinable = false;
                            assignedCrvEnd = CurveEnd.None;
                        }


                        if (joinable)
                        {
                            // The flag makes this vector point from the joint into the found wall:
                            // the tangent at its start, or the negated tangent at its end.
                            Vector3d intersectedWallVec = vecFlag * foundWall.LocationCurve.TangentAt(curveParam);

                            // This is the angle in the base plane from the current vector to the
                            // found one; the 2π-based tests elsewhere treat it as running from 0
                            // to 2π.
                            double vecAngle = Vector3d.VectorAngle(currentVector, intersectedWallVec, basePl);
                            double assignedKey = vecAngle;

                            // Keys in a SortedList must be unique, so equal angles are nudged
                            // upward by angleTol / 30. For example, with a 1° tolerance each step
                            // is about 0.00058 radians, which keeps the order but separates the
                            // keys.
                            while (foundIntersectingWalls.ContainsKey(assignedKey))
                            {
                                assignedKey += angleTol / 30.0;
                            }

                            foundIntersectingWalls.Add(assignedKey, new IntersectingWallData(foundWall, assignedCrvEnd, intersectedWallVec, vecAngle, curveParam, vecFlag));
                        }
                        else
                        {
                            // Tangents are sampled one parameter tolerance to either side of the
                            // hit, so each direction uses the curve on its own side of the point.
                            double curveParamPlus = curveParam + parmTol;
                            double curveParamMinus = curveParam - parmTol;

                            Vector3d intersectedWallVecNormal = foundWall.LocationCurve.TangentAt(curveParamPlus);
                            Vector3d intersectedWallVecFlipped = -foundWall.LocationCurve.TangentAt(curveParamMinus);

                            double vecAngle = Vector3d.VectorAngle(currentVector, intersectedWallVecNormal, basePl);
                            double assignedKey = vecAngle;

                            while (foundIntersectingWalls.ContainsKey(assignedKey))
                            {
                                assignedKey += angleTol / 30.0;
                            }
                            // The forward branch gets Reverse 1 and CurveEnd None. TrimOrExtend
                            // and TrimOrExtendByMiter use this pair to pick the offset side.
                            foundIntersectingWalls.Add(assignedKey, new IntersectingWallData(foundWall, assignedCrvEnd, intersectedWallVecNormal, vecAngle, curveParam, 1));

                            vecAngle = Vector3d.VectorAngle(currentVector, intersectedWallVecFlipped, basePl);
                            assignedKey = vecAngle;

                            while (foundIntersectingWalls.ContainsKey(assignedKey))
                            {
                                assignedKey += angleTol / 30.0;
                            }
                            // The backward branch gets Reverse -1 and the negated tangent, so it
                            // also points away from the joint.
                            foundIntersectingWalls.Add(assignedKey, new IntersectingWallData(foundWall, assignedCrvEnd, intersectedWallVecFlipped, vecAngle, curveParam, -1));
                        }


                    }
                }
                return;
            });

            // Neighbours in angle order are trimmed pairwise, with the last paired back to the
            // first. For example, entries at 0, π/2 and π give the pairs (0, π/2), (π/2, π) and
            // (π, 0). A lone current wall is paired with itself and only marked resolved.
            for (int i = 0; i < foundIntersectingWalls.Count; i++)
            {
                IntersectingWallData sourceWallData = foundIntersectingWalls.Values[i];
                IntersectingWallData targetWallData = foundIntersectingWalls.Values[(i + 1) % foundIntersectingWalls.Count];
                TrimOrExtend(sourceWallData, targetWallData, docProperty);
            }

        }
                
        /// <summary>
        /// An alternative corner treatment to TrimOrExtend. It aims a ray from the joint along a
        /// miter direction sized by both thicknesses and asks each end wall to cut itself against
        /// the ray or against the other wall's offset curves. The offset side is chosen by end and
        /// by Reverse, so the flags it sets match the sides used.
        /// </summary>
        private void TrimOrExtendByMiter(IntersectingWallData srcWallData, IntersectingWallData trgWallData, DocProperty docProperty)
        {
            Plane basePl = docProperty.BasePlane;
            double modelTol = docProperty.ModelAbsTolerance;
            double modelAngleTol = docProperty.ModelAngleToleranceRadians;
            double angleTol = docProperty.AcuteAngleRadians;

            double currWallThickness = double.NaN;
            double targWallThickness = double.NaN;
            int currWallSegIndex = -1;
            int targWallSegIndex = -1;

            // With a single wall nothing is cut or marked, so its caps stay unresolved.
            if (srcWallData.Wall.Index == trgWallData.Wall.Index) return;

            // At its start the source uses the left thickness and offset curve 1, and at its end
            // the right thickness and curve 0. A mid-wall branch chooses by Reverse in the same
            // way.
            switch (srcWallData.CurveEnd)
            {
                case CurveEnd.None:
                    if (srcWallData.Reverse == 1)
                    {
                        currWallThickness = srcWallData.Wall.Thickness_L;
                        currWallSegIndex = 1;
                    }
                    else
                    {
                        currWallThickness = srcWallData.Wall.Thickness_R;
                        currWallSegIndex = 0;
                    }
                    break;
                case CurveEnd.Start:
                    currWallThickness = srcWallData.Wall.Thickness_L;
                    currWallSegIndex = 1;
                    break;
                case CurveEnd.End:
                    currWallThickness = srcWallData.Wall.Thickness_R;
                    currWallSegIndex = 0;
                    break;
                default:
                    RhinoApp.WriteLine("@-Curve End failed to collect on Source Curve: {0}", srcWallData.Wall.Index);
                    break;
            }
            // The target takes the opposite side from the source, so the two chosen edges face the
            // same wedge between the walls.
            switch (trgWallData.CurveEnd)
            {
                case CurveEnd.None:
                    if (trgWallData.Reverse == 1)
                    {
                        targWallThickness = trgWallData.Wall.Thickness_R;
                        targWallSegIndex = 0;
                    }
                    else
                    {
                        targWallThickness = trgWallData.Wall.Thickness_L;
                        targWallSegIndex = 1;
                    }
                    break;
                case CurveEnd.Start:
                    targWallThickness = trgWallData.Wall.Thickness_R;
                    targWallSegIndex = 0;
                    break;
                case CurveEnd.End:
                    targWallThickness = trgWallData.Wall.Thickness_L;
                    targWallSegIndex = 1;
                    break;
                default:
                    RhinoApp.WriteLine("@-Curve End failed to collect on Target Curve: {0}", trgWallData.Wall.Index);
                    break;
            }

            // Exam vectors point away from the joint, so this is the opening angle between the two
            // walls in the base plane.
            double angleRaw = Vector3d.VectorAngle(srcWallData.ExamVector, trgWallData.ExamVector, basePl);

            // Angles within angleTol of 0 or 2π, where the walls nearly overlap, get no cut but
            // are still marked below.
            if (!((angleRaw < angleTol) || (angleRaw > 2.0 * Math.PI - angleTol)))
            {

                // The vector lies along the bisector of the offset corner and reaches to it, as
                // worked through in GetIntersectingVector.
                Vector3d shootingVector = GetIntersectingVector(srcWallData.ExamVector, basePl, angleRaw, currWallThickness, targWallThickness);

                Point3d sourcePoint = srcWallData.Wall.LocationCurve.PointAt(srcWallData.Param);
                Point3d endPoint = new Point3d(sourcePoint);
                // The ray is made 1.5 times longer than the corner vector so that it reaches past
                // the corner.
                endPoint.Transform(Transform.Translation(shootingVector * 1.5));

                Polyline rayLine = new Polyline(new Point3d[] { sourcePoint, endPoint });

                // A source with zero thickness on the chosen side has no edge to cut.
                if (currWallThickness != 0)
                {
                    if ((srcWallData.CurveEnd == CurveEnd.Start) || (srcWallData.CurveEnd == CurveEnd.End))
                    {
                        // A mid-wall target supplies both of its offset curves, the opposite side
                        // first and then the chosen side.
                        if (trgWallData.CurveEnd == CurveEnd.None)
                        {
                            int offsetTrgIndex = 0;
                            // Maps side 0 to 1 and side 1 to 0.
                            if (targWallSegIndex == 0) offsetTrgIndex = 1;
                            else if (targWallSegIndex == 1) offsetTrgIndex = 0;
                            srcWallData.Wall.MiterCutAtSegment(currWallSegIndex, srcWallData.CurveEnd, trgWallData.Wall.OffsetedCurves[offsetTrgIndex], trgWallData.Wall.OffsetedCurves[targWallSegIndex], modelTol);
                        }
                        else
                        {
                            // Dividing by 1.5 recovers the corner vector's length. The cut happens
                            // only when that distance is shorter than the other wall, so a short
                            // wall does not receive a ray longer than itself.
                            double segmentThreshold = rayLine.Length / 1.5;
                            double targetLength = trgWallData.Wall.LocationCurve.GetLength();

                            if (segmentThreshold < targetLength)
                            {
                                srcWallData.Wall.MiterCutAtOtherJoint(currWallSegIndex, srcWallData.CurveEnd, rayLine.ToPolylineCurve(), modelTol);
                            }
                        }
                    }
                }


                // This mirrors the source block with the roles reversed: the target is cut only at
                // its own ends.
                if (targWallThickness != 0)
                {
                    if ((trgWallData.CurveEnd == CurveEnd.Start) || (trgWallData.CurveEnd == CurveEnd.End))
                    {
                        if (srcWallData.CurveEnd == CurveEnd.None)
                        {
                            int offsetSrcIndex = 0;
                            if (currWallSegIndex == 0) offsetSrcIndex = 1;
                            else if (currWallSegIndex == 1) offsetSrcIndex = 0;
                            trgWallData.Wall.MiterCutAtSegment(targWallSegIndex, trgWallData.CurveEnd, srcWallData.Wall.OffsetedCurves[offsetSrcIndex], srcWallData.Wall.OffsetedCurves[currWallSegIndex], modelTol);
                        }
                        else
                        {
                            double segmentThreshold = rayLine.Length / 1.5;
                            double targetLength = srcWallData.Wall.LocationCurve.GetLength();

                            if (segmentThreshold < targetLength)
                            {
                                trgWallData.Wall.MiterCutAtOtherJoint(targWallSegIndex, trgWallData.CurveEnd, rayLine.ToPolylineCurve(), modelTol);
                            }
                        }
                    }
                }

            }


            // Flags are set whether or not a cut happened, so near-zero angles also count as
            // resolved.
            if (srcWallData.CurveEnd == CurveEnd.Start)
            {
                srcWallData.Wall.StartCapResolved[currWallSegIndex] = true;
            }
            else if (srcWallData.CurveEnd == CurveEnd.End)
            {
                srcWallData.Wall.EndCapResolved[currWallSegIndex] = true;
            }

            // For Target data
            if (trgWallData.CurveEnd == CurveEnd.Start)
            {
                trgWallData.Wall.StartCapResolved[targWallSegIndex] = true;
            }
            else if (trgWallData.CurveEnd == CurveEnd.End)
            {
                trgWallData.Wall.EndCapResolved[targWallSegIndex] = true;
            }

        }

        /// <summary>
        /// Joins the offset edges of two walls that meet at one point into a sharp corner, using a
        /// fillet of radius 0 that trims or extends both edges. wallData_1 uses offset side 1 at
        /// its start and 0 at its end; wallData_2 uses the opposite, so the two edges face each
        /// other. A wall entered mid-curve is never changed. The flags at the end are set unless
        /// the fillet fails or its result would lengthen an edge.
        /// </summary>
        public void TrimOrExtend(IntersectingWallData wallData_1, IntersectingWallData wallData_2, DocProperty docProperty)
        {
            Plane basePl = docProperty.BasePlane;
            double modelTol = docProperty.ModelAbsTolerance;
            double modelAngleTol = docProperty.ModelAngleToleranceRadians;
            double angleTol = docProperty.AcuteAngleRadians;


            Point3d point_1 = Point3d.Unset;
            Point3d point_2 = Point3d.Unset;

            int segIndex_1 = 0;
            int segIndex_2 = 0;

            Curve segment_1 = null;
            Curve segment_2 = null;

            double trimCurveParam_1 = double.NaN;
            double trimCurveParam_2 = double.NaN;

            double newCrvParam_1 = double.NaN;
            double newCrvParam_2 = double.NaN;

            // With the same wall on both sides nothing is trimmed, and the indexes stay 0 for the
            // flags below.
            if (wallData_1.Wall.Index != wallData_2.Wall.Index)
            {
                double angleRaw = Vector3d.VectorAngle(wallData_1.ExamVector, wallData_2.ExamVector, basePl);

                // Exclude acute angles and nearly straight joints
                if (!((angleRaw < angleTol) || (angleRaw > 2.0 * Math.PI - angleTol)))
                {
                    // Also skips nearly straight joints. For example, with angleTol 0.1 every
                    // angle between π - 0.1 and π + 0.1 passes through untouched, because straight
                    // continuations need no corner.
                    if (!((angleRaw < Math.PI + angleTol) && (angleRaw > Math.PI - angleTol)))
                    {
                        Curve[] filletedCrvs;
                        #region // Fillet the offset segments
                        // At a start, the joint end of side 1 is its PointAtStart. The T1 end is
                        // kept, so the far end of the edge stays fixed.
                        if (wallData_1.CurveEnd == CurveEnd.Start)
                        {
                            segIndex_1 = 1;
                            segment_1 = wallData_1.Wall.OffsetedCurves[segIndex_1];
                            point_1 = segment_1.PointAtStart;
                            trimCurveParam_1 = segment_1.Domain.T1;
                        }
                        else if (wallData_1.CurveEnd == CurveEnd.End)
                        {
                            segIndex_1 = 0;
                            segment_1 = wallData_1.Wall.OffsetedCurves[segIndex_1];
                            point_1 = segment_1.PointAtEnd;
                            trimCurveParam_1 = segment_1.Domain.T0;
                        }
                        else if (wallData_1.CurveEnd == CurveEnd.None)
                        {
                            // A mid-wall entry has no end point, so the pick point is the spot on
                            // the offset curve nearest the location point at Param. The parameter
                            // is then replaced by the domain end on the side the entry leaves
                            // toward.
                            if (wallData_1.Reverse == 1)
                            {
                                segIndex_1 = 1;
                                segment_1 = wallData_1.Wall.OffsetedCurves[segIndex_1];
                                segment_1.ClosestPoint(wallData_1.Wall.LocationCurve.PointAt(wallData_1.Param), out trimCurveParam_1);
                                point_1 = segment_1.PointAt(trimCurveParam_1);
                                trimCurveParam_1 = segment_1.Domain.T1;
                            }
                            else if (wallData_1.Reverse == -1)
                            {
                                segIndex_1 = 0;
                                segment_1 = wallData_1.Wall.OffsetedCurves[segIndex_1];
                                segment_1.ClosestPoint(wallData_1.Wall.LocationCurve.PointAt(wallData_1.Param), out trimCurveParam_1);
                                point_1 = segment_1.PointAt(trimCurveParam_1);
                                trimCurveParam_1 = segment_1.Domain.T0;
                            }
                        }

                        // Wall 2 takes the opposite sides to wall 1, side 0 at its start and side
                        // 1 at its end, so both chosen edges border the same wedge.
                        if (wallData_2.CurveEnd == CurveEnd.Start)
                        {
                            segIndex_2 = 0;
                            segment_2 = wallData_2.Wall.OffsetedCurves[segIndex_2];
                            point_2 = segment_2.PointAtStart;
                            trimCurveParam_2 = segment_2.Domain.T1;
                        }
                        else if (wallData_2.CurveEnd == CurveEnd.End)
                        {
                            segIndex_2 = 1;
                            segment_2 = wallData_2.Wall.OffsetedCurves[segIndex_2];
                            point_2 = segment_2.PointAtEnd;
                            trimCurveParam_2 = segment_2.Domain.T0;
                        }
                        else if (wallData_2.CurveEnd == CurveEnd.None)
                        {
                            if (wallData_2.Reverse == 1)
                            {
                                segIndex_2 = 0;
                                segment_2 = wallData_2.Wall.OffsetedCurves[segIndex_2];
                                segment_2.ClosestPoint(wallData_2.Wall.LocationCurve.PointAt(wallData_2.Param), out trimCurveParam_2);
                                point_2 = segment_2.PointAt(trimCurveParam_2);
                                trimCurveParam_2 = segment_2.Domain.T1;
                            }
                            else if (wallData_2.Reverse == -1)
                            {
                                segIndex_2 = 1;
                                segment_2 = wallData_2.Wall.OffsetedCurves[segIndex_2];
                                segment_2.ClosestPoint(wallData_2.Wall.LocationCurve.PointAt(wallData_2.Param), out trimCurveParam_2);
                                point_2 = segment_2.PointAt(trimCurveParam_2);
                                trimCurveParam_2 = segment_2.Domain.T0;
                            }
                        }
                        // A zero radius with join off and trim on yields the two edges cut or
                        // extended to their common corner, without an arc.
                        filletedCrvs = Curve.CreateFilletCurves(segment_1, point_1, segment_2, point_2, 0.0, false, true, false, modelTol, modelAngleTol);

                        #endregion

                        // Without exactly two result curves nothing changes and no flag is set, so
                        // the end stays open for a later pass.
                        if (filletedCrvs == null || filletedCrvs.Length != 2)
                        {
                            return;
                        }


                        // Both walls start here. The new parameters come from the far ends of the
                        // filleted curves.
                        if (wallData_1.CurveEnd == CurveEnd.Start && wallData_2.CurveEnd == CurveEnd.Start)
                        {
                            newCrvParam_1 = filletedCrvs[0].Domain.T1;
                            newCrvParam_2 = filletedCrvs[1].Domain.T1;


                            // A far end past the original domain end stops the whole joint,
                            // leaving both edges and flags unchanged.
                            if ((newCrvParam_1 > trimCurveParam_1) || (newCrvParam_2 > trimCurveParam_2))
                            {
                                // Because a curve is originated from the start(T0), guarentee it to be shorter, exit
                                return;
                            }

                            // When the far end is unchanged, the fillet result replaces the edge
                            // as is; otherwise the original edge is cut between the two
                            // parameters.
                            if (newCrvParam_1 != trimCurveParam_1)
                            {
                                wallData_1.Wall.OffsetedCurves[segIndex_1] = segment_1.Trim(newCrvParam_1, trimCurveParam_1);
                            }
                            else
                            {
                                wallData_1.Wall.OffsetedCurves[segIndex_1] = filletedCrvs[0];
                            }

                            if (newCrvParam_2 != trimCurveParam_2)
                            {
                                wallData_2.Wall.OffsetedCurves[segIndex_2] = segment_2.Trim(newCrvParam_2, trimCurveParam_2);
                            }
                            else
                            {
                                wallData_2.Wall.OffsetedCurves[segIndex_2] = filletedCrvs[1];
                            }
                        }
                        else if (wallData_1.CurveEnd == CurveEnd.Start && wallData_2.CurveEnd == CurveEnd.End)
                        {
                            // Wall 1 keeps T1 of its start edge, and wall 2 keeps T0 of its end
                            // edge. Each is checked against its own domain end.
                            newCrvParam_1 = filletedCrvs[0].Domain.T1;
                            newCrvParam_2 = filletedCrvs[1].Domain.T0;

                            if ((newCrvParam_1 > trimCurveParam_1) || (newCrvParam_2 < trimCurveParam_2))
                            {
                                // Because a curve_1 is originated from the start(T0), guarentee it to be shorter, if not exit
                                // Because a curve_2 is originated from the end(T1), guarentee it to be shorter, if not exit
                                return;
                            }

                            if (newCrvParam_1 != trimCurveParam_1)
                            {
                                wallData_1.Wall.OffsetedCurves[segIndex_1] = segment_1.Trim(newCrvParam_1, trimCurveParam_1);
                            }
                            else
                            {
                                wallData_1.Wall.OffsetedCurves[segIndex_1] = filletedCrvs[0];
                            }

                            if (newCrvParam_2 != trimCurveParam_2)
                            {
                                wallData_2.Wall.OffsetedCurves[segIndex_2] = segment_2.Trim(trimCurveParam_2, newCrvParam_2);
                            }
                            else
                            {
                                wallData_2.Wall.OffsetedCurves[segIndex_2] = filletedCrvs[1];
                            }
                        }
                        else if (wallData_1.CurveEnd == CurveEnd.End && wallData_2.CurveEnd == CurveEnd.Start)
                        {
                            // The mirror of the previous case, with wall 1 at its end and wall 2
                            // at its start.
                            newCrvParam_1 = filletedCrvs[0].Domain.T0;
                            newCrvParam_2 = filletedCrvs[1].Domain.T1;

                            if ((newCrvParam_1 < trimCurveParam_1) || (newCrvParam_2 > trimCurveParam_2))
                            {
                                // Because a curve_1 is originated from the end(T1), guarentee it to be shorter, if not exit
                                // Because a curve_2 is originated from the start(T0), guarentee it to be shorter, if not exit
                                return;
                            }

                            if (newCrvParam_1 != trimCurveParam_1)
                            {
                                wallData_1.Wall.OffsetedCurves[segIndex_1] = segment_1.Trim(trimCurveParam_1, newCrvParam_1);
                            }
                            else
                            {
                                wallData_1.Wall.OffsetedCurves[segIndex_1] = filletedCrvs[0];
                            }

                            if (newCrvParam_2 != trimCurveParam_2)
                            {
                                wallData_2.Wall.OffsetedCurves[segIndex_2] = segment_2.Trim(newCrvParam_2, trimCurveParam_2);
                            }
                            else
                            {
                                wallData_2.Wall.OffsetedCurves[segIndex_2] = filletedCrvs[1];
                            }
                        }
                        else if (wallData_1.CurveEnd == CurveEnd.End && wallData_2.CurveEnd == CurveEnd.End)
                        {
                            // Both walls end here, so both keep their T0 ends and both are cut
                            // between T0 and the new parameter.
                            newCrvParam_1 = filletedCrvs[0].Domain.T0;
                            newCrvParam_2 = filletedCrvs[1].Domain.T0;

                            if ((newCrvParam_1 < trimCurveParam_1) || (newCrvParam_2 < trimCurveParam_2))
                            {
                                // Because a curve is originated from the end(T1), guarentee it to be shorter, exit
                                return;
                            }

                            if (newCrvParam_1 != trimCurveParam_1)
                            {
                                wallData_1.Wall.OffsetedCurves[segIndex_1] = segment_1.Trim(trimCurveParam_1, newCrvParam_1);
                            }
                            else
                            {
                                wallData_1.Wall.OffsetedCurves[segIndex_1] = filletedCrvs[0];
                            }

                            if (newCrvParam_2 != trimCurveParam_2)
                            {
                                wallData_2.Wall.OffsetedCurves[segIndex_2] = segment_2.Trim(trimCurveParam_2, newCrvParam_2);
                            }
                            else
                            {
                                wallData_2.Wall.OffsetedCurves[segIndex_2] = filletedCrvs[1];
                            }
                        }
                        else if (wallData_1.CurveEnd == CurveEnd.Start && wallData_2.CurveEnd == CurveEnd.None)
                        {
                            // Wall 2 is entered mid-curve, so only wall 1's edge is changed.
                            newCrvParam_1 = filletedCrvs[0].Domain.T1;

                            if (newCrvParam_1 > trimCurveParam_1)
                            {
                                return;
                            }

                            if (newCrvParam_1 != trimCurveParam_1)
                            {
                                wallData_1.Wall.OffsetedCurves[segIndex_1] = segment_1.Trim(newCrvParam_1, trimCurveParam_1);
                            }
                            else
                            {
                                wallData_1.Wall.OffsetedCurves[segIndex_1] = filletedCrvs[0];
                            }

                        }
                        else if (wallData_1.CurveEnd == CurveEnd.End && wallData_2.CurveEnd == CurveEnd.None)
                        {
                            // The same for wall 1 at its end: only its edge is changed.
                            newCrvParam_1 = filletedCrvs[0].Domain.T0;

                            if (newCrvParam_1 < trimCurveParam_1)
                            {
                                return;
                            }

                            if (newCrvParam_1 != trimCurveParam_1)
                            {
                                wallData_1.Wall.OffsetedCurves[segIndex_1] = segment_1.Trim(trimCurveParam_1, newCrvParam_1);
                            }
                            else
                            {
                                wallData_1.Wall.OffsetedCurves[segIndex_1] = filletedCrvs[0];
                            }
                        }
                        else if (wallData_1.CurveEnd == CurveEnd.None && wallData_2.CurveEnd == CurveEnd.Start)
                        {
                            // Wall 1 is entered mid-curve, so only wall 2's edge is changed.
                            newCrvParam_2 = filletedCrvs[1].Domain.T1;

                            if (newCrvParam_2 > trimCurveParam_2)
                            {
                                return;
                            }


                            if (newCrvParam_2 != trimCurveParam_2)
                            {
                                wallData_2.Wall.OffsetedCurves[segIndex_2] = segment_2.Trim(newCrvParam_2, trimCurveParam_2);
                            }
                            else
                            {
                                wallData_2.Wall.OffsetedCurves[segIndex_2] = filletedCrvs[1];
                            }

                        }
                        else if (wallData_1.CurveEnd == CurveEnd.None && wallData_2.CurveEnd == CurveEnd.End)
                        {
                            // The last case: wall 2 at its end against a mid-curve wall 1. When
                            // both walls are mid-curve, no case matches and nothing changes.
                            newCrvParam_2 = filletedCrvs[1].Domain.T0;

                            if (newCrvParam_2 < trimCurveParam_2)
                            {
                                return;
                            }


                            if (newCrvParam_2 != trimCurveParam_2)
                            {
                                wallData_2.Wall.OffsetedCurves[segIndex_2] = segment_2.Trim(trimCurveParam_2, newCrvParam_2);
                            }
                            else
                            {
                                wallData_2.Wall.OffsetedCurves[segIndex_2] = filletedCrvs[1];
                            }
                        }
                    }
                }
            }

            // The side index is only assigned inside the trimming branch. On a skipped angle or a
            // single wall, index 0 is the flag set at a start or end.
            if (wallData_1.CurveEnd == CurveEnd.Start)
            {
                wallData_1.Wall.StartCapResolved[segIndex_1] = true;
            }
            else if (wallData_1.CurveEnd == CurveEnd.End)
            {
                wallData_1.Wall.EndCapResolved[segIndex_1] = true;
            }

            // For Target data
            if (wallData_2.CurveEnd == CurveEnd.Start)
            {
                wallData_2.Wall.StartCapResolved[segIndex_2] = true;
            }
            else if (wallData_2.CurveEnd == CurveEnd.End)
            {
                wallData_2.Wall.EndCapResolved[segIndex_2] = true;
            }

        }

        /// <summary>
        /// Returns a vector from the joint to the corner where the two offset lines cross. The
        /// corner is found in a 2D frame whose x axis is the source direction, with the source edge
        /// at y = sourceOffset and the target edge at angle `angle`, offset by targetOffset. That
        /// point is then rotated onto sourceVector about the base plane's Z axis.
        /// </summary>
        private Vector3d GetIntersectingVector(Vector3d sourceVector, Plane basePlane, double angle, double sourceOffset, double targetOffset)
        {
            double x = 0;
            double y = 0;
            int sIntersectingFlip = 1;

            // Comparisons are exact, so only angles exactly equal to 0, π/2, π, 3π/2 or 2π take
            // these branches; every other angle uses the general formula.
            if (angle == 0 || angle == Math.PI * 2)
            {
                x = 0;
                // At 0 or 2π the lines are parallel, so a unit vector at -90° is used, with the
                // sign applied after the acos below.
                y = -1;
                sIntersectingFlip = -1;
            }
            else if (angle == Math.PI)
            {
                // At π the walls are collinear, and a unit vector at +90° is used.
                x = 0;
                y = 1;
            }
            else if (angle == Math.PI * 0.5)
            {
                // At a right angle the corner is simply (targetOffset, sourceOffset), because the
                // tangent in the general formula is undefined here.
                x = targetOffset;
                y = sourceOffset;
            }
            else if (angle == Math.PI * 1.5)
            {
                // At 3π/2 the target edge lies on the other side of the source direction, so x
                // becomes negative.
                x = -targetOffset;
                y = sourceOffset;
            }
            else
            {
                // This solves sin(a)·x − cos(a)·y = t with y = s. For example, s = t = 0.1 and a =
                // π/3 give x = (0.1 + 0.2) / 1.732 ≈ 0.173, so the point is (0.173, 0.1) with
                // length 0.2.
                x = (sourceOffset + (targetOffset / Math.Cos(angle))) / Math.Tan(angle);
                y = sourceOffset;
            }

            // System.Numerics vectors hold floats, so the corner is computed in single precision
            // from here on.
            var interPoint = new Vector2((float)x, (float)y);
            var baseX = new Vector2(1, 0);


            // Acos returns a value from 0 to π, so the rotation is unsigned except where the flip
            // is set. For the worked point (0.173, 0.1) this gives acos(0.866) = π/6, half of π/3,
            // which is the miter bisector.
            var theta = Math.Acos(Vector2.Dot(baseX, interPoint) / (baseX.Length() * interPoint.Length())) * sIntersectingFlip;

            var rotVec = new Vector3d(sourceVector);
            // Rotating about the base plane normal keeps the vector in the plane when sourceVector
            // lies in it.
            rotVec.Rotate(theta, basePlane.ZAxis);
            rotVec.Unitize();
            // The unit direction is scaled to the corner distance, 0.2 in the example above.
            rotVec *= interPoint.Length();

            return rotVec;
        }

    }
}
