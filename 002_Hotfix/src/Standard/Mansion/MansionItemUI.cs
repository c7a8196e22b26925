/*
 * Shows one mansion entry in a list row. Awake binds the background image and label from
 * ExtralDatas slots 0 and 1, and SetData stores the data through the base class and puts its
 * project_name into the label.
 */
using UnityEngine;
using UnityEngine.UI;
using ZionData = Baidu.VR.LitJson.JsonData;
using XRBehaviour = Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviour;

using Baidu.VR.LitJson;
using Baidu.VR;
using Baidu.VR.Zion;

using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.MetaEntrance;
using Hotfix.Core;
using Baidu.Meta.MCK.UI;
using Hotfix.Standard.UI;
using Baidu.Meta.MCK.Config.Define;
using Baidu.Meta.MCK.Config.Protocol;

namespace Hotfix.Standard.Mansion
{
    public class MansionItemUI : ItemBase
    {
        Image m_bg;
        Text m_text;

        public override void SetData(ZData data)
        {
            base.SetData(data);
            // Every data object handed to this row must be a MansionItem, because the cast throws
            // InvalidCastException for any other type.
            MansionItem item = (MansionItem)data;
            m_text.text = item.project_name;

        }

        public override void Awake()
        {
            m_bg = BaseMono.ExtralDatas[0].parama.GetComponent<Image>();
            m_text = BaseMono.ExtralDatas[1].parama.GetComponent<Text>();
        }
    }
}
