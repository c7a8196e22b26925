using System;
using System.Threading.Tasks;

namespace Hotfix
{
    public abstract class Timer
    {
        public static async void DelayInvoke(float delay, Action action)
        {
            // Seconds are turned into whole milliseconds, so 0.0015 becomes 1 ms.
            await Task.Delay((int)(delay * 1000f));
            // The action runs after the await resumes; a null action does nothing.
            action?.Invoke();
        }
    }
}
