// Stand-in for the host's application services: the document manager, documents, palettes
// and the namespaces that only hold display code in the host.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static class Application
    {
        public static DocumentCollection DocumentManager => Core.Application.DocumentManager;
    }

    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);

    public class DocumentCollectionEventArgs : EventArgs
    {
        internal DocumentCollectionEventArgs(Document document)
        {
            Document = document;
        }

        public Document Document { get; }
    }

    public class DocumentCollection
    {
        private Document active;

        public event DocumentCollectionEventHandler DocumentActivated;

        public Document MdiActiveDocument
        {
            get { return active; }
            set
            {
                active = value;
                DocumentActivated?.Invoke(this, new DocumentCollectionEventArgs(value));
            }
        }

        /// <summary>
        /// Opens a drawing as a new document and makes it the active one.
        /// </summary>
        public Document Open(string fileName)
        {
            var database = new Database(false, false);
            database.ReadDwgFile(fileName, FileOpenMode.OpenForReadAndAllShare, false, null);
            var document = new Document(database);
            MdiActiveDocument = document;
            return document;
        }
    }

    public class Document
    {
        /// <summary>
        /// Answers handed to the command line, which the host reads once the running command ends.
        /// </summary>
        internal readonly Queue<string> SentInput = new Queue<string>();

        internal Document(Database database)
        {
            Database = database;
            Editor = new Editor(this);
        }

        public Database Database { get; }
        public Editor Editor { get; }
        public TransactionManager TransactionManager => Database.TransactionManager;
        public string Name => Database.Filename;
        public int LockCount { get; internal set; }

        public DocumentLock LockDocument()
        {
            return new DocumentLock(this);
        }

        /// <summary>
        /// Queues the string for the command line; each space in it ends one entry, as Enter does.
        /// </summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            foreach (string entry in command.Split(' ').Where(e => e.Length > 0)) SentInput.Enqueue(entry);
        }
    }

    public sealed class DocumentLock : IDisposable
    {
        private Document document;

        internal DocumentLock(Document document)
        {
            this.document = document;
            document.LockCount++;
        }

        public void Dispose()
        {
            if (document != null) document.LockCount--;
            document = null;
        }
    }
}

namespace Autodesk.AutoCAD.Windows
{
    [Flags]
    public enum PaletteSetStyles { NameEditable = 1, ShowPropertiesMenu = 2, ShowAutoHideButton = 4, ShowCloseButton = 8, Snappable = 32, ShowTabForSingle = 64, UsePaletteNameAsTitleForSingle = 128 }

    /// <summary>
    /// A palette window of WPF controls. WPF does not run here, so the stand-in only keeps the
    /// palette's state.
    /// </summary>
    public class PaletteSet : IDisposable
    {
        private readonly List<string> palettes = new List<string>();

        public PaletteSet(string name, string cmd, Guid toolId)
        {
            Name = name;
        }

        public string Name { get; set; }
        public PaletteSetStyles Style { get; set; }
        public Size MinimumSize { get; set; }
        public Size Size { get; set; }
        public bool Visible { get; set; }
        public int Count => palettes.Count;

        public void AddVisual(string name, System.Windows.Media.Visual control)
        {
            palettes.Add(name);
        }

        public void Dispose()
        {
            Visible = false;
        }
    }
}

namespace Autodesk.AutoCAD.Internal
{
    public static class Utils
    {
        /// <summary>
        /// The stand-in has no display to redraw.
        /// </summary>
        public static void FlushGraphics()
        {
        }
    }
}

// These namespaces hold the host's display code, which the stand-in doesn't have; each type
// below only lets a using directive name its namespace.
namespace Autodesk.AutoCAD.GraphicsInterface
{
    public abstract class Drawable
    {
    }
}

namespace Autodesk.AutoCAD.GraphicsSystem
{
    public abstract class View
    {
    }
}

namespace Autodesk.Windows
{
    public static class ComponentManager
    {
    }
}
