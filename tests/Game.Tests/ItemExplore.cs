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
                var hero = run.EnterWorld(c => { var m = run.Server.World.NewMail(run.Server.World.Companion, "Your share", "As promised."); m.m_gold = 40; m.m_items.Add(run.Server.World.NewItem(102, 1)); c.m_mailbox.Add(m); });
                var log = new StringWriter();
                ItemSteps.TalkToMerchant(run);
                log.WriteLine(run.Click("Any post for me?"));
                GameHost.Frames(30);
                ItemSteps.ClickUnderLabel(run, "Your share", "chkItemBack");
                GameHost.Frames(20);
                log.WriteLine(GameHost.Show());
                foreach (var e in UnityEngine.EngineHost.Errors) log.WriteLine("ERR " + e);
                File.WriteAllText("/tmp/items-run/explore.txt", log.ToString());
            }
        }
    }
}
