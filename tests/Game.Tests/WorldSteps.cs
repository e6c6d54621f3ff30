extern alias server;
using System;
using Assets.Engine.Enums.MainMenu;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Steps that take a run into the world the way a player gets there: the server holds an account
    // with one character, the game remembers its sign-in (as after an earlier session), and the
    // player taps the title screen, then Play on the character select page.
    internal static class WorldSteps
    {
        internal const string User = "tester";
        internal const string Password = "secret";
        internal const string CharacterName = "Hero";

        // Call on a fresh run, before any frame: the sign-in is remembered from PlayerPrefs, which
        // the game reads at its start. Returns when the zone is loaded and the HUD is up; the
        // server's copy of the character comes back so a test can arrange or check its state.
        internal static server::GameServer.Character EnterWorld(this GameRun run, Action<server::GameServer.Character> arrange = null, string purse = "")
        {
            server::GameServer.Character character = run.Server.World.HoldAccount(User + ":" + Password + ":" + CharacterName + purse);
            if (arrange != null)
                lock (run.Server.World.Lock)
                    arrange(character);
            PlayerPrefs.SetString("USER", User);
            PlayerPrefs.SetString("PASS", Password);
            PlayerPrefs.SetInt("SAVE_PASS", 1);
            PlayerPrefs.SetInt("LAST_LOGIN_TYPE", 0);

            Assert.True(run.Until(() =>
            {
                UIMainMenu menu = GameRun.Find<UIMainMenu>();
                return menu != null && menu.GetCurrentPageType() == SIGNIN_PAGES.MainMenu && GameHost.Find("btnTouch") != null;
            }), "the main menu did not open:\n" + GameHost.Show());
            run.Click("btnTouch");

            Assert.True(run.Until(() =>
            {
                GameObject name = GameHost.Find("lblName");
                return name != null && name.GetComponent<UILabel>().text == CharacterName && GameHost.Find("btnPlay") != null;
            }), "the character select page did not show " + CharacterName + ":\n" + GameHost.Show());
            run.Click("btnPlay");

            Assert.True(run.Until(InWorld), "the world did not load:\n" + GameHost.Show());
            return character;
        }

        // A line of the chat box shows the text.
        internal static bool ChatShows(string text)
        {
            foreach (UILabel label in UnityEngine.Object.FindObjectsOfType<UILabel>())
                if (label.text != null && label.text.Contains(text)) return true;
            return false;
        }

        // The zone is loaded, the server's zone messages have all come, and the HUD is showing.
        internal static bool InWorld()
        {
            return CGame.Instance != null && CGame.Instance.ZoneLoadingComplete && GameHost.Find("Hud") != null;
        }
    }
}
