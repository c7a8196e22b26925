namespace Hotfix.Standard.UI
{
    /// <summary>
    /// 下载状态
    /// </summary>
    public enum DownLoadStatus
    {
        DEFAULT = -1,
        PAUSE = 0, // 暂停
        DOWNLOAD = 1, // 下载
        WAIT = 2, // 等待
        FAIL = 3, // 下载失败
        SUCCESS = 4, // 下载完成
        ASK = 5, // 请下载
        ACTIVE = PAUSE, // 暂停,进度置灰
        COMPLETED = SUCCESS, // 无状态的已存记录
    }

    /// <summary>
    /// 下载相关信息
    /// </summary>
    public enum DownLoadMsg
    {
        BTN_AFFIRM_DELETE,//确认删除
        BTN_GOTO, //重新下载
        BTN_TASK_PAUSE, //下载任务暂停 
        ADD_DOWNLOAD_TASK,//向任务列表增加一个下载任务 
        TASK_INFO_MODIFY, //更改任务状态 
        DOWNLOAD_TRIGGER,//下载开始
        DOWNLOAD_SUCCESS,//下载完成
        DOWNLOAD_FAIL,//下载失败
        DOWNLOAD_WAIT,//下载等待
        DOWNLOAD_CANCEL,//下载取消
        ZONE_DOWNLOADING,//区域下载中
        DOWNLOAD_SUCCESS_ID,//区域下载成功
        DELETE_ITEM,//删除下载内容
    }
}
