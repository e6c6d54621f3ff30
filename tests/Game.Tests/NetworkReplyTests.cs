/*
 * Feeds reply messages straight into NetworkManager's reply handling and checks the fields the
 * handlers leave behind. Each test writes a reply with Lidgren's writer, leading with the command
 * type, and Receive copies the written bytes into an incoming message. Receive then passes that
 * message to the private processCommand through reflection. The constructor gives every test a
 * fresh CController, GameSettings and NetworkManager, because xUnit builds a new instance per
 * test. It also leaves the command status Outstanding and the reply text empty, so the asserted
 * results can only come from the handler. WriteCharacter supplies the character record that both
 * the list reply and the start-game reply embed.
 */
using System;
using System.Reflection;
using Assets.Engine.Enums;
using Lidgren.Network;
using Xunit;

namespace Game.Tests
{
    // The reply handlers the sign-in and enter-world jobs rest on, fed with messages laid out as
    // stubs/GameServer/PROTOCOL.md and the first commit's readers say the server writes them.
    public class NetworkReplyTests
    {
        /// <summary>
        /// Covers instance and static, public and non-public members, so reflection can reach
        /// NetBuffer's private m_data, NetIncomingMessage's non-public constructor and the private
        /// processCommand.
        /// </summary>
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Per-test objects: xUnit runs the constructor again for every test method, so no state
        /// carries between tests.
        /// </summary>
        readonly NetworkManager m_network;
        readonly CController m_controller;

        public NetworkReplyTests()
        {
            // Unity components are only made through AddComponent on a GameObject; the login tests
            // then read and write settings through m_controller.m_settings, so it is set before
            // use.
            m_controller = new UnityEngine.GameObject("controller").AddComponent<CController>();
            m_controller.m_settings = new GameSettings(m_controller);
            m_network = new NetworkManager(m_controller);
            // Preset so that Accepted or Rejected in the asserts, and any reason text, can only
            // have come from the reply handler.
            m_network.m_currentCommandStatus = NetworkCommandStatus.Outstanding;
            m_network.m_currentNetworkCommandReplyString = string.Empty;
        }

        /// <summary>
        /// The client exists only to create a message; nothing is connected or sent. The command
        /// type goes first because the whole buffer is handed over from its start.
        /// </summary>
        static NetOutgoingMessage Message(NetworkCommandType command)
        {
            NetOutgoingMessage msg = new NetClient(new NetPeerConfiguration("Chat")).CreateMessage();
            msg.WriteVariableUInt32((uint)command);
            return msg;
        }

        // What the client's ReadMessage would hand over for the written bytes.
        NetIncomingMessage Receive(NetOutgoingMessage written)
        {
            // The backing array can be longer than the bytes written, so only LengthBytes of it
            // are copied into the incoming message.
            byte[] data = (byte[])typeof(NetBuffer).GetField("m_data", Any).GetValue(written);
            int length = written.LengthBytes;
            byte[] copy = new byte[length];
            Array.Copy(data, copy, length);
            // Builds a Data message with a null connection over the copied bytes; its read
            // position starts at zero, as a freshly received message would.
            NetIncomingMessage incoming = (NetIncomingMessage)typeof(NetIncomingMessage)
                .GetConstructor(Any, null, new[] { typeof(NetIncomingMessageType), typeof(NetConnection), typeof(byte[]), typeof(int) }, null)
                .Invoke(new object[] { NetIncomingMessageType.Data, null, copy, length });
            // A failure inside the handler comes out of Invoke wrapped in a
            // TargetInvocationException. The message is returned so tests can compare its read
            // position with its length.
            typeof(NetworkManager).GetMethod("processCommand", Any).Invoke(m_network, new object[] { incoming });
            return incoming;
        }

        [Fact]
        public void AcceptedLoginStoresTheSessionAndTheEmailFlag()
        {
            // Fixes the post-connect action, login type and guest pass so the accepted branch does
            // not depend on whatever GameSettings holds by default.
            m_network.m_PostConnectAction = POST_CONNECT_ACTION.PCON_ACT_CONTINUE;
            m_controller.m_settings.SetLastLoginType((int)Registration_Type.Normal);
            m_controller.m_settings.SetGuestPass(string.Empty);

            NetOutgoingMessage msg = Message(NetworkCommandType.LoginReply);
            // Accepted layout: status byte, session id as a fixed 32-bit uint (4242 comes back in
            // m_sessionID), then a byte whose 1 is expected to set the e-mail-registered flag.
            msg.Write((byte)NetworkCommandStatus.Accepted);
            msg.Write((uint)4242);
            msg.Write((byte)1);
            Receive(msg);

            Assert.True(m_network.m_loggedIn);
            Assert.Equal(4242u, m_network.m_sessionID);
            Assert.True(m_controller.getEmailRegistered());
            Assert.Equal(NetworkCommandStatus.Accepted, m_network.m_currentCommandStatus);
        }

