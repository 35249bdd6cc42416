/*
 * Static shortcuts that each build the one backend actor type, UePxActorFp, and return it as a
 * UePxActor, so callers never name the backend. They differ in the shape data they forward and in
 * the boolean after it: true for the Collision methods and the vertex actor, false for the plain
 * rectangle.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using UnleashedEngine2D.Physics.PhsicsWrapper.FarseerPhysics;

namespace UnleashedEngine2D.Physics.PhsicsWrapper
{
    /// <summary>
    /// Builds actors in the active plane's physics system; sizes and positions are in pixels. The
    /// "Collision" actors collide; a plain rectangle actor only reports (a trigger).
    /// </summary>
    public static class UePxActorFactory
    {
        public static UePxActor CreateCollisionRectangleActor(float width, float height, float mass, Vector2 offset, ActorType actorType)
        {
            return new UePxActorFp(width, height, mass, offset, actorType, true);
        }

        /// <summary>
        /// Takes the same arguments as CreateCollisionRectangleActor; only the trailing flag, false
        /// here, differs.
        /// </summary>
        public static UePxActor CreateRectangleActor(float width, float height, float mass, Vector2 offset, ActorType actorType)
        {
            return new UePxActorFp(width, height, mass, offset, actorType, false);
        }

        public static UePxActor CreateCollisionCircleActor(float radius, float mass, Vector2 offset, ActorType actorType)
        {
            return new UePxActorFp(radius, mass, offset, actorType, true);
        }

        public static UePxActor CreateCollisionTextureActor(Texture2D texture, float mass, ActorType actorType)
        {
            return new UePxActorFp(texture, mass, actorType, true);
        }

        public static UePxActor CreateVertexActor(IEnumerable<Vector2> vertices, float mass, ActorType actorType, bool needsCollisionReport)
        {
            // The fourth argument is fixed at true; needsCollisionReport travels as a separate
            // fifth one.
            return new UePxActorFp(vertices, mass, actorType, true, needsCollisionReport);
        }

        /// <summary>
        /// Forwards only the vertex list: no mass or actor type reaches the constructor.
        /// </summary>
        public static UePxActor CreatePathEgdeActor(List<Vector2> vertices)
        {
            return new UePxActorFp(vertices);
        }
    }
}
