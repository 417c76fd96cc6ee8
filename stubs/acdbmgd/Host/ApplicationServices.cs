// Stand-in for the CAD host's application services (acdbmgd/acmgd: Autodesk.AutoCAD.ApplicationServices):
// the open documents, system variables, partial menus and modal windows.
using System;
using System.IO;
using HostStandIn;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        /// <summary>DWGPREFIX, the current document's folder, is the one variable served here; others read null.</summary>
        public static object GetSystemVariable(string name)
        {
            Document doc = DocumentManager.MdiActiveDocument;
            if (doc != null && name.Equals("DWGPREFIX", StringComparison.OrdinalIgnoreCase))
                return Path.GetDirectoryName(doc.Name) + Path.DirectorySeparatorChar;
            return null;
        }

        /// <summary>
        /// The host loads the menu file into its menu bar, and only a file that exists; here the
        /// request is recorded with its outcome.
        /// </summary>
        public static void LoadPartialMenu(string fileName)
        {
            if (File.Exists(fileName.Replace('\\', Path.DirectorySeparatorChar)))
                HostLog.Record("partial menu loaded: " + fileName);
            else
                HostLog.Record("partial menu not loaded, no such file: " + fileName);
        }
    }

    public class DocumentCollection
    {
        public Document MdiActiveDocument { get; private set; }

        public Document CurrentDocument => MdiActiveDocument;

        /// <summary>Opens the drawing and makes it the active document.</summary>
        public Document Open(string fileName)
        {
            MdiActiveDocument = new Document(fileName);
            return MdiActiveDocument;
        }
    }

    public class Document
    {
        internal Document(string name)
        {
            Name = name;
            Editor = new EditorInput.Editor();
        }

        public string Name { get; }

        public EditorInput.Editor Editor { get; }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        /// <summary>Shows the window modally over the host's main window.</summary>
        public static bool? ShowModalWindow(System.Windows.Window window)
        {
            HostLog.Record("window shown: " + window.GetType().FullName);
            return window.ShowDialog();
        }
    }
}

namespace Autodesk.AutoCAD.EditorInput
{
    public class Editor
    {
        /// <summary>Writes to the host's command line.</summary>
        public void WriteMessage(string message)
        {
            HostLog.Record("command line: " + message.Trim());
        }
    }
}
