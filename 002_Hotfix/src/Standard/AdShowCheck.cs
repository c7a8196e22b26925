namespace Hotfix.Standard
{
    /// <summary>
    /// Each check returns zero for every call.
    /// </summary>
    static class AdShowCheck
    {

        public static float CheckDistance()
        {
            float distance = 0;
            return distance;
        }

        public static float CheckEulerAngles()
        {
            float eulerAngles = 0;
            return eulerAngles;
        }

        public static int CheckPoint()
        {
            int checkPoint = 0;
            return checkPoint;
        }

    }
}
