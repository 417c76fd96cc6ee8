// Stand-ins for the host's database access singletons that the Management Tools only read tables
// from (Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess).
using ASRepository;

namespace Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess
{
    public partial class AstorCurrentProject : DatabaseAccessBasis
    {
        private static AstorCurrentProject _instance;
        private AstorCurrentProject() : base(eDatabase.AstorCurrentProject) { }
        public static AstorCurrentProject Instance { get { return _instance ?? (_instance = new AstorCurrentProject()); } }
    }

    public partial class AstorDetails : DatabaseAccessBasis
    {
        private static AstorDetails _instance;
        private AstorDetails() : base(eDatabase.AstorDetails) { }
        public static AstorDetails Instance { get { return _instance ?? (_instance = new AstorDetails()); } }
    }

    public partial class AstorDetailsBase : DatabaseAccessBasis
    {
        private static AstorDetailsBase _instance;
        private AstorDetailsBase() : base(eDatabase.AstorDetailsBase) { }
        public static AstorDetailsBase Instance { get { return _instance ?? (_instance = new AstorDetailsBase()); } }
    }

    public partial class AstorDetailsCurrent : DatabaseAccessBasis
    {
        private static AstorDetailsCurrent _instance;
        private AstorDetailsCurrent() : base(eDatabase.AstorDetailsCurrent) { }
        public static AstorDetailsCurrent Instance { get { return _instance ?? (_instance = new AstorDetailsCurrent()); } }
    }

    public partial class AstorJointsCalculation : DatabaseAccessBasis
    {
        private static AstorJointsCalculation _instance;
        private AstorJointsCalculation() : base(eDatabase.AstorJointsCalculation) { }
        public static AstorJointsCalculation Instance { get { return _instance ?? (_instance = new AstorJointsCalculation()); } }
    }

    public partial class AstorKernelEnvironment : DatabaseAccessBasis
    {
        private static AstorKernelEnvironment _instance;
        private AstorKernelEnvironment() : base(eDatabase.AstorKernelEnvironment) { }
        public static AstorKernelEnvironment Instance { get { return _instance ?? (_instance = new AstorKernelEnvironment()); } }
    }

    public partial class AstorProject : DatabaseAccessBasis
    {
        private static AstorProject _instance;
        private AstorProject() : base(eDatabase.AstorProject) { }
        public static AstorProject Instance { get { return _instance ?? (_instance = new AstorProject()); } }
    }

    public partial class AstorRules : DatabaseAccessBasis
    {
        private static AstorRules _instance;
        private AstorRules() : base(eDatabase.AstorRules) { }
        public static AstorRules Instance { get { return _instance ?? (_instance = new AstorRules()); } }
    }
}
