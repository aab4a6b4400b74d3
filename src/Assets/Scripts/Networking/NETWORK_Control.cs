/*
 * Runs the game's multiplayer layer on top of a Steam or Photon transport. It picks a client or
 * server adapter, sends typed messages through it, and decodes each received packet by its action
 * byte into a JSON message. A matching processmsg method then applies that message to ships,
 * vehicles, items, missions, chat or remote player bodies. On the host, decodemessageserver also
 * relays many packets to the other clients according to the CONSTS tables, stamping the sender's
 * connection id into the frame. The gamestage field gates traffic, so a client retries early
 * packets until its join reply arrives. setreferences must run before init, and StartServer or
 * StartClient must select an adapter before messages flow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Chooses the transport in StartServer and StartClient; only STEAM and PHOTON are mapped to an
/// adapter there, while UNET only appears in the host's label text.
/// </summary>
public enum NetProvider
{
    STEAM, PHOTON, UNET
}

/// <summary>
/// Central network controller, living on the same GameObject as the other controllers it looks up;
/// it owns both transports, the remote-player pool and all message encoding and decoding.
/// </summary>
public class NETWORK_Control : MonoBehaviour
{
    /// <summary>
    /// Sibling controllers cached by setreferences; init and almost every handler dereference them,
    /// so they must be set before any network activity.
    /// </summary>
    GAME_Control gamectrl;
    CANVAS_Control canvctrl;
    PLAYER_Control plctrl;
    DATA_Control datactrl;
    PDA_Control pdactrl;
    REFERENCES_Control refs;
    /// <summary>
    /// True between StartServer and StopServer; cansend, getnetwindowsize, processmsg3,
    /// onFixedUpdate and sendtorest use it to choose between the server and client adapters.
    /// </summary>
    [HideInInspector] public bool isserver;
    /// <summary>
    /// StartClient sets this to true; every send helper returns early while it is false, and
    /// onFixedUpdate only ticks remote bodies when it is true.
    /// </summary>
    [HideInInspector] public bool ismultiplayer;
    /// <summary>
    /// Last reachability result from testinternet, kept so the connect and disconnect handlers fire
    /// only when the state flips.
    /// </summary>
    [HideInInspector] bool hasinternet;
    /// <summary>
    /// Compared numerically throughout: server sends need at least 1, sendtoserver needs 4 except
    /// for msgtype 1, processmsg53cl needs more than 2, and body or stats handlers wait for
    /// GameStage.Sandbox.
    /// </summary>
    [HideInInspector] public int gamestage; //0=spacemenu 1=wavesetup 2=loadgame 3=prepared 4=joining game 5=gameon
    /// <summary>
    /// Per-action receive counters for both decoders; the action byte indexes this array directly,
    /// so any action value must be below its length of 90.
    /// </summary>
    public int[] msgcounts = new int[90];

    /// <summary>
    /// Ping probe reused by testinternet; a new one is created on every reachable poll.
    /// </summary>
    Ping ping;
    /// <summary>
    /// Both transports' client and server objects are built once in init and kept; StartServer and
    /// StartClient only point netserver or netclient at one of them.
    /// </summary>
    SteamClient steamclient;
    SteamServer steamserver;
    PhotonClient photonclient;
    PhotonServer photonserver;
    /// <summary>
    /// Active client adapter, or null when this peer is not a client; StopClient clears it and the
    /// client-side handlers check it before use.
    /// </summary>
    ClientAdapter netclient;
    /// <summary>
    /// Active server adapter, or null when not hosting; StopServer clears it.
    /// </summary>
    ServerAdapter netserver;
    public PhotonCallbacks photoncallbacks;
    /// <summary>
    /// On the host, true only when the server adapter reports peers; on a client, true whenever a
    /// client adapter is set. With netserver set but no peers this is false even if netclient is
    /// also set.
    /// </summary>
    public bool cansend { get { return netserver != null ? netserver.haspeers : (netclient != null); } }
    /// <summary>
    /// Provider label shown in the menu; StartServer and StartClient set it, StopServer resets it
    /// to empty and StopClient to "NONE".
    /// </summary>
    string selectednetrworktype = "";
    /// <summary>
    /// Incremented for every join request, accepted or rejected, so each join reply carries a fresh
    /// session number that later pings must echo back.
    /// </summary>
    int sessioncounter;

    /// <summary>
    /// Caches the sibling controllers from this GameObject; init reads refs.menu right away, so
    /// this call has to come first.
    /// </summary>
    public void setreferences()
    {
        gamectrl = GetComponent<GAME_Control>();
        canvctrl = GetComponent<CANVAS_Control>();
        plctrl = GetComponent<PLAYER_Control>();
        datactrl = GetComponent<DATA_Control>();
        pdactrl = GetComponent<PDA_Control>();
        refs = GetComponent<REFERENCES_Control>();
    }

    /// <summary>
    /// Prepares networking once at startup: starts the reachability poll, adds the Photon callback
    /// component and builds both transports with this class's callbacks.
    /// </summary>
    public void init()
    {
        // Starts in the menu stage so all send helpers and the client decoder ignore traffic until
        // a session begins.
        gamestage = GameStage.Menu;
        StartCoroutine(testinternet());
        // The callback component is added at runtime and initialised before the static callbacks
        // below are registered.
        photoncallbacks = gameObject.AddComponent<PhotonCallbacks>();
        photoncallbacks.init();

        // Lobby connect and disconnect only recolour the Photon integration icon in the menu.
        PhotonCallbacks.setcallbacks(photon_onconnectedtolobby, photon_ondisconnectedfromlobby);
        Steam.setimageintegration(refs.menu.integrationsteam);

        // Both client adapters share the same connect, disconnect and decode callbacks, and both
        // servers share theirs, so the rest of this class behaves the same whichever provider
        // StartServer or StartClient selects.
        steamclient = new SteamClient(onconnectedtoserver, ondisconnectedfromserver, decodemessageclient);
        steamserver = new SteamServer(onplayerconnectedServer, onplayerdisconnectedServer, decodemessageserver);
        photonclient = new PhotonClient(onconnectedtoserver, ondisconnectedfromserver, decodemessageclient, gameObject);
        photonserver = new PhotonServer(onplayerconnectedServer, onplayerdisconnectedServer, decodemessageserver, gameObject);
    }

    /// <summary>
    /// Polls reachability forever. When Unity reports no network it marks offline; otherwise it
    /// starts a ping and checks it up to ten times, each after a wait, marking online on the first
    /// finished reply and offline if the tenth check still has none. The two wait objects are
    /// created once and reused on every pass.
    /// </summary>
    IEnumerator testinternet()
    {
        WaitForSeconds wait05 = new WaitForSeconds(10);
        WaitForSeconds wait5 = new WaitForSeconds(10);
        while (true)
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                // The handler runs before the flag is cleared, so it fires once per transition
                // instead of on every poll.
                if (hasinternet) ondisconnectedfrominternet();
                hasinternet = false;
                yield return wait5;
            }
            else
            {
                ping = new Ping("8.8.8.8");
                for (int waitduration = 0; waitduration < 10; waitduration++)
                {
                    yield return wait05;
                    if (ping.isDone)
                    {
                        // Fires only on the offline-to-online change; the handler itself is empty.
                        if (!hasinternet) onconnectedtointernet();
                        hasinternet = true;
                        break;
                    }
                    // Reached only when none of the ten checks saw the ping finish, so this counts
                    // as losing the connection.
                    if (waitduration == 9)
                    {
                        if (hasinternet) ondisconnectedfrominternet();
                        hasinternet = false;
                    }
                }
                yield return wait5;
            }            
        }
    }

    private void onconnectedtointernet()
    {
    }

    /// <summary>
    /// Only logs, and only while a multiplayer sandbox session still has peers to send to.
    /// </summary>
    private void ondisconnectedfrominternet()
    {
        if (gamestage == GameStage.Sandbox && ismultiplayer == true && cansend) Debug.Log("Lost connection with internet.");
    }

    /// <summary>
    /// Decodes the first length bytes as UTF-8 JSON into T. Both decoders rewrite the packet's
    /// framing bytes into braces before calling this. On failure it logs the text and rethrows, so
    /// dispatch for that packet ends with the exception.
    /// </summary>
    public T deserialize<T>(byte[] data, int length)
    {
        try
        {
            return JsonUtility.FromJson<T>(System.Text.Encoding.UTF8.GetString(data, 0, length)); }
        catch(Exception ex)
        {
            Debug.LogError("Incorrect string format:" + System.Text.Encoding.UTF8.GetString(data, 0, length));
            throw ex;
        }
    }

    /// <summary>
    /// Coroutine that eases a vehicle toward its network target once per physics step. Position
    /// closes half the gap each step; with an offset of 1 along one axis it goes 0.5, 0.25, 0.125,
    /// 0.0625, 0.03125, and the fifth step falls under the 0.05 tolerance and snaps. Callers start
    /// it only when updpos was false, so one coroutine runs per vehicle.
    /// </summary>
    IEnumerator updatevehpos(IVehicle vehi)
    {
        WaitForFixedUpdate wait = new WaitForFixedUpdate();
        do
        {
            if(vehi == null || vehi.rbtransf == null) { vehi.updpos = false; break; }
            Transform transf = vehi.rbtransf;
            // Finishes when both position and rotation are within tolerance: the transform snaps
            // to the exact target and updpos is cleared, so the next update message starts a new
            // coroutine.
            if (!(Vec3.isDifferent(vehi.targetpos, new Vec3(transf.position), 0.05) || Vec3.isDifferent(vehi.targetrot, new Vec3(transf.eulerAngles), 1d)))
            {
                transf.position = vehi.targetpos.getVector3();
                transf.eulerAngles = vehi.targetrot.getVector3();
                vehi.updpos = false;
                break;
            }
            // Rotation uses a factor of 1, which makes Vector3.Lerp return the target directly, so
            // only the position is actually eased.
            transf.position = Vector3.Lerp(transf.position, vehi.targetpos.getVector3(), 0.5f);
            transf.eulerAngles = Vector3.Lerp(transf.eulerAngles, vehi.targetrot.getVector3(), 1f);
            yield return wait;
        }
        while (vehi.updpos);
    }

    /// <summary>
    /// Per-physics-step work: pumps whichever adapters are active, lets every remote body
    /// interpolate, and in a multiplayer sandbox refreshes the ping label.
    /// </summary>
    public void onFixedUpdate()
    {
        if (netclient != null) netclient.Update();
        if (netserver != null) netserver.Update();
        if(ismultiplayer)
            foreach (MPPlayer mpl in mpplayers)
                mpl.update();
        // The host reads ping text from the server adapter and a client from its client adapter;
        // this assumes the matching adapter is set whenever the stage is Sandbox.
        if (ismultiplayer && gamestage == GameStage.Sandbox)
            refs.menu.fpsping.text = isserver ? netserver.getping() : netclient.getping();
    }

    /// <summary>
    /// Server statistics take priority if both adapters exist; an empty string means neither is
    /// active.
    /// </summary>
    public string getnetstats()
    {
        if (netserver != null) return netserver.getstats();
        if (netclient != null) return netclient.getstats();
        return "";
    }

    /// <summary>
    /// Returns (-1, -1) when there is nothing to measure: no adapter, or on the host no connected
    /// peers.
    /// </summary>
    public Vector2Int getnetwindowsize()
    {
        if (isserver)
        {
            if (!cansend || netserver == null) return new Vector2Int(-1, -1);
            return netserver.getnetwindowsize();
        }
        else
        {
            if (netclient == null) return new Vector2Int(-1, -1);
            return netclient.getnetwindowsize();
        }
    }

    /// <summary>
    /// Starts hosting: selects the server adapter for the provider, advertises the listing info,
    /// sizes the remote-player pool to the player limit and enters the sandbox stage.
    /// </summary>
    public void StartServer(int port, bool autoportforward, NetProvider nettype)
    {
        // isserver is set before the adapter starts, and the stage sits at 2 until the end so
        // nothing is relayed while the pool does not exist yet.
        isserver = true;
        gamectrl.audiomanager("startgame");
        gamestage = 2;
        refs.menu.notification.text = "";

        if (nettype == NetProvider.PHOTON)
        {
            netserver = photonserver;
            selectednetrworktype = "PHOTON";
        }
        if (nettype == NetProvider.STEAM)
        {
            netserver = steamserver;
            selectednetrworktype = "STEAM";
        }
        // Listing data advertised through the adapter: plcount starts at 1 for the host,
        // haspassword is true for any non-empty password, ismodded for any loaded mod script, and
        // dedi mirrors batch mode.
        ServerListInfo info = new ServerListInfo {
            dedi = gamectrl.batch.enabled,
            gametype = gamectrl.univ.gametype,
            haspassword = gamectrl.univ.password.Length > 0,
            hostname = datactrl.playerinfo.name,
            ismodded = datactrl.modscripts.Count > 0,
            maxpl = gamectrl.univ.maxplayers,
            playtime = (int)gamectrl.univ.playtime,
            plcount = 1,
            provider = nettype,
            savename = gamectrl.univ.savename,
            version = gamectrl.version
        };

        // The same maxplayers value limits the adapter and sizes mpplayers below, since every
        // server handler indexes the pool by the sender's connection id.
        netserver.StartServer(port, gamectrl.univ.maxplayers, info);

        // Each slot gets an empty MPPlayer so handlers can test inuse without null checks; a body
        // is only spawned when a join request is accepted.
        mpplayers = new MPPlayer[gamectrl.univ.maxplayers];
        for (int i = 0; i < mpplayers.Length; i++)
            mpplayers[i] = new MPPlayer();

        
        Debug.Log("SERVER STARTED");
        // Shows which provider is hosting; the UNET text is the fallback for any other enum value.
        refs.menu.fpsip.text = (nettype == NetProvider.PHOTON ? "PHOTON" : nettype == NetProvider.STEAM ? "STEAM" : "UNET") + "  SERVER";
        gamestage = GameStage.Sandbox;
    }

    /// <summary>
    /// Stops hosting and returns to the menu: roster, player list and ban list are refreshed with
    /// true, then every remote body is destroyed and the pool is emptied, so a later StartServer
    /// must rebuild it.
    /// </summary>
    public void StopServer()
    {
        netserver.StopServer();
        netserver = null;
        gamestage = GameStage.Menu;
        pdactrl.updateroster(true);
        canvctrl.updateplayerlist(true);
        pdactrl.updatebanlist(true);
        isserver = false;

        for (int i = 0; i < mpplayers.Length; i++)
            mpplayers[i].destroy();
        mpplayers = new MPPlayer[0];
        refs.menu.fpsping.text = "";
        refs.menu.fpsip.text = "";
        selectednetrworktype = "";
    }

    /// <summary>
    /// Only logs; the body and Player record are created later, when this connection's join request
    /// arrives in processmsg1serv.
    /// </summary>
    private void onplayerconnectedServer(int conid)
    {
        Debug.Log("NEW CLIENT CONNECTED: " + conid);
    }

    /// <summary>
    /// Cleans up after a client leaves: prints the reason and a leave line, destroys the body,
    /// tells the other clients, and releases that player's block lock and driven vehicles.
    /// </summary>
    private void onplayerdisconnectedServer(int conid, string disconnectreason)
    {
        // Any reason starting with "timeou" (case-insensitive), such as "Timeout", is replaced by
        // "<name> timed out."; other non-empty reasons are printed as they are.
        if (disconnectreason != null && disconnectreason.Length > 0) plctrl.printinchat(disconnectreason.ToLower().StartsWith("timeou") ? mpplayers[conid].name + " timed out." : disconnectreason);
        plctrl.printinchat(mpplayers[conid].name + " has left for shore leave.");
        Debug.Log(mpplayers[conid].name + " has left for shore leave.");
        mpplayers[conid].destroy();

        // Clients receiving this with connected false destroy the body in that slot and free its
        // lock in processmsg8cl.
        Msg_8_Connectedplayer msg = new Msg_8_Connectedplayer
        {
            conid = conid,
            connected = false
        };
        sendtoclients(msg, true);
        // Finds the saved Player record still bound to this connection id.
        foreach (Player pl1 in gamectrl.players1)
        {
            if (pl1.connid == conid)
            {
                // Setting connid to -1 marks the record offline; processmsg1serv then treats a
                // rejoin with the same player id as a return, and both kickplayer overloads skip
                // it.
                pl1.connid = -1;
                // Locks map a lock key to the owner's name; only the first key held under this
                // player's name is removed.
                Dictionary<string, string> dict = gamectrl.lockedblocks;
                string delkey = null;
                foreach(var pair in dict)
                {
                    if (pair.Value == pl1.details.name)
                    {
                        delkey = pair.Key;
                        break;
                    }
                }
                if(delkey != null) dict.Remove(delkey);

                // Releases the seat of each vehicle whose driver id matches this player by sending
                // the vehicle's component command, as the log line reports.
                foreach (IVehicle vehi in gamectrl.vehicles.Values)
                {
                    if (vehi.drivenbyplayerid == pl1.details.playerid)
                    {
                        vehi.componentsend(14, 0, 0, 0, false);
                        Debug.Log("Unlocked rover seat.");
                    }
                }

                break;
            }
        }
        // Refreshed with false after the changes so the UI reflects the departure.
        pdactrl.updateroster(false);
        canvctrl.updateplayerlist(false);
    }
    
    /// <summary>
    /// Waits one second and ends; StartClient starts it.
    /// </summary>
    public IEnumerator pingcalc()
    {  
        WaitForSeconds wait = new WaitForSeconds(1);
        yield return wait;
    }

    /// <summary>
    /// Waits five seconds and ends.
    /// </summary>
    public IEnumerator serverhearbeat()
    {  
        WaitForSeconds wait = new WaitForSeconds(5);
        yield return wait;
    }

    /// <summary>
    /// Every server send helper returns silently before stage 1 or outside multiplayer, so callers
    /// need not check; past those checks netserver must be set.
    /// </summary>
    public void sendtoclients(byte[] data, int len, bool reliable)
    {
        if (gamestage < 1) return;
        if (!ismultiplayer) return;
        netserver.send(data, len, reliable);
    }
    /// <summary>
    /// Forwards to the one-argument overload, which calls netserver.send(msg) without a reliability
    /// flag.
    /// </summary>
    public void sendtoclients(NetMsg msg, bool reliable) => sendtoclients(msg);
    public void sendtoclients(NetMsg msg)
    {
        if (gamestage < 1) return;
        if (!ismultiplayer) return;
        netserver.send(msg);
    }

    /// <summary>
    /// Sends raw bytes to a single connection; used when relaying and replying to one client.
    /// </summary>
    public void sendtoclient(byte[] data, int len, bool reliable, int conid)
    {
        if (gamestage < 1) return;
        if (!ismultiplayer) return;
        netserver.sendToClient(data, len, reliable, conid);
    }
    /// <summary>
    /// Sends a typed message to one connection; the reliable argument is not forwarded to
    /// sendToClient.
    /// </summary>
    public void sendtoclient(NetMsg msg, bool reliable, int conid)
    {
        if (gamestage < 1) return;
        if (!ismultiplayer) return;
        netserver.sendToClient(msg, conid);
    }
    /// <summary>
    /// Broadcasts to every client except the given connection; used to relay a client's packet to
    /// the others and to announce a new player without echoing it back.
    /// </summary>
    void sendtoclientsexceptcon1(byte[] data, int len, bool reliable, int conid)
    {
        if (gamestage < 1) return;
        if (!ismultiplayer) return;
        netserver.sendToClientsExceptCon(data, len, reliable, conid);
    }
    void sendtoclientsexceptcon1(NetMsg msg, bool reliable, int conid)
    {
        if (gamestage < 1) return;
        if (!ismultiplayer) return;
        netserver.sendToClientsExceptCon(msg, conid);
    }

    /// <summary>
    /// Server-side receive path. The packet's action byte selects the message type; the payload is
    /// turned into JSON in place, parsed, and handled. Then, per CONSTS.propagatemsgindexes, the
    /// raw packet may be relayed to other clients with the sender's connection id written in. The
    /// buffer is modified, so it must not be reused after this call.
    /// </summary>
    public void decodemessageserver(byte[] data, int length, int senderconid)
    {
        // Only warns; decoding continues, so a short packet can still fail later in deserialize.
        if (length < 3) Debug.LogWarning("REC MSG with Length<3, type:" + data[(int)MSG_byte.ACTION]);
        // The action byte is read before the framing bytes are overwritten, since the same
        // position is rewritten next.
        byte action = data[(int)MSG_byte.ACTION];
        msgcounts[action]++;
        // Overwriting the two header bytes and the last byte turns the payload between them into a
        // JSON object string that JsonUtility can parse.
        data[(int)MSG_byte.ACTION] = 123;//{
        data[(int)MSG_byte.ACTION1] = 34;//"
        data[length - 1] = 125;//}
        // Each branch parses the JSON into the message class for this action and hands it to its
        // handler; handlers that must know who sent it also get senderconid.
        if (action == (byte)MSG.POS)
        {
            processmsg0(deserialize<Msg_0_Plpos>(data, length), senderconid);
        }
        else if(action == (byte)MSG.JOINREQUEST)
        {
            processmsg1serv(deserialize<Msg_1_Joinrequest>(data, length), senderconid);
        }
        else if (action == (byte)MSG.CONFIRM_RECEIVED)
        {
            processmsg3(deserialize<Msg_3_ConfirmReceived>(data, length), senderconid);
        }
        else if(action == (byte)MSG.SYNC_PLSTATS)
        {
            processmsg9(deserialize<Msg_9_Updplayerstats>(data, length), senderconid);
        }
        else if (action == (byte)MSG.CHAT)
        {
            processmsg10(deserialize<Msg_10_Chat>(data, length));
        }
        else if (action == (byte)MSG.CHAT_PRIVATE)
        {
            processmsg11(deserialize<Msg_11_Chatprivate>(data, length));
        }
        else if (action == (byte)MSG.CUBE_SPAWN)
        {
            processmsg12(deserialize<Msg_12_Spawnblock>(data, length));
        }
        else if (action == (byte)MSG.QUERRY_MISSION)
        {
            processmsg13serv(deserialize<Msg_13_AquireMission>(data, length));
        }
        else if (action == (byte)MSG.PING)
        {
            processmsg14serv(deserialize<Msg_14_Ping>(data, length), senderconid);
        }
        else if (action == (byte)MSG.SYNC_SHIPPOS)
        {
            processmsg16(deserialize<Msg_16_Updspos>(data, length));
        }
        else if (action == (byte)MSG.PRESS_BUTTON)
        {
            processmsg17(deserialize<Msg_17_Sendpress>(data, length));
        }
        else if (action == (byte)MSG.DEDI_CMD)
        {
            processmsg18serv(deserialize<Msg_18_Dedicmd>(data, length), senderconid);
        }
        else if(action == (byte)MSG.ITEM_SPAWN)
        {
            processmsg19(deserialize<Msg_19_Spawnitem>(data, length));
        }
        else if (action == (byte)MSG.FIRE_REQUEST)
        {
            processmsg20serv(deserialize<Msg_20_Requestfire>(data, length));
        }
        else if (action == (byte)MSG.SYNC_SHIPDOCKEDINVENTORYS)
        {
            processmsg24(deserialize<Msg_24_Upshipdinv>(data, length));
        }
        else if (action == (byte)MSG.PLAYER_INVUPDATE)
        {
            processmsg25serv(deserialize<Msg_25_Updplinv>(data, length), senderconid);
        }
        else if (action == (byte)MSG.PROJ_SPAWN)
        {
            processmsg26(deserialize<Msg_26_Spawnproj>(data, length));
        }
        else if (action == (byte)MSG.PROJ_DESPAWN)
        {
            processmsg28serv(deserialize<Msg_28_Updplstats>(data, length), senderconid);
        }
        else if(action == (byte)MSG.MJUMP)
        {
            processmsg30(deserialize<Msg_30_Shipcmd>(data, length));
        }
        else if (action == (byte)MSG.ASTEROID_CHANGE)
        {
            processmsg31(deserialize<Msg_31_ChangeAsteroid>(data, length));
        }
        else if(action == (byte)MSG.MISSION_UPDATE)
        {
            processmsg32(deserialize<Msg_32_Updmission>(data, length));
        }
        else if(action == (byte)MSG.SYNC_ALL_POS)
        {
            processmsg33(deserialize<Msg_33_Updapos>(data, length), senderconid);
        }
        else if (action == (byte)MSG.PRESS_BUTTON_VEH)
        {
            processmsg34(deserialize<Msg_34_Sendpressveh>(data, length));
        }
        else if (action == (byte)MSG.VEHICLE_SPAWN)
        {
            processmsg35(deserialize<Msg_35_Spawnvehicle>(data, length));
        }
        else if (action == (byte)MSG.SYNC_VEHPOS)
        {
            processmsg36(deserialize<Msg_36_Updvpos>(data, length));
        }
        else if (action == (byte)MSG.BUIlD)
        {
            processmsg37(deserialize<Msg_37_Editcube>(data, length));
        }
        else if (action == (byte)MSG.WAVE)
        {
            processmsg38(deserialize<Msg_38_Wave>(data, length), senderconid);
        }
        else if (action == (byte)MSG.LOCK)
        {
            processmsg39(deserialize<Msg_39_LockEntity>(data, length));
        }
        else if (action == (byte)MSG.UPD_VEHIINV)
        {
            processmsg40(deserialize<Msg_40_Upvehidinv>(data, length));
        }
        else if (action == (byte)MSG.UPDATE_HULL)
        {
            processmsg42(deserialize<Msg_42_UpdateHull>(data, length));
        }
        else if (action == (byte)MSG.SYNC_MARKER)
        {
            processmsg43(deserialize<Msg_43_SyncMarker>(data, length));
        }
        else if (action == (byte)MSG.COMPCMD)
        {
            processmsg44(deserialize<Msg_44_Compcmd>(data, length));
        }
        else if (action == (byte)MSG.DESTROYSHIP)
        {
            processmsg45(deserialize<Msg_45_Destroyship>(data, length));
        }
        else if (action == (byte)MSG.LOSEREP)
        {
            processmsg46(deserialize<Msg_46_LoseRep>(data, length));
        }
        else if (action == (byte)MSG.INTERACTVFX)
        {
            processmsg47(deserialize<Msg_47_TriggerInteractVfx>(data, length));
        }
        else if (action == (byte)MSG.AIMTURRET)
        {
            processmsg48(deserialize<Msg_48_AimTurret>(data, length));
        }
        else if (action == (byte)MSG.FIXDESYNC)
        {
            processmsg49(deserialize<Msg_49_SyncCompState>(data, length));
        }
        else if (action == (byte)MSG.SPAWNSHIP)
        {
            processmsg50serv(deserialize<Msg_50_SpawnShipReq>(data, length));
        }
        else if (action == (byte)MSG.UPDATEPLANNED)
        {
            processmsg54(deserialize<Msg_54_UpdatePlannedDesign>(data, length));
        }
        else if(action == (byte)MSG.TASKINV_INV)
        {
            processmsg55serv(deserialize<Msg_55_InvTask>(data, length), senderconid);
        }
        else if (action == (byte)MSG.CHANGE_BREACH)
        {
            processmsg57(deserialize<Msg_57_EditBreach>(data, length));
        }
        else if (action == (byte)MSG.UPDATE_SHIPHPMAX)
        {
            processmsg59(deserialize<Msg_59_Updatehullhp>(data, length));
        }
        else if (action == (byte)MSG.UPDATE_BLOCK_TEXT)
        {
            processmsg60(deserialize<Msg_60_SyncBlockText>(data, length));
        }
        else if (action == (byte)MSG.PICKUP)
        {
            processmsg61(deserialize<Msg_61_PickupVehicle>(data, length));
        }
        else
        {
            // Unknown actions are only logged; the relay step below still runs for them.
            Debug.LogWarning("Unknown server msg event. " + action);
        }

        // Relay mode per action: 1 sends the packet to every client, 2 to all but the sender, 9
        // only logs a missing table entry, and any other value keeps it on the host. For example,
        // an action with mode 2 from connection 3 reaches every client except 3.
        int propagretemsgindex = CONSTS.propagatemsgindexes[action];

        // Restores the action byte and stamps the sender's connection id, so receiving clients
        // dispatch on the original action and decodemessageclient can attribute the packet to its
        // sender.
        data[(int)MSG_byte.ACTION] = action;
        data[(int)MSG_byte.CONID] = (byte)senderconid;
        if(propagretemsgindex == 1)
            sendtoclients(data, length, CONSTS.reliablemsgindexes[action]);
        else if(propagretemsgindex == 2)//propagrate msg to all cients but the sender
            sendtoclientsexceptcon1(data, length, CONSTS.reliablemsgindexes[action], senderconid);
        else if (propagretemsgindex == 9)
        {
            Debug.LogWarning("INFO FOR NET MSG PROTOTYPE WAS NOT SET:" + action);
        }
    }

    /// <summary>
    /// Kicks the first connected player whose name starts with the text (ignoring case, only when
    /// the text is longer than one character) or whose player id equals it exactly. For example
    /// "ab" matches "Abner", while "7" only matches player id 7.
    /// </summary>
    public string kickplayer(string nameorid)
    {
        foreach(Player pl1 in gamectrl.players1)
        {
            if(pl1.connid > -1 && (((nameorid.Length > 1) && pl1.details.name.ToLower().StartsWith(nameorid.ToLower()) || (pl1.details.playerid + "") == nameorid)))
            {
                // The client reacts to the "kick" command in processmsg7cl by stopping its game
                // and showing the comment.
                sendtoclient(new Msg_7_Command { command = "kick", comment = "You have been kicked." }, true, pl1.connid);
                return "Kicked " + pl1.details.name;
            }
        }
        return "Could not find player to kick.";
    }

    /// <summary>
    /// Same as the string version but matches only by player id, and only among players that are
    /// connected.
    /// </summary>
    public string kickplayer(int id)
    {
        foreach (Player pl1 in gamectrl.players1)
        {
            if (pl1.connid > -1 && pl1.details.playerid == id)
            {
                sendtoclient(new Msg_7_Command { command = "kick", comment = "You have been kicked." }, true, pl1.connid);
                return "Kicked " + pl1.details.name;
            }
        }
        return "Could not find player to kick.";
    }

    /// <summary>
    /// Turns the Photon integration icon green on lobby connection.
    /// </summary>
    private void photon_onconnectedtolobby()
    {
        refs.menu.integrationphoton.color = Color.green;
    }

    /// <summary>
    /// Turns the Photon integration icon red when the lobby is lost.
    /// </summary>
    private void photon_ondisconnectedfromlobby()
    {
        refs.menu.integrationphoton.color = Color.red;
    }

    /// <summary>
    /// Remote-player pool indexed by connection id. The host sizes it to maxplayers in StartServer;
    /// a client sizes it to the host's clientcount in processmsg2cl, with slot 0 holding the host's
    /// body.
    /// </summary>
    public MPPlayer[] mpplayers = new MPPlayer[0];  //client/host mp players

    /// <summary>
    /// One remote player's avatar and synced state. create spawns and configures the body, setpos
    /// and setlisupo record network targets, and update eases the body toward them each physics
    /// step; destroy frees the body and resets the slot for reuse.
    /// </summary>
    public class MPPlayer
    {
        GAME_Control gamectrl;
        DATA_Control datactrl;
        REFERENCES_Control refctrl;
        /// <summary>
        /// Connection id of this slot; create sets it and destroy keeps it.
        /// </summary>
        public int conid;
        /// <summary>
        /// On the host, the saved Player record this body belongs to; host handlers write stats and
        /// position into it. destroy clears it.
        /// </summary>
        public Player playerrefhostonly;
        CapsuleCollider collider;
        GameObject body, helditem, light2, light1;
        SkinnedMeshRenderer playermodelrenderer;
        public AudioSource moveaudio;
        public Transform transf, head;
        /// <summary>
        /// Bones found by fixed child paths in spawngo; hand animations and the head angle are
        /// applied to them.
        /// </summary>
        Transform lefthand, righthand, feetparent;
        public int color;
        public int headtype;
        public bool hashelmet;
        public bool haslight;
        /// <summary>
        /// Current pose value; setlisupo only changes animation and collider when a different pose
        /// arrives.
        /// </summary>
        public int pose;
        /// <summary>
        /// Last received local position and Euler rotation; update moves the transform toward
        /// these.
        /// </summary>
        Vector3 targetpos, targetrot;
        /// <summary>
        /// Target and smoothed head angle; update eases currentheadrot toward targetheadrot.
        /// </summary>
        public float targetheadrot, currentheadrot;
        /// <summary>
        /// True once update has reached every target; any change recorded by setpos clears it, and
        /// update skips interpolation while it stays true.
        /// </summary>
        bool possynced;
        /// <summary>
        /// True only between create and destroy; several handlers ignore a slot whose body is not
        /// in use.
        /// </summary>
        public bool inuse { get; private set;}
        public string name = "";
        /// <summary>
        /// -1 means not docked; otherwise the ship or vehicle id the body is parented to.
        /// </summary>
        public int dockedshipid = -1;
        public int dockedvehiid = -1;
        /// <summary>
        /// Derived in setpos from the transmitted damage value rather than sent directly.
        /// </summary>
        public int stats_hp = 100;
        public int stats_food = 100, stats_water = 100, stats_toilet = 100, stats_sleep = 100, stats_morale = 100;
        /// <summary>
        /// Seconds of walking animation left after the last position change; -1 means idle.
        /// </summary>
        float walktimeout = -1;
        /// <summary>
        /// Join session number assigned by the host; processmsg14serv compares it with the client's
        /// pings.
        /// </summary>
        public int session = -1;

        /// <summary>
        /// Calls destroy to put the fields in their empty state; with no body yet, nothing is
        /// freed.
        /// </summary>
        public MPPlayer()
        {
            destroy();
        }

        /// <summary>
        /// Packs the slot into separator-joined text in the order read back by the line-based
        /// create: id, light, helmet, pose, position and rotation in hundredths, head angle, docked
        /// ship and vehicle, colour, head type, name and damage. For example, x = 1.234 becomes
        /// "123" and hp 80 is sent as "20".
        /// </summary>
        public string serialize(int conid)
        {
            string[] args = { conid.ToString(), haslight ? "1" : "0", hashelmet ? "1" : "0", pose.ToString(),
                Mathf.RoundToInt(targetpos.x * 100f).ToString(), Mathf.RoundToInt(targetpos.y * 100f).ToString(), Mathf.RoundToInt(targetpos.z * 100f).ToString(),
                Mathf.RoundToInt(targetrot.x * 100f).ToString(), Mathf.RoundToInt(targetrot.y * 100f).ToString(), Mathf.RoundToInt(targetrot.z * 100f).ToString(),
                Mathf.RoundToInt(targetheadrot).ToString(), dockedshipid.ToString(), dockedvehiid.ToString(),
                color.ToString(), headtype.ToString(), name, (100 - stats_hp).ToString() };
            return string.Join(SEP.PL, args);
        }

        /// <summary>
        /// Builds a body from explicit values, as processmsg1serv does for a newly accepted client.
        /// Settings are applied only after destroy and spawngo, because destroy resets them.
        /// </summary>
        public void create(GameObject template, GAME_Control _gamectrl, DATA_Control _datactrl, REFERENCES_Control _refctrl,
            int _conid, float volume, int _color, int _headtype, string _name, Vec3 newpos, Vector3 newrot, int _headrot, int _pose, bool _light, bool _suiton,
            int _dockedshipid, int _dockedvehiid, Vector3 center, int dmg)
        {
            Debug.Log("Creating player(1) body for:" + _name + " ");
            gamectrl = _gamectrl;
            datactrl = _datactrl;
            refctrl = _refctrl;
            conid = _conid;
            // destroy frees any previous body in this slot and resets fields, but keeps the
            // controller references and conid assigned just above.
            destroy();
            spawngo(template, volume);
            inuse = true;
            setcolheadname(_color, _headtype, _name);
            setlisupo(_light, _suiton, _pose);
            setpos(newpos.getVector3(), newrot, _headrot, _dockedshipid, _dockedvehiid, center, dmg);
        }


        /// <summary>
        /// Builds a body from a split line made by serialize or by the host's join reply. lines[15]
        /// is the name in serialize's order. isdedi hides the body for a dedicated host.
        /// </summary>
        public void create(GameObject template, GAME_Control _gamectrl, DATA_Control _datactrl, REFERENCES_Control _refctrl,
            int _conid, float volume, string[] lines, Vector3 center, bool isdedi)
        {
            Debug.Log("Creating player(2) body for:" + lines[15] + " ");
            gamectrl = _gamectrl;
            datactrl = _datactrl;
            refctrl = _refctrl;
            conid = _conid;
            destroy();
            spawngo(template, volume);
            inuse = true;
            setcolheadname(int.Parse(lines[(int)ServerLine.COLOR]), int.Parse(lines[(int)ServerLine.HEADTYPE]), 
                isdedi ? "" : lines[15]);
            setlisupo(lines[(int)ServerLine.LIGHT] == "1",
                lines[(int)ServerLine.SUIT] == "1",
                int.Parse(lines[(int)ServerLine.POSE]));
            // Positions and rotations arrive in hundredths, so the parsed integers are scaled by
            // 0.01; "123" becomes 1.23.
            setpos(new Vector3(
                int.Parse(lines[(int)ServerLine.POSX]),
                int.Parse(lines[(int)ServerLine.POSY]),
                int.Parse(lines[(int)ServerLine.POSZ])) * 0.01f,
                new Vector3(
                int.Parse(lines[(int)ServerLine.ROTX]),
                int.Parse(lines[(int)ServerLine.ROTY]),
                int.Parse(lines[(int)ServerLine.ROTZ])) * 0.01f,
                int.Parse(lines[(int)ServerLine.HEADROT]),
                int.Parse(lines[(int)ServerLine.DOCKEDSHIP]),
                int.Parse(lines[(int)ServerLine.DOCKEDVEHI]),
                center,
                int.Parse(lines[(int)ServerLine.HITMAG]));
            // Only the host's line is long enough to carry a held item id; lines from serialize
            // end earlier. Lookup failures are logged and the body stays unequipped.
            if (lines.Length > (int)ServerLine.HELDITEMID)
            {
                try
                {
                    int itemid = int.Parse(lines[(int)ServerLine.HELDITEMID]);
                    if (itemid > 0)
                    {
                        Data_Item itemd = datactrl.itemiddata[itemid];
                        // Items without their own equip mesh or material fall back to the
                        // "i_default" mesh and the "colors" material.
                        string meshn = (string.IsNullOrEmpty(itemd.equipmesh)) ? "i_default" : itemd.equipmesh;
                        string matn = (string.IsNullOrEmpty(itemd.equipmat)) ? "colors" : itemd.equipmat;
                        setheldobj(datactrl.materialdata[matn], datactrl.meshdata[meshn]);
                    }
                }
                catch (Exception ex) { Debug.Log(ex.Message); }
            }

            // A dedicated host has no visible avatar: every child of the body is hidden and its
            // collider disabled.
            if(isdedi)
            {
                foreach (Transform t in body.transform)
                    t.gameObject.SetActive(false);
                body.GetComponent<CapsuleCollider>().enabled = false;
            }
        }

        /// <summary>
        /// Instantiates the player template and finds its parts through fixed child-index paths, so
        /// any change to the prefab's hierarchy must be mirrored here. Lights and the held item
        /// start hidden until setlisupo or setheldobj turns them on.
        /// </summary>
        void spawngo(GameObject template, float volume)
        {
            body = UnityEngine.Object.Instantiate(template);
            body.name = "PLAYER-" + conid;
            // Bodies sit under the enemies list until setpos reparents them to a ship or vehicle.
            body.transform.parent = gamectrl.gamelists[(int)LISTINDEX.enemies].transform;
            moveaudio = body.GetComponent<AudioSource>();
            moveaudio.volume = volume;
            transf = body.transform;
            lefthand = transf.GetChild(4).GetChild(0).GetChild(0).GetChild(0).GetChild(1);
            righthand = transf.GetChild(4).GetChild(0).GetChild(0).GetChild(0).GetChild(2);
            head = transf.GetChild(4).GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetChild(0);
            feetparent = transf.GetChild(4).GetChild(0);
            light1 = transf.GetChild(4).GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetChild(1).gameObject;
            light2 = transf.GetChild(4).GetChild(0).GetChild(0).GetChild(0).GetChild(5).gameObject;
            playermodelrenderer = transf.GetChild(5).gameObject.GetComponent<SkinnedMeshRenderer>();
            helditem = transf.GetChild(4).GetChild(0).GetChild(0).GetChild(0).GetChild(2).GetChild(0).GetChild(0).GetChild(0).GetChild(2).gameObject;
            collider = body.GetComponent<CapsuleCollider>();
            light1.SetActive(false);
            light2.SetActive(false);
            helditem.SetActive(false);
        }
        /// <summary>
        /// Updates the player stats.
        /// </summary>
        /// <param name="_stats_hp">Health points.</param>
        /// <param name="_stats_food">Food level.</param>
        /// <param name="_stats_water">Water level.</param>
        /// <param name="_stats_toilet">Toilet level.</param>
        /// <param name="_stats_sleep">Sleep level.</param>
        /// <param name="_stats_morale">Morale level.</param>
        public void updatestats(int _stats_hp, int _stats_food, int _stats_water, int _stats_toilet, int _stats_sleep, int _stats_morale)
        {
            stats_hp = _stats_hp;
            stats_food = _stats_food;
            stats_water = _stats_water;
            stats_toilet = _stats_toilet;
            stats_sleep = _stats_sleep;
            stats_morale = _stats_morale;
        }
        /// <summary>
        /// Sets the position, rotation, and parent ship/vehicle of the player.
        /// </summary>
        /// <param name="newpos">Position for the player.</param>
        /// <param name="newrot">Rotation for the player.</param>
        /// <param name="_headrot">Head rotation.</param>
        /// <param name="_dockedshipid">Docked ship ID.</param>
        /// <param name="_dockedvehiid">Docked vehicle ID.</param>
        /// <param name="center">Center of the universe.</param>
        /// <param name="dmg">Damage taken.</param>
        public void setpos(Vector3 newpos, Vector3 newrot, int _headrot,
            int _dockedshipid, int _dockedvehiid, Vector3 center, int dmg)
        {
            // Damage is what is transmitted, so hp is derived here: dmg 30 gives stats_hp 70.
            stats_hp = 100 - dmg;

            if (_dockedshipid != dockedshipid)
            {
                // If the new ship is not known on this peer yet, the whole update is skipped,
                // keeping the previous dock, position and rotation; a later message tries again.
                if (_dockedshipid > -1 && !gamectrl.ships.ContainsKey(_dockedshipid)) return;

                dockedshipid = _dockedshipid;
                possynced = false;
                // Reparenting makes targetpos local to the ship; leaving a ship (-1) moves the
                // body back under the enemies list. possynced is cleared so update re-applies the
                // target in the new space.
                transf.parent = dockedshipid < 0 ? gamectrl.gamelists[(int)LISTINDEX.enemies].transform : gamectrl.ships[_dockedshipid].transf;
            }

            if (_dockedvehiid != dockedvehiid)
            {
                // Same rule for vehicles; if both changed, the vehicle's parent is assigned last
                // and wins.
                if (_dockedvehiid > -1 && !gamectrl.vehicles.ContainsKey(_dockedvehiid)) return;

                dockedvehiid = _dockedvehiid;
                possynced = false;
                transf.parent = dockedvehiid < 0 ? gamectrl.gamelists[(int)LISTINDEX.enemies].transform : gamectrl.vehicles[_dockedvehiid].transf;
            }

            // Head changes smaller than 0.1 are ignored so jitter does not keep interpolation
            // running.
            if (Mathf.Abs(targetheadrot - _headrot) > 0.1f)
            {
                targetheadrot = _headrot;
                possynced = false;
            }

            // Undocked positions are relative to the sender's universe centre; adding the
            // difference from the local centre, scaled by universescale, moves them into this
            // peer's frame. Example: local centre (10,0,0), sender centre (9,0,0), scale 100 gives
            // +100 on x.
            if (_dockedvehiid == -1 && _dockedshipid == -1)
                newpos += (gamectrl.univ.center3.getVector3() - center) * (float)gamectrl.universescale;

            if(Vector3Extensions.isDifferent(newpos, targetpos, 0.01f))
            {
                // Any real move also restarts the half-second walk window that update uses to play
                // the walking animation.
                targetpos = newpos;
                possynced = false;
                walktimeout = 0.5f;
            }

            if (Vector3Extensions.isDifferent(newrot, targetrot, 0.1f))
            {
                targetrot = newrot;
                possynced = false;
            }
        }
        /// <summary>
        /// Sets the light status, suit status, and pose of the player.
        /// </summary>
        /// <param name="_light">Light on/off.</param>
        /// <param name="_suiton">Suit on/off.</param>
        /// <param name="_pose">Pose of the player.</param>
        public void setlisupo(bool _light, bool _suiton, int _pose)
        {
            if (hashelmet != _suiton)
            {
                hashelmet = _suiton;
                // Wearing the suit swaps the skinned mesh to the suit model.
                playermodelrenderer.sharedMesh = hashelmet ? refctrl.prefab.modelmalesuit1 : refctrl.prefab.modelmale1;
            }
            if (haslight != _light)
            {
                haslight = _light;
                light1.SetActive(haslight);
                light2.SetActive(haslight);
            }
            // A pose of -1 means no change; other values play the matching pose animation on the
            // feet, with SLEEP reusing the standing one.
            if (_pose > -1 && pose != _pose)
            {
                if (_pose == POSE.SEAT)
                    gamectrl.addanimation("mp_player_pose_seat", feetparent.gameObject, true);
                else if (_pose == POSE.STAND || _pose == POSE.SLEEP)
                    gamectrl.addanimation("mp_player_pose_stand", feetparent.gameObject, true);
                else if (_pose == POSE.FLOAT)
                    gamectrl.addanimation("mp_player_pose_float", feetparent.gameObject, true);
                else if (_pose == POSE.CROUCH)
                    gamectrl.addanimation("mp_player_pose_crouch", feetparent.gameObject, true);

                // Crouching lowers and shortens the capsule (0.95 high instead of 1.8) so
                // collisions follow the smaller silhouette.
                collider.center = (_pose == POSE.CROUCH) ? new Vector3(0, 0.07f, 0.04f) : new Vector3(0, 0.42f, 0.04f);
                collider.height = (_pose == POSE.CROUCH) ? 0.95f : 1.8f;

                pose = _pose;
            }
        }

        /// <summary>
        /// Shows a held item with the given mesh and material and plays the equip animation; a null
        /// mesh or material hides it and plays the unequip animation. Ignored while the slot is
        /// unused.
        /// </summary>
        public void setheldobj(Material mat, Mesh mesh)
        {
            if (!inuse) return;
            if (mat == null || mesh == null)
            {
                gamectrl.addanimation("mp_player_handr_unequip", righthand.gameObject, true);
                helditem.SetActive(false);
            }
            else
            {
                helditem.SetActive(true);
                helditem.GetComponent<MeshFilter>().sharedMesh = mesh;
                helditem.GetComponent<MeshRenderer>().sharedMaterial = mat;
                gamectrl.addanimation("mp_player_handr_equip", righthand.gameObject, true);
            }
        }

        /// <summary>
        /// Stores appearance values only; nothing visible changes here.
        /// </summary>
        public void setcolheadname(int _color, int _headtype, string _name)
        {
            headtype = _headtype;
            color = _color;
            name = _name;
        }

        /// <summary>
        /// Plays a one-shot hand animation for the trigger. Consuming also plays the item's sound
        /// at the head, but only for known consumables whose sound exists in the audio data.
        /// </summary>
        public void settrigger(int trigger, int itemid)
        {
            if (trigger == (int)MPTrigger.ITEMCONSUME)
            {
                gamectrl.addanimation("mp_player_handr_consume", righthand.gameObject, true, false);
                if (datactrl.itemiddata.ContainsKey(itemid))
                {
                    Data_Item itemd = datactrl.itemiddata[itemid];
                    if (itemd.type == "consumable" && itemd.consumable != null && datactrl.audiodata.ContainsKey(itemd.consumable.sound))
                        gamectrl.audiomanager3d(itemd.consumable.sound, 4, head, 5);
                }
            }
            else if (trigger == (int)MPTrigger.PRESS)
                gamectrl.addanimation("mp_player_handl_press", lefthand.gameObject, true, false);
            else if (trigger == (int)MPTrigger.WAVE)
                gamectrl.addanimation("mp_player_handl_wave", lefthand.gameObject, true, false);
            else if (trigger == (int)MPTrigger.FIRE)
                gamectrl.addanimation("mp_player_handr_fire", righthand.gameObject, true, false);
        }

        /// <summary>
        /// Per-step animation and interpolation. It first handles the walk window, then returns
        /// early when already synced; otherwise it eases position, rotation and head toward their
        /// targets and marks possynced only when all three arrived.
        /// </summary>
        public void update()
        {
            if (!inuse) return;
            // walktimeout counts down every call; setpos raises it to 0.5 on each move.
            walktimeout -= Time.deltaTime;

            // While standing and recently moved, the walk animation plays until less than 0.2 s
            // remains, then the stand pose is restored and the timer set to -1. With no further
            // moves that is about 0.3 s after the last update.
            if (pose == POSE.STAND && walktimeout > 0)
                if (walktimeout > 0.2f && !gamectrl.hasanim(feetparent.gameObject))
                    gamectrl.addanimation("mp_player_walk", feetparent.gameObject, true, false);
                else if (walktimeout < 0.2f)
                {
                    gamectrl.addanimation("mp_player_pose_stand", feetparent.gameObject, true, false);
                    walktimeout = -1;
                }
            

            // Nothing to interpolate; setpos clears this flag when new targets arrive.
            if (possynced) return;
            
            bool doplayaudio = false;
            possynced = true;
            // Eases only when the gap is above 0.01 and not above 5; a larger gap, such as a
            // teleport or reparent, snaps immediately, as does one already within tolerance.
            if (Vector3Extensions.isDifferent(transf.localPosition, targetpos, 0.01f) && !Vector3Extensions.isDifferent(transf.localPosition, targetpos, 5f))
            {
                // Closes 20% of the remaining gap per call and marks that footstep audio should
                // play.
                transf.localPosition = Vector3.Lerp(transf.localPosition, targetpos, 0.2f);
                possynced = false;
                doplayaudio = true;
            }
            else transf.localPosition = targetpos;
            if (Vector3Extensions.isDifferent(transf.localEulerAngles, targetrot, 0.1f))
            {
                transf.localRotation = Quaternion.Lerp(transf.localRotation, Quaternion.Euler(targetrot), 0.2f);
                possynced = false;
            }
            else transf.localEulerAngles = targetrot;

            // The head angle is smoothed by 10% per call: from 0 toward 90 it goes 9, 17.1, 24.4,
            // and snaps once within 0.2.
            if (Mathf.Abs(targetheadrot - currentheadrot) < 0.2f)
            {
                currentheadrot = targetheadrot;
                // The head bone's pitch is written as 100 minus the head angle, with fixed yaw and
                // roll.
                head.localEulerAngles = new Vector3(100f - currentheadrot, 2.177f, -0.431f);
            }
            else
            {
                currentheadrot = currentheadrot * 0.9f + targetheadrot * 0.1f;
                head.localEulerAngles = new Vector3(100f - currentheadrot, 2.177f, -0.431f);
                possynced = false;
            }
            
            // Footstep audio starts only while moving and if it is not already playing.
            if (doplayaudio && moveaudio.isActiveAndEnabled && !moveaudio.isPlaying)
                moveaudio.Play();
        }

        /// <summary>
        /// For an undocked body, subtracts the same offset from both the target and the current
        /// position, so update does not treat the shift as movement and ease back.
        /// </summary>
        public void parentoffset(Vector3 offset)
        {
            if (dockedshipid == -1 && dockedvehiid == -1)
            {
                targetpos -= offset;
                transf.position -= offset;
            }
        }

        /// <summary>
        /// Frees the body and resets appearance, docking, pose, targets, host record and session to
        /// defaults. Used by the constructor and before every create; conid, stats and the cached
        /// part references are left as they are.
        /// </summary>
        public void destroy()
        {
            if (body != null) UnityEngine.Object.Destroy(body);
            inuse = false;
            color = 0;
            headtype = 0;
            name = "";
            hashelmet = false;
            haslight = false;
            dockedshipid = -1;
            dockedvehiid = -1;
            pose = 0;
            targetpos = new Vector3();
            targetrot = new Vector3();
            targetheadrot = 0;
            currentheadrot = 0;
            playerrefhostonly = null;
            session = -1;
        }
    }
    /// <summary>
    /// Connection id the host assigned to this peer, stored from the join reply; -1 until joined.
    /// </summary>
    public int cachedclientid = -1;
    #region messagedecoding
    /// <summary>
    /// Applies a player position packet to the sender's body, and on the host also updates that
    /// player's saved record.
    /// </summary>
    void processmsg0(Msg_0_Plpos msg, int senderconid)
    {
        if (gamestage < GameStage.Sandbox) return;
        // Ignores ids outside the pool and slots without a body.
        if (senderconid < mpplayers.Length && mpplayers[senderconid].inuse)
        {
            // Position is sent in hundredths; rotation, centre and head angle are used as they
            // arrive.
            Vector3 pos = new Vector3(msg.p[(int)MSG_byte.POSX], msg.p[(int)MSG_byte.POSY], msg.p[(int)MSG_byte.POSZ]) * 0.01f;
            Vector3 rot = new Vector3(msg.p[(int)MSG_byte.ROTX], msg.p[(int)MSG_byte.ROTY], msg.p[(int)MSG_byte.ROTZ]);
            Vector3 center = new Vector3(msg.p[(int)MSG_byte.CENTERX], msg.p[(int)MSG_byte.CENTERY], msg.p[(int)MSG_byte.CENTERZ]);
            mpplayers[senderconid].setpos(pos, rot,
                msg.p[(int)MSG_byte.HEADROT],
                msg.p[(int)MSG_byte.DOCKEDSHIP],
                msg.p[(int)MSG_byte.DOCKEDVEH],
                center,
                msg.p[(int)MSG_byte.HITMAG]);
            if (isserver)
            {
                // The host keeps the saved Player record current, converting undocked positions
                // into host coordinates the same way setpos does, so a returning player can be
                // restored there by processmsg1serv.
                Player pl1 = mpplayers[senderconid].playerrefhostonly;
                pl1.docksh = msg.p[(int)MSG_byte.DOCKEDSHIP];
                pl1.dockveh = msg.p[(int)MSG_byte.DOCKEDVEH];
                pl1.pos = new Vec3(pos) + ((pl1.docksh == -1 && pl1.dockveh == -1) ? (new Vec3(gamectrl.univ.center3.getVector3() - center) * (double)gamectrl.universescale) : new Vec3());
                pl1.rot = new Vec3(rot);
            }
        }
    }

    /// <summary>
    /// Handles a client's join request on the host: validates it, creates or reuses the Player
    /// record, chooses a spawn, builds the universe snapshot and player list, announces the
    /// newcomer to the others and replies. A reply is sent whether or not the join succeeds.
    /// </summary>
    void processmsg1serv(Msg_1_Joinrequest msg, int senderconid)
    {
        bool joined = true;
        string reason = "";
        // Checks run in order and each failure overwrites reason, so the last failing check is the
        // one reported; a client with a wrong version that is also banned is told it is banned.
        if (msg.clientversion != gamectrl.version)
        {
            joined = false;  //check needed only for server
            reason = "Different version(you:" + msg.clientversion + ", server:" + gamectrl.version + ")";
        }
        // Clients running in the editor skip the password check.
        if (gamectrl.univ.password.Length > 0 && msg.password != gamectrl.univ.password && !msg.iseditor)
        {
            joined = false;
            reason = "Invalid password";
        }
        if (gamectrl.batch.enabled && gamectrl.batch.blacklist.IndexOf(msg.playerinfo.playerid) > -1)
        {
            joined = false;
            reason = "The mighty hammer of bans has stampped you.";
        }
        if (gamectrl.univ.banned.Contains(msg.playerinfo.playerid))
        {
            joined = false;
            reason = "You are banned. :/";
        }

        bool wasbefore = true;
        Player newpl = null;
        if(joined)
        {
            // A client may not share the host's own player id.
            if (datactrl.playerinfo.playerid == msg.playerinfo.playerid)
            {
                joined = false;
                reason = "Can't have the same id as the host.";
            }
            // Scans saved players: a matching id reuses that record unless it is still connected;
            // a different record with the same name rejects the join.
            if(joined)
                foreach(Player pl1 in gamectrl.players1)
                {
                    if (pl1.details.playerid == msg.playerinfo.playerid)
                    {
                        if (pl1.connid > -1)
                        {
                            joined = false;
                            reason = "You are already in the game.(dupped id??)";
                        }
                        // wasbefore false means the existing record is reused rather than a new
                        // one created.
                        wasbefore = false;
                        newpl = pl1;
                        break;
                    }
                    else if (pl1.details.name == msg.playerinfo.name)
                    {
                        joined = false;
                        reason = "The name '" + pl1.details.name + "' is already taken";
                    }
                }
            if (joined)
            {
                // Chat and log wording depend on whether a new record will be made or an old one
                // reused.
                if (wasbefore){Debug.Log(msg.playerinfo.name + " has joined your crew."); plctrl.printinchat(msg.playerinfo.name + " has joined your crew.");}
                else {Debug.Log(msg.playerinfo.name + " returned from shore leave."); plctrl.printinchat(msg.playerinfo.name + " returned from shore leave.");}
            }            
        }

        if(joined)
        {
            if (wasbefore)
            {
                // New players start as non-admin with a starter inventory from
                // generatestarterinventory, the light on, oxygen at the suit maximum and the suit
                // according to the game type.
                newpl = new Player
                {
                    details = msg.playerinfo,
                    isadmin = false,
                    connid = senderconid
                };
                string[] items = generatestarterinventory(true);
                newpl.stats = new Player_Stats
                {
                    light = true,
                    invbelt = items[0],
                    invback = items[1],
                    invsuit = items[2],
                    suiton = datactrl.gametypedata[gamectrl.univ.gametype].spawnwithsuit,
                    oxygen = plctrl.maxsuito2
                };
                gamectrl.players1.Add(newpl);
            }
            else newpl.connid = senderconid;
        }
        // Built for both outcomes; clientcount tells the client how large to make its own pool.
        Msg_2_Joinreply reply = new Msg_2_Joinreply {
            result = joined,
            reason = reason,
            clientconidfromhost = senderconid,
            clientcount = mpplayers.Length,
            myidfromhost = senderconid
        };

        if (joined)
        {
            // Spawn selection: with spawnnearhost the client joins the host's ship or vehicle,
            // else the first player-faction ship, else the host's world position. Otherwise a new
            // player gets a random spot and a returning one their stored place.
            Data_Gametype gametype = datactrl.gametypedata[gamectrl.univ.gametype];
            int dockedship = -1, dockedvehi = -1;
            Vec3 pos = new Vec3(refs.pl.transf.localPosition);
            Vector3 rot = refs.pl.transf.localEulerAngles;
            if (gametype.spawnnearhost)
            {
                // Docked to the host's ship only if it belongs to the player faction; the position
                // is the ship's local origin.
                if (plctrl.dockedidship > -1 && gamectrl.ships[plctrl.dockedidship].shipfaction == (int)LISTINDEX.nplayer) 
                {
                    dockedship = plctrl.dockedidship;
                    pos = new Vec3();
                    rot = new Vector3();
                }
                // Runs after the ship check, so a host in a vehicle sets both a vehicle dock and
                // the host's world position.
                if(plctrl.dockedidvehicle > -1)
                {
                    dockedvehi = plctrl.dockedidvehicle;
                    pos = new Vec3(refs.pl.transf.position);
                    rot = refs.pl.transf.eulerAngles;
                }

                // Falls back to the first player-faction ship found in dictionary order.
                if(dockedship == -1 && dockedvehi == -1)//find dominant ship
                    foreach (SHIP_Control sctrl in gamectrl.ships.Values)
                        if (sctrl.shipfaction == (int)LISTINDEX.nplayer)
                        {
                            dockedship = sctrl.shipid;
                            pos = new Vec3();
                            rot = new Vector3();
                            break;
                        }

                if (dockedship == -1 && dockedvehi == -1)
                {
                    pos = new Vec3(refs.pl.transf.position);
                    rot = refs.pl.transf.eulerAngles;
                }
            }
            else
            {
                // Random horizontal spot within half a sector around the current universe
                // coordinate: with sectorsize 1000, x and z fall within ±500 and y is unchanged.
                if(wasbefore)
                    pos = new Vec3(UnityEngine.Random.Range(-0.5f, 0.5f), 0, UnityEngine.Random.Range(-0.5f, 0.5f)) * gamectrl.univ.sectorsize + gamectrl.getunivcoord();
                else //was before and not in ship or on planet - put back to same position
                {
                    // A returning player is put back where their record says, including dock ids.
                    pos = newpl.pos;
                    rot = newpl.rot.getVector3();
                    dockedship = newpl.docksh;
                    dockedvehi = newpl.dockveh;
                }
            }

            // Universe snapshot for the joiner, plus the current block locks as two parallel
            // arrays of keys and owner names copied in the same dictionary order.
            reply.univ = gamectrl.savegameforclient(false, -1, -1);
            reply.lockblock = new string[gamectrl.lockedblocks.Count];
            reply.lockblockpl = new string[gamectrl.lockedblocks.Count];
            gamectrl.lockedblocks.Keys.CopyTo(reply.lockblock, 0);
            gamectrl.lockedblocks.Values.CopyTo(reply.lockblockpl, 0);

            // Only new players can get their own ship, and asteroids around it when the game type
            // asks for them.
            if (wasbefore)//spawn ship for client
            {
                if (gametype.spawnshipforeachclient && gametype.playership.Length > 0)
                {
                    StartCoroutine(gamectrl.spawnshipwithdelay(gametype.playership, gametype.playershipfaction, true, true, "$shipname", pos, new Vec3(), gamectrl.univ.center3, true, false, 3f));
                    if (gametype.spawnasteroidsatstartmax > 0)
                    {
                        // At least one asteroid; Unity's integer Random.Range excludes the
                        // maximum.
                        int ast_count = Mathf.Max(1, UnityEngine.Random.Range(gametype.spawnasteroidsatstartmin, gametype.spawnasteroidsatstartmax));
                        for (int i = 0; i < ast_count; i++)
                        {
                            // Re-seeding per index and sector makes the layout repeatable for a
                            // given sector: sector 2, index 1 gives seed 9849. This also reseeds
                            // Unity's shared random state for later callers.
                            UnityEngine.Random.InitState(i * 49 + gamectrl.univ.currentsector * 4900); //prefixing seed with sector so there are different positions on each sector
                            Vector3 randvect = UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(gametype.spawnasteroiddistancemin, gametype.spawnasteroiddistancemax);
                            gamectrl.spawnasteroid(-1, pos + new Vec3(randvect), true, null, true);
                        }
                    }
                }
            }

            // Any stored mags value above 3 other than 9 is reset to 2 before the body is built.
            if (newpl.stats.mags > 3 && newpl.stats.mags != 9)
                newpl.stats.mags = 2;

            // The body starts standing with head angle 90, and the damage is 100 minus the stored
            // health.
            mpplayers[senderconid].create(refs.prefab.playermp, gamectrl, datactrl, refs, senderconid,
                datactrl.appsettings.a1 * 0.01f, msg.playerinfo.color, msg.playerinfo.headtype, msg.playerinfo.name,
                pos, rot, 90, POSE.STAND, newpl.stats.light, newpl.stats.suiton, dockedship, dockedvehi, gamectrl.univ.center3.getVector3(), 100 - (int)newpl.stats.health);
            // Linked after create, because create's destroy call clears playerrefhostonly.
            mpplayers[senderconid].playerrefhostonly = newpl;
            

            // Starts at 1 because slot 0 stands for the host, which is sent separately as
            // reply.host; the joiner itself is left out.
            List<string> pllist = new List<string>();
            for (int i1 = 1; i1 < mpplayers.Length; i1++)
            {
                if (mpplayers[i1].inuse && i1 != senderconid)
                    pllist.Add(mpplayers[i1].serialize(i1));
            }

            reply.players = pllist.ToArray();
            Vector3 pos1 = plctrl.transf.localPosition;
            Vector3 rot1 = plctrl.transf.localEulerAngles;
            int plheadrot = plctrl.poseformp;

            // The host line has one more slot than serialize produces, for the held item id; slot
            // 0 is the host's connection id "0".
            string[] hostline = new string[18];
            hostline[0] = "0";
            hostline[(int)ServerLine.LIGHT] = plctrl.flashlighton ? "1" : "0";
            hostline[(int)ServerLine.SUIT] = plctrl.suiton ? "1" : "0";
            // The POSE slot is filled from poseformp.
            hostline[(int)ServerLine.POSE] = plheadrot.ToString();
            hostline[(int)ServerLine.POSX] = Mathf.RoundToInt(pos1.x * 100f).ToString();
            hostline[(int)ServerLine.POSY] = Mathf.RoundToInt(pos1.y * 100f).ToString();
            hostline[(int)ServerLine.POSZ] = Mathf.RoundToInt(pos1.z * 100f).ToString();
            hostline[(int)ServerLine.ROTX] = Mathf.RoundToInt(rot1.x * 100f).ToString();
            hostline[(int)ServerLine.ROTY] = Mathf.RoundToInt(rot1.y * 100f).ToString();
            hostline[(int)ServerLine.ROTZ] = Mathf.RoundToInt(rot1.z * 100f).ToString();
            // The host's head angle is always sent as 90.
            hostline[(int)ServerLine.HEADROT] = Mathf.RoundToInt(90f).ToString();
            hostline[(int)ServerLine.DOCKEDSHIP] = plctrl.dockedidship.ToString();
            hostline[(int)ServerLine.DOCKEDVEHI] = plctrl.dockedidvehicle.ToString();
            hostline[(int)ServerLine.COLOR] = datactrl.playerinfo.color.ToString();
            hostline[(int)ServerLine.HEADTYPE] = datactrl.playerinfo.headtype.ToString();
            hostline[(int)ServerLine.NAME] = datactrl.playerinfo.name;
            // Health is sent as damage, matching serialize.
            hostline[(int)ServerLine.HITMAG] = (100 - (int)plctrl.playerhealth) + "";
            hostline[(int)ServerLine.HELDITEMID] = plctrl.lastequipitem + "";
            reply.host = string.Join(SEP.PL, hostline);

            reply.isdedi = gamectrl.batch.enabled;
            reply.dockedship = dockedship;
            reply.dockedvehi = -1;
            reply.stats = newpl.stats;
            reply.pos3 = pos;
            reply.rot3 = new Vec3(rot);

            // Other clients learn about the newcomer first, through the same line format that
            // processmsg8cl parses.
            Msg_8_Connectedplayer pc = new Msg_8_Connectedplayer {
                conid = senderconid,
                data = mpplayers[senderconid].serialize(senderconid),
                connected = true,
                center = gamectrl.univ.center3
            };
            sendtoclientsexceptcon1(pc, true, senderconid);//send info about player first
            pdactrl.updateroster(false);
            canvctrl.updateplayerlist(false);
        }

        // Set after create, since destroy resets session; the client must echo it in pings or
        // processmsg14serv flags it for disconnect.
        reply.session = ++sessioncounter;
        mpplayers[senderconid].session = reply.session;
        sendtoclient(reply, true, senderconid);
    }

    /// <summary>
    /// Builds the three serialized inventories (belt, backpack, suit) for a new player. Each array
    /// has size+1 slots and slot 0 is left empty. Starting items fill backpack slots 1 to end-1; a
    /// client may then get the host's items again or extra client items.
    /// </summary>
    public string[] generatestarterinventory(bool isclient)
    {
        Data_Gametype gametype = datactrl.gametypedata[gamectrl.univ.gametype];
        Item[] items = new Item[gametype.backpacksize + 1];
        for (int i = 0; i < items.Length; i++)
            items[i] = new Item();

        // Caps the starting items at the backpack size: backpacksize 10 with 3 starting items
        // gives end 4, filling slots 1 to 3.
        int end = Mathf.Min(gametype.startingitems.Length + 1, gametype.backpacksize);
        for (int i = 1; i < end; i++)
        {
            items[i] = new Item
            {
                type = datactrl.itemdata[gametype.startingitems[i - 1]].index,
                size = gametype.startingitemcount[i - 1]
            };
        }
        if (isclient)
        {
            // With clientgetsameinvashost, every starting item is written again into slots 1
            // onward.
            if (gametype.clientgetsameinvashost)
            {
                for (int i = 0; i < gametype.startingitems.Length; i++)
                    items[i + 1] = new Item
                    {
                        type = datactrl.itemdata[gametype.startingitems[i]].index,
                        size = gametype.startingitemcount[i]
                    };
            }
            else if(gametype.clientitems != null && gametype.clientitems.Length > 0)
            {
                // Client items are appended after the starting items only if all of them fit: end
                // 4 plus 2 items is 6, below 10, so they go into slots 4 and 5; otherwise none are
                // added.
                if(end + gametype.clientitems.Length < gametype.backpacksize)
                {
                    for (int i = 0; i < gametype.clientitems.Length; i++)
                        items[end + i] = new Item
                        {
                            type = datactrl.itemdata[gametype.clientitems[i]].index,
                            size = 1
                        };
                }
            }
        }
        // Belt and suit are sent as new empty arrays of their sizes.
        string[] inv = {
            PLAYER_Control.serializeitems(new Item[gametype.beltsize + 1]),//belt
            PLAYER_Control.serializeitems(items),
            PLAYER_Control.serializeitems(new Item[gametype.suitsize + 1])};
        return inv;
    }

    /// <summary>
    /// Handles the host's join reply: a rejection stops the client and shows the reason; an
    /// acceptance starts the game from the snapshot, builds the player pool and bodies, loads stats
    /// and places the local player.
    /// </summary>
    void processmsg2cl(Msg_2_Joinreply msg)
    {
        if (msg.result == false)
        {
            // StopClient disconnects and resets the stage, so the next attempt starts clean.
            StopClient();
            Debug.Log(msg.reason);
            refs.menu.notification.text = "Unable to join\n" + msg.reason;
        }
        else
        {
            gamectrl.StartGameClient(msg.univ, !msg.wasbefore, msg.lockblock, msg.lockblockpl);
            // The pool matches the host's size so connection ids index the same slots on both
            // sides.
            mpplayers = new MPPlayer[msg.clientcount];
            for (int i = 0; i < mpplayers.Length; i++)
                mpplayers[i] = new MPPlayer();

            // Each line starts with the owner's connection id, which picks the slot; the loop
            // index is only the position in the list.
            for (int conid = 0; conid < msg.players.Length; conid++)
            {
                string[] lines = msg.players[conid].Split(SEP.PL[0]);
                int id = int.Parse(lines[0]);
                mpplayers[id].create(refs.prefab.playermp, gamectrl, datactrl, refs, id, 
                    datactrl.appsettings.a1 * 0.01f, lines, msg.univ.center3.getVector3(), false);
            }
            // The host always occupies slot 0 and is hidden when the host is dedicated.
            mpplayers[0].create(refs.prefab.playermp, gamectrl, datactrl, refs, 0,
                datactrl.appsettings.a1 * 0.01f, msg.host.Split(SEP.PL[0]), msg.univ.center3.getVector3(), msg.isdedi);
            
            plctrl.load(msg.stats);

            // The vehicle parent is assigned after the ship parent, so it wins if both are set.
            if(msg.dockedship > -1)
                plctrl.transf.parent = gamectrl.ships[msg.dockedship].transf;
            if (msg.dockedvehi > -1)
                plctrl.transf.parent = gamectrl.vehicles[msg.dockedvehi].transf;

            // Position and rotation are local to whatever parent was just set.
            plctrl.transf.localPosition = msg.pos3.getVector3();
            plctrl.transf.localEulerAngles = msg.rot3.getVector3();

            plctrl.printinchat(msg.wasbefore ? "Rejoined the crew." : "Joined the crew.");
            refs.menu.notification.text = "";
            gamestage = GameStage.Sandbox;
            canvctrl.updateplayerlist(false);
            pdactrl.updateroster(false);
            // Stored so later code knows this client's own connection id.
            cachedclientid = msg.clientconidfromhost;
            plctrl.searchforparent();
            // The adapter is told the session number that later pings carry.
            if (netclient != null) netclient.setsession(msg.session);
        }
    }

    /// <summary>
    /// Forwards a delivery acknowledgement to the active adapter: the host passes the acknowledging
    /// connection, a client only the message index.
    /// </summary>
    void processmsg3(Msg_3_ConfirmReceived msg, int senderconid)
    {
        if (isserver)
            netserver.confirmreceived(msg.msgindex, senderconid);
        else
            netclient.confirmreceived(msg.msgindex);
    }

    /// <summary>
    /// Copies shield values 1 to 6 into the ship, refreshes the tactical shield view and raises the
    /// change event; index 0 is left untouched.
    /// </summary>
    void processmsg4cl(Msg_4_SyncShields msg)
    {
        if (!gamectrl.ships.ContainsKey(msg.shipid)) {
            Debug.LogWarning("Can't set shelds for missing ship:" + msg.shipid + " [N1089]");
            return; }
        SHIP_Control sctrl = gamectrl.ships[msg.shipid];
        for (int i = 1; i < 7; i++)
            sctrl.shipshields[i] = msg.values[i];
        sctrl.c_tact_shield();

        sctrl.onShieldsChanged?.Invoke();
    }

    /// <summary>
    /// Reads a flat stream of ship blocks, each being a ship id, its state values and a negative
    /// terminator. Example: [7, 3, 4, -1, 9, 1, -1] gives ship 7 the states [3, 4] and ship 9 [1].
    /// Values for ships not present are skipped.
    /// </summary>
    void processmsg5cl(Msg_5_FixDesync msg)
    {
        int shipid = -1;
        SHIP_Control sctrl = null;
        List<int> data = new List<int>();
        foreach (int i in msg.values)
        {
            if (shipid < 0)//new ship start
            {
                shipid = i;
                if (gamectrl.ships.ContainsKey(shipid))
                    sctrl = gamectrl.ships[shipid];
                data.Clear();
            }
            else if (i < 0)//marked end of ship
            {
                if (sctrl != null)
                    sctrl.syncstates(data);
                shipid = -1;
                sctrl = null;
            }
            else if (sctrl != null)
            {
                data.Add(i);
            }
        }
    }

    /// <summary>
    /// Reads groups of seven: connection id followed by hp, food, water, toilet, sleep and morale.
    /// The bound of Length - 6 stops before an incomplete group; 14 values give groups at 0 and 7.
    /// </summary>
    void processmsg6cl(Msg_6_SyncPlStats msg)
    {
        if (gamestage < GameStage.Sandbox) {
            return; }
        for (int i = 0; i < msg.values.Length - 6; i += 7)  
        {
            int conid = msg.values[i];
            if (conid < mpplayers.Length)
            {
                mpplayers[conid].updatestats(msg.values[i + 1], msg.values[i + 2], msg.values[i + 3],
                    msg.values[i + 4], msg.values[i + 5], msg.values[i + 6]);
            }
        }
    }

    /// <summary>
    /// Both "kick" and "ban" end the session on this client and show the comment.
    /// </summary>
    void processmsg7cl(Msg_7_Command msg)
    {
        if(msg.command == "kick" || msg.command == "ban")
        {
            gamectrl.Stopgame();
            refs.menu.notification.text = msg.comment;
        }
    }

    /// <summary>
    /// Adds or removes a remote player's body on a client. On leave it prints a chat line, frees
    /// the first block lock held under that name and destroys the slot; the UI is refreshed either
    /// way.
    /// </summary>
    void processmsg8cl(Msg_8_Connectedplayer msg)
    {
        string[] lines = msg.data.Split(SEP.PL[0]);
        if (msg.connected)
        {
            mpplayers[msg.conid].create(refs.prefab.playermp, gamectrl, datactrl, refs, 
                msg.conid, datactrl.appsettings.a1 * 0.01f, lines, msg.center.getVector3(),false);
            plctrl.printinchat(lines[(int)ServerLine.NAME] + " joined the crew.");
        }
        else
        {
            if (mpplayers[msg.conid].name.Length > 0) plctrl.printinchat(mpplayers[msg.conid].name + " left the crew.");
            else plctrl.printinchat("A player left the crew.");
            Dictionary<string, string> dict = gamectrl.lockedblocks;
            string delkey = null;
            foreach (var pair in dict)
            {
                if (pair.Value == mpplayers[msg.conid].name)
                {
                    delkey = pair.Key;
                    break;
                }
            }
            if (delkey != null) dict.Remove(delkey);

            mpplayers[msg.conid].destroy();
        }
        canvctrl.updateplayerlist(false);
        pdactrl.updateroster(false);
    }

    /// <summary>
    /// Applies a player's light, suit, pose, held item and one-shot trigger to their body, and on
    /// the host also stores light, mags and suit in the saved record.
    /// </summary>
    void processmsg9(Msg_9_Updplayerstats msg, int senderconid)
    {
        if (gamestage < GameStage.Sandbox) { return; }
        if (!mpplayers[senderconid].inuse)
        {
            Debug.LogWarning("[N1375]Unable to trigger action for player connection:" + senderconid);
            return;
        }
        mpplayers[senderconid].setlisupo(msg.light, msg.suit, msg.mags);
        // A held item id of -1 means no change, 0 means empty hands, and any other id is looked up
        // to equip its mesh and material.
        if (msg.helditemid > -1)
        {
            if (msg.helditemid == 0)
                mpplayers[senderconid].setheldobj(null, null);
            else
            {
                Data_Item itemd = datactrl.itemiddata[msg.helditemid];
                string meshn = (string.IsNullOrEmpty(itemd.equipmesh)) ? "i_default" : itemd.equipmesh;
                string matn = (string.IsNullOrEmpty(itemd.equipmat)) ? "colors" : itemd.equipmat;
                mpplayers[senderconid].setheldobj(datactrl.materialdata[matn], datactrl.meshdata[meshn]);
            }
        }
        // Triggers are sent with the held item id so consume effects can find the item's sound.
        if (msg.trigger > -1)
            mpplayers[senderconid].settrigger(msg.trigger, msg.helditemid);

        if (isserver)
        {
            Player pl1 = mpplayers[senderconid].playerrefhostonly;
            if (pl1 != null)
            {
                pl1.stats.light = msg.light;
                pl1.stats.mags = msg.mags;
                pl1.stats.suiton = msg.suit;
            }
            else Debug.LogWarning("Could not find player " + senderconid);
        }
    }

    /// <summary>
    /// Messages tied to a ship are shown only to players docked in it; title takes priority over
    /// popup, then chat.
    /// </summary>
    void processmsg10(Msg_10_Chat msg)
    {
        if(msg.onlyifinship > -1 && plctrl.dockedidship != msg.onlyifinship) return;
        if (msg.title) plctrl.popuptitle(msg.text);
        else if (msg.popup) plctrl.popuptext(msg.text);
        else plctrl.printinchat(msg.text);
    }

    /// <summary>
    /// Shown only when the recipient matches this player's name with spaces removed, ignoring case.
    /// </summary>
    void processmsg11(Msg_11_Chatprivate msg)
    {
        if(msg.recipient.ToLower() == datactrl.playerinfo.name.Replace(" ", "").ToLower())
        {
            plctrl.printinchat("(PRIVATE)" + msg.sender + ":" + msg.text);
        }
    }

    /// <summary>
    /// Adds a block to a ship and clears the ship's cached template components.
    /// </summary>
    void processmsg12(Msg_12_Spawnblock msg)
    {
        if(gamectrl.ships.ContainsKey(msg.shipid))
        {
            gamectrl.ships[msg.shipid].loadcube(msg.comp, msg.parameters, true, true, true, false, true);
            gamectrl.ships[msg.shipid].templatecomps = "";
        }
    }

    /// <summary>
    /// Host-only: validates the ship and block, then asks that console block for a mission. The
    /// cast throws if the block is not a COMP_ConsElectronics, which is caught and logged.
    /// </summary>
    void processmsg13serv(Msg_13_AquireMission msg)
    {
        if (!gamectrl.ships.ContainsKey(msg.consoleshipid))
        {
            Debug.LogWarning("Missing ship for mission, id:" + msg.consoleshipid);
            return;
        }
        SHIP_Control sctrl = gamectrl.ships[msg.consoleshipid];
        if(sctrl.cubes.Length <= msg.consoleblockid || !sctrl.cubes[msg.consoleblockid].inuse)
        {
            Debug.LogWarning("Missing energy console block for mission, id:" + msg.consoleblockid);
            return;
        }
        try
        {
            ((COMP_ConsElectronics)sctrl.cubes[msg.consoleblockid].cubectrl).getmission(msg.missionshipid, msg.missionblockid, msg.missionidentifier, msg.playerfaction);
        }
        catch (Exception ex)
        {
            Debug.LogWarning(ex.Message + " [N1330]");
        }
    }

    /// <summary>
    /// Answers a client's ping. After 15 seconds of the client's playtime, the pong carries
    /// disconnect = true if the slot is missing, belongs to another connection, has a different
    /// session or no body. A ping asking to disconnect gets no pong; the adapter drops the
    /// connection instead.
    /// </summary>
    void processmsg14serv(Msg_14_Ping msg, int senderconid)
    {
        bool disc = false;
        if (msg.playtime > 15) //ignore incalid clients for first 15 secs 
            if (mpplayers[senderconid] == null || mpplayers[senderconid].conid != senderconid || mpplayers[senderconid].session != msg.session || !mpplayers[senderconid].inuse)
                disc = true;

        if(msg.disconnectme)
        {
            if(netserver != null)
                netserver.disconnectplayer(senderconid);
            
        }
        else
        {
            // The stamp is echoed so the client can measure the round trip in processmsg15cl.
            sendtoclient(new Msg_15_Pong { disconnect = disc, stamp = msg.stamp }, false, senderconid);
        }
    }

    /// <summary>
    /// A pong with disconnect set ends the client's game; otherwise the elapsed time since the
    /// echoed stamp becomes the displayed ping.
    /// </summary>
    void processmsg15cl(Msg_15_Pong msg)
    {
        if(msg.disconnect)
        {
            gamectrl.Stopgame();
            return;
        }
        if (netclient != null)
            netclient.setping(Mathf.RoundToInt(Utils.elapsed(msg.stamp)));
    }

    /// <summary>
    /// Places a ship from a position update: the relative position is converted to local world
    /// space, the body is woken, velocities set, and both transform and rigidbody moved so physics
    /// and rendering agree.
    /// </summary>
    void processmsg16(Msg_16_Updspos msg)
    {
        if (!gamectrl.ships.ContainsKey(msg.shipid))
        {
            Debug.LogWarning("Received shipposupdate but the dict. has no such ship:" + msg.shipid);
            return;
        }
        SHIP_Control sctrl = gamectrl.ships[msg.shipid];
        Vector3 newpos = (msg.pos + gamectrl.getunivcoord()).getVector3();
        if (sctrl.rb.IsSleeping()) sctrl.rb.WakeUp();
        sctrl.rb.linearVelocity = msg.velo;
        sctrl.rb.angularVelocity = msg.angvelo;
        sctrl.transf.position = sctrl.rb.position = newpos;
        sctrl.transf.rotation = sctrl.rb.rotation = Quaternion.Euler(msg.rot.getVector3());
        sctrl.rcspos.setall(msg.rcs1);
        sctrl.rcsrot.setall(msg.rcs2);
        // The thruster sound plays only for the ship this player is docked in.
        if (msg.moved && plctrl.dockedidship == msg.shipid) gamectrl.audiomanager("thrusters", true);
    }

    /// <summary>
    /// Presses a button on a block after checking that the ship, the block entry and its controller
    /// exist.
    /// </summary>
    void processmsg17(Msg_17_Sendpress msg)
    {
        if (!gamectrl.ships.ContainsKey(msg.shipid)) {
            Debug.LogWarning("Error: buttonpress command received:missing ship:" + msg.shipid);
            return;
        }
        if (gamectrl.ships[msg.shipid].cubes[msg.blockid] == null)
        {
            Debug.LogWarning("Error: buttonpress command received:missing BLOCK:" + msg.blockid);
            return;
        }
        if (gamectrl.ships[msg.shipid].cubes[msg.blockid].cubectrl == null) {
            Debug.LogWarning("Error: Block doesn't have pressing option.");
            return;
        }
        gamectrl.ships[msg.shipid].cubes[msg.blockid].cubectrl.pressButton(msg.buttonid, msg.buttontype, msg.state, false, false);
    }

    /// <summary>
    /// Runs a console command from a client only if its slot is in use, has a saved record and that
    /// player id is in the admin list; every outcome is answered with a chat message.
    /// </summary>
    void processmsg18serv(Msg_18_Dedicmd msg, int senderconid)
    {
        if (!mpplayers[senderconid].inuse)
        {
            sendtoclient(new Msg_10_Chat { text = "(Server)Unable to find player :" + senderconid + "[1220]" }, true, senderconid);
            return;
        }
        Player pl = mpplayers[senderconid].playerrefhostonly;
        if (pl == null)
        {
            sendtoclient(new Msg_10_Chat { text = "(Server)Unable to find player null ref:" + senderconid + "[1225]" }, true, senderconid);
            return;
        }
        if (gamectrl.batch.adminplayers.IndexOf(pl.details.playerid) < 0)
        {
            sendtoclient(new Msg_10_Chat { text = "(Server)You don't have the permission to run this command." }, true, senderconid);
            return;
        }
        string res = plctrl.rundedicommand(msg.text);
        sendtoclient(new Msg_10_Chat { text = res }, true, senderconid);
    }

    /// <summary>
    /// Spawns or removes an item; positions of parented items are used as they arrive, unparented
    /// ones are shifted by the local universe coordinate.
    /// </summary>
    void processmsg19(Msg_19_Spawnitem msg)
    {
        if (msg.create)
            gamectrl.spawnitem(msg.id, new Item
            {
                type = msg.p1,
                size = msg.p2,
                other = msg.p3,
                param = msg.p4,
                time = msg.p5
            }, msg.parent > -1 ? msg.pos : msg.pos + gamectrl.getunivcoord(), msg.isore, msg.parent, isserver);
        else gamectrl.removeitem(msg.id, isserver);
    }

    /// <summary>
    /// Host-only fire request: the five weapon flags arrive as integers where 1 means fire.
    /// </summary>
    void processmsg20serv(Msg_20_Requestfire msg)
    {
        if (gamectrl.ships.ContainsKey(msg.shipid))
        {
            gamectrl.ships[msg.shipid].requestfire(true, msg.playerid, msg.w1 == 1, msg.w2 == 1, msg.w3 == 1, msg.w4 == 1, msg.w5 == 1);
        }
    }

    /// <summary>
    /// Client: loads a ship the host spawned, with its loot, AI, crew and despawn setting.
    /// </summary>
    void processmsg21cl(Msg_21_Spawnship msg)
    {
        gamectrl.loadship(msg.ship, msg.loot, msg.ai, msg.crew, msg.despawnable, msg.center);
    }

    /// <summary>
    /// Applies ship power stats; stops at the first unknown ship and returns false, leaving earlier
    /// entries in the list already applied.
    /// </summary>
    bool processmsg23cl(Msg_23_Updshipstats msg)
    {
        if (gamestage < GameStage.Sandbox) { return false; }
        foreach(ShStatsSerialized ss in msg.change)
        {
            if (!gamectrl.ships.ContainsKey(ss.shipid))
            {
                Debug.Log("Received ship stats update for ship:" + ss.shipid + " but there is no ship with that id");
                return false;
            }
            gamectrl.ships[ss.shipid].consumepowerreceivedclient(ss);
        }
        return true;
    }

    /// <summary>
    /// Applies up to three independent updates to one block of a ship: inventory, missions and
    /// dialogs, each chosen by its flag.
    /// </summary>
    void processmsg24(Msg_24_Upshipdinv msg)
    {
        if (!gamectrl.ships.ContainsKey(msg.shipid))
        {
            Debug.LogError("Unable to find ship with id:" + msg.shipid);
            return;
        }
        SHIP_Control sctrl = gamectrl.ships[msg.shipid];
        if (msg.doinv)
        {
            // Only blocks that already have a storage entry get the new inventory, though the
            // block's controller is still notified.
            if (sctrl.storeinv.ContainsKey(msg.blockid))
            {
                sctrl.storeinv[msg.blockid] = PLAYER_Control.deserializeitems(msg.inv,
                    msg.cargosize, "Update ship inv for block:" + msg.blockid);
            }
            if (sctrl.cubes[msg.blockid].inuse && sctrl.cubes[msg.blockid].cubectrl != null)
                sctrl.cubes[msg.blockid].cubectrl.cmd(CMD.ONINVUPDATE, 0, 0, false);

            // A pending loot entry for the block is discarded once its inventory has been synced.
            if(sctrl.storeinvloot.ContainsKey(msg.blockid))
            {
                sctrl.storeinvloot.Remove(msg.blockid);
            }

            // Players docked on this ship recount ship items and redraw their inventory.
            if (plctrl.dockedidship == msg.shipid) { plctrl.countshipitems(); canvctrl.updateinventory(); }
        }
        if (msg.domiss)
        {
            sctrl.storemiss[msg.blockid] = new List<string>(msg.miss); sctrl.templatemiss = "";
            sctrl.updatenpc(msg.blockid);

            // Ships targeting this ship are told their target changed, since its missions did.
            foreach (SHIP_Control sh in gamectrl.ships.Values)
            {
                if (sh.targettype == (int)LISTINDEX.ship && sh.targetid == msg.shipid)
                    sh.OnTargetChanged?.Invoke();
            }
        }
        if (msg.dodialog)
        {
            sctrl.storedialog[msg.blockid] = new List<string>(msg.dialogs); sctrl.templatedialog = "";
        }
    }

    /// <summary>
    /// Host-only: stores a client's three inventories in their saved record, after checking the
    /// slot and record exist.
    /// </summary>
    void processmsg25serv(Msg_25_Updplinv msg, int senderconid)
    {
        if (!mpplayers[senderconid].inuse)
        {
            Debug.LogError("Unable to find player :" + senderconid + "[1324]");
            return;
        }
        Player pl = mpplayers[senderconid].playerrefhostonly;
        if (pl == null)
        {
            Debug.LogError("Unable to find player null ref:" + senderconid + "[1325]");
            return;
        }
        pl.stats.invbelt = msg.belt;
        pl.stats.invback = msg.back;
        pl.stats.invsuit = msg.suit;
    }

    /// <summary>
    /// Moves the projectile from the sender's frame into this one by subtracting the centre
    /// difference: sender centre (5,0,0) with local coordinate (2,0,0) moves it 3 down on x.
    /// </summary>
    void processmsg26(Msg_26_Spawnproj msg)
    {
        msg.proj.pos -= (msg.center - gamectrl.getunivcoord());
        gamectrl.spawnprojectile(msg.proj, msg.id, isserver);
    }

    void processmsg27cl(Msg_27_Projtakedmg msg)
    {
        gamectrl.projectilehit(msg.hittype, msg.idofhit, msg.type, msg.compindex, msg.comptype,
            msg.faction, msg.globalpos, msg.normal.getVector3(), msg.friendlyfire, msg.projid, msg.multy1, msg.multy2, msg.playerid);
    }

    /// <summary>
    /// Host-only: copies a client's survival stats from the packed array into their saved record.
    /// </summary>
    void processmsg28serv(Msg_28_Updplstats msg, int senderconid)
    {
        if (!mpplayers[senderconid].inuse)
        {
            Debug.Log("Unable to find player :" + senderconid + "[1375]");
            return;
        }
        Player pl = mpplayers[senderconid].playerrefhostonly;
        if (pl == null)
        {
            Debug.LogError("Unable to find player null ref:" + senderconid + "[1377]");
            return;
        }
        pl.stats.food = msg.p[(int)MSG_byte.FOOD];
        pl.stats.health = msg.p[(int)MSG_byte.HEALTH];
        pl.stats.water = msg.p[(int)MSG_byte.WATER];
        pl.stats.toilet = msg.p[(int)MSG_byte.TOILET];
        pl.stats.morale = msg.p[(int)MSG_byte.MORALE];
        pl.stats.sleep = msg.p[(int)MSG_byte.SLEEP];
        pl.stats.oxygen = msg.p[(int)MSG_byte.OXYGEN];
    }

    void processmsg29cl(Msg_29_UnivDownload msg)
    {
        gamectrl.mfmjumpclient(msg);
    }

    /// <summary>
    /// Runs a ship command received over the network; the last argument false is passed to
    /// networkcommand.
    /// </summary>
    void processmsg30(Msg_30_Shipcmd msg)
    {
        if(!gamectrl.ships.ContainsKey(msg.shipid))
        {
            Debug.LogError("Data doesn't contain ship with id: " + msg.shipid);
            return;
        }
        gamectrl.ships[msg.shipid].networkcommand(msg.cmd, msg.value, msg.design, false);
    }

    /// <summary>
    /// Asteroid changes are selected by the operation string "spawn", "edit" or "destroy"; anything
    /// else is only logged.
    /// </summary>
    void processmsg31(Msg_31_ChangeAsteroid msg)
    {
        if(msg.operation == "spawn")
        {
            gamectrl.spawnasteroid(msg.id, msg.pos + gamectrl.getunivcoord(), msg.initwithfullhp, msg.changes, false);
        }
        else if(msg.operation == "edit")
        {
            gamectrl.editasteroid(msg.id, msg.initwithfullhp, msg.changes);
        }
        else if (msg.operation == "destroy")
        {
            gamectrl.destroyasteroid(msg.id, false);
        }
        else Debug.Log("unknown net asteroid operation:" + msg.operation);
    }

    /// <summary>
    /// Either abandons a mission by id or loads a serialized one and refreshes the PDA's mission
    /// view.
    /// </summary>
    void processmsg32(Msg_32_Updmission msg)
    {
        if (msg.isdestroy)
        {
            gamectrl.abandonmission(msg.destroyid, false);
        }
        else
        {
            gamectrl.loadmission(gamectrl.deserializemission(msg.mission));
            pdactrl.updatemission(false);
        }
    }

    /// <summary>
    /// Batched positions: ship entries are applied like processmsg16 without RCS values, vehicle
    /// entries start easing like processmsg36, and a non-empty pl array moves the sender's body.
    /// </summary>
    void processmsg33(Msg_33_Updapos msg, int senderconid)
    {
        if(msg.s.Length != 0)
        foreach (Msg_16_Updspos ship in msg.s)
        {
            if (!gamectrl.ships.ContainsKey(ship.shipid))
            {
                Debug.LogWarning("Received upd for ship pos but the dict. has no such ship. ID:" + ship.shipid + "[N609]");
                continue;
            }
            SHIP_Control sctrl = gamectrl.ships[ship.shipid];
            Vector3 newpos = (ship.pos + gamectrl.getunivcoord()).getVector3();
            if (sctrl.rb.IsSleeping()) sctrl.rb.WakeUp();
            sctrl.rb.linearVelocity = ship.velo;
            sctrl.rb.angularVelocity = ship.angvelo;
            sctrl.transf.position = sctrl.rb.position = newpos;
            sctrl.transf.rotation = sctrl.rb.rotation = Quaternion.Euler(ship.rot.getVector3());
            if (ship.moved && plctrl.dockedidship == ship.shipid) gamectrl.audiomanager("thrusters", true);
        }
        if(msg.v.Length != 0)
        foreach (Msg_36_Updvpos vehi in msg.v)
        {
            if (!gamectrl.vehicles.ContainsKey(vehi.id))
            {
                Debug.LogWarning("Received vehicle pos update but the dict. has no such vehicle:" + vehi.id);
                return;
            }
            IVehicle v = gamectrl.vehicles[vehi.id];
            v.targetpos = vehi.pos + gamectrl.getunivcoord();
            v.targetrot = vehi.rot;
            if (!v.updpos)
            {
                v.updpos = true;
                StartCoroutine(updatevehpos(v));
            }
        }
        // pl holds position in hundredths at 0 to 2, rotation at 3 to 5 and sender centre at 6 to
        // 8, with head, dock and damage at their MSG_byte slots.
        if(msg.pl.Length != 0 && mpplayers[senderconid].inuse)
        {
            mpplayers[senderconid].setpos(new Vector3(msg.pl[0], msg.pl[1], msg.pl[2]) * 0.01f, new Vector3(msg.pl[3], msg.pl[4], msg.pl[5]), msg.pl[(int)MSG_byte.HEADROT], 
                msg.pl[(int)MSG_byte.DOCKEDSHIP], msg.pl[(int)MSG_byte.DOCKEDVEH], new Vector3(msg.pl[6], msg.pl[7], msg.pl[8]), msg.pl[(int)MSG_byte.HITMAG]);
        }
    }

    /// <summary>
    /// A missing vehicle is only logged when the button id is not 49.
    /// </summary>
    void processmsg34(Msg_34_Sendpressveh msg)
    {
        if (!gamectrl.vehicles.ContainsKey(msg.vehid))
        {
            if (msg.buttonid != 49)
                Debug.LogWarning("Error: buttonpress command received:missing vehicle:" + msg.vehid);
            return;
        }
        gamectrl.vehicles[msg.vehid].componentsend(msg.buttonid, msg.type, msg.state, msg.o2, false);
    }

    /// <summary>
    /// Spawns a vehicle from its serialized data; the host passes isserver true.
    /// </summary>
    void processmsg35(Msg_35_Spawnvehicle msg)
    {
        gamectrl.loadvehicle(-1, msg.vehi, isserver);
    }

    /// <summary>
    /// Stores the vehicle's new target and starts the easing coroutine only if one is not already
    /// running for it.
    /// </summary>
    void processmsg36(Msg_36_Updvpos msg)
    {
        if (!gamectrl.vehicles.ContainsKey(msg.id))
        {
            Debug.LogWarning("Received vehicle pos upd  but the dict. has no such vehicle:" + msg.id);
            return;
        }
        IVehicle v = gamectrl.vehicles[msg.id];
        v.targetpos = msg.pos + gamectrl.getunivcoord();
        v.targetrot = msg.rot;
        if (!v.updpos)
        {
            v.updpos = true;
            StartCoroutine(updatevehpos(v));
        }
    }

    /// <summary>
    /// Applies a block edit to a ship, with false passed as editcube's network flag.
    /// </summary>
    void processmsg37(Msg_37_Editcube msg)
    {
        if (!gamectrl.ships.ContainsKey(msg.shipid))
        {
            Debug.LogWarning("Received block editing for a ship that doesn't exist, shipid: " + msg.shipid);
            return;
        }
        gamectrl.ships[msg.shipid].editcube(msg.foundindex, msg.type, msg.x, msg.y, msg.z, false, msg.faction);
    }

    /// <summary>
    /// Plays the wave animation on the sender's body; -1 means no item.
    /// </summary>
    void processmsg38(Msg_38_Wave msg, int senderconid)
    {
        mpplayers[senderconid].settrigger((int)MPTrigger.WAVE, -1);
    }

    /// <summary>
    /// Adding an existing lock or removing a missing one does nothing, so repeated messages are
    /// harmless.
    /// </summary>
    void processmsg39(Msg_39_LockEntity msg)
    {
        if (msg.islock && !gamectrl.lockedblocks.ContainsKey(msg.lockstring)) gamectrl.lockedblocks.Add(msg.lockstring, msg.lockvalue);
        if (!msg.islock && gamectrl.lockedblocks.ContainsKey(msg.lockstring)) gamectrl.lockedblocks.Remove(msg.lockstring);
    }

    void processmsg40(Msg_40_Upvehidinv msg)
    {
        if(!gamectrl.vehicles.ContainsKey(msg.vehiid))
        {
            Debug.LogError("Unable to find vehicle with id:" + msg.vehiid);
            return;
        }
        gamectrl.vehicles[msg.vehiid].setinventory(msg.invid, msg.inv);
    }

    /// <summary>
    /// Client: syncs the drone safe area, the current sector's timer and cleared flag if a sector
    /// is set, and the wave difficulty.
    /// </summary>
    void processmsg41cl(Msg_41_Syncwaveinterval msg)
    {
        gamectrl.dronesafearea = msg.safearea;
        if (gamectrl.univ.currentsectorref != null)
        {
            gamectrl.univ.currentsectorref.dronelefttime = msg.time;
            gamectrl.univ.currentsectorref.cleared = msg.sectorclear;
        }
        gamectrl.univ.wavedifficulty = msg.wavedifficulty;
    }

    /// <summary>
    /// Rebuilds a ship's hull from the received design, walls, floors, thickness and deck height.
    /// </summary>
    void processmsg42(Msg_42_UpdateHull msg)
    {
        if (!gamectrl.ships.ContainsKey(msg.shipid))
        {
            Debug.LogError("Unable to upd hull for ship with id:" + msg.shipid);
            return;
        }
        gamectrl.ships[msg.shipid].netspawnhull(msg.design, msg.walls, msg.floors, msg.thickness, msg.deckheight);
    }

    /// <summary>
    /// Creates or removes a map marker, then refreshes the targeting list for markers; created
    /// markers are shifted by the local universe coordinate.
    /// </summary>
    void processmsg43(Msg_43_SyncMarker msg)
    {
        if (msg.create)
            gamectrl.spawnmarker(msg.marker.id, msg.marker.posformpsync + gamectrl.getunivcoord(), msg.marker.name, msg.marker.image, msg.marker.action, msg.marker.dist, msg.marker.followid, msg.marker.followname, msg.marker.alwaysshow, false);
        else gamectrl.removemarker(msg.marker.id, false);
        canvctrl.targettingset("markers");
    }

    /// <summary>
    /// Forwards a command to one block after checking the ship, the block index range and that the
    /// block is in use.
    /// </summary>
    void processmsg44(Msg_44_Compcmd msg)
    {
        if (!gamectrl.ships.ContainsKey(msg.shipid))
        {
            Debug.LogError("Missing ship, id:" + msg.shipid + " [N709]");
            return;
        }
        SHIP_Control sctrl = gamectrl.ships[msg.shipid];
        if (sctrl.cubes.Length <= msg.compid || !sctrl.cubes[msg.compid].inuse)
        {
            Debug.LogError("Missing block, id:" + msg.compid + " [N712]");
            return;
        }
        sctrl.cubes[msg.compid].cubectrl.cmd(msg.cmd, msg.data1, msg.data2, false);
    }

    /// <summary>
    /// Destroys a ship, with the explosion flag passed on.
    /// </summary>
    void processmsg45(Msg_45_Destroyship msg)
    {
        if (!gamectrl.ships.ContainsKey(msg.index))
        {
            Debug.LogWarning("Missing ship, id:" + msg.index + " [N718]");
            return;
        }
        gamectrl.destroyship(msg.index, msg.explosion, false);
    }

    void processmsg46(Msg_46_LoseRep msg)
    {
        gamectrl.reputationloss(msg.amount, msg.faction1, msg.faction2, false);
    }

    /// <summary>
    /// Starts or stops a block's interaction effect on a ship.
    /// </summary>
    void processmsg47(Msg_47_TriggerInteractVfx msg)
    {
        if (!gamectrl.ships.ContainsKey(msg.shipid))
        {
            Debug.LogError("Missing ship, id:" + msg.shipid + " [N733]");
            return;
        }
        gamectrl.ships[msg.shipid].triggerinteractvfx(msg.blockid, msg.start, false);
    }

    /// <summary>
    /// Aims or resets a ship's turrets in the received direction.
    /// </summary>
    void processmsg48(Msg_48_AimTurret msg)
    {
        if (!gamectrl.ships.ContainsKey(msg.shipid))
        {
            Debug.LogWarning("Unable to find ship with id:" + msg.shipid + " [N739]");
            return;
        }
        gamectrl.ships[msg.shipid].aimturrets(msg.direction.getVector3(), msg.isreset, msg.active, false);
    }

    /// <summary>
    /// Sends a SYNCSTATE command with both state values to a block, after checking the ship, that
    /// the block is in use and that it has a controller.
    /// </summary>
    void processmsg49(Msg_49_SyncCompState msg)
    {
        if (!gamectrl.ships.ContainsKey(msg.shipid))
        {
            Debug.LogWarning("Unable to find ship with id:" + msg.shipid + " [N1062]");
            return;
        }
        SHIP_Control sctrl = gamectrl.ships[msg.shipid];
        if (!sctrl.cubes[msg.blockid].inuse)
        {
            Debug.LogWarning("Unable to find block " + msg.blockid + " for ship:" + msg.shipid + " [N1065]");
            return;
        }
        if (sctrl.cubes[msg.blockid].cubectrl == null)
        {
            Debug.LogWarning("Unable to sync comp state for block " + msg.blockid + " for ship:" + msg.shipid + " " + sctrl.shipclass + " [N1067]");
            return;
        }
        sctrl.cubes[msg.blockid].cubectrl.cmd(CMD.SYNCSTATE, msg.state, msg.state2, false);
    }

    /// <summary>
    /// Host-only: spawns a ship a client asked for, with all parameters taken from the request.
    /// </summary>
    void processmsg50serv(Msg_50_SpawnShipReq msg)
    {
        gamectrl.spawnship(msg.shipclass, msg.faction, msg.ai, msg.crew, msg.name, msg.pos, msg.rot, msg.center, msg.loot, msg.despawnable);
    }

    /// <summary>
    /// Client: toggles creative mode. Disabling also hides debug, re-checks targeting, removes
    /// creative items and resets magboots 9 to 30.
    /// </summary>
    void processmsg51cl(Msg_51_Togglecreative msg)
    {
        if (msg.enable)
        {
            gamectrl.univ.clientcreative = true;
            plctrl.popuptext("Creative enabled.");
        }
        else
        {
            gamectrl.univ.clientcreative = false;
            plctrl.popuptext("Creative disabled.");
            plctrl.showdebug = false;
            canvctrl.targettingset("check");
            plctrl.removecreativeitems();
            if (plctrl.magboots == 9)
                plctrl.setmagboots(30);
        }
    }

    /// <summary>
    /// Client: if this player's name starts with the given text, ignoring case, moves them to the
    /// host body's position in slot 0 and lets the player controller find a new parent.
    /// </summary>
    void processmsg52cl(Msg_52_Bring msg)
    {
        if (datactrl.playerinfo.name.ToLower().StartsWith(msg.name.ToLower()))
        {
            plctrl.transf.position = mpplayers[0].transf.position;
            gamectrl.grandparentcontrol();
            plctrl.transf.position = mpplayers[0].transf.position; //hack to counter a bug that doesn't set pos properly from the beginning
            plctrl.searchforparent();
        }
    }

    /// <summary>
    /// Only ends the game when past stage 2, showing the host's message.
    /// </summary>
    void processmsg53cl(Msg_53_Disconnect msg)
    {
        if(gamestage > 2)
        {
            gamectrl.Stopgame();
            refs.menu.notification.text = msg.message;
        }
    }

    /// <summary>
    /// Applies a planned ship design and reloads it in the PDA designer.
    /// </summary>
    void processmsg54(Msg_54_UpdatePlannedDesign msg)
    {
        if (!gamectrl.ships.ContainsKey(msg.shipid))
        {
            Debug.LogWarning("Ship for planned design does not exist:" + msg.shipid + "[N1869]");
            return;
        }
        gamectrl.ships[msg.shipid].setplanneddesign(msg.planneddesign);
        pdactrl.designer_loadplanned_frommp();
    }

    /// <summary>
    /// Host-only: stores items into or fetches items from a ship for a client and answers with
    /// Msg_56. For "store", the two returned arrays are the stored and the remaining items.
    /// </summary>
    void processmsg55serv(Msg_55_InvTask msg, int conid)
    {
        if (!gamectrl.ships.ContainsKey(msg.shipid))
        {
            Debug.LogWarning("No ship for inventory fetching:" + msg.shipid + " [N1877]");
            return;
        }
        SHIP_Control sctrl = gamectrl.ships[msg.shipid];
        if (msg.action == "store")
        {
            Item[][] k = sctrl.storeitems(PLAYER_Control.deserializeitems(msg.inv, msg.invlength, "[N1880]"));
            Msg_56_InvTaskResponse rsp = new Msg_56_InvTaskResponse
            {
                action = "store",
                stored = PLAYER_Control.serializeitems(k[0]),
                storedlen = k[0].Length,
                remaining = PLAYER_Control.serializeitems(k[1]),
                reminianglen = k[1].Length
            };
            sendtoclient(rsp, true, conid);
        }
        else if (msg.action == "fetch")
        {
            // A null result means the fetch failed; the reply then has length 0 and result false.
            Item[] i = sctrl.fetchitems(PLAYER_Control.deserializeitems(msg.inv, "[N1880]"), msg.allowpartial);
            Msg_56_InvTaskResponse rsp = new Msg_56_InvTaskResponse
            {
                action = "fetch",
                inv = PLAYER_Control.serializeitems(i),
                invlength = i == null ? 0 : i.Length,
                postfetchaction = msg.postfetchaction,
                result = i != null,
            };
            sendtoclient(rsp, true, conid);
        }
        else Debug.LogWarning("Unknown Inventory action: " + msg.action + "[N1895]");
    }

    /// <summary>
    /// Client: hands a store or fetch answer back to the player controller.
    /// </summary>
    void processmsg56cl(Msg_56_InvTaskResponse msg)
    {
        if (msg.action == "store")
        {
            plctrl.onItemStoredResult(PLAYER_Control.deserializeitems(msg.stored, msg.storedlen - 1, "[N1892.1]"), PLAYER_Control.deserializeitems(msg.remaining, msg.reminianglen - 1, "[N1892.2]"));//the lists without an inventory's slot 0
        }
        else if (msg.action == "fetch")
        {
            plctrl.onItemFetchedResult(PLAYER_Control.deserializeitems(msg.inv, msg.invlength, "[N1892.2]"), msg.result, msg.postfetchaction);
        }
        else Debug.LogWarning("Unknown Inventory action: " + msg.action + "[N1903]");

    }

    /// <summary>
    /// Changes a breach's amount on a ship.
    /// </summary>
    void processmsg57(Msg_57_EditBreach msg)
    {
        if (!gamectrl.ships.ContainsKey(msg.shipid))
        {
            Debug.LogWarning("Received breach editing for a ship that doesn't exist, shipid: " + msg.shipid);
            return;
        }
        gamectrl.ships[msg.shipid].editbreach(msg.breachid, msg.amount, false);
    }

    /// <summary>
    /// Client: spawns a breach on a ship at the given local point and normal.
    /// </summary>
    void processmsg58cl(Msg_58_SpawnBreach msg)
    {
        if (!gamectrl.ships.ContainsKey(msg.shipid))
        {
            Debug.LogWarning("Received breach spawn for a ship that doesn't exist, shipid: " + msg.shipid);
            return;
        }
        gamectrl.ships[msg.shipid].spawnbreach(msg.breachid, msg.type, msg.amount, new Vector3(msg.x, msg.y, msg.z), msg.normal);
    }

    /// <summary>
    /// Only logs; the received value is not applied.
    /// </summary>
    void processmsg59(Msg_59_Updatehullhp msg)
    {
        if (!gamectrl.ships.ContainsKey(msg.shipid))
        {
            Debug.LogWarning("Received ship hp editing for a ship that doesn't exist, shipid: " + msg.shipid);
            return;
        }
        Debug.LogWarning("Repair ship hull is deprecated since shils have no more hp!!!!");
    }

    /// <summary>
    /// Stores a block's text, overwriting any previous text, then tells the block to refresh it; an
    /// exception is logged along with the message as JSON.
    /// </summary>
    void processmsg60(Msg_60_SyncBlockText msg)
    {
        if (!gamectrl.ships.ContainsKey(msg.shipid))
        {
            Debug.LogWarning("Received block text for a ship that doesn't exist, shipid: " + msg.shipid);
            return;
        }
        SHIP_Control sctrl = gamectrl.ships[msg.shipid];
        sctrl.storestring.AddOrOverwrite(msg.blockid, msg.text);
        try
        {
            sctrl.cubes[msg.blockid].cubectrl.cmd(CMD.UPDATE_TXT, 0, 0, false);
        }
        catch (Exception ex)
        {
            Debug.LogError(ex.Message + " process60 " + JsonUtility.ToJson(msg));
        }
    }

    /// <summary>
    /// Picks up a vehicle by id, with false passed to pickupvehicle.
    /// </summary>
    void processmsg61(Msg_61_PickupVehicle msg)
    {
        gamectrl.pickupvehicle(msg.id, false);
    }

    /// <summary>
    /// Removes a vehicle by id; the client decoder routes MSG.UPDATEVEHICLESTATS here.
    /// </summary>
    void processmsgcl62(Msg_62_RemoveVehicle msg)
    {
        gamectrl.removevehicle(msg.id);
    }
    #endregion messagedecoding

    #region must-overrides
    /// <summary>
    /// Sends through the client adapter; the bool overload's second argument is ignored.
    /// </summary>
    public void sendtoserver(NetMsg msg)
    {
        sendtoserver(msg, false);
    }

    public void sendtoserver(NetMsg msg, bool unused)
    {
        // Before stage 4 only messages with msgtype 1 get through, which lets the join request out
        // while the client is still connecting.
        if (gamestage < 4 && msg.msgtype != 1) return;
        
        netclient.send(msg);
    }

    /// <summary>
    /// Client-side receive path. Packets other than the join reply that arrive before the sandbox
    /// stage are copied and retried later. Otherwise the framing bytes are rewritten to JSON and
    /// the action byte selects a handler. The sender's connection id comes from the CONID byte the
    /// host stamped in.
    /// </summary>
    public void decodemessageclient(byte[] data, int length, int resendcounter)
    {
        // Read before the framing bytes are overwritten.
        int conid = data[(int)MSG_byte.CONID];
        byte action = data[(int)MSG_byte.ACTION];

        msgcounts[action]++;
        // Early packets are retried every 0.5 s: counters 0 to 3 each schedule another try, and
        // one arriving with 4 is dropped, so a packet gets four retries over about two seconds.
        if(gamestage < GameStage.Sandbox && action != (int)MSG.JOINREPLY)
        {
            if(resendcounter > 3)
            {
                Debug.LogWarning("Received msg " + action + " but not joined yet.");
                return;
            }
            // The bytes are copied so the delayed retry does not depend on the original buffer.
            byte[] newmsg = new byte[length];
            Array.Copy(data, 0, newmsg, 0, length);
            StartCoroutine(rereceivemessage(newmsg, length, resendcounter+1));
            return;
        }

        // Only warns; dispatch continues with the packet as it is.
        if (length < 4) Debug.LogWarning("Received message of length<3, msg type:" + action);
        // Same in-place JSON framing as the server decoder; clients do not relay, so the action
        // byte is not restored.
        data[(int)MSG_byte.ACTION] = 123;//{
        data[(int)MSG_byte.ACTION1] = 34;//"
        data[length-1] = 125;//}

        if (action == (int)MSG.POS)
        {
            processmsg0(deserialize<Msg_0_Plpos>(data, length), conid);
        }
        else if(action == (int)MSG.JOINREPLY)
        {
            processmsg2cl(deserialize<Msg_2_Joinreply>(data, length));
            Debug.Log("Downloaded universe. UniPacket size: " + (length / 1024) + " KB");
        }
        else if (action == (int)MSG.CONFIRM_RECEIVED)
        {
            processmsg3(deserialize<Msg_3_ConfirmReceived>(data, length), conid);
        }
        else if (action == (int)MSG.SYNC_SHIELDS)
        {
            processmsg4cl(deserialize<Msg_4_SyncShields>(data, length));
        }
        else if (action == 5)
        {
            processmsg5cl(deserialize<Msg_5_FixDesync>(data, length));
        }
        else if(action == 6)
        {
            processmsg6cl(deserialize<Msg_6_SyncPlStats>(data, length));
        }
        else if (action == (int)MSG.KICKORBAN)
        {
            processmsg7cl(deserialize<Msg_7_Command>(data, length));
        }
        else if (action == (int)MSG.PLAYERCONNECTIONSTATE)
        {
            processmsg8cl(deserialize<Msg_8_Connectedplayer>(data, length));
        }
        else if (action == (int)MSG.SYNC_PLSTATS)
        {
            processmsg9(deserialize<Msg_9_Updplayerstats>(data, length), conid);
        }
        else if (action == (int)MSG.CHAT)
        {
            processmsg10(deserialize<Msg_10_Chat>(data, length));
        }
        else if (action == (int)MSG.CHAT_PRIVATE)
        {
            processmsg11(deserialize<Msg_11_Chatprivate>(data, length));
        }
        else if (action == (int)MSG.CUBE_SPAWN)
        {
            processmsg12(deserialize<Msg_12_Spawnblock>(data, length));
        }
        else if (action == (int)MSG.PONG)
        {
            processmsg15cl(deserialize<Msg_15_Pong>(data, length));
        }
        else if (action == (int)MSG.SYNC_SHIPPOS)
        {
            processmsg16(deserialize<Msg_16_Updspos>(data, length));
        }
        else if (action == (int)MSG.PRESS_BUTTON)
        {
            processmsg17(deserialize<Msg_17_Sendpress>(data, length));
        }
        else if (action == (int)MSG.ITEM_SPAWN)
        {
            processmsg19(deserialize<Msg_19_Spawnitem>(data, length));
        }
        else if (action == (int)MSG.SPAWN_SHIP)
        {
            processmsg21cl(deserialize<Msg_21_Spawnship>(data, length));
        }
        else if (action == (int)MSG.SYNC_SHIPSTATS)
        {
            processmsg23cl(deserialize<Msg_23_Updshipstats>(data, length));
        }
        else if (action == (int)MSG.SYNC_SHIPDOCKEDINVENTORYS)
        {
            processmsg24(deserialize<Msg_24_Upshipdinv>(data, length));
        }
        else if (action == (int)MSG.PROJ_SPAWN)
        {
            processmsg26(deserialize<Msg_26_Spawnproj>(data, length));
        }
        else if (action == (int)MSG.SYNC_PROJ)
        {
            processmsg27cl(deserialize<Msg_27_Projtakedmg>(data, length));
        }
        else if (action == (int)MSG.UNIVERSE_DATA)
        {
            processmsg29cl(deserialize<Msg_29_UnivDownload>(data, length));
            Debug.Log("Downloaded sector. MFM UniPacket size: " + (length / 1024) + " KB");
        }
        else if (action == (int)MSG.MJUMP)
        {
            processmsg30(deserialize<Msg_30_Shipcmd>(data, length));
        }
        else if (action == (int)MSG.ASTEROID_CHANGE)
        {
            processmsg31(deserialize<Msg_31_ChangeAsteroid>(data, length));
        }
        else if (action == (int)MSG.MISSION_UPDATE)
        {
            processmsg32(deserialize<Msg_32_Updmission>(data, length));
        }
        else if (action == (int)MSG.SYNC_ALL_POS)
        {
            processmsg33(deserialize<Msg_33_Updapos>(data, length), conid);
        }
        else if (action == (int)MSG.PRESS_BUTTON_VEH)
        {
            processmsg34(deserialize<Msg_34_Sendpressveh>(data, length));
        }
        else if (action == (int)MSG.VEHICLE_SPAWN)
        {
            processmsg35(deserialize<Msg_35_Spawnvehicle>(data, length));
        }
        else if (action == (int)MSG.SYNC_VEHPOS)
        {
            processmsg36(deserialize<Msg_36_Updvpos>(data, length));
        }
        else if (action == (int)MSG.BUIlD)
        {
            processmsg37(deserialize<Msg_37_Editcube>(data, length));
        }
        else if (action == (int)MSG.WAVE)
        {
            processmsg38(deserialize<Msg_38_Wave>(data, length), conid);
        }
        else if (action == (int)MSG.LOCK)
        {
            processmsg39(deserialize<Msg_39_LockEntity>(data, length));
        }
        else if (action == (int)MSG.UPD_VEHIINV)
        {
            processmsg40(deserialize<Msg_40_Upvehidinv>(data, length));
        }
        else if(action == (int)MSG.SYNC_WAVEINTERVAL)
        {
            processmsg41cl(deserialize<Msg_41_Syncwaveinterval>(data, length));
        }
        else if (action == (int)MSG.UPDATE_HULL)
        {
            processmsg42(deserialize<Msg_42_UpdateHull>(data, length));
        }
        else if (action == (int)MSG.SYNC_MARKER)
        {
            processmsg43(deserialize<Msg_43_SyncMarker>(data, length));
        }
        else if (action == (int)MSG.COMPCMD)
        {
            processmsg44(deserialize<Msg_44_Compcmd>(data, length));
        }
        else if (action == (int)MSG.DESTROYSHIP)
        {
            processmsg45(deserialize<Msg_45_Destroyship>(data, length));
        }
        else if (action == (int)MSG.LOSEREP)
        {
            processmsg46(deserialize<Msg_46_LoseRep>(data, length));
        }
        else if (action == (int)MSG.INTERACTVFX)
        {
            processmsg47(deserialize<Msg_47_TriggerInteractVfx>(data, length));
        }
        else if (action == (int)MSG.AIMTURRET)
        {
            processmsg48(deserialize<Msg_48_AimTurret>(data, length));
        }
        else if (action == (int)MSG.FIXDESYNC)
        {
            processmsg49(deserialize<Msg_49_SyncCompState>(data, length));
        }
        else if (action == (int)MSG.CREATIVE)
        {
            processmsg51cl(deserialize<Msg_51_Togglecreative>(data, length));
        }
        else if(action == (int)MSG.BRING)
        {
            processmsg52cl(deserialize<Msg_52_Bring>(data, length));
        }
        else if (action == (int)MSG.DISCONNECT)
        {
            processmsg53cl(deserialize<Msg_53_Disconnect>(data, length));
        }
        else if (action == (int)MSG.UPDATEPLANNED)
        {
            processmsg54(deserialize<Msg_54_UpdatePlannedDesign>(data, length));
        }
        else if (action == (int)MSG.TASKINV_RESPONSE)
        {
            processmsg56cl(deserialize<Msg_56_InvTaskResponse>(data, length));
        }
        else if (action == (int)MSG.CHANGE_BREACH)
        {
            processmsg57(deserialize<Msg_57_EditBreach>(data, length));
        }
        else if (action == (int)MSG.SPAWN_BREACH)
        {
            processmsg58cl(deserialize<Msg_58_SpawnBreach>(data, length));
        }
        else if (action == (int)MSG.UPDATE_SHIPHPMAX)
        {
            processmsg59(deserialize<Msg_59_Updatehullhp>(data, length));
        }
        else if (action == (int)MSG.UPDATE_BLOCK_TEXT)
        {
            processmsg60(deserialize<Msg_60_SyncBlockText>(data, length));
        }
        else if (action == (int)MSG.PICKUP)
        {
            processmsg61(deserialize<Msg_61_PickupVehicle>(data, length));
        }
        else if (action == (int)MSG.UPDATEVEHICLESTATS)
        {
            processmsgcl62(deserialize<Msg_62_RemoveVehicle>(data, length));
        }
        else
        {
            Debug.LogWarning("Unknown event. " + action);
        }
    }

    /// <summary>
    /// Waits half a second, then feeds the copied packet back through decodemessageclient with the
    /// raised counter.
    /// </summary>
    IEnumerator rereceivemessage(byte[] data, int len, int resendcounter)
    {
        yield return new WaitForSeconds(0.5f);

        decodemessageclient(data, len, resendcounter);
    }

    /// <summary>
    /// Sends to everyone else: the host broadcasts to all clients, a client sends to the host.
    /// </summary>
    public void sendtorest(NetMsg msg)
    {
        if (isserver)
        {
            sendtoclients(msg, true);
        }
        else sendtoserver(msg, true);
    }
    #endregion messageprocessing

    #region Client
    /// <summary>
    /// Starts a client connection: picks the adapter for the provider, resets the labels and asks
    /// the adapter to connect. The join request follows in onconnectedtoserver once the adapter
    /// reports the connection.
    /// </summary>
    public void StartClient(string conip, int conport, NetProvider nettype)
    {
        if (nettype == NetProvider.PHOTON)
        {
            netclient = photonclient;
            selectednetrworktype = "PHOTON";
        }
        if (nettype == NetProvider.STEAM)
        {
            netclient = steamclient;
            selectednetrworktype = "STEAM";
        }

        // Stage 2 keeps ordinary sends blocked until the join request has gone out and the stage
        // moves to 4.
        gamestage = 2;
        isserver = false;
        ismultiplayer = true;
        StartCoroutine(pingcalc());
        gamectrl.audiomanager("startgame");
        refs.menu.fpsip.text = "CONECTING";
        refs.menu.fpsping.text = "";
        refs.menu.notification.text += "\nConnecting to server...";

        netclient.Connect(conip, conport);
    }

    /// <summary>
    /// Disconnects and resets to the menu: destroys all remote bodies, empties the pool and clears
    /// the labels. Also used when a join is rejected.
    /// </summary>
    public void StopClient()
    {
        if (netclient != null) netclient.Disconnect();
        netclient = null;
        gamestage = GameStage.Menu;
        isserver = false;

        for (int i = 0; i < mpplayers.Length; i++)
            mpplayers[i].destroy();
        mpplayers = new MPPlayer[0];
        refs.menu.fpsping.text = "";
        refs.menu.fpsip.text = "";
        selectednetrworktype = "NONE";
        canvctrl.updateplayerlist(true);
    }

    /// <summary>
    /// Called by the adapter when connected; sends the join request with player info, the locally
    /// entered password, the editor flag and the game version, then moves to stage 4 to wait for
    /// the reply.
    /// </summary>
    void onconnectedtoserver(int err)
    {
        refs.menu.notification.text += "\nConnected\nDownloading data....";
        //send joinrequest
        Msg_1_Joinrequest join = new Msg_1_Joinrequest
        {
            playerinfo = datactrl.playerinfo,
            password = canvctrl.localpassword,
            iseditor = Application.isEditor,
            clientversion = gamectrl.version
        };
        // Sent while the stage is still 2, so it depends on the msgtype 1 exception in
        // sendtoserver.
        sendtoserver(join, true);

        Debug.Log("CONNECTED TO SERVER: " + (err==0 ? "OK" : "ERROR:" + err) + ", sending Msg_1_JoinRequest...");
        refs.menu.fpsip.text = selectednetrworktype + " CLIENT";
        gamestage = 4;//join sent, waiting for response
    }

    /// <summary>
    /// Logs the disconnect and passes "exit" to the player controller; only codes 6 and 100 set a
    /// menu notification.
    /// </summary>
    void ondisconnectedfromserver(int errorcode)
    {
        Debug.Log("DISCONNECTED FROM SERVER: "+ (errorcode > 0 ? "Error:" + errorcode : "OK"));
        plctrl.keyupdate("exit");
        if (errorcode == 6) refs.menu.notification.text = "Connection lost.";
        if (errorcode == 100) refs.menu.notification.text = "Disconnected.";
    }
    #endregion

}
