/*
 * Runs the per-frame work of the game: it streams nearby mobs and other players in and out as full
 * characters, switches music between combat and area, drives the camera, reads touch, mouse and
 * keyboard movement, fades shadows and aims a directional light. Mobs and players are judged by a
 * scaled 2D squared distance, with one range for creating a full character and another for
 * destroying it. Joypad touches and WASD keys both end in processJoypad, which forwards to
 * ThePlayer.ProcessJoyPad and may re-run updateLighting. updateMobsAndPlayers resets the draw
 * counters that UpdatePCs increments and UpdateShadows compares against the draw settings. The
 * camera angles m_yangle and m_xangle and the zoom m_currentZoom are shared by updateCamera and
 * updateInput.
 */
using System;
using System.Collections.Generic;

using Assets.Engine.Enums;

using Lidgren.Network;

using UnityEngine;

internal partial class CGame : MonoBehaviour, IGameEventListener
{
	/// <summary>
	/// Recursive quadtree query that appends to the caller's list without clearing it. A node
	/// passes when its bounding circle overlaps the query circle, and then its whole pObjList is
	/// added with no per-object test. Children are visited only under a node that passed.
	/// </summary>
	private void getSpawnedItemsList(CQuadTreeNode node, List<CQuadTreeObject> newSpawnedItemsList, Vector2 centre, float range)
	{
		// Compares squared values, so no square root is taken. With range 10, node radius 5 and
		// centres 14 apart, 196 < 225 and the node is included. Circles that only touch fail the
		// strict test.
		if ((centre - node.m_boundingCircle.m_centre).sqrMagnitude < (range + node.m_boundingCircle.m_radius) * (range + node.m_boundingCircle.m_radius))
		{
			newSpawnedItemsList.AddRange(node.pObjList);
			// Visits up to four child slots and skips the null ones.
			for (int childIndex = 0; childIndex < 4; childIndex++)
			{
				if (node.pChild[childIndex] != null)
				{
					getSpawnedItemsList(node.pChild[childIndex], newSpawnedItemsList, centre, range);
				}
			}
		}
	}

	/// <summary>
	/// A four-way state machine around m_combatMusicTimer, which is reduced by m_gameTickTime.
	/// Combat music starts only after combat has lasted past the 20-unit timer, and area music
	/// returns only after the same time out of combat. For example, with a tick of 0.5 the timer
	/// reaches -0.5 on the 41st in-combat frame, and the music is queued on the next frame.
	/// </summary>
	private void UpdateMusic()
	{
		bool inCombat = false;
		// With no player, this counts as out of combat.
		if (ThePlayer != null)
		{
			inCombat = ThePlayer.IsInCombat();
		}
		if (!m_combatMusicPlaying && inCombat)
		{
			// The check comes before the decrement, so the switch happens one frame after the
			// timer goes negative.
			if (m_combatMusicTimer < 0d)
			{
				m_combatMusicPlaying = true;
				MusicInfo combatMusic = m_controller.GetMusicInfo(MusicSituation.Combat);
				EventManager.Instance.QueueEvent(m_controller.GetCHEvent(CelticHeroesEvent.PlayMusic, combatMusic));
				m_combatMusicTimer = 20d;
			}
			else
			{
				m_combatMusicTimer -= m_gameTickTime;
			}
		}
		else if (inCombat)
		{
			// Combat music is already playing, so the timer is held full and the later fade-out
			// starts from 20.
			m_combatMusicTimer = 20d;
		}
		else if (!inCombat && m_combatMusicPlaying)
		{
			m_combatMusicTimer -= m_gameTickTime;
			if (m_combatMusicTimer < 0d)
			{
				m_combatMusicPlaying = false;
				MusicInfo areaMusic = m_controller.GetMusicInfo(MusicSituation.Area);
				EventManager.Instance.QueueEvent(m_controller.GetCHEvent(CelticHeroesEvent.PlayMusic, areaMusic));
			}
		}
		else if (!inCombat && !m_combatMusicPlaying)
		{
			// Resets the timer so that each new combat waits the full delay again.
			m_combatMusicTimer = 20d;
		}
	}

