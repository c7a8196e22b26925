/*
 * Implements the main UI adaptor, mostly by forwarding calls to voice, player, clothing,
 * collection, download, shortcut-key and report singletons and to DllMain. A few members do their
 * own work. Mobile taps are raycast from the third-person camera to activity boards. The one-click
 * teleport button is built from the first entrance and an icon downloaded in a coroutine. The
 * violation notice window is replaced by a newly instantiated prefab. TrySetCallBack polls every
 * frame until a component appears. The class keeps no fields, so all shared state lives in the
 * singletons and in DllMain.
 */
using System;
using System.Collections;
using System.Net.NetworkInformation;
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.Config.Protocol;
using Baidu.Meta.MCK.Environment;
using Baidu.Meta.MCK.MainUI.Meeting;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.MetaCore.Adaptor;
using Baidu.Meta.MCK.MetaEntrance;
using Baidu.Meta.MCK.AvatarLogic;
using Baidu.Meta.MCK.BuiltinAvatar;
using Baidu.APPFramework.Core;
using Baidu.Meta.MCK.Avatar.Create;
using Baidu.VR;
using Baidu.VR.Zion.Global;
using Baidu.VR.Zion.Global.Message;
using Baidu.Meta.MCK.MainUI.Adaptor;
using Baidu.Meta.MCK.UI;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.UI;
using com.ootii.Messages;
using UnityEngine.ResourceManagement.AsyncOperations;
using Ralvaza;
using Hotfix.Standard.UI.Collection;
using Hotfix.DataUpload;
using Hotfix.Standard;
using Hotfix.Standard.UI;
using UnityEngine.Networking;


namespace Hotfix.Custom.Adaptor
{
    public class MainUIServiceAdaptor : IMainUIServiceAdaptor
    {
        public bool IsVoiceListening
        {
            get=>Singleton2<VoiceCheck>.Instance.IsListening();
        }

        public bool IsGetRoleInfo
        {
            // Role info counts as present only when the array is non-null and has at least one
            // entry.
            get => DllMain.roles != null && DllMain.roles.Length > 0;
        }

        public void StartXiaodu()
        {
            Singleton2<VoiceCheck>.Instance.StartXiaodu();
        }

        public void CloseXiaoDu()
        {
            Singleton2<VoiceCheck>.Instance.CloseXiaoDu();
        }

        public void OpenVoiceWindow()
        {
            Singleton2<VoiceCheck>.Instance.OpenWindow();
        }

        public void UpdateHitActivityBoard(PointerEventData eventData)
        {
            //手机端点击看板进入对应活动场景
            if (App.IsMobile)
            {
                // Casts a ray from the current mouse position through the player's third-person
                // camera. The parent of the hit object, not the object itself, is expected to
                // carry ActivityBoardBase; a miss, a missing parent or a missing component does
                // nothing.
                Camera cam = Singleton2<Player>.Instance.GetComponent<Baidu.Meta.MCK.MetaCore.PlayerThirdCamera>().GetThirdCamera();
                Ray hitRay = cam.ScreenPointToRay(Input.mousePosition);
                if (Physics.Raycast(hitRay, out RaycastHit hit))
                {
                    Transform activityBoard = hit.transform.parent;
                    if (activityBoard != null)
                    {
                        Hotfix.Standard.BigWorld.ActivityDisplayBoard.ActivityBoardBase activityBase = activityBoard.GetComponent<Hotfix.Standard.BigWorld.ActivityDisplayBoard.ActivityBoardBase>();
                        activityBase?.OnMobileTriggerClick();
                    }
                }
            }
        }

