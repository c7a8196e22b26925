/*
 * Answers three dispatcher messages by calling HTTP endpoints and handing the results back through
 * each message's response callback. One lazily created instance holds the listeners, so
 * RegisterListener must run before any message is handled, and UnRegisterListener removes the same
 * three handlers. Each handler builds a URL or body from the message and starts the request as a
 * coroutine on CoroutineZion. It reports code -1 with the error or exception text when the request
 * fails or the body cannot be parsed. Navigation requests convert scene positions to the service's
 * coordinate space with MapToBD09 and convert the returned path back with BD09ToMap.
 */
using System;
using System.Collections.Generic;
using com.ootii.Messages;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.MetaCore.Message;
using Baidu.Meta.MCK.RestApi.Protocol;
using Baidu.VR.LitJson;
using UnityEngine;
using Newtonsoft.Json;

namespace Hotfix.Standard.Event
{
    public class ConfigDataEvent
    {
        /// <summary>
        /// Created on the first RegisterListener call and then kept; the handlers are instance
        /// methods, so removing them only works through this same object.
        /// </summary>
        private static ConfigDataEvent instance;

        public static void RegisterListener()
        {
            if (instance == null)
                instance = new ConfigDataEvent();

            instance.AddListener();
        }

        public static void UnRegisterListener()
        {
            // Does nothing when RegisterListener was never called.
            instance?.RemoveListener();
        }

        /// <summary>
        /// 地图参数
        /// </summary>
        private float mapL_bd09 = 13503874f;  // 最左
        private float mapR_bd09 = 13504695f;  // 最右
        private float mapU_bd09 = 3652328.8f; // 最上
        private float mapD_bd09 = 3651513.2f; // 最下

        /// <summary>
        /// Scene-space size that the bounding box above maps onto; with both set to 2991, a point
        /// 1495.5 units from mapSpaceCenter on x or z reaches an edge of the box.
        /// </summary>
        private float mapBaseWidth = 2991f;
        private float mapBaseHeight = 2991f;

        /// <summary>
        /// Scene point that corresponds to the middle of the box; MapToBD09 ignores its y, and
        /// BD09ToMap writes its y into every result.
        /// </summary>
        private Vector3 mapSpaceCenter = new Vector3(0, 0, 200);

        private void AddListener()
        {
            MessageDispatcher.AddListener("GetActivityList", OnGetActivityList, true);
            MessageDispatcher.AddListener("GetMapNaviData", OnGetMapNaviData, true);
            MessageDispatcher.AddListener("GetConfig", OnGetConfig, true);
        }

        private void RemoveListener()
        {
            MessageDispatcher.RemoveListener("GetActivityList", OnGetActivityList, true);
            MessageDispatcher.RemoveListener("GetMapNaviData", OnGetMapNaviData, true);
            MessageDispatcher.RemoveListener("GetConfig", OnGetConfig, true);
        }

        private void OnGetActivityList(IMessage rMessage)
        {
            GetActivityList msg = (GetActivityList)rMessage.Data;
            Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
            string url = HttpProtocol.ACTIVITY_LIST_URL;
            // area_id is only appended after space_id, so useAreaId has no effect when useSpaceId
            // is false.
            if (msg.useSpaceId)
            {
                url = url + "?space_id=" + msg.spaceId;
                if (msg.useAreaId)
                {
                    url = url + "&area_id=" + msg.areaId;
                }
            }
            Debug.Log("[Zion] OnGetActivityList url:" + url);
            CoroutineZion.Instance.StartCoroutine(RestApiManager._http(url, "GET", "", 
            requestHeaders,
            (responseCode,headers,message)=>{
                Debug.Log("[Zion] GetActivityList Response:" + message);
                try{
                    // If the body is the literal null, the response is null, the field access
                    // below throws into the catch, and -1 is reported.
                    UserActivityList response = JsonConvert.DeserializeObject<UserActivityList>(message);
                    // Data is passed only when the server sent data. If data is null, an
                    // empty string goes back in place of data.
                    msg.response?.Invoke(response.code, response.data == null?"":(object)response.data);
                } catch (Exception e) {
                    Debug.LogError("[Zion] GetActivityList Response Exception:" + e);
                    msg.response?.Invoke(-1, e.ToString());
                }
            },
            (responseCode, error)=>{
                Debug.LogError("[Zion] GetActivityList Response Error:" + error);
                msg.response?.Invoke(-1, error);
            }));
        }

