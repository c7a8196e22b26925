/*
 * Shows a localized download count on this object's Text, or clears the text when the count is
 * zero or less. Awake fills it from GetNewCount and subscribes to TASK_INFO_MODIFY. OnEnable and
 * that message refill it from GetDownloadCount, and OnDestroy unsubscribes.
 */
using UnityEngine;
using Baidu.VR;
using UnityEngine.UI;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using Baidu.Meta.MCK.MetaCore;

namespace Hotfix.Standard.UI
{
    public class VRSettingTipInfo : XRBehaviour
    {
        public override void Awake()
        {
            _text = BaseMono.gameObject.GetComponent<Text>();
            RefreshUI(Singleton<ZoneDownload_UIManager>.Inst.GetNewCount());
            DownLoadMsg.TASK_INFO_MODIFY.ToString().OnReceive(_onRefresh);
        }

        public override void OnEnable()
        {
            RefreshUI(Singleton<ZoneDownload_UIManager>.Inst.GetDownloadCount());
        }

        public override void OnDestroy()
        {
            DownLoadMsg.TASK_INFO_MODIFY.ToString().BeRemoved(_onRefresh);
        }

        /// <summary>
        /// Example: a count of 3 gives the ZoneDownload_Setting1 text with 3, and a count of 0
        /// clears the text.
        /// </summary>
        public void RefreshUI(int cnt)
        {
            if (cnt > 0)
            {
                _text.text = Utils.GetText("ZoneDownload_Setting1", cnt);
            }
            else
            {
                _text.text = "";
            }
        }

        private void _onRefresh(com.ootii.Messages.IMessage rMessage)
        {
            RefreshUI(Singleton<ZoneDownload_UIManager>.Inst.GetDownloadCount());
        }

        private Text _text;
    }
}
