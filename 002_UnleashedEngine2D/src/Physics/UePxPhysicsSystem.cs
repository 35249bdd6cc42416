/*
 * Abstract physics interface the engine calls for gravity, continuous collision, the per-frame
 * update and debug draw, raycasting with an optional actor to skip, and adding and removing wind
 * and buoyancy controllers. The Farseer World is exposed only inside the engine's own assembly.
 */
namespace UnleashedEngine2D.Physics
{
    using Microsoft.Xna.Framework;
    using UnleashedEngine2D.Cameras;
    using UnleashedEngine2D.Components;
    using UnleashedEngine2D.Helpers;
    using UnleashedEngine2D.Physics.PhsicsWrapper;

    public abstract class UePxPhysicsSystem
    {
        public delegate void RayCastResultCallback(object sender, RayCastResultEventArgs args);

        internal abstract FarseerPhysics.Dynamics.World World { get; }

        public abstract void SetGravity(Vector2 gravity);

        public abstract void SetCCD(bool isEnabled);

        public abstract void Update(GameTime gameTime);

        public abstract void Draw(AlignedSpriteBatch spriteBatch, Ue2DCamera camera);

        /// <summary>
        /// Overload that casts the ray without ignoring any actor, by passing null as the actor to
        /// skip.
        /// </summary>
        public void Raycast(Vector2 source, Vector2 destination, RayCastResultCallback callback)
        {
            this.Raycast(source, destination, callback, null);
        }

        public abstract void Raycast(Vector2 source, Vector2 destination, RayCastResultCallback callback, UePxActor ignoreActor);

        public abstract UePxController AddWindController();

        public abstract void RemoveController(UePxController controller);

        public abstract UePxController AddBuoyancyController(Vector2 center, float width, float height, float density, float linearDragCoefficient, float rotationalDragCoefficient, Vector2 gravity);
    }
}
