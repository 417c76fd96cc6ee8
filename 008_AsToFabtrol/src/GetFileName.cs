/*
 * Builds the full .sfr output path from a fixed list prefix, an optional suffix and an optional
 * folder. When no folder is given, it falls back to the active drawing's folder. ReadPrompt is a
 * separate helper that reads a GUI prompt by number and falls back to a given default text.
 */
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'FabTrolDlg' is unsupported on: 'ios', 'maccatalyst', 'tvos'
using ASFilerLib;
using Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess;
using System;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace AsToFabtrol
{
    internal class GetFileName
    {
        public void GetUserFileName(out string filename, string listPrefix, ExportOptions options)
        {
            filename = "";
            // With prefix "List", an empty or null suffix gives "List", and suffix "B" gives
            // "List_B". Both are then turned into full paths.
            if (string.IsNullOrEmpty(options.Suffix))
            {
                filename = listPrefix;
                ImproveFileName(ref filename, options.Path);
            }
            else
            {
                filename = listPrefix + "_" + options.Suffix;
                ImproveFileName(ref filename, options.Path);
            }
        }

        /// <summary>
        /// If the returned text contains the prompt's own number in digits, strPrompt is returned
        /// instead. An exception leaves the result null.
        /// </summary>
        public static string ReadPrompt(int nPrompt, string strPrompt)
        {
            string text = null;
            try
            {
                text = AstCrtlDb.Instance.readGUI_PRP(nPrompt);
                if (text.Contains(nPrompt.ToString()))
                {
                    text = strPrompt;
                }
            }
            catch (Exception)
            {
            }
            
            return text;
        }


        /// <summary>
        /// Strips leading backslashes from the name. If the name has no colon (no drive), it is
        /// prefixed with the folder, or with DWGPREFIX when the folder is empty, after trimming the
        /// folder's trailing backslashes. Then ".sfr" is appended unless already present. Example:
        /// folder "C:\Out\" and name "List_B" give "C:\Out\List_B.sfr".
        /// </summary>
        private void ImproveFileName(ref string fileName, string path)
        {
            if (!String.IsNullOrEmpty(fileName))
            {
                fileName = fileName.TrimStart('\\');
            }
            if (!String.IsNullOrEmpty(fileName))
            {
                if (!fileName.Contains(':'))
                {
                    string tmpPath = path;
                    if (String.IsNullOrEmpty(tmpPath))
                    {
                        tmpPath = (string)Application.GetSystemVariable("DWGPREFIX");
                        tmpPath = tmpPath.TrimEnd('\\');
                        fileName = tmpPath + @"\" + fileName;
                    }
                    else
                    {
                        tmpPath = tmpPath.TrimEnd('\\');
                        fileName = tmpPath + @"\" + fileName;
                    }


                }
                // Case-sensitive comparison of the last four characters, so ".sfr" is recognised
                // but ".SFR" is not.
                if(fileName.Substring(fileName.Length-4) != ".sfr")
                {
                    fileName = (fileName + ".sfr");
                }
                
            }
        }
    }
}
