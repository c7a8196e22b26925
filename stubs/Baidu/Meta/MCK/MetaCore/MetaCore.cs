// Stand-in of the app's MetaCore module: singletons, global data, message helpers, localisation and player controllers.
using System;
using System.Collections.Generic;
using com.ootii.Messages;
using DG.Tweening;
using UnityEngine;

namespace Baidu.Meta.MCK.MetaCore
{
    /// <summary>One instance per type, shared with the app's other singletons.</summary>
    public class Singleton<T> where T : class
    {
        public static T Inst => (T)Baidu.VR.SingletonStore.Get(typeof(T), false);
        public static T Instance() => Inst;
    }

    /// <summary>The message helpers of MetaCore, handed on to the dispatcher.</summary>
    public static class Utils
    {
        public static void OnReceive(string name, MessageHandler handler, bool immediate = false) => MessageDispatcher.AddListener(name, handler, immediate);
        public static void BeRemoved(string name, MessageHandler handler, bool immediate = false) => MessageDispatcher.RemoveListener(name, handler, immediate);
        public static void BeRemoved(string name, bool immediate) => MessageDispatcher.RemoveListener(name, immediate);
        public static void Send(string name, object data = null, float delay = 0f) => MessageDispatcher.SendMessageData(name, data, delay);
        public static void Send(string name, float delay) => MessageDispatcher.SendMessageData(name, null, delay);

        /// <summary>Runs the action once the given seconds have passed, as a tween sequence that can be killed or completed.</summary>
        public static DG.Tweening.Sequence InvokeDelay(float seconds, Action action) =>
            DG.Tweening.DOTween.Sequence().AppendInterval(seconds).AppendCallback(() => action?.Invoke());
    }

    public static class Timer
    {
    }

    public class Lang
    {
        public static Lang Instance { get; } = new Lang();
        public Dictionary<string, string> Texts { get; } = new Dictionary<string, string>();
        public string FormatString(string key, params object[] args) => Texts.TryGetValue(key, out var t) ? string.Format(t, args) : key;
    }

    public class Localization
    {
        // The app's text table; the one text here is the version label the start-up steps format.
        public static Dictionary<string, string> Texts { get; } = new Dictionary<string, string> { ["WaitPanelVersion"] = "版本号:{0}" };
        public static bool Exists(string key) => Texts.ContainsKey(key);
        public static string Get(string key) => Texts.TryGetValue(key, out var t) ? t : key;
    }

    /// <summary>The keys of the app's cloud control settings.</summary>
    public static class GlobalConfig
    {
        public const string keyAllowSmartProgram = "allowSmartProgram";
        public const string keyCloudWhiteDomains = "cloudWhiteDomains";
    }

    public enum EnumPlatformType { PC, VR, MRC, Mobile }

    /// <summary>The signed-in account.</summary>
    public class AccountInfo
    {
        public bool isLogin;
        public string name = "";
        public string icon = "";
    }

    public class GlobalData
    {
        public static GlobalData Instance => Baidu.VR.Singleton<GlobalData>.Instance;

        public AccountInfo AccountInfo { get; set; } = new AccountInfo();
        public PlayerInfo Me { get; set; } = new PlayerInfo();
        public bool IsLogin { get; set; }
        public bool IsAnonymousLogin { get; set; }
        public bool IsRestartFromAnonymous { get; set; }
        public bool AllowSmartProgram { get; set; }
        public bool CloudPhone { get; set; }
        public bool Flutter { get; set; }
        public bool MetaStack { get; set; }
        public long CoinXirang { get; set; }
        public object CurSpaceConfig { get; set; }
        public object MainConfig { get; set; }
        public UnityEngine.Rendering.RenderPipelineAsset Urp { get; set; } = ScriptableObject.CreateInstance<UnityEngine.Rendering.RenderPipelineAsset>();
        public string[] PlayerWhiteDomains { get; set; } = new string[0];
        public List<Entrance> EntranceList { get; } = new List<Entrance>();
        public Dictionary<string, object> Role { get; } = new Dictionary<string, object>();
        public EnumPlatformType Platform { get; set; } = EnumPlatformType.PC;
        public string vr_account_id { get; set; } = "";
        public string vr_token { get; set; } = "";
        public Space CurSpace { get; set; } = new Space();
        public WorldInfo CurWorld { get; set; } = new WorldInfo();

