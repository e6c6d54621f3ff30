/*
 * Builds the client's outgoing command messages and decodes the server replies for connection,
 * login, accounts, characters, items, chat and combat. Each message starts with the command id
 * that createMessage writes. createMessage also creates and starts the NetClient when none exists.
 * Sends then add their fields in a fixed order, and the readers take a record's fields in the
 * server's order before deciding whether to apply them. A send that expects an answer sets
 * m_currentCommandStatus to Outstanding; its reply handler stores the server's status, usually
 * last, with any reason in m_currentNetworkCommandReplyString. Connecting runs PrepareConnection,
 * then connectToPatch on its own thread to load m_worldList, then the update loop's connect and
 * post-connect action.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

using Lidgren.Network;
using UnityEngine;

using Assets.Engine.Enums;
using Assets.Main.Tutorial;

/// <summary>
/// Connection, login, account and character messages, and the sends and reply handlers the other
/// pieces leave out. Every layout here is listed in stubs/GameServer/PROTOCOL.md.
/// </summary>
public partial class NetworkManager
{
	/// <summary>
	/// Used both for the wait on the response and for each read from the response stream. A stalled
	/// patch server therefore makes connectToPatch throw after ten seconds at a step instead of
	/// blocking its thread.
	/// </summary>
	const int HTTP_TIMEOUT_MS = 10000;

	/// <summary>
	/// The command id goes first as a variable-length uint, as processCommand reads it.
	/// </summary>
	internal NetOutgoingMessage createMessage(NetworkCommandType command)
	{
		// Creates and starts the client on first use, so a message can be built before any
		// connection exists. disconnect nulls m_client, and the next call makes a fresh client.
		// Lidgren writes variable uints seven bits per byte, so ids below 128 take one byte and an
		// id of 200 takes two.
		if (m_client == null)
		{
			m_client = new NetClient(config);
			m_client.Start();
		}
		NetOutgoingMessage msg = m_client.CreateMessage();
		msg.WriteVariableUInt32((uint)command);
		return msg;
	}

	internal static HttpWebRequest CreatePatchHttpRequest(string url)
	{
		// Timeout bounds GetResponse and ReadWriteTimeout bounds each read of the body, both with
		// the same limit. The caller owns the response and disposes it, as connectToPatch does
		// with using.
		HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
		request.Method = "GET";
		request.Timeout = HTTP_TIMEOUT_MS;
		request.ReadWriteTimeout = HTTP_TIMEOUT_MS;
		return request;
	}

	#region connection

	/// <summary>
	/// Arms the connect loop in update: once connected, the request that m_PostConnectAction names
	/// is sent once, and the controller waits for its reply.
	/// </summary>
	internal void PrepareConnection(POST_CONNECT_ACTION postConnectAction)
	{
		// Resets the previous request's outcome so that an old error, status or reply text is not
		// read as the answer to this request.
		m_PostConnectAction = postConnectAction;
		m_LastConnectionError = SERVER_CONNECTION_ERRROR.SCE_NO_ERROR;
		m_currentCommandStatus = NetworkCommandStatus.Outstanding;
		m_currentNetworkCommandReplyString = String.Empty;

		// A dropped connection starts again from the patch server; a live one is reused.
		if (m_connectionstage == NetworkConnectionStatus.CS_Disconnected ||
			(m_connection == null && m_connectionstage > NetworkConnectionStatus.CS_Connecting))
		{
			// The > test relies on the order of the NetworkConnectionStatus values. Any stage past
			// CS_Connecting that has no connection object is treated as lost and restarted.
			SetConnectionState(NetworkConnectionStatus.CS_NotStarted);
		}
		// The attempt counter restarts for each request. The two ready flags let update begin
		// connecting and then log in, and startWaitingForServerReply marks the controller as
		// waiting.
		m_connectionAttempts = 0;
		m_readyToConnect = true;
		m_readyToLogin = true;
		startWaitingForServerReply();
	}

	/// <summary>
	/// Runs on its own thread while the stage is CS_ConnectingToPatch: reads the world list the
	/// patch root serves, one world a line, and moves the stage on. A failure counts an attempt and
	/// returns the stage to CS_NotStarted so connect tries again.
	/// </summary>
	internal void connectToPatch()
	{
		try
		{
			// A guest's name is derived from the stored guest pass, the same way loginGuest builds
			// it; anyone else uses the last login name. A null name is sent as an empty query
			// value.
			string user = (m_controller.m_settings.GetLastLoginType() == (int)Registration_Type.Guest) ? GuestPassForUsername(m_controller.m_settings.GetGuestPass()) : m_controller.m_settings.GetLastLoginUserName();
			HttpWebRequest request = CreatePatchHttpRequest(CUtilities.PATCH_SERVER_ROOT + "WorldListRequest.aspx?uname=" + Uri.EscapeDataString(user ?? String.Empty));
			// Worlds are gathered into a local list first, so the shared list is touched only
			// after the whole response has been read and parsed.
			List<CWorldData> worlds = new List<CWorldData>();
			using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
			using (StreamReader reader = new StreamReader(response.GetResponseStream()))
			{
				string line;
				// A line that is too short is skipped. A non-numeric field makes int.Parse throw,
				// which fails the whole request through the catch below.
				while ((line = reader.ReadLine()) != null)
				{
					CWorldData world = readWorldLine(line);
					if (world != null)
					{
						worlds.Add(world);
					}
				}
			}
			// The shared list is replaced under its lock. An empty response still clears it, logs
			// zero worlds and moves the stage on.
			lock (m_worldList)
			{
				m_worldList.Clear();
				m_worldList.AddRange(worlds);
			}
			CUtilities.logDebug("world list received: " + worlds.Count + " worlds");
			SetConnectionState(NetworkConnectionStatus.CS_FinishedConnectingToPatch);
		}
		catch (Exception e)
		{
			CUtilities.logDebug("patch server connect failed: " + e.Message);
			// Any failure, network or parsing, counts one attempt. The stage goes back to
			// CS_NotStarted so that update can try again.
			m_connectionAttempts++;
			SetConnectionState(NetworkConnectionStatus.CS_NotStarted);
		}
	}

	/// <summary>
	/// id;name;host;port;blocked;loginAvailable;statusCode;numCharacters;maxCharacters
	/// </summary>
	private CWorldData readWorldLine(string line)
	{
		// Fields after the ninth are ignored. The constructor takes the fields in a different
		// order from the line: id, name, host, port, status code (field 6), login available (field
		// 5), blocked (field 4), then the two character counts. For example,
		// 3;North;north-host;14242;0;1;2;1;4 gives world 3 on port 14242 with status code 2, login
		// available, not blocked, and 1 of 4 characters.
		string[] fields = line.Split(';');
		if (fields.Length < 9)
		{
			// Null tells connectToPatch to skip the line, for example a blank one.
			return null;
		}
		return new CWorldData(int.Parse(fields[0]), fields[1], fields[2], int.Parse(fields[3]),
			(CWorldData.StatusCode)int.Parse(fields[6]), fields[5] == "1", fields[4] == "1",
			int.Parse(fields[7]), int.Parse(fields[8]));
	}

	/// <summary>
	/// Asks each listed world's server for its state; the answers come back as DiscoveryResponse
	/// messages for the world select page.
	/// </summary>
	internal void DiscoverWorlds()
	{
		// Builds the client on demand, as createMessage does, because discovery can run before any
		// login connection exists.
		if (m_client == null)
		{
			m_client = new NetClient(config);
			m_client.Start();
		}
		// Sends one discovery request per listed world. The replies arrive later through the
		// client's message queue, one for each world that answers.
		for (int i = 0; i < m_worldList.Count; i++)
		{
			m_client.DiscoverKnownPeer(m_worldList[i].GetIP(), m_worldList[i].GetPortNo());
		}
	}

	/// <summary>
	/// Ends the session: the connection is closed and the next PrepareConnection starts again.
	/// </summary>
	internal void logout()
	{
		// Unlike disconnect, this also forgets the automated-login character and the session id,
		// so the next connection starts without them.
		automatedLoginPlayerName = null;
		automatedLoginCharacterID = 0;
		m_sessionID = 0;
		disconnect();
	}

	internal void disconnect()
	{
		// Clears the login flags so update neither logs in nor treats the session as live.
		// m_readyToConnect is left as it is, which is why processAccountOptionsReply clears it
		// itself.
		m_loggedIn = false;
		m_readyToLogin = false;
		m_awaitingLogin = false;
		if (m_client != null)
		{
			// Lidgren's Shutdown sends the text as its goodbye and closes the client. Dropping the
			// reference makes createMessage and DiscoverWorlds start a new client next time.
			m_client.Shutdown("disconnect");
			m_client = null;
		}
		m_connection = null;
		// CS_Disconnected is one of the stages PrepareConnection treats as needing a fresh start
		// from the patch server.
		SetConnectionState(NetworkConnectionStatus.CS_Disconnected);
	}

	internal void updateStatus(string status)
	{
		// Empty replies are not logged. The reply text itself stays in
		// m_currentNetworkCommandReplyString for the caller.
		if (!String.IsNullOrEmpty(status))
		{
			CUtilities.logDebug("status: " + status);
		}
	}

	internal void SetCharacterDetailsForAutomatedLogin(string playerName, int characterID)
	{
		// Read by processCharacterListReply when the character list arrives after a reconnect. A
		// positive id picks the character to start, and both values are cleared after that list.
		automatedLoginPlayerName = playerName;
		automatedLoginCharacterID = characterID;
	}

	internal void NotifyServerOfClientBackgrounding()
	{
		// Sends that expect no reply leave m_currentCommandStatus as it is, so a request still
		// waiting for its answer is not disturbed.
		NetOutgoingMessage msg = createMessage(NetworkCommandType.ClientBackgrounding);
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	internal void NotfiyServerOfClientResume()
	{
		NetOutgoingMessage msg = createMessage(NetworkCommandType.ClientResume);
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	internal void SendInactivityMessage(double secondsInactive)
	{
		NetOutgoingMessage msg = createMessage(NetworkCommandType.Inactivity);
		// The seconds are written as an eight-byte double.
		msg.Write(secondsInactive);
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	#endregion

	#region login and account

	internal void login(string username, string password)
	{
		sendLogin(Registration_Type.Normal, username, password);
	}

	internal void loginGuest(string guestPass)
	{
		// The pass travels twice: once turned into the guest user name and once as the password.
		sendLogin(Registration_Type.Guest, GuestPassForUsername(guestPass), guestPass);
	}

	/// <summary>
	/// The Facebook id is the only credential; the server refuses it unless it knows the id.
	/// </summary>
	internal void loginFacebook(string facebookID)
	{
		sendLogin(Registration_Type.Facebook, facebookID, String.Empty);
	}

	private void sendLogin(Registration_Type loginType, string username, string password)
	{
		// Login layout: one byte for the login type, then the user name and password strings. Null
		// strings go out empty so each field keeps its place.
		NetOutgoingMessage msg = createMessage(NetworkCommandType.Login);
		msg.Write((byte)loginType);
		msg.Write(username ?? String.Empty);
		msg.Write(password ?? String.Empty);
		// Stays Outstanding until a reply handler stores the server's status.
		m_currentCommandStatus = NetworkCommandStatus.Outstanding;
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	/// <summary>
	/// A guest account's user name is made from its guest pass, so the pass alone logs it in.
	/// </summary>
	internal string GuestPassForUsername(string guestPass)
	{
		// A null or empty pass gives an empty name rather than "guest_". Otherwise the pass is
		// lower-cased with the invariant culture, so "AbC9" and "abc9" both give "guest_abc9".
		if (String.IsNullOrEmpty(guestPass))
		{
			return String.Empty;
		}
		return "guest_" + guestPass.ToLowerInvariant();
	}

	internal void sendAccountCreate(string email, string displayName, string username, string password)
	{
		// The wire order differs from the parameter order: user name, password, email, then
		// display name.
		NetOutgoingMessage msg = createMessage(NetworkCommandType.CreateAccount);
		msg.Write(username ?? String.Empty);
		msg.Write(password ?? String.Empty);
		msg.Write(email ?? String.Empty);
		msg.Write(displayName ?? String.Empty);
		m_currentCommandStatus = NetworkCommandStatus.Outstanding;
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	internal void SendClearGuestAccount(string guestPass)
	{
		// Sends the derived guest user name and the pass, the same pair loginGuest uses. The
		// status is not set to Outstanding, so no reply is waited for here.
		NetOutgoingMessage msg = createMessage(NetworkCommandType.ClearGuestAccount);
		msg.Write(GuestPassForUsername(guestPass));
		msg.Write(guestPass ?? String.Empty);
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	internal void SetAccountAction(CAccountOptionsAction action)
	{
		// Kept until the reply arrives, when readAccountOptionsReply reports the result back to
		// this object.
		m_accountAction = action;
	}

	/// <summary>
	/// A logged-in client sends the stored action at once; otherwise a connection is made for it
	/// and update sends it once connected.
	/// </summary>
	internal void PrepareToChangeAccountOptions()
	{
		// Only a live, logged-in connection is reused. A connection that exists but has not
		// reached Connected takes the reconnect path.
		if (m_loggedIn && m_connection != null && m_connection.Status == NetConnectionStatus.Connected)
		{
			SendAccountOptionChange(m_accountAction);
			startWaitingForServerReply();
		}
		else
		{
			// Forcing CS_NotStarted first makes PrepareConnection start from the patch server even
			// when the current stage would not trigger a restart. update then sends the stored
			// action once connected.
			SetConnectionState(NetworkConnectionStatus.CS_NotStarted);
			PrepareConnection(POST_CONNECT_ACTION.PCON_ACT_CHANGE_ACCOUNT);
		}
	}

	internal void SendAccountOptionChange(CAccountOptionsAction action)
	{
		m_currentCommandStatus = NetworkCommandStatus.Outstanding;
		if (action == null)
		{
			return;
		}
		// Layout: the action as a variable int, then the user name, old password, new password and
		// email strings.
		NetOutgoingMessage msg = createMessage(NetworkCommandType.AccountOptionsChange);
		msg.WriteVariableInt32((int)action.GetAction());
		msg.Write(action.GetUsername());
		msg.Write(action.GetOldPassword());
		msg.Write(action.GetNewPassword());
		msg.Write(action.GetEmail());
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	/// <summary>
	/// Reply to an action sent on a connection made only for it, which is closed afterwards.
	/// </summary>
	private void processAccountOptionsReply(NetIncomingMessage msg)
	{
		// disconnect leaves m_readyToConnect set, so it is cleared after disconnect. This stops
		// update from reconnecting the connection that was made only for this action.
		readAccountOptionsReply(msg);
		disconnect();
		m_readyToConnect = false;
	}

	private void processAccountOptionsReplyConnected(NetIncomingMessage msg)
	{
		// Handles the same reply on a logged-in connection, which stays open.
		readAccountOptionsReply(msg);
	}

	private void readAccountOptionsReply(NetIncomingMessage msg)
	{
		// Reply layout: a status byte, then a message string that is read whether or not the
		// action was accepted.
		NetworkCommandStatus status = (NetworkCommandStatus)msg.ReadByte();
		m_currentNetworkCommandReplyString = msg.ReadString();
		updateStatus(m_currentNetworkCommandReplyString);
		// The answer ends the wait here, so the controller does not alert it a second time.
		m_waitingForServer = SERVER_ACKNOWLEDGEMENT.SERVER_ACKNOWLEDGEMENT_NO_REQUEST;
		// The action object learns the result before the status is stored, so anything polling
		// m_currentCommandStatus finds the action already completed.
		if (m_accountAction != null)
		{
			m_accountAction.Completed(status == NetworkCommandStatus.Accepted, m_currentNetworkCommandReplyString);
		}
		m_currentCommandStatus = status;
	}

	#endregion

	#region characters

	internal void requestCharacterList()
	{
		// The request carries only the command id.
		NetOutgoingMessage msg = createMessage(NetworkCommandType.RequestCharacterList);
		m_currentCommandStatus = NetworkCommandStatus.Outstanding;
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	/// <summary>
	/// Fills the character select page. After a reconnect (PCON_ACT_CONTINUE) the continue is over:
	/// the action becomes a plain login, and the character named for an automated login is started.
	/// </summary>
	private void processCharacterListReply(NetIncomingMessage msg)
	{
		// A rejection is followed only by its reason string. Otherwise the slot count and the last
		// selected id come first.
		NetworkCommandStatus status = (NetworkCommandStatus)msg.ReadByte();
		if (status == NetworkCommandStatus.Rejected)
		{
			m_currentNetworkCommandReplyString = msg.ReadString();
			updateStatus(m_currentNetworkCommandReplyString);
		}
		else
		{
			int numSlots = msg.ReadVariableInt32();
			int lastSelectedID = msg.ReadVariableInt32();
			CCharacterData[] characters = new CCharacterData[numSlots];
			int numCharacters = 0;
			// Each slot starts with a presence byte. A value of 1 means a CHAR record follows; any
			// other value marks an empty slot, which stays null. For three slots flagged 1, 0, 1
			// the array is [char, null, char] and numCharacters is 2.
			for (int i = 0; i < numSlots; i++)
			{
				if (msg.ReadByte() == 1)
				{
					characters[i] = readCharacterSummary(msg);
					numCharacters++;
				}
			}
			// The world's character count follows the filled slots, not the slot count.
			if (m_currentWorld != null)
			{
				m_currentWorld.m_numCharacters = numCharacters;
			}
			if (m_controller.m_characterSelectPage != null)
			{
				m_controller.m_characterSelectPage.setCharacterData(numSlots, characters, lastSelectedID);
			}

			// Handled only once: the action becomes a plain login straight away, so a later
			// character list just fills the page.
			if (m_PostConnectAction == POST_CONNECT_ACTION.PCON_ACT_CONTINUE)
			{
				m_PostConnectAction = POST_CONNECT_ACTION.PCON_ACT_LOGIN;
				for (int i = 0; i < numSlots; i++)
				{
					// A zero or negative automated id never matches, so no game is started and the
					// page is left for the player.
					if (characters[i] != null && automatedLoginCharacterID > 0 && characters[i].m_ServerCharacter_id == (uint)automatedLoginCharacterID)
					{
						m_controller.setPlayer(characters[i].GetName(), characters[i].m_ServerCharacter_id);
						m_controller.m_settings.SetLastSelectedCharacterID(automatedLoginCharacterID);
						// Ends the reply wait here because starting the game is handed to the
						// controller through m_gameStartPending.
						m_waitingForServer = SERVER_ACKNOWLEDGEMENT.SERVER_ACKNOWLEDGEMENT_NO_REQUEST;
						m_controller.m_gameStartPending = true;
						break;
					}
				}
				// Cleared whether or not a character matched, so the automated choice applies to
				// this one list only.
				automatedLoginPlayerName = null;
				automatedLoginCharacterID = 0;
			}
		}
		// Stored last, after the page and player are set, so code polling the status sees the
		// finished result.
		m_currentCommandStatus = status;
	}

	/// <summary>
	/// CHAR block: who the character is and how it looks, as the select page shows it.
	/// </summary>
	private CCharacterData readCharacterSummary(NetIncomingMessage msg)
	{
		CCharacterData data = new CCharacterData();
		// Fields are read in CHAR order: id, name, clan, race, class, gender, level and zone, then
		// the look, then the equipped templates. Race and gender go to both the data and its
		// appearance.
		data.m_ServerCharacter_id = msg.ReadVariableUInt32();
		data.SetName(msg.ReadString());
		data.SetClanName(msg.ReadString());
		RACE_TYPE race = (RACE_TYPE)msg.ReadVariableInt32();
		data.m_raceType = race;
		data.m_classType = (CLASS_TYPE)msg.ReadVariableInt32();
		GENDER gender = (GENDER)msg.ReadVariableInt32();
		data.m_level = (uint)msg.ReadVariableInt32();
		data.m_zone_id = (uint)msg.ReadVariableInt32();

		CCharacterAppearanceData appearance = data.GetAppearance();
		appearance.SetRaceID(race);
		appearance.SetGender(gender);
		appearance.SetFaceID(msg.ReadVariableInt32());
		appearance.setSlot(HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_SKIN, msg.ReadVariableInt32());
		appearance.SetSkinColourID(msg.ReadVariableInt32());
		appearance.SetHairID(msg.ReadVariableInt32());
		appearance.SetHairColour(msg.ReadVariableInt32());
		appearance.SetFaceAccessoryID(msg.ReadVariableInt32());
		appearance.SetFaceAccessoryColourID(msg.ReadVariableInt32());
		// Scale is a float. The two show flags are bytes, and any non-zero value counts as true.
		appearance.SetScale(msg.ReadFloat());
		appearance.SetShowHeadGear(msg.ReadByte() != 0);
		appearance.SetShowFashion(msg.ReadByte() != 0);

		CInventory inventory = data.GetInventory();
		// Always twenty template ids, one per equipment slot. They are read even without an
		// inventory so the next record stays aligned. A zero or negative id leaves the slot as it
		// is.
		for (int slot = 0; slot < 20; slot++)
		{
			int templateID = msg.ReadVariableInt32();
			if (inventory != null && templateID > 0)
			{
				inventory.m_EquipedItems[slot] = inventory.CreateEquipmentAppItem(m_controller.m_masterItemsManager, templateID, slot);
			}
		}
		return data;
	}

	/// <summary>
	/// Layout follows the parameter order: the name string, the race and seven look values as
	/// variable ints, the size as a float, then gender and class.
	/// </summary>
	internal void SendCreateCharacter(string name, RACE_TYPE race, int face, int skin, int skinColour, int hair, int hairColour, int faceAccessory, int faceAccessoryColour, float size, GENDER gender, CLASS_TYPE classType)
	{
		NetOutgoingMessage msg = createMessage(NetworkCommandType.CreateCharacter);
		msg.Write(name);
		msg.WriteVariableInt32((int)race);
		msg.WriteVariableInt32(face);
		msg.WriteVariableInt32(skin);
		msg.WriteVariableInt32(skinColour);
		msg.WriteVariableInt32(hair);
		msg.WriteVariableInt32(hairColour);
		msg.WriteVariableInt32(faceAccessory);
		msg.WriteVariableInt32(faceAccessoryColour);
		msg.Write(size);
		msg.WriteVariableInt32((int)gender);
		msg.WriteVariableInt32((int)classType);
		m_currentCommandStatus = NetworkCommandStatus.Outstanding;
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	/// <summary>
	/// An accepted character becomes the one the game starts with.
	/// </summary>
	private void ProcessCreateCharacterReply(NetIncomingMessage msg)
	{
		NetworkCommandStatus status = (NetworkCommandStatus)msg.ReadByte();
		if (status == NetworkCommandStatus.Accepted)
		{
			// An accepted reply carries the new character's id and name; a refused one carries
			// only the reason.
			uint characterID = msg.ReadVariableUInt32();
			string name = msg.ReadString();
			m_controller.setPlayer(name, characterID);
			m_controller.m_settings.SetLastSelectedCharacterID((int)characterID);
			if (m_currentWorld != null)
			{
				// Counts the new character in the current world, in line with the count set from
				// the character list.
				m_currentWorld.m_numCharacters++;
			}
		}
		else
		{
			m_currentNetworkCommandReplyString = msg.ReadString();
			updateStatus(m_currentNetworkCommandReplyString);
		}
		m_currentCommandStatus = status;
	}

	/// <summary>
	/// The status goes to Outstanding first, so the character list's Accepted cannot pass for the
	/// start-game reply.
	/// </summary>
	internal void sendStartGame(uint characterID, string characterName)
	{
		NetOutgoingMessage msg = createMessage(NetworkCommandType.StartGame);
		// Layout: the character id as a variable uint, then the name string.
		msg.WriteVariableUInt32(characterID);
		msg.Write(characterName ?? String.Empty);
		m_currentCommandStatus = NetworkCommandStatus.Outstanding;
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	/// <summary>
	/// CHAR, STATS, BASE, INV and SKILLS. The character's zone becomes the game's zone.
	/// </summary>
	private CCharacterData ReadFullCharacterData(NetIncomingMessage msg)
	{
		// The blocks are read in the server's order. Each reader consumes its whole block even
		// when the game or player does not exist yet.
		CCharacterData data = readCharacterSummary(msg);
		CPlayableCharacter player = (CGame.Instance != null) ? CGame.Instance.GetPlayer() : null;
		readStats(data, player, msg);
		readBaseStats(msg);
		readInventoryWithMoney(msg, (CGame.Instance != null) ? CGame.Instance.m_playersInvent : null);
		readSkillList(msg);
		// The zone is applied only after every block has been read.
		m_controller.setGameZone((int)data.m_zone_id);
		return data;
	}

	/// <summary>
	/// STATS block. With no data the fields are read and dropped.
	/// </summary>
	private void readStats(CCharacterData data, CPlayableCharacter player, NetIncomingMessage msg)
	{
		// All twenty-five values are read before any null test, so the message stays aligned even
		// when there is nothing to fill. Experience, attack range and max speed are floats; the
		// rest are variable ints.
		int level = msg.ReadVariableInt32();
		int health = msg.ReadVariableInt32();
		int maxHealth = msg.ReadVariableInt32();
		int energy = msg.ReadVariableInt32();
		int maxEnergy = msg.ReadVariableInt32();
		float experience = msg.ReadFloat();
		int strength = msg.ReadVariableInt32();
		int dexterity = msg.ReadVariableInt32();
		int focus = msg.ReadVariableInt32();
		int vitality = msg.ReadVariableInt32();
		int attributePoints = msg.ReadVariableInt32();
		int skillPoints = msg.ReadVariableInt32();
		int armour = msg.ReadVariableInt32();
		int attack = msg.ReadVariableInt32();
		int defence = msg.ReadVariableInt32();
		int weaponDamage = msg.ReadVariableInt32();
		float attackRange = msg.ReadFloat();
		int attackSpeed = msg.ReadVariableInt32();
		float maxSpeed = msg.ReadFloat();
		int encumbrance = msg.ReadVariableInt32();
		int fastTravelLimit = msg.ReadVariableInt32();
		int soloBankItemLimit = msg.ReadVariableInt32();
		int pvpLevel = msg.ReadVariableInt32();
		int pvpRating = msg.ReadVariableInt32();
		int pvpExperience = msg.ReadVariableInt32();

		if (data == null)
		{
			return;
		}
		// Level and the PvP values are stored on the data itself; the rest need its details
		// object.
		data.m_level = (uint)level;
		data.m_pvpLevel = pvpLevel;
		data.m_pvpRating = pvpRating;
		CCharacterDetails details = data.CharacterDetails;
		if (details == null)
		{
			return;
		}
		details.SetMaxHealth(maxHealth);
		details.SetHealth(health);
		details.SetMaxEnergy(maxEnergy);
		details.SetEnergy(energy);
		details.SetExperience(experience);
		details.m_strength = strength;
		details.m_dexterity = dexterity;
		details.m_focus = focus;
		details.m_vitality = vitality;
		details.SetAttributePoints(attributePoints);
		details.m_skillPoints = skillPoints;
		details.SetArmourValue(armour);
		details.SetAttack(attack);
		details.SetDefence(defence);
		details.SetWeaponDamage(weaponDamage);
		details.SetAttackRange(attackRange);
		details.SetAttackSpeed(attackSpeed);
		details.SetMaxSpeed(maxSpeed);
		details.SetEncumbrance(encumbrance);
		details.SetFastTravelLimit(fastTravelLimit);
		details.SetSoloBankItemLimit(soloBankItemLimit);
		details.m_pvpExperience = pvpExperience;
	}

	/// <summary>
	/// BASE block: the attributes before item bonuses.
	/// </summary>
	private void readBaseStats(NetIncomingMessage msg)
	{
		// The four values are always consumed, and they are applied only when the player exists.
		int strength = msg.ReadVariableInt32();
		int dexterity = msg.ReadVariableInt32();
		int focus = msg.ReadVariableInt32();
		int vitality = msg.ReadVariableInt32();
		if (CGame.Instance != null && CGame.ThePlayer != null)
		{
			CPlayableCharacter player = CGame.ThePlayer;
			player.SetBaseStrength(strength);
			player.SetBaseDexterity(dexterity);
			player.SetBaseFocus(focus);
			player.SetBaseVitality(vitality);
		}
	}

	/// <summary>
	/// Item records after the coins. A bank has no equipped section; otherwise the equipped
	/// slots are replaced first.
	/// </summary>
	internal void readInventory(NetIncomingMessage msg, CInventory inv, bool isBank)
	{
		// Equipped slots are cleared before reading, so a slot the server does not list ends up
		// empty. Carried items are only ever added, so a caller that wants to refresh a list
		// clears it first, as the bank reply does.
		if (!isBank)
		{
			if (inv != null)
			{
				inv.clearEquipedItems();
			}
			int numEquipped = msg.ReadVariableInt32();
			for (int i = 0; i < numEquipped; i++)
			{
				// Each equipped record is a slot number followed by an ITEM. A slot outside the
				// array, or an unknown template, is read and then dropped.
				int slot = msg.ReadVariableInt32();
				CItem item = readItem(msg);
				if (inv != null && item != null && slot >= 0 && slot < inv.m_EquipedItems.Length)
				{
					// Only the equipped records get this flag; the items added through
					// addToInventory below do not.
					item.m_equiped = true;
					inv.m_EquipedItems[slot] = item;
				}
			}
		}
		// Carried items follow as a count and then ITEM records, for banks and inventories alike.
		int numItems = msg.ReadVariableInt32();
		for (int i = 0; i < numItems; i++)
		{
			CItem item = readItem(msg);
			if (inv != null && item != null)
			{
				inv.addToInventory(item);
			}
		}
	}

	/// <summary>
	/// ITEM: server id, template id, count, bound, charges, favourite. An unknown template gives
	/// no item.
	/// </summary>
	private CItem readItem(NetIncomingMessage msg)
	{
		// All six fields are read before the template lookup, so an unknown template still leaves
		// the message at the next record. For example, the values 51, 1200, 3, 1, 0, 0 give a
		// stack of three of template 1200 with server id 51, bound, no charges and not a
		// favourite.
		int serverID = msg.ReadVariableInt32();
		int templateID = msg.ReadVariableInt32();
		int count = msg.ReadVariableInt32();
		bool bound = msg.ReadByte() == 1;
		int charges = msg.ReadVariableInt32();
		bool favourite = msg.ReadByte() == 1;
		CItemTemplate template = m_controller.m_masterItemsManager.GetItemTemplateForID(templateID);
		if (template == null)
		{
			CUtilities.logDebug("readItem: unknown item template " + templateID);
			return null;
		}
		CItem item = new CItem(template, serverID, count);
		item.m_bound = bound;
		item.m_remainingCharges = charges;
		item.IsFavourite = favourite;
		return item;
	}

	/// <summary>
	/// SKILLS: the player's skills are replaced by the list.
	/// </summary>
	private void readSkillList(NetIncomingMessage msg)
	{
		// Skills are replaced, not merged: the list is cleared before the new entries are read.
		CPlayableCharacter player = (CGame.Instance != null) ? CGame.Instance.GetPlayer() : null;
		if (player != null)
		{
			player.m_Skills.Clear();
		}
		int numSkills = msg.ReadVariableInt32();
		for (int i = 0; i < numSkills; i++)
		{
			// Each skill is an id, a level and a max level as variable ints, then the weapon delay
			// as a float. An unknown skill id is skipped after all four values are read.
			int skillID = msg.ReadVariableInt32();
			int level = msg.ReadVariableInt32();
			int maxLevel = msg.ReadVariableInt32();
			float weaponDelay = msg.ReadFloat();
			if (player != null)
			{
				CSkillTemplate template = CGame.Instance.GetSkillTemplateManager().GetSkillTemplateForID(skillID);
				if (template != null)
				{
					player.m_Skills.Add(new CSkill(template, level, maxLevel, 0, weaponDelay));
				}
			}
		}
	}

	internal void sendZoningFinished()
	{
		// Carries only the command id.
		NetOutgoingMessage msg = createMessage(NetworkCommandType.ZoningFinished);
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	#endregion

	#region zoning and player

	internal void SendZoningRequest(int zonePointID)
	{
		NetOutgoingMessage msg = createMessage(NetworkCommandType.ZoningRequest);
		msg.WriteVariableInt32(zonePointID);
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	internal void SendTeleportRequest(int senderID, int teleportID)
	{
		// Layout: the sender id, then the teleport id, both as variable ints.
		NetOutgoingMessage msg = createMessage(NetworkCommandType.TeleportRequest);
		msg.WriteVariableInt32(senderID);
		msg.WriteVariableInt32(teleportID);
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	internal void SendCharacterStuck()
	{
		NetOutgoingMessage msg = createMessage(NetworkCommandType.CharacterStuck);
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	internal void SendResurrectionMessage(bool useItem, int itemInventoryID)
	{
		NetOutgoingMessage msg = createMessage(NetworkCommandType.Resurrection);
		// The item id is sent even when useItem is false.
		msg.Write((byte)(useItem ? 1 : 0));
		msg.WriteVariableInt32(itemInventoryID);
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	internal void SendUpdateCharacterOptions(bool showHelmet, bool showFashion)
	{
		NetOutgoingMessage msg = createMessage(NetworkCommandType.CharacterOptionsUpdate);
		// Two flag bytes, where 1 means shown.
		msg.Write((byte)(showHelmet ? 1 : 0));
		msg.Write((byte)(showFashion ? 1 : 0));
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	private void processPlayerSpawnPointDiscovered(NetIncomingMessage msg)
	{
		int teleportID = msg.ReadVariableInt32();
		if (CGame.Instance != null)
		{
			CGame.Instance.TeleportLocationDiscovered(teleportID);
		}
	}

	private void processPlayerRespawn(NetIncomingMessage msg)
	{
		int characterID = msg.ReadVariableInt32();
		Vector3 pos;
		// The position is three floats in x, y, z order, read before the health.
		pos.x = msg.ReadFloat();
		pos.y = msg.ReadFloat();
		pos.z = msg.ReadFloat();
		int health = msg.ReadVariableInt32();
		if (CGame.Instance != null)
		{
			CGame.Instance.RespawnPlayer(characterID, pos, health);
		}
	}

	/// <summary>
	/// VU id, then APP; the record and any shown character take the new look.
	/// </summary>
	private void processAppearanceUpdate(NetIncomingMessage msg)
	{
		int characterID = (int)msg.ReadVariableUInt32();
		// Three cases. A known basic PC record takes the new look and refreshes its model when the
		// update reports a change and a character exists. An unknown id equal to the player's own
		// id goes to readPlayerAppearance. Any other id is passed to the static
		// CBasicPC.updateAppearance with the message.
		CBasicPC pc = (CGame.Instance != null) ? CGame.Instance.getBasicPC(characterID) : null;
		if (pc == null && CGame.Instance != null && CGame.ThePlayer != null && CGame.ThePlayer.CharacterData.m_ServerCharacter_id == (uint)characterID)
		{
			readPlayerAppearance(msg, CGame.ThePlayer);
			return;
		}
		if (pc == null)
		{
			CBasicPC.updateAppearance(msg);
			return;
		}
		CCharacter character = CGame.Instance.GetCharacterForID(characterID);
		if (pc.updateAppearance(m_controller.m_masterItemsManager, msg, character) && character != null)
		{
			character.RefreshModel(CBGLoadingTask.Priority.Low, false);
		}
	}

	/// <summary>
	/// The player's own look (APP): the helmet and fashion options are applied and the model
	/// rebuilt; the other slots are read past.
	/// </summary>
	private void readPlayerAppearance(NetIncomingMessage msg, CPlayableCharacter player)
	{
		// Entries are pairs of slot id and value, and the value's width depends on the slot. A new
		// slot type needs a case here that reads the right width, because the default reads a
		// variable int and a wrong width misreads everything after it.
		int count = msg.ReadVariableInt32();
		for (int i = 0; i < count; i++)
		{
			HW_CHARACTER_SLOT_IDS slot = (HW_CHARACTER_SLOT_IDS)msg.ReadVariableInt32();
			switch (slot)
			{
				case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_SHOW_HEADGEAR:
					player.CharacterData.GetAppearance().SetShowHeadGear(msg.ReadByte() == 1);
					break;
				case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_SHOW_FASHION:
					player.CharacterData.GetAppearance().SetShowFashion(msg.ReadByte() == 1);
					break;
				case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_ATTACK_RANGE:
				case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_SCALE:
					msg.ReadFloat();
					break;
				case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_NAME:
				case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_CLAN_NAME:
					msg.ReadString();
					break;
				// These five slots carry no value at all.
				case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_CREATURESKIN:
				case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_CREATURESKIN_COLOUR:
				case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_RIG:
				case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_SERVER_ID:
				case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_ZONE_ID:
					break;
				default:
					msg.ReadVariableInt32();
					break;
			}
		}
		// The model is rebuilt even when the count is zero.
		player.RefreshModel(CBGLoadingTask.Priority.Low, false);
	}

	private void processBasicAppearanceUpdate(NetIncomingMessage msg)
	{
		int characterID = (int)msg.ReadVariableUInt32();
		// Works like processAppearanceUpdate, but without the player case and without a model
		// refresh.
		CBasicPC pc = (CGame.Instance != null) ? CGame.Instance.getBasicPC(characterID) : null;
		if (pc == null)
		{
			CBasicPC.updateAppearance(msg);
			return;
		}
		pc.updateAppearance(m_controller.m_masterItemsManager, msg, null);
	}

	#endregion

	#region chat and misc sends

	internal void sendChatMessage(string text, HW_CHAT_BOX_CHANNEL channel, string senderName)
	{
		NetOutgoingMessage msg = createMessage(NetworkCommandType.ChatMessage);
		// Layout: the channel as a variable int, then the text and the sender name.
		msg.WriteVariableInt32((int)channel);
		msg.Write(text ?? String.Empty);
		msg.Write(senderName ?? String.Empty);
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	internal void sendSupportRequest(string subject, string body)
	{
		NetOutgoingMessage msg = createMessage(NetworkCommandType.SupportRequest);
		msg.Write(subject ?? String.Empty);
		msg.Write(body ?? String.Empty);
		// Stays Outstanding until processSupportRequestReply stores the status.
		m_currentCommandStatus = NetworkCommandStatus.Outstanding;
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	private void processSupportRequestReply(NetIncomingMessage msg)
	{
		NetworkCommandStatus status = (NetworkCommandStatus)msg.ReadByte();
		m_currentNetworkCommandReplyString = msg.ReadString();
		updateStatus(m_currentNetworkCommandReplyString);
		// A non-empty reply is also shown in the chat box's system channel.
		if (CGame.Instance != null && !String.IsNullOrEmpty(m_currentNetworkCommandReplyString))
		{
			CGame.Instance.AddLine(m_currentNetworkCommandReplyString, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0, true);
		}
		m_currentCommandStatus = status;
	}

	internal void SendSettingInfo()
	{
		GameSettings settings = m_controller.m_settings;
		NetOutgoingMessage msg = createMessage(NetworkCommandType.SettingsMessage);
		// The count must equal the number of pairs that follow. Each pair is a setting type and a
		// flag byte.
		msg.WriteVariableInt32(2);
		msg.WriteVariableInt32((int)SettingTypes.ST_DeviceNotifications);
		msg.Write((byte)(settings.GetDeviceNotifications() ? 1 : 0));
		msg.WriteVariableInt32((int)SettingTypes.ST_EmailNotifications);
		msg.Write((byte)(settings.GetEmailNotifications() ? 1 : 0));
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	/// <summary>
	/// The server's copy of the settings; applied without being sent back.
	/// </summary>
	private void ProcessSettingInfo(NetIncomingMessage msg)
	{
		int count = msg.ReadVariableInt32();
		for (int i = 0; i < count; i++)
		{
			SettingTypes setting = (SettingTypes)msg.ReadVariableInt32();
			// The flag byte is read for every entry before the switch, so setting types not
			// handled here are skipped without breaking the loop.
			bool value = msg.ReadByte() == 1;
			switch (setting)
			{
				case SettingTypes.ST_DeviceNotifications:
					m_controller.m_settings.SetDeviceNotifications(value, false);
					break;
				case SettingTypes.ST_EmailNotifications:
					m_controller.m_settings.SetEmailNotifications(value, false);
					break;
				case SettingTypes.ST_RegisterRequired:
					// Only the server sets this value; SendSettingInfo never sends it.
					m_controller.m_settings.SetGuestRegisterRequired(value);
					break;
			}
		}
	}

	internal void SendTutorialCompleted(int tutorialID)
	{
		NetOutgoingMessage msg = createMessage(NetworkCommandType.Tutorial);
		msg.WriteVariableInt32(tutorialID);
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	/// <summary>
	/// The tutorials the server holds as completed.
	/// </summary>
	private void ProcessTutorialMessage(NetIncomingMessage msg)
	{
		// The ids are read even without a player. RecheckRequired runs once, after all the listed
		// tutorials are marked.
		int count = msg.ReadVariableInt32();
		CPlayableCharacter player = (CGame.Instance != null) ? CGame.ThePlayer : null;
		for (int i = 0; i < count; i++)
		{
			int tutorialID = msg.ReadVariableInt32();
			if (player != null)
			{
				Tutorial tutorial = player.TutorialManager.GetTutorialForID(tutorialID);
				if (tutorial != null)
				{
					tutorial.TutorialComplete = true;
				}
			}
		}
		if (player != null)
		{
			player.TutorialManager.RecheckRequired();
		}
	}

	internal void SendOptionSelected(int popupID, int value)
	{
		NetOutgoingMessage msg = createMessage(NetworkCommandType.OptionSelected);
		msg.WriteVariableInt32(popupID);
		msg.WriteVariableInt32(value);
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	private void ProcessInGamePopup(NetIncomingMessage msg)
	{
		// Layout: the popup id, then the content string, which is passed to CXML_Popup as it is.
		int popupID = msg.ReadVariableInt32();
		string content = msg.ReadString();
		if (m_controller.GetXMLPopupContainer() != null)
		{
			m_controller.GetXMLPopupContainer().AddPopup(new CXML_Popup(m_controller, popupID, content));
		}
	}

	private void ProcessOpenWebPage(NetIncomingMessage msg)
	{
		// An empty URL opens nothing.
		string url = msg.ReadString();
		if (!String.IsNullOrEmpty(url))
		{
			Application.OpenURL(url);
		}
	}

	private void ProcessOpenGuiPage(NetIncomingMessage msg)
	{
		int screen = msg.ReadVariableInt32();
		// The screen already shown is left as it is: setNextScreen fades to black, and only a
		// real switch fades back.
		if (CGame.Instance != null && CGame.Instance.m_activeScreen != (CGame.GameScreen)screen)
		{
			CGame.Instance.setNextScreen((CGame.GameScreen)screen);
		}
	}

	private void ProcessPlaySound(NetIncomingMessage msg)
	{
		int soundID = msg.ReadVariableInt32();
		if (m_controller.SoundManager != null)
		{
			m_controller.SoundManager.playASimpleSound((HW_SOUND_EFFECT_ID)soundID);
		}
	}

	/// <summary>
	/// Points the player's help arrow at a place, a zone or a mob.
	/// </summary>
	private void ProcessShowPlayerHelp(NetIncomingMessage msg)
	{
		// Every field is read before the player check: help type, zone, destination x, y and z,
		// then the mob id.
		int helpType = msg.ReadVariableInt32();
		int zoneID = msg.ReadVariableInt32();
		Vector3 destination;
		destination.x = msg.ReadFloat();
		destination.y = msg.ReadFloat();
		destination.z = msg.ReadFloat();
		int mobID = msg.ReadVariableInt32();
		if (CGame.Instance != null && CGame.ThePlayer != null)
		{
			CPlayableCharacter player = CGame.ThePlayer;
			player.SetHelpType((HelpInfo.TargetType)helpType);
			player.SetHelpZoneID(zoneID);
			player.SetHelpDestination(destination);
			player.SetHelpMobID(mobID);
			player.SetHelpArrowOn(true);
		}
	}

	/// <summary>
	/// S popup: the rate-us popup's page, shown as an XML popup.
	/// </summary>
	private void ProcessRateUs(NetIncomingMessage msg)
	{
		// The message carries no popup id, so -1 is used. An empty page shows nothing.
		string content = msg.ReadString();
		if (m_controller.GetXMLPopupContainer() != null && !String.IsNullOrEmpty(content))
		{
			m_controller.GetXMLPopupContainer().AddPopup(new CXML_Popup(m_controller, -1, content));
		}
	}

	internal void SendLikedOnSocialNetwork(string userID, SOCIAL_NETWORKING_TYPE network)
	{
		NetOutgoingMessage msg = createMessage(NetworkCommandType.LikedOnSocialNetwork);
		// Layout: the user id string, then the network as a variable int.
		msg.Write(userID ?? String.Empty);
		msg.WriteVariableInt32((int)network);
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	internal void SendSentPostViaSocialNetwork(string userID, SOCIAL_NETWORKING_TYPE network, SOCIAL_NETWORKING_POST_TYPE postType, int level, int followers)
	{
		NetOutgoingMessage msg = createMessage(NetworkCommandType.SentPostViaSocialNetwork);
		// Layout follows the parameters: user id, network, post type, level and follower count.
		msg.Write(userID ?? String.Empty);
		msg.WriteVariableInt32((int)network);
		msg.WriteVariableInt32((int)postType);
		msg.WriteVariableInt32(level);
		msg.WriteVariableInt32(followers);
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	internal void SendErrorReport(string report)
	{
		NetOutgoingMessage msg = createMessage(NetworkCommandType.ErrorReport);
		msg.Write(report ?? String.Empty);
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	internal void ReqServerDynamicDataMessage(string key)
	{
		NetOutgoingMessage msg = createMessage(NetworkCommandType.ServerDynamicDataRequest);
		msg.Write(key ?? String.Empty);
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	/// <summary>
	/// S key, S data; the bounty board's data ("BB-DATA") goes to the bounty board.
	/// </summary>
	private void RecServerDynamicDataMessage(NetIncomingMessage msg)
	{
		string key = msg.ReadString();
		string data = msg.ReadString();
		// The key is compared with ordinal, case-sensitive equality. Any other key is only logged.
		if (key == "BB-DATA")
		{
			BountyBoard.RecBounties(data);
		}
		else
		{
			CUtilities.logDebug("dynamic data " + key + ": " + data);
		}
	}

	private void processLeaderBoardUpdate(NetIncomingMessage msg)
	{
		// Both fields are read but only logged.
		string leaderBoardID = msg.ReadString();
		int score = msg.ReadVariableInt32();
		CUtilities.logDebug("leaderboard " + leaderBoardID + " score " + score);
	}

	private void processUpdateAchievementUpdate(NetIncomingMessage msg)
	{
		string achievementID = msg.ReadString();
		float percentComplete = msg.ReadFloat();
		CUtilities.logDebug("achievement " + achievementID + " " + percentComplete + "%");
	}

	#endregion

	#region offers and platinum

	internal void SendOpenW3iPage()
	{
		// The three offer pages differ only in the number sent: 0, 1 or 2.
		sendOpenOffersPage(0);
	}

	internal void SendOpenSuperSonicOffersPage()
	{
		sendOpenOffersPage(1);
	}

	internal void SendOpenSpecialOffersPage()
	{
		sendOpenOffersPage(2);
	}

	private void sendOpenOffersPage(int offersPage)
	{
		NetOutgoingMessage msg = createMessage(NetworkCommandType.OpenOffersPage);
		msg.WriteVariableInt32(offersPage);
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	/// <summary>
	/// S url of the offers page the server chose.
	/// </summary>
	private void ProcessOfferMessage(NetIncomingMessage msg)
	{
		string url = msg.ReadString();
		// As with ProcessOpenWebPage, an empty URL opens nothing.
		if (!String.IsNullOrEmpty(url))
		{
			Application.OpenURL(url);
		}
	}

	private void ProcessPlatinumBundleInfo(NetIncomingMessage msg)
	{
		// The bundle list is replaced: it is cleared first, then filled with one entry per record
		// of id, identifier, text and price.
		m_controller.ClearPlatinumBundles();
		int count = msg.ReadVariableInt32();
		for (int i = 0; i < count; i++)
		{
			int bundleID = msg.ReadVariableInt32();
			string identifier = msg.ReadString();
			string text = msg.ReadString();
			string price = msg.ReadString();
			m_controller.GetPlatinumBundles().Add(new CPlatinumBundleInfo(bundleID, identifier, text, price));
		}
	}

	/// <summary>
	/// B status, S message, VI platinum: the store receipt's result and the platinum now held.
	/// </summary>
	private void ProcessPlatinumConfirmation(NetIncomingMessage msg)
	{
		// The platinum total is applied whatever the status. The alert appears only when a message
		// came with it, and its title depends on the status.
		NetworkCommandStatus status = (NetworkCommandStatus)msg.ReadByte();
		string message = msg.ReadString();
		int platinum = msg.ReadVariableInt32();
		if (CGame.Instance != null && CGame.ThePlayer != null)
		{
			CGame.ThePlayer.SetPlatinum(platinum);
		}
		if (!String.IsNullOrEmpty(message))
		{
			m_controller.CreateAlert((status == NetworkCommandStatus.Accepted) ? "Purchase complete" : "Purchase failed", message);
		}
	}

	/// <summary>
	/// S product: the server asks for a store purchase of a platinum bundle; the item shop's store
	/// flow does the buying.
	/// </summary>
	private void ProcessAttemptPremiumPurchase(NetIncomingMessage msg)
	{
		string productID = msg.ReadString();
		// When the shop is already shown, nothing happens beyond reading the product id.
		if (CGame.Instance != null && CGame.Instance.m_activeScreen != CGame.GameScreen.ItemShop)
		{
			CUtilities.logDebug("premium purchase requested: " + productID);
			CGame.Instance.setNextScreen(CGame.GameScreen.ItemShop);
		}
	}

	#endregion

	#region items

	internal void sendItemSwap(char inventoryType, int serverID1, int templateID1, int serverID2, int templateID2)
	{
		NetOutgoingMessage msg = createMessage(NetworkCommandType.InventoryItemSwap);
		// The inventory type char is narrowed to one byte, so only its low eight bits go out. Two
		// server id and template id pairs follow.
		msg.Write((byte)inventoryType);
		msg.WriteVariableInt32(serverID1);
		msg.WriteVariableInt32(templateID1);
		msg.WriteVariableInt32(serverID2);
		msg.WriteVariableInt32(templateID2);
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	internal void SendEquipItem(CItem item, int slot)
	{
		NetOutgoingMessage msg = createMessage(NetworkCommandType.EquipItem);
		// Layout shared with SendUnequipItem: server inventory id, template id, then slot.
		msg.WriteVariableInt32(item.m_ServerInventoryID);
		msg.WriteVariableInt32(item.GetTemplateID());
		msg.WriteVariableInt32(slot);
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	internal void SendUnequipItem(CItem item, int slot)
	{
		NetOutgoingMessage msg = createMessage(NetworkCommandType.UnequipItem);
		msg.WriteVariableInt32(item.m_ServerInventoryID);
		msg.WriteVariableInt32(item.GetTemplateID());
		msg.WriteVariableInt32(slot);
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	internal void sendDeleteItem(CItem item)
	{
		// Deletes the whole stack by sending the item's current count.
		sendDeleteNumberOfItem(item, item.getNumber());
	}

	internal void sendDeleteNumberOfItem(CItem item, int count)
	{
		NetOutgoingMessage msg = createMessage(NetworkCommandType.DeleteItem);
		msg.WriteVariableInt32(item.m_ServerInventoryID);
		msg.WriteVariableInt32(item.GetTemplateID());
		msg.WriteVariableInt32(count);
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	internal void requestUseItem(int inventoryID, int targetID, int targetType)
	{
		NetOutgoingMessage msg = createMessage(NetworkCommandType.UseItem);
		msg.WriteVariableInt32(inventoryID);
		msg.WriteVariableInt32(targetID);
		msg.WriteVariableInt32(targetType);
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	internal void SendFavouriteItem(CItem item, bool isFavourite)
	{
		NetOutgoingMessage msg = createMessage(NetworkCommandType.FavouriteItem);
		msg.WriteVariableInt32(item.m_ServerInventoryID);
		msg.Write((byte)(isFavourite ? 1 : 0));
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	/// <summary>
	/// One HUD slot set: its id, then per slot the icon type and the item or skill id.
	/// </summary>
	internal void sendHudSlots(CSlotSet set)
	{
		NetOutgoingMessage msg = createMessage(NetworkCommandType.HUDSlotsUpdate);
		// Each slot is written as its icon type and server id, once for every slot in the set.
		msg.WriteVariableInt32(set.GetSetID());
		msg.WriteVariableInt32(set.GetNumSlotsInSet());
		for (int i = 0; i < set.GetNumSlotsInSet(); i++)
		{
			CHudItem slot = set.GetSlot(i);
			msg.WriteVariableInt32((int)slot.m_itemType);
			msg.WriteVariableInt32(slot.m_serverID);
		}
		// The set is marked unchanged before the send, so it counts as saved once this message is
		// queued.
		set.SetChanged(false);
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	private void ProcessHudUpdate(NetIncomingMessage msg)
	{
		// Sets are created, or resized to the sent capacity. Slot entries are read even without a
		// slot manager so later sets stay aligned.
		CHUDSlotManager slotManager = (CGame.Instance != null) ? CGame.Instance.GetSlotManager() : null;
		int numSets = msg.ReadVariableInt32();
		for (int i = 0; i < numSets; i++)
		{
			int setID = msg.ReadVariableInt32();
			int numSlots = msg.ReadVariableInt32();
			CSlotSet set = null;
			if (slotManager != null)
			{
				set = slotManager.GetSetFromID(setID);
				if (set == null)
				{
					set = slotManager.AddSetWithIDAndCapacity(setID, numSlots);
				}
				else
				{
					set.SetCapacity(numSlots);
				}
			}
			for (int j = 0; j < numSlots; j++)
			{
				ICON_TYPE iconType = (ICON_TYPE)msg.ReadVariableInt32();
				int serverID = msg.ReadVariableInt32();
				if (set != null)
				{
					set.SetSlot(j, new CHudItem(iconType, j, serverID));
				}
			}
			if (set != null)
			{
				// A set filled from the server is marked unchanged, as sendHudSlots does after a
				// send.
				set.SetChanged(false);
			}
		}
		if (CGame.Instance != null)
		{
			// The skill HUD is refreshed once, after every set has been read.
			CGame.Instance.RefreshSkillHud();
		}
	}

	/// <summary>
	/// B status; a rejection carries its reason, then every item reply carries the inventory the
	/// server now holds (INV), which undoes any local change the server refused; an open
	/// inventory page is laid out again.
	/// </summary>
	private void readItemReply(NetIncomingMessage msg)
	{
		NetworkCommandStatus status = (NetworkCommandStatus)msg.ReadByte();
		if (status == NetworkCommandStatus.Rejected)
		{
			m_currentNetworkCommandReplyString = msg.ReadString();
			updateStatus(m_currentNetworkCommandReplyString);
			if (CGame.Instance != null && !String.IsNullOrEmpty(m_currentNetworkCommandReplyString))
			{
				// Shown in the system channel with false as the last argument, whereas the support
				// and ability replies pass true.
				CGame.Instance.AddLine(m_currentNetworkCommandReplyString, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0, false);
			}
		}
		// Read on both outcomes, so the inventory block always follows the status and any reason.
		readInventoryWithMoney(msg, (CGame.Instance != null) ? CGame.Instance.m_playersInvent : null);
		m_currentCommandStatus = status;
		if (CGame.Instance != null)
		{
			CGame.Instance.RefreshSkillPage(false, true);
			if (CGame.Instance.m_UI_Inventory != null)
			{
				CGame.Instance.m_UI_Inventory.layout();
			}
		}
	}

	private void processItemSwapReply(NetIncomingMessage msg)
	{
		readItemReply(msg);
	}

	private void processEquipItemReply(NetIncomingMessage msg)
	{
		readItemReply(msg);
		if (CGame.Instance != null && CGame.ThePlayer != null)
		{
			// Equipping changes the look, so the player's model is rebuilt after the inventory has
			// been read.
			CGame.ThePlayer.RefreshModel(CBGLoadingTask.Priority.Low, false);
		}
	}

	private void processDeleteItemReply(NetIncomingMessage msg)
	{
		readItemReply(msg);
	}

	private void processUseItemReply(NetIncomingMessage msg)
	{
		readItemReply(msg);
	}

	internal void PlayerIsInShop(bool inShop)
	{
		NetOutgoingMessage msg = createMessage(NetworkCommandType.PlayerInShop);
		msg.Write((byte)(inShop ? 1 : 0));
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	/// <summary>
	/// (false, false, 0, 0, 0) opens the bank; a move carries the direction, item and count.
	/// </summary>
	internal void sendBankMessage(bool isMove, bool toBank, int inventoryID, int templateID, int count)
	{
		NetOutgoingMessage msg = createMessage(NetworkCommandType.BankingMessage);
		msg.Write((byte)(isMove ? 1 : 0));
		msg.Write((byte)(toBank ? 1 : 0));
		msg.WriteVariableInt32(inventoryID);
		msg.WriteVariableInt32(templateID);
		msg.WriteVariableInt32(count);
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	/// <summary>
	/// B status (S reason if refused), VI bank coins, the bank's items, then the player's INV;
	/// an open bank page shows both sides again.
	/// </summary>
	private void processBankMessageReply(NetIncomingMessage msg)
	{
		NetworkCommandStatus status = (NetworkCommandStatus)msg.ReadByte();
		if (status == NetworkCommandStatus.Rejected)
		{
			m_currentNetworkCommandReplyString = msg.ReadString();
			updateStatus(m_currentNetworkCommandReplyString);
		}
		// The bank coins are read even when no bank page is open.
		BankPage bank = (CGame.Instance != null) ? CGame.Instance.m_UI_Bank : null;
		CInventory bankInventory = (bank != null) ? bank.BankInventory : null;
		int bankCoins = msg.ReadVariableInt32();
		if (bankInventory != null)
		{
			bankInventory.m_coins = bankCoins;
			// The bank's items are cleared first because readInventory only adds items.
			bankInventory.clearInventoryItems();
		}
		// true skips the equipped section, which a bank does not have.
		readInventory(msg, bankInventory, true);
		readInventoryWithMoney(msg, (CGame.Instance != null) ? CGame.Instance.m_playersInvent : null);
		m_currentCommandStatus = status;
		if (bank != null)
		{
			bank.layout();
		}
	}

	#endregion

	#region combat, abilities and status effects

	internal void sendStartAttackingMessage(uint targetID, CHARACTER_TYPE targetType)
	{
		NetOutgoingMessage msg = createMessage(NetworkCommandType.StartAttacking);
		// Layout: the target id as a variable uint, then its type as a variable int.
		msg.WriteVariableUInt32(targetID);
		msg.WriteVariableInt32((int)targetType);
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	internal void sendStopAttackingMessage()
	{
		NetOutgoingMessage msg = createMessage(NetworkCommandType.StopAttacking);
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	internal void requestLearnAbility(int abilityID, int level)
	{
		NetOutgoingMessage msg = createMessage(NetworkCommandType.LearnAbility);
		msg.WriteVariableInt32(abilityID);
		msg.WriteVariableInt32(level);
		m_currentCommandStatus = NetworkCommandStatus.Outstanding;
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	private void processLearnAbilityReply(NetIncomingMessage msg)
	{
		// A rejection carries its reason, which is shown in chat; an acceptance carries the new
		// ABIL list.
		NetworkCommandStatus status = (NetworkCommandStatus)msg.ReadByte();
		if (status == NetworkCommandStatus.Rejected)
		{
			m_currentNetworkCommandReplyString = msg.ReadString();
			updateStatus(m_currentNetworkCommandReplyString);
			if (CGame.Instance != null)
			{
				CGame.Instance.AddLine(m_currentNetworkCommandReplyString, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0, true);
			}
		}
		else
		{
			readAbilityList(msg);
		}
		m_currentCommandStatus = status;
	}

	private void processAbilityUpdate(NetIncomingMessage msg)
	{
		readAbilityList(msg);
	}

	/// <summary>
	/// ABIL: the player's abilities are replaced by the list.
	/// </summary>
	private void readAbilityList(NetIncomingMessage msg)
	{
		// Each entry is three variable ints: ability id, level and combined level. They are read
		// even without a player.
		CCharacterData data = (CGame.Instance != null && CGame.ThePlayer != null) ? CGame.ThePlayer.CharacterData : null;
		if (data != null)
		{
			data.m_abilityList.Clear();
		}
		int count = msg.ReadVariableInt32();
		for (int i = 0; i < count; i++)
		{
			int abilityID = msg.ReadVariableInt32();
			int level = msg.ReadVariableInt32();
			int combinedLevel = msg.ReadVariableInt32();
			if (data != null)
			{
				data.m_abilityList.Add(new CCharacterAbility(abilityID, level, combinedLevel));
			}
		}
		if (CGame.Instance != null && CGame.Instance.m_UI_Abilities != null)
		{
			CGame.Instance.m_UI_Abilities.Refresh();
		}
	}

	/// <summary>
	/// VI count, then per effect: VI effect id, VI level, D seconds left (below zero: permanent),
	/// F caster ability level, F stat modifier.
	/// </summary>
	private void readStatusEffects(NetIncomingMessage msg, CCharacter character, CBasicPC pc, CBasicNPC npc)
	{
		// Every holder passed in is cleared first, so the message replaces all effects instead of
		// adding to them.
		CStatusEffectManager statusManager = (CGame.Instance != null) ? CGame.Instance.GetStatusManager() : null;
		if (character != null) character.ClearStatusEffects();
		if (pc != null) pc.ClearStatusEffects();
		if (npc != null) npc.ClearStatusEffects();
		int count = msg.ReadVariableInt32();
		for (int i = 0; i < count; i++)
		{
			int effectID = msg.ReadVariableInt32();
			int level = msg.ReadVariableInt32();
			// The seconds left are an eight-byte double; the two modifiers are four-byte floats.
			double secondsLeft = msg.ReadDouble();
			float casterAbilityLevel = msg.ReadFloat();
			float statModifier = msg.ReadFloat();
			if (statusManager == null)
			{
				continue;
			}
			// An effect id or level that the manager does not know is skipped after its fields are
			// read.
			CStatusEffectInfo info = statusManager.GetStatusEffectInfoForID(effectID);
			CStatusEffectLevel effectLevel = statusManager.GetStatusEffectLevel(effectID, level);
			if (info == null || effectLevel == null)
			{
				continue;
			}
			// A negative value gives an expiry one second before now. Otherwise the expiry is now
			// plus the seconds left, so 12.5 seconds at NetTime.Now 1000 gives 1012.5.
			double expiry = (secondsLeft < 0) ? NetTime.Now - 1 : NetTime.Now + secondsLeft;
			// The same effect goes to each holder that exists, so a PC or NPC with both a
			// character and a basic record gets it on both.
			if (character != null) character.AddStatusEffect(info, effectLevel, expiry, casterAbilityLevel, statModifier);
			if (pc != null) pc.AddStatusEffect(info, effectLevel, expiry, casterAbilityLevel, statModifier);
			if (npc != null) npc.AddStatusEffect(info, effectLevel, expiry, casterAbilityLevel, statModifier);
		}
	}

	private void ProcessCharacterStatusChanged(NetIncomingMessage msg)
	{
		CPlayableCharacter player = (CGame.Instance != null) ? CGame.ThePlayer : null;
		// Only the player's character object is passed; no basic PC or NPC record is updated for
		// the player here.
		readStatusEffects(msg, player, null, null);
	}

	/// <summary>
	/// B is NPC, VI id, then the effects as for the player.
	/// </summary>
	private void ProcessOthersStatusEffectUpdate(NetIncomingMessage msg)
	{
		bool isNPC = msg.ReadByte() == 1;
		int id = msg.ReadVariableInt32();
		CCharacter character = null;
		CBasicPC pc = null;
		CBasicNPC npc = null;
		if (CGame.Instance != null)
		{
			// The character lookup uses the NPC flag, and then only the matching kind of basic
			// record is fetched, NPC or PC.
			character = CGame.Instance.GetCharacterForID(id, isNPC);
			if (isNPC)
			{
				npc = CGame.Instance.GetBasicNPC(id);
			}
			else
			{
				pc = CGame.Instance.getBasicPC(id);
			}
		}
		readStatusEffects(msg, character, pc, npc);
	}

	/// <summary>
	/// VI count of (VI entity type, VI id, VI health): health of everyone in an area battle.
	/// </summary>
	private void ProcessAreaBattleUpdate(NetIncomingMessage msg)
	{
		int count = msg.ReadVariableInt32();
		for (int i = 0; i < count; i++)
		{
			// The entity kind comes before the id on the wire, but SetUpdatedHealthValue takes the
			// id first.
			int entityKind = msg.ReadVariableInt32();
			int entityID = msg.ReadVariableInt32();
			int health = msg.ReadVariableInt32();
			if (CGame.Instance != null)
			{
				CGame.Instance.SetUpdatedHealthValue(entityID, entityKind, health);
			}
		}
	}

	#endregion
}
