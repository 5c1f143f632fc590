/*
 * Lists the layers of the active Rhino document as a tree in a floating Grasshopper parameter and
 * outputs the layers the user has checked. Layers are first read into a tree keyed by sort
 * indices, then laid out again in an "assorted" tree whose branches follow each parent's position.
 * Both trees hold the same GH_Layer objects, so a flag changed in one shows in the other. Checked
 * and expanded flags carry over between rebuilds by layer ID and are saved with the definition. On
 * load they are restored only if the document name still matches, and switching the active Rhino
 * document clears them all.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Resources;
using System.Windows;
using GH_IO.Serialization;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Canvas.Interaction;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Types.Transforms;
using Rhino;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.UI;
using SpacePlanner.Icons;
using RectangleF = System.Drawing.RectangleF;

namespace SpacePlanner
{
    public class Comp_LayerPicker : GH_Param<GH_Layer>
    {
        /// <summary>
        /// Layers keyed by sort-index paths, built by PopulateLayerTree. Hit testing, sub-layer
        /// selection and Write all work on this tree.
        /// </summary>
        private GH_Structure<GH_Layer> _layerDataTree;
        /// <summary>
        /// The same layer objects as _layerDataTree, placed by AssortLayerTreePath. Only this tree
        /// feeds the parameter's output.
        /// </summary>
        private GH_Structure<GH_Layer> _assortedLayerTree;
        /// <summary>
        /// Name of the document the flags belong to, with "UnNamed" standing for a document that
        /// has no name. PushLayerState compares the current name against it.
        /// </summary>
        private string _documentName;
        /// <summary>
        /// Entries parsed by Read, applied to the tree in AddedToDocument.
        /// </summary>
        private List<LayerUserData> _layerDataList;
        /// <summary>
        /// Active Rhino document at the time the parameter is added, replaced whenever the active
        /// document changes.
        /// </summary>
        private RhinoDoc _doc;
        public GH_Structure<GH_Layer> LayerDataTree { get => _layerDataTree; set => _layerDataTree = value; }
        public override GH_ParamKind Kind => GH_ParamKind.floating;
        protected override Bitmap Icon => IconResources.Icon_Comp_LayerPicker;
        public override GH_ParamData DataType => GH_ParamData.remote;
        public override GH_Exposure Exposure => GH_Exposure.primary;
        public override Guid ComponentGuid => new Guid("237FBD0B-EA96-4161-AC6D-D2F0A4D3816D");

        public override void AddedToDocument(GH_Document document)
        {
            _doc = RhinoDoc.ActiveDoc;

            // Order matters here. The tree must exist before saved flags can be pushed onto it.
            // _documentName is overwritten only after PushLayerState, so the comparison sees the
            // name read from the file, or null when nothing was read, which never equals a current
            // name.
            Recompute();
            PushLayerState(_layerDataTree, _layerDataList);
            if (_doc.Name == null)
                _documentName = "UnNamed";
            else
                _documentName = _doc.Name;
            // Subscribed here and unsubscribed in RemovedFromDocument, so the handler runs only
            // while the parameter is on a canvas.
            RhinoDoc.ActiveDocumentChanged += OnRhinoDoc_ActiveDocumentChanged;
            base.AddedToDocument(document);
        }

        public override void RemovedFromDocument(GH_Document document)
        {
            if (_doc.Name == null)
                _documentName = "UnNamed";
            else
                _documentName = _doc.Name;

            _doc.Dispose();
            RhinoDoc.ActiveDocumentChanged -= OnRhinoDoc_ActiveDocumentChanged;
            base.RemovedFromDocument(document);
        }

        public override void DocumentContextChanged(GH_Document document, GH_DocumentContext context)
        {
            if (_doc.Name == null)
                _documentName = "UnNamed";
            else
                _documentName = _doc.Name;
            base.DocumentContextChanged(document, context);
            // Rebuilds from the current layer table, keeping flags by layer ID, then re-solves so
            // the output matches.
            Recompute();
            ExpireSolution(true);
        }

        private void OnRhinoDoc_ActiveDocumentChanged(object sender, DocumentEventArgs e)
        {
            _doc = RhinoDoc.ActiveDoc;
            if (_doc.Name == null)
                _documentName = "UnNamed";
            else
                _documentName = _doc.Name;
            Recompute();
            // Recompute carries flags over by layer ID. Clearing them afterwards makes the newly
            // active document start with nothing checked or expanded.
            RefreshLayerState();
            ExpireSolution(true);
        }
        public Comp_LayerPicker() : base(new GH_InstanceDescription("Layer Picker", "LP", "Pick layer(s) from Rhino document", Util.Category, Util.Subcategory))
        {
            // Starts empty, so PushLayerState returns false for a picker that was never loaded
            // from a file.
            _layerDataList = new List<LayerUserData>();
            Attributes = new Attr_LayerPicker(this);
        }

        public void Recompute()
        {
            // The previous tree is passed in so that checked and expanded flags survive the
            // rebuild.
            _layerDataTree = PopulateLayerTree(_doc, _layerDataTree);
            _assortedLayerTree = AssortLayerTreePath(_layerDataTree);
        }

        public void RefreshLayerState()
        {
            foreach (GH_Layer layer in _layerDataTree)
            {
                layer.IsChecked = false;
                layer.IsExpanded = false;
            }
        }
        private bool PushLayerState(GH_Structure<GH_Layer> layerTree, List<LayerUserData> layerDatas)
        {
            // With no saved state there is nothing to apply and no re-solve is triggered.
            if(layerDatas == null || layerDatas.Count <= 0)
                return false;
            string docName = "UnNamed";
            if (_doc.Name != null)
                docName = _doc.Name;
            if (docName == _documentName)
            {
                foreach (var layerData in layerDatas)
                {
                    try
                    {
                        // Saved Ids are GUID strings written by Write, so the comparison is done
                        // on strings. A saved entry with no matching layer makes First throw, and
                        // the catch skips it, so such entries are dropped quietly.
                        GH_Layer layer = layerTree.First(x => x.Value.Id.ToString() == layerData.Id);
                        layer.IsChecked = layerData.IsChecked;
                        layer.IsExpanded = layerData.IsExpanded;
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }
                // Re-solves so the output shows the restored checks.
                ExpireSolution(true);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Places top-level layers in branch {0} in the order they are met, and each layer's
        /// children in branch {parentBranch;parentIndex}. The dictionary maps a layer's original
        /// path string to where it landed. For example, roots {1} and {4} land at {0}[0] and
        /// {0}[1]. Child {4;2} then looks up "{4}", gets ({0},1) and goes to branch {0;1} at index
        /// 0. A child met before its parent keeps its culled original path as its branch.
        /// </summary>
        public GH_Structure<GH_Layer> AssortLayerTreePath(GH_Structure<GH_Layer> layerTree)
        {
            GH_Structure<GH_Layer> tempLayerTree = new GH_Structure<GH_Layer>();
            int tempIndex = 0;
            Dictionary<string, PathIndex> tempIndexDic = new Dictionary<string, PathIndex>();
            foreach (var branch in layerTree.Branches)
            {
                foreach (var layer in branch)
                {
                    GH_Path path = layer.LayerPath;
                    if (path.Length <= 1)
                    {
                        GH_Path p = new GH_Path(0);
                        var targetBranch = tempLayerTree.get_Branch(p);
                        if (targetBranch != null)
                            tempIndex = targetBranch.Count;
                        else
                            tempIndex = 0;
                        // Dictionary.Add throws if two layers produce the same path string, so
                        // original paths must be unique.
                        tempIndexDic.Add(path.ToString(), new PathIndex(p,tempIndex));
                        tempLayerTree.Append(layer, p);
                        // The layer object records its own place in the assorted tree.
                        layer.PathIndex = new PathIndex(p, tempIndex);
                    }
                    else
                    {
                        GH_Path parent = path.CullElement();
                        if (tempIndexDic.TryGetValue(parent.ToString(), out var indexPair))
                        {
                            parent = indexPair.Path.AppendElement(indexPair.Index);
                        }
                        var targetBranch = tempLayerTree.get_Branch(parent);
                        if (targetBranch != null)
                            tempIndex = targetBranch.Count;
                        else
                            tempIndex = 0;
                        tempIndexDic.Add(path.ToString(), new PathIndex(parent, tempIndex));
                        tempLayerTree.Append(layer, parent);
                        layer.PathIndex = new PathIndex(parent, tempIndex);
                    }
                }
            }
            return tempLayerTree;
        }
        /// <summary>
        /// The output is rebuilt from the assorted tree on each solve. Only checked, valid and
        /// undeleted layers are kept, on their assorted branch paths, so output branches mirror
        /// layer nesting. A branch with nothing checked adds nothing to the output.
        /// </summary>
        protected override void CollectVolatileData_Custom()
        {
            m_data.Clear();
            foreach (GH_Path path in _assortedLayerTree.Paths) // ordered copy.
            {
                for (int i = 0; i < _assortedLayerTree.get_Branch(path).Count; i++)
                {
                    GH_Layer layer = _assortedLayerTree.get_DataItem(path,i);
                    if (layer.IsValid && !layer.IsDeleted && layer.IsChecked)
                        m_data.Append(layer, path);
                }
            }
        }
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // document state and which layers are selected and which branches are expanded.
            writer.SetString("Doc Name", _doc.Name ?? "UnNamed");
            // Each layer is stored as "id,checked,expanded", indexed in tree order.
            GH_IWriter chunk = writer.CreateChunk("Layer Chunk");
            int i = 0;
            foreach (GH_Layer layer in _layerDataTree)
            {
                string id = layer.LayerId.ToString();
                bool isChecked = layer.IsChecked;
                bool isExpanded = layer.IsExpanded;

                // A bool is interpolated as "True" or "False", which bool.Parse in LayerUserData
                // accepts. A GUID contains no comma, so splitting on ',' gives back exactly three
                // parts.
                chunk.SetString("layerData", i, $"{id},{isChecked},{isExpanded}");
                i++;
            }
            return base.Write(writer);
        }
        /// <summary>
        /// Read only fills _layerDataList and _documentName and touches no layer. The list takes
        /// effect when PushLayerState runs.
        /// </summary>
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            if(_layerDataList != null)
                _layerDataList.Clear();
            else
                _layerDataList = new List<LayerUserData>();
           
            _documentName = reader.GetString("Doc Name");
            GH_IReader chunk = reader.FindChunk("Layer Chunk");
            foreach (var item in chunk.Items)
            {
                // Item indices are ignored and entries are taken in the order they appear in the
                // chunk.
                _layerDataList.Add(new LayerUserData(item._string));
            }
            return base.Read(reader);
        }

        /// <summary>
        /// Each path lists the sort indices of a layer's ancestors followed by its own. For
        /// example, a layer with SortIndex 7 under a parent with 2, under a root with 0, gets
        /// {0;2;7} and IndentMultiplier 2. Flags come from previousTree by matching LayerId, with a
        /// full scan per layer, so the cost grows with the square of the layer count. If several
        /// entries match, the last one wins.
        /// </summary>
        public GH_Structure<GH_Layer> PopulateLayerTree(RhinoDoc doc,GH_Structure<GH_Layer> previousTree)
        {
            LayerTable layerTable = doc.Layers;
            if (layerTable == null)
                return null;
            GH_Structure<GH_Layer> tempTree = new GH_Structure<GH_Layer>();

            foreach (Layer layer in layerTable)
            {
                // Deleted layers are skipped, so they never appear in the tree or the output.
                if (layer.IsDeleted)
                    continue;
                GH_Path path = new GH_Path();
                path = path.AppendElement(layer.SortIndex);
                SearchAncestorPath(layerTable, layer, ref path);

                //check for 'Expanded State' & 'Checked State'
                bool isExpanded = false;
                bool isChecked = false;
                if (previousTree != null)
                {
                    foreach (var branch in previousTree.Branches)
                    {
                        foreach (var dataLayer in branch)
                        {
                            if (dataLayer.LayerId == layer.Id)
                            {
                                isExpanded = dataLayer.IsExpanded;
                                isChecked = dataLayer.IsChecked;
                            }
                        }
                    }
                }

                // The bounds start empty, and an empty RectangleF contains no point, so
                // IsLayerToggled cannot hit this layer until its bounds are set.
                GH_Layer tempLayer = new GH_Layer(layer)
                {
                    LayerId = layer.Id,
                    Index = layer.Index,
                    SortIndex = layer.SortIndex,
                    LayerPath = path,
                    IndentMultiplier = path.Length - 1,
                    ParentLayerId = layer.ParentLayerId,
                    LayerName = layer.Name,
                    FullName = layer.FullPath,
                    IsDeleted = layer.IsDeleted,
                    HasSubLayers = layer.GetChildren() != null,
                    HasParentLayer = layer.ParentLayerId != Guid.Empty,
                    IsExpanded = isExpanded,
                    IsChecked = isChecked,
                    CheckBoxBounds = RectangleF.Empty,
                    ExpandCollapseBounds = RectangleF.Empty,
                    StringContentBounds = RectangleF.Empty
                };
                tempTree.Append(tempLayer, path);
            }
            return tempTree;
        }

        /// <summary>
        /// Climbs the parent IDs recursively, prepending each ancestor's sort index so the root
        /// comes first. It stops at a layer with no parent, or when a parent ID is not found, which
        /// leaves a shorter path.
        /// </summary>
        public void SearchAncestorPath(LayerTable layerTable, Layer layer, ref GH_Path layerPath)
        {
            if (layer.ParentLayerId != Guid.Empty)
            {
                var parent = layerTable.FindId(layer.ParentLayerId);
                if (parent == null)
                    return;
                layerPath = layerPath.PrependElement(parent.SortIndex);
                SearchAncestorPath(layerTable, parent, ref layerPath);
            }
        }
        /// <summary>
        /// Checks the layer and every descendant at any depth. IsAncestor is true when
        /// layer.LayerPath is an ancestor path of the sub-layer's path. The generation count
        /// written to index is not used. The whole tree is scanned, because descendants can sit in
        /// many branches.
        /// </summary>
        public void SelectSubLayers(GH_Layer layer, GH_Structure<GH_Layer> dataTree)
        {
            int index = 0;
            //select itself first
            layer.IsChecked = true;
            if (!layer.HasSubLayers)
                return;

            foreach (var branch in dataTree.Branches)
            {
                foreach (var subLayer in branch)
                {
                    if (subLayer.LayerPath.IsAncestor(layer.LayerPath, ref index))
                    {
                        subLayer.IsChecked = true;
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors SelectSubLayers, clearing the layer and all its descendants.
        /// </summary>
        public void UnSelectSubLayers(GH_Layer layer, GH_Structure<GH_Layer> dataTree)
        {
            int index = 0;
            layer.IsChecked = false;
            if (!layer.HasSubLayers)
                return;
            foreach (var branch in dataTree.Branches)
            {
                foreach (var subLayer in branch)
                {
                    if (subLayer.LayerPath.IsAncestor(layer.LayerPath, ref index))
                    {
                        subLayer.IsChecked = false;
                    }
                }
            }
        }
        /// <summary>
        /// Hit-tests a click against each layer, skipping layers that IsVisible rejects. The first
        /// hit wins, and the expand/collapse box is tested before the checkbox. The click changes
        /// the layer's state here, and the returned mode tells the caller which kind of change was
        /// made.
        /// </summary>
        public UIMode IsLayerToggled(GH_Structure<GH_Layer> layerDataTree, PointF mouseLocation)
        {
            foreach (var branch in layerDataTree.Branches)
            {
                foreach (var layer in branch)
                {
                    if(!layer.IsVisible(layerDataTree))
                        continue;

                    // Check if the expand/collapse button was clicked
                    if (layer.ExpandCollapseBounds.Contains(mouseLocation))
                    {
                        layer.IsExpanded = !layer.IsExpanded;
                        return UIMode.CollapseExpand;
                    }

                    // Check if the select checkbox was clicked
                    if (layer.CheckBoxBounds.Contains(mouseLocation))
                    {
                        // Toggling a checkbox sets the layer's whole subtree to the same state.
                        layer.IsChecked = !layer.IsChecked;
                        if(layer.IsChecked)
                            SelectSubLayers(layer, layerDataTree);
                        else
                            UnSelectSubLayers(layer, layerDataTree);
                        return UIMode.ToggleLayer;
                        
                    }
                }
            }

            return UIMode.None;
        }


    }

    /// <summary>
    /// Parsed form of one "id,checked,expanded" entry written by Write. A string with fewer than
    /// three comma-separated parts makes the indexer throw. bool.Parse throws on any value other
    /// than True or False, ignoring case and surrounding whitespace.
    /// </summary>
    public struct LayerUserData
    {
        public string Id;
        public bool IsChecked;
        public bool IsExpanded;
        public LayerUserData(string stringData)
        {
            string[] split = stringData.Split(',');
            Id = split[0];
            IsChecked = bool.Parse(split[1]);
            IsExpanded = bool.Parse(split[2]);
        }
    }
}
