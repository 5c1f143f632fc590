/*
 * Defines a hidden Grasshopper parameter that holds GH_Wall data. It draws each valid wall's
 * WallBound curve in deep pink during both the wire and mesh preview passes. After data is
 * collected, it adds a warning for each null or invalid item. Setting walls by picking in Rhino is
 * unavailable, because both prompts cancel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Collections;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Runtime;

namespace SpacePlanner
{
    public class Param_Wall : GH_PersistentGeometryParam<GH_Wall>, IGH_PreviewObject, IGH_BakeAwareObject
    {
        public override Guid ComponentGuid
        {
            // Fixed id that Grasshopper uses to recognise this parameter type, including in saved
            // definitions; changing it breaks those references.
            get { return new Guid("02E0F3E9-6CFD-49B8-B286-8DB766B50B27"); }
        }
        public bool Hidden { get; set; }
        public bool IsPreviewCapable
        {
            get { return true; }
        }
        protected override System.Drawing.Bitmap Icon
        {
            get { return Icons.IconResources.Icon_Comp_Wall; }
        }
        public BoundingBox ClippingBox
        {
            // Computed afresh on each read by the base helper over the current data.
            get { return Preview_ComputeClippingBox(); }
        }
        public bool IsBakeCapable
        {
            get { return true; }
        }

        public override GH_Exposure Exposure
        {
            // Hidden exposure keeps the parameter off the toolbar tabs.
            get { return GH_Exposure.hidden; }
        }
        /// <summary>
        /// Both prompts cancel, so walls arrive only through wires or code, not by picking in
        /// Rhino.
        /// </summary>
        protected override GH_GetterResult Prompt_Plural(ref List<GH_Wall> values) { return GH_GetterResult.cancel; }
        protected override GH_GetterResult Prompt_Singular(ref GH_Wall value) { return GH_GetterResult.cancel; }

        public void DrawViewportWires(IGH_PreviewArgs args)
        {
            foreach (GH_Wall dataPoint in m_data)
            {
                if (dataPoint != null && dataPoint.IsValid && dataPoint.WallBound != null)
                {
                    args.Display.DrawCurve(dataPoint.WallBound, Color.DeepPink);
                }
            }
        }
        public void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            // Repeats the wire drawing so the wall outlines also show in shaded display modes.
            foreach (GH_Wall dataPoint in m_data)
            {
                if (dataPoint != null && dataPoint.IsValid && dataPoint.WallBound != null)
                {
                    args.Display.DrawCurve(dataPoint.WallBound, Color.DeepPink);
                }
            }
        }
        public void BakeGeometry(RhinoDoc doc, List<Guid> obj_ids)
        {
            BakeGeometry(doc, null, obj_ids);
        }
        public void BakeGeometry(RhinoDoc doc, ObjectAttributes att, List<Guid> obj_ids)
        {
            return;
        }

        public Param_Wall()
            : base(new GH_InstanceDescription("Wall", "WA", "Wall Object", Util.Category, Util.Subcategory))
        { }

        protected override void OnVolatileDataCollected()
        {
            // Checks every item in every branch and adds one warning for each null or invalid
            // wall. Data with only valid walls leaves no message.
            for (int i = 0; i < m_data.PathCount; i++)
            {
                for (int j = 0; j < m_data.Branches[i].Count; j++)
                {
                    if (m_data.Branches[i][j] == null || !m_data.Branches[i][j].IsValid)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Invalid Wall");
                    }
                }
            }
        }
    }
}
