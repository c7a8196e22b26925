/*
 * Shows collection progress on a collectable NPC by hiding children under a "Children" transform
 * and switching per-state effect objects. OnReceiveClientFunction parses the collect duration and
 * child count and flags that function data arrived. OnReceiveData reads "collect_cnt" and hides
 * children down to that count, waiting in a coroutine until the function data is in.
 * ChangeLifeState plays the state's sound and animation and shows only that state's effect.
 */
using Hotfix.Standard.NPC.Data;
using System.Collections;
using System.Collections.Generic;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.World.Protocol.Defines;
using UnityEngine;

namespace Hotfix.Standard.NPC.Behavior
{
    public class CollectBehavior:BaseBehavior
    {
        /// <summary>
        /// Indexed by enum position; entries are null where no child carries the state's name.
        /// </summary>
        List<GameObject> children_effect;
        List<GameObject> children;
        /// <summary>
        /// Number of children still shown; -1 means unknown.
        /// </summary>
        int children_available = -1;
        /// <summary>
        /// Gates OnReceiveData until function data has been received.
        /// </summary>
        bool IsGetFirstFunctionData;

        public override void Initialize(GameObject g)
        {
            npc = g.GetComponent<NPCObject>();
            InitChildren();
        }

        /// <summary>
        /// Built only once; a missing "Children" node leaves the list empty.
        /// </summary>
        void InitChildren()
        {
            if (children == null)
            {
                children = new List<GameObject>();
                var child = npc.transform.Find("Children");
                if (child)
                {
                    for (int i = 0; i < child.childCount; i++)
                    {
                        children.Add(child.transform.GetChild(i).gameObject);
                    }
                }
            }
        }

        public void ChangeLifeState(CollectLifeState state)
        {
            // Built lazily on first use, one slot per CollectLifeState name in GetNames order.
            if (children_effect == null)
            {
                children_effect = new List<GameObject>();
                var stateArr = System.Enum.GetNames(typeof(CollectLifeState));
                foreach (var item in stateArr)
                {
                    var temp = npc.transform.Find(item.ToString());
                    children_effect.Add(temp == null ? null : temp.gameObject);
                }
            }
            var audioData = new DialogueInfo();
            audioData.useTTS = false;
            // audio_effects and the effect list are both indexed by the state's integer value, so
            // values must run 0, 1, 2 in name order.
            audioData.audio = npc.Info.audio_effects[(int)state];
            npc.PlayAudio(audioData, "");
            npc.PlayAnimation(state.ToString().ToLower(), true);
            SetChildrenEffect(state);
        }

        public void OnReceiveClientFunction(List<ClientFunction> clientFunction)
        {
            if (clientFunction != null && clientFunction.Count > 0)
            {
                // Only the first function entry is read.
                npc.NPCServerName = clientFunction[0].Name;
                if (clientFunction[0].Action == "collect")
                {
                    // -1 stays when no valid duration is parsed.
                    npc.CollectDuration = -1;
                    // Exactly three space-separated parts are required; the second is the child
                    // count and the third a duration in milliseconds. Example: "x 5 3000" gives 5
                    // children and CollectDuration 3.
                    var arr = clientFunction[0].ActionParam.Split(' ');
                    if (arr.Length == 3)
                    {
                        if (float.TryParse(arr[2], out float outFloat))
                        {
                            npc.CollectDuration = outFloat / 1000;
                        }
                        if (int.TryParse(arr[1], out children_available))
                        {
                            IsGetFirstFunctionData = true;
                        }
                        else
                        {
                            // TryParse writes 0 on failure, so -1 is restored to mean unknown.
                            children_available = -1;
                            Baidu.APPFramework.Utility.LoggerUtils.LogError("clientFunction strActionParam to str[] str[1] parse to int fail!!!!!");
                        }
                    }
                }
                // Set for any non-empty list, so waiting data is released even without a valid
                // count.
                IsGetFirstFunctionData = true;
                if (DllMain.IsInPersonSpace && npc.Info.ai_type == "follow")
                {
                    // Uses the second comma-separated field of the "interaction_request" command.
                    npc.SendInteractionRequestWithoutInValidInteractArea(npc.cmdDic["interaction_request"].Split(',')[1]);
                }
            }
        }

        public void OnReceiveData()
        {
            // An empty value resets the count and shows every child again.
            string str = npc.GetVarString("collect_cnt");
            if (!string.IsNullOrEmpty(str))
            {
                if (!int.TryParse(str, out int collectCout))
                {
                    Debug.LogError("ReceiveData  GetVarString('collect_cnt') parse int fail!!!!");
                }
                else
                {
                    if (!IsGetFirstFunctionData)
                    {
                        CoroutineZion.Instance.StartCoroutine(WaitGetFirstFunctionData(collectCout));
                    }
                    else
                    {
                        if (children_available == -1)
                        {
                            // With no known count, assume one more than the value, so exactly one
                            // child is hidden. Example: value 3 sets 4, then one child is hidden.
                            children_available = collectCout + 1;
                        }
                        ChangeChildrenCount(collectCout);
                    }
                }
            }
            else
            {
                children_available = -1;
                if (children != null)
                {
                    foreach (var item in children)
                    {
                        item.SetActive(true);
                    }
                }
            }
        }

        /// <summary>
        /// Polls once per frame, then applies the same count rule as OnReceiveData.
        /// </summary>
        IEnumerator WaitGetFirstFunctionData(int cnt)
        {
            while (!IsGetFirstFunctionData) yield return null;
            if (children_available == -1)
            {
                children_available = cnt + 1;
            }
            ChangeChildrenCount(cnt);
        }

        /// <summary>
        /// Each step hides the first still-active child. Example: 5 available and rest 3 hide two
        /// children; rest at or above the count hides nothing.
        /// </summary>
        public void ChangeChildrenCount(int rest)
        {
            while (children_available > rest)
            {
                children_available--;
                foreach (var item in children)
                {
                    if (item.activeSelf)
                    {
                        item.SetActive(false);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Needs the list built by ChangeLifeState; enables only the effect whose index equals the
        /// state value.
        /// </summary>
        void SetChildrenEffect(CollectLifeState state)
        {
            for (int i = 0; i < children_effect.Count; i++)
            {
                if (children_effect[i] != null)
                    children_effect[i].SetActive((int)state == i);
            }
        }
    }
}
