using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using System;
using System.Collections.Generic;
using UnleashedEngine2D.Helpers;
using Microsoft.Xna.Framework.Content;

namespace UnleashedEngine2D.ScreenManager
{
    /// <summary>
    /// Keeps screens in a list whose last entry is the topmost. Update walks it from top to bottom,
    /// so only the first visible screen gets input. Draw walks it from bottom to top, so the
    /// topmost screen is painted last.
    /// </summary>
    public class UeScreenManager : DrawableGameComponent
    {
        #region Fields

        private const string ScreenNamesTag = "ScreenNamesTag";
        private const string ScreensTag = "ScreenTag";

        private Texture2D blankTexture;
        private SpriteFont font;

        private bool isInitialized;

        private AlignedSpriteBatch spriteBatch;

        private bool traceEnabled;

        private Point mScreenResolution;
        private Point mVirtualResolution;


        #endregion Fields

        #region Properties

        public AlignedSpriteBatch SpriteBatch
        {
            get { return spriteBatch; }
        }

        public SpriteFont Font
        {
            get { return font; }
        }

        public bool TraceEnabled
        {
            get { return traceEnabled; }
            set { traceEnabled = value; }
        }

        public Point ScreenResolution
        {
            get { return mScreenResolution; }
            set { mScreenResolution = value; }
        }

        public Point VirutalResolution
        {
            get { return mVirtualResolution; }
            set { mVirtualResolution = value; }
        }

        private readonly UeInputState input = new UeInputState();

        private readonly List<UeGameScreen> screens =
            new List<UeGameScreen>();

        private readonly List<UeGameScreen> screensToUpdate =
            new List<UeGameScreen>();

        #endregion Properties

        #region Initialization

        /// <summary>
        /// Constructs a new screen manager component.
        /// </summary>
        public UeScreenManager(Game game) : base(game) { }

        string mFontName;
        public UeScreenManager(Game game, String fontName) : base(game)
        {
            mFontName = fontName;
        }
        /// <summary>
        /// Initializes the screen manager component.
        /// </summary>
        public override void Initialize()
        {
            // Screens added before this point get their content from the LoadContent loop. After
            // isInitialized is set, AddScreen loads content itself.
            base.Initialize();
            GraphicsInitialization();

            ResolutionTransformation = Matrix.Identity;

            isInitialized = true;
        }

        public void GraphicsInitialization()
        {
            mScreenResolution = UnleashedEngine.Instance.GetScreenResolution();
            mVirtualResolution = UnleashedEngine.Instance.GetVirtualResolution();
            // The cast applies only to the numerator, which makes this float division. Example: a
            // 1280x800 screen with a 640x400 virtual size gives (2, 2) here and (0.5, 0.5) below.
            // A zero component gives Infinity rather than an exception.
            RealVirtualResolutionRatio = new Vector2((float)mScreenResolution.X / mVirtualResolution.X, (float)mScreenResolution.Y / mVirtualResolution.Y);
            VirtualRealResolutionRatio = new Vector2((float)mVirtualResolution.X / mScreenResolution.X, (float)mVirtualResolution.Y / mScreenResolution.Y);
        }


        /// <summary>
        /// This hides base.Game. It is null when the running game is not an UnleashedGame.
        /// </summary>
        internal UnleashedGame Game
        {
            get { return base.Game as UnleashedGame; }
        }

       

        /// <summary>
        /// Load your graphics content.
        /// </summary>
        protected override void LoadContent()
        {
            spriteBatch = UnleashedEngine.Instance.GetSpriteBatch();

            // With no font name, this falls back to the shared "menuFont" resource. A named font
            // is loaded through the debug content manager instead.
            if (mFontName != null)
            {
                ContentManager content = UnleashedEngine.Instance.GetDebugContentManager();
                font = content.Load<SpriteFont>(mFontName);
                
            }
            else
            {
                font = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteFont>("menuFont");
            }
            blankTexture = UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>("blankTexture");

            foreach (UeGameScreen screen in screens)
                screen.LoadContent();
        }


        /// <summary>
        /// Unload your graphics content.
        /// </summary>
        protected override void UnloadContent()
        {
            foreach (UeGameScreen screen in screens)
                screen.UnloadContent();
        }

        #endregion Initialization

        #region Update and Draw

        /// <summary>
        /// Allows each screen to run logic.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            input.Update(gameTime);

            // Updating works on a copy, so screens can add or remove screens during their own
            // Update without breaking the loop. A screen added here is not in the copy, so it
            // first updates next frame.
            screensToUpdate.Clear();

            foreach (UeGameScreen screen in screens)
                screensToUpdate.Add(screen);

            // While the window is inactive, every screen is told another screen has focus, so none
            // receives input.
            bool otherScreenHasFocus = !base.Game.IsActive;
            bool coveredByOtherScreen = false;

