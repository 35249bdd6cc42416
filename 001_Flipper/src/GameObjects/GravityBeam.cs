/*
 * A gravity beam fills the rectangle between a start and an end waypoint marker with a grid of
 * sprite tiles, and places one invisible collider over the whole grid. RecalculateDirection
 * derives the grid size from the marker distance, then destroys and rebuilds every tile and the
 * collider. Moving the beam, or loading it with a saved start marker, rebuilds the grid this way.
 * When the player enters the collider, gravity is flipped or the player is inverted, depending on
 * the player's character type. The collider then stays latched until the player's box leaves the
 * beam's marker rectangle.
 */
namespace Flipper.GameObjects
{
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using System.Xml.Linq;
    using Flipper.GameObjects.Characters;
    using Flipper.LevelLoading;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using UnleashedEngine2D;
    using UnleashedEngine2D.GameScene.MultiplePlaneSystem;
    using UnleashedEngine2D.GameScene.Scene2D;
    using UnleashedEngine2D.Helpers;
    using UnleashedEngine2D.Physics.PhsicsWrapper;

    public class GravityBeam : IGameObject, IMoveableObject
    {
        /// <summary>
        /// Tiles are stored in column-major order (i outer, j inner), so the list always holds
        /// mWidth * mHeight entries once RecalculateDirection has run. SetPosition depends on that
        /// count.
        /// </summary>
        private List<GravityBeamElement> mElements = new List<GravityBeamElement>();
        private readonly string mResourceName;

        private WaypointMarker mStartMarker;
        private WaypointMarker mEndMarker;

        private int mWidth;
        private int mHeight;

        /// <summary>
        /// The size of one tile on screen; for horizontal beams the texture's width and height are
        /// stored swapped, because each tile is rotated 90 degrees.
        /// </summary>
        private int mElementWidth;
        private int mElementHeight;

        private bool mHorizontal;
        /// <summary>
        /// Stays null until the first RecalculateDirection, so a beam built without a start marker
        /// position has no collider yet.
        /// </summary>
        private GravityBeamCollider mCollider;

        public GravityBeam(Vector2 position, Vector2? startMarkerPosition, Vector2? endMarkerPosition, bool horizontal)
        {
            mResourceName = "gravity-changer";
            // This first tile exists so that its texture size can be read; RecalculateDirection
            // replaces it.
            mElements.Add(new GravityBeamElement(startMarkerPosition.HasValue ? startMarkerPosition.Value : position, mResourceName));
            if (horizontal)
            {
                mElements[0].Orientation = MathHelper.ToRadians(90);
                mElementWidth = mElements[0].Height;
                mElementHeight = mElements[0].Width;
                // By default the start marker sits at the top-left corner of a one-tile beam
                // centred on position, and the end marker sits one tile further along both axes.
                this.mStartMarker = new WaypointMarker(this, startMarkerPosition.HasValue ? startMarkerPosition.Value : position - new Vector2(mElementHeight * 0.5f, mElementWidth * 0.5f), "waypointMarker", false);
                this.mEndMarker = new WaypointMarker(this, endMarkerPosition.HasValue ? endMarkerPosition.Value : mStartMarker.Position + new Vector2(mElementHeight, mElementWidth), "waypointMarker", false);
            }
            else
            {
                mElementWidth = mElements[0].Width;
                mElementHeight = mElements[0].Height;
                this.mStartMarker = new WaypointMarker(this, startMarkerPosition.HasValue ? startMarkerPosition.Value : position - new Vector2(mElementWidth * 0.5f, mElementHeight * 0.5f), "waypointMarker", false);
                this.mEndMarker = new WaypointMarker(this, endMarkerPosition.HasValue ? endMarkerPosition.Value : mStartMarker.Position + new Vector2(mElementWidth, mElementHeight), "waypointMarker", false);
            }
            mHorizontal = horizontal;
            this.mWidth = 1;
            this.mHeight = 1;

            // Beams loaded from a level always pass a start marker, so they get their full grid
            // and collider right away.
            if (startMarkerPosition.HasValue)
            {
                RecalculateDirection();
            }
        }

