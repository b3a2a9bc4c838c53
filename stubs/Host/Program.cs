// The stand-in host: plays AutoCAD Civil 3D's part for the plug-in, which can't be had here.
// It loads the modules that the installed bundles' PackageContents.xml name, registers each
// [CommandMethod] under its global name, opens the drawing named on its command line as the
// active document, and reads lines: a line that names a command runs it, and the command's
// prompts read the lines after it. At the end of input it saves the drawing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

namespace Host
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: host DRAWING.dwg [SAVED.dwg]");
                return 2;
            }

            // An assembly that a module needs and that isn't loaded yet is found beside the module.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                string file = new AssemblyName(e.Name).Name + ".dll";
                string path = Modules().Select(m => Path.Combine(Path.GetDirectoryName(m), file)).FirstOrDefault(File.Exists);
                return path == null ? null : Assembly.LoadFrom(path);
            };

            var commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
            foreach (Type type in Modules().SelectMany(Types))
            {
                try
                {
                    foreach (MethodInfo method in type.GetMethods())
                    {
                        foreach (CommandMethodAttribute command in method.GetCustomAttributes<CommandMethodAttribute>()) commands[command.GlobalName] = method;
                    }
                }
                catch (FileNotFoundException)
                {
                    // A type built on WPF, which doesn't load here.
                }
            }

            Document doc = Application.DocumentManager.Open(args[0]);
            while (true)
            {
                Console.Write("\nCommand: ");
                bool sent = doc.SentInput.Count > 0;
                string line = sent ? doc.SentInput.Dequeue() : Console.ReadLine();
                if (line == null) break;
                if (sent || Console.IsInputRedirected) Console.WriteLine(line);
                line = line.Trim();
                if (line.Length == 0) continue;
                if (commands.TryGetValue(line, out MethodInfo method)) Run(method);
                else Console.Write("Unknown command \"" + line.ToUpperInvariant() + "\".  Press F1 for help.");
            }

            string saved = args.Length > 1 ? args[1] : args[0];
            doc.Database.SaveAs(saved, DwgVersion.Current);
            Console.WriteLine("\nSaved " + saved);
            return 0;
        }

        /// <summary>
        /// The modules of every bundle in the user's ApplicationPlugins folder.
        /// </summary>
        private static IEnumerable<string> Modules()
        {
            string plugins = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Autodesk", "ApplicationPlugins");
            if (!Directory.Exists(plugins)) yield break;
            foreach (string bundle in Directory.GetDirectories(plugins, "*.bundle"))
            {
                string contents = Path.Combine(bundle, "PackageContents.xml");
                if (!File.Exists(contents)) continue;
                foreach (XElement entry in XDocument.Load(contents).Descendants("ComponentEntry"))
                {
                    yield return Path.GetFullPath(Path.Combine(bundle, (string)entry.Attribute("ModuleName")));
                }
            }
        }

        /// <summary>
        /// The module's types; those whose base classes don't load here (WPF) are left out.
        /// </summary>
        private static IEnumerable<Type> Types(string module)
        {
            try
            {
                return Assembly.LoadFrom(module).GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null);
            }
        }

        /// <summary>
        /// Runs a command on a new instance of its class; an error ends the command, as in the host.
        /// </summary>
        private static void Run(MethodInfo method)
        {
            try
            {
                method.Invoke(method.IsStatic ? null : Activator.CreateInstance(method.DeclaringType), null);
            }
            catch (TargetInvocationException ex)
            {
                Console.Write("\nUnhandled exception: " + ex.InnerException);
            }
        }
    }
}
