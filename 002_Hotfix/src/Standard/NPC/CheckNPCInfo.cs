/*
 * Loads NPC configuration for a space into the static cache spaceNPCConf, keyed by space id and
 * then by NPC id. A new instance does no loading when the space is already cached. Otherwise it
 * tries the Addressables asset "npc_{spaceid}.json", then the same name through
 * InternalAddressable when that fails, and then always requests the server. Because the server
 * data is applied last, its entries update the same Info objects the local file created.
 * ProcConfig turns a JSON array into Info entries through ProcItem, and the skin set on an Info
 * overrides its name and prefab.
 */
using System;
using System.Collections.Generic;
using Baidu.Meta.MCK.World.Protocol.Defines;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine;
using Baidu.Meta.MCK.MetaCore;
using Baidu.VR.LitJson;
using Hotfix.Core;
using LoggerUtils = Baidu.APPFramework.Utility.LoggerUtils;


namespace Hotfix.Standard.NPC
{
	/// <summary>
	/// Completion is signalled through m_isDone, which is set immediately for a cached space and
	/// otherwise when the HTTP response arrives.
	/// </summary>
	public class CheckNpcInfo : CheckMainProcess
	{
		// 各空间下的NPC配置
		public   static Dictionary<string, Dictionary<string, Info>> spaceNPCConf = new Dictionary<string, Dictionary<string, Info>>();

		/// <summary>
		/// The HTTP request runs after the local stage whether or not a local file was found.
		/// </summary>
		public CheckNpcInfo(string spaceid)
		{
			// 是否已经存在
			if (spaceNPCConf.ContainsKey(spaceid))
			{
				m_isDone = true;
				return;
			}
            
			// 本地如果存在没有就加载线上
			ProcFromLocal(spaceid,false,((bool Success) =>
			{
				if (Success == false)
				{
					ProcFromLocal(spaceid,true,((bool StandardSuccess) =>
					{
						ProcFromHttp(spaceid);
					}));
					return;
				}
				
				ProcFromHttp(spaceid);
				
			}));
		}

		/// <summary>
		/// 重置 NPC皮肤信息
		/// </summary>
		public static void ResetSpaceSkin(ulong spaceID)
		{
			// The numeric id is turned into the string key the cache uses. Clearing skinInfo makes
			// name and prefab fall back to the configured values.
			if ( spaceNPCConf.TryGetValue(spaceID.ToString(),out var npcInfo) == true)
			{
				foreach (var info in npcInfo.Values)
				{
					info.skinInfo = null;
				}
			}
		}

