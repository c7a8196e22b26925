// Stand-in of the app's web view window (Baidu.Vuplex): it keeps the URL asked for; nothing is rendered.
using System;
using UnityEngine;

namespace Baidu.Vuplex
{
    public class CommonWebView : MonoBehaviour
    {
        public string url;
        public Action closeClickEvent;

        public void LoadUrl(string url)
        {
            this.url = url;
        }
    }
}
