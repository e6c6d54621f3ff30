/*
 * Drives each in-world feature end to end: every test starts a GameRun, enters the world with an
 * optional lambda that edits the server-side character first, then works the client through
 * clicks, keys, taps, typing and finger moves. Results are checked on both sides: on the server's
 * records (the hero that EnterWorld returns, and run.Server.World with its chat log) and on the
 * client (CGame, objects found by path through GameHost, and on-screen text through
 * WorldSteps.ChatShows). Replies arrive in later frames, so most checks poll with run.Until and a
 * bound instead of asserting at once. UNITY_PLATFORM is set where a test needs it and cleared in a
 * finally block, and PlayerPrefs options are set before entering the world. The extern alias names
 * the server assembly, so its types are reached as server::, for example GameServer.Item.
 */
extern alias server;
using System;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The in-world jobs, each from the start through the program as Host runs it.
    public class WorldJobTests
    {
        [Fact]
        public void EnteringTheWorldLoadsTheZoneWithItsMobsAndShowsTheHud()
        {
            // Disposing the run at the end of the using block ends the session, so the next test
            // starts from a fresh world.
            using (var run = new GameRun())
            {
                run.EnterWorld();

                // The name is read from the client's copy of the character, so the match shows
                // that the server's character reached the client.
                Assert.Equal("Hero", CGame.ThePlayer.CharacterData.GetName());
                Assert.NotNull(GameHost.Find("ZoneRoot/ZonePoints"));
                // The mobs arrive after the world is entered rather than with it, so their
                // presence is polled: 100 is the wolf and 102 the druid in the other tests.
                Assert.True(run.Until(() => CGame.Instance.GetBasicNPC(100) != null && CGame.Instance.GetBasicNPC(102) != null, 5), "the zone's mobs did not arrive");

                // Opening a page fades the screen through black and back.
                run.Click("btnOptions");
                GameHost.Frames(2);
                run.Click("inventoryButton");
                Assert.True(run.Until(() => CGame.Instance.m_UI_Inventory != null, 5), "the inventory did not open");
                // The overlay has to be found and still mostly opaque, with alpha above 0.5, at
                // the moment the inventory exists; that catches the fade halfway through.
                GameObject overlay = GameHost.Find("pnlBlackOverlay");
                Assert.True(overlay != null && overlay.GetComponent<UIPanel>().alpha > 0.5f, "the screen was not black as the page opened");
                // The same overlay object found above is polled until it is inactive in the
                // hierarchy, which marks the end of the fade back.
                Assert.True(run.Until(() => !overlay.activeInHierarchy, 5), "the screen did not come back from black");
            }
        }

        [Fact]
        public void MovingWithTheKeysReachesTheServerAndItsCorrectionIsApplied()
        {
            using (var run = new GameRun())
            {
                // The server-side x is put at 150 before entry. The server answers the first move
                // by correcting it to 100, the value both later checks expect.
                var hero = run.EnterWorld(c => c.m_x = 150f);     // outside the start zone's map

                // The loop stops as soon as the server's copy reads 100, or after 60 frames. Each
                // pass presses W once and runs one frame, so every press is handled before the
                // next check.
                for (int i = 0; i < 60 && hero.m_x != 100f; i++)
                {
                    GameHost.Key("W");
                    GameHost.Frame();
                }

                // The server's value changing is not enough: this waits until the client's player
                // has been moved to x = 100 as well.
                Assert.True(run.Until(() => CGame.ThePlayer.GetPos().x == 100f, 5), "the correction did not reach the player: x=" + CGame.ThePlayer.GetPos().x);
                // This shows that the server kept its corrected value after the client applied it.
                Assert.Equal(100f, hero.m_x);
            }
        }

        [Fact]
        public void SayingSomethingIsHeardInTheZone()
        {
            using (var run = new GameRun())
            {
                run.EnterWorld();
                // Chat opens first and then the say line; no send button is clicked, so the typed
                // line travels to the server through the Type call alone.
                run.Click("btnChat");
                run.Click("btnSay");
                GameHost.Type("chatInput", "hello there");

                // The line has to appear on the client's screen, which means it made the round
                // trip through the server and back.
                Assert.True(run.Until(() => WorldSteps.ChatShows("hello there"), 5), "the line did not come back:\n" + GameHost.Show());
                // Each entry in the server's chat log is a number, a name and the text, separated
                // by pipes. The whole entry is matched.
                Assert.Contains("1|Hero|hello there", run.Server.World.m_chatLog);
            }
        }

        [Fact]
        public void AWhisperComesBackAndReplyAnswersTheWhisperer()
        {
            using (var run = new GameRun())
            {
                run.EnterWorld();
                run.Click("btnChat");
                run.Click("btnSay");
                // The whisper is addressed to the player's own name, so this one client both sends
                // it and receives it.
                GameHost.Type("chatInput", "w Hero, psst");
                // Both sides are required: the server logs the whisper under the target name Hero,
                // and the client shows its text.
                Assert.True(run.Until(() => run.Server.World.m_chatLog.Contains("6|Hero|psst") && WorldSteps.ChatShows("psst"), 5), "the whisper was not delivered");

                run.Click("btnChat");
                // The reply button fills the input with the whisper command and the last
                // whisperer's name, as the next assertion reads back.
                run.Click("replyButton");
                Assert.Equal("w Hero, ", GameHost.Find("chatInput").GetComponent<UIInput>().value);
                // The full line is typed, prefix included, so the value that is sent does not
                // depend on what the reply button left in the input.
                GameHost.Type("chatInput", "w Hero, back at you");
                // A whisper received from Hero is shown as "Hero whispers to you:" followed by the
                // text.
                Assert.True(run.Until(() => run.Server.World.m_chatLog.Contains("6|Hero|back at you") && WorldSteps.ChatShows("Hero whispers to you: back at you"), 5), "the reply was not delivered");

                run.Click("btnChat");
                run.Click("btnSay");
                // A whisper to a name other than the player's own. The server log records Cadoc,
                // the target, in the name field.
                GameHost.Type("chatInput", "w Cadoc, hello");
                Assert.True(run.Until(() => run.Server.World.m_chatLog.Contains("7|Cadoc|hello") && WorldSteps.ChatShows("hello"), 5), "the whisper to Cadoc was not delivered");
            }
        }

        [Fact]
        public void AnEmoteFromTheMenuIsPlayedForTheZone()
        {
            using (var run = new GameRun())
            {
                var hero = run.EnterWorld();
                run.Click("btnEmotes");
                run.Click("btnWave");

                // A value of zero or more in m_lastEmote is the server's record that an emote came
                // in; which emote it was is not checked.
                Assert.True(run.Until(() => hero.m_lastEmote >= 0, 5), "the emote did not reach the server");
            }
        }
    

        // --- hot bar, skills, stats, abilities, map, death, leaving ---

        [Fact]
        public void AndroidBackTwiceAsksToLeaveAndOkGoesBackToCharacterSelect()
        {
            using (var run = new GameRun())
            {
                run.EnterWorld();
                // The platform is switched only after the world is entered. The start therefore
                // runs as usual, and only the two Escape presses are read as Android back presses.
                Environment.SetEnvironmentVariable("UNITY_PLATFORM", "Android");
                try
                {
                    GameHost.Key("Escape");                                      // the game's options
                    // The first back press is expected to open the game's options screen, not the
                    // leave popup.
                    Assert.True(run.Until(() => CGame.Instance.m_activeScreen == CGame.GameScreen.Options, 5), "back did not open the options");
                    GameHost.Key("Escape");                                      // the leave popup
                    Assert.True(run.Until(() => WorldSteps.ChatShows("Leave the game?"), 5), "no leave popup:\n" + GameHost.Show());
                }
                finally
                {
                    // The variable belongs to the whole process, so it is cleared even when an
                    // assertion above fails; otherwise later tests would run as Android.
                    Environment.SetEnvironmentVariable("UNITY_PLATFORM", null);
                }
                // The leave popup is already open, so its Ok button is clicked after the platform
                // has been set back.
                run.Click("ControllerObject/ControllerOverlaysAnchor/pnlBasePopup/btnOk");

                // Leaving reloads character select, so this wait has a larger bound of 20 than the
                // checks inside the world. The label has to show Hero again.
                Assert.True(run.Until(() => GameHost.Find("UICharacterSelect/btnPlay") != null && GameHost.Find("UICharacterSelect/lblName").GetComponent<UILabel>().text == "Hero", 20),
                    "character select did not come back:\n" + GameHost.Show());
                // Once back at character select, the HUD must no longer exist.
                Assert.Null(GameHost.Find("Hud"));
            }
        }
    
        // Opens one of the character's pages from the HUD's options menu.
        static void OpenPage(GameRun run, string button, string page)
        {
            run.Click("btnOptions");
            run.Click(button);
            // The page is looked up by its object name, and the screen dump in the message shows
            // what opened instead.
            Assert.True(run.Until(() => GameHost.Find(page) != null, 5), page + " did not open:\n" + GameHost.Show());
            // Five more frames run after the page appears, before the caller reads its labels or
            // clicks inside it.
            GameHost.Frames(5);
        }

        [Fact]
        public void SpendingAttributePointsOnTheStatsPageIsCommittedToTheServer()
        {
            using (var run = new GameRun())
            {
                // The character enters with 3 unspent attribute points; the stats label shows them
                // once the page opens.
                var hero = run.EnterWorld(c => c.m_attributePoints = 3);
                OpenPage(run, "btnStats", "StatsPage");
                Assert.Equal("3", GameHost.Find("StatsPage/lblAttributePoints").GetComponent<UILabel>().text);

                run.Click("StatsPage/btnStrPlus");
                run.Click("StatsPage/btnStrPlus");
                run.Click("StatsPage/btnVitPlus");
                // Two strength clicks and one vitality click spend all three points, 3 − 2 − 1 =
                // 0. The label counts down on the client before anything is committed.
                Assert.Equal("0", GameHost.Find("StatsPage/lblAttributePoints").GetComponent<UILabel>().text);
                run.Click("StatsPage/btnCommit");

                // Strength 12 after two points means it was 10 before; vitality 11 after one point
                // is read right after. The label changes only once the server's answer comes back.
                Assert.True(run.Until(() => GameHost.Find("StatsPage/lblStrVal").GetComponent<UILabel>().text == "12", 5), "strength did not come back:\n" + GameHost.Show());
                Assert.Equal("11", GameHost.Find("StatsPage/lblVitVal").GetComponent<UILabel>().text);
                // The server-side character must hold the same values: strength 12 and no points
                // left.
                Assert.Equal(12, hero.m_strength);
                Assert.Equal(0, hero.m_attributePoints);
            }
        }
    
        [Fact]
        public void ADeadPlayerRisesAtTheWaystoneFromTheRespawnPopup()
        {
            using (var run = new GameRun())
            {
                // The character starts dead with no health, so the respawn popup is shown on
                // entry.
                var hero = run.EnterWorld(c => { c.m_health = 0; c.m_dead = true; });
                Assert.True(run.Until(() => GameHost.Find("Hud/pnlHud/m_resPopupTemplate(Clone)/btnResurrectAtLeystone") != null, 5), "no respawn popup:\n" + GameHost.Show());
                // Two frames run after the popup appears and before its button is clicked.
                GameHost.Frames(2);

                run.Click("Hud/pnlHud/m_resPopupTemplate(Clone)/btnResurrectAtLeystone");

                Assert.True(run.Until(() => GameHost.Find("Hud/pnlHud/m_resPopupTemplate(Clone)/btnResurrectAtLeystone") == null, 5), "the popup stayed");
                Assert.False(hero.m_dead);
                // Rising at the waystone puts the server-side character at x = 5.
                Assert.Equal(5f, hero.m_x);                                     // the zone's Start Stone
                // Health after rising at the waystone is half the maximum, so a MaxHealth of 100
                // would give 50.
                Assert.Equal(hero.MaxHealth / 2, hero.m_health);
                // The client's player must also have left the dead state, not just the server's
                // record.
                Assert.NotEqual(Assets.Engine.Enums.CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD, CGame.ThePlayer.GetBehaviourState());
            }
        }

        [Fact]
        public void ADeadPlayerWithATotemRisesWhereTheyFellAndTheTotemIsSpent()
        {
            using (var run = new GameRun())
            {
                var hero = run.EnterWorld(c =>
                {
                    c.m_health = 0;
                    c.m_dead = true;
                    // The carried item with template 8 is the totem that the idol button spends;
                    // its server id is 900.
                    c.m_carried.Add(new server::GameServer.Item { m_serverID = 900, m_templateID = 8 });
                });
                Assert.True(run.Until(() => GameHost.Find("Hud/pnlHud/m_resPopupTemplate(Clone)/btnResurrectWithIdol") != null, 5), "no respawn popup:\n" + GameHost.Show());
                GameHost.Frames(2);

                run.Click("Hud/pnlHud/m_resPopupTemplate(Clone)/btnResurrectWithIdol");

                Assert.True(run.Until(() => GameHost.Find("Hud/pnlHud/m_resPopupTemplate(Clone)/btnResurrectWithIdol") == null, 5), "the popup stayed");
                // Rising with the totem gives full health, where the waystone gave half.
                Assert.Equal(hero.MaxHealth, hero.m_health);
                Assert.Empty(hero.m_carried);
                // The character stays at x = 0, where it fell, instead of moving to the Start
                // Stone at x = 5.
                Assert.Equal(0f, hero.m_x);
                // The server's bag is already empty; this waits until the client's inventory drops
                // the totem too.
                Assert.True(run.Until(() => CGame.Instance.m_playersInvent.GetItemOfInventoryIDType(8) == null, 5), "the bag still shows the totem");
            }
        }
    
        [Fact]
        public void AWaystoneFoundNearbyIsOnTheMapAndTeleportsThePlayerThere()
        {
            using (var run = new GameRun())
            {
                // The character enters at (3, 3), near the Start Stone at (5, 5), so it is
                // discovered without any movement.
                var hero = run.EnterWorld(c => { c.m_x = 3f; c.m_z = 3f; });     // near the Start Stone (5, 5)
                // Discovery shows a message on the client and adds waystone 1 to the server-side
                // teleport points.
                Assert.True(run.Until(() => WorldSteps.ChatShows("Start Stone discovered") && hero.m_teleportPoints.Contains(1), 5), "the waystone was not found:\n" + GameHost.Show());
                OpenPage(run, "mapButton", "MapScreen");
                Assert.True(WorldSteps.ChatShows("Start Stone"), "the waystone is not on the map:\n" + GameHost.Show());

                // The waystone's map button is a clone of a template, found under the scrolling
                // area.
                run.Click("MapScreen/ScrollingArea/btnWaypointT(Clone)");
                Assert.True(run.Until(() => GameHost.Find("ControllerObject/ControllerOverlaysAnchor/pnlBasePopup/btnOk") != null, 5), "no teleport popup:\n" + GameHost.Show());
                run.Click("ControllerObject/ControllerOverlaysAnchor/pnlBasePopup/btnOk");

                // The server moves the character first; the client's player follows. That second
                // wait, on the next line, has the longer bound of 10.
                Assert.True(run.Until(() => hero.m_x == 5f && hero.m_z == 5f, 5), "the server did not move the player: x=" + hero.m_x);
                Assert.True(run.Until(() => CGame.ThePlayer.GetPos().x == 5f, 10), "the player did not arrive: " + CGame.ThePlayer.GetPos());
            }
        }

        [Fact]
        public void APlayerOverTheFastTravelLimitSpendsATeleportTokenAtTheWaystone()
        {
            using (var run = new GameRun())
            {
                // The extra argument to EnterWorld is passed unchanged. With it, the map offers a
                // teleport token where it would otherwise teleport for free.
                var hero = run.EnterWorld(c => { c.m_x = 3f; c.m_z = 3f; }, ":tester@localhost:0:0:0:100*20,5");     // 21 entries, the limit 20
                Assert.True(run.Until(() => hero.m_teleportPoints.Contains(1), 5), "the waystone was not found:\n" + GameHost.Show());
                OpenPage(run, "mapButton", "MapScreen");

                run.Click("MapScreen/ScrollingArea/btnWaypointT(Clone)");
                Assert.True(run.Until(() => WorldSteps.ChatShows("to fast-travel to Start Stone?"), 5), "no teleport token offer:\n" + GameHost.Show());
                run.Click("ControllerObject/ControllerOverlaysAnchor/pnlBasePopup/btnOk");

                Assert.True(run.Until(() => hero.m_x == 5f && hero.m_z == 5f, 5), "the server did not move the player: x=" + hero.m_x);
                // The token has template 5; after the trip the server-side character carries none
                // of it.
                Assert.Equal(0, hero.CountCarried(5));
                Assert.True(run.Until(() => CGame.Instance.m_playersInvent.GetItemOfInventoryIDType(5) == null, 5), "the bag still shows the token");
            }
        }
    
        [Fact]
        public void BuyingASkillLevelOnTheSkillsPageSpendsTheSkillPoint()
        {
            using (var run = new GameRun())
            {
                // Strike starts at stored level 0, which the client shows as 1. The single skill
                // point pays for one more level.
                var hero = run.EnterWorld(c => { c.m_skillPoints = 1; c.m_skills[0].m_level = 0; });     // Strike at its first level (the client counts from 0)
                OpenPage(run, "skillsButton", "SkillsPage");
                Assert.Equal("Skill Points : 1", GameHost.Find("SkillsPage/lblSkillPoints").GetComponent<UILabel>().text);

                // A tap on the skill in the list opens its popup; upgrade, type the level, confirm.
                GameHost.Press("SkillsPage/pnlScrolling/skill_Strike/icon_strike/ImageObject", true);
                // A press followed by a release is the tap that opens the skill's popup.
                GameHost.Press("SkillsPage/pnlScrolling/skill_Strike/icon_strike/ImageObject", false);
                Assert.True(run.Until(() => GameHost.Find("SkillsPage/pnlMain/pnlSkillPopup") != null, 5), "no skill popup:\n" + GameHost.Show());
                run.Click("SkillsPage/pnlMain/pnlSkillPopup/objOptions/btnUpgrade");
                // The level typed is 2: the level to reach, as the client shows it.
                GameHost.Type("SkillsPage/pnlMain/pnlSkillPopup/objUpgrade/btnUpgradeSkill", "2");
                run.Click("SkillsPage/pnlMain/pnlSkillPopup/objUpgrade/btnConfirm");

                // The server stores the bought level as 1 (0 + 1), which the popup shows as "2",
                // the value typed above.
                Assert.True(run.Until(() => hero.m_skills.Find(k => k.m_skillID == 1).m_level == 1, 5), "the level was not bought");
                Assert.Equal(0, hero.m_skillPoints);
                Assert.True(run.Until(() => GameHost.Find("SkillsPage/pnlMain/pnlSkillPopup/lblCurrentSkillLevel").GetComponent<UILabel>().text == "2", 5), "the popup did not show the new level:\n" + GameHost.Show());
                // The page's own label has to refresh as well, not just the popup's.
                Assert.True(run.Until(() => GameHost.Find("SkillsPage/lblSkillPoints").GetComponent<UILabel>().text == "Skill Points : 0", 5), "the page kept the old points:\n" + GameHost.Show());
            }
        }

        // --- targets in the 3D world, attack, inspect, pick up, zone points, joystick, god camera ---

        [Fact]
        public void TappingAMobInTheWorldMakesItTheTarget()
        {
            using (var run = new GameRun())
            {
                run.EnterWorld();
                Assert.True(run.Until(() => GameHost.Find("mob 100") != null, 5), "the wolf did not arrive");
                // The mob is tapped in the 3D world by its object name.
                GameHost.Tap("mob 100");

                // Targeting shows up in two places: the target display names the wolf, and the
                // action button switches to its attack image.
                Assert.True(run.Until(() => WorldSteps.ChatShows("Wolf (1)") && GameHost.Find("Hud/m_actionButton/attackImage") != null, 5),
                    "the target display and the attack action do not show the wolf:\n" + GameHost.Show());
            }
        }

        [Fact]
        public void TheActionButtonAttacksTheTargetedMob()
        {
            using (var run = new GameRun())
            {
                var hero = run.EnterWorld();
                Assert.True(run.Until(() => GameHost.Find("mob 101") != null, 5), "the bear did not arrive");
                GameHost.Tap("mob 101");
                run.Click("m_actionButton");

                // The attack is counted as landed once the bear's health on the server drops below
                // 80.
                Assert.True(run.Until(() => run.Server.World.FindMob(101).m_health < 80, 10), "the bear was not hit");
                // The player's blow shows a damage label of half the strength, so a strength of 10
                // would show "5".
                run.See("damage_label \"" + hero.m_strength / 2 + "\"", 10);       // the blow's number
                run.See("damage_label \"15\"", 10);                                   // the bear's bite: level 3 × 5
                // No logged error may have a stack trace that passes through setAttackAnimation.
                Assert.DoesNotContain(EngineHost.Errors, e => e.StackTrace != null && e.StackTrace.Contains("setAttackAnimation"));     // the models have a rig
            }
        }

        [Fact]
        public void TheActionButtonPressedAgainStopsTheAttack()
        {
            using (var run = new GameRun())
            {
                // The option is set before entering the world, so it is in place before the action
                // button is first used.
                PlayerPrefs.SetInt("PREVENT_COMBAT_ATTACKS", 0);     // the player's option: a second press may cancel
                var hero = run.EnterWorld();
                Assert.True(run.Until(() => GameHost.Find("mob 101") != null, 5), "the bear did not arrive");
                GameHost.Tap("mob 101");
                run.Click("m_actionButton");
                // The server has to record the bear as the attack target before the second press.
                // Otherwise the press could start an attack rather than stop one.
                Assert.True(run.Until(() => hero.m_attackTargetID == 101, 10), "the attack did not start");
                run.Click("m_actionButton");

                // Stopping is checked on both sides: the server clears the target to -1, and the
                // client's player leaves its attack state.
                Assert.True(run.Until(() => hero.m_attackTargetID == -1 && !CGame.ThePlayer.GetAttackState(), 5), "the attack did not stop");
                // The action button is expected to still be on the HUD after the attack stops.
                Assert.NotNull(GameHost.Find("Hud/m_actionButton/background"));
            }
        }

        [Fact]
        public void AFriendlyTargetIsInspectedNotAttacked()
        {
            using (var run = new GameRun())
            {
                var hero = run.EnterWorld();
                Assert.True(run.Until(() => GameHost.Find("mob 107") != null, 5), "the standing stone did not arrive");
                GameHost.Tap("mob 107");
                // For the friendly stone, the action button shows its inspect image instead of
                // attack.
                Assert.True(run.Until(() => GameHost.Find("Hud/m_actionButton/inspectImage") != null, 5), "no inspect action:\n" + GameHost.Show());
                run.Click("m_actionButton");
                // A missing attack cannot be polled for, so a fixed 15 frames pass before the
                // checks.
                GameHost.Frames(15);

                Assert.Equal(-1, hero.m_attackTargetID);
                Assert.False(CGame.ThePlayer.GetAttackState());
            }
        }

        [Fact]
        public void AnItemOnTheGroundIsPickedUp()
        {
            using (var run = new GameRun())
            {
                var hero = run.EnterWorld();
                Assert.True(run.Until(() => GameHost.Find("obj 200") != null, 5), "the item is not on the ground:\n" + GameHost.Show());
                GameHost.Tap("obj 200");
                Assert.True(run.Until(() => GameHost.Find("Hud/m_actionButton/pickupImage") != null, 5), "no pick up action");
                run.Click("m_actionButton");

                // Item 200 on the ground has template 100 in the bag.
                Assert.True(run.Until(() => hero.m_carried.Exists(i => i.m_templateID == 100), 10), "the item did not reach the bag");
                // The ground object has to disappear from the client once the item is picked up.
                Assert.True(run.Until(() => GameHost.Find("obj 200") == null, 5), "the item is still on the ground");

                // The second item is tapped right away, with no wait for the pick-up image first.
                GameHost.Tap("obj 201");                                        // the pelts, behind the druid
                run.Click("m_actionButton");
                Assert.True(run.Until(() => hero.m_carried.Exists(i => i.m_templateID == 500), 10), "the pelts did not reach the bag");
            }
        }

        [Fact]
        public void AKilledWolfDropsItsPeltForThePlayerToPickUp()
        {
            using (var run = new GameRun())
            {
                // The wolf's server-side health is set to 1 before entry, so the first blow kills
                // it.
                run.Server.World.FindMob(100).m_health = 1;
                var hero = run.EnterWorld();
                Assert.True(run.Until(() => GameHost.Find("mob 100") != null, 5), "the wolf did not arrive");
                GameHost.Tap("mob 100");
                run.Click("m_actionButton");
                // The drop shows up as a new ground object, 202.
                Assert.True(run.Until(() => GameHost.Find("obj 202") != null, 10), "the wolf dropped nothing:\n" + GameHost.Show());

                GameHost.Tap("obj 202");
                run.Click("m_actionButton");
                // The dropped pelt has template 500, the same as the pelts already lying on the
                // ground.
                Assert.True(run.Until(() => hero.m_carried.Exists(i => i.m_templateID == 500), 10), "the pelt did not reach the bag");
            }
        }

        [Fact]
        public void WalkingIntoAZonePointAsksToTravelAndTooLowALevelIsRefused()
        {
            using (var run = new GameRun())
            {
                // The character starts at z = 16, close enough that walking forward reaches the
                // zone point within the loop's 90 frames.
                var hero = run.EnterWorld(c => c.m_z = 16f);
                // The loop stops as soon as the travel popup shows, so walking does not carry the
                // player past the zone point.
                for (int i = 0; i < 90 && !WorldSteps.ChatShows("Travel to Far Fields?"); i++)
                {
                    GameHost.Key("W");
                    GameHost.Frame();
                }
                Assert.True(WorldSteps.ChatShows("Travel to Far Fields?"), "no travel popup at z=" + CGame.ThePlayer.GetPos().z + ":\n" + GameHost.Show());
                run.Click("ControllerObject/ControllerOverlaysAnchor/pnlBasePopup/btnOk");

                // The trip is refused after Ok is clicked, and the refusal message names level 2.
                Assert.True(run.Until(() => WorldSteps.ChatShows("You must be level 2 to go there."), 5), "no refusal:\n" + GameHost.Show());
                // A refused trip leaves the server-side character in zone 0.
                Assert.Equal(0, hero.m_zoneID);
            }
        }

        [Fact]
        public void TheJoystickMovesThePlayer()
        {
            using (var run = new GameRun())
            {
                var hero = run.EnterWorld();
                // The finger starts at the compass's centre, which is where the joystick takes its
                // touches.
                Vector3 centre = CGame.GameHUD.m_compass.GetCenterPoint();
                Environment.SetEnvironmentVariable("UNITY_PLATFORM", "Android");     // a phone: no keyboard polling
                try
                {
                    // The finger moves 0 across and 60 up, and is held for 30 frames.
                    GameHost.Finger(centre.x, centre.y, 0f, 60f, 30);               // pushed forward, held for a second
                }
                finally
                {
                    Environment.SetEnvironmentVariable("UNITY_PLATFORM", null);
                }

                // Movement is checked on the server (z above 1) and then on the client's player.
                Assert.True(run.Until(() => hero.m_z > 1f, 5), "the move did not reach the server: z=" + hero.m_z);
                Assert.True(CGame.ThePlayer.GetPos().z > 1f);
            }
        }

        [Fact]
        public void TheGodModeKeyTogglesTheFreeCamera()
        {
            using (var run = new GameRun())
            {
                run.EnterWorld();
                GameHost.Key("G");
                Assert.True(run.Until(() => GameHost.Find("GodModeCamera(Clone)") != null, 5), "no god camera");
                // Five frames run between the two presses, so the first press has been handled
                // before the second one comes.
                GameHost.Frames(5);
                GameHost.Key("G");

                Assert.True(run.Until(() => GameHost.Find("GodModeCamera(Clone)") == null, 5), "the god camera stayed");
                // Toggling back must not have logged any error whose stack trace mentions GodMode.
                Assert.Empty(EngineHost.Errors.FindAll(e => e.StackTrace != null && e.StackTrace.Contains("GodMode")));
            }
        }

        // --- a skill from the hot bar, the abilities page and learning from the druid ---

        [Fact]
        public void AHotBarSkillOnTheTargetedMobDealsTheSkillsDamage()
        {
            using (var run = new GameRun())
            {
                PlayerPrefs.SetInt("AUTO_ATTACK", 0);     // the player's option: the wolf's bite starts no blows of the player's own
                var hero = run.EnterWorld();
                // Energy is read before the cast so the skill's cost can be checked as a
                // difference.
                int energy = hero.m_energy;
                Assert.True(run.Until(() => GameHost.Find("mob 100") != null && GameHost.Find("Hud/m_skillButtons/icon_strike/ImageObject") != null, 5), "no wolf or no hot bar:\n" + GameHost.Show());
                GameHost.Tap("mob 100");
                Assert.True(run.Until(() => WorldSteps.ChatShows("Wolf (1)"), 5), "the wolf is not the target:\n" + GameHost.Show());
                run.Click("Hud/m_skillButtons/icon_strike/ImageObject");

                Assert.True(run.Until(() => run.Server.World.FindMob(100).m_health < 30, 10), "the wolf was not struck:\n" + GameHost.Show());
                // The wolf starts at 30 and Strike hits for 15, leaving 15.
                Assert.Equal(30 - 15, run.Server.World.FindMob(100).m_health);     // Strike at its first level: 10 + 5
                // The cast costs 10 energy on the server.
                Assert.Equal(energy - 10, hero.m_energy);

                // The cast ends and the skill recharges (skills_list.txt: 2 s); then it strikes again.
                CSkill strike = CGame.ThePlayer.getSkillForID(1);
                // The wait covers both the end of the cast and the end of the recharge, measured
                // against the game time that does not stop while the game is paused.
                Assert.True(run.Until(() => !strike.GetIsProcessing() && !strike.isTimingOut(CController.instance.getNonPausingGameTime()), 10), "the skill did not recharge");
                run.Click("Hud/m_skillButtons/icon_strike/ImageObject");
                // The second 15-point hit brings the wolf from 15 to 0, so it dies.
                Assert.True(run.Until(() => run.Server.World.FindMob(100).Dead, 10), "the second strike did not land");
            }
        }

        [Fact]
        public void TheDruidTeachesAnAbilityAndTheAbilitiesPageListsIt()
        {
            using (var run = new GameRun())
            {
                var hero = run.EnterWorld();
                Assert.True(run.Until(() => GameHost.Find("mob 102") != null, 5), "the druid did not arrive");
                GameHost.Frames(30);
                GameHost.Tap("mob 102");
                // For the druid, the action button changes to Talk mode instead of attack.
                Assert.True(run.Until(() => CGame.GameHUD.m_actionButton.currentMode == Assets.Main.HUD.HUDActionButton.Mode.Talk, 5), "no talk action for the druid");
                run.Click("m_actionButton");
                Assert.True(run.Until(() => WorldSteps.ChatShows("Shall I teach you herb lore?"), 10), "the druid did not speak:\n" + GameHost.Show());
                // Conversation replies are clicked by their text.
                run.Click("Teach me herb lore.");
                // The server-side character's abilities now include id 1.
                Assert.True(run.Until(() => hero.m_abilities.ContainsKey(1), 5), "the ability was not learned");
                Assert.True(run.Until(() => WorldSteps.ChatShows("Heed the leaf and the root."), 5), "the druid did not go on:\n" + GameHost.Show());
                run.Click("Goodbye.");
                // Saying goodbye has to close the conversation window before the abilities page is
                // opened.
                Assert.True(run.Until(() => !CGame.ConversationHUD.bShowWindow, 5), "the conversation did not end");

                OpenPage(run, "abilitiesButton", "AbilityPage");
                GameObject row = GameHost.Find("AbilityPage/DragScrollObj/ability Herb Lore");
                Assert.True(row != null, "the page does not list the ability:\n" + GameHost.Show());
                // The row shows the learned level out of the maximum, here 1 of 10.
                Assert.Equal("1/10", row.transform.FindChild("lblRight").GetComponent<UILabel>().text);
            }
        }

        [Fact]
        public void AbilitiesLearnedEarlierAreListedOnEnteringTheWorld()
        {
            using (var run = new GameRun())
            {
                // The ability is already in the server-side character before entry, so only the
                // login path can put it on the page.
                run.EnterWorld(c => c.m_abilities[1] = 1);     // Herb Lore, learned in an earlier session
                OpenPage(run, "abilitiesButton", "AbilityPage");
                GameObject row = GameHost.Find("AbilityPage/DragScrollObj/ability Herb Lore");
                Assert.True(row != null, "the page does not list the ability:\n" + GameHost.Show());
                Assert.Equal("1/10", row.transform.FindChild("lblRight").GetComponent<UILabel>().text);
            }
        }

        [Fact]
        public void ASkillDraggedOntoTheHotBarIsKeptByTheServer()
        {
            using (var run = new GameRun())
            {
                var hero = run.EnterWorld();
                OpenPage(run, "skillsButton", "SkillsPage");

                // The finger goes down on Strike in the list and is lifted over the bar's last slot.
                Assets.Main.SkillsPage.CUI_SkillsPage page = GameRun.Find<Assets.Main.SkillsPage.CUI_SkillsPage>();
                // The page's layout values are private, so reflection reads them to place the
                // pointer where the drag will end.
                var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
                int startX = (int)typeof(Assets.Main.SkillsPage.CUI_SkillsPage).GetField("START_X", flags).GetValue(page);
                int startY = (int)typeof(Assets.Main.SkillsPage.CUI_SkillsPage).GetField("START_Y", flags).GetValue(page);
                // One cell of the grid is the box size plus 3.
                int cell = (int)typeof(Assets.Main.SkillsPage.CUI_SkillsPage).GetField("box_scale", flags).GetValue(page) + 3;
                Vector3 panel = GameHost.Find("SkillsPage/pnlLeft").transform.localPosition;
                // The pointer is placed one cell left of the grid's start and three cells down,
                // offset by the panel's position. The y value is counted down from the top of the
                // screen.
                EngineHost.SetMousePosition(new Vector3(startX - cell + panel.x, Screen.height - (3 * cell + startY - panel.y), 0f));
                // Drag returns false when the icon takes no touches; the drag itself moves 200
                // left and 100 down.
                Assert.True(UICamera.Drag(GameHost.Find("SkillsPage/pnlScrolling/skill_Strike/icon_strike/ImageObject"), new Vector2(-200f, -100f)), "the skill icon takes no touches");
                // Leaving the page comes before the server check, which then waits for bar 0 to be
                // saved.
                run.Click("SkillsPage/btnBack");

                // Bar 0 on the server has to hold 8 slots, with the last slot (index 7) holding
                // value 1, the id used for Strike elsewhere in this file.
                Assert.True(run.Until(() => hero.m_hudSlots.ContainsKey(0) && hero.m_hudSlots[0].Count == 8 && hero.m_hudSlots[0][7].Value == 1, 5),
                    "the bar did not reach the server: " + (hero.m_hudSlots.ContainsKey(0) ? string.Join(" ", hero.m_hudSlots[0]) : "none"));
                // The first slot keeps the pair (0, -1) that it is expected to hold.
                Assert.Equal(new System.Collections.Generic.KeyValuePair<int, int>(0, -1), hero.m_hudSlots[0][0]);
            }
        }
    }
}
