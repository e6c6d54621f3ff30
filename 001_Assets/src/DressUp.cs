/*
 * Runs a character preview scene. The user picks a mob template, animation, environment scene,
 * item or equipment piece from one shared selection window, and the choice is applied to the
 * displayed model. Each frame the code also drives an orbit camera, a directional light and
 * particle emitters. ButtonPressed fills the SelectTemplate list and records selectionType, then
 * Update polls the window until Selecting is false and hands the result to DoSelection. Model,
 * animation and environment choices are saved to PlayerPrefs so that btnRestorePrevious can replay
 * them. Picking an environment loads a level, and OnLevelWasLoaded then repositions the character.
 * Start must run first because it finds every scene object the other methods use.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Assets.Engine;
using Assets.Engine.Enums;

/// <summary>
/// Passed to CUtilities.SetUpButtonManager in Start as the button handler; ButtonPressed dispatches
/// on the pressed object's name.
/// </summary>
internal class DressUp : MonoBehaviour, IButtonHandler
{
	/// <summary>
	/// Found in Start. It supplies the resource, item and model-ID template managers, the emitter
	/// list and the settings that the other methods read.
	/// </summary>
	internal CController controller;
    private SelectTemplate selectTemplate;
    private UICamera uiCamera;
    /// <summary>
    /// Set to true in Start and never reset in this class; being static, it can be read without a
    /// DressUp reference.
    /// </summary>
    internal static bool isEditorTool = false;

    private UILabel lblSelectModel;
    private UILabel lblSelectAnimation;
    private UILabel lblSelectItem;
    private UILabel lblSelectEquipment;
    private UILabel lblPauseAnimation;
    private UILabel lblSlider;

    /// <summary>
    /// Records which list the selection window is showing, so Update knows how DoSelection should
    /// parse the value that comes back.
    /// </summary>
    private enum SelectionType
    {
        Model,
        Animation,
        Environment,
        Item,
        Equipment
    }

    /// <summary>
    /// Set in ButtonPressed right after the window is shown, and read by Update when the selection
    /// finishes.
    /// </summary>
    private SelectionType selectionType;

    private UISlider sliderAnimation;
    /// <summary>
    /// Each list keeps its own last filter text, so reopening a list starts with the filter the
    /// user last applied to it.
    /// </summary>
    private string lastMobFilter = string.Empty;
    private string lastAnimationFilter = string.Empty;
    private string lastEnvironmentFilter = string.Empty;
    private string lastItemFilter = string.Empty;
    private string lastEquipmentFilter = string.Empty;

    /// <summary>
    /// PlayerPrefs keys under which the last model, animation and environment selections survive
    /// between sessions.
    /// </summary>
    private const string SELECTED_MOB = "DRESSUP_SELECTED_MOB";
    private const string SELECTED_ANIM = "DRESSUP_SELECTED_ANIM";
    private const string SELECTED_ENV = "DRESSUP_SELECTED_ENV";
    /// <summary>
    /// Saved selection values, in the same form DoSelection parses; btnRestorePrevious replays
    /// them.
    /// </summary>
    string selectedMob, selectedAnimation, selectedEnvironment;
    DependancyTools dependancyTools;

    /// <summary>
    /// Awake runs before Start, so the saved selections are loaded before any button can be
    /// pressed.
    /// </summary>
    private void Awake()
    {
        lastMobFilter = string.Empty;
        lastAnimationFilter = string.Empty;
        lastEnvironmentFilter = string.Empty;
        lastItemFilter = string.Empty;
        selectedMob = PlayerPrefs.GetString(SELECTED_MOB);
        selectedAnimation = PlayerPrefs.GetString(SELECTED_ANIM);
        selectedEnvironment = PlayerPrefs.GetString(SELECTED_ENV);
    }

    // Use this for initialization
	void Start ()
    {
        // GameObject.Find returns null when no object has the name, so the scene must contain
        // objects named "Camera", "ControllerObject", "Main Camera", "CharacterRoot", "Dressup"
        // and the labels and slider below, or the GetComponent calls throw.
        uiCamera = GameObject.Find("Camera").GetComponent<UICamera>();

        isEditorTool = true;
		controller = GameObject.Find("ControllerObject").GetComponent<CController>();
        mainCameraObject = GameObject.Find("Main Camera");
        mainCamera = (Camera)mainCameraObject.GetComponent("Camera");
        // May also be null here; UpdateCamera finds the light again whenever this reference is
        // null.
        lightObject = GameObject.Find("Directional light");

        characterRootObject = GameObject.Find("CharacterRoot");

        GameObject dressUpSelectTemplate = GameObject.Find("Dressup");
        // The window starts disabled; ShowSelectionWindow enables it, and Update treats enabled as
        // meaning "a selection is in progress".
        selectTemplate = dressUpSelectTemplate.AddComponent<SelectTemplate>();
        selectTemplate.enabled = false;

        // Keeps the selection window object alive across the Application.LoadLevel calls made for
        // environment selections.
        GameObject.DontDestroyOnLoad(dressUpSelectTemplate);

        CUtilities.SetUpButtonManager(this);
		// Destroy all loaded assets since they may be bad
		controller.m_resourceManager.destroyAssets();

        // Shared by CreateMob, getMobTemplateList and DependancyTools, so it must exist before
        // Init below.
        mobTemplateManager = new CMobTemplateManager(controller.StringManager);

        lblSelectModel = GameObject.Find("lblSelectModel").GetComponent<UILabel>();
        lblSelectAnimation = GameObject.Find("lblSelectAnimation").GetComponent<UILabel>();
        lblSelectItem = GameObject.Find("lblSelectItem").GetComponent<UILabel>();
        lblSelectEquipment = GameObject.Find("lblSelectEquipment").GetComponent<UILabel>();
        lblPauseAnimation = GameObject.Find("lblPauseAnimation").GetComponent<UILabel>();

        sliderAnimation = GameObject.Find("sliderAnimation").GetComponent<UISlider>();
        lblSlider = GameObject.Find("lblSlider").GetComponent<UILabel>();

        // Creates the environment dictionary before GetEnvironmentNames or OnLevelWasLoaded can
        // read it.
        GetEnvironmentPositions();

        dependancyTools = dressUpSelectTemplate.AddComponent<DependancyTools>();
        dependancyTools.Init(controller, mobTemplateManager);


        // AddCallback creates the persistent EditorListener object if none exists yet. That object
        // accepts a TCP client and passes each chunk of ASCII text it reads to MessageRecieved.
        // OnDestroy removes the callback, and the listener destroys itself once no callbacks
        // remain.
        EditorListener.AddCallback(MessageRecieved);
        dressUpSelectTemplate.GetComponentInChildren<UIAnchor>().enabled = true;

	}

    private void OnDestroy()
    {
        // Must pair with the AddCallback in Start, otherwise the listener keeps invoking a handler
        // on a destroyed component.
        EditorListener.RemoveCallback(MessageRecieved);
    }

    private void MessageRecieved(string message)
    {
        Debug.Log("DressUp.MessageRecieved: " + message);
    }


    /// <summary>
    /// Applies one selection value according to type. For Model the value is a mob ID. For
    /// Animation and Equipment it is two comma-separated integers. For Environment it is a scene
    /// name. For Item it is an item ID. Each branch remembers its filter for the next time the list
    /// opens.
    /// </summary>
    private void DoSelection(string selection, string filter, SelectionType type)
    {
        switch (type)
        {
            case SelectionType.Model:
                {
                    selectedMob = selection;
                    PlayerPrefs.SetString(SELECTED_MOB, selectedMob);
                    // int.Parse throws on a value that is not a whole number, so the selection
                    // must come from getMobTemplateList or PlayerPrefs.
                    CreateMob(int.Parse(selectedMob));
                    lastMobFilter = filter;
                }
                break;
            case SelectionType.Animation:
                {
                    // Without a loaded model the animation choice is ignored entirely, so it is
                    // not saved to PlayerPrefs either.
                    if (modelBase != null)
                    {
                        selectedAnimation = selection;
                        PlayerPrefs.SetString(SELECTED_ANIM, selectedAnimation);
                        // GetAnimationList writes the value as "animId, setId". For example "3, 5"
                        // splits into "3" and " 5"; int.Parse accepts the leading space, giving
                        // animId 3 and setId 5.
                        string[] components = selection.Split(new char[] { ',' });
                        int animId = int.Parse(components[0]);
                        int setId = int.Parse(components[1]);
                        // currentAnim is kept so that btnPlayAgain, the pause button and Update's
                        // slider code can find the clip's AnimationState by name.
                        currentAnim = modelBase.m_characterRig.GetAnimationHolder().GetAnimation(animId, setId);
                        modelBase.setAnimation(modelBase.m_characterRig.GetAnimationHolder().GetAnimation(animId, setId));
                        lastAnimationFilter = filter;
                        // A new clip starts unpaused, so Update stops driving its time from the
                        // slider.
                        animationPaused = false;
                    }
                }
                break;
            case SelectionType.Environment:
                {
                    selectedEnvironment = selection;
                    PlayerPrefs.SetString(SELECTED_ENV, selectedEnvironment);
                    // loadedEnvironment and levelLoading tell OnLevelWasLoaded which
                    // environmentPositions entry to use once the new level has loaded.
                    loadedEnvironment = selection;
                    Application.LoadLevel(loadedEnvironment);
                    levelLoading = true;
                    lastEnvironmentFilter = filter;
                }
                break;
            case SelectionType.Item:
                {
                    // This break sits inside the case block, so it leaves the whole switch and
                    // skips the item change.
                    if (modelBase == null) break;
                    CItemTemplate itemTemplate = controller.m_masterItemsManager.GetItemTemplateForID(int.Parse(selection));
                    // The item template supplies both the equip slot and the model ID.
                    // RefreshModel with Immediate priority rebuilds the model, and
                    // UpdateSkinnedMesh then reapplies updateWhenOffscreen across the refreshed
                    // hierarchy.
                    characterData.ChangeInventory(itemTemplate.m_EquipSlot, itemTemplate.GetModelID());
                    modelBase.RefreshModel(characterData, CBGLoadingTask.Priority.Immediate);
                    UpdateSkinnedMesh();
                    lastItemFilter = filter;
                }
                break;
            case SelectionType.Equipment:
                {
                    if (modelBase == null) break;
                    // GetEquipment writes the value as "modelId,slotInt". For example "1203,4"
                    // gives model 1203 and slot 4. The slot integer comes from
                    // HW_CHARACTER_SLOT_IDS and is cast here to CInventory.EQUIP_SLOT.
                    string[] components = selection.Split(new char[] { ',' });
                    int modelId = int.Parse(components[0]);
                    int slot = int.Parse(components[1]);
                    characterData.ChangeInventory((CInventory.EQUIP_SLOT) slot, modelId);
                    modelBase.RefreshModel(characterData, CBGLoadingTask.Priority.Immediate);
                    // Resets the tint to opaque white after the equipment change.
                    modelBase.TintColour = new Color(1f, 1f, 1f, 1f);
                    UpdateSkinnedMesh();
                    lastEquipmentFilter = filter;
                }
                break;
        }
    }

    // Update is called once per frame
    void Update ()
    {
        // While the window is enabled, this polls it each frame. Once Selecting turns false, the
        // result is applied exactly once, because hiding the window disables it before the next
        // frame.
        if (selectTemplate.enabled)
        {
            if (!selectTemplate.Selecting)
            {
                DoSelection(selectTemplate.Selection, selectTemplate.SelectionFilter, selectionType);
                HideSelectionWindow();
            }
        }
        else
        {
            // Camera and particle updates are skipped while the hovered UI object is on layer 10;
            // the animation code below still runs.
            if( UICamera.hoveredObject.layer != 10 )
            {
                UpdateParticles();
                UpdateCamera();
            }

            // Anim stuff

            if (animationPaused)
            {
                // Setting the clip again brings back the stopped animation. The clip is then
                // frozen at speed 0, and its time follows the slider fraction. For example, slider
                // 0.25 with animationLength 2.0 gives time 0.5 s.
                if (!modelBase.m_primaryObject.animation.isPlaying)
                {
                    modelBase.setAnimation(currentAnim);
                }
                modelBase.m_primaryObject.animation[currentAnim.name].speed = 0;
                modelBase.m_primaryObject.animation[currentAnim.name].time = sliderAnimation.value * animationLength;
            }


            // Shows current time over length with three decimals, for example "0.500/2.000".
            if (modelBase != null && currentAnim != null)
            {
                lblSlider.text = modelBase.m_primaryObject.animation[currentAnim.name].time.ToString("n3")
                                    + "/"
                                    + modelBase.m_primaryObject.animation[currentAnim.name].length.ToString("n3");
            }
        }
    }

    /// <summary>
    /// Unity calls this after each level load. It acts only when an environment selection set
    /// levelLoading, and it clears the flag so later loads are ignored.
    /// </summary>
    private void OnLevelWasLoaded()
    {
        if (levelLoading)
        {
            // Uses the first stored position for the scene. The camera yaw is set 180 degrees from
            // the character's yaw; for example, a character angle of 90 gives a camera angle of
            // 270.
            characterRootObject.transform.position = environmentPositions[loadedEnvironment][0].position;
            characterAngle = environmentPositions[loadedEnvironment][0].rotation;
            cameraXAngle = characterAngle + 180.0f;

            // Atmospherics are set up again for the newly loaded scene, using the character root
            // as the focus and the current draw and detail distances.
            AtmosphericManager.Setup(characterRootObject.transform, mainCamera, CController.m_SelectedDeviceSpecification.m_realtimeLighting);
            AtmosphericManager.UpdateDrawDistance(controller.m_settings.GetDrawDistance(), controller.m_settings.GetDetailDistance());
            levelLoading = false;
        }
    }

    /// <summary>
    /// Orbit camera around the loaded model, driven by mouse deltas scaled by 10. With the left
    /// button: Ctrl+Shift turns the character and orbits the camera together, Ctrl alone turns only
    /// the character, and no modifier orbits the camera. The right button turns the light, and the
    /// scroll wheel changes the distance.
    /// </summary>
    void UpdateCamera()
    {
        if (modelBase != null)
        {
            if (Input.GetMouseButton(0))
            {
                if (Input.GetKey(KeyCode.LeftControl) && Input.GetKey(KeyCode.LeftShift))
                {
                    characterAngle += Input.GetAxis("Mouse X") * 10;
                    cameraYAngle += Input.GetAxis("Mouse Y") * 10;
                    cameraXAngle += Input.GetAxis("Mouse X") * 10;
                    cameraYAngle = ClampAngle(cameraYAngle, -89.5f, 89.5f);

                }
                else if (Input.GetKey(KeyCode.LeftControl))
                {
                    characterAngle += Input.GetAxis("Mouse X") * 10;
                }
                else
                {
                    cameraXAngle += Input.GetAxis("Mouse X") * 10;
                    cameraYAngle += Input.GetAxis("Mouse Y") * 10;
                    cameraYAngle = ClampAngle(cameraYAngle, -89.5f, 89.5f);
                }


            }

            if (Input.GetMouseButton(1))
            {
                lightXAngle += Input.GetAxis("Mouse X") * 10;
                lightYAngle += Input.GetAxis("Mouse Y") * 10;
                lightYAngle = ClampAngle(lightYAngle, -89.5f, 89.5f);
            }

            // Scrolling forward gives a positive axis value, which shortens the range and moves
            // the camera closer.
            cameraRange -= Input.GetAxis("Mouse ScrollWheel");

            // The light reference can become null, so it is searched for again. When found, its
            // current Euler angles are read back so the light does not snap. Pitch maps to Euler x
            // and yaw to Euler y.
            if (lightObject == null)
            {
                lightObject = GameObject.Find("Directional light");
                if(lightObject != null)
                {
                    lightYAngle = lightObject.transform.localEulerAngles.x;
                    lightXAngle = lightObject.transform.localEulerAngles.y;
                }
            }
            else
            {
                lightObject.transform.localEulerAngles = new Vector3(lightYAngle, lightXAngle, 0.0f);
            }
            



            // The camera sits cameraRange behind the pivot along -Z, rotated by pitch and then
            // yaw. For example, range 3 with pitch 0 and yaw 180 gives an offset of (0,0,3), and
            // LookAt turns the camera back toward the pivot.
            Vector3 v3 = new Vector3(0f, 0f, - cameraRange);

            v3 = Quaternion.Euler(cameraYAngle, cameraXAngle, 0) * v3;

            Vector3 v2 = modelBase.m_primaryObject.transform.position;
            // The pivot is the model position raised by cameraHeight, which LoadModel sets to half
            // the model height.
            v2.y += cameraHeight;

            mainCameraObject.transform.position = v2 + v3;
            mainCameraObject.transform.LookAt(v2);

            modelBase.setYAngle(characterAngle);
        }

    }

    /// <summary>
    /// Wraps the angle at most once by 360, then clamps it. For example, 370 becomes 10 and stays
    /// 10; -400 becomes -40; 200 clamps to 89.5; 800 becomes 440 and clamps to 89.5.
    /// </summary>
    public static float ClampAngle(float angle, float min, float max)
    {
        if (angle < -360F)
        {
            angle += 360F;
        }
        if (angle > 360F)
        {
            angle -= 360F;
        }
        return Mathf.Clamp(angle, min, max);
    } 


    /// <summary>
    /// Fills the list before enabling the window, so Update never polls an empty selection.
    /// </summary>
    private void ShowSelectionWindow(List<string> collection, string filter, string title)
    {
        selectTemplate.SelectList(collection, filter, title);
        selectTemplate.enabled = true;
    }

    private void HideSelectionWindow()
    {
        selectTemplate.enabled = false;
    }

    #region Animation

    /// <summary>
    /// One list row per distinct clip within an animation; sets that share a clip are merged into
    /// the same row.
    /// </summary>
    struct AnimationItem
    {
        internal int animID;
        internal int setID;
        internal string animClipName;
        internal string displayName;
    }

    /// <summary>
    /// A model must already be loaded because modelBase is read without a check. For each
    /// BASIC_ANIMATIONS index and each animation set, available clips are gathered. The loop index
    /// is cast to the enum, so the enum values are assumed to run from 0 upward. Each row reads
    /// "name (clip)  with set, set" followed by "^animId, setId".
    /// </summary>
    internal List<string> GetAnimationList()
    {
        List<string> animationList = new List<string>();
        for (int j = 0; j < Enum.GetValues(typeof(BASIC_ANIMATIONS)).Length; ++j)
        {
            List<AnimationItem> items = new List<AnimationItem>();
            for (int i = 0; i < modelBase.m_characterRig.GetAnimationHolder().GetSetCount(); ++i)
            {
                if (modelBase.m_characterRig.GetAnimationAvailable(j, i))
                {
                    AnimationClip clip = modelBase.m_characterRig.GetAnimationHolder().GetAnimation(j, i);
                    // The set label comes from casting the set index to ITEM_SUB_TYPE and
                    // replacing underscores with spaces.
                    string interfaceName = ((ITEM_SUB_TYPE)i).ToString().Replace("_", " ");
                    if (interfaceName.Length > 12)
                    {
                        interfaceName = interfaceName.Substring(14);
                    }

                    // List indexing returns a copy of the struct, so the edited item has to be
                    // written back to items[index].
                    int index = items.FindIndex(x => x.animClipName == clip.name);
                    if (index >= 0)
                    {
                        AnimationItem item = items[index];
                        item.displayName += ", " + interfaceName;
                        items[index] = item;
                    }
                    else
                    {
                        // The first 17 characters of the enum name are dropped, and underscores
                        // become spaces.
                        string displayName = ((BASIC_ANIMATIONS)j).ToString().Substring(17).Replace("_", " ");
                        AnimationItem item = new AnimationItem()
                        {
                            animID = j,
                            setID = i,
                            animClipName = clip.name,
                            displayName = displayName + " (" + clip.name + ")  with " + interfaceName
                        };
                        items.Add(item);
                    }
                }
            }

            foreach (AnimationItem item in items)
            {
                // Only the first set that used a clip supplies the "animId, setId" value; later
                // sets sharing that clip appear only in the display text.
                animationList.Add(item.displayName + "^" + item.animID + ", " + item.setID);
            }
        }

        return animationList;
    }

    #endregion


    #region Environment

    /// <summary>
    /// A spawn point inside an environment scene: world position plus the character yaw in degrees.
    /// </summary>
    struct EnvironmentPosition
    {
        internal Vector3 position;
        internal float rotation;

        internal EnvironmentPosition(Vector3 position, float rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }
    }
    /// <summary>
    /// Keyed by the scene name passed to Application.LoadLevel; OnLevelWasLoaded reads only index 0
    /// of each list.
    /// </summary>
    Dictionary<string, List<EnvironmentPosition>> environmentPositions;

    /// <summary>
    /// Creates the dictionary whose keys become the environment list.
    /// </summary>
    void GetEnvironmentPositions()
    {
        environmentPositions = new Dictionary<string, List<EnvironmentPosition>>();
    }

    /// <summary>
    /// Copies the keys in the dictionary's enumeration order, unsorted.
    /// </summary>
    private List<string> GetEnvironmentNames()
    {
        List<string> names = new List<string>();
        foreach (string key in environmentPositions.Keys)
        {
            names.Add(key);
        }
        return names;
    }

    #endregion

    #region Monster
    /// <summary>
    /// Set by the environment branch of DoSelection and cleared by OnLevelWasLoaded, so only loads
    /// triggered here reposition the character.
    /// </summary>
    bool levelLoading = false;
    string loadedEnvironment;

    /// <summary>
    /// Destroys any previous model and clears its animation state before looking up the template.
    /// For an unknown ID it sets the label to "Template" and returns without loading anything. The
    /// appearance template is looked up by the template ID, and a model is built only when an
    /// appearance exists.
    /// </summary>
    private void CreateMob(int monster_id)
    {
        if (modelBase != null)
        {
            modelBase.DestroyGameObjects(true);
            modelBase = null;
            currentAnim = null;
            animationPaused = false;
            lblPauseAnimation.text = "pause";
        }
        
        CMobTemplate template = mobTemplateManager.GetTemplateForID(monster_id);
        mobAppearanceTemplate = null;

        if (template != null)
        {
            Debug.Log("added monster id="+template.GetTemplateID()+" name="+template.Name+" appearance="+template.GetTemplateID());
            mobAppearanceTemplate = controller.m_ModelIDTemplateManager.getMobAppearanceTemplate(template.GetTemplateID());
            string displayName = template.Name;
            // Strips a bracketed prefix plus one following character. For example, "[Orc] Brute"
            // has "]" at 4, so Substring(6) gives "Brute". A "]" at index 0 is left alone.
            int pos = displayName.IndexOf("]");
            if (pos > 0)
            {
                displayName = displayName.Substring(pos+2);
            }
            lblSelectModel.text = displayName;
        }
        else
        {
            Debug.Log("unknown template " + monster_id);
            lblSelectModel.text = "Template";
            return;
        }
       
        if (mobAppearanceTemplate != null)
        {
            LoadModel(characterRootObject, controller.m_resourceManager, mobAppearanceTemplate);
        }
    }

    /// <summary>
    /// Builds character data from the appearance template, creates the model with Immediate
    /// priority, and parents it under parent on the parent's layer at the character root position.
    /// Camera framing comes from the scaled height. For example, base height 2 at scale 1.5 gives
    /// height 3, cameraHeight 1.5 and cameraRange 4.5. Particle attachments and renderer settings
    /// follow.
    /// </summary>
    public virtual void LoadModel(GameObject parent, CResourceManager resourceManager, CMobAppearanceTemplate mobAppearanceTemplate)
    {
        characterData = new CCharacterData();
        characterData.SetupFromMobTemplate(mobAppearanceTemplate);

        //Initialise dummy model - correct one is loaded in by the modelTemplate
        modelBase = new CMD5_Model(resourceManager, controller, characterData, CHARACTER_TYPE.CHARACTER_TYPE_NONE, characterData.GetName(), CBGLoadingTask.Priority.Immediate);


        modelBase.m_rootObjectTransform.parent = parent.transform;
        //Set layers so model is only visible by certain camaeras
        modelBase.setLayer(parent.layer);
        //Place on top of the platform

        modelBase.m_rootObjectTransform.position = characterRootObject.transform.position;

        float height = mobAppearanceTemplate.m_baseHeight * characterData.GetAppearance().GetScale();
        cameraHeight = height / 2;
        cameraRange = height * 1.5f;

        //Set the scale to an adjusted value
        modelBase.setScale(characterData.GetAppearance().GetScale());

        LoadParticleAttachments();

        UpdateSkinnedMesh();
    }

    /// <summary>
    /// Setting updateWhenOffscreen makes Unity recompute each skinned mesh's bounds every frame.
    /// modelBase must be non-null.
    /// </summary>
    public void UpdateSkinnedMesh()
    {
        SkinnedMeshRenderer[] skinnedMeshRenderers = modelBase.m_rootObject.GetComponentsInChildren<SkinnedMeshRenderer>();
        for (int i=0; i<skinnedMeshRenderers.Length; ++i)
        {
            if (skinnedMeshRenderers[i] != null)
            {
                skinnedMeshRenderers[i].updateWhenOffscreen = true;
            }
        }
    }


    #endregion

    #region Items

    /// <summary>
    /// Loads templates for every item ID, then keeps only those that have a template and an equip
    /// slot other than SLOT_UNEQUIPABLE. Each row is "Name (id)^id".
    /// </summary>
    internal List<string> GetItemList()
    {
        List<string> itemList = new List<string>();

        List<int> itemIds = controller.m_masterItemsManager.GetItemList();
        controller.m_masterItemsManager.LoadItemTemplateListFromDictionary(itemIds, true);
        foreach (int id in itemIds)
        {
            CItemTemplate itemTemplate = controller.m_masterItemsManager.GetItemTemplateForID(id);

            if (itemTemplate != null && itemTemplate.m_EquipSlot != CInventory.EQUIP_SLOT.SLOT_UNEQUIPABLE)
            {
                itemList.Add(controller.m_masterItemsManager.GetItemName(id) + " (" + id + ")^" + id);
            }
        }


        return itemList;
    }

    #endregion

    #region Equipment

    /// <summary>
    /// Covers every slot list in the equipment template dictionary, then the face, face accessory,
    /// hair and creature skin lists, in that order.
    /// </summary>
    internal List<string> GetEquipmentList()
    {
        List<string> equipmentList = new List<string>();

        foreach (KeyValuePair<HW_CHARACTER_SLOT_IDS, List<CModelIDTemplate>> invEntry in controller.m_ModelIDTemplateManager.m_EquipmentModeIDTemplates)
        {
            GetEquipment(invEntry.Value, invEntry.Key, ref equipmentList);
        }

        GetEquipment(controller.m_ModelIDTemplateManager.m_FaceModelIDTemplates, HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FACE, ref equipmentList);
        GetEquipment(controller.m_ModelIDTemplateManager.m_FaceAccessoryModelIDTemplates, HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FACE_ACCESSORY, ref equipmentList);
        GetEquipment(controller.m_ModelIDTemplateManager.m_HairModelIDTemplates, HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HAIR, ref equipmentList);

        GetEquipment(controller.m_ModelIDTemplateManager.m_CreatureSkinModelIDTemplates, HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_CREATURESKIN, ref equipmentList);

        return equipmentList;
    }

    /// <summary>
    /// Each row reads "id, SLOT_NAME" followed by "^id,slotInt". For example, model 1203 in slot 4
    /// gives the value "1203,4" that DoSelection splits.
    /// </summary>
    private void GetEquipment(List<CModelIDTemplate> templates, HW_CHARACTER_SLOT_IDS slot, ref List<string> names)
    {
        foreach (CModelIDTemplate template in templates)
        {
            names.Add(template.m_modelIDTemplate_id.ToString() + ", " + slot.ToString() + "^" + template.m_modelIDTemplate_id.ToString() + "," + ((int)slot).ToString());
        }
    }

    #endregion

    /// <summary>
    /// Strips any bracketed prefix, trims, appends the ID, and sorts with the default string
    /// comparer. Because sorting uses the display text, names sharing a prefix order by their text
    /// first.
    /// </summary>
    internal List<string> getMobTemplateList()
    {
        List<string> mobList = new List<string>();
        for (int i = 0; i < mobTemplateManager.m_theMobTemplates.Count; i++)
        {
            string name = mobTemplateManager.m_theMobTemplates[i].Name;
            int pos = name.IndexOf("]");
            if (pos > 0)
            {
                name = name.Substring(pos + 1);
            }
            name = name.Trim();
            mobList.Add(name + " ("+mobTemplateManager.m_theMobTemplates[i].GetID()+")^" + mobTemplateManager.m_theMobTemplates[i].GetID());
        }

        mobList.Sort();

        return mobList;
    }

    /// <summary>
    /// Each frame, for emitters not oriented to bones, sets the emitter's world position.
    /// BONE_POSITION_NONE gives (0, characterScale/2, 0) and GROUND gives the origin. A second bone
    /// of NONE uses bone 1's dummy; GROUND halves it; otherwise the two dummies are averaged. For
    /// example, (0,2,0) and (0,1,0) give (0,1.5,0). When dummy1 is null, the position stays at
    /// zero.
    /// </summary>
    internal void UpdateParticles()
    {
        for (int i = 0; i < particleAttachments.Count; i++)
        {
            CParticleAttachment particleAttachment = particleAttachments[i];
            if (!particleAttachment.m_ParticleTemplate.m_orientateToBones)
            {
                
                BONE_POSITION attachBone1 = particleAttachment.m_ParticleTemplate.m_attachBone1;
                
                Vector3 position = Vector3.zero;

                if (attachBone1 == BONE_POSITION.BONE_POSITION_NONE)
                {
                    position = new Vector3(0.0f, characterScale / 2, 0.0f);
                }
                else if (attachBone1 == BONE_POSITION.BONE_POSITION_GROUND)
                {
                    position = Vector3.zero;
                }
                else if (particleAttachment.dummy1 != null)
                {
                    Vector3 bone1Position = particleAttachment.dummy1.transform.position;

                    BONE_POSITION attachBone2 = particleAttachment.m_ParticleTemplate.m_attachBone2;
                    if (attachBone2 == BONE_POSITION.BONE_POSITION_NONE)
                    {
                          position = bone1Position;
                    }
                    else if (attachBone2 == BONE_POSITION.BONE_POSITION_GROUND)
                    {
                        position = bone1Position / 2.0f;
                    }
                    else
                    {
                        position = (bone1Position + particleAttachment.dummy2.transform.position) / 2.0f;
                    }
                }
                particleAttachment.m_Emitter.EmitterObject.transform.position = position;
            }
        }
    }

    /// <summary>
    /// Looks up a key bone by ID and returns its world position plus offset. NONE returns offset
    /// plus one unit up, and GROUND returns offset unchanged. An ID with no matching key bone
    /// returns (0,1,0), ignoring the offset.
    /// </summary>
    internal Vector3 GetKeyBonePos(BONE_POSITION bone_id, Vector3 offset)
    {
        if (BONE_POSITION.BONE_POSITION_NONE == bone_id)
        {
            return offset + Vector3.up;
        }

        if (BONE_POSITION.BONE_POSITION_GROUND == bone_id)
        {
            return offset;
        }

        for (int i = 0; i < keyBones.Count; i++)
        {
            if ((int)bone_id == keyBones[i].m_bone_id)
            {
                Vector3 pos = keyBones[i].m_keyBoneTransform.position + offset;
                return pos;
            }
        }
        return new Vector3(0f, 1f, 0f);
    }

    /// <summary>
    /// Rebuilds keyBones from the rig's key bone names that resolve on the model. It then makes one
    /// attachment per particle template: oriented emitters attach to the matching bone object, and
    /// the others get offset dummy objects under their bones with the emitter on the model root.
    /// modelBase is read without a check in the second loop.
    /// </summary>
    internal void LoadParticleAttachments()
    {
        Debug.Log("Load particle attachments");
        ClearParticleAttachments();

        if (modelBase != null)
        {
            CCharacterRig rig = modelBase.GetRig();

            if (rig != null)
            {
                CRigFileIDStorage instanceInfo = rig.m_baseRigInfo;
                if (instanceInfo != null)
                {
                    for (int i = 0; i < instanceInfo.m_keyBones.Count; i++)
                    {
                        Transform boneTransform = modelBase.SearchForBone(instanceInfo.m_keyBones[i].m_bone_name);
                        if (boneTransform != null)
                        {
                            CKeyBoneInfo boneInfo = new CKeyBoneInfo(instanceInfo.m_keyBones[i].m_bone_id, instanceInfo.m_keyBones[i].m_bone_name, boneTransform);
                            keyBones.Add(boneInfo);
                        }
                    }
                }
                else
                {
                    Debug.Log("no base rig info");
                }
            }
        }

        for (int i = 0; i < modelBase.m_particleTemplates.Count; i++)
        {
            CModelIDParticleComponent particleInfo = modelBase.m_particleTemplates[i];
            CEmitter emitter = null;
            CParticleAttachment particleAttachment = new CParticleAttachment();
            if (particleInfo.m_orientateToBones)
            {
                GameObject bone = null;

                for (int j = 0; j < keyBones.Count; j++)
                {
                    if (keyBones[j].m_bone_id == (int)particleInfo.m_attachBone1)
                    {
                        // When SearchForBone finds nothing, reading .gameObject throws. The
                        // exception is logged, bone stays null, and the emitter falls back to the
                        // model root below.
                        try
                        {
                            Transform boneTransform = modelBase.SearchForBone(keyBones[j].m_bone_name);
                            bone = boneTransform.gameObject;
                        }
                        catch (Exception e)
                        {
                            Debug.Log("failed to find " + keyBones[j].m_bone_name + " in " + modelBase.m_rootObject.name + "\n" + e.Message + "\n" + e.StackTrace);
                        }
                        // Stops at the first key bone with the matching ID.
                        break;
                    }
                }

                if (bone == null)
                {
                    Debug.Log("couldn't find " + particleInfo.m_attachBone1 + " key bones count="+keyBones.Count);
                    bone = modelBase.m_rootObject;
                }
                emitter = controller.m_Emitters.Append(bone, particleInfo, 0, particleInfo.m_scale * characterScale, 5.0f);
                
            }
            else
            {
                
                // The loop checks every key bone, so dummy1 and dummy2 are each set when their
                // bone is found in keyBones.
                for (int j = 0; j < keyBones.Count; j++)
                {
                    if (keyBones[j].m_bone_id == (int)particleInfo.m_attachBone1)
                    {
                        try
                        {
                            Transform boneTransform = modelBase.SearchForBone(keyBones[j].m_bone_name);
                            particleAttachment.dummy1 = new GameObject("dummy1");
                            particleAttachment.dummy1.transform.parent = boneTransform;
                            particleAttachment.dummy1.transform.localPosition = particleInfo.m_attachBone1Offset;

                        }
                        catch (Exception e)
                        {
                            Debug.Log("failed to find " + keyBones[j].m_bone_name + " in " + modelBase.m_rootObject.name + "\n" + e.Message + "\n" + e.StackTrace);
                        }
                        // A key bone that matched attachBone1 is not also tested against
                        // attachBone2, so when both IDs are the same only dummy1 is created.
                        continue;
                    }


                    if (keyBones[j].m_bone_id == (int)particleInfo.m_attachBone2)
                    {
                        try
                        {
                            Transform boneTransform = modelBase.SearchForBone(keyBones[j].m_bone_name);
                            particleAttachment.dummy2 = new GameObject("dummy2");
                            particleAttachment.dummy2.transform.parent = boneTransform;
                            particleAttachment.dummy2.transform.localPosition = particleInfo.m_attachBone2Offset;

                        }
                        catch (Exception e)
                        {
                            Debug.Log("failed to find " + keyBones[j].m_bone_name + " in " + modelBase.m_rootObject.name + "\n" + e.Message + "\n" + e.StackTrace);
                        }
                        continue;
                    }
                }
                
                emitter = controller.m_Emitters.Append(modelBase.m_rootObject, particleInfo, 0, particleInfo.m_scale * characterScale, 5.0f);
            }
            particleAttachment.m_Emitter = emitter;

            // Attachments without an emitter are dropped, so UpdateParticles can always
            // dereference m_Emitter.
            if (emitter != null)
            {
                particleAttachment.m_ParticleTemplate = particleInfo;
                particleAttachment.m_Emitter.m_orientated = particleInfo.m_orientateToBones;
                particleAttachments.Add(particleAttachment);
            }
        }


    }

    /// <summary>
    /// Empties both lists so a new model does not keep the previous model's bones or emitters.
    /// </summary>
    private void ClearParticleAttachments()
    {
        particleAttachments.Clear();
        keyBones.Clear();
    }
    #region UI
    /// <summary>
    /// Returns this component's own GameObject as the object whose buttons are handled.
    /// </summary>
    public GameObject ButtonContainingObject
    {
        get 
        {
            return this.gameObject;
        }
    }
    /// <summary>
    /// btnRestorePrevious replays the saved selections in order: model, then animation, then
    /// environment.
    /// </summary>
    public void ButtonPressed(GameObject buttonObject)
    {
        switch (buttonObject.name)
        {
            case "btnSelectModel":
                {
                    ShowSelectionWindow(getMobTemplateList(), lastMobFilter, "Models");
                    selectionType = SelectionType.Model;
                }
                break;
            case "btnSelectAnimation":
                {
                    
                    ShowSelectionWindow(GetAnimationList(), lastAnimationFilter, "Animations");
                    selectionType = SelectionType.Animation;
                    
                }
                break;
            case "btnPlayAgain":
                {
                    // Restarts the current clip; ignored when no model or clip is set.
                    if (modelBase == null || currentAnim == null) break;
                    modelBase.setAnimation(currentAnim);

                }
                break;
            case "btnPauseAnim":
                {

                    if (modelBase == null || currentAnim == null) break;
                    // Pausing restarts the clip, caches its length for Update's slider mapping,
                    // freezes it at speed 0 and labels the button "play". Resuming sets speed 1
                    // and labels it "pause".
                    animationPaused = !animationPaused;
                    if (animationPaused)
                    {
                        modelBase.setAnimation(currentAnim);
                        animationLength = modelBase.m_primaryObject.animation[currentAnim.name].length;
                        modelBase.m_primaryObject.animation[currentAnim.name].speed = 0;
                        modelBase.m_primaryObject.animation[currentAnim.name].time = sliderAnimation.value * animationLength;
                        lblPauseAnimation.text = "play";
                    }
                    else
                    {
                        modelBase.m_primaryObject.animation[currentAnim.name].speed = 1;
                        lblPauseAnimation.text = "pause";
                    }
                }
                break;
            case "btnSelectEnvironment":
                {
                    ShowSelectionWindow(GetEnvironmentNames(), lastEnvironmentFilter, "Environments");
                    selectionType = SelectionType.Environment;
                }
                break;
            case "btnSelectItem":
                {
                    ShowSelectionWindow(GetItemList(), lastItemFilter, "Items");
                    selectionType = SelectionType.Item;
                }
                break;
            case "btnSelectEquipment":
                {
                    ShowSelectionWindow(GetEquipmentList(), lastEquipmentFilter, "Equipment");
                    selectionType = SelectionType.Equipment;
                }
                break;
            case "btnRestorePrevious":
                {
                    // Runs in order so the model exists before the animation is applied. Each call
                    // saves its value again and clears its filter to empty.
                    DoSelection(selectedMob, string.Empty, SelectionType.Model);
                    DoSelection(selectedAnimation, string.Empty, SelectionType.Animation);
                    DoSelection(selectedEnvironment, string.Empty, SelectionType.Environment);
                }
                break;
        }
    }
    #endregion

    #region Player
    private Camera mainCamera;
    /// <summary>
    /// Pivot height above the model and camera distance; LoadModel overwrites both from the model
    /// height.
    /// </summary>
    private float cameraHeight = 1f;
    private float cameraYAngle = 0.0f;
    private float cameraRange = 1f;
    /// <summary>
    /// Angles in degrees. The camera starts at yaw 180, and the light starts at yaw 235 and pitch
    /// 45 until read back from the scene light.
    /// </summary>
    private float cameraXAngle = 180.0f;
    private float lightXAngle = 235.0f;
    private float lightYAngle = 45.0f;

    /// <summary>
    /// Filled by LoadParticleAttachments; both GetKeyBonePos and the emitter setup search it by
    /// bone ID.
    /// </summary>
    private List<CKeyBoneInfo> keyBones = new List<CKeyBoneInfo>();

    private GameObject mainCameraObject;
    private GameObject lightObject;
    private GameObject characterRootObject;
    private float characterAngle = 0.0f;
    /// <summary>
    /// Multiplies particle scale and sets the NONE attachment height in UpdateParticles.
    /// </summary>
    private float characterScale = 1f;
    private CMD5_Model modelBase;
    private CCharacterData characterData;
    private CMobAppearanceTemplate mobAppearanceTemplate;

    private List<CParticleAttachment> particleAttachments = new List<CParticleAttachment>();
    public CMobTemplateManager mobTemplateManager;
    private static Dictionary<string, int> fx;
    private AnimationClip currentAnim;
    private bool animationPaused;
    /// <summary>
    /// Cached when pausing, so the slider value maps to a clip time without reading the clip again.
    /// </summary>
    private float animationLength;
    #endregion
}
