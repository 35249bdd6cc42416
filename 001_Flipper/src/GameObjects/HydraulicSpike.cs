using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Flipper.GameObjects.Characters;
using Flipper.LevelLoading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TiledLib;
using UnleashedEngine2D;
using UnleashedEngine2D.GameScene.MultiplePlaneSystem;
using UnleashedEngine2D.GameScene.Scene2D;
using UnleashedEngine2D.Physics.PhsicsWrapper;

namespace Flipper.GameObjects
{
    /// <summary>
    /// This is the class that represents the hydraulic spike
    /// </summary>
    public class HydraulicSpike : Ue2DSceneNode, IGameObject
    {
        /// <summary>
        /// Represents the four states this spike can be in
        /// </summary>
        private enum State
        {
            Hidden,
            Showing,
            Visible,
            Hiding
        }
        // The resource names of the sprites that make up this spike
        private const string spikeResource = "HydraulicSpike";
        private const string baseSpikeResource = "HydraulicSpikeBase";

        // The two collidable and non collidable part of the spike
        private CollidableGameObject mSpike;
        private NonCollidableGameObject mBase;
        // A bounding box that encapsulates both the spike and base
        private Rectangle mBoundingBox;
        // How much the the spike needs to be moved to be inside the base
        private float mSpikeOffset;
        // The direction the spike moves, by default Vector2.UnitX
        private Vector2 mDir = Vector2.UnitX;
        // The current velocity the spike moves at
        private float mCurrentVelocity;
        // The state that we want this spike to be in when level starts
        private State mInitialState;
        // The current state this spike is in
        private State mState;

        // The time in seconds that the spike will take to be visible
        private float mTimeToShow = 0.1f;
        // The time in seconds that the spike will take to be hidden
        private float mTimeToHide = 0.1f;
        // The time in seconds that the spike will stay hidden before showing
        private float mTimeHidden = 1.0f;
        // The time in seconds that the spike will stay visible before hide
        private float mTimeVisible = 1.0f;
        // The current time in seconds in the cycle
        private float mCurTime;
        // The distance the spike will travel to get visible
        private float mDistToTravel;

        /// <summary>
        /// Constructor that takes a position and wether its initial state is visible or not
        /// </summary>
        /// <param name="position"></param>
        /// <param name="hidden"></param>
        public HydraulicSpike(Vector2 position, bool hidden)
        {
            //Create the collidable part of the spike
            Texture2D spikeTex = UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>(spikeResource);
            float w = spikeTex.Width / 2.0f;
            float h = spikeTex.Height / 2.0f;
            List<Vector2> vertices = new List<Vector2>();
            // This is a triangle whose tip sits at the left middle (-w, 0) and whose back edge
            // runs down the right side. Moving against the direction pushes the tip outward.
            vertices.Add(new Vector2(w, h));
            vertices.Add(new Vector2(-w, 0));
            vertices.Add(new Vector2(w, -h));
            mSpike = new CollidableGameObject(position, spikeTex, vertices, 0, ActorType.Kinematic, true);
            mSpike.Actor.IgnoreGravity = true;
            mSpike.Actor.FixedRotation = true;
            mSpike.Actor.Enabled = true;
            mSpike.Actor.OnCollision += this.OnCollision;
            // We set the spike offset so when it shows it will stop when coincide with the base
            mSpikeOffset = w - w * .5f;
            mDistToTravel = w;

            //Create the non collidable part of the spike
            mBase = new NonCollidableGameObject(position, baseSpikeResource, false);

            // Set a bounding box of both the spike and the base
            mBoundingBox = new Rectangle(Math.Min(mSpike.BoundingBox.X, mBase.BoundingBox.X), Math.Min(mSpike.BoundingBox.Y, mBase.BoundingBox.Y),
                                Math.Max(Math.Abs(mSpike.BoundingBox.X - mSpike.BoundingBox.Right), Math.Abs(mBase.BoundingBox.X - mBase.BoundingBox.Right)),
                        Math.Max(Math.Abs(mSpike.BoundingBox.Y - mSpike.BoundingBox.Bottom), Math.Abs(mBase.BoundingBox.Y - mBase.BoundingBox.Bottom)));

            // Set the initial state of the spike
            mInitialState = State.Visible;
            if (hidden)
                mInitialState = State.Hidden;
            mState = mInitialState;
        }

