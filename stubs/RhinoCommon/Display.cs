// Stand-in for the host: Rhino.Display, Rhino.UI and Rhino.Input. There is no real viewport
// renderer: a view is a top view of world XY with a pixel mapping, a display pipeline records what
// it is asked to draw, and the host side raises the mouse and redraw events.
using System;
using System.Collections.Generic;
using System.Drawing;
using Point = System.Drawing.Point;
using System.Linq;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input.Custom;

namespace Rhino.Display
{
    public enum ViewportType { StandardModelingViewport = 0, PageViewMainViewport = 1, DetailViewport = 2 }
    public enum PointStyle { Simple = 0, ControlPoint = 1, RoundControlPoint = 2, X = 7 }

    public class DisplayMaterial
    {
        public DisplayMaterial() { Diffuse = Color.White; }
        public DisplayMaterial(Color diffuse) { Diffuse = diffuse; }
        public Color Diffuse { get; set; }
    }

    /// <summary>One drawing call the pipeline was asked to make.</summary>
    public class DisplayRecord
    {
        public string Kind { get; internal set; }
        public Color Color { get; internal set; }
        public Color Color2 { get; internal set; }
        public object Geometry { get; internal set; }
        public string Text { get; internal set; }
        public int Thickness { get; internal set; }
    }

    /// <summary>Records every drawing call instead of rendering it.</summary>
    public class DisplayPipeline
    {
        public List<DisplayRecord> Records { get; } = new List<DisplayRecord>();
        private void Add(string kind, Color color, object geometry, string text = null, int thickness = 1, Color color2 = default(Color)) =>
            Records.Add(new DisplayRecord { Kind = kind, Color = color, Geometry = geometry, Text = text, Thickness = thickness, Color2 = color2 });

        public void DrawCurve(Curve curve, Color color) => Add("Curve", color, curve);
        public void DrawCurve(Curve curve, Color color, int thickness) => Add("Curve", color, curve, null, thickness);
        public void DrawLine(Line line, Color color) => Add("Line", color, line);
        public void DrawHatch(Hatch hatch, Color hatchColor, Color boundaryColor) => Add("Hatch", hatchColor, hatch, null, 1, boundaryColor);
        public void DrawText(TextEntity text, Color color) => Add("Text", color, text, text.PlainText);
        public void DrawPoint(Point3d point, PointStyle style, int radius, Color color) => Add("Point", color, point, style.ToString(), radius);
        public void DrawBox(BoundingBox box, Color color) => Add("Box", color, box);
        public void Draw2dRectangle(Rectangle rectangle, Color strokeColor, int thickness, Color fillColor) =>
            Add("2dRectangle", strokeColor, rectangle, null, thickness, fillColor);
        public void Draw2dText(string text, Color color, Point2d screenCoordinate, bool middleJustified, int height, string fontface) =>
            Add("2dText", color, screenCoordinate, text, height);
    }

    public class DrawEventArgs : EventArgs
    {
        internal DrawEventArgs(DisplayPipeline display, RhinoViewport viewport, RhinoDoc doc)
        {
            Display = display; Viewport = viewport; RhinoDoc = doc;
        }
        public DisplayPipeline Display { get; }
        public RhinoViewport Viewport { get; }
        public RhinoDoc RhinoDoc { get; }
    }

    /// <summary>Draws into every view while enabled.</summary>
    public abstract class DisplayConduit
    {
        internal static readonly List<DisplayConduit> Active = new List<DisplayConduit>();
        private bool _enabled;
        public bool Enabled
        {
            get => _enabled;
            set
            {
                _enabled = value;
                Active.Remove(this);
                if (value) Active.Add(this);
            }
        }
        protected virtual void DrawForeground(DrawEventArgs e) { }
        internal void Draw(DrawEventArgs e) => DrawForeground(e);
    }

