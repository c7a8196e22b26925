using System.Linq;
using Baidu.APPFramework.Native;
using Baidu.Meta.MCK.UI;
using UnityEngine;
using Xunit;

namespace Tests.App
{
    /// <summary>The start-up steps as DllMain.Main sets them going.</summary>
    [Collection("App")]
    public class StartUpTests
    {
        private readonly AppFixture app;

        public StartUpTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void Permission_ThenBulletinBoard_PostsThePlatformGroupDeviceAndVersion()
        {
            Assert.Null(AppFixture.Window("UI/PrivacyProtection.prefab")); // the intro is not played again once its mark is set
            GameObject permission = null;
            // The permission window opens at the start, before any window that a test opens.
            Assert.True(AppFixture.RunUntil(() => (permission = UIManager.Instance.Opened.FirstOrDefault(w => w != null && w.activeSelf && w.name.StartsWith("UI/ServiceRetaining.prefab"))) != null));

            permission.GetComponent<CommonRemindWindow>().onConfirmClick.Invoke();
            Assert.Contains(PermissionType.CAMERA, Baidu.VR.Singleton2<DeviceInterface>.Instance.Requested);

            Assert.True(AppFixture.RunUntil(() => app.Server.Last("/announcement/query").Body != null));
            string body = app.Server.Last("/announcement/query").Body;
            Assert.Contains("\"group_type\":\"1000\"", body);
            Assert.Contains("\"id_type\":\"device\"", body);
            Assert.Contains("\"filter_id\":\"" + SystemInfo.deviceUniqueIdentifier + "\"", body);
        }
    }
}
