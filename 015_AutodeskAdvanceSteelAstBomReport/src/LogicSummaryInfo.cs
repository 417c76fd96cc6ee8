/*
 * Holds the quantity, weight and paint totals for a summary header and keeps adding to them.
 * AddValuesFrom merges a whole other instance, while the two AddChildValue overloads add a single
 * value picked by an attribute key string. Starting from zero, calling
 * AddChildValue("ITotalWeight", 12.5) twice leaves TotalWeight at 25.
 */
namespace Autodesk.AdvanceSteel.AstBomReport
{
    /// <summary>
    /// Used for header informations
    /// </summary>
    public class LogicSummaryInfo
    {
        // already processed by extractor
        public long Quantity;
        /// <summary>
        /// These are public fields, so callers can also set them directly; the Add methods only add
        /// to whatever is already stored.
        /// </summary>
        public double Weight;
        public double TotalWeight;
        public double TotalExactWeight;
        public double TotalPaint;
        public double UnitWeight;
        public double UnitExactWeight;
        public double UnitPaint;
        public double GlobalWeight;
        public double GlobalExactWeight;
        public double GlobalPaint;
        /// <summary>
        /// GlobalQuantity is a double, unlike Quantity, so it goes through the double overload of
        /// AddChildValue and not the long one.
        /// </summary>
        public double GlobalQuantity;

        // methods
        public void AddValuesFrom(LogicSummaryInfo lsInfo)
        {
            // Each field of lsInfo is added to this instance. lsInfo must not be null, and passing
            // this same instance doubles every value.
            Quantity        += lsInfo.Quantity;
            Weight          += lsInfo.Weight;
            TotalWeight     += lsInfo.TotalWeight;
            TotalExactWeight+= lsInfo.TotalExactWeight;
            TotalPaint      += lsInfo.TotalPaint;
            UnitWeight      += lsInfo.UnitWeight;
            UnitExactWeight += lsInfo.UnitExactWeight;
            UnitPaint       += lsInfo.UnitPaint;
            GlobalWeight    += lsInfo.GlobalWeight;
            GlobalExactWeight += lsInfo.GlobalExactWeight;
            GlobalPaint     += lsInfo.GlobalPaint;
            GlobalQuantity  += lsInfo.GlobalQuantity;
        }
        public void AddChildValue(string strAtKey, double dfValue)
        {
            // Keys are matched exactly and case-sensitively, and a key not listed changes nothing.
            switch (strAtKey)
            {
                case "IWeight"          : Weight += dfValue; break;
                case "ITotalWeight"     : TotalWeight += dfValue; break;
                case "ITotalExactWeight": TotalExactWeight += dfValue; break;
                case "ITotalPaint"      : TotalPaint += dfValue; break;
                case "IUnitWeight"      : UnitWeight += dfValue; break;
                case "IUnitExactWeight" : UnitExactWeight += dfValue; break;
                // Both "IPaint" and "IUnitPaint" add into UnitPaint, so a child that reports both
                // is counted twice there.
                case "IPaint"           : UnitPaint += dfValue; break;
                case "IUnitPaint"       : UnitPaint += dfValue; break;
                case "IGlobalWeight"    : GlobalWeight += dfValue; break;
                case "IGlobalExactWeight": GlobalExactWeight += dfValue; break;
                case "IGlobalPaint"     : GlobalPaint += dfValue; break;
                case "IGlobalQuantity"  : GlobalQuantity += dfValue; break;
            }
        }
        /// <summary>
        /// Only "IQuantity" is counted here, and a long sent under any other key is dropped.
        /// "IQuantity" sent as a double is dropped by the other overload.
        /// </summary>
        public void AddChildValue(string strAtKey, long nValue)
        {
            if (strAtKey == "IQuantity")
                Quantity += nValue;
        }
    }
}
