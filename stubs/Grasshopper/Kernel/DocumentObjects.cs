// Stand-in for the host: the Grasshopper kernel's document objects — components, parameters,
// their menus, runtime messages, expiry and data collection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    public enum GH_Exposure { hidden = 0, primary = 2, secondary = 4, tertiary = 8, quarternary = 16, obscure = 65536 }
    public enum GH_ParamAccess { item = 0, list = 1, tree = 2 }
    public enum GH_ParamKind { unknown = 0, floating = 1, input = 2, output = 3 }
    public enum GH_ParamData { @void = 0, local = 1, remote = 2 }
    public enum GH_GetterResult { success = 0, cancel = 1, accept = 2 }
    public enum GH_RuntimeMessageLevel { Blank = 0, Remark = 1, Warning = 10, Error = 20 }
    public enum GH_DocumentContext { Unknown = 0, Loaded = 1, Unloaded = 2, Open = 3, Close = 4, Lock = 5, Unlock = 6 }

    public class GH_InstanceDescription
    {
        public GH_InstanceDescription(string name, string nickname, string description, string category, string subcategory)
        {
            Name = name; NickName = nickname; Description = description; Category = category; SubCategory = subcategory;
        }
        public string Name { get; set; }
        public string NickName { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; }
    }

    public interface IGH_DocumentObject
    {
        string Name { get; set; }
        string NickName { get; set; }
        string Description { get; set; }
        string Category { get; set; }
        string SubCategory { get; set; }
        Guid InstanceGuid { get; }
        Guid ComponentGuid { get; }
        GH_Exposure Exposure { get; }
        Bitmap Icon_24x24 { get; }
        IGH_Attributes Attributes { get; set; }
        void CreateAttributes();
        void ExpireSolution(bool recompute);
        void AddedToDocument(GH_Document document);
        void RemovedFromDocument(GH_Document document);
        void DocumentContextChanged(GH_Document document, GH_DocumentContext context);
        void MovedBetweenDocuments(GH_Document oldDocument, GH_Document newDocument);
        bool AppendMenuItems(ToolStripDropDown menu);
        bool Write(GH_IWriter writer);
        bool Read(GH_IReader reader);
    }

    public interface IGH_ActiveObject : IGH_DocumentObject
    {
        bool Locked { get; set; }
        void ClearData();
        IList<string> RuntimeMessages(GH_RuntimeMessageLevel level);
        void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text);
    }

    public abstract class GH_DocumentObject : IGH_DocumentObject
    {
        private IGH_Attributes _attributes;
        internal GH_Document Document;
        /// <summary>Set when the object's data is out of date, cleared when it is solved.</summary>
        internal bool Expired = true;

        protected GH_DocumentObject(GH_InstanceDescription tag)
        {
            Name = tag.Name; NickName = tag.NickName; Description = tag.Description;
            Category = tag.Category; SubCategory = tag.SubCategory;
        }

        public string Name { get; set; }
        public string NickName { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; }
        public Guid InstanceGuid { get; private set; } = Guid.NewGuid();
        public abstract Guid ComponentGuid { get; }
        public virtual GH_Exposure Exposure => GH_Exposure.primary;
        protected virtual Bitmap Icon => null;
        public Bitmap Icon_24x24 => Icon;

        public IGH_Attributes Attributes
        {
            get => _attributes;
            set => _attributes = value;
        }
        public abstract void CreateAttributes();

        /// <summary>Marks this object and everything downstream as out of date, and solves the
        /// document again when asked to.</summary>
        public virtual void ExpireSolution(bool recompute)
        {
            ExpireDownStream();
            if (recompute) Document?.NewSolution(false);
        }
        internal virtual void ExpireDownStream()
        {
            Expired = true;
        }

        /// <summary>Asks the host to redraw the Rhino views that show the preview.</summary>
        public virtual void OnPreviewExpired(bool redraw)
        {
            if (redraw) RhinoDoc.ActiveDoc?.Views.Redraw();
        }

        public virtual void AddedToDocument(GH_Document document) { }
        public virtual void RemovedFromDocument(GH_Document document) { }
        public virtual void DocumentContextChanged(GH_Document document, GH_DocumentContext context) { }
        public virtual void MovedBetweenDocuments(GH_Document oldDocument, GH_Document newDocument) { }

        /// <summary>Fills the object's context menu.</summary>
        public bool AppendMenuItems(ToolStripDropDown menu)
        {
            // Only the subclass's extra items are added. Grasshopper's document objects also get
            // the standard items, such as the nickname box, Preview, Enabled, Bake and Help,
            // around these.
            AppendAdditionalMenuItems(menu);
            return true;
        }
        public virtual void AppendAdditionalMenuItems(ToolStripDropDown menu) { }

        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text) => Menu_AppendItem(menu, text, null, true, false);
        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click) => Menu_AppendItem(menu, text, click, true, false);
        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, bool enabled) => Menu_AppendItem(menu, text, click, enabled, false);
        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, bool enabled, bool @checked)
        {
            var item = new ToolStripMenuItem(text) { Enabled = enabled, Checked = @checked };
            if (click != null) item.Click += click;
            menu.Items.Add(item);
            return item;
        }
        public static void Menu_AppendSeparator(ToolStrip menu) => menu.Items.Add(new ToolStripSeparator());

        public virtual bool Write(GH_IWriter writer)
        {
            // Only the instance id, name and nickname are written. Grasshopper also stores the
            // object's attributes and other settings, such as the description.
            writer.SetGuid("InstanceGuid", InstanceGuid);
            writer.SetString("Name", Name);
            writer.SetString("NickName", NickName);
            return true;
        }
        public virtual bool Read(GH_IReader reader)
        {
            if (reader.ItemExists("InstanceGuid")) InstanceGuid = reader.GetGuid("InstanceGuid");
            if (reader.ItemExists("Name")) Name = reader.GetString("Name");
            if (reader.ItemExists("NickName")) NickName = reader.GetString("NickName");
            return true;
        }
        public override string ToString() => Name;
    }

    public abstract class GH_ActiveObject : GH_DocumentObject, IGH_ActiveObject
    {
        private readonly List<KeyValuePair<GH_RuntimeMessageLevel, string>> _messages = new List<KeyValuePair<GH_RuntimeMessageLevel, string>>();
        protected GH_ActiveObject(GH_InstanceDescription tag) : base(tag) { }

        public bool Locked { get; set; }
        public abstract void ClearData();

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text) =>
            _messages.Add(new KeyValuePair<GH_RuntimeMessageLevel, string>(level, text));
        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level) =>
            _messages.Where(m => m.Key == level).Select(m => m.Value).ToList();
        public void ClearRuntimeMessages() => _messages.Clear();
    }

    public interface IGH_Param : IGH_ActiveObject
    {
        GH_ParamKind Kind { get; }
        GH_ParamData DataType { get; }
        GH_ParamAccess Access { get; set; }
        bool Optional { get; set; }
        IList<IGH_Param> Sources { get; }
        IList<IGH_Param> Recipients { get; }
        int SourceCount { get; }
        void AddSource(IGH_Param source);
        void RemoveSource(IGH_Param source);
        void RemoveAllSources();
        IGH_Structure VolatileData { get; }
        Type Type { get; }
        void CollectData();
    }

    public abstract class GH_Param<T> : GH_ActiveObject, IGH_Param, IGH_ParamWiring where T : class, IGH_Goo
    {
        protected GH_Structure<T> m_data = new GH_Structure<T>();
        private readonly List<IGH_Param> _sources = new List<IGH_Param>();
        private readonly List<IGH_Param> _recipients = new List<IGH_Param>();
        /// <summary>The component this is an input or output of; null for a floating parameter.</summary>
        internal GH_Component Owner;

        protected GH_Param(GH_InstanceDescription tag) : base(tag) { }
        protected GH_Param(GH_InstanceDescription tag, GH_ParamAccess access) : base(tag) { Access = access; }
        protected GH_Param(string name, string nickname, string description, string category, string subcategory, GH_ParamAccess access)
            : this(new GH_InstanceDescription(name, nickname, description, category, subcategory), access) { }

        public virtual GH_ParamKind Kind =>
            Owner == null ? GH_ParamKind.floating : Owner.Params.Input.Contains(this) ? GH_ParamKind.input : GH_ParamKind.output;
        public virtual GH_ParamData DataType => SourceCount > 0 ? GH_ParamData.remote : GH_ParamData.local;
        public GH_ParamAccess Access { get; set; }
        public bool Optional { get; set; }
        public IList<IGH_Param> Sources => _sources.AsReadOnly();
        public IList<IGH_Param> Recipients => _recipients.AsReadOnly();
        public int SourceCount => _sources.Count;
        public IGH_Structure VolatileData => m_data;
        public Type Type => typeof(T);

        public override void CreateAttributes() { Attributes = new GH_FloatingParamAttributes(this); }

        /// <summary>Wires the source's output into this parameter.</summary>
        public void AddSource(IGH_Param source)
        {
            if (source == null || _sources.Contains(source)) return;
            _sources.Add(source);
            if (source is IGH_ParamWiring w) w.Recipients.Add(this);
            Owner?.Params.OnSourcesChanged(this);
            ExpireSolution(false);
        }
        public void RemoveSource(IGH_Param source)
        {
            if (!_sources.Remove(source)) return;
            if (source is IGH_ParamWiring w) w.Recipients.Remove(this);
            Owner?.Params.OnSourcesChanged(this);
            ExpireSolution(false);
        }
        public void RemoveAllSources()
        {
            foreach (var s in _sources.ToList()) RemoveSource(s);
        }

        internal override void ExpireDownStream()
        {
            base.ExpireDownStream();
            if (Owner != null && Kind == GH_ParamKind.input) Owner.ExpireDownStream();
            foreach (var r in _recipients.OfType<GH_DocumentObject>()) r.ExpireDownStream();
        }

        /// <summary>Gathers this parameter's data: from its sources when wired, else its own.</summary>
        public void CollectData()
        {
            ClearRuntimeMessages();
            m_data.Clear();
            // No data modifiers are applied after collecting. In Grasshopper, the flatten, graft,
            // simplify, reverse and expression settings of a parameter act on its collected data
            // here.
            if (SourceCount > 0) CollectVolatileData_FromSources();
            else CollectVolatileData_Custom();
            OnVolatileDataCollected();
        }
        /// <summary>The sources' items under their paths; items of this type pass as the same instance.</summary>
        protected virtual void CollectVolatileData_FromSources()
        {
            foreach (var source in _sources)
            {
                var tree = source.VolatileData;
                foreach (var path in tree.Paths)
                    foreach (var item in tree.get_Branch(path))
                        m_data.Append(Convert(item), path);
            }
        }
        internal static T Convert(object item)
        {
            if (item == null || item is T) return (T)item;
            var target = (T)Activator.CreateInstance(typeof(T));
            // An item that cannot be cast becomes a null entry, and no message is added. In
            // Grasshopper a failed cast is reported on the parameter as a "Data conversion failed"
            // error.
            return target.CastFrom(item) ? target : null;
        }
        protected virtual void CollectVolatileData_Custom() { }
        protected virtual void OnVolatileDataCollected() { }
        public override void ClearData() => m_data.Clear();

        /// <summary>
        /// A single item with no click handler, enabled only when wired. Grasshopper gives a
        /// submenu for choosing between default, faint and hidden wires.
        /// </summary>
        protected void Menu_AppendWireDisplay(ToolStripDropDown menu) => Menu_AppendItem(menu, "Wire Display", null, SourceCount > 0);
        protected void Menu_AppendDisconnectWires(ToolStripDropDown menu) =>
            Menu_AppendItem(menu, "Disconnect", (s, e) => { RemoveAllSources(); ExpireSolution(true); }, SourceCount > 0);

        GH_Component IGH_ParamWiring.Owner { get => Owner; set => Owner = value; }
        List<IGH_Param> IGH_ParamWiring.Recipients => _recipients;
        void IGH_ParamWiring.SetOutput(IGH_Structure tree)
        {
            m_data.Clear();
            foreach (var path in tree.Paths)
                foreach (var item in tree.get_Branch(path))
                    m_data.Append(Convert(item), path);
        }
    }

    /// <summary>What the kernel needs of every parameter regardless of its data type.</summary>
    internal interface IGH_ParamWiring
    {
        GH_Component Owner { get; set; }
        List<IGH_Param> Recipients { get; }
        void SetOutput(IGH_Structure tree);
    }

    public abstract class GH_PersistentParam<T> : GH_Param<T> where T : class, IGH_Goo
    {
        private readonly GH_Structure<T> _persistent = new GH_Structure<T>();
        protected GH_PersistentParam(GH_InstanceDescription tag) : base(tag) { }
        protected GH_PersistentParam(string name, string nickname, string description, string category, string subcategory)
            : base(new GH_InstanceDescription(name, nickname, description, category, subcategory)) { }

        public GH_Structure<T> PersistentData => _persistent;
        public override GH_ParamData DataType => SourceCount > 0 ? GH_ParamData.remote : _persistent.IsEmpty ? GH_ParamData.@void : GH_ParamData.local;
        public void SetPersistentData(params T[] values)
        {
            _persistent.Clear();
            foreach (var v in values) _persistent.Append(v, new GH_Path(0));
        }

        protected abstract GH_GetterResult Prompt_Singular(ref T value);
        protected abstract GH_GetterResult Prompt_Plural(ref List<T> values);
        protected virtual ToolStripMenuItem Menu_CustomSingleValueItem() => null;
        protected virtual ToolStripMenuItem Menu_CustomMultiValueItem() => null;

        protected override void CollectVolatileData_Custom()
        {
            foreach (var path in _persistent.Paths)
                m_data.AppendRange(_persistent.get_Branch(path), path);
        }

        /// <summary>The "Set one" and "Set multiple" items run the prompts and keep what they give.</summary>
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            string typeName = ((T)Activator.CreateInstance(typeof(T))).TypeName;
            Menu_AppendItem(menu, $"Set one {typeName}", (s, e) =>
            {
                T value = null;
                if (Prompt_Singular(ref value) == GH_GetterResult.success) { SetPersistentData(value); ExpireSolution(true); }
            });
            Menu_AppendItem(menu, $"Set Multiple {typeName}s", (s, e) =>
            {
                var values = new List<T>();
                if (Prompt_Plural(ref values) == GH_GetterResult.success) { SetPersistentData(values.ToArray()); ExpireSolution(true); }
            });
            Menu_AppendDestroyPersistent(menu);
        }
        protected virtual void Menu_AppendDestroyPersistent(ToolStripDropDown menu) =>
            Menu_AppendItem(menu, "Clear values", (s, e) => { _persistent.Clear(); ExpireSolution(true); }, !_persistent.IsEmpty);

        /// <summary>Persistent data is saved item by item with each goo's own Write.</summary>
        public override bool Write(GH_IWriter writer)
        {
            base.Write(writer);
            var data = writer.CreateChunk("PersistentData");
            int n = 0;
            foreach (var path in _persistent.Paths)
                foreach (var goo in _persistent.get_Branch(path))
                {
                    var item = data.CreateChunk("Item");
                    item.SetString("Path", string.Join(";", path.Indices));
                    item.SetInt32("Index", n++);
                    goo.Write(item);
                }
            return true;
        }
        public override bool Read(GH_IReader reader)
        {
            base.Read(reader);
            _persistent.Clear();
            var data = reader.FindChunk("PersistentData") as GH_Chunk;
            if (data == null) return true;
            foreach (var item in data.Chunks)
            {
                var goo = (T)Activator.CreateInstance(typeof(T));
                goo.Read(item);
                var indices = item.GetString("Path").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
                _persistent.Append(goo, new GH_Path(indices));
            }
            return true;
        }
    }

    public abstract class GH_PersistentGeometryParam<T> : GH_PersistentParam<T> where T : class, IGH_GeometricGoo
    {
        protected GH_PersistentGeometryParam(GH_InstanceDescription tag) : base(tag) { }

        /// <summary>Referenced geometry is loaded again from the active document.</summary>
        protected override void CollectVolatileData_Custom()
        {
            foreach (var goo in PersistentData)
                if (goo != null && goo.IsReferencedGeometry) goo.LoadGeometry(RhinoDoc.ActiveDoc);
            base.CollectVolatileData_Custom();
        }
        public BoundingBox Preview_ComputeClippingBox()
        {
            var box = BoundingBox.Empty;
            foreach (var goo in m_data)
                if (goo != null && goo.IsValid) box.Union(goo.Boundingbox);
            return box;
        }
    }
}

