// Stand-in of the app's built-in avatar module (Baidu.Meta.MCK.BuiltinAvatar): its configuration.
using Baidu.Meta.MCK.Config;

namespace Baidu.Meta.MCK.BuiltinAvatar
{
    public class BuiltinAvatarConfigManager : ModuleConfigManager
    {
    }
}
