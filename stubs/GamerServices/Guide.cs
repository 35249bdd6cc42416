// Stand-in for the XNA GamerServices Guide, which MonoGame does not have. There is no store
// here: IsTrialMode answers true (trial), as a store stand-in that was never paid must.
namespace Microsoft.Xna.Framework.GamerServices
{
    public static partial class Guide
    {
        public static bool IsTrialMode
        {
            get { return true; }
        }
    }
}
