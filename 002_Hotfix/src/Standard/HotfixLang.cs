/*
 * Holds two fixed string tables, one for general text and one for error text, and turns a key plus
 * arguments into a formatted message. Callers reach them through a shared instance that is created
 * on first use. A missing key gives empty text, or for errors an optional fallback key.
 */
using System;
using System.Collections.Generic;
using Baidu.Meta.MCK.UI;
using UnityEngine;

namespace Hotfix.Standard
{
    public class HotfixLang
    {
        public static HotfixLang Instance 
        {
            get 
            {
                // The instance is built on first read, so both tables are filled before any lookup
                // made through it.
                if (_instance == null)
                {
                    _instance = new HotfixLang();
                }
                return _instance;
            }
        }

        public string FormatString(string name,params string[] args)
        {
            // An unknown key returns an empty string instead of throwing.
            if (!_langs.ContainsKey(name))
                return string.Empty;
            var lang = _langs[name];  
            // Placeholders are filled from args in order, e.g. FormatString("permission_title",
            // "camera") puts camera in place of {0}.
            return String.Format(lang,args);
        }

        public string FormatErrorString(string name, string defaultTips = null, params string[] args)
        {
            if (!_error_langs.ContainsKey(name))
            {
                // defaultTips is looked up as another key in the error table rather than shown as
                // literal text, and that fallback entry is returned without applying args.
                return !string.IsNullOrEmpty(defaultTips) ? _error_langs[defaultTips] : "";
            }
            var lang = _error_langs[name];
            return String.Format(lang,args);
        }
        private static HotfixLang _instance;
        /// <summary>
        /// Both tables map a message key to its template and are filled only by the constructor.
        /// </summary>
        Dictionary<string, string> _langs;
        Dictionary<string, string> _error_langs;
        public HotfixLang()
        {
            _langs = new Dictionary<string, string>
            {
                {"permission_title", "申请{0}权限"},
            };
            _error_langs = new Dictionary<string, string>
            {
                { "confirm", "确定" },
                { "LocalNpcCreatMaxNumErr", "创建NPC数量已达到上限" },
                { "tips_frame_title", "画框展示图片提示" },
                { "tips_frame_content", "可通过希壤拍照、和小希对话生成画作后保存至希壤相册，以及通过漫游管家将明信片添加至收藏夹。" },
            };
        }
    }
}
