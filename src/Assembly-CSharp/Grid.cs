using System;

// A ship's resource grid at run time: generation, consumption, storage and time to fill (>0) or empty (<0).
// The change events fire when the ship triggers them after a power tick or a sync.
public class Grid {
  public Data_Grid gridinfo;
  public long gen;
  public long cons;
  public long stored;
  public long maxstore;
  public long filltime;
  public long tempconsume; // consumed until the next tick
  public bool on;

  public Action<bool> onToggled;
  public Action<long, long> onGenConsChanged;
  public Action<long, long> onStoredChanged;
  public Action<float> onChangedProc; // stored / maxstore
  public Action<long> onFillChanged;

  public Grid(Data_Grid _gridinfo) { gridinfo = _gridinfo; }

  public void triggerToggle() { onToggled?.Invoke(on); }
  public void triggerGenCons() { onGenConsChanged?.Invoke(gen, cons); }
  public void triggerStored() { onStoredChanged?.Invoke(stored, maxstore); }
  public void triggerChangedProc() { onChangedProc?.Invoke(maxstore > 0 ? (float)stored / maxstore : 0f); }
  public void triggerFill() { onFillChanged?.Invoke(filltime); }
  public void triggerAll() {
    triggerToggle();
    triggerGenCons();
    triggerStored();
    triggerChangedProc();
    triggerFill();
  }
}
