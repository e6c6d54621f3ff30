/*
 * Each test builds its own input and reads back what the game code made of it. The bounty test
 * feeds the client board with text built by the server assembly, reached through the `server`
 * extern alias. The other two tests point the loaders at temp folders through environment
 * variables. The order of steps matters: a variable must be set before the load it steers, and it
 * is cleared in a finally block so later tests in the same process read their usual paths.
 */
extern alias server;
using System;
using System.IO;
using Assets.Main.Tutorial;
using Community.CsharpSqlite;
using Xunit;

namespace Game.Tests
{
    // The rules the content jobs rest on: the bounty board's limits as the server's text
    // sets them, a conversation file read into its start points, lines, choices and actions, and the
    // tutorial's stages read from the installed text database.
    public class ContentRulesTests
    {
        [Fact]
        public void TheBountyBoardKeepsToTheLimitsTheServerSends()
        {
            // BountyBoard is used through static calls, so `Init` is given a controller component
            // on a fresh game object before any bounty text is received.
            var controller = new UnityEngine.GameObject("controller").AddComponent<CController>();
            BountyBoard.Init(controller);
            var hero = new server::GameServer.Character();
            // The bounties come from the server's own posting routine, so every count and id
            // asserted below follows whatever `PostBounties` posts.
            hero.m_bounties = server::GameServer.QuestBook.PostBounties();

            // The board is fed the exact text the server builds for this character, so the test
            // checks parsing against the real format and not a hand-written string.
            BountyBoard.RecBounties(server::GameServer.QuestBook.BountyBoardText(hero));

            Assert.Equal(server::GameServer.QuestBook.BOUNTY_TOKEN, BountyBoard.Token);
            Assert.Equal(3, BountyBoard.GetBounties().Count);
            Assert.True(BountyBoard.IsAvailable(5));
            Assert.True(BountyBoard.IsNotYetAvailable(7));
            Assert.Equal(2, BountyBoard.GetFirstPurchasableBounty());
            Assert.Equal(1, BountyBoard.CountRemainingPaidBounties());

            // Once a bounty is started, the one-at-a-time limit closes the others.
            hero.FindBounty(5).m_status = server::GameServer.Bounty.STARTED;
            // Only the server character was changed. The board sees the new status only through
            // this rebuilt and received text.
            BountyBoard.RecBounties(server::GameServer.QuestBook.BountyBoardText(hero));

            Assert.Equal(1, BountyBoard.CountActive());
            Assert.False(BountyBoard.IsAvailable(6));
            Assert.True(BountyBoard.IsQuestABounty(5));
        }