		// 处理获取的数据
        public void ProcConfig(string spaceid, string message)
        {
	        // Input that is not a JSON array is ignored. Entries without an id share the "" key,
	        // and a later duplicate id replaces an earlier one. For a space already cached,
	        // entries processed before an exception stay in the cached dictionary.
	        try
	        {
		        JsonData json = JsonMapper.ToObject(message);
		        if (json.IsArray)
		        {
			        Dictionary<string, Info> infoList = spaceNPCConf.ContainsKey(spaceid) ? spaceNPCConf[spaceid] : new Dictionary<string, Info>();
			        for (int i = 0; i < json.Count; i++)
			        {
				        Info npc = ProcItem(spaceid, json[i]);
				        
				        infoList[npc.id] = npc;
			        }

			        spaceNPCConf[spaceid] = infoList;
		        }
	        }
	        catch (Exception Ex)
	        {
		      LoggerUtils.LogError("NpcInfo ProcConfig Exception:" + Ex);
	        }
        }
        
        
        // 处理数据
        public Info ProcItem(string spaceid, JsonData item)
        {
            // A missing id becomes "", which is also the dictionary key.
            string id = item.GetValue("id", "");
            // Reusing the existing Info lets a second load update the same object, so skinInfo and
            // allVars survive it.
            Info info = spaceNPCConf.ContainsKey(spaceid) && spaceNPCConf[spaceid].ContainsKey(id) ? spaceNPCConf[spaceid][id] : new Info();
			info.id = id;
			// There are four sound slots. Comma-separated values beyond the fourth are ignored.
			info.audio_effects = new List<string>() { "", "", "", "" };
			
            // Only the keys listed below are read. A key absent from this item keeps whatever
            // value the Info already had.
            foreach (var key in item.Keys)
            {
				switch (key)
				{
					case "name":
						info.name = item.GetValue(key, "");
						break;
					case "show_name":
						info.show_name = item.GetValue(key, "");
						break;
					case "title":
						info.title = item.GetValue(key, "");
						break;
					case "title_icon":
						info.title_icon = item.GetValue(key, "");
						break;
					case "title_color":
						info.title_color = item.GetValue(key, "");
						break;
					case "ai_model_id":
						info.ai_model_id = item.GetValue(key, "");
						break;
					case "sex_icon":
						info.sex_icon = item.GetValue(key, "");
						break;
					case "dialog_icon":
						info.dialog_icon = item.GetValue(key, "");
						break;
					case "avatar_data":
						info.avatar_data = item.GetValue(key, "");
						break;
					case "face_icon":
						info.face_icon = item.GetValue(key, "");
						break;
					case "tts_tone":
						// A missing tone defaults to "-1" instead of an empty string.
						info.tts_tone = item.GetValue(key, "-1");
						break;
					case "prefab":
						info.prefab = item.GetValue(key, "");
						break;
					case "ai_type":
						info.ai_type = item.GetValue(key, "");
						break;
					case "type":
						// Text that does not parse as an NPCType falls back to NPCType.none.
						if (NPCType.TryParse(item.GetValue(key, ""), out info.nowNPCType) == false)
						{
							info.nowNPCType = NPCType.none;
						}
						break;
					case "audio_effects":
						string audioEffects = item.GetValue(key, "");
						// For example, "a.wav,,c.wav" fills the slots as ["a.wav", "", "c.wav",
						// ""].
						string[] array = audioEffects.Split(',');
						for (int i = 0; i < Math.Min(array.Length, info.audio_effects.Count); i++)
						{
							info.audio_effects[i] = array[i];
						}
						break;
				}
            }

			// The function map and the extra and custom lists are rebuilt on every load, while
			// allVars is kept and updated.
			info.allFunction = new Dictionary<string, string>();
			info.allVars = info.allVars != null ? info.allVars : new Dictionary<string, VarObj>();
			info.extra = new List<string>();
			info.custom = new List<string>();
			
			// Without "config_detail", the vars are left as they were and the other collections
			// stay empty.
			if (item.TryGetValue("config_detail", out var detailValue))
			{
				ProcDefVars(info.allVars,detailValue);

				if (detailValue.TryGetValue("function", out var functionValue) == true)
				{
					ProcExtra( "extra", info.extra, functionValue);
					ProcExtra("custom", info.custom, functionValue);
					
					//处理方法指令
					ProcFunction(info.allFunction,functionValue,"EnterCFunction");
					ProcFunction(info.allFunction,functionValue,"ColliderCFunction");
					ProcFunction(info.allFunction,functionValue,"ClickCFunction");
					ProcFunction(info.allFunction,functionValue,"ColliderAndClickCFunction");
				}
				
			}
			
			return info;
        }

        // 处理默认变量
        public void ProcDefVars(Dictionary<string, VarObj> AllVars, JsonData item)
        {
	        // Each entry takes the first of string_var, long_var, float_var or bool_var that is
	        // present. Entries with no name or no value are skipped, and a later duplicate name
	        // overwrites an earlier one.
	        if (item.TryGetValue("def_vars", out var defVars))
	        {
		        for (int i = 0; i < defVars.Count; i++)
		        {
			        string varName = defVars[i].GetValue("name", "");
			        object varValue = null;

			        if (defVars[i].TryGetValue("string_var", out var value))
				        varValue = value.ToString();
			        else if (defVars[i].TryGetValue("long_var", out value))
				        varValue = value.ToLong();
			        else if (defVars[i].TryGetValue("float_var", out value))
				        varValue = value.ToFloat();
			        else if (defVars[i].TryGetValue("bool_var", out value))
				        varValue = value.ToBool();

			        if (!string.IsNullOrEmpty(varName) && varValue != null)
				        AllVars[varName] = new VarObj(varValue, false, false, false);
		        }
	        }
        }

