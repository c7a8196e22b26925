using Baidu.APPFramework.Utility;

namespace Hotfix.DataUpload
{
    public class AvatarCreateUploadParam
    {
        public bool IsFirstCreate = false;
        public AvatarCreateType CreateType = AvatarCreateType.TYPE_NORMAL;

        /// <summary>
        /// Only CreateType is reset; IsFirstCreate keeps its value.
        /// </summary>
        public void Reset()
        {
            CreateType = AvatarCreateType.TYPE_NORMAL;
            LoggerUtils.Log("捏人上报数据重置", "DataUpload", LoggerUtils.Colour.Cyan);
        }
    }
}
