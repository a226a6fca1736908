/*
 * Covers the recorded-audio page and the file player it opens. PutWav fills the recordings folder
 * with zero-filled files, sized for a given number of seconds and dated to set the list order.
 * Files reads the folder back in ordinal order. Clock runs commands, waits past one tick of the
 * player timer, and cuts the hh:mm:ss text out of the printed screen. Tests compare what the page
 * and its popups show with the files actually left on disk.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace SubdivisionMetronome.Tests
{
    public class RecordingsListTests
    {
        // A WAV file of the given seconds of sound in the app's folder, written minutesAgo.
        private static string PutWav(Phone phone, string name, double seconds, int minutesAgo = 0)
        {
            // CreateDirectory also returns a folder that already exists, so PutWav can be called
            // several times.
            var folder = Directory.CreateDirectory(Path.Combine(phone.Storage, "Videos", "Subdivision Metronome")).FullName;
            var path = Path.Combine(folder, name);
            // 44 zero bytes of header, then 176400 bytes per second: 0.1 s adds 17640 bytes.
            File.WriteAllBytes(path, new byte[44 + (int)(seconds * 176400)]);
            // The write time decides the newest-first order on the page.
            File.SetLastWriteTime(path, DateTime.Now.AddMinutes(-minutesAgo));
            return path;
        }

        private static string[] Files(Phone phone)
        {
            return Directory.GetFiles(Path.Combine(phone.Storage, "Videos", "Subdivision Metronome"))
                .Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        // The player's clock, once a tick of its timer has shown it.
        private static string Clock(Phone phone, params string[] commands)
        {
            var screen = phone.Run(commands.Concat(new[] { "wait 0.15", "show" }).ToArray());
            // Takes the text after the first TbTimeCurrent label and keeps its eight hh:mm:ss
            // characters.
            return screen.Split("TbTimeCurrent [TextBlock] \"")[1].Substring(0, 8);
        }

        [Fact]
        public void RecordedAudioListsTheWavFilesNewestFirstWithTheirSizes()
        {
            using (var phone = new Phone())
            {
                Assert.Contains("TbNoAudio [TextBlock] \"no recordings\"", phone.Run("menu recorded audio", "show"));
                PutWav(phone, "old take.wav", 12, 60);
                // 1048532 / 176400 s gives 1048532 bytes, plus 44 makes 1048576, exactly 1.00 MB
                // of 1024 × 1024 bytes.
                PutWav(phone, "mid.wav", 1048532 / 176400.0, 30);
                PutWav(phone, "SDMetronome_20260101_120000.wav", 0.5);
                // The text file is left out of the count of 3 below, so only WAV files are listed.
                File.WriteAllText(Path.Combine(phone.Storage, "Videos", "Subdivision Metronome", "notes.txt"), "x");

                // Going back and opening the page again makes it list the files written since.
                var screen = phone.Run("back", "menu recorded audio", "show");
                Assert.Contains("LbAudios [ListBox] 3 items", screen);
                // 0.5 s is 88244 bytes, shown as 0.08 MB; 12 s is 2116844 bytes, shown as 2.02 MB.
                Assert.Contains("[0] SDMetronome_20260101_120000.wav | 0.08 MB", screen);
                Assert.Contains("[1] mid.wav | 1.00 MB", screen);
                Assert.Contains("[2] old take.wav | 2.02 MB", screen);
                Assert.DoesNotContain("no recordings", screen);
            }
        }

        [Fact]
        public void RenameRenamesTheFileAndKeepsItsExtension()
        {
            using (var phone = new Phone())
            {
                PutWav(phone, "take.wav", 0.1);
                Assert.Contains("PopupRename [Popup] open", phone.Run("menu recorded audio", "hold LbAudios 0 rename", "show"));
                // The name is typed without an extension, and .wav is added back to both the entry
                // and the file.
                var screen = phone.Run("type TbRename first song", "tap BtnPopupAccept", "show");
                Assert.Contains("[0] first song.wav", screen);
                Assert.DoesNotContain("PopupRename", screen);
                Assert.Equal(new[] { "first song.wav" }, Files(phone));
            }
        }

        [Fact]
        public void RenameRefusesATakenNameAndAnEmptyName()
        {
            using (var phone = new Phone())
            {
                // a.wav is a minute older, so b.wav is at index 0.
                PutWav(phone, "a.wav", 0.1, 1);
                PutWav(phone, "b.wav", 0.1);
                phone.Run("menu recorded audio");
                // Windows names ignore case: "A" is taken by a.wav.
                var taken = phone.Run("hold LbAudios 0 rename", "type TbRename A", "tap BtnPopupAccept", "show");
                Assert.Contains("message box: [Rename a file]", taken);
                Assert.Contains("[0] b.wav", taken);
                var empty = phone.Run("hold LbAudios 0 rename", "type TbRename", "tap BtnPopupAccept", "show");
                Assert.Contains("message box: [Warning]", empty);
                Assert.DoesNotContain("PopupRename", empty);
                // Neither refused rename touched the files on disk.
                Assert.Equal(new[] { "a.wav", "b.wav" }, Files(phone));
            }
        }

        [Fact]
        public void DeleteAsksFirstAndOnlyOkDeletes()
        {
            using (var phone = new Phone())
            {
                PutWav(phone, "keep.wav", 0.1, 1);
                PutWav(phone, "drop.wav", 0.1);
                // The cancel answer covers only the next message box, as the later delete without
                // an answer goes through; index 0 is drop.wav, the newer file.
                var cancelled = phone.Run("menu recorded audio", "answer cancel", "hold LbAudios 0 delete", "show");
                Assert.Contains("message box: [Delete a file] Delete the filename file? (OKCancel) -> Cancel", cancelled);
                Assert.Contains("LbAudios [ListBox] 2 items", cancelled);
                Assert.Equal(new[] { "drop.wav", "keep.wav" }, Files(phone));

                var deleted = phone.Run("hold LbAudios 0 delete", "show");
                Assert.Contains("[0] keep.wav", deleted);
                Assert.Contains("LbAudios [ListBox] 1 items", deleted);
                Assert.Equal(new[] { "keep.wav" }, Files(phone));
                Assert.Contains("no recordings", phone.Run("hold LbAudios 0 delete", "show"));
            }
        }

        [Fact]
        public void TappingAFilePlaysItToTheEndAndStopGoesBackToTheStart()
        {
            using (var phone = new Phone())
            {
                PutWav(phone, "take.wav", 1.5);
                var screen = phone.Run("menu recorded audio", "tap LbAudios 0", "show");
                Assert.Contains("page: RecordedFilePlayer", screen);
                Assert.Contains("TbFileName [TextBlock] \"take.wav\"", screen);
                // The 1.5 s file shows a slider range of 0 to 1 and a maximum of 00:00:01, so the
                // half second is dropped, not rounded up.
                Assert.Contains("SliderTimeline [Slider] 0 of 1", screen);
                Assert.Contains("TbTimeMaximum [TextBlock] \"00:00:01\"", screen);

                Assert.Equal("00:00:00", Clock(phone, "tap ImgPlay"));
                // The sound ends at 1.5 s and the clock stops there.
                Assert.Equal("00:00:01", Clock(phone, "wait 2"));
                Assert.Equal("00:00:01", Clock(phone, "wait 0.5"));
                // Stopping puts the clock back at zero.
                Assert.Equal("00:00:00", Clock(phone, "tap ImgPause"));
            }
        }

        [Fact]
        public void TheSliderAndTheSkipButtonsMoveThePlayingFile()
        {
            using (var phone = new Phone())
            {
                PutWav(phone, "take.wav", 12);
                phone.Run("menu recorded audio", "tap LbAudios 0", "tap ImgPlay");
                Assert.Equal("00:00:03", Clock(phone, "slide SliderTimeline 3"));
                // Forward skips 5 s, from 3 to 8, and backward goes from 8 back to 3.
                Assert.Equal("00:00:08", Clock(phone, "tap ImgForward"));
                Assert.Equal("00:00:03", Clock(phone, "tap ImgBackward"));
            }
        }

        [Fact]
        public void SkipsNearTheBoundsAndSeeksWhenNotPlayingAreRefused()
        {
            using (var phone = new Phone())
            {
                PutWav(phone, "take.wav", 12);
                phone.Run("menu recorded audio", "tap LbAudios 0", "slide SliderTimeline 9");
                // The slide to 9 before playing is ignored, so playback starts at 0.
                Assert.Equal("00:00:00", Clock(phone, "tap ImgPlay"));
                // 7 s is within 5 s of the 12 s end; 4 s is within 5 s of the start.
                Assert.Equal("00:00:07", Clock(phone, "slide SliderTimeline 7", "tap ImgForward"));
                Assert.Equal("00:00:04", Clock(phone, "slide SliderTimeline 4", "tap ImgBackward"));
            }
        }
    }
}
