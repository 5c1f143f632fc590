/*
 * Display conduit that draws the room edit mode in Rhino viewports. It starts disabled and reads
 * rooms and picked room ids from the Core_RoomGen it was built with. In each standard modeling
 * viewport it draws an orange frame with a selection count, an X at every room's label origin, and
 * a highlight for each picked room.
 */
using Rhino.Display;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace SpacePlanner
{
    public class Conduit_RoomGen : DisplayConduit
    {
        private Core_RoomGen _core { get; set; }

        public Conduit_RoomGen(Core_RoomGen core)
        {
            this._core = core;
            this.Enabled = false;
        }

        protected override void DrawForeground(DrawEventArgs e)
        {
            base.DrawForeground(e);

            // Only standard modeling viewports get any of this drawing.
            if (e.Viewport.ViewportType == Rhino.Display.ViewportType.StandardModelingViewport)
            {
                // Draw Frame for Mouse UI Mode
                DrawModeFrame(e, _core.PickedRoomIds.Count);

                // Draw label points
                foreach (GH_Room rm in _core.Rooms)
                {
                    e.Display.DrawPoint(rm.RM_LabelOrigin, Rhino.Display.PointStyle.X, 6, Color.OrangeRed);
                }

                // Draw picked rooms
                if (_core.PickedRoomIds != null && _core.PickedRoomIds.Count > 0)
                {
                    foreach (var id in _core.PickedRoomIds)
                    {
                        // First throws if a picked id has no matching room, so every picked id
                        // must belong to a room in the core's list.
                        var rm = _core.Rooms.First(x => x.RM_Id == id);
                        DrawHighlightedRoom(rm, e);

                    }

                }
            }
        }

        // Draw Highlighted room
        private void DrawHighlightedRoom(GH_Room room, DrawEventArgs e)
        {
            // The label text is drawn only when visible, but its bounding box is always drawn.
            if (room.IsLabelVisible)
            {
                e.Display.DrawText(room.RM_Label.Value, Color.DarkBlue);
            }

            e.Display.DrawBox(room.RM_Label.Boundingbox, Color.DarkBlue);

            var crv = new List<Rhino.Geometry.Curve>();
            // Collects the hatch's inner (false) and outer (true) boundaries so rooms with holes
            // are outlined completely.
            crv.AddRange(room.RM_Hatch.Value.Get3dCurves(false));
            crv.AddRange(room.RM_Hatch.Value.Get3dCurves(true));

            foreach (var item in crv)
            {
                e.Display.DrawCurve(item, Color.OrangeRed, 3);

            }
        }

        /// <summary>
        /// The viewport border has a fully transparent fill, so only its 6-pixel outline shows. The
        /// fixed 230 by 50 pixel box at the top-left is filled and holds both text lines, at y 22
        /// and y 35.
        /// </summary>
        private void DrawModeFrame(DrawEventArgs e, int pickedCount)
        {
            // Border
            e.Display.Draw2dRectangle(e.Viewport.Bounds, Color.OrangeRed, 6,
                          Color.FromArgb(0, Color.White));

            e.Display.Draw2dRectangle(
                new Rectangle(0, 0, 230, 50),
                Color.OrangeRed,
                1,
                Color.OrangeRed);

            // Message
            string message = string.Format("Select label(s) to change room name or color.");
            string pickedCountMessage = string.Format("Room(s) selected: {0}", pickedCount);
            e.Display.Draw2dText(message, Color.White, new Rhino.Geometry.Point2d(5, 22), false, 12, "Arial Narrow");

            e.Display.Draw2dText(pickedCountMessage, Color.White, new Rhino.Geometry.Point2d(5, 35), false, 12, "Arial Narrow");

        }
    }
}
