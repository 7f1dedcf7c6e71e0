// Stand-in for XNA's storage devices (Microsoft.Xna.Framework.Storage): the one device is the
// user's data folder, and each container is a folder in it. The environment variable
// GAME_STORAGE_ROOT points the device elsewhere (tests use it).
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageDevice
    {
        internal static string RootPath
        {
            get
            {
                string Root = Environment.GetEnvironmentVariable("GAME_STORAGE_ROOT");
                if (string.IsNullOrEmpty(Root))
                {
                    Root = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Game");
                }
                return Root;
            }
        }

        public bool IsConnected
        {
            get { return true; }
        }

        public StorageContainer OpenContainer(string TitleName)
        {
            return new StorageContainer(System.IO.Path.Combine(RootPath, TitleName));
        }
    }

    public class StorageContainer : IDisposable
    {
        public string Path { get; }

        internal StorageContainer(string FolderPath)
        {
            Directory.CreateDirectory(FolderPath);
            Path = FolderPath;
        }

        public void Dispose() { }
    }
}
