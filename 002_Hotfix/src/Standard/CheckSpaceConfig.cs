/*
 * Fetches a space's configuration over HTTP GET and fills a SpaceConfig in place. The empty object
 * is published as curInfo and GlobalData.CurSpaceConfig before the request, so readers hold the
 * same instance that Init fills later. m_isDone is set on every response, even failures, which
 * leaves the config uninitialised.
 */
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.Config;
using Baidu.Meta.MCK.MetaCore;
using Baidu.VR;
using Baidu.VR.LitJson;
using UnityEngine;

namespace Hotfix.Standard
{
    public class CheckSpaceConfig : CheckMainProcess
    {
        public static SpaceConfig curInfo; 
        public CheckSpaceConfig(string spaceid)
        {
            curInfo = new SpaceConfig();
            Singleton<GlobalData>.Instance.CurSpaceConfig = curInfo;

            Core.InternalRpc.Http(HotfixHttpProtocol.GetSpaceConfig(spaceid), "GET", "", (int errorCode, string message) =>
            {
                // This is set before any checks, so an HTTP error, a nonzero code or a parse
                // exception still completes the step.
                m_isDone = true;
                if (errorCode == 0)
                {
                    try
                    {
                        JsonData userInfoListData = JsonMapper.ToObject(message);
                        // A missing "code" defaults to -1, which is treated as failure.
                        int code = userInfoListData.GetValue("code", -1);
                        if (code == 0)
                        {
                            if(userInfoListData.TryGetValue("data", out var jsonData)  && jsonData != null)
                            {
                                curInfo.Init(jsonData);
                            }
                        }
                    }
                    catch (System.Exception e)
                    {
                        LoggerUtils.LogError("NpcInfo ProcFromHttp Exception:" + e);
                    }
                }
            });
        }
    }
}
