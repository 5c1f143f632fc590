// Stand-in for the host: Rhino.Runtime, Rhino.RhinoApp and Rhino.Commands.
using System;
using System.Collections.Generic;

namespace Rhino.Runtime
{
    /// <summary>Base of everything the host's kernel owns.</summary>
    public abstract class CommonObject : IDisposable
    {
        public virtual bool IsValid => true;
        public bool Disposed { get; private set; }
        /// <summary>True for geometry that a document object owns.</summary>
        public bool IsDocumentControlled { get; internal set; }
        public void Dispose() { Disposed = true; }
    }

    /// <summary>Thrown when a document object is used after the host has closed its document.</summary>
    public class DocumentCollectedException : Exception
    {
        public DocumentCollectedException() : base("This object cannot be modified because it is controlled by a document that has been closed.") { }
    }
}

namespace Rhino
{
    /// <summary>The host application: its command line and keyboard hook.</summary>
    public static class RhinoApp
    {
        public delegate void KeyboardHookEvent(int key);
        public static event KeyboardHookEvent KeyboardEvent;

        /// <summary>The command line: here standard output.</summary>
        public static void WriteLine(string message) => Console.WriteLine(message);
        public static void WriteLine(string format, params object[] args) => Console.WriteLine(format, args);

        /// <summary>Host side: a key was pressed or released.</summary>
        public static void RaiseKeyboardEvent(int key) => KeyboardEvent?.Invoke(key);
    }
}

namespace Rhino.Commands
{
    public enum Result { Success = 0, Cancel = 1, Nothing = 2, Failure = 3, UnknownCommand = 4, CancelModelessDialog = 5, ExitRhino = 0x0FFFFFFF }

    public class CommandEventArgs : EventArgs
    {
        internal CommandEventArgs(string englishName, RhinoDoc doc)
        {
            CommandEnglishName = englishName;
            Document = doc;
        }
        public string CommandEnglishName { get; }
        public RhinoDoc Document { get; }
    }

    public abstract class Command
    {
        public static event EventHandler<CommandEventArgs> EndCommand;

        /// <summary>Host side: the command of this English name has finished on the document.</summary>
        public static void RaiseEndCommand(string englishName, RhinoDoc doc) =>
            EndCommand?.Invoke(null, new CommandEventArgs(englishName, doc));
    }
}
