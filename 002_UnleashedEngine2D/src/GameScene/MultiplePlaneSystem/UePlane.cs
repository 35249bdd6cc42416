/*
 * Bundles one rendering plane: a 2D scene manager holding numbered layers, a cameras manager
 * shared with the scene graph, and a Farseer-backed physics system. Update steps physics before
 * the scene. Draw renders the scene through the active camera, then draws the physics system on
 * top only when that camera is a Ue2DCamera. Sprite nodes built while this plane is the scene
 * manager's ActualPlane take the layer that CreateNewLayer made last.
 */
using System;
using UnleashedEngine2D.GameScene.SceneNodes;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using UnleashedEngine2D.Cameras;
using UnleashedEngine2D.GameScene.Scene2D;
using UnleashedEngine2D.Helpers;
using UnleashedEngine2D.Physics.PhsicsWrapper.FarseerPhysics;

namespace UnleashedEngine2D.GameScene.MultiplePlaneSystem
{
    public class UePlane
    {
        protected float mRenderOrder;
        protected float mDepthRange;
        protected UeSceneGraph mSceneGraph;
        protected UeCamerasManager mCamerasManager;
        protected UeLayer2D mActualLayer;

        protected int mLayerCounter;

        protected UePxPhysicsSystemFp mPhysicsSystem;
        protected UeScene2DManager mScene2DManager;

        public UeSceneGraph SceneGraph { get { return mSceneGraph; } }
        public float DepthRange { get { return mDepthRange; } }
        public UePxPhysicsSystemFp PhysicsSystem { get { return mPhysicsSystem; } }
        public UeScene2DManager Scene2DManager { get { return mScene2DManager; } }

        /// <summary>
        /// Field initializers run before the constructor body, so the engine instance must already
        /// provide its sprite batch when a plane is created.
        /// </summary>
        protected AlignedSpriteBatch mSpriteBatch = UnleashedEngine.Instance.GetSpriteBatch();

        public UePlane(int renderOrder, int numberOfLayers)
        {
            UnleashedEngine.Instance.OnScreenResolutionChanged += new EventHandler<ScreenResolutionEventArgs>(ViewportChanged);

            mRenderOrder = renderOrder;
            // The depth range is fixed at 5, whatever arguments are passed.
            mDepthRange = 5.0f;

            mScene2DManager = new UeScene2DManager();

            mCamerasManager = new UeCamerasManager();
            // The scene graph gets the same cameras manager, so it sees the cameras added through
            // this plane.
            mSceneGraph = new UeSceneGraph(mCamerasManager);

            mPhysicsSystem = new UePxPhysicsSystemFp();

            // Each call makes the new layer the actual one, so after three layers (ids 0, 1, 2)
            // the actual layer is id 2. With zero layers, GetActualLayer returns null.
            for (int i = 0; i < numberOfLayers; i++)
            {
                CreateNewLayer();
            }
        }

        public void AddSceneCamera(UeCamera camera)
        {
            mCamerasManager.AddCamera(camera);
        }

        public void RemoveSceneCamera(UeCamera camera)
        {
            mCamerasManager.RemoveCamera(camera);
        }

        public void SetSceneCamera(UeCamera camera)
        {
            mCamerasManager.Activate(camera);
        }

        public UeCamera GetCamera(string id)
        {
            return mCamerasManager.GetCamera(id);
        }

        public void ViewportChanged(object origin, ScreenResolutionEventArgs args)
        {
        }

        public UeLayer2D GetActualLayer()
        {
            return mActualLayer;
        }

        public UeLayer2D CreateNewLayer()
        {
            // Ids come from a post-incremented counter, so they are unique within the plane and
            // start at 0.
            mActualLayer = new UeLayer2D(mLayerCounter++);
            mScene2DManager.AddLayer(mActualLayer);
            return mActualLayer;
        }

        public void Update(GameTime gameTime)
        {
            // Physics is stepped first so that nodes such as UePxSpriteNode, which copy their
            // actor's position and orientation in Update, draw this frame's results.
            mPhysicsSystem.Update(gameTime);
            mScene2DManager.Update(gameTime);
        }

        public void Draw(GameTime gameTime)
        {
            mScene2DManager.Draw(gameTime, mCamerasManager.GetActiveCamera());

            Ue2DCamera cam = mCamerasManager.GetActiveCamera() as Ue2DCamera;

            if(cam != null)
                mPhysicsSystem.Draw(mSpriteBatch, cam);
        }

        internal void CleanDraw(GameTime gameTime)
        {
            // Runs the same steps as Draw.
            mScene2DManager.Draw(gameTime, mCamerasManager.GetActiveCamera());

            Ue2DCamera cam = mCamerasManager.GetActiveCamera() as Ue2DCamera;

            if (cam != null)
                mPhysicsSystem.Draw(mSpriteBatch, cam);
        }

        public void Dump()
        {
            mScene2DManager.DumpAllDrawableNodes();
        }

        public void Clean()
        {
            mScene2DManager.Clean();
        }
    }
}
