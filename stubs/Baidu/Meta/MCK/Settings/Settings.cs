// Stand-in of the app's Settings module: the wait for the name-creation step and the settings adaptor interface.
using System;
using UnityEngine;

namespace Baidu.Meta.MCK.Settings
{
    /// <summary>Waits for the name-creation window: a blank placeholder handed to the callback on the next frame.</summary>
    public class CheckCreateName : CustomYieldInstruction
    {
        private bool done;

        public CheckCreateName(Action<GameObject> loaded)
        {
            EngineLoop.Post(() =>
            {
                loaded?.Invoke(GameObject.Placeholder("CreateName"));
                done = true;
            });
        }

        public override bool keepWaiting => !done;
    }
}

namespace Baidu.Meta.MCK.Settings.Adaptor
{
    public interface ISettingsServiceAdaptor : Baidu.Meta.MCK.MetaCore.Adaptor.IAdaptor { }
}
