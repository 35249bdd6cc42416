/*
 * Moves a 2D camera after the player character while keeping its view inside the camera path
 * marker rectangles. GirlCam.Update eases toward a point that centres the player. It then checks
 * the edge midpoints of the proposed view against every marker, and holds an axis still when a
 * side leaves all markers or the player moves against the increment. The zoom target comes from
 * the zoom checkpoint whose X range holds the player, and the zoom steps toward it at a fixed
 * rate. Reset snaps the camera into the marker holding the player, and GetCurrentSpeed returns
 * what the last Update measured.
 */
using System;
using Microsoft.Xna.Framework;
using UnleashedEngine2D.Cameras;

namespace Flipper.GameObjects.Cameras
{
    /// <summary>
    /// The base camera of the game.
    /// </summary>
	public abstract class FlipperGameCamera : Ue2DCamera
	{
        /// <summary>
        /// Implementations place the camera for the given zoom factor at once, without easing.
        /// </summary>
        public abstract void Reset(float currentZoomLevel);
        /// <summary>
        /// Returns the camera velocity in pixels per second as last measured by the implementing
        /// class.
        /// </summary>
        public abstract Vector2 GetCurrentSpeed();

        /// <summary>
        /// Initializes a new instance of the <see cref="Flipper.GameObjects.Cameras.FlipperGameCamera"/> class.
        /// </summary>
        /// <param name="id">The camera's unique ID.</param>
        /// <param name="position">The initial position of the camera.</param>
        protected FlipperGameCamera(string id, Vector3 position) : base(id, position, new Point(1920, 1080))
        {
			
		}
    }

    /// <summary>
    /// The Girl's camera, which responds to the <see cref="Flipper.GameObjects.CameraPathMarker"/>
    /// system to set apt boundaries for tracking the girl around the playing area.
    /// </summary>
    public class GirlCam : FlipperGameCamera
    {
        #region Constants
        /// <summary>
        /// Zoom factor units per second; easing from 1.0 to 1.5 takes one second.
        /// </summary>
        const float ZoomFactorInterpolationSpeed = 0.5f;
        #endregion

