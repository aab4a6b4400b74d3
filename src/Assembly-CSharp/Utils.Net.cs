using System.Text;
using UnityEngine;

public static partial class Utils {
  // A message on the wire is its JSON with the type byte in place of the opening '{', the sender's connection id in place
  // of the first '"' (0 = the host; the server puts in a client's id when it passes the message on) and, for a reliable
  // message, its index in the reliable layer in place of the closing '}'. NETWORK_Control's decoders put the three back.
  public static byte[] serializeNetMsg(NetMsg msg, bool fromserver) {
    byte[] data = Encoding.UTF8.GetBytes(JsonUtility.ToJson(msg));
    data[(int)MSG_byte.ACTION] = msg.msgtype;
    data[(int)MSG_byte.CONID] = (byte)(fromserver ? 0 : 255);
    return data;
  }
}
