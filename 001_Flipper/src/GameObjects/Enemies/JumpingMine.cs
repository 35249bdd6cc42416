/*
 * Models an enemy mine that fires on a timer. Each cycle it plays a fire animation, then shoots a
 * pair of bullets in opposite directions from a fixed pool. It then plays a fire-end animation and
 * returns to idle. While firing, a separate larger shape replaces the idle shape, and any contact
 * with a controllable character kills the player. Bullet speed and fire interval can be edited
 * through the property dictionary and are saved as XML attributes for the level loader.
 */
using System;
using System.Collections.Generic;
using UnleashedEngine2D;
using Microsoft.Xna.Framework;
using UnleashedEngine2D.GameScene.Scene2D;
using UnleashedEngine2D.Physics.PhsicsWrapper;
using UnleashedEngine2D.Components;
using Flipper.LevelLoading;
using System.Xml.Linq;
using UnleashedEngine2D.GameScene.MultiplePlaneSystem;
using System.Xml;
using System.Globalization;

namespace Flipper.GameObjects.Enemies
{
    public class JumpingMine : CollidableGameObject
    {
        protected const string VelocityKey = "Speed";
        protected const string TimeBetweenBulletsKeys = "Time Between Bullets";

        /// <summary>
        /// A ring of reusable bullets. mNextFreeBullet always points at the first bullet of the
        /// next pair to fire.
        /// </summary>
        protected Bullet[] mBullets;
        protected int mNextFreeBullet;

        private static readonly SpriteSheet JumpingMineFireSpriteSHeet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("JumpingMineFire");
        private static readonly SpriteSheet JumpingMineFireEndSpriteSHeet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("JumpingMineFireEnd");
        private static readonly SpriteSheet JumpingMineIdleSpriteSHeet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("JumpingMineIdle");
        
        /// <summary>
        /// The three sprites are created hidden and shown one at a time through SwitchAnimation.
        /// Fire leads to fire-end, then to idle through the OnAnimationEnded handlers.
        /// </summary>
        public UeAnimatedSprite mJumpingMineFireAnimation;
        public UeAnimatedSprite mJumpingMineFireEndAnimation;
        public UeAnimatedSprite mJumpingMineIdleAnimation;
        private UePxShape mFireShape;
        private UePxShape mIdleShape;

        /// <summary>
        /// Countdown in milliseconds until the next volley; Reset and each volley reload it from
        /// mTimeBetweenBullets.
        /// </summary>
        protected int mTimeUntilNextBullet;
        protected float mBulletSpeed = 10;
        protected int mTimeBetweenBullets = 2000;
        protected Vector2 mShotDirection = Vector2.UnitX;

        /// <summary>
        /// Setting the speed also updates every pooled bullet, so bullets already in flight pick up
        /// the new value.
        /// </summary>
        public float BulletSpeed
        {
            get { return mBulletSpeed; }
            set
            {
                mBulletSpeed = value;
                if (mBullets != null)
                {
                    foreach (var bullet in mBullets)
                    {
                        bullet.Speed = mBulletSpeed;
                    }
                }
            }
        }

        public int TimeBetweenBullets
        {
            get { return mTimeBetweenBullets; }
            set
            {
                mTimeBetweenBullets = value;
            }
        }

        /// <summary>
        /// Speed defaults to 8 when none is given. The pool must be filled before the sprites and
        /// shapes exist, because BulletSpeed is read while the bullets are built. Shapes[0] is the
        /// shape created by the base constructor and serves as the idle hitbox. The fire shape
        /// starts disabled.
        /// </summary>
        public JumpingMine(Vector2 position, float? bulletSpeed)

