#region File Description
//-----------------------------------------------------------------------------
// ScreenState.cs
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
    /// Enum describes the screen transition state.
    /// </summary>
    public enum ScreenState
    {
        /// <summary>
        /// The screen is animating toward being shown.
        /// </summary>
        TransitionOn,
        /// <summary>
        /// The transition is complete and the screen is fully shown.
        /// </summary>
        Active,
        /// <summary>
        /// The screen is animating away from being shown.
        /// </summary>
        TransitionOff,
        /// <summary>
        /// The transition is complete and the screen is not visible.
        /// </summary>
        Hidden,
    }
}
