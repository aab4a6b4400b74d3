// The contract every network message implements: its type byte and whether it travels reliably.
public interface NetMsg {
  byte msgtype { get; }
  bool isreliable { get; }
}
