// Stand-in of the app's desktop file and folder picker: no dialog opens, so nothing is ever picked.
using System;

namespace Assets.Scripts.Internal.Utils
{
    public static class FolderBrowserHelper
    {
        public static string GetPathFromWindowsExplorer(string title)
        {
            return null;
        }

        public static void OpenFolder(string path)
        {
        }

        public static void SelectFile(Action<string> onSelected, Action<string> onNotSelected, string title = "", string filter = "")
        {
        }
    }
}
