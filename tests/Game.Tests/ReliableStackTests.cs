using System.Collections.Generic;
using System.Linq;
using Xunit;

public class ReliableStackTests
{
    static byte[] msg(byte type, byte payload) => new byte[] { type, payload, 0 };

    [Fact]
    public void ReceiverDeliversInOrderAcrossAGap()
    {
        var got = new List<byte>();
        var rec = new ReliableStackReceive((m, len, con) => got.Add(m[1]), (r, con) => Assert.Fail(r), 1);
        var sent = new List<byte[]>();
        var snd = new ReliableStackSend((r, con) => Assert.Fail(r), (m, len, con) => { }, 1);
        for (byte i = 0; i < 3; i++) { byte[] m = msg(40, (byte)(10 + i)); snd.enquee(m, m.Length); m[2] = i; sent.Add(m); }

        rec.Received(sent[1], 3);
        rec.Received(sent[2], 3);
        Assert.Empty(got);
        Assert.False(rec.canprocessonspot());
        rec.Received(sent[0], 3);
        Assert.Equal(new byte[] { 10, 11, 12 }, got);
        Assert.True(rec.canprocessonspot());
    }

    [Fact]
    public void ReceiverDeliversEachMessageOnceOverTheIndexWrap()
    {
        var got = new List<int>();
        var rec = new ReliableStackReceive((m, len, con) => got.Add(m[1] + 256 * m[2]), (r, con) => Assert.Fail(r), 1);
        var order = new List<int>();
        for (int n = 0; n < 600; n++) order.Add(n);
        order.RemoveAll(n => n == 253 || n == 254);// across the wrap: 255 and the next lap's first come before them
        order.InsertRange(order.IndexOf(256) + 1, new[] { 253, 254 });
        order.Remove(302);// a lap later, one comes two ahead
        order.Insert(order.IndexOf(300), 302);
        foreach (int n in order) rec.Received(new byte[] { 40, (byte)n, (byte)(n / 256), (byte)n }, 4);
        Assert.Equal(Enumerable.Range(0, 600), got);
    }

    [Fact]
    public void SenderResendsAfterTimeoutThenDisconnects()
    {
        var resent = new List<int>();
        string reason = null;
        var snd = new ReliableStackSend((r, con) => reason = r + "@" + con, (m, len, con) => resent.Add(m[len - 1]), 7);
        byte[] a = msg(40, 1), b = msg(40, 2);
        snd.enquee(a, a.Length);
        snd.enquee(b, b.Length);
        snd.confirm(0);
        Assert.Equal(1, snd.getnetwindowsize());

        float start = UnityEngine.Time.realtimeSinceStartup;
        snd.update();
        Assert.Empty(resent);
        int tries = 0;
        while (reason == null && tries++ < 20)
        {
            System.Threading.Thread.Sleep(2100);
            snd.update();
            if (reason == null) Assert.Equal(tries, resent.Count);
        }
        Assert.All(resent, i => Assert.Equal(1, i));
        Assert.Equal(4, resent.Count);
        Assert.Equal("TIMEOUT on msg:40@7", reason);
        Assert.False(snd.enquee(a, a.Length));
    }
}
