using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using UnleashedEngine2D.GameScene.Scene2D;
using UnleashedEngine2D.Physics.PhsicsWrapper;
using Microsoft.Xna.Framework.Graphics;
using UnleashedEngine2D.Components;

namespace UnleashedEngine2D.GameScene.Scene2D.Physical2DNodes
{
    /// <summary>
    /// Scene node that draws a UeSprite or UeAnimatedSprite and keeps it following a physics actor.
    /// Every constructor creates the drawable before the actor and calls InitializeNode last, so
    /// the drawable exists when its size, layer and pivot are set.
    /// </summary>
    public class UePxSpriteNode : Ue2DSceneNode
    {
        private UePxActor mActor;
        public bool StaticSprite;

        /// <summary>
        /// Hides the base Position so a write moves the physics actor and the drawable together.
        /// Reads come from the drawable, which Update overwrites with the actor position each
        /// frame.
        /// </summary>
        new public Vector2 Position
        {
            get { return m2DObject.Position; }
            // The actor is written first. If only the drawable were set, the next Update would
            // snap the sprite back to the actor.
            set { mActor.Position = value; m2DObject.Position = value; }
        }

        public UePxActor Actor
        {
            get { return mActor; }
        }

        public UeSprite Sprite
        {
            // Returns null when the node holds something other than a UeSprite, such as a sprite
            // built by an animated constructor.
            get { return (m2DObject as UeSprite); }
            set { m2DObject = value; }
        }

        public UeAnimatedSprite AnimatedSprite
        {
            // Returns null unless the node was built from a SpriteSheet.
            get { return (m2DObject as UeAnimatedSprite); }
        }

        #region Constructor

        #region UeSprite constructors
        /// <summary>
        /// Constructor to create a Ue2DSceneNode to contain a UeSprite from a resource and with some collision properties
        /// </summary>
        /// <param name="resourceName">Resource name of the image to be used to load the UeSprite</param>
        /// <param name="width">Width of the collider</param>
        /// <param name="height">Height of the collider</param>
        /// <param name="mass">Mass of the collider</param>
        /// <param name="offset">Position offset of the collider with respect to the sprite</param>
        /// <param name="uvs">UV coordinates for the uses of a SpriteSheet</param>
        /// <param name="actorType">Type of act for the collision system</param>
        public UePxSpriteNode(string resourceName, int width, int height, float mass, Vector2 offset, Rectangle? uvs, ActorType actorType)
        {
            m2DObject = new UeSprite(resourceName, uvs);
            mActor = UePxActorFactory.CreateCollisionRectangleActor(width, height, mass, offset, actorType);
            
            // Here the drawable takes the collider width and height. The texture constructors use
            // the texture size instead.
            InitializeNode(width, height);
        }

        /// <summary>
        /// Constructor to create a Ue2DSceneNode to contain a UeSprite from a resource and with some collision properties
        /// </summary>
        /// <param name="texture">Texture2D object of the image to be used to load the UeSprite</param>
        /// <param name="width">Width of the collider</param>
        /// <param name="height">Height of the collider</param>
        /// <param name="mass">Mass of the collider</param>
        /// <param name="offset">Position offset of the collider with respect to the sprite</param>
        /// <param name="uvs">UV coordinates for the uses of a SpriteSheet</param>
        /// <param name="actorType">Type of act for the collision system</param>
        public UePxSpriteNode(Texture2D texture, int width, int height, float mass, Vector2 offset, Rectangle? uvs, ActorType actorType)
        {
            m2DObject = new UeSprite(texture, uvs);
            mActor = UePxActorFactory.CreateCollisionRectangleActor(width, height, mass, offset, actorType);
            
            // The drawable size comes from the texture, not the collider width and height, so the
            // collider and image can differ in size.
            InitializeNode(texture.Width, texture.Height);
        }

        /// <summary>
        /// Constructor to create a Ue2DSceneNode to contain a UeSprite from a resource and with some collision properties
        /// </summary>
        /// <param name="texture">Texture2D object of the image to be used to load the UeSprite</param>
        /// <param name="radius">Radius of the collider</param>
        /// <param name="mass">Mass of the collider</param>
        /// <param name="offset">Position offset of the collider with respect to the sprite</param>
        /// <param name="uvs">UV coordinates for the uses of a SpriteSheet</param>
        /// <param name="actorType">Type of act for the collision system</param>
        public UePxSpriteNode(Texture2D texture, float radius, float mass, Vector2 offset, Rectangle? uvs, ActorType actorType)
        {
            m2DObject = new UeSprite(texture, uvs);
            mActor = UePxActorFactory.CreateCollisionCircleActor(radius, mass, offset, actorType);
            
            // The radius only shapes the collider. The drawable always takes the full texture
            // size.
            InitializeNode(texture.Width, texture.Height);
        }

