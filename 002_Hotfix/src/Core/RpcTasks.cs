/*
 * Reports a string table with a numeric source through the Rpc channel, copying the dictionary
 * into a JSON object and expecting no reply.
 */
using UnityEngine;
using System;
using Baidu.VR.Zion.Global.Message;
using com.ootii.Messages;
using Baidu.VR.LitJson;
using System.Collections.Generic;

namespace Hotfix.Core
{
    public static partial class Rpc
    {
        public static void ReportData(Dictionary<string, string> table, int source = -1)
        {
            JsonData data = new JsonData();
            data["source"] = source;
            JsonData table_json = new JsonData();
            // A null table throws here, and keys enter the object in the dictionary's enumeration
            // order.
            foreach (var item in table)
            {
                table_json[item.Key] = item.Value;
            }
            data["table"] = table_json;

            Send(Type.ReportData, data.ToJson(), null);
        }
    }

}
