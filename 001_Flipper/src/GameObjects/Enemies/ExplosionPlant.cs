/*
 * A stationary enemy that fires volleys of pooled bullets on a timer and kills the player on
 * contact. Update counts the interval down and starts the fire animation. The end of that
 * animation is what launches the bullets, and then the fire-end and idle animations are switched
 * in turn. The bullet array is a fixed ring of 20 that mNextFreeBullet walks through, and Reset
 * rewinds it along with the timer and the first-shot flag. Speed and interval are saved as XML
 * attributes for level files and as a string dictionary for editor property panels, and the index
 * string chooses which of two variants is built.
 */
using System;
using System.Collections.
    Generic;
using Flipper.GameObjects.
   Characters;
using Flipper.LevelLoading
    ;
using Microsoft.Xna.Framework
  .Graphics;
using UnleashedEngine2D;
using Microsoft.Xna.Framework;
using UnleashedEngine2D.Physics.PhsicsWrapper;
using UnleashedEngine2D.GameScene.MultiplePlaneSystem;
using UnleashedEngine2D.GameScene.Scene2D;
using UnleashedEngine2D.Helpers;
using System.Xml.Linq;
using System.Xml;
using System.Globalization;
using UnleashedEngine2D.Components;


namespace Flipper.GameObjects.Enemies
{
    public class ExplosionPlant : CollidableGameObject
    {
        /// <summary>
        /// The constructor always overwrites this with its bulletSpeed argument or 8, so this
        /// initializer never reaches a bullet.
        /// </summary>
        protected float mBulletSpeed = 10;
        /// <summary>
        /// Milliseconds between volleys after the first. Update subtracts frame time from
        /// mTimeUntilNextBullet and refills it from here.
        /// </summary>
        protected int mTimeBetweenBullets = 2000;

        


        /// <summary>
        /// Dictionary keys shared by ExportProperties and ImportProperties. They differ from the
        /// XML attribute names written by EditorSerialize.
        /// </summary>
        protected const string VelocityKey = "Speed";
        protected const string TimeBetweenBulletsKeys = "Time Between Bullets";
        

        /// <summary>
        /// Fixed pool reused in ring order. mNextFreeBullet is the next slot to fire and wraps with
        /// modulo, so after 20 shots the oldest bullet is handed to Shoot again.
        /// </summary>
        protected Bullet[] mBullets;
        protected int mNextFreeBullet;
        /// <summary>
        /// Countdown in milliseconds to the next volley. It is refilled when it reaches zero and
        /// held full while firing is suspended.
        /// </summary>
        protected int mTimeUntilNextBullet;
        /// <summary>
        /// Unit direction of the first muzzle before it is rotated by Orientation. The constructor
        /// sets it per variant.
        /// </summary>
        protected Vector2 mShotDirection = Vector2.UnitX;

        public float BulletSpeed
        {
            get
            {
                return mBulletSpeed;
            }
            // Pushes the new speed into every pooled bullet. The null check covers a call made
            // before the pool exists.
            set
            {
                mBulletSpeed = value;

                if (mBullets != null)
                {
                    foreach (Bullet bullet in mBullets)
                    {
                        bullet.Speed = mBulletSpeed;
                    }
                }
            }
        }

        public int TimeBetweenBullets
        {
            get { return mTimeBetweenBullets; }
            set { mTimeBetweenBullets = value; }
        }


         //Explosion Plant Animations
        private static readonly SpriteSheet ExplosionPlant1FireSpriteSHeet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("ExplosionPlant1Fire");
        private static readonly SpriteSheet ExplosionPlant1FireEndSpriteSHeet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("ExplosionPlant1FireEnd");
        private static readonly SpriteSheet ExplosionPlant1IdleSpriteSHeet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("ExplosionPlant1Idle");

        private static readonly SpriteSheet ExplosionPlant2FireSpriteSHeet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("ExplosionPlant2Fire");
        private static readonly SpriteSheet ExplosionPlant2FireEndSpriteSHeet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("ExplosionPlant2FireEnd");
        private static readonly SpriteSheet ExplosionPlant2IdleSpriteSHeet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("ExplosionPlant2Idle");


        /// <summary>
        /// The sprite sheets above are static, so they are fetched once and shared by every plant.
        /// Each instance still builds its own animated sprites from them.
        /// </summary>
        public UeAnimatedSprite mExplosionPlantFireAnimation;
        public UeAnimatedSprite mExplosionPlantFireEndAnimation;
        public UeAnimatedSprite mExplosionPlantIdleAnimation;

        /// <summary>
        /// The variant string, kept so EditorSerialize can write it back.
        /// </summary>
        private string mIndex;

        // variable for firest shot
        protected bool mFirstShot = true;


