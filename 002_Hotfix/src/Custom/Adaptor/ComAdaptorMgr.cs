/*
 * Registers adaptor objects with the shared AdaptorMgr, each keyed by the interface type it
 * implements, in six independent groups that can be set up in any order. Each Init_ method checks
 * and then sets its own flag before registering, so a second call to the same method returns
 * without touching AdaptorMgr. The flags live on this ComAdaptorMgr singleton instance, while the
 * adaptors go into the separate MetaCore AdaptorMgr singleton.
 */
using System;
using System.Collections.Generic;
using Baidu.Meta.MCK.Avatar.Create.Adaptor;
using Baidu.Meta.MCK.AvatarCustomizationLogic.Adaptor;
using Baidu.Meta.MCK.MetaCore.Adaptor;
using Baidu.Meta.MCK.Loading.Adaptor;
using Baidu.Meta.MCK.MainUI.Adaptor;
using Baidu.Meta.MCK.NavMap.Adaptor;
using Baidu.Meta.MCK.Settings.Adaptor;
using Hotfix.Standard;

namespace Hotfix.Custom.Adaptor
{
    public class ComAdaptorMgr : Singleton<ComAdaptorMgr>
    {

        /// <summary>
        /// These start false and are never cleared, so each group is registered at most once per
        /// ComAdaptorMgr instance.
        /// </summary>
        private bool hasInitNavMap;
        private bool hasInitLoading;
        private bool hasInitSettings;
        private bool hasInitAvatarCreate;
        private bool hasInitAvatarCustomizationLogic;
        private bool hasInitMainUI;

        #region init

        public void Init_NavMap()
        {
            if (hasInitNavMap)
                return;
            // The flag is set before any Register call, so if one throws, later calls skip the
            // group rather than retry it.
            hasInitNavMap = true;
            // Keys must be distinct: a repeated interface type in this initializer throws
            // ArgumentException while the dictionary is built, before anything is registered. This
            // navigation group holds eleven adaptors.
            var map = new Dictionary<Type, IAdaptor>
            {
                { typeof(ITinyMapManagerAdaptor), new TinyMapManagerAdaptor() },
                { typeof(ITaxiOnWindowAdaptor), new TaxiOnWindowAdaptor() },
                { typeof(ITaxiControllerAdaptor), new TaxiControllerAdaptor() },
                { typeof(ITinyMapPanelAdaptor), new TinyMapPanelAdaptor() },
                { typeof(ITaxiVehicleAdaptor), new TaxiVehicleAdaptor() },
                { typeof(IActivityPageAdaptor), new ActivityPageAdaptor() },
                { typeof(IBaiduMapNavigationPageAdaptor), new BaiduMapNavigationPageAdaptor() },
                { typeof(IMiniMapAdaptor), new MiniMapAdaptor() },
                { typeof(IMapBaseAdaptor), new MapBaseAdaptor() },
                { typeof(IMetroVehicleAdaptor), new MetroVehicleAdaptor() },
                { typeof(INavigationBaseAdaptor), new NavigationBaseAdaptor() },
                
            };
            // Each pair goes to AdaptorMgr as interface type and instance, in the dictionary's
            // enumeration order.
            foreach (var data in map)
                Baidu.Meta.MCK.MetaCore.Singleton<AdaptorMgr>.Inst.Register(data.Key, data.Value);
        }  
        
        
        public void Init_Loading()
        {
            if (hasInitLoading)
                return;
            hasInitLoading = true;
            // Same guard-then-register pattern as Init_NavMap, here with a single adaptor; the
            // remaining Init_ methods follow it too.
            var map = new Dictionary<Type, IAdaptor>
            {
                { typeof(ILoadingServiceAdaptor), new LoadingServiceAdaptor() },
            };
            foreach (var data in map)
                Baidu.Meta.MCK.MetaCore.Singleton<AdaptorMgr>.Inst.Register(data.Key, data.Value);
        }
        
        
        public void Init_Settings()
        {
            if (hasInitSettings)
                return;
            hasInitSettings = true;
            var map = new Dictionary<Type, IAdaptor>
            {
                { typeof(ISettingsServiceAdaptor), new SettingsServiceAdaptor() },
            };
            foreach (var data in map)
                Baidu.Meta.MCK.MetaCore.Singleton<AdaptorMgr>.Inst.Register(data.Key, data.Value);
        }
        
        
        public void Init_AvatarCreate()
        {
            if (hasInitAvatarCreate)
                return;
            hasInitAvatarCreate = true;
            var map = new Dictionary<Type, IAdaptor>
            {
                { typeof(IAvatarCreateServiceAdaptor), new AvatarCreateServiceAdaptor() },
            };
            foreach (var data in map)
                Baidu.Meta.MCK.MetaCore.Singleton<AdaptorMgr>.Inst.Register(data.Key, data.Value);
        }
        
        
        public void Init_AvatarCustomizationLogic()
        {
            if (hasInitAvatarCustomizationLogic)
                return;
            hasInitAvatarCustomizationLogic = true;
            var map = new Dictionary<Type, IAdaptor>
            {
                { typeof(IAvatarCustomizationLogicAdaptor), new AvatarCustomizationLogicAdaptor() },
            };
            foreach (var data in map)
                Baidu.Meta.MCK.MetaCore.Singleton<AdaptorMgr>.Inst.Register(data.Key, data.Value);
        }
        
        
        public void Init_MainUI()
        {
            if (hasInitMainUI)
                return;
            hasInitMainUI = true;
            // The adaptor instance is created only on the first call, since later calls return at
            // the flag check before reaching this.
            var map = new Dictionary<Type, IAdaptor>
            {
                { typeof(IMainUIServiceAdaptor), new MainUIServiceAdaptor() },
            };
            foreach (var data in map)
                Baidu.Meta.MCK.MetaCore.Singleton<AdaptorMgr>.Inst.Register(data.Key, data.Value);
        }
        
        #endregion
    }
    
}
