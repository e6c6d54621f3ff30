/*
 * Applies the server's zone, quest, skill, item and mob messages to the client, and builds a few
 * outgoing requests. Each process method reads fields from a Lidgren incoming message in the fixed
 * wire order. It applies them to the CGame singleton only when that instance exists, and most
 * methods still read the remaining fields without it so the buffer is fully consumed. The reply
 * handlers record their outcome in m_currentCommandStatus, and on failure put the server's reason
 * in m_currentNetworkCommandReplyString and pass it to updateStatus. getAvailableQuests is a
 * shared reader used at quest start, zone entry and quest refresh. The send methods build a
 * message with createMessage and send it ReliableOrdered through m_client.
 */
using UnityEngine;
using Lidgren.Network;
using System;
using System.Runtime;
using Assets.Engine.Enums;
using Assets.Main.HUD;

public partial class NetworkManager{
	
	/// <summary>
	/// Reads a status byte; on success reads progressType, questID and stageIndex. A progressType
	/// of zero or less carries metric progress, where a negative value also acknowledges an
	/// uncompleted stage; a positive value completes the stage. An optional inventory block
	/// follows.
	/// </summary>
	private void processQuestStageProgressReply(NetIncomingMessage buffer)
	{
		NetworkCommandStatus status = (NetworkCommandStatus)buffer.ReadByte();
		if(status == NetworkCommandStatus.FAIL)
		{
			// Unlike the other reply handlers, this one clears the reason string again right after
			// showing it.
			m_currentNetworkCommandReplyString = buffer.ReadString();
			updateStatus(m_currentNetworkCommandReplyString);
			m_currentNetworkCommandReplyString = string.Empty;
		}else
		{
			//success!
			int progressType = buffer.ReadVariableInt32();
			int questID = buffer.ReadVariableInt32();
			int stageIndex = buffer.ReadVariableInt32();
			// Metric-specific fields are read only for the three metric types below; for any other
			// metric type, the next value read is the available-quest field.
			if(progressType <= 0)
			{
				int questMetricTypeProgressed = buffer.ReadVariableInt32();
				// quest stays null without a game instance, but the following reads still run so
				// the buffer stays aligned for the fields after them.
				Quest quest = null;
			    if(CGame.Instance != null)
			    {
			       quest = CGame.Instance.m_quests.GetQuest(questID);
			    }
                
                if (questMetricTypeProgressed == (int)QuestMetricType.COLLECT_QUEST_ITEM 
                ||  questMetricTypeProgressed == (int)QuestMetricType.COLLECT_ITEM_ATTACHED){
			
					// The identifier is read to keep the buffer in step; only the remaining count
					// is shown in chat and stored on the stage.
					int questItemTempid = buffer.ReadVariableInt32();
					int remaining = buffer.ReadVariableInt32();
					if (CGame.Instance != null && quest != null)
					{
						CGame.Instance.AddLine(quest.m_QuestTemplate.questName + ": " + remaining + " remaining",
		                                              HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0,false);
						// stageIndex indexes quest.stages directly, so it must be within that
						// quest's stage range.
						quest.stages[stageIndex].m_remaining = remaining;
					}

			    }else if (questMetricTypeProgressed == (int)QuestMetricType.KILL_MOB)
                {
					int targetmobType = buffer.ReadVariableInt32();
					int remaining = buffer.ReadVariableInt32();	
					if (CGame.Instance != null && quest != null)
				   {
						CGame.Instance.AddLine(quest.m_QuestTemplate.questName + ": " + remaining + " remaining",
		                                              HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0,false);
						quest.stages[stageIndex].m_remaining = remaining;
				   }
			     }else if (questMetricTypeProgressed == (int)QuestMetricType.KILL_BOSS)
			     {
		         	int questMobId = buffer.ReadVariableInt32();
		         	int remaining = buffer.ReadVariableInt32();
			        if (CGame.Instance != null && quest != null)
				    {
						CGame.Instance.AddLine(quest.m_QuestTemplate.questName + ": " + remaining + " remaining",
		                                              HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0,false);
						quest.stages[stageIndex].m_remaining = remaining;
				    }
			     }
				// This value is read for progressType zero and negative alike, but it is applied
				// only when progressType is negative.
				int availableQuests = buffer.ReadVariableInt32();
				//ack an uncomplete
				if(progressType < 0 && CGame.Instance != null)
				{
					// An uncomplete first marks the stage unavailable and then undoes its
					// completion.
					CGame.Instance.m_quests.MakeQuestStageUnavailable(questID,availableQuests);
					CGame.Instance.m_quests.ActuallyUncompleteStage(questID,stageIndex);
				}
			}else
			{
				// A value of -1 or less means no stage is to be opened. For example,
				// availableQuest = 2 opens stage 2 of questID before stageIndex is marked
				// complete.
				int availableQuest = buffer.ReadVariableInt32(); 
				//complete
				if(CGame.Instance != null)
			    {
			       CGame.Instance.m_lastSelectedQuest = questID;
			       if(availableQuest > -1){
			         CGame.Instance.m_quests.MakeQuestStageAvailable(questID,availableQuest);
			       }
			       CGame.Instance.m_quests.ActuallyCompleteStage(questID,stageIndex);
			         
					// The tutorial recheck runs after the completion, so it sees the updated quest
					// state.
					CPlayableCharacter player = CGame.ThePlayer;
					if(player != null)
						player.TutorialManager.RecheckRequired();
			    }
			}
			//read inventory
			byte readItems = buffer.ReadByte();
			// A flag of 1 means an inventory-with-money block follows. With no game instance it is
			// read into null so that the block is still consumed.
			if(readItems == 1)
			{
			   if(CGame.Instance != null)
			   {
				   readInventoryWithMoney(buffer,CGame.Instance.m_playersInvent);
			   }
				else
			   {
				   readInventoryWithMoney(buffer,null); 
			   }
			}
		}
		// Recorded for both outcomes, after all fields of the reply have been read.
		m_currentCommandStatus = status;
		if(CGame.Instance != null){
			CGame.Instance.updateConnectionsForMobs();
		}
	}
	/// <summary>
	/// Both branches read the same layout: status, then either a reason string or the quest ID, a
	/// stage count, a done/active byte pair per stage, and the two available-quest lists. Without a
	/// game instance, the values are read and dropped.
	/// </summary>
	private void processQuestStartReply(NetIncomingMessage buffer){
		if(CGame.Instance != null)
		{
			NetworkCommandStatus status = (NetworkCommandStatus)buffer.ReadByte();
			if(status == NetworkCommandStatus.FAIL)
			{
				m_currentNetworkCommandReplyString = buffer.ReadString();
				updateStatus(m_currentNetworkCommandReplyString);
			}else
			{
				//success
				int questAccepted = buffer.ReadVariableInt32();
				Quest quest = null;
		
				if(CGame.Instance != null)
				{
				    CPlayableCharacter player = CGame.ThePlayer;
				   if(player != null)
					player.TutorialManager.RecheckRequired();
					CGame.Instance.m_lastSelectedQuest = questAccepted;
					quest = CGame.Instance.m_quests.ActuallyAddQuest(questAccepted);
			
				}
				int numberStages = buffer.ReadVariableInt32();
				// Stage flags are matched to quest.stages by wire order, so numberStages must not
				// exceed the quest's stage count; a byte of 1 means true.
				for(int i = 0; i < numberStages; i++)
				{
					bool sDone = (buffer.ReadByte()==(byte)1);
					bool sActive = (buffer.ReadByte()==(byte)1);
					if(quest != null)
					{
						quest.stages[i].bActive = sActive;
						quest.stages[i].bTaskDone = sDone;
					}
				}
				getAvailableQuests(buffer);
				// BountyBoard is notified only after the available-quest lists have been
				// refreshed.
				BountyBoard.NotifiedQuestStarted(questAccepted);
			}
			m_currentCommandStatus = status;
			// Runs on both failure and success while a game instance exists.
			CGame.Instance.updateConnectionsForMobs();
		}else{
			NetworkCommandStatus status = (NetworkCommandStatus)buffer.ReadByte();
			if(status == NetworkCommandStatus.FAIL)
			{
				m_currentNetworkCommandReplyString = buffer.ReadString();
				updateStatus(m_currentNetworkCommandReplyString);
			}else
			{
				//success
				int questAccepted = buffer.ReadVariableInt32();
				int numberStages = buffer.ReadVariableInt32();
				for(int i = 0; i < numberStages; i++)
				{
					bool sDone = (buffer.ReadByte()==(byte)1);
					bool sActive = (buffer.ReadByte()==(byte)1);
				}
				getAvailableQuests(buffer);
				
			}
			m_currentCommandStatus = status;
		}
	}
	
