/*
 * Plays a camera cutscene when the player enters or leaves a meeting. SceneMeetingTransfer is a
 * lazily created shared instance that loads a timeline prefab through Addressables and drives the
 * SceneMeetingTimeline component on it. A Prepare call puts a copy of the player's animated model
 * on an anchor and starts the PlayableDirector. While that runs, Update moves the camera brain
 * between two virtual cameras based on timeline time and keeps repeating the 1 to 3.9 second
 * segment. A Complete call ends that loop and destroys the prefab object. CompleteEnter may arrive
 * before loading finishes, so it is stored and replayed, while CompleteExit polls until it can
 * run.
 */
using System.Collections;
using Baidu.VR;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Playables;

namespace Hotfix.Standard.BigWorld.Scene
{
    public class SceneMeetingTimeline : XRBehaviour
    {
        private Transform brain;
        private Transform cmvcam1;
        private Transform cmvcam2;
        private Transform anchor;
        private PlayableDirector director;
        /// <summary>
        /// While true, Update switches cameras and loops the timeline; the Complete methods clear
        /// it.
        /// </summary>
        private bool isTransferring = false;

        public override void Awake()
        {
            base.Awake();
            isTransferring = false;
            // Keeps the cutscene object alive across scene loads between a Prepare call and its
            // Complete call.
            Object.DontDestroyOnLoad(gameObject);
            // ExtralDatas needs at least five entries in this order: brain, first camera, second
            // camera, anchor, and the object holding the director.
            brain = BaseMono.ExtralDatas[0].parama;
            cmvcam1 = BaseMono.ExtralDatas[1].parama;
            cmvcam2 = BaseMono.ExtralDatas[2].parama;
            anchor = BaseMono.ExtralDatas[3].parama;
            director = BaseMono.ExtralDatas[4].parama.GetComponent<PlayableDirector>();
            // Uses the same distance on every axis, so the default 1000 places the root at (1000,
            // 1000, 1000).
            BaseMono.transform.localPosition = Vector3.one * GetDistance();
            BaseMono.transform.localEulerAngles = Vector3.zero;
        }

        /// <summary>
        /// An empty OtherData gives 1000; otherwise the parsed float is used, and a failed parse
        /// leaves dis at 0, so "abc" gives 0.
        /// </summary>
        float GetDistance()
        {
            float dis = 1000;
            string data = BaseMono.OtherData;
            if (string.IsNullOrEmpty(data))
            {
                return dis;
            }
            bool result = float.TryParse(data, out dis);
            return dis;
        }

        public override void Update()
        {
            base.Update();
            if (!isTransferring)
            {
                return;
            }

            // Before 1 second the first camera is used; from just past 1 up to 3.9 seconds the
            // second camera is used.
            if (director.time < 1)
            {
                UseCamera(cmvcam1);
                return;
            }

            if (director.time > 1d && director.time <= 3.9f)
            {
                UseCamera(cmvcam2);
                return;
            }

            // On reaching 3.9 seconds, playback restarts from 1, so the middle segment repeats
            // until isTransferring is cleared.
            if (director.time >= 3.9f)
            {
                director.Stop();
                director.extrapolationMode = DirectorWrapMode.Loop;
                director.initialTime = 1;
                director.Play();
            }
        }

        public void PrepareEnter()
        {
            PlayerEnterMeeting();
        }

        public void CompleteEnter()
        {
            isTransferring = false;
            DestoryTransfer();
        }

        public void PrepareExit()
        {
            PlayerExitMeeting();
        }

        /// <summary>
        /// Plays the tail from 4.5 seconds with wrap mode None so it does not loop, then destroys
        /// the object one second later.
        /// </summary>
        public void CompleteExit()
        {
            isTransferring = false;
            director.Stop();
            director.extrapolationMode = DirectorWrapMode.None;
            director.initialTime = 4.5;
            UseCamera(cmvcam1);
            director.Play();
            StartCoroutine(Waiting());
        }

        IEnumerator Waiting()
        {
            yield return new WaitForSeconds(1);
            DestoryTransfer();
        }

