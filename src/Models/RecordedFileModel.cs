/*
 * Wraps a StorageFile as a bindable item showing its name, extension, creation date and size. The
 * constructor captures the display name and extension. Setting FileName renames the file on disk
 * first and updates the cached name only after the rename succeeds, then notifies both FileName
 * and FullFileName. FileSize is set from outside and starts at 0.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Windows.Storage;

namespace SubdivisionMetronome.Models
{
    public class RecordedFileModel : INotifyPropertyChanged
    {
        private StorageFile _sourceFile;
        private string _fileName;
        private string _fileCreationDate;
        private double _fileSize;
        private string _baseExtension;

        public RecordedFileModel(StorageFile file)
        {
            this._sourceFile = file;
            this._fileName = file.DisplayName;
            // A missing extension becomes an empty string, so FullFileName and rename targets are
            // just the bare name.
            _baseExtension = string.IsNullOrEmpty(file.FileType) ? "" : file.FileType;
            _fileCreationDate = file.DateCreated.ToString("yyyy-MM-dd HH:mm:ss");
        }

        public string FileSizeString
        {
            // Formats to two decimals with an MB suffix, e.g. 1.5 becomes "1.50 MB".
            get { return _fileSize.ToString("0.00") + " MB"; }
        }

        public double FileSize
        {
            get
            {
                return _fileSize;
            }
            set
            {
                _fileSize = value;
                OnPropertyChanged();
                OnPropertyChanged("FileSizeString");
            }
        }

        public string FileCreationDate
        {
            get
            {
                return _fileCreationDate;
            }
            set
            {
                _fileCreationDate = value;
            }
        }

        public string FullFileName
        {
            get { return _fileName + _baseExtension; }
        }

        public string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                // The extension is kept on rename, e.g. "take1" with ".wav" targets "take1.wav".
                var newName = value + _baseExtension;
                Exception exception = null;
                // Task.Run with Wait makes the async rename finish before the setter continues.
                // The exception is captured inside the task and rethrown on the caller's thread,
                // and FailIfExists makes a name already in use throw.
                Task.Run(async () => 
                { 
                    try
                    {
                        await _sourceFile.RenameAsync(newName, NameCollisionOption.FailIfExists);
                    }
                    catch (Exception ex)
                    {
                        exception = ex; 
                    }
                }).Wait();

                if (exception != null)
                    throw exception;

                _fileName = value;
                OnPropertyChanged();
                OnPropertyChanged("FullFileName");
            }
        }

        public StorageFile SourceFile
        {
            get
            {
                return _sourceFile;
            }
            set
            {
                _sourceFile = value;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName]string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
