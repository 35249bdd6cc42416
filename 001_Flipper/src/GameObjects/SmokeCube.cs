/*
 * Turns a static platform into a cube that dissolves after a character touches it. A collision
 * with a ControllableChar outside the editor only sets a flag, and Update runs two countdowns from
 * it: after 300 ms the dissolve animation is shown, and 250 ms later the physics actor stops
 * colliding. When the dissolve animation ends, the cube is hidden. Reset puts the flag, both
 * timers, collision and the default animation back so the cube can be used again.
 */
using Flipper.GameObjects.Characters;
using Flipper.LevelLoading;
using Microsoft.Xna.Framework;
using System;
using System.Xml;
using System.Xml.Linq;
using UnleashedEngine2D;
using UnleashedEngine2D.Components;
using UnleashedEngine2D.GameScene.MultiplePlaneSystem;
using UnleashedEngine2D.GameScene.Scene2D;
using UnleashedEngine2D.Physics.PhsicsWrapper;


namespace Flipper.GameObjects
{
    public class SmokeCube : CollidableGameObject, IWalkablePlatform
    {
        /// <summary>
        /// Loaded once when the type is first used, so the resource manager must already hold
        /// "SmokeCube-Dissolve" by then.
        /// </summary>
        private static readonly SpriteSheet DissolveSpriteSHeet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("SmokeCube-Dissolve");

        /// <summary>
        /// Kept so EditorSerialize can write the same sprite name that the constructor loaded.
        /// </summary>
        private string mTextureResourceName;
        /// <summary>
        /// Set by the first qualifying collision and cleared only by Reset, so later touches do not
        /// restart the countdowns.
        /// </summary>
        private bool mActivated;

        /// <summary>
        /// Counts down after activation; once it drops below zero the dissolve animation starts.
        /// </summary>
        private TimeSpan mTimeToDissolve = TimeSpan.FromMilliseconds(300);
        /// <summary>
        /// Counts down only after the dissolve countdown has gone below zero; when it does too,
        /// collision is turned off.
        /// </summary>
        private TimeSpan mTimeUntilFall = TimeSpan.FromMilliseconds(250);

        public Vector2 MovementDirection { get; set; }

        public float Angle { get; set; }


        public UeAnimatedSprite mDissolveAnimation;
        public UeAnimatedSprite mDefaultAnimation;


        public SmokeCube(Vector2 position, string typeName)
            : base(position, UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>(typeName), true, null, null, 0, Vector2.Zero, ActorType.Static)
        {
            // Normalizing UnitX leaves it unchanged, so the direction is (1, 0) and Angle below is
            // Atan(0/1) = 0.
            Vector2 direction = Vector2.UnitX;
            direction.Normalize();
            MovementDirection = direction;
            Angle = (float)Math.Atan(MovementDirection.Y / MovementDirection.X);
            mTextureResourceName = typeName;

            mDefaultAnimation = AnimatedSprite;
            Actor.OnCollision += OnCollision;

            // The dissolve animation is created hidden on the same layer as the default sprite,
            // ready for SwitchAnimation.
            mDissolveAnimation = UeAnimatedSprite.CreateSpriteSheet(DissolveSpriteSHeet, false);
            mDissolveAnimation.Layer = m2DObject.Layer;
            mDissolveAnimation.Visible = false;
            mDissolveAnimation.CenterPivot();
            // Moves the pivot down by half the default sprite's height plus 4 px; e.g. a 32 px
            // high cube shifts it by 20 px.
            mDissolveAnimation.Pivot = new Vector2(mDissolveAnimation.Pivot.X, mDissolveAnimation.Pivot.Y + mDefaultAnimation.Height * 0.5f + 4);

            mDissolveAnimation.OnAnimationEnded += OnDissolveAnimationEnded;
        }

        public override void Reset()
        {
            base.Reset();
            Actor.CollisionEnabled = true;
            Actor.Enabled = true;
            Enabled = true;
            SwitchAnimation(mDefaultAnimation);
            mActivated = false;
            mTimeToDissolve = TimeSpan.FromMilliseconds(300);
            mTimeUntilFall = TimeSpan.FromMilliseconds(250);
        }

        private void HideCubeCollision()
        {
            Actor.CollisionEnabled = false;
            Actor.Enabled = false;
        }

        #region Events

        /// <summary>
        /// Hides the cube at the end of the dissolve animation, because Enabled maps to the
        /// sprite's visibility.
        /// </summary>
        private void OnDissolveAnimationEnded(object sender, EventArgs e)
        {
            Enabled = false;
        }

        private void OnCollision(object o, UeCollisionEventArgs args)
        {
            // Only a ControllableChar triggers the cube, never in the editor, and only while it is
            // not already activated.
            var col = GetActorObject(args.HitTarget.Actor);
            if (col is ControllableChar && !GameManager.Instance.InEditor && !mActivated)
            {
                mActivated = true;
            }
        }
        #endregion

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Each frame handles at most one stage: dissolve countdown first, then the fall
            // countdown. At about 16.7 ms per frame the dissolve switch happens after 18 frames
            // (300 ms), and collision is disabled 15 frames later.
            if (mActivated)
            {
                // First wait until the dissolve animation is switched
                if (mTimeToDissolve >= TimeSpan.Zero)
                {
                    mTimeToDissolve -= gameTime.ElapsedGameTime;

                    if (mTimeToDissolve < TimeSpan.Zero)
                    {
                        SwitchAnimation(mDissolveAnimation);
                        // Returns right after the switch, so the fall countdown starts only on the
                        // next frame.
                        return;
                    }
                }
                else if (mTimeUntilFall >= TimeSpan.Zero)
                {
                    mTimeUntilFall -= gameTime.ElapsedGameTime;

                    if (mTimeUntilFall < TimeSpan.Zero)
                    {
                        // Turns off the actor's collision and the actor itself; the sprite stays
                        // visible until the dissolve animation ends.
                        HideCubeCollision();
                    }
                }
            }
        }

        public override bool EditorSerialize(XmlElement objectNode)
        {
            base.EditorSerialize(objectNode);
            objectNode.SetAttribute("texture", mTextureResourceName);

            return true;
        }

        /// <summary>
        /// Overridden with an empty body, so scale changes, including the one in
        /// InstantiateFromXmlElement, leave the cube at its sprite size.
        /// </summary>
        public override void SetScale(Vector2 scale)
        {

        }

        #region InstantiateFromXmlElement
        public static SmokeCube InstantiateFromXmlElement(XElement element)
        {
            // Reads "texture", the attribute written by EditorSerialize, as the sprite sheet name.
            var smokeCube = new SmokeCube(LevelLoader.UnserializeVector2(element.Attribute("position").Value), element.Attribute("texture").Value);
            ParentUnserialize(element, smokeCube);

            // Set the specific properties
            smokeCube.SetScale(smokeCube.Scale);

            return smokeCube;
        }
        #endregion

        #region Entity

        /// <summary>
        /// Enabled is the visibility of the current 2D object, not a separate flag.
        /// </summary>
        public override bool Enabled
        {
            get { return m2DObject.Visible; }
            set { m2DObject.Visible = value; }
        }

        public override int UpdateOrder { get { return 0; } }

        public override event EventHandler<EventArgs> EnabledChanged;
        public override event EventHandler<EventArgs> UpdateOrderChanged;

        #endregion

        #region IWalkablePlatform

        /// <summary>
        /// Exposes the physics actor explicitly through IWalkablePlatform.
        /// </summary>
        UePxActor IWalkablePlatform.Actor => Actor;

        #endregion
    }
}
