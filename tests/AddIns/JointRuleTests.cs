/*
 * Runs the base plate rule and a long-named rule through proxies from the ASMgdJoints bridge over
 * native UI and filer objects. Each test opens a document, writes a new Joint so that it has an
 * id, and creates the rule with that id. Query reads picks through a UI proxy, CreateObjects
 * builds on the joint, and Save and Load go through a filer proxy. Query comes before
 * CreateObjects, since with no pick nothing is created.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.Modelling;
using HostStandIn;
using Xunit;

namespace SteelAddOns.Tests.AddIns
{
    /// <summary>The joint rules (004) driven as the joint framework does, through the rule bridge (001).</summary>
    [Collection("HostedDocument")]
    public class JointRuleTests
    {
        static readonly Assembly Bridge = Assembly.Load("ASMgdJoints");

        /// <summary>One of the bridge's proxies over a native object held by a new pointer.</summary>
        static object Proxy(string type, object native) =>
            Bridge.GetType("ASMgdJoints." + type, true).GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .Single().Invoke(new object[] { NativePointers.AddRef(native) });

        static IRule NewRule<T>(Joint joint) where T : IRule, new() => new T { JointId = joint.Id };

        static Joint NewJoint()
        {
            Joint joint = new Joint();
            // Writing the joint to the database gives it the Id that the rules point at.
            joint.WriteToDb();
            return joint;
        }

        const string Column = "<Model><Beam id='c1' start='1000 0 0' end='1000 0 3000' mark='C1' /></Model>";

        [Fact]
        public void BasePlateTakesThePickedColumnPutsAPlateAtItsStartAndReloadsItsThickness()
        {
            // The pick refers to c1 at its start point, so Query receives the column.
            HostedDocument.Open("<Document name='Frame.dwg'>" + Column + "<Picks><Pick ref='c1' point='1000 0 0' /></Picks></Document>");
            Joint joint = NewJoint();
            IRule rule = NewRule<ASNetJoints.BasePlateTest>(joint);

            rule.Query((IUI)Proxy("ASIUIProxy", new NativeUI()));
            rule.CreateObjects();

            Assert.Equal("beam C1 from (1000, 0, 0) to (1000, 0, 3000)", joint.InputObjects.Single().ToString());
            CreatedObjectInformation created = joint.CreatedObjects.Single();
            Assert.Equal("Plate", created.JointTransferId);
            // The plate lies in the plane at the column's start, normal to the column, centred on
            // that start, with the joint's plate thickness.
            Assert.Equal("plate centre (1000, 0, 0) normal (0, 0, 1) default size thickness 10 portioning 0", created.CreatedObject.ToString());
            // Opening the plate's id returns the same instance, so the plate was written to the
            // database.
            Assert.Same(created.CreatedObject, DatabaseManager.Open(created.CreatedObject.Id));

            NativeFiler saved = new NativeFiler();
            rule.Save((IFiler)Proxy("ASIFilerProxy", saved));
            Assert.Equal(1, saved.Version);
            Assert.Equal(10.0, saved.Items["_plateThickness"]);

            // Overwriting the item with 25 and then saving a freshly loaded rule shows that Load
            // reads the thickness back rather than keeping 10.
            saved.WriteItem(25.0, "_plateThickness");
            IRule reloaded = NewRule<ASNetJoints.BasePlateTest>(joint);
            reloaded.Load((IFiler)Proxy("ASIFilerProxy", saved));
            NativeFiler again = new NativeFiler();
            reloaded.Save((IFiler)Proxy("ASIFilerProxy", again));
            Assert.Equal(25.0, again.Items["_plateThickness"]);
        }

        [Fact]
        public void BasePlateWithNothingPickedCreatesNothing()
        {
            // No pick left: the prompt is cancelled and the rule gets no object.
            HostedDocument.Open("<Document name='Frame.dwg'>" + Column + "</Document>");
            Joint joint = NewJoint();
            IRule rule = NewRule<ASNetJoints.BasePlateTest>(joint);

            rule.Query((IUI)Proxy("ASIUIProxy", new NativeUI()));
            rule.CreateObjects();

            Assert.Empty(joint.InputObjects);
            Assert.Empty(joint.CreatedObjects);
        }

        [Fact]
        public void LongNamedRuleAddsItsTextBoxToAPageNeverBuiltSoTheBuilderHasNoPage()
        {
            HostedDocument.Open("<Document name='Frame.dwg' />");
            IRule rule = NewRule<ModelagemTorre.Joints.EmendaTopoJoint_with_a_very_long_name_to_test_limit>(NewJoint());
            // The builder's constructor is not public, hence the true argument.
            object builder = Activator.CreateInstance(Bridge.GetType("ASMgdJoints.ASRulePageBuilder", true), true);

            rule.GetRulePages((IRuleUIBuilder)builder);

            Assert.Empty((IDictionary)builder.GetType().GetProperty("PagesByGroups").GetValue(builder));
            NativeFiler saved = new NativeFiler();
            rule.Save((IFiler)Proxy("ASIFilerProxy", saved));
            Assert.Empty(saved.Items);
        }
    }
}
