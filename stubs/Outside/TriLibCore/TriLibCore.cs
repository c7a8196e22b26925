// Stand-in of the TriLib model loader: fetches the file (or a zip's model), reads a glTF or GLB with SharpGLTF into RootGameObject (one child per node) and calls back; any other file calls onError.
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

    class ContextualizedError : IContextualizedError
    {
        readonly Exception inner;
        public ContextualizedError(Exception inner) => this.inner = inner;
        public Exception GetInnerException() => inner;
    }

    public static class AssetLoader
    {
        public static AssetLoaderOptions CreateDefaultLoaderOptions()
        {
            return new AssetLoaderOptions();
        }

        public static AssetLoaderContext LoadModelFromFile(string path, Action<AssetLoaderContext> onLoad = null, Action<AssetLoaderContext> onMaterialsLoad = null, Action<AssetLoaderContext, float> onProgress = null, Action<IContextualizedError> onError = null, GameObject wrapperGameObject = null, AssetLoaderOptions assetLoaderOptions = null)
        {
            return Load(path, false, onLoad, onMaterialsLoad, onError, wrapperGameObject, assetLoaderOptions);
        }

        internal static AssetLoaderContext Load(string path, bool zip, Action<AssetLoaderContext> onLoad, Action<AssetLoaderContext> onMaterialsLoad, Action<IContextualizedError> onError, GameObject wrapperGameObject, AssetLoaderOptions assetLoaderOptions)
        {
            var context = new AssetLoaderContext { Filename = path, Options = assetLoaderOptions };
            GLTFast.GltfScene.Load(path, zip, wrapperGameObject, root =>
            {
                context.RootGameObject = root;
                onLoad?.Invoke(context);
                onMaterialsLoad?.Invoke(context);
            }, e => onError?.Invoke(new ContextualizedError(e)));
            return context;
        }
    }

    public static class AssetLoaderZip
    {
        public static AssetLoaderContext LoadModelFromZipFile(string path, Action<AssetLoaderContext> onLoad = null, Action<AssetLoaderContext> onMaterialsLoad = null, Action<AssetLoaderContext, float> onProgress = null, Action<IContextualizedError> onError = null, GameObject wrapperGameObject = null, AssetLoaderOptions assetLoaderOptions = null)
        {
            return AssetLoader.Load(path, true, onLoad, onMaterialsLoad, onError, wrapperGameObject, assetLoaderOptions);
        }
    }
}
