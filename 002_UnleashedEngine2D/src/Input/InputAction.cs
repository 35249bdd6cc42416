namespace UnleashedEngine2D.Input.InputActionGenerator
{
    /// <summary>
    /// State of one input action: whether it is pressed and its analog value (signed).
    /// </summary>
    public class InputAction
    {
        public bool isPressed;
        public float analogVal;
    }
}
