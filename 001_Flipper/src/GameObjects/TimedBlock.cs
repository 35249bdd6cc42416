#region

using System;
using System.Xml;
using System.Xml.Linq;
using Flipper.LevelLoading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using UnleashedEngine2D;
using UnleashedEngine2D.Components;
using UnleashedEngine2D.GameScene.MultiplePlaneSystem;
using UnleashedEngine2D.GameScene.Scene2D;
using UnleashedEngine2D.Physics.PhsicsWrapper;

#endregion

namespace Flipper.GameObjects
{
    /// <summary>
    /// Game Object TimedBlock used for room 12
    /// </summary>
    public class TimedBlock : CollidableGameObject, IWalkablePlatform
    {
        #region Fields

        private static readonly SpriteSheet TimedBlockIdleSpriteSheet =
                UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("TimedBlock-Idle");

        private static readonly SpriteSheet TimedBlockToActiveSpriteSheet =
                UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("TimedBlock-ToActive");

        private static readonly SpriteSheet TimedBlockToInactiveSpriteSheet =
                UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("TimedBlock-ToInactive");

        private readonly float mTimeToHide = 0.2f;

        private readonly float mTimeToShow = 0.2f;

        private readonly float mTimeHidden = 1.0f;

        private readonly float mTimeVisible = 1.0f;

        // keep track of texture, so we can export this object and - if loaded in editor - show correct texture.
        private readonly string mTextureResourceName;
        private readonly State mInitialState;

        private float mCurTime;

        public UeAnimatedSprite mIdleAnimation;

        public UeAnimatedSprite mToActiveAnimation;

        public UeAnimatedSprite mToInactiveAnimation;