        /// <summary>
        /// Sets the spike in the correct place depending on the state and orientation of the object
        /// </summary>
        private void CorrectSpikeyPosition()
        {
            mSpike.Orientation = Orientation;
            // The direction is rebuilt from the base orientation, so velocity and placement follow
            // any rotation set through SetOrientation.
            mDir = new Vector2((float)Math.Cos(Orientation), (float)Math.Sin(Orientation));
            if (mState == State.Hidden)
            {
                // When hidden, the spike sits offset along the direction into the base.
                mSpike.Position = mBase.Position + mDir * mSpikeOffset;
            }
            else if (mState == State.Visible)
            {
                // When visible, it is moved back by the full travel distance. With w = 64 that
                // puts it at 32 - 64 = -32 along the direction.
                mSpike.Position = mBase.Position + mDir * (mSpikeOffset - mDistToTravel);
            }
        }
        /// <summary>
        /// Handles the logic of the collision, resets the PlayerChar if they collide with the spike in the collision response
        /// </summary>
        /// <param name="o">The object firing the collision event</param>
        /// <param name="args">The collision event</param>
        private void OnCollision(object o, UeCollisionEventArgs args)
        {
            // Only the Colliding event kills, and only when the actor hit is the player's
            // and the player is still alive, so the player does not die twice.
            if (args.CollisionEventType == UeCollisionEventType.Colliding
                && GameManager.Instance.PlayerChar != null
                && GameManager.Instance.PlayerChar.Actor == args.HitTarget.Actor
                 && GameManager.Instance.PlayerChar.IsAlive)
            {
                GameManager.Instance.PlayerChar.Die();
            }
        }

        /// <summary>
        /// Serializes this object and all its properties
        /// </summary>
        /// <param name="objectNode">The element to attach new nodes and attributes to</param>
        /// <returns>Wether the serialization succeeded</returns>
        public bool EditorSerialize(XmlElement objectNode)
        {
            //Save the position
            objectNode.SetAttribute("position", LevelLoader.SerializeVector2(this.Position));
            // Save the orientation
            objectNode.SetAttribute("orientation", Orientation.ToString(CultureInfo.InvariantCulture));
            // Save the state of the spike
            objectNode.SetAttribute("hidden", (mInitialState == State.Hidden).ToString());
            //Save the type of Object
            objectNode.SetAttribute("type", GetType().Name);
            return true;
        }



        #region Ue2DSceneNode Elements

