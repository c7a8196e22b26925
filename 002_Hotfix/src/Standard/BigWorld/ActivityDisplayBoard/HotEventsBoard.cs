/*
 * Activity board variant that requests the "hot_events" category and reports itself to the detail
 * panel as HotEvents.
 */
namespace Hotfix.Standard.BigWorld.ActivityDisplayBoard
{
    class HotEventsBoard : ActivityBoardBase
    {
        protected override ActivityBoardType Type
        {
            get
            {
                return ActivityBoardType.HotEvents;
            }
        }

        protected override void GetData()
        {
            GetData("hot_events");
        }
    }
}
