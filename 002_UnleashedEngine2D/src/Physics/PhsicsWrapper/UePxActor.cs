/*
 * Abstract physics body through which the engine and the game drive the simulation without naming
 * the backend. Every member is abstract, so a backend subclass supplies all behaviour. Joints and
 * extra colliders are created from the actor itself and handed back as UePxJoint and UePxShape.
 * Collisions are reported through OnCollision, and the body's resources are released through the
 * IDisposable Dispose.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace UnleashedEngine2D.Physics.PhsicsWrapper
{
    /// <summary>
    /// A physics body seen by the engine and the game; positions and sizes are in pixels, velocities
    /// in the backend's units.
    /// </summary>
    public abstract class UePxActor : IDisposable
    {
        public abstract bool Enabled { get; set; }
        public abstract event UeCollisionHandler OnCollision;

        /// <summary>
        /// Takes no partner actor; the joint it returns is the kind whose TargetAngle has effect.
        /// </summary>
        public abstract UePxJoint AddFixedAngleJoint();
        public abstract UePxJoint AddRevoluteJoint(UePxActor otherActor, Vector2 anchor);
        public abstract UePxJoint AddDistanceJoint(UePxActor otherActor, Vector2 anchorA, Vector2 anchorB);
        /// <summary>
        /// The Add overloads return the new collider so it can be tuned one shape at a time; the
        /// Replace overloads return nothing.
        /// </summary>
        public abstract UePxShape AddShape(float width, float height, float mass, Vector2 offset);
        public abstract UePxShape AddShape(float radius, float mass, Vector2 offset);
        public abstract void ReplaceShape(IEnumerable<Vector2> vertexList, float mass);
        public abstract void ReplaceShape(float width, float height, float mass);
        public abstract void ReplaceShape(float radius, float mass, Vector2 offset);

        public abstract Vector2 Position { get; set; }
        public abstract float Orientation { get; set; }
        public abstract float Mass { get; set; }
        public abstract float MomentOfInertia { get; set; }
        public abstract bool FixedRotation { get; set; }
        public abstract ActorType ActorType { get; set; }
        public abstract bool CollisionEnabled { get; set; }
        public abstract bool IsStatic { get; set; }

        public abstract void ApplyForce(Vector2 force);
        public abstract void ApplyLinearImpulse(Vector2 force);
        public abstract void Dispose();

        public abstract float AngularVelocity { get; set; }
        public abstract Vector2 LinearVelocity { get; set; }
        public abstract float LinearDamping { get; set; }
        public abstract float AngularDamping { get; set; }
        public abstract bool IgnoreGravity { get; set; }
        public abstract float Friction { get; set; }
        public abstract float Restitution { get; set; }
        public abstract bool CCDEnabled { get; set; }
        public abstract List<UePxShape> Shapes { get; }

        public abstract void ResetMovement();
        public abstract bool IsColliding();
    }
}