	/// <summary>
	/// Acts only on a mob target, which it casts to CNonPlayerCharacter. LoadConversation receives
	/// the actor's conversation id, or -1 when there is no actor, and bShowWindow is read
	/// afterwards to learn whether a window opened.
	/// </summary>
	private void StartConversation()
	{
		CCharacter target = ThePlayer.GetCharacterTarget();
		if (target != null && target.GetCharacterType() == CHARACTER_TYPE.CHARACTER_TYPE_MOB)
		{
			CMD5_ModelController modelController = target.GetModelController();
			CNonPlayerCharacter npc = (CNonPlayerCharacter)target;
			CActor actor = npc.GetActor();
			if (actor != null)
			{
				ConversationHUD.LoadConversation(actor.m_conversation_id);
			}
			else
			{
				ConversationHUD.LoadConversation(-1);
			}
			if (ConversationHUD.bShowWindow)
			{
				ThePlayer.StopAttacking();
				ThePlayer.StopTalking();
				actor.ChangeAIState(CActor.AI_STATE.AI_STATE_TALK);
				ConversationHUD.startConversation(npc);
				if (m_activeScreen == GameScreen.Game)
				{
					GameHUD.showHud(false);
				}
				ConversationHUD.conversationTargetName.text = npc.CharacterData.GetName();
				// The talk behaviour state and m_npcID are set only when the model controller has
				// a Character.
				if (modelController.Character != null)
				{
					actor.ChangeAIState(CActor.AI_STATE.AI_STATE_TALK);
					npc.SetBehaviourState(CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_TALKING);
					ConversationHUD.m_npcID = npc.getMonsterID();
				}
				actor.ChangeAIState(CActor.AI_STATE.AI_STATE_TALK);
				GameObject playerRoot = ThePlayer.GetModelBase().m_rootObject;
				// Destroys every AudioSource component on the player's root object and then hides
				// the player while the conversation window is up.
				foreach (AudioSource audioSource in playerRoot.GetComponents<AudioSource>())
				{
					if (audioSource != null)
					{
						UnityEngine.Object.Destroy(audioSource);
					}
				}
				ThePlayer.Visible = false;
			}
			else
			{
				// No conversation window opened, but the player still stops attacking and talking.
				ThePlayer.StopAttacking();
				ThePlayer.StopTalking();
			}
		}
	}

	/// <summary>
	/// Call after changing the name or symbol settings. It pushes the current values to every full
	/// mob and other-player character, and it also recomputes the name size.
	/// </summary>
	internal void changedSettingsAffectingMobsAndPlayers()
	{
		bool showNames = m_controller.m_settings.GetShowNames();
		bool showSymbols = m_controller.m_settings.GetShowSymbols();
		for (int mobIndex = 0; mobIndex < m_theMobs.Count; mobIndex++)
		{
			m_theMobs[mobIndex].shouldDrawName(showNames);
			m_theMobs[mobIndex].changeNameSize();
			m_theMobs[mobIndex].shouldDrawOverheadSymbol(showSymbols);
		}
		for (int playerIndex = 0; playerIndex < m_otherPlayers.Count; playerIndex++)
		{
			m_otherPlayers[playerIndex].shouldDrawName(showNames);
			m_otherPlayers[playerIndex].changeNameSize();
			m_otherPlayers[playerIndex].shouldDrawOverheadSymbol(showSymbols);
		}
	}

	/// <summary>
	/// Resets both draw counters, then runs streaming for every basic mob and PC against one
	/// position. After that it caps how many full mobs stay visible.
	/// </summary>
	private void updateMobsAndPlayers(Vector3 position, bool reset)
	{
		currentMobDrawCount = 0;
		currentPlayerDrawCount = 0;
		for (int mobIndex = 0; mobIndex < m_basicMobs.Count; mobIndex++)
		{
			UpdateMob(m_basicMobs[mobIndex], position, reset);
		}
		for (int playerIndex = 0; playerIndex < m_basicPCs.Count; playerIndex++)
		{
			UpdatePCs(m_basicPCs[playerIndex], position, reset);
		}
		for (int mobIndex = 0; mobIndex < m_theMobs.Count; mobIndex++)
		{
			// The check is strictly greater, so indices 0 through m_maxNPCDraw stay untouched.
			// With a setting of 20, the first 21 mobs keep their state and index 21 onward is
			// hidden.
			if (mobIndex > m_controller.m_settings.m_maxNPCDraw)
			{
				CNonPlayerCharacter mob = m_theMobs[mobIndex];
				if (mob.m_basicNPC.m_mobData != null && mob.m_basicNPC.m_mobData.m_visible)
				{
					mob.m_basicNPC.m_mobData.Visible = false;
				}
			}
		}
	}

	/// <summary>
	/// Multiplies the 2D squared distance by min(3/scale², 1). At a scale up to about 1.73 the
	/// factor is 1. At scale 3 it is 1/3, so a large character 10 units away counts as 33.3 instead
	/// of 100 and stays streamed in from farther away. A scale of 0 gives infinity, which Min turns
	/// into 1.
	/// </summary>
	private float GetModifiedDistanceSquared(Vector3 firstPosition, Vector3 secondPosition, float scale)
	{
		float scaleFactor = Mathf.Min(3f / (scale * scale), 1f);
		return C3DMath.Magnitude2DSquared(firstPosition - secondPosition) * scaleFactor;
	}

