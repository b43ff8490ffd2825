/*
 * Holds money, wages and the townspeople's jobs, places and directions, and the road routes of
 * buses and convoys. Money refuses a charge the player can't pay; Pay applies the Premium rate to
 * a wage; Work runs a citizen's paid job (odd-job rules) or paid service. Route finds a node path
 * over w.nodes with Dijkstra (rooted at the destination, read back with PathTo) and keeps it in
 * routeCache under the caller's key. A convoy (Ship) carries its path with cum, the distance from
 * the first node to each node, and len; prog is the distance covered. Without a truck on the road
 * prog follows the timer left/total; while its truck drives (SpawnRouted), prog follows the
 * truck's remaining waypoints (WpLeft).
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace GasyCity
{
    partial class Game
    {
        // Premium wage rate, in percent of the base pay.
        const int PREMIUM_PCT = 150;

        //--- Argent et travail --------------------------------------------------
        /// <summary>
        /// Adds delta to the money in hand. A charge (negative delta) larger than the money is
        /// refused with a message and returns false.
        /// </summary>
        bool Money(int delta)
        {
            if (delta < 0 && money + delta < 0) { Say("Tsy ampy ny vola ! (Pas assez d'argent)", Color.Salmon); return false; }
            money += delta;
            return true;
        }

        /// <summary>
        /// The wage actually paid for a base amount: PREMIUM_PCT percent of it for Premium players,
        /// so Pay(5000) gives 7500 with Premium and 5000 without.
        /// </summary>
        public int Pay(int b) { return premium ? b * PREMIUM_PCT / 100 : b; }

        /// <summary>
        /// A citizen's job or service from CitizenMenu; key names the workplace. With pay above 0
        /// it is a paid job that OddJob runs under the odd-job rules; a paid entry with no cost is
        /// the sale of a mango. With pay 0 it is a service the player pays for: the time and costs
        /// apply and true is returned so ShopInput charges the entry's price. thanks is formatted
        /// with {0} the citizen's name and {1} the amount.
        /// </summary>
        bool Work(string key, int minutes, int pay, float hungerCost, float thirstCost, string thanks)
        {
            Ped p = ShopPed();
            string who = p != null ? p.pname : (shopTitle ?? "").Split('-')[0].Trim();
            if (pay > 0 && hungerCost <= 0 && thirstCost <= 0)
            {
                if (inv[0] <= 0) return false;
                inv[0]--; time += minutes; money += pay;
                Say(string.Format(thanks, who, Fmt(pay)), Color.LightGreen);
                return false;
            }
            // A paid job runs under the odd-job rules.
            if (pay > 0) return p != null && OddJob(p, minutes, pay, hungerCost, thirstCost, thanks);
            int price = shop != null && shopSel >= 0 && shopSel < shop.Count ? shop[shopSel].price : 0;
            time += minutes; hunger = Math.Max(0, hunger - hungerCost); thirst = Math.Max(0, thirst - thirstCost);
            // The consultation puts the health back to the maximum.
            if (key == "diag_centre") health = 100;
            Say(string.Format(thanks, who, Fmt(price)), Color.LightGreen);
            return true;
        }

        // The citizen whose menu is open: the nearest named one whose name starts the shop title.
        Ped ShopPed()
        {
            if (shopTitle == null) return null;
            Ped best = null; float bd = 120f;
            foreach (Ped p in peds)
            {
                if (p.kind != 0 || p.job < 0 || string.IsNullOrEmpty(p.pname) || !shopTitle.StartsWith(p.pname + " - ")) continue;
                float d = U.Dist(p.x, p.y, px, py);
                if (d < bd) { bd = d; best = p; }
            }
            return best;
        }

        /// <summary>
        /// Vehicle types parked as fixtures by ParkFixed (helicopters, boats, tanks), which the
        /// clean-ups never remove.
        /// </summary>
        bool Fixed(int type) { return type == 5 || type == 6 || type == TANK; }

        //--- Lieux et directions -------------------------------------------------
        /// <summary>
        /// Direction and distance from the player to the pixel point (x, y), with the same compass
        /// rule as TreasureHint, e.g. "au nord-est, a 120 pas".
        /// </summary>
        string Way(float x, float y)
        {
            float dx = x - px, dy = y - py, bd = U.Dist(px, py, x, y);
            string dir = (dy < -bd * 0.4f ? "au nord" : dy > bd * 0.4f ? "au sud" : "") + (dx > bd * 0.4f ? (dy < -bd * 0.4f || dy > bd * 0.4f ? "-est" : "a l'est") : dx < -bd * 0.4f ? (dy < -bd * 0.4f || dy > bd * 0.4f ? "-ouest" : "a l'ouest") : "");
            if (dir == "") return "juste ici";
            return dir + ", a " + (int)(bd / 16) + " pas";
        }

        /// <summary>
        /// The town (TW constant) nearest the pixel point (x, y); TW.Pos is in tiles.
        /// </summary>
        int AreaOf(float x, float y)
        {
            int best = 0; float bd = 1e9f;
            for (int t = 0; t < TW.N; t++) { float d = U.Dist(TW.Pos[t].X * 16, TW.Pos[t].Y * 16, x, y); if (d < bd) { bd = d; best = t; } }
            return best;
        }

        /// <summary>
        /// Deep countryside: outside Tana and more than 48 tiles from every town, where the ox
        /// carts go.
        /// </summary>
        bool FarCountry(float x, float y)
        {
            if (World.InCity((int)(x / 16), (int)(y / 16))) return false;
            for (int t = 0; t < TW.N; t++) if (U.Dist(TW.Pos[t].X * 16, TW.Pos[t].Y * 16, x, y) < 48 * 16) return false;
            return true;
        }

        /// <summary>
        /// Minutes since the start of day 0, so waits survive midnight.
        /// </summary>
        float AbsMin() { return day * 1440f + time; }

        //--- Itineraires ----------------------------------------------------------
        /// <summary>
        /// Node path over w.nodes from the node nearest from to the node nearest to, cached in
        /// routeCache under key; null when there is none (the miss is cached too).
        /// </summary>
        List<int> Route(long key, PointF from, PointF to)
        {
            List<int> path;
            if (routeCache.TryGetValue(key, out path)) return path;
            path = null;
            int st = NearestNode(from.X, from.Y), dn = NearestNode(to.X, to.Y);
            if (st >= 0 && dn >= 0 && st != dn)
            {
                int[] dist; int[] prev = Dijkstra(dn, out dist);
                path = PathTo(st, prev, dn);
                if (path != null && path.Count < 2) path = null;
            }
            routeCache[key] = path;
            return path;
        }

        /// <summary>
        /// Gives the convoy its road path (or none) with cum and len, and starts prog at 0.
        /// </summary>
        void AttachRoute(Ship sh, List<int> path)
        {
            sh.path = path; sh.prog = 0; sh.cum = null; sh.len = 0;
            if (path == null) return;
            sh.cum = new float[path.Count];
            for (int i = 1; i < path.Count; i++)
            {
                Node a = w.nodes[path[i - 1]], b = w.nodes[path[i]];
                sh.cum[i] = sh.cum[i - 1] + U.Dist(a.X, a.Y, b.X, b.Y);
            }
            sh.len = sh.cum[path.Count - 1];
        }

        /// <summary>
        /// Position of the convoy at prog along its path; seg is the index in path of the node the
        /// current edge starts from.
        /// </summary>
        PointF ShipPos(Ship s, out int seg)
        {
            seg = 0;
            if (s.path == null || s.path.Count == 0) return PointF.Empty;
            Node a = w.nodes[s.path[0]];
            if (s.path.Count < 2 || s.cum == null) return new PointF(a.X, a.Y);
            float d = U.Cl(s.prog, 0, s.len);
            int i = 0;
            while (i < s.path.Count - 2 && s.cum[i + 1] <= d) i++;
            seg = i;
            a = w.nodes[s.path[i]]; Node b = w.nodes[s.path[i + 1]];
            float sl = s.cum[i + 1] - s.cum[i], t = sl > 0 ? U.Cl((d - s.cum[i]) / sl, 0, 1) : 0;
            return new PointF(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t);
        }

        /// <summary>
        /// Advances a convoy by dt. While its truck drives, prog is read from the truck and left
        /// is what remains of total at that point; a truck that is gone or wrecked lets go of the
        /// convoy. Otherwise left counts down and prog follows it, never going back.
        /// </summary>
        void ShipProgress(Ship s, float dt)
        {
            if (s.car != null && (s.car.wreck || !cars.Contains(s.car))) { if (s.car.ship == s) s.car.ship = null; s.car = null; }
            if (s.car != null)
            {
                if (s.path != null && s.len > 0)
                {
                    s.prog = Math.Max(s.prog, s.len - WpLeft(s.car));
                    s.left = Math.Min(s.left, s.total * (1 - Math.Min(1f, s.prog / s.len)));
                }
                return;
            }
            s.left -= dt;
            if (s.path == null || s.len <= 0 || s.total <= 0) return;
            float p = s.len * (1 - Math.Max(0f, s.left) / s.total);
            if (p < s.prog) s.left = s.total * (1 - s.prog / s.len);
            else s.prog = p;
        }

        /// <summary>
        /// Unloads an arrived convoy: a tanker fills its station, a truck or trader adds its goods
        /// to the destination town's stock.
        /// </summary>
        void ShipArrived(Ship s)
        {
            if (s.car != null && s.car.ship == s) s.car.ship = null;
            if (s.station >= 0)
            {
                if (stationFuel != null && s.station < stationFuel.Length) stationFuel[s.station] = 100f;
                Log("La citerne a livre l'essence a la station-service");
                return;
            }
            stock[s.to, s.g] += s.q;
            Log((s.path != null ? (s.g == 5 ? "La citerne" : "Le camion") : "Le commercant") + " livre " + s.q + " " + GD.Unit[s.g] + "s de " + GD.Short[s.g] + " a " + TW.Short[s.to]);
        }

        /// <summary>
        /// Puts an AI vehicle of type and variant on the right lane at node path[si], heading for
        /// path[si+1], and routes it to the end of path. Returns null when the spot is blocked.
        /// </summary>
        Car SpawnRouted(int type, int variant, List<int> path, int si)
        {
            if (path == null || si < 0 || si + 1 >= path.Count) return null;
            Node a = w.nodes[path[si]], b = w.nodes[path[si + 1]];
            float sx = Math.Sign(b.x - a.x), sy = Math.Sign(b.y - a.y);
            Car c = new Car();
            c.type = type; c.variant = variant; c.hp = CT[type].hp; c.driver = 1;
            c.x = a.X - sy * 8f; c.y = a.Y + sx * 8f;
            c.ang = (float)Math.Atan2(sy, sx);
            if (!CarFree(c, c.x, c.y, c.ang)) return null;
            foreach (Car o in cars) if (U.Dist(o.x, o.y, c.x, c.y) < 40) return null;
            c.spd = CT[type].ai * 0.7f;
            SetRoute(c, path.GetRange(si, path.Count - si));
            cars.Add(c);
            return c;
        }

        /// <summary>
        /// Length in pixels of what the car still has to drive along its waypoints.
        /// </summary>
        float WpLeft(Car c)
        {
            float d = 0, x = c.x, y = c.y;
            foreach (float[] p in c.wp) { d += U.Dist(x, y, p[0], p[1]); x = p[0]; y = p[1]; }
            return d;
        }
    }
}
