/*
 * Drives the social features end to end. A player enters the world, opens pages from the HUD by
 * clicking named objects, and the test compares the `GameHost.Show` dump with the server's world
 * state. The `SocialSteps` extensions wrap the shared steps and take the world's `Lock` for every
 * server read or write, since the world is also changed by the server's own handlers. Console
 * lines run through `Server.Lines` act as the other player, and confirm popups raised by them are
 * closed with `Answer`.
 */
extern alias server;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;
using Character = server::GameServer.Character;

namespace Game.Tests
{
    // Steps shared by the social jobs: the pages a player opens from the HUD, what the screen shows,
    // and the server's state read under its lock.
    internal static class SocialSteps
    {
        /// <summary>
        /// These are the companion's name and the row caption the lists draw for him; tests match
        /// rows by this exact caption.
        /// </summary>
        internal const string Companion = "Cadoc";
        internal const string CompanionRow = "Cadoc, 5";

        // Back to the game if a page is open, then the HUD's social menu and one of its lists.
        internal static void OpenSocialList(this GameRun run, string listButton, string banner)
        {
            // A SocialPage left open by an earlier step is closed first, waiting until it is gone,
            // so the HUD's social button is clicked from the game view.
            if (GameHost.Find("SocialPage") != null)
            {
                run.Click("SocialPage/btnBack");
                Assert.True(run.Until(() => GameHost.Find("SocialPage") == null, 5), "the social page did not close");
            }
            run.Click("Hud/btnSocial");
            Assert.True(run.Until(() => GameHost.Find(listButton) != null, 5), "the social menu did not open:\n" + GameHost.Show());
            run.Click(listButton);
            // The banner label is what shows the right list opened, since every list is drawn on
            // the same SocialPage.
            Assert.True(run.Until(() => Label("SocialPage/lblBanner") == banner, 5), "the " + banner + " list did not open:\n" + GameHost.Show());
        }

        // A row of the list, once the page has drawn it.
        internal static void ClickRow(this GameRun run, string caption)
        {
            // `See` waits until the row has been drawn before clicking it. Clicking earlier would
            // miss the row.
            run.See(caption);
            run.Click(caption);
            // `Until` with a condition that never holds just runs frames for 0.1 s, so the chosen
            // row can show its buttons.
            run.Until(() => false, 0.1);
        }

        internal static string Label(string path)
        {
            GameObject go = GameHost.Find(path);
            // This gives null both when the object is missing and when it is inactive, so a hidden
            // label never matches.
            return go != null && go.activeInHierarchy ? go.GetComponent<UILabel>().text : null;
        }

        /// <summary>
        /// The whole screen dump is searched, so text matches anywhere in it, object names
        /// included.
        /// </summary>
        internal static bool Shows(string text) => GameHost.Show().Contains(text);

        internal static void See(this GameRun run, string text, double seconds = 5) =>
            Assert.True(run.Until(() => Shows(text), seconds), "the screen does not show \"" + text + "\":\n" + GameHost.Show());

        /// <summary>
        /// The delegate runs while holding `World.Lock`, so the test does not read server objects
        /// while the server is changing them.
        /// </summary>
        internal static T Server<T>(this GameRun run, Func<T> read)
        {
            lock (run.Server.World.Lock)
                return read();
        }

        internal static void Server(this GameRun run, Action act)
        {
            lock (run.Server.World.Lock)
                act();
        }

        /// <summary>
        /// The locked condition is polled every frame, since the server acts on a client click some
        /// frames later.
        /// </summary>
        internal static bool ServerHolds(this GameRun run, Func<bool> condition, double seconds = 5) =>
            run.Until(() => run.Server(condition), seconds);

