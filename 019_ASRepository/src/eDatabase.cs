namespace ASRepository
{
    /// <summary>
    /// Databases of the product. The parts name them three ways (kX, AstorX, X); the names of one
    /// database share one value. Values travel as names (ToString, Enum.Parse).
    /// </summary>
    public enum eDatabase
    {
        kNotSpecified = 0,
        kPrompts,
        kBitmaps,
        kSettings,
        kGTCMapping,
        kProfiles,
        kJointsCalculation,
        kDetailsBase,
        kKernelEnvironment,
        kBase,
        kAddin,
        kRules,
        kGratings,
        kDetails,
        kProject,
        kCurrentProject,
        AstorControlStructureReadOnly,
        AstorDetailsCurrent,
        eAccess122,

        AstorControlStructure = kPrompts,
        AstorBitmaps = kBitmaps,
        AstorSettings = kSettings,
        Settings = kSettings,
        AstorProfiles = kProfiles,
        Profile = kProfiles,
        AstorJointsCalculation = kJointsCalculation,
        AstorDetailsBase = kDetailsBase,
        AstorKernelEnvironment = kKernelEnvironment,
        AstorBase = kBase,
        Base = kBase,
        AstorCurrentAddIn = kAddin,
        AstorRules = kRules,
        Rules = kRules,
        AstorGratings = kGratings,
        Gratings = kGratings,
        AstorDetails = kDetails,
        Details = kDetails,
        AstorProject = kProject,
        AstorCurrentProject = kCurrentProject,
    }
}
