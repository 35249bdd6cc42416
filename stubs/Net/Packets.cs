// Stand-ins for XNA Net's PacketReader and PacketWriter: the engine only passes them through, so
// they are empty types with no network session behind them.
namespace Microsoft.Xna.Framework.Net
{
    public class PacketReader
    {
    }

    public class PacketWriter
    {
    }
}