namespace Grasshopper.Kernel.Parameters
{
    public class Param_Number : GH_PersistentParam<GH_Number>
    {
        public Param_Number() : base(new GH_InstanceDescription("Number", "Num", "Contains a collection of numbers", "Params", "Primitive")) { }
        public override Guid ComponentGuid => new Guid("3E8CA6BE-FDA8-4AAF-B5C0-3C54C8BB7312");
        /// <summary>
        /// Both prompts return cancel at once, so the "Set one" and "Set Multiple" menu items never
        /// change the data of a Number or Plane parameter here. In Grasshopper, these parameters
        /// ask for values in Rhino.
        /// </summary>
        protected override GH_GetterResult Prompt_Singular(ref GH_Number value) => GH_GetterResult.cancel;
        protected override GH_GetterResult Prompt_Plural(ref List<GH_Number> values) => GH_GetterResult.cancel;
    }

    public class Param_Plane : GH_PersistentParam<GH_Plane>
    {
        public Param_Plane() : base(new GH_InstanceDescription("Plane", "Pln", "Contains a collection of planes", "Params", "Geometry")) { }
        public override Guid ComponentGuid => new Guid("4F8984C4-7C7A-4D69-B0A2-183CBB330D20");
        protected override GH_GetterResult Prompt_Singular(ref GH_Plane value) => GH_GetterResult.cancel;
        protected override GH_GetterResult Prompt_Plural(ref List<GH_Plane> values) => GH_GetterResult.cancel;
    }
}
