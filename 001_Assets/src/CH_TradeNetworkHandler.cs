/*
 * Reads and writes the trade messages this client exchanges with the server over Lidgren.
 * ProcessTradeMessage reads a TRADE_MESSAGE code from each incoming trade packet and hands the
 * rest of the buffer to one handler. Each outgoing action (initiate, cancel, item or money change,
 * ready toggle, accept) builds a TradeMessage command and sends it reliable and ordered. The
 * handlers update the game singleton's trade UI, inventories, screen and pending flag slot 0.
 * m_lastTradeRequestCharacterID names the player in the latest request until the trade opens,
 * completes or is cancelled.
 */
using UnityEngine;
using System.Xml.Serialization;

using Lidgren.Network;

using Assets.Engine;
using Assets.Engine.Enums;
using Assets.Main;
using Assets.Main.HUD;

internal class CH_TradeNetworkHandler
{
    /// <summary>
    /// -1 means no outstanding trade request.
    /// </summary>
    internal int m_lastTradeRequestCharacterID = -1;

    /// <summary>
    /// Time of the last recorded request. initiateTrade refuses a non-reply request within 15
    /// seconds of it.
    /// </summary>
    internal double m_lastTradeRequestTime;

    /// <summary>
    /// Whether the last initiateTrade call answered another player's request rather than starting a
    /// new one.
    /// </summary>
    internal bool m_lastTradeWasReply;

    private const float HW_TRADE_TIME_OUT = 15f;

    private CController m_controller;

    private NetworkManager m_networkManager;

    internal CH_TradeNetworkHandler(CController controller, NetworkManager networkManager)
    {
        m_controller = controller;
        m_networkManager = networkManager;
    }

    internal void ProcessTradeMessage(NetIncomingMessage buffer)
    {
        // The code arrives as a variable-length int equal to the TRADE_MESSAGE member's position.
        // Reordering that enum therefore changes how every packet is read.
        CH_TradeNetworkHandler.TRADE_MESSAGE messageType = (TRADE_MESSAGE)buffer.ReadVariableInt32();

        switch (messageType)
        {
            case CH_TradeNetworkHandler.TRADE_MESSAGE.OtherInitiateTrade:
                this.ProcessOtherInitiateTrade(buffer);
                break;

            case CH_TradeNetworkHandler.TRADE_MESSAGE.OtherCancelTrade:
                processOtherCancelTrade(buffer);
                break;

            case CH_TradeNetworkHandler.TRADE_MESSAGE.TradeScreenUpdate:
                processTradeScreenUpdate(buffer);
                break;

            case CH_TradeNetworkHandler.TRADE_MESSAGE.OtherToggleTradeReadyButton:
                processOtherToggleTradeReadyButton(buffer);
                break;

            case CH_TradeNetworkHandler.TRADE_MESSAGE.TradeComplete:
                tradeComplete(buffer);
                break;
            case CH_TradeNetworkHandler.TRADE_MESSAGE.OpenTradeWindow:
                processOpenTradeWindow(buffer);
                break;
            default:
                // Unknown codes are only logged, and the rest of the buffer is left unread.
                CUtilities.logDebug("Encountered unhandled trade message " + messageType);
                break;
        }
    }

    /// <summary>
    /// Payload is a variable-int character ID, then a byte where 1 marks a reply. Both are read
    /// before anything else so the buffer is consumed. Unknown characters and replies only produce
    /// log lines. A fresh request adds a system chat line and a trade confirm popup for that
    /// character.
    /// </summary>
    internal void ProcessOtherInitiateTrade(NetIncomingMessage buffer)
    {
        int characterID = buffer.ReadVariableInt32();
        bool isReply = buffer.ReadByte() == 1;
        if (CGame.Instance != null)
        {
            CSocialPlayerCharacter socialPC = CGame.Instance.GetSocialPC(characterID);
            string characterName = string.Empty;
            if (socialPC == null)
            {
                CUtilities.logDebug("ProcessOtherInitiateTrade can't find char" + characterID);
                return;
            }

            characterName = CUtilities.GetNameNoPrefixes(socialPC.m_name);
            CUtilities.logDebug("receive initiate trade " + characterName + " id=" + characterID);

            if (isReply)
            {
                return;
            }

            string chatLine = characterName + " wants to trade";
            CGame.Instance.AddLine(chatLine, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0);
            m_controller.AddConfirmPopup(characterName, PopupDataContainer.POPUP_TYPE.POPUP_TRADE, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, characterID, 30);
        }
    }

