/*
 * Plays the metronome through the Phone helper and checks both the sounds and the page while it
 * plays. Listen uses reflection to put a SoundLog in place of the current MainPage's private sound
 * player, so each cowbell, accent and helper note is logged with its time. The tests compare that
 * sequence and its spacing with the tempo, beats and subdivision picked beforehand.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using SubdivisionMetronome.Managers;
using Xunit;

namespace SubdivisionMetronome.Tests
{
    public class MetronomeTests
    {
        // Hears what the metronome plays, in place of the page's XNA sound manager.
        private class SoundLog : ISoundPlayer
        {
            private readonly Stopwatch _clock = Stopwatch.StartNew();
            private readonly List<KeyValuePair<double, char>> _sounds = new List<KeyValuePair<double, char>>();

            public List<KeyValuePair<double, char>> Sounds
            {
                // Reads and writes take the same lock, so a test can copy the log while sounds may
                // still be added.
                get { lock (_sounds) return _sounds.ToList(); }
            }

            public string Kinds
            {
                get { return new string(Sounds.Select(s => s.Value).ToArray()); }
            }

            public void LoadSoundEffects()
            {
            }

            public void PlayCowbell()
            {
                Add('C');
            }

            public void PlayAccent()
            {
                Add('A');
            }

            public void PlayHelper()
            {
                Add('H');
            }

            public void Dispose()
            {
            }

            private void Add(char kind)
            {
                lock (_sounds) _sounds.Add(new KeyValuePair<double, char>(_clock.Elapsed.TotalSeconds, kind));
            }
        }

        private static SoundLog Listen()
        {
            var log = new SoundLog();
            // The field is set on the page now in App.RootFrame.Content, so this must run after
            // the Phone has started the app; if MainPage had no private soundPlayer field,
            // GetField would give null and SetValue would throw.
            typeof(MainPage).GetField("soundPlayer", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(App.RootFrame.Content, log);
            return log;
        }

        [Fact]
        public void StartPlaysBeatsAndSubdivisionsAndLightsTheBeats()
        {
            using (var phone = new Phone())
            {
                var log = Listen();
                var playing = phone.Run("tap BtnStartStop", "wait 2.1", "show");
                var stopped = phone.Run("tap BtnStartStop", "show");

                // At 120 bpm with 4 beats and Eights, a bar is cowbell, helper, then accent and
                // helper three times; 2.1 s covers the 2 s bar and the next cowbell.
                Assert.StartsWith("CHAHAHAHC", log.Kinds);
                var times = log.Sounds.Select(s => s.Key).ToList();
                // Eights at 120 bpm put a note every 0.25 s (60 / 120 / 2), so each gap must fall
                // between 0.2 and 0.3 s.
                for (int i = 1; i < times.Count; i++)
                    Assert.InRange(times[i] - times[i - 1], 0.2, 0.3);
                Assert.Contains("ImgPause", playing);
                Assert.Contains("ImgHelper1", playing);
                foreach (var name in new[] { "BtnMinus", "BtnPlus", "TbTempo", "LpBeats", "LpHelperNotes", "BtnTap" })
                    Assert.Contains(name + " [", playing.Split('\n').Single(l => l.Contains(name + " [") && l.Contains("(disabled)")));
                Assert.Contains("ImgPlay", stopped);
                Assert.DoesNotContain("ImgHelper", stopped);
                Assert.DoesNotContain("(disabled)", stopped);
            }
        }

        [Fact]
        public void EachSubdivisionPlaysItsNotesPerBeat()
        {
            using (var phone = new Phone())
            {
                // Tempo 400 with beats index 0, which is 2 beats, makes a beat 0.15 s, so the 0.5
                // s wait covers the whole 0.3 s bar and the next cowbell.
                phone.Run("type TbTempo 400", "pick LpBeats 0");
                for (int helper = 0; helper < 5; helper++)
                {
                    var log = Listen();
                    phone.Run("pick LpHelperNotes " + helper, "tap BtnStartStop", "wait 0.5", "tap BtnStartStop");
                    // Helper index n expects n helper notes after each beat: index 0 gives CA, and
                    // index 2 (Triplets) gives CHHAHH.
                    var bar = "C" + new string('H', helper) + "A" + new string('H', helper);
                    Assert.StartsWith(bar + "C", log.Kinds);
                }
            }
        }

        [Fact]
        public void TheLightsStartAgainOnEachBar()
        {
            using (var phone = new Phone())
            {
                phone.Run("type TbTempo 400", "pick LpBeats 0", "tap BtnStartStop", "wait 0.4");
                var lit = Enumerable.Range(0, 20).Select(i => phone.Show()).ToList();
                phone.Run("tap BtnStartStop");

                Assert.Contains(lit, screen => !screen.Contains("ImgHelper2"));
                Assert.Contains(lit, screen => screen.Contains("ImgHelper2"));
                // With two beats, the test expects the first light in every sample, the second
                // only in some, and never a third.
                Assert.All(lit, screen => Assert.Contains("ImgHelper1", screen));
                Assert.All(lit, screen => Assert.DoesNotContain("ImgHelper3", screen));
            }
        }

        [Fact]
        public void ATypedTempoIsClampedWhenPlayStarts()
        {
            using (var phone = new Phone())
            {
                Assert.Contains("TbTempo [TextBox] \"400\"", phone.Run("type TbTempo 500", "tap BtnStartStop", "show"));
                // Stopping first lets the tempo be typed again; 5 must be raised to 20 when play
                // starts, just as 500 was lowered to 400.
                Assert.Contains("TbTempo [TextBox] \"20\"", phone.Run("tap BtnStartStop", "type TbTempo 5", "tap BtnStartStop", "show"));
                phone.Run("tap BtnStartStop");
            }
        }

        [Fact]
        public void TheSlowestTempoPlaysOneBeatInThreeSeconds()
        {
            using (var phone = new Phone())
            {
                var log = Listen();
                // At 20 bpm a beat lasts 3 s, so in 1.5 s with no helper notes only the opening
                // cowbell should sound.
                phone.Run("type TbTempo 20", "pick LpHelperNotes 0", "tap BtnStartStop", "wait 1.5", "tap BtnStartStop");
                Assert.Equal("C", log.Kinds);
            }
        }
    }
}
