using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;

namespace UnleashedEngine2D.ScreenManager
{
    public enum ScreenState
    {
        TransitionOn,
        Active,
        TransitionOff,
        Hidden,
    }

    /// <summary>
    /// A layer of the screen manager: a menu, the gameplay, a popup. It fades on when added and
    /// off when it exits, and is removed from the manager once it has faded off.
    /// </summary>
    public abstract class UeGameScreen
    {
        private float mTransitionPosition = 1;
        private bool mOtherScreenHasFocus;

        public bool IsPopup { get; protected set; }

        public TimeSpan TransitionOnTime { get; protected set; }

        public TimeSpan TransitionOffTime { get; protected set; }

        /// <summary>
        /// 0 when fully on, 1 when fully off.
        /// </summary>
        public float TransitionPosition
        {
            get { return mTransitionPosition; }
            protected set { mTransitionPosition = value; }
        }

        public float TransitionAlpha
        {
            get { return 1f - mTransitionPosition; }
        }

        public ScreenState ScreenState { get; protected set; }

        public bool IsExiting { get; protected internal set; }

        public bool IsSerializable { get; protected set; }

        public bool IsActive
        {
            get
            {
                return !mOtherScreenHasFocus &&
                       (ScreenState == ScreenState.TransitionOn || ScreenState == ScreenState.Active);
            }
        }

        public UeScreenManager ScreenManager { get; internal set; }

        public PlayerIndex? ControllingPlayer { get; internal set; }

        public GestureType EnabledGestures { get; protected set; }

        protected UeGameScreen()
        {
            IsSerializable = true;
            ScreenState = ScreenState.TransitionOn;
        }

        public virtual void LoadContent() { }

        public virtual void UnloadContent() { }

        /// <summary>
        /// Runs every frame, whether or not the screen has focus, and moves the transition.
        /// </summary>
        public virtual void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            mOtherScreenHasFocus = otherScreenHasFocus;

            if (IsExiting)
            {
                ScreenState = ScreenState.TransitionOff;
                if (!UpdateTransition(gameTime, TransitionOffTime, 1))
                    ScreenManager.RemoveScreen(this);
            }
            else if (coveredByOtherScreen)
            {
                ScreenState = UpdateTransition(gameTime, TransitionOffTime, 1) ? ScreenState.TransitionOff : ScreenState.Hidden;
            }
            else
            {
                ScreenState = UpdateTransition(gameTime, TransitionOnTime, -1) ? ScreenState.TransitionOn : ScreenState.Active;
            }
        }

        /// <summary>
        /// Moves the transition position one frame's worth; false once it has reached its end.
        /// </summary>
        private bool UpdateTransition(GameTime gameTime, TimeSpan time, int direction)
        {
            float delta = time == TimeSpan.Zero ? 1 : (float)(gameTime.ElapsedGameTime.TotalMilliseconds / time.TotalMilliseconds);
            mTransitionPosition += delta * direction;
            if ((direction < 0 && mTransitionPosition <= 0) || (direction > 0 && mTransitionPosition >= 1))
            {
                mTransitionPosition = MathHelper.Clamp(mTransitionPosition, 0, 1);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only called on the screen that has focus.
        /// </summary>
        public virtual void HandleInput(UeInputState input) { }

        public virtual void Draw(GameTime gameTime) { }

        /// <summary>
        /// Fades the screen off and then removes it; a screen with no off transition goes at once.
        /// </summary>
        public virtual void ExitScreen()
        {
            if (TransitionOffTime == TimeSpan.Zero)
                ScreenManager.RemoveScreen(this);
            else
                IsExiting = true;
        }

        public virtual void Serialize(Stream stream) { }

        public virtual void Deserialize(Stream stream, bool insideActivationDeserialize) { }
    }

    public class PlayerIndexEventArgs : EventArgs
    {
        public PlayerIndexEventArgs(PlayerIndex playerIndex)
        {
            PlayerIndex = playerIndex;
        }

        public PlayerIndex PlayerIndex { get; private set; }
    }
}
