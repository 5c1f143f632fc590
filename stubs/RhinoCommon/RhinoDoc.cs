// Stand-in for the host: Rhino.RhinoDoc, the open drawing with its tolerances, units, tables and
// static events. Host-side members (Open, Close, Undo, Redo) let the example and the tests act as
// Rhino does.
using System;
using System.Collections.Generic;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;

namespace Rhino
{
    public enum UnitSystem
    {
        None = 0, Angstroms = 12, Nanometers = 13, Microns = 1, Millimeters = 2, Centimeters = 3, Decimeters = 14,
        Meters = 4, Dekameters = 15, Hectometers = 16, Kilometers = 5, Megameters = 17, Gigameters = 18,
        Microinches = 6, Mils = 7, Inches = 8, Feet = 9, Yards = 19, Miles = 10, PrinterPoints = 20, PrinterPicas = 21,
        NauticalMiles = 22, AstronomicalUnits = 23, LightYears = 24, Parsecs = 25, CustomUnits = 11, Unset = 255
    }

    public class DocumentEventArgs : EventArgs
    {
        internal DocumentEventArgs(RhinoDoc doc) { Document = doc; }
        public RhinoDoc Document { get; }
    }

    public class DocumentOpenEventArgs : DocumentEventArgs
    {
        internal DocumentOpenEventArgs(RhinoDoc doc) : base(doc) { }
    }

    public sealed class RhinoDoc : IDisposable
    {
        private static RhinoDoc _active;
        private readonly List<List<Action>> _undo = new List<List<Action>>();
        private readonly List<List<Action>> _redo = new List<List<Action>>();
        private List<Action> _record = new List<Action>();
        private List<Action> _redoRecord;
        private bool _replaying;

        private RhinoDoc(string name)
        {
            Name = name;
            Layers = new LayerTable(this);
            Objects = new ObjectTable(this);
            Groups = new GroupTable(this);
            DimStyles = new DimStyleTable(this);
            Views = new ViewTable(this);
        }

        public static RhinoDoc ActiveDoc
        {
            get => _active;
            set
            {
                if (_active == value) return;
                _active = value;
                ActiveDocumentChanged?.Invoke(null, new DocumentEventArgs(value));
            }
        }

        public static event EventHandler<DocumentEventArgs> ActiveDocumentChanged;
        public static event EventHandler<DocumentOpenEventArgs> EndOpenDocument;
        public static event EventHandler<LayerTableEventArgs> LayerTableEvent;
        public static event EventHandler<RhinoObjectEventArgs> AddRhinoObject;
        public static event EventHandler<RhinoObjectEventArgs> DeleteRhinoObject;
        public static event EventHandler<RhinoObjectEventArgs> UndeleteRhinoObject;
        public static event EventHandler<RhinoModifyObjectAttributesEventArgs> ModifyObjectAttributes;
        public static event EventHandler<RhinoReplaceObjectEventArgs> ReplaceRhinoObject;

        /// <summary>The file name; null for a drawing that was never saved.</summary>
        public string Name { get; private set; }
        public double ModelAbsoluteTolerance { get; set; } = 0.001;
        public double ModelAngleToleranceRadians { get; set; } = Math.PI / 180.0;
        public double ModelAngleToleranceDegrees
        {
            get => ModelAngleToleranceRadians * 180.0 / Math.PI;
            set => ModelAngleToleranceRadians = value * Math.PI / 180.0;
        }
        public UnitSystem ModelUnitSystem { get; set; } = UnitSystem.Meters;
        public LayerTable Layers { get; }
        public ObjectTable Objects { get; }
        public GroupTable Groups { get; }
        public DimStyleTable DimStyles { get; }
        public ViewTable Views { get; }
        public bool IsClosed { get; private set; }

        public ObjectAttributes CreateDefaultAttributes() => new ObjectAttributes { LayerIndex = Math.Max(0, Layers.CurrentLayerIndex) };

        /// <summary>Plug-ins call this on the active document; an open document stays as it is.</summary>
        public void Dispose() { }

        /// <summary>Host side: opens a new drawing of this file name (null: unsaved), makes it the
        /// active document and raises the open events.</summary>
        public static RhinoDoc Open(string name)
        {
            var doc = new RhinoDoc(name);
            ActiveDoc = doc;
            EndOpenDocument?.Invoke(null, new DocumentOpenEventArgs(doc));
            return doc;
        }

        /// <summary>Saves the drawing under a new file name, which becomes its name.</summary>
        public bool SaveAs(string file3dmPath)
        {
            Name = System.IO.Path.GetFileName(file3dmPath);
            return true;
        }

        /// <summary>Host side: closes the drawing; its layers and objects are collected.</summary>
        public void Close()
        {
            IsClosed = true;
            Views.ActiveView.Close();
        }

        internal void CheckOpen()
        {
            if (IsClosed) throw new Rhino.Runtime.DocumentCollectedException();
        }

        /// <summary>Keeps the inverse of a change for Undo; a replayed change is not recorded.</summary>
        internal void RecordUndo(Action undo)
        {
            if (_replaying) _redoRecord?.Add(undo);
            else _record.Add(undo);
        }

        /// <summary>Host side: ends the current command. Its changes become one undo step.</summary>
        public void EndCommand(string englishName)
        {
            if (_record.Count > 0)
            {
                _undo.Add(_record);
                _redo.Clear();
                _record = new List<Action>();
            }
            Rhino.Commands.Command.RaiseEndCommand(englishName, this);
            // What the end-of-command handlers change is not part of the command.
            _record.Clear();
        }

        /// <summary>Host side: the Undo command reverts the last command's changes.</summary>
        public bool Undo() => Replay(_undo, _redo, "Undo");
        /// <summary>Host side: the Redo command repeats the last undone command.</summary>
        public bool Redo() => Replay(_redo, _undo, "Redo");

        private bool Replay(List<List<Action>> from, List<List<Action>> to, string command)
        {
            if (_record.Count > 0) { _undo.Add(_record); _record = new List<Action>(); }
            if (from.Count == 0) return false;
            var step = from[from.Count - 1];
            from.RemoveAt(from.Count - 1);
            _replaying = true;
            _redoRecord = new List<Action>();
            for (int i = step.Count - 1; i >= 0; i--) step[i]();
            to.Add(_redoRecord);
            _replaying = false;
            _redoRecord = null;
            Rhino.Commands.Command.RaiseEndCommand(command, this);
            _record.Clear();
            return true;
        }

        internal static void OnLayerTableEvent(LayerTableEventArgs e) => LayerTableEvent?.Invoke(e.Document, e);
        internal static void OnAddRhinoObject(RhinoObjectEventArgs e) => AddRhinoObject?.Invoke(e.TheObject.Document, e);
        internal static void OnDeleteRhinoObject(RhinoObjectEventArgs e) => DeleteRhinoObject?.Invoke(e.TheObject.Document, e);
        internal static void OnUndeleteRhinoObject(RhinoObjectEventArgs e) => UndeleteRhinoObject?.Invoke(e.TheObject.Document, e);
        internal static void OnModifyObjectAttributes(RhinoModifyObjectAttributesEventArgs e) => ModifyObjectAttributes?.Invoke(e.Document, e);
        internal static void OnReplaceRhinoObject(RhinoReplaceObjectEventArgs e) => ReplaceRhinoObject?.Invoke(e.Document, e);

        public override string ToString() => Name ?? "Untitled";
    }
}
