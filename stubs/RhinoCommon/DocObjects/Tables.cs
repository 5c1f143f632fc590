// Stand-in for the host: Rhino.DocObjects.Tables — the document's layer, object, group, dimension
// style and view tables. Every change raises the document's events and is kept for Undo.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Display;
using Rhino.Geometry;

namespace Rhino.DocObjects.Tables
{

    public class LayerTableEventArgs : EventArgs
    {
        internal LayerTableEventArgs(RhinoDoc doc, int index)
        {
            Document = doc; LayerIndex = index;
        }
        public RhinoDoc Document { get; }
        public int LayerIndex { get; }
    }

    public class LayerTable : IEnumerable<Layer>
    {
        private readonly RhinoDoc _doc;
        private readonly List<Layer> _layers = new List<Layer>();
        internal LayerTable(RhinoDoc doc) { _doc = doc; }

        public int Count => _layers.Count;
        /// <summary>
        /// Always the first undeleted layer, or -1 when there is none, and nothing here can set it;
        /// Rhino keeps a separately chosen current layer.
        /// </summary>
        public int CurrentLayerIndex => _layers.FindIndex(l => !l.IsDeleted);
        public Layer this[int index] => _layers[index];

        /// <summary>Adds a top-level layer; -1 when a top-level layer of this name exists.</summary>
        public int Add(string layerName, Color layerColor)
        {
            var layer = new Layer();
            layer.Name = layerName;
            layer.Color = layerColor;
            return Add(layer);
        }
        /// <summary>Adds a copy of the layer at the end of the sort order.</summary>
        public int Add(Layer layer)
        {
            _doc.CheckOpen();
            if (string.IsNullOrEmpty(layer.Name)) return -1;
            if (_layers.Any(l => !l.IsDeleted && l.ParentLayerId == layer.ParentLayerId && string.Equals(l.Name, layer.Name, StringComparison.OrdinalIgnoreCase)))
                return -1;
            var added = new Layer { Name = layer.Name, Color = layer.Color, ParentLayerId = layer.ParentLayerId, IsVisible = layer.IsVisible, IsLocked = layer.IsLocked };
            added.Index = _layers.Count;
            added.SortIndex = _layers.Count;
            added.Doc = _doc;
            _layers.Add(added);
            RhinoDoc.OnLayerTableEvent(new LayerTableEventArgs(_doc, added.Index));
            return added.Index;
        }
        public Layer FindIndex(int index) => index >= 0 && index < _layers.Count ? _layers[index] : null;
        public Layer FindId(Guid id) => _layers.FirstOrDefault(l => l.Id == id);
        /// <summary>The first undeleted layer with this name, at any depth.</summary>
        public Layer FindName(string layerName) =>
            _layers.FirstOrDefault(l => !l.IsDeleted && string.Equals(l.Name, layerName, StringComparison.OrdinalIgnoreCase));
        /// <summary>Deletes a layer that holds no undeleted objects and has no sublayers.</summary>
        public bool Delete(Layer layer)
        {
            if (layer == null || layer.Doc != _doc || layer.IsDeleted) return false;
            if (_doc.Objects.FindByLayer(layer).Length > 0 || layer.GetChildren() != null) return false;
            layer.IsDeleted = true;
            _doc.RecordUndo(() => { layer.IsDeleted = false; RhinoDoc.OnLayerTableEvent(new LayerTableEventArgs(_doc, layer.Index)); });
            RhinoDoc.OnLayerTableEvent(new LayerTableEventArgs(_doc, layer.Index));
            return true;
        }
        /// <summary>
        /// The quiet flag is ignored, and an index out of range gives a null layer, which Delete
        /// turns into false.
        /// </summary>
        public bool Delete(int layerIndex, bool quiet) => Delete(FindIndex(layerIndex));

