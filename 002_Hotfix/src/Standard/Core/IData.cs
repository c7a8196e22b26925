/*
 * Lets an object expose and replace the ZData it carries.
 */
using Baidu.Meta.MCK.Config.Protocol;

namespace Hotfix.Standard.Core
{
    public interface IData
    {
        ZData data { get; set; }
    }
}
