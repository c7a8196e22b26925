// Stand-in of the NavMap module's adaptor interfaces, which the hot-update layer implements.
using Baidu.Meta.MCK.MetaCore.Adaptor;

namespace Baidu.Meta.MCK.NavMap.Adaptor
{
    public interface ITinyMapManagerAdaptor : IAdaptor { }
    public interface ITaxiOnWindowAdaptor : IAdaptor { }
    public interface ITaxiControllerAdaptor : IAdaptor { }
    public interface ITinyMapPanelAdaptor : IAdaptor { }
    public interface ITaxiVehicleAdaptor : IAdaptor { }
    public interface IActivityPageAdaptor : IAdaptor { }
    public interface IBaiduMapNavigationPageAdaptor : IAdaptor { }
    public interface IMiniMapAdaptor : IAdaptor { }
    public interface IMapBaseAdaptor : IAdaptor { }
    public interface IMetroVehicleAdaptor : IAdaptor { }
    public interface INavigationBaseAdaptor : IAdaptor { }
}
