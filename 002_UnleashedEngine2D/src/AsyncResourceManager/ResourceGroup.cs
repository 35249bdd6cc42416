using System;
using System.Collections.Generic;

using System.Threading;
using System.Reflection;

using System.Text;

using Microsoft.Xna.Framework.Content;
using System.Runtime;
using UnleashedEngine2D.Helpers;
using System.Diagnostics;

namespace AsyncResourceManager
{
    /// <summary>
    /// A node in a tree of content groups; each group owns its own ContentManager so it can be
    /// unloaded on its own, and Id records its path from root "0", e.g. "0.3.7".
    /// </summary>
    [DebuggerDisplay("Resources : {mResourcesToLoad.Count}")]
	public class ResourceGroup : IDisposable
	{


        /// <summary>
        /// Represent id for children and position in the tree, every children must have ".Localid" to identify his depth and position. 
        /// For example a child in depth 2 and position 7 id is 0.3.7
        /// </summary>
        public String Id;
        /// <summary>
        /// Represent Child Id
        /// </summary>
        private int mLocalId;
        /// <summary>
        /// Group childrens, this has all groups connected to his in the tree
        /// </summary>
        private ResourceGroupCollection mChilds = new ResourceGroupCollection();
        /// <summary>
        /// Map that link local id with path and type for a resource
        /// </summary>
        private Dictionary<String, String> mResourcesToLoad;
        /// <summary>
        /// Is it the root Group;
        /// </summary>
        private bool mRoot;
        /// <summary>
        /// Flags the group as loaded, so a Get<Resource> method is possible and commit requested
        /// resources
        /// </summary>
        private bool mLoaded;
        /// <summary>
        /// Parent group of this group
        /// </summary>
		private ResourceGroup mParent;
        /// <summary>
        /// Request object for a given group
        /// </summary>
        private Request mRequest;
        /// <summary>
        /// Callback from the manager
        /// </summary>
        private Action<ResourceGroup> mCallBack;
        /// <summary>
        /// Content per group
        /// </summary>
        private ContentManager mContent;
        /// <summary>
        /// Synchronization object
        /// </summary>
        private object mLock = new Object();
        /// <summary>
        /// ServicepProvider reference, for subgroups
        /// </summary>
		private static IServiceProvider sServiceProvider = null;
        /// <summary>
        /// Flags group and all his resources as disposed
        /// </summary>
        private bool mDisposed;

        /// <summary>
        /// For thread synchronization
        /// </summary>
        private ManualResetEvent mThreadLoadedEvent;

        public bool IsLoaded
        {
            // Set by LoadSilent and cleared by UnloadGroup, UnloadRecursively and Dispose.
            get { return mLoaded; }
        }

        public string RootDirectory
        {
            set 
            { 
                // The ContentManager exists only once SetAsRoot or AddChild has run, so this must
                // come after attaching the group.
                if(mContent != null)
                    mContent.RootDirectory = value;
                else
                    throw new InvalidOperationException("Its not possible to set a RootDirectory before adding ResourceGroup to one parent");
            }
        }
        