        public Space GetCurSpace() => CurSpace;
        public ulong GetCurSpaceId() => CurSpace.id;
        public WorldInfo GetCurWorld() => CurWorld;
        public ulong GetCurWorldId() => CurWorld.id;
        public long GetCurrentTime() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        /// <summary>Raises a core event: a <see cref="Message.CoreEvent"/> sent as "NewCoreEvent" (or "NewInternalCoreEvent").</summary>
        public static void SendCoreEvent(string type, object data = null, bool isInternal = false)
        {
            var e = new Message.CoreEvent { type = type, data = data };
            MessageDispatcher.SendMessageData(isInternal ? "NewInternalCoreEvent" : "NewCoreEvent", e, 0f);
        }
    }

    public class PlayerInfo
    {
        public ulong NetworkId { get; set; }
        public string HashId { get; set; } = "";
        public string name { get; set; } = "";
        public string faces { get; set; } = "";
        public string transfiguration { get; set; } = "";
        public ulong AvatarStaticId { get; set; }
        public bool IsOnVehicle { get; set; }
        public NetworkAvatar Avatar { get; set; }

        /// <summary>The appeal number of the player (its network id).</summary>
        public bool GetNAppealNO(out long appealNo)
        {
            appealNo = (long)NetworkId;
            return true;
        }
    }

    public class Space
    {
        public ulong id;
        public string name = "";
        public bool isInternal;
        public bool isPersonal;
        /// <summary>The legacy content format of the space ("" for the current one).</summary>
        public string content = "";
    }

    public class WorldInfo
    {
        public ulong id;
        public string name = "";
        public ulong bigWorldSpaceId;
        public Space[] spaces = new Space[0];
    }

    /// <summary>An entrance of the start page (title, icon, state).</summary>
    public class Entrance
    {
        public int state;
        public string title = "";
        public string tips = "";
        public string tipDesc = "";
        public bool braceletTips;
        public float iconWidth;
        public string iconNormal = "";
        public string iconVrNormal = "";
        public string iconHover = "";
        public string iconPressed = "";
        public bool posIsSet;
        public bool dirIsSet;
        public Vector3 pos;
        public Vector3 dir;
        public float radius;
    }

    public class LocalCacheTools
    {
        public static LocalCacheTools Instance { get; } = new LocalCacheTools();

        /// <summary>Calls back next frame with a blank sprite named after the URL.</summary>
        public void LoadSprite(string url, Action<int, Sprite> callback) => EngineLoop.Post(() =>
        {
            Sprite sprite = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero);
            sprite.name = url;
            callback?.Invoke(0, sprite);
        });
        public void LoadTexture2D(string url, Action<int, Texture2D> callback) => EngineLoop.Post(() => callback?.Invoke(0, new Texture2D(2, 2)));

