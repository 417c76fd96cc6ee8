/*
 * Holds the unit settings for a bill-of-materials report and moves them between a report XML node
 * and a UnitsSet. ReadUnits must run before any unit property is used, because every property
 * reads or writes through astUnitsManager, which stays null until then. ReadUnits presets fixed
 * unit codes and then lets setUnits override each one from the XML node's attributes. writeUnits
 * writes the current units back into that XML. The static helpers find the unit kind of a formula:
 * they split it into tokens and look each token up in the obsolete lists or the token table from
 * BomDbAccess, so getUnitOfType can pick the matching unit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;

using DataTable = System.Data.DataTable;

using Autodesk.AdvanceSteel.DotNetRoots.Units;

namespace Autodesk.AdvanceSteel.AstBomReport
{
	class BomFormula
	{
		public string DataField;
		public string Expression;
	}
	/// <summary>
	/// Each unit property passes straight through to astUnitsManager, so setting one changes the
	/// shared UnitsSet and not a copy.
	/// </summary>
	public class BomUnits
	{
        public Unit astUnitOfDistance
        {
            get { return astUnitsManager.UnitOfDistance; }
            set { astUnitsManager.UnitOfDistance = value; }
        }

        public Unit astUnitOfDistanceM
        {
            get { return astUnitsManager.UnitOfDistanceM; }
            set { astUnitsManager.UnitOfDistanceM = value; }
        }
        
        public Unit astUnitOfWeight
        {
            get { return astUnitsManager.UnitOfWeight; }
            set { astUnitsManager.UnitOfWeight = value; }
        }

        public Unit astUnitOfWeightPerDistance
        {
            get { return astUnitsManager.UnitOfWeightPerDistance; }
            set { astUnitsManager.UnitOfWeightPerDistance = value; }    
        }

        public Unit astUnitOfAreaPerDistance
        {
            get { return astUnitsManager.UnitOfAreaPerDistance; }
            set { astUnitsManager.UnitOfAreaPerDistance = value; }
        }

        public Unit astUnitOfAngle
        {
            get { return astUnitsManager.UnitOfAngle; }
            set { astUnitsManager.UnitOfAngle = value; }
        }

        public Unit astUnitOfArea
        {
            get { return astUnitsManager.UnitOfArea; }
            set { astUnitsManager.UnitOfArea = value; }
        }
        public Unit astUnitOfDensity
        {
            get { return astUnitsManager.UnitOfDensity; }
            set { astUnitsManager.UnitOfDensity = value; }
        }
        /// <summary>
        /// Created again on every ReadUnits call; stays null before the first call.
        /// </summary>
        public UnitsSet astUnitsManager = null;
        /// <summary>
        /// Fixed in the constructor from a database-access setting and exposed read-only through
        /// TrimLastZeros.
        /// </summary>
        private bool m_bSuppressLastZeros = false;

        private const string TypeAttributeName = "type";
        private const string RepreAttributeName = "repre";
        private const string PrecAttributeName = "prec";

        /// <summary>
        /// These paths start with "//", so under XPath rules they match the first element of that
        /// name anywhere in the owner document, not only below the node passed in.
        /// </summary>
        private const string UnitLengthXPath = "//UnitLength";
        private const string UnitWeightXPath = "//UnitWeight";
        private const string UnitWeightPerDistanceXPath = "//UnitWeightPerDistance";
        private const string UnitAreaPerDistanceXPath = "//UnitAreaPerDistance";
        private const string UnitAngleXPath = "//UnitAngle";
        private const string UnitAreaXPath = "//UnitArea";
        private const string UnitDensityPath = "//UnitDensity";
        
        /// <summary>
        /// Data field names that GetTokenUnit maps to a unit kind directly, before it looks in the
        /// token table.
        /// </summary>
        private static List<string> weightTokensObsolete= new List<string>(new string[]{
                    "ITotalExactWeight", "IUnitWeight", "IUnitExactWeight", "IMUnitWeight" });
	   
	   private static List<string> areaTokensObsolete = new List<string>(new string[]{
	                "IUnitPaint" });
	    
	    private static List<string> distanceTokensObsolete = new List<string>(new string[]{
	                "IThickness","ContourLength" });
	    	
		/// <summary>
		/// Any nonzero value of the shared setting turns trimming on; zero turns it off.
		/// </summary>
		public BomUnits()
		{
			this.m_bSuppressLastZeros = ((((BomDbAccess.C0_BOMSuppressLastZeros == 0) ? 0 : 1) != 0) ? true : false);
		}
		/// <summary>
		/// Reads the type, repre and prec attributes of one unit element and stores them in the
		/// units set for unitType. If the element is missing, all three defaults are used.
		/// </summary>
		static private void setUnits(XmlNode ReportTypeNode, ref UnitsSet astUnitsManager, Unit.eUnitType unitType,string unitXMLPath, int typeDefault, int repreDefault, int precDefault)
		{
			int nUnitType = 0;
			int nRepre = 0;
			int nPrec = 0;

			XmlNode unit = ReportTypeNode.SelectSingleNode(unitXMLPath);
			if (unit != null)
			{
				XmlAttribute typeAttr = BomUtils.FindAttributeByName(unit.Attributes, TypeAttributeName);
				// A missing, non-numeric or zero attribute falls back to its default, so a value
				// of 0 can never be set from XML.
				if ((typeAttr == null) || !int.TryParse(typeAttr.Value, out nUnitType) || (nUnitType == 0))
					nUnitType = typeDefault;
				XmlAttribute repreAttr = BomUtils.FindAttributeByName(unit.Attributes, RepreAttributeName);
				if ((repreAttr == null) || !int.TryParse(repreAttr.Value, out nRepre) || (nRepre == 0))
					nRepre = repreDefault;
				XmlAttribute precAttr = BomUtils.FindAttributeByName(unit.Attributes, PrecAttributeName);
				if ((precAttr == null) || !int.TryParse(precAttr.Value, out nPrec) || (nPrec == 0))
					nPrec = precDefault;
				// For these type codes repre is forced and prec is limited to a fixed range. For
				// example, a type of 1005 with prec 130 ends up with repre 1010 and prec 120.
				// In-range prec values such as 125 are kept.
				if ((nUnitType == 1005) || (nUnitType == 1006) || (nUnitType == 1007) || (nUnitType == 1009))
				{
					nRepre = 1010;
					if ((nPrec < 120) || (nPrec > 127))
						nPrec = 120;
				}
				else if ((nUnitType == 1002) || (nUnitType == 1003) || (nUnitType == 1009) || (nUnitType == 1011))
				{
					nRepre = 1009;
					if ((nPrec < 110) || (nPrec > 116))
						nPrec = 110;
				}
			}
			else
			{
				nUnitType = typeDefault;
				nRepre = repreDefault;
				nPrec = precDefault;
			}

			astUnitsManager.SetUnit(unitType, nUnitType, nRepre, nPrec);
		}
	
		/// <summary>
		/// A null node gives a fixed set of units with regional settings off. Otherwise defaults
		/// are stored first, so any kind that setUnits leaves alone still holds a value, and then
		/// each kind is read from the XML.
		/// </summary>
		public void ReadUnits(XmlNode ReportTypeNode)
		{
			astUnitsManager = new UnitsSet();

			//Default values when no XML file is provided
			if (ReportTypeNode == null)
			{
                astUnitsManager.UseRegionalSettings = false;    // do not change units if no XML template available
				astUnitsManager.SetUnit(Unit.eUnitType.Unit_TypeLength, 3, 3, 3);
                astUnitsManager.SetUnit(Unit.eUnitType.Unit_TypeWeight, 1002, 1009, 113);
				astUnitsManager.SetUnit(Unit.eUnitType.Unit_TypeWeightPerDistance, 0x00000FA1, 3, 2);
				astUnitsManager.SetUnit(Unit.eUnitType.Unit_TypeAreaPerDistance, 4100, 3, 2);
				astUnitsManager.SetUnit(Unit.eUnitType.Unit_TypeAngle, 0x000007D6, 0x000007D6, 82);
				astUnitsManager.SetUnit(Unit.eUnitType.Unit_TypeArea, 3005, 3003, 204);
				astUnitsManager.SetUnit(Unit.eUnitType.Unit_TypeLengthM, 0x00000005, 0x00000003, 3);
				astUnitsManager.SetUnit(Unit.eUnitType.Unit_TypeMessage, 0x00000005, 0x00000003, 3);
				astUnitsManager.SetUnit(Unit.eUnitType.Unit_TypeDensity, 0x00001B59, 0x00001B59, 552);
                return;
			}
			// These presets are overwritten right away by the setUnits calls below; they use the
			// same codes as the defaults passed there, except the message unit.
			astUnitsManager.UseRegionalSettings = true;
			astUnitsManager.SetUnit(Unit.eUnitType.Unit_TypeLength, 3, 3, 3);
			astUnitsManager.SetUnit(Unit.eUnitType.Unit_TypeMessage, 3, 3, 3);
			astUnitsManager.SetUnit(Unit.eUnitType.Unit_TypeWeight, 1002, 1009, 111);
			astUnitsManager.SetUnit(Unit.eUnitType.Unit_TypeWeightPerDistance, 0x00000FA1, 3, 2);
			astUnitsManager.SetUnit(Unit.eUnitType.Unit_TypeAreaPerDistance, 4100, 3, 2);
			astUnitsManager.SetUnit(Unit.eUnitType.Unit_TypeAngle, 0x000007D6, 0x000007D6, 82);
			astUnitsManager.SetUnit(Unit.eUnitType.Unit_TypeArea, 3005, 3003, 204);
			astUnitsManager.SetUnit(Unit.eUnitType.Unit_TypeDensity, 0x00001B59, 0x00001B59, 552);
			setUnits(ReportTypeNode, ref astUnitsManager, Unit.eUnitType.Unit_TypeLength, UnitLengthXPath, 0x00000003, 0x00000003, 3);
			setUnits(ReportTypeNode, ref astUnitsManager, Unit.eUnitType.Unit_TypeWeight, UnitWeightXPath, 0x000003EA, 0x000003F1, 111);
			setUnits(ReportTypeNode, ref astUnitsManager, Unit.eUnitType.Unit_TypeWeightPerDistance, UnitWeightPerDistanceXPath, 0x00000FA1, 0x00000003, 0x00000002);
			setUnits(ReportTypeNode, ref astUnitsManager, Unit.eUnitType.Unit_TypeAreaPerDistance, UnitAreaPerDistanceXPath, 4100, 0x00000003, 0x00000002);
			setUnits(ReportTypeNode, ref astUnitsManager, Unit.eUnitType.Unit_TypeAngle, UnitAngleXPath, 0x000007D6, 0x000007D6, 82);
			setUnits(ReportTypeNode, ref astUnitsManager, Unit.eUnitType.Unit_TypeArea, UnitAreaXPath, 3005, 3003, 204);
			// The metre-length and message units are both read from the UnitLength element, so
			// they follow whatever that element holds.
			setUnits(ReportTypeNode, ref astUnitsManager, Unit.eUnitType.Unit_TypeLengthM, UnitLengthXPath, 3, 3, 3);
			setUnits(ReportTypeNode, ref astUnitsManager, Unit.eUnitType.Unit_TypeMessage, UnitLengthXPath, 0x00000003, 0x00000003, 3);
			setUnits(ReportTypeNode, ref astUnitsManager, Unit.eUnitType.Unit_TypeDensity, UnitDensityPath, 0x00001B59, 0x00001B59, 552);
			
            astUnitsManager.DoNumberFormatWorkaround = true;
		}

		/// <summary>
		/// Creates a unit element with type, prec and repre attributes taken from the given unit
		/// and appends it to the parent. The caller still runs putUnit on it afterwards, which
		/// writes the same values again.
		/// </summary>
		private XmlNode AddUnitNode(XmlNode theParentNode, string nodeName, string nodeType, string nodeURI , Unit unitType)
		{
			int nUnitType = 0;
			int nPrec = 0;
			int nRepre = 0;

			unitType.getKeys(out nUnitType, out nRepre, out nPrec);
			
			XmlAttribute  typeAttr = theParentNode.OwnerDocument.CreateAttribute(TypeAttributeName);
			typeAttr.Value = nUnitType.ToString();
			
			XmlAttribute  repreAttr = theParentNode.OwnerDocument.CreateAttribute(RepreAttributeName);
			repreAttr.Value = nRepre.ToString();
			
			XmlAttribute  precAttr = theParentNode.OwnerDocument.CreateAttribute(PrecAttributeName);
			precAttr.Value = nPrec.ToString();
			
			// CreateNode with node type "element" and an empty namespace URI gives an element that
			// has no namespace.
			XmlNode  lengthUnitNode = theParentNode.OwnerDocument.CreateNode(nodeType, nodeName, nodeURI);
			lengthUnitNode.Attributes.Append(typeAttr);
			lengthUnitNode.Attributes.Append(precAttr);
			lengthUnitNode.Attributes.Append(repreAttr);
			
			theParentNode.AppendChild(lengthUnitNode);
			
			return lengthUnitNode;
		}
		/// <summary>
		/// For each of the seven unit kinds it reuses the first matching element or creates one,
		/// then overwrites its attributes. The metre-length and message units are not written,
		/// since ReadUnits takes both from UnitLength.
		/// </summary>
		public void writeUnits(XmlNode ReportTypeNode)
		{
			XmlNode unit = ReportTypeNode.SelectSingleNode(UnitLengthXPath);
			if (unit == null)
				unit = AddUnitNode(ReportTypeNode, "UnitLength", "element", "", astUnitOfDistance);
			if (unit != null)
			{
				putUnit(unit, astUnitOfDistance);
			}
			unit = ReportTypeNode.SelectSingleNode(UnitWeightXPath);
			if (unit == null)
				unit = AddUnitNode(ReportTypeNode, "UnitWeight", "element", "", astUnitOfWeight);
			if (unit != null)
			{
				putUnit(unit, astUnitOfWeight);
			}
			unit = ReportTypeNode.SelectSingleNode(UnitWeightPerDistanceXPath);
			if (unit == null)
				unit = AddUnitNode(ReportTypeNode, "UnitWeightPerDistance", "element", "", astUnitOfWeightPerDistance);
			if (unit != null)
			{
				putUnit(unit, astUnitOfWeightPerDistance);
			}
			unit = ReportTypeNode.SelectSingleNode(UnitAreaPerDistanceXPath);
			if (unit == null)
				unit = AddUnitNode(ReportTypeNode, "UnitAreaPerDistance", "element", "", astUnitOfAreaPerDistance);
			if (unit != null)
			{
				putUnit(unit, astUnitOfAreaPerDistance);
			}
			unit = ReportTypeNode.SelectSingleNode(UnitAngleXPath);
			if (unit == null)
				unit = AddUnitNode(ReportTypeNode, "UnitAngle", "element", "", astUnitOfAngle);
			if (unit != null)
			{
				putUnit(unit, astUnitOfAngle);
			}
			unit = ReportTypeNode.SelectSingleNode(UnitAreaXPath);
			if (unit == null)
				unit = AddUnitNode(ReportTypeNode, "UnitArea", "element", "", astUnitOfArea);
			if (unit != null)
			{
				putUnit(unit, astUnitOfArea);
			}
			unit = ReportTypeNode.SelectSingleNode(UnitDensityPath);
			if (unit == null)
				unit = AddUnitNode(ReportTypeNode, "UnitDensity", "element", "", astUnitOfDensity);
			if (unit != null)
			{
				putUnit(unit, astUnitOfDensity);
			}
		}
		/// <summary>
		/// Only updates attributes that already exist; an element that lacks type, repre or prec
		/// does not get that attribute added.
		/// </summary>
		static private void putUnit(XmlNode unitNode, Unit astUnit)
		{
			int nUnitType = 0;
			int nPrec = 0;
			int nRepre = 0;
			astUnit.getKeys(out nUnitType, out nRepre, out nPrec);

			XmlAttribute attr = BomUtils.FindAttributeByName(unitNode.Attributes, TypeAttributeName);
			if (attr != null)
				attr.InnerText = nUnitType.ToString();

			attr = BomUtils.FindAttributeByName(unitNode.Attributes, RepreAttributeName);
			if (attr != null)
				attr.InnerText = nRepre.ToString();

			attr = BomUtils.FindAttributeByName(unitNode.Attributes, PrecAttributeName);
			if (attr != null)
				attr.InnerText = nPrec.ToString();
		}
		
		/// <summary>
		/// Read-only; its value comes from the setting read in the constructor.
		/// </summary>
		public bool TrimLastZeros
		{
			get
			{
				return this.m_bSuppressLastZeros;
			}
		}

		/// <summary>
		/// Returns the unit kind of the first token in the formula that has a known kind. For
		/// example, "IUnitWeight*2" splits into "IUnitWeight" and "2"; the first is in the weight
		/// list, so the result is weight. A formula with no such token returns unknown.
		/// </summary>
		static public Unit.eUnitType evaluateExpressionUnit(string strFormula)
		{
			Unit.eUnitType enumType = Unit.eUnitType.Unit_TypeUnknown;
			char[] delimiterChars = { ')', '+', '-', '/', '*', '(' };

			// Splitting on operators and parentheses and dropping empty entries leaves only
			// operand names and literal numbers.
			string[] tokens = strFormula.Split(delimiterChars, System.StringSplitOptions.RemoveEmptyEntries);
			int validTokens = 0;

			for (int tokenIndex = 0;
				(tokenIndex < tokens.Length); tokenIndex++)
			{
				string token = tokens[tokenIndex].Trim();
				// Tokens shorter than two characters, such as single-digit numbers, are skipped
				// without a lookup. Longer numeric literals such as "10" still go through the
				// table lookup.
				if (token.Length >= 2)
				{
					Unit.eUnitType enumTokenType = GetTokenUnit(token);
					if (enumTokenType != Unit.eUnitType.Unit_TypeUnknown)
						validTokens++;

					// The loop stops at the first recognised token, so later operands with other
					// units are never checked.
					if (validTokens == 1)
					{
						enumType = enumTokenType;
						break;
					}
				}
			}

			return enumType;
		}

		/// <summary>
		/// First checks the three obsolete-name lists. It then searches the token table for an
		/// exact DataField match, and if that finds nothing, for a DataField equal to the name
		/// prefixed with "../". The first row with a recognised UnitValueTypeID sets the result.
		/// </summary>
		static public Unit.eUnitType GetTokenUnit(string tokenDataField)
		{
			Unit.eUnitType enumTokenType = Unit.eUnitType.Unit_TypeUnknown;

            if (weightTokensObsolete.Contains(tokenDataField))
			{
				return Unit.eUnitType.Unit_TypeWeight;
			}
			if (areaTokensObsolete.Contains(tokenDataField))
			{
				return Unit.eUnitType.Unit_TypeArea;
			}
            if(distanceTokensObsolete.Contains(tokenDataField))
            {
				return Unit.eUnitType.Unit_TypeLength;
            }
			DataTable allTokens = BomDbAccess.GetAllTokens();
			// Doubling single quotes keeps a name that contains a quote from ending the string
			// literal in the DataTable.Select filter.
			string escapedDataField = tokenDataField.Replace("'", "''");
			string selectCondition = "DataField ='" + escapedDataField +"'";
            
            DataRow[] rows = allTokens.Select(selectCondition);
			if (rows.Length == 0)
			{
				selectCondition = "DataField LIKE '../" + escapedDataField + "'";
				rows = allTokens.Select(selectCondition);
			}
			foreach (DataRow row in rows)
			{
				// Rows with a null ID are skipped. IDs outside 1 to 8 leave the result unknown, so
				// the search goes on to the next row.
				if (!(row["UnitValueTypeID"] is DBNull))
				{
					switch ((int)row["UnitValueTypeID"])
					{
						case 1:
							enumTokenType = Unit.eUnitType.Unit_TypeLength;
							break;
						case 2:
							enumTokenType = Unit.eUnitType.Unit_TypeAngle;
							break;
						case 3:
							enumTokenType = Unit.eUnitType.Unit_TypeWeight;
							break;
						case 4:
							enumTokenType = Unit.eUnitType.Unit_TypeArea;
							break;
						case 5:
							enumTokenType = Unit.eUnitType.Unit_TypeTemperature;
							break;
                        case 6:
							enumTokenType = Unit.eUnitType.Unit_TypeDensity;
							break;
                        case 7:
							enumTokenType = Unit.eUnitType.Unit_TypeWeightPerDistance;
							break;
                        case 8:
							enumTokenType = Unit.eUnitType.Unit_TypeAreaPerDistance;
							break;
					}
					if (enumTokenType != Unit.eUnitType.Unit_TypeUnknown)
						break;
				}
			}
			return enumTokenType;
		}

		/// <summary>
		/// Maps a unit kind to the matching unit of astUnitsManager. Kinds with no case, such as
		/// temperature, unknown or the metre-length kind, get a new default Unit instead. Because
		/// GetTokenUnit can return temperature, such formulas end up with that default.
		/// </summary>
		public Unit getUnitOfType(Unit.eUnitType nformatType)
		{
			Unit astUnit = new Unit();
			switch (nformatType)
			{
				case Unit.eUnitType.Unit_TypeAngle:
					astUnit = this.astUnitOfAngle;
					break;
				case Unit.eUnitType.Unit_TypeLength:
					astUnit = this.astUnitOfDistance;
					break;
				case Unit.eUnitType.Unit_TypeArea:
					astUnit = this.astUnitOfArea;
					break;
				case Unit.eUnitType.Unit_TypeWeight:
					astUnit = this.astUnitOfWeight;
					break;
                case Unit.eUnitType.Unit_TypeDensity:
                    astUnit = this.astUnitOfDensity;
                    break;
                case Unit.eUnitType.Unit_TypeWeightPerDistance:
                    astUnit = this.astUnitOfWeightPerDistance;
                    break;
                case Unit.eUnitType.Unit_TypeAreaPerDistance:
                    astUnit = this.astUnitOfAreaPerDistance;
                    break;
			}

			return astUnit;
		}
	}// class BomUnits
}// namespace Autodesk.AdvanceSteel.AstBomReport
