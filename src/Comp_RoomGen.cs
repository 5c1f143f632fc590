/*
 * Grasshopper component that turns curves on chosen Rhino layers into rooms. SolveInstance reads
 * the layer, wall thickness and wall offset trees plus a text plane and label size, passes them to
 * a Core_RoomGen instance through Component_Solve, and outputs the room tree it returns. Between
 * solutions it listens to Rhino document events: curves entering or leaving the input layers are
 * collected in AddedCurveObjs and RemovedCurveObjs, and Watcher is marked. When a Rhino command
 * ends with Watcher set, the component tells the core to build a new solution and expires itself.
 * Holding Alt alone turns on the core's mouse UI and display conduit for label editing, and baking
 * writes wall hatches and outlines to a time-stamped layer.
 */
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Collections;
using Rhino.DocObjects;
using Rhino.Geometry;
using SpacePlanner.Icons;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using static SpacePlanner.Core_RoomGen;
using Grasshopper.Kernel.Data;
using Curve = Rhino.Geometry.Curve;
using Layer = Rhino.DocObjects.Layer;
using System.Diagnostics.Eventing.Reader;


namespace SpacePlanner
{
    public class Comp_RoomGen : GH_Component, IGH_BakeAwareObject
    {
        // Default input values
        private const double DEFAULTTHICKNESS = 0.5;
        /// <summary>
        /// Plane is a struct, so it cannot be const; readonly keeps this default fixed instead.
        /// </summary>
        private readonly Plane DEFAULTBASEPLANE = Plane.WorldXY;
        private const double DEFAULTLABELHEIGHT = 0.5;
        private const double DEFAULTSCHEDULETEXTHEIGHT = 0.5;

        /// <summary>
        /// Values from the previous solve. Unset and NaN mean no solve has run yet, so
        /// SolveInstance seeds them before it compares anything.
        /// </summary>
        Plane _previousPlane = Plane.Unset;
        double _previousLabelHeight = double.NaN;
        double _previousScheduleHeight = double.NaN;

        /// <summary>
        /// Cached when the component is added, and used to read whether the Grasshopper document is
        /// enabled before Alt editing starts.
        /// </summary>
        GH_Document _ghDoc;
        /// <summary>
        /// Refreshed on context changes, and redrawn after the Alt toggle so the new message shows
        /// at once.
        /// </summary>
        GH_Canvas _canvas;

        /// <summary>
        /// Flipped from the component menu; while false, the Alt key never turns the edit mode on.
        /// </summary>
        private bool _isAltKeyEnabled = true;

        // Inputs
        GH_Structure<GH_Layer> _layerTree;
        GH_Structure<GH_Number> _wallThicknessTree;
        GH_Structure<GH_Number> _wallOffsetTree;

        Plane _basePlane;
        double _labelHeight;
        double _scheduleHeight;

        // Output
        GH_Structure<GH_Room> _roomTree;

        // Core class instance
        private Core_RoomGen _core { get; set; }

        // Clipping Box
        BoundingBox _bBox;

        // Constructor
        public Comp_RoomGen()
          : base("Room Generator", "RG", "Generates rooms within specified layers using input curve boundaries.", Util.Category, Util.Subcategory)
        {
            // Initialize core class
            _core = new Core_RoomGen(this);

            // Set a default message for alt modifier key
            Message = "Press Alt to Edit";

            // Clipping box
            _bBox = new BoundingBox();

            // No curve change is pending until a document event on a watched layer sets this.
            Watcher = ObjectWatcher.None;

        }

        #region add events
        /// <summary>
        /// Curves that entered the input layers during the current command. The object event
        /// handlers fill these lists, and OnCommand_EndCommand clears them right after expiring the
        /// solution.
        /// </summary>
        public List<CurveObject> AddedCurveObjs = new List<CurveObject>();
        public List<CurveObject> RemovedCurveObjs = new List<CurveObject>();

