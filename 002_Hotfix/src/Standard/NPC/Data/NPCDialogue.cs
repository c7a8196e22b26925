/*
 * Holds dialogue lines keyed by id, loaded from the addressable DialoguesData.json text asset, and
 * instantiates the addressable dialogue UI root that NPCUIManager is rebuilt on. LoadDialogueData
 * starts an asynchronous load, and ParseDialogue fills the dictionary when it completes, so
 * GetDialogueByID returns null for every id until then. Each JSON array element becomes one
 * DialogueInfo, and a later element with the same id replaces an earlier one.
 */
namespace Hotfix.Standard.NPC.Data
{
    using Baidu.APPFramework.Utility;
    using Baidu.VR.LitJson;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.AddressableAssets;

    /// <summary>
    /// One dialogue entry. A field stays null or false when the JSON element lacks the matching
    /// key, except the two event fields, which default to empty.
    /// </summary>
    public class DialogueInfo
    {
        public string id;
        public string text;
        public string anim_clip;
        public string face_icon;
        public string audio;
        public bool useASR;
        public bool useTTS;
        public string diaEvent = "";            // 所触发的事件
        public string diaEventArgs = "";        // 事件参数
    }

    public class NPCDialogue
    {
        private const string DIALOGUEKEY = "DialoguesData.json";
        Dictionary<string, DialogueInfo> dialogues;
        public NPCDialogue() {
            dialogues = new Dictionary<string, DialogueInfo>();
        }

        /// <summary>
        /// 实例化对话根节点
        /// </summary>
        public void InitDialogRoot() {
            var _instantiation = UnityEngine.AddressableAssets.InternalAddressable.InstantiateAsync( "Map3DNPCDialogRoot" );
            _instantiation.Completed += ( obj ) =>
            {
                if ( obj.Result != null )
                {
                    // The manager is cleared before it is initialised with the new root, so state
                    // from an earlier root does not carry over; a failed load is only logged.
                    NPCUIManager.Inst.Clear();
                    NPCUIManager.Inst.InitNPCUIManger( obj.Result );
                }
                else
                {
                    LoggerUtils.Log( "Map3DNPCDialogRoot Load Fail" );
                }
            };
        }

        /// <summary>
        /// 读取对话配置数据
        /// </summary>
        public void LoadDialogueData() {
            InternalAddressable.LoadAssetAsync<TextAsset>( DIALOGUEKEY ).Completed += ( obj ) =>
            {
                if ( obj.Result != null )
                {
                    // Parsing runs only when a result exists and the load succeeded; otherwise
                    // nothing is logged and the dictionary stays as it was. TextAsset.ToString
                    // yields the asset's text.
                    if ( obj.Status == UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationStatus.Succeeded )
                    {
                        ParseDialogue( obj.Result.ToString() );
                    }
                }
            };
        }

        /// <summary>
        /// 通过ID读取对话数据
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public DialogueInfo GetDialogueByID( string id ) {
            // A missing id yields null rather than throwing, so callers must check the result.
            if ( !dialogues.ContainsKey( id ) ) return null;
            return dialogues[ id ];
        }

        // 解析对话配置数据
        void ParseDialogue( string data ) {
            try
            {
                var json = JsonMapper.ToObject( data );

                // A root that is not an array is skipped silently, leaving existing entries
                // untouched.
                if ( !json.IsArray ) return;

                for ( int i = 0; i < json.Count; ++i )
                {
                    var js = json[ i ];
                    // An element without an id is stored under the empty string.
                    var id = js.GetValue( "id", "" );
                    DialogueInfo info = new DialogueInfo();
                    info.id = id;

                    IDictionary dictionary = js;
                    // Keys other than those handled in the switch are ignored, and each handled
                    // key sets its field independently.
                    foreach ( string k in dictionary.Keys )
                    {
                        switch ( k )
                        {
                            case "text":
                                info.text = js.GetValue( k, "" );
                                break;
                            case "anim_clip":
                                info.anim_clip = js.GetValue( k, "" );
                                break;
                            case "face_icon":
                                info.face_icon = js.GetValue( k, "" );
                                break;
                            case "audio":
                                info.audio = js.GetValue( k, "" );
                                break;
                            case "use_asr":
                                // Only the text true, in any letter case, enables the flag. For
                                // example, "True" gives true and "yes" gives false.
                                info.useASR = js.GetValue( k, "" ).ToLower() == "true";
                                break;
                            case "use_tts":
                                info.useTTS = js.GetValue( k, "" ).ToLower() == "true";
                                break;
                            case "event":
                                // Event names and arguments are lowercased here, so consumers must
                                // compare against lowercase values.
                                info.diaEvent = js.GetValue( k, "" ).ToLower();
                                break;
                            case "event_args":
                                info.diaEventArgs = js.GetValue( k, "" ).ToLower();
                                break;
                        }
                    }
                    dialogues[ id ] = info;
                }
            }
            catch ( Exception e )
            {
                // Elements stored before the failing element stay in the dictionary, and the rest
                // of the array is dropped.
                LoggerUtils.LogError( $"DIALOGUEKEY={DIALOGUEKEY} ProcConfig Exception: {e}" );
                // 解析配置内容出错
            }
        }
    }
}
