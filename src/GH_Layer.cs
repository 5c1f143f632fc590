/*
 * Wraps a Rhino Layer as Grasshopper goo and adds per-layer state for a tree-style layer list: a
 * path in a data tree, parent links, expand and check flags, and screen rectangles used for
 * drawing. IsVisible and CheckFlag both look up the other entries of the same GH_Structure by
 * GH_Path. Each LayerPath must therefore place the layer in that tree, with its parent as item 0
 * of the branch at the culled path. Brush and LayerNameFont pick the drawing style from IsChecked.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Collections;
using Rhino.DocObjects;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Grasshopper.Kernel.Data;
using System.Reflection.Emit;
using GH_IO.Types;
using Font = System.Drawing.Font;

namespace SpacePlanner
{
    public class GH_Layer : GH_Goo<Layer>
    {
        /// <summary>
        /// Set only by the Layer constructor from Layer.IsValid; the parameterless constructor
        /// leaves it false.
        /// </summary>
        private bool isValid { get; set; }
        public override bool IsValid
        {
            get { return isValid; }
        }
        public override string TypeName
        {
            get { return "Rhino Layer"; }
        }
        public override string TypeDescription
        {
            get { return "Layer Object in Current Rhino Document"; }
        }
        /// <summary>
        /// The copy shares the same Layer and gets its validity recomputed. None of the tree and UI
        /// properties below are carried over.
        /// </summary>
        public override IGH_Goo Duplicate()
        {
            return new GH_Layer(Value);
        }
        public override string ToString()
        {
            // Needs a non-null Layer.
            return Value.FullPath;
        }

        // Constructors:
        public GH_Layer() : base()
        {
        }
        public GH_Layer(Layer layer) : base(layer)
        {
            isValid = layer.IsValid;
        }

        //Properties
        public Guid LayerId { get; set; }
        public int Index { get; set; }
        public int SortIndex { get; set; }
        public GH_Path LayerPath { get; set; }
        public int IndentMultiplier { get; set; }
        public Guid ParentLayerId { get; set; }
        public string LayerName { get; set; }
        public string FullName { get; set; }
        public bool IsDeleted { get; set; }
        public bool HasSubLayers { get; set; }
        public bool HasParentLayer { get; set; }
        public GH_Layer ParentLayer { get; set; }
        public bool IsExpanded { get; set; }
        public bool IsChecked { get; set; }
        public RectangleF CheckBoxBounds { get; set; }
        public RectangleF ExpandCollapseBounds { get; set; }
        public RectangleF StringContentBounds { get; set; }
        public PathIndex PathIndex { get; set; }
        public Brush Brush
        {
            get
            {
                if (IsChecked)
                    return Brushes.Black;
                else
                    return Brushes.DarkSlateGray;
            }
        }
        public Font LayerNameFont
        {
            get
            {
                if (IsChecked)
                    return GH_FontServer.StandardBold;
                else
                    return GH_FontServer.Standard;
            }
        }

        /// <summary>
        /// Walks up the path one level at a time and returns false at the first collapsed ancestor,
        /// taken as item 0 of its branch. Example: path {0;2;1} checks {0;2} and then {0}. A
        /// top-level path of length 1 is visible without any check. Invalid or deleted layers are
        /// never visible.
        /// </summary>
        public bool IsVisible(GH_Structure<GH_Layer> layerDataTree)
        {
            if (!IsValid || IsDeleted) return false;
            bool bvisible = true;
            GH_Path path = this.LayerPath;
            while (path.Length>1)
            {
                path = path.CullElement();
                bvisible = layerDataTree.get_DataItem(path, 0).IsExpanded;
                if (!bvisible) return false;
            }
            return true;
        }

        /// <summary>
        /// Gives the tri-state check mark by scanning every layer in the tree for descendants of
        /// this path. A checked layer is CheckedSome if any descendant is unchecked, otherwise
        /// CheckedAll. An unchecked layer is CheckedSome if any descendant is checked, otherwise
        /// Unchecked. A layer without sublayers skips the scan.
        /// </summary>
        public CheckFlag CheckFlag(GH_Structure<GH_Layer> layerDataTree)
        {
            int p = 0;
            if (this.IsChecked)
            {
                if (!HasSubLayers) return SpacePlanner.CheckFlag.CheckedAll;
                foreach (List<GH_Layer> branch in layerDataTree.Branches)
                {
                    foreach (GH_Layer layer in branch)
                    {
                        if (layer.LayerPath.IsAncestor(this.LayerPath, ref p) && !layer.IsChecked)
                            return SpacePlanner.CheckFlag.CheckedSome;
                    }
                }
                return SpacePlanner.CheckFlag.CheckedAll;
            }
            else
            {
                if (!HasSubLayers) return SpacePlanner.CheckFlag.Unchecked;
                foreach (List<GH_Layer> branch in layerDataTree.Branches)
                {
                    foreach (GH_Layer layer in branch)
                    {
                        if (layer.LayerPath.IsAncestor(this.LayerPath, ref p) && layer.IsChecked)
                            return SpacePlanner.CheckFlag.CheckedSome;
                    }
                }
                return SpacePlanner.CheckFlag.Unchecked;
            }
        }
    }
}
