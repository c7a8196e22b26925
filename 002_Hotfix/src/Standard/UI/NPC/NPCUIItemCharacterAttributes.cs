/*
 * Shows the header floating above an NPC, with name, job title and title icon, and forwards clicks
 * on it to the NPC. The NameLook override runs on the base class's repeating timer. When the NPC
 * is missing, inactive or farther than its Distance, the header is hidden. Otherwise it is placed
 * at the NPC's head plus BubbleHightOffset, and in the outer 5 units of that range only the small
 * title icon shows instead of the detail block. IsIgnoreTween holds these updates back while the
 * title icon loads.
 */
using Baidu.APPFramework.Utility;
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

namespace Hotfix.Standard.UI.NPC
{
    /// <summary>
    /// 角色属性信息(声誉,职位，名字)，以及判断进入交互的文本显示与隐藏
    /// </summary>
    public class NPCUIItemCharacterAttributes : NPCUIItemBase
    {

        private Image hightIcon;
        private Image hightSmallIcon;
        private Image typeOfWork;
        private Text rolenName;
        private Text workName;
        TeleportEventListener tlpEvent;
        public override void Awake()
        {
            base.Awake();
            // The prefab's ExtralDatas must follow this order: 0 job image, 1 job text, 2 title
            // icon, 3 name text, 4 click listener, 5 small title icon.
            typeOfWork = BaseMono.ExtralDatas[0].parama.GetComponent<Image>();
            workName = BaseMono.ExtralDatas[1].parama.GetComponent<Text>();
            hightIcon = BaseMono.ExtralDatas[2].parama.GetComponent<Image>();
            rolenName = BaseMono.ExtralDatas[3].parama.GetComponent<Text>();
            tlpEvent = BaseMono.ExtralDatas[4].parama.GetComponent<TeleportEventListener>();
            hightSmallIcon = BaseMono.ExtralDatas[5].parama.GetComponent<Image>();
            detaiObj = typeOfWork.transform.parent.gameObject;
            // Paired with the unsubscribe in OnDestroy.
            tlpEvent.onTriggerClick += ClickClickBtn;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            tlpEvent.onTriggerClick -= ClickClickBtn;
        }

        private void ClickClickBtn(Teleport.GazeType obj)
        {
            if (nowNPC == null) return;
            nowNPC.OnClicked(0);
        }

        public override void InitData(Standard.NPC.NPCObject npc, object obj)
        {
            base.InitData(npc, obj);
            // Stays true until the title icon has loaded. A failed load leaves it true, so
            // NameLook keeps this item's visibility unchanged.
            IsIgnoreTween = true;
            var info = npc.Info;
            Utils.SetActive(hightIcon, true);
            hightIcon.enabled = false;
            hightSmallIcon.enabled = false;
            // The title icon object ends inactive. NameLook decides later whether to show it.
            Utils.SetActive(hightIcon, false);
            if (!String.IsNullOrEmpty(info.title_icon))
            {
                InternalAddressable.LoadAssetAsync<Sprite>(info.title_icon).Completed += (AsyncOperationHandle<Sprite> result) =>
                {
                    if (result.Status != AsyncOperationStatus.Succeeded)
                    {
                        LoggerUtils.LogError("NPC NPCUIItemCharacterAttributes info.title_icon=" + info.title_icon);

                    }
                    else
                    {
                        Utils.SetActive(hightIcon, true);

                        if (hightIcon != null)
                        {
                            hightIcon.enabled = true;
                            hightIcon.sprite = result.Result;
                        }
                        if (hightSmallIcon != null)
                        {
                            hightSmallIcon.enabled = true;
                            hightSmallIcon.sprite = result.Result;
                        }

                        // The sprite is assigned while the icon object is active, then the object
                        // is deactivated again. Distance decides its visibility from then on.
                        Utils.SetActive(hightIcon, false);
                        IsIgnoreTween = false;
                    }
                };
            }
            else
            {
                IsIgnoreTween = false;
            }
            if (String.IsNullOrEmpty(info.title))
            {
                typeOfWork.gameObject.SetActive(false);
            }
            else
            {
                typeOfWork.gameObject.SetActive(true);
                workName.text = info.title;
            }
            rolenName.text = info.name;
        }

        private bool IsValidInteractArea
        {
            get
            {
                if (nowNPC == null || !nowNPC.isActiveAndEnabled) return false;
                // Without a Player the distance check is skipped and the area counts as valid.
                if (Player != null)
                {
                    Vector3 pos = Player.position;
                    if (Vector3.Distance(pos, nowNPC.transform.position) > nowNPC.Distance)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        GameObject detaiObj;

        public override void NameLook()
        {
            base.NameLook();
            // Facing still happens in base.NameLook. Only the visibility and position update is
            // skipped.
            if (IsResting) return;
            if (IsIgnoreTween) return;
            if (!IsValidInteractArea)
            {
                ShowOrHideGameobject(false);
            }
            else
            {
                ShowOrHideGameobject(true);
                InitPosition();
                // With Distance 20, a player 17 units away sees only the icon (17 > 15), while at
                // 10 units the detail block shows.
                bool bshowIcon = Player != null && Vector3.Distance(Player.position, nowNPC.transform.position) > nowNPC.Distance - 5f;
                detaiObj.SetActive(!bshowIcon);
                Utils.SetActive(hightIcon, bshowIcon);
            }
        }

        private void InitPosition()
        {
            // Falls back to the NPC's own position when it has no head transform.
            transform.position = nowNPC?.Head_position == null ? nowNPC.transform.position : nowNPC.Head_position.position;
            transform.localScale = Vector3.one;
            // The offset is added in local space after the scale is reset. This class keeps the
            // base default of (0,10).
            Vector3 a = transform.localPosition;
            a = a + BubbleHightOffset;
            transform.localPosition = a;
        }
    }


}
