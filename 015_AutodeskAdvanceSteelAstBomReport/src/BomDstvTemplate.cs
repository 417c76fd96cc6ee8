/*
 * Parses the DstvTemplate element of a definition, once in the constructor, into fixed settings
 * and one tag array per part. getDstvTagAt hands those arrays to the DSTV writers. Without a
 * DstvTemplate element the defaults stay: extension "txt", separator "|", no space for empty
 * values, and no parts.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using DSCROOTSCOMLib;

namespace Autodesk.AdvanceSteel.AstBomReport
{
    /// <summary>
    /// A DSTV list template, read from the definition's DstvTemplate element: attributes Extension,
    /// Separator, PutSpaceForEmptyValues, UseExplodedBoltAssemblies, and one Part element per
    /// eDstvTemplatePart name holding Tag elements (Token, Length) in line order.
    /// </summary>
    public class BomDstvTemplate
    {
        readonly Dictionary<eDstvTemplatePart, DstvTag[]> m_parts = new Dictionary<eDstvTemplatePart, DstvTag[]>();

        public BomDstvTemplate(XmlDocument definition)
        {
            XmlElement t = definition.SelectSingleNode("//DstvTemplate") as XmlElement;
            if (t == null) return;
            Extension = t.GetAttribute("Extension");
            // HasAttribute is needed because GetAttribute returns "" for a missing attribute. A
            // present but empty Separator therefore gives an empty separator, not "|".
            Separator = t.HasAttribute("Separator") ? t.GetAttribute("Separator") : "|";
            PutSpaceForEmptyValues = t.GetAttribute("PutSpaceForEmptyValues") == "1";
            int.TryParse(t.GetAttribute("UseExplodedBoltAssemblies"), out int exploded);
            UseExplodedBoltAssemblies = exploded;
            foreach (XmlElement part in t.SelectNodes("Part"))
            {
                // Part names that match no eDstvTemplatePart are skipped. A repeated name replaces
                // the earlier part.
                if (!System.Enum.TryParse(part.GetAttribute("Name"), out eDstvTemplatePart p)) continue;
                var tags = new List<DstvTag>();
                foreach (XmlElement tag in part.SelectNodes("Tag"))
                {
                    // A missing or non-numeric Length gives 0, which makes EvaluateDstvTagItem
                    // neither cut nor pad the value.
                    int.TryParse(tag.GetAttribute("Length"), NumberStyles.Integer, CultureInfo.InvariantCulture, out int len);
                    tags.Add(new DstvTag { Token = tag.GetAttribute("Token"), Length = len });
                }
                m_parts[p] = tags.ToArray();
            }
        }

        public string Extension { get; } = "txt";
        public string Separator { get; } = "|";
        public bool PutSpaceForEmptyValues { get; }
        public int UseExplodedBoltAssemblies { get; }

        /// <summary>
        /// An absent part gives an empty array, never null.
        /// </summary>
        public DstvTag[] getDstvTagAt(eDstvTemplatePart part) => m_parts.TryGetValue(part, out DstvTag[] tags) ? tags : new DstvTag[0];
    }
}
