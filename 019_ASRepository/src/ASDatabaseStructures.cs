/*
 * Maps a repository data-object type to the eDatabase that stores its table. GetDatabase<T>
 * compares typeof(T) against fixed groups of types and returns that group's database. One group
 * has no fixed database: it reads the AS_CONTEXT_DB entry of the context dictionary through
 * GetContextDb and reports this through the isFromDSN flag. The one-argument overload calls the
 * ref overload and throws the flag away. Types in no group give kNotSpecified, so callers must
 * handle that value. The class keeps no state and every member is static.
 */
using System;
using System.Collections.Generic;
using ASDataObjects;
using ASDataObjects.AstCrtlDb;
using ASDataObjects.AstorBitmaps;
using ASDataObjects.AstorSettings;
using ASDataObjects.GTCMapping;
using ASDataObjects.AstorProfiles;
using ASDataObjects.AstorJointsCalculation;
using ASDataObjects.AstorDetailsBase;
using ASDataObjects.AstorKernelEnvironment;
using ASDataObjects.AstorBase;
using ASDataObjects.AstorDetails;
using ASDataObjects.AstorRules;
using ASDataObjects.AstorProject;
using ASDataObjects.AstorAddIn;
using ASDataObjects.AstorGratings;

namespace ASRepository
{
     /// <summary>
    /// Class with methods to manage database identification (AS_CONTEXT_DB) based on table types
    /// </summary>
    public class ASDatabaseStructures
    {
        /// <summary>
        /// Get database type where the <typeparamref name="T"/> belongs to.
        /// If database cannot be resolved it returns eDatabase.kNotSpecified. If T is generic and AS_CONTEXT_DB is set to a value different than kNotSpecified, the function returns what has been set
        /// </summary>
        /// <typeparam name="T"> database object type</typeparam>
        /// <param name="contextParams"></param>
        /// <returns>databse type or kNotSpecified</returns>
        public static eDatabase GetDatabase<T>(Dictionary<string, string> contextParams)
        {
            // This local exists only to satisfy the ref parameter of the other overload. Its value
            // is discarded after the call, so callers of this overload cannot tell whether the
            // result came from the context dictionary or from a fixed mapping.
            bool isFromDSN = false;
            return GetDatabase<T>(contextParams, ref isFromDSN);
        }
       

