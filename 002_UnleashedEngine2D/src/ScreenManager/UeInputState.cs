/*
 * Keeps two snapshots of each device so queries can detect edges. Update copies current into last,
 * then polls the keyboard, four gamepads and the mouse. The press queries need a key or button
 * down now and up last frame, so each press is reported for exactly one frame. Update must run
 * once a frame before any screen reads input, since a second call would erase the edge. The menu
 * helpers combine fixed keys and buttons over the two primitive press checks.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace UnleashedEngine2D.ScreenManager
{
    /// <summary>
    /// Current and previous keyboard, gamepad and mouse states, read once a frame by the screen
    /// manager. Keyboard and gamepad states are indexed by PlayerIndex; a null controlling player
    /// accepts input from any of them.
    /// </summary>
    public class UeInputState
    {
        /// <summary>
        /// Sizes every per-player array; (int)PlayerIndex One to Four index it as 0 to 3.
        /// </summary>
        public const int MaxInputs = 4;

        public readonly KeyboardState[] CurrentKeyboardStates = new KeyboardState[MaxInputs];
        public readonly GamePadState[] CurrentGamePadStates = new GamePadState[MaxInputs];
        public readonly KeyboardState[] LastKeyboardStates = new KeyboardState[MaxInputs];
        public readonly GamePadState[] LastGamePadStates = new GamePadState[MaxInputs];
        public MouseState CurrentMouseState;
        public MouseState LastMouseState;

        public void Update(GameTime gameTime)
        {
            for (int i = 0; i < MaxInputs; i++)
            {
                // The states are structs, so these copies are snapshots; copying before polling is
                // what keeps last and current one frame apart.
                LastKeyboardStates[i] = CurrentKeyboardStates[i];
                LastGamePadStates[i] = CurrentGamePadStates[i];
                // XNA kept one keyboard per player; on the desktop they all read the same one.
                CurrentKeyboardStates[i] = Keyboard.GetState();
                CurrentGamePadStates[i] = GamePad.GetState((PlayerIndex)i);
            }
            LastMouseState = CurrentMouseState;
            CurrentMouseState = Mouse.GetState();
        }

        /// <summary>
        /// With a player given, checks that slot only and reports it. With null, tries One to Four
        /// in order and stops at the first hit; if none matches, the out value is left as Four. As
        /// every keyboard slot holds the same state, a key press found this way always reports One.
        /// </summary>
        public bool IsNewKeyPress(Keys key, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            if (controllingPlayer.HasValue)
            {
                playerIndex = controllingPlayer.Value;
                int i = (int)playerIndex;
                return CurrentKeyboardStates[i].IsKeyDown(key) && LastKeyboardStates[i].IsKeyUp(key);
            }
            return IsNewKeyPress(key, PlayerIndex.One, out playerIndex) ||
                   IsNewKeyPress(key, PlayerIndex.Two, out playerIndex) ||
                   IsNewKeyPress(key, PlayerIndex.Three, out playerIndex) ||
                   IsNewKeyPress(key, PlayerIndex.Four, out playerIndex);
        }

        /// <summary>
        /// Same search as IsNewKeyPress, but each gamepad has its own state, so the out value names
        /// the pad that was pressed.
        /// </summary>
        public bool IsNewButtonPress(Buttons button, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            if (controllingPlayer.HasValue)
            {
                playerIndex = controllingPlayer.Value;
                int i = (int)playerIndex;
                return CurrentGamePadStates[i].IsButtonDown(button) && LastGamePadStates[i].IsButtonUp(button);
            }
            return IsNewButtonPress(button, PlayerIndex.One, out playerIndex) ||
                   IsNewButtonPress(button, PlayerIndex.Two, out playerIndex) ||
                   IsNewButtonPress(button, PlayerIndex.Three, out playerIndex) ||
                   IsNewButtonPress(button, PlayerIndex.Four, out playerIndex);
        }

        /// <summary>
        /// Tries Space, Enter, A, then Start; the out value comes from the first that matched.
        /// </summary>
        public bool IsMenuSelect(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return IsNewKeyPress(Keys.Space, controllingPlayer, out playerIndex) ||
                   IsNewKeyPress(Keys.Enter, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.A, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.Start, controllingPlayer, out playerIndex);
        }

        /// <summary>
        /// Tries Escape, B, then Back; as with IsMenuSelect, the out value names the first match.
        /// </summary>
        public bool IsMenuCancel(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return IsNewKeyPress(Keys.Escape, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.B, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.Back, controllingPlayer, out playerIndex);
        }

        /// <summary>
        /// Turning off the arrow keys leaves the D-pad and left thumbstick working.
        /// </summary>
        public bool IsMenuUp(PlayerIndex? controllingPlayer, bool useArrowKeys = true)
        {
            PlayerIndex playerIndex;
            return (useArrowKeys && IsNewKeyPress(Keys.Up, controllingPlayer, out playerIndex)) ||
                   IsNewButtonPress(Buttons.DPadUp, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.LeftThumbstickUp, controllingPlayer, out playerIndex);
        }

        public bool IsMenuDown(PlayerIndex? controllingPlayer, bool useArrowKeys = true)
        {
            PlayerIndex playerIndex;
            return (useArrowKeys && IsNewKeyPress(Keys.Down, controllingPlayer, out playerIndex)) ||
                   IsNewButtonPress(Buttons.DPadDown, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.LeftThumbstickDown, controllingPlayer, out playerIndex);
        }

        /// <summary>
        /// No switch for the arrow keys here, unlike Up and Down.
        /// </summary>
        public bool IsMenuLeft(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;
            return IsNewKeyPress(Keys.Left, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.DPadLeft, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.LeftThumbstickLeft, controllingPlayer, out playerIndex);
        }

        public bool IsMenuRight(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;
            return IsNewKeyPress(Keys.Right, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.DPadRight, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.LeftThumbstickRight, controllingPlayer, out playerIndex);
        }

        /// <summary>
        /// True on the frame the left button goes down.
        /// </summary>
        public bool IsLeftMouseButtonPressed()
        {
            // Both states must differ, so holding the button yields true for one frame only.
            return CurrentMouseState.LeftButton == ButtonState.Pressed && LastMouseState.LeftButton == ButtonState.Released;
        }

        /// <summary>
        /// True while the left button is up.
        /// </summary>
        public bool IsLeftMouseButtonReleased()
        {
            return CurrentMouseState.LeftButton == ButtonState.Released;
        }

        public bool DidMouseMove()
        {
            // Only the pointer position counts; a wheel turn or a button change alone is not
            // movement.
            return CurrentMouseState.X != LastMouseState.X || CurrentMouseState.Y != LastMouseState.Y;
        }

        /// <summary>
        /// The mouse position in virtual-resolution coordinates: the window position taken into
        /// the container's design area, where the frame is drawn.
        /// </summary>
        public Point GetMousePosition()
        {
            Rectangle area = UnleashedEngine.Instance.Container.DesignArea;
            Point virtualResolution = UnleashedEngine.Instance.GetVirtualResolution();
            // Integer maths, multiplying before dividing: design area (160,0,1600,900), virtual
            // 1920x1080 and mouse (960,450) give (960,540). Points outside the area map below zero
            // or past the virtual size, and a zero-sized area throws DivideByZeroException.
            return new Point((CurrentMouseState.X - area.X) * virtualResolution.X / area.Width,
                             (CurrentMouseState.Y - area.Y) * virtualResolution.Y / area.Height);
        }

        /// <summary>
        /// How far the wheel turned since the last frame: negative towards the user.
        /// </summary>
        public int GetMouseWheelValue()
        {
            // A wheel at 240 last frame and 120 now gives -120.
            return CurrentMouseState.ScrollWheelValue - LastMouseState.ScrollWheelValue;
        }
    }
}