        /// <summary>
        /// Constructor with request and handler to Callback method
        /// </summary>
		public ResourceGroup(Request request, Action<ResourceGroup> callback)
		{
			mRequest = request;
        	mCallBack = callback;
		}
        /// <summary>
        /// Constructors
        /// </summary>
        public ResourceGroup(Request request, Action<ResourceGroup> callback, ManualResetEvent threadEvent)
        {
            mRequest = request;
            mCallBack = callback;
            mThreadLoadedEvent = threadEvent;
        }
        /// <summary>
        /// Flags as root for add his first child and create his main ContentManager
        /// </summary>  
        internal void SetAsRoot(IServiceProvider serviceProvider)
        {
            // The root Id is "0" and prefixes every descendant Id.
            Id = "0";
            mRoot = true;
            mContent = new ContentManager(serviceProvider, "Content");
            // Stored statically so children anywhere can create ContentManagers; a later SetAsRoot
            // replaces it for all groups added after it.
            sServiceProvider = serviceProvider;
        }
        /// <summary>
        /// Add childs to this, initially used to add childs to root, but can be used in other childs
        /// This method also apply naming for all child added this way
        /// </summary>
        public String AddChild(int localId, ResourceGroup group)
        {
            if(group == this)
            {
                throw new ArgumentException("Is not possible add a group to itself.", "group");
            }

            // Only the root or a group already attached can take children, so every group gets a
            // full Id and a ContentManager.
            if (mParent == null && !mRoot)
            {
                throw new InvalidOperationException("You cannot add a child to a group without parent, if is your first, please add it to ResourceManager");
            }
            lock (mLock)
            {
                // A repeated localId makes the collection Add reject or replace the child,
                // depending on ResourceGroupCollection.
                group.Id = string.Format("{0}.{1}", Id, localId);
                //Set a new content
                group.mContent = new ContentManager(sServiceProvider, "Content");
                group.mParent = this;
                group.mLocalId = localId;
                mChilds.Add(localId, group);
                return group.Id;
            }
        }
        /// <summary>
        /// Get child from this group by localId, must be direct child
        /// </summary>
        public ResourceGroup GetChild(int localId)
        {
            // Looks only at direct children, not deeper levels.
            return mChilds[localId];
        }
        /// <summary>
        /// Method to load group with sub-groups ONLY load all this resource list
        /// This method is blocking, it will return when the backing resources are fully loaded
        /// This method should not be called from main thread
        /// </summary>
        internal bool LoadGroup(string req)
        {
            
            //T1: Group called a requested group to load
            if (mRoot || Id != req)
            {
                //T2: Identify childrens and if some child has loaded the resource requested stop 
                //and call callback chain
                lock (mLock)
                {
                    foreach (KeyValuePair<int, ResourceGroup> entry in mChilds)
                    {
                        if (entry.Value.LoadGroup(req))
                        {
                            //Flag thread start
                            if (mThreadLoadedEvent != null)
                                mThreadLoadedEvent.Set();
                            return true; 
                        }
                    }
                }
            }
                //T3: Finally this child as requested so load and callback all
            else if (Id == req)
            {
                // Loads this group and all its descendants before the callback runs, so the
                // callback sees a fully loaded subtree.
                LoadSilent();
                //Flag thread start
                if (mThreadLoadedEvent != null)
                    mThreadLoadedEvent.Set();
                if (mCallBack != null)
                    mCallBack(this);
                return true;
            }
            //Flag thread start
            if (mThreadLoadedEvent != null)
                mThreadLoadedEvent.Set();
            Console.WriteLine(string.Format("Group was not found in this child:{0}", Id));
            return false;
            
        }
        /// <summary>
        /// Load resource from this group and his childrens for this load method dont call
        /// callback method
        /// </summary>
        internal void LoadSilent()
        {
            // A second load is skipped; mResourcesToLoad is only rebuilt after an unload clears
            // the flag.
            if(mLoaded)
            {
                Console.WriteLine("Resources Already loaded");
                return;
            }

            lock (mLock)
            {
                // Children load first, so AnalyzeRootTree never finds a loaded parent with
                // unloaded children.
                foreach (KeyValuePair<int, ResourceGroup> entry in mChilds)
                {
                    entry.Value.LoadSilent();
                }
            }

            RequestPair[] resToLoad = mRequest.Requests;
            mResourcesToLoad = new Dictionary<string, string>(resToLoad.Length);
            for(int i = 0 ; i < resToLoad.Length ; i ++)
            {
                // A duplicate Name in one request makes Dictionary.Add throw partway, leaving the
                // group marked unloaded.
                mResourcesToLoad.Add(resToLoad[i].Name, 
                  LoadContentBlinded(resToLoad[i].Path, resToLoad[i].Type));
            }
            mLoaded = true;
        }

