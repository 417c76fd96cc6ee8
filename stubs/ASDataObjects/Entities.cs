// Stand-in for the host's ASDataObjects assembly (entity classes of its databases, one namespace per
// database). ASRepository uses these types only in typeof() to tell which database a type belongs to.

namespace ASDataObjects.AstCrtlDb
{
    public class ErrorMessages { }
    public class ErrorClasses { }
    public class ErrorTypes { }
}

namespace ASDataObjects.AstorBitmaps
{
    public class BitmapIndex { }
}

namespace ASDataObjects.AstorSettings
{
    public class Default_Groups { }
    public class Default_SubGroups { }
    public class Default_TypeValue { }
    public class Default_GroupAssignment { }
    public class Default_DBL { }
    public class Default_INT { }
    public class Default_STR { }
    public class Toolbar { }
}

namespace ASDataObjects.GTCMapping
{
    public class Profile_Rotation { }
    public class CIS2_Bolt_Conversion { }
    public class STD_Profile_Conversion { }
    public class PRF_Application { }
    public class STD_Application { }
    public class Profile_Exports_Conversion { }
    public class STD_Material_Conversion { }
    public class PRF_Material_Conversion { }
    public class KISS_Profile_Conversion { }
    public class KISS_Material_Conversion { }
    public class KISS_Application { }
    public class KissPlateMaterial { }
    public class GTC_Profile_Conversion { }
    public class GTC_Material_Conversion { }
    public class Object_Type { }
    public class GTC_Application { }
}

namespace ASDataObjects.AstorProfiles
{
    public class CompoundMasterTable { }
    public class ColdRolledOwner { }
    public class SectionBehaviour { }
    public class SectionBehaviourAssignment { }
    public class ProfileTypeClassDefinition { }
    public class ProfileSubtype { }
    public class ProfileMasterTable { }
    public class ProfileShapeRunName { }
    public class ProfileDynamicSubtype { }
    public class ProfileDynamic { }
    public class ProfileDynamicClassDesc { }
    public class ExtnamesToIntname { }
    public class RevitASProfileConversion { }
}

namespace ASDataObjects.AstorJointsCalculation
{
    public class StressAnalysisCode { }
    public class NSAModule { }
    public class NSAModuleDllSigned { }
    public class NSAModuleDefinition { }
    public class NodeSupportType { }
    public class BeamConnectionType { }
    public class DegreeOfFreedom { }
}

namespace ASDataObjects.AstorDetailsBase
{
    public class WizardStep { }
    public class WizardControl { }
    public class TextSize { }
    public class BeamPositionCalculation { }
    public class ClippingGap { }
    public class DetailOutputFileVersion { }
}

namespace ASDataObjects.AstorKernelEnvironment
{
    public class TemplateReportObject { }
    public class NCDBStyle { }
    public class HatchesMap { }
    public class BomDwgToken { }
}

