/*
 * Keeps the player's tutorial list null until a game exists. GetTutorialForID and Update build it
 * from the game's master manager the first time one is available. The event methods never build it
 * and do nothing while it is null. Update does one full recheck each time the flag is set, and on
 * other frames rechecks only tutorials whose current container reports a time change. DidMove,
 * CharacterDied, CharacterSelectionChange and CameraChange do the same for their own event.
 */
using System.Collections.Generic;

namespace Assets.Main.Tutorial
{
	/// <summary>
	/// The local player's tutorials. They are built from the game's TutorialManager when first
	/// needed in game. Every tutorial is rechecked after RecheckRequired; otherwise an event only
	/// rechecks the tutorials whose current stage has conditions it can change.
	/// </summary>
	internal class PlayerTutorialManager
	{
		private List<Tutorial> m_tutorials;
		/// <summary>
		/// Starts true so that the first Update after the list exists rechecks every tutorial.
		/// </summary>
		private bool m_recheckRequired = true;

		internal PlayerTutorialManager()
		{
		}

		internal Tutorial GetTutorialForID(int tutorialID)
		{
			// Builds here as well, because a lookup can come before any Update. With no game or no
			// master manager the list stays null and null is returned.
			if (m_tutorials == null && CGame.Instance != null)
			{
				CreateTutorials(CGame.Instance);
			}
			if (m_tutorials != null)
			{
				for (int i = 0; i < m_tutorials.Count; i++)
				{
					if (m_tutorials[i].TutorialID == tutorialID)
					{
						return m_tutorials[i];
					}
				}
			}
			return null;
		}

		private void CreateTutorials(CGame game)
		{
			if (game.MasterTutorialManager != null)
			{
				m_tutorials = game.MasterTutorialManager.CreateTutorials();
				// New tutorials sit at stage -1 with a null container, so only a full recheck can
				// start them.
				m_recheckRequired = true;
			}
		}

		internal void RecheckRequired()
		{
			m_recheckRequired = true;
		}

		internal void Update(CController controller)
		{
			if (m_tutorials == null)
			{
				if (controller.m_game == null)
				{
					return;
				}
				CreateTutorials(controller.m_game);
			}
			// CreateTutorials leaves the list null when the game has no master manager, so this
			// second check is still needed.
			if (m_tutorials == null)
			{
				return;
			}

			if (m_recheckRequired)
			{
				m_recheckRequired = false;
				for (int i = 0; i < m_tutorials.Count; i++)
				{
					m_tutorials[i].Recheck(controller);
				}
				// Returning here keeps one frame from doing both the full recheck and the
				// time-based pass.
				return;
			}

			for (int i = 0; i < m_tutorials.Count; i++)
			{
				TutorialStageContainer container = m_tutorials[i].CurrentContainer;
				// A tutorial that has not started has a null container and is skipped here until a
				// full recheck starts it.
				if (container != null && container.TimeUpdated(controller))
				{
					m_tutorials[i].Recheck(controller);
				}
			}
		}

		internal void DidMove(CController controller)
		{
			// The null test sits in the loop condition, so an event that comes before the list is
			// built is simply ignored.
			for (int i = 0; m_tutorials != null && i < m_tutorials.Count; i++)
			{
				TutorialStageContainer container = m_tutorials[i].CurrentContainer;
				if (container != null && container.PositionUpdated(controller))
				{
					m_tutorials[i].Recheck(controller);
				}
			}
		}

		internal void CharacterDied(CController controller)
		{
			for (int i = 0; m_tutorials != null && i < m_tutorials.Count; i++)
			{
				TutorialStageContainer container = m_tutorials[i].CurrentContainer;
				if (container != null && container.CharacterDied(controller))
				{
					m_tutorials[i].Recheck(controller);
				}
			}
		}

		internal void CharacterSelectionChange(CController controller)
		{
			for (int i = 0; m_tutorials != null && i < m_tutorials.Count; i++)
			{
				TutorialStageContainer container = m_tutorials[i].CurrentContainer;
				if (container != null && container.CharacterSelectionChanged(controller))
				{
					m_tutorials[i].Recheck(controller);
				}
			}
		}

		internal void CameraChange(CController controller)
		{
			for (int i = 0; m_tutorials != null && i < m_tutorials.Count; i++)
			{
				TutorialStageContainer container = m_tutorials[i].CurrentContainer;
				if (container != null && container.CharacterCameraChanged(controller))
				{
					m_tutorials[i].Recheck(controller);
				}
			}
		}
	}
}
