/*
 * Tracks opened UI panels in a list ordered by when each was last opened, so the last entry is the
 * top one. OpenPanel moves a panel to the end, activates it and makes it the last child of the
 * root so it draws above its siblings. BackPanel hides a panel and drops it from the list, and if
 * it was the current one, reopens the new last entry. Destroyed entries are pruned before counting
 * and before going back.
 */
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.UI.Protocol;
using System.Collections.Generic;
using UnityEngine;

namespace Hotfix.Standard.UI
{
    /// <summary>
    /// NPCPanelManager面板管理
    /// 方式是{SetActive}的方式显示，而不是直接生成和删除Panel
    /// 用{Stack}对面板进行管理，关闭当前的Panel会显示上一个Panel
    /// </summary>
    public class PanelManager
    {
        private Transform _root;

        private List<BaseUI> m_Panels = new List<BaseUI>();
        private BaseUI m_currentPanel = null;

        public PanelManager(Transform root) { _root = root; }

        public int PanelCount
        {
            get
            {
                RemoveEmpty();
                int count = m_Panels.Count;
                // At most one panel whose name starts with NPCDialogPanel is left out of the
                // count: 3 entries that include one such dialog give 2. Mathf.Max keeps the result
                // at zero or above.
                if (m_Panels.Exists(x => x.name.StartsWith("NPCDialogPanel"))) count = Mathf.Max(0, count - 1);
                return count;
            }
        }

        private void RemoveEmpty()
        {
            // Walks backwards so that RemoveAt cannot shift an entry that has not been checked
            // yet.
            for (int i = m_Panels.Count - 1; i >= 0; i--)
            {
                if (m_Panels[i] == null) m_Panels.RemoveAt(i);
            }
        }

        public void CloseAll()
        {
            while (m_Panels.Count > 0)
            {
                BaseUI panel = m_Panels[0];
                if (panel != null)
                {
                    panel.gameObject.SetActive(false);
                }
                else
                {
                    LoggerUtils.LogError("PanelManager CloseAll Error, Panel is null! 堆栈信息:\n" + StackTraceUtility.ExtractStackTrace());
                }
                // Index 0 is removed even when that entry is null, so the loop always ends.
                m_Panels.RemoveAt(0);
            }
        }

        public void OpenPanel(BaseUI panel)
        {
            if (panel == null) return;
            // Removing the panel first keeps it in the list only once and moves a reopened panel
            // to the top.
            if (m_Panels.Contains(panel))
            {
                m_Panels.Remove(panel);
            }
            m_currentPanel = panel;
            m_Panels.Add(panel);
            panel.gameObject.SetActive(true);
            panel.transform.SetParent(_root, false);
            panel.transform.SetSiblingIndex(_root.childCount - 1);
        }

        public void BackPanel(BaseUI panel)
        {
            RemoveEmpty();
            if (panel == null) return;
            panel.gameObject.SetActive(false);
            if (m_Panels.Contains(panel))
            {
                m_Panels.Remove(panel);
            }
            if (m_Panels.Count > 0)
            {
                // Closing a panel that is not current only removes it from the list. If the list
                // is empty after removal, m_currentPanel is left unchanged.
                if (m_currentPanel == panel)
                {
                    m_currentPanel = null;
                    OpenPanel(m_Panels[m_Panels.Count - 1]);
                }
            }
        }
    }
}
