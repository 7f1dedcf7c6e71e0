#region File Description
//-----------------------------------------------------------------------------
// PlayerIndexEventArgs.cs
//-----------------------------------------------------------------------------
#endregion

#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
#endregion

namespace Game
{
    /// <summary>
    /// Custom event argument which includes the index of the player who
    /// triggered the event. This is used by the MenuEntry.Selected event.
    /// </summary>
    class PlayerIndexEventArgs : EventArgs
    {
        /// <summary>
        /// Set only in the constructor, so the value cannot change after the event is raised.
        /// </summary>
        private PlayerIndex playerIndex;

        public PlayerIndexEventArgs( PlayerIndex playerIndex )
        {
            this.playerIndex = playerIndex;
        }

        /// <summary>
        /// Read-only, so handlers cannot change who triggered the event.
        /// </summary>
        public PlayerIndex PlayerIndex
        {
            get { return playerIndex; }
        }
    }
}
