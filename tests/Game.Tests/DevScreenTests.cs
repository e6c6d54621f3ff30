/*
 * Starts single screens, or the full login, and checks what they do through Host. Host steps
 * frames and clicks named objects, `SdkCalls` holds the SDK calls recorded, and `EngineHost` holds
 * errors, shown GUI text, key presses and opened URLs. `Log` captures standard output, where
 * `Debug.Log` writes, for the length of one action. `InTestBuild` sets the target-environment
 * variable around one action. Both put the old state back in a finally block, so a failed assert
 * does not carry over into later tests.
 */
extern alias server;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The test and developer screens, each from its own start.
    public class DevScreenTests
    {
        // The game's log (Debug.Log) of the run inside the action.
        static string Log(Action run)
        {
            // The current writer is kept so it can be put back afterwards.
            TextWriter old = Console.Out;
            var log = new StringWriter();
            // `Synchronized` serializes writes, in case the run writes from threads other than the
            // test's.
            Console.SetOut(TextWriter.Synchronized(log));
            try { run(); }
            finally { Console.SetOut(old); }
            // The text is read only after `Console.Out` is restored, so it holds what the action's
            // run logged and nothing more.
            return log.ToString();
        }

        // A run of a test build (GAME_TARGET_ENVIRONMENT=Test).
        static void InTestBuild(Action run)
        {
            // The variable is named through the `CUtilities` constant. Setting it to null
            // afterwards removes it for later runs.
            Environment.SetEnvironmentVariable(CUtilities.TARGET_ENVIRONMENT_SETTING, "Test");
            try { run(); }
            finally { Environment.SetEnvironmentVariable(CUtilities.TARGET_ENVIRONMENT_SETTING, null); }
        }

        static bool AtMainMenu()
        {
            UIMainMenu menu = GameRun.Find<UIMainMenu>();
            // This gives false rather than throwing while the menu object does not exist yet, so
            // `Until` can poll it from the first frame.
            return menu != null && menu.GetCurrentPageType() == Assets.Engine.Enums.MainMenu.SIGNIN_PAGES.MainMenu;
        }

        // The main menu's touch-to-play logs in as the guest; the server's account of it.
        static server::GameServer.Account LogInAsGuest(GameRun run)
        {
            Assert.True(run.Until(AtMainMenu), "no main menu:\n" + GameHost.Show());
            // Clicking btnTouch starts the guest login; the wait below holds until the network
            // manager reports logged in.
            run.Click("btnTouch");
            CController controller = GameRun.Find<CController>();
            Assert.True(run.Until(() => controller.m_networkManager.m_loggedIn), "not logged in:\n" + GameHost.Show());
            // The guest's server account is named by the guest prefix followed by the lowercased
            // guest pass, which is how it is found here.
            return run.Server.World.FindAccount(server::GameServer.AccountHandlers.GUEST_PREFIX + controller.m_settings.GetGuestPass().ToLowerInvariant());
        }

        [Fact]
        public void TestUIClickButtonShowsThenFetchesAnAdAndNoneComes()
        {
            using (var run = new GameRun(false, "TestUI"))
            {
                // Two frames let the scene start before the recorded calls are cleared, so only
                // calls caused by the click remain.
                GameHost.Frames(2);
                SdkCalls.Clear();
                Assert.StartsWith("clicked GUI button", run.Click("Click button"));
                // The wait holds until both the show call and the fetch call are recorded. The
                // frame after it lets the GUI draw its "default" state.
                Assert.True(run.Until(() => SdkCalls.Calls.Count >= 2, 5));
                GameHost.Frame();

                Assert.Equal(new[] { "NativeXCore.showAd(PLAYERGENERATED)", "NativeXCore.fetchAd(PLAYERGENERATED)" }, SdkCalls.Calls);
                Assert.Contains("default", EngineHost.GUIShown);
            }
        }

        [Fact]
        public void SuperSonicOfferWallOpensOncePerComponentLife()
        {
            using (var run = new GameRun(false, "SuperSonicAdsGUI"))
            {
                GameHost.Frames(2);
                // The GUI reads "False" before the wall is opened and "True" after.
                Assert.Contains("False", EngineHost.GUIShown);
                SdkCalls.Clear();
                run.Click("Show Offer Wall");
                GameHost.Frames(2);
                run.Click("Show Offer Wall");
                GameHost.Frames(2);

                // The button is clicked twice, but only one call is recorded while the component
                // lives.
                Assert.Equal(new[] { "Supersonic.showOfferWall(\"YOUR_SUPERSONIC_APPLICATION_KEY\", \"YOUR_APPLICATION_USER_ID\", null)" }, SdkCalls.Calls);
                Assert.Contains("True", EngineHost.GUIShown);
            }
        }

        [Fact]
        public void DressupSceneFromTheControllerHearsALineOnItsListener()
        {
            string log = Log(() =>
            {
                using (var run = new GameRun(true, "Dressup"))
                {
                    // The listener object appears only once the controller has loaded Dressup, so
                    // this wait is longer than the default five seconds.
                    Assert.True(run.Until(() => GameHost.Find("EditorListener") != null, 10), "no listener:\n" + GameHost.Show());
                    Assert.NotNull(GameRun.Find<DependancyTools>());
                    GameHost.Frame();   // the listener starts listening
                    using (var client = new TcpClient())
                    {
                        // The listener accepts on loopback port 42987; the test connects as an
                        // outside client.
                        client.Connect(IPAddress.Loopback, 42987);
                        byte[] line = Encoding.ASCII.GetBytes("select model 1\n");
                        client.GetStream().Write(line, 0, line.Length);
                        // Three frames give the listener time to read the line and log it before
                        // the next write.
                        GameHost.Frames(3);
                        // What the client sends later on the same connection is heard too.
                        line = Encoding.ASCII.GetBytes("select model 2\n");
                        client.GetStream().Write(line, 0, line.Length);
                        GameHost.Frames(3);
                    }
                }
            });

            // Finding both lines in the log shows that the connection stays open and is read after
            // its first line.
            Assert.Contains("DressUp.MessageRecieved: select model 1", log);
            Assert.Contains("DressUp.MessageRecieved: select model 2", log);
            // An exception raised inside `DressUp.Update` would be recorded in `EngineHost.Errors`
            // with that frame in its stack trace.
            Assert.DoesNotContain(EngineHost.Errors, e => e.StackTrace.Contains("DressUp.Update"));
        }

        [Fact]
        public void HUDFPSShowsTheFrameRateInATestBuild()
        {
            InTestBuild(() =>
            {
                using (var run = new GameRun(false))
                {
                    GUIText text = null;
                    // The assignment inside the lambda keeps the last GUIText found for the
                    // asserts below. The wait ends only once its text ends with " FPS".
                    Assert.True(run.Until(() => (text = GameRun.Find<HUDFPS>()?.guiText) != null && text.text.EndsWith(" FPS"), 5));
                    // The first word, separated by a space, is the number; it is parsed with the
                    // current culture.
                    double fps = double.Parse(text.text.Split(' ')[0], System.Globalization.CultureInfo.CurrentCulture);
                    Assert.True(fps > 0);
                    // The same text must appear in the host's screen dump, quoted after the HUDFPS
                    // name.
                    Assert.Contains("HUDFPS \"" + text.text + "\"", GameHost.Show());
                }
            });
        }

        [Fact]
        public void MemtestLoadsTheTorsoAndLaysOutTwoHundredCopies()
        {
            string log = Log(() =>
            {
                using (var run = new GameRun(false, "memtest"))
                {
                    // A single frame is enough for the scene to lay out all 200 copies under its
                    // root.
                    GameHost.Frame();
                    Transform root = GameHost.Find("memtest").transform;
                    Assert.Equal(200, root.childCount);
                    // Copies sit 0.03 apart on x starting from zero, so child 199 is at 199 × 0.03
                    // = 5.97, checked to three decimal places.
                    Assert.Equal(199 * 0.03f, root.GetChild(199).position.x, 3);
                }
            });

            // The scene logs "loadtime1=" once the torso has loaded.
            Assert.Contains("loadtime1=", log);
        }

        [Fact]
        public void TestscriptLogsInOrderAndStopsWithoutItsBundle()
        {
            string log = Log(() =>
            {
                using (var run = new GameRun(false, "testscript"))
                {
                    // The run ends once an error whose stack trace names testscript is recorded,
                    // which happens when the coroutine fails at the bundle.
                    Assert.True(run.Until(() => EngineHost.Errors.Any(e => e.StackTrace.Contains("testscript")), 5));
                }
            });

            // c:/Assets.unity3d is not on this machine: the coroutine ends at the bundle, before "3".
            Assert.Equal(new[] { "1", "2", "4" }, log.Split('\n').Select(l => l.Trim()).Where(l => l.Length == 1).ToArray());
        }

        [Fact]
        public void FlyCameraMovesForwardOnW()
        {
            using (var run = new GameRun(false, "FlyCamera"))
            {
                GameHost.Frame();
                // The frame before the key press lets the camera start, and the frame after
                // applies one step of movement.
                EngineHost.PressKey(KeyCode.W);
                GameHost.Frame();

                Vector3 position = GameRun.Find<FlyCamera>().transform.position;
                // One frame of movement takes z forward by less than a unit. Only W is pressed, so
                // x stays at exactly zero.
                Assert.True(position.z > 0f && position.z < 1f, "z = " + position.z);
                Assert.Equal(0f, position.x);
            }
        }

        [Fact]
        public void CrashReportOfTheLastRunReachesTheServerOnceLoggedIn()
        {
            InTestBuild(() =>
            {
                using (var run = new GameRun())
                {
                    // The report is written before login, so the game treats it as left over from
                    // the last run.
                    string folder = Path.Combine(Application.persistentDataPath, "CrashReports");
                    Directory.CreateDirectory(folder);
                    File.WriteAllText(Path.Combine(folder, "crash.txt"), "System.NullReferenceException: lost target");
                    server::GameServer.Account account = LogInAsGuest(run);

                    List<string> reports = run.Server.World.m_errorReports;
                    // Index 0 holds another report, so the crash file's text is expected second.
                    // The five extra frames then check that no third copy is sent.
                    Assert.True(run.Until(() => reports.Count >= 2, 5));
                    GameHost.Frames(5);
                    Assert.Equal(2, reports.Count);
                    // The server prefixes each report with the account's user name.
                    Assert.Equal(account.m_user + ": System.NullReferenceException: lost target", reports[1]);
                }
            });
        }

        [Fact]
        public void ServerDebugMessageSetsTheDebugOverlay()
        {
            using (var run = new GameRun())
            {
                server::GameServer.Account account = LogInAsGuest(run);
                CController controller = GameRun.Find<CController>();
                // The overlay flag starts at 0; the server's "debug" console line for this user is
                // expected to set it to 1.
                Assert.Equal(0, controller.ShowDebug[0]);

                run.Server.Lines.Run("debug " + account.m_user);

                Assert.True(run.Until(() => controller.ShowDebug[0] == 1, 5));
            }
        }
    }
}
