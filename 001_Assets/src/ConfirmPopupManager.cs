/*
 * Queues confirmation popups, shows them one at a time on the popup layer, and turns each Yes or
 * No answer into a network request or client state change. AddPopup builds a
 * ConfirmPopupDataContainer from the type's string template and appends it to m_popups. Each
 * frame, Update destroys a closed popup, starts closing one that has timed out, and once layer
 * control is held moves the front of the queue into a new BasePopupContainer. Assigning that
 * container to PopupLink wires its OK and Cancel buttons back into PopupReturnedYes and
 * PopupReturnedNo. When nothing is shown, Update gives layer control back to CH_LayerManager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Lidgren.Network;

using Assets.Engine.Enums;


/// <summary>
/// Registers itself with the layer manager in its constructor and builds a popup only while it
/// holds layer control, so it must be driven by regular Update calls.
/// </summary>
class ConfirmPopup_HUD : ICH_LayerMember
{
    #region Member Variables

    /// <summary>
    /// Keyed by the integer value of a POPUP_TYPE. A non-empty entry is used as the popup text, or
    /// as the format template that wraps the caller's text.
    /// </summary>
    private IDictionary<int, string> m_confirmPopupStrings = new Dictionary<int, string>();
    /// <summary>
    /// Pending popups in arrival order. Index 0 is shown next, and LostLayerControl puts an
    /// interrupted popup back at index 0.
    /// </summary>
    private List<ConfirmPopupDataContainer> m_popups = new List<ConfirmPopupDataContainer>();
    /// <summary>
    /// The popup currently on screen, or null. It is never in m_popups at the same time, except
    /// briefly after LostLayerControl re-queues it.
    /// </summary>
    private ConfirmPopupDataContainer m_currentPopup;

    private CController m_controller;

    private GameObject m_overlayAnchor;

    #endregion

    #region Constructor / Deconstructor

    /// <summary>
    /// Loads the per-type templates before registering with the layer manager, so AddPopup can
    /// format text as soon as the object exists.
    /// </summary>
    internal ConfirmPopup_HUD(CController controller, CH_LayerManager layerManager, GameObject overlayAnchor)
    {
        m_controller = controller;
        stringManager = m_controller.StringManager;
        m_confirmPopupStrings = stringManager.ReadStringIDsIntoVector("confirm_popup_text");

        m_overlayAnchor = overlayAnchor;

        m_layerManager = layerManager;
        m_layerManager.AddMember(this);
    }

    #endregion

    #region Add Popup Methods

    /// <summary>
    /// Always returns true. A timeout of 0 means the popup never expires. in_ID is stored as
    /// SenderID, dataID as DataId and additionalId as AdditionalID, and the callbacks read those
    /// ids to know what to act on.
    /// </summary>
    internal bool AddPopup(string in_text, PopupDataContainer.POPUP_TYPE in_type, HW_SOUND_EFFECT_ID soundID, int in_ID = -1, double in_timeout = 0, int dataID = -1, int additionalId = -1)
    {
        // Only POPUP_NO_ZONE is shown as a single-button popup. Every other type gets both
        // buttons.
        bool confirmOnly = in_type == PopupDataContainer.POPUP_TYPE.POPUP_NO_ZONE;

        // If the type's template is empty, in_text is shown unchanged. If the template is
        // non-empty, an empty in_text is replaced by the template, and otherwise the template is
        // formatted with in_text inserted.
        if (!string.IsNullOrEmpty(m_confirmPopupStrings[(int) in_type]))
        {
            in_text = string.IsNullOrEmpty(in_text) ? m_confirmPopupStrings[(int) in_type] : CUtilities.CreateFormattedString(m_confirmPopupStrings[(int) in_type], in_text);        // Needed long message title
        }

        // The title is always empty, so all visible wording comes from the main text built above.
        ConfirmPopupDataContainer popupData = new ConfirmPopupDataContainer(
            this, NetTime.Now, in_timeout, confirmOnly, string.Empty, in_text, in_type, in_ID, dataID, additionalId);
        m_popups.Add(popupData);

        return true;
    }

    #endregion

    #region Remove Popup Methods

    /// <summary>
    /// This indiscriminately removes all popups based on their PopupType.  There is no restriction regarding character Id.
    /// </summary>
    /// <param name="in_type"></param>
    internal void RemovePopupType(PopupDataContainer.POPUP_TYPE in_type)
    {
        // Walks backwards so removing an entry does not shift the ones still to be checked.
        for (int i = m_popups.Count - 1; i >= 0; i--)
        {
            ConfirmPopupDataContainer data = m_popups[i];
            if (data.PopupType == in_type)
            {
                // A queued entry can still hold a link, for example one re-queued by
                // LostLayerControl before Update has cleared it.
                if (data.PopupLink != null)
                {
                    data.PopupLink.Destroy();
                    data.PopupLink = null;
                }

                m_popups.Remove(data);
            }
        }

        // The shown popup is not in m_popups, so it is closed gently instead. Update destroys it
        // and clears m_currentPopup once Closed() reports true.
        if (m_currentPopup != null && m_currentPopup.PopupLink != null && m_currentPopup.PopupType == in_type)
        {
            m_currentPopup.PopupLink.PrepareToClose();
        }
    }

    /// <summary>
    /// Removes only popups whose type, SenderID and DataId all match. Note that additionalID is
    /// compared against DataId, not AdditionalID.
    /// </summary>
    internal void RemovePopupForAction(PopupDataContainer.POPUP_TYPE in_type, int in_ID, int additionalID)
    {
        for (int i = 0; i <  m_popups.Count; i++)
        {
            ConfirmPopupDataContainer data = m_popups[i];
            if (data.PopupType == in_type && data.SenderID == in_ID && data.DataId == additionalID)
            {
                if (data.PopupLink != null)
                {
                    data.PopupLink.Destroy();
                    data.PopupLink = null;
                }

                m_popups.Remove(data);
                // Steps back one index after a removal so the element that slid into slot i is
                // still checked.
                --i;
            }
        }

        // Same matching rule as the loop, applied to the shown popup, which is closed rather than
        // destroyed outright.
        if (m_currentPopup != null && m_currentPopup.PopupLink != null && m_currentPopup.PopupType == in_type && m_currentPopup.SenderID == in_ID && m_currentPopup.DataId == additionalID)
        {
            m_currentPopup.PopupLink.PrepareToClose();
        }
    }

    #endregion

    #region Update Method

    /// <summary>
    /// The order matters. A finished popup is cleared first so a queued one can be shown in the
    /// same frame, and control is resigned last, only if nothing ended up on screen.
    /// </summary>
    internal void Update()
    {
        // Closed() becomes true after PrepareToClose has run its course. Only then is the UI
        // destroyed and the slot freed.
        if (m_currentPopup != null && m_currentPopup.PopupLink != null && m_currentPopup.PopupLink.Closed())
        {
            m_currentPopup.PopupLink.Destroy();
            m_currentPopup.PopupLink = null;
            m_currentPopup = null;
            CUtilities.logDebug("AlertManager::Update - TimeToBeDestroyed ");
        }

        if (m_currentPopup != null)
        {
            // Timeout is checked against the controller's clock. With StartTime 100 and a timeout
            // of 5, the popup starts closing on the first frame after time 105.
            double currentTime = m_controller.SystemcurrentTimeSeconds();
            if (m_currentPopup.hasTimedOut(currentTime) && m_currentPopup.PopupLink != null)
            {
                m_currentPopup.PopupLink.PrepareToClose();
            }
        }

        if (m_currentPopup == null && m_popups.Count > 0)
        {
            // Once control is held it is kept across popups. Otherwise the layer manager is asked
            // first, and the queue waits if it refuses.
            if (m_hasLayerControl || m_layerManager.CanTakeControl(this))
            {
                if (!m_hasLayerControl)
                {
                    m_layerManager.TakeControl(this);
                }

                // The queue is first in, first out: the oldest pending popup is shown next.
                m_currentPopup = m_popups[0];
                m_popups.Remove(m_currentPopup);

                CUtilities.logDebug("new BasePopupContainer");

                // Assigning PopupLink runs the ConfirmPopupDataContainer setter, which attaches
                // the Yes and No callbacks to the new popup object.
                m_currentPopup.PopupLink = new BasePopupContainer(m_overlayAnchor, 0, m_currentPopup.ConfirmOnly, false, m_currentPopup.Title, m_currentPopup.MainText);
                // Applied recursively so every child object of the popup ends up on the same
                // layer.
                CUtilities.SetLayerRecursively(m_currentPopup.PopupLink.PopupObject.gameObject, 13);
            }
        }

        // Also covers the case where the queue emptied and the last popup closed this frame. If
        // the queue is waiting for control, m_hasLayerControl is already false and nothing is
        // resigned.
        if (m_currentPopup == null && m_hasLayerControl)
        {
            m_layerManager.ResignControl(this);
        }
    }

    #endregion

    #region Button Callback Methods

    /// <summary>
    /// Invoked from the popup's OK button. The shown popup is closed here only in cases that call
    /// RemovePopupType for its own type, and types without a case do nothing.
    /// </summary>
    internal void PopupReturnedYes(ConfirmPopupDataContainer popupData)
    {
        CController controller = m_controller;
        CGame game = controller.m_game;
        NetworkManager networkManager = controller.m_networkManager;

        switch (popupData.PopupType)
        {
            case PopupDataContainer.POPUP_TYPE.POPUP_ZONE:
            {
                // The null check guards only the joypad reset and the zoning request. The queued
                // zone and teleport prompts are cleared either way.
                if (game != null)
                {
                    CGame.GameHUD.ResetJoypad();
                    networkManager.SendZoningRequest(game.m_nextZonePoint);
                }

                // Clears every queued zone and teleport prompt, and closes the shown popup if it
                // is one of these three types.
                RemovePopupType(PopupDataContainer.POPUP_TYPE.POPUP_ZONE);
                RemovePopupType(PopupDataContainer.POPUP_TYPE.POPUP_TELEPORT);
                RemovePopupType(PopupDataContainer.POPUP_TYPE.POPUP_TELEPORT_USING_ITEM);
                break;
            }
            case PopupDataContainer.POPUP_TYPE.POPUP_TRADE:
            {
                networkManager.TradeNetworkHandler.initiateTrade(popupData.SenderID, true);
                break;
            }
            case PopupDataContainer.POPUP_TYPE.POPUP_FRIEND:
            {
                networkManager.FriendNetworkHandler.SendFriendReply(HW_FRIEND_REPLY.ACCEPT, popupData.SenderID);
                break;
            }
            case PopupDataContainer.POPUP_TYPE.POPUP_GROUP:
            {
                networkManager.PartyNetworkHandler.SendPartyReply(popupData.SenderID, HW_FRIEND_REPLY.ACCEPT);
                break;
            }
            case PopupDataContainer.POPUP_TYPE.POPUP_CLAN_INVITE:
            {
                // DataId -1 means no clan id was supplied, so no reply is sent and only a debug
                // line is logged.
                if (popupData.DataId != -1)
                {
                    networkManager.ClanNetworkHandler.SendClanInviteReply(popupData.DataId, popupData.SenderID, HW_FRIEND_REPLY.ACCEPT);
                }
                else
                {
                    CUtilities.logDebug("attempted to send positive clan invite reply to clan -1");
                }
            }
                break;
            case PopupDataContainer.POPUP_TYPE.POPUP_DUEL:
            {
                // SenderID is reinterpreted as unsigned, so a default of -1 would become
                // uint.MaxValue.
                networkManager.PvpNetworkHandler.SendClientDuelReply((uint)popupData.SenderID, true);
                break;
            }
            case PopupDataContainer.POPUP_TYPE.POPUP_TELEPORT:
            case PopupDataContainer.POPUP_TYPE.POPUP_TELEPORT_USING_ITEM:
            {
                if (m_controller.m_game != null)
                {
                    CGame.GameHUD.ResetJoypad();
                }
                // SenderID and DataId are passed through unchanged as the two teleport request
                // arguments.
                m_controller.m_networkManager.SendTeleportRequest(popupData.SenderID, popupData.DataId);

                RemovePopupType(PopupDataContainer.POPUP_TYPE.POPUP_ZONE);
                RemovePopupType(PopupDataContainer.POPUP_TYPE.POPUP_TELEPORT);
                RemovePopupType(PopupDataContainer.POPUP_TYPE.POPUP_TELEPORT_USING_ITEM);

                // Switches to the game screen behind a loading screen once the teleport request is
                // sent.
                game.setNextScreen(CGame.GameScreen.Game);
                m_controller.setupLoadingScreen();
                break;
            }
            case PopupDataContainer.POPUP_TYPE.POPUP_NO_TELEPORT:
            {
                game.GetOpeningPageData().OpenItemShopSelectingItem(game, 13, -1, -1);
                break;
            }
            case PopupDataContainer.POPUP_TYPE.POPUP_REGISTER_ACCOUNT:
            {
                // SenderID is used as a mode flag here. Only value 2 sets the register flags and
                // requests shutdown, and any other value does nothing.
                if (popupData.SenderID == 2)
                {
                    controller.m_openRegisterEmailAfter = true;
                    controller.m_openOnRegisterAccount = true;
                    controller.m_gameShutdownPending = true;
                }
                break;
            }
            case PopupDataContainer.POPUP_TYPE.POPUP_BUY_ITEM:
            {
                if (CGame.Ready && CGame.Instance.m_UI_Shop != null)
                {
                    CGame.Instance.m_UI_Shop.BuyItem(popupData.SenderID);
                }
                break;
            }
            case PopupDataContainer.POPUP_TYPE.POPUP_SELL_ITEM:
            {
                if (CGame.Ready && CGame.Instance.m_UI_Shop != null)
                {
                    CGame.Instance.m_UI_Shop.SellItem(popupData.SenderID);
                }
                break;
            }
            case PopupDataContainer.POPUP_TYPE.POPUP_BLOCK:
            {
                networkManager.FriendNetworkHandler.sendBlockCharacter(popupData.SenderID);
                break;
            }
            case PopupDataContainer.POPUP_TYPE.POPUP_OPEN_MAIL:
            {
                controller.m_openRegisterEmail = true;
                controller.m_openRegisterEmailAfter = false;
                controller.m_openOnRegisterAccount = false;
                controller.m_gameShutdownPending = true;
                break;
            }
            case PopupDataContainer.POPUP_TYPE.POPUP_DELETE_MAIL:
            {
                networkManager.MailNetworkHandler.SendDeleteMail(popupData.SenderID);
                break;
            }
            case PopupDataContainer.POPUP_TYPE.POPUP_RETURN_MAIL:
            {
                networkManager.MailNetworkHandler.SendReturnMail(popupData.SenderID);
                break;
            }
            case PopupDataContainer.POPUP_TYPE.POPUP_TO_ITEM_SHOP:
            case PopupDataContainer.POPUP_TYPE.POPUP_MYSTERY_CHEST_ITEM_SHOP:
            {
                // Chooses which argument identifies the shop item. With DataId -1 and AdditionalID
                // 5 the call is (game, -1, -1, 5), and otherwise DataId goes in the first slot,
                // for example (game, 42, -1, -1).
                if (popupData.DataId == -1 && popupData.AdditionalID > 0)
                {
                    game.GetOpeningPageData().OpenItemShopSelectingItem(game, -1, -1, popupData.AdditionalID);
                }
                else
                {
                    game.GetOpeningPageData().OpenItemShopSelectingItem(game, popupData.DataId, -1, -1);
                }
                break;
            }
            case PopupDataContainer.POPUP_TYPE.POPUP_CLAN_CREATE:
            {
                // Only raises a flag on the social UI, so the clan is actually created by whatever
                // reads bConfirmCreateClan.
                CGame.Instance.m_UI_Social.bConfirmCreateClan = true;
                break;
            }
            case PopupDataContainer.POPUP_TYPE.POPUP_CLAN_PROMOTE:
            {
                networkManager.ClanNetworkHandler.SendClanChangeRankMessage(popupData.SenderID, popupData.DataId, CH_ClanNetworkHandler.HW_CLAN_MESSAGE_TYPE.HW_CLAN_MESSAGE_TYPE_PROMOTE_MEMBER);
                break;
            }
            case PopupDataContainer.POPUP_TYPE.POPUP_CLAN_DEMOTE:
            {
                networkManager.ClanNetworkHandler.SendClanChangeRankMessage(popupData.SenderID, popupData.DataId, CH_ClanNetworkHandler.HW_CLAN_MESSAGE_TYPE.HW_CLAN_MESSAGE_TYPE_DEMOTE_MEMBER);
                break;
            }
            case PopupDataContainer.POPUP_TYPE.POPUP_CLAN_LEAVE:
            {
                // Sends the same demote message type as POPUP_CLAN_DEMOTE, with SenderID and
                // DataId as its arguments.
                networkManager.ClanNetworkHandler.SendClanChangeRankMessage(popupData.SenderID, popupData.DataId, CH_ClanNetworkHandler.HW_CLAN_MESSAGE_TYPE.HW_CLAN_MESSAGE_TYPE_DEMOTE_MEMBER);
                break;
            }
            case PopupDataContainer.POPUP_TYPE.POPUP_CLAN_DISBAND:
            {
                networkManager.ClanNetworkHandler.SendDisbandClanMessage();
                break;
            }
            case PopupDataContainer.POPUP_TYPE.POPUP_RES_TO_ITEMSHOP:
            {
                game.GetOpeningPageData().OpenItemShopSelectingItem(game, 36759, -1, -1);
                // The respawn popup is reactivated after the shop is opened, and the same happens
                // on No.
                RespawnPopup respawnPopup = CGame.GameHUD.CurrentRespawnPopup;
                if (respawnPopup != null)
                {
                    respawnPopup.gameObject.SetActive(true);
                }
                RemovePopupType(PopupDataContainer.POPUP_TYPE.POPUP_RES_TO_ITEMSHOP);
                break;
            }
            case PopupDataContainer.POPUP_TYPE.POPUP_BIND:
            {
                if (CGame.Ready)
                {
                    // SenderID holds a server inventory id here. If no item matches, the method
                    // returns without further action.
                    CItem item = CGame.Instance.m_playersInvent.getItemFromServerID(popupData.SenderID);

                    if (item == null)
                    {
                        return;
                    }

                    // With a DataId, the item is sent to be equipped with DataId as its argument
                    // and is dropped from the local inventory without waiting for the server.
                    if (popupData.DataId != -1)
                    {
                        CController.instance.m_networkManager.SendEquipItem(item, popupData.DataId);

                        CGame.Instance.m_playersInvent.dropItemWithServerID(CGame.Instance, item.m_ServerInventoryID, false);
                    }

                    // DataId -1 instead opens the skill tree screen with the equip flag raised, so
                    // the equip choice is finished there.
                    if (popupData.DataId == -1)
                    {
                        CGame.Instance.bEquipItemPressed = true;
                        CGame.Instance.setNextScreen(CGame.GameScreen.SkillTree);
                    }
                }
                break;
            }
            case PopupDataContainer.POPUP_TYPE.POPUP_LEAVE_GAME:
            case PopupDataContainer.POPUP_TYPE.POPUP_SETTING_LEAVE_GAME:
            {
                // SenderID 1 logs out and immediately prepares a new connection, stamping the wait
                // start time for the server. Any other value asks the controller to shut the game
                // down.
                if (popupData.SenderID == 1)
                {
                    if (m_controller.m_networkManager != null)
                    {
                        m_controller.m_networkManager.logout();
                        m_controller.m_networkManager.m_timeWaitingForServerStart = m_controller.SystemcurrentTimeSeconds();
                        m_controller.m_networkManager.PrepareConnection(POST_CONNECT_ACTION.PCON_ACT_CONTINUE);
                    }
                }
                else
                {
                    m_controller.m_gameShutdownPending = true;
                }

                RemovePopupType(PopupDataContainer.POPUP_TYPE.POPUP_LEAVE_GAME);
                RemovePopupType(PopupDataContainer.POPUP_TYPE.POPUP_SETTING_LEAVE_GAME);
                break;
            }
            case PopupDataContainer.POPUP_TYPE.POPUP_GRAPHICS_RESTART:
            {
                if (CGame.Ready)
                {
                    // Whichever options page is available applies the new quality. The game then
                    // quits in both branches, even if neither page exists.
                    CGame.Instance.m_UI_GameOptionsPage.GetChangeGraphicSettings().GraphicsQualityChanged();
                }
                else if (m_controller.m_uiMainMenu.m_optionsPage != null)
                {
                    m_controller.m_uiMainMenu.m_optionsPage.GetChangeGraphicSettings().GraphicsQualityChanged();
                }
                CUtilities.QuitGame();
                break;
            }
            case PopupDataContainer.POPUP_TYPE.POPUP_UNMUTE_CHANNEL_SEND_MESSAGE:
            {
                // DataId carries the chat channel. Global and local share one client setting, and
                // channels not listed change no setting, but the delayed message is still sent.
                switch ((HW_CHAT_BOX_CHANNEL) popupData.DataId)
                {
                    case HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_GLOBAL:
                    case HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_LOCAL:
                        m_controller.GetSettings().SetShowGeneralChat(true);//local or global, same channel on the client
                        break;
                    case HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_ZONE:
                        m_controller.GetSettings().SetDrawShouts(true);
                        break;
                    case HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_TEAM:
                        m_controller.GetSettings().SetShowGroupChat(true);
                        break;
                    case HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_GUILD:
                        m_controller.GetSettings().SetShowClanChat(true);
                        break;
                    case HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_WHISPER_OUTGOING:
                        m_controller.GetSettings().SetShowWhisperChat(true);
                        break;
                }
                if (CGame.Ready)
                {
                    // Sends the message that was held back while the channel was muted, once the
                    // channel has been turned back on.
                    CGame.GameHUD.GetTextBox().SendDelayedChatMessage(popupData.DataId);
                }
                break;
            }
            case PopupDataContainer.POPUP_TYPE.POPUP_CONFIRM_RES:
            {
                // Sends the resurrection message and closes any resurrection confirmations still
                // pending or shown.
                m_controller.m_networkManager.SendResurrectionMessage(false, -1);
                RemovePopupType(PopupDataContainer.POPUP_TYPE.POPUP_CONFIRM_RES);
                break;
            }
        }
    }

    /// <summary>
    /// Invoked from the popup's Cancel button. It mostly sends the matching rejection, and types
    /// without a case do nothing.
    /// </summary>
    internal void PopupReturnedNo(ConfirmPopupDataContainer popupData)
    {
        CController controller = m_controller;
        CGame game = controller.m_game;
        NetworkManager networkManager = controller.m_networkManager;

        switch (popupData.PopupType)
        {
            case PopupDataContainer.POPUP_TYPE.POPUP_ZONE:
            {
                // Clears both the pending zone and the zone point so a later zone confirmation
                // cannot reuse them.
                game.m_nextZone = game.m_nextZonePoint = -1;
                break;
            }
            case PopupDataContainer.POPUP_TYPE.POPUP_TRADE:
            {
                networkManager.TradeNetworkHandler.cancelTrade(popupData.SenderID);
                break;
            }
            case PopupDataContainer.POPUP_TYPE.POPUP_FRIEND:
            {
                networkManager.FriendNetworkHandler.SendFriendReply(HW_FRIEND_REPLY.REJECT, popupData.SenderID);
                break;
            }
            case PopupDataContainer.POPUP_TYPE.POPUP_GROUP:
            {
                networkManager.PartyNetworkHandler.SendPartyReply(popupData.SenderID, HW_FRIEND_REPLY.REJECT);
                break;
            }
            case PopupDataContainer.POPUP_TYPE.POPUP_CLAN_INVITE:
            {
                // As on Yes, a clan id of -1 suppresses the reply, but here nothing is logged.
                if (popupData.DataId != -1)
                {
                    networkManager.ClanNetworkHandler.SendClanInviteReply(popupData.DataId, popupData.SenderID, HW_FRIEND_REPLY.REJECT);
                }
            }
                break;
            case PopupDataContainer.POPUP_TYPE.POPUP_DUEL:
            {
                networkManager.PvpNetworkHandler.SendClientDuelReply((uint) popupData.SenderID, false);
                break;
            }
            case PopupDataContainer.POPUP_TYPE.POPUP_SELL_ITEM:
            case PopupDataContainer.POPUP_TYPE.POPUP_BUY_ITEM:
            {
                // Buy and sell share one cancel path keyed by SenderID.
                if (CGame.Ready && CGame.Instance.m_UI_Shop != null)
                {
                    CGame.Instance.m_UI_Shop.CancelActionOnItem(popupData.SenderID);
                }
                break;
            }
            case PopupDataContainer.POPUP_TYPE.POPUP_OPEN_MAIL:
            {
                // Clears the same two register flags as POPUP_REGISTER_ACCOUNT below, and neither
                // case requests shutdown.
                m_controller.m_openRegisterEmailAfter = false;
                m_controller.m_openOnRegisterAccount = false;
                break;
            }
            case PopupDataContainer.POPUP_TYPE.POPUP_REGISTER_ACCOUNT:
            {
                m_controller.m_openRegisterEmailAfter = false;
                m_controller.m_openOnRegisterAccount = false;
                break;
            }
            case PopupDataContainer.POPUP_TYPE.POPUP_RES_TO_ITEMSHOP:
            {
                RespawnPopup respawnPopup = CGame.GameHUD.CurrentRespawnPopup;
                if (respawnPopup != null)
                {
                    respawnPopup.gameObject.SetActive(true);
                }
                break;
            }
            case PopupDataContainer.POPUP_TYPE.POPUP_LEAVE_GAME:
            case PopupDataContainer.POPUP_TYPE.POPUP_SETTING_LEAVE_GAME:
            {
                // Declining also clears every pending leave prompt, so both variants disappear
                // together.
                RemovePopupType(PopupDataContainer.POPUP_TYPE.POPUP_LEAVE_GAME);
                RemovePopupType(PopupDataContainer.POPUP_TYPE.POPUP_SETTING_LEAVE_GAME);
                break;
            }
            case PopupDataContainer.POPUP_TYPE.POPUP_GRAPHICS_RESTART:
            {
                if (CGame.Ready)
                {
                    // In game the options page undoes the quality change. On the main menu the
                    // graphics panel is simply closed.
                    CGame.Instance.m_UI_GameOptionsPage.GraphicsQualityUnChanged();
                }
                else if (m_controller.m_uiMainMenu.m_optionsPage != null)
                {
                    m_controller.m_uiMainMenu.m_optionsPage.backOutOfGraphicsPanel();
                }
                break;
            }
            case PopupDataContainer.POPUP_TYPE.POPUP_UNMUTE_CHANNEL_SEND_MESSAGE:
            {
                if (CGame.Ready)
                {
                    // The held message is not sent. The text box is told to display again after
                    // return instead.
                    CGame.GameHUD.GetTextBox().SetDisplayAfterReturn(true);
                }
                break;
            }
            case PopupDataContainer.POPUP_TYPE.POPUP_CONFIRM_RES:
            {
                // Restores the respawn popup so the player can choose again, then drops any
                // pending resurrection confirmations.
                RespawnPopup respawnPopup = CGame.GameHUD.CurrentRespawnPopup;
                if (respawnPopup != null)
                {
                    respawnPopup.gameObject.SetActive(true);
                }
                RemovePopupType(PopupDataContainer.POPUP_TYPE.POPUP_CONFIRM_RES);
                break;
            }
        }
    }

    #endregion

    #region ICH_LayerMember

    /// <summary>
    /// Fixed priority the layer manager uses when deciding which member may take control.
    /// </summary>
    public CH_LayerManager.PriorityLevel LayerPriority { get { return CH_LayerManager.PriorityLevel.CommonPopup; } }
    public bool HasLayerControl { get { return m_hasLayerControl; } }

    /// <summary>
    /// Does not clear m_currentPopup. The popup is closed and re-queued at the front, Update clears
    /// the slot once Closed() is true, and the same object is shown again when control returns.
    /// </summary>
    public void LostLayerControl()
    {
        m_hasLayerControl = false;
        // A popup that has already finished closing is not re-queued, so an answered popup does
        // not come back.
        if (m_currentPopup != null && !m_currentPopup.PopupLink.Closed())
        {
            m_currentPopup.PopupLink.PrepareToClose();
            m_popups.Insert(0, m_currentPopup);
        }
    }

    public void TakeLayerControl()
    {
        m_hasLayerControl = true;
    }

    /// <summary>
    /// True while a popup is shown or queued, so the layer manager knows this member still has work
    /// to do.
    /// </summary>
    public bool StillRequiresControl()
    {
        if (m_currentPopup != null || m_popups.Count > 0)
        {
            return true;
        }

        return false;
    }

    #endregion

    #region Private Member Variables

    /// <summary>
    /// Assigned once in the constructor, which also registers this member with the manager.
    /// </summary>
    private CH_LayerManager m_layerManager = null;
    /// <summary>
    /// Set and cleared only through TakeLayerControl and LostLayerControl. Update reads it to skip
    /// asking for control twice.
    /// </summary>
    private bool m_hasLayerControl = false;
    private readonly IStringManager stringManager;

    #endregion
}




#region PopupDataContainer Class

/// <summary>
/// Adds three caller-supplied ids and a back reference to the HUD, so button presses can be routed
/// to the right action with their data.
/// </summary>
class ConfirmPopupDataContainer : PopupDataContainer
{
    private readonly int m_dataID;
    private readonly int m_senderID;
    private readonly int m_additionalId;

    /// <summary>
    /// Set at construction. The button handlers do nothing while it is null.
    /// </summary>
    private ConfirmPopup_HUD m_hudController;

    internal ConfirmPopupDataContainer(ConfirmPopup_HUD hudController, double startTime, double timeToLive, bool confirmOnly, string title, string mainText, POPUP_TYPE popupType, int senderID = -1,
                               int dataId = -1, int additionalId = -1) : 
        base(startTime, timeToLive, confirmOnly, title, mainText, popupType)
    {
        m_dataID = dataId;
        m_senderID = senderID;
        m_additionalId = additionalId;
        m_hudController = hudController;
    }

    internal int DataId
    {
        get { return m_dataID; }
    }

    internal int SenderID
    {
        get { return m_senderID; }
    }

    internal int AdditionalID
    {
        get { return m_additionalId; }
    }

    /// <summary>
    /// Stores the link through the base setter, then attaches this container's handlers. Setting
    /// null leaves nothing to wire, which is how Update and the removal methods detach a destroyed
    /// popup.
    /// </summary>
    internal override BasePopupContainer PopupLink
    {
        set
        {
            base.PopupLink = value;

            if (m_popupLink != null)
            {
                m_popupLink.PopupObject.CancelCallBack = PressedNo;
                m_popupLink.PopupObject.OkCallBack = PressedYes;
            }
        }
    }

    /// <summary>
    /// The GameObject argument is not used. The answer is resolved from this container's type and
    /// ids.
    /// </summary>
    void PressedNo(GameObject g)
    {
        if (m_hudController != null)
        {
            m_hudController.PopupReturnedNo(this);
        }
    }
    void PressedYes(GameObject g)
    {
        if (m_hudController != null)
        {
            m_hudController.PopupReturnedYes(this);
        }
    }

    /// <summary>
    /// Zero means no expiry. Otherwise expiry is strict: with StartTime 100 and TimeToLive 5, time
    /// 105 is not timed out but 105.01 is.
    /// </summary>
    internal bool hasTimedOut(double in_currentTime)
    {
        if (TimeToLive == 0)
        {       // does not expire
            return false;
        }

        if (in_currentTime > StartTime + TimeToLive)
        {
            return true;
        }
        else
        {
            return false;
        }
    }
}

#endregion
