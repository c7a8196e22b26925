/*
 * Places head-top labels and short-lived effects over target transforms on a world-space canvas.
 * Show either registers a label in NameDic with its target, offset and range, or parents an effect
 * to its target and schedules the effect's release after five seconds. Close and CloseAll undo
 * either kind. Each frame, Update calls CaculateAllUserPosition, which moves each in-range,
 * in-view label to its target and turns it toward the camera, hides the others, and then closes
 * labels whose target is gone. SetInitValue must run before names are shown, because it supplies
 * their range and scale.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Baidu.Meta.MCK.MetaCore;
using Baidu.VR;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using UnityEngine;

namespace Hotfix.Standard
{
    public class HeadTopManager : XRBehaviour
    {
        /// <summary>
        /// Range and scale that Show gives Name labels. Both stay zero until SetInitValue runs, so
        /// a label would then have zero scale and be shown only at zero distance.
        /// </summary>
        private float maxShowDistance;
        /// <summary>
        /// Scratch value reused by every label in the per-frame pass.
        /// </summary>
        private float CaculateDistance;
        private Vector3 maxShowScale;
        private Camera PlayerThird;

        /// <summary>
        /// Keyed by the label object itself, so a second Show with the same object is ignored.
        /// </summary>
        Dictionary<GameObject, NameInfos> NameDic;
        /// <summary>
        /// Effects waiting for their five-second release; Close and CloseAll remove them early.
        /// </summary>
        List<GameObject> EffectLis;

        GameObject CanvasObj;
        GameObject NameRoot;

        /// <summary>
        /// Per-label data read each frame: the target to follow, the offset added to its position,
        /// and the largest camera distance at which the label shows.
        /// </summary>
        private class NameInfos{
            public Transform worldPosition;
            public Vector3 offset;
            public float distance;

            public NameInfos(Transform worldPosition,Vector3 offset,float distance){
                this.worldPosition = worldPosition;
                this.offset = offset;
                this.distance = distance;
            }
        }

        public override void Awake()
        {
            base.Awake();
            DontDestroyOnLoad(gameObject);
            NameDic = new Dictionary<GameObject, NameInfos>();
            EffectLis = new List<GameObject>();
            // Both children must exist under the BaseMono transform; otherwise Find returns null
            // and reading gameObject throws.
            CanvasObj = BaseMono.transform.Find("Namecanvas").gameObject;
            NameRoot = CanvasObj.transform.Find("NameRoot").gameObject;
            CanvasObj.GetComponent<Canvas>().renderMode = RenderMode.WorldSpace;
            // PlayerThird is only set on Windows. On other platforms Update skips the per-frame
            // pass, because distance and view checks read the camera.
            if (DllMain.curPlatform == PlatformPath.WINDOWS)
            {
                PlayerThird = Singleton<Player>.Instance.hmdTransform.GetComponent<Camera>();
            }
        }

        public void SetInitValue(float MaxShowDistance, Vector3 MaxDistanceScale)
        {
            maxShowDistance = MaxShowDistance;
            maxShowScale = MaxDistanceScale;
        }

        /// <summary>
        /// （配合可变UI）
        /// WorldPosition为目标坐标 WorldPosition  需要显示东西（WorldPosition为生成使用的预设,需要配合可变UI的代码）
        /// type为显示类型（名字或特效）
        /// </summary>
        public void Show(Transform WorldPosition, GameObject go, HeadTopShowType type){
            if(type == HeadTopShowType.Name){
                if(!NameDic.ContainsKey(go)){
                    // Example: with maxShowDistance 30 and the camera at the origin, a target at
                    // (0,0,20) is 20 away and the label shows while in view; at (0,0,40) it is
                    // hidden.
                    NameDic.Add(go, new NameInfos(WorldPosition, Vector3.zero, maxShowDistance));
                    go.transform.position = WorldPosition.transform.position;
                    go.transform.SetParent(NameRoot.transform);
                    go.transform.localScale = maxShowScale;
                    // The root is switched on only here; Firend entries do not activate it.
                    if(NameRoot.activeInHierarchy == false && NameDic.Count > 0)
                        NameRoot.SetActive(true);
                }
            }else if(type == HeadTopShowType.Effect){
                go.transform.SetParent(WorldPosition);
                // Lifts the effect 0.4 units above the target's pivot in local space, so it
                // follows the target while parented.
                go.transform.transform.localPosition = new Vector3(0, 0.4f, 0);
                EffectLis.Add(go);
                // The release runs after five seconds whether or not Close ran first.
                Baidu.Meta.MCK.MetaCore.Utils.InvokeDelay(5f, () => { 
                    EffectLis.Remove(go);
                    go.transform.SetParent(null);
                    PoolManager.ReleaseObject(go);
                });
            }else if(type == HeadTopShowType.Firend){
                if(!NameDic.ContainsKey(go)){
                    // Friend labels use a fixed offset and a 15-unit range, and keep their current
                    // scale.
                    NameDic.Add(go, new NameInfos(WorldPosition, new Vector3(0.63f, 1.51f, 0 ), 15));
                    go.transform.position = WorldPosition.transform.position;
                    go.transform.SetParent(NameRoot.transform);
                }
            }
            
        }

        IEnumerator DelayDestroy(GameObject go){
            yield return new WaitForSeconds(5f);
            Destroy(go);
        }

        /// <summary>
        /// （配合可变UI）
        /// WorldPosition为目标坐标 WorldPosition  需要关闭东西
        /// type为显示类型（名字或特效）
        /// </summary>
        public void Close(GameObject go, HeadTopShowType type){
            // Removing an entry stops the per-frame updates, so the label is hidden with it.
            if(type == HeadTopShowType.Name){
                go.SetActive(false);
                if(NameDic.ContainsKey(go))
                    NameDic.Remove(go);
            }else if(type == HeadTopShowType.Effect){
                go.SetActive(false);
                if(EffectLis.Contains(go))
                    EffectLis.Remove(go);
            }
            
        }

        /// <summary>
        /// 关闭所有显示
        /// </summary>
        public void CloseAll(){
            if(NameDic.Count > 0){
                List<GameObject> lis = NameDic.Keys.ToList();
                for(int i =0 ;i < lis.Count; i++){
                    if(lis[i].activeInHierarchy)
                        lis[i].SetActive(false);
                }
                NameDic.Clear();
            }
            if(EffectLis.Count > 0){
                for(int i = 0; i < EffectLis.Count; i++)
                    EffectLis[i].SetActive(false);
                EffectLis.Clear();
            }
        }

        public override void Update()
        {
            base.Update();
            // Skips the per-frame pass while no labels are registered or no camera is set.
            if(NameDic.Count > 0 && PlayerThird != null)
                CaculateAllUserPosition();
        }


        /// <summary>
        ///（配合可变UI）
        /// 实时计算位置
        /// </summary> 
        private void CaculateAllUserPosition()
        {
            foreach (KeyValuePair<GameObject, NameInfos> var in NameDic)
            {
                // A destroyed target compares equal to null. Its label is closed after the loop,
                // because removing from NameDic while enumerating it would throw.
                if(var.Value.worldPosition == null )
                {
                    staleLabels.Add(var.Key);
                    continue;
                }
                //计算距离 如果距离判断 > 最大显示距离 这隐藏掉自己
                CaculateDistance = Vector3.Distance(PlayerThird.transform.position, var.Value.worldPosition.position);
                if (CaculateDistance <= var.Value.distance && IsInView(var.Value.worldPosition.position))
                {
                    if (var.Key.activeInHierarchy == false)
                        var.Key.SetActive(true);
                    var.Key.transform.position = var.Value.worldPosition.position + var.Value.offset;
                    
                    Quaternion nameRotate = Quaternion.identity;
                    nameRotate.SetLookRotation(PlayerThird.transform.forward, PlayerThird.transform.up);
                    var.Key.transform.rotation = nameRotate;
                    // With a factor of 1, Slerp returns the LookRotation target, so the label ends
                    // facing along the line from the camera to the label.
                    var.Key.transform.rotation = Quaternion.Slerp(var.Key.transform.rotation,
                    Quaternion.LookRotation(var.Key.transform.position - PlayerThird.transform.position),
                    1);
                }
                else
                {
                    var.Key.SetActive(false);
                }
            }
            if(staleLabels.Count > 0){
                for(int i = 0;i < staleLabels.Count;i++){
                    Close(staleLabels[i], HeadTopShowType.Name);
                }
                staleLabels.Clear();
            }
        }

        /// <summary>
        /// 判断 目标是不是在视野范围内
        /// </summary>
        private bool IsInView(Vector3 worldPos)
        {
            Vector2 viewPos = PlayerThird.WorldToViewportPoint(worldPos);
            Vector3 dir = (worldPos - PlayerThird.transform.position).normalized;
            // A point behind the camera can still map into the 0..1 viewport range, so a positive
            // dot with the camera forward is required. Example: forward (0,0,1) and a target
            // straight behind give dot -1, so the method returns false.
            float dot = Vector3.Dot(PlayerThird.transform.forward, dir);

            if (dot > 0 && viewPos.x >= 0 && viewPos.x <= 1 && viewPos.y >= 0 && viewPos.y <= 1)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Filled with labels whose target is destroyed during one pass, and cleared once they are
        /// closed.
        /// </summary>
        List<GameObject> staleLabels = new List<GameObject>();
    }

}
