/*
 * Shows and saves the page's four on/off options in IsolatedStorageSettings.ApplicationSettings.
 * On navigation, each toggle is set from its stored boolean, or from a fixed default when the key
 * is missing. Each Checked or Unchecked handler writes true or false back and saves, but only for
 * a key that already exists, so these handlers never create a key. Turning off work under the lock
 * screen restarts the app by closing it. Turning on audio recording first checks a stored purchase
 * flag and, if it is not set, offers an in-app purchase through CurrentApp.
 */
using Microsoft.Phone.Controls;
using SubdivisionMetronome.Constants;
using SubdivisionMetronome.Resources;
using System;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Navigation;
using Windows.ApplicationModel.Store;

namespace SubdivisionMetronome
{
    public partial class Settings
    {
        public Settings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs on each navigation to the page, so toggles reflect stored values even after another
        /// page has changed them.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // When there is no stored entry, storing metronome settings defaults to on (true). The
            // other three options default to off.
            if (IsolatedStorageSettings.ApplicationSettings.Contains("EnableStoringMetronomeSettings"))
            {
                ToggleBtn.IsChecked =
                    (bool)
                        IsolatedStorageSettings.ApplicationSettings[
                            "EnableStoringMetronomeSettings"];
            }
            else
            {
                ToggleBtn.IsChecked = true;
            }

            // Same pattern as above: cast the stored object to bool when present, otherwise use
            // false.
            if (IsolatedStorageSettings.ApplicationSettings.Contains("DisableLockScreen"))
            {
                ToggleDisableLockScreen.IsChecked = (bool) IsolatedStorageSettings.ApplicationSettings["DisableLockScreen"];
            }
            else
            {
                ToggleDisableLockScreen.IsChecked = false;
            }

            if (IsolatedStorageSettings.ApplicationSettings.Contains("EnableWorkUnderLockScreen"))
            {
                ToggleWorkUnderLockScreen.IsChecked = (bool) IsolatedStorageSettings.ApplicationSettings["EnableWorkUnderLockScreen"];
            }
            else
            {
                ToggleWorkUnderLockScreen.IsChecked = false;
            }

            if (IsolatedStorageSettings.ApplicationSettings.Contains("EnableAudioRecording"))
            {
                ToggleEnableRecording.IsChecked = (bool) IsolatedStorageSettings.ApplicationSettings["EnableAudioRecording"];
            }
            else
            {
                ToggleEnableRecording.IsChecked = false;
            }
        }

        /// <summary>
        /// The Contains guard means a missing key is left missing; the toggle then reverts to its
        /// default on the next navigation.
        /// </summary>
        private void ToggleBtn_Checked(object sender, RoutedEventArgs e)
        {
            if (IsolatedStorageSettings.ApplicationSettings.Contains("EnableStoringMetronomeSettings"))
            {
                IsolatedStorageSettings.ApplicationSettings[
                    "EnableStoringMetronomeSettings"] =
                    true;
                IsolatedStorageSettings.ApplicationSettings.Save();
            }
        }

        /// <summary>
        /// Mirror of the Checked handler, storing false under the same key.
        /// </summary>
        private void ToggleBtn_Unchecked(object sender, RoutedEventArgs e)
        {
            if (IsolatedStorageSettings.ApplicationSettings.Contains("EnableStoringMetronomeSettings"))
            {
                IsolatedStorageSettings.ApplicationSettings[
                    "EnableStoringMetronomeSettings"] =
                    false;
                IsolatedStorageSettings.ApplicationSettings.Save();
            }
        }

        /// <summary>
        /// Stores true for the lock screen option. The write happens only if the key is already
        /// present.
        /// </summary>
        private void ToggleDisableLockScreen_Checked(object sender, RoutedEventArgs e)
        {
            if (IsolatedStorageSettings.ApplicationSettings.Contains("DisableLockScreen"))
            {
                IsolatedStorageSettings.ApplicationSettings[
                    "DisableLockScreen"] =
                    true;
                IsolatedStorageSettings.ApplicationSettings.Save();
            }
        }

        private void ToggleDisableLockScreen_Unchecked(object sender, RoutedEventArgs e)
        {
            if (IsolatedStorageSettings.ApplicationSettings.Contains("DisableLockScreen"))
            {
                IsolatedStorageSettings.ApplicationSettings[
                    "DisableLockScreen"] =
                    false;
                IsolatedStorageSettings.ApplicationSettings.Save();
            }
        }

