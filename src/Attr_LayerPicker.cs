/*
 * Draws a resizable Grasshopper canvas widget that shows the owner component's layer tree as a
 * scrollable checklist, with All, None and Refresh buttons below it. Layout fetches the tree from
 * the owner and places the title, board and button rectangles inside the current bounds. Render
 * then draws rows into the board, offset by a shift taken from the scroll ratio, and records each
 * row's arrow, checkbox and text rectangles on the layer objects. Mouse handlers hit-test those
 * rectangles through RelevantUI, change check states or scroll position, and expire the owner's
 * solution so its output follows the widget.
 */
using Grasshopper.GUI;
using Grasshopper.GUI.Base;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters.Hints;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using Point = System.Drawing.Point;

namespace SpacePlanner
{
    public class Attr_LayerPicker : GH_ResizableAttributes<Comp_LayerPicker>
    {
        /// <summary>
        /// Typed copy of the owner, used for its layer tree, the layer hit test and Recompute.
        /// </summary>
        private Comp_LayerPicker _owner;

        /// <summary>
        /// Replaced from the owner on every Layout; the row drawing, the All/None buttons and the
        /// hit test all read this same tree.
        /// </summary>
        private GH_Structure<GH_Layer> _layerDataTree;

        private static readonly int BOARDMARGIN = 6;

        private static readonly int SCROLLBARWIDTH = 8;
        private static readonly int CONTENTMARGIN = 3;
        private static readonly float ITEMHEIGHT = 20f;

        private static readonly int LEFTINDENT = 10;
        private static readonly int SPACING = 5;

        private Rectangle _uiCapsuleBounds;
        private Rectangle _uiBoardBounds;

        private Rectangle _uiTitleBounds;

        private Rectangle _uiContentBounds;

        private Rectangle _uiScrollGripBounds;

        private Rectangle _uiRefreshButtonBounds;

        private Rectangle _uiSelectAllButtonBounds;

        private Rectangle _uiSelectNoneButtonBounds;

        /// <summary>
        /// Covers all drawn rows as if unscrolled: the top is moved up by the current shift and the
        /// bottom is the last row's end. Its height is rows × ITEMHEIGHT + 2 × CONTENTMARGIN
        /// whatever the shift; for example, 12 visible rows give 12 × 20 + 6 = 246.
        /// </summary>
        private Rectangle _uiBoardExtendBounds => Rectangle.FromLTRB(
            _uiBoardBounds.Left,
            _uiBoardBounds.Top - (int)_shiftY,
            _uiBoardBounds.Right,
            (int)_lastRowY + CONTENTMARGIN
        );

        /// <summary>
        /// Scroll position from 0 (top) to 1 (bottom); the setter clamps it.
        /// </summary>
        private float _scrollRatio;

        private Size CHECKBOXSIZE => new Size(16, 16);
        /// <summary>
        /// Square as tall as one row, so the arrow fills the row height.
        /// </summary>
        private Size EXPANDSIGNSIZE => new Size((int)ITEMHEIGHT, (int)ITEMHEIGHT);

        /// <summary>
        /// Also drawn as the board's title.
        /// </summary>
        public override string PathName => "Layer Picker";

        /// <summary>
        /// Lets the user resize down to 120 × 120 by dragging a 6-pixel border.
        /// </summary>
        protected override Size MinimumSize => new Size(120, 120);
        protected override Padding SizingBorders => new Padding(6);
        /// <summary>
        /// The widget has no input grip; Render adds only an output grip to the capsule.
        /// </summary>
        public override bool HasInputGrip => false;
        public override bool TooltipEnabled => true;

        public Attr_LayerPicker(Comp_LayerPicker owner) : base(owner)
        {
            _mouseMode = UIMode.None;

            _owner = owner;

            // Default size
            Bounds = new Rectangle(0, 0, 120, 250);

            // NaN marks that no scroll drag has started yet.
            _scrollDrag = new PointF(float.NaN, float.NaN);

            _scrollRatioInit = 0;
            _scrollRatio = 0;
            _shiftY = 0;
        }

