using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace UnleashedEngine2D.ScreenManager
{

    /// <summary>
    /// BackgroundScreen is a Screen that is used inside Overlay PopUps, which requires
    /// a gray background for not making the game playable in the screens that are below.
    /// It is similar to <see cref="UeMenuBackgroundScreen"/>.
    /// </summary>
    public class UeBackgroundScreen : UeGameScreen
    {
        private Texture2D mBackgroundTexture;
        private string mTextureName;
        private Point mRenderTargetDimensions;
        private int mOffsetY;
        

        protected bool mWasMouseReleased;

        /// <summary>
        /// Constructs a new Menu Background Screen.
        /// </summary>
        /// <param name="textureName">The background texture name.</param>
        public UeBackgroundScreen(string textureName)
        {
            // Both constructors use the same half-second fades. Without a texture name, the
            // engine's shared menu texture is loaded.
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
            mTextureName = textureName;
        }

        /// <summary>
        /// Constructs a new Menu Background Screen.
        /// </summary>
        public UeBackgroundScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        /// <summary>
        /// Load graphics content for the game screen.
        /// </summary>
        public override void LoadContent()
        {
            if (mTextureName == null)
                mBackgroundTexture = UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>("menuBackgroundTexture");
            else
                mBackgroundTexture = UnleashedEngine.Instance.GetDebugContentManager().Load<Texture2D>(mTextureName);

            CalculateSizes();
            // Subscribes on every load, and UnloadContent does not unsubscribe.
            UnleashedEngine.Instance.OnResolutionChanged += OnResolutionChanged;
        }

        private void OnResolutionChanged(object o, EventArgs e)
        {
            CalculateSizes();
        }

        private void CalculateSizes()
        {
            mRenderTargetDimensions = new Point((int)UnleashedEngine.Instance.GetSceneManager().RenderTargetDimensions.X, (int)UnleashedEngine.Instance.GetSceneManager().RenderTargetDimensions.Y);
            // Centres the render target vertically in the virtual resolution. For example, a 720
            // virtual height with a 600 target gives a 60 offset.
            mOffsetY = (ScreenManager.VirutalResolution.Y - mRenderTargetDimensions.Y) / 2;
        }


        /// <summary>
        /// Unload graphics content used by the game screen.
        /// </summary>
        public override void UnloadContent()
        {
        }

        /// <summary>
        /// Updates the Screen state. It is similar to <see cref="UeEverythingUpdateScreen"/>
        /// in that it still updates even if it doesn't have the focus.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Always passes false for covered, so the background keeps its transition state even
            // beneath other screens.
            base.Update(gameTime, otherScreenHasFocus, false);
        }

        /// <summary>
        /// Handles input for the Screen, it records whether the left mouse button has been released.
        /// </summary>
        public override void HandleInput(UeInputState input)
        {
            base.HandleInput(input);

            // Latches: once a release is seen, the flag stays true.
            if (!mWasMouseReleased)
                mWasMouseReleased = input.IsLeftMouseButtonReleased();
        }

        /// <summary>
        /// Draws the Background.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            var renderArea = new Rectangle(0,mOffsetY,mRenderTargetDimensions.X,mRenderTargetDimensions.Y);
            spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, UeScreenManager.ResolutionTransformation); 
            spriteBatch.Draw(mBackgroundTexture, renderArea,
                             new Color(TransitionAlpha, TransitionAlpha, TransitionAlpha));
            spriteBatch.End();

        }

        /// <summary>
        /// Writes the texture name first on its own line. Deserialize reads it back in the same
        /// order before the base data. A null name is written as an empty line.
        /// </summary>
        public override void Serialize(System.IO.Stream stream)
        {
            var writer = new System.IO.StreamWriter(stream);

            writer.Write(mTextureName + "\n");
            writer.Flush();

            base.Serialize(stream);
        }

        public override void Deserialize(System.IO.Stream stream, bool insideActivationDeserialize)
        {
            var reader = new System.IO.StreamReader(new System.IO.MemoryStream(ReadLineBytes(stream)));

            mTextureName = reader.ReadLine();

            base.Deserialize(stream, insideActivationDeserialize);
        }

        private static byte[] ReadLineBytes(System.IO.Stream stream)
        {
            var bytes = new System.IO.MemoryStream();
            int b;
            while ((b = stream.ReadByte()) != -1 && b != '\n')
                bytes.WriteByte((byte)b);
            return bytes.ToArray();
        }
    }

}
