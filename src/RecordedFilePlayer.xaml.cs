/*
 * Plays back one recording chosen on the list page. OnNavigatedTo reads a RecordedFileModel from
 * the application state key "recordedFilePath" and builds a WASAPIPlayer from its file;
 * OnNavigatedFrom clears that key and disposes the player. The buttons pass straight through to
 * the player. The timeline slider only seeks after a tap, which the sliderBlocked flag gates. The
 * screen is kept awake while the page is shown.
 */
using SubdivisionMetronome.Managers;
using SubdivisionMetronome.Models;
using System;
using System.IO;
using Windows.Storage;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows;
using System.Windows.Controls;

namespace SubdivisionMetronome
{
    public partial class RecordedFilePlayer : PhoneApplicationPage
    {
        // temporary workaround to avoid retriggering the changed event
        private bool sliderBlocked = true;

        private StorageFile parameter;
        private WASAPIPlayer wasapiPlayer;

        public RecordedFilePlayer()
        {
            InitializeComponent();
        }

        protected override async void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Keeps the phone from locking during playback; OnNavigatedFrom turns idle detection
            // back on.
            PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;

            // The list page stores the selected model under this key before it navigates here;
            // with no model there is nothing to play, so the page goes back.
            if (PhoneApplicationService.Current.State["recordedFilePath"] as RecordedFileModel != null)
            {
                var rfm = PhoneApplicationService.Current.State["recordedFilePath"] as RecordedFileModel;
                TbFileName.Text = rfm.FullFileName;
                parameter = rfm.SourceFile;
                // The stream stays open only for the player's constructor and PreparePlayer, and
                // is disposed when this block ends.
                using (Stream stream = await parameter.OpenStreamForReadAsync())
                {
                    wasapiPlayer = new WASAPIPlayer(stream);
                    // The slider is passed in, and the player becomes the binding source of the
                    // time panel.
                    wasapiPlayer.PreparePlayer(SliderTimeline);
                    SpTime.DataContext = wasapiPlayer;
                }
            }
            else
            {
                this.NavigationService.GoBack();
            }
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            // Clearing the key means a later arrival without a new selection goes back instead of
            // reopening this file.
            PhoneApplicationService.Current.State["recordedFilePath"] = null;
            // The player may be null if the page went back before creating it.
            if (wasapiPlayer != null && !wasapiPlayer.IsDisposed)
            {
                wasapiPlayer.Dispose();
            }
            PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Enabled;
        }
        private void Button_Click_Play(object sender, RoutedEventArgs e)
        {
            wasapiPlayer.Play();
        }

        private void Button_Click_Stop(object sender, RoutedEventArgs e)
        {
            wasapiPlayer.Stop();
        }

        private void Button_Click_Forward(object sender, RoutedEventArgs e)
        {
            wasapiPlayer.Forward();
        }

        private void Button_Click_Backward(object sender, RoutedEventArgs e)
        {
            wasapiPlayer.Backward();
        }

        private void SliderTimeline_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Arms exactly one seek in SliderTimeline_ValueChanged.
            sliderBlocked = false;
        }

        private void SliderTimeline_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!sliderBlocked)
            {
                // If the old value was whole (old 3.0, new 7.6), the seek goes to second 7;
                // otherwise (old 3.4, new 7.6) it goes to second 3. Either way the slider snaps to
                // that whole second.
                if (e.OldValue % 1 == 0)
                {
                    wasapiPlayer.GoToSecond((int)e.NewValue);
                    SliderTimeline.Value = (int)e.NewValue;
                }
                else
                {
                    wasapiPlayer.GoToSecond((int)e.OldValue);
                    SliderTimeline.Value = (int)e.OldValue;
                }
                // Re-blocks, so later changes do not seek until the next tap.
                sliderBlocked = true;
            }
        }
    }
}
