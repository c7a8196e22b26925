/*
 * Builds the URL strings the client uses for its HTTP calls, each by joining a base domain from
 * Protocol.HttpProtocol with a fixed path and, where needed, a query string. Members are
 * expression-bodied properties, getters or static methods, so every read builds a new string and
 * picks up the current domain values. Some URLs also read runtime state: the platform from
 * DllMain.curPlatform, the current space id and own identity from the GlobalData singleton, and
 * the run environment from the MetaEntrance singleton. Arguments go into the query as given, with
 * no encoding. Nothing here sends a request; callers only take the string.
 */
using Baidu.Meta.MCK.RestApi.Protocol;
using VR = Baidu.VR;
using Baidu.Meta.MCK.Environment.Protocol;
using Baidu.Meta.MCK.RestApi.Request;
using Baidu.Meta.MCK.MetaEntrance;
using UnityEngine;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.BackPack;

namespace Hotfix.Standard
{
    /// <summary>
    /// 协议
    /// </summary>
    public class HotfixHttpProtocol
    {
        // 扫码登录/pass sdk 登录URL
        public static string PASS_QRCODE_LOGIN_URL => $"{Protocol.HttpProtocol.VRFE_DOMAIN}/app/login?redirect=zion%3A%2F%2Funity.login";
        //场景公告内容
        public static string BULLETIN_BOARD => $"{Protocol.HttpProtocol.CUSTOM_BUSINESS_DOMAIN}/xirang/api/v2/vr/client/announcement/query";
        //政策公示内容
        public static string NOTICECONFIG => $"{Protocol.HttpProtocol.CUSTOM_BUSINESS_DOMAIN}/xirang/api/v2/vr/client/announcement/closable/query";

        //场景任务配置
        public static string GET_TASKCONFIG => $"{Protocol.HttpProtocol.CUSTOM_BUSINESS_DOMAIN}/xirang/api/v2/vr/client/task/record/query";
        //场景活动配置
        public static string GET_ACTIVITYCONFIG => $"{Protocol.HttpProtocol.CUSTOM_BUSINESS_DOMAIN}/xirang/api/v2/vr/client/activity/record/query";
        // 获取isv空间列表
        public static string GET_ISV_SPACE_LIST => $"{Protocol.HttpProtocol.CUSTOM_BUSINESS_DOMAIN}/xirang/api/v2/vr/client/project/isv_list?client_type={DllMain.curPlatform}";

