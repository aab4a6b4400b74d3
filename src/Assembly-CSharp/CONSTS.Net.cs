// Per message type (index = type byte): whether it travels through the reliable layer (the same as each Msg_ class's
// reliable flag), and what the server does with a client's message after processing it:
// 0 keep, 1 pass to all clients, 2 pass to all clients but the sender, 9 not set (logs a warning).
public static partial class CONSTS {
  public static readonly bool[] reliablemsgindexes = table(false, new int[] {
    1, 2, 4, 5, 7, 8, 9, 10, 11, 12, 13, 17, 18, 19, 21, 22, 23, 24, 25, 26, 27, 28, 29, 30, 31, 32, 34, 35, 37,
    39, 40, 41, 42, 43, 44, 45, 46, 47, 48, 49, 50, 51, 52, 53, 54, 55, 56, 57, 58, 59, 60, 61, 62 }, true);

  public static readonly int[] propagatemsgindexes = table(9, new int[] {
  //0  1  2  3  4  5  6  7  8  9
    2, 0, 0, 0, 0, 0, 0, 0, 0, 2,
    2, 2, 1, 0, 0, 0, 2, 1, 0, 0,
    0, 0, 0, 0, 2, 0, 0, 0, 0, 0,
    0, 0, 1, 2, 1, 0, 2, 1, 2, 2,
    2, 0, 2, 2, 1, 2, 1, 2, 2, 1,
    0, 0, 0, 0, 2, 0, 0, 2, 0, 0,
    1, 1, 0 });

  static bool[] table(bool unset, int[] types, bool value) {
    bool[] t = new bool[256];
    for (int i = 0; i < t.Length; i++) t[i] = unset;
    foreach (int type in types) t[type] = value;
    return t;
  }
  static int[] table(int unset, int[] values) {
    int[] t = new int[256];
    for (int i = 0; i < t.Length; i++) t[i] = i < values.Length ? values[i] : unset;
    return t;
  }
}
