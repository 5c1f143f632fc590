// Stand-in for the host: the Grasshopper document and its solution. A solution solves every
// expired object once, sources before the parameters and components that read them. Also the
// library description a plug-in gives, and the host's loading of a plug-in assembly.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using Rhino;
using Rhino.Display;

namespace Grasshopper.Kernel
{
    public class GH_Document
    {
        private readonly List<IGH_DocumentObject> _objects = new List<IGH_DocumentObject>();
        private bool _solving;
        private bool _again;

        public static bool EnableSolutions { get; set; } = true;
        public bool Enabled { get; set; } = true;
        public IList<IGH_DocumentObject> Objects => _objects.AsReadOnly();
        public int SolutionCount { get; private set; }

        /// <summary>Places the object on the document and, when update is set, solves it.</summary>
        public bool AddObject(IGH_DocumentObject obj, bool update)
        {
            if (obj == null || _objects.Contains(obj)) return false;
            if (obj.Attributes == null) obj.CreateAttributes();
            _objects.Add(obj);
            Attach(obj, this);
            obj.AddedToDocument(this);
            if (update) obj.ExpireSolution(true);
            return true;
        }

        public bool RemoveObject(IGH_DocumentObject obj, bool update)
        {
            if (!_objects.Remove(obj)) return false;
            foreach (var p in _objects.SelectMany(AllParams))
                foreach (var s in p.Sources.Where(s => AllParams(obj).Contains(s)).ToList()) p.RemoveSource(s);
            obj.RemovedFromDocument(this);
            Attach(obj, null);
            if (update) NewSolution(false);
            return true;
        }

        private static void Attach(IGH_DocumentObject obj, GH_Document doc)
        {
            ((GH_DocumentObject)obj).Document = doc;
            foreach (var p in AllParams(obj).OfType<GH_DocumentObject>()) p.Document = doc;
        }
        private static IEnumerable<IGH_Param> AllParams(IGH_DocumentObject obj)
        {
            if (obj is IGH_Param p) return new[] { p };
            if (obj is GH_Component c) return c.Params.Input.Concat(c.Params.Output);
            return new IGH_Param[0];
        }

        /// <summary>Solves every expired object; a solution asked for while one runs follows it.</summary>
        public void NewSolution(bool expireAllObjects)
        {
            if (expireAllObjects)
                foreach (var o in _objects.OfType<GH_DocumentObject>()) o.ExpireDownStream();
            if (!Enabled || !EnableSolutions) return;
            if (_solving) { _again = true; return; }
            _solving = true;
            try
            {
                do
                {
                    _again = false;
                    var done = new HashSet<object>();
                    foreach (var o in _objects.ToList()) Solve(o, done);
                    SolutionCount++;
                } while (_again);
            }
            finally { _solving = false; }
        }

        private void Solve(IGH_DocumentObject obj, HashSet<object> done)
        {
            if (!done.Add(obj)) return;
            var d = (GH_DocumentObject)obj;
            if (obj is GH_Component c)
            {
                foreach (var input in c.Params.Input) Solve(input, done);
                if (d.Expired)
                {
                    d.Expired = false;
                    foreach (var output in c.Params.Output.OfType<GH_DocumentObject>()) output.Expired = false;
                    c.ComputeData();
                }
            }
            else if (obj is IGH_Param p)
            {
                var owner = p is IGH_ParamWiring w ? w.Owner : null;
                if (owner != null && owner.Params.Output.Contains(p)) { Solve(owner, done); return; }
                foreach (var source in p.Sources) Solve(source, done);
                if (d.Expired)
                {
                    d.Expired = false;
                    p.CollectData();
                }
            }
        }

        /// <summary>Host side: draws the preview of every visible object into a Rhino view.</summary>
        public void DrawPreview(RhinoDoc doc, RhinoViewport viewport, DisplayPipeline pipeline)
        {
            var args = new GH_PreviewArgs(doc, viewport, pipeline);
            foreach (var o in _objects.OfType<IGH_PreviewObject>().Where(o => !o.Hidden && o.IsPreviewCapable))
            {
                o.DrawViewportMeshes(args);
                o.DrawViewportWires(args);
            }
        }
    }

    /// <summary>What a plug-in library tells the host about itself.</summary>
    public abstract class GH_AssemblyInfo
    {
        public virtual string Name => "";
        public virtual Bitmap Icon => null;
        public virtual string Description => "";
        public virtual Guid Id => Guid.Empty;
        public virtual string AuthorName => "";
        public virtual string AuthorContact => "";
    }

    /// <summary>Host side: what the host finds in a plug-in assembly it loads.</summary>
    public class GH_ComponentServer
    {
        public GH_ComponentServer(Assembly assembly)
        {
            Type[] all;
            try { all = assembly.GetTypes(); }
            // Types that cannot load on this machine (WPF under Mono) are left out.
            catch (ReflectionTypeLoadException e) { all = e.Types.Where(t => t != null).ToArray(); }
            var types = all.Where(t => !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null).ToList();
            var info = types.FirstOrDefault(t => Is<GH_AssemblyInfo>(t));
            Library = info == null ? null : (GH_AssemblyInfo)Activator.CreateInstance(info);
            ObjectTypes = types.Where(t => Is<IGH_DocumentObject>(t)).ToList();
        }
        private static bool Is<T>(Type type)
        {
            try { return typeof(T).IsAssignableFrom(type); }
            catch (TypeLoadException) { return false; }
        }
        public GH_AssemblyInfo Library { get; }
        /// <summary>The component and parameter types the library offers.</summary>
        public IList<Type> ObjectTypes { get; }
    }
}

namespace Grasshopper
{
    /// <summary>The host's running instances.</summary>
    public static class Instances
    {
        public static Grasshopper.GUI.Canvas.GH_Canvas ActiveCanvas { get; set; }
    }
}