	private void UpdatePCs(CBasicPC basicPC, Vector3 checkPosition, bool reset)
	{
		// The distance is stored on the basic PC so that other code can read it without
		// recomputing.
		float distance = GetModifiedDistanceSquared(basicPC.m_position, checkPosition, basicPC.m_scale);
		basicPC.m_currentDistance = distance;
		// A full character is created below getNPCMinDestroyRange and destroyed above
		// getNPCMaxDestroyRange. A character whose distance falls between the two keeps its
		// current state.
		if (basicPC.m_visible && basicPC.m_FullCharacter == null && distance < getNPCMinDestroyRange())
		{
			// Until zone loading completes, nothing is created. The PC is queued in
			// m_playersToLoad only on a reset pass, which avoids queueing it again every frame.
			if (m_ZoneLoadingComplete)
			{
				COtherPlayerCharacter otherPlayer = CreateOtherPlayerCharacter(basicPC, CBGLoadingTask.Priority.Low);
				basicPC.m_FullCharacter = otherPlayer;
				// A newly created character counts toward this frame's draw total.
				currentPlayerDrawCount++;
			}
			else if (reset)
			{
				m_playersToLoad.Enqueue(basicPC);
			}
		}
		else if (basicPC.m_FullCharacter != null)
		{
			// A player the server marked invisible is destroyed at any distance.
			if (distance > getNPCMaxDestroyRange() || !basicPC.m_visible)
			{
				DestroyOtherPlayerCharacter(basicPC.m_serverID);
				basicPC.m_FullCharacter = null;
			}
			else if (distance < m_otherPlayerVisibleDistanceSQR && distance > 0.25 && currentPlayerDrawCount < m_controller.m_settings.m_maxPlayerDraw)
			{
				basicPC.m_FullCharacter.Visible = true;
				basicPC.m_FullCharacter.GetModelController().EnableFloatyLabel(true);
				currentPlayerDrawCount++;
			}
			else
			{
				basicPC.m_FullCharacter.Visible = false;
				basicPC.m_FullCharacter.GetModelController().EnableFloatyLabel(false);
			}
		}
	}

	/// <summary>
	/// Streams one basic mob in or out. Unlike players, mobs have no per-mob draw cap here; that
	/// cap is applied afterwards in updateMobsAndPlayers.
	/// </summary>
	private void UpdateMob(CBasicNPC basicMob, Vector3 checkPosition, bool reset)
	{
		if (basicMob.m_mobData == null)
		{
			// Without a full character, the position is estimated from server time before the
			// distance test.
			basicMob.updateEstimatedPosition(m_controller.m_networkManager.getServerTime());
			float distance = GetModifiedDistanceSquared(basicMob.m_position, checkPosition, basicMob.m_scale);
			basicMob.m_currentDistance = distance;
			if (distance < getNPCMinDestroyRange())
			{
				if (m_ZoneLoadingComplete)
				{
					CNonPlayerCharacter mob = CreateMob(basicMob, CBGLoadingTask.Priority.Low);
					// CreateMob can return null; m_mobData then stays null and creation is retried
					// on a later frame.
					if (mob == null)
					{
						return;
					}
					basicMob.m_mobData = mob;
					// Hands the new character the stored end position, direction and end time so
					// it carries on along the path already received.
					mob.SetDestination(basicMob.m_endPos, basicMob.m_direction, basicMob.m_endTime);
				}
				else if (reset)
				{
					// Queued only on a reset pass, as with players.
					m_mobsToLoad.Enqueue(basicMob);
				}
			}
		}
		else if (basicMob.m_mobData != null)
		{
			float distance = GetModifiedDistanceSquared(basicMob.m_position, checkPosition, basicMob.m_scale);
			basicMob.m_currentDistance = distance;
			if (distance > getNPCMaxDestroyRange())
			{
				DestroyMob(basicMob.m_serverID);
				basicMob.m_mobData = null;
			}
			else
			{
				// The same 0.25 lower bound as for players. Visible is written only when the value
				// changes.
				bool visible = distance < m_mobVisibleDistanceSQR && distance > 0.25;
				if (basicMob.m_mobData.m_visible != visible)
				{
					basicMob.m_mobData.Visible = visible;
				}
			}
		}
	}

	private void updateNPCs()
	{
		// The tick is narrowed to float once and shared by every mob's Update.
		float gameTick = (float)GetGameTick();
		for (int mobIndex = 0; mobIndex < m_theMobs.Count; mobIndex++)
		{
			m_theMobs[mobIndex].Update(this, gameTick);
		}
	}

	internal double GetGameTick()
	{
		return m_gameTickTime;
	}

