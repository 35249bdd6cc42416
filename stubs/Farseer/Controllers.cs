// Stand-in for Farseer Physics 3.3 controllers. The wind force only holds its values; the buoyancy
// controller pushes dynamic bodies whose centre is in its container against its gravity by its density
// and damps their velocity by its drags. No area fractions, no torque.
using Microsoft.Xna.Framework;
using FarseerPhysics.Collision;
using FarseerPhysics.Dynamics;

namespace FarseerPhysics.Controllers
{
    public abstract class Controller
    {
        public World World;

        public abstract void Update(float dt);
    }

    public abstract class AbstractForceController : Controller
    {
        public enum ForceTypes
        {
            Point,
            Line,
            Area
        }

        public ForceTypes ForceType;
        public Vector2 Position;
        public float Strength;
        public float Variation;
        public float DecayStart;
        public float DecayEnd;

        public override void Update(float dt)
        {
        }
    }

    public class SimpleWindForce : AbstractForceController
    {
        public Vector2 Direction;
        public float Divergence;
    }

    public class BuoyancyController : Controller
    {
        public AABB Container;
        public float Density;
        public float LinearDragCoefficient;
        public float AngularDragCoefficient;
        public Vector2 Gravity;

        public BuoyancyController(AABB container, float density, float linearDragCoefficient, float rotationalDragCoefficient, Vector2 gravity)
        {
            Container = container;
            Density = density;
            LinearDragCoefficient = linearDragCoefficient;
            AngularDragCoefficient = rotationalDragCoefficient;
            Gravity = gravity;
        }

        public override void Update(float dt)
        {
            foreach (Body body in World.BodyList)
            {
                if (body.Enabled && body.BodyType == BodyType.Dynamic && Container.Contains(body.Position))
                {
                    body.LinearVelocity -= Gravity * Density * dt;
                    body.LinearVelocity *= 1 / (1 + dt * LinearDragCoefficient);
                    body.AngularVelocity *= 1 / (1 + dt * AngularDragCoefficient);
                }
            }
        }
    }
}
