// Stand-in of the app's infinite (big world) map module: its message names.
namespace Baidu.Meta.MCK.InfiniteMap
{
    public enum InfiniteMapMessage
    {
        AllLayersLoaded,
    }
}
