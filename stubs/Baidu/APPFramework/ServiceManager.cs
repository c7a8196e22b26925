// Stand-in of the app's service manager: binds an interface to the fetcher whose [ServiceProvider] pair matches the interface's [ServiceReference] pair.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Baidu.APPFramework.Core;

namespace Baidu.APPFramework
{
    public static class ServiceManager
    {
        private static readonly Dictionary<Type, object> fetchers = new Dictionary<Type, object>();

        public static T Get<T>() where T : class
        {
            lock (fetchers)
            {
                if (!fetchers.TryGetValue(typeof(T), out var fetcher))
                {
                    var wanted = typeof(T).GetCustomAttribute<ServiceReferenceAttribute>();
                    var type = wanted == null ? null : AppDomain.CurrentDomain.GetAssemblies().SelectMany(Types).FirstOrDefault(t =>
                        !t.IsAbstract && typeof(CachedServiceFetcher<T>).IsAssignableFrom(t) &&
                        t.GetCustomAttribute<ServiceProviderAttribute>() is { } p && p.Module == wanted.Module && p.Name == wanted.Name);
                    if (type == null) return null;
                    fetchers[typeof(T)] = fetcher = Activator.CreateInstance(type);
                }
                return ((CachedServiceFetcher<T>)fetcher).Service;
            }
        }

        public static bool TryGet<T>(out T service) where T : class
        {
            service = Get<T>();
            return service != null;
        }

        /// <summary>Binds the interface to the given fetcher, in place of any provider found by name pair.</summary>
        public static void RegisterService<T>(CachedServiceFetcher<T> fetcher) where T : class
        {
            lock (fetchers)
            {
                fetchers[typeof(T)] = fetcher;
            }
        }

        private static IEnumerable<Type> Types(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }
    }
}
