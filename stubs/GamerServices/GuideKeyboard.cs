// Stand-in for the keyboard input of XNA's GamerServices Guide: there is no on-screen keyboard, so
// the Guide is never visible and a keyboard request completes at once with its default text.
using System;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static partial class Guide
    {
        public static bool IsVisible
        {
            get { return false; }
        }

        public static IAsyncResult BeginShowKeyboardInput(PlayerIndex player, string title, string description,
            string defaultText, AsyncCallback callback, object state)
        {
            var result = new TaskCompletionSource<string>(state);
            result.SetResult(defaultText);
            if (callback != null)
                callback(result.Task);
            return result.Task;
        }

        public static string EndShowKeyboardInput(IAsyncResult result)
        {
            return ((Task<string>)result).Result;
        }
    }
}
