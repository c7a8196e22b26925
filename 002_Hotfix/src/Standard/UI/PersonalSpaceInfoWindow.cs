/*
 * An info window for the current personal space that shows its copy ID, the owner's avatar and
 * name, and a space name fetched asynchronously. Awake gathers the widgets by slot index, wires
 * the copy and close buttons and sets up the privacy controls. It then fills the ID and owner info
 * and requests project info; the callback writes the name only if the window still exists. The
 * owner name and user ID are read lazily from a space variable holding the personal copy's user
 * info as JSON. A name editor subpanel swaps places with the main panel and writes back the edited
 * name.
 */
using System;
using Baidu.Meta.MCK.UI;
using Baidu.Meta.MCK.World.Protocol.Defines;
using UnityEngine.UI;
using Hotfix.Standard.UI;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using Baidu.Meta.MCK.MetaCore;

using LITJSON = LitJsonIL.JsonData;
using LitJsonIL;
using Baidu.APPFramework.Utility;
using UnityEngine;

namespace Hotfix.Standard.UI 
{
	public class PersonalSpaceInfoWindow : XRBehaviour
    {
        private Text txtSpaceName;
        private Button btnEditor;
        private Text txtSpaceID;
        private Button btnCopySpaceID;
        private HorizontalLayoutGroup layoutSpaceIDField;
        private RectTransform layoutSpaceIDRTrans;
        private PersonalSpaceRadioItem radioPrivate;
        private PersonalSpaceRadioItem radioFriend;
        private PersonalSpaceRadioItem radioPublic;
        private Text txtPrivacyTips;
        private Text txtPrivacyTitle;
        private Transform privacyRoot;
        private Text txtPlayerName;
        /// <summary>
        /// Captured in Awake before any change, so SetPlayerInfo can return to the prefab's font
        /// size for short names.
        /// </summary>
        private int txtPlayerNameOriFontSize;
        private RawImage imgPlayerIcon;
        private Button btnClose;

        private GameObject mainPanel;
        private PersonalSpaceNameEditor editorPanel;

        /// <summary>
        /// The currently selected radio item; OnClickRadioItem keeps only this one selected.
        /// </summary>
        private PersonalSpaceRadioItem lastRadioItem;

        public override void Awake()
        {
            txtSpaceName = Utils.Get(0, this).GetComponent<Text>();
            btnEditor = Utils.Get(1, this).GetComponent<Button>();
            txtSpaceID = Utils.Get(2, this).GetComponent<Text>();
            btnCopySpaceID = Utils.Get(3, this).GetComponent<Button>();
            layoutSpaceIDField = Utils.Get(14, this).GetComponent<HorizontalLayoutGroup>();
            layoutSpaceIDRTrans = layoutSpaceIDField.GetComponent<RectTransform>();
            radioPrivate = Utils.Get(4, this).GetComponent<PersonalSpaceRadioItem>();
            radioFriend = Utils.Get(5, this).GetComponent<PersonalSpaceRadioItem>();
            radioPublic = Utils.Get(6, this).GetComponent<PersonalSpaceRadioItem>();
            txtPrivacyTips = Utils.Get(7, this).GetComponent<Text>();
            txtPrivacyTitle = Utils.Get(13, this).GetComponent<Text>();
            privacyRoot = txtPrivacyTips.transform.parent;           
            txtPlayerName = Utils.Get(8, this).GetComponent<Text>();
            txtPlayerNameOriFontSize = txtPlayerName.fontSize;
            imgPlayerIcon = Utils.Get(9, this).GetComponent<RawImage>();
            btnClose = Utils.Get(10, this).GetComponent<Button>();
            mainPanel = Utils.Get(11, this);
            editorPanel = Utils.Get(12, this).GetComponent<PersonalSpaceNameEditor>();

            // The editor subpanel starts hidden; ShowEditorSpaceNamePanel swaps it in.
            editorPanel.gameObject.SetActive(false);

            btnEditor.onClick.AddListener(() =>
            {
            });

            btnCopySpaceID.onClick.AddListener(() =>
            {
                // Copies whatever txtSpaceID shows at the moment of the click to the system
                // clipboard.
                GUIUtility.systemCopyBuffer = txtSpaceID.text; // 复制文本
                Baidu.Meta.MCK.UI.Utils.ShowTips("已复制空间ID");
            });

            btnClose.onClick.AddListener(() =>
            {
                Close();
            });

            ActiveGameObject(privacyRoot.gameObject, false);
            if (privacyRoot.gameObject.activeSelf)
            {
                if(DllMain.IsInMyCopy)
                {
                    lastRadioItem = radioPrivate;
                    lastRadioItem.SetSelected(true);
                    ActiveGameObject(txtPrivacyTitle.gameObject, true);
                    ActiveGameObject(radioPrivate.gameObject, false);
                    ActiveGameObject(radioFriend.gameObject, false);
                    ActiveGameObject(radioPublic.gameObject, true);
                    radioPublic.transform.position = radioPrivate.transform.position;
                    radioPublic.SetSelected(true);
                    ActiveGameObject(txtPrivacyTips.gameObject, true);
                    txtPrivacyTips.text = "个人空间将对所有人开放";
                }
                else
                {
                    ActiveGameObject(txtPrivacyTitle.gameObject, false);
                    ActiveGameObject(radioPrivate.gameObject, false);
                    ActiveGameObject(radioFriend.gameObject, false);
                    ActiveGameObject(radioPublic.gameObject, false);
                    ActiveGameObject(txtPrivacyTips.gameObject, false);
                }
            }

            txtSpaceID.text = NetworkManager.Instance.CurSpaceCopyId.ToString();
            // Rebuilds the ID row's layout now, so the horizontal group resizes to the new text
            // width in this frame instead of at the next layout pass.
            LayoutRebuilder.ForceRebuildLayoutImmediate(layoutSpaceIDRTrans);
            
            SetPlayerInfo();
            // The callback can arrive after Close has destroyed the window, so it checks BaseMono
            // and the item before touching the text. A null item leaves the name as it is.
            SpaceManager.GetProjectInfo((long)DllMain.curSpaceId, (err, item) =>
            {
                if (BaseMono != null && BaseMono.gameObject != null && item != null)
                {
                    txtSpaceName.text = item.name;
                }
            });
        }