        /// <summary>
        /// Stores true for running under the lock screen. Like the other handlers, it writes only
        /// when the key is already present.
        /// </summary>
        private void ToggleWorkUnderLockScreen_Checked(object sender, RoutedEventArgs e)
        {
            if (IsolatedStorageSettings.ApplicationSettings.Contains("EnableWorkUnderLockScreen"))
            {
                IsolatedStorageSettings.ApplicationSettings[
                    "EnableWorkUnderLockScreen"] =
                    true;
                IsolatedStorageSettings.ApplicationSettings.Save();
            }
        }

        /// <summary>
        /// Unlike the other handlers, this one always shows the restart notice and closes the app,
        /// whether or not the key existed and was saved.
        /// </summary>
        private void ToggleWorkUnderLockScreen_Unchecked(object sender, RoutedEventArgs e)
        {
            if (IsolatedStorageSettings.ApplicationSettings.Contains("EnableWorkUnderLockScreen"))
            {
                IsolatedStorageSettings.ApplicationSettings[
                    "EnableWorkUnderLockScreen"] =
                    false;
                IsolatedStorageSettings.ApplicationSettings.Save();
            }
            // MessageBox.Show blocks until the user dismisses it, so Terminate runs only after the
            // notice has been seen.
            MessageBox.Show(AppResources.RestartDesc, AppResources.RestartRequired, MessageBoxButton.OK);
            Application.Current.Terminate();
        }

        /// <summary>
        /// Expects AudioRecordingPurchased to be present, because it is read by indexer without a
        /// Contains check. If it is already bought, this only records EnableAudioRecording;
        /// otherwise it runs the purchase flow and unchecks the toggle on decline, inactive license
        /// or exception.
        /// </summary>
        private async void ToggleEnableRecording_Checked(object sender, RoutedEventArgs e)
        {
            //Check if user bought
            if ((bool) IsolatedStorageSettings.ApplicationSettings["AudioRecordingPurchased"])
            {
                if (IsolatedStorageSettings.ApplicationSettings.Contains("EnableAudioRecording"))
                {
                    IsolatedStorageSettings.ApplicationSettings[
                        "EnableAudioRecording"] =
                        true;
                    IsolatedStorageSettings.ApplicationSettings.Save();
                }
            }
            else
            {
                // Cancel skips the store entirely and just unchecks the toggle.
                if (MessageBox.Show(AppResources.AudioPaidContentContent,
                    AppResources.AudioPaidContentTitle,
                    MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    //Try to buy
                    try
                    {
                        // The purchase result is not used directly; success is judged afterwards
                        // by whether the product license is active.
                        await CurrentApp.RequestProductPurchaseAsync(Constants.Constants.IAPAudioRecording);
                        //If succeed buy
                        if (
                            CurrentApp.LicenseInformation.ProductLicenses[
                                Constants.Constants.IAPAudioRecording]
                                .IsActive)
                        {
                            //Update IsolatedStorageSettings
                            IsolatedStorageSettings.ApplicationSettings[
                                "AudioRecordingPurchased"] =
                                true;
                            //Let the user know the product was purchased
                            MessageBox.Show(AppResources.PurchaseSucceedContent,
                                AppResources.PurchaseSucceedTitle,
                                MessageBoxButton.OK);
                        }
                        else
                        {
                            //If the purchase fails clear the setting
                            IsolatedStorageSettings.ApplicationSettings[
                                "AudioRecordingPurchased"] =
                                false;
                            // Unchecking here undoes the user's tap, because the feature was not
                            // paid for.
                            ToggleEnableRecording.IsChecked = false;
                            //Show error message
                            MessageBox.Show(AppResources.PurchaseProductErrorContent,
                                AppResources.PurchaseProductErrorTitle,
                                MessageBoxButton.OK);
                        }
                        // Persists the purchase flag for both the active and inactive license
                        // cases. The exception path below saves nothing.
                        IsolatedStorageSettings.ApplicationSettings.Save();
                    }
                    catch (Exception)
                    {
                        //If the purchase fails uncheck the toggle
                        ToggleEnableRecording.IsChecked = false;
                        //Show error message
                        MessageBox.Show(AppResources.PurchaseProductErrorContent,
                            AppResources.PurchaseProductErrorTitle,
                            MessageBoxButton.OK);
                    }
                }
                else
                {
                    //If user declined the purchase clear the setting
                    ToggleEnableRecording.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Stores false without any purchase check, so turning the feature off is always allowed.
        /// </summary>
        private void ToggleEnableRecording_Unchecked(object sender, RoutedEventArgs e)
        {
            if (IsolatedStorageSettings.ApplicationSettings.Contains("EnableAudioRecording"))
            {
                IsolatedStorageSettings.ApplicationSettings[
                    "EnableAudioRecording"] =
                    false;
                IsolatedStorageSettings.ApplicationSettings.Save();
            }
        }
    }
}
