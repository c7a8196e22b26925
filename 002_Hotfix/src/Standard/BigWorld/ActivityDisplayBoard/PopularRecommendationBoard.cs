/*
 * Activity board variant that requests the "popular_recommendations" category and reports itself
 * to the detail panel as PopularRecommendation.
 */
namespace Hotfix.Standard.BigWorld.ActivityDisplayBoard
{
    class PopularRecommendationBoard : ActivityBoardBase
    {
        protected override ActivityBoardType Type
        {
            get
            {
                return ActivityBoardType.PopularRecommendation;
            }
        }

        protected override void GetData()
        {
            GetData("popular_recommendations");
        }
    }
}
