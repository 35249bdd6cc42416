// Stand-in for EasyStorage's ISaveDevice and SharedSaveDevice: the engine's Logger only constructs
// one, so the device holds nothing and saves nothing.
namespace EasyStorage
{
    public interface ISaveDevice
    {
    }

    public class SharedSaveDevice : ISaveDevice
    {
    }
}
