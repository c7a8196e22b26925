/*
 * Provides the StorageAws/Aws service by creating a plain StorageManagerAws. The new instance has
 * no client yet, so Init must be called before any operation.
 */
using Baidu.APPFramework.Core;
using Baidu.APPFramework.Utility;
using Baidu.StorageAws.Protocol;
using UnityEngine;

namespace Baidu.StorageAws
{
    /// <summary>
    /// 用于向 endpoint 注入 StorageManagerAws。
    /// </summary>
    [ServiceProvider("StorageAws","Aws")]
    public class StorageManagerAwsFetcher : CachedServiceFetcher<IStorageManagerAws>
    {
        protected override IStorageManagerAws CreateService()
        {
            return new StorageManagerAws() ;
        }
    }
}
