/*
 * A static, gravity-free block that the PlatformerCatChar can stand on from one side and pass
 * through from the other. Reset derives a direction mDir from Orientation. OnCollision compares
 * mDir with the vector from the player to the block and switches the physics actor's collision on
 * or off, starting from disabled. The block also saves and loads its texture and orientation for
 * the level editor and exposes itself as an IWalkablePlatform whose movement direction is fixed.
 */
using System;
using Microsoft.Xna.Framework;
using UnleashedEngine2D.Physics.PhsicsWrapper;
using Microsoft.Xna.Framework.Graphics;
using Flipper.GameObjects.Characters;
using System.Xml;
using System.Globalization;
using Flipper.LevelLoading;
using System.Xml.Linq;
using UnleashedEngine2D;

namespace Flipper.GameObjects
{
    public class OneSideBlock : CollidableGameObject, IWalkablePlatform
    {
        private string mTextureResourceName;
        Vector2 mDir;
        /// <summary>
        /// Marks whether the current event counts as a fresh contact; when it is false the handler
        /// exits and keeps the current collision state.
        /// </summary>
        bool mNewCollision = true;

        public OneSideBlock(Vector2 position, string textureResourceName)
            : base(position, UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>(textureResourceName), 32, 32, 0f, Vector2.Zero, ActorType.Static)
        {
            base.Actor.CollisionEnabled = false;
            base.Actor.IgnoreGravity = true;
            base.Actor.OnCollision += OnCollision;
            mTextureResourceName = textureResourceName;
        }

        private void OnCollision(object o, UeCollisionEventArgs args)
        {
            CollidableGameObject hitObj = GetActorObject(args.HitTarget.Actor);

            if (hitObj == null)
            {
                return;
            }

            if (hitObj is PlatformerCatChar)
            {
                Vector2 playerPosToExit = hitObj.Position - Position;
                // A fresh contact is any AboutToCollide event, or a CollisionEnd with the player's
                // centre more than 32 units away, matching the 32 given to the base constructor;
                // every other event leaves collision as it was.
                if (args.CollisionEventType == UeCollisionEventType.AboutToCollide)
                {
                    mNewCollision = true;
                }
                else if (args.CollisionEventType == UeCollisionEventType.CollisionEnd && playerPosToExit.Length() > 32)
                {
                    mNewCollision = true;
                }
                else
                {
                    mNewCollision = false;
                }

                if (!mNewCollision)
                {
                    return;
                }

                playerPosToExit.Normalize();

                Vector2 colToWall = Position - new Vector2(hitObj.Position.X, hitObj.Position.Y);
                // With Orientation 0, mDir is (0,1): a player with smaller Y than the block makes
                // colToWall.Y positive, the dot positive and collision enabled, while a player
                // with larger Y gets a negative dot and passes through. A zero dot, as when mDir
                // is still zero before Reset, enables collision.
                float dot = Vector2.Dot(mDir, colToWall);
                if (dot < 0)
                {
                    Actor.CollisionEnabled = false;
                }
                else
                {
                    Actor.CollisionEnabled = true;
                }
            }
        }

        public override bool Enabled
        {
            // Enabled is tied to the sprite's visibility.
            get { return m2DObject.Visible; }
            set { m2DObject.Visible = value; }
        }

        public override void Reset()
        {
            base.Reset();
            // Unit vector at right angles to the orientation: 0 gives (0,1) and π/2 gives (-1,0).
            // It is only recomputed here, so later orientation changes need another Reset.
            mDir = new Vector2(-(float)Math.Sin(Orientation), (float)Math.Cos(Orientation));
        }

        public override event EventHandler<EventArgs> EnabledChanged;

        public override event EventHandler<EventArgs> UpdateOrderChanged;

        public override bool EditorSerialize(XmlElement objectNode)
        {
            base.EditorSerialize(objectNode);

            objectNode.SetAttribute("texture", mTextureResourceName);
            // Invariant culture keeps a dot as the decimal separator, so the float.Parse in
            // InstantiateFromXmlElement reads it on any locale.
            objectNode.SetAttribute("orientation", Orientation.ToString(CultureInfo.InvariantCulture));

            return true;
        }

        public static OneSideBlock InstantiateFromXmlElement(XElement element)
        {
            OneSideBlock result = new OneSideBlock(LevelLoader.UnserializeVector2(element.Attribute("position").Value), element.Attribute("texture").Value);

            // A missing or unparsable orientation attribute throws and is swallowed, leaving the
            // block at the orientation it was constructed with.
            try
            {
                result.SetOrientation(float.Parse(element.Attribute("orientation").Value, CultureInfo.InvariantCulture));
            }
            catch (Exception)
            {
            }

            ParentUnserialize(element, result);

            return result;
        }

        public float Angle
        {
            get { return Orientation; }
        }

        public Vector2 MovementDirection
        {
            // Constant +X, whatever the block's Orientation is.
            get { return Vector2.UnitX; }
        }

        UePxActor IWalkablePlatform.Actor
        {
            get { return Actor; }
        }
    }
}