namespace ASDataObjects.AstorBase
{
    public class AnchorsClass { }
    public class AnchorsDefinition { }
    public class AnchorsHoleDefinition { }
    public class AnchorsName { }
    public class AnchorsOrientation { }
    public class AnchorsStandard { }
    public class AreaObjectType { }
    public class Author { }
    public class BoltDefinition { }
    public class BoltsDiameter { }
    public class BoltsDistance { }
    public class CameraType { }
    public class ChangePrototypeScaleTo { }
    public class ColumnModelRole { }
    public class CombiWelding { }
    public class CombiWelding_Russian2015 { }
    public class ConDefs_USR { }
    public class ConDefs1_USR { }
    public class ConnectorDiameter { }
    public class ConnectorDistance { }
    public class ConnectorMaterial { }
    public class ConnectorRelation { }
    public class ConnectorStandard { }
    public class Country { }
    public class DateTimeFormat { }
    public class DepthStatu { }
    public class DetailOutputFileVersion { }
    public class DevelopersID { }
    public class DisplayControl { }
    public class DSTV_Static_In_B01 { }
    public class DSTV_Static_In_B02 { }
    public class DSTV_Static_In_B03 { }
    public class DSTV_Static_In_B04 { }
    public class DSTVName { }
    public class ElongationComputingMode { }
    public class FootingIsolatedFormulaDefault { }
    public class FootingIsolatedFormulaMask { }
    public class GalvanizingConfidence { }
    public class GalvanizingConstructionClass { }
    public class GalvanizingDetailClass { }
    public class GenericStringToken { }
    public class GenericStringToken2Category { }
    public class GenericStringTokenCategory { }
    public class GenericStringTokenGroup { }
    public class GridMultiLang { }
    public class HelpButton { }
    public class HelpButtons_HyperOld { }
    public class IncrementalCounter { }
    public class INFOMergeRule { }
    public class LanguageDependet_Strings { }
    public class MapInternToExtern_1090 { }
    public class MapInternToExtern_CA_Metric { }
    public class MapInternToExtern_Knierim { }
    public class MapInternToExtern_SteelOffice { }
    public class MaterialClass { }
    public class MaterialGroup { }
    public class ModelRolesAction { }
    public class NCDBProcess { }
    public class NCDBProcessStep { }
    public class NCDXFOutputFileVersion { }
    public class ObjectGroup { }
    public class ObjectGroupName { }
    public class ObjectLayerAssignment { }
    public class ObjectStructure { }
    public class ObjectSubType { }
    public class ObjectType { }
    public class OpeningObjectType { }
    public class PlateThickness { }
    public class PostNumberSolution { }
    public class RenderMaterial { }
    public class ReprModeBeam { }
    public class ReprModeBolt { }
    public class ReprModeCamera { }
    public class ReprModeCompoundBeam { }
    public class ReprModeConnector { }
    public class ReprModeFoldedPlate { }
    public class ReprModeFootingIsolated { }
    public class ReprModeGrating { }
    public class ReprModeGrid { }
    public class ReprModeHeightPattern { }
    public class ReprModePlate { }
    public class ReprModeSlab { }
    public class ReprModeSpecialPart { }
    public class ReprModeUnfoldedBeam { }
    public class ReprModeWall { }
    public class ReprModeWeld { }
    public class Ringbuch { }
    public class Scale { }
    public class Screw { }
    public class ScrewHoleLocation { }
    public class ScrewHoleType { }
    public class ScrewNew { }
    public class ScrewType { }
    public class Set { }
    public class SetBolt { }
    public class SetBoltsType { }
    public class SetNutsBolt { }
    public class SetOfBolt { }
    public class Source { }
    public class Standard { }
    public class StandardNut { }
    public class StrengthClass { }
    public class Symbol { }
    public class TappingHole { }
    public class TemplateForNumberWithDrawingNumber { }
    public class Tool { }
    public class Unit { }
    public class UnitsOfAngle { }
    public class UnitsOfArea { }
    public class UnitsOfAreaPerDistance { }
    public class UnitsOfDensity { }
    public class UnitsOfDistance { }
    public class UnitsOfForce { }
    public class UnitsOfMoment { }
    public class UnitsOfMomentOfInertia { }
    public class UnitsOfSectionModulu { }
    public class UnitsOfStress { }
    public class UnitsOfVolume { }
    public class UnitsOfWeight { }
    public class UnitsOfWeightPerDistance { }
    public class UnitsPrecision { }
    public class UnitsType { }
    public class UnitsValueType { }
    public class UpdateDataTypeInfo { }
    public class UpdateStructureInfo { }
    public class UpDateTable { }
    public class ValidCombination { }
    public class ValueType { }
    public class WeldDesign { }
    public class WeldDesign_Russian2010 { }
    public class WeldShape { }
    public class WeldType { }
    public class WorkingPlaneLinkMethod { }
    public class ZZZ_ObjectStructure { }
}