        // A confirm popup with the text, answered yes or no.
        internal static void Answer(this GameRun run, string text, bool yes)
        {
            run.See(text);
            // Both buttons sit on the controller's base popup. The full path keeps clicks away
            // from other objects named btnOk.
            run.Click("ControllerObject/ControllerOverlaysAnchor/pnlBasePopup/" + (yes ? "btnOk" : "btnCancel"));
            // Waiting until the text is gone keeps the next step from finding this popup still on
            // screen.
            Assert.True(run.Until(() => !Shows(text), 5), "the popup did not close:\n" + GameHost.Show());
        }

        internal static server::GameServer.Session SessionOf(this GameRun run, Character c) => run.Server(() => run.Server.Game.SessionOf(c));

        // The friend request throttle counts from the game's start: its first request goes only
        // 15 s after the start.
        internal static void WaitOutFriendThrottle(this GameRun run)
        {
            // `CController.instance` is found by reflection in the Game assembly, whether the
            // field is public or not.
            object controller = Type.GetType("CController, Game").GetField("instance", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);
            MethodInfo sinceStart = controller.GetType().GetMethod("timeSinceAppStarted", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            // Frames run until more than 15.1 s have passed since the app started, for at most 20
            // s.
            run.Until(() => (double)sinceStart.Invoke(controller, null) > 15.1, 20);
        }
    }

    // One test per social job, each from the start through the program as Host joins it.
    public class SocialJobTests
    {
        [Fact]
        public void FriendsAreRequestedAcceptedRemovedAndAskedFor()
        {
            using (var run = new GameRun())
            {
                // `EnterWorld` gives the player's server character, called Hero in the console
                // lines below.
                Character me = run.EnterWorld();
                Character cadoc = run.Server(() => run.Server.World.Companion);
                // The friend request is sent only after this wait, so that it is past the
                // throttle.
                run.WaitOutFriendThrottle();

                run.OpenSocialList("btnArea", "Area");
                // The companion is listed in the Area list. Choosing his row brings up the row's
                // action buttons.
                run.ClickRow(SocialSteps.CompanionRow);
                run.Click("btnAddFriend");
                run.See("Cadoc accepted your friend request");
                // Both characters must list each other, since the companion accepts on the server
                // side.
                Assert.True(run.Server(() => me.m_friends.Contains(cadoc) && cadoc.m_friends.Contains(me)));
                // The chosen row stays chosen after the request and now offers removal.
                Assert.True(run.Until(() => GameHost.Find("btnRemoveFriend") != null, 5), "the chosen row lost its buttons:\n" + GameHost.Show());

                run.OpenSocialList("btnFriends", "Friends");
                run.See(SocialSteps.CompanionRow);
                // The toggle on the friend's row is expected to show him online.
                GameObject online = GameHost.Find("SocialPage/pnlScrolling/tmpSocialItem(Clone)/chkOnline");
                Assert.True(online.GetComponent<UIToggle>().value, "the friend is not shown online");

                run.ClickRow(SocialSteps.CompanionRow);
                run.Click("btnRemoveFriend");
                // With its only friend removed, the list shows its empty text.
                run.See("You have not added any friends yet.");
                Assert.False(run.Server(() => me.m_friends.Contains(cadoc)));

                // Console line: the companion asks Hero to be friends.
                run.Server.Lines.Run("cadoc friend Hero");
                run.Answer("Cadoc would like to be your friend. Accept?", false);
                // Declining empties the pending requests without making them friends.
                Assert.True(run.ServerHolds(() => me.m_friendRequestsFrom.Count == 0));
                Assert.False(run.Server(() => me.m_friends.Contains(cadoc)));

                run.Server.Lines.Run("cadoc friend Hero");
                run.Answer("Cadoc would like to be your friend. Accept?", true);
                Assert.True(run.ServerHolds(() => me.m_friends.Contains(cadoc)));
                // After accepting, the open Friends list is redrawn with the companion's row.
                run.See(SocialSteps.CompanionRow);
            }
        }

