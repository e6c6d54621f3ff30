/*
 * Drives the sign-in, account-create, reset-password, change-password and character-name pages
 * with entries each page should refuse, and waits for the matching alert after each entry. Each
 * test gets its own GameRun and seeds the server's World before acting. Steps follow one another
 * on the same page, so a submit sees whatever text earlier steps left in the fields it does not
 * retype. Where a refused entry could have changed the server, the test checks afterwards that it
 * did not.
 */
using Assets.Engine.Enums.MainMenu;
using Host;
using Xunit;

namespace Game.Tests
{
    // The input checks of the menu's pages, each group in one run: the player's entry,
    // then the alert the page or the server answers with.
    public class FrontEndInputCheckTests
    {
        [Fact]
        public void SignInChecksEmptyFieldsAndTheServerRefusesAWrongPassword()
        {
            using (var run = new GameRun())
            {
                // ann exists with the password annpass1, so the last step fails only on its
                // password.
                run.Server.World.HoldAccount("ann:annpass1:Aoife");
                FrontEnd.SignIn(run, "", "");
                FrontEnd.WaitForAlert(run, "Please enter your username and password.");
                // Only the password is typed, so the username is still empty from the step above.
                FrontEnd.Submit(run, "UISignIn/btnSignIn", ("UISignIn/inptPassword", "annpass1"));
                FrontEnd.WaitForAlert(run, "Please enter your username and try again.");
                // The username is now filled, and the password is emptied again.
                FrontEnd.Submit(run, "UISignIn/btnSignIn", ("UISignIn/inptUsername", "ann"), ("UISignIn/inptPassword", ""));
                FrontEnd.WaitForAlert(run, "Please enter your password and try again.");
                // The username keeps ann from the step above, so only the wrong password is left
                // for the server to refuse.
                FrontEnd.Submit(run, "UISignIn/btnSignIn", ("UISignIn/inptPassword", "wrong"));
                FrontEnd.WaitForAlert(run, "Incorrect user name or password.");
            }
        }

        [Fact]
        public void CreateAccountChecksNameAndPasswordsThenAsksThePatchRootIfTheNameIsFree()
        {
            using (var run = new GameRun())
            {
                // maeve is held so that the last case's name is already taken on the server.
                run.Server.World.HoldAccount("maeve:maevepass:Maeve");
                FrontEnd.OpenAccountCreate(run);
                (string user, string password, string confirm, string alert)[] cases =
                {
                    ("bob", "secret1", "secret1", "User Name too short"),
                    ("bobby", "abc", "abc", "Password too short"),
                    ("bobby", "xbobbyx", "xbobbyx", "Password must not contain the username"),
                    ("bobby", "secret1", "secret2", "Passwords do not match"),
                    ("bobby", "sec ret1", "sec ret1", "Password cannot contain spaces"),
                    ("bo bby", "secret1", "secret1", "User name cannot contain spaces"),
                    ("maeve", "secret1", "secret1", "Account Name is already in use.\nPlease try another"),
                };
                // Each case retypes all three fields, taps create and waits for its own alert. bob
                // fails on length, while bobby passes that check and fails on the later rules.
                foreach (var c in cases)
                {
                    FrontEnd.FillAccount(c.user, c.password, c.confirm);
                    run.Click("UIAccountCreate/btnCreateAccount");
                    FrontEnd.WaitForAlert(run, c.alert);
                }
                // Every case was refused, so no bobby account was made.
                Assert.Null(run.Server.World.FindAccount("bobby"));
            }
        }

