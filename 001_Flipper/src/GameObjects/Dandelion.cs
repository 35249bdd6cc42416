/*
 * Models a kinematic obstacle that, on its first collision, swaps from a seeded sprite to a bare
 * stick sprite and releases eight seeds that drift inside a rectangle spanned by two waypoint
 * markers. The markers follow the object while in the editor, are written out as XML attributes,
 * and feed IdleArea through RecalculateDirection. Seeds are updated only through the owner's
 * Update once it has been shaken. Each seed wanders inside IdleArea and bounces off its edges,
 * flees faster when it enters part of the player's box, and steers back toward the area's centre
 * if fleeing left it outside.
 */
using System;
using System.Collections.Generic;
using UnleashedEngine2D;
using Microsoft.Xna.Framework;
using System.Xml;
using Microsoft.Xna.Framework.Graphics;

using Flipper.LevelLoading;
using UnleashedEngine2D.GameScene.MultiplePlaneSystem;
using System.Xml.Linq;
using UnleashedEngine2D.GameScene.Scene2D;
using UnleashedEngine2D.Helpers;
using UnleashedEngine2D.Physics.PhsicsWrapper;

namespace Flipper.GameObjects
{
    public class Dandelion : CollidableGameObject, IMoveableObject
    {
        public WaypointMarker StartMarker { get { return mStartMarker; } }
        public WaypointMarker EndMarker { get { return mEndMarker; } }
        public Rectangle IdleArea { get; set; } // in global coordinates where the top-left and bottom-right are marked with the markers

        public Dandelion(Vector2 position)
            : base(position, UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>("Dandelion"), 0, Vector2.Zero, ActorType.Kinematic)
        {
            // Default markers sit 150 px to each side, the start two sprite heights above and the
            // end half a height below, so a 100 px tall sprite at (500,400) gives markers
            // (350,200) and (650,450) and an IdleArea of 350,200,300,250.
            mStartMarker = new WaypointMarker(this, new Vector2(position.X - 150, position.Y - 2 * m2DObject.Height), "waypointMarker", false);
            mEndMarker = new WaypointMarker(this, new Vector2(position.X + 150, position.Y + m2DObject.Height * .5f), "waypointMarker", false);
            // Must run after both markers exist, since IdleArea is built only from their
            // positions.
            RecalculateDirection();
            Actor.CollisionEnabled = false;
            Actor.OnCollision += OnCollision;

            // initialize seeds
            for (int i = 0; i < NumberOfSeeds; ++i)
            {
                // Each seed copies the owner's Layer now; SetLayer reassigns it later if the layer
                // changes.
                mSeeds.Add(new DandelionSeed(this));
            }

            // Keeps the sprite created by the base class so Reset and OnCollision can swap
            // m2DObject between the two images.
            mWithSeeds = m2DObject;
            mWithoutSeeds = new UeSprite(UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>("DandelionStick"));
            mWithoutSeeds.CenterPivot();
            // Runs last so the seeds and both sprites already exist when their visibility is set.
            Reset();
        }

        public override void Reset()
        {
            base.Reset();

            foreach (var seed in mSeeds)
            {
                seed.Visible = false;
                seed.RecalculateDirection(); // in the "done" state it has a weird angle
            }

            mShaken = false;
            // After a shake m2DObject points at the stick sprite; restoring it makes drawing and
            // Enabled act on the seeded image again.
            m2DObject = mWithSeeds;
            mWithSeeds.Visible = true;
            mWithoutSeeds.Visible = false;
        }

        public override void SetPosition(Vector2 position, bool isUpdate)
        {
            // Markers are dragged along only in the editor; during play, moving the dandelion
            // leaves IdleArea fixed in world space. Dragging by (10,-5) shifts both markers and
            // the rectangle by the same amount.
            if (GameManager.Instance.InEditor)
            {
                var difference = position - Position;
                mStartMarker.Position += difference;
                mEndMarker.Position += difference;
                RecalculateDirection();
            }
            // Called after the difference is taken, because the difference depends on the old
            // Position.
            base.SetPosition(position, isUpdate);
        }

        public override void SetLayer(UeLayer2D layer)
        {
            // Seeds and markers are separate sprites, so they would stay on the old layer unless
            // moved here.
            base.SetLayer(layer);

            foreach (var seed in mSeeds)
            {
                seed.Layer = layer;
            }


            mStartMarker.Layer = layer;
            mEndMarker.Layer = layer;
        }

        public override void Destroy()
        {
            base.Destroy();

            foreach (var seed in mSeeds)
            {
                seed.Layer = null;
            }


            mStartMarker.Layer = null;
            mEndMarker.Layer = null;
        }