        /// <summary>
        /// Constructor to create a Ue2DSceneNode to contain a UeSprite from a resource and with some collision properties
        /// </summary>
        /// <param name="texture">Texture2D object of the image to be used to load the UeSprite</param>
        /// <param name="mass">Mass of the collider</param>
        /// <param name="uvs">UV coordinates for the uses of a SpriteSheet</param>
        /// <param name="actorType">Type of act for the collision system</param>
        public UePxSpriteNode(Texture2D texture, float mass, Rectangle? uvs, ActorType actorType)
        {
            m2DObject = new UeSprite(texture, uvs);
            // The collider outline comes from the same texture that is drawn.
            mActor = UePxActorFactory.CreateCollisionTextureActor(texture, mass, actorType);

            InitializeNode(texture.Width, texture.Height);
        }

        /// <summary>
        /// Constructor to create a Ue2DSceneNode to contain a UeSprite from a resource and with some collision properties
        /// </summary>
        /// <param name="drawTexture">Texture2D object used to draw the UeSprite</param>
        /// <param name="colliderTexture">Texture2D used to generate the collider</param>
        /// <param name="mass">Mass of the collider</param>
        /// <param name="uvs">UV coordinates for the uses of a SpriteSheet</param>
        /// <param name="actorType">Type of act for the collision system</param>
        public UePxSpriteNode(Texture2D drawTexture, Texture2D colliderTexture, float mass, Rectangle? uvs, ActorType actorType)
        {
            m2DObject = new UeSprite(drawTexture, uvs);
            // The drawable takes the drawing texture size, so both textures should line up in the
            // same pixel space for the outline to match the image.
            mActor = UePxActorFactory.CreateCollisionTextureActor(colliderTexture, mass, actorType);

            InitializeNode(drawTexture.Width, drawTexture.Height);
        }
        #endregion

        #region UeAnimatedSprite constructors
        /// <summary>
        /// Constructor to create a Ue2DSceneNode to contain a UeAnimatedSprite from a SpriteSheet and with some collision properties
        /// </summary>
        /// <param name="spriteSheet">SpriteSheet to process in order to make the animated sprite</param>
        /// <param name="loopable">Identifier flag that sets the sprite animation can be loopable or not</param>
        /// <param name="colliderTexture">Texture2D used to generate the collider</param>
        /// <param name="mass">Mass of the collider</param>
        /// <param name="uvs">UV coordinates for the uses of a SpriteSheet</param>
        /// <param name="actorType">Type of act for the collision system</param>
        public UePxSpriteNode(SpriteSheet spriteSheet, bool loopable, Texture2D colliderTexture, float mass, Rectangle? uvs, ActorType actorType)
        {
            m2DObject = UeAnimatedSprite.CreateSpriteSheet(spriteSheet, loopable);
            mActor = UePxActorFactory.CreateCollisionTextureActor(colliderTexture, mass, actorType);

            // The drawable is sized from the collider texture, not from the sprite sheet frames.
            InitializeNode(colliderTexture.Width, colliderTexture.Height);
        }

        /// <summary>
        /// Constructor to create a Ue2DSceneNode to contain a UeAnimatedSprite from a SpriteSheet and with some collision properties
        /// </summary>
        /// <param name="spriteSheet">SpriteSheet to process in order to make the animated sprite</param>
        /// <param name="loopable">Identifier flag that sets the sprite animation can be loopable or not</param>
        /// <param name="width">Width of the collider</param>
        /// <param name="height">Height of the collider</param>
        /// <param name="mass">Mass of the collider</param>
        /// <param name="offset">Position offset of the collider with respect to the sprite</param>
        /// <param name="uvs">UV coordinates for the uses of a SpriteSheet</param>
        /// <param name="actorType">Type of act for the collision system</param>
        public UePxSpriteNode(SpriteSheet spriteSheet, bool loopable, int? width, int? height, float mass, Vector2 offset, Rectangle? uvs, ActorType actorType)
        {
            m2DObject = UeAnimatedSprite.CreateSpriteSheet(spriteSheet, loopable);
            // A null width or height falls back to the animated sprite size read right after
            // creation. For example, width null and height 20 gives a collider of sprite width by
            // 20.
            mActor = UePxActorFactory.CreateCollisionRectangleActor(width ?? m2DObject.Width, height ?? m2DObject.Height, mass, offset, actorType);

            // The drawable is sized from the first frame, so frames of other sizes are drawn at
            // that size.
            InitializeNode(spriteSheet.SourceRectangle(0).Width, spriteSheet.SourceRectangle(0).Height);
        }