	/// <summary>
	/// Reads entity type, ID and lock status together, before any lookup, so the message is
	/// consumed even when no entity is found.
	/// </summary>
	private void ProcessTargetLockInfo(NetIncomingMessage buffer){
		
		int entityType = buffer.ReadVariableInt32();
	    int entityID = buffer.ReadVariableInt32();
	    int lockedStatus = buffer.ReadVariableInt32();
		
	    if (CGame.Instance != null){
                CBasicNPC target = null;
          
	       if(entityType == (int)HW_COMBAT_TARGET_TYPE.MOB)
	       {		     
		    // For a mob, the status is stored on the basic NPC and, when its full mob data is
		    // loaded, on that data too.
		    target = CGame.Instance.GetBasicNPC(entityID); 
			   if (target != null){
				target.m_lockedStatus = lockedStatus;
	            if (target.m_mobData != null)
		        {
		            CNonPlayerCharacter m = target.m_mobData; 
		            m.SetLockStatus(lockedStatus);
		        }
		       }
	       }else if( entityType == (int)HW_COMBAT_TARGET_TYPE.PLAYER)
	       {		     
		      CBasicPC player = CGame.Instance.getBasicPC(entityID);
	       }
	    }
	}	
	
	/// <summary>
	/// Rebuilds the player's hate list from scratch: it clears the list, then adds each ID from a
	/// count-prefixed list of unsigned IDs cast to int.
	/// </summary>
	private void processHateList(NetIncomingMessage msg)
	{
		if(CGame.Instance != null && (CGame.Instance.GetPlayer() != null))
		{
			CGame.Instance.GetPlayer().ClearHateList(); 
		}
		// The IDs are read even without a player, so the whole list is consumed.
		int hateCount = msg.ReadVariableInt32();
		for(int i = 0; i < hateCount; i++)
		{
			int targetsHate = (int)msg.ReadVariableUInt32();
			if(CGame.Instance != null && (CGame.Instance.GetPlayer() != null))
			{
				CGame.Instance.GetPlayer().AddToHateList(targetsHate);
			}
		}
	}
	/// <summary>
	/// rechargeTime is the recharge still remaining on the server. The skill's timeout is set to
	/// the current time minus the time already elapsed. For example, a full recharge of 10 with 4
	/// remaining gives fcurremt = 6 and a timeout of now - 6.
	/// </summary>
	private void processSkillInterruptedMessage(NetIncomingMessage buffer){
		      
		
		  int skillID = buffer.ReadVariableInt32();
		  float rechargeTime = buffer.ReadFloat();
		
	      // Both fields are read before this return, so nothing is left unread when no game
	      // exists.
	      if (CGame.Instance == null){
		      return;
	      }
			
	      CPlayableCharacter player =null;
	
	      player = CGame.Instance.GetPlayer();
	
		  
	      if (player != null)
	      {
		    // A queued next skill that matches the interrupted one is dropped, so it does not fire
		    // after the interrupt.
		    if (player.GetNextSkill() == skillID)
		    {
			  player.SetNextSkill(-1);
                 player.SetNextSkillTarget(null);   
		    }
            
              player.SkillInterrupted(skillID);
		  
		    CSkill skill = player.getSkillForID(skillID);
            if (skill != null)
		    {
                   
                string skillInterruptedString = skill.GetTemplate().m_name + " Interrupted";
                CGame.Instance.AddLine(skillInterruptedString, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 6,false);		  
			  //this is actually the recharge time
			  float fFullrechargeTime = (float)skill.GetTemplateLevel(false).m_rechargeTime;
			
			  float fcurremt = fFullrechargeTime - rechargeTime;
			
			  skill.SetTimeout(m_controller.SystemcurrentTimeSeconds() - fcurremt);
			  skill.m_state = CSkill.SKILL_STATE.SKILL_STATE_CHARGE;
              skill.SetIsProcessing(false);
					
			  // With no recharge remaining, the skill goes straight to ready with a zero timeout,
			  // and the HUD button is told of the ready state.
			  if (rechargeTime <= 0)
			  {
					skill.m_state = CSkill.SKILL_STATE.SKILL_STATE_READY;
				  skill.SetTimeout(0);
					GameHUD hud = CGame.GameHUD;
					if(hud != null)
					  hud.m_skillButtons.StartSkillProcess(skill,CSkill.SKILL_STATE.SKILL_STATE_READY);
			  }
			}
		}
	}
		
