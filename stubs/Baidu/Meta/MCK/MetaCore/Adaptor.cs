// Stand-in of MetaCore's adaptor registry: the hot-update layer registers one adaptor per interface and the app looks them up.
using System;
using System.Collections.Generic;

namespace Baidu.Meta.MCK.MetaCore.Adaptor
{
    public interface IAdaptor { }

    public class AdaptorMgr
    {
        private readonly Dictionary<Type, IAdaptor> adaptors = new Dictionary<Type, IAdaptor>();

        public void Register(Type type, IAdaptor adaptor) => adaptors[type] = adaptor;
        public void Unregister(Type type) => adaptors.Remove(type);
        public IAdaptor Get(Type type) => adaptors.TryGetValue(type, out var a) ? a : null;
        public T Get<T>() where T : class, IAdaptor => Get(typeof(T)) as T;
    }
}
