using Microsoft.Xna.Framework;

namespace UnleashedEngine2D.Audio
{
    /// <summary>
    /// Something that plays 3D sound: AudioManager copies these into the cue's AudioEmitter.
    /// </summary>
    public interface IAudioEmitter
    {
        Vector3 Position { get; }
        Vector3 Forward { get; }
        Vector3 Up { get; }
        Vector3 Velocity { get; }
    }
}
