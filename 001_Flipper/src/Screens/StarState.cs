namespace Flipper.Screens
{
    /// <summary>
    /// Index into the off/on medal texture pairs of the level selection screen.
    /// </summary>
    public enum StarState
    {
        Unselected = 0,
        Selected = 1
    }
}
