/*
 * Checks QuestHolder's list bookkeeping and QuestTemplate's text parser with no game around them.
 * Every holder is built from null, so only its own lists and the quest templates it looks up are
 * exercised. Tests move quests and stages with the Actually* and Make* calls and then read the
 * result back through the Is*, GetQuest and icon queries.
 */
using Xunit;

namespace Game.Tests
{
    // QuestHolder's rules: a quest goes available -> current -> stages done -> completed, as the
    // quest replies apply them. Quest 1 of 001_Assets/Resources/quest_list.txt has three stages,
    // stage 1 and 2 advanced by NPC template 101.
    public class QuestHolderTests
    {
        [Fact]
        public void AnAvailableQuestBecomesCurrentThenCompleted()
        {
            // Built with null, so none of the calls made here may need whatever that argument
            // supplies.
            var holder = new QuestHolder(null);
            // Seeds the available list directly, without going through a server reply.
            holder.m_availableQuests.Add(1);
            Assert.True(holder.IsAvailable(1));
            Assert.Null(holder.GetQuest(1));

            // Returns the Quest built from the template, with one stage per template stage: three
            // for quest 1.
            Quest quest = holder.ActuallyAddQuest(1);

            Assert.NotNull(quest);
            Assert.Equal(3, quest.stages.Count);
            Assert.Same(quest, holder.GetQuest(1));
            Assert.False(holder.IsAvailable(1));
            Assert.False(holder.IsCompleted(1));

            holder.ActuallyCompleteQuest(1);

            Assert.Null(holder.GetQuest(1));
            Assert.Empty(holder.m_currentQuests);
            Assert.True(holder.IsCompleted(1));
            // Stage 2, the last of stages 0 to 2, reads complete once the whole quest is, though
            // no stage was completed on its own.
            Assert.True(holder.IsStageComplete(1, 2));
        }

        [Fact]
        public void AStageIsAvailableWhenReachedAndCompleteWhenDone()
        {
            var holder = new QuestHolder(null);
            holder.ActuallyAddQuest(1);
            // Adding a quest does not open its first stage; stage 0 has to be made available
            // explicitly.
            Assert.False(holder.IsStageAvailable(1, 0));

            holder.MakeQuestStageAvailable(1, 0);
            Assert.True(holder.IsStageAvailable(1, 0));
            Assert.False(holder.IsStageComplete(1, 0));

            // Completing a stage takes it off the available set but does not open the next one,
            // hence the separate call for stage 1.
            holder.ActuallyCompleteStage(1, 0);
            holder.MakeQuestStageAvailable(1, 1);

            Assert.True(holder.IsStageComplete(1, 0));
            Assert.False(holder.IsStageAvailable(1, 0));
            Assert.True(holder.IsStageAvailable(1, 1));
            Assert.False(holder.IsStageAvailable(1, 2));
            // Quest 2 was never added, so none of its stages can be available.
            Assert.False(holder.IsStageAvailable(2, 0));
        }

        [Fact]
        public void AnUncompletedStageIsToBeDoneAgain()
        {
            var holder = new QuestHolder(null);
            holder.ActuallyAddQuest(1);
            holder.ActuallyCompleteStage(1, 0);
            holder.MakeQuestStageAvailable(1, 1);

            // Undoing takes stage 1 back off first; uncompleting stage 0 is expected to make it
            // available again.
            holder.MakeQuestStageUnavailable(1, 1);
            holder.ActuallyUncompleteStage(1, 0);

            Assert.False(holder.IsStageComplete(1, 0));
            Assert.True(holder.IsStageAvailable(1, 0));
            Assert.False(holder.IsStageAvailable(1, 1));
        }

        [Fact]
        public void AnNpcAdvancesOnlyTheAvailableStageItIsNamedFor()
        {
            var holder = new QuestHolder(null);
            holder.ActuallyAddQuest(1);
            // NPC 101 advances stages 1 and 2, neither of which is available yet, so there is no
            // icon.
            Assert.Null(holder.GetQuestIconInfoForMobTemplateId(101));

            holder.MakeQuestStageAvailable(1, 1);
            QuestIconInfo info = holder.GetQuestIconInfoForMobTemplateId(101);

            Assert.NotNull(info);
            Assert.Equal(1, info.mQuestId);
            Assert.Equal(1, info.mQuestStageId);
            Assert.Null(holder.GetQuestIconInfoForMobTemplateId(102));

            holder.ActuallyCompleteStage(1, 1);
            holder.MakeQuestStageAvailable(1, 2);
            // Once stage 2 is the available one, the same NPC points at stage 2 instead.
            Assert.Equal(2, holder.GetQuestIconInfoForMobTemplateId(101).mQuestStageId);
        }

        [Fact]
        public void StartingAQuestTakesItOffTheNotYetAvailableList()
        {
            var holder = new QuestHolder(null);
            holder.m_notYetAvailableQuests.Add(2);
            Assert.True(holder.IsNotYetAvailable(2));

            // Starting the quest also clears it from the not-yet-available list.
            holder.ActuallyAddQuest(2);

            Assert.False(holder.IsNotYetAvailable(2));
            Assert.Equal("The Lost Satchel", holder.GetQuestName(2));
        }

        [Fact]
        public void AQuestWithoutTemplateIsCurrentButHasNoStages()
        {
            var holder = new QuestHolder(null);

            // An id without a template still gets a current quest entry, but the returned value is
            // null and the entry has no stages and an empty name.
            Assert.Null(holder.ActuallyAddQuest(999));

            Assert.NotNull(holder.GetQuest(999));
            Assert.Empty(holder.GetQuest(999).stages);
            Assert.Equal(string.Empty, holder.GetQuestName(999));
        }

        [Fact]
        public void TemplatesAreReadAsAHeaderAndOneLinePerStage()
        {
            // Header "id^name^text^stage count", then one "advancer^text" line per stage, split
            // only at the first caret. Quest 7 takes the next two lines, with advancers -1 and 55.
            // The blank line is skipped, and quest 8 with 0 stages takes no lines.
            var templates = QuestTemplate.ReadTemplates("7^Name^Text^2\n-1^First\n55^Second ^ with caret\n\n8^Other^More^0\n");

            Assert.Equal(2, templates.Count);
            QuestTemplate t = templates[7];
            Assert.Equal("Name", t.questName);
            Assert.Equal("Text", t.questText);
            Assert.Equal(2, t.m_num_stages);
            Assert.Equal("First", t.stageText[0]);
            Assert.Equal("Second ^ with caret", t.stageText[1]);
            Assert.Equal(new[] { -1, 55 }, t.m_stageAdvancers);
            Assert.Equal(0, templates[8].m_num_stages);
        }
    }
}
