/*
 * A Grasshopper component that turns a layer tree into wall objects. Each solve reads the layers,
 * base plane, thickness tree and offset tree. It pushes the plane into DocProperty, has
 * Core_CreateWall build the walls and then compute their joints, and unions the walls' bounds into
 * the preview clipping box. The component is bound to the active Rhino document when it is placed,
 * and it re-solves after every Rhino command so edits made in Rhino are picked up.
 */
using System;
using System.Collections.Generic;

using Rhino.Geometry;
using Rhino.Input.Custom;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;
using Rhino.DocObjects.Tables;
using Rhino;
using Rhino.Commands;
using Grasshopper.Kernel.Parameters;
using SpacePlanner.Icons;
using Grasshopper.Kernel.Special;
using Grasshopper.GUI;
using Grasshopper.Kernel.Attributes;
using System.Collections.Concurrent;
using Grasshopper.Kernel.Parameters.Hints;

namespace SpacePlanner
{
    public class Comp_CreateWall : GH_Component
    {
        /// <summary>
        /// Default value for the thickness input.
        /// </summary>
        private const double DEFAULTTHICKNESS = 0.5;
        private const double DEFAULTLABELHEIGHT = 0.5;
        private const double DEFAULTSCHEDULETEXTHEIGHT = 0.5;

        private GH_Structure<GH_Layer>                  _layerTree;
        private GH_Structure<GH_Number>                 _wallThicknessTree;
        private GH_Structure<GH_Number>                 _wallOffsetTree;

        private Plane _basePlane;

        private readonly Plane DEFAULTBASEPLANE = Plane.WorldXY;

        /// <summary>
        /// Preview clipping box. Each solve resets it and grows it to cover every wall; ClippingBox
        /// returns it.
        /// </summary>
        private BoundingBox _bBox;

        public override    bool                 IsPreviewCapable => true;
        public override    Guid                 ComponentGuid   => new Guid("DF93395B-4181-4953-91D7-34A8AAD86596");
        protected override System.Drawing.Bitmap Icon            => IconResources.Icon_Comp_Wall;
        public override    GH_Exposure          Exposure        => GH_Exposure.hidden;
        public override    BoundingBox          ClippingBox     => _bBox;

        #region Component Constructor
        public Comp_CreateWall()
          : base("Wall Creator", "WA",
            "Create Wall Object",
                Util.Category, Util.Subcategory
        ) {
            // Holds a default box until the first solve replaces it.
            _bBox = new BoundingBox();
        }
        #endregion

        #region Overridden documentation events and handlers
        /// <summary>
        /// Binds the wall core and document properties to whichever Rhino document is active when
        /// the component is added.
        /// </summary>
        public override void AddedToDocument(GH_Document document) {
            Doc = RhinoDoc.ActiveDoc;
            WallCore = new Core_CreateWall(Doc);
            DocProperty = new DocProperty(Doc);

            // Every finished Rhino command expires this solution. The handler is removed in
            // RemovedFromDocument so a deleted component stops reacting.
            Rhino.Commands.Command.EndCommand += OnCommand_EndCommand;
            base.AddedToDocument(document);
        }

        public override void RemovedFromDocument(GH_Document document) {
            Rhino.Commands.Command.EndCommand -= OnCommand_EndCommand;
            base.RemovedFromDocument(document);
        }

        void OnCommand_EndCommand(object sender, CommandEventArgs e) {
            ExpireSolution(true);
        }
        #endregion

        #region Overridden IO Functions
        protected override void RegisterInputParams(GH_InputParamManager pManager) {
            Param_Layer pLayer = new Param_Layer();
            pManager.AddParameter(pLayer, pLayer.Name, pLayer.NickName, pLayer.Description, GH_ParamAccess.tree);
            // Defaults to world XY, so the plane input can be left unwired.
            pManager.AddPlaneParameter("Plane", "P", "Base plane to align text orientation", GH_ParamAccess.item, DEFAULTBASEPLANE);
            pManager.AddNumberParameter("Wall Thickness", "T", "Tickness of the Location Curve, ata represention of the wall thickness", GH_ParamAccess.tree, DEFAULTTHICKNESS);
            pManager.AddNumberParameter("Wall Offset", "O", "Offset the wall to the right with the given value", GH_ParamAccess.tree, 0.0);
            // Layer, thickness and offset inputs are optional, so a solve can run with empty
            // trees; a warning is raised for each empty input, and an empty thickness or offset
            // ends the solve.
            pManager[0].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            // Hides the plane input's viewport preview.
            pManager.HideParameter(1);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager) {
            Param_Wall pWall = new Param_Wall();
            pManager.AddParameter(pWall, pWall.Name, pWall.NickName, pWall.Description, GH_ParamAccess.tree);
        }
        #endregion

        #region Component Solve Function
        protected override void SolveInstance(IGH_DataAccess DA) {
            DA.GetDataTree<GH_Layer>        (0, out _layerTree);
            DA.GetData                      (1, ref _basePlane);
            DA.GetDataTree<GH_Number>       (2, out _wallThicknessTree);
            DA.GetDataTree<GH_Number>       (3, out _wallOffsetTree);

             #region Error Flow
            // An empty layer tree only raises a warning; the solve goes on, unlike an empty
            // thickness or offset tree.
            if (_layerTree.IsEmpty) {
                Params.Input[0].AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input parameter Ly failed to collect data"); }
            if (_wallThicknessTree.IsEmpty) {
                Params.Input[2].AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input parameter T failed to collect data"); }
            if (_wallOffsetTree.IsEmpty) {
                Params.Input[3].AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input parameter O failed to collect data"); }
            if (_wallThicknessTree.IsEmpty || _wallOffsetTree.IsEmpty) { return; }
            #endregion

            // The plane must be set before the walls are created, so both wall creation and joints
            // use this solve's plane.
            DocProperty.SetNewBasePlane(_basePlane);

            // Runs the whole wall pipeline inside the named block passed to
            // PerformanceAnalyzer.Analyze.
            PerformanceAnalyzer.Analyze("@--CreateWall_original", () => {
                Walls = WallCore.CreateWallsFromLayers(_layerTree, _wallThicknessTree, _wallOffsetTree, DocProperty);
                // Joints are computed only after all walls exist, because they are worked out
                // across the full Walls list.
                WallCore.ComputeWallJoints(Walls, DocProperty);
                // Reset to Empty so no extent from an earlier solve remains. The first Union then
                // takes the first wall's box as it is.
                _bBox = BoundingBox.Empty;
                foreach (var wall in Walls) {
                    // Each wall's bound must be computed before its Boundingbox is read.
                    wall.ComputeWallBound();
                    _bBox.Union(wall.Boundingbox);
                }
            });

            // The walls are written as a list into the output tree.
            DA.SetDataList(0, Walls);
        }
        #endregion

        #region Properties and Fields

        public Rhino.RhinoDoc Doc { get; private set; }
        public DocProperty DocProperty { get; private set; }

        public Core_CreateWall WallCore { get; private set; }
        #endregion

        /// <summary>
        /// Replaced by each solve that reaches wall creation; stays unset until that happens.
        /// </summary>
        public List<GH_Wall> Walls { get; private set; }
    }
}
