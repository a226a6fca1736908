/*
 * Lists the .wav recordings from a "Subdivision Metronome" folder in the Videos library, newest
 * first, with sizes in megabytes. Items can be renamed through a popup or deleted after a
 * confirmation box. After a delete the whole list is reloaded rather than edited in place.
 * Choosing an item stores its model in the application state under "recordedFilePath" and opens
 * the player page, which reads that key. The rename popup and its accept handler share the
 * fileToRename field.
 */
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using SubdivisionMetronome.Models;
using SubdivisionMetronome.Resources;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Windows.Storage;
using System.Windows;
using System.Windows.Controls;

namespace SubdivisionMetronome
{
    public partial class RecordedItems : PhoneApplicationPage
    {
        ObservableCollection<RecordedFileModel> audioFiles;
        /// <summary>
        /// Set when the rename popup opens and read by BtnPopupAccept_Click.
        /// </summary>
        RecordedFileModel fileToRename;

        public RecordedItems()
        {
            InitializeComponent();
        }

        protected override async void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // A new collection on each arrival, so returning from the player rebuilds the list
            // from disk.
            audioFiles = new ObservableCollection<RecordedFileModel>();
            LbAudios.ItemsSource = audioFiles;
            await LoadAudioFiles();

            // Shows either the list or the "no audio" text, which depends on the count that was
            // just loaded.
            RefreshAudioList();
            await LoadAudioDetails();
        }

        async Task LoadAudioFiles()
        {
            audioFiles.Clear();

            // OpenIfExists creates the folder on first use and otherwise reuses it.
            var dir = await KnownFolders.VideosLibrary.CreateFolderAsync("Subdivision Metronome",
                                         CreationCollisionOption.OpenIfExists);
            var files = await dir.GetFilesAsync();
            var orderedFiles = files.OrderByDescending(f => f.DateCreated);

            foreach (var file in orderedFiles)
            {
                // The comparison is exact, so an extension in other letter case is not listed.
                if (file.FileType == ".wav")
                {
                    var audioFile = new RecordedFileModel(file);
                    // Each item is added before its size is awaited, so it appears at once and its
                    // size fills in afterwards.
                    audioFiles.Add(audioFile);
                    audioFile.FileSize = await LoadFileSize(file);
                }
            }
        }

        async Task<double> LoadFileSize(StorageFile file)
        {
            var basicProperties = await file.GetBasicPropertiesAsync();
            // Bytes are divided by 1048576 (1024 × 1024), so 5,242,880 bytes give 5.0; without
            // properties the size is 0.
            return basicProperties != null ? (double)basicProperties.Size / 1048576 : 0;
        }

        async Task LoadAudioDetails()
        {
            // Reads the size of every listed file again.
            foreach (var file in audioFiles)
            {
                file.FileSize = await LoadFileSize(file.SourceFile);
            }
        }

        private void RefreshAudioList()
        {
            // no audio reg
            if (audioFiles.Count == 0)
            {
                LbAudios.Visibility = Visibility.Collapsed;
                TbNoAudio.Visibility = Visibility.Visible;
            }
            // show audio reg
            else
            {
                LbAudios.Visibility = Visibility.Visible;
                TbNoAudio.Visibility = Visibility.Collapsed;
            }
        }

        private void ContextMenu_Unloaded(object sender, RoutedEventArgs e)
        {
            var contextMenu = sender as ContextMenu;
            // clear the datacontext so it doesn't leak memory
            if (contextMenu != null)
            {
                // Dropping the binding keeps the menu from holding the item after it unloads.
                contextMenu.ClearValue(ContextMenu.DataContextProperty);
            }
        }

        private void CMIRename_Click(object sender, RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                var recordingFileModel = menuItem.DataContext as RecordedFileModel;
                if (recordingFileModel != null)
                {
                    PopupBackground.Visibility = Visibility.Visible;
                    // Both the background and the rename popup are made visible and opened; the
                    // close handlers undo both.
                    PopupBackground.IsOpen = true;
                    PopupRename.Visibility = Visibility.Visible;
                    PopupRename.IsOpen = true;
                    fileToRename = recordingFileModel;
                    TbRename.Focus();
                }
            }
        }

        private async void CMIDelete_Click(object sender, RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                var recordingFileModel = menuItem.DataContext as RecordedFileModel;
                if (recordingFileModel != null)
                {
                    var messageBoxResult = MessageBox.Show(AppResources.PopupDeleteFileContent, AppResources.PopupDeleteFileTitle, MessageBoxButton.OKCancel);
                    if (messageBoxResult == MessageBoxResult.OK)
                    {
                        // The file is deleted from disk first, then the list, visibility and sizes
                        // are rebuilt in the same order as on navigation.
                        await recordingFileModel.SourceFile.DeleteAsync();
                        await LoadAudioFiles();
                        RefreshAudioList();
                        await LoadAudioDetails();
                    }
                }
            }
        }

        private void BtnPopupAccept_Click(object sender, RoutedEventArgs e)
        {
            if (!String.IsNullOrEmpty(TbRename.Text))
            {
                try
                {
                    // The FileName setter can throw, for example when the rename fails, and that
                    // is shown as a rename error.
                    fileToRename.FileName = TbRename.Text;
                }
                catch (Exception)
                {
                    MessageBox.Show(AppResources.PopupFileRenameContent, AppResources.PopupFileRenameTitle, MessageBoxButton.OK);
                }
            }
            else
            {
                // An empty name leaves the file unchanged and only shows a warning.
                MessageBox.Show(AppResources.PopupWarningContent, AppResources.PopupWarningTitle, MessageBoxButton.OK);
            }
            // The popups close whether the rename worked, failed or was refused.
            PopupRename.IsOpen = false;
            PopupBackground.IsOpen = false;
            PopupRename.Visibility = Visibility.Collapsed;
            PopupBackground.Visibility = Visibility.Collapsed;
        }

        private void BtnPopupCancel_Click(object sender, RoutedEventArgs e)
        {
            PopupRename.IsOpen = false;
            PopupBackground.IsOpen = false;
            PopupRename.Visibility = Visibility.Collapsed;
            PopupBackground.Visibility = Visibility.Collapsed;
        }

        private void LbAudios_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The cast filters out a cleared selection, so only a real item opens the player.
            if (LbAudios.SelectedItem as RecordedFileModel != null)
            {
                PhoneApplicationService.Current.State["recordedFilePath"] = LbAudios.SelectedItem as RecordedFileModel;
                this.NavigationService.Navigate(new Uri("/RecordedFilePlayer.xaml", UriKind.Relative));
            }
        }
    }
}