        public void ShowToMeetingBtn(Transform toMeeting)
        {
            // Shown only outside VR when the first entrance has state 1. In every other case a log
            // line is written and the button's active state is left as it is.
            if (!App.IsVR && GlobalData.Instance.EntranceList.Count>0 && GlobalData.Instance.EntranceList[0].state == 1)
            {
                toMeeting.gameObject.SetActive(true);
            }
            else
            {
                LoggerUtils.Log("未配置一键传送", "MainUI");
            }
        }
        /// <summary>
        /// Hides the button first and shows it again only after the icon download succeeds, so a
        /// failed download leaves it hidden. succ receives the download result, but it is never
        /// called in VR or when the first entrance is missing or not in state 1.
        /// </summary>
        public void LoadEntrance(Transform toMeeting, Action<bool> succ)
        {
            if (!App.IsVR)
            {
                toMeeting.gameObject.SetActive(false);
                if (GlobalData.Instance.EntranceList.Count > 0 && GlobalData.Instance.EntranceList[0].state == 1)
                {
                    Transform icon = toMeeting.Find("icon");
                    // The coroutine runs on the App singleton, because this adaptor is not a
                    // MonoBehaviour and cannot start one itself.
                    SingletonDontDestroy<App>.Instance.StartCoroutine(
                        DownloadSprite(icon.GetComponent<Image>(), GlobalData.Instance.EntranceList[0].iconNormal, (succeed) =>
                        {
                            if (succeed)
                            {
                                Transform mask = toMeeting.Find("Mask");
                                mask.GetComponentInChildren<Text>().text = GlobalData.Instance.EntranceList[0].title;
                                toMeeting.gameObject.SetActive(true);
                            }
                            succ?.Invoke(succeed);
                        })
                        );

                }
            }
        }
        /// <summary>
        /// Network errors and HTTP error responses count as failure; only a good answer builds a
        /// sprite from the returned texture.
        /// </summary>
        IEnumerator DownloadSprite(Image image, string url, Action<bool> onFinished)
        {
            UnityWebRequest wr = new UnityWebRequest(url);
            DownloadHandlerTexture texD1 = new DownloadHandlerTexture();
            wr.downloadHandler = texD1;
            yield return wr.SendWebRequest();
            if (!wr.isNetworkError && !wr.isHttpError)
            {
                // The rect covers the whole texture and the pivot (0.5, 0.5) centres it; for
                // example, a 128x64 texture gives Rect(0, 0, 128, 64).
                image.sprite = UnityEngine.Sprite.Create(texD1.texture, new UnityEngine.Rect(0, 0, texD1.texture.width, texD1.texture.height), new UnityEngine.Vector2(0.5f, 0.5f));
                onFinished?.Invoke(true);
            }
            else
            {
                onFinished?.Invoke(false);
            }
        }

        public bool IsInPersonSpace
        {
            get => DllMain.IsInPersonSpace;
        }

        public bool IsVRAvatarUIStateDefault
        {
            get => Baidu.Meta.MCK.MetaCore.Singleton<AvatarVRUIManager>.Inst.CurVRAvatarUIState == VRAvatarUIState.DEFAULT_STATE;
        }

        public string Role0Name
        {
            // Like IsGetRoleInfo, a null or empty list counts as no role.
            get => DllMain.roles != null && DllMain.roles.Length > 0 ? DllMain.roles[0]?.name ?? "" : "";
        }

        public void OpenClothingPropPanel()
        {
            // true is passed on as OpenClothingPropPanel's only argument.
            Baidu.Meta.MCK.MetaCore.Singleton<ClothingPropsManager>.Inst.OpenClothingPropPanel(true);
        }

        public void OpenVitualIntroducePanel(Action cb)
        {
            Baidu.Meta.MCK.MetaCore.Singleton<ClothingPropsManager>.Inst.OpenVitualIntroducePanel(cb);
        }

        public void OpenCollectionPanel()
        {
            Standard.Singleton<CollectionManager>.Inst.OpenCollectionPanel();
        }

        public void SaveLastPipline()
        {
            Standard.Singleton<AvatarPiplineMngr>.Inst.SaveLastPipline();
        }

        public void ChangePipline(bool val)
        {
            // No completion callback is passed to ChangePipline.
            Standard.Singleton<AvatarPiplineMngr>.Inst.ChangePipline(val, null);
        }

