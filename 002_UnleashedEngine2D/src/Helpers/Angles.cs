/*
 * Holds two floats, angleX and angleZ, as one value-type pair.
 */
namespace UnleashedEngine2D.Helpers
{
    public struct Angles
    {
        public float angleX;
        public float angleZ;
    }
}
