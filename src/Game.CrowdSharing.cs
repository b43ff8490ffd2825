/*
 * Keeps pedestrians and traffic in step between nearby network players, and draws the save/load
 * slot list. ShareTick runs each frame. It decides whether this world leads or follows, rebuilds
 * the anchor list of nearby positions, and five times a second sends SendShare (the shared crowd,
 * leader only) and SendPersonal (the other actors, whenever a peer is near). Incoming datagrams go
 * through ShareRead, which either hands them to PersRead or replaces the local crowd with ghost
 * copies that GhostPed and GhostCar ease toward their targets. Hits and vehicle takes on a copy
 * travel back to its owner through ShareEvent and ShareEvRead.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Net.Sockets;
using System.Media;

namespace GasyCity
{
  internal partial class Game
  {
    /// <summary>
    /// Draws three save slots and a fourth "Retour" row, each sh tall and scaled by s. slotSel
    /// highlights one row, and menuPage 2 switches the title and hint to save mode.
    /// </summary>
    void DrawSlots(Graphics g, float s, float dx, float dw, float y)
    {
      string head = menuPage == 2 ? "SAUVEGARDER" : "CHARGER UNE PARTIE";
      Txt(g, head, fM, Color.Gold, dx + dw / 2, y - 22 * s, 1);
      // A row is 260 by 30 units before scaling. With s = 2 a row is 520 by 60 pixels, and the
      // bordered list is 4*sh + 6*s = 252 pixels tall.
      float sw = 260 * s, sh = 30 * s;
      float sx = dx + (dw - sw) / 2;
      using (SolidBrush bk = new SolidBrush(Color.FromArgb(190, 8, 10, 14)))
        g.FillRectangle(bk, sx - 6 * s, y - 6 * s, sw + 12 * s, 4 * sh + 6 * s);
      using (Pen pk = new Pen(Color.FromArgb(120, 255, 220, 60), Math.Max(1, s)))
        g.DrawRectangle(pk, sx - 6 * s, y - 6 * s, sw + 12 * s, 4 * sh + 6 * s);
      for (int i = 0; i <= 3; i++)
      {
        float yy = y + i * sh;
        bool sel = i == slotSel;
        if (sel)
        {
          using (SolidBrush bk = new SolidBrush(Color.FromArgb(170, 200, 40, 30)))
            g.FillRectangle(bk, sx, yy, sw, sh - 4 * s);
          using (Pen pk = new Pen(Color.FromArgb(255, 220, 60), Math.Max(1, s)))
            g.DrawRectangle(pk, sx, yy, sw, sh - 4 * s);
        }
        // A null slot shows as an empty row. Info text with a newline is drawn as two small lines,
        // and anything after the second line is not drawn.
        string[] lines = (i == 3 ? "Retour" : slotInfo[i] ?? "").Split('\n');
        Color col = sel ? Color.FromArgb(255, 240, 160) : Color.FromArgb(225, 225, 225);
        if (lines.Length == 1) Txt(g, lines[0], fM, col, sx + sw / 2, yy + 7 * s, 1);
        else
        {
          Txt(g, lines[0], fS, col, sx + sw / 2, yy + 3 * s, 1);
          Txt(g, lines[1], fS, Color.FromArgb(170, 180, 200), sx + sw / 2, yy + 13 * s, 1);
        }
      }
      Txt(g, menuPage == 2 ? "ENTREE : sauvegarder ici (ecrase l'ancienne)    Echap : retour" : "ENTREE : charger    Echap : retour", fS, Color.Silver, dx + dw / 2, y + 4 * sh + 6 * s, 1);
    }
    // ---------- MONDE PARTAGE (les joueurs se suivent, bien vus de tous) ----------
    bool SharedPed(Ped p)
    {
      // Only pedestrians passing this test travel in the shared crowd stream; the excluded kinds
      // are exactly the ones PersPed sends instead.
      return p.purpose == 0 && !p.passenger && p.kind != 3 && p.kind != 8 && p.kind != 4;
    }
    bool SharedCar(Car c)
    {
      // Ridden, owned, hired, bus, ship and ghost cars stay out of the shared stream, as does any
      // type RoadCar rejects.
      return c.driver == 1 && !c.bus && c.ship == null && !c.hire && !c.owned && !c.netGhost && RoadCar(c.type) && c != ride;
    }
    /// <summary>
    /// A non-zero shareMaster is the id of the peer whose crowd this world is copying.
    /// </summary>
    public bool Following { get { return shareMaster != 0; } }
    void ShareTick(float dt)
    {
      // Without network, or outside the world, every copy except pcar is dropped, so no ghost is
      // left behind.
      if (!netOn || !InWorld)
      {
        if (Following) StopFollowing();
        shareSending = false;
        if (persSeen.Count > 0)
        {                // plus de reseau ou plus de monde : on nettoie les copies
          persSeen.Clear();
          peds.RemoveAll(delegate(Ped p) { return p.gPers; });
          cars.RemoveAll(delegate(Car c) { return c.gPers && c != pcar; });
        }
        return;
      }
      if (Following)
      {
        // Following ends when the master has been silent for 1.5 s, the player enters an interior,
        // or the master's last reported position lies beyond FOLLOW_OUT.
        if (gt - shareSeen > 1.5f || inside != null || U.Dist(px, py, shareMX, shareMY) > FOLLOW_OUT)
          StopFollowing();
      }
      // anchors[0] is always the player. Outdoor peers within SHARE_NEAR are added only while not
      // following, because this world then fills their surroundings too.
      anchors.Clear(); anchors.Add(new PointF(px, py));
      bool near = false; shareNearName = "";
      if (inside == null)
        foreach (NetPlayer p in netPeers.Values)
        {
          if (p.inside || p.inB || U.Dist(p.x, p.y, px, py) >= SHARE_NEAR) continue;
          near = true;
          if (shareNearName == "") shareNearName = p.name;
          if (!Following) anchors.Add(new PointF(p.x, p.y));
        }
      // Only a free player with a peer nearby leads. A follower still sends its personal actors
      // but never the shared crowd.
      shareSending = near && !Following;
      if (persSeen.Count > 0)
      {                                      // une copie disparait si son maitre n'emet plus
        peds.RemoveAll(delegate(Ped p) { return p.gPers && PersGone(p.gOwner); });
        cars.RemoveAll(delegate(Car c) { return c.gPers && c != pcar && PersGone(c.gOwner); });
      }
      if (!near) return;
      // The timer only counts down while someone is near, so a value already at or below zero
      // sends at once.
      shareSendT -= dt;
      if (shareSendT > 0) return;
      shareSendT = 0.2f;          // 5 / s
      if (shareSending) SendShare();
      SendPersonal();
    }

    void SendShare()
    {
      // A pedestrian gets a stable sid the first time it is sent, and receivers key their copies
      // on it.
      List<Ped> ps = new List<Ped>();
      foreach (Ped p in peds)
        if (!p.ghost && SharedPed(p)) { if (p.sid == 0) p.sid = ++pedSeq; ps.Add(p); }
      List<Car> cs = new List<Car>();
      foreach (Car c in cars)
        if (!c.shGhost && SharedCar(c)) cs.Add(c);
      // Two datagrams go out per tick, pedestrians then cars, each with its own full header. At
      // most 80 pedestrians and 60 cars are sent; the rest of each list is skipped that tick.
      for (int pass = 0; pass < 2; pass++)
      {
        MemoryStream ms = new MemoryStream();
        BinaryWriter bw = new BinaryWriter(ms);
        bw.Write(ShareMagic);
        bw.Write(netId);
        bw.Write(netSession);
        bw.Write(px); bw.Write(py);
        bw.Write((byte)pass);                                     // 0 = passants, 1 = voitures
        if (pass == 0)
        {
          int n = Math.Min(80, ps.Count);
          bw.Write((ushort)n);
          for (int i = 0; i < n; i++)
          {
            Ped p = ps[i];
            bw.Write(p.sid); bw.Write((byte)p.kind); bw.Write((byte)p.look); bw.Write((byte)p.variant);
            bw.Write((byte)p.state); bw.Write((byte)p.dir);
            // Positions travel as offsets from the sender, rounded and clamped by S16.
            bw.Write(S16(p.x - px)); bw.Write(S16(p.y - py));
          }
        }
        else
        {
          int n = Math.Min(60, cs.Count);
          bw.Write((ushort)n);
          for (int i = 0; i < n; i++)
          {
            Car c = cs[i];
            bw.Write(c.id); bw.Write((byte)c.type); bw.Write((byte)c.variant);
            bw.Write((byte)((c.wreck ? 1 : 0) | (c.hornT > 0 ? 2 : 0)));
            bw.Write(S16(c.x - px)); bw.Write(S16(c.y - py));
            // The angle travels in thousandths and the speed as a whole number. An angle of 1.5708
            // arrives as 1.571, and a speed of 12.6 as 13.
            bw.Write(S16(U.AD(c.ang, 0) * 1000)); bw.Write(S16(c.spd));
          }
        }
        bw.Flush();
        NetBroadcast(ms.ToArray(), null);
        shareTx++;
      }
    }

    // ----- PORTEE PERSONNELLE : taxis, flics, bandits ----
    // envoyes en un datagramme a part, dans un rayon plus large que le partage.
    bool PersGone(int owner) { float t; return !persSeen.TryGetValue(owner, out t) || gt - t > 1.5f; }

    static bool PersPed(Ped p)
    {
      return !p.ghost && !p.passenger && (p.kind == 3 || p.kind == 4 || p.kind == 8);
    }
    static bool PersCar(Car c)
    {
      return !c.shGhost && c.driver == 3;
    }

    /// <summary>
    /// Uses the same header as SendShare but with pass byte 2 and both lists in one packet: up to
    /// 40 pedestrians, then a second count and up to 16 cars, all within 1200 units of the player.
    /// </summary>
    void SendPersonal()
    {
      MemoryStream ms = new MemoryStream();
      BinaryWriter bw = new BinaryWriter(ms);
      bw.Write(PersMagic); bw.Write(netId); bw.Write(netSession);
      bw.Write(px); bw.Write(py);
      bw.Write((byte)2);
      List<Ped> ps = new List<Ped>();
      foreach (Ped p in peds)
        if (PersPed(p) && U.Dist(p.x, p.y, px, py) < 1200f)
        { if (p.sid == 0) p.sid = ++pedSeq; ps.Add(p); }
      List<Car> cs = new List<Car>();
      foreach (Car c in cars)
        if (PersCar(c) && U.Dist(c.x, c.y, px, py) < 1200f) cs.Add(c);
      int n = Math.Min(40, ps.Count);
      bw.Write((ushort)n);
      for (int i = 0; i < n; i++)
      {
        Ped p = ps[i];
        bw.Write(p.sid); bw.Write((byte)p.kind); bw.Write((byte)p.look); bw.Write((byte)p.variant);
        bw.Write((byte)p.state); bw.Write((byte)p.dir);
        bw.Write(S16(p.x - px)); bw.Write(S16(p.y - py));
      }
      int m = Math.Min(16, cs.Count);
      bw.Write((ushort)m);
      for (int i = 0; i < m; i++)
      {
        Car c = cs[i];
        bw.Write(c.id); bw.Write((byte)c.type); bw.Write((byte)c.variant);
        bw.Write((byte)((c.wreck ? 1 : 0) | (c.hornT > 0 ? 2 : 0)));
        bw.Write(S16(c.x - px)); bw.Write(S16(c.y - py));
        bw.Write(S16(U.AD(c.ang, 0) * 1000)); bw.Write(S16(c.spd));
      }
      bw.Flush();
      NetBroadcast(ms.ToArray(), null);
      shareTx++;
    }

    /// <summary>
    /// n pedestrians come from the header count, and the car count is read here. Copies are tagged
    /// gPers and gOwner, so each owner's set is updated, extended and pruned separately from the
    /// shared crowd.
    /// </summary>
    void PersRead(BinaryReader br, int id, float mx, float my, int n)
    {
      persSeen[id] = gt;
      shareRx++;
      // passants : on met a jour ceux qu'on a deja, on ajoute les nouveaux, on efface les disparus
      Dictionary<int, Ped> pm = new Dictionary<int, Ped>();
      // Each sender numbers its own actors, so the same sid from two owners names different
      // actors; matching is done only within this owner's copies.
      foreach (Ped p in peds) if (p.gPers && p.gOwner == id) pm[p.sid] = p;
      HashSet<int> seen = new HashSet<int>();
      for (int i = 0; i < n; i++)
      {
        int sid = br.ReadInt32(); int kind = br.ReadByte(); int look = br.ReadByte();
        int variant = br.ReadByte(); int state = br.ReadByte(); int dir = br.ReadByte();
        float tx = mx + br.ReadInt16(), ty = my + br.ReadInt16();
        seen.Add(sid);
        Ped p; pm.TryGetValue(sid, out p);
        if (p == null)
        {
          p = new Ped(); p.ghost = true; p.gPers = true; p.gOwner = id; p.sid = sid;
          p.kind = kind; p.look = look; p.variant = variant; p.x = tx; p.y = ty; p.pname = "";
          peds.Add(p); pm[sid] = p;
        }
        p.gx = tx; p.gy = ty; p.dir = dir;
        // Once a copy is in state 3 it stays there; only an incoming state 3 overwrites it, so a
        // later report cannot undo it.
        if (p.state != 3 || state == 3) p.state = state;
      }
      peds.RemoveAll(delegate(Ped p) { return p.gPers && p.gOwner == id && !seen.Contains(p.sid); });

      // voitures : idem
      Dictionary<int, Car> cm = new Dictionary<int, Car>();
      foreach (Car c in cars) if (c.gPers && c.gOwner == id) cm[c.sid] = c;
      HashSet<int> cs = new HashSet<int>();
      int m = br.ReadUInt16();
      for (int i = 0; i < m; i++)
      {
        int sid = br.ReadInt32(); int type = br.ReadByte(); int variant = br.ReadByte();
        int fl = br.ReadByte();
        float tx = mx + br.ReadInt16(), ty = my + br.ReadInt16();
        float ang = br.ReadInt16() / 1000f; float spd = br.ReadInt16();
        // An unknown car type is skipped. Because it is not marked as seen, an older copy with
        // that sid is removed below.
        if (type >= CT.Length) continue;
        cs.Add(sid);
        Car c; cm.TryGetValue(sid, out c);
        if (c == null)
        {
          c = new Car(); c.shGhost = true; c.gPers = true; c.gOwner = id; c.sid = sid;
          // driver 3 makes the copy match PersCar, while shGhost keeps it from being sent again.
          c.type = type; c.variant = variant; c.driver = 3;
          c.x = tx; c.y = ty; c.ang = ang; c.hp = CT[type].hp; c.fuel = 60;
          cars.Add(c); cm[sid] = c;
        }
        c.gx = tx; c.gy = ty; c.ga = ang; c.spd = spd;
        // The wreck flag only ever turns wreck on; the owner's packets never repair a copy.
        if ((fl & 1) != 0 && !c.wreck) { c.wreck = true; c.wreckT = 7f; }
      }
      cars.RemoveAll(delegate(Car c) { return c.gPers && c.gOwner == id && !cs.Contains(c.sid) && c != pcar; });
    }

    /// <summary>
    /// Returns a status-line suffix naming the peer the world is shared with, or an empty string.
    /// </summary>
    public string ShareHud()
    {
      if (!netOn || !InWorld) return "";
      if (Following)
      {
        NetPlayer p; netPeers.TryGetValue(shareMaster, out p);
        return "  |  monde partage avec " + (p != null ? p.name : "?");
      }
      if (shareSending) return "  |  monde partage avec " + shareNearName;
      return "";
    }

    static short S16(float v)
    {
      // For example, 40000.4 becomes 32000 and -12.6 becomes -13.
      return (short)Math.Max(-32000, Math.Min(32000, Math.Round(v)));
    }

    void ShareRead(byte[] b, int len)
    {
      try
      {
        // The reader starts after the four-byte prefix. A truncated packet throws on read and is
        // dropped by the empty catch.
        BinaryReader br = new BinaryReader(new MemoryStream(b, 4, len - 4));
        int id = br.ReadInt32();
        if (id == netId) return;
        int session = br.ReadInt32();
        float mx = br.ReadSingle(), my = br.ReadSingle();
        int pass = br.ReadByte(), n = br.ReadUInt16();
        if (!netOn || !InWorld || session != netSession || inside != null) return;
        // Pass 2 is the personal packet. It is accepted from any peer within 1200 units, whatever
        // the ids or following state.
        if (pass == 2) { if (U.Dist(mx, my, px, py) < 1200f) PersRead(br, id, mx, my, n); return; }
        // The lowest id leads. As free player 5, a packet from 3 makes this world follow 3, while
        // one from 7 is ignored. While following 3, a packet from 2 takes over and one from 4 is
        // ignored.
        if (id > netId && !Following) return;                         // deux libres : le plus petit id domine
        if (Following && id != shareMaster && id > shareMaster) return;
        // Starting to follow needs the sender within FOLLOW_IN, while staying needs FOLLOW_OUT,
        // the same limit ShareTick checks.
        if (U.Dist(mx, my, px, py) > (Following ? FOLLOW_OUT : FOLLOW_IN)) return;
        shareRx++;
        if (shareMaster != id) StartFollowing(id);
        // shareSeen and the master's position drive the timeout and distance checks in ShareTick.
        shareSeen = gt; shareMX = mx; shareMY = my;
        HashSet<int> seen = new HashSet<int>();
        if (pass == 0)
        {                                                             // passants
          Dictionary<int, Ped> pm = new Dictionary<int, Ped>();
          foreach (Ped p in peds) if (p.ghost && !p.gPers && p.gOwner == id) pm[p.sid] = p;
          for (int i = 0; i < n; i++)
          {                                                           // n pas plafonne : tout
            int sid = br.ReadInt32(); int kind = br.ReadByte(); int look = br.ReadByte();
            int variant = br.ReadByte(); int state = br.ReadByte(); int dir = br.ReadByte();
            float tx = mx + br.ReadInt16(), ty = my + br.ReadInt16();
            seen.Add(sid);
            Ped p; pm.TryGetValue(sid, out p);
            if (p == null)
            {
              p = new Ped(); p.ghost = true; p.gOwner = id; p.sid = sid;
              p.kind = kind; p.look = look; p.variant = variant;
              p.x = tx; p.y = ty; p.pname = "";
              peds.Add(p); pm[sid] = p;
            }
            // A changed kind replaces kind and look but keeps the variant from the first packet.
            if (p.kind != kind) { p.kind = kind; p.look = look; }
            p.gx = tx; p.gy = ty; p.dir = dir;
            if (p.state != 3 || state == 3) p.state = state;
          }
          peds.RemoveAll(delegate(Ped p) { return p.ghost && !p.gPers && p.gOwner == id && !seen.Contains(p.sid); });
        }
        else
        {                                                             // voitures
          Dictionary<int, Car> cm = new Dictionary<int, Car>();
          foreach (Car c in cars) if (c.shGhost && !c.gPers && c.gOwner == id) cm[c.sid] = c;
          for (int i = 0; i < n; i++)
          {
            int sid = br.ReadInt32(); int type = br.ReadByte(); int variant = br.ReadByte();
            int fl = br.ReadByte();
            float tx = mx + br.ReadInt16(), ty = my + br.ReadInt16();
            float ang = br.ReadInt16() / 1000f; float spd = br.ReadInt16();
            if (type >= CT.Length) continue;
            seen.Add(sid);
            Car c; cm.TryGetValue(sid, out c);
            if (c == null)
            {
              c = new Car(); c.shGhost = true; c.gOwner = id; c.sid = sid;
              c.type = type; c.variant = variant; c.driver = 1;
              c.x = tx; c.y = ty; c.ang = ang; c.hp = CT[type].hp; c.fuel = 60;
              cars.Add(c); cm[sid] = c;
            }
            c.gx = tx; c.gy = ty; c.ga = ang; c.spd = spd;
            if ((fl & 1) != 0 && !c.wreck) { c.wreck = true; c.wreckT = 7f; }
            if ((fl & 2) != 0) c.hornT = 0.3f;   // il appuie sur le klaxon
          }
          // pcar is never removed by a packet, even when its sid is missing.
          cars.RemoveAll(delegate(Car c) { return c.shGhost && !c.gPers && c.gOwner == id && !seen.Contains(c.sid) && c != pcar; });
        }
      }
      catch { }
    }

    /// <summary>
    /// Removes this world's own shared-eligible pedestrians and cars so only the master's copies
    /// remain. pcar, lastCar and any driven car that is not a wreck are kept.
    /// </summary>
    void StartFollowing(int master)
    {
      if (Following) StopFollowing();
      shareMaster = master;
      shareSending = false;
      peds.RemoveAll(delegate(Ped p) { return !p.ghost && SharedPed(p); });
      cars.RemoveAll(delegate(Car c) { return !c.shGhost && SharedCar(c) && c != pcar && c != lastCar && (!c.driven || c.wreck); });
    }

    void StopFollowing()
    {
      // Shared copies become local actors. sid 0 lets SendShare hand out fresh ids, and cars
      // restart with an empty waypoint list and nb and na at -1. Personal copies (gPers) are left
      // alone.
      foreach (Ped p in peds) if (p.ghost && !p.gPers) { p.ghost = false; p.sid = 0; p.state = 0; p.t = 1f; }
      foreach (Car c in cars) if (c.shGhost && !c.gPers) { c.shGhost = false; c.wp.Clear(); c.nb = -1; c.na = -1; }
      shareMaster = 0;
    }

    void GhostPed(Ped p, float dt)
    {
      // A pedestrian copy eases toward its last received position; a gap over 160 units snaps
      // instead.
      float dx = p.gx - p.x, dy = p.gy - p.y, d = (float)Math.Sqrt(dx * dx + dy * dy);
      if (d > 160) { p.x = p.gx; p.y = p.gy; return; }
      // u = min(1, 7*dt) closes a fixed share of the gap each frame. At 60 fps that is about 12
      // percent, so a 20 unit gap shrinks to about 17.7.
      float u = Math.Min(1f, dt * 7);
      p.x += dx * u; p.y += dy * u;
      // Facing and walking animation update only on gaps over 0.6 units, so a copy at rest keeps
      // its last facing.
      if (d > 0.6f) { p.vx = dx / d; p.vy = dy / d; p.animT += dt * Math.Min(60, d * 7) * 0.2f; }
    }

    void GhostCar(Car c, float dt)
    {
      float dx = c.gx - c.x, dy = c.gy - c.y;
      // Cars snap beyond 200 units; otherwise position and angle ease with the same factor as
      // pedestrians.
      if (dx * dx + dy * dy > 200 * 200) { c.x = c.gx; c.y = c.gy; c.ang = c.ga; return; }
      float u = Math.Min(1f, dt * 7);
      c.x += dx * u; c.y += dy * u; c.ang += U.AD(c.ga, c.ang) * u;
    }

    // ----- ce qui arrive sur la copie d'un autre joueur : passant frappe, vehicule pris...
    void ShareEvent(int kind, int owner, int sid)
    {
      // Tells the owner of a copy what happened to it: kind 1 for a hit pedestrian, kind 2 for a
      // taken vehicle, with sid naming the owner's actor.
      if (!netOn || netSock == null) return;
      MemoryStream ms = new MemoryStream();
      BinaryWriter bw = new BinaryWriter(ms);
      bw.Write(ShareEvMagic); bw.Write(netId); bw.Write(netSession);
      bw.Write(owner); bw.Write((byte)kind); bw.Write(sid);
      bw.Flush();
      byte[] m = ms.ToArray();
      for (int k = 0; k < 2; k++) NetBroadcast(m, null);      // deux envois : la perte est cachee
    }

    void ShareEvRead(byte[] b, int len)
    {
      try
      {
        BinaryReader br = new BinaryReader(new MemoryStream(b, 4, len - 4));
        int from = br.ReadInt32(), session = br.ReadInt32(), owner = br.ReadInt32();
        int kind = br.ReadByte(); int sid = br.ReadInt32();
        if (owner != netId || session != netSession || from == netId) return;   // rien que pour moi
        // Kind 1 marks this world's pedestrian with that sid as hit. It acts only once, since a
        // pedestrian already in state 3 is skipped.
        if (kind == 1)
        {                                               // un civil se fait frapper
          foreach (Ped p in peds)
            if (!p.ghost && p.sid == sid && p.state != 3 &&
                (p.kind == 0 || p.kind == 3 || p.kind == 4 || p.kind == 8))
            {
              p.state = 3; p.t = 6f; p.say = "Aie !"; p.sayT = 1.5f;
              Burst(p.x, p.y - 10, U.C(255, 240, 90), 6);
              break;
            }
        }
        else if (kind == 2)
        {                                               // un vehicule disparait (vole, detruit...)
          // Kind 2 removes the local car whose id equals sid. If that car holds its lockBy slot,
          // the slot is freed first so no node stays reserved by a removed car.
          for (int i = 0; i < cars.Count; i++)
            if (!cars[i].shGhost && cars[i].id == sid && cars[i] != pcar)
            {
              Car c = cars[i];
              if (c.lockNode >= 0 && lockBy != null && c.lockNode < lockBy.Length && lockBy[c.lockNode] == c.id) lockBy[c.lockNode] = 0;
              cars.RemoveAt(i);
              break;
            }
        }
      }
      catch { }
    }

    // une copie se fait frapper sur ma fenetre : je l'annonce a son maitre
    void GhostHit(Ped p)
    {
      // Only copies are reported; a local pedestrian needs no message.
      if (p.ghost) ShareEvent(1, p.gOwner, p.sid);
    }
    void GhostTake(Car c)
    {
      if (!c.shGhost) return;
      ShareEvent(2, c.gOwner, c.sid);
      // After reporting, the car becomes local. With shGhost and gPers cleared, no incoming packet
      // updates or removes it.
      c.shGhost = false; c.gPers = false; c.sid = 0;
    }

    float AnchorDist(float x, float y)                // distance a la BULLE la plus proche
    {
      // The player's own distance always counts; peer anchors count only while leading.
      float d = U.Dist(x, y, px, py);
      if (shareSending) foreach (PointF a in anchors) d = Math.Min(d, U.Dist(x, y, a.X, a.Y));
      return d;
    }

    void PickAnchor()                                 // pour deplacer passants et voitures
    {
      // The spawn point defaults to the player. While leading, a random anchor is used instead,
      // which may be the player again.
      spX = px; spY = py;
      if (shareSending && anchors.Count > 1)
      {
        PointF a = anchors[rnd.Next(anchors.Count)];
        spX = a.X; spY = a.Y;
      }
    }

    bool HiddenFromAll(float x, float y)              // la place n'est visible d'AUCUNE bulle
    {
      // A place is hidden only if it is off the player's screen and outside a 270 by 175 half-size
      // box around every other anchor. Index 0 is skipped because OffScreen already covers the
      // player.
      if (!OffScreen(x, y)) return false;
      if (shareSending)
        for (int i = 1; i < anchors.Count; i++)
          if (Math.Abs(x - anchors[i].X) < 270f && Math.Abs(y - anchors[i].Y) < 175f) return false;
      return true;
    }

    // ---------- testeur headless ----------
    public void TestOutside()                   // sort du menu et d'un interieur eventuel
    {
      // Puts the game straight into the outdoor world, with time at 600, for headless runs.
      inside = null; overlayT = 0; title = false; paused = false;
      shop = null; pcar = null; time = 600;
    }

    // ECART moyen entre les passants / voitures de CE monde et leurs copies chez f.
    // 0 = ils se suivent parfaitement.
    public string TestShareGap(Game f)
    {
      // Compares each shared local pedestrian with the copy of the same sid in f and averages
      // their distance; cars are matched by id and only counted. For example, gaps of 2 and 4 with
      // one pedestrian missing give "3.0 px sur 2 passants (1 absents)".
      float sum = 0; int n = 0, lost = 0;
      foreach (Ped p in peds)
      {
        if (p.ghost || !SharedPed(p) || p.sid == 0) continue;
        Ped m = null;
        foreach (Ped q in f.peds) if (q.ghost && q.sid == p.sid) { m = q; break; }
        if (m == null) { lost++; continue; }
        sum += U.Dist(p.x, p.y, m.x, m.y); n++;
      }
      int carsFound = 0, carsLost = 0;
      foreach (Car c in cars)
      {
        if (c.shGhost || !SharedCar(c)) continue;
        bool there = false;
        foreach (Car q in f.cars) if (q.shGhost && q.sid == c.id) { there = true; break; }
        if (there) carsFound++; else carsLost++;
      }
      return (n > 0 ? (sum / n).ToString("0.0") : "?") + " px sur " + n + " passants (" + lost + " absents) ; voitures retrouvees " + carsFound + " / " + (carsFound + carsLost);
    }
  }
}