        // 处理扩展字段
        public void ProcExtra(string key,List<string> extra, JsonData item)
        {
	        // A missing or non-array value adds nothing. Items are appended, and ProcItem passes
	        // in freshly created lists.
	        if (item.TryGetValue(key, out var value) == true && value.IsArray == true)
	        {
		        for (int i = 0; i < value.Count; i++)
		        {
			        extra.Add(value[i].ToString());
		        }
	        }
        }
        
        
        public void ProcFunction( Dictionary<string, string> AllFunction, JsonData item ,string function )
        {
	        string  funStr = item.GetValue(function, "");
        	if (string.IsNullOrEmpty(funStr) == false)
	            AllFunction[function] = funStr;
        }
        
        // 从网络获取 NPC配置
        public void ProcFromHttp(string spaceid)
        {
            // The response is parsed in the callback, not here.
            UnityEngine.Debug.Log("ProcFromHttp: 请求空间下NPC信息 spaceId=" + spaceid);
            InternalRpc.Http(HotfixHttpProtocol.GetNpcInfo(spaceid), "GET", "", (int errorCode, string message) =>
            {
                // Creating an empty entry even on failure means later constructors for this space
                // treat it as loaded and skip loading.
                if (spaceNPCConf.ContainsKey(spaceid) == false)
                    spaceNPCConf[spaceid] = new Dictionary<string, Info>();

                // Set for any response, including transport errors.
                m_isDone = true;

                if (errorCode == 0)
                {
                    try
                    {
                        JsonData json = JsonMapper.ToObject(message);
                        // The server wraps the list: only code 0 with a "data" field is used, and
                        // "data" is re-serialised for ProcConfig.
                        int code = json.GetValue("code", -1);
                        if (code == 0)
                        {
                            if (json.TryGetValue("data", out var value) && value != null)
                            {
                                ProcConfig(spaceid, value.ToJson());
                            }
                        }
                    }
                    catch (Exception Ex)
                    {
                        LoggerUtils.LogError("NpcInfo ProcFromHttp Exception:" + Ex);
                    }
                }
            }, true, false);
        }


        // 从本地获取 NPC 配置
        public void ProcFromLocal(string spaceid,bool isStandard , Action<bool> callback)
        {
	        // For example, space "1001" loads "npc_1001.json".
	        string config = string.Format("npc_{0}.json", spaceid);
            // The same asset name is loaded through InternalAddressable when isStandard is true
            // and through Addressables otherwise.
            if ( isStandard == true )
            {
		        InternalAddressable.LoadAssetAsync<TextAsset>(config).Completed += (
			        (AsyncOperationHandle<TextAsset> obj) =>
			        {
				        if (obj.Result != null)
				        {
					        LoggerUtils.Log("NpcInfo ProcFromLocal config:" + config + " isStandard:" +
					                        isStandard.ToString() + " 加载成功", "", LoggerUtils.Colour.white);
					        // The text is read from an instantiated copy of the loaded asset. The
					        // callback reports success as soon as the asset itself was found.
					        TextAsset ta = UnityEngine.Object.Instantiate(obj.Result);
					        if (ta != null)
					        {
						        ProcConfig(spaceid, ta.text);
					        }
					        
					        callback?.Invoke(true);
				        }
				        else
				        {
					        LoggerUtils.Log("NpcInfo ProcFromLocal config:" + config + " isStandard:" +
					                        isStandard.ToString() + " 加载失败", "NPC", LoggerUtils.Colour.white);
					        callback?.Invoke(false);
				        }
			        }); 
	        }
	        else
	        {
		        Addressables.LoadAssetAsync<TextAsset>(config).Completed += (
			        (AsyncOperationHandle<TextAsset> obj) =>
			        {
				        if (obj.Result != null)
				        {
					        LoggerUtils.Log("NpcInfo ProcFromLocal config:" + config + " isStandard:" +
					                        isStandard.ToString() + " 加载成功", "", LoggerUtils.Colour.white);
					        TextAsset ta = UnityEngine.Object.Instantiate(obj.Result);
					        if (ta != null)
					        {
						        ProcConfig(spaceid, ta.text);
					        }
					        
					        callback?.Invoke(true);
				        }
				        else
				        {
					        LoggerUtils.Log("NpcInfo ProcFromLocal config:" + config + " isStandard:" +
					                        isStandard.ToString() + " 加载失败", "NPC", LoggerUtils.Colour.white);
					        callback?.Invoke(false);
				        }
			        }); 
	        }
            
        }

