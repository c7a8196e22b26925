/*
 * Builds the floor selection panel. Awake binds the row prefab, close button and two rect
 * transforms from Utils.Get slots 0 to 3 and makes the close button send OnClose. Start clears
 * showRect, instantiates one ZiWUFloorDetail row per entry in ZiWUUIManager.Inst.datas and records
 * a starting position. OnEnable moves the list back to that position each time the panel is shown.
 */
using System.Collections.Generic;
using Baidu.Meta.MCK.Config.Define.ZiWU;
using Baidu.Meta.MCK.MetaCore;
using UnityEngine;
using UnityEngine.UI;

namespace Hotfix.Standard.UI.ZiWU
{
    public class ZiWUPanel : Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviour
    {
        protected GameObject floorDetailPrefab;
        protected Button closeBtn;
        protected RectTransform showPanel;
        protected RectTransform showRect;
        protected Vector2 initialPosition;
        
        public override void Awake()
        {
            base.Awake();
            floorDetailPrefab = Utils.Get(0, this).gameObject;
            closeBtn = Utils.Get(1, this).GetComponent<Button>();
            showPanel = Utils.Get(2, this).GetComponent<RectTransform>();
            showRect = Utils.Get(3, this).GetComponent<RectTransform>();

            closeBtn.onClick.AddListener(() =>
            {
                Baidu.Meta.MCK.MetaCore.Utils.Send(ZiWUMsg.OnClose.ToString());
            });
        }

        public override void Start()
        {
            List<ZiWUFloorData> datas = ZiWUUIManager.Inst.datas;
            Utils.DestoryAllChild(showRect);
            for (int i = 0; i < datas.Count; i++)
            {
                var floor = GameObject.Instantiate(floorDetailPrefab, showRect).GetComponent<ZiWUFloorDetail>();
                floor.SetData(datas[i]);
            }
            // Starting position is half the panel's height downward; e.g. a showPanel 400 high
            // puts the list at y = -200.
            initialPosition = new Vector2(0,-showPanel.sizeDelta.y/2f);
            showRect.localPosition = initialPosition;
        }

        public override void OnEnable()
        {
            base.OnEnable();
            showRect.localPosition = initialPosition;
        }

        public void RegisterMsg()
        {

        }

    }
}