    public class RhinoView
    {
        internal RhinoView(RhinoDoc doc, string name)
        {
            Document = doc;
            MainViewport = new RhinoViewport(this, name);
        }
        public RhinoDoc Document { get; }
        public RhinoViewport MainViewport { get; }
        public RhinoViewport ActiveViewport => MainViewport;
        /// <summary>Host side: what the last redraw drew.</summary>
        public DisplayPipeline LastFrame { get; private set; } = new DisplayPipeline();
        public bool IsClosed { get; private set; }
        internal void Close() { IsClosed = true; }
        public void Redraw()
        {
            if (IsClosed) return;
            var pipeline = new DisplayPipeline();
            foreach (var conduit in DisplayConduit.Active.ToList())
                conduit.Draw(new DrawEventArgs(pipeline, MainViewport, Document));
            LastFrame = pipeline;
        }
    }

    /// <summary>A parallel top view: world X to the right, world Y up, Scale world units per pixel
    /// about the world point Target at the centre of the client area.</summary>
    public class RhinoViewport
    {
        internal RhinoViewport(RhinoView parent, string name) { ParentView = parent; Name = name; }
        public RhinoView ParentView { get; }
        public string Name { get; }
        public ViewportType ViewportType => ViewportType.StandardModelingViewport;
        public Size Size { get; set; } = new Size(800, 600);
        public Rectangle Bounds => new Rectangle(Point.Empty, Size);
        public Point3d Target { get; set; } = Point3d.Origin;
        public double Scale { get; set; } = 0.1;
        /// <summary>Pixels around a point pick.</summary>
        public int PickRadius { get; set; } = 3;

        /// <summary>The line through the pixel, from above the construction plane to below it.</summary>
        public Line ClientToWorld(Point clientPoint)
        {
            double x = (clientPoint.X - Size.Width / 2.0) * Scale + Target.X;
            double y = (Size.Height / 2.0 - clientPoint.Y) * Scale + Target.Y;
            return new Line(new Point3d(x, y, 1000), new Point3d(x, y, -1000));
        }
        /// <summary>World to pick space, where the pick region around the pixel is [-1,1] in x and y.</summary>
        public Transform GetPickTransform(Point clientPoint) =>
            GetPickTransform(new Rectangle(clientPoint.X - PickRadius, clientPoint.Y - PickRadius, 2 * PickRadius, 2 * PickRadius));
        public Transform GetPickTransform(Rectangle clientPickRectangle)
        {
            // client x = (X - Tx)/s + W/2 ; client y = H/2 - (Y - Ty)/s ; pick = 2 (client - corner)/size - 1
            var r = clientPickRectangle;
            double w = Math.Max(r.Width, 1), h = Math.Max(r.Height, 1);
            var t = Transform.Identity;
            t[0, 0] = 2 / (Scale * w);
            t[0, 3] = 2 * (Size.Width / 2.0 - Target.X / Scale - r.X) / w - 1;
            t[1, 1] = 2 / (Scale * h);
            t[1, 3] = -(2 * (Size.Height / 2.0 + Target.Y / Scale - r.Y) / h - 1);
            t[2, 2] = 0;
            return t;
        }
    }
}

namespace Rhino.Input.Custom
{
    public enum PickStyle { None = 0, PointPick = 1, WindowPick = 2, CrossingPick = 3 }

    public delegate bool GetObjectGeometryFilter(RhinoObject rhObject, GeometryBase geometry, ComponentIndex componentIndex);

    /// <summary>Tests boxes against the pick region given by a pick transform.</summary>
    public class PickContext : IDisposable
    {
        private Transform _xform = Transform.Identity;
        public Rhino.Display.RhinoView View { get; set; }
        public PickStyle PickStyle { get; set; }
        public void SetPickTransform(Transform transform) { _xform = transform; }
        /// <summary>True when the box touches the pick region; boxCompletelyInFrustum when it lies
        /// wholly inside.</summary>
        public bool PickFrustumTest(BoundingBox box, out bool boxCompletelyInFrustum)
        {
            boxCompletelyInFrustum = false;
            if (!box.IsValid) return false;
            var c = box.GetCorners().Select(p => _xform * p).ToArray();
            double x0 = c.Min(p => p.X), x1 = c.Max(p => p.X), y0 = c.Min(p => p.Y), y1 = c.Max(p => p.Y);
            bool hit = x0 <= 1 && x1 >= -1 && y0 <= 1 && y1 >= -1;
            boxCompletelyInFrustum = hit && x0 >= -1 && x1 <= 1 && y0 >= -1 && y1 <= 1;
            return hit;
        }
        public void Dispose() { }
    }
}

