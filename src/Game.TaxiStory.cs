/*
 * Runs a hired taxi, the two attendants at each fuel station, network money drops after a
 * player-versus-player death, and a five-chapter story. A taxi call searches from the player's
 * road node, sends a car along a route toward the player, and on boarding re-routes it to the
 * destination node while the player rides along. In network play, drops are keyed by owner and
 * sequence number, and only the owner decides who won a drop. The story state lives in qChap,
 * qFlags and qDist, is saved and loaded as plain values, and shows text cards through the qCard
 * queue.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace GasyCity {
  partial class Game {
    /// <summary>
    /// Follows prev links from `from` back to root and returns the nodes in that order, which is
    /// the driving order when prev came from a search rooted at root. It returns null if a link is
    /// -1 before root is reached, or after 5000 steps in case the links form a loop.
    /// </summary>
    List<int> PathTo(int from, int[] prev, int root) {
      var path = new List<int>();
      int cur = from, guard = 0;
      while (cur >= 0 && guard++ < 5000) {
        path.Add(cur);
        if (cur == root) return path;
        cur = prev[cur];
      }
      return null;
    }

    void SetRoute(Car c, List<int> path) {
      c.wp.Clear();
      for (int i = 0; i + 1 < path.Count; i++) {
        Node a = w.nodes[path[i]], b = w.nodes[path[i + 1]];
        // Only the sign of each axis is used, so each edge is treated as running along one axis.
        // (kx, ky) is that direction turned a quarter: for an edge with dx=1, dy=0 it is (0, 1),
        // which moves both waypoints 8 px in +y.
        float dx = Math.Sign(b.x - a.x), dy = Math.Sign(b.y - a.y);
        float kx = -dy, ky = dx;
        // The first waypoint sits 6 px past node a and is tagged -1. The second stops 14 px before
        // node b and carries b's index, so each node index is recorded as the car reaches it.
        c.wp.Add(new float[] { a.X + kx * 8f + dx * 6f, a.Y + ky * 8f + dy * 6f, -1 });
        c.wp.Add(new float[] { b.X + kx * 8f - dx * 14f, b.Y + ky * 8f - dy * 14f, path[i + 1] });
      }
      // na is left on the second-to-last node of the path and nb is cleared.
      c.na = path.Count >= 2 ? path[path.Count - 2] : -1;
      c.nb = -1;
    }

    bool CallTaxi(string name, PointF dest, int price) {
      if (wanted > 0) { Say("Chauffeur : \"Tsy mitondra olona tadiavin'ny polisy aho !\" (Pas avec la police aux trousses !)", Color.Salmon); return false; }
      if (pcar != null) { Say("Descends d'abord de ton vehicule pour appeler un taxi.", Color.Salmon); return false; }
      if (money < price) { Say("Tsy ampy ny vola ! Il faut " + Fmt(price) + " Ar.", Color.Salmon); return false; }
      // Call checks run in order: wanted level, already in a vehicle, money, then routing. No
      // money is taken here; the price is charged only when the player boards.
      int st = NearestNode(px, py), dn = NearestNode(dest.X, dest.Y);
      if (st < 0 || dn < 0 || st == dn) { Say("Le taxi ne trouve pas de route...", Color.Salmon); return false; }
      int[] dist; int[] prev = Dijkstra(st, out dist);
      // Only back[st] is read from the search rooted at dn, to reject the call when that search
      // never reaches the player's node.
      int[] back; Dijkstra(dn, out back);
      if (back[st] == int.MaxValue) { Say("Aucune route pour aller a " + name + " d'ici.", Color.Salmon); return false; }
      // Picks a start node for the taxi by score = |dist - 22|, plus 15 if the node is on screen,
      // so off-screen nodes win. For example, cost 22 on screen scores 15, while cost 30 off
      // screen scores 8. Nodes within 200 of the player, unreached nodes, and nodes costing more
      // than 45 are skipped.
      int mid = -1; float best = 1e9f;
      for (int i = 0; i < w.nodes.Count; i++) {
        if (dist[i] == int.MaxValue || i == st) continue;
        float sd = U.Dist(w.nodes[i].X, w.nodes[i].Y, px, py);
        if (sd < 200f || dist[i] > 45) continue;
        float score = Math.Abs(dist[i] - 22) + (OffScreen(w.nodes[i].X, w.nodes[i].Y) ? 0 : 15);
        if (score < best) { best = score; mid = i; }
      }
      // If no node qualifies, the first neighbour of the player's node is used. mid stays -1 when
      // st has no neighbours, and the null path check below then stops the call.
      if (mid < 0) foreach (int nb in w.nodes[st].nb) { mid = nb; break; }
      // prev comes from the search rooted at st, so the path runs from mid toward the player.
      List<int> path = PathTo(mid, prev, st);
      if (path == null || path.Count < 2) { Say("Le taxi ne trouve pas de route...", Color.Salmon); return false; }
      Car t = new Car();
      t.type = 0; t.variant = rnd.Next(Art.Car[0].Length); t.hp = CT[0].hp;
      t.driver = 1; t.hire = true;
      Node a0 = w.nodes[path[0]], a1 = w.nodes[path[1]];
      // Places the car beside the first node on the same side as SetRoute's waypoints and points
      // it along the first edge.
      float sx = Math.Sign(a1.x - a0.x), sz = Math.Sign(a1.y - a0.y);
      // alalana havanana (bande droite)
      t.x = a0.X - sz * 8f; t.y = a0.Y + sx * 8f;
      t.ang = (float)Math.Atan2(sz, sx);
      SetRoute(t, path);
      cars.Add(t);
      // rideState 1 means the taxi is on its way or waiting. 2 means the player is riding. 0 means
      // no ride.
      ride = t; rideState = 1; rideDest = name; rideTarget = dest; rideDestNode = dn;
      ridePrice = price; rideT = 0f;
      Say("Allo taxi ? \"Eny, ho avy aho !\" (J'arrive !) Un taxi 4L vient te chercher.", Color.Gold);
      return false;
    }

    void CancelRide(string msg) {
      // The car is not removed. It goes back to ordinary traffic with an empty route and nb
      // cleared.
      if (ride != null) { ride.hire = false; ride.wp.Clear(); ride.driver = 1; ride.nb = -1; }
      ride = null; rideState = 0;
      if (msg != null) Say(msg, Color.Silver);
    }

    bool RideFoot() {
      // A pending bus stop takes priority. Otherwise this only acts while a taxi is in state 1.
      if (BusFoot()) return true;
      if (rideState != 1 || ride == null) return false;
      if (ride.wreck || !(cars.Contains(ride))) { CancelRide("Ton taxi a eu un probleme... Rappelle-en un autre."); return false; }
      float dist = U.Dist(ride.x, ride.y, px, py);
      bool stopped = ride.wp.Count == 0;
      // While the taxi has no waypoints left (it is waiting), it honks now and then, with a 1 in
      // 150 chance per call.
      if (stopped && ride.hornT <= 0 && rnd.Next(150) == 0) { ride.hornT = 0.6f; ride.say = "Taxi ! Taxi !"; ride.sayT = 1.5f; }
      if (dist < 42f) {
        prompt = "[F / E] Monter dans le taxi -> " + rideDest + "  (" + Fmt(ridePrice) + " Ar)";
        if (Hit(Keys.F) || Hit(Keys.Enter) || Hit(Keys.E)) {
          if (money < ridePrice) { Say("Tsy ampy ny vola ! (Pas assez d'argent)", Color.Salmon); return true; }
          money -= ridePrice;
          // The route is built from scratch from the node nearest the taxi, using a search rooted
          // at the destination. The fare is refunded and the ride cancelled if no path exists.
          int[] dests; int[] prev = Dijkstra(rideDestNode, out dests);
          int nearest = NearestNode(ride.x, ride.y);
          List<int> path = PathTo(nearest, prev, rideDestNode);
          if (path == null || path.Count < 2) { money += ridePrice; CancelRide("Le chauffeur ne connait pas la route..."); return true; }
          ridePath = path;
          SetRoute(ride, path);
          rideState = 2; rideT = 0;
          ride.say = "Andao ! (On y va !)"; ride.sayT = 2f;
          Say("Taxi -> " + rideDest + "   ESPACE : accelerer le temps   F : descendre", Color.Gold);
          return true;
        }
      } else if (string.IsNullOrEmpty(prompt))
        prompt = stopped ? "Ton taxi t'attend (" + (int)(dist / 16) + " m) - va le rejoindre" : "Ton taxi arrive... (" + (int)(dist / 16) + " m)";
      return false;
    }

    bool RideTick(float dt) {
      if (rideState != 2 || ride == null) return false;
      // If the car is wrecked or gone from cars, the player is placed 16 px below where it last
      // was.
      if (ride.wreck || !(cars.Contains(ride))) {
        Car last = ride; CancelRide(null);
        px = last.x; py = last.y + 16;
        Say("Le taxi est accidente ! Tu sors en vitesse.", Color.OrangeRed);
        return true;
      }
      // Keeps the player's position on the car every tick, so the camera and other player checks
      // follow the ride.
      RideFollow();
      rideT += dt;
      if (ride.bus) {
        bool stopped = Math.Abs(ride.spd) < 12;
        prompt = rideDest + (stopped ? "   - arret -   [F] descendre ici" : "   [F] descendre au prochain arret   [ESPACE] plus vite");
        // On the bus, pressing F latches wantOff, and the player gets off at the next moment the
        // speed is below 12. Reaching the terminus drops the player at once.
        if (ride.terminus && ride.stopT > 0) { ride.terminus = false; DropOff(true); return true; }
        if (Hit(Keys.F)) wantOff = true;
        if (wantOff && stopped) { wantOff = false; DropOff(false); }
        return true;
      }
      float rem = 0; float cx = ride.x, cy = ride.y;
      // The remaining length is the sum of the legs from the car through each waypoint in turn.
      foreach (float[] p in ride.wp) { rem += U.Dist(cx, cy, p[0], p[1]); cx = p[0]; cy = p[1]; }
      prompt = "Taxi -> " + rideDest + " : encore " + (int)(rem / 16) + " m    [ESPACE] plus vite   [F] descendre";
      if (ride.sayT <= 0 && rnd.Next(900) == 0) {
        string[] phr = { "Be loatra ny fitohanana ! (Que d'embouteillages !)", "Tu connais le dernier tube de Mahaleo ?", "Ity lalana ity, feno lavaka ! (Que de nids-de-poule !)", "Les Barea vont gagner ce soir, crois-moi !" };
        ride.say = phr[rnd.Next(phr.Length)]; ride.sayT = 2.5f;
      }
      // A taxi with no waypoints that has almost stopped counts as arrived.
      bool stuck = ride.wp.Count == 0 && Math.Abs(ride.spd) < 8;
      if (Hit(Keys.F) && Math.Abs(ride.spd) < 60f) { DropOff(false); return true; }
      if (stuck) DropOff(true);
      return true;
    }

    void RideFollow() { if (ride != null && rideState == 2) { px = ride.x; py = ride.y; } }

    void DropOff(bool arrived) {
      Car c = ride;
      // Candidate exit directions relative to the heading: each side (about a quarter turn),
      // behind, then ahead.
      float[] angs = { 1.57f, -1.57f, 3.14f, 0f };
      bool done = false;
      // Pass 0 tries spots 0 to 5 steps of 8 px out in every direction and skips road tiles (pixel
      // / 16 gives the tile). Pass 1 repeats the search and also accepts road. If no walkable spot
      // is found, the player is put 14 px below the car.
      for (int pass = 0; pass < 2 && !done; pass++)
        for (int step = 0; step < 6 && !done; step++)
          foreach (float da in angs) {
            float a = c.ang + da, d = 14 + step * 8;
            float nx = c.x + (float)Math.Cos(a) * d, ny = c.y + (float)Math.Sin(a) * d + 4;
            if (pass == 0 && World.IsRoad(w.At((int)(nx / 16), (int)(ny / 16)))) continue;
            if (Walk(nx, ny)) { px = nx; py = ny; done = true; break; }
          }
      if (!done) { px = c.x; py = c.y + 14; }
      pdir = 0;
      // A bus keeps its own route and driver. Only the ride state is cleared.
      if (c.bus) {
        ride = null; rideState = 0; wantOff = false;
        c.say = arrived ? "Terminus ! Veloma !" : "Veloma ! (Au revoir !)"; c.sayT = 1.5f;
        Say(arrived ? "Terminus du taxi-be." : "Tu descends du taxi-be.", Color.Silver);
        return;
      }
      c.hire = false; c.driver = 1; c.wp.Clear();
      // Sets na/nb to the last edge of the ridden path, so the freed car carries on from the
      // destination node.
      if (ridePath.Count >= 2) { c.na = ridePath[ridePath.Count - 2]; c.nb = ridePath[ridePath.Count - 1]; }
      else c.nb = -1;
      c.say = arrived ? "Tonga ! Veloma ! (Arrive ! Au revoir !)" : "Ok, veloma !"; c.sayT = 2f;
      ride = null; rideState = 0;
      Say(arrived ? "Tu es arrive : " + rideDest + " !" : "Tu descends du taxi.", arrived ? Color.LightGreen : Color.Silver);
    }

    public string TestRide() {
      // Uses the second destination. Money is raised to at least the price plus 1000 so the money
      // check cannot block the call. Success is read from rideState, not from CallTaxi's return
      // value.
      Dest sitra = Destinations()[1];
      int pr = RidePrice((int)(U.Dist(sitra.p.X, sitra.p.Y, px, py) / 16));
      money = Math.Max(money, pr + 1000);
      CallTaxi(sitra.name, sitra.p, pr);
      if (rideState != 1) return "appel rate";
      return "appel ok, prix " + pr;
    }

    /// <summary>
    /// Each pump belongs to its nearest station sign. This station's pumps are sorted left to
    /// right, and the first ones that give a free spot provide up to two posts.
    /// </summary>
    List<PointF> PompistePosts(int st) {
      PointF sign = w.stationSigns[st];
      var own = new List<PointF>();
      foreach (PointF pt in w.pumps) {
        int best = -1; float bd = 1e9f;
        for (int i = 0; i < w.stationSigns.Count; i++) {
          float d = U.Dist(pt.X, pt.Y, w.stationSigns[i].X, w.stationSigns[i].Y);
          if (d < bd) { bd = d; best = i; }
        }
        if (best == st) own.Add(pt);
      }
      own.Sort((a, b) => a.X.CompareTo(b.X));
      var posts = new List<PointF>();
      for (int i = 0; i < own.Count && posts.Count < 2; i++) {
        PointF pt = own[i];
        // Tries spots 12 px right of the pump, then 12 px left, then centred. Side spots sit 4 px
        // lower, centred spots 14 lower. A spot is rejected if either probe point is solid.
        foreach (float dx in new float[] { 12, -12, 0 }) {
          float x = pt.X + dx, y = pt.Y + (dx == 0 ? 14 : 4);
          if (w.SolidPx(x - 3, y - 2) || w.SolidPx(x + 3, y + 1)) continue;
          posts.Add(new PointF(x, y));
          break;
        }
      }
      // raha mila 2, andeha eo anoloan'ny famantarana
      if (posts.Count < 2) posts.Add(new PointF(sign.X + 18, sign.Y + 40));
      if (posts.Count < 2) posts.Add(new PointF(sign.X - 18, sign.Y + 40));
      return posts;
    }

    // Manangana pompiste : 2 amin'ny station rehetra akaikin'ny mpilalao
    void SpawnPompistes() {
      if (title) return;
      for (int i = 0; i < w.stationSigns.Count; i++) {
        PointF sign = w.stationSigns[i];
        // Only stations within 620 of the player are filled. Existing attendants are counted by
        // purpose and pi so a station never exceeds two. New ones take posts from index `have` up.
        if (U.Dist(sign.X, sign.Y, px, py) > 620) continue;
        int have = 0;
        foreach (Ped q in peds) if (q.purpose == (int)Pur.Pump && q.pi == i) have++;
        if (have >= 2) continue;
        List<PointF> posts = PompistePosts(i);
        for (int k = have; k < 2 && k < posts.Count; k++) {
          PointF post = posts[k];
          Ped p = NewPed(0, post.X, post.Y);
          p.purpose = (int)Pur.Pump; p.pi = i; p.job = 16;
          p.state = 0; p.dir = 0;
          // The single path entry is the attendant's anchor, which PompisteAI walks back to.
          p.path = new List<PointF> { new PointF(post.X, post.Y) };
          peds.Add(p);
        }
      }
    }

    bool PompisteAI(Ped p, float dt) {
      // Returns false for state 2 or above, so this routine does not drive the ped then.
      if (p.state >= 2) return false;
      PointF anchor = p.path != null && p.path.Count > 0 ? p.path[0] : new PointF(p.x, p.y);
      float tx = anchor.X - p.x, ty = anchor.Y - p.y, len = (float)Math.Sqrt(tx * tx + ty * ty);
      if (len > 3f) {
        float sp = 40f;
        // Moves at most 40 px/s toward the anchor without overshooting. If the step is blocked,
        // the ped jumps straight onto the anchor.
        float nx = p.x + tx / len * Math.Min(len, sp * dt);
        float ny = p.y + ty / len * Math.Min(len, sp * dt);
        if (PedFree(nx, ny, false, p)) { p.x = nx; p.y = ny; }
        else { p.x = anchor.X; p.y = anchor.Y; }
        p.animT += dt * sp * 0.2f; p.state = 1;
        // Facing follows the larger axis of movement: 2 toward smaller x, 3 toward larger x, 1
        // toward smaller y, 0 toward larger y.
        if (Math.Abs(tx) > Math.Abs(ty)) p.dir = tx < 0 ? 2 : 3; else p.dir = ty < 0 ? 1 : 0;
        return true;
      }
      p.state = 0; p.animT = 0;
      // At the post, the attendant faces the player's car, or the player on foot, within 90. It
      // may greet a car that is slower than 20 and within 60, with a 1 in 240 chance per call.
      float carx = pcar != null ? pcar.x : px, cary = pcar != null ? pcar.y : py;
      float d = U.Dist(carx, cary, p.x, p.y);
      if (d < 90f) {
        float fx = carx - p.x, fy = cary - p.y;
        if (Math.Abs(fx) > Math.Abs(fy)) p.dir = fx < 0 ? 2 : 3; else p.dir = fy < 0 ? 1 : 0;
        if (pcar != null && Math.Abs(pcar.spd) < 20 && d < 60 && p.sayT <= 0 && rnd.Next(240) == 0) {
          string[] phr = { "Tongasoa ! Feno ve ? (Le plein ?)", "Lasantsy ve sa gazoila ? (Essence ou gazole ?)", "Mihantona kely, tompoko ! (Un instant !)" };
          p.say = phr[rnd.Next(phr.Length)]; p.sayT = 2f;
        }
      } else {
        p.t -= dt;
        // When no one is near, it turns to a random direction every 3 to 8 seconds.
        if (p.t <= 0) { p.t = 3f + (float)rnd.NextDouble() * 5f; p.dir = rnd.Next(4); }
      }
      return true;
    }

    public string TestPompistes(Action<float> run, Action<string> shot) {
      string log = "stations : " + w.stationSigns.Count + "\r\n";
      int ok = 0;
      for (int i = 0; i < w.stationSigns.Count; i++) {
        PointF sign = w.stationSigns[i];
        // Moves the player 60 px below each sign and runs 1.5 s so SpawnPompistes can act, then
        // counts attendants. At the first station it also opens a dialogue with an attendant and
        // captures both screens.
        TestGoto(sign.X, sign.Y + 60);
        run(1.5f);
        int have = 0;
        foreach (Ped p in peds) if (p.purpose == (int)Pur.Pump && p.pi == i) have++;
        if (have == 2) ok++;
        log += "  station " + i + " (" + w.Zone(sign.X, sign.Y + 40) + ") : pompistes = " + have + "\r\n";
        if (i == 0) {
          shot("pa_pompistes.png");
          Ped target = null;
          foreach (Ped p in peds) if (p.purpose == (int)Pur.Pump) { target = p; break; }
          if (target != null) {
            px = target.x + 14; py = target.y; TalkCitizen(target); run(0.05f);
            log += "  dialogue : " + (shop != null ? shopTitle + " (" + shop.Count + " choix)" : "NON") + "\r\n";
            shot("pb_pompiste_menu.png");
            shop = null;
          }
        }
      }
      log += "stations avec 2 pompistes : " + ok + " / " + w.stationSigns.Count;
      return log;
    }

    /// <summary>
    /// Records who hit the player last and when. PvpDeathDrop only uses this record within 6 units
    /// of gt.
    /// </summary>
    void PvpNoteHit(int id, string name) { lastHitId = id; lastHitT = gt; lastHitName = name; }

    void PvpDeathDrop() {
      // lastHitId is cleared before dropping, so one hit record yields at most one drop.
      if (!netOn || !pvpOn || lastHitId == 0 || gt - lastHitT > 6) return;
      lastHitId = 0;
      // Integer percentage, rounded down. For example, 12345 Ar at 10 percent drops 1234. Small
      // amounts round to 0 and drop nothing.
      int amt = money * PVP_DROP_PCT / 100;
      if (amt <= 0) return;
      money -= amt;
      var d = new NetDrop { owner = netId, seq = ++dropSeq, amount = amt, ownerName = netName, life = 120 };
      d.x = pcar != null ? pcar.x : px; d.y = pcar != null ? pcar.y : py;
      netDrops[d.Key] = d;
      DropSend(0, d, 0);
      Say("Tu as lache " + Fmt(amt) + " Ar par terre (" + PVP_DROP_PCT + "% de ton argent) !", Color.OrangeRed);
    }

    /// <summary>
    /// Message layout: DropMagic, kind, session, owner, seq. Then kind 0 (announce) adds position,
    /// amount, owner name and life; kind 1 (claim) adds the claimer id; kind 2 (result) adds the
    /// winner and amount.
    /// </summary>
    void DropSend(byte kind, NetDrop d, int who) {
      if (netSock == null) return;
      MemoryStream ms = new MemoryStream();
      BinaryWriter bw = new BinaryWriter(ms);
      bw.Write(DropMagic); bw.Write(kind); bw.Write(netSession); bw.Write(d.owner); bw.Write(d.seq);
      if (kind == 0) {
        bw.Write(d.x); bw.Write(d.y); bw.Write(d.amount); bw.Write(d.ownerName ?? ""); bw.Write(d.life);
      } else if (kind == 1) bw.Write(who);
      else { bw.Write(d.winner); bw.Write(d.amount); }
      bw.Flush();
      NetBroadcast(ms.ToArray(), null);
    }

    void DropRead(byte[] b, int len) {
      try {
        // Skips the first four bytes of the message before reading the kind.
        BinaryReader r = new BinaryReader(new MemoryStream(b, 4, len - 4));
        byte kind = r.ReadByte(); int sess = r.ReadInt32();
        int own = r.ReadInt32(), seq = r.ReadInt32();
        if (!netOn || sess != netSession) return;
        // The uint cast keeps a negative seq from filling the owner's high bits. For example,
        // owner 3 and seq 7 give 3 * 2^32 + 7.
        long key = ((long)own << 32) | (uint)seq;
        NetDrop d;
        netDrops.TryGetValue(key, out d);
        if (kind == 0) {
          float x = r.ReadSingle(), y = r.ReadSingle(); int am = r.ReadInt32();
          string nm = r.ReadString(); float life = r.ReadSingle();
          // Own echoes, and drops whose result has already been handled, are ignored, so a
          // repeated announce cannot bring back a settled drop.
          if (own == netId || dropCredited.Contains(key)) return;
          if (d == null) {
            d = new NetDrop { owner = own, seq = seq, ownerName = nm };
            netDrops[key] = d;
            if (U.Dist(x, y, px, py) < 400) Say(nm + " a lache " + Fmt(am) + " Ar par terre !", Color.Gold);
          }
          if (d.winner != 0) return;   // efa nifaninana ny hafa
          // Incoming amounts are clamped to 0..100000000 and life is clamped to at most 120.
          d.x = x; d.y = y; d.amount = Math.Max(0, Math.Min(am, 100000000)); d.life = Math.Min(life, 120);
        } else if (kind == 1) {
          int w = r.ReadInt32();
          // Only the owner handles claims. The first claimer becomes the winner, and later claims
          // get the same result sent again.
          if (own != netId || d == null) return;
          if (d.winner == 0) {
            d.winner = w; d.keep = DROP_KEEP;
            NetPlayer pl; string nm = netPeers.TryGetValue(w, out pl) ? pl.name : "Quelqu'un";
            Say(nm + " a ramasse ton argent (" + Fmt(d.amount) + " Ar).", Color.Salmon);
          }
          DropSend(2, d, 0);
        } else if (kind == 2) {
          int w = r.ReadInt32(), am = r.ReadInt32();
          // Non-owners forget the drop. Only the named winner is paid, and dropCredited.Add
          // returning false blocks a second payment. Pay is capped at the amount known locally.
          if (own == netId) return;
          netDrops.Remove(key);
          if (w == netId && d != null && dropCredited.Add(key)) {
            int got = Math.Max(0, Math.Min(am, d.amount));
            money += got;
            Say("Tu ramasses " + Fmt(got) + " Ar" + (d.ownerName != "" ? " de " + d.ownerName : "") + " !", Color.Gold);
          } else dropCredited.Add(key);
        }
      } catch { }
    }

    void DropTick(float dt) {
      if (netDrops.Count == 0) return;
      // Leaving network play discards all drops.
      if (!netOn) { netDrops.Clear(); return; }
      bool here = !title && inside == null && health > 0 && overlayT <= 0;
      var gone = new List<long>();
      foreach (NetDrop d in netDrops.Values) {
        if (d.Mine(netId)) {
          // A settled own drop is kept for DROP_KEEP seconds, so late claims still get a result,
          // and is then removed.
          if (d.winner != 0) {         // nifaninana : miandry ny fanamarinana
            d.keep -= dt;
            if (d.keep <= 0) gone.Add(d.Key);
            continue;
          }
          d.life -= dt; d.resend -= dt;
          // If no one takes it before life runs out, the money goes back to the owner and winner
          // -1 is broadcast.
          if (d.life <= 0) {            // tsy nisy nandray : miverina aminao
            d.winner = -1; d.keep = DROP_KEEP;
            money += d.amount;
            DropSend(2, d, 0);
            Say("Personne n'a ramasse ton argent : " + Fmt(d.amount) + " Ar te reviennent.", Color.LightGreen);
            continue;
          }
          // The announce is repeated every 1.5 s while the drop is open.
          if (d.resend <= 0) { d.resend = 1.5f; DropSend(0, d, 0); }
          // The owner can pick up their own drop on foot. This settles it locally with no claim
          // message.
          if (here && overlayT <= 0 && U.Dist(d.x, d.y, px, py - 4) < 12 && pcar == null) {
            d.winner = netId; d.keep = DROP_KEEP;
            money += d.amount;
            DropSend(2, d, 0);
            Say("Tu recuperes ton argent : " + Fmt(d.amount) + " Ar.", Color.LightGreen);
          }
          continue;
        }
        d.life -= dt;
        // Another player's drop is forgotten 5 s after its life ends, even if no result arrived.
        if (d.life < -5) { gone.Add(d.Key); continue; }
        d.claimT -= dt;
        float cx = pcar != null ? pcar.x : px, cy = pcar != null ? pcar.y : py - 4;
        // Claims are only requests and are sent at most every 0.5 s. Money arrives with the
        // owner's kind 2 reply. In a car, the pickup radius is 18.
        if (here && d.claimT <= 0 && U.Dist(d.x, d.y, cx, cy) < (pcar != null ? 18 : 12)) {
          d.claimT = 0.5f;
          DropSend(1, d, netId);
        }
      }
      // Removal waits until after the loop because the dictionary cannot change while it is being
      // enumerated.
      for (int i = 0; i < gone.Count; i++) netDrops.Remove(gone[i]);
    }

    void DrawNetDrops() {
      foreach (NetDrop d in netDrops.Values) {
        // Settled drops are hidden, and drops outside the 480x270 view plus a 30 px margin are not
        // drawn.
        if (d.winner != 0) continue;
        if (d.x < ox - 30 || d.x > ox + 480 + 30 || d.y < oy - 30 || d.y > oy + 270 + 30) continue;
        Ring(d.x, d.y + 2, 10f + (float)Math.Sin(gt * 5) * 1.5f, U.C(255, 220, 60));
        Shadow(d.x, d.y + 2, 8, 2);
        float bob = (float)Math.Sin(gt * 5 + d.x) * 2;
        Blit(Art.Money, (int)d.x - 9 - ox, (int)(d.y - 5 + bob) - oy, false, 1f);
        Blit(Art.Money, (int)d.x - 1 - ox, (int)(d.y - 7 + bob) - oy, false, 1f);
        Blit(Art.Money, (int)d.x - 5 - ox, (int)(d.y - 10 + bob) - oy, false, 1f);
      }
    }

    public bool QCardOpen { get { return qCard.Count > 0; } }

    static QObj O(string t, Func<Game, bool> ok, Func<Game, string> prog = null) {
      return new QObj { txt = t, ok = ok, prog = prog };
    }

    static string Pr(long v, long max) {
      // Thousands separators become plain spaces whether the culture uses a comma or a no-break
      // space. v is capped at max. For example, Pr(1500, 1000) gives "1 000 / 1 000".
      Func<long, string> f = n => n.ToString("N0").Replace(",", " ").Replace("\u00A0", " ");
      return f(Math.Min(v, max)) + " / " + f(max);
    }

    void QuestReset() {
      qChap = 0; qFlags = 0; qDist = 0;
      qIntro = false; qHide = false;
      qCard.Clear();
      // -1 marks the previous values as unknown, so the first tick after a reset or load sets no
      // flags.
      qPrevHunger = qPrevThirst = qPrevFuel = -1;
    }

    void QFlag(int f) { qFlags |= f; }

    void QSave(Action<string, object> A) {
      // qDist is saved as an int, so any fraction is lost.
      A("qChap", qChap); A("qFlags", qFlags); A("qDist", (int)qDist);
      A("qIntro", qIntro ? 1 : 0); A("qHide", qHide ? 1 : 0);
    }

    void QLoad(Dictionary<string, string> d) {
      // A chapter of 5 means the story is finished. Loaded values are clamped to 0..5.
      qChap = Math.Max(0, Math.Min(5, In(d, "qChap", 0)));
      qFlags = In(d, "qFlags", 0);
      qDist = Math.Max(0, In(d, "qDist", 0));
      qIntro = In(d, "qIntro", 0) == 1;
      qHide = In(d, "qHide", 0) == 1;
      qCard.Clear();
      qPrevHunger = qPrevThirst = qPrevFuel = -1;
    }

    void QuestTick(float dt) {
      // In network play, ExtraOn is turned off and build mode is forced off every tick, even on
      // the title screen.
      World.ExtraOn = !netOn;
      if (netOn) buildMode = false;
      if (title || overlayT > 0) return;
      // Flag bits: 1 inventory opened, 2 hunger or thirst rose by more than 2 since the last tick,
      // 4 car fuel rose by more than 8, 8 any cargo held.
      if (invOpen) QFlag(1);
      if (qPrevHunger >= 0 && (hunger > qPrevHunger + 2 || thirst > qPrevThirst + 2)) QFlag(2);
      qPrevHunger = hunger; qPrevThirst = thirst;
      if (pcar != null) {
        if (qPrevFuel >= 0 && pcar.fuel > qPrevFuel + 8) QFlag(4);
        qPrevFuel = pcar.fuel;
      } else qPrevFuel = -1;
      foreach (int n in cargo) if (n > 0) { QFlag(8); break; }
      if (pcar != null) {
        if (pcar == ownedCar) {
          // Only movement in the owned car counts. Steps of 40 px or more are ignored as jumps. A
          // 32 px step adds 32 / 16 * 10 = 20 to qDist.
          float mx = pcar.x - qLastX, my = pcar.y - qLastY;
          float step = (float)Math.Sqrt(mx * mx + my * my);
          if (step < 40) qDist += step / 16f * 10f;
        }
        qLastX = pcar.x; qLastY = pcar.y;
      }
      // Tracking above runs every tick, but intros and objective checks wait while any menu,
      // dialogue or card is open.
      if (invOpen || paused || shop != null || dlg.Count > 0 || qCard.Count > 0) return;
      // qIntro is saved, so the first chapter card is queued only once per game.
      if (!qIntro) {
        qIntro = true;
        if (qChap < 5) QCardChapter(qChap, false);
        return;
      }
      // Objectives are checked every 0.5 s. Every objective of the current chapter must pass
      // before the reward is paid and the next chapter's cards are queued.
      qT -= dt;
      if (qT > 0) return;
      qT = 0.5f;
      if (qChap >= 5) return;
      QChap ch = QC[qChap];
      foreach (QObj o in ch.obj) if (!o.ok(this)) return;
      money += ch.reward;
      Say(ch.title + " termine ! +" + Fmt(ch.reward) + " Ar", Color.Gold);
      Log("Histoire : " + ch.title + " termine (+" + Fmt(ch.reward) + " Ar)");
      // Headless runs (TestMode) drive the game with keys that a card would take, and a card
      // stops the world until it is read: they get no cards.
      if (!TestMode) { foreach (string s in ch.outro) qCard.Enqueue(s); qCard.Enqueue("RECOMPENSE : +" + Fmt(ch.reward) + " Ar"); }
      qChap++;
      if (qChap < 5) QCardChapter(qChap, true);
    }

    void QCardChapter(int c, bool chain) {
      if (TestMode) return;
      qCard.Enqueue("~ " + QC[c].title.ToUpper() + " ~\n" + QC[c].sub);
      foreach (string s in QC[c].intro) qCard.Enqueue(s);
    }

    bool QuestCardInput() {
      if (qCard.Count == 0) return false;
      // Each listed key removes one card. The method returns true while cards remain and false
      // once the queue is empty.
      if (Hit(Keys.Enter) || Hit(Keys.E) || Hit(Keys.Space) || Hit(Keys.Escape)) qCard.Dequeue();
      return true;
    }
  }
}
