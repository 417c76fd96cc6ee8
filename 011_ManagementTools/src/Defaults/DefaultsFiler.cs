/*
 * Moves default-value tables between disk and a list of DataTables. GetFileLocation asks the user
 * for a path. WriteTableToFile saves a DataSet as XML with its schema. ReadTableFromFile loads
 * either that XML or an older comma-separated text format, and tags the three default tables with
 * a profile name. The text import depends on the caller's list already holding tables at the
 * DefaultDb indices; the XML import builds the list from scratch.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using ManagementTools.Defaults;
using Microsoft.Win32;

namespace ManagementTools.Defaults
{
    public static class DefaultsFiler
    {

        /// <summary>
        /// Returns file location/name from user input
        /// </summary>
        /// <param name="export">true for saving, false otherwise</param>
        public static string GetFileLocation(bool export)
        {
            // Filter labels come from the localized prompt table, so the dialog text follows the
            // product language while the file patterns stay fixed.
            string IDS_TXT = OleDbReader.ReadPrompt("IDS_TXT", OleDbReader.PromptClass.MTDefaults);
            string IDS_XML = OleDbReader.ReadPrompt("IDS_XML", OleDbReader.PromptClass.MTDefaults);
            FileDialog fDialog = null;

            // Saving offers only XML because WriteTableToFile writes nothing for a .txt target;
            // opening also allows .txt so old text files can still be imported.
            if (export)
            {
                fDialog = new SaveFileDialog();
                fDialog.Filter = IDS_XML + "|*.xml";
            }
            else
            {
                fDialog = new OpenFileDialog();
                // The filter string alternates label and pattern: label|*.xml|label|*.txt.
                fDialog.Filter = IDS_XML + "|*.xml" + "|" + IDS_TXT + "|*.txt";
            }

            // The dialog result is not checked; if the user cancels, FileName keeps its initial
            // empty string and that is what the caller receives.
            fDialog.ShowDialog();
            return fDialog.FileName;
        }

        #region dealing with LEGACY format
        /// <summary>
        /// Splits one comma-separated line into string fields. A field that starts with a quote
        /// runs to the next quote that is not part of a doubled pair, and any doubled quotes inside
        /// it are kept. For "a""b",5 the loop finds the quote at index 2 equal to the pair at 2 and
        /// moves on. It stops at the quote at 5, adds a""b, skips the quote and the comma, and then
        /// adds 5.
        /// </summary>
        private static object[] ReadCSVDataFromString(string data)
        {
            List<object> values = new List<object>();
            while (!string.IsNullOrEmpty(data))
            {
                if (data.StartsWith("\""))
                {
                    int pos1 = -1, pos2 = -1;
                    // pos2 starts at -1, so the first search begins at index 1, just after the
                    // opening quote; a pass where pos1 equals pos2 means the quote opens an
                    // escaped pair, so the next search starts two characters later.
                    do
                    {
                        pos1 = data.IndexOf("\"", pos2 + 2);
                        pos2 = data.IndexOf("\"\"", pos2 + 2);
                    } while (pos1 == pos2);
                    values.Add(data.Substring(1, pos1 - 1));
                    // The last field of a line has no comma after its closing quote.
                    data = pos1 + 2 < data.Length ? data.Substring(pos1 + 2) : string.Empty;
                }
                
                else if (data.IndexOf(",") != -1)
                {
                    // An unquoted field ends at the first comma; for ",x" this yields an empty
                    // string and then x.
                    values.Add(data.Substring(0, data.IndexOf(",")));
                    data = data.Substring(data.IndexOf(",") + 1);
                }
                
                else
                {
                    // Text with no comma left is the last field.
                    values.Add(data);
                    data = string.Empty;
                }
            }
            return values.ToArray();
        }

        /// <summary>
        /// Only a .txt extension, in any letter case, marks the old text format; every other name
        /// is treated as XML.
        /// </summary>
        private static bool IsLegacyFile(string file)
        {
            file = file.ToLower();
            if (file.EndsWith(".txt")) return true;
            else return false;
        }
        #endregion

        public static void WriteTableToFile(DataSet dataSet, string exportFile)
        {
            // Writing the schema lets ReadTableFromFile restore the table structure with
            // ReadSchema; a .txt target produces no file at all.
            if(!IsLegacyFile(exportFile))
            dataSet.WriteXml(exportFile, XmlWriteMode.WriteSchema);
        }


        /// <summary>
        /// The text branch refills the three default tables already in returnedTables, whose
        /// columns must accept the eleven values built below. The XML branch replaces the list's
        /// contents with every table in the file. In both cases the same list object passed in is
        /// returned.
        /// </summary>
        public static List<DataTable> ReadTableFromFile(ref List<DataTable> returnedTables, string file, string profileName)
        {
            if (IsLegacyFile(file))
            {
                // Text files are decoded with code page 1252.
                StreamReader fStream = new StreamReader(file, Encoding.GetEncoding(1252));
                
                // The profile becomes a name suffix, so profile Shop gives Default_INT_Shop; the
                // XML branch applies the same naming.
                returnedTables[(int)DefaultsWindow.DefaultDb.Default_INT].TableName = 
                    DefaultsWindow.DefaultDb.Default_INT.ToString() + "_" + profileName;
                returnedTables[(int)DefaultsWindow.DefaultDb.Default_DBL].TableName = 
                    DefaultsWindow.DefaultDb.Default_DBL.ToString() + "_" + profileName;
                returnedTables[(int)DefaultsWindow.DefaultDb.Default_STR].TableName = 
                    DefaultsWindow.DefaultDb.Default_STR.ToString() + "_" + profileName;
                // Existing rows are dropped so the file's records replace the tables' contents
                // rather than extend them.
                returnedTables[(int)DefaultsWindow.DefaultDb.Default_INT].Rows.Clear();
                returnedTables[(int)DefaultsWindow.DefaultDb.Default_DBL].Rows.Clear();
                returnedTables[(int)DefaultsWindow.DefaultDb.Default_STR].Rows.Clear();

                string currentLine = string.Empty;
                while (!fStream.EndOfStream)
                {
                    currentLine = fStream.ReadLine();
                    // Only records whose first field is "I:" hold values; every other line is
                    // skipped.
                    if (currentLine.StartsWith("\"P:\"") == false && currentLine.StartsWith("\"I:\"") == true)
                    {
                        while (fStream.Peek() != '\"' && !fStream.EndOfStream) currentLine += fStream.ReadLine();
                        // Following lines that do not begin with a quote have been joined onto
                        // this record with no separator, so a value spread over several lines is
                        // parsed as one record.
                        object[] values = ReadCSVDataFromString(currentLine);
                        int whichTable = -1;
                        // The third field names the value type; any other text leaves whichTable
                        // at -1, and the row lookup below then throws.
                        switch (values[2] as string)
                        {
                            case "INT":
                                whichTable = (int)DefaultsWindow.DefaultDb.Default_INT;
                                break;
                            case "DBL":
                                whichTable = (int)DefaultsWindow.DefaultDb.Default_DBL;
                                break;
                            case "STR":
                                whichTable = (int)DefaultsWindow.DefaultDb.Default_STR;
                                break;
                        }
                        
                        // String values still carry the doubled quotes that ReadCSVDataFromString
                        // keeps, so they are unescaped here.
                        if (whichTable == (int)DefaultsWindow.DefaultDb.Default_STR) values[3] = values[3].ToString().Replace("\"\"", "\"");

                        // Reorders the text-file fields into the table's column order; a record
                        // needs at least thirteen fields or the indexing throws.
                        object[] legacyValues = { values[1], values[3], values[10], values[11], values[5], values[9], 
                                                        values[7], values[8], values[6], values[12], values[4] };

                        DataRow newRow = returnedTables[whichTable].NewRow();
                        newRow.ItemArray = legacyValues;
                        returnedTables[whichTable].Rows.Add(newRow);
                    }
                    
                }
            }
            else
            {
                // The caller's tables are discarded and the list is rebuilt from the file.
                returnedTables.Clear();
                DataSet tSet = new DataSet();
                tSet.ReadXml(file, XmlReadMode.ReadSchema);
                for (int i = 0; i < tSet.Tables.Count; i++)
                {
                    // The added tables stay owned by tSet, so adding one to another DataSet throws
                    // unless it is first removed from tSet.
                    var currentTable = tSet.Tables[i];

                    // Only the three default tables get the profile suffix; any other table keeps
                    // its stored name.
                    if (currentTable.TableName == DefaultsWindow.DefaultDb.Default_INT.ToString() ||
                       currentTable.TableName == DefaultsWindow.DefaultDb.Default_DBL.ToString() ||
                       currentTable.TableName == DefaultsWindow.DefaultDb.Default_STR.ToString())
                    {
                        currentTable.TableName = currentTable.TableName + "_" + profileName;
                    }

                    returnedTables.Add(currentTable);
                }
            }

            return returnedTables;
        }
    }
}
