/*
 * Holds the small hooks that Program's headless runs (--jobs, --fullmap, --lan, --shot, ...) call
 * on a Game. Each one either puts the game into a state through the game's own code (teleport,
 * entering a car as the F key does, opening a trade post or station menu, moving inside a room)
 * or reads a piece of state back as a number or a line of text for the reports.
 */
using System;

namespace GasyCity
{
    partial class Game
    {
        // ---------- petits boulots et cargaison ----------
        /// <summary>
        /// A new citizen of the given job, standing 14 px to the player's right.
        /// </summary>
        public Ped TestPed(int job)
        {
            Ped p = NewPed(0, px + 14, py);
            p.job = job;
            peds.Add(p);
            return p;
        }
        /// <summary>
        /// Text of the newest message shown by Say, or "" when none is left.
        /// </summary>
        public string TestLastMsg() { return msgs.Count > 0 ? msgs[msgs.Count - 1].text : ""; }
        public int TestOddCount() { return oddCount; }
        public int TestCapacity() { return Capacity(); }
        /// <summary>
        /// Parks a vehicle of the given type d px to the player's right, makes it the last car
        /// used, and returns the cargo capacity that gives.
        /// </summary>
        public int TestCargoNear(int type, float d)
        {
            Car c = new Car(); c.type = type; c.hp = CT[type].hp; c.x = px + d; c.y = py; c.driver = 0;
            cars.Add(c); lastCar = c;
            return Capacity();
        }

        // ---------- deplacements ----------
        /// <summary>
        /// Teleports the player on foot to a pixel position: leaves any car where it stands,
        /// leaves any interior and menu, and puts the camera on the player.
        /// </summary>
        public void TestGoto(float x, float y)
        {
            if (pcar != null) { pcar.driver = 0; pcar = null; }
            inside = null; shop = null;
            px = x; py = y; pdir = 0;
            camX = px; camY = py;
        }
        /// <summary>
        /// Draws only the world view at the current camera into buf, without HUD or scaling.
        /// </summary>
        public void TestRenderWorld() { RenderWorld(); }
        public void TestEnterCar(Car c) { EnterCar(c); }
        public void TestExitCar() { ExitCar(); }
        /// <summary>
        /// Moves the player inside the current room by (dx, dy) px, each axis only where IWalk
        /// allows, as walking does.
        /// </summary>
        public void TestMoveInside(float dx, float dy)
        {
            if (inside == null) return;
            if (IWalk(ipx + dx, ipy)) ipx += dx;
            if (IWalk(ipx, ipy + dy)) ipy += dy;
        }
        public bool TestSameRoom(NetPlayer p) { return SameRoom(p); }
        public string TestInsideName() { return inside != null ? inside.name ?? inside.b.name : "dehors"; }
        public string TestOwnedCar() { return ownedCar != null ? CT[ownedCar.type].name : "aucun"; }

        // ---------- aeroport et helicoptere ----------
        /// <summary>
        /// Stands the player in the street below the Ivato terminal.
        /// </summary>
        public void TestAirport()
        {
            TestGoto((w.terminal.X + w.terminal.Width / 2f) * 16f, (w.terminal.Bottom + 1) * 16f);
        }
        /// <summary>
        /// Walks up to the nearest parked helicopter and takes it as the F key does; false when
        /// there is none or the player did not end up flying it.
        /// </summary>
        public bool TestHeli()
        {
            Car heli = null; float bd = 1e9f;
            foreach (Car c in cars)
            {
                if (c.type != 5 || c.wreck || c.driver != 0) continue;
                float d = U.Dist(c.x, c.y, px, py);
                if (d < bd) { bd = d; heli = c; }
            }
            if (heli == null) return false;
            TestGoto(heli.x, heli.y + 4);
            EnterCar(heli);
            return pcar == heli;
        }

