// Empty namespaces that the game's dead `using` lines name. XNA 3.1's networking, and the
// game's own removed screen-management, video and data namespaces, hold nothing it uses.
namespace Microsoft.Xna.Framework.Net { }
namespace AviFramework { }
namespace ScreenManagement { }
namespace Level_Data.LevelElements { }
namespace Object_Definitions.Player { }
