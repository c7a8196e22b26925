// Stand-in of the glTFast component that loads a glTF from its url: the url is stored, nothing is loaded.
using UnityEngine;

namespace GLTFast
{
    public class GltfAsset : MonoBehaviour
    {
        public string url;
    }
}