	/// <summary>
	/// Reads skill ID, new level and remaining recharge time, then applies the same timeout
	/// arithmetic as the interrupt handler. Here the level is set first.
	/// </summary>
	private void processSkillUpdate(NetIncomingMessage buffer){
		int skillID = buffer.ReadVariableInt32();
		int newLevel = buffer.ReadVariableInt32();
		float rechargeTime = buffer.ReadFloat();
		
	      if (CGame.Instance == null){
		return;
	      }
        CPlayableCharacter player =null;
	
	      player = CGame.Instance.GetPlayer();
	
	      if (player != null)
	      {
		
		// Unlike the interrupt handler, the queued next skill is discarded only when the recharge
		// has already finished.
		if (player.GetNextSkill() == skillID)
		  if (rechargeTime <= 0){   
		      
        CUtilities.logDebug("processSkillUpdate - next skill discarded nextSkill was " + player.GetNextSkill());
              player.SetNextSkill(-1);
	          player.SetNextSkillTarget(null);   
		  }

		CSkill skill = player.getSkillForID(skillID);
      
      if (skill != null)
		  {
            skill.SetLevel(newLevel);
			  //this is actually the recharge time
			  float fFullrechargeTime = (float)skill.GetTemplateLevel(false).m_rechargeTime;
			
			  float fcurremt = fFullrechargeTime - rechargeTime;
			
			// The logged timeSinceCast is the same full-minus-remaining value held in fcurremt.
			CUtilities.logDebug("processSkillUpdate - update for skill " + skillID 
			                    + ",rechargeTime=" + fFullrechargeTime.ToString("F3")
			                    + ",timeSinceCast=" 
			                    + (fFullrechargeTime - rechargeTime)
			                            .ToString("F3"));
			  skill.SetTimeout(m_controller.SystemcurrentTimeSeconds() - fcurremt);
				  skill.SetIsProcessing(false);
			  skill.m_state = CSkill.SKILL_STATE.SKILL_STATE_CHARGE;
					
			  if (rechargeTime <= 0)
			  {
					skill.m_state = CSkill.SKILL_STATE.SKILL_STATE_READY;
				  skill.SetTimeout(0);
					GameHUD hud = CGame.GameHUD;
					if(hud != null)
					  hud.m_skillButtons.StartSkillProcess(skill,CSkill.SKILL_STATE.SKILL_STATE_READY);
			  }
			
		  }else{
            CUtilities.logDebug("processSkillUpdate - unable to find player skill " + skillID);
          }
	      }
	      // The skill page is refreshed whenever a game instance exists, even when no player or
	      // skill was found.
	      CGame.Instance.RefreshSkillPage(true, false);	
	}
	
	
	/// <summary>
	/// Skill points come before the skill list in the message, so they must be read first;
	/// readSkillList consumes the list before the HUD page is rebuilt.
	/// </summary>
	private void processSkillListUpdateMessage(NetIncomingMessage msg)
	{
        CUtilities.logDebug("processSkillsListupdate");
		int skillPoints = msg.ReadVariableInt32();
		//cool get updated skillpoints
		if(CGame.Instance != null)
		{
			// Assumes GetPlayer() returns a player whenever a game instance exists.
			CGame.Instance.GetPlayer().CharacterData.CharacterDetails.m_skillPoints = skillPoints;
		}
		readSkillList(msg);
		
		if(CGame.Instance != null)
		{
		        CGame.GameHUD.m_skillButtons.buildCurrentHudPage();	
		}
	}

