/*
 * Coupon redemption window: the user types a code, and Confirm posts it as coupon_id to the
 * ticket-check endpoint. The response's code field then picks a success or error message. VR
 * builds use a VrInputField that Update polls, while other builds use a Unity InputField whose
 * onValueChanged keeps the Clear and Confirm buttons in step with the text. A wrong code starts a
 * countdown coroutine on the App singleton that locks input for five seconds. Because that
 * coroutine outlives the window, OnEnable keeps the lock if the window is reopened mid-countdown.
 * The KEY_PROFILE message closes the window.
 */
using System;
using System.Collections;
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.UI;
using com.ootii.Messages;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using XRBehaviour = Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviour;

namespace Hotfix.Standard.UI
{
    class CouponInputWindow : XRBehaviour
    {
        private InputField inputField;
        private Baidu.VR.IME.VrInputField vrInputField;

        private Button cancelBtn;
        private Button confirmBtn;
        private Text confirmText;
        /// <summary>
        /// Tint for the Confirm label while Confirm is unavailable: white at 30% alpha.
        /// </summary>
        private Color disabledColor = new Color(1f, 1f, 1f, 0.3f);

        private Button clearBtn;

        private Text errorTips;
        /// <summary>
        /// One wait object is cached and reused for every tick of the countdown.
        /// </summary>
        private WaitForSeconds wait1s = new WaitForSeconds(1f);

        private string inputCode;
        /// <summary>
        /// Mirrors the last EnableInput call. Update refreshes the VR button state only while this
        /// is true, so typed text cannot re-enable Confirm during the lockout.
        /// </summary>
        private bool enableInput;

        // 输入错误后，等待的协程
        private IEnumerator waitCoroutine;


        public override void Awake()
        {
            // Child slots from Utils.Get: 0 is the input field, 1 Cancel, 2 Confirm, 3 Clear and 4
            // the error text. The Confirm label is the Confirm button's first child.
            cancelBtn = Utils.Get(1, this).GetComponent<Button>();
            confirmBtn = Utils.Get(2, this).GetComponent<Button>();
            confirmText = confirmBtn.transform.GetChild(0).GetComponent<Text>();
            clearBtn = Utils.Get(3, this).GetComponent<Button>();
            errorTips = Utils.Get(4, this).GetComponent<Text>();

            // Only one of vrInputField and inputField gets assigned, depending on the platform, so
            // every later access branches on DllMain.curPlatform in the same way.
            if (DllMain.curPlatform == PlatformPath.VR)
            {
                vrInputField = Utils.Get(0, this).GetComponent<Baidu.VR.IME.VrInputField>();

                // In VR, Clear only resets the text; the button states catch up on the next
                // Update.
                clearBtn.onClick.AddListener(()=> { vrInputField.text = ""; });
            }
            else
            {
                inputField = Utils.Get(0, this).GetComponent<InputField>();
                inputField.caretBlinkRate = 1f;

                // Example: typing "A" shows Clear, enables Confirm and turns its label white.
                // Deleting back to "" reverses all three.
                inputField.onValueChanged.AddListener(text =>
                {
                    clearBtn.gameObject.SetActive(text != "");
                    confirmBtn.interactable = text != "";
                    confirmText.color = text != "" ? Color.white : disabledColor;
                });

                clearBtn.onClick.AddListener(() =>
                {
                    inputField.text = "";
                });
            }


            confirmBtn.onClick.AddListener(OnClickConfirm);
            cancelBtn.onClick.AddListener(() =>
            {
                Utils.Close(BaseMono.gameObject);
            });
            // Registered once here and removed in OnDestroy, so the listener persists across
            // enable and disable.
            MessageDispatcher.AddListener(ShortcutKeysManager.KEY_PROFILE, HidePanel);
        }

        public override void OnEnable()
        {
            clearBtn.gameObject.SetActive(false);
            if (DllMain.curPlatform == PlatformPath.VR)
            {
                vrInputField.text = "";
            }
            else
            {
                inputField.text = "";
            }

            // If a countdown from an earlier wrong code is still running, its error text and
            // disabled input are left for the coroutine to restore. Every opening still starts
            // with empty text and a disabled Confirm.
            if (waitCoroutine == null)
            {
                errorTips.gameObject.SetActive(false);
                EnableInput(true);
            }
            // else keep on coroutine

            confirmBtn.interactable = false;
            confirmText.color = disabledColor;
            // This message and ConferenceEnableAWSD in OnDisable bracket the time the window is
            // enabled.
            MessageDispatcher.SendMessage("ConferenceDisableAWSD", 0f);
        }

        public override void OnDisable()
        {
            MessageDispatcher.SendMessage("ConferenceEnableAWSD", 0f);
        }

        public override void Update()
        {
            if (DllMain.curPlatform == PlatformPath.VR && enableInput)
            {
                clearBtn.gameObject.SetActive(!vrInputField.text.IsNullOrEmpty());
                confirmBtn.interactable = !vrInputField.text.IsNullOrEmpty();
                confirmText.color = vrInputField.text.IsNullOrEmpty() ? disabledColor : Color.white;
            }
        }

