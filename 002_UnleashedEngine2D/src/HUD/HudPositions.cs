namespace UnleashedEngine2D.HUD
{
    public enum HudPositions
    {
        TOP_LEFT,
        TOP_RIGHT,
        BOTTOM_LEFT,
        BOTTOM_RIGHT,
        CENTER
    }

    /// <summary>
    /// A value shown on the HUD by reference, with the value it had when last shown.
    /// </summary>
    public class OldVsNewValue
    {
        public object actual;
        public object old;
        public int key;
    }
}
