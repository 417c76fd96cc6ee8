using System.Collections.Generic;

namespace Autodesk.AdvanceSteel.AstBomReport
{
    /// <summary>
    /// A template mapping: a report field (Kernel, e.g. "#Color") whose value is looked up from an item
    /// value. Values is "SourceField;from=to;from=to...".
    /// </summary>
    public class TemplateMappingItem
    {
        public string Kernel { get; set; }
        public string RunName { get; set; }
        public string Values { get; set; }
    }

    /// <summary>The mappings of the template store (table TemplateMappings).</summary>
    public static class TemplateMapping
    {
        static List<TemplateMappingItem> s_items;
        static string s_store;

        public static List<TemplateMappingItem> MappingItems
        {
            get
            {
                string store = BomDbAccess.StorePath(eReportLocation.kAdvance);
                if (s_items == null || s_store != store)
                {
                    s_items = BomDbAccess.GetTemplateMappings();
                    s_store = store;
                }
                return s_items;
            }
        }

        public static bool isMappingField(string runName) => MappingItems.Exists(m => m.RunName == runName);

        /// <summary>Part index of the mapping's Values (0: the source field), or "".</summary>
        public static string FindMappingValue(string kernel, int index)
        {
            TemplateMappingItem item = MappingItems.Find(m => m.Kernel == kernel);
            if (item == null || item.Values == null) return "";
            string[] parts = item.Values.Split(';');
            return index < parts.Length ? parts[index] : "";
        }

        /// <summary>The mapped value for an item whose source field has the value given.</summary>
        public static string Map(string kernel, string sourceValue)
        {
            string[] parts = (MappingItems.Find(m => m.Kernel == kernel)?.Values ?? "").Split(';');
            for (int i = 1; i < parts.Length; i++)
            {
                int eq = parts[i].IndexOf('=');
                if (eq > 0 && parts[i].Substring(0, eq) == sourceValue) return parts[i].Substring(eq + 1);
            }
            return sourceValue;
        }
    }
}
