/*
 * Orbits a camera around a target scene node. Each Update reads four input actions into Pitch and
 * Yaw and turns them into the Orientation quaternion. It then places the camera at the target's
 * position plus a rotated offset and aims it at a point above the target. Nothing moves while
 * Target is null, though base.Update still runs.
 */
using Microsoft.Xna.Framework;
using UnleashedEngine2D.GameScene.SceneNodes;
using UnleashedEngine2D.Input.InputActionGenerator;
using UnleashedEngine2D.Physics.SimpleExternalPhysics;

namespace UnleashedEngine2D.Cameras
{
    public class TPSCamera : UeCamera
    {
        private UeSceneNode target;

        public InputAction actionUp, actionDown, actionLeft, actionRight;

        public Vector3 Eye { get; set; }
        public float RotationAngle { get; set; }
        public Quaternion Orientation { get; set; }

        public Vector3 TargetPositionOffset
        {
            get { return targetPositionOffset; }
            set { targetPositionOffset = value; }

        }

        public Vector3 LookAtOffset
        {
            get { return lookAtOffset; }
            set { lookAtOffset = value; }

        }

        public UeSceneNode Target
        {
            get { return target; }
            set { target = value; }
        }

        private readonly Spring spring = new Spring();
        private Vector3 lookAtOffset = new Vector3(0, 5, 0);
        /// <summary>
        /// With zero yaw and pitch the camera sits 3 units up and 13 units along +Z from the
        /// target; Update rotates this offset by Orientation each frame.
        /// </summary>
        private Vector3 targetPositionOffset = new Vector3(0f, 3, 13);

        public TPSCamera(string id, 
                         ref InputAction left, 
                         ref InputAction right, 
                         ref InputAction up, 
                         ref InputAction down) : base(id)
        {
            actionUp = up;
            actionDown = down;
            actionLeft = left;
            actionRight = right;
        }

        public override void Update(GameTime gameTime)
        {
            if (target != null)
            {
                // Input is read first so the position computed below uses this frame's
                // Orientation.
                HandleInput();

                Position = target.Position + Vector3.Transform(targetPositionOffset, Orientation);

                // lookAtOffset goes through TransformNormal, so it follows the target's rotation
                // and scale but not its translation, which is added separately.
                LookAt(target.AbsoluteTransform.Translation + Vector3.TransformNormal(lookAtOffset, target.AbsoluteTransform), target.AbsoluteTransform.Up); 
            }
            base.Update(gameTime);
        }

        private void HandleInput()
        {
            // Up is checked before Down, and Left before Right, so when both are pressed only the
            // first counts. Each step is analogVal times 0.03; an analogVal of 1 turns the camera
            // 0.03 radians per update.
            if (actionUp.isPressed)
            {
                this.Pitch += actionUp.analogVal * 0.03f;
            }
            else if (actionDown.isPressed)
            {
                this.Pitch += actionDown.analogVal * 0.03f;
            }

            if (actionLeft.isPressed)
            {
                this.Yaw -= actionLeft.analogVal * 0.03f;
            }
            else if (actionRight.isPressed)
            {
                this.Yaw -= actionRight.analogVal * 0.03f;
            }

            Orientation = Quaternion.CreateFromYawPitchRoll(Yaw, Pitch, 0f);
        }

        public override Vector3 CalculateVelocity()
        {
            return Vector3.Zero;
        }

    }
}
