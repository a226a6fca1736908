// Stand-in for Windows.Storage over the phone's Videos folder (PHONE_STORAGE/Videos).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PhoneStubs;

namespace Windows.Storage
{
    public enum CreationCollisionOption { GenerateUniqueName, ReplaceExisting, FailIfExists, OpenIfExists }

    public enum NameCollisionOption { GenerateUniqueName, ReplaceExisting, FailIfExists }

    public static class KnownFolders
    {
        public static StorageFolder VideosLibrary
        {
            get { return new StorageFolder(PhoneStorage.Videos); }
        }
    }

    public sealed class StorageFolder
    {
        private readonly string _path;

        internal StorageFolder(string path)
        {
            _path = path;
        }

        public Task<StorageFolder> CreateFolderAsync(string name, CreationCollisionOption options)
        {
            return Names.Run(() => new StorageFolder(Create(name, options, true)));
        }

        public Task<StorageFile> CreateFileAsync(string name, CreationCollisionOption options)
        {
            return Names.Run(() => new StorageFile(Create(name, options, false)));
        }

        public Task<IReadOnlyList<StorageFile>> GetFilesAsync()
        {
            return Names.Run<IReadOnlyList<StorageFile>>(() => Directory.GetFiles(_path)
                .OrderBy(f => f, StringComparer.OrdinalIgnoreCase).Select(f => new StorageFile(f)).ToList());
        }

        private string Create(string name, CreationCollisionOption options, bool folder)
        {
            string existing = Names.Find(_path, name);
            if (existing != null)
            {
                if (Directory.Exists(existing) != folder || options == CreationCollisionOption.FailIfExists)
                    throw Names.AlreadyExists();
                if (options == CreationCollisionOption.OpenIfExists)
                    return existing;
                if (options != CreationCollisionOption.ReplaceExisting)
                    name = Names.Unique(_path, name, !folder);
                else if (folder)
                    Directory.Delete(existing, true);
                else
                    File.Delete(existing);
            }
            string path = Path.Combine(_path, name);
            if (folder)
                return Directory.CreateDirectory(path).FullName;
            new FileStream(path, FileMode.CreateNew).Dispose();
            return path;
        }
    }

    public sealed class StorageFile
    {
        private string _path;

        internal StorageFile(string path)
        {
            _path = path;
        }

        public string DisplayName
        {
            get { return Path.GetFileNameWithoutExtension(_path); }
        }

        public string FileType
        {
            get { return Path.GetExtension(_path); }
        }

        // Linux keeps no portable creation time: the last write, which a rename keeps, stands for it.
        public DateTimeOffset DateCreated
        {
            get { return new DateTimeOffset(File.GetLastWriteTime(_path)); }
        }

        public Task RenameAsync(string desiredName, NameCollisionOption option)
        {
            return Names.Run(() =>
            {
                string dir = Path.GetDirectoryName(_path);
                string existing = Names.Find(dir, desiredName);
                // Windows names ignore case, so "take" may become "Take".
                if (existing != null && !string.Equals(existing, _path, StringComparison.OrdinalIgnoreCase))
                {
                    if (option == NameCollisionOption.FailIfExists || Directory.Exists(existing))
                        throw Names.AlreadyExists();
                    if (option == NameCollisionOption.ReplaceExisting)
                        File.Delete(existing);
                    else
                        desiredName = Names.Unique(dir, desiredName, true);
                }
                string target = Path.Combine(dir, desiredName);
                File.Move(_path, target);
                _path = target;
                return true;
            });
        }

        public Task DeleteAsync()
        {
            return Names.Run(() =>
            {
                if (!File.Exists(_path))
                    throw new FileNotFoundException("The system cannot find the file specified.", _path);
                File.Delete(_path);
                return true;
            });
        }

        public Task<FileProperties.BasicProperties> GetBasicPropertiesAsync()
        {
            return Names.Run(() => new FileProperties.BasicProperties((ulong)new FileInfo(_path).Length));
        }

        /// <summary>
        /// This is an instance method that opens a FileStream; in .NET, OpenStreamForReadAsync and
        /// OpenStreamForWriteAsync are extension methods from WindowsRuntimeStorageExtensions.
        /// </summary>
        public Task<Stream> OpenStreamForReadAsync()
        {
            return Names.Run<Stream>(() => new FileStream(_path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
        }

        public Task<Stream> OpenStreamForWriteAsync()
        {
            return Names.Run<Stream>(() => new FileStream(_path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read));
        }
    }

    // Windows' name rules: case-insensitive matches, "name (2).ext" for unique names.
    internal static class Names
    {
        /// <summary>
        /// The work runs at once on the calling thread, and the task comes back already finished or
        /// faulted; Windows.Storage returns IAsyncOperation objects that complete later.
        /// </summary>
        public static Task<T> Run<T>(Func<T> work)
        {
            try
            {
                return Task.FromResult(work());
            }
            catch (Exception e)
            {
                return Task.FromException<T>(e);
            }
        }

        public static Exception AlreadyExists()
        {
            return new Exception("Cannot create a file when that file already exists. (Exception from HRESULT: 0x800700B7)")
            {
                HResult = unchecked((int)0x800700B7)
            };
        }

        public static string Find(string dir, string name)
        {
            if (string.IsNullOrWhiteSpace(name) || name == "." || name == ".." || name.Any(c => c < ' ' || "\\/:*?\"<>|".IndexOf(c) >= 0))
                throw new ArgumentException("The filename, directory name, or volume label syntax is incorrect.", "name");
            return Directory.EnumerateFileSystemEntries(dir)
                .FirstOrDefault(e => string.Equals(Path.GetFileName(e), name, StringComparison.OrdinalIgnoreCase));
        }

        public static string Unique(string dir, string name, bool keepExtension)
        {
            string ext = keepExtension ? Path.GetExtension(name) : "";
            string stem = name.Substring(0, name.Length - ext.Length);
            for (int n = 2; ; n++)
            {
                string candidate = stem + " (" + n + ")" + ext;
                if (Find(dir, candidate) == null)
                    return candidate;
            }
        }
    }
}

namespace Windows.Storage.FileProperties
{
    public sealed class BasicProperties
    {
        internal BasicProperties(ulong size)
        {
            Size = size;
        }

        public ulong Size { get; }
    }
}