	/// <summary>
	/// Reads player ID, zone ID, position and y angle. bFoundZoneLastTick is set before the
	/// correction is applied.
	/// </summary>
	private void processCorrectPlayerPosition(NetIncomingMessage buffer){
		int playerID = (int)buffer.ReadVariableUInt32();
		int zoneID = buffer.ReadVariableInt32();
		
		Vector3 pos;
		pos.x = buffer.ReadFloat();
		pos.y = buffer.ReadFloat();
		pos.z = buffer.ReadFloat();
        CUtilities.logDebug("pcpp new pos=" + pos);
		float yAngle = buffer.ReadFloat();
		if(CGame.Instance != null)
		{
			CGame.Instance.bFoundZoneLastTick = true; 
			CGame.Instance.CorrectPlayerData(playerID,pos,yAngle,zoneID);
		}
	}

	
	/// <summary>
	/// Timestamps are shifted by HW_NETWORK_TIME_TIME_ROLLBACK before interpolation uses them. Each
	/// client entry carries an ID, position, y angle and a flying byte.
	/// </summary>
	private void processBatchZonePositionUpdate(NetIncomingMessage buffer){
		
		double timestamp = buffer.ReadDouble() + HW_NETWORK_TIME_TIME_ROLLBACK;
		int playerID = -1;
		Vector3 pos;
		Vector2 direction = new Vector2(0,1);
		float yAngle = 0;
		COtherPlayerCharacter target = null;
		
        // Every known player is marked invisible first; only those present in this batch are made
        // visible again below, so players missing from the batch end up hidden.
        if (CGame.Instance != null){
             for (int z = 0; z < CGame.Instance.m_basicPCs.Count; z++)
             {
                 CGame.Instance.m_basicPCs[z].m_visible = false;
             }
        }
            
		
		int numClients = buffer.ReadVariableInt32();
		for(int i=0; i < numClients; i++){
			playerID = (int)buffer.ReadVariableUInt32();
			
			pos.x = buffer.ReadFloat();
			pos.y = buffer.ReadFloat();
			pos.z = buffer.ReadFloat();
			
			yAngle = buffer.ReadFloat();				
			
			// The 2D heading takes the x and z of the 3D direction derived from the y angle.
			Vector3 v = CUtilities.GetDirectionFromYAngle(yAngle);
			direction.x = v.x;
			direction.y = v.z;

			bool isFlying = buffer.ReadByte() == (byte)1? true : false;
											
            // The local player's own entry is read but skipped.
            if (CGame.Instance != null && CGame.Instance.GetPlayer().CharacterData.m_ServerCharacter_id != playerID)
            {
	            CBasicPC p = CGame.Instance.getBasicPC(playerID);
	
	            if (p != null)
	            {
		            p.m_position = pos;
		            p.m_direction = yAngle;
		            p.m_visible = true;
                }
                else
                {
                    CUtilities.logDebug("couldn't find player %d" + playerID);
                }
				// Requires the character for another player's ID to be a COtherPlayerCharacter;
				// any other type makes the cast throw.
				target = (COtherPlayerCharacter)CGame.Instance.GetCharacterForID(playerID);
	
				if (target == null)
				{
					// A full character is created lazily, only within 50 units (squared distance
					// under 2500) and after the zone has loaded. For example, a distance of 40
					// gives 1600 and creates one, while 60 gives 3600 and does not.
					if (p != null && (CGame.Instance.GetPlayer().GetPos() - pos).sqrMagnitude < 2500.0f 
                    && CGame.Instance.ZoneLoadingComplete)
					{
                        target = CGame.Instance.CreateOtherPlayerCharacter(p,CBGLoadingTask.Priority.Low); 
                        p.m_FullCharacter = target;
					}
				}
				
				if (target != null)
				{
					target.setDestination(pos,direction,isFlying,timestamp);
				}	
            }
	    }
	}

