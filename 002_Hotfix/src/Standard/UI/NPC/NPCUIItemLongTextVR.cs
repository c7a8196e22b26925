/*
 * Shows an NPC's long text in VR in two stages. InitData fills the text and shows only the next
 * button; pressing it hides that button and reveals the detail object. Closing, from the close
 * button or from NameLook when the NPC is outside its valid interaction area, reports the LongText
 * dialog as ended to NPCUIManager and collapses the detail again.
 */
using Hotfix.Standard.NPC;
using Hotfix.Standard.NPC.Data;
using UnityEngine;
using UnityEngine.Events;
using Baidu.Meta.MCK.UI.Protocol;
using Baidu.Meta.MCK.UI;
using Baidu.Meta.MCK.MetaCore;
using Baidu.APPFramework.Utility;

using UnityEngine.UI;
namespace Hotfix.Standard.UI.NPC
{
    public class NPCUIItemLongTextVR : NPCUIItemBase
    {
        /// <summary>
        /// 数据拼接
        /// </summary>
        Text _showTxt;
 
        Button _next;
        Button _close;
        GameObject _showDetailObj;
        public override void Awake()
        {
            base.Awake();
            // ExtralDatas slots 0 to 3 must hold the next button, text, close button and detail
            // object, in that order.
            _next = BaseMono.ExtralDatas[0].parama.GetComponent<Button>();
            _showTxt = BaseMono.ExtralDatas[1].parama.GetComponent<Text>();
            _close = BaseMono.ExtralDatas[2].parama.GetComponent<Button>();
            _showDetailObj = BaseMono.ExtralDatas[3].parama.gameObject;
            _close.onClick.AddListener(Close);
            _next.onClick.AddListener(GoToNext);
        }
        public override void InitData(NPCObject npc, System.Object obj)
        {
            base.InitData(npc, obj);
            // On the VR platform the canvas renders with the main camera. If this object has no
            // Canvas, the method returns before nowNPC, the text and the detail state are set.
            if (DllMain.curPlatform == PlatformPath.VR)
            {
                var canvas = this.GetComponent<Canvas>();
                if (canvas == null) return;
                canvas.worldCamera = Camera.main;
            }
            nowNPC = npc;
            var info = npc.Info;
            DialogueInfo diaInfo = obj as DialogueInfo;
            _showTxt.text = diaInfo.text;
            ShowDetail(false);
        }
        public override Vector3 BubbleHightOffset { get; set; } = new Vector2(0, 0);
        private void Close()
        {
            if (nowNPC == null) return;
            LoggerUtils.Log($"{this} Close VR  nowNPC.info.id= {nowNPC.Id}  ");
            NPCUIManager.Inst.NPCDialogueDeneration(nowNPC, EnDialogType.LongText);
            // Collapsing here means the next showing starts from the next button. nowNPC is kept,
            // so NameLook can still read it.
            ShowDetail(false);
        }
        public void GoToNext()
        {
            ShowDetail(true);
        }
        private void ShowDetail(bool bshow)
        {
            // The next button and the detail object are always in opposite states.
            _next.gameObject.SetActive(!bshow);
            _showDetailObj.SetActive(bshow);
        }
        public override void NameLook()
        {
            base.NameLook();
            if (!nowNPC.IsInValidInteractArea)
            {
                Close();
            }
        }
    }
}
