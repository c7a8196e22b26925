// Stand-in of the app's World module: the platforms, the server's definitions of client functions and message names.
namespace Baidu.Meta.MCK.World
{
    public enum Platform { PC = 0, XR = 1, Mobile = 2 }
}

namespace Baidu.Meta.MCK.World.Protocol.Defines
{
    /// <summary>A function the server offers on an object (for example a transfer), triggered by a "#TriggerType Name" request.</summary>
    public class ClientFunction
    {
        public string Type = "";
        public string Name = "";
        public string TriggerType = "";
        public string TriggerParam = "";
        public string Param = "";
        public string Desc = "";
        public string Action = "";
        public string ActionParam = "";
        public string ShowParams = "";
        public string WhiteList = "";
    }

    public static class Defines
    {
        public const string NPC_Wigwam = "NPC_Wigwam";
    }
}
