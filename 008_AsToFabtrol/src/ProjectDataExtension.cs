/*
 * Extension methods that read the project name and project number fields from Advance Steel
 * project data by their IDs.
 */
using Autodesk.AdvanceSteel.Modelling;

namespace AsToFabtrol
{
    internal static class ProjectDataExtension
    {
        public static string GetProjectName(this ProjectData pd)
        {
            return pd.GetData(ProjectData.eID.Project_Name);
        }

        public static string GetProjectNumber(this ProjectData pd)
        {
            return pd.GetData(ProjectData.eID.Project_Number);
        }
    }
}
