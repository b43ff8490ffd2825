/*
 * Runs the road traffic for convoys and buses, and the phone money-transfer feature. TransportTick
 * counts down two timers from the elapsed time dt. Every 0.6 s it turns nearby off-screen convoys
 * in `ships` into routed cars. Every 2 s, while the player is in the city, it spawns buses on the
 * lines from BuildBusLines, up to five at once. RoutedEnd turns buses around at the end of a line
 * and finishes convoy deliveries, and BusFoot lets the player pay and board a slow bus nearby.
 * Transfers share the fields `mmSent`, `mmOut`, `mmHist` and the seen-id sets. A send either goes
 * to the public server by HTTP (when InWorld) or is broadcast to LAN peers and acknowledged with a
 * GCV2 packet; VolaTick drives the retries, refunds and the 12 s server poll.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;

namespace GasyCity
{
    internal partial class Game
    {
        private void TransportTick(float dt)
        {
            // transT counts down by dt and is reset to 0.6 on expiry, so the convoy pass below
            // runs at most once per 0.6 s of game time.
            transT -= dt;
            if (transT <= 0f)
            {
                transT = 0.6f;
                CartShouts();
                foreach (var s in ships)
                {
                    // Only convoys that have a road path and no car yet get a car; `s.car` and
                    // `c.ship` link the two in both directions.
                    if (s.path == null || s.car != null) continue;
                    // Convoys with less than 40 of path length left are not spawned.
                    if (s.prog >= s.len - 40) continue;
                    // ShipPos gives the convoy's point from its progress and reports the path
                    // segment it lies on through seg.
                    int seg; var sp = ShipPos(s, out seg);
                    float dd = U.Dist(sp.X, sp.Y, px, py);
                    // A car appears only within 470 px of the player and only while its spot is
                    // off screen.
                    if (dd > 470f) continue;
                    if (!OffScreen(sp.X, sp.Y)) continue;
                    // Type 8 is used when the convoy serves a station or carries good 5, otherwise
                    // type 7. The route starts one segment ahead unless that would be the final
                    // segment. Example: a 5-node path with seg 3 gives 4 < 4, which is false, so
                    // it starts at 3.
                    Car c = SpawnRouted(s.station >= 0 || s.g == 5 ? 8 : 7, rnd.Next(3), s.path, seg + 1 < s.path.Count - 1 ? seg + 1 : seg);
                    if (c == null) continue;
                    c.ship = s; s.car = c;
                    // Progress is raised to match the distance the car still has to cover;
                    // Math.Max keeps it from moving backwards.
                    s.prog = Math.Max(s.prog, s.len - WpLeft(c));
                    c.say = s.station >= 0 ? "Citerne pour la station-service" :
                        "Kamiao : " + s.q + " " + GD.Unit[s.g] + "s de " + GD.Short[s.g] + " -> " + TW.Short[s.to];
                    c.sayT = 3f;
                }
            }

            // The bus pass uses its own 2 s timer, independent of the convoy timer.
            busT -= dt;
            if (busT <= 0f)
            {
                busT = 2f;
                // Converts pixels to 16 px tiles, e.g. px 500 gives tile 31. Leaving the city
                // returns from the whole method, which is fine because the bus pass is the last
                // step.
                int pcx = (int)(px / 16f), pcy = (int)(py / 16f);
                if (!World.InCity(pcx, pcy)) return;
                // Bus lines are built lazily on the first pass inside the city.
                if (busLines == null) BuildBusLines();
                int nb = 0;
                foreach (var k in cars) if (k.bus) nb++;
                // Existing buses are counted among all cars; no new bus appears once there are
                // five.
                if (nb >= 5) return;
                // At most 8 random attempts per pass; the first bus that spawns ends the loop.
                for (int t = 0; t < 8; t++)
                {
                    int li = rnd.Next(busLines.Count);
                    var line = busLines[li];
                    // Lines that are null or have fewer than 3 nodes are skipped, because a bus
                    // needs at least two nodes ahead of its start.
                    if (line == null || line.Count < 3) continue;
                    bool fwd = rnd.Next(2) == 0;
                    // Reversed returns a copy, so the stored line keeps its order for other buses.
                    var path = fwd ? line : Reversed(line);
                    // The start index excludes the last two nodes, e.g. a 10-node path gives si
                    // from 0 to 7.
                    int si = rnd.Next(path.Count - 2);
                    var sn = w.nodes[path[si]];
                    float d = U.Dist(sn.X, sn.Y, px, py);
                    // The start node must be 200 to 460 px from the player, so the bus comes into
                    // view soon without appearing on top of the player.
                    if (d < 200 || d > 460) continue;
                    if (!OffScreen(sn.X, sn.Y)) continue;
                    Car b = SpawnRouted(9, rnd.Next(4), path, si);
                    if (b == null) continue;
                    // The line index and direction are stored on the bus; RoutedEnd uses them to
                    // reverse the route and BusFoot uses the index to look up the line name.
                    b.bus = true; b.busLine = li; b.busFwd = fwd;
                    break;
                }
            }
        }

        /// <summary>
        /// Returns a reversed copy and leaves the shared input list unchanged.
        /// </summary>
        private static List<int> Reversed(List<int> l)
        {
            var r = new List<int>(l);
            r.Reverse();
            return r;
        }

        // Lignes de bus faites main.
        private void BuildBusLines()
        {
            // pt maps a tile rectangle to the pixel point centered horizontally one tile below its
            // bottom edge. Example: X=10, Width=4, Bottom=20 gives ((10+2)*16, 21*16) = (192,
            // 336).
            Func<Rectangle, PointF> pt = (r) => new PointF((r.X + r.Width / 2f) * 16f, (r.Bottom + 1) * 16f);
            PointF mkt = pt(w.market);
            PointF home = pt(w.homeB);
            PointF cenco = pt(w.cencoB);
            PointF gare = pt(w.gare);
            PointF term = pt(w.terminal);
            // The position in this list is the busLine index stored on buses and used to look up
            // BusName.
            busLines = new List<List<int>>
            {
                Route(200001, mkt, home),
                Route(200002, mkt, cenco),
                Route(200003, gare, term),
                Route(200004, home, cenco),
            };
        }

        // Un convoyeur ou un bus arriv├й au bout de son itin├йraire.
        private void RoutedEnd(Car c)
        {
            if (c.bus)
            {
                // If the line index no longer matches a built line, the car stops being a bus and
                // ends as an ordinary routed car.
                var line = busLines != null && c.busLine < busLines.Count ? busLines[c.busLine] : null;
                if (line == null) { c.bus = false; return; }
                // Flipping the direction and setting the route from the other end makes each bus
                // shuttle back and forth on its line, with a 4 s stop at each terminus.
                c.busFwd = !c.busFwd;                       // aller-retour : terminus
                var path = c.busFwd ? line : Reversed(line);
                c.terminus = true;
                SetRoute(c, path);
                c.stopT = 4f;
                c.say = "Terminus ! Midina daholo ! (Tout le monde descend !)";
                c.sayT = 2.5f;
                return;
            }
            if (c.ship != null)
            {
                // The convoy is marked fully travelled with nothing left.
                var s = c.ship; s.prog = s.len; s.left = 0;
                if (s.station >= 0)
                {
                    // Station deliveries stop for 6 s; other unloading stops for 4 s.
                    c.stopT = 6f;
                    c.say = "Famatsiana lasantsy ! (Livraison d'essence !)";
                    c.sayT = 3f;
                }
                else
                {
                    c.stopT = 4f;
                    c.say = "Dechargement de " + GD.Short[s.g] + " a " + TW.Short[s.to] + " !";
                    c.sayT = 3f;
                }
                // The car is detached from the convoy before it is placed on the last edge.
                c.ship = null;
                // na and nb are set to the last two path nodes, which leaves the car on the final
                // edge of the convoy's path.
                if (s.path.Count >= 2) { c.na = s.path[s.path.Count - 2]; c.nb = s.path[s.path.Count - 1]; }
            }
        }

        private void BusStopCheck(Car c)
        {
            // Only bus cars count calls to this method in busCount.
            if (!c.bus) return;
            c.busCount++;
        }

        // Prend le taxi-be quand il s'arr├кte tout pr├иs.
        private bool BusFoot()
        {
            // Boarding is offered only when rideState is 0.
            if (rideState != 0) return false;
            Car best = null;
            // Looks for the nearest bus within 34 px that has driver 1 and is not wrecked.
            float bd = 34f;
            foreach (var c in cars)
            {
                if (!c.bus || c.wreck || c.driver != 1) continue;
                float d = U.Dist(c.x, c.y, px, py);
                if (d < bd) { bd = d; best = c; }
            }
            if (best == null) return false;
            // Il faut qu'il soit ├а l'arr├кt (ou tr├иs lent) pour monter.
            if (Math.Abs(best.spd) > 15f)
            {
                if (string.IsNullOrEmpty(prompt))
                    prompt = "Taxi-be " + BusName[best.busLine].Substring(6) + " : attends qu'il s'arrete";
                return false;
            }
            prompt = "[E] Monter dans le taxi-be (" + BusName[best.busLine] + ") - 600 Ar";
            // Until the boarding key is pressed, the method shows the prompt and returns false.
            if (!Hit(69)) return false;
            // Returning true here means the key press was handled even though the player did not
            // board.
            if (money < 600)
            {
                Say("Tsy ampy ny vola ! Le taxi-be coute 600 Ar.", Color.Salmon);
                return true;
            }
            if (wanted > 0)
            {
                Say("Receveur : \"Tsia ! Misy polisy manaraka anao !\" (La police te suit !)", Color.Salmon);
                return true;
            }
            // The fare is charged and rideState is set to 2, which the other ride code treats as
            // riding. The bus is held at least 1.5 s so the player can board.
            money -= 600;
            ride = best;
            rideState = 2;
            rideDest = BusName[best.busLine];
            ridePath = new List<int>();
            best.terminus = false;
            best.stopT = Math.Max(best.stopT, 1.5f);
            best.say = "Miakatra ! Misaotra ! (Monte, merci !)";
            best.sayT = 1.8f;
            Say("Tu montes dans le taxi-be (" + BusName[best.busLine] + ").  [F] descendre   [ESPACE] plus vite", Color.Gold);
            return true;
        }

        // Test : se place un peu devant un convoi (citerne ou camion) pas encore sur la route.
        public string TestGotoConvoy(bool tanker)
        {
            foreach (var s in ships)
            {
                if (s.path == null || s.car != null) continue;
                if ((s.station >= 0) != tanker) continue;
                // Picks the first unspawned convoy of the requested kind that still has at least
                // 700 of path left.
                if (s.prog > s.len - 700f) continue;
                float p0 = s.prog;
                // Progress is advanced temporarily, clamped to the path length, so ShipPos returns
                // the point 330 ahead.
                s.prog = Math.Min(s.len, p0 + 330f);
                int seg; var sp = ShipPos(s, out seg);
                // Progress is restored so the convoy itself does not move.
                s.prog = p0;
                TestGoto(sp.X, sp.Y + 20f);
                return (tanker ? "citerne " : "camion ") + GD.Short[s.g] + " " + TW.Short[s.from] + " -> " + (s.station >= 0 ? "station" : TW.Short[s.to]);
            }
            return "aucun convoi adapte";
        }

        // Test : nombre de vehicules visibles de ce type (taxi-be ou convois).
        public int TestVisible(int type)
        {
            // For type 9 a car counts only if it is flagged as a bus; for other types it counts
            // only if it is linked to a convoy.
            int n = 0;
            foreach (var c in cars)
                if (c.type == type && (type == 9 ? c.bus : c.ship != null)) n++;
            return n;
        }

        public void TestDrainStation(int i)
        {
            // Station fuel is initialized lazily, then the given station is set to 20.
            if (stationFuel == null) InitStations();
            stationFuel[i] = 20f;
        }

        public string TestTransport(System.Action<float> run)
        {
            string s = "";
            int routes = 0, citernes = 0;
            // Reports how many convoys have a road path and how many serve a station, plus the
            // number of stations.
            foreach (var v in ships) if (v.path != null) routes++;
            foreach (var v in ships) if (v.station >= 0) citernes++;
            s += "convois : " + ships.Count + " (dont " + routes + " avec itineraire routier, " + citernes + " citernes)\r\n";
            s += "stations : " + (stationFuel == null ? 0 : stationFuel.Length) + "\r\n";
            return s;
        }

        public string TestBus(System.Action<float> run)
        {
            string s = "";
            int bus = 0;
            foreach (var v in cars) if (v.bus) bus++;
            s += "taxi-be autour de toi : " + bus + "\r\n";
            Car target = null;
            foreach (var v in cars) if (v.bus) { target = v; break; }
            if (target == null) return s + "aucun taxi-be";

            // On l'attend a l'arret en restant a cote, puis on appuie sur E.
            float waited = 0;
            // The test stands 16 px below the bus and advances the simulation in 0.2 s steps until
            // the bus is slower than 10, for at most 30 s.
            px = target.x; py = target.y + 16;
            while (Math.Abs(target.spd) > 10f && waited < 30f) { run(0.2f); waited += 0.2f; px = target.x; py = target.y + 16; }
            // Money is raised to at least 2000 so the 600 fare cannot block boarding. Setting
            // hit[69] then running 0.05 s lets BusFoot see the key press.
            money = Math.Max(money, 2000);
            hit[69] = true;
            run(0.05f);
            s += "arret apres " + waited.ToString("0.0") + " s, monte = " + (rideState == 2 && ride == target) + "\r\n";

            // On le suit 8 s pendant que nous sommes dedans, puis on en descend.
            float x0 = target.x, y0 = target.y;
            // Rides for 8 s and reports how far the bus moved and whether the player is still
            // aboard.
            run(8f);
            s += "en route : distance parcourue " + (int)U.Dist(x0, y0, target.x, target.y) + " px, toujours dedans = " + (rideState == 2) + "\r\n";
            // hit[70] requests getting off; the loop repeats the press up to 40 times, 0.25 s
            // apart, until rideState leaves 2.
            hit[70] = true;
            run(0.05f);
            for (int i = 0; rideState == 2 && i < 40; i++) { run(0.25f); if (rideState == 2) { hit[70] = true; run(0.02f); } }
            s += "descendu = " + (rideState == 0) + ", le taxi-be continue = " + (target.bus && cars.Contains(target)) + "\r\n";
            return s;
        }

        // ---- Alefa vola / Mobile Money : envoi et r├йception d'argent ----

        // Frais : 1 % du montant, 10 Ar au minimum.
        public static int VolaFee(int a) { return Math.Max(10, a / 100); }

        // Ligne d'information du menu (inerte, sans confirmation).
        private static ShopItem VInfo(string s) { return new ShopItem(s, 0, delegate { return false; }); }

        // Compteur quotidien : repart ├а z├йro ├а minuit (heure du T├йl├йphone).
        private void VolaDayCheck()
        {
            // The day key comes from the local clock. When it changes, the daily counter resets
            // and the server's remaining amount becomes unknown (-1).
            string d = DateTime.Now.ToString("yyyy-MM-dd");
            if (mmDay != d) { mmDay = d; mmSent = 0; mmServerLeft = -1; }
        }

        // Restant aujourd'hui (on fait confiance au compte du monde en ligne quand il est plus bas).
        private int VolaLeft()
        {
            VolaDayCheck();
            // The daily cap is 500000. The server's remaining amount is used when it is known and
            // lower, e.g. 100000 sent and 350000 reported by the server gives 350000.
            int r = 500000 - mmSent;
            if (InWorld && mmServerLeft >= 0) r = Math.Min(r, mmServerLeft);
            return Math.Max(0, r);
        }

        private void VolaHist(string s)
        {
            // Entries go newest first. Pipes and newlines are replaced so each entry stays on one
            // line, and only 20 entries are kept.
            mmHist.Insert(0, DateTime.Now.ToString("dd/MM HH:mm") + "  " + s.Replace("|", "/").Replace("\n", " "));
            while (mmHist.Count > 20) mmHist.RemoveAt(mmHist.Count - 1);
        }

        // Joueur de la partie par id ou par nom.
        private NetPlayer VolaPeer(int id, string name)
        {
            NetPlayer p;
            // Looks up the id first, skipping the world host and bots, then falls back to a
            // trimmed, case-insensitive name match.
            if (id != 0 && id != WORLD_HOST && netPeers.TryGetValue(id, out p) && !IsBot(p)) return p;
            foreach (var q in netPeers.Values)
                if (q.id != WORLD_HOST && !IsBot(q) && string.Equals(q.name.Trim(), (name ?? "").Trim(), StringComparison.OrdinalIgnoreCase)) return q;
            return null;
        }

        // Menu Alefa vola du telephone.
        public void OpenVola()
        {
            // The items are built inside a delegate, so every rebuild reads the current mm*
            // fields.
            OpenShop(VolaTitle, delegate
            {
                var s = new List<ShopItem>();
                // Without networking, the menu only shows information and a way back.
                if (!netOn)
                {
                    s.Add(VInfo("Alefa vola marche en multijoueur :"));
                    s.Add(VInfo("monde public, partie en ligne ou Wi-Fi."));
                    s.Add(new ShopItem("Retour au telephone", 0, delegate { OpenPhone(); return false; }));
                    return s;
                }
                int left = VolaLeft();
                int fee = VolaFee(mmAmt);
                // The amount sent is shown as 500000 minus VolaLeft, so it includes the server's
                // lower count when there is one.
                s.Add(VInfo("Envoye aujourd'hui : " + Fmt(500000 - left) + " / " + Fmt(500000) + " Ar  (frais 1 %)"));
                // D├йsignation du destinataire : ┬л connectes ┬╗ en LAN, nom ├а la main dans le mode en ligne.
                bool here = VolaPeer(mmToId, mmTo) != null;
                s.Add(VInfo("A : " + (mmTo == "" ? "(choisis un joueur)" : mmTo + (!here ? (InWorld ? " (hors ligne : il le recevra plus tard)" : " (absent !)") : ""))));
                // Joueurs de la partie trouv├йs sur le r├йseau : 1 tap, rien a taper.
                var peers = new List<NetPlayer>(netPeers.Values);
                peers.Sort(delegate(NetPlayer a, NetPlayer b) { return string.Compare(a.name, b.name, StringComparison.OrdinalIgnoreCase); });
                foreach (var p in peers)
                {
                    // pp is copied so each item's delegate captures its own player.
                    NetPlayer pp = p;
                    if (pp.name.Trim() == "" || pp.id == WORLD_HOST || IsBot(pp)) continue;
                    // Choosing a recipient clears mmConfirm so a pending large-amount confirmation
                    // does not carry over.
                    s.Add(new ShopItem("   -> " + pp.name, 0, delegate { mmTo = pp.name.Trim(); mmToId = pp.id; mmConfirm = false; return false; }));
                }
                // Mode en ligne : joueur non connect├й (le serveur lui gardera) -> on tape son nom.
                if (InWorld) s.Add(new ShopItem("   -> Taper un nom (joueur hors ligne)", 0, delegate { mmCash = false; VolaKb(5); return false; }));
                // Montant : paliers rapides, ou clavier.
                s.Add(VInfo("Montant : " + Fmt(mmAmt) + " Ar   +  frais " + Fmt(fee) + " Ar"));
                foreach (int a in VolaAmounts)
                {
                    // aa is copied so each preset item captures its own amount.
                    int aa = a;
                    s.Add(new ShopItem("   " + Fmt(aa) + " Ar", 0, delegate { mmAmt = aa; mmConfirm = false; return false; }));
                }
                // mmCash is cleared so VolaKbOk applies the typed amount to the mobile send and
                // not to a cash hand-over.
                s.Add(new ShopItem("   Autre montant...", 0, delegate { mmCash = false; VolaKb(6); return false; }));
                // Envoi (double confirmation des gros montants).
                if (mmTo != "")
                    s.Add(new ShopItem(mmConfirm ? ">> CONFIRMER : " + Fmt(mmAmt) + " Ar a " + mmTo + " ?" : ">> ENVOYER " + Fmt(mmAmt) + " Ar a " + mmTo, 0, delegate { VolaSendMobile(); return false; }));
                s.Add(new ShopItem("Historique", 0, delegate { OpenVolaHist(); return false; }));
                s.Add(new ShopItem("Retour au telephone", 0, delegate { OpenPhone(); return false; }));
                return s;
            });
        }

        // Historique des envois et receptions.
        private void OpenVolaHist()
        {
            OpenShop("Alefa vola - historique", delegate
            {
                var s = new List<ShopItem>();
                if (mmHist.Count == 0) s.Add(VInfo("Aucun envoi ni reception pour l'instant."));
                foreach (var l in mmHist) s.Add(VInfo(l));
                s.Add(new ShopItem("Retour", 0, delegate { OpenVola(); return false; }));
                return s;
            });
        }

        // Saisie au clavier virtuel : 5 = nom du destinataire, 6 = montant.
        private void VolaKb(int code)
        {
            // Closes the menu and opens the virtual keyboard at key (0,0), with caps on only for
            // name entry.
            shop = null; kbCode = code; kbChat = false; kbOpen = true;
            kbX = 0; kbY = 0; kbCaps = code == 5;
            if (code == 5) mmNameIn = ""; else mmAmtIn = "";
        }

        private void VolaKbOk(int code)
        {
            if (code == 5)
            {
                string n = mmNameIn.Trim();
                // A typed name is resolved to a connected peer's id, or id 0 when nobody by that
                // name is present.
                if (n != "") { mmTo = n; var p = VolaPeer(0, n); mmToId = p != null ? p.id : 0; mmConfirm = false; }
                OpenVola();
                return;
            }
            int a;
            // A non-numeric or non-positive amount sends the player back to whichever menu opened
            // the keyboard.
            if (!int.TryParse(mmAmtIn.Trim(), out a) || a <= 0)
            {
                Say("Montant invalide.", Color.Salmon);
                if (mmCash) OpenCash(mmCashId); else OpenVola();
                return;
            }
            // In cash mode the cash menu is reopened and the amount goes to VolaGiveCash instead
            // of mmAmt.
            if (mmCash) { OpenCash(mmCashId); VolaGiveCash(a); return; }
            mmAmt = a; mmConfirm = false;
            OpenVola();
        }

        // Bouton "ENVOYER".
        private void VolaSendMobile()
        {
            if (mmTo == "") return;
            // The checks run in order: minimum, daily cap, money including the fee, self-send,
            // then confirmation. Fee example: 50000 gives 500, and 500 gives max(10, 5) = 10.
            int amt = mmAmt, fee = VolaFee(amt);
            if (amt < VOLA_MIN) { Say("Minimum : " + Fmt(VOLA_MIN) + " Ar.", Color.Salmon); return; }
            if (amt > VolaLeft())
            {
                Say("Plafond du jour : tu peux encore envoyer " + Fmt(VolaLeft()) + " Ar aujourd'hui.", Color.Salmon);
                return;
            }
            if (money < amt + fee)
            {
                Say("Tsy ampy ny vola ! Il faut " + Fmt(amt + fee) + " Ar sur toi (frais compris).", Color.Salmon);
                return;
            }
            // Sending to yourself is refused when the recipient matches either the profile name or
            // the shown network name.
            if (string.Equals(mmTo, ProfileName(), StringComparison.OrdinalIgnoreCase) ||
                string.Equals(mmTo, NetShownName().Trim(), StringComparison.OrdinalIgnoreCase))
            {
                Say("Tu ne peux pas t'envoyer de l'argent a toi-meme.", Color.Salmon);
                return;
            }
            // Gros montant : double confirmation, comme le d├йp├┤t en banque
            // (un tap accidentel ne doit pas envoyer 500 000 Ar).
            if (amt >= 100000 && !mmConfirm)
            {
                // The first press only arms mmConfirm. Pressing the CONFIRMER line again sends,
                // and picking another recipient or amount disarms it.
                mmConfirm = true;
                Say("Gros montant : choisis encore la ligne CONFIRMER pour envoyer " + Fmt(amt) + " Ar a " + mmTo + ".", Color.Gold);
                return;
            }
            mmConfirm = false;
            if (InWorld)
            {
                // Online sends wait until profState is 2.
                if (profState != 2)
                {
                    Say("Ta sauvegarde en ligne n'est pas encore prete : reessaie dans un instant.", Color.Orange);
                    return;
                }
                // The debit and the counter increase happen at once; VolaPost undoes both if the
                // server refuses.
                money -= amt + fee;                 // affichage imm├йdiat ; annul┼Э si le serveur refuse
                mmSent += amt;
                // Id unique fait par le t├йl├йphone (anti double-d├йbit en cas d'aller-retry).
                var t = new VolaTx
                {
                    name = mmTo, amt = amt, fee = fee,
                    web = netId.ToString("x") + "-" + DateTime.UtcNow.Ticks.ToString("x") + "-" + rnd.Next(1000, 9999)
                };
                Say("Alefa vola : envoi de " + Fmt(amt) + " Ar a " + mmTo + "...", Color.Silver);
                // VolaPost re-posts the same t object on retry, so every attempt carries the same
                // web id.
                VolaPost(t);
            }
            else
            {
                // A LAN send needs the recipient to be present; the lookup tries the stored id
                // first, then the name.
                var to = VolaPeer(mmToId, mmTo);
                if (to == null) { Say(mmTo + " n'est pas dans la partie.", Color.Salmon); return; }
                VolaUdpSend(to, amt, fee, false);
            }
        }

        // Envoi via le serveur public : POST /jeu/vola ; en cas de refus, l'argent est rendu.
        private void VolaPost(VolaTx t)
        {
            // tries counts every attempt. The body is five lines: sender profile, device id,
            // recipient, amount and web id.
            t.tries++;
            string nm = ProfileName();
            Web("POST", "/jeu/vola", nm + "\n" + DeviceId() + "\n" + t.name + "\n" + t.amt + "\n" + t.web,
                delegate(int code, string text)
                {
                    // Code 200 confirms the send. A non-positive code means no answer and is
                    // queued again while fewer than 3 tries have been made. Any other code refunds
                    // the money.
                    if (code == 200)
                    {
                        // The reply's second '|' field, if it is a number, becomes the server's
                        // remaining daily amount.
                        var f = (text ?? "").Split('|');
                        int rest;
                        if (f.Length > 1 && int.TryParse(f[1], out rest)) mmServerLeft = rest;
                        Say("Alefa vola : " + Fmt(t.amt) + " Ar envoyes a " + t.name + " (frais " + Fmt(t.fee) + " Ar).", Color.LightGreen);
                        VolaHist("Envoye " + Fmt(t.amt) + " Ar a " + t.name + " (frais " + Fmt(t.fee) + ")");
                        // Notre c├┤t├й du compte (argent d├йj├а d├йbit├й) tout de suite, en silence.
                        if (profState == 2) ProfileUpload(true);
                        // Le destinataire ├йcoute aussi le r├йseau local : petite invite pour qu'il passe r├йcup├йrer.
                        VolaNudge(t.name);
                        RefreshShop(VolaTitle);
                    }
                    else if ((code <= 0) && t.tries < 3)
                    { t.t = 4f; mmOut.Add(t); }   // pas pu parler au serveur : on re-essaie plus tard
                    else
                    {
                        // The refund returns the amount and the fee, and lowers mmSent without
                        // letting it go below zero.
                        money += t.amt + t.fee;
                        mmSent = Math.Max(0, mmSent - t.amt);
                        string why = code == 404 ? "aucun joueur nomme \"" + t.name + "\" dans le monde public" :
                                     code == 429 ? "trop de demandes, attends un peu" :
                                     code == 402 ? "plafond du jour atteint (500 000 Ar)" :
                                     code == 403 ? "ta sauvegarde en ligne n'est pas a ton nom" :
                                     code == 400 ? "envoi refuse" : "serveur injoignable";
                        // A 402 reply also carries the remaining amount, so the displayed cap
                        // matches the server.
                        if (code == 402)
                        {
                            var f = (text ?? "").Split('|');
                            int rest;
                            if (f.Length > 1 && int.TryParse(f[1], out rest)) mmServerLeft = rest;
                        }
                        Say("Alefa vola : " + why + ". Ton argent t'est rendu.", Color.Salmon);
                        RefreshShop(VolaTitle);
                    }
                });
        }

        // Petit "coup de main" sur le r├йseau Wi-Fi local pour qu'un joueur en ligne ne rate pas le message.
        private void VolaNudge(string name)
        {
            // The nudge packet is 'G','C','V','3', then our net id and the recipient's name, sent
            // by broadcast.
            if (!netOn || netSock == null) return;
            var m = new MemoryStream(); var bw = new BinaryWriter(m);
            bw.Write((byte)'G'); bw.Write((byte)'C'); bw.Write((byte)'V'); bw.Write((byte)'3');
            bw.Write(netId); bw.Write(name ?? "");
            bw.Flush();
            NetBroadcast(m.ToArray(), null);
        }

        // Reception via le serveur public : GET /jeu/vola, puis on encaisse chez nous.
        private void VolaPoll()
        {
            // mmPollBusy prevents overlapping polls; it is cleared when the reply arrives.
            if (mmPollBusy) return;
            mmPollBusy = true;
            string nm = ProfileName();
            Web("GET", "/jeu/vola?nom=" + Uri.EscapeDataString(nm) + "&id=" + Uri.EscapeDataString(DeviceId()), null,
                delegate(int code, string text)
                {
                    mmPollBusy = false;
                    // The reply is ignored if the request failed or if the online state or profile
                    // name changed while it was pending.
                    if (code != 200 || !InWorld || !netOn || profState != 2 || nm != ProfileName()) return;   // pas en ligne : on attendra le prochain passage
                    var got = new List<string>();
                    int tot = 0;
                    foreach (string raw in (text ?? "").Split('\n'))
                    {
                        string line = raw.Trim('\r');
                        string[] f = line.Split('\t');
                        // Each line is tab-separated into id, sender and amount; lines with fewer
                        // than 3 fields or an id shorter than 6 characters are skipped.
                        if (f.Length < 3 || f[0].Length < 6) continue;        // "0\t..." = rien en attente
                        int am;
                        if (!int.TryParse(f[2], out am) || am <= 0) continue;
                        // Ids already credited still go into got, so the server receives their
                        // acknowledgement again.
                        got.Add(f[0]);
                        // mmSeen prevents crediting the same id twice and keeps only the last 60
                        // ids.
                        if (mmSeen.Contains(f[0])) continue;
                        mmSeen.Add(f[0]);
                        while (mmSeen.Count > 60) mmSeen.RemoveAt(0);
                        money += am; tot += am;
                        VolaHist("Recu " + Fmt(am) + " Ar de " + f[1]);
                        Say("Alefa vola : " + f[1] + " t'a envoye " + Fmt(am) + " Ar !", Color.LightGreen);
                    }
                    if (got.Count == 0) return;
                    // The bill animation and menu refresh happen only when new money arrived.
                    if (tot > 0) { AddBills(px, py - 40f, px, py); RefreshShop(VolaTitle); }
                    // D'abord sauver l'argent re├зu, PUIS confirmer au serveur. Si le
                    // serveur ne r├йpond pas, rien n'est supprim├й : le
                    // prochain passage recommence et d├й-duplique.
                    string backup2 = ProfileText();
                    // The profile with the credited money is uploaded first, and the ids are
                    // acknowledged only after that upload returns 200. If the upload fails, the
                    // next poll returns the same ids and mmSeen blocks a second credit.
                    string up = profName + "\n" + DeviceId() + "\n" + backup2;
                    Web("POST", "/jeu/profil", up, delegate(int uc, string utx)
                    {
                        if (uc != 200) return;
                        profLast = backup2;
                        Web("POST", "/jeu/vola/ok", nm + "\n" + DeviceId() + "\n" + string.Join(",", got.ToArray()), delegate(int oc, string otx) { });
                    });
                });
        }

        // Transfert LAN : datagramme GCV1 diffus├й ; l'argent SORT de notre c├┤t├й
        // d├иs l'envoi, puis accus├й GCV2 (sans accus├й au bout de 8 tentatives = remboursement).
        private void VolaUdpSend(NetPlayer p, int a, int fee, bool cash)
        {
            // Money leaves at once; cash hand-overs do not count toward the daily cap.
            money -= a + fee;
            if (!cash) mmSent += a;
            // tx is a random positive number. The receiver combines it with our id to detect
            // duplicates, and the GCV2 acknowledgement refers to it.
            var t = new VolaTx { to = p.id, name = p.name, amt = a, fee = fee, cash = cash, tx = rnd.Next(1, 0x7fffffff) };
            mmOut.Add(t);
            VolaUdpPacket(t);
            if (cash)
            {
                // For cash, bills are drawn flying from the player to the recipient.
                AddBills(px, py - 10f, p.x, p.y - 10f);
                Say("Tu tends " + Fmt(a) + " Ar a " + p.name + "...", Color.Silver);
            }
            else
                Say("Alefa vola : envoi de " + Fmt(a) + " Ar a " + p.name + "...", Color.Silver);
        }

        // (Re)g├йn├иre le datagramme depuis les r├йglages COURANTS du transfert.
        private void VolaUdpPacket(VolaTx t)
        {
            // Without a socket nothing is sent and no try is counted.
            if (netSock == null) return;
            var m = new MemoryStream(); var bw = new BinaryWriter(m);
            // The layout is magic, sender id, recipient id, tx, amount, a kind byte and the shown
            // name. VolaRead accepts a transfer only when the packet's fourth byte is '1'.
            bw.Write(VolaMagic); bw.Write(netId); bw.Write(t.to); bw.Write(t.tx); bw.Write(t.amt);
            bw.Write((byte)(t.cash ? 0 : 1));            // 0 = billets (┬л liasses ┬╗) ; 1 = Alefa vola
            bw.Write(NetShownName());
            bw.Flush();
            NetBroadcast(m.ToArray(), null);
            t.tries++;
            // Sets 0.7 s before VolaTick resends the packet.
            t.t = 0.7f;
        }

        // Paquets Alefa vola entrants (diffusion).
        private void VolaRead(byte[] b, int len)
        {
            try
            {
                // The reader skips the 4-byte header; b[3] selects the packet kind.
                var rd = new BinaryReader(new MemoryStream(b, 4, len - 4));
                int from = rd.ReadInt32();
                // Our own broadcasts are ignored.
                if (from == netId || !netOn) return;
                if (b[3] == (byte)'3')         // GCV3 : invite a passer au serveur public
                {
                    string nm = rd.ReadString();
                    if (InWorld && string.Equals(nm.Trim(), ProfileName(), StringComparison.OrdinalIgnoreCase))
                        mmPollT = Math.Min(mmPollT, 0.3f);
                    return;
                }
                int to = rd.ReadInt32();
                int tx = rd.ReadInt32();
                // Acknowledgements and transfers addressed to other players are dropped.
                if (to != netId) return;
                if (b[3] == (byte)'2')         // GCV2 : accus├й de r├йception
                {
                    // The match is on tx and sender; an empty web restricts it to LAN entries.
                    var done = mmOut.Find(delegate(VolaTx o) { return o.web == "" && o.tx == tx && o.to == from; });
                    if (done == null) return;
                    mmOut.Remove(done);
                    if (done.cash) { Say(done.name + " a recu tes " + Fmt(done.amt) + " Ar.", Color.LightGreen); VolaHist("Donne " + Fmt(done.amt) + " Ar (billets) a " + done.name); }
                    else { Say("Alefa vola : " + Fmt(done.amt) + " Ar envoyes a " + done.name + " (frais " + Fmt(done.fee) + " Ar).", Color.LightGreen); VolaHist("Envoye " + Fmt(done.amt) + " Ar a " + done.name + " (frais " + Fmt(done.fee) + ")"); }
                    if (InWorld && profState == 2) ProfileUpload(true);
                    RefreshShop(VolaTitle);
                    return;
                }
                if (b[3] != (byte)'1') return;
                int amt = rd.ReadInt32();
                bool cash = rd.ReadByte() == 0;
                string fromName = rd.ReadString();
                // The dedupe key puts the sender id in the high 32 bits and tx in the low 32 bits,
                // e.g. from 5 and tx 7 give 0x0000000500000007.
                long id = ((long)from << 32) | (uint)tx;
                // Amounts outside 1 to 500000, and duplicates, are not credited but are still
                // acknowledged below.
                if (amt > 0 && amt <= 500000 && !mmUdpSeen.Contains(id))
                {
                    // The seen set is emptied once it holds more than 500 ids.
                    if (mmUdpSeen.Count > 500) mmUdpSeen.Clear();
                    mmUdpSeen.Add(id);
                    money += amt;
                    NetPlayer sender;
                    netPeers.TryGetValue(from, out sender);
                    if (cash)
                    {
                        Say(fromName + " te donne " + Fmt(amt) + " Ar en billets !", Color.LightGreen);
                        VolaHist("Recu " + Fmt(amt) + " Ar (billets) de " + fromName);
                        if (sender != null) AddBills(sender.x, sender.y - 10f, px, py - 10f);
                    }
                    else
                    {
                        Say("Alefa vola : " + fromName + " t'a envoye " + Fmt(amt) + " Ar !", Color.LightGreen);
                        VolaHist("Recu " + Fmt(amt) + " Ar de " + fromName);
                    }
                    if (InWorld && profState == 2) ProfileUpload(true);
                    RefreshShop(VolaTitle);
                }
                // Accus├й de r├йception (m├кme quand c'est un doublon qu'on refuse).
                var m = new MemoryStream(); var bw = new BinaryWriter(m);
                // The acknowledgement is always broadcast so the sender stops retrying, even for a
                // duplicate.
                bw.Write((byte)'G'); bw.Write((byte)'C'); bw.Write((byte)'V'); bw.Write((byte)'2');
                bw.Write(netId); bw.Write(from); bw.Write(tx);
                bw.Flush();
                NetBroadcast(m.ToArray(), null);
            }
            catch { }
        }

        // Nouvelles tentatives : serveur public, ou pair en Wi-Fi ; au bout de
        // 8 tentatives sans accus├й, on rembourse l'exp├йditeur.
        private void VolaTick(float dt)
        {
            // The loop runs backwards because entries are removed while iterating.
            for (int i = mmOut.Count - 1; i >= 0; i--)
            {
                var t = mmOut[i];
                t.t -= dt;
                if (t.t > 0) continue;
                // Server entries are removed and handed back to VolaPost, which may queue them
                // again.
                if (t.web != "") { mmOut.RemoveAt(i); VolaPost(t); continue; }
                // After 8 tries, or once networking is off, a LAN transfer is refunded in full;
                // mmSent is lowered only for mobile sends.
                if (!netOn || t.tries >= 8)
                {
                    mmOut.RemoveAt(i);
                    money += t.amt + t.fee;
                    if (!t.cash) mmSent = Math.Max(0, mmSent - t.amt);
                    Say(t.name + " n'a pas recu ton argent (parti ou ancienne version ?). Tes " + Fmt(t.amt) + " Ar te sont rendus.", Color.Orange);
                }
                else VolaUdpPacket(t);
            }
            // Serveur public : r├йception dans le monde, toutes les 12 s.
            if (InWorld && netOn && profState == 2)
            {
                // The server is polled every 12 s while online. Otherwise the timer is held at 2,
                // so the first poll comes 2 s after the conditions are met.
                mmPollT -= dt;
                if (mmPollT <= 0f) { mmPollT = 12f; VolaPoll(); }
            }
            else mmPollT = 2f;
        }
    }
}
