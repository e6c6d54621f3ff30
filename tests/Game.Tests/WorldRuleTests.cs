/*
 * Runs the client end to end through GameRun and checks world rules on both sides. On the screen
 * it uses GameHost lookups and WorldSteps chat checks; on the server it reads the Character
 * returned by EnterWorld and the server World. Most tests click or type, then poll with run.Until
 * under a timeout whose failure text includes a screen dump. The last test sets a comma-decimal
 * culture around a full run to check that game data with decimal points still parses.
 */
using System.Globalization;
using Host;
using Xunit;

namespace Game.Tests
{
    // The rules the world jobs rest on.
    public class WorldRuleTests
    {
        [Fact]
        public void EmptyChatAndABarePrefixAreNotSentButAPrefixedLineGoesToItsChannel()
        {
            using (var run = new GameRun())
            {
                run.EnterWorld();
                // Neither an empty line nor a bare prefix should be sent; five frames per try give
                // any send time to happen.
                foreach (string text in new[] { "", "s " })
                {
                    run.Click("btnChat");
                    run.Click("btnSay");
                    GameHost.Type("chatInput", text);
                    GameHost.Frames(5);
                }
                run.Click("btnChat");
                run.Click("btnShout");
                GameHost.Type("chatInput", "s anyone here?");

                Assert.True(run.Until(() => run.Server.World.m_chatLog.Count > 0, 5), "nothing was said");
                // Exactly one entry proves the two earlier inputs sent nothing, and its text no
                // longer carries the prefix.
                Assert.Equal(new[] { "2|Hero|anyone here?" }, run.Server.World.m_chatLog);
            }
        }
    

        // --- skills, attributes ---

        [Fact]
        public void AHotBarSkillIsRefusedWithoutEnergyOrWithoutATargetAndNothingIsSent()
        {
            using (var run = new GameRun())
            {
                var hero = run.EnterWorld();
                // Recorded before the clicks so the end can show no skill was spent.
                int energy = hero.m_energy;
                Assert.True(run.Until(() => GameHost.Find("Hud/m_skillButtons/icon_heavy_blow/ImageObject") != null, 5), "the hot bar has no icons:\n" + GameHost.Show());

                run.Click("Hud/m_skillButtons/icon_heavy_blow/ImageObject");     // costs 150
                Assert.True(run.Until(() => WorldSteps.ChatShows("Not enough energy to cast this skill"), 5), "no energy message:\n" + GameHost.Show());
                run.Click("Hud/m_skillButtons/icon_strike/ImageObject");         // nothing targeted
                Assert.True(run.Until(() => WorldSteps.ChatShows("No target selected"), 5), "no target message:\n" + GameHost.Show());

                // After ten more frames, unchanged energy and every mob at full health show that
                // neither refused skill reached the server.
                GameHost.Frames(10);
                Assert.Equal(energy, hero.m_energy);
                Assert.All(run.Server.World.m_mobs, m => Assert.Equal(m.m_maxHealth, m.m_health));
            }
        }
    
        [Fact]
        public void APlusAddsAPointOnlyWhilePointsRemain()
        {
            using (var run = new GameRun())
            {
                // Exactly one attribute point is available for the two plus presses.
                var hero = run.EnterWorld(c => c.m_attributePoints = 1);
                run.Click("btnOptions");
                run.Click("btnStats");
                Assert.True(run.Until(() => GameHost.Find("StatsPage") != null, 5), "no stats page");
                GameHost.Frames(5);

                run.Click("StatsPage/btnDexPlus");
                run.Click("StatsPage/btnDexPlus");                                // no point left
                run.Click("StatsPage/btnCommit");

                // Dexterity lands on 11 and the points on 0: only one point was committed.
                Assert.True(run.Until(() => hero.m_dexterity == 11, 5), "the point was not committed");
                Assert.True(run.Until(() => GameHost.Find("StatsPage/lblDexVal").GetComponent<UILabel>().text == "11", 5), "the page does not show the committed point");
                Assert.Equal(0, hero.m_attributePoints);
            }
        }

        // --- zone points, attack cancelling ---

        [Fact]
        public void AZonePointTakesACharacterOfTheLinksLevelToTheNextZone()
        {
            using (var run = new GameRun())
            {
                // Starts at z 16 at level 2, then walks forward for up to 90 frames until the
                // travel prompt appears.
                var hero = run.EnterWorld(c => { c.m_z = 16f; c.m_level = 2; });
                for (int i = 0; i < 90 && !WorldSteps.ChatShows("Travel to Far Fields?"); i++)
                {
                    GameHost.Key("W");
                    GameHost.Frame();
                }
                // Accepting the prompt sends the move; the server changes the zone first, then the
                // client loads zone 1 within 20 seconds.
                run.Click("ControllerObject/ControllerOverlaysAnchor/pnlBasePopup/btnOk");

                Assert.True(run.Until(() => hero.m_zoneID == 1, 5), "the server did not move the character");
                Assert.True(run.Until(() => CGame.Instance != null && CGame.Instance.m_zone == 1 && WorldSteps.InWorld(), 20), "the next zone did not load");
            }
        }

        [Fact]
        public void ASecondPressKeepsAttackingWhileTheOptionPreventsCancelling()
        {
            using (var run = new GameRun())
            {
                var hero = run.EnterWorld();
                Assert.True(run.Until(() => GameHost.Find("mob 101") != null, 5), "the bear did not arrive");
                // Targets the mob before the first press, so the action button starts an attack on
                // it.
                GameHost.Tap("mob 101");
                run.Click("m_actionButton");
                Assert.True(run.Until(() => hero.m_attackTargetID == 101, 10), "the attack did not start");
                // The second press is expected to leave the same target and the attack state on.
                run.Click("m_actionButton");
                GameHost.Frames(10);

                Assert.Equal(101, hero.m_attackTargetID);
                Assert.True(CGame.ThePlayer.GetAttackState());
            }
        }

        [Fact]
        public void DataWithDecimalPointsReadsTheSameUnderACommaDecimalCulture()
        {
            // Both the current and the default thread culture are saved, then set to German, whose
            // decimal separator is a comma. They are restored in finally so later tests in the
            // same process read data as before.
            CultureInfo culture = CultureInfo.CurrentCulture, threads = CultureInfo.DefaultThreadCurrentCulture;
            CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
            try
            {
                using (var run = new GameRun())
                {
                    run.EnterWorld();
                    CMobTemplate bear = CGame.Instance.m_mobTemplateManager.GetTemplateForID(2);     // mob_data.txt: 2.5 and 0.8

                    // Exact equality: a comma-culture parse would not give 2.5 and 0.8 from the
                    // data's decimal points.
                    Assert.Equal(2.5f, bear.GetAttackRange());
                    Assert.Equal(0.8f, bear.m_selectRadius);
                }
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
                CultureInfo.DefaultThreadCurrentCulture = threads;
            }
        }
    }
}