        private void OnClickConfirm()
        {
            // Reads whichever field this platform uses and sends it as the JSON body {"coupon_id":
            // code}.
            inputCode = DllMain.curPlatform == PlatformPath.VR ? vrInputField.text : inputField.text;
            var data = new Baidu.VR.LitJson.JsonData();
            data["coupon_id"] = inputCode;
            Core.InternalRpc.Http(HotfixHttpProtocol.TicketCheckUrl, "POST", data.ToJson(), (errorCode, message) =>
            {
                // A non-zero transport error skips parsing and shows the generic error.
                if(errorCode == 0)
                {
                    var json = Baidu.VR.LitJson.JsonMapper.ToObject(message);
                    var status = "";
                    // A missing or unreadable code field is logged and leaves status empty, which
                    // leads to OnOtherError.
                    try
                    {
                        status = json["code"].ToString();
                    }
                    catch (Exception e)
                    {
                        LoggerUtils.LogError("CouponInputWindow error:" + e.Message);
                    }

                    if(status == "")
                    {
                        OnOtherError();
                    }
                    else
                    {
                        // Status mapping: 0 means success, -58 the repeat limit, -59 already used,
                        // -61 a wrong code (with the five-second lockout), and any other value the
                        // generic error.
                        if(Utils.TryParseInt(status) == 0)
                        {
                            OnInputSuccess();
                        }
                        else
                        {
                            if (Utils.TryParseInt(status) == -58)
                            {
                                OnRepeatTimesExceed();
                            }
                            else if (Utils.TryParseInt(status) == -59)
                            {
                                OnCouponUsed();
                            }
                            else if (Utils.TryParseInt(status) == -61)
                            {
                                OnInputError();
                            } else
                            {
                                OnOtherError();
                            }
                        }
                    }
                }
                else
                {
                    OnOtherError();
                }
            }, true, false);
        }


        /// <summary>
        /// Only this error path locks input. A countdown already in progress is stopped and
        /// replaced, so a further wrong code restarts the count at 5 instead of running two
        /// coroutines.
        /// </summary>
        private void OnInputError()
        {
            errorTips.text = Utils.GetText("Coupon_InputError");
            errorTips.gameObject.SetActive(true);
            // if already running wait
            if (waitCoroutine != null)
            {
                // Coroutines run on the App singleton rather than on this window, so the countdown
                // keeps going after the window is closed.
                Baidu.VR.SingletonDontDestroy<App>.Instance.StopCoroutine(waitCoroutine);
            }

            waitCoroutine = Wait5Seconds();
            Baidu.VR.SingletonDontDestroy<App>.Instance.StartCoroutine(waitCoroutine);
        }

        private void OnRepeatTimesExceed()
        {
            errorTips.text = Utils.GetText("Coupon_RepeatTimeExceed");
            errorTips.gameObject.SetActive(true);
        }

        private void OnInputSuccess()
        {
            Baidu.Meta.MCK.UI.Utils.ShowTips(Utils.GetText("Coupon_InputSuccess"));
            // On success the window closes itself after showing the tip.
            Utils.Close(BaseMono.gameObject);
        }

        private void OnCouponUsed()
        {
            errorTips.text = Utils.GetText("Coupon_Used");
            errorTips.gameObject.SetActive(true);
        }

        private void OnOtherError()
        {
            errorTips.text = Utils.GetText("Coupon_OtherError");
            errorTips.gameObject.SetActive(true);
        }

        private void OnInputMultipleTickets()
        {
            Utils.OpenWindow("UI/ServiceRetaining.prefab",ui=> {
                var retain = ui.gameObject.GetComponent<CommonRemindWindow>();
                retain.Init("券码信息错误", $"尊敬的用户您好：经系统查询，您输入的券码信息有误，请与工人员取得联系，尽快为您处理。您可以拨打热线电话：123456789，告知工作员位券码信息兑换有误，将亏第一时间为您处理。", RemindWindowType.Full, "", "我知道了", RemindWindowColor.Red);
                retain.onConfirmClick.AddListener(() => {
                    Utils.Close(ui.gameObject);
                });
            });
        }


        /// <summary>
        /// Counts 5, 4, 3, 2, 1, showing Coupon_InputLater with the remaining seconds once per
        /// second. It then hides the tip, restores input and nulls waitCoroutine, so OnEnable sees
        /// that no lockout is pending.
        /// </summary>
        private IEnumerator Wait5Seconds()
        {
            EnableInput(false);
            for (int i = 5; i > 0; i--)
            {
                errorTips.text = Utils.GetText("Coupon_InputLater", i);
                yield return wait1s;
            }

            errorTips.gameObject.SetActive(false);
            EnableInput(true);
            waitCoroutine = null;
        }


        // 控制输入框和确认按钮enable
        private void EnableInput(bool enable)
        {
            // Also sets enableInput, which gates the VR refresh in Update. Enabling makes Confirm
            // clickable even with empty text, until the next value change or Update corrects it.
            if (DllMain.curPlatform == PlatformPath.VR)
            {
                vrInputField.interactable = enable;
            }
            else
            {
                inputField.interactable = enable;
            }
            confirmBtn.interactable = enable;
            confirmText.color = enable ? Color.white : disabledColor;
            enableInput = enable;
        }



        /// <summary>
        /// KEY_PROFILE handler: resets the error tip and input, and drops the coroutine handle
        /// before closing, so the next OnEnable treats the window as unlocked.
        /// </summary>
        private void HidePanel(IMessage rMessage)
        {
            errorTips.gameObject.SetActive(false);
            EnableInput(true);
            waitCoroutine = null;
            Utils.Close(BaseMono.gameObject);
        }

        /// <summary>
        /// 释放资源(消息)
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();
            // Must use the same key and handler that Awake registered.
            MessageDispatcher.RemoveListener(ShortcutKeysManager.KEY_PROFILE, this.HidePanel);
        }


    }
}
