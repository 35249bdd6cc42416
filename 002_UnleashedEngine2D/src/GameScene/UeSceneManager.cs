/*
 * Manages up to five planes, each with its own scene graph and physics system, and composites them
 * onto the screen. Planes are created with keys 0, 1, 2 and so on, and each is paired with an
 * off-screen render target of the extended viewport size at the same index; the newest plane
 * becomes ActualPlane. Physics settings made here are pushed to every existing plane and copied
 * into new ones. Draw renders each plane into its own target, then draws all targets onto the
 * caller's target at ViewportPosition, which MoveViewport keeps clamped inside the extended area.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using UnleashedEngine2D.GameScene.MultiplePlaneSystem;
using UnleashedEngine2D.Helpers;

namespace UnleashedEngine2D.GameScene
{
    public sealed class UeSceneManager
    {

        #region private members

        /// <summary>
        /// Sizes both collections; CreateNewPlane tests the same limit with the literal 5.
        /// </summary>
        private const int MAX_PLANES = 5;

        private SortedList<int, UePlane> mPlanes;       
        private RenderTarget2D[] mPlanesTextures;
        private UePlane mActualPlane;
        /// <summary>
        /// The next plane key starts at 0 and advances together with mPlanesCount, so each plane's
        /// key equals its index into mPlanesTextures.
        /// </summary>
        private int mPlanesOrderCounter;
        private GraphicsDevice mGraphicsDevice;
        private int mPlanesCount;
        private Vector2 mRendertargetDimensions;
        private Vector2 mViewportPosition = Vector2.Zero;
        private UePlane mSavedPlane;
        private bool mEnabledPhysicsDiagnostics;
        private bool mCCDEnabled;
        private Vector2 mGravity = new Vector2(0f, 9.8f);

        #endregion

        #region Public things

        public UePlane ActualPlane { get { return mActualPlane; } }

        public UeSceneGraph ActualSceneGraph
        { get { return mActualPlane.SceneGraph; } }

        public Vector2 ViewportPosition
        {
            get { return mViewportPosition; }
            set { mViewportPosition = value; }
        }

        #region Physics diagnostic methods
        
        public bool PhysicsDiagnostics
        {
            get { return mEnabledPhysicsDiagnostics; }
            set {
                mEnabledPhysicsDiagnostics = value;
                foreach (KeyValuePair<int, UePlane> p in mPlanes) {
                    p.Value.PhysicsSystem.DebugDraw = value;
                }
            }
        }
        public bool CCDEnabled
        {
            get { return mCCDEnabled; }
            set
            {
                mCCDEnabled = value;
                foreach (KeyValuePair<int, UePlane> p in mPlanes)
                {
                    p.Value.PhysicsSystem.SetCCD(value);
                }
            }
        }

        public Vector2 Gravity
        {
            get { return mGravity; }
            set { mGravity = value;
                // Indexes mPlanes by key, which works because the keys run from 0 to
                // mPlanesCount-1.
                for (int i = 0; i < mPlanesCount; i++)
                {
                    mPlanes[i].PhysicsSystem.SetGravity(value);
                }
            }

        }

        #endregion

        public Vector2 RenderTargetDimensions
        { get { return mRendertargetDimensions; } }
        

        #endregion

        #region Internal "Constructors"




        internal UeSceneManager(Point extendedViewportDim, int numberOfLayers) {
            mPlanes = new SortedList<int, UePlane>(MAX_PLANES);
            mPlanesTextures = new RenderTarget2D[MAX_PLANES];
            mGraphicsDevice = UnleashedEngine.Instance.GetGraphicsDevice();


            // Calculate an initial offset to center the screen
            mRendertargetDimensions = UnleashedEngine.Instance.ViewportManager.CalculateRealExtendedViewportDimensions(extendedViewportDim);
           
            CreateNewPlane(numberOfLayers);

            // Set the initial position of the scene manager
            mViewportPosition.X -= (mRendertargetDimensions.X * 0.5f) - (UnleashedEngine.Instance.GetVirtualResolution().X * 0.5f);
            mViewportPosition.Y -= (mRendertargetDimensions.Y * 0.5f) - (UnleashedEngine.Instance.GetVirtualResolution().Y * 0.5f);

        }



        public UePlane CreateNewPlane(int numberOfLayers) {

            // Once five planes exist, the next call throws OverflowException before any target or
            // plane is created.
            if (mPlanesCount >= 5) {
                throw new System.OverflowException("You've reached the maximum number of planes accepted by UeEngine");
            }

            // The target is sized to the extended viewport computed in the constructor and has no
            // depth buffer.
            mPlanesTextures[mPlanesCount++] = new RenderTarget2D(mGraphicsDevice, (int)mRendertargetDimensions.X, (int)mRendertargetDimensions.Y, false, SurfaceFormat.Color, DepthFormat.None);

            UePlane plane = new UePlane(mPlanesOrderCounter, numberOfLayers);
            mPlanes.Add(mPlanesOrderCounter, plane);
            mPlanesOrderCounter++;
            // The new plane becomes current, so nodes created afterwards with addToSceneGraph join
            // it.
            mActualPlane = plane;

            // Copies the current diagnostics, CCD and gravity settings so the new plane matches
            // the existing ones.
            plane.PhysicsSystem.DebugDraw = mEnabledPhysicsDiagnostics;
            plane.PhysicsSystem.SetCCD(mCCDEnabled);
            plane.PhysicsSystem.SetGravity(mGravity);


            return plane;
        }

        #endregion

        #region Internal methods

        public void MoveViewport(int offsetX, int offsetY) {
            // Clamps into [virtualWidth - targetWidth, 0]; with 800 and 1200 that is [-400, 0], so
            // the viewport never shows anything outside the extended target.
            mViewportPosition.X = MathHelper.Clamp(mViewportPosition.X + offsetX, UnleashedEngine.Instance.GetVirtualResolution().X - mRendertargetDimensions.X, 0);
            mViewportPosition.Y = MathHelper.Clamp(mViewportPosition.Y + offsetY, UnleashedEngine.Instance.GetVirtualResolution().Y - mRendertargetDimensions.Y, 0);
        }

        public void DumpPlanes()
        {
            for (int i = 0; i < mPlanes.Count; i++)
            {
                if (mPlanes[i] != null){
                    mPlanes[i].Dump();
                }
            }
        }

        #endregion

        #region Internals
        internal void Update(GameTime gameTime)
        {
            for (int i = 0; i < mPlanes.Count; i++)
            {
                mPlanes[i].Update(gameTime);
            }
        }

        internal void Draw(GameTime gameTime, RenderTarget2D renderTarget) {

            for (int i = 0; i < mPlanes.Count; i++) {
                mGraphicsDevice.SetRenderTarget(mPlanesTextures[i]);
                UePlane p = mPlanes[i];
                // Clearing to transparent keeps uncovered pixels see-through when the targets are
                // layered in DrawPlanes.
                mGraphicsDevice.Clear(Color.Transparent);          
                p.Draw(gameTime);
            }
            mGraphicsDevice.SetRenderTarget(renderTarget); ;
            // The caller's target is cleared to black beneath the composited planes.
            mGraphicsDevice.Clear(Color.Black);

            DrawPlanes(gameTime);
              

        }

        private void DrawPlanes(GameTime gameTime)
        {
            // The cast throws InvalidCastException if the engine's sprite batch is not an
            // AlignedSpriteBatch.
            AlignedSpriteBatch spriteBatch = (AlignedSpriteBatch)UnleashedEngine.Instance.GetSpriteBatch();

            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
            // Targets are submitted from the last plane down to plane 0, all at layer depth 0 and
            // drawn unscaled at ViewportPosition.
            for (int i = mPlanesCount - 1; i >= 0; i--)
            {
                spriteBatch.Draw(mPlanesTextures[i], mViewportPosition, null, Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
            }
            spriteBatch.End();

        }

        public void SaveStateAndChangePlane(UePlane plane) {
            // Only one plane is remembered, so a second call before RestoreState overwrites it;
            // RestoreState without a prior save sets ActualPlane to null.
            mSavedPlane = mActualPlane;
            mActualPlane = plane;
        }

        public void RestoreState() {
            mActualPlane = mSavedPlane;
        }

        #endregion
    }
}
