// ReSharper disable once CheckNamespace
namespace Hotfix.Standard.UI.Role
{
    using System;
    using System.Text;
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.Events;
    using UnityEngine.EventSystems;
    using System.Text.RegularExpressions;
    using UnityEngine.AddressableAssets;
    using UnityEngine.ResourceManagement.AsyncOperations;
    using Baidu.VR;
    using Baidu.Meta.MCK.UI;
    using Baidu.APPFramework.Utility;
    using Baidu.Meta.MCK.Config.Define;
    using Baidu.APPFramework.Native;
    using Baidu.Meta.MCK.MetaCore;
    using Baidu.Meta.MCK.MetaCore.Message;
    using com.ootii.Messages;
    using Baidu.VR.Zion.Internal.ILRuntimeAddition;

    /// <summary>
    /// A player edits the first role's name in this panel. The name is checked locally against
    /// createNameRegex, then checked by the server for blocked words, and only after that sent as a
    /// role change. Static roleName holds the candidate name and is refreshed from the input field
    /// whenever markup is stripped.
    /// </summary>
    class ChangeName : XRBehaviour
    {
        private Text title;
        private InputField mobileInputField;
        private Text tips;
        private Text nextText;
        private Text placeholderText;
        private Button randomNameBtn;
        private Button btnCLose;
        private GameObject btnNext;

        public Action onCreateNameComplete;

        /// <summary>
        /// Holds the prefix, symbol and suffix lists loaded in Start. RandomNameText reads it, so
        /// it is null until Start has run.
        /// </summary>
        RandomNameData randomNameData;

        /// <summary>
        /// 禁用VR字符限制
        /// </summary>
        bool isStopVrCharLimit = false;

        /// <summary>
        /// It is static, so every instance shares the value and it outlives a closed panel.
        /// OnClickNext re-reads it from the input field before validating.
        /// </summary>
        public static string roleName = "";
        /// <summary>
        /// Accepts 1 to 12 characters, each an ASCII digit, an ASCII letter or a CJK ideograph in
        /// U+4E00–U+9FA5. For example "ab3" passes, while "a b" and a 13-letter name fail.
        /// </summary>
        public static string createNameRegex = "^[\\da-zA-Z\\u4e00-\\u9fa5]{1,12}$";//昵称中可输入文字数量限制，统一英语、中文

        /// <summary>
        /// Built in Start. OnClickNext calls IsMatch on it, so the Next button must not fire before
        /// Start.
        /// </summary>
        Regex mRegular = null;
        /// <summary>
        /// Reused by RandomNameText and cleared before each new name is built.
        /// </summary>
        StringBuilder newName = new StringBuilder();


        /// <summary>
        /// 点击了，阻止UI上点击事件
        /// </summary>
        bool ClickAndWait = false;

        /// <summary>
        /// 点击时刻
        /// </summary>
        float ClickStartTime = 0f;

        /// <summary>
        /// Binds the UI references from the prefab's extra-data slots by fixed index: 0 close
        /// button, 1 random button, 2 next button, 3 input field, 4 placeholder, 5 tip text, 6
        /// title, 7 next label. Reordering the slots in the prefab breaks these lookups.
        /// </summary>
        public override void Awake()
        {
            btnCLose = BaseMono.ExtralDatas[0].parama.gameObject.GetComponent<Button>();
            randomNameBtn = BaseMono.ExtralDatas[1].parama.gameObject.GetComponent<Button>();
            btnNext = BaseMono.ExtralDatas[2].parama.gameObject;
            mobileInputField = BaseMono.ExtralDatas[3].parama.gameObject.GetComponent<InputField>();
            placeholderText = BaseMono.ExtralDatas[4].parama.gameObject.GetComponent<Text>();
            tips = BaseMono.ExtralDatas[5].parama.gameObject.GetComponent<Text>();
            title = BaseMono.ExtralDatas[6].parama.gameObject.GetComponent<Text>();
            nextText = BaseMono.ExtralDatas[7].parama.gameObject.GetComponent<Text>();
        }

        /// <summary>
        /// White at half alpha, used for the neutral hint; error paths switch the tip colour to
        /// red.
        /// </summary>
        private Color tipTxtNormalColor = new Color(1, 1, 1, 0.5f);

