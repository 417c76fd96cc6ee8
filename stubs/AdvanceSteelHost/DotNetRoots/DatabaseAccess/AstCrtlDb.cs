// Stand-in for the host's prompt database singleton AstCrtlDb (Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess).
namespace Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess
{
    public partial class AstCrtlDb
    {
        private static AstCrtlDb _instance;

        public static AstCrtlDb Instance
        {
            get { return _instance ?? (_instance = new AstCrtlDb()); }
        }

        /// <summary>Prompt n of the GUI prompt file.</summary>
        public string readGUI_PRP(int n) => readPrompt("GUI", "PRP", n);

        /// <summary>Prompt n of the UPS prompt file.</summary>
        public string readUPS_PRP(int n) => readPrompt("UPS", "PRP", n);
    }
}
