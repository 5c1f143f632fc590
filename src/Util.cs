using System.Drawing;
using Rhino;

namespace SpacePlanner
{
    /// <summary>
    /// Shared names and helpers: the toolbar tab every component and parameter is listed under,
    /// the trace line to the Rhino command line, and rounding of canvas coordinates.
    /// </summary>
    public static class Util
    {
        public static string Category => "SpacePlanner";
        public static string Subcategory => "Space Planning";

        public static void WriteLine(string format, params object[] args) => RhinoApp.WriteLine(format, args);

        /// <summary>
        /// Canvas coordinates are fractional; hit tests against the integer UI rectangles use the
        /// nearest whole pixel.
        /// </summary>
        public static Rectangle ToRectangle(this RectangleF rectangle) => Rectangle.Round(rectangle);
        public static Point ToPoint(this PointF point) => Point.Round(point);
    }
}
