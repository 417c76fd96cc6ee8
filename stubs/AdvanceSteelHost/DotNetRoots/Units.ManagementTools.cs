// Stand-in for the host's units API (Autodesk.AdvanceSteel.DotNetRoots.Units), the members the Management Tools
// call: a unit set up from the keys of its units file (basis unit, precision, representation) and shown as text.
namespace Autodesk.AdvanceSteel.DotNetRoots.Units
{
    public partial class Unit
    {
        /// <summary>The basis unit key of a unit (the files store it as a number).</summary>
        public enum eBasisUnit
        {
        }

        /// <summary>The representation (format) key of a unit (the files store it as a number).</summary>
        public enum eSystemRepresentation
        {
        }

        /// <summary>The value in display units with the unit's decimals, no symbol.</summary>
        public string GetDisplayString(double value)
        {
            return GetDisplayString(value, false, false);
        }
    }

    public partial class UnitsSet
    {
        /// <summary>
        /// Sets the unit of a type from its keys: the representation key chooses the displayed unit and its
        /// factor, the precision key the decimals (factor and symbol follow from the keys here).
        /// </summary>
        public void SetUnit(Unit.eUnitType type, Unit.eBasisUnit basisUnit, int precision, Unit.eSystemRepresentation representation, double factor, string symbol)
        {
            Get(type).setKeys((int)representation, (int)basisUnit, precision);
        }
    }
}