        [Fact]
        public void ACharacterIsBlockedAndUnblocked()
        {
            using (var run = new GameRun())
            {
                Character me = run.EnterWorld();
                Character cadoc = run.Server(() => run.Server.World.Companion);

                run.OpenSocialList("btnArea", "Area");
                run.ClickRow(SocialSteps.CompanionRow);
                run.Click("btnBlock");
                // Blocking asks for confirmation before the server records it.
                run.Answer("Block Cadoc? You will no longer hear from them.", true);
                Assert.True(run.ServerHolds(() => me.m_blocked.Contains(cadoc)));
                // `btnUnblock` appearing on the page shows that the client now lists him as
                // blocked.
                Assert.True(run.Until(() => GameHost.Find("SocialPage/btnUnblock") != null, 5), GameHost.Show());

                run.Click("btnUnblock");
                Assert.True(run.ServerHolds(() => !me.m_blocked.Contains(cadoc)));
                // The block list no longer holds Cadoc; blocking had shown him offline, so he leaves
                // the area list until he is seen again.
                Assert.True(run.Until(() => GameHost.Find("SocialPage/btnUnblock") == null, 5), GameHost.Show());
            }
        }

        [Fact]
        public void APartyIsFormedShownOnTheHudAndLeft()
        {
            using (var run = new GameRun())
            {
                Character me = run.EnterWorld();

                run.OpenSocialList("btnArea", "Area");
                run.ClickRow(SocialSteps.CompanionRow);
                run.Click("btnInviteGroup");
                run.See("Cadoc accepted your party request");
                // The party has two members: the player and the companion.
                Assert.True(run.Server(() => me.m_party != null && me.m_party.m_members.Count == 2));

                run.OpenSocialList("btnGroup", "Group");
                run.See(SocialSteps.CompanionRow);
                // Leaving the page shows the HUD, where the group display should list the
                // companion.
                run.Click("SocialPage/btnBack");
                // The check passes either on the label under the group display or on any nameLabel
                // in the dump that holds his name.
                Assert.True(run.Until(() => SocialSteps.Label("Hud/groupDisplay/groupMemberPrefab(Clone)/nameLabel") == SocialSteps.Companion
                    || SocialSteps.Shows("nameLabel \"Cadoc\""), 5), "the HUD does not list the party:\n" + GameHost.Show());

                run.OpenSocialList("btnGroup", "Group");
                run.Click("btnLeaveGroup");
                run.See("You are not in a group.");
                // Leaving the group clears the party on the server side too.
                Assert.True(run.ServerHolds(() => me.m_party == null));
            }
        }

