/*
 * Appends a timestamped line with an exception's message, after an optional header line, to a log
 * file in ASSettingsUtils.AdvanceSteelDataPath; the file is created if it is absent.
 */
using Autodesk.AdvanceSteel.ASSettings;
using System;
using System.IO;

namespace ASRepository
{
    class ExceptionLogger
    {
        public static void LogException(string logfilename, Exception ex, string optionalMsgHeader = null)
        {
            TextWriter fLog = new StreamWriter(Path.Combine(ASSettingsUtils.AdvanceSteelDataPath, logfilename), true);
            if (!string.IsNullOrEmpty(optionalMsgHeader))
                fLog.WriteLine(DateTime.Now.ToString() + ": " + optionalMsgHeader);

            fLog.WriteLine(DateTime.Now.ToString() + ": " + ex.Message);
            fLog.Close();
        }
    }
}
