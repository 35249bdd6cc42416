#region Using Statements
using System;
using Microsoft.Xna.Framework;
#endregion

namespace Flipper.HelperTypes
{
    /// <summary>
    /// Event args for gravity events
    /// </summary>
    public class GravityEventArgs : EventArgs
    {
        /// <summary>
        /// Gravity after the change; OldGravity holds the value before it.
        /// </summary>
        public Vector2 NewGravity;
        public Vector2 OldGravity;
    }
}