        public void SetAvatarParamIsFirstCreate(bool val)
        {
            Standard.Singleton<DataUploadMngr>.Inst.AvatarParam.IsFirstCreate = val;
        }

        public void GotoConferenceHaTwoPanel()
        {
            DllMain.GotoConferenceHaTwoPanel();
        }

        public void GotoConferenceHaNoPanel(int state)
        {
            DllMain.GotoConferenceHaNoPanel(state);
        }

        public void ReportMic(string val)
        {
            DllMain.ReportMic(val);
        }

        public void ReportPersonalCenter(string val)
        {
            DllMain.ReportPersonalCenter(val);
        }

        public void ShowMarqueeTips(string title,string message,int lifeTime)
        {
            // No callback is passed to the marquee tip.
            TipsManager.Instance.ShowMarqueeTips(title, message, lifeTime, null);
        }

        public void ResetScene()
        {
            DllMain.ResetScene();
        }

        public void ShowPersonalSpaceInfoWindow()
        {
            // Instantiation is asynchronous, so Show runs only once the prefab instance is ready;
            // the handle is not kept.
            AsyncOperationHandle<GameObject> handle = Addressables.InstantiateAsync(AssetsCenter.Instance.GetAssetsPath("UI/PersonalSpaceInfoWindow.prefab"));
            handle.Completed += obj =>
            {
                var comp = obj.Result.GetComponent<PersonalSpaceInfoWindow>();
                comp.Show();
            };
        }

        /// <summary>
        /// Any existing window object is closed and destroyed both before the load and again when
        /// the load completes. Because the lambdas capture the parameter, after completion it
        /// refers to the new instance, and the close callback closes and destroys that instance.
        /// </summary>
        public void ShowViolationNoticeWindow(GameObject violationNoticeUIObject)
        {
            if (violationNoticeUIObject != null)
            {
                UIManager.Instance.Close(violationNoticeUIObject);
                GameObject.Destroy(violationNoticeUIObject);
            }
            AsyncOperationHandle<GameObject> handle = Addressables.InstantiateAsync(AssetsCenter.Instance.GetAssetsPath("UI/ViolationNoticeWindow.prefab"));
            handle.Completed += obj =>
            {
                if (violationNoticeUIObject != null)
                {
                    UIManager.Instance.Close(violationNoticeUIObject);
                    GameObject.Destroy(violationNoticeUIObject);
                }
                violationNoticeUIObject = obj.Result;
                violationNoticeUIObject.GetComponent<ViolationNoticeWindow>().closeNotice = () =>
                {
                    UIManager.Instance.Close(violationNoticeUIObject);
                    GameObject.Destroy(violationNoticeUIObject);
                };
                // The window's content is filled from the network manager's forbidCnt.
                violationNoticeUIObject.GetComponent<ViolationNoticeWindow>().SetUIContent(NetworkManager.Instance.forbidCnt);
                UIManager.Instance.Open(violationNoticeUIObject);
            };
        }

        public void GetAvartarHeadIcon(RawImage rawImg, string userID)
        {
            Standard.Utils.GetAvartarHeadIcon(rawImg, userID);
        }

        public void UserDefinedBarMngr_Init(
            GameObject lt = null,
            GameObject lm = null,
            GameObject lb = null,
            GameObject rt = null,
            GameObject rm = null,
            GameObject rb = null)
        {
            Standard.Singleton<UserDefinedBarMngr>.Inst.Init(lt, lm, lb, rt, rm, rb);
        }

        public void UserDefinedBarMngr_Clear()
        {
            Standard.Singleton<UserDefinedBarMngr>.Inst.Clear();
        }

        /// <summary>
        /// The result of TryParse is ignored. On failure it still overwrites res with the enum's
        /// zero value, which is then passed on. Numeric strings are accepted too, so "3" parses to
        /// the value 3.
        /// </summary>
        public void ShowShortKeyWindow(string keyenum)
        {
            ShortcutKeysManager.KeyType res = ShortcutKeysManager.KeyType.None;
            Enum.TryParse(keyenum, out res);
            ShortcutKeysManager.ShowingWindow(res, null);
        }