        /// <summary>
        /// Get database type where the <typeparamref name="T"/> belongs to.
        /// If database cannot be resolved it returns eDatabase.kNotSpecified. If T is generic and AS_CONTEXT_DB is set to a value different than kNotSpecified, the function returns what has been set
        /// </summary>
        /// <typeparam name="T"> database object type</typeparam>
        /// <param name="contextParams"></param>
        /// <param name="isFromDSN"> 
        /// is true if the database is determine by AS_CONTEXT_DB property, and not inside the method</param>
        /// <returns>database type or kNotSpecified</returns>
        public static eDatabase GetDatabase<T>(Dictionary<string, string> contextParams, ref bool isFromDSN)
        {
            // The flag is reset first because the parameter is ref and may arrive still true from
            // an earlier call. Only the context-driven branch below sets it back to true.
            isFromDSN = false;
            // This value stays kNotSpecified when typeof(T) matches none of the branches, for
            // example for an unrelated type such as string.
            eDatabase database = eDatabase.kNotSpecified;
            // The tests use exact Type equality, so a class derived from a listed type does not
            // match and falls through to kNotSpecified. The branches run top to bottom and the
            // first match wins. For example, GetDatabase<BitmapIndex> fails the first test,
            // matches the second and returns kBitmaps without ever reading contextParams.
            Type t = typeof(T);

            // The three error tables resolve to kPrompts whatever the context dictionary holds.
            if (t == typeof(ErrorMessages) || t == typeof(ErrorClasses) || t == typeof(ErrorTypes))
            {
                database = eDatabase.kPrompts;
            }
            else if (t == typeof(BitmapIndex))
            {
                // BitmapIndex is the only type that maps to kBitmaps.
                database = eDatabase.kBitmaps;
            }
            else if (t == typeof(Default_Groups) || t == typeof(Default_SubGroups) || t == typeof(Default_TypeValue) ||
                        t == typeof(Default_GroupAssignment) || t == typeof(Default_DBL) || t == typeof(Default_INT) ||
                        t == typeof(Default_STR) || t == typeof(Toolbar))
            {
                // The Default_ value and group tables, together with Toolbar, map to the settings
                // database.
                database = eDatabase.kSettings;
            }
            else if (t == typeof(Profile_Rotation) || t == typeof(CIS2_Bolt_Conversion) || t == typeof(STD_Profile_Conversion) || t == typeof(PRF_Application) ||
                        t == typeof(STD_Application) || t == typeof(Profile_Exports_Conversion) || t == typeof(STD_Material_Conversion) || t == typeof(PRF_Material_Conversion) ||
                        t == typeof(KISS_Profile_Conversion) || t == typeof(KISS_Material_Conversion) || t == typeof(KISS_Application) || t == typeof(KissPlateMaterial) ||
                        t == typeof(GTC_Profile_Conversion) || t == typeof(GTC_Material_Conversion) || t == typeof(Object_Type) || t == typeof(GTC_Application))
            {
                // The conversion and application tables for CIS2, KISS, GTC, STD and PRF, plus
                // Object_Type, all resolve to kGTCMapping.
                database = eDatabase.kGTCMapping;
            }
            else if (t == typeof(CompoundMasterTable) || t == typeof(ColdRolledOwner) || t == typeof(SectionBehaviour) || t == typeof(SectionBehaviourAssignment) ||
                     t == typeof(ProfileTypeClassDefinition) || t == typeof(ProfileSubtype) || t == typeof(ProfileMasterTable) || t == typeof(ProfileShapeRunName) ||
                     t == typeof(ProfileDynamicSubtype) || t == typeof(ProfileDynamic) || t == typeof(ProfileDynamicClassDesc) || t == typeof(ExtnamesToIntname) || t == typeof(RevitASProfileConversion))
            {
                // Profile definition, dynamic profile and profile-name conversion tables resolve
                // to kProfiles.
                database = eDatabase.kProfiles;
            }
            else if (t == typeof(StressAnalysisCode) || t == typeof(NSAModule) || t == typeof(NSAModuleDllSigned) || t == typeof(NSAModuleDefinition) || t == typeof(NodeSupportType) ||
                     t == typeof(BeamConnectionType) || t == typeof(DegreeOfFreedom))
            {
                // These stress analysis, NSA module and support types map to kJointsCalculation.
                database = eDatabase.kJointsCalculation;
            }
            else if (t == typeof(WizardStep) || t == typeof(WizardControl) || t == typeof(TextSize) || t == typeof(BeamPositionCalculation) || t == typeof(ClippingGap))
            {
                // This is one of two branches that return kDetailsBase; the other, lower down,
                // lists many more types. Because both give the same value, a type can be added to
                // either one with the same result, provided it is not also listed in an earlier
                // branch.
                database = eDatabase.kDetailsBase;
            }
            else if (t == typeof(TemplateReportObject) || t == typeof(NCDBStyle) || t == typeof(HatchesMap) || t == typeof(BomDwgToken))
            {
                // These four types resolve to kKernelEnvironment.
                database = eDatabase.kKernelEnvironment;
            }
            else if (t == typeof(AnchorsClass) || t == typeof(AnchorsDefinition) || t == typeof(AnchorsHoleDefinition) || t == typeof(AnchorsName) || t == typeof(AnchorsOrientation) ||
                     t == typeof(AnchorsStandard) || t == typeof(AreaObjectType) || t == typeof(Author) || t == typeof(BoltDefinition) || t == typeof(BoltsDiameter) || t == typeof(BoltsDistance) ||
                     t == typeof(CameraType) || t == typeof(ChangePrototypeScaleTo) || t == typeof(ColumnModelRole) || t == typeof(CombiWelding) ||
                     t == typeof(CombiWelding_Russian2015) || t == typeof(ConDefs_USR) || t == typeof(ConDefs1_USR) || t == typeof(ConnectorDiameter) ||
                     t == typeof(ConnectorDistance) || t == typeof(ConnectorMaterial) || t == typeof(ConnectorRelation) || t == typeof(ConnectorStandard) || t == typeof(Country) ||
                     t == typeof(DateTimeFormat) || t == typeof(DepthStatu) || t == typeof(ASDataObjects.AstorBase.DetailOutputFileVersion) || t == typeof(DevelopersID) || t == typeof(DisplayControl) ||
                     t == typeof(DSTV_Static_In_B01) || t == typeof(DSTV_Static_In_B02) || t == typeof(DSTV_Static_In_B03) || t == typeof(DSTV_Static_In_B04) || t == typeof(DSTVName) ||
                     t == typeof(ElongationComputingMode) || t == typeof(FootingIsolatedFormulaDefault) || t == typeof(FootingIsolatedFormulaMask) || t == typeof(GalvanizingConfidence) ||
                     t == typeof(GalvanizingConstructionClass) || t == typeof(GalvanizingDetailClass) || t == typeof(GenericStringToken) || t == typeof(GenericStringToken2Category) ||
                     t == typeof(GenericStringTokenCategory) || t == typeof(GenericStringTokenGroup) || t == typeof(GridMultiLang) || t == typeof(HelpButton) || t == typeof(HelpButtons_HyperOld) ||
                     t == typeof(IncrementalCounter) || t == typeof(INFOMergeRule) || t == typeof(LanguageDependet_Strings) || t == typeof(MapInternToExtern_1090) || t == typeof(MapInternToExtern_CA_Metric) ||
                     t == typeof(MapInternToExtern_Knierim) || t == typeof(MapInternToExtern_SteelOffice) || t == typeof(MaterialClass) || t == typeof(MaterialGroup) || t == typeof(ModelRolesAction) ||
                     t == typeof(NCDBProcess) || t == typeof(NCDBProcessStep) || t == typeof(NCDXFOutputFileVersion) || t == typeof(ObjectGroup) || t == typeof(ObjectGroupName) ||
                     t == typeof(ObjectLayerAssignment) || t == typeof(ObjectStructure) || t == typeof(ObjectSubType) || t == typeof(ObjectType) || t == typeof(OpeningObjectType) ||
                     t == typeof(PlateThickness) || t == typeof(PostNumberSolution) || t == typeof(RenderMaterial) || t == typeof(ReprModeBeam) || t == typeof(ReprModeBolt) ||
                     t == typeof(ReprModeCamera) || t == typeof(ReprModeCompoundBeam) || t == typeof(ReprModeConnector) || t == typeof(ReprModeFoldedPlate) || t == typeof(ReprModeFootingIsolated) ||
                     t == typeof(ReprModeGrating) || t == typeof(ReprModeGrid) || t == typeof(ReprModeHeightPattern) || t == typeof(ReprModePlate) || t == typeof(ReprModeSlab) ||
                     t == typeof(ReprModeSpecialPart) || t == typeof(ReprModeUnfoldedBeam) || t == typeof(ReprModeWall) || t == typeof(ReprModeWeld) || t == typeof(Ringbuch) ||
                     t == typeof(Scale) || t == typeof(Screw) || t == typeof(ScrewHoleLocation) || t == typeof(ScrewHoleType) || t == typeof(ScrewNew) || t == typeof(ScrewType) ||
                     t == typeof(Set) || t == typeof(SetBolt) || t == typeof(SetBoltsType) || t == typeof(SetNutsBolt) || t == typeof(SetOfBolt) || t == typeof(Source) || t == typeof(Standard) ||
                     t == typeof(StandardNut) || t == typeof(StrengthClass) || t == typeof(Symbol) || t == typeof(TappingHole) || t == typeof(TemplateForNumberWithDrawingNumber) ||
                     t == typeof(Tool) || t == typeof(Unit) || t == typeof(UnitsOfAngle) || t == typeof(UnitsOfArea) || t == typeof(UnitsOfAreaPerDistance) || t == typeof(UnitsOfDensity) ||
                     t == typeof(UnitsOfDistance) || t == typeof(UnitsOfForce) || t == typeof(UnitsOfMoment) || t == typeof(UnitsOfMomentOfInertia) || t == typeof(UnitsOfSectionModulu) ||
                     t == typeof(UnitsOfStress) || t == typeof(UnitsOfVolume) || t == typeof(UnitsOfWeight) || t == typeof(UnitsOfWeightPerDistance) || t == typeof(UnitsPrecision) ||
                     t == typeof(UnitsType) || t == typeof(UnitsValueType) || t == typeof(UpdateDataTypeInfo) || t == typeof(UpdateStructureInfo) || t == typeof(UpDateTable) || t == typeof(ValidCombination) ||
                     t == typeof(ASDataObjects.AstorBase.ValueType) || t == typeof(WeldDesign) || t == typeof(WeldDesign_Russian2010) || t == typeof(WeldShape) || t == typeof(WeldType) || t== typeof(WorkingPlaneLinkMethod) || 
                     t == typeof(ZZZ_ObjectStructure))
            {
                // The largest group maps to kBase. ASDataObjects.AstorBase.DetailOutputFileVersion
                // and ASDataObjects.AstorBase.ValueType are written in full because other types
                // share those short names: System.ValueType is in scope through the using
                // directive, and the AstorDetailsBase DetailOutputFileVersion resolves to
                // kDetailsBase in a later branch.
                database = eDatabase.kBase;
            }

            else if (t == typeof(NumberingPrefix) || t == typeof(NumberingMethod) || t == typeof(NecessaryViewsConfiguration) || t == typeof(Linetype) || t == typeof(INFO) ||
                     t == typeof(HRLDefinition) || t == typeof(DetManualAnnotationType) || t == typeof(DetObjAppearance) || t == typeof(DetObjReprMapItem) || t == typeof(DetObjReprMapsNew) ||
                     t == typeof(DetObjQualifierSetGroup) ||  t == typeof(DetObjQualifierSet) || t == typeof(DetBaseCategory) || t == typeof(DetViewDimStrategyItem) || 
                     t == typeof(DetViewDimStrategyNew) || t == typeof(DetViewSystemAndBox) || t == typeof(DetailFilenameSelector) || t == typeof(DetailMasterTable) || 
                     t == typeof(DetailProcessDefinition) || t == typeof(DetailProcessMain2CutScale) || t == typeof(DetailProcessStep) || t == typeof(DetViewArrangeStrategy) || 
                     t == typeof(DetViewDimPointSelection) || t == typeof(DetViewDimRequestLinearGroup) || t == typeof(DetViewDimRequestLinear) || t == typeof(DetViewLengthClip) || 
                     t == typeof(DetViewRequestCategory) || t == typeof(DetViewRequest) || t == typeof(DetailStyleMapNew) || t == typeof(DetailStyle) || t == typeof(DetAnnotationType) ||
                     t == typeof(DetArrangerControl) || t == typeof(DetArrangerStrategy) || t == typeof(DetObjAnnotationGroup) || t == typeof(DetObjAnnotationStrategy) ||
                     t == typeof(DetProcessesSuiteDefinition) || t == typeof(DetailProcessScale) || t == typeof(DetailProcessScaleItem) || t == typeof(DetailProcessCategory) || 
                     t == typeof(DetHatchSetting) || t == typeof(DetGridReferenceSetting) || t == typeof(DetProcessesSuiteItem) || t == typeof(DetailStyleMapItem) || t == typeof(ModelRolesRule) ||
                     t == typeof(UnwindingElongation) || t == typeof(MapInternToExtern) || t == typeof(ReportCategory) || t == typeof(ReportTemplate) || t == typeof(ReportType) || 
                     t == typeof(XmlData) || t == typeof(ModelExtract) || t == typeof(ModelExtractUpdateInfo) || t == typeof(ModelSelectionApplication) || t == typeof(ModelSelection) || 
                     t == typeof(Report) || t == typeof(AutoConnectionCategoriesItemsDesc) || t == typeof(AutoConnectionCategoriesItem) || t == typeof(AutoConnectionCategory) || 
                     t == typeof(AutoConnectionConfig) || t == typeof(AutoConnectionInputObjectCondItem) || t == typeof(AutoConnectionInputObjectCondSet) || t == typeof(AutoConnectionInputObject) || 
                     t == typeof(AutoConnectionInputSet) || t == typeof(AutoConnectionModelRolesItem) || t == typeof(AutoConnectionModelRole) || t == typeof(AutoConnectionObjectsOrderForJoint) || 
                     t == typeof(AutoConnectionParamSetItem) || t == typeof(AutoConnectionProfile) || t == typeof(AutoConnectionGeomCondition) || t == typeof(AutoConnectionRuleSettingsCategory) || 
                     t == typeof(AutoConnectionRuleSettingsConfiguration) || t == typeof(AutoConnectionRuleSettingsGeneral) || t == typeof(AutoConnectionRuleSettingsProfile) || t == typeof(ApprovalComment)
                     || t == typeof(ApprovalStatu) || t == typeof(Coating) || t == typeof(Material) || t == typeof(ModelRole) || t == typeof(Note) || t == typeof(BoltsCoating) || t == typeof(Text)
                     || t == typeof(ExplodeSetting) || t== typeof(ExplodeObjectsTo) || t == typeof(NumberingPrefixProfile))
            {
                // This is the only group without a fixed database. The flag is raised before the
                // lookup, so it is true even when the dictionary has no AS_CONTEXT_DB entry and
                // the result is kNotSpecified.
                isFromDSN = true;
                // The same type can resolve to different databases depending on the caller's
                // context. For example, if contextParams maps AS_CONTEXT_DB to the text "kBase",
                // GetDatabase<Material> returns eDatabase.kBase.
                database = GetContextDb(contextParams);
            }
            else if(t == typeof(ExplodeProfile) || t == typeof(PreferredSizesProfile))
            {
                // ExplodeProfile and PreferredSizesProfile resolve to kAddin. ExplodeSetting and
                // ExplodeObjectsTo sit in the context-driven group above, so they follow
                // AS_CONTEXT_DB instead.
                database = eDatabase.kAddin;
            }
            else if (t == typeof(AutoFilteringConfig) || t == typeof(RulesNew) || t == typeof(JointGroup) || t == typeof(Rules2nd) || t == typeof(RulesSubtype) || t == typeof(RuleNameMapping) ||
                     t == typeof(PagesGroupAssignment) || t == typeof(GroupsJointAssignment) || t == typeof(ConvertHRLToCOMJoint))
            {
                // The rule, joint group and assignment tables map to kRules.
                database = eDatabase.kRules;
            }
            else if (t == typeof(DetAcadSetting) || t == typeof(ClippingType) || t == typeof(DetAcadSetting) || t == typeof(DetailAreaType) ||
                     t == typeof(DetAnnotationTypeContent) || t == typeof(DetailDepthPosition) || t == typeof(DetailOrientation) || t == typeof(ASDataObjects.AstorDetailsBase.DetailOutputFileVersion) ||
                     t == typeof(DetailProcessScaleOverride) || t == typeof(DetailProcessSelection) || t == typeof(DetailProcessSort) || t == typeof(DetProcStepPrecondition) ||
                     t == typeof(DetailReferenceAxi) || t == typeof(DetailStyleOverride) || t == typeof(DetailVisibilityStatu) || t == typeof(DetExternalObject) || t == typeof(DetExternalObjectPropertyMap) ||
                     t == typeof(DetGeometricRestriction) || t == typeof(DetLeaderStyle) || t == typeof(DetModelType) || t == typeof(DetObjQualifierFilter) || t == typeof(DetObjQualifier) ||
                     t == typeof(DetObjSelectionStrategy) || t == typeof(DetOrdinateDimType) || t == typeof(DetOrdinatePosition) || t == typeof(DetOrdinateReference) || t == typeof(DetRequestLinearDirection) ||
                     t == typeof(DetRequestType) || t == typeof(DetRole) || t == typeof(DetRunningDimensionTextAlignment) || t == typeof(DetViewArrangeDirection) || t == typeof(DetViewCompassLocation) ||
                     t == typeof(DetViewDimGeomRestrictionBitmap) || t == typeof(DetViewDimPointtype) || t == typeof(DetViewDimSum) || t == typeof(DetViewSelectMode) || t == typeof(DetViewSystemSource) || 
                     t == typeof(DetVwDimGeomRestriction) || t == typeof(DetVwDimParentRelaPosRestriction) || t == typeof(GridReferenceTokenFormat) || t == typeof(DetCoordSystemSelector))
            {
                // This is the second kDetailsBase group. It is reached only after the
                // context-driven group, so a type listed in both places would be caught by the
                // earlier branch and would follow AS_CONTEXT_DB instead of resolving here.
                database = eDatabase.kDetailsBase;
            }
            else if (t == typeof(GratingMaterialOption) || t == typeof(GratingConnectorType) || t == typeof(GratingConnector) || t == typeof(BarGratingSery) || t == typeof(BarGrating) ||
                     t == typeof(BearingBarSpacing) || t == typeof(BearingBarThickness) || t == typeof(BearingBarWidth) || t == typeof(CrossBarSpacing) || t == typeof(CrossBar) ||  
                     t == typeof(GratingStandardMaster) || t == typeof(GratingVariableMaster))
            {
                // Grating types resolve to kGratings; this is the last branch before the default.
                database = eDatabase.kGratings;
            }
            // The result is the matched fixed database, the value from the context dictionary, or
            // kNotSpecified when nothing matched.
            return database;
        }

