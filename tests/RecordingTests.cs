/*
 * Checks microphone recording end to end. Each test turns recording on in the application settings
 * and points PHONE_MICROPHONE at a PCM file whose bytes the recorder hears. It then taps BtnRecord
 * and inspects the WAV files that appear in the recordings folder. The byte checks read the
 * standard 44-byte RIFF header and compare the data chunk with the input. Other tests cover saving
 * on quit, a failed save, and two recordings started within one second.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading;
using Xunit;

namespace SubdivisionMetronome.Tests
{
    public class RecordingTests
    {
        // Recording is on in the stored settings (not through a licence); the microphone hears
        // the given PCM file.
        internal static Phone RecordingPhone(byte[] microphone)
        {
            var phone = new Phone();
            // The setting is saved before Restart so the restarted app reads it.
            IsolatedStorageSettings.ApplicationSettings["EnableAudioRecording"] = true;
            IsolatedStorageSettings.ApplicationSettings.Save();
            phone.Restart();
            // The PCM file lives in the phone's storage folder, and its path is handed over
            // through an environment variable.
            var path = Path.Combine(phone.Storage, "microphone.pcm");
            File.WriteAllBytes(path, microphone);
            Environment.SetEnvironmentVariable("PHONE_MICROPHONE", path);
            return phone;
        }

        // Each frame a different count, so the order of the bytes shows.
        private static byte[] Counting(int seconds)
        {
            // Each int from 0 upward becomes four bytes, one per 4-byte stereo 16-bit frame, so
            // 44100 ints make one second, or 176400 bytes.
            return Enumerable.Range(0, seconds * 44100).SelectMany(BitConverter.GetBytes).ToArray();
        }

        private static string[] Recordings(Phone phone)
        {
            return Directory.GetFiles(Path.Combine(phone.Storage, "Videos", "Subdivision Metronome"));
        }

        [Fact]
        public void TappingRecordTwiceSavesTheMicrophoneAsAWavFile()
        {
            var input = Counting(3);
            using (var phone = RecordingPhone(input))
            {
                // While recording, the button prints a background; after the second tap its line
                // ends right after the type.
                Assert.Contains("BtnRecord [Button] background #64FF0000", phone.Run("tap BtnRecord", "show"));
                var screen = phone.Run("wait 0.5", "tap BtnRecord", "show");
                Assert.Contains("BtnRecord [Button]" + Environment.NewLine, screen);

                var file = Assert.Single(Recordings(phone));
                var name = Path.GetFileName(file);
                Assert.Matches(@"^SDMetronome_\d{8}_\d{6}\.wav$", name);
                // "SDMetronome_" is 12 characters, so the next 15 are the date and time, read back
                // to check that they are recent.
                var made = DateTime.ParseExact(name.Substring(12, 15), "yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);
                Assert.InRange((DateTime.Now - made).TotalSeconds, 0, 10);

                var wav = File.ReadAllBytes(file);
                Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(wav, 0, 4));
                Assert.Equal("WAVEfmt ", System.Text.Encoding.ASCII.GetString(wav, 8, 8));
                // The fmt chunk holds PCM format 1, 2 channels, 44100 samples per second, a byte
                // rate of 44100 × 2 × 2 = 176400, a block align of 4 and 16 bits per sample.
                Assert.Equal(16, BitConverter.ToInt32(wav, 16));
                Assert.Equal(1, BitConverter.ToInt16(wav, 20));
                Assert.Equal(2, BitConverter.ToInt16(wav, 22));
                Assert.Equal(44100, BitConverter.ToInt32(wav, 24));
                Assert.Equal(176400, BitConverter.ToInt32(wav, 28));
                Assert.Equal(4, BitConverter.ToInt16(wav, 32));
                Assert.Equal(16, BitConverter.ToInt16(wav, 34));
                Assert.Equal("data", System.Text.Encoding.ASCII.GetString(wav, 36, 4));
                var data = wav.Skip(44).ToArray();
                // Half a second of waiting is about 88200 bytes; the range allows anything from
                // 70560 bytes (0.4 s) up to one full second.
                Assert.InRange(data.Length, 176400 * 4 / 10, 176400);
                // The data must be the start of the input, in order, with no bytes dropped or
                // reordered.
                Assert.Equal(input.Take(data.Length), data);
            }
        }

        [Fact]
        public void ClosingTheAppSavesARunningRecordingWithItsSizesFilledIn()
        {
            // A tenth of a second of sound, then the microphone is silent.
            var input = Counting(1).Take(17640).ToArray();
            using (var phone = RecordingPhone(input))
            {
                phone.Run("tap BtnRecord", "wait 0.4", "quit");
                var wav = File.ReadAllBytes(Assert.Single(Recordings(phone)));
                // Offsets 4 and 40 hold the RIFF size and the data size, which must match the
                // length of the file written on quit.
                Assert.Equal(wav.Length - 8, BitConverter.ToInt32(wav, 4));
                Assert.Equal(wav.Length - 44, BitConverter.ToInt32(wav, 40));
                // Recording ran for 0.4 s, longer than the sound, so every byte after the input
                // must be zero.
                Assert.True(wav.Length - 44 > input.Length);
                Assert.Equal(input, wav.Skip(44).Take(input.Length));
                Assert.All(wav.Skip(44 + input.Length), b => Assert.Equal(0, b));
            }
        }

        [Fact]
        public void AFailedSaveIsReportedAndTheAppGoesOn()
        {
            using (var phone = RecordingPhone(Counting(1)))
            {
                // A file holds the recordings folder's name, so the folder can't be made.
                Directory.CreateDirectory(Path.Combine(phone.Storage, "Videos"));
                File.WriteAllText(Path.Combine(phone.Storage, "Videos", "Subdivision Metronome"), "");
                var printed = phone.Run("tap BtnRecord", "tap BtnRecord", "show");
                Assert.Contains("Error while trying to store recorded audio.", printed);
                // The button returns to its idle look even though the save failed, and the app
                // stays open.
                Assert.Contains("BtnRecord [Button]" + Environment.NewLine, printed);
                Assert.False(phone.IsClosed);
            }
        }

        [Fact]
        public void TwoRecordingsWithinOneSecondGetDistinctNames()
        {
            using (var phone = RecordingPhone(Counting(1)))
            {
                // Sleeping until the next second starts lets both recordings fall within the same
                // timestamp.
                Thread.Sleep(1000 - DateTime.Now.Millisecond);
                phone.Run("tap BtnRecord", "tap BtnRecord", "tap BtnRecord", "tap BtnRecord");
                var names = Recordings(phone).Select(Path.GetFileName).OrderBy(n => n.Length).ToArray();
                Assert.Equal(2, names.Length);
                // Sorting by length puts the plain name first; the second file gets " (2)" before
                // the extension.
                Assert.Equal(names[0].Replace(".wav", " (2).wav"), names[1]);
            }
        }
    }
}
