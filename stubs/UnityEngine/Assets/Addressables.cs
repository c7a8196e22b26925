// Stand-in of the Addressables system (and the app's InternalAddressable): an asset loaded by key is a blank placeholder named after the key, ready on the next frame.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        static readonly Dictionary<(string, Type), object> Loaded = new Dictionary<(string, Type), object>();

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            var op = new AssetOperation<TObject>();
            EngineLoop.Post(() =>
            {
                string name = key?.ToString();
                if (string.IsNullOrEmpty(name))
                {
                    op.Complete(default, false);
                    return;
                }
                op.Complete(LoadAsset<TObject>(name), true);
            });
            return op.Handle;
        }

        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Transform parent = null, bool instantiateInWorldSpace = false, bool trackHandle = true)
        {
            var op = new AssetOperation<GameObject>();
            EngineLoop.Post(() =>
            {
                string name = key?.ToString();
                if (string.IsNullOrEmpty(name))
                {
                    op.Complete(null, false);
                    return;
                }
                var instance = GameObject.Placeholder(name);
                if (parent != null)
                {
                    instance.transform.SetParent(parent, instantiateInWorldSpace);
                }
                op.Complete(instance, true);
            });
            return op.Handle;
        }

        public static void Release<TObject>(TObject obj)
        {
        }

        /// <summary>Puts an asset's content in place of its blank placeholder, as the app's bundles hold it (a test supplies a config's text).</summary>
        public static void Provide<TObject>(string key, TObject asset) => Loaded[(key, typeof(TObject))] = asset;

        public static bool ReleaseInstance(GameObject instance)
        {
            if (instance == null)
            {
                return false;
            }
            Object.Destroy(instance);
            return true;
        }

        static TObject LoadAsset<TObject>(string key)
        {
            if (Loaded.TryGetValue((key, typeof(TObject)), out var cached) && cached is Object alive && alive != null)
            {
                return (TObject)cached;
            }
            object asset;
            if (typeof(TObject) == typeof(GameObject))
            {
                asset = GameObject.Placeholder(key, true);
            }
            else if (typeof(TObject) == typeof(TextAsset) && key.EndsWith(".json", StringComparison.Ordinal))
            {
                // A data table's blank placeholder is an empty table, the form its readers take (NPCSkin.json, DialoguesData.json, npc_<space>.json).
                asset = new TextAsset("[]") { name = key };
            }
            else
            {
                try
                {
                    asset = Activator.CreateInstance(typeof(TObject), true);
                }
                catch (MissingMethodException)
                {
                    asset = RuntimeHelpers.GetUninitializedObject(typeof(TObject));
                }
                if (asset is Object named)
                {
                    named.name = key;
                }
            }
            Loaded[(key, typeof(TObject))] = asset;
            return (TObject)asset;
        }
    }

    // The app's own wrapper around Addressables.
    public static class InternalAddressable
    {
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            return Addressables.LoadAssetAsync<TObject>(key);
        }

        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Transform parent = null, bool instantiateInWorldSpace = false, bool trackHandle = true)
        {
            return Addressables.InstantiateAsync(key, parent, instantiateInWorldSpace, trackHandle);
        }

        public static void Release<TObject>(TObject obj)
        {
            Addressables.Release(obj);
        }

        public static bool ReleaseInstance(GameObject instance)
        {
            return Addressables.ReleaseInstance(instance);
        }
    }
}
