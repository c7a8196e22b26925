/*
 * Applies an array of textures to the renderers listed in ExtralDatas, pairing them by index.
 */
using Baidu.VR.Zion.DeveloperTool.ILRuntimeAddition;
using UnityEngine;

namespace Hotfix.Standard.UI
{
    public class PhotoFrameMark : XRBehaviour
    {

        public override void Awake()
        {

        }

        /// <summary>
        /// 设置相框数据
        /// </summary>
        /// <param name="data"></param>
        public void SetPhotoFrameTexture(Texture2D[] data)
        {
            if (data == null) return;
            // Only the shorter of the two lengths is used, e.g. 4 slots and 2 textures set slots 0
            // and 1 and leave slots 2 and 3 as they were; Renderer.material gives each renderer
            // its own material instance.
            var count = Mathf.Min(BaseMono.ExtralDatas.Count, data.Length);
            for(var i = 0; i < count; i++)
            {
                var node = BaseMono.ExtralDatas[i].parama.gameObject;
                var mat = node.GetComponent<Renderer>().material;
                mat.SetTexture("_MainTex", data[i]);
            }
        }
    }
}