        /// <summary>
        /// Get database defined in AS_CONTEXT_DB property.
        /// If AS_CONTEXT_DB is not set it will return kNotSpecified
        /// </summary>
        /// <param name="contextParams">Tipical repository context parameters, see <see cref="RepositoryContextParameters"/></param>
        /// <returns></returns>
        public static eDatabase GetContextDb(Dictionary<string, string> contextParams)
        {
            // This is the default when the dictionary is null or lacks the key, so a missing
            // context gives kNotSpecified instead of throwing here.
            eDatabase database = eDatabase.kNotSpecified;
            // The null check lets callers pass no context at all. ContainsKey uses whatever
            // comparer the dictionary was built with, which for a plain Dictionary<string, string>
            // is case-sensitive.
            if (contextParams != null && contextParams.ContainsKey(RepositoryContextParameters.AS_CONTEXT_DB))
            {
                // Enum.Parse without the ignoreCase argument is case-sensitive and accepts member
                // names or numeric text. "kProfiles" gives eDatabase.kProfiles, while text that is
                // neither a member name nor a number throws ArgumentException instead of falling
                // back to kNotSpecified.
                database = (eDatabase)Enum.Parse(typeof(eDatabase), contextParams[RepositoryContextParameters.AS_CONTEXT_DB]);
            }
            return database;
        }
    }
}
