using System.Collections.Generic;

public static partial class CONSTS {
  // what DATA_Control.parsevector3 was reading, by its error id
  public static readonly Dictionary<int, string> parseerrornames = new Dictionary<int, string> {
    { 0, "extra collider position" },
    { 1, "block part position" },
    { 2, "block part rotation or scale" },
    { 9, "ghost block position" },
    { 10, "ghost block rotation" },
    { 11, "ghost block scale" },
    { 12, "animation start" },
    { 13, "animation end" },
    { 1727, "box collider size" },
    { 1728, "box collider center" },
    { 1733, "sphere collider center" },
    { 1741, "box collider size (multi)" },
    { 1742, "box collider center (multi)" },
    { 1747, "sphere collider center (multi)" },
  };
}
