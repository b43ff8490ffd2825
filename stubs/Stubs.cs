/*
 * Stand-ins for the game's servers, which this project does not hold. They are not those servers:
 * they do just what the game's own client code needs, so its online play can run on this machine.
 * One console program (GasyStubs.exe, run with Mono) starts all three on loopback (127.0.0.1) and
 * runs until killed; everything is kept in memory and is gone when it stops.
 *  - Relay (UDP 47777; client side: RelayTick/RelayRead/NetOpen in Game.Multiplayer.cs, NetRead in
 *    Game.NetPeers.cs): answers each hello "GRH1" with "GRA1", state byte 4 (1 ok, 3 room full) and
 *    count byte 5 (players in the room), passes each "GC.." datagram on to the other clients of the
 *    same room key, and echoes pings (GCQ1) back as pongs (GCQ + PVP_DROP_PCT).
 *  - Public world host, inside the relay, for the room "v57:" + WORLD_ROOM: sends the role-1 host
 *    state (world time and day, member ids) that NetRead reads, and answers a join (JoinMagic) with
 *    AnsMagic as JoinRead/AnsRead do; a bye or a silent client leaves the member list.
 *  - API (HTTP on API_PORT; client side: Web/WebCall, Profile*, OpenWorldChest/WorldChestMove in
 *    Game.OnlineProfile.cs, VolaPost/VolaPoll in Game.TransportVola.cs): /jeu/profil, /jeu/coffre,
 *    /jeu/vola, /jeu/vola/ok.
 *  - Gift-code store (HTTP on GIFT_PORT; client side: RedeemWork in Game.Purchases.cs, protocol as
 *    the --redeem fake in Program.cs): knows no code, so every code is refused.
 * The game finds them through serveur.txt ("127.0.0.1") and cadeaux.txt ("http://127.0.0.1:47802")
 * beside GasyCity.exe.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace GasyStubs
{
    static class Stubs
    {
        // Same values as the game's: Game.Tables.cs (API_PORT, WORLD_ROOM, WORLD_HOST),
        // Game.RenderWorld.cs (PVP_DROP_PCT), Game.StaticInit.cs (the magic bytes),
        // Game.Multiplayer.cs (47777, room key prefix "v57:").
        const int RELAY_PORT = 47777, API_PORT = 47778, GIFT_PORT = 47802;
        const string WORLD_ROOM = "MONDE";
        const int WORLD_HOST = 1;
        const byte PVP_DROP_PCT = 50;
        static readonly byte[] NetMagic = { (byte)'G', (byte)'C', (byte)'L', PVP_DROP_PCT };
        static readonly byte[] JoinMagic = { (byte)'G', (byte)'C', (byte)'J', (byte)'1' };
        static readonly byte[] AnsMagic = { (byte)'G', (byte)'C', (byte)'A', (byte)'1' };
        const int ROOM_MAX = 32, MEMBERS_MAX = 30, CHEST_FULL = 999, VOLA_DAY = 500000;   // CHEST_FULL: CHEST_MAX, per item

        static readonly object gate = new object();
        static void Main()
        {
            StartHttp(API_PORT, Api);
            StartHttp(GIFT_PORT, Gift);
            Console.WriteLine("GasyStubs : relais UDP 127.0.0.1:" + RELAY_PORT + ", API http://127.0.0.1:" + API_PORT + ", codes http://127.0.0.1:" + GIFT_PORT);
            Relay();
        }

        // ================= Relay and public world (UDP) =================
        class Cl { public IPEndPoint ep; public int id; public string room; public DateTime seen; }
        static readonly Dictionary<string, Cl> clients = new Dictionary<string, Cl>();
        static readonly List<int> members = new List<int>();      // joined the public world, in order
        static Socket sock;
        static float wTime = 8 * 60; static int wDay = 1;          // world clock: one game minute a second

        static string WorldKey { get { return "v57:" + WORLD_ROOM; } }

        static void Relay()
        {
            sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // Shared like the game's LAN socket (Any:47777, ReuseAddress), so a LAN game on this
            // machine can still bind the port while the relay runs.
            sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            sock.Bind(new IPEndPoint(IPAddress.Loopback, RELAY_PORT));
            sock.ReceiveTimeout = 100;
            var buf = new byte[65536]; DateTime last = DateTime.UtcNow, sent = last;
            while (true)
            {
                EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                int n = 0;
                try { n = sock.ReceiveFrom(buf, ref from); } catch (SocketException) { }
                try { if (n > 0) Datagram(buf, n, (IPEndPoint)from); } catch (Exception e) { Console.WriteLine(e.Message); }
                DateTime now = DateTime.UtcNow;
                wTime += (float)(now - last).TotalSeconds; last = now;
                if (wTime >= 1440) { wTime -= 1440; wDay++; }
                // Clients silent for 10 s (hellos come every 2 s) are gone, and leave the world.
                foreach (var c in clients.Values.Where(c => (now - c.seen).TotalSeconds > 10).ToList()) Leave(c);
                if ((now - sent).TotalSeconds >= 0.25) { sent = now; HostState(); }
            }
        }

        static void Send(byte[] b, IPEndPoint ep) { try { sock.SendTo(b, ep); } catch { } }
        static int InRoom(string room) { return clients.Values.Count(c => c.room == room); }
        static void Leave(Cl c) { clients.Remove(c.ep.ToString()); if (c.room == WorldKey) members.Remove(c.id); }

        static void Datagram(byte[] b, int n, IPEndPoint from)
        {
            if (n < 4 || b[0] != 'G') return;
            Cl c; clients.TryGetValue(from.ToString(), out c);
            if (b[1] == 'R' && b[2] == 'H' && b[3] == '1')
            {
                // Hello: GRH1, netId, room key, then name, device... which the relay does not need.
                var r = new BinaryReader(new MemoryStream(b, 4, n - 4));
                int id = r.ReadInt32(); string room = r.ReadString();
                byte st = 1;
                if (c != null && c.room != room) { Leave(c); c = null; }
                if (c == null && InRoom(room) >= ROOM_MAX) st = 3;
                else if (c == null) { c = new Cl { ep = from, id = id, room = room }; clients[from.ToString()] = c; }
                if (c != null) { c.id = id; c.seen = DateTime.UtcNow; }
                Send(new byte[] { (byte)'G', (byte)'R', (byte)'A', (byte)'1', st, (byte)Math.Min(255, InRoom(room)) }, from);
                return;
            }
            if (b[1] != 'C' || c == null) return;                   // game datagrams only from a client that said hello
            c.seen = DateTime.UtcNow;
            if (b[2] == 'Q' && b[3] == '1') { var p = (byte[])b.Clone(); p[3] = PVP_DROP_PCT; Send(p.Take(n).ToArray(), from); return; }
            var d = b.Take(n).ToArray();
            foreach (var o in clients.Values) if (o != c && o.room == c.room) Send(d, o.ep);
            if (c.room == WorldKey) World(d, c);
        }

        // The world host reads what a game host reads from its guests: join requests and byes.
        static void World(byte[] b, Cl c)
        {
            var r = new BinaryReader(new MemoryStream(b, 4, b.Length - 4));
            if (b[2] == JoinMagic[2] && b[3] == JoinMagic[3])
            {
                int who = r.ReadInt32(), target = r.ReadInt32(), ch = r.ReadInt32();
                if (target != WORLD_HOST || who == WORLD_HOST) return;
                bool ok = ch == 0;                                // the world has no password: CodeHash("") is 0
                if (ok && !members.Contains(who)) { if (members.Count >= MEMBERS_MAX) ok = false; else members.Add(who); }
                var ms = new MemoryStream(); var w = new BinaryWriter(ms);
                w.Write(AnsMagic); w.Write(WORLD_HOST); w.Write(who); w.Write(ok); w.Flush();
                Send(ms.ToArray(), c.ep);
            }
            else if (b[2] == NetMagic[2] && b[3] == NetMagic[3])
            {
                int id = r.ReadInt32(); bool bye = r.ReadBoolean();
                if (bye) members.Remove(id);
            }
        }

        // Role-1 state in NetSend's layout: hidden (inside), never drawn, with the clock and members.
        static void HostState()
        {
            var ms = new MemoryStream(); var w = new BinaryWriter(ms);
            w.Write(NetMagic); w.Write(WORLD_HOST); w.Write(false); w.Write((byte)1); w.Write(WORLD_HOST);
            w.Write("Monde public"); w.Write(true);
            w.Write(0f); w.Write(0f); w.Write(0f); w.Write(0f);     // position, speed
            w.Write(0); w.Write(false); w.Write(false); w.Write(0);  // dir, moving, punch, weapon
            w.Write(-1); w.Write(0); w.Write(0f); w.Write(0f);      // no car, variant, angle, altitude
            w.Write(100);
            w.Write((byte)8); foreach (int l in new[] { 2, 2, 0, 1, 0, 0, 0, 0 }) w.Write((byte)l);
            w.Write(false); w.Write(false);                         // no parked car, not in a building
            w.Write(false); w.Write(wTime); w.Write(wDay);          // not locked, world clock
            w.Write((byte)Math.Min(MEMBERS_MAX, members.Count));
            foreach (int id in members.Take(MEMBERS_MAX)) w.Write(id);
            w.Write(false); w.Write(false);                         // no PvP, no friendly fire
            w.Write((byte)0); w.Write(false); w.Write(0);           // team, sleeping, passenger of
            w.Flush();
            var d = ms.ToArray();
            foreach (var c in clients.Values) if (c.room == WorldKey) Send(d, c.ep);
        }

        // ================= HTTP =================
        static void StartHttp(int port, Func<string, string, Dictionary<string, string>, string, Tuple<int, string>> handler)
        {
            var hl = new HttpListener();
            hl.Prefixes.Add("http://127.0.0.1:" + port + "/");
            hl.Start();
            new Thread(() =>
            {
                while (hl.IsListening)
                {
                    HttpListenerContext x;
                    try { x = hl.GetContext(); } catch { break; }
                    Tuple<int, string> res;
                    try
                    {
                        string body = new StreamReader(x.Request.InputStream, Encoding.UTF8).ReadToEnd();
                        var q = new Dictionary<string, string>();
                        foreach (var kv in x.Request.Url.Query.TrimStart('?').Split('&'))
                        { int e = kv.IndexOf('='); if (e > 0) q[Uri.UnescapeDataString(kv.Substring(0, e).Replace('+', ' '))] = Uri.UnescapeDataString(kv.Substring(e + 1).Replace('+', ' ')); }
                        lock (gate) res = handler(x.Request.HttpMethod, x.Request.Url.AbsolutePath, q, body);
                    }
                    catch (Exception e) { res = Tuple.Create(500, e.Message); }
                    try
                    {
                        byte[] bb = Encoding.UTF8.GetBytes(res.Item2);
                        x.Response.StatusCode = res.Item1; x.Response.ContentType = "text/plain; charset=utf-8";
                        x.Response.ContentLength64 = bb.Length; x.Response.OutputStream.Write(bb, 0, bb.Length);
                        x.Response.Close();
                    }
                    catch { }
                }
            }) { IsBackground = true }.Start();
        }
        static Tuple<int, string> R(int code, string text) { return Tuple.Create(code, text); }

        // ================= API: profiles, house chests, Alefa vola =================
        class Prof { public string name, dev, text; }
        class Tx { public string id, from, to; public int amt; }
        static readonly Dictionary<string, Prof> profs = new Dictionary<string, Prof>();   // by lower-case name
        static readonly Dictionary<int, int[]> chests = new Dictionary<int, int[]>();     // by house id
        static readonly List<Tx> pending = new List<Tx>();                                 // sent, not yet confirmed
        static readonly HashSet<string> volaIds = new HashSet<string>();                   // every transfer id taken
        static readonly Dictionary<string, int> sentToday = new Dictionary<string, int>(); // "day|name" -> Ar sent

        static Prof P(string name) { Prof p; profs.TryGetValue((name ?? "").Trim().ToLowerInvariant(), out p); return p; }
        // A name belongs to the device that created its profile.
        static bool Owner(string name, string dev) { var p = P(name); return p != null && p.dev == dev; }
        static string Arg(Dictionary<string, string> q, string k) { string v; return q.TryGetValue(k, out v) ? v : ""; }
        static string Chest(int[] a) { return string.Join(",", Enumerable.Range(0, a.Length).Where(i => a[i] > 0).Select(i => i + ":" + a[i])); }
        static string DayKey(string name) { return DateTime.UtcNow.ToString("yyyyMMdd") + "|" + name.Trim().ToLowerInvariant(); }
        static int Left(string name) { int s; sentToday.TryGetValue(DayKey(name), out s); return Math.Max(0, VOLA_DAY - s); }

        static Tuple<int, string> Api(string method, string path, Dictionary<string, string> q, string body)
        {
            string[] f = body.Split('\n');
            if (path == "/jeu/profil" && method == "GET")
            {
                // 200 with the saved text, 404 for a new name, 403 for a name of another device.
                string nm = Arg(q, "nom").Trim(); if (nm == "") return R(400, "nom manquant");
                var p = P(nm);
                if (p == null) return R(404, "inconnu");
                return p.dev != Arg(q, "id") ? R(403, "nom pris") : R(200, p.text);
            }
            if (path == "/jeu/profil" && method == "POST")
            {
                // name \n device \n key=value text
                if (f.Length < 3 || f[0].Trim() == "") return R(400, "requete invalide");
                var p = P(f[0]);
                if (p != null && p.dev != f[1]) return R(403, "nom pris");
                if (p == null) profs[f[0].Trim().ToLowerInvariant()] = p = new Prof { name = f[0].Trim(), dev = f[1] };
                p.text = string.Join("\n", f.Skip(2));
                return R(200, "ok");
            }
            if (path == "/jeu/coffre")
            {
                int h, item = 0, dq = 0;
                if (!int.TryParse(method == "GET" ? Arg(q, "h") : f[0], out h)) return R(400, "maison ?");
                int[] c; if (!chests.TryGetValue(h, out c)) chests[h] = c = new int[21];
                if (method == "GET") return R(200, Chest(c));
                // house \n item \n +1/-1 \n name \n device \n item name
                if (f.Length < 5 || !int.TryParse(f[1], out item) || !int.TryParse(f[2], out dq) || item < 0 || item >= c.Length || dq == 0) return R(400, "requete invalide");
                if (P(f[3]) != null && !Owner(f[3], f[4])) return R(403, "nom pris");
                if (dq < 0 && c[item] < -dq) return R(409, Chest(c));                 // motif=vide
                if (dq > 0 && c[item] + dq > CHEST_FULL) return R(507, Chest(c));      // motif=plein
                c[item] += dq;
                return R(200, Chest(c));
            }
            if (path == "/jeu/vola" && method == "POST")
            {
                // sender \n device \n recipient \n amount \n transfer id; answers "ok|left today"
                int amt;
                if (f.Length < 5 || !int.TryParse(f[3], out amt) || amt <= 0 || f[4].Trim() == "") return R(400, "requete invalide");
                string from = f[0].Trim(), to = f[2].Trim(), id = f[4].Trim();
                if (!Owner(from, f[1])) return R(403, "pas ton nom");
                if (volaIds.Contains(id)) return R(200, "ok|" + Left(from));          // the same transfer again: taken once
                var tp = P(to);
                if (tp == null) return R(404, "inconnu");
                if (string.Equals(tp.name, from, StringComparison.OrdinalIgnoreCase)) return R(400, "a soi-meme");
                if (amt > Left(from)) return R(402, "plafond|" + Left(from));
                volaIds.Add(id);
                sentToday[DayKey(from)] = VOLA_DAY - Left(from) + amt;
                pending.Add(new Tx { id = id, from = P(from).name, to = tp.name, amt = amt });
                return R(200, "ok|" + Left(from));
            }
            if (path == "/jeu/vola" && method == "GET")
            {
                // One line per transfer waiting: id \t sender \t amount; "0\t-\t0" when none.
                string nm = Arg(q, "nom");
                if (!Owner(nm, Arg(q, "id"))) return R(403, "pas ton nom");
                var l = pending.Where(t => string.Equals(t.to, nm.Trim(), StringComparison.OrdinalIgnoreCase)).Select(t => t.id + "\t" + t.from + "\t" + t.amt).ToList();
                return R(200, l.Count > 0 ? string.Join("\n", l) : "0\t-\t0");
            }
            if (path == "/jeu/vola/ok" && method == "POST")
            {
                // name \n device \n id,id...: the recipient has banked them, they stop being sent
                if (f.Length < 3) return R(400, "requete invalide");
                if (!Owner(f[0], f[1])) return R(403, "pas ton nom");
                var ids = new HashSet<string>(f[2].Split(',').Select(s => s.Trim()));
                int n = pending.RemoveAll(t => ids.Contains(t.id) && string.Equals(t.to, f[0].Trim(), StringComparison.OrdinalIgnoreCase));
                return R(200, "ok|" + n);
            }
            return R(404, "chemin inconnu");
        }

        // ================= Gift-code store =================
        // /codes/CODE.json answers "null" (no such code, as the real store answers an unknown one);
        // claiming it through /usedBy or /usedAt, and any other path, is "Permission denied".
        static Tuple<int, string> Gift(string method, string path, Dictionary<string, string> q, string body)
        {
            var m = Regex.Match(path, @"^/codes/([^/]+?)(/usedBy|/usedAt)?\.json$");
            if (m.Success && method == "GET" && m.Groups[2].Value == "") return R(200, "null");
            return R(401, "{\"error\":\"Permission denied\"}");
        }
    }
}