        [Fact]
        public void AClanIsMadeRunAndDisbanded()
        {
            using (var run = new GameRun())
            {
                // The purse argument sets up the account the token is paid from; the asserts below
                // expect its platinum to reach zero after one purchase.
                Character me = run.EnterWorld(purse: ":tester@localhost:0:25:0");
                Character cadoc = run.Server(() => run.Server.World.Companion);

                // The token it takes comes from the item shop, for the held account's platinum.
                run.OpenSocialList("btnClan", "Clan");
                run.See("You are not in a clan.");
                run.Click("btnCreateClan");
                // With no token carried, creating a clan offers the item shop, and yes opens it.
                run.Answer("You need a Clan Token. Visit the item shop?", true);
                Assert.True(run.Until(() => ItemSteps.LabelShows("lblItemName", "Clan Token"), 5), "the item shop has no clan token:\n" + GameHost.Show());
                run.Click("chkItemsUpgrades");
                // This clicks the back toggle in the same entry as the Clan Token label.
                ItemSteps.ClickUnderLabel(run, "Clan Token", "chkItemBack");
                run.Click("btnBuy");
                // Buying asks for a quantity; one token is entered.
                ItemSteps.EnterNumber(run, 1);
                // Paid from platinum, the token is now the one item carried.
                Assert.True(run.ServerHolds(() => me.m_platinum == 0 && me.m_carried.Count == 1));
                run.Click("ItemShop/btnBack");
                Assert.True(run.Until(() => GameHost.Find("ItemShop") == null, 5), GameHost.Show());

                run.OpenSocialList("btnClan", "Clan");
                run.Click("btnCreateClan");
                // With a token carried, creating asks once more before using it up.
                run.Answer("Creating a clan uses up your clan token. Continue?", true);
                Assert.True(run.Until(() => GameHost.Find("SocialPage/pnlCreateClanInput") != null, 5), GameHost.Show());
                run.Click("SocialPage/inputInsertClan");
                // Typing the name into the input makes the clan. The rank label then shows Leader.
                GameHost.Type("SocialPage/inputInsertClan", "Wolves of the Glen");
                run.See("lblRank \"Leader\"");
                // The server-side rank asserted here goes with the Leader label shown, and the
                // token is gone.
                Assert.True(run.Server(() => me.m_clan != null && me.m_clan.m_name == "Wolves of the Glen" && me.m_clanRank == 4 && me.m_carried.Count == 0));

                run.OpenSocialList("btnArea", "Area");
                run.ClickRow(SocialSteps.CompanionRow);
                run.Click("btnInviteClan");
                // The invite is answered on the server, and the companion joins at rank 0 without
                // a popup on this client.
                Assert.True(run.ServerHolds(() => cadoc.m_clan == me.m_clan && cadoc.m_clanRank == 0));

                run.OpenSocialList("btnClan", "Clan");
                run.See("Clan Wolves of the Glen");
                // "Online: 2" counts the player and the companion.
                run.See("Online: 2");
                run.ClickRow(SocialSteps.CompanionRow);
                // Promote moves him from rank 0 to rank 1, and the demote below moves him back.
                run.Click("btnPromote");
                Assert.True(run.ServerHolds(() => cadoc.m_clanRank == 1));
                run.ClickRow(SocialSteps.CompanionRow);
                run.Click("btnDemote");
                Assert.True(run.ServerHolds(() => cadoc.m_clanRank == 0));

                run.Click("btnClanMessage");
                run.Click("btnWriteMessage");
                GameHost.Type("SocialPage/inputMessage", "Meet at the standing stones");
                // Typing into the message input stores the text as the clan's message.
                Assert.True(run.ServerHolds(() => me.m_clan.m_message == "Meet at the standing stones"));

                run.ClickRow(SocialSteps.CompanionRow);
                // At rank 0, demote means removal from the clan, so a confirm popup comes first.
                run.Click("btnDemote");
                run.Answer("Remove Cadoc from the clan?", true);
                Assert.True(run.ServerHolds(() => cadoc.m_clan == null));
                // After the removal, the online count drops to one.
                run.See("Online: 1");

                run.Click("btnLeaveClan");
                // As the last member, the player is offered disbanding, and after yes no clan is
                // left in the world.
                run.Answer("You are the last member. Disband the clan?", true);
                run.See("You are not in a clan.");
                Assert.True(run.Server(() => me.m_clan == null && !run.Server.World.Clans.Any()));
            }
        }

        [Fact]
        public void ADuelIsDeclinedThenAcceptedBegunAndEnded()
        {
            using (var run = new GameRun())
            {
                Character me = run.EnterWorld();
                // The duel length is shortened so that a whole duel fits inside the waits below.
                run.Server(() => run.Server.World.m_duelSeconds = 2);

                // Console line: the companion challenges Hero.
                run.Server.Lines.Run("cadoc duel Hero");
                // A notice comes first, then the confirm popup naming him by his row caption.
                run.See("Cadoc challenges you to a duel");
                run.Answer("Cadoc (5) challenges you to a duel. Accept?", false);
                Assert.True(run.ServerHolds(() => me.m_duelRequestsFrom.Count == 0 && me.m_duel == null));

                run.Server.Lines.Run("cadoc duel Hero");
                run.Answer("Cadoc (5) challenges you to a duel. Accept?", true);
                Assert.True(run.ServerHolds(() => me.m_duel != null));
                run.See("lblCountdownToStart \"Preparing To Duel\"");
                // Up to 12 s are allowed for the preparing countdown and the shortened duel to
                // pass.
                run.See("lblCountdownToStart \"Duel Ended\"", 12);
                Assert.Null(run.Server(() => me.m_duel));
            }
        }

