// Stand-in of the engine's renderers, materials and quality settings (values stored, nothing drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material _material;
        private bool _instanced;
        private MaterialPropertyBlock _block;

        public Material sharedMaterial
        {
            get => _material;
            set
            {
                _material = value;
                _instanced = false;
            }
        }

        /// <summary>This renderer's own material: the shared one is copied on first use.</summary>
        public Material material
        {
            get
            {
                if (!_instanced)
                {
                    _material = _material == null ? new Material() : new Material(_material);
                    _instanced = true;
                }
                return _material;
            }
            set => sharedMaterial = value;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            _block = properties == null ? null : new MaterialPropertyBlock(properties);
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.CopyFrom(_block);
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> values;

        /// <summary>A blank material holds the default shader's texture and colour.</summary>
        internal Material()
        {
            values = new Dictionary<string, object> { ["_MainTex"] = null, ["_Color"] = Color.white };
        }

        public Material(Material source)
        {
            values = new Dictionary<string, object>(source.values);
            name = source.name;
            mainTextureScale = source.mainTextureScale;
            mainTextureOffset = source.mainTextureOffset;
        }

        public Vector2 mainTextureScale { get; set; } = new Vector2(1f, 1f);
        public Vector2 mainTextureOffset { get; set; }

        public bool HasProperty(string name) => values.ContainsKey(name);

        public void SetTexture(string name, Texture value) => values[name] = value;

        public Texture GetTexture(string name) => values.TryGetValue(name, out object v) ? v as Texture : null;
    }

    public class MaterialPropertyBlock
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public MaterialPropertyBlock()
        {
        }

        internal MaterialPropertyBlock(MaterialPropertyBlock source)
        {
            CopyFrom(source);
        }

        internal void CopyFrom(MaterialPropertyBlock source)
        {
            values.Clear();
            if (source != null)
            {
                foreach (var pair in source.values)
                {
                    values[pair.Key] = pair.Value;
                }
            }
        }

        public void SetVector(string name, Vector4 value) => values[name] = value;

        public Vector4 GetVector(string name) => values.TryGetValue(name, out object v) ? (Vector4)v : default;
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
        public static Rendering.RenderPipelineAsset renderPipeline { get; set; }
    }
}

namespace UnityEngine.Rendering
{
    public class RenderPipelineAsset : ScriptableObject
    {
    }

    public static class GraphicsSettings
    {
        public static RenderPipelineAsset defaultRenderPipeline { get; set; }
    }
}
