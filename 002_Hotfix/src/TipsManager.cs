using System;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Baidu.VR;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.UI;
using Baidu.Meta.MCK.Friend;
using Hotfix.Standard.UI.Bracelet;

namespace Hotfix
{
    public class TipsManager
    {
        private static TipsManager instance;
        private static readonly object lockObj = new object();

        public static TipsManager Instance
        {
            get
            {
                // The lock makes sure concurrent first calls create only one instance.
                lock (lockObj)
                {
                    if (instance == null)
                    {
                        instance = new TipsManager();
                    }
                }
                return instance;
            }
        }

        public void ShowFriendApplyTips(Baidu.Meta.MCK.MetaCore.Friend friend)
        {
            // Tips are shown only when curPlatform is 1; otherwise the call does nothing.
            if (DllMain.curPlatform != 1)
            {
                return;
            }
            Addressables.InstantiateAsync(Singleton2<AssetsCenter>.Instance.GetAssetsPath("UI/BraceletAgreePanel.prefab")).Completed += (AsyncOperationHandle<GameObject> handle) =>
            {
                GameObject go = handle.Result;
                go.GetComponent<VRFriendRequestPanel>().friend = friend;
                Singleton2<UIManager>.Instance.braceletUI.AddMessage(go);
                // The panel is destroyed ten seconds after it is shown; the null check covers a
                // panel already destroyed.
                Timer.DelayInvoke(10f, () =>
                {
                    if (go != null)
                    {
                        UnityEngine.Object.Destroy(go);
                    }
                });
            };
        }

        public void ShowFriendApplyResponseTips(FriendApplyAnswer apply)
        {
            if (DllMain.curPlatform != 1)
            {
                return;
            }
            // Queued through TipsQueManager, unlike the friend request tip, which is shown right
            // away.
            Baidu.VR.Singleton<Standard.UI.TipsQueManager>.Instance.Enqueue(() =>
            {
                AsyncOperationHandle<GameObject> operation = Addressables.InstantiateAsync(Singleton2<AssetsCenter>.Instance.GetAssetsPath("UI/BraceletVerifyPanel.prefab"));
                operation.Completed += (AsyncOperationHandle<GameObject> handle) =>
                {
                    GameObject go = handle.Result;
                    go.GetComponent<VRFriendApplyResultPanel>().apply = apply;
                    Singleton2<UIManager>.Instance.braceletUI.AddMessage(go);
                    Timer.DelayInvoke(10f, () =>
                    {
                        if (go != null)
                        {
                            UnityEngine.Object.Destroy(go);
                        }
                    });
                };
            });
        }

        public void ShowMarqueeTips(string title, string message, int lifeTime, Sprite icon = null)
        {
            if (DllMain.curPlatform == 1)
            {
                Addressables.InstantiateAsync(Singleton2<AssetsCenter>.Instance.GetAssetsPath("UI/VR_MarqueePupWindow.prefab")).Completed += (AsyncOperationHandle<GameObject> handle) =>
                {
                    GameObject go = handle.Result;
                    // The shown text joins title and message with a colon, such as "News:Hello".
                    go.GetComponent<VR_MarqueePupWindow>().message = title + ":" + message;
                    // lifeTime is passed to the window; this method sets no destroy timer of its
                    // own.
                    go.GetComponent<VR_MarqueePupWindow>().duration = lifeTime;
                    Singleton2<UIManager>.Instance.braceletUI.AddMessage(go);
                };
            }
        }

        public void ShowVRTips(GameObject go, float time)
        {
            if (DllMain.curPlatform != 1)
            {
                return;
            }
            Singleton2<UIManager>.Instance.braceletUI.AddMessage(go);
            // A time of zero or less leaves the tip up until its owner removes it.
            if (time > 0)
            {
                Timer.DelayInvoke(time, () =>
                {
                    if (go != null)
                    {
                        UnityEngine.Object.Destroy(go);
                    }
                });
            }
        }

        public void ShowCustomTips(string prefab, bool autoDestroy, Action<GameObject> onShow)
        {
            Addressables.InstantiateAsync(prefab).Completed += (AsyncOperationHandle<GameObject> handle) =>
            {
                GameObject go = handle.Result;
                // On VR the tip goes to the bracelet like the other tips; elsewhere it opens as UI.
                if (DllMain.curPlatform == 1)
                {
                    Singleton2<UIManager>.Instance.braceletUI.AddMessage(go);
                }
                else
                {
                    Singleton2<UIManager>.Instance.Open(go);
                }
                onShow?.Invoke(go);
                if (autoDestroy)
                {
                    Timer.DelayInvoke(10f, () =>
                    {
                        if (go != null)
                        {
                            UnityEngine.Object.Destroy(go);
                        }
                    });
                }
            };
        }

        public bool IsShowOnVehicleTips()
        {
            var me = Baidu.VR.Singleton<GlobalData>.Instance.Me;
            if (me == null)
            {
                return false;
            }
            // Returns true whenever the player is on a vehicle and shows the warning as a side
            // effect, so every call shows it again.
            bool onVehicle = me.IsOnVehicle;
            if (onVehicle)
            {
                Baidu.Meta.MCK.UI.Utils.ShowTips("OnVehicleTips");
            }
            return onVehicle;
        }
    }
}
