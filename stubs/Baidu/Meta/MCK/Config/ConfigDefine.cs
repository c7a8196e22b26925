// Stand-in of the app's configuration table types (Baidu.Meta.MCK.Config.Define and its sub-namespaces).
using System;
using System.Collections.Generic;
using Baidu.Meta.MCK.Config.Protocol;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Baidu.Meta.MCK.Config.Define
{
    /// <summary>Reads the rows of a list reply: the first array found at data.list, data or list.</summary>
    internal static class JsonList
    {
        public static List<T> Parse<T>(string json)
        {
            var o = JToken.Parse(json);
            JToken a = null;
            foreach (var path in new[] { "data.list", "data", "list" })
                if ((a = o.SelectToken(path)) is JArray) break;
            return a is JArray arr ? arr.ToObject<List<T>>() : new List<T>();
        }
    }

    public class MainConfig : ZData
    {
        public int channelID;
    }

    public class RandomNameData : ZData
    {
        public List<string> prefix;
        public List<string> suffix;
        public List<string> symbol;
    }

    public class MansionItem : ZData
    {
        public string project_name;
        public string defaultSpaceId;
    }

    public class MansionList : ZData
    {
        public List<MansionItem> datas = new List<MansionItem>();
        public override List<ZData> GetList() => datas.ConvertAll(d => (ZData)d);
        public void ParseJson(string json) => datas = JsonList.Parse<MansionItem>(json);
    }

    /// <summary>The reply of the version check, parsed from its JSON.</summary>
    public class VersionData
    {
        public int ErrorCode = -1;
        public string Message;
        public JToken Data;

        public void ParseJson(string json)
        {
            var o = JObject.Parse(json);
            var code = o["errno"] ?? o["code"] ?? o["error_code"];
            ErrorCode = code == null ? -1 : (int)code;
            Message = (string)(o["msg"] ?? o["message"] ?? o["errmsg"]);
            Data = o["data"];
        }
    }

    public enum CollectionItemStatus
    {
        UnCollected,
        Collected,
        InPack,
        Get,
        NFT_Authentication_Passed,
    }

    public enum CollectionType
    {
        Texture,
    }

    public class CollectionData : ZData
    {
        public List<CollectionTabData> tabDatas = new List<CollectionTabData>();
    }

    public class CollectionItemData : ZData
    {
        public long collectionItemId;
        public string name;
        public string desc;
        public string resourcePath;
        public byte collectionType;
        public int tabId;
        public ulong associatedItemId;
        public int associatedItemRequireCount;
        public int itemCount;
        public long getTime;
        public bool canArrive;
        public CollectionItemStatus status = CollectionItemStatus.UnCollected;

        /// <summary>Sets the status from the count held against the count required.</summary>
        public void GetItemCount()
        {
            if (status == CollectionItemStatus.Collected) return;
            status = itemCount >= associatedItemRequireCount && itemCount > 0 ? CollectionItemStatus.InPack : CollectionItemStatus.UnCollected;
        }

    }

    public class CollectionItemsData : ZData
    {
        public List<CollectionItemData> datas = new List<CollectionItemData>();
    }

    public class CollectionRewardData : ZData
    {
        public int collectionRequireCount;
        public bool isReceived;
        public (long, int)[] rewardItemData = new (long, int)[0];
    }

    public class CollectionTabData : ZData
    {
        public int tabId;
        public string tabName;
        public int collectedCount;
        public int totalItemCount;
        public CollectionRewardData[] rewardDatas = new CollectionRewardData[0];
    }
}

namespace Baidu.Meta.MCK.Config.Define.Avatar
{
    public enum CustomizationAvatarMsg
    {
        EnterAvatarPage,
        ExitAvatarPage,
    }

    public class CustomizationAvatarHandlerData : ZData
    {
        public int count;
        public static CustomizationAvatarHandlerData GetConfig(IConfigManager config) => config.GetConfig<CustomizationAvatarHandlerData>();
    }

    public class CustomizationAvatarControlData : ZData
    {
    }

    public class CustomizationAvatarFaceNodeData : ZData
    {
    }

    public class TemplateAvatarHandlerData : ZData
    {
    }

    public class CharacterItem : ZData
    {
        public string imageName;
    }

    public class CharacterPartData : ZData
    {
        public string partName;
    }

    public class SkinColor : ZData
    {
        public float r;
        public float g;
        public float b;
    }
}

namespace Baidu.Meta.MCK.Config.Define.BackPack
{
    public enum PropConfigSrc
    {
        InnerCfg,
        PdcCfg,
        LOCAL_BUILD_IN,
        REMOTE,
    }

    public enum PropMsg
    {
        GLB_NFT_REFRESH,
    }

    public class BackpackItemsDetailsConfig : ZData
    {
        public long StaticID;
        public string ItemName;
        public string IconUrl;
        public string ItemIconBig;
        public string ItemUrl;
        public string EquipTypeConnection;
        public PropConfigSrc CfgSrc;
        public string Component_ID;
        public string Desc;
    }

    public class PropItemConfig : BackpackItemsDetailsConfig
    {
        public int SubType;
    }

    public class PropNFTConfig : BackpackItemsDetailsConfig
    {
        public string AssetId;
        public string ImgUrl;
        public string pictureUrl;
        public string PlatformModelUrl;
        public string highModelUrl;
        public string lowModelUrl;
        public string windowsModelUrl;
        public string androidModelUrl;
        public string iosModelUrl;
        public string vrModelUrl;
        public string macModelUrl;
        public bool HasModel => !string.IsNullOrEmpty(PlatformModelUrl) || !string.IsNullOrEmpty(highModelUrl) || !string.IsNullOrEmpty(lowModelUrl);
    }