namespace ASDataObjects.AstorProject
{
    public class NumberingPrefix { }
    public class NumberingMethod { }
    public class NecessaryViewsConfiguration { }
    public class Linetype { }
    public class INFO { }
    public class HRLDefinition { }
    public class DetManualAnnotationType { }
    public class DetObjAppearance { }
    public class DetObjReprMapItem { }
    public class DetObjReprMapsNew { }
    public class DetObjQualifierSetGroup { }
    public class DetObjQualifierSet { }
    public class DetBaseCategory { }
    public class DetViewDimStrategyItem { }
    public class DetViewDimStrategyNew { }
    public class DetViewSystemAndBox { }
    public class DetailFilenameSelector { }
    public class DetailMasterTable { }
    public class DetailProcessDefinition { }
    public class DetailProcessMain2CutScale { }
    public class DetailProcessStep { }
    public class DetViewArrangeStrategy { }
    public class DetViewDimPointSelection { }
    public class DetViewDimRequestLinearGroup { }
    public class DetViewDimRequestLinear { }
    public class DetViewLengthClip { }
    public class DetViewRequestCategory { }
    public class DetViewRequest { }
    public class DetailStyleMapNew { }
    public class DetailStyle { }
    public class DetAnnotationType { }
    public class DetArrangerControl { }
    public class DetArrangerStrategy { }
    public class DetObjAnnotationGroup { }
    public class DetObjAnnotationStrategy { }
    public class DetProcessesSuiteDefinition { }
    public class DetailProcessScale { }
    public class DetailProcessScaleItem { }
    public class DetailProcessCategory { }
    public class DetHatchSetting { }
    public class DetGridReferenceSetting { }
    public class DetProcessesSuiteItem { }
    public class DetailStyleMapItem { }
    public class ModelRolesRule { }
    public class UnwindingElongation { }
    public class MapInternToExtern { }
    public class ReportCategory { }
    public class ReportTemplate { }
    public class ReportType { }
    public class XmlData { }
    public class ModelExtract { }
    public class ModelExtractUpdateInfo { }
    public class ModelSelectionApplication { }
    public class ModelSelection { }
    public class Report { }
    public class AutoConnectionCategoriesItemsDesc { }
    public class AutoConnectionCategoriesItem { }
    public class AutoConnectionCategory { }
    public class AutoConnectionConfig { }
    public class AutoConnectionInputObjectCondItem { }
    public class AutoConnectionInputObjectCondSet { }
    public class AutoConnectionInputObject { }
    public class AutoConnectionInputSet { }
    public class AutoConnectionModelRolesItem { }
    public class AutoConnectionModelRole { }
    public class AutoConnectionObjectsOrderForJoint { }
    public class AutoConnectionParamSetItem { }
    public class AutoConnectionProfile { }
    public class AutoConnectionGeomCondition { }
    public class AutoConnectionRuleSettingsCategory { }
    public class AutoConnectionRuleSettingsConfiguration { }
    public class AutoConnectionRuleSettingsGeneral { }
    public class AutoConnectionRuleSettingsProfile { }
    public class ApprovalComment { }
    public class ApprovalStatu { }
    public class Coating { }
    public class Material { }
    public class ModelRole { }
    public class Note { }
    public class BoltsCoating { }
    public class Text { }
    public class ExplodeSetting { }
    public class ExplodeObjectsTo { }
    public class NumberingPrefixProfile { }
}

namespace ASDataObjects.AstorAddIn
{
    public class ExplodeProfile { }
    public class PreferredSizesProfile { }
}

namespace ASDataObjects.AstorRules
{
    public class AutoFilteringConfig { }
    public class RulesNew { }
    public class JointGroup { }
    public class Rules2nd { }
    public class RulesSubtype { }
    public class RuleNameMapping { }
    public class PagesGroupAssignment { }
    public class GroupsJointAssignment { }
    public class ConvertHRLToCOMJoint { }
}

namespace ASDataObjects.AstorDetails
{
    public class DetAcadSetting { }
    public class ClippingType { }
    public class DetailAreaType { }
    public class DetAnnotationTypeContent { }
    public class DetailDepthPosition { }
    public class DetailOrientation { }
    public class DetailProcessScaleOverride { }
    public class DetailProcessSelection { }
    public class DetailProcessSort { }
    public class DetProcStepPrecondition { }
    public class DetailReferenceAxi { }
    public class DetailStyleOverride { }
    public class DetailVisibilityStatu { }
    public class DetExternalObject { }
    public class DetExternalObjectPropertyMap { }
    public class DetGeometricRestriction { }
    public class DetLeaderStyle { }
    public class DetModelType { }
    public class DetObjQualifierFilter { }
    public class DetObjQualifier { }
    public class DetObjSelectionStrategy { }
    public class DetOrdinateDimType { }
    public class DetOrdinatePosition { }
    public class DetOrdinateReference { }
    public class DetRequestLinearDirection { }
    public class DetRequestType { }
    public class DetRole { }
    public class DetRunningDimensionTextAlignment { }
    public class DetViewArrangeDirection { }
    public class DetViewCompassLocation { }
    public class DetViewDimGeomRestrictionBitmap { }
    public class DetViewDimPointtype { }
    public class DetViewDimSum { }
    public class DetViewSelectMode { }
    public class DetViewSystemSource { }
    public class DetVwDimGeomRestriction { }
    public class DetVwDimParentRelaPosRestriction { }
    public class GridReferenceTokenFormat { }
    public class DetCoordSystemSelector { }
}

namespace ASDataObjects.AstorGratings
{
    public class GratingMaterialOption { }
    public class GratingConnectorType { }
    public class GratingConnector { }
    public class BarGratingSery { }
    public class BarGrating { }
    public class BearingBarSpacing { }
    public class BearingBarThickness { }
    public class BearingBarWidth { }
    public class CrossBarSpacing { }
    public class CrossBar { }
    public class GratingStandardMaster { }
    public class GratingVariableMaster { }
}