        /// <summary>
        /// Acts only on the first collision; mShaken blocks repeats until Reset clears it. The
        /// stick sprite takes the seeded sprite's position and layer before it becomes m2DObject,
        /// so the swap does not jump.
        /// </summary>
        private void OnCollision(object o, UeCollisionEventArgs args)
        {
            if (!mShaken)
            {
                mShaken = true;

                mWithoutSeeds.Position = mWithSeeds.Position;
                mWithoutSeeds.Layer = mWithSeeds.Layer;
                mWithoutSeeds.Visible = true;
                m2DObject = mWithoutSeeds;

                mWithSeeds.Visible = false;

                for (int i = 0; i < NumberOfSeeds; ++i)
                {
                    mSeeds[i].Activate();
                }
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // Marker visibility is recomputed every frame, so leaving the editor hides them on the
            // next Update.
            mStartMarker.Visible = GameManager.Instance.InEditor;
            mEndMarker.Visible = GameManager.Instance.InEditor;

            // Seeds are hidden until Activate, and they are moved only after the shake.
            if (mShaken)
            {
                foreach (var seed in mSeeds)
                {
                    seed.Update(gameTime);
                }
            }

        }

        public void RecalculateDirection()
        {
            // Width and height are end minus start, truncated to int. If the end marker lies left
            // of or above the start marker they turn negative, and Rectangle.Contains is then
            // false for every point.
            IdleArea = new Rectangle((int)mStartMarker.Position.X, (int)mStartMarker.Position.Y,
                                     (int)(mEndMarker.Position.X - mStartMarker.Position.X),
                                     (int)(mEndMarker.Position.Y - mStartMarker.Position.Y));
        }

        /// <summary>
        /// Adds the two marker positions to the base attributes, in the same format
        /// InstantiateFromXmlElement reads.
        /// </summary>
        public override bool EditorSerialize(XmlElement objectNode)
        {
            base.EditorSerialize(objectNode);
            objectNode.SetAttribute("startMarkerPosition", LevelLoader.SerializeVector2(mStartMarker.Position));
            objectNode.SetAttribute("endMarkerPosition", LevelLoader.SerializeVector2(mEndMarker.Position));

            return true;
        }

        public static Dandelion InstantiateFromXmlElement(XElement element)
        {
            var position = LevelLoader.UnserializeVector2(element.Attribute("position").Value);
            // The constructor places default markers relative to the position; the saved marker
            // positions then override them when present.
            var dandelion = new Dandelion(position);
            ParentUnserialize(element, dandelion);

            //this is for old formats. markers where initialized in the ctor
            try
            {
                // If only the end attribute is missing, the start marker has already moved.
                // IdleArea is recalculated after this block.
                dandelion.StartMarker.Position = LevelLoader.UnserializeVector2(element.Attribute("startMarkerPosition").Value);
                dandelion.EndMarker.Position = LevelLoader.UnserializeVector2(element.Attribute("endMarkerPosition").Value);
            }
            catch (Exception)
            {
            }

            // Rebuilds IdleArea from whichever marker positions were applied.
            dandelion.RecalculateDirection();
            return dandelion;
        }

        // private fields
        private const int NumberOfSeeds = 8;

        private readonly WaypointMarker mStartMarker;
        private readonly WaypointMarker mEndMarker;
        private bool mShaken;
        private Ue2DObject mWithSeeds, mWithoutSeeds;

        private List<DandelionSeed> mSeeds = new List<DandelionSeed>();

        #region IMovableObject implementation

        /// <summary>
        /// Follows whichever sprite is current, so after a shake it shows or hides the stick image.
        /// </summary>
        public override bool Enabled { get { return m2DObject.Visible; } set { m2DObject.Visible = value; } }
        public override int UpdateOrder { get { return 0; } }
        public override event EventHandler<EventArgs> EnabledChanged;
        public override event EventHandler<EventArgs> UpdateOrderChanged;

        #endregion
    }

    /// <summary>
    /// A seed sprite that moves only while Visible, driven by its owner's IdleArea and by the
    /// player's position.
    /// </summary>
    public class DandelionSeed : UeSprite
    {
        private const int Velocity = 40; // px per second
        private const int RunningAwayVelocity = 180; // px per second

        public DandelionSeed(Dandelion owner)
            : base(DandelionSeedTexture)
        {
            mOwner = owner;
            Layer = owner.Layer;
            Visible = false;
        }

