/*
 * Checks the main page's controls as the app prints them, driving it only by console commands sent
 * through the Phone helper and asserting on the text each run prints. Each test makes its own
 * Phone, so it starts on an empty storage folder with no licenses, and disposing it quits the app
 * and removes that folder.
 */
using System.Threading;
using Xunit;

namespace SubdivisionMetronome.Tests
{
    public class MetronomePageTests
    {
        [Fact]
        public void OpensOnTheMetronomePage()
        {
            using (var phone = new Phone())
            {
                var screen = phone.Show();
                Assert.Contains("page: MainPage", screen);
                Assert.Contains("TbTempo [TextBox] \"120\"", screen);
                Assert.Contains("LpBeats [ListPicker] \"4\" of (2, 3, 4, 5, 6, 7, 8)", screen);
                Assert.Contains("LpHelperNotes [ListPicker] \"Eights\" of (None, Eights, Triplets, Sixteens, Quintuplets)", screen);
                Assert.Contains("app bar menu: recorded audio | settings | About", screen);
                // A fresh storage folder holds no saved settings, and the test expects
                // TbNoSettingsYet in place of the LbStoredSettings list.
                Assert.Contains("TbNoSettingsYet", screen);
                Assert.DoesNotContain("LbStoredSettings", screen);
                Assert.DoesNotContain("BtnWasapiMicrophone", screen);
            }
        }

        [Fact]
        public void TempoButtonsStepOneBpmWithinTheBounds()
        {
            using (var phone = new Phone())
            {
                Assert.Contains("\"121\"", phone.Run("tap BtnPlus", "show"));
                // The tempo must stay within 20 to 400: minus at 20 and plus at 400 leave the
                // value unchanged.
                Assert.Contains("\"20\"", phone.Run("type TbTempo 20", "tap BtnMinus", "show"));
                Assert.Contains("\"400\"", phone.Run("type TbTempo 400", "tap BtnPlus", "show"));
                // The fraction is dropped before the step whether it follows a comma or a dot:
                // 150,7 gives 149, and 99.5 gives 100.
                Assert.Contains("\"149\"", phone.Run("type TbTempo 150,7", "tap BtnMinus", "show"));
                Assert.Contains("\"100\"", phone.Run("type TbTempo 99.5", "tap BtnPlus", "show"));
            }
        }

        [Fact]
        public void TapTempoFollowsTheTapsButNotALongPause()
        {
            using (var phone = new Phone())
            {
                // The first tap comes 3.2 s after the app starts and must leave the tempo at 120.
                phone.Run("wait 3.2", "tap BtnTap");
                Assert.Contains("TbTempo [TextBox] \"120\"", phone.Show());
                phone.Run("type TbTempo 60", "tap BtnTap", "wait 0.47", "tap BtnTap");
                var tempo = int.Parse(phone.Show().Split("TbTempo [TextBox] \"")[1].Split('"')[0]);
                Assert.InRange(tempo, 100, 125);
            }
        }

        [Fact]
        public void TurningThePhoneLaysTheTempoButtonsOut()
        {
            using (var phone = new Phone())
            {
                Assert.Contains("SpButtons [StackPanel] Vertical", phone.Run("rotate LandscapeLeft", "show"));
                Assert.Contains("SpButtons [StackPanel] Horizontal", phone.Run("rotate PortraitUp", "show"));
            }
        }

        [Fact]
        public void LeavingAndStartingAgainRestoresTheMetronome()
        {
            using (var phone = new Phone())
            {
                // Pick indexes count from zero, so beats index 1 is 3 and helper index 2 is
                // Triplets; back on the first page closes the app.
                phone.Run("type TbTempo 90", "pick LpBeats 1", "pick LpHelperNotes 2", "back");
                Assert.True(phone.IsClosed);
                // Start builds a new console and App on the same PHONE_STORAGE folder, so the
                // restored values can only come from what the app saved there.
                phone.Start();
                var screen = phone.Show();
                Assert.Contains("TbTempo [TextBox] \"90\"", screen);
                Assert.Contains("LpBeats [ListPicker] \"3\"", screen);
                Assert.Contains("LpHelperNotes [ListPicker] \"Triplets\"", screen);
            }
        }
    }
}