        #region Fields
        /// <summary>
        /// Pixels per second moved in the last Update, or zero when that frame had no elapsed time.
        /// </summary>
        Vector2 mCurrentSpeed;
        /// <summary>
        /// Chosen each Update from the zoom checkpoints, or mBaseZoomFactor when none matches.
        /// </summary>
        float mTargetZoomFactor;
        float mCurrentZoomFactor;
        float mBaseZoomFactor;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="GirlCam"/> class.
        /// </summary>
        /// <param name="id">Unique ID of the camera.</param>
        /// <param name="currentZoomFactor">The initial zoom factor.</param>
        public GirlCam(string id, float currentZoomFactor) : base(id, Vector3.Zero) {
            // Reset reads GameManager.Instance.PlayerChar, so the player must exist before the
            // camera is built. Reset takes the zoom from its parameter, so it can run before the
            // fields are set. All three zoom fields then get the same value, so no easing happens
            // until a checkpoint asks for another factor.
            Reset(currentZoomFactor);
            mCurrentZoomFactor = currentZoomFactor;
            mTargetZoomFactor = currentZoomFactor;
            mBaseZoomFactor = currentZoomFactor;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Updates the current zoom factor towards mTargetZoomFactor.
        /// </summary>
        /// <returns><c>true</c>, if current zoom factor was updated, <c>false</c> otherwise.</returns>
        bool UpdateCurrentZoomFactor(float elapsedSeconds) {
            // Steps by 0.5 times the frame time and clamps so it never overshoots; at 60 frames
            // per second that is about 0.0083 per frame. Returns false only when current equals
            // target, which lets Update keep the old Z.
            if (mCurrentZoomFactor < mTargetZoomFactor) {
                mCurrentZoomFactor += ZoomFactorInterpolationSpeed * elapsedSeconds;
                if (mCurrentZoomFactor > mTargetZoomFactor) {
                    mCurrentZoomFactor = mTargetZoomFactor;
                }
                return true;
            } else if (mCurrentZoomFactor > mTargetZoomFactor) {
                mCurrentZoomFactor -= ZoomFactorInterpolationSpeed * elapsedSeconds;
                if (mCurrentZoomFactor < mTargetZoomFactor) {
                    mCurrentZoomFactor = mTargetZoomFactor;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Closes a fraction of the gap each frame. The fraction is eight times larger when the
        /// target lies in the sign direction of the player's LocalGravity, so the camera catches up
        /// fast that way. Example: a 100 px gap at 1/60 s gives 100 * 8 / 60 ≈ 13.3 px, or about
        /// 1.7 px the other way.
        /// </summary>
        float CalculateYIncrement(float targetPosition, float elapsedSeconds) {
            float factor = 1.0f;
            if ((GameManager.Instance.PlayerChar.LocalGravity > 0 && targetPosition > Position.Y) ||
                (GameManager.Instance.PlayerChar.LocalGravity < 0 && targetPosition < Position.Y)) {
                factor = 8.0f;
            } else {
                factor = 1.0f;
            }
            return (targetPosition - Position.Y) * factor * elapsedSeconds;
        }

        /// <summary>
        /// A fixed three times the gap per second; a 300 px gap at 1/60 s moves 15 px.
        /// </summary>
        float CalculateXIncrement(float targetPosition, float elapsedSeconds) {
            return (targetPosition - Position.X) * 3.0f * elapsedSeconds;
        }
        #endregion

        #region Public Methods


        /// <summary>
        /// While the player is dead nothing moves and mCurrentSpeed keeps its last value.
        /// </summary>
        public override void Update(GameTime gameTime) {
            if (GameManager.Instance.PlayerChar.Dead) {
                return;
            }

            float oldPositionX = Position.X;
            float oldPositionY = Position.Y;
            float elapsedSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Above zoom 1 the span grows with a 0.05 margin: zoom 1.5 and Height 1080 give 1.55 *
            // 1080 = 1674 px. At zoom 1 or below the plain Height is used.
            float viewVerticalSpan = (mCurrentZoomFactor > 1.0f ? mCurrentZoomFactor + 0.05f : 1.0f) * Height;
            Vector2 viewVerticalOffset = new Vector2(0, -viewVerticalSpan * 0.5f);
            float viewHorizontalSpan = (mCurrentZoomFactor > 1.0f ? mCurrentZoomFactor + 0.05f : 1.0f) * Width;
            // The targets put the view corner half a span before the player on each axis, so the
            // player sits in the middle.
            float curHorizontalIncrement = CalculateXIncrement(
                GameManager.Instance.PlayerChar.Position.X - viewHorizontalSpan * 0.5f, elapsedSeconds);
            float curVerticalIncrement = CalculateYIncrement(
                GameManager.Instance.PlayerChar.Position.Y + viewVerticalOffset.Y, elapsedSeconds);
            Vector2 viewTopCorner = new Vector2(
                Position.X + curHorizontalIncrement,
                Position.Y + curVerticalIncrement);
            // Despite their names, the four probes are the midpoints of the proposed view's left,
            // right, top and bottom edges, in that order. Each flag below turns true when any
            // marker rectangle holds its probe.
            Point topLeftPoint = new Point((int)viewTopCorner.X, (int)(viewTopCorner.Y + viewVerticalSpan * 0.5f));
            Point topRightPoint = new Point((int)(viewTopCorner.X + viewHorizontalSpan),
                (int)(viewTopCorner.Y + viewVerticalSpan * 0.5f));
            Point bottomLeftPoint = new Point((int)(viewTopCorner.X + viewHorizontalSpan * 0.5f), (int)viewTopCorner.Y);
            Point bottomRightPoint = new Point((int)(viewTopCorner.X + viewHorizontalSpan * 0.5f), (int)(viewTopCorner.Y + viewVerticalSpan));

            //Doing iteration to make sure that the camera 
            //stops at the boundary otherwise the girl in the middle is unstable
            bool canExtendHorizontallyToLeft = false;
            bool canExtendHorizontallyToRight = false;
            bool canExtendVerticallyToTop = false;
            bool canExtendVerticallyToBottom = false;

            foreach (CameraPathMarker marker in CameraPathMarker.CameraPathMarkers) {
                if (marker.GetRectangle().Contains(topLeftPoint)) {
                    canExtendHorizontallyToLeft = true;
                }
                if (marker.GetRectangle().Contains(topRightPoint)) {
                    canExtendHorizontallyToRight = true;
                }
                if (marker.GetRectangle().Contains(bottomLeftPoint)) {
                    canExtendVerticallyToTop = true;
                }
                if (marker.GetRectangle().Contains(bottomRightPoint)) {
                    canExtendVerticallyToBottom = true;
                }
            }


            Vector2 linearVelocity = GameManager.Instance.PlayerChar.Actor.LinearVelocity;
            // The X move is dropped when the player moves horizontally against the increment's
            // sign, or when the view would move toward a side whose probe lies outside every
            // marker.
            if ((linearVelocity.X != 0 &&
                Math.Sign(linearVelocity.X) != Math.Sign(curHorizontalIncrement)) ||
                (!canExtendHorizontallyToLeft && viewTopCorner.X < Position.X) ||
                (!canExtendHorizontallyToRight && viewTopCorner.X > Position.X)) {
                viewTopCorner.X = Position.X;
            }

            if ((linearVelocity.Y != 0 &&
                Math.Sign(linearVelocity.Y) != Math.Sign(curVerticalIncrement)) || //Prevent camera from going the other way
                (!canExtendVerticallyToTop && viewTopCorner.Y < Position.Y) ||
                (!canExtendVerticallyToBottom && viewTopCorner.Y > Position.Y)) //Stop the camera or else flipping looks glitched
            {
                viewTopCorner.Y = Position.Y;
            }

            //Figure out desired zoom factor by checking player's x position in list of zoom checkpoints
            bool foundZoomFactorFromCheckpoints = false;
            // Takes the first checkpoint with the player strictly right of it and strictly left of
            // the next one, or right of the last one. With checkpoints at X 0 and 500, a player at
            // 700 gets the second factor. A player at exactly 500 matches none and gets the base
            // factor.
            for (int i = 0; i < ZoomCheckpoint.ZoomCheckpoints.Count; i++) {
                if (GameManager.Instance.PlayerChar.Position.X > ZoomCheckpoint.ZoomCheckpoints[i].Position.X &&
                    (i == ZoomCheckpoint.ZoomCheckpoints.Count - 1 ||
                       GameManager.Instance.PlayerChar.Position.X < ZoomCheckpoint.ZoomCheckpoints[i + 1].Position.X)) {
                    mTargetZoomFactor = ZoomCheckpoint.ZoomCheckpoints[i].ZoomFactor;
                    foundZoomFactorFromCheckpoints = true;
                    break;
                }
            }
            if (!foundZoomFactorFromCheckpoints) {
                mTargetZoomFactor = mBaseZoomFactor;
            }
            // Z is recomputed only on frames where the zoom moved.
            bool currentZoomFactorChanged = UpdateCurrentZoomFactor(elapsedSeconds);
            Position = new Vector3(viewTopCorner, currentZoomFactorChanged ? CalculateDefaultZoomLevel(mCurrentZoomFactor) : Position.Z);

            //Update speed
            if (elapsedSeconds != 0) {
                // Measured from the final, possibly held position, so a held axis reports zero
                // speed.
                mCurrentSpeed = new Vector2((Position.X - oldPositionX) / elapsedSeconds,
                                            (Position.Y - oldPositionY) / elapsedSeconds);
            }
            else {
                mCurrentSpeed = Vector2.Zero;
            }
        }

        /// <summary>Gets the current speed of the camera in pixels per second.</summary>
        /// <returns>The current speed.</returns>
        public override Vector2 GetCurrentSpeed() {
            return mCurrentSpeed;
        }

        /// <summary>
        /// Uses the first marker holding the player's truncated position. X jumps to that marker's
        /// StartMarker X, and Y first centres the player, then is pulled so the view fits the
        /// marker.
        /// </summary>
        public override void Reset(float currentZoomFactor) {
            Vector2 girlPosition = GameManager.Instance.PlayerChar.Position;
            foreach (CameraPathMarker marker in CameraPathMarker.CameraPathMarkers) {
                if (marker.GetRectangle().Contains(new Point((int)girlPosition.X, (int)girlPosition.Y))) {
                    float viewVerticalSpan = (currentZoomFactor > 1.0f ? currentZoomFactor + 0.05f : 1.0f) * Height;

                    float newY = girlPosition.Y - viewVerticalSpan * 0.5f;
                    // If the view would pass the marker's bottom, newY is Bottom minus the full
                    // span, kept at or below Top. Example: span 1080, player Y 2000, Bottom 2300:
                    // since 2300 <= 2540, newY = 1220 instead of 1460.
                    if (marker.BoundingBox.Bottom <= girlPosition.Y + viewVerticalSpan * 0.5f) {
                        newY = girlPosition.Y - (viewVerticalSpan*0.5f) - (girlPosition.Y + viewVerticalSpan*0.5f - marker.BoundingBox.Bottom);
                        if (newY < marker.BoundingBox.Top) {
                            newY = marker.BoundingBox.Top;
                        }
                    }
                    else if (marker.BoundingBox.Top >= girlPosition.Y - viewVerticalSpan * 0.5f) {
						// The terms cancel to newY = marker Top, kept at or above Bottom.
						newY = (girlPosition.Y - viewVerticalSpan*0.5f) + marker.BoundingBox.Top - (girlPosition.Y - viewVerticalSpan*0.5f);
                        if (newY > marker.BoundingBox.Bottom) {
                            newY = marker.BoundingBox.Bottom;
                        }
                    }
                    Position = new Vector3(marker.StartMarker.Position.X, newY, CalculateDefaultZoomLevel(currentZoomFactor));
                    return;
                }
            }
            // With no marker holding the player only Z changes, and only this path copies Z into
            // mLastPositionZ.
            Position = new Vector3(Position.X, Position.Y, CalculateDefaultZoomLevel(currentZoomFactor));
            mLastPositionZ = Position.Z;
        }
        #endregion
    }
}