            // Loop as long as there are screens waiting to be updated.
            while (screensToUpdate.Count > 0)
            {
                // Pop the topmost screen off the waiting list.
                UeGameScreen screen = screensToUpdate[screensToUpdate.Count - 1];

                // The screen is taken off the list before its Update runs. RemoveScreen also
                // prunes this list, so a screen removed during this frame is skipped.
                screensToUpdate.RemoveAt(screensToUpdate.Count - 1);

                // Update the screen.
                screen.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

                // Hidden screens neither take input nor cover the screens beneath them.
                if (screen.ScreenState == ScreenState.TransitionOn ||
                    screen.ScreenState == ScreenState.TransitionOff ||
                    screen.ScreenState == ScreenState.Active)
                {
                    // If this is the first active screen we came across,
                    // give it a chance to handle input.
                    if (!otherScreenHasFocus)
                    {
                        // Only the topmost visible screen handles input, at most once per frame.
                        screen.HandleInput(input);

                        otherScreenHasFocus = true;
                    }

                    // If this is an active non-popup, inform any subsequent
                    // screens that they are covered by it.
                    if (!screen.IsPopup)
                        coveredByOtherScreen = true;
                }

                
            }
            if (traceEnabled)
                TraceScreens();
        }


        void TraceScreens()
        {
            List<string> screenNames = new List<string>();

            foreach (UeGameScreen screen in screens)
                screenNames.Add(screen.GetType().Name);
        }

        /// <summary>
        /// Tells each screen to draw itself.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // List order is draw order: index 0 is drawn first and ends up underneath.
            foreach (UeGameScreen screen in screens)
            {
                screen.Draw(gameTime);
            }
        }


        #endregion

        #region Public Methods

        /// <summary>
        /// Adds a new screen to the screen manager.
        /// </summary>
        public void AddScreen(UeGameScreen screen, PlayerIndex? controllingPlayer)
        {
            screen.ControllingPlayer = controllingPlayer;
            screen.ScreenManager = this;
            // This is reset so that a screen added again is not treated as still exiting.
            screen.IsExiting = false;

            // If we have a graphics device, tell the screen to load content.
            if (isInitialized)
            {
                // Before initialization, LoadContent loads content for every listed screen
                // instead.
                screen.LoadContent();
            }

            screens.Add(screen);

            // update the TouchPanel to respond to gestures this screen is interested in
            TouchPanel.EnabledGestures = screen.EnabledGestures;
        }


        /// <summary>
        /// Removes a screen from the screen manager. You should normally
        /// use GameScreen.ExitScreen instead of calling this directly, so
        /// the screen can gradually transition off rather than just being
        /// instantly removed.
        /// </summary>
        public void RemoveScreen(UeGameScreen screen)
        {
            // Both removals do nothing if the screen is absent. After the last screen is removed,
            // the enabled gestures stay as they were.
            screens.Remove(screen);
            screensToUpdate.Remove(screen);

            // if there is a screen still in the manager, update TouchPanel
            // to respond to gestures that screen is interested in.
            if (screens.Count > 0)
            {
                TouchPanel.EnabledGestures = screens[screens.Count - 1].EnabledGestures;
            }
        }




        /// <summary>
        /// Expose an array holding all the screens. We return a copy rather
        /// than the real master list, because screens should only ever be added
        /// or removed using the AddScreen and RemoveScreen methods.
        /// </summary>
        public UeGameScreen[] GetScreens()
        {
            // A fresh array is returned on every call, so changing it does not touch the manager's
            // list.
            return screens.ToArray();
        }

        /// <summary>
        /// Helper draws a translucent black fullscreen sprite, used for fading
        /// screens in and out, and for darkening the background behind popups.
        /// </summary>
        public void FadeBackBufferToBlack(float alpha)
        {
            // The rectangle below is in virtual coordinates and is drawn through the shared static
            // ResolutionTransformation.
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, null, null, ResolutionTransformation);

            // Color.Black * alpha scales every channel: 0 draws nothing and 1 draws solid black.
            spriteBatch.Draw(blankTexture,
                             new Rectangle(0, 0, mVirtualResolution.X, mVirtualResolution.Y),
                             Color.Black * alpha);

            spriteBatch.End();

            // Restore the GraphicsDevice blend state
            GraphicsDevice.BlendState = BlendState.Opaque;
        }


        /// <summary>
        /// Checks whether the screen to go is of the given type
        /// </summary>
        public bool Contains(Type type)
        {
            foreach (UeGameScreen screen in screens)
            {
                // This is an exact type match, so a subclass of the given type does not count.
                if (screen.GetType() == type)
                    return true;
            }

            return false;
        }


        /// <summary>
        /// These are static, so every manager instance shares them. GraphicsInitialization sets the
        /// two ratios, and Initialize resets the matrix to identity.
        /// </summary>
        public static Matrix ResolutionTransformation = Matrix.Identity;
        public static Vector2 VirtualRealResolutionRatio = Vector2.One;
        public static Vector2 RealVirtualResolutionRatio = Vector2.One;

        #endregion

    }
}
