/*
 * Builds a grid of trigger tiles between two waypoint markers. Touching any tile either sets the
 * player's speed multiplier or inverts gravity toward a chosen direction, and leaving the field
 * undoes the change. A field starts as a single tile; when saved marker positions are supplied,
 * RecalculateDirection replaces it with as many whole tiles as fit between the markers. All tiles
 * hold the same list through Field, so a tile the player leaves can pass its undo duty to a tile
 * that is still touched. Moves, visibility, tint, layer and enabling apply to every tile.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Flipper.GameObjects.Characters;
using Flipper.LevelLoading;
using Microsoft.Xna.Framework;
using UnleashedEngine2D;
using UnleashedEngine2D.Components;
using UnleashedEngine2D.GameScene.MultiplePlaneSystem;
using UnleashedEngine2D.GameScene.Scene2D;
using UnleashedEngine2D.Input;
using UnleashedEngine2D.Physics.PhsicsWrapper;

namespace Flipper.GameObjects
{
    public class DirectionField : IGameObject, IMoveableObject
    {
        public WaypointMarker StartMarker { get { return mStartMarker; } }
        public WaypointMarker EndMarker { get { return mEndMarker; } }

        /// <summary>
        /// This list is shared with every tile through Field. It is cleared and refilled in place
        /// and never replaced, so tiles always see the current grid.
        /// </summary>
        private List<DirectionFieldElement> mElements = new List<DirectionFieldElement>();
        private readonly Vector2 mSpeedMultiplier;
        private readonly bool mGravityUp;
        /// <summary>
        /// Selects the mode and is true only through the gravity constructor. In gravity mode
        /// mSpeedMultiplier stays the zero vector; in speed mode mGravityUp stays false.
        /// </summary>
        private readonly bool mUseGravity;
        private string mResourceName;
        private WaypointMarker mStartMarker;
        private WaypointMarker mEndMarker;
        /// <summary>
        /// Grid size in tiles; RecalculateDirection keeps it at least 1, and SetPosition relies on
        /// it matching the tile count.
        /// </summary>
        private int mWidth;
        private int mHeight;
        private int mElementWidth;
        private int mElementHeight;

        /// <summary>
        /// Speed mode. The first tile goes at the start marker position if one is given, else at
        /// position. When markers are given, this tile only supplies the tile size, because Init
        /// then rebuilds the grid.
        /// </summary>
        public DirectionField(Vector2 position, Vector2 speedMultiplier, string resourceName,
            Vector2? startMarkerPosition, Vector2? endMarkerPosition)
        {
            mElements.Add(new DirectionFieldElement(startMarkerPosition ?? position,
                UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>(resourceName), speedMultiplier));
            mSpeedMultiplier = speedMultiplier;

            Init(position, resourceName, startMarkerPosition, endMarkerPosition);
        }

        public DirectionField(Vector2 position, bool gravityUp, string resourceName,
            Vector2? startMarkerPosition, Vector2? endMarkerPosition)
        {
            mElements.Add(new DirectionFieldElement(startMarkerPosition ?? position,
                UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>(resourceName), gravityUp));
            mGravityUp = gravityUp;
            mUseGravity = true;

            Init(position, resourceName, startMarkerPosition, endMarkerPosition);
        }

        private void Init(Vector2 position, string resourceName,
            Vector2? startMarkerPosition, Vector2? endMarkerPosition)
        {
            // Reads the tile size from the first tile, so Init must run after the constructor's
            // single Add.
            mElementWidth = mElements[0].Width;
            mElementHeight = mElements[0].Height;
            // Without saved markers the start marker lands on the tile's top-left corner. For
            // example, a 64×64 tile at (100, 100) gives (68, 68), and the end marker goes one tile
            // further, at (132, 132).
            mStartMarker = new WaypointMarker(
                this,
                startMarkerPosition ?? (position - new Vector2(mElementWidth * 0.5f, mElementHeight * 0.5f)),
                "waypointMarker", false
            );
            mEndMarker = new WaypointMarker(
                this,
                endMarkerPosition ?? (mStartMarker.Position + new Vector2(mElementWidth, mElementHeight)),
                "waypointMarker", false
            );
            mResourceName = resourceName;
            mWidth = 1;
            mHeight = 1;
            mElements[0].Field = mElements;
            // Only a saved start marker triggers a rebuild; a new field stays one tile, with
            // mWidth and mHeight at 1.
            if (startMarkerPosition != null)
            {
                RecalculateDirection();
            }
        }

        public void Destroy()
        {
            // After this mElements is empty, so members that index mElements[0] (Width, Height,
            // Layer, ColorToMultiply, Enabled, RecalculateDirection) would throw.
            ClearElements();
            mStartMarker.Layer = null;
            mEndMarker.Layer = null;
        }

        private void ClearElements()
        {
            foreach (var element in mElements)
            {
                element.Destroy();
            }
            mElements.Clear();
        }

        public void RecalculateDirection()
        {
            // Counts whole tiles only, truncating. Start (0, 0) and end (200, 100) with 64×64
            // tiles give 3 by 1, and the remainder is not covered. A negative or too short span
            // still gives 1.
            mWidth = Math.Max(1, (int) ((mEndMarker.Position.X - mStartMarker.Position.X) / mElements[0].Width));
            mHeight = Math.Max(1, (int) ((mEndMarker.Position.Y - mStartMarker.Position.Y) / mElements[0].Height));
            // The layer and tile size are read before ClearElements empties the list.
            var layer = mElements[0].Layer;
            ClearElements();
            // Columns are outer and rows inner, so tile (i, j) lands at index i * mHeight + j, the
            // order SetPosition walks. Each tile is centred at start + (w/2 + i*w, h/2 + j*h);
            // with 64×64 tiles the first one sits at start + (32, 32).
            for (int i = 0; i < mWidth; i++)
            {
                for (int j = 0; j < mHeight; j++)
                {
                    DirectionFieldElement element;
                    if (mUseGravity) {
                        element = new DirectionFieldElement(
                            mStartMarker.Position + new Vector2(mElementWidth * 0.5f + i * mElementWidth, mElementHeight * 0.5f + j * mElementHeight),
                            UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>(mResourceName), mGravityUp);
                    } else {
                        element = new DirectionFieldElement(
                            mStartMarker.Position + new Vector2(mElementWidth * 0.5f + i * mElementWidth, mElementHeight * 0.5f + j * mElementHeight),
                            UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>(mResourceName), mSpeedMultiplier);
                    }
                    // New tiles take the old first tile's layer and the shared list.
                    element.Layer = layer;
                    element.Field = mElements;
                    mElements.Add(element);
                }
            }
        }
        
        public void ImportProperties(Dictionary<string, string> properties)
        {
        }

        public Dictionary<string, string> ExportProperties()
        {
            return new Dictionary<string, string>();
        }
        
        /// <summary>
        /// Explicit interface implementation: calls made through IMoveableObject land here, and the
        /// public method serves other callers. Both return no properties.
        /// </summary>
        Dictionary<string, string> IMoveableObject.ExportProperties()
        {
            return new Dictionary<string, string>();
        }

        public Vector2 StartPosition { 
            get { return mStartMarker.StartPosition; }
            set { mStartMarker.StartPosition = value; }
        }
        /// <summary>
        /// This is the field's top-left corner, taken from the start marker, not its centre.
        /// </summary>
        public Vector2 Position { get { return mStartMarker.Position; } }
        /// <summary>
        /// Size of a single tile, not of the whole field; BoundingBox spans the markers.
        /// </summary>
        public int Width { get { return ((Ue2DObject) mElements[0].AnimatedSprite).Width; } }
        public int Height { get { return ((Ue2DObject) mElements[0].AnimatedSprite).Height; } }
        public UeLayer2D Layer { get { return mElements[0].Layer; } }
        public Rectangle BoundingBox { get { return new Rectangle((int) mStartMarker.Position.X, (int) mStartMarker.Position.Y, (int) (mEndMarker.Position.X - mStartMarker.Position.X), (int) (mEndMarker.Position.Y - mStartMarker.Position.Y)); } }
        public Color ColorToMultiply { 
            get { return mElements[0].ColorToMultiply; }
            set
            {
                foreach (var element in mElements)
                {
                    element.ColorToMultiply = value;
                }
            }
        }
        public Vector2 Scale { get { return Vector2.One; } }
        public float Orientation { get { return 0.0f; } }
        public bool Visible
        {
            get {return mElements.Count > 0 && mElements[0].Visible;}
            set
            {
                foreach (var element in mElements)
                {
                    element.Visible = value;
                }
            }
        }
        public void Reset()
        {
            foreach (var element in mElements)
            {
                var animatedSprite = element.AnimatedSprite;
                if (animatedSprite != null) animatedSprite.ResetAnimation();
            }
            // In the editor with tiles present, the markers join the first tile's layer; otherwise
            // their layer is null.
            if (GameManager.Instance.InEditor && mElements.Count > 0)
            {
                mStartMarker.Layer = mElements[0].Layer;
                mEndMarker.Layer = mElements[0].Layer;
            }
            else
            {
                mStartMarker.Layer = null;
                mEndMarker.Layer = null;
            }
        }

        public void SetPosition(Vector2 position, bool isUpdate)
        {
            if (!isUpdate)
            {
                // The offset position minus start is applied to the end marker and to each tile
                // before the start marker moves; moving the start marker first would make the
                // offset zero. Moving start (0, 0) to (50, 10) shifts every tile and the end
                // marker by (50, 10).
                mEndMarker.Position += position - mStartMarker.Position;

                var elementIndex = 0;
                for (int i = 0; i < mWidth; i++)
                {
                    for (int j = 0; j < mHeight; j++)
                    {
                        mElements[elementIndex].SetPosition(mElements[elementIndex].Position + position - mStartMarker.Position,  isUpdate);
                        elementIndex++;
                    }
                }
                
                mStartMarker.Position = position;
            }
        }

        public void SetScale(Vector2 scale)
        {
        }

        public void SetOrientation(float orientation)
        {
        }

        public void SetLayer(UeLayer2D layer)
        {
            mStartMarker.Layer = layer;
            mEndMarker.Layer = layer;
            foreach (var element in mElements)
            {
                element.Layer = layer;
            }
        }

        public bool Enabled
        {
            get { return ((Ue2DSceneNode) mElements[0]).Enabled; }
            set
            {
                foreach (var element in mElements)
                {
                    ((Ue2DSceneNode) element).Enabled = value;
                }
            }
        }

        public bool EditorSerialize(XmlElement objectNode)
        {
            objectNode.SetAttribute("type", GetType().Name);
            objectNode.SetAttribute("speedMultiplier", LevelLoader.SerializeVector2(mSpeedMultiplier));
            // Both mode values are always written. bool.ToString gives True or False, which
            // Boolean.TryParse reads back.
            objectNode.SetAttribute("gravityUp", mGravityUp.ToString());
            objectNode.SetAttribute("useGravity", mUseGravity.ToString());
            objectNode.SetAttribute("startMarkerPosition", LevelLoader.SerializeVector2(mStartMarker.Position));
            objectNode.SetAttribute("endMarkerPosition", LevelLoader.SerializeVector2(mEndMarker.Position));
            objectNode.SetAttribute("resourceName", mResourceName);
            return true;
        }

        public static DirectionField InstantiateFromXmlElement(XElement element)
        {
            // An absent or unparsable useGravity attribute selects speed mode.
            var useGravity = false;
            if (element.Attribute("useGravity") != null)
            {
                Boolean.TryParse(element.Attribute("useGravity").Value, out useGravity);
            }
            
            if (useGravity) {
                bool gravityUp;
                // An unparsable gravityUp leaves it false; a missing attribute throws on .Value.
                Boolean.TryParse(element.Attribute("gravityUp").Value, out gravityUp);

                // Vector2.Zero as the position has no effect: the saved start marker both places
                // the first tile and triggers the rebuild in Init.
                return new DirectionField(Vector2.Zero, gravityUp, element.Attribute("resourceName").Value,
                    LevelLoader.UnserializeVector2(element.Attribute("startMarkerPosition").Value),
                    LevelLoader.UnserializeVector2(element.Attribute("endMarkerPosition").Value)
                );
            } else {
                return new DirectionField(Vector2.Zero,
                    LevelLoader.UnserializeVector2(element.Attribute("speedMultiplier").Value),
                    element.Attribute("resourceName").Value,
                    LevelLoader.UnserializeVector2(element.Attribute("startMarkerPosition").Value),
                    LevelLoader.UnserializeVector2(element.Attribute("endMarkerPosition").Value)
                );
            }
        }
    }
    
    /// <summary>
    /// One trigger tile: a static actor whose contact with the player applies the field's effect
    /// and whose Update undoes it.
    /// </summary>
    class DirectionFieldElement : CollidableGameObject
    {
        private bool mActivated;
        private Vector2 mSpeedMultiplier;
        private bool mGravityUp;
        private bool mUseGravity;

        /// <summary>The field's tiles, this one included.</summary>
        internal List<DirectionFieldElement> Field;

        public DirectionFieldElement(Vector2 position, SpriteSheet resourceName, Vector2 speedMultiplier)
            : base(position, resourceName, true, null, null, 0, Vector2.Zero, ActorType.Static)
        {
            Actor.OnCollision += OnCollision;
            Actor.CollisionEnabled = false;

            mSpeedMultiplier = speedMultiplier;
        }

        public DirectionFieldElement(Vector2 position, SpriteSheet resourceName, bool gravityUp)
            : base(position, resourceName, true, null, null, 0, Vector2.Zero, ActorType.Static)
        {
            Actor.OnCollision += OnCollision;
            Actor.CollisionEnabled = false;
            
            mGravityUp = gravityUp;
            mUseGravity = true;
        }

        /// <summary>
        /// Only Colliding events from a ControllableChar count; other actors and event kinds are
        /// ignored.
        /// </summary>
        private void OnCollision(object o, UeCollisionEventArgs args)
        {
            var otherActor = GetActorObject(args.HitTarget.Actor);
            var controlable = otherActor as ControllableChar;
            if (controlable != null && args.CollisionEventType == UeCollisionEventType.Colliding)
            {
                if (mUseGravity) {
                    // && binds tighter than ||, so this reads (up and gravity Y > 0) or (down and
                    // gravity Y < 0): the tile inverts gravity only when it does not already point
                    // the tile's way. Otherwise nothing is applied and mActivated stays false, so
                    // leaving the tile undoes nothing.
                    if (mGravityUp && GameManager.Instance.CurrentGravity.Y > 0 || !mGravityUp && GameManager.Instance.CurrentGravity.Y < 0)
                    {
                        mActivated = true;
                        GameManager.Instance.InvertGravity();
                    }
                } else {
                    mActivated = true;
                    // Sets GameManager's PlayerChar multiplier on every Colliding event, so each
                    // tile the player enters also activates.
                    GameManager.Instance.PlayerChar.SpeedMultiplier = mSpeedMultiplier;
                }
            }
        }

        public override void Update(GameTime gameTime)
        {
            // Copies the sprite's position to the actor whenever they differ, so the actor follows
            // moves of the sprite.
            if (Actor.Position != m2DObject.Position)
            {
                Actor.Position = m2DObject.Position;
            }

            // When contact ends, the change applied on entry is undone: gravity is inverted again
            // or speed is reset to one. mActivated makes sure each entry is undone exactly once.
            // While another tile of the field is still touched, it takes the entry over instead.
            if (mActivated && !Actor.IsColliding())
            {
                // In gravity mode, entering A then B goes like this: A inverts gravity and
                // activates; B sees gravity already flipped and stays inactive. Leaving A while
                // touching B hands the flag to B, and leaving B inverts gravity back once.
                var nextTile = Field.Find(element => element.Actor.IsColliding());
                if (nextTile != null)
                {
                    nextTile.mActivated = true;
                }
                else if (mUseGravity)
                {
                    GameManager.Instance.InvertGravity();
                }
                else
                {
                    GameManager.Instance.PlayerChar.SpeedMultiplier = Vector2.One;
                }
                mActivated = false;
            }
        }
    }
}
