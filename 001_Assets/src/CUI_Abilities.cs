/*
 * Builds a scrolling character stats screen with four sections: abilities with level bars,
 * positive resistances, nonzero avoidances, and a PVP rank and rating. Awake links the screen to
 * the game controller and finds its scene objects. It then loads the two row prefabs, scales the
 * clip panel and scroll bar to the screen, and builds the rows. updateStats lays rows top-down
 * under the drag-scroll object with a running y that only decreases, then sizes that object's
 * collider to the total extent. Every object it creates is recorded in m_gameObjects, so Refresh
 * can destroy and rebuild them all. On its first frame, Update enables the camera and reports the
 * screen as loaded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

class CUI_Abilities : MonoBehaviour
{
    /// <summary>
    /// Game controller component found in Awake; it also supplies the player, the description
    /// managers and the screen navigation.
    /// </summary>
    private CGame                m_game;

    /// <summary>
    /// Scene objects below are found by name under this object in Awake; the two templates are
    /// prefabs loaded from Resources.
    /// </summary>
    Camera m_abilityCamera;
    GameObject m_btnBack;
    GameObject m_pnlScrolling;
    GameObject m_dragScrollObj;
    GameObject m_resistanceTemplate;
    GameObject m_abilityTemplate;
    /// <summary>
    /// Font and atlas for the headings and separators that are created in code rather than from
    /// prefabs.
    /// </summary>
    public UIFont m_labelFont;
    public UIAtlas m_atlas;
    GameObject m_scrollBar;
    UISprite m_scrollBarBackground;
    GameObject m_scrollBarObj;

    /// <summary>
    /// Base row height, 40 times the UI scaling. A heading advances y by 1.5 times this and a
    /// separator by 0.75 times.
    /// </summary>
    float objHeight;

    /// <summary>
    /// Reference resolution of the clip range as authored; resize divides by these to turn the clip
    /// range into screen ratios.
    /// </summary>
    float originalScreenHeight = 480.0f;
    float originalScreenWidth = 800.0f;

    /// <summary>
    /// Map from bonus type ID to display name, read in Awake. A bonus type with no entry gets no
    /// resistance row.
    /// </summary>
    private IDictionary<int,string> m_abilityBonusTypes;
    /// <summary>
    /// Lets Update run its one-time work only on the first frame.
    /// </summary>
    bool m_bFirstUpdate = true;

    /// <summary>
    /// Every row, label and separator this screen creates, so Refresh can destroy them before
    /// rebuilding.
    /// </summary>
    List<GameObject> m_gameObjects = new List<GameObject> ();

    void Awake ()
    {
        try {
        // These lookups sit inside try; on failure the message and stack trace are logged and
        // Awake carries on.
        m_game = GameObject.Find ("GameController").GetComponent<CGame> ();

        // Registers this instance on the game object so the game can reach this screen.
        m_game.m_UI_Abilities = this;
        stringManager = m_game.m_controller.StringManager;
        } catch(Exception e) {
        CUtilities.logDebug (e.Message + e.StackTrace);
        }

        m_abilityCamera = CUtilities.RecursiveFind (gameObject, "AbilityPageCamera").GetComponent<Camera> ();
        m_btnBack = CUtilities.RecursiveFind (gameObject, "btnBack");
        m_dragScrollObj = CUtilities.RecursiveFind (gameObject, "DragScrollObj");
        m_resistanceTemplate = (GameObject)Resources.Load ("Prefabs/tmpResistance");
        m_abilityTemplate = (GameObject)Resources.Load ("Prefabs/progAbility");
        m_pnlScrolling = CUtilities.RecursiveFind (gameObject, "pnlScrolling");
        m_scrollBar = CUtilities.RecursiveFind (gameObject, "Scroll Bar");
        m_scrollBarBackground = CUtilities.RecursiveFind (gameObject, "imgScrollBar").GetComponent<UISprite>();
        m_scrollBarObj = CUtilities.RecursiveFind (gameObject, "scrollbarAnchor");
        objHeight = 40 * CController.m_uiScaling;

            // Needs stringManager, which is assigned inside the try block above.
            m_abilityBonusTypes = stringManager.ReadStringIDsIntoVector("abilities_bonus_types");
        // resize must run before updateStats, because updateStats reads the panel's clip region
        // width to size the drag collider.
        resize (); 

        updateStats ();
        //kind of a hack but it get the scrollbar height right on first show.
        m_scrollBar.GetComponent<UIScrollBar>().ForceUpdate();
        // Setting the value to 0 puts the list at its top.
        m_scrollBar.GetComponent<UIScrollBar>().value = 0;
    }

    void EnableCameras ()
    {
        m_abilityCamera.enabled = true;
    }

    void Update ()
    {
        // Runs after Awake has built the rows, so the loaded notification reaches the game only
        // once the content exists.
        if (m_bFirstUpdate) {
            EnableCameras ();
            m_game.screenFinishedLoading (CGame.GameScreen.Abilities);
            m_bFirstUpdate = false;
        }
    }
    
    public void Refresh ()
    {
        // Destroys everything from the previous build. Without this, a rebuild would stack new
        // rows over the old ones.
        for (int i = 0; i < m_gameObjects.Count; i++) {
            Destroy (m_gameObjects [i]);
        }
        
        // Clearing the list leaves no destroyed objects in it before updateStats adds the new
        // ones.
        m_gameObjects.Clear ();
        updateStats ();
    }

    void resize ()
    {
        CController.resizeObject (m_btnBack);
        CController.resizeObject (m_scrollBarObj);

        // The clip range holds centre x, centre y, width and height. Each part is rescaled by its
        // ratio to the 800x480 reference. For example, a width of 760 on a 1600-wide screen gives
        // 760/800 = 0.95, so the new width is 1520.
        Vector4 temp = m_pnlScrolling.GetComponent <UIPanel> ().clipRange;

        float widthRatio = temp.z / originalScreenWidth;
        float heightRatio = temp.w / originalScreenHeight;

        float xPosRatio = temp.x / originalScreenWidth;
        float yPosRatio = temp.y / originalScreenHeight;

        float newWidth = widthRatio * Screen.width;
        float newHeight = heightRatio * Screen.height;

        float newX = xPosRatio * Screen.width;
        float newY = yPosRatio * Screen.height;

        
        m_pnlScrolling.GetComponent <UIPanel> ().clipRange = new Vector4 (newX, newY, newWidth, newHeight);

        // The scroll bar gets 75% of the screen height in UI units. A 960-pixel-tall screen at
        // scaling 2 gives 960*0.75/2 = 360.
        float scrollHeight = (Screen.height * 0.75f) / CController.m_uiScaling;
        SetHeightOfScrollBar (scrollHeight);
    }

    void SetHeightOfScrollBar (float height)
    {

        // Margin by which the background sprite is taller than the bar's own background; it is
        // kept when resizing.
        float original = 0;

        UIScrollBar bar = m_scrollBar.GetComponent<UIScrollBar> ();

        if (m_scrollBarBackground != null) {
            int h = m_scrollBarBackground.height;
                        h = (int)height;
            // Measured before the sprite is resized. A sprite of 400 over a bar background of 380
            // gives 20, so a height of 360 yields a sprite of 360 and a bar of 340.
            original = m_scrollBarBackground.height - bar.backgroundWidget.height;
            m_scrollBarBackground.height = h;
        }

        // With no background sprite, original stays 0 and the bar takes the full height.
        int backgroundHeight = bar.backgroundWidget.height;
        backgroundHeight = (int)(height - original);
        bar.backgroundWidget.height = backgroundHeight;
        // The foreground is given the same height as the background so the thumb track covers the
        // whole bar.
        bar.foregroundWidget.height = backgroundHeight;

        BoxCollider col = bar.GetComponentInChildren<BoxCollider> ();
        // Only the collider's height changes, so drags register along the full resized bar.
        col.size = new Vector3(col.size.x, backgroundHeight, col.size.z);

    }

    void updateStats ()
    {
            
        CCharacterData l_CharData = m_game.GetPlayer ().CharacterData;
        
        // The level cap, shown as the denominator: level 5 gives 50.
        int pointsPerLevel = (int)l_CharData.m_level * 10;
        int y = 0;

        // These flags decide whether each section's heading and trailing separator appear.
        bool youHaveAbilitiesOk = false;
        if (l_CharData != null) {
            if (l_CharData.m_abilityList.Count > 0) {
                createLabel ("Abilities", new Vector3 (0, y, 0), m_dragScrollObj);
                youHaveAbilitiesOk = true;
            }

            // y is lowered by a heading's height here even when no Abilities heading was made.
            y -= (int)(objHeight * 1.5);

            
            for (int i = 0; i < l_CharData.m_abilityList.Count; i++) {
                
                int id = l_CharData.m_abilityList [i].m_ability_id;

                int baseLevel = l_CharData.m_abilityList [i].m_level;
                int combinedLevel = l_CharData.m_abilityList [i].m_combinedLevel;
                // diff is how far the combined level differs from the base level; the cap shifts
                // by the same amount.
                int diff = combinedLevel - baseLevel;
                string value = null;
                // With no difference the text is plain "base/cap". Otherwise NGUI colour tags wrap
                // it: green when higher, red when lower, and [-] ends the colour. Base 12,
                // combined 15 at level 5 gives diff 3 and a green "15/53".
                if (diff == 0) {
                    value = baseLevel + "/" + pointsPerLevel;
                } else {
                    string s;
                    if (diff > 0) {
                        s = "[00FF00]";
                    } else {
                        s = "[FF0000]";
                    }
                    
                    value = s + combinedLevel + "/" + (pointsPerLevel + diff) + "[-]";
                }
                
                
                if (value != null) {
                    
                    string ability = m_game.m_AbilityDescManager.getDescription (id);
                    GameObject ability_object = (GameObject)Instantiate (m_abilityTemplate);
                    m_gameObjects.Add (ability_object);

                    ability_object.transform.parent = m_dragScrollObj.transform;
                    // Rows sit 1% of screen width left of centre at z -2; y is the running layout
                    // position.
                    ability_object.transform.localPosition = new Vector3 (-0.01f * Screen.width, y, -2);
                    
                    ability_object.transform.localScale = new Vector3 (CController.m_uiScaling, CController.m_uiScaling, CController.m_uiScaling);
                    // Object names carry the description text, which is how rows are told apart in
                    // the hierarchy.
                    ability_object.name = "ability " + ability;

                    UILabel lblLeft = ability_object.transform.FindChild ("lblLeft").GetComponent<UILabel> ();
                    UILabel lblRight = ability_object.transform.FindChild ("lblRight").GetComponent<UILabel> ();
                    
                    lblLeft.text = ability;
                    lblRight.text = value;

                    UISlider slider = ability_object.GetComponentInChildren<UISlider> ();
                    // Bar fill is the shown fraction; 15 over 53 gives about 0.28.
                    float sliderVal = combinedLevel / (float)(pointsPerLevel + diff);
                    slider.value = sliderVal;

                    //align these items better
                    UISprite sprite = ability_object.GetComponentInChildren<UISprite> ();
                    // The next row starts 1.5 sprite heights lower, scaled by the UI scaling.
                    y -= (int)(sprite.height * 1.5 * CController.m_uiScaling);

                    BoxCollider abilityCol = ability_object.GetComponent<BoxCollider> ();
                    // Collider matches the sprite so the row can be hit for dragging.
                    abilityCol.size = new Vector3 (sprite.width, sprite.height, 0.0f);
                }
                
            }
                
        }

        if (youHaveAbilitiesOk) {
            // Separators sit at x -15 and take up 0.75 of a row height.
            createSeparator (new Vector3 (-15f, y, 0), m_dragScrollObj);
            y -= (int)(objHeight * 0.75);
        }

        
        
        bool youHaveResistancesOk = false;
        if (l_CharData != null) {
            // This first pass only decides whether the heading appears, using each entry's
            // m_amount. The rows below instead use the value from GetBonusType.
            for (int i = 0; i < l_CharData.CharacterDetails.BonusTypes.Count; i++) {
                CBonusType type = l_CharData.CharacterDetails.BonusTypes [i];
                if (type.m_amount > 0) {
                    youHaveResistancesOk = true;  
                }
            }

            if (youHaveResistancesOk) {
                createLabel ("Resistances", new Vector3 (0, y, -2), m_dragScrollObj);
                y -= (int)(objHeight * 1.5);
            }

            
            string resistance = string.Empty;

            for (int i = 0; i < l_CharData.CharacterDetails.BonusTypes.Count; i++) {
                
                CBonusType character_bonus_type = l_CharData.CharacterDetails.BonusTypes [i];
                
                BONUS_TYPE bonus_type = character_bonus_type.m_bonusType;

                // Bonus types with no name in the map are skipped entirely and take no space.
                if (stringManager.GetStringForID(m_abilityBonusTypes,(int)bonus_type) == null) {
                    continue; 
                }

                int value = l_CharData.CharacterDetails.GetBonusType ((int)character_bonus_type.m_bonusType);
                // Only positive totals get a row.
                if(value > 0)
                {
                    GameObject resistanceObject = (GameObject)Instantiate (m_resistanceTemplate);
                    
                    m_gameObjects.Add (resistanceObject);
                    
                    resistanceObject.transform.parent = m_dragScrollObj.transform;
                    // The row and its labels and sprite get the scroll object's layer, so cameras
                    // that cull by layer treat them like the rest of the list.
                    resistanceObject.layer = m_dragScrollObj.layer;
                    
                    Vector3 size = resistanceObject.GetComponent<BoxCollider> ().size;
                    
                    resistanceObject.transform.localPosition = new Vector3 (-0.01f * Screen.width, y, -2);
                    resistanceObject.transform.localScale = new Vector3 (CController.m_uiScaling, CController.m_uiScaling, CController.m_uiScaling);
                    
                    resistance = stringManager.GetStringForID(m_abilityBonusTypes,(int)bonus_type);
                    resistanceObject.name = "resistance " + resistance;
                    
                    UILabel lblLeft = resistanceObject.transform.FindChild ("lblLeft").GetComponent<UILabel> ();
                    UILabel lblRight = resistanceObject.transform.FindChild ("lblRight").GetComponent<UILabel> ();
                    
                    lblLeft.text = resistance;
                    lblLeft.gameObject.layer = m_dragScrollObj.layer;
                    
                    lblRight.text = value.ToString ();
                    lblRight.gameObject.layer = m_dragScrollObj.layer;
                    
                    UISprite sprite = resistanceObject.GetComponentInChildren<UISprite> ();
                    sprite.gameObject.layer = m_dragScrollObj.layer;
                    y -= (int)(sprite.height * 1.5 * CController.m_uiScaling);
                }
            }
        }

        if (youHaveResistancesOk) {
            createSeparator (new Vector3 (-15f, y, -2), m_dragScrollObj);
            y -= (int)(objHeight * 0.75);
        }


        bool youHaveAvoidancesOk = false;
        if (l_CharData != null) {

            // The heading depends only on the list being non-empty. If every value is 0, the
            // heading and separator still show with no rows under them.
            if (l_CharData.m_avoidanceList.Count > 0) {
                youHaveAvoidancesOk = true;
            }
            
            if (youHaveAvoidancesOk) {
                
                // If the heading text is null, no heading is drawn and y does not move.
                string avoidances = m_game.GetSkillTemplateManager().GetStringForID(2);
                if(avoidances != null) {
                    createLabel (avoidances, new Vector3 (0, y, -2), m_dragScrollObj);
                    y -= (int)(objHeight * 1.5);
                }
            }
            
            
            // The flag in the condition is true exactly when the list is non-empty, so the loop
            // runs over every entry.
            for (int i = 0; i < l_CharData.m_avoidanceList.Count && youHaveAvoidancesOk; i++) {
                
                CAvoidanceType avoidanceType = l_CharData.m_avoidanceList [i];
                
                // Any nonzero value, negative included, gets a row.
                if(avoidanceType.GetValue() != 0) {
                    GameObject resistanceObject = (GameObject)Instantiate (m_resistanceTemplate);
                    
                    m_gameObjects.Add (resistanceObject);
                    
                    resistanceObject.transform.parent = m_dragScrollObj.transform;

                    resistanceObject.transform.localScale = new Vector3 (CController.m_uiScaling, CController.m_uiScaling, CController.m_uiScaling);
                    
                    resistanceObject.transform.localPosition = new Vector3 (-0.01f * Screen.width, y, -2);
                    
                    string avoidance = m_game.GetSkillTemplateManager().GetAvoidanceTypeText(avoidanceType.GetAvoidanceType());
                    resistanceObject.name = "avoidance " + avoidance;
                    
                    UILabel lblLeft = resistanceObject.transform.FindChild ("lblLeft").GetComponent<UILabel> ();
                    UILabel lblRight = resistanceObject.transform.FindChild ("lblRight").GetComponent<UILabel> ();
                    
                    lblLeft.text = avoidance;
                    
                    lblRight.text = avoidanceType.GetValue ().ToString ();
                    
                    UISprite sprite = resistanceObject.GetComponentInChildren<UISprite> ();
                    y -= (int)(sprite.height * 1.5f * CController.m_uiScaling);          
                }

            }
            
        }

        if (youHaveAvoidancesOk) {
            createSeparator (new Vector3 (-15f, y, -2), m_dragScrollObj);
            y -= (int)(objHeight * 0.75);
        }

        // The PVP section is built every time, whatever the other sections contained.
        createLabel ("PVP", new Vector3 (0, y, -2), m_dragScrollObj);
        y -= (int)(objHeight * 1.5);

        GameObject PVPRankingObject = (GameObject)Instantiate (m_abilityTemplate);
                    
        m_gameObjects.Add (PVPRankingObject);
                    
        PVPRankingObject.transform.parent = m_dragScrollObj.transform;
        PVPRankingObject.transform.localPosition = new Vector3 (-0.01f * Screen.width, y, -2);
                    
        PVPRankingObject.transform.localScale = new Vector3 (CController.m_uiScaling, CController.m_uiScaling, CController.m_uiScaling);
        PVPRankingObject.name = "PVP Rank ";
        
        UILabel lblLeft1 = PVPRankingObject.transform.FindChild ("lblLeft").GetComponent<UILabel> ();
        UILabel lblRight1 = PVPRankingObject.transform.FindChild ("lblRight").GetComponent<UILabel> ();

        lblLeft1.text = "Rank";
        // The rank title depends on PVP level, class and gender.
        lblRight1.text = m_game.m_controller.m_PVPTitlesManager.getRankingTitle(l_CharData.m_pvpLevel, 
                                                                                l_CharData.GetClassType(), 
                                                                                m_game.GetPlayer().GetGender());

        UISlider slider1 = PVPRankingObject.GetComponentInChildren<UISlider> ();
        // Bar fill is PVP experience divided by 100.
        float sliderVal1 =  l_CharData.CharacterDetails.m_pvpExperience / 100;
        slider1.value = sliderVal1;

        //align these items better
        UISprite sprite1 = PVPRankingObject.GetComponentInChildren<UISprite> ();
        sprite1.gameObject.layer = m_dragScrollObj.layer;
        // y moves past the rank row only; the rating row below does not advance it, so the final y
        // is the rating row's position.
        y -= (int)(sprite1.height * 1.5 * CController.m_uiScaling);

        BoxCollider col1 = PVPRankingObject.GetComponent<BoxCollider> ();
        col1.size = new Vector3 (sprite1.width, sprite1.height, 0.0f);

        GameObject PVPObject = (GameObject)Instantiate (m_resistanceTemplate);

        m_gameObjects.Add (PVPObject);

        PVPObject.transform.parent = m_dragScrollObj.transform;
        PVPObject.layer = m_dragScrollObj.layer;

        PVPObject.transform.localPosition = new Vector3 (-0.01f * Screen.width, y, -2);
        PVPObject.transform.localScale = new Vector3 (CController.m_uiScaling, CController.m_uiScaling, CController.m_uiScaling);
        
        PVPObject.name = "Rating ";

        lblLeft1 = PVPObject.transform.FindChild ("lblLeft").GetComponent<UILabel> ();
        lblLeft1.gameObject.layer = m_dragScrollObj.layer;

        lblRight1 = PVPObject.transform.FindChild ("lblRight").GetComponent<UILabel> ();
        lblRight1.gameObject.layer = m_dragScrollObj.layer;

        lblLeft1.text = "Rating";
        lblRight1.text = m_game.m_controller.m_PVPTitlesManager.getRatingTitle(l_CharData.m_pvpRating);

        sprite1 = PVPObject.GetComponentInChildren<UISprite> ();
        sprite1.gameObject.layer = m_dragScrollObj.layer;

        // y now holds the negative extent of the whole list. Centring the collider at y/2 spans it
        // from the top, 0, down to the last row: y = -600 gives a centre of -300. Its width
        // follows the panel's clip region after resize.
        BoxCollider col = m_dragScrollObj.GetComponent<BoxCollider> ();            
        float width = m_pnlScrolling.GetComponent<UIPanel> ().finalClipRegion.z;
        col.size = new Vector3 (width, y, 0.0f);
        col.center = new Vector3 (0, y / 2, 0);
    }
    
    internal void buttonPressed (GameObject gameObject)
    {
        // Only the back button is handled; it switches to the game screen, and presses on anything
        // else are ignored.
        if (gameObject == m_btnBack) {
            m_game.setNextScreen (CGame.GameScreen.Game);
        }
    }

    /// <summary>
    /// Creates a centred heading label named after its text and records it for cleanup. Its z is
    /// fixed at -3, whatever position.z is.
    /// </summary>
    internal GameObject createLabel (string text, Vector3 position, GameObject parent)
    {
        GameObject gameObject = new GameObject (text, typeof(UILabel));
        m_gameObjects.Add (gameObject);
        UILabel label = gameObject.GetComponent<UILabel> ();
        label.font = m_labelFont;
        label.text = text;
        label.pivot = UIWidget.Pivot.Center;
        label.height = 28;
        label.depth = 4;
        // Half the screen width, with a fixed height of 28 and depth 4.
        label.width = Screen.width / 2;
        gameObject.name = "lbl_" + text;
        gameObject.transform.parent = parent.transform;
        gameObject.layer = parent.layer;
        // Headings are drawn at 0.666 of the UI scaling on x and y.
        gameObject.transform.localScale = new Vector3 (0.666f * CController.m_uiScaling, 0.666f * CController.m_uiScaling, 1);
        gameObject.transform.localPosition = new Vector3 (position.x, position.y, -3f);
        return gameObject;
    }

    internal GameObject createSeparator (Vector3 position, GameObject parent)
    {
        GameObject gameObject = new GameObject ();
        
        m_gameObjects.Add (gameObject);
        // Adds the component by type name; the 4x4 line-break sprite is then stretched by the
        // transform scale.
        UISprite sprite = (UISprite)gameObject.AddComponent ("UISprite");
        sprite.atlas = m_atlas;
        sprite.spriteName = "options_linebreak";
        sprite.width = 4;
        sprite.height = 4;
        
        gameObject.name = "separator " + position.y;
        gameObject.transform.parent = parent.transform;
        gameObject.layer = parent.layer;

        gameObject.transform.localScale = new Vector3 (360 * CController.m_uiScaling/4, 1, 1);
        // position.x is ignored; separators line up with the rows at 1% of screen width left of
        // centre.
        gameObject.transform.localPosition = new Vector3 (-0.01f * Screen.width, position.y, position.z);
        
        return gameObject;
    }

    /// <summary>
    /// Taken from the controller in Awake; used to read the bonus type names and look them up by
    /// ID.
    /// </summary>
    private IStringManager stringManager;
}
