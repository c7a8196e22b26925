// Stand-in of the RestApi module's request helpers (Protocol.HttpProtocol domains) and its AI chat platform types.
namespace Baidu.Meta.MCK.RestApi.Request
{
    /// <summary>The request protocol: its HttpProtocol hands on the server domains of <see cref="Baidu.Meta.MCK.RestApi.Protocol.HttpProtocol"/>.</summary>
    public static class Protocol
    {
        public static class HttpProtocol
        {
            public static string CUSTOM_BUSINESS_DOMAIN => Baidu.Meta.MCK.RestApi.Protocol.HttpProtocol.CUSTOM_BUSINESS_DOMAIN;
            public static string VRFE_DOMAIN => Baidu.Meta.MCK.RestApi.Protocol.HttpProtocol.VRFE_DOMAIN;
            public static string SHOP_DOMAIN => Baidu.Meta.MCK.RestApi.Protocol.HttpProtocol.SHOP_DOMAIN;
        }
    }
}

namespace Baidu.Meta.MCK.RestApi.AIChat
{
    public enum PlatformType { PC = 0, VR = 1, Mobile = 2 }
}