        public float ScrollRatio
        {
            get { return _scrollRatio; }
            // Clamps to [0, 1], so a drag past either end of the track stops there. For example,
            // 1.3 becomes 1 and -0.2 becomes 0.
            set
            {
                _scrollRatio = value;
                _scrollRatio = Math.Min(_scrollRatio, 1);
                _scrollRatio = Math.Max(_scrollRatio, 0);
            }
        }

        /// <summary>
        /// Runs before Render, so the rectangles computed here are the ones drawn and hit-tested in
        /// the next frame.
        /// </summary>
        protected override void Layout()
        {
            base.Layout();
            // Fetch Data Tree from the owner
            _layerDataTree = _owner.LayerDataTree;

            // Snaps Bounds to the pivot and keeps its size, so moving the object moves every
            // derived rectangle.
            Bounds = new RectangleF(Pivot, Bounds.Size);

            _uiCapsuleBounds = Bounds.ToRectangle();

            // The board starts 20 pixels below the capsule top to leave room for the title. At the
            // bottom it leaves one button row plus margins. With the default 250-pixel height the
            // board is 250 − 20 − 29 = 201 pixels tall.
            _uiBoardBounds = Rectangle.FromLTRB(
                _uiCapsuleBounds.Left + BOARDMARGIN,
                _uiCapsuleBounds.Top + 20,
                _uiCapsuleBounds.Right - BOARDMARGIN,
                _uiCapsuleBounds.Bottom - BOARDMARGIN - (int)ITEMHEIGHT - CONTENTMARGIN
            );

            _uiTitleBounds = Rectangle.FromLTRB(
                _uiBoardBounds.Left,
                _uiCapsuleBounds.Top + CONTENTMARGIN,
                _uiBoardBounds.Right,
                _uiBoardBounds.Top - CONTENTMARGIN
            );

            // Square button, one row high, at the board's right edge just below the board.
            _uiRefreshButtonBounds = Rectangle.FromLTRB(
                _uiBoardBounds.Right - (int)ITEMHEIGHT,
                _uiBoardBounds.Bottom + CONTENTMARGIN,
                _uiBoardBounds.Right,
                _uiBoardBounds.Bottom + CONTENTMARGIN + (int)ITEMHEIGHT
            );

            // All and None share the width left of the refresh button. With a 120-wide capsule the
            // board is 108 wide. All then spans (108 − 20 − 6) / 2 = 41 pixels, and None runs from
            // 44 to 85, also 41 wide.
            _uiSelectAllButtonBounds = Rectangle.FromLTRB(
                _uiBoardBounds.Left,
                _uiRefreshButtonBounds.Top,
                (_uiBoardBounds.Width -_uiRefreshButtonBounds.Width - CONTENTMARGIN * 2) / 2 + _uiBoardBounds.Left,
                _uiRefreshButtonBounds.Bottom
            );

            _uiSelectNoneButtonBounds = Rectangle.FromLTRB(
                _uiSelectAllButtonBounds.Right + CONTENTMARGIN,
                _uiSelectAllButtonBounds.Top,
                _uiRefreshButtonBounds.Left - CONTENTMARGIN,
                _uiSelectAllButtonBounds.Bottom
            );

        }

        public override void ExpireLayout()
        {
            base.ExpireLayout();
        }

        /// <summary>
        /// Current vertical scroll offset in pixels. It is recomputed in Render from the scroll
        /// ratio and the content height.
        /// </summary>
        float _shiftY;
        /// <summary>
        /// Bottom of the last drawn row. DrawLayers advances it, and it feeds the extended board
        /// bounds used for the scroll bar.
        /// </summary>
        float _lastRowY;

