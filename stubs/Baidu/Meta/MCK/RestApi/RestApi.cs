// Stand-in of the app's RestApi module: server addresses (settings pointing at this machine) and the HTTP clients, which make real requests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using UnityEngine;

namespace Baidu.Meta.MCK.RestApi.Protocol
{
    /// <summary>The game's server addresses. Every domain is the setting <see cref="GAME_SERVER"/> (environment variable GAME_SERVER, default http://127.0.0.1:8090).</summary>
    public static class HttpProtocol
    {
        public static string GAME_SERVER { get; set; } = Setting("GAME_SERVER", "http://127.0.0.1:8090");
        public static string S3_ENDPOINT { get; set; } = Setting("S3_ENDPOINT", "http://127.0.0.1:4569");

        public static string CUSTOM_BUSINESS_DOMAIN => GAME_SERVER;
        public static string VRFE_DOMAIN => GAME_SERVER;
        public static string SHOP_DOMAIN => GAME_SERVER;

        public static string GETCONFIG_URL => GAME_SERVER + "/config/get";
        public static string VERSION_UPDATE => GAME_SERVER + "/version/update";
        public static string INVITE_CODE_BIND => GAME_SERVER + "/invite/bind";
        public static string GIFT_CENTER_URL => GAME_SERVER + "/gift/center";
        public static string SHELL_ACTIVE => GAME_SERVER + "/shell/active";
        public static string ACTIVITY_LIST_URL => GAME_SERVER + "/activity/list";
        public static string MAP_NAVI_URL => GAME_SERVER + "/map/navi";
        public static string CUSTOM_DEVELOP_ASSETS_AK_SK_URL => GAME_SERVER + "/develop/assets/aksk";
        public static string GET_RESOURCE_LIST_BY_PROJECT_NAME => GAME_SERVER + "/develop/resource/list";
        public static string MATERIAL_BOSTOKEN_URL => GAME_SERVER + "/material/bostoken";
        public static string MATERIAL_BOSTOKEN_SCENE_CONFIG_URL => GAME_SERVER + "/material/bostoken/sceneconfig";
        public static string MATERIAL_UPLOAD_URL => GAME_SERVER + "/material/upload";
        public static string MATERIAL_UPLOAD_PHOTO_URL => GAME_SERVER + "/material/upload/photo";
        public static string MATERIAL_LIST_URL => GAME_SERVER + "/material/list";
        public static string MATERIAL_DETAIL_URL => GAME_SERVER + "/material/detail";
        public static string MATERIAL_DELETE_URL => GAME_SERVER + "/material/delete";
        public static string MATERIAL_SHARE_URL => GAME_SERVER + "/material/share";
        public static string MATERIAL_SHARE_LIST_URL => GAME_SERVER + "/material/share/list";
        public static string MATERIAL_SHARE_DETAIL_URL => GAME_SERVER + "/material/share/detail";
        public static string MATERIAL_SHARE_DELETE_URL => GAME_SERVER + "/material/share/delete";

        private static string Setting(string name, string fallback)
        {
            var v = System.Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(v) ? fallback : v.TrimEnd('/');
        }
    }

    public delegate void HttpCallBack(string message);

