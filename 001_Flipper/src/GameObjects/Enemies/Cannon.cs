/*
 * Runs a static enemy that fires pooled bullets either at the player or along a fixed line toward
 * a waypoint marker, and kills the player on contact. Update drives the timing: while the player
 * is alive and within the horizontal fire distance, the first such frame starts the fire animation
 * at once, and after that a millisecond countdown restarts it each interval. The fire animation's
 * end handler is what actually launches a bullet from a ring of ten, then chains to the fire-end
 * animation (if the variant has one) and the idle animation. Whether the resource name contains
 * "fireball" picks the sprite-sheet variant and the bullet resource. Editor serialization,
 * property export/import and XML instantiation carry the same settings in and out.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;
using Flipper.GameObjects.Characters;
using Flipper.GameObjects.Enemies;
using Flipper.LevelLoading;
using UnleashedEngine2D;
using UnleashedEngine2D.Components;
using UnleashedEngine2D.GameScene;
using UnleashedEngine2D.GameScene.MultiplePlaneSystem;
using UnleashedEngine2D.GameScene.Scene2D;
using UnleashedEngine2D.Helpers;
using UnleashedEngine2D.Physics.PhsicsWrapper;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

#endregion

namespace Flipper.GameObjects.Enemies
{
    /// <summary>
    /// Cannon enemy that shoots bullets at the player, or towards its direction marker when marker oriented.
    /// </summary>
    public class Cannon : CollidableGameObject, IMoveableObject
    {
        #region Attributes
        
        /// <summary>
        /// Position where the cannon will turn towards when marker oriented.
        /// </summary>
        protected Vector2 mDirectionMarkerEnd;

        /// <summary>
        /// Marker whose position the cannon aims at when marker oriented.
        /// </summary>
        protected WaypointMarker mEndMarker;

        /// <summary>
        /// Speed the cannon bullets have.
        /// </summary>
        protected float mBulletSpeed = 10f;

        /// <summary>
        /// Bullets the cannon can shoot.
        /// </summary>
        protected Bullet[] mBullets;

        /// <summary>
        /// Index of the next bullet to kick out (on a ring, circular array).
        /// </summary>
        protected int mNextFreeBullet;

        /// <summary>
        /// Time the cannon should wait between bullets, in milliseconds.
        /// </summary>
        protected int mTimeBetweenBullets = 2000;

        /// <summary>
        /// time till next bullet available
        /// </summary>
        protected int mTimeUntilNextBullet;

        /// <summary>
        /// True until the first shot has been fired.
        /// </summary>
        protected bool mFirstShot = true;

        /// <summary>
        /// Direction the bullets are fired in.
        /// </summary>
        protected Vector2 mShotDirection = Vector2.UnitX;

        /// <summary>
        /// The resource name that the cannon used to initialize.
        /// </summary>
        protected string mResourceName;

        /// <summary>
        /// True if the cannon is always facing the <see cref="mDirectionMarkerEnd"/>, false otherwise.
        /// </summary>
        protected bool mMarkerOriented;

        /// <summary>
        /// Horizontal distance to the player within which the cannon fires (0 = always).
        /// </summary>
        protected float mFireDist;

        #endregion

        /// <summary>
        /// Speed the cannon bullets have.
        /// </summary>
        public float BulletSpeed
        {
            // Returns the stored speed; bullets built later by InitializeButtlets read it through
            // this getter.
            get
            {
                return mBulletSpeed;
            }
            set
            {
                mBulletSpeed = value;
                // Pushes the new speed into every pooled bullet, so a change made through
                // ImportProperties also reaches bullets that already exist; the null check covers
                // use before the pool array is allocated.
                if (mBullets != null)
                {
                    foreach (Bullet _bullet in mBullets)
                    {
                        _bullet.Speed = mBulletSpeed;
                    }
                }
            }
        }

        /// <summary>
        /// Time between the cannon bullets.
        /// </summary>
        public int TimeBetweenBullets
        {
            get
            {
                return mTimeBetweenBullets;
            }
            set
            {
                // Only stores the interval; the running countdown keeps its current value and
                // picks up the new interval at its next reload in Update or Reset.
                mTimeBetweenBullets = value;
            }
        }

        /// <summary>
        /// Returns the same marker object as StartMarker.
        /// </summary>
        public WaypointMarker EndMarker
        {
            get
            {
                return mEndMarker;
            }
        }

        /// <summary>
        /// True if the cannon is always directed towards the <see cref="DirectionMarkerEnd"/>, false otherwise.
        /// </summary>
        public bool MarkerOriented
        {
            get
            {
                return mMarkerOriented;
            }
            set
            {
                mMarkerOriented = value;
            }
        }

        public Vector2 DirectionMarkerEnd
        {
            get
            {
                return mDirectionMarkerEnd;
            }
            set
            {
                // The shot direction is recomputed only in marker mode, as the unit vector from
                // Position to the marker: a cannon at (0,0) with the marker at (30,40) gets
                // (0.6,0.8).
                mDirectionMarkerEnd = value;
                if (mMarkerOriented)
                {
                    mShotDirection = mDirectionMarkerEnd - Position;
                    mShotDirection.Normalize();
                }
            }
        }

        /// <summary>
        /// Index 0 holds the normal cannon's sheets and index 1 the fireball cannon's; the
        /// constructor picks the index. These static initializers run once, when the type is first
        /// used.
        /// </summary>
        private static readonly SpriteSheet[] CannonFireSpriteSheet = new SpriteSheet[2]
        {
            UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("CannonFire"),
            UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("FireBallCannonFire")
        };
        /// <summary>
        /// The fireball slot is null, so fireball cannons get no fire-end animation and go straight
        /// from firing to idle.
        /// </summary>
        private static readonly SpriteSheet[] CannonFireEndSpriteSheet = new SpriteSheet[2]
        {
            UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("CannonFireEnd"),
            null
        };
        private static readonly SpriteSheet[] CannonIdleSpriteSheet = new SpriteSheet[2]
        {
            UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("CannonIdle"),
            UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("FireBallCannonIdle")
        };

        /// <summary>
        /// Each animation is created hidden, on the cannon's layer, with a centered pivot; SetLayer
        /// keeps all three on the same layer.
        /// </summary>
        public UeAnimatedSprite mCannonFireAnimation;
        public UeAnimatedSprite mCannonFireEndAnimation;
        public UeAnimatedSprite mCannonIdleAnimation;


        /// <param name="position">Cannon position.</param>
        /// <param name="bulletSpeed">Speed of the cannon bullets.</param>
        /// <param name="endMarkerPosition">Position of the direction marker.</param>
        /// <param name="name">Resource name of the cannon.</param>
        public Cannon(Vector2 position, float? bulletSpeed, Vector2? endMarkerPosition, string name)
            : base(position, UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>(name), true, 50, 2.0f, Vector2.Zero, ActorType.Static)
        {
            // Contact with the player is handled in OnCollision.
            Actor.OnCollision += OnCollision;

            // Without a stored marker position, the marker goes to the right of the cannon, offset
            // by the sprite width plus 100 on X: a 64-wide sprite at (200,300) puts it at
            // (364,300).
            mEndMarker = new WaypointMarker(this, endMarkerPosition.HasValue ? endMarkerPosition.Value : position + new Vector2(m2DObject.Width + 100, 0), "waypointMarker", false);

            // A null speed falls back to 8, which overrides the field initializer of 10.
            mBulletSpeed = bulletSpeed ?? 8;
            // Ten bullets are reused in a ring, so the eleventh shot recycles the first bullet
            // even if it is still in flight.
            mBullets = new Bullet[10];
            mResourceName = name;

            // This call must come after mBullets and mResourceName are assigned, because
            // InitializeButtlets reads both.
            InitializeButtlets();

            int n = 0;
            // The match ignores case, so a name like "FireBallCannonIdle" selects index 1.
            if (name.ToLower().Contains("fireball"))
            {
                n = 1;
            }
            mCannonFireAnimation = UeAnimatedSprite.CreateSpriteSheet(CannonFireSpriteSheet[n], false);
            mCannonFireAnimation.Layer = m2DObject.Layer;
            mCannonFireAnimation.Visible = false;
            mCannonFireAnimation.CenterPivot();
            // The bullet leaves only when this animation ends, so the shot lags the trigger in
            // Update by the animation's length.
            mCannonFireAnimation.OnAnimationEnded += mCannonFireAnimation_OnAnimationEnded;
            if (CannonFireEndSpriteSheet[n] != null)
            {
                mCannonFireEndAnimation = UeAnimatedSprite.CreateSpriteSheet(CannonFireEndSpriteSheet[n], false);
                mCannonFireEndAnimation.Layer = m2DObject.Layer;
                mCannonFireEndAnimation.Visible = false;
                mCannonFireEndAnimation.CenterPivot();
                mCannonFireEndAnimation.OnAnimationEnded += mCannonFireEndAnimation_OnAnimationEnded;
            }

            mCannonIdleAnimation = UeAnimatedSprite.CreateSpriteSheet(CannonIdleSpriteSheet[n], false);
            mCannonIdleAnimation.Layer = m2DObject.Layer;
            mCannonIdleAnimation.Visible = false;
            mCannonIdleAnimation.CenterPivot();
        }

        #region Event handlers

        /// <summary>
        /// Normalizes again because in player-tracking mode Update stores the raw, unnormalized
        /// vector toward the player.
        /// </summary>
        void mCannonFireAnimation_OnAnimationEnded(object sender, EventArgs e)
        {
            mShotDirection.Normalize();
            Vector2 _newPos = Position;
            // Spawns the bullet 25 units out along the direction, so a direction of (0.6,0.8) puts
            // it at Position + (15,20).
            _newPos += mShotDirection * 25;

            mBullets[mNextFreeBullet].Shoot(_newPos, mShotDirection);
            // Advances the ring index with wraparound, so index 9 goes to 0.
            mNextFreeBullet = (mNextFreeBullet + 1) % mBullets.Length;

            if (mCannonFireEndAnimation != null)
            {
                SwitchAnimation(mCannonFireEndAnimation);
            }
            else
            {
                SwitchAnimation(mCannonIdleAnimation);
            }
        }

        void mCannonFireEndAnimation_OnAnimationEnded(object sender, EventArgs e)
        {
            SwitchAnimation(mCannonIdleAnimation);
        }
        #endregion

        /// <summary>
        /// Initializes the cannon bullets.
        /// </summary>
        protected virtual void InitializeButtlets()
        {
            // Results in "CannonBullet", or "FireBallCannonBullet" for a fireball cannon, with the
            // fireball flag passed to each bullet.
            string _resourceName = "CannonBullet";
            bool _fireballCannon = false;
            if (mResourceName.ToLower().Contains("fireball"))
            {
                _resourceName = "FireBall" + _resourceName;
                _fireballCannon = true;
            }

            for (int i = 0; i < mBullets.Length; i++)
            {
                // initialize the bullet, and it's properties.
                mBullets[i] = new Bullet(_resourceName, BulletSpeed, _fireballCannon);
            }
        }

        /// <summary>
        /// Reset cannon position, bullets.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            // Restoring mFirstShot makes the cannon fire at once on its next in-range frame; the
            // countdown is refilled for the shots that follow.
            mNextFreeBullet = 0;
            mTimeUntilNextBullet = mTimeBetweenBullets;
            mFirstShot = true;

            // Hides every pooled bullet so that none left over from before the reset is still
            // shown.
            for (int i = 0; i < mBullets.Length; i++)
            {
                mBullets[i].Visible = false;
            }
        }

        /// <summary>
        /// Destroy the cannon and it's bullets.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();

            // The bullets are destroyed together with the cannon, and the marker is detached from
            // its layer.
            for (int i = 0; i < mBullets.Length; i++)
            {
                mBullets[i].Destroy();
            }
            mEndMarker.Layer = null;
        }

        /// <summary>
        /// Set the bullets layer.
        /// </summary>
        /// <param name="layer">New layer.</param>
        public override void SetLayer(UeLayer2D layer)
        {
            foreach (Bullet _bullet in mBullets)
            {
                // Empty pool slots are skipped.
                if (_bullet != null)
                {
                    _bullet.Layer = layer;
                }
            }

            mCannonFireAnimation.Layer = layer;
            if (mCannonFireEndAnimation != null)
            {
                mCannonFireEndAnimation.Layer = layer;
            }
            mCannonIdleAnimation.Layer = layer;
        }

        /// <summary>
        /// Move the turret.
        /// </summary>
        /// <param name="position">New position.</param>
        public override void SetPosition(Vector2 position, bool isUpdate)
        {
            // Move the markers, but only if we are in the editor.
            if (GameManager.Instance.InEditor)
            {
                // In the editor the marker is dragged along by the same delta, so it keeps its
                // offset from the cannon.
                Vector2 _movementDelta = position - Position;
                mEndMarker.Position += _movementDelta;
            }
            // Refreshes the shot direction from the marker; this has an effect only in marker
            // mode.
            DirectionMarkerEnd = mEndMarker.Position;

            base.SetPosition(position, isUpdate);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Physics contacts are ignored in the editor, so placing a cannon there does not kill
            // the player.
            Actor.CollisionEnabled = !GameManager.Instance.InEditor;

            ControllableChar _player = GameManager.Instance.PlayerChar;
            if (!GameManager.Instance.InEditor && _player != null && GameManager.Instance.PlayerChar.IsAlive)
            {
                // Only the X distance is compared, and a fire distance of 0 means the cannon fires
                // at any range.
                if ((mFireDist == 0) || MathHelper.Distance(Position.X, GameManager.Instance.PlayerChar.Position.X) <= mFireDist)
                {
                    if (mFirstShot)
                    {
                        // The first shot skips the countdown entirely.
                        mFirstShot = false;
                        SwitchAnimation(mCannonFireAnimation);
                    }
                    else
                    {
                        //Decrement time until next bullet
                        mTimeUntilNextBullet -= gameTime.ElapsedGameTime.Milliseconds;

                        // calculate the new shot direction.
                        if (!MarkerOriented)
                        {
                            // Player mode aims at the player's current position every frame;
                            // marker mode keeps the direction set through DirectionMarkerEnd.
                            mShotDirection = _player.Position - (Position);
                        }
                        // Turns the sprite to match the aim, whether the direction came from the
                        // player or the marker.
                        Orientation = Util.FindAngleBetweenTwoVectors(mShotDirection, Vector2.UnitX);

                        // With the default 2000 ms interval and 16 ms frames, this trips about
                        // every 125 frames.
                        if (mTimeUntilNextBullet <= 0)
                        {
                            mTimeUntilNextBullet = TimeBetweenBullets;

                            SwitchAnimation(mCannonFireAnimation);
                        }
                    }
                }
            }
            else
            {
                // Out of range, with the player dead, or in the editor, the countdown is held
                // full, so a returning player waits a whole interval before the next non-first
                // shot.
                mTimeUntilNextBullet = TimeBetweenBullets;
            }
        }
        #region implemented abstract members of GameObject

        public override bool Enabled
        {
            get
            {
                // Enabled is backed by the sprite's visibility.
                return m2DObject.Visible;
            }
            set
            {
                m2DObject.Visible = value;
            }
        }

        public override int UpdateOrder
        {
            get
            {
                return 0;
            }
        }

        public override event EventHandler<EventArgs> EnabledChanged;

        public override event EventHandler<EventArgs> UpdateOrderChanged;
        #endregion

        private void OnCollision(object sender, UeCollisionEventArgs args)
        {
            // The player dies only on a "Colliding" event against a ControllableChar while the
            // player is alive, so repeated or other event types do nothing.
            CollidableGameObject _data = GetActorObject(args.HitTarget.Actor);
            if (_data != null && _data is ControllableChar && GameManager.Instance.PlayerChar != null && args.CollisionEventType == UeCollisionEventType.Colliding && GameManager.Instance.PlayerChar.IsAlive)
            {
                GameManager.Instance.PlayerChar.Die();
            }
        }

        #region serialization

        /// <summary>
        /// Serialize the current cannon object.
        /// </summary>
        /// <param name="objectNode">XmlNode in which to serialize the cannon.</param>
        /// <returns>True if the serialization was successfull, false otherwise.</returns>
        public override bool EditorSerialize(XmlElement objectNode)
        {
            base.EditorSerialize(objectNode);

            // Numbers are written in the invariant culture so that decimals use '.', and
            // markerOriented is written as "True" or "False", which bool.TryParse reads back.
            objectNode.SetAttribute("resourceName", mResourceName);
            objectNode.SetAttribute("timeBetweenBullets", mTimeBetweenBullets.ToString(CultureInfo.InvariantCulture));
            objectNode.SetAttribute("endMarkerPosition", LevelLoader.SerializeVector2(mEndMarker.Position));
            objectNode.SetAttribute("speed", BulletSpeed.ToString(CultureInfo.InvariantCulture));
            objectNode.SetAttribute("markerOriented", mMarkerOriented.ToString(CultureInfo.InvariantCulture));
            objectNode.SetAttribute("fireDist", mFireDist.ToString(CultureInfo.InvariantCulture));

            // Always reports success.
            return true;
        }

        #endregion

        #region parameter import/export

        /// <summary>
        /// These strings are the display labels used as keys in the property dictionaries, so
        /// export and import must use the same ones.
        /// </summary>
        protected const string EndDirectionMarkerKey = "End Direction Marker";
        protected const string VelocityKey = "Speed";
        protected const string TimeBetweenBulletsKeys = "Time Between Bullets";
        protected const string MarkerOrientedKey = "Marker Oriented";
        protected const string FireDistKey = "Fire Distance (0 = always)";

        public override Dictionary<string, string> ExportProperties()
        {
            Dictionary<string, string> _properties = new Dictionary<string, string>();
            _properties.Add(VelocityKey, BulletSpeed.ToString(CultureInfo.InvariantCulture));
            _properties.Add(TimeBetweenBulletsKeys, mTimeBetweenBullets.ToString(CultureInfo.InvariantCulture));
            _properties.Add(MarkerOrientedKey, mMarkerOriented.ToString());
            _properties.Add(FireDistKey, mFireDist.ToString(CultureInfo.InvariantCulture));
            return _properties;
        }

        public override void ImportProperties(Dictionary<string, string> properties)
        {
            // A missing key leaves its setting unchanged, while a malformed value makes Parse
            // throw. Speed goes through BulletSpeed so the pool is updated, and fire distance is
            // written to the field directly.
            if (properties.ContainsKey(VelocityKey))
            {
                BulletSpeed = float.Parse(properties[VelocityKey], CultureInfo.InvariantCulture);
            }
            if (properties.ContainsKey(TimeBetweenBulletsKeys))
            {
                TimeBetweenBullets = int.Parse(properties[TimeBetweenBulletsKeys], CultureInfo.InvariantCulture);
            }
            if (properties.ContainsKey(MarkerOrientedKey))
            {
                MarkerOriented = bool.Parse(properties[MarkerOrientedKey]);
            }
            if (properties.ContainsKey(FireDistKey))
            {
                mFireDist = float.Parse(properties[FireDistKey], CultureInfo.InvariantCulture);
            }
        }

        #endregion

        public static Cannon InstantiateFromXmlElement(XElement element)
        {
            // default velocity
            float _speed = 8;
            // The attributes speed, position, endMarkerPosition, timeBetweenBullets and
            // markerOriented must be present, because .Value is read without a null check;
            // resourceName and fireDist are optional.
            float.TryParse(element.Attribute("speed").Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out _speed);
            string _resourceName = "CannonIdle";

            if (element.Attribute("resourceName") != null)
            {
                _resourceName = element.Attribute("resourceName").Value;
            }

            // The stored marker position is always passed, so the constructor's default marker
            // placement is not used here.
            Cannon _result = new Cannon(LevelLoader.UnserializeVector2(element.Attribute("position").Value), _speed, LevelLoader.UnserializeVector2(element.Attribute("endMarkerPosition").Value), _resourceName);

            int _timeBetweenBullets;
            // An unparsable interval keeps the 2000 ms default.
            if (int.TryParse(element.Attribute("timeBetweenBullets").Value, out _timeBetweenBullets))
            {
                _result.TimeBetweenBullets = _timeBetweenBullets;
            }

            bool _markerOriented = false;
            if (bool.TryParse(element.Attribute("markerOriented").Value, out _markerOriented))
            {
                // This is set after construction, so the shot direction stays at its default until
                // DirectionMarkerEnd is assigned again, for example through SetPosition or
                // RecalculateDirection.
                _result.MarkerOriented = _markerOriented;
            }

            float _fireDist;
            if (element.Attribute("fireDist") != null && float.TryParse(element.Attribute("fireDist").Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out _fireDist))
            {
                _result.mFireDist = _fireDist;
            }

            ParentUnserialize(element, _result);

            return _result;
        }

        public WaypointMarker StartMarker
        {
            get { return mEndMarker; }
        }

        public void RecalculateDirection()
        {
            // Re-reads the marker position; the direction changes only when the cannon is in
            // marker mode.
            DirectionMarkerEnd = mEndMarker.Position;
        }
    }
}