        /// <summary>
        /// bulletSpeed is nullable so that a missing speed falls back to 8. The base sprite is the
        /// idle sheet named from index, so that name must exist as a resource.
        /// </summary>
        public ExplosionPlant(Vector2 position, Single? bulletSpeed, string index)
            : base(position, UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("ExplosionPlant" + index + "Idle"), true, 120, 100, 2, Vector2.Zero, ActorType.Static)
        {

            
            Actor.OnCollision += OnCollision;

            mIndex = index;
            this.mBulletSpeed = bulletSpeed ?? 8;

            mBullets = new Bullet[20];
            // Must follow the array allocation. mBulletSpeed is already set here, so each new
            // bullet starts with the chosen speed.
            InitializeButtlets(index);


            // Only "1" and "2" are handled. Any other index leaves the three animation fields
            // null, and the Layer assignments below then throw a NullReferenceException.
            if (index == "1")
            {
                mShotDirection = Vector2.UnitX;
                mExplosionPlantFireAnimation = UeAnimatedSprite.CreateSpriteSheet(ExplosionPlant1FireSpriteSHeet, false);
                mExplosionPlantFireEndAnimation = UeAnimatedSprite.CreateSpriteSheet(ExplosionPlant1FireEndSpriteSHeet, false);
                mExplosionPlantIdleAnimation = UeAnimatedSprite.CreateSpriteSheet(ExplosionPlant1IdleSpriteSHeet, false);

                    
                mExplosionPlantFireAnimation.OnAnimationEnded += mExplosionPlant1FireAnimation_OnAnimationEnded;
            }
            else if (index == "2")
            {
                // Normalizing (1, -1) gives about (0.707, -0.707), a diagonal of unit length.
                mShotDirection = new Vector2(1, -1);
                mShotDirection.Normalize();

                mExplosionPlantFireAnimation = UeAnimatedSprite.CreateSpriteSheet(ExplosionPlant2FireSpriteSHeet, false);
                mExplosionPlantFireEndAnimation = UeAnimatedSprite.CreateSpriteSheet(ExplosionPlant2FireEndSpriteSHeet, false);
                mExplosionPlantIdleAnimation = UeAnimatedSprite.CreateSpriteSheet(ExplosionPlant2IdleSpriteSHeet, false);

                    
                mExplosionPlantFireAnimation.OnAnimationEnded += mExplosionPlant2FireAnimation_OnAnimationEnded;

            }
            // All three sprites take the plant's layer, start hidden and have their pivot centred.
            mExplosionPlantFireAnimation.Layer = m2DObject.Layer;
            mExplosionPlantFireAnimation.Visible = false;
            mExplosionPlantFireAnimation.CenterPivot();

            mExplosionPlantFireEndAnimation.Layer = m2DObject.Layer;
            mExplosionPlantFireEndAnimation.Visible = false;
            mExplosionPlantFireEndAnimation.CenterPivot();

            // Subscribed for both variants: when the fire-end animation finishes, the plant
            // switches back to idle.
            mExplosionPlantFireEndAnimation.OnAnimationEnded += mExplosionPlantFireEndAnimation_OnAnimationEnded;
            

            mExplosionPlantIdleAnimation.Layer = m2DObject.Layer;
            mExplosionPlantIdleAnimation.Visible = false;
            mExplosionPlantIdleAnimation.CenterPivot();

        }


        /// <summary>
        /// Fires variant 1's volley when its fire animation ends. Three bullets go out: right,
        /// left, and along negative Y. Each leaves from a muzzle offset that is rotated about
        /// Position by Orientation, so the pattern turns with the plant.
        /// </summary>
        private void mExplosionPlant1FireAnimation_OnAnimationEnded(object sender, EventArgs e)
        {
            int offset_x = 60;
            int offset_y = 28;

            Vector2 muzzlePosition = this.Position + new Vector2(offset_x, offset_y);
            // Rotating about Vector2.Zero turns only the direction. The muzzle point is rotated
            // about Position instead.
            Vector2 direction = Util.RotateAboutOrigin(mShotDirection, Vector2.Zero, Orientation);
            direction.Normalize();

            //Bullet right
            mBullets[mNextFreeBullet].Shoot(Util.RotateAboutOrigin(muzzlePosition, Position,
                Orientation), direction);

            // Advances the ring cursor. From slot 19, (19 + 1) % 20 gives 0, so a volley can
            // straddle the wrap.
            mNextFreeBullet = (mNextFreeBullet + 1) % mBullets.Length;

            //Bullet left
            muzzlePosition = Position + new Vector2(-offset_x, offset_y);
            direction = Util.RotateAboutOrigin(-mShotDirection, Vector2.Zero, Orientation);

            direction.Normalize();

            mBullets[mNextFreeBullet].Shoot(Util.RotateAboutOrigin(muzzlePosition, Position,
                Orientation), direction);

            mNextFreeBullet = (mNextFreeBullet + 1) % mBullets.Length;

            //Bullet middle
            muzzlePosition = Position - new Vector2(0, 45);
            // The middle shot leaves from 45 units along negative Y from Position and travels
            // along negative Y before rotation.
            direction = Util.RotateAboutOrigin(-Vector2.UnitY, Vector2.Zero, Orientation);
            direction.Normalize();

            mBullets[mNextFreeBullet].Shoot(Util.RotateAboutOrigin(muzzlePosition, Position,
                Orientation), direction);

            mNextFreeBullet = (mNextFreeBullet + 1) % mBullets.Length;


            // Chains to the fire-end animation, whose end handler brings back idle.
            SwitchAnimation(mExplosionPlantFireEndAnimation);
        }


