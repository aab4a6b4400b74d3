// Stand-in for Photon PUN classic: the plain types the game passes to PhotonNetwork and gets back from it.
using System.Collections.Generic;

public enum CloudRegionCode { eu, us, asia, jp, au, usw, sa, cae, kr, @in, ru, rue, none }

public enum DisconnectCause { ExceptionOnConnect, DisconnectByServerLogic }

public enum ReceiverGroup { Others, All, MasterClient }

public class RaiseEventOptions
{
    public ReceiverGroup Receivers;
    // actor numbers; when set they replace Receivers
    public int[] TargetActors;
}

public class RoomOptions
{
    public bool IsVisible = true;
    public byte MaxPlayers;
}

public class TypedLobby
{
    public static readonly TypedLobby Default = new TypedLobby();
}

// a room as the lobby's room list shows it
public class RoomInfo
{
    public string Name { get; internal set; }
    public int PlayerCount { get; internal set; }
}

// a player in the room, known by its actor number (the room's creator is 1)
public class PhotonPlayer
{
    public int ID { get; }
    public PhotonPlayer(bool isLocal, int actorID, string name) { ID = actorID; }
}

namespace Photon.Pun { internal static class NamespaceMarker { } }

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object> { }
}
