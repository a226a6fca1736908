/*
 * Runs a metronome page: the user sets a tempo, a beat count and a subdivision, and Start launches
 * a background thread that spins on a Stopwatch, plays sounds through soundPlayer and posts
 * beat-light updates to the UI thread through the Dispatcher. The worker and the UI thread share
 * _isPlaying as the loop flag, and StopMetronome clears it and joins the thread. OnNavigatedTo
 * creates the sound player and the LINQ to SQL context before the preset list and saved values are
 * loaded, and OnNavigatingFrom stops playback before disposing them. Presets go to the database,
 * while the last-used values go to IsolatedStorageSettings.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Diagnostics;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using SubdivisionMetronome.Extensions;
using SubdivisionMetronome.Managers;
using SubdivisionMetronome.Models;
using SubdivisionMetronome.Resources;
using SubdivisionMetronome.Constants;

namespace SubdivisionMetronome
{
    public partial class MainPage : PhoneApplicationPage
    {
        #region Constants
        /// <summary>
        /// Tempo limits in BPM. They are used to clamp the tempo on Start and Add, to reject
        /// out-of-range +/- steps, and to filter tap-tempo results.
        /// </summary>
        private const int MINIMUM_TEMPO = 20;
        private const int MAXIMUM_TEMPO = 400;

        #endregion

        #region Fields
        /// <summary>
        /// Loop condition of the metronome thread. It is set true on the UI thread before the
        /// thread starts and set false by StopMetronome to end the loop.
        /// </summary>
        private bool _isPlaying;
        private ISoundPlayer soundPlayer;
        /// <summary>
        /// Preset chosen from the context menu's Rename item. BtnPopupAccept_Click changes its
        /// Name, and db.SubmitChanges persists it because the entity came from db.
        /// </summary>
        private SettingsModel modelToRename;
        /// <summary>
        /// Created anew on each OnNavigatedTo and disposed in OnNavigatingFrom, so preset handlers
        /// work only while the page is shown.
        /// </summary>
        private SettingsDataContext db;
        /// <summary>
        /// One-based index of the next beat light to show. It is reset on the UI thread before a
        /// run and then changed only inside Dispatcher callbacks.
        /// </summary>
        private byte _currentBeat;
        /// <summary>
        /// Stopwatch timestamp of the previous tap, in Stopwatch.Frequency units, as BtnTap_Click
        /// expects.
        /// </summary>
        private long _lastTapTime;
        /// <summary>
        /// Kept so StopMetronome can Join the running worker.
        /// </summary>
        private Thread _metronomeThread;

        #endregion

        #region Constructor

        // Constructor
        public MainPage()
        {
            InitializeComponent();
            // The application bar is built once per page instance, not on every navigation.
            BuildLocalizedApplicationBar();
        }

        #endregion

        #region OverriddenMethods

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // The player is re-created on each visit because OnNavigatingFrom disposes it.
            InitializeSoundPlayer();

            // This key is read without a Contains check, unlike the lock-screen keys, so it must
            // already be present in ApplicationSettings.
            if ((bool)IsolatedStorageSettings.ApplicationSettings["EnableAudioRecording"])
            {
                BtnWasapiMicrophone.Visibility = Visibility.Visible;
                // A star width of 1 gives the record column a share of the row, and 0 collapses it
                // together with the hidden button.
                GridCellRecord.Width = new GridLength(1, GridUnitType.Star);
            }
            else
            {
                GridCellRecord.Width = new GridLength(0, GridUnitType.Star);
                BtnWasapiMicrophone.Visibility = Visibility.Collapsed;
            }

            ApplyLockScreenSettings();
            
            //Initializing local db
            db = new SettingsDataContext(Constants.Constants.ConnectionString);
            
            // Must run after db is created, because the list is queried from db.MetronomeSettings.
            RefreshMetronomeSettingsList();

            _isPlaying = false;
            // Seeds the tap clock. If the first tap comes 5 seconds later, CalculateTempo gives 12
            // BPM, which is below the minimum and is ignored, so a normal reading starts with the
            // second tap.
            _lastTapTime = Stopwatch.GetTimestamp();

            // The threshold matches the seven beat choices set below.
            LpBeats.SetValue(ListPicker.ItemCountThresholdProperty, 7);
            // Index i stands for i + 2 beats, so the default index 2 is "4". Playback parses the
            // selected text, while presets store the index.
            var listBeats = new List<string> { "2", "3", "4", "5", "6", "7", "8" };
            // The order matters: index 0 to 4 maps to 1 to 5 ticks per beat (helper + 1) in
            // StartMetronomeThread and to the divisor in
            // CalculateMetronomeTickDelayIncludingHelperNotes.
            var listHelperNotes = new List<string> { AppResources.None, AppResources.Eights, AppResources.Triplets, AppResources.Sixteens, AppResources.Quintuplets };
            LpBeats.ItemsSource = listBeats;
            LpHelperNotes.ItemsSource = listHelperNotes;

            // Runs after ItemsSource is assigned, so the restored SelectedIndex values point into
            // the new lists.
            LoadPreviousMetronomeSettings();
        }

        /// <summary>
        /// If the keys are missing, the screen may lock (user idle detection on) and the app keeps
        /// running under the lock screen (application idle detection off). A stored false selects
        /// Enabled and a stored true selects Disabled.
        /// </summary>
        private void ApplyLockScreenSettings() //Enable/Disable user and application idle detection modes.
        {
            if (IsolatedStorageSettings.ApplicationSettings.Contains("DisableLockScreen"))
            {
                if ((bool)IsolatedStorageSettings.ApplicationSettings["DisableLockScreen"] == false)
                {
                    PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Enabled;
                }
                else
                {
                    PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
                }
            }
            else
            {
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Enabled;
            }

            if (IsolatedStorageSettings.ApplicationSettings.Contains("EnableWorkUnderLockScreen"))
            {
                if ((bool)IsolatedStorageSettings.ApplicationSettings["EnableWorkUnderLockScreen"] == false)
                {
                    PhoneApplicationService.Current.ApplicationIdleDetectionMode = IdleDetectionMode.Enabled;
                }
                else
                {
                    PhoneApplicationService.Current.ApplicationIdleDetectionMode = IdleDetectionMode.Disabled;
                }
            }
            else
            {
                PhoneApplicationService.Current.ApplicationIdleDetectionMode = IdleDetectionMode.Disabled; // Default settings
            }
          
        }

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            base.OnNavigatingFrom(e);

            // The worker must be stopped and joined before DisposeSoundEffects, because the loop
            // calls soundPlayer on every tick.
            if (_isPlaying) StopMetronome();

            // Saves the controls before teardown. It writes regardless of
            // EnableStoringMetronomeSettings, which only hides the preset UI.
            SaveCurrentMetronomeSettings();
            DisposeSoundEffects();
            db.Dispose();
            if ((bool)IsolatedStorageSettings.ApplicationSettings["EnableAudioRecording"])
            {
                BtnWasapiMicrophone.DisposeWasapiResources();
            }

            // Only user idle detection is restored here. ApplicationIdleDetectionMode keeps the
            // value from ApplyLockScreenSettings.
            PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Enabled; // Set back to default.
         }

        #endregion

        #region PageEvents

        /// <summary>
        /// All three landscape values stack the buttons vertically, and every other orientation,
        /// including None, lays them out horizontally.
        /// </summary>
        private void PhoneApplicationPage_OrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            switch (e.Orientation)
            {
                case PageOrientation.Landscape:
                    SpButtons.Orientation = Orientation.Vertical;
                    break;
                case PageOrientation.LandscapeLeft:
                    SpButtons.Orientation = Orientation.Vertical;
                    break;
                case PageOrientation.LandscapeRight:
                    SpButtons.Orientation = Orientation.Vertical;
                    break;
                case PageOrientation.None:
                    SpButtons.Orientation = Orientation.Horizontal;
                    break;
                case PageOrientation.Portrait:
                    SpButtons.Orientation = Orientation.Horizontal;
                    break;
                case PageOrientation.PortraitDown:
                    SpButtons.Orientation = Orientation.Horizontal;
                    break;
                case PageOrientation.PortraitUp:
                    SpButtons.Orientation = Orientation.Horizontal;
                    break;
                default:
                    SpButtons.Orientation = Orientation.Horizontal;
                    break;
            }
        }

        #endregion

        #region CustomMethods
        private void SaveCurrentMetronomeSettings()
        {
            IsolatedStorageSettings.ApplicationSettings["PreviousBeatsIndex"] = LpBeats.SelectedIndex;
            IsolatedStorageSettings.ApplicationSettings["PreviousHelperValueIndex"] = LpHelperNotes.SelectedIndex;
            // Tempo is stored as raw text and turned back into a number by Convert.ToInt32 in
            // LoadPreviousMetronomeSettings.
            IsolatedStorageSettings.ApplicationSettings["PreviousTempo"] = TbTempo.Text;
            IsolatedStorageSettings.ApplicationSettings.Save();
        }

        private void LoadPreviousMetronomeSettings()
        {
            // Defaults used when nothing is stored: index 2 = 4 beats, helper index 1 = eighths,
            // 120 BPM.
            int beatsIndex = 2;
            int tempo = 120;
            int helperIndex = 1;
            // Missing key means the preset UI is shown. This flag does not stop the previous
            // values from loading.
            bool IsStoringSettingsEnabled = true;

            if (IsolatedStorageSettings.ApplicationSettings.Contains("EnableStoringMetronomeSettings"))
            {
                IsStoringSettingsEnabled = (bool)IsolatedStorageSettings.ApplicationSettings["EnableStoringMetronomeSettings"];
            }

            if (IsolatedStorageSettings.ApplicationSettings.Contains("PreviousBeatsIndex"))
            {
                beatsIndex = Convert.ToInt32(IsolatedStorageSettings.ApplicationSettings["PreviousBeatsIndex"]);
            }

            if (IsolatedStorageSettings.ApplicationSettings.Contains("PreviousHelperValueIndex"))
            {
                helperIndex = Convert.ToInt32(IsolatedStorageSettings.ApplicationSettings["PreviousHelperValueIndex"]);
            }

            if (IsolatedStorageSettings.ApplicationSettings.Contains("PreviousTempo"))
            {
                tempo = Convert.ToInt32(IsolatedStorageSettings.ApplicationSettings["PreviousTempo"]);
            }

            TbTempo.Text = tempo.ToString();
            LpBeats.SelectedIndex = beatsIndex;
            LpHelperNotes.SelectedIndex = helperIndex;
            if (IsStoringSettingsEnabled == true)
            {
                // LbStoredSettings is left alone here, because RefreshMetronomeSettingsList shows
                // it only when at least one preset exists.
                BtnAddSettings.Visibility = Visibility.Visible;
                TbStoredMetronomeSettings.Visibility = Visibility.Visible;
            }
            else
            {
                BtnAddSettings.Visibility = Visibility.Collapsed;
                LbStoredSettings.Visibility = Visibility.Collapsed;
                TbStoredMetronomeSettings.Visibility = Visibility.Collapsed;
            }
        }

        

        private void InitializeSoundPlayer()
        {
            soundPlayer = new XNASoundManager();
            // Sounds are loaded before any Start can call PlayCowbell, PlayAccent or PlayHelper.
            soundPlayer.LoadSoundEffects();
        }

        private void DisposeSoundEffects()
        {
            soundPlayer.Dispose();
        }

        /// <summary>
        /// Steps the tempo down by one only if the result stays within 20 to 400. At 20, 19 is
        /// rejected and the text stays 20. At 500, 499 is also rejected, so the buttons cannot
        /// bring an out-of-range value back.
        /// </summary>
        private void BtnMinus_Click(object sender, RoutedEventArgs e)
        {
            TbTempo.Text = TbTempo.Text.RemoveCommaTrailings();
            int tempo = Int32.Parse(TbTempo.Text);
            tempo--;
            if (tempo <= MAXIMUM_TEMPO && tempo >= MINIMUM_TEMPO)
            {
                TbTempo.Text = String.Format("{0}", tempo);
            }
        }

        /// <summary>
        /// Mirror of BtnMinus_Click. At 400, 401 is rejected and the text is unchanged.
        /// </summary>
        private void BtnPlus_Click(object sender, RoutedEventArgs e)
        {
            TbTempo.Text = TbTempo.Text.RemoveCommaTrailings();
            int tempo = Int32.Parse(TbTempo.Text);
            tempo++;
            if (tempo <= MAXIMUM_TEMPO && tempo >= MINIMUM_TEMPO)
            {
                TbTempo.Text = String.Format("{0}", tempo);
            }
        }

        /// <summary>
        /// The inputs are parsed before the branch, so the text box is normalised even when
        /// stopping. The controls are disabled while playing so the running thread's captured
        /// values cannot drift from the UI.
        /// </summary>
        private void BtnStartStop_Click(object sender, RoutedEventArgs e)
        {
            TbTempo.Text = TbTempo.Text.RemoveCommaTrailings();
            int tempo = Int32.Parse(TbTempo.Text);
            int beats = Int32.Parse(LpBeats.SelectedItem.ToString());
            int helper = LpHelperNotes.SelectedIndex;

            if (!_isPlaying)
            {
                ImgPlay.Visibility = Visibility.Collapsed;
                ImgPause.Visibility = Visibility.Visible;
                BtnMinus.IsEnabled = false;
                BtnPlus.IsEnabled = false;
                TbTempo.IsEnabled = false;
                LpBeats.IsEnabled = false;
                LpHelperNotes.IsEnabled = false;
                LbStoredSettings.IsEnabled = false;
                BtnTap.IsEnabled = false;

                // Set before the thread starts so the worker's while check passes on entry.
                _isPlaying = true;

                // Clamps the value used for playback and shows it. For example, 450 plays and
                // displays as 400.
                if (tempo > MAXIMUM_TEMPO)
                {
                    tempo = MAXIMUM_TEMPO;
                    TbTempo.Text = MAXIMUM_TEMPO.ToString();
                }
                else if (tempo < MINIMUM_TEMPO)
                {
                    tempo = MINIMUM_TEMPO;
                    TbTempo.Text = MINIMUM_TEMPO.ToString();
                }
                StartMetronomeThread(tempo, beats, helper);
            }
            else
            {
                StopMetronome();
            }
        }

        /// <summary>
        /// Runs on the UI thread. Join blocks until the worker sees the flag false and leaves its
        /// loop. This does not deadlock because the worker posts UI work with BeginInvoke, which
        /// does not wait for the blocked UI thread.
        /// </summary>
        private void StopMetronome()
        {
            ImgPlay.Visibility = Visibility.Visible;
            ImgPause.Visibility = Visibility.Collapsed;
            _isPlaying = false;
            _metronomeThread.Join();
            BtnPlus.IsEnabled = true;
            BtnMinus.IsEnabled = true;
            TbTempo.IsEnabled = true;
            LpBeats.IsEnabled = true;
            LpHelperNotes.IsEnabled = true;
            LbStoredSettings.IsEnabled = true;
            BtnTap.IsEnabled = true;

            // Clears every beat light so the next run starts from an empty row.
            ImgHelper1.Visibility = Visibility.Collapsed;
            ImgHelper2.Visibility = Visibility.Collapsed;
            ImgHelper3.Visibility = Visibility.Collapsed;
            ImgHelper4.Visibility = Visibility.Collapsed;
            ImgHelper5.Visibility = Visibility.Collapsed;
            ImgHelper6.Visibility = Visibility.Collapsed;
            ImgHelper7.Visibility = Visibility.Collapsed;
            ImgHelper8.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Worked case at 120 BPM, 4 beats, helper 1, Frequency 10,000,000: quarter delay
        /// 5,000,000, subdivisionNoteValue 2, allTicksCount 8, tick delay 2,500,000 (0.25 s). Ticks
        /// 0 to 7 play cowbell, helper, accent, helper, accent, helper, accent, helper, then wrap
        /// to 0.
        /// </summary>
        private void StartMetronomeThread(int tempo, int beats, int helper)
        {
            // Starting at 1 makes the first LitNextBall call take the default branch, which lights
            // ball 1 and clears the rest.
            _currentBeat = 1;
            long metronomeTickDelay = CalculateQuarterNoteDelay(tempo);
            var currentMetronomeTick = 0;
            int subdivisionNoteValue = helper + 1;
            int allTicksCount = beats * subdivisionNoteValue;
            metronomeTickDelay = CalculateMetronomeTickDelayIncludingHelperNotes(metronomeTickDelay, helper);

            // The metronome runs on its own thread and loops until _isPlaying turns false.
            // StopMetronome is the only place that ends it, and it waits for the thread with Join.
            var thread = new Thread(() =>
                                    {
                                        Stopwatch sw = new Stopwatch();
                                        sw.Start();
                                        // The first deadline equals the current elapsed time, so
                                        // the first tick sounds immediately.
                                        Int64 delayCounter = sw.ElapsedTicks;

                                        // Busy-waits without sleeping, so ticks fire as soon as
                                        // the deadline passes, at the cost of a spinning thread.
                                        while (_isPlaying)
                                        {
                                            // Deadlines advance by a fixed step from the previous
                                            // deadline, not from the moment a tick fired. A late
                                            // tick therefore does not shift the later ones off the
                                            // grid.
                                            if (delayCounter <= sw.ElapsedTicks)
                                            {
                                                // A tick divisible by the subdivision count starts a
                                                // main beat. Tick 0 is the first beat of the bar and
                                                // gets the cowbell, and the other main beats get the
                                                // accent.
                                                if (currentMetronomeTick % subdivisionNoteValue == 0)
                                                {
                                                    if (currentMetronomeTick == 0)
                                                    {
                                                        soundPlayer.PlayCowbell();
                                                        LitNextBall(beats);
                                                        currentMetronomeTick++;
                                                    }
                                                    else
                                                    {
                                                        soundPlayer.PlayAccent();
                                                        LitNextBall(beats);
                                                        currentMetronomeTick++;
                                                    }
                                                }
                                                else
                                                {
                                                    soundPlayer.PlayHelper();
                                                    currentMetronomeTick++;
                                                }

                                                // Wraps after beats × subdivision ticks. For
                                                // example, 3 beats of triplets gives 9 ticks per
                                                // bar.
                                                if (currentMetronomeTick == allTicksCount)
                                                {
                                                    currentMetronomeTick = 0;
                                                }

                                                delayCounter += metronomeTickDelay;
                                            }
                                        }

                                        sw.Stop();
                                        sw = null;
                                    }
                                    );
            thread.Start();
            // Assigned right after Start, which is on the UI thread as StopMetronome is, so Join
            // sees this thread.
            _metronomeThread = thread;
        }

        /// <summary>
        /// The worker thread cannot touch UI elements, so the light update is queued to the UI
        /// thread. Lights stay on through the bar and fill up beat by beat.
        /// </summary>
        private void LitNextBall(int beats)
        {
            Dispatcher.BeginInvoke(() =>
                                   {
                                       // Wraps after the last beat. With 4 beats, the value 5
                                       // becomes 1 and the default branch resets the row.
                                       if (_currentBeat > beats)
                                       {
                                           _currentBeat = 1;
                                       }

                                       switch (_currentBeat)
                                       {
                                           case 2:
                                               ImgHelper2.Visibility = Visibility.Visible;
                                               break;
                                           case 3:
                                               ImgHelper3.Visibility = Visibility.Visible;
                                               break;
                                           case 4:
                                               ImgHelper4.Visibility = Visibility.Visible;
                                               break;
                                           case 5:
                                               ImgHelper5.Visibility = Visibility.Visible;
                                               break;
                                           case 6:
                                               ImgHelper6.Visibility = Visibility.Visible;
                                               break;
                                           case 7:
                                               ImgHelper7.Visibility = Visibility.Visible;
                                               break;
                                           case 8:
                                               ImgHelper8.Visibility = Visibility.Visible;
                                               break;
                                           // Handles beat 1 by lighting the first ball and hiding
                                           // the other seven, which starts a fresh bar.
                                           default:
                                               ImgHelper1.Visibility = Visibility.Visible;
                                               ImgHelper2.Visibility = Visibility.Collapsed;
                                               ImgHelper3.Visibility = Visibility.Collapsed;
                                               ImgHelper4.Visibility = Visibility.Collapsed;
                                               ImgHelper5.Visibility = Visibility.Collapsed;
                                               ImgHelper6.Visibility = Visibility.Collapsed;
                                               ImgHelper7.Visibility = Visibility.Collapsed;
                                               ImgHelper8.Visibility = Visibility.Collapsed;
                                               break;
                                       }
                                       _currentBeat++;
                                   }
                );
        }

        /// <summary>
        /// Beat length in ticks is 60 seconds times ticks per second, divided by BPM. If
        /// Stopwatch.Frequency is 10,000,000, then 120 BPM gives 5,000,000 ticks. At the 20 BPM
        /// minimum the result is 3 * Frequency, which needs a long where Frequency is 1,000,000,000.
        /// </summary>
        private long CalculateQuarterNoteDelay(int tempo)
        {
            // Multiplying before dividing keeps precision, and the integer division truncates. For
            // example, 600,000,000 / 130 = 4,615,384.
            return 60 * Stopwatch.Frequency / tempo;
        }

        /// <summary>
        /// Inverse of CalculateQuarterNoteDelay, with the result truncated to int. A gap of
        /// 5,000,000 ticks at Frequency 10,000,000 gives 120 BPM.
        /// </summary>
        private int CalculateTempo(Int64 delayTicks)
        {
            return (int)(60 * Stopwatch.Frequency / delayTicks);
        }

        /// <summary>
        /// Splits one beat into helper + 1 equal ticks. Integer division truncates, so for triplets
        /// 5,000,000 / 3 = 1,666,666 and three ticks total 4,999,998, slightly under one beat. An
        /// unknown index falls back to the undivided delay.
        /// </summary>
        private long CalculateMetronomeTickDelayIncludingHelperNotes(long metronomeTickDelay, int helper)
        {
            switch (helper)
            {
                case 0:
                    return metronomeTickDelay;

                case 1:
                    return metronomeTickDelay / 2;

                case 2:
                    return metronomeTickDelay / 3;

                case 3:
                    return metronomeTickDelay / 4;

                case 4:
                    return metronomeTickDelay / 5;

                default:
                    return metronomeTickDelay;
            }
        }

        #endregion

        #region Events


        // ApplicationBar
        private void BuildLocalizedApplicationBar()
        {
            ApplicationBar = new ApplicationBar();
            // Minimized mode shows only a thin bar until the user opens the menu.
            ApplicationBar.Mode = ApplicationBarMode.Minimized;

            var appBarMenuItemRecords = new ApplicationBarMenuItem(AppResources.PagenameRecordedAudio);
            appBarMenuItemRecords.Click += AppBarRecords_Click;

            var appBarAbout = new ApplicationBarMenuItem(AppResources.AppBarAbout);
            appBarAbout.Click += appBarAbout_Click;

            var appBarSettings = new ApplicationBarMenuItem(AppResources.PagenameSettings);
            appBarSettings.Click += appBarSettings_Click;

            // The items are added in menu order: recorded audio, settings, about.
            ApplicationBar.MenuItems.Add(appBarMenuItemRecords);
            ApplicationBar.MenuItems.Add(appBarSettings);
            ApplicationBar.MenuItems.Add(appBarAbout);
        }

        private void appBarAbout_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/About.xaml", UriKind.Relative));
        }

        private void appBarSettings_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/Settings.xaml", UriKind.Relative));
        }

        private void AppBarRecords_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/RecordedItems.xaml", UriKind.Relative));
        }

        private void ContextMenu_Unloaded(object sender, RoutedEventArgs e)
        {
            var contextMenu = sender as ContextMenu;
            if (contextMenu != null)
            {
                // Clears the local DataContext so the unloaded menu no longer holds the
                // SettingsModel it was opened for.
                contextMenu.ClearValue(ContextMenu.DataContextProperty);
            }
        }

        /// <summary>
        /// Selection acts as a one-shot command. The preset is applied and the selection is reset
        /// to -1, which lets the same item be tapped again. The reset raises SelectionChanged
        /// again, and the index guard ignores that call.
        /// </summary>
        private void LbStoredSettings_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (LbStoredSettings.SelectedIndex > -1)
            {
                var settingsModel = LbStoredSettings.SelectedItem as SettingsModel;

                if (settingsModel != null)
                {
                    TbTempo.Text = settingsModel.Tempo.ToString();
                    // Beats and HelperNotes are stored as picker indices, as written by
                    // BtnAddSettings_Click, so they map straight back to SelectedIndex.
                    LpBeats.SelectedIndex = settingsModel.Beats;
                    LpHelperNotes.SelectedIndex = settingsModel.HelperNotes;
                }

                LbStoredSettings.SelectedIndex = -1;
            }
        }

        private void CMIDelete_Click(object sender, RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                // The menu item inherits the list item's SettingsModel as its DataContext, and
                // that entity is deleted from db.
                var settingsModel = menuItem.DataContext as SettingsModel;
                if (settingsModel != null)
                {
                    db.MetronomeSettings.DeleteOnSubmit(settingsModel);
                    db.SubmitChanges();
                    RefreshMetronomeSettingsList();
                }
            }
        }

        /// <summary>
        /// Opens the rename popup over a background popup and records which preset to change, since
        /// the Accept handler has no other link to the item.
        /// </summary>
        private void CMIRename_Click(object sender, RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                var settingsModel = menuItem.DataContext as SettingsModel;
                if (settingsModel != null)
                {
                    PopupBackground.Visibility = Visibility.Visible;
                    PopupBackground.IsOpen = true;
                    PopupRename.Visibility = Visibility.Visible;
                    PopupRename.IsOpen = true;
                    modelToRename = settingsModel;
                    TbRenameTag.Focus();
                }
            }
        }

        private void BtnPopupAccept_Click(object sender, RoutedEventArgs e)
        {
            // An empty name shows a warning and changes nothing. The popups are closed in both
            // cases, so the user has to reopen Rename to try again.
            if (!string.IsNullOrEmpty(TbRenameTag.Text))
            {
                modelToRename.Name = TbRenameTag.Text;
                db.SubmitChanges();
                TbRenameTag.Text = string.Empty;
                RefreshMetronomeSettingsList();
            }
            else
            {
                MessageBox.Show(AppResources.PopupWarningContent, AppResources.PopupWarningTitle,
                                MessageBoxButton.OK);
            }

            PopupRename.IsOpen = false;
            PopupBackground.IsOpen = false;
            PopupRename.Visibility = Visibility.Collapsed;
            PopupBackground.Visibility = Visibility.Collapsed;
        }



        /// <summary>
        /// Orders presets by Name ascending, then by Tempo descending. Two "Unnamed" presets at 90
        /// and 140 list 140 first. ToList runs the query once, so the list does not re-query db.
        /// </summary>
        private void RefreshMetronomeSettingsList()
        {
            Table<SettingsModel> settingsModels = db.MetronomeSettings;

            List<SettingsModel> orderedByNameAndTempoModels = settingsModels.OrderBy(m => m.Name).ThenByDescending(m => m.Tempo).ToList();

            if (orderedByNameAndTempoModels.Count > 0)
            {
                TbNoSettingsYet.Visibility = Visibility.Collapsed;
                LbStoredSettings.Visibility = Visibility.Visible;
                LbStoredSettings.ItemsSource = orderedByNameAndTempoModels;
            }
            else
            {
                // Clearing ItemsSource and showing the placeholder covers the case where the last
                // preset was just deleted.
                LbStoredSettings.ItemsSource = null;
                LbStoredSettings.Visibility = Visibility.Collapsed;
                TbNoSettingsYet.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Closes the popups without touching modelToRename or the typed text.
        /// </summary>
        private void BtnPopupCancel_Click(object sender, RoutedEventArgs e)
        {
            PopupRename.IsOpen = false;
            PopupBackground.IsOpen = false;
            PopupRename.Visibility = Visibility.Collapsed;
            PopupBackground.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Saves the current settings as a new preset, clamping the tempo the same way Start does
        /// so stored presets stay within 20 to 400.
        /// </summary>
        private void BtnAddSettings_Click(object sender, RoutedEventArgs e)
        {
            var settingsModel = new SettingsModel();
            TbTempo.Text = TbTempo.Text.RemoveCommaTrailings();
            int tempo = Int32.Parse(TbTempo.Text);
            if (tempo > MAXIMUM_TEMPO)
            {
                tempo = MAXIMUM_TEMPO;
                TbTempo.Text = MAXIMUM_TEMPO.ToString();
            }
            else if (tempo < MINIMUM_TEMPO)
            {
                tempo = MINIMUM_TEMPO;
                TbTempo.Text = MINIMUM_TEMPO.ToString();
            }
            settingsModel.Tempo = tempo;
            // New presets get a fixed name until renamed through the context menu.
            settingsModel.Name = "Unnamed";
            settingsModel.Beats = LpBeats.SelectedIndex;
            settingsModel.HelperNotes = LpHelperNotes.SelectedIndex;
            db.MetronomeSettings.InsertOnSubmit(settingsModel);
            db.SubmitChanges();
            RefreshMetronomeSettingsList();
            MessageBox.Show(AppResources.InfoContent, AppResources.InfoTitle, MessageBoxButton.OK);

        }

        /// <summary>
        /// Computes the tempo from the time since the previous tap. A 0.4-second gap at Frequency
        /// 10,000,000 is 4,000,000 ticks, which gives 150 BPM. The stored timestamp updates on
        /// every tap, including ignored ones.
        /// </summary>
        private void BtnTap_Click(object sender, RoutedEventArgs e)
        {
            long tapTimeStamp = Stopwatch.GetTimestamp();
            int tempo = CalculateTempo(tapTimeStamp - _lastTapTime);
            _lastTapTime = tapTimeStamp;

            // Gaps longer than 3 seconds fall below 20 BPM and are ignored. Gaps shorter than 0.15
            // seconds exceed 400 BPM and are clamped to 400.
            if (tempo >= MINIMUM_TEMPO && tempo <= MAXIMUM_TEMPO)
            {
                TbTempo.Text = tempo.ToString();
            }
            else if (tempo >= MAXIMUM_TEMPO)
            {
                TbTempo.Text = MAXIMUM_TEMPO.ToString();
            }
        }
        #endregion
    }
}