        /// <summary>
        /// Entering starts at time 0 on the first camera; exiting starts at 1 on the second camera,
        /// directly in the looping segment.
        /// </summary>
        void PlayerEnterMeeting()
        {
            Transform clone = GetPlayerClone();
            clone.SetParent(anchor);
            clone.localPosition = Vector3.zero;
            clone.localEulerAngles = Vector3.zero;
            UseCamera(cmvcam1);
            director.initialTime = 0;
            director.Play();
            isTransferring = true;
        }

        void PlayerExitMeeting()
        {
            Transform clone = GetPlayerClone();
            clone.SetParent(anchor);
            clone.localPosition = Vector3.zero;
            clone.localEulerAngles = Vector3.zero;
            UseCamera(cmvcam2);
            director.initialTime = 1;
            director.Play();
            isTransferring = true;
        }

        void DestoryTransfer()
        {
            Object.Destroy(BaseMono.gameObject);
        }

        /// <summary>
        /// Copies the object of the first Animator under the player; once it is reparented to the
        /// anchor, it is destroyed along with the prefab.
        /// </summary>
        Transform GetPlayerClone()
        {
            Animator original = Singleton2<Player>.Instance.GetComponentInChildren<Animator>();
            GameObject clone = GameObject.Instantiate(original.gameObject);
            return clone.transform;
        }

        /// <summary>
        /// Parenting the brain under a camera with zero offset makes it follow that camera's pose.
        /// </summary>
        void UseCamera(Transform vcam)
        {
            brain.SetParent(vcam);
            brain.localPosition = Vector3.zero;
            brain.localEulerAngles = Vector3.zero;
        }

        private void Log(object o)
        {
        }
    }

    public class SceneMeetingTransfer
    {
        SceneMeetingTimeline transfer;
        private bool enterCompleteRequested = false;
        private static SceneMeetingTransfer instance;

        private SceneMeetingTransfer()
        {
        }

        public static SceneMeetingTransfer Get()
        {
            if (instance == null)
            {
                instance = new SceneMeetingTransfer();
            }

            return instance;
        }

        /// <summary>
        /// Clears any earlier request; the callback runs only after the prefab has loaded.
        /// </summary>
        public void PrepareEnter()
        {
            enterCompleteRequested = false;
            CreateTransfer(() =>
            {
                transfer.PrepareEnter();
                if (enterCompleteRequested)
                {
                    enterCompleteRequested = false;
                    CompleteEnter();
                }
            });
        }

        /// <summary>
        /// If the prefab has not loaded yet, this sets a flag, and the load callback calls this
        /// method again right after PrepareEnter.
        /// </summary>
        public void CompleteEnter()
        {
            if (transfer != null)
            {
                transfer.CompleteEnter();
                // Clearing the reference stops later calls from reaching the destroyed object.
                transfer = null;
            }
            else
            {
                enterCompleteRequested = true;
            }
        }

        public void PrepareExit()
        {
            CreateTransfer(() => { transfer.PrepareExit(); });
        }

        public void CompleteExit()
        {
            Singleton2<CoroutineZion>.Instance.StartCoroutine(_CompleteExit());
        }

        /// <summary>
        /// Checks once per second until a prefab exists and the current space is the big world.
        /// </summary>
        IEnumerator _CompleteExit()
        {
            while ((transfer == null || DllMain.curSpaceId != DllMain.spaceBigWorldId))
            {
                yield return new WaitForSeconds(1);
            }

            transfer.CompleteExit();
            transfer = null;
        }


        /// <summary>
        /// Each call creates a new prefab instance and replaces the stored transfer when it
        /// finishes loading.
        /// </summary>
        private void CreateTransfer(UnityEngine.Events.UnityAction callback)
        {
            string bundlePath = "LoadMeetTimeline.prefab";
            string path = Singleton2<AssetsCenter>.Instance.GetAssetsPath(bundlePath);
            Addressables.InstantiateAsync(path).Completed += (obj) =>
            {
                transfer = obj.Result.GetComponent<SceneMeetingTimeline>();
                callback?.Invoke();
            };
        }
    }
}