	/// <summary>
	/// Returns early while loading, while a UI screen is open or while the on-screen keyboard is
	/// active. After that, an active camera pan takes priority, then the conversation camera, then
	/// manual control.
	/// </summary>
	private void updateCamera()
	{
		if (!m_loadComplete)
		{
			return;
		}
		if (uiScreenOpen())
		{
			return;
		}
		if (CController.onScreenKeyboard != null && CController.onScreenKeyboard.IsActive())
		{
			return;
		}
		bool chatPanelPressed = GameHUD != null && GameHUD.m_SwitchHud.m_bChatPanelPressed;
		if (m_activeCameraPan != null)
		{
			// update() returns true on the pan's last frame. That frame's pose is still applied
			// before the pan is dropped.
			bool panFinished = m_activeCameraPan.update();
			m_gameCameraHolder.position = m_activeCameraPan.m_CurrentPanPos;
			Quaternion panYaw = Quaternion.AngleAxis(m_activeCameraPan.m_CurrentPanYAngle, Vector3.up);
			Quaternion panPitch = Quaternion.AngleAxis(m_activeCameraPan.m_CurrentPanXAngle, Vector3.right);
			m_gameCameraHolder.localRotation = panYaw * panPitch;
			if (panFinished)
			{
				m_activeCameraPan = null;
			}
			draggingCamera = false;
		}
		else if (ConversationHUD.bShowWindow)
		{
			ConversationHUD.update();
			draggingCamera = false;
		}
		else
		{
			// Touches are tracked by finger ID because a touch's index in Input.touches can change
			// between frames. A result of -1 means the finger has lifted, so its state is cleared
			// here.
			int joypadTouch = -1;
			if (m_joypadDown)
			{
				joypadTouch = CUtilities.getTouchWithFingerID(m_joypadFingerID);
				if (joypadTouch == -1)
				{
					m_joypadFingerID = -1;
					m_joypadDown = false;
					// Movement stops and the compass knob is re-centred as soon as the joypad
					// finger lifts.
					ThePlayer.ProcessJoyPad(0f, 0f, 0f);
					GameHUD.m_compass.m_joypadOffset = Vector3.zero;
				}
			}
			int primaryTouch = -1;
			if (m_primaryTouchDown)
			{
				primaryTouch = CUtilities.getTouchWithFingerID(m_primaryTouchFingerID);
				if (primaryTouch == -1)
				{
					m_primaryTouchDown = false;
					m_dragDistance = 0f;
					m_primaryTouchFingerID = -1;
					draggingCamera = false;
				}
			}
			int secondaryTouch = -1;
			if (m_secondaryTouchDown)
			{
				secondaryTouch = CUtilities.getTouchWithFingerID(m_secondaryTouchFingerID);
				if (secondaryTouch == -1)
				{
					m_secondaryTouchDown = false;
					m_dragDistance = 0f;
					m_secondaryTouchFingerID = -1;
				}
			}
			// When the primary finger lifts but the secondary remains, the secondary becomes
			// primary so the drag continues with one finger.
			if (!m_primaryTouchDown && m_secondaryTouchDown)
			{
				m_primaryTouchDown = true;
				primaryTouch = secondaryTouch;
				m_primaryTouchFingerID = m_secondaryTouchFingerID;
				m_secondaryTouchDown = false;
				m_secondaryTouchFingerID = -1;
				secondaryTouch = -1;
			}
			if (!m_joypadDown)
			{
				// Looks for a free touch inside the compass circle, whose radius is half the image
				// width times m_uiScaling. The first match becomes the joypad, and its start point
				// is the centre for later deltas.
				for (int touchIndex = 0; touchIndex < Input.touchCount; touchIndex++)
				{
					Touch touch = Input.touches[touchIndex];
					if (touchIndex != primaryTouch && touchIndex != secondaryTouch)
					{
						Vector3 touchPosition = new Vector3(touch.position.x, touch.position.y, 0f);
						Vector3 compassCentre = GameHUD.m_compass.GetCenterPoint();
						if ((touchPosition - compassCentre).magnitude < GameHUD.m_compass.m_imgCompass.width * CController.m_uiScaling / 2f)
						{
							m_joypadTouchdownX = touch.position.x;
							m_joypadTouchdownY = touch.position.y;
							m_joypadDown = true;
							m_joypadFingerID = touch.fingerId;
							joypadTouch = touchIndex;
							break;
						}
					}
				}
			}
			if (m_joypadDown)
			{
				Vector2 joypadDelta = new Vector2(Input.touches[joypadTouch].position.x - m_joypadTouchdownX, Input.touches[joypadTouch].position.y - m_joypadTouchdownY);
				// A 60-pixel offset from the touchdown point gives 100%, so 30 pixels gives 50%.
				// Anything beyond 60 pixels is capped at 100.
				float percentage = 100f * (joypadDelta.magnitude / 60f);
				if (percentage > 0f)
				{
					if (percentage > 100f)
					{
						percentage = 100f;
					}
					joypadDelta.Normalize();
					Vector3 direction = new Vector3(joypadDelta.x, 0f, joypadDelta.y);
					// The knob is drawn out to at most a quarter of the compass image height in
					// the drag direction.
					GameHUD.m_compass.m_joypadOffset = joypadDelta * (percentage / 100f) * GameHUD.m_compass.m_imgCompass.height / 4f;
					// Each disabled joystick axis zeroes both the drawn knob component and the
					// matching world direction. Screen y maps to world z.
					if (!GameHUD.m_compass.JoystickPosXEnabled && GameHUD.m_compass.m_joypadOffset.x > 0f)
					{
						GameHUD.m_compass.m_joypadOffset.x = 0f;
						direction.x = 0f;
					}
					if (!GameHUD.m_compass.JoystickNegXEnabled && GameHUD.m_compass.m_joypadOffset.x < 0f)
					{
						GameHUD.m_compass.m_joypadOffset.x = 0f;
						direction.x = 0f;
					}
					if (!GameHUD.m_compass.JoystickPosYEnabled && GameHUD.m_compass.m_joypadOffset.y > 0f)
					{
						GameHUD.m_compass.m_joypadOffset.y = 0f;
						direction.z = 0f;
					}
					if (!GameHUD.m_compass.JoystickNegYEnabled && GameHUD.m_compass.m_joypadOffset.y < 0f)
					{
						GameHUD.m_compass.m_joypadOffset.y = 0f;
						direction.z = 0f;
					}
					if (!GameHUD.m_compass.JoystickEnabled)
					{
						GameHUD.m_compass.m_joypadOffset.y = 0f;
						GameHUD.m_compass.m_joypadOffset.x = 0f;
						direction.z = 0f;
						direction.x = 0f;
					}
					// Rotates the stick direction by the camera yaw so that pushing up moves the
					// player along the camera's forward direction.
					if (direction.magnitude > 0f)
					{
						direction.Normalize();
						Quaternion yawRotation = Quaternion.AngleAxis(m_yangle, Vector3.up);
						direction = yawRotation * direction;
						direction = processJoypad(percentage, direction);
					}
				}
			}
			float deltaX = 0f;
			float deltaY = 0f;
			if (!CUtilities.isMobile())
			{
				// On non-mobile platforms the camera turns while the right mouse button is held,
				// using raw pixel deltas. The old position is recorded every frame, so a new press
				// starts without a jump.
				if (Input.GetMouseButton(1) && Input.GetMouseButton(1))
				{
					deltaY = Input.mousePosition.y - m_oldMouseY;
					deltaX = Input.mousePosition.x - m_oldMouseX;
				}
				m_oldMouseY = Input.mousePosition.y;
				m_oldMouseX = Input.mousePosition.x;
			}
			else if (m_primaryTouchDown)
			{
				if (!m_secondaryTouchDown)
				{
					// The first frame of a one-finger drag only records the start point, so the
					// camera does not jump.
					if (!draggingCamera)
					{
						m_oldTouchX = Input.touches[primaryTouch].position.x;
						m_oldTouchY = Input.touches[primaryTouch].position.y;
						draggingCamera = true;
					}
					else
					{
						deltaX = Input.touches[primaryTouch].position.x - m_oldTouchX;
						deltaY = Input.touches[primaryTouch].position.y - m_oldTouchY;
						// Touch deltas are divided by the screen size and multiplied by 450.
						// Dragging across 10% of the screen width gives a deltaX of 45, at any
						// resolution.
						deltaX /= Screen.width;
						deltaY /= Screen.height;
						deltaX *= 450f;
						deltaY *= 450f;
						// Adds up the total finger movement for the current touch; it is reset to
						// zero when the touch ends.
						m_dragDistance += Math.Abs(deltaX) + Math.Abs(deltaY);
						m_oldTouchX = Input.touches[primaryTouch].position.x;
						m_oldTouchY = Input.touches[primaryTouch].position.y;
					}
				}
				else
				{
					float previousZoom = m_currentZoom;
					float pinchDistance = (Input.touches[secondaryTouch].position - Input.touches[primaryTouch].position).magnitude;
					if (pinchDistance != 0f)
					{
						// The zoom scales by old over new finger distance. Spreading from 200 to
						// 400 pixels halves the zoom and brings the camera closer.
						m_currentZoom = m_currentZoom * m_oldPinchDistance / pinchDistance;
						m_dragDistance += Math.Abs(m_oldPinchDistance - pinchDistance);
						m_oldPinchDistance = pinchDistance;
					}
					if (m_currentZoom < previousZoom)
					{
						// Pinching in past MIN_CAMERA_RANGE snaps to first person and hides the
						// player. Pinching out from below MIN_CAMERA_RANGE jumps straight to
						// MIN_CAMERA_RANGE.
						if (m_currentZoom < MIN_CAMERA_RANGE && m_currentZoom > FIRST_PERSON_RANGE)
						{
							if (ThePlayer != null && ThePlayer.GetModelBase() != null)
							{
								ThePlayer.Visible = false;
							}
							m_currentZoom = FIRST_PERSON_RANGE;
						}
					}
					else if (m_currentZoom > previousZoom && m_currentZoom < MIN_CAMERA_RANGE)
					{
						m_currentZoom = MIN_CAMERA_RANGE;
					}
				}
			}
			// Per-direction camera locks drop the deltas that point in a disabled direction.
			if (!m_CameraNegXEnabled && deltaX < 0f)
			{
				deltaX = 0f;
			}
			if (!m_CameraPosXEnabled && deltaX > 0f)
			{
				deltaX = 0f;
			}
			if (!m_CameraNegYEnabled && deltaY < 0f)
			{
				deltaY = 0f;
			}
			if (!m_CameraPosYEnabled && deltaY > 0f)
			{
				deltaY = 0f;
			}
			// A pressed chat panel freezes camera rotation for this frame.
			if (chatPanelPressed)
			{
				deltaX = 0f;
				deltaY = 0f;
			}
			// The sensitivity is divided by 0.3, so a sensitivity of 0.3 gives one degree per unit
			// of delta. Yaw takes its sign from GetCameraInvertY and pitch from GetCameraInvertX.
			m_yangle += deltaX * m_controller.m_settings.GetCameraSensitivity() / 0.3f * (m_controller.m_settings.GetCameraInvertY() ? -1f : 1f);
			m_xangle -= deltaY * m_controller.m_settings.GetCameraSensitivity() / 0.3f * (m_controller.m_settings.GetCameraInvertX() ? -1f : 1f);
			// Keeps pitch within ±30 degrees.
			if (m_xangle < -30f)
			{
				m_xangle = -30f;
			}
			if (m_xangle > 30f)
			{
				m_xangle = 30f;
			}
			Quaternion yaw = Quaternion.AngleAxis(m_yangle, Vector3.up);
			Quaternion pitch = Quaternion.AngleAxis(m_xangle, Vector3.right);
			float zoom = m_currentZoom;
			float minRange = MIN_CAMERA_RANGE;
			// Any zoom below MIN_CAMERA_RANGE is forced to first person, and any zoom above
			// MAX_CAMERA_RANGE is clamped.
			if (m_currentZoom < minRange)
			{
				m_currentZoom = FIRST_PERSON_RANGE;
				zoom = FIRST_PERSON_RANGE;
			}
			else if (m_currentZoom > MAX_CAMERA_RANGE)
			{
				m_currentZoom = MAX_CAMERA_RANGE;
				zoom = MAX_CAMERA_RANGE;
			}
			// Wraps yaw by one turn per frame, which is enough for normal per-frame changes.
			if (m_yangle > 360f)
			{
				m_yangle -= 360f;
			}
			else if (m_yangle < 0f)
			{
				m_yangle += 360f;
			}
			// The camera sits zoom units behind the look target along -z, rotated by yaw and then
			// pitch.
			Vector3 cameraOffset = new Vector3(0f, 0f, -zoom);
			cameraOffset = yaw * pitch * cameraOffset;
			Transform playerTransform = ThePlayer.transform;
			// The look target is 1.8 units above the player's position, scaled by the model scale.
			Vector3 lookTarget = playerTransform.position + Vector3.up * 1.8f * ThePlayer.GetModelController().m_scale;
			m_gameCameraHolder.position = lookTarget;
			if (ThePlayer != null)
			{
				if (deltaX != 0f || deltaY != 0f)
				{
					ThePlayer.CameraChanged(deltaX, deltaY);
				}
			}
			// Any exception from the camera move or the fade logic is swallowed, so the rest of
			// the frame still runs.
			try
			{
				m_cameraController.Move(cameraOffset);
				ThePlayer.SetPos(playerTransform.position);
				m_gameCameraHolder.LookAt(lookTarget);
				m_activeCameraPos = m_gameCameraHolder.position;
				if (m_godModeEnabled)
				{
					// In god mode the fade distance is measured from the god camera instead.
					m_activeCameraPos = godCamGameObject.transform.position;
				}
				if (!ConversationHUD.bShowWindow)
				{
					// The player model's alpha is 0 within 0.5 of the target, or always when
					// m_alwaysHidePC is set. It rises linearly to 1 at minRange, so a camera
					// halfway between 0.5 and minRange gives 0.5.
					float cameraAlpha = 1f;
					float hideDistance = 0.5f;
					float cameraDistance = (m_activeCameraPos - lookTarget).magnitude;
					if (cameraDistance < hideDistance || m_alwaysHidePC)
					{
						cameraAlpha = 0f;
					}
					else if (cameraDistance < minRange)
					{
						cameraAlpha = (cameraDistance - hideDistance) / (minRange - hideDistance);
					}
					ThePlayer.GetModelBase().CameraAlpha = cameraAlpha;
					// The player is made visible only after its model has fully loaded.
					if (cameraAlpha > 0f && ThePlayer.FullyLoaded)
					{
						ThePlayer.Visible = true;
					}
				}
			}
			catch (Exception)
			{
			}
		}
	}

