// Stand-in of the input SDK component that gives a UI root its event system hookup (does nothing by itself).
using UnityEngine;

namespace InputSDK
{
    public class AddEventSystemGUI : MonoBehaviour
    {
    }
}
