/*
 * Places and small services of the island. The fuel stations keep a tank level each
 * (stationFuel, one per station sign): clients draw it down, and a tanker convoy leaves the
 * nearest fuel town when a tank falls under 45 %. The wholesalers offer delivery contracts
 * (MakeOffer, ContractItems, CheckContract, ContractText). The Redland tower gets its lobby and
 * the room shell of its floors, zebu carts get their drivers' shouts, and the pirate treasures
 * are counted against the world's treasure spots. Also the name and device id sent to other
 * players and the server, the folder the saves were recovered from, and the two gdi32 calls of
 * FastBlit.
 */
using System;
using System.Drawing;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace GasyCity
{
    partial class Game
    {
        // ---------------------------------------------------------
        //  STATIONS-SERVICE : cuves et citernes
        // ---------------------------------------------------------
        // une cuve par panneau de station, pleine au depart
        void InitStations()
        {
            stationFuel = new float[w.stationSigns.Count];
            for (int i = 0; i < stationFuel.Length; i++) stationFuel[i] = 100f;
        }

        /// <summary>
        /// h is in game hours (dt/60). Each tank loses 3 to 5 % an hour to the clients; under
        /// 45 % a tanker is sent, once, from the nearest town holding more than 12 units of fuel.
        /// With no such town the station waits, and the tank can run dry.
        /// </summary>
        void StationTick(float h)
        {
            if (stationFuel == null || stationFuel.Length != w.stationSigns.Count) InitStations();
            for (int i = 0; i < stationFuel.Length; i++)
            {
                stationFuel[i] = Math.Max(0f, stationFuel[i] - (3f + i % 3) * h);
                if (stationFuel[i] >= 45f) continue;
                bool coming = false;
                foreach (var s in ships) if (s.station == i) { coming = true; break; }
                if (coming) continue;
                PointF sg = w.stationSigns[i];
                float sx = sg.X / 16f, sy = sg.Y / 16f;
                // source : la ville la plus proche qui a de l'essence ; to : la ville de la station
                int src = -1, near = 0; float bd = 1e9f, nd = 1e9f;
                for (int t = 0; t < 13; t++)
                {
                    float d = U.Dist(TW.Pos[t].X, TW.Pos[t].Y, sx, sy);
                    if (d < nd) { nd = d; near = t; }
                    if (stock[t, 5] > 12f && d < bd) { bd = d; src = t; }
                }
                if (src < 0) continue;
                int q = (int)Math.Min(20f, stock[src, 5] - 8f);
                stock[src, 5] -= q;
                var sh = new Ship(); sh.from = src; sh.to = near; sh.g = 5; sh.q = q; sh.station = i;
                // Same pace as the convoys of PlanTrades: 30 plus 1.1 per tile of distance.
                sh.total = sh.left = 30f + bd * 1.1f;
                AttachRoute(sh, Route(400000 + src * 1000 + i, new PointF(TW.Pos[src].X * 16, TW.Pos[src].Y * 16), new PointF(sg.X, sg.Y + 40)));
                ships.Add(sh);
                Log("Une citerne part de " + TW.Short[src] + " pour la station " + StationBrand(i) + " (cuve a " + (int)stationFuel[i] + "%)");
            }
        }

        // la station (index du panneau) la plus proche du point, -1 s'il n'y en a aucune
        int NearestStation(float x, float y)
        {
            int best = -1; float bd = 1e9f;
            for (int i = 0; i < w.stationSigns.Count; i++)
            {
                float d = U.Dist(x, y, w.stationSigns[i].X, w.stationSigns[i].Y);
                if (d < bd) { bd = d; best = i; }
            }
            return best;
        }

        // ---------------------------------------------------------
        //  CONTRATS DE LIVRAISON (grossistes)
        // ---------------------------------------------------------
        // offre en cours chez le grossiste ofFrom (ofG = -1 : aucune) ; ofMin = delai en minutes ;
        // ctDeadline est en minutes de jeu de Now()
        int ofQ, ofTo, ofReward; float ofMin;

        /// <summary>
        /// Prepares the offer of this wholesaler: a good it has in stock, to carry to the town that
        /// pays the most for it. The offer stays the same while the player keeps coming back to the
        /// same post, and there is none while a contract is running.
        /// </summary>
        void MakeOffer(int town)
        {
            if (ctG >= 0) { ofG = -1; return; }
            if (ofG >= 0 && ofFrom == town) return;
            ofG = -1; ofFrom = town;
            int g0 = rnd.Next(6);
            for (int k = 0; k < 6; k++)
            {
                int g = (g0 + k) % 6;
                if (stock[town, g] < 8f) continue;
                // A destination must pay at least 15 % more than here.
                int dst = -1; float hi = Price(town, g) * 1.15f;
                for (int t = 0; t < 13; t++) if (t != town && Price(t, g) > hi) { hi = Price(t, g); dst = t; }
                if (dst < 0) continue;
                int q = Math.Min(4 + rnd.Next(9), (int)stock[town, g] - 2);
                float dist = U.Dist(TW.Pos[town].X, TW.Pos[town].Y, TW.Pos[dst].X, TW.Pos[dst].Y);
                // Pays the goods at 120 % of the destination price plus 20 Ar per tile, rounded
                // down to 100; the player has 90 minutes plus 2 per tile to deliver.
                ofG = g; ofQ = q; ofTo = dst;
                ofReward = (int)((q * Price(dst, g) * 1.2f + dist * 20f) / 100f) * 100;
                ofMin = 90f + dist * 2f;
                return;
            }
        }

        /// <summary>
        /// Adds the contract lines to the wholesaler's menu: the offer to sign, the delivery at the
        /// destination town, or a reminder of the running contract elsewhere.
        /// </summary>
        void ContractItems(int town, List<ShopItem> list)
        {
            if (ctG >= 0)
            {
                if (town != ctTo) { list.Add(new ShopItem(ContractText(), 0, () => false)); return; }
                list.Add(new ShopItem("CONTRAT : livrer " + ctQ + " " + GD.Unit[ctG] + "s de " + GD.Short[ctG] + " (tu en as " + cargo[ctG] + ")   +" + Fmt(ctReward) + " Ar", 0, delegate {
                    if (cargo[ctG] < ctQ) { Say("Il manque " + (ctQ - cargo[ctG]) + " " + GD.Unit[ctG] + "(s) de " + GD.Short[ctG] + " pour le contrat.", Color.Salmon); return false; }
                    cargo[ctG] -= ctQ; stock[town, ctG] += ctQ; money += ctReward;
                    Say("Contrat rempli ! +" + Fmt(ctReward) + " Ar", Color.Gold);
                    Log("Contrat livre a " + TW.Short[town] + " : " + ctQ + " " + GD.Short[ctG] + " (+" + Fmt(ctReward) + " Ar)");
                    ctG = -1; return false; }));
                return;
            }
            if (ofG < 0 || ofFrom != town) return;
            int h = (int)(ofMin / 60f), m = (int)(ofMin % 60f);
            list.Add(new ShopItem("Contrat : " + ofQ + " " + GD.Unit[ofG] + "s de " + GD.Short[ofG] + " -> " + TW.Short[ofTo] + " en " + h + "h" + m.ToString("00") + "   +" + Fmt(ofReward) + " Ar", 0, delegate {
                ctG = ofG; ctQ = ofQ; ctTo = ofTo; ctReward = ofReward; ctDeadline = Now() + ofMin; ofG = -1;
                Say("Contrat signe ! Livre " + ctQ + " " + GD.Unit[ctG] + "s de " + GD.Short[ctG] + " au grossiste de " + TW.Short[ctTo] + ".", Color.Gold);
                Log("Tu signes un contrat : " + ctQ + " " + GD.Short[ctG] + " pour " + TW.Short[ctTo]);
                return false; }));
        }

        // contrat en retard : il est annule
        void CheckContract()
        {
            if (ctG < 0 || Now() <= ctDeadline) return;
            if (!title) Say("Contrat annule : les " + GD.Short[ctG] + " ne sont pas arrives a " + TW.Short[ctTo] + " a temps.", Color.Salmon);
            Log("Contrat annule : livraison en retard pour " + TW.Short[ctTo]);
            ctG = -1;
        }

        // ligne du contrat en cours (HUD, page economie), null sans contrat
        string ContractText()
        {
            if (ctG < 0 || ctG >= 6 || ctTo < 0 || ctTo >= 13) return null;
            float rem = Math.Max(0f, ctDeadline - Now());
            return "Contrat : " + ctQ + " " + GD.Short[ctG] + " -> " + TW.Short[ctTo] + " (a bord " + Math.Min(cargo[ctG], ctQ) + "/" + ctQ + ")  reste "
                + (int)(rem / 60f) + "h" + ((int)(rem % 60f)).ToString("00") + "  +" + Fmt(ctReward) + " Ar";
        }

        // ---------------------------------------------------------
        //  TOUR REDLAND : hall et coque des etages
        // ---------------------------------------------------------
        /// <summary>
        /// A tower room: Room's grid with the tower's kind, and a street door only when door is
        /// true. The floors have none (doorX -1): the lift is their only way out.
        /// </summary>
        Interior RRoom(Bld b, string name, int rw, int rh, int floor, int wallC, bool door)
        {
            Interior I = Room(b, name, rw, rh, floor, wallC, rw / 2);
            I.kind = b.kind;
            if (!door) { I.t[I.doorX, rh - 1] = 3; I.doorX = -1; }
            return I;
        }

        // Rez-de-chaussee : accueil, securite, ascenseur (RedGo(0) arrive en (3,3), sous la cabine)
        private Interior MakeRedLobby(Bld b)
        {
            Random r = new Random(b.id * 61 + 17); Func<int> look = () => 2 + r.Next(Art.NLOOK - 3);
            Interior I = RRoom(b, RedName[0], 16, 11, 2, U.C(232, 228, 222), true);
            F(I, 53, 2, 1, 2, 2, true, 0); // ascenseur
            F(I, 54, 7, 1, 2, 1, true, RedLogo[0]); // logo de la tour
            F(I, 27, 5, 1, 1, 1, true, 0); F(I, 26, 11, 1, 1, 1, true, 0); F(I, 28, 14, 1, 1, 1, true, 0);
            F(I, 10, 6, 4, 4, 1, true, 0); // comptoir d'accueil
            N(I, 7, 3, 11, look(), "Hotesse d'accueil", new[] {
                "Tongasoa eto amin'ny Tour Redland ! (Bienvenue !)",
                "32 etages, 40 entreprises. Les ascenseurs sont a gauche." });
            N(I, 12, 8, 4, 1, "Agent de securite", new[] { "Badge, azafady ! ... Bon, visiteur : va a l'accueil." });
            F(I, 24, 12, 5, 2, 1, true, 1); F(I, 24, 12, 7, 2, 1, true, 1); // fauteuils
            N(I, 14, 6, 11, look(), "Visiteur", new[] { "J'ai rendez-vous au 16e, a la banque. Je suis en avance..." });
            F(I, 9, 7, 6, 2, 2, false, 1); // tapis
            F(I, 5, 0, 3, 1, 1, true, 0); F(I, 5, 0, 9, 1, 1, true, 0); F(I, 5, 15, 3, 1, 1, true, 0); F(I, 5, 15, 9, 1, 1, true, 0);
            F(I, 38, 1, 5, 1, 2, true, 0); // fontaine a eau
            return I;
        }

        // ---------------------------------------------------------
        //  CHARRETTES A ZEBUS : le charretier crie
        // ---------------------------------------------------------
        void CartShouts()
        {
            float ux = pcar != null ? pcar.x : px, uy = pcar != null ? pcar.y : py;
            foreach (Car c in cars)
            {
                if (c.type != 10 || c.wreck || c.driver != 1 || c.sayT > 0) continue;
                float d = U.Dist(c.x, c.y, ux, uy);
                if (d > 260f) continue;
                // le joueur bloque la charrette
                if (d < 60f && Math.Abs(c.spd) < 15f) { c.say = "Miala eo ! (Pousse-toi !)"; c.sayT = 2f; continue; }
                if (rnd.Next(8) != 0) continue;
                string[] l = { "Hia ! Hia ! (Allez, les zebus !)", "Mandehana, ry omby ! (Avancez !)", "Moramora... (Doucement...)", "Hoo ! Hoo !" };
                c.say = l[rnd.Next(l.Length)]; c.sayT = 2.2f;
            }
        }

        // ---------------------------------------------------------
        //  TRESORS DE PIRATES (6 coffres, wt 10, dans l'ordre de Riddles)
        // ---------------------------------------------------------
        // coffres encore a ramasser
        int TreasuresLeft()
        {
            int n = 0;
            foreach (var pk in picks) if (pk.wt == 10) n++;
            return n;
        }

        /// <summary>
        /// Treasure i is the i-th treasure spot of the world (w.wspots entries of type 10); it is
        /// found once no chest lies on that spot any more.
        /// </summary>
        bool TreasureFound(int i)
        {
            int k = 0;
            foreach (int[] p in w.wspots)
            {
                if (p[2] != 10) continue;
                if (k++ != i) continue;
                foreach (var pk in picks) if (pk.wt == 10 && U.Dist(pk.x, pk.y, p[0], p[1]) < 16) return false;
                return true;
            }
            return false;
        }

        // ---------------------------------------------------------
        //  IDENTITE RESEAU
        // ---------------------------------------------------------
        // le nom que voient les autres joueurs, precede du titre achete
        public string NetShownName()
        {
            string n = netName != "" ? netName : ShownName();
            return title2 != "" ? title2 + " " + n : n;
        }

        static string devId;
        /// <summary>
        /// The id of this machine, kept in appareil.txt beside the saves (migration copies it from
        /// the oldest install); made once as a new Guid when the file is missing.
        /// </summary>
        static string DeviceId()
        {
            if (devId != null) return devId;
            string f = null;
            try
            {
                f = Path.Combine(SaveRoot(), "appareil.txt");
                if (File.Exists(f)) devId = File.ReadAllText(f).Trim();
            }
            catch { }
            if (string.IsNullOrEmpty(devId))
            {
                devId = Guid.NewGuid().ToString("N");
                try { if (f != null) File.WriteAllText(f, devId); } catch { }
            }
            return devId;
        }

        // dossier d'ou MigrateOld a recupere les sauvegardes (null : rien) ; le message s'affiche une fois
        public static string MigratedFrom;

        // ---------------------------------------------------------
        //  gdi32 : copie du framebuffer vers l'ecran (FastBlit)
        // ---------------------------------------------------------
        [DllImport("gdi32.dll")] static extern int SetStretchBltMode(IntPtr hdc, int mode);
        [DllImport("gdi32.dll")] static extern int StretchDIBits(IntPtr hdc, int xDest, int yDest, int wDest, int hDest,
            int xSrc, int ySrc, int wSrc, int hSrc, int[] bits, ref BMIH bmi, uint usage, uint rop);
    }
}
