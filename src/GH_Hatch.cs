/*
 * Wraps a Rhino Hatch as Grasshopper geometric goo that either holds its own hatch or points at a
 * hatch object in a Rhino document by id. The constructors and Read fill in the hatch and the id,
 * and LoadGeometry and Duplicate turn a stored id back into a hatch. Transform and the Value
 * setter clear a cached bounding box, which Boundingbox refills on the next read. OverwriteColor
 * sets a flag and two colours that the preview draw methods and BakeGeometry consult. Write always
 * stores the id and, for a valid local hatch, also its curves and pattern settings, which Read can
 * rebuild into a new hatch.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using System.Drawing;
using System.Linq;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.PlugIns;
using Rhino.Runtime;

namespace SpacePlanner
{
    //Wrapper class for Rhino Hatch Geometry.
    /// <summary>
    /// Hatch Geometry Container for Grasshopper 
    /// </summary>
    public class GH_Hatch : GH_GeometricGoo<Hatch>, IGH_PreviewData, IGH_BakeAwareData
    {
        //DataMembers
        /// <summary>
        /// Evaluated Hatch;
        /// </summary>
        private Hatch m_value;
        /// <summary>
        /// Guid the rhino hatch object;
        /// </summary>
        private Guid m_referenceId;

        /// <summary>
        /// m_hatchColor is read only by BakeGeometry, and only when m_colorOverwritted is true.
        /// m_boundColor is the boundary colour in the mesh preview in every case, and in the wire
        /// preview only when the flag is true. All three start at their defaults: Color.Empty and
        /// false.
        /// </summary>
        private Color m_hatchColor;
        private Color m_boundColor;
        private bool m_colorOverwritted;
        /// <summary>
        /// Scratch list that GetCurves fills and Write reads. The ObjRef constructor creates it
        /// only when a hatch was found, so it stays null in that case. Write never reaches
        /// GetCurves then, because IsValid is false.
        /// </summary>
        private List<GH_Curve> m_ghBoundCurves;

        /// <summary>
        /// BoundingBox.Empty is not a valid box, so storing it marks the cache as stale.
        /// </summary>
        private BoundingBox m_bBox = BoundingBox.Empty;

        //Constructor
        public GH_Hatch()
        {
            this.m_value = null;
            this.m_referenceId = Guid.Empty;
            this.m_ghBoundCurves = new List<GH_Curve>();
        }
        /// <summary>
        /// The object id is kept only when the reference yields a hatch, so a failed lookup gives
        /// an empty, unreferenced goo.
        /// </summary>
        public GH_Hatch(ObjRef objRef)
        {
            m_value = objRef.Hatch();
            if (m_value != null)
            {
                m_referenceId = objRef.ObjectId;
                m_ghBoundCurves = new List<GH_Curve>();
            }
            else
            {
                m_referenceId = Guid.Empty;
            }
        }
        /// <summary>
        /// No id is set, so the goo counts as local and Write serialises its geometry. The given
        /// Hatch reference is stored as is, not copied.
        /// </summary>
        public GH_Hatch(Hatch hatch)
        {
            this.m_value = hatch;
            this.m_ghBoundCurves = new List<GH_Curve>();
            m_referenceId = Guid.Empty;
        }

        //Methods
        public override Guid ReferenceID
        {
            get
            {
                return this.m_referenceId;
            } 
            set
            {
                m_referenceId = value;
            }
        }
        /// <summary>
        /// Preview clipping uses the same cached box as Boundingbox.
        /// </summary>
        public BoundingBox ClippingBox
        {
            get
            {
                return Boundingbox;
            }
        }
        public override string TypeName
        {
            get
            {
                return "Hatch";
            }
        }
        public override string TypeDescription
        {
            get
            {
                return "Rhino Hatch object";
            }
        }
        public override Hatch Value
        {
            get
            {
                return this.m_value;
            }
            set
            {
                // A new hatch makes the cached box stale, so the next Boundingbox read recomputes
                // it.
                this.m_value = value;
                this.m_bBox = BoundingBox.Empty;
            }
        }
        public Color HatchColor
        {
            get
            {
                return this.m_hatchColor;
            }
            set
            {
                this.m_hatchColor = value;
            }
        }
        public Color BoundColor
        {
            get
            {
                return this.m_boundColor;
            }
            set
            {
                this.m_boundColor = value;
            }
        }
        public bool ColorOverwritted
        {
            get
            {
                return this.m_colorOverwritted;
            }
            set
            {
                this.m_colorOverwritted = value;
            }
        }
        public override bool IsReferencedGeometry
        {
            get
            {
                // Any non-empty id counts as referenced, even after the document object has gone.
                return !(this.m_referenceId == Guid.Empty);
            }
        }
        /// <summary>
        /// Rebuilds m_ghBoundCurves from the hatch. It takes the first curve of Get3dCurves(true),
        /// the outer curves, then every inner curve. Example: one outer loop with two holes gives
        /// three entries, outer first. The hatch must be non-null and the list must exist.
        /// </summary>
        public void GetCurves()
        {
            m_ghBoundCurves.Clear();

            Curve[] boundaryCurves = m_value.Get3dCurves(true);
            Curve[] innerCurves = m_value.Get3dCurves(false);

            m_ghBoundCurves.Add(new GH_Curve(boundaryCurves[0]));
            foreach (Curve crv in innerCurves)
            {
                m_ghBoundCurves.Add(new GH_Curve(crv));
            }
        }
        /// <summary>
        /// All three values are stored even when overwrite is false; boundColor is then still read
        /// by the mesh preview.
        /// </summary>
        public void OverwriteColor(bool overwrite, Color hatchColor, Color boundColor)
        {
            m_colorOverwritted = overwrite;
            m_hatchColor = hatchColor;
            m_boundColor = boundColor;
        }
        /// <summary>
        /// An empty goo returns null rather than text. "Referenced" reflects only a non-empty id.
        /// </summary>
        public override string ToString()
        {
            if (this.IsValid)
            {
                if (this.IsReferencedGeometry)
                {
                    return "Referenced Hatch";
                }
                else
                {
                    return "Hatch";
                }
            }
            return null;
        }
        /// <summary>
        /// The cache is filled on the first read after Transform or the Value setter clears it.
        /// </summary>
        public override BoundingBox Boundingbox
        {
            // With no hatch the cache is left as it is, normally Empty. GetBoundingBox(false) asks
            // for the fast, possibly looser box, not the accurate one.
            get
            {
                Util.WriteLine("@BoundingBox");
                if (m_value != null && !m_bBox.IsValid)
                {
                    m_bBox = m_value.GetBoundingBox(false);
                }
                return m_bBox;
            }
        }
        public override bool IsValid
        {
            get
            {
                // Only the presence of a hatch object is checked, not its geometry.
                if (Value != null)
                {
                    return true;
                }
                return false;
            }
        }
        public override bool LoadGeometry(RhinoDoc doc)
        {
            Util.WriteLine("@ Load Geometry");
            // Resolves the stored id against the document. If it fails, the id is kept, so the
            // goo still counts as referenced and finds its object again once it is back.
            if (this.m_referenceId != Guid.Empty)
            {
                ObjRef objRef = new ObjRef(this.m_referenceId);
                this.m_value = objRef.Hatch();
                if (this.m_value != null)
                {
                    this.m_referenceId = objRef.ObjectId;
                    return true;
                }
                return false;
            }
            return false;
        }
        /// <summary>
        /// A referenced goo is re-fetched through a fresh ObjRef. When that fails, an empty goo
        /// with no id is returned. A local goo is deep-copied through DuplicateGeometry.
        /// </summary>
        public override IGH_Goo Duplicate()
        {
            if (this.m_referenceId != Guid.Empty)
            {
                //Documentation Said  a reference insance will attempt to load a fresh copyl when Duplicate() is called
                //But clearly, there is no such thing happening when calling Duplicate()
                ObjRef objRef = new ObjRef(this.m_referenceId);
                GH_Hatch duplicate = new GH_Hatch(objRef);
                if (duplicate.IsValid)
                {
                    // This instance adopts the same Hatch reference as the returned duplicate, so
                    // afterwards the two share one Hatch object.
                    this.m_value = duplicate.Value;
                    this.m_referenceId = objRef.ObjectId;
                    Util.WriteLine("@Instance duplicated");
                    return duplicate;
                }
                else
                {
                    return new GH_Hatch();
                }
            }
            else
            {
                return this.DuplicateGeometry();
            }
        }
        /// <summary>
        /// Returns a local copy built from a duplicate of the hatch. A null or disposed hatch gives
        /// an empty goo. The copy has no reference id and none of the colour settings, because it
        /// comes from the Hatch constructor.
        /// </summary>
        public override IGH_GeometricGoo DuplicateGeometry()
        {

            GH_Hatch dup = new GH_Hatch();
            if (this.m_value != null)
            {
                if (!m_value.Disposed)
                {
                    dup = new GH_Hatch(m_value.Duplicate() as Hatch);
                }
                Util.WriteLine("@Geometry duplicated");
            }
            return dup;
        }
        /// <summary>
        /// Changes the held hatch in place and returns this same instance rather than a copy. The
        /// cleared cache makes the next Boundingbox read recompute.
        /// </summary>
        public override IGH_GeometricGoo Transform(Transform xform)
        {
            if (this.m_value != null)
            {
                this.m_value.Transform(xform);
                this.m_bBox = BoundingBox.Empty;
                Util.WriteLine("@Transformed");
            }
            return this;
        }
        /// <summary>
        /// Computes the transformed box straight from the hatch, bypassing the cache; it needs a
        /// non-null hatch.
        /// </summary>
        public override BoundingBox GetBoundingBox(Transform xform)
        {
            return this.m_value.GetBoundingBox(xform);
        }
        /// <summary>
        /// No conversions are offered in either direction, so Grasshopper cannot cast other data
        /// into or out of this type.
        /// </summary>
        public override bool CastFrom(object source)
        {
            return false;
        }
        public override bool CastTo<Q>(out Q target)
        {
            target = default(Q);
            return false;
        }
        /// <summary>
        /// Scripts get the raw Hatch, or null for an empty goo.
        /// </summary>
        public override object ScriptVariable()
        {
            return this.Value;
        }
        public bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid)
        {
            if (this.IsValid)
            {
                // Works on a copy of the given attributes so the caller's object is not changed.
                // With the override set, the object colour is HatchColor and plot colour follows
                // the display colour; otherwise the attributes keep their own colour.
                ObjectAttributes objectAttributes = att.Duplicate();
                if (this.m_colorOverwritted)
                {
                    objectAttributes.ColorSource = ObjectColorSource.ColorFromObject;
                    objectAttributes.ObjectColor = this.m_hatchColor;
                    objectAttributes.PlotColorSource = ObjectPlotColorSource.PlotColorFromDisplay;
                }
                // The returned id is handed back only through obj_guid and not stored here, so
                // this goo stays unreferenced after baking.
                obj_guid = doc.Objects.AddHatch(this.m_value, objectAttributes);
                return true;
            }
            obj_guid = Guid.Empty;
            return false;
        }

        /// <summary>
        /// Draws only the outline: the fill is Transparent, and the boundary uses m_boundColor when
        /// the override is on, otherwise the preview colour from args. A DocumentCollectedException
        /// is caught so the preview pass carries on.
        /// </summary>
        public void DrawViewportWires(GH_PreviewWireArgs args)
        {
            if (this.IsValid)
            {
                try
                {
                    if (m_colorOverwritted)
                    {
                        args.Pipeline.DrawHatch(m_value, Color.Transparent, m_boundColor);
                    }
                    else
                    {
                        args.Pipeline.DrawHatch(m_value, Color.Transparent, args.Color);
                    }
                }
                catch (DocumentCollectedException)
                {
                    Util.WriteLine("@Document Collected Exception");
                }
            }
        }
        public void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
            if (this.IsValid)
            {
                try
                {
                    // The fill takes the preview material's diffuse colour, and the boundary
                    // always uses m_boundColor, whatever the override flag says.
                    args.Pipeline.DrawHatch(m_value, args.Material.Diffuse, m_boundColor);
                }
                catch (DocumentCollectedException)
                {
                    Util.WriteLine("@Document Collected Exception");
                }
            }
        }
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            Util.WriteLine("@WRITE");
            writer.SetGuid("reference id", m_referenceId);
            // The local branch needs a non-null hatch, because GetCurves and PatternIndex both
            // read it; an empty goo stores only the id.
            if (!this.IsReferencedGeometry && this.IsValid)
            {
                // Refilling the list here makes the stored curves match the current hatch,
                // including after a Transform.
                GetCurves();
                writer.SetInt32("curve count", this.m_ghBoundCurves.Count);
                for (int i = 0; i < m_ghBoundCurves.Count; i++)
                {
                    byte[] crvBytes = GH_Convert.CommonObjectToByteArray(m_ghBoundCurves[i].Value);
                    // Each curve's key is its index as text, so Read reads back "0", "1", ... in
                    // the same order, outer boundary first.
                    writer.SetByteArray(i.ToString(), crvBytes);
                }
                writer.SetInt32("hatch pattern index", m_value.PatternIndex);
                writer.SetDouble("hatch pattern rotation", m_value.PatternRotation);
                writer.SetDouble("hatch pattern scale", m_value.PatternScale);
            }
            return true;
        }

        /// <summary>
        /// A non-empty id takes priority: the hatch is fetched from the active document and any
        /// curve entries are ignored. Otherwise, if curves were written, Hatch.Create rebuilds the
        /// hatch from them and the stored pattern settings. With neither, the goo stays empty. It
        /// returns true in every case, even when loading the reference failed.
        /// </summary>
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            m_referenceId = reader.GetGuid("reference id");
            if (m_referenceId != Guid.Empty)
            {
                //don not add runtime message, will crash when read
                RhinoDoc doc = RhinoDoc.ActiveDoc;
                this.LoadGeometry(doc);
            }
            else if (reader.ItemExists("curve count"))
            {
                //deserialize
                List<Curve> boundaryCurves = new List<Curve>();
                int curveCount = reader.GetInt32("curve count");
                for (int i = 0; i < curveCount; i++)
                {
                    byte[] rawBytes = reader.GetByteArray(i.ToString());
                    Curve newCurve = GH_Convert.ByteArrayToCommonObject<Curve>(rawBytes);
                    boundaryCurves.Add(newCurve);
                }
                int indexPattern = reader.GetInt32("hatch pattern index");
                double hatchRotation = reader.GetDouble("hatch pattern rotation");
                double scale = reader.GetDouble("hatch pattern scale");
                // Only the first hatch returned by Hatch.Create is kept.
                m_value = Hatch.Create(boundaryCurves.ToArray(), indexPattern, hatchRotation, scale)[0];
            }
            return true;
        }

        /// <summary>
        /// Morphs are not applied; the same unchanged instance is returned.
        /// </summary>
        public override IGH_GeometricGoo Morph(SpaceMorph xmorph)
        {
            return this;
        }
    }
}
