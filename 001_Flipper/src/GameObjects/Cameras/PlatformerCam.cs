/*
 * Moves a side-scrolling camera so it trails the player, keeps it inside the camera path marker
 * rectangles, and eases its zoom toward the value of the zoom checkpoint the player is in. Each
 * Update computes a proposed position, tests the midpoints of the proposed view's four edges
 * against the markers, and cancels movement on any axis that would leave them or run against the
 * player's velocity. CalculateXIncrement ramps horizontal speed over time, and
 * UpdateCurrentZoomFactor reports whether the zoom changed, so depth is recomputed only while
 * zooming. Reset snaps the camera into the marker containing the player.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


using UnleashedEngine2D;
using UnleashedEngine2D.Physics.PhsicsWrapper.FarseerPhysics;

namespace Flipper.GameObjects.Cameras
{
	public class PlatformerCam : FlipperGameCamera
	{
		private const float MultiplierXIncreaseSpeed = 1f;
		private const float ZoomFactorInterpolationSpeed = 0.5f;

		/// <summary>
		/// Camera velocity in world units per second over the last Update, exposed through
		/// GetCurrentSpeed; it keeps its old value while the player is dead.
		/// </summary>
		private Vector2 mCurrentSpeed;

		private UePxPhysicsSystemFp mPhysicsSystem;

		/// <summary>
		/// Horizontal offset from the player to the camera's left edge; it keeps its previous value
		/// on frames where the player's horizontal velocity is zero.
		/// </summary>
		private float mReferencePointX;

		private float mCurrentVelocityX;

		/// <summary>
		/// Signed ramp factor for horizontal following: it restarts at ±0.1 when the gap changes
		/// direction and grows by 1 per second while the direction holds.
		/// </summary>
		private float mCurrentMultiplierX;

		private float mTargetZoomFactor;
		private float mCurrentZoomFactor;

		/// <summary>
		/// Zoom used whenever the player is not inside any checkpoint span.
		/// </summary>
		private float mBaseZoomFactor;

		public PlatformerCam(string id, float currentZoomFactor) : base(id, Vector3.Zero)
		{
			mPhysicsSystem = (UePxPhysicsSystemFp)UnleashedEngine.Instance.GetSceneManager().ActualPlane.PhysicsSystem;
			// Reset works from its parameter, so it does not depend on the zoom fields assigned
			// below.
			Reset(currentZoomFactor);
			mReferencePointX = -Width*0.2f;

			mCurrentZoomFactor = currentZoomFactor;
			mTargetZoomFactor = currentZoomFactor;

			mBaseZoomFactor = currentZoomFactor;
		}

		public override void Update(GameTime gameTime)
		{
			if (GameManager.Instance.PlayerChar.Dead)
			{
				return;
			}

			var currentPos = Position.X;
			var currentPosY = Position.Y;

			float elapsedSeconds = (float) gameTime.ElapsedGameTime.TotalSeconds;

			var charLinearVelocity = GameManager.Instance.PlayerChar.Actor.LinearVelocity;

			// View width grows with zoom above 1, plus a 0.05 margin; for example zoom 1.5 and
			// Width 800 give 1.55 × 800 = 1240. Zoom of 1 or less uses Width unchanged.
			float camWidth = (((mCurrentZoomFactor > 1) ? (mCurrentZoomFactor + 0.05f) : 1)*Width);

			// Moving right keeps the player 20% in from the left edge, which leaves room ahead;
			// moving left places the player 75% across.
			if (charLinearVelocity.X > 0)
			{
				mReferencePointX = -camWidth*0.2f;
			}
			else if (charLinearVelocity.X < 0)
			{
				mReferencePointX = -camWidth*0.75f;
			}

			float camHeight = (((mCurrentZoomFactor > 1) ? (mCurrentZoomFactor + 0.05f) : 1) * Height);

			var referenceOffsetY = -camHeight*0.5f;

			var newPosX = CalculateXIncrement(GameManager.Instance.PlayerChar.Position.X + mReferencePointX, elapsedSeconds);

			// The vertical increment feeds only the sign test below; the proposed Y itself snaps
			// straight to the player-centred position.
			var newPosY = CalculateYIncrement(GameManager.Instance.PlayerChar.Position.Y + referenceOffsetY, elapsedSeconds);

			Vector2 newPosition = new Vector2(Position.X + newPosX, GameManager.Instance.PlayerChar.Position.Y + referenceOffsetY);

			// Edge midpoints of the proposed view; each must lie in some path marker before the
			// camera may move toward that side.
			Point sideLeftPoint = new Point((int)newPosition.X, (int)(newPosition.Y + camHeight*0.5f));
			Point sideRightPoint = new Point((int)(newPosition.X + camWidth), (int)(newPosition.Y + camHeight * 0.5f));

			Point upSidePoint = new Point((int)(newPosition.X + camWidth * 0.5f), (int)newPosition.Y);
			Point downSidePoint = new Point((int)(newPosition.X + camWidth*0.5f), (int) (newPosition.Y + camHeight));

			bool inLeftRange = false;
			bool inRightRange = false;
			bool inUpRange = false;
			bool inDownRange = false;
			
			foreach (var pathMarker in CameraPathMarker.CameraPathMarkers)
			{
				if (pathMarker.GetRectangle().Contains(sideLeftPoint))
				{
					inLeftRange = true;
				}

				if (pathMarker.GetRectangle().Contains(sideRightPoint))
				{
					inRightRange = true;
				}

				if (pathMarker.GetRectangle().Contains(upSidePoint))
				{
					inUpRange = true;
				}

				if (pathMarker.GetRectangle().Contains(downSidePoint))
				{
					inDownRange = true;
				}
			}

			// Horizontal movement is cancelled when the step runs against the player's direction,
			// or when the leading edge would leave every marker.
			if ((charLinearVelocity.X != 0 && Math.Sign(charLinearVelocity.X) != Math.Sign(newPosX)) || (!inLeftRange && newPosition.X < Position.X) || (!inRightRange && newPosition.X > Position.X))
			{
				newPosition.X = Position.X;
			}

			if ((charLinearVelocity.Y != 0 && Math.Sign(charLinearVelocity.Y) != Math.Sign(newPosY)) || (!inUpRange && newPosition.Y < Position.Y) || (!inDownRange && newPosition.Y > Position.Y))
			{
				newPosition.Y = Position.Y;
			}

			// Check zoom

			bool checkpointFound = false;

			// With checkpoints in ascending X, this picks the span holding the player; for
			// example, with checkpoints at 100 (zoom 1.5) and 500 (zoom 2), X 300 gives 1.5, X 600
			// gives 2 and X 50 falls back to base. Because both comparisons are strict, a player
			// exactly on a checkpoint's X also falls back.
			for (int i = 0; i < ZoomCheckpoint.ZoomCheckpoints.Count; i++)
			{
				if (GameManager.Instance.PlayerChar.Position.X > ZoomCheckpoint.ZoomCheckpoints[i].Position.X)
				{
					if (i == ZoomCheckpoint.ZoomCheckpoints.Count - 1 ||
						(GameManager.Instance.PlayerChar.Position.X < ZoomCheckpoint.ZoomCheckpoints[i + 1].Position.X))
					{
						mTargetZoomFactor = ZoomCheckpoint.ZoomCheckpoints[i].ZoomFactor;
						checkpointFound = true;
						break;
					}
				}
			}

			if (!checkpointFound)
			{
				mTargetZoomFactor = mBaseZoomFactor;
			}

			bool commitZoomLevel = UpdateCurrentZoomFactor(elapsedSeconds);

			// Depth is recomputed only on frames where the zoom actually moved.
			Position = new Vector3(newPosition, commitZoomLevel ? CalculateDefaultZoomLevel(mCurrentZoomFactor) : Position.Z);

			// A zero frame time would make the division meaningless, so the speed is reported as
			// zero instead.
			if (elapsedSeconds != 0)
			{
				mCurrentSpeed = new Vector2((Position.X - currentPos)/elapsedSeconds,
					(Position.Y - currentPosY)/elapsedSeconds);
			}
			else
			{
				mCurrentSpeed = Vector2.Zero;
			}
		}

		/// <summary>
		/// Steps the zoom toward the target at 0.5 per second and clamps at the target. For
		/// example, 1.0 toward 1.5 over 0.016 s gives 1.008. Returns false only when the zoom
		/// already equals the target.
		/// </summary>
		private bool UpdateCurrentZoomFactor(float elapsedSeconds)
		{
			if (mCurrentZoomFactor < mTargetZoomFactor)
			{
				mCurrentZoomFactor += ZoomFactorInterpolationSpeed*elapsedSeconds;

				if (mCurrentZoomFactor > mTargetZoomFactor)
				{
					mCurrentZoomFactor = mTargetZoomFactor;
				}

				return true;
			}

			if (mCurrentZoomFactor > mTargetZoomFactor)
			{
				mCurrentZoomFactor -= ZoomFactorInterpolationSpeed*elapsedSeconds;

				if (mCurrentZoomFactor < mTargetZoomFactor)
				{
					mCurrentZoomFactor = mTargetZoomFactor;
				}

				return true;
			}

			return false;
		}

		private float CalculateYIncrement(float targetPosition, float elapsedSeconds)
		{
			float multiplier = 1;

			// Following is 100 times faster when the target lies in the gravity direction, so the
			// camera keeps up with falls. With a gap of 10 and 0.016 s, that gives 10 × 100 ×
			// 0.016 = 16.
			if ((mPhysicsSystem.Gravity.Y >0 && targetPosition > Position.Y) || (mPhysicsSystem.Gravity.Y < 0 && targetPosition < Position.Y))
			{
				multiplier = 100;
			}

			return (targetPosition - Position.Y)* multiplier * elapsedSeconds;
		}

		/// <summary>
		/// Speed is the gap times the ramp factor. For example, a gap of 200 with factor 0.1 gives
		/// velocity 20, which is 0.32 units at 0.016 s. A zero gap sets the factor to 0, so the
		/// next nonzero gap restarts at ±0.1.
		/// </summary>
		private float CalculateXIncrement(float targetPosition, float elapsedSeconds)
		{
			float increment = targetPosition - Position.X;

			var sign = Math.Sign(increment);

			if (Math.Sign(mCurrentMultiplierX) != sign)
			{
				mCurrentMultiplierX =sign*0.1f;
			}
			else
			{
				mCurrentMultiplierX += sign * MultiplierXIncreaseSpeed * elapsedSeconds;
			}

			mCurrentVelocityX = (Math.Abs(increment)*mCurrentMultiplierX);
			return mCurrentVelocityX*elapsedSeconds;
		}

		public override Vector2 GetCurrentSpeed()
		{
			return mCurrentSpeed;
		}

		/// <summary>
		/// Places the camera in the first marker that contains the player, aligning X with that
		/// marker's start marker and clamping Y inside the marker. If no marker contains the
		/// player, only the depth changes.
		/// </summary>
		public override void Reset(float currentZoomFactor)
		{
			Vector2 playerPos = GameManager.Instance.PlayerChar.Position;

			foreach (var pathMarker in CameraPathMarker.CameraPathMarkers)
			{
				if (pathMarker.GetRectangle().Contains(new Point((int)playerPos.X, (int)playerPos.Y)))
				{
					float camHeight = (((currentZoomFactor > 1) ? (currentZoomFactor + 0.05f) : 1)*Height);
					float yOffset = playerPos.Y - camHeight*0.5f;
					var newPathRect = pathMarker.BoundingBox;

					// Incapela camara abaixo da área de existência

					if (newPathRect.Bottom <= playerPos.Y + camHeight * 0.5f)
					{
						// Simplifies to Bottom − camHeight, so the view's bottom sits on the
						// marker's bottom, but never above its Top.
						yOffset = playerPos.Y - camHeight*0.5f - (playerPos.Y + camHeight*0.5f - pathMarker.BoundingBox.Bottom);

						if (yOffset < pathMarker.BoundingBox.Top)
						{
							yOffset = pathMarker.BoundingBox.Top;
						}
					}
					// Incapela camara acima da área de existência
					else if (pathMarker.BoundingBox.Top >= playerPos.Y - camHeight*0.5f)
					{
						
						// Simplifies to the marker's Top, capped at its Bottom.
						yOffset = playerPos.Y - camHeight*0.5f + pathMarker.BoundingBox.Top -
						          (playerPos.Y - camHeight*0.5f);

						if (yOffset > pathMarker.BoundingBox.Bottom)
						{
							yOffset = pathMarker.BoundingBox.Bottom;
						}
					}

					// This path returns before mLastPositionZ is written; only the fallback below
					// records it.
					Position = new Vector3(pathMarker.StartMarker.Position.X, yOffset,
						CalculateDefaultZoomLevel(currentZoomFactor));
					return;

				}
			}

			Position = new Vector3(Position.X, Position.Y, CalculateDefaultZoomLevel(currentZoomFactor));

			mLastPositionZ = Position.Z;
		}
	}
}
