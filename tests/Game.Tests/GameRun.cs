extern alias server;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Host;
using UnityEngine;

namespace Game.Tests
{
    // One run of the program as a player has it: the server stand-in on loopback (unless a test
    // wants it down), the game started through Host's own setup (from the first scene unless a test
    // names another, as Host's scene argument does), each run in its own temp folders.
    public sealed class GameRun : IDisposable
    {
        public readonly server::GameServer.Program.Running Server;

        public GameRun(bool withServer = true, string scene = Scenes.First)
        {
            string dir = Path.Combine(Path.GetTempPath(), "game-run-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(dir, "persistent"));
            int webPort = UnusedPort();
            if (withServer)
                Server = server::GameServer.Program.Start(webPort, 0, null, null);
            Environment.SetEnvironmentVariable("GAME_SERVER_ROOT", "http://localhost:" + webPort + "/");
            GameHost.Start(scene);
        }

        // Runs frames until the condition holds; false after the seconds pass.
        public bool Until(Func<bool> done, double seconds = 60) => GameHost.RunUntil(done, seconds);

        public string Click(string target) => GameHost.Click(target);

        public static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

        public void Dispose()
        {
            GameHost.Stop();
            Server?.Dispose();
        }

        static int UnusedPort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
