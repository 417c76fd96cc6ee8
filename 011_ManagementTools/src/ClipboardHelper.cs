using System;
using System.Collections.Generic;
using System.Windows;

namespace ManagementTools
{
    /// <summary>
    /// Reads the clipboard text as rows of tab separated cells, as spreadsheets and grids copy them.
    /// </summary>
    public static class ClipboardHelper
    {
        public static List<string[]> ParseClipboardData()
        {
            List<string[]> rows = new List<string[]>();
            string text = Clipboard.GetText();
            if (string.IsNullOrEmpty(text))
                return rows;
            string[] lines = text.Replace("\r\n", "\n").Split('\n');
            int count = lines.Length;
            // A copied block ends with a line break; that gives no row.
            if (count > 0 && lines[count - 1].Length == 0)
                count--;
            for (int i = 0; i < count; i++)
                rows.Add(lines[i].Split('\t'));
            return rows;
        }
    }
}
