// Stand-in for the host: Rhino.DocObjects — layers, object attributes with user strings, document
// objects and object references, with the events the document raises for them.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Geometry;
using Rhino.DocObjects.Tables;
using Point = Rhino.Geometry.Point;

namespace Rhino.DocObjects
{
    [Flags]
    public enum ObjectType : uint
    {
        None = 0, Point = 1, PointSet = 2, Curve = 4, Surface = 8, Brep = 0x10, Mesh = 0x20,
        Annotation = 0x200, TextDot = 0x2000, Hatch = 0x10000, AnyObject = 0xFFFFFFFF
    }
    public enum ObjectColorSource { ColorFromLayer = 0, ColorFromObject = 1, ColorFromMaterial = 2, ColorFromParent = 3 }
    public enum ObjectPlotColorSource { PlotColorFromLayer = 0, PlotColorFromObject = 1, PlotColorFromDisplay = 2, PlotColorFromParent = 3 }
    public enum ObjectPlotWeightSource { PlotWeightFromLayer = 0, PlotWeightFromObject = 1, PlotWeightFromParent = 3 }

    /// <summary>A layer of a document (or a free layer before it is added). Setting a property of a
    /// document layer changes the document and raises its layer-table event.</summary>
    public class Layer
    {
        private string _name = "";
        private Guid _parent;
        private bool _locked, _visible = true;
        private Color _color = Color.Black;
        internal RhinoDoc Doc;

        public Layer() { Id = Guid.NewGuid(); Index = -1; }

        private T Read<T>(T value)
        {
            Doc?.CheckOpen();
            return value;
        }
        private void Changed()
        {
            Doc?.CheckOpen();
            if (Doc != null) RhinoDoc.OnLayerTableEvent(new LayerTableEventArgs(Doc, Index));
        }

        public Guid Id { get; }
        public int Index { get => Read(_index); internal set => _index = value; }
        private int _index;
        public int SortIndex { get => Read(_sort); internal set => _sort = value; }
        private int _sort;
        public bool IsDeleted { get => Read(_deleted); internal set => _deleted = value; }
        private bool _deleted;
        public bool IsValid => Read(!string.IsNullOrEmpty(_name));
        public string Name { get => Read(_name); set { _name = value; Changed(); } }
        public Guid ParentLayerId { get => Read(_parent); set { _parent = value; Changed(); } }
        public bool IsLocked { get => Read(_locked); set { _locked = value; Changed(); } }
        public bool IsVisible { get => Read(_visible); set { _visible = value; Changed(); } }
        public Color Color { get => Read(_color); set { _color = value; Changed(); } }
        public string FullPath
        {
            get
            {
                Doc?.CheckOpen();
                var parent = _parent == Guid.Empty || Doc == null ? null : Doc.Layers.FindId(_parent);
                return parent == null ? _name : parent.FullPath + "::" + _name;
            }
        }
        /// <summary>The direct sublayers, or null when there are none.</summary>
        public Layer[] GetChildren()
        {
            Doc?.CheckOpen();
            if (Doc == null) return null;
            var children = Doc.Layers.Where(l => !l.IsDeleted && l._parent == Id).ToArray();
            return children.Length == 0 ? null : children;
        }
        public override string ToString() => FullPath;
    }

    public class ObjectAttributes : IDisposable
    {
        private Dictionary<string, string> _userStrings = new Dictionary<string, string>();
        private List<int> _groups = new List<int>();

        public int LayerIndex { get; set; }
        public string Name { get; set; }
        public bool Visible { get; set; } = true;
        public ObjectColorSource ColorSource { get; set; }
        public Color ObjectColor { get; set; } = Color.Black;
        public ObjectPlotColorSource PlotColorSource { get; set; }
        public ObjectPlotWeightSource PlotWeightSource { get; set; }
        public double PlotWeight { get; set; }
        public int DisplayOrder { get; set; }

        public bool SetUserString(string key, string value)
        {
            if (value == null) _userStrings.Remove(key);
            else _userStrings[key] = value;
            return true;
        }
        public string GetUserString(string key) => _userStrings.TryGetValue(key, out var v) ? v : null;
        public int[] GetGroupList() => _groups.Count == 0 ? null : _groups.ToArray();
        public void AddToGroup(int groupIndex) { if (!_groups.Contains(groupIndex)) _groups.Add(groupIndex); }

        public ObjectAttributes Duplicate()
        {
            var a = (ObjectAttributes)MemberwiseClone();
            a._userStrings = new Dictionary<string, string>(_userStrings);
            a._groups = new List<int>(_groups);
            return a;
        }
        /// <summary>
        /// The body is empty because these attributes hold only managed data, while RhinoCommon's
        /// Dispose releases the native attributes.
        /// </summary>
        public void Dispose() { }
    }

