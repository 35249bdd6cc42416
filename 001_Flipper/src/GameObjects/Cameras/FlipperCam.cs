#region File Description

//-----------------------------------------------------------------------------
// FlipperCam.cs
//-----------------------------------------------------------------------------

#endregion

using System;

using Microsoft.Xna.Framework;

namespace Flipper.GameObjects.Cameras
{
    /// <summary>
    /// Camera that follows the player at a fixed X offset, takes its Y from the line through the
    /// current pair of camera waypoints, and eases its zoom toward a factor chosen by zoom
    /// checkpoints, storing the resulting zoom level in Position.Z.
    /// </summary>
    public class FlipperCam : FlipperGameCamera
    {
        /// <summary>
        /// Zoom factor units changed per second, so going from 1.0 to 1.5 takes one second of game
        /// time.
        /// </summary>
        private const float ZoomFactorInterpolationSpeed = 0.5f;

        private Vector2 mCurrentSpeed = Vector2.Zero;
        /// <summary>
        /// Unit vector along the current waypoint segment, or UnitX once waypoint following has
        /// ended; Update uses its Y/X ratio as the slope for the camera's height.
        /// </summary>
        private Vector2 mCurrentDirection;
        /// <summary>
        /// Index of the waypoint the camera is heading toward, so index minus one is the segment
        /// start; -1 means no waypoint following and Y stays where it is.
        /// </summary>
        private int mTargetWaypoint;
        private float mTargetZoomFactor;
        private float mCurrentZoomFactor;
        /// <summary>
        /// Zoom factor used whenever the player is not between zoom checkpoints.
        /// </summary>
        private float mBaseZoomFactor;

        #region Constants

        /// <summary>
        /// Camera X is always the player's X minus this value.
        /// </summary>
        private const float XOffset = 184f;

        #endregion

        #region Constructor

        public FlipperCam(string id, float currentZoomFactor)
            : base(id, Vector3.Zero)
        {
            // Reset runs before the zoom fields are set, so it takes its Z from the argument; all
            // three factors then start equal, so no zoom easing happens at first.
            Reset(currentZoomFactor);

            mCurrentZoomFactor = currentZoomFactor;
            mTargetZoomFactor = currentZoomFactor;
            mBaseZoomFactor = currentZoomFactor;
        }

        #endregion

        #region Game Camera Members

        public override void Update(GameTime gameTime)
        {
            // While the player is dead, position and the reported speed keep their last values.
            if (GameManager.Instance.PlayerChar.Dead)
                return;

            // The old X and Y are kept so the speed at the end of Update can be derived from this
            // frame's movement.
            float currentX = Position.X;
            float currentY = Position.Y;

            // Must be ahead of player
            // Fit in screen
            // and we use a strait line interpolation
            var x = GameManager.Instance.PlayerChar.Position.X - XOffset;

            if (mTargetWaypoint != -1)
            {
                // Get new position
                var waypoint = CameraWaypoint.CameraWaypoints[mTargetWaypoint];
                var position = new Vector2(currentX, currentY);

                // Holds exactly when the camera lies more than 1.5 units past the waypoint along
                // the current direction, since the test point is shifted 3 units; the target then
                // moves to the next waypoint.
                if (Vector2.Distance(position, waypoint.Position + mCurrentDirection * 3f) <
                    Vector2.Distance(position, waypoint.Position))
                {
                    mTargetWaypoint++;
                    if (mTargetWaypoint >= CameraWaypoint.CameraWaypoints.Count)
                    {
                        // Past the last waypoint, following stops and the camera's height freezes.
                        mTargetWaypoint = -1;
                        mCurrentDirection = Vector2.UnitX;
                    }
                    else
                    {
                        mCurrentDirection = CameraWaypoint.CameraWaypoints[mTargetWaypoint].Position -
                                            CameraWaypoint.CameraWaypoints[mTargetWaypoint - 1].Position;
                        mCurrentDirection.Normalize();
                    }
                }

                float y;
                if (mTargetWaypoint != -1)
                {
                    // Straight line through the segment start with slope dy/dx: with the start at
                    // (0, 0), direction toward (100, 50) and x = 40, y = 0 + 0.5 * 40 = 20.
                    y = CameraWaypoint.CameraWaypoints[mTargetWaypoint - 1].Position.Y +
                        mCurrentDirection.Y/mCurrentDirection.X*
                        (x - CameraWaypoint.CameraWaypoints[mTargetWaypoint - 1].Position.X);
                }
                else
                    y = Position.Y;

                Position = new Vector3(x, y, Position.Z);
            }
            else
            {
                // Without waypoints only X tracks the player.
                Position = new Vector3(x, Position.Y, Position.Z);
            }

            #region Zoom Level interpolation

            var elapsedSeconds = (float) gameTime.ElapsedGameTime.TotalSeconds;
            var foundTargetZoomFactor = false;
            // Picks the checkpoint whose X is below the player's X while the next one's X is above
            // it; with checkpoints at 100 and 500, a player at 300 gets the first factor, at 600
            // the second, and at 50 the base factor.
            for (var i = 0; i < ZoomCheckpoint.ZoomCheckpoints.Count; i++)
            {
                if (GameManager.Instance.PlayerChar.Position.X <= ZoomCheckpoint.ZoomCheckpoints[i].Position.X)
                    continue;
                if (i != ZoomCheckpoint.ZoomCheckpoints.Count - 1 &&
                    GameManager.Instance.PlayerChar.Position.X >= ZoomCheckpoint.ZoomCheckpoints[i + 1].Position.X)
                    continue;

                mTargetZoomFactor = ZoomCheckpoint.ZoomCheckpoints[i].ZoomFactor;
                foundTargetZoomFactor = true;
                break;
            }
            // Before the first checkpoint, or with none at all, the zoom eases back to the base
            // factor.
            if (!foundTargetZoomFactor)
                mTargetZoomFactor = mBaseZoomFactor;

            // Z is recomputed only while the factor is still moving, so once the target is reached
            // Z keeps its last value.
            var hasChanged = UpdateCurrentZoomFactor(elapsedSeconds);
            Position = new Vector3(Position.X, Position.Y,
                                   hasChanged
                                       ? CalculateDefaultZoomLevel(mCurrentZoomFactor)
                                       : Position.Z);

            #endregion

            // Calculate speed
            if (elapsedSeconds != 0)
                mCurrentSpeed = new Vector2((Position.X - currentX)/elapsedSeconds, (Position.Y - currentY)/elapsedSeconds);
            else
                mCurrentSpeed = Vector2.Zero;
        }

