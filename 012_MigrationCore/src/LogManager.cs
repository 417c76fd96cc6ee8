using MigrationCore.Properties;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace MigrationCore
{
    /// <summary>
    /// Writes the log items of a run to a text file: titles and subtitles always, other items only
    /// when they asked to be logged, failures marked as errors.
    /// </summary>
    public static class LogManager
    {
        public static void BuildLogFile(List<LogItem> logs, string fullPath, string fileName)
        {
            StringBuilder text = new StringBuilder();
            text.AppendLine(Resource.MigrationLog + ": " + fileName);
            foreach (LogItem item in logs)
            {
                string message = (item.Success ? "" : "ERROR: ") + item.Message?.TrimEnd();
                if (item.MessageType == LogItemType.Title)
                    text.AppendLine().AppendLine(Resource.Title + " " + message);
                else if (item.MessageType == LogItemType.Subtitle)
                    text.AppendLine("  " + message);
                else if (item.ShouldLog)
                    text.AppendLine("    " + message);
            }

            File.WriteAllText(fullPath, text.ToString());
        }
    }
}
