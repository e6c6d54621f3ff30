/*
 * Decodes server messages about combat, inventory, stats, mob movement, account and character
 * replies, friends and quests, and applies them to the running game. It also builds a few outgoing
 * requests. Each process method reads fields in a fixed order that must match the server's layout,
 * and most of them read every field even when CGame.Instance is null, so the stream stays aligned
 * and only the game updates are skipped. Social entries are deduplicated by server ID through a
 * shared global list, and command replies report their outcome through m_currentCommandStatus.
 */
using System.Collections.Generic;
using Assets.Engine.Enums;
using Lidgren.Network;
using UnityEngine;

public partial class NetworkManager
{
/// <summary>
/// Reads the mob identity, killing blow, damage, new experience total and report value, then the
/// reward list and finally the full inventory with coins, in that order.
/// </summary>
private void processWonCombat(NetIncomingMessage buffer)
{
int mobTemplateID = buffer.ReadVariableInt32();
int mobServerID = buffer.ReadVariableInt32();
int lethalBlowTemplateID = buffer.ReadVariableInt32();
int damage = buffer.ReadVariableInt32();
float experience = buffer.ReadFloat();
int reportValue = buffer.ReadVariableInt32();
CDeathReport deathReport = new CDeathReport(lethalBlowTemplateID, mobTemplateID, mobServerID, damage, reportValue);
int rewardCount = buffer.ReadVariableInt32();
List<int> rewardTemplateIDs = new List<int>();
// Each reward is a template ID and count pair; the IDs are collected so their templates can be
// requested in one batch below.
for (int i = 0; i < rewardCount; i++)
{
int itemTemplateID = buffer.ReadVariableInt32();
rewardTemplateIDs.Add(itemTemplateID);
int itemCount = buffer.ReadVariableInt32();
deathReport.AddRewardItem(itemTemplateID, itemCount);
}
m_controller.m_masterItemsManager.LoadItemTemplateList(rewardTemplateIDs, false);
if (CGame.Instance != null)
{
CPlayableCharacter player = CGame.Instance.GetPlayer();
if (player != null)
{
player.CharacterData.CharacterDetails.SetExperience(experience);
}
readInventoryWithMoney(buffer, CGame.Instance.m_playersInvent);
// If the server ID is not found, or now belongs to a mob with a different template (for example ID
// 12 reused by template 7 when the report names template 5), the report is played on its own
// rather than attached to the wrong mob.
CNonPlayerCharacter killedMob = (CNonPlayerCharacter)CGame.Instance.GetMobForID(mobServerID);
if (killedMob == null || killedMob.m_basicNPC == null || killedMob.m_basicNPC.m_templateNumber != mobTemplateID)
{
CGame.Instance.PlayMobDeathReport(deathReport);
}
else
{
killedMob.SetDeathReport(deathReport);
}
}
else
{
// With no game running, the inventory is still parsed with a null target so its bytes are
// consumed.
readInventoryWithMoney(buffer, null);
}
}

/// <summary>
/// Sets coins and empties the inventory before readInventory refills it, so stale items do not
/// survive a full update; with a null inventory the fields are only consumed.
/// </summary>
internal void readInventoryWithMoney(NetIncomingMessage buffer, CInventory inv)
{
int coins = buffer.ReadVariableInt32();
if (inv != null)
{
inv.m_coins = coins;
inv.clearInventoryItems();
}
readInventory(buffer, inv, false);
}

/// <summary>
/// All six fields are read before the game check, so a message arriving without a game is discarded
/// whole.
/// </summary>
private void processReplaceItem(NetIncomingMessage buffer)
{
int pos = buffer.ReadVariableInt32();
int subslot = buffer.ReadVariableInt32();
int templateID = buffer.ReadVariableInt32();
int durability = buffer.ReadVariableInt32();
bool isEquipped = buffer.ReadByte() == 1;
int uniqueID = buffer.ReadVariableInt32();
if (CGame.Instance == null)
{
return;
}
CInventory playersInvent = CGame.Instance.m_playersInvent;
// ReplaceItem reports whether the change affects the player's look; only then is the model
// rebuilt, at low priority.
bool needRefresh = playersInvent.ReplaceItem(m_controller.m_masterItemsManager, pos, subslot, templateID, durability, isEquipped, uniqueID);
CPlayableCharacter player = CGame.Instance.GetPlayer();
if (player != null && needRefresh)
{
    player.RefreshModel(CBGLoadingTask.Priority.Low, false);
}
}

private void processInventoryUpdate(NetIncomingMessage buffer)
{
CInventory inv = null;
if (CGame.Instance != null)
{
inv = CGame.Instance.m_playersInvent;
}
readInventoryWithMoney(buffer, inv);
}

/// <summary>
/// Carries three sections: counted damage events, counted cancellations, then health updates with
/// no count that run until the message ends.
/// </summary>
private void processCombatDamageMessage(NetIncomingMessage buffer)
{
int attackID;
int attackerID;
int targetID;
int statusValue;
int damageCount = buffer.ReadVariableInt32();
// Each damage record has nine variable-length ints; the attack type is cast to ATTACK_TYPE for
// DealDamage.
for (int i = 0; i < damageCount; i++)
{
attackID = buffer.ReadVariableInt32();
attackerID = buffer.ReadVariableInt32();
targetID = buffer.ReadVariableInt32();
int attackType = buffer.ReadVariableInt32();
int damage = buffer.ReadVariableInt32();
int dealtValue = buffer.ReadVariableInt32();
int extraValue = buffer.ReadVariableInt32();
int bonusValue = buffer.ReadVariableInt32();
statusValue = buffer.ReadVariableInt32();
if (CGame.Instance != null)
{
CGame.Instance.DealDamage(attackerID, targetID, dealtValue, extraValue, attackID, damage, (ATTACK_TYPE)attackType, bonusValue, statusValue);
}
}
int cancelCount = buffer.ReadVariableInt32();
for (int j = 0; j < cancelCount; j++)
{
attackID = buffer.ReadVariableInt32();
attackerID = buffer.ReadVariableInt32();
targetID = buffer.ReadVariableInt32();
statusValue = buffer.ReadVariableInt32();
if (CGame.Instance != null)
{
CGame.Instance.CancelDamage(attackerID, targetID, attackID, statusValue);
}
}
int entityID = 0;
int entityKind = 0;
int health = 0;
// Position and LengthBits are both in bits, so this loop reads entity ID, kind and health triples
// until no bits remain; nothing may be appended after this section.
while (buffer.Position < buffer.LengthBits)
{
entityID = buffer.ReadVariableInt32();
entityKind = buffer.ReadVariableInt32();
health = buffer.ReadVariableInt32();
if (CGame.Instance != null)
{
CGame.Instance.SetUpdatedHealthValue(entityID, entityKind, health);
}
}
}

/// <summary>
/// The first byte chooses the layout: 1 starts an attack between two entities, any other value
/// stops one. Both layouts carry NPC flag, ID, NPC flag, ID.
/// </summary>
private void processAttackState(NetIncomingMessage buffer)
{
bool isAttacking = buffer.ReadByte() == 1;
if (isAttacking)
{
bool isNPC = buffer.ReadByte() == 1;
int attackingEntityID = buffer.ReadVariableInt32();
bool isTargetNPC = buffer.ReadByte() == 1;
int targetID = buffer.ReadVariableInt32();
if (CGame.Instance != null)
{
CGame.Instance.SetEntityAttackingEntity(isNPC, attackingEntityID, isTargetNPC, targetID);
}
return;
}
// Stop case: a loaded character is handled first; otherwise the lighter basic entity record is
// cleared.
bool attackerIsNPC = buffer.ReadByte() == 1;
int attackerID = buffer.ReadVariableInt32();
bool attackTargetIsNPC = buffer.ReadByte() == 1;
int attackTargetID = buffer.ReadVariableInt32();
if (CGame.Instance != null)
{
CCharacter attacker = CGame.Instance.GetCharacterForID(attackerID, attackerIsNPC);
if (attacker != null)
{
// For the local player with a real target, the attack only stops if the named target is still the
// current one, so a late stop for an old target leaves a new attack running; a negative target ID
// stops unconditionally.
if (attacker == CGame.Instance.GetPlayer() && attackTargetID >= 0)
{
CCharacter targetCharacter = CGame.Instance.GetCharacterForID(attackTargetID, attackTargetIsNPC);
if (targetCharacter != null && targetCharacter == attacker.GetAttackTarget())
{
attacker.StopAttacking();
if (attackerIsNPC)
{
((CNonPlayerCharacter)attacker).m_timeSinceLastPoint = 0f;
}
}
}
else
{
attacker.StopAttacking();
if (attackerIsNPC)
{
((CNonPlayerCharacter)attacker).m_timeSinceLastPoint = 0f;
}
}
return;
}
IBasicEntity basicEntity = CGame.Instance.GetBasicEntity(attackerID, attackerIsNPC);
if (basicEntity == null)
{
return;
}
// Clearing the target ID and type and removing the entity from the matching attacker list marks it
// idle; only mob and other-player types have such a list.
basicEntity.AttackTargetID = -1;
if (basicEntity.CharacterType == CHARACTER_TYPE.CHARACTER_TYPE_MOB)
{
CGame.Instance.EntitiesAttackingMobs.Remove(basicEntity);
}
else if (basicEntity.CharacterType == CHARACTER_TYPE.CHARACTER_TYPE_OTHER_PLAYER)
{
CGame.Instance.EntitiesAttackingPlayers.Remove(basicEntity);
}
basicEntity.AttackTargetType = CHARACTER_TYPE.CHARACTER_TYPE_NONE;
}
}

private void processStatsUpdate(NetIncomingMessage buffer)
{
// When player or game is missing, readStats still runs with nulls so the stats payload is
// consumed.
if (m_controller != null && CGame.Instance != null && CGame.ThePlayer != null)
{
CPlayableCharacter thePlayer = CGame.ThePlayer;
CCharacterData characterData = thePlayer.CharacterData;
readStats(characterData, thePlayer, buffer);
CGame.ThePlayer.UpdateScale();
if (CGame.Instance.m_UI_Abilities != null)
{
CGame.Instance.m_UI_Abilities.Refresh();
}
CGame.Instance.RefreshSkillPage(true, false);
}
else
{
readStats(null, null, buffer);
}
}

/// <summary>
/// Every lagging flag is reset before the listed character IDs are flagged, so the message replaces
/// the whole set rather than adding to it.
/// </summary>
private void processLagList(NetIncomingMessage buffer)
{
int count = buffer.ReadVariableInt32();
if (CGame.Instance != null)
{
CGame.Instance.ResetLaggingStatus();
}
for (int i = 0; i < count; i++)
{
int characterID = buffer.ReadVariableInt32();
if (CGame.Instance != null)
{
CBasicPC basicPC = CGame.Instance.getBasicPC(characterID);
if (basicPC != null)
{
basicPC.SetLagging(true);
}
}
}
}

/// <summary>
/// Each buff is a type and value pair; only type 19 is used, and its value goes to
/// setNumExtraSlots. For pairs (5,2),(19,3) only setNumExtraSlots(3) is called.
/// </summary>
private void processPermanentBuffs(NetIncomingMessage buffer)
{
int buffCount = buffer.ReadVariableInt32();
for (int i = 0; i < buffCount; i++)
{
int buffType = buffer.ReadVariableInt32();
int buffValue = buffer.ReadVariableInt32();
int extraSlots;
switch (buffType)
{
default:
// continue skips the slot update for every other type after both ints have been read.
continue;
case 19:
extraSlots = buffValue;
break;
}
if (CGame.Instance != null)
{
CGame.Instance.setNumExtraSlots(extraSlots);
}
}
}

/// <summary>
/// Patrol positions carry only x and z; y stays zero in both vectors.
/// </summary>
private void processMobPatrolUpdate(NetIncomingMessage buffer)
{
int count = buffer.ReadVariableInt32();
for (int i = 0; i < count; i++)
{
int MobServerID = (int)buffer.ReadVariableUInt32();
Vector3 pos = Vector3.zero;
Vector3 current = Vector3.zero;
double time = buffer.ReadDouble();
pos.x = buffer.ReadFloat();
pos.z = buffer.ReadFloat();
current.x = buffer.ReadFloat();
current.z = buffer.ReadFloat();
bool isCurrentMobPatrolling = buffer.ReadByte() == 1;
if (CGame.Instance != null)
{
CGame.Instance.UpdateMobPatrol(MobServerID, time, pos, current, isCurrentMobPatrolling);
}
}
}

private void ProcessEntityChangedDirection(NetIncomingMessage buffer)
{
// The NPC flag arrives as a variable int and counts as NPC only when it equals 1.
int isNPCValue = buffer.ReadVariableInt32();
int characterID = buffer.ReadVariableInt32();
float yangle = buffer.ReadFloat();
if (CGame.Instance != null)
{
CCharacter character = CGame.Instance.GetCharacterForID(characterID, isNPCValue == 1);
if (character != null)
{
// The desired orientation is set to the new direction as well, so mobs and other players do not
// turn back toward an older heading.
character.SetDirection(yangle);
if (character.GetCharacterType() == CHARACTER_TYPE.CHARACTER_TYPE_MOB)
{
CNonPlayerCharacter mob = (CNonPlayerCharacter)character;
mob.SetDesiredOrientation(mob.GetDirection());
}
else if (character.GetCharacterType() == CHARACTER_TYPE.CHARACTER_TYPE_OTHER_PLAYER)
{
COtherPlayerCharacter otherPlayer = (COtherPlayerCharacter)character;
otherPlayer.m_DesiredOrientation = otherPlayer.GetDirection();
}
}
}
}

/// <summary>
/// Payload order is server time, target type, mob server ID, skill ID; both IDs are cast to uint
/// for unsigned variable encoding.
/// </summary>
internal void sendUseSkill(int mobServerID, int skillID, int targetType)
{
NetOutgoingMessage netOutgoingMessage = createMessage(NetworkCommandType.UseSkillOnNPC);
netOutgoingMessage.Write(getServerTime());
netOutgoingMessage.WriteVariableInt32(targetType);
netOutgoingMessage.WriteVariableUInt32((uint)mobServerID);
netOutgoingMessage.WriteVariableUInt32((uint)skillID);
m_client.SendMessage(netOutgoingMessage, NetDeliveryMethod.ReliableOrdered);
}

internal void sendCancelSkill(int skillID)
{
NetOutgoingMessage netOutgoingMessage = createMessage(NetworkCommandType.CancelSkill);
netOutgoingMessage.WriteVariableUInt32((uint)skillID);
m_client.SendMessage(netOutgoingMessage, NetDeliveryMethod.ReliableOrdered);
}

/// <summary>
/// Each record is read into reused location and facing values and passed by value to AddMob with
/// immediate loading priority.
/// </summary>
private void processBatchMonsterUpdate(NetIncomingMessage buffer)
{
int count = (int)buffer.ReadVariableUInt32();
Vector3 location;
Vector2 facing;
for (int i = 0; i < count; i++)
{
int serverID = (int)buffer.ReadVariableUInt32();
int spawnID = (int)buffer.ReadVariableUInt32();
location.x = buffer.ReadFloat();
location.y = buffer.ReadFloat();
location.z = buffer.ReadFloat();
facing.x = buffer.ReadFloat();
facing.y = buffer.ReadFloat();
int data_SrcNPCID = buffer.ReadVariableInt32();
int level = buffer.ReadVariableInt32();
int mobType = buffer.ReadVariableInt32();
int behaviorID = buffer.ReadVariableInt32();
int health = buffer.ReadVariableInt32();
float scale = buffer.ReadFloat();
float targetScale = buffer.ReadFloat();
if (CGame.Instance != null)
{
CGame.Instance.AddMob(serverID, spawnID, location, facing, data_SrcNPCID, level, mobType, behaviorID, health, scale, targetScale, CBGLoadingTask.Priority.Immediate);
}
}
}

/// <summary>
/// On acceptance the session ID follows the status byte; the username and password entered at
/// creation are saved as last login and character select opens.
/// </summary>
private void processCreateAccountReply(NetIncomingMessage msg)
{
NetworkCommandStatus networkCommandStatus = (NetworkCommandStatus)msg.ReadByte();
if (networkCommandStatus == NetworkCommandStatus.Accepted)
{
m_loggedIn = true;
m_sessionID = msg.ReadUInt32();
updateStatus("Account Created");
m_controller.m_settings.SetAccountActuallyRegistered(true);
m_controller.m_settings.SetLastLoginUserName(AccountCreate.Username);
m_controller.m_settings.SetLastLoginPassword(AccountCreate.Password);
UIMainMenu.AccountCreated = Assets.Engine.Enums.MainMenu.VERIFY_STATE.VERIFY_STATE_SUCCESS;
m_controller.ScreenController.StartCharacterSelect();
}
else if (networkCommandStatus == NetworkCommandStatus.Rejected)
{
// Rejection carries a reason string shown as status, then the connection is dropped and marked not
// ready.
m_currentNetworkCommandReplyString = msg.ReadString();
updateStatus(m_currentNetworkCommandReplyString);
UIMainMenu.AccountCreated = Assets.Engine.Enums.MainMenu.VERIFY_STATE.VERIFY_STATE_FAILED;
disconnect();
m_readyToConnect = false;
if (m_controller.m_openRegisterEmailAfter)
{
m_controller.m_openRegisterEmailAfter = false;
}
// A trailing byte is read and discarded before returning to the menu.
msg.ReadByte();
m_controller.setState(ControllerState.Menu);
}
}

/// <summary>
/// A rejection carries two strings: the first only goes to the debug log, the second becomes the
/// shown status.
/// </summary>
private void processStartGameReply(NetIncomingMessage msg)
{
NetworkCommandStatus networkCommandStatus = (NetworkCommandStatus)msg.ReadByte();
if (networkCommandStatus == NetworkCommandStatus.Rejected)
{
string value = msg.ReadString();
CUtilities.logDebug("Login Rejected " + value);
m_currentNetworkCommandReplyString = msg.ReadString();
updateStatus(m_currentNetworkCommandReplyString);
}
else if (networkCommandStatus == NetworkCommandStatus.Accepted)
{
// Acceptance payload order: platinum, full character data, position, direction, quests, teleport
// points, clan, zones; later reads depend on earlier ones having consumed exactly their bytes.
int platinum = msg.ReadVariableInt32();
CCharacterData playerdata = ReadFullCharacterData(msg);
Vector3 pos = default(Vector3);
pos.x = msg.ReadFloat();
pos.y = msg.ReadFloat();
pos.z = msg.ReadFloat();
float direction = msg.ReadFloat();
CUtilities.logDebug("pos=" + pos);
CPlayableCharacter player = null;
if (CGame.Instance != null)
{
CGame.Instance.SetPlayerInfo(playerdata);
player = CGame.Instance.GetPlayer();
player.SetPos(pos);
CGame.Instance.m_xpos = pos.x;
CGame.Instance.m_ypos = pos.y;
CGame.Instance.m_zpos = pos.z;
player.SetPlatinum(platinum);
// Saved sort settings are keyed by character name and last selected world, so they are loaded
// before the inventory is sorted.
m_controller.GetSettings().LoadSortedInventoryVariables(player.CharacterData.GetName(), m_controller.GetSettings().GetLastSelectedWorldID());
CGame.Instance.m_playersInvent.SortInventory(m_controller.GetSettings().GetSortInventoryMethod());
setDirection(direction);
CFacebookSettings facebookSettings = m_controller.getFacebookSettings();
if (facebookSettings != null)
{
    facebookSettings.SendLikedOnFacebookIfTrue();
}
TwitterController twitterBaseController = m_controller.GetTwitterBaseController();
if (twitterBaseController != null)
{
twitterBaseController.SendFollowsOnTwitterIfTrue();
}
}
readFullQuestList(msg);
if (CGame.Instance != null)
{
CGame.Instance.updateConnectionsForMobs();
}
// Teleport and zone IDs are read even when no player exists, keeping the clan data between them
// aligned.
int teleportCount = msg.ReadVariableInt32();
for (int i = 0; i < teleportCount; i++)
{
int teleportationPointID = msg.ReadVariableInt32();
if (player != null)
{
player.AddTeleportationPointID(teleportationPointID);
}
}
m_clanNetworkHandler.ReadClanFromMessage(msg);
int zoneCount = msg.ReadVariableInt32();
for (int j = 0; j < zoneCount; j++)
{
int zoneID = msg.ReadVariableInt32();
if (player != null)
{
player.AddZoneID(zoneID);
}
}
if (CUtilities.NativeXSupported)
{
NativeXCore.fetchAd(NativeXAdPlacement.PLAYERGENERATED);
NativeXCore.redeemCurrency();
}
}
// Set only after the whole reply is parsed, so code waiting on the status sees finished data.
m_currentCommandStatus = networkCommandStatus;
}

private void processDeleteCharacterReply(NetIncomingMessage buffer)
{
NetworkCommandStatus networkCommandStatus = (NetworkCommandStatus)buffer.ReadByte();
if (networkCommandStatus == NetworkCommandStatus.Rejected)
{
m_currentNetworkCommandReplyString = buffer.ReadString();
updateStatus(m_currentNetworkCommandReplyString);
}
m_currentCommandStatus = networkCommandStatus;
if (m_controller.m_characterSelectPage != null)
{
m_controller.m_characterSelectPage.UpdateCharacterSelectPage();
}
}

/// <summary>
/// The status is set to Outstanding before sending; processDeleteCharacterReply overwrites it when
/// the reply arrives.
/// </summary>
internal void sendDeleteCharacter(uint player_id, string playername)
{
NetOutgoingMessage netOutgoingMessage = createMessage(NetworkCommandType.DeleteCharacter);
netOutgoingMessage.WriteVariableUInt32(player_id);
netOutgoingMessage.Write(playername);
m_currentCommandStatus = NetworkCommandStatus.Outstanding;
m_client.SendMessage(netOutgoingMessage, NetDeliveryMethod.ReliableOrdered);
}

private void ProcessGameDataMessage(NetIncomingMessage buffer)
{
// The attack delay is applied globally in every case; the text limit only when the HUD text box
// exists.
int maximumTextLength = buffer.ReadVariableInt32();
float attackDelay = buffer.ReadFloat();
CCombatManager.ATTACK_DELAY = attackDelay;
if (CGame.Instance != null && CGame.GameHUD != null && CGame.GameHUD.GetTextBox() != null)
{
CGame.GameHUD.GetTextBox().SetMaxTextLength(maximumTextLength);
}
}

/// <summary>
/// Expects a game and player to exist; the only call here is inside a CGame.Instance check.
/// </summary>
private void setDirection(float direction)
{
CGame.Instance.GetPlayer().SetDirection(direction);
CGame.Instance.m_yangle = direction;
}

/// <summary>
/// Keeps one entry per m_serverID. A Regional arrival replaces the existing entry after absorbing
/// its flags; any other flag is merged into the existing entry. Callers must keep the returned
/// instance, because it may not be the one passed in.
/// </summary>
internal CSocialPlayerCharacter addToGlobalSocialList(CSocialPlayerCharacter newSocialPlayer, CSocialPlayerCharacter.Flags flag)
{
List<CSocialPlayerCharacter> globalSocialList = CGame.Instance.GetGlobalSocialList();
CSocialPlayerCharacter existingPlayer = globalSocialList.Find((CSocialPlayerCharacter entry) => entry.m_serverID == newSocialPlayer.m_serverID);
if (existingPlayer == null)
{
globalSocialList.Add(newSocialPlayer);
return newSocialPlayer;
}
if (flag == CSocialPlayerCharacter.Flags.Regional)
{
newSocialPlayer.Merge(existingPlayer, (CSocialPlayerCharacter.Flags)existingPlayer.m_flags, true);
globalSocialList.Remove(existingPlayer);
globalSocialList.Add(newSocialPlayer);
return newSocialPlayer;
}
existingPlayer.Merge(newSocialPlayer, flag, false);
return existingPlayer;
}

/// <summary>
/// DeMerge strips the given flag from the shared entry; the entry leaves the global list only when
/// DeMerge returns true.
/// </summary>
internal void removeFromGlobalSocialList(CSocialPlayerCharacter removePlayer, CSocialPlayerCharacter.Flags flag)
{
List<CSocialPlayerCharacter> globalSocialList = CGame.Instance.GetGlobalSocialList();
CSocialPlayerCharacter existingPlayer = globalSocialList.Find((CSocialPlayerCharacter entry) => entry.m_serverID == removePlayer.m_serverID);
if (existingPlayer != null)
{
bool shouldRemove = existingPlayer.DeMerge(removePlayer, flag);
if (shouldRemove)
{
globalSocialList.Remove(existingPlayer);
}
}
}

/// <summary>
/// The current friends are first removed from the global list under the Friend flag and cleared, so
/// the received list replaces them entirely.
/// </summary>
private void readFriendListFromMessage(NetIncomingMessage buffer)
{
int count = buffer.ReadVariableInt32();
List<CSocialPlayerCharacter> friendsList = null;
if (CGame.Instance != null)
{
friendsList = CGame.Instance.GetFriendsList();
for (int i = 0; i < friendsList.Count; i++)
{
removeFromGlobalSocialList(friendsList[i], CSocialPlayerCharacter.Flags.Friend);
}
friendsList.Clear();
}
for (int j = 0; j < count; j++)
{
// Friend records have six fields, with no race ID, unlike ReadSocialPlayerCharacterFromMessage.
string name = buffer.ReadString();
int serverID = buffer.ReadVariableInt32();
char onlineFlag = (char)buffer.ReadByte();
int zoneID = buffer.ReadVariableInt32();
int level = buffer.ReadVariableInt32();
int classType = buffer.ReadVariableInt32();
if (friendsList != null)
{
CSocialPlayerCharacter socialPlayer = new CSocialPlayerCharacter();
socialPlayer.m_serverID = serverID;
socialPlayer.m_name = name;
if (onlineFlag == '\0')
{
socialPlayer.Online = false;
}
else
{
socialPlayer.Online = true;
}
socialPlayer.m_zoneID = zoneID;
socialPlayer.m_level = level;
socialPlayer.m_classType = (CLASS_TYPE)classType;
socialPlayer.Friend = true;
// The stored item may be an existing global entry, so friends share one object with other social
// lists.
CSocialPlayerCharacter item = addToGlobalSocialList(socialPlayer, CSocialPlayerCharacter.Flags.Friend);
friendsList.Add(item);
}
}
if (CGame.Instance != null)
{
CGame.Instance.SocialListsUpdated();
}
}

/// <summary>
/// Reads and discards the same seven fields as ReadSocialPlayerCharacterFromMessage, to skip one
/// record.
/// </summary>
internal void ReadSocialPlayerCharacterFromMessageNOC(NetIncomingMessage buffer)
{
    buffer.ReadString();
    buffer.ReadVariableInt32();
    buffer.ReadByte();
    buffer.ReadVariableInt32();
    buffer.ReadVariableInt32();
    buffer.ReadVariableInt32();
    buffer.ReadVariableInt32();
}

/// <summary>
/// Any nonzero online byte counts as online.
/// </summary>
internal CSocialPlayerCharacter ReadSocialPlayerCharacterFromMessage(NetIncomingMessage buffer)
{
string name = buffer.ReadString();
int serverID = buffer.ReadVariableInt32();
byte online = buffer.ReadByte();
int newZoneID = buffer.ReadVariableInt32();
int level = buffer.ReadVariableInt32();
int classType = buffer.ReadVariableInt32();
int raceID = buffer.ReadVariableInt32();
CSocialPlayerCharacter socialPlayer = new CSocialPlayerCharacter();
socialPlayer.m_serverID = serverID;
socialPlayer.m_name = name;
if (online == 0)
{
socialPlayer.m_online = false;
}
else
{
socialPlayer.m_online = true;
}
socialPlayer.m_zoneID = newZoneID;
socialPlayer.m_level = level;
socialPlayer.m_classType = (CLASS_TYPE)classType;
socialPlayer.m_raceID = raceID;
return socialPlayer;
}

/// <summary>
/// Completed quest IDs come first, then active quests, each followed by stage count and one pair of
/// bytes per stage.
/// </summary>
private void readFullQuestList(NetIncomingMessage buffer)
{
QuestHolder questHolder = null;
if (CGame.Instance != null)
{
questHolder = CGame.Instance.GetQuestHolder();
}
int completedCount = buffer.ReadVariableInt32();
for (int i = 0; i < completedCount; i++)
{
int questid = buffer.ReadVariableInt32();
if (questHolder != null)
{
questHolder.m_completedQuests.Add(questid);
}
}
int activeCount = buffer.ReadVariableInt32();
for (int j = 0; j < activeCount; j++)
{
int questID = buffer.ReadVariableInt32();
int stageCount = buffer.ReadVariableInt32();
Quest quest = null;
if (questHolder != null)
{
quest = questHolder.CreateQuest(questID);
questHolder.AddExistingQuest(quest);
}
for (int k = 0; k < stageCount; k++)
{
// Each stage sends its done byte before its active byte.
bool bTaskDone = buffer.ReadByte() == 1;
bool bActive = buffer.ReadByte() == 1;
// Stages beyond the created quest's stage list are logged as failures, but their bytes have
// already been read so later quests stay aligned.
if (quest != null && quest.stages.Count > k)
{
quest.stages[k].bActive = bActive;
quest.stages[k].bTaskDone = bTaskDone;
}
else
{
CUtilities.logDebug("Quest " + questID + " Failed To Load");
}
}
}
}
}