        public Vector2 StartPosition
        {
            get
            {
                return mStartMarker.StartPosition;
            }
            set
            {
                mStartMarker.StartPosition = value;
            }
        }

        public Vector2 Position
        {
            get
            {
                return mStartMarker.Position;
            }
        }

        public int Width
        {
            get
            {
                //We want to move it anyway
                return 400;
            }
        }

        public int Height
        {
            get
            {
                //We want to move it anyway
                return 10;
            }
        }

        public UeLayer2D Layer
        {
            get
            {
                return mElements[0].Layer;
            }
        }

        /// <summary>
        /// The rectangle runs from the start marker to the end marker and does not depend on the
        /// tile grid. The collider uses it to decide when the player has left the beam.
        /// </summary>
        public Rectangle BoundingBox
        {
            get
            {
                return new Rectangle((int)mStartMarker.Position.X, (int)mStartMarker.Position.Y, (int)(mEndMarker.Position.X - mStartMarker.Position.X), (int)(mEndMarker.Position.Y - mStartMarker.Position.Y));
            }
        }

        public Color ColorToMultiply
        {
            get
            {
                return mElements[0].ColorToMultiply;
            }

            set
            {
                foreach (var element in mElements)
                {
                    element.ColorToMultiply = value;
                }
            }
        }

        public Vector2 Scale
        {
            get { return Vector2.One; }
        }

        public float Orientation
        {
            get; set;
        }

        public bool Visible
        {
            get
            {
                // The count check keeps this getter usable after Destroy or ClearElements has
                // emptied the list.
                return mElements.Count > 0 && mElements[0].Visible;
            }

            set
            {
                foreach (var element in mElements)
                {
                    element.Visible = value;
                }
            }
        }

        public WaypointMarker StartMarker
        {
            get
            {
                return mStartMarker;
            }
        }

        public WaypointMarker EndMarker
        {
            get
            {
                return mEndMarker;
            }
        }

        /// <summary>
        /// Markers are detached by clearing their layer, which is also how Reset hides them outside
        /// the editor.
        /// </summary>
        public void Destroy()
        {
            ClearElements();
            if (mCollider != null)
            {
                mCollider.Destroy();
            }
            mStartMarker.Layer = null;
            mEndMarker.Layer = null;
        }

        private void ClearElements()
        {
            foreach (var element in mElements)
            {
                element.Destroy();
            }
            this.mElements.Clear();
        }

        /// <summary>
        /// Tile counts are the marker distance divided by the tile size, truncated, with a minimum
        /// of 1. For example, with 32x64 vertical tiles and markers 100 apart in X and 200 apart in
        /// Y, the grid is 3 by 3, covering 96x192, and the collider is centred at start + (48, 96).
        /// A start marker at or beyond the end marker still gives one tile. The list must hold at
        /// least one tile when this is called, because mElements[0] supplies both the sizes and the
        /// layer.
        /// </summary>
        public void RecalculateDirection()
        {
            if (mHorizontal)
            {
                mWidth = Math.Max(1, (int)((mEndMarker.Position.X - mStartMarker.Position.X) / mElements[0].Height));
                mHeight = Math.Max(1, (int)((mEndMarker.Position.Y - mStartMarker.Position.Y) / mElements[0].Width));
            }
            else
            {
                mWidth = Math.Max(1, (int)((mEndMarker.Position.X - mStartMarker.Position.X) / mElements[0].Width));
                mHeight = Math.Max(1, (int)((mEndMarker.Position.Y - mStartMarker.Position.Y) / mElements[0].Height));
            }

            // The layer is read before ClearElements destroys the tile it comes from.
            var layer = mElements[0].Layer;
            ClearElements();

            if (mCollider != null)
            {
                mCollider.Destroy();
            }

            // The element sizes are already swapped for horizontal beams, so one rule fits both.
            int width = mWidth * mElementWidth;
            int height = mHeight * mElementHeight;
            mCollider = new GravityBeamCollider(this, mStartMarker.Position + new Vector2(width * 0.5f, height * 0.5f),
                UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>(mResourceName), width, height);
            mCollider.Layer = layer;
            
            for (int i = 0; i < mWidth; i++)
            {
                for (int j = 0; j < mHeight; j++)
                {
                    // Each tile is centred in its cell: the cell at (i, j) has its centre at start
                    // + (16 + 32i, 32 + 64j) for 32x64 tiles.
                    var element = new GravityBeamElement(mStartMarker.Position + new Vector2(mElementWidth * 0.5f + i * mElementWidth, mElementHeight * 0.5f + j * mElementHeight), mResourceName);
                    if (mHorizontal)
                    {
                        element.Orientation = MathHelper.ToRadians(90);
                    }
                    element.Layer = layer;
                    mElements.Add(element);
                }
            }
        }