	private void processCharacterRemovedFromZone(NetIncomingMessage msg)
	{
		uint id = msg.ReadVariableUInt32();

		if (CGame.Instance != null){
		    CGame.Instance.RemoveOtherPlayerCharacter(id);
        }
	}

	/// <summary>
	/// Nothing is sent when no game instance exists.
	/// </summary>
	internal void SendEmoteMessage(int emoteID)
	{
		if(CGame.Instance != null){
			NetOutgoingMessage msg = createMessage(NetworkCommandType.CharacterPlayingEmote);
			msg.WriteVariableInt32(emoteID);
			m_client.SendMessage(msg,NetDeliveryMethod.ReliableOrdered);
		}
	}
	private void processCharacterPlayingEmote(NetIncomingMessage buffer)
	{
		// The character ID arrives unsigned and is cast to int for the lookup.
		int playingEmoteID = (int)buffer.ReadVariableUInt32();
		int emoteID =buffer.ReadVariableInt32();
		if(CGame.Instance != null){
			CCharacter target = CGame.Instance.GetCharacterForID(playingEmoteID);
			if(target != null)
			{
				target.PlayEmote(emoteID);
			}
		}
	}

	private void processCharacterAddedToZone(NetIncomingMessage msg)
	{	
		// The payload is constructed even without a game instance, which keeps the message fully
		// read.
		CBasicPC payload = new CBasicPC(msg);
		if(CGame.Instance != null){
		    CGame.Instance.AddOtherPlayerCharacter(payload,CBGLoadingTask.Priority.Low);
		}
	}
	