        /// <summary>
        /// client_type comes from DllMain.curPlatform when the property is read, so the project
        /// list matches the platform current at that moment.
        /// </summary>
        public static string PROJECT_LIST => $"{Protocol.HttpProtocol.CUSTOM_BUSINESS_DOMAIN}/xirang/api/v2/vr/client/project/list?client_type={DllMain.curPlatform}";
        /// <summary>
        /// No query parameters; the URL is the business domain plus a fixed path.
        /// </summary>
        public static string GET_AVATAR_HEADS => $"{Protocol.HttpProtocol.CUSTOM_BUSINESS_DOMAIN}/xirang/api/v2/vr/client/avatar/query";
        //主持人踢人
        public static string ConferenceHallKickUrl => $"{Protocol.HttpProtocol.CUSTOM_BUSINESS_DOMAIN}/xirang/api/v2/vr/client/project/npc_meeting/privilege/kick";
        //管理员申请
        public static string ConferenceHallPrivilegeApplyUrl => $"{Protocol.HttpProtocol.CUSTOM_BUSINESS_DOMAIN}/xirang/api/v2/vr/client/project/npc_meeting/privilege/apply";
        //关闭管理员
        public static string ConferenceHallPrivilegeDisableUrl => $"{Protocol.HttpProtocol.CUSTOM_BUSINESS_DOMAIN}/xirang/api/v2/vr/client/project/npc_meeting/privilege/disable";
        //开启管理员
        public static string ConferenceHallPrivilegeEnableUrl => $"{Protocol.HttpProtocol.CUSTOM_BUSINESS_DOMAIN}/xirang/api/v2/vr/client/project/npc_meeting/privilege/enable";
        //会议描述
        public static string ConferenceHallMeetingDescUrl => $"{Protocol.HttpProtocol.CUSTOM_BUSINESS_DOMAIN}/xirang/api/v2/vr/client/project/npc_meeting/detail?space_id={VR.Singleton<GlobalData>.Instance.GetCurSpaceId()}";
        //——获取会议成员列表
        public static string ConferenceHallMeetingMembersUrl => $"{Protocol.HttpProtocol.CUSTOM_BUSINESS_DOMAIN}/xirang/api/v2/vr/client/project/npc_meeting/members?per_page=5000&space_id={VR.Singleton<GlobalData>.Instance.GetCurSpaceId()}";
        //——查询自己的申请状态
        public static string ConferenceHallQuerrySelfUrl
        {
            // The getter runs on every read, so the URL follows the player's current identity and
            // current space rather than the values when the class was first used.
            get
            {
                // GetNAppealNO fills selfRoleID through its out parameter, and that number becomes
                // the zion_id query value on the next line.
                VR.Singleton<GlobalData>.Instance.Me.GetNAppealNO(out long selfRoleID);
                return $"{Protocol.HttpProtocol.CUSTOM_BUSINESS_DOMAIN}/xirang/api/v2/vr/client/project/npc_meeting/member/query?zion_id={selfRoleID}&space_id={VR.Singleton<GlobalData>.Instance.GetCurSpaceId()}";
            }
        }
        //代金券兑换
        public static string TicketCheckUrl => $"{Protocol.HttpProtocol.CUSTOM_BUSINESS_DOMAIN}/xirang/api/v2/vr/client/ticket/exchange";
        /// <summary>
        /// Picks the stage query value from the current run environment, which is read again on
        /// every access.
        /// </summary>
        public static string SpaceMapConfigUrl
        {
            get
            {
                // Any environment other than AUDIT and AUDIT_SANDBOX gets stage=online; for
                // example TEST and TEST_SANDBOX also land here.
                if (VR.Singleton2<MetaEntrance>.Instance.environment != RunEnvironment.AUDIT && VR.Singleton2<MetaEntrance>.Instance.environment != RunEnvironment.AUDIT_SANDBOX)
                    return $"{Protocol.HttpProtocol.CUSTOM_BUSINESS_DOMAIN}/xirang/api/v2/vr/client/space_map/list?stage=online";         //正式环境
                // Only AUDIT and AUDIT_SANDBOX reach this line and get stage=audit.
                return $"{Protocol.HttpProtocol.CUSTOM_BUSINESS_DOMAIN}/xirang/api/v2/vr/client/space_map/list?stage=audit";            //测试环境
            }
        }

        /// <summary>
        /// roleId is an unsigned 64-bit value written in decimal as the role_id query value.
        /// </summary>
        public static string UnreadPhotoCountUrl(ulong roleId)
        {
            return $"{Protocol.HttpProtocol.CUSTOM_BUSINESS_DOMAIN}/xirang/api/v2/vr/client/material/share/unread_count?role_id={roleId}";
        }
        /// <summary>
        /// 将消息设为已读
        /// </summary>
        public static string SetMaterialReadUrl => $"{Protocol.HttpProtocol.CUSTOM_BUSINESS_DOMAIN}/xirang/api/v2/vr/client/material/share/read";

        /// <summary>
        /// 隐私数据上报
        /// </summary>
        public static string PrivacyUsageReportUrl => $"{Protocol.HttpProtocol.CUSTOM_BUSINESS_DOMAIN}/meta/common/api/v1/privacy/usage/report";

        //通过活动类型查活动公告
        public static string ActivityBoardListUrl(string type) => $"{Protocol.HttpProtocol.CUSTOM_BUSINESS_DOMAIN}/xirang/api/v2/vr/client/activity_list/list?type_desc={type}";

        /// <summary>
        /// 获取可用场景
        /// </summary>
        public static string GetProjectInfo(long spaceId, int curPlatform)
        {
            // Unlike PROJECT_LIST, both space_id and client_type come from the caller rather than
            // from DllMain.curPlatform.
            return $"{Protocol.HttpProtocol.CUSTOM_BUSINESS_DOMAIN}/xirang/api/v2/vr/client/project/get?space_id={spaceId}&client_type={curPlatform}";
        }