    /// <summary>
    /// Returns false without sending when there is no game, or when a non-reply comes too soon. For
    /// example, if now is 20.0 and the stored time is 10.0, then 20 &lt; 25 and the request is
    /// refused. Replies skip this check.
    /// </summary>
    internal bool initiateTrade(int otherPlayerID, bool isReply)
    {
        if (CGame.Instance == null)
        {
            return false;
        }

        double now = m_controller.timeSinceAppStarted();
        if (now < m_lastTradeRequestTime + 15.0 && !isReply)
        {
            CGame.Instance.AddLine("Too many trade requests, please wait a moment", HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0);
            return false;
        }

        if (!isReply)
        {
            // Slot 0 of m_pending is the flag that every trade path in this class sets or clears.
            CGame.Instance.m_pending[0] = true;
            m_lastTradeRequestCharacterID = otherPlayerID;
            m_lastTradeRequestTime = NetTime.Now;
        }

        // These are recorded for replies as well, so a reply also restarts the 15-second window
        // for the next new request.
        m_lastTradeWasReply = isReply;
        m_lastTradeRequestCharacterID = otherPlayerID;
        m_lastTradeRequestTime = NetTime.Now;

        // Wire layout: the SelfInitiateTrade code, the other player's ID, then the reply flag as
        // byte 1 or 0.
        NetOutgoingMessage netOutgoingMessage = m_networkManager.createMessage(NetworkCommandType.TradeMessage);
        netOutgoingMessage.WriteVariableInt32((int)TRADE_MESSAGE.SelfInitiateTrade);
        netOutgoingMessage.WriteVariableInt32(otherPlayerID);
        if (isReply)
        {
            netOutgoingMessage.Write((byte)1);
        }
        else
        {
            netOutgoingMessage.Write((byte)0);
        }

        m_controller.m_networkManager.m_client.SendMessage(netOutgoingMessage, NetDeliveryMethod.ReliableOrdered);

        return true;
    }

    /// <summary>
    /// Tells the server to cancel the trade with otherPlayerID. It changes no local state.
    /// </summary>
    internal void cancelTrade(int otherPlayerID)
    {
        NetOutgoingMessage netOutgoingMessage = m_networkManager.createMessage(NetworkCommandType.TradeMessage);
        netOutgoingMessage.WriteVariableInt32((int)TRADE_MESSAGE.SelfCancelTrade);
        netOutgoingMessage.WriteVariableInt32(otherPlayerID);
        m_controller.m_networkManager.m_client.SendMessage(netOutgoingMessage, NetDeliveryMethod.ReliableOrdered);
    }

    /// <summary>
    /// Runs when the other side cancels. It ends the local player's pending request with that
    /// character and forgets them as the last request partner. It closes any open trade window back
    /// to the game screen and clears pending slot 0.
    /// </summary>
    internal void processOtherCancelTrade(NetIncomingMessage buffer)
    {
        int characterID = buffer.ReadVariableInt32();

        if (CGame.Instance != null)
        {
            if (CGame.Instance.GetPlayer() != null)
            {
                CGame.Instance.GetPlayer().EndPendingRequest(1, characterID);
            }

            CSocialPlayerCharacter basicPC = CGame.Instance.getBasicPC(characterID);
            if (basicPC != null)
            {
                if (m_lastTradeRequestCharacterID == characterID)
                {
                    m_lastTradeRequestCharacterID = -1;
                }
            }

            if (m_lastTradeRequestCharacterID == characterID)
            {
                m_lastTradeRequestCharacterID = -1;
            }

            // The next screen is set to Game before the trade UI is destroyed.
            if (CGame.Instance.m_UI_Trade != null)
            {
                CGame.Instance.setNextScreen(CGame.GameScreen.Game);
                CGame.Instance.m_UI_Trade.destroy();
            }

            CGame.Instance.m_pending[0] = false;
        }
    }

    /// <summary>
    /// Payload is one byte: 0 means the other player cleared ready, and any other value means
    /// ready. The byte is read even without a trade UI. Pending slot 0 follows the remote ready
    /// state.
    /// </summary>
    internal void processOtherToggleTradeReadyButton(NetIncomingMessage buffer)
    {
        var readyByte = (char)buffer.ReadByte();
        if (CGame.Instance != null && CGame.Instance.m_UI_Trade != null)
        {
            if (readyByte == '\0')
            {
                CGame.Instance.m_UI_Trade.m_remoteReady = false;
                CGame.Instance.m_UI_Trade.refreshCheckbox();
                CGame.Instance.m_pending[0] = false;
            }
            else
            {
                CGame.Instance.m_UI_Trade.m_remoteReady = true;
                CGame.Instance.m_UI_Trade.refreshCheckbox();
                CGame.Instance.m_pending[0] = true;
            }
        }
    }