	/// <summary>
	/// The wire order is position, zone edition (sent as a float), the available-quest lists, a
	/// count of other-player payloads, and then the friend list. The reads must follow that order.
	/// </summary>
	private void processEnteringNewZone(NetIncomingMessage buffer){
		Vector3 pos;
		int zoneEdition = 0; 
		pos.x = buffer.ReadFloat();
	    pos.y = buffer.ReadFloat();
	    pos.z = buffer.ReadFloat();
		
        zoneEdition = (int)buffer.ReadFloat();
		if(CGame.Instance != null)
		{
            CPlayableCharacter player = CGame.ThePlayer;
			
		if(player != null)
		{
			player.SetPos(pos);
			player.TutorialManager.RecheckRequired();
		}
		}
		getAvailableQuests(buffer);
		//iterate the torn space
		int tornSpaceCount = (int)buffer.ReadVariableUInt32();
		for (int i = 0; i <tornSpaceCount; i++)
		{
            // Players already in the zone are added with Immediate priority, unlike later
            // arrivals, which use Low.
            CBasicPC payload = new CBasicPC(buffer);
			if(CGame.Instance != null)
			   CGame.Instance.AddOtherPlayerCharacter(payload,CBGLoadingTask.Priority.Immediate);
		}
		readFriendListFromMessage(buffer);
		
		if(CGame.Instance != null && CGame.GameHUD != null)
			CGame.GameHUD.m_skillButtons.buildCurrentHudPage();	
 	}
	
	/// <summary>
	/// Replaces both quest availability lists with two count-prefixed lists of quest IDs. The IDs
	/// are read even with no game instance, so callers can rely on the buffer being past both
	/// lists.
	/// </summary>
	private void getAvailableQuests(NetIncomingMessage buffer){
		QuestHolder quests = null;
		if(CGame.Instance != null)
		{
			// Assumes the quest holder exists whenever a game instance exists.
			quests= CGame.Instance.GetQuestHolder();
			quests.m_availableQuests.Clear();
			quests.m_notYetAvailableQuests.Clear();
		}
		int count = buffer.ReadVariableInt32();
		for(int i = 0; i < count; i++)
		{
			int questToAdd = buffer.ReadVariableInt32();
			if(quests != null)
			   quests.m_availableQuests.Add(questToAdd);
		}
		int count2 = buffer.ReadVariableInt32();
		for(int i = 0; i< count2; i++)
		{
			int questIdtoadd = buffer.ReadVariableInt32();
			if(quests != null)
			  quests.m_notYetAvailableQuests.Add(questIdtoadd);
		}
		if(CGame.Instance != null){
			CGame.Instance.updateConnectionsForMobs();
		}
	}
	/// <summary>
	/// The quest holder is rebuilt before the full quest list and the availability lists are read.
	/// </summary>
	private void processQuestRefreshMessage(NetIncomingMessage buffer){
		if(CGame.Instance != null)
			CGame.Instance.DestroyAndCreateQuestHolder();
		
		readFullQuestList(buffer);
		getAvailableQuests(buffer);
	}
	private void processItemDespawn(NetIncomingMessage buffer){
		int spawnID = buffer.ReadVariableInt32();
		if(CGame.Instance != null)
			CGame.Instance.despawnItem(spawnID);
 	}
	/// <summary>
	/// A respawn uses the same layout as a single entry of processItemSpawns.
	/// </summary>
	private void processItemRespawn(NetIncomingMessage buffer){
		int spawnID = buffer.ReadVariableInt32();
		int templateID = buffer.ReadVariableInt32();
		float x = buffer.ReadFloat();
		float y = buffer.ReadFloat();
		float z = buffer.ReadFloat();
		addItemSpawn(spawnID,templateID,x,y,z);
	}
	
