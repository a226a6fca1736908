using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using SubdivisionMetronome.Extensions;
using WasapiAudioComp;
using Windows.Storage;

namespace SubdivisionMetronome.UserControls
{
    public partial class WASAPIMicrophone
    {
        //Objects used
        SolidColorBrush recordingColor, transparentColor;
        /// <summary>
        /// Holds raw captured bytes from StartAudioCapture until StoreAudioBuffer adds a WAV
        /// header; it grows for the whole recording.
        /// </summary>
        MemoryStream stream;
        byte[] audioBuffer;
        DispatcherTimer dt;
        WasapiAudio wasapiAudio;

        bool isRecording;

        /// <summary>
        /// These resources are created per recording in BtnRecord_Click and released in
        /// DisposeWasapiResources, not here.
        /// </summary>
        public WASAPIMicrophone()
        {
            InitializeComponent();
            PrepareBrushes();
        }

        private void InitializeWasapiResources()
        {
            stream = new MemoryStream();
            wasapiAudio = new WasapiAudio();

            //init timer
            dt = new DispatcherTimer();
            // Every 50 ms the capture component is polled and any bytes it has are appended to the
            // stream.
            dt.Interval = TimeSpan.FromMilliseconds(50);
            dt.Tick += Dt_Tick;
            dt.Start();

            isRecording = false;
        }

        /// <summary>
        /// Can be called by the host while recording, so any pending audio is saved first. The
        /// fields are nulled so a second call does nothing.
        /// </summary>
        public void DisposeWasapiResources()
        {
            if (isRecording)
            {
                // The button is disabled during the save, which blocks the UI thread.
                BtnRecord.IsEnabled = false;
                StopRecording();
                BtnRecord.IsEnabled = true;
            }
            if (stream != null)
            {
                stream.SetLength(0);
                stream.Dispose();
            }

            if (wasapiAudio != null)
                wasapiAudio.Dispose();

            if (dt != null)
                dt.Stop();

            dt = null;
            stream = null;
            wasapiAudio = null;
        }

        private void PrepareBrushes()
        {
            recordingColor = new SolidColorBrush(new Color { A = 100, R = 255, G = 0, B = 0 });
            transparentColor = new SolidColorBrush(new Color { A = 00, R = 0, G = 0, B = 0 });
        }

        /// <summary>
        /// Bytes are only appended while isRecording is true. After StopRecording clears it, later
        /// ticks are ignored until the timer stops.
        /// </summary>
        private void Dt_Tick(object sender, EventArgs e)
        {
            if (isRecording)
            {
                byte[] tmp = null;
                int read = wasapiAudio.ReadBytes(out tmp);
                if (read > 0)
                {
                    audioBuffer = tmp;
                    stream.Write(tmp, 0, read);
                }
            }
        }

        private void BtnRecord_Click(object sender, RoutedEventArgs e)
        {
            if (!isRecording)
            {
                //Initialize recording resources
                InitializeWasapiResources();
                //Change button background color
                BtnRecord.Background = recordingColor;
                //Set recording flag
                isRecording = true;
                //Clear stream
                stream.SetLength(0);
                //Start microphone recording
                wasapiAudio.StartAudioCapture();
            }
            else
            {
                //Save the audio to a wav file
                BtnRecord.IsEnabled = false;
                StopRecording();
                BtnRecord.IsEnabled = true;
                //Dispose resources
                DisposeWasapiResources();
            }
        }

        private void StopRecording()
        {
            //Change button background color
            BtnRecord.Background = transparentColor;
            //Read the bytes captured since the last tick
            Dt_Tick(dt, EventArgs.Empty);
            //Reset recording flag
            isRecording = false;
            //Stop microphone recording
            wasapiAudio.StopAudioCapture();
            //Store the received bytes in a file

            //Store audio
            StoreAudioBuffer();
        }