        /// <summary>
        /// Walks every branch and layer in order and draws one ITEMHEIGHT row per visible layer,
        /// advancing y for each. Layers for which IsVisible returns false take no space. Each
        /// layer's arrow, checkbox and text rectangles are stored on the layer itself, so they hold
        /// the positions from the last drawn frame.
        /// </summary>
        void DrawLayers(GH_Canvas canvas, Graphics graphics, GH_Structure<GH_Layer> layerTree, ref float y)
        {
            foreach (var _branch in layerTree.Branches)
            {
                foreach (var _layer in _branch)
                {
                    if (_layer.IsVisible(layerTree))
                    {
                        // ExpandCollapse Sign
                        if (_layer.HasSubLayers)
                        {
                            // Indented by LEFTINDENT per indent level. For example, at level 2 the
                            // arrow starts 20 pixels right of the content's left edge.
                            _layer.ExpandCollapseBounds = new RectangleF(
                                _uiContentBounds.Left + LEFTINDENT * _layer.IndentMultiplier,
                                y,
                                EXPANDSIGNSIZE.Width,
                                EXPANDSIGNSIZE.Height
                            );
                            // Expanded layers get a black down arrow; collapsed ones get a grey
                            // right arrow.
                            if (_layer.IsExpanded)
                            {
                                Renders.RenderDownArrow(
                                    canvas,
                                    graphics,
                                    _layer.ExpandCollapseBounds,
                                    Color.Black
                                );
                            }
                            else
                            {
                                Renders.RenderRightArrow(
                                    canvas,
                                    graphics,
                                    _layer.ExpandCollapseBounds,
                                    Color.FromArgb(80, 80, 80)
                                );
                            }
                        }

                        // Checkbox
                        _layer.CheckBoxBounds = new RectangleF(
                            _uiContentBounds.Left + EXPANDSIGNSIZE.Width + LEFTINDENT * _layer.IndentMultiplier,
                            y + (ITEMHEIGHT - CHECKBOXSIZE.Height) / 2,
                            CHECKBOXSIZE.Width,
                            CHECKBOXSIZE.Height);
                        // The checkbox always sits one arrow-width to the right, even without
                        // sublayers, so names at the same level line up. It is centred vertically:
                        // y + (20 − 16) / 2 = y + 2.
                        Renders.RenderCheckBox(canvas, graphics, _layer.CheckBoxBounds, _layer.CheckFlag(layerTree));

                        // Layer Name
                        _layer.StringContentBounds = new RectangleF(
                            _layer.CheckBoxBounds.Right + SPACING,
                            y,
                            _uiContentBounds.Right - _layer.CheckBoxBounds.Right - SPACING,
                            ITEMHEIGHT
                        );
                        graphics.DrawString(_layer.LayerName, _layer.LayerNameFont, _layer.Brush, _layer.StringContentBounds.Left, _layer.StringContentBounds.Top);

                        y += ITEMHEIGHT;

                    }
                }
            }
        }

        private UIMode _mouseMode;
        private PointF _scrollDrag;
        private float _scrollRatioInit;

