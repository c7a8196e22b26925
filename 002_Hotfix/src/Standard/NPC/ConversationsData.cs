/*
 * Plain data holder for dialogue entries, a next identifier and labelled dialogue options.
 */
using System.Collections.Generic;
using Hotfix.Standard.NPC.Data;

namespace Hotfix.Standard.NPC
{
    public class ConversationsData
    {
        public List<DialogueInfo> dialogs;
        public string nextID;
        public List<(string, DialogueInfo)> options;
    }
}