	/// <summary>
	/// Does nothing when the light had no shadows to begin with. Otherwise it fades shadows out
	/// when more characters are drawn than the average of the two draw limits, for example above 25
	/// with limits of 20 and 30.
	/// </summary>
	internal void UpdateShadows()
	{
		if (shadowOriginalSetting == LightShadows.None)
		{
			return;
		}
		int drawThreshold = (m_controller.m_settings.m_maxPlayerDraw + m_controller.m_settings.m_maxNPCDraw) / 2;
		if (currentMobDrawCount + currentPlayerDrawCount > drawThreshold)
		{
			// Strength falls by 0.5 per second, so a fade from 1 to 0 takes two seconds. Shadows
			// are switched off entirely once strength reaches 0.
			shadowCurrentStrength -= 0.5f * Time.deltaTime;
			if (shadowCurrentStrength < 0f)
			{
				shadowCurrentStrength = 0f;
				m_DirectionalLight.shadows = LightShadows.None;
			}
			m_DirectionalLight.shadowStrength = shadowCurrentStrength;
		}
		else
		{
			// When the count drops, the original shadow mode is restored at once and strength
			// ramps back up to its original value.
			shadowCurrentStrength += 0.5f * Time.deltaTime;
			if (shadowCurrentStrength > shadowOriginalStrength)
			{
				shadowCurrentStrength = shadowOriginalStrength;
			}
			m_DirectionalLight.shadowStrength = shadowCurrentStrength;
			m_DirectionalLight.shadows = shadowOriginalSetting;
		}
	}

