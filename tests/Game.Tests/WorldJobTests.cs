using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The in-world jobs (issue 14), each from the start through the program as Host runs it.
    public class WorldJobTests
    {
        [Fact]
        public void EnteringTheWorldLoadsTheZoneAndShowsTheHud()
        {
            using (var run = new GameRun())
            {
                run.EnterWorld();

                Assert.Equal("Hero", CGame.ThePlayer.CharacterData.GetName());
                Assert.NotNull(GameHost.Find("ZoneRoot/ZonePoints"));
            }
        }
    }
}
