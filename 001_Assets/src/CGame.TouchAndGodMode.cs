/*
 * Handles in-game touch input, the god-mode camera, attack messages between characters, swapping a
 * character's look for a mob imposter, and game-event subscriptions for CGame. GameScreenPressed
 * tracks up to two fingers in the primary and secondary touch fields. It skips touches that land
 * on the compass joypad and records the starting pinch distance when a second finger joins.
 * ToggleGodMode switches between EnableGodMode and DisableGodMode, which share the god camera
 * object and the hide-player flags. CopyCharacterData uses GetNpcCharacterFromMobTemplate to build
 * a mob from its template, then copies that mob's appearance and equipment onto the given
 * character.
 */
using UnityEngine;


using Lidgren.Network;
using Assets.Main.HUD;

partial class CGame : MonoBehaviour, IGameEventListener
{
    public enum GameScreen
    {
        /// <summary>
        /// Game, Running and ZoneView share the value 0, so they compare equal and a switch cannot
        /// list more than one of them as a case.
        /// </summary>
        Game = 0,
        Running = Game,
        ZoneView = Game,
        Inventory = 1,
        Character = 2,
        Quest = 3,
        SkillTree = 4,
        Map = 5,
        Options = 6,
        Abilities = 7,
        ItemShop = 8,
        Help = 9,
        Social = 10,
        Emotes = 11,
        Shop = 12,
        Trade = 13,
        InventoryOptions = 14,
        Settings = 15,
        SocialNetworking = 16,
        Bank = 17,
        Support = 18,
        ComposeMail = 19,
        MailInbox = 20,
        OpenMail = 21,
        Examine = 22,
        TokenVendor = 23,
    }

    public enum NOTIFY_TYPE
    {
        NOTIFY_INVENTORY,
        NOTIFY_INVENTORY_WEAPON,
        NOTIFY_INVENTORY_ARMOUR,
        NOTIFY_INVENTORY_OTHER,
        NOTIFY_STATS,
        NOTIFY_ABILITIES,
        NOTIFY_QUEST,
        NOTIFY_MAP,
        NOTIFY_ACHIEVEMENT,
    }

    #region while loading
    public enum PENDING
    {
        TRADE,
        FRIEND,
        CLAN,
        GROUP,
    }
    #endregion

    /// <summary>
    /// Called with touchdown true on a press and false on a release; it scans Input.touches for
    /// fingers whose phase began or ended this frame.
    /// </summary>
    internal void GameScreenPressed(GameObject go, bool touchdown)
    {
        if (touchdown) //Touch Down
        {
            // Both finger slots are taken, so further fingers are ignored until one is released.
            if (m_secondaryTouchDown && m_primaryTouchDown) return;

            for (int i = 0; i < Input.touchCount; i++)
            {
                Touch aTouch = Input.touches[i];
                if (aTouch.phase != TouchPhase.Began) continue;

                // Fingers that start on the compass joypad steer movement and never become camera
                // or pinch touches.
                if (TouchOnJoypad(aTouch)) continue;
                
                //two finger touch 
                if (!m_primaryTouchDown)
                {
                    m_primaryTouchDown = true;                   
                    m_primaryTouchFingerID = aTouch.fingerId;
                }                         
                else if (!m_secondaryTouchDown && aTouch.fingerId != m_primaryTouchFingerID)
                {
                    // A second finger only counts if its ID differs from the primary one, so one
                    // finger can't fill both slots.
                    m_secondaryTouchDown = true;
                    m_secondaryTouchFingerID = aTouch.fingerId; 

                    // Seeds the pinch with the current gap between the two fingers, e.g. touches
                    // at (100,200) and (400,600) give 500; if the primary finger is no longer in
                    // Input.touches, the old value is kept.
                    int touchIndex = CUtilities.getTouchWithFingerID(m_primaryTouchFingerID);
                    if (touchIndex > -1)
                    {
                        Vector2 dif = (aTouch.position - Input.touches[touchIndex].position);
                        float pinchDistance = dif.magnitude;
                        m_oldPinchDistance = pinchDistance;
                    }
               }                
            }//for
            return;
        } //touchdown
        
        //release
        if (m_primaryTouchFingerID > -1 || m_secondaryTouchFingerID > -1)
        {                       
            // Runs only while at least one slot holds a finger ID; -1 marks an empty slot.
            for (int i = 0; i < Input.touchCount; i++)
            {
                Touch aTouch = Input.touches[i];
                if (aTouch.phase != TouchPhase.Ended) continue;

                if (m_primaryTouchFingerID == aTouch.fingerId)
                {
                    // Lifting the primary finger also ends any camera drag and zeroes its drag
                    // distance; lifting the secondary finger leaves the drag running.
                    m_primaryTouchDown = false;
                    m_primaryTouchFingerID = -1;
                    draggingCamera = false;
                    m_dragDistance = 0;
                } //primary
                else if (m_secondaryTouchFingerID == aTouch.fingerId)
                {
                    m_secondaryTouchDown = false;
                    m_secondaryTouchFingerID = -1;
                }                
            } //for
        }//release
    } //gameScreen Pressed

