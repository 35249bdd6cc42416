namespace UnleashedEngine2D.Physics.SimpleExternalPhysics
{
    /// <summary>
    /// Camera spring of TPSCamera; the camera creates one but never reads it, so it holds nothing.
    /// </summary>
    public class Spring
    {
    }
}
