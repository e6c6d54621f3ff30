/*
 * Runs the character creation screen, where the player picks a class and gender, edits appearance,
 * chooses a name and checks a summary before a create request goes to the server. PageOpening
 * builds a display character from saved data or random choices, loads its model and queues a
 * background request for random names. ButtonPressed routes each button by the current stage to
 * SetPage, the appearance editors or CreateCharacter. SetPage stores the name from the page being
 * left, shows the new page's objects and refreshes class details and starting equipment. Each
 * frame Update finishes model loading, eases the camera toward the zoom and height set by touch,
 * pinch or keys, polls the network for approval of a pending create, and moves names fetched in
 * the background into a local queue under a lock. The character data is kept in the controller's
 * SavedCharacterData, so reopening the page restores the choices until the player backs out or the
 * server accepts the character.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Engine.Enums;
using MainMenu = Assets.Engine.Enums.MainMenu;
using System.Xml.Serialization;

/// <summary>
/// Start wires the UI listeners once, while PageOpening and PageClosing create and destroy the
/// display character each time the page is shown or hidden.
/// </summary>
internal class CharacterCreate : MonoBehaviour, UIMainMenuSubPage, IButtonHandler
{
    /// <summary>
    /// Nine size steps, indexed 0 to 8. sizeDescriptionToFloat turns an index into a model scale
    /// 0.025 apart, so xxs gives 0.9, m (4) gives 1.0 and xxl (8) gives 1.1.
    /// </summary>
    private enum sizeDescription
    {
        xxs,
        xs,
        s,
        sm,
        m,
        ml,
        l,
        xl,
        xxl,
    }

    /// <summary>
    /// The numeric value of each stage is also the index into the title and subtitle string tables
    /// in SetPage, so Summary (0) is the title Start shows first. Reordering these members changes
    /// which strings appear.
    /// </summary>
    public enum CHARACTER_CREATE_STAGE
    {
        Summary,
        ClassGenderDesc,
        Appearance,
        Name,
    }

    [Header("class descriptions")]
    public CharacterCreateClassDescriptions classDescription;

    [Header("Panel for fading in/out & main buttons")]
    public UIPanel m_fadingPanel = null;
    public GameObject m_objTouchArea = null;
    public GameObject buttonBack;
    public GameObject buttonNext;
    [Header("Main title")]
    public UILabel pageTitle;
    public UILabel pageSubtitle;
    [Header("Root Objects")]
    public GameObject classSelectPage;
    public GameObject appearancePage;
    public GameObject namePage;
    public GameObject summaryPage;
    [Header("Class Select")]
    public GameObject m_chkSelectWarrior;
    public GameObject m_chkSelectRogue;
    public GameObject m_chkSelectRanger;
    public GameObject m_chkSelectMage;
    public GameObject m_chkSelectDruid;
    [Header("Gender")]
    public GameObject m_chkFemale;
    public GameObject m_chkMale;
    [Header("Description")]
    public UILabel classTitle;
    public UISprite classTitleSpriteImage;
    public UISprite iconTop;
    public UILabel labelTop;
    public UILabel descriptionTop;
    public UISprite iconBottom;
    public UILabel labelBottom;
    public UILabel descriptionBottom;
    [Header("Summary")]
    public UIInput m_inptSummaryName;
    public GameObject m_btnClass;
    public UILabel m_lblClass;
    public GameObject m_btnServer;
    public UILabel m_lblServer;
    public GameObject m_btnEnterGame;
    public UISprite m_imgSumTop;
    public GameObject editAppearance;
    [Header("Appearance")]
    public GameObject m_btnAppearanceRandomise;
    public GameObject m_btnFaceType;
    public GameObject m_btnSkinColour;
    public GameObject m_btnSize;
    public GameObject m_btnBeardColour;
    public GameObject m_btnBeardStyle;
    public GameObject m_btnHairStyle;
    public GameObject m_btnHairColour;
    [Header("Name")]
    public UIInput m_inptName;
    public GameObject m_btnRandomName;

    //private
    private Vector3 m_charPos = new Vector3(399.1218f, 2.612533f, -168.0556f);
    /// <summary>
    /// Yaw in degrees about the up axis, applied to the model root in PageOpening. The fixed
    /// position above it is also the point the camera is placed relative to in
    /// setDisplayedCharacterScale.
    /// </summary>
    private float m_charAngle = 87.57497f;

    /// <summary>
    /// Only a starting value; PageOpening sets the stage from charCreated before calling SetPage.
    /// </summary>
    private CHARACTER_CREATE_STAGE m_currentStage = CHARACTER_CREATE_STAGE.ClassGenderDesc;
    private CCharacter m_displayedCharacter;

    /// <summary>
    /// Set when the Summary page is first shown and cleared when backing out to character select,
    /// so a later PageOpening goes straight to Summary with the stored name.
    /// </summary>
    public bool charCreated = false;

    //sizing
    private sizeDescription currentSize = sizeDescription.m;

    private int m_currentClass = 1;

    private CCharacterData m_characterData;
    /// <summary>
    /// -1 means no class animation timer is set; setAnimationTimer only sets it from that value,
    /// and Update resets it to -1 after the animation starts.
    /// </summary>
    private double m_classTimeDelay = -1;

    private CController m_controller;
    private IStringManager stringManager;
    
    /// <summary>
    /// Static, so it is shared by every instance. Update moves fetched names into the local list
    /// only once this reads false while this instance is waiting for names.
    /// </summary>
    internal static bool RequestingNames = false;
    private bool    m_waitingForNames = false;
    /// <summary>
    /// Filled by the queued RandomCharNames task. Update locks it while copying the names into
    /// m_randomNameList and clearing it, so a writer that takes the same lock cannot interleave
    /// with the copy.
    /// </summary>
    private List<string> m_newNames = new List<string>();
    /// <summary>
    /// Local queue of ready names; RandomName and Update take names from the front. changeGender
    /// empties it when the gender really changes.
    /// </summary>
    private List<string> m_randomNameList = new List<string>();

    private int m_currentRace;
    /// <summary>
    /// True from the moment CreateCharacter sends a request until Update sees an Accepted or
    /// Rejected status. It also keeps CreateCharacter from sending a second request.
    /// </summary>
    private bool m_awaitingApproval = false;
    /// <summary>
    /// Becomes true once the display model reports fully loaded, which is when Update makes the
    /// character visible and stops checking.
    /// </summary>
    private bool m_loadingComplete = false;
    private bool m_subtypeChanged = false;
    private bool m_bUsingRandomName = true;

    private BASIC_ANIMATIONS standAnim = BASIC_ANIMATIONS.BASIC_ANIMATIONS_ATTACK_MODE_STAND;

    #region camera
    //zoom bounds
    public const float MAX_ZOOM = 9.404299f;
    /// <summary>
    /// The zoom is a horizontal distance from the character to the camera. testZoomBounds keeps the
    /// desired zoom between ZOOM_IN_ZOOM and ZOOM_OUT_ZOOM, which hold the same values as MIN_ZOOM
    /// and MAX_ZOOM.
    /// </summary>
    public const float MIN_ZOOM = 4.152665f;

    //y height bounds
    public const float MIN_Y = 4.470431f;

    // start amounts
    private const float ZOOM_OUT_ZOOM = 9.404299f;
    /// <summary>
    /// Starting camera height, used until finishedTransition reads the real camera height.
    /// </summary>
    private const float ZOOM_OUT_Y = 4.41f;

    //near button zoom
    private const float ZOOM_IN_ZOOM = 4.152665f;

    private const double ZOOM_LENGTH = 0.2f;


    //zoom
    [Header("Camera")]
    public float m_desiredZoom = MAX_ZOOM;
    /// <summary>
    /// The zoom the camera is actually at. setDisplayedCharacterScale moves it toward m_desiredZoom
    /// by a limited step each frame.
    /// </summary>
    private float m_currentZoom = ZOOM_OUT_ZOOM;

    //y pos
    private float m_yoffset = ZOOM_OUT_Y;
    /// <summary>
    /// Target camera height. While the zoom is still moving it is overwritten each frame; once the
    /// zoom has arrived the height eases toward it.
    /// </summary>
    public float m_desiredYoffset = ZOOM_OUT_Y;


    /// <summary>
    /// Horizontal unit vector from the camera toward the character, set in finishedTransition. The
    /// camera is placed m_currentZoom units back along it from the character.
    /// </summary>
    private Vector3 m_zoomDirection;
    private GameObject m_PlayerCamera;

    private bool m_pageActive;
    /// <summary>
    /// Setting this also activates or deactivates the whole GameObject, and Update does nothing
    /// while it is false.
    /// </summary>
    internal bool PageActive
    {
        get { return m_pageActive; }
        set
        {
            m_pageActive = value;
            gameObject.SetActive(value);
        }
    }

    private UIMainMenu m_mainMenuLink;

    /// <summary>
    /// Limit used by both name inputs, SetCharacterName, checkNameInput and VerifyName.
    /// </summary>
    private const int CHARACTER_NAME_LIMIT = 15;

    /// <summary>
    /// Set by changeClassDetails so that Update plays the class emote shortly after the model has
    /// loaded.
    /// </summary>
    private bool m_bWaitingToPlayAnimation = false;
    /// <summary>
    /// Set by checkNameForSpaces when an input loses focus holding a name with more than one space;
    /// the Enter Game button shows an alert instead of creating while it is set.
    /// </summary>
    private bool m_bContainsTooManySpaces = false;

    /// <summary>
    /// Pinch state: the last distance between the first two touches and the number of active
    /// touches counted by OnPress.
    /// </summary>
    private float m_oldPinchDistance = 0;
    private bool isCloseZoom = false;
    private int m_numTouches = 0;

    /// <summary>
    /// Female scale multiplier. At 1.0 both genders get the same scale for a given size step.
    /// </summary>
    private const float CHARACTER_CREATION_FEMALE_SCALE_DIF = 1.0f;
    private const float CHARACTER_SIZE_MIN = 0.9f;
    private const float CHARACTER_SIZE_MAX = 1.1f;
    
    /// <summary>
    /// True until finishedTransition runs; while true, Update does not move the camera.
    /// </summary>
    private bool m_transitioning = true;
    /// <summary>
    /// Which appearance part NextAttributePart advances. The beard buttons map to ACCESSORY and
    /// ACCESSORY_COLOUR; NONE and RACE change nothing there.
    /// </summary>
    internal enum ATTRIBUTE
    {
        NONE,
        RACE,
        FACE,
        SKIN_COLOUR,
        HAIR,
        HAIR_COLOUR,
        ACCESSORY_COLOUR,
        ACCESSORY,
    }
    

    /// <summary>
    /// Set by the appearance buttons just before NextAttributePart reads it.
    /// </summary>
    private ATTRIBUTE m_editingAttribute;
    private CLASS_TYPE m_edittingType = CLASS_TYPE.CLASS_TYPE_UNDEFINED;

    /// <summary>
    /// String tables loaded in Start and read by integer ID: titles and subtitles by stage number.
    /// </summary>
    private IDictionary<int, string> m_strTitle;
    private IDictionary<int, string> m_strSubtitle;
    private IDictionary<int, string> m_strDescription;
    #endregion

    /// <summary>
    /// Returns this component's own GameObject for the IButtonHandler interface.
    /// </summary>
    public GameObject ButtonContainingObject
    {
        get
        {
            return gameObject;
        }
    }
    private string m_Name = string.Empty;
    /// <summary>
    /// Runs once before the page is first used. It wires listeners and string tables but creates no
    /// character; that happens in PageOpening.
    /// </summary>
    void Start()
    {
        m_transitioning = true;

        // Registers this object as an IButtonHandler, so clicks on its buttons arrive at
        // ButtonPressed.
        CUtilities.SetUpButtonManager(this);
        // The scene camera that setDisplayedCharacterScale moves; found by path, so this code
        // depends on that hierarchy.
        m_PlayerCamera = GameObject.Find("ZoneRoot/Cameras/Camera_Movement");
       if (m_fadingPanel != null)
        {
            m_fadingPanel.alpha = 0;
        }
        
        // Presses and drags on the touch area drive rotation and pinch zoom through OnPress and
        // OnDrag.
        if (m_objTouchArea != null)
        {
            UIEventListener.Get(m_objTouchArea).onPress += this.OnPress;
            UIEventListener.Get(m_objTouchArea).onDrag += this.OnDrag;
        }
        // A missing controller is caught and logged here, and execution then continues to the
        // string table loads below.
        try
        {
            m_controller = CController.instance;
            if (m_controller == null)
            {
                throw new System.Exception("no ccontroller found in character create");
            }           

            stringManager = m_controller.StringManager;
           
            
        }
        catch (Exception err)
        {
            CUtilities.logDebug("ServerStatusTask :: webException " + err.Message);
        }

		// Each call reads a table of strings keyed by integer ID; the title and subtitle tables
		// are later read with the stage number.
		m_strTitle = stringManager.ReadStringIDsIntoVector( "character_create_screens_title_description" );
		m_strSubtitle = stringManager.ReadStringIDsIntoVector( "character_create_screens_subtitle_description" );
		m_strDescription = stringManager.ReadStringIDsIntoVector( "class_descriptions" );
       
        //set name delegate
        m_inptSummaryName.characterLimit = CHARACTER_NAME_LIMIT;
        // Both name inputs get the same limit and handlers; NameInputSubmitted and
        // CheckNameForSymbols pick the input that belongs to the current stage.
        m_inptSummaryName.onSubmit.Add(new EventDelegate(NameInputSubmitted));
        
        // Space counting runs on focus changes rather than on every keystroke; checkNameForSpaces
        // only acts when the input loses focus.
        UIEventListener.Get(m_inptSummaryName.gameObject).onSelect += checkNameForSpaces;
        // Runs on every change to strip any character that is not an ASCII letter, digit or space.
        m_inptSummaryName.onChange.Add(new EventDelegate(CheckNameForSymbols));

        m_inptName.characterLimit = CHARACTER_NAME_LIMIT;
        m_inptName.onSubmit.Add(new EventDelegate(NameInputSubmitted));

        UIEventListener.Get(m_inptName.gameObject).onSelect += checkNameForSpaces;
        m_inptName.onChange.Add(new EventDelegate(CheckNameForSymbols));
      
        // Index 0 is the Summary stage's title and subtitle.
        pageTitle.text = stringManager.GetStringForID(m_strTitle, 0);
        pageSubtitle.text = stringManager.GetStringForID(m_strSubtitle, 0);
        

        // The page starts with its camera off and every sub page and the next button hidden;
        // PageOpening turns the camera on and SetPage shows the first page.
        enableCameras(false);
        deactivateAllExcept();
        buttonBack.SetActive(false);
    }
    //turns off all pages
    void deactivateAllExcept(params GameObject[] leaveOn)
    {
        // Shows only the objects passed in and hides the rest of the four pages and the next
        // button; with no arguments all of them are hidden.
        classSelectPage.SetActive(leaveOn.Contains(classSelectPage));
        appearancePage.SetActive(leaveOn.Contains(appearancePage));
        namePage.SetActive(leaveOn.Contains(namePage));
        summaryPage.SetActive(leaveOn.Contains(summaryPage));
        buttonNext.SetActive(leaveOn.Contains(buttonNext));
    }

    /// <summary>
    /// Per-frame loop, only while the page is active. The order matters: model loading and
    /// animation first, then camera easing, network approval, idle animation, the Enter Game button
    /// state, the delayed class emote, key zoom, and last any names that have arrived.
    /// </summary>
    void Update()
    {
        if (!m_pageActive)
        {
            return;
        }
        // A null display character counts as loaded; otherwise it waits for the model's
        // m_isFullyLoaded before making the character visible.
        if (!m_loadingComplete)
        {
            bool completed = true;
            if (m_displayedCharacter != null)
            {
                CMD5_Model model = m_displayedCharacter.GetModelBase();
                if (!model.m_isFullyLoaded)
                {
                    completed = false;
                }
            }

            if (completed)
            {
                m_displayedCharacter.Visible = true;
            }
            m_loadingComplete = completed;
        }

        // The model controller updates rotation and animation before UpdateSubtype runs.
        if (m_displayedCharacter != null && m_displayedCharacter.GetModelController() != null)
        {
            //Update the current display model (rotation & animation)
            m_displayedCharacter.GetModelController().update();
            m_displayedCharacter.UpdateSubtype();
            UpdateSubtype();


            // The camera is only moved after finishedTransition, and only while the zoom or height
            // has not yet reached its target.
            if (m_controller != null && m_controller.m_uiMainMenu != null && !m_transitioning)
            {
                if (m_currentZoom != m_desiredZoom || m_yoffset != m_desiredYoffset)
                {
                    setDisplayedCharacterScale();
                }
            }
        }

        // Polls the status set by the network manager for the create request sent in
        // CreateCharacter; any status other than Accepted or Rejected keeps waiting on later
        // frames.
        if (m_awaitingApproval)
		{		
			NetworkCommandStatus status = m_controller.m_networkManager.m_currentCommandStatus;
			// On acceptance the saved choices are dropped, so a later visit starts fresh, and the
			// controller is told to start the game.
			if (status == NetworkCommandStatus.Accepted)
			{
				// Character approved
				m_awaitingApproval = false;

                m_controller.SavedCharacterData = null;
            
                m_controller.m_gameStartPending = true;
			}
            else if (status == NetworkCommandStatus.Rejected)
            {
                // Charcter name rejected
                m_awaitingApproval = false;

                // On rejection the server's reply text is shown, and m_awaitingApproval is false
                // again so the player can change the name and retry.
                m_controller.CreateAlert("Character Approval", m_controller.m_networkManager.m_currentNetworkCommandReplyString);
            }
        }
        


        CMD5_ModelController modelController = null;
        if (m_displayedCharacter != null)
        {
            modelController = m_displayedCharacter.GetModelController();
        }
        // When a one-shot animation such as the class emote ends, the stand animation is set again
        // so the character never stays on the last frame.
        if (modelController != null && modelController.AnimationFinished())
        {
            modelController.setAnimation(standAnim, m_displayedCharacter.GetSubType());
            modelController.playAnimation(false, true);
        }

        // Re-checked every frame, so the Enter Game button follows edits made in the summary
        // input.
        if (checkNameInput())
        {
            m_btnEnterGame.GetComponent<UIButton>().enabled = true;
        }
        else
        {
            m_btnEnterGame.GetComponent<UIButton>().enabled = false;
        }

        // The emote timer is only started once the model is fully loaded; setAnimationTimer
        // ignores later calls until the emote has played and reset the timer to -1.
        if (m_bWaitingToPlayAnimation == true)
        {            
            if (m_displayedCharacter.GetModelBase().m_isFullyLoaded)
            {
                setAnimationTimer();
            }
            if (m_controller.SystemcurrentTimeSeconds() >= m_classTimeDelay)
            {
                doClassAnimation(m_characterData.m_classType);
                m_classTimeDelay = -1;
                m_bWaitingToPlayAnimation = false;
            }
        }
        updateInput();


       // When the background request has finished, arrived names are moved under the lock, and the
       // first one fills the name only if none is set yet, so a typed name is kept.
       if (RequestingNames == false && m_waitingForNames == true)
        {
            // Same lock object as the one guarding the shared list, so the copy and clear happen
            // as one step.
            lock (m_newNames)
            {
                m_randomNameList.AddRange(m_newNames);
                m_newNames.Clear();
            }
            if (string.IsNullOrEmpty(m_Name) && m_randomNameList.Count > 0)
            {
                string rndName = m_randomNameList[0];
                m_randomNameList.RemoveAt(0);

                SetCharacterName(rndName);
            }

            m_waitingForNames = false;
        }
    }

    /// <summary>
    /// Keyboard zoom. Each frame a key is held changes the desired zoom by 1 percent, and
    /// testZoomBounds clamps it and recomputes the target height.
    /// </summary>
    void updateInput()
    {
        if (Input.GetKey(KeyCode.PageUp))
        {
            // PageUp divides, so the camera moves closer: 9.0 becomes about 8.911 after one frame.
            m_desiredZoom = m_desiredZoom / 1.01f;
            testZoomBounds();
        }
        else if (Input.GetKey(KeyCode.PageDown))
        {
            m_desiredZoom = m_desiredZoom * 1.01f;
            testZoomBounds();
        }
    }
    /// <summary>
    /// Called each time the page is shown. It creates a new display character, restores saved data
    /// or randomises, queues a random name request, loads and places the model, applies equipment
    /// and gender, then opens on Summary or ClassGenderDesc.
    /// </summary>
    internal void PageOpening()
    {
        PageActive = true;
        enableCameras(true);

        if (m_controller != null)
        {
            // A new CCharacter for each opening; PageClosing destroys its model.
            m_displayedCharacter = new CCharacter(m_controller);
            m_characterData = m_displayedCharacter.CharacterData;
            m_displayedCharacter.Visible = true;
        }
        GENDER gender = GENDER.GENDER_MALE;        
        
        m_characterData = m_displayedCharacter.CharacterData;
        // Saved data from an earlier visit replaces the new character's data, so class, appearance
        // and gender return as they were.
        CCharacterData savedData = m_controller.SavedCharacterData;
        
        if (savedData != null)
		{
            m_characterData.CopyCharacterData(savedData);
            m_currentClass = (int)savedData.m_classType;
            gender = m_characterData.GetAppearance().GetGender();
		}
		else
		{
            // Without saved data a class is chosen at random. Classes are drawn as values 1 to 5
            // cast to CLASS_TYPE, which ties the selectable classes to those five enum values.
            CLASS_TYPE classType = CLASS_TYPE.CLASS_TYPE_UNDEFINED;
            //assign starting class
            if (m_controller.m_networkManager.m_currentWorld.m_numCharacters <= 0)
            {
                // When the world has no characters yet, half the time a second roll picks between
                // the ranger and rogue branches below; otherwise, as for later characters, the
                // class is uniform over the five values.
                if (CommonValues.m_rand.Next(2) != 0)
                {
                    int rnd = CommonValues.m_rand.Next(2);
                    if (rnd == 0)
                    {
                        classType = CLASS_TYPE.CLASS_TYPE_RANGER;
                    }
                    if (rnd == 1)
                    {
                        classType = CLASS_TYPE.CLASS_TYPE_ROGUE;
                    }
                    if (rnd == 2)
                    {
                        classType = CLASS_TYPE.CLASS_TYPE_WARRIOR;
                    }
                }
                else
                {
                    // Next(5) returns 0 to 4, so adding 1 gives 1 to 5.
                    int rnd = CommonValues.m_rand.Next(5) + 1;
                    classType = (CLASS_TYPE)rnd;
                }
            }
            else
            {
                int rnd = CommonValues.m_rand.Next(5) + 1;
                classType = (CLASS_TYPE)rnd;
            }
            
		    // The class is stored before Randomise so the later equipment step uses it.
		    m_characterData.m_classType = classType;	
		    
		    // Passing false skips the model refresh, since the model is loaded further down.
		    Randomise(false);
				        
		    currentSize = sizeDescription.m;
    		
		    // Next(2) + 1 gives 1 or 2 as the GENDER value, chosen with equal odds.
		    gender = (GENDER)(CommonValues.m_rand.Next(2) + 1);
		}

       

        if (m_controller != null)
        {
            // The controller now holds this same data object, so each later change here is what a
            // reopening of the page would restore.
            m_controller.SavedCharacterData = m_characterData;
            //get first names here async 
            if (m_controller.m_networkManager.m_currentWorld != null)
            {
                m_bUsingRandomName = true;
                // Names are requested for the current gender and world; the task fills m_newNames
                // in the background and Update collects them.
                RandomCharNames rcn = new RandomCharNames(m_controller.m_settings.GetLastUsername(), (Registration_Type)m_controller.m_settings.GetLastLoginType(), gender, m_controller.m_networkManager.m_currentWorld.GetWorldID(), m_newNames);
                lock (m_controller.m_backgroundTasks) { 

                    m_controller.m_backgroundTasks.Enqueue(rcn);
                }
                m_waitingForNames = true;
                RequestingNames = true;
            }
        }

        GameObject zoneRoot = GameObject.Find("ZoneRoot");
        // Immediate priority, so the model can be positioned and animated right after this call.
        m_displayedCharacter.LoadModel(zoneRoot, m_controller.m_resourceManager, CHARACTER_TYPE.CHARACTER_TYPE_THE_PLAYER, CBGLoadingTask.Priority.Immediate);

        CMD5_Model model = m_displayedCharacter.GetModelBase();

        // Layer 9 is applied to the whole model through its controller.
        m_displayedCharacter.GetModelController().setLayer(9);

        m_displayedCharacter.SetPos(m_charPos);

        Transform rootTime = model.m_rootObjectTransform;
        rootTime.localPosition = m_charPos;
        // The root is rotated about the vertical axis only, by m_charAngle degrees.
        rootTime.localRotation = Quaternion.AngleAxis(m_charAngle, Vector3.up);

        m_displayedCharacter.SetInCombat(true);

        CMD5_ModelController mController = m_displayedCharacter.GetModelController();
        if (mController != null)
        {
            mController.setAnimation(standAnim, m_displayedCharacter.GetSubType()); 
            mController.playAnimation(true, true);
        }

        // Equipment must be applied before changeGender, whose refresh rebuilds the model with it.
        ChangeEquipmentForClass();
        changeGender(gender);

        if (m_controller != null)
        {
            m_mainMenuLink = m_controller.m_uiMainMenu;
            if (m_mainMenuLink != null)
            {
                m_mainMenuLink.SubpageOpened(this);
            }
        }
         // A character taken through to Summary before reopens on Summary, with the stored name
         // put back into the summary input.
         if (charCreated)
         {
            if (m_inptSummaryName.value != m_Name)
            {
                m_inptSummaryName.value = m_Name;
            }
             m_currentStage = CHARACTER_CREATE_STAGE.Summary;
         }
         else
         {

             m_currentStage = CHARACTER_CREATE_STAGE.ClassGenderDesc;
         }

        Debug.Log("current page." + m_currentStage.ToString());
        SetPage(m_currentStage);
        changeSummaryDetails(m_characterData.GetClassType());
        changeClassDetails(m_characterData.m_classType);
    }
    //happens in the last frame before we become inactive
    internal void PageClosing()
    {
        // Hides all sub pages, destroys the display model and clears both name lists, so nothing
        // from this visit stays except the data held in SavedCharacterData.
        deactivateAllExcept();

        Debug.Log("character create page closing");
        //unload model
        if (m_displayedCharacter != null)
        {
            // GoBack may already have given the character to the main menu and set this field to
            // null, in which case its model is not destroyed here.
            m_displayedCharacter.DestroyModel();
            m_displayedCharacter = null;
        }

        // Names still arriving from a running request can be added to m_newNames after this clear.
        m_randomNameList.Clear();
        m_newNames.Clear();
        PageActive = false;

    }
	
	/// <summary>
	/// Changes stage in two steps: first it handles the page being left (reading back the name,
	/// resetting the zoom after Appearance), then it shows the new page's objects. After that it
	/// refreshes class details, equipment and the title and subtitle for the new stage.
	/// </summary>
	private void SetPage( CHARACTER_CREATE_STAGE newPage )
	{
	
        // Switches on the stage being left, before m_currentStage is updated at the end of this
        // method.
        switch (m_currentStage)
        {
            case CHARACTER_CREATE_STAGE.Summary:                
                
                if (m_inptSummaryName.GetComponentInChildren<UILabel>() != null)
                {
                    // The name is read from the input's child label text; checkNameInput,
                    // CreateCharacter and VerifyName use the input's value instead.
                    m_Name = m_inptSummaryName.GetComponentInChildren<UILabel>().text;
                }
                break;
            case CHARACTER_CREATE_STAGE.Appearance:
                m_desiredZoom = ZOOM_OUT_ZOOM;
                break;
            case CHARACTER_CREATE_STAGE.Name:
                m_Name = m_inptName.GetComponentInChildren<UILabel>().text;
                break;
            default:
                break;
        }

        // The back button and touch area are shown on every page; Start hides the back button
        // until the first SetPage call.
        buttonBack.SetActive(true);
        m_objTouchArea.SetActive(true);
		switch( newPage )
		{
			case CHARACTER_CREATE_STAGE.ClassGenderDesc:
                deactivateAllExcept(classSelectPage,buttonNext);
				break;
			
			case CHARACTER_CREATE_STAGE.Appearance:
                deactivateAllExcept(appearancePage,buttonNext);
                //turn off unused buttons 
                if (m_characterData.GetAppearance().GetGender() == GENDER.GENDER_FEMALE)
                {                    
                    // Beard buttons are hidden for female characters and shown again for male ones
                    // each time the Appearance page opens.
                    m_btnBeardStyle.SetActive(false);                    
                    m_btnBeardColour.SetActive(false);
                }
                else
                {                    
                    m_btnBeardStyle.SetActive(true);                    
                    m_btnBeardColour.SetActive(true);
                }
				break;
			
			case CHARACTER_CREATE_STAGE.Name:
                
                deactivateAllExcept(namePage, buttonNext);
                
				break;
			
			case CHARACTER_CREATE_STAGE.Summary:                
                deactivateAllExcept(summaryPage);

				// The stored name is copied into the summary input and the Enter Game button state
				// is set at once, before the next Update runs.
				if( m_Name != null )
				{
                    m_inptSummaryName.value = m_Name;
                    Debug.Log(m_Name);
                }
                if (checkNameInput())
                {
                    m_btnEnterGame.GetComponent<UIButton>().enabled = true;
                }
                else
                {
                    m_btnEnterGame.GetComponent<UIButton>().enabled = false;
                }
				changeSummaryDetails( m_characterData.GetClassType());
                charCreated = true;
				break;
		}
		
		// Set only after both switches, so the code above still sees the stage being left.
		m_currentStage = newPage;
        changeClassDetails(m_characterData.m_classType);
        ChangeEquipmentForClass();

        // Stage numbers index the string tables. An empty title keeps the old title, while an
        // empty subtitle clears the subtitle.
        string title = stringManager.GetStringForID(m_strTitle, (int)m_currentStage);
		string subTitle = stringManager.GetStringForID(m_strSubtitle, (int)m_currentStage);
		
        if (!string.IsNullOrEmpty(title))
        {
        	pageTitle.text= title;
        }
        if( !string.IsNullOrEmpty( subTitle ) )
        {
            pageSubtitle.text = subTitle;
        }
        else
        {
            pageSubtitle.text = string.Empty;
        }		
	}
	
    /// <summary>
    /// Steps back one stage: Summary to Name, Name to Appearance, Appearance to ClassGenderDesc.
    /// From ClassGenderDesc it leaves the screen and drops the saved choices.
    /// </summary>
    private void GoBack()
    {
        if (m_currentStage != CHARACTER_CREATE_STAGE.ClassGenderDesc)
        {
            switch (m_currentStage)
            {
                case CHARACTER_CREATE_STAGE.Appearance: SetPage(CHARACTER_CREATE_STAGE.ClassGenderDesc); break;
                case CHARACTER_CREATE_STAGE.Name: SetPage(CHARACTER_CREATE_STAGE.Appearance); break;
                case CHARACTER_CREATE_STAGE.Summary: SetPage(CHARACTER_CREATE_STAGE.Name); break;
            }

        }
        else
        {
            // Clearing the saved data means the next PageOpening randomises a new character.
            m_controller.SavedCharacterData = null;
            if (m_controller.m_settings.GetLastLoginUserName() != null)
            {
            	
                m_controller.ScreenController.StartCharacterSelect();
                charCreated = false;
            }        

            // With no created characters, the player is logged out and returned to the main menu.
            bool accountHasCharacters = false;
            if (m_controller.m_characterSelectPage.getCreatedChars() != 0)
                accountHasCharacters = true;

            if (accountHasCharacters)
                m_controller.ScreenController.StartCharacterSelect();
            else
            {
                m_controller.m_networkManager.logout();

                // The display character is given to the main menu and the field cleared, so
                // PageClosing does not destroy that model.
                m_mainMenuLink.DisplayedCharacter = m_displayedCharacter;
                m_displayedCharacter = null;

                m_controller.setState(ControllerState.Menu);
                m_mainMenuLink.SetNextPage(MainMenu.SIGNIN_PAGES.MainMenu);
            }
        }
    }
	
    /// <summary>
    /// Moves the camera toward the desired zoom and height. While the zoom is still changing the
    /// height follows it directly; once the zoom has arrived the height eases toward its own
    /// target.
    /// </summary>
    private void setDisplayedCharacterScale()
    {
        if (m_displayedCharacter != null)
        {
            if (m_PlayerCamera != null)
            {
                // The zoom step is capped at Time.deltaTime * 10 each way: at 0.02 s per frame the
                // zoom moves at most 0.2 units, so 9.4 to 4.2 takes about 26 frames.
                if (m_currentZoom != m_desiredZoom)
                {

                    // The step is signed, so the same cap applies when zooming in and when zooming
                    // out.
                    float diff = m_desiredZoom - m_currentZoom;
                    if (diff > Time.deltaTime * 10)
                    {
                        diff = Time.deltaTime * 10;
                    }
                    if (diff < -Time.deltaTime * 10)
                    {
                        diff = -Time.deltaTime * 10;
                    }

                    m_currentZoom += diff;

                    Vector3 headPos = m_displayedCharacter.GetModelController().getKeyBonePos(BONE_POSITION.BONE_POSIITON_HEAD, new Vector3(0, -0.1f, 0));

                    // Zoom maps linearly onto height: at ZOOM_OUT_ZOOM percentage is 0 and the
                    // height is MIN_Y; at ZOOM_IN_ZOOM it is 1 and the height is the head bone's
                    // y. Halfway, about 6.778, gives MIN_Y plus half the gap to the head.
                    float percentage = (ZOOM_OUT_ZOOM - m_currentZoom) / (ZOOM_OUT_ZOOM - ZOOM_IN_ZOOM);
                    float m_yoffsetMax = percentage * (headPos.y - MIN_Y) + MIN_Y;

                    // Setting the target equal to the current height stops the separate height
                    // easing from pulling the camera elsewhere while zooming.
                    m_yoffset = m_yoffsetMax;
                    m_desiredYoffset = m_yoffset;

                }
                else if (m_yoffset != m_desiredYoffset)
                {

                    // Height easing is capped at Time.deltaTime * 4 per frame, slower than the
                    // zoom cap.
                    float diff = m_desiredYoffset - m_yoffset;
                    if (diff > Time.deltaTime * 4)
                    {
                        diff = Time.deltaTime * 4;
                    }
                    if (diff < -Time.deltaTime * 4)
                    {
                        diff = -Time.deltaTime * 4;
                    }

                    m_yoffset += diff;
                }

                // The camera stands at the character's position with its y replaced by the height
                // offset, then moves back horizontally by the current zoom along m_zoomDirection.
                Vector3 newPos = m_charPos;
                newPos.y = m_yoffset;
                newPos -= m_currentZoom * m_zoomDirection;

                m_PlayerCamera.transform.localPosition = newPos;

                // The main menu is told the new camera position each time it moves.
                m_mainMenuLink.UpdateCreateCameraZoom(newPos);
            }
        }
    }

	/// <summary>
	/// Applies a gender to the toggles and appearance data: the scale from the current size step,
	/// the gender, and rig ID 0 for male or 2 for female, then rebuilds the model at Immediate
	/// priority.
	/// </summary>
	private void changeGender( GENDER m_changeGenderTo )
	{
		// new gender, clear any cached names
		if( m_changeGenderTo != m_characterData.GetAppearance().GetGender() )
		{
			// Cached random names were fetched for the old gender, so they are dropped; they stay
			// when the same gender is chosen again.
			m_randomNameList.Clear();
		}
		
		if ( m_changeGenderTo == GENDER.GENDER_MALE )
		{
			m_chkFemale.GetComponent<UIToggle>().value = false;
			m_chkMale.GetComponent<UIToggle>().value = true;

		    // Scale is set before the gender so it uses the gender passed in rather than the
		    // stored one.
		    m_characterData.GetAppearance().SetScale(sizeDescriptionToFloat (currentSize,GENDER.GENDER_MALE));
		    m_characterData.GetAppearance().SetGender(GENDER.GENDER_MALE);
			m_characterData.GetAppearance().SetRigID (0);
		}	
		else if ( m_changeGenderTo == GENDER.GENDER_FEMALE )
		{
			m_chkMale.GetComponent<UIToggle>().value = false;
			m_chkFemale.GetComponent<UIToggle>().value = true;

		    m_characterData.GetAppearance().SetScale(sizeDescriptionToFloat (currentSize, GENDER.GENDER_FEMALE));
		    m_characterData.GetAppearance().SetGender(GENDER.GENDER_FEMALE);
			m_characterData.GetAppearance().SetRigID (2);
		}

        // Runs for any value passed in, including one matching neither branch, in which case only
        // the refresh happens.
        RefreshDisplayedModel(CBGLoadingTask.Priority.Immediate);
	}

	/// <summary>
	/// Fills the summary labels: the class emblem sprite and English class name, and the current
	/// world's name. A class not in the switch leaves both empty.
	/// </summary>
	private void changeSummaryDetails( CLASS_TYPE classType )
	{
        string spriteEmblem = string.Empty;
		string className = string.Empty;
		
		switch( classType )
		{
			case CLASS_TYPE.CLASS_TYPE_WARRIOR:
				spriteEmblem = "char_emblem_warrior_1x";
				className = "Warrior";
				break;
			
			case CLASS_TYPE.CLASS_TYPE_ROGUE:
                spriteEmblem = "char_emblem_rogue_1x";
				className = "Rogue";
				break;
			
			case CLASS_TYPE.CLASS_TYPE_RANGER:
                spriteEmblem = "char_emblem_ranger_1x";
				className = "Ranger";
				break;
			
			case CLASS_TYPE.CLASS_TYPE_MAGE:
                spriteEmblem = "char_emblem_mage_1x";
				className = "Mage";
				break;
			
			case CLASS_TYPE.CLASS_TYPE_DRUID:
                spriteEmblem = "char_emblem_druid_1x";
				className = "Druid";
				break;
		}
		// The server label is only updated when a world is selected.
		if( m_lblServer != null && m_controller.m_networkManager.m_currentWorld != null )
		{
			m_lblServer.text = m_controller.m_networkManager.m_currentWorld.GetName();
		}
		if( m_lblClass != null )
		{
			m_lblClass.text = className;
		}
		if( m_imgSumTop != null )
		{
			m_imgSumTop.spriteName = spriteEmblem;
		}
	}
	
	/// <summary>
	/// Selects a class in the UI and data. All five class toggles are reset to their inactive
	/// sprites first, then the chosen one is set active, so exactly one shows as selected when the
	/// class is one of the five.
	/// </summary>
	private void changeClassDetails( CLASS_TYPE classType )
	{
		string imgTitle = string.Empty;
		string strTitle = string.Empty;
		
        // Changing class resets the target zoom to fully zoomed out.
        m_desiredZoom = ZOOM_OUT_ZOOM;
		
		
		// Toggles
		m_chkSelectWarrior.GetComponent< UIToggle >().value = false;
		// Each toggle has child objects named Sprite and Checkmark found by name; renaming them in
		// the prefab breaks these lookups.
		m_chkSelectWarrior.transform.Find( "Sprite" ).GetComponent< UISprite >().spriteName = "char_warrior_inactive_1x";
		m_chkSelectWarrior.transform.Find( "Checkmark" ).GetComponent< UISprite >().spriteName = "button_char_bg_1x";
		
		m_chkSelectRogue.GetComponent< UIToggle >().value = false;
		m_chkSelectRogue.transform.Find( "Sprite" ).GetComponent< UISprite >().spriteName = "char_rogue_inactive_1x";
		m_chkSelectRogue.transform.Find( "Checkmark" ).GetComponent< UISprite >().spriteName = "button_char_bg_1x";
		
		m_chkSelectMage.GetComponent< UIToggle >().value = false;
		m_chkSelectMage.transform.Find( "Sprite" ).GetComponent< UISprite >().spriteName = "char_mage_inactive_1x";
		m_chkSelectMage.transform.Find( "Checkmark" ).GetComponent< UISprite >().spriteName = "button_char_bg_1x";
		
		m_chkSelectDruid.GetComponent< UIToggle >().value = false;
		m_chkSelectDruid.transform.Find( "Sprite" ).GetComponent< UISprite >().spriteName = "char_druid_inactive_1x";
		m_chkSelectDruid.transform.Find( "Checkmark" ).GetComponent< UISprite >().spriteName = "button_char_bg_1x";
		
		m_chkSelectRanger.GetComponent< UIToggle >().value = false;
		m_chkSelectRanger.transform.Find( "Sprite" ).GetComponent< UISprite >().spriteName = "char_ranger_inactive_1x";
		m_chkSelectRanger.transform.Find( "Checkmark" ).GetComponent< UISprite >().spriteName = "button_char_bg_1x";


		// A class outside the five leaves every toggle inactive and the description panel
		// unchanged.
		switch( classType )
		{
			case CLASS_TYPE.CLASS_TYPE_WARRIOR:
				m_chkSelectWarrior.GetComponent< UIToggle >().value = true;
				m_chkSelectWarrior.transform.Find( "Sprite" ).GetComponent< UISprite >().spriteName = "char_warrior_active_1x";
				m_chkSelectWarrior.transform.Find( "Checkmark" ).GetComponent< UISprite >().spriteName = "button_char_bg_active_1x";

				break;
			
			case CLASS_TYPE.CLASS_TYPE_ROGUE:
				m_chkSelectRogue.GetComponent< UIToggle >().value = true;
				m_chkSelectRogue.transform.Find( "Sprite" ).GetComponent< UISprite >().spriteName = "char_rogue_active_1x";
				m_chkSelectRogue.transform.Find( "Checkmark" ).GetComponent< UISprite >().spriteName = "button_char_bg_active_1x";
				break;
			
			case CLASS_TYPE.CLASS_TYPE_RANGER:
				m_chkSelectRanger.GetComponent< UIToggle >().value = true;
				m_chkSelectRanger.transform.Find( "Sprite" ).GetComponent< UISprite >().spriteName = "char_ranger_active_1x";
				m_chkSelectRanger.transform.Find( "Checkmark" ).GetComponent< UISprite >().spriteName = "button_char_bg_active_1x";
				break;
			
			case CLASS_TYPE.CLASS_TYPE_MAGE:
				m_chkSelectMage.GetComponent< UIToggle >().value = true;
				m_chkSelectMage.transform.Find( "Sprite" ).GetComponent< UISprite >().spriteName = "char_mage_active_1x";
				m_chkSelectMage.transform.Find( "Checkmark" ).GetComponent< UISprite >().spriteName = "button_char_bg_active_1x";
				break;
			
			case CLASS_TYPE.CLASS_TYPE_DRUID:
				m_chkSelectDruid.GetComponent< UIToggle >().value = true;
				m_chkSelectDruid.transform.Find( "Sprite" ).GetComponent< UISprite >().spriteName = "char_druid_active_1x";
				m_chkSelectDruid.transform.Find( "Checkmark" ).GetComponent< UISprite >().spriteName = "button_char_bg_active_1x";
				break;
		}

        // The description text comes from the classDescription component's fields for the class.
        switch (classType)
        {
            case CLASS_TYPE.CLASS_TYPE_WARRIOR:
				fillInClassDescription (classDescription.WarriorTitle, classDescription.WarriorSpriteTitleImage, classDescription.WarriorSpriteTop, classDescription.WarriorLabelTop, classDescription.WarriorDescriptionTop, classDescription.WarriorSpriteBottom, classDescription.WarriorLabelBottom, classDescription.warriorDescriptionBottom);
                break;

            case CLASS_TYPE.CLASS_TYPE_ROGUE:
				fillInClassDescription (classDescription.RogueTitle, classDescription.RogueSpriteTitleImage, classDescription.RogueSpriteTop, classDescription.RogueLabelTop, classDescription.RogueDescriptionTop, classDescription.RogueSpriteBottom, classDescription.RogueLabelBottom, classDescription.RogueDescriptionBottom);
                break;

            case CLASS_TYPE.CLASS_TYPE_RANGER:
				fillInClassDescription (classDescription.RangerTitle, classDescription.RangerSpriteTitleImage, classDescription.RangerSpriteTop, classDescription.RangerLabelTop, classDescription.RangerDescriptionTop, classDescription.RangerSpriteBottom, classDescription.RangerLabelBottom, classDescription.RangerDescriptionBottom);
                break;

            case CLASS_TYPE.CLASS_TYPE_MAGE:
				fillInClassDescription (classDescription.MageTitle, classDescription.MageSpriteTitleImage, classDescription.MageSpriteTop, classDescription.MageLabelTop, classDescription.MageDescriptionTop, classDescription.MageSpriteBottom, classDescription.MageLabelBottom, classDescription.MageDescriptionBottom);
                break;

            case CLASS_TYPE.CLASS_TYPE_DRUID:
				fillInClassDescription (classDescription.DruidTitle, classDescription.DruidSpriteTitleImage, classDescription.DruidSpriteTop, classDescription.DruidLabelTop, classDescription.DruidDescriptionTop, classDescription.DruidSpriteBottom, classDescription.DruidLabelBottom, classDescription.DruidDescriptionBottom);
                break;
        }
	
		// The class is stored before equipment is rebuilt, since ChangeEquipmentForClass reads it
		// from the character data.
		m_characterData.m_classType = classType;
        
		ChangeEquipmentForClass();
        
		// Asks Update to play the weapon emote about half a second after the model has loaded.
		m_bWaitingToPlayAnimation = true;
	}
	
	/// <summary>
	/// Copies one class's title, title sprite and the two icon, label and description pairs into
	/// the description panel.
	/// </summary>
	private void fillInClassDescription(string title, string titleSprite, string spriteTop, string labelTop, string descriptionTop, string spriteBottom, string labelBottom, string descriptionBottom )
	{
		classTitle.text = title;
		classTitleSpriteImage.spriteName = titleSprite;
		this.labelTop.text = labelTop;
		iconTop.spriteName = spriteTop;
		this.descriptionTop.text = descriptionTop;
		this.labelBottom.text = labelBottom;
		iconBottom.spriteName = spriteBottom;
		this.descriptionBottom.text = descriptionBottom;
	}

	/// <summary>
	/// Advances the attribute named by m_editingAttribute to the next valid ID after its current
	/// one, as chosen by the model ID template manager, then rebuilds the model at Low priority.
	/// </summary>
	private void NextAttributePart()
	{
		int attributeValue=0;
		// NONE and RACE have no case, so for them nothing changes and the model is not refreshed.
		switch (m_editingAttribute) 
		{
			case ATTRIBUTE.FACE:
                attributeValue = m_characterData.GetAppearance().GetFaceID();
				attributeValue = m_controller.m_ModelIDTemplateManager.getNextValidFace(attributeValue);
				m_characterData.GetAppearance().SetFaceID(attributeValue);
                RefreshDisplayedModel(CBGLoadingTask.Priority.Low);
				break;
			case ATTRIBUTE.SKIN_COLOUR:
                attributeValue = m_characterData.GetAppearance().GetSkinColourID();
				attributeValue = m_controller.m_ModelIDTemplateManager.getNextValidSkinColour(attributeValue);
                m_characterData.GetAppearance().SetSkinColourID(attributeValue);
				RefreshDisplayedModel(CBGLoadingTask.Priority.Low);
				break;
			case ATTRIBUTE.HAIR:
                attributeValue = m_characterData.GetAppearance().GetHairID();
				attributeValue = m_controller.m_ModelIDTemplateManager.getNextValidHair(attributeValue);
                m_characterData.GetAppearance().SetHairID(attributeValue);
				RefreshDisplayedModel(CBGLoadingTask.Priority.Low);
				break;
			case ATTRIBUTE.HAIR_COLOUR:
                attributeValue = m_characterData.GetAppearance().GetHairColour();
				attributeValue = m_controller.m_ModelIDTemplateManager.getNextValidHairColour(attributeValue);
                m_characterData.GetAppearance().SetHairColour(attributeValue);
				RefreshDisplayedModel(CBGLoadingTask.Priority.Low);
				break;
			case ATTRIBUTE.ACCESSORY:
                attributeValue = m_characterData.GetAppearance().GetFaceAccessoryID();
				attributeValue = m_controller.m_ModelIDTemplateManager.getNextValidAccessory(attributeValue);
                m_characterData.GetAppearance().SetFaceAccessoryID(attributeValue);
				RefreshDisplayedModel(CBGLoadingTask.Priority.Low);
				break;
			case ATTRIBUTE.ACCESSORY_COLOUR:
                attributeValue = m_characterData.GetAppearance().GetFaceAccessoryColourID();
				attributeValue = m_controller.m_ModelIDTemplateManager.getNextValidAccessoryColour(attributeValue);
                m_characterData.GetAppearance().SetFaceAccessoryColourID(attributeValue);
				RefreshDisplayedModel(CBGLoadingTask.Priority.Low);
				break;
		}
	}
	
	/// <summary>
	/// Cycles the size step upward and applies the new scale to the data and the loaded model.
	/// </summary>
	private void changeAvatarScale()
	{
        // Wraps after the last step: xxl (8) plus 1 is 9, which becomes xxs (0).
        int newSize = (int)currentSize + 1;
        if (newSize > 8)
        {
            newSize = 0;
        }
        currentSize = (sizeDescription)newSize;
        // The new scale depends on the stored gender, though the female multiplier leaves it
        // unchanged at 1.0.
        float newScale = sizeDescriptionToFloat(currentSize, m_characterData.GetAppearance().GetGender());
		
		m_characterData.GetAppearance().SetScale(newScale);
		
		CMD5_Model model = null;
		model = m_displayedCharacter.GetModelBase();
		if( model != null )
		{
			model.setScale( newScale );
			// The root scale is fixed at 2.2, the same value RefreshDisplayedModel sets.
			model.setRootScale(2.2f);
		}
	}

    /// <summary>
    /// Linear map from size step to model scale: CHARACTER_SIZE_MIN plus 0.025 per step, then times
    /// the female multiplier for female characters. For example l (6) gives 0.9 + 6 * 0.025 = 1.05.
    /// </summary>
    private float sizeDescriptionToFloat(sizeDescription size, GENDER gender)
    {
        float range = 0.025f;

        float startScale = CHARACTER_SIZE_MIN;

        float newSize = startScale + ((int)size) * range;
        if (gender == GENDER.GENDER_FEMALE)
        {
            newSize = newSize * CHARACTER_CREATION_FEMALE_SCALE_DIF;
        }
        return newSize;
    }

    /// <summary>
    /// Handles every button click. The back button is checked first, then the stage switch compares
    /// the button with the buttons of the current stage, which after GoBack is already the previous
    /// stage.
    /// </summary>
    public void ButtonPressed(GameObject button)
    {
        Debug.Log("button pressed." + button.name);
        // GoBack runs before the switch, and because it may change the stage, the switch below
        // sees the new stage.
        if (button == buttonBack)
         { 
            GoBack();
        }
        // Each stage only reacts to its own buttons; a click from a hidden page's button does
        // nothing.
        switch (m_currentStage)
        {
            case CHARACTER_CREATE_STAGE.ClassGenderDesc:
                if (button == buttonNext)
                {                    
                    SetPage(CHARACTER_CREATE_STAGE.Appearance);
                }
                else if (button == m_chkMale)
                {
                    changeGender(GENDER.GENDER_MALE);
                }
                else if (button == m_chkFemale)
                {
                    changeGender(GENDER.GENDER_FEMALE);
                }
                else if (button == m_chkSelectWarrior)
                {
                    changeClassDetails(CLASS_TYPE.CLASS_TYPE_WARRIOR);
                }
                else if (button == m_chkSelectRogue)
                {
                    changeClassDetails(CLASS_TYPE.CLASS_TYPE_ROGUE);
                }
                else if (button == m_chkSelectRanger)
                {
                    changeClassDetails(CLASS_TYPE.CLASS_TYPE_RANGER);
                }
                else if (button == m_chkSelectMage)
                {
                    changeClassDetails(CLASS_TYPE.CLASS_TYPE_MAGE);
                }
                else if (button == m_chkSelectDruid)
                {
                    changeClassDetails(CLASS_TYPE.CLASS_TYPE_DRUID);
                }

                break;
            case CHARACTER_CREATE_STAGE.Appearance:
                if (button == buttonNext)
                {
                    SetPage(CHARACTER_CREATE_STAGE.Name);
                }
                // The size button pulls the camera back out when it is close, so the whole body is
                // in view.
                if (button == m_btnSize && isCloseZoom)
                {
                    isCloseZoom = false;
                    m_desiredZoom = ZOOM_OUT_ZOOM;
                    findDesiredYForSelfie();
                }
                // Face, hair and beard buttons move the camera close once; the skin colour button
                // leaves the zoom as it is.
                if (button == m_btnFaceType || button == m_btnHairStyle || button == m_btnHairColour || button == m_btnBeardStyle || button == m_btnBeardColour)
                {
                    if(!isCloseZoom)
                    {
                        isCloseZoom = true;
                        m_desiredZoom = ZOOM_IN_ZOOM;
                        findDesiredYForSelfie();
                    }
                }

                // The zoom changes above run before the attribute change below, so both happen on
                // the same click.
                if (button == m_btnAppearanceRandomise)
                {
                    Randomise(true);
                }
                else if (button == m_btnFaceType)
                {
                    m_editingAttribute = ATTRIBUTE.FACE;
                    NextAttributePart();
                }
                else if (button == m_btnSkinColour)
                {
                    m_editingAttribute = ATTRIBUTE.SKIN_COLOUR;
                    NextAttributePart();
                }
                else if (button == m_btnHairStyle)
                {
                    m_editingAttribute = ATTRIBUTE.HAIR;
                    NextAttributePart();
                }
                else if (button == m_btnHairColour)
                {
                    m_editingAttribute = ATTRIBUTE.HAIR_COLOUR;
                    NextAttributePart();
                }
                else if (button == m_btnBeardStyle)
                {
                    // Beard style and colour are stored as the face accessory and its colour.
                    m_editingAttribute = ATTRIBUTE.ACCESSORY;
                    NextAttributePart();
                }
                else if (button == m_btnBeardColour)
                {
                    m_editingAttribute = ATTRIBUTE.ACCESSORY_COLOUR;
                    NextAttributePart();
                }
                else if (button == m_btnSize)
                {
                    changeAvatarScale();
                }
                break;
            case CHARACTER_CREATE_STAGE.Name:
                if (button == buttonNext)
                {
                    SetPage(CHARACTER_CREATE_STAGE.Summary);
                }
                if (button == m_btnRandomName)
                {
                    RandomName();
                }
                break;
            case CHARACTER_CREATE_STAGE.Summary:
                if (button == editAppearance)
                {
                    SetPage(CHARACTER_CREATE_STAGE.Appearance);
                }
                else if (button == m_btnClass)
                {
                    SetPage(CHARACTER_CREATE_STAGE.ClassGenderDesc);
                }
                else if (button == m_btnServer)
                {
                    // Changing server clears the current world, logs out and marks the connection
                    // as needing a world selection.
                    m_mainMenuLink.SetNextPage(MainMenu.SIGNIN_PAGES.WorldSelect);
                    m_controller.m_networkManager.m_currentWorld = null;
                    m_controller.m_networkManager.logout();

                    m_controller.m_networkManager.SetConnectionState(NetworkConnectionStatus.CS_NeedWorldSelect);
                }
                else if (button == m_btnEnterGame)
                {
                    // The space flag is set by checkNameForSpaces when an input loses focus; while
                    // it is set, no create request is sent.
                    if (m_bContainsTooManySpaces)
                    {
                        m_controller.CreateAlert("Character Name Approval", "This character name contains too many spaces. Please try another name.");
                    }
                    else
                    {
                        CreateCharacter();
                    }
                }
                break;
        }

    }
	/// <summary>
	/// Sends the create request once. The reply is handled by Update's approval polling, not here.
	/// </summary>
	private void CreateCharacter()
	{
		// Character creation already in progress
		if( m_awaitingApproval )
		{
			return;
		}
		
        // VerifyName cleans the current stage's input and mirrors the result into both inputs, so
        // the summary input read next holds the cleaned name.
        VerifyName();
		
		string charName = m_inptSummaryName.GetComponent<UIInput>().value;

		// An empty name after cleaning sends nothing and leaves m_awaitingApproval false.
		if( charName.Length>0 )
		{
            CCharacterAppearanceData appearance = m_characterData.GetAppearance();
			
			// Set before sending so a second click is ignored until Update sees the reply.
			m_awaitingApproval = true;
			
			// The size sent is recomputed from the current size step and gender, matching the
			// scale shown on the model.
			float newSize = sizeDescriptionToFloat( currentSize, m_characterData.GetAppearance().GetGender() );
			
			m_controller.m_networkManager.SendCreateCharacter( charName,
                                                               appearance.GetRaceID(),
                                                               appearance.GetFaceID(),
                                                               appearance.GetSkinID(),
                                                               appearance.GetSkinColourID(),
                                                               appearance.GetHairID(),
                                                               appearance.GetHairColour(),
                                                               appearance.GetFaceAccessoryID(),
                                                               appearance.GetFaceAccessoryColourID(),
                                                               newSize,
                                                               appearance.GetGender(),
																m_characterData.m_classType
															   );
		}
	}
	
	/// <summary>
	/// Rolls a random face, hair, hair colour, skin colour, accessory and size. The accessory
	/// colour reuses the hair colour roll, so beard and hair colours match. Only when reset is true
	/// is the model rebuilt.
	/// </summary>
	private void Randomise(bool reset )
	{
		// All random IDs come from the model ID template manager, so only IDs it offers can be
		// chosen.
		int rndFace = m_controller.m_ModelIDTemplateManager.getRandomFace();
		int rndHair = m_controller.m_ModelIDTemplateManager.getRandomHair();
		int rndHairColour = m_controller.m_ModelIDTemplateManager.getRandomHairColour();
		int rndSkinColour = m_controller.m_ModelIDTemplateManager.getRandomSkinColour();
        int rndAccessory = m_controller.m_ModelIDTemplateManager.getRandomAccessory();
		
		m_characterData.GetAppearance().SetFaceID(rndFace);
        m_characterData.GetAppearance().SetHairID(rndHair);
        m_characterData.GetAppearance().SetSkinColourID(rndSkinColour);
        m_characterData.GetAppearance().SetHairColour(rndHairColour);
        m_characterData.GetAppearance().SetFaceAccessoryID(rndAccessory);
        // The accessory colour is set from the hair colour value, not from a separate roll.
        m_characterData.GetAppearance().SetFaceAccessoryColourID(rndHairColour);
		
		// Next(8) returns 0 to 7, so a random size is xxs to xl; xxl can only be reached by
		// cycling with the size button.
		int tempSize = CommonValues.m_rand.Next(8);
		currentSize = (sizeDescription)tempSize;
		
		float newSize = sizeDescriptionToFloat( currentSize, m_characterData.GetAppearance().GetGender() );
			
		m_characterData.GetAppearance().SetScale(newSize);
		
		// The null check skips scaling when there is no model base yet.
		CMD5_Model model = null;
		model = m_displayedCharacter.GetModelBase();
		if( model != null )
		{
			model.setScale( newSize );
		}

        // PageOpening passes false because its model is loaded afterwards; the Randomise button
        // passes true to rebuild the model with the new parts.
        if (reset == true)
        {
		    RefreshDisplayedModel(CBGLoadingTask.Priority.Low);
        }
	}
	
	/// <summary>
	/// Replaces the equipped items with the class's starting equipment, then rebuilds the model.
	/// </summary>
	void ChangeEquipmentForClass()
	{

		// Get the starting equipment for the class
        List<int> itemIDs = null;
    

        // Reads the class from the character data, so the class must be stored there before this
        // call.
        itemIDs = m_controller.GetClassNameManager().GetStartingEqiupmentForClass(m_characterData.GetClassType());
		// With no list for the class, the current equipment and model stay as they are and no
		// refresh happens.
		if (itemIDs == null)
			return;
        
        // Cleared first, so items from the previous class do not stay equipped.
        m_characterData.GetInventory().clearEquipedItems();
		
		for (int i = 0; i < itemIDs.Count; i++)
		{
            int itemID = itemIDs[i];
            CItemManager angleTipMan = m_controller.m_masterItemsManager;
            
			CItemTemplate template = angleTipMan.GetItemTemplateForID(itemID);
            
            if (template != null)
            {
                CInventory.EQUIP_SLOT equipSlot = template.m_EquipSlot;
                switch (equipSlot)
                {
                    case CInventory.EQUIP_SLOT.SLOT_WEAPON:
                        m_characterData.GetInventory().createWeaponAppItem(angleTipMan, itemID);
                        break;
                    case CInventory.EQUIP_SLOT.SLOT_FEET:
                        m_characterData.GetInventory().createFeetAppItem(angleTipMan, itemID);
                        break;
                    case CInventory.EQUIP_SLOT.SLOT_HANDS:
                        m_characterData.GetInventory().createHandsAppItem(angleTipMan, itemID);
                        break;
                    // Head slot items are skipped and not added to the display character; items
                    // with unknown templates are skipped before the switch.
                    case CInventory.EQUIP_SLOT.SLOT_HEAD:
                        break;
                    case CInventory.EQUIP_SLOT.SLOT_LEGS:
                        m_characterData.GetInventory().createLegAppItem(angleTipMan, itemID);
                        break;
                    case CInventory.EQUIP_SLOT.SLOT_MISC:
                        m_characterData.GetInventory().createMiscAppItem(angleTipMan, itemID);
                        break;
                    case CInventory.EQUIP_SLOT.SLOT_OFFHAND:
                        m_characterData.GetInventory().createOffHandAppItem(angleTipMan, itemID);
                        break;
                    case CInventory.EQUIP_SLOT.SLOT_TORSO:
                        m_characterData.GetInventory().createChestAppItem(angleTipMan, itemID);
                        break;
                    default:
                        break;
                }
            }
		}
        // Low priority, so the rebuild can be loaded in the background.
        RefreshDisplayedModel(CBGLoadingTask.Priority.Low);
	}
	
	/// <summary>
	/// Plays the weapon emote once. When it ends, Update's idle check sets the stand animation
	/// again.
	/// </summary>
	private void doClassAnimation( CLASS_TYPE m_newClassType )
	{
		CMD5_ModelController modelController = null;
		if( m_displayedCharacter != null )
		{
			modelController = m_displayedCharacter.GetModelController();
		}
		
		if( modelController != null )
		{		
			modelController.setAnimation(BASIC_ANIMATIONS.BASIC_ANIMATIONS_EMOTE_WEAPON, m_displayedCharacter.GetSubType());
			modelController.playAnimation(true, false);
		}
	}
	/// <summary>
	/// Starts the half-second emote delay only when no timer is already set, so calls on later
	/// frames do not push it further out.
	/// </summary>
	private void setAnimationTimer()
	{
        if (m_classTimeDelay == -1)
        {
		    m_classTimeDelay = m_controller.SystemcurrentTimeSeconds()+0.5f;
        }
	}
    /// <summary>
    /// Rebuilds the model with the current data while keeping the rotation from dragging, then
    /// reapplies the size scale and the fixed root scale.
    /// </summary>
    private void RefreshDisplayedModel(CBGLoadingTask.Priority priority)
	{
		if( m_displayedCharacter == null )
		{
			return;
		}
        // The rotation is read from the character's own transform, which OnDrag rotates, before
        // the rebuild.
        Quaternion tRotation = m_displayedCharacter.transform.localRotation;
        m_displayedCharacter.RefreshModel(priority, true);
        float newScale = sizeDescriptionToFloat(currentSize, m_characterData.GetAppearance().GetGender());

        CMD5_Model model = m_displayedCharacter.GetModelBase();
        // The saved rotation is put onto the new model root, so the character keeps facing where
        // the player turned it.
        model.m_rootObjectTransform.localRotation = tRotation;

        // The scale is recomputed from the size step and gender rather than read from the model,
        // so the rebuilt model matches the data.
        model.setScale(newScale);
        model.setRootScale(2.2f);
	}
	/// <summary>
	/// When m_subtypeChanged is set and the model is fully loaded, plays the UI idle animation and
	/// sets whether the offhand is hidden out of combat, then clears the flag.
	/// </summary>
	private void UpdateSubtype()
	{
		CMD5_ModelController mController = m_displayedCharacter.GetModelController();
		if (m_subtypeChanged == true && mController.m_currentModel != null && mController.m_currentModel.m_isFullyLoaded)
		{
			mController.setAnimation(BASIC_ANIMATIONS.BASIC_ANIMATIONS_UI_SCREEN_IDLE, m_displayedCharacter.GetSubType() );
			mController.playAnimation(true, true);
            // Subtype 11 hides the offhand out of combat; every other subtype shows it.
            if (m_displayedCharacter.GetSubType() == 11)
            {
                mController.SetHideOffhandOutOfCombat(true);
            }
            else
            {
                mController.SetHideOffhandOutOfCombat(false);
            }
			m_subtypeChanged = false;
		}
	}
   

	/// <summary>
	/// Puts a name into both inputs and m_Name. It trims spaces and cuts the name to 15 characters:
	/// "  Aldric the Brave of Stone " becomes "Aldric the Brav".
	/// </summary>
	private void SetCharacterName(string newName)
    {
        // Throws if newName is null.
        newName = newName.Trim();
        if (newName.Length > CHARACTER_NAME_LIMIT)
        {
            newName = newName.Substring(0, CHARACTER_NAME_LIMIT);
        }
        m_Name = newName;
			// Both inputs get the same text so the Name and Summary pages stay in step.
			m_inptName.value =  newName;
			m_inptSummaryName.value = m_Name;
			
	}

    /// <summary>
    /// True when the summary input holds a name: not empty, no longer than 15 characters and not
    /// the placeholder text "Enter Name".
    /// </summary>
    private bool checkNameInput()
    {
        string name = m_inptSummaryName.GetComponent<UIInput>().value;
        // Compares the raw value, so a name of only spaces passes this check.
        if (name == string.Empty || name.Length > CHARACTER_NAME_LIMIT || name == "Enter Name")
        {
            return false;

        }
        return true;

    }

	/// <summary>
	/// Takes the next cached random name; with none cached it requests more for the current gender
	/// and world and clears the name, so Update fills in the first name that arrives.
	/// </summary>
	private void RandomName()
	{
        // Names are taken from the front and removed, so each press gives a different name until
        // the list runs out.
        if (m_randomNameList.Count > 0)
        {
            string newName = m_randomNameList[0];
			
            m_randomNameList.RemoveAt(0);
            SetCharacterName(newName);
        }
        else if (m_controller != null && m_controller.m_networkManager.m_currentWorld != null)
        {
            // The same request as in PageOpening, but with the gender stored in the character data
            // at this moment.
            RandomCharNames rcn = new RandomCharNames(m_controller.m_settings.GetLastUsername(), (Registration_Type)m_controller.m_settings.GetLastLoginType(), m_characterData.GetAppearance().GetGender(), m_controller.m_networkManager.m_currentWorld.GetWorldID(), m_newNames);
            lock (m_controller.m_backgroundTasks) {

                m_controller.m_backgroundTasks.Enqueue(rcn);
            }
            m_waitingForNames = true;
            RequestingNames = true;
            // Update only fills the name from arriving names when m_Name is empty, which this line
            // ensures.
            m_Name = string.Empty;
        }
    }
    
	/// <summary>
	/// Called when a name input is submitted. It marks the name as typed, reads the current stage's
	/// input and passes the text through SetCharacterName, which trims, cuts and mirrors it into
	/// both inputs.
	/// </summary>
	private void NameInputSubmitted()
	{
        m_bUsingRandomName = false;
		UIInput uiInput;
        if (m_currentStage == CHARACTER_CREATE_STAGE.Summary)
        {            
            uiInput = m_inptSummaryName;
        }
        else
        {            
            uiInput = m_inptName;
        }
        if (uiInput != null)
        {
            // With a null input, the previous m_Name is used.
            m_Name = uiInput.value;
           
        } 

        // Mirrors the submitted text into the other input as well.
        SetCharacterName(m_Name);
        
    }
    /// <summary>
    /// On each change to a name input, removes every character that is not an ASCII letter, digit
    /// or space and shows an alert when something was removed.
    /// </summary>
    private void CheckNameForSymbols()
    {
        UIInput uiInput;
        string finalText = string.Empty;
        if (m_currentStage == CHARACTER_CREATE_STAGE.Summary)
        {
            uiInput = m_inptSummaryName;
        }
        else
        {
            uiInput = m_inptName;
        }

        if (uiInput != null)
        {            
            // The pattern keeps a-z, A-Z, 0-9 and space: "Zed_99!" becomes "Zed99".
            finalText = System.Text.RegularExpressions.Regex.Replace(uiInput.value, "[^a-zA-Z0-9 ]", string.Empty);           
        }
        
        // Writing the cleaned text back only happens when it differs; a later check of the cleaned
        // text finds nothing to remove, so no second alert appears.
        if (uiInput.value != finalText)
        {
            m_controller.CreateAlert("Character Name Approval", "Invalid characters have been removed from character name");
            uiInput.value = finalText;
        }
    }
    /// <summary>
    /// When an input loses focus, counts spaces in its trimmed text; more than one sets the flag
    /// checked by the Enter Game button and shows an alert.
    /// </summary>
    void checkNameForSpaces(GameObject go, bool isSelected)
    {
        // Selecting the input does nothing; only losing focus runs the check.
        if (isSelected == false)
        {
           

            string name = go.GetComponent<UIInput>().value;
            name = name.Trim();
            int amount = 0;
            for (int i = 0; i < name.Length; ++i)
            {
                if (name[i] == ' ')
                {
                    amount++;
                }
            }
            // "Ann Bo" has one space and passes; "Ann Bo Cy" has two and sets the flag. Leading
            // and trailing spaces are trimmed before counting.
            if (amount > 1)
            {
                m_bContainsTooManySpaces = true;
                m_controller.CreateAlert("Character Name Approval", "This character name contains too many spaces. Please try another name.");
            }
            else
            {
                m_bContainsTooManySpaces = false;
            }
        }

        
    }
	/// <summary>
	/// Cleans the current stage's input just before a create request: removes apostrophes, keeps
	/// ASCII letters, digits and spaces, drops leading spaces, cuts to 15 characters, then writes
	/// the result to that input, the character data and both inputs.
	/// </summary>
	private void VerifyName()
	{
		int maxLength = CHARACTER_NAME_LIMIT;
		string finalName = string.Empty;
		
        if (m_currentStage == CHARACTER_CREATE_STAGE.Summary)
        {
            finalName = m_inptSummaryName.value;
        }
        else
        {
            finalName = m_inptName.value;
        }
		
		if( finalName != null )
		{
			// Apostrophes are removed first: "O'Neil" becomes "ONeil".
			finalName = finalName.Replace("'", string.Empty);
		}
		
		string verifiedName = string.Empty;
		string tempName = finalName;

		// Builds the result one character at a time; other symbols are skipped, so "Zed_99" gives
		// "Zed99".
		for (int i = 0; i < tempName.Length; i++)
		{
			char le = tempName[i];
			// A leading space is cut off the working string and the same index is examined again,
			// so several leading spaces are all removed.
			if (tempName[0] == ' ') // if name begins with a space, removes it
			{
				tempName = tempName.Substring (1, tempName.Length - 1);
				i--;
			}
			else if (tempName[tempName.Length-1] == le && tempName[tempName.Length-1] == ' ') // if name ends with a space, removes it
			{
				break;
			}
			else if ((le >= 65 && le <= 90) || (le >= 97 && le <= 122) || le == 32) // removes all characters except a-z / A-Z and spaces in name
			{
				verifiedName += le;
			}
			else if (le >= 48 && le <= 57) // keeps digits
			{
				verifiedName += le;
			}
		}

		// The cut to 15 characters happens after filtering, so removed symbols do not count toward
		// the limit.
		if( verifiedName.Length > maxLength )
		{
			verifiedName = verifiedName.Substring( 0, maxLength );
		}

        // Only the current stage's input is written here; SetCharacterName below copies the same
        // text into the other.
        if (m_currentStage == CHARACTER_CREATE_STAGE.Summary)
        {
            m_inptSummaryName.value = verifiedName;
        }
        else
        {
            m_inptName.value = verifiedName;
        }
		// The cleaned name is stored on the character data as well as in the inputs.
		m_characterData.SetName(verifiedName);
        SetCharacterName(verifiedName);
    }
	/// <summary>
	/// Tracks how many touches are down on the touch area and records the starting distance between
	/// the first two touches whenever there are at least two.
	/// </summary>
	private void OnPress(GameObject go, bool down)
	{
		if (go == m_objTouchArea)
		{
			if (!down)
			{
				// On mobile the count is taken from Input.touchCount; elsewhere each press adds
				// one and each release takes one away.
				if (CUtilities.isMobile())
					m_numTouches = Input.touchCount;
				else
				m_numTouches--;
				// The baseline is reset on each press and release, so the next pinch drag starts
				// from the current finger distance.
				if (m_numTouches >= 2)
				{
					m_oldPinchDistance = (Input.touches[1].position - Input.touches[0].position).magnitude;
				}
			}
			else
			{
				if (CUtilities.isMobile())
					m_numTouches = Input.touchCount;
				else
				m_numTouches++;
				if (m_numTouches >= 2)
				{
					m_oldPinchDistance = (Input.touches[1].position - Input.touches[0].position).magnitude;
				}
			}
		}
	}
	/// <summary>
	/// Drags on the touch area: one touch turns the character, two or more pinch the zoom.
	/// </summary>
	internal void OnDrag( GameObject go, Vector2 delta )
	{
		if (go == m_objTouchArea)
		{
			// With one touch, a drag of delta.x pixels turns the character by delta.x degrees
			// about the vertical axis, in the opposite direction to delta.x.
			if (m_numTouches == 1)
			{
				if (m_displayedCharacter != null)
				{
					m_displayedCharacter.transform.Rotate(0, -delta.x, 0);
				}
			}
			else if (m_numTouches >= 2)
			{
				float pinchDistance = (Input.touches[1].position - Input.touches[0].position).magnitude;
				// Zoom scales inversely with finger distance: at desired zoom 8, spreading the
				// fingers from 100 to 125 pixels gives 8 * 100 / 125 = 6.4, a closer camera. The
				// bounds check then clamps it.
				m_desiredZoom = (m_desiredZoom * m_oldPinchDistance) / pinchDistance;
				
				testZoomBounds();
				m_oldPinchDistance = pinchDistance;
			}
		}
	}
    /// <summary>
    /// Clamps the desired zoom between ZOOM_IN_ZOOM and ZOOM_OUT_ZOOM and then recomputes the
    /// target height for the clamped value.
    /// </summary>
    private void testZoomBounds()
    {
        if (m_desiredZoom < ZOOM_IN_ZOOM)
        {
            m_desiredZoom = ZOOM_IN_ZOOM;
        }
        if (m_desiredZoom > ZOOM_OUT_ZOOM)
        {
            m_desiredZoom = ZOOM_OUT_ZOOM;
        }

        findDesiredYForSelfie();
    }
    /// <summary>
    /// Sets the target height for the desired zoom with the same linear map
    /// setDisplayedCharacterScale uses: MIN_Y at full zoom out, the head bone's y (with a -0.1
    /// offset passed in) at full zoom in.
    /// </summary>
    private void findDesiredYForSelfie()
    {
        Vector3 headPos = m_displayedCharacter.GetModelController().getKeyBonePos(BONE_POSITION.BONE_POSIITON_HEAD, new Vector3(0, -0.1f, 0));

        // At desired zoom ZOOM_IN_ZOOM percentage is 1, so the target height is the head height.
        float percentage = (ZOOM_OUT_ZOOM - m_desiredZoom) / (ZOOM_OUT_ZOOM - ZOOM_IN_ZOOM);
        float m_yoffsetMax = percentage * (headPos.y - MIN_Y) + MIN_Y;
        m_desiredYoffset = m_yoffsetMax;
        
    }
    /// <summary>
    /// Sets the fading panel's alpha when the panel is assigned.
    /// </summary>
    public void SetFadeVal(float currentFade)
    {
        if (m_fadingPanel != null)
        {
            m_fadingPanel.alpha = currentFade;
        }
    }
    /// <summary>
    /// Reads the fading panel's alpha; unlike SetFadeVal it does not check for a missing panel.
    /// </summary>
    public float GetFadeVal()
    {
        return m_fadingPanel.alpha;
    }
    public void DestroySelf()
    {
        GameObject.Destroy(gameObject);
    }
    
    public MainMenu.SIGNIN_PAGES GetPageType()
    {
        return MainMenu.SIGNIN_PAGES.CharacterCreate;
    }
    
    /// <summary>
    /// Ends the transition and takes the camera's current pose as the starting zoom, direction and
    /// height, so Update's easing starts from where the camera is.
    /// </summary>
    public void finishedTransition()
    {
        m_transitioning = false;

        // The starting zoom is the horizontal distance from the camera to the character, then
        // clamped; testZoomBounds also sets a target height that is replaced below.
        m_desiredZoom = C3DMath.Magnitude2D(m_PlayerCamera.transform.localPosition - m_charPos);
        testZoomBounds();

        // The direction is flattened to the horizontal plane and normalised, so zoom only moves
        // the camera horizontally and height is handled on its own.
        m_zoomDirection = m_charPos - m_PlayerCamera.transform.localPosition;
        m_zoomDirection.y = 0;
        m_zoomDirection.Normalize();

        // Current and desired zoom start equal, so the camera does not move until a zoom input
        // changes the target.
        m_currentZoom = m_desiredZoom;

        // The camera's own height becomes both the current and target height, replacing the value
        // testZoomBounds computed.
        m_desiredYoffset = m_PlayerCamera.transform.localPosition.y;
        m_yoffset = m_PlayerCamera.transform.localPosition.y;
    }

    /// <summary>
    /// Turns the first Camera found among this object's children on or off.
    /// </summary>
    public void enableCameras(bool enable)
    {
        gameObject.GetComponentInChildren<Camera>().enabled = enable;
    }

    /// <summary>
    /// The device back button follows the same path as the on-screen back button.
    /// </summary>
    public void androidBackButton()
    {
        GoBack();
    }
}
