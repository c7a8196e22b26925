/*
 * Connection states numbered 0 to 5, with None as the zero default.
 */
namespace Hotfix.Standard
{
	public enum NetworkStatus
	{
        None = 0,

        LoginSuccess = 1,

        Connected = 2,

        Reconnecting = 3,

        ReconnectSussess = 4,

        Disconnected = 5
    }
}
