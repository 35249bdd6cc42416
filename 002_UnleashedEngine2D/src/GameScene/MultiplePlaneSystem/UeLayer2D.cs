namespace UnleashedEngine2D.GameScene.MultiplePlaneSystem
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using System;
    using System.Collections.Generic;
    using UnleashedEngine2D.Cameras;
    using UnleashedEngine2D.GameScene.Scene2D;
    using UnleashedEngine2D.GameScene.Scene2D.Particles;
    using UnleashedEngine2D.Helpers;
    using UnleashedEngine2D.Logging;
    using UnleashedEngine2D.Physics.PhsicsWrapper.FarseerPhysics;

    /// <summary>
    /// A draw layer: regular objects share one sprite batch, then custom-draw objects draw with
    /// their own batches.
    /// </summary>
    public class UeLayer2D
    {
        /// <summary>
        /// Keeps track of the layer order
        /// </summary>
        private int mSortOrder;

        /// <summary>
        /// The 2D object list
        /// </summary>
        private List<Ue2DObject> mObjects;

        /// <summary>
        /// A 2D custom drawn objects list
        /// </summary>
        private List<Ue2DObject> mCustomDrawObjects;

        private AlignedSpriteBatch mSpriteBatch;

        /// <summary>
        /// Holds SpriteSortMode.Deferred, which draws in call order, until SortMode is set.
        /// </summary>
        private SpriteSortMode mSortMode;

        /// <summary>
        /// If enabled, the layer will be rendered
        /// </summary>
        private bool mEnabled = true;

        public LayerSortMode SortMode
        {
            set
            {
                // Back gives BackToFront; any other value gives FrontToBack. Write-only.
                mSortMode = value == LayerSortMode.Back ? SpriteSortMode.BackToFront : SpriteSortMode.FrontToBack;
            }
        }

        public int SortOrder
        {
            get
            {
                return mSortOrder;
            }
        }

        public bool Enabled
        {
            get
            {
                return mEnabled;
            }
            set
            {
                mEnabled = value;
            }
        }

        public UeLayer2D(int order)
        {
            // Taken from the engine singleton, so the engine must exist before any layer is built.
            mSpriteBatch = UnleashedEngine.Instance.GetSpriteBatch();
            mObjects = new List<Ue2DObject>();
            mCustomDrawObjects = new List<Ue2DObject>();
            this.mSortOrder = order;
        }

        /// <summary>
        /// No duplicate check; an object added twice is drawn twice.
        /// </summary>
        public void AddObject(Ue2DObject obj)
        {
            mObjects.Add(obj);
        }

        public void RemoveObject(Ue2DObject obj)
        {
            // Removes only the first occurrence; an object not present is ignored.
            mObjects.Remove(obj);
        }

        internal void RemoveCustomDraw(UeParticleSystem obj)
        {
            mCustomDrawObjects.Remove(obj);
        }

        internal void AddCustomDrawObject(UeParticleSystem obj)
        {
            mCustomDrawObjects.Add(obj);
        }

        public void Draw(GameTime gameTime, UeCamera activeCamera)
        {
            // Only 2D cameras are drawn; any other camera type draws nothing for this layer.
            if (activeCamera is Ue2DCamera)
            {
                // The batch uses an identity transform, so each object applies the camera itself
                // in Draw.
                Ue2DCamera camera = activeCamera as Ue2DCamera;

                // Prepare to draw objects
                mSpriteBatch.Begin(mSortMode, BlendState.AlphaBlend, null, null, null, null, Matrix.Identity);

                // Manage default drawing of assets
                for (int i = 0; i < mObjects.Count; i++)
                {
                    // Hidden objects stay in the list but are skipped.
                    if (mObjects[i].Visible)
                    {
                        mObjects[i].Draw(gameTime, camera);
                    }
                }
                
                // Finalize drawing of objects
                mSpriteBatch.End();

                // Custom drawing gets their own spritebatch
                for (int i = 0; i < mCustomDrawObjects.Count; i++)
                {
                    // Drawn after End(): these open their own batch, and XNA does not allow a
                    // second Begin before End.
                    if (mCustomDrawObjects[i].Visible)
                    {
                        mCustomDrawObjects[i].Draw(gameTime, camera);
                    }
                }
            }
        }

        /// <summary>
        /// Shows all objects in manager in the log.
        /// If the manager needs to know the status of its objects,
        /// then it dumps the objects to the logger for review.
        /// </summary>
        public void DumpObjects()
        {
            Logger log = UnleashedEngine.Instance.GetLogger();
            // One info line per object, type and Id, framed by start and finish lines with the
            // layer order.
            log.LogInfo(String.Format("...Layer {0} dump Started...", this.SortOrder));
            for (int i = 0; i < mObjects.Count; i++)
            {
                log.LogInfo(String.Format("[{0}] - Object ID: {1}", mObjects[i].GetType(), mObjects[i].Id));
            }
            log.LogInfo(String.Format("...Layer {0} dump Finished...", this.SortOrder));
        }

        /// <summary>
        /// Removes all items within the scene manager
        /// </summary>
        internal void Clear()
        {
            // Unloads and clears regular objects only; the custom-draw list is left as it is.
            for (int i = 0; i < mObjects.Count; i++)
            {
                mObjects[i].Unload();
            }
            mObjects.Clear();
        }
    }
}