        /// <summary>
        /// Draws only on the Objects channel and only when the bounds are in view. Text and rows
        /// are skipped when GH_Canvas.ZoomFadeLow is 0, but the scroll bar is still drawn.
        /// </summary>
        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            base.Render(canvas, graphics, channel);
            if (channel == GH_CanvasChannel.Wires)
                return;
            if (channel == GH_CanvasChannel.Objects)
            {
                GH_Viewport viewport = canvas.Viewport;
                var wBB = Bounds;
                bool isVisible = viewport.IsVisible(ref wBB, 10f);
                Bounds = wBB;
                if (isVisible)
                {
                    // Render Overall Bounding Box
                    GH_Capsule gH_Capsule = GH_Capsule.CreateCapsule(Bounds, GH_Palette.Black, 3, 50);
                    gH_Capsule.AddOutputGrip(OutputGrip);
                    gH_Capsule.Render(graphics, Selected, Owner.Locked, hidden: true);
                    gH_Capsule.Dispose();

                    // Content sits inside the board with a margin on each side. When a scroll bar
                    // is shown, it gives up SCROLLBARWIDTH + 1 pixels on the right.
                    _uiContentBounds = Rectangle.FromLTRB(
                        _uiBoardBounds.Left + CONTENTMARGIN,
                        _uiBoardBounds.Top + CONTENTMARGIN,
                        _uiBoardBounds.Right - CONTENTMARGIN,
                        _uiBoardBounds.Bottom - CONTENTMARGIN
                    );

                    // Visibility is judged from the extended bounds left by the previous frame,
                    // since _lastRowY is only updated by DrawLayers below.
                    bool scrollBarVisible = Renders.ScrollBarIsVisible(
                        _uiBoardBounds,
                        _uiBoardExtendBounds
                    );

                    if (scrollBarVisible)
                    {
                        _uiContentBounds.Width -= (SCROLLBARWIDTH + 1);
                    }

                    // Render UI Board Back Ground
                    Renders.RenderRegionFill(graphics, _uiBoardBounds);
                    Renders.RenderRegionOutline(graphics, _uiBoardBounds);

                    // Render Board Title
                    StringFormat format = StringFormat.GenericTypographic;
                    format.Alignment = StringAlignment.Center;
                    if (GH_Canvas.ZoomFadeLow > 0)
                    {
                        graphics.DrawString(
                            PathName,
                            GH_FontServer.Standard,
                            Brushes.Black,
                            _uiTitleBounds,
                            format
                        );

                        // Shift = overflow × ratio. For example, 246 of content in a 201 board
                        // overflows by 45, so at ratio 0.5 the rows move up 22.5 pixels. With no
                        // overflow the shift is 0 and the scroll ratio has no effect.
                        _shiftY = Math.Max(
                            0,
                            _uiBoardExtendBounds.Height - _uiBoardBounds.Height
                        ) * ScrollRatio;
                        _lastRowY = _uiContentBounds.Top - _shiftY;
                        
                        // Clips to the content area so rows scrolled above or below the board are
                        // cut off.
                        graphics.SetClip(_uiContentBounds);
                        DrawLayers(
                            canvas,
                            graphics,
                            _layerDataTree,
                            ref _lastRowY
                        );
                        graphics.ResetClip();

                        // Render All and None Buttons
                        Renders.RenderTextButton(
                            canvas,
                            graphics,
                            "All",
                            _uiSelectAllButtonBounds,
                            Owner.Locked,
                            _mouseMode == UIMode.AllButton
                        );

                        Renders.RenderTextButton(
                            canvas,
                            graphics,
                            "None",
                            _uiSelectNoneButtonBounds,
                            Owner.Locked,
                            _mouseMode == UIMode.NoneButton
                        );

                        // Render Refresh Button
                        Renders.RenderRefreshButton(
                            canvas,
                            graphics,
                            _uiRefreshButtonBounds,
                            Owner.Locked,
                            _mouseMode == UIMode.RefreshButton
                        );
                    }
                    format.Dispose();

                    // Uses the updated _lastRowY and _shiftY. The returned grip rectangle is what
                    // RelevantUI and the drag math use.
                    _uiScrollGripBounds = Renders.RenderScrollBar(
                        canvas,
                        visible: scrollBarVisible,
                        barWidth: SCROLLBARWIDTH,
                        boardBounds: _uiBoardBounds,
                        extendedBoardBounds: _uiBoardExtendBounds,
                        scrollRatio: ScrollRatio
                    );

                     graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                }
            }
        }

        /// <summary>
        /// Hit test in priority order: scroll grip, Refresh, All, None, then the content area. A
        /// point in the content area is handed to the owner's IsLayerToggled. Empty rectangles, as
        /// before the first render, never match.
        /// </summary>
        UIMode RelevantUI(Point pt)
        {
            if (!_uiScrollGripBounds.IsEmpty && _uiScrollGripBounds.Contains(pt))
            {
                return UIMode.ScrollBar;
            }
            if (!_uiRefreshButtonBounds.IsEmpty && _uiRefreshButtonBounds.Contains(pt))
            {
                return UIMode.RefreshButton;
            }
            if (!_uiSelectAllButtonBounds.IsEmpty && _uiSelectAllButtonBounds.Contains(pt))
            {
                return UIMode.AllButton;
            }
            if (!_uiSelectNoneButtonBounds.IsEmpty && _uiSelectNoneButtonBounds.Contains(pt))
            {
                return UIMode.NoneButton;
            }
            if (!_uiContentBounds.IsEmpty && _uiContentBounds.Contains(pt))
            {
                return _owner.IsLayerToggled(_layerDataTree, pt);
            }

            return UIMode.None;
        }

