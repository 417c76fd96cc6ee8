// Stand-in for the CAD host's units API (Autodesk.AdvanceSteel.DotNetRoots.Units).
// The parts name the unit types under the host's older and newer names; both name one value.
namespace Autodesk.AdvanceSteel.DotNetRoots.Units
{
    public partial class Unit
    {
        public enum eUnitType
        {
            kNone = 0,
            kNoType = kNone,
            Unit_TypeUnknown = kNone,
            kDistance = 1,
            kLength = kDistance,
            kUTDistance = kDistance,
            kUTLength = kDistance,
            kUnitTypeLength = kDistance,
            Unit_TypeLength = kDistance,
            kAngle = 2,
            kUTAngle = kAngle,
            Unit_TypeAngle = kAngle,
            kArea = 3,
            Unit_TypeArea = kArea,
            kVolume = 4,
            kWeight = 5,
            Unit_TypeWeight = kWeight,
            kMass = 6,
            kForce = 7,
            kStress = 8,
            kDensity = 9,
            Unit_TypeDensity = kDensity,
            kSpecific_Weight = 10,
            kLinearNoTol = 11,
            kWeightPerLen = 12,
            Unit_TypeWeightPerDistance = kWeightPerLen,
            Unit_TypeAreaPerDistance = 13,
            Unit_TypeLengthM = 14,
            Unit_TypeTemperature = 15,
            Unit_TypeMessage = 16,
        }
    }

    public partial class UnitsSet
    {
    }
}
