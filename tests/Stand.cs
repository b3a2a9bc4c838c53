using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Autodesk.AutoCAD.DatabaseServices;
using Xunit;

// The stand-in host keeps one active document and one command line, as the host does.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CeeThreeDeeFree.Tests
{
    /// <summary>
    /// Opens drawings in the stand-in host and runs commands there with their answers as input.
    /// </summary>
    internal static class Stand
    {
        /// <summary>
        /// Opens a drawing, given as the entries of its "Objects" list, as the active document.
        /// </summary>
        internal static Document Open(string objects)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dwg");
            Write(path, objects);
            return Application.DocumentManager.Open(path);
        }

        /// <summary>
        /// Writes a drawing file holding these entries of its "Objects" list, quoted with ' or ".
        /// </summary>
        internal static void Write(string path, string objects)
        {
            File.WriteAllText(path, "{\"Objects\": [" + objects.Replace('\'', '"') + "]}");
        }

        /// <summary>
        /// Runs the command with each answer as one line of input, and gives what it printed.
        /// </summary>
        internal static string Run(Action command, params string[] answers)
        {
            TextReader input = Console.In;
            TextWriter output = Console.Out;
            var printed = new StringWriter();
            Console.SetIn(new StringReader(string.Join("\n", answers) + "\n"));
            Console.SetOut(printed);
            try
            {
                command();
            }
            finally
            {
                Console.SetIn(input);
                Console.SetOut(output);
            }
            return printed.ToString();
        }

        /// <summary>
        /// Runs the command with the answers; once the dialog it opens shows, the dialog is
        /// handed to drive.
        /// </summary>
        internal static string RunWithDialog<TForm>(Action command, Action<TForm> drive, params string[] answers) where TForm : Form
        {
            return WithDialogs(() => Run(command, answers), form => drive((TForm)form));
        }

        /// <summary>
        /// Runs the command; each dialog it opens, WinForms' own message boxes and folder browsers
        /// too, is handed in turn to the next drive once it shows.
        /// </summary>
        internal static string RunWithDialogs(Action command, params Action<Form>[] drives)
        {
            return WithDialogs(() => Run(command), drives);
        }

        private static string WithDialogs(Func<string> run, params Action<Form>[] drives)
        {
            int next = 0;
            Form driven = null;
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    Form form = System.Windows.Forms.Application.OpenForms.OfType<Form>().FirstOrDefault(f => f.Visible && f != driven);
                    if (form == null || next == drives.Length) return;
                    driven = form;
                    drives[next++](form);
                };
                timer.Start();
                return run();
            }
        }

        /// <summary>
        /// The dialog's control with this name.
        /// </summary>
        internal static T Control<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// The active drawing's object with this handle.
        /// </summary>
        internal static T Get<T>(string handle) where T : DBObject
        {
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            return (T)db.GetObjectId(false, new Handle(Convert.ToInt64(handle, 16)), 0).GetObject(OpenMode.ForRead);
        }
    }
}
