/*
 * Provides a parameter for Rhino layers whose data arrives through wires rather than prompts: both
 * prompts simply accept, and a context-menu item can create a layer picker component and connect
 * it as the source. After each collection, the indices of the valid layers are recorded. While the
 * parameter sits in a Grasshopper document, it listens to Rhino layer-table and document-open
 * events and re-solves when a recorded layer changes or a document finishes opening. The handlers
 * are attached in AddedToDocument and detached in RemovedFromDocument.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

using Rhino.DocObjects;
using Rhino.DocObjects.Tables;

using GH_Document = Grasshopper.Kernel.GH_Document;
using IGH_DocumentObject = Grasshopper.Kernel.IGH_DocumentObject;

namespace SpacePlanner
{
    public class Param_Layer : GH_PersistentParam<GH_Layer>
    {
        #region Privates
        private Rhino.RhinoDoc m_doc;
        bool m_listenerActivated;
        /// <summary>
        /// Holds the indices of the layers found valid in the last collection; the layer-table
        /// handler compares each event's index against this list.
        /// </summary>
        List<int> m_layerIndexList;
        GH_Document _ghdoc;
        GH_Layer m_ghLayer;
        #endregion

        public Param_Layer()
          : base("Layer", "Ly", "A collection of Rhino layers", Util.Category, Util.Subcategory)
        {
            m_layerIndexList = new List<int>();
            m_doc = Rhino.RhinoDoc.ActiveDoc;
        }

        #region Properties
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        #endregion

        #region UI & Setting
        public override void AppendAdditionalMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            Menu_AppendWireDisplay(menu);
            Menu_AppendDisconnectWires(menu);
            Menu_AppendSeparator(menu);
            // Adds an enabled item that runs pickMenuClicked.
            Menu_AppendItem(menu, "Pick Layer(s) from Layer Picker Component", pickMenuClicked, true);
        }

        private void pickMenuClicked(Object sender, EventArgs e)
        {
            //if PersistData is not assigned to this param
            if (SourceCount == 0)
            {
                GH_Canvas canvas = Instances.ActiveCanvas;
                _ghdoc = canvas.Document;

                //Add Component Layer (Grasshopper) to GH_Document
                var layerpicker = new Comp_LayerPicker();
                // Places the new picker at an offset of -170 in X and -125 in Y from this
                // parameter's pivot on the canvas.
                layerpicker.Attributes.Pivot = new System.Drawing.PointF(base.Attributes.Pivot.X - 170, base.Attributes.Pivot.Y - 125);
                layerpicker.Attributes.ExpireLayout();
                // The picker must be in the document before AddSource can wire it to this
                // parameter as its source.
                _ghdoc.AddObject(layerpicker, true);

                //Connect Layer Picker as Source into this param
                AddSource(layerpicker);

                //Refresh Grasshopper canvas
                canvas.Refresh();
            }
        }

        /// <summary>
        /// Both custom items only relabel the base menu's set-one and set-many entries with the
        /// picker wording.
        /// </summary>
        protected override System.Windows.Forms.ToolStripMenuItem Menu_CustomSingleValueItem()
        {
            System.Windows.Forms.ToolStripMenuItem item = new System.Windows.Forms.ToolStripMenuItem("Pick Layer(s) from Layer Picker Component");
            return item;
        }
        protected override System.Windows.Forms.ToolStripMenuItem Menu_CustomMultiValueItem()
        {
            System.Windows.Forms.ToolStripMenuItem item = new System.Windows.Forms.ToolStripMenuItem("Pick Layer(s) from Layer Picker Component");
            return item;
        }

        protected override void Menu_AppendDestroyPersistent(System.Windows.Forms.ToolStripDropDown menu)
        {
            base.Menu_AppendDestroyPersistent(menu);
        }
        #endregion

        protected override GH_GetterResult Prompt_Singular(ref GH_Layer value)
        {
            // No prompt is shown; accept is returned and value is left unchanged, since layers
            // arrive through wires.
            return GH_GetterResult.accept;
        }

        protected override GH_GetterResult Prompt_Plural(ref List<GH_Layer> values)
        {
            return GH_GetterResult.accept;
        }

        protected override void OnVolatileDataCollected()
        {
            // Rebuilt from scratch on every collection, so layers that are no longer in the data
            // stop triggering re-solves.
            m_layerIndexList.Clear();

            for (int p = 0; p < m_data.PathCount; p++)
            {
                for (int i = 0; i < m_data.Branches[p].Count; i++)
                {
                    // A null entry is skipped; the layers after it are still tracked and
                    // checked.
                    if (m_data.Branches[p][i] == null) continue;
                    // Reading IsValid or the layer index can throw once the Rhino document that
                    // owns the layer has been collected. In that case the entry is nulled in the
                    // tree, the active document is fetched again and the same missing-layer
                    // warning is raised.
                    try
                    {
                        if (m_data.Branches[p][i].IsValid)
                        {
                            m_layerIndexList.Add(m_data.Branches[p][i].Value.Index);
                        }
                        else
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Referenced Layer(s) could not be found in Rhino Document");
                        }
                    }
                    catch (Rhino.Runtime.DocumentCollectedException)
                    {
                        m_data.Branches[p][i] = null;
                        m_doc = Rhino.RhinoDoc.ActiveDoc;
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Referenced Layer(s) could not be found in Rhino Document");
                    }
                }
            }
        }

        protected override System.Drawing.Bitmap Icon => Icons.IconResources.Icon_Param_Layer;

        public override Guid ComponentGuid => new Guid("A8F6B19A-6BB3-4332-9815-BA5E558A887A");

        #region Handlers
        public override void AddedToDocument(GH_Document document)
        {
            AddHandlers();
        }

        public override void RemovedFromDocument(GH_Document document)
        {
            RemoveHandlers();
        }

        public void AddHandlers()
        {
            // Detaching first keeps repeated calls from subscribing this instance to the static
            // events more than once.
            RemoveHandlers();
            Rhino.RhinoDoc.LayerTableEvent += RhinoDoc_LayerTableEvent;
            Rhino.RhinoDoc.EndOpenDocument += RhinoDoc_EndOpenDocument;
            m_listenerActivated = true;
        }

        public void RemoveHandlers()
        {
            // Unsubscribes only if this instance had subscribed; the flag is cleared either way.
            if (m_listenerActivated)
            {
                Rhino.RhinoDoc.LayerTableEvent -= RhinoDoc_LayerTableEvent;
                Rhino.RhinoDoc.EndOpenDocument -= RhinoDoc_EndOpenDocument;
            }
            m_listenerActivated = false;
        }
        private void RhinoDoc_EndOpenDocument(Object sender, Rhino.DocumentOpenEventArgs e)
        {
            // A newly opened Rhino document may hold different layers, so the solution is expired
            // and recomputed.
            ExpireSolution(true);
        }

        public override void MovedBetweenDocuments(GH_Document oldDocument, GH_Document newDocument)
        {
            // Moving to another Grasshopper document also forces a recompute.
            ExpireSolution(true);
        }

        private void RhinoDoc_LayerTableEvent(Object sender, LayerTableEventArgs e)
        {
            // Only changes to layers recorded in the last collection expire the solution; edits to
            // any other layer are ignored.
            if (m_layerIndexList.Contains(e.LayerIndex))
            {
                ExpireSolution(true);
            }
        }
        #endregion
    }
}
