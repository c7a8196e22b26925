/*
 * Lists the kinds of avatar creation, numbered 0 to 3 in declaration order.
 */
namespace Hotfix.DataUpload
{
    public enum AvatarCreateType
    {
        TYPE_NORMAL = 0,
        TYPE_PTA,
        TPYE_RANDOM,
        TPYE_TEMPLATE,
    };
}
