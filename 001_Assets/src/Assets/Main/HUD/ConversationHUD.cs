/*
 * Runs the dialogue panel shown while the player talks to a non-player character.
 * startConversation records the NPC and builds a camera pan that update() advances until it
 * finishes. LoadConversation turns a conversation id into a static or bounty-board conversation,
 * chooses the first line whose start conditions pass, drops options whose conditions fail
 * (checkCondition), and has SetConvoVariables create one button per remaining option.
 * ButtonPressed runs the chosen option's actions through ParseChoiceAction, asks the conversation
 * for the next line, filters that line the same way, then either rebuilds the buttons or tears
 * everything down through ClearConversation and StopCurrentConversation. The state these share is
 * m_conversation, currentLine and m_OptionButtons, whose order must match currentLine.options so a
 * clicked button maps to its choice.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Lidgren.Network;

namespace Assets.Main.HUD
{
	/// <summary>
	/// One instance holds at most one active conversation; each new LoadConversation replaces
	/// m_conversation and currentLine.
	/// </summary>
	internal class ConversationHUD : MonoBehaviour
	{
		[SerializeField]
		internal UILabel conversationTargetName;
		/// <summary>
		/// Text of the most recent [Q] or [Y] option with its tag stripped; CreateQuestPreviewPanel
		/// searches every option's text for it.
		/// </summary>
		private string previewChoiceText = string.Empty;

		[SerializeField]
		private UILabel m_ConversationText;
		[SerializeField]
		private GameObject m_objConversationContainer;
		[SerializeField]
		private GameObject conversationOptionPrefab;

		[SerializeField]
		public GameObject m_pnlQuestPreviewObject;

		/// <summary>
		/// Set only by [Q] options in SetConvoVariables.
		/// </summary>
		private int previewButtonIndex;

		private CGame m_game;
		/// <summary>
		/// Only SetMarkers(false) touches this list, by clearing it.
		/// </summary>
		private List<Texture2D> m_optionMarkers = new List<Texture2D>();
		/// <summary>
		/// Buttons in the same order as currentLine.options, so ButtonPressed can use a button's
		/// index as the option index passed to Respond.
		/// </summary>
		private List<GameObject> m_OptionButtons = new List<GameObject>();
		private ConvoLine currentLine;
		/// <summary>
		/// Built by startConversation; update() and getEndPanAngle() read it, so neither may run
		/// before a pan has been created.
		/// </summary>
		private CPan m_conversationPan;
		internal CNonPlayerCharacter m_convoTarget;
		internal IConversation m_conversation;
		/// <summary>
		/// Whether a conversation should be visible; EnableConversationIfActive only shows or hides
		/// the object while this is true.
		/// </summary>
		internal bool bShowWindow;
		/// <summary>
		/// Set by the TOKENVENDOR action and reset to -1 at the end of every LoadConversation call.
		/// </summary>
		internal int m_OpenTokenVendorID;
		/// <summary>
		/// Passed with the shop definition id to SetUpForShop by the SHOP action; -1 after Awake.
		/// </summary>
		internal int m_npcID;

		private bool m_showDebug;
		private string m_currentLineText;
		/// <summary>
		/// True from startConversation until CPan.update reports the pan finished inside update().
		/// </summary>
		private bool m_panningToConversation;
		/// <summary>
		/// Puts every field into its no-conversation state and hides this object and the quest
		/// preview panel, so nothing shows until a conversation loads.
		/// </summary>
		internal void Awake()
		{
			this.m_game = CGame.Instance;
			this.currentLine = null;
			this.m_conversation = null;
			this.bShowWindow = false;
			m_pnlQuestPreviewObject.SetActive(false);
			m_convoTarget = null;
			m_OpenTokenVendorID = -1;
			m_currentLineText = string.Empty;
			m_npcID = -1;
			gameObject.SetActive(false);
		}

		/// <summary>
		/// Ends talking on both sides. The NPC leaves its talking state, gets its model angle reset
		/// and drops its link to this HUD. The panel is hidden, and the player's tutorial checks,
		/// talking state and cull-type checks are restored along with the main HUD. It does not
		/// destroy option buttons or drop m_conversation; ClearConversation does that.
		/// </summary>
		public void StopCurrentConversation()
		{
			if (m_convoTarget != null)
			{
				m_convoTarget.StopBehaviorState(Assets.Engine.Enums.CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_TALKING);
				CMD5_ModelController mc = m_convoTarget.GetModelController();
				if (mc != null)
					mc.resetAngle();
				// Undoes the SetConvoHud(this) registration made in startConversation.
				m_convoTarget.SetConvoHud(null);
			}
			m_convoTarget = null;
			m_pnlQuestPreviewObject.SetActive(false);
			this.gameObject.SetActive(false);
			this.bShowWindow = false;
			// Every player-side step is skipped when no player exists, so this can run during
			// teardown.
			if (m_game.GetPlayer() != null)
			{
				m_game.GetPlayer().TutorialManager.RecheckRequired();
				m_game.GetPlayer().StopTalking();
				if (m_game.GetPlayer().GetModelBase() != null)
					m_game.GetPlayer().GetModelBase().AllowToCheckCullType();
			}
			if ((CGame.GameHUD != null))
			{
				CGame.GameHUD.showHud(true);
			}
		}

		/// <summary>
		/// Lets other screens hide or restore the panel without losing the conversation; does
		/// nothing while no conversation is marked visible.
		/// </summary>
		public void EnableConversationIfActive(bool enable)
		{
			if (this.bShowWindow)
			{
				gameObject.SetActive(enable);
			}
		}

		/// <summary>
		/// A negative id, a load failure or an empty start line all end in ClearConversation with
		/// bShowWindow false. The player's class name goes to LoadFromFile so the file can be read
		/// for that class.
		/// </summary>
		public void LoadConversation(int conversation_id)
		{
			this.m_conversation = null;
			this.currentLine = null;
			if (conversation_id >= 0)
			{
				// Stays false when the lookup returns a type that is neither Static nor Dynamic,
				// so such ids fall through to ClearConversation.
				bool passedFilenameCheck = false;

				// Get player data and calculate class name;
				CCharacterData data = m_game.GetPlayer().CharacterData;
				string className = m_game.m_controller.GetClassNameManager().GetClassNameForType(data.GetClassType());

				switch (m_game.m_controller.getConversationType(conversation_id))
				{
					case CConversation_Lookup.ConversationType.Static:
						string staticFilename = m_game.m_controller.getConversationFilename(conversation_id);
						m_conversation = new StaticConversation(m_game.m_controller.m_networkManager);
						passedFilenameCheck = m_conversation.LoadFromFile(staticFilename, className);
						break;
					case CConversation_Lookup.ConversationType.Dynamic:
						string dynamicFilename = m_game.m_controller.getConversationFilename(conversation_id);
						m_conversation = new BountyBoardConversation(m_game.m_controller.m_networkManager, m_game.m_controller.StringManager);
						passedFilenameCheck = m_conversation.LoadFromFile(dynamicFilename, className);
						break;
				}

				if (passedFilenameCheck && (m_conversation != null))
				{
					// m_conversation.Line and currentLine start on the same line;
					// SetConvoVariables reads currentLine back from m_conversation.Line, so both
					// must agree.
					ConvoLine convoStart = GetFirstLine();
					this.m_conversation.Line = convoStart;
					this.currentLine = convoStart;
					if (currentLine != null)
					{
						//remove from last to first as removing from the first would break the running loop after list changes
						for (int i = currentLine.options.Count - 1; i >= 0; i--)
						{
							var option = currentLine.options[i];
							bool passedChecks = true;
							// An option is kept only if every one of its conditions passes, and
							// checking stops at the first failure. An option with no conditions is
							// always kept. Example: "HAS_COINS 50" with 30 coins fails, and the
							// option is removed.
							for (int q = 0; q < option.choiceConditions.Count; q++)
							{
								passedChecks = checkCondition(option.choiceConditions[q]);
								if (passedChecks)
									CUtilities.logDebug("PASSED Choice Condition " + option.choiceConditions[q]);
								else
								{
									CUtilities.logDebug("FAILED Choice Condition " + option.choiceConditions[q]);
									break;
								}
							}
							if (!passedChecks)
							{
								currentLine.options.RemoveAt(i);
							}
						}

						this.bShowWindow = true;
						// bShowWindow is still set outside the Running screen, so
						// EnableConversationIfActive can reveal the panel later.
						if (this.m_game.m_activeScreen == CGame.GameScreen.Running)
						{
							this.gameObject.SetActive(true);
						}
						SetMarkers(true);
						SetConvoVariables();
						SetTextHeight();
					}
					else
					{
						this.bShowWindow = false;
						ClearConversation();
					}
				}
				else
				{
					this.bShowWindow = false;
					ClearConversation();
				}

				if (m_game.GetPlayer() != null)
				{
					m_game.GetPlayer().TutorialManager.RecheckRequired();
				}
			}
			else
			{
				this.bShowWindow = false;
				ClearConversation();
			}

			m_OpenTokenVendorID = -1;
		}

		/// <summary>
		/// Sets up only the camera pan and the NPC link; the conversation itself comes from
		/// LoadConversation.
		/// </summary>
		public void startConversation(CNonPlayerCharacter convoTarget)
		{
			bShowWindow = true;
			m_panningToConversation = true;

			m_convoTarget = convoTarget;
			m_convoTarget.SetConvoHud(this);
			
			CMD5_ModelController mc = m_convoTarget.GetModelController();
			// Without a model controller, scale stays 1 and the NPC's own position is used for
			// both points.
			float scale = 1f;
			if (mc != null)
				scale = mc.m_scale;

			// Raises both points by 1.4 × scale, e.g. 2.8 units for a scale-2 model, so the camera
			// aims near head height instead of at the feet.
			Vector3 centreCorrection = new Vector3(0, 1.4f * scale, 0);
			// The player point takes the NPC's height, so the direction vector between the two
			// points is purely horizontal.
			Vector3 playerPos = new Vector3(m_game.m_xpos, convoTarget.GetPos().y, m_game.m_zpos) + centreCorrection;
			Vector3 targetPos = convoTarget.GetPos() + centreCorrection;
			if (mc != null)
			{
				playerPos = new Vector3(m_game.m_xpos, mc.m_pos.y, m_game.m_zpos) + centreCorrection;
				targetPos = mc.m_pos + centreCorrection;
			}
			
			//Find the direction
			Vector3 diffVect = targetPos - playerPos;

			//work out where to pan to
			Vector3 offset = diffVect.normalized * (scale + 1f);
			// The cross product with up is horizontal and perpendicular to the approach. Scaled by
			// 0.4, it shifts the camera to one side. With scale 1, offset has length 2 and the
			// sideways shift is 0.8.
			Vector3 cross = Vector3.Cross(offset, new Vector3(0, 1, 0));
			cross *= 0.4f;

			// The camera stops (scale + 1) units short of the NPC along the approach line, moved
			// sideways by the cross vector.
			targetPos = targetPos - offset - cross;

			// Yaw in degrees that faces the NPC. diffVect (0,0,-1) gives atan2(0,1) = 0, so 180;
			// diffVect (1,0,0) gives atan2(1,0) = 90°, so 90.
			float mobYangle = (float)(180 - (Math.Atan2(diffVect.x, -diffVect.z) * 180 / Math.PI));

			//Make the shortest panning path
			while ((mobYangle - m_game.m_yangle) > 180)
				mobYangle = mobYangle - 360;
			// Wraps the target yaw to within 180 degrees of the current yaw so the pan turns the
			// short way. Example: current 10 and target 350 gives a difference of 340, so the
			// target becomes -10, a 20-degree turn.
			while ((mobYangle - m_game.m_yangle) < -180)
				mobYangle = mobYangle + 360;

			// The pan starts from the camera holder's current position, pitch and m_yangle and
			// ends at targetPos with pitch 5 and yaw mobYangle. Its times are NetTime.Now and half
			// a second later.
			this.m_conversationPan = new CPan(m_game.m_gameCameraHolder.position, targetPos, m_game.m_gameCameraHolder.localEulerAngles.x, m_game.m_yangle, 5f, mobYangle, NetTime.Now, (NetTime.Now + 0.5f));
		}

		/// <summary>
		/// Only the false branch does anything: it clears m_optionMarkers.
		/// </summary>
		private void SetMarkers(bool in_set)
		{
			if (in_set)
			{
			}
			else
				m_optionMarkers.Clear();

		}
		private void SetTextHeight()
		{
		}

		/// <summary>
		/// Changes the text of the first option, across all lines, whose dynTag equals the tag. If
		/// that option's button exists, its label updates at once. Later matches are left alone,
		/// and nothing happens without a conversation.
		/// </summary>
		public void SetChoiceByDynTag(string tag, string newValue)
		{
			if (m_conversation == null)
				return;

			foreach (var line in m_conversation.ConvoLines)
			{
				foreach (var option in line.options)
				{
					if (option.dynTag == tag)
					{
						option.choiceText = newValue;
						if (option.mLabel != null)
							option.mLabel.text = newValue;
						return;
					}
				}
			}
		}

		/// <summary>
		/// Destroys the current buttons but leaves the options' mLabel references in place;
		/// SetConvoVariables overwrites them for the new line.
		/// </summary>
		public void ClearOldConvoVariables()
		{
			for (int j = 0; j < m_OptionButtons.Count; j++)
			{
				Destroy(m_OptionButtons[j]);
			}
			m_OptionButtons.Clear();
		}

		/// <summary>
		/// Requires a non-null current line: it comes from m_conversation.Line when a conversation
		/// exists, otherwise from the existing currentLine.
		/// </summary>
		public void SetConvoVariables()
		{
			if (m_conversation != null)
			{
				currentLine = m_conversation.Line;
			}

			ParseLineText(currentLine.lineText);
			int convoCount = currentLine.options.Count;
			if (convoCount == 1)
				convoCount = 0;
			
			m_ConversationText.text = m_currentLineText;

			// Old buttons go before new ones are added, so m_OptionButtons indexes start at 0 and
			// match the options list.
			ClearOldConvoVariables();

			//Create the buttons for the choices
			for (int i = 0; i < currentLine.options.Count; i++)
			{
				bool isQuestStep = false;

				GameObject buttonPrefab = (GameObject)GameObject.Instantiate(conversationOptionPrefab);
				buttonPrefab.transform.parent = m_objConversationContainer.transform;
				// Stacks options 27 units apart, with the last one at y -122. With 3 options, i=0
				// sits at -68, i=1 at -95 and i=2 at -122, so the first option is on top.
				buttonPrefab.transform.localPosition = new Vector3(10, ((currentLine.options.Count - i - 1) * 27) - 122, 0);
				buttonPrefab.transform.localScale = new Vector3(1, 1, 1);

				UILabel f_label = CUtilities.RecursiveFind(buttonPrefab, "btnConversationOptionLabel").GetComponent<UILabel>();
				f_label.color = Color.green;

				UISprite f_labelIcon = buttonPrefab.transform.Find("symbol").gameObject.GetComponent<UISprite>();

				UISprite f_helpIcon = buttonPrefab.transform.Find("helpSprite").gameObject.GetComponent<UISprite>();

				UIButton button = buttonPrefab.GetComponent<UIButton>();
				// Every button calls the same handler; ButtonPressed finds which one was clicked
				// by comparing UIButton.current against m_OptionButtons.
				EventDelegate.Add(button.onClick, ButtonPressed);
						
				string fText = currentLine.options[i].choiceText;

				// Only the first matching tag is handled, and Substring removes exactly that tag's
				// length. Example: "[BB]Show bounties" shows the bounty-board icon with "Show
				// bounties". [Q] and [Y] mark the option as a quest step for the preview panel.
				if (fText.StartsWith("[Q]"))
				{
					f_labelIcon.spriteName = "conv_icon_quest";
					fText = fText.Substring(3);
					isQuestStep = true;
					previewButtonIndex = i;
					previewChoiceText = fText;
					Debug.Log("Preview choice text: " + previewChoiceText);
				}
				else if (fText.StartsWith("[BB]"))
				{
					f_labelIcon.spriteName = "conv_icon_bountyboard";
					fText = fText.Substring(4);
				}
				else if (fText.StartsWith("[GMB]"))
				{
					f_labelIcon.spriteName = "conv_icon_getmorebounties";
					fText = fText.Substring(5);
				}
				else if (fText.StartsWith("[Y]"))
				{
					f_labelIcon.spriteName = "conv_icon_tick";
					fText = fText.Substring(3);
					previewChoiceText = fText;
					Debug.Log("Preview choice text: " + previewChoiceText);
					isQuestStep = true;
				}
				else if (fText.StartsWith("[N]"))
				{
					f_labelIcon.spriteName = "conv_icon_cross";
					fText = fText.Substring(3);
				}
				else if (fText.StartsWith("[S]"))
				{
					f_labelIcon.spriteName = "conv_icon_coins";
					fText = fText.Substring(3);
				}
				else if (fText.StartsWith("[X]"))
				{
					f_labelIcon.spriteName = "conv_icon_exit";
					fText = fText.Substring(3);
				}
				else if (fText.StartsWith("[T]"))
				{
					f_labelIcon.spriteName = "conv_icon_mortar";
					fText = fText.Substring(3);
				}
				else if (fText.StartsWith("[C]"))
				{
					f_labelIcon.spriteName = "conv_icon_tquest";
					fText = fText.Substring(3);
				}
				else if (fText.StartsWith("[I]"))
				{
					f_labelIcon.spriteName = "conv_icon_info";
					fText = fText.Substring(3);
				}
				else if (fText.StartsWith("[M]"))
				{
					f_labelIcon.spriteName = "conv_icon_mail";
					fText = fText.Substring(3);
				}
				else
				{
					f_labelIcon.enabled = false;
					Vector3 currentPos = f_label.transform.localPosition;
					// An untagged option hides its icon and moves the label left to the icon's
					// left edge. An icon at x 20 with width 16 puts the label at 12.
					float newpos = f_labelIcon.transform.localPosition.x - (f_labelIcon.width / 2);
					f_label.transform.localPosition = new Vector3(newpos, currentPos.y, currentPos.z);
				}

				//Add a help icon to conversation commands to let the player know that something useful might happen
				if (fText.Contains("[H]"))
				{
					f_helpIcon.enabled = true;
					fText = fText.Replace("[H]", "");
				}
				else
				{
					f_helpIcon.enabled = false;
				}

				// Substitutions run after the tags are stripped, so tag text never reaches
				// DoSubstitutions.
				f_label.text = DoSubstitutions(fText);
				m_OptionButtons.Add(buttonPrefab);

				// Keeping the label on the option lets SetChoiceByDynTag update the visible text
				// and lets ClearConversation drop the reference.
				currentLine.options[i].mLabel = f_label;

				if (isQuestStep)
				{
					// Runs right after previewChoiceText was set from this option, so the preview
					// search looks for this option's text.
					CreateQuestPreviewPanel();
				}
			}
		}

		/// <summary>
		/// Destroys the buttons, unlinks every option label and forgets the conversation and its
		/// current line. It does not hide the panel; StopCurrentConversation does that.
		/// </summary>
		private void ClearConversation()
		{
			for (int i = 0; i < m_OptionButtons.Count; i++)
			{
				Destroy(m_OptionButtons[i]);
			}

			if (m_conversation != null)
			{
				foreach (var line in m_conversation.ConvoLines)
				{
					foreach (var option in line.options)
					{
						option.mLabel = null;
					}
				}
			}

			m_OptionButtons.Clear();
			m_conversation = null;
			SetMarkers(false);
			currentLine = null;
			CUtilities.logDebug("ConversationHUD cleared");
		}

		/// <summary>
		/// Stores the substituted line text that SetConvoVariables copies into m_ConversationText.
		/// </summary>
		private void ParseLineText(string in_line)
		{
			m_currentLineText = in_line;
			m_currentLineText = DoSubstitutions( in_line );
		}

		/// <summary>
		/// Fixed tokens are replaced first, then the conversation parser's substitutions in list
		/// order, so tokens inside a parser replacement are not expanded. Reading ConvoParser needs
		/// m_conversation set whenever player data exists.
		/// </summary>
		public string DoSubstitutions(string sourceString)
		{
			CCharacterData data = m_game.GetPlayer().CharacterData;
			if (data != null)
			{
				sourceString = CheckForReplace(sourceString, "[NAME]", data.GetName());

				sourceString = CheckForReplace(sourceString, "[RACE]", m_game.m_controller.GetClassNameManager().GetRaceNameForType(data.GetRaceType()));
				sourceString = CheckForReplace(sourceString, "[CLASS]", m_game.m_controller.GetClassNameManager().GetClassNameForType(data.GetClassType()));

				if (this.m_conversation.ConvoParser != null)
				{
					for (int i = 0; i < this.m_conversation.ConvoParser.m_StringSubs.Count; i++)
					{
						sourceString = CheckForReplace(sourceString, this.m_conversation.ConvoParser.m_StringSubs[i].m_originalString, this.m_conversation.ConvoParser.m_StringSubs[i].m_replacementString);
					}
				}
			}
			else
			{
				CUtilities.logDebug("Conversation Parsing: No player data found!");
			}

			return sourceString;
		}

		/// <summary>
		/// Matching is case-insensitive because both strings are upper-cased. Example: "Hello
		/// [name]" with find "[NAME]" and replacement "Ann" gives "Hello Ann". After each
		/// replacement, the search resumes after the inserted text, so a replacement containing the
		/// find string is not matched again.
		/// </summary>
		private string CheckForReplace(string sourceString, string findString, string replaceString)
		{
			for (int check_pos = sourceString.ToUpper().IndexOf(findString.ToUpper()); check_pos > -1; check_pos = sourceString.ToUpper().IndexOf(findString.ToUpper(), check_pos))
			{
				sourceString = sourceString.Substring(0, check_pos) + replaceString + sourceString.Substring(check_pos + findString.Length);
				check_pos += (replaceString ?? string.Empty).Length;
			}
			return sourceString;
		}

		/// <summary>
		/// Start points are tried in list order. The first whose conditions all pass (or that has
		/// none) supplies the line through its startGoto tag. If none passes, the conversation's
		/// first line is used.
		/// </summary>
		private ConvoLine GetFirstLine()
		{
			for (int j = 0; j < this.m_conversation.StartPoints.Count; j++)
			{
				ConvoStart startPoint = this.m_conversation.StartPoints[j];
				bool passedChecks = true;
				for (int k = 0; k < startPoint.startConditions.Count; k++)
				{
					passedChecks = checkCondition(startPoint.startConditions[k]);
					if (passedChecks)
						CUtilities.logDebug("PASS Check Start Point " + startPoint.startConditions[k]);
					else
					{
						CUtilities.logDebug("FAIL Check Start Point " + startPoint.startConditions[k]);
						break;
					}
				}
				if (passedChecks)
				{
					return this.m_conversation.GetLineFromTag(startPoint.startGoto);
				}
			}
			return this.m_conversation.ConvoLines[0];
		}

		/// <summary>
		/// Determines whether the specified condition is true or not, for the current conversation
		/// </summary>
		
		private bool checkCondition(String conditionString)
		{
			QuestHolder qHolder = m_game.GetQuestHolder( );

			string[] paramList = conditionString.Split(' ');
			int paramCount = paramList.Length;

			string condition = paramList[0];

			// Condition checks for the Keychoice engine.
			if ( condition == "KEYCHOICE_MADE" )
			{
				if( paramCount < 2 )
				{
					CUtilities.logDebug("CV: Start error - KEYCHOICE_MADE needs 1 parameter: " + conditionString);
				}

				return true;
			}
			else if ( condition == "KEYCHOICE_RESULT" )
			{
				if( paramCount < 3 )
				{
					CUtilities.logDebug("CV: Start error - KEYCHOICE_RESULT needs 2 parameters: " + conditionString);
				}

				return true;
			}
			else if ( condition == "QUEST_AVAILABLE" )
			{
				if( paramCount < 2 )
				{
					CUtilities.logDebug("CV: Start error - QUEST_AVAILABLE needs 1 parameter: " + conditionString);
					return true;
				}

				// Only one quest id is read for QUEST_AVAILABLE; any further parameters are
				// ignored.
				int quest = Int32.Parse(paramList[1]);
				if (qHolder.IsAvailable(quest ))
				{
					return true;
				}
				return false;
			}
			else if( condition == "QUEST_NOT_AVAILABLE" )
			{
				if( paramCount < 2 )
				{
					CUtilities.logDebug("CV: Start error - QUEST_AVAILABLE needs 1 parameter: " + conditionString);
					return true;
				}

				// Passes if any listed quest is unavailable, e.g. "QUEST_NOT_AVAILABLE 3 4" passes
				// when either 3 or 4 is not available.
				for( int i = 1; i < paramCount; i++ )
				{
					int quest = Int32.Parse(paramList[i]);
					if (!qHolder.IsAvailable(quest))
					{
						return true;
					}
				}

				return false;
			}
			else if( condition == "QUEST_NOT_YET_AVAILABLE" )
			{
				if( paramCount < 2 )
				{
					CUtilities.logDebug("CV: Start error - QUEST_NOT_YET_AVAILABLE needs 1 parameter: " + conditionString);
					return true;
				}		

				for( int i = 1; i < paramCount; i++ )
				{
					int quest = Int32.Parse(paramList[i]);
					if (qHolder.IsNotYetAvailable(quest))
					{
						return true;
					}
				}

				return false;
			}
			else if ( condition == "QUEST_COMPLETE" )
			{
				if( paramCount < 2 )
				{
					CUtilities.logDebug("CV: Start error - QUEST_COMPLETE needs 1 parameter: " + conditionString);
					return true;
				}		

				for( int i = 1; i < paramCount; i++ )
				{
					int quest = Int32.Parse(paramList[i]);
					if (qHolder.IsCompleted(quest ))
					{
						return true;
					}
				}
				return false;
			}
			else if ( condition == "QUEST_NOT_COMPLETE" )
			{
				if( paramCount < 2 )
				{
					CUtilities.logDebug("CV: Start error - QUEST_COMPLETE needs 1 parameter: " + conditionString);
					return true;
				}		

				for( int i = 1; i < paramCount; i++ )
				{
					int quest = Int32.Parse(paramList[i]);
					if (!qHolder.IsCompleted(quest ))
					{
						return true;
					}
				}
				return false;
			}
			else if ( condition == "HAVE_ITEM" )
			{
				if( paramCount < 3 )
				{
					CUtilities.logDebug("CV: Start error - HAVE_ITEM needs 2 parameter: " + conditionString);
					return true;
				}		

				// Format is HAVE_ITEM type count, with an inclusive count: "HAVE_ITEM 12 3" passes
				// when holding 3 or more.
				if (m_game.m_playersInvent.getInventoryCount(Int32.Parse( paramList[1] ) ) >= Int32.Parse( paramList[2] ) )
				{
					return true;
				}

				return false;
			}
			else if ( condition == "NOT_HAVE_ITEM" )
			{
				if( paramCount < 3 )
				{
					CUtilities.logDebug("CV: Start error - HAVE_ITEM needs 2 parameter: " + conditionString);
					return true;
				}		

				// The inverse of HAVE_ITEM: passes only when strictly fewer than the count are
				// held.
				if (m_game.m_playersInvent.getInventoryCount(Int32.Parse( paramList[1] ) ) < Int32.Parse( paramList[2] ) )
				{
					return true;
				}

				return false;
			}
			else if ( condition == "HAS_COINS" )
			{
				if( paramCount < 2 )
				{
					CUtilities.logDebug("CV: Start error - HAS_COINS needs 1 parameter: " + conditionString);
					return true;
				}		

				// Compares the coin count from the player's character inventory, inclusive.
				int coins = m_game.GetPlayer().CharacterData.GetInventory().getCoins();
				if (coins >= Int32.Parse( paramList[1] ) )
				{
					return true;
				}
				return false;
			}
			else if ( condition == "NOT_HAS_COINS" )
			{
				if( paramCount < 2 )
				{
					CUtilities.logDebug("CV: Start error - HAS_COINS needs 1 parameter: " + conditionString);
					return true;
				}		

				int coins = m_game.GetPlayer().CharacterData.GetInventory().getCoins();
				if (coins < Int32.Parse( paramList[1] ) )
				{
					return true;
				}
				return false;
			}
			else if ( condition == "CLASS" )
			{
				if( paramCount < 1 )
				{
					CUtilities.logDebug("CV: Start error - CLASS needs at least 1 parameter: " + conditionString);
					return true;
				}		

				// This does not take into account players with multiple classes; only a single class.
				CLASS_TYPE playerClass = m_game.GetPlayer().CharacterData.GetClassType();
				// The class name is upper-cased and compared case-sensitively, so parameters must
				// be written upper-case. With no class listed, CLASS fails and NOT_CLASS passes.
				string playerClassString = m_game.m_controller.GetClassNameManager().GetClassNameForType(playerClass).ToUpper();

				bool correctClass = false;
				for( int i = 1; i < paramCount; i++ )
				{
					if( playerClassString.Equals( paramList[i] ) )
					{
						correctClass = true;
						break;
					}
				}

				if( correctClass )
				{
					return true;
				}

				return false;
			}
			else if ( condition == "NOT_CLASS" )
			{
				if( paramCount < 1 )
				{
					CUtilities.logDebug("CV: Start error - CLASS needs at least 1 parameter: " + conditionString);
					return true;
				}		

				// This does not take into account players with multiple classes; only a single class.
				CLASS_TYPE playerClass = m_game.GetPlayer().CharacterData.GetClassType();
				string playerClassString = m_game.m_controller.GetClassNameManager().GetClassNameForType(playerClass).ToUpper();

				bool correctClass = false;
				for( int i = 1; i < paramCount; i++ )
				{
					if( playerClassString.Equals( paramList[i] ) )
					{
						correctClass = true;
						break;
					}
				}

				if( !correctClass )
				{
					return true;
				}

				return false;
			}
			else if ( condition == "HAS_ABILITY" )
			{
				if( paramCount < 1 )
				{
					CUtilities.logDebug("CV: Start error - HAS_ABILITY needs at least 1 parameter: " + conditionString);
					return true;
				}

				bool hasAbility = true;

				// Every listed ability must be present; with no ids listed, the check passes.
				for( int i = 1; i < paramCount; i++ )
				{
					if( !m_game.GetPlayer().CharacterData.hasAbility( Int32.Parse( paramList[i] ) ) )
					{
						hasAbility = false;
					};
				}

				if( hasAbility )
				{
					return true;
				}

				return false;
			}
			else if ( condition == "NOT_HAS_ABILITY" )
			{
				if( paramCount < 1 )
				{
					CUtilities.logDebug("CV: Start error - HAS_ABILITY needs at least 1 parameter: " + conditionString);
					return true;
				}

				bool hasAbility = true;

				// Passes when at least one listed ability is missing; with no ids listed, it
				// fails.
				for( int i = 1; i < paramCount; i++ )
				{
					if( !m_game.GetPlayer().CharacterData.hasAbility( Int32.Parse( paramList[i] ) ) )
					{
						hasAbility = false;
					};
				}

				if( !hasAbility )
				{
					return true;
				}

				return false;
			}
			else if ( condition == "LEVEL_GREATER_THAN" )
			{
				if( paramCount < 2 )
				{
					CUtilities.logDebug("CV: Start error - LEVEL_GREATER_THAN needs at least 1 parameter: " + conditionString);
					return true;
				}
				int level = Int32.Parse( paramList[1] );

				bool isGreater = false;

				// Strict comparison: LEVEL_GREATER_THAN 10 fails at level 10.
				if( m_game.GetPlayer().GetLevel( ) > level )
				{
					isGreater = true;
				}

				if( isGreater )
				{
					return true;
				}

				return false;
			}
			else if ( condition == "LEVEL_LESS_THAN" )
			{
				if( paramCount < 2 )
				{
					CUtilities.logDebug("CV: Start error - LEVEL_LESS_THAN needs at least 1 parameter: " + conditionString);
					return true;
				}
				int level = Int32.Parse( paramList[1] );

				bool isLess = false;

				if( m_game.GetPlayer().GetLevel( ) < level )
				{
					isLess = true;
				}

				if( isLess )
				{
					return true;
				}

				return false;
			}
			else if ( condition == "STAGE_AVAILABLE" )
			{
				if( paramCount < 3 )
				{
					CUtilities.logDebug("CV: Start error - STAGE_AVAILABLE needs 2 parameters: " + conditionString);
					return true;
				}		

				// Parameters are read as quest/stage pairs, and integer division drops an unpaired
				// last value. "STAGE_AVAILABLE 5 1 6 2" checks (5,1) then (6,2), and either one
				// passing is enough.
				for( int i = 0; i < ( ( paramCount - 1 ) / 2 ); i++ )
				{
					int quest = Int32.Parse( paramList[ 1 + i * 2 ] );
					int stage = Int32.Parse( paramList[ 2 + i * 2 ] );
					if( qHolder.IsStageAvailable(quest, stage ) )
					{
						return true;
					}
				}
				return false;
			}
			else if ( condition == "STAGE_NOT_AVAILABLE" )
			{
				if( paramCount < 3 )
				{
					CUtilities.logDebug("CV: Start error - STAGE_AVAILABLE needs 2 parameters:" + conditionString);
					return true;
				}		

				for( int i = 0; i < ( ( paramCount - 1 ) / 2 ); i++ )
				{
					int quest = Int32.Parse( paramList[ 1 + i * 2 ] );
					int stage = Int32.Parse( paramList[ 2 + i * 2 ] );
					if( !qHolder.IsStageAvailable(quest, stage ) )
					{
						return true;
					}
				}
				return false;
			}
			else if ( condition == "STAGE_COMPLETE" )
			{
				if( paramCount < 3 )
				{
					CUtilities.logDebug("CV: Start error - STAGE_COMPLETE needs 2 parameters:" + conditionString);
					return true;
				}		

				for( int i = 0; i < ( ( paramCount - 1 ) / 2 ); i++ )
				{
					int quest = Int32.Parse( paramList[ 1 + i * 2 ] );
					int stage = Int32.Parse( paramList[ 2 + i * 2 ] );
					if( qHolder.IsStageComplete(quest, stage ) )
					{
						return true;
					}
				}
				return false;
			}
			else if ( condition == "STAGE_NOT_COMPLETE" )
			{
				if( paramCount < 3 )
				{
					CUtilities.logDebug("CV: Start error - STAGE_COMPLETE needs 2 parameters: " + conditionString);
					return true;
				}		

				for( int i = 0; i < ( ( paramCount - 1 ) / 2 ); i++ )
				{
					int quest = Int32.Parse( paramList[ 1 + i * 2 ] );
					int stage = Int32.Parse( paramList[ 2 + i * 2 ] );
					if( !qHolder.IsStageComplete(quest, stage ) )
					{
						return true;
					}
				}
				return false;
			}
			else if ( condition == "QUEST_CURRENT" )
			{
				if( paramCount < 2 ) {
					CUtilities.logDebug( "CV: Start error - QUEST_CURRENT needs 1 parameter, received " + conditionString );
					return true;
				}

				//scan for quest
				for( int i = 1; i < paramCount; i++ )
				{
					int quest = Int32.Parse(paramList[i]);
					// A quest counts as current when the quest holder returns an entry for it.
					if( qHolder.GetQuest(quest) != null )
					{
						return true;
					}
				}
				return false;
			}
			else if ( condition == "QUEST_NOT_CURRENT" )
			{
				if( paramCount < 2 ) {
					CUtilities.logDebug( "CV: Start error - QUEST_CURRENT needs 1 parameter, received " + conditionString );
					return true;
				}

				//scan for quest
				for( int i = 1; i < paramCount; i++ )
				{
					int quest = Int32.Parse(paramList[i]);
					if( qHolder.GetQuest(quest) == null )
					{
						return true;
					}
				}
				return false;
			}
	        else if ( condition == "QUEST_DROP" )
		    {
			    if( paramCount < 2 )
			    {
				    CUtilities.logDebug( "CV: Start error - QUEST_CURRENT needs 1 parameter, received " + conditionString );
				    return true;
			    }

			    //scan for quest
			    for( int i = 1; i < paramCount; i++ )
			    {
				    int questNo = Int32.Parse( paramList[i] );

				    // Same test as QUEST_NOT_CURRENT: passes when any listed quest has no entry in
				    // the holder.
				    if( qHolder.GetQuest( questNo ) == null )
				    {
					    return true;
				    }
			    }
			    return false;
	        }
			return true;
		}

		/// <summary>
		/// While a pan is running, copies its current position to the camera holder. The rotation
		/// is yaw about world up times pitch about right, so pitch applies in the yawed frame.
		/// Panning stops once CPan.update returns true.
		/// </summary>
		public void update()
		{
			if(m_panningToConversation)
			{
				bool ret = m_conversationPan.update();

				m_game.m_gameCameraHolder.position = m_conversationPan.m_CurrentPanPos;
				    
				Quaternion q1 = Quaternion.AngleAxis(m_conversationPan.m_CurrentPanYAngle, Vector3.up);
				Quaternion q2 = Quaternion.AngleAxis(m_conversationPan.m_CurrentPanXAngle, Vector3.right);

				m_game.m_gameCameraHolder.localRotation = q1 * q2;

				m_panningToConversation = !ret;
			}
	    }

		/// <summary>
		/// Needs a prior startConversation, since it reads the pan that call creates.
		/// </summary>
		public float getEndPanAngle()
		{
			return m_conversationPan.m_EndPanYAngle;
		}

		/// <summary>
		/// A click that matches no option button ends the conversation. Otherwise the chosen
		/// option's actions run in listed order before Respond picks the next line.
		/// </summary>
		public void ButtonPressed()
		{
			//First find the button
			int buttonPos = -1;
			for (int i = 0; i < m_OptionButtons.Count; i++)
			{
				if (m_OptionButtons[i] == UIButton.current.gameObject )
				{
					buttonPos = i;
					break;
				}
			}

			if (buttonPos == -1)
			{
				StopCurrentConversation(); // Exit
				return;
			}

			//Do the actions
			for (int i = 0; i < currentLine.options[buttonPos].choiceActions.Count; i++)
			{
				ParseChoiceAction(currentLine.options[buttonPos].choiceActions[i]);
			}

			// buttonPos indexes the filtered options list, which matches what the player saw
			// because the buttons were built from that same list.
			this.currentLine = m_conversation.Respond(buttonPos);

			if (currentLine != null)
			{
				//remove from last to first as removing from the first will break the running loop after list changes
				for ( int i = currentLine.options.Count - 1; i >= 0; i-- )
				{
					ConvoOption option = currentLine.options[i];

					bool passedChecks = true;
					for( int q = 0; q < option.choiceConditions.Count; q++ )
					{
						passedChecks = checkCondition(option.choiceConditions[q]);
						if (passedChecks)
							CUtilities.logDebug("PASSED Choice Condition " + option.choiceConditions[q]);
						else
						{
							CUtilities.logDebug("FAILED Choice Condition " + option.choiceConditions[q]);
							break;
						}
					}

					if(!passedChecks)
					{
						currentLine.options.RemoveAt(i);
					}
				}
			}

			CUtilities.logDebug("Clicked HUD option: " + buttonPos);

			// A null line from the conversation ends it: options are cleared, the action button is
			// released and the NPC and player stop talking.
			if (this.m_conversation.Line == null)
			{
				this.bShowWindow = false;
				ClearConversation();
				CGame.GameHUD.m_actionButton.ActionInUse(false);
				CUtilities.logDebug("Exit Convo!");
				StopCurrentConversation();
			}
			else
			{
				ParseLineText(currentLine.lineText);
				SetConvoVariables();
				SetTextHeight();
			}
		}

		/// <summary>
		/// Scans every option of every line for text containing previewChoiceText. For each match
		/// whose first action is QUEST_ADD with a positive id, it requests a reward preview, so
		/// several matches can send several requests. It returns false as soon as a matching option
		/// has no actions.
		/// </summary>
		public bool CreateQuestPreviewPanel()
		{
			int questNo = -1;

			foreach (ConvoLine line in m_conversation.ConvoLines)
			{	
				foreach (ConvoOption option in  line.options)
				{
					if (option.choiceText.Contains(previewChoiceText))
					{
						if (option.choiceActions.Count <= 0)
						{
							return false;
						}
						string choiceString = option.choiceActions[0];
						
						string[] paramList = choiceString.Split(' ');
						int paramCount = paramList.Length;

						QuestHolder qHolder = m_game.GetQuestHolder();

						if (paramList[0] == "QUEST_ADD")
						{
							if (paramCount >= 2)
							{
								questNo = Int32.Parse(paramList[1]);
								if (questNo > 0)
								{
									m_game.m_controller.m_networkManager.requestQuestRewardPreview(questNo, false);
								}
								Debug.Log("QuestNo " + questNo);
							}
						}
					}
				} // choices
			} // lines

			return true;
		}

		/// <summary>
		/// Parameters are space-separated after the keyword. With too few, a message is logged and
		/// no action is taken. SHOP, BANK, TOKENVENDOR and MAIL switch screens and hide this panel
		/// but keep the conversation loaded. Keywords not listed here do nothing.
		/// </summary>
		private void ParseChoiceAction(string in_action)
		{
			string[] paramList = in_action.Split(' ');
			int paramCount = paramList.Length;

			QuestHolder qHolder = m_game.GetQuestHolder();

			bool turnOffHud = false;

			if (paramList[0] == "QUEST_ADD")
			{
				if (paramCount < 2)
				{
					CUtilities.logDebug("CV: Action error - QUEST_ADD needs 1 parameter, received " + (paramCount - 1));
				}
				else
				{
					int questNo = Int32.Parse(paramList[1]);

					// Returns at once, so QUEST_ADD never reaches the HUD hiding at the end.
					qHolder.RequestAddQuest(questNo);
					paramList = null;
					return;
				}
			}
			else if (paramList[0] == "DELETE_ITEM")
			{
				if (paramCount < 3)
				{
					CUtilities.logDebug("CV: Action error - DELETE_ITEM needs 2 parameter, received " + (paramCount - 1));
				}
				else
				{
					int type = Int32.Parse(paramList[1]);
					int amount = Int32.Parse(paramList[2]);

					// DELETE_ITEM type amount finds the player's item of that inventory type and
					// asks the server to delete that many.
					CItem item = m_game.m_playersInvent.GetItemOfInventoryIDType(type);

					if (item != null)
					{
						//Tell server to delete n items of type x
						m_game.m_controller.m_networkManager.sendDeleteNumberOfItem(item, amount);
					}
					else
					{
						CUtilities.logDebug("CV: Action error - Player does not have item " + type);
					}
				}
			}
			else if (paramList[0] == "SERVER_MESSAGE")
			{
				if (paramCount < 2)
				{
					CUtilities.logDebug("CV: Action error - DELETE_ITEM needs 1 parameter, received " + (paramCount - 1));
				}
				else
				{
					string message = paramList[1];

					m_game.m_controller.m_networkManager.ReqServerDynamicDataMessage(message);
				}
			}
			else if (paramList[0] == "TAKE_ITEM")
			{
				if (paramCount < 2)
				{
					CUtilities.logDebug("CV: Action error - TAKE_ITEM needs 1 parameter, received " + (paramCount - 1));
				}
				else
				{
					int type = Int32.Parse(paramList[1]);

					CItem item = m_game.m_playersInvent.GetItemOfInventoryIDType(type);

					if (item != null)
					{
						// TAKE_ITEM drops the whole item by its server inventory id.
						m_game.m_playersInvent.dropItemWithServerID(m_game, item.m_ServerInventoryID, true);
					}
					else
					{
						CUtilities.logDebug("CV: Action error - Player does not have item " + type);
					}
				}
			}
			else if (paramList[0] == "STAGE_COMPLETE")
			{
				if (paramCount < 3)
				{
					CUtilities.logDebug("CV: Start error - STAGE_COMPLETE needs 2 parameters, received " + (paramCount - 1));
				}
				else
				{
					int questNo = Int32.Parse(paramList[1]);
					int stage = Int32.Parse(paramList[2]);

					qHolder.RequestCompleteStage(questNo, stage);
				}
			}
			else if (paramList[0] == "SHOP")
			{
				if (paramCount < 2)
				{
					CUtilities.logDebug("CV: Action error - SHOP needs 1 parameter, received " + (paramCount - 1));
				}
				else
				{
					int shopDefID = Int32.Parse(paramList[1]);

					// The shop is set up for this HUD's m_npcID with the given shop definition
					// before the screen changes.
					CGame.Instance.CurrentShopData.SetUpForShop(m_npcID, shopDefID);
					CGame.Instance.setNextScreen(CGame.GameScreen.Shop);
					turnOffHud = true;
				}
			}
			else if (paramList[0] == "BANK")
			{
				CGame.Instance.setNextScreen(CGame.GameScreen.Bank);
				CGame.SwitchHUD.setSwitchMenuToActive(false);
				turnOffHud = true;
			}
			else if (paramList[0] == "TOKENVENDOR")
			{
				if (paramCount < 2)
				{
					CUtilities.logDebug("CV: Action error - TOKENVENDOR needs 1 parameter, received " + (paramCount - 1));
				}
				else
				{
					// The token vendor id stays readable from this HUD until the next
					// LoadConversation resets it.
					m_OpenTokenVendorID = Int32.Parse(paramList[1]);
					CGame.Instance.setNextScreen(CGame.GameScreen.TokenVendor);
					turnOffHud = true;
				}
			}
			else if (paramList[0] == "STAGE_DROPPED")
			{
				if (paramCount < 2)
				{
					CUtilities.logDebug("CV: Action error - TOKENVENDOR needs 1 parameter, received " + (paramCount - 1));
				}
				else
				{
					Debug.Log("Bounty dropping: " + Int32.Parse(paramList[1]));
					BountyBoard.SendDropBountyRequest(Int32.Parse(paramList[1]));
				}
			}
			else if (paramList[0] == "MAIL")
			{
				CGame.Instance.setNextScreen(CGame.GameScreen.MailInbox);
				turnOffHud = true;
			}
			else if (paramList[0] == "LEARN_ABILITY")
			{
				if (paramCount < 3)
				{
					CUtilities.logDebug("CV: Action error - LEARN_ABILITY needs 2 parameters, received " + (paramCount - 1));
				}
				else
				{
					m_game.m_controller.m_networkManager.requestLearnAbility(Int32.Parse(paramList[1]), Int32.Parse(paramList[2]));
				}
			}
			else if (paramList[0] == "KEYCHOICE")
			{
				if (paramCount < 2)
				{
					CUtilities.logDebug("CV: Action error - KEYCHOICE needs 1 parameter, received " + (paramCount - 1));
				}		
			}
			else if (paramList[0] == "BUY_ITEM")
			{
				if( paramCount > 1 )
				{
					// The conversation stops before the item shop opens; ButtonPressed still
					// continues afterwards and calls Respond on the same conversation.
					StopCurrentConversation();
					m_game.GetOpeningPageData().OpenItemShopSelectingItem(m_game, Int32.Parse(paramList[1]), -1, -1);
				}
			}
			else if (paramList[0] == " ")
			{
				CUtilities.logDebug("No such ChoiceAction found - " + in_action);
			}

			// Only the screen-changing actions set this, hiding the panel while bShowWindow stays
			// true.
			if (turnOffHud)
			{
				gameObject.SetActive(false);
			}
		}
	}
}
