// Stand-in for Steamworks.NET: the namespace the game imports; its members come with the network work (README).
namespace Steamworks { internal static class NamespaceMarker { } }
