/*
 * Static helper and extension methods for the hotfix layer: parsing strings and objects into
 * numbers and enums with logged fallbacks, formatting epoch times and countdowns, walking and
 * toggling transform hierarchies, and thin forwards to UIManager, PopUIManager and the MetaCore
 * message helpers. Several flows are asynchronous. Avatar icons go through an HTTP lookup, then
 * LocalCacheTools, then a built-in atlas icon on failure. Remind windows are instantiated from the
 * ServiceRetaining prefab through Addressables and wire their buttons once loaded. Static state
 * carried between calls includes JoyCtrl, the cached joystick controller; showTipsOnlyOnceTime,
 * which gates one-off tips while its coroutine runs; and oriHandLayer, which ShowOneChooseWindow
 * sets and the loading-end listener reads back. File helpers cover MD5 hex hashing, AES file
 * encryption and decryption, PNG saving and JSON reading.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using Baidu.Meta.MCK.UI;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.AddressableAssets;
using DG.Tweening;
using UnityEngine;
using System.Linq.Expressions;
using Hotfix.Standard.UI;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.Share;
using com.ootii.Messages;
using UnityEngine.UI;
using UnityEngine.Networking;
using Baidu.Meta.MCK.Config.Define.BackPack;
using Baidu.Meta.MCK.Avatar.Protocol;
using Baidu.Meta.MCK.Login;
using Baidu.Meta.MCK.MetaCore.Message;
using Baidu.Meta.MCK;
using Baidu.Meta.MCK.BackPack;
using Baidu.Meta.MCK.NavMap;
using Baidu.Meta.MCK.NavMap.UI;
using Hotfix.Core;
using Hotfix.Standard.UI.Settings;
using Baidu.Meta.MCK.Config.Define.Avatar;
using Baidu.APPFramework;
using Baidu.APPFramework.Protocol;
using Baidu.APPFramework.Utility;
using Baidu.APPFramework.Native;
using Baidu.VR.LitJson;
using Baidu.Meta.MCK.Loading;
using Baidu.Meta.MCK.BuiltinAvatar;
using Baidu.Meta.MCK.SCSceneLoader;
using Baidu.VR.Zion;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using Baidu.APPFramework.InputSDK;

namespace Hotfix.Standard
{
    public static class Utils
    {
        #region Const Members

        /// <summary>
        /// U+00A0, the non-breaking space that GetNonBreakSpaceText puts in place of each ordinary
        /// space.
        /// </summary>
        public static readonly string Non_breaking_space = "\u00A0";

        #endregion

        #region Static Members
        /// <summary>
        /// Filled lazily by CheckJoystickMove from Player.Instance on the first call where it is
        /// null, and reused on every later call.
        /// </summary>
        public static PlayerJoystickController JoyCtrl;
        /// <summary>
        /// Hand layer saved by ShowOneChooseWindow before it switches to the loading layer, and
        /// read back by OnLoadingPanelEnd_ShowChooseWindow. ShowTwoChooseWindow declares a local of
        /// the same name, so it never writes this field.
        /// </summary>
        private static int oriHandLayer;
        #endregion

        #region Core Functions
        /// <summary>
        /// Calls action with 0 up to target - 1, so a target of zero or less calls nothing.
        /// Example: 3.ForEach(f) calls f(0), f(1) and f(2). NumToChina uses it to walk the digits
        /// of a number.
        /// </summary>
        public static void ForEach(this int target, Action<int> action)
        {
            for (int i = 0; i < target; i++)
            {
                action(i);
            }
        }
        /// <summary>
        /// Returns the fallback when T is not an enum, when target is null or empty, or when target
        /// is not a declared member name. Enum.IsDefined with a string matches names only and is
        /// case-sensitive, so "1" or "red" for a member named Red also returns the fallback.
        /// </summary>
        public static T ParseEnum<T>(this string target, T value)
        {
            if (!typeof(T).IsEnum)
                return value;
            if (string.IsNullOrEmpty(target))
                return value;
            if (!Enum.IsDefined(typeof(T), target))
                return value;
            return (T)Enum.Parse(typeof(T), target);
        }
        /// <summary>
        /// Enum.IsDefined with an int accepts only values declared as members. For an enum {A = 1,
        /// B = 2}, 2 gives B, while 3 gives the fallback even if it equals A | B.
        /// </summary>
        public static T ParseEnum<T>(this int target, T value)
        {
            if (typeof(T).IsEnum == false)
            {
                return value;
            }
            if (Enum.IsDefined(typeof(T), target) == false)
            {
                return value;
            }

            return (T)Enum.ToObject(typeof(T), target);
        }
        public static void ForEach<T>(this T[,] target, System.Action<T, int, int> action)
        {
            // Row-major walk: the outer loop runs over dimension 0 and the inner over dimension 1,
            // and the action receives the element, its row and its column.
            for (int i = 0; i < target.GetLength(0); i++)
            {
                for (int j = 0; j < target.GetLength(1); j++)
                    action(target[i, j], i, j);
            }
        }

        public static void ForEachChild<T>(this Transform target,Action<T,int> action) where T:MonoBehaviour
        {
            // childCount is read once before the loop. Each call passes the child's T component,
            // which is null when that child has none, together with the child's index.
            int childCount = target.childCount;
            for (int i = 0; i < childCount; i++)
            {
                action?.Invoke(target.GetChild(i).GetComponent<T>(), i);
                
            }
        }
        
        public static void ForEachChildXR<T>(this Transform target,Action<T,int> action) where T : XRBehaviour
        {
            // Same walk as ForEachChild, for XRBehaviour components. A child without T is passed
            // as null.
            int childCount = target.childCount;
            for (int i = 0; i < childCount; i++)
            {
                action?.Invoke(target.GetChild(i).GetComponent<T>(), i);
                
            }
        }
        
        public static T Clone<T>(this Transform instantiate, Transform parent, Vector3 location) where T:Component
        {
            // The copy is created at the origin with no rotation, then parented. SetParent keeps
            // the world pose, so localPosition and localScale are set afterwards to give the copy
            // exactly location and unit scale under the parent. Returns the copy's T component, or
            // null if its root has none.
            Transform trans = UnityEngine.Object.Instantiate(instantiate, Vector3.zero, Quaternion.identity);
            trans.SetParent(parent);
            trans.localPosition = location;
            trans.localScale = Vector3.one;
            return trans.GetComponent<T>();
        }

        public static void TryAdd<T>(this List<T> target, T t, Action action = null)
        {
            // Contains uses the list's default equality. A duplicate is neither added nor
            // reported, and action runs only after a real add.
            if (!target.Contains(t))
            {
                target.Add(t);

                if (action != null)
                    action();
            }
        }
        public static void SetActive<T>(this T target, bool active) where T : Component
        {
            // A null component is logged with the current stack trace and otherwise ignored, so
            // the call never throws here.
            if( target == null)
            {
                LoggerUtils.LogError("Utils.SetActive<T>异常，T不能为空,堆栈信息:\n"+ UnityEngine.StackTraceUtility.ExtractStackTrace());

            }
            else
            {
				target.gameObject.SetActive(active);

			}

     
           
        }
        public static void SetActive(this XRBehaviour target, bool active)
        {
            // Toggles the GameObject that hosts the behaviour's BaseMono, through the Component
            // overload above.
            SetActive(target.BaseMono, active);
        }
        public static void SetAllChildsActive<T>(this T target, bool active) where T : Component
        {
            var trans = target.transform;
            // Only direct children are toggled. Deeper descendants keep their own active flags and
            // follow their parent only through activeInHierarchy.
            for (int i = 0; i < target.transform.childCount; i++)
            {
                trans.GetChild(i).SetActive(active);
            }
        }
        public static void SetChildsActive<T>(this T target,int index, bool active) where T : Component
        {
            var trans = target.transform;
            // An index at or past childCount leaves everything unchanged, with no error.
            if (trans.childCount > index)
            {
                trans.GetChild(index).SetActive(active);
            }
        }

        public static void ForEach<TKey, TValue>(this Dictionary<TKey, TValue> target, Action<TKey, TValue> action)
        {
            // Each value is fetched by key inside a foreach over Keys. The action must not add or
            // remove entries, because changing the dictionary during that enumeration throws
            // InvalidOperationException.
            foreach (var item in target.Keys)
                action(item, target[item]);
        }

        public static int TryParseInt(this string target)
        {
            int ret = 0;
            // int.TryParse sets ret to 0 on failure, so "12a", "" or null log the text and return
            // 0.
            if (!int.TryParse(target, out ret))
                LoggerUtils.LogError("@WARNING ParseIntError：" + target);

            return ret;
        }

        public static int TryParseIntDefault(this string target, int defualt = 0)
        {
            // The out parameter overwrites ret even when parsing fails, which is why the default
            // is assigned again in the failure branch. Example: "" with default 5 logs and returns
            // 5.
            int ret = defualt;
            if (!int.TryParse(target, out ret))
            {
                LoggerUtils.LogError("@WARNING ParseIntError:" + target);
                ret = defualt;
            }

            return ret;
        }
        public static string TryParsePerCent(this float target)
        {
            string ret = "";
            // Scales to percent with one decimal place, using the current culture's decimal
            // separator. Example: 0.1234f gives 12.34, formatted as "12.3%".
            ret = (target * 100).ToString("#0.0")+"%";

            return ret;
        }

        public static ulong TryParseUlong(this string target)
        {
            ulong ret = 0;
            // On failure, logs the text and returns 0. A negative number or a value above
            // ulong.MaxValue also fails.
            if (!ulong.TryParse(target, out ret))
                LoggerUtils.LogError("@WARNING ParseIntError" + target);

            return ret;
        }

        public static long TryParseLong(this string target)
        {
            long ret = 0;
            // On failure, logs the text and returns 0.
            if (!long.TryParse(target, out ret))
                LoggerUtils.LogError("@WARNING TryParseLongError" + target);

            return ret;
        }

        public static float TryParseFloat(this string target)
        {
            float ret = 0;
            // float.TryParse reads the current culture, so "1.5" can fail where the decimal
            // separator is a comma. Failure logs and returns 0.
            if (!float.TryParse(target, out ret))
                LoggerUtils.LogError("@WARNING ParseFloatError" + target);

            return ret;
        }

        public static int TryParseInt(this object target)
        {
            int ret = 0;
            // A null object returns 0 without logging. Any other object is converted with ToString
            // and parsed by the string overload, so a boxed 7 or "7" both give 7.
            if (target != null)
                ret = target.ToString().TryParseInt();

            return ret;
        }

        public static int TryParseIntDefault(this object target, int def = 0)
        {
            // Unlike TryParseInt(object), this calls ToString directly, so target must be
            // non-null.
            return target.ToString().TryParseIntDefault(def);
        }

        public static ulong TryParseUlong(this object target)
        {
            // target must be non-null, since ToString is called on it directly.
            return target.ToString().TryParseUlong();
        }

        public static long TryParseLong(this object target)
        {
            // target must be non-null, since ToString is called on it directly.
            return target.ToString().TryParseLong();
        }

        public static float TryParseFloat(this object target)
        {
            // target must be non-null. The parse follows the current culture, as in the string
            // overload.
            return target.ToString().TryParseFloat();
        }

        public static void DestoryAllChild(this Transform target)
        {
            // A null transform or one with no children returns at once.
            if (target == null || target.childCount <= 0)
                return;
            // Walks from the last child to the first. Object.Destroy is deferred to the end of the
            // frame, so the children stay in the list and childCount stays the same while the loop
            // runs.
            for (int i = target.childCount - 1;i >= 0;i --)
                UnityEngine.Object.Destroy(target.GetChild(i).gameObject);
        }
        public static DateTime ParseDateTime(this long target)
        {
            // Milliseconds since 1970-01-01 UTC, converted to the device's local zone. Example:
            // 86400000 is 1970-01-02 00:00 UTC, shown in local time.
            DateTime time = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            System.TimeSpan toNow = TimeSpan.FromMilliseconds(target);
            return (time + toNow).ToLocalTime();
        }
        public static DateTime ParseDateTimeFromSecond(this long target)
        {
            // Same conversion with seconds instead of milliseconds. Example: 3600 is 1970-01-01
            // 01:00 UTC, converted to local time.
            DateTime time = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            System.TimeSpan toNow = TimeSpan.FromSeconds(target);
            return (time + toNow).ToLocalTime();
        }
        public static string FormatTwoTime(int totalSeconds)
        {

            // From one hour up, the hh:mm:ss form of FormatTime is used. Example: 3725 gives
            // "01:02:05", while 125 gives "02:05".
            if (totalSeconds >= 3600)
            {
                return FormatTime(totalSeconds);
            }

            // Minutes are not capped below an hour here because the branch above already handled
            // 3600 and over. Values under 10 get a leading zero.
            int mm = totalSeconds / 60;
            string strMM = mm < 10 ? "0" + mm.ToString() : mm.ToString();
            int ss = totalSeconds - mm * 60;
            string strSS = ss < 10 ? "0" + ss.ToString() : ss.ToString();
            return string.Format("{0}:{1}", strMM, strSS);
        }

        public static string FormatTime(int totalSeconds)
        {
            // Hours are not capped at 24. Example: 3725 gives hh 1, mm (3725 - 3600) / 60 = 2 and
            // ss 5, so "01:02:05". 90000 gives "25:00:00".
            int hh = totalSeconds / 3600;
            string strHH = hh < 10 ? "0" + hh.ToString() : hh.ToString();
            int mm = (totalSeconds - hh * 3600) / 60;
            string strMM = mm < 10 ? "0" + mm.ToString() : mm.ToString();
            int ss = totalSeconds - (hh * 3600) - mm * 60;
            string strSS = ss < 10 ? "0" + ss.ToString() : ss.ToString();
            return string.Format("{0}:{1}:{2}", strHH, strMM, strSS);
        }

        public static T TryGetComponents<T>(this Transform tf) where T:Component
        {
            // Unity's implicit bool on GetComponent is false when the component is missing. The
            // component is then added, and the lookup below returns either the existing one or the
            // new one.
            if (!tf.GetComponent<T>())
                tf.gameObject.AddComponent<T>();
            return tf.GetComponent<T>();
        }
        /// <summary>
        /// 获取所有子节点中也有该脚本的所有组件，不传attac则获取所有该脚本，传了attac之后是获取有该脚本且attac为true的脚本
        /// </summary>
        public static List<T> GetAllComponents<T>(this Transform tf, GetComponentDele<T> gcd = null) where T : Component
        {
            List<T> ret = new List<T>();
            // The list is passed by ref so one list collects results from the whole recursive
            // walk.
            tf.GetAllComponents<T>(ref ret, gcd);
            return ret;
        }

        private static void GetAllComponents<T>(this Transform tf, ref List<T> ret, GetComponentDele<T> gcd = null) where T : Component
        {
            // Depth-first pre-order: a node is checked before its children, and children are
            // visited in index order.
            if (tf.GetComponent<T>())
            {
                // Without a predicate, every node holding T is added and the search always
                // continues into its children.
                if( gcd == null)
                {
					ret.Add(tf.GetComponent<T>());
				}
                else
                {
                    if (gcd(tf.GetComponent<T>()))
                    {
                        ret.Add(tf.GetComponent<T>());
                        // A node accepted by the predicate ends the search on its branch, so its
                        // descendants are not visited. A node with T that the predicate rejects is
                        // skipped, but its children are still searched.
                        return;
                    }
                }
            }
            if( tf.childCount > 0)
            {
                for(int i = 0; i < tf.childCount; i ++)
                {
                    tf.GetChild(i).GetAllComponents(ref ret, gcd);
                }
            }
        }

        public static bool CheckInHierarchy(Transform tf)
        {
            // False for a null transform, and for any object that is inactive itself or under an
            // inactive ancestor.
            return tf != null && tf.gameObject.activeInHierarchy;
        }
        
        public static string formatMoney(ulong num)
        {
            // "N0" adds group separators and no decimals, following the current culture. Example:
            // 1234567 gives "1,234,567" in an English culture.
            return string.Format("{0:N0}", num);
        }

        public static string NumToChina(int num)
        {
            StringBuilder sb = new StringBuilder();
            // Indexed by decimal digit: position 0 holds the character for zero, and so on up to
            // nine.
            string ChinaNums = "零一二三四五六七八九";
            // Maps each decimal digit on its own, with no place units. Example: 305 gives the
            // characters at indexes 3, 0 and 5 of ChinaNums.
            num.ToString().Length.ForEach(i => sb.Append(ChinaNums[num.ToString()[i].TryParseInt()]));
            return sb.ToString();
        }

        public static int DataDiff(DateTime dateBegin, DateTime dateEnd)
        {
            // Works on raw ticks, so DateTimeKind is ignored. Duration makes the result
            // non-negative whichever date comes first.
            TimeSpan beginSpan = new TimeSpan(dateBegin.Ticks);
            TimeSpan endSpan = new TimeSpan(dateEnd.Ticks);
            TimeSpan diff = beginSpan.Subtract(endSpan).Duration();
            // The cast drops the fraction of a second. Example: 10:00:00 and 10:01:30.9 give 90.
            return (int)diff.TotalSeconds;
        }

        /// <summary>
        /// 判断是否包含在满足浮点型的区域内，不包括边界
        /// </summary>
        /// <param name="num">判断的数</param>
        /// <param name="floor">数值下界</param>
        /// <param name="top">数值上界</param>
        /// <returns></returns>
        public static bool IsContain(float num, float floor, float top)
        {
            // Both bounds are exclusive, so IsContain(1, 1, 2) and IsContain(2, 1, 2) are both
            // false.
            return num > floor && num < top;
        }

        /// <summary>
        /// 字符分割成数组
        /// </summary>
        public static string[] GetArray(this string s)
        {
            // An empty string gives one empty element, and back-to-back semicolons give empty
            // entries.
            return s.Split(';');
        }

        public static bool IsNullOrEmpty(string s)
        {
            // Forwards to the application framework's IsNullOrEmpty.
            return Baidu.APPFramework.Utility.Utils.IsNullOrEmpty(s);
        }

        public static string GetText(string key, params object[] args)
        {
            if (key == null || args == null)
            {
                // A null key reports the parameter name "format" and null args report "args".
                throw new ArgumentNullException(key == null ? "format" : "args");//format不能为空
            }
            if (args == null)
            {
                return Localization.Get(key);
            }
            // The localized text is used as the composite format. A placeholder index beyond args
            // throws FormatException, and args that no placeholder uses are ignored. Example:
            // "Prop_Time2" with day and hour fills {0} and {1}.
            return string.Format(Localization.Get(key), args);
        }

        /// <summary>
        /// Length, in seconds, of the current suppression window. While this is above zero,
        /// ShowTipsOnlyOnceWithTime drops new tips.
        /// </summary>
        private static float showTipsOnlyOnceTime = 0;

        private static IEnumerator CheckTime(float time)
        {
            // A coroutine's body runs synchronously up to its first yield, so the gate is already
            // set when StartCoroutine returns. A time of zero or less never blocks anything.
            showTipsOnlyOnceTime = time;
            // WaitForSeconds uses scaled time, so a time scale of 0 keeps the gate closed until
            // time resumes.
            yield return new WaitForSeconds(showTipsOnlyOnceTime);
            showTipsOnlyOnceTime = 0;
        }

        public static void ShowTipsOnlyOnceWithTime(string key, float time)
        {
            if (key == null)
            {
                throw new ArgumentNullException(key == null ? "format" : "args");
            }

            // A tip requested inside the window is discarded, not queued for later.
            if (showTipsOnlyOnceTime > 0)
            {
                return;
            }

            // Example: with time 2, every call in the next two scaled seconds returns early, and
            // only this first tip is enqueued.
            CoroutineZion.Instance.StartCoroutine(CheckTime(time));
            TipsQueManager.Instance.Enqueue(() =>
            {
                Tips.ShowTips(string.Format(Localization.Get(key)));
            });
        }

        public static void ShowPropTips(string left, Sprite icon, string right)
        {
            // Sent through TipsQueManager, so the prop tip waits its turn behind other queued
            // tips.
            TipsQueManager.Instance.Enqueue(() =>
            {
                PropTips.ShowTips(left, icon, right);
            });
        }

        /// <summary>
        /// Toast through the app's tips; a localisation key is shown as its text, any other text as is.
        /// </summary>
        public static void ShowTips(string key)
        {
            Baidu.Meta.MCK.UI.Utils.ShowTips(Localization.Get(key));
        }

        public static long TIMERequest
        {
            get
            {
                // The epoch value is created with unspecified kind, and subtraction ignores kind,
                // so the result counts UTC milliseconds since 1970.
                return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalMilliseconds;
            }
        }

        public static void SetCollider(this Transform trans, bool isTrigger)
        {
            // GetComponentsInChildren includes the transform's own colliders but skips colliders
            // on inactive objects, so those keep their current settings.
            Collider[] colliders = trans.GetComponentsInChildren<Collider>();
            foreach (Collider collider in colliders)
            {
                collider.isTrigger = isTrigger;
                collider.enabled = isTrigger;
            }
        }

        public static Sequence InvokeRepeat(float delayedTimer, System.Action callback, ref int loopTimes)
        {
            // loopTimes is read once when the sequence is built and is never written back. A value
            // of -1 loops until the sequence is killed.
            Sequence repeatSequence = DOTween.Sequence();
            repeatSequence.AppendCallback(() => { callback.Invoke(); }).SetDelay(delayedTimer).SetLoops(loopTimes);
            // SetRecyclable lets DOTween reuse this instance after it is killed, so a caller must
            // drop its reference once the sequence completes or is killed.
            repeatSequence.SetRecyclable(true);
            return repeatSequence;
        }

        public static Sequence InvokeRepeat(float delayedTimer, System.Action callback, int loopTimes)
        {
            // Same as the ref overload, taking the loop count by value.
            Sequence repeatSequence = DOTween.Sequence();
            repeatSequence.AppendCallback(() => { callback.Invoke(); }).SetDelay(delayedTimer).SetLoops(loopTimes);
            repeatSequence.SetRecyclable(true);
            return repeatSequence;
        }

        /// <summary>
        /// Repeats without end (loops -1) until the returned sequence is killed.
        /// </summary>
        public static Sequence InvokeRepeat(float delayedTimer, System.Action callback)
        {
            return InvokeRepeat(delayedTimer, callback, -1);
        }

        public static Tvalue GetValue<Tkey, Tvalue>(this Dictionary<Tkey, Tvalue> dict, Tkey key)
        {
            // A missing key gives default(Tvalue), which is null for reference types and 0 for
            // numbers, and cannot be told apart from a stored default. A null key throws
            // ArgumentNullException from TryGetValue.
            Tvalue tValue = default(Tvalue);
            dict.TryGetValue(key, out tValue);
            return tValue;
        }

        public static string GetVarName<T>(this T var_name, Expression<Func<T, T>> exp)
        {
            // The lambda body must be a member access such as o => o.Count, which returns "Count".
            // Any other expression makes this cast throw InvalidCastException.
            var body = (MemberExpression)exp.Body;
            return body.Member.Name;
        }

        public static void LogRed(string log)
        {
            // Rich-text color tags, which the Unity console shows in color.
            Debug.Log(string.Format("<color=#ff0000>{0}</color>", log));
        }
        public static void LogYellow(string log)
        {
            Debug.Log(string.Format("<color=yellow>{0}</color>", log));
        }

        public static void LogGreen(string log)
        {
            Debug.Log(string.Format("<color=#00ff00>{0}</color>", log));
        }

        public static void LogBlue(string log)
        {
            Debug.Log(string.Format("<color=#00ffff>{0}</color>", log));
        }

        public static void LogPink(string log)
        {
            Debug.Log(string.Format("<color=#ffb6c1>{0}</color>", log));
        }

        public static void LogError(string log)
        {
            // Unlike LoggerUtils.LogError used elsewhere in this class, this goes straight to
            // Unity's console.
            Debug.LogError(log);
        }
        public static void BeRemoved<T>(bool rImmediate = true) where T : Enum
        {
            // Each member name of the enum is treated as a message name and removed in turn, with
            // rImmediate passed through.
            string[] names = Enum.GetNames(typeof(T));
            foreach (string name in names)
            {
                Baidu.Meta.MCK.MetaCore.Utils.BeRemoved(name, rImmediate);
            }
        }

        /// <summary>
        /// Message helpers on the message name, handed on to the app's MetaCore dispatcher helpers:
        /// "name".Send(data) and Utils.Send("name", data) are the same call.
        /// </summary>
        public static void OnReceive(this string name, MessageHandler handler, bool immediate = false)
        {
            Baidu.Meta.MCK.MetaCore.Utils.OnReceive(name, handler, immediate);
        }

        public static void BeRemoved(this string name, MessageHandler handler, bool immediate = false)
        {
            // Removes only this handler from the named message, leaving other handlers for the
            // same name registered.
            Baidu.Meta.MCK.MetaCore.Utils.BeRemoved(name, handler, immediate);
        }

        public static void Send(this string name, object data = null, float delay = 0f)
        {
            // A delay of 0 asks for an immediate send. data may be null for messages that carry no
            // payload.
            Baidu.Meta.MCK.MetaCore.Utils.Send(name, data, delay);
        }

        /// <summary>
        /// 检测事件触发是否超过间隔时间
        /// </summary>
        /// <param name="eventName"></param>
        /// <returns></returns>
        public static bool CanTrigger(string eventName)
        {
            return AvoidEventDoubleTrigger.CanTrigger(eventName);
        }

        /// <summary>
        /// 定时间内仅响应第一次bool事件
        /// </summary>
        /// <param name="eventName"></param>
        /// <param name="callback"></param>
        /// <returns></returns>
        public static bool AvoidDoubleClick(this string eventName,Action callback)
        {
            // The callback runs only when AvoidEventDoubleTrigger allows the named event, so calls
            // inside its interval are swallowed.
            if (AvoidEventDoubleTrigger.CanTrigger(eventName))
            {
                callback?.Invoke();
            }
            return false;
        }

        public static void InstantiateAsync(string path,
            Action<AsyncOperationHandle<GameObject>> callback)
        {
            // The short path is first mapped through AssetsCenter.GetAssetsPath. Completed also
            // fires when loading fails, so the callback should check the handle's Status before
            // using Result.
            InternalAddressable.InstantiateAsync(AssetsCenter.Instance.GetAssetsPath(path)).Completed += ((callback));
        }
        
        public static void InstantiateAsyncCommon(string path,
            Action<AsyncOperationHandle<GameObject>> callback)
        {
            // Uses the path as the Addressables key without mapping it through AssetsCenter.
            InternalAddressable.InstantiateAsync(path).Completed += ((callback));
        }
        public static GameObject Get(this int index, XRBehaviour behavior)
        {
            // A null behaviour logs an error with a stack trace and returns null.
            if (behavior == null)
            {
				LoggerUtils.LogError("@Hotfix.Standard.Utils Get,param:behavior invalid!堆栈信息:\n" + UnityEngine.StackTraceUtility.ExtractStackTrace());
                return null;
            }

            // The index selects an ExtralDatas entry on the behaviour's BaseMono. An index at or
            // past Count logs an error and returns null.
            if (index < behavior.BaseMono.ExtralDatas.Count)
            {
                return behavior.BaseMono.ExtralDatas[index].parama.gameObject;
            }

            LoggerUtils.LogError(string.Format(
                "@Hotfix.Standard.Utils Get,  index{0} invalid! 堆栈信息:\n{1}",
                index,UnityEngine.StackTraceUtility.ExtractStackTrace()));
            return null;
        }
        
        public static GameObject Get(this int index, BaseXRBehaviour behavior)
        {
            if (behavior == null)
            {
	            LoggerUtils.LogError("@Hotfix.Standard.Utils Get,param:behavior invalid!堆栈信息:\n" + UnityEngine.StackTraceUtility.ExtractStackTrace());
                return null;
            }

            // Same lookup as the XRBehaviour overload, but read straight from this behaviour's own
            // ExtralDatas.
            if (index < behavior.ExtralDatas.Count)
            {
                return behavior.ExtralDatas[index].parama.gameObject;
            }

            LoggerUtils.LogError(string.Format(
                "@Hotfix.Standard.Utils Get,  index{0} invalid! 堆栈信息:\n{1}",
	            index,UnityEngine.StackTraceUtility.ExtractStackTrace()));
            return null;
        }
        
        /// <summary>
        /// The object bound to the behaviour's host under this name (the paramaName of an
        /// ExtralDatas entry, else the host's child of that path); null, with an error logged,
        /// when there is none.
        /// </summary>
        public static GameObject Get(this XRBehaviour behavior, string name)
        {
            // Names are compared with ordinal, case-sensitive ==, and the first matching entry
            // wins, so later duplicates are never returned.
            foreach (var data in behavior.BaseMono.ExtralDatas)
            {
                if (data.paramaName == name)
                {
                    return data.parama.gameObject;
                }
            }
            // Else the host's child of that name, as a prefab without named entries holds it.
            Transform child = behavior.transform.Find(name);
            if (child != null)
            {
                return child.gameObject;
            }

            LoggerUtils.LogError(string.Format(
                "@Hotfix.Standard.Utils Get, name {0} invalid", name));
            return null;
        }

        public static Transform GetT(this int index, XRBehaviour behavior)
        {
            // Unlike Get, there is no null check here, so behavior must be non-null.
            if (index < behavior.BaseMono.ExtralDatas.Count)
            {
                // Returns the stored Transform itself, where Get returns its GameObject.
                return behavior.BaseMono.ExtralDatas[index].parama;
            }

            LoggerUtils.LogError(string.Format(
                "@Hotfix.Standard.Utils GetT, index{0} invalid", index));
            return null;
        }
        
        public static Transform GetT(this int index, BaseXRBehaviour behavior)
        {
            // behavior must be non-null. An index at or past Count logs an error and returns null.
            if (index < behavior.ExtralDatas.Count)
            {
                return behavior.ExtralDatas[index].parama;
            }

            LoggerUtils.LogError(string.Format(
                "@Hotfix.Standard.Utils GetT, index{0} invalid", index));
            return null;
        }
        
        #region UI
        public static void Open(this GameObject info)
        {
            // Forwards to UIManager, which keeps track of open UI. Close is its counterpart.
            UIManager.Instance.Open(info);
        }

        public static void Open(this Transform info)
        {
            UIManager.Instance.Open(info);
        }
        public static void Open(this Baidu.Meta.MCK.UI.Protocol.BaseUI ui)
        {
            UIManager.Instance.Open(ui);
        }

        public static void OpenPanel(string panelPath, Action<Baidu.Meta.MCK.UI.Protocol.BaseUI> callback = null, bool absolutePath = false)
        {
            // Without absolutePath, UIManager uses its own default for the second overload. With
            // it, the path is passed through to the three-argument call.
            if (!absolutePath)
            {
                UIManager.Instance.OpenPanel(panelPath, callback);
            }
            else
            {
                UIManager.Instance.OpenPanel(panelPath, callback, true);

            }
        }
        public static void OpenPanel(string panelPath, GameObject panel)
        {
             // Opens an already instantiated panel object under the given path.
             UIManager.Instance.OpenPanel(panelPath, panel);
        }
        public static Baidu.Meta.MCK.UI.Protocol.BaseUI GetPanel(string panelPath)
        {
            return UIManager.Instance.GetPanel(panelPath);
        }

        public static void OpenWindow(string winPath, Action<Baidu.Meta.MCK.UI.Protocol.BaseUI> callback = null,bool absolutePath = false)
	        => UIManager.Instance.OpenWindow(winPath, callback, absolutePath);

        public static Baidu.Meta.MCK.UI.Protocol.BaseUI GetWindow(string winPath)
	        => UIManager.Instance.GetWindow(winPath);
        
        public static void CloseAllWindow(params string[] names)
        {
            // Closes every window and destroys it through UIManager.
            UIManager.Instance.CloseAllWindowDestroy();
        }

        public static void CloseAllPanel(params string[] names)
        {
            // Closes every panel and destroys it through UIManager.
            UIManager.Instance.CloseAllPanelDestroy();
        }

        public static void HideOrShowAllUI(bool bhide, params string[] names)
        {
            // The names are passed on to UIManager together with the hide flag.
            UIManager.Instance.HideOrShowAllUI(bhide, names);

        }

        /// <summary>
        /// 关闭除了这个层级的其他所有层级，但是保留这个层级，隐藏， 这个层级的UI会恢复显示
        /// </summary>
        /// <param name="bhide">true:是隐藏 false:显示</param>
        /// <param name="name">一个层级的名字</param>
        public static void HideOrShowOtherLayerExceptThisUI(bool bhide,string name)
        {
            UIManager.Instance.HideOrShowOtherLayerExceptThisUI(bhide, name);
        }
        
        public static void Close(this GameObject go)
        {
            // Counterpart to Open, forwarded to UIManager.
            UIManager.Instance.Close(go);
        }

        public static void Close(this Transform trans)
        {
            UIManager.Instance.Close(trans);
        }
        public static void Close(this Baidu.Meta.MCK.UI.Protocol.BaseUI ui)
        {
            UIManager.Instance.Close(ui);
        }
        public static void ShowPop(PopObj pop)
        {
            // Pop-ups go through PopUIManager, not UIManager.
            PopUIManager.Inst.ShowPop(pop);
        }
        public static void ClosePop(Baidu.Meta.MCK.UI.Protocol.BaseUI ui)
        {
            PopUIManager.Inst.ClosePop(ui);
        }
        ///VR手环展示相关
        public static void ShowVRMainPanel(bool isOpen) //判断是哪一个平台
        {
            // Only the VR platform has the bracelet UI. On every other platform this call does
            // nothing.
            if (DllMain.curPlatform == PlatformPath.VR)
            {
                UIManager.Instance.braceletUI.SocketUITrans.SetBracelteMainActive(isOpen);
            }
        }
        #endregion

        /// <summary>
        /// 获取更换头像的头像图片链接
        /// </summary>
        public static void GetAvartarHeadRes(string url, System.Action<string> callback)
        {
            // Plain GET with an empty body. An errorCode of 0 means the transport succeeded, and
            // the reply text is then parsed as JSON.
            InternalRpc.Http(url, "GET", "", (errorCode, message) =>
            {
                if (errorCode == 0)
                {
                    // JsonMapper.ToObject throws on text that is not valid JSON.
                    JsonData response = JsonMapper.ToObject(message);
                    if (response.Keys.Contains("data"))
                    {
                        if (response["data"].Keys.Contains("avatar"))
                        {
                            // GetValue reads data.avatar, falling back to "" when it is missing.
                            callback.Invoke(response["data"].GetValue("avatar", ""));
                        }
                    }
                }
                else
                {
                    LoggerUtils.LogError("@Utils GetAvartarHeadRes Error, detail:"+message);
                    // On a request error the callback still runs, with "", after the error is
                    // logged.
                    callback.Invoke("");
                }
            });
        }

        /// <summary>
        /// 获取用户头像
        /// </summary>
        public static void GetAvartarHeadIcon(Image target, string userId)
        {
            if(target == null || string.IsNullOrEmpty(userId))
            {
                return;
            }
            // userId is appended as given to the avatar heads endpoint as its user_id query value.
            string headUrl = HotfixHttpProtocol.GET_AVATAR_HEADS + "?user_id=" + userId;
            GetAvartarHeadRes(headUrl, (url) =>
            {
                if (string.IsNullOrEmpty(url))
                {
                    // An empty URL, as produced by the error path of GetAvartarHeadRes, shows the
                    // built-in user_icon sprite without trying to load anything.
                    target.sprite = AtlasManager.Instance.GetIconSprite(AtlasManager.IconSprite.user_icon);
                }
                else
                {
                    LocalCacheTools.Instance.LoadSprite(url, (n, image) =>
                    {
                        // The Image can be destroyed while the download runs. Unity's == reports a
                        // destroyed object as null, so nothing is assigned then. A code of 0 means
                        // success, and any other code falls back to user_icon.
                        if(target == null)
                        {

						}else if (n == 0)
                        {
                            target.sprite = image;
                        }
                        else 
                        {
                            target.sprite = AtlasManager.Instance.GetIconSprite(AtlasManager.IconSprite.user_icon);
                        }
                    });
                }
            });
        }

        public static void GetAvartarHeadIcon(Action<Sprite> target, string userId)
        {
            if (target == null || string.IsNullOrEmpty(userId))
            {
                return;
            }
            // Same lookup as the Image overload, but the result goes to a Sprite callback.
            string headUrl = HotfixHttpProtocol.GET_AVATAR_HEADS + "?user_id=" + userId;
            GetAvartarHeadRes(headUrl, (url) =>
            {
                // There is no empty-URL check here, so whatever GetAvartarHeadRes returned goes to
                // LoadSprite as is.
                LocalCacheTools.Instance.LoadSprite(url, (n, image) =>
                {
                    if (target == null)
                    {

                    }
                    else if (n == 0)
                    {
                        // Success passes the loaded sprite. Any non-zero code passes the built-in
                        // user_icon sprite instead.
                        target(image);
                    }
                    else
                    {
                        target(AtlasManager.Instance.GetIconSprite(AtlasManager.IconSprite.user_icon));
                    }
                });
            });
        }

        public static void GetAvartarHeadIcon(Action<Texture2D> target, string userId)
        {
            if (target == null || string.IsNullOrEmpty(userId))
            {
                return;
            }
            string headUrl = HotfixHttpProtocol.GET_AVATAR_HEADS + "?user_id=" + userId;
            GetAvartarHeadRes(headUrl, (url) =>
            {
                // Loads a Texture2D instead of a sprite. The fallback comes from GetIconTexture.
                LocalCacheTools.Instance.LoadTexture2D(url, (n, image) =>
                {
                    if (target == null)
                    {

                    }
                    else if (n == 0)
                    {
                        target(image);
                    }
                    else
                    {
                        target(AtlasManager.Instance.GetIconTexture(AtlasManager.IconSprite.user_icon));
                    }
                });
            });
        }

        /// <summary>
        /// Accepts an Action&lt;Texture&gt;, so a Texture2D from the cache or the atlas is passed
        /// as its base type.
        /// </summary>
        public static void GetAvartarHeadIcon(Action<Texture> target, string userId)
        {
            if (target == null || string.IsNullOrEmpty(userId))
            {
                return;
            }
            string headUrl = HotfixHttpProtocol.GET_AVATAR_HEADS + "?user_id=" + userId;
            GetAvartarHeadRes(headUrl, (url) =>
            {
                LocalCacheTools.Instance.LoadTexture2D(url, (n, image) =>
                {
                    if (target == null)
                    {
                    }
                    else if (n == 0)
                    {
                        target(image);
                    }
                    else
                    {
                        target(AtlasManager.Instance.GetIconTexture(AtlasManager.IconSprite.user_icon));
                    }
                });
            });
        }

        public static void GetAvartarHeadIcon(RawImage target, string userId)
        {
            if (target == null || string.IsNullOrEmpty(userId))
            {
                return;
            }
            string headUrl = HotfixHttpProtocol.GET_AVATAR_HEADS + "?user_id=" + userId;
            GetAvartarHeadRes(headUrl, (url) =>
            {
                // A destroyed RawImage is skipped. Otherwise its texture becomes the loaded image,
                // or the user_icon texture on failure.
                LocalCacheTools.Instance.LoadTexture2D(url, (n, image) =>
                {
                    if (target == null)
                    {
                    }
                    else if (n == 0)
                    {
                        target.texture = image;
                    }
                    else
                    {
                        target.texture = AtlasManager.Instance.GetIconTexture(AtlasManager.IconSprite.user_icon);
                    }
                });
            });
        }

        public static void OpenGiftCenter()
        {
            // On VR only a tip is shown. Android and iOS hand off through the GotoGiftCenter
            // message, and every other platform opens the gift-center window and shows its QR
            // code.
            if (DllMain.curPlatform == PlatformPath.VR)
            {
                Baidu.Meta.MCK.UI.Utils.ShowTips("ShellGift_SafeTip");
            }
            else if(DllMain.curPlatform == PlatformPath.ANDROID || DllMain.curPlatform == PlatformPath.IOS)
            {
                MessageDispatcher.SendMessage(SceneEvents.GotoGiftCenter.ToString());
            }
            else
            {
                Utils.OpenWindow("UI/GiftCenter.prefab", (ui) =>
                {
                    ui.gameObject.GetComponent<GiftCenterPC>().ShowQRCode();
                });
            }
        }

        public static Texture2D Base64StringToTexture(string base64Str)
        {
            try
            {
                // Removes any of these data-URI prefixes so that only the base64 payload is left.
                // Convert.FromBase64String throws FormatException when the rest is not valid
                // base64.
                base64Str = base64Str.Replace("data:image/png;base64,", "")
                    .Replace("data:image/jgp;base64,", "")
                    .Replace("data:image/jpg;base64,", "")
                    .Replace("data:image/jpeg;base64,", "");
                byte[] bytes = Convert.FromBase64String(base64Str);
                // The 10x10 size is only a starting point, because LoadImage resizes the texture
                // to the decoded image's dimensions.
                Texture2D texture = new Texture2D(10, 10, TextureFormat.ARGB32, false);
                texture.name = "Base64StringToTexture";
                texture.LoadImage(bytes);
                return texture;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public static string GetCDShowTime(TimeSpan ts)
        {
            // Days, Hours, Minutes and Seconds are components of the span, not totals. Months are
            // counted as whole blocks of 30 days.
            string month = (ts.Days / 30).ToString();
            string day = ts.Days.ToString();
            string hour = ts.Hours.ToString();
            string minute = ts.Minutes.ToString();
            string second = ts.Seconds.ToString();
            string text = "";

            // A zero or negative span returns "". Otherwise the largest unit present is chosen.
            // Example: 45 days and 3 hours give Prop_Time1 with "1" and 15.
            if (ts.TotalSeconds > 0)
            {
                if (ts.Days >= 30)
                {
                    text = Utils.GetText("Prop_Time1", month, ts.Days % 30);
                }
                else if (ts.Days >= 1)
                {
                    text = Utils.GetText("Prop_Time2", day, hour);
                }
                else if (ts.Hours >= 1)
                {
                    text = Utils.GetText("Prop_Time3", hour, minute);
                }
                else if (ts.Minutes >= 1)
                {
                    text = Utils.GetText("Prop_Time4", minute, second);
                }
                else if (ts.Seconds >= 0)
                {
                    text = Utils.GetText("Prop_Time5", second);
                }
                else
                {
                    text = Utils.GetText("Prop_OverTime");
                }
            }
            return text;
        }
        public static string GetCDTime(TimeSpan ts)
        {
            // Same unit choice as GetCDShowTime, but with the CD_ keys and an expiry text for
            // spans that are not positive.
            string month = (ts.Days / 30).ToString();
            string day = ts.Days.ToString();
            string hour = ts.Hours.ToString();
            string minute = ts.Minutes.ToString();
            string second = ts.Seconds.ToString();
            string text = "";

            // Example: 90 seconds gives Minutes 1 and Seconds 30, so CD_Time4 with "1" and "30". A
            // span of 25 hours gives CD_Time2 with "1" and "1".
            if (ts.TotalSeconds > 0)
            {
                if (ts.Days >= 30)
                {
                    text = Utils.GetText("CD_Time1", month, ts.Days % 30);
                }
                else if (ts.Days >= 1)
                {
                    text = Utils.GetText("CD_Time2", day, hour);
                }
                else if (ts.Hours >= 1)
                {
                    text = Utils.GetText("CD_Time3", hour, minute);
                }
                else if (ts.Minutes >= 1)
                {
                    text = Utils.GetText("CD_Time4", minute, second);
                }
                else if (ts.Seconds >= 0)
                {
                    text = Utils.GetText("CD_Time5", second);
                }
            }
            else
            {
                // Zero or negative spans, meaning the target time has passed, show the
                // Prop_OverTime text.
                text = Utils.GetText("Prop_OverTime");
            }

            return text;
        }

        /// <summary>
        /// 将秒转换为时间格式
        /// </summary>
        public static string GetCDTimeBySecond(long seconds)
        {
            // The argument is an absolute epoch time in seconds, not a duration, and is scaled to
            // milliseconds for the next call.
            long milliSeconds = seconds*1000;
            return GetCDTimeByMillisecond(milliSeconds);
        }

        /// <summary>
        /// 将毫秒转换为时间格式
        /// </summary>
        public static string GetCDTimeByMillisecond(long milliseconds)
        {
            // The epoch milliseconds become a local time, and the current local time is subtracted
            // to give the time remaining. Example: a target 90000 ms from now gives just under 90
            // seconds, so CD_Time4 with 1 minute and 29 or 30 seconds.
            var fromConvert = milliseconds.ParseDateTime();
            var to = DateTime.Now;
            TimeSpan ts = fromConvert.Subtract(to);
            return GetCDTime(ts);
        }

        public static string GetNonBreakSpaceText(string s)
        {
            // Only U+0020 spaces are replaced. Tabs and other whitespace are left as they are.
            return s.Replace(" ", Non_breaking_space);
        }

        public static string GetLongStr(int length, string s)
        {
            // Text within the limit comes back unchanged.
            if (s.Length <= length)
            {
                return s;
            }
            else
            {
                // The result keeps the total length equal to length, with "..." counted in it.
                // Example: ("abcdefgh", 6) gives "abc...". When s is longer than length, length
                // must be at least 3, or Substring throws.
                return s.Substring(0, length - 3) + "...";
            }
        }

		public static void SendSyncObjectCmd(string cmd, List<ulong> ids = null, System.Action<NetworkErrorCode, string> response = null)
		{

			// The command, the target instance ids and the response callback travel together in
			// one SyncObject, sent through MessageDispatcher as NewSyncObject.
			SyncObject syncObject = new SyncObject();

			// With null ids, no instance id is added and only the command and callback are set.
			if (ids != null)
			{
				foreach (ulong id in ids)
					syncObject.instanceIds.Add(id);
			}
			syncObject.cmd = cmd;
			syncObject.response = response;
			MessageDispatcher.SendMessageData(I_MessageMgrEvent.NewSyncObject.ToString(), syncObject);
		}

		//客户端之间转发CMD
		public static void C2sCmd(string cmd)
		{
			List<ulong> instanceIds = new List<ulong>();
			// Targets only the local player's network id.
			instanceIds.Add(GlobalData.Instance.Me.NetworkId);
			SendSyncObjectCmd(cmd, instanceIds);
		}

        //任务NPC SendCmd return
        public static void Transfer(string cmd)
        {
            List<ulong> instanceIds = new List<ulong>();
            // Same payload as C2sCmd: the command addressed to the local player's network id.
            instanceIds.Add(GlobalData.Instance.Me.NetworkId);
            SendSyncObjectCmd(cmd, instanceIds);
        }

        public static void TransNPC(Vector3 pos)
        {
            // Sets the world position of the player's tracking origin, which carries the whole rig
            // to pos.
            Player.Instance.trackingOriginTransform.position = pos;
        }

        public static void PlayNPCAnim(GameObject player,string anim)
        {
        }

        public static void OpenUrl(string url,bool lite = false,bool allowNavingOpen = false)
        {
            // A null or empty URL is only logged.
            if (string.IsNullOrEmpty(url))
            {
                LoggerUtils.LogError("web url is illegal.");
            }
            else
            {
                // Unless allowNavingOpen is set, the page is not opened while the player is
                // navigating or auto-navigating.
                if (allowNavingOpen == false)
                {
                    PlayerNaviController naviController = Player.Instance.GetComponent<PlayerNaviController>();
                    if (naviController != null)
                    {
                        if (naviController.IsNaving() || naviController.IsAutoNaving())
                        {
                            LoggerUtils.LogError("导航中，不弹出页面");
                            return ;
                        }
                    }
                }

                var timeStamp = CommonInfo.currentTime.ToString();

                OpenWeb openWeb = new OpenWeb();
                // A timestamp query is appended. Example: "page" with time 123 becomes
                // "page?timestamp=123".
                openWeb.url = string.Format("{0}?timestamp={1}", url,timeStamp);
                openWeb.lite = lite;
                // The OpenWeb request goes out as the NewOpenWeb message. lite is passed with it
                // unchanged.
                MessageDispatcher.SendMessageData(I_MessageMgrEvent.NewOpenWeb.ToString(), openWeb);
            }
        }

        public static void OpenVideo(string url, MediaPlayerCtrlX ownerMediaPlayer = null,  Action onVideoOpen = null, Action onVideoClose = null)
        {
            Utils.OpenWindow("UI/Video/PlayVideoWindow.prefab", (ui) =>
            {
                // The window loads asynchronously, so the callbacks and playback are set up only
                // once its UI is ready.
                var c = ui.gameObject.GetComponent<PlayVideoWindow>();
                c.SetVideoCallBack(onVideoOpen, onVideoClose);
                c?.Play(url, ownerMediaPlayer);
            });
        }
        public static void GMCmd(string command)
        {
            // Null or empty commands are ignored.
            if (!string.IsNullOrEmpty(command))
            {
                // Example: "additem 1" is sent as "#server_gm additem 1", addressed to the local
                // player's network id.
                var xcmd = "#server_gm " + command;
                List<ulong> instanceIds = new List<ulong>();
                instanceIds.Add(GlobalData.Instance.Me.NetworkId);
                SendSyncObjectCmd(xcmd, instanceIds);
            }
        }

        public static void SpaceDownload(long projectId, long updateSize, long totalSize)
        {
            // A projectId of 0 is logged and nothing is downloaded.
            if (projectId == 0)
            {
                LoggerUtils.LogError(string.Format("@Utils SpaceDownload Error，副本配置不正确{0}未能查询:", projectId));
                return;
            }

            // Free space is divided by 1024 once before it is compared with totalSize. The dialog
            // below shows totalSize / 1024 as MB, which treats totalSize as KB.
            var freeSpace = DeviceInterface.Instance.GetFreeDiskSpace() / 1024;
            LoggerUtils.LogWarning("Utils.SpaceDownload存储空间,剩余" + freeSpace.ToString() + "||总共" + totalSize.ToString());

            //如果空间不足
            if(freeSpace <= totalSize)
            {
                // A one-button dialog is built from the ServiceRetaining prefab. Its confirm
                // button closes and destroys it before calling Download.
                InternalAddressable.InstantiateAsync(AssetsCenter.Instance.GetAssetsPath("UI/ServiceRetaining.prefab")).Completed += ((AsyncOperationHandle<GameObject> obj) => {
                    GameObject go = obj.Result;
                    CommonRemindWindow crw = go.GetComponent<CommonRemindWindow>();
                    crw.Init("空间不足", "存储空间不足，请释放空间后再下载。", RemindWindowType.OneChoose, "", "知道了");
                    crw.confirmBtn.onClick.AddListener(() =>
                    {
                        UIManager.Instance.Close(go);
                        UnityEngine.Object.Destroy(go);
                        ZoneDownload_UIManager.Inst.Download(projectId);
                    });
                    UIManager.Instance.Open(go);
                });
            }
            else
            {
                //如果是WIFI，直接下载
                if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)
                {
                    // LAN reachability covers Wi-Fi and wired links, and downloads start without
                    // asking.
                    ZoneDownload_UIManager.Inst.Download(projectId,false);
                    return;
                }

                //如果流量
                if(updateSize != totalSize)
                {
                    // On mobile data, an update smaller than the full package downloads without a
                    // prompt. Only a full download asks first.
                    ZoneDownload_UIManager.Inst.Download(projectId,false);
                }
                else
                {
                    InternalAddressable.InstantiateAsync(AssetsCenter.Instance.GetAssetsPath("UI/ServiceRetaining.prefab")).Completed += ((AsyncOperationHandle<GameObject> obj) => {
                        GameObject go = obj.Result;
                        CommonRemindWindow crw = go.GetComponent<CommonRemindWindow>();
                        // Example: a totalSize of 20480 is shown as "20.00MB". Cancel only closes
                        // the dialog, and confirm closes it and then downloads.
                        crw.Init("资源下载", string.Format("检测到该区域新资源，是否立即更新？资源大小<color=#0EEEFB>{0:F2}MB</color>，建议切换到wifi环境下载", totalSize / 1024f), RemindWindowType.TwoChoose, "取消", "下载");
                        crw.cancelBtn.onClick.AddListener(() =>
                        {
                            UIManager.Instance.Close(go);
                            UnityEngine.Object.Destroy(go);
                        });
                        crw.confirmBtn.onClick.AddListener(() =>
                        {
                            UIManager.Instance.Close(go);
                            UnityEngine.Object.Destroy(go);
                            ZoneDownload_UIManager.Inst.Download(projectId,false);
                        });
                        UIManager.Instance.Open(go);
                    });
                }
            }
        }
        /// <summary>
        /// 检查当前副本是否有地图配置
        /// </summary>
        public static bool HasMap()
        {
            // True only when the current space has a config and that config's map entry is not
            // empty.
            var curSpaceId = GlobalData.Instance.GetCurSpaceId();
            var config = SpaceMap.Instance.GetSpaceData(curSpaceId);
            if (config == null)
            {
                return false;
            }
            return !string.IsNullOrEmpty(config.map);
        }

        /// <summary>
        /// MD5加密工具
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string MD5(string input)
        {
            //使用utf-8编码方式把字符串转化为字节数组．  
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            // The input is hashed as UTF-8 bytes, so non-ASCII text gives the same hash on every
            // platform.
            byte[] InputBytes = Encoding.UTF8.GetBytes(input);
            byte[] OutPutBytes = md5.ComputeHash(InputBytes);
            md5.Clear();
            //这个字符串是用来作最后的加密结果的．  
            string OutPutString = string.Empty;
            for (int i = 0; i < OutPutBytes.Length; i++)
            {
                // "X" drops the leading zero, so PadLeft restores it. Example: 0x0A becomes "A",
                // then "0A". Sixteen bytes give 32 hex characters, lowercased on return.
                OutPutString += OutPutBytes[i].ToString("X").PadLeft(2, '0');
            }
            return OutPutString.ToLower();
        }
        
        /// <summary>
        /// AES加密
        /// </summary>
        public static void AesEncrypt(string fileLocation, string encryptedFileLocation, string key)
        {
            using (FileStream input = new FileStream(fileLocation, FileMode.Open, FileAccess.Read))
            using (FileStream output = new FileStream(encryptedFileLocation, FileMode.Create))
            using (Aes algorithm = Aes.Create())
            {
                // The key is the UTF-8 bytes of the string. It must be 16, 24 or 32 bytes long, or
                // setting Key throws CryptographicException. ECB mode uses no IV, so only the key
                // is needed to decrypt.
                algorithm.Key = System.Text.Encoding.UTF8.GetBytes(key);
                algorithm.Mode = CipherMode.ECB;
                algorithm.Padding = PaddingMode.PKCS7;
                ICryptoTransform encryptor = algorithm.CreateEncryptor();
                // Plain bytes are copied in 1024-byte chunks through the encrypting stream into
                // the output file, which FileMode.Create overwrites.
                CryptoStream stream = new CryptoStream(output, encryptor, CryptoStreamMode.Write);
                byte[] buffer = new byte[1024];
                int count;
                try
                {
                    while ((count = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        stream.Write(buffer, 0, count);
                    }
                    // Writes the last block with its PKCS7 padding. Without this, the output would
                    // be cut short and AesDecrypt would fail on it.
                    stream.FlushFinalBlock();
                }
                catch (Exception)
                {
                }
                finally
                {
                    input.Close();
                    output.Close();
                }
            }
        }

        /// <summary>
        /// AES解密
        /// </summary>
        public static void AesDecrypt(string cypherFileLocation, string decryptedFileLocation, string key)
        {
            using (FileStream input = new FileStream(cypherFileLocation, FileMode.Open, FileAccess.Read))
            using (FileStream output = new FileStream(decryptedFileLocation, FileMode.Create))
            using (Aes algorithm = Aes.Create())
            {
                // Must use the same key, mode and padding as AesEncrypt to read its files.
                algorithm.Key = System.Text.Encoding.UTF8.GetBytes(key);
                algorithm.Mode = CipherMode.ECB;
                algorithm.Padding = PaddingMode.PKCS7;
                ICryptoTransform decryptor = algorithm.CreateDecryptor();
                // Reading through the CryptoStream decrypts the file. A wrong key or damaged input
                // usually shows up as a padding CryptographicException at the end of the read.
                CryptoStream stream = new CryptoStream(input, decryptor, CryptoStreamMode.Read);

                try
                {
                    byte[] bytes = new byte[1024];

                    int count;

                    while ((count = stream.Read(bytes, 0, bytes.Length)) > 0)
                    {
                        output.Write(bytes, 0, count);
                    }

                    output.Flush();
                }
                catch (Exception)
                {
                    // The output stream is closed before the delete so the open handle cannot
                    // block it. The partial file is removed and the exception is rethrown.
                    output.Close();
                    File.Delete(decryptedFileLocation);
                    throw;
                }
                finally
                {
                    input.Close();
                    output.Close();
                }
            }
        }

        //纹理赋值
        public static Texture2D ScaleTexture(Texture2D source, int targetWidth, int targetHeight)
        {
            // The texture is built with mipmaps. GetPixels(0) is used only to get an array of
            // targetWidth * targetHeight pixels to fill.
            Texture2D result = new Texture2D(targetWidth, targetHeight, source.format, true);
            Color[] rpixels = result.GetPixels(0);
            result.name = "ScaleTexture";
            float incX = (1.0f / targetWidth);
            float incY = (1.0f / targetHeight);
            for (int px = 0; px < rpixels.Length; px++)
            {
                // Pixel px is row px / targetWidth and column px % targetWidth, sampled bilinearly
                // at those UV fractions. Example: for a 4x2 target, px 5 samples u 0.25 and v 0.5.
                // The source must be readable.
                rpixels[px] = source.GetPixelBilinear(incX * ((float)px % targetWidth),
                    incY * Mathf.Floor(px / targetWidth));
            }
            result.SetPixels(rpixels, 0);
            result.Apply();
            // The source texture is destroyed at once, so callers must not use it after this call.
            UnityEngine.Object.DestroyImmediate(source);
            return result;
        }

        public static string GetVersion()
        {
            string version = "0.0.0.0";
            // Reads version_config.json from a folder under the persistent data path.
            string versionPath = PathUtils.GetPersistentDataPath("baidu") + "/version_config.json";
            if (File.Exists(versionPath))
            {
                string json = File.ReadAllText(versionPath);
                var root = JsonMapper.ToObject(json);
                version = root.GetValue("version_num", "0.0.0.0");
            }
                return version;
        }

        public static void SetPropIcon(UnityEngine.UI.Image img, string iconUrl)
        {
            // Success sets the downloaded sprite. Failure logs the URL and shows the built-in
            // discount coupon icon, and a destroyed Image is skipped.
            LocalCacheTools.Instance.LoadSprite(iconUrl, (n, image) =>
            {
                if (img == null)
                {

                }
                else if (n == 0)
                {
                    img.sprite = image;
                }
                else
                {
                    LoggerUtils.LogError("@Utils SetPropIcon, iconUrl: "+ iconUrl + " 加载失败！");
                    AtlasManager.Instance.SetIconSprite(img, AtlasManager.IconSprite.icon_discountCoupon_Big1);
                }
            });
        }

        public static Dictionary<string, BoneIniData> GetIniBoneData(IAvatarModel model)
        {
            // Reads the initial bone data for the model from its StaticId and RootBone.
            return AvatarBoneIniData.GetIniBoneData(model.StaticId, model.RootBone);
        }

        public static void GetPropIcon(BackpackItemsDetailsConfig cfg, Action<Sprite> callback)
        {
            //内置图标
            if (cfg.CfgSrc == PropConfigSrc.InnerCfg)
            {
                // Built-in icons come synchronously from the atlas. Remote ones load
                // asynchronously below, and a CfgSrc that is neither leaves the callback uncalled.
                callback(AtlasManager.Instance.GetIconSprite(cfg.ItemIconBig));
            }
            else if (cfg.CfgSrc == PropConfigSrc.PdcCfg)
            {
                // The ItemIconBig URL goes through LocalCacheTools. On failure the error logs the
                // item's name, id and both icon fields before the coupon fallback is passed on.
                LocalCacheTools.Instance.LoadSprite(cfg.ItemIconBig, (n, image) =>
                {
                    if (n == 0)
                    {
                        callback(image);
                    }
                    else
                    {
                        LoggerUtils.LogError("@Utils GetPropIcon,道具:" + cfg.ItemName + ", id:" 
                            + cfg.StaticID + ",  IconUrl: " + cfg.IconUrl + " ItemIconBig: [" +
                            cfg.ItemIconBig + "] 路径图片获取失败！");
                        callback(AtlasManager.Instance.GetIconSprite(AtlasManager.IconSprite.icon_discountCoupon_Big1));
                    }
                });
            }
        }

        public static void SetPropIcon(UnityEngine.UI.Image img, BackpackItemsDetailsConfig cfg)
        {
            //内置图标
            if (cfg.CfgSrc == PropConfigSrc.InnerCfg )
            {
                // Inner configs name an atlas sprite in ItemIconBig, and remote configs hold a URL
                // there for the string overload.
                AtlasManager.Instance.SetIconSprite(img, cfg.ItemIconBig);
            }
            else if(cfg.CfgSrc == PropConfigSrc.PdcCfg)
            {
                SetPropIcon(img, cfg.ItemIconBig);
            }
        }

        public static long GetTimeStamp()
        {
            // Whole seconds since the epoch, measured on local clocks. Convert.ToInt64 rounds to
            // the nearest value, with halves going to even, so 1.5 becomes 2.
            TimeSpan ts = DateTime.Now - new DateTime(1970, 1, 1, 0, 0, 0, 0).ToLocalTime();
            return Convert.ToInt64(ts.TotalSeconds);
        }

        public static bool SequenceEqual<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> first, IEnumerable<KeyValuePair<TKey, TValue>> second, IEqualityComparer<TValue> valueComparer)
        {
            // A null comparer falls back to the default equality for TValue.
            if (null == valueComparer)
                valueComparer = EqualityComparer<TValue>.Default;
            if (null == first)
                throw new ArgumentNullException("first");
            if (null == second)
                throw new ArgumentNullException("second");
            using (var enumerator1 = first.GetEnumerator())
            using (var enumerator2 = second.GetEnumerator())
            {
                // Pairs are compared by position and only their values are checked, so callers
                // must line the keys up first, as DicEquals does by sorting. Sequences of
                // different length give false.
                while (enumerator1.MoveNext())
                    if (!enumerator2.MoveNext() || !valueComparer.Equals(enumerator1.Current.Value, enumerator2.Current.Value)) return false;
                if (enumerator2.MoveNext()) return false;
            }
            return true;
        }

        public static bool DicEquals<TKey, TValue>(IDictionary<TKey, TValue> a, IDictionary<TKey, TValue> b, IComparer<TKey> keyComparer, IEqualityComparer<TValue> valueComparer)
        {
            bool ret;

            // The same reference, including two nulls, counts as equal. One null or different
            // counts counts as unequal.
            if (ReferenceEquals(a, b))
            {
                ret = true;
            }
            else if (b == null || a == null)
            {
                ret = false;
            }
            else if (a.Count != b.Count)
            {
                ret = false;
            }
            else
            {
                // Both dictionaries are sorted with the same key comparer, so their entries line
                // up by key order before the values are compared.
                IOrderedEnumerable<KeyValuePair<TKey, TValue>> ordered1 = a.OrderBy(k => k.Key, keyComparer);
                IOrderedEnumerable<KeyValuePair<TKey, TValue>> ordered2 = b.OrderBy(k => k.Key, keyComparer);

                ret = ordered1.SequenceEqual(ordered2, valueComparer);
            }

            return ret;
        }

        public static bool CheckJoystickMove()
        {
            EnumPlatformType curPlatform = GlobalData.Instance.Platform;
            if (JoyCtrl == null)
            {
                // The controller is looked up once and cached. If the player has none, the result
                // is false and the lookup is tried again on the next call.
                JoyCtrl = Player.Instance.GetComponent<PlayerJoystickController>();
                if (JoyCtrl == null)
                {
                    return false;
                }
            }
            // Movement only counts when the UI operation set is active and UI player movement is
            // enabled.
            if (!JoyCtrl.IsContainOperationSet(PlayerJoystickController.UserInteractionOperationSet.Ui))
                return false;
            if (!JoyCtrl.UiPlayerMoveEnabled)
                return false;
            float Horizontal = 0;
            float Vertical = 0;
            // VR and MRC read the on-screen joystick axes. On PC, keys are checked in the order W,
            // S, A, D and only the first key held sets an axis. Other platforms leave both axes at
            // 0.
            if (curPlatform == EnumPlatformType.VR || curPlatform == EnumPlatformType.MRC)
            {
                //VR下通过摇杆组件获取HV
                if (JoyCtrl.moveJoystick != null)
                {
                    Horizontal = JoyCtrl.moveJoystick.Horizontal;
                    Vertical = JoyCtrl.moveJoystick.Vertical;
                }
            }
            else if (curPlatform == EnumPlatformType.PC)
            {
                //PC下通过KeyCode来获取HV
                if (Input.GetKey(KeyCode.W))
                {
                    // Because of the else-if chain, holding W and D together reports only forward
                    // movement.
                    Vertical = 1.0f;
                }
                else if (Input.GetKey(KeyCode.S))
                {
                    Vertical = -1.0f;
                }
                else if (Input.GetKey(KeyCode.A))
                {
                    Horizontal = -1.0f;
                }
                else if (Input.GetKey(KeyCode.D))
                {
                    Horizontal = 1.0f;
                }
            }
            // Movement counts once either axis reaches the controller's limit. Example: with a
            // limit of 0.3, axes of 0.2 and -0.5 give true.
            if ((Mathf.Abs(Horizontal) >= JoyCtrl.moveJoystickLimit
                || Mathf.Abs(Vertical) >= JoyCtrl.moveJoystickLimit) && JoyCtrl.UiPlayerMoveEnabled)
            {
                //摇杆在使用
                return true;
            }
            else
            {
                return false;
            }
        }
        //深拷贝
        public static T DeepCopy<T>(T obj)
        {
            //如果是字符串或值类型则直接返回
            if (obj == null || obj is string || obj.GetType().IsValueType) return obj;
            //An array has no parameterless constructor: clone it, then copy each element
            if (obj is Array)
            {
                // Clone copies the array shallowly. Only rank-1 arrays then have each element
                // deep-copied, so multi-dimensional arrays keep their elements shared.
                Array copy = (Array)((Array)(object)obj).Clone();
                for (int i = 0; copy.Rank == 1 && i < copy.Length; i++)
                    copy.SetValue(DeepCopy(copy.GetValue(i)), i);
                return (T)(object)copy;
            }
            // The runtime type needs a parameterless constructor, or Activator throws
            // MissingMethodException. GetFields returns the private fields declared on that type,
            // not those declared on its base classes.
            object retval = Activator.CreateInstance(obj.GetType());
            FieldInfo[] fields = obj.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
            foreach (FieldInfo field in fields)
            {
                // A field that cannot be copied or set is skipped and left at its default in the
                // copy.
                try { field.SetValue(retval, DeepCopy(field.GetValue(obj))); }
                catch { }
            }
            return (T)retval;
        }

        //将x,y,z的字符串格式转化为Vector3
        public static Vector3 String2Vector3(string x, string y, string z)
        {
            float _x, _y, _z;
            // A component that fails to parse stays 0, because TryParse sets 0 on failure. Parsing
            // follows the current culture.
            float.TryParse(x, out _x); float.TryParse(y, out _y); float.TryParse(z, out _z);
            return new Vector3(_x, _y, _z);
        }

        //将str：x;y;z转化为Vector3
        public static Vector3 String2Vector3(string str, char separator,int startIndex = 0)
        {
            string[] result = str.Split(separator);
            // Uses the three parts starting at startIndex. Example: "1;2;3;4" with ';' and
            // startIndex 1 gives (2, 3, 4). Fewer parts give Vector3.zero.
            if (result.Length >= startIndex + 3)
                return String2Vector3(result[startIndex], result[startIndex + 1], result[startIndex + 2]);
            return Vector3.zero;
        }

        /// <summary>
        /// App平台设置
        /// </summary>
        public static void SetFramerate()
        {
            // Unity ignores targetFrameRate while vSyncCount is above 0, so vSync is turned off
            // first for the 30 fps cap. VR keeps its own frame settings.
            if (DllMain.curPlatform != PlatformPath.VR) {
                QualitySettings.vSyncCount = 0;
                Application.targetFrameRate = 30;
            }
        }

        public static string EstTimeFormat(int time, int unitOfMeasurementFontSize = 30)
        {
            if (time < 0)
            {
                // Negative input is treated as 0, which gives "--".
                time = 0;
            }
            // Example: 3725 gives 1 hour, 2 minutes and 5 seconds, each number followed by its
            // unit text at the given size. Parts that are zero are left out, so 60 shows only
            // minutes.
            int hour = (int)Mathf.Floor(time / 3600);
            int minute = (int)Mathf.Floor((time - hour * 3600) / 60);
            int second = time % 60;
            string hourStr = hour > 0 ? string.Format("{0}<size={1}>小时</size>", hour, unitOfMeasurementFontSize) : "";
            string minuteStr = minute > 0 ? string.Format("{0}<size={1}>分钟</size>", minute, unitOfMeasurementFontSize) : "";
            string secondStr = second > 0 ? string.Format("{0}<size={1}>秒</size>", second, unitOfMeasurementFontSize) : "";
            string str = hourStr + minuteStr + secondStr;
            return str.IsNullOrEmpty() ? "--" : str;
        }

        public static string FormatTimeTrim(int ms)
        {
            // Milliseconds are truncated to whole seconds. TimeSpan.Hours is the hour part within
            // a day, so spans of 24 hours or more lose their days.
            int sec = ms / 1000;

            TimeSpan timeSpan = new TimeSpan(0, 0, sec);

            string result = "";
            // Example: 3725000 gives "01:02:05", 65000 gives "01:05" and 5000 gives "00:05".
            if (timeSpan.Hours > 0)
            {
                result = string.Format("{0:00}", timeSpan.Hours) + ":" + string.Format("{0:00}", timeSpan.Minutes) + ":" + string.Format("{0:00}", timeSpan.Seconds);
            }
            if (timeSpan.Hours == 0 && timeSpan.Minutes > 0)
            {
                result = string.Format("{0:00}", timeSpan.Minutes) + ":" + string.Format("{0:00}", timeSpan.Seconds);
            }
            if(timeSpan.Hours == 0 && timeSpan.Minutes == 0)
            {
                result = "00:" + string.Format("{0:00}", timeSpan.Seconds);
            }
            return result;
        }

        /// <summary>
        /// 只弹出确认弹窗，点击后关闭
        /// </summary>
        public static void ShowTipWindow(string content)
        {
            // Loads the prefab and instantiates it separately, then listens to the window's own
            // confirm and cancel events instead of its buttons. Both close and destroy it.
            InternalAddressable.LoadAssetAsync<GameObject>(AssetsCenter.Instance.GetAssetsPath("UI/ServiceRetaining.prefab")).Completed += ((AsyncOperationHandle<GameObject> obj) => {
                GameObject go = UnityEngine.Object.Instantiate(obj.Result);
                CommonRemindWindow crw = go.GetComponent<CommonRemindWindow>();
                crw.Init("温馨提示", content, RemindWindowType.OneChoose, "", "确定", RemindWindowColor.Normal);
                UIManager.Instance.Open(go);
                crw.onConfirmClick.AddListener(() => {
                    UIManager.Instance.Close(go);
                    GameObject.Destroy(go);
                });
                crw.onCancelClick.AddListener(() => {
                    UIManager.Instance.Close(go);
                    GameObject.Destroy(go);
                });
            });
        }

        static bool _taptap = false;
        
        public static int GetVrLoadingLayer
        {
            // Returns the "VrLoading" layer index, or the "UI" layer when NameToLayer gives 0 for
            // "VrLoading".
            get => LayerMask.NameToLayer("VrLoading") == 0 
                ? LayerMask.NameToLayer("UI") : LayerMask.NameToLayer("VrLoading");
        }
        /// <summary>
        /// 显示二选一窗口（回调之后自动删除弹窗UI）
        /// </summary>
        public static void ShowTwoChooseWindow(string title,string desc,string chooseDesc1,Action onChoose1,string chooseDesc2,Action onChoose2,int layer = -1,Action<GameObject> onCreate = null)
        {
            // Only in VR while loading is running, input mode and shortcuts are forced on and the
            // hand layer switches to the loading layer so hands can reach the window. The earlier
            // values are kept in locals for the buttons to restore.
            bool checkHand = DllMain.IsVR && ILoadingService.Service.IsLoading;
            var oriCanInput = CanInput;
            bool oriShotcutWorking = ShortcutKeysManager.IsWorking;
            int oriHandLayer = DllMain.VRHandLayer;

            if (checkHand)
            {
                PlayerSetting.inputMode(true);
                ShortcutKeysManager.SetIsWorking(true);
                DllMain.VRHandLayer = GetVrLoadingLayer;
             
            }
            
            // With the default layer of -1, the prefab's layers stay as they are. Otherwise the
            // whole window hierarchy is moved to that layer.
            InternalAddressable.InstantiateAsync(AssetsCenter.Instance.GetAssetsPath("UI/ServiceRetaining.prefab")).Completed += ((AsyncOperationHandle<GameObject> obj) => {
                GameObject go = obj.Result;
                if (layer!= -1)
                    SetGameObjectLayer( go, layer);
                
                CommonRemindWindow crw = go.GetComponent<CommonRemindWindow>();
                crw.Init(title, desc, RemindWindowType.TwoChoose, chooseDesc1, chooseDesc2);

                //点击左侧选项
                crw.cancelBtn.onClick.AddListener(() =>
                {
                    // Restores the saved input mode, shortcut state and hand layer only if they
                    // were changed, then runs the choice callback before the window is closed and
                    // destroyed.
                    if (checkHand)
                    {
                        PlayerSetting.inputMode(oriCanInput);
                        ShortcutKeysManager.SetIsWorking(oriShotcutWorking);
                        DllMain.VRHandLayer = oriHandLayer;
                    }
                    onChoose1?.Invoke();
                    UIManager.Instance.Close(go);
                    UnityEngine.Object.Destroy(go);
                });

                //点击右侧选项
                crw.confirmBtn.onClick.AddListener(() =>
                {
                    // Same restore as the left button, before the right choice's callback runs.
                    if (checkHand)
                    {
                        PlayerSetting.inputMode(oriCanInput);
                        ShortcutKeysManager.SetIsWorking(oriShotcutWorking);
                        DllMain.VRHandLayer = oriHandLayer;
                    }
                    onChoose2?.Invoke();
                    UIManager.Instance.Close(go);
                    UnityEngine.Object.Destroy(go);
                });
                UIManager.Instance.Open(go);
                // Runs after Open, with the instantiated window, so callers can adjust it once it
                // is showing.
                onCreate?.Invoke(go);
            });
        }

        /// <summary>
        /// 销毁UI
        /// </summary>
        public static void DestroyUI(GameObject go)
        {
            // Null is ignored. Otherwise the object is closed through UIManager first and then
            // destroyed.
            if(go == null)
                return;
            
            UIManager.Instance.Close(go);
            UnityEngine.Object.Destroy(go);
        }
        
        /// <summary>
        /// 检测交互方式是否是手柄或外设（鼠标键盘，手部追踪等）
        /// </summary>
        static bool CanInput 
        {
            get
            {
                // The input mode to restore after a forced change: in VR, whether the current mode
                // is Vr, and elsewhere, whether it is EVPC.
                bool canInput = false;
                var curModel = InputManager.Instance.CurMode;
                if (DllMain.IsVR) 
                canInput = curModel == InputManager.Mode.Vr;
                else canInput = curModel == InputManager.Mode.EVPC;
                return canInput; 
            }
        }

        static void OnLoadingPanelEnd_ShowChooseWindow(IMessage msg)
        {
            // When loading ends, the hand layer saved in oriHandLayer is put back if it still
            // differs. The listener then removes itself, so it runs only once per registration.
            if (DllMain.VRHandLayer != oriHandLayer)
            {
                DllMain.VRHandLayer = oriHandLayer;
            }
            MessageDispatcher.RemoveListener(SceneEvents.OnLoadingPanelEnd.ToString(),OnLoadingPanelEnd_ShowChooseWindow);
        }
        
        //- 显示单窗口提示    支持layer来设置输入层级   onCreate弹窗创建回调
        public static void ShowOneChooseWindow(string title, string desc, string chooseDesc1, Action onChoose1, int layer = -1,Action<GameObject> onCreate = null)
        {
            // Like ShowTwoChooseWindow, but the original hand layer goes into the static field so
            // the loading-end listener registered below can also restore it.
            bool checkHand = DllMain.IsVR && ILoadingService.Service.IsLoading;
            var oriCanInput = CanInput;
            bool oriShotcutWorking = ShortcutKeysManager.IsWorking;
            oriHandLayer = DllMain.VRHandLayer;
            if (checkHand)
            {
                PlayerSetting.inputMode(true);
                ShortcutKeysManager.SetIsWorking(true);
                // While loading runs, the hand layer is moved to the loading layer. It is restored
                // either when loading ends, through the listener, or when the button is clicked,
                // whichever comes first.
                DllMain.VRHandLayer = GetVrLoadingLayer;
                
                //Loading完成后，还原输入模式
                MessageDispatcher.AddListener(SceneEvents.OnLoadingPanelEnd.ToString(),OnLoadingPanelEnd_ShowChooseWindow); 

            }
            

            InternalAddressable.InstantiateAsync(AssetsCenter.Instance.GetAssetsPath("UI/ServiceRetaining.prefab")).Completed += ((AsyncOperationHandle<GameObject> obj) => {
                GameObject go = obj.Result;
                if(layer!= -1)
                    SetGameObjectLayer( go, layer);
                CommonRemindWindow crw = go.GetComponent<CommonRemindWindow>();
                crw.Init(title, desc, RemindWindowType.OneChoose, "", chooseDesc1);
                
                //点击选项
                crw.confirmBtn.onClick.AddListener(() =>
                {
                    // Restores the saved state and removes the loading-end listener, so the layer
                    // is not restored a second time later.
                    if (checkHand)
                    {
                        PlayerSetting.inputMode(oriCanInput);
                        ShortcutKeysManager.SetIsWorking(oriShotcutWorking);
                        DllMain.VRHandLayer = oriHandLayer;
                        MessageDispatcher.RemoveListener(SceneEvents.OnLoadingPanelEnd.ToString(),OnLoadingPanelEnd_ShowChooseWindow);
                    }
                    onChoose1?.Invoke();
                    UIManager.Instance.Close(go);
                    UnityEngine.Object.Destroy(go);
                });
                UIManager.Instance.Open(go);
                onCreate?.Invoke(go);
                });

            
        }

        public static void SetGameObjectLayer(GameObject go, int layer, Dictionary<GameObject, int> oldLayers = null)
        {
            // When oldLayers is given, each object's current layer is recorded before it is
            // overwritten, so RecoverGameObjectLayer can put it back.
            oldLayers?.TryAdd(go, go.layer);
            go.gameObject.layer = layer;
            // Recurses over every descendant, so the whole subtree ends up on the new layer.
            foreach (Transform tran in go.transform)
            {
                SetGameObjectLayer(tran.gameObject, layer, oldLayers);
            }
        }

        public static void RecoverGameObjectLayer(GameObject go, Dictionary<GameObject, int> oldLayers)
        {
            int layer;
            // Only objects recorded in oldLayers are restored. Children added since then keep
            // their current layer.
            if (oldLayers.TryGetValue(go, out layer))
                go.gameObject.layer = layer;
            foreach (Transform tran in go.transform)
            {
                RecoverGameObjectLayer(tran.gameObject, oldLayers);
            }
        }
        public static void SavePng(string path, Texture2D texture)
        {
            // EncodeToPNG needs a readable texture in a format Unity can encode. File.Create
            // overwrites any existing file.
            var encodedBytes = texture.EncodeToPNG();
            FileStream file = File.Create(path);
            BinaryWriter binary = new BinaryWriter(file);
            binary.Write(encodedBytes);
            file.Close();
        }


        public static void TryStopZionCoroutine(ref IEnumerator c)
        {
            // Must be stopped on the same host that started it. This overload also clears the
            // caller's variable, so a second call does nothing.
            if (c != null)
                CoroutineZion.Instance.StopCoroutine(c);
            c = null;
        }
        public static void TryStopZionCoroutine(IEnumerator c)
        {
            // Stops the coroutine but leaves the caller's reference as it is.
            if (c != null)
                CoroutineZion.Instance.StopCoroutine(c);
        }

        public static void TryStopAppCoroutine(ref IEnumerator c)
        {
            // For coroutines started on App.Instance, not on CoroutineZion.
            if (c != null)
                App.Instance.StopCoroutine(c);
            c = null;
        }

        public static IEnumerator AsignWebSprite(string url, UnityEngine.UI.Image img, int width = 0, int height = 0, Action onLoadSpriteComplete = null)
        {
            // A null or empty URL ends the coroutine at once, without logging.
            if (!string.IsNullOrEmpty( url))
            {
                using (UnityWebRequest wr = new UnityWebRequest(url))
                {
                    DownloadHandlerTexture texD1 = new DownloadHandlerTexture(true);
                    wr.downloadHandler = texD1;
                    yield return wr.SendWebRequest();
                    
                    if (!wr.isNetworkError )
                    {
                        if( width == 0 || height == 0)
                        {
                            width = (int)img.rectTransform.rect.width;
                            height = (int)img.rectTransform.rect.height;
                        }
                        Texture2D tex = texD1.texture  ;

                        // The sprite covers the whole downloaded texture with a centred pivot.
                        // onLoadSpriteComplete runs only on this path.
                        Sprite sprite = UnityEngine.Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                        img.sprite = sprite;
                        onLoadSpriteComplete?.Invoke();
                    }
                    else
                    {
                        LoggerUtils.LogError("isNetworkError");
                    }
                }
            }
        }
        public static void AsignTextureToImage (Texture2D texture, UnityEngine.UI.Image img)
        {
            // The sprite covers the whole texture with a centred pivot. When either argument is
            // null, the error logs which one was null.
            if (texture != null && img != null)
                img.sprite = UnityEngine.Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            else
                LoggerUtils.LogError(string.Format("AsignTextureToImage texture isNull {0} img isNull {1}", texture == null, img == null), "Utils");
        }

        /// <summary>
        /// 裁剪超出字数的字符串，并在后面加上'...'
        /// </summary>
        public static string TrimStringWithCharacterCntConstraint(string input, int maxCharacterCnt, string suffixString = "...")
        {
            // Unlike GetLongStr, the suffix is added after maxCharacterCnt characters, so the
            // result is longer than the limit. Example: ("abcdefgh", 5) gives "abcde...". Length
            // counts UTF-16 code units.
            if (input.Length <= maxCharacterCnt)
            {
                return input;
            }

            return input.Substring(0, maxCharacterCnt) + suffixString;
        }

        public static string LoadLocalJson(string path)
        {
            string text = "";
            // Any failure, such as a missing file, is logged and gives "".
            try
            {
                var sr = new StreamReader(path);
                text = sr.ReadToEnd();
                sr.Close();
            }
            catch (Exception e)
            {
                LoggerUtils.LogError(e.Message, "Utils LoadLocalJson");
            }
            return text;
        }

        //custom add (同时赋予baseMono属性)
        public static XRBehaviour GetFixComponent(this XRBehaviourUnity xrMonoObj, string scriptClassName)
        {
            // The type is found by name through the hotfix assets manager, added to the same
            // GameObject, and linked back through BaseMono so that Get and GetT on it work.
            var assetsManager = ServiceManager.Get<IInternalAssetsManager>();
            Type theType = assetsManager.GetHotfixType(scriptClassName);
            if (theType == null)
            {
                Debug.Log(string.Format("inner XRBehaviourUnity wrong type {0} obj {1}", scriptClassName, theType));
            }
            XRBehaviour component = xrMonoObj.gameObject.AddComponent(theType) as XRBehaviour;
            if (component == null)
            {
                Debug.Log(string.Format("inner XRBehaviourUnity wrong {0} obj {1}", scriptClassName, theType));
            }
            // BaseMono must be set before the component is used, since SetActive, Get and GetT all
            // go through it.
            component.BaseMono = xrMonoObj;
            return component;
        }
        
        #endregion
    }
}
