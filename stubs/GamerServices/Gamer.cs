// Stand-in for the Xbox LIVE gamer services (Microsoft.Xna.Framework.GamerServices): one local
// gamer is signed in, for player one, and the component pumps the queued Guide callbacks.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class SignedInGamer
    {
        public PlayerIndex PlayerIndex { get; }

        internal SignedInGamer(PlayerIndex PlayerIndex)
        {
            this.PlayerIndex = PlayerIndex;
        }
    }

    public static class Gamer
    {
        public static IList<SignedInGamer> SignedInGamers { get; } = new List<SignedInGamer> { new SignedInGamer(PlayerIndex.One) }.AsReadOnly();
    }

    public class GamerPrivilegeException : Exception
    {
        public GamerPrivilegeException(string Message) : base(Message) { }
    }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Microsoft.Xna.Framework.Game Game) : base(Game) { }

        public override void Update(GameTime GameTime)
        {
            Guide.RunPendingCallbacks();
            base.Update(GameTime);
        }
    }
}
