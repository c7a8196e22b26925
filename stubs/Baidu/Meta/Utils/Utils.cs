// Stand-in of Baidu.Meta.Utils: the remote procedure calls the app supports.
namespace Baidu.Meta.Utils
{
    public enum RpcType { GetRiskJson, GetEnvironment, SetEnvironment, Http, StartDownload, StopDownload, CheckUpdate, RemoveCache, CheckUserName }
}
