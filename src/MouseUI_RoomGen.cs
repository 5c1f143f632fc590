/*
 * Routes Rhino viewport mouse events to a Core_RoomGen instance: a left press decides whether a
 * room was picked, left-button movement then drags that room's label or makes a window selection,
 * and movement with no button reports hovering. On left release it clears the selection, applies
 * attribute edits, resets its flags and re-runs the owning Grasshopper component. IsRoomPicked and
 * IsDragging carry state across one press-move-release gesture.
 */
using Rhino.UI;

namespace SpacePlanner
{
    public class MouseUI_RoomGen: MouseCallback
    {
        private Core_RoomGen _core { get; set; }
        public bool IsRoomPicked { get; set; }
        public bool IsDragging { get; set; }
        public MouseUI_RoomGen(Core_RoomGen core): base()
        {
            _core = core;
            // Starts disabled; no event is forwarded until a caller sets Enabled to true.
            this.Enabled = false;
        }
        protected override void OnMouseDown(MouseCallbackEventArgs e)
        {
            switch (e.MouseButton)
            {
                case MouseButton.Left:
                    IsRoomPicked = _core.MouseUI_IsRoomPickedWhenMouseDown(e);
                    break;
                default:
                    break;
            }
        }

        protected override void OnMouseMove(MouseCallbackEventArgs e)
        {
            switch (e.MouseButton)
            {
                case MouseButton.None:
                    _core.MouseUI_MouseHoverOver(e);
                    break;
                case MouseButton.Left:
                    if(IsRoomPicked)
                    {
                        IsDragging = _core.MouseUI_DragPickedRoomLabel(e);
                    }
                    else
                    {
                        _core.MouseUI_WindowSelection(e);
                    }
                    break;
                default:
                    break;
            }
        }

        protected override void OnEndMouseUp(MouseCallbackEventArgs e)
        {
            switch (e.MouseButton)
            {
                case MouseButton.Left:
                    _core.Doc.Objects.UnselectAll();
                    // Passes true only when no drag succeeded during the gesture, since IsDragging
                    // holds the last drag result.
                    _core.MouseUI_EditRoomAttributes(!IsDragging);
                    IsRoomPicked = false;
                    // Both flags are cleared before the re-solve so the next gesture starts from a
                    // fresh state.
                    IsDragging = false;
                    _core.SolutionFlag = SolutionAccessFlag.MouseUIComplete;
                    _core.Component.ExpireSolution(true);
                    break;
                default:
                    break;
            }
        }
    }
}
