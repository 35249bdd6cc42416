/*
 * Decorative grass tile that picks one of four random look variants and plays a looping sprite.
 * When something collides with it, it swaps to a left- or right-bend animation chosen from the
 * colliding actor's horizontal velocity. OnBendEnded returns it to the loop, and Update re-arms
 * bending only after the animation has ended and contact has stopped. The three sprite arrays are
 * indexed by the same variation, so a tile bends in the style it idles in.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Xna.Framework;

using UnleashedEngine2D;
using UnleashedEngine2D.Components;
using UnleashedEngine2D.GameScene.MultiplePlaneSystem;
using UnleashedEngine2D.GameScene.Scene2D;
using UnleashedEngine2D.Physics.PhsicsWrapper;

using Flipper.LevelLoading;

namespace Flipper.GameObjects
{
	public class Grass : CollidableGameObject
	{

		/// <summary>
		/// One shared generator for all tiles, which avoids identical seeds from instances created
		/// in quick succession.
		/// </summary>
		private static readonly Random Randomizer = new Random();

		private static readonly SpriteSheet[] GrassLoopSpriteSheets = {
		UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Grass-Loop1"),
		UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Grass-Loop2"),
		UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Grass-Loop3"),
		UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Grass-Loop4")
		};
		private static readonly SpriteSheet[] GrassBendLeftSpriteSheets = {
		UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Grass-BendLeft1"),
		UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Grass-BendLeft2"),
		UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Grass-BendLeft3"),
		UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Grass-BendLeft4")
		};

		private static readonly SpriteSheet[] GrassBendRightSpriteSheets = {
		UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Grass-BendRight1"),
		UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Grass-BendRight2"),
		UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Grass-BendRight3"),
		UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Grass-BendRight4")
		};

		/// <summary>
		/// Carries the random index out of the base-constructor argument list, which runs before
		/// the body, so the body can pick the matching bend sheets.
		/// </summary>
		private static int LastRandomIndex;

		private int mVariationIndex;

		private UeAnimatedSprite mLoopAnimation;

		private UeAnimatedSprite mBendLeftAnimation;
		private UeAnimatedSprite mBendRightAnimation;

		private bool mBending;
		private bool mBendAnimationEnded;

		#region Properties

		public override int Height
		{
			get { return 32; }
		}

		public override int Width
		{
			get { return 32; }
		}


		#endregion


		public Grass(Vector2 position) : base(
		position,
		GrassLoopSpriteSheets[GenerateVariationIndex()],
		true,
		32,
		32,
		0,
		Vector2.Zero,
		ActorType.Static)
		{
			Actor.CollisionEnabled = false;
			Actor.OnCollision += OnCollision;
			mVariationIndex = LastRandomIndex;

			// The loop sprite built by the base class is kept so the tile can switch back to it.
			mLoopAnimation = (UeAnimatedSprite)m2DObject;

			// Each bend sprite shares the loop's layer and stays hidden until SwitchAnimation
			// shows it.
			mBendLeftAnimation = UeAnimatedSprite.CreateSpriteSheet(GrassBendLeftSpriteSheets[mVariationIndex], false);
			mBendLeftAnimation.OnAnimationEnded += OnBendEnded;
			mBendLeftAnimation.Layer = mLoopAnimation.Layer;
			mBendLeftAnimation.Visible = false;
			mBendLeftAnimation.CenterPivot();

			mBendRightAnimation = UeAnimatedSprite.CreateSpriteSheet(GrassBendRightSpriteSheets[mVariationIndex], false);
			mBendRightAnimation.OnAnimationEnded += OnBendEnded;
			mBendRightAnimation.Layer = mLoopAnimation.Layer;
			mBendRightAnimation.Visible = false;
			mBendRightAnimation.CenterPivot();

		}

		/// <summary>
		/// Returns to the loop but leaves mBending set; Update clears it once contact ends, so a
		/// lingering body does not retrigger the bend.
		/// </summary>
		private void OnBendEnded(object sender, EventArgs e)
		{
			SwitchAnimation(mLoopAnimation);
			mBendAnimationEnded = true;
		}

		private static int GenerateVariationIndex()
		{
			// Next(0, 4) yields 0 to 3, matching the four entries in each sprite array.
			LastRandomIndex = Randomizer.Next(0, 4);

			return LastRandomIndex;
		}

		public override void Reset()
		{
			base.Reset();

			SwitchAnimation(mLoopAnimation);
			mBending = false;
		}

		private void OnCollision(object o, UeCollisionEventArgs args)
		{
			switch (args.CollisionEventType)
			{
				case UeCollisionEventType.Colliding:
					if (!mBending)
					{
						// Zero horizontal velocity counts as leftward, so a body standing still
						// bends the grass left.
						var anim = args.HitTarget.Actor.LinearVelocity.X <= 0 ? mBendLeftAnimation : mBendRightAnimation;

						SwitchAnimation(anim);

						mBending = true;
						mBendAnimationEnded = false;
					}

					break;
			}
		}

		public override void SetLayer(UeLayer2D layer)
		{
			// All three sprites move together so the visible one always draws on the assigned
			// layer.
			mLoopAnimation.Layer = layer;
			mBendLeftAnimation.Layer = layer;
			mBendRightAnimation.Layer = layer;
		}

		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);

			// Both conditions are required: a finished bend while still touching stays locked,
			// which prevents a bend loop during continuous contact.
			if (mBending && mBendAnimationEnded && !Actor.IsColliding())
			{
				mBending = false;
			}
		}

		public override bool EditorSerialize(XmlElement objectNode)
		{
			// Adds no attributes beyond the base class.
			base.EditorSerialize(objectNode);

			return true;
		}

		#region Implementation of IUpdateable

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
		/// Only position is read from XML; the variant is re-randomized on each load.
		/// </summary>
		public static Grass InstantiateFromXmlElement(XElement element)
		{
			var endLevel = new Grass(LevelLoader.UnserializeVector2(element.Attribute("position").Value));

			ParentUnserialize(element, endLevel);

			return endLevel;
		}
	}
}
