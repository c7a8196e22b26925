// ReSharper disable once CheckNamespace
namespace Hotfix.Standard.UI.Settings
{
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading;
    using System.Threading.Tasks;
    using UnityEngine;
    using UnityEngine.UI;
    using Baidu.VR.Zion.Internal.ILRuntimeAddition;
    using Baidu.VR.LitJson;
    using Baidu.VR;
    using Baidu.APPFramework.Utility;
    using Utils = Hotfix.Standard.Utils;

    /// <summary>
    /// Shows a QR code image fetched from a remote generator. The HTTP request runs on a worker
    /// thread, and the image is applied on the main thread.
    /// </summary>
    class GiftCenterPC : XRBehaviour
    {
        Image QRImg;
        bool _ini = false;
        Thread _thread = null;
        bool _isQRImgOK = false;

        /// <summary>
        /// Looks up the target Image once, from slot 0, and caches it. ShowQRCode calls this before
        /// anything can touch QRImg.
        /// </summary>
        private void _iniObj()
        {
            if (_ini) return;

            QRImg = Utils.Get(0, this).GetComponent<Image>();
            _ini = true;
        }

        public override bool OnUIEventListener(string EventType, GameObject go)
        {
            if (EventType == "Close")
            {
                Utils.Close(BaseMono.gameObject);
            }
            // "Close" closes the panel, and every event is still passed on to the base handler.
            return base.OnUIEventListener(EventType, go);
        }

        public void Show()
        {
            // Each call starts a new thread. Nothing here stops or joins an earlier one.
            _thread = new Thread(GetQRCode);
            _thread.Start();
        }

        private void GetQRCode()
        {
            // The request body holds a source string plus QR rendering parameters. base64_en asks
            // for the image back as a base64 string.
            JsonData JDepage = new JsonData();
            JDepage["src_str"] = "https://vr.example/product/app";
            JDepage["force"] = 1;

            JsonData JDep = new JsonData();
            JDep["base64_en"] = 1;
            JDep["qrcode_level"] = "H";
            JDep["qrcode_border"] = 1;
            JDep["qrcode_module"] = 4;
            JDep["qrcode_version"] = 1;
            JDep["logo_url"] = "https://cdn.example/qrcode/logos/logo.jpg";
            JDep["qrcode_ratio"] = 29;
            JDepage["parameters"] = JDep;

            string json_data = JsonMapper.ToJson(JDepage);
            var jsongcontent = new StringContent(json_data);
            jsongcontent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            HttpClient httpClient = new HttpClient();
            // Blocks on .Result. This is acceptable only because it runs on the worker thread, not
            // Unity's main thread.
            HttpResponseMessage response = httpClient.PostAsync("http://qrcode.example/qrcode/api/v1/qrcode/genqrcode", jsongcontent).Result;

            if (response.IsSuccessStatusCode)
            {
                Task<string> resposeStr = response.Content.ReadAsStringAsync();

                JsonData respose_json_object = JsonMapper.ToObject(resposeStr.Result);
                JsonData respose_out_data;

                if (respose_json_object.TryGetValue("data", out respose_out_data) == true)
                {
                    // Texture2D, Sprite and Image must be touched on Unity's main thread, so the
                    // conversion is queued there via Loom.
                    Loom.QueueOnMainThread(() =>
                    {
                        string base64Str = respose_out_data["base64_str"].ToString();
                        Texture2D tex = Utils.Base64StringToTexture(base64Str);
                        Sprite sp = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                        QRImg.sprite = sp;
                        // Set only after the sprite is applied. A failed request leaves it false,
                        // so the next ShowQRCode retries.
                        _isQRImgOK = true;
                    });
                }
                else
                {
                    LoggerUtils.LogError("genqrcode json is error: " + resposeStr.Result);
                }
            }
            else
            {
                LoggerUtils.LogError("genqrcode error: " + response);
            }
        }

        public void ShowQRCode()
        {          
            _iniObj();

            // Fetches only if no image has been applied yet. A call made while a request is still
            // in flight starts another fetch.
            if (!_isQRImgOK)
            {
                Show();
            }
        }
    }
}