        [Fact]
        public void ADuelIsChallengedFromTheExamineScreenBegunAndEnded()
        {
            using (var run = new GameRun())
            {
                Character me = run.EnterWorld();
                Character cadoc = run.Server(() => run.Server.World.Companion);
                // His health is set low so that one blow from the player ends the duel.
                run.Server(() => cadoc.m_health = 3);
                // Other players' models are named "opc" followed by the character id.
                string model = "opc " + cadoc.m_id;
                Assert.True(run.Until(() => GameHost.Find(model) != null, 5), "Cadoc's model did not arrive:\n" + GameHost.Show());

                // Tapping the model targets him; the action button then opens the examine screen.
                GameHost.Tap(model);
                run.See("\"Cadoc (5)\"");
                run.Click("m_actionButton");
                Assert.True(run.Until(() => SocialSteps.Label("ExamineHUD/lblName") == SocialSteps.Companion, 5), "the examine screen did not open:\n" + GameHost.Show());
                run.Click("ExamineHUD/btnDuel");
                // The duel button sends the challenge straight to the companion, and the server
                // records a duel aimed at him.
                Assert.True(run.ServerHolds(() => me.m_duel != null && me.m_duel.m_target == cadoc));
                Assert.True(run.Until(() => GameHost.Find("ExamineHUD") == null, 5), GameHost.Show());
                run.See("lblCountdownToStart \"Preparing To Duel\"");
                // Begun: the time left runs on the HUD; a blow on Cadoc at his last health wins.
                run.See("lblTimer \"1:5", 8);
                GameHost.Tap(model);
                run.Click("m_actionButton");
                // The victory ends the duel, and the server clears it.
                run.See("lblCountdownToStart \"Victory!\"", 5);
                Assert.Null(run.Server(() => me.m_duel));
            }
        }

        [Fact]
        public void AClanInviteIsAcceptedThroughThePopup()
        {
            using (var run = new GameRun())
            {
                Character me = run.EnterWorld();
                Character cadoc = run.Server(() => run.Server.World.Companion);
                // Console line: the companion makes a clan and invites Hero into it.
                run.Server.Lines.Run("cadoc clan Hero Ravens of the Dun");

                run.Answer("You are invited to join the clan Ravens of the Dun. Accept?", true);
                // Accepting joins at rank 0, in his clan, and empties the pending invites.
                Assert.True(run.ServerHolds(() => me.m_clan == cadoc.m_clan && me.m_clanRank == 0 && me.m_clanInvitesFrom.Count == 0));
                run.OpenSocialList("btnClan", "Clan");
                run.See("Clan Ravens of the Dun");
                run.See(SocialSteps.CompanionRow);
            }
        }

