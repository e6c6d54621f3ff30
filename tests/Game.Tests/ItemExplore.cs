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
                var hero = run.EnterWorld(c => { c.m_coins = 100; ItemSteps.Give(run, c, 101, 1); c.m_bank.Add(run.Server.World.NewItem(102, 1)); });
                var log = new StringWriter();
                ItemSteps.TalkToMerchant(run);
                log.WriteLine(run.Click("Open my bank."));
                GameHost.Frames(30);
                log.WriteLine(GameHost.Show());
                foreach (var p in UnityEngine.Object.FindObjectsOfType<UIPanel>()) log.WriteLine("PANEL " + p.name + " " + p.finalClipRegion + " at " + p.transform.localPosition);
                foreach (var e in UnityEngine.EngineHost.Errors) log.WriteLine("ERR " + e);
                File.WriteAllText("/tmp/items-run/explore.txt", log.ToString());
            }
        }
    }
}
