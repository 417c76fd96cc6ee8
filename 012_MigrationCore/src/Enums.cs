namespace MigrationCore
{
    /// <summary>
    /// CONTENT1 is 0, so it is the default value.
    /// </summary>
    public enum CategoryType
    {
        CONTENT1 = 0,
        CONTENT2 = 1,
        SETTINGS = 2
    }

	/// <summary>
	/// Numbering starts at 1, so an unset DBEnum (0) matches no member.
	/// </summary>
	public enum DBEnum
    {
        /// <summary>
        /// rule enum
        /// </summary>
        AstorRules = 1,


        /// <summary>
        /// Holds the AstorDetails table
        /// </summary> 
        AstorDetails = 2,


        /// <summary>
        /// Holds the AstorBase table
        /// </summary>
        AstorBase = 3,


        /// <summary>
        /// Holds the AstorSettings table
        /// </summary>
        AstorSettings = 4,


        /// <summary>
        /// Holds the AstorControlStructure table
        /// </summary> 
        AstorControlStructure = 5,


		/// <summary>
		/// Holds the AstorBitmaps table
		/// </summary>
		AstorBitmaps = 6,


		/// <summary>
		/// Holds the AstorProject table
		/// </summary> 
		AstorProject = 7,


		/// <summary>
		/// Holds the AstorProjectStandards table
		/// </summary>
		AstorProjectStandards = 8,


		/// <summary>
		/// Holds the AstorDetailsBase table
		/// </summary> 
		AstorDetailsBase = 9,


		/// <summary>
		/// Holds AstorKernelEnvironment
		/// </summary>
		AstorKernelEnvironment = 10,


		/// <summary>
		/// Holds AstorCurrentAddIn
		/// </summary>
		AstorCurrentAddIn = 11,


		/// <summary>
		/// Holds AstorJointsCalculation
		/// </summary>
		AstorJointsCalculation = 12,


		/// <summary>
		/// Holds AstorGratings
		/// </summary>
		AstorGratings = 13,


		/// <summary>
		/// Holds AstorProfiles
		/// </summary>
		AstorProfiles = 14
	}



	public enum LogItemType
	{
		Title = 1,

		Subtitle = 2,

		Message = 3
	}


	/// <summary>
	/// Apart from BoM, each member shares its name with a Resource string.
	/// </summary>
	public enum SupportFileType
	{
		BoM = 1,
		Prototypes = 2,
		Symbols = 3,
		Template = 4,
		TransformationFiles = 5,
		ConnectionTemplate = 6,
		StandardPart = 7
	}

	/// <summary>
	/// Values rise by one with each release year, so a later version always compares greater. 0 is
	/// not a member, so a default value names no version.
	/// </summary>
	public enum VersionsEnum
	{
		AutodeskAdvanceSteel2023 = 8,

		AutodeskAdvanceSteel2024 = 9,

		AutodeskAdvanceSteel2025 = 10,

		AutodeskAdvanceSteel2026 = 11
	}
}
