// Stand-in of the app's VR keyboard input field: an input field that holds its text.
namespace Baidu.BaiduInput.VR
{
    public class VrInputFieldCustom : UnityEngine.UI.InputField
    {
    }
}