        /// <summary>
        /// The core is initialized before any handler is subscribed. Every subscription made here
        /// is undone in RemovedFromDocument.
        /// </summary>
        public override void AddedToDocument(GH_Document document)
        {
            base.AddedToDocument(document);

            _core.Initialize();

            _ghDoc = document;
            _canvas = Instances.ActiveCanvas;

            // adding event listeners
            RhinoDoc.ActiveDocumentChanged += OnRhinoDoc_ActiveDocumentChanged;
            Rhino.Commands.Command.EndCommand += OnCommand_EndCommand;
            Rhino.RhinoApp.KeyboardEvent += OnRhinoApp_KeyboardEvent;
            Params.ParameterSourcesChanged += OnParams_ParameterSourcesChanged;

            Rhino.RhinoDoc.AddRhinoObject += RhinoDoc_AddRhinoObject;
            Rhino.RhinoDoc.DeleteRhinoObject += RhinoDoc_DeleteRhinoObject;
            Rhino.RhinoDoc.ModifyObjectAttributes += RhinoDoc_ModifyObjectAttributes;
            Rhino.RhinoDoc.ReplaceRhinoObject += RhinoDoc_ReplaceRhinoObject;
            Rhino.RhinoDoc.UndeleteRhinoObject += RhinoDoc_UndeleteRhinoObject;
        }

        /// <summary>
        /// Mirrors AddedToDocument. The Rhino events are static and hold a reference to this
        /// component, so each one must be unsubscribed here or its handler keeps firing after the
        /// component is deleted. Views are redrawn after the core is disposed.
        /// </summary>
        public override void RemovedFromDocument(GH_Document document)
        {
            base.RemovedFromDocument(document);

            _core.Dispose();

            // removing event listeners
            RhinoDoc.ActiveDocumentChanged -= OnRhinoDoc_ActiveDocumentChanged;
            Rhino.Commands.Command.EndCommand -= OnCommand_EndCommand;
            Rhino.RhinoApp.KeyboardEvent -= OnRhinoApp_KeyboardEvent;
            Params.ParameterSourcesChanged -= OnParams_ParameterSourcesChanged;

            _core.Doc.Views.Redraw();

            Rhino.RhinoDoc.AddRhinoObject -= RhinoDoc_AddRhinoObject;
            Rhino.RhinoDoc.DeleteRhinoObject -= RhinoDoc_DeleteRhinoObject;
            Rhino.RhinoDoc.ModifyObjectAttributes -= RhinoDoc_ModifyObjectAttributes;
            Rhino.RhinoDoc.ReplaceRhinoObject -= RhinoDoc_ReplaceRhinoObject;
            Rhino.RhinoDoc.UndeleteRhinoObject -= RhinoDoc_UndeleteRhinoObject;
        }

        /// <summary>
        /// Inputs 3 (Plane) and 4 (Label Size) are the only indices above 2, so rewiring either
        /// marks the next solve as a label-only change. Rewiring inputs 0 to 2 leaves the flag as
        /// it was.
        /// </summary>
        private void OnParams_ParameterSourcesChanged(object sender, GH_ParamServerEventArgs e)
        {
            RhinoApp.WriteLine("@OnParams_ParameterSourcesChanged:{0}", e.ParameterIndex);

            // Plane and label heigth
            if (e.ParameterIndex > 2)
            {
                _core.SolutionFlag = SolutionAccessFlag.LabelChanged;
            }
        }

        public override void DocumentContextChanged(GH_Document document, GH_DocumentContext context)
        {
            _canvas = Instances.ActiveCanvas;
            base.DocumentContextChanged(document, context);
        }

        /// <summary>
        /// Core state is disposed and rebuilt whenever another Rhino document becomes active.
        /// </summary>
        private void OnRhinoDoc_ActiveDocumentChanged(object sender, DocumentEventArgs e)
        {
            _core.Dispose();
            _core.Initialize();
        }

