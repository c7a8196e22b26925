/*
 * Plays the shell pick-up effect for a networked avatar. Awake caches the NetworkAvatar and
 * AvatarModelBase on the same object and subscribes ShowPickUpShell to interaction updates.
 * ShowPickUpShell parses a space-separated command and flies the named network object toward the
 * avatar's chest.
 */
using UnityEngine;
using Baidu.Meta.MCK.MetaCore;
using System;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using Baidu.VR;
using Baidu.Meta.MCK.AvatarLogic;

namespace Hotfix.Standard
{
    //网络部分
    public class PickShellNetwork : XRBehaviour
    {
        private NetworkAvatar m_NetworkAvatar = null;
        private AvatarModelBase m_avatarModel;

        public override void Awake()
        {
            m_NetworkAvatar = BaseMono.GetComponent<NetworkAvatar>();
            m_avatarModel = BaseMono.transform.GetComponent<AvatarModelBase>();
            if (m_NetworkAvatar != null)
            {
                m_NetworkAvatar.OnReceiveInteractionUpd += ShowPickUpShell;
            }
        }

        //刷新模型显示
        public void ShowPickUpShell(string data)
        {
            // The expected form is "$pick_success <id>". For example, "$pick_success 42" looks up
            // network object 42, and any other first token is ignored.
            string[] cmds = data.Split(' ');
            if (cmds[0] == "$pick_success")
            {
                ulong id = ulong.Parse(cmds[1]);
                NetworkObject shell = NetworkSetting.Instance.GetObject(id);
                PickShellManager.Instance.Play(shell.transform, m_avatarModel.GetChestTransform());
            }
        }
    }
}
