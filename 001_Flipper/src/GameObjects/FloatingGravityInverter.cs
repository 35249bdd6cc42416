/*
 * Provides a one-shot pickup that flips gravity for the player on first contact and then hides
 * until Reset. What it does depends on the player's type: a platformer cat changes the scene's
 * gravity by negating its Y, while Flipper and Girl characters invert themselves. The position and
 * uniform scale are read from a level XML element.
 */
using System;
using System.Xml.Linq;
using Flipper.GameObjects.Characters;
using Flipper.LevelLoading;
using UnleashedEngine2D;
using UnleashedEngine2D.Components;
using UnleashedEngine2D.Physics.PhsicsWrapper;
using Microsoft.Xna.Framework;

namespace Flipper.GameObjects
{
	public class FloatingGravityInverter : CollidableGameObject
	{
	    /// <summary>
	    /// Guards against repeated collision events while the player overlaps the pickup, so the
	    /// flip happens once per activation.
	    /// </summary>
	    private bool mAlreadyActivated;

	    public FloatingGravityInverter(Vector2 position, float scale)
            : base(position, UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("FloatingGravityInverter"), true, 45, 45, 0, Vector2.Zero, ActorType.Static)
	    {
            Actor.CollisionEnabled = false;
            Actor.OnCollision += OnCollision;
	        // One float scales both axes equally.
	        m2DObject.Scale = new Vector2(scale);
	    }

	    private void OnCollision(object o, UeCollisionEventArgs args)
        {
            // Activation needs a "Colliding" event with the current player's actor, outside the
            // editor, and the pickup must not be used yet.
            if (!mAlreadyActivated && !GameManager.Instance.InEditor && args.CollisionEventType == UeCollisionEventType.Colliding && args.HitTarget.Actor == GameManager.Instance.PlayerChar.Actor)
	        {
                if (GameManager.Instance.PlayerChar is PlatformerCatChar)
                {
                    // Gravity of (0, 9.8) becomes (0, -9.8), while X is kept.
                    GameManager.Instance.ChangeGravity(UnleashedEngine.Instance.GetSceneManager().Gravity * new Vector2(1, -1));
                }
                else if (GameManager.Instance.PlayerChar is FlipperChar)
                {
                    ((FlipperChar) GameManager.Instance.PlayerChar).Invert();
                }
                else
                {
                    ((GirlChar) GameManager.Instance.PlayerChar).Invert();
                }
	    
                // The pickup is marked used and hidden until Reset clears both.
                mAlreadyActivated = true;
                Visible = false;
	        }
        }

        // Reset the inverter so it can be activated again.
        public override void Reset()
        {
            base.Reset();
            // Rearms the pickup for another activation.
            mAlreadyActivated = false;
            Visible = true;
        }

	    #region Overrides of GameObject

	    public override bool Enabled
        {
            get { return m2DObject.Visible; }
            set { m2DObject.Visible = value; }
        }

        public override int UpdateOrder
        {
            get { return 0; }
        }

        public override event EventHandler<EventArgs> EnabledChanged;

        public override event EventHandler<EventArgs> UpdateOrderChanged;

	    #endregion

        /// <summary>
        /// Initialize the gravity inverter from an xml element.
        /// </summary>
        /// <param name="element">The xml element in which the object is serialized..</param>
        /// <returns>The instance.</returns>
        public static FloatingGravityInverter InstantiateFromXmlElement(XElement element)
        {
            // Only the X component of the stored scale is used.
            FloatingGravityInverter _result = new FloatingGravityInverter(LevelLoader.UnserializeVector2(element.Attribute("position").Value), LevelLoader.UnserializeVector2(element.Attribute("scale").Value).X);
            // Place the object in the scene.
            ParentUnserialize(element, _result);
            return _result;
        }
	}
}
