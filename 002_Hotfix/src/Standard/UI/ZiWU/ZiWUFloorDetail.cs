/*
 * Drives one row of the floor list: Awake binds the floor text, name text and button from
 * Utils.Get slots 0 to 2, SetData fills them from a ZiWUFloorData, and a click sends OnClose and
 * then OnSend carrying that same data.
 */
using Baidu.Meta.MCK.Config.Define.ZiWU;
using Baidu.Meta.MCK.MetaCore;
using UnityEngine;
using UnityEngine.UI;

namespace Hotfix.Standard.UI.ZiWU
{
    public class ZiWUFloorDetail : Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviour
    {
        protected Button button;
        protected Text floorText;
        protected Text nameText;
        protected string transferCode;
        protected ZiWUFloorData data;
        
        public override void Awake()
        {
            floorText = Utils.Get(0, this).GetComponent<Text>();
            nameText = Utils.Get(1, this).GetComponent<Text>();
            button = Utils.Get(2, this).GetComponent<Button>();

            // Clearing listeners first leaves exactly one ClickBtn handler even if Awake runs
            // again.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(ClickBtn);
        }

        protected void ClickBtn()
        {
            Baidu.Meta.MCK.MetaCore.Utils.Send(ZiWUMsg.OnClose.ToString());
            Baidu.Meta.MCK.MetaCore.Utils.Send(ZiWUMsg.OnSend.ToString(), data);
        }

        public void SetData(ZiWUFloorData _data)
        {
            data = _data;
            nameText.text = data.showName;
            // Prefixes '#' so the string parses as an HTML color; this writes back into the shared
            // data object, so a second SetData with it adds nothing.
            if (!_data.ShowNameColor.StartsWith("#")) _data.ShowNameColor = "#"+data.ShowNameColor;
            Color color = Color.white;
            ColorUtility.TryParseHtmlString(data.ShowNameColor, out color);
            // Alpha is forced to 1 so the name is opaque whatever alpha the string held.
            color.a = 1;
            nameText.color = color;
            // Uses ShowFloorIndexStr when set, else the number; e.g. floorIndex 3 with an empty
            // string shows "3".
            if (string.IsNullOrEmpty(data.ShowFloorIndexStr))
            {
                floorText.text = data.floorIndex.ToString();
            }
            else
            {
                floorText.text = data.ShowFloorIndexStr + "";
            }
        }
    }
}
