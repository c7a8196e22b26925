/*
 * Sends photo-wall analytics. Report copies id, style and pic from WallFrameMgr's current photo
 * frame info into a PersonalPhotoFrameReport, serializes it to JSON and passes it to
 * DllMain.ReportPhotoFrame together with the action code.
 */
using Baidu.APPFramework.Utility;
using Baidu.VR;
using Hotfix.Standard.UI.Interactive;
using Newtonsoft.Json;

namespace Hotfix.Standard.UI
{
    public class WallFrameDataReport
    {
        public static int Action_Inter = 1;
        public static int Action_Save = 2;
        public static int Action_Editor = 3;
        public static int Action_ExitInter = 4;

        /// <summary>
        /// 照片墙数据上报
        /// </summary>
        /// <param name = "action" > 上报action[1-进入照片墙空间 2-打造完成保存 3-进入编辑页/后置场景 4-退出编辑页/后置场景]</param>
        /// <param name="sourceType">上报source类型[1-个人 2-其他 3-广场 4-搜索 5-推荐]</param>
        public static void Report(int action, int sourceType = 1)
        {
            // CurPhotoFrameInfo must be set before reporting, because its fields are read without
            // a check.
            PersonalPhotoFrameInfo info = WallFrameMgr.Inst.CurPhotoFrameInfo;
            PersonalPhotoFrameReport reportData = new PersonalPhotoFrameReport();
            //端类型
            reportData.sourceType = sourceType;
            //照片墙样式id
            reportData.id = info.id;
            //照片墙样式
            reportData.style = info.style;
            reportData.pic = info.pic;

            string jsonReport = JsonConvert.SerializeObject(reportData);
            LoggerUtils.Log("ReportData json:" + jsonReport, "WallFrameDataReport");
            // The action is sent as its decimal string. For example, Action_Inter sends "1", with
            // sourceType defaulting to 1.
            DllMain.ReportPhotoFrame(action.ToString(), jsonReport);
        }
    }
}
