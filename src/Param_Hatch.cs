/*
 * Holds references to Rhino hatch objects as a Grasshopper parameter. The user picks one or more
 * hatches through a filtered Rhino prompt, each pick is wrapped in a GH_Hatch, and after
 * collection the tree is checked for entries that no longer resolve. The same data tree drives the
 * viewport preview, where a colour is chosen per item, and baking, where each valid hatch is added
 * to the Rhino document and its new id reported. The selection filter is built once in the
 * constructor and shared by both prompts.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;

using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

using SpacePlanner.Icons;

namespace SpacePlanner
{
    public class Param_Hatch : GH_PersistentGeometryParam<GH_Hatch>, IGH_PreviewObject, IGH_BakeAwareObject
    {
        #region Privates
        private RhinoDoc m_doc;
        private GetObjectGeometryFilter m_filter;
        private bool m_hidden;

        /// <summary>
        /// temporary list for pick one or more geometry object
        /// </summary>
        List<GH_Hatch> m_selectedHatchList = new List<GH_Hatch>();
        #endregion

        public Param_Hatch() : base(new GH_InstanceDescription("Referenced Hatch", "Ha", "Rhino Hatch", Util.Category, Util.Subcategory))
        {
            // Wraps GetObjectFilter in a delegate so that both prompts accept only hatch objects
            // during selection.
            m_filter = new GetObjectGeometryFilter(GetObjectFilter);
        }

        /// <summary>
        /// Decides by the Rhino object type of each candidate; the geometry and component index
        /// arguments are not consulted.
        /// </summary>
        public bool GetObjectFilter(RhinoObject rhObj, GeometryBase geometry, ComponentIndex componentIndex)
        {
            if (rhObj.ObjectType == ObjectType.Hatch) return true;
            return false;
        }

        protected override GH_GetterResult Prompt_Singular(ref GH_Hatch value)
        {
            ObjRef geometryObject;
            // The second argument lets the prompt accept an empty pick. Value is set only when the
            // prompt returns Success together with a non-null reference; any other outcome leaves
            // it untouched and reports cancel.
            if (RhinoGet.GetOneObject("hatch object to reference", true, m_filter, out geometryObject) == Result.Success && geometryObject != null)
            {
                value = new GH_Hatch(geometryObject);
                return GH_GetterResult.success;
            }
            else
                return GH_GetterResult.cancel;
        }
        protected override GH_GetterResult Prompt_Plural(ref List<GH_Hatch> values)
        {
            m_selectedHatchList.Clear();
            ObjRef[] geometryObjects;
            // Each returned reference becomes one GH_Hatch, in the order the prompt returns them;
            // on failure, values is left as it was passed in.
            if (RhinoGet.GetMultipleObjects("hatch object to reference", true, m_filter, out geometryObjects) == Result.Success
                && geometryObjects != null)
            {
                foreach (ObjRef geom in geometryObjects)
                {
                    m_selectedHatchList.Add(new GH_Hatch(geom));
                }
                values = m_selectedHatchList;
                return GH_GetterResult.success;
            }
            else
                return GH_GetterResult.cancel;
        }

        protected override void OnVolatileDataCollected()
        {
            // Walks every branch of the collected tree and raises a warning for any null or
            // invalid entry; such entries stay in the tree.
            for (int p = 0; p < m_data.PathCount; p++)
            { 
                for (int i = 0; i < m_data.Branches[p].Count; i++)
                {
                    if (m_data.Branches[p][i] == null || (!m_data.Branches[p][i].IsValid))
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Referenced hatch object(s) could not be found in Rhino Document");
                }
            }
        }

        #region IGH_PreviewObject
        public void DrawViewportWires(IGH_PreviewArgs args)
        {
            for (int p = 0; p < m_data.PathCount; p++)
            {
                for (int i = 0; i < m_data.Branches[p].Count; i++)
                {
                    if (m_data.Branches[p][i] != null && m_data.Branches[p][i].IsValid)
                    {
                        GH_PreviewWireArgs wireArgs = null;
                        // Colour precedence: the selection colour wins, then the item's own hatch
                        // colour if it overrides the default, otherwise the default preview wire
                        // colour.
                        if (Attributes.Selected)
                        {
                            wireArgs = new GH_PreviewWireArgs(args.Viewport, args.Display, args.WireColour_Selected, args.DefaultCurveThickness);
                        }
                        else if (m_data.Branches[p][i].ColorOverwritted)
                        {
                            wireArgs = new GH_PreviewWireArgs(args.Viewport, args.Display, m_data.Branches[p][i].HatchColor, args.DefaultCurveThickness);
                        }
                        else
                        {
                            wireArgs = new GH_PreviewWireArgs(args.Viewport, args.Display, args.WireColour, args.DefaultCurveThickness);
                        }

                        m_data.Branches[p][i].DrawViewportWires(wireArgs);
                    }
                }
            }
        }

        public void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            for (int p = 0; p < m_data.PathCount; p++)
            {
                for (int i = 0; i < m_data.Branches[p].Count; i++)
                {
                    if (m_data.Branches[p][i] != null && m_data.Branches[p][i].IsValid)
                    {
                        GH_PreviewMeshArgs meshArgs = null;
                        // Uses the same precedence as the wire pass, with the hatch colour wrapped
                        // in a new display material for the shaded fill.
                        if (Attributes.Selected)
                        {
                            meshArgs = new GH_PreviewMeshArgs(args.Viewport, args.Display, args.ShadeMaterial_Selected, args.MeshingParameters);
                        }
                        else if (m_data.Branches[p][i].ColorOverwritted)
                        {
                            meshArgs = new GH_PreviewMeshArgs(args.Viewport, args.Display, new Rhino.Display.DisplayMaterial(m_data.Branches[p][i].HatchColor), args.MeshingParameters);
                        }
                        else
                        {
                            meshArgs = new GH_PreviewMeshArgs(args.Viewport, args.Display, args.ShadeMaterial, args.MeshingParameters);
                        }

                        m_data.Branches[p][i].DrawViewportMeshes(meshArgs);
                    }
                }
            }
        }
        #endregion

        #region IGH_BakeAwareObject
        public void BakeGeometry(RhinoDoc doc, List<Guid> obj_ids)
        {
            // Passing null makes the other overload fall back to the document's default
            // attributes.
            BakeGeometry(doc, null, obj_ids);
        }

        public void BakeGeometry(RhinoDoc doc, ObjectAttributes att, List<Guid> obj_ids)
        {
            if (att == null)
                att = doc.CreateDefaultAttributes();

            // Null or invalid items are skipped, and an item whose own bake returns false adds no
            // id, so obj_ids can end up holding fewer entries than the tree.
            foreach (var goo in m_data)
            {
                Guid obj_guid;
                if (goo != null && goo.IsValid && goo.BakeGeometry(doc, att, out obj_guid))
                {
                    obj_ids.Add(obj_guid);
                }
            }
        }
        #endregion

        #region Properties
        protected override System.Drawing.Bitmap Icon => IconResources.Icon_Param_Hatch;

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        public override Guid ComponentGuid => new Guid("6F56C159-CF02-4EBF-B66B-C42A63AAA89F");

        public bool Hidden
        {
            get { return m_hidden; }
            set { m_hidden = value; }
        }

        public bool IsPreviewCapable => true;

        /// <summary>
        /// Computed from the stored geometry by the base class helper.
        /// </summary>
        public BoundingBox ClippingBox => Preview_ComputeClippingBox();

        /// <summary>
        /// Bake is offered only while the parameter holds data.
        /// </summary>
        public bool IsBakeCapable => !m_data.IsEmpty;
        #endregion
    }
}
