// Stand-in for the host: Grasshopper.Kernel.GH_Convert. Curves are encoded as bytes (whether it
// is a polycurve, then the vertices of each piece) and decoded back into lines and polylines
// through the same vertices.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Rhino.Geometry;
using Rhino.Runtime;

namespace Grasshopper.Kernel
{
    public static class GH_Convert
    {
        public static Rectangle ToRectangle(RectangleF rectangle) => Rectangle.Round(rectangle);

        /// <summary>Encodes a curve: its segments (one for a line or polyline), each as its vertices.</summary>
        public static byte[] CommonObjectToByteArray(CommonObject obj)
        {
            if (!(obj is Curve curve)) return null;
            var segments = new List<Curve>();
            if (curve is PolyCurve pc)
                for (int i = 0; i < pc.SegmentCount; i++) segments.Add(pc.SegmentCurve(i));
            else segments.Add(curve);
            using (var stream = new MemoryStream())
            using (var w = new BinaryWriter(stream))
            {
                w.Write(curve is PolyCurve);
                w.Write(segments.Count);
                foreach (var s in segments)
                {
                    w.Write(s.SpanCount + 1);
                    for (int i = 0; i <= s.SpanCount; i++)
                    {
                        var p = s.PointAt(i < s.SpanCount ? s.SpanDomain(i).T0 : s.Domain.T1);
                        w.Write(p.X); w.Write(p.Y); w.Write(p.Z);
                    }
                }
                w.Flush();
                return stream.ToArray();
            }
        }

        public static T ByteArrayToCommonObject<T>(byte[] data) where T : CommonObject
        {
            using (var r = new BinaryReader(new MemoryStream(data)))
            {
                bool poly = r.ReadBoolean();
                int count = r.ReadInt32();
                var pieces = new List<Curve>();
                for (int s = 0; s < count; s++)
                {
                    var points = new Point3d[r.ReadInt32()];
                    for (int i = 0; i < points.Length; i++) points[i] = new Point3d(r.ReadDouble(), r.ReadDouble(), r.ReadDouble());
                    pieces.Add(points.Length == 2 ? (Curve)new LineCurve(points[0], points[1]) : new PolylineCurve(points));
                }
                if (!poly) return pieces[0] as T;
                var pc = new PolyCurve();
                foreach (var p in pieces) pc.Append(p);
                return pc as T;
            }
        }
    }
}
