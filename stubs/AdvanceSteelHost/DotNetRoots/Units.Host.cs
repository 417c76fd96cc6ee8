// Stand-in for the host's units API (Autodesk.AdvanceSteel.DotNetRoots.Units), the members the add-ins
// (008, 016) and the rule pages call: a unit of a document's units set, shown and read back as text.
using System.Globalization;

namespace Autodesk.AdvanceSteel.DotNetRoots.Units
{
    public partial class Unit
    {
        /// <summary>
        /// The first two flags are those of the 3-argument form (trim zeros, add the symbol); the third
        /// shows a length in feet in inches. The rest set imperial fraction formats, unused by metric units.
        /// </summary>
        public string GetDisplayString(double value, bool trimZeros, bool withSymbol, bool convertFeetToInch,
            bool fractions = false, char feetInchSeparator = ' ', bool b6 = false, bool b7 = false)
        {
            if (convertFeetToInch && Symbol == "ft")
            {
                string s = (value / 25.4).ToString("F" + Decimals, CultureInfo.InvariantCulture);
                return withSymbol ? s + " in" : s;
            }
            return GetDisplayString(value, trimZeros, withSymbol);
        }

        /// <summary>True when the text is a number, optionally followed by this unit's symbol.</summary>
        public bool IsValid(string text)
        {
            double value;
            return TryParse(text, out value);
        }

        /// <summary>The text's number in display units, converted to internal units.</summary>
        public double GetDoubleValue(string text)
        {
            double value;
            TryParse(text, out value);
            return value * Factor;
        }

        bool TryParse(string text, out double value)
        {
            string s = (text ?? "").Trim();
            if (Symbol.Length > 0 && s.EndsWith(Symbol))
                s = s.Substring(0, s.Length - Symbol.Length).TrimEnd();
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }
    }

    public partial class UnitsSet
    {
        public Unit GetUnit(Unit.eUnitType type) => Get(type);
    }
}
