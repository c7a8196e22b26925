/*
 * Selection window that lists ClientFunction entries as cloned slot items and reports the chosen
 * one through the confirm and cancel actions. Awake wires the buttons from ExtralDatas.
 * SetTransInfo then builds one slot per entry and selects the first. Each slot's click goes back
 * into OnSelectItem, so only one item is highlighted at a time.
 */
using System;
using System.Collections.Generic;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using Baidu.Meta.MCK.World.Protocol.Defines;
using UnityEngine;
using UnityEngine.UI;

namespace Hotfix.Standard.UI
{
    public class TransMultiSpaceWindow : XRBehaviour
    {
        private Text _titleText;
        private GameObject _slotItem;
        private GameObject _soltParent;
        private Button _confirmBtn;
        private Button _cancelBtn;
        private TransMultiSpaceItem _lastSelectItem;
        private TransMultiSpaceItem _currSelectItem;
        public Action<TransMultiSpaceItem> OnConfirmClick;
        public Action<TransMultiSpaceItem> OnCancelClick;

        private List<TransMultiSpaceItem> _slotItemList;
        private List<ClientFunction> _clientFunctions;

        public override void Awake()
        {
            // ExtralDatas slots 0 to 4 are read in the order title, slot template, slot parent,
            // confirm button, cancel button; rearranging them in the prefab breaks these casts.
            _titleText = BaseMono.ExtralDatas[0].parama.GetComponent<Text>();
            _slotItem = BaseMono.ExtralDatas[1].parama.gameObject;
            _soltParent = BaseMono.ExtralDatas[2].parama.gameObject;
            _confirmBtn = BaseMono.ExtralDatas[3].parama.GetComponent<Button>();
            _cancelBtn = BaseMono.ExtralDatas[4].parama.GetComponent<Button>();

            // Both buttons hand over the current selection, which is still null if SetTransInfo
            // was never given a non-empty list.
            _confirmBtn.onClick.AddListener(() =>
            {
                OnConfirmClick?.Invoke(_currSelectItem);
            });
            _cancelBtn.onClick.AddListener(() =>
            {
                OnCancelClick?.Invoke(_currSelectItem);
            });
            _slotItemList = new List<TransMultiSpaceItem>();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            _slotItemList.Clear();
            _lastSelectItem = null;
            _currSelectItem = null;
        }

        public void SetTransInfo(List<ClientFunction> info)
        {
            _clientFunctions = info;
            // A null or empty list is stored but builds nothing, which also keeps RefreshUI from
            // selecting index 0 of an empty slot list.
            if (_clientFunctions != null && _clientFunctions.Count > 0)
            {
                RefreshUI();
            }
        }

        private void RefreshUI()
        {
            _slotItemList.Clear();
            for (int i = 0; i < _clientFunctions.Count; i++)
            {
                ClientFunction clientFunction = _clientFunctions[i];
                // Each clone is activated, placed at the parent's origin with unit scale, and its
                // click handler is pointed at OnSelectItem so clicks update the shared selection.
                GameObject gameObject = GameObject.Instantiate(_slotItem.gameObject, _soltParent.transform);
                gameObject.SetActive(true);
                gameObject.transform.localPosition = Vector3.zero;
                gameObject.transform.localScale = Vector3.one;
                TransMultiSpaceItem multiSpaceItem = gameObject.GetComponent<TransMultiSpaceItem>();
                multiSpaceItem.SetInfo(clientFunction);
                multiSpaceItem.OnClickEvent = OnSelectItem;
                _slotItemList.Add(multiSpaceItem);
            }
            // 默认选择第一个
            OnSelectItem(_slotItemList[0]);
        }

        private void OnSelectItem(TransMultiSpaceItem item)
        {
            // The previous item is deselected before the new one is marked, and afterwards
            // _lastSelectItem and _currSelectItem hold the same item.
            _lastSelectItem?.SetSelect(false);
            _lastSelectItem = item;
            _currSelectItem = item;
            _currSelectItem?.SetSelect(true);
        }
    }
}
