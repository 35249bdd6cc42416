// Stand-in for the XNA StorageDevice, which MonoGame does not have. The one device is a folder on
// disk: the XNA_STORAGE_ROOT environment variable, or <LocalApplicationData>/<entry assembly name>.
// Every call completes at once on the caller's thread, and the callback runs before Begin* returns.
// There is no selector UI, no per-player storage and no disconnect.
using System;
using System.IO;
using System.Reflection;
using System.Threading;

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
            return Done.Finish(new StorageDevice(root), callback, state);
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return (StorageDevice)((Done)result).Value;
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            return Done.Finish(new StorageContainer(Path.Combine(mRoot, displayName)), callback, state);
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return (StorageContainer)((Done)result).Value;
        }

        private sealed class Done : IAsyncResult
        {
            private static readonly WaitHandle Signalled = new ManualResetEvent(true);
            public object Value;
            public object AsyncState { get; private set; }
            public WaitHandle AsyncWaitHandle { get { return Signalled; } }
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }

            public static Done Finish(object value, AsyncCallback callback, object state)
            {
                Done done = new Done { Value = value, AsyncState = state };
                if (callback != null)
                {
                    callback(done);
                }
                return done;
            }
        }
    }
}