    /// <summary>
    /// Treats the compass as a circle: the touch hits it when its distance from the centre is less
    /// than half the scaled image width, e.g. width 128 at scaling 1.5 gives a radius of 96 pixels.
    /// </summary>
    internal bool TouchOnJoypad(Touch touch)
    {
        Vector3 center = CGame.GameHUD.m_compass.GetCenterPoint();
        Vector3 touchPos = new Vector3(touch.position.x, touch.position.y, 0);
        Vector3 dif = touchPos - center;
        return dif.magnitude <  ((CGame.GameHUD.m_compass.m_imgCompass.width * CController.m_uiScaling) / 2);        
    }

    #region combat sim 
    internal void SetEntityAttackingEntity(bool isAttackerMob, int attackerID, bool isDefenderMob, int defenderID)
    {
        CCharacter attacker = CGame.Instance.GetCharacterForID(attackerID, isAttackerMob);

        CCharacter defender = CGame.Instance.GetCharacterForID(defenderID, isDefenderMob);

        //check if both are still in scene make them fight
        if (attacker != null && defender != null && (object)attacker != (object)CGame.Instance.GetPlayer())
        {
            // Reached only when both characters resolved and the attacker is not the local player;
            // the object casts in the check force a reference comparison rather than any
            // overloaded equality.
            attacker.StartAttacking(defender);            
            return;
        }
        else //could be attacked a mob or player which is currently not in range
        {           
            // Otherwise, including when the local player is the attacker, the target is stored on
            // the attacker's entity record and the record is added to a list chosen by the
            // defender's kind; an unknown attacker ID drops the message.
            IBasicEntity enitity = CGame.Instance.GetBasicEntity(attackerID, isAttackerMob);
            
            if (enitity != null)
            {
                enitity.AttackTargetID = defenderID;
                if (isDefenderMob)
                {
                    enitity.AttackTargetType = Assets.Engine.Enums.CHARACTER_TYPE.CHARACTER_TYPE_MOB;
                    Instance.EntitiesAttackingMobs.Add(enitity);
                }
                else
                {
                    enitity.AttackTargetType = Assets.Engine.Enums.CHARACTER_TYPE.CHARACTER_TYPE_OTHER_PLAYER;
                    Instance.EntitiesAttackingPlayers.Add(enitity);
                } 
            }            
            return;
        }
    }
    #endregion

    internal void ToggleGodMode()
    {
        if (!m_godModeEnabled)
        {
            EnableGodMode();
        }
        else
        {
            DisableGodMode();
        }

    }
    private void EnableGodMode()
    {
        m_godModeEnabled = true;
        // Keeps the player character hidden while the free camera is active; DisableGodMode clears
        // the same flags.
        m_alwaysHidePC = true;
        ThePlayer.Visible = false;

        // If the prefab can't be loaded, the mode flag stays on and the player stays hidden, but
        // no camera is created.
        GameObject camera = Resources.Load("prefabs/GodModeCamera") as GameObject;

        if (camera != null)
        {
            godCamGameObject = Instantiate(camera) as GameObject;
            Vector3 ppos = ThePlayer.GetPos();
            // Starts the camera 5 units above the player, e.g. a player at (10,0,20) gives
            // (10,5,20).
            godCamGameObject.transform.position = new Vector3(ppos.x, ppos.y + 5f, ppos.z);
        }
    }

