/*
 * Wraps a Rhino TextEntity as Grasshopper geometric goo, so 3d text can pass between components,
 * be previewed, baked and saved with a definition. Each instance pairs the text with a
 * DimensionStyle, a cached bounding box and a text transform, and ComputeTransform refreshes the
 * last two whenever the text is replaced. Text can come from a document object by id, from a
 * TextEntity handed in, from CastFrom on common Grasshopper values, or from Read. Referenced text
 * is fetched again by id through LoadGeometry, while local text is written field by field and
 * rebuilt in Read. Moving the text through Transform, SetNewOrigin or TranslateOrigin drops the
 * reference id, so later writes store the full text.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;



using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.GUI.Base;
using Grasshopper.Kernel.Attributes;

using Rhino;
using Rhino.Geometry;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Runtime;
using Rhino.NodeInCode;
using GH_IO.Serialization;

namespace SpacePlanner
{
    /// <summary>
    /// Implements the preview and bake interfaces, so parameters holding this goo can draw the text
    /// in viewports and add it to a Rhino document.
    /// </summary>
    public class GH_TextEntity : GH_GeometricGoo<TextEntity>, IGH_PreviewData, IGH_BakeAwareData
    {
        #region members
        /// <summary>
        /// The wrapped text. Null marks an empty goo: IsValid is then false, ToString returns null
        /// and BakeGeometry fails.
        /// </summary>
        TextEntity m_value { get; set; }
        /// <summary>
        /// Style the text is parented to. Write and BakeGeometry take text height, scale,
        /// alignment, orientation and mask settings from here rather than from the text, so it has
        /// to stay in step with m_value.
        /// </summary>
        DimensionStyle m_dimStyle;
        /// <summary>
        /// Id of the Rhino document object the text was read from, or Guid.Empty for local text. A
        /// non-empty id makes IsReferencedGeometry true, prefixes ToString with
        /// "&lt;Referenced&gt;" and limits Write to the id alone.
        /// </summary>
        Guid m_referenceId;
        /// <summary>
        /// The bounding box is cached rather than recomputed. ComputeTransform and Transform
        /// refresh it from the text.
        /// </summary>
        BoundingBox m_bBox { get; set; }
        /// <summary>
        /// Text transform at the current dimension scale. The constructors, LoadGeometry, Duplicate,
        /// Read and every successful CastFrom branch set it.
        /// </summary>
        Transform m_textXform;
        #endregion

        #region properties
        public override string TypeName
        {
            get { return "3d Text"; }
        }
        public override string TypeDescription
        {
            get { return "Rhino 3d Text object"; }
        }
        public override Guid ReferenceID
        {
            get { return m_referenceId; }
        }
        /// <summary>
        /// Preview clipping uses the same cached box as Boundingbox, so it is only as current as
        /// the last UpdateBoundingBox call.
        /// </summary>
        public BoundingBox ClippingBox
        {
            get { return Boundingbox; }
        }
        public override BoundingBox Boundingbox
        {
            get { return m_bBox; }
        }
        public override TextEntity Value
        {
            get { return m_value; }
        }
        /// <summary>
        /// Set through OverwriteColor. Preview ignores it, because DrawViewportWires uses the
        /// colour Grasshopper passes in.
        /// </summary>
        public System.Drawing.Color TextColor { get; set; }
        /// <summary>
        /// The private setter means only OverwriteColor changes this flag.
        /// </summary>
        public bool ColorOverwritted { get; private set; }
        /// <summary>
        /// Validity depends only on a text being present. CastTo and DuplicateGeometry check
        /// Disposed separately.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                if (Value == null) { return false; }
                return true;
            }
        }
        /// <summary>
        /// Depends only on the stored id, not on whether the text is present.
        /// </summary>
        public override bool IsReferencedGeometry
        {
            get
            {
                if (m_referenceId == Guid.Empty) { return false; }
                return true;
            }
        }
        #endregion

        #region methods
        public override string ToString()
        {
            if (IsValid)
            {
                if (IsReferencedGeometry) { return "<Referenced> " + m_value.PlainText; }
                else { return m_value.PlainText; }
            }
            return null;
        }
        /// <summary>
        /// Recomputes a fast, non-accurate box from the text and returns true only when either
        /// corner changed. For example, a text moved 5 units along X changes both Min and Max and
        /// returns true, while recomputing an unmoved text returns false. With no text the cached
        /// box is left as it is.
        /// </summary>
        public bool UpdateBoundingBox()
        {
            if (m_value != null)
            {
                var ubBox = m_value.GetBoundingBox(false);
                if (m_bBox.Min == ubBox.Min && m_bBox.Max == ubBox.Max) { return false;  }
                m_bBox = ubBox;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Moves the text by the difference between the target and the current plane origin, so
        /// placing text whose origin is (1,2,0) at (4,2,0) translates it by (3,0,0). It goes
        /// through Transform, so the box is refreshed and the reference id dropped. A text must be
        /// present, since its origin is read first.
        /// </summary>
        public bool SetNewOrigin(Point3d origin)
        {
            var xform = Rhino.Geometry.Transform.Translation(origin - m_value.Plane.Origin);
            Transform(xform);
            return true;
        }
        /// <summary>
        /// Same as SetNewOrigin but with a relative offset, so the current plane is not read.
        /// </summary>
        public bool TranslateOrigin(Vector3d translation)
        {
            var xform = Rhino.Geometry.Transform.Translation(translation);
            Transform(xform);
            return true;
        }
        #endregion

        #region constructors
        // default
        public GH_TextEntity()
        {
            // Empty goo with no text and no reference. Duplicate and DuplicateGeometry return one
            // of these when there is nothing to copy.
            m_value = null;
            m_referenceId = Guid.Empty;
            m_dimStyle = new DimensionStyle();
            m_textXform = new Transform();
            m_bBox = BoundingBox.Empty;
        }
        // conversion
        public GH_TextEntity(ObjRef objRef)
        {
            // The style is duplicated before the overrides are cleared, so the private copy
            // captures whatever the text's style reported. The text is then parented to that copy,
            // so later style edits don't reach the document's style table.
            m_value = objRef.TextEntity();
            if (m_value != null)
            {
                m_dimStyle = m_value.DimensionStyle.Duplicate();
                m_dimStyle.Name = "GH INTERNAL DIM STYLE";
                m_value.ClearPropertyOverrides();
                m_value.ParentDimensionStyle = m_dimStyle;
                m_referenceId = objRef.ObjectId;
                m_bBox = m_value.GetBoundingBox(false);
                ComputeTransform();
            }
            else
            {
                // No text at that id, so the goo stays empty and unreferenced.
                m_referenceId = Guid.Empty;
                m_dimStyle = new DimensionStyle();
                m_textXform = new Transform();
            }
        }
        // conversion
        public GH_TextEntity(TextEntity textEntity, Guid dimStyleId, RhinoDoc doc)
        {
            // Looks the style up in the given document and falls back to the document's current
            // style when the id is not found, for example Guid.Empty or a deleted style. The text
            // is parented to a duplicate, so edits through the goo leave the document's style
            // untouched.
            DimensionStyle dimStyle = doc.DimStyles.FindId(dimStyleId);
            if (dimStyle == null)
            {
                dimStyle = doc.DimStyles.Current;
            }
            var mDimStyle = dimStyle.Duplicate();

            m_value = textEntity;
            m_value.ParentDimensionStyle = mDimStyle;
            m_dimStyle = mDimStyle;
            m_referenceId = Guid.Empty;
            if (m_value != null) { m_bBox = m_value.GetBoundingBox(false); }
            ComputeTransform();
        }
        /// <summary>
        /// Keeps the style object the text reports and leaves its overrides in place, unlike the
        /// constructor that also takes a DimensionStyle.
        /// </summary>
        public GH_TextEntity(TextEntity textEntity)
        {
            m_value = textEntity;
            m_dimStyle = m_value.DimensionStyle;
            m_referenceId = Guid.Empty;
            if (m_value != null) { m_bBox = m_value.GetBoundingBox(false); }
            ComputeTransform();
        }
        /// <summary>
        /// DuplicateGeometry calls this with the source's own style object, so the duplicate's text
        /// is parented to that same instance rather than to a copy. Overrides are cleared, so every
        /// setting comes from that style.
        /// </summary>
        public GH_TextEntity(TextEntity textEntity, DimensionStyle dimStyle)
        {
            m_value = textEntity;
            m_value.ClearPropertyOverrides();
            m_value.ParentDimensionStyle = dimStyle;
            m_dimStyle = dimStyle;
            m_referenceId = Guid.Empty;
            if (m_value != null) { m_bBox = m_value.GetBoundingBox(false); }
            ComputeTransform();
        }
        #endregion

        #region helper methods
        /// <summary>
        /// The color is only stored here. It takes effect in BakeGeometry while the overwrite flag
        /// is set.
        /// </summary>
        public void OverwriteColor(bool overwrite, System.Drawing.Color textColor)
        {
            ColorOverwritted = overwrite;
            TextColor = textColor;
        }
        #endregion

        #region loading, duplicating & morphing methods
        /// <summary>
        /// Fetches referenced text again by its id, repeating the steps of the ObjRef constructor.
        /// Local text returns false without any change.
        /// </summary>
        public override bool LoadGeometry(RhinoDoc doc)
        {
            Util.WriteLine("@ Load Geometry");
            if (m_referenceId != Guid.Empty)
            {
                ObjRef objRef = new ObjRef(m_referenceId);
                m_value = objRef.TextEntity();
                if (m_value != null)
                {
                    m_dimStyle = m_value.DimensionStyle.Duplicate();
                    m_dimStyle.Name = "GH INTERNAL DIM STYLE";
                    m_value.ClearPropertyOverrides();
                    m_value.ParentDimensionStyle = m_dimStyle;
                    m_referenceId = objRef.ObjectId;
                    ComputeTransform();
                    return true;
                }
                // When the referenced object is gone, the goo keeps its reference and becomes
                // invalid. Write then stores only the id.
                m_dimStyle = new DimensionStyle();
                m_textXform = new Transform();
                return false;
            }
            return false;
        }
        public override IGH_Goo Duplicate()
        {
            // For referenced geometry this instance is refreshed from the document as well, with
            // its own copy of the text, so the two goos never share one TextEntity.
            if (m_referenceId != Guid.Empty)
            {
                ObjRef objRef = new ObjRef(m_referenceId);
                // The returned copy is built first. Only when it finds the text is this instance
                // refreshed as well. When the object is missing, an empty goo is returned and this
                // one keeps its current state.
                GH_TextEntity duplicate = new GH_TextEntity(objRef);
                if (duplicate.IsValid)
                {
                    m_value = new GH_TextEntity(objRef).Value;
                    m_dimStyle = m_value.DimensionStyle;
                    m_referenceId = objRef.ObjectId;
                    ComputeTransform();
                    Util.WriteLine("@Instance duplicated");
                    return duplicate;
                }
                else { return new GH_TextEntity(); }
            }
            // Local text goes through DuplicateGeometry, which copies the TextEntity itself.
            return DuplicateGeometry();
        }
        /// <summary>
        /// Copies the TextEntity and parents the copy to this goo's style, while a null or disposed
        /// text yields an empty goo. The reference id, colour and override flag are not carried
        /// over, so the copy always counts as local.
        /// </summary>
        public override IGH_GeometricGoo DuplicateGeometry()
        {
            GH_TextEntity dup = new GH_TextEntity();
            if (m_value != null)
            {
                if (m_value != null && !m_value.Disposed)
                {
                    dup = new GH_TextEntity(m_value.Duplicate() as TextEntity, m_dimStyle);
                }
                Util.WriteLine("@Geometry duplicated");
                Util.WriteLine("@ height: {0}, scale: {1}", m_value.TextHeight, m_value.DimensionScale);
            }
            return dup;
        }
        /// <summary>
        /// Stores the text's placement transform at its own dimension scale, then refreshes the
        /// cached box. A text must be present, as the scale and the style are read from it.
        /// </summary>
        public void ComputeTransform()
        {
            m_textXform = m_value.GetTextTransform(m_value.DimensionScale, m_value.DimensionStyle);
            UpdateBoundingBox();
        }
        /// <summary>
        /// Applies the transform in place and returns this same instance rather than a copy. With
        /// no text nothing changes.
        /// </summary>
        public override IGH_GeometricGoo Transform(Transform xform)
        {
            if (m_value != null)
            {
                m_value.Transform(xform);
                // The box is taken again from the moved text, and a moved text no longer stands
                // for the document object it was read from.
                UpdateBoundingBox();
                m_referenceId = Guid.Empty;
            }
            return this;
        }
        /// <summary>
        /// Transforms a copy of the cached box, since BoundingBox is a struct, so m_bBox itself is
        /// unchanged. A rotation gives the axis-aligned box around the rotated corners, which can
        /// be larger than the text's own extent.
        /// </summary>
        public override BoundingBox GetBoundingBox(Transform xform)
        {
            BoundingBox bBox = m_bBox;
            bBox.Transform(xform);
            return bBox;
        }
        /// <summary>
        /// Measures the text as if it lay on the world XY plane, maps that box onto the text's
        /// plane and scales it about the plane origin by the dimension scale. The resulting Box
        /// follows the text's orientation rather than the world axes. The work is done on a shallow
        /// duplicate of the text.
        /// </summary>
        Box HELPER_FINDCORRECTBOX()
        {
            if (m_value != null)
            {
                var mTextEntity = m_value.DuplicateShallow() as TextEntity;
                mTextEntity.ClearPropertyOverrides();
                mTextEntity.ParentDimensionStyle = m_value.DimensionStyle;
                double scale = m_value.DimensionScale;
                var xformToWorld = Rhino.Geometry.Transform.PlaneToPlane(Plane.WorldXY, m_value.Plane);
                var xformScale = Rhino.Geometry.Transform.Scale(m_value.Plane.Origin, scale);
                // On WorldXY the copy's bounding box gives the text's extent in its own plane
                // coordinates.
                mTextEntity.Plane = Plane.WorldXY;
                
                var mBoundingBox = mTextEntity.GetBoundingBox(false);

                Box mCorrectBox = new Box(mBoundingBox);
                // xformScale * xformToWorld applies the plane mapping first and the scale second.
                // With scale 2, the text origin at (10,0,0) and its X axis along world X, a corner
                // at (1,0,0) maps to (11,0,0) and then scales to (12,0,0).
                mCorrectBox.Transform(xformScale * xformToWorld);

                return mCorrectBox;
            }
            return Box.Empty;
        }
        #endregion

        #region casting methods
        /// <summary>
        /// Builds a new text from common Grasshopper values using one fixed style: Grasshopper's
        /// standard font family, height 1, scale 1, left and top alignment. Most sources go on the
        /// world XY plane, while points, planes and vectors also set the plane. The text is the
        /// source's ToString, except for layers. Unsupported types return false and leave the goo
        /// unchanged.
        /// </summary>
        public override bool CastFrom(object source)
        {
            DimensionStyle dimStyle = new DimensionStyle();
            Rhino.DocObjects.Font textFont = new Rhino.DocObjects.Font(Grasshopper.Kernel.GH_FontServer.Standard.FontFamily.Name);

            dimStyle.Font = textFont;
            dimStyle.TextHeight = 1;
            dimStyle.DimensionScale = 1;
            dimStyle.TextHorizontalAlignment = TextHorizontalAlignment.Left;
            dimStyle.TextVerticalAlignment = TextVerticalAlignment.Top;

            // A null source empties the text and still counts as a successful cast.
            if (source == null)
            {
                m_value = null;
                return true;
            }
            
            if (source is GH_Point)
            {
                GH_Point point = source as GH_Point;
                // The point becomes the text origin on a plane parallel to world XY, and its
                // coordinates become the text.
                Plane movePlane = new Plane(point.Value, new Vector3d(0, 0, 1));
                // Unwrapped, with an unbounded format width and no rotation. Every branch below
                // passes the same arguments.
                m_value = TextEntity.Create(point.Value.ToString(), movePlane, dimStyle, false, double.PositiveInfinity, 0);
                ComputeTransform();
                return true;
            }
            if (source is GH_String)
            {
                GH_String text = source as GH_String;
                Plane movePlane = Plane.WorldXY;
                m_value = TextEntity.Create(text.ToString(), movePlane, dimStyle, false, double.PositiveInfinity, 0);
                ComputeTransform();
                return true;
            }
            if (source is GH_Plane)
            {
                GH_Plane plane = source as GH_Plane;
                // The text sits on the plane itself, so it takes the plane's orientation as well
                // as its origin.
                Plane movePlane = plane.Value;
                m_value = TextEntity.Create(plane.ToString(), movePlane, dimStyle, false, double.PositiveInfinity, 0);
                ComputeTransform();
                return true;
            }
            if (source is GH_Boolean)
            {
                GH_Boolean text = source as GH_Boolean;
                Plane movePlane = Plane.WorldXY;
                m_value = TextEntity.Create(text.ToString(), movePlane, dimStyle, false, double.PositiveInfinity, 0);
                ComputeTransform();
                return true;
            }
            if (source is GH_Vector)
            {
                GH_Vector vector = source as GH_Vector;
                // A vector is placed as if it were a point, so its coordinates become the origin.
                Plane movePlane = new Plane(new Point3d(vector.Value.X, vector.Value.Y, vector.Value.Z), new Vector3d(0, 0, 1));
                m_value = TextEntity.Create(vector.ToString(), movePlane, dimStyle, false, double.PositiveInfinity, 0);
                ComputeTransform();
                return true;
            }
            if (source is GH_Number)
            {
                GH_Number text = source as GH_Number;
                Plane movePlane = Plane.WorldXY;
                m_value = TextEntity.Create(text.ToString(), movePlane, dimStyle, false, double.PositiveInfinity, 0);
                ComputeTransform();
                return true;
            }
            if (source is GH_Integer)
            {
                GH_Integer text = source as GH_Integer;
                Plane movePlane = Plane.WorldXY;
                m_value = TextEntity.Create(text.ToString(), movePlane, dimStyle, false, double.PositiveInfinity, 0);
                ComputeTransform();
                return true;
            }

            if (source is GH_Guid)
            {
                GH_Guid text = source as GH_Guid;
                Plane movePlane = Plane.WorldXY;
                m_value = TextEntity.Create(text.ToString(), movePlane, dimStyle, false, double.PositiveInfinity, 0);
                ComputeTransform();
                return true;
            }
            if (source is GH_Time)
            {
                GH_Time text = source as GH_Time;
                Plane movePlane = Plane.WorldXY;
                m_value = TextEntity.Create(text.ToString(), movePlane, dimStyle, false, double.PositiveInfinity, 0);
                ComputeTransform();
                return true;
            }
            if (source is GH_Colour)
            {
                GH_Colour text = source as GH_Colour;
                Plane movePlane = Plane.WorldXY;
                m_value = TextEntity.Create(text.ToString(), movePlane, dimStyle, false, double.PositiveInfinity, 0);
                ComputeTransform();
                return true;
            }
            if (source is GH_Interval)
            {
                GH_Interval text = source as GH_Interval;
                Plane movePlane = Plane.WorldXY;
                m_value = TextEntity.Create(text.ToString(), movePlane, dimStyle, false, double.PositiveInfinity, 0);
                ComputeTransform();
                return true;
            }
            if (source is GH_Layer)
            {
                GH_Layer layer = source as GH_Layer;
                Plane movePlane = Plane.WorldXY;
                // Layers show their full path, so a child layer's text includes its parents'
                // names.
                m_value = TextEntity.Create(layer.Value.FullPath, movePlane, dimStyle, false, double.PositiveInfinity, 0);
                ComputeTransform();
                return true;
            }

            return false;
        }
        /// <summary>
        /// Offers four targets: the text origin as a point, the text plane, an aligned rectangle
        /// and the plane normal as a vector. The checks run in that order with IsAssignableFrom, so
        /// a request for a type several of them fit, such as IGH_Goo or object, resolves to the
        /// point. A null or disposed text fails every cast.
        /// </summary>
        public override bool CastTo<Q>(out Q target)
        {
            if (typeof(Q).IsAssignableFrom(typeof(GH_Point)))
            {
                if (m_value != null && !m_value.Disposed)
                {
                    Plane origin = Value.Plane;
                    object ptt = new GH_Point(origin.Origin);
                    target = (Q)ptt;
                    return true;
                }
            }
            else if (typeof(Q).IsAssignableFrom(typeof(GH_Plane)))
            {
                if (m_value != null && !m_value.Disposed)
                {
                    object pln = new GH_Plane(Value.Plane);
                    target = (Q)pln;
                    return true;
                }
            }
            else if (typeof(Q).IsAssignableFrom(typeof(GH_Rectangle)))
            {
                if (m_value != null && !m_value.Disposed)
                {
                    Box bb = HELPER_FINDCORRECTBOX();
                    
                    // The rectangle keeps the box's plane and its X and Y intervals and drops the
                    // Z extent.
                    object rec = new GH_Rectangle(new Rectangle3d(bb.Plane, bb.X, bb.Y));
                    target = (Q)rec;
                    return true;
                }
            }
            else if (typeof(Q).IsAssignableFrom(typeof(GH_Vector)))
            {
                if (m_value != null && !m_value.Disposed)
                {
                    object vec = new GH_Vector(m_value.Plane.ZAxis);
                    target = (Q)vec;
                    return true;
                }
            }
            
            target = default(Q);
            return false;
        } 
        /// <summary>
        /// Script components get the wrapped TextEntity, or null for an empty goo.
        /// </summary>
        public override object ScriptVariable()
        {
            return Value;
        }
        #endregion

        #region baking methods
        /// <summary>
        /// Adds the text to the document, parented to the document's current style, while keeping
        /// the goo's own appearance. Settings are captured first, then the overrides are cleared
        /// and the style switched, and the captured values are written back as overrides. The goo's
        /// own text is changed in place by these steps. With no text it returns false and an empty
        /// id.
        /// </summary>
        public bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid)
        {
            if (IsValid)
            {
                // 1. copy previously computed properties 
                double txtHeight = m_dimStyle.TextHeight;
                // Height, scale, font, alignment, orientation and mask colour come from
                // m_dimStyle. Bold, italic, format width and mask enabling come from the text.
                double scale = m_dimStyle.DimensionScale;
                Rhino.DocObjects.Font txtFont = m_dimStyle.Font;
                bool txtBold = m_value.IsAllBold();
                bool txtItalic = m_value.IsAllItalic();

                TextHorizontalAlignment txtHAlign = m_dimStyle.TextHorizontalAlignment;
                TextVerticalAlignment textVAlign = m_dimStyle.TextVerticalAlignment;
                bool txtDrawFwd = m_dimStyle.DrawForward;
                TextOrientation txtOrient = m_dimStyle.TextOrientation;

                double formatW = m_value.FormatWidth;
                bool isMask = m_value.MaskEnabled;
                DimensionStyle.MaskType maskType = m_dimStyle.MaskColorSource;
                System.Drawing.Color maskColor = m_dimStyle.MaskColor;
                double maskOffset = m_dimStyle.MaskOffset;

                // 2. remove any properties & link to doc dim style
                m_value.ClearPropertyOverrides();
                // Has to follow the capture above, because clearing overrides and switching the
                // parent change what the text and its style report.
                m_value.ParentDimensionStyle = doc.DimStyles.Current;

                // 3. set back any  previously computed properties
                m_value.TextHeight = txtHeight;
                m_value.DimensionScale = scale;
                m_value.Font = txtFont;
                m_value.TextHorizontalAlignment = txtHAlign;
                m_value.TextVerticalAlignment = textVAlign;
                m_value.DrawForward = txtDrawFwd;
                m_value.TextOrientation = txtOrient;
                m_value.FormatWidth = formatW;
                m_value.MaskEnabled = isMask;
                m_value.MaskColorSource = maskType;
                m_value.MaskColor = maskColor;
                m_value.MaskOffset = maskOffset;

                m_value.SetBold(txtBold);
                m_value.SetItalic(txtItalic);

                // TextColor is applied only when OverwriteColor set the flag; otherwise the
                // attributes keep their own colour.
                if (ColorOverwritted)
                {
                    att.ColorSource = ObjectColorSource.ColorFromObject;
                    att.ObjectColor = TextColor;
                    att.PlotColorSource = ObjectPlotColorSource.PlotColorFromObject;
                }
                // att is an object, so when the colour is overwritten the caller's attributes
                // carry that colour afterwards.
                obj_guid = doc.Objects.AddText(m_value, att);
                return true;
            }
            else
            {
                obj_guid = Guid.Empty;
                return false;
            }
        }
        #endregion

        #region serilazation methods
        /// <summary>
        /// Always writes the id. For valid local text it then writes the rich text, plane,
        /// wrapping, width, font settings and style settings under fixed keys that Read looks up. A
        /// key renamed on one side only breaks loading.
        /// </summary>
        public override bool Write(GH_IWriter writer)
        {
            Util.WriteLine("@WRITE");
            Util.WriteLine("@ height: {0}, scale: {1}", m_value?.TextHeight, m_value?.DimensionScale);
            writer.SetGuid("reference id", m_referenceId);

            // Referenced text stores only its id, and an empty goo nothing more. On read, the text
            // is fetched again from the active document.
            if (!IsReferencedGeometry && IsValid)
            {
                writer.SetString("rich text", m_value.RichText);

                Plane pln = m_value.Plane;
                // The plane is stored as its origin plus its X and Y axes, and Read rebuilds it
                // from those three vectors.
                writer.SetPlane("text plane", new GH_IO.Types.GH_Plane(pln.OriginX, pln.OriginY, pln.OriginZ, pln.XAxis.X, pln.XAxis.Y, pln.XAxis.Z, pln.YAxis.X, pln.YAxis.Y, pln.YAxis.Z));
                writer.SetBoolean("wrapped", m_value.TextIsWrapped);
                writer.SetDouble("rectangle width", m_value.FormatWidth);
                writer.SetDouble("rotation", m_value.TextRotationRadians);


                writer.SetString("font family name", m_value.Font.EnglishFamilyName);
                // Enums are stored as their int values, so Read casts them back and relies on the
                // same numbering.
                writer.SetInt32("font weight", (int)m_value.Font.Weight);
                writer.SetInt32("font style", (int)m_value.Font.Style);
                writer.SetBoolean("font underlined", m_value.Font.Underlined);
                writer.SetBoolean("font strikethrough", m_value.Font.Strikeout);
                writer.SetBoolean("font bold", m_value.IsAllBold());
                writer.SetBoolean("font italic", m_value.IsAllItalic());


                // These come from m_dimStyle rather than from the text's overrides, so a style out
                // of step with the text is what gets saved.
                writer.SetDouble("text height", m_dimStyle.TextHeight);
                writer.SetDouble("text model scale", m_dimStyle.DimensionScale);
                writer.SetInt32("horizontal alignment", (int)m_dimStyle.TextHorizontalAlignment);
                writer.SetInt32("vertical alignment", (int)m_dimStyle.TextVerticalAlignment);
                writer.SetBoolean("draw forward", m_dimStyle.DrawForward);
                writer.SetInt32("text orientation", (int)m_dimStyle.TextOrientation);

                writer.SetBoolean("mask enabled", m_value.MaskEnabled);
                writer.SetInt32("mask source", (int)m_dimStyle.MaskColorSource);
                writer.SetDrawingColor("mask color", m_dimStyle.MaskColor);
                writer.SetDouble("mask offset", m_dimStyle.MaskOffset);
            }
            return true;
        }
        /// <summary>
        /// Restores either a reference or a local text. A reference is resolved against the active
        /// document. A stream without rich text leaves the text unset. Otherwise a fresh style is
        /// built from the stored values and the text is created on it.
        /// </summary>
        public override bool Read(GH_IReader reader)
        {
            Util.WriteLine("@READ");
            m_referenceId = reader.GetGuid("reference id");
            // When the referenced object is missing, LoadGeometry keeps the reference and leaves
            // the goo invalid. Read still reports success.
            if (m_referenceId != Guid.Empty)
            {
                RhinoDoc doc = RhinoDoc.ActiveDoc;
                LoadGeometry(doc);
                return true;
            }
            // Empty goos were written with the id alone, so a missing rich text key marks them and
            // the rest is skipped.
            if (!reader.ItemExists("rich text")) return true;

            string richText = reader.GetString("rich text");
            GH_IO.Types.GH_Plane gh_plane = reader.GetPlane("text plane");
            Plane textPlane = new Plane(new Point3d(gh_plane.Origin.x, gh_plane.Origin.y, gh_plane.Origin.z),
                new Vector3d(gh_plane.XAxis.x, gh_plane.XAxis.y, gh_plane.XAxis.z), new Vector3d(gh_plane.YAxis.x, gh_plane.YAxis.y, gh_plane.YAxis.z));
            bool wrapped = reader.GetBoolean("wrapped");
            double width = reader.GetDouble("rectangle width");
            double rotation = reader.GetDouble("rotation");

            string fontName = reader.GetString("font family name");
            int weight_int = reader.GetInt32("font weight");
            int style_int = reader.GetInt32("font style");
            bool underline = reader.GetBoolean("font underlined");
            bool strikethrough = reader.GetBoolean("font strikethrough");
            bool txtBold = reader.GetBoolean("font bold");
            bool txtItalic = reader.GetBoolean("font italic");

            double txtHeight = reader.GetDouble("text height");
            double scale = reader.GetDouble("text model scale");
            int txtHAlign_int = reader.GetInt32("horizontal alignment");
            int textVAlign_int = reader.GetInt32("vertical alignment");
            bool txtDrawFwd = reader.GetBoolean("draw forward");
            int txtOrient_int = reader.GetInt32("text orientation");

            bool maskEnabled = reader.GetBoolean("mask enabled");
            int maskType_int = reader.GetInt32("mask source");
            System.Drawing.Color maskColor = reader.GetDrawingColor("mask color");
            double maskOffset = reader.GetDouble("mask offset");

            // Weight and style are cast back from the stored ints, while bold and italic are
            // applied later on the text itself.
            Rhino.DocObjects.Font txtFont = new Rhino.DocObjects.Font(fontName, (Rhino.DocObjects.Font.FontWeight)weight_int, (Rhino.DocObjects.Font.FontStyle)style_int, underline, strikethrough);
            DimensionStyle txtDimStyle = new DimensionStyle();
            txtDimStyle.Font = txtFont;
            txtDimStyle.TextHeight = txtHeight;
            txtDimStyle.DimensionScale = scale;
            txtDimStyle.TextHorizontalAlignment = (TextHorizontalAlignment)txtHAlign_int;
            txtDimStyle.TextVerticalAlignment = (TextVerticalAlignment)textVAlign_int;
            txtDimStyle.DrawForward = txtDrawFwd;
            txtDimStyle.TextOrientation = (TextOrientation)txtOrient_int;
            txtDimStyle.MaskColorSource = (DimensionStyle.MaskType)maskType_int;
            txtDimStyle.MaskColor = maskColor;
            txtDimStyle.MaskOffset = maskOffset;

            // The stored plane already includes any rotation, so the text is not turned again.
            m_value = TextEntity.CreateWithRichText(richText, textPlane, txtDimStyle, wrapped, width, 0);

            // Mask enabling, bold and italic belong to the text rather than the style, so they are
            // set after creation.
            m_value.MaskEnabled = maskEnabled;
            m_value.SetBold(txtBold);
            m_value.SetItalic(txtItalic);
            m_dimStyle = txtDimStyle;
            ComputeTransform();

            return true;
        }
        #endregion

        #region drawing clean and rhino compatible viewport
        /// <summary>
        /// Draws the text in the colour Grasshopper supplies for the current preview state. A
        /// DocumentCollectedException from the pipeline is logged to the command line, and the text
        /// is skipped for that redraw.
        /// </summary>
        public void DrawViewportWires(GH_PreviewWireArgs args)
        {
            if (IsValid)
            {
                try
                {
                    args.Pipeline.DrawText(m_value, args.Color);
                }
                catch (DocumentCollectedException)
                {
                    RhinoApp.WriteLine("@Document Collected Exception");
                }
            }
        }
        /// <summary>
        /// Text is drawn only in the wire pass.
        /// </summary>
        public void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
        }
        #endregion

        #region non-functional methods
        /// <summary>
        /// Returns this goo unchanged, so a space morph leaves the text and its reference id as
        /// they are.
        /// </summary>
        public override IGH_GeometricGoo Morph(Rhino.Geometry.SpaceMorph xmorph)
        {
            return this;
        }
        #endregion
    }
}
