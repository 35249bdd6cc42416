/*
 * Hosts a private plane with its own orthographic camera sized to the back buffer. Callers add
 * scene objects to that plane by temporarily switching the scene manager onto it, and Draw paints
 * a set of render targets into a design rectangle. Initialize must run before the add pair, Update
 * or Draw, because all of them use the inner plane it creates.
 */
namespace UnleashedEngine2D.GameScene.MultiplePlaneSystem
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using UnleashedEngine2D.Cameras;

    public class UeContainer
    {
        public int NumberOfLayers = 1;
        public Rectangle DesignArea;

        internal float Rotation = 0f;

        private UePlane mInnerPlane;

        public UeContainer()
        {
        }

        /// <summary>
        /// Saves the scene manager's state, switches it to the inner plane and returns that plane's
        /// current layer. Each call needs a matching EndAddingSceneObjects, which restores the
        /// previous plane.
        /// </summary>
        public UeLayer2D BeginAddingSceneObjects()
        {
            UnleashedEngine.Instance.GetSceneManager().SaveStateAndChangePlane(mInnerPlane);
            return UnleashedEngine.Instance.GetSceneManager().ActualPlane.GetActualLayer();
        }

        public void EndAddingSceneObjects()
        {
            UnleashedEngine.Instance.GetSceneManager().RestoreState();
        }

        internal void Initialize()
        {
            mInnerPlane = new UePlane(0, this.NumberOfLayers);
            mInnerPlane.SetSceneCamera(
                new OrthographicCamera(
                    "strid",
                    UnleashedEngine.Instance.GetGraphicsDevice().PresentationParameters.BackBufferWidth,
                    UnleashedEngine.Instance.GetGraphicsDevice().PresentationParameters.BackBufferHeight,
                    0.1f,
                    200f,
                    Vector3.Zero,
                    Vector3.Zero));
        }

        internal void Update(GameTime gameTime)
        {
            mInnerPlane.Update(gameTime);
        }

        /// <summary>
        /// Clears to white and has the inner plane draw through CleanDraw. It then stretches each
        /// non-null render target into DesignArea, rotated by Rotation about the texture's top-left
        /// corner. Null slots in the array are skipped.
        /// </summary>
        internal void Draw(SpriteBatch spriteBatch, RenderTarget2D[] rtToDraw, GameTime gameTime)
        {
            UnleashedEngine.Instance.GetGraphicsDevice().Clear(Color.White);
            mInnerPlane.CleanDraw(gameTime);

            spriteBatch.Begin();
            for (int i = 0; i < rtToDraw.Length; i++)
            {
                if (rtToDraw[i] != null)
                {
                    spriteBatch.Draw((Texture2D)rtToDraw[i], this.DesignArea, null, Color.White, this.Rotation, Vector2.Zero, SpriteEffects.None, 1f);
                }
            }
            spriteBatch.End();
        }
    }
}
