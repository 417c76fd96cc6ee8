using System.Data.Common;
using ASRepository;

namespace Autodesk.AdvanceSteel.AstBomReport
{
    /// <summary>
    /// The designer's save: the counterpart of BomDbAccess.loadTemplate.
    /// </summary>
    public static class BomTemplateWriter
    {
        /// <summary>
        /// Writes a template's definition (layout with its ReportType node) and its properties back
        /// to the template's row in the store of its location.
        /// </summary>
        public static void saveTemplate(BomTemplate template)
        {
            object[] args = { template.ReportDefinitionXml.OuterXml, template.AvailableInQuickDocMan, template.ExamplePicture ?? "", template.HelpText ?? "", template.TemplateKey };
            var db = DatabaseFactory.CreateDatabase();
            using (DbConnection conn = db.CreateConnection(new DbFile(BomDbAccess.StorePath(template.Location))))
            {
                conn.Open();
                using (DbCommand cmd = db.CreateCommand("UPDATE Templates SET Definition = @p0, AvailableInQDM = @p1, ExamplePicture = @p2, HelpText = @p3 WHERE TemplateKey = @p4", conn))
                {
                    for (int i = 0; i < args.Length; i++)
                    {
                        DbParameter p = cmd.CreateParameter();
                        p.ParameterName = "@p" + i;
                        p.Value = args[i];
                        cmd.Parameters.Add(p);
                    }
                    cmd.ExecuteNonQuery();
                }
            }
        }
    }
}
