// The app's part and no more: binds the services, loads the hot-update layer, registers its adaptors,
// creates the behaviours of the first scene by class name and turns the frame loop.
//   dotnet run --project host -- --frames 300 [--platform 4] [--channel 0]
using System;
using Baidu.APPFramework;
using Baidu.APPFramework.Utility;
using Baidu.StorageAws;
using Baidu.StorageAws.Protocol;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using Hotfix;
using Hotfix.Custom.Adaptor;
using UnityEngine;
using Object = UnityEngine.Object;

int Option(string name, int fallback) => Array.IndexOf(args, name) is var i and >= 0 && i + 1 < args.Length ? int.Parse(args[i + 1]) : fallback;

HostApp.Start(Option("--platform", LoggerUtils.RuntimePlatform.Win), Option("--channel", 0));
EngineLoop.RunFrames(Option("--frames", 300));
DllMain.DllUnLoaded();

public static class HostApp
{
    /// <summary>
    /// The scene-level behaviours of the app's first scene, which nothing in the layer creates: the intro
    /// (Initialize) on a first run, Welcome once the intro has set its mark.
    /// </summary>
    public static string[] SceneBehaviours => new[] { PlayerPrefs.GetInt("Initalize") == 1 ? "Welcome" : "Initialize", "Loading", "Balcony", "MainLogic" };

    public static void Start(int platform, int channel)
    {
        App.Platform = platform;
        ServiceManager.RegisterService<IStorageManagerAws>(new StorageManagerAwsFetcher());
        DllMain.DllLoaded();
        DllMain.SetConfig("");
        DllMain.Main(platform, channel);
        var adaptors = Hotfix.Standard.Singleton<ComAdaptorMgr>.Inst;
        adaptors.Init_NavMap();
        adaptors.Init_Loading();
        adaptors.Init_Settings();
        adaptors.Init_AvatarCreate();
        adaptors.Init_AvatarCustomizationLogic();
        adaptors.Init_MainUI();
        Object.Instantiate(Resources.Load<GameObject>("Canvas")).name = "Canvas";
        foreach (string name in SceneBehaviours)
        {
            GameObject scene = Object.Instantiate(Resources.Load<GameObject>(name));
            scene.name = name;
            scene.AddComponent<XRBehaviourUnity>().scriptClassName = "Hotfix.Standard." + name;
        }
    }
}
