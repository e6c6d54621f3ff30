using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Assets.Engine.Enums.MainMenu;
using Host;
using Xunit;

// The start as the engine runs it: from the first scene's CController to the main menu's first page,
// with the game server unreachable (the start goes on without it).
[Collection("engine")]
public class StartTests : IDisposable
{
    public StartTests()
    {
        string dir = Path.Combine(Path.GetTempPath(), "start-tests-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(dir, "persistent"));
        Environment.SetEnvironmentVariable("UNITY_TEMP_CACHE_PATH", Path.Combine(dir, "cache"));
        Environment.SetEnvironmentVariable("GAME_SERVER_ROOT", "http://localhost:" + UnusedPort() + "/");
    }

    public void Dispose() => GameHost.Stop();

    [Fact]
    public void TheStartReachesTheMainMenu()
    {
        GameHost.Start();

        bool reached = GameHost.RunUntil(() =>
        {
            UIMainMenu menu = UnityEngine.Object.FindObjectOfType<UIMainMenu>();
            return menu != null && menu.GetCurrentPageType() == SIGNIN_PAGES.MainMenu;
        }, 60);

        Assert.True(reached, "the main menu's first page did not open; the screen:\n" + GameHost.Show());
        Assert.NotNull(GameHost.Find("btnTouch"));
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
