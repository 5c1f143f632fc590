// Stand-in for the host: GH_IO.Serialization, the archive Grasshopper saves definitions with.
// A chunk holds named (and optionally indexed) items and nested chunks; GH_Archive writes the
// whole tree to XML text and reads it back, so what a plug-in writes really round-trips.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using GH_IO.Types;

namespace GH_IO.Serialization
{
    public interface GH_IWriter
    {
        GH_IWriter CreateChunk(string name);
        void SetString(string itemName, string itemValue);
        void SetString(string itemName, int itemIndex, string itemValue);
        void SetGuid(string itemName, Guid itemValue);
        void SetInt32(string itemName, int itemValue);
        void SetDouble(string itemName, double itemValue);
        void SetBoolean(string itemName, bool itemValue);
        void SetByteArray(string itemName, byte[] itemValue);
        void SetPlane(string itemName, GH_Plane itemValue);
        void SetDrawingColor(string itemName, Color itemValue);
    }

    public interface GH_IReader
    {
        GH_IReader FindChunk(string name);
        List<GH_Item> Items { get; }
        bool ItemExists(string itemName);
        string GetString(string itemName);
        Guid GetGuid(string itemName);
        int GetInt32(string itemName);
        double GetDouble(string itemName);
        bool GetBoolean(string itemName);
        byte[] GetByteArray(string itemName);
        GH_Plane GetPlane(string itemName);
        Color GetDrawingColor(string itemName);
    }

    /// <summary>One named value; the value is kept as invariant text with its type name.</summary>
    public class GH_Item
    {
        public GH_Item(string name, int index, string type, string text)
        {
            Name = name; Index = index; Type = type; Text = text;
        }
        public string Name { get; }
        public int Index { get; }
        public string Type { get; }
        public string Text { get; }
        public bool HasIndex => Index >= 0;
        public string _string => Text;
    }

    /// <summary>A chunk is both the writer and the reader of its items.</summary>
    public class GH_Chunk : GH_IWriter, GH_IReader
    {
        private readonly List<GH_Item> _items = new List<GH_Item>();
        private readonly List<GH_Chunk> _chunks = new List<GH_Chunk>();
        public GH_Chunk(string name) { Name = name; }
        public string Name { get; }
        public List<GH_Item> Items => _items;
        public List<GH_Chunk> Chunks => _chunks;

        private void Set(string name, int index, string type, string text)
        {
            _items.RemoveAll(i => i.Name == name && i.Index == index);
            _items.Add(new GH_Item(name, index, type, text));
        }
        private string Get(string name, string type)
        {
            var item = _items.FirstOrDefault(i => i.Name == name && i.Index < 0);
            if (item == null)
                throw new KeyNotFoundException($"Item '{name}' does not exist in chunk '{Name}'");
            if (item.Type != type)
                throw new InvalidCastException($"Item '{name}' is a {item.Type}, not a {type}");
            return item.Text;
        }
        private static string D(double v) => v.ToString("R", CultureInfo.InvariantCulture);
        private static double P(string s) => double.Parse(s, CultureInfo.InvariantCulture);

        public GH_IWriter CreateChunk(string name)
        {
            var chunk = new GH_Chunk(name);
            _chunks.Add(chunk);
            return chunk;
        }
        public GH_IReader FindChunk(string name) => _chunks.FirstOrDefault(c => c.Name == name);
        public bool ItemExists(string itemName) => _items.Any(i => i.Name == itemName);

        public void SetString(string itemName, string itemValue) => Set(itemName, -1, "gh_string", itemValue ?? "");
        public void SetString(string itemName, int itemIndex, string itemValue) => Set(itemName, itemIndex, "gh_string", itemValue ?? "");
        public void SetGuid(string itemName, Guid itemValue) => Set(itemName, -1, "gh_guid", itemValue.ToString());
        public void SetInt32(string itemName, int itemValue) => Set(itemName, -1, "gh_int32", itemValue.ToString(CultureInfo.InvariantCulture));
        public void SetDouble(string itemName, double itemValue) => Set(itemName, -1, "gh_double", D(itemValue));
        public void SetBoolean(string itemName, bool itemValue) => Set(itemName, -1, "gh_bool", itemValue ? "true" : "false");
        public void SetByteArray(string itemName, byte[] itemValue) => Set(itemName, -1, "gh_bytearray", Convert.ToBase64String(itemValue ?? new byte[0]));
        public void SetPlane(string itemName, GH_Plane v) => Set(itemName, -1, "gh_plane",
            string.Join(";", new[] { v.Origin.x, v.Origin.y, v.Origin.z, v.XAxis.x, v.XAxis.y, v.XAxis.z, v.YAxis.x, v.YAxis.y, v.YAxis.z }.Select(D)));
        public void SetDrawingColor(string itemName, Color itemValue) => Set(itemName, -1, "gh_drawing_color", itemValue.ToArgb().ToString(CultureInfo.InvariantCulture));

        public string GetString(string itemName) => Get(itemName, "gh_string");
        public Guid GetGuid(string itemName) => Guid.Parse(Get(itemName, "gh_guid"));
        public int GetInt32(string itemName) => int.Parse(Get(itemName, "gh_int32"), CultureInfo.InvariantCulture);
        public double GetDouble(string itemName) => P(Get(itemName, "gh_double"));
        public bool GetBoolean(string itemName) => Get(itemName, "gh_bool") == "true";
        public byte[] GetByteArray(string itemName) => Convert.FromBase64String(Get(itemName, "gh_bytearray"));
        public GH_Plane GetPlane(string itemName)
        {
            double[] v = Get(itemName, "gh_plane").Split(';').Select(P).ToArray();
            return new GH_Plane(v[0], v[1], v[2], v[3], v[4], v[5], v[6], v[7], v[8]);
        }
        public Color GetDrawingColor(string itemName) => Color.FromArgb(int.Parse(Get(itemName, "gh_drawing_color"), CultureInfo.InvariantCulture));

        internal XElement ToXml()
        {
            var e = new XElement("chunk", new XAttribute("name", Name));
            foreach (var i in _items)
            {
                var x = new XElement("item", new XAttribute("name", i.Name), new XAttribute("type", i.Type), i.Text);
                if (i.HasIndex) x.Add(new XAttribute("index", i.Index));
                e.Add(x);
            }
            foreach (var c in _chunks) e.Add(c.ToXml());
            return e;
        }
        internal static GH_Chunk FromXml(XElement e)
        {
            var chunk = new GH_Chunk((string)e.Attribute("name"));
            foreach (var x in e.Elements("item"))
                chunk._items.Add(new GH_Item((string)x.Attribute("name"), (int?)x.Attribute("index") ?? -1, (string)x.Attribute("type"), x.Value));
            foreach (var c in e.Elements("chunk")) chunk._chunks.Add(FromXml(c));
            return chunk;
        }
    }

    /// <summary>The whole file: one root chunk, written to and read from XML text.</summary>
    public class GH_Archive
    {
        private GH_Chunk _root;
        public GH_IWriter CreateTopLevelNode(string name) { _root = new GH_Chunk(name); return _root; }
        public GH_IReader GetRootNode => _root;
        public string Serialize_Xml() => new XDocument(_root.ToXml()).ToString();
        public bool Deserialize_Xml(string xml)
        {
            _root = GH_Chunk.FromXml(XDocument.Parse(xml).Root);
            return true;
        }
    }
}
