// Callback types of the network adapters, the reliable layer and the game's timers.
public delegate void voidDelegate();
public delegate void intDelegate(int value);
public delegate void byteArrIntIntDelegate(byte[] msg, int length, int conid);
public delegate void stringIntDelegate(string reason, int conid);
public delegate void intStringDelegate(int conid, string reason);
public delegate void intBoolDelegate(int playerid, bool ismaster);