        // ---------- circulation ----------
        /// <summary>
        /// Plays sec seconds where the player stands, then reports the traffic around.
        /// </summary>
        public string TestTraffic(float sec) { return TestTraffic(sec, px, py); }
        public string TestTraffic(float sec, float x, float y)
        {
            TestGoto(x, y);
            for (int i = 0; i < sec * 60f; i++) Update(1f / 60f);
            int n = 0, moving = 0, jam = 0, bus = 0, conv = 0, wrecks = 0;
            foreach (Car c in cars)
            {
                if (c.wreck) { wrecks++; continue; }
                if (c.driver != 1) continue;
                n++;
                if (Math.Abs(c.spd) > 5f) moving++;
                if (c.jamT > 5f) jam++;
                if (c.bus) bus++; else if (c.ship != null) conv++;
            }
            return n + " vehicules en circulation (" + moving + " roulent, " + jam + " bloques depuis plus de 5 s), taxi-be " + bus
                + ", camions/citernes " + conv + ", epaves " + wrecks + ", pietons " + peds.Count;
        }
        /// <summary>
        /// Counts pedestrians standing in a wall or on a roof, by the same probes as PedStuckAt.
        /// </summary>
        public int TestStuck()
        {
            int n = 0;
            foreach (Ped p in peds) if (!p.ghost && !p.passenger && PedStuckAt(p.x, p.y)) n++;
            return n;
        }
        /// <summary>
        /// Lists up to five stuck pedestrians with kind, purpose, tile value and position.
        /// </summary>
        public string TestStuckInfo()
        {
            string s = ""; int n = 0;
            foreach (Ped p in peds)
            {
                if (p.ghost || p.passenger || !PedStuckAt(p.x, p.y)) continue;
                if (++n > 5) { s += "..."; break; }
                s += "[type " + p.kind + " but " + p.purpose + " case " + w.At((int)(p.x / 16), (int)(p.y / 16)) + " a " + (int)p.x + "," + (int)p.y + "] ";
            }
            return s.Trim();
        }
        /// <summary>
        /// Counts nearby animals that say a human line, then gives each animal kind a human line
        /// and reports what AnimalMute leaves in its mouth.
        /// </summary>
        public string TestAnimalTalk()
        {
            int n = 0, human = 0;
            foreach (Ped p in peds)
                if (IsAnimal(p.kind) && !p.ghost)
                {
                    n++;
                    if (p.sayT > 0 && p.say != null && Array.IndexOf(AnimalCries, p.say) < 0) human++;
                }
            string s = "animaux autour : " + n + ", qui parlent comme des humains : " + human + "\r\n";
            foreach (int k in new[] { 1, 2, 5, 6, 7 })
            {
                Ped a = NewPed(k, px, py);
                a.say = "Manao ahoana tompoko !"; a.sayT = 2f;   // une phrase d'humain
                AnimalMute(a);
                s += AnimalName(k) + " : \"" + a.say + "\"\r\n";
            }
            return s;
        }

        // ---------- vie des bureaux ----------
        /// <summary>
        /// Stands the player in the street below the Cencotrincs block.
        /// </summary>
        public void TestCencoFront()
        {
            TestGoto((w.cencoB.X + w.cencoB.Width / 2f) * 16f, (w.cencoB.Bottom + 1) * 16f);
        }
        public string TestCounts()
        {
            return "au bureau " + officeCount + ", arrivent " + CountPurpose(1) + ", repartent " + CountPurpose(2) + ", vendeurs " + CountPurpose(3)
                + ", passants " + CountCivilians() + ", pietons " + peds.Count + ", vehicules " + cars.Count;
        }