        /// <summary>
        /// Writes a WAV file named SDMetronome_&lt;date part&gt;.wav into a "Subdivision Metronome"
        /// folder in the Videos library. GenerateUniqueName avoids overwriting a file that already
        /// exists.
        /// </summary>
        private void StoreAudioBuffer()
        {
            //File name
            StringBuilder fileName = new StringBuilder();

            //File name
            fileName.Append("SDMetronome_");
            fileName.Append(StringExtension.GenerateFileCreationDateNamePart());
            fileName.Append(".wav");

            //Storage variables
            StorageFolder storageFolder = null;
            StorageFile storageFile = null;
            // These are assigned inside Task.Run; .Wait() makes the UI thread block until they are
            // set. If the folder or file call fails, Wait throws an AggregateException, which the
            // catch below reports.
            Stream storageStream = null;

            try
            {
                //Handle file path
                Task.Run(async () =>
                {
                    //Get the path
                    storageFolder = await KnownFolders.VideosLibrary.CreateFolderAsync("Subdivision Metronome", CreationCollisionOption.OpenIfExists);
                    //Create the audio file
                    storageFile = await storageFolder.CreateFileAsync(fileName.ToString(), CreationCollisionOption.GenerateUniqueName);
                    //Obtain a file stream from the file
                    storageStream = await storageFile.OpenStreamForWriteAsync();
                }).Wait();

                // The header assumes 44.1 kHz, 16-bit stereo PCM. If the capture format differs,
                // playback speed or channels will be wrong.
                //Create wav headers
                const int SAMPLING_RATE = 44100; //44.1kHz
                const int CHANNELS = 2; //Stereo
                const int BITS_PER_SAMPLE = 16; //16 bit samples
                const int BYTE_SIZE = BITS_PER_SAMPLE / 8;
                // 44100 * 2 * 2 = 176400 bytes per second.
                const int BYTE_RATE = SAMPLING_RATE * BYTE_SIZE * CHANNELS;

                // 2 bytes * 2 channels = 4 bytes per sample frame.
                const int BLOCK_ALIGN = BYTE_SIZE * CHANNELS;

                var enc = Encoding.UTF8;

                //RIFF header
                storageStream.Write(enc.GetBytes("RIFF"), 0, 4); //RIFF header
                // Placeholder for the RIFF size, filled in after the data is written.
                storageStream.Write(BitConverter.GetBytes(0), 0, 4);
                storageStream.Write(enc.GetBytes("WAVE"), 0, 4);

                //Fmt header
                storageStream.Write(enc.GetBytes("fmt "), 0, 4);
                // The fmt chunk is 16 bytes long for PCM; the format tag 1 that follows means
                // uncompressed PCM.
                storageStream.Write(BitConverter.GetBytes(16), 0, 4);
                storageStream.Write(BitConverter.GetBytes((Int16)1), 0, 2);
                storageStream.Write(BitConverter.GetBytes((Int16)CHANNELS), 0, 2);
                storageStream.Write(BitConverter.GetBytes(SAMPLING_RATE), 0, 4);
                storageStream.Write(BitConverter.GetBytes(BYTE_RATE), 0, 4);
                storageStream.Write(BitConverter.GetBytes((Int16)BLOCK_ALIGN), 0, 2);
                storageStream.Write(BitConverter.GetBytes((Int16)BITS_PER_SAMPLE), 0, 2);

                //Data header
                storageStream.Write(enc.GetBytes("data"), 0, 4);
                // Placeholder for the data size. The full header is 44 bytes, so this field sits
                // at offset 40.
                storageStream.Write(BitConverter.GetBytes(0), 0, 4);

                //Write data
                stream.Position = 0;
                stream.CopyTo(storageStream);

                //Get the position
                var last = storageStream.Position;

                // RIFF size = total length - 8. For example, 176400 data bytes give 176436.
                storageStream.Seek(4, SeekOrigin.Begin);
                storageStream.Write(BitConverter.GetBytes((int)storageStream.Length - 8), 0, 4);
                // Data size = total length - 44, which is just the audio bytes.
                storageStream.Seek(40, SeekOrigin.Begin);
                storageStream.Write(BitConverter.GetBytes((int)storageStream.Length - 44), 0, 4);

                //Back to the last actual stream position
                storageStream.Seek(last, SeekOrigin.Begin);

                storageStream.Flush();
                storageStream.Dispose();
            }
            catch
            {
                // If writing fails, storageStream is not disposed and the partly written file is
                // left in the library.
                MessageBox.Show("Error while trying to store recorded audio.");
            }
        }
    }
}