            : base(position, UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("JumpingMineIdle"), true, 120, 20, 2, new Vector2(0, 45), ActorType.Dynamic) 
        {
            Actor.OnCollision += OnCollision;
            mBulletSpeed = bulletSpeed ?? 8;

            mBullets = new Bullet[20];
            InitializeButtlets();

            mJumpingMineFireAnimation = UeAnimatedSprite.CreateSpriteSheet(JumpingMineFireSpriteSHeet, false);
            mJumpingMineFireAnimation.Layer = m2DObject.Layer;
            mJumpingMineFireAnimation.Visible = false;
            mJumpingMineFireAnimation.CenterPivot();
            mJumpingMineFireAnimation.OnAnimationEnded += mJumpingMineFireAnimation_OnAnimationEnded;
                
            mJumpingMineFireEndAnimation = UeAnimatedSprite.CreateSpriteSheet(JumpingMineFireEndSpriteSHeet, false);
            mJumpingMineFireEndAnimation.Layer = m2DObject.Layer;
            mJumpingMineFireEndAnimation.Visible = false;
            mJumpingMineFireEndAnimation.CenterPivot();
            mJumpingMineFireEndAnimation.OnAnimationEnded += mJumpingMineFireEndAnimation_OnAnimationEnded;
                
            mJumpingMineIdleAnimation = UeAnimatedSprite.CreateSpriteSheet(JumpingMineIdleSpriteSHeet, false);
            mJumpingMineIdleAnimation.Layer = m2DObject.Layer;
            mJumpingMineIdleAnimation.Visible = false;
            mJumpingMineIdleAnimation.CenterPivot();

            mIdleShape = Actor.Shapes[0];
            mFireShape = Actor.AddShape(60, 90, 2, new Vector2(0, 10));
            mFireShape.Enabled = false;
        }

        /// <summary>
        /// Bullets leave from a point 30 pixels above the mine, 25 pixels out on each side along
        /// the shot direction. For example, at position (100, 200) with direction UnitX, one bullet
        /// starts at (125, 170) going right and the other at (75, 170) going left. With a pool of
        /// 20, stepping by 2 modulo 20 visits indices 0 to 18, so index + 1 is at most 19 and stays
        /// in range.
        /// </summary>
        void mJumpingMineFireAnimation_OnAnimationEnded(object sender, EventArgs e)
        {
            float delta = 25;

            mShotDirection.Normalize();
            Vector2 shotposition = this.Position - new Vector2(0, 30);
            shotposition += mShotDirection * delta;
            mBullets[mNextFreeBullet].Shoot(shotposition, mShotDirection);

            shotposition -= 2 * mShotDirection * delta;
            mBullets[mNextFreeBullet + 1].Shoot(shotposition, -mShotDirection);
            mNextFreeBullet = (mNextFreeBullet + 2) % mBullets.Length;

            SwitchAnimation(mJumpingMineFireEndAnimation);
        }

        /// <summary>
        /// Restores the idle hitbox once the firing sequence is fully over, not when the bullets
        /// leave.
        /// </summary>
        void mJumpingMineFireEndAnimation_OnAnimationEnded(object sender, EventArgs e)
        {
            mFireShape.Enabled = false;
            mIdleShape.Enabled = true;
            SwitchAnimation(mJumpingMineIdleAnimation);
        }
        
        /// <summary>
        /// Virtual so subclasses can fill the pool with other bullet kinds. The array must already
        /// be allocated with its final length.
        /// </summary>
        protected virtual void InitializeButtlets()
        {
            for (int i = 0; i < mBullets.Length; ++i)
            {
                mBullets[i] = new Bullet("JumpingMineBullet", BulletSpeed, false);
            }
        }

        /// <summary>
        /// Rewinds the pool and timer and hides every bullet. Outside the editor, a fire cycle
        /// starts at once instead of waiting one interval.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            mNextFreeBullet = 0;
            mTimeUntilNextBullet = mTimeBetweenBullets;
            if (!GameManager.Instance.InEditor)
            {
                SwitchAnimation(mJumpingMineFireAnimation);
            }

            for (int i = 0; i < mBullets.Length; ++i)
            {
                mBullets[i].Visible = false;
            }
        }

        public override void Destroy()
        {
            base.Destroy();

            foreach (var bullet in mBullets)
            {
                bullet.Destroy();
            }
        }

        /// <summary>
        /// Moves every pooled bullet and all three animation sprites, skipping empty pool slots.
        /// </summary>
        public override void SetLayer(UeLayer2D layer)
        {
            foreach (var bullet in mBullets)
            {
                if (bullet != null)
                {
                    bullet.Layer = layer;
                }
            }

            mJumpingMineFireAnimation.Layer = layer;
            mJumpingMineFireEndAnimation.Layer = layer;
            mJumpingMineIdleAnimation.Layer = layer;
        }

