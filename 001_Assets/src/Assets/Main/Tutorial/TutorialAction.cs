/*
 * Defines one step of a tutorial stage and applies or reverses its effect on the game, HUD, camera
 * and player. TakeAction switches on m_actionType and reads its arguments by position from
 * m_actionParams, with m_message carrying a file name or event name. UndoAction switches on the
 * same type and, for types that have a case there, reverses the change: it re-enables what was
 * locked, closes help pointers, removes images and turns recording off. The two methods share the
 * element field, so a Prefab action must be taken before it is undone for the prefab to be
 * removed. GetActionOfType finds the first action of a given type in a list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Lidgren.Network;
using Assets.Main.HUD;
namespace Assets.Main.Tutorial
{
    //this class describes an action that happens in a tutorial.  They are meant to be squential
    // with duplicates of the same action being possible, in which case the actions will
    // happen simultaneously, such as a tutorial point, and a spawn pont
    internal class TutorialAction
    {
        /// <summary>
        /// Chooses how SelectSkill finds the skill button to point at: CastTarget reads parameter 2
        /// as a cast-target value and searches the current skill slots for a match, while SkillID
        /// uses parameter 2 directly as the skill id.
        /// </summary>
        public enum SkillSelectionType
        {
            None = 0,
            CastTarget = 1,
            SkillID = 2
        };

        /// <summary>
        /// Every member has an explicit number, so an integer cast to Type keeps its meaning.
        /// Message, TutorialPoint, TutorialItemTemplate, PopupFile and PointToSkillBackground have
        /// no case in either method and reach default, which does nothing.
        /// </summary>
        public enum Type
        {
            None = 0,
            Message = 1,
            TutorialPoint = 2,
            TutorialSpawnPoint = 3,
            TutorialMobTemplate = 4,
            TutorialItemTemplate = 5,
            Prefab = 6,
            HighlightElement = 7,
            PopupFile = 8,
            CompleteTutorial = 30,
            UIHelpElement = 31,
            SelectSkill = 32,
            PointToSkillBackground = 33,
            RegisterCharacterEvent = 34,
            ClearEventsOfType = 35,
            RecordSkills = 36,
            RecordCamera = 37,
            LockJoypad = 40,
            LockJoypadPosX = 41,
            LockJoypadPosY = 42,
            LockJoypadNegX = 43,
            LockJoypadNegY = 44,
            LockCamera = 45,
            LockCameraPosX = 46,
            LockCameraPosY = 47,
            LockCameraNegX = 48,
            LockCameraNegY = 49,
            LockHudButtons = 50,
            LockHudAction = 51,
            LockSkillsButtons = 52,
            CameraMobTemplate = 60,
            FreeStage = 70

        }

        /// <summary>
        /// Stay -1 until the constructor sets them; m_tutorialID is used to report completion and
        /// to look up the owning tutorial, and m_actionID appears in the debug log lines.
        /// </summary>
        private int m_tutorialID = -1;
        private int m_stageID = -1;
        private int m_actionID = -1;
        
        private Type m_actionType;
        /// <summary>
        /// Positional arguments for the action type, stored as floats; integer arguments are
        /// recovered with (int) casts, which truncate, so 3.0 gives 3. Each case checks Count
        /// before it indexes.
        /// </summary>
        private List<float> m_actionParams;

        /// <summary>
        /// The meaning depends on the type: a file or image name for Prefab, UIHelpElement and
        /// SelectSkill, and an event name for RegisterCharacterEvent and ClearEventsOfType.
        /// </summary>
        private string m_message = String.Empty;

        /// <summary>
        /// Holds the instance created by a Prefab action so UndoAction can remove that exact
        /// object; while it is null, undoing a Prefab does nothing.
        /// </summary>
        private GameObject element;
        
        // Constructor.
        internal TutorialAction(int tutorialID, int stageID, int actionID, Type actionType, List<float> actionParams, string message)
        {
            // The parameter list is stored by reference, so later changes the caller makes to that
            // list are seen by this action.
            m_stageID = stageID;
            m_actionID = actionID;
            m_actionType = actionType;
            m_actionParams = actionParams;
            m_message = message;
            m_tutorialID = tutorialID;
        }

        /// <summary>
        /// Linear scan that stops at the first match because the loop condition also tests
        /// foundAction; with duplicate types only the earliest one is returned, and an empty list
        /// or no match returns null.
        /// </summary>
        internal static TutorialAction GetActionOfType(List<TutorialAction> actionsList, Type actionType)
        {
            TutorialAction foundAction = null;
            for (int i = 0; i < actionsList.Count && foundAction == null; i++)
            {
                TutorialAction currentAction = actionsList[i];
                if (currentAction.m_actionType == actionType)
                {
                    foundAction = currentAction;
                }
            }
            return foundAction;
        }

        //called when the action is first detected
        internal void TakeAction(CController controller)
        {
            // player stays null when there is no game; the cases that use player read it without a
            // check, so they expect a running game.
            CPlayableCharacter player = null;
            if (controller.m_game != null)
            {
                player = controller.m_game.GetPlayer();
            }
            switch (m_actionType)
            {
                // The server is told first, then the local tutorial is flagged complete if the
                // player's manager knows its id.
                case Type.CompleteTutorial:
                    controller.m_networkManager.SendTutorialCompleted(m_tutorialID);
                    Tutorial foundTutorial = player.TutorialManager.GetTutorialForID(m_tutorialID);
                    if (foundTutorial != null) foundTutorial.TutorialComplete = true;
                    break;

                case Type.TutorialMobTemplate:
                    // Needs at least two parameters; parameter 0 is the mob template id, and a
                    // floating label pointer aimed at the closest mob with that template is added
                    // to the player's help.
                    if (m_actionParams.Count >= 2)
                    {
                        int mobTemplate = (int)m_actionParams[0];
                        int spawnIndex = (int)m_actionParams[1];
                        List<HelpInfo> helpInfoMob = player.GetHelpInfo(HelpInfo.ActionType.FloatyLabelPointer, 
                            HelpInfo.TargetType.ClosestMobTemplate, mobTemplate);
                        player.AddHelp(new HelpInfo(HelpInfo.ActionType.FloatyLabelPointer,
                            HelpInfo.TargetType.ClosestMobTemplate, mobTemplate));
                    }
                    break;

                case Type.TutorialSpawnPoint:
                    // Takes the same two parameters as TutorialMobTemplate, but the pointer added
                    // targets a spawn point identified by parameter 0; UndoAction closes
                    // SpawnPoint pointers with that same value.
                    if (m_actionParams.Count >= 2)
                    {
                        int mobTemplate = (int)m_actionParams[0];
                        int spawnIndex = (int)m_actionParams[1];
                        List<HelpInfo> helpInfoMob = player.GetHelpInfo(HelpInfo.ActionType.FloatyLabelPointer,
                            HelpInfo.TargetType.ClosestMobTemplate, mobTemplate);
                        player.AddHelp(new HelpInfo(HelpInfo.ActionType.FloatyLabelPointer,
                            HelpInfo.TargetType.SpawnPoint, mobTemplate));
                    }
                    break;

                // The prefab named by m_message goes on the Game screen's holder with the raw
                // parameters passed through, and the returned object is kept in element for
                // UndoAction.
                case Type.Prefab:
                    CUtilities.logDebug("TakeAction ActionType.Prefab Action " + m_actionID +
                        " filename = " + m_message);
                    TutorialUIElementHolder prefabHolder = controller.m_game.GetTutorialImageHolderForScreen(CGame.GameScreen.Game);
                    if (prefabHolder != null)
                    {
                        element = prefabHolder.AddPrefab(m_message, m_actionParams);
                    }
                    break;

                case Type.HighlightElement:
                    CUtilities.logDebug("TakeAction ActionType.HighlightElement tutorial " + m_tutorialID +
                        " Action " + m_actionID + " filename = " + m_message);
                    // Exactly two parameters are required: the HUD element id and an int passed as
                    // back. UndoAction repeats the call with the same values and false.
                    if (m_actionParams.Count == 2)
                    {
                        Assets.Main.HUD.GameHUD.ElementID elementID = (Assets.Main.HUD.GameHUD.ElementID)(int)m_actionParams[0];
                        int back = (int)m_actionParams[1];
                        CGame.GameHUD.Highlight(elementID, back, true);
                    }
                    break;

                case Type.UIHelpElement:
                    CUtilities.logDebug("TakeAction ActionType.UIHelpElement tutorial " + m_tutorialID +
                        " Action " + m_actionID + " filename = " + m_message);
                    // Needs at least four parameters: [0] the tutorial image id, [1] and [2] the
                    // offsets, [3] the UI event. For example {5, 10, -20, 2} looks up position
                    // info 5, picks the holder for the screen in its PageID and adds image
                    // m_message at offset (10, -20) with event 2. Nothing is shown if either
                    // lookup returns null.
                    if (m_actionParams.Count > 3)
                    {
                        int uiTutorialImageID = (int)m_actionParams[0];
                        float offsetX = m_actionParams[1];
                        float offsetY = m_actionParams[2];
                        int uiEvent = (int)m_actionParams[3];
                        TutorialPositionInfo iconPositionInfo = controller.m_game.MasterTutorialUIInfoManager.GetTutorialPositionInfoForID(uiTutorialImageID);
                        if (iconPositionInfo != null)
                        {
                            TutorialUIElementHolder uiElementHolder = controller.m_game.GetTutorialImageHolderForScreen((CGame.GameScreen)iconPositionInfo.PageID);
                            if (uiElementHolder != null)
                            {
                                uiElementHolder.AddImage(m_message, offsetX, offsetY, iconPositionInfo, controller, uiEvent);
                            }
                        }
                    }
                    break;

                case Type.SelectSkill:
                    // Needs at least six parameters: [0] image id, [1] SkillSelectionType, [2]
                    // skill id or cast-target value, [3] and [4] offsets, [5] movement id. The
                    // image is resolved and placed as in UIHelpElement, but it is pointed at a
                    // skill button.
                    if (m_actionParams.Count > 5)
                    {
                        int uiTutorialImageID = (int)m_actionParams[0];
                        SkillSelectionType skillSelectionType = (SkillSelectionType)(int)m_actionParams[1];
                        int skillID = (int)m_actionParams[2];
                        float offsetX = m_actionParams[3];
                        float offsetY = m_actionParams[4];
                        int movementmID = (int)m_actionParams[5];
                        TutorialPositionInfo iconPositionInfo = controller.m_game.MasterTutorialUIInfoManager.GetTutorialPositionInfoForID(uiTutorialImageID);
                        if (iconPositionInfo != null)
                        {
                            TutorialUIElementHolder uiElementHolder = controller.m_game.GetTutorialImageHolderForScreen((CGame.GameScreen)iconPositionInfo.PageID);
                            if (uiElementHolder != null)
                            {
                                CIcon skillButtonToPointTo = null;
                                switch (skillSelectionType)
                                {
                                    case SkillSelectionType.CastTarget:
                                        // Searches the current slot set in order and stops at the
                                        // first skill slot whose template has the wanted cast
                                        // target. If no slot matches, skillIDToLookFor stays -1
                                        // and that value is passed to GetSkillIcon.
                                        List<CHudItem> slots = controller.m_game.GetSlotManager().GetCurrentSet().Slots;
                                        CSkillTemplate.SKILL_TARGET castTargetToFind = (CSkillTemplate.SKILL_TARGET)skillID;
                                        //loop through the current skills and find the skill that matches the cast target
                                        int skillIDToLookFor = -1;
                                        for (int i = 0; i < slots.Count && skillIDToLookFor == -1; i++)
                                        {
                                            CHudItem hudItem = slots[i];
                                            if (hudItem != null && hudItem.m_itemType == ICON_TYPE.SKILL)
                                            {
                                                CSkillTemplate skillTemplate = controller.m_game.GetSkillTemplateManager().GetSkillTemplateForID(hudItem.m_serverID);
                                                if (skillTemplate.GetCastTarget() == castTargetToFind)
                                                {
                                                    skillIDToLookFor = hudItem.m_serverID;
                                                }
                                            }
                                        }

                                        // The lookup can return null, and the check below then
                                        // skips adding the image.
                                        skillButtonToPointTo = CGame.GameHUD.m_skillButtons.GetSkillIcon(ICON_TYPE.SKILL, skillIDToLookFor);

                                        break;

                                    case SkillSelectionType.SkillID:
                                        skillButtonToPointTo = CGame.GameHUD.m_skillButtons.GetSkillIcon(ICON_TYPE.SKILL, skillID);
                                        break;
                                }
                                // The image is attached to the found button's texture object, with
                                // a movement looked up by parameter 5 in the holder's movement
                                // manager.
                                if (skillButtonToPointTo != null) 
                                {
                                    TutorialUIMovement movement = null;
                                    movement = uiElementHolder.MovementManager.GetMovementForID(movementmID);
                                    uiElementHolder.AddImage(m_message, offsetX, offsetY, iconPositionInfo, controller, skillButtonToPointTo.m_uiTexture.gameObject, movement);
                                }
                            }
                        }
                    }
                    break;

                // Disables the options, chat, emotes and social buttons; UndoAction re-enables the
                // same four.
                case Type.LockHudButtons:
                    GameHUD gameHUD = CGame.GameHUD;
                    if (gameHUD != null)
                    {
                        gameHUD.enableButton(gameHUD.BtnOptions.GetComponent<UIButton>(), false);
                        gameHUD.enableButton(gameHUD.BtnChat.GetComponent<UIButton>(), false);
                        gameHUD.enableButton(gameHUD.BtnEmotes.GetComponent<UIButton>(), false);
                        gameHUD.enableButton(gameHUD.BtnSocial.GetComponent<UIButton>(), false);
                    }
                    break;

                // Disables the joypad and resets it so any input in progress is cleared;
                // UndoAction re-enables it without a reset.
                case Type.LockJoypad:
                    GameHUD hud = CGame.GameHUD;
                    if (hud != null)
                    {
                        hud.m_compass.JoypadEnabled(false);
                        hud.ResetJoypad();
                    }
                    break;

                // Each directional joypad lock disables one direction and resets the joypad;
                // UndoAction re-enables only that direction.
                case Type.LockJoypadPosX:
                    GameHUD hudPX = CGame.GameHUD;
                    if (hudPX != null)
                    {
                        hudPX.m_compass.JoypadEnablePosX(false);
                        hudPX.ResetJoypad();
                    }
                    break;

                case Type.LockJoypadPosY:
                    GameHUD hudPY = CGame.GameHUD;
                    if (hudPY != null)
                    {
                        hudPY.m_compass.JoypadEnablePosY(false);
                        hudPY.ResetJoypad();
                    }
                    break;

                case Type.LockJoypadNegX:
                    GameHUD hudNX = CGame.GameHUD;
                    if (hudNX != null)
                    {
                        hudNX.m_compass.JoypadEnableNegX(false);
                        hudNX.ResetJoypad();
                    }
                    break;

                case Type.LockJoypadNegY:
                    GameHUD hudNY = CGame.GameHUD;
                    if (hudNY != null)
                    {
                        hudNY.m_compass.JoypadEnableNegY(false);
                        hudNY.ResetJoypad();
                    }
                    break;

                // Turns all skill buttons off as a group; UndoAction turns them back on.
                case Type.LockSkillsButtons:
                    GameHUD hudSkills = CGame.GameHUD;
                    if (hudSkills != null)
                    {
                        hudSkills.m_skillButtons.SkillsEnabled(false);
                    }
                    break;

                // Sets the same four direction flags that the single-direction cases below change.
                // Undoing a single-direction lock therefore re-enables that direction even while a
                // LockCamera action is still in effect.
                case Type.LockCamera:
                    controller.m_game.CameraNegYEnabled = false;
                    controller.m_game.CameraPosXEnabled = false;
                    controller.m_game.CameraPosYEnabled = false;
                    controller.m_game.CameraNegXEnabled = false;
                    break;

                case Type.LockCameraPosX:
                    controller.m_game.CameraPosXEnabled = false;
                    break;

                case Type.LockCameraPosY:
                    controller.m_game.CameraPosYEnabled = false;
                    break;

                case Type.LockCameraNegX:
                    controller.m_game.CameraNegXEnabled = false;
                    break;

                case Type.LockCameraNegY:
                    controller.m_game.CameraNegYEnabled = false;
                    break;

                // Both recording flags live on the player and are cleared by the matching
                // UndoAction case.
                case Type.RecordSkills:
                    player.RecordSkillEvents = true;
                    break;

                case Type.RecordCamera:
                    player.RecordCameraEvents = true;
                    break;

                // Adds a Generic event named m_message with an empty parameter list to the
                // player's recent events; there is no undo case for it.
                case Type.RegisterCharacterEvent:
                    List<float> fparam = new List<float>();
                    CharacterEvent eve = new CharacterEvent(CharacterEvent.EventType.Generic, fparam);
                    eve.Name = m_message;
                    player.RecentEvents.Add(eve);
                    break;

                case Type.ClearEventsOfType:
                    // Parameter 0 is cast to CharacterEvent.EventType and passed, together with
                    // m_message, to the static clear helper on the player's recent events.
                    if (m_actionParams.Count > 0)
                    {
                        CharacterEvent.ClearEventsOfType(player.RecentEvents, 
                            (CharacterEvent.EventType)(int)m_actionParams[0], m_message);
                    }
                    break;

                // Turns the camera toward the closest NPC whose template id is parameter 0,
                // measured from the player, using a half-second pan. Nothing happens if no such
                // NPC with mob data is found.
                case Type.CameraMobTemplate:
                    if (m_actionParams.Count >= 1)
                    {
                        int mobTemplate = (int)m_actionParams[0];
                        CBasicNPC closestNPC = controller.m_game.GetClosestBasicNPCForTemplateID(mobTemplate, player.GetPos());
                        if (closestNPC != null && closestNPC.m_mobData != null)
                        {
                            CNonPlayerCharacter closestNonPlayerCharacter = closestNPC.m_mobData;
                            Vector3 toNPC = closestNonPlayerCharacter.GetPos();

                            CGame game = controller.m_game;

                            // The aim point is raised by 1.6 times the model scale, and the scale
                            // is 1 when there is no model controller. A scale of 2 aims 3.2 units
                            // above the NPC's position.
                            float distanceFromTarget = 1f;
                            CMD5_ModelController modelController = closestNonPlayerCharacter.GetModelController();
                            if (modelController != null)
                            {
                                distanceFromTarget = modelController.m_scale;
                            }

                            Vector3 camOffset = new Vector3(0, 1.6f * distanceFromTarget, 0);
                            Vector3 characterPos = player.GetPos();
                            Vector3 targetPos = closestNonPlayerCharacter.GetPos() + camOffset;
                            Vector3 target = targetPos - characterPos;
                            Vector3 toTarget = target.normalized;
                            // The side vector is perpendicular to the view direction and the world
                            // up axis, scaled to 0.31 units.
                            Vector3 right = Vector3.Cross(toTarget, new Vector3(0, 1, 0));
                            right = right * 0.31f;
                            // The yaw comes from the horizontal direction to the target. A target
                            // straight along +z gives atan2(0, -1) = 180, so the yaw is 0; a
                            // target along +x gives atan2(1, 0) = 90, so the yaw is 90.
                            float newYangle = 180 - (float)(Math.Atan2(target.x, -target.z) * 180 / Math.PI);
                            // Pitch is kept at the camera's current value; only the yaw turns
                            // toward the NPC.
                            float newXangle = game.m_xangle;

                            Vector3 CamDiff = player.GetPos() - game.m_activeCameraPos;
                            float zoomDegrees = CamDiff.magnitude;
                            Quaternion rotationY = Quaternion.AngleAxis(newYangle, Vector3.up);
                            Quaternion rotationX = Quaternion.AngleAxis(newXangle, Vector3.right);
                            Quaternion rotation = rotationY * rotationX;

                            // Zoom is clamped into range. Below 0.15 the stored zoom becomes 0.15
                            // but this pan uses 0, which puts the camera at the head point itself.
                            // Above MAX_CAMERA_RANGE both are set to the maximum.
                            float currentZoom = game.m_currentZoom;
                            if (game.m_currentZoom < 0.15f)
                            {
                                game.m_currentZoom = 0.15f;
                                currentZoom = 0f;
                            }
                            else
                                if (game.m_currentZoom > CGame.MAX_CAMERA_RANGE)
                                {
                                    game.m_currentZoom = CGame.MAX_CAMERA_RANGE;
                                    currentZoom = CGame.MAX_CAMERA_RANGE;
                                }
                            // A unit vector pointing backwards is rotated by yaw and pitch and
                            // then scaled by the zoom. Added to the player position plus 2 units
                            // of height, it gives the camera's end position.
                            Vector3 cameraNewPos = new Vector3(0, 0, -1.0f);
                            cameraNewPos = rotation * cameraNewPos;
                            cameraNewPos = cameraNewPos * currentZoom;

                            Transform tran = player.transform;
                            Vector3 currentCameraPos = tran.position + Vector3.up * 2 + cameraNewPos;

                            // Shifts the target yaw by whole turns until it is within 180 degrees
                            // of the current yaw, so the pan takes the short way round. With a
                            // current yaw of 10 and a new yaw of 350, the difference of 340
                            // becomes -10, a 20-degree turn.
                            while (newYangle - game.m_yangle > 180)
                            {
                                newYangle -= 360;
                            }
                            while (newYangle - game.m_yangle < -180)
                            {
                                newYangle += 360;
                            }
                            while (newXangle - game.m_xangle > 180)
                            {
                                newXangle -= 360;
                            }
                            while (newXangle - game.m_xangle < -180)
                            {
                                newXangle += 360;
                            }

                            // The aim point is pulled one unit back along the view direction and
                            // 0.31 units along the side vector.
                            targetPos -= toTarget;
                            targetPos -= right;
                            {
                                // The pan runs from the camera's current position and pitch to the
                                // computed position and angles over 0.5 seconds of network time,
                                // with 0.2 ease-in. The game's stored angles are then set to the
                                // pan's end values so later camera updates start from the new
                                // view.
                                CPan pan = new CPan(game.m_gameCamera.transform.position,
                                    currentCameraPos, game.m_gameCamera.transform.localEulerAngles.x,
                                    game.m_yangle, newXangle,
                                    newYangle, NetTime.Now, NetTime.Now + 0.5);
                                pan.EaseIn = 0.2;
                                game.ActiveCameraPan = pan;
                                game.m_yangle = pan.m_EndPanYAngle;
                                game.m_xangle = pan.m_EndPanXAngle;
                            }
                        }
                    }
                    break;

                // Switches free-stage mode on for the owning tutorial if it is found; UndoAction
                // switches it off.
                case Type.FreeStage:
                    Tutorial freeStageTutorial = player.TutorialManager.GetTutorialForID(m_tutorialID);
                    if (freeStageTutorial != null)
                    {
                        freeStageTutorial.SetFreeStageActive(true, controller);
                    }
                    break;
                default:
                    break;
            }

        }

        //called when the action stage changes
        internal void UndoAction(CController controller)
        {
            // Called when the stage changes, to reverse what TakeAction did. It finds the player
            // the same way and needs the same parameter counts to reach the same objects.
            CPlayableCharacter player = null;
            if (controller.m_game != null)
            {
                player = controller.m_game.GetPlayer();
            }
            switch (m_actionType)
            {
                case Type.TutorialMobTemplate:
                    // Closes every floating pointer for this mob template, not just the one
                    // TakeAction added, stamping each with the controller's current time.
                    if (m_actionParams.Count >= 2)
                    {
                        int mobTemplate = (int)m_actionParams[0];
                        int spawnIndex = (int)m_actionParams[1];
                        //remove the floty
                        List<HelpInfo> helpInfoMob = player.GetHelpInfo(HelpInfo.ActionType.FloatyLabelPointer,
                            HelpInfo.TargetType.ClosestMobTemplate, mobTemplate);
                        for (int i = 0; i < helpInfoMob.Count; i++)
                        {
                            HelpInfo info = helpInfoMob[i];
                            info.Close(controller.SystemcurrentTimeSeconds());
                        }
                    }
                    break;

                case Type.TutorialSpawnPoint:
                    // Closes the spawn-point pointers keyed by parameter 0, matching what
                    // TakeAction added for TutorialSpawnPoint.
                    if (m_actionParams.Count >= 2)
                    {
                        int mobTemplate = (int)m_actionParams[0];
                        int spawnIndex = (int)m_actionParams[1];
                        //remove the floty
                        List<HelpInfo> helpInfoSpawn = player.GetHelpInfo(HelpInfo.ActionType.FloatyLabelPointer,
                            HelpInfo.TargetType.SpawnPoint, mobTemplate);
                        for (int i = 0; i < helpInfoSpawn.Count; i++)
                        {
                            HelpInfo info = helpInfoSpawn[i];
                            info.Close(controller.SystemcurrentTimeSeconds());
                        }
                    }
                    break;

                // Both types keep the image id in parameter 0 and the image name in m_message, so
                // a single removal path serves both. It resolves the holder through the position
                // info's PageID exactly as TakeAction did.
                case Type.UIHelpElement:
                case Type.SelectSkill:
                    CUtilities.logDebug("UndoAction " + m_actionType + " tutorial " + m_tutorialID +
                        " Action " + m_actionID + " filename = " + m_message);
                    if (m_actionParams.Count >= 2)
                    {
                        int uiTutorialImageID = (int)m_actionParams[0];
                        TutorialPositionInfo iconPositionInfo = controller.m_game.MasterTutorialUIInfoManager.GetTutorialPositionInfoForID(uiTutorialImageID);
                        if (iconPositionInfo != null)
                        {
                            TutorialUIElementHolder uiElementHolder = controller.m_game.GetTutorialImageHolderForScreen((CGame.GameScreen)iconPositionInfo.PageID);
                            if (uiElementHolder != null)
                            {
                                uiElementHolder.RemoveImage(m_message, iconPositionInfo, controller);
                            }
                        }
                    }
                    break;
                case Type.HighlightElement:
                    CUtilities.logDebug("UndoAction ActionType.HighlightElement tutorial " + m_tutorialID +
                        " Action " + m_actionID + " filename = " + m_message);
                    // Uses the same exact two-parameter condition as TakeAction, so a highlight
                    // turned on there is the one turned off here.
                    if (m_actionParams.Count == 2)
                    {
                        //really close the element
                        Assets.Main.HUD.GameHUD.ElementID elementID = (Assets.Main.HUD.GameHUD.ElementID)(int)m_actionParams[0];
                        int back = (int)m_actionParams[1];
                        CGame.GameHUD.Highlight(elementID, back, false);
                    }
                    break;

                case Type.LockHudButtons:
                    GameHUD gameHUD = CGame.GameHUD;
                    if (gameHUD != null)
                    {
                        gameHUD.enableButton(gameHUD.BtnOptions.GetComponent<UIButton>(), true);
                        gameHUD.enableButton(gameHUD.BtnChat.GetComponent<UIButton>(), true);
                        gameHUD.enableButton(gameHUD.BtnEmotes.GetComponent<UIButton>(), true);
                        gameHUD.enableButton(gameHUD.BtnSocial.GetComponent<UIButton>(), true);
                    }
                    break;

                // Only re-enables the joypad; the joypad was already reset when it was locked.
                case Type.LockJoypad:
                    GameHUD hud = CGame.GameHUD;
                    if (hud != null)
                    {
                        hud.m_compass.JoypadEnabled(true);
                    }
                    break;

                case Type.LockJoypadPosX:
                    GameHUD hudPX = CGame.GameHUD;
                    if (hudPX != null)
                    {
                        hudPX.m_compass.JoypadEnablePosX(true);
                    }
                    break;

                case Type.LockJoypadPosY:
                    GameHUD hudPY = CGame.GameHUD;
                    if (hudPY != null)
                    {
                        hudPY.m_compass.JoypadEnablePosY(true);
                    }
                    break;

                case Type.LockJoypadNegX:
                    GameHUD hudNX = CGame.GameHUD;
                    if (hudNX != null)
                    {
                        hudNX.m_compass.JoypadEnableNegX(true);
                    }
                    break;

                case Type.LockJoypadNegY:
                    GameHUD hudNY = CGame.GameHUD;
                    if (hudNY != null)
                    {
                        hudNY.m_compass.JoypadEnableNegY(true);
                    }
                    break;


                // Re-enables all skill buttons at once, whatever else may have disabled them.
                case Type.LockSkillsButtons:
                    GameHUD hudSkills = CGame.GameHUD;
                    if (hudSkills != null)
                    {
                        hudSkills.m_skillButtons.SkillsEnabled(true);
                    }
                    break;


                // Re-enables all four camera directions, including any that a single-direction
                // lock still holds.
                case Type.LockCamera:
                    controller.m_game.CameraNegYEnabled = true;
                    controller.m_game.CameraPosXEnabled = true;
                    controller.m_game.CameraPosYEnabled = true;
                    controller.m_game.CameraNegXEnabled = true;
                    break;

                case Type.LockCameraPosX:
                    controller.m_game.CameraPosXEnabled = true;
                    break;

                case Type.LockCameraPosY:
                    controller.m_game.CameraPosYEnabled = true;
                    break;

                case Type.LockCameraNegX:
                    controller.m_game.CameraNegXEnabled = true;
                    break;

                case Type.LockCameraNegY:
                    controller.m_game.CameraNegYEnabled = true;
                    break;

                case Type.RecordSkills:
                    player.RecordSkillEvents = false;
                    break;

                case Type.RecordCamera:
                    player.RecordCameraEvents = false;
                    break;

                // Turns free-stage mode off for the owning tutorial, matching the TakeAction case.
                case Type.FreeStage:
                    Tutorial freeStageTutorial = player.TutorialManager.GetTutorialForID(m_tutorialID);
                    if (freeStageTutorial != null)
                    {
                        freeStageTutorial.SetFreeStageActive(false, controller);
                    }
                    break;

                // Removes only the object stored in element by TakeAction, taken from the same
                // Game screen holder.
                case Type.Prefab:
                    CUtilities.logDebug("UndoAction ActionType.Prefab Action " + m_actionID + 
                        " filename = " + m_message);
                    TutorialUIElementHolder prefabHolder = controller.m_game.GetTutorialImageHolderForScreen(CGame.GameScreen.Game);
                    if (prefabHolder != null && element != null)
                    {
                        prefabHolder.RemovePrefab(element);
                    }
                    break;

                default:
                    break;
            }
        }
    }
}
