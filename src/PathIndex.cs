/*
 * Pairs a Grasshopper data-tree path with an item index.
 */
using Grasshopper.Kernel.Data;

namespace SpacePlanner
{
    public struct PathIndex
    {
        public PathIndex(GH_Path path, int index)
        {
            Path = path;
            Index = index;
        }

        public GH_Path Path { get; set; }
        public int Index { get; set; }
    }
}