        /// <summary>
        /// Collision is turned on only outside the editor. The countdown runs only while a living
        /// player exists, so the mine goes quiet after the player dies. When the timer expires, the
        /// fire shape is enabled and the timer reloads before the fire animation starts.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            Actor.CollisionEnabled = !GameManager.Instance.InEditor;
            var player = GameManager.Instance.PlayerChar;

            if (!GameManager.Instance.InEditor && player != null && player.IsAlive)
            {
                mTimeUntilNextBullet -= gameTime.ElapsedGameTime.Milliseconds;
                if (mTimeUntilNextBullet <= 0)
                {
                    mFireShape.Enabled = true;
                    mIdleShape.Enabled = false;
                    mTimeUntilNextBullet = TimeBetweenBullets;
                    SwitchAnimation(mJumpingMineFireAnimation);
                }
            }
        }

        /// <summary>
        /// Any contact with a controllable character kills the current player, whichever shape is
        /// active.
        /// </summary>
        private void OnCollision(object sender, UeCollisionEventArgs args)
        {
            var actor = CollidableGameObject.GetActorObject(args.HitTarget.Actor);
            if (actor != null && actor is Flipper.GameObjects.Characters.ControllableChar)
            {
                GameManager.Instance.PlayerChar.Die();
            }
        }

        public override bool EditorSerialize(XmlElement objectNode)
        {
            base.EditorSerialize(objectNode);

            objectNode.SetAttribute("timeBetweenBullets", mTimeBetweenBullets.ToString(CultureInfo.InvariantCulture));
            objectNode.SetAttribute("speed", this.BulletSpeed.ToString(CultureInfo.InvariantCulture));

            return true;
        }

        #region IEditableObject Members
        public override bool Enabled
        {
            get
            {
                return m2DObject.Visible;
            }
            set
            {
                m2DObject.Visible = value;
            }
        }

        public override int UpdateOrder
        {
            get { return 0; }
        }

        public override event EventHandler<EventArgs> EnabledChanged;

        public override event EventHandler<EventArgs> UpdateOrderChanged;

        /// <summary>
        /// Keys match those read by ImportProperties, and values use the invariant culture so they
        /// round-trip across locales.
        /// </summary>
        public override Dictionary<string, string> ExportProperties()
        {
            return new Dictionary<string, string>
            {
                { VelocityKey, this.BulletSpeed.ToString(CultureInfo.InvariantCulture)},
                { TimeBetweenBulletsKeys, this.mTimeBetweenBullets.ToString(CultureInfo.InvariantCulture)},
            };
        }

        /// <summary>
        /// A missing key keeps the current value. A value that cannot be parsed throws
        /// FormatException from Parse.
        /// </summary>
        public override void ImportProperties(Dictionary<string, string> properties)
        {
            if (properties.ContainsKey(VelocityKey))
            {
                this.BulletSpeed = float.Parse(properties[VelocityKey], CultureInfo.InvariantCulture);
            }
            if (properties.ContainsKey(TimeBetweenBulletsKeys))
            {
                this.TimeBetweenBullets = int.Parse(properties[TimeBetweenBulletsKeys], CultureInfo.InvariantCulture);
            }
        }
        #endregion

        /// <summary>
        /// Speed is read with the invariant culture. The interval uses the default int.TryParse and
        /// is kept only if it parses. A missing attribute makes Attribute return null, and reading
        /// .Value then throws. ParentUnserialize runs after construction so the base class can
        /// apply its own saved state.
        /// </summary>
        public static JumpingMine InstantiateFromXmlElement(XElement element)
        {
            float bulletSpeed = 8;
            float.TryParse(element.Attribute("speed").Value, NumberStyles.Float, CultureInfo.InvariantCulture, out bulletSpeed);

            var jumpingMine = new JumpingMine(
                LevelLoader.UnserializeVector2(element.Attribute("position").Value),
                bulletSpeed);

            int timeBetweenBullets;
            if (int.TryParse(element.Attribute("timeBetweenBullets").Value, out timeBetweenBullets))
            {
                jumpingMine.TimeBetweenBullets = timeBetweenBullets;
            }
            
            CollidableGameObject.ParentUnserialize(element, jumpingMine);

            return jumpingMine;
        }
    }
}