        private void OnGetMapNaviData(IMessage rMessage)
        {
            GetMapNaviData msg = (GetMapNaviData)rMessage.Data;
            Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
            string url = HttpProtocol.MAP_NAVI_URL;
            // The request body is a JSON object of fixed query fields plus the start and end
            // points, and both points use the same s_bid/e_bid value and the same |F1 suffix.
            JsonData jsonData = new JsonData();
            jsonData["return"] = "json";
            jsonData["version"] = "1";
            jsonData["client_version"] = "10.18.0";
            jsonData["logid"] = UnityEngine.Random.Range(100000000, 10000000000f).ToString();
            jsonData["qt"] = "indoor_nav";
            jsonData["s_bid"] = "5524617622948667322";
            jsonData["e_bid"] = "5524617622948667322";
            Vector2 startBD09 = MapToBD09(msg.startPos);
            jsonData["sn"] = string.Format("{0},{1}|F1", startBD09.x, startBD09.y);
            Vector2 endBD09 = MapToBD09(msg.endPos); 
            jsonData["en"] = string.Format("{0},{1}|F1", endBD09.x, endBD09.y);
            string json = JsonMapper.ToJson(jsonData);
            Debug.Log("[Zion] OnGetMapNaviData url:" + url);
            CoroutineZion.Instance.StartCoroutine(RestApiManager._http(url, "POST", json,
            requestHeaders,
            (responseCode,headers,message)=>{
                Debug.Log("[Zion] OnGetMapNaviData Response:" + message);
                try{
                    JsonData router = JsonMapper.ToObject(message);
                    // A non-zero error skips path parsing and reports that error code with an
                    // empty list.
                    int error = (int)router["result"]["error"];
                    List<Vector2> spath = new List<Vector2>();
                    List<Vector3> spath_map = new List<Vector3>();
                    if(error == 0)
                    {
                        // Only the first route, leg and step are read; spath is a flat float array
                        // whose entries after index 6 are taken as x,y pairs of offsets.
                        float[] pos = JsonConvert.DeserializeObject<float[]>(router["routes"][0]["legs"][0]["steps"][0]["spath"].ToJson());
                        // The path is rebuilt backwards from the destination by subtracting each
                        // pair from the previous point, starting with the last pair and stopping
                        // before the pair at indices 5 and 6. For an 11-entry array the loop
                        // starts at (11-5)/2-1 = 2, subtracts pos[9],pos[10] and then
                        // pos[7],pos[8], and gives end, end-d2, end-d2-d1.
                        Vector2 pre = endBD09; 
                        spath.Add(endBD09);
                        for(int i = (pos.Length - 5) / 2 - 1; i > 0 ;i--)
                        {
                            pre -= new Vector2(pos[i * 2 + 5], pos[i * 2 + 6]);
                            spath.Add(pre);
                        }
                        // Reversing the list puts the points in travel order ending at the
                        // destination, and each point is mapped back to scene space.
                        for(int i = spath.Count - 1; i >= 0; i--)
                        {
                            spath_map.Add(BD09ToMap(spath[i]));
                        }
                    }
                    msg.response?.Invoke(error, spath_map);
                } catch (Exception e) {
                    Debug.LogError("[Zion] OnGetMapNaviData Response Exception:" + e);
                    msg.response?.Invoke(-1, e.ToString());
                }
            },
            (responseCode, error)=>{
                Debug.LogError("[Zion] OnGetMapNaviData Response Error:" + error);
                msg.response?.Invoke(-1, error);
            }));
        }

        /// <summary>
        /// Inverse of MapToBD09: it normalises the point within the box, where t = 0 is the left or
        /// upper edge, and scales the offset from 0.5 into scene units. x is negated, so a larger
        /// first coordinate moves toward negative scene x.
        /// </summary>
        private Vector3 BD09ToMap(Vector2 p_bd09)
        {
            float t_x = (p_bd09.x - mapL_bd09) / (mapR_bd09 - mapL_bd09);
            float t_y = (p_bd09.y - mapU_bd09) / (mapD_bd09 - mapU_bd09);
            return new Vector3((0.5f - t_x) * mapBaseWidth, 0, (t_y - 0.5f) * mapBaseHeight) + mapSpaceCenter;
        }

        /// <summary>
        /// Only x and z of the scene point are used. Example: mapSpaceCenter itself gives the box
        /// midpoint (13504284.5, 3651921), and an offset of +1495.5 on x gives 0.5 - 0.5 = 0, which
        /// is the left edge 13503874.
        /// </summary>
        private Vector2 MapToBD09(Vector3 p_map)
        {
            Vector3 offset = p_map - mapSpaceCenter;
            float x = mapL_bd09 + (mapR_bd09 - mapL_bd09) * (0.5f - offset.x / mapBaseWidth);
            float y = mapU_bd09 + (mapD_bd09 - mapU_bd09) * (offset.z / mapBaseHeight + 0.5f);
            return new Vector2(x, y);
        }

        private void OnGetConfig(IMessage rMessage)
        {
            GetConfig msg = (GetConfig)rMessage.Data;
            Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
            string url = string.Format("{0}?config_name={1}", HttpProtocol.GETCONFIG_URL, msg.config_name);
            Debug.Log("[Zion] GetConfig url:" + url);
            CoroutineZion.Instance.StartCoroutine(RestApiManager._http(url, "GET", "", 
            requestHeaders,
            (responseCode,headers,message)=>{
                Debug.Log("[Zion] GetConfig Response:" + message);
                try{
                    BasicHttpResponse response = JsonConvert.DeserializeObject<BasicHttpResponse>(message);
                    // On code 0, the name radio_config gets the whole body deserialised again as
                    // RadioLinkResponse; every other name, and every non-zero code, receives the
                    // raw body string.
                    if(response.code == 0)
                    {
                        if(msg.config_name == "radio_config")
                        {
                            msg.response?.Invoke(response.code, JsonConvert.DeserializeObject<RadioLinkResponse>(message));
                        }
                        else
                        {
                            msg.response?.Invoke(response.code, message);
                        }
                    }
                    else
                    {
                        msg.response?.Invoke(response.code, message);
                    }
                } catch (Exception e) {
                    Debug.LogError("[Zion] GetConfig Response Exception:" + e);
                    msg.response?.Invoke(-1, e.ToString());
                }
            },
            (responseCode, error)=>{
                Debug.LogError("[Zion] GetConfig Response Error:" + error);
                msg.response?.Invoke(-1, error);
            }));
        }
    }
}
