using System.Reflection;

namespace Autodesk.AdvanceSteel
{
    public partial class ASAssemblyLocator
    {
        /// <summary>
        /// Loads a full path as it is; a bare assembly name is looked up as "name.dll" in the search
        /// paths, in the order they were added. Null when nothing is found.
        /// </summary>
        private static Assembly LoadFromAssemblyPath(string path, System.Runtime.Loader.AssemblyLoadContext context)
        {
            if (File.Exists(path))
                return context.LoadFromAssemblyPath(Path.GetFullPath(path));

            foreach (string folder in m_Paths)
            {
                string candidate = Path.Combine(folder, path + ".dll");
                if (File.Exists(candidate))
                    return context.LoadFromAssemblyPath(candidate);
            }
            return null;
        }
    }
}
