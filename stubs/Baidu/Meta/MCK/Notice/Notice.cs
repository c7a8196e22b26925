// Stand-in of the app's Notice module: fetches the notice from the game server.
using System;
using Baidu.Meta.MCK.RestApi.Protocol;

namespace Baidu.Meta.MCK.Notice
{
    public static class NoticeMessage
    {
        public static string NOTICE_URL => HttpProtocol.GAME_SERVER + "/notice";
        public static void GetNotice(Action<string> onSuccess, Action<string> onError) => HttpClient.Get(NOTICE_URL, null, onSuccess, onError);
    }
}