	private void processPickupItemReply(NetIncomingMessage buffer)
	{
		NetworkCommandStatus status = (NetworkCommandStatus)buffer.ReadByte();
		if (status == NetworkCommandStatus.FAIL)
		{
			m_currentNetworkCommandReplyString = buffer.ReadString();
			updateStatus(m_currentNetworkCommandReplyString);
		}
		else
		{
			//success
			int templateId = buffer.ReadVariableInt32();
			int amount = buffer.ReadVariableInt32();
			if(CGame.Instance != null)
			{
				// When the template is unknown, the chat line is skipped, but the inventory is
				// still read.
				CItemTemplate template = m_controller.m_masterItemsManager.GetItemTemplateForID(templateId);
				if(template != null)
				{
					string msg = "Picked up " + amount + " " + template.getName();
					CGame.Instance.AddLine(msg,HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM,0,false);
				}
				
				readInventoryWithMoney(buffer,CGame.Instance.m_playersInvent);
			}else{
				readInventoryWithMoney(buffer,null);
			}
		}
		m_currentCommandStatus = status;
	}
	
	/// <summary>
	/// Each value is cast to uint before it is written, so a negative argument wraps: -1 is sent as
	/// 4294967295.
	/// </summary>
	internal void requestAttributeUpdate(int addStr, int addDex, int addSta, int addVit,int pointsRemaining)
	{
		NetOutgoingMessage msg = createMessage(NetworkCommandType.AttributesUpdate);
		msg.WriteVariableUInt32((uint)addStr);
		msg.WriteVariableUInt32((uint)addDex);
		msg.WriteVariableUInt32((uint)addSta);
		msg.WriteVariableUInt32((uint)addVit);
		msg.WriteVariableUInt32((uint)pointsRemaining);
		m_client.SendMessage(msg,NetDeliveryMethod.ReliableOrdered);
	}
	
	/// <summary>
	/// Reads a count followed by that many entries, each a spawn ID, a template ID and x, y, z.
	/// </summary>
	private void processItemSpawns(NetIncomingMessage buffer){
		int count = buffer.ReadVariableInt32();
		for(int i = 0; i < count; i++){
			int spawnID = buffer.ReadVariableInt32();
			int templateID = buffer.ReadVariableInt32();
			float x = buffer.ReadFloat();
			float y = buffer.ReadFloat();
			float z = buffer.ReadFloat();
			addItemSpawn(spawnID,templateID,x,y,z);
		}
	}
	/// <summary>
	/// When the template is unknown, an error report is sent and no item is spawned; otherwise the
	/// item is spawned only when a game instance exists.
	/// </summary>
	private void addItemSpawn(int spawnID, int templateID, float x, float y, float z)
	{
		CItemTemplate item = m_controller.m_masterItemsManager.GetItemTemplateForID(templateID);
		    
		if (item == null)
		{
			item = m_controller.m_masterItemsManager.GetDefaultTemplate(); 
			String logMessage = "processItemSpawns failed to find item template ID " + templateID + ", spawnID = " + spawnID;
		   SendErrorReport(logMessage);
		}else if (CGame.Instance != null){
		CClickableObjectLoc itemLoc = new CClickableObjectLoc(spawnID, item, new Vector3(x, y, z)); 
		CGame.Instance.spawnItem(itemLoc);
		}
	}

