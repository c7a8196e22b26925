// Stand-in of the app's avatar logic module (Baidu.Meta.MCK.AvatarLogic): avatar models, the local player's avatar, avatar managers and helpers.
using System;
using System.Collections.Generic;
using Baidu.Meta.MCK.Config;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Baidu.Meta.MCK.AvatarLogic
{
    public enum PlayerAnimationState
    {
        PLAYER_IDLE,
        PLAYER_STAND,
        PLAYER_SIT,
    }

    public enum AvatarGender
    {
        Male,
        Female,
    }

    /// <summary>Special (transfigured) styles come before Generic.</summary>
    public enum AvatarStyle
    {
        Special = 0,
        Generic = 100,
    }

    /// <summary>An avatar model in the scene.</summary>
    public class AvatarModelBase : MonoBehaviour
    {
        public float avatarHeight = 1.7f;
        public int StaticId;
        public bool Player;
        public AvatarMaterialCtrl materialCtrl = new AvatarMaterialCtrl();
        public string Faces { get; private set; }
        public string Equipment { get; private set; }
        public bool RenderTextureActive { get; private set; }
        public event Action SetColliderCallBack;

        public int GetStaticId() => StaticId;
        public bool IsPlayer() => Player;
        public Transform GetChestTransform() => transform;
        public Camera GetModelCamera()
        {
            var t = transform.Find("ModelCamera");
            if (t == null)
            {
                t = new GameObject("ModelCamera").transform;
                t.SetParent(transform, false);
            }
            return t.GetComponent<Camera>() ?? t.gameObject.AddComponent<Camera>();
        }

        public void ResetRotateModel() => transform.localRotation = Quaternion.identity;
        public void SetRenderTextureActive(bool active) => RenderTextureActive = active;
        public void ShowAvatarFace(string faces) => Faces = faces;

        public void AutoShowAvatarEquipment(string equipment, string special, string extra = null)
            => Equipment = extra ?? special ?? equipment;
    }

    /// <summary>The avatar's material effects.</summary>
    public class AvatarMaterialCtrl
    {
        public bool ShowLoadSuccessEffect = true;
    }

    /// <summary>A preview model of the avatar pages.</summary>
    public class CurAvatarModel : AvatarModelBase
    {
        public AvatarStyle Style;
        public AvatarGender Gender;
        public ulong itemStaticID;
        public AvatarModelBase Model;

        public CurAvatarModel() { }

        /// <summary>The record of a shown model with its style and gender.</summary>
        public CurAvatarModel(AvatarModelBase model, AvatarStyle style, AvatarGender gender)
        {
            Model = model;
            Style = style;
            Gender = gender;
        }
    }

    /// <summary>The network identity of the local player's avatar.</summary>
    public class NetworkAvatarRef
    {
        public ulong Id;
    }

    /// <summary>The local player's avatar: sits, acts and plays emoji; each call is kept as state.</summary>
    public class SelfAvatarModel : AvatarModelBase
    {
        public static SelfAvatarModel Model { get; set; }
        public NetworkAvatarRef networkAvatar = new NetworkAvatarRef();
        public Transform SitPoint { get; private set; }
        public PlayerAnimationState State { get; private set; } = PlayerAnimationState.PLAYER_IDLE;
        public bool Running { get; private set; }
        public string LastEmoji { get; private set; }

        public void PlayerSit(Transform seat)
        {
            SitPoint = seat;
            State = PlayerAnimationState.PLAYER_SIT;
        }

        public void PlayerDoAction(PlayerAnimationState state)
        {
            State = state;
            if (state != PlayerAnimationState.PLAYER_SIT) SitPoint = null;
        }

        public bool CheckDoingSit() => State == PlayerAnimationState.PLAYER_SIT;
        public void SwitchWalkRun() => Running = !Running;
        public void PlayActionEmoj(string id) => LastEmoji = id;
    }

    public static class AvatarUtil
    {
        public static GameObject Balcony;
        public static GameObject BigWorld;
        public static SelfAvatarModel SelfAvatar => SelfAvatarModel.Model;
    }

    /// <summary>Makes the high-detail preview models; a model is ready one frame after it is asked for.</summary>
    public class AvatarModelManager
    {
        public static AvatarModelManager Instance { get; } = new AvatarModelManager();
        private readonly Dictionary<(AvatarStyle, AvatarGender), CurAvatarModel> models = new Dictionary<(AvatarStyle, AvatarGender), CurAvatarModel>();

        public void CreateHighAvatarModelAsync(AvatarStyle style, AvatarGender gender, bool show)
        {
            EngineLoop.Post(() =>
            {
                if (models.TryGetValue((style, gender), out var m) && m != null) return;
                var go = GameObject.Placeholder($"Avatar_{style}_{gender}", true);
                go.SetActive(show);
                var model = go.AddComponent<CurAvatarModel>();
                model.Style = style;
                model.Gender = gender;
                models[(style, gender)] = model;
            });
        }

        public CurAvatarModel GetHighAvatarModel(AvatarStyle style, AvatarGender gender)
            => models.TryGetValue((style, gender), out var m) && m != null ? m : null;
    }

    /// <summary>The preview models shown on the avatar pages.</summary>
    public static class CurAvatarModels
    {
        public static CurAvatarModel Avatar { get; private set; }
        public static CurAvatarModel SpecialAvatar { get; private set; }
        public static ulong SpecialStaticId { get; private set; }

        public static void SetAvatar(CurAvatarModel model) => Avatar = model;

        public static void SetSpecialAvatar(CurAvatarModel model, ulong staticId)
        {
            SpecialAvatar = model;
            SpecialStaticId = staticId;
        }

        public static void ClearAvatar() => Avatar = null;

        public static void ClearSpecialAvatar()
        {
            SpecialAvatar = null;
            SpecialStaticId = 0;
        }

        public static void ClearAll()
        {
            ClearAvatar();
            ClearSpecialAvatar();
        }
    }

    /// <summary>A transfiguration read from its JSON text.</summary>
    public class AvatarTransformation
    {
        public ulong avatar_id;

        public AvatarTransformation(string json)
        {
            if (string.IsNullOrEmpty(json)) return;
            if (JToken.Parse(json) is JObject o && o["avatar_id"] != null) avatar_id = (ulong)o["avatar_id"];
        }
    }

    /// <summary>The clothing props and the transfiguration list.</summary>
    public class ClothingPropData
    {
        public bool IsNew;
        public bool HasNew() => IsNew;
    }

    public class SpecialCharacter
    {
        public int avatarType;
    }

    public class SpecialCharacterData
    {
        public List<SpecialCharacter> avatars = new List<SpecialCharacter>();
    }

    public class ClothingPropsManager
    {
        public List<ClothingPropData> datas = new List<ClothingPropData>();
        public SpecialCharacterData specialCharacterData = new SpecialCharacterData();
        public readonly List<string> Calls = new List<string>();
        public void OpenClothingPropPanel(bool open) => Calls.Add($"OpenClothingPropPanel {open}");
        public void OpenVitualIntroducePanel(Action callback) => Calls.Add("OpenVitualIntroducePanel");
    }

    /// <summary>The balcony scene's sky box.</summary>
    public class SkyBoxController : MonoBehaviour
    {
        public GameObject skybox;
    }

    /// <summary>Friend requests made by touching another avatar; recorded.</summary>
    public class FriendModelManager
    {
        public readonly List<string> Calls = new List<string>();
        public void ToOthersTrigger(GameObject other) => Calls.Add($"ToOthersTrigger {other?.name}");
        public void ToOthersRequest(GameObject other, bool request) => Calls.Add($"ToOthersRequest {other?.name} {request}");
    }

    /// <summary>The cloud phone's picture for the avatar editor; the device gives nothing by itself.</summary>
    public class CloudPhoneManager
    {
        public Action OnGotImageInfo;
        public string imageUrl;
        public int Requests { get; private set; }
        public void RequestImageInfo() => Requests++;
    }

    public class AvatarConfigManager : ModuleConfigManager
    {
    }
}