        /// <summary>Downloads the file into the local cache and calls back 0 with its path, or the request's failure code.</summary>
        public void LoadFilePath(string url, Action<int, string> callback)
        {
            var request = UnityEngine.Networking.UnityWebRequest.Get(url);
            request.SendWebRequest().completed += _ =>
            {
                if (request.error != null)
                {
                    callback?.Invoke(Math.Max(1, (int)request.responseCode), null);
                    return;
                }
                string name = Convert.ToHexString(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(url)));
                string path = System.IO.Path.Combine(Application.persistentDataPath, "LocalCache", name + System.IO.Path.GetExtension(url.Split('?')[0]));
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
                System.IO.File.WriteAllBytes(path, request.downloadHandler.data);
                callback?.Invoke(0, path);
            };
        }
        public void ReleaseSprite(string url) { }
    }

    public class PlayerJoystickController : MonoBehaviour
    {
        public enum UserInteractionOperationSet { Ui, Keyboard, Joystick }

        public Joystick moveJoystick;
        public float moveJoystickLimit = 0.1f;
        public bool UiPlayerMoveEnabled { get; set; } = true;
        public bool CanRefreshRot { get; set; }
        public bool CanAlongWall { get; set; }
        public Vector3 TargetRotForward { get; set; } = Vector3.forward;
        public HashSet<UserInteractionOperationSet> OperationSets { get; } = new HashSet<UserInteractionOperationSet> { UserInteractionOperationSet.Ui };

        public bool IsContainOperationSet(UserInteractionOperationSet set) => OperationSets.Contains(set);
        public void SetPlayerForward(Vector3 forward) => TargetRotForward = forward;
        public void FixPlayerPosition() { }
    }

    /// <summary>An on-screen or physical joystick: its axes are set by whoever drives the input.</summary>
    public class Joystick : MonoBehaviour
    {
        public float Horizontal { get; set; }
        public float Vertical { get; set; }
    }

    public class FixedJoystick : Joystick { }

    public class VrPhysicalJoystick : Joystick { }

    /// <summary>The third-person camera rig of the player.</summary>
    public class PlayerThirdCamera : MonoBehaviour
    {
        public bool RotLerp;
        public float rotationX;
        public float rotationY;
        public Camera GetThirdCamera() => GetComponentInChildren<Camera>() ?? Camera.main;
    }

    public class PlayerSetting
    {
        public static PlayerSetting Instance { get; } = new PlayerSetting();
        public static bool NeedHand { get; private set; }
        public static void inputMode(bool needHand) => NeedHand = needHand;
        public Vector3 position { get; set; }
        public Vector3 rotation { get; set; }
        public void SetPlayerFeetAndLookDir(Vector3 feet, Vector3 look)
        {
            position = feet;
            rotation = look;
        }
    }

    public class AtlasManager
    {
        public enum IconSprite { user_icon, icon_discountCoupon_Big1 }

        public static AtlasManager Instance { get; } = new AtlasManager();
        public Sprite GetIconSprite(IconSprite icon) => GetIconSprite(icon.ToString());
        public Sprite GetIconSprite(string name)
        {
            Sprite sprite = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero);
            sprite.name = name;
            return sprite;
        }
        public Texture2D GetIconTexture(IconSprite icon) => new Texture2D(2, 2);
        public void SetIconSprite(UnityEngine.UI.Image img, IconSprite icon) => SetIconSprite(img, icon.ToString());
        public void SetIconSprite(UnityEngine.UI.Image img, string name)
        {
            if (img != null)
            {
                img.sprite = GetIconSprite(name);
            }
        }
    }

    public class AudioEffectPlayer
    {
        public static AudioEffectPlayer Instance { get; } = new AudioEffectPlayer();
        public List<string> Played { get; } = new List<string>();

        /// <summary>Records the effect and calls back on the next frame (no audio output).</summary>
        public void PlayEffect(string name, Action onEnd)
        {
            Played.Add(name);
            if (onEnd != null)
            {
                EngineLoop.Post(onEnd);
            }
        }
    }

    /// <summary>The in-app web view: records the cookies and pages asked for.</summary>
    public class UniWebViewHandler
    {
        public List<(string domain, string cookie)> Cookies { get; } = new List<(string, string)>();
        public List<string> LoadedUrls { get; } = new List<string>();
        public void SetCookie(string domain, string cookie) => Cookies.Add((domain, cookie));
        public void LoadUrl(string url) => LoadedUrls.Add(url);
    }

    public class FPSCounter
    {
        public static FPSCounter Inst { get; } = new FPSCounter();
        public float CurrentFPS { get; private set; }
        public string CurrentFPSText => ((int)CurrentFPS).ToString();
        public void Update() => CurrentFPS = Time.unscaledDeltaTime > 0 ? 1f / Time.unscaledDeltaTime : 0f;
    }

    public static class XRPlatform
    {
        public const int VR = 1;
    }

    /// <summary>Returns pooled objects: a released object is hidden and kept for reuse.</summary>
    public static class PoolManager
    {
        public static List<GameObject> Released { get; } = new List<GameObject>();

        public static void ReleaseObject(GameObject go)
        {
            if (go != null)
            {
                go.SetActive(false);
                Released.Add(go);
            }
        }
    }

    /// <summary>Textures downloaded from the web, kept by address.</summary>
    public class WebTextureCache
    {
        public static WebTextureCache Instance { get; } = new WebTextureCache();
        private readonly Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();

        public Texture2D GetTexture2D(string uri, UnityEngine.Networking.UnityWebRequest request)
        {
            if (!textures.TryGetValue(uri, out var t))
            {
                t = new Texture2D(2, 2);
                var bytes = request?.downloadHandler?.data;
                if (bytes != null)
                {
                    t.LoadImage(bytes);
                }
                textures[uri] = t;
            }
            return t;
        }

        public Texture2D GetTexture2D(string uri, byte[] bytes, Vector2Int size, TextureFormat format)
        {
            if (!textures.TryGetValue(uri, out var t))
            {
                t = new Texture2D(size.x, size.y, format, false);
                textures[uri] = t;
            }
            return t;
        }

        public void Release(string uri) => textures.Remove(uri);
    }

    public static class ComMain
    {
        public static bool IsVR { get; set; }
    }

    public static class ClientManager
    {
        public static int JoystickInits { get; private set; }
        public static int NaviInits { get; private set; }
        public static void InitCompatibilityPlayerJoystickController() => JoystickInits++;
        public static void InitCompatibilityPlayerNaviController() => NaviInits++;
    }

    /// <summary>The analytics client: records what is uploaded.</summary>
    public class DataAnalysis
    {
        private static readonly DataAnalysis instance = new DataAnalysis();
        public static DataAnalysis Get() => instance;
        public string UUID { get; set; } = Guid.NewGuid().ToString("N");
        public List<System.Collections.Hashtable> Uploads { get; } = new List<System.Collections.Hashtable>();
        public void UploadImmediatelyEx(System.Collections.Hashtable table, int sourceId, bool immediately) => Uploads.Add(new System.Collections.Hashtable(table) { ["source"] = sourceId });
    }

    /// <summary>The reporting client: records what is reported.</summary>
    public class Report
    {
        public static Report Instance => Baidu.VR.Singleton2<Report>.Instance;
        public List<string> Records { get; } = new List<string>();
        public List<System.Collections.Hashtable> Uploads { get; } = new List<System.Collections.Hashtable>();
        public void RecordTaskRisk(string cmd, string message) => Records.Add("risk " + cmd + " " + message);
        public void ReportQueueLogin(string step, string result, string message) => Records.Add("login " + step + " " + result + " " + message);
        public System.Collections.IEnumerator _DataAnalysisUpload(Message.DataAnalysisUpload msg)
        {
            Records.Add("upload " + msg?.table?.Count);
            Uploads.Add(msg?.table);
            yield break;
        }
    }

    public class SpaceMap
    {
        public static SpaceMap Instance { get; } = new SpaceMap();
        public static ulong currentSpaceId;
        public static ulong selectedAreaId;
        public Dictionary<ulong, SpaceMapData> Spaces { get; } = new Dictionary<ulong, SpaceMapData>();
        public SpaceMapData GetSpaceData(ulong spaceId) => Spaces.TryGetValue(spaceId, out var s) ? s : null;
    }

    /// <summary>The map of a space (the address of its map picture).</summary>
    public class SpaceMapData
    {
        public string map = "";
    }

    public enum MessageKey { SwitchFakeFirstPersonCamera, SwitchThirdPersonCamera }

    public enum RadioMsg { ApplyActiveFinished }

    public enum MetaEngineMsg { NetworkTransferNPCAwake }

    public enum MetaCoreMsg { SwitchSpace }

    public enum CorePlayerEvent { EnterWorld, LeaveWorld, EnterSpace, LeaveSpace }

    /// <summary>A pool of reusable items by key; each item has an id within its key.</summary>
    public class PoolMgr<TKey, TValue> where TValue : class
    {
        private class Slot
        {
            public TValue Item;
            public bool InUse;
        }

        private readonly Dictionary<TKey, List<Slot>> pools = new Dictionary<TKey, List<Slot>>();
        private readonly Func<TValue, TValue> clone;
        private readonly bool expand;

        public PoolMgr(Func<TValue, TValue> clone, bool expand = true)
        {
            this.clone = clone;
            this.expand = expand;
        }

        /// <summary>A free item of the key (a clone when all are taken), or null when the key has none.</summary>
        public TValue Get(TKey key, out int poolID)
        {
            poolID = -1;
            if (!pools.TryGetValue(key, out var slots) || slots.Count == 0)
            {
                return null;
            }
            int free = slots.FindIndex(x => !x.InUse);
            if (free < 0)
            {
                if (!expand || clone == null)
                {
                    return null;
                }
                slots.Add(new Slot { Item = clone(slots[0].Item) });
                free = slots.Count - 1;
            }
            slots[free].InUse = true;
            poolID = free;
            return slots[free].Item;
        }

        public bool Return(TKey key, int poolID)
        {
            if (!pools.TryGetValue(key, out var slots) || poolID < 0 || poolID >= slots.Count)
            {
                return false;
            }
            slots[poolID].InUse = false;
            return true;
        }

        public void Add(TKey key, TValue item)
        {
            if (!pools.TryGetValue(key, out var slots))
            {
                pools[key] = slots = new List<Slot>();
            }
            slots.Add(new Slot { Item = item });
        }

        public void ForeachAll(Action<TKey, TValue> action)
        {
            foreach (var p in pools)
            {
                foreach (var slot in p.Value)
                {
                    action(p.Key, slot.Item);
                }
            }
        }

        public void Reset() => pools.Clear();
    }
}
