/*
 * Carries one collision event between two physics shapes: the node's own shape, the shape it hit,
 * and the event type. The longer constructor also sets the optional contact normal and the contact
 * points; with the shorter one both stay null. CancelCollision is a public field, not a property,
 * and starts false.
 */
using System;
using Microsoft.Xna.Framework;

namespace UnleashedEngine2D.Physics.PhsicsWrapper
{
    public class UeCollisionEventArgs : EventArgs
    {
        public UePxShape OwnShape { get; set; }
        public UePxShape HitTarget { get; set; }
        public UeCollisionEventType CollisionEventType { get; set; }

        public Vector2? ContactNormal { get; set; }
        public Vector2[] Points { get; set; }

        public bool CancelCollision = false; //If true, collision in the manifold is canceled

        #region Ctor
        public UeCollisionEventArgs(UePxShape ownShape, UePxShape hitTarget, UeCollisionEventType collisionEventType)
        {
            OwnShape = ownShape;
            HitTarget = hitTarget;
            CollisionEventType = collisionEventType;
        }
        public UeCollisionEventArgs(UePxShape ownShape, UePxShape hitTarget, UeCollisionEventType collisionEventType,
            Vector2? contactNormal, Vector2[] points)
        {
            OwnShape = ownShape;
            HitTarget = hitTarget;
            CollisionEventType = collisionEventType;
            ContactNormal = contactNormal;
            Points = points;
        }
        #endregion

    }
}
