using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Baidu.Meta.MCK.UI;
using UnityEngine;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// The program started once, as host/ starts it, with GAME_SERVER pointing at a local listener
    /// (Server) that plays the game's HTTP servers. Every test of the collection drives this one app.
    /// </summary>
    public class AppFixture
    {
        public GameServer Server { get; } = new GameServer();

        public AppFixture()
        {
            Environment.SetEnvironmentVariable("GAME_SERVER", Server.Url);
            PlayerPrefs.SetInt("Initalize", 1); // a returning user: the intro has been played (FirstRunTests start a new one)
            HostApp.Start(Baidu.APPFramework.Utility.LoggerUtils.RuntimePlatform.Win, 0);
            EngineLoop.RunFrames(10);
            // The start's balcony entry waits for a login (FirstRunTests try it); the app ends the balcony, so tests enter their own.
            com.ootii.Messages.MessageDispatcher.SendMessage(Baidu.Meta.MCK.Friend.LogicMsg.DestroyBalconyWindow.ToString());
            EngineLoop.RunFrames(2);
        }

        /// <summary>Turns frames until the condition holds (at most max frames); gives whether it held.</summary>
        public static bool RunUntil(Func<bool> condition, int max = 600)
        {
            for (int i = 0; i < max && !condition(); i++)
            {
                EngineLoop.RunFrame();
            }
            return condition();
        }

        /// <summary>The open window whose name starts with the given asset path, or null.</summary>
        public static GameObject Window(string path) =>
            UIManager.Instance.Opened.LastOrDefault(w => w != null && w.activeSelf && w.name.StartsWith(path, StringComparison.Ordinal));
    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }

    /// <summary>A local HTTP listener that records each request and answers with Reply(path, body).</summary>
    public class GameServer
    {
        private readonly HttpListener listener = new HttpListener();
        public string Url { get; }
        public ConcurrentQueue<(string Method, string Path, string Query, string Body)> Requests { get; } = new ConcurrentQueue<(string, string, string, string)>();
        /// <summary>The headers of each request, in the order of Requests, with its path.</summary>
        public ConcurrentQueue<(string Path, System.Collections.Specialized.NameValueCollection Headers)> Headers { get; } = new ConcurrentQueue<(string, System.Collections.Specialized.NameValueCollection)>();
        public Func<string, string, (int Status, string Body)> Reply { get; set; } = (path, body) => (200, "{\"code\":0,\"data\":{}}");

        public GameServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = $"http://127.0.0.1:{port}";
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                Headers.Enqueue((context.Request.Url.AbsolutePath, new System.Collections.Specialized.NameValueCollection(context.Request.Headers)));
                Requests.Enqueue((context.Request.HttpMethod, context.Request.Url.AbsolutePath, context.Request.Url.Query, body));
                var (status, reply) = Reply(context.Request.Url.AbsolutePath, body);
                context.Response.StatusCode = status;
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(reply ?? "");
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
        }

        public (string Method, string Path, string Query, string Body) Last(string pathEnd) =>
            Requests.LastOrDefault(r => r.Path.EndsWith(pathEnd, StringComparison.Ordinal));
    }
}