        public IEnumerator<Layer> GetEnumerator()
        {
            _doc.CheckOpen();
            return _layers.ToList().GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ObjectTable : IEnumerable<RhinoObject>
    {
        private static long _selection;
        private readonly RhinoDoc _doc;
        private readonly List<RhinoObject> _objects = new List<RhinoObject>();
        internal ObjectTable(RhinoDoc doc) { _doc = doc; }
        internal static long NextSelection() => ++_selection;

        /// <summary>Undeleted objects.</summary>
        public int Count => _objects.Count(o => !o.IsDeleted);

        private Guid Add(GeometryBase geometry, ObjectAttributes attributes)
        {
            _doc.CheckOpen();
            if (geometry == null) return Guid.Empty;
            var obj = RhinoObject.Create(_doc, geometry.Duplicate(), (attributes ?? _doc.CreateDefaultAttributes()).Duplicate());
            _objects.Add(obj);
            _doc.RecordUndo(() => Delete(obj, true, true));
            RhinoDoc.OnAddRhinoObject(new RhinoObjectEventArgs(obj));
            return obj.Id;
        }
        public Guid AddCurve(Curve curve, ObjectAttributes attributes) => Add(curve, attributes);
        public Guid AddLine(Line line, ObjectAttributes attributes) => Add(new LineCurve(line), attributes);
        public Guid AddPoint(Point3d point, ObjectAttributes attributes) => Add(new Rhino.Geometry.Point(point), attributes);
        public Guid AddHatch(Hatch hatch) => Add(hatch, null);
        public Guid AddHatch(Hatch hatch, ObjectAttributes attributes) => Add(hatch, attributes);
        public Guid AddText(TextEntity text) => Add(text, null);
        public Guid AddText(TextEntity text, ObjectAttributes attributes) => Add(text, attributes);

        /// <summary>
        /// Both flags are ignored here: a locked or hidden object is deleted like any other.
        /// </summary>
        public bool Delete(RhinoObject obj, bool quiet, bool ignoreModes)
        {
            _doc.CheckOpen();
            if (obj == null || obj.Document != _doc || obj.IsDeleted) return false;
            obj.IsDeleted = true;
            obj.Selected = false;
            _doc.RecordUndo(() => Undelete(obj));
            RhinoDoc.OnDeleteRhinoObject(new RhinoObjectEventArgs(obj));
            return true;
        }
        public bool Delete(Guid objectId, bool quiet) => Delete(FindId(objectId), quiet, false);
        public bool Undelete(RhinoObject obj)
        {
            if (obj == null || obj.Document != _doc || !obj.IsDeleted) return false;
            obj.IsDeleted = false;
            _doc.RecordUndo(() => Delete(obj, true, true));
            RhinoDoc.OnUndeleteRhinoObject(new RhinoObjectEventArgs(obj));
            return true;
        }
        /// <summary>Gives the object new attributes (for example another layer).</summary>
        public bool ModifyAttributes(RhinoObject obj, ObjectAttributes newAttributes, bool quiet)
        {
            _doc.CheckOpen();
            if (obj == null || obj.IsDeleted || newAttributes == null) return false;
            var old = obj.Attributes;
            obj.Attributes = newAttributes.Duplicate();
            _doc.RecordUndo(() => ModifyAttributes(obj, old, true));
            RhinoDoc.OnModifyObjectAttributes(new RhinoModifyObjectAttributesEventArgs(obj, old, obj.Attributes));
            return true;
        }
        public bool ModifyAttributes(Guid objectId, ObjectAttributes newAttributes, bool quiet) => ModifyAttributes(FindId(objectId), newAttributes, quiet);
        /// <summary>Gives the object new geometry, as the host does when an object is edited (Move):
        /// the replace event, then the old object's deletion and the new one's addition, same id.</summary>
        public bool Replace(Guid objectId, Curve curve)
        {
            var old = FindId(objectId);
            if (old == null || old.IsDeleted || curve == null) return false;
            var oldGeometry = old.Geometry;
            var before = RhinoObject.Create(_doc, oldGeometry, old.Attributes);
            before.Id = objectId;
            old.Geometry = curve.Duplicate();
            old.Geometry.IsDocumentControlled = true;
            _doc.RecordUndo(() => Replace(objectId, (Curve)oldGeometry));
            RhinoDoc.OnReplaceRhinoObject(new RhinoReplaceObjectEventArgs(before, old));
            RhinoDoc.OnDeleteRhinoObject(new RhinoObjectEventArgs(before));
            RhinoDoc.OnAddRhinoObject(new RhinoObjectEventArgs(old));
            return true;
        }

        public RhinoObject FindId(Guid id) => _objects.FirstOrDefault(o => o.Id == id);
        public RhinoObject[] FindByLayer(Layer layer) =>
            layer == null ? new RhinoObject[0] : _objects.Where(o => !o.IsDeleted && o.Attributes.LayerIndex == layer.Index).ToArray();
        public RhinoObject[] FindByGroup(int groupIndex) =>
            _objects.Where(o => !o.IsDeleted && (o.Attributes.GetGroupList() ?? new int[0]).Contains(groupIndex)).ToArray();
        /// <summary>
        /// Locked objects are never filtered out here; there is no setting for them.
        /// </summary>
        public RhinoObject[] FindByFilter(ObjectEnumeratorSettings filter)
        {
            _doc.CheckOpen();
            return _objects.Where(o =>
                (filter.DeletedObjects || !o.IsDeleted)
                && (o.ObjectType & filter.ObjectTypeFilter) != 0
                && (filter.LayerIndexFilter < 0 || o.Attributes.LayerIndex == filter.LayerIndexFilter)
                && (filter.HiddenObjects || (o.Attributes.Visible && (_doc.Layers.FindIndex(o.Attributes.LayerIndex)?.IsVisible ?? true)))).ToArray();
        }
        /// <summary>Selected objects in the order they were selected.</summary>
        public IEnumerable<RhinoObject> GetSelectedObjects(bool includeLights, bool includeGrips) =>
            _objects.Where(o => o.Selected && !o.IsDeleted).OrderBy(o => o.SelectionOrder).ToList();
        public bool Select(Guid objectId) => FindId(objectId)?.Select(true) == 1;
        /// <summary>
        /// Only clears the flags and counts them; unlike Rhino, no deselect event is raised.
        /// </summary>
        public int UnselectAll()
        {
            int n = 0;
            foreach (var o in _objects.Where(o => o.Selected)) { o.Selected = false; n++; }
            return n;
        }

        public IEnumerator<RhinoObject> GetEnumerator() => _objects.Where(o => !o.IsDeleted).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class GroupTable
    {
        private readonly RhinoDoc _doc;
        internal GroupTable(RhinoDoc doc) { _doc = doc; }
        public int Count { get; private set; }
        /// <summary>Makes a new group of these objects and returns its index.</summary>
        public int Add(IEnumerable<Guid> objectIds)
        {
            int index = Count++;
            foreach (var id in objectIds)
                _doc.Objects.FindId(id)?.Attributes.AddToGroup(index);
            return index;
        }
    }

    public class DimStyleTable
    {
        private readonly List<DimensionStyle> _styles = new List<DimensionStyle>();
        internal DimStyleTable(RhinoDoc doc)
        {
            var style = new DimensionStyle { Name = "Default" };
            style.Index = 0;
            _styles.Add(style);
        }
        /// <summary>
        /// Always the single Default style made by the constructor; this table cannot add styles or
        /// change the current one.
        /// </summary>
        public DimensionStyle Current => _styles[0];
        public DimensionStyle FindId(Guid id) => _styles.FirstOrDefault(s => s.Id == id);
    }

    public class ViewTable
    {
        private readonly RhinoDoc _doc;
        internal ViewTable(RhinoDoc doc)
        {
            _doc = doc;
            ActiveView = new RhinoView(doc, "Top");
        }
        /// <summary>The drawing's one view: a top view of world XY.</summary>
        public RhinoView ActiveView { get; }
        /// <summary>Redraws the view: every enabled display conduit draws its foreground again.</summary>
        public void Redraw() => ActiveView.Redraw();
    }
}
