/*
 * Shows an error screen for a given exception as a standalone XNA Game. The constructor sets a
 * 1280x720 back buffer and the content root, LoadContent creates the sprite batch and loads the
 * font, and Draw writes an apology, a contact line, exit instructions and the exception text at
 * fixed vertical offsets from the title-safe corner. Update exits the game when Escape or gamepad
 * B is released, comparing each frame's input against the state saved on the previous frame.
 */
using System;
using System.IO.IsolatedStorage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;

namespace UnleashedEngine2D.Exceptions
{
    public class ExceptionGame : Game
    {
        private readonly Exception exception;
        private SpriteBatch batch;
        private SpriteFont font;

        /// <summary>
        /// These are captured when the object is created, so the first Update compares against
        /// input from construction time; a key already held then and released later still counts as
        /// a release.
        /// </summary>
        private GamePadState mGamePadPrevState = GamePad.GetState(PlayerIndex.One);
        private KeyboardState mKeyboardPrevState = Keyboard.GetState();

        public ExceptionGame(Exception e)
        {
            // The manager attaches itself to this Game when it is constructed, so keeping it only
            // in a local is enough for the 1280x720 size to apply.
            var graphicsmanager = new GraphicsDeviceManager(this)
                                      {
                                          PreferredBackBufferWidth = 1280,
                                          PreferredBackBufferHeight = 720
                                      };

            exception = e;
            Content.RootDirectory = "Content";
        }

        protected override void Initialize()
        {
            base.Initialize();
        }

        private bool? isSendMessageAllowed = null;
        private PlayerIndex? controllingPlayer = null;
        private const string gamerTag = "PlayerOne";
        private const string email = "support@studio.example";

        protected override void LoadContent()
        {
            batch = new SpriteBatch(GraphicsDevice);
            // The path is relative to the "Content" root set in the constructor; the font must be
            // loaded before the first Draw uses it.
            font = Content.Load<SpriteFont>("UeFonts\\font");
        }

        protected override void Update(GameTime gameTime)
        {
            GamePadState gamePadState = GamePad.GetState(PlayerIndex.One);
            KeyboardState keyboardState = Keyboard.GetState();

            // Exit fires on the release edge (down last frame, up this frame), not on the press,
            // so holding the button does nothing until it is let go.
            if ((mGamePadPrevState.IsButtonDown(Buttons.B) && gamePadState.IsButtonUp(Buttons.B))
                || (mKeyboardPrevState.IsKeyDown(Keys.Escape) && keyboardState.IsKeyUp(Keys.Escape)))
            {
                Exit();
            }

            // The current states are saved after the check, so the next Update can detect a
            // release against them.
            mGamePadPrevState = gamePadState;
            mKeyboardPrevState = keyboardState;
            base.Update(gameTime);
        }

        private bool IsSendMessageAllowed(PlayerIndex theControllingPlayer)
        {
            isSendMessageAllowed = false;
            return isSendMessageAllowed.Value;
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);

            Vector2 position;
            // Text is anchored to the top-left of the title-safe area, and every later line is
            // offset from this point.
            position = new Vector2(GraphicsDevice.Viewport.TitleSafeArea.X,
                                   GraphicsDevice.Viewport.TitleSafeArea.Y);
            batch.Begin();

            batch.DrawString(font, "The game encountered an unexpected error and had " + Environment.NewLine +
                                   "to shut down. We are sorry for the inconvenience.", position, Color.White);
            batch.DrawString(font, "You can send information about this error message " + Environment.NewLine +
                                   "to " + email, position + new Vector2(0, 70), Color.White);
            batch.DrawString(font, "Press Esc or B on your controller to Exit", position + new Vector2(0, 150),
                             Color.White);
            // The exception text goes at y+220, below the 70 and 150 offsets used for the earlier
            // lines; ToString includes the type, message and stack trace.
            batch.DrawString(font, exception.ToString(), position + new Vector2(0, 220), Color.White);
            batch.End();

            base.Draw(gameTime);
        }
    }
}