    /// <summary>The app's HTTP client: real requests, results handed back on the frame loop.</summary>
    public static class HttpClient
    {
        internal static readonly System.Net.Http.HttpClient Client = new System.Net.Http.HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public static void Get(string url, Dictionary<string, string> query, Action<string> onSuccess, Action<string> onError)
        {
            if (query != null && query.Count > 0)
            {
                url += (url.Contains("?") ? "&" : "?") + string.Join("&", query.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")));
            }
            Request(url, "GET", null, null, (code, text) => (code >= 200 && code < 300 ? onSuccess : onError)?.Invoke(text));
        }

        public static void Post(string url, string body, Action<string> onSuccess, Action<string> onError, int retry = 0) =>
            Request(url, "POST", body, null, (code, text) => (code >= 200 && code < 300 ? onSuccess : onError)?.Invoke(text));

        /// <summary>Sends the request in the background and hands (status, body or error) to the frame loop.</summary>
        internal static System.Threading.Tasks.Task Request(string url, string method, string body, Dictionary<string, string> headers, Action<int, string> done, Action<Dictionary<string, string>> responseHeaders = null)
        {
            Debug.Log($"[app] http {method} {url}");
            return EngineLoop.Background(async () =>
            {
                int code;
                string text;
                Dictionary<string, string> got = new Dictionary<string, string>();
                try
                {
                    using var request = new HttpRequestMessage(new HttpMethod(string.IsNullOrEmpty(method) ? "GET" : method.ToUpperInvariant()), url);
                    if (body != null && request.Method != HttpMethod.Get)
                    {
                        request.Content = new StringContent(body, Encoding.UTF8, "application/json");
                    }
                    if (headers != null)
                    {
                        foreach (var h in headers)
                        {
                            if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value))
                            {
                                request.Content ??= new StringContent("");
                                request.Content.Headers.Remove(h.Key);
                                request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                            }
                        }
                    }
                    using var response = await Client.SendAsync(request).ConfigureAwait(false);
                    code = (int)response.StatusCode;
                    text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    foreach (var h in response.Headers.Concat(response.Content.Headers))
                    {
                        got[h.Key] = string.Join(",", h.Value);
                    }
                }
                catch (Exception e)
                {
                    code = -1;
                    text = e.Message;
                }
                EngineLoop.Post(() =>
                {
                    responseHeaders?.Invoke(got);
                    done?.Invoke(code, text);
                });
            });
        }
    }

    /// <summary>The REST helper of the app: a coroutine that makes the request and calls back with the result.</summary>
    public static class RestApiManager
    {
        public static IEnumerator _http(string url, string method, string param, Dictionary<string, string> headers,
            Action<long, Dictionary<string, string>, string> onSuccess, Action<long, string> onError, int retry = 0, bool vrCookie = false)
        {
            bool finished = false;
            int status = 0;
            string text = null;
            Dictionary<string, string> got = null;
            HttpClient.Request(url, method, param, headers, (c, t) =>
            {
                status = c;
                text = t;
                finished = true;
            }, h => got = h);
            while (!finished)
            {
                yield return null;
            }
            if (status >= 200 && status < 300)
            {
                onSuccess?.Invoke(status, got, text);
            }
            else
            {
                onError?.Invoke(status, text);
            }
        }

        /// <summary>A request signature: the SHA-256 of method and URL, hex encoded.</summary>
        public static string GetSignature(string url, string method)
        {
            using var sha = System.Security.Cryptography.SHA256.Create();
            return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes((method ?? "").ToUpperInvariant() + "\n" + url)).Select(b => b.ToString("x2")));
        }
    }

    public class EncodedImage
    {
        public string astc;
    }

    /// <summary>A material of the user (photo, video, voice) as the material server describes it.</summary>
    public class UserMaterial
    {
        public string material_id;
        public int material_type;
        public string list_img_url;
        public string thumb_img_url;
        public string thumbnail_img_url;
        public string detail_img_url;
        public string play_url;
        public EncodedImage thumb_img_encoded;
    }

    public class UserMaterialDetail : UserMaterial { }

    /// <summary>The common answer of the game's HTTP servers.</summary>
    public class BasicHttpResponse
    {
        public int code;
        public string message;
        public Newtonsoft.Json.Linq.JToken data;
    }

    public class UserActivityList : BasicHttpResponse { }

    public class RadioLinkResponse : BasicHttpResponse { }

    public class UserMaterialList
    {
        public List<UserMaterial> list = new List<UserMaterial>();
    }

    public class UserMaterialListResponse
    {
        public int code;
        public UserMaterialList data;
    }

    public class UserMaterialDetailResponse
    {
        public int code;
        public UserMaterialDetail data;
    }

    public class UserMaterialUploadResponse
    {
        public int code;
        public UserMaterialDetail data;
    }

    /// <summary>A file of the developer's project.</summary>
    public class DevelopMaterial
    {
    }

    public class DevelopMaterialListResponse
    {
        public int code;
        public string message;
        public DevelopMaterial[] data;
    }
}
