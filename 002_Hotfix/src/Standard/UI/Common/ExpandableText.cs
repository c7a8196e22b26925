/*
 * A text box that shows a short preview of a long string and lets the user expand it to full
 * length and pack it again. SetText stores the full text and builds the preview by removing
 * control separators and cutting the result to 50 characters. Expanding and packing both swap the
 * displayed text, toggle the ContentSizeFitter, show the matching button and force the parent
 * vertical layout to rebuild. Components are looked up lazily, so SetText works even before Awake.
 */
using System.Linq;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using UnityEngine;
using UnityEngine.UI;

namespace Hotfix.Standard.UI.Common
{
    // 个人卡片用的可展开文本框
    public class ExpandableText : XRBehaviour
    {
        private Text _contentText;
        private Button _expandButton;
        private Button _packButton;
        private RectTransform _rectTransform;
        private ContentSizeFitter _contentSizeFitter;
        private VerticalLayoutGroup _layoutGroup;
        private string _fullLengthString;
        private string _packedLengthString;
        /// <summary>
        /// ProcXRPrarams replaces this initial value with the RectTransform's size at setup.
        /// Packing restores that size.
        /// </summary>
        private Vector2 _originalSizeDelta = new Vector2(929, 66);
        
        public override void OnDestroy()
        {
        }
        
        public override void Awake()
        {
            ProcXRPrarams();
            _expandButton.onClick.AddListener(ExpandRectTransform);
            _packButton.onClick.AddListener(PackRectTransform);
        }

        private void ProcXRPrarams()
        {
            _contentText = Utils.Get(0, this).GetComponent<Text>();
            _expandButton = Utils.Get(1, this).GetComponent<Button>();
            _packButton = Utils.Get(2, this).GetComponent<Button>();
            _rectTransform = base.gameObject.GetComponent<RectTransform>();
            _contentSizeFitter = base.gameObject.GetComponent<ContentSizeFitter>();
            // The parent must carry a VerticalLayoutGroup. RefreshLayout uses it to reposition
            // siblings when this box changes height.
            _layoutGroup = BaseMono.transform.parent.gameObject.GetComponent<VerticalLayoutGroup>();
            
            //默认不显示收起按钮
            _packButton.gameObject.SetActive(false);
            // The fitter starts off so the box keeps its fixed packed size. It is enabled only
            // while the text is expanded.
            _contentSizeFitter.enabled = false;
            _originalSizeDelta = _rectTransform.sizeDelta;
        }

        public void SetText(string content)
        {
            if (_contentText == null)
            {
                ProcXRPrarams();
            }
            // The preview is rebuilt only when the content changes, but the box is repacked on
            // every call.
            if (_fullLengthString != content)
            {
                _fullLengthString = content;
                char[] separators = new char[] { '\n', '\t', '\r', (char)0x000C, (char)0x000B };
                string[] parts = content.Split(separators, System.StringSplitOptions.RemoveEmptyEntries);
                // Trim removes only the separators, so spaces survive. For example, "a\n b\tc"
                // splits into "a", " b" and "c", which join to "a bc".
                string result = string.Join("", parts.Select(part => part.Trim(separators)));
                _packedLengthString = Utils.TrimStringWithCharacterCntConstraint(result, 50, "...");
            }
            PackRectTransform();
        }

        private void showButtonExclusive( bool isUnderExpandStatus )
        {
            // Text of 50 characters or fewer shows neither button. The length is measured on the
            // full string, which still includes the control characters that the preview drops.
            if(_fullLengthString.Length > 50)
            {
                Utils.SetActive(_expandButton, !isUnderExpandStatus);
                Utils.SetActive(_packButton, isUnderExpandStatus);
            }
            else
            {
                Utils.SetActive(_expandButton, false);
                Utils.SetActive(_packButton, false);
            }
            
        }

        private void ExpandRectTransform()
        {
            if (_contentText == null)
            {
                ProcXRPrarams();
            }
            _contentText.text = _fullLengthString;
            _contentSizeFitter.enabled = true;
            showButtonExclusive(true);
            RefreshLayout();
        }

        private void PackRectTransform()
        {
            if (_contentText == null)
            {
                ProcXRPrarams();
            }
            _contentText.text = _packedLengthString;
            _contentSizeFitter.enabled = false;
            _rectTransform.sizeDelta = _originalSizeDelta;
            showButtonExclusive(false);
            RefreshLayout();
        }

        private void RefreshLayout()
        {
            if (_layoutGroup == null)
            {
                ProcXRPrarams();
            }
            _layoutGroup.CalculateLayoutInputVertical();
            _layoutGroup.SetLayoutVertical();
            
            // The box is rebuilt before its parent, so the parent picks up the box's new height.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_rectTransform);
            LayoutRebuilder.ForceRebuildLayoutImmediate(BaseMono.transform.parent.GetComponent<RectTransform>());
        }
    }
}