        /// <summary>
        /// Constructor to create a Ue2DSceneNode to contain a UeAnimatedSprite from a SpriteSheet and with some collision properties
        /// </summary>
        /// <param name="spriteSheet">SpriteSheet to process in order to make the animated sprite</param>
        /// <param name="loopable">Identifier flag that sets the sprite animation can be loopable or not</param>
        /// <param name="radius">Radius of the collider</param>
        /// <param name="mass">Mass of the collider</param>
        /// <param name="offset">Position offset of the collider with respect to the sprite</param>
        /// <param name="actorType">Type of act for the collision system</param>
        public UePxSpriteNode(SpriteSheet spriteSheet, bool loopable, float radius, float mass, Vector2 offset, ActorType actorType)
        {
            m2DObject = UeAnimatedSprite.CreateSpriteSheet(spriteSheet, loopable);
            mActor = UePxActorFactory.CreateCollisionCircleActor(radius, mass, offset, actorType);

            // The radius only shapes the collider. The drawable is sized from the first sprite
            // sheet frame.
            InitializeNode(spriteSheet.SourceRectangle(0).Width, spriteSheet.SourceRectangle(0).Height);
        }
        #endregion

        #region special constructors
        /// <summary>
        /// Constructor to create a Ue2DSceneNode to contain a UeSprite and with some collision properties
        /// </summary>
        /// <param name="texture">Texture2D object of the image to be used to load the UeSprite</param>
        /// <param name="vertices">Vertex representating the collider</param>
        /// <param name="mass">Mass of the collider</param>
        /// <param name="uvs">UV coordinates for the uses of a SpriteSheet</param>
        /// <param name="actorType">Type of act for the collision system</param>
        /// <param name="needsCollisionReport">Whether the collider reports its collisions</param>
        public UePxSpriteNode(Texture2D texture, IEnumerable<Vector2> vertices, float mass, Rectangle? uvs, ActorType actorType, bool needsCollisionReport)
        {
            m2DObject = new UeSprite(texture, uvs);
            mActor = UePxActorFactory.CreateVertexActor(vertices, mass, actorType, needsCollisionReport);

            InitializeNode(texture.Width, texture.Height);
        }

        /// <summary>
        /// Assigns the node to whichever layer is current on the active plane when it is built. The
        /// pivot is centred after width and height are set, so it uses the final size.
        /// </summary>
        private void InitializeNode(int width, int height)
        {
            m2DObject.Width = width;
            m2DObject.Height = height;
            m2DObject.Layer = UnleashedEngine.Instance.GetSceneManager().ActualPlane.GetActualLayer();
            m2DObject.CenterPivot();
        }
        #endregion

        #endregion

        public override void Dispose()
        {
            base.Dispose();
            // The layer reference is cleared after base disposal and before the actor is released.
            m2DObject.Layer = null;
            mActor.Dispose();
        }

        private bool mEnabled = true;

        public override void Update(GameTime gameTime)
        {
            // A static sprite, or a disabled node, keeps its last drawn position and orientation
            // and no longer follows the actor.
            if (!mEnabled || StaticSprite)
                return;

            m2DObject.Position = mActor.Position;
            m2DObject.Orientation = mActor.Orientation;
        }

        public override bool Enabled
        {
            get { return mEnabled; }
            // Listeners run after the new value is stored, so they read the new Enabled value. A
            // null EventArgs is passed. Disabling also switches off the actor and hides the
            // drawable.
            set { mEnabled = value; mActor.Enabled = value; m2DObject.Visible = value; if (EnabledChanged != null) EnabledChanged(this, null); }
        }

        public override int UpdateOrder
        {
            get { throw new NotImplementedException("For while, Ue2DEngine do not support update order"); }
        }

        public override event EventHandler<EventArgs> EnabledChanged;
        public override event EventHandler<EventArgs> UpdateOrderChanged;
    }
}
