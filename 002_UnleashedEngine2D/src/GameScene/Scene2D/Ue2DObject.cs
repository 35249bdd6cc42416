/*
 * Serves as the abstract base for drawable 2D scene objects. It holds the transform, tint, flip,
 * visibility and sort-order state that subclasses read in Draw. Static helpers turn a camera's Z
 * into a zoom factor and world positions into screen positions. The Layer setter keeps layer
 * membership in step with the reference, and the Visible and DrawSortOrder setters store the value
 * before raising their events.
 */
using System;
using UnleashedEngine2D.Cameras;
using UnleashedEngine2D.GameScene.MultiplePlaneSystem;
using UnleashedEngine2D.Helpers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace UnleashedEngine2D.GameScene.Scene2D
{
    /// <summary>
    /// Represents a 2D object in the Unleashed 2D Engine.
    /// </summary>
    public abstract class Ue2DObject
    {
        protected long mId;
        protected UeLayer2D mLayer;
        protected Vector2 mPosition = Vector2.Zero;
        protected Vector2 mPivot = Vector2.Zero;
        protected Vector2 mScale = Vector2.One;
        /// <summary>
        /// Assigned by subclasses, for example the UeAnimatedSprite constructor, which takes it
        /// from the engine.
        /// </summary>
        protected AlignedSpriteBatch mSpriteBacth;
        protected float mOrientation;
        protected float mDrawSortOrder;
        protected Color mColorToMultiply = Color.White;
        protected string mName;
        protected int mWidth;
        protected int mHeight;

        protected bool mVisible = true;
        protected SpriteEffects mFlipEffect;
        /// <summary>
        /// Caps the camera Z used by GetZoomScale; at or beyond this value the zoom factor becomes
        /// 0.
        /// </summary>
        public static readonly float MaxZoomLevel = 100;

        /// <summary>
        /// Raised when the visibility of the object changes.
        /// </summary>
        public event EventHandler<EventArgs> VisibleChanged;

        /// <summary>
        /// Raised when the DrawOrder property of the IDrawable changes.
        /// </summary>
        public event EventHandler<EventArgs> DrawOrderChanged;

        /// <summary>
        /// Constructs a new Object.
        /// </summary>
        protected Ue2DObject(int id)
        {
            mId = id;
        }

        /// <summary>
        /// Constructs a new Object.
        /// </summary>
        protected Ue2DObject()
        {
            // The id comes from the engine singleton, so UnleashedEngine.Instance must exist
            // before this constructor runs.
            mId = UnleashedEngine.Instance.NewId();
        }

        /// <summary>
        /// Draws the object, it be must called after <see cref="UeCamera.Update"/>.
        /// </summary>
        /// <param name="gameTime">The game's <see cref="GameTime"/>.</param>
        public abstract void Draw(GameTime gameTime, Ue2DCamera activeCamera);

        public static float GetZoomScale(UeCamera activeCamera)
        {
            if (activeCamera == null)
                return 1.0f;
            // Zoom is 1 minus Z/100: Z=25 gives 0.75, and Z=150 is clamped to 100 and gives 0.
            // Only the top is clamped, so a negative Z such as -50 gives 1.5.
            return (1.0f - (MathHelper.Min(activeCamera.Position.Z, MaxZoomLevel) / MaxZoomLevel));
        }

        public static Vector2 GetScreenPosition(Ue2DCamera activeCamera, Vector2 position)
        {
            var zoomScale = GetZoomScale(activeCamera);

            // The camera's XY is subtracted and then scaled. For example, position (300,200) with
            // the camera at (100,50,50) gives zoom 0.5 and screen (100,75). A null camera yields
            // negative infinity on both axes.
            if (activeCamera != null)
                return new Vector2(
                    (position.X - activeCamera.Position.X) * zoomScale,
                    (position.Y - activeCamera.Position.Y) * zoomScale);
            return new Vector2(float.NegativeInfinity);
        }

        /// <summary>
        /// Same computation as the static overload, using this object's own position.
        /// </summary>
        public Vector2 GetScreenPosition(Ue2DCamera activeCamera)
        {
            var zoomScale = GetZoomScale(activeCamera);

            if (activeCamera != null)
                return new Vector2(
                    (mPosition.X - activeCamera.Position.X) * zoomScale,
                    (mPosition.Y - activeCamera.Position.Y) * zoomScale);
            return new Vector2(float.NegativeInfinity);
        }

        public abstract int Height { get; set; }
        public abstract int Width { get; set; }

        public long Id
        {
            get { return mId; }
            set { mId = value; }
        }

        public virtual UeLayer2D Layer
        {
            get { return mLayer; }
            set
            {
                // The object is removed from the old layer before the new one is stored. Assigning
                // the same layer therefore removes and re-adds it, and assigning null only
                // detaches it.
                if (mLayer != null)
                    mLayer.RemoveObject(this);

                mLayer = value;

                // value is tested, but mLayer is used; by now both refer to the same layer.
                if (value != null)
                    mLayer.AddObject(this);
            }
        }
        public Vector2 Position
        {
            get { return mPosition; }
            set { mPosition = value; }
        }

        public Vector2 Scale
        {
            get { return mScale; }
            set { mScale = value; }
        }

        public float Orientation
        {
            get { return mOrientation; }
            set { mOrientation = value; }
        }

        public float DrawSortOrder
        {
            get { return mDrawSortOrder; }
            set
            {
                // The new value is stored before handlers run, so inside them DrawSortOrder
                // reads it.
                mDrawSortOrder = value;
                if (DrawOrderChanged != null)
                    DrawOrderChanged(this, null);
            }
        }

        public string Name
        {
            get { return mName; }
            set { mName = value; }
        }

        public Vector2 Pivot
        {
            get { return mPivot; }
            set { mPivot = value; }
        }

        public bool Visible
        {
            get { return mVisible; }
            set
            {
                // As with DrawSortOrder, listeners see the new visibility, because the field is
                // assigned before the event is raised.
                mVisible = value;
                if (VisibleChanged != null)
                    VisibleChanged(this, null);
            }
        }

        /// <summary>
        /// The sort order is multiplied by 10 and truncated toward zero: 0.37 gives 3 and -0.37
        /// gives 0, so sort orders closer together than 0.1 can share a DrawOrder.
        /// </summary>
        public int DrawOrder { get { return (int) (mDrawSortOrder*10); } }

        public Color ColorToMultiply
        {
            get { return mColorToMultiply; }
            set { mColorToMultiply = value; }
        }

        public SpriteEffects FlipEffect
        {
            get { return mFlipEffect; }
            set { mFlipEffect = value; }
        }

        public abstract void CenterPivot();

        internal virtual void Unload()
        {
            // Clears the reference directly without calling RemoveObject, unlike the Layer setter.
            mLayer = null;
        }
    }
}