	/// <summary>
	/// Performs the same reset as when the joypad finger lifts, for callers outside the touch
	/// handling.
	/// </summary>
	internal void ClearJoypadValues()
	{
		m_joypadFingerID = -1;
		m_joypadDown = false;
		ThePlayer.ProcessJoyPad(0f, 0f, 0f);
		GameHUD.m_compass.m_joypadOffset = Vector3.zero;
	}

	/// <summary>
	/// Sends the x and z components and the percentage to the player. On forward rendering with a
	/// shadow level other than Normal, it also re-aims the directional light on every movement
	/// frame. The direction is returned unchanged.
	/// </summary>
	private Vector3 processJoypad(float percentage, Vector3 diffyPlane)
	{
		ThePlayer.ProcessJoyPad(diffyPlane.x, diffyPlane.z, percentage);
		if (!CController.m_SelectedDeviceSpecification.m_use_deferred && CController.m_SelectedDeviceSpecification.m_shadowLevel != DeviceSpecification.ShadowLevels.Normal)
		{
			updateLighting();
		}
		return diffyPlane;
	}

	internal void updateConnectionsForMobs()
	{
		for (int mobIndex = 0; mobIndex < m_basicMobs.Count; mobIndex++)
		{
			// Only when the mob's connection to its character changes does it refresh the map icon
			// and flag the floaty info for a rebuild.
			if (m_basicMobs[mobIndex].updateConnectionToCharacter(this))
			{
				GameHUD.m_compass.UpdateMapIcon(m_basicMobs[mobIndex]);
				if (m_basicMobs[mobIndex].m_mobData != null)
				{
					m_basicMobs[mobIndex].m_mobData.m_refreshFloatyInfo = true;
				}
			}
		}
	}

