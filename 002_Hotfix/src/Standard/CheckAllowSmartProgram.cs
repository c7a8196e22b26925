/*
 * Reads the keyAllowSmartProgram cloud-control entry and stores its "allowSmartProgram" boolean in
 * the GlobalData singleton, with false as the fallback.
 */
using System;
using Baidu.APPFramework;
using Baidu.Meta.MCK.CloudController.Protocol;
using Baidu.Meta.MCK.MetaCore;
using Baidu.VR;
using Baidu.VR.LitJson;
using static Baidu.Meta.MCK.MetaCore.GlobalConfig;

namespace Hotfix.Standard
{
    public class CheckAllowSmartProgram : CheckMainProcess {
        public CheckAllowSmartProgram()
        {
            var cloudControllerManager = ServiceManager.Get<ICloudControllerManager>();
            cloudControllerManager.GetCloudControl(keyAllowSmartProgram, (message) =>
            {
                // The flag is raised before any parsing, so it is set even when the message is
                // empty or the JSON is malformed.
                m_isDone = true;

                // Resetting to false first means an empty message, a parse exception or a missing
                // key all leave the setting off.
                Singleton<GlobalData>.Instance.AllowSmartProgram = false;
                if (!string.IsNullOrEmpty(message))
                {
                    try
                    {
                        var ld = JsonMapper.ToObject(message);
                        Singleton<GlobalData>.Instance.AllowSmartProgram = ld.GetValue("allowSmartProgram", false);
                    }
                    catch (Exception)
                    {
                       
                    }
                }
            });
        }
    }
}
