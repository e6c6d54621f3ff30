/*
 * Plays the game's content through the client as a player would and checks the outcome on both
 * sides. Each test opens a GameRun and enters the world, optionally with a hook that edits the
 * server-side character before play, then drives the client with clicks, taps and key presses.
 * Waits go through run.Until with a limit in seconds, and failure messages append GameHost.Show()
 * so the scene can be read. The server alias reaches GameServer types, so tests seed quests,
 * bounties, items and mob health directly and later read the server's records. Talk opens a
 * conversation, while Shows and Says poll UILabel text: Shows by exact match and Says by prefix
 * inside the open conversation window.
 */
extern alias server;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The content jobs, each from the start through the program as Host runs it.
    public class ContentJobTests
    {
        /// <summary>
        /// Names of the NPC objects in the scene, looked up by GameHost.Find and tapped by
        /// GameHost.Tap.
        /// </summary>
        const string Farmer = "mob 104";
        const string BountyBoard = "mob 105";

        [Fact]
        public void TalkingToTheFarmerTakesUpHisQuestAndHisChoicesReachTheServer()
        {
            using (var run = new GameRun())
            {
                var hero = run.EnterWorld(c =>
                {
                    // The hook receives the server character before play; templates 500 and 501
                    // are the items checked below as the pelts and the rusty key.
                    run.Server.World.AddItems(c.m_carried, server::GameServer.Character.BAG_SIZE, 500, 2);
                    run.Server.World.AddItems(c.m_carried, server::GameServer.Character.BAG_SIZE, 501, 1);
                });

                Talk(run, Farmer, "Greetings, Hero. Wolves have been taking my sheep from the east field.");
                // The quest on offer shows what it gives, as the server previews it.
                Assert.True(run.Until(() => Shows("xpText", "120 XP") && Shows("coinText", "25") && Shows("itemText", "Shepherd's Crook"), 5), "no reward preview:\n" + GameHost.Show());
                run.Click("Any news from the village?");
                // Both halves are needed: the reply shows the client took the choice, and
                // "FARM-NEWS" in m_serverMessages shows the choice reached the server.
                Assert.True(run.Until(() => Says("They say the elder wants a word with you.") && hero.m_serverMessages.Contains("FARM-NEWS"), 5), "no news:\n" + GameHost.Show());
                run.Click("Goodbye.");
                // The window must close before the next Talk, because its line "Greetings, Hero."
                // is a prefix of the opening line still on screen, so Says would match the old
                // window and the test would click into a stale conversation.
                Assert.True(run.Until(() => !CGame.ConversationHUD.bShowWindow, 5), "the conversation did not end");

                // Says matches by prefix, so this short line matches however the greeting goes on
                // once the quest is offered.
                Talk(run, Farmer, "Greetings, Hero.");
                run.Click("I will drive them off.");
                // Quest 4 is the wolf-pelt quest of the next test; FindQuest on the hero gives
                // null until the choice has been accepted.
                Assert.True(run.Until(() => hero.FindQuest(4) != null, 5), "the quest was not taken up");

                Talk(run, Farmer, "Have you brought me two wolf pelts?");
                run.Click("Take this rusty key as well.");
                // Checked in the client's own inventory, which must lose its item of template 501.
                Assert.True(run.Until(() => CGame.Instance.m_playersInvent.GetItemOfInventoryIDType(501) == null, 5), "the key was not taken from the bag");

                Talk(run, Farmer, "Have you brought me two wolf pelts?");
                run.Click("Here they are.");
                // Three things must hold together: the farmer's closing line, stage 0 of quest 4
                // marked done, and no item of template 500 left in the hero's bag.
                Assert.True(run.Until(() => Says("Good work. Come back to me for your reward.") && hero.FindQuest(4).m_done[0] && !hero.m_carried.Exists(i => i.m_templateID == 500), 5),
                    "the pelts were not handed over:\n" + GameHost.Show());
            }
        }

        [Fact]
        public void TheQuestLogShowsTheQuestAndItsLastStageGivesTheRewards()
        {
            using (var run = new GameRun())
            {
                var hero = run.EnterWorld(c =>
                {
                    // The progress is seeded as if the pelts were already handed over: stage 0
                    // done and inactive, stage 1 active, so the log lists both stages and the
                    // farmer opens with the reward line.
                    var pelts = new server::GameServer.QuestProgress(server::GameServer.QuestBook.Find(4));
                    pelts.m_done[0] = true;
                    pelts.m_active[0] = false;
                    pelts.m_active[1] = true;
                    c.m_currentQuests.Add(pelts);
                });
                // Coins are read after entering, so the check at the end compares against the
                // hero's value at the start of play; for example 40 before must become 65.
                int coins = hero.m_coins;

                run.Click("btnOptions");
                run.Click("questsButton");
                // Both stage lines are expected at once, each in a label named lblStage, since
                // Shows accepts any label of that name.
                Assert.True(run.Until(() => Shows("lblTitle", "Wolf Pelts") && Shows("lblStage", "Bring two wolf pelts to the farmer.") && Shows("lblStage", "Collect your reward from the farmer."), 5),
                    "the quest log does not show the quest:\n" + GameHost.Show());
                Assert.True(Shows("lblBody", "The farmer at the gate wants wolf pelts to mend the fences of his fold."));
                GameHost.Frame();
                run.Click("QuestPage/btnBack");
                Assert.True(run.Until(() => GameHost.Find("QuestPage") == null, 5), "the quest log did not close:\n" + GameHost.Show());

                Talk(run, Farmer, "My flock is safe. Here is what I promised you.");
                run.Click("Thank you.");

                // The details text has two spaces between the XP and the gold, and Shows needs it
                // exactly; template 502 in the client's inventory is the item reward.
                Assert.True(run.Until(() => Shows("detailsLabel", "Completed: 120 XP  25 gold") && Shows("lootItemPrefab(Clone)", "Shepherd's Crook") && CGame.Instance.m_playersInvent.GetItemOfInventoryIDType(502) != null, 5),
                    "the rewards did not arrive:\n" + GameHost.Show());
                Assert.Contains(4, hero.m_completedQuests);
                // The gold in the label must match the server: exactly 25 more coins than were
                // read at the start.
                Assert.Equal(coins + 25, hero.m_coins);
            }
        }

        [Fact]
        public void TheBountyBoardOffersTheServersBountyAndATakenBountyIsDropped()
        {
            using (var run = new GameRun())
            {
                // No hook here, so the board's bounty list is whatever the server offers, and the
                // option label "Boar Hunt" comes from it.
                var hero = run.EnterWorld();

                Talk(run, BountyBoard, "Bounties are posted here each day. Which will you take on?");
                Assert.True(run.Until(() => Shows("btnConversationOptionLabel", "Boar Hunt"), 5), "the server's bounty is not offered:\n" + GameHost.Show());
                run.Click("Boar Hunt");
                Assert.True(run.Until(() => Says("Take on the bounty Boar Hunt"), 5), "no offer:\n" + GameHost.Show());
                run.Click("Yes!");
                // Taking the bounty both adds quest 5 and sets the bounty's status to STARTED; the
                // wait holds until both are true.
                Assert.True(run.Until(() => hero.FindQuest(5) != null && hero.FindBounty(5).m_status == server::GameServer.Bounty.STARTED, 5), "the bounty was not taken");

                // With one bounty taken, the board opens with its limit line, which leads to the
                // Abandon option.
                Talk(run, BountyBoard, "You may hold only 1 bounties at once.");
                run.Click("Abandon Bounty");
                Assert.True(run.Until(() => Says("Abandon the bounty Boar Hunt"), 5), "no drop offer:\n" + GameHost.Show());
                run.Click("Yes");

                // Dropping must set DROPPED and remove quest 5 on the server; the next wait then
                // checks that the client's quest holder loses it too.
                Assert.True(run.Until(() => hero.FindBounty(5).m_status == server::GameServer.Bounty.DROPPED && hero.FindQuest(5) == null, 5), "the bounty was not dropped");
                Assert.True(run.Until(() => !CGame.Instance.GetQuestHolder().m_currentQuests.Any(q => q.m_quest_id == 5), 5), "the quest is still in the player's log");
            }
        }

        [Fact]
        public void TheLastKillOfABountyIsCountedAndTheBoardHandsItIn()
        {
            using (var run = new GameRun())
            {
                // The boar's health is set before the hero enters, so the single attack started
                // below can end it within the wait.
                run.Server.World.FindMob(108).m_health = 1;                      // the boar
                var hero = run.EnterWorld(c =>
                {
                    // PostBounties fills the character's bounty list, so FindBounty(5) has an
                    // entry to mark as started.
                    c.m_bounties = server::GameServer.QuestBook.PostBounties();
                    c.FindBounty(5).m_status = server::GameServer.Bounty.STARTED;
                    // The hunt is seeded one kill short, so the kill below completes stage 0.
                    var hunt = new server::GameServer.QuestProgress(server::GameServer.QuestBook.Find(5));
                    hunt.m_kills[0] = 4;                                          // four of five boars
                    c.m_currentQuests.Add(hunt);
                });
                Assert.True(run.Until(() => GameHost.Find("mob 108") != null, 5), "the boar did not arrive");
                GameHost.Tap("mob 108");
                // The action button here acts on the tapped boar; the wait that follows allows 10
                // seconds for the fight.
                run.Click("m_actionButton");
                Assert.True(run.Until(() => hero.FindQuest(5).m_done[0], 10), "the kill did not finish the stage");

                // A finished bounty changes the board's opening line to the hand-in prompt.
                Talk(run, BountyBoard, "Your bounty is done. Hand it in for your reward.");
                run.Click("Boar Hunt");
                Assert.True(run.Until(() => Says("Hand in the bounty Boar Hunt?"), 5), "no hand-in:\n" + GameHost.Show());
                run.Click("Yes!");

                Assert.True(run.Until(() => Shows("detailsLabel", "Completed: 200 XP  30 gold"), 5), "the rewards did not arrive:\n" + GameHost.Show());
                // Read once after the rewards showed, not polled, so HANDED_IN must already be set
                // by the time the label appeared.
                Assert.Equal(server::GameServer.Bounty.HANDED_IN, hero.FindBounty(5).m_status);
            }
        }

        [Fact]
        public void TheTutorialAdvancesByMovingAndTargetingAndItsEndReachesTheServer()
        {
            using (var run = new GameRun())
            {
                var hero = run.EnterWorld();
                // Stage 0 (near the start) points at the compass.
                Assert.True(run.Until(() => GameHost.Find("helpobj") != null, 5), "no tutorial pointer:\n" + GameHost.Show());

                // Holds S one frame at a time for at most 90 frames, stopping once
                // GetPos().magnitude reaches 4; that is the distance from the world origin, so the
                // start is taken to lie near the origin.
                for (int i = 0; i < 90 && CGame.ThePlayer.GetPos().magnitude < 4f; i++)
                {
                    GameHost.Key("S");
                    GameHost.Frame();
                }
                // Stage 1 (away from the start, nothing targeted) points at the farmer.
                Assert.True(run.Until(() => CGame.ThePlayer.GetHelpInfo(HelpInfo.ActionType.FloatyLabelPointer, HelpInfo.TargetType.ClosestMobTemplate, 101).Count > 0, 5),
                    "no pointer at the farmer after walking away");
                // Until the farmer is targeted, the server must not list tutorial 1 as complete.
                Assert.DoesNotContain(1, hero.m_completedTutorials);

                // Targeting the farmer ends the tutorial; only a tap is needed, no conversation.
                GameHost.Tap(Farmer);
                Assert.True(run.Until(() => hero.m_completedTutorials.Contains(1), 5), "the finished tutorial did not reach the server");
            }
        }

        [Fact]
        public void InGameOptionsAreKeptTheNotificationsGoToTheServerAndMainMenuLeavesTheGame()
        {
            using (var run = new GameRun())
            {
                const int EMAIL = (int)Assets.Engine.Enums.SettingTypes.ST_EmailNotifications;
                // The hook sets the account's e-mail setting on the server before login, so the
                // client must load it from the account.
                run.EnterWorld(c => run.Server.World.FindAccount(WorldSteps.User).m_settings[EMAIL] = true);     // kept from an earlier session
                // The starting value is read first so the toggle check holds whichever way the
                // preference began: 1 must become 0, and anything else 1.
                bool autoAttack = PlayerPrefs.GetInt("AUTO_ATTACK") == 1;
                Assert.True(CController.instance.m_settings.GetEmailNotifications(), "the account's e-mail setting did not come back");
                run.Click("btnOptions");
                run.Click("btnGameOptions");
                Assert.True(run.Until(() => GameHost.Find("GameOptionsPage") != null, 5), "the options page did not open");
                GameHost.Frame();

                run.Click("cbGameplay");
                run.Click("cbAutoAttack");
                // Asserted without a wait, so the click itself must write the preference.
                Assert.Equal(autoAttack ? 0 : 1, PlayerPrefs.GetInt("AUTO_ATTACK"));

                run.Click("cbNotify");
                run.Click("cbEmailNotify");
                var account = run.Server.World.FindAccount(WorldSteps.User);
                // Unticking the e-mail box must reach the server, where the account's setting
                // turns false.
                Assert.True(run.Until(() => !account.m_settings[EMAIL], 5),
                    "the e-mail notification setting did not reach the server");

                run.Click("btnMainMenu");
                // Leaving for the main menu gets 30 seconds; character select is recognised by the
                // Play button and the character's name.
                Assert.True(run.Until(() => GameHost.Find("btnPlay") != null && Shows("lblName", WorldSteps.CharacterName), 30), "not back at character select:\n" + GameHost.Show());
            }
        }

        [Fact]
        public void AWeakDeviceKeepsLowMemoryAndAGraphicsChangeRestartsTheGame()
        {
            // Set before GameRun starts so the device model is seen from the start; the finally
            // clears it so later tests run without it.
            System.Environment.SetEnvironmentVariable("UNITY_DEVICE_MODEL", "LowMemoryPhone");
            try
            {
                using (var run = new GameRun())
                {
                    run.EnterWorld();
                    bool impostors = PlayerPrefs.GetInt("PLAYER_IMPOSTORS") == 1;
                    run.Click("btnOptions");
                    run.Click("btnGameOptions");
                    Assert.True(run.Until(() => GameHost.Find("GameOptionsPage") != null, 5), "the options page did not open");
                    GameHost.Frame();

                    // The first click makes the settings exceed LowMemoryPhone's limits and Apply
                    // is refused; the second click undoes it, so LOW_MEMORY is still 1 at the end.
                    run.Click("cbLowMemory");
                    run.Click("btnApply");
                    Assert.True(run.Until(() => Shows("lblPopupText", "The selected settings exceed the resource limits of your device."), 5), "no refusal:\n" + GameHost.Show());
                    run.Click("btnClose");
                    run.Click("cbLowMemory");

                    run.Click("cbPlayerImpostors");
                    run.Click("btnApply");
                    Assert.True(run.Until(() => Shows("lblPopupText", "The game must restart to use the new graphics settings. Restart now?"), 5), "no restart popup:\n" + GameHost.Show());
                    run.Click("btnOk");

                    // Accepting the restart popup must show up as EngineHost.QuitRequested.
                    Assert.True(run.Until(() => EngineHost.QuitRequested, 5), "the game did not quit to restart");
                    // Impostors flip as auto-attack does in the options test: 1 becomes 0, and
                    // anything else 1.
                    Assert.Equal(impostors ? 0 : 1, PlayerPrefs.GetInt("PLAYER_IMPOSTORS"));
                    Assert.Equal(1, PlayerPrefs.GetInt("LOW_MEMORY"));
                }
            }
            finally
            {
                System.Environment.SetEnvironmentVariable("UNITY_DEVICE_MODEL", null);
            }
        }

        [Fact]
        public void TheHelpPageListsTheTopicsOfItsFileAndShowsTheChosenOne()
        {
            using (var run = new GameRun())
            {
                run.EnterWorld();
                run.Click("btnOptions");
                run.Click("btnGameOptions");
                Assert.True(run.Until(() => GameHost.Find("GameOptionsPage") != null, 5), "the options page did not open");
                GameHost.Frame();
                run.Click("GameOptionsPage/btnHelp");

                Assert.True(run.Until(() => GameHost.Find("HelpPage") != null && Shows("lblTitle", "Moving"), 5), "the help page did not open:\n" + GameHost.Show());
                // The topic list is compared in order, one label per topic under pnlLeft.
                Assert.Equal(new[] { "Moving", "Talking to people", "Quests", "Bounties" },
                    GameHost.Find("HelpPage/pnlLeft").GetComponentsInChildren<UILabel>().Select(l => l.text).ToArray());
                // Opening shows the first topic, Moving, and its body is checked only by its
                // start.
                Assert.StartsWith("Drag the joypad at the bottom left of the screen to walk.", GameHost.Find("lblBody").GetComponent<UILabel>().text);

                // The topic is clicked by its path under pnlLeft.
                run.Click("HelpPage/pnlLeft/Bounties");
                Assert.True(run.Until(() => Shows("lblTitle", "Bounties") && Shows("lblBody", "Bounty boards post a few bounties each day. Take one, finish it, and hand it in at the board for your reward."), 5),
                    "the chosen topic is not shown:\n" + GameHost.Show());
                GameHost.Frame();
                run.Click("HelpPage/btnBack");
                Assert.True(run.Until(() => GameHost.Find("HelpPage") == null, 5), "the help page did not close");
            }
        }

        // Taps the NPC, presses the action button (talk) and waits for the conversation's line.
        static void Talk(GameRun run, string npc, string line)
        {
            // Fails early with the NPC's name if its object is not in the zone yet.
            Assert.True(run.Until(() => GameHost.Find(npc) != null, 5), npc + " is not in the zone");
            GameHost.Frames(30);
            GameHost.Tap(npc);
            // The tap must select the NPC so that the action button is in Talk mode before it is
            // clicked.
            Assert.True(run.Until(() => CGame.GameHUD.m_actionButton.currentMode == Assets.Main.HUD.HUDActionButton.Mode.Talk, 5), "no talk action for " + npc);
            run.Click("m_actionButton");
            // Up to 10 seconds for the opening line, which Says matches as a prefix.
            Assert.True(run.Until(() => Says(line), 10), "the conversation did not open with \"" + line + "\":\n" + GameHost.Show());
        }

        // An object of the name shows the text in its label.
        static bool Shows(string name, string text)
        {
            // Searches every UILabel in the scene, so any object of that name counts, and compares
            // the whole text exactly.
            return UnityEngine.Object.FindObjectsOfType<UILabel>().Any(l => l.gameObject.name == name && l.text == text);
        }

        /// <summary>
        /// True only while the conversation window is shown and m_ConversationText exists with text
        /// starting with line; the prefix match lets tests name only the first sentence.
        /// </summary>
        static bool Says(string line)
        {
            GameObject text = GameHost.Find("m_ConversationText");
            return CGame.ConversationHUD.bShowWindow && text != null && text.GetComponent<UILabel>().text.StartsWith(line);
        }
    }
}