        ///<summary>
        /// Adding the OnRhinoApp_KeyboardEvent to RhinoApp.KeyboardEvent,
        /// which will trigger when a key is pressed or released without 
        /// having the RhinoDoc window in focus. 
        ///</summary>
        private void OnRhinoApp_KeyboardEvent(int key)
        {
            // Runs on every key press and release. The check is exact equality, so Alt held
            // together with Shift or Ctrl counts as not pressed. Editing also needs the
            // Grasshopper document enabled, the component unlocked and solutions globally enabled.
            if (_isAltKeyEnabled && Control.ModifierKeys == Keys.Alt && _ghDoc.Enabled && !Locked
                && GH_Document.EnableSolutions)
            {
                // Switches only when one of the two is still off, so repeated key events while Alt
                // is held do not unselect and redraw again.
                if (!_core.MouseUI.Enabled || !_core.Conduit.Enabled)
                {
                    _core.Doc.Objects.UnselectAll();
                    _core.MouseUI_EnableMouseUI();
                    _core.Conduit_EnableConduit();
                    _core.Doc.Views.Redraw();
                }
            }
            else
            {
                // Any other key state turns editing off, but clears the selection and redraws only
                // if something was on.
                if (_core.MouseUI.Enabled || _core.Conduit.Enabled)
                {
                    _core.Doc.Objects.UnselectAll();
                    _core.MouseUI_DisableMouseUI();
                    _core.Conduit_DisableConduit();
                    _core.Doc.Views.Redraw();
                }
            }

        }
        /// <summary>
        /// Turns the events collected during one command into a single recompute. Example: moving a
        /// curve from one input layer to another sets Watcher to Modified; when the command ends,
        /// this resets Watcher, asks the core for a new solution and empties both caches. Undo and
        /// Redo are recognised by English command name, and only when no watched change is pending.
        /// </summary>
        private void OnCommand_EndCommand(object sender, Rhino.Commands.CommandEventArgs e)
        {
            if (Watcher != ObjectWatcher.None)
            {
                Watcher = ObjectWatcher.None;

                // The flag is set before ExpireSolution so the core sees it in the solve that
                // follows.
                _core.SolutionFlag = SolutionAccessFlag.NewSolution;
                ExpireSolution(true);

                // clearing up added and removed object caches
                AddedCurveObjs.Clear();
                RemovedCurveObjs.Clear();

            }
            // this detects undo and redo commands
            else if (e.CommandEnglishName == "Undo" || e.CommandEnglishName == "Redo")
            {
                _core.SolutionFlag = SolutionAccessFlag.UndoRedo;
                ExpireSolution(true);


            }
        }
        #endregion

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            // Deletes every object on the user data layer and then the layer itself, empties the
            // core's room list and recomputes. Objects are deleted quietly and regardless of lock
            // or hide state.
            GH_DocumentObject.Menu_AppendItem(menu, "Reset User Data", (sender, e) => {
                // delete all objects on the user data layer and the layer itself
                RhinoDoc doc = _core.Doc;
                Layer layer = doc.Layers.FindName(DocProperty.USERDATALAYERNAME);

                foreach (RhinoObject obj in doc.Objects.FindByLayer(layer))
                {
                    doc.Objects.Delete(obj, true, true);

                }
                // Layers.Delete returns false on failure; the rooms are still cleared and the
                // solution is still expired.
                if (!doc.Layers.Delete(layer))
                {
                    RhinoApp.WriteLine("User Data Reset is not sucessful");
                }
                
                _core.Rooms.Clear();
                ExpireSolution(true);

            });

            //Toggle menu item
            GH_DocumentObject.Menu_AppendItem(menu, "Disable Alt Key", (sender, e) => {
                // Each click flips the flag and rewrites the message under the component to match.
                _isAltKeyEnabled = !_isAltKeyEnabled;
                if (_isAltKeyEnabled)
                {
                    Message = "Press Alt to Edit";
                    _canvas.Refresh();
                }

                if (!_isAltKeyEnabled)
                {
                    Message = "Alt Key is Disabled";
                    _canvas.Refresh();
                }

            });


            // Calling the base method from the GH_Component class
            base.AppendAdditionalComponentMenuItems(menu);
        }

        /// <summary>
        /// Inputs 0 to 2 are read as whole trees and are optional. Plane and Label Size are single
        /// items with defaults.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Layers to process
            Param_Layer param0 = new Param_Layer();
            pManager.AddParameter(param0, param0.Name, param0.NickName, param0.Description, GH_ParamAccess.tree);

            // Wall thickness in the plan
            pManager.AddNumberParameter("Wall Thickness", "T", "Thickness of the location curve, representing the wall thickness in the plan.",
                                        GH_ParamAccess.tree, DEFAULTTHICKNESS);

