// Stand-in of the glTFast component that loads a glTF from its url: on Start it fetches the url and, read by SharpGLTF, puts the model (one child per node) under its object; a failure is logged.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using SharpGLTF.Schema2;
using UnityEngine;
using UnityEngine.Networking;

namespace GLTFast
{
    public class GltfAsset : MonoBehaviour
    {
        public string url;

        private void Start()
        {
            GltfScene.Load(url, false, gameObject, null, e => Debug.LogError("GltfAsset: cannot load " + url + ": " + e.Message));
        }
    }

    /// <summary>Fetches a glTF or GLB file, or a zip holding one (a URL or a path), reads it with SharpGLTF and calls back on the
    /// frame loop with the model's root object under the parent, one child per node, or with what failed.</summary>
    internal static class GltfScene
    {
        internal static void Load(string url, bool zip, GameObject parent, Action<GameObject> onLoad, Action<Exception> onError)
        {
            var request = UnityWebRequest.Get(url);
            request.SendWebRequest().completed += _ =>
            {
                GameObject root;
                try
                {
                    if (request.error != null)
                    {
                        throw new IOException(request.error);
                    }
                    string name = Path.GetFileName(url);
                    var files = new Dictionary<string, ArraySegment<byte>> { { name, request.downloadHandler.data } };
                    if (zip)
                    {
                        using var archive = new ZipArchive(new MemoryStream(request.downloadHandler.data));
                        files = archive.Entries.ToDictionary(e => e.FullName, e => { var s = new MemoryStream(); e.Open().CopyTo(s); return new ArraySegment<byte>(s.ToArray()); });
                        name = files.Keys.FirstOrDefault(k => k.EndsWith(".glb", StringComparison.OrdinalIgnoreCase) || k.EndsWith(".gltf", StringComparison.OrdinalIgnoreCase))
                            ?? throw new NotSupportedException("no glTF or GLB model in " + url);
                    }
                    ModelRoot model = ReadContext.CreateFromDictionary(files).ReadSchema2(name);
                    root = new GameObject(Path.GetFileNameWithoutExtension(name));
                    root.transform.SetParent(parent?.transform, false);
                    foreach (Node node in model.LogicalNodes)
                    {
                        new GameObject(node.Name ?? "Node" + node.LogicalIndex).transform.SetParent(root.transform, false);
                    }
                }
                catch (Exception e)
                {
                    onError?.Invoke(e);
                    return;
                }
                onLoad?.Invoke(root);
            };
        }
    }
}