        //Blinded method to load simple resources that cannot have shorthand in code, so must be call by reflection
        private string LoadContentBlinded(String path, Type type)
        {
            // Type is only known at run time, so the generic Load<T> is built and invoked through
            // reflection.
            MethodInfo method = (mContent.GetType().GetMethod("Load")).MakeGenericMethod(new Type[] { type });

            object loadedResource = method.Invoke(mContent, new object[] { path });

            if (loadedResource == null)
                throw new RequestNotPossibleToSatisfyException();

            // The path is stored instead of the object; later lookups call Load again, which
            // returns the ContentManager's cached asset.
            return path;
        }
        /// <summary>
        /// Return the desired resource if is loaded by name, if is not in this group,
        /// then will go down iteratively
        /// </summary>
        public T GetResource<T>(String name)
        {
            T resource;
            if(GetResourcesRecursively<T>(name, out resource ))
                return resource;
            throw new ResourceNameNotPresentInGroupException("The resource is not present in this group neither in any of his sub-groups");
        }
        /// <summary>
        /// Get Local resource recursively from this node to a leaf node
        /// </summary>
        private bool GetResourcesRecursively<T>(String name, out T resource)
        {
            // Searches this group first and then children depth first, so the first match in that
            // order wins on duplicate names.
            if (!GetLocalResource<T>(name, out resource))
            {

                lock (mLock)
                {
                    foreach (KeyValuePair<int, ResourceGroup> entry in mChilds)
                    {
                        if (entry.Value.GetResourcesRecursively<T>(name, out resource))
                        {
                            return true;
                        }
                    }
                    resource = default(T);
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Get resource from this ResourceGroup, not iterative
        /// </summary>
        private bool GetLocalResource<T>(String name, out T resource)
        {
            // An unloaded group is skipped without error, so its loaded children can still answer.
            if(!mLoaded)
            {
                Console.WriteLine(string.Format("{0} is not loaded yet, try his childrens if some", Id));
                resource = default(T);
                return false;
            }
            if (mResourcesToLoad.ContainsKey(name))
            {
                // T must match the type the asset was loaded as, or the ContentManager throws.
                resource = mContent.Load<T>(mResourcesToLoad[name]);
                return true;
            }
            resource = default(T);
            return false;
        }
        /// <summary>
        /// Dispose pattern
        /// </summary>
        public void Dispose()
        {
            // Dispose clears names and children and disposes this group's ContentManager.
            if (mDisposed)
            {
                Console.WriteLine("Called Dispose method on an object already disposed");
                return;
            }
            if(mResourcesToLoad != null)
                mResourcesToLoad.Clear();

            if(mChilds != null)
                mChilds.Dispose();

            if(mContent != null)
                mContent.Dispose();

            mDisposed = true;
            mLoaded = false;
        }
        /// <summary>
        /// Recursively unload group and his childrens
        /// </summary>
        public bool UnloadGroup(String req)
        {
            if(mRoot || Id != req)
            {
                lock(mLock)
                    foreach(KeyValuePair<int, ResourceGroup> entry in mChilds)
                    {
                        if(entry.Value.UnloadGroup(req))
                        {
                            return true;
                        }
                    }
            }else if(Id == req)
            {
                // Unloads this subtree from the top down, leaving parents loaded, which keeps the
                // tree rule.
                mContent.Unload();
                mLoaded = false;
                foreach (ResourceGroup child in mChilds.Values)
                    child.UnloadRecursively();
                return true;
            }
            Console.WriteLine(string.Format("Group was not found in this child:{0}", Id));
            return false;
        }
        private void RemoveChild(int id)
        {
            mChilds.Remove(id);
        }
        private void UnloadRecursively()
        {
            mContent.Unload();
            foreach (ResourceGroup child in mChilds.Values)
                child.UnloadRecursively();
            mLoaded = false;
        }
        public override string ToString()
        {
            return string.Format("{0}:{1}", Id, mLoaded?"Loaded":"UnLoaded");
        }
        /// <summary>
        /// Checks that no loaded group in the tree has unloaded childs
        /// </summary>
        internal static bool AnalyzeRootTree(ResourceGroup root)
        {

            // Returns whether this node is loaded; it throws when a loaded node has any child
            // whose subtree is not fully loaded.
            bool childrensLoaded = true;
            if(root.mChilds.Count > 0)
            {
                foreach (ResourceGroup child in root.mChilds.Values)
                {
                    childrensLoaded = childrensLoaded && AnalyzeRootTree(child);
                }
                if (root.mLoaded && !childrensLoaded)
                {
                    throw new InvalidResourceGroupTree(string.
                        Format("Tree with id: {0} is loaded, but some of his childs isn't", root.Id));
                }
            }
            return root.mLoaded;
            
        }
        /// <summary>
        /// Dump tree in console for debugging
        /// </summary>
        internal static void DumpRootTree(ResourceGroup root)
        {
            // Depth equals the number of dots in the Id, e.g. "0.3.7" is depth 2.
            int i = Util.CountStringOccurrences(root.Id, ".");
            
            StringBuilder sb = new StringBuilder();
            StringBuilder title = new StringBuilder();
            int j = 0;
            int k = 0;
            // The child line gets depth+1 tabs and the title depth tabs, so children sit one level
            // in.
            while(j <= i)
            {
                sb.Append("\t");

                if(k < i)
                  title.Append("\t");

                j++;
                k++;
            }
            title.Append(root);
            Console.WriteLine(title);
            string buffer = sb.ToString();

            if(root.mChilds.Count > 0)
            {
                foreach (ResourceGroup child in root.mChilds.Values)
                {
                  buffer = string.Format("{0} | {1}", buffer, child);
                }
                Console.WriteLine(buffer);
                foreach (ResourceGroup child in root.mChilds.Values)
                {
                    DumpRootTree(child);
                }
            }else
            {
                Console.WriteLine(string.Format("{0} | <No Childs> |", buffer));
            }
        }
	}
}
