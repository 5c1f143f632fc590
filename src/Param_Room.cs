/*
 * Defines a Grasshopper parameter for room objects whose data comes only through wires; both
 * prompts accept without asking. The preview draws each valid room's hatch fill, region outlines,
 * label and optional leader line, switching to the selection material when the parameter is
 * selected. Baking creates a fresh time-stamped layer under a shared parent bake layer. It then
 * writes each valid room's hatch below the existing objects in display order and its label and
 * leader above them, gathering hatches into one group and labels into another.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Kernel;

using Rhino.DocObjects;
using Rhino.Geometry;

using SpacePlanner.Icons;
using Rhino.FileIO;
using Rhino;
using Rhino.Display;

namespace SpacePlanner
{
    public class Param_Room : GH_PersistentGeometryParam<GH_Room>, IGH_PreviewObject, IGH_BakeAwareObject
    {
        public override Guid ComponentGuid => new Guid("A752673C-C860-4DF6-926B-A10C5E474088");

        public bool Hidden { get; set; }

        public bool IsPreviewCapable => true;

        protected override System.Drawing.Bitmap Icon => IconResources.Icon_Comp_SpaceGenerator;

        public BoundingBox ClippingBox => BoundingBox.Unset;

        /// <summary>
        /// Bake is offered even when the parameter holds no data.
        /// </summary>
        public bool IsBakeCapable => true;

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override GH_GetterResult Prompt_Plural(ref List<GH_Room> values)
        {
            return GH_GetterResult.accept;
        }

        protected override GH_GetterResult Prompt_Singular(ref GH_Room value)
        {
            return GH_GetterResult.accept;
        }

        #region IGH_Preview Members
        public void DrawViewportWires(IGH_PreviewArgs args)
        {
            // The wire pass draws only the leader and the label; hatches and outlines are drawn in
            // the mesh pass.
            foreach (var rm in m_data)
            {
                if (rm != null && rm.IsValid)
                {
                    // A leader is drawn only when both the label and the leader are visible,
                    // always in fixed green whether or not the parameter is selected.
                    if (rm.IsLabelVisible && rm.IsLeaderVisible)
                    {
                        args.Display.DrawLine(rm.GetLabelLeader, System.Drawing.Color.Green);
                    }
                    if (Attributes.Selected)
                    {
                        if (rm.IsLabelVisible)
                        {
                            rm.RM_Label.DrawViewportWires(new GH_PreviewWireArgs(args.Viewport, args.Display, args.WireColour_Selected, args.DefaultCurveThickness));
                        }
                    }
                    else
                    {
                        if (rm.IsLabelVisible)
                        {
                            rm.RM_Label.DrawViewportWires(new GH_PreviewWireArgs(args.Viewport, args.Display, rm.RM_Attribute.LabelColor, args.DefaultCurveThickness));
                        }
                    }
                }
            }
        }

        public void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            foreach (var rm in m_data)
            {
                if (rm != null && rm.IsValid)
                {
                    if (rm.IsLabelVisible && rm.IsLeaderVisible)
                    {
                        args.Display.DrawLine(rm.GetLabelLeader, System.Drawing.Color.Green);
                    }
                    // When selected, the hatch, outlines and label all use the selection material;
                    // outlines are drawn at width 2 in its diffuse colour.
                    if (Attributes.Selected)
                    {
                        rm.RM_Hatch.DrawViewportMeshes(new GH_PreviewMeshArgs(args.Viewport, args.Display, args.ShadeMaterial_Selected, args.MeshingParameters));
                        foreach (Curve crv in rm.RoomRegion)
                        {
                            args.Display.DrawCurve(crv, args.ShadeMaterial_Selected.Diffuse, 2);
                        }

                        if (rm.IsLabelVisible)
                        {
                            rm.RM_Label.DrawViewportMeshes(new GH_PreviewMeshArgs(args.Viewport, args.Display, args.ShadeMaterial_Selected, args.MeshingParameters));
                        }
                    }
                    else
                    {
                        // When not selected, the fill takes the room attribute colour, outlines
                        // are black, and the label is drawn as wires in the label colour.
                        rm.RM_Hatch.DrawViewportMeshes(new GH_PreviewMeshArgs(args.Viewport, args.Display, new Rhino.Display.DisplayMaterial(rm.RM_Attribute.AttributeColor), args.MeshingParameters));

                        foreach (Curve crv in rm.RoomRegion)
                        {
                            args.Display.DrawCurve(crv, System.Drawing.Color.Black, 2);
                        }

                        if (rm.IsLabelVisible)
                        {
                            rm.RM_Label.DrawViewportWires(new GH_PreviewWireArgs(args.Viewport, args.Display, rm.RM_Attribute.LabelColor, args.DefaultCurveThickness));
                        }
                    }
                }
            }
        }
        #endregion

        #region IGH_BakeAwareObject Members
        public void BakeGeometry(RhinoDoc doc, List<Guid> obj_ids)
        {
            // Each bake gets its own child layer, named from the current local date and time.
            var bakeNewLayerIndex = doc.Layers.Add($"Bake @ {DateTime.Now.ToString()}", System.Drawing.Color.Black);      // Add new layer

            var bakeMainLayer = doc.Layers.FindName(DocProperty.BAKELAYERNAME);
            // The parent layer is created only when none exists by that name yet; later bakes find
            // it by name and reuse it.
            if (bakeMainLayer == null)  //if there's no bake layer yet
            {
                var bakeMainLayerIndex = doc.Layers.Add(DocProperty.BAKELAYERNAME, System.Drawing.Color.Black);          // Create main new layer for child layers generated in future bakes
                bakeMainLayer = doc.Layers.FindIndex(bakeMainLayerIndex);
            }

            // Attaching the new layer under the parent keeps all bake layers nested in one place.
            doc.Layers.FindIndex(bakeNewLayerIndex).ParentLayerId = bakeMainLayer.Id;                                 // Set parent layer BAKE as parent for this bake

            ObjectAttributes att = new ObjectAttributes();
            att.LayerIndex = bakeNewLayerIndex;                                                      // Set to bake on new layer
            // Only the layer index reaches the other overload, which builds its own attributes
            // from it.
            BakeGeometry(doc, att, obj_ids);                                    // Bake on new layer
        }

        public void BakeGeometry(RhinoDoc doc, ObjectAttributes att, List<Guid> obj_ids)
        {
            // Only the layer index of att is used, so any other attribute it carries is dropped. A
            // single newAttrib instance is reused and mutated for every object baked.
            var layerIndex = att.LayerIndex;
            var newAttrib = new ObjectAttributes();
            newAttrib.LayerIndex = layerIndex;

            List<Guid> hatchGroup = new List<Guid>();
            List<Guid> labelGroup = new List<Guid>();

            // Both bounds start at 0, so min is at most 0 and max is at least 0. For example, with
            // existing display orders of 3 and 7, min stays 0 and max becomes 7, giving hatches
            // -100 and labels 107.
            int minDisplayOrder = 0;
            int maxDisplayOrder = 0;
            int objCount = 0;
            foreach (RhinoObject pt in doc.Objects)
            {
                minDisplayOrder = Math.Min(minDisplayOrder, pt.Attributes.DisplayOrder);
                maxDisplayOrder = Math.Max(maxDisplayOrder, pt.Attributes.DisplayOrder);
                objCount++;
            }

            for (int p = 0; p < m_data.PathCount; p++) //Loop Path Group
            {
                for (int i = 0; i < m_data.Branches[p].Count; i++) //Loop Branch
                {
                    if (m_data.Branches[p][i] != null && m_data.Branches[p][i].IsValid)
                    {
                        // Display order is set before each add because newAttrib is shared by the
                        // hatch, the label and the leader.
                        newAttrib.DisplayOrder = minDisplayOrder - 100;
                        m_data.Branches[p][i].RM_Hatch.BakeGeometry(doc, newAttrib, out Guid hatchID);
                        hatchGroup.Add(hatchID);

                        if (m_data.Branches[p][i].IsLabelVisible)
                        {
                            newAttrib.DisplayOrder = maxDisplayOrder + 100;
                            m_data.Branches[p][i].RM_Label.BakeGeometry(doc, newAttrib, out Guid txtID);

                            // A leader is baked only along with a visible label, and its id goes
                            // into the label group ahead of the text id.
                            if (m_data.Branches[p][i].IsLeaderVisible)
                            {
                                Guid leaderId = doc.Objects.AddLine(m_data.Branches[p][i].GetLabelLeader, newAttrib);
                                labelGroup.Add(leaderId);
                            }

                            labelGroup.Add(txtID);
                        }
                    }
                }
            }
            // One group holds all baked hatches and another holds all labels and leaders; ids are
            // reported hatches first.
            doc.Groups.Add(hatchGroup);
            doc.Groups.Add(labelGroup);
            obj_ids.AddRange(hatchGroup);
            obj_ids.AddRange(labelGroup);

            newAttrib.Dispose();
        }
        #endregion

        public Param_Room() : base(new GH_InstanceDescription("Room", "RM", "Room Object", Util.Category, Util.Subcategory)) 
        {
        }

        protected override void OnVolatileDataCollected()
        {
            for (int p = 0; p < m_data.PathCount; p++)
            {
                for (int i = 0; i < m_data.Branches[p].Count; i++)
                {
                    // Warns for each null or invalid room; such entries stay in the tree.
                    if (m_data.Branches[p][i] == null || (!m_data.Branches[p][i].IsValid))
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Invalid Room");
                }
            }
        }
    }
}