    private void DisableGodMode()
    {
        m_godModeEnabled = false;
        m_alwaysHidePC = false;
        ThePlayer.Visible = true;

        // Destroys the camera made by EnableGodMode; the field still holds the reference
        // afterwards.
        Destroy(godCamGameObject);
    }

    #region cosmetics imposters functions

    /// <summary>
    /// Changes and returns the passed object itself rather than a copy, so callers get the same
    /// instance back on every path.
    /// </summary>
    public CCharacterData CopyCharacterData(CCharacterData characterData)
    {
        CItem[] charEquippedItems = characterData.GetInventory().m_EquipedItems;

        int characterJobId = (int)characterData.m_classType;
        int characterGender = (int)characterData.GetAppearance().GetGender();


        // The key joins class and gender with a colon, e.g. class 3 and gender 1 give "3:1";
        // together with the server character ID it selects the imposter mob.
        string classGenderKey = string.Format("{0}:{1}", characterJobId, characterGender);
        uint characterId = characterData.m_ServerCharacter_id;
        uint mobId = m_controller.m_ModelIDTemplateManager.GetMobImposter(classGenderKey, characterId);


        // When the lookup returns the character's own ID, no imposter applies and the data is
        // returned untouched.
        if (characterId == mobId)
        {
            //Do not copy characters monster template to itself
            return characterData;
        }

        CNonPlayerCharacter mobDataCharacter = GetNpcCharacterFromMobTemplate((int) mobId);
        if (mobDataCharacter == null)
        {
            return characterData;
        }

        CItem[] mobEquippedItems = mobDataCharacter.CharacterData.GetInventory().m_EquipedItems;

        CCharacterAppearanceData mobAppearanceData = mobDataCharacter.CharacterData.GetAppearance();

        characterData.CopyAppearanceData(mobAppearanceData);
        // The mob's equipped-item array itself is assigned, so both characters then share one
        // array.
        characterData.GetInventory().m_EquipedItems = mobEquippedItems;
        return characterData;
    }


    /// <summary>
    /// Returns null only when no mob template exists for the ID; a missing appearance template
    /// still yields a character with default data.
    /// </summary>
    CNonPlayerCharacter GetNpcCharacterFromMobTemplate(int monsterId)
    {
        CMobTemplate template = m_mobTemplateManager.GetTemplateForID(monsterId);



        CMobAppearanceTemplate appearanceTemplate;

        if (template != null)
        {
            appearanceTemplate = m_controller.m_ModelIDTemplateManager.getMobAppearanceTemplate(template.GetTemplateID());
        }
        else
        {
            return null;
        }

        CNonPlayerCharacter character = new CNonPlayerCharacter(m_controller, monsterId);

        if (appearanceTemplate != null)
        {
            character.CharacterData.SetupFromMobTemplate(appearanceTemplate);
        }

        return character;
    }
    #endregion

    #region game events
    /// <summary>
    /// Each Add method has a matching Remove method for the same event types; GameEventManager
    /// refuses duplicate registrations, so calling an Add twice leaves a single subscription.
    /// </summary>
    private void AddSettingEventListeners()
    {
        GameEventManager.instance.AddListener(this, GameEventType.ChatColorSettingChanged);
        GameEventManager.instance.AddListener(this, GameEventType.ChatTextSizeSettingChanged);
    }

    private void RemoveSettingEventListeners()
    {
        GameEventManager.instance.DetachListener(this, GameEventType.ChatColorSettingChanged);
        GameEventManager.instance.DetachListener(this, GameEventType.ChatTextSizeSettingChanged);
    }

    private void AddEventListeners()
    {
		GameEventManager.instance.AddListener(this, GameEventType.CharacterCollision);
		GameEventManager.instance.AddListener(this, GameEventType.ZoneMessageLoadingCheck);
		GameEventManager.instance.AddListener(this, GameEventType.ChatChannelSettingChanged);
    }

    private void RemoveEventListeners()
    {
    	GameEventManager.instance.DetachListener(this, GameEventType.CharacterCollision); 
    	GameEventManager.instance.DetachListener(this, GameEventType.ZoneMessageLoadingCheck);
		GameEventManager.instance.DetachListener(this, GameEventType.ChatChannelSettingChanged); 
    }
    #endregion
}
