/*
 * Builds the multiplayer server browser list by merging Photon rooms and Steam lobbies into one
 * array of ServerListInfo. Photon rooms are read synchronously from the current room list, and
 * each room's name is parsed as JSON. Steam lobbies arrive asynchronously through a lobby-list
 * callback that fills a cache. Each getservers call therefore returns Steam results from an
 * earlier request while asking Steam for a fresh list.
 */
using Steamworks;
using UnityEngine;



/// <summary>
/// Serializable so Unity's JsonUtility can read and write its public fields; port starts at 2065
/// unless overwritten.
/// </summary>
[System.Serializable]
public class ServerInfo{
    public int port = 2065;
    public string save;
    public string host;
    public string ip;
    public string iplan;
    public string gametype;
    public string version;
    public int pl;
    public int mpl;
    public bool password;
    public bool modded;
    public bool lanonly;
    public bool dedi;
}

internal class ServerListing
    {
        private bool callbacksinitialised;
        private Callback<LobbyMatchList_t> lobbyListCallback;

        /// <summary>
        /// Photon entries come first in the merged array, then the cached Steam entries; when
        /// either side is empty the other array is returned as is, without copying.
        /// </summary>
        public ServerListInfo[] getservers() {
            if (Steam.isConnected) SteamMatchmaking.RequestLobbyList();
            // The callback and the 60-result filter are set up only once per instance, the first
            // time this runs while Steam is connected.
            if (Steam.isConnected && !callbacksinitialised) { 
                lobbyListCallback = Callback<LobbyMatchList_t>.Create(new Callback<LobbyMatchList_t>.DispatchDelegate(this.onLobbyList));
                SteamMatchmaking.AddRequestLobbyListResultCountFilter(60);
                callbacksinitialised = true;
            }

            var photonrooms = getphotonservers();
            // Drops stale Steam results once Steam is disconnected, so only Photon rooms are
            // listed from then on.
            if (!Steam.isConnected && cachesteamservers.Length != 0) cachesteamservers = new ServerListInfo[0];
            if (cachesteamservers.Length == 0) return photonrooms;
            if (photonrooms.Length == 0) return cachesteamservers;

            ServerListInfo[] a = new ServerListInfo[cachesteamservers.Length + photonrooms.Length];
            System.Array.Copy(photonrooms, a, photonrooms.Length);
            System.Array.Copy(cachesteamservers, 0, a, photonrooms.Length, cachesteamservers.Length);
            return a;
        }

        private ServerListInfo[] getphotonservers() {
            if (!PhotonNetwork.insideLobby) return new ServerListInfo[0];
            var rooms = PhotonNetwork.GetRoomList();
            ServerListInfo[] ret = new ServerListInfo[rooms.Length];
            for(int a=0;a<rooms.Length;a++)
            {
                var r = rooms[a];
                // The room name itself carries the listing as JSON, so the name is also kept
                // verbatim as the room id.
                ret[a] = JsonUtility.FromJson<ServerListInfo>(r.Name);
                ret[a].plcount = r.PlayerCount;
                ret[a].provider = NetProvider.PHOTON;
                ret[a].roomid =  r.Name;
            }
            return ret;
        }

        private ServerListInfo[] cachesteamservers = new ServerListInfo[0];
        /// <summary>
        /// Used only to log the lobby count when it changes; starting at 9999 logs the first result
        /// unless exactly 9999 lobbies match.
        /// </summary>
        private uint laststeamservercount = 9999;
        private void onLobbyList(LobbyMatchList_t result) {
            if (laststeamservercount != result.m_nLobbiesMatching)
            {
                Debug.Log("RESULT:  Lobby list: " + result.m_nLobbiesMatching + " servers");
                laststeamservercount = result.m_nLobbiesMatching;
            }
            var lobbies = new ServerListInfo[result.m_nLobbiesMatching];
            for (int a = 0; a < result.m_nLobbiesMatching; a++ )
            {
                CSteamID lobbyid = SteamMatchmaking.GetLobbyByIndex(a);
                Debug.Log("RESULT:  lobby " + a + ": " + lobbyid +" "+ SteamMatchmaking.GetLobbyData(lobbyid, "name") + " " + SteamMatchmaking.GetLobbyData(lobbyid, "HostAdressKey"));
                SteamMatchmaking.RequestLobbyData(lobbyid);
                string info = SteamMatchmaking.GetLobbyData(lobbyid, "serverinfo");
                if (info.Length == 0) continue;//listed before its host set the info
                lobbies[a] = JsonUtility.FromJson<ServerListInfo>(info);
                lobbies[a].plcount = SteamMatchmaking.GetNumLobbyMembers(lobbyid);
                lobbies[a].provider = NetProvider.STEAM;
                lobbies[a].roomid = lobbyid.m_SteamID.ToString() ?? "";
            }
            // Skipped lobbies leave null slots, which are removed here; for example, 3 matches
            // where one has no serverinfo give a cache of 2 entries.
            cachesteamservers = System.Array.FindAll(lobbies, l => l != null);
        }        

    }
