/*
 * A single process-wide instance keeps Advance Steel unit settings as named string entries and
 * applies them to a UnitsSet. The first call to ReInitializeUnits fills the entries from a user
 * XML file, which is created from a factory file or from built-in defaults if it is missing. It
 * then converts each unit type's format, precision, basis unit and factor to numbers, using fixed
 * fallbacks for entries that are absent, and passes them to SetUnit. Callers edit entries with
 * SetUnitValue and save them with SerializeUnitsData. The UnitsSet changes only when
 * ReInitializeUnits runs again. UnitElement and MTUnitsData define the XML layout that is read and
 * written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Text.RegularExpressions; // .Net regex support
using Autodesk.AdvanceSteel.DotNetRoots.Units; // For unit conversion

namespace ManagementTools
{
    /// <summary>
    /// Advance Steel unit handling
    /// </summary>
    public class MTUnits
    {
        #region attributes
        /// <summary>
        /// Created once during type initialization, so the constructor, and with it the first load
        /// of unit settings, runs before the first access to Instance.
        /// </summary>
        private static readonly MTUnits _instance = new MTUnits();
        /// <summary>
        /// The set handed out by Units; SetUnit changes it in place, so callers holding the
        /// reference see each reinitialization.
        /// </summary>
        private UnitsSet _units;
        /// <summary>
        /// The name/value store that GetUnitValue and SetUnitValue read and write, and that is
        /// serialized to XML.
        /// </summary>
        private MTUnitsData _MTUnitsData;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        private MTUnits()
        {
            _units = new UnitsSet();
            _MTUnitsData = new MTUnitsData();
            // The two objects above must exist first, because ReInitializeUnits reads the store
            // and writes into the set.
            ReInitializeUnits();
        }

        /// <summary>
        /// Re-initializes metric units
        /// </summary>
        public void ReInitializeUnits()
        {
            try
            {
                string val = "";
                // The length format entry serves as a marker that the store has been filled. Only
                // when it is missing or empty are files read; later calls re-apply the in-memory
                // entries without reloading anything.
                val = GetUnitValue(Utilities.LengthFormat); // assume all value are then set
                if (string.IsNullOrEmpty(val))
                {
                    // Read units from MTUnits.xml or create the default definition of factory units
                    string mtDataPath = Utilities.GetMTDataPath();
                    string unitsFile = mtDataPath + "MTUnits.xml";
                    // The user file's base name comes from application settings, while the factory
                    // file always has the fixed name MTUnits.xml.
                    string userUnits = mtDataPath
                        + ManagementTools.Properties.Settings.Default._MTUnits_FileName + "_User.xml";
                    // If path exists then deserialize the XML file
                    if (File.Exists(userUnits))
                    {
                        // Deserialize swallows its own errors, so an unreadable user file leaves
                        // the store unchanged, empty on a first run, and every fallback below then
                        // applies.
                        _MTUnitsData.Deserialize(userUnits);
                    }
                    else
                    {
                        if (File.Exists(unitsFile))
                        {
                            // Copying is safe without overwrite because this branch runs only when
                            // the user file does not exist; the copy is then loaded just below.
                            File.Copy(unitsFile, userUnits);
                        }
                        else
                        {
                            // The defaults are written to the user file and then read back, so
                            // later runs take the user-file branch.
                            InitWithDefaultValues();
                            // An exception here, for example from a folder that cannot be written,
                            // jumps to the catch at the end, and no SetUnit call in this method is
                            // made.
                            _MTUnitsData.Serialize(userUnits);
                        }
                        _MTUnitsData.Deserialize(userUnits);
                    }
                }
                // reinitialize units
                // length
                int lengthFormatVal = 3;
                int lengthPrecVal = 3;
                int lengthBUVal = 5;
                double lengthFactorVal = 1.0;
                val = GetUnitValue(Utilities.LengthFormat);
                if (!string.IsNullOrEmpty(val))
                {
                    lengthFormatVal = Convert.ToInt32(val);
                }
                val = GetUnitValue(Utilities.LengthPrec);
                if (!string.IsNullOrEmpty(val))
                {
                    lengthPrecVal = Convert.ToInt32(val);
                }
                val = GetUnitValue(Utilities.LengthBU);
                if (!string.IsNullOrEmpty(val))
                {
                    lengthBUVal = Convert.ToInt32(val);
                }
                val = GetUnitValue(Utilities.LengthFactor);
                if (!string.IsNullOrEmpty(val))
                {
                    lengthFactorVal = Utilities.ConvertToDouble(val);
                }
                // The integers are cast directly to enum values; SetUnit takes the basis unit,
                // precision, representation, factor and an empty string, in that order.
                _units.SetUnit(Unit.eUnitType.kLength, (Unit.eBasisUnit)lengthBUVal, lengthPrecVal, (Unit.eSystemRepresentation)lengthFormatVal, lengthFactorVal, "");
                // weight
                int weightFormatVal = 111;
                int weightTypeVal = 1009;
                int weightBUVal = 1009;
                double weightFactorVal = 1000.0;
                val = GetUnitValue(Utilities.WeightPrec);
                if (!string.IsNullOrEmpty(val))
                {
                    weightFormatVal = Convert.ToInt32(val);
                }
                val = GetUnitValue(Utilities.WeightFormat);
                if (!string.IsNullOrEmpty(val))
                {
                    weightTypeVal = Convert.ToInt32(val);
                }
                val = GetUnitValue(Utilities.WeightBU);
                if (!string.IsNullOrEmpty(val))
                {
                    weightBUVal = Convert.ToInt32(val);
                }
                val = GetUnitValue(Utilities.WeightFactor);
                if (!string.IsNullOrEmpty(val))
                {
                    weightFactorVal = Utilities.ConvertToDouble(val);
                }
                _units.SetUnit(Unit.eUnitType.kWeight, (Unit.eBasisUnit)weightBUVal, weightFormatVal, (Unit.eSystemRepresentation)weightTypeVal, weightFactorVal, "");
                // angle
                int angleFormatVal = 2006;
                int anglePrecVal = 82;
                int angleBUVal = 2000;
                double angleFactorVal = 360.0;
                val = GetUnitValue(Utilities.AnglePrec);
                if (!string.IsNullOrEmpty(val))
                {
                    anglePrecVal = Convert.ToInt32(val);
                }
                val = GetUnitValue(Utilities.AngleFormat);
                if (!string.IsNullOrEmpty(val))
                {
                    angleFormatVal = Convert.ToInt32(val);
                }
                val = GetUnitValue(Utilities.AngleBU);
                // val2 keeps the previous basis unit so it can be restored below.
                int val2 = 0;
                if (!string.IsNullOrEmpty(val))
                {
                    val2 = angleBUVal;
                    angleBUVal = Convert.ToInt32(val);
                    // A stored basis unit equal to the angle format is not used, and the previous
                    // value is restored. For example, AngleBU "2006" with format 2006 gives 2000,
                    // while AngleBU "2001" gives 2001.
                    if (angleBUVal == angleFormatVal)
                    {
                        angleBUVal = val2;
                    }
                }
                val = GetUnitValue(Utilities.AngleFactor);
                if (!string.IsNullOrEmpty(val))
                {
                    angleFactorVal = Utilities.ConvertToDouble(val);
                }
                _units.SetUnit(Unit.eUnitType.kAngle, (Unit.eBasisUnit)angleBUVal, anglePrecVal, (Unit.eSystemRepresentation)angleFormatVal, angleFactorVal, "");
                // area
                int areaFormatVal = 3003;
                int areaPrecVal = 204;
                int areaBUVal = 3005;
                double areaFactorVal = 1.0;
                val = GetUnitValue(Utilities.AreaPrec);
                if (!string.IsNullOrEmpty(val))
                {
                    areaPrecVal = Convert.ToInt32(val);
                }
                val = GetUnitValue(Utilities.AreaFormat);
                if (!string.IsNullOrEmpty(val))
                {
                    areaFormatVal = Convert.ToInt32(val);
                }
                val = GetUnitValue(Utilities.AreaBU);
                if (!string.IsNullOrEmpty(val))
                {
                    areaBUVal = Convert.ToInt32(val);
                }
                val = GetUnitValue(Utilities.AreaFactor);
                if (!string.IsNullOrEmpty(val))
                {
                    areaFactorVal = Utilities.ConvertToDouble(val);
                }
                _units.SetUnit(Unit.eUnitType.kArea, (Unit.eBasisUnit)areaBUVal, areaPrecVal, (Unit.eSystemRepresentation)areaFormatVal, areaFactorVal, "");
                // volume
                int volumeFormatVal = 4003;
                int volumePrecVal = 301;
                int volumeBUVal = 5003;
                double volumeFactorVal = 1.0;
                val = GetUnitValue(Utilities.VolumePrec);
                if (!string.IsNullOrEmpty(val))
                {
                    volumePrecVal = Convert.ToInt32(val);
                }
                val = GetUnitValue(Utilities.VolumeFormat);
                if (!string.IsNullOrEmpty(val))
                {
                    volumeFormatVal = Convert.ToInt32(val);
                }
                val = GetUnitValue(Utilities.VolumeBU);
                if (!string.IsNullOrEmpty(val))
                {
                    volumeBUVal = Convert.ToInt32(val);
                }
                val = GetUnitValue(Utilities.VolumeFactor);
                if (!string.IsNullOrEmpty(val))
                {
                    volumeFactorVal = Utilities.ConvertToDouble(val);
                }
                _units.SetUnit(Unit.eUnitType.kVolume, (Unit.eBasisUnit)volumeBUVal, volumePrecVal, (Unit.eSystemRepresentation)volumeFormatVal, volumeFactorVal, "");
                // stress
                int stressFormatVal = 3300;
                int stressTypeVal = 3300;
                int stressPrecVal = 511;
                int stressBUVal = 3300;
                double stressFactorVal = 1.0;
                val = GetUnitValue(Utilities.StressType);
                if (!string.IsNullOrEmpty(val))
                {
                    stressTypeVal = Convert.ToInt32(val);
                }
                val = GetUnitValue(Utilities.StressPrec);
                if (!string.IsNullOrEmpty(val))
                {
                    stressPrecVal = Convert.ToInt32(val);
                }
                val = GetUnitValue(Utilities.StressFormat);
                if (!string.IsNullOrEmpty(val))
                {
                    stressFormatVal = Convert.ToInt32(val);
                }
                val = GetUnitValue(Utilities.StressBU);
                if (!string.IsNullOrEmpty(val))
                {
                    stressBUVal = Convert.ToInt32(val);
                }
                val = GetUnitValue(Utilities.StressFactor);
                if (!string.IsNullOrEmpty(val))
                {
                    stressFactorVal = Utilities.ConvertToDouble(val);
                }
                _units.SetUnit(Unit.eUnitType.kStress, (Unit.eBasisUnit)stressBUVal, stressPrecVal, (Unit.eSystemRepresentation)stressFormatVal, stressFactorVal, "");
                // density
                int densityFormatVal = 7001;
                int densityTypeVal = 7001;
                int densityPrecVal = 550;
                int densityBUVal = 7001;
                double densityFactorVal = 1.0;
                val = GetUnitValue(Utilities.DensityType);
                if (!string.IsNullOrEmpty(val))
                {
                    densityTypeVal = Convert.ToInt32(val);
                }
                val = GetUnitValue(Utilities.DensityPrec);
                if (!string.IsNullOrEmpty(val))
                {
                    densityPrecVal = Convert.ToInt32(val);
                }
                val = GetUnitValue(Utilities.DensityFormat);
                if (!string.IsNullOrEmpty(val))
                {
                    densityFormatVal = Convert.ToInt32(val);
                }
                val = GetUnitValue(Utilities.DensityBU);
                if (!string.IsNullOrEmpty(val))
                {
                    densityBUVal = Convert.ToInt32(val);
                }
                val = GetUnitValue(Utilities.DensityFactor);
                if (!string.IsNullOrEmpty(val))
                {
                    densityFactorVal = Utilities.ConvertToDouble(val);
                }
                _units.SetUnit(Unit.eUnitType.kDensity, (Unit.eBasisUnit)densityBUVal, densityPrecVal, (Unit.eSystemRepresentation)densityFormatVal, densityFactorVal, "");
            }
            catch (Exception ex)
            {
                // The failure is logged and not rethrown, so unit types after the failing step
                // keep whatever values the UnitsSet already had.
                Utilities.LogException(ex);
            }
        }

        /// <summary>
        /// Access to the singleton object
        /// </summary>
        public static MTUnits Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Selected metric units
        /// </summary>
        public UnitsSet Units
        {
            get
            {
                // The same object is returned every time, never a copy.
                return _units;
            }
        }

        /// <summary>
        /// Persisten XML storage for the metric units
        /// </summary>
        /// <param name="strFileName"></param>
        public void SerializeUnitsData(string strFileName)
        {
            // Writes the current entries, including edits made through SetUnitValue, even if they
            // have not yet been applied to the UnitsSet.
            _MTUnitsData.Serialize(strFileName);
        }

        /// <summary>
        /// Persisten XML storage for the metric units
        /// </summary>
        /// <param name="strFileName"></param>
        public void DeserializeUnitsData(string strFileName)
        {
            // Replaces the entries only if the file loads; the UnitsSet does not change until
            // ReInitializeUnits is called again.
            _MTUnitsData.Deserialize(strFileName);
        }

        /// <summary>
        /// Gets the unit from the collection
        /// </summary>
        /// <param name="strName"></param>
        /// <returns></returns>
        public string GetUnitValue(string strName)
        {
            string val = "";
            // Exact, case-sensitive match where the first entry wins; an unknown name returns "",
            // which callers treat as "use the fallback".
            UnitElement attVal = _MTUnitsData.UnitList.Find(x => x.Name == strName);
            if (attVal != null)
            {
                val = attVal.Value;
            }
            return val;
        }

        /// <summary>
        /// Updates the unit into the collection
        /// </summary>
        /// <param name="keyName"></param>
        /// <param name="keyValue"></param>
        public void SetUnitValue(string keyName, string keyValue)
        {
            // An empty name or value is ignored, so an entry cannot be set to empty through this
            // method.
            if (!string.IsNullOrEmpty(keyName) && !string.IsNullOrEmpty(keyValue))
            {
                // Only an existing entry is updated, and names not found are not added. CompareTo
                // uses the current culture's comparison, unlike the == in GetUnitValue.
                UnitElement attVal = _MTUnitsData.UnitList.Find(c => c.Name.CompareTo(keyName) == 0);
                if (attVal != null)
                {
                    attVal.Value = keyValue;
                }
            }
        }

        /// <summary>
        /// Defines the factory units from scratch
        /// </summary>
        public void InitWithDefaultValues()
        {
            // The list is cleared first, so the defaults replace the current entries instead of
            // being appended to them.
            _MTUnitsData.UnitList.Clear();
            // length
            _MTUnitsData.UnitList.Add(new UnitElement(Utilities.LengthUnit, 3.ToString()));
            _MTUnitsData.UnitList.Add(new UnitElement(Utilities.LengthFormat, 3.ToString()));
            _MTUnitsData.UnitList.Add(new UnitElement(Utilities.LengthPrec, 3.ToString()));
            _MTUnitsData.UnitList.Add(new UnitElement(Utilities.LengthBU, 5.ToString()));
            _MTUnitsData.UnitList.Add(new UnitElement(Utilities.LengthFactor, 1.0.ToString()));
            // angle
            _MTUnitsData.UnitList.Add(new UnitElement(Utilities.AngleFormat, 2006.ToString()));
            _MTUnitsData.UnitList.Add(new UnitElement(Utilities.AngleType, 2006.ToString()));
            _MTUnitsData.UnitList.Add(new UnitElement(Utilities.AnglePrec, 82.ToString()));
            _MTUnitsData.UnitList.Add(new UnitElement(Utilities.AngleBU, 2000.ToString()));
            _MTUnitsData.UnitList.Add(new UnitElement(Utilities.AngleFactor, 360.0.ToString()));
            // area
            _MTUnitsData.UnitList.Add(new UnitElement(Utilities.AreaUnit, 3005.ToString()));
            _MTUnitsData.UnitList.Add(new UnitElement(Utilities.AreaFormat, 3003.ToString()));
            _MTUnitsData.UnitList.Add(new UnitElement(Utilities.AreaPrec, 204.ToString()));
            _MTUnitsData.UnitList.Add(new UnitElement(Utilities.AreaBU, 3005.ToString()));
            _MTUnitsData.UnitList.Add(new UnitElement(Utilities.AreaFactor, 1.0.ToString()));
            // area based on length
            _MTUnitsData.UnitList.Add(new UnitElement(Utilities.AreaLengthUnit, 4100.ToString()));
            _MTUnitsData.UnitList.Add(new UnitElement(Utilities.AreaLengthPrec, 3.ToString()));
            _MTUnitsData.UnitList.Add(new UnitElement(Utilities.AreaLengthType, 2.ToString()));
            _MTUnitsData.UnitList.Add(new UnitElement(Utilities.AreaLengthBU, 4100.ToString()));
            _MTUnitsData.UnitList.Add(new UnitElement(Utilities.AreaLengthFactor, 1.0.ToString()));
            // weight
            _MTUnitsData.UnitList.Add(new UnitElement(Utilities.WeightFormat, 1009.ToString()));
            _MTUnitsData.UnitList.Add(new UnitElement(Utilities.WeightUnit, 1002.ToString()));
            _MTUnitsData.UnitList.Add(new UnitElement(Utilities.WeightPrec, 111.ToString()));
            _MTUnitsData.UnitList.Add(new UnitElement(Utilities.WeightBU, 1009.ToString()));
            _MTUnitsData.UnitList.Add(new UnitElement(Utilities.WeightFactor, 1000.0.ToString()));
            // weight based on length
            _MTUnitsData.UnitList.Add(new UnitElement(Utilities.WeightLengthUnit, 4001.ToString()));
            _MTUnitsData.UnitList.Add(new UnitElement(Utilities.WeightLengthPrec, 3.ToString()));
            _MTUnitsData.UnitList.Add(new UnitElement(Utilities.WeightLengthType, 2.ToString()));
            _MTUnitsData.UnitList.Add(new UnitElement(Utilities.WeightLengthBU, 4001.ToString()));
            _MTUnitsData.UnitList.Add(new UnitElement(Utilities.WeightLengthFactor, 1.0.ToString()));
            // stress
            _MTUnitsData.UnitList.Add(new UnitElement(Utilities.StressFormat, 3300.ToString()));
            _MTUnitsData.UnitList.Add(new UnitElement(Utilities.StressType, 3300.ToString()));
            _MTUnitsData.UnitList.Add(new UnitElement(Utilities.StressPrec, 511.ToString()));
            _MTUnitsData.UnitList.Add(new UnitElement(Utilities.StressBU, 3300.ToString()));
            _MTUnitsData.UnitList.Add(new UnitElement(Utilities.StressFactor, 1.0.ToString()));
            // density
            _MTUnitsData.UnitList.Add(new UnitElement(Utilities.DensityFormat, 7001.ToString()));
            _MTUnitsData.UnitList.Add(new UnitElement(Utilities.DensityType, 7001.ToString()));
            _MTUnitsData.UnitList.Add(new UnitElement(Utilities.DensityPrec, 550.ToString()));
            _MTUnitsData.UnitList.Add(new UnitElement(Utilities.DensityBU, 7001.ToString()));
            _MTUnitsData.UnitList.Add(new UnitElement(Utilities.DensityFactor, 1.0.ToString()));
            // volume
            _MTUnitsData.UnitList.Add(new UnitElement(Utilities.VolumeFormat, 4003.ToString()));
            _MTUnitsData.UnitList.Add(new UnitElement(Utilities.VolumeUnit, 8003.ToString()));
            _MTUnitsData.UnitList.Add(new UnitElement(Utilities.VolumePrec, 301.ToString()));
            _MTUnitsData.UnitList.Add(new UnitElement(Utilities.VolumeBU, 5003.ToString()));
            _MTUnitsData.UnitList.Add(new UnitElement(Utilities.VolumeFactor, 1.0.ToString()));
        }
    }

    /// <summary>
    /// Base class for all derived MT classes that need xml persistent storage (units)
    /// </summary>
    [Serializable]
    public class UnitElement
    {
        /// <summary>
        /// XmlSerializer requires a parameterless constructor to create elements while reading.
        /// </summary>
        public UnitElement()
        {
            Name = "";
            Value = "";
        }
        public UnitElement(string name, string value)
        {
            Name = name;
            Value = value;
        }
        /// <summary>
        /// Each entry is written as a Unit element, with the name as an attribute and the value as
        /// the element text, for example a length format stored as text "3".
        /// </summary>
        [XmlAttribute("Name")]
        public string Name { get; set; }
        [XmlText]
        public string Value { get; set; }
    }
    [Serializable]
    [XmlRoot("ManagementTools")]
    public class MTUnitsData
    {
        /// <summary>
        /// The list must not be null, because the lookups and InitWithDefaultValues use it
        /// directly.
        /// </summary>
        public MTUnitsData()
        {
            UnitList = new List<UnitElement>();
        }
        /// <summary>
        /// The file shape is a ManagementTools root containing one Units element, which holds the
        /// Unit entries.
        /// </summary>
        [XmlArray("Units")]
        [XmlArrayItem(typeof(UnitElement), ElementName = "Unit")]
        public List<UnitElement> UnitList { get; set; }
        public void SetFrom(MTUnitsData mData)
        {
            // The list reference is taken over, not copied, so this object and mData share the
            // same list afterwards.
            UnitList = mData.UnitList;
        }
        /// <summary>
        /// Stores the unit data as XML
        /// </summary>
        /// <param name="fileName"></param>
        public virtual void Serialize(string fileName)
        {
            // File.Create truncates an existing file, so a failed serialization can leave a
            // partly written or empty file; errors are passed on to the caller.
            using (StreamWriter outFile = new StreamWriter(File.Create(fileName)))
            {
                // Using the runtime type lets a derived class be serialized with its own members.
                System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(this.GetType());
                xs.Serialize(outFile, this);
                outFile.Flush();
            }
        }
        /// <summary>
        /// Loads the unit data from XML
        /// </summary>
        /// <param name="fileName"></param>
        public virtual void Deserialize(string fileName)
        {
            object obj = null;
            try
            {
                // Any failure, such as a missing file or malformed XML, is swallowed before
                // SetFrom runs, so the existing list stays as it was.
                System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(this.GetType());
                using (StreamReader strReader = new StreamReader(fileName))
                {
                    obj = xs.Deserialize(strReader);
                    SetFrom((MTUnitsData)obj);
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }
    }
}
