// Stand-in for the Vintage Story game's API: namespaces that the parts name only in using lines, each marked by an empty internal class. It is not the game.
namespace Vintagestory.API.Common.CommandAbbr { internal static class NamespaceMarker { } }
namespace Vintagestory.ServerMods { internal static class NamespaceMarker { } }
namespace Vintagestory.ServerMods.NoObf { internal static class NamespaceMarker { } }
