/*
 * Exercises the settings page: its four toggles, the values they store in IsolatedStorageSettings,
 * and their effects elsewhere in the app. Stored reads a bool straight from the application
 * settings, so tests can check storage apart from what is shown. Restart and Start between steps
 * check that values persist. The idle detection modes, the presets panel and the recording
 * purchase flow are read after each change.
 */
using System.IO.IsolatedStorage;
using Microsoft.Phone.Shell;
using Windows.ApplicationModel.Store;
using Xunit;

namespace SubdivisionMetronome.Tests
{
    public class SettingsTests
    {
        private static bool Stored(string key)
        {
            // The indexer and the cast make a missing or non-bool key fail the test instead of
            // reading as false.
            return (bool)IsolatedStorageSettings.ApplicationSettings[key];
        }

        [Fact]
        public void EachToggleIsSavedAndShownFromStorageOnTheNextVisit()
        {
            using (var phone = new Phone())
            {
                var screen = phone.Run("menu settings", "show");
                // Defaults are storing on, both lock-screen toggles off and recording off.
                Assert.Contains("ToggleBtn [ToggleSwitch] on\n  ToggleDisableLockScreen [ToggleSwitch] off\n"
                                + "  ToggleWorkUnderLockScreen [ToggleSwitch] off\n  ToggleEnableRecording [ToggleSwitch] off\n", screen);
                phone.Run("tap ToggleBtn", "tap ToggleDisableLockScreen", "tap ToggleWorkUnderLockScreen");
                phone.Restart();
                screen = phone.Run("menu settings", "show");
                Assert.Contains("ToggleBtn [ToggleSwitch] off\n  ToggleDisableLockScreen [ToggleSwitch] on\n"
                                + "  ToggleWorkUnderLockScreen [ToggleSwitch] on\n", screen);
                Assert.False(Stored("EnableStoringMetronomeSettings"));
                Assert.True(Stored("DisableLockScreen") && Stored("EnableWorkUnderLockScreen"));
            }
        }

        [Fact]
        public void StoringOffHidesThePresetsAndOnShowsThemAgain()
        {
            using (var phone = new Phone())
            {
                // The preset saved before storing was turned off must still be there when it is
                // turned back on.
                var screen = phone.Run("tap BtnAddSettings", "menu settings", "tap ToggleBtn", "back", "show");
                Assert.DoesNotContain("BtnAddSettings", screen);
                Assert.DoesNotContain("LbStoredSettings", screen);
                Assert.DoesNotContain("TbStoredMetronomeSettings", screen);
                screen = phone.Run("menu settings", "tap ToggleBtn", "back", "show");
                Assert.Contains("BtnAddSettings", screen);
                Assert.Contains("TbStoredMetronomeSettings", screen);
                Assert.Contains("[0] Unnamed | 120", screen);
            }
        }

        [Fact]
        public void IdleModesFollowTheLockScreenTogglesOnEachVisit()
        {
            using (var phone = new Phone())
            {
                var service = PhoneApplicationService.Current;
                Assert.Equal(IdleDetectionMode.Enabled, service.UserIdleDetectionMode);
                Assert.Equal(IdleDetectionMode.Enabled, service.ApplicationIdleDetectionMode);
                // With both toggles on, leaving the page sets user and application idle detection
                // to disabled.
                phone.Run("menu settings", "tap ToggleDisableLockScreen", "tap ToggleWorkUnderLockScreen", "back");
                Assert.Equal(IdleDetectionMode.Disabled, service.UserIdleDetectionMode);
                Assert.Equal(IdleDetectionMode.Disabled, service.ApplicationIdleDetectionMode);
                // Only user idle detection is checked here: entering the settings page enables it
                // again.
                phone.Run("menu settings");
                Assert.Equal(IdleDetectionMode.Enabled, service.UserIdleDetectionMode);
            }
        }

        [Fact]
        public void WorkUnderLockScreenOffShowsTheRestartNoticeAndEndsTheApp()
        {
            using (var phone = new Phone())
            {
                // Turning the toggle on and then off brings the restart notice and closes the app;
                // Start reopens it so the stored value can be read.
                var printed = phone.Run("menu settings", "tap ToggleWorkUnderLockScreen", "tap ToggleWorkUnderLockScreen");
                Assert.Contains("message box: [Restart now]", printed);
                Assert.True(phone.IsClosed);
                phone.Start();
                Assert.False(Stored("EnableWorkUnderLockScreen"));
            }
        }

        [Fact]
        public void UnpaidRecordingIsRefusedOrDeclinedAndTheToggleGoesBackOff()
        {
            using (var phone = new Phone())
            {
                // Without a purchase, the paid-content box is followed by a purchase error and the
                // toggle goes back off.
                var printed = phone.Run("menu settings", "tap ToggleEnableRecording", "show");
                Assert.Contains("message box: [Paid content]", printed);
                Assert.Contains("message box: [Purchase error]", printed);
                Assert.Contains("ToggleEnableRecording [ToggleSwitch] off", printed);
                // Cancelling the paid-content box stops before any purchase is tried.
                printed = phone.Run("answer cancel", "tap ToggleEnableRecording", "show");
                Assert.DoesNotContain("Purchase error", printed);
                Assert.Contains("ToggleEnableRecording [ToggleSwitch] off", printed);
                Assert.False(Stored("AudioRecordingPurchased") || Stored("EnableAudioRecording"));
                // The microphone button stays off the main page.
                Assert.DoesNotContain("BtnWasapiMicrophone", phone.Run("back", "show"));
            }
        }

        [Fact]
        public void RecordingBoughtByTheTestIsKeptAndThenShowsTheRecordButton()
        {
            using (var phone = new Phone())
            {
                // The recording product is activated before the toggle is tapped, so the purchase
                // succeeds.
                CurrentApp.ActivateProductForTest(Constants.Constants.IAPAudioRecording);
                Assert.Contains("message box: [Purchase Succeed]", phone.Run("menu settings", "tap ToggleEnableRecording"));
                phone.Restart();
                Assert.True(Stored("AudioRecordingPurchased"));
                // After the restart the stored purchase lets the toggle turn on with no message
                // box, and the main page then shows the microphone button.
                var printed = phone.Run("menu settings", "tap ToggleEnableRecording", "back", "show");
                Assert.DoesNotContain("message box", printed);
                Assert.True(Stored("EnableAudioRecording"));
                Assert.Contains("BtnWasapiMicrophone", printed);
            }
        }
    }
}
