/*
 * Merges the search paths of every SearchPathsProvider subclass that
 * ReflectionUtil.FindAndCreateAll instantiates, highest Priority first; duplicate paths are kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxroTia.Utilites
{
    public abstract class SearchPathsProvider
    {
        public abstract List<string> SearchPaths { get; }
        public abstract int Priority { get; }

        public static IEnumerable<string> GetSearchPaths<T>() where T : SearchPathsProvider
        {
            var paths = new List<string>();
            try
            {
                var providers = ReflectionUtil.FindAndCreateAll<T>();
                if (providers.Length > 0)
                {
                    providers.OrderByDescending(p => p.Priority).ForEach(p => paths.AddRange(p.SearchPaths));
                }
            }
            catch(Exception ex)
            {
                // Any failure, including one thrown by a provider's properties, is rethrown with
                // the provider type's name.
                throw ExceptionUtil.Rethrow(ex, string.Format("Failed to get {0} search paths.", typeof(T).Name));
            }
            return paths;
        }
    }
}
