/*
 * Sit and stand panel for chair 40. The sit button calls SetState(true) and the stand button calls
 * SetState(false). OnSetState shows only the button for the opposite action, so a seated player
 * sees only stand. The panel also subscribes to the shared close message and hides when it is
 * sent.
 */
using Hotfix.Standard.NPC;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using UnityEngine;
using UnityEngine.UI;

namespace Hotfix.Standard.UI.Interactive
{
    /// <summary>
    /// 40号桌子椅子面板
    /// </summary>
    public class Chair40InteractionPanel : BaseInteractionPanel
    {
        // 坐下按钮
        public Button DoBtn;
        // 起身按钮
        public Button UndoBtn;

        public override void Start()
        {
            RegisterCloseEvent();
            DoBtn = BaseMono.ExtralDatas[0].parama.GetComponent<Button>();
            UndoBtn = BaseMono.ExtralDatas[1].parama.GetComponent<Button>();
            DoBtn.onClick.AddListener(() =>
            {
                SetState(true);
            });
            UndoBtn.onClick.AddListener(() =>
            {
                SetState(false);
            });
            // Starts in the standing state, with only the sit button showing.
            OnSetState(false);
        }
        public override void OnSetState(bool isOn)
        {
            DoBtn.gameObject.SetActive(!isOn);
            UndoBtn.gameObject.SetActive(isOn);
        }
    }
}
