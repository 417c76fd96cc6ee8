using System.Linq;
using System.Reflection;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.Modelling;
using HostStandIn;
using Xunit;

namespace SteelAddOns.Tests.AddIns
{
    /// <summary>004's base plate rule through 001's bridge when the filter, the joint or the input is not what it expects.</summary>
    [Collection("HostedDocument")]
    public class JointRuleRulesTests
    {
        static readonly Assembly Bridge = Assembly.Load("ASMgdJoints");

        static IUI UI(NativeUI native) =>
            (IUI)Bridge.GetType("ASMgdJoints.ASIUIProxy", true).GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .Single().Invoke(new object[] { NativePointers.AddRef(native) });

        [Fact]
        public void QueryClearsAnEarlierFilterAndAWrongJointOrInputCreatesNothing()
        {
            HostedDocument.Open("<Document name='Frame.dwg'><Model><Beam id='c1' start='0 0 0' end='0 0 3000' mark='C1' /></Model>" +
                "<Picks><Pick ref='c1' point='0 0 0' /><Pick ref='c1' point='0 0 0' /></Picks></Document>");
            Autodesk.AdvanceSteel.CADLink.Database.ObjectId[] ids = null;
            DatabaseManager.GetModelObjectIds(ref ids, new ClassTypeFilter());
            Beam column = (Beam)DatabaseManager.Open(ids.Single());
            Joint joint = new Joint();
            joint.WriteToDb();

            // The host's filter still rejects parts from an earlier prompt: the rule resets it first.
            NativeUI native = new NativeUI();
            native.ClassFilter.AppendRejectedBaseClass(FilerObject.eObjectType.kPart);
            new ASNetJoints.BasePlateTest { JointId = joint.Id }.Query(UI(native));
            Assert.Same(column, joint.InputObjects.Single());

            // A rule on an object that is no joint takes the pick but gives it to no one, and creates nothing.
            HostLog.Requests.Clear();
            var onBeam = new ASNetJoints.BasePlateTest { JointId = column.Id };
            onBeam.Query(UI(new NativeUI()));
            onBeam.CreateObjects();
            Assert.DoesNotContain(HostLog.Requests, r => r.Contains("input objects") || r.Contains("created objects"));
            Assert.Contains(HostLog.Requests, r => r.StartsWith("picked"));

            // An input that is not a beam: no plate.
            Joint other = new Joint();
            other.WriteToDb();
            joint.SetInputObjects(new FilerObject[] { other }, new[] { -1 });
            new ASNetJoints.BasePlateTest { JointId = joint.Id }.CreateObjects();
            Assert.Empty(joint.CreatedObjects);
        }
    }
}