        /// <summary>
        /// name and prefab return the skin's values while skinInfo is set, and oriName always
        /// returns the configured name.
        /// </summary>
        public class Info
		{
			
			public NPCType nowNPCType;
			
			public string id;

			private string _name;

			public string name
			{
				get
				{
					return skinInfo != null ? skinInfo.skinName : _name;
				}
				set
				{
					_name = value;
				}
			}

			public string oriName
			{
				get
				{
					return _name;
				}
			}
			
			public string show_name;
			
			public string title;

			public string title_color;

			public string ai_model_id;

			public string title_icon;

			public string face_icon;

			public string sex_icon;

			public string dialog_icon;

			public string avatar_data;

			public string tts_tone;

			private string _prefab;

			public string prefab
			{
				get
				{
					return skinInfo != null ? skinInfo.skinPrefab : _prefab;
				}
				set
				{
					_prefab = value;
				}
			}

			/// <summary>
			/// ai类型
			/// </summary>
			public string ai_type;

			public Dictionary<string,string> allFunction;

			public Dictionary<string,VarObj> allVars;

			public List<string> extra;

			public List<string> custom;

			public List<string> audio_effects;

			/// <summary>
			/// Empty when no skin is set.
			/// </summary>
			public string SkinID
			{
				get
				{
					return skinInfo != null ? skinInfo.skin.ToString() : "";
				}
			}

			/// <summary>
			/// Cleared for a whole space by ResetSpaceSkin.
			/// </summary>
			public SkinInfo skinInfo = null;

		}

		public class SkinInfo
		{
			public int skin;
			public string skinName;
			public string skinPrefab;
			
		}
		
		/// <summary>
		/// The member names match the keys that ProcFunction stores in allFunction.
		/// </summary>
		public enum AllFunctionType
		{
			EnterCFunction,
			ClickCFunction,
			ColliderCFunction,
			ColliderAndClickCFunction
		}

		#region 静态方法
			
		/// <summary>
		/// Fills in a null object, inner object or pool. A non-null argument is updated in place
		/// and returned.
		/// </summary>
		public static Baidu.Meta.MCK.MetaCore.MapObjectInfo InitMapObjectInfo(Baidu.Meta.MCK.MetaCore.MapObjectInfo obj)
		{
			Baidu.Meta.MCK.MetaCore.MapObjectInfo info = obj;
			if (info == null)
				info = new Baidu.Meta.MCK.MetaCore.MapObjectInfo();

			if (info.Object == null)
				info.Object = new Baidu.Meta.MCK.MetaCore.ObjectInfo();

			if (info.Object.Pool == null)
				info.Object.Pool = new Baidu.Meta.MCK.MetaCore.VarPool();

			return info;
		}
		
		/// <summary>
		/// Adds only keys missing from target, so values already in target win over source.
		/// </summary>
		public static void MergeVars(Dictionary<string, VarObj> target, Dictionary<string, VarObj> source)
		{
			foreach (var key in source.Keys)
			{
				if (!target.ContainsKey(key))
                {
                    target[key] = source[key];
				}
			}
        }

		#endregion
	}
}
