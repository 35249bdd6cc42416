/*
 * Builds a hanging chain from one static anchor body and a row of dynamic link bodies, each link
 * with its own sprite. The constructor places the links below the anchor through the Position
 * setter and only then joins them, so every joint sits at a link's top edge in its resting place.
 * While the node is enabled, Update copies each link's physics pose onto its sprite.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using UnleashedEngine2D.GameScene.MultiplePlaneSystem;
using UnleashedEngine2D.Physics.PhsicsWrapper;

namespace UnleashedEngine2D.GameScene.Scene2D.Physical2DNodes
{
    /// <summary>
    /// A chain of dynamic links hanging from a static anchor, each link joined to the one above
    /// with a revolute joint and drawn with the link textures in turn. Links only report contacts;
    /// they do not push other bodies.
    /// </summary>
    public class UePxChainNode : Ue2DSceneNode
    {
        private UePxActor mAnchor;
        private UePxActor[] mLinks;
        private UeSprite[] mSprites;
        private bool mEnabled = true;

        public UePxChainNode(Texture2D[] linkTextures, int numberOfNodes, Vector2 position, float linearDamping)
        {
            mAnchor = UePxActorFactory.CreateRectangleActor(1, 1, 0f, Vector2.Zero, ActorType.Static);
            mLinks = new UePxActor[numberOfNodes];
            mSprites = new UeSprite[numberOfNodes];
            for (int i = 0; i < numberOfNodes; i++)
            {
                // Textures repeat in turn: with two textures and five links, links 0, 2 and 4 use
                // the first one.
                Texture2D texture = linkTextures[i % linkTextures.Length];
                mSprites[i] = new UeSprite(texture, null);
                mSprites[i].Layer = mPlane.GetActualLayer();
                mSprites[i].CenterPivot();
                mLinks[i] = UePxActorFactory.CreateRectangleActor(texture.Width, texture.Height, 1f, Vector2.Zero, ActorType.Dynamic);
                mLinks[i].LinearDamping = linearDamping;
            }
            // Must run before the joints are added, since the joint points come from the link
            // positions it sets.
            Position = position;
            // Each joint pins a link, at the middle of its top edge, to the body above it.
            for (int i = 0; i < numberOfNodes; i++)
            {
                (i == 0 ? mAnchor : mLinks[i - 1]).AddRevoluteJoint(mLinks[i], mLinks[i].Position - new Vector2(0, mSprites[i].Height * 0.5f));
            }
        }

        /// <summary>
        /// The anchor; setting it hangs the links straight down from it again, at rest.
        /// </summary>
        public Vector2 Position
        {
            get { return mAnchor.Position; }
            set
            {
                mAnchor.Position = value;
                for (int i = 0; i < mLinks.Length; i++)
                {
                    // Each link's centre sits half its height below the previous link's bottom:
                    // with the anchor at y 0 and heights 10 and 20, the centres land at 5 and 20.
                    value.Y += mSprites[i].Height * 0.5f;
                    mLinks[i].Position = value;
                    mLinks[i].Orientation = 0;
                    mLinks[i].ResetMovement();
                    value.Y += mSprites[i].Height * 0.5f;
                }
                // Update ignores its GameTime, so null is enough to move the sprites onto the new
                // link positions; while disabled, the sprites stay where they were.
                Update(null);
            }
        }

        public UeLayer2D Layer
        {
            // These getters read the first sprite, so a chain with no links throws here.
            get { return mSprites[0].Layer; }
            set { foreach (UeSprite sprite in mSprites) sprite.Layer = value; }
        }

        public Color ColorToMultiply
        {
            get { return mSprites[0].ColorToMultiply; }
            set { foreach (UeSprite sprite in mSprites) sprite.ColorToMultiply = value; }
        }

        public bool Visible
        {
            get { return mSprites[0].Visible; }
            set { foreach (UeSprite sprite in mSprites) sprite.Visible = value; }
        }

        public override void Update(GameTime gameTime)
        {
            if (!mEnabled)
                return;

            for (int i = 0; i < mLinks.Length; i++)
            {
                mSprites[i].Position = mLinks[i].Position;
                mSprites[i].Orientation = mLinks[i].Orientation;
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            // Sets every sprite's layer to null before the bodies are disposed, links before the
            // anchor they hang from.
            Layer = null;
            foreach (UePxActor link in mLinks)
                link.Dispose();
            mAnchor.Dispose();
        }

        public override bool Enabled
        {
            get { return mEnabled; }
            // The event fires on every set, even when the value is unchanged, and passes null
            // arguments.
            set { mEnabled = value; if (EnabledChanged != null) EnabledChanged(this, null); }
        }

        public override int UpdateOrder
        {
            get { throw new NotImplementedException("For while, Ue2DEngine do not support update order"); }
        }

        public override event EventHandler<EventArgs> EnabledChanged;
        public override event EventHandler<EventArgs> UpdateOrderChanged;
    }
}