        [Fact]
        public void RejectedLoginKeepsTheReasonDisconnectsAndBacksOutToWorldSelect()
        {
            // Both flags start true so the asserts can show that a rejection clears them.
            m_network.m_readyToConnect = true;
            m_network.m_readyToLogin = true;

            NetOutgoingMessage msg = Message(NetworkCommandType.LoginReply);
            // Rejected layout carries the reason string where the accepted reply has the session
            // id; the reason is expected back verbatim as the reply string.
            msg.Write((byte)NetworkCommandStatus.Rejected);
            msg.Write("Wrong password");
            msg.Write((byte)1);
            Receive(msg);

            Assert.False(m_network.m_loggedIn);
            Assert.False(m_network.m_readyToConnect);
            Assert.False(m_network.m_readyToLogin);
            Assert.Equal("Wrong password", m_network.m_currentNetworkCommandReplyString);
            Assert.Equal(NetworkConnectionStatus.CS_NeedWorldSelect, m_network.m_connectionstage);
            Assert.Equal(NetworkCommandStatus.Rejected, m_network.m_currentCommandStatus);
        }

        [Fact]
        public void CharacterListCountsTheUsedSlotsOfTheWorld()
        {
            // The handler counts used slots into the current world, so a world must be set before
            // the reply arrives.
            CWorldData world = new CWorldData(2, "Stand-in world", "127.0.0.1", 1, CWorldData.StatusCode.Open, true, false, 0, 5);
            m_network.m_currentWorld = world;

            NetOutgoingMessage msg = Message(NetworkCommandType.RequestCharacterListReply);
            msg.Write((byte)NetworkCommandStatus.Accepted);
            msg.WriteVariableInt32(2);      // slots
            msg.WriteVariableInt32(7);      // last selected
            // Each slot starts with a used byte, and only a used slot is followed by a character
            // record; here one of two slots is used, hence a count of 1.
            msg.Write((byte)1);             // slot 0 used
            WriteCharacter(msg, 7, "Brannoc", 3);
            msg.Write((byte)0);             // slot 1 empty
            NetIncomingMessage read = Receive(msg);

            // Position equal to LengthBits means the handler read exactly the bits written, no
            // field skipped and none read past the end.
            Assert.Equal(read.LengthBits, read.Position);
            Assert.Equal(1, world.m_numCharacters);
            Assert.Equal(NetworkCommandStatus.Accepted, m_network.m_currentCommandStatus);
        }

        [Fact]
        public void RejectedStartGameShowsTheUsersText()
        {
            NetOutgoingMessage msg = Message(NetworkCommandType.StartGameReply);
            // A rejected start-game reply holds two strings; the test expects the second one to
            // reach the user and the first one not to.
            msg.Write((byte)NetworkCommandStatus.Rejected);
            msg.Write("no such character 9");
            msg.Write("That character cannot be played.");
            Receive(msg);

            Assert.Equal("That character cannot be played.", m_network.m_currentNetworkCommandReplyString);
            Assert.Equal(NetworkCommandStatus.Rejected, m_network.m_currentCommandStatus);
        }

        [Fact]
        public void AcceptedStartGameIsReadToTheEndAndAccepted()
        {
            NetOutgoingMessage msg = Message(NetworkCommandType.StartGameReply);
            msg.Write((byte)NetworkCommandStatus.Accepted);
            msg.WriteVariableInt32(25);                 // platinum
            WriteCharacter(msg, 7, "Brannoc", 3);       // CHAR
            // Twenty-five values: indexes 5, 16 and 18 are floats (1.5), all others variable ints
            // 10 + i, so i = 0 writes 10 and i = 24 writes 34.
            for (int i = 0; i < 25; i++)                // STATS
            {
                if (i == 5 || i == 16 || i == 18) msg.Write(1.5f); else msg.WriteVariableInt32(10 + i);
            }
            for (int i = 0; i < 4; i++) msg.WriteVariableInt32(8);  // BASE
            msg.WriteVariableInt32(120);                // INV coins
            msg.WriteVariableInt32(0);                  // equipped
            msg.WriteVariableInt32(0);                  // carried
            msg.WriteVariableInt32(0);                  // SKILLS
            // Four bare floats the handler reads between the skills count and the completed
            // quests.
            msg.Write(1f); msg.Write(2f); msg.Write(3f); msg.Write(90f);
            msg.WriteVariableInt32(0);                  // completed quests
            msg.WriteVariableInt32(0);                  // active quests
            msg.WriteVariableInt32(0);                  // teleport points
            msg.WriteVariableInt32(-1);                 // no clan
            msg.WriteVariableInt32(0);                  // zones
            NetIncomingMessage read = Receive(msg);

            // Reaching exactly the end proves every count and field above lines up with the
            // handler's reader.
            Assert.Equal(read.LengthBits, read.Position);
            Assert.Equal(NetworkCommandStatus.Accepted, m_network.m_currentCommandStatus);
        }

        /// <summary>
        /// The order must match the reader field for field; a missing or extra value shifts every
        /// later field and breaks the end-of-message checks in both tests that use it.
        /// </summary>
        static void WriteCharacter(NetOutgoingMessage msg, uint id, string name, int zone)
        {
            msg.WriteVariableUInt32(id);
            msg.Write(name);
            msg.Write(string.Empty);                    // clan
            msg.WriteVariableInt32(0);                  // race
            msg.WriteVariableInt32(0);                  // class
            msg.WriteVariableInt32(0);                  // gender
            msg.WriteVariableInt32(4);                  // level
            msg.WriteVariableInt32(zone);
            // Seven variable ints, all 1, then the float scale and two flag bytes.
            for (int i = 0; i < 7; i++) msg.WriteVariableInt32(1);  // face .. face accessory colour
            msg.Write(1f);                              // scale
            msg.Write((byte)1);                         // show helmet
            msg.Write((byte)1);                         // show fashion
            for (int i = 0; i < 20; i++) msg.WriteVariableInt32(0); // no equipment
        }
    }
}
