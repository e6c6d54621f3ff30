/*
 * Runs the client end to end through GameRun against a game server and checks that each social
 * refusal shows its message and leaves server state untouched. The extern alias lets the server
 * assembly's types, such as its Character, be named with server:: beside the client's own. Each
 * test enters the world, clicks UI objects by name, and waits for text with See. It then reads
 * server-side objects through run.Server or run.ServerHolds.
 */
extern alias server;
using System.Linq;
using Host;
using Lidgren.Network;
using UnityEngine;
using Xunit;
using Character = server::GameServer.Character;

namespace Game.Tests
{
    // The rules the social jobs rest on: the request throttles, the clan's name length and token,
    // the support request's e-mail and fields.
    public class SocialRuleTests
    {
        [Fact]
        public void AFriendRequestInsideFifteenSecondsIsRefused()
        {
            using (var run = new GameRun())
            {
                Character me = run.EnterWorld();
                // The window counts from the game's start, as from a last request.
                run.OpenSocialList("btnArea", "Area");
                run.ClickRow(SocialSteps.CompanionRow);
                run.Click("btnAddFriend");
                run.See("Too many friend requests; please wait");
                // Neither the sender's friend list nor the other character's incoming requests
                // gained an entry.
                Assert.True(run.Server(() => me.m_friends.Count == 0 && run.Server.World.Companion.m_friendRequestsFrom.Count == 0));
            }
        }

        [Fact]
        public void APartyInviteInsideFiveSecondsIsRefused()
        {
            using (var run = new GameRun())
            {
                Character me = run.EnterWorld();
                // Waits until more than five seconds have passed since the start, so the first
                // invite falls outside the window and goes through.
                run.Until(() => NetTime.Now > 5.5, 6);
                run.OpenSocialList("btnArea", "Area");
                run.ClickRow(SocialSteps.CompanionRow);
                run.Click("btnInviteGroup");
                Assert.True(run.ServerHolds(() => me.m_party != null));
                run.OpenSocialList("btnGroup", "Group");
                run.Click("btnLeaveGroup");
                Assert.True(run.ServerHolds(() => me.m_party == null));

                // Leaving the party does not reset the window: this second invite comes within
                // five seconds of the first and is expected to be refused.
                run.OpenSocialList("btnArea", "Area");
                run.ClickRow(SocialSteps.CompanionRow);
                run.Click("btnInviteGroup");
                run.See("Too many group requests; please wait");
                Assert.Null(run.Server(() => me.m_party));
            }
        }

        [Fact]
        public void AClanNameOverThirtyCharactersIsRefused()
        {
            using (var run = new GameRun())
            {
                // Gives the character one clan token in its carried items before entering, so the
                // create-clan path goes on to the name prompt.
                Character me = run.EnterWorld(c => c.m_carried.Add(new server::GameServer.Item { m_serverID = 900, m_templateID = server::GameServer.World.CLAN_TOKEN_TEMPLATE }));
                run.OpenSocialList("btnClan", "Clan");
                run.Click("btnCreateClan");
                run.Answer("Creating a clan uses up your clan token. Continue?", true);
                // Thirty-one characters, one over the limit.
                GameHost.Type("SocialPage/inputInsertClan", new string('x', 31));
                run.See("Clan name has too many characters, please choose another.");
                // Still one carried item: the token is not used up when the name is refused.
                Assert.True(run.Server(() => me.m_clan == null && me.m_carried.Count == 1));
            }
        }

        [Fact]
        public void WithoutAClanTokenTheItemShopIsOffered()
        {
            using (var run = new GameRun())
            {
                Character me = run.EnterWorld();
                run.OpenSocialList("btnClan", "Clan");
                run.Click("btnCreateClan");
                run.See("Visit the item shop?");
                Assert.Null(run.Server(() => me.m_clan));
            }
        }

        [Fact]
        public void SupportNeedsARegisteredEmail()
        {
            using (var run = new GameRun())
            {
                run.EnterWorld();
                run.Click("Hud/btnOptions");
                run.Click("btnSupport");
                run.See("Support needs a registered e-mail address. Register one now?");
                // The support form itself is never opened.
                Assert.Null(GameHost.Find("SupportRequest"));
            }
        }

        [Fact]
        public void SupportNeedsASubjectAndABody()
        {
            using (var run = new GameRun())
            {
                // Gives the account an e-mail before entering, so the support form opens at all.
                run.EnterWorld(c => run.Server.World.FindAccount(WorldSteps.User).m_email = "tester@localhost");
                var account = run.Server(() => run.Server.World.FindAccount(WorldSteps.User));
                run.Click("Hud/btnOptions");
                run.Click("btnSupport");
                Assert.True(run.Until(() => GameHost.Find("SupportRequest") != null, 5), GameHost.Show());

                // Subject only: the missing body is reported.
                GameHost.Type("SupportRequest/lblSubject", "Stuck in a wall");
                run.Click("SupportRequest/btnSend");
                run.See("Please enter information about your issue.");

                // Body only, with the subject cleared: the missing subject is reported, and
                // neither attempt stores a request.
                GameHost.Type("SupportRequest/lblSubject", "");
                GameHost.Type("SupportRequest/lblMain", "My character cannot move near the well.");
                run.Click("SupportRequest/btnSend");
                run.See("Please enter a subject.");
                Assert.Equal(0, run.Server(() => account.m_supportRequests.Count));
            }
        }
    }
}
