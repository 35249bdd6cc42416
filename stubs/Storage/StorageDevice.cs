// Stand-in for the XNA StorageDevice, which MonoGame does not have. The one device is a folder on
// disk: the XNA_STORAGE_ROOT environment variable, or <LocalApplicationData>/<entry assembly name>.
// Every call completes at once on the caller's thread, and the callback runs before Begin* returns.
// There is no selector UI, no per-player storage and no disconnect.
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        private readonly string mRoot;

        private StorageDevice(string root)
        {
            mRoot = root;
        }

        public bool IsConnected
        {
            get { return true; }
        }

        public static IAsyncResult BeginShowSelector(AsyncCallback callback, object state)
        {
            string root = Environment.GetEnvironmentVariable("XNA_STORAGE_ROOT");
            if (string.IsNullOrEmpty(root))
            {
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Assembly.GetEntryAssembly().GetName().Name);
            }
            return Finish(new StorageDevice(root), callback, state);
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return (StorageDevice)((Task<object>)result).Result;
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            return Finish(new StorageContainer(Path.Combine(mRoot, displayName)), callback, state);
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return (StorageContainer)((Task<object>)result).Result;
        }

        private static IAsyncResult Finish(object value, AsyncCallback callback, object state)
        {
            var result = new TaskCompletionSource<object>(state);
            result.SetResult(value);
            if (callback != null)
            {
                callback(result.Task);
            }
            return result.Task;
        }
    }
}