        /// <summary>
        /// Beam settings are not exchanged as properties: import ignores its input, and both export
        /// versions return an empty dictionary. EditorSerialize carries the beam's state instead.
        /// </summary>
        public void ImportProperties(Dictionary<string, string> properties)
        {
        }

        public Dictionary<string, string> ExportProperties()
        {
            return new Dictionary<string, string>();
        }

        Dictionary<string, string> IMoveableObject.ExportProperties()
        {
            return new Dictionary<string, string>();
        }

        public void Reset()
        {
            // Markers can only be seen and dragged in the editor; in play they get no layer.
            if (GameManager.Instance.InEditor)
            {
                mStartMarker.Layer = Layer;
                mEndMarker.Layer = Layer;
            }
            else
            {
                mStartMarker.Layer = null;
                mEndMarker.Layer = null;
            }
        }

        /// <summary>
        /// Only non-update moves are applied. The shift is measured from the old start marker, so
        /// the end marker and tiles must be moved before the start marker is reassigned.
        /// RecalculateDirection then rebuilds the tiles and collider at the new place.
        /// </summary>
        public void SetPosition(Vector2 position, bool isUpdate)
        {
            if (!isUpdate)
            {
                mEndMarker.Position += position - mStartMarker.Position;
                int counter = 0;
                for (int i = 0; i < mWidth; i++)
                {
                    for (int j = 0; j < mHeight; j++)
                    {
                        mElements[counter].SetPosition(mElements[counter].Position + position - mStartMarker.Position, isUpdate);
                        counter++;
                    }
                }
                mStartMarker.Position = position;
                RecalculateDirection();
            }
        }

        public void SetScale(Vector2 scale)
        {
            //Do nothing
        }

        public void SetOrientation(float orientation)
        {
            //Do nothing
        }

        public void SetLayer(UeLayer2D layer)
        {
            this.mStartMarker.Layer = layer;
            this.mEndMarker.Layer = layer;
           
            foreach (var element in mElements)
            {
                element.Layer = layer;
            }
        }

        public bool Enabled
        {
            get
            {
                return mElements[0].Enabled;
            }
            set
            {
                foreach (var element in mElements)
                {
                    element.Enabled = value;
                }
            }
        }

        /// <summary>
        /// resourceName is written out, but InstantiateFromXmlElement does not read it, because the
        /// constructor always uses the same resource.
        /// </summary>
        public bool EditorSerialize(XmlElement objectNode)
        {
            objectNode.SetAttribute("type", this.GetType().Name);
            objectNode.SetAttribute("startMarkerPosition", LevelLoader.SerializeVector2(mStartMarker.Position));
            objectNode.SetAttribute("endMarkerPosition", LevelLoader.SerializeVector2(mEndMarker.Position));
            objectNode.SetAttribute("horizontal", this.mHorizontal.ToString());
            objectNode.SetAttribute("resourceName", this.mResourceName);
            return true;
        }