        /// <summary>
        /// Calls SetActive only when the state differs, and returns whether anything changed.
        /// go.gameObject on a GameObject is the object itself.
        /// </summary>
        private static bool ActiveGameObject(GameObject go, bool active)
        {
            if (go.gameObject.activeSelf != active)
            {
                go.gameObject.SetActive(active);
                return true;
            }
            return false;
        }
        public override void Start()
        {
        }

        

        public void Show()
        {
            UIManager.Instance.Open(base.gameObject);
        }

        public void Close()
        {
            // Unregisters the window from UIManager, then destroys its object.
            UIManager.Instance.Close(base.gameObject);
            GameObject.Destroy(BaseMono.gameObject);
        }

        private void OnClickRadioItem(PersonalSpaceRadioItem item)
        {
            // Deselects the previous item only when a different one is clicked; clicking the same
            // item keeps it selected.
            if (lastRadioItem != null && lastRadioItem != item)
            {
                lastRadioItem.SetSelected(false);
            }
            item.SetSelected(true);
            lastRadioItem = item;
        }

        /// <summary>
        /// An empty value means not yet loaded: the getter retries the lookup on every access until
        /// a non-empty host name is found.
        /// </summary>
        private string curSpaceOwnerName = String.Empty;
        private string CurSpaceOwnerName
        {
            get
            {
                if (String.IsNullOrEmpty(curSpaceOwnerName))
                {
                    VarObj varRet;
                    // Parses the JSON string in the space variable and takes its host field. If
                    // the variable is absent, the result stays empty.
                    if (NetworkManager.Instance.CurrentSpace.Pool.AllVars.TryGetValue("space.personal_copy.usr_info", out varRet))
                    {
                        var playerInfo = (string)varRet.Var;

                        LITJSON data = LitJsonIL.JsonMapper.ToObject(playerInfo);
                        curSpaceOwnerName = (string)data["host"];
                    }
                }

                return curSpaceOwnerName;
            }
        }

        /// <summary>
        /// Cached the same way as the owner name, but from the usrid field of the same JSON, which
        /// is parsed again separately.
        /// </summary>
        private string curSpaceOwnerUserId = String.Empty;
        private string CurSpaceOwnerUserId
        {
            get
            {
                if (String.IsNullOrEmpty(curSpaceOwnerUserId))
                {
                    VarObj varRet;
                    if (NetworkManager.Instance.CurrentSpace.Pool.AllVars.TryGetValue("space.personal_copy.usr_info", out varRet))
                    {
                        var playerInfo = (string)varRet.Var;

                        LITJSON data = LitJsonIL.JsonMapper.ToObject(playerInfo);
                        curSpaceOwnerUserId = (string)data["usrid"];
                    }
                }

                return curSpaceOwnerUserId;
            }
        }

        private void SetPlayerInfo()
        {
            // Falls back to the local player's user ID when the owner ID is empty, so the avatar
            // shows the player when no owner info exists.
            string CurSpaceRootUserId = CurSpaceOwnerUserId.IsNullOrEmpty() ? GlobalData.Instance.Me.Avatar.PlayerInfomation.UserId.ToString() : CurSpaceOwnerUserId;
            Utils.GetAvartarHeadIcon(imgPlayerIcon.GetComponent<RawImage>(), CurSpaceRootUserId);
            imgPlayerIcon.color = Color.white;

            // Rewrites the name only when it changes. Names longer than 7 characters get size 32:
            // an 8-character name uses 32, while a 5-character name keeps the prefab's original
            // size.
            if (txtPlayerName.text != CurSpaceOwnerName)
            {
                txtPlayerName.text = CurSpaceOwnerName;
                txtPlayerName.fontSize = CurSpaceOwnerName.Length > 7 ? 32 : txtPlayerNameOriFontSize;
            }
        }

        private void ShowEditorSpaceNamePanel()
        {
            mainPanel.SetActive(false);
            editorPanel.gameObject.SetActive(true);

            // The editor starts from the name currently displayed.
            var spaceName = txtSpaceName.text;
            // The first callback writes the returned string into the name text; the second swaps
            // the main panel back in and hides the editor.
            editorPanel.Show(spaceName,
                (result) =>
                {
                    txtSpaceName.text = result;
                },
                () =>
                {
                    mainPanel.SetActive(true);
                    editorPanel.gameObject.SetActive(false);
                });
        }

        private void HideEditorSpaceNamePanel()
        {

        }


    }

}