        [Fact]
        public void GroupAndClanChatReachTheMembers()
        {
            using (var run = new GameRun())
            {
                // The setup action gets the new character; it forms a party with the companion and
                // joins the clan the companion makes.
                Character me = run.EnterWorld(c =>
                {
                    var world = run.Server.World;
                    var party = new server::GameServer.Party();
                    party.m_members.AddRange(new[] { c, world.Companion });
                    c.m_party = world.Companion.m_party = party;
                    world.JoinClan(world.CreateClan("Ravens of the Dun", world.Companion), c, 0);
                });

                run.Click("btnChat");
                run.Click("groupButton");
                GameHost.Type("chatInput", "g Regroup at the well");
                Assert.True(run.Until(() => WorldSteps.ChatShows("Regroup at the well"), 5), "the group line did not come back:\n" + GameHost.Show());
                // The chat log records channel number, speaker and text, and the group line is
                // logged with 5.
                Assert.Contains("5|Hero|Regroup at the well", run.Server(() => run.Server.World.m_chatLog.ToList()));

                run.Click("btnChat");
                run.Click("clanButton");
                GameHost.Type("chatInput", "c The raid starts at dusk");
                Assert.True(run.Until(() => WorldSteps.ChatShows("The raid starts at dusk"), 5), "the clan line did not come back:\n" + GameHost.Show());
                // The clan line is logged with channel 4.
                Assert.Contains("4|Hero|The raid starts at dusk", run.Server(() => run.Server.World.m_chatLog.ToList()));
            }
        }

        [Fact]
        public void ASupportRequestIsSent()
        {
            using (var run = new GameRun())
            {
                // The account's email is set so that the answer further down can name it.
                Character me = run.EnterWorld(c => run.Server.World.FindAccount(WorldSteps.User).m_email = "tester@localhost");
                var account = run.Server(() => run.Server.World.FindAccount(WorldSteps.User));
                Assert.Equal(0, run.Server(() => account.m_supportRequests.Count));

                run.Click("Hud/btnOptions");
                Assert.True(run.Until(() => GameHost.Find("btnSupport") != null, 5), GameHost.Show());
                run.Click("btnSupport");
                Assert.True(run.Until(() => GameHost.Find("SupportRequest") != null, 5), GameHost.Show());
                GameHost.Type("SupportRequest/lblSubject", "Stuck in a wall");
                GameHost.Type("SupportRequest/lblMain", "My character cannot move near the well.");
                run.Click("SupportRequest/btnSend");
                // Sending stores one request on the account with the subject typed.
                Assert.True(run.ServerHolds(() => account.m_supportRequests.Count == 1));
                Assert.Equal("Stuck in a wall", run.Server(() => account.m_supportRequests.Single().m_subject));
                // The answer goes to the chat history, seen in the chat window back in the game.
                run.Click("SupportRequest/btnBack");
                Assert.True(run.Until(() => GameHost.Find("btnChatToggle") != null, 5), GameHost.Show());
                run.Click("btnChatToggle");
                run.See("Your support request has been sent. We will answer you at tester@localhost.");
            }
        }

        [Fact]
        public void TheSocialNetworkPageRefusesSignIn()
        {
            using (var run = new GameRun())
            {
                Character me = run.EnterWorld();
                run.Click("Hud/btnSocial");
                run.Click("btnSocialNetworking");
                run.See("Coming soon!");
                run.Click("btnOk");

                run.Server.Lines.Run("guipage Hero 16");
                Assert.True(run.Until(() => GameHost.Find("SocialNetworkPage") != null, 5), GameHost.Show());
                // Sign-in with the social networks fails: the page stays signed out, offering sign-in.
                run.Click("SocialNetworkPage/btnLogin");
                // The sign-in SDK call is recorded, but no success follows, so the page stays
                // signed out.
                Assert.True(run.Until(() => SdkCalls.Calls.Any(c => c.StartsWith("FacebookAndroid.loginWithPublishPermissions")), 5));
                // The extra frames give a late sign-in time to change the page before the asserts.
                run.Until(() => false, 0.3);
                Assert.NotNull(GameHost.Find("SocialNetworkPage/btnLogin"));
                Assert.Null(GameHost.Find("SocialNetworkPage/btnLogout"));
                Assert.Null(GameHost.Find("SocialNetworkPage/LoggedInFacebook"));
                // `chkTwitter` switches which network `btnLogin` signs in to.
                run.Click("SocialNetworkPage/chkTwitter");
                run.Click("SocialNetworkPage/btnLogin");
                Assert.True(run.Until(() => SdkCalls.Calls.Any(c => c.StartsWith("TwitterAndroid.showLoginDialog")), 5));
                run.Until(() => false, 0.3);
                Assert.NotNull(GameHost.Find("SocialNetworkPage/btnLogin"));
                Assert.Null(GameHost.Find("SocialNetworkPage/LoggedInTwitter"));

                // Asked again for the page already shown, the client leaves it shown, not faded to black.
                run.Server.Lines.Run("guipage Hero 16");
                // Half a second lets any fade begin before the page and overlay are checked.
                run.Until(() => false, 0.5);
                Assert.NotNull(GameHost.Find("SocialNetworkPage"));
                Assert.Null(GameHost.Find("pnlBlackOverlay"));
            }
        }

