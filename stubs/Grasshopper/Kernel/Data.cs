// Stand-in for the host: Grasshopper.Kernel.Data — paths and data trees. A tree keeps its branches
// sorted by path: element by element, a shorter path before its extensions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Data
{
    public sealed class GH_Path : IComparable<GH_Path>, IEquatable<GH_Path>
    {
        private readonly int[] _indices;
        public GH_Path() { _indices = new int[0]; }
        public GH_Path(params int[] args) { _indices = (int[])(args ?? new int[0]).Clone(); }
        public GH_Path(GH_Path other) { _indices = (int[])other._indices.Clone(); }

        public int Length => _indices.Length;
        public int[] Indices => (int[])_indices.Clone();
        public int this[int index] => _indices[index];

        public GH_Path AppendElement(int element) => new GH_Path(_indices.Concat(new[] { element }).ToArray());
        public GH_Path PrependElement(int element) => new GH_Path(new[] { element }.Concat(_indices).ToArray());
        /// <summary>This path without its last element.</summary>
        public GH_Path CullElement() => new GH_Path(_indices.Take(Math.Max(0, Length - 1)).ToArray());
        /// <summary>True when potentialAncestor is a proper leading part of this path; generation
        /// is then the number of elements between them.</summary>
        public bool IsAncestor(GH_Path potentialAncestor, ref int generation)
        {
            if (potentialAncestor == null || potentialAncestor.Length >= Length) return false;
            for (int i = 0; i < potentialAncestor.Length; i++)
                if (_indices[i] != potentialAncestor._indices[i]) return false;
            generation = Length - potentialAncestor.Length;
            return true;
        }

        public int CompareTo(GH_Path other)
        {
            int n = Math.Min(Length, other.Length);
            for (int i = 0; i < n; i++)
                if (_indices[i] != other._indices[i]) return _indices[i].CompareTo(other._indices[i]);
            return Length.CompareTo(other.Length);
        }
        public bool Equals(GH_Path other) => other != null && CompareTo(other) == 0;
        public override bool Equals(object obj) => Equals(obj as GH_Path);
        public override int GetHashCode() => _indices.Aggregate(17, (h, i) => h * 31 + i);
        public override string ToString() => "{" + string.Join(";", _indices) + "}";
    }

    /// <summary>Untyped view of a data tree.</summary>
    public interface IGH_Structure
    {
        IList<GH_Path> Paths { get; }
        IList get_Branch(GH_Path path);
        int PathCount { get; }
        int DataCount { get; }
        bool IsEmpty { get; }
    }

    public class GH_Structure<T> : IGH_Structure, IEnumerable<T> where T : IGH_Goo
    {
        private readonly List<GH_Path> _paths = new List<GH_Path>();
        private readonly List<List<T>> _branches = new List<List<T>>();

        public GH_Structure() { }

        public IList<GH_Path> Paths => _paths.AsReadOnly();
        public IList<List<T>> Branches => _branches.AsReadOnly();
        public int PathCount => _paths.Count;
        public int DataCount => _branches.Sum(b => b.Count);
        public bool IsEmpty => DataCount == 0;

        /// <summary>The branch at this path, made if missing, in path order.</summary>
        public List<T> EnsurePath(GH_Path path)
        {
            int i = _paths.BinarySearch(path);
            if (i >= 0) return _branches[i];
            i = ~i;
            var branch = new List<T>();
            _paths.Insert(i, path);
            _branches.Insert(i, branch);
            return branch;
        }
        public void Append(T data) => Append(data, new GH_Path(0));
        public void Append(T data, GH_Path path) => EnsurePath(path).Add(data);
        public void AppendRange(IEnumerable<T> data, GH_Path path) => EnsurePath(path).AddRange(data);

        /// <summary>The branch at this path, or null.</summary>
        public List<T> get_Branch(GH_Path path)
        {
            int i = _paths.BinarySearch(path);
            return i >= 0 ? _branches[i] : null;
        }
        IList IGH_Structure.get_Branch(GH_Path path) => get_Branch(path);
        /// <summary>The item at this path and index, or null when either is missing.</summary>
        public T get_DataItem(GH_Path path, int index)
        {
            var branch = get_Branch(path);
            return branch != null && index >= 0 && index < branch.Count ? branch[index] : default(T);
        }
        public void Clear()
        {
            _paths.Clear();
            _branches.Clear();
        }

        /// <summary>Every item, branch by branch.</summary>
        public IEnumerator<T> GetEnumerator() => _branches.SelectMany(b => b).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public override string ToString() => $"Tree ({PathCount} branches, {DataCount} items)";
    }
}
