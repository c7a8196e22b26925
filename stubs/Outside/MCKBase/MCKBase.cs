// Stand-in of the app's MCKBase layer: the world SDK's server clock and the synced object types.
using System;

namespace MCKBase.Compatibility
{
    public class WorldSDK
    {
        public static WorldSDK Instance { get; } = new WorldSDK();

        // Server time in milliseconds since 1970; the stand-in server runs on this machine's clock.
        public ulong GetSvrTimestamp()
        {
            return (ulong)DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }
    }
}

namespace MCKBase.Proto.GameObject
{
    public enum EnumGameObjectType
    {
        UI
    }
}
