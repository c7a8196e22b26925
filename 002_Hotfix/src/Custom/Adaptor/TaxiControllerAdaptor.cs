/*
 * On taxi arrival, sets endTime from CommonInfo.currentTime and reports one event through
 * DllMain.ReportFuncHelper. The arguments alternate between code strings and values: "1", start
 * time, end time, start location and end location.
 */
using com.ootii.Messages;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.NavMap.Taxi;
using Baidu.Meta.MCK.NavMap;
using Baidu.Meta.MCK.NavMap.Adaptor;
using Baidu.Meta.MCK.MetaCore.Adaptor;
using Hotfix.Standard;
using Hotfix;

namespace Hotfix.Custom.Adaptor
{
    public class TaxiControllerAdaptor : ITaxiControllerAdaptor
    {
        public void OnArrived(TaxiController taxi)
        {
            taxi.endTime = CommonInfo.currentTime.ToString();
            DllMain.ReportFuncHelper("004001", "1", "004002",
                taxi.startTime, "004003", taxi.endTime, "004004",
                taxi.startLocation, "004005", taxi.endLocation);
        }
    }
}
