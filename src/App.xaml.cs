/*
 * Sets up the application object: the constructor loads its XAML and makes a new phone frame the
 * root visual, and the launch handler prepares storage. On launch it creates the settings database
 * if it does not exist yet. It also gives each missing option in isolated storage a default and
 * leaves stored values untouched, then saves them. The purchase flag starts from the store's
 * license for the audio recording product.
 */
using System.IO.IsolatedStorage;
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using SubdivisionMetronome.Models;
using Windows.ApplicationModel.Store;

namespace SubdivisionMetronome
{
    public partial class App : Application
    {
        /// <summary>
        /// The root frame of the phone application.
        /// </summary>
        public static PhoneApplicationFrame RootFrame { get; private set; }

        public App()
        {
            InitializeComponent();
            InitializePhoneApplication();
        }

        // Code to execute when the application is launching (eg, from Start)
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            using (var db = new SettingsDataContext(Constants.Constants.ConnectionString))
            {
                // Creating the database only when it is missing keeps an existing database and the
                // rows stored in it.
                if (!db.DatabaseExists())
                {
                    db.CreateDatabase();
                }
            }

            // The pages read these keys, or only overwrite keys that exist, so they are created here.
            var settings = IsolatedStorageSettings.ApplicationSettings;
            if (!settings.Contains("EnableStoringMetronomeSettings"))
                settings["EnableStoringMetronomeSettings"] = true;
            if (!settings.Contains("DisableLockScreen"))
                settings["DisableLockScreen"] = false;
            if (!settings.Contains("EnableWorkUnderLockScreen"))
                settings["EnableWorkUnderLockScreen"] = false;
            if (!settings.Contains("EnableAudioRecording"))
                settings["EnableAudioRecording"] = false;
            if (!settings.Contains("AudioRecordingPurchased"))
                settings["AudioRecordingPurchased"] = CurrentApp.LicenseInformation.ProductLicenses[Constants.Constants.IAPAudioRecording].IsActive;
            settings.Save();
        }

        private void InitializePhoneApplication()
        {
            RootFrame = new PhoneApplicationFrame();
            RootVisual = RootFrame;
        }
    }
}
