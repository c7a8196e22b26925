/*
 * Cancelling the taxi window reports the same codes as an arrival, with every time and location
 * value left empty.
 */
using Baidu.Meta.MCK.NavMap.Adaptor;
using Baidu.Meta.MCK.MetaCore.Adaptor;
using Hotfix.Standard;
using Hotfix;

namespace Hotfix.Custom.Adaptor
{
    public class TaxiOnWindowAdaptor : ITaxiOnWindowAdaptor
    {
        public void OnClickCencel()
        {
            DllMain.ReportFuncHelper("004001", "1", "004002", "", "004003", "", "004004", "", "004005", "");
        }
    }
}
