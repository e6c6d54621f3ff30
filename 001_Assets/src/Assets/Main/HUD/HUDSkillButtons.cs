/*
 * Builds and runs the HUD page of quick-use buttons for the player's current slot set, which can
 * hold skills, consumables and equipment. buildCurrentHudPage destroys the old icons and queues
 * the textures through FillAtlasManager. It then creates a CIcon for each slot whose skill or item
 * can be found and lays them out in two columns. updateIcons is called with a time value and
 * refreshes each icon's tint and wipe overlay from skill state, energy, item cooldown or equipped
 * status. Clicks come in through IconClicked, are matched back to an icon by its image object and
 * routed to the skill, item or equipment handler, which share the icon list and the item recharge
 * timestamps.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Engine.Enums;
using UnityEngine;

namespace Assets.Main.HUD
{
  internal class HUDSkillButtons : MonoBehaviour, IIconProcessor
  {
    /// <summary>
    /// Icons shown on the current page; rebuilt by buildCurrentHudPage and searched by updateIcons,
    /// GetSkillIcon, StartSkillProcess and IconClicked.
    /// </summary>
    private List<CIcon> slotIcons = new List<CIcon>();
    /// <summary>
    /// When false, updateSkillIcon draws every skill icon in its disabled colour;
    /// PressedSkillButton does not read this flag.
    /// </summary>
    private bool skillsEnabled = true;

    private const double SKILL_RECHARGE = 6.0;
    public const double ITEM_RECHARGE = 10.0;
    /// <summary>
    /// Box size handed to every CIcon built in buildCurrentHudPage.
    /// </summary>
    private const int BOX_SIZE = 44;
    private const int BOX_SEPARATION = 6;

    [SerializeField]
    private GameObject leftArrow;
    [SerializeField]
    private GameObject rightArrow;
    [SerializeField]
    private GameObject highlight;

    /// <summary>
    /// Slot set the page was last built from or refreshed to; buildCurrentHudPage and
    /// StartSkillProcess re-read it from the slot manager.
    /// </summary>
    private CSlotSet m_currentSlotSet;
    private bool locked;

    /// <summary>
    /// Time of the last item use made while the player was alive, set by PressedItemButton;
    /// IconClicked rejects consumable clicks until m_totalItemRechargeTime has passed since it.
    /// </summary>
    private double m_itemRechargeTime;
    /// <summary>
    /// Stamped by itemUsed; updateConsumableIcon measures the grey wipe from this moment.
    /// </summary>
    private double m_lastRechargeTime;
    /// <summary>
    /// Single atlas for all icons on this page; GetAtlasForSprite returns it for any name, and
    /// Reset swaps in an empty one.
    /// </summary>
    private Texture2DAtlasManager m_iconAtlasManager = new Texture2DAtlasManager();

    /// <summary>
    /// Length of the item cooldown window in seconds; starts at 10 and is replaced by any nonzero
    /// value passed to itemUsed.
    /// </summary>
    private double m_totalItemRechargeTime = 10.0;

    void Awake()
    {
      // Highlight starts hidden.
      Highlight(false);
    }

    internal void Lock(bool _locked)
    {
      // A locked panel is drawn at full opacity and an unlocked one at half opacity.
      GetComponent<UIPanel>().alpha = (_locked) ? 1.0f : 0.5f;
      locked = _locked;
    }

    internal void SkillsEnabled(bool enabled)
    {
      skillsEnabled = enabled;
    }

    internal void Highlight(bool highlighted)
    {
      highlight.SetActive(highlighted);
    }

    internal void buildCurrentHudPage()
    {
      // Old icons are destroyed before rebuilding so that page changes from the arrows do not
      // stack icons on top of each other.
      foreach (var slotIcon in slotIcons)
      {
        slotIcon.Destroy();
      }
      slotIcons.Clear();

      // Done before any CIcon is created: each icon receives this object as its processor, and
      // GetAtlasForSprite hands back this atlas manager. For consumables and equipment it may also
      // attach a looked-up template to the item.
      FillAtlasManager();

      CInventory inventory = CGame.Instance.GetPlayer().CharacterData.GetInventory();

      m_currentSlotSet = CGame.Instance.GetSlotManager().GetCurrentSet();

      GENDER player_gender = CGame.ThePlayer.CharacterData.GetAppearance().GetGender();

      // Layout: slots 0 to 3 sit at x = -25 with y = -25, -75, -125, -175; slot 4 moves to x =
      // -75, y = -25, and slot 5 to y = -75. Any slot past 7 keeps stepping down that second
      // column, so slot 8 lands at y = -225.
      int offset_x = -25;
      int offset_y = -25;

      for (int i = 0; i < m_currentSlotSet.GetNumSlotsInSet(); ++i)
      {
        Vector2 pos = Vector2.zero;
        
        if (i < 4)
        {
          pos.x = offset_x;
          pos.y = offset_y - (50 * i);
        }
        else
        {
          pos.x = offset_x - 50;
          pos.y = offset_y - (50 * (i - 4));
        }

       
        // A slot whose skill or item is not found gets no icon, which leaves an empty gap at its
        // position.
        CHudItem slotItem = m_currentSlotSet.GetSlot(i);
        CIcon icon = null;

        switch (slotItem.m_itemType)
        {
          case ICON_TYPE.SKILL:
          {
            CSkill skill = CGame.Instance.GetPlayer().getSkillForID(slotItem.m_serverID);
            if (skill != null)
            {
              string icon_path = CGame.Instance.GetSkillTemplateManager().getSkillIconFilenameForSkillID(skill.GetTemplate().GetSkillID());
              // Drops the last four characters of the filename, the same trimming FillAtlasManager
              // applies, so both refer to one texture name.
              icon_path = icon_path.Substring(0, icon_path.Length - 4);
              float iconScale = 1.15f;
              // Identifier is 1000 plus the slot index, count 0. The stored ID is the template
              // skill ID, which updateSkillIcon, GetSkillIcon and StartSkillProcess later match
              // against.
              icon = new CIcon(this, icon_path, gameObject, string.Empty, 1000 + i, 0, skill.GetTemplate().GetSkillID(), ICON_TYPE.SKILL, BOX_SIZE, CGame.Instance.m_NumberFont, scale: iconScale);
            }
            break;
          }

          case ICON_TYPE.CONSUMABLE:
          {
            CItem item = inventory.getItemFromServerID(slotItem.m_serverID);
            if (item != null)
            {
              string icon_path = item.m_itemTemplate.getIconImage(player_gender);
              float iconScale = 1.15f;
              // Consumables show their stack count, m_number, and store the inventory ID that the
              // item handlers look up.
              icon = new CIcon(this, icon_path, gameObject, string.Empty, 1000 + i, item.m_number, item.m_ServerInventoryID, ICON_TYPE.CONSUMABLE, BOX_SIZE, CGame.Instance.m_NumberFont, scale: iconScale);
            }
            break;
          }

          case ICON_TYPE.EQUIPMENT:
          {
            
            CItem item = inventory.getItemFromServerID(slotItem.m_serverID);
            if (item != null)
            {
              string icon_path = item.m_itemTemplate.getIconImage(player_gender);
              float iconScale = 1.15f;
              // Equipment shows a count of 1 and may carry the favourite overlay, a texture that
              // FillAtlasManager always queues.
              icon = new CIcon(this, icon_path, gameObject, string.Empty, 1000 + i, 1, item.m_ServerInventoryID, ICON_TYPE.EQUIPMENT, BOX_SIZE, CGame.Instance.m_NumberFont, isFavourite: item.IsFavourite, favouriteIcon: "favourite_overlay", scale: iconScale);
            }
            break;
          }
        }

        if (icon != null)
        {
          icon.setPosition(pos);
          slotIcons.Add(icon);
        }
      }

      // Example with three sets: set 0 shows only the right arrow, set 1 shows both, and set 2
      // shows only the left.
      leftArrow.SetActive(m_currentSlotSet.GetSetID() > 0);
      rightArrow.SetActive(m_currentSlotSet.GetSetID() < CGame.Instance.GetSlotManager().setCount() - 1);
    }

    /// <summary>
    /// Gathers one icon name per slot in slot order, or null when nothing resolves, then adds the
    /// two shared textures. Every name is prefixed with "Icons/", and the atlas is built with the
    /// given shader.
    /// </summary>
    void FillAtlasManager()
    {
      if (m_iconAtlasManager == null)
      {
        m_iconAtlasManager = new Texture2DAtlasManager();
      }
      List<string> names = new List<string>();
      CSlotSet slotSet = CGame.Instance.GetSlotManager().GetCurrentSet();
      for (int i = 0; i < slotSet.GetNumSlotsInSet(); ++i)
      {
        CHudItem slotItem = slotSet.GetSlot(i);
        string icon_path = null;
        switch (slotItem.m_itemType)
        {
          case ICON_TYPE.SKILL:
          {
            CSkill skill = CGame.Instance.GetPlayer().getSkillForID(slotItem.m_serverID);
            if (skill != null)
            {

              icon_path = CGame.Instance.GetSkillTemplateManager().getSkillIconFilenameForSkillID(skill.GetTemplate().GetSkillID());
              // Unlike the trimming in buildCurrentHudPage, this path turns a null filename into
              // an empty one and keeps any name of four characters or fewer whole.
              if (icon_path == null)
              {
                icon_path = string.Empty;
              }
              if (icon_path.Length > 4)
              {
                icon_path = icon_path.Substring(0, icon_path.Length - 4);
              }
            }
            break;
          }

          case ICON_TYPE.CONSUMABLE:
          {
            CItem item = CGame.Instance.GetPlayer().CharacterData.GetInventory().getItemFromServerID(slotItem.m_serverID);
            if (item != null)
            {
              // A template ID of -1 means the item has no template yet, so one is fetched from the
              // master items manager by the slot's server ID. It is stored on the inventory item
              // itself, so buildCurrentHudPage later reads the repaired template.
              if (item.GetTemplateID() == -1)
              {
                item.m_itemTemplate = CController.instance.m_masterItemsManager.GetItemTemplateForID(slotItem.m_serverID);
              }

              // Checked again because the lookup may still leave the item without a template, in
              // which case the name stays null.
              if (item.GetTemplateID() != -1)
              {
                icon_path = item.m_itemTemplate.getIconImage(CGame.ThePlayer.CharacterData.GetAppearance().GetGender());
              }
            }
            break;
          }

          case ICON_TYPE.EQUIPMENT:
          {
            CItem item = CGame.Instance.GetPlayer().CharacterData.GetInventory().getItemFromServerID(slotItem.m_serverID);
            if (item != null)
            {
              if (item.GetTemplateID() == -1)
              {
                item.m_itemTemplate = CController.instance.m_masterItemsManager.GetItemTemplateForID(slotItem.m_serverID);
              }

              if (item.GetTemplateID() != -1)
              {
                icon_path = item.m_itemTemplate.getIconImage(CGame.ThePlayer.CharacterData.GetAppearance().GetGender());
              }
            }
           
            break;
          }
        }
        names.Add(icon_path);
      }
      
      // These two textures are queued whatever the slots contain: the box background and the
      // favourite overlay used by equipment icons.
      names.Add("inv_rightboxiconbg");
      names.Add("favourite_overlay");

      for (int i = 0; i < names.Count; ++i)
      {
        m_iconAtlasManager.AddTextureNameToLoadList("Icons/" + names[i]);
      }


      m_iconAtlasManager.BuildAtlasList("Unlit/Transparent Colored");
    }

    /// <summary>
    /// Dispatches on icon type; the time value is passed on to the skill and consumable updates,
    /// while equipment only depends on whether the item is equipped.
    /// </summary>
    internal void updateIcons(double currentTime)
    {
      for (int i = 0; i < slotIcons.Count; ++i)
      {
        CIcon icon = slotIcons[i];
        switch (icon.m_iconType)
        {
          case ICON_TYPE.SKILL:
            updateSkillIcon(icon, currentTime);
            break;

          case ICON_TYPE.CONSUMABLE:
            updateConsumableIcon(icon, currentTime);
            break;

          case ICON_TYPE.EQUIPMENT:
            updateEquipmentIcon(icon);
            break;

        }
      }
    }

    private void updateEquipmentIcon(CIcon icon)
    {
      // The icon stays enabled only while the item is not equipped, meaning the lookup returns
      // null.
      CItem item = CGame.ThePlayer.CharacterData.GetInventory().GetEquippedItemForServerId(icon.m_server_id);
      icon.setEnabled(item == null);
    }

    private void updateConsumableIcon(CIcon icon, double currentTime)
    {
      CItem item = CGame.ThePlayer.CharacterData.GetInventory().getItemFromServerID(icon.m_server_id);

      // Example: with a 10 s cooldown and 3 s since itemUsed, the fraction is 1 - (3 + 1) / 10 =
      // 0.6. It reaches 0 at 9 s and goes negative after that.
      double timePassedFraction = 1.0 - (((currentTime - m_lastRechargeTime) + 1.0) / CGame.Instance.m_itemCooldownManager.GetCooldownForItemId(item.m_itemTemplate.GetID()));

      icon.setFilledSprite(CGame.Instance.m_atlas, "grey_wipe", timePassedFraction);
    }

    private void updateSkillIcon(CIcon icon, double currentTime)
    {
      CPlayableCharacter player = CGame.ThePlayer;
      CSkill skill = player.getSkillForID(icon.m_server_id);
      int skillID = icon.m_server_id;

      int energynow = player.CharacterData.CharacterDetails.GetEnergy();

      int skillenergycost = skill.GetTemplate().getSkillTemplateLevelComponent(skill.GetCompiledLevel(), false).m_energyCost;

      // When the player is dead, a skill stuck in the cast state is returned to ready, so its icon
      // does not keep showing the casting wipe.
      if (player.GetBehaviourState() == CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD)
      {
        if (skill.m_state == CSkill.SKILL_STATE.SKILL_STATE_CAST)
        {
          skill.m_state = CSkill.SKILL_STATE.SKILL_STATE_READY;
        }
      }

      // The target is chosen the same way PressedSkillButton chooses it, so the tint predicts
      // whether a press would pass the target check.
      CCharacter target = DetermineSkillTarget(skill, player);

      bool isValidTarget = skill.GetTemplate().GetIsValidTarget(player, target);

      // The icon is greyed when any of these hold: not enough energy, the skill is already
      // current, next or pending, skills are disabled, or the target is invalid.
      if (energynow < skillenergycost || SkillInUseOrPending(skillID) || !skillsEnabled || !isValidTarget)
      {
        icon.ButtonObject.UpdateColor(false, true);
      }
      else
      {
        icon.ButtonObject.UpdateColor(true, true);
      }

      switch (skill.m_state)
      {
        case CSkill.SKILL_STATE.SKILL_STATE_CAST:
          // While casting without enough energy, the wipe is left exactly as it was.
          if (energynow < skillenergycost)
          {
            break;
          }

          if (icon.FilledSprite != null)
          {
            icon.FilledSprite.invert = true;
          }



          // The wipe is reset to 0, then the progress is drawn only when the casting time is
          // positive. Example: timeout 100, time 101.5 and casting time 3 give 0.5.
          icon.setFilledSprite(CGame.Instance.m_atlas, "green_wipe", 0);

          if ((double)skill.getCastingTime(false) > 0)
          {
            double t = (currentTime - skill.GetTimeout()) / (double)skill.getCastingTime(false);
            icon.setFilledSprite(CGame.Instance.m_atlas, "green_wipe", t);
          }

          break;

        case CSkill.SKILL_STATE.SKILL_STATE_CHARGE:

          // Once isTimingOut reports false the recharge is over, so the timeout is cleared to -1
          // and the skill returns to ready.
          if (!skill.isTimingOut(currentTime))
          {
            skill.SetTimeout(-1);
            skill.m_state = CSkill.SKILL_STATE.SKILL_STATE_READY;

          }
          else
          {
            CSkillTemplateLevelComponent template_level = skill.GetTemplateLevel(false);

            // The red wipe shrinks from 1 to 0. Example: a recharge of 6 s with 1.5 s elapsed
            // gives 1 - 1.5 / 6 = 0.75.
            double percentage = 1.0 - (((currentTime - skill.GetTimeout())) / template_level.m_rechargeTime);
            icon.setFilledSprite(CGame.Instance.m_atlas, "red_wipe", percentage);
            icon.FilledSprite.invert = false;
          }
          break;

        case CSkill.SKILL_STATE.SKILL_STATE_READY:
          if (icon.FilledSprite != null)
          {
            icon.FilledSprite.invert = true;
          }
          icon.setFilledSprite(CGame.Instance.m_atlas, "green_wipe", 0);
          // In the ready state, and in any unlisted state, the timeout is zeroed on every update.
          skill.SetTimeout(0);
          break;
        default:
          skill.SetTimeout(0);
          break;
      }
    }

    /// <summary>
    /// Self-cast skills always target the player. All other skills start from the player's current
    /// target and keep it unless a fallback below applies; whether that target is allowed is left
    /// to GetIsValidTarget.
    /// </summary>
    static CCharacter DetermineSkillTarget(CSkill skill, CPlayableCharacter thePlayer)
    {
      CCharacter target;

      CSkillTemplate.SKILL_TARGET skillTargetType = skill.GetTemplate().GetCastTarget();

      if (skillTargetType == CSkillTemplate.SKILL_TARGET.SKILL_TARGET_SELF)
      {
        target = thePlayer;
      }
      else
      {
        target = thePlayer.GetCharacterTarget();

        //friendly skills aimed at an enemy, and group skills aimed outside the party, fall back to self.

        if (target == null || (thePlayer.IsEnemyOf(target) && skillTargetType == CSkillTemplate.SKILL_TARGET.SKILL_TARGET_FRIENDLY))
        {
          target = thePlayer;
        }
        else if (skillTargetType == CSkillTemplate.SKILL_TARGET.SKILL_TARGET_GROUP && !thePlayer.IsInPartyWith(target))
        {
          target = thePlayer;
        }
      }
      return target;
    }

    /// <summary>
    /// A recharge time of 0 is ignored, keeping the previous duration and stamp. A nonzero value
    /// sets the cooldown length used by IconClicked and restarts the consumable wipe from now.
    /// </summary>
    internal void itemUsed(float itemRechargeTime)
    {
      if (itemRechargeTime != 0)
      {
        m_totalItemRechargeTime = itemRechargeTime;
        m_lastRechargeTime = CController.instance.SystemcurrentTimeSeconds();
      }
    }

    /// <summary>
    /// Returns true when the ID equals the player's current, next or pending skill, and false when
    /// there is no player.
    /// </summary>
    private bool SkillInUseOrPending(int skillId)
    {
      if (CGame.ThePlayer != null)
      {
        int currentSkillId = CGame.ThePlayer.GetCurrentSkill();
        int nextSkillId = CGame.ThePlayer.GetNextSkill();
        int pendingSkillId = CGame.ThePlayer.GetPendingSkill();
        if (skillId == currentSkillId || skillId == nextSkillId || skillId == pendingSkillId)
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Returns the first icon that matches both the type and the ID, or null when the skill or item
    /// is not on this page.
    /// </summary>
    internal CIcon GetSkillIcon(ICON_TYPE iconType, int serverID)
    {
      CIcon found_icon = null;
      for (int i = 0; i < slotIcons.Count && found_icon == null; ++i)
      {
        CIcon icon = slotIcons[i];
        if (icon.m_iconType == iconType && icon.m_server_id == serverID)
        {
          found_icon = icon;
        }
      }
      return found_icon;
    }

    /// <summary>
    /// The state is applied only when the skill has an icon on the current page; a skill on another
    /// page keeps its state. Icons are matched by template skill ID, the value skill icons store.
    /// </summary>
    internal void StartSkillProcess(CSkill theSkill, CSkill.SKILL_STATE theState)
    {
      if (theSkill == null)
      {
        return;
      }

      int skillServerId = theSkill.GetTemplate().GetSkillID();
      bool skill_icon_found = false;

      m_currentSlotSet = CGame.Instance.GetSlotManager().GetCurrentSet();
      for (int i = 0; i < slotIcons.Count; ++i)
      {
        CIcon icon = slotIcons[i];
        if (icon != null && icon.m_iconType == ICON_TYPE.SKILL && icon.m_server_id == skillServerId)
        {
          skill_icon_found = true;
          break;
        }
      }

      if (skill_icon_found)
      {
        theSkill.m_state = theState;
      }
    }

    private void PressedEquipmentButton(int in_serverID)
    {

      int click_serverID = in_serverID;

      CPlayableCharacter player = CGame.ThePlayer;
      CInventory playerInv = player.CharacterData.GetInventory();
      if (playerInv == null)
      {
        return;
      }

      Debug.Log("pendingAction." + player.GetPendingAction() + "  " + "currentSkill." + player.GetCurrentSkill() + "  " + "nextSkill." + player.GetNextSkill());

      // A value of -1 means none; equipping is refused while any action or skill is pending,
      // current or queued.
      if (player.GetPendingAction() != -1 || player.GetCurrentSkill() != -1 || player.GetNextSkill() != -1)
      {
        return;
      }



      CItem selectedItem = playerInv.getItemFromServerID(click_serverID);
      if (selectedItem == null)
      {
        return;
      }

      // Items whose template slot is unequipable do nothing.
      if (selectedItem.getTemplateEquipmentSlot() != CInventory.EQUIP_SLOT.SLOT_UNEQUIPABLE)
      {

        int slotIndex = playerInv.GetFirstFreeSlotForSlotType(selectedItem.getTemplateEquipmentSlot());
        // When no slot of this type is free, the slot type's own numeric value is used as the
        // index to send.
        if (slotIndex == -1)
        {
          slotIndex = (int)selectedItem.getTemplateEquipmentSlot();
        }
        CController.instance.m_networkManager.SendEquipItem(selectedItem, slotIndex);
      }
    }

    private void PressedItemButton(int in_serverID, double in_currentTime)
    {
      int click_serverID = in_serverID;

      CPlayableCharacter player = CGame.Instance.GetPlayer();
      CCharacter target = null;
      CItem selectedItem = null;
      if (player == null)
      {
        return;
      }

      target = player.GetCharacterTarget();
      selectedItem = player.CharacterData.GetInventory().getItemFromServerID(click_serverID);
      if (selectedItem == null)
      {
        return;
      }

      // The item is used on the current target, which may be null. The cooldown stamp is taken
      // only if the player is alive afterwards.
      player.UseItem(target, selectedItem);

      if (player.GetBehaviourState() != CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD) 
      {
        m_itemRechargeTime = in_currentTime;
      }
    }

    /// <summary>
    /// Checks run in this order: player alive and not frozen, skill known, enough energy, not
    /// recharging, a target for targeted types, a valid target, then suitable equipment. Energy,
    /// target and equipment failures post a system chat line.
    /// </summary>
    private void PressedSkillButton(int skillID)
    {
      CPlayableCharacter player = CGame.Instance.GetPlayer();
      if (player == null || player.GetBehaviourState() == CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD 
        || player.getFrozen() )
      {
        return;
      }

      CSkill skill = player.getSkillForID(skillID);
      if (skill == null)
      {
        return;
      }

      if (player.CharacterData.CharacterDetails.GetEnergy() < skill.GetTemplateLevel(false).m_energyCost)
      {
        CGame.Instance.AddLine("Not enough energy to cast this skill", HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0, false);
        return;
      }

      // Uses the non-pausing game time, while updateIcons uses whatever time its caller passes in.
      if (skill.isTimingOut(CController.instance.getNonPausingGameTime()))
      {
        return;
      }

      //Ok we need to check that the skill exectution starting here is allowed.

      CSkillTemplate.SKILL_TARGET skillTargetType = skill.GetTemplate().GetCastTarget();

      //if an enemy is targeted it is easy...
      if (skillTargetType != CSkillTemplate.SKILL_TARGET.SKILL_TARGET_SELF && skillTargetType != CSkillTemplate.SKILL_TARGET.SKILL_TARGET_FRIENDLY && skillTargetType != CSkillTemplate.SKILL_TARGET.SKILL_TARGET_GROUP && player.GetCharacterTarget() == null)
      {
        CGame.Instance.AddLine("No target selected", HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0, false);
        return;
      }


      CCharacter target = DetermineSkillTarget(skill, player);

      bool isValidTarget = skill.GetTemplate().GetIsValidTarget(player, target);
      if (!isValidTarget)
      {
        string theerrorString = "Invalid Target for " + skill.GetTemplate().m_name;
        CGame.Instance.AddLine(theerrorString, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0, false);
        return;
      }


      CCharacter thechar = player;
      CInventory inv = thechar.CharacterData.GetInventory();
      ITEM_SUB_TYPE mainHandSubtype = ITEM_SUB_TYPE.ITEM_SUB_TYPE_NONE;
      // The main-hand weapon subtype stays NONE when no weapon is equipped or the weapon has no
      // template.
      if (inv.m_EquipedItems[(int)CInventory.EQUIP_SLOT.SLOT_WEAPON] != null)
      {
        CItem witem = inv.m_EquipedItems[(int)CInventory.EQUIP_SLOT.SLOT_WEAPON];
        CItemTemplate wtemplate = witem.m_itemTemplate;
        if (wtemplate != null)
        {
          mainHandSubtype = (ITEM_SUB_TYPE)wtemplate.m_subtype;
        }
      }

      // The main-hand weapon is tried first and the off-hand only when it fails; the error is
      // shown only if both fail.
      isValidTarget = skill.GetTemplate().EquipmentPassesRequirement(mainHandSubtype);
      if (!isValidTarget)
      {
        ITEM_SUB_TYPE offHandSubtype = ITEM_SUB_TYPE.ITEM_SUB_TYPE_NONE;
        if (inv.m_EquipedItems[(int)CInventory.EQUIP_SLOT.SLOT_OFFHAND] != null)
        {
          CItem witem = inv.m_EquipedItems[(int)CInventory.EQUIP_SLOT.SLOT_OFFHAND];
          CItemTemplate wtemplate = witem.m_itemTemplate;
          if (wtemplate != null)
          {
            offHandSubtype = (ITEM_SUB_TYPE)wtemplate.m_subtype;
          }
        }
        isValidTarget = skill.GetTemplate().EquipmentPassesRequirement(offHandSubtype);
      }

      if (!isValidTarget)
      {
        string theerrorString = "Invalid Equipment for " + skill.GetTemplate().m_name;
        CGame.Instance.AddLine(theerrorString, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0, false);
        return;
      }

      // A skill already queued as the next skill is not sent again; otherwise it is marked as
      // processing and then used on the chosen target.
      if (skill.GetTemplate().m_skillID != thechar.GetNextSkill())
      {
        skill.SetIsProcessing(true);
        thechar.UseSkill(target, skillID);
      }
    }

    public void LeftArrowPressed()
    {

      // The slot manager moves to the previous or next set and the page is rebuilt from it.
      m_currentSlotSet = CGame.Instance.GetSlotManager().previousSet();
      buildCurrentHudPage();

    }

    public void RightArrowPressed()
    {

      m_currentSlotSet = CGame.Instance.GetSlotManager().nextSet();
      buildCurrentHudPage();


    }

    #region IIconProcessor
    /// <summary>
    /// Only clicks act; the background material is null and the press, release and drag callbacks
    /// do nothing.
    /// </summary>
    public Material BackgroundMaterial { get { return null; } }

    public void IconPressed(GameObject obj)
    {
    }

    public void IconUp(GameObject obj)
    {
    }

    public void IconDragged(GameObject obj)
    {
    }

    public void IconDragged(GameObject obj, Vector2 dragAmount)
    {
    }

    public void IconClicked(GameObject obj)
    {
      // Clicks are matched by the icon's image object; a click on anything else is ignored.
      CIcon icon = slotIcons.FirstOrDefault(t => t.m_ImageObject == obj);
      if (icon == null)
      {
        return;
      }

      double currentTime = CController.instance.SystemcurrentTimeSeconds();
      switch (icon.m_iconType)
      {
        case ICON_TYPE.CONSUMABLE:
          // Example: a last use at 50 s with a 10 s window accepts clicks only after 60 s. Before
          // the first use, m_itemRechargeTime is 0.
          if (m_itemRechargeTime + m_totalItemRechargeTime < currentTime)
          {
            PressedItemButton(icon.m_server_id, currentTime);
          }
          break;
        case ICON_TYPE.SKILL:
          PressedSkillButton(icon.m_server_id);
          break;
        case ICON_TYPE.EQUIPMENT:
          PressedEquipmentButton(icon.m_server_id);
          break;
      }
    }

    /// <summary>
    /// The name is ignored; every sprite comes from the one atlas.
    /// </summary>
    public Texture2DAtlasManager GetAtlasForSprite(string texName)
    {
      return m_iconAtlasManager;
    }
    #endregion

    internal void Reset()
    {
      if (m_iconAtlasManager != null)
      {
        // Queued names and built atlases are dropped; the next call to buildCurrentHudPage refills
        // the new manager through FillAtlasManager.
        m_iconAtlasManager = new Texture2DAtlasManager();
      }
    }
  }
}