	/// <summary>
	/// Asks every full mob to refresh only its floaty label on its next update.
	/// </summary>
	internal void updateMobLabels()
	{
		for (int mobIndex = 0; mobIndex < m_basicMobs.Count; mobIndex++)
		{
			if (m_basicMobs[mobIndex].m_mobData != null)
			{
				m_basicMobs[mobIndex].m_mobData.m_refreshFloatyLabelOnly = true;
			}
		}
	}

	internal void activateEmote(int animationNumber)
	{
		if (ThePlayer != null)
		{
			m_controller.m_networkManager.SendEmoteMessage(animationNumber);
		}
	}

	/// <summary>
	/// Skipped while loading, while there is no HUD, during a conversation and while the map UI is
	/// open. Keys are ignored while chat input shows, but the code below still runs, so movement
	/// stops.
	/// </summary>
	private void updateInput()
	{
		if (!m_loadComplete || GameHUD == null || showingConversation())
		{
			return;
		}
		if (m_UI_Map != null)
		{
			return;
		}
		Quaternion yawRotation = Quaternion.AngleAxis(m_yangle, Vector3.up);
		Vector3 direction = Vector3.zero;
		bool moving = false;
		float angle = 0f;
		float percentage = 100f;
		if (!GameHUD.m_SwitchHud.m_playerToPlayerConversation.m_chatInputShowing)
		{
			// Holding Shift halves the speed when forward movement is allowed.
			if (Input.GetKey(KeyCode.LeftShift) && GameHUD.m_compass.JoystickPosYEnabled && GameHUD.m_compass.JoystickEnabled && !m_godModeEnabled)
			{
				percentage = 50f;
			}
			// Checks run as an else-if chain: W beats S, and PageUp and PageDown act only when
			// neither is held. M, I, H, C and G act only when neither A nor D is held.
			if (Input.GetKey("w"))
			{
				if (GameHUD.m_compass.JoystickPosYEnabled && GameHUD.m_compass.JoystickEnabled && !m_godModeEnabled)
				{
					direction += new Vector3(0f, 0f, 1f);
					moving = true;
				}
			}
			else if (Input.GetKey("s"))
			{
				if (GameHUD.m_compass.JoystickNegYEnabled && GameHUD.m_compass.JoystickEnabled && !m_godModeEnabled)
				{
					direction += new Vector3(0f, 0f, -1f);
					moving = true;
					angle = 180f;
				}
			}
			else if (Input.GetKey(KeyCode.PageUp))
			{
				// PageUp brings the camera about 1% closer per frame. Crossing MIN_CAMERA_RANGE
				// snaps to first person and hides the player, as pinching does.
				m_currentZoom /= 1.01f;
				if (m_currentZoom < MIN_CAMERA_RANGE && m_currentZoom > FIRST_PERSON_RANGE)
				{
					if (ThePlayer != null && ThePlayer.GetModelBase() != null)
					{
						ThePlayer.Visible = false;
					}
					m_currentZoom = FIRST_PERSON_RANGE;
				}
			}
			else if (Input.GetKey(KeyCode.PageDown))
			{
				m_currentZoom *= 1.01f;
				if (m_currentZoom < MIN_CAMERA_RANGE)
				{
					m_currentZoom = MIN_CAMERA_RANGE;
				}
			}
			// The angle is in compass degrees clockwise from up: W is 0, D is 90, S is 180 and A
			// is 270. Diagonals are 45, 135, 225 or 315, depending on whether S is held.
			if (Input.GetKey("a"))
			{
				if (GameHUD.m_compass.JoystickNegXEnabled && GameHUD.m_compass.JoystickEnabled && !m_godModeEnabled)
				{
					direction += new Vector3(-1f, 0f, 0f);
					if (moving)
					{
						if (angle == 180f)
						{
							angle = 225f;
						}
						else
						{
							angle = 315f;
						}
					}
					else
					{
						angle = 270f;
					}
					moving = true;
				}
			}
			else if (Input.GetKey("d"))
			{
				if (GameHUD.m_compass.JoystickPosXEnabled && GameHUD.m_compass.JoystickEnabled && !m_godModeEnabled)
				{
					direction += new Vector3(1f, 0f, 0f);
					if (moving)
					{
						if (angle == 180f)
						{
							angle = 135f;
						}
						else
						{
							angle = 45f;
						}
					}
					else
					{
						angle = 90f;
					}
					moving = true;
				}
			}
			else if (Input.GetKey("m"))
			{
				GameHUD.m_SwitchHud.setSwitchMenuToActive(true);
				GameHUD.groupDisplay.ShowPartyMemberHUDGroupIcons(false);
				setNextScreen(GameScreen.Map);
			}
			else if (Input.GetKey("i"))
			{
				GameHUD.m_SwitchHud.setSwitchMenuToActive(true);
				GameHUD.groupDisplay.ShowPartyMemberHUDGroupIcons(false);
				setNextScreen(GameScreen.Inventory);
			}
			else if (Input.GetKeyUp("h"))
			{
				GameHUD.m_HudCamera.enabled = !GameHUD.m_HudCamera.enabled;
				GameHUD.m_SwitchHud.m_SwitchCamera.enabled = !GameHUD.m_SwitchHud.m_SwitchCamera.enabled;
			}
			else if (Input.GetKeyUp("c"))
			{
				m_alwaysHidePC = !m_alwaysHidePC;
				ThePlayer.Visible = !m_alwaysHidePC;
			}
			else if (Input.GetKeyUp("g"))
			{
				ToggleGodMode();
			}
		}
		if (m_moving)
		{
			// m_moving still holds last frame's value here, because it is only updated below. The
			// knob sits at (sin, cos) of the angle times a quarter of the compass height, so 90
			// degrees gives a knob pointing right.
			GameHUD.m_compass.m_joypadOffset = GameHUD.m_compass.m_imgCompass.height / 4f * new Vector3((float)Math.Sin(angle / 180f * Math.PI), (float)Math.Cos(angle / 180f * Math.PI), 0f);
			if (!GameHUD.m_compass.JoystickPosXEnabled)
			{
				GameHUD.m_compass.m_joypadOffset.x = 0f;
			}
			if (!GameHUD.m_compass.JoystickPosYEnabled)
			{
				GameHUD.m_compass.m_joypadOffset.y = 0f;
			}
			if (!GameHUD.m_compass.JoystickEnabled)
			{
				GameHUD.m_compass.m_joypadOffset = Vector3.zero;
			}
		}
		else
		{
			GameHUD.m_compass.m_joypadOffset = Vector3.zero;
		}
		m_moving = moving;
		// Key directions are rotated by the camera yaw, as for the touch joypad. A diagonal keeps
		// its combined length of √2.
		direction = yawRotation * direction;
		if (moving)
		{
			processJoypad(percentage, direction);
		}
		else
		{
			// Sends zero input when no movement key is held.
			ThePlayer.ProcessJoyPad(0f, 0f, 0f);
		}
	}

