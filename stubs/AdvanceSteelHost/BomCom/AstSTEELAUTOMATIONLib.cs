// Stand-in for the host's COM automation type library AstSTEELAUTOMATIONLib as the BOM program uses
// it: the host application found in the running object table, and the derived object it receives.
namespace AstSTEELAUTOMATIONLib
{
    public interface IUpdReqDerivedObject
    {
        int TemplateKey { get; }
        int TemplateLocation { get; }
        string FullModelName { get; }
        string RelativeDocName { get; }
        string TemplateRunName { get; }
        int UsedObjLength { get; }
        string get_UsedObjId(int index);
        int get_UsedObjTokensLength(int index);
        string get_UsedObjToken(int index, int token);
        int SelectionLength { get; }
        string get_SelectionObj(int index);
    }

    public interface IAdvanceSteelApplication
    {
        void CreateUpdForExternalBom(string fullModelName, string relativeDocName, string runName, int templateKey, int templateLocation, IUpdReqDerivedObject derivedObject);
    }
}
