// Stand-in of the app's native device layer (Baidu.APPFramework.Native): device facts, permissions and the gallery; the device does nothing by itself.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Baidu.APPFramework.Native
{
    public enum PermissionType
    {
        Audio, kAudio, RECORD_AUDIO, MICROPHONE, CAMERA,
    }

    public enum PermissionMessageType
    {
        NewPermissionResult,
    }

    /// <summary>Data of a NewPermissionResult message (sent by whoever plays the device).</summary>
    public class PermissionResultData
    {
        public PermissionType permissionType;
        public bool success;
    }

    /// <summary>The device: values are settable, requests are recorded and answered by nobody.</summary>
    public class DeviceInterface
    {
        public static DeviceInterface Instance => Baidu.VR.Singleton2<DeviceInterface>.Instance;

        public string AppVersion { get; set; } = "1.0.0";
        public string Manufacturer { get; set; } = "Stand-in";
        public string Model { get; set; } = "Stand-in";
        public string Version { get; set; } = Environment.OSVersion.VersionString;
        public long FreeDiskSpace { get; set; } = 64L * 1024 * 1024 * 1024;
        public HashSet<PermissionType> Granted { get; } = new HashSet<PermissionType>();
        public List<PermissionType> Requested { get; } = new List<PermissionType>();
        public string Clipboard { get; private set; }
        public bool ExitRequested { get; private set; }

        public string GetAppVersion() => AppVersion;
        public string GetManufacturer() => Manufacturer;
        public string GetModel() => Model;
        public string GetSystemModel() => Model;
        public string GetVersion() => Version;
        public long GetFreeDiskSpace() => FreeDiskSpace;
        public void CopyTextToClipboard(string text) => Clipboard = text;
        public void ExitApp() => ExitRequested = true;
        public bool HasUserAuthorizedPermission(PermissionType type) => Granted.Contains(type);
        public void RequestPemission(PermissionType type) => Requested.Add(type);
        public void RequestPemission(PermissionType[] types) => Requested.AddRange(types);
        public void SaveImageToGallery(Texture2D texture, string fileName, string album) { }
    }

    /// <summary>The app's VR permission prompt.</summary>
    public class RequestPermissionPanelVR : MonoBehaviour
    {
        public PermissionType permissionType;
        public Action onRequest;

        public void SetPermissionType(PermissionType type, Action onRequest)
        {
            permissionType = type;
            this.onRequest = onRequest;
        }
    }
}
