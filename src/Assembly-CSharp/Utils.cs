using System;

public static partial class Utils {
  // timestamp in microseconds
  public static long now { get { return DateTime.UtcNow.Ticks / 10; } }
  // milliseconds since a timestamp of now
  public static float elapsed(long stamp) { return (now - stamp) * 0.001f; }
}
