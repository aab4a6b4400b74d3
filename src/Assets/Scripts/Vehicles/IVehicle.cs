using UnityEngine;

/**Every vehicle (VEHICLE_Control rover, VEHI_Escapepod, VEHI_Fighter), kept in GAME_Control.vehicles by vehicleid**/
public interface IVehicle
{
    Transform transf { get; }
    Transform rbtransf { get; }
    Transform planet { get; }
    GameObject gameobject { get; }
    int vehicletype { get; }
    int ele { get; }
    int maxele { get; }
    int atmo { get; }
    int maxatmo { get; }
    int vehicleid { get; }
    int dockedid { get; }
    //position and rotation received from the network, applied when updpos is set
    Vec3 targetpos { get; set; }
    Vec3 targetrot { get; set; }
    bool updpos { get; set; }
    int drivenbyplayerid { get; }

    void init(NETWORK_Control _netctrl, GAME_Control _gamectrl, Data_Vehicle c, DATA_Control _datactrl, PLAYER_Control _plctrl, GameObject[] _gameslist);
    string checklevelofdetail(Vector3 playerpos);
    Msg_36_Updvpos networkupdate();
    Data_Vehicle savevehicle();
    void destroyvehicle(bool explosionvfx);
    void onvolumechange();
    void takedamage(int type);
    void setinventory(int invindex, string inv);
    Item[] getinventory(int invindex);
    int getsuito2(int index);
    Vector3 getseatpos(int seatblocktype);
    Quaternion getseatrot(int seatblocktype);
    bool canseat(int seattype);
    void move(int keyw, int keyd, int keysp, float keymx, float keymy, float keymz, bool keysh, bool keym0);
    int isposinside(Vector3 pos);
    void componentsend(int button, int type, int state, int amount, bool request);
}
