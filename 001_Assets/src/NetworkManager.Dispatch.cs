/*
 * Routes each incoming server message to the code that handles it. processCommand reads the
 * command ID and switches on it, then passes the same buffer to a per-command method or to a
 * feature handler object such as trade, party, clan, shop, mail or the token vendor. Each reader
 * continues from where the previous read stopped, so its field order must match what the server
 * wrote. Login, general chat and the zoning-complete marker are handled inline. The file also
 * holds small request senders that build a message with createMessage and send it
 * reliable-ordered, next to the readers their replies arrive at. Login, level-up and quest
 * completion also update shared state such as m_currentCommandStatus, the saved login settings and
 * the game singleton's player data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;

using Lidgren.Network;
using UnityEngine;

using Assets.Engine.Enums;
using MainMenu = Assets.Engine.Enums.MainMenu;
using Random = System.Random;

public partial class NetworkManager {

	/// <summary>
	/// A command ID that matches no case is dropped silently and the rest of its payload is never
	/// read.
	/// </summary>
	private void processCommand( NetIncomingMessage msg )
	{		
		// The command ID is sent as a variable-length unsigned int. Every handler below starts
		// reading right after it and must not read it again, as the "command id is read" notes in
		// later readers say.
		NetworkCommandType incomingCommand = (NetworkCommandType)msg.ReadVariableUInt32();
		switch(incomingCommand)
		{
			case NetworkCommandType.LoginReply:
			{
				// The status byte decides the rest of the layout. Accepted carries a session ID
				// and then an email-flag byte. Rejected carries a reason string and then a
				// back-out byte.
				NetworkCommandStatus status = (NetworkCommandStatus)msg.ReadByte();
				if(status == 	NetworkCommandStatus.Accepted )
				{
					m_loggedIn=true;
					m_sessionID = msg.ReadUInt32();
					Char validEmail = (Char) msg.ReadByte();
					if( m_controller != null )
					{
						// A zero byte means no registered email, and any other value means one is
						// registered.
						bool hasValidEmail = ( validEmail == '\0') ? false : true;
						m_controller.setEmailRegistered(hasValidEmail);
					}
					
					// Unless the connect was made with the continue action, login goes to
					// character select when the current world reports at least one character, and
					// to character creation otherwise.
					if(m_PostConnectAction != POST_CONNECT_ACTION.PCON_ACT_CONTINUE)
					{
						if(m_currentWorld != null && m_currentWorld.m_numCharacters > 0)
						{
							m_controller.ScreenController.StartCharacterSelect();
							
						}else
						{
							m_controller.ScreenController.StartCharacterCreate();
						}
					}

					// When the last login was not a guest login but a guest pass is still saved,
					// the server is told to clear that guest account and the local pass is wiped,
					// so the guest credential is not kept alongside a real account.
					if (m_controller.m_settings.GetLastLoginType() != (int)Assets.Engine.Enums.ACCOUNT_TYPE.AT_GUEST && !string.IsNullOrEmpty(m_controller.m_settings.GetGuestPass()) )
					{
						SendClearGuestAccount(m_controller.m_settings.GetGuestPass());
						//no longer a guest account, so clear the pass
						m_controller.m_settings.SetGuestPass(string.Empty);						
					}                    
					
					// For guest logins the stored guest pass is the identifier reported with the
					// login event; otherwise the saved user name is used.
					string userName = (m_controller.m_settings.GetLastLoginType() == (int)Assets.Engine.Enums.ACCOUNT_TYPE.AT_GUEST) ? m_controller.m_settings.GetGuestPass() : m_controller.m_settings.GetLastLoginUserName();
					MobileAppTracker.LoginEvent(Application.platform, m_controller.m_deviceID, userName);
				}
				else if (status == NetworkCommandStatus.Rejected )
				{
					// The reason string is kept in m_currentNetworkCommandReplyString for later
					// readers and shown through updateStatus before the connection is dropped.
					m_currentNetworkCommandReplyString = msg.ReadString();
					updateStatus(m_currentNetworkCommandReplyString);
					disconnect();
					// After a rejection both readiness flags are cleared along with the
					// disconnect.
					m_readyToConnect = false;
					m_readyToLogin = false;
					
					// The back-out byte equal to 1 forces a return to world select. A reason text
					// containing "Patch" forces it too, even when the byte is 0.
					bool badVersionNeedsToBackOut = msg.ReadByte() == 1;
					if(m_currentNetworkCommandReplyString.Contains("Patch"))
					{
						badVersionNeedsToBackOut = true;
					}
					
					// Branches are checked in order. A forced back-out sets the state and starts
					// world select. Already being on the WorldSelect page only sets the state.
					// With no saved guest pass the user goes to the sign-in page. Otherwise the
					// saved credentials are wiped, the type is reset to guest, and the main menu
					// opens.
					if(badVersionNeedsToBackOut)
					{
						//unsupported client, get access to the world select screen:
						SetConnectionState(NetworkConnectionStatus.CS_NeedWorldSelect );
						m_controller.startWorldSelect();
					}else if(m_controller.m_uiMainMenu != null && m_controller.m_uiMainMenu.GetPageType() == MainMenu.SIGNIN_PAGES.WorldSelect)
					{
						//just return to the world select screen and let them choose another server maybe?
						SetConnectionState(NetworkConnectionStatus.CS_NeedWorldSelect);
					}else if (string.IsNullOrEmpty(m_controller.m_settings.GetGuestPass()))
					{
						m_controller.startMenuPage(MainMenu.SIGNIN_PAGES.SignIn);
					}else
					{
						//failed login with guest account, just clear all login stuff and go to main menu
						m_controller.m_settings.SetLastLoginPassword(string.Empty);
						m_controller.m_settings.SetLastLoginUserName(string.Empty);
						m_controller.m_settings.SetLastLoginType((int)Assets.Engine.Enums.ACCOUNT_TYPE.AT_GUEST);
						m_controller.startMenuPage(MainMenu.SIGNIN_PAGES.MainMenu);
					}
				}
				// The status is recorded for both outcomes. Any status other than Accepted or
				// Rejected is only recorded here.
				m_currentCommandStatus = status;
				break;
			}
			case NetworkCommandType.CreateAccountReply:
			{			
				processCreateAccountReply(msg);
				break;
			}
			case NetworkCommandType.RequestCharacterListReply:
			{
				processCharacterListReply(msg);
				break;
			}
			case NetworkCommandType.CreateCharacterReply:
			{
				ProcessCreateCharacterReply(msg);
				break;
			}
			case NetworkCommandType.AccountOptionsChange:
			{
				processAccountOptionsReply(msg);
				break;
			}
			case NetworkCommandType.AccountOptionsChangeConnected:
			{
				processAccountOptionsReplyConnected(msg);
				break;
			}
			
			case NetworkCommandType.StartGameReply:
			{
				processStartGameReply(msg);
				break;
			}
			case NetworkCommandType.DeleteCharacterReply:
			{
				processDeleteCharacterReply(msg);
				break;
			}
			case NetworkCommandType.CharacterPlayingEmote:
			{
				processCharacterPlayingEmote(msg);
				break;
			}
			case NetworkCommandType.BatchZoneMonsterUpdate:
			{
				processBatchMonsterUpdate(msg);
				break;
			}
			case NetworkCommandType.mobPatrolUpdate:
			{
				processMobPatrolUpdate(msg);
				break;
			}
		
			case NetworkCommandType.ZoneLagList:
			{
				processLagList(msg);
				break;
			}			
			case NetworkCommandType.StatsUpdate:
			{
				processStatsUpdate(msg);
				break;
			}
			case NetworkCommandType.AttackState:
			{
				processAttackState(msg);
				break;
			}
			case NetworkCommandType.LearnAbilityReply:
			{
				processLearnAbilityReply(msg);
				break;
			}
			case NetworkCommandType.CombatDamageMessage:
			{
				processCombatDamageMessage(msg);
				break;
			}
			case NetworkCommandType.WonCombat:
			{
				processWonCombat(msg);
				break;
			}
			case NetworkCommandType.NewEntitiesOfInterest:
			{
				processNewEntitiesOfInterest(msg);
				break;
			}
			case NetworkCommandType.EntityCombatStateChanged:
			{
				processEntityCombatStateChanged(msg);
				break;
			}
			
			case NetworkCommandType.ZoneMonsterDisappeared:
			{
				processZoneMonsterDisappeared(msg);
				break;
			}
			case NetworkCommandType.ZoneMonsterAppeared:
			{
				processZoneMonsterAppeared(msg);
				break;
			}
			case NetworkCommandType.LevelUp:
			{
				processLevelUp(msg);
				break;
			}
			case NetworkCommandType.GeneralChat:
			{
				// Chat layout: channel as a variable int, sender name, message text, then a server
				// message ID, all passed on to the controller's chat log.
				HW_CHAT_BOX_CHANNEL mode = (HW_CHAT_BOX_CHANNEL)msg.ReadVariableInt32();
				String from = msg.ReadString();
								
				String messg = msg.ReadString();
				String messgWithName = messg;
				int serverMessageId = msg.ReadVariableInt32();
				
				m_controller.AddLine(from, messgWithName, mode, serverMessageId);
				
				updateStatus(messgWithName);
				// For an incoming whisper while a game instance exists, the sender becomes the
				// conversation panel's last whisper target.
				if(mode == HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_WHISPER_INCOMING && CGame.Instance != null)
				{
					CGame.GameHUD.m_SwitchHud.m_playerToPlayerConversation.SetLastWhisper(from);
				}
				break;
			}
			case NetworkCommandType.ItemSpawns:
			{
				processItemSpawns(msg);
				break;
			}
			case NetworkCommandType.ItemDespawn:
			{
				processItemDespawn(msg);
				break;
			}
			case NetworkCommandType.ItemRespawn:
			{
				processItemRespawn(msg);
				break;
			}
			case NetworkCommandType.PickupItemReply:
			{
				processPickupItemReply(msg);
				break;
			}
			case NetworkCommandType.AbilityUpdate:
			{
				processAbilityUpdate(msg);
				break;
			}
			case NetworkCommandType.InventoryItemSwapReply:
			{
				processItemSwapReply(msg);
				break;
			}
			case NetworkCommandType.EquipItemReply:
			{
				processEquipItemReply(msg);
				break;
			}
			case NetworkCommandType.DeleteItemReply:
			{
				processDeleteItemReply(msg);
				break;
			}
			case NetworkCommandType.UseItemReply:
			{
				processUseItemReply(msg);
				break;
			}
			case NetworkCommandType.SkillInterrupted:
			{
				processSkillInterruptedMessage(msg);
				break;
			}
			case NetworkCommandType.FriendList:
			{
				readFriendListFromMessage(msg);
				break;
			}
			case NetworkCommandType.EnteringNewZoneUpdate:
			{
				processEnteringNewZone(msg);
				break;
			}
			case NetworkCommandType.CharacterZoningIn:
			{
				processCharacterAddedToZone(msg);
				break;
			}
			case NetworkCommandType.CharacterZoningOut:
			{
				processCharacterRemovedFromZone(msg);
				break;
			}
			case NetworkCommandType.BatchZonePositionUpdate:
			{
				processBatchZonePositionUpdate(msg);
				break;
			}
			case NetworkCommandType.CorrectPlayerPosition:
			{
				processCorrectPlayerPosition(msg);
				break;
			}
			case NetworkCommandType.BuySkillReply:
			{
				ProcessBuySkillReplyMessage(msg);
				break;
			}
			case NetworkCommandType.SkillListUpdate:
			{
				processSkillListUpdateMessage(msg);
				break;
			}
			case NetworkCommandType.SkillUpdate:
			{
				processSkillUpdate(msg);
				break;
			}
			case NetworkCommandType.AreaBattleUpdate:
			{
				ProcessAreaBattleUpdate(msg);
				break;
			}
			case NetworkCommandType.PermBuffUpdate:
			{
				processPermanentBuffs(msg);
				break;
			}
			case NetworkCommandType.AppearanceOnlyUpdate:
			{
				processBasicAppearanceUpdate(msg);
				break;
			}
			case NetworkCommandType.PlayerHateList:
			{
				processHateList(msg);
				break;
			}
			case NetworkCommandType.PVPMessage:
			{
				m_pvpNetworkHandler.processPVPMessage(msg);
				break;
			}
			case NetworkCommandType.CombatEntityLocked:
			{
				ProcessTargetLockInfo(msg);
				break;
			}
			case NetworkCommandType.TradeMessage:
			{
				m_tradeNetworkHandler.ProcessTradeMessage(msg);
				break;
			}
			case NetworkCommandType.ServerFriendRequest:
			{
				m_friendNetworkHandler.ProcessServerFriendRequest(msg);
				break;
			}
			case NetworkCommandType.ServerFriendReply:
			{
				m_friendNetworkHandler.ProcessFriendReply(msg);
				break;
			}
			case NetworkCommandType.BaseStats:
			{
				readBaseStats(msg);
				break;
			}
			case NetworkCommandType.InventoryUpdate:
			{
				processInventoryUpdate(msg);
				break;
			}
			case NetworkCommandType.PartyMessage:
			{
				m_partyNetworkHandler.processPartyMessage(msg);
				break;
			}
			case NetworkCommandType.ClanMessage:
			{
				m_clanNetworkHandler.ProcessClanMessage(msg);
				break;
			}
			case NetworkCommandType.ReplaceItem:
			{
				processReplaceItem(msg);
				break;
			}
			case NetworkCommandType.PlayerSpawnPointDiscovered:
			{
				processPlayerSpawnPointDiscovered(msg);
				break;
			}
			case NetworkCommandType.BankingMessageReply:
			{
				processBankMessageReply(msg);
				break;
			}
			case NetworkCommandType.QuestStartReply:
			{
				processQuestStartReply(msg);
				break;
			}
			case NetworkCommandType.QuestStageProgressReply:
			{
				processQuestStageProgressReply(msg);
				break;
			}
			case NetworkCommandType.QuestCompleteReply:
			{
				processQuestCompleteReply(msg);
				break;
			}
			case NetworkCommandType.RequestShopReply:
			{
				m_shopNetworkHandler.ProcessShopRequestReply(msg);
				break;
			}
			case NetworkCommandType.ItemShop:
			{
				m_itemShopNetworkHandler.processItemShopMessage(msg);
				break;
			}
			case NetworkCommandType.PlayerAppearanceUpdate:
			{
				processAppearanceUpdate(msg);
				break;
			}
			case Assets.Engine.Enums.NetworkCommandType.LeaderBoardUpdate:
			{
				processLeaderBoardUpdate(msg);
				break;
			}
			case Assets.Engine.Enums.NetworkCommandType.AchievementUpdate:
			{
				processUpdateAchievementUpdate(msg);
				break;
			}
			case Assets.Engine.Enums.NetworkCommandType.BlockedList:
			{
				this.ReadBlockedList(msg);
				break;
			}
			case Assets.Engine.Enums.NetworkCommandType.RespawnPlayer:
			{
				processPlayerRespawn(msg);
				break;
			}

			case Assets.Engine.Enums.NetworkCommandType.SupportRequestReply:
			{
				processSupportRequestReply(msg);
				break;
			}
			case Assets.Engine.Enums.NetworkCommandType.StatusEffectUpdate:
			{
				this.ProcessCharacterStatusChanged(msg);
				break;
			}
			case Assets.Engine.Enums.NetworkCommandType.OthersStatusEffect:
			{
				this.ProcessOthersStatusEffectUpdate(msg);
				break;
			}
			case Assets.Engine.Enums.NetworkCommandType.ServerHUDUpdate:
			{
				this.ProcessHudUpdate(msg);
				break;
			}
			case Assets.Engine.Enums.NetworkCommandType.MailMessage:
			{
				m_mailNetworkHandler.ProcessMailMessage(msg);
				break;	
			}
			case Assets.Engine.Enums.NetworkCommandType.EntityChangedDirection:
			{
				this.ProcessEntityChangedDirection(msg);
				break;
			}
			case Assets.Engine.Enums.NetworkCommandType.QuestRefreshMessage:
			{
				processQuestRefreshMessage(msg);
				break;	
			}
			case Assets.Engine.Enums.NetworkCommandType.GameDataMessage:
			{
				this.ProcessGameDataMessage(msg);
				break;
			}
			case Assets.Engine.Enums.NetworkCommandType.InGamePopup:
			{
				this.ProcessInGamePopup(msg);
				break;
			}
			case Assets.Engine.Enums.NetworkCommandType.OpenWebPage:
			{
				this.ProcessOpenWebPage(msg);
				break;
			}
			case Assets.Engine.Enums.NetworkCommandType.SettingsMessage:
			{
				this.ProcessSettingInfo(msg);
				break;	
			}
			case Assets.Engine.Enums.NetworkCommandType.PlaySound:
			{
				this.ProcessPlaySound(msg);
				break;
			}
			case Assets.Engine.Enums.NetworkCommandType.ShowPlayerHelp:
			{
				this.ProcessShowPlayerHelp(msg);
				break;	
			}
			case Assets.Engine.Enums.NetworkCommandType.PlatinumBundleInfo:
			{
				this.ProcessPlatinumBundleInfo(msg);
				break;	
			}
			case Assets.Engine.Enums.NetworkCommandType.PlatinumConfirmation:
			{
				this.ProcessPlatinumConfirmation(msg);
				break;	
			}
			case Assets.Engine.Enums.NetworkCommandType.OpenGuiPage:
			{
				this.ProcessOpenGuiPage(msg);
				break;	
			}
			case Assets.Engine.Enums.NetworkCommandType.OpenOffersPage:
			{
				this.ProcessOfferMessage(msg);
				break;	
			}
			case Assets.Engine.Enums.NetworkCommandType.AttemptPremiumPurchase:
			{
				this.ProcessAttemptPremiumPurchase(msg);
				break;	
			}
			case Assets.Engine.Enums.NetworkCommandType.Tutorial:
			{
				this.ProcessTutorialMessage(msg);
				break;	
			}
			case Assets.Engine.Enums.NetworkCommandType.AllZoningMessagesSent:
			{
				// The zone only counts as loaded if both the mob and player load queues are empty
				// when this marker arrives. If either still has entries, this case leaves the
				// cameras and loading screen as they are.
				if (CGame.Instance.m_mobsToLoad.Count==0 && CGame.Instance.m_playersToLoad.Count==0)
				{
					//If all mobs and player's have loaded, re-enable cameras
					CGame.Instance.enableCameras(true, true);
					// Setting these two flags tells the controller to remove the loading screen
					// and marks zone loading as done.
					this.m_controller.DestroyLoadingScreenRequired = true;
					CGame.Instance.ZoneLoadingComplete = true;
				}					
				break;	
			}
			case Assets.Engine.Enums.NetworkCommandType.RateUsPopup:
			{
				this.ProcessRateUs(msg);
				break;	
			}
			case Assets.Engine.Enums.NetworkCommandType.SigilsCount:
			{
				this.processSigilCountsMessage(msg);
				break;	
			}
			case Assets.Engine.Enums.NetworkCommandType.RequestSpecialOffers:
			{
				this.processSpecialOffers(msg);
				break;	
			}
			case Assets.Engine.Enums.NetworkCommandType.RequestAccurateQuestData:
			{
				this.processAccurateQuestData(msg);
				break;	
			}
			case Assets.Engine.Enums.NetworkCommandType.PreviewQuestRewards:
			{
				this.processQuestRewardPreviewMessage(msg);
				break;	
			}
			case Assets.Engine.Enums.NetworkCommandType.OfferwallPopup:
			{
				this.ProcessOfferwallPopup();
				break;	
			}
			case Assets.Engine.Enums.NetworkCommandType.ServerDebugMessage:
			{
                this.m_controller.ServerDebugMessage(msg);
				break;	
			}
			case Assets.Engine.Enums.NetworkCommandType.RecServerDynamicData:
			{
				this.RecServerDynamicDataMessage(msg);
				break;
			}

			case Assets.Engine.Enums.NetworkCommandType.TokenVendorMessage:
			{
                this.TokenVendorNetworkHandler.ProcessMessage(msg);
				break;
			}
		}
	}

    /// <summary>
    /// Sends only the command ID. The server answers with a SigilsCount message, which
    /// processCommand routes to processSigilCountsMessage.
    /// </summary>
    public void requestSigilCounts()
    {
        NetOutgoingMessage msg = createMessage(Assets.Engine.Enums.NetworkCommandType.SigilsCount);
        m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);  
    }

    public void processSigilCountsMessage (NetIncomingMessage buffer)
    {
        //comamnd id is read
        int numSigilsOfEnergy = buffer.ReadVariableInt32();
        // Energy is read before health. Both values are read even when there is no player, and are
        // simply not stored in that case.
        int numSigilsOfHealth = buffer.ReadVariableInt32();
        if (CGame.Instance.GetPlayer() != null)
        {
            CGame.Instance.GetPlayer().CharacterData.CharacterDetails.SigilsOfEnergy = numSigilsOfEnergy;
            CGame.Instance.GetPlayer().CharacterData.CharacterDetails.SigilsOfHealth = numSigilsOfHealth;
        }
    }

    public void processSpecialOffers(NetIncomingMessage buffer)
    {
        //comamnd id is read
        int numSpecialOffers = buffer.ReadVariableInt32();
        // The count of active offers is logged and stored on the player's character details.
        Debug.Log("Active offers: " + numSpecialOffers);
        CGame.Instance.GetPlayer().CharacterData.CharacterDetails.specialOffers = numSpecialOffers;
    }

    public void requestAccurateQuestData()
    {
        NetOutgoingMessage msg = createMessage(Assets.Engine.Enums.NetworkCommandType.RequestAccurateQuestData);
        m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
    }

    public void requestDeleteQuest(int quest_id)
    {
        NetOutgoingMessage msg = createMessage(Assets.Engine.Enums.NetworkCommandType.DeleteQuest);
        // The quest ID is written with Write(int), a fixed 32-bit field, not a variable-length
        // one.
        msg.Write(quest_id);
        m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
    }

    public void requestOffers()
    {
        NetOutgoingMessage msg = createMessage(Assets.Engine.Enums.NetworkCommandType.RequestSpecialOffers);
        m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
    }

    /// <summary>
    /// Layout: quest count, then for each quest its ID and stage count, then a stage ID and a
    /// completion sum for each stage. Example: two quests with 3 and 1 stages give 2, id, 3,
    /// (s,c)×3, id, 1, (s,c).
    /// </summary>
    public void processAccurateQuestData(NetIncomingMessage buffer)
    {
        //comamnd id is read
        int nQuests = buffer.ReadVariableInt32();

        for (int i = 0; i < nQuests; i++)
        {
            int questId = buffer.ReadVariableInt32();
            Quest q = m_controller.m_game.m_quests.GetQuest(questId);
            int nStages = buffer.ReadVariableInt32();
            for (int j = 0; j < nStages; j++)
            {
                int stageId = buffer.ReadVariableInt32();
                // Stage IDs are expected to equal their position. A mismatch is only logged, and
                // the sum is still applied by position j.
                if(stageId != j)
                    Debug.Log ("Error mismatch in NetworkManager.processAccurateQuestData."+ "questId."+ questId + " stageId." + j);
                
                int completionSum = buffer.ReadVariableInt32();

                // Stages the local quest does not have are still read and then skipped, which
                // keeps the buffer aligned. For example, 4 server stages against 3 local ones
                // leave the fourth pair unused.
                if(q.stages.Count <= j)
                    continue;

                q.stages.ElementAt(j).m_completionSum = completionSum;
            }
        }

        // The quest page is refreshed once, after every quest has been applied.
        if(CGame.Instance.m_UI_QuestPage != null)
            CGame.Instance.m_UI_QuestPage.UpdateQuestDetailsWithAccurateData();
    }

    public void processQuestRewardPreviewMessage(NetIncomingMessage buffer)
    {
        bool fromQuestLog = buffer.ReadBoolean();
        int quest_id = buffer.ReadVariableInt32();

        // The flag echoed back from requestQuestRewardPreview chooses the destination, and that UI
        // reads the rest of the buffer. If it came from the quest log and no quest page exists,
        // the remaining bytes are left unread.
        if(fromQuestLog)
        {
            if(CGame.Instance.m_UI_QuestPage != null)
                CGame.Instance.m_UI_QuestPage.UpdateQuestRewardPreview(buffer, quest_id);
        } else
        {
            Assets.Main.GUIHelper.QuestRewardPreview qrp = m_controller.m_game.conversationHUD.m_pnlQuestPreviewObject.GetComponent<Assets.Main.GUIHelper.QuestRewardPreview>();
            // The preview panel is activated before it is filled from the buffer.
            m_controller.m_game.conversationHUD.m_pnlQuestPreviewObject.SetActive(true);
            qrp.fillDetailsFromBuffer(buffer, quest_id);
        }
    }

    public void requestQuestRewardPreview(int quest_id, bool fromQuestLog)
    {
        NetOutgoingMessage msg = createMessage(Assets.Engine.Enums.NetworkCommandType.PreviewQuestRewards);
        // The flag is written before the quest ID, the same order the reply reader reads them
        // back.
        msg.Write(fromQuestLog);
        msg.Write(quest_id);
        m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
    }

    public void ProcessOfferwallPopup()
    {
        // This message carries no payload. The popup prefab is loaded from Resources,
        // instantiated, parented to the HUD camera and scaled uniformly by the controller's UI
        // scaling factor.
        GameObject offerwall_obj = (GameObject)Resources.Load("Prefabs/OfferwallPopup");
        GameObject offerGameObj =  (GameObject)GameObject.Instantiate(offerwall_obj);
        offerGameObj.transform.parent = CGame.GameHUD.m_HudCamera.transform;  
        offerGameObj.transform.localScale = new Vector3(CController.m_uiScaling, CController.m_uiScaling , CController.m_uiScaling) ;
    }

	private void processLevelUp(NetIncomingMessage buffer)
	{
		int newLevel = buffer.ReadVariableInt32();
		// The quest list that follows the level is read before any game-state checks, so the
		// buffer is consumed even when there is no player.
		getAvailableQuests(buffer);
		
		if (CGame.Instance != null && CGame.ThePlayer!=null)
		{
			CCharacterData playerData = CGame.Instance.GetPlayer().CharacterData;
			// The level arrives as a signed variable int and is stored as uint on the player's
			// data.
			playerData.m_level = (uint)newLevel;
		}
		
		if(CGame.Instance != null && CGame.ThePlayer != null)
		{
            CCharacterData playerData = CGame.Instance.GetPlayer().CharacterData;
		    // Players below level 10 get the menu, stats and skills buttons highlighted.
		    if (this.m_controller.m_game.GetPlayer().GetLevel() < 10)
            {
                //flash up the menu element							
                CGame.GameHUD.m_HudCamera.GetComponentInChildren<GUIHighlightElements>().flash_menu = true;	
				CGame.GameHUD.m_HudCamera.GetComponentInChildren<GUIHighlightElements>().flash_stats = true;
                CGame.GameHUD.m_HudCamera.GetComponentInChildren<GUIHighlightElements>().flash_skills = true;
            }
			
            CGame.GameHUD.m_notifications.CreateNotification(Assets.Main.HUD.HUDNotificationType.Levelup, "Level Up!", "Congratulations, you are now level " + newLevel, null, null);
			String levelUpString = "Congratulations, you are level " + newLevel + ". \nSkillpoints and attribute points have increased."; 
            CGame.Instance.AddLine(levelUpString, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0, true);
            CGame.GameHUD.bLevelUpClicked = false;
			// The notification, chat line and reset of bLevelUpClicked all happen before the
			// player's own LevelUp call.
			CGame.ThePlayer.LevelUp();

			//---Posting to FB---
			if(this.m_controller.m_facebookSettings != null)
			{
				// A post is made only when the Facebook settings exist and level posting is
				// enabled. The tweet below also needs a Twitter controller.
				if(this.m_controller.m_facebookSettings.GetPostLevel() == true)
				{
					string postMessage = playerData.GetName() + " just gained level " + newLevel + " in Celtic Heroes! Free 3D MMO for iPhone, iPod and iPad. http://www.tinyurl.com/66evqaa";
					this.m_controller.m_facebookSettings.Post(postMessage);
				}
			}
			
			//---Tweeting---
			if(this.m_controller.m_settings != null)
			{
				if(this.m_controller.m_settings.GetTweetLevel() == true)
				{
					string tweetMessage = playerData.GetName() + " just gained level " + newLevel + " in #CelticHeroes Free 3D MMO for iPhone, iPod and iPad. tinyurl.com/66evqaa";
					TwitterController tc = this.m_controller.m_twitterController;
					if(tc != null)
					{
						tc.postTweet(tweetMessage, SOCIAL_NETWORKING_POST_TYPE.SNPT_LEVEL, newLevel);
					}
				}
			}

			// Reaching exactly level 5 sends a tracking event. Here a saved guest pass wins as the
			// identifier, whereas login picks by login type.
			if (newLevel == 5)
			{
				string userName = !string.IsNullOrEmpty(this.m_controller.GetSettings().GetGuestPass()) ? this.m_controller.GetSettings().GetGuestPass() : this.m_controller.GetSettings().GetLastLoginUserName();
				MobileAppTracker.LevelUpEvent(Application.platform, this.m_controller.m_deviceID, userName);
			}
		}
	}

    /// <summary>
    /// Returns the connection's average round-trip time while it is connected, and 0 when there is
    /// no connection or it is in any other state.
    /// </summary>
    public double GetLag()
    {
        if (this.m_connection == null)
            return 0;

        if (this.m_connection.Status == NetConnectionStatus.Connected)
            return this.m_connection.AverageRoundtripTime;
        else
            return 0;
    }

	/// <summary>
	/// Rebuilds the blocked list. The Blocked flag is first removed from every current entry in the
	/// global social list and the list is emptied, then the server's entries are read.
	/// </summary>
	private void ReadBlockedList(NetIncomingMessage msg)
	{

		List<CSocialPlayerCharacter> toFillIn=null;
		if (CGame.Instance!=null)
		{
			CGame.Instance.SocialListsUpdated();
			toFillIn = CGame.Instance.GetBlockedList();
			for(int x=0; x< toFillIn.Count;x++)
			{

				//Flag the persons name in the main list by removing the flag from the list.
				removeFromGlobalSocialList(toFillIn[x],CSocialPlayerCharacter.Flags.Blocked);
			}
			toFillIn.Clear();
			
		}

		
		// Layout: a name count, then an ID and name for each entry. Without a game instance the
		// entries are still read, to consume the message, but are not stored.
		int numNames = msg.ReadVariableInt32();
		for(int x=0;x<numNames;x++)
		{
			int id = msg.ReadVariableInt32();
			String name = msg.ReadString();
			if (toFillIn!=null)
			{
				CSocialPlayerCharacter newCharacter  = new CSocialPlayerCharacter();
				newCharacter.m_serverID = id;
				newCharacter.m_name = name;
				newCharacter.Blocked=true;	
				// Each new entry is added to the global social list with the Blocked flag, and the
				// local object is appended to the blocked list.
				CSocialPlayerCharacter addedCharacterReference = this.addToGlobalSocialList(newCharacter,CSocialPlayerCharacter.Flags.Blocked);
				
				toFillIn.Add(newCharacter);
				CUtilities.logDebug("added "+name+" to Blocked List");
			}
		}		
	}
				
	/// <summary>
	/// A Rejected reply carries only a reason string. An accepted one carries the quest ID, XP
	/// gained, total player XP as a float, gold, two ignored ints, the item count and pairs, then
	/// the inventory with money, then the available quests.
	/// </summary>
	private void processQuestCompleteReply(NetIncomingMessage buffer)
	{
		NetworkCommandStatus status = (NetworkCommandStatus)buffer.ReadByte();
		if(status == NetworkCommandStatus.Rejected)
		{
			m_currentNetworkCommandReplyString = buffer.ReadString();
			updateStatus(m_currentNetworkCommandReplyString);
		}else
		{
			// Finally, farewell, young quest.
			int questID = buffer.ReadVariableInt32();
			int xpAmount = buffer.ReadVariableInt32();
			float playerXP = buffer.ReadFloat();
			int goldAmount = buffer.ReadVariableInt32();
			// These two values are read and discarded so the following fields stay aligned.
			buffer.ReadVariableInt32();
			buffer.ReadVariableInt32();
			int totalItems = buffer.ReadVariableInt32();
			List<int> itemIDGained = new List<int>();
			List<int> numItemsGained = new List<int>();
			
			for(int i = 0; i < totalItems; ++i)
			{
				int currentItemId = buffer.ReadVariableInt32();
				itemIDGained.Add(currentItemId);
				int currentNumber = buffer.ReadVariableInt32();
				numItemsGained.Add(currentNumber);
			}

			if(CGame.Instance != null)
			{
                CGame.Instance.m_lastSelectedQuest = questID;

				CGame.Instance.m_quests.ActuallyCompleteQuest(questID);
				// The player's experience is set to the server's total, not increased by xpAmount.
				CGame.ThePlayer.CharacterData.CharacterDetails.SetExperience(playerXP);

				// Completing this one quest ID sends a tutorial-complete tracking event, with the
				// guest pass preferred as the identifier.
				if(questID == 1304)
				{
					string userName = !string.IsNullOrEmpty(this.m_controller.GetSettings().GetGuestPass()) ? this.m_controller.GetSettings().GetGuestPass() : this.m_controller.GetSettings().GetLastLoginUserName();
					MobileAppTracker.TutorialCompleteEvent(Application.platform, this.m_controller.m_deviceID, userName);
				}
                CPlayableCharacter player = CGame.ThePlayer;
                if (player != null)
                {
                    // The tutorial manager re-checks what it requires after the quest state
                    // changes.
                    player.TutorialManager.RecheckRequired();
                }
			}

			//	------------------------------------------------ Work out the Quest Complete messages
			StringBuilder resultString = new StringBuilder();
			// Builds the chat line. Example: 150 XP, 20 gold, items Sword×1 and Arrow×3 give
			// "Quest Complete - Name. Experience gained: 150. Gold won: 20. Item found: 1 Sword, 3
			// Arrows".
			string questName = CGame.Instance.GetQuestHolder().GetQuestName(questID);
			resultString.Append("Quest Complete - " + questName);

			string xpAndGoldSentence = string.Empty;

			if (xpAmount>0)
			{
				resultString.Append ( ". Experience gained: " + xpAmount) ;
				// The notification sentence for the example above is "150 XP  20 gold", or empty
				// when both amounts are 0.
				xpAndGoldSentence = xpAndGoldSentence + xpAmount + " XP  ";
			}

			if (goldAmount > 0)
			{
				resultString.Append(". Gold won: "  + goldAmount);
				xpAndGoldSentence = xpAndGoldSentence + goldAmount + " gold";
			}

            List<string> iconNames = new List<string>();
            List<string> itemstrings = new List<string>();
			for(int x=0;x<totalItems;x++)
			{
				int itemID = itemIDGained[x];
				int itemNum = numItemsGained[x];
				
				CItemTemplate itemTemplate = m_controller.m_masterItemsManager.GetItemTemplateForID(itemID);
				if (itemTemplate != null)
				{
					string itemName = itemTemplate.getName();
					// The heading is chosen by list index, not by whether an earlier item was
					// printed. Items with no template are left out of both the chat line and the
					// notification.
					if(x > 0)
					{
						if(itemNum == 1)
						{
							resultString.Append( ", " + itemNum + " " + itemName);
						}else
						{
							resultString.Append( ", " + itemNum + " " + itemName  + "s");	
						}
					}else
					{
						if(itemNum == 1)
						{
							resultString.Append(". Item found: " + itemNum + " " + itemName);
						}else
						{							
							resultString.Append(". Items found: " + itemNum + " " + itemName  + "s");	
						}
						
					}
					
					// Players below level 10 get the menu and inventory buttons highlighted for
					// each item shown.
					if (this.m_controller.m_game.GetPlayer().GetLevel() < 10)
                    {
                        //flash up the menu element							
                        CGame.GameHUD.m_HudCamera.GetComponentInChildren<GUIHighlightElements>().flash_menu = true;	
                        CGame.GameHUD.m_HudCamera.GetComponentInChildren<GUIHighlightElements>().flash_inventory = true;
                    }

                    string itemicon = itemTemplate.getIconImage(CGame.ThePlayer.GetGender());
                    // In the notification a single item shows its bare name. A count of 2 or more
                    // is prefixed and gets a plain "s", such as "3 Arrows".
                    if (itemNum < 2)
                    {
                        iconNames.Add(itemicon);
                        itemstrings.Add(itemName);
                    }
                    else
                    {
                        iconNames.Add(itemicon);
                        itemstrings.Add(itemNum + " " + itemName + "s");
                    }
				}
			}
            CGame.GameHUD.m_notifications.CreateNotification(Assets.Main.HUD.HUDNotificationType.QuestComplete, questName, "Completed: " + xpAndGoldSentence, itemstrings, iconNames);
            CGame.Instance.AddLine(resultString.ToString(), HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_BATTLE, 0, true);
			//	------------------------------------------------ End Quest Complete messages
			
			if(CGame.Instance != null)
			{
				// The inventory section is read even without a game instance, with null as the
				// target, so the following quest list stays aligned.
				readInventoryWithMoney(buffer, CGame.Instance.m_playersInvent);
			}else
			{
				readInventoryWithMoney(buffer, null);
			}
			
			getAvailableQuests(buffer);
			
			// The bounty board is told about the completion last, after the inventory and quest
			// list have been read.
			BountyBoard.NotifiedQuestCompleted(questID);
		}
		
		// The status is recorded, and mob connections are refreshed for both accepted and rejected
		// replies.
		m_currentCommandStatus = status;
		
		if(CGame.Instance != null)
		{
			CGame.Instance.updateConnectionsForMobs();
		}
	}
}