        [Fact]
        public void ResetPasswordSendsNothingWithoutAnEmailAndTheServerRefusesAWrongOne()
        {
            using (var run = new GameRun())
            {
                run.Server.World.HoldAccount("ann:annpass1:Aoife");
                run.Server.World.FindAccount("ann").m_email = "ann@example.org";
                FrontEnd.OpenResetPassword(run);
                FrontEnd.Submit(run, "UIResetPassword/btn_password", ("UIResetPassword/txtUsername", "ann"));
                // The condition never holds, so this only runs frames for one second before
                // checking that no popup opened.
                run.Until(() => false, 1);
                Assert.DoesNotContain("lblPopupText", GameHost.Show());

                // The username still holds ann, so the server sees a real account with an email
                // that is not its own.
                FrontEnd.Submit(run, "UIResetPassword/btn_password", ("UIResetPassword/txtEmail", "other@example.org"));

                FrontEnd.WaitForAlert(run, "That e-mail address is not registered for this account.");
                run.Click("ControllerObject/ControllerOverlaysAnchor/pnlBasePopup/btnClose");
                run.Until(() => false, 1);
                Assert.DoesNotContain("lblPopupText", GameHost.Show());
                // The refused reset left the stored password as it was.
                Assert.Equal("annpass1", run.Server.World.FindAccount("ann").m_password);
            }
        }

        [Fact]
        public void ChangePasswordChecksItsFieldsAndTheServerRefusesAWrongOldPassword()
        {
            using (var run = new GameRun())
            {
                run.Server.World.HoldAccount("ann:annpass1:Aoife");
                FrontEnd.OpenChangePassword(run);
                (string old, string password, string confirm, string alert)[] cases =
                {
                    ("", "annpass2", "annpass2", "Your old password must be entered."),
                    ("annpass1", "", "", "Please enter a new password and confirm it"),
                    ("annpass1", "annpass2", "", "Please confirm your new password"),
                    ("annpass1", "annpass2", "annpass3", "Passwords do not match"),
                    ("wrong", "annpass2", "annpass2", "The old password is incorrect."),
                };
                foreach (var c in cases)
                {
                    FrontEnd.FillChangePassword(c.old, c.password, c.confirm);
                    run.Click("UIChangePassword/btn_change");
                    // This refusal shows on the label lblTitle rather than as popup text, so the
                    // test waits for it there.
                    if (c.alert == "Passwords do not match")
                        FrontEnd.WaitForShown(run, "lblTitle \"Passwords do not match\"");
                    else
                        FrontEnd.WaitForAlert(run, c.alert);
                }
                // No case was accepted, so the stored password is still annpass1.
                Assert.Equal("annpass1", run.Server.World.FindAccount("ann").m_password);
            }
        }

        [Fact]
        public void CharacterNameChecks()
        {
            using (var run = new GameRun())
            {
                FrontEnd.WaitForPage(run, SIGNIN_PAGES.MainMenu);
                run.Click("UIMainMenu/btnTouch");
                FrontEnd.WaitForPage(run, SIGNIN_PAGES.CharacterCreate);
                FrontEnd.ToNameStage(run);

                // Twenty letters are typed, and the field keeps only the first fifteen.
                GameHost.Type("UICharacterCreate/m_inptName", "Abcdefghijklmnopqrst");
                Assert.Contains("[input \"Abcdefghijklmno\"]", GameHost.Show());

                // The hyphen and the exclamation mark are dropped, leaving Brigid, and the page
                // says so.
                GameHost.Type("UICharacterCreate/m_inptName", "Bri-gid!");
                FrontEnd.WaitForAlert(run, "Invalid characters have been removed from character name");
                Assert.Contains("[input \"Brigid\"]", GameHost.Show());

                // Two spaces get through typing but are refused when Next is tapped.
                GameHost.Type("UICharacterCreate/m_inptName", "Bri g id");
                run.Click("UICharacterCreate/buttonNext");
                FrontEnd.WaitForAlert(run, "This character name contains too many spaces. Please try another name.");
                run.Click("UICharacterCreate/m_btnEnterGame");
                run.Until(() => false, 1);
                // Tapping enter after the refused name made no character for the guest.
                Assert.Equal(0, FrontEnd.GuestAccount(run).NumCharacters);

                // With an empty summary name, the enter button is disabled two frames later.
                GameHost.Type("UICharacterCreate/m_inptSummaryName", "");
                GameHost.Frames(2);
                Assert.False(GameHost.Find("UICharacterCreate/m_btnEnterGame").GetComponent<UIButton>().enabled);
            }
        }
    }
}
