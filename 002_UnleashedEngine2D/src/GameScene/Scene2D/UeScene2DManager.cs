/*
 * Keeps the scene's layers sorted by their sort order for drawing, and a separate list of
 * updateable nodes for per-frame updates. Layers and nodes are registered independently. AddLayer
 * feeds Draw, Clean and DumpAllDrawableNodes, while AddNode and AddUpdatableNode feed Update. Draw
 * does nothing while Visible is false and skips disabled layers, and Update skips disabled nodes.
 */
namespace UnleashedEngine2D.GameScene.Scene2D
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using UnleashedEngine2D.Cameras;
    using UnleashedEngine2D.GameScene.MultiplePlaneSystem;

    /// <summary>
    /// Responsible of set the actual plane, set the actual camera used to draw the scene.
    /// Contains all Planes and Layers.
    /// There is only the SceneManager Active at the same time.
    /// [similar to: Ogre SceneManager]
    /// </summary>
    public class UeScene2DManager : IUpdateable
    {
        public SortedList<int, UeLayer2D> Layers
        {
            get { return this.mLayers; }
        }

        private SortedList<int, UeLayer2D> mLayers;
        private List<IUpdateable> mSceneNodes;
        private bool mEnabled = true;
		private bool mVisible = true;
		
        public UeScene2DManager()
        {
            this.mLayers = new SortedList<int, UeLayer2D>();
            this.mSceneNodes = new List<IUpdateable>();
        }

        /// <summary>
        /// SortedList.Add throws if another layer already uses the same SortOrder, so every layer
        /// needs a distinct sort order. Layers are then visited in ascending order of that key.
        /// </summary>
        public void AddLayer(UeLayer2D layer)
        {
            this.mLayers.Add(layer.SortOrder, layer);
        }

        public void DumpAllDrawableNodes()
        {
            for (int i = 0; i < this.mLayers.Count; i++)
            {
                this.mLayers.Values[i].DumpObjects();
            }
        }

        /// <summary>
        /// The node is cast to IUpdateable, so the cast throws at run time if the node does not
        /// implement that interface.
        /// </summary>
        public void AddNode(Ue2DSceneNode node)
        {
            this.mSceneNodes.Add((IUpdateable)node);
        }

        public void AddUpdatableNode(IUpdateable node)
        {
            this.mSceneNodes.Add(node);
        }

        /// <summary>
        /// List.Remove drops only the first matching entry and does nothing if the node is absent.
        /// </summary>
        public void RemoveNodeFromUpdater(IUpdateable node)
        {
            this.mSceneNodes.Remove(node);
        }

        /// <summary>
        /// Iterates by index and rereads Count on each pass, so nodes appended during an update
        /// still run in this same pass.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            for (int i = 0; i < this.mSceneNodes.Count; i++)
            {
                if (this.mSceneNodes[i].Enabled)
                {
                    this.mSceneNodes[i].Update(gameTime);
                }
            }
        }

        /// <summary>
        /// Layers draw in ascending SortOrder, and each one is given the same camera.
        /// </summary>
        public void Draw(GameTime gameTime, UeCamera activeCamera)
        {
			if (!mVisible){
				return;
			}
			
            for (int i = 0; i < this.mLayers.Count; i++)
            {
                if (this.mLayers.Values[i].Enabled)
                {
                    this.mLayers.Values[i].Draw(gameTime, activeCamera);
                }
            }
        }

        /// <summary>
        /// Calls Clear on every layer but keeps the layers themselves and leaves the updateable
        /// node list untouched.
        /// </summary>
        public void Clean()
        {
            for (int i = 0; i < this.mLayers.Count; i++)
            {
                this.mLayers.Values[i].Clear();
            }
        }

        #region IUpdateable Members

        public bool Enabled
        {
            get { return this.mEnabled; }
            // Raises EnabledChanged with null event args on every assignment, even when the value
            // does not change.
            set { this.mEnabled = value; 
                
                if (this.EnabledChanged != null)
                {
                    this.EnabledChanged(this, null);
                }
            }
        }
		
        public bool Visible
        {
            get { return this.mVisible; }
            set { this.mVisible = value;
                
                if(VisibleChanged != null)
                {
                    VisibleChanged(this, null);
                }
            }
        }

        /// <summary>
        /// Reading either order property throws, so any code that sorts IUpdateable instances by
        /// these orders fails on this manager.
        /// </summary>
        public int DrawOrder
        {
            get { throw new NotImplementedException("SceneManager do not support Order"); }
        }

        public int UpdateOrder
        {
            get { throw new NotImplementedException("SceneManager do not support Order"); }
        }

        #endregion
        #region IUpdateable Members

        public event EventHandler<EventArgs> EnabledChanged;

        public event EventHandler<EventArgs> UpdateOrderChanged;

        public event EventHandler<EventArgs> VisibleChanged;

        public event EventHandler<EventArgs> DrawOrderChanged;
        #endregion
    }
}
