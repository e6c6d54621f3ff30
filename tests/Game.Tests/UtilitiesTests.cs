/*
 * Checks exact outputs of the shared static helpers for chosen inputs: word filtering,
 * printf-style formatting, colour strings and ground-plane math. It also steps a
 * CBGLoadingTaskManager by hand, calling update once per frame, to trace how queued tasks move
 * through their loading stages.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Rules of the shared helpers the jobs rest on: the chat/mail filter, the text tables'
    // formatting, ground-plane angles, and the stages of a background load.
    public class UtilitiesTests
    {
        [Fact]
        public void FilterStarsListedWordsOnlyWhenOnAndOnlyWholeWords()
        {
            // Null comes back as an empty string, and with filtering off the text is unchanged.
            Assert.Equal(string.Empty, CUtilities.GetFilteredString(null, true));
            Assert.Equal("Damn, hello", CUtilities.GetFilteredString("Damn, hello", false));

            // Matching ignores case and replaces the word with stars of its length, four for
            // either word here, while the punctuation stays.
            Assert.Equal("****, hello", CUtilities.GetFilteredString("Damn, hello", true));
            Assert.Equal("what the HELL.", CUtilities.GetFilteredString("what the HELL.", false));
            Assert.Equal("what the ****.", CUtilities.GetFilteredString("what the HELL.", true));
            // Words that only contain a listed word are left alone.
            Assert.Equal("shell hello damnation", CUtilities.GetFilteredString("shell hello damnation", true));
            // Colour tags around the word do not stop the match, and the tags themselves are kept.
            Assert.Equal("[ff0000]****[-] it", CUtilities.GetFilteredString("[ff0000]damn[-] it", true));
        }

        [Fact]
        public void FormattingFillsPlaceHoldersInOrder()
        {
            // %@ takes a string and %d an int, filled in argument order.
            Assert.Equal("Bran says", CUtilities.CreateFormattedString("%@ says", "Bran"));
            Assert.Equal("page?uname=ann&world_id=3&char_id=12",
                CUtilities.CreateFormattedString("%@?uname=%@&world_id=%d&char_id=%d", "page", "ann", 3, 12));
            // %% gives a literal percent, and %.1f rounds 2.46 to 2.5; without arguments a
            // placeholder is left as written.
            Assert.Equal("50% of 2.5", CUtilities.CreateFormattedString("%d%% of %.1f", 50, 2.46f));
            Assert.Equal("couldn't find player %d", CUtilities.CreateFormattedString("couldn't find player %d"));
            // The colour goes before each filled value, but only a %@ value is closed with [-];
            // the %d value 3 is not.
            Assert.Equal("Strength [00FF00]5", CUtilities.CreateFormattedColouredString("Strength %d", "[00FF00]", 5));
            Assert.Equal("[00FF00]Fire[-] +[00FF00]3", CUtilities.CreateFormattedColouredString("%@ +%d", "[00FF00]", "Fire", 3));
        }

        [Fact]
        public void ColourStringsRoundTrip()
        {
            // Each channel times 255 as two hex digits: 0.2 × 255 = 51 = 0x33.
            Assert.Equal("[FF3300]", CUtilities.ColorToRGB(new Color(1f, 0.2f, 0f, 1f)));
            Color colour = CUtilities.hexStringToColor("[FF3300]");
            Assert.Equal(1f, colour.r, 3);
            Assert.Equal(0.2f, colour.g, 3);
            Assert.Equal(0f, colour.b, 3);
            // An unparseable string still yields a colour, with green at 1.
            Assert.Equal(1f, CUtilities.hexStringToColor("not a colour").g, 3);
        }

        [Fact]
        public void GroundAnglesAndDirectionsAreInverse()
        {
            // A Y angle of 90 gives the +x direction, so angles turn from +z toward +x.
            Vector3 east = CUtilities.GetDirectionFromYAngle(90f);
            Assert.Equal(1f, east.x, 4);
            Assert.Equal(0f, east.z, 4);
            Assert.Equal(90f, C3DMath.GetYAngleForDirection(east), 3);
            // The height is ignored: (-2, 7, 0) points along -x, which is 270.
            Assert.Equal(270f, C3DMath.GetYAngleForDirection(new Vector3(-2f, 7f, 0f)), 3);
            // Only x and z count: √(3² + 4²) = 5, with y = 100 dropped.
            Assert.Equal(5f, C3DMath.Magnitude2D(new Vector3(3f, 100f, 4f)), 4);
            // 1.6 lies (1.6 − 1) / (2.2 − 1) = 0.5 of the way through 1..2.2, which maps to 0.5 in
            // 0..1.
            Assert.Equal(0.5f, CUtilities.ConvertToRange(1f, 2.2f, 0f, 1f, 1.6f), 4);
        }

        [Fact]
        public void LoadingTasksGoThroughTheirStagesByPriority()
        {
            CBGLoadingTaskManager manager = new CBGLoadingTaskManager(null);

            // An Immediate task is loaded inside AddTask and is already complete on return.
            CBGLoadingTask found = manager.AddTask("zone_names.txt", typeof(TextAsset), CBGLoadingTask.Priority.Immediate);
            Assert.Equal(CBGLoadingTask.LoadingStage.CompleteSuccess, found.LoadStage);
            Assert.NotNull(found.getAsset());

            // A load that finds nothing is an Error for one frame, then settles as a failure.
            CBGLoadingTask missing = manager.AddTask("no_such_file.txt", typeof(TextAsset), CBGLoadingTask.Priority.Immediate);
            Assert.Equal(CBGLoadingTask.LoadingStage.Error, missing.LoadStage);
            manager.update();
            Assert.Equal(CBGLoadingTask.LoadingStage.CompleteFailure, missing.LoadStage);
            // The stages are ordered so CompleteFailure compares greater than Error.
            Assert.True(missing.LoadStage > CBGLoadingTask.LoadingStage.Error);

            // Mid tasks load four a frame; a Low task waits until no Mid task is left.
            CBGLoadingTask low = manager.AddTask("class_names.txt", typeof(TextAsset), CBGLoadingTask.Priority.Low);
            CBGLoadingTask[] mid = new CBGLoadingTask[5];
            for (int i = 0; i < mid.Length; i++)
            {
                mid[i] = manager.AddTask("race_names.txt", typeof(TextAsset), CBGLoadingTask.Priority.Mid);
            }
            // Non-Immediate tasks only queue; nothing loads until update.
            Assert.Equal(CBGLoadingTask.LoadingStage.Queued, mid[0].LoadStage);

            // First frame: mid[0] to mid[3] load and mid[4] waits, while the Low task waits behind
            // it.
            manager.update();
            Assert.Equal(CBGLoadingTask.LoadingStage.CompleteSuccess, mid[3].LoadStage);
            Assert.Equal(CBGLoadingTask.LoadingStage.Queued, mid[4].LoadStage);
            Assert.Equal(CBGLoadingTask.LoadingStage.Queued, low.LoadStage);

            // Second frame: only mid[4] loads, and the Low task still waits although the frame had
            // room.
            manager.update();
            Assert.Equal(CBGLoadingTask.LoadingStage.CompleteSuccess, mid[4].LoadStage);
            Assert.Equal(CBGLoadingTask.LoadingStage.Queued, low.LoadStage);

            // Third frame: no Mid task is left, so the Low task loads and nothing is pending.
            manager.update();
            Assert.Equal(CBGLoadingTask.LoadingStage.CompleteSuccess, low.LoadStage);
            Assert.Equal(0, manager.PendingCount);
        }
    }
}