        /// <summary>
        /// Variant 2 fires two diagonal bullets mirrored across the vertical axis. The muzzles sit
        /// at (44, -24) and (-44, -24) relative to Position, and both are rotated with the plant.
        /// </summary>
        private void mExplosionPlant2FireAnimation_OnAnimationEnded(object sender, EventArgs e)
        {
            int offset_x = 44;
            int offset_y = -24;

            Vector2 muzzlePosition = this.Position + new Vector2(offset_x, offset_y);
            Vector2 direction = Util.RotateAboutOrigin(mShotDirection, Vector2.Zero, Orientation);
            direction.Normalize();

            mBullets[mNextFreeBullet].Shoot(Util.RotateAboutOrigin(muzzlePosition, Position,
                Orientation), direction);

            mNextFreeBullet = (mNextFreeBullet + 1) % mBullets.Length;

            // Flipping only X mirrors the diagonal, so (0.707, -0.707) becomes (-0.707, -0.707).
            Vector2 temp = mShotDirection;
            temp.X *= -1;

            //-------------------------Bullet left----------------------------------
            muzzlePosition = Position + new Vector2(-offset_x, offset_y);
            direction = Util.RotateAboutOrigin(temp, Vector2.Zero, Orientation);

            direction.Normalize();

            mBullets[mNextFreeBullet].Shoot(Util.RotateAboutOrigin(muzzlePosition, Position,
                Orientation), direction);

            mNextFreeBullet = (mNextFreeBullet + 1) % mBullets.Length;

            SwitchAnimation(mExplosionPlantFireEndAnimation);


        }

        private void mExplosionPlantFireEndAnimation_OnAnimationEnded(object sender, EventArgs e)
        {
            SwitchAnimation(mExplosionPlantIdleAnimation);
        }


        /// <summary>
        /// Virtual so that subclasses can supply their own bullets. The sprite name is built from
        /// index, so index "2" gives "ExplosionPlant2Bullet".
        /// </summary>
        protected virtual void InitializeButtlets(string index)
        {
            for (int i = 0; i < mBullets.Length; i++)
            {
                mBullets[i] = new Bullet("ExplosionPlant" + index + "Bullet", BulletSpeed, false);
            }
        }

        /// <summary>
        /// Puts the pool cursor back at slot 0 and a full interval on the timer. mFirstShot is set
        /// again, so the next live frame fires at once. All bullets are hidden.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            mNextFreeBullet = 0;
            mTimeUntilNextBullet = mTimeBetweenBullets;
            mFirstShot = true;

            for (int i = 0; i < mBullets.Length; i++)
            {
                mBullets[i].Visible = false;
            }
        }

        /// <summary>
        /// Also destroys the pooled bullets, since they are separate objects that this plant
        /// created.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();