    /// <summary>
    /// Payload: a status byte, then a reply string only when the status is Failure. Three
    /// inventories with money follow in fixed order: the player's inventory, the local offer, then
    /// the remote offer. Without a trade UI all three are still read, into null, so nothing is left
    /// unread.
    /// </summary>
    internal void processTradeScreenUpdate(NetIncomingMessage buffer)
    {
        var networkCommandStatus = (NetworkCommandStatus)buffer.ReadByte();
        if (networkCommandStatus == NetworkCommandStatus.NetworkCommandStatus_Failure)
        {
            m_networkManager.m_currentNetworkCommandReplyString = buffer.ReadString();
            m_networkManager.updateStatus(m_networkManager.m_currentNetworkCommandReplyString);
        }

        if (CGame.Instance != null && CGame.Instance.m_UI_Trade != null)
        {
            m_networkManager.readInventoryWithMoney(buffer, CGame.Instance.m_playersInvent);
            m_networkManager.readInventoryWithMoney(buffer, CGame.Instance.m_UI_Trade.m_localTrade);
            m_networkManager.readInventoryWithMoney(buffer, CGame.Instance.m_UI_Trade.m_remoteTrade);
            CGame.Instance.m_UI_Trade.layout();
            // Any change to the offers clears both ready checkboxes locally, so both sides have to
            // mark ready again.
            CGame.Instance.m_UI_Trade.m_localReady = false;
            CGame.Instance.m_UI_Trade.m_remoteReady = false;
            CGame.Instance.m_UI_Trade.refreshCheckbox();
        }
        else
        {
            m_networkManager.readInventoryWithMoney(buffer, null);
            m_networkManager.readInventoryWithMoney(buffer, null);
            m_networkManager.readInventoryWithMoney(buffer, null);
        }

        // The status is stored only after all three inventories have been read.
        m_networkManager.m_currentCommandStatus = networkCommandStatus;
    }

    /// <summary>
    /// Payload is the partner's character ID. If that character is not known locally, a cancel is
    /// sent instead of opening the window. Otherwise the HUD is closed, the trade screen queued and
    /// the pending request ended. The partner's server ID is then stored on the game, and on the
    /// trade UI if it already exists.
    /// </summary>
    internal void processOpenTradeWindow(NetIncomingMessage buffer)
    {
        int characterID = buffer.ReadVariableInt32();
        if (CGame.Instance != null)
        {
            CSocialPlayerCharacter socialPC = CGame.Instance.GetSocialPC(characterID);
            if (socialPC == null)
            {
                cancelTrade(characterID);
                return;
            }

            CGame.GameHUD.ChangeScreen(Assets.Main.HUD.GameHUD.HUDScreen.None);
            CGame.Instance.setNextScreen(CGame.GameScreen.Trade);
            m_lastTradeRequestCharacterID = -1;
            if (CGame.Instance.GetPlayer() != null)
            {
                CGame.Instance.GetPlayer().EndPendingRequest(1, characterID);
            }

            if (CGame.Instance.m_UI_Trade != null)
            {
                CGame.Instance.m_UI_Trade.SetTradingCharacterID(socialPC.m_serverID);
            }

            CGame.Instance.m_tradeCharacterID = socialPC.m_serverID;
        }
    }

    /// <summary>
    /// After the SelfUpdateTradeSlot code, byte 0 marks an item change; sendTradeMoney writes 1 for
    /// coins. Next comes 1 to put the item into the trade or 0 to take it back, then the template
    /// ID, server ID and quantity as variable ints.
    /// </summary>
    internal void sendTradeItem(bool transferToTrade, int template_id, int server_id, int quantity)
    {
        NetOutgoingMessage netOutgoingMessage = m_networkManager.createMessage(NetworkCommandType.TradeMessage);
        netOutgoingMessage.WriteVariableInt32((int)TRADE_MESSAGE.SelfUpdateTradeSlot);
        netOutgoingMessage.Write((byte)0);
        if (transferToTrade)
        {
            netOutgoingMessage.Write((byte)1);
        }
        else
        {
            netOutgoingMessage.Write((byte)0);
        }

        netOutgoingMessage.WriteVariableInt32(template_id);
        netOutgoingMessage.WriteVariableInt32(server_id);
        netOutgoingMessage.WriteVariableInt32(quantity);
        m_networkManager.m_client.SendMessage(netOutgoingMessage, NetDeliveryMethod.ReliableOrdered);
    }

