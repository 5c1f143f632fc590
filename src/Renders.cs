/*
 * Static GDI+ helpers that draw the parts of custom Grasshopper canvas widgets: a check box, down
 * and right arrow glyphs, capsule text and refresh buttons, translucent region fills and outlines,
 * and a scroll bar thumb. The glyph methods place a few points at fixed pixel offsets around the
 * rounded centre of the given bounds and pass them to RenderPolyline, which fills, highlights and
 * outlines the polygon. Region and scroll-bar drawing fade with the canvas zoom values GH_Canvas
 * exposes. The class has no fields, and each method disposes the brushes, pens, paths and capsules
 * it creates.
 */
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace SpacePlanner
{
    public class Renders
    {
        /// <summary>
        /// Fills the bounds white, adds a shadow, then draws a black outline over it, and finally
        /// the mark chosen by the flag. Any flag other than CheckedAll or CheckedSome leaves the
        /// box empty.
        /// </summary>
        public static void RenderCheckBox(
        GH_Canvas canvas, Graphics graphics,
          RectangleF bounds, CheckFlag checkBoxFlag)
        {
            SolidBrush boxBrush = new SolidBrush(Color.White);
            graphics.FillRectangle(boxBrush, bounds);
            GH_GraphicsUtil.ShadowRectangle(graphics, GH_Convert.ToRectangle(bounds), 5, 50);
            Pen outlinePen = new Pen(Color.Black);
            graphics.DrawRectangle(outlinePen, GH_Convert.ToRectangle(bounds));
            outlinePen.Dispose();
            boxBrush.Dispose();

            switch (checkBoxFlag)
            {
                case CheckFlag.CheckedAll:
                    Renders.RenderCheckAllMark(canvas, graphics, bounds, Color.Black);
                    break;
                case CheckFlag.CheckedSome:
                    Renders.RenderCheckSomeMark(canvas, graphics, bounds, Color.Black);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Draws a filled 10-pixel square around the centre of the bounds. For bounds at X 10 with
        /// Width 16, centerX is 18 and the square spans 13 to 23. Convert.ToInt32 rounds halves to
        /// even, so a centre of 10.5 becomes 10.
        /// </summary>
        public static void RenderCheckSomeMark(
          GH_Canvas canvas, Graphics graphics,
          RectangleF bounds, Color color)
        {
            int centerX = System.Convert.ToInt32(bounds.X + 0.5f * bounds.Width);
            int centerY = System.Convert.ToInt32(bounds.Y + 0.5f * bounds.Height);
            PointF[] points = new PointF[4]
            {
          new PointF((centerX - 5), (centerY - 5)),
          new PointF((centerX - 5), (centerY + 5)),
          new PointF((centerX + 5), (centerY + 5)),
          new PointF((centerX + 5), (centerY - 5))
            };
            Renders.RenderPolyline(canvas, graphics, points, color);
        }
        /// <summary>
        /// The six points form a thick chevron that points down. It spans about ±6.8 pixels across,
        /// and its outer tip sits 4 pixels below the centre while its inner notch sits at the
        /// centre.
        /// </summary>
        public static void RenderDownArrow(
          GH_Canvas canvas, Graphics graphics,
          RectangleF bounds, Color color)
        {
            int centerX = System.Convert.ToInt32(bounds.X + 0.5f * bounds.Width);
            int centerY = System.Convert.ToInt32(bounds.Y + 0.5f * bounds.Height);
            PointF[] points = new PointF[6]
            {
          new PointF(centerX - 6.8384557f, centerY - 0.5589704f),
          new PointF(centerX + 0.0f, centerY + 4f),
          new PointF(centerX + 6.8384557f, centerY - 0.5589704f),
          new PointF(centerX + 4.992302f, centerY - 3.3282013f),
          new PointF(centerX + 0.0f, centerY + 0.0f),
          new PointF(centerX - 4.992302f, centerY - 3.3282013f)
            };
            Renders.RenderPolyline(canvas, graphics, points, color);
        }
        /// <summary>
        /// Uses the same six offsets as RenderDownArrow with X and Y swapped, which turns the
        /// chevron so that it points right, with its tip 4 pixels right of the centre.
        /// </summary>
        public static void RenderRightArrow(
          GH_Canvas canvas, Graphics graphics,
          RectangleF bounds, Color color)
        {
            int centerX = System.Convert.ToInt32(bounds.X + 0.5f * bounds.Width);
            int centerY = System.Convert.ToInt32(bounds.Y + 0.5f * bounds.Height);
            PointF[] points = new PointF[6]
            {
          new PointF(centerX - 0.5589704f, centerY + 6.8384557f),
          new PointF(centerX + 4f, centerY + 0.0f),
          new PointF(centerX - 0.5589704f, centerY - 6.8384557f),
          new PointF(centerX - 3.3282013f, centerY - 4.992302f),
          new PointF(centerX + 0.0f, centerY + 0.0f),
          new PointF(centerX - 3.3282013f, centerY + 4.992302f)
            };
            Renders.RenderPolyline(canvas, graphics, points, color);
        }

        private static void RenderCheckAllMark(
          GH_Canvas canvas, Graphics graphics,
          RectangleF bounds, Color color)
        {
            // The tick spans -6.5 to +9.5 around tickX. Moving tickX 2px left makes that span -8.5
            // to +7.5 around the true centre.
            int tickX = System.Convert.ToInt32(bounds.X + 0.5f * bounds.Width) - 2;
            int centerY = System.Convert.ToInt32(bounds.Y + 0.5f * bounds.Height);
            // Walked in order, the points trace a tick: a short arm rising to the left and a long
            // arm rising to the right, meeting at the lowest point 6 pixels below the centre.
            PointF[] points = new PointF[6]
            {
          new PointF((tickX), (centerY)),
          new PointF((tickX - 3.5f), (centerY - 3.5f)),
          new PointF((tickX - 6.5f), (centerY - 0.5f)),
          new PointF((tickX), (centerY + 6f)),
          new PointF((tickX + 9.5f), (centerY - 3.5f)),
          new PointF((tickX + 6.5f), (centerY - 6.5f))
            };
            Renders.RenderPolyline(canvas, graphics, points, color);
        }
        /// <summary>
        /// A pressed button uses the Hidden palette with square corners. An unpressed button uses
        /// the Normal palette with a corner radius of 5. The grips are drawn before the capsule
        /// body, and locked is passed on to the capsule's Render. The capsule is disposed once
        /// drawn.
        /// </summary>
        public static void RenderTextButton(
          GH_Canvas canvas, Graphics graphics,
          string text, Rectangle bounds,
          bool locked, bool buttonDown)
        {
            GH_Palette gh_Palette = GH_Palette.Normal;
            int cornerRadius = 0;
            if (buttonDown)
            {
                gh_Palette = GH_Palette.Hidden;
                cornerRadius = 0;
            }
            else
            {
                gh_Palette = GH_Palette.Normal;
                cornerRadius = 5;
            }
            GH_Capsule ghCapsule = GH_Capsule.CreateCapsule(bounds, gh_Palette, 1, cornerRadius);
            ghCapsule.RenderEngine.RenderGrips(graphics);
            ghCapsule.TextOrientation = GH_Orientation.horizontal_center;
            ghCapsule.Font = GH_FontServer.ConsoleAdjusted;
            ghCapsule.Text = text;
            ghCapsule.Render(graphics, false, locked, false);
            ghCapsule.Dispose();
        }
        public static void RenderRefreshButton(
          GH_Canvas canvas, Graphics graphics,
          Rectangle bounds, bool locked, bool buttonDown)
        {
            GH_Palette gh_Palette = GH_Palette.Normal;
            int cornerRadius = 0;
            if (buttonDown)
            {
                gh_Palette = GH_Palette.Hidden;
                cornerRadius = 0;
            }
            else
            {
                gh_Palette = GH_Palette.Normal;
                cornerRadius = 5;
            }
            GH_Capsule ghCapsule = GH_Capsule.CreateCapsule(bounds, gh_Palette, 1, cornerRadius);
            ghCapsule.RenderEngine.RenderGrips(graphics);
            ghCapsule.Render(graphics, false, locked, false);
            ghCapsule.Dispose();
            int centerX = System.Convert.ToInt32(bounds.X + 0.5f * bounds.Width);
            // The icon centre sits 1 pixel below the button centre. For bounds (0,0,30,20),
            // centerX is 15, centerY is 11, and the icon square is (8,4,14,14). The icon is filled
            // white after the capsule, so it lies on top.
            int centerY = System.Convert.ToInt32(bounds.Y + 0.5f * bounds.Height + 1);
            Rectangle rec = new Rectangle(centerX - 7, centerY - 7, 14, 14);
            SolidBrush iconBrush = new SolidBrush(Color.White);
            GraphicsPath refreshButtonShape = Renders.RefreshButtonShape(rec);
            graphics.FillPath(iconBrush, refreshButtonShape);
            iconBrush.Dispose();
            refreshButtonShape.Dispose();
        }
        /// <summary>
        /// Reads points[0] before the loop, so the array must hold at least one point. The bounding
        /// box of the points sets the gradient extent.
        /// </summary>
        private static void RenderPolyline(
          GH_Canvas canvas, Graphics graphics,
          PointF[] points, Color color)
        {
            int fade = GH_Canvas.ZoomFadeMedium;
            float minX = points[0].X;
            float maxX = minX;
            float minY = points[0].Y;
            float maxY = minY;
            for (int index = 1; index < points.Length; ++index)
            {
                minX = System.Math.Min(minX, points[index].X);
                maxX = System.Math.Max(maxX, points[index].X);
                minY = System.Math.Min(minY, points[index].Y);
                maxY = System.Math.Max(maxY, points[index].Y);
            }
            RectangleF gradientBounds = RectangleF.FromLTRB(minX, minY, maxX, maxY);
            // Inflating by 1 pixel each way keeps the gradient rectangle from having zero width or
            // height when all points share an X or a Y, which LinearGradientBrush does not accept.
            gradientBounds.Inflate(1f, 1f);
            LinearGradientBrush fillBrush = new LinearGradientBrush(gradientBounds, color, GH_GraphicsUtil.OffsetColour(color, 50), LinearGradientMode.Vertical);
            fillBrush.WrapMode = WrapMode.TileFlipXY;
            graphics.FillPolygon(fillBrush, points);
            fillBrush.Dispose();
            // The highlight is drawn only when the medium zoom fade is above zero, with white at
            // half the fade's alpha running to transparent. The CompoundArray {0, 0.5} draws just
            // one half of the 3-pixel pen width. The 1-pixel outline comes last so it stays on top
            // of the fill and the highlight.
            if (fade > 0)
            {
                Color highlightColor = Color.FromArgb(System.Convert.ToInt32(0.5 * fade), Color.White);
                Color transparentColor = Color.FromArgb(0, Color.White);
                LinearGradientBrush highlightBrush = new LinearGradientBrush(gradientBounds, highlightColor, transparentColor, LinearGradientMode.Vertical);
                highlightBrush.WrapMode = WrapMode.TileFlipXY;
                Pen highlightPen = new Pen(highlightBrush, 3f);
                highlightPen.LineJoin = LineJoin.Round;
                highlightPen.CompoundArray = new float[2] { 0.0f, 0.5f };
                graphics.DrawPolygon(highlightPen, points);
                highlightBrush.Dispose();
                highlightPen.Dispose();
            }
            Pen outlinePen = new Pen(color, 1f);
            outlinePen.LineJoin = LineJoin.Round;
            graphics.DrawPolygon(outlinePen, points);
            outlinePen.Dispose();
        }
        public static void RenderRegionFill(
          Graphics graphics, Rectangle rec)
        {
            // At a fade of 255, alpha is 150. A fade of 7 gives 4, so nothing is drawn, while a
            // fade of 8 gives 5, which is drawn.
            int alpha = System.Convert.ToInt32(150.0 * GH_Canvas.ZoomFadeLow / byte.MaxValue);
            if (alpha < 5)
                return;
            SolidBrush fillBrush = new SolidBrush(Color.FromArgb(alpha, Color.White));
            graphics.FillRectangle(fillBrush, rec);
            fillBrush.Dispose();
        }

        public static void RenderRegionOutline(
          Graphics graphics, Rectangle rec)
        {
            // The shadow needs shadowFade > 5, which means a fade of at least 28. At fade 255,
            // shadowFade is 50 and the shadow alpha is 10. The outline is always drawn, with alpha
            // equal to the fade.
            int shadowFade = System.Convert.ToInt32(50.0 * GH_Canvas.ZoomFadeLow / byte.MaxValue);
            if (shadowFade > 5)
            {
                // Example: a fade of 128 gives a shadowFade of 25, which gives a shadow alpha of
                // 5.
                int alpha = System.Convert.ToInt32(50.0 * shadowFade / byte.MaxValue);
                GH_GraphicsUtil.ShadowRectangle(graphics, rec, 10, alpha);
            }
            Pen outlinePen = new Pen(Color.FromArgb(GH_Canvas.ZoomFadeLow, Color.Black));
            graphics.DrawRectangle(outlinePen, rec);
            outlinePen.Dispose();
        }

        /// <summary>
        /// Builds a ring from two concentric 270-degree arcs, the inner one inset by 3 pixels,
        /// joined by an arrowhead near the top and a short line on the left. The fixed offsets of 7
        /// and 3 match the arcs only for the 14-pixel square that RenderRefreshButton passes.
        /// Callers must dispose the returned path.
        /// </summary>
        private static GraphicsPath RefreshButtonShape(Rectangle rec)
        {
            GraphicsPath path = new GraphicsPath();
            int size = rec.Width;
            path.AddArc(rec.Left + 3, rec.Top + 3, size - 6, size - 6, -90f, 270f);
            PointF point = new PointF((rec.Left + 7), (rec.Top + 3));
            path.AddLine(point, new PointF(point.X, point.Y + 2.5f));
            path.AddLine(new PointF(point.X, point.Y + 2.5f), new PointF(point.X - 3f, point.Y - 1.5f));
            path.AddLine(new PointF(point.X - 3f, point.Y - 1.5f), new PointF(point.X, point.Y - 5.5f));
            path.AddLine(new PointF(point.X, point.Y - 5.5f), new PointF(point.X, point.Y - 3.0f));
            path.AddArc(rec.Left, rec.Top, size, size, -90f, 270f);
            path.AddLine(new PointF((rec.X), (rec.Y + 7)), new PointF((rec.X + 3), (rec.Y + 7)));
            path.CloseAllFigures();
            return path;
        }

        /// <summary>
        /// Makes a capsule from a top half-circle and a bottom half-circle, each as wide as the
        /// rectangle and inset 1 pixel from its ends. CloseAllFigures joins them with straight
        /// sides.
        /// </summary>
        private static GraphicsPath ScrollBarShape(Rectangle rec)
        {
            GraphicsPath path = new GraphicsPath();
            int width = rec.Width;
            path.AddArc(rec.Left, rec.Top + 1, width, width, 180f, 180f);
            path.AddArc(rec.Left, rec.Bottom - (width + 1), width, width, 0.0f, 180f);
            path.CloseAllFigures();
            return path;
        }

        /// <summary>
        /// Returns false only when the content is more than 10 pixels shorter than the board. With
        /// a board of 200, content of 185 hides the bar, while content of 190 shows it.
        /// </summary>
        public static bool ScrollBarIsVisible(
          Rectangle boardBounds,
          Rectangle extendedBoardBounds)
        {
            if (extendedBoardBounds.Height + 10 < boardBounds.Height)
                return false;
            return true;
        }
        public static Rectangle RenderScrollBar(
          GH_Canvas canvas, bool visible, int barWidth,
          Rectangle boardBounds,
          Rectangle extendedBoardBounds,
          float scrollRatio)
        {
            // Returns Rectangle.Empty, with nothing drawn, when zoomed out below 0.5 or when not
            // visible.
            if (canvas.Viewport.Zoom < 0.5 || !visible)
                return Rectangle.Empty;
            // The alpha comes from BlendInteger over the same 10-pixel band that
            // ScrollBarIsVisible uses, with end values of 100 and 0.
            int alpha = GH_GraphicsUtil.BlendInteger(extendedBoardBounds.Height, extendedBoardBounds.Height + 10, 100, 0, boardBounds.Height);
            Rectangle track = Rectangle.FromLTRB(boardBounds.Right - barWidth - 1, boardBounds.Top, boardBounds.Right - 1, boardBounds.Bottom);
            Color color = Color.FromArgb(alpha, Color.Black);
            // The thumb height is the track height scaled by how much of the content fits. A track
            // of 200 with content of 400 gives 100, and content no taller than the track gives the
            // full 200. The next line raises this to at least twice barWidth.
            int height = System.Convert.ToInt32(track.Height * (double)track.Height / System.Math.Max(extendedBoardBounds.Height, track.Height));
            int thumbLength = System.Math.Max(height, 2 * barWidth);
            // The free travel of the track times scrollRatio places the thumb. A track of 200, a
            // thumb of 100 and a ratio of 0.25 put its top 25 pixels down. The thumb is drawn on
            // canvas.Graphics, and its rectangle is returned.
            Rectangle thumb = new Rectangle(track.Left, track.Top + System.Convert.ToInt32((track.Height - thumbLength) * (double)scrollRatio), barWidth, thumbLength);
            SolidBrush solidBrush = new SolidBrush(color);
            GraphicsPath scrollBarShape = Renders.ScrollBarShape(thumb);
            canvas.Graphics.FillPath(solidBrush, scrollBarShape);
            solidBrush.Dispose();
            scrollBarShape.Dispose();
            return thumb;
        }
    }
}
