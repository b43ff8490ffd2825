/*
 * Places cash machines at the kerb and runs their prompt, collision, drawing and cash menu. It
 * also parks tanks, lets them fire shells and crush vehicles, and sends, receives and filters
 * player-versus-player hits between peers. The night healer's hut, shop, timed boosts and potions
 * are handled here too. BuildAtms must run first, since AtmFoot, AtmSolid and ExtraDrawables all
 * treat a null atms list as no machines. Outgoing hits from NetBulletHit, NetMelee and NetBlast
 * all pass through SendHit, and HitRead applies incoming ones only after its own target, session,
 * sequence and team checks. Boost timers are absolute game minutes from Now(), read by the *On
 * checks, by Left and Dur, and by FanafodyTick through lastHp.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace GasyCity
{
    partial class Game
    {
        // ---------------------------------------------------------------------------------------
        void BuildAtms() {
            // Starts from an empty list on every call, so rebuilding never duplicates machines.
            atms = new List<PointF>();
            // Bus stops must exist first because candidate tiles close to a stop are rejected
            // below.
            if (busStops == null) BuildBusStops();    // un distributeur reste loin des arrets de bus
            List<Point> cand = new List<Point>();
            // A candidate is a road tile with sidewalk directly above it, so the machine stands at
            // the kerb; the two-tile margin keeps the ty-1 and tx±1 lookups inside the map.
            for (int ty = 2; ty < World.N - 2; ty++) for (int tx = 2; tx < World.N - 2; tx++) {
                if (w.T[tx, ty] != TL.ROAD || w.T[tx, ty - 1] != TL.SIDEWALK) continue;
                // The sidewalk tile above, and its left and right neighbours, must all be free of
                // the wall flag.
                if ((w.M[tx, ty - 1] & World.M_WALL) != 0 || (w.M[tx - 1, ty - 1] & World.M_WALL) != 0
                    || (w.M[tx + 1, ty - 1] & World.M_WALL) != 0) continue;
                // Only tiles in the city area or inside a town qualify.
                if (!World.InCity(tx, ty) && !w.InTown(tx, ty)) continue;
                bool stop = false;
                // Any stop within 64 horizontally of the tile centre and under 40 on the vertical
                // check disqualifies the tile.
                foreach (BusStop st in busStops)
                    if (Math.Abs(st.sx - (tx * 16 + 8)) < 64 && Math.Abs(st.sy - ty * 16) < 40) { stop = true; break; }
                if (!stop) cand.Add(new Point(tx, ty));
            }
            // Kept only as a count of possible spots.
            atmCand = cand.Count;   // combien de postes possibles
            // A fixed seed gives the same layout every time the same candidate list is built.
            Random ar = new Random(2026);
            // True only when every machine already placed is at least 330 px from the candidate's
            // pixel position.
            Func<Point, bool> spaced = p => { foreach (PointF a in atms) if (U.Dist(a.X, a.Y, p.X * 16 + 8, p.Y * 16) < 330) return false; return true; };
            Point best = Point.Empty; float bestD = 1e9f;
            foreach (Point d in cand) {
                // Measured in tile units, from the candidate to a point 7 tiles right of bankB's
                // left edge on its bottom row.
                float dd = U.Dist(d.X, d.Y, w.bankB.X + 7, w.bankB.Bottom);
                if (dd < bestD) { bestD = dd; best = d; }
            }
            // The first machine is added only if some candidate lies within 12 tiles of the bank;
            // with no candidates bestD stays at 1e9 and nothing is added.
            if (bestD < 12) atms.Add(new PointF(best.X * 16 + 8, best.Y * 16));   // le premier, devant la BRED
            // ensuite, bien espaces : jusqu'a 12 dans Tana et deux par chef-lieu
            for (int tries = 0; tries < cand.Count * 2; tries++) {
                // Draws with repetition, capped at twice the candidate count; with zero candidates
                // the loop never runs, so ar.Next(0) is never reached.
                Point d = cand[ar.Next(cand.Count)];
                if (!spaced(d)) continue;
                // Existing machines are counted within the candidate's own zone: city machines if
                // it is in the city, otherwise machines outside the city that share a town
                // rectangle with it.
                bool inTana = World.InCity(d.X, d.Y);
                int nearby = 0;
                foreach (PointF a in atms) {
                    int ax = (int)(a.X / 16), ay = (int)(a.Y / 16);
                    bool at = inTana ? World.InCity(ax, ay) : !World.InCity(ax, ay) && SameTown(ax, ay, d.X, d.Y);
                    if (at) nearby++;
                }
                // The cap is 12 machines for the city and 2 per town.
                if (nearby < (inTana ? 12 : 2)) atms.Add(new PointF(d.X * 16 + 8, d.Y * 16));
            }
        }

        // les deux tuiles sont-elles dans le meme chef-lieu ?
        bool SameTown(int ax, int ay, int bx, int by) {
            // True only when one single town rectangle contains both tiles.
            foreach (TownArea z in w.towns) if (z.r.Contains(ax, ay) && z.r.Contains(bx, by)) return true;
            return false;
        }

        // distributeur a portee : prompt, retrait / depot du compte
        bool AtmFoot() {
            // Null before BuildAtms has run.
            if (atms == null) return false;
            foreach (PointF a in atms) {
                // In range means within 12 px horizontally, with the player's feet between 2 px
                // above and 22 px below the machine point, i.e. standing on the road just below
                // it.
                if (Math.Abs(a.X - px) >= 12 || py - a.Y <= -2 || py - a.Y >= 22) continue;
                prompt = "[E] Distributeur BRED (compte : " + Fmt(bankMoney) + " Ar)";
                // Only the first machine in range counts; true is returned only when E opened the
                // menu, otherwise the prompt is left set and false returned.
                if (Hit(Keys.E)) { OpenAtm(); return true; }
                return false;
            }
            return false;
        }

        bool AtmSolid(float x, float y) {
            // Machines block movement outdoors only.
            if (atms == null || inside != null) return false;   // pas dans les interieurs
            // The blocking box is under 10 horizontally and from 2 px above to 8 px below
            // the machine point.
            foreach (PointF a in atms)
                if (Math.Abs(x - a.X) < 10f && y - a.Y > -2 && y - a.Y < 8) return true;
            return false;
        }

        void OpenAtm() {
            // OpenShop takes a builder, so the balances in the labels are read when the list is
            // built.
            OpenShop("Distributeur BRED (cash point)", () => {
            List<ShopItem> o = new List<ShopItem>();
            // An information row: price 0 and an action that does nothing.
            o.Add(new ShopItem("Solde du compte : " + Fmt(bankMoney) + " Ar   |   sur toi : " + Fmt(money) + " Ar", 0, () => false));
            // Three fixed withdrawal amounts, with 50000 in the middle.
            foreach (int v in new int[] { 10000, 50000, 200000 }) {
                // Each closure captures its own copy of the amount.
                int vv = v;
                o.Add(new ShopItem("Retirer " + Fmt(vv) + " Ar  (frais " + ATM_FEE + " Ar)", 0, () => {
                    // The fee is charged on top of the amount: a balance of exactly 10000 cannot
                    // withdraw 10000.
                    if (bankMoney < vv + ATM_FEE) { Say("Solde insuffisant.", Color.Salmon); return false; }
                    bankMoney -= vv + ATM_FEE; money += vv;
                    Say("Billets retires : " + Fmt(vv) + " Ar", Color.LightGreen); return false;
                }));
            }
            // Offered only when the balance exceeds the fee; it pays out the balance minus the fee
            // and empties the account, and g is checked again because the balance may have changed
            // since the list was built.
            if (bankMoney > ATM_FEE) o.Add(new ShopItem("Retirer tout (" + Fmt(bankMoney - ATM_FEE) + " Ar)", 0, () => {
                int g = bankMoney - ATM_FEE; if (g <= 0) return false;
                money += g; bankMoney = 0; Say("Billets retires : " + Fmt(g) + " Ar", Color.LightGreen); return false;
            }));
            // Deposits carry no fee.
            if (money > 0) o.Add(new ShopItem("Deposer tout ton liquide (" + Fmt(money) + " Ar)", 0, () => {
                if (money <= 0) return false;
                bankMoney += money;
                // The message is built before money is zeroed, so it shows the amount deposited;
                // swapping the two lines would print 0.
                Say("Depose sur ton compte : " + Fmt(money) + " Ar (a l'abri des voleurs)", Color.LightGreen);
                money = 0; return false;
            }));
            // A null action is the close entry.
            o.Add(new ShopItem("Fermer", 0, null));
            return o; });
        }

        // marque d'une station-service : alternance Shell / Jovenna
        public static string StationBrand(int i) { return i % 2 != 0 ? "Shell" : "Jovenna"; }

        string NearStationBrand() {
            // -1 means no station was found, and the fallback label is used.
            int i = NearestStation(px, py);
            return i < 0 ? "Lasantsy" : StationBrand(i);
        }

        // postes des tanks : a cote du deuxieme heliport
        List<PointF> TankSpots() {
            // Empty when there are fewer than two helipads, so no tanks are parked.
            List<PointF> s = new List<PointF>();
            if (w.helipads.Count >= 2) {
                PointF h = w.helipads[1];
                // Two spots 96 px right of the second helipad: one 16 above it and one 36
                // below.
                s.Add(new PointF(h.X + 96, h.Y - 16));
                s.Add(new PointF(h.X + 96, h.Y + 32 + 4));
            }
            return s;
        }

        void ParkTanks() {
            List<PointF> s = TankSpots();
            // Counts live tanks anywhere on the map; spawning stops once that count reaches the
            // number of spots, so wrecked tanks get replaced but a tank driven away still counts.
            int n = 0; foreach (Car c in cars) if (c.type == TANK && !c.wreck) n++;
            for (int i = 0; i < s.Count && n < s.Count; i++) {
                // Spots that already have a parked tank are skipped.
                if (ParkedNear(TANK, s[i])) continue;
                Car t = new Car();
                // The variant alternates with the spot index.
                t.type = TANK; t.variant = i % 2; t.x = s[i].X; t.y = s[i].Y; t.ang = 0;
                t.hp = CT[TANK].hp; t.fuel = 100;
                cars.Add(t); n++;
            }
        }

        void TankFire(Car c) {
            if (!Hit(Keys.ControlKey) && !Hit(Keys.Space)) return;
            // tankNext is an absolute game time, so shells are at least 1.6 apart.
            if (gt < tankNext) { prompt = "Rechargement de l'obus..."; return; }
            tankNext = gt + 1.6f;
            // The shell spawns 30 px ahead along the hull's heading.
            float fx = 30, bx = c.x + (float)Math.Cos(c.ang) * fx, by = c.y + (float)Math.Sin(c.ang) * fx;
            Bullet b = new Bullet(); b.x = bx; b.y = by;
            b.vx = (float)Math.Cos(c.ang) * 360; b.vy = (float)Math.Sin(c.ang) * 360;
            b.life = 1.2f; b.owner = 0; b.rocket = true; b.tank = true;
            bullets.Add(b);
            shake = Math.Max(shake, 7);
            // Recoil slows the tank by 25 per shot.
            c.spd -= 25;                                                     // recul
            // Twelve muzzle particles alternate between a warm colour and grey, thrown forward
            // with random spread.
            for (int i = 0; i < 12; i++) AddPart(bx, by,
                rnd.Next(-50, 51) + (float)Math.Cos(c.ang) * 40, rnd.Next(-50, 51) + (float)Math.Sin(c.ang) * 40,
                0.4f + (float)rnd.NextDouble() * 0.4f, i % 2 == 0 ? U.C(255, 220, 120) : U.C(150, 150, 150), 4);
            // Civilians within 220 px whose state is below 2 are switched to state 2 with a timer
            // of 4.
            foreach (Ped q in peds) if (q.kind == PK.CIV && q.state < 2 && U.Dist(q.x, q.y, c.x, c.y) < 220) { q.state = 2; q.t = 4; }
        }

        // rouler sur les autres vehicules : le tank les ecrase
        void TankCrush(Car c, float dt) {
            // Crushing needs a speed of at least 25 in either direction.
            if (Math.Abs(c.spd) < 25) return;
            foreach (Car o in cars) {
                if (o == c || o.wreck) continue;
                // Type 5 vehicles above altitude 3 are out of reach.
                if (o.type == 5 && o.alt > 3) continue;
                // Other tanks are immune; contact means the centres are closer than the two radii
                // plus 2.
                if (o.type == TANK || U.Dist(o.x, o.y, c.x, c.y) >= CT[c.type].rad + CT[o.type].rad + 2) continue;
                // Damage per frame scales with dt plus a flat 6: at dt 0.016 that is 260*0.016+6 ≈
                // 10.2.
                Damage(o, 260 * dt + 6);
                // crimeCd throttles this, so crushing a police car adds one wanted level at most
                // once every 2 units of cooldown.
                if (o.driver == PK.COP && crimeCd <= 0) { crimeCd = 2; AddWanted(1, "Tu ecrases la police avec un tank !"); }
            }
        }

        // decors tries par y (pieds) : abris de bus, distributeurs et totems des stations-service
        void ExtraDrawables() {
            if (busStops != null) foreach (BusStop st in busStops) {
                // Culled against the 480x270 view plus margins.
                if (st.sx < ox - 50 || st.sx > ox + 480 + 50 || st.sy < oy - 20 || st.sy > oy + 270 + 50) continue;
                Sprite s = XArt.Shelter(st.vert);
                Shadow(st.sx + 2, st.sy + 1, st.vert ? 9 : 18, 3);
                // Vertical shelters are centred on sx, horizontal ones offset by 14; depth
                // is sorted by sy.
                Add(st.sy, s, (int)st.sx - (st.vert ? s.W / 2 : 14) - ox, (int)st.sy - s.H + 2 - oy, false);
            }
            if (atms != null) foreach (PointF a in atms) {
                if (a.X < ox - 20 || a.X > ox + 480 + 20 || a.Y < oy - 30 || a.Y > oy + 270 + 30) continue;
                Sprite s = XArt.Atm();
                // The depth key a.Y+4 puts the machine behind a player whose feet are lower on
                // screen.
                Add(a.Y + 4, s, (int)a.X - s.W / 2 - ox, (int)a.Y + 5 - s.H - oy, false);
            }
            for (int i = 0; i < w.stationSigns.Count; i++) {
                PointF t = w.stationSigns[i];
                // The culling margin is 60 on three sides and 40 above.
                if (t.X < ox - 60 || t.X > ox + 480 + 60 || t.Y < oy - 40 || t.Y > oy + 270 + 60) continue;
                // The totem style alternates with the sign index, in the same way as
                // StationBrand's parity.
                Sprite s = XArt.Totem(i % 2);
                // The totem stands 34 right and 22 below the stored sign point.
                float ax = t.X + 34, ay = t.Y + 22;
                Shadow(ax + 1, ay, 4, 2);
                Add(ay, s, (int)ax - s.W / 2 - ox, (int)ay - s.H + 1 - oy, false);
            }
        }

        // ---------------------------------------------------------------------------------------
        // PvP en reseau

        // joueur en reseau qu'on peut toucher : PvP actif, dehors, et pas un equipier (sauf feu allie)
        bool PvpTarget(NetPlayer p) {
            // Peers indoors, in inB, or with networking or PvP off can never be hit.
            if (!netOn || !pvpOn || p == null || p.inside || p.inB) return false;
            // Team 0 means no team, so everyone is a target; otherwise teammates are spared unless
            // friendly fire is on.
            return friendlyFire || netTeam == 0 || p.team != netTeam;
        }

        // touche : message envoye a tous les pairs
        void SendHit(NetPlayer p, float dmg, string cause) {
            // With no socket, nothing is sent.
            if (netSock == null) return;
            // A rising sequence number lets receivers drop repeated copies of the same hit.
            hitSeq++;
            MemoryStream ms = new MemoryStream();
            BinaryWriter wtr = new BinaryWriter(ms);
            // Layout: magic, sender id, target id, session, sequence, damage, cause string;
            // HitRead skips exactly 4 leading bytes and reads the rest in this order.
            wtr.Write(HitMagic);
            wtr.Write(netId);
            wtr.Write(p.id);
            wtr.Write(netSession);
            wtr.Write(hitSeq);
            wtr.Write(dmg);
            // A null cause is sent as an empty string.
            wtr.Write(cause ?? "");
            wtr.Flush();
            // Sent to every peer; each receiver checks whether it is the target.
            NetBroadcast(ms.ToArray(), null);
        }

        void HitRead(byte[] b, int len) {
            // Short or malformed packets throw inside this block and are dropped by the empty
            // catch.
            try {
                // Skips the 4-byte header; len is the number of valid bytes in b.
                BinaryReader r = new BinaryReader(new MemoryStream(b, 4, len - 4));
                int sender = r.ReadInt32(), target = r.ReadInt32(), session = r.ReadInt32(),
                    seq = r.ReadInt32();
                float dmg = r.ReadSingle();
                string cause = r.ReadString();
                // Ignored unless addressed to this player, in the current session, with networking
                // on.
                if (target != netId || session != netSession || !netOn) return;
                NetPlayer att;
                // Hits from unknown senders are ignored.
                if (!netPeers.TryGetValue(sender, out att)) return;
                // The key combines sender and sequence, e.g. sender 3, seq 42 → 3000042; a key
                // seen before means a repeat.
                if (!hitSeen.Add((long)sender * 1000000 + seq)) return;
                // Team rules are checked again on the receiving side.
                if (!pvpOn || (!friendlyFire && netTeam != 0 && att.team == netTeam)) return;
                // No damage on the title screen, indoors or when already dead.
                if (title || inside != null || health <= 0) return;
                // Clamped to 0..120, so negative or huge values cannot heal or one-shot.
                dmg = Math.Max(0f, Math.Min(dmg, 120f));
                if (pcar != null) {
                    // In a tank the vehicle takes double and the player none at all.
                    if (pcar.type == TANK) { Damage(pcar, dmg * 2f); return; }
                    // Otherwise the car absorbs part of the hit: type 4 passes 80%, others 45%,
                    // and both car and player take the reduced amount.
                    dmg *= pcar.type == 4 ? 0.8f : 0.45f;
                    Damage(pcar, dmg);
                }
                health -= dmg;
                shake = Math.Max(shake, 3);
                // The cause of death is set in advance, in case this hit kills.
                hurtBy = "tue par " + att.name + (cause != "" ? " (" + cause + ")" : "");
                PvpNoteHit(sender, att.name);
                // The on-screen warning shows at most once every 1.2 units of gt.
                if (gt > hitMsgT) { hitMsgT = gt + 1.2f; Say(att.name + " te tire dessus !", Color.OrangeRed); }
            } catch { }
        }

        // reseau : une balle / coup / explosion du joueur atteint les autres
        bool NetBulletHit(Bullet b) {
            if (!netOn || !pvpOn) return false;
            foreach (NetPlayer p in netPeers.Values) {
                // Peers linked to this player through pasOf, in either direction, are skipped.
                if (!PvpTarget(p) || p.id == pasOf || p.pasOf == netId) continue;
                // A peer in a vehicle is hit within its radius plus 2, except type 5 at altitude 3
                // or more; on foot, a box ±6 wide around the body 8 px above the feet, 10
                // tall.
                bool hit = p.carType >= 0 ? (U.Dist(p.x, p.y, b.x, b.y) < CT[p.carType].rad + 2
                    && !(p.carType == 5 && p.alt >= 3)) : (Math.Abs(p.x - b.x) < 6 && Math.Abs(p.y - 8 - b.y) < 10f);
                if (!hit) continue;
                // The weapon-name index is clamped to 2..WN.Length-1.
                SendHit(p, b.dmg, WN[Math.Max(2, Math.Min(curW, WN.Length - 1))]);
                Burst(b.x, b.y, U.C(255, 90, 80), 4);
                // The first peer hit stops the bullet.
                return true;
            }
            return false;
        }
        bool NetMelee(float hx, float hy, int wi) {
            if (!netOn || !pvpOn) return false;
            // Only peers on foot; reach is 18 for wi 1, else 15; damage is 18 for wi 1, else 16
            // with hery active or 7 without; only the first peer in reach is hit.
            foreach (NetPlayer p in netPeers.Values)
                if (PvpTarget(p) && p.carType < 0 && U.Dist(p.x, p.y - 7, hx, hy) <= (wi == 1 ? 18 : 15)) {
                    SendHit(p, wi == 1 ? 18 : (HeryOn() ? 16 : 7), wi == 1 ? "coupe-coupe" : "coups de poing");
                    Burst(hx, hy, U.C(255, 90, 80), 4);
                    return true;
                }
            return false;
        }
        bool NetNear(float x, float y, float r) {
            if (!netOn || !pvpOn) return false;
            // Distance is measured to a point 6 px above the peer's feet.
            foreach (NetPlayer p in netPeers.Values) if (PvpTarget(p) && U.Dist(p.x, p.y - 6, x, y) < r) return true;
            return false;
        }
        // degats d'explosion sur les joueurs en reseau
        void NetBlast(float x, float y, bool tank) { NetBlast(x, y, tank, false); }
        /// <summary>
        /// Every peer in range gets its own hit, with linear falloff: a tank shell deals 110 at the
        /// centre, 62.5 at half of 60 and 15 at the edge; other blasts start at 85.
        /// </summary>
        void NetBlast(float x, float y, bool tank, bool gren) {
            if (!netOn || !pvpOn) return;
            foreach (NetPlayer p in netPeers.Values) {
                if (!PvpTarget(p) || p.id == pasOf || p.pasOf == netId) continue;
                float dd = U.Dist(p.x, p.y - 6, x, y);
                if (dd > 60f) continue;
                SendHit(p, (tank ? 95 : 70) * (1 - dd / 60f) + 15, tank ? "obus de tank" : gren ? "grenade" : "bazooka");
            }
        }

        string PvpStatus() {
            // Empty when PvP is off; TeamName is indexed by netTeam.
            return pvpOn ? "PvP" + (netTeam != 0 ? " - equipe " + TeamName[netTeam] : "") + (friendlyFire ? " - feu allie ON" : " - feu allie OFF") : "";
        }

        public int TestAtmCount() { return atms == null ? 0 : atms.Count; }
        /// <summary>
        /// Builds the bus stops on demand, so it works before any other setup.
        /// </summary>
        public int TestStopCount() { if (busStops == null) BuildBusStops(); return busStops.Count; }

        // ---------------------------------------------------------------------------------------
        // Ody (pouvoirs gasy) : durent 2 h de jeu

        float Now() { return day * 1440 + time; }
        /// <summary>
        /// Now() counts game minutes (1440 per day), and each boost is active while Now() is before
        /// its end.
        /// </summary>
        public bool HeryOn() { return Now() < heryEnd; }
        public bool HainganaOn() { return Now() < hainganaEnd; }
        public bool AroOn() { return Now() < aroEnd; }

        void FanafodyTick() {     // ody aro : degats divises par 2 -> on annule la moitie
            // Gives back half of the health lost since the last tick: from 80 down to 60 becomes
            // 70; this relies on lastHp being updated every tick.
            if (AroOn() && health < lastHp && health > 0) health += (lastHp - health) * 0.5f;
            lastHp = health;
        }

        void Boost(int kind) {
            switch (kind) {
                // Stacking extends from the later of now or the current end, so buying with 30
                // minutes left gives 150.
                case 0: heryEnd = Math.Max(heryEnd, Now()) + 120; Say("Ody hery : une force de zebu coule dans tes bras ! (2 h)", Color.Orange); break;
                case 1: hainganaEnd = Math.Max(hainganaEnd, Now()) + 120; Say("Ody haingana : tes jambes sont legeres comme le vent ! (2 h)", Color.Cyan); break;
                default: aroEnd = Math.Max(aroEnd, Now()) + 120; Say("Ody aro : les coups te glissent dessus... (degats / 2, 2 h)", Color.Violet); break;
            }
        }

        public void OpenDadarabe() {
            // The list is rebuilt on each opening, so remaining times and the divination state are
            // current.
            OpenShop("Dadarabe - Fanafody gasy (Antsiranana)", () => new List<ShopItem> {
                new ShopItem("Tso-drano (benediction) : vie, faim et soif au max", 5000, () => {
                    health = 100; hunger = 100; thirst = 100; lastHp = 100;
                    Say("Dadarabe : \"Ho tahin'Andriamanitra sy ny razana anie ianao !\" (Que Dieu et les ancetres te benissent !)", Color.LightGreen);
                    return true;
                }),
                new ShopItem("Ody hery : coups surpuissants (2 h)" + Left(heryEnd), 8000, () => { Boost(0); return true; }),
                new ShopItem("Ody haingana : courir 50 % plus vite (2 h)" + Left(hainganaEnd), 8000, () => { Boost(1); return true; }),
                new ShopItem("Ody aro : degats divises par 2 (2 h)" + Left(aroEnd), 12000, () => { Boost(2); return true; }),
                new ShopItem(sikidyDay == day ? "Sikidy : deja lu aujourd'hui" : "Sikidy (divination avec les graines)",
                    sikidyDay == day ? 0 : 2000, () => {
                        // Once per game day; the row is listed at price 0 once it has been read.
                        if (sikidyDay == day) return false;
                        sikidyDay = day;
                        Say("Dadarabe aligne les graines du sikidy... \"" + Sikidy() + "\"", Color.Khaki);
                        return true;
                    }),
                new ShopItem("Acheter des fanafody a emporter  >", 0, () => { OpenDadaPotions(); return false; }),
                new ShopItem("Fermer", 0, null)});
        }

        string Left(float end) {
            // 135 minutes left gives "[encore 2h15]"; an expired boost gives an empty string.
            float rest = end - Now();
            return rest <= 0 ? "" : "  [encore " + (int)(rest / 60) + "h" + ((int)(rest % 60)).ToString("00") + "]";
        }

        void OpenDadaPotions() {
            OpenShop("Dadarabe - Fanafody a emporter", () => {
                List<ShopItem> o = new List<ShopItem>();
                // ids and price are parallel arrays matched by index z.
                int[] ids = { IID.FANAFODY, IID.POTO_MAHERY, IID.POTO_HAING, IID.POTO_ARO };
                int[] price = { 4000, 6000, 6000, 9000 };
                for (int z = 0; z < ids.Length; z++) {
                    int id = ids[z];
                    // The bag count is read when the list is built, and the action reports
                    // AddItem's result.
                    o.Add(new ShopItem(IT.Name[id] + "  (sac : " + inv[id] + ")", price[z], () => AddItem(id, 1)));
                }
                // Going back rebuilds the main menu.
                o.Add(new ShopItem("< Retour", 0, () => { OpenDadarabe(); return false; }));
                return o;
            });
        }

        string Sikidy() {
            // Seeded by day, so the reading stays the same all day: day 3 gives seed 100.
            Random r = new Random(day * 31 + 7);
            switch (r.Next(5)) {
                case 0: return "Je vois une fete... " + NextFestival();
                // Depends on the cyclone state at the moment of reading.
                case 1: return cyclone || cycStart >= 0
                        ? "Le vent de l'Est se fache : un cyclone arrive, mets-toi a l'abri !"
                        : "Pas de cyclone en vue. Les ancetres veillent sur la cote Est.";
                case 2: return "Le prix de la vanille va changer. Ecoute les marchands de Sambava...";
                case 3: return "Apres 20h, ne marche pas seul : les malfrats sortent avec leurs couteaux.";
                default: return "Les tresors des pirates dorment pres des Tsingy, de l'Isalo et de Nosy Be.";
            }
        }

        // Inventaire : fanafody et ody a emporter
        bool UsePotion(int id) {
            // Uses one potion, heals 60 capped at 100, and resyncs lastHp so FanafodyTick compares
            // against the healed value.
            if (id == IID.FANAFODY) { inv[id]--; health = Math.Min(100, health + 60); lastHp = health; Say("Tu bois le fanafody amer... +60 vie !", Color.LightGreen); return true; }
            if (id == IID.POTO_MAHERY) { inv[id]--; Boost(0); return true; }
            if (id == IID.POTO_HAING) { inv[id]--; Boost(1); return true; }
            if (id == IID.POTO_ARO) { inv[id]--; Boost(2); return true; }
            // False for any id that is not a potion.
            return false;
        }

        // ody hery : des coups surpuissants dans un rayon, et il propulse les PNJ
        void HeryPunch(Ped best, float dx, float dy) {
            // Does nothing unless hery is active.
            if (!HeryOn()) return;
            shake = Math.Max(shake, 3);
            foreach (Ped p in peds) {
                // Passengers and dead peds are skipped.
                if (p.passenger || p.kind == PK.DEAD) continue;
                float d = U.Dist(p.x, p.y, best.x, best.y);
                // The target is always processed; others only within 24 px and not in state 3.
                if (p != best && (d > 24 || p.state == 3)) continue;
                // Others take 6 splash; the target's own damage is not dealt here.
                if (p != best) HitPed(p, null, 6);
                if (p.kind == PK.CIV || p.kind == PK.COP || p.kind == PK.CHEF || p.kind == PK.PIRATE) {
                    // Each affected ped is pushed 26 px along (dx, dy), but only onto free ground,
                    // and its timer is raised to at least 7.
                    float nx = p.x + dx * 26, ny = p.y + dy * 26;   // et il le propulse en arriere
                    if (PedFree(nx, ny, false, p)) { p.x = nx; p.y = ny; }
                    p.t = Math.Max(p.t, 7);
                }
            }
            Burst(best.x, best.y - 8, U.C(255, 170, 40), 12);
        }

        // Dadarabe prie la lune dehors de 19 h a 5 h
        public static bool DadaPrays(float h) { return h >= 19 || h < 5; }
        Interior MakeDada(Bld b) {
            Interior iv = new Interior();
            // A 7x6 room.
            iv.b = b; iv.kind = b.kind; iv.w = 7; iv.h = 6; iv.floor = 3;
            iv.wallC = IArt.WALLS[5];
            iv.doorX = iv.w / 2;
            iv.t = new byte[iv.w, iv.h];
            // Row 0 is windows, row 1 wall, the rest wood floor; the door is placed at the bottom
            // centre, x = 3.
            for (int ty = 0; ty < iv.h; ty++) for (int tx = 0; tx < iv.w; tx++)
                iv.t[tx, ty] = (byte)(ty == 0 ? TL.WINDOW : ty == 1 ? TL.WALL : TL.WOOD);
            iv.t[iv.doorX, iv.h - 1] = TL.DOOR;
            F(iv, FU.CARPET, 0, 2, 1, 2, false, 0);                   // tapis
            F(iv, FU.BASKET, 5, 2, 1, 1, true);                       // graines du sikidy
            F(iv, FU.CHAIR, 6, 2, 1, 1, true);                        // chaise
            F(iv, FU.PLANT, 6, 4, 1, 1, true);                        // fanafody aux coins
            F(iv, FU.PLANT, 0, 4, 1, 1, true, 1);
            // The healer stands at (3,3) and follows the SK.DAY schedule.
            INpc healer = N(iv, 3, 3, NK.DADA, 0, "Dadarabe", new[] { "Mandrosoa, anako. Mipetraha eto amin'ny tany. (Entre, mon enfant. Assieds-toi par terre.)", "Ny fanafody gasy dia avy amin'ny razana. (Les remedes viennent des ancetres.)" });
            healer.sched = SK.DAY;
            return iv;
        }

        // la nuit, Dadarabe prie dehors : on peut lui parler la
        bool DadaNight() {
            Point t = w.dada;
            // A negative X means there is no hut; the healer is only reachable outdoors, on foot,
            // during prayer hours.
            if (t.X < 0 || inside != null || pcar != null || !DadaPrays(Hour())) return false;
            // He stands three tiles below the dada tile, at the tile's centre.
            float dx = t.X * 16 + 8, dy = (t.Y + 3) * 16 + 8;
            if (U.Dist(px, py, dx, dy) > 26) return false;
            prompt = "[E] Dadarabe (il prie la lune...) : fanafody gasy";
            // afterDlg opens the shop once the dialogue closes.
            if (Hit(Keys.E)) { ShowDlg("Dadarabe : \"Ry Volana masina... (O lune sacree...)\"", "Dadarabe : \"Ah, anako. Ny volana no manome hery ny fanafody.\" (La lune donne sa force aux remedes.)"); afterDlg = () => OpenDadarabe(); }
            // Returns true whenever the player is in range, even without pressing E.
            return true;
        }

        // case de Dadarabe, et Dadarabe dehors quand il prie
        void DadaDrawables() {
            // A zero-width rectangle means there is no hut.
            Rectangle db = w.dadaB; if (db.Width == 0) return;
            if (db.X * 16 < ox - 80 || db.X * 16 > ox + 480 + 40 || db.Y * 16 < oy - 120 || db.Y * 16 > oy + 270 + 40) return;
            Sprite hut = Art.BongoHut();
            int sx = db.X * 16 + 24 - hut.W / 2;
            // The hut's base sits on row db.Y+3; its depth key is one pixel higher, so anything
            // standing on that row draws in front.
            int sy = (db.Y + 3) * 16 + 2 - hut.H;
            Shadow(db.X * 16 + 28, (db.Y + 3) * 16, 28, 5);
            Add((db.Y + 3) * 16 - 1, hut, sx - ox, sy - oy, false);
            // The praying figure appears only during prayer hours, at the same spot DadaNight
            // uses.
            if (DadaPrays(Hour())) {
                Sprite sm = Art.DadaPray();
                float bx = w.dada.X * 16 + 8, by = (w.dada.Y + 3) * 16 + 8;
                Shadow(bx, by, 6, 2);
                Add(by, sm, (int)bx - sm.W / 2 - ox, (int)by - sm.H + 2 - oy, false);
            }
        }

        // enseigne de la case ; la nuit, la lune et son halo
        void DadaOverlay() {
            Rectangle db = w.dadaB; if (db.Width == 0) return;
            // The sign is placed 40 px left of and 44 px above the hut's corner.
            int ex = db.X * 16 - 40 - ox, ey = db.Y * 16 - 44 - oy;
            if (ex < -140 || ex > 500 || ey < -20 || ey > 270) return;
            Sign(ex, ey, "DADARABE - FANAFODY GASY", U.C(120, 70, 30), U.C(255, 230, 160));
            if (DadaPrays(Hour())) {
                // The moon is centred 70 px right of and 118 px above the praying figure, in
                // screen coordinates.
                int cx = w.dada.X * 16 + 8 - ox + 70, cy = (w.dada.Y + 3) * 16 - oy - 118;
                // In a 29x29 square, pixels within radius 9 become a pale disc with two small
                // darker spots, and the ring out to 14 brightens existing pixels by 40/40/30,
                // capped at 255 and kept opaque.
                for (int j = -14; j <= 14; j++) for (int i = -14; i <= 14; i++) {
                    int x = cx + i, y = cy + j; if (x < 0 || y < 0 || x >= 480 || y >= 270) continue;
                    float d = (float)Math.Sqrt(i * i + j * j);
                    if (d <= 9) buf[y * 480 + x] = (i - 3) * (i - 3) + (j + 2) * (j + 2) < 6 || (i + 3) * (i + 3) + (j - 3) * (j - 3) < 3 ? U.C(225, 225, 195) : U.C(252, 250, 226);
                    else if (d <= 14) { int l = buf[y * 480 + x]; buf[y * 480 + x] = unchecked((int)0xff000000) | (Math.Min(255, ((l >> 16) & 255) + 40) << 16) | (Math.Min(255, ((l >> 8) & 255) + 40) << 8) | Math.Min(255, (l & 255) + 30); }
                }
                // The chant text blinks, showing for 3 of every 6 whole units of gt.
                if ((int)gt % 6 < 3) PText(w.dada.X * 16 - 10 - ox, (w.dada.Y + 3) * 16 - 36 - oy, "RY VOLANA MASINA...", U.C(255, 250, 210));
            }
        }

        public string BuffText() {
            List<string> o = new List<string>();
            if (HeryOn()) o.Add("Hery " + Dur(heryEnd));
            if (HainganaOn()) o.Add("Haingana " + Dur(hainganaEnd));
            if (AroOn()) o.Add("Aro " + Dur(aroEnd));
            // Empty when no boost is active.
            return o.Count == 0 ? "" : "Ody : " + string.Join("  ", o.ToArray());
        }

        string Dur(float end) {
            float rest = end - Now();
            // Not clamped, so it is only meaningful while the boost is active: 95 minutes gives
            // "1h35".
            return (int)(rest / 60) + "h" + ((int)(rest % 60)).ToString("00");
        }
    }
}
