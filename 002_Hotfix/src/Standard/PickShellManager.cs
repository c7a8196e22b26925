/*
 * Flies a pooled shell prefab from one transform along a parabola toward another over 0.8 seconds,
 * then returns it to the pool. The prefab and pool are created lazily: calls made before the pool
 * exists start their animation once the Addressables load completes.
 */
using DG.Tweening;
using Hotfix.Core;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Hotfix.Standard
{
    public class PickShellManager
    {
        public static PickShellManager _instance;
        public static PickShellManager Instance
        {
            get
            {
                if(_instance == null)
                    _instance = new PickShellManager();
                return _instance;
            }
        }
        
        private GameObject _shell;
        private GameObjectPool aniShellPool;
        public void Play(Transform origin, Transform target)
        {
            if (aniShellPool == null)
            {
                // Each call that finds the pool still null requests the prefab again, and the pool
                // is assigned inside this callback.
                InternalAddressable.LoadAssetAsync<GameObject>("Common/Baidu_Ani.prefab").Completed += obj =>
                {
                    _shell = obj.Result;
                    aniShellPool = new GameObjectPool(_shell, OnAdd, OnRemove);
                    PlaySync(origin, target);
                };
            }
            else
            {
                PlaySync(origin, target);
            }
        }

        private void PlaySync(Transform origin, Transform target)
        {
            GameObject go = aniShellPool.Get();
            go.SetActive(true);
            go.transform.position = origin.position;
            // Drives x from 0 to 1 over 0.8 seconds. origin.position is reread on every update, so
            // a moving origin reshapes the arc.
            var tween = DOTween.To((x) =>
            {
                go.transform.position= EMath.Parabola(origin.position, target, 0.8f, x);
            },0,1,0.8f);
            tween.onComplete += () =>
            {
                // Hands the object back only once the tween finishes.
                aniShellPool.Release(go);
            };
        }

        private void OnAdd(GameObject go)
        {

        }

        private void OnRemove(GameObject go)
        {
            go.SetActive(false);
        }
    }
}
