// Traffic counters of a network adapter: bytes and messages sent and received, per second and in total.
internal class SentRecStats {
  int sentbytes, recbytes, sentmsgs, recmsgs;
  int sentbytespersec, recbytespersec, sentmsgspersec, recmsgspersec;
  long totalsent, totalrec;

  public void sent(int len) { sentbytes += len; sentmsgs++; totalsent += len; }
  public void rec(int len) { recbytes += len; recmsgs++; totalrec += len; }

  // closes the current second
  public void calleachsecond() {
    sentbytespersec = sentbytes; recbytespersec = recbytes; sentmsgspersec = sentmsgs; recmsgspersec = recmsgs;
    sentbytes = recbytes = sentmsgs = recmsgs = 0;
  }

  public string getstats() {
    return "SENT: " + (sentbytespersec / 1024f).ToString("0.0") + " KB/s " + sentmsgspersec + " msg/s, total " + (totalsent / 1024) + " KB"
      + "\nREC: " + (recbytespersec / 1024f).ToString("0.0") + " KB/s " + recmsgspersec + " msg/s, total " + (totalrec / 1024) + " KB";
  }
}
