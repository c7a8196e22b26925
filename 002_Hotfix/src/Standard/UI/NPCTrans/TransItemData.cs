/*
 * Describes one destination in the NPC transfer list: its names and description, icon, download
 * size and status, and the callback that asks the server to travel there.
 */
using System;

namespace Hotfix.Standard.UI.NPCTrans
{
    public class TransItemData
    {
        public long spaceId;
        public string name;
        public string specialName;
        public string detailDescription;
        public long curSize;
        public long projectId;
        public long totalSize;
        public string iconUrl;
        public int index;
        public Action sendToServerAction;
        public DownLoadStatus status = DownLoadStatus.DEFAULT;
    }
}
