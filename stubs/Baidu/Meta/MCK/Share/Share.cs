// Stand-in of the app's Share module: shares positions and pictures (recorded) and the system share of an image.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Baidu.Meta.MCK.Share
{
    /// <summary>The sharing of map positions and pictures: every request is recorded in <see cref="Shared"/>.</summary>
    public class ShareManager
    {
        public static ShareManager Inst => Baidu.Meta.MCK.MetaCore.Singleton<ShareManager>.Inst;

        public bool MapShareAvaliable { get; private set; } = true;
        public Action onCloseSharePanel;
        public List<string> Shared { get; } = new List<string>();

        public void EnableMapShare(bool enable) => MapShareAvaliable = enable;
        public void SharePosition(Vector3 position, long transCopyId = 0) => Shared.Add("position " + position + " " + transCopyId);
        public void ShareActivityPic(Vector3 position, Image img, string title, long transCopyId = 0) => Shared.Add("activity " + title + " " + position + " " + transCopyId);
    }

    /// <summary>The system share sheet: records the image handed to it.</summary>
    public static class ShareTool
    {
        public static List<string> SharedImages { get; } = new List<string>();

        public static void ShareImage(string text, string platform, string imgPath, out bool sysShare, bool deleteFile = false)
        {
            SharedImages.Add(platform + " " + imgPath);
            sysShare = false;
        }
    }
}