	/// <summary>
	/// Points the directional light from a weighted average of the nearest point lights toward the
	/// player.
	/// </summary>
	private void updateLighting()
	{
		if (m_lights.Count == 0)
		{
			return;
		}
		// At most m_lightWeights of the nearest lights contribute.
		int lightCount = Math.Min(m_lights.Count, m_lightWeights);
		// The full list is re-measured and re-sorted at most every 0.2 seconds of NetTime. In
		// between, only the lights in use are re-measured, and the last sort order is kept.
		if (NetTime.Now - m_lastLightSort > 0.20000000298023224)
		{
			for (int lightIndex = 0; lightIndex < m_lights.Count; lightIndex++)
			{
				m_lights[lightIndex].setDistance(ThePlayer.GetPos());
			}
			for (int lightIndex = 0; lightIndex < m_lights.Count - 1; lightIndex++)
			{
				float currentDistance = m_lights[lightIndex].m_distance;
				float nextDistance = m_lights[lightIndex + 1].m_distance;
				if (nextDistance < currentDistance)
				{
					LightConfig swap = m_lights[lightIndex];
					m_lights[lightIndex] = m_lights[lightIndex + 1];
					m_lights[lightIndex + 1] = swap;
					// Setting the index to -1 restarts the scan from 0 after each swap, so the
					// pass ends only when no adjacent pair is out of order.
					lightIndex = -1;
				}
			}
			m_lastLightSort = NetTime.Now;
		}
		else
		{
			for (int lightIndex = 0; lightIndex < lightCount; lightIndex++)
			{
				m_lights[lightIndex].setDistance(ThePlayer.GetPos());
			}
		}
		float[] weights = new float[lightCount];
		float totalWeight = 0f;
		for (int lightIndex = 0; lightIndex < lightCount; lightIndex++)
		{
			// Weight is range over squared distance: a light of range 10 at distance 5 weighs 0.4.
			// Dividing by the total below makes the weights sum to 1.
			float weight = m_lights[lightIndex].m_light.range / (m_lights[lightIndex].m_distance * m_lights[lightIndex].m_distance);
			weights[lightIndex] = weight;
			totalWeight += weight;
		}
		m_DirectionalLightObject.transform.position = Vector3.zero;
		for (int lightIndex = 0; lightIndex < lightCount; lightIndex++)
		{
			m_DirectionalLightObject.transform.position += m_lights[lightIndex].m_lightObject.transform.position * weights[lightIndex] / totalWeight;
		}
		m_DirectionalLightObject.transform.LookAt(ThePlayer.GetPos());
	}
}
