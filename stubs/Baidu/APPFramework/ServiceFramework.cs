// Stand-in of the app's service framework: services, their name-pair attributes and the fetchers that create them.
using System;

namespace Baidu.APPFramework.Protocol
{
    public interface IService { }
}

namespace Baidu.APPFramework.Core
{
    /// <summary>Names the provider that the framework binds an interface to.</summary>
    [AttributeUsage(AttributeTargets.Interface)]
    public class ServiceReferenceAttribute : Attribute
    {
        public string Module { get; }
        public string Name { get; }
        public ServiceReferenceAttribute(string module, string name) { Module = module; Name = name; }
    }

    /// <summary>Marks a fetcher as the provider of the interface whose reference carries the same pair.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceProviderAttribute : Attribute
    {
        public string Module { get; }
        public string Name { get; }
        public ServiceProviderAttribute(string module, string name) { Module = module; Name = name; }
    }

    /// <summary>Creates its service once and hands out that one instance.</summary>
    public abstract class CachedServiceFetcher<T> where T : class
    {
        private T service;
        protected abstract T CreateService();
        public T Service => service ??= CreateService();
    }
}
