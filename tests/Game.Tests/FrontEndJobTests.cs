/*
 * Plays whole menu jobs end to end. Each test opens a GameRun in a using block, seeds the server's
 * World with accounts, and moves through the pages with FrontEnd's taps and typing. It then checks
 * the server's stored accounts, the game's PlayerPrefs or the screen. FrontEnd's waits poll
 * GameRun.Until for either UIMainMenu's current page type or text in GameHost.Show's screen dump,
 * and fail with that dump after 30 seconds. Each helper waits for a page before tapping on it, so
 * helpers chain in the order a player moves. Two tests set UNITY_PLATFORM to Android for the
 * Escape key and clear it in a finally block, because the variable is process-wide.
 */
extern alias server;
using System;
using System.IO;
using Assets.Engine.Enums.MainMenu;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The menu's jobs run as a player runs them: the server stand-in on loopback, the
    // game started as Host starts it, the player's taps and typing sent through UICamera.
    public class FrontEndJobTests
    {
        [Fact]
        public void TouchToPlaySignsInAgainWithTheLastAccount()
        {
            using (var run = new GameRun())
            {
                run.Server.World.HoldAccount("ann:annpass1:Aoife");
                // The name is typed as Ann with remember ticked, and back on the main menu the
                // account shows as ann.
                FrontEnd.SignIn(run, "Ann", "annpass1", remember: true);
                FrontEnd.WaitForShown(run, "lblName \"Aoife\"");
                run.Click("UICharacterSelect/btnBack");
                FrontEnd.WaitForPage(run, SIGNIN_PAGES.MainMenu);
                Assert.Contains("Account \"ann\"", GameHost.Show());

                // Nothing is typed this time, so touch to play alone must reach Aoife again.
                run.Click("UIMainMenu/btnTouch");

                FrontEnd.WaitForShown(run, "lblName \"Aoife\"");
            }
        }

        [Fact]
        public void PlayAsGuestMakesAGuestAccountAndOpensCharacterCreate()
        {
            using (var run = new GameRun())
            {
                FrontEnd.WaitForPage(run, SIGNIN_PAGES.MainMenu);
                // Nothing is remembered on a fresh run, so touch to play goes the guest way.
                run.Click("UIMainMenu/btnTouch");

                FrontEnd.WaitForPage(run, SIGNIN_PAGES.CharacterCreate);
                // The guest account is found on the server through the guest pass that the game
                // stored.
                Assert.True(FrontEnd.GuestAccount(run).m_guest);
            }
        }

        [Fact]
        public void AGuestOpeningTheOptionsIsAskedToRegister()
        {
            using (var run = new GameRun())
            {
                // Leaves the guest on the main menu with a character named Fiadh made on the
                // server.
                FrontEnd.GuestWithCharacter(run, "Fiadh");
                run.Click("UIMainMenu/btnTouch");
                FrontEnd.WaitForShown(run, "lblName \"Fiadh\"");
                run.Click("UICharacterSelect/btnOptions");

                // For a guest, options opens a register prompt instead of the account options
                // page.
                FrontEnd.WaitForShown(run, "lblRegister \"Register your account to open the account options.\"");
                run.Click("UICharacterSelect/EngagedPlayerPopup/btnRegisterNow");
                FrontEnd.WaitForPage(run, SIGNIN_PAGES.RegisterAccount);
            }
        }

        // A first-commit page's button handler (UISignIn.ButtonPressed) runs from a tap.
        [Fact]
        public void SignInWithNameAndPasswordOpensCharacterSelect()
        {
            using (var run = new GameRun())
            {
                run.Server.World.HoldAccount("ann:annpass1:Aoife");
                FrontEnd.SignIn(run, "ann", "annpass1");

                FrontEnd.WaitForShown(run, "lblName \"Aoife\"");
            }
        }

        [Fact]
        public void FacebookSignInIsRefusedWithTheFailureAlert()
        {
            using (var run = new GameRun())
            {
                FrontEnd.OpenAccountCreate(run);
                run.Click("UIAccountCreate/btnRegisterFacebook");

                FrontEnd.WaitForAlert(run, "Failed to login to Facebook");
            }
        }

        [Fact]
        public void CreateAccountMakesTheAccountAndSignsIn()
        {
            using (var run = new GameRun())
            {
                FrontEnd.OpenAccountCreate(run);
                FrontEnd.FillAccount("newbie", "secret1", "secret1");
                run.Click("UIAccountCreate/btnCreateAccount");

                // A new named account goes straight to character create. The server keeps its
                // password as typed and marks it as not a guest.
                FrontEnd.WaitForPage(run, SIGNIN_PAGES.CharacterCreate);
                var newbie = run.Server.World.FindAccount("newbie");
                Assert.Equal("secret1", newbie.m_password);
                Assert.False(newbie.m_guest);
                // Remembered: the next touch-to-play signs in with it (login type 0).
                Assert.Equal(0, PlayerPrefs.GetInt("LAST_LOGIN_TYPE"));
            }
        }

        [Fact]
        public void RegisteringAGuestTurnsItIntoANamedAccount()
        {
            using (var run = new GameRun())
            {
                FrontEnd.GuestWithCharacter(run, "Fiadh");
                // With a guest on the main menu, the sign-in button opens the main menu options,
                // where registering starts.
                run.Click("UIMainMenu/btnSignIn");
                FrontEnd.WaitForPage(run, SIGNIN_PAGES.MainMenuOptions);
                run.Click("MainMenuOptions/btnRegisterAccount");
                FrontEnd.WaitForPage(run, SIGNIN_PAGES.RegisterAccount);
                FrontEnd.FillAccount("brigid", "secret1", "secret1");
                run.Click("UIAccountCreate/btnCreateAccount");

                // The registered account keeps the guest's character.
                FrontEnd.WaitForShown(run, "lblName \"Fiadh\"");
                var brigid = run.Server.World.FindAccount("brigid");
                Assert.False(brigid.m_guest);
                // Slot 0 of the registered account holds the guest's character.
                Assert.Equal("Fiadh", brigid.m_slots[0].m_name);
                // The game now remembers brigid as its user and has emptied the guest pass.
                Assert.Equal("brigid", PlayerPrefs.GetString("USER"));
                Assert.Equal("", PlayerPrefs.GetString("GUEST_PASS"));
            }
        }

        [Fact]
        public void ResetPasswordGivesTheAccountANewPassword()
        {
            using (var run = new GameRun())
            {
                run.Server.World.HoldAccount("ann:annpass1:Aoife");
                run.Server.World.FindAccount("ann").m_email = "ann@example.org";
                FrontEnd.OpenResetPassword(run);
                // Both fields match the held account, unlike the refused case in the input-check
                // tests.
                GameHost.Type("UIResetPassword/txtUsername", "ann");
                GameHost.Type("UIResetPassword/txtEmail", "ann@example.org");
                run.Click("UIResetPassword/btn_password");

                FrontEnd.WaitForAlert(run, "A new password has been sent to ann@example.org.");
                FrontEnd.WaitForPage(run, SIGNIN_PAGES.MainMenu);
                // The server makes the new password, so the test checks only that it differs from
                // annpass1.
                Assert.NotEqual("annpass1", run.Server.World.FindAccount("ann").m_password);
            }
        }

        [Fact]
        public void ChangePasswordChangesItOnTheServer()
        {
            using (var run = new GameRun())
            {
                run.Server.World.HoldAccount("ann:annpass1:Aoife");
                FrontEnd.OpenChangePassword(run);
                FrontEnd.FillChangePassword("annpass1", "annpass2", "annpass2");
                run.Click("UIChangePassword/btn_change");

                FrontEnd.WaitForAlert(run, "Your password has been changed.");
                // After the alert, the menu returns to character select.
                FrontEnd.WaitForPage(run, SIGNIN_PAGES.CharacterSelect);
                Assert.Equal("annpass2", run.Server.World.FindAccount("ann").m_password);
                // The password remembered in PlayerPrefs follows the change.
                Assert.Equal("annpass2", PlayerPrefs.GetString("PASS"));
            }
        }

        [Fact]
        public void RegisterEmailStoresTheAddressAndTheOptionsThenOfferToChangeIt()
        {
            using (var run = new GameRun())
            {
                run.Server.World.HoldAccount("ann:annpass1:Aoife");
                FrontEnd.OpenAccountOptions(run);
                run.Click("AccountOptions/btnRegisterEmail");
                FrontEnd.WaitForPage(run, SIGNIN_PAGES.RegisterEmail);
                // Types the address and taps the email button in one step.
                FrontEnd.Submit(run, "UIRegisterEmail/btn_email", ("UIRegisterEmail/txtEmail", "ann@example.org"));

                FrontEnd.WaitForAlert(run, "Your e-mail address has been registered.");
                FrontEnd.WaitForPage(run, SIGNIN_PAGES.AccountOptions);
                Assert.Equal("ann@example.org", run.Server.World.FindAccount("ann").m_email);
                run.Click("AccountOptions/btnChangeEmail");
                FrontEnd.WaitForPage(run, SIGNIN_PAGES.ChangeEmail);
                // Set so that Escape acts as Android's back key, which returns from change email
                // to the options page.
                Environment.SetEnvironmentVariable("UNITY_PLATFORM", "Android");
                try
                {
                    GameHost.Key("Escape");
                    FrontEnd.WaitForPage(run, SIGNIN_PAGES.AccountOptions);
                }
                finally
                {
                    Environment.SetEnvironmentVariable("UNITY_PLATFORM", null);
                }
            }
        }

        [Fact]
        public void CharacterStuckResetPutsTheCharacterAtTheStart()
        {
            using (var run = new GameRun())
            {
                var aoife = run.Server.World.HoldAccount("ann:annpass1:Aoife");
                // Moves Aoife off the start point, to zone 3 at x 40.
                aoife.m_zoneID = 3;
                aoife.m_x = 40f;
                FrontEnd.OpenAccountOptions(run);
                run.Click("AccountOptions/btnCharacterStuck");
                // Two frames pass before the stuck popup's reset button is tapped.
                GameHost.Frames(2);
                run.Click("AccountOptions/CharacterStuck/btnReset");

                // Polls for up to ten seconds for the server to put her at zone 0, x 0.
                Assert.True(run.Until(() => aoife.m_zoneID == 0 && aoife.m_x == 0f, 10));
            }
        }

        [Fact]
        public void WorldSelectShowsTheServersStatesAndSignsInToTheChosenWorld()
        {
            using (var run = new GameRun())
            {
                run.Server.World.HoldAccount("ann:annpass1:Aoife");
                FrontEnd.SignIn(run, "ann", "annpass1");
                FrontEnd.WaitForShown(run, "lblName \"Aoife\"");
                run.Server.World.m_worldList[1].m_status = 1;       // Busy since the list was read: discovery tells
                run.Click("UICharacterSelect/btnWorldSelect");
                // After the status change, index 1 of the server's list shows as btnWorld3, named
                // Second and Busy, while the local world stays Open.
                FrontEnd.WaitForShown(run, "btnWorld3 \"Second - Busy (1/5)\"");
                Assert.Contains("btnWorld2 \"Local - Open (1/5)\"", GameHost.Show());
                run.Click("UIWorldSelect/pnlWorlds/btnWorld3");

                FrontEnd.WaitForShown(run, "lblWorld \"Second\"");
                FrontEnd.WaitForShown(run, "lblName \"Aoife\"");
                // Choosing btnWorld3 signs in on that world and stores its ID 3 under WORLD_ID.
                // The -1 default fails the check if nothing was stored.
                Assert.Equal(3, PlayerPrefs.GetInt("WORLD_ID", -1));
            }
        }

        [Fact]
        public void PlayFromCharacterSelectStartsTheGame()
        {
            using (var run = new GameRun())
            {
                run.Server.World.HoldAccount("ann:annpass1:Aoife");
                FrontEnd.SignIn(run, "ann", "annpass1");
                FrontEnd.WaitForShown(run, "lblName \"Aoife\"");
                run.Click("UICharacterSelect/btnPlay");

                // The game counts as started once a GameController object exists. On timeout the
                // assertion prints the screen dump.
                Assert.True(run.Until(() => GameHost.Find("GameController") != null, 20), GameHost.Show());
            }
        }

        [Fact]
        public void DeleteCharacterNeedsTheButtonHeldThreeSeconds()
        {
            using (var run = new GameRun())
            {
                run.Server.World.HoldAccount("ann:annpass1:Aoife");
                var ann = run.Server.World.FindAccount("ann");
                FrontEnd.SignIn(run, "ann", "annpass1");
                FrontEnd.WaitForShown(run, "lblName \"Aoife\"");
                run.Click("UICharacterSelect/btnDeleteChar0");
                GameHost.Frames(2);
                // Passing true holds the delete button down rather than tapping it.
                GameHost.Press("UICharacterSelect/DeleteCharacterPopup/btnDelete", true);
                // After 1.5 seconds of holding, the character must still be there.
                run.Until(() => false, 1.5);
                Assert.Equal(1, ann.NumCharacters);

                // While the button stays held, the deletion reaches the server within five more
                // seconds.
                Assert.True(run.Until(() => ann.NumCharacters == 0, 5));
            }
        }

        [Fact]
        public void CreateCharacterThroughItsStagesEntersTheWorld()
        {
            using (var run = new GameRun())
            {
                FrontEnd.WaitForPage(run, SIGNIN_PAGES.MainMenu);
                run.Click("UIMainMenu/btnTouch");
                // Goes as a guest through class, gender, look and name, then enters the game.
                FrontEnd.CreateCharacter(run, "Brigid");

                Assert.True(run.Until(() => GameHost.Find("GameController") != null, 20), GameHost.Show());
                var brigid = FrontEnd.GuestAccount(run).m_slots[0];
                Assert.Equal("Brigid", brigid.m_name);
                // The stages chose mage and female, so the server's slot records those.
                Assert.Equal((int)CLASS_TYPE.CLASS_TYPE_MAGE, brigid.m_class);
                Assert.Equal((int)GENDER.GENDER_FEMALE, brigid.m_gender);
            }
        }

        [Fact]
        public void ServerStatusNoticeShowsOnTheAlertButton()
        {
            // A unique temp folder holds ServerStatus.txt and is passed to the server as its patch
            // folder. The alert shows the text after the file's first line.
            string patches = Path.Combine(Path.GetTempPath(), "game-patches-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(patches);
            File.WriteAllText(Path.Combine(patches, "ServerStatus.txt"), "[FF0000]\nServers restart at noon.");
            // The run starts without a server of its own but still publishes GAME_SERVER_ROOT,
            // whose port the test's server then takes. So the second using must come after the
            // first, and it is disposed first.
            using (var run = new GameRun(withServer: false))
            using (server::GameServer.Program.Start(new Uri(Environment.GetEnvironmentVariable("GAME_SERVER_ROOT")).Port, 0, patches, null))
            {
                FrontEnd.WaitForPage(run, SIGNIN_PAGES.MainMenu);
                // The alert button is waited for separately, since it may appear after the page
                // does.
                Assert.True(run.Until(() => GameHost.Find("UIMainMenu/btnAlert") != null, 10));
                run.Click("UIMainMenu/btnAlert");

                FrontEnd.WaitForAlert(run, "Servers restart at noon.");
            }
        }

        [Fact]
        public void AndroidBackOnTheMainMenuQuits()
        {
            using (var run = new GameRun())
            {
                FrontEnd.WaitForPage(run, SIGNIN_PAGES.MainMenu);
                Environment.SetEnvironmentVariable("UNITY_PLATFORM", "Android");
                try
                {
                    GameHost.Key("Escape");
                    // The poll's result is ignored here, and the check runs after the finally
                    // block has cleared the variable.
                    run.Until(() => EngineHost.QuitRequested, 5);
                }
                finally
                {
                    Environment.SetEnvironmentVariable("UNITY_PLATFORM", null);
                }
                Assert.True(EngineHost.QuitRequested);
            }
        }
    }

    // The player's steps through the menu pages that the tests share.
    internal static class FrontEnd
    {
        internal static void WaitForPage(GameRun run, SIGNIN_PAGES page)
        {
            // Polls for up to 30 seconds for a UIMainMenu whose current page matches. It is
            // null-checked because the menu may not exist yet early in a run.
            bool reached = run.Until(() =>
            {
                UIMainMenu menu = GameRun.Find<UIMainMenu>();
                return menu != null && menu.GetCurrentPageType() == page;
            }, 30);
            Assert.True(reached, page + " did not open; the screen:\n" + GameHost.Show());
            // Three more frames run after the page is reached, before the caller's next tap.
            GameHost.Frames(3);
        }

        internal static void WaitForShown(GameRun run, string text, Action first = null)
        {
            // The optional action runs once, before polling starts.
            first?.Invoke();
            Assert.True(run.Until(() => GameHost.Show().Contains(text), 30), text + " not shown; the screen:\n" + GameHost.Show());
        }

        /// <summary>
        /// Alerts appear in the dump as the lblPopupText label followed by its quoted text.
        /// </summary>
        internal static void WaitForAlert(GameRun run, string text) => WaitForShown(run, "lblPopupText \"" + text + "\"");

        // Types into the fields, then taps the button.
        internal static void Submit(GameRun run, string button, params (string path, string text)[] fields)
        {
            // Fields not listed keep their text, which the input-check tests use to change one
            // field at a time.
            foreach (var field in fields) GameHost.Type(field.path, field.text);
            run.Click(button);
        }

        /// <summary>
        /// Does not wait for the outcome; callers wait for whatever page or text should follow.
        /// </summary>
        internal static void SignIn(GameRun run, string user, string password, bool remember = false)
        {
            WaitForPage(run, SIGNIN_PAGES.MainMenu);
            run.Click("UIMainMenu/btnSignIn");
            WaitForPage(run, SIGNIN_PAGES.SignIn);
            GameHost.Type("UISignIn/inptUsername", user);
            GameHost.Type("UISignIn/inptPassword", password);
            // The checkbox is tapped only when asked; otherwise it is left as the page shows it.
            if (remember) run.Click("UISignIn/chkRememberPassword");
            run.Click("UISignIn/btnSignIn");
        }

        internal static void OpenAccountCreate(GameRun run)
        {
            // Goes from the main menu to sign in, sign-in options and then register, waiting for
            // each page before its tap.
            WaitForPage(run, SIGNIN_PAGES.MainMenu);
            run.Click("UIMainMenu/btnSignIn");
            WaitForPage(run, SIGNIN_PAGES.SignIn);
            run.Click("UISignIn/btnOptions");
            WaitForPage(run, SIGNIN_PAGES.SignInOptions);
            run.Click("SignInOptions/btnRegisterAccount");
            WaitForPage(run, SIGNIN_PAGES.RegisterAccount);
        }

        internal static void FillAccount(string user, string password, string confirm)
        {
            GameHost.Type("UIAccountCreate/txtUsername", user);
            GameHost.Type("UIAccountCreate/txtPassword", password);
            GameHost.Type("UIAccountCreate/txtConfirmPassword", confirm);
        }

        internal static void OpenResetPassword(GameRun run)
        {
            WaitForPage(run, SIGNIN_PAGES.MainMenu);
            run.Click("UIMainMenu/btnSignIn");
            WaitForPage(run, SIGNIN_PAGES.SignIn);
            run.Click("UISignIn/btnOptions");
            WaitForPage(run, SIGNIN_PAGES.SignInOptions);
            // Follows the same path as OpenAccountCreate up to sign-in options, then takes the
            // forgotten-password button.
            run.Click("SignInOptions/btnForgottenPassword");
            WaitForPage(run, SIGNIN_PAGES.ResetPassword);
        }

        // Signed in as ann, the options page of character select.
        internal static void OpenAccountOptions(GameRun run)
        {
            // Needs the test to have held ann with annpass1 and a character Aoife.
            SignIn(run, "ann", "annpass1");
            WaitForShown(run, "lblName \"Aoife\"");
            run.Click("UICharacterSelect/btnOptions");
            WaitForPage(run, SIGNIN_PAGES.AccountOptions);
        }

        internal static void OpenChangePassword(GameRun run)
        {
            OpenAccountOptions(run);
            run.Click("AccountOptions/btnChangePassword");
            WaitForPage(run, SIGNIN_PAGES.ChangePassword);
        }

        internal static void FillChangePassword(string old, string password, string confirm)
        {
            GameHost.Type("UIChangePassword/txtCurrentPass", old);
            GameHost.Type("UIChangePassword/txtNewPass", password);
            GameHost.Type("UIChangePassword/txtConfirmPass", confirm);
        }

        // From the create page's first stage: a female mage with a random look, named, entered.
        internal static void CreateCharacter(GameRun run, string name)
        {
            WaitForPage(run, SIGNIN_PAGES.CharacterCreate);
            ToNameStage(run);
            GameHost.Type("UICharacterCreate/m_inptName", name);
            run.Click("UICharacterCreate/buttonNext");
            // Two frames pass before the enter button is tapped on the name's next stage.
            GameHost.Frames(2);
            run.Click("UICharacterCreate/m_btnEnterGame");
        }

        internal static void ToNameStage(GameRun run)
        {
            // Chooses mage and female, then Next; the look is randomised before the second Next
            // reaches the name stage.
            run.Click("UICharacterCreate/classSelectPage/m_chkSelectMage");
            run.Click("UICharacterCreate/classSelectPage/m_chkFemale");
            run.Click("UICharacterCreate/buttonNext");
            GameHost.Frames(2);
            run.Click("UICharacterCreate/m_btnAppearanceRandomise");
            run.Click("UICharacterCreate/buttonNext");
            GameHost.Frames(2);
        }

        // Played as a guest, given a character by the server, back on the main menu.
        internal static void GuestWithCharacter(GameRun run, string name)
        {
            WaitForPage(run, SIGNIN_PAGES.MainMenu);
            run.Click("UIMainMenu/btnTouch");
            WaitForPage(run, SIGNIN_PAGES.CharacterCreate);
            // Puts the character in slot 0 straight on the server, without going through the
            // create page.
            run.Server.World.CreateCharacter(GuestAccount(run), 0, name);
            // Backs out to the main menu, so the next touch to play starts from there with the
            // character.
            run.Click("UICharacterCreate/buttonBack");
            WaitForPage(run, SIGNIN_PAGES.MainMenu);
        }

        // The server's account for the guest pass the game keeps.
        internal static server::GameServer.Account GuestAccount(GameRun run) =>
            run.Server.World.FindAccount("guest_" + PlayerPrefs.GetString("GUEST_PASS").ToLowerInvariant());
    }
}