    /// <summary>An object of a document: its geometry and attributes.</summary>
    public class RhinoObject
    {
        internal RhinoObject(RhinoDoc doc, GeometryBase geometry, ObjectAttributes attributes)
        {
            Document = doc;
            Geometry = geometry;
            geometry.IsDocumentControlled = true;
            Attributes = attributes;
            Id = Guid.NewGuid();
        }
        public Guid Id { get; internal set; }
        public RhinoDoc Document { get; }
        public GeometryBase Geometry { get; internal set; }
        public ObjectAttributes Attributes { get; internal set; }
        public bool IsDeleted { get; internal set; }
        internal bool Selected;
        internal long SelectionOrder;
        /// <summary>
        /// Geometry other than a curve, point, hatch or text gives None here, while Rhino reports
        /// its own type, such as Brep or Mesh. With None, such objects match no type filter in
        /// FindByFilter.
        /// </summary>
        public ObjectType ObjectType
        {
            get
            {
                switch (Geometry)
                {
                    case Curve _: return ObjectType.Curve;
                    case Point _: return ObjectType.Point;
                    case Hatch _: return ObjectType.Hatch;
                    case TextEntity _: return ObjectType.Annotation;
                    default: return ObjectType.None;
                }
            }
        }
        /// <summary>
        /// The flag is always set and 1 is returned for on, even for a locked, hidden or deleted
        /// object, which Rhino would refuse with 0. No selection event is raised here.
        /// </summary>
        public int Select(bool on)
        {
            Selected = on;
            if (on) SelectionOrder = ObjectTable.NextSelection();
            return on ? 1 : 0;
        }
        internal static RhinoObject Create(RhinoDoc doc, GeometryBase geometry, ObjectAttributes attributes)
        {
            switch (geometry)
            {
                case Curve _: return new CurveObject(doc, geometry, attributes);
                case Point _: return new PointObject(doc, geometry, attributes);
                case Hatch _: return new HatchObject(doc, geometry, attributes);
                case TextEntity _: return new TextObject(doc, geometry, attributes);
                default: return new RhinoObject(doc, geometry, attributes);
            }
        }
    }

    public class CurveObject : RhinoObject
    {
        internal CurveObject(RhinoDoc doc, GeometryBase g, ObjectAttributes a) : base(doc, g, a) { }
        public Curve CurveGeometry => (Curve)Geometry;
    }
    public class PointObject : RhinoObject
    {
        internal PointObject(RhinoDoc doc, GeometryBase g, ObjectAttributes a) : base(doc, g, a) { }
        public Point PointGeometry => (Point)Geometry;
    }
    public class HatchObject : RhinoObject
    {
        internal HatchObject(RhinoDoc doc, GeometryBase g, ObjectAttributes a) : base(doc, g, a) { }
    }
    public class TextObject : RhinoObject
    {
        internal TextObject(RhinoDoc doc, GeometryBase g, ObjectAttributes a) : base(doc, g, a) { }
    }

    /// <summary>A reference to an object of the active document. The geometry it gives is a copy,
    /// and nothing when the object has been deleted.</summary>
    public class ObjRef
    {
        private readonly RhinoDoc _doc;
        public ObjRef(Guid id) : this(RhinoDoc.ActiveDoc, id) { }
        public ObjRef(RhinoDoc doc, Guid id) { _doc = doc; ObjectId = id; }
        internal ObjRef(RhinoObject obj) : this(obj.Document, obj.Id) { }
        public Guid ObjectId { get; }
        public RhinoObject Object()
        {
            var obj = _doc?.Objects.FindId(ObjectId);
            return obj == null || obj.IsDeleted ? null : obj;
        }
        public GeometryBase Geometry() => Object()?.Geometry.Duplicate();
        public Curve Curve() => Geometry() as Curve;
        public Hatch Hatch() => Geometry() as Hatch;
        public TextEntity TextEntity() => Geometry() as TextEntity;
    }

    public class RhinoObjectEventArgs : EventArgs
    {
        internal RhinoObjectEventArgs(RhinoObject obj) { TheObject = obj; }
        public RhinoObject TheObject { get; }
        public Guid ObjectId => TheObject.Id;
    }

    public class RhinoModifyObjectAttributesEventArgs : EventArgs
    {
        internal RhinoModifyObjectAttributesEventArgs(RhinoObject obj, ObjectAttributes oldAttributes, ObjectAttributes newAttributes)
        {
            RhinoObject = obj; OldAttributes = oldAttributes; NewAttributes = newAttributes;
        }
        public RhinoDoc Document => RhinoObject.Document;
        public RhinoObject RhinoObject { get; }
        public ObjectAttributes OldAttributes { get; }
        public ObjectAttributes NewAttributes { get; }
    }

    public class RhinoReplaceObjectEventArgs : EventArgs
    {
        internal RhinoReplaceObjectEventArgs(RhinoObject oldObject, RhinoObject newObject)
        {
            OldRhinoObject = oldObject; NewRhinoObject = newObject;
        }
        public RhinoDoc Document => NewRhinoObject.Document;
        public Guid ObjectId => NewRhinoObject.Id;
        public RhinoObject OldRhinoObject { get; }
        public RhinoObject NewRhinoObject { get; }
    }

    public class ObjectEnumeratorSettings
    {
        public ObjectType ObjectTypeFilter { get; set; } = ObjectType.AnyObject;
        /// <summary>-1 for every layer.</summary>
        public int LayerIndexFilter { get; set; } = -1;
        /// <summary>Include objects that are hidden or on hidden layers.</summary>
        public bool HiddenObjects { get; set; }
        public bool DeletedObjects { get; set; }
    }
}
