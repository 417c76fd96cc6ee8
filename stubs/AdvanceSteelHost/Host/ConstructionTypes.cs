// Stand-in for the host's joint rule interfaces (Autodesk.AdvanceSteel.ConstructionTypes): what a
// managed joint rule implements (IRule) and what the joint framework hands it (IUI, IFiler,
// IRuleUIBuilder, IJoint).
using System;
using System.Collections.Generic;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.CADLink.Database;
using Autodesk.AdvanceSteel.DotNetRoots.Units;
using Autodesk.AdvanceSteel.Geometry;

namespace Autodesk.AdvanceSteel.ConstructionTypes
{
    public enum eUIErrorCodes { kUINoError = 0, kUICancel = 1 }

    public enum eObjectsAttribute { kNone = 0 }

    public interface IRule
    {
        ObjectId JointId { get; set; }
        void Query(IUI ui);
        void CreateObjects();
        void GetRulePages(IRuleUIBuilder builder);
        string GetTableName();
        void Save(IFiler filer);
        void Load(IFiler filer);
    }

    public interface IClassTypeFilter
    {
        void Reset();
        void AppendAcceptedBaseClass(FilerObject.eObjectType type);
        void AppendRejectedBaseClass(FilerObject.eObjectType type);
    }

    public interface IUI
    {
        IClassTypeFilter ClassFilter { get; }
        FilerObject AcquireSingleObjectWithPoint(int promptId, out eUIErrorCodes errorCode, out Point3d pickedPoint);
    }

    public interface IFiler
    {
        void WriteVersion(int version);
        void WriteItem(object item, string name);
        int ReadVersion();
        object ReadItem(string name);
    }

    public interface IJoint
    {
        FilerObject[] InputObjects { get; }
        void SetInputObjects(FilerObject[] objects, int[] connectionTypes);
        void SetCreatedObjects(List<CreatedObjectInformation> createdObjects, bool bDeleteOld);
    }

    public class CreatedObjectInformation
    {
        public FilerObject CreatedObject { get; set; }
        public string JointTransferId { get; set; }
        public eObjectsAttribute[] Attributes { get; set; }
    }

    public interface IRuleUIBuilder
    {
        enum eSheetDimension { kNormal = 0, kLarge = 1 }

        enum eSelectorType { kSection = 0, kMaterial = 1, kCoating = 2 }

        int FirstPageBitmapIdx { get; set; }
        int SheetPromptId { get; set; }
        eSheetDimension SheetDimension { get; set; }
        int BuildRulePage(int nTitleId, int nGroupId, int nImageIdFromDB);
        int BuildRulePage(int nTitleId, int nGroupId, string resourceDllName, string imageResName);
        void AddTextBox(int nPageId, int labelId, string propertyName, Type propertyType, Unit.eUnitType unitType);
        void AddTextBox(int nPageId, string label, string propertyName, Type propertyType, Unit.eUnitType unitType);
        void AddTextBox(int nPageId, int labelId, string propertyName, Type propertyType);
        void AddTextBox(int nPageId, string label, string propertyName, Type propertyType);
        void AddSelectorCustom(int nPageId, int labelId, string propertyName, Type propertyType, IEnumerable<string> items);
        void AddSelectorCustom(int nPageId, int labelId, string propertyName, string TableName);
        void AddSelectorCustom(int nPageId, string label, string propertyName, Type propertyType, IEnumerable<string> items);
        void AddSelectorCustom(int nPageId, string label, string propertyName, string TableName);
        void AddSelector(int nPageId, eSelectorType type, int labelId, string propertyName, IEnumerable<string> filter);
        void AddSelector(int nPageId, eSelectorType type, string label, string propertyName, IEnumerable<string> filter);
        void AddBoltSelector(int nPageId, string label, string typePropertyName, string materialPropertyName, string diameterPropertyName, string setPropertyName);
        void AddAnchorSelector(int nPageId, string label, string typePropertyName, string materialPropertyName, string diameterPropertyName, string setPropertyName, string lengthPropertyName);
        void AddConnectorSelector(int nPageId, string label, string typePropertyName, string materialPropertyName, string diameterPropertyName);
        void AddCheckBox(int nPageId, string label, string propertyName);
    }
}