    public class BackpackTypeConfig : ZData
    {
        public readonly Dictionary<string, BackpackItemsDetailsConfig> Items = new Dictionary<string, BackpackItemsDetailsConfig>();

        /// <summary>Hands the item's config (null when unknown) and where it came from to the callback.</summary>
        public void GetItemsConfig(string id, Action<PropConfigSrc, BackpackItemsDetailsConfig> callback)
        {
            Items.TryGetValue(id ?? "", out var cfg);
            callback?.Invoke(cfg == null ? PropConfigSrc.REMOTE : cfg.CfgSrc, cfg);
        }
    }
}

namespace Baidu.Meta.MCK.Config.Define.ISV
{
    public enum IsvMsg
    {
        ISV_MSG_CLICKFLOORITEM,
        ISV_MSG_CLICKSHOWIMGITEM,
        ISV_MSG_VRCLICKSHOWIMGITEM,
        ISV_MSG_CONFIRM_VRCLICK_ITEM,
    }

    public class IsvItemData : ZData
    {
        public string project_name;
        public int floor;
        public long spaceId;
        public string defaultSpaceId;
        public int index;
        public long size;
        public string background_png_url;
    }

    public class IsvItemDataList : ZData
    {
        public List<IsvItemData> datas = new List<IsvItemData>();
        public override List<ZData> GetList() => datas.ConvertAll(d => (ZData)d);
        public void ParseJson(string json) => datas = JsonList.Parse<IsvItemData>(json);
    }

    public class IsvFloorData : ZData
    {
        public string label;
        public int index;
        public IsvFloorData() { }
        public IsvFloorData(string label, int index)
        {
            this.label = label;
            this.index = index;
        }
    }
}

namespace Baidu.Meta.MCK.Config.Define.Npc
{
    public class NonPlayerData : ZData
    {
        public List<string> NpcScript = new List<string>();
    }

    public class NpcBubble : ZData
    {
    }

    public class NPCData : ZData
    {
        public Dictionary<int, NonPlayerData> NonPlayerDatas = new Dictionary<int, NonPlayerData>();
    }

    public class BubbleDialogData : ZData
    {
        public Dictionary<int, NpcBubble> NpcBubbles = new Dictionary<int, NpcBubble>();
    }

    public class NPCExplore : ZData
    {
        public Dictionary<string, AssistStewardActionItem> ActionItems = new Dictionary<string, AssistStewardActionItem>();
        public Dictionary<string, AssistStewardEventItem> EventItems = new Dictionary<string, AssistStewardEventItem>();
        public Dictionary<string, AssistStewardLocationItem> LocationItems = new Dictionary<string, AssistStewardLocationItem>();
        public AssistStewardActionItem GetActionItem(string id) => id != null && ActionItems.TryGetValue(id, out var v) ? v : null;
        public AssistStewardEventItem GetEventItem(string id) => id != null && EventItems.TryGetValue(id, out var v) ? v : null;
        public AssistStewardLocationItem GetLocationItem(string id) => id != null && LocationItems.TryGetValue(id, out var v) ? v : null;
    }

    public class AssistStewardActionItem : ZData
    {
        public string Summary;
        public string Desc;
        public Dictionary<long, int> Rewards = new Dictionary<long, int>();
        public Dictionary<long, int> GetRewardData() => Rewards;
    }

    public class AssistStewardEventItem : ZData
    {
        public string Title;
    }

    public class AssistStewardLocationItem : ZData
    {
        public Dictionary<long, int> Rewards = new Dictionary<long, int>();
        public Dictionary<long, int> GetRewardData() => Rewards;
    }
}

namespace Baidu.Meta.MCK.Config.Define.PhotoFrame
{
    public class PhotoFrameConfig : ZData
    {
        public List<PhotoFrameStyle> config = new List<PhotoFrameStyle>();
        public List<PhotoFrameStyle> GetTypeStyles(PhotoFrameStyle style) => config.FindAll(s => s.type == style.type);
    }

    public class PhotoFrameStyle : ZData
    {
        public int id;
        public int type;
        public string name;
        public int pic_num;
        public string ui_path;
        public string model_path;
        public float pos_y_display;
        public float pos_y_editor;
        public float scale_display = 1f;
        public float scale_editor = 1f;
    }
}

namespace Baidu.Meta.MCK.Config.Define.Task
{
    public enum TaskMsg
    {
        ArriveArea,
        StartNavi,
        EndNavi,
    }

    public class TaskData : ZData
    {
        public ulong id;
        public string task_name;
        public string task_aim;
        public bool isPosOk;
    }
}

namespace Baidu.Meta.MCK.Config.Define.ZiWU
{
    public enum ZiWUMsg
    {
        OpenZiWUPanel,
        CloseZiWUPanel,
        OnClose,
        OnSend,
        ZiWUTransfer,
    }

    public class ZiWUFloorData : ZData
    {
        public static int rooftopIndex;
        public int floorIndex;
        public string ShowFloorIndexStr;
        public string showName;
        public string ShowNameColor = "#FFFFFF";
        public string transType;
        public string transName;
    }

    public class ZiWUFloorDataList : ZData
    {
        public List<ZiWUFloorData> datas = new List<ZiWUFloorData>();
    }
}

namespace Baidu.Meta.MCK.Config.Define.MetaMsg
{
    public enum NetMsg
    {
        InviteCodeBind,
    }
}
