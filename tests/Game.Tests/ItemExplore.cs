extern alias server;
using System.IO;
using System.Linq;
using Host;
using Xunit;

namespace Game.Tests
{
    public class ItemExplore
    {
        [Fact]
        public void Explore()
        {
            using (var run = new GameRun())
            {
                var hero = run.EnterWorld(c => { c.m_coins = 100; ItemSteps.Give(run, c, 140, 5); });
                var log = new StringWriter();
                ItemSteps.TalkToMerchant(run);
                log.WriteLine(run.Click("Show me your wares."));
                GameHost.Frames(30);
                log.WriteLine(GameHost.Show());
                foreach (var e in UnityEngine.EngineHost.Errors) log.WriteLine("ERR " + e);
                File.WriteAllText("/tmp/items-run/explore.txt", log.ToString());
            }
        }
    }
}
