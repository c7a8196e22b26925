using Baidu.APPFramework.Utility;

namespace Hotfix.DataUpload
{
    public class DataUploadMngr : Hotfix.Standard.Singleton<DataUploadMngr>
    {
        public AvatarCreateUploadParam AvatarParam = new AvatarCreateUploadParam();

        public void UpdataAvatarData(AvatarCreateUploadParam param)
        {
            // First creation is reported as "1", any other as "2".
            string firstCreate = param.IsFirstCreate ? "1" : "2";
            string createType = "";
            // Only PTA ("1") and random ("2") get a code; any other type is sent as an empty
            // string.
            if (param.CreateType == AvatarCreateType.TYPE_PTA)
            {
                createType = "1";
            }
            else if (param.CreateType == AvatarCreateType.TPYE_RANDOM)
            {
                createType = "2";
            }
            LoggerUtils.Log(string.Format("创建通行证，是否首次创建：{0}：{1},创建类型:{2}", param.IsFirstCreate, firstCreate, param.CreateType), "DataUpload", LoggerUtils.Colour.Cyan);
            DllMain.ReportAvatar("2", "", firstCreate, createType);
        }
    }
}