        public override void OnEnable()
        {
            // Prefills the field with the current name only when at least one role exists.
            if (DllMain.roles.Length >= 1)
            {
                roleName = DllMain.roles[0].name;
                SetInputFieldText(roleName);
            }
            tips.color = tipTxtNormalColor;
            tips.text = Lang.Instance.FormatString("createname_tips");

            // Paired with the enable message in OnDisable, so the disable lasts exactly while the
            // panel is active.
            MessageDispatcher.SendMessage("ConferenceDisableAWSD", 0);
        }

        public override void OnDisable()
        {
            MessageDispatcher.SendMessage("ConferenceEnableAWSD", 0);
        }

        public override void Start()
        {
            randomNameData = Zion.Instance.MainConfig.GetConfig<RandomNameData>();
            // Pointer-enter on the input field clears the tip and strips the red highlight markup,
            // so the user edits plain text after a failed check.
            EventTrigger.Entry onVrPointerEnterTrigger = new EventTrigger.Entry();
            onVrPointerEnterTrigger.eventID = EventTriggerType.PointerEnter;
            onVrPointerEnterTrigger.callback = new EventTrigger.TriggerEvent();
            UnityAction<BaseEventData> vrCallback = delegate (BaseEventData baseEventData)
            {
                isStopVrCharLimit = false;
                tips.text = "";
                ClearInputTxtRichTxt();
            };
            onVrPointerEnterTrigger.callback.AddListener(vrCallback);

            // Only these platforms get the input-field setup. SetInputFieldText and
            // GetInputFieldText test the same platform list, so on any other platform the field is
            // neither written nor read.
            if (DllMain.curPlatform == PlatformPath.MobilePhoneAndroid ||
                DllMain.curPlatform == PlatformPath.MobilePhoneIOS ||
                DllMain.curPlatform == PlatformPath.PcMac ||
                DllMain.curPlatform == PlatformPath.PcWin ||
                DllMain.curPlatform == PlatformPath.Pad)
            {
                mobileInputField.caretBlinkRate = (1f); 
                // Matches the 12-character upper bound of createNameRegex. SetSpecialTxtRed lifts
                // the limit briefly so that the markup fits.
                mobileInputField.characterLimit = 12;
                mobileInputField.onValueChanged.AddListener((value) =>
                {
                    // Emptying the field restores the neutral hint in its normal colour.
                    if (string.IsNullOrEmpty(value))
                    {
                        tips.color = tipTxtNormalColor;
                        tips.text = Lang.Instance.FormatString("createname_tips");
                    }
                });
                mobileInputField.gameObject.AddComponent<EventTrigger>().triggers.Add(onVrPointerEnterTrigger);
            }

            btnNext.GetComponent<Button>().onClick.AddListener(OnClickNext);

            // The random-name button is wired on every platform except VR.
            if (DllMain.curPlatform != PlatformPath.VR)
            {
                randomNameBtn?.onClick.AddListener(() =>
                {
                    RandomNameText();
                });
            }

            btnCLose?.onClick.AddListener(() =>
            {
                UIManager.Instance.Close(BaseMono.gameObject);
            });

            placeholderText.text = Lang.Instance.FormatString("createname_placeholder");
            tips.color = tipTxtNormalColor;
            tips.text = Lang.Instance.FormatString("createname_tips");
            // roleName is reset and then seeded from the first role, so a value left by an earlier
            // instance is discarded.
            roleName = "";

            if (string.IsNullOrEmpty(roleName))
            {
                roleName = DllMain.roles[0].name;
            }
            SetInputFieldText(roleName);
            mRegular = new Regex(createNameRegex);
        }

        /// <summary>
        /// Builds a name from one random prefix, one random symbol and one random suffix. The int
        /// overload of Random.Range excludes its upper bound, so every list index can be picked.
        /// Nothing happens if any of the three lists is null. The result only reaches roleName when
        /// Next strips markup.
        /// </summary>
        public void RandomNameText()
        {
            if (randomNameData.prefix != null && randomNameData.suffix != null && randomNameData.symbol != null)
            {
                newName.Clear();
                newName.Append(randomNameData.prefix[UnityEngine.Random.Range(0, randomNameData.prefix.Count)]);
                newName.Append(randomNameData.symbol[UnityEngine.Random.Range(0, randomNameData.symbol.Count)]);
                newName.Append(randomNameData.suffix[UnityEngine.Random.Range(0, randomNameData.suffix.Count)]);
                mobileInputField.text = newName.ToString();
            }
        }

