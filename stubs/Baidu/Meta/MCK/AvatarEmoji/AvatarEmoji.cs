// Stand-in of the app's avatar emoji module (Baidu.Meta.MCK.AvatarEmoji): emoji data and their effects.
using System;
using System.Collections.Generic;
using Baidu.Meta.MCK.Config;
using UnityEngine;

namespace Baidu.Meta.MCK.AvatarEmoji
{
    public class ActionEmojData
    {
        public int id;
    }

    /// <summary>Action emoji: data by id; an effect played is recorded with its anchor.</summary>
    public class ActionEmojDataManager
    {
        public readonly List<(ActionEmojData data, Transform anchor)> Played = new List<(ActionEmojData, Transform)>();
        public ActionEmojData GetEmojDataWithId(int id) => new ActionEmojData { id = id };
        public void LoadEffect(ActionEmojData data, Action<GameObject> done, Transform anchor) => Played.Add((data, anchor));
    }

    public class AvatarEmojiConfigManager : ModuleConfigManager
    {
    }
}
