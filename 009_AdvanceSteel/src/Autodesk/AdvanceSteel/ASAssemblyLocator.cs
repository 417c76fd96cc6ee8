/*
 * Resolves assembly-load requests by cutting the requested full name down to its simple name and
 * loading it through the two-argument LoadFromAssemblyPath overload in the default load context. A
 * static list of search directories is shared by all callers and filled by AddSearchPaths. On its
 * first call, that method seeds the list with the executing assembly's folder and its Extensions
 * subfolder.
 */
using System.Reflection;
using System.Runtime.InteropServices;

namespace Autodesk.AdvanceSteel
{
    public partial class ASAssemblyLocator : IDisposable
    {
        public ASAssemblyLocator()
        {
        }

        private void ReleaseManagedResources()
        {
        }

        public static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            var name = args.Name;
            int indexOfComma;

            if ((indexOfComma = args.Name.IndexOf(',')) > -1)
            {
                name = args.Name[..indexOfComma];
            }

            return LoadFromAssemblyPath(name, System.Runtime.Loader.AssemblyLoadContext.Default);
        }

        public static void AddSearchPaths(string paths)
        {
            // The defaults are added only while the list is empty, so later calls append to it
            // without seeding it again.
            if (m_Paths.Count == 0)
            {
                var path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                m_Paths.Add(path);
                m_Paths.Add(path + @"\Extensions");
            }

            // Empty segments, as from 'a;;b' or a trailing ';', are skipped, while duplicate paths
            // are kept.
            string[] parts = paths.Split(';');
            for (int i = 0; i < parts.Length; i++)
                if (!string.IsNullOrEmpty(parts[i]))
                {
                    string path = parts[i];
                    m_Paths.Add(path);
                }
        }

        public static Assembly LoadFromAssemblyPath(string path)
        {
            return LoadFromAssemblyPath(path, System.Runtime.Loader.AssemblyLoadContext.Default);
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
                this.ReleaseManagedResources();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private static List<string> m_Paths = new();
    }
}
