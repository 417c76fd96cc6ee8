/*
 * Helpers built on the current document's length unit. They report whether it is imperial by
 * comparing its symbol against three fixed symbols, and format numbers as display strings in that
 * unit. The unit is fetched again on every call, so it always reflects the active document.
 */
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'RevisionListExport' is unsupported on: 'ios', 'maccatalyst', 'tvos'
using Autodesk.AdvanceSteel.DotNetRoots.Units;
using Autodesk.AdvanceSteel.DocumentManagement;

namespace AsToFabtrol
{
    internal class UnitsConvertor
    {
        public Unit GetModelUnits()
        {
            return DocumentManager.GetCurrentDocument().CurrentDatabase.Units.GetUnit(Unit.eUnitType.kLength);
        }

        public bool IsImperial(Unit unitLen)
        {
            bool bIsImperial = false;

            // Exact, case-sensitive symbol matches; any other symbol counts as not imperial.
            if (unitLen.Symbol == "in." | unitLen.Symbol == "ft" | unitLen.Symbol == "ml")
            {
                bIsImperial = true;
            }

            return bIsImperial;
        }

        public string UnitConv(double val)
        {
            return GetModelUnits().GetDisplayString(val, true, true, false, false, '-');
        }

        public string UnitConvNoSeparator(double val, bool bConvertFeetToInch = false)
        {
            // bConvertFeetToInch is passed straight through to the unit's formatter.
            return GetModelUnits().GetDisplayString(val, false, false, bConvertFeetToInch);
        }
    }
}