    /// <summary>
    /// Byte 1 picks the money form of the slot update, and the coin amount follows as a variable
    /// int.
    /// </summary>
    internal void sendTradeMoney(int coins)
    {
        NetOutgoingMessage netOutgoingMessage = m_networkManager.createMessage(NetworkCommandType.TradeMessage);
        netOutgoingMessage.WriteVariableInt32((int)TRADE_MESSAGE.SelfUpdateTradeSlot);
        netOutgoingMessage.Write((byte)1);
        netOutgoingMessage.WriteVariableInt32(coins);
        m_networkManager.m_client.SendMessage(netOutgoingMessage, NetDeliveryMethod.ReliableOrdered);
    }

    /// <summary>
    /// Uses the same three-inventory layout as processTradeScreenUpdate but has no leading status
    /// byte. It returns to the game screen and clears both stored partner IDs only when a trade UI
    /// exists; otherwise it just reads the data into null.
    /// </summary>
    internal void tradeComplete(NetIncomingMessage buffer)
    {
        if (CGame.Instance != null && CGame.Instance.m_UI_Trade != null)
        {
            m_networkManager.readInventoryWithMoney(buffer, CGame.Instance.m_playersInvent);
            m_networkManager.readInventoryWithMoney(buffer, CGame.Instance.m_UI_Trade.m_localTrade);
            m_networkManager.readInventoryWithMoney(buffer, CGame.Instance.m_UI_Trade.m_remoteTrade);
            CGame.Instance.setNextScreen(CGame.GameScreen.Game);
            CGame.Instance.AddLine("Trade Complete", HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0);
            m_lastTradeRequestCharacterID = -1;
            CGame.Instance.m_tradeCharacterID = -1;
        }
        else
        {
            m_networkManager.readInventoryWithMoney(buffer, null);
            m_networkManager.readInventoryWithMoney(buffer, null);
            m_networkManager.readInventoryWithMoney(buffer, null);
        }
    }

    /// <summary>
    /// Sends 1 or 0 for the local ready state. It then sets pending slot 0 to the opposite, so
    /// readying up clears it and un-readying sets it.
    /// </summary>
    internal void toggleTradeReady(bool tradeReady)
    {
        NetOutgoingMessage netOutgoingMessage = m_networkManager.createMessage(NetworkCommandType.TradeMessage);
        netOutgoingMessage.WriteVariableInt32((int)TRADE_MESSAGE.SelfToggleTradeReadyButton);
        if (tradeReady)
        {
            netOutgoingMessage.Write((byte)1);
        }
        else
        {
            netOutgoingMessage.Write((byte)0);
        }

        m_networkManager.m_client.SendMessage(netOutgoingMessage, NetDeliveryMethod.ReliableOrdered);
        if (CGame.Instance != null)
        {
            CGame.Instance.m_pending[0] = !tradeReady;
        }
    }

    /// <summary>
    /// Sends ClientAcceptTrade with the requesting character's ID, with no local state change.
    /// </summary>
    internal void SendTradeAcceptMessage(int characterID)
    {
        NetOutgoingMessage netOutgoingMessage = m_networkManager.createMessage(NetworkCommandType.TradeMessage);
        netOutgoingMessage.WriteVariableInt32((int)TRADE_MESSAGE.ClientAcceptTrade);
        netOutgoingMessage.WriteVariableInt32(characterID);
        m_networkManager.m_client.SendMessage(netOutgoingMessage, NetDeliveryMethod.ReliableOrdered);
    }

    /// <summary>
    /// Members travel as variable ints, so their order must match the server's. In this class the
    /// Self* members and ClientAcceptTrade are only sent, and the others are only received.
    /// </summary>
    private enum TRADE_MESSAGE
    {
        SelfInitiateTrade,
        OtherInitiateTrade,
        SelfCancelTrade,
        OtherCancelTrade,
        SelfUpdateTradeSlot,
        TradeScreenUpdate,
        SelfToggleTradeReadyButton,
        OtherToggleTradeReadyButton,
        TradeComplete,
        ClientAcceptTrade,
        OpenTradeWindow
    }
}