        public override void Update()
        {
            // Polls the server-response timeout once per frame.
            ErrorCheck();
        }

        /// <summary>
        /// 超过8秒未获取结果，弹出服务异常提示
        /// </summary>
        private void ErrorCheck()
        {
            if (ClickAndWait)
            {
                // realtimeSinceStartup ignores Time.timeScale. For a click at 100.0 s, the timeout
                // fires on the first frame after 108.0 s.
                if (Time.realtimeSinceStartup - ClickStartTime > 8)
                {
                    //关主面板，弹服务异常提示
                    UIManager.Instance.Close(gameObject);
                    // Cleared before the async load, so the following frames do not open a second
                    // error panel.
                    ClickAndWait = false;

                    //弹出网络有些不稳定
                    var errorPanel = AssetsCenter.Instance.GetAssetsPath("UI/ServiceRetaining.prefab");
                    // Loads the error prompt asynchronously. Its confirm button closes the prompt
                    // and reopens this panel, and its cancel button exits the application.
                    Addressables.InstantiateAsync(errorPanel, null, false).Completed += (AsyncOperationHandle<GameObject> obj) =>
                    {
                        GameObject go = obj.Result;
                        CommonRemindWindow remindWindow = go.GetComponent<CommonRemindWindow>();
                        remindWindow.Init("温馨提示", "服务有些不稳定 \n 请重试!", RemindWindowType.OnlyConfirm, "退出应用", "是", RemindWindowColor.Blue);
                        UIManager.Instance.Open(go);
                        remindWindow.onConfirmClick.AddListener(() =>
                        {
                            UIManager.Instance.Close(go);

                            //打开用户信息页
                            UIManager.Instance.Open(gameObject);
                        });
                        remindWindow.onCancelClick.AddListener(() =>
                        {
                            DeviceInterface.Instance.ExitApp();
                        });
                    };
                }
            }
        }

        /// <summary>
        /// 开关输入框监听，填入新text
        /// </summary>
        /// <param name="text"></param>
        private void SetInputFieldText(string text)
        {
            if (DllMain.curPlatform == PlatformPath.MobilePhoneAndroid ||
                DllMain.curPlatform == PlatformPath.MobilePhoneIOS ||
                DllMain.curPlatform == PlatformPath.PcMac ||
                DllMain.curPlatform == PlatformPath.PcWin ||
                DllMain.curPlatform == PlatformPath.Pad)
            {
                mobileInputField.text = text;
            }
        }

        public string GetInputFieldText()
        {
            if (DllMain.curPlatform == PlatformPath.MobilePhoneAndroid ||
                DllMain.curPlatform == PlatformPath.MobilePhoneIOS ||
                DllMain.curPlatform == PlatformPath.PcMac ||
                DllMain.curPlatform == PlatformPath.PcWin ||
                DllMain.curPlatform == PlatformPath.Pad)
            {
                // Returns empty on other platforms or when the field is missing. In those cases
                // ClearInputTxtRichTxt sets roleName to empty.
                if (mobileInputField != null)
                    return mobileInputField.text;
                else
                    return string.Empty;
            }
            return string.Empty;
        }

        public override bool OnUIEventListener(string EventType, GameObject go)
        {
            // The "Clear" UI event empties the field. Every event is reported as handled by
            // returning true.
            if (EventType == "Clear")
            {
                SetInputFieldText("");
            }
            return true;
        }

