/*
 * Shows one player skill in a draggable popup panel built from a prefab. The panel has the skill's
 * name, icon, level labels and description, ready/unready buttons, and an upgrade mode where the
 * player picks a target level with plus/minus buttons (holding them speeds up) or by typing a
 * number, then confirms to send a buy message. The constructor finds the child objects, wires the
 * press listeners, runs SetUp to cache the skill points and upgrade limit, then calls
 * SetLevelToUpgradeTo so the target starts at the current level. Each call to Update applies a
 * held plus/minus step and redraws the labels. Every change to the target level goes through
 * SetLevelToUpgradeTo, which clamps it and recomputes the remaining points before redrawing.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;

internal class CSkillPopup : IPopupHandler, IButtonHandler
{
    /// <summary>
    /// Vertical local offset of the panel, multiplied by CController.m_uiScaling when the panel is
    /// placed.
    /// </summary>
    private const int m_originalOffset = -15;
    /// <summary>
    /// Length in seconds of one fade cycle in FadeInputLabel.
    /// </summary>
    private const float m_animationTotalTime = 1.8f;
    /// <summary>
    /// Colour tags in the label markup; text after the tag takes the colour until "[-]". Upgrade
    /// previews use green and the current level uses white.
    /// </summary>
    private const string m_greenColor = "[00FF00]";
    private const string m_whiteColor = "[FFFFFF]";

    protected int m_serverID;
    protected CSkill m_skill;
    protected CGame m_game;

    protected UILabel m_title;
    protected UILabel m_lblCurrentSkillLevel;
    protected UILabel m_lblMaxSkillLevel;
    protected UILabel m_lblRemainingSkillPoints;
    protected UILabel m_text;

    protected GameObject m_popupScroller;
    protected GameObject m_pnlPopup;

    protected GameObject m_objOptions;
    protected GameObject m_btnReady;
    protected GameObject m_btnUnready;
    protected GameObject m_btnUpgrade;

    protected GameObject m_objUpgrade;
    protected GameObject m_btnUpgradeSkill;
    protected GameObject m_btnMinusSkillLevel;
    protected GameObject m_btnPlusSkillLevel;
    protected GameObject m_btnConfirm;
    protected GameObject m_btnBack;

    protected UILabel m_lblNumberOfLevelsToUpgradeBy;

    protected Vector3 m_cursorDown;
    protected CIcon m_skillIcon;
    bool m_equipable;
    float m_iconSize;

    /// <summary>
    /// Target level, zero-based like m_skill.m_Level; labels show it plus one.
    /// </summary>
    int m_LevelToUpgradeTo;
    /// <summary>
    /// Skill points the player had when SetUp last ran; remaining points are always derived from
    /// this, not counted down.
    /// </summary>
    int m_OriginalSkillPoints;
    int m_numSkillPointsRemaining;
    /// <summary>
    /// Most levels that can be added now: the smaller of the player's points and the levels left
    /// below the maximum.
    /// </summary>
    int m_maxNumToUpgradeBy;
    /// <summary>
    /// Levels the compiled level holds above the base level, used to keep the target under the hard
    /// cap.
    /// </summary>
    int m_EquipmentPoints;
    double m_FadeAnimDuration;

    /// <summary>
    /// Controller clock time when plus or minus went down; set to -1 on release.
    /// </summary>
    double m_TimeAtFirstPress;
    /// <summary>
    /// Controller clock time of the last applied plus/minus step, so held buttons step at most
    /// twice a second.
    /// </summary>
    double m_TimeAtLastSkillUpdate;
    
    bool m_btnPlusSkillLevelPressed;
    bool m_btnMinusSkillLevelPressed;

    // Original Screen values when these were first created.
	const int originalScreenWidth = 480;
	const int originalScreenHeight = 320;

    public CSkillPopup(CGame game, GameObject parent, CSkill skill, int serverID, float iconsize)
    {
        m_game = game;

        GameObject template = (GameObject)Resources.Load("Prefabs/pnlSkillPopup");
        m_pnlPopup = (GameObject)UnityEngine.Object.Instantiate(template);
        m_pnlPopup.transform.parent = parent.transform;
        m_pnlPopup.transform.localPosition = new Vector3(0, m_originalOffset * CController.m_uiScaling, -50);
        m_pnlPopup.transform.localScale = new Vector3(1, 1, 1);
        m_pnlPopup.name = "pnlSkillPopup";
        m_serverID = serverID;
        m_skill = skill;

        m_iconSize = iconsize;

        CSkillTemplate template2 = skill.GetTemplate();

        m_title = m_pnlPopup.transform.Find("lblTitle").gameObject.GetComponent<UILabel>();
        m_title.text = template2.m_name;

        m_lblCurrentSkillLevel = m_pnlPopup.transform.Find("lblCurrentSkillLevel").gameObject.GetComponent<UILabel>();
        m_lblMaxSkillLevel = m_pnlPopup.transform.Find("lblMaxSkillLevel").gameObject.GetComponent<UILabel>();

        string skillicon = m_game.GetSkillTemplateManager().getSkillIconFilenameForSkillID(template2.GetSkillID());
        // Drops the last four characters of the icon filename (for example a three-letter
        // extension and its dot), so the name must be at least four characters long.
        skillicon = skillicon.Substring(0, skillicon.Length - 4);
        m_text = m_pnlPopup.transform.Find("pnlPopupScroller/lblDetails").gameObject.GetComponent<UILabel>();
        m_skillIcon = new CIcon(null, skillicon, m_pnlPopup, "inv_rightboxiconbg", -1, -1, serverID, ICON_TYPE.NONE, m_iconSize, m_text.font, false, false, null, 0.75f);
        UISprite background = m_pnlPopup.transform.Find("imgBackground").gameObject.GetComponent<UISprite>();
        // Puts the icon near the background's top-left corner, inset by the icon size; with a
        // 200x100 background and size 20 the offset is (-80, 30).
        Vector2 offset = new Vector2(-(background.width / 2f) + iconsize, (background.height / 2f) - iconsize);
        m_skillIcon.setPosition(offset);

        #region //Options

        m_objOptions = m_pnlPopup.transform.Find("objOptions").gameObject;
        m_btnReady = m_objOptions.transform.Find("btnReady").gameObject;
        m_btnUnready = m_objOptions.transform.Find("btnUnready").gameObject;
        m_btnUpgrade = m_objOptions.transform.Find("btnUpgrade").gameObject;

        #endregion

        #region //Upgrade

        m_objUpgrade = m_pnlPopup.transform.Find("objUpgrade").gameObject;
        m_btnConfirm = m_objUpgrade.transform.Find("btnConfirm").gameObject;
        m_btnBack = m_objUpgrade.transform.Find("btnBack").gameObject;
        m_btnUpgradeSkill = m_objUpgrade.transform.Find("btnUpgradeSkill").gameObject;
        m_btnPlusSkillLevel = m_objUpgrade.transform.Find("btnPlusSkill").gameObject;
        m_btnMinusSkillLevel = m_objUpgrade.transform.Find("btnMinusSkill").gameObject;
        m_lblNumberOfLevelsToUpgradeBy = m_btnUpgradeSkill.transform.Find("lblNumberOfLevelsToUpgradeBy").gameObject.GetComponent<UILabel>();
        m_lblRemainingSkillPoints = m_objUpgrade.transform.Find("lblRemainingSkillPoints").gameObject.GetComponent<UILabel>();


        // Both plus/minus and the input field report press and release to OnPress. A release on
        // any of them clears the held state.
        UIEventListener.Get(m_btnPlusSkillLevel).onPress += new UIEventListener.BoolDelegate(OnPress);
        UIEventListener.Get(m_btnMinusSkillLevel).onPress += new UIEventListener.BoolDelegate(OnPress);
        UIEventListener.Get(m_btnUpgradeSkill).onPress += new UIEventListener.BoolDelegate(OnPress);
        m_btnUpgradeSkill.GetComponent<UIInput>().onSubmit.Add(new EventDelegate(UpgradeSkillInputSubmitted));
        #endregion

        // Opens in the options view with the upgrade controls hidden.
        ShowUpgradeOptions(false);
        // SetUp must run before SetLevelToUpgradeTo, because the clamp reads m_maxNumToUpgradeBy,
        // m_OriginalSkillPoints and m_EquipmentPoints.
        SetUp();
        
        SetLevelToUpgradeTo(m_skill.m_Level);

        m_pnlPopup.GetComponentInChildren<PopupHandler>().setPopup(this);
        resize();
        CUtilities.SetUpButtonManager(this);
    }

    void SetUp()
    {
        // Fetches the skill from the player again by server ID, replacing the instance passed in,
        // so a refresh picks up new levels.
        m_skill = m_game.GetPlayer().getSkillForID(m_serverID);

        m_OriginalSkillPoints = m_numSkillPointsRemaining = m_game.GetPlayer().CharacterData.CharacterDetails.GetSkillPoints();
        m_EquipmentPoints = m_skill.GetCompiledLevel() - m_skill.m_Level;
        // With 10 points, max 9 and level 4, the limit is 9-4=5. With 3 points it stays at 3. When
        // the two are equal, both branches give the same value.
        if (m_numSkillPointsRemaining > m_skill.GetMaxLevel() - m_skill.m_Level)
        {
            m_maxNumToUpgradeBy = m_skill.GetMaxLevel() - m_skill.m_Level; 
        }
        else
        {
            m_maxNumToUpgradeBy = m_OriginalSkillPoints;
        }

        // A maximum of -1 marks a skill without levels; it gets fixed labels instead of the
        // upgrade preview.
        if (m_skill.GetMaxLevel() == -1)
        {
            SetLabelsForSkillWithNolevels();
        }
    }

    void OnPress(GameObject go, bool down)
    {
        if (go == m_btnPlusSkillLevel && down) //if pressed do
        {
            // Starts the hold timer that AddLevelToSkill uses to speed up the step size.
            m_TimeAtFirstPress = m_game.m_controller.SystemcurrentTimeSeconds();
            m_btnPlusSkillLevelPressed = true;            
        }
        else if (go == m_btnMinusSkillLevel && down)
        {
            m_TimeAtFirstPress = m_game.m_controller.SystemcurrentTimeSeconds();
            m_btnMinusSkillLevelPressed = true;
        }
        else if (go == m_btnUpgradeSkill && down)
        {
            // Clears the field on press so the player types a fresh level number.
            m_btnUpgradeSkill.GetComponent<UIInput>().value = string.Empty;
        }
        else if (down == false)
        {
            m_TimeAtFirstPress = -1;
            m_btnPlusSkillLevelPressed = false;
            m_btnMinusSkillLevelPressed = false;
        }
    }

    /// <summary>
    /// Called from Update while plus is held. The step is 1 for the first two seconds. After that
    /// it is the held time rounded up, capped at 5: held 2.3s gives 3, 4.1s gives 5, and 7s stays
    /// at 5.
    /// </summary>
    void AddLevelToSkill()
    {
        const double CONSECUTIVE_PRESS_THRESHOLD_IN_SECONDS = 0.5;
        const double SPEED_UP_AFTER_THRESHOLD_IN_SECONDS = 2;
        const double MAX_SPEED_IN_SECONDS = 5;

        double timePressedToSkillUpdate = (m_game.m_controller.SystemcurrentTimeSeconds() - m_TimeAtFirstPress);
        int pointsToAdd = 1;

        if (timePressedToSkillUpdate > SPEED_UP_AFTER_THRESHOLD_IN_SECONDS)
        {
            pointsToAdd = (int)Math.Ceiling(timePressedToSkillUpdate);
        }

        if (pointsToAdd > MAX_SPEED_IN_SECONDS)
        {
            pointsToAdd = (int)MAX_SPEED_IN_SECONDS;
        }


        // m_TimeAtLastSkillUpdate is not reset on a new press, so a new press within half a second
        // of the last step does nothing until the interval passes.
        if ((m_game.m_controller.SystemcurrentTimeSeconds() - m_TimeAtLastSkillUpdate) > CONSECUTIVE_PRESS_THRESHOLD_IN_SECONDS) // have to press at half second intervals to avoid human error
        {            
            SetLevelToUpgradeTo(m_LevelToUpgradeTo + pointsToAdd);
            m_TimeAtLastSkillUpdate = m_game.m_controller.SystemcurrentTimeSeconds();
        }
    }

    /// <summary>
    /// Mirrors AddLevelToSkill but lowers the target; SetLevelToUpgradeTo stops it at the current
    /// base level.
    /// </summary>
    void MinusLevelFromSkill()
    {
        const double CONSECUTIVE_PRESS_THRESHOLD_IN_SECONDS = 0.5;
        const double SPEED_UP_AFTER_THRESHOLD_IN_SECONDS = 2;
        const double MAX_SPEED_IN_SECONDS = 5;

        double timePressedToSkillUpdate = (m_game.m_controller.SystemcurrentTimeSeconds() - m_TimeAtFirstPress);
        int pointsToMinus = 1;

        if (timePressedToSkillUpdate > SPEED_UP_AFTER_THRESHOLD_IN_SECONDS)
        {
            pointsToMinus = (int)Math.Ceiling(timePressedToSkillUpdate);
        }

        if (pointsToMinus > MAX_SPEED_IN_SECONDS)
        {
            pointsToMinus = (int)MAX_SPEED_IN_SECONDS;
        }


        if ((m_game.m_controller.SystemcurrentTimeSeconds() - m_TimeAtLastSkillUpdate) > CONSECUTIVE_PRESS_THRESHOLD_IN_SECONDS) // have to press at half second intervals to avoid human error
        {
            SetLevelToUpgradeTo(m_LevelToUpgradeTo - pointsToMinus);
            m_TimeAtLastSkillUpdate = m_game.m_controller.SystemcurrentTimeSeconds();
        }
    }

    void resize()
    {
        CController.resizeObject(m_pnlPopup);
    }

    /// <summary>
    /// The held plus/minus steps only apply when this runs, and the labels are redrawn on every
    /// call.
    /// </summary>
    internal void Update()
    {
        if (m_btnPlusSkillLevelPressed)
        {
            AddLevelToSkill();
        }
        else if (m_btnMinusSkillLevelPressed)
        {
            MinusLevelFromSkill();
        }

        if (m_skill.GetMaxLevel() != -1)
        {
            UpdateToNewUpgradeLevel();
        }
        else
        {
            SetLabelsForSkillWithNolevels();
        }
    }

    /// <summary>
    /// The alpha follows 0.2 + 0.8*sin(pi*t/1.8): it is 20% at t=0, 100% at t=0.9 and back to 20%
    /// at t=1.8. After that the accumulator resets to start a new cycle.
    /// </summary>
    void FadeInputLabel()
    {
        m_FadeAnimDuration += m_game.m_controller.SystemcurrentTimeSeconds();

        float animationCounter = (float)(m_FadeAnimDuration / (double)m_animationTotalTime);

        float alphaPercentage = Mathf.Sin(Mathf.PI * animationCounter); //Animation goes from 0% - 100% - 0%

        alphaPercentage = 0.2f + (alphaPercentage * 0.8f); // want the alpha to go between 20% and 100%

        if (animationCounter >= 1)
        {
            m_FadeAnimDuration = 0;
        }

        m_lblNumberOfLevelsToUpgradeBy.alpha = alphaPercentage;
    }


    internal bool getEquipable()
    {
        return m_equipable;
    }

    /// <summary>
    /// Builds the description text for a given zero-based level. The template's own text comes
    /// first, then ability, main stat, energy cost and avoidance lines. Level values use green when
    /// previewing an upgrade and white otherwise.
    /// </summary>
    private void setDescription(CSkill skill, int level , bool upgrade)
    {
        StringBuilder m_description = new StringBuilder();

        CSkillTemplate template = skill.GetTemplate();

        string levelColor = m_whiteColor;
        if (upgrade)
        {
            levelColor = m_greenColor;
        }

        if (template != null)
        {
            float baseCastingTime = 0;
            // The casting time stays 0 when the template has no component for this level.
            CSkillTemplateLevelComponent templateLevelComponent = template.getSkillTemplateLevelComponent(level, false);
            if (templateLevelComponent != null)
            {
                baseCastingTime = templateLevelComponent.getBaseCastingTime();
            }
            string description = template.GetDescription(m_game, level, baseCastingTime, levelColor);
            m_description.Append(description).Append("\n").Append("\n");
        }

        
        if (template.m_abilityID != -1)
        {
            string abilityDesc = m_game.m_AbilityDescManager.getDescription(template.m_abilityID);
            m_description.Append("Ability: ").Append(abilityDesc).Append("\n");
        }


        // Values 0 to 3 name a stat. Any other value adds no line.
        if (template.m_primary_stat_modifier != -1)
        {
            switch (template.m_primary_stat_modifier)
            {
                case 0:
                    m_description.Append("Stat: Strength\n");
                    break;
                case 1:
                    m_description.Append("Stat: Dexterity\n");
                    break;
                case 2:
                    m_description.Append("Stat: Focus\n");
                    break;
                case 3:
                    m_description.Append("Stat: Vitality\n");
                    break;
            }
        }

        int skillLevel = level;
        CSkillTemplateLevelComponent templateLevel = null;
        // A level component is only looked up at or below the template's maximum, so a preview
        // past it shows no energy cost.
        if (skillLevel <= template.GetMaxLevel())
        {
            templateLevel = template.getSkillTemplateLevelComponent(skillLevel, false);
        }
        
        if((templateLevel != null) && (templateLevel.m_energyCost > 0))
        {
            // "[-]" ends the colour tag so only the cost number is coloured.
            m_description.Append("Energy Cost: ").Append(levelColor).Append(templateLevel.m_energyCost).Append("[-]").Append(" \n");
        }

        // A format string from the template manager; the avoidance line is only added when it and
        // the avoidance type text both exist.
        string avoidanceText = m_game.GetSkillTemplateManager().GetStringForID(1);
        if (avoidanceText != null && template.m_avoidanceType >= 0)
        {
            string avoidance = m_game.GetSkillTemplateManager().GetAvoidanceTypeText(template.m_avoidanceType);
            if (avoidance != null)
            {
                m_description.Append(CUtilities.CreateFormattedString(avoidanceText, avoidance));
            }
        }
        m_text.text = m_description.ToString();
    }

    /// <summary>
    /// Shows exactly one of ready/unready and records which one, which getEquipable reports.
    /// </summary>
    internal void showReady(bool show)
    {
        CUtilities.SetActiveRecursively(m_btnReady, show);
        CUtilities.SetActiveRecursively(m_btnUnready, !show);
        m_equipable = show;
    }

    internal void showUpgradeAvailable(bool show)
    {
        CUtilities.SetActiveRecursively(m_btnUpgrade, show);
        UpdateToNewUpgradeLevel();
    }

    void ShowUpgradeOptions(bool show)
    {
        m_objUpgrade.SetActive(show);
        m_objOptions.SetActive(!show);
    }

    void showConfirm(bool show)
    {
        CUtilities.SetActiveRecursively(m_btnConfirm, show);
    }

    void showBack(bool show)
    {
        CUtilities.SetActiveRecursively(m_btnBack, show);
    }

    /// <summary>
    /// On press, stores the pointer position. On release, checks a close box of 60 by 60 scaled
    /// units at the background's top-left corner, taking local position plus half the screen size
    /// as screen coordinates. For a 960x640 screen, panel at (0,-15), background 400x300 and scale
    /// 1, the box spans x 280..340 and y 395..455. A release inside it closes the popup, and one
    /// outside it moves the panel.
    /// </summary>
    public void popupPressed(bool down)
    {
        if (!down)
        {
            GameObject background = m_pnlPopup.transform.Find("imgBackground").gameObject;
            Vector2 touchPos = (Vector2)CGame.getPointerPos();
            float halfWidth = (background.GetComponent<UISprite>().width * m_pnlPopup.transform.localScale.x) / 2;
            float rectX1 = m_pnlPopup.transform.localPosition.x - halfWidth;
            float rectX2 = rectX1 + (Screen.width / 2);

            float halfHeight = (background.GetComponent<UISprite>().height * m_pnlPopup.transform.localScale.y) / 2;
            float rectY1 = m_pnlPopup.transform.localPosition.y + halfHeight;
            float rectY2 = rectY1 + (Screen.height / 2);

            bool close = false;

            // The negative height makes yMax lie below yMin, so the y test below checks touch.y
            // between them.
            Rect closeRect = new Rect(rectX2, rectY2, 60 * CController.m_uiScaling, -60 * CController.m_uiScaling);

            if (touchPos.x > closeRect.xMin && touchPos.x < closeRect.xMax && touchPos.y < closeRect.yMin && touchPos.y > closeRect.yMax)
            {
                close = true;
            }

            if (close)
            {
                m_game.m_UI_SkillsPage.closePopup();
            }
            else
            {
                // popupDragged moves m_cursorDown along with each drag, so this applies only the
                // movement since the last drag event.
                Vector3 dif = CGame.getPointerPos() - m_cursorDown;
                m_pnlPopup.transform.localPosition += dif;
            }
        }
        else
        {
            m_cursorDown = CGame.getPointerPos();
        }
    }

    internal void Destroy()
    {
        GameObject.Destroy(m_pnlPopup);
    }

    public void popupDragged()
    {
        Vector3 dif = CGame.getPointerPos() - m_cursorDown;
        m_pnlPopup.transform.localPosition += dif;

        m_cursorDown = CGame.getPointerPos();
    }

    internal void setLayer(int layer)
    {
        SetLayerRecursively(m_pnlPopup, layer);
    }

    /// <summary>
    /// Sets the layer on the object and all its descendants, skipping null children.
    /// </summary>
    private void SetLayerRecursively(GameObject obj, int newLayer)
    {
        if (null == obj)
        {
            return;
        }

        obj.layer = newLayer;

        foreach (Transform child in obj.transform)
        {
            if (null == child)
            {
                continue;
            }
            SetLayerRecursively(child.gameObject, newLayer);
        }
    }

    /// <summary>
    /// Returns the server ID of the skill, not an icon object.
    /// </summary>
    internal int getIcon()
    {
        return m_serverID;
    }

    #region //upgrading skill logic

    /// <summary>
    /// The player types a one-based level, so one is subtracted. Typing "7" targets level 6. Text
    /// that fails to parse falls back to m_Level-1, which the clamp returns to the current level.
    /// </summary>
    void UpgradeSkillInputSubmitted()
    {
        int newValue;

        try
        {
            newValue = int.Parse(m_btnUpgradeSkill.GetComponent<UIInput>().value);
        }
        catch
        {
            newValue = m_skill.m_Level;
        }

        SetLevelToUpgradeTo(newValue - 1);
    }

    /// <summary>
    /// Redraws the level labels, the points label and the description for the current target. If
    /// the target equals the base level, the compiled level is shown in white with confirm hidden.
    /// Otherwise the preview shows in green with confirm shown and back hidden.
    /// </summary>
    void UpdateToNewUpgradeLevel()
    {
        m_lblRemainingSkillPoints.text = "Skill Points: " + m_numSkillPointsRemaining;

        if (m_LevelToUpgradeTo == m_skill.m_Level)
        {
            m_lblCurrentSkillLevel.color = Color.white;
            m_lblCurrentSkillLevel.text = (m_skill.GetCompiledLevel() + 1).ToString();

            if (m_skill.GetCompiledLevel() != m_skill.m_Level)
            {
                // With base 3, compiled 5 and max 9 this shows "/10 (4/10)", the base level in
                // brackets, beside a current label of "6".
                m_lblMaxSkillLevel.text = "/" + (m_skill.GetMaxLevel() + 1) + " (" + (m_skill.m_Level + 1) + "/" + (m_skill.GetMaxLevel() + 1) + ")";
            }
            else
            {
                m_lblMaxSkillLevel.text = "/" + (m_skill.GetMaxLevel() + 1);
            }
            

            showConfirm(false);
            showBack(true);
            setDescription(m_skill, m_skill.GetCompiledLevel(), false);
        }
        else
        {
            //if its an equipment skill
            if (m_skill.GetCompiledLevel() != m_skill.m_Level)
            {
                // The equipment bonus is added on top of the target: target 5 with bonus 2 shows
                // "8" and "/10 (6/10)".
                int skillPointLevel = m_skill.GetCompiledLevel() - m_skill.m_Level;
                m_lblCurrentSkillLevel.text = (m_LevelToUpgradeTo + skillPointLevel + 1).ToString();
                m_lblMaxSkillLevel.text = "/" + (m_skill.GetMaxLevel() + 1) + " (" + (m_LevelToUpgradeTo + 1) + "/" + (m_skill.GetMaxLevel() + 1) + ")";

                setDescription(m_skill, m_LevelToUpgradeTo + skillPointLevel, true);
            }
            else
            {
                m_lblCurrentSkillLevel.text = (m_LevelToUpgradeTo + 1).ToString();
                m_lblMaxSkillLevel.text = "/" + (m_skill.GetMaxLevel() + 1);

                setDescription(m_skill, m_LevelToUpgradeTo, true);
            }

            m_lblCurrentSkillLevel.color = Color.green;
            showConfirm(true);
            showBack(false);
        }

        // Any equipment bonus is shown after the target, for example "6 (+2)".
        if (m_skill.GetCompiledLevel() - m_skill.m_Level > 0)
        {
            m_lblNumberOfLevelsToUpgradeBy.text = (m_LevelToUpgradeTo + 1) + " (+" + (m_skill.GetCompiledLevel() - m_skill.m_Level) + ")";
        }
        else
        {
            m_lblNumberOfLevelsToUpgradeBy.text = (m_LevelToUpgradeTo + 1).ToString();
        }
    }

    /// <summary>
    /// Used when the maximum is -1, so the max label reads "/0" and the confirm button stays
    /// hidden.
    /// </summary>
    void SetLabelsForSkillWithNolevels()
    {
        m_lblCurrentSkillLevel.color = Color.white;
        m_lblRemainingSkillPoints.text = "Skill Points: " + m_numSkillPointsRemaining;

        m_lblCurrentSkillLevel.text = (m_skill.GetCompiledLevel() + 1).ToString();
        m_lblMaxSkillLevel.text = "/" + (m_skill.GetMaxLevel() + 1);

        showConfirm(false);
        showBack(true);
        setDescription(m_skill, m_skill.GetCompiledLevel(), false);

        m_lblNumberOfLevelsToUpgradeBy.text = (m_LevelToUpgradeTo + 1).ToString();
    }

    /// <summary>
    /// Clamps the requested zero-based level between the base level and base plus
    /// m_maxNumToUpgradeBy, and sets the remaining points to the original points minus the levels
    /// added. With base 3, limit 4 and 4 points: 10 gives target 7 and 0 left, 2 gives 3 and 4
    /// left, and 5 gives 2 left.
    /// </summary>
    void SetLevelToUpgradeTo(int newValue)
    {
        if (newValue > m_skill.GetMaxLevel() || newValue > m_skill.m_Level + m_maxNumToUpgradeBy)
        {
            m_LevelToUpgradeTo = m_skill.m_Level + m_maxNumToUpgradeBy;
            m_numSkillPointsRemaining = m_OriginalSkillPoints - (m_LevelToUpgradeTo - m_skill.m_Level);
        }
        else if (newValue < m_skill.m_Level)
        {
            m_LevelToUpgradeTo = m_skill.m_Level;
            m_numSkillPointsRemaining = m_OriginalSkillPoints;

        }
        else
        {
            m_LevelToUpgradeTo = newValue;
            m_numSkillPointsRemaining = m_OriginalSkillPoints - (m_LevelToUpgradeTo - m_skill.m_Level);
        }

        //if the skill will be over it's hard cap, set it to the hard cap and adjust the points remaining.
        int hardcap = m_skill.GetHardCap();
        // The hard cap covers the equipment bonus too. With cap 8 and bonus 2 the target stops at
        // 6, so a target of 7 becomes 6 and one point is returned.
        if (m_LevelToUpgradeTo > (hardcap - m_EquipmentPoints))
        {
            m_LevelToUpgradeTo = hardcap - m_EquipmentPoints;
            m_numSkillPointsRemaining = m_OriginalSkillPoints - (m_LevelToUpgradeTo - m_skill.m_Level);
        }

        UpdateToNewUpgradeLevel();
    }

    #endregion

    public GameObject ButtonContainingObject
    {
        get { return m_pnlPopup; }
    }

    /// <summary>
    /// Ready and unready equip or unequip through the skills page and close the popup. Upgrade and
    /// back switch views.
    /// </summary>
    public void ButtonPressed(GameObject button)
    {
        if (button == m_btnReady)
        {
            m_game.m_UI_SkillsPage.equipSelectedItem(m_serverID);
            m_game.m_UI_SkillsPage.closePopup();
        }
        else if (button == m_btnUnready)
        {
            m_game.m_UI_SkillsPage.unEquipSelectedItem(m_serverID);
            m_game.m_UI_SkillsPage.closePopup();
        }
        else if (button == m_btnUpgrade)
        {
            ShowUpgradeOptions(true);
        }
        else if (button == m_btnConfirm)
        {
            // A buy is only sent when the target is above the base level; it carries the
            // zero-based target. The popup only returns to the options view and does not update
            // the skill itself.
            if (m_LevelToUpgradeTo > m_skill.m_Level) 
            {
                m_game.m_controller.m_networkManager.SendBuySkillMessage(m_skill.GetTemplate().GetSkillID(), m_LevelToUpgradeTo);
            }

            ShowUpgradeOptions(false);
        }
        else if (button == m_btnBack)
        {
            ShowUpgradeOptions(false);
        }
    }

    internal Vector3 GetLocalPosition()
    {
        return m_pnlPopup.transform.localPosition;
    }

    internal void SetPosition(Vector3 newPosition)
    {
        m_pnlPopup.transform.localPosition = newPosition;
    }

    /// <summary>
    /// Rereads the skill and resets the remaining points to the player's current total, but keeps
    /// m_LevelToUpgradeTo until the next SetLevelToUpgradeTo.
    /// </summary>
    public void Refresh()
    {
        SetUp();
    }
}

/// <summary>
/// Component that forwards clicks on its game object to a popup.
/// </summary>
public class SkillPopupButtonHandler : MonoBehaviour
{
    /// <summary>
    /// Must be assigned before the first click, or OnClick dereferences null.
    /// </summary>
    internal CSkillPopup m_SkillPopup;

    void Start()
    {
    }

    void Update()
    {
    }

    void OnClick()
    {
        m_SkillPopup.ButtonPressed(this.gameObject);
    }
}