        /// <summary>
        /// NFT取配置图片信息
        /// </summary>
        public static string GET_NFT_CFG(ulong assetId)
        {
            // Uses SHOP_DOMAIN, not the business domain used by most other members.
            return $"{Protocol.HttpProtocol.SHOP_DOMAIN}/index.php/api/assets/detail?assetId={assetId}";
        }

        /// <summary>
        /// spaceId is a string here, while GetProjectInfo takes a long for the same query name.
        /// </summary>
        public static string GetNpcInfo(string spaceId)
        {
            return $"{Protocol.HttpProtocol.CUSTOM_BUSINESS_DOMAIN}/xirang/api/v2/vr/client/npc_prefab/list?space_id={spaceId}";
        }

        /// <summary>
        /// server 配置，场景分享链接需适配
        /// </summary>
        /// <param name="spaceId"></param>
        /// <returns></returns>
        public static string GetSpaceConfig(string spaceId)
        {
            // The space id is inserted as the caller's string, with no conversion.
            return $"{Protocol.HttpProtocol.CUSTOM_BUSINESS_DOMAIN}/xirang/api/v2/vr/client/project/space_config?space_id={spaceId}";
        }

        /// <summary>
        /// 分享链接
        /// </summary>
        public static string SpaceShareLink
        {
            // The host is chosen from the run environment on each read.
            get
            {
                // Only TEST and TEST_SANDBOX use this host; every other environment, including the
                // audit ones, falls through to the next return.
                if (VR.Singleton2<MetaEntrance>.Instance.environment == RunEnvironment.TEST || VR.Singleton2<MetaEntrance>.Instance.environment == RunEnvironment.TEST_SANDBOX)
                    return "https://vrfe.example/xirang/app/share/vr";
                // Both share hosts are fixed literals and do not follow the Protocol.HttpProtocol
                // domain values.
                return "https://vr.example/xirang/app/share/vr";
            }
        }

        /// <summary>
        /// The key goes into the key query value of the navigation query.
        /// </summary>
        public static string GetNaviInfo(string key)
        {
            return $"{Protocol.HttpProtocol.CUSTOM_BUSINESS_DOMAIN}/xirang/api/v2/vr/client/navigation/query?key={key}";
        }
        /// <summary>
        /// The key is sent under the name space_key, not key as in GetNaviInfo.
        /// </summary>
        public static string GetShareInfo(string key)
        {
            return $"{Protocol.HttpProtocol.CUSTOM_BUSINESS_DOMAIN}/xirang/api/v2/vr/client/sharekey/getKeyInfo?space_key={key}";
        }
        /// <summary>
        /// Takes no arguments, so the URL carries no query string.
        /// </summary>
        public static string AddShareInfo()
        {
            return $"{Protocol.HttpProtocol.CUSTOM_BUSINESS_DOMAIN}/xirang/api/v2/vr/client/sharekey/getKey";
        }
        /// <summary>
        /// dataStatus defaults to "online" when the caller omits it.
        /// </summary>
        public static string GetEquipmentConfig(string dateTime, string testStatus, string dataStatus = "online")
        {
            // Built with + rather than interpolation; for example GetEquipmentConfig("d", "t")
            // yields ".../increment/list?date_time=d&test_status=t&data_status=online", and a null
            // argument joins as an empty string.
            return Protocol.HttpProtocol.CUSTOM_BUSINESS_DOMAIN + "/xirang/api/v2/vr/client/client_svc/static_item/increment/list" +
                "?date_time=" + dateTime + "&test_status=" + testStatus + "&data_status=" + dataStatus;
        }

        /// <summary>
        /// The material id is inserted as given into the material_id query value.
        /// </summary>
        public static string GetMaterialDetail(string material_id)
        {
            return $"{Protocol.HttpProtocol.CUSTOM_BUSINESS_DOMAIN}/xirang/api/v2/vr/client/material/detail?material_id={material_id}";
        }

