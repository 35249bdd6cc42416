using Microsoft.Xna.Framework.Net;

namespace UnleashedProjectEngine.Gameplay
{
    /// <summary>
    /// The level a predicted state is simulated in.
    /// </summary>
    public interface ILevel
    {
    }

    /// <summary>
    /// A state that PredictedEntity simulates, blends and sends over the network.
    /// </summary>
    public interface IPredictedState<TState, TInput>
    {
        void Update(TInput input, ILevel level);
        void Lerp(ref TState from, ref TState to, float amount);
        void WriteNetworkPacket(PacketWriter packet);
        void ReadNetworkPacket(PacketReader packet);
    }
}