        public void ShortKeyHideWindow(string keyenum)
        {
            // Same unchecked parsing as ShowShortKeyWindow.
            ShortcutKeysManager.KeyType res = ShortcutKeysManager.KeyType.None;
            Enum.TryParse(keyenum, out res);
            ShortcutKeysManager.HidingWindow(res);
        }

        public void ShortKeySwitchOnOff(string keyenum)
        {
            // Same unchecked parsing as ShowShortKeyWindow.
            ShortcutKeysManager.KeyType res = ShortcutKeysManager.KeyType.None;
            Enum.TryParse(keyenum, out res);
            ShortcutKeysManager.SwitchOnOff(res);
        }

        public void ShortKeyOnEscTriggered()
        {
            ShortcutKeysManager.OnEscTriggered();
        }

        public void ShortKeyOnConfirm()
        {
            ShortcutKeysManager.OnConfirm();
        }

        public void OpenXirangStore()
        {
            Core.Rpc.OpenXirangStore();
        }

        public bool IsDownloading
        {
            get => Standard.Singleton<ZoneDownload_UIManager>.Inst.IsDownloading();
        }

        public int GetNewCount
        {
            get => Standard.Singleton<ZoneDownload_UIManager>.Inst.GetNewCount();
        }

        public void OpenDownloadPanel()
        {
            Standard.Singleton<ZoneDownload_UIManager>.Inst.OpenDownloadPanel();
        }

        public bool IsCloseMeetingPanel
        {
            // Reads and writes DllMain's flag directly, so the value is shared with everything
            // else that uses it.
            get { return DllMain.iSCloseMeetingPanel; }
            set { DllMain.iSCloseMeetingPanel = value; }
        }

        public bool IsClothingPropsRedNew
        {
            get
            {
                // True as soon as any clothing-props entry reports HasNew; an empty list gives
                // false.
                for (int i = 0; i < Baidu.Meta.MCK.MetaCore.Singleton<ClothingPropsManager>.Inst.datas.Count; i++)
                {
                    if (Baidu.Meta.MCK.MetaCore.Singleton<ClothingPropsManager>.Inst.datas[i].HasNew())
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool SCGestureIsSelectedObj(IMessage rMessage)
        {
            // Direct casts: a payload of another type, or an arg1 that is not a bool, throws
            // InvalidCastException. A null payload gives false.
            Args1 args1 = (Args1)rMessage.Data;
            if (args1 != null)
                return (bool)args1.arg1;
            return false;
        }

        /// <summary>
        /// Checks once per frame, at the end of the frame, for FriendMutualComponent on tf's
        /// grandparent. When it is found, cb is added to VRCallBack exactly once. The yield comes
        /// after the check, so even a component that is already there is subscribed one frame
        /// later. There is no timeout, so the coroutine keeps polling until the component appears.
        /// </summary>
        public IEnumerator TrySetCallBack(Transform tf, Action<float> cb)
        {
            WaitForEndOfFrame eof = new WaitForEndOfFrame();
            FriendMutualComponent component = null;
            while (component == null)
            {
                if (tf.parent != null && tf.parent.parent != null)
                {
                    component = tf.parent.parent.GetComponent<FriendMutualComponent>();
                }

                yield return eof;
            }
            component.VRCallBack += cb;

        }
        public void ShowAvatarResetParent(GameObject comp)
        {
            // The null-conditional call makes this a no-op when the panel component is absent, as
            // in ShowAvatarOnPanelOpen.
            comp.transform.GetComponent<Standard.UI.IntegratedPanels.IntegratedPanel_ShowAvatar>()?.ResetParent();
        }

        public void ShowAvatarOnPanelOpen(GameObject comp)
        {
            comp.transform.GetComponent<Standard.UI.IntegratedPanels.IntegratedPanel_ShowAvatar>()?.OnPanelOpen();
        }
    }
}
