/*
 * Implements an Advance Steel rule that exposes one string property, TxtTest, through a single
 * text box on the rule page and stores the joint's object id.
 */
using System;
using Autodesk.AdvanceSteel.Modelling;

using Autodesk.AdvanceSteel.CADLink.Database;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteel.DotNetRoots.Units;

using Autodesk.AdvanceSteel.CADAccess;

using Autodesk.AdvanceSteel.ConstructionTypes;

namespace ModelagemTorre.Joints
{
  public class EmendaTopoJoint_with_a_very_long_name_to_test_limit : IRule
  {
    private String _txtTest;

    public void CreateObjects()
    {
    }

    public String TxtTest
    {
      get { return _txtTest; }
      set { _txtTest = value; }
    }

    public void GetRulePages(IRuleUIBuilder builder)
    {
      // Adds a string-typed text box that names the TxtTest property, so renaming the property
      // means changing this string too.
      builder.AddTextBox(1, 1, "TxtTest", typeof(string));
    }

    public string GetTableName()
    {
      return "";
    }

    private ObjectId _jointId;
    public Autodesk.AdvanceSteel.CADLink.Database.ObjectId JointId
    {
      get { return _jointId; }
      set { _jointId = value; }
    }
    public void Load(IFiler filer)
    {
    }

    public void Query(IUI ui)
    {
    }

    public void Save(IFiler filer)
    {
    }
  }
}