        /// <summary>
        /// Units per second the camera moved in X and Y during the last Update, or zero when that
        /// frame had no elapsed time.
        /// </summary>
        public override Vector2 GetCurrentSpeed()
        {
            return mCurrentSpeed;
        }

        /// <summary>
        /// With no waypoints only direction and target are set and Position is left as it was; with
        /// one, the camera is placed on it without following.
        /// </summary>
        public override void Reset(float currentZoomFactor)
        {
            mCurrentSpeed = Vector2.Zero;
            // Start at first Waypoint
            if (CameraWaypoint.CameraWaypoints.Count <= 0)
            {
                mCurrentDirection = Vector2.UnitX;
                mTargetWaypoint = -1;
                return;
            }

            // The first waypoint gives X and Y, and the zoom factor gives Z.
            Position = new Vector3(CameraWaypoint.CameraWaypoints[0].Position, CalculateDefaultZoomLevel(currentZoomFactor));

            if (CameraWaypoint.CameraWaypoints.Count < 2)
            {
                mCurrentDirection = Vector2.UnitX;
                mTargetWaypoint = -1;
            }
            else
            {
                mCurrentDirection = CameraWaypoint.CameraWaypoints[1].Position - CameraWaypoint.CameraWaypoints[0].Position;
                mCurrentDirection.Normalize();
                // Targeting index 1 makes waypoint 0 the segment start that Update reads.
                mTargetWaypoint = 1;
            }
        }

        /// <summary>
        /// Moves the current zoom factor towards the target zoom factor.
        /// </summary>
        /// <param name="elapsedSeconds">Elapsed time in seconds.</param>
        /// <returns>True if current zoom factor has changed, otherwise, false.</returns>
        private bool UpdateCurrentZoomFactor(float elapsedSeconds)
        {
            // Steps linearly and clamps so the factor never passes the target: from 1.0 toward 1.2
            // with 0.5 seconds elapsed, 1.25 is clamped to 1.2.
            if (mCurrentZoomFactor < mTargetZoomFactor)
            {
                mCurrentZoomFactor += ZoomFactorInterpolationSpeed * elapsedSeconds;
                if (mCurrentZoomFactor > mTargetZoomFactor)
                    mCurrentZoomFactor = mTargetZoomFactor;
                return true;
            }
            if (mCurrentZoomFactor > mTargetZoomFactor)
            {
                mCurrentZoomFactor -= ZoomFactorInterpolationSpeed * elapsedSeconds;
                if (mCurrentZoomFactor < mTargetZoomFactor)
                    mCurrentZoomFactor = mTargetZoomFactor;
                return true;
            }
            return false;
        }
        #endregion
    }
}