        [Fact]
        public void TheOffersButtonsAndTheOfferWallFindNothing()
        {
            using (var run = new GameRun())
            {
                Character me = run.EnterWorld();
                var session = run.SessionOf(me);

                run.Click("Hud/btnOptions");
                run.Click("btnSpecialOffers");
                run.See("No offers are available at the moment.");
                // The offers page must open without a FormatException in the recorded errors.
                Assert.DoesNotContain(EngineHost.Errors, e => e is FormatException);
                // The session records each offer page asked for; the options button asks for page
                // 2.
                Assert.Equal(new[] { 2 }, run.Server(() => session.m_offerPagesAsked.ToArray()));

                run.Server.Lines.Run("offerwall Hero");
                Assert.True(run.Until(() => GameHost.Find("OfferwallPopup(Clone)") != null, 5), GameHost.Show());
                run.Click("btnSupersonicOfferwall");
                Assert.True(run.Until(() => GameHost.Find("OfferwallPopup(Clone)") == null, 5), GameHost.Show());
                // The offer-wall button then asks for page 1, after page 2.
                Assert.True(run.ServerHolds(() => session.m_offerPagesAsked.SequenceEqual(new[] { 2, 1 })));
                // Finding no offers, the client opens no URL.
                Assert.Empty(EngineHost.OpenedUrls);
            }
        }

        [Theory]
        [InlineData("btnLeaderboards", "Leaderboard")]
        [InlineData("btnAchievements", "Achievements")]
        public void LeaderboardsAndAchievementsAreComingSoon(string button, string title)
        {
            using (var run = new GameRun())
            {
                run.EnterWorld();
                run.Click("Hud/btnSocial");
                run.Click(button);
                // The title is found quoted in the dump, the way label texts appear there.
                run.See("\"" + title + "\"");
                run.See("Coming soon!");
            }
        }

        [Fact]
        public void ServerPopupsAreShownAndAnswered()
        {
            using (var run = new GameRun())
            {
                Character me = run.EnterWorld();
                var session = run.SessionOf(me);

                run.Server.Lines.Run("webpage Hero http://localhost/news");
                // The webpage line makes the client open the URL, which `EngineHost` records.
                Assert.True(run.Until(() => EngineHost.OpenedUrls.Contains("http://localhost/news"), 5));

                // The link's href carries `CLOSE_AND_SEND` with a value, and its image is the
                // button to tap.
                run.Server.Lines.Run("popup Hero <body><p>A festival starts today. Join in?</p><a href=\"CLOSE_AND_SEND;1\"><img src=\"btnYes\"/></a></body>");
                run.See("A festival starts today. Join in?");
                // The button is found by the image name its object name contains, searched among
                // all transforms.
                GameObject link = UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).FirstOrDefault(g => g.name.Contains("btnYes"));
                Assert.True(link != null, GameHost.Show());
                UICamera.Tap(link);
                // The server is expected to store the answer under key 1 with value 1.
                Assert.True(run.ServerHolds(() => session.m_popupAnswers.Any(a => a.Key == 1 && a.Value == 1)));

                run.Server.Lines.Run("rateus Hero");
                run.See("Enjoying the game? Rate us!");
            }
        }
    }
}
