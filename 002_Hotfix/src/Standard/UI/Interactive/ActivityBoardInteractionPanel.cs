/*
 * Panel with a single details button. Pressing it calls SetState(true), which drives the
 * interactive object and then hides the button. Start leaves the button showing by calling
 * OnSetState(false).
 */
using Hotfix.Standard.NPC;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using UnityEngine;
using UnityEngine.UI;

namespace Hotfix.Standard.UI.Interactive
{
    class ActivityBoardInteractionPanel : BaseInteractionPanel
    {
        public Button vierDetailBtn;

        public override void Start()
        {
            vierDetailBtn = BaseMono.ExtralDatas[0].parama.GetComponent<Button>();
            vierDetailBtn.onClick.AddListener(() =>
            {
                SetState(true);
            });
            OnSetState(false);
        }
        public override void OnSetState(bool isOn)
        {
            vierDetailBtn.gameObject.SetActive(!isOn);
        }
    }
}
