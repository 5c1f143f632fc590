/*
 * References Rhino text objects as a Grasshopper parameter. A filtered Rhino prompt picks one or
 * more text entities, each is wrapped in a GH_TextEntity, and collection warns about entries that
 * no longer resolve. Both preview passes draw every valid text as wires using the same colour
 * precedence. Baking adds each valid text to the Rhino document, using default attributes when
 * none are given.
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
    public class Param_TextEntity : GH_PersistentGeometryParam<GH_TextEntity>, IGH_PreviewObject, IGH_BakeAwareObject
    {
        #region Privates
        private RhinoDoc m_doc;
        private GetObjectGeometryFilter m_filter;
        private bool m_hidden;

        /// <summary>
        /// temporary list for pick one or more geometry object
        /// </summary>
        List<GH_TextEntity> m_selectedText = new List<GH_TextEntity>();
        #endregion
        
        public Param_TextEntity() : base(new GH_InstanceDescription("Referenced Text", "Tx", "Rhino Text", Util.Category, Util.Subcategory))
        {
            // Wraps GetObjectFilter so that both prompts accept only text geometry.
            m_filter = new GetObjectGeometryFilter(GetObjectFilter);
        }

        protected override GH_GetterResult Prompt_Singular(ref GH_TextEntity value)
        {
            ObjRef geometryObject;
            // Value is set only when the prompt returns Success with a non-null reference;
            // otherwise cancel is reported and value is left untouched.
            if (RhinoGet.GetOneObject("text object to reference", true, m_filter, out geometryObject) == Result.Success && geometryObject != null)
            {
                value = new GH_TextEntity(geometryObject);
                return GH_GetterResult.success;
            }
            else
                return GH_GetterResult.cancel;
        }

        /// <summary>
        /// Tests the candidate's geometry type rather than its object type, so any object whose
        /// geometry is a TextEntity passes.
        /// </summary>
        public bool GetObjectFilter(RhinoObject rhObj, GeometryBase geometry, ComponentIndex componentIndex)
        {
            if (geometry is TextEntity) return true;
            return false;
        }

        protected override GH_GetterResult Prompt_Plural(ref List<GH_TextEntity> values)
        {
            m_selectedText.Clear();
            ObjRef[] geometryObjects;
            // Each returned reference becomes one GH_TextEntity; on failure, values is left as it
            // was passed in.
            if (RhinoGet.GetMultipleObjects("text object to reference", true, m_filter, out geometryObjects) == Result.Success
                && geometryObjects != null)
            {
                foreach (ObjRef geom in geometryObjects)
                {
                    m_selectedText.Add(new GH_TextEntity(geom));
                }
                values = m_selectedText;
                return GH_GetterResult.success;
            }
            else
                return GH_GetterResult.cancel;
        }

        protected override void OnVolatileDataCollected()
        {
            for (int p = 0; p < m_data.PathCount; p++)
            {
                for (int i = 0; i < m_data.Branches[p].Count; i++)
                {
                    // Raises a warning for any null or invalid entry; such entries stay in the
                    // tree.
                    if (m_data.Branches[p][i] == null || (!m_data.Branches[p][i].IsValid))
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Referenced text object(s) could not be found in Rhino Document");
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
                        // Colour precedence: the selection colour first, then the item's own text
                        // colour if it overrides the default, otherwise the default wire colour.
                        if (Attributes.Selected)
                        {
                            wireArgs = new GH_PreviewWireArgs(args.Viewport, args.Display, args.WireColour_Selected, args.DefaultCurveThickness);
                        }
                        else if (m_data.Branches[p][i].ColorOverwritted)
                        {
                            wireArgs = new GH_PreviewWireArgs(args.Viewport, args.Display, m_data.Branches[p][i].TextColor, args.DefaultCurveThickness);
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
                        // The mesh pass also builds wire arguments and calls DrawViewportWires, so
                        // the text is drawn again during shading with the same colour choice.
                        GH_PreviewWireArgs wireArgs = null;
                        if (Attributes.Selected)
                        {
                            wireArgs = new GH_PreviewWireArgs(args.Viewport, args.Display, args.WireColour_Selected, args.DefaultCurveThickness);
                        }
                        else if (m_data.Branches[p][i].ColorOverwritted)
                        {
                            wireArgs = new GH_PreviewWireArgs(args.Viewport, args.Display, m_data.Branches[p][i].TextColor, args.DefaultCurveThickness);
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
            // id.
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
        protected override System.Drawing.Bitmap Icon => IconResources.Icon_Param_TextEntity;

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        public override Guid ComponentGuid => new Guid("D113ABD9-99D8-4193-88A0-FF47C61A1521");

        public bool Hidden
        {
            get { return m_hidden; }
            set { m_hidden = value; }
        }

        public bool IsPreviewCapable => true;

        public BoundingBox ClippingBox => Preview_ComputeClippingBox();

        /// <summary>
        /// Bake is offered only while the parameter holds data.
        /// </summary>
        public bool IsBakeCapable => !m_data.IsEmpty;
        #endregion
    }
}
