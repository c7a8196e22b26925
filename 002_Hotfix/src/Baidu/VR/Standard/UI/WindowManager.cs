/*
 * Manages the main window stack under a root transform, in the same way as the overlay stack: only
 * the top window is active, opening a window hides the previous one, and destroyed entries are
 * dropped lazily. It also keeps windows carrying PopWindowBase aligned with PopUIManager's own
 * stack: hiding such a window pops PopUIManager as well, and revealing one delegates to
 * ShowNextInStack. After every change to the stack, OnWindowCountUpdate refreshes the root's Image
 * on mobile and desktop platforms, turning it off when the stack is empty and otherwise following
 * the top window's hasModel.
 */
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.UI.Protocol;
using Hotfix;
using Hotfix.Standard;
using Hotfix.Standard.UI;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;
using Utils = Baidu.APPFramework.Utility.Utils;

namespace Baidu.VR.Standard.UI
{
    public class WindowManager
    {
        Transform _root;
        Stack<BaseUI> m_WindowStack = new Stack<BaseUI>();

        public WindowManager(Transform root)
        {
            _root = root;
        }
        public int WindowCount => m_WindowStack.Count;
        public void CloseAll()
        {
            while (m_WindowStack.Count > 0)
            {
                BaseUI tmp = m_WindowStack.Pop();
                if(tmp != null)
                {
                    tmp.gameObject.SetActive(false);
                }
                else
                {
                    // Destroyed windows found while closing all are logged rather than skipped
                    // silently.
                    LoggerUtils.LogError("@WindowManager CloseAll Error, window is null!");
                }
            }

            // Once the stack is empty, the root Image is disabled on the affected platforms.
            OnWindowCountUpdate();
        }
        public void OpenWindow(BaseUI window)
        {
            if (window == null)
                return;

            while (m_WindowStack.Count > 0 && m_WindowStack.Peek() == null)
            {
                m_WindowStack.Pop();
            }
            if (m_WindowStack.Count > 0)
            {
                if (m_WindowStack.Peek().gameObject == window.gameObject)
                {
                    return;
                }
                m_WindowStack.Peek()?.gameObject?.SetActive(false);
            }
            window.gameObject.SetActive(true);
            m_WindowStack.Push(window);

            // Runs after the push, so the root Image reflects the new top window's hasModel.
            OnWindowCountUpdate();          
            window.transform.SetParent(_root, false);
            window.transform.SetSiblingIndex(_root.childCount - 1);

        }
        public void OpenWindow(BaseUI window, Action<BaseUI> callback)
        {
            // The callback must be non-null, and it is invoked even when window is null.
            OpenWindow(window);

            callback(window);
        }
        public void OpenWindow(string windowPath, Action<GameObject> callback = null)
        {
            var realPath = Singleton<AssetsCenter>.Instance.GetAssetsPath(windowPath);

            Addressables.InstantiateAsync(realPath).Completed += (AsyncOperationHandle<GameObject> obj) =>
            {
                GameObject go = obj.Result;
                // If the loaded prefab lacks a BaseUI, OpenWindow ignores the null, but the
                // callback still receives the GameObject.
                OpenWindow(go.GetComponent<BaseUI>());

                callback?.Invoke(go);
            };
        }

        public void HideWindow(BaseUI window)
        {
            if (window == null)
                return;

            // A window that is not on top is hidden without popping the stack, without touching
            // PopUIManager and without updating the root Image.
            if (m_WindowStack.Count > 0 && m_WindowStack.Peek() != null
                && m_WindowStack.Peek() != window)
            {
                window.gameObject.SetActive(false);
                return;
            }

            if(m_WindowStack.Count > 0)
            {
                if (m_WindowStack.Peek() == null)
                {
                    m_WindowStack.Pop();
                }
                else
                {
                    var go = m_WindowStack.Peek().gameObject;

                    // 将热更栈推出
                    var popWindow = go.GetComponent<PopWindowBase>();
                    // Popping a PopWindowBase window also pops PopUIManager, which keeps the two
                    // stacks the same depth.
                    if (popWindow != null)
                    {
                        PopUIManager.Inst.Pop();
                    }

                    var popUi = m_WindowStack.Pop();
                    popUi.gameObject.SetActive(false);
                }
            }
            else
            {
                return;
            }

            if (m_WindowStack.Count > 0)
            {
                if (m_WindowStack.Peek() != null)
                {
                    var go = m_WindowStack.Peek().gameObject;
                    var popWindow = go.GetComponent<PopWindowBase>();
                    if (popWindow != null)
                    {
                        var popObj = PopUIManager.Inst.GetTop();
                        // A PopObj equal to a default-constructed one means PopUIManager has
                        // nothing stacked. In that case the revealed window is not reactivated,
                        // and only an error is logged.
                        if (!popObj.Equals(new PopObj()))
                        {
                            // Reactivation of a pop window is left to PopUIManager, not to
                            // Utils.SetActive.
                            PopUIManager.Inst.ShowNextInStack(popWindow);
                        }
                        else
                        {
                            LoggerUtils.LogError("PopWindowBase 必须配合 PopUIManager.Inst.ShowPop使用，需要将pop相关信息入栈");
                        }
                    }
                    else
                    {
                        Utils.SetActive(m_WindowStack.Peek(), true);
                    }
                }
                else
                {
                    // Discards destroyed windows until a live one can be reactivated.
                    while (m_WindowStack.Count > 0 && m_WindowStack.Peek() == null)
                    {
                        m_WindowStack.Pop();
                    }
                    if (m_WindowStack.Count > 0)
                    {
                        var subWindow = m_WindowStack.Peek();
                        Utils.SetActive(subWindow, true);
                    }
                }

                OnWindowCountUpdate();
            }
            else
            {
                OnWindowCountUpdate();
            }
        }

        private void OnWindowCountUpdate()
        {
            // The root Image is only managed on Android, iOS, Windows and macOS, and other
            // platforms leave it unchanged.
            if (DllMain.curPlatform == PlatformPath.ANDROID ||
                DllMain.curPlatform == PlatformPath.IOS ||
                DllMain.curPlatform == PlatformPath.WINDOWS || 
                DllMain.curPlatform == PlatformPath.OSX)
            {
                if (_root.GetComponent<Image>() != null)
                {
                    if (m_WindowStack.Count <= 0)
                    {
                        _root.GetComponent<Image>().enabled = false;
                    }
                    else
                    {
                        // The backdrop follows the top window's hasModel flag, so it turns on only
                        // for windows that set it.
                        _root.GetComponent<Image>().enabled = m_WindowStack.Peek().hasModel;
                    }
                }
            }
        }

    }
}