        private void OnClickNext()
        {
            try
            {
                // Ignores clicks while a server check is pending. The flag is cleared by the RPC
                // callback or by the 8-second timeout in ErrorCheck.
                if (ClickAndWait)
                {
                    return;
                }

                tips.text = "";
                tips.color = Color.red;
                // Strips earlier highlight markup and copies the field text into roleName, so
                // every check below uses what the user typed.
                ClearInputTxtRichTxt();
                #region All（条件判断）

                //昵称未修改
                if (DllMain.roles.Length != 0)
                {
                    // If the name is unchanged, the panel closes with a tip and no request is
                    // sent.
                    if (DllMain.roles[0].name == roleName)
                    {
                        UIManager.Instance.Close(BaseMono.gameObject);
                        Baidu.Meta.MCK.UI.Utils.ShowTips("昵称未修改！");
                        return;
                    }
                }

                //昵称符合规则
                if (mRegular.IsMatch(roleName))
                {
                    // A one-character name passes the regex but is rejected here as too short, so
                    // the accepted length is 2 to 12.
                    if (roleName.Length == 1)
                    {
                        tips.text = Lang.Instance.FormatString("createname_nameLengthNotEnough");
                        return;
                    }
                }
                #endregion

                // 检查名字（屏蔽词验证）
                if (mRegular.IsMatch(roleName))
                {
                    // Broadcasts the candidate name and starts the timeout clock before the RPC,
                    // so a response that never arrives is caught by ErrorCheck.
                    MessageDispatcher.SendMessageData("CheckUserName", roleName, 0);

                    ClickAndWait = true;
                    ClickStartTime = Time.realtimeSinceStartup;
                    Hotfix.Core.InternalRpc.CheckUserName(roleName, (int errorCode, string message) =>
                    {
                        // The code is compared by enum name. For a value with no named member,
                        // ToString yields its digits, which is how the "1038" branch below can
                        // match.
                        string codeName = ((NetworkErrorCode)errorCode).ToString();
                        //审核通过
                        if (codeName == NetworkErrorCode.QOS_CODE_NONE.ToString())
                        {
                            ClickAndWait = false;

                            UIManager.Instance.Close(BaseMono.gameObject);

                            OnCheckNameOk(roleName);
                        }
                        else
                        {       
                            //关键词验证
                            if (codeName == "1038")
                            {
                                // For a blocked-word rejection, the brackets are removed from the
                                // returned text and each remaining character is highlighted on its
                                // own. For example "[ab]" becomes "ab", which calls
                                // SetSpecialTxtRed("a") and then SetSpecialTxtRed("b").
                                try
                                {
                                    Debug.Log("敏感词：" + message);
                                    message = message.Replace("[", "");
                                    message = message.Replace("]", "");
                                    for (int i = 0; i < message.Length; i++)
                                    {
                                        SetSpecialTxtRed(message[i].ToString());
                                    }
                                    tips.text = Lang.Instance.FormatString("createname_sensitiveInfo");
                                }
                                catch (Exception e)
                                {
                                    LoggerUtils.LogError("createname敏感词错误" + e);
                                }
                            }

                            // Shown for every rejected code, including the blocked-word case.
                            // Clearing the flag then lets further clicks through.
                            Baidu.Meta.MCK.UI.Utils.ShowTips("CREATE_NAME_ERROR1");
                            ClickAndWait = false;
                        }
                    });
                }
                else
                {
                    // The regex failed. Empty input gets the neutral hint back. A name containing
                    // any character outside letters, digits and CJK ideographs, or any slash, has
                    // those characters highlighted in red.
                    if (roleName.IsNullOrEmpty())
                    {
                        Baidu.Meta.MCK.UI.Utils.ShowTips("CREATE_NAME_ERROR2");
                        //不符合规则
                        tips.text = Lang.Instance.FormatString("createname_tips");
                        tips.color = tipTxtNormalColor;
                    }
                    else if (Regex.IsMatch(roleName, "[^a-zA-Z0-9\u4e00-\u9fa5/]+|/+"))
                    {
                        tips.text = Lang.Instance.FormatString("createname_specialChar");
                        SetSpecialTxtRed();
                    }
                    else if (roleName.Contains(" ")) //isSpaceExist
                    {
                        tips.text = Lang.Instance.FormatString("createname_specialChar");
                    }
                    else
                    {
                        // A name made only of allowed characters but too long ends here. For
                        // example, a 13-letter name fails the regex yet contains no disallowed
                        // character.
                        Baidu.Meta.MCK.UI.Utils.ShowTips("CREATE_NAME_ERROR1");
                    }
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("创建名字出错" + e);
            }
        }

        /// <summary>
        /// 维护所有的敏感词提示
        /// </summary>
        /// <param name="privacyTxt">敏感词汇；为空时只把非法字符染红</param>
        private void SetSpecialTxtRed(string privacyTxt = "")
        {//格式：<color=red>敏感词汇</color>     剩下不变
            // A characterLimit of 0 means no limit, so the added colour tags are not cut off. The
            // limit of 12 is restored at the end.
            if (mobileInputField != null)
            {
                mobileInputField.characterLimit = 0;
            }
            isStopVrCharLimit = true;

            bool isSpecialTxtRepRed;//是否为特殊文本变色
            StringBuilder stb = null;

            Regex specialCharReg = null;

            if (!string.IsNullOrEmpty(privacyTxt))
            {
                isSpecialTxtRepRed = false;
            }
            else
            {
                isSpecialTxtRepRed = true;
                // Same pattern as the check in OnClickNext, so the highlighted characters are
                // exactly those that made that check fail.
                specialCharReg = new Regex("[^a-zA-Z0-9\u4e00-\u9fa5/]+|/+");
            }

            string resStr = "";
            if (isSpecialTxtRepRed)
            {
                stb = new StringBuilder();
                string str = GetInputFieldText();
                // Tests one character at a time and wraps each offending character in its own tag.
                // For example "a!b" becomes "a<color=red>!</color>b".
                for (int i = 0; i < str.Length; i++)
                {
                    char c = str[i];
                    resStr = c.ToString();

                    if (specialCharReg.IsMatch(c.ToString()))
                    {
                        resStr = $"<color=red>{c}</color>";
                    }
                    stb.Append(resStr);
                }
            }
            else
            {
                string s = GetInputFieldText();

                // Splits the text into tags and the runs between them, and replaces only inside
                // runs, so a later call never rewrites a tag inserted earlier. For example, after
                // "a<color=red>b</color>c", highlighting "r" leaves the "red" inside the tag
                // alone.
                string pattern = "<[^>]+>|[^<>]+";
                string replacement = $"<color=red>{privacyTxt}</color>";
                string result = Regex.Replace(s, pattern, m =>
                {
                    if (m.Value.StartsWith("<"))
                    {
                        return m.Value;
                    }
                    else
                    {
                        // privacyTxt is used here as a regex pattern, not as literal text.
                        return Regex.Replace(m.Value, privacyTxt, replacement);
                    }
                });
                stb = new StringBuilder(result);
            }
            // Writes back through SetInputFieldText, so on platforms outside its list the field
            // does not change.
            SetInputFieldText(stb.ToString());
            if (mobileInputField != null)
            {
                mobileInputField.characterLimit = 12;
            }
        }

        /// <summary>
        /// Removes only the exact "&lt;color=red&gt;" and "&lt;/color&gt;" tags that
        /// SetSpecialTxtRed inserts, writes the plain text back, and makes it the new roleName.
        /// </summary>
        private void ClearInputTxtRichTxt()
        {
            StringBuilder userInfoNameStb = new StringBuilder(GetInputFieldText());
            userInfoNameStb.Replace("<color=red>", "");
            userInfoNameStb.Replace("</color>", "");
            SetInputFieldText(userInfoNameStb.ToString());
            roleName = userInfoNameStb.ToString();
        }

        void OnCheckNameOk(string changeRoleName)
        {
            // Only the name is set. The remaining arguments come from the default-constructed
            // ChangeRole and Role objects.
            ChangeRole change = new ChangeRole();
            change.role = new Role()
            {
                name = changeRoleName
            };

            LoggerUtils.LogWarning("[Zion] ChangeRole  change.role.name" + changeRoleName);

            NetworkManager.Instance.ChangeRole(change.role.name,
                change.has_staticid,
                change.role.staticid,
                change.has_gender,
                change.role.gender,
                change.has_faceModeId,
                change.role.faceModeId,
                change.role.faces,
                change.role.equipment,
                change.role.strSurfaceEx,
                (code, data) =>
                {
                    // The local name is updated and the success tip shown only when the server
                    // accepts the rename.
                    GlobalData.SendCoreEvent("ChangeRole", code.ToString());
                    if (code != NetworkErrorCode.QOS_CODE_NONE)
                    {
                        Baidu.Meta.MCK.UI.Utils.ShowTips("CREATE_NAME_ERROR1");
                        return;
                    }
                    if (DllMain.roles.Length > 0)
                    {
                        // Updates the cached first role, so a later unchanged-name check compares
                        // against the new name.
                        DllMain.roles[0].name = change.role.name;
                    }
                    Baidu.Meta.MCK.UI.Utils.ShowTips("昵称修改成功");
                });
        }
    }
}