            foreach (Bullet bullet in mBullets)
            {
                bullet.Destroy();
            }
        }


        /// <summary>
        /// Firing runs only outside the editor and while a live player exists. The first eligible
        /// frame starts the fire animation at once, and later volleys wait for the countdown.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            
            base.Update(gameTime);
            // Collision is turned off while editing, so placing the plant in the editor cannot
            // kill the player.
            Actor.CollisionEnabled = !GameManager.Instance.InEditor;
            var player = GameManager.Instance.PlayerChar;

            if (!GameManager.Instance.InEditor && player != null && player.IsAlive)
            {
                if (mFirstShot)
                {
                    mFirstShot = false;
                    SwitchAnimation(mExplosionPlantFireAnimation);
                }
               
                else
                {
                    // With 2000 ms and 16 ms frames, the timer reaches zero after 125 frames and
                    // is then refilled to the full interval.
                    mTimeUntilNextBullet -= gameTime.ElapsedGameTime.Milliseconds ;
                    if (mTimeUntilNextBullet <= 0)
                    {
                       
                        mTimeUntilNextBullet = TimeBetweenBullets;
                        SwitchAnimation(mExplosionPlantFireAnimation);
                    }
                }
            }
            else
            {
                // While firing is suspended the countdown is held full. After play resumes, the
                // next volley comes a whole interval later, unless mFirstShot is still set.
                mTimeUntilNextBullet = TimeBetweenBullets;
            }
        }


        /// <summary>
        /// Contact with any ControllableChar kills the player held by GameManager, not the object
        /// that was hit.
        /// </summary>
        private void OnCollision(object sender, UeCollisionEventArgs args)
        {
            CollidableGameObject gameObject = CollidableGameObject.GetActorObject(args.HitTarget.Actor);
            if (gameObject != null && gameObject is ControllableChar)
            {
                GameManager.Instance.PlayerChar.Die();
            }
        }

        /// <summary>
        /// Adds the attributes that InstantiateFromXmlElement reads back. Numbers use the invariant
        /// culture, so the decimal separator does not depend on the machine.
        /// </summary>
        public override bool EditorSerialize(XmlElement objectNode)
        {
            base.EditorSerialize(objectNode);

            objectNode.SetAttribute("timeBetweenBullets", 
                mTimeBetweenBullets.ToString(CultureInfo.InvariantCulture));

            objectNode.SetAttribute("speed", BulletSpeed.ToString(CultureInfo.InvariantCulture));

            objectNode.SetAttribute("index", mIndex);

            return true;
        }

        
        #region IEditorObject Members

        public override event EventHandler<EventArgs> EnabledChanged;

        public override event EventHandler<EventArgs> UpdateOrderChanged;

        /// <summary>
        /// The editor's enabled state is just the visibility of the main sprite.
        /// </summary>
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

        /// <summary>
        /// Fixed at 0, with no setter.
        /// </summary>
        public override int UpdateOrder
        {
            get { return 0; }
        }

        #endregion

        #region IEditorGameComponent Members

        /// <summary>
        /// Moves the bullets and all three animations to the given layer so they draw with the
        /// plant. Null pool slots are skipped.
        /// </summary>
        public override void SetLayer(UnleashedEngine2D.GameScene.MultiplePlaneSystem.UeLayer2D layer)
        {
            foreach (Bullet bullet in mBullets)
            {
                if (bullet != null)

                    bullet.Layer = layer;
            }

            mExplosionPlantFireAnimation.Layer = layer;
            mExplosionPlantFireEndAnimation.Layer = layer;
            mExplosionPlantIdleAnimation.Layer = layer;
        }

        #endregion


        #region IEditorPropertiesorParser Members

        /// <summary>
        /// Returns speed and interval as invariant-culture strings under the editor keys.
        /// </summary>
        public override Dictionary<string, string> ExportProperties()
        {
            return new Dictionary<string, string>()
            {
                {VelocityKey, BulletSpeed.ToString(CultureInfo.InvariantCulture)},
                {TimeBetweenBulletsKeys, mTimeBetweenBullets.ToString(CultureInfo.InvariantCulture)}
            };
        }

        /// <summary>
        /// Only keys that are present get applied. Speed goes through BulletSpeed, so live bullets
        /// update too. A malformed value makes Parse throw a FormatException.
        /// </summary>
        public override void ImportProperties(Dictionary<string, string> properties)
        {
            if (properties.ContainsKey(VelocityKey))
            {
                BulletSpeed = Single.Parse(properties[VelocityKey], CultureInfo.InvariantCulture);
            }
            if (properties.ContainsKey(TimeBetweenBulletsKeys))
            {
                TimeBetweenBullets = Int32.Parse(properties[TimeBetweenBulletsKeys], CultureInfo.InvariantCulture);
            }
        }

        #endregion


        #region IEditorObject Members

        /// <summary>
        /// Builds a plant from a level XML element. The speed, position, index and
        /// timeBetweenBullets attributes must exist, or .Value throws. A speed that does not parse
        /// leaves 0, which is passed as a real value and so does not fall back to 8.
        /// </summary>
        public static new ExplosionPlant InstantiateFromXmlElement(XElement element)
        {
            Single speed;
            Single.TryParse(element.Attribute("speed").Value, NumberStyles.Float, CultureInfo.InvariantCulture, out speed);

            ExplosionPlant plant = new ExplosionPlant(
                LevelLoader.UnserializeVector2(element.Attribute("position").Value), speed, element.Attribute("index").Value);

            int tmp;
            // This parse uses the current culture. If it fails, the default of 2000 stays.
            if (Int32.TryParse(element.Attribute("timeBetweenBullets").Value, out tmp))
            {
                plant.TimeBetweenBullets = tmp;
            }

            // Called last, on the fully built plant.
            ParentUnserialize(element, plant);

            return plant;

        }

        #endregion
    }
}
