// Verb "run": the host loads an add-in (Initialize), runs the named commands and unloads it (Terminate).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.AdvanceSteel.Runtime;
using HostStandIn;

namespace HostRunner
{
    public class RunVerb : IVerb
    {
        const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        public string Name => "run";

        public string Usage => "<add-in.dll> <document.xml> [COMMAND ...] [--after-ok Namespace.Type.Method]";

        public int Run(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: HostRunner run " + Usage);
                return 2;
            }
            List<string> commands = args.Skip(2).ToList();
            string afterOk = null;
            int at = commands.IndexOf("--after-ok");
            if (at >= 0)
            {
                afterOk = commands[at + 1];
                commands.RemoveRange(at, 2);
            }

            Program.SeedSettings(args[1]);
            Program.SeedRegistry(args[1]);
            ServedDocument.Load(args[1]);
            Console.WriteLine("document: " + Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Name);

            Assembly addIn = Assembly.LoadFrom(args[0]);
            IExtensionApplication app = Program.CreateExtensionApplication(addIn);
            Console.WriteLine("loaded " + addIn.GetName().Name + (app == null ? " (no extension application)" : ": " + app.GetType().FullName + ".Initialize"));
            app?.Initialize();

            int failures = 0;
            Dictionary<Type, object> commandObjects = new Dictionary<Type, object>();
            foreach (string command in commands)
            {
                MethodInfo method = FindCommand(addIn, command);
                if (method == null)
                {
                    Console.WriteLine("command " + command + ": unknown command");
                    failures++;
                    continue;
                }
                Console.WriteLine("command " + command + ": " + method.DeclaringType.FullName + "." + method.Name);
                try
                {
                    object target = null;
                    if (!method.IsStatic && !commandObjects.TryGetValue(method.DeclaringType, out target))
                        commandObjects[method.DeclaringType] = target = Activator.CreateInstance(method.DeclaringType, true);
                    method.Invoke(target, null);
                }
                catch (Exception e)
                {
                    Console.WriteLine("command " + command + " failed: " + Program.Describe(e));
                    failures++;
                }
            }

            if (afterOk != null)
            {
                try
                {
                    RunAfterOk(addIn, afterOk, XDocument.Load(args[1]).Root.Element("Dialog"));
                }
                catch (Exception e)
                {
                    Console.WriteLine("after OK failed: " + Program.Describe(e));
                    failures++;
                }
            }

            Console.WriteLine("unloading " + addIn.GetName().Name);
            app?.Terminate();
            return failures == 0 ? 0 : 1;
        }

        /// <summary>A [CommandMethod] of the add-in's command classes (all its types when it names none), by global name.</summary>
        static MethodInfo FindCommand(Assembly addIn, string globalName)
        {
            Type[] classes = addIn.GetCustomAttributes<CommandClassAttribute>().Select(a => a.Type).ToArray();
            if (classes.Length == 0)
                classes = Program.LoadableTypes(addIn);
            return classes.SelectMany(t => t.GetMethods(All))
                .FirstOrDefault(m => m.GetCustomAttributes<CommandMethodAttribute>().Any(a => a.GlobalName.Equals(globalName, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// Runs what a command does once its dialog closed with OK, with the answers of the input's
        /// &lt;Dialog&gt; element: a parameter of a plain type takes the attribute of its name, a
        /// parameter of a class type is created with its properties set from the attributes of their names.
        /// Used where the dialog itself cannot open (WPF under Mono).
        /// </summary>
        static void RunAfterOk(Assembly addIn, string typeAndMethod, XElement dialog)
        {
            int dot = typeAndMethod.LastIndexOf('.');
            Type type = addIn.GetType(typeAndMethod.Substring(0, dot), true);
            MethodInfo method = type.GetMethod(typeAndMethod.Substring(dot + 1), All);
            object[] values = method.GetParameters().Select(p =>
            {
                if (p.ParameterType.IsPrimitive || p.ParameterType == typeof(string))
                    return Convert.ChangeType((string)dialog?.Attribute(p.Name), p.ParameterType, CultureInfo.InvariantCulture);
                object value = Activator.CreateInstance(p.ParameterType, true);
                foreach (PropertyInfo property in p.ParameterType.GetProperties(All))
                {
                    XAttribute answer = dialog?.Attribute(property.Name);
                    if (answer != null)
                        property.SetValue(value, Convert.ChangeType(answer.Value, property.PropertyType, CultureInfo.InvariantCulture));
                }
                return value;
            }).ToArray();
            Console.WriteLine("dialog answered OK: " + string.Join(", ", dialog?.Attributes().Select(a => a.Name + "=\"" + a.Value + "\"") ?? new string[0]));
            Console.WriteLine("after OK: " + type.FullName + "." + method.Name);
            method.Invoke(method.IsStatic ? null : Activator.CreateInstance(type, true), values);
        }
    }
}
