/*
 * Posts the device model, channel id and app version to the version-update endpoint as soon as it
 * is constructed. It reports completion through IsDone and keepWaiting, so a coroutine can yield
 * on it until a reply or a failure arrives. On success the reply is parsed into Vd, and its error
 * code and message are copied out. On failure only ErrorMessage is set, and ErrorCode keeps its
 * initial -1.
 */
using Baidu.Meta.MCK.Config.Define;
using Baidu.Meta.MCK.Config.Protocol;
using Baidu.Meta.MCK.RestApi.Protocol;
using Baidu.VR;
using Baidu.VR.LitJson;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Hotfix.Standard.UI
{
    public class RequestVersionDataHandle : ZionBaseYieldInstruction
    {
        public VersionData Vd;

        public string ErrorMessage;
        public int ErrorCode = -1;

        public RequestVersionDataHandle()
        {
            JsonData json = new JsonData();
            json["device"] = Singleton2<Baidu.APPFramework.Native.DeviceInterface>.Instance.GetSystemModel();
            json["channel_id"] = Zion.Instance.MainConfig.GetConfig<MainConfig>().channelID;
            json["version"] = Singleton2<Baidu.APPFramework.Native.DeviceInterface>.Instance.GetAppVersion();

            HttpClient.Post(HttpProtocol.VERSION_UPDATE, JsonMapper.ToJson(json),
                (message) =>
                {
                    Vd = new VersionData();
                    Vd.ParseJson(message);
                    ErrorCode = Vd.ErrorCode;
                    ErrorMessage = Vd.Message;
                    // m_isDone is set last in the success path, so a waiter that sees completion
                    // finds Vd, ErrorCode and ErrorMessage already filled.
                    m_isDone = true;
                }, (message) =>
                {
                    m_isDone = true;
                    ErrorMessage = message;
                }, 3);
        }

        public override bool IsDone()
        {
            return m_isDone;
        }

        public override bool keepWaiting
        {
            get { return !m_isDone; }
        }

        public override void Update()
        {
        }
    }
}
