/*
 * Plays a recorded audio stream through the WasapiAudio component while tracking playback time for
 * data binding. The constructor keeps the stream and creates a 50 ms DispatcherTimer.
 * PreparePlayer reads the whole stream into bytes, derives the duration, hands the bytes to the
 * audio component and starts the timer, so it must run before Play, Stop or any tick that touches
 * the slider. Play sets the playing flag, and each tick then adds elapsed time to currentTime and
 * raises change notifications. The seek methods move currentTime and the audio position together,
 * and only while playing.
 */
using SubdivisionMetronome.Extensions;
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Threading;
using WasapiAudioComp;

namespace SubdivisionMetronome.Managers
{
    /// <summary>
    /// Class for playing recorded audio files after recording
    /// </summary>
    public class WASAPIPlayer : IDisposable, INotifyPropertyChanged
    {
        private WasapiAudio wasapi;
        private DispatcherTimer dt;
        private Stream fileToPlay;
        private TimeSpan maxTime;
        private TimeSpan currentTime;
        /// <summary>
        /// Holds Environment.TickCount from the last tick or from Play. Each tick adds the
        /// difference to currentTime, so the clock follows real elapsed time rather than assuming
        /// exactly 50 ms per tick.
        /// </summary>
        private long lastDTTicks;
        private Slider timelineSlider;
        /// <summary>
        /// Counts ticks so the slider is written only on every 20th tick; the seek methods reset it
        /// to 1.
        /// </summary>
        private int refreshCounter;
        private bool isPlaying;

        public bool IsDisposed
        {
            get { return wasapi == null && dt == null; }
        }

        public int CurrentTime
        {
            get { return (int)currentTime.TotalSeconds; }
        }

        public string CurrentTimeString
        {
            get { return currentTime.ToString(@"hh\:mm\:ss"); }
        }

        public int MaxTime
        {
            get { return (int)maxTime.TotalSeconds; }
        }

        public string MaxTimeString
        {
            get { return maxTime.ToString(@"hh\:mm\:ss"); }
        }
        
        public WASAPIPlayer(Stream fileToPlay)
        {
            wasapi = new WasapiAudio();
            dt = new DispatcherTimer();
            dt.Interval = TimeSpan.FromMilliseconds(50);
            dt.Tick += Dt_Tick;
            this.fileToPlay = fileToPlay;
            isPlaying = false;
        }

        public void PreparePlayer(Slider timelineSlider)
        {
            this.timelineSlider = timelineSlider;
            var fileAsBytes = fileToPlay.ToByteArray();
            // Integer division by 176400 truncates to whole seconds, e.g. 500000 bytes gives 2
            // seconds, not 2.83.
            maxTime = TimeSpan.FromSeconds(fileAsBytes.Length / 176400);
            currentTime = TimeSpan.FromSeconds(0);

           wasapi.SetAudioBytes(fileAsBytes);

            dt.Start();
        }

        public void Play()
        {
            isPlaying = true;
            lastDTTicks = Environment.TickCount;
            wasapi.StartAudioRender();
        }

        public void Stop()
        {
            currentTime = TimeSpan.FromSeconds(0);
            timelineSlider.Value = 0;

            OnPropertyChanged("CurrentTime");
            OnPropertyChanged("CurrentTimeString");
            
            wasapi.StopAudioRender();
            wasapi.SetToBeginning();
        }

        public void GoToSecond(int value)
        {
            if (this.isPlaying)
            {
                currentTime = TimeSpan.FromSeconds(value);
                // Resetting to 1 means the next slider write comes 19 ticks later, instead of at a
                // count left over from before the seek.
                refreshCounter = 1;

                OnPropertyChanged("CurrentTime");
                wasapi.GoToSecond(value);
            }
        }

        public void Forward()
        {
            if (this.isPlaying)
            {
                // Skips only when five seconds still fit strictly before the end, e.g. at 10 s
                // with a 14 s maximum nothing happens.
                if (currentTime + TimeSpan.FromSeconds(5) < maxTime)
                {
                    currentTime += TimeSpan.FromSeconds(5);
                    refreshCounter = 1;

                    OnPropertyChanged("CurrentTime");
                    wasapi.SkipFiveSecs();
                }
            }
        }

        public void Backward()
        {
            if (this.isPlaying)
            {
                // Needs more than five seconds behind the current position, so a call at exactly 5
                // s does nothing.
                if (currentTime - TimeSpan.FromSeconds(5) > TimeSpan.FromSeconds(0))
                {
                    currentTime -= TimeSpan.FromSeconds(5);
                    refreshCounter = 1;

                    OnPropertyChanged("CurrentTime");
                    wasapi.BackFiveSecs();
                }
            }
        }

        // change of values of dt.Interval can effect the following properties:
        //  - refreshing interval of time slider
        //  - cpu usage
        //  - refreshing interval of timestamp on timeline
        private void Dt_Tick(object sender, EventArgs e)
        {
            if (this.isPlaying)
            {
                refreshCounter++;
                currentTime += TimeSpan.FromMilliseconds(Environment.TickCount - lastDTTicks);
                lastDTTicks = Environment.TickCount;
                // Playback stays active only while the audio component's Update returns true. Once
                // it returns false, later ticks do nothing.
                isPlaying = wasapi.Update();

                // With a 50 ms interval this moves the slider about once a second, while the time
                // text updates on every tick.
                if (refreshCounter % 20 == 0)
                    timelineSlider.Value = CurrentTime;

                OnPropertyChanged("CurrentTime");
                OnPropertyChanged("CurrentTimeString");
            }
        }

        public void Dispose()
        {
            wasapi.StopAudioRender();
            wasapi.Dispose();
            dt.Stop();
            // Nulling both fields is what makes IsDisposed report true.
            wasapi = null;
            dt = null;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName]string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
