// Stand-in for the XNA StorageContainer, which MonoGame does not have: a folder under the
// StorageDevice root, created when opened, whose files are plain files. No quota, no title or
// player separation.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageContainer : IDisposable
    {
        private readonly string mPath;

        internal StorageContainer(string path)
        {
            mPath = path;
            Directory.CreateDirectory(path);
        }

        public bool FileExists(string file)
        {
            return File.Exists(Path.Combine(mPath, file));
        }

        public Stream OpenFile(string file, FileMode fileMode)
        {
            return File.Open(Path.Combine(mPath, file), fileMode);
        }

        public Stream CreateFile(string file)
        {
            return File.Create(Path.Combine(mPath, file));
        }

        public void DeleteFile(string file)
        {
            File.Delete(Path.Combine(mPath, file));
        }

        public void Dispose()
        {
        }
    }
}
