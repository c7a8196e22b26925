/*
 * Declares two enums that name event kinds for the hotfix layer. Type lists broad categories such
 * as player movement, object lifecycle, UI, speech, web and RPC. CoreEventType breaks core events
 * down further, for example entering or leaving the world or a space, scene loading, model
 * lifecycle and RPC callbacks.
 */
namespace Hotfix.Core
{
    using System;
    using Baidu.VR.Zion.Global.Message;
    using UnityEngine;

    public static class MessageHotfix
    {
        #region 事件类型

        /// <summary>
        /// Members take implicit values from 0 in declaration order, so CoreEvent is 0, Rpc is 14
        /// and Unknow is 15. Inserting a member shifts every later value.
        /// </summary>
        public enum Type
        {
            CoreEvent,                          // 核心事件
            MovePlayer,                         // 角色移动
            SyncPlayerPose,                     // 角色姿态
            CreateObject,                       // 创建物体
            DestroyObject,                      // 销毁物体
            SyncObject,                         // 物体信息
            UIOpen,                             // 打开UI
            UIClose,                            // 关闭UI
            MessageNotify,                      // 消息通知
            ASR,                                // 语音识别
            TTS,                                // 语音播报
            OpenWeb,                            // 打开网页
            SaveDevelopConfig,                  // 保存二创配置
            GetDevelopMaterialList,             // 获取二创素材列表
            Rpc,                                // Rpc通信
            Unknow,
        }

        // 核心事件
        public enum CoreEventType
        {
            /// <summary>
            /// Values also run from 0 in order, so EnterWorld is 0 and RpcCallback is 8.
            /// </summary>
            EnterWorld,                         // 进入app
            LeaveWorld,                         // 离开app
            EnterSpace,                         // 进入space
            LeaveSpace,                         // 离开space
            SceneLoading,                       // scene加载中
            ModelCreated,
            ModelDestroyed,
            GetRiskJson,                        // 安全风控：获取风控数据
            RpcCallback,                        // rpc回调
        }

        #endregion

    }
}