        /// <summary>
        /// page_size and cur_page both default to 1, and that pair selects the short form of the
        /// URL.
        /// </summary>
        public static string GetNPCTalkingHistoryList(string npc_id, int page_size = 1, int cur_page = 1)
        {
            // The short form is chosen whenever both values are 1, even when passed explicitly;
            // any other pair, e.g. (20, 1), takes the else branch and appends
            // page_size=20&cur_page=1.
            if (page_size == 1 && cur_page == 1)
                return $"{Protocol.HttpProtocol.CUSTOM_BUSINESS_DOMAIN}/xirang/api/v2/vr/client/ai/smart/chat/history?npc_id={npc_id}";
            else
                return $"{Protocol.HttpProtocol.CUSTOM_BUSINESS_DOMAIN}/xirang/api/v2/vr/client/ai/smart/chat/history?npc_id={npc_id}&page_size={page_size}&cur_page={cur_page}";
        }

        /// <summary>
        /// Takes no arguments and returns the fixed create path.
        /// </summary>
        public static string AddImageProp()
        {
            return $"{Protocol.HttpProtocol.CUSTOM_BUSINESS_DOMAIN}/xirang/api/v2/vr/client/ai/smart/prop/create";
        }
        /// <summary>
        /// Takes no arguments; the URL is the domain plus a fixed path.
        /// </summary>
        public static string GetRadioBannerList()
        {
            return $"{Protocol.HttpProtocol.CUSTOM_BUSINESS_DOMAIN}/xirang/api/v2/vr/client/radio/banner/list";
        }
        /// <summary>
        /// Takes no arguments, like GetRadioBannerList.
        /// </summary>
        public static string GetRadioAlbumList()
        {
            return $"{Protocol.HttpProtocol.CUSTOM_BUSINESS_DOMAIN}/xirang/api/v2/vr/client/radio/album/list";
        }

        /// <summary>
        /// album_id is an unsigned 64-bit value written in decimal as the album_id query value.
        /// </summary>
        public static string GetRadioEpisodeList(ulong album_id)
        {
            return $"{Protocol.HttpProtocol.CUSTOM_BUSINESS_DOMAIN}/xirang/api/v2/vr/client/radio/episode/list?album_id={album_id}";
        }

        /// <summary>
        /// 投票
        /// </summary>
        public static string VOTE => $"{Protocol.HttpProtocol.CUSTOM_BUSINESS_DOMAIN}/xirang/api/v2/vr/client/developer_match/vote";

        /// <summary>
        /// 取消投票
        /// </summary>
        public static string CANCLE_VOTE => $"{Protocol.HttpProtocol.CUSTOM_BUSINESS_DOMAIN}/xirang/api/v2/vr/client/developer_match/cancel_vote";

        /// <summary>
        /// 投票数
        /// </summary>
        public static string GET_NUM_VOTES => $"{Protocol.HttpProtocol.CUSTOM_BUSINESS_DOMAIN}/xirang/api/v2/vr/client/developer_match/content_detail";

        // 获取年终抽奖结果
        public static string GET_ANNUAL_LOTTERY_RESULTS => $"{Protocol.HttpProtocol.CUSTOM_BUSINESS_DOMAIN}/xirang/api/v2/vr/client/lottery/results";

        //通过static_id查询道具信息
        public static string GET_BACKPACK_ITME_DETAILS(string staticID)
        => $"{Protocol.HttpProtocol.CUSTOM_BUSINESS_DOMAIN}" + "/xirang/api/v2/vr/client/client_svc/static_item/get" + $"?id={staticID}";

        //通过componentID查询道具信息
        public static string GET_BACKPACK_ITME_DETAILS_BY_SCID(string componentID)
        => $"{Protocol.HttpProtocol.CUSTOM_BUSINESS_DOMAIN}" + "/xirang/api/v2/vr/client/client_svc/static_item/get_by_component_id" + $"?id={componentID}";

        //查询场景内告示牌配置
        public static string GET_CABINET_ASSOCIATION_CONFIG(string copyId)
        => Protocol.HttpProtocol.CUSTOM_BUSINESS_DOMAIN + "/xirang/api/v2/vr/client/scene/association/query" + $"?copy_id={copyId}";

        //存储场景内告示牌配置
        public static string SAVE_CABINET_ASSOCIATION_CONFIG => Protocol.HttpProtocol.CUSTOM_BUSINESS_DOMAIN + "/xirang/api/v2/vr/client/scene/association/save";

        // 获取nft头像url
        public static string GET_NFT_IMG_URL(string asset_id) => Protocol.HttpProtocol.SHOP_DOMAIN + "/mall/api/v2/asset?asset_id=" + asset_id;
    }
}
