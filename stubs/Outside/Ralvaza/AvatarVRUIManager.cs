// Stand-in of the app's VR avatar UI state holder.
namespace Ralvaza
{
    public enum VRAvatarUIState
    {
        DEFAULT_STATE
    }

    public class AvatarVRUIManager
    {
        public VRAvatarUIState CurVRAvatarUIState { get; set; }
    }
}