        public override bool Enabled
        {
            get
            {
                return mSpike.Visible && mBase.Visible;
            }
            set
            {
                mSpike.Visible = value;
                mBase.Visible = value;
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

        /// <summary>
        /// The static method used to create a HydraulicSpike from an XML element
        /// </summary>
        /// <param name="element"> The XML element with the data needed to create a HydraulicSpike</param>
        /// <returns></returns>
        public static HydraulicSpike InstantiateFromXmlElement(XElement element)
        {
            HydraulicSpike flags = new HydraulicSpike(
                     LevelLoader.UnserializeVector2(element.Attribute("position").Value),
                     bool.Parse(element.Attribute("hidden").Value));
            // The orientation is set after construction so that CorrectSpikeyPosition places the
            // spike along the loaded direction.
            flags.SetOrientation(float.Parse(element.Attribute("orientation").Value, CultureInfo.InvariantCulture));
            return flags;
        }



        #region IGameObject Elements

        /// <summary>
        /// The start position of this spike 
        /// </summary>
        public Vector2 StartPosition
        {
            get
            {
                return mBase.Position;
            }
            set
            {
                // Both parts get the same start position. The spike is then corrected relative to
                // the base after a reset.
                mBase.StartPosition = value;
                mSpike.StartPosition = value;
            }
        }

        /// <summary>
        /// The position of this spike
        /// </summary>
        public Vector2 Position
        {
            get
            {
                return mBase.Position;
            }
        }

        /// <summary>
        /// The width of this spike
        /// </summary>
        public int Width
        {
            get
            {
                return mSpike.Width;
            }
        }

        /// <summary>
        /// The height of this spike
        /// </summary>
        public int Height
        {
            get
            {
                return mSpike.Height;
            }
        }

        /// <summary>
        /// The layer of the object
        /// </summary>
        public UeLayer2D Layer
        {
            get
            {
                return mSpike.Layer;
            }
        }

        /// <summary>
        /// The bounding rectangle that contains this spike and its base
        /// </summary>
        public Rectangle BoundingBox
        {
            get
            {
                return mBoundingBox;
            }
        }

        /// <summary>
        /// The color that tints this spike
        /// </summary>
        public Color ColorToMultiply
        {
            get
            {
                return mSpike.ColorToMultiply;
            }
            set
            {
                mSpike.ColorToMultiply = value;
                mBase.ColorToMultiply = value;
            }
        }

        /// <summary>
        /// The scale of this object
        /// </summary>
        public Vector2 Scale
        {
            get
            {
                return mSpike.Scale;
            }
        }

        /// <summary>
        /// The orientation of this spike in radians
        /// </summary>
        public float Orientation
        {
            get
            {
                return mBase.Orientation;
            }
        }

        /// <summary>
        /// Whether this spike is visible or not
        /// </summary>
        public bool Visible
        {
            get
            {
                return mBase.Visible;
            }
            set
            {
                mSpike.Visible = value;
                mBase.Visible = value;
            }
        }

        /// <summary>
        /// Destroys this spike
        /// </summary>
        public void Destroy()
        {
            mSpike.Destroy();
            mBase.Destroy();
        }

        /// <summary>
        /// Resets this spike
        /// </summary>
        public void Reset()
        {
            mSpike.Reset();
            mBase.Reset();
            mCurrentVelocity = 0;
            mCurTime = 0;
            // A spike that was mid-cycle is snapped back to its initial state with a zeroed timer.
            mState = mInitialState;
            // The position is corrected once the state is restored to the initial state.
            CorrectSpikeyPosition();
        }

        /// <summary>
        /// Sets the position for this spike
        /// </summary>
        /// <param name="position">The position we want to set</param>
        public void SetPosition(Vector2 position, bool isUpdate)
        {
            // Only the base is moved. The spike is always re-placed from the base, and the
            // bounding box is rebuilt afterwards.
            mBase.SetPosition(position, isUpdate);
            CorrectSpikeyPosition();
            // Reset the bounding box position
            mBoundingBox = new Rectangle(Math.Min(mSpike.BoundingBox.X, mBase.BoundingBox.X), Math.Min(mSpike.BoundingBox.Y, mBase.BoundingBox.Y),
                                Math.Max(Math.Abs(mSpike.BoundingBox.X - mSpike.BoundingBox.Right), Math.Abs(mBase.BoundingBox.X - mBase.BoundingBox.Right)),
                           Math.Max(Math.Abs(mSpike.BoundingBox.Y - mSpike.BoundingBox.Bottom), Math.Abs(mBase.BoundingBox.Y - mBase.BoundingBox.Bottom)));
        }

        /// <summary>
        /// Sets the scale of this object
        /// </summary>
        /// <param name="scale">The scale we want to set</param>
        public void SetScale(Vector2 scale)
        {
        }

        /// <summary>
        /// Sets the orientation of this spike 
        /// </summary>
        /// <param name="orientation">The orientation in radians</param>
        public void SetOrientation(float orientation)
        {
            mBase.SetOrientation(orientation);
            CorrectSpikeyPosition();
        }

        /// <summary>
        /// Sets the layer of this spike
        /// </summary>
        /// <param name="layer">The new layer</param>
        public void SetLayer(UeLayer2D layer)
        {
            mSpike.SetLayer(layer);
            mBase.SetLayer(layer);
        }

        /// <summary>
        /// Import some properties of a spike
        /// </summary>
        /// <param name="properties">The properties mapped as a dictionary of string,string pairs</param>
        public void ImportProperties(Dictionary<string, string> properties)
        {
        }

        /// <summary>
        /// Export some properties of a spike
        /// </summary>
        /// <returns>The properties mapped as a dictionary of string,string pairs</returns>
        public Dictionary<string, string> ExportProperties()
        {
            return null;
        }
        #endregion

        /// <summary>
        /// The main Update logic of this spike
        /// </summary>
        /// <param name="gameTime">The main GameTime object with elapsed time, total time and so on</param>
        public override void Update(GameTime gameTime)
        {
            ControllableChar player = GameManager.Instance.PlayerChar;
            // While there is no player or the player is dead, the spike is frozen and its timer
            // does not advance.
            if (player == null || !player.IsAlive)
            {
                mSpike.Actor.LinearVelocity = Vector2.Zero;
                return;
            }
            mSpike.Actor.CollisionEnabled = !GameManager.Instance.InEditor;
            // Milliseconds is only the millisecond component of the elapsed time, so a frame of 1
            // s or more loses its whole seconds.
            float delta = gameTime.ElapsedGameTime.Milliseconds * .001f;
            mCurTime += delta;
            switch (mState)
            {
                case State.Hidden:
                    // On each transition the timer is zeroed rather than carried over, so any
                    // overshoot past a threshold is dropped and the cycle drifts longer.
                    if (mCurTime >= mTimeHidden)
                    {
                        // Start showing
                        mCurrentVelocity = -mDistToTravel / mTimeToShow;
                        mCurTime = 0;
                        mState = State.Showing;
                    }
                    break;
                case State.Showing:
                    if (mCurTime >= mTimeToShow)
                    {
                        // Stop
                        mCurrentVelocity = 0;
                        mCurTime = 0;
                        mState = State.Visible;
                    }
                    break;
                case State.Visible:
                    if (mCurTime >= mTimeVisible)
                    {
                        // Start hiding
                        mCurrentVelocity = mDistToTravel / mTimeToHide; ;
                        mCurTime = 0;
                        mState = State.Hiding;
                    }
                    break;
                case State.Hiding:
                    if (mCurTime >= mTimeToHide)
                    {
                        // Stop
                        mCurrentVelocity = 0;
                        mCurTime = 0;
                        mState = State.Hidden;
                    }
                    break;
            }
            // The velocity is in units per second, so the spike covers the travel distance over
            // the show or hide time.
            mSpike.Actor.LinearVelocity = mDir * mCurrentVelocity;
        }
    }
}