            // Wall offset from the location curve
            pManager.AddNumberParameter("Wall Offset", "O", "Offset value: Enter a positive number to offset to the right, or a negative number to offset to the left",
                                        GH_ParamAccess.tree, 0);

            // Optional plane
            pManager.AddPlaneParameter("Plane", "P", "Base plane to align text orientation",
                                       GH_ParamAccess.item, DEFAULTBASEPLANE);

            // Optional label height
            pManager.AddNumberParameter("Label Size", "S", "Text height for the room labels",
                                        GH_ParamAccess.item, DEFAULTLABELHEIGHT);


            // Set parameters as optional
            pManager[0].Optional = true; // Layers
            pManager[1].Optional = true; // Wall Thickness
            pManager[2].Optional = true; // Wall Offset
            // Hides only the plane's viewport preview.
            pManager.HideParameter(3);


        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            Param_Room param0 = new Param_Room();
            pManager.AddParameter(param0, param0.Name, param0.NickName, param0.Description, GH_ParamAccess.tree);

        }

        /// <summary>
        /// Collects the inputs, reports empty ones, and runs the core with a flag that describes
        /// what changed. Empty thickness or offset trees end the solve before the core runs and
        /// leave the output unset. An empty layer tree only adds an error, and the core still runs.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            DA.GetDataTree(0, out _layerTree);
            DA.GetDataTree(1, out _wallThicknessTree);
            DA.GetDataTree(2, out _wallOffsetTree);

            DA.GetData(3, ref _basePlane);
            DA.GetData(4, ref _labelHeight);

            // First run only: seeding the previous values with the current ones keeps the first
            // solve from being taken as a label change.
            if (_previousPlane == Plane.Unset ||
                double.IsNaN(_previousLabelHeight)
                 || double.IsNaN(_previousScheduleHeight))
            {
                _previousPlane = _basePlane;
                _previousLabelHeight = _labelHeight;
                _previousScheduleHeight = _scheduleHeight;

            }

            if (_layerTree.IsEmpty)
            {
                Params.Input[0].AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Input parameter Ly failed to collect data");
            }
            if (_wallThicknessTree.IsEmpty)
            {
                Params.Input[1].AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Input parameter T failed to collect data");
            }
            if (_wallOffsetTree.IsEmpty)
            {
                Params.Input[2].AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Input parameter O failed to collect data");
            }

            if (double.IsNaN(_labelHeight))
            {
                Params.Input[4].AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Input parameter S failed to collect data");
            }
            if (_wallThicknessTree.IsEmpty || _wallOffsetTree.IsEmpty) return;
            // The plane is compared by its string form, and the label height by exact value.
            // Example: changing Label Size from 0.5 to 0.8 makes the heights differ, so this solve
            // is flagged LabelChanged before the core runs.
            if (_basePlane.ToString() != _previousPlane.ToString()
                || _previousLabelHeight != _labelHeight)
            {
                _core.SolutionFlag = SolutionAccessFlag.LabelChanged;
            }

            _roomTree = _core.Component_Solve(_layerTree, _wallThicknessTree, _wallOffsetTree,
                                              _basePlane, _labelHeight);

            // Stored after solving so the next call compares against the values just used.
            _previousPlane = _basePlane;
            _previousLabelHeight = _labelHeight;
            _previousScheduleHeight = _scheduleHeight;

            DA.SetDataTree(0, _roomTree);
        }

        public override void BakeGeometry(RhinoDoc doc, List<Guid> obj_ids)
        {
            BakeGeometry(doc, null, obj_ids);
        }

        /// <summary>
        /// Bakes walls, not rooms. Combined wall regions become gray hatches with black outlines,
        /// and each wall whose WallBound is null adds its first offset curve as an outline only.
        /// Everything goes into a new child layer under the bake layer, named with the current time
        /// so each bake stays separate. Curves and hatches form two groups, and their ids are
        /// appended to obj_ids.
        /// </summary>
        public override void BakeGeometry(RhinoDoc doc, ObjectAttributes att, List<Guid> obj_ids)
        {
            // The parent bake layer is created in black on first use and reused afterwards.
            Layer bakeLayer = doc.Layers.FindName(DocProperty.BAKELAYERNAME);
            if (bakeLayer == null)
            {
                var bakeLayerIndex = doc.Layers.Add(DocProperty.BAKELAYERNAME, Color.Black);
                bakeLayer = doc.Layers.FindIndex(bakeLayerIndex);
            }

            var layerIndex = doc.Layers.Add($"Bake @ {DateTime.Now.ToString()}", Color.Black);
            Layer layer = doc.Layers.FindIndex(layerIndex);
            layer.ParentLayerId = bakeLayer.Id;

            var hatchAtt = new ObjectAttributes
            {
                LayerIndex = layer.Index,
                PlotColorSource = ObjectPlotColorSource.PlotColorFromObject,
                ColorSource = ObjectColorSource.ColorFromObject,
                ObjectColor = Color.Gray,
            };

            var curveAtt = new ObjectAttributes
            {
                LayerIndex = layer.Index,
                PlotColorSource = ObjectPlotColorSource.PlotColorFromObject,
                ColorSource = ObjectColorSource.ColorFromObject,
                ObjectColor = Color.Black,
                PlotWeightSource = ObjectPlotWeightSource.PlotWeightFromObject,
                PlotWeight = 0.3

            };

            var HatchIds = new List<Guid>();
            var CurveIds = new List<Guid>();

            var hatchCrvs = new List<Curve>();
            var offsetedCrvs = _core.GetCombinedWallRegions(_core.Walls);

            // collect the offset curves of walls without a bound
            foreach (var wall in _core.Walls)
            {
                if (wall.WallBound == null)
                {
                    hatchCrvs.Add(wall.OffsetedCurves[0]);
                }
            }

            // Pattern index 0, rotation 0 and scale 1, with the model absolute tolerance taken
            // from the core's document properties.
            var hatches = Hatch.Create(offsetedCrvs, 0, 0, 1, _core._docProperty.ModelAbsTolerance);

            // add hatch edge curves 
            foreach (var crv in offsetedCrvs)
            {
                CurveIds.Add(doc.Objects.AddCurve(crv, curveAtt));
            }

            foreach (var crv in hatchCrvs)
            {
                CurveIds.Add(doc.Objects.AddCurve(crv, curveAtt));
            }

            // add hatches
            foreach (var hatch in hatches)
            {
                HatchIds.Add(doc.Objects.AddHatch(hatch, hatchAtt));
            }

            doc.Groups.Add(CurveIds);

            doc.Groups.Add(HatchIds);
            obj_ids.AddRange(CurveIds);
            obj_ids.AddRange(HatchIds);

            base.BakeGeometry(doc, hatchAtt, obj_ids);
            // Both attribute objects are disposed only after the base bake has used hatchAtt.
            hatchAtt.Dispose();
            curveAtt.Dispose();
        }

        // Clipping Box
        public override BoundingBox ClippingBox => _bBox;



        public override bool IsPreviewCapable => true;
        public override bool IsBakeCapable => true;
        // Icon
        protected override Bitmap Icon => IconResources.Icon_Comp_SpaceGenerator;

        // Exposure is in which tab
        public override GH_Exposure Exposure => GH_Exposure.primary;

        // Component GUID
        public override Guid ComponentGuid => new Guid("{BAB84B1D-F97D-43BB-A1D2-23AA2BA07A34}");

        #region rhino objects event
        /// <summary>
        /// Holds the kind of the latest watched change. Each handler overwrites it, and
        /// OnCommand_EndCommand only checks whether it is None.
        /// </summary>
        public ObjectWatcher Watcher { get; set; }

        /// <summary>
        /// A new curve counts only if its layer index matches a layer in the input tree. A layer
        /// listed in several branches adds the curve once per match.
        /// </summary>
        private void RhinoDoc_AddRhinoObject(object sender, Rhino.DocObjects.RhinoObjectEventArgs e)
        {
            if (!_layerTree.IsEmpty && e.TheObject.ObjectType == ObjectType.Curve)
            {
                foreach (GH_Layer layer in _layerTree)
                {
                    if (e.TheObject.Attributes.LayerIndex == layer.Value.Index)
                    {
                        AddedCurveObjs.Add((CurveObject)e.TheObject);

                        Watcher = ObjectWatcher.Added;
                    }
                }
            }
        }

        /// <summary>
        /// Same layer test as for added curves; a deleted curve goes into the removed cache.
        /// </summary>
        private void RhinoDoc_DeleteRhinoObject(object sender, Rhino.DocObjects.RhinoObjectEventArgs e)
        {
            if (!_layerTree.IsEmpty && e.TheObject.ObjectType == ObjectType.Curve)
            {
                foreach (GH_Layer layer in _layerTree)
                {
                    if (e.TheObject.Attributes.LayerIndex == layer.Value.Index)
                    {
                        RemovedCurveObjs.Add((CurveObject)e.TheObject);

                        Watcher = ObjectWatcher.Removed;
                    }
                }
            }
        }
        /// <summary>
        /// Tracks curves whose layer changed. Moving between two input layers records the curve as
        /// both removed and added (Modified), leaving the input layers records Removed, and
        /// entering them records Added. Example: with input layers 2 and 5, old 2 and new 5 gives
        /// Modified; old 2 and new 7 gives Removed; old 7 and new 5 gives Added. Attribute edits
        /// that keep the layer raise nothing.
        /// </summary>
        private void RhinoDoc_ModifyObjectAttributes(object sender, RhinoModifyObjectAttributesEventArgs e)
        {
            if (!_layerTree.IsEmpty && e.RhinoObject.ObjectType == ObjectType.Curve)
            {
                var layerIndices = new List<int>();

                foreach (GH_Layer layer in _layerTree)
                {
                    layerIndices.Add(layer.Value.Index);
                }

                if (layerIndices.Contains(e.OldAttributes.LayerIndex) 
                    && layerIndices.Contains(e.NewAttributes.LayerIndex) 
                    && e.OldAttributes.LayerIndex != e.NewAttributes.LayerIndex)
                {
                    RemovedCurveObjs.Add((CurveObject)e.RhinoObject);
                    AddedCurveObjs.Add((CurveObject)e.RhinoObject);

                    Watcher = ObjectWatcher.Modified;
                }
                else if (layerIndices.Contains(e.OldAttributes.LayerIndex) && !layerIndices.Contains(e.NewAttributes.LayerIndex))
                {
                    RemovedCurveObjs.Add((CurveObject)e.RhinoObject);

                    Watcher = ObjectWatcher.Removed;
                }
                else if (!layerIndices.Contains(e.OldAttributes.LayerIndex) && layerIndices.Contains(e.NewAttributes.LayerIndex))
                {
                    AddedCurveObjs.Add((CurveObject)e.RhinoObject);

                    Watcher = ObjectWatcher.Added;
                }
            }
        }

        private void RhinoDoc_ReplaceRhinoObject(object sender, RhinoReplaceObjectEventArgs e)
        {
            if (!_layerTree.IsEmpty && e.NewRhinoObject.ObjectType == ObjectType.Curve)
            {
                foreach (GH_Layer layer in _layerTree)
                {
                    if (e.NewRhinoObject.Attributes.LayerIndex == layer.Value.Index)
                    {
                        var crv0 = ((CurveObject)e.OldRhinoObject).CurveGeometry;
                        var crv1 = ((CurveObject)e.NewRhinoObject).CurveGeometry;
                    }
                }
            }
        }

        /// <summary>
        /// An undeleted curve on an input layer rejoins the added cache like a new one, with
        /// Watcher set to Undeleted.
        /// </summary>
        private void RhinoDoc_UndeleteRhinoObject(object sender, RhinoObjectEventArgs e)
        {
            if (!_layerTree.IsEmpty && e.TheObject.ObjectType == ObjectType.Curve)
            {
                foreach (GH_Layer layer in _layerTree)
                {
                    if (e.TheObject.Attributes.LayerIndex == layer.Value.Index)
                    {
                        AddedCurveObjs.Add((CurveObject)e.TheObject);

                        Watcher = ObjectWatcher.Undeleted;

                    }
                }
            }
        }
        #endregion
    }
}
