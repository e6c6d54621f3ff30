using System.Collections.Generic;

namespace Assets.Main.Tutorial
{
	/// <summary>
	/// One tutorial of a player: its stages in order and the stage it is at (-1 before it starts).
	/// A stage can be reached when it is the next one, when it can be skipped to, or, while the
	/// free stage is active, at any time; the first stage must be allowed to start the tutorial.
	/// The furthest reachable stage whose conditions pass becomes current and takes its actions;
	/// stages left behind by going back undo theirs.
	/// </summary>
	internal class Tutorial
	{
		private int m_tutorialID;
		private List<TutorialStage> m_stages;
		private int m_currentStage = -1;
		private TutorialStageContainer m_currentContainer;
		private bool m_freeStageActive;

		internal bool TutorialComplete { get; set; }

		internal Tutorial(int tutorialID, List<TutorialStage> stages)
		{
			m_tutorialID = tutorialID;
			m_stages = stages;
		}

		internal int TutorialID
		{
			get { return m_tutorialID; }
		}

		internal void SetFreeStageActive(bool active, CController controller)
		{
			m_freeStageActive = active;
			Recheck(controller);
		}

		/// <summary>
		/// The conditions of the current stage that an event can change; null before the tutorial
		/// starts.
		/// </summary>
		internal TutorialStageContainer CurrentContainer
		{
			get { return m_currentContainer; }
		}

		private static bool Passes(TutorialStageContainer container)
		{
			return container.PassLevel == TutorialStageCondition.PassType.CompletePass ||
				container.PassLevel == TutorialStageCondition.PassType.PassesCondition ||
				container.PassLevel == TutorialStageCondition.PassType.CurrentPass;
		}

		private bool CanReach(int stageIndex)
		{
			TutorialStage stage = m_stages[stageIndex];
			if (m_currentStage < 0 && !stage.CanStart && !m_freeStageActive)
			{
				return false;
			}
			return m_freeStageActive || stageIndex <= m_currentStage + 1 || stage.CanSkipTo;
		}

		internal void Recheck(CController controller)
		{
			if (TutorialComplete)
			{
				return;
			}

			int newStage = -1;
			TutorialStageContainer newContainer = null;
			for (int i = m_stages.Count - 1; i >= 0 && newStage < 0; i--)
			{
				if (!CanReach(i))
					continue;

				TutorialStageContainer container = m_stages[i].TestConditions(controller);
				if (Passes(container))
				{
					newStage = i;
					newContainer = container;
				}
			}

			if (newStage == m_currentStage)
			{
				m_currentContainer = newContainer;
				return;
			}

			for (int i = m_currentStage; i > newStage; i--)
			{
				m_stages[i].UndoActions(controller);
				m_stages[i].Complete = false;
			}
			for (int i = 0; i < newStage; i++)
			{
				m_stages[i].Complete = true;
			}

			int oldStage = m_currentStage;
			m_currentStage = newStage;
			m_currentContainer = newContainer;
			if (newStage > oldStage)
			{
				m_stages[newStage].TakeAction(controller, this);
			}
		}
	}
}
