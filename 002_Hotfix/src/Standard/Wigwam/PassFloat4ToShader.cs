/*
 * Pushes a `Vector4` into the "_AntiDistortionParams" shader property of one `MeshRenderer`. Awake
 * finds the renderer on the GameObject of the component stored in the first `BaseMono.ExtralDatas`
 * entry and subscribes to "ChangeShaderParams". Each message's Data is cast to `Vector4` and
 * applied through a `MaterialPropertyBlock`. OnDestroy removes the listener.
 */
using com.ootii.Messages;
using Baidu.VR.Unity;
using System;
using UnityEngine;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;

namespace Hotfix.Standard.Wigwam
{
    public class PassFloat4ToShader : XRBehaviour
    {
        Vector4 InputSizeAndNotDistortSize = Vector4.zero;
        string[] InputSizeAndNotDistortSizeStrings;
        MeshRenderer renderer;
        /// <summary>
        /// One block is reused for every update, setting a per-renderer override without changing
        /// the shared material.
        /// </summary>
        private MaterialPropertyBlock props = new MaterialPropertyBlock();
        public override void Awake()
        {
            renderer = ((Component)BaseMono.ExtralDatas[0].parama).gameObject.GetComponent<MeshRenderer>();
            MessageDispatcher.AddListener("ChangeShaderParams", OnRecieveChangeShaderParams);
        }

        public override void OnDestroy()
        {
            MessageDispatcher.RemoveListener("ChangeShaderParams", OnRecieveChangeShaderParams);
        }

        public void OnRecieveChangeShaderParams(IMessage rMessage)
        {
            // Data must hold a boxed Vector4, or the cast throws. This local shadows the field of
            // the same name, so the field is not updated here.
            Vector4 InputSizeAndNotDistortSize = (Vector4)rMessage.Data;
            setSwitchResolutionShader(InputSizeAndNotDistortSize);
        }

        public void setSwitchResolutionShader(Vector4 InputSizeAndNotDistortSize)
        {
            props.SetVector("_AntiDistortionParams", InputSizeAndNotDistortSize);
            renderer.SetPropertyBlock(props);
        }

        private void getInputSizeAndNotDistortSize(string inStr)
        {
            // Parses BaseMono.OtherData as at least four comma-separated floats. For example,
            // "1920,1080,0.5,0.5" gives (1920, 1080, 0.5, 0.5).
            InputSizeAndNotDistortSizeStrings = BaseMono.OtherData.Split(',');
            for (int i = 0; i < 4; i++)
            {
                InputSizeAndNotDistortSize[i] = float.Parse(InputSizeAndNotDistortSizeStrings[i]);
            }
        }
    }
}
