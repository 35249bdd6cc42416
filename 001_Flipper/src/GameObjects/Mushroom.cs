/*
 * Runs a bounce pad as a two-state machine with two entry points. The collision handler moves it
 * from Idle to Countdown and records the cat. Each frame, Update either drops back to Idle or,
 * once the wait is over, calls the cat's Jump with scaled parameters. Three sprites share one
 * layer and SwitchAnimation chooses which one shows, and the end of the release animation brings
 * the idle sprite back. Reset restores Idle, clears CancelAnimation and shows the idle sprite.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using Flipper.GameObjects.Characters;
using Flipper.LevelLoading;
using Microsoft.Xna.Framework;
using UnleashedEngine2D;
using UnleashedEngine2D.Components;
using UnleashedEngine2D.GameScene.MultiplePlaneSystem;
using UnleashedEngine2D.GameScene.Scene2D;
using UnleashedEngine2D.Physics.PhsicsWrapper;

namespace Flipper.GameObjects
{
    /// <summary>
    /// Bounce pad for PlatformerCatChar. When the cat lands on it (or slides on a wall mushroom),
    /// it is pressed for MUSHROOM_WAIT_TIME seconds and then throws the cat with a jump
    /// MUSHROOM_JUMP_FORCE_MULTIPLIER times as strong, or _JUMP_PRESSED times while Jump is held.
    /// A cat rising through it sets CancelAnimation, which drops the bounce.
    /// </summary>
    public class Mushroom : CollidableGameObject, IWalkablePlatform
    {
        /// <summary>
        /// Public so the cat can set it. Only Reset clears it, so once it is set, every later
        /// countdown is dropped on its first Update until the level resets.
        /// </summary>
        public bool CancelAnimation;

        private readonly bool mOnWall;
        private readonly UeAnimatedSprite mIdleAnimation;
        private readonly UeAnimatedSprite mPressAnimation;
        private readonly UeAnimatedSprite mReleaseAnimation;
        /// <summary>
        /// Idle accepts a new landing; Countdown means a cat is on the pad and mTimer is counting
        /// its seconds.
        /// </summary>
        private MushroomState mState;
        private float mTimer;
        /// <summary>
        /// The cat that started the latest countdown; it is only read while the state is Countdown.
        /// </summary>
        private PlatformerCatChar mCat;

        /// <summary>
        /// The collider is the MUSHROOM_WIDTH x MUSHROOM_HEIGHT cap, above the centre on the ground
        /// or left of it on a wall, where it lies on its side.
        /// </summary>
        public Mushroom(Vector2 position, bool onWall)
            : base(position, GetSheet(onWall, "Idle"), true,
                onWall ? Settings.MUSHROOM_HEIGHT : Settings.MUSHROOM_WIDTH,
                onWall ? Settings.MUSHROOM_WIDTH : Settings.MUSHROOM_HEIGHT, 0f,
                onWall ? new Vector2(Settings.MUSHROOM_COLLIDER_OFFSET, 0) : new Vector2(0, Settings.MUSHROOM_COLLIDER_OFFSET),
                ActorType.Static)
        {
            mOnWall = onWall;
            Actor.OnCollision += OnCollision;

            // The base class built this sprite from the Idle sheet, so it is kept here for
            // SwitchAnimation to return to.
            mIdleAnimation = (UeAnimatedSprite)m2DObject;
            mPressAnimation = CreateAnimation(GetSheet(onWall, "Press"));
            mReleaseAnimation = CreateAnimation(GetSheet(onWall, "Release"));
            mReleaseAnimation.OnAnimationEnded += OnReleaseEnded;
        }

        private static SpriteSheet GetSheet(bool onWall, string name)
        {
            return UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>((onWall ? "MushroomWall" : "MushroomGround") + name);
        }

        private UeAnimatedSprite CreateAnimation(SpriteSheet sheet)
        {
            // The press and release sprites start hidden, with a centred pivot, on the same layer
            // as the idle sprite.
            UeAnimatedSprite animation = UeAnimatedSprite.CreateSpriteSheet(sheet, false);
            animation.Layer = m2DObject.Layer;
            animation.Visible = false;
            animation.CenterPivot();
            return animation;
        }

        private void OnReleaseEnded(object sender, EventArgs e)
        {
            SwitchAnimation(mIdleAnimation);
        }

        private void OnCollision(object o, UeCollisionEventArgs args)
        {
            var cat = GetActorObject(args.HitTarget.Actor) as PlatformerCatChar;
            // Only a Colliding event while Idle starts a countdown, so further contacts during a
            // countdown neither restart the timer nor replace mCat.
            if (mState == MushroomState.Idle && cat != null && args.CollisionEventType == UeCollisionEventType.Colliding)
            {
                mCat = cat;
                mState = MushroomState.Countdown;
                mTimer = 0f;
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (mState != MushroomState.Countdown)
            {
                return;
            }

            // The cat's own handler sets CancelAnimation during the physics step, so it is read
            // here rather than in OnCollision.
            if (CancelAnimation || !Actor.IsColliding())
            {
                // A cancel or a contact that ends before the wait is over leaves without a jump,
                // and the next landing starts counting from zero.
                mState = MushroomState.Idle;
                return;
            }

            // The press sprite is switched in on the first counting frame only, so it is not
            // restarted every frame.
            if (m2DObject == mIdleAnimation)
            {
                SwitchAnimation(mPressAnimation);
            }

            // Elapsed time adds up across frames. For example, with a 0.25 s wait and 0.1 s
            // frames, the sums 0.1, 0.2 and 0.3 fire the jump on the third counting frame.
            mTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (mTimer >= Settings.MUSHROOM_WAIT_TIME)
            {
                float multiplier = mCat.IsJumpKeyDown()
                    ? Settings.MUSHROOM_JUMP_FORCE_MULTIPLIER_JUMP_PRESSED
                    : Settings.MUSHROOM_JUMP_FORCE_MULTIPLIER;
                // The vertical force and both wall-jump velocities are scaled by the same factor,
                // so a multiplier of 2 turns a force of 5 into 10. The upward air-speed cap is
                // replaced outright instead of being scaled.
                ControllableChar.JumpParams jumpParams = mCat.CharJumpParams;
                jumpParams.JumpForceY *= multiplier;
                jumpParams.JumpWallInitialXVelocity *= multiplier;
                jumpParams.JumpWallInitialYVelocity *= multiplier;
                jumpParams.JumpMaxAirSpeedY = Settings.MUSHROOM_JUMP_MAXSPEEDY;
                mCat.Jump(jumpParams);

                SwitchAnimation(mReleaseAnimation);
                // The pad is Idle again straight after the throw, so a new landing can start a
                // countdown while the release animation is still playing.
                mState = MushroomState.Idle;
            }
        }

        public override void Reset()
        {
            base.Reset();
            mState = MushroomState.Idle;
            CancelAnimation = false;
            SwitchAnimation(mIdleAnimation);
        }

        public override void SetLayer(UeLayer2D layer)
        {
            mIdleAnimation.Layer = layer;
            mPressAnimation.Layer = layer;
            mReleaseAnimation.Layer = layer;
        }

        /// <summary>
        /// For IWalkablePlatform the pad reports a flat surface moving along +X, in both the ground
        /// and wall orientations.
        /// </summary>
        public float Angle
        {
            get { return 0f; }
        }

        public Vector2 MovementDirection
        {
            get { return Vector2.UnitX; }
        }

        public override bool EditorSerialize(XmlElement objectNode)
        {
            base.EditorSerialize(objectNode);
            objectNode.SetAttribute("onWall", mOnWall.ToString());
            return true;
        }

        public static Mushroom InstantiateFromXmlElement(XElement element)
        {
            // A missing onWall attribute means a ground mushroom. bool.Parse reads the "True" or
            // "False" text that EditorSerialize writes.
            XAttribute onWall = element.Attribute("onWall");
            var mushroom = new Mushroom(LevelLoader.UnserializeVector2(element.Attribute("position").Value),
                onWall != null && bool.Parse(onWall.Value));
            ParentUnserialize(element, mushroom);
            return mushroom;
        }
    }
}
