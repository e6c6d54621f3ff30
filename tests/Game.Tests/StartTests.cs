using Assets.Engine.Enums.MainMenu;
using Host;
using Xunit;

namespace Game.Tests
{
    // The start as the engine runs it: from the first scene's CController to the main menu's first page.
    public class StartTests
    {
        [Theory]
        [InlineData(true)]
        [InlineData(false)]     // with the game server down, the start goes on without it
        public void TheStartReachesTheMainMenu(bool withServer)
        {
            using (var run = new GameRun(withServer))
            {
                bool reached = run.Until(() =>
                {
                    UIMainMenu menu = GameRun.Find<UIMainMenu>();
                    return menu != null && menu.GetCurrentPageType() == SIGNIN_PAGES.MainMenu;
                });

                Assert.True(reached, "the main menu's first page did not open; the screen:\n" + GameHost.Show());
                Assert.NotNull(GameHost.Find("btnTouch"));
            }
        }

        [Fact]
        public void AndroidFirstStartDownloadsTheExpansionFile()
        {
            System.Environment.SetEnvironmentVariable("UNITY_PLATFORM", "Android");
            try
            {
                using (var run = new GameRun())
                    Assert.True(run.Until(() => GameHost.Show().Contains("Download finished"), 30), GameHost.Show());
            }
            finally
            {
                System.Environment.SetEnvironmentVariable("UNITY_PLATFORM", null);
            }
        }
    }
}
