using System;
using System.Globalization;
using UnityEngine;

public static partial class Utils {
  // timestamp in microseconds
  public static long now { get { return DateTime.UtcNow.Ticks / 10; } }
  // milliseconds since a timestamp of now
  public static float elapsed(long stamp) { return (now - stamp) * 0.001f; }

  // 1234567 -> "1.23M"
  public static string formatvalueunitcompress(long value) {
    string[] prefixes = { "", "k", "M", "G", "T", "P" };
    double v = value;
    int p = 0;
    while (Math.Abs(v) >= 1000 && p < prefixes.Length - 1) { v /= 1000; p++; }
    return (p == 0 ? value.ToString(CultureInfo.InvariantCulture) : v.ToString(Math.Abs(v) < 10 ? "0.##" : Math.Abs(v) < 100 ? "0.#" : "0", CultureInfo.InvariantCulture)) + prefixes[p];
  }
  // value with the grid's measurement unit
  public static string formatvalue(long value, string unit) { return formatvalueunitcompress(value) + unit; }
  public static string formatpower(long value) { return formatvalue(value, "W"); }
  public static string formatliquid(long value) { return formatvalue(value, "L"); }

  // metres -> "850m", "12.4km"
  public static string disttostring(double meters) {
    if (Math.Abs(meters) < 1000) return Math.Round(meters).ToString(CultureInfo.InvariantCulture) + "m";
    return (meters / 1000).ToString(Math.Abs(meters) < 100000 ? "0.0" : "0", CultureInfo.InvariantCulture) + "km";
  }
  public static string formatspeed(double metrespersecond) { return disttostring(metrespersecond) + "/s"; }

  // seconds -> "2h 05m", "4m 09s", "17s"
  public static string formattime(double seconds) {
    long s = (long)Math.Round(Math.Abs(seconds));
    string sign = seconds < 0 ? "-" : "";
    if (s >= 86400) return sign + s / 86400 + "d " + (s % 86400 / 3600).ToString("00") + "h";
    if (s >= 3600) return sign + s / 3600 + "h " + (s % 3600 / 60).ToString("00") + "m";
    if (s >= 60) return sign + s / 60 + "m " + (s % 60).ToString("00") + "s";
    return sign + s + "s";
  }
  // seconds -> "1:02:05", "4:09"
  public static string timetostring(double seconds) {
    long s = (long)Math.Round(Math.Abs(seconds));
    string sign = seconds < 0 ? "-" : "";
    if (s >= 3600) return sign + s / 3600 + ":" + (s % 3600 / 60).ToString("00") + ":" + (s % 60).ToString("00");
    return sign + s / 60 + ":" + (s % 60).ToString("00");
  }
  // time to fill (>0) or deplete (<0) a grid, "-" when steady
  public static string formatttl(int ttl) {
    if (ttl == 0) return "-";
    return (ttl > 0 ? "+" : "-") + formattime(Math.Abs((long)ttl));
  }

  // "px;py;pz;rx;ry;rz;sx;sy;sz;" -> local position, euler angles and scale of the object
  public static void positionobj(Transform transf, string data) {
    string[] p = data.Split(';');
    float[] f = new float[9];
    for (int i = 0; i < f.Length; i++) f[i] = float.Parse(p[i], NumberStyles.Float, CultureInfo.InvariantCulture);
    transf.localPosition = new Vector3(f[0], f[1], f[2]);
    transf.localEulerAngles = new Vector3(f[3], f[4], f[5]);
    transf.localScale = new Vector3(f[6], f[7], f[8]);
  }
}
