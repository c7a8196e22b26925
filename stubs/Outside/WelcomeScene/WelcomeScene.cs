// Stand-in of the app's welcome scene avatar creation panels: values stored, nothing shown.
using System.Collections.Generic;
using UnityEngine;

namespace WelcomeScene
{
    public class BoneItem
    {
    }

    public class CreatePlayerAvatar : MonoBehaviour
    {
        public int CurrentID;
    }

    public class CustomizationAvatarSelectModelPanel : MonoBehaviour
    {
    }

    public class CustomizationAvatarPanel : MonoBehaviour
    {
        public static CustomizationAvatarPanel Instance { get; private set; }

        public GameObject backpanel;
        public GameObject balcony;
        public GameObject returnPanelObj;
        public CustomizationAvatarSelectModelPanel customizationAvatarSelectModelPanel;
        internal int selectedId;
        internal CreatePlayerAvatar playerAvatar;

        void Awake()
        {
            Instance = this;
        }

        public static void MakeAvatarBodyFace(Baidu.Meta.MCK.AvatarLogic.AvatarModelBase avatarModel, List<BoneItem> bones)
        {
        }

        public void InitAll(int id, CreatePlayerAvatar avatar = null)
        {
            selectedId = id;
            playerAvatar = avatar;
        }
    }
}
