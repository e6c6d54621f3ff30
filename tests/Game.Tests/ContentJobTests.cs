extern alias server;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The content jobs (issue 17), each from the start through the program as Host runs it.
    public class ContentJobTests
    {
        const string Farmer = "mob 104";
        const string BountyBoard = "mob 105";

        [Fact]
        public void TalkingToTheFarmerTakesUpHisQuestAndHisChoicesReachTheServer()
        {
            using (var run = new GameRun())
            {
                var hero = run.EnterWorld(c =>
                {
                    run.Server.World.AddItems(c.m_carried, server::GameServer.Character.BAG_SIZE, 500, 2);
                    run.Server.World.AddItems(c.m_carried, server::GameServer.Character.BAG_SIZE, 501, 1);
                });

                Talk(run, Farmer, "Greetings, Hero. Wolves have been taking my sheep from the east field.");
                run.Click("Any news from the village?");
                Assert.True(run.Until(() => Says("They say the elder wants a word with you.") && hero.m_serverMessages.Contains("FARM-NEWS"), 5), "no news:\n" + GameHost.Show());
                run.Click("Goodbye.");
                Assert.True(run.Until(() => !CGame.ConversationHUD.bShowWindow, 5), "the conversation did not end");

                Talk(run, Farmer, "Greetings, Hero.");
                run.Click("I will drive them off.");
                Assert.True(run.Until(() => hero.FindQuest(4) != null, 5), "the quest was not taken up");

                Talk(run, Farmer, "Have you brought me two wolf pelts?");
                run.Click("Take this rusty key as well.");
                Assert.True(run.Until(() => CGame.Instance.m_playersInvent.GetItemOfInventoryIDType(501) == null, 5), "the key was not taken from the bag");

                Talk(run, Farmer, "Have you brought me two wolf pelts?");
                run.Click("Here they are.");
                Assert.True(run.Until(() => Says("Good work. Come back to me for your reward.") && hero.FindQuest(4).m_done[0] && !hero.m_carried.Exists(i => i.m_templateID == 500), 5),
                    "the pelts were not handed over:\n" + GameHost.Show());
            }
        }

        // Taps the NPC, presses the action button (talk) and waits for the conversation's line.
        static void Talk(GameRun run, string npc, string line)
        {
            Assert.True(run.Until(() => GameHost.Find(npc) != null, 5), npc + " is not in the zone");
            GameHost.Frames(30);
            GameHost.Tap(npc);
            Assert.True(run.Until(() => CGame.GameHUD.m_actionButton.currentMode == Assets.Main.HUD.HUDActionButton.Mode.Talk, 5), "no talk action for " + npc);
            run.Click("m_actionButton");
            Assert.True(run.Until(() => Says(line), 10), "the conversation did not open with \"" + line + "\":\n" + GameHost.Show());
        }

        static bool Says(string line)
        {
            GameObject text = GameHost.Find("m_ConversationText");
            return CGame.ConversationHUD.bShowWindow && text != null && text.GetComponent<UILabel>().text.StartsWith(line);
        }
    }
}