        /// <summary>
        /// Both marker attributes are required. A missing or unparsable horizontal attribute gives
        /// a vertical beam. Passing a start marker makes the constructor build the full grid at
        /// once.
        /// </summary>
        public static GravityBeam InstantiateFromXmlElement(XElement element)
        {
            bool horizontal = false;
            if (element.Attribute("horizontal") != null)
            {
                bool.TryParse(element.Attribute("horizontal").Value, out horizontal);
            }
            var res = new GravityBeam(Vector2.Zero, LevelLoader.UnserializeVector2(element.Attribute("startMarkerPosition").Value), LevelLoader.UnserializeVector2(element.Attribute("endMarkerPosition").Value), horizontal);
            return res;
        }
    }

    class GravityBeamElement : NonCollidableGameObject
    {
        public GravityBeamElement(Vector2 position, string resourceName)
            : base(position, resourceName, false)
        {
        }
    }

    /// <summary>
    /// Trigger that covers the whole beam grid. It fires once per pass: it latches on the first
    /// contact with the player's character and unlatches in Update once the player's box no longer
    /// meets the beam.
    /// </summary>
    class GravityBeamCollider : CollidableGameObject
    {
        private bool mAlreadyActivated = false;
        private GravityBeam mBeam;

        public GravityBeamCollider(GravityBeam beam, Vector2 position, Texture2D texture, int width, int height)
            : base(position, texture, width, height, 0, Vector2.Zero, ActorType.Dynamic)
        {
            mBeam = beam;
            this.Actor.CollisionEnabled = false;
            this.Actor.IgnoreGravity = true;
            this.Actor.OnCollision += OnCollision;
        }

        /// <summary>
        /// This hides the base Visible only when the collider is accessed through this type; calls
        /// through a base-class reference still see the inherited property.
        /// </summary>
        public new bool Visible
        {
            get
            {
                return false;
            }
        }

        private void OnCollision(object o, UeCollisionEventArgs args)
        {
            CollidableGameObject actorObject = CollidableGameObject.GetActorObject(args.HitTarget.Actor);
            if (!mAlreadyActivated)
            {
                // Only a Colliding event with a ControllableChar activates the beam. The effect
                // then depends on GameManager's player type: for the cat character the vertical
                // gravity component is negated, for example (0, 9.8) becomes (0, -9.8); the
                // flipper and girl characters call Invert.
                if (args.CollisionEventType == UeCollisionEventType.Colliding && actorObject is ControllableChar)
                {
                    var player = GameManager.Instance.PlayerChar;
                    if (player is PlatformerCatChar)
                    {
                        GameManager.Instance.ChangeGravity(UnleashedEngine.Instance.GetSceneManager().Gravity * new Vector2(1, -1));
                    }
                    else if (player is FlipperChar)
                    {
                        ((FlipperChar)GameManager.Instance.PlayerChar).Invert();
                    }
                    else if (player is GirlChar)
                    {
                        ((GirlChar)GameManager.Instance.PlayerChar).Invert();
                    }
                    // The latch is set whenever a ControllableChar triggers the beam, even if the
                    // player is none of the three types handled above.
                    mAlreadyActivated = true;
                }
            }
        }

        public override void Update(GameTime gameTime)
        {
            // The physics actor is pinned to the sprite's position, so the trigger follows the
            // sprite and is not moved by physics.
            if (Actor.Position != m2DObject.Position)
            {
                Actor.Position = m2DObject.Position;
            }

            ControllableChar player = GameManager.Instance.PlayerChar;
            if (mAlreadyActivated && player != null)
            {
                if (!player.BoundingBox.Intersects(mBeam.BoundingBox))
                {
                    mAlreadyActivated = false;
                }
            }
            base.Update(gameTime);
        }
    }
}
