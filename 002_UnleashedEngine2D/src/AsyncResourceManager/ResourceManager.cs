/*
 * Loads and unloads resource groups on a background thread while serving resource lookups from a
 * name-keyed cache. Callers enqueue group ids through LoadRequest and UnloadRequest. The worker
 * thread started by the constructor drains the load queue, then the unload queue, then runs any
 * pending dummy load, and sleeps a second before the next pass. GetResource runs on the caller's
 * thread, asks the root ResourceGroup tree for a name and keeps the answer in mCache until
 * CleanCache is called. Dispose stops the worker and waits for it before disposing the tree.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace AsyncResourceManager
{
	public class ResourceManager : IDisposable
	{
		private ResourceGroup mResourceGroupRoot;
		private Thread mWorkerThread;
		private Queue<String> mRequestQueue = new Queue<string>();
		private Queue<String> mUnloadRequestQueue = new Queue<string>();
		private volatile Boolean mStop = false;
		/// <summary>
		/// Set by DummyLoad and cleared by the worker before the callback runs, so several
		/// DummyLoad calls made between two passes produce a single run.
		/// </summary>
		private volatile Boolean mDoDummy = false;
		private volatile Action<object> mDummyCallback;
		private volatile int mDummyTime;
        /// <summary>
        /// Holds every name GetResource has resolved, including default results, until CleanCache
        /// clears it.
        /// </summary>
        private Dictionary<string, object> mCache = new Dictionary<string,object>(1000);

		public ResourceManager(IServiceProvider services)
		{ 
			mResourceGroupRoot = new ResourceGroup (null, null);
			// Init the root of the tree
			mResourceGroupRoot.SetAsRoot (services);

			// The worker starts as soon as the manager is built, so requests queued right after
			// construction are served on its next pass.
			mWorkerThread = new Thread (Execute);
			mWorkerThread.Name = "ResourceManager Worker Thread";
			mWorkerThread.Start ();
		}

		public void Execute()
		{
			while (!mStop) {
               
                // Load request (add)
				while (true) {
					string loadId;
					// Only the dequeue is under the lock; LoadGroup runs outside it so LoadRequest
					// callers are not blocked while a group loads.
					lock (mRequestQueue) {
						if (mRequestQueue.Count == 0) break;
						loadId = mRequestQueue.Dequeue ();
					}
					mResourceGroupRoot.LoadGroup (loadId);
				}

				// Unload request (remove)
				while (true) {
					string unloadId;
					lock (mUnloadRequestQueue) {
						if (mUnloadRequestQueue.Count == 0) break;
						unloadId = mUnloadRequestQueue.Dequeue ();
					}
					mResourceGroupRoot.UnloadGroup (unloadId);
				}
				// Dummy load asynchronous start!!
				if (mDoDummy) {
					mDoDummy = false;
					System.Console.WriteLine ("DummyLoad");
					Thread.Sleep (mDummyTime);
					// The callback runs on the worker thread and receives this manager as its
					// argument; the next pass starts only after it returns.
					mDummyCallback (this);
				}
				// The one-second pause sets the polling rate, so a request can wait about a second
				// before it is picked up, and Dispose can block about that long in Join.
				Thread.Sleep (1000);
			}
		}

		// Request a Resource Group Load
		public void LoadRequest(string id) {
			lock (mRequestQueue) {
				mRequestQueue.Enqueue (id);
			}
		}

		//Request to unload a ResourceGroup
		public void UnloadRequest(string id) {
			lock (mUnloadRequestQueue) {
				mUnloadRequestQueue.Enqueue (id);
			}
		}

		// Add the root of a the tree which could contain many 
		// subtrees of resources
		public string AddGroupToRoot(int localId, ResourceGroup group) {
			return mResourceGroupRoot.AddChild (localId, group);
		}

		// Try to get an specific resource given its name (across all group structures)
		public T GetResource<T>(string name) {

            if (UnleashedEngine2D.UnleashedEngine.Instance.GetGraphicsDevice().IsDisposed) {
                UnleashedEngine2D.UnleashedEngine.Instance.GetLogger().LogError("Resource Manager:: GetResource<T>: Graphics Device is Disposed so it won't be possible to return any resource");
                return default(T);
            }

            // A cached entry is cast to the requested T, so asking for one name with an
            // incompatible type throws InvalidCastException.
            if (mCache.ContainsKey(name))
            {
                return (T)mCache[name];
            }


            T ret = mResourceGroupRoot.GetResource<T>(name);

            // Whatever the tree returns is cached, so repeated calls skip the tree walk until
            // CleanCache is called.
            mCache.Add(name, ret);
            
            return ret;
		}


		public void DummyLoad(Action<Object> obj, int time) {
			mDummyCallback = obj;
			mDummyTime = time;
			// The flag is written after the callback and time, so once the worker sees it set,
			// both values are already in place.
			mDoDummy = true;
		}

		public void AnalyzeGroupTreeStructure() {
			System.Console.WriteLine ("Analyzing ResourceGroup Data Structure...");
			ResourceGroup.AnalyzeRootTree (mResourceGroupRoot);
			System.Console.WriteLine ("Everything Looks to be OK");
		}

		public void DumpResourceTree() {
			ResourceGroup.DumpRootTree (mResourceGroupRoot);
		}

		public void Dispose() {
            System.Console.WriteLine("Disposing ResourceManager...");
            // Setting mStop ends the loop after the current pass; Join waits for it so the worker
            // no longer touches the tree when the root is disposed.
            mStop = true;
            mWorkerThread.Join();
            mResourceGroupRoot.Dispose();
            System.Console.WriteLine("Resource Manager Disposed");
        }

        public void CleanCache() {
            mCache.Clear();
        }


	}
}