	private void processZoneMonsterDisappeared(NetIncomingMessage buffer){
		int monsterID = (int)buffer.ReadVariableUInt32();
		if(CGame.Instance != null)	
			CGame.Instance.RemoveMob(monsterID);
	}
	/// <summary>
	/// All fields are read before the instance check. The direction arrives as two floats, separate
	/// from the y angle.
	/// </summary>
	private void processZoneMonsterAppeared(NetIncomingMessage buffer){
		int monsterID = (int)buffer.ReadVariableUInt32();
		int bmobTemplateID = (int)buffer.ReadVariableUInt32();
		Vector3 pos;
		pos.x = buffer.ReadFloat();
		pos.y = buffer.ReadFloat();
		pos.z = buffer.ReadFloat();
		Vector2 direction = new Vector2(0, 0);
		direction.x = buffer.ReadFloat();
		direction.y = buffer.ReadFloat();
		
		int rank = buffer.ReadVariableInt32();
		
		int health = buffer.ReadVariableInt32();
		int maxHealth = buffer.ReadVariableInt32();
		
		int ownerType = buffer.ReadVariableInt32();
		int ownerID = buffer.ReadVariableInt32();
		
		float yangle = buffer.ReadFloat();
		float speedMulti = buffer.ReadFloat();
		
		if(CGame.Instance != null)
			CGame.Instance.AddMob(monsterID,bmobTemplateID,pos,direction,rank,health,maxHealth,ownerType,ownerID,yangle,speedMulti,CBGLoadingTask.Priority.Low);
	}
	
	
	/// <summary>
	/// Each entry carries a character ID, general and sub type, a combat byte (1 means true), and
	/// health, max health and advancement as floats.
	/// </summary>
	private void processNewEntitiesOfInterest(NetIncomingMessage buffer)
	{
		int count = buffer.ReadVariableInt32();
		  for (int i = 0; i < count; i++)
		  {
			  int characterID = buffer.ReadVariableInt32();
			  int generalType = buffer.ReadVariableInt32();
			  int subType = buffer.ReadVariableInt32();
			  
			  bool combatMode = (buffer.ReadByte() == (byte) 1); 
			  float health = buffer.ReadFloat();
			  float maxHealth = buffer.ReadFloat();
			  float advancementState = buffer.ReadFloat(); 
			  
			  if (CGame.Instance != null)
			  {
				  CGame.Instance.SetUpdatedDataForInterestList(characterID, generalType, subType, combatMode, health, maxHealth,advancementState);
			  }
		  }		
	}
	/// <summary>
	/// Each entry flags combat on or off for the entity identified by its general type and sub type
	/// pair.
	/// </summary>
	private void processEntityCombatStateChanged(NetIncomingMessage buffer)
	{
		int count = buffer.ReadVariableInt32();
		for (int i = 0; i < count; i++)
		{
			int generalType = buffer.ReadVariableInt32();
			int subType = buffer.ReadVariableInt32();
			bool combatMode = (buffer.ReadByte() == (byte)1);
			if (CGame.Instance != null)
			{
				CGame.Instance.SetInCombatForEntity(generalType, subType, combatMode);
			}
		}
	}
	
	internal void SendBuySkillMessage(int skillID, int newSkillLevel)
	{
		NetOutgoingMessage msg = createMessage(NetworkCommandType.BuySkill);
		msg.WriteVariableInt32(skillID);
		msg.WriteVariableInt32(newSkillLevel);
		m_client.SendMessage(msg,NetDeliveryMethod.ReliableOrdered);
	}
	
	/// <summary>
	/// The skill points are stored before readSkillList consumes the skill list. A chat line and
	/// popup follow only when m_lastSkillPopup is not -1 and the skill ID is zero or more.
	/// </summary>
	private void ProcessBuySkillReplyMessage(NetIncomingMessage buffer)
	{
		int skillPoints = buffer.ReadVariableInt32();
		int skillID = buffer.ReadVariableInt32();

		if (CGame.Instance != null)
		{
		  CGame.Instance.GetPlayer().CharacterData.CharacterDetails.m_skillPoints = skillPoints;
		}
		readSkillList(buffer);
		
		if (CGame.Instance != null)
		{
			if (CGame.Instance.m_lastSkillPopup != (-1) && skillID >= 0)
			{
				CSkillTemplateManager templateManager = CGame.Instance.GetSkillTemplateManager();
				
                CSkillTemplate skillTemplate = templateManager.GetSkillTemplateForID(skillID);
				if (skillTemplate != null)
				{
					string skillName = skillTemplate.m_name;
					
                    CGame.Instance.AddLine("Skill " + skillName + " learned", HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 1,true);
					CGame.Instance.m_lastSkillPopup = skillID;
					
					// In the zone view a HUD notification is shown; on any screen other than the
					// skill tree, the game switches to the skill tree.
					if (CGame.Instance.m_activeScreen == CGame.GameScreen.ZoneView)
					{
						CGame.GameHUD.m_notifications.CreateNotification(HUDNotificationType.Skill, skillName, "You learned a new skill!", null, null);
					}else if(CGame.Instance.m_activeScreen != CGame.GameScreen.SkillTree)
					{
						CGame.Instance.setNextScreen(CGame.GameScreen.SkillTree);
					}
				}
			}
		}		
	}
}
