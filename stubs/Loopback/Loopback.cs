// Shared by the Photon and Steamworks stand-ins (compiled into each): the loopback transport that passes the game's
// messages between game processes on this machine. A hub on host:port (environment variables <NAME>_HOST, default
// 127.0.0.1, and <NAME>_PORT) keeps the rooms or lobbies ("groups": a name, data, members numbered from 1) and relays
// data between peers; the first process that finds no hub answering hosts one on a background thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Loopback
{
    internal static class Op
    {
        // peer to hub
        public const byte HELLO = 1, CREATE = 2, JOIN = 3, LEAVE = 4, SETDATA = 5, LIST = 6, WATCH = 7, SEND = 8, KICK = 9;
        // hub to peer
        public const byte WELCOME = 101, ENTERED = 102, JOINED = 103, LEFT = 104, LISTED = 105, DATA = 106, KICKED = 107, GONE = 108;
    }

    internal class GroupInfo
    {
        public string name;
        public int max;
        public Dictionary<string, string> data = new Dictionary<string, string>();
        public List<(ulong peer, int number)> members = new List<(ulong, int)>();
    }

    internal static class Wire
    {
        public static byte[] frame(byte op, Action<BinaryWriter> body)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(0); w.Write(op);
            body?.Invoke(w);
            w.Flush();
            byte[] f = ms.ToArray();
            BitConverter.TryWriteBytes(new Span<byte>(f, 0, 4), f.Length - 4);
            return f;
        }
        // the next frame's body (op first), null at the end of the stream
        public static byte[] read(Stream s)
        {
            byte[] head = new byte[4];
            if (!fill(s, head)) return null;
            byte[] body = new byte[BitConverter.ToInt32(head, 0)];
            return fill(s, body) ? body : null;
        }
        static bool fill(Stream s, byte[] buf)
        {
            for (int got = 0; got < buf.Length;)
            {
                int n = s.Read(buf, got, buf.Length - got);
                if (n <= 0) return false;
                got += n;
            }
            return true;
        }
        public static void writegroup(BinaryWriter w, GroupInfo g, bool withmembers)
        {
            w.Write(g.name); w.Write(g.max); w.Write(g.members.Count);
            w.Write(g.data.Count);
            foreach (var kv in g.data) { w.Write(kv.Key); w.Write(kv.Value); }
            if (withmembers) foreach (var m in g.members) { w.Write(m.peer); w.Write(m.number); }
        }
        public static GroupInfo readgroup(BinaryReader r, bool withmembers)
        {
            var g = new GroupInfo { name = r.ReadString(), max = r.ReadInt32() };
            int count = r.ReadInt32();
            for (int n = r.ReadInt32(); n > 0; n--) g.data[r.ReadString()] = r.ReadString();
            for (int i = 0; i < count; i++) g.members.Add(withmembers ? (r.ReadUInt64(), r.ReadInt32()) : (0UL, 0));
            return g;
        }
    }

    // A peer's connection to the hub. Frames arrive on a reader thread and wait in a queue for the game's thread (poll).
    internal class Link
    {
        public ulong id;
        TcpClient tcp;
        Stream stream;
        readonly ConcurrentQueue<byte[]> inbox = new ConcurrentQueue<byte[]>();
        volatile bool lost;
        public bool alive => !lost;

        // connects to the hub named by the environment (hosting it when none answers) and introduces this peer
        public static Link open(string name, int defaultport, ulong wantedid)
        {
            string host = Environment.GetEnvironmentVariable(name + "_HOST");
            if (string.IsNullOrEmpty(host)) host = "127.0.0.1";
            if (!int.TryParse(Environment.GetEnvironmentVariable(name + "_PORT"), out int port)) port = defaultport;
            IPAddress addr;
            try { addr = IPAddress.TryParse(host, out IPAddress a) ? a : Dns.GetHostAddresses(host)[0]; }
            catch (Exception) { return null; }
            for (int attempt = 0; attempt < 3; attempt++)
            {
                var tcp = new TcpClient(addr.AddressFamily) { NoDelay = true };
                try
                {
                    if (tcp.ConnectAsync(addr, port).Wait(2000))
                    {
                        var link = new Link { tcp = tcp, stream = tcp.GetStream() };
                        if (link.hello(wantedid)) return link;
                    }
                }
                catch (Exception) { }
                tcp.Dispose();
                Hub.host(addr, port);
            }
            return null;
        }

        bool hello(ulong wantedid)
        {
            send(Op.HELLO, w => w.Write(wantedid));
            tcp.ReceiveTimeout = 3000;
            byte[] f = Wire.read(stream);
            if (f == null || f[0] != Op.WELCOME) return false;
            id = BitConverter.ToUInt64(f, 1);
            tcp.ReceiveTimeout = 0;
            var t = new Thread(readloop) { IsBackground = true, Name = "loopback link" };
            t.Start();
            return true;
        }

        void readloop()
        {
            try { for (byte[] f; (f = Wire.read(stream)) != null;) inbox.Enqueue(f); }
            catch (Exception) { }
            lost = true;
        }

        public void send(byte op, Action<BinaryWriter> body)
        {
            byte[] f = Wire.frame(op, body);
            try { lock (stream) stream.Write(f, 0, f.Length); }
            catch (Exception) { lost = true; }
        }

        // the next waiting frame: its op and a reader placed after it
        public bool poll(out byte op, out BinaryReader r)
        {
            op = 0; r = null;
            if (!inbox.TryDequeue(out byte[] f)) return false;
            op = f[0];
            r = new BinaryReader(new MemoryStream(f, 1, f.Length - 1));
            return true;
        }

        public void close()
        {
            lost = true;
            try { tcp.Dispose(); } catch (Exception) { }
        }
    }

    // The hub: groups and relaying, one thread per peer, one lock over its state.
    internal class Hub
    {
        class Peer { public ulong id; public Stream stream; public bool watching; }
        class Group : GroupInfo { public int next = 1; }

        readonly object gate = new object();
        readonly Dictionary<ulong, Peer> peers = new Dictionary<ulong, Peer>();
        readonly List<Group> groups = new List<Group>();
        ulong nextid = 1;
        int nextname = 1;

        // listens on addr:port unless the port is taken
        public static void host(IPAddress addr, int port)
        {
            var listener = new TcpListener(addr, port);
            try { listener.Start(); }
            catch (SocketException) { return; }
            var hub = new Hub();
            var t = new Thread(() =>
            {
                try { for (;;) { TcpClient c = listener.AcceptTcpClient(); c.NoDelay = true; new Thread(() => hub.serve(c)) { IsBackground = true, Name = "loopback hub peer" }.Start(); } }
                catch (Exception) { }
            }) { IsBackground = true, Name = "loopback hub" };
            t.Start();
        }

        void serve(TcpClient c)
        {
            Stream s = c.GetStream();
            Peer p = null;
            try
            {
                for (byte[] f; (f = Wire.read(s)) != null;)
                {
                    var r = new BinaryReader(new MemoryStream(f, 1, f.Length - 1));
                    lock (gate)
                    {
                        if (p == null)
                        {
                            if (f[0] != Op.HELLO) return;
                            ulong want = r.ReadUInt64();
                            if (want == 0 || peers.ContainsKey(want)) { while (peers.ContainsKey(nextid)) nextid++; want = nextid++; }
                            p = new Peer { id = want, stream = s };
                            peers[want] = p;
                            to(p, Op.WELCOME, w => w.Write(p.id));
                        }
                        else handle(p, f[0], r);
                    }
                }
            }
            catch (Exception) { }
            finally
            {
                c.Dispose();
                if (p != null) lock (gate)
                {
                    peers.Remove(p.id);
                    foreach (Group g in groups.ToArray()) leave(g, p.id);
                    foreach (Peer o in peers.Values) to(o, Op.GONE, w => w.Write(p.id));
                }
            }
        }

        void handle(Peer p, byte op, BinaryReader r)
        {
            switch (op)
            {
                case Op.CREATE:
                    {
                        string name = r.ReadString();
                        int max = r.ReadInt32();
                        if (name.Length == 0) { while (find(nextname.ToString()) != null) nextname++; name = (nextname++).ToString(); }
                        if (find(name) != null) { to(p, Op.ENTERED, w => { w.Write(name); w.Write(false); }); break; }
                        var g = new Group { name = name, max = max };
                        for (int n = r.ReadInt32(); n > 0; n--) g.data[r.ReadString()] = r.ReadString();
                        groups.Add(g);
                        enter(g, p);
                        break;
                    }
                case Op.JOIN:
                    {
                        string name = r.ReadString();
                        Group g = find(name);
                        if (g == null || (g.max > 0 && g.members.Count >= g.max) || g.members.Exists(m => m.peer == p.id))
                            to(p, Op.ENTERED, w => { w.Write(name); w.Write(false); });
                        else enter(g, p);
                        break;
                    }
                case Op.LEAVE:
                    {
                        Group g = find(r.ReadString());
                        if (g != null) leave(g, p.id);
                        break;
                    }
                case Op.KICK:
                    {
                        Group g = find(r.ReadString());
                        ulong target = r.ReadUInt64();
                        if (g != null && g.members.Exists(m => m.peer == target))
                        {
                            leave(g, target);
                            if (peers.TryGetValue(target, out Peer t)) to(t, Op.KICKED, w => w.Write(g.name));
                        }
                        break;
                    }
                case Op.SETDATA:
                    {
                        Group g = find(r.ReadString());
                        string key = r.ReadString(), value = r.ReadString();
                        if (g != null) { g.data[key] = value; listchanged(); }
                        break;
                    }
                case Op.LIST: list(p); break;
                case Op.WATCH: p.watching = r.ReadBoolean(); if (p.watching) list(p); break;
                case Op.SEND:
                    {
                        var targets = new ulong[r.ReadInt32()];
                        for (int i = 0; i < targets.Length; i++) targets[i] = r.ReadUInt64();
                        byte[] payload = r.ReadBytes(r.ReadInt32());
                        foreach (ulong t in targets)
                            if (peers.TryGetValue(t, out Peer o)) to(o, Op.DATA, w => { w.Write(p.id); w.Write(payload.Length); w.Write(payload); });
                        break;
                    }
            }
        }

        Group find(string name) => groups.Find(g => g.name == name);

        void enter(Group g, Peer p)
        {
            int number = g.next++;
            foreach (var m in g.members) if (peers.TryGetValue(m.peer, out Peer o)) to(o, Op.JOINED, w => { w.Write(g.name); w.Write(p.id); w.Write(number); });
            g.members.Add((p.id, number));
            to(p, Op.ENTERED, w => { w.Write(g.name); w.Write(true); Wire.writegroup(w, g, true); });
            listchanged();
        }

        void leave(Group g, ulong peer)
        {
            int i = g.members.FindIndex(m => m.peer == peer);
            if (i < 0) return;
            int number = g.members[i].number;
            g.members.RemoveAt(i);
            foreach (var m in g.members) if (peers.TryGetValue(m.peer, out Peer o)) to(o, Op.LEFT, w => { w.Write(g.name); w.Write(peer); w.Write(number); });
            if (g.members.Count == 0) groups.Remove(g);
            listchanged();
        }

        void list(Peer p) => to(p, Op.LISTED, w => { w.Write(groups.Count); foreach (Group g in groups) Wire.writegroup(w, g, false); });
        void listchanged() { foreach (Peer o in peers.Values) if (o.watching) list(o); }

        static void to(Peer p, byte op, Action<BinaryWriter> body)
        {
            byte[] f = Wire.frame(op, body);
            try { lock (p.stream) p.stream.Write(f, 0, f.Length); }
            catch (Exception) { }
        }
    }
}