        public void Update(GameTime gameTime)
        {
            if (Visible)
            {
                var deltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

                // Speed is in pixels per second along a unit direction: a 1/60 s frame moves a
                // seed about 0.67 px when idle and 3 px when fleeing.
                Position += mCurrentDirection * (mRunningAway ? RunningAwayVelocity : Velocity) * deltaTime;

                // Truncated to a Point because Rectangle.Contains takes integer coordinates.
                var globalPosition = new Point((int)Position.X, (int)Position.Y);

                // go in opposite direction at the bounds of the idle area
                if (!mRunningAway && !mReturning)
                {
                    int signX, signY;
                    // Each axis that is out of bounds gets a sign pointing back inside with a
                    // random magnitude, and each in-bounds axis keeps its component. A seed to the
                    // right of the area gets X = -r with Y unchanged, and the result is then
                    // normalized. A point exactly on the right or bottom edge counts as outside
                    // but gets a sign of 0 on that axis.
                    if (!mOwner.IdleArea.Contains(globalPosition))
                    {
                        signX = 0;
                        if (globalPosition.X < mOwner.IdleArea.X)
                        {
                            signX = 1;
                        }
                        else if (globalPosition.X > mOwner.IdleArea.X + mOwner.IdleArea.Width)
                        {
                            signX = -1;
                        }

                        signY = 0;
                        if (globalPosition.Y < mOwner.IdleArea.Y)
                        {
                            signY = 1;
                        }
                        else if (globalPosition.Y > mOwner.IdleArea.Y + mOwner.IdleArea.Height)
                        {
                            signY = -1;
                        }

                        mCurrentDirection = new Vector2(signX == 0 ? mCurrentDirection.X : signX * Util.RandomBetweenF(0, 1),
                                                        signY == 0 ? mCurrentDirection.Y : signY * Util.RandomBetweenF(0, 1));
                        mCurrentDirection.Normalize();
                    }
                    else
                    {
                        // sometimes change your mind
                        if (Util.RandomBetween(0, 100) == 0)
                        {
                            // Picks a fresh random direction when Util.RandomBetween(0, 100)
                            // returns 0.
                            RecalculateDirection();
                        }
                    }
                }

                if (GameManager.Instance.PlayerChar != null)
                {
                    var playerBox = GameManager.Instance.PlayerChar.BoundingBox;
                    // Halving width and height while keeping X and Y leaves only the top-left
                    // quarter of the player's bounding box as the trigger zone.
                    playerBox.Width = (int)(playerBox.Width * .5f);
                    playerBox.Height = (int)(playerBox.Height * .5f);
                    if (!mRunningAway && GameManager.Instance.PlayerChar != null && playerBox.Contains(globalPosition))
                    {
                        mRunningAway = true;
                        mReturning = false;
                        // The flee direction is random and is not aimed away from the player.
                        mCurrentDirection = new Vector2(Util.RandomBetweenF(-1, 1), Util.RandomBetweenF(-1, 1));
                        mCurrentDirection.Normalize();
                    }
                    else if (mRunningAway && GameManager.Instance.PlayerChar != null && !playerBox.Contains(globalPosition))
                    {
                        // Fleeing ends once the seed leaves the trigger zone. If it is then
                        // outside IdleArea it heads for the centre; otherwise it resumes
                        // wandering.
                        mRunningAway = false;

                        if (!mOwner.IdleArea.Contains(globalPosition))
                        {
                            mReturning = true;
                            mCurrentDirection = new Vector2(mOwner.IdleArea.Center.X, mOwner.IdleArea.Center.Y) - Position;
                            mCurrentDirection.Normalize();
                        }
                    }
                    else if (mReturning)
                    {
                        // While returning, the bounce logic is skipped, so the seed flies straight
                        // until it is back inside the area.
                        if (mOwner.IdleArea.Contains(new Point((int)Position.X, (int)Position.Y)))
                        {
                            mReturning = false; // no need to run back anymore
                        }
                    }
                }
                // Spins in the direction chosen by Activate, at a random rate of up to π radians
                // per second, redrawn every frame.
                Orientation += mRotationSignal * deltaTime * Util.RandomBetweenF(0, (float)Math.PI);
            }
        }

        public void RecalculateDirection()
        {
            mCurrentDirection = new Vector2(Util.RandomBetweenF(-1, 1), Util.RandomBetweenF(-1, 1));
            mCurrentDirection.Normalize();
        }

        public void Activate()
        {
            Visible = true;
            // Starts 43 px above the owner's position, with no rotation.
            Position = mOwner.Position - new Vector2(0, 43); // seed fall approx. half a seed lower
            Orientation = 0;
            // Sets the spin to 1 when RandomBetween(0, 2) returns 0, and to -1 otherwise.
            mRotationSignal = Util.RandomBetween(0, 2) == 0 ? 1 : -1;
        }

        private Dandelion mOwner;
        private Vector2 mCurrentDirection;
        private bool mRunningAway;
        private bool mReturning;
        private int mRotationSignal;

        /// <summary>
        /// Loaded once when the type is initialized, so the resource manager must be ready before
        /// the first seed is created.
        /// </summary>
        private static Texture2D DandelionSeedTexture = UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>("DandelionSeed");
    }
}