        [Fact]
        public void AConversationFileGivesItsStartsLinesChoicesAndActions()
        {
            // A null argument is passed; the test only loads the file and walks its lines.
            var conversation = new StaticConversation(null);

            // The second argument is the player's class. Lines written for another class are
            // expected to be left out, as the paged file further down checks.
            Assert.True(conversation.LoadFromFile("farmer", "Warrior"));

            Assert.Equal(5, conversation.StartPoints.Count);
            // Conditions stay as raw strings, word for word from the file, so the asserts compare
            // text and not parsed values.
            Assert.Equal("STAGE_AVAILABLE 4 0", conversation.StartPoints[3].startConditions[0]);
            Assert.Empty(conversation.StartPoints[4].startConditions);
            // The fifth start point has no conditions, and its goto tag names the line used as the
            // greeting here.
            ConvoLine hello = conversation.GetLineFromTag(conversation.StartPoints[4].startGoto);
            Assert.Equal(4, hello.options.Count);
            Assert.Equal("QUEST_AVAILABLE 4", hello.options[1].choiceConditions[0]);
            Assert.Equal("QUEST_ADD 4", hello.options[1].choiceActions[0]);
            ConvoLine pelts = conversation.GetLineFromTag("PELTS");
            Assert.Equal(new[] { "DELETE_ITEM 500 2", "STAGE_COMPLETE 4 0" }, pelts.options[0].choiceActions.ToArray());

            // A choice leads to the line its goto names; "-1" ends the conversation.
            conversation.Line = hello;
            // `Respond` picks from the options of the current `Line`, so `Line` is set back to the
            // greeting before each call; index 2 leads to the line tagged NEWS.
            Assert.Equal("NEWS", conversation.Respond(2).lineTag);
            conversation.Line = hello;
            // The goto of choice 3 is "-1", and for it `Respond` is expected to give null.
            Assert.Null(conversation.Respond(3));

            // A page break in another class's text leaves this class's line whole.
            string resources = Path.Combine(Path.GetTempPath(), "content-rules-" + Guid.NewGuid().ToString("N"));
            // A fresh temp folder per run keeps this file apart from other runs.
            Directory.CreateDirectory(Path.Combine(resources, "conversation_xml"));
            // The Mage text carries a `pageNext` page break. Loading as Warrior must drop that
            // text whole, leaving "Well met." and the single choice.
            File.WriteAllText(Path.Combine(resources, "conversation_xml", "paged.xml"),
                "<conversation><start><startGoto>HELLO</startGoto></start><line><lineTag>HELLO</lineTag>" +
                "<lineText className=\"Mage\" pageNext=\"More\">Arcane words.</lineText><lineText className=\"Warrior\">Well met.</lineText>" +
                "<choice><choiceText>Bye.</choiceText><choiceGoto>-1</choiceGoto></choice></line></conversation>");
            // This is set only after the first load, which read the default resources; the finally
            // block clears it again.
            Environment.SetEnvironmentVariable("UNITY_RESOURCES_PATH", resources);
            try
            {
                var paged = new StaticConversation(null);
                Assert.True(paged.LoadFromFile("paged", "Warrior"));
                ConvoLine wellMet = paged.GetLineFromTag("HELLO");
                Assert.Equal("Well met.", wellMet.lineText);
                Assert.Single(wellMet.options);
            }
            finally
            {
                Environment.SetEnvironmentVariable("UNITY_RESOURCES_PATH", null);
            }
        }

        [Fact]
        public void ATutorialStageIsReadFromTheInstalledTextDatabase()
        {
            string dir = Path.Combine(Path.GetTempPath(), "content-rules-" + Guid.NewGuid().ToString("N"));
            // The installer writes under the folder this variable names. Setting it before
            // `SetupInstall` puts the text database in a fresh temp folder.
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dir);
            Directory.CreateDirectory(dir);
            new FileInstaller(null).SetupInstall();

            var db = new SQLiteDB();
            // The database path comes from `ResourceLocator`, so it is expected to point into the
            // folder just installed.
            db.Open(ResourceLocator.GetTextDBPath());
            var walkedAway = new TutorialStage(1, 2, 1, false, false);
            walkedAway.ReadAllConditionsFromDatabase(db);
            // Conditions and actions are read over the same open connection, which is closed only
            // after both reads.
            walkedAway.ReadAllActionsFromDatabase(db);
            db.Close();

            // The stage passes when the player has left the start and has not targeted the farmer;
            // its values ("3;0;0;0") hold the ';' the installer must not split statements at.
            var both = Assert.IsType<TutorialLogicCondition>(walkedAway.m_baseCondition);
            Assert.Equal(TutorialStageCondition.ConditionType.And, both.Type);
            Assert.Equal(2, both.InternalConditions.Count);
            Assert.Equal(TutorialStageCondition.ConditionType.InRangeOfPosition, both.InternalConditions[0].Type);
            Assert.True(both.InternalConditions[0].Inverted);
            // The parameters come back as floats parsed from a stored value separated by ';'. If
            // the install script were split at that ';', this row would be the first to break.
            Assert.Equal(new float[] { 3, 0, 0, 0 }, both.InternalConditions[0].Parameters.ToArray());
            Assert.Equal(TutorialStageCondition.ConditionType.TargetSelected, both.InternalConditions[1].Type);
            Assert.Single(walkedAway.Actions);
        }
    }
}
