// Verb "rule": the host's joint framework runs a joint rule (IRule) through the rule bridge (001,
// ASMgdJoints): it creates the rule and its joint, lets it query its input with the bridge's UI proxy,
// create its objects, build its pages with the bridge's page builder, and saves and reloads its data
// through the bridge's filer proxy. The native objects behind the proxies are the host stand-in's.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.Modelling;
using Autodesk.AdvanceSteel.Runtime;
using HostStandIn;

namespace HostRunner
{
    public class RuleVerb : IVerb
    {
        const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        public string Name => "rule";

        public string Usage => "<rules.dll> <Namespace.RuleType> <document.xml> [--bridge ASMgdJoints.dll]";

        Assembly _bridge;
        int _failures;

        public int Run(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: HostRunner rule " + Usage);
                return 2;
            }
            int at = Array.IndexOf(args, "--bridge");
            string bridgePath = at >= 0 ? args[at + 1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ASMgdJoints.dll");

            Program.SeedSettings(args[2]);
            ServedDocument.Load(args[2]);
            Console.WriteLine("document: " + Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Name);
            _bridge = Assembly.LoadFrom(bridgePath);
            IExtensionApplication app = Program.CreateExtensionApplication(_bridge);
            Console.WriteLine("loaded " + _bridge.GetName().Name + ": " + app.GetType().FullName + ".Initialize");
            app.Initialize();

            Type ruleType = Assembly.LoadFrom(args[0]).GetType(args[1], true);
            IRule rule = (IRule)Activator.CreateInstance(ruleType);
            Joint joint = new Joint();
            joint.WriteToDb();
            rule.JointId = joint.Id;
            Console.WriteLine("rule " + ruleType.FullName + " on joint " + joint.Id + ", table \"" + rule.GetTableName() + "\"");

            XElement stored = XDocument.Load(args[2]).Root.Element("JointData");
            if (stored != null)
            {
                NativeFiler data = new NativeFiler();
                data.WriteVersion((int)stored.Attribute("version"));
                foreach (XElement item in stored.Elements("Item"))
                    data.WriteItem(Convert.ChangeType((string)item.Attribute("value"), Type.GetType((string)item.Attribute("type"), true), CultureInfo.InvariantCulture), (string)item.Attribute("name"));
                Console.WriteLine("Load (stored joint data): " + Show(data));
                Call("Load", () => rule.Load((IFiler)Proxy("ASMgdJoints.ASIFilerProxy", data)));
            }

            Call("Query", () => rule.Query((IUI)Proxy("ASMgdJoints.ASIUIProxy", new NativeUI())));
            Call("CreateObjects", () => rule.CreateObjects());
            BuildPages(rule);

            NativeFiler saved = new NativeFiler();
            Call("Save", () => rule.Save((IFiler)Proxy("ASMgdJoints.ASIFilerProxy", saved)));
            Console.WriteLine("saved: " + Show(saved));

            IRule reloaded = (IRule)Activator.CreateInstance(ruleType);
            reloaded.JointId = joint.Id;
            NativeFiler again = new NativeFiler();
            Call("Load", () => reloaded.Load((IFiler)Proxy("ASMgdJoints.ASIFilerProxy", saved)));
            Call("Save", () => reloaded.Save((IFiler)Proxy("ASMgdJoints.ASIFilerProxy", again)));
            Console.WriteLine("reloaded rule saves: " + Show(again));

            Console.WriteLine("unloading " + _bridge.GetName().Name);
            app.Terminate();
            return _failures == 0 ? 0 : 1;
        }

        /// <summary>The rule's pages, built by the bridge's page builder and filled with the rule's saved data.</summary>
        void BuildPages(IRule rule)
        {
            object builder = Activator.CreateInstance(_bridge.GetType("ASMgdJoints.ASRulePageBuilder", true), true);
            try
            {
                Call("GetRulePages", () => rule.GetRulePages((IRuleUIBuilder)builder));
                IRuleUIBuilder b = (IRuleUIBuilder)builder;
                IDictionary groups = (IDictionary)builder.GetType().GetProperty("PagesByGroups").GetValue(builder);
                int pages = groups.Values.Cast<IList>().Sum(g => g.Count);
                Console.WriteLine("rule pages: " + pages + ", sheet prompt " + b.SheetPromptId + ", first page bitmap " + b.FirstPageBitmapIdx);
                if (pages == 0)
                    return;
                NativeFiler data = new NativeFiler();
                rule.Save((IFiler)Proxy("ASMgdJoints.ASIFilerProxy", data));
                object updater = Proxy("ASMgdJoints.ASModelUpdater", null);
                builder.GetType().GetMethod("UpdatePagesData").Invoke(builder, new[] { Proxy("ASMgdJoints.ASIFilerProxy", data), updater });
                foreach (IList group in groups.Values)
                    foreach (object page in group)
                        Console.WriteLine("page window hosted: " + builder.GetType().GetMethod("GetHWND").Invoke(builder, new[] { page }));
            }
            finally
            {
                Call("release pages", () => ((IDisposable)builder).Dispose());
            }
        }

        /// <summary>One of the bridge's proxies over a native object (held by a new pointer), or over null.</summary>
        object Proxy(string typeName, object native)
        {
            ConstructorInfo ctor = _bridge.GetType(typeName, true).GetConstructors(All).Single(c => c.GetParameters().Length == 1);
            IntPtr pointer = native == null ? IntPtr.Zero : NativePointers.AddRef(native);
            return ctor.Invoke(new object[] { pointer });
        }

        void Call(string step, Action action)
        {
            Console.WriteLine(step);
            try
            {
                action();
            }
            catch (Exception e)
            {
                Console.WriteLine(step + " failed: " + Program.Describe(e));
                _failures++;
            }
        }

        static string Show(NativeFiler filer) => "version " + filer.Version + string.Concat(filer.Items.Select(i =>
            "; " + i.Key + " = " + Convert.ToString(i.Value, CultureInfo.InvariantCulture) + " (" + i.Value?.GetType().Name + ")"));
    }
}
