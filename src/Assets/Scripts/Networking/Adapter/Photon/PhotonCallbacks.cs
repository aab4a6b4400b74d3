/*
 * Bridges Photon PUN callbacks to static delegate lists that the client and server adapters fill
 * through setcallbacks, so one scene component serves whichever adapter is in use. It also keeps
 * up the link to the Photon cloud. init starts the first connection, and disconnects or failed
 * connects schedule a delayed reconnect to the region chosen last. changeregion only swaps the
 * region and drops the connection, leaving that reconnect path to join the new region.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PhotonCallbacks : Photon.PunBehaviour
{
    /// <summary>
    /// Gates every scheduled reconnect; while false, a disconnect leaves the client offline.
    /// </summary>
    public static bool canreconnect = true;
    static intDelegate onPlayerConnected;
    static intBoolDelegate onPlayerDisconnected;
    static voidDelegate onConnectedToMaster;
    static voidDelegate onDisConnectedFromMaster;
    static voidDelegate onJoinedRoom;

 
    /// <summary>
    /// changeregion indexes into this twelve-entry table, so its argument must run from 0 to 11.
    /// </summary>
    static CloudRegionCode[] regions = { CloudRegionCode.eu, CloudRegionCode.us, 
        CloudRegionCode.usw, CloudRegionCode.sa, CloudRegionCode.kr, CloudRegionCode.jp, CloudRegionCode.cae, CloudRegionCode.asia, CloudRegionCode.au, CloudRegionCode.@in, CloudRegionCode.ru, CloudRegionCode.rue };

    static CloudRegionCode currentregion = CloudRegionCode.eu;
    
    public static void changeregion(int region) {
        currentregion = regions[region];
        if (PhotonNetwork.connectedAndReady) {
            PhotonNetwork.Disconnect();
        }
    }

    public static void exit() {
        if (PhotonNetwork.connectedAndReady) {
            PhotonNetwork.Disconnect();
        }
    }

    public void init() {        
        StartCoroutine(reconnect(0));                
    }

    /// <summary>
    /// Handlers are appended with +=, so a second call, for example from a second adapter, makes
    /// each event fire every handler added so far.
    /// </summary>
    public static void setcallbacks(intDelegate _onPlayerConnected, intBoolDelegate _onPlayerDisconnected, voidDelegate _onConnectedToMaster, voidDelegate _onJoinedRoom) {        
        onPlayerConnected += _onPlayerConnected;        
        onPlayerDisconnected += _onPlayerDisconnected;        
        onConnectedToMaster += _onConnectedToMaster;
        onJoinedRoom += _onJoinedRoom;
    }

    public static void setcallbacks( voidDelegate _onConnectedToMaster, voidDelegate _onDisConnectedFromMaster) {        
        onConnectedToMaster += _onConnectedToMaster;
        onDisConnectedFromMaster += _onDisConnectedFromMaster;
    }

    public override void OnPhotonPlayerConnected(PhotonPlayer pl) {        
        onPlayerConnected(pl.ID);
    }
    public override void OnPhotonPlayerDisconnected(PhotonPlayer pl) {        
        // The flag is true only for actor ID 1, which the client adapter reads as its host
        // leaving.
        onPlayerDisconnected?.Invoke(pl.ID, (pl.ID == 1));
    }

    /// <summary>
    /// Joining the lobby, not reaching the master server, is what fires the connected handlers.
    /// </summary>
    public override void OnJoinedLobby() {
        onConnectedToMaster?.Invoke();
    }

    public override void OnJoinedRoom() {
        onJoinedRoom?.Invoke();
    }
    public override void OnPhotonMaxCccuReached() {
        onDisConnectedFromMaster?.Invoke();
    }
    public override void OnDisconnectedFromPhoton() {
        onDisConnectedFromMaster?.Invoke();
        StartCoroutine(reconnect(2));
    }

    public override void OnConnectionFail(DisconnectCause cause) {
        onDisConnectedFromMaster?.Invoke();       
    }

    public override void OnFailedToConnectToPhoton(DisconnectCause cause) {
        onDisConnectedFromMaster?.Invoke();
        StartCoroutine(reconnect(2));
    }

    public override void OnLeftLobby() {
        onDisConnectedFromMaster?.Invoke();
        StartCoroutine(reconnect(1));
    }

   

    /// <summary>
    /// Waits the given seconds, then connects to currentregion only if allowed and neither
    /// connected nor connecting, so a coroutine that fires while another attempt is under way does
    /// nothing.
    /// </summary>
    IEnumerator reconnect(float time) {
        yield return new WaitForSeconds(time);
        if (canreconnect && !PhotonNetwork.connected && !PhotonNetwork.connecting) {
            PhotonNetwork.ConnectToRegion(currentregion,"Adrorium");

        }
    }




}  
