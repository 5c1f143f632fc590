// Stand-in for the host: Grasshopper components — parameter registration, the data access a solve
// reads and writes through, preview and bake of the outputs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    public interface IGH_Component : IGH_ActiveObject
    {
        GH_ComponentParamServer Params { get; }
        string Message { get; set; }
    }

    public class GH_ParamServerEventArgs : EventArgs
    {
        internal GH_ParamServerEventArgs(int index, IGH_Param parameter)
        {
            ParameterIndex = index; Parameter = parameter;
        }
        public int ParameterIndex { get; }
        public IGH_Param Parameter { get; }
    }

    public class GH_ComponentParamServer
    {
        internal GH_ComponentParamServer(GH_Component owner) { Owner = owner; }
        public GH_Component Owner { get; }
        public List<IGH_Param> Input { get; } = new List<IGH_Param>();
        public List<IGH_Param> Output { get; } = new List<IGH_Param>();
        public event EventHandler<GH_ParamServerEventArgs> ParameterSourcesChanged;
        /// <summary>Names the parameter, makes the component its owner and adds it to one side.</summary>
        internal int Register(List<IGH_Param> side, IGH_Param parameter, string name, string nickname, string description, GH_ParamAccess access)
        {
            parameter.Name = name; parameter.NickName = nickname; parameter.Description = description; parameter.Access = access;
            ((IGH_ParamWiring)parameter).Owner = Owner;
            side.Add(parameter);
            return side.Count - 1;
        }
        internal void OnSourcesChanged(IGH_Param param)
        {
            int i = Input.IndexOf(param);
            if (i >= 0) ParameterSourcesChanged?.Invoke(this, new GH_ParamServerEventArgs(i, param));
        }
    }

    public class GH_InputParamManager
    {
        private readonly GH_Component _owner;
        internal GH_InputParamManager(GH_Component owner) { _owner = owner; }
        public IGH_Param this[int index] => _owner.Params.Input[index];

        public int AddParameter(IGH_Param parameter, string name, string nickname, string description, GH_ParamAccess access) =>
            _owner.Params.Register(_owner.Params.Input, parameter, name, nickname, description, access);
        public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) =>
            AddParameter(new Param_Number(), name, nickname, description, access);
        public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, double @default)
        {
            var p = new Param_Number();
            p.SetPersistentData(new GH_Number(@default));
            return AddParameter(p, name, nickname, description, access);
        }
        public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access, Plane @default)
        {
            var p = new Param_Plane();
            p.SetPersistentData(new GH_Plane(@default));
            return AddParameter(p, name, nickname, description, access);
        }
        /// <summary>Turns off the preview of an input that has one.</summary>
        public void HideParameter(int index)
        {
            if (this[index] is IGH_PreviewObject preview) preview.Hidden = true;
        }
    }

    public class GH_OutputParamManager
    {
        private readonly GH_Component _owner;
        internal GH_OutputParamManager(GH_Component owner) { _owner = owner; }
        public IGH_Param this[int index] => _owner.Params.Output[index];
        public int AddParameter(IGH_Param parameter, string name, string nickname, string description, GH_ParamAccess access) =>
            _owner.Params.Register(_owner.Params.Output, parameter, name, nickname, description, access);
    }

    public interface IGH_DataAccess
    {
        bool GetData<T>(int index, ref T destination);
        bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo;
        bool SetDataList(int paramIndex, IEnumerable data);
        bool SetDataTree(int paramIndex, IGH_Structure tree);
    }

    /// <summary>One solve of a component: reads the inputs' collected data, writes the outputs.</summary>
    internal class GH_DataAccess : IGH_DataAccess
    {
        private readonly GH_Component _owner;
        internal GH_DataAccess(GH_Component owner) { _owner = owner; }

        /// <summary>The first item of the input, turned from goo into the requested value type.</summary>
        public bool GetData<T>(int index, ref T destination)
        {
            var tree = _owner.Params.Input[index].VolatileData;
            // Always the first item of the whole input tree, from any branch, because the
            // component is solved only once. In Grasshopper, GetData gives the item of the current
            // iteration instead.
            object item = tree.Paths.Select(p => tree.get_Branch(p)).SelectMany(b => b.Cast<object>()).FirstOrDefault();
            if (item == null) return false;
            if (item is T direct) { destination = direct; return true; }
            if (item is IGH_Goo goo)
            {
                if (goo.ScriptVariable() is T value) { destination = value; return true; }
                if (goo.CastTo(out T cast)) { destination = cast; return true; }
            }
            return false;
        }
        public bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo
        {
            var source = _owner.Params.Input[index].VolatileData;
            tree = new GH_Structure<T>();
            foreach (var path in source.Paths)
            {
                var branch = tree.EnsurePath(path);
                foreach (var item in source.get_Branch(path))
                    if (item is T t) branch.Add(t);
            }
            return true;
        }
        public bool SetDataList(int paramIndex, IEnumerable data)
        {
            var tree = new GH_Structure<IGH_Goo>();
            // Output always goes to the single path {0}. In Grasshopper, each iteration writes its
            // list under a path that depends on the iteration and on the input paths.
            var branch = tree.EnsurePath(new GH_Path(0));
            if (data != null) foreach (var item in data) branch.Add(item as IGH_Goo);
            return SetDataTree(paramIndex, tree);
        }
        public bool SetDataTree(int paramIndex, IGH_Structure tree)
        {
            ((IGH_ParamWiring)_owner.Params.Output[paramIndex]).SetOutput(tree);
            return true;
        }
    }

    public interface IGH_PreviewArgs
    {
        RhinoDoc Document { get; }
        RhinoViewport Viewport { get; }
        DisplayPipeline Display { get; }
        Color WireColour { get; }
        Color WireColour_Selected { get; }
        DisplayMaterial ShadeMaterial { get; }
        DisplayMaterial ShadeMaterial_Selected { get; }
        int DefaultCurveThickness { get; }
        MeshingParameters MeshingParameters { get; }
    }

    /// <summary>Host side: the preview of a Grasshopper document in a Rhino view.</summary>
    public class GH_PreviewArgs : IGH_PreviewArgs
    {
        public GH_PreviewArgs(RhinoDoc document, RhinoViewport viewport, DisplayPipeline display)
        {
            Document = document; Viewport = viewport; Display = display;
        }
        public RhinoDoc Document { get; }
        public RhinoViewport Viewport { get; }
        public DisplayPipeline Display { get; }
        public Color WireColour => Color.FromArgb(150, 0, 0);
        public Color WireColour_Selected => Color.FromArgb(0, 150, 0);
        public DisplayMaterial ShadeMaterial => new DisplayMaterial(Color.FromArgb(150, 0, 0));
        public DisplayMaterial ShadeMaterial_Selected => new DisplayMaterial(Color.FromArgb(0, 150, 0));
        public int DefaultCurveThickness => 1;
        public MeshingParameters MeshingParameters => MeshingParameters.Default;
    }

    public class GH_PreviewWireArgs
    {
        public GH_PreviewWireArgs(RhinoViewport viewport, DisplayPipeline pipeline, Color color, int thickness)
        {
            Viewport = viewport; Pipeline = pipeline; Color = color; Thickness = thickness;
        }
        public RhinoViewport Viewport { get; }
        public DisplayPipeline Pipeline { get; }
        public Color Color { get; }
        public int Thickness { get; }
    }

    public class GH_PreviewMeshArgs
    {
        public GH_PreviewMeshArgs(RhinoViewport viewport, DisplayPipeline pipeline, DisplayMaterial material, MeshingParameters meshing)
        {
            Viewport = viewport; Pipeline = pipeline; Material = material; MeshingParameters = meshing;
        }
        public RhinoViewport Viewport { get; }
        public DisplayPipeline Pipeline { get; }
        public DisplayMaterial Material { get; }
        public MeshingParameters MeshingParameters { get; }
    }

    public interface IGH_PreviewObject
    {
        bool Hidden { get; set; }
        bool IsPreviewCapable { get; }
        BoundingBox ClippingBox { get; }
        void DrawViewportWires(IGH_PreviewArgs args);
        void DrawViewportMeshes(IGH_PreviewArgs args);
    }

    public interface IGH_PreviewData
    {
        BoundingBox ClippingBox { get; }
        void DrawViewportWires(GH_PreviewWireArgs args);
        void DrawViewportMeshes(GH_PreviewMeshArgs args);
    }

    public interface IGH_BakeAwareObject
    {
        bool IsBakeCapable { get; }
        void BakeGeometry(RhinoDoc doc, List<Guid> obj_ids);
        void BakeGeometry(RhinoDoc doc, ObjectAttributes att, List<Guid> obj_ids);
    }

    public interface IGH_BakeAwareData
    {
        bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid);
    }

    public abstract class GH_Component : GH_ActiveObject, IGH_Component, IGH_PreviewObject, IGH_BakeAwareObject
    {
        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
            : base(new GH_InstanceDescription(name, nickname, description, category, subCategory))
        {
            Params = new GH_ComponentParamServer(this);
            RegisterInputParams(new GH_InputParamManager(this));
            RegisterOutputParams(new GH_OutputParamManager(this));
            CreateAttributes();
        }

        public GH_ComponentParamServer Params { get; }
        public string Message { get; set; }
        public bool Hidden { get; set; }

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);

        public override void CreateAttributes() { Attributes = new GH_ComponentAttributes(this); }

        public override void AddedToDocument(GH_Document document)
        {
            foreach (var p in Params.Input.Concat(Params.Output)) p.AddedToDocument(document);
        }
        public override void RemovedFromDocument(GH_Document document)
        {
            foreach (var p in Params.Input.Concat(Params.Output)) p.RemovedFromDocument(document);
        }

        internal override void ExpireDownStream()
        {
            base.ExpireDownStream();
            foreach (var p in Params.Input.Concat(Params.Output).OfType<GH_DocumentObject>()) p.Expired = true;
            foreach (var r in Params.Output.SelectMany(p => p.Recipients).OfType<GH_DocumentObject>()) r.ExpireDownStream();
        }

        /// <summary>Collects every input, then solves once; an exception becomes an error message.</summary>
        internal void ComputeData()
        {
            ClearRuntimeMessages();
            foreach (var p in Params.Output) p.ClearData();
            try
            {
                // SolveInstance runs exactly once per ComputeData. A Grasshopper component whose
                // inputs have item or list access is solved once per item or list, with the inputs
                // matched against each other, and the results of all iterations are gathered into
                // the output trees.
                SolveInstance(new GH_DataAccess(this));
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Solution exception:" + ex.Message);
            }
        }

        public override void ClearData()
        {
            foreach (var p in Params.Input.Concat(Params.Output)) p.ClearData();
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu) => AppendAdditionalComponentMenuItems(menu);
        protected virtual void AppendAdditionalComponentMenuItems(ToolStripDropDown menu) { }

        public virtual bool IsPreviewCapable => Params.Output.OfType<IGH_PreviewObject>().Any(p => p.IsPreviewCapable);
        public virtual BoundingBox ClippingBox
        {
            get
            {
                var box = BoundingBox.Empty;
                foreach (var p in Params.Output.OfType<IGH_PreviewObject>()) box.Union(p.ClippingBox);
                return box;
            }
        }
        /// <summary>Draws the outputs that have a preview.</summary>
        public virtual void DrawViewportWires(IGH_PreviewArgs args)
        {
            foreach (var p in Params.Output.OfType<IGH_PreviewObject>()) p.DrawViewportWires(args);
        }
        public virtual void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            foreach (var p in Params.Output.OfType<IGH_PreviewObject>()) p.DrawViewportMeshes(args);
        }

        public virtual bool IsBakeCapable => Params.Output.OfType<IGH_BakeAwareObject>().Any(p => p.IsBakeCapable);
        public virtual void BakeGeometry(RhinoDoc doc, List<Guid> obj_ids) => BakeGeometry(doc, null, obj_ids);
        /// <summary>Bakes every output that can bake, with these attributes.</summary>
        public virtual void BakeGeometry(RhinoDoc doc, ObjectAttributes att, List<Guid> obj_ids)
        {
            if (att == null) att = doc.CreateDefaultAttributes();
            foreach (var p in Params.Output.OfType<IGH_BakeAwareObject>())
                if (p.IsBakeCapable) p.BakeGeometry(doc, att, obj_ids);
        }
    }
}
