/*
 * Builds an inverter strip from a start and an end waypoint marker. It fills the space between
 * them with a grid of animated tiles and adds one hidden collider across the strip's width. When
 * the player character touches the collider, every tile plays its activation animation and the
 * player's vertical sense is flipped: gravity is reversed for the cat character, and the other
 * characters are told to invert. Moving the start marker or calling RecalculateDirection destroys
 * and rebuilds the whole grid and collider, so the tiles and the collider are never edited in
 * place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnleashedEngine2D;
using UnleashedEngine2D.GameScene;
using Microsoft.Xna.Framework;
using UnleashedEngine2D.GameScene.MultiplePlaneSystem;
using UnleashedEngine2D.Physics.PhsicsWrapper;
using System.Xml;
using Flipper.LevelLoading;
using System.Xml.Linq;
using UnleashedEngine2D.GameScene.Scene2D;
using Microsoft.Xna.Framework.Graphics;
using UnleashedEngine2D.Components;

namespace Flipper.GameObjects
{
    /// <summary>
    /// Coordinates three pieces: the start and end markers, the element grid in mElements, and
    /// mCollider. mWidth and mHeight are tile counts, not pixels. mElementWidth and mElementHeight
    /// hold the pixel size of one tile.
    /// </summary>
    public class BigInverter : IGameObject, IMoveableObject
    {
        private readonly string mResourceName;
        private WaypointMarker mStartMarker;
        private WaypointMarker mEndMarker;
        private int mWidth = 0;
        private int mHeight = 0;
        private int mElementWidth = 0;
        private int mElementHeight = 0;
        private BigInverterCollider mCollider;

        internal List<BigInverterElement> Elements 
        {
            get { return mElements; }
        }

        private List<BigInverterElement> mElements = new List<BigInverterElement>();

        /// <summary>
        /// The inverted flag is set only when both markers are given and the start lies below the
        /// end. The first tile is built before the markers because their default positions are
        /// derived from its size. Without a start marker, the start defaults to the top-left corner
        /// of a tile centred on position, and the end to one tile further right and down. In that
        /// case no collider is created until RecalculateDirection runs.
        /// </summary>
        public BigInverter(Vector2 position, Vector2? startMarkerPosition, Vector2? endMarkerPosition)
        {
            mResourceName = "BigInverter";

            bool inverted = false;
            if (startMarkerPosition != null && endMarkerPosition != null && startMarkerPosition.Value.Y > endMarkerPosition.Value.Y)
            {
                inverted = true;
            }

            this.mElements.Add(new BigInverterElement(startMarkerPosition != null ? startMarkerPosition.Value : position, mResourceName, inverted));
            this.mElementWidth = mElements[0].Width;
            this.mElementHeight = mElements[0].Height;

            this.mStartMarker = new WaypointMarker(this, startMarkerPosition != null ? startMarkerPosition.Value : position - new Vector2(this.mElementWidth * 0.5f, this.mElementHeight * 0.5f), "waypointMarker", false);
            this.mEndMarker = new WaypointMarker(this, endMarkerPosition != null ? endMarkerPosition.Value : this.mStartMarker.Position + new Vector2(mElementWidth, mElementHeight), "waypointMarker", false);
            this.mWidth = 1;
            this.mHeight = 1;

            if (startMarkerPosition != null)
            {
                RecalculateDirection();
            }
        }

        #region IMovingPlatformObject Members

        public Vector2 StartPosition
        {
            get { return this.mStartMarker.StartPosition; }
            set { this.mStartMarker.StartPosition = value; }
        }

        public Vector2 Position
        {
            get { return this.mStartMarker.Position; }
        }

        /// <summary>
        /// Width and Height are constant values and do not grow with the number of tiles;
        /// BoundingBox gives the marker-based extent.
        /// </summary>
        public int Width
        {
            get { return 90; }
        }

        public int Height
        {
            get { return 18; }
        }

        public UeLayer2D Layer
        {
            get { return this.mElements[0].Layer; }
        }

        /// <summary>
        /// The origin is always the start marker, and the size is the absolute distance to the end
        /// marker on each axis. The collider's Update uses this rectangle to decide when the player
        /// has left the strip.
        /// </summary>
        public Rectangle BoundingBox
        {
            get
            {
                return new Rectangle(
                    (int)this.mStartMarker.Position.X,
                    (int)this.mStartMarker.Position.Y,
                    (int)Math.Abs(this.mEndMarker.Position.X - this.mStartMarker.Position.X),
                    (int)Math.Abs(this.mEndMarker.Position.Y - this.mStartMarker.Position.Y));
            }
        }

        public Color ColorToMultiply
        {
            get
            {
                return this.mElements[0].ColorToMultiply;
            }
            set
            {
                foreach (var element in this.mElements)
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
            get;
            set;
        }

        /// <summary>
        /// Reports false for an empty grid, because ClearElements can leave mElements empty.
        /// </summary>
        public bool Visible
        {
            get
            {
                return this.mElements.Count > 0 && this.mElements[0].Visible;
            }
            set
            {
                foreach (var element in this.mElements)
                {
                    element.Visible = value;
                }
            }
        }
        #endregion

        #region IMovableObject Members

        public WaypointMarker StartMarker 
        {
            get { return this.mStartMarker; }
        }

        
        public WaypointMarker EndMarker 
        {
            get { return this.mEndMarker; }
        }

        #endregion

        #region IGameObject Members
        /// <summary>
        /// Tiles and the collider are destroyed, and clearing the markers' layers takes them off
        /// screen.
        /// </summary>
        public void Destroy()
        {
            this.ClearElements();
            if (this.mCollider != null) { this.mCollider.Destroy(); }
            this.mStartMarker.Layer = null;
            this.mEndMarker.Layer = null;
        }

        #endregion

        private void ClearElements()
        {
            foreach (var element in this.mElements)
            {
                element.Destroy();
            }
            this.mElements.Clear();
        }

        /// <summary>
        /// Tile counts truncate the marker distance divided by the tile size, then clamp to at
        /// least 1. For example, a horizontal distance of 200 with 90-pixel tiles gives 2 columns.
        /// A negative distance, such as an end marker above the start, also gives 1. The layer is
        /// read before ClearElements because that call destroys the tile it is read from.
        /// </summary>
        public void RecalculateDirection()
        {
            this.mWidth = Math.Max(1, (int)((this.mEndMarker.Position.X - this.mStartMarker.Position.X) / this.mElements[0].Width));
            this.mHeight = Math.Max(1, (int)((this.mEndMarker.Position.Y - this.mStartMarker.Position.Y) / this.mElements[0].Height));

            var curLayer = this.mElements[0].Layer;
            this.ClearElements();

            if (this.mCollider != null) { this.mCollider.Destroy(); }
            // The collider is one row high (18 pixels) and spans all columns. By default it is
            // centred half the grid's height below the start marker. When inverted, the offset
            // becomes 18 minus half the grid height. For example, one row of tile height h gives
            // h/2 normally, and 18 - h/2 when inverted.
            int width = this.mWidth * this.mElementWidth;
            int height = 18;
            float vertDiff = this.mHeight * this.mElementHeight * 0.5f;
            if (mStartMarker.Position.Y > mEndMarker.Position.Y)
            {
                vertDiff = -vertDiff + height;
            }
            this.mCollider = new BigInverterCollider(
                this,
                this.mStartMarker.Position + new Vector2(width * 0.5f, vertDiff),
                width,
                height);
            mCollider.Layer = curLayer;


            // Columns form the outer loop and rows the inner one, so the list is column-major.
            // SetPosition walks mElements with a single index in the same order. Each tile is
            // centred in its cell, offset from the start marker by half a tile plus its column and
            // row times the tile size.
            for (int i = 0; i < this.mWidth; ++i)
            {
                for (int j = 0; j < this.mHeight; ++j)
                {
                    var inverterElement = new BigInverterElement(
                        this.mStartMarker.Position + new Vector2(this.mElementWidth * 0.5f + i * this.mElementWidth,
                                                     this.mElementHeight * 0.5f + j * this.mElementHeight), 
                                                     this.mResourceName,
                                                     mStartMarker.Position.Y > mEndMarker.Position.Y);
                    inverterElement.SetLayer(curLayer);
                    this.mElements.Add(inverterElement);
                }
            }
        }

        #region IEditableObject Members

        /// <summary>
        /// Properties are ignored on import and exported empty, because the object's state is held
        /// only by its two marker positions.
        /// </summary>
        public void ImportProperties(Dictionary<string, string> properties)
        {
            return;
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

        }

        #endregion


        #region ISerializableObject Members



        /// <summary>
        /// Update-time calls (isUpdate true) are ignored. The end marker is shifted by the same
        /// delta first, because that delta is computed from the old start position. If mStartMarker
        /// were assigned earlier, the delta would be zero. The closing RecalculateDirection
        /// rebuilds every tile from the new markers anyway.
        /// </summary>
        public void SetPosition(Vector2 position, bool isUpdate)
        {
            if (!isUpdate)
            {
                this.mEndMarker.Position += position - mStartMarker.Position;

                int index = 0;
                for (int i = 0; i < mWidth; ++i)
			    {
                    for (int j = 0; j < mHeight; ++j)
			        {
                        this.mElements[index].SetPosition(this.mElements[index].Position + position - mStartMarker.Position, isUpdate);
                        index++;
			        }
			    }

                mStartMarker.Position = position;
                this.RecalculateDirection();
            }
        }

        public void SetScale(Vector2 scale)
        {
            //do nothing
        }

        public void SetOrientation(float orientation)
        {
            //do nothing
        }

        #endregion

        #region IGameObject Members

        /// <summary>
        /// The markers are shown only in the editor; in play they are given a null layer so they
        /// stay hidden. The collider's layer is set only by RecalculateDirection.
        /// </summary>
        public void SetLayer(UeLayer2D layer)
        {
            if (GameManager.Instance.InEditor)
            {
                mStartMarker.Layer = layer;
                mEndMarker.Layer = layer;
            }
            else
            {
                mStartMarker.Layer = null;
                mEndMarker.Layer = null;
            }
            foreach (var element in this.mElements)
            {
                element.SetLayer(layer);
            }
        }

        #endregion

        #region IEditableObject Members

        /// <summary>
        /// The getter reads only the first tile and assumes the grid is not empty, while the setter
        /// applies to every tile.
        /// </summary>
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

        #endregion

        #region ISerializableObject Members

        /// <summary>
        /// Only the two marker positions and the resource name are written. The tile grid is
        /// rebuilt from the markers on load.
        /// </summary>
        public bool EditorSerialize(System.Xml.XmlElement objectNode)
        {
            objectNode.SetAttribute("type", this.GetType().Name);
            objectNode.SetAttribute("startMarkerPosition", LevelLoader.SerializeVector2(this.mStartMarker.Position));
            objectNode.SetAttribute("endMarkerPosition", LevelLoader.SerializeVector2(this.mEndMarker.Position));
            objectNode.SetAttribute("resourceName", mResourceName);

            return true;
        }

        #endregion


        #region ISerializableObject Members


        /// <summary>
        /// Position is passed as Vector2.Zero because the supplied start marker takes its place. A
        /// missing marker attribute makes Attribute return null, and reading .Value then throws
        /// NullReferenceException.
        /// </summary>
        public static BigInverter InstantiateFromXmlElement(XElement element)
        {
            var inverter = new BigInverter(
                Vector2.Zero,
                LevelLoader.UnserializeVector2(element.Attribute("startMarkerPosition").Value),
                LevelLoader.UnserializeVector2(element.Attribute("endMarkerPosition").Value));

            return inverter;
        }

        #endregion
    }

    /// <summary>
    /// One visual tile that swaps which sprite m2DObject points to. The default sprite comes from
    /// the base object, and the activation sprite is created hidden on the same layer. Both are
    /// flipped vertically for an inverted strip.
    /// </summary>
    internal class BigInverterElement : NonCollidableGameObject
    {
        private UeAnimatedSprite DefaultAnimation;
        private UeAnimatedSprite ActiveAnimation;

        public BigInverterElement(Vector2 position, string resourceName, bool inverted)
            : base(position, resourceName, true)
        {
            DefaultAnimation = m2DObject as UeAnimatedSprite;
            ActiveAnimation = UeAnimatedSprite.CreateSpriteSheet(
                UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("BigInverterActivate"),
                false);
            ActiveAnimation.OnAnimationEnded += OnActiveAnimationEnded;
            ActiveAnimation.Layer = this.m2DObject.Layer;
            ActiveAnimation.Visible = false;
            ActiveAnimation.CenterPivot();

            if (inverted)
            {
                DefaultAnimation.FlipEffect = SpriteEffects.FlipVertically;
                ActiveAnimation.FlipEffect = SpriteEffects.FlipVertically;
            }
        }

        /// <summary>
        /// Both sprites are moved to the new layer together, so a later swap does not bring in a
        /// sprite from an old layer.
        /// </summary>
        public override void SetLayer(UeLayer2D layer)
        {
            this.DefaultAnimation.Layer = layer;
            this.ActiveAnimation.Layer = layer;
        }

        /// <summary>
        /// When the activation animation ends, the tile returns to its idle sprite, so activation
        /// plays once per trigger.
        /// </summary>
        private void OnActiveAnimationEnded(object sender, EventArgs e)
        {
            SwitchAnimation(this.DefaultAnimation);
        }

        /// <summary>
        /// Does nothing if the requested sprite is already current, so repeated triggers during
        /// activation do not restart it. Otherwise the incoming sprite is rewound and copies
        /// position, orientation, tint and flip from the outgoing sprite before the old one is
        /// hidden.
        /// </summary>
        private void SwitchAnimation(UeAnimatedSprite anim)
        {
            if (!m2DObject.Equals(anim))
            {
                anim.ResetAnimation();
                anim.Position = this.Position;
                anim.Orientation = m2DObject.Orientation;
                anim.Visible = true;
                anim.ColorToMultiply = m2DObject.ColorToMultiply;
                anim.FlipEffect = m2DObject.FlipEffect;

                m2DObject.Visible = false;
                m2DObject = anim;
            }
        }

        public void PlayActiveAnimation()
        {
            this.SwitchAnimation(ActiveAnimation);
        }

        /// <summary>
        /// Enabled maps straight onto the visibility of whichever sprite is current.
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
    }

    /// <summary>
    /// An invisible trigger strip whose collision handler fires the inverter. mAlreadyActivated
    /// latches after one trigger, so the player flips only once per pass through the strip.
    /// </summary>
    internal class BigInverterCollider : CollidableGameObject
    {
        private bool mAlreadyActivated = false;
        private BigInverter mBigInverter;

        public BigInverterCollider(BigInverter bigInverter, Vector2 position, int width, int height)
            : base(position, UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("BigInverter"), true, width, height, 0, new Vector2(0, 55), ActorType.Static)
        {
            mBigInverter = bigInverter;
            this.Actor.CollisionEnabled = false;
            Actor.OnCollision += OnCollision;
            m2DObject.Visible = false;
        }

        /// <summary>
        /// Always reports false, because the collider's sprite is only a shape carrier and is
        /// hidden in the constructor.
        /// </summary>
        public bool Visible
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Reacts only to a Colliding event from a controllable character while not latched.
        /// Multiplying gravity by (1, -1) keeps its horizontal part and negates the vertical. For
        /// example, (0, 9.8) becomes (0, -9.8). Any player type other than the cat or Flipper
        /// character is cast to GirlChar.
        /// </summary>
        private void OnCollision(object o, UeCollisionEventArgs args)
        {
            var actor = CollidableGameObject.GetActorObject(args.HitTarget.Actor);
            if (!mAlreadyActivated && 
                args.CollisionEventType == UeCollisionEventType.Colliding && 
                actor is Flipper.GameObjects.Characters.ControllableChar)
            {
                foreach (var inverter in mBigInverter.Elements)
                {
                    inverter.PlayActiveAnimation();
                }
                if (GameManager.Instance.PlayerChar is Flipper.GameObjects.Characters.PlatformerCatChar)
                {
                    GameManager.Instance.ChangeGravity(UnleashedEngine.Instance.GetSceneManager().Gravity * new Vector2(1, -1));

                    ((Flipper.GameObjects.Characters.PlatformerCatChar)GameManager.Instance.PlayerChar).VerticalImpulse(350);
                }
                else if (GameManager.Instance.PlayerChar is Flipper.GameObjects.Characters.FlipperChar)
                {
                    ((Flipper.GameObjects.Characters.FlipperChar)GameManager.Instance.PlayerChar).Invert();
                }
                else
                {
                    ((Flipper.GameObjects.Characters.GirlChar)GameManager.Instance.PlayerChar).Invert();
                }
                mAlreadyActivated = true;
            }
        }

        /// <summary>
        /// The physics actor is snapped to the sprite's position each frame. The latch is released
        /// only once the player's bounding box no longer intersects the inverter's marker
        /// rectangle. Until then, continuous contact cannot trigger a second flip.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (Actor.Position != m2DObject.Position)
            {
                Actor.Position = m2DObject.Position;
            }

            var player = GameManager.Instance.PlayerChar;
            if (mAlreadyActivated && player != null)
            {
                if (!player.BoundingBox.Intersects(mBigInverter.BoundingBox))
                {
                    mAlreadyActivated = false;
                }
            }
            
            base.Update(gameTime);
        }
    }
}
