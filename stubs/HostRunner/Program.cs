// Stand-in for the CAD host (no host code): a console program that loads add-ins into a served document
// and prints what the add-ins asked the host to do. Usage: HostRunner <verb> <arguments>; each verb is
// a class named ...Verb implementing IVerb (one file a verb).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Win32;

namespace HostRunner
{
    public interface IVerb
    {
        string Name { get; }
        string Usage { get; }
        int Run(string[] args);
    }

    public static class Program
    {
        /// <summary>STA, as the host's main thread: add-ins open WPF and WinForms windows on it.</summary>
        [STAThread]
        public static int Main(string[] args)
        {
            // Only classes named "...Verb" are looked at, so that types needing WPF are never loaded here.
            List<IVerb> verbs = typeof(Program).Assembly.GetTypes()
                .Where(t => t.Name.EndsWith("Verb") && typeof(IVerb).IsAssignableFrom(t) && !t.IsInterface && !t.IsAbstract)
                .Select(t => (IVerb)Activator.CreateInstance(t)).OrderBy(v => v.Name).ToList();
            IVerb verb = args.Length > 0 ? verbs.FirstOrDefault(v => v.Name.Equals(args[0], StringComparison.OrdinalIgnoreCase)) : null;
            if (verb == null)
            {
                Console.Error.WriteLine("usage: HostRunner <verb> ...");
                foreach (IVerb v in verbs)
                    Console.Error.WriteLine("  HostRunner " + v.Name + " " + v.Usage);
                return 2;
            }
            return verb.Run(args.Skip(1).ToArray());
        }

        /// <summary>
        /// Writes the input file's registry values (&lt;Registry&gt;&lt;Value key= name= value=/&gt;), as the
        /// installed product would have them; "{dir}" in a value stands for the input file's folder.
        /// Under Mono they go to the run's own registry folder (HOME, MONO_REGISTRY_PATH).
        /// </summary>
        public static void SeedRegistry(string inputFile)
        {
            string dir = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(inputFile));
            foreach (XElement value in XDocument.Load(inputFile).Root.Element("Registry")?.Elements("Value") ?? Enumerable.Empty<XElement>())
                Registry.SetValue((string)value.Attribute("key"), (string)value.Attribute("name"), ((string)value.Attribute("value")).Replace("{dir}", dir));
        }

        /// <summary>
        /// Sets the input file's product settings (&lt;Settings&gt;&lt;Value key= name= value=/&gt;, e.g. the
        /// machine's Environment DataPath that holds the prompt files) in the settings handler (003) for
        /// this run; "{dir}" in a value stands for the input file's folder.
        /// </summary>
        public static void SeedSettings(string inputFile)
        {
            string dir = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(inputFile));
            foreach (XElement value in XDocument.Load(inputFile).Root.Element("Settings")?.Elements("Value") ?? Enumerable.Empty<XElement>())
                Autodesk.AdvanceSteel.ASSettings.ASSettingsHandler.Instance.SetValue((string)value.Attribute("key"), (string)value.Attribute("name"), ((string)value.Attribute("value")).Replace("{dir}", dir));
        }

        /// <summary>
        /// The add-in's IExtensionApplication: the type its ExtensionApplication attribute names, else the
        /// first type implementing the interface, public or not (the host scans the assembly).
        /// </summary>
        public static Autodesk.AdvanceSteel.Runtime.IExtensionApplication CreateExtensionApplication(Assembly assembly)
        {
            Type type = assembly.GetCustomAttributes<Autodesk.AdvanceSteel.Runtime.ExtensionApplicationAttribute>().Select(a => a.Type).FirstOrDefault()
                ?? LoadableTypes(assembly).FirstOrDefault(t => typeof(Autodesk.AdvanceSteel.Runtime.IExtensionApplication).IsAssignableFrom(t) && !t.IsInterface && !t.IsAbstract);
            return type == null ? null : (Autodesk.AdvanceSteel.Runtime.IExtensionApplication)Activator.CreateInstance(type, true);
        }

        /// <summary>The assembly's types that load here (types built on WPF do not load under Mono).</summary>
        public static Type[] LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null).ToArray();
            }
        }

        /// <summary>The innermost exception of a failed call, as one line.</summary>
        public static string Describe(Exception e)
        {
            while ((e is TargetInvocationException || e is TypeInitializationException) && e.InnerException != null)
                e = e.InnerException;
            return e.GetType().Name + ": " + e.Message;
        }
    }
}
