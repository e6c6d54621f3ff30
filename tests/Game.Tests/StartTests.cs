using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Assets.Engine.Enums;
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

    public void Dispose()
    {
        GameHost.Stop();
        if (CController.instance != null) CController.instance.m_backgroundThreadExit = true;
    }

    [Fact]
    public void TheStartReachesTheMainMenu()
    {
        GameHost.Start();

        bool reached = GameHost.RunUntil(() =>
        {
            CController controller = CController.instance;
            return controller != null && controller.m_state == ControllerState.Menu && controller.m_uiMainMenu != null &&
                   controller.m_uiMainMenu.getCurrentSubPage() == (UIMainMenuSubPage)controller.m_uiMainMenu;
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
