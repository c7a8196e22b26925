// Stand-in of the app's backpack module (Baidu.Meta.MCK.BackPack): the player's items, the backpack tables and the props panel.
using System;
using System.Collections.Generic;
using Baidu.Meta.MCK.Config;
using Baidu.Meta.MCK.MetaCore;

namespace Baidu.Meta.MCK.BackPack
{
    /// <summary>The backpack tabs.</summary>
    public static class BackpackTabIndex
    {
        public const int Game = 2;
    }

    /// <summary>The player's items, by tab; counts are stored and returned.</summary>
    public class BackpackDataManager
    {
        public static BackpackDataManager Instance { get; } = new BackpackDataManager();
        public readonly Dictionary<int, List<PackItemZData>> Tabs = new Dictionary<int, List<PackItemZData>>();

        public List<PackItemZData> GetDataList(int tab)
        {
            if (!Tabs.TryGetValue(tab, out var list)) Tabs[tab] = list = new List<PackItemZData>();
            return list;
        }

        public int GetItemNum(ulong staticId)
        {
            int n = 0;
            foreach (var list in Tabs.Values)
                foreach (var item in list)
                    if (item.staticId == staticId) n += item.count;
            return n;
        }
    }

    public class BackPackConfigManager : ModuleConfigManager
    {
        public static BackPackConfigManager Instance => Baidu.VR.Singleton<BackPackConfigManager>.Instance;
    }

    /// <summary>The NFT tables, downloaded on demand; the download is recorded and finishes at once.</summary>
    public class NftConfigManager
    {
        public static NftConfigManager Instance { get; } = new NftConfigManager();
        public int Downloads { get; private set; }

        public void DownloadConfig(Action done)
        {
            Downloads++;
            done?.Invoke();
        }
    }

    public class UIPropsPanel
    {
        public bool IsOpen { get; set; }
        public void Close() => IsOpen = false;
    }

    public class PropUIManager
    {
        public UIPropsPanel UIPropsPanel { get; } = new UIPropsPanel();
    }

    public static class Utils
    {
        public static readonly List<string> Tips = new List<string>();
        public static void ShowTips(string key) => Tips.Add(key);
    }
}