namespace Rhino.Input
{
    /// <summary>The host's object prompts. The stand-in takes the objects selected in the active
    /// document, in selection order, that pass the filter.</summary>
    public static class RhinoGet
    {
        private static RhinoObject[] Picked(GetObjectGeometryFilter filter)
        {
            var doc = RhinoDoc.ActiveDoc;
            if (doc == null) return new RhinoObject[0];
            return doc.Objects.GetSelectedObjects(false, false)
                .Where(o => filter == null || filter(o, o.Geometry, ComponentIndex.Unset)).ToArray();
        }
        public static Rhino.Commands.Result GetOneObject(string prompt, bool acceptNothing, GetObjectGeometryFilter filter, out ObjRef rhObject)
        {
            var picked = Picked(filter);
            rhObject = picked.Length > 0 ? new ObjRef(picked[0].Document, picked[0].Id) : null;
            return rhObject != null ? Rhino.Commands.Result.Success : (acceptNothing ? Rhino.Commands.Result.Nothing : Rhino.Commands.Result.Cancel);
        }
        public static Rhino.Commands.Result GetMultipleObjects(string prompt, bool acceptNothing, GetObjectGeometryFilter filter, out ObjRef[] rhObjects)
        {
            var picked = Picked(filter);
            rhObjects = picked.Length > 0 ? picked.Select(o => new ObjRef(o.Document, o.Id)).ToArray() : null;
            return rhObjects != null ? Rhino.Commands.Result.Success : (acceptNothing ? Rhino.Commands.Result.Nothing : Rhino.Commands.Result.Cancel);
        }
    }
}

namespace Rhino.UI
{
    public enum MouseButton { None = 0, Left = 1, Right = 2, Middle = 4, XButton1 = 8, XButton2 = 16 }

    public class MouseCallbackEventArgs : EventArgs
    {
        internal MouseCallbackEventArgs(Rhino.Display.RhinoView view, Point point, MouseButton button)
        {
            View = view; ViewportPoint = point; MouseButton = button;
        }
        public Rhino.Display.RhinoView View { get; }
        public Point ViewportPoint { get; }
        public MouseButton MouseButton { get; }
        public bool Cancel { get; set; }
    }

    /// <summary>Receives the mouse events of every view while enabled.</summary>
    public abstract class MouseCallback
    {
        private static readonly List<MouseCallback> Active = new List<MouseCallback>();
        private bool _enabled;
        public bool Enabled
        {
            get => _enabled;
            set
            {
                _enabled = value;
                Active.Remove(this);
                if (value) Active.Add(this);
            }
        }
        protected virtual void OnMouseDown(MouseCallbackEventArgs e) { }
        protected virtual void OnMouseMove(MouseCallbackEventArgs e) { }
        protected virtual void OnMouseUp(MouseCallbackEventArgs e) { }
        protected virtual void OnEndMouseUp(MouseCallbackEventArgs e) { }

        /// <summary>Host side: a button went down over the view at this pixel.</summary>
        public static void RaiseMouseDown(Rhino.Display.RhinoView view, Point point, MouseButton button)
        {
            foreach (var c in Active.ToList()) c.OnMouseDown(new MouseCallbackEventArgs(view, point, button));
        }
        /// <summary>Host side: the mouse moved with this button held (None: no button).</summary>
        public static void RaiseMouseMove(Rhino.Display.RhinoView view, Point point, MouseButton button)
        {
            foreach (var c in Active.ToList()) c.OnMouseMove(new MouseCallbackEventArgs(view, point, button));
        }
        /// <summary>Host side: the button was released.</summary>
        public static void RaiseMouseUp(Rhino.Display.RhinoView view, Point point, MouseButton button)
        {
            foreach (var c in Active.ToList()) c.OnMouseUp(new MouseCallbackEventArgs(view, point, button));
            foreach (var c in Active.ToList()) c.OnEndMouseUp(new MouseCallbackEventArgs(view, point, button));
        }
    }
}
