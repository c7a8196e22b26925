/*
 * Replaces a UI Text's content with its localized string, keeping the text found on the first
 * Awake or OnEnable as the lookup key and re-applying Localization.Get to that stored key on each
 * later call.
 */
using UnityEngine;
using UnityEngine.UI;
using Baidu.Meta.MCK.MetaCore;

namespace Hotfix.Standard.UI
{
    class LocalizationHelper : Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviour
    {
        public override void Awake()
        {
            if (!_ini)
            {
                _key = BaseMono.GetComponent<Text>().text;
                _ini = true;
            }
            BaseMono.GetComponent<Text>().text = Localization.Get(_key);
        }
        public override void OnEnable()
        {
            if (!_ini)
            {
                _key = BaseMono.GetComponent<Text>().text;
                _ini = true;
            }
            BaseMono.GetComponent<Text>().text = Localization.Get(_key);
        }
        private string _key = "";
        /// <summary>
        /// Guards the key capture so already-localized text is never reused as a key.
        /// </summary>
        private bool _ini = false;
        
    }
}
