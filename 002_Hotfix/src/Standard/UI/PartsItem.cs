/*
 * List item for a part name: SetData copies the part's name into both labels, and SetSelected
 * shows exactly one of them, the selected label when selected and the normal label otherwise.
 */
using Baidu.Meta.MCK.Config;
using Baidu.Meta.MCK.Config.Define.Avatar;
using Baidu.Meta.MCK.Config.Protocol;
using UnityEngine;
using UnityEngine.UI;

namespace Hotfix.Standard.UI
{
    public class PartsItem : ItemBase
    {
        private Text _selectedText;
        private Text _normalText;

        public override void Awake()
        {
            _selectedText = BaseMono.ExtralDatas[0].parama.GetComponent<Text>();
            _normalText = BaseMono.ExtralDatas[1].parama.GetComponent<Text>();
        }

        public override void SetData(ZData data)
        {
            base.SetData(data);
            // data must be a CharacterPartData; any other type makes the cast null and the next
            // line throws.
            var partData = data as CharacterPartData;
            _selectedText.text = partData.partName;
            _normalText.text = partData.partName;
        }

        public override void SetSelected(bool selected)
        {
            base.SetSelected(selected);
            _selectedText.gameObject.SetActive(selected);
            _normalText.gameObject.SetActive(!selected);
        }
    }
}
