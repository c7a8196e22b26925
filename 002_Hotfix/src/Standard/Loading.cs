/*
 * On start, opens the loading service in SceneSwitch mode with 0, 100 and DllMain.curSpaceId.
 */
using UnityEngine;
using Baidu.VR;
using Baidu.Meta.MCK.Loading;

namespace Hotfix.Standard
{
    class Loading : StandardXRBehaviour
    {
        public override void Start()
        {
            base.Start();
            ILoadingService.Service.Open(LoadingMode.SceneSwitch, 0, 100, new OpenExtra_SceneSwitch(DllMain.curSpaceId));
        }
    }
}
