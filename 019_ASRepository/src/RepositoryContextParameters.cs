using System;

namespace ASRepository
{
    /// <summary>
    /// Helper class with defined standard parameters names
    /// </summary>
    public static class RepositoryContextParameters
    {
        /// <summary>
        /// Current database used as work source
        /// </summary>
        public static readonly string AS_CONTEXT_DB = "AS_CONTEXT_DB";
        /// <summary>
        /// Project ID in database
        /// </summary>
        public static readonly string AS_CONTEXT_PROJECT_IDX = "AS_CONTEXT_PROJECT_IDX";
        /// <summary>
        /// Boolean value if Repository Context should use change tracking process
        /// </summary>
        public static readonly string AS_CONTEXT_TRACK_OBJ = "AS_CONTEXT_TRACK_OBJ";
        /// <summary>
        /// Boolean value if Repository Context generate change proxies for entities
        /// </summary>
        public static readonly string AS_CONTEXT_NO_PROXY = "AS_CONTEXT_NO_PROXY";
    }
}
