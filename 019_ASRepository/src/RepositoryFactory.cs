/*
 * Builds a typed repository from a configurable engine. The overloads pack their arguments into a
 * dictionary of context parameters. The engine string "Assembly,Type" comes from the static Engine
 * override, else from registry values for the entity type, else from the default registry entry,
 * else from a built-in fallback. The named type's static Instance property supplies the context
 * manager, and the manager's context, adjusted by the tracking and proxy parameters, is wrapped in
 * an ASRepository. When the manager gives no context, it builds the repository itself.
 */
using System.Collections.Generic;
using System.Reflection;
using ASRepository.Impl;
using Autodesk.AdvanceSteel.ASSettings;

namespace ASRepository
{
    using System;
    using System.Configuration;

    public class RepositoryFactory
    {
        /// <summary>
        /// When set, this value is used for every entity type and skips all registry lookups.
        /// </summary>
        static public string Engine = string.Empty;

        public static IRepository<T> GetRepository<T>(eDatabase contextDb, int projectIdx) where T : class
        {
            return GetRepository<T>(new Dictionary<string, string>
            {
                { RepositoryContextParameters.AS_CONTEXT_DB, contextDb.ToString() },
                { RepositoryContextParameters.AS_CONTEXT_PROJECT_IDX, projectIdx.ToString() }
            });
        }

        public static IRepository<T> GetRepository<T>(eDatabase contextDb, int projectIdx, bool bTrackEntities, bool bUseCache) where T : class
        {
            // bUseCache is stored under the no-proxy key; a true value later turns proxy creation
            // off on the context.
            return GetRepository<T>(new Dictionary<string, string>
            {
                { RepositoryContextParameters.AS_CONTEXT_DB, contextDb.ToString() },
                { RepositoryContextParameters.AS_CONTEXT_PROJECT_IDX, projectIdx.ToString() },
                { RepositoryContextParameters.AS_CONTEXT_TRACK_OBJ, bTrackEntities.ToString() },
                { RepositoryContextParameters.AS_CONTEXT_NO_PROXY, bUseCache.ToString() }
            });
        }

        public static IRepository<T> GetRepository<T>(Dictionary<string, string> contextParams) where T : class
        {
            string engine = GetEngine<T>();

            if (string.IsNullOrEmpty(engine))
            {
                throw new ConfigurationErrorsException("no database engine configuration available");
            }

            return GetRepositoryByEngine<T>(engine, contextParams);
        }

        private static string GetEngine<T>()
        {
            if (!string.IsNullOrEmpty(Engine))
            {
                return Engine;
            }

            // first check in user hive, then in common hive
            string engine = (string)ASSettingsHandler.Instance.GetValue(@"HKEY_CURRENT_USER\Software\Autodesk\AdvanceSteel\2018\Settings\Repositories", "RepositoryEngine_" + typeof(T).Name, "");
            // The value name is "RepositoryEngine_" plus the type's short name, e.g.
            // RepositoryEngine_Profile for a class named Profile; a value in the user hive takes
            // precedence over one in the machine hive.
            if (string.IsNullOrEmpty(engine))
            {
                engine = (string)ASSettingsHandler.Instance.GetValue(@"HKEY_LOCAL_MACHINE\Software\Autodesk\AdvanceSteel\2018\Settings\Repositories", "RepositoryEngine_" + typeof(T).Name, "");
            }

            if (string.IsNullOrEmpty(engine))
            {
                engine = GetEngineDefault();
            }
            return engine;
        }

        internal static string GetEngineDefault()
        {
            // first check in user hive, then in common hive
            string engine = (string)ASSettingsHandler.Instance.GetValue(@"HKEY_CURRENT_USER\Software\Autodesk\AdvanceSteel\2018\Settings\Repositories", "RepositoryEngine_Default", "");
            if (string.IsNullOrEmpty(engine))
            {
                engine = (string)ASSettingsHandler.Instance.GetValue(@"HKEY_LOCAL_MACHINE\Software\Autodesk\AdvanceSteel\2018\Settings\Repositories", "RepositoryEngine_Default", "");
            }

            if (string.IsNullOrEmpty(engine))
            {
                engine = "ASRepositorySQLSrv,ASRepositorySQLSrv.DatabaseContextManager";
            }

            return engine;
        }

        internal static IDatabaseContextManager GetDatabaseContextManager(string strEngine)
        {
            // Example: "ASRepositorySQLSrv,ASRepositorySQLSrv.DatabaseContextManager" splits into
            // the assembly name and the full type name; any parts after the second are ignored.
            var config = strEngine.Split(',');

            if (config.Length < 2)
                throw new System.ArgumentException("Invalid configuration for required object: IRepositoryContext, configuration string: " + strEngine);

            Assembly assembly = null;

            try
            {
                assembly = Assembly.Load(config[0]);
            }
            catch (System.Exception e)
            {
                throw e;
            }

            // The named type must expose a public static Instance property whose value implements
            // IDatabaseContextManager.
            return (IDatabaseContextManager)assembly
                    .GetType(config[1])
                    .GetProperty("Instance", BindingFlags.Static | BindingFlags.Public)
                    .GetValue(null);
        }

        private static IRepository<T> GetRepositoryByEngine<T>(string strEngine, System.Collections.Generic.Dictionary<string, string> contextParams) where T : class
        {
            var dbManager = GetDatabaseContextManager(strEngine);

            var context = dbManager.GetContext<T>(contextParams);

            bool bUseCache = false;
            if (contextParams != null && contextParams.ContainsKey(RepositoryContextParameters.AS_CONTEXT_NO_PROXY))
            {
                // TryParse leaves bUseCache false when the value is missing or cannot be parsed.
                bool.TryParse(contextParams[RepositoryContextParameters.AS_CONTEXT_NO_PROXY], out bUseCache);
            }

            if (bUseCache && context != null)
            {
                //for testing only when we disable proxy
                context.Context<T>().Configuration.ProxyCreationEnabled = false;
            }

            bool bTrackObj = true;
            if (contextParams != null && contextParams.ContainsKey(RepositoryContextParameters.AS_CONTEXT_TRACK_OBJ))
            {
                // TryParse sets bTrackObj to false when the text does not parse, so only an absent
                // key keeps the default of true.
                bool.TryParse(contextParams[RepositoryContextParameters.AS_CONTEXT_TRACK_OBJ], out bTrackObj);
            }

            if (context != null)
            {
                return new ASRepository<T>(context, bTrackObj);
            }

            // On this path the tracking and proxy settings are not applied; the manager creates
            // the repository on its own.
            return dbManager.GetRepository<T>();
        }
    }
}
