/*
 * Keeps a stack of PopObj requests and a cache of popup windows keyed by prefab path. ShowPop
 * pushes a request and opens the one- or two-button prefab for its type. The first open of a path
 * instantiates the prefab asynchronously through Addressables, and later opens reuse the cached
 * BaseUI. Once the window is open, RefreshUI fills it from the request. Closing goes through
 * UIManager and leaves the stack alone, so callers walk it with Pop, GetTop and ShowNextInStack.
 */
using System.Collections.Generic;
using Baidu.Meta.MCK.UI.Protocol;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Hotfix.Standard.UI
{
    /// <summary>
    /// 单例 用于管理PopUI
    /// 先进后出管理
    /// </summary>
    public class PopUIManager : Singleton<PopUIManager>
    {
        

        /// <summary>
        /// 存储栈
        /// </summary>
        private Stack<PopObj> _popStack = new Stack<PopObj>();

        /// <summary>
        /// 保存用来快速打开的pop窗口
        /// </summary>
        private Dictionary<string, BaseUI> _popWindowDict = new Dictionary<string, BaseUI>();

        /// <summary>
        /// Each path is in one of three states: absent (nothing loaded), present with null (load in
        /// flight), or present with a BaseUI (ready). A call while the load is in flight matches
        /// neither branch, so its callback never runs.
        /// </summary>
        protected void openPopWindow(string popPath, System.Action<BaseUI> callback = null)
        {
            if(_popWindowDict.ContainsKey(popPath) && _popWindowDict[popPath] != null)
            {
                Utils.Open(_popWindowDict[popPath]);
                callback?.Invoke(_popWindowDict[popPath]);
            }
            else if(!_popWindowDict.ContainsKey(popPath))
            {
                // The null placeholder marks the load as started, so a second call does not
                // instantiate a duplicate.
                _popWindowDict[popPath] = null;
                var popPathFull = Baidu.VR.Singleton2<AssetsCenter>.Instance.GetAssetsPath(popPath);
                UnityEngine.AddressableAssets.InternalAddressable.InstantiateAsync(popPathFull, null, false, true).Completed += obj =>
                {
                    var go = obj.Result;
                    _popWindowDict[popPath] = go.GetComponent<BaseUI>();
                    Utils.Open(go);
                    callback?.Invoke(_popWindowDict[popPath]);
                };
            }
        }

        protected void openPop(PopObj pop)
        {
            string PopWindowName = "";
            // Types other than one- or two-button open nothing, though ShowPop has already pushed
            // them.
            if (pop.PopTyp == PopTyp.POP_TWO_BUTTON)
            {
                PopWindowName = "UI/2ButtonPop.prefab";
                openPopWindow(PopWindowName, go =>
                {
                    go.gameObject.GetComponent<TwoButonPop>().RefreshUI(pop);
                });//双按钮

            }
            else if (pop.PopTyp == PopTyp.POP_ONE_BUTTON)
            {

                PopWindowName = "UI/1ButtonPop.prefab";
                openPopWindow(PopWindowName, go =>
                {
                    go.gameObject.GetComponent<OneButonPop>().RefreshUI(pop);
                });//单按钮
            }
        }

        public void ShowPop(PopObj pop)
        {
            _popStack.Push(pop);
            openPop(pop);
        }

        public PopObj GetTop()
        {
            // Stack.Peek and Pop throw InvalidOperationException on an empty stack, and
            // ShowNextInStack inherits this.
            return _popStack.Peek();
        }

        public void ShowNextInStack(PopWindowBase pop)
        {
            pop.RefreshUI(_popStack.Peek());
        }

        public void Push(PopObj obj)
        {
            _popStack.Push(obj);
        }

        public PopObj Pop()
        {
            return _popStack.Pop();
        }
        public void ClosePop(BaseUI ui)
        {
            Baidu.VR.Singleton2<Baidu.Meta.MCK.UI.UIManager>.Instance.Close(ui);
        }
        public void CloseAll()
        {
            // Only the request stack is cleared; open windows stay open.
            _popStack.Clear();
        }
    }
}
