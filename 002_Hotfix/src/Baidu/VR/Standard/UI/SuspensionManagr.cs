/*
 * Keeps a stack of BaseUI overlays under one root transform, where opening a new overlay hides the
 * previous top one. OpenSuspention deactivates the current top, activates and pushes the new one,
 * and moves it under the root as the last sibling so it is drawn above the others. Hide pops only
 * when the given UI is on top, and then reactivates the next live entry. Entries whose objects
 * have been destroyed compare equal to null in Unity, so they are dropped lazily when they reach
 * the top. The string overload of OpenWindow resolves the path through AssetsCenter and opens the
 * instance once Addressables finishes loading it.
 */
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.UI.Protocol;
using Hotfix.Standard;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Utils = Baidu.APPFramework.Utility.Utils;

namespace Baidu.VR.Standard.UI
{
    public class SuspensionManagr
    {
        Transform _root;
        Stack<BaseUI> _stack = new Stack<BaseUI>();

        public SuspensionManagr(Transform root)
        {
            _root = root;
        }
        public int Count => _stack.Count;
        public void CloseAll()
        {
            while (_stack.Count > 0)
            {
                BaseUI tmp = _stack.Pop();
                if(tmp != null)
                {
                    tmp.gameObject.SetActive(false);
                }
            }
        }
        public void OpenSuspention(BaseUI Suspention)
        {
            if (Suspention == null)
                return;
            // Drops destroyed entries first, so the Peek below always returns a live object.
            while (_stack.Count > 0 && _stack.Peek() == null)
            {
                _stack.Pop();
            }
            if (_stack.Count > 0)
            {
                // Reopening the overlay that is already on top is a no-op, so it is never pushed
                // twice.
                if (_stack.Peek().gameObject == Suspention.gameObject)
                {
                    return;
                }
                _stack.Peek()?.gameObject?.SetActive(false);
            }
            Suspention.gameObject.SetActive(true);
            _stack.Push(Suspention);

            // With worldPositionStays false the overlay keeps its local layout, and the last
            // sibling index renders it in front.
            Suspention.transform.SetParent(_root, false);
            Suspention.transform.SetSiblingIndex(_root.childCount - 1);
        }
        public void OpenWindow(BaseUI window, Action<BaseUI> callback)
        {
            OpenSuspention(window);

            // The callback must not be null, and it still runs when window was null and nothing
            // was opened.
            callback(window);
        }
        public void OpenWindow(string windowPath, Action<GameObject> callback = null)
        {
            var realPath = Singleton<AssetsCenter>.Instance.GetAssetsPath(windowPath);

            // The callback fires after the asynchronous load. If the prefab has no BaseUI, nothing
            // is pushed, but the callback still receives the instance.
            Addressables.InstantiateAsync(realPath).Completed += (AsyncOperationHandle<GameObject> obj) =>
            {
                GameObject go = obj.Result;
                OpenSuspention(go.GetComponent<BaseUI>());

                callback?.Invoke(go);
            };
        }
        public void Hide(BaseUI ui)
        {
            if (ui == null)
                return;

            // A UI that is not on top is only deactivated and stays in the stack. For example,
            // with stack [A, B], Hide(A) hides A, and a later Hide(B) reactivates A.
            if (_stack.Count > 0 && _stack.Peek() != null
                && _stack.Peek() != ui)
            {
                ui.gameObject.SetActive(false);
                return;
            }

            // An empty stack means there is nothing to pop or reveal.
            if(_stack.Count > 0)
            {
                if (_stack.Peek() == null)
                {
                    _stack.Pop();
                }
                else
                {
                    var go = _stack.Peek().gameObject;
                    var popUi = _stack.Pop();
                    popUi.gameObject.SetActive(false);
                }
            }
            else
            {
                return;
            }

            if (_stack.Count > 0)
            {
                if (_stack.Peek() != null)
                {
                    Utils.SetActive(_stack.Peek(), true);
                }
                else
                {
                    // Skips destroyed entries until a live one can be shown.
                    while (_stack.Count > 0 && _stack.Peek() == null)
                    {
                        _stack.Pop();
                    }
                    if (_stack.Count > 0)
                    {
                        var subWindow = _stack.Peek();
                        Utils.SetActive(subWindow, true);
                    }
                }
            }
        }
    }
}