        /// <summary>
        /// The current state of the block
        /// </summary>
        private State mState;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TimedBlock" /> class.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="typeName">The name of the sprite sheet resource.</param>
        /// <param name="hidden">Whether the block starts hidden.</param>
        public TimedBlock(Vector2 position, string typeName, bool hidden)
                : base(
                        position,
                        UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>(typeName),
                        true,
                        null,
                        null,
                        0f,
                        Vector2.Zero,
                        ActorType.Kinematic)
        {
            // Unit X is already normalized; the angle comes out as atan(0 / 1) = 0, so the block
            // reports a flat, rightward platform.
            Vector2 _v = Vector2.UnitX;
            _v.Normalize();
            MovementDirection = _v;
            Angle = (float)Math.Atan(MovementDirection.Y / MovementDirection.X);

            mTextureResourceName = typeName;

            // Currently, this is the default / idle animation
            mIdleAnimation = AnimatedSprite;

            // Initialize the to active animation.
            mToActiveAnimation = UeAnimatedSprite.CreateSpriteSheet(TimedBlockToActiveSpriteSheet, false);
            mToActiveAnimation.Layer = m2DObject.Layer;
            mToActiveAnimation.Visible = false;
            mToActiveAnimation.CenterPivot();

            // Initialize the to inactive animation.
            mToInactiveAnimation = UeAnimatedSprite.CreateSpriteSheet(TimedBlockToInactiveSpriteSheet, false);
            mToInactiveAnimation.Layer = m2DObject.Layer;
            mToInactiveAnimation.Visible = false;
            mToInactiveAnimation.CenterPivot();
            // Hiding the sprite is driven by the end of this animation, not by the Hiding timer.
            mToInactiveAnimation.OnAnimationEnded += OnToInactiveAnimationEnded;

            mInitialState = State.Visible;

            if (hidden)
            {
                mInitialState = State.Hidden;
            }

            mState = mInitialState;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Determines whether the specified instance is enabled (root component getter)
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        public override bool Enabled
        {
            // Always reports true, whatever was last assigned; the setter only changes sprite
            // visibility.
            get
            {
                // Always renderable by default
                return true;
            }

            set
            {
                m2DObject.Visible = value;
            }
        }

        /// <summary>
        /// Gets the update order.
        /// </summary>
        /// <value>Default UpdateOrder is 0.</value>
        public override int UpdateOrder
        {
            get
            {
                return 0;
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Resets this instance of TimedBlock
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            // Reactivate the Collision
            Actor.CollisionEnabled = true;
            Actor.Enabled = true;
            Enabled = true;

            // Reset always returns to the idle animation and restarts the phase timer, so each
            // reset begins a full phase of the initial state.
            SwitchAnimation(mIdleAnimation);
            mCurTime = 0;

            // Collision is switched on above; a block that starts hidden in game has it switched
            // off again below.
            mState = mInitialState;

            // In the editor a hidden block stays visible so it can still be selected and placed;
            // in game it starts invisible.
            if (mState == State.Hidden && !GameManager.Instance.InEditor)
            {
                Enabled = false;
                SetCubeCollision(false);
            }
        }

        #endregion

        #region Methods

        private void SetCubeCollision(bool enable)
        {
            Actor.CollisionEnabled = enable;
            Actor.Enabled = enable;
        }

        private void OnToInactiveAnimationEnded(object sender, EventArgs e)
        {
            Enabled = false;
        }

        #endregion

        #region Public Events

        /// <summary>
        /// Occurs when the enabled state is changed.
        /// </summary>
        public override event EventHandler<EventArgs> EnabledChanged;

        /// <summary>
        /// Occurs when when the update order is changed.
        /// </summary>
        public override event EventHandler<EventArgs> UpdateOrderChanged;

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Updates TimedBlock.
        /// </summary>
        /// <param name="gameTime">What the name says</param>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Milliseconds is only the 0-999 component of the elapsed span, so a frame of 1.25 s
            // adds 0.25 s here; a normal frame of about 16 ms adds 0.016.
            float deltaTime = gameTime.ElapsedGameTime.Milliseconds * 0.001f;
            mCurTime += deltaTime;

            // Cycle is Hidden -> Showing -> Visible -> Hiding -> Hidden, with every phase timed
            // from zero; with the defaults one full loop takes 1.0 + 0.2 + 1.0 + 0.2 = 2.4 s.
            switch (mState)
            {
                case State.Hidden:
                    if (mCurTime >= mTimeHidden)
                    {
                        // Showing makes the sprite visible at once, but collision is switched on
                        // only when Showing ends, so the player can't stand on the block while it
                        // is fading in.
                        Enabled = true;
                        mCurTime = 0f;
                        mState = State.Showing;
                        SwitchAnimation(mToActiveAnimation);
                    }

                    break;
                case State.Showing:
                    if (mCurTime >= mTimeToShow)
                    {
                        mCurTime = 0f;
                        SetCubeCollision(true);
                        mState = State.Visible;
                        SwitchAnimation(mIdleAnimation);
                    }

                    break;
                case State.Visible:
                    if (mCurTime >= mTimeVisible)
                    {
                        mCurTime = 0f;
                        mState = State.Hiding;
                        SwitchAnimation(mToInactiveAnimation);
                    }

                    break;
                case State.Hiding:
                    if (mCurTime >= mTimeToHide)
                    {
                        mCurTime = 0f;
                        mState = State.Hidden;
                        // Collision is switched off only after the hide animation time has passed;
                        // the sprite is hidden separately by the end of the to-inactive animation.
                        SetCubeCollision(false);
                    }

                    break;
            }
        }

        /// <summary>
        /// Serialization override.
        /// </summary>
        /// <param name="objectNode">The object node.</param>
        /// <returns>true</returns>
        public override bool EditorSerialize(XmlElement objectNode)
        {
            base.EditorSerialize(objectNode);

            // The texture name is written back so that loading passes it to the constructor as the
            // sprite sheet resource.
            objectNode.SetAttribute("texture", mTextureResourceName);
            // Saves the initial state, not the current one, so a level saved mid-cycle loads with
            // the same starting phase.
            objectNode.SetAttribute("hidden", (mInitialState == State.Hidden).ToString());

            return true;
        }

        public override void SetScale(Vector2 scale)
        {
        }

        /// <summary>
        /// Instantiates a new instance of this class based on a LINQ XML element.
        /// </summary>
        /// <param name="element">The LINQ XML element.</param>
        /// <returns>A new instance.</returns>
        public static TimedBlock InstantiateFromXmlElement(XElement element)
        {
            // The position, texture and hidden attributes must all be present; a missing one
            // throws while the element is read, and bool.Parse accepts only "True" or "False" in
            // any case.
            var curTimedBlock = new TimedBlock(
                    LevelLoader.UnserializeVector2(element.Attribute("position").Value),
                    element.Attribute("texture").Value,
                    bool.Parse(element.Attribute("hidden").Value));
            ParentUnserialize(element, curTimedBlock);

            // SetScale is empty for this class, so a scale read from the level has no effect on
            // the block.
            curTimedBlock.SetScale(curTimedBlock.Scale);

            return curTimedBlock;
        }

        #endregion

        public Vector2 MovementDirection { get; set; }

        public float Angle { get; set; }

        UePxActor IWalkablePlatform.Actor
        {
            get
            {
                return Actor;
            }
        }

        /// <summary>
        /// Enumeration containing states.
        /// </summary>
        private enum State
        {
            Hidden,
            Showing,
            Visible,
            Hiding
        }
    }
}
