using System;
using System.Drawing;
using System.Linq;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Xunit;

// The host's documents, canvas and events are process-wide, as in Rhino, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SpacePlanner.Tests
{
    /// <summary>
    /// The host's side of a test: an open drawing, a Grasshopper document and its canvas. Disposing
    /// removes every object from the Grasshopper document, so no component hears later tests.
    /// </summary>
    public sealed class Host : IDisposable
    {
        public Host(string drawingName = "plan.3dm")
        {
            Doc = RhinoDoc.Open(drawingName);
            Canvas = new GH_Canvas { Document = GhDoc };
            Instances.ActiveCanvas = Canvas;
        }

        public RhinoDoc Doc { get; }
        public GH_Document GhDoc { get; } = new GH_Document();
        public GH_Canvas Canvas { get; }

        /// <summary>Adds a layer by full path ("Walls::Inner"); its parent must exist.</summary>
        public Layer Layer(string fullPath)
        {
            int split = fullPath.LastIndexOf("::", StringComparison.Ordinal);
            var layer = new Layer { Name = split < 0 ? fullPath : fullPath.Substring(split + 2) };
            if (split >= 0)
                layer.ParentLayerId = Doc.Layers.First(l => l.FullPath == fullPath.Substring(0, split)).Id;
            return Doc.Layers.FindIndex(Doc.Layers.Add(layer));
        }

        /// <summary>Draws a line or polyline on the layer.</summary>
        public Guid Curve(Layer layer, params double[] xy)
        {
            var points = Enumerable.Range(0, xy.Length / 2).Select(i => new Point3d(xy[2 * i], xy[2 * i + 1], 0)).ToArray();
            Curve curve = points.Length == 2 ? (Curve)new LineCurve(points[0], points[1]) : new PolylineCurve(points);
            return Doc.Objects.AddCurve(curve, new ObjectAttributes { LayerIndex = layer.Index });
        }

        /// <summary>Places the object on the canvas at this point, solves it and paints the canvas.</summary>
        public T Place<T>(T obj, float x = 0, float y = 0) where T : IGH_DocumentObject
        {
            if (obj.Attributes == null) obj.CreateAttributes();
            obj.Attributes.Pivot = new PointF(x, y);
            GhDoc.AddObject(obj, true);
            Canvas.Refresh();
            return obj;
        }

        public void Dispose()
        {
            foreach (var obj in GhDoc.Objects.ToList()) GhDoc.RemoveObject(obj, false);
        }
    }
}
