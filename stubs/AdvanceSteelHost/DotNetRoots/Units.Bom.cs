// Stand-in for the host's units API (Autodesk.AdvanceSteel.DotNetRoots.Units): a unit is kept as the
// host's three keys (unit type, representation, precision). Values are stored in internal units
// (mm, kg, mm2, degrees); Factor is internal units per displayed unit and the precision key's last
// digit is the number of decimals.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;

namespace Autodesk.AdvanceSteel.DotNetRoots.Units
{
    public partial class Unit
    {
        int m_type = 3, m_repre = 3, m_prec = 3;

        static readonly Dictionary<int, (double Factor, string Symbol)> s_units = new Dictionary<int, (double, string)>
        {
            { 1, (25.4, "in") }, { 2, (304.8, "ft") }, { 3, (1, "mm") }, { 4, (10, "cm") }, { 5, (1000, "m") },
            { 1002, (1, "kg") }, { 1003, (1000, "t") }, { 1005, (0.45359237, "lb") },
            { 2006, (1, "deg") },
            { 3003, (100, "cm2") }, { 3005, (1e6, "m2") },
            { 4001, (0.001, "kg/m") }, { 4100, (1, "m2/m") },
            { 7001, (1e-9, "kg/m3") },
        };

        public Unit() { }

        public void setKeys(int type, int repre, int prec) { m_type = type; m_repre = repre; m_prec = prec; }

        public void getKeys(out int type, out int repre, out int prec) { type = m_type; repre = m_repre; prec = m_prec; }

        public double Factor => s_units.TryGetValue(m_type, out var u) ? u.Factor : 1.0;

        public string Symbol => s_units.TryGetValue(m_type, out var u) ? u.Symbol : "";

        public int Decimals => Math.Abs(m_prec) % 10;

        /// <summary>The value in display units with the unit's decimals; trimZeros drops trailing zeros.</summary>
        public string GetDisplayString(double value, bool trimZeros, bool withSymbol)
        {
            string s = (value / Factor).ToString("F" + Decimals, CultureInfo.InvariantCulture);
            if (trimZeros && s.Contains("."))
                s = s.TrimEnd('0').TrimEnd('.');
            return withSymbol && Symbol.Length > 0 ? s + " " + Symbol : s;
        }
    }

    public partial class UnitsSet
    {
        readonly Dictionary<Unit.eUnitType, Unit> m_units = new Dictionary<Unit.eUnitType, Unit>();

        Unit Get(Unit.eUnitType t) => m_units.TryGetValue(t, out Unit u) ? u : (m_units[t] = new Unit());

        public bool UseRegionalSettings { get; set; }
        public bool DoNumberFormatWorkaround { get; set; }

        public void SetUnit(Unit.eUnitType type, int unitType, int repre, int prec) => Get(type).setKeys(unitType, repre, prec);

        public Unit UnitOfDistance { get => Get(Unit.eUnitType.kDistance); set => m_units[Unit.eUnitType.kDistance] = value; }
        public Unit UnitOfDistanceM { get => Get(Unit.eUnitType.Unit_TypeLengthM); set => m_units[Unit.eUnitType.Unit_TypeLengthM] = value; }
        public Unit UnitOfWeight { get => Get(Unit.eUnitType.kWeight); set => m_units[Unit.eUnitType.kWeight] = value; }
        public Unit UnitOfWeightPerDistance { get => Get(Unit.eUnitType.kWeightPerLen); set => m_units[Unit.eUnitType.kWeightPerLen] = value; }
        public Unit UnitOfAreaPerDistance { get => Get(Unit.eUnitType.Unit_TypeAreaPerDistance); set => m_units[Unit.eUnitType.Unit_TypeAreaPerDistance] = value; }
        public Unit UnitOfAngle { get => Get(Unit.eUnitType.kAngle); set => m_units[Unit.eUnitType.kAngle] = value; }
        public Unit UnitOfArea { get => Get(Unit.eUnitType.kArea); set => m_units[Unit.eUnitType.kArea] = value; }
        public Unit UnitOfDensity { get => Get(Unit.eUnitType.kDensity); set => m_units[Unit.eUnitType.kDensity] = value; }
    }

    /// <summary>Stand-in for the host's units dialog: shows the units of a UnitsSet.</summary>
    public partial class UnitsDialog : Form
    {
        public UnitsDialog(UnitsSet units)
        {
            Units = units;
            Text = "Units";
        }

        public UnitsSet Units { get; }
    }
}
