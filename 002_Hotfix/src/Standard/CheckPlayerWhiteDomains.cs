/*
 * Reads the keyCloudWhiteDomains cloud-control entry and, when its "whiteDomains" field is a JSON
 * array, copies each element's text into GlobalData.PlayerWhiteDomains.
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
    public class CheckPlayerWhiteDomains : CheckMainProcess {
        public CheckPlayerWhiteDomains()
        {
            var cloudControllerManager = ServiceManager.Get<ICloudControllerManager>();
            cloudControllerManager.GetCloudControl(keyCloudWhiteDomains, (message) =>
            {
                // The flag is set before parsing, so the check counts as finished even on empty or
                // malformed input.
                m_isDone = true;
                if (!string.IsNullOrEmpty(message))
                {
                    try
                    {
                        var ld = JsonMapper.ToObject(message);
                        JsonData whiteDomains = ld.GetValue("whiteDomains");
                        // There is no reset here, so a non-array field, an empty message or a
                        // parse exception leaves the previous PlayerWhiteDomains in place.
                        if (whiteDomains.IsArray)
                        {
                            var count = whiteDomains.Count;
                            string[] domains = new string[count];
                            for (int i = 0; i < count; ++i)
                            {
                                var jsonData = whiteDomains[i];
                                // Each element goes through ToString, so a non-string entry such
                                // as a number is kept as its text rather than skipped.
                                domains[i] = jsonData.ToString();
                            }
                            // The array is published only after every element has been converted,
                            // so an exception inside the loop leaves the old list untouched.
                            Singleton<GlobalData>.Instance.PlayerWhiteDomains = domains;
                        }
                    }
                    catch (Exception)
                    {
                       
                    }
                }

            });
        }
    }
}
