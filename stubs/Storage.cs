// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Storage (the Xbox storage device): there is one device, the
// local disk. A container is a folder named after the container under the game's save folder
// (LocalApplicationData/AvatarGrandPrix2), and its files are ordinary files in that folder.
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        static readonly StorageDevice localDisk = new StorageDevice();

        /// <summary>The folder that holds the containers. Tests point it at a folder of their own.</summary>
        internal static string RootFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "AvatarGrandPrix2");

        StorageDevice()
        {
        }

        /// <summary>There is only the local disk, so the selector completes at once with it.</summary>
        public static IAsyncResult BeginShowSelector(AsyncCallback callback, object state)
        {
            return AsyncOperation.Completed(localDisk, null, callback, state);
        }

        public static IAsyncResult BeginShowSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            return AsyncOperation.Completed(localDisk, null, callback, state);
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return AsyncOperation.End<StorageDevice>(result);
        }

        /// <summary>Opens (creating it if needed) the container's folder. A failure is thrown by EndOpenContainer.</summary>
        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            if (string.IsNullOrEmpty(displayName)) throw new ArgumentNullException("displayName");

            StorageContainer container = null;
            Exception error = null;
            try
            {
                string folder = Path.Combine(RootFolder, displayName);
                Directory.CreateDirectory(folder);
                container = new StorageContainer(folder);
            }
            catch (Exception e)
            {
                error = e;
            }
            return AsyncOperation.Completed(container, error, callback, state);
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return AsyncOperation.End<StorageContainer>(result);
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        readonly string folder;
        bool disposed;

        internal StorageContainer(string folder)
        {
            this.folder = folder;
        }

        public bool FileExists(string file)
        {
            return File.Exists(PathOf(file));
        }

        public void DeleteFile(string file)
        {
            File.Delete(PathOf(file));
        }

        public Stream OpenFile(string file, FileMode fileMode)
        {
            return OpenFile(file, fileMode, FileAccess.ReadWrite);
        }

        public Stream OpenFile(string file, FileMode fileMode, FileAccess fileAccess)
        {
            return File.Open(PathOf(file), fileMode, fileAccess, fileAccess == FileAccess.Read ? FileShare.Read : FileShare.None);
        }

        public void Dispose()
        {
            disposed = true;
        }

        string PathOf(string file)
        {
            if (disposed) throw new ObjectDisposedException("StorageContainer");
            if (string.IsNullOrEmpty(file)) throw new ArgumentNullException("file");
            if (Path.IsPathRooted(file)) throw new ArgumentException("The file name must be relative to the container.", "file");
            return Path.Combine(folder, file);
        }
    }
}
