/*
 * Shows an NPC's long text on mobile together with its name and title. It closes through the close
 * button, or when NameLook finds the NPC outside its valid interaction area. Closing pops the
 * BaseUI and then tells NPCUIManager that the LongText dialog for that NPC has ended.
 */
using Hotfix.Standard.NPC;
using Hotfix.Standard.NPC.Data;
using UnityEngine;
using UnityEngine.Events;
using Baidu.Meta.MCK.UI.Protocol;
using Baidu.Meta.MCK.UI;
using Baidu.Meta.MCK.MetaCore;

using UnityEngine.UI;
namespace Hotfix.Standard.UI.NPC
{
    public class NPCUIItemLongText: NPCUIItemBase
    {
        /// <summary>
        /// 数据拼接
        /// </summary>
        Text _showTxt;
        /// <summary>
        /// npc名字
        /// </summary>
        Text _name;
        /// <summary>
        /// npc工作室
        /// </summary>
        Text _workName;
        //关闭按钮
        Button _close;
        public override void Awake()
        {
            base.Awake();
            // ExtralDatas slots 0 to 3 must hold the name text, title text, body text and close
            // button, in that order.
            _name = BaseMono.ExtralDatas[0].parama.GetComponent<Text>();
            _workName = BaseMono.ExtralDatas[1].parama.GetComponent<Text>();
            _showTxt = BaseMono.ExtralDatas[2].parama.GetComponent<Text>();
            _close = BaseMono.ExtralDatas[3].parama.GetComponent<Button>();
            _close.onClick.AddListener(Close);
        }
        public override void InitData(NPCObject npc, System.Object obj)
        {
            base.InitData(npc, obj);
            var info = npc.Info;
            DialogueInfo diaInfo = obj as DialogueInfo;
            _showTxt.text = diaInfo.text;
            _name.text = info.name;
            _workName.text = info.title;
            // Puts the body text back at its anchored origin, undoing any offset left from an
            // earlier showing.
            _showTxt.rectTransform.anchoredPosition = Vector2.zero;
        }
        public override Vector3 BubbleHightOffset { get; set; } = new Vector2(0, 0);
        public void Close()
        {
            // Without an NPC or a BaseUI component, nothing is closed or reported.
            if (nowNPC == null) return;
            BaseUI nowShowBaseUINPC = this.GetComponent<BaseUI>();
            if (nowShowBaseUINPC == null) return;
            Utils.ClosePop(nowShowBaseUINPC);
            NPCUIManager.Inst.NPCDialogueDeneration(nowNPC, EnDialogType.LongText);
        }
        public override void NameLook()
        {
            // Only an active panel is closed.
            if (!nowNPC.IsInValidInteractArea && this.gameObject.activeInHierarchy)
            {
                Close();
            }

        }
    }
}