        // ---------- economie ----------
        /// <summary>
        /// Wholesale buy prices of every good in every town ("--" when out of stock), the convoys,
        /// any running event and the trade journal.
        /// </summary>
        public string TestEconomy()
        {
            string s = "PRIX d'achat chez les grossistes (Ar) :\r\n";
            for (int gd = 0; gd < 6; gd++)
            {
                s += GD.Short[gd] + " :";
                for (int t = 0; t < 13; t++) s += " " + TW.Short[t] + "=" + (stock[t, gd] < 1 ? "--" : BuyPrice(t, gd).ToString());
                s += "\r\n";
            }
            s += "convois en route : " + ships.Count + (evLeft > 0 ? "   evenement : " + evText : "") + "\r\n";
            foreach (string l in econLog) s += "  " + l + "\r\n";
            return s;
        }
        /// <summary>
        /// Buys one unit of the most profitable good the player can afford at its cheapest trade
        /// post and sells it at the dearest one, both through the trade post menu, and reports the money made.
        /// </summary>
        public string TestTrade()
        {
            int bg = -1, from = -1, to = -1, gap = int.MinValue;
            for (int gd = 0; gd < 6; gd++)
                for (int a = 0; a < 13; a++)
                {
                    if (stock[a, gd] < 1 || BuyPrice(a, gd) > money) continue;
                    for (int b = 0; b < 13; b++)
                        if (b != a && SellPrice(b, gd) - BuyPrice(a, gd) > gap) { gap = SellPrice(b, gd) - BuyPrice(a, gd); bg = gd; from = a; to = b; }
                }
            if (bg < 0) return "commerce : rien a acheter (stock vide ou pas assez d'argent)";
            int m0 = money, c0 = cargo[bg];
            OpenTradePost(from); TestPick("Acheter 1 " + GD.Unit[bg] + " de " + GD.Short[bg]);
            bool bought = cargo[bg] > c0; int paid = m0 - money;
            int m1 = money;
            OpenTradePost(to); TestPick("   Vendre 1 " + GD.Short[bg]);
            int got = money - m1;
            shop = null;
            return "commerce : 1 " + GD.Unit[bg] + " de " + GD.Short[bg] + " achete a " + TW.Short[from] + " = " + bought + " (" + paid + " Ar), revendu a "
                + TW.Short[to] + " " + got + " Ar -> benefice " + (got - paid) + " Ar";
        }
        /// <summary>
        /// Selects the first menu row whose label starts with start and confirms it with E, through
        /// ShopInput.
        /// </summary>
        bool TestPick(string start)
        {
            if (shop == null) return false;
            for (int i = 0; i < shop.Count; i++)
                if (shop[i].name.StartsWith(start)) { shopSel = i; hit[69] = true; ShopInput(); hit[69] = false; return true; }
            return false;
        }
        public void TestShowTrade(int town) { OpenTradePost(town); }
        public void TestShowStation() { OpenStation(); }

        // ---------- dahalo ----------
        /// <summary>
        /// Headless check on foot: 5000 money and 100 health, one kind 4 ped 50 px to the right,
        /// 5 s of play, then money, health and that ped's state.
        /// </summary>
        public string TestDahalo(Action<float> run)
        {
            if (pcar != null) { pcar.driver = 0; pcar = null; }
            money = 5000; health = 100f; wanted = 0;
            peds.RemoveAll(q => q.kind == 4);
            Ped bandit = NewPed(4, px + 50f, py);
            peds.Add(bandit);
            run(5f);
            return "a pied, 5 s a cote d'un dahalo : argent=" + money + " vie=" + (int)health + " etat dahalo=" + bandit.state;
        }
        /// <summary>Set by Program for every -- run: no autosave, no resume, no purchases file.</summary>
        public static bool TestMode;
        /// <summary>Folder that replaces the save root when set (the --autosave and --redeem runs).</summary>
        public static string SaveRootOverride;
        /// <summary>The drunk sway timer, so a capture can be taken without it.</summary>
        public float TestDrunk { get { return drunkT; } set { drunkT = value; } }
        /// <summary>Runs the fishing trip from the fisherman's menu, as choosing that line does.</summary>
        public void OddJobTest(Ped p) { foreach (ShopItem it in CitizenMenu(p)) if (it.name.StartsWith("Partir a la peche")) { it.act(); return; } }
    }
}
