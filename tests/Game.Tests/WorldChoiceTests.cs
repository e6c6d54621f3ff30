/*
 * Checks which world setSelectedWorld picks. Choose stores the remembered id, appends the worlds
 * to m_worldList, runs the choice and returns the chosen id, or 0 when m_currentWorld stays null.
 * No test world uses id 0.
 */
using Xunit;

namespace Game.Tests
{
    // NetworkManager.setSelectedWorld: which world of the patch root's list the client connects to.
    public class WorldChoiceTests
    {
        readonly CController m_controller;
        readonly NetworkManager m_network;

        public WorldChoiceTests()
        {
            m_controller = new UnityEngine.GameObject("controller").AddComponent<CController>();
            m_controller.m_settings = new GameSettings(m_controller);
            m_network = new NetworkManager(m_controller);
        }

        static CWorldData World(int id, CWorldData.StatusCode status = CWorldData.StatusCode.Open, bool loginAvailable = true, bool blocked = false)
        {
            // Only id, status, login availability and the blocked flag vary between test worlds.
            return new CWorldData(id, "world " + id, "127.0.0.1", 1, status, loginAvailable, blocked, 0, 5);
        }

        int Choose(int rememberedWorldID, params CWorldData[] worlds)
        {
            m_controller.m_settings.SetLastSelectedWorldID(rememberedWorldID);
            // AddRange appends, so anything already in the list would still be considered.
            m_network.m_worldList.AddRange(worlds);
            m_network.setSelectedWorld();
            return m_network.m_currentWorld == null ? 0 : m_network.m_currentWorld.GetWorldID();
        }

        [Fact]
        public void RememberedWorldIsTakenEvenBeforeOthersAndWhenFull()
        {
            // The remembered world 4 wins over world 2, which is listed first, even when full.
            Assert.Equal(4, Choose(4, World(2), World(4, CWorldData.StatusCode.Full)));
        }

        [Fact]
        public void RememberedWorldNowBlockedGivesNoWorld()
        {
            Assert.Equal(0, Choose(4, World(2), World(4, blocked: true)));
        }

        [Fact]
        public void WithoutAChoiceTheFirstOpenWorldAboveOneIsTakenAndRemembered()
        {
            // Without a remembered id, world 1 is passed over, 2 is blocked and 3 is closed
            // without login, so world 4, closed but with login available, comes before the open
            // world 5.
            int chosen = Choose(-1, World(1), World(2, blocked: true), World(3, CWorldData.StatusCode.Closed, loginAvailable: false),
                World(4, CWorldData.StatusCode.Closed, loginAvailable: true), World(5));

            Assert.Equal(4, chosen);
            // The pick is written to the settings: a new GameSettings over the same controller
            // reads 4.
            Assert.Equal(4, new GameSettings(m_controller).GetLastSelectedWorldID());
        }

        [Fact]
        public void RememberedWorldGoneOrAllClosedFallsBackToTheFirstUnblockedWorldAboveOne()
        {
            // Remembered id 9 is not in the list, so the first unblocked world above 1 is taken,
            // world 3, ahead of the open world 5.
            Assert.Equal(3, Choose(9, World(1), World(2, blocked: true), World(3, CWorldData.StatusCode.Closed, loginAvailable: false), World(5)));
            // Clears the list and the current pick, because Choose appends to the list.
            m_network.m_worldList.Clear();
            m_network.m_currentWorld = null;
            Assert.Equal(3, Choose(-1, World(1), World(3, CWorldData.StatusCode.Closed, loginAvailable: false)));
        }

        [Fact]
        public void EmptyListGivesNoWorld()
        {
            Assert.Equal(0, Choose(-1));
        }
    }
}
