/*
 * Scrolls a message strip left each frame, wraps it back to the right once it passes the left
 * edge, and destroys the host object after the third wrap. Start takes three child references from
 * BaseMono.ExtralDatas by index and applies the optional icon and the text. A coroutine then
 * replaces the placeholder text width with the measured one. Update relies on the values Start
 * sets.
 */
using Baidu.VR.Zion.Internal;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using UnityEngine;
using System.Collections;

namespace Hotfix.Standard.UI.Bracelet
{
    public class VR_MarqueePupWindow : XRBehaviour
    {
        private GameObject _messageObj;
        private Image _iconImage;
        private Text _messageContent;
        
        public float duration;
        public string message;
        public Sprite iconSprite;
        private float speed;
        private float textLength;
        private int loopTime;

        public override void Start()
        {
            speed = 200.0f;
            textLength = 1000;
            loopTime = 0;
            // ExtralDatas needs at least three entries, in this order: the scrolling container,
            // the icon and the text.
            _messageObj = BaseMono.ExtralDatas[0].parama.gameObject;
            _iconImage = BaseMono.ExtralDatas[1].parama.GetComponent<Image>();
            _messageContent = BaseMono.ExtralDatas[2].parama.GetComponent<Text>();

            // Without a sprite, the icon object keeps whatever active state it already had.
            if (iconSprite != null)
            {
                _iconImage.sprite = iconSprite;
                _iconImage.gameObject.SetActive(true);
            }

            BaseMono.transform.localEulerAngles = new Vector3(0, 0, 0);
            BaseMono.transform.localScale = Vector3.one;
            _messageContent.text = message;
            // The width is read after a delay so the new text can be laid out first; until then
            // the 1000 placeholder is used.
            StartCoroutine(GetTextLength());
        }

        public override void Update()
        {
            if(_messageObj == null) return;
            
            _messageObj.transform.localPosition += speed * Time.deltaTime * Vector3.left;
            // For a width of 1000 the threshold is -1435; the 1680 jump then puts x near 245.
            if (_messageObj.transform.localPosition.x <= -textLength - 435)
            {
                _messageObj.transform.localPosition += new Vector3( 680 + textLength, 0, 0);
                loopTime++;
            }
            
            // loopTime becomes 3 on the third wrap, which triggers the destroy.
            if (loopTime > 2)
            {
                UnityEngine.Object.Destroy(BaseMono.gameObject);
            }
        }

        private IEnumerator GetTextLength()
        {
            yield return new WaitForSeconds(0.5f);
            textLength = _messageContent.GetComponent<RectTransform>().rect.width;
        }
    }
}
