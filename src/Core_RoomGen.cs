/*
 * Builds floor-plan rooms from wall curves, lets the user pick, drag and relabel them in the Rhino
 * viewport, and returns them as a Grasshopper tree grouped by attribute name. Initialize must run
 * first, because it creates the document handle, the wall builder, _docProperty and the mouse and
 * display helpers that the later calls use. Component_Solve either rebuilds walls and rooms or
 * patches them through RemoveWalls and AddWalls, depending on SolutionFlag. Room edits are saved
 * as point objects on a hidden, locked layer. CreateDataPoints writes these points and
 * UpdateAttributesFromDataLayer reads them back after each rebuild. Rooms, Walls, PickedRoomIds
 * and RoomAttributeDict are the state shared between the mouse handlers and the solve.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Drawing;
using Grasshopper;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.UI;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Input.Custom;
using Rhino.Collections;
using Rhino.DocObjects;
using Rhino.Display;
using System.Linq;
using System.Windows.Interop;
using Point = System.Drawing.Point;

namespace SpacePlanner
{
    public class Core_RoomGen:IDisposable
    {
        #region __fileds
        /// <summary>
        /// This is the attribute GetRoomsFromWalls gives to every room it creates. It is static, so
        /// one object is shared by every instance, and a colour set on it through the edit dialog
        /// reaches all of them.
        /// </summary>
        static RoomAttribute DefaultRoomAttribute = new RoomAttribute("Unassigned", Color.Aquamarine);
        public DocProperty _docProperty;
        /// <summary>
        /// Rooms and Walls are fields rather than properties, which lets Component_Solve pass them
        /// by ref to RemoveWalls and AddWalls. Those methods also change the lists in place.
        /// </summary>
        public List<GH_Room > Rooms;
        public List<GH_Wall> Walls;
        /// <summary>
        /// This flag picks the branch in Component_Solve. Each branch except NewSolution and the
        /// default sets it back to NewSolution, so any other value lasts a single solve.
        /// </summary>
        public SolutionAccessFlag SolutionFlag { get; set; }
        
        #endregion
        #region __properties
        //input
        public RhinoDoc Doc { get; private set; }
        
        //for RoomNameEditor
        private System.Drawing.Point _mouseUI_LeftDownPoint { get; set; }
        /// <summary>
        /// Holds the last client point applied during a label drag. Point.Empty means no drag step
        /// has happened yet, and DragRoomLabel then starts from the left-down point.
        /// </summary>
        private System.Drawing.Point _mouseUI_previousPt { get; set; }
        /// <summary>
        /// The dialog and its view model are kept as members so that Dispose can close a dialog
        /// that is still open.
        /// </summary>
        private RoomGen_RoomNameView _view { get; set; }
        private RoomGen_RoomNameViewModel _roomViewModel {  get; set; }

        //components
        public MouseUI_RoomGen MouseUI { get; private set; }
        public Conduit_RoomGen Conduit { get; private set; }
        public Comp_RoomGen Component { get; private set; }

        #endregion
        #region __properties_calculated

        //components
        public Core_CreateWall WallCore { get; private set; }

        //attributes
        public Dictionary<string, RoomAttribute> RoomAttributeDict { get; private set; }

        //things to keep after every solve
        public List<Guid> PickedRoomIds { get; private set; }

        #endregion

        #region __methods__
        /// <summary>
        /// Only stores the component. Initialize must be called before solving, mouse handling or
        /// Dispose, because those use objects that Initialize creates.
        /// </summary>
        public Core_RoomGen(Comp_RoomGen component) 
        { 
            Component = component; 
        }

        #region ___initialize


        /// <summary>
        /// Takes the active Rhino document and creates the wall builder, the document settings, the
        /// mouse handler and the display conduit, all of which are handed this instance. Both
        /// helpers start disabled and with no pick or drag state.
        /// </summary>
        public void Initialize()
        {
            //get rhino doc
            Doc = RhinoDoc.ActiveDoc;
          
            //initialize components
            WallCore = new Core_CreateWall(Doc);

            //initialize core
            _docProperty = new DocProperty(Doc);
            // Starting on NewSolution means the first Component_Solve does a full rebuild.
            SolutionFlag = SolutionAccessFlag.NewSolution;

            //initialize components
            MouseUI = new MouseUI_RoomGen(this);
            Conduit = new Conduit_RoomGen(this);

            //make every effort to disable sticky stuff in Initialize
            MouseUI.Enabled = false;
            Conduit.Enabled = false;

            MouseUI.IsDragging=false;
            MouseUI.IsRoomPicked=false;

            // Clears the drag anchor and starts with an empty pick list, so the first solve and
            // the first hover have a list to fill.
            _mouseUI_previousPt = Point.Empty;
            PickedRoomIds=new List<Guid>();
        }

        #endregion
        #region ___Dispose

        /// <summary>
        /// Disables the mouse and display helpers and clears the pick and drag state, so nothing
        /// stays active after the component is gone. It then closes any open name dialog and
        /// disposes the document handle.
        /// </summary>
        public void Dispose()
        {
            //always make sure _mouseUI and _conduit are disabled
            MouseUI.Enabled = false;
            Conduit.Enabled = false;

            //clear out solution data
            if (PickedRoomIds!=null)PickedRoomIds.Clear();

            //in case mouseUI is aborted in the middle or the component is dead
            MouseUI.IsDragging = false;
            MouseUI.IsRoomPicked = false;

            _mouseUI_previousPt = Point.Empty;

            //close RoomNameEditor
            if (_view != null)
            {
                _view.Close();
            }

            //dispose of rhinodoc
            Doc.Dispose();

            // Need to revert back to the NULL instance so that
            // Ctrl + Z works to clear the component's baked geometry after deletion.
            Component.ClearData();

        }

        #endregion
        #region --MouseUI methods--
        /// <summary>
        /// Records the press position, which window selection later uses as its first corner and a
        /// drag uses as its first anchor. It then point-picks at the press and returns whether any
        /// room label was hit.
        /// </summary>
        public bool MouseUI_IsRoomPickedWhenMouseDown(MouseCallbackEventArgs e)
        {
            _mouseUI_LeftDownPoint = e.ViewportPoint;

            if (PointPicking(Rooms, PickedRoomIds, e))
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Hovering runs the same point pick as a press, so PickedRoomIds is rewritten on every
        /// hover to hold at most the one label under the cursor.
        /// </summary>
        public void MouseUI_MouseHoverOver(MouseCallbackEventArgs e) 
        {
            PointPicking(Rooms, PickedRoomIds, e);

            Doc.Views.Redraw();
        }

        /// <summary>
        /// Moves the labels of all picked rooms by the cursor's movement since the last step and
        /// stores the new anchor. It always returns true.
        /// </summary>
        public bool MouseUI_DragPickedRoomLabel(MouseCallbackEventArgs e)
        {
            _mouseUI_previousPt = DragRoomLabel(Rooms, PickedRoomIds, e, _mouseUI_previousPt);
            Doc.Views.Redraw();
            return true;
        }

        /// <summary>
        /// The window runs from the stored left-down point to the current cursor. WindowPicking
        /// decides window or crossing mode from the direction of the drag.
        /// </summary>
        public void MouseUI_WindowSelection(MouseCallbackEventArgs e)
        {

            WindowPicking(Rooms, PickedRoomIds, e, _mouseUI_LeftDownPoint, e.ViewportPoint);
            
            Doc.Views.Redraw();    
        }

        /// <summary>
        /// Opens the modal name dialog only for a click without a drag when at least one room is
        /// picked. It fills the dialog with the attributes currently in use and the values the
        /// picked rooms share. After OK it applies the chosen name, colour and label visibility to
        /// the picked rooms. The redraw, the preview refresh and the drag-anchor reset run whether
        /// or not the dialog opened.
        /// </summary>
        public void MouseUI_EditRoomAttributes(bool isnotDragged)
        {
            
            if (isnotDragged && PickedRoomIds.Count != 0)
            {
                _view = new RoomGen_RoomNameView();
                _roomViewModel = new RoomGen_RoomNameViewModel();

                //add exisiting multiple room attributes
              
                foreach (var roomAttributeKVP in RoomAttributeDict)
                {
                    // Only attributes with at least one subscriber are listed, so attributes no
                    // longer held by any room are left out of the dialog.
                    if (roomAttributeKVP.Value.SubscriberIdList.Count > 0)
                    {
                        _roomViewModel.RoomAttributeList.Add(roomAttributeKVP.Value);
                    }
                }
               

                //set data context
                RoomAttribute sharedRoomAttribute;
               

                bool? sharedVis;

                // The first picked room sets the starting values. The loop below turns each shared
                // value to null once any picked room differs from it.
                sharedRoomAttribute = Rooms.First(x => x.RM_Id == PickedRoomIds[0]).RM_Attribute ;
                sharedVis = Rooms.First(x => x.RM_Id == PickedRoomIds[0]).IsLabelVisible;

                // For example, two picked rooms that both hold attribute X but have visibility
                // true and false leave sharedRoomAttribute as X and sharedVis as null.
                foreach (var roomid in PickedRoomIds)
                {
                    GH_Room r = Rooms.First(x => x.RM_Id == roomid);

                    bool? vis = r.IsLabelVisible;

                    if (sharedVis != vis)
                    {
                        sharedVis = null;
                    }

                    
                    if (sharedRoomAttribute!=null && sharedRoomAttribute != r.RM_Attribute)
                    {
                        sharedRoomAttribute = null;
                    }
                    
                    // Once both values are mixed nothing can change them back, so the remaining
                    // rooms are skipped.
                    if (!sharedVis.HasValue && sharedRoomAttribute == null)
                    {
                        break;
                    }
                }

                // A null value tells the dialog that the picked rooms disagree. The previous
                // visibility is stored so the view model can detect a change.
                _roomViewModel.SelectedRoomAttribute = sharedRoomAttribute;
                _roomViewModel.IsLabelVisible= sharedVis;
                _roomViewModel.IsLabelVisible_prev = sharedVis;

                _view.DataContext = _roomViewModel;
                

                // ShowDialog blocks until the dialog closes, so every line below sees the user's
                // final choice.
                _view.ShowDialog();


                if (_roomViewModel.IsOkayClicked)
                {
                    // A non-empty new name sets the colour of an existing attribute that has that
                    // name, and that also recolours rooms that were not picked.
                    if (!string.IsNullOrEmpty(_roomViewModel.NewAttributeName))
                    {
                        RoomAttribute ra;

                        // Names are keys into RoomAttributeDict. An existing name reuses the same
                        // attribute object and only overwrites its colour, so one attribute never
                        // appears twice under one name.
                        if (RoomAttributeDict.ContainsKey(_roomViewModel.NewAttributeName))
                        {
                            RoomAttributeDict[_roomViewModel.NewAttributeName].AttributeColor = _roomViewModel.NewAttributeColor;
                            ra = RoomAttributeDict[_roomViewModel.NewAttributeName];
                        }
                        else
                        {
                            ra = new RoomAttribute(_roomViewModel.NewAttributeName, _roomViewModel.NewAttributeColor);
                            RoomAttributeDict.Add(_roomViewModel.NewAttributeName, ra);
                        }

                        // A picked room is reassigned only if it does not already hold the chosen
                        // attribute.
                        foreach (var item in PickedRoomIds)
                        {
                            GH_Room currentRoom = Rooms.First(x => x.RM_Id == item);

                            if (currentRoom.RM_Attribute != ra)
                            {
                                currentRoom.SetRoomAttribute(ra);
                            }
                        }
                    }

                    // Visibility is written only when it changed. If the dialog leaves it null,
                    // which means mixed, each room keeps its own value.
                    if (_roomViewModel.IsLabelVisChanged)
                    {
                        foreach (var item in PickedRoomIds)
                        {
                            GH_Room currentRoom = Rooms.First(x => x.RM_Id == item);

                            // The HasValue check keeps a null result from overwriting the rooms'
                            // individual settings.
                            if (_roomViewModel.IsLabelVisible.HasValue)
                            {
                                currentRoom.IsLabelVisible = _roomViewModel.IsLabelVisible.Value;
                            }
                        }
                    }                            
                }

            }
            // The preview is expired with true, which asks the component to redraw from its
            // current data. The drag anchor is cleared so the next drag starts from a new press.
            Doc.Views.Redraw();
            Component.OnPreviewExpired(true);
            _mouseUI_previousPt = Point.Empty;
        }

        /// <summary>
        /// Enabling the mouse handler starts with an empty pick list, so picks from an earlier
        /// session do not carry over.
        /// </summary>
        public void MouseUI_EnableMouseUI()
        {
            MouseUI.Enabled = true;
            // clear old points
            if (PickedRoomIds != null) PickedRoomIds.Clear();             
        }

        /// <summary>
        /// Turning the mouse handler off also clears the drag and pick flags and the drag anchor,
        /// so a drag stopped halfway does not continue when the handler is enabled again.
        /// </summary>
        public void MouseUI_DisableMouseUI()
        {
            MouseUI.Enabled = false;
            MouseUI.IsDragging = false;
            MouseUI.IsRoomPicked = false;
            _mouseUI_previousPt = Point.Empty;
        }
        #endregion
        #region --Conduit methods--
        public void Conduit_EnableConduit()
        {
            Conduit.Enabled = true;
        }

        public void Conduit_DisableConduit()
        {
            Conduit.Enabled = false;
        }
        #endregion
        #region --Component Methods--
        /// <summary>
        /// Returns rooms grouped by attribute name, whichever branch runs. The base plane is set on
        /// _docProperty before the switch, so every branch works on the current plane. Which branch
        /// runs, and whether walls and rooms are rebuilt, patched or reused, depends on
        /// SolutionFlag.
        /// </summary>
        public GH_Structure<GH_Room> Component_Solve(GH_Structure<GH_Layer> layerTree, GH_Structure<GH_Number> curveThickness, GH_Structure<GH_Number> wallOffset, Plane basePlane, double labelHeight)
        {
            //update DocProperty according to the given basePlane
            _docProperty.SetNewBasePlane(basePlane);

            List<GH_Room> currentRooms;
            RTree tree;
            int index;

            // The default branch returns an empty tree and leaves SolutionFlag as it is.
            switch (SolutionFlag)
            {
                // This is the full rebuild. It builds walls from the layer tree, computes their
                // joints before their bounds, and derives rooms from the bounds. It then carries
                // attributes over from the previous rooms, applies the saved data points, and
                // rewrites the data points.
                case SolutionAccessFlag.NewSolution:
                    {
                        // A new dictionary plus ResetData means no attribute or pick from the
                        // previous solve survives. GetRoomsFromWalls then adds the default
                        // attribute.
                        RoomAttributeDict = new Dictionary<string, RoomAttribute>();
                        ResetData();

                        //create walls
                        Walls = WallCore.CreateWallsFromLayers(layerTree, curveThickness, wallOffset, _docProperty);
                        // Joints are computed over the full wall list before any bound is built.
                        // UpdateWalls uses the same order.
                        WallCore.ComputeWallJoints(Walls, _docProperty);

                        foreach (var item in Walls)
                        {
                            item.ComputeWallBound();
                        }

                        currentRooms = GetRoomsFromWalls(Walls, RoomAttributeDict, DefaultRoomAttribute, labelHeight, _docProperty);

                        // The previous rooms are indexed by their bounding boxes. Each new room
                        // whose origin lies inside an old room takes that room's attribute. Rooms
                        // keep their names through a rebuild even when the region changes
                        // slightly.
                        tree = new RTree();
                        index = 0;
                        if (Rooms != null)
                        {
                            foreach (var r in Rooms)
                            {
                                tree.Insert(r.Boundingbox, index);
                                index++;
                            }
                            foreach (var room in currentRooms)
                            {
                                // The 0.01 sphere only narrows the search to old rooms whose boxes
                                // are near the new origin. The Contains test makes the final
                                // decision.
                                tree.Search(new Sphere(room.RM_RoomOrigin, 0.01), (object sender, RTreeEventArgs e) =>
                                {
                                    if (Rooms[e.Id].Contains(room.RM_RoomOrigin))
                                    {
                                        room.SetRoomAttribute(Rooms[e.Id].RM_Attribute);
                                    }

                                });
                            }
                        }

                        // Rooms is replaced only after the carry-over, because the lookup above
                        // reads the old list by index.
                        Rooms = currentRooms;

                        // Saved data points are applied after the carry-over, so a saved name or
                        // colour wins over the carried one. The data points are then rewritten
                        // from the final state.
                        UpdateAttributesFromDataLayer(Rooms, RoomAttributeDict, _docProperty);

                        CreateDataPoints(Rooms);

                        return GetRoomTreeFromList(Rooms);

                    }
                // This matches the full rebuild but does not carry attributes from the previous
                // rooms and does not rewrite data points. Names come only from the data layer as
                // it now stands.
                case SolutionAccessFlag.UndoRedo:
                    {
                        SolutionFlag = SolutionAccessFlag.NewSolution;

                        RoomAttributeDict = new Dictionary<string, RoomAttribute>();
                        ResetData();

                        //create walls
                        Walls = WallCore.CreateWallsFromLayers(layerTree, curveThickness, wallOffset, _docProperty);
                        WallCore.ComputeWallJoints(Walls, _docProperty);

                        foreach (var item in Walls)
                        {
                            item.ComputeWallBound();
                        }

                        Rooms = GetRoomsFromWalls(Walls, RoomAttributeDict, DefaultRoomAttribute, labelHeight, _docProperty);

                        UpdateAttributesFromDataLayer(Rooms, RoomAttributeDict, _docProperty);

                        return GetRoomTreeFromList(Rooms);
                    }

                // Reuses the current rooms unchanged and only saves their edited state to the data
                // layer, so mouse edits survive the next rebuild.
                case SolutionAccessFlag.MouseUIComplete:
                    {
                        SolutionFlag = SolutionAccessFlag.NewSolution;

                        CreateDataPoints(Rooms);
                        return GetRoomTreeFromList(Rooms);
                    }
                // Only label height and placement change, and no geometry is rebuilt.
                case SolutionAccessFlag.LabelChanged: 
                    {
                        SolutionFlag = SolutionAccessFlag.NewSolution;

                        SetNewLabelHeights(Rooms, basePlane, labelHeight);
                        return GetRoomTreeFromList(Rooms);
                    }

                // This is the incremental update. It removes walls built on deleted curves, builds
                // walls for added curves, and regenerates only the rooms those walls affect.
                case SolutionAccessFlag.ObjectAddOrRemove:
                    {   
                       
                        SolutionFlag = SolutionAccessFlag.NewSolution;

                        List<GH_Wall> wallsToRemove = new List<GH_Wall>();
                        List<GH_Wall> wallsToAdd = new List<GH_Wall>();

                        //Identify any wall that uses removed curve object
                        foreach (var obj in Component.RemovedCurveObjs)
                        {
                            // A removed curve can back several walls, so every wall whose
                            // location-curve id matches is collected.
                            wallsToRemove.AddRange(Walls.Where(x => x.LocCrvId == obj.Id));
                        }

                        //remove walls and impacted rooms from the existing set
                        RemoveWalls(ref Rooms, ref Walls, wallsToRemove, RoomAttributeDict, DefaultRoomAttribute, labelHeight, _docProperty);


                        //create walls from added curve id
                        foreach (var obj in Component.AddedCurveObjs)
                        {
                            double thick;
                            double offset;

                            //LayerIndex will be the GroupIndex in the GH data structure
                            if (WallCore.GetWallData(obj.Attributes.LayerIndex, layerTree, curveThickness, wallOffset, out thick, out offset))
                            {
                                // Walls are built only for added curves whose layer index leads to
                                // thickness and offset values through GetWallData. Curves on other
                                // layers add no wall.
                                wallsToAdd.AddRange(WallCore.CreateWallFromCrvObj(200, obj, thick, offset, _docProperty));
                            }                           
                        }

                        //update the existing set with walls and rooms
                        AddWalls(ref Rooms, ref Walls, wallsToAdd, RoomAttributeDict, DefaultRoomAttribute, labelHeight, _docProperty);

                        //update newly created rooms with attribute from data layer
                        UpdateAttributesFromDataLayer(Rooms, RoomAttributeDict, _docProperty);

                        //update the data points of the rooms
                        CreateDataPoints(Rooms);                                                

                        return GetRoomTreeFromList(Rooms);
                    }


                default:
                    {
                        return new GH_Structure<GH_Room>();
                    }
            }

            
        }

       
        #endregion
       
        #region --core Methods--

        /// <summary>
        /// Collects the non-null wall bounds and joins them with a boolean union at model
        /// tolerance. The result is the combined outline the walls cover.
        /// </summary>
        public Curve[] GetCombinedWallRegions(List<GH_Wall> walls)
        {
            List<Curve> joinInputs = new List<Curve>();

            foreach (var wall in walls)
            {
                if (wall.WallBound != null) { joinInputs.Add(wall.WallBound); }
            }

            return Curve.CreateBooleanUnion(joinInputs, _docProperty.ModelAbsTolerance);
        }

        /// <summary>
        /// Gives every label the dimension style for textHeight and a copy of basePlane moved to
        /// that room's label origin. The bounding box is refreshed afterwards so picking matches
        /// the new size. It always returns true.
        /// </summary>
        public bool SetNewLabelHeights(List<GH_Room> roomTree, Plane basePlane, double textHeight )
        {
            DimensionStyle newDimStyle = _docProperty.GetDimStyle(textHeight);

            foreach (var room in roomTree)
            {
                room.RM_Label.Value.ParentDimensionStyle = newDimStyle;
                // The plane is copied for each room, so setting the origin does not change
                // basePlane or another room's label.
                Plane newPlane = new Plane(basePlane);
                newPlane.Origin = room.RM_LabelOrigin;
                room.RM_Label.Value.Plane = newPlane;
                room.RM_Label.UpdateBoundingBox();
            }
            
            return true;
        }
        #endregion
        #endregion
        #region __helpers__
        /// <summary>
        /// Clears the shared pick list and attribute dictionary in place, so objects holding those
        /// same lists see them emptied.
        /// </summary>
        private void ResetData()
        {
            if (PickedRoomIds != null)
                PickedRoomIds.Clear();

            if (RoomAttributeDict != null)
                RoomAttributeDict.Clear();

        }

        /// <summary>
        /// Groups rooms into branches by attribute name, numbered in the order each name first
        /// appears. For example, rooms named Unassigned, Kitchen and Unassigned go to paths {0},
        /// {1} and {0}. A null list gives an empty tree.
        /// </summary>
        private GH_Structure<GH_Room> GetRoomTreeFromList(List<GH_Room> roomList)
        {
            Dictionary<string, GH_Path> roomAttributeToGHPathDict = new Dictionary<string, GH_Path>();
            GH_Structure<GH_Room> roomTree = new GH_Structure<GH_Room>();

            if (roomList == null) { return roomTree; }

            // The index starts at -1, so the first new name is incremented to branch 0.
            int groupIndex = -1;

            foreach (var room in roomList)
            {
                //update roomAttributeDic
                if (!roomAttributeToGHPathDict.ContainsKey(room.RM_Attribute.AttributeName))
                {
                    groupIndex++;
                    roomAttributeToGHPathDict.Add(room.RM_Attribute.AttributeName, new GH_Path(groupIndex));
                }

                // add to tree
                roomTree.Append(room, roomAttributeToGHPathDict[room.RM_Attribute.AttributeName]);
            }

            return roomTree;
        }
       
        /// <summary>
        /// Builds a point-pick context in the active view from the pick transform at the cursor.
        /// The caller disposes it.
        /// </summary>
        private PickContext PointPickingContext(MouseCallbackEventArgs e)
        {
            var pc = new PickContext();
            pc.View = e.View.ActiveViewport.ParentView;
            pc.PickStyle = PickStyle.PointPick;
            var xform = e.View.ActiveViewport.GetPickTransform(e.ViewportPoint);
            pc.SetPickTransform(xform);
            return pc;
        }

        /// <summary>
        /// Builds a window-pick context whose frustum covers the given client rectangle. The caller
        /// disposes it.
        /// </summary>
        private PickContext WindowPickingContext(MouseCallbackEventArgs e, Rectangle window)
        {
            var pc = new PickContext();
            pc.View = e.View.ActiveViewport.ParentView;
            pc.PickStyle = PickStyle.WindowPick;
            var xform = e.View.ActiveViewport.GetPickTransform(window);
            pc.SetPickTransform(xform);
            return pc;
        }

        /// <summary>
        /// Clears the pick list and adds at most one room: the first in list order whose label box
        /// meets the pick frustum. It returns whether a room was picked. A null list returns false
        /// and leaves the old picks in place.
        /// </summary>
        private bool PointPicking(List<GH_Room> roomList, List<Guid> pickedRoomIdList, MouseCallbackEventArgs e)
        {
            if (pickedRoomIdList == null) { return false; }

            if (roomList == null) { return false; }

            pickedRoomIdList.Clear();

            var context = PointPickingContext(e);

            // When labels overlap, the room earlier in roomList wins, because the loop stops at
            // the first hit.
            foreach (var room in roomList)
            {
                bool isPicked;
                if (context.PickFrustumTest(room.RM_Label.Boundingbox, out isPicked))
                {
                    pickedRoomIdList.Add(room.RM_Id);
                    break;
                }

            }
            context.Dispose();

            if (pickedRoomIdList.Count != 0) return true;

            return false;
        }

        /// <summary>
        /// Makes a rectangle from the two corners, for example (100,50) and (40,80) give top-left
        /// (40,50) and size 60 by 30. It then picks every room whose label box passes the mode's
        /// test. It returns whether any room was picked.
        /// </summary>
        private bool WindowPicking(List<GH_Room> roomList, List<Guid> pickedRoomIdList, MouseCallbackEventArgs e, Point firstPt, Point secondPt)
        {
            if (pickedRoomIdList == null) { return false; }

            if (roomList == null) { return false; }

            // create window
            Point topLeft = new Point(Math.Min(firstPt.X, secondPt.X), Math.Min(firstPt.Y, secondPt.Y));

            Size size = new Size(Math.Abs(secondPt.X - firstPt.X), Math.Abs(secondPt.Y - firstPt.Y));

            Rectangle window = new Rectangle(topLeft, size);

            // A zero-width or zero-height window returns before the pick list is cleared, so a
            // click without a drag leaves the current picks as they were.
            if (window.Width == 0 || window.Height == 0) { return false; }

           
            //clear picked point id list
            pickedRoomIdList.Clear();

            // Dragging left to right is window mode and needs the label box fully inside. Dragging
            // right to left is crossing mode and accepts any overlap. Equal X values never reach
            // here, because the width would be zero.
            bool windowMode = false; //false for window, true for crossing
            if (firstPt.X < secondPt.X)
            {
                windowMode = false;
            }
            else
            {
                windowMode = true;
            }
            var context = WindowPickingContext(e, window);

            foreach (var room in roomList)
            {
                bool isPicked;
                if (context.PickFrustumTest(room.RM_Label.Boundingbox, out isPicked))
                {
                    // PickFrustumTest returns true when the box meets the frustum, and its out
                    // value reports whether the box is fully inside.
                    if (windowMode || isPicked) // crossing (including partial overlap) or full inclusion in window is valid
                    {
                        pickedRoomIdList.Add(room.RM_Id);
                    }
                }
            }
            context.Dispose();

            if (pickedRoomIdList.Count != 0) return true;

            return false;
        }
        /// <summary>
        /// Turns the cursor movement since previousPt into a world vector and moves each picked
        /// label by it. It returns the current cursor point, which the caller stores as the next
        /// previousPt. Each step moves only by the increment, so the moves add up to the total
        /// drag.
        /// </summary>
        private Point DragRoomLabel(List<GH_Room> roomList, List<Guid> pickedRoomIdList, MouseCallbackEventArgs e, Point previousPt)
        {
            // On the first step of a drag there is no previous point yet, so movement is measured
            // from where the button was pressed.
            if (previousPt == Point.Empty)
            {
                previousPt = _mouseUI_LeftDownPoint;
            }

            // ClientToWorld gives the line through a client point. Using the From point of both
            // lines gives vectors on the same near plane.
            Line previousTocursorDisplay = e.View.MainViewport.ClientToWorld(previousPt);

            Line previousTocursorCplane = e.View.MainViewport.ClientToWorld(e.ViewportPoint);

            Vector3d translation = previousTocursorCplane.From - previousTocursorDisplay.From;

            foreach (var id in pickedRoomIdList)
            {
                roomList.First(x => x.RM_Id == id).DragLabel(translation);
            }
            return e.ViewportPoint;
        }

        #endregion

        #region rooms from walls
        /// <summary>
        /// Splits the plane into regions using the wall bounds, or for zero-thickness walls their
        /// first offset curve. It drops regions that lie inside a wall body and builds a room with
        /// the default attribute from each remaining region. Only rooms that report IsValid are
        /// returned. A null wall list gives an empty list.
        /// </summary>
        public List<GH_Room> GetRoomsFromWalls(List<GH_Wall> walls, Dictionary<string, RoomAttribute> roomAttributes, RoomAttribute attribute, double labelHeight, DocProperty docProperty)
        {
            Plane basePl = docProperty.BasePlane;
            double modelTol = docProperty.ModelAbsTolerance;
            double angleTol = docProperty.ModelAngleToleranceRadians;

            List<GH_Room> rooms = new List<GH_Room>();

            if (walls == null) { return rooms; }
            
            // The dictionary is cleared here on every call, including calls from RemoveWalls and
            // AddWalls. Afterwards it holds only the default attribute until
            // UpdateAttributesFromDataLayer adds the saved ones back.
            if (roomAttributes != null) { roomAttributes.Clear(); }

            RTree wallTree = new RTree();

            int idx = 0;

            List<Curve> wallBoundList = new List<Curve>();

            // idx counts every wall, so position i in wallBoundList and i in the RTree both refer
            // to walls[i]. The segment indices from the boolean regions map back to walls through
            // that same position.
            foreach (var wall in walls)
            {
                if (!wall.ZeroThickness)
                {
                    wallBoundList.Add(wall.WallBound);
                    if (wall.WallBound != null) wallTree.Insert(wall.WallBound.GetBoundingBox(false), idx);
                }
                else
                {
                    // Zero-thickness walls are not put in the tree, so their regions are never
                    // tested as wall interiors.
                    wallBoundList.Add(wall.OffsetedCurves[0]);
                }

                idx++;
            }
            CurveBooleanRegions regions = Curve.CreateBooleanRegions(wallBoundList, basePl , false, modelTol );
                       
            Interval curveDomain;
            bool rev;

            for (int i=0; i<regions.RegionCount; i++)
            {
                Curve[] regionCrvs = regions.RegionCurves(i);

                //check if region is inside any wall
                Point3d rmOrigin = FindInnerPoint.FromRegionCurves(regionCrvs,  basePl, docProperty)  ;

                // A region whose inner point lies inside a thick wall's bound is the wall's own
                // body, not a room, so it is skipped.
                bool breakLoop = false;
                wallTree.Search(new Sphere(rmOrigin,1), (object sender, RTreeEventArgs e) =>
                {
                    if (wallBoundList[e.Id] != null)
                    {
                        if (wallBoundList[e.Id].Contains(rmOrigin, basePl, modelTol) == PointContainment.Inside)
                        {
                            breakLoop = true; 
                        }
                    }                 
                    return;
                });

                if (breakLoop)
                {
                    continue;
                }

                // Every boundary segment records the wall it came from. A wall that gives several
                // segments is listed once for each.
                List<GH_Wall> bdWalls = new List<GH_Wall>();
                for (int a = 0; a < regions.BoundaryCount(i); a++)
                {
                    for(int b = 0;b<regions.SegmentCount(i,a);b++)
                    {
                        int curveIndex = regions.SegmentDetails(i, a, b, out curveDomain, out rev);
                        bdWalls.Add(walls[curveIndex]);
                    }
                }

                // The default attribute is registered once, when the first region produces a room,
                // so an empty plan leaves the dictionary empty.
                if(!roomAttributes.ContainsKey(attribute.AttributeName))
                {
                    roomAttributes.Add(attribute.AttributeName, attribute);
                }

                GH_Room room = new GH_Room(bdWalls, regionCrvs, attribute,  labelHeight, docProperty);
                
                if (room.IsValid)
                {
                    rooms.Add(room);
                }
            }

            regions.Dispose();
            wallTree.Dispose();

            return rooms;
        }

        #endregion

        #region update room attribute from existing DataLayer

        /// <summary>
        /// Reads the hidden data points and applies the saved name, colour, label move and label
        /// visibility to the room that contains each point. Returns at once if rooms is null or the
        /// data layer does not exist. Lookups and new attributes go to the RoomAttributeDict
        /// property; every call in this class passes that same dictionary as roomAttributes.
        /// </summary>
        public void UpdateAttributesFromDataLayer(List<GH_Room> rooms, Dictionary<string, RoomAttribute> roomAttributes, DocProperty docProperty)
        {
            if (rooms == null) { return; }           

            // get userdata points to find rooms and add room info
            Layer userDataLayer = Doc.Layers.FindName(DocProperty.USERDATALAYERNAME);

            if (userDataLayer == null) { return; }
                       
            RhinoObject[] dataPtObjs = Doc.Objects.FindByLayer(userDataLayer);
            
            // Rooms are indexed by hatch bounding box. The tree id is the room's list position,
            // which the callbacks use to reach rooms[e.Id].
            RTree roomTree = new RTree();

            for (int i = 0; i < rooms.Count; i++)
            {
                roomTree.Insert(rooms[i].RM_Hatch.Boundingbox,i);
            }

            // Only point objects are read. Any other object on the layer is ignored.
            for (int i = 0; i < dataPtObjs.Length ; i++)
            {
                if (dataPtObjs[i].ObjectType == ObjectType.Point)
                {
                    Point3d dataPt = ((PointObject)dataPtObjs[i]).PointGeometry.Location;
                    
                    roomTree.Search(new Sphere(dataPt,0.01), (object sender, RTreeEventArgs e) =>
                    {
                        Curve[] regionCurves = rooms[e.Id].RoomRegion;
                        Plane basePlane = rooms[e.Id].BasePlane;
                        double modelTol = docProperty.ModelAbsTolerance;
                        // A point counts for a room only if it is inside the outer region curve
                        // (index 0) and outside every inner curve. A point on an inner curve also
                        // fails.
                        if (regionCurves[0].Contains(dataPt, basePlane, modelTol) == PointContainment.Inside)
                        {

                            // check if internal curves are not inside the region curve
                            for (int j = 1; j < regionCurves.Length; j++)
                            {
                                if (regionCurves[j].Contains(dataPt, basePlane, modelTol) != PointContainment.Outside)
                                {
                                    return;
                                }
                            }

                            string roomName = dataPtObjs[i].Attributes.GetUserString("RoomNameData");

                            // The colour string is read as A,R,G,B, the order CreateDataPoints
                            // writes it in. The four user strings are expected in the formats that
                            // method writes.
                            string[] roomColorValues = dataPtObjs[i].Attributes.GetUserString("RoomColorData").Split(',');
                            Color roomColor = Color.FromArgb(int.Parse(roomColorValues[0]), int.Parse(roomColorValues[1]), int.Parse(roomColorValues[2]), int.Parse(roomColorValues[3]));

                            string[] roomLabelTransValues = dataPtObjs[i].Attributes.GetUserString("LabelTranslationData").Split(',');
                            // Parsed with the invariant culture, as CreateDataPoints writes it, so
                            // a comma decimal separator never splits a number.
                            Vector3d roomLabelTrans = new Vector3d(double.Parse(roomLabelTransValues[0], CultureInfo.InvariantCulture), double.Parse(roomLabelTransValues[1], CultureInfo.InvariantCulture), double.Parse(roomLabelTransValues[2], CultureInfo.InvariantCulture));

                            // bool.Parse accepts the True and False text that CreateDataPoints
                            // writes with bool.ToString.
                            bool roomLabelVis = bool.Parse(dataPtObjs[i].Attributes.GetUserString("LabelVisData"));


                            // A saved name that already exists reuses that attribute and takes the
                            // saved colour. A new name creates and registers a new attribute.
                            if (RoomAttributeDict.TryGetValue(roomName, out RoomAttribute attribute))
                            {
                                if (attribute.AttributeColor!=roomColor)
                                {
                                    attribute.AttributeColor = roomColor;
                                }
                            }
                            else
                            {
                                attribute = new RoomAttribute(roomName, roomColor);
                                RoomAttributeDict.Add(attribute.AttributeName, attribute);
                            }

                            if (rooms[e.Id].RM_Attribute!=attribute)
                            {
                                rooms[e.Id].SetRoomAttribute(attribute);
                            }

                            // The saved translation is applied to the label origin, and visibility
                            // is set, every time a point matches, whether or not the attribute
                            // changed.
                            rooms[e.Id].TranslateLabelOrigin(roomLabelTrans);
                            rooms[e.Id].IsLabelVisible=(roomLabelVis);

                        }
                        return;
                    });
                }

            }
            roomTree.Dispose();
        }

        #endregion
        #region DataLayer points
        
        
        /// <summary>
        /// Replaces the data layer's contents with one point for each room that differs from its
        /// default state. The layer is created if missing, and locked and hidden. An empty or null
        /// list returns first, so the existing points are kept.
        /// </summary>
        public void CreateDataPoints(List<GH_Room> rooms)
        {
            if(rooms == null || rooms.Count == 0)
            {
                return;
            }

           Layer userDataLayer = Doc.Layers.FindName(DocProperty.USERDATALAYERNAME);

            // A new layer is created in red. Its index is turned back into a Layer so the lock,
            // visibility and layer-index code below works the same either way.
            if (userDataLayer == null)
            {
                int newIndex = Doc.Layers.Add(DocProperty.USERDATALAYERNAME, Color.Red);
                userDataLayer = Doc.Layers.FindIndex(newIndex);
            }
            else
            {
                RhinoObject[] objs = Doc.Objects.FindByLayer(userDataLayer);
                foreach (var obj in objs)
                {
                    // Old points are deleted before new ones are written, so each room has at most
                    // one point from this call. The ignore-modes flag lets the delete reach
                    // objects on a locked, hidden layer.
                    Doc.Objects.Delete(obj, true, true);
                }
            }

            userDataLayer.IsLocked = true;
            userDataLayer.IsVisible = false;

            foreach (var room in rooms)
            {
                // Rooms with the default attribute, an unmoved label and a visible label get no
                // point. The data layer stores only edits.
                if (room.RoomAttributeChanged || room.LabelOriginChanged|| !room.IsLabelVisible)
                {
                    // The point sits at the room origin, which is where
                    // UpdateAttributesFromDataLayer tests containment when it reads the point
                    // back.
                    Point3d location = room.RM_RoomOrigin; 
                    ObjectAttributes UI_Attributes = new ObjectAttributes();
                    UI_Attributes.LayerIndex = userDataLayer.Index;
                    string roomName = room.RM_Attribute.AttributeName;
                    Color roomColor = room.RM_Attribute.AttributeColor;
                    Vector3d roomLabelTranslation = room.RM_LabelTranslation;

                    UI_Attributes.SetUserString("RoomNameData", roomName);
                    // For example, alpha 255, red 0, green 128, blue 255 is stored as
                    // 255,0,128,255. The translation uses the invariant culture, so its parts
                    // always use a dot as the decimal sign.
                    UI_Attributes.SetUserString("RoomColorData", string.Format("{0},{1},{2},{3}",
                        roomColor.A.ToString(), roomColor.R.ToString(), roomColor.G.ToString(), roomColor.B.ToString()));
                    UI_Attributes.SetUserString("LabelTranslationData", string.Format("{0},{1},{2}",
                   roomLabelTranslation.X.ToString(CultureInfo.InvariantCulture), roomLabelTranslation.Y.ToString(CultureInfo.InvariantCulture), roomLabelTranslation.Z.ToString(CultureInfo.InvariantCulture)));
                    UI_Attributes.SetUserString("LabelVisData", string.Format("{0}", room.IsLabelVisible.ToString()));

                    Doc.Objects.AddPoint(location, UI_Attributes);
                    UI_Attributes.Dispose();

                }                
            }
        }


        #region wall updates
        /// <summary>
        /// Returns the walls whose location curve is not document-controlled. The input list is not
        /// changed.
        /// </summary>
        public List<GH_Wall> RemoveDocumentControledWalls(List<GH_Wall> walls)
        {
            List<GH_Wall> removedWalls = new List<GH_Wall>();

            foreach (var wall in walls)
            {
                if (!(wall.LocationCurve.IsDocumentControlled)) { removedWalls.Add(wall); }
            }

            return removedWalls;
        }
        /// <summary>
        /// Removes the given walls and regenerates only the rooms they bounded. Rooms and walls are
        /// changed in place. Regenerated rooms come from GetRoomsFromWalls with the default
        /// attribute, and Component_Solve applies saved attributes afterwards.
        /// </summary>
        public void RemoveWalls(ref List<GH_Room> currentRooms, ref List<GH_Wall> currentWalls, 
            List<GH_Wall> wallsToRemove, Dictionary<string, RoomAttribute> roomAttributes, 
            RoomAttribute attribute, double labelHeight, DocProperty docProperty)
        {
            // This tree indexes rooms, not walls, by hatch bounding box. Ids are positions in
            // existingRooms.
            RTree impactingWallTree = new RTree();

            // a module level catch
            List<GH_Room> existingRooms = currentRooms;
            List<GH_Wall> existingWalls = currentWalls;

            // a local collectors
            List<GH_Room> impactingRooms = new List<GH_Room>();
            List<GH_Wall> impactingWalls = new List<GH_Wall>();
            List<Point3d> regionPts = new List<Point3d>();

            //-----
            // id for all rooms
            int index = 0;
            // Indexing has to finish before the list is edited, because the ids must match the
            // positions the callbacks read.
            foreach (var room in existingRooms)
            {
                impactingWallTree.Insert(room.RM_Hatch.Boundingbox, index);

                index++;
            }

            //-----
            // look for any rooms that uses the wall
            foreach (var wall in wallsToRemove)
            {
                BoundingBox bb = wall.Boundingbox;
                // Inflate adds 1.01 on each side. This catches rooms whose boxes only touch the
                // wall's box.
                bb.Inflate(1.01);


                impactingWallTree.Search(bb, (object sender, RTreeEventArgs e) =>
                {
                    
                    // Each affected room is collected once, together with all its bounding walls.
                    // Those walls are what the replacement rooms are built from.
                    if (existingRooms[e.Id].BoundWalls.Contains(wall) && !impactingRooms.Contains(existingRooms[e.Id]))
                    {
                        impactingRooms.Add(existingRooms[e.Id]);
                        regionPts.Add(existingRooms[e.Id].RM_RoomOrigin);

                        foreach (var w in existingRooms[e.Id].BoundWalls)
                        {
                            if (!impactingWalls.Contains(w))
                            {
                                impactingWalls.Add(w);
                            }
                        }
                    }

                    return;
                });
            }

            //-----
            // edit walls collection
            foreach (var wall in wallsToRemove)
            {
                // The removed walls are dropped both from the wall set and from the walls used to
                // rebuild rooms. Joints and bounds of the remaining walls are then recomputed.
                if (existingWalls.Contains(wall)) 
                { 
                    existingWalls.Remove(wall); 
                }
                if (impactingWalls.Contains(wall))
                {
                    impactingWalls.Remove(wall);
                }
            }
            // update walls
            UpdateWalls(existingWalls);

            //-----
            // edit rooms collection
            foreach (var room in impactingRooms)
            {
                // Affected rooms are removed after the searches, so the tree ids stayed valid
                // during the searches.
                if (existingRooms.Contains(room))
                { 
                    existingRooms.Remove(room); 
                }
            }
            // create new rooom from impacted walls
            List<GH_Room> roomsByAllImpactedWalls = GetRoomsFromWalls(impactingWalls, roomAttributes, attribute, labelHeight, docProperty);

            // The regenerated rooms are indexed so each old room's origin can find the new room
            // that covers it.
            RTree rgenTree = new RTree();
            index = 0;
            foreach (var room in roomsByAllImpactedWalls)
            {
                rgenTree.Insert(room.Boundingbox, index);
                index++;
            }

            List<GH_Room> regeneratedRooms = new List<GH_Room>();
            foreach (var room in impactingRooms)
            {
                rgenTree.Search(new Sphere(room.RM_RoomOrigin,0.01), (object sender, RTreeEventArgs e) =>
                {
                    // A regenerated room is kept only if it contains an old room's origin, and it
                    // is kept once. For example, removing the wall between two rooms gives one
                    // merged region that contains both origins and is added a single time.
                    if (roomsByAllImpactedWalls[e.Id].Contains(room.RM_RoomOrigin)&& ! regeneratedRooms.Contains(roomsByAllImpactedWalls[e.Id]))
                    {
                        regeneratedRooms.Add(roomsByAllImpactedWalls[e.Id]);
                    }

                    return;
                });
            }

            // Regions found from the impacted walls that hold no old origin are dropped.
            existingRooms.AddRange(regeneratedRooms);

            currentRooms = existingRooms;

            impactingWallTree.Dispose();
            rgenTree.Dispose();
        }
        /// <summary>
        /// Adds walls and regenerates the rooms they change. A room is affected if it is bounded by
        /// an existing wall that a new wall crosses, or if it contains the start joint of a new
        /// wall that crosses nothing. Rooms and walls are changed in place.
        /// </summary>
        public void AddWalls(ref List<GH_Room> currentRooms, ref List<GH_Wall> currentWalls, 
            List<GH_Wall> wallsToAdd, Dictionary<string, RoomAttribute> roomAttributes, 
            RoomAttribute attribute, double labelHeight, DocProperty docProperty)
        {
            // Existing walls are indexed by bounding box. Ids are positions in existingWalls and
            // stay valid because that list is only added to after the searches.
            RTree existingWallTree = new RTree();

            // a module level catch
            List<GH_Room> existingRooms = currentRooms;
            List<GH_Wall> existingWalls = currentWalls;

            // a local collectors
            List<GH_Wall> crossedWalls = new List<GH_Wall>();
            List<GH_Wall> impactingWalls = new List<GH_Wall>();
            List<GH_Room> impactingRooms = new List<GH_Room>();
            List<GH_Wall> nonImpactingWalls = new List<GH_Wall>();

            //-----
            // id for all walls
            int index = 0;
            foreach (var wall in existingWalls)
            {
                existingWallTree.Insert(wall.Boundingbox, index);
                index++;
            }

            //-----
            //look for any walls that will be impacted
            foreach(var wall in wallsToAdd)
            {
                BoundingBox bb = wall.Boundingbox;
                bb.Inflate(1.01);

                Curve currentWallBound;
                currentWallBound= wall.LocationCurve;
                // Intersections use the wall bound when there is one, otherwise the location
                // curve. The same rule applies to the existing walls below.
                if (wall.WallBound != null) { currentWallBound = wall.WallBound; }

                bool intersecting=false;
                existingWallTree.Search(bb, (object sender, RTreeEventArgs e) =>
                {

                    Curve existingWallBound = existingWalls[e.Id].LocationCurve;
                    if (existingWalls[e.Id].WallBound != null) { existingWallBound = existingWalls[e.Id].WallBound; }

                   var intx = Intersection.CurveCurve(currentWallBound, existingWallBound, docProperty.ModelAbsTolerance, docProperty.ModelAbsTolerance);

                    if (intx.Count>0)
                    {
                        if (!crossedWalls.Contains(existingWalls[e.Id]))
                        {
                            // The flag is set only when the hit wall was not already recorded. A
                            // new wall whose every hit was already found through an earlier new
                            // wall is therefore also placed in nonImpactingWalls.
                            intersecting = true;
                            crossedWalls.Add(existingWalls[e.Id]);
                        }
                    }
                    return;
                });

                // A new wall that crosses nothing new is handled below by testing which room
                // contains its start joint.
                if (!intersecting) { nonImpactingWalls.Add(wall); }
            }

            //-----
            // id for all rooms
            RTree roomTree = new RTree();
            index = 0;
            foreach (var room in existingRooms)
            {
                roomTree.Insert(room.RM_Hatch.Boundingbox, index);
                index++;
            }
            //look for any rooms that uses the impacted wall
            foreach (var wall in crossedWalls)
            {
                // Each crossed wall is added to the rebuild set even if no room uses it, so it is
                // split again with the new walls.
                if (!impactingWalls.Contains(wall))
                {
                    impactingWalls.Add(wall);
                }
                BoundingBox bb = wall.Boundingbox;
                bb.Inflate(1.01);

                roomTree.Search(bb, (object sender, RTreeEventArgs e) =>
                {
                    // Each room that uses a crossed wall is collected once, together with all its
                    // bounding walls for the rebuild.
                    if (existingRooms[e.Id].BoundWalls.Contains(wall) && !impactingRooms.Contains(existingRooms[e.Id]))
                    {
                        impactingRooms.Add(existingRooms[e.Id]);
                       
                        foreach (var wl in existingRooms[e.Id].BoundWalls)
                        {
                            if (!impactingWalls.Contains(wl))
                            {
                                impactingWalls.Add(wl);
                            }
                        }
                    }

                    return;
                });
            }

            // A wall that crosses nothing affects the room it starts in. That room is rebuilt with
            // the new wall among its walls.
            foreach (var wall in nonImpactingWalls)
            {
                roomTree.Search(wall.Boundingbox, (object sender, RTreeEventArgs e) =>
                {
                    
                    // The room is chosen by its Contains test on the wall's start joint. The
                    // bounding-box search only narrows the candidates.
                    if (existingRooms[e.Id].Contains(wall.StartJoint))
                    {
                        impactingRooms.Add(existingRooms[e.Id]);
                        
                        foreach (var wl in existingRooms[e.Id].BoundWalls)
                        {                           
                            if (!impactingWalls.Contains(wl))
                            {
                                impactingWalls.Add(wl);
                            }
                        }
                    }

                    return;
                });
            }

            //-----
            // edit walls collection
            existingWalls.AddRange(wallsToAdd);
            // Joints and bounds are recomputed for the full wall set, new walls included, before
            // rooms are regenerated. The regions are therefore built from the updated bounds.
            UpdateWalls(existingWalls);

            // add new walls for later regeneration
            impactingWalls.AddRange(wallsToAdd);


            //-----
            // edit rooms collection
            foreach (var room in impactingRooms)
            {
                // Removing affected rooms after all searches keeps the tree ids matching list
                // positions during the searches.
                existingRooms.Remove(room);
            }
            // create new rooom from impacted walls
            List<GH_Room> roomsByAllImpactedWalls = GetRoomsFromWalls(impactingWalls, roomAttributes, attribute, labelHeight, docProperty);

            List<GH_Room> regeneratedRooms = new List<GH_Room>();

            // A regenerated room is kept if it holds an old affected room's origin, and it takes
            // that room's attribute. It is also kept if a new wall bounds it, which brings in
            // regions enclosed only by new walls. Each room is kept at most once.
            foreach (var reg_rm in roomsByAllImpactedWalls)
            {
                foreach (var imp_rm in impactingRooms)
                {
                    // If several old origins fall in one new region, the first match sets the
                    // attribute and the duplicate check skips the rest.
                    if (imp_rm.Contains(reg_rm.RM_RoomOrigin) && !regeneratedRooms.Contains(reg_rm))
                    {
                        reg_rm.SetRoomAttribute(imp_rm.RM_Attribute);
                        regeneratedRooms.Add(reg_rm);
                    }
                }
                foreach (var wall in wallsToAdd)
                {                    
                    if (reg_rm.BoundWalls.Contains(wall) && !regeneratedRooms.Contains(reg_rm))
                    {
                        regeneratedRooms.Add(reg_rm);
                    }
                }
            }
             
            // The kept rooms are appended after the unaffected ones, so list order and branch
            // numbering can shift between solves.
            existingRooms.AddRange(regeneratedRooms);

            currentRooms = existingRooms;

            existingWallTree.Dispose();
            roomTree.Dispose();
        }

        /// <summary>
        /// Clears every wall's caps, then recomputes joints over the whole list and rebuilds each
        /// wall's bound. This is the same joint-then-bound order that the full rebuild uses.
        /// </summary>
        public void UpdateWalls(List<GH_Wall> allWalls)
        {
            foreach (var wall in allWalls)
            {
                wall.ResetCaps();
            }

            WallCore.ComputeWallJoints(allWalls, _docProperty);

            foreach (var wall in allWalls)
            {
                wall.ComputeWallBound();
            }
        }

        #endregion
        #endregion
    }
}
