// Stand-in of the TriLib model loader: loads are recorded and never finish (nothing is imported).
using System;
using UnityEngine;

namespace TriLibCore
{
    public class AssetLoaderOptions
    {
    }

    public class AssetLoaderContext
    {
        public string Filename;
        public AssetLoaderOptions Options;
        public GameObject RootGameObject;
    }

    public interface IContextualizedError
    {
        Exception GetInnerException();
    }

    public static class AssetLoader
    {
        public static AssetLoaderOptions CreateDefaultLoaderOptions()
        {
            return new AssetLoaderOptions();
        }

        public static AssetLoaderContext LoadModelFromFile(string path, Action<AssetLoaderContext> onLoad = null, Action<AssetLoaderContext> onMaterialsLoad = null, Action<AssetLoaderContext, float> onProgress = null, Action<IContextualizedError> onError = null, GameObject wrapperGameObject = null, AssetLoaderOptions assetLoaderOptions = null)
        {
            return new AssetLoaderContext { Filename = path, Options = assetLoaderOptions };
        }
    }

    public static class AssetLoaderZip
    {
        public static AssetLoaderContext LoadModelFromZipFile(string path, Action<AssetLoaderContext> onLoad = null, Action<AssetLoaderContext> onMaterialsLoad = null, Action<AssetLoaderContext, float> onProgress = null, Action<IContextualizedError> onError = null, GameObject wrapperGameObject = null, AssetLoaderOptions assetLoaderOptions = null)
        {
            return new AssetLoaderContext { Filename = path, Options = assetLoaderOptions };
        }
    }
}