        /// <summary>
        /// Consumes double-clicks so the default double-click handling does not run.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            return GH_ObjectResponse.Handled;
        }

        /// <summary>
        /// Only the left button is handled here; other buttons, and clicks on no part of the
        /// widget, go to the base handler.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button == MouseButtons.Left)
            {
                UIMode _mode = RelevantUI(e.CanvasLocation.ToPoint());
                switch (_mode)
                {
                    case UIMode.None:
                        break;
                    case UIMode.ScrollBar:
                        // Stores the ratio and pointer position at the start of the drag;
                        // RespondToMouseMove measures from these.
                        _scrollRatioInit = ScrollRatio;
                        _scrollDrag = e.CanvasLocation;
                        _mouseMode = UIMode.ScrollBar;
                        return GH_ObjectResponse.Capture;
                    // Toggle and expand hits return Handled without capture, since the change is
                    // applied before this point and only a redraw and re-solve remain.
                    case UIMode.CollapseExpand:
                        sender.Refresh();
                        _owner.ExpireSolution(true);
                        return GH_ObjectResponse.Handled;
                    case UIMode.ToggleLayer:
                        sender.Refresh();
                        _owner.ExpireSolution(true);
                        return GH_ObjectResponse.Handled;
                    case UIMode.AllButton:
                        _mouseMode = UIMode.AllButton;
                        // Checks every layer in every branch, including rows hidden under
                        // collapsed parents.
                        foreach (var _branch in _layerDataTree.Branches)
                        {
                            foreach (var _layer in _branch)
                            {
                                _layer.IsChecked = true;
                            }
                        }
                        sender.Refresh();
                        _owner.ExpireSolution(true);
                        // Captures the mouse so the matching mouse-up clears the pressed look set
                        // through _mouseMode.
                        return GH_ObjectResponse.Capture;
                    case UIMode.NoneButton:
                        _mouseMode = UIMode.NoneButton;
                        foreach (var _branch in _layerDataTree.Branches)
                        {
                            foreach (var _layer in _branch)
                            {
                                _layer.IsChecked = false;
                            }
                        }
                        sender.Refresh();
                        _owner.ExpireSolution(true);
                        return GH_ObjectResponse.Capture;
                    case UIMode.RefreshButton:
                        _mouseMode = UIMode.RefreshButton;
                        // Asks the owner to Recompute before the redraw and re-solve, so both see
                        // the result.
                        _owner.Recompute();
                        sender.Refresh();
                        _owner.ExpireSolution(true);
                        return GH_ObjectResponse.Capture;
                }
            }
            return base.RespondToMouseDown(sender, e);
        }

        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            switch (_mouseMode)
            {
                case UIMode.ScrollBar:
                    float yOffset = e.CanvasY - _scrollDrag.Y;
                    // Turns a pixel drag into a ratio change by dividing by the grip's travel,
                    // which is the board height minus the grip height. For example, a 201 board
                    // with a 60 grip has 141 pixels of travel, so a 47-pixel drag adds about 0.33.
                    float ratioOffset = 1.0f * yOffset / (_uiBoardBounds.Height - _uiScrollGripBounds.Height);
                    ScrollRatio = _scrollRatioInit + ratioOffset;
                    sender.Refresh();
                    return GH_ObjectResponse.Handled;
                default:
                    return base.RespondToMouseMove(sender, e);
            }
        }

        /// <summary>
        /// Every mode this widget set is reset to None and its capture released. Button modes also
        /// redraw so the button no longer looks pressed.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            switch (_mouseMode)
            {
                case UIMode.ScrollBar:
                    _mouseMode = UIMode.None;
                    return GH_ObjectResponse.Release;
                case UIMode.CollapseExpand:
                    _mouseMode = UIMode.None;
                    return GH_ObjectResponse.Release;
                case UIMode.ToggleLayer:
                    _mouseMode = UIMode.None;
                    return GH_ObjectResponse.Release;
                case UIMode.AllButton:
                    _mouseMode = UIMode.None;
                    sender.Refresh();
                    return GH_ObjectResponse.Release;
                case UIMode.NoneButton:
                    _mouseMode = UIMode.None;
                    sender.Refresh();
                    return GH_ObjectResponse.Release;
                case UIMode.RefreshButton:
                    _mouseMode = UIMode.None;
                    sender.Refresh();
                    return GH_ObjectResponse.Release;
                default:
                    return base.RespondToMouseUp(sender, e);
            }
        }
    }
}
