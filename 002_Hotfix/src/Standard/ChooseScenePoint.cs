/*
 * Trigger point that opens the developer scene picker when a Player enters it, listing every entry
 * of DllMain.spaces by index and name and entering the chosen space's id. Start moves the point to
 * fixed world coordinates.
 */
using System.Collections;
using System.Collections.Generic;
using Baidu.Meta.MCK.BackPack;
using Baidu.Meta.MCK.MainUI;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.MetaCore.Message;
using Baidu.VR;
using Baidu.VR.Zion.DeveloperTool;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using com.ootii.Messages;
using UnityEngine;
using Baidu.Meta.MCK.UI;
using Baidu.Meta.MCK.SCSceneLoader;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

namespace Hotfix.Standard
{
    internal class ChooseScenePoint : XRBehaviour
    {
        bool show = false;
        public override void OnTriggerEnter(Collider other)
        {
            if (other.GetComponentInParent<Player>() != null)
            {
                // show keeps a second window from opening while one is up; it is cleared after the
                // pick step finishes, so entering again later reopens it.
                if (!show)
                {
                    show = true;
                    StartCoroutine(ShowDevelopChooseWindow());
                }
            }
        }

        public override void Start()
        {
            BaseMono.transform.position = new Vector3(3.8f, 54.42f, 423f);
        }

        public IEnumerator ShowDevelopChooseWindow()
        {
            Balcony.CheckChooseScene check = new Balcony.CheckChooseScene();
            check.onChooseSceneLoaded = (obj) =>
            {
                var chooseScene = obj.GetComponent<ChooseScene>();
                chooseScene.btnClose.SetActive(true);
                for (int i = 0; i < DllMain.spaces.Length; i++)
                {
                    chooseScene.Add(i, DllMain.spaces[i].name);
                }
            };
            check.onChooseScene = (index) =>
            {
                // The picker reports the list index, which maps back into DllMain.spaces to get
                // the id.
                DllMain.ApplyEnterWorldSpace(DllMain.spaces[index].id);
            };
            check.Show();
            yield return check;
            show = false;
        }
    }
}
