/*
 * Runs the character selection page of the sign-in menu. It requests the account's character list
 * and shows up to five slot buttons, each with a small camera preview, while the chosen character
 * stands large in the zone scene under a zoomable camera. The list arrives through
 * setCharacterData or the polled UpdateCharacterSelectPage, which set m_dataRetrieved; Update then
 * sets m_readyForTransition and tells the main menu once per opening that the subpage has opened.
 * Slot layout (SetUpCharactersFromPosition) and the large model (SelectCharacter) both read
 * m_characterData, m_firstCharacter and m_selectedCharacterNumber, so they only work once the data
 * arrays are set. Button presses go through buttonPressed, which changes page, scrolls the slot
 * window, or opens the register and delete popups; the camera follows the zoom only after
 * finishedTransition has set the zoom range.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Engine.Enums;
using Assets.Engine.Enums.MainMenu;


//this is the main class for the login screen
internal class CharacterSelect : MonoBehaviour, UIMainMenuSubPage
{
    /// <summary>
    /// Kinds of register prompt; showEngagedPlayerPopup shows message 0, 1 or 2 from
    /// m_popupMessages, matching these values in order.
    /// </summary>
    private enum REGISTER_POPUP_TYPE
    {
        NotDefined = 0,
        EngagedPlayer = 1,
        OptionsAttempt = 2,
    };

    /// <summary>
    /// 60 * 60 * 3.5 = 12600 seconds between guest register prompts, compared in PageOpening
    /// against the time stored on the controller.
    /// </summary>
    internal static double TIME_BETWEEN_REGISTER_PROMPTS_SEC = 60 * 60 * 3.5;

    /// <summary>
    /// Number of slot buttons on screen at once; it sizes every per-slot array and bounds the slot
    /// window loops, and Start finds one set of scene objects per slot by name, so the scene must
    /// hold that many.
    /// </summary>
    private const int CHARACTER_SELECT_BUTTON_CHARACTER_SLOTS_VISABLE = 5;

    /// <summary>
    /// Setting this also switches the 2D UI camera and all slot cameras on or off; Update returns
    /// at once while it is false.
    /// </summary>
    internal bool PageActive
    {
        get { return m_pageActive; }
        set
        {
            m_pageActive = value;
            enableCameras(value);
        }
    }
    /// <summary>
    /// Destroys all loaded character models before marking the page inactive, and clears
    /// m_transistionComplete so UpdateCamera stops moving the player camera until
    /// finishedTransition runs again.
    /// </summary>
    internal void PageClosing()
    {

        clearDown();
        PageActive = false;
        m_transistionComplete = false;

    }
    /// <summary>
    /// Does nothing until Start has found the controller. It resets the zoom and transition flags,
    /// then asks the network manager for the character list; the reply is handled later by
    /// UpdateCharacterSelectPage or setCharacterData, not here.
    /// </summary>
    internal void PageOpening()
    {

        if (m_controller != null)
        {
            // Opening fully zoomed out puts the camera at the far end of its range.
            m_currentZoom = m_desiredZoom = MAX_ZOOM;

            PageActive = true;
            m_cameraMoved = false;
            // Clearing m_cameraMoved lets Update call SubpageOpened once more for this opening.
            m_readyForTransition = false;
            m_loadingCharacterList = true;
            m_dataRetrieved = false;

            m_controller.m_networkManager.requestCharacterList();
            m_loadingCharacterList = true;
            m_dataRetrieved = false;

            // Only a guest (no remembered login name) whose settings require registering is
            // prompted, and only after the interval has passed; for example, last prompt at 1000 s
            // and now 14000 s gives 13000 > 12600, so the popup shows and the new time is stored.
            if ((string.IsNullOrEmpty(m_controller.m_settings.GetLastLoginUserName()))
                && (m_controller.m_settings.GetGuestRegisterRequired() == true))
            {
                // If me more then check time

                double currSeconds = m_controller.SystemcurrentTimeSeconds();
                if ((currSeconds - m_controller.m_lastRegisterRequestTime) > TIME_BETWEEN_REGISTER_PROMPTS_SEC)
                {
                    showEngagedPlayerPopup(true, REGISTER_POPUP_TYPE.EngagedPlayer);
                    m_controller.m_lastRegisterRequestTime = currSeconds;
                }
            }
            else
            {
                // Reached only when the player is not a guest who needs to register; a guest
                // prompted too recently leaves the popup in whatever state it was.
                showEngagedPlayerPopup(false, REGISTER_POPUP_TYPE.NotDefined);
            }

            // The main menu link is cached here because Start does not set it.
            if (m_mainMenuLink == null)
            {
                m_mainMenuLink = m_controller.m_uiMainMenu;
            }

            if (m_lblWorld != null)
            {
                if ((m_controller.m_networkManager != null)
                    && (m_controller.m_networkManager.m_currentWorld != null))
                {
                    m_lblWorld.text = m_controller.m_networkManager.m_currentWorld.GetName();
                }
            }

            // When no heading object was cached, the scene is searched for one instead.
            if (m_lblHeadings != null)
            {
                m_lblHeadings.transform.Find("lblTitle").GetComponent<UILabel>().text = "Character Select";
            }
            else
            {
                GameObject.Find("lblHeadings").transform.Find("lblTitle").GetComponent<UILabel>().text = "Character Select";
            }
        }

    }

    // Use this for initialization
    void Start()
    {

        // Get UI Controller
        try
        {
            // An exception anywhere in this block is swallowed, leaving the controller-derived
            // fields unset; the rest of Start runs either way.
            m_controller = GameObject.Find("ControllerObject").GetComponent<CController>();
            m_controller.m_uiCharacterSelect = gameObject;
            m_controller.m_characterSelectPage = this;

            stringManager = m_controller.StringManager;
            m_texManager = m_controller.m_resourceManager;

            if ((m_controller.m_networkManager != null)
                && (m_controller.m_networkManager.m_currentWorld != null))
            {
                m_lblWorld.text = m_controller.m_networkManager.m_currentWorld.GetName();
            }
        }
        catch (Exception) { }

        // The controls below are all found by exact object name, so renaming one in the scene
        // leaves its field null.
        m_lblHeadings = GameObject.Find("labelHeadings");

        m_lblArea = GameObject.Find("lblArea").GetComponent<UILabel>();
        m_lblName = GameObject.Find("lblName").GetComponent<UILabel>();
        m_lblLevelClass = GameObject.Find("lblLevelClass").GetComponent<UILabel>();

        // Find controls 

        m_btnPlay = CUtilities.RecursiveFind(gameObject, "btnPlay");
        m_btnCreate = GameObject.Find("btnCreate");
        m_btnLeft = GameObject.Find("btnLeftArrow");
        m_btnRight = GameObject.Find("btnRightArrow");
        m_btnBack = CUtilities.RecursiveFind(gameObject, "btnBack");

        m_btnZoom = GameObject.Find("btnZoom");

        m_detailsRoot = GameObject.Find("detailsRoot");

        m_btnWorldSelect = GameObject.Find("btnWorldSelect");
        m_lblWorld = CUtilities.RecursiveFind(m_btnWorldSelect, "lblWorld").GetComponent<UILabel>();

        m_btnOptions = CUtilities.RecursiveFind(gameObject, "btnOptions");

        m_EngagedPlayerPopup = CUtilities.RecursiveFind(gameObject, "EngagedPlayerPopup");
        m_popupMessages = stringManager.ReadStringIDsIntoVector("character_select_popup_messages");
        m_lblRegister = CUtilities.RecursiveFind(m_EngagedPlayerPopup, "lblRegister").GetComponent<UILabel>();
        m_pnlEngagedRegister = CUtilities.RecursiveFind(m_EngagedPlayerPopup, "pnlEngagedRegister");
        m_btnScreenPress = CUtilities.RecursiveFind(m_EngagedPlayerPopup, "btnOffScreenPress");
        // The off-screen press collider is stretched to the screen's pixel size so a tap anywhere
        // outside the popup lands on it; buttonPressed does nothing for that button, so the tap is
        // simply absorbed.
        BoxCollider WindowCollider = m_btnScreenPress.GetComponent<BoxCollider>();
        if (WindowCollider != null)
        {
            Vector3 newSize = WindowCollider.size;
            newSize.x = Screen.width;
            newSize.y = Screen.height;
            WindowCollider.size = newSize;
        }

        m_btnRegisterLater = CUtilities.RecursiveFind(m_EngagedPlayerPopup, "btnRegisterLater");
        m_btnRegisterNow = CUtilities.RecursiveFind(m_EngagedPlayerPopup, "btnRegisterNow");
        m_PlayerCamera = UnityEngine.GameObject.Find("ZoneRoot/Cameras/Camera_Movement");

        m_DeleteCharacterPopup = CUtilities.RecursiveFind(gameObject, "DeleteCharacterPopup");
        m_pnlDeleteCharacter = CUtilities.RecursiveFind(m_DeleteCharacterPopup, "pnlDeleteCharacter");
        m_btnOffDeleteScreenPress = CUtilities.RecursiveFind(m_DeleteCharacterPopup, "btnOffDeleteScreenPress");
        m_btnDeleteBack = CUtilities.RecursiveFind(m_DeleteCharacterPopup, "btnDeleteBack");
        m_btnDeleteCharacter = CUtilities.RecursiveFind(m_DeleteCharacterPopup, "btnDelete");
        m_lblDeleteName = CUtilities.RecursiveFind(m_DeleteCharacterPopup, "lblDeleteName");

        // Only the delete button gets a press listener: holding it starts a three-second timer in
        // OnPress, and releasing it cancels the timer.
        UIEventListener.Get(m_btnDeleteCharacter).onPress += OnPress;

        GameObject ctrlTest = CUtilities.RecursiveFind(gameObject, "Panel");
        m_panel = ctrlTest.GetComponent<UIPanel>();
        
        m_loadingCharacterList = true;
        m_readyForTransition = false;
        m_dataRetrieved = false;

        // Slot i uses the scene objects btnChar{i}Back, btnDeleteChar{i}, btnChar{i}Camera and
        // btnChar{i}; the camera component is cached so Update can place its viewport and
        // enableCameras can toggle it.
        for (int i = 0; i < CHARACTER_SELECT_BUTTON_CHARACTER_SLOTS_VISABLE; i++)
        {
            m_btnCharBack[i] = GameObject.Find("btnChar" + i + "Back");
            m_btnCharBackSprite[i] = m_btnCharBack[i].transform.FindChild("Sprite").GetComponent<UISprite>();
            m_btnCharBackground[i] = GameObject.Find("btnChar" + i + "Back").GetComponent<UISprite>();
            m_btnCharDelete[i] = GameObject.Find("btnDeleteChar" + i);
            m_objCharCameras[i] = GameObject.Find("btnChar" + i + "Camera");
            m_charCameras[i] = m_objCharCameras[i].camera;
            m_btnChars[i] = GameObject.Find("btnChar" + i);
        }

        m_2DUICamera = GameObject.Find("2D UI");

        resize();

        // The page starts invisible (alpha 0) with cameras off; SetFadeVal raises the alpha and
        // turns the cameras back on during the fade-in.
        m_pnlEngagedRegister.GetComponent<UIPanel>().alpha = 0;
        showDeletePopup(false, string.Empty);

        m_panel.alpha = 0;
        m_currentZoom = m_desiredZoom = MAX_ZOOM;
        enableCameras(false);
    }

    // Update is called once per frame
    private void Update()
    {
        // Nothing animates, reads input or places viewports while the page is inactive, because
        // the model controllers are only advanced below.
        if (m_pageActive == false)
        {
            return;
        }
        if ((m_displayedCharacter != null) && (m_displayedCharacter.GetModelController() != null))
        {
            // Moved from update in c_MD5modelcontroller class
            m_displayedCharacter.GetModelController().update();
            m_displayedCharacter.UpdateSubtype();
            UpdateSubtype();

            // Update the idle version of the character model
            if (m_controller.m_settings.GetLowMemory() == false)
            {
                // Stand variations are chosen only outside low-memory mode; otherwise the UI idle
                // animation set by UpdateSubtype keeps playing.
                UpdateIdleAnimation();
            }

            m_displayedCharacter.Visible = true;
            UpdateCamera();             
        }

        if (m_characterModels != null)
        {
            for (int i = 0; i < m_characterModels.Length; i++)
            {
                if ((m_characterModels[i] != null) && (m_characterModels[i].GetModelController() != null))
                {
                    // Moved from update in c_MD5modelcontroller class
                    m_characterModels[i].GetModelController().update();
                    m_characterModels[i].UpdateSubtype();
                }
            }
        }
        updateInput();

        // Deleting needs the button held: OnPress sets a finish time three seconds ahead, and once
        // that time passes with the button still down the request is sent. sendDeleteCharacter
        // clears m_bDeletePressed, so one hold sends once.
        if (m_DeleteCharacterPopup.activeSelf)
        {
            if (checkTimerCondition() && m_bDeletePressed)
            {
                // While a delete reply is pending, the return skips the viewport and transition
                // work for the rest of this frame.
                if (m_waitingForDeleteReply)
                {
                    return;
                }

                sendDeleteCharacter();
            }
        }

        // While the panel is not fully opaque, as during a fade, each slot camera's viewport is
        // moved over its button sprite; the cameras are enabled only once alpha passes 0.01.
        if (m_panel.alpha < 1)
        {
            // Update all the vieports
	        for (int counter = 0; counter < CHARACTER_SELECT_BUTTON_CHARACTER_SLOTS_VISABLE; counter++)
	        {
                // The preview is 78 by 74 UI pixels times m_uiScaling, turned into screen
                // fractions; at scaling 1 on 1280x720 that is 78/1280 = 0.061 by 74/720 = 0.103.
                float width = 78;
                float height = 74;
                width = width * CController.m_uiScaling;
                height = height * CController.m_uiScaling;

                float charWidth = (width / (float)Screen.width);
                float charHeight = (height / (float)Screen.height);

                float valX = m_btnCharBackSprite[counter].transform.position.x;
                // Maps the sprite's world x, in a space where the screen height spans 2 units with
                // 0 at the centre, to a 0..1 viewport fraction; for example x 0.5 on 1280x720
                // gives 0.5*720/2560 + 0.5 = 0.64, and subtracting half the width (0.03) gives a
                // left edge of 0.61.
                valX = (valX * Screen.height) / (Screen.width * 2) + 0.5f;
		        float viewX = valX - (charWidth / 2.0f) ;

                float valY = m_btnCharBackSprite[counter].transform.position.y;
                // Same mapping for y without the aspect term: -1 becomes 0, 0 becomes 0.5 and 1
                // becomes 1.
                valY = (valY) / 2.0f + 0.5f; 

                float viewY = valY - (charHeight / 2.0f) ;

		        m_charCameras[counter].rect = new Rect(viewX, viewY, charWidth, charHeight);
                m_charCameras[counter].enabled = (m_panel.alpha > 0.01f);
	        }
        }

        // m_readyForTransition is only set at the end of a frame, so this runs on the frame after
        // the list arrives. The models are made visible before SubpageOpened so they are in view
        // for the transition.
        if (m_cameraMoved == false && m_readyForTransition && m_mainMenuLink != null)
        {
            // All character select characters to be visible so we can transition them.
            ActivateCharacters();


            m_mainMenuLink.SubpageOpened(this);
            m_cameraMoved = true;        
            m_readyForTransition = false;
        }

        // This stays true on every frame after the list has loaded; m_cameraMoved is what stops
        // SubpageOpened from running again.
        if (!m_loadingCharacterList && m_dataRetrieved)
        {
            m_readyForTransition = true;
        }
    }

    /// <summary>
    /// Plays the UI idle animation once after SelectCharacter sets m_subtypeChanged, but waits,
    /// retrying each frame, until the model reports it is fully loaded; the spellcaster subtype
    /// also hides its offhand out of combat.
    /// </summary>
    private void UpdateSubtype()
    {

        CMD5_ModelController charModelController = m_displayedCharacter.GetModelController();
        if (m_subtypeChanged && charModelController.m_currentModel != null && charModelController.m_currentModel.m_isFullyLoaded)
        {
            charModelController.setAnimation(BASIC_ANIMATIONS.BASIC_ANIMATIONS_UI_SCREEN_IDLE, m_displayedCharacter.GetSubType());
            charModelController.playAnimation(true, true);
            if (m_displayedCharacter.GetSubType() == (int)PROJECTED_CHARACTER_TYPE.PROJ_SPELLCASTER)
            {
            	charModelController.SetHideOffhandOutOfCombat(true);
            }
            else
            {
                charModelController.SetHideOffhandOutOfCombat(false);
            }
            m_subtypeChanged = false;
        }
    }

    // Moved from c_MD5modelcontroller class update method


    /// <summary>
    /// Determine whether to play a standing animation other than the default for the character
    /// </summary>
    private void UpdateIdleAnimation()
    {
        // Determine whether the current animation has finished playing, so that we can process the next one
        if (m_displayedCharacter.GetModelController().AnimationFinished())
        {
            // Clearing the flag lets the check at the end return the model to the UI idle
            // animation.
            m_bIdleAnimating = false;
        }

        // Determine whether to play a variation on the standing animation
        if (m_displayedCharacter.GetModelController().m_bInStandAnimation)
        {
            // The stand counter is divided by 100 and compared with a threshold that starts at 20;
            // a counter of 2130, for example, gives 21.3, which passes.
            float conditionCheck = m_displayedCharacter.GetModelController().IdleStandCounter / 100.0f;
            if (conditionCheck > m_idleStandCondition)
            {
                // We are within the loop for play the alternate standing animation, but just check one of them is actually available for this
                //  character to play
                CMD5_Model model = m_displayedCharacter.GetModelBase();
                if (model != null)
                {
                    // Reset IdleStandCounter
                    m_displayedCharacter.GetModelController().IdleStandCounter = 0.0f;
                    // A new threshold is drawn each time a variation is tried; the integer
                    // Random.Range excludes its upper bound, so it is 10 to 19.
                    m_idleStandCondition = UnityEngine.Random.Range(10, 20);

                    // Quick change to keep track of the behavior of the initial animation
                    int newVariation = (int)(conditionCheck % 4);
                    if (newVariation == m_lastStandVariationPlayed) // 25% chance of reset
                    {
                        newVariation = 0;
                    }
                    switch (newVariation)
                    {
                    // Case 0 sets the plain stand animation without setting m_bIdleAnimating.
                    // m_lastStandVariationPlayed is updated only when a variation actually starts,
                    // so an unavailable variation leaves it unchanged.
                    case 0:
                        m_displayedCharacter.GetModelController().setAnimation(BASIC_ANIMATIONS.BASIC_ANIMATIONS_STAND, m_displayedCharacter.GetModelController().Character.GetSubType());
                        break;

                    case 1:
                        if (model.GetAnimAvailableForSubtype(BASIC_ANIMATIONS.BASIC_ANIMATIONS_STAND_VARIATION1, m_displayedCharacter.GetModelController().Character.GetSubType()))
                        {
                            startIdleAnimation(m_displayedCharacter.GetModelController(), (int)BASIC_ANIMATIONS.BASIC_ANIMATIONS_STAND_VARIATION1);
                            m_lastStandVariationPlayed = newVariation;
                        }
                        break;

                    case 2:
                        if (model.GetAnimAvailableForSubtype(BASIC_ANIMATIONS.BASIC_ANIMATIONS_STAND_VARIATION2, m_displayedCharacter.GetModelController().Character.GetSubType()))
                        {
                            startIdleAnimation(m_displayedCharacter.GetModelController(), (int)BASIC_ANIMATIONS.BASIC_ANIMATIONS_STAND_VARIATION2);
                            m_lastStandVariationPlayed = newVariation;
                        }
                        break;

                    case 3:
                        if (model.GetAnimAvailableForSubtype(BASIC_ANIMATIONS.BASIC_ANIMATIONS_STAND_VARIATION3, m_displayedCharacter.GetModelController().Character.GetSubType()))
                        {
                            startIdleAnimation(m_displayedCharacter.GetModelController(), (int)BASIC_ANIMATIONS.BASIC_ANIMATIONS_STAND_VARIATION3);
                            m_lastStandVariationPlayed = newVariation;
                        }
                        break;

                    default: 
                        break;
                    }
                }
            }
        }

        // While no variation is running, the UI idle animation is set again on every frame.
        if (!m_bIdleAnimating)
        {
            m_displayedCharacter.GetModelController().setAnimation(BASIC_ANIMATIONS.BASIC_ANIMATIONS_UI_SCREEN_IDLE, m_displayedCharacter.GetModelController().Character.GetSubType());
        }
    }

    // Tell the models that they can be visible and properly build.
    private void ActivateCharacters()
    {
        // Activate all the buildy models we have built for the character switcher
        if (m_displayedCharacter != null)
        {
            m_displayedCharacter.Visible = true;
        }

        // setCharacterData must have built m_characterModels before this runs; empty slots and
        // models without a controller are skipped.
        for (int counter = 0; counter < m_characterModels.Length; counter++)
        {
            CCharacter testChar = m_characterModels[counter];

            if ((testChar != null) && (testChar.GetModelController() != null))
            {
                testChar.Visible = true;
            }
        }
    }

    /// <summary>
    /// Returns true once the finish time is reached. After a release the finish time is zero or
    /// below, so this returns true at once; only m_bDeletePressed then keeps the delete from being
    /// sent.
    /// </summary>
    private bool checkTimerCondition()
    {
        if (m_controller.SystemcurrentTimeSeconds() >= m_timerFinishTime)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Does nothing if the model has no such animation for its subtype; m_bIdleAnimating is set
    /// only when the animation really starts.
    /// </summary>
    public void startIdleAnimation(CMD5_ModelController modelController, int AnimationNumber)
    {
        if (modelController != null )
        {
            // override animation if possible
            bool avail = modelController.getAnimationIsAvailable(
                (BASIC_ANIMATIONS)AnimationNumber, modelController.Character.GetSubType() );

            if ( avail )
            {
                m_bIdleAnimating = true;

                modelController.setAnimation(
                    (BASIC_ANIMATIONS)AnimationNumber,
                    modelController.Character.GetSubType() );

                modelController.playAnimation(true, false);                
            }
        }
    }

    private void updateInput()
    {
        // Holding PageUp divides the desired distance by 1.01 on each frame (zooming in), and
        // PageDown multiplies it; ten frames of PageUp from 10 give about 9.05, so the speed
        // depends on frame rate.
        if (Input.GetKey(KeyCode.PageUp))
        {
            m_desiredZoom /= 1.01f;
            ClampZoomBounds();
        }

        else
            if (Input.GetKey(KeyCode.PageDown))
            {
                m_desiredZoom *= 1.01f;
                ClampZoomBounds();
            }
    }

    /// <summary>
    /// Both branches read the network manager's single command status; which request it answers is
    /// decided by which flag is set, the list load or the delete.
    /// </summary>
    internal void UpdateCharacterSelectPage()
    {
        if (m_loadingCharacterList)
        {
            NetworkCommandStatus result = m_controller.m_networkManager.m_currentCommandStatus;
            if (result == NetworkCommandStatus.Accepted)
            {
                m_loadingCharacterList = false;
                m_dataRetrieved = true;

                // The first reply shows the slot window from index 0 and selects slot 0.
                SetUpCharactersFromPosition(0);
                SelectCharacter(0);
                CUtilities.logDebug("****************CHARACTER LIST RECIEVED*********************");
            }
            else if (result == NetworkCommandStatus.Error)
            {
                // If the network command has finished and has returned an error the popup an error and return to the login page.
                m_loadingCharacterList = false;
                // On error m_dataRetrieved stays false, so Update never flags the transition for
                // this opening.
                m_controller.CreateAlert("Character Slots", m_controller.m_networkManager.m_currentNetworkCommandReplyString);
            }
        }

        if (m_waitingForDeleteReply)
        {
            CUtilities.logDebug("Waiting on delete reply");

            NetworkCommandStatus result = m_controller.m_networkManager.m_currentCommandStatus;
            if (result == NetworkCommandStatus.Accepted)
            {
                // A successful delete requests a fresh list; the loading flag makes the next
                // Accepted status rebuild the slots.
                m_loadingCharacterList = true;
                m_controller.m_networkManager.requestCharacterList();
                m_dataRetrieved = false;
                m_waitingForDeleteReply = false;
            }
            else if (result == NetworkCommandStatus.Error)
            {
                // If the network command has finished and has returned an error the popup an error and return to the login page.
                m_loadingCharacterList = false;
                // On failure the existing list is kept and marked retrieved, so the page stays
                // usable.
                m_dataRetrieved = true;
                m_controller.CreateAlert("Failed to delete character", m_controller.m_networkManager.m_currentNetworkCommandReplyString);
                m_waitingForDeleteReply = false;
            }
        }
    }

    private void showEngagedPlayerPopup(bool enable, REGISTER_POPUP_TYPE popupType)
    {
        if (m_lblRegister != null)
        {
            if (popupType == REGISTER_POPUP_TYPE.OptionsAttempt)
            {
                m_lblRegister.text = stringManager.GetStringForID(m_popupMessages, 2);
            }
            else if (popupType == REGISTER_POPUP_TYPE.EngagedPlayer)
            {
                m_lblRegister.text = stringManager.GetStringForID(m_popupMessages, 1);
            }
            else
            {
                m_lblRegister.text = stringManager.GetStringForID(m_popupMessages, 0);
            }
        }

        m_EngagedPlayerPopup.SetActive(enable);
    }

    /// <summary>
    /// The name label is only written when showing the popup; hiding leaves the old text in place.
    /// </summary>
    private void showDeletePopup(bool enable, string characterName)
    {
        if (enable)
        {
            m_lblDeleteName.GetComponent<UILabel>().text = characterName;
        }
        m_DeleteCharacterPopup.SetActive(enable);
    }

    /// <summary>
    /// Press listener for the delete button: press down starts the hold timer, release clears both
    /// the press flag and the timer.
    /// </summary>
    void OnPress(GameObject go, bool down)
    {
        if (down == true)
        {
            m_bDeletePressed = true;
            // The button must stay down 3 seconds from now before Update sends the delete.
            m_timerFinishTime = m_controller.SystemcurrentTimeSeconds() + 3.0;
        }
        else
        {
            m_bDeletePressed = false;
            m_timerFinishTime = -0.0;
        }
    }

    /// <summary>
    /// Deletes the character at m_selectedCharacterNumber; SelectCharacter refuses other slots
    /// while the popup is open, so this is the character named in the popup.
    /// </summary>
    private void sendDeleteCharacter()
    {
        CUtilities.logDebug("Sending delete character");
        m_controller.m_networkManager.sendDeleteCharacter(m_characterData[m_selectedCharacterNumber].m_ServerCharacter_id, m_characterData[m_selectedCharacterNumber].GetName());
        m_waitingForDeleteReply = true;
        // Resetting the timer and the press flag keeps Update from sending a second request for
        // the same hold.
        m_timerFinishTime = -1.0;
        m_bDeletePressed = false;

        showDeletePopup(false, string.Empty);
	}

    //Sets create/play buttons and characters based on new position
    private void SetUpCharactersFromPosition(int position)
    {
        // position is the character index shown in the leftmost of the five buttons; nothing is
        // laid out before the list has arrived.
        if (!m_dataRetrieved)
        {
            return;
        }

        if (position > 0)
        {
            CUtilities.SetActiveRecursively(m_btnLeft,true);
        }
        else
        {
            CUtilities.SetActiveRecursively(m_btnLeft,false);
        }

        // The right arrow shows only when more than five slots remain from position onward and
        // position is below m_numberOfCreatedCharacters; with 8 slots at position 2, 6 > 5, so it
        // shows when that count is above 2.
        if (((m_numberOfCharacterSlots - position) > CHARACTER_SELECT_BUTTON_CHARACTER_SLOTS_VISABLE) && (position < m_numberOfCreatedCharacters))
        {
            CUtilities.SetActiveRecursively(m_btnRight,true);
        }
        else
        {
            CUtilities.SetActiveRecursively(m_btnRight,false);
        }

        // Every model first goes back to the default layer and under the page, so models scrolled
        // out of view are no longer attached to a slot camera.
        for (int alpha = 0; alpha < m_characterModels.Length; alpha++)
        {

			if(m_characterModels[alpha] != null && m_characterModels[alpha].GetModelController() != null)
			{
				m_characterModels[alpha].GetModelController().setLayer((int)CHARACTERRENDERLAYERS.CHARACTERRENDERLAYERS_DEFAULT);
                m_characterModels[alpha].GetModelBase().m_rootObjectTransform.parent = m_controller.m_uiCharacterSelect.transform;
			}

        }

        for (int i = 0; i < CHARACTER_SELECT_BUTTON_CHARACTER_SLOTS_VISABLE; i++)
        {
            // Indexes past the real plus purchase slots wrap to the start; with 3 slots and 2
            // purchase slots at position 1, button 4 gets 5, which wraps to 0.
            int currentCharPos = position + i;
            if (currentCharPos >= m_numberOfCharacterSlots + m_numberOfBuySlots)
            {
                currentCharPos -= m_numberOfCharacterSlots + m_numberOfBuySlots;
            }

            // The delete button appears only under the selected slot, and only when that index is
            // below m_numberOfCreatedCharacters.
            if (currentCharPos == m_selectedCharacterNumber)
            {
                CUtilities.SetActiveRecursively(m_btnCharDelete[i], true);

                m_btnCharBackground[i].spriteName = "class_select_bg_1x";

                if (currentCharPos < m_numberOfCreatedCharacters)
                {
                    CUtilities.SetActiveRecursively(m_btnCharDelete[i], true);
                }
                else
                {
                    CUtilities.SetActiveRecursively(m_btnCharDelete[i], false);
                }

            }
            else
            {
                CUtilities.SetActiveRecursively(m_btnCharDelete[i], false);
            }



            // Indexes at or beyond m_numberOfCharacterSlots are purchase slots and get the lock
            // sprite instead of a model.
            if (currentCharPos >= m_numberOfCharacterSlots)
            {
                // show a purchase slot icon
                m_btnCharBackground[i].spriteName = "class_select_bg_1x";
                m_btnCharBackground[i].enabled = true;

                if (m_btnCharBack[i].transform.FindChild("Sprite"))
                {
                    GameObject spriteGameObject = m_btnCharBack[i].transform.FindChild("Sprite").gameObject;
                    spriteGameObject.GetComponent<UISprite>().spriteName = "class_select_lock_1x";
                    spriteGameObject.SetActive(true);
                }

            }
            else if (m_characterData[currentCharPos] == null)
            {
                // show an add button
                m_btnCharBackground[i].spriteName = "class_select_bg_1x";

                if (m_btnCharBack[i].transform.FindChild("Sprite"))
                {
                    GameObject spriteGameObject = m_btnCharBack[i].transform.FindChild("Sprite").gameObject;
                    spriteGameObject.SetActive(true);
                }
            }
            else if (m_characterData[currentCharPos] != null)
            {
                // character data is loaded, use it to...
                m_btnCharBackground[i].spriteName = "class_select_bg_1x";

                if (m_btnCharBack[i].transform.FindChild("Sprite"))
                {
                    GameObject spriteGameObject = m_btnCharBack[i].transform.FindChild("Sprite").gameObject;
                    spriteGameObject.SetActive(false);
                }

                // A model is loaded the first time its slot scrolls into view, at Immediate
                // priority, so the model base exists for the positioning below.
                CMD5_Model currentModel = m_characterModels[currentCharPos].GetModelBase();

                if (currentModel == null)
                {
                    // If we don't currently have this character in where its going to be rendered then
                    //  load it.
                    m_characterModels[currentCharPos].LoadModel(null, m_texManager, CHARACTER_TYPE.CHARACTER_TYPE_THE_PLAYER, CBGLoadingTask.Priority.Immediate );
                    currentModel = m_characterModels[currentCharPos].GetModelBase();
                }

                // by this point we will know that we have either loaded the model
                // our we already had it so just position it...
                currentModel.m_rootObjectTransform.parent = m_objCharCameras[i].transform;
                // The model in button i goes on layer 27 + i, so buttons 0 to 4 use layers 27 to
                // 31 and each preview has a layer of its own.
                m_characterModels[currentCharPos].GetModelController().setLayer(27 + i);
                m_characterModels[currentCharPos].GetModelController().HideMainhandForDurationOfCurrentAnimation(true);
                m_characterModels[currentCharPos].GetModelController().HideOffhandForDurationOfCurrentAnimation(true);

                // Fixed rotation and position in the slot camera's local space, so every preview
                // is framed the same way.
                Quaternion modelrot =
                    Quaternion.AngleAxis(-1.85f, Vector3.right) *
                    Quaternion.AngleAxis(192.4f, Vector3.up);

                currentModel.m_rootObjectTransform.localRotation = modelrot;
                currentModel.m_rootObjectTransform.localPosition = new Vector3(-0.2f, -178.6f, 71.86f);

                // Normalisation to the characters' current scale, to ensure the right level of zoom.
                float orig_scale = (110.0f) / m_characterModels[currentCharPos].CharacterData.GetAppearance().GetScale();
                // For example, an appearance scale of 1.1 gives 110 / 1.1 = 100 on each axis, and
                // 2.0 gives 55, so larger characters get a smaller transform.
                currentModel.m_rootObjectTransform.localScale = new Vector3(orig_scale, orig_scale, orig_scale);
                // A newly placed model takes the panel's current fade, so it does not appear at
                // full alpha during a fade.
                currentModel.CameraAlpha = m_panel.alpha;
                currentModel.HasShadows(false);

            }

        }

        // Recorded so the arrows, the slot buttons and SetFadeVal all work from the same window.
        m_firstCharacter = position;
    }

    //Selects new character and takes user to correct page.
    private void SelectCharacter(int characterNumber)
    {
        CUtilities.logDebug("selecting Character"); // Check not adding 100 time

        if (!m_dataRetrieved)
        {
            return;
        }

        // Indexes past the real plus purchase slots wrap, as in SetUpCharactersFromPosition.
        if (characterNumber >= m_numberOfCharacterSlots + m_numberOfBuySlots)
        {
            characterNumber -= (m_numberOfCharacterSlots + m_numberOfBuySlots);
        }

        // While the delete popup is open, clicks on other slots are ignored so the pending delete
        // still refers to the named character; the same slot can still be selected again.
        if ((characterNumber != m_selectedCharacterNumber) && m_DeleteCharacterPopup.activeSelf)
        {
            return;
        }

        if (characterNumber < m_numberOfCharacterSlots)
        {
			//If we have character date
			if(m_characterData[characterNumber] != null)
			{
                // The previous large model is destroyed, and a fresh CCharacter is built from a
                // copy of the slot's data, kept apart from the slot's preview model.
                if(m_displayedCharacter != null) {
                    m_displayedCharacter.DestroyModel();
                }

				m_displayedCharacter = new CCharacter(m_controller);

                m_displayedCharacter.CharacterData.CopyCharacterData(m_characterData[characterNumber]);
				m_displayedCharacter.Visible = true;  // should be moved if possible
				
				//Get Character information
                CLASS_TYPE classtype = m_characterData[characterNumber].GetClassType();
                uint zoneId = m_characterData[characterNumber].GetZoneID();

				//Fill in the correct details
                m_lblName.text = m_characterData[characterNumber].GetName();
                string zoneName = m_controller.getZoneName((int)zoneId);
                if (zoneName != null)
                {
                    m_lblArea.text = zoneName;
                }
                else
                {
                    m_lblArea.text = string.Empty;
                }

                // Build up the class string
                CCharacterClassNameManager classNameManager = m_controller.GetClassNameManager(); 

                string tempString = classNameManager.GetClassNameForType(classtype);
                // For example, level 12 produces "Level 12 " followed by the class name.
                m_lblLevelClass.text = "Level " + m_characterData[characterNumber].m_level.ToString() + " " + tempString;

                GameObject zoneroot = GameObject.Find("ZoneRoot");

                // The large model loads under ZoneRoot on the player layer, at m_charPos, turned
                // m_charAngle degrees about the vertical axis, at root scale 2.2.
                m_displayedCharacter.LoadModel(zoneroot, m_texManager, CHARACTER_TYPE.CHARACTER_TYPE_THE_PLAYER, CBGLoadingTask.Priority.Immediate);

                // Get and position the model
                CMD5_Model currentModel = m_displayedCharacter.GetModelBase();

                m_displayedCharacter.GetModelController().setLayer((int)CHARACTERRENDERLAYERS.CHARACTERRENDERLAYERS_PLAYER);
                m_displayedCharacter.SetPos(m_charPos);
                currentModel.m_rootObjectTransform.localPosition = m_charPos;
                currentModel.m_rootObjectTransform.localRotation = Quaternion.AngleAxis( m_charAngle, Vector3.up );
                currentModel.setRootScale( 2.2f );

				CUtilities.SetActiveRecursively(m_btnPlay,true);
				CUtilities.SetActiveRecursively(m_btnCreate,false);

                // Moved from update in c_MD5modelcontroller class
                CMD5_ModelController charModelController = m_displayedCharacter.GetModelController();
                if (charModelController != null)
                {
                    CMD5_Model marchingModel = charModelController.m_currentModel;
                    if (marchingModel != null)
                    {
                        // Clearing the animation and setting m_subtypeChanged makes UpdateSubtype
                        // start the UI idle animation once the model is fully loaded.
                        marchingModel.ClearCurrentAnim();                        
                    }
                    m_subtypeChanged = true;

                    // Just to clamp the bounds of the zoom within range okay.
                    ClampZoomBounds();
                }
            }
			//Else if no character here but previous page wasn't the character create page - but there ARE already characters present. Go to character create
            else
            {
                // For an empty slot: when returning from character create with no characters, the
                // page stays here and shows the Create button; otherwise the page moves straight
                // on to character create.
                bool atLeastOneCharactersPresent = m_numberOfCreatedCharacters > 0;
                if (m_mainMenuLink.PreviousPage == SIGNIN_PAGES.CharacterCreate && !atLeastOneCharactersPresent) {
                    m_lblName.text = string.Empty;
                    m_lblArea.text = string.Empty;
                    m_lblLevelClass.text = string.Empty;
					CUtilities.SetActiveRecursively(m_btnPlay,false);
					CUtilities.SetActiveRecursively(m_btnCreate,true);
                    if(m_displayedCharacter != null) {
                        m_displayedCharacter.DestroyModel();
                    }
                } else {
                    m_mainMenuLink.SetNextPage(SIGNIN_PAGES.CharacterCreate);
                    m_lblName.text = string.Empty;
                    m_lblArea.text = string.Empty;
                    m_lblLevelClass.text = string.Empty;
					CUtilities.SetActiveRecursively(m_btnPlay,false);
					CUtilities.SetActiveRecursively(m_btnCreate,true);
                    if(m_displayedCharacter != null) {
                        m_displayedCharacter.DestroyModel();
                    }
                }
            }
        }
        else
        {
            //Give alert with information to find buy new slots in the store
            m_controller.CreateAlert("Extra Character Slots","Extra Character Slots can be purchased from the Item Shop in game.");
            // Purchase slots show an alert and leave the selection unchanged.
            return;
        }

        // Reached for real slots only, whether occupied or empty.
        m_selectedCharacterNumber = characterNumber;

    }

    /// <summary>
    /// The camera runs along a line: zoom is the horizontal distance back from m_charPos, and the
    /// height blends from MIN_Y at full zoom out to the character's face at full zoom in.
    /// </summary>
    private void UpdateCamera()
    {
        if (m_currentZoom != m_desiredZoom)
        {
            // The zoom moves toward its target at most 10 units per second; at 60 fps that is
            // about 0.167 per frame.
            float zoomDiff = m_desiredZoom - m_currentZoom;
            zoomDiff = Mathf.Clamp(zoomDiff, -Time.deltaTime * 10, Time.deltaTime * 10);
            m_currentZoom = m_currentZoom + zoomDiff;
            ClampZoomBounds();
        }

        // The factor is 0 at MAX_ZOOM and 1 at MIN_ZOOM; with MAX 10, MIN 4 and current 7 it is
        // 0.5, halfway between MIN_Y and the face height.
        float yValFactor = Mathf.Clamp01((MAX_ZOOM - m_currentZoom) / (MAX_ZOOM - MIN_ZOOM));
        Vector3 newFacePosition = m_displayedCharacter.GetModelController().getKeyBonePos(BONE_POSITION.BONE_POSIITON_HEAD, new Vector3(0, -0.1f /* Slight offset to compensate for OBJ rotation*/, 0));

        // Vector3.zero means no face position yet, so the first frame snaps to the head bone and
        // later frames ease toward it by 2 * deltaTime.
        if (facePosition == Vector3.zero)
        {
            facePosition = newFacePosition;
        }
        else
        {
            facePosition = Vector3.Lerp(facePosition, newFacePosition, 2 * Time.deltaTime); // Interpolation
        }

        m_yoffset = yValFactor * (facePosition.y - MIN_Y) + MIN_Y;

        Vector3 newPos = (m_charPos);
        newPos.y = m_yoffset;
        // The camera goes m_currentZoom units back from the character against m_zoomDirection, at
        // the height computed above.
        newPos -= (m_currentZoom) * m_zoomDirection;

        // The main menu gets the position on every frame; the player camera is moved only after
        // finishedTransition.
        m_mainMenuLink.UpdateSelectCameraZoom(newPos);

        if (m_transistionComplete)
        {
            m_PlayerCamera.transform.localPosition = newPos;
        }
    }

    //Update arrays to reflect new data
    internal void setCharacterData(int numCharacterSlots, CCharacterData[] newData, int lastSelectedID)
    {
        CUtilities.logDebug("start set chardata");
        // Models from any earlier list are destroyed first.
        clearDown();

        m_numberOfCreatedCharacters = 0;
        m_numberOfCharacterSlots = numCharacterSlots;
        m_characterData = newData;
        m_characterModels = new CCharacter[m_numberOfCharacterSlots];

        for (int i = 0; i < m_numberOfCharacterSlots; i++)
        {
            if (m_characterData[i] != null)
            {
                // This records the highest occupied index plus one, not a count; slots [A, null,
                // B] give 3, so gaps below the last character count as created.
                m_numberOfCreatedCharacters = i + 1;
                // Each occupied slot gets its own preview CCharacter; its model is loaded later by
                // SetUpCharactersFromPosition.
                m_characterModels[i] = new CCharacter(m_controller);

                m_characterModels[i].CharacterData.CopyCharacterData(m_characterData[i]);
                m_characterModels[i].Visible = true;

            }
            else
            {
                m_characterModels[i] = null;
            }
        }

        // With fewer than five real slots, purchase slots fill the rest of the buttons; 3 slots
        // give 2 purchase slots.
        if (numCharacterSlots < CHARACTER_SELECT_BUTTON_CHARACTER_SLOTS_VISABLE)
        {
            m_numberOfBuySlots = CHARACTER_SELECT_BUTTON_CHARACTER_SLOTS_VISABLE - numCharacterSlots;
        }
        else
        {
            numCharacterSlots = 1;
        }

        // Marks the list as received here as well, then selects the last played character by its
        // server id.
        if (m_loadingCharacterList)
        {
            m_loadingCharacterList = false;
            m_dataRetrieved = true;

            setSelectedCharacter( lastSelectedID );

            CUtilities.logDebug("****************CHARACTER LIST RECIEVED*********************");
        }
    }

    //Destroy arrays
    internal void clearDown()
    {

        // Each slot model is destroyed and its entry nulled; the large model is destroyed but its
        // reference is kept, and then the shared static animation cache is cleared.
        if (m_characterModels != null)
        {
            for (int i = 0; i < m_characterModels.Length; i++)
            {
                if ( m_characterModels[i] != null )
                {
                    m_characterModels[i].DestroyModel();
		            m_characterModels[i] = null;
                }
            }
        }

        if(m_displayedCharacter != null) {
            m_displayedCharacter.DestroyModel();
        }

        CController.m_AnimationCache.clearCache();
    }

    //Pressed back button
    private void GoBack()
    {
        // Logs out and hands the large model to the main menu; dropping the page's own reference
        // means a later clearDown here will not destroy it.
        m_controller.m_networkManager.logout();
        m_controller.m_networkManager.m_readyToConnect = false;
        m_mainMenuLink.DisplayedCharacter = m_displayedCharacter;
        m_displayedCharacter = null;
        m_controller.setState(ControllerState.Menu);
        m_mainMenuLink.SetNextPage(Assets.Engine.Enums.MainMenu.SIGNIN_PAGES.MainMenu);
    }

    //Button called from script - both button and mouse works
    internal void buttonPressed(GameObject button)
    {
        // Play stores the chosen character's name and server id, saves its id as last selected and
        // marks the game start as pending; an empty slot does nothing.
        if (button == m_btnPlay)
        {
            if (m_characterData[m_selectedCharacterNumber] != null)
            {
                m_controller.setPlayer(m_characterData[m_selectedCharacterNumber].GetName(), m_characterData[m_selectedCharacterNumber].m_ServerCharacter_id );
                m_controller.m_settings.SetLastSelectedCharacterID( (int)m_characterData[m_selectedCharacterNumber].m_ServerCharacter_id );
                m_controller.m_gameStartPending = true;
            }
        }
        else if (button == m_btnCreate)
        {
            m_mainMenuLink.SetNextPage(SIGNIN_PAGES.CharacterCreate);
        }
		else if(button == m_btnBack)
        {
            GoBack();
        }
        // makes the right button not go out of bounds
        else if (button == m_btnRight)
        {
            // The window moves one slot at a time, capped at the last real slot;
            // SetUpCharactersFromPosition decides whether the arrow stays visible.
            int newPos = m_firstCharacter + 1;

            if (newPos >= m_numberOfCharacterSlots)
            {
                newPos = m_numberOfCharacterSlots - 1;
            }

			SetUpCharactersFromPosition(newPos);
        }
        else if (button == m_btnLeft)
        {
            int newPos = m_firstCharacter - 1;

            if (newPos < 0)
            {
                newPos = 0;
            }

			SetUpCharactersFromPosition(newPos);
        }

		// Don't forget to add new buttons to CController update loop

        else if (button == m_btnWorldSelect)
        {
            // always request a world

            // Unload the characters etc
            clearDown();
            // request to move to the world select page
            m_mainMenuLink.SetNextPage(SIGNIN_PAGES.WorldSelect);

            // set to the world select state
            m_controller.m_networkManager.m_currentWorld = null;
            // Clearing the world and setting the need-world-select state after logout sends the
            // connection flow back to world selection.
            m_controller.m_networkManager.logout();
            m_controller.m_networkManager.SetConnectionState(NetworkConnectionStatus.CS_NeedWorldSelect);
        }
        else if (button == m_btnOptions)
        {
            // A registered user (remembered login name) reaches account options; a guest gets the
            // register prompt with the options message.
            if (!string.IsNullOrEmpty(m_controller.m_settings.GetLastLoginUserName()))
            {
                m_mainMenuLink.SetNextPage(SIGNIN_PAGES.AccountOptions);
            }
            else
            {
                showEngagedPlayerPopup(true, REGISTER_POPUP_TYPE.OptionsAttempt);
            }
        }
        else if (button == m_btnRegisterNow)
        {
            // The connection is dropped before the register page opens.
            m_controller.m_networkManager.disconnect();
            m_mainMenuLink.SetNextPage(SIGNIN_PAGES.RegisterAccount);
        }
        else if (button == m_btnRegisterLater)
        {
            showEngagedPlayerPopup(false, REGISTER_POPUP_TYPE.NotDefined);
        }
        else if (button == m_btnScreenPress)
        {

        }
        else if (button == m_btnOffDeleteScreenPress)
        {
            showDeletePopup(false, string.Empty);
        }
        else if (button == m_btnDeleteBack)
        {
            showDeletePopup(false, string.Empty);
        }
        else
        {
            for (int i = 0; i < CHARACTER_SELECT_BUTTON_CHARACTER_SLOTS_VISABLE; i++)
            {
                if (button == m_btnChars[i])
                {
                    // Selecting and then redrawing the same window moves the highlight and the
                    // delete button to the clicked slot.
                    SelectCharacter(i + m_firstCharacter);
                    SetUpCharactersFromPosition(m_firstCharacter);
                    break;
                }
                else if (button == m_btnCharDelete[i])
                {
                    // The popup names the selected character, which is the same index
                    // sendDeleteCharacter uses.
                    showDeletePopup(true, "< " + m_characterData[m_selectedCharacterNumber].GetName() + " >");
                }
            }
        }
    }

    //Pass in a characters ID number
    internal void setSelectedCharacter(int characterno)
    {
        // Finds the character by server id rather than index and moves the window only as far as
        // needed to show it. With the window at 0 and the match at 6, 0 + 5 <= 6 gives 6 - 4 = 2,
        // showing indexes 2 to 6.
        int firstChar = m_firstCharacter;
        for (int i = 0; i < m_numberOfCharacterSlots; i++)
        {
            CCharacterData charData = m_characterData[i];
            if ((charData != null) && (charData.m_ServerCharacter_id == characterno))
            {
                // Work out where to position the start of the five characters we show on the screen starting with this
                //  character.
                if (firstChar > i)
                {
                    firstChar = i;
                }
                if ((firstChar + CHARACTER_SELECT_BUTTON_CHARACTER_SLOTS_VISABLE) <= i)
                {
                    // i is on the second screen
                    firstChar = i - (CHARACTER_SELECT_BUTTON_CHARACTER_SLOTS_VISABLE - 1);
                }

                if (firstChar < 0)
                {
                    firstChar = 0;
                }

                SelectCharacter(i);
                SetUpCharactersFromPosition(firstChar);
                return;
            }
	    }

        // No match, as for an id of a deleted character, falls back to slot 0 with the window at
        // 0.
        SelectCharacter(0);
        SetUpCharactersFromPosition(0);
    }

    /// <summary>
    /// Rescales each popup, panel and button through the controller; the slot buttons are covered
    /// by looping over m_btnChars.
    /// </summary>
    private void resize()
    {
        CController.resizeObject(m_EngagedPlayerPopup);
        CController.resizeObject(m_DeleteCharacterPopup);
        CController.resizeObject(m_detailsRoot);
        CController.resizeObject(m_lblHeadings);
        CController.resizeObject(m_btnBack);
        CController.resizeObject(m_btnLeft);
        CController.resizeObject(m_btnRight);
        CController.resizeObject(m_btnWorldSelect);
        CController.resizeObject(m_btnOptions);
        for (int i = 0; i < m_btnChars.Length; i++)
            CController.resizeObject(m_btnChars[i]);
    }

    /// <summary>
    /// Records the pinch baseline and the pointer position so the next Drag works from them.
    /// </summary>
    internal void PressUp()
    {
        if (Input.touches.Count() >= 2)
        {
            m_oldPinchDistance = (Input.touches[1].position - Input.touches[0].position).magnitude;
        }
        m_pointerPos = CGame.getPointerPos();
    }
    /// <summary>
    /// Same as PressUp, but the pinch baseline is taken only on mobile.
    /// </summary>
    internal void PressDown()
    {
        if (CUtilities.isMobile() && Input.touches.Count() >= 2)
        {
            m_oldPinchDistance = (Input.touches[1].position - Input.touches[0].position).magnitude;
        }
        m_pointerPos = CGame.getPointerPos();
    }

    /// <summary>
    /// Fades the main panel, the register panel and the preview models currently in the window;
    /// models outside the window keep their alpha.
    /// </summary>
    public void SetFadeVal(float currentFade)
    {
        m_panel.alpha = currentFade;
        m_pnlEngagedRegister.GetComponent<UIPanel>().alpha= currentFade;

        for (int b = 0; b < CHARACTER_SELECT_BUTTON_CHARACTER_SLOTS_VISABLE; b++)
        {
            int counter = m_firstCharacter + b;

            // The checks cover a window that runs past the array end or a slot whose model has not
            // loaded yet.
            if ((m_characterModels != null) &&
                (counter < m_characterModels.Length) &&
                (m_characterModels[counter] != null) &&
                (m_characterModels[counter].GetModelBase() != null))
            {
                m_characterModels[counter].GetModelBase().CameraAlpha = currentFade;
            }
        }

        // Any positive fade turns the cameras on; a fade of zero leaves only the 2D view drawing
        // nothing 3D.
        if (currentFade > 0)
        {
            enableCameras(true);
        }
        else
        {
            // Draw 2D story view only
            enableCameras(false);
        }
    }

    public float GetFadeVal()
    {
        return m_panel.alpha;
    }

    public int getCreatedChars()
    {
        return m_numberOfCreatedCharacters;
    }

    /// <summary>
    /// Destroys the models before the page object, then clears the controller's reference to the
    /// page.
    /// </summary>
    public void DestroySelf()
    {
        clearDown();
        Destroy(gameObject);
        m_controller.m_uiCharacterSelect = null;
    }

    public SIGNIN_PAGES GetPageType()
    {
        return SIGNIN_PAGES.CharacterSelect;
    }

    /// <summary>
    /// Called when the page transition ends; from then on UpdateCamera moves the player camera.
    /// </summary>
    public void finishedTransition()
    {
        // Unload resources that were loaded for the world select models
        ResourceLocator.UnloadUnusedResources();

        m_transistionComplete = true;

        // The zoom range is taken from where the camera ended up: MAX_ZOOM becomes its distance to
        // m_charPos as measured by Magnitude2D, the direction is flattened to the horizontal, and
        // MIN_Y becomes its height. At full zoom out the blend factor is 0, so the camera stays at
        // that height.
        m_currentZoom = m_desiredZoom = MAX_ZOOM = C3DMath.Magnitude2D(m_PlayerCamera.transform.localPosition - m_charPos);
        m_zoomDirection = m_charPos - m_PlayerCamera.transform.localPosition;
        m_zoomDirection.y = 0;
        m_zoomDirection.Normalize();
        MIN_Y = m_PlayerCamera.transform.localPosition.y;
    }

    //Switch between using 3D camera and just drawing 2DUI
    public void enableCameras(bool enable)
    {
        // Toggles the camera under the 2D UI object together with every slot camera.
        m_2DUICamera.GetComponentInChildren<Camera>().enabled = enable;
        for (int counter = 0; counter < m_charCameras.Length; counter++)
            m_charCameras[counter].enabled = enable;
    }

    /// <summary>
    /// Same path as the on-screen back button.
    /// </summary>
    public void androidBackButton()
    {
        GoBack();
    }

    #region zoom
    /// <summary>
    /// Not const because finishedTransition replaces it with the measured camera distance; 10
    /// applies until then.
    /// </summary>
    public float MAX_ZOOM = 10.0f;
    public const float MIN_ZOOM = 4.0f;
    /// <summary>
    /// The starting 20 is replaced with MAX_ZOOM in Start and in PageOpening before it is used.
    /// </summary>
    public float m_desiredZoom = 20f;
    private float m_currentZoom = 20f;
    private Vector3 facePosition = Vector3.zero;
    /// <summary>
    /// Camera height at full zoom out; finishedTransition replaces the default.
    /// </summary>
    public float MIN_Y=3.944287f;

    /// <summary>
    /// Keeps both zoom values in [MIN_ZOOM, MAX_ZOOM]; this is called after every change from keys,
    /// pinch and easing.
    /// </summary>
    void ClampZoomBounds()
    {
        m_desiredZoom = Mathf.Clamp(m_desiredZoom, MIN_ZOOM, MAX_ZOOM);
        m_currentZoom = Mathf.Clamp(m_currentZoom, MIN_ZOOM, MAX_ZOOM);
    }
    #endregion
    #region MouseControl
    /// <summary>
    /// Last pointer position from PressDown, PressUp or Drag; Drag subtracts from it to get the
    /// movement.
    /// </summary>
    private Vector3 m_pointerPos;
    /// <summary>
    /// Horizontal unit vector from the camera toward the character, set in finishedTransition.
    /// </summary>
    private Vector3 m_zoomDirection;
    private float m_yoffset=3f;
    private bool m_transistionComplete = false;
    /// <summary>
    /// Finger distance from the previous pinch step; Drag divides by the new distance against it.
    /// </summary>
    private float m_oldPinchDistance = 0f;

    /// <summary>
    /// Mobile only: one finger turns the large model, two fingers zoom. The pointer is recorded on
    /// every call, so each step uses only the movement since the last call.
    /// </summary>
    internal void Drag()
    {
        if (CUtilities.isMobile())
        {
            if (Input.touches.Count() == 1)
            {
                Vector3 new_pos = CGame.getPointerPos();
                Vector3 difference2 = m_pointerPos - new_pos;

                if (m_displayedCharacter != null)
                {
                    // The model turns about its vertical axis by the horizontal pointer movement
                    // in degrees; moving 30 pixels left turns it 30 degrees.
                    m_displayedCharacter.GetModelBase().m_rootObjectTransform.Rotate(0, difference2.x, 0);
                }
            }
            else if (Input.touches.Count() >= 2)
            {
                float dist = (Input.touches[1].position - Input.touches[0].position).magnitude;
                // Spreading the fingers from 100 to 200 pixels turns a distance of 8 into 8 * 100
                // / 200 = 4. A zero baseline gives 0, which is clamped to MIN_ZOOM.
                m_desiredZoom = m_desiredZoom * m_oldPinchDistance / dist;
                ClampZoomBounds();
                m_oldPinchDistance = dist;
            }
        }
        m_pointerPos = CGame.getPointerPos();
    }
    #endregion
	#region simpler fixed size characters
    /// <summary>
    /// These arrays are indexed by on-screen button 0 to 4, not by character; the character index
    /// is m_firstCharacter plus the button index, wrapped.
    /// </summary>
    private UISprite[] m_btnCharBackground = new UISprite[CHARACTER_SELECT_BUTTON_CHARACTER_SLOTS_VISABLE];
    private GameObject[] m_btnCharBack = new GameObject[CHARACTER_SELECT_BUTTON_CHARACTER_SLOTS_VISABLE];
    private UISprite[] m_btnCharBackSprite = new UISprite[CHARACTER_SELECT_BUTTON_CHARACTER_SLOTS_VISABLE];
    private GameObject[] m_btnCharDelete = new GameObject[CHARACTER_SELECT_BUTTON_CHARACTER_SLOTS_VISABLE];
    private GameObject[] m_objCharCameras = new GameObject[CHARACTER_SELECT_BUTTON_CHARACTER_SLOTS_VISABLE];
    private Camera[] m_charCameras = new Camera[CHARACTER_SELECT_BUTTON_CHARACTER_SLOTS_VISABLE];
    private GameObject[] m_btnChars = new GameObject[CHARACTER_SELECT_BUTTON_CHARACTER_SLOTS_VISABLE];
	#endregion
    
	
    #region Char_select vars
    [UnityEngine.SerializeField]
    public float char_x;
    [UnityEngine.SerializeField]
    public float char_y;
    [UnityEngine.SerializeField]
    public float char_z;
    [UnityEngine.SerializeField]
    public float char_pitch = 180; 
    [UnityEngine.SerializeField]
    public float char_yaw = 180; 
    private Vector3 char_pos;
    /// <summary>
    /// Variation last started by UpdateIdleAnimation; when chosen again, variation 0 is used
    /// instead.
    /// </summary>
    protected int m_lastStandVariationPlayed;
    protected bool m_bIdleAnimating;
    /// <summary>
    /// Threshold the scaled stand counter must pass; it starts at 20 and is redrawn from 10 to 19.
    /// </summary>
    protected float m_idleStandCondition = 20.0f;
    #endregion

	#region character select: unique member variables
    /// <summary>
    /// World position of the large model, and the point the zoom camera moves toward.
    /// </summary>
    private Vector3 m_charPos = new Vector3(399.1218f, 2.612533f, -168.0556f);
    private float m_charAngle = 87.57497f;
	#endregion    
    private bool m_subtypeChanged;
    private bool m_pageActive;

    #region page members
    private CController m_controller;
    private IStringManager stringManager;
    /// <summary>
    /// True from the list request until a reply or error is handled.
    /// </summary>
    private bool m_loadingCharacterList;
    /// <summary>
    /// Gates slot layout and selection; both return early while it is false.
    /// </summary>
    private bool m_dataRetrieved;
    private bool m_readyForTransition;
    private CCharacter m_displayedCharacter;
    /// <summary>
    /// Index into m_characterData; purchase slots never become selected.
    /// </summary>
    private int m_selectedCharacterNumber;
    private CCharacter[] m_characterModels;
    private CCharacterData[] m_characterData;
    /// <summary>
    /// Number of real slots, sent with the list; it sizes m_characterModels.
    /// </summary>
    private int m_numberOfCharacterSlots;
    private int m_numberOfCreatedCharacters;
    /// <summary>
    /// Purchase slots shown after the real ones; set only when there are fewer than five real
    /// slots.
    /// </summary>
    private int m_numberOfBuySlots;
    /// <summary>
    /// Character index shown in the leftmost button.
    /// </summary>
    private int m_firstCharacter;
    private GameObject m_lblHeadings;
    private UILabel m_lblArea;
    private UILabel m_lblLevelClass;
    private UILabel m_lblName;
    private CResourceManager m_texManager;
    private GameObject m_btnPlay;
    private GameObject m_btnCreate;
    private GameObject m_btnLeft;
    private GameObject m_btnRight;
    private GameObject m_btnBack;
    private GameObject m_btnZoom;
    private GameObject m_btnWorldSelect;
    private UILabel m_lblWorld;
    private GameObject m_btnOptions;
    private GameObject m_detailsRoot;
    private GameObject m_rootObject;
    private UITexture m_imgBackdrop;
    private GameObject m_lblDeleteCharInfo;
    private GameObject m_inptDeleteCharacter;
    private UIMainMenu m_mainMenuLink;
    /// <summary>
    /// True once SubpageOpened has been called for the current opening.
    /// </summary>
    private bool m_cameraMoved;
    #endregion

    #region register popup members
    private GameObject m_EngagedPlayerPopup;
    /// <summary>
    /// Register prompt messages keyed 0 to 2, read from the string manager in Start.
    /// </summary>
    private IDictionary<int, string> m_popupMessages;
    private UILabel m_lblRegister;
    private GameObject m_pnlEngagedRegister;
    private GameObject m_btnScreenPress;
    private GameObject m_btnRegisterLater;
    private GameObject m_btnRegisterNow;
    #endregion

    #region delete character members
    private GameObject m_DeleteCharacterPopup;
    private GameObject m_pnlDeleteCharacter;
    private GameObject m_btnOffDeleteScreenPress;
    private GameObject m_btnDeleteBack;
    private GameObject m_btnDeleteCharacter;
    private GameObject m_lblDeleteName;
    /// <summary>
    /// True while the delete button is held down.
    /// </summary>
    private bool m_bDeletePressed = false;
    private GameObject m_2DUICamera;
    private GameObject m_PlayerCamera;
    /// <summary>
    /// True from sending a delete until UpdateCharacterSelectPage sees its reply.
    /// </summary>
    private bool m_waitingForDeleteReply = false;

    private GameObject CamTestTex;
    private UIPanel m_panel;
    /// <summary>
    /// Time the delete hold must reach; -1 or 0 when no hold is in progress.
    /// </summary>
    private double m_timerFinishTime = -1;
    #endregion
}
