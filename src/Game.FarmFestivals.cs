/*
 * Runs the farm animals, the house chest, the boat-taxi counter and the date-driven festivals, and
 * includes a scripted test of the case interior. Menus are built by handing OpenShop a delegate
 * that rebuilds the ShopItem list each time, so labels such as the egg cooldown or the shared meal
 * reflect the current state. Animals, soldiers, spectators and festival guests all live in the
 * shared peds list and are told apart by kind and purpose (7 pen animals, 11 spectators, 14
 * soldiers, 15 guests). FestivalTick runs every frame and drives the parade, the Famadihana crowd
 * and the firework particles in fw, which FireworksOverlay then paints into buf.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace GasyCity
{
    // ========================================================================
    //  Le jeu : les animaux, le coffre, le ferry et les fetes
    // ========================================================================
    partial class Game
    {
        // ------------------------------------------- scenario de test de la case
        /// <summary>Entre dans la case (w.dada), parcourt son menu, teste les
        /// potions puis revient devant la porte a 21h.</summary>
        public string TestDadarabe(Action<float> run, Action<string> shot)
        {
            // The report is built one line at a time, each ending in CRLF, and is returned early
            // if a step fails.
            string s = "";
            Point door = w.dada;
            // The zone is looked up only when door.X is not negative; a negative X means no case
            // exists, and the next line stops the test there.
            s += "case : " + w.dadaB + " porte " + door + " zone = " + (door.X >= 0 ? w.Zone(door.X * 16, door.Y * 16) : "-") + "\r\n";
            if (door.X < 0) return s;
            // Tile to pixel: door (10,5) gives (168,90), inside the door tile, 8 px from its left
            // edge and 10 px from its top.
            TestGoto(door.X * 16 + 8, door.Y * 16 + 10);
            // time counts minutes, so 660 is 11h here and 1260 later is 21h; health 40 leaves room
            // to see the healing.
            time = 660; money = 100000; health = 40;
            run(0.3f);
            s += "prompt devant la porte (jour) : " + prompt + "\r\n";
            shot("dada_dehors.png");
            // Each step sets an input flag in hit and advances the game through run so the main
            // loop consumes it.
            hit[69] = true; run(0.05f);
            s += "dedans : " + (inside != null ? inside.b.name : "non") + "\r\n";
            // If the input flag did not enter the building, TestEnter(17) is tried once before
            // giving up.
            if (inside == null) { TestEnter(17); run(0.05f); }
            if (inside == null) return s + "ERREUR : impossible d'entrer\r\n";
            // The player is put 16 px below the role-27 NPC, facing it via pdir 1, so Talk can
            // reach it.
            foreach (INpc n in inside.npcs)
                if (n.role == 27) { ipx = n.x; ipy = n.y + 16; pdir = 1; }
            run(0.05f);
            shot("dada_case.png");
            foreach (INpc n in inside.npcs)
                if (n.role == 27) Talk(n);
            // Up to four confirm presses are sent until a shop opens.
            for (int i = 0; i < 4 && shop == null; i++) { hit[13] = true; run(0.05f); }
            s += "menu : " + (shop != null ? shopTitle : "(ferme)") + "\r\n";
            shot("dada_menu.png");
            // The following hit[40]/hit[13] pairs move and confirm through the menu in order; each
            // report line assumes the item under the cursor at that point, so reordering the menu
            // changes what each press buys.
            hit[13] = true; run(0.02f);
            s += "tso-drano : vie=" + (int)health + " argent=" + money + "\r\n";
            hit[40] = true; run(0.02f);
            hit[13] = true; run(0.02f);
            s += "ody hery actif = " + HeryOn() + "\r\n";
            hit[40] = true; run(0.02f);
            hit[13] = true; run(0.02f);
            s += "ody haingana actif = " + HainganaOn() + "\r\n";
            hit[40] = true; run(0.02f);
            hit[13] = true; run(0.02f);
            s += "ody aro actif = " + AroOn() + "\r\n";
            for (int i = 0; i < 2; i++) { hit[40] = true; run(0.02f); }
            hit[13] = true; run(0.02f);
            s += "sous-menu : " + (shop != null ? shopTitle : "-") + "\r\n";
            hit[13] = true; run(0.02f);
            s += "potions de soin dans le sac = " + inv[17] + " argent=" + money + "\r\n";
            shot("dada_potions.png");
            // The menu is closed by clearing shop directly instead of by input.
            shop = null;
            // lastHp is set equal to health so that FanafodyTick sees exactly the 20-point hit
            // from the next line.
            health = 80; lastHp = 80;
            health -= 20;
            FanafodyTick();
            s += "coup de 20 sous ody aro -> vie " + (int)health + "\r\n";
            health = 30;
            UsePotion(17);
            s += "potion de soin -> vie " + (int)health + "\r\n";
            s += "HUD : " + BuffText() + "\r\n";
            ExitBuilding();
            time = 1260;
            // NPCs of kind-17 interiors are counted after the clock is set to 21h, so the count
            // reflects NpcPresent at night.
            int present = 0;
            foreach (Interior it in interiors.Values)
                if (it.kind == 17)
                    foreach (INpc n in it.npcs)
                        if (NpcPresent(n)) present++;
            // The player is placed 20 px right of and three tiles below the door, with the camera
            // 30 px above, to read the outdoor prompt.
            px = door.X * 16 + 8 + 20;
            py = (door.Y + 3) * 16 + 10;
            camX = px; camY = py - 30;
            run(0.3f);
            s += "21h : dans la case = " + present + ", prompt dehors = " + prompt + "\r\n";
            shot("dada_nuit.png");
            return s;
        }

        // ------------------------------------------------------------ la faune
        static string AnimalName(int kind)
        {
            // Only kinds 1, 5, 6 and 7 have names; any other kind gets the generic label.
            switch (kind)
            {
                case 1: return "Omby (zebu)";
                case 5: return "Akoho (poulet)";
                case 6: return "Bitro (lapin)";
                case 7: return "Kisoa (cochon)";
                default: return "Biby (animal)";
            }
        }

        static bool IsFarmAnimal(int kind)
        {
            // Kind 2 has a cry but is excluded here, so it never appears in NearAnimal or the farm
            // menu.
            return kind == 1 || kind == 5 || kind == 6 || kind == 7;
        }

        string AnimalSound(int kind)
        {
            switch (kind)
            {
                case 1: return "Mooo !";
                // Kinds 2 and 5 pick one of two cries at random on every call; kind 7 and every
                // unlisted kind fall to the default.
                case 2: return rnd.Next(2) != 0 ? "* Krr krr *" : "* Hiii hiii ! *";
                case 5: return rnd.Next(2) != 0 ? "Kokoriko !" : "Kotkotkot !";
                case 6: return "* snif snif *";
                default: return "Groin groin !";
            }
        }

        static bool IsAnimal(int kind)
        {
            // Covers the four farm kinds plus kind 2.
            return kind == 1 || kind == 2 || (kind >= 5 && kind <= 7);
        }

        void AnimalMute(Ped p)
        {
            // Only animals that are currently speaking are touched.
            if (!IsAnimal(p.kind) || p.sayT <= 0 || p.say == null) return;
            // Any line not found in AnimalCries is replaced with the animal's own cry, so animals
            // never keep human speech.
            if (Array.IndexOf(AnimalCries, p.say) < 0) p.say = AnimalSound(p.kind);
        }

        Ped NearAnimal(float r)
        {
            // best starts at r, so only animals strictly closer than r count; null when none
            // qualifies.
            Ped near = null;
            float best = r;
            foreach (Ped p in peds)
                if (IsFarmAnimal(p.kind) && p.state != 3)
                {
                    // Both points are taken 4 px above the feet; animals in state 3 are skipped.
                    float d = U.Dist(p.x, p.y - 4, px, py - 4);
                    if (d < best) { best = d; near = p; }
                }
            return near;
        }

        public Ped TestNearAnimal(int kind, float r)
        {
            // Unlike NearAnimal, matches one exact kind, ignores state and measures from the raw
            // positions.
            Ped near = null;
            float best = r;
            foreach (Ped p in peds)
                if (p.kind == kind)
                {
                    float d = U.Dist(p.x, p.y, px, py);
                    if (d < best) { best = d; near = p; }
                }
            return near;
        }

        public string TestFarmCounts()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // For each pen, counts pen animals (purpose 7) whose pi is that pen's index and how
            // many of them stand outside InPen.
            for (int e = 0; e < w.pens.Count; e++)
            {
                int n = 0, out_ = 0;
                foreach (Ped p in peds)
                    if (p.purpose == 7 && p.pi == e)
                    {
                        n++;
                        if (!InPen(p, p.x, p.y)) out_++;
                    }
                sb.Append(w.pens[e].name + "=" + n + " (hors enclos " + out_ + ")  ");
            }
            int boats = 0;
            foreach (Car c in this.cars) if (c.type == 6) boats++;
            sb.Append("bateaux=" + boats + " pts=" + w.boats.Count + " quais=" + w.docks.Count);
            foreach (Point q in w.docks) sb.Append(" [" + q.X + "," + q.Y + "]");
            foreach (PointF b in w.boats)
            {
                // A throwaway type-6 car is used only to ask CarFree whether each boat point is
                // clear.
                Car probe = new Car(); probe.type = 6;
                sb.Append(" b(" + (int)(b.X/16) + "," + (int)(b.Y/16) + " free=" + CarFree(probe, b.X, b.Y, 0) + ")");
            }
            return sb.ToString();
        }

        bool OwnedAnimal(Ped p)
        {
            // The pen index must be in range before the name is read; pens whose name starts with
            // "Tes" count as the player's.
            return p.purpose == 7 && p.pi >= 0 && p.pi < w.pens.Count && w.pens[p.pi].name.StartsWith("Tes");
        }

        public void OpenAnimalMenu(Ped p)
        {
            // The item list is rebuilt inside the delegate, so the egg label compares gt with p.cd
            // at the moment the menu is shown.
            OpenShop(AnimalName(p.kind) + (OwnedAnimal(p) ? " - a toi" : ""), delegate()
            {
                List<ShopItem> items = new List<ShopItem>();
                items.Add(new ShopItem(p.kind == 7 ? "Gratter le dos du cochon" :
                    p.kind == 5 ? "Lui donner du riz" : "Caresser",
                    0, delegate()
                {
                    p.say = AnimalSound(p.kind);
                    p.sayT = 1.5f;
                    // Petting sets the animal to state 0 with t = 2 and gives the player 2 health,
                    // capped at 100.
                    p.state = 0; p.t = 2; health = Math.Min(100, health + 2);
                    Say("L'animal a l'air content.", Color.LightGreen);
                    return false;
                }));
                if (p.kind == 5)
                    items.Add(new ShopItem(gt > p.cd
                        ? "Ramasser un oeuf (atody)"
                        : "Pas d'oeuf pour l'instant...", 0, delegate()
                    {
                        // The cooldown is checked again at click time because the label may be
                        // stale.
                        if (gt <= p.cd) return false;
                        // The 90-unit cooldown starts only when AddItem succeeds; a full bag
                        // leaves the egg available.
                        if (AddItem(11, 1)) { p.cd = gt + 90; p.say = "Kotkot !"; p.sayT = 1.2f; }
                        return false;
                    }));
                // Price, meat item and quantity per kind: a zebu (1) gives 4 of item 12 for 30000,
                // a pig 3 of item 15, a rabbit 1 of item 14, anything else 1 of item 13.
                int price, meat, n;
                switch (p.kind)
                {
                    case 1: price = 30000; meat = 12; n = 4; break;
                    case 7: price = 15000; meat = 15; n = 3; break;
                    case 6: price = 4500; meat = 14; n = 1; break;
                    default: price = 3500; meat = 13; n = 1; break;
                }
                // The player's own animals are prepared for free.
                if (OwnedAnimal(p)) price = 0;
                items.Add(new ShopItem((price > 0 ? "Viande : " : "Preparer : ") + n + " x " + IT.Name[meat], price, delegate()
                {
                    // A meat type not yet held needs a free slot out of 16; stacks cap at 20, so
                    // holding 17 zebu meat refuses the next 4 (17+4 = 21).
                    if (inv[meat] == 0 && SlotsUsed() >= 16) { Say("Ton sac est plein !", Color.Salmon); return false; }
                    if (inv[meat] + n > 20) { Say("Tu as deja trop de " + IT.Name[meat] + ".", Color.Salmon); return false; }
                    inv[meat] += n;
                    // The animal is removed from peds; SpawnPens later tops the pen back up to its
                    // count.
                    peds.Remove(p);
                    shop = null;
                    Say("Le mpivaro-kena (boucher) prepare ta viande : +" + n + " " + IT.Name[meat] + "  (I : sac)", Color.Gold);
                    // This is the only item here that returns true, and it also closes the shop
                    // itself.
                    return true;
                }));
                items.Add(new ShopItem("Fermer", 0, null));
                return items;
            });
        }

        void SpawnPens()
        {
            // Pens whose centre is more than 620 px from the player are skipped, so animals appear
            // only near the player.
            for (int k = 0; k < w.pens.Count; k++)
            {
                Enclos e = w.pens[k];
                float cx = (e.r.X + e.r.Width / 2f) * 16, cy = (e.r.Y + e.r.Height / 2f) * 16;
                if (U.Dist(cx, cy, px, py) > 620) continue;
                int have = 0;
                foreach (Ped p in peds) if (p.purpose == 7 && p.pi == k) have++;
                // Fills the pen from the current count up to e.n.
                for (int i = have; i < e.n; i++)
                {
                    // Positions stay half a tile from the sides and 0.7 tile from the top: a pen
                    // at X=10, width 5 gives x in 168..232 px.
                    float x = (e.r.X + 0.5f + (float)rnd.NextDouble() * (e.r.Width - 1)) * 16;
                    float y = (e.r.Y + 0.7f + (float)rnd.NextDouble() * (e.r.Height - 1)) * 16;
                    // A solid tile skips that spawn, so a pen may stay short this call and is
                    // refilled on a later call.
                    if (World.Solid(w.At((int)(x / 16), (int)(y / 16)))) continue;
                    Ped p = NewPed(e.kind, x, y);
                    p.purpose = 7; p.pi = k;
                    p.variant = rnd.Next(3);
                    peds.Add(p);
                }
            }
        }

        bool InPen(Ped p, float x, float y)
        {
            // Anything that is not a valid pen animal counts as inside, so callers never restrict
            // it.
            if (p.purpose != 7 || p.pi < 0 || p.pi >= w.pens.Count) return true;
            Rectangle r = w.pens[p.pi].r;
            // The pen rectangle is in tiles; the inside keeps a 4 px margin on the sides and 6 px
            // at the top but reaches the bottom edge.
            return x >= r.X * 16 + 4 && x <= r.Right * 16 - 4 && y >= r.Y * 16 + 6 && y <= r.Bottom * 16;
        }

        public void OpenStash()
        {
            OpenShop("Coffre de ta maison", delegate()
            {
                List<ShopItem> items = new List<ShopItem>();
                // Item types 0 to 20 are listed; storing moves one unit per click with no limit on
                // the chest side.
                for (int t = 0; t < 21; t++)
                {
                    // The loop variable is copied so each delegate keeps its own item index;
                    // capturing t directly would make every delegate see its final value.
                    int c = t;
                    if (inv[c] > 0) items.Add(new ShopItem("Ranger 1 " + IT.Name[c] + "  (sac : " + inv[c] + ")", 0, delegate()
                    {
                        inv[c]--; stash[c]++; return false;
                    }).Ic(c));
                }
                for (int t = 0; t < 21; t++)
                {
                    int c = t;
                    if (stash[c] > 0) items.Add(new ShopItem("Prendre 1 " + IT.Name[c] + "  (coffre : " + stash[c] + ")", 0, delegate()
                    {
                        // Taking from the chest follows the bag rules: a new type needs one of 16
                        // slots and a stack stops at 20.
                        if (inv[c] == 0 && SlotsUsed() >= 16) { Say("Ton sac est plein !", Color.Salmon); return false; }
                        if (inv[c] >= 20) return false;
                        stash[c]--; inv[c]++; return false;
                    }).Ic(c));
                }
                // The placeholder item does nothing, so the menu is never empty apart from
                // "Fermer".
                if (items.Count == 0) items.Add(new ShopItem("Le coffre et ton sac sont vides.", 0, delegate { return false; }));
                items.Add(new ShopItem("Fermer", 0, null));
                return items;
            });
        }

        // ------------------------------------------------------------ le ferry
        public void OpenFerry()
        {
            // A cyclone blocks the counter before any menu opens.
            if (cyclone) { Say("Guichet ferme : cyclone " + cycName + " ! Aucun bateau ne sort aujourd'hui.", Color.OrangeRed); return; }
            // The island test is in tiles and is evaluated once, when the counter opens, not when
            // the trip is bought.
            bool onNosyBe = U.Dist(px / 16f, py / 16f, World.NosyBe.X, World.NosyBe.Y) < 35;
            OpenShop("Lakana (bateau-taxi)", delegate()
            {
                List<ShopItem> items = new List<ShopItem>();
                // At least two docks are needed; docks[0] is the mainland landing and docks[1] the
                // island landing.
                if (w.docks.Count >= 2)
                {
                    Point dest = onNosyBe ? w.docks[0] : w.docks[1];
                    items.Add(new ShopItem(onNosyBe ? "Retour vers Ankify (la grande terre)" : "Traversee vers Nosy Be (45 min)",
                        5000, delegate
                    {
                        // Travel takes 45 minutes; messages are cleared only when it succeeds, and
                        // its result is passed back to the shop.
                        bool ok = Travel(onNosyBe ? "Ankify" : "Nosy Be", dest.X, dest.Y, 45);
                        if (ok) { msgs.Clear(); Say(onNosyBe ? "Le lakana te depose au port d'Ankify." : "Tongasoa eto Nosy Be ! L'ile aux parfums (ylang-ylang).", Color.Gold); }
                        return ok;
                    }));
                }
                items.Add(new ShopItem("Tu peux aussi prendre un bateau amarre au quai (F) et piloter toi-meme !", 0, delegate { return false; }));
                items.Add(new ShopItem("Fermer", 0, null));
                return items;
            });
        }

        // ------------------------------------------------------ les fetes
        public bool IsIndependence() { DateTime d = Today(); return d.Month == 6 && d.Day == 26; }
        /// <summary>
        /// The evening window is 19h up to but not including 23h.
        /// </summary>
        public bool IndependenceEvening() { float h = Hour(); return IsIndependence() && h >= 19 && h < 23; }
        /// <summary>
        /// Day 1 to 7 on a Saturday means the first Saturday of the month.
        /// </summary>
        public bool IsFamadihana() { DateTime d = Today(); return d.DayOfWeek == DayOfWeek.Saturday && d.Day <= 7; }
        public bool IsZoma() { return Today().DayOfWeek == DayOfWeek.Friday; }

        /// <summary>La prochaine occurrence de chaque fete.</summary>
        public string NextFestival()
        {
            DateTime now = Today();
            // If June 26 is already past this year, the next one is a year later.
            DateTime ind = new DateTime(now.Year, 6, 26); if (ind < now) ind = ind.AddYears(1);
            // Steps day by day to the next first Saturday of a month, starting with today.
            DateTime fam = now; while (fam.DayOfWeek != DayOfWeek.Saturday || fam.Day > 7) fam = fam.AddDays(1);
            DateTime zom = now; while (zom.DayOfWeek != DayOfWeek.Friday) zom = zom.AddDays(1);
            return "Zoma (grand marche d'Analakely) : " + Rel(zom, now) + "  |  Famadihana a Befandriana : " + Rel(fam, now) + "  |  Fete de l'Independance (26 juin) : " + Rel(ind, now);
        }
        static string Rel(DateTime d, DateTime t)
        {
            // Whole days are truncated, so 0 prints "today", 1 "tomorrow" and larger values "in k
            // days".
            int k = (int)(d - t).TotalDays;
            return k == 0 ? "AUJOURD'HUI" : k == 1 ? "demain" : "dans " + k + " jours";
        }

        void FestivalTick(float dt)
        {
            float h = Hour();
            // festMsgKey keeps the morning notice to once per day, shown between 7h and 8h.
            if (festMsgKey != day && h >= 7 && h < 8)
            {
                festMsgKey = day;
                // Only one notice is shown: a June 26 that is also a Friday announces only
                // Independence.
                if (IsIndependence())
                    Say("Arahaba tratry ny fetim-pirenena ! Fete de l'Independance : defile a Mahamasina (9h-12h), feux d'artifice a 20h !", Color.Gold);
                else if (IsFamadihana())
                    Say("Aujourd'hui : Famadihana a la campagne de Befandriana-Nord ! Musique hira gasy et grand repas (10h-17h).", Color.Gold);
                else if (IsZoma())
                    Say("C'est le Zoma ! Grand marche du vendredi a Analakely : -20 % sur la nourriture.", Color.Gold);
            }
            // All three run every frame; each one checks its own date and hours.
            ParadeTick(dt, h);
            FamadihanaTick(dt, h);
            FireworksTick(dt, h);
        }

        // --------- les JM a Mahamasina : compagnies au pas + rassemblement
        void ParadeTick(float dt, float h)
        {
            // The parade needs a pitch of non-zero width and runs only 9h to 12h.
            bool show = IsIndependence() && h >= 9 && h < 12 && w.pitch.Width > 0;
            float cx = (w.pitch.X + w.pitch.Width / 2f) * 16, cy = (w.pitch.Y + w.pitch.Height / 2f) * 16;
            bool near = U.Dist(px, py, cx, cy) < 650;
            if (!show || !near)
            {
                // Leaving the window or the area removes the soldiers, and removes spectators only
                // when no match is on, since match spectators share purpose 11.
                if (paradeSpawned) { peds.RemoveAll(delegate (Ped p) { return p.purpose == 14 || (p.purpose == 11 && !MatchOn()); }); paradeSpawned = false; }
                return;
            }
            // paradeSpawned makes the spawn happen once until the next despawn.
            if (paradeSpawned) return;
            paradeSpawned = true;
            for (int row = 0; row < 3; row++)
                for (int col = 0; col < 6; col++)
                {
                    Ped s = NewPed(0, w.pitch.X * 16 + 8 + col * 14, (w.pitch.Y + 2.5f + row * 1.6f) * 16);
                    // 3 rows of 6 soldiers, 14 px apart and 1.6 tiles between rows; pi =
                    // row*6+col, so only the soldier with pi 0 shouts orders.
                    s.purpose = 14; s.pi = row * 6 + col;
                    s.dir = 3;
                    peds.Add(s);
                }
            for (int i = 0; i < 44; i++)
            {
                // 44 spectators alternate between the top and bottom stands of stadeB, facing
                // direction 0 at the top and 1 at the bottom, with random t offsets.
                bool top = i % 2 == 0;
                float x = (w.stadeB.X + 1.5f + rnd.Next(12)) * 16 + rnd.Next(10);
                float y = (top ? w.stadeB.Y + 1.5f : w.stadeB.Bottom - 2.5f) * 16 + rnd.Next(14);
                Ped f = NewPed(0, x, y);
                f.purpose = 11;
                f.dir = top ? 0 : 1;
                f.t = (float)rnd.NextDouble() * 3;
                peds.Add(f);
            }
        }

        bool SoldierAI(Ped p, float dt)
        {
            // Returning false when there is no pitch leaves the soldier to other logic.
            if (w.pitch.Width == 0) return false;
            float x1 = (w.pitch.X) * 16 + 10, x2 = (w.pitch.Right) * 16 - 10;
            float sp = 26;
            // Direction 2 walks left and any other walks right at 26 px/s; hitting an edge inset
            // 10 px clamps x and turns the soldier around.
            float dir = (p.dir == 2) ? -1 : 1;
            p.x += dir * sp * dt;
            if (p.x > x2) { p.x = x2; p.dir = 2; }
            if (p.x < x1) { p.x = x1; p.dir = 3; }
            p.animT += dt * sp * 0.25f;
            p.state = 1;
            // Roughly a 1 in 300 chance per call while the leader is not already speaking.
            if (p.pi == 0 && p.sayT <= 0 && rnd.Next(300) == 0)
            {
                string[] ord = { "Iray, roa ! Iray, roa ! (Un, deux !)", "Tanindrazana, Fahafahana, Fandrosoana !", "Mitsangana ! (Garde-a-vous !)" };
                p.say = ord[rnd.Next(ord.Length)]; p.sayT = 2;
            }
            return true;
        }

        // --------- feux d'artifice au stade le soir de l'Independance
        void FireworksTick(float dt, float h)
        {
            // Fireworks show only 20h to 22h30 on June 26, outdoors, and when the stadium exists.
            bool show = IsIndependence() && h >= 20 && h < 22.5f && inside == null && w.stadeB.Width > 0;
            // Within 1100 px of the stadium, a rocket launches with a 1 in 18 chance per tick.
            if (show && U.Dist(px, py, (w.stadeB.X + 7) * 16, (w.stadeB.Y + 7) * 16) < 1100 && rnd.Next(18) == 0)
            {
                float x0 = (w.stadeB.X + 2 + rnd.Next(10)) * 16, y0 = (w.stadeB.Y + 7) * 16;
                int[] pal = { U.C(255, 60, 60), U.C(255, 255, 255), U.C(60, 220, 90), U.C(255, 220, 60), U.C(120, 180, 255) };
                // Each particle is {x, y, vx, vy, life, colour, stage}; rockets (stage 0) climb at
                // 110 to 149 px/s for 0.7 to 1.05 s, drifting -15..15 px/s sideways.
                fw.Add(new float[] { x0, y0, rnd.Next(-15, 16), -110 - rnd.Next(40), 0.7f + (float)rnd.NextDouble() * 0.35f, pal[rnd.Next(pal.Length)], 0 });
            }
            // Walks backwards because particles are removed at i; sparks appended past i are not
            // moved until the next frame.
            for (int i = fw.Count - 1; i >= 0; i--)
            {
                float[] r = fw[i];
                r[0] += r[2] * dt; r[1] += r[3] * dt; r[4] -= dt;
                // Only sparks (stage 1) fall, gaining 40 px/s each second, and lose 2 % of
                // horizontal speed per tick.
                if (r[6] == 1) { r[3] += 40 * dt; r[2] *= 0.98f; }
                if (r[4] <= 0)
                {
                    if (r[6] == 0)
                    {
                        // A spent rocket bursts into 28 sparks at evenly spaced angles, 55 to 84
                        // px/s, living 1.4 s and keeping its colour.
                        for (int k = 0; k < 28; k++)
                        {
                            double an = k * Math.PI * 2 / 28;
                            float v = 55 + rnd.Next(30);
                            fw.Add(new float[] { r[0], r[1], (float)(Math.Cos(an) * v), (float)(Math.Sin(an) * v), 1.4f, r[5], 1 });
                        }
                        // Half of the bursts shake the screen, never lowering a larger shake
                        // already running.
                        if (rnd.Next(2) == 0) shake = Math.Max(shake, 0.8f);
                    }
                    fw.RemoveAt(i);
                }
            }
        }
        void FireworksOverlay()
        {
            foreach (float[] r in fw)
            {
                // Screen coordinates are relative to ox/oy in a 480-wide buffer.
                int X = (int)r[0] - ox, Y = (int)r[1] - oy;
                // The 1-pixel inner margin keeps the neighbours at X+1 and Y±1 inside the buffer.
                if (X < 1 || Y < 1 || X >= 479 || Y >= 269) continue;
                int c = (int)r[5];
                // A rocket is three vertical pixels, bright above and orange below.
                if (r[6] == 0) { buf[Y * 480 + X] = U.C(255, 240, 200); buf[(Y + 1) * 480 + X] = U.C(255, 160, 60); buf[(Y - 1) * 480 + X] = U.C(255, 250, 230); }
                else
                {
                    buf[Y * 480 + X] = c; buf[Y * 480 + X + 1] = c; buf[(Y + 1) * 480 + X] = c;
                    // A spark is a 2x2 block whose corner stays white while more than 0.5 s of
                    // life remains, plus one trail pixel 0.06 s behind it.
                    buf[(Y + 1) * 480 + X + 1] = r[4] > 0.5f ? U.C(255, 255, 255) : c;
                    int tx = (int)(r[0] - r[2] * 0.06f) - ox, ty = (int)(r[1] - r[3] * 0.06f) - oy;
                    if (tx > 0 && ty > 0 && tx < 480 && ty < 270) buf[ty * 480 + tx] = c;
                }
            }
        }

        PointF FamPlace()
        {
            // Once a place is found it is cached and returned directly.
            if (famPlace.X >= 0) return famPlace;
            // l'aire libre la plus proche
            for (int r = 0; r < 20; r++)
                for (int dz = -r; dz <= r; dz++)
                    for (int dx = -r; dx <= r; dx++)
                    {
                        // Searches square rings around tile (284,140) out to radius 19; only
                        // ring-border tiles are tested, so ring 1 checks the 8 tiles around the
                        // centre.
                        if (Math.Max(Math.Abs(dx), Math.Abs(dz)) != r) continue;
                        int X = 284 + dx, Y = 140 + dz;
                        bool free = true;
                        // A spot is accepted when the whole 9x7 tile block around it has no solid
                        // tile, no road and no byte 18 or 7.
                        for (int j = Y - 3; j <= Y + 3 && free; j++)
                            for (int k = X - 4; k <= X + 4 && free; k++)
                            {
                                byte b = w.At(k, j);
                                if (World.Solid(b) || World.IsRoad(b) || b == 18 || b == 7) free = false;
                            }
                        // Returns the centre of the chosen tile in pixels.
                        if (free) { famPlace = new PointF(X * 16 + 8, Y * 16 + 8); return famPlace; }
                    }
            // If no ring gives a free spot, a fixed point is cached instead.
            famPlace = new PointF(4512, 2144);
            return famPlace;
        }

        // --------- le Famadihana a la campagne, le premier samedi du mois
        void FamadihanaTick(float dt, float h)
        {
            // The feast runs 10h to 17h and spawns only within 600 px of the place.
            bool show = IsFamadihana() && h >= 10 && h < 17;
            PointF fp = FamPlace();
            bool near = U.Dist(px, py, fp.X, fp.Y) < 600;
            if (!show || !near)
            {
                // famSpawned pairs with the spawn below, so guests are created once and removed
                // once.
                if (famSpawned) { peds.RemoveAll(delegate (Ped p) { return p.purpose == 15; }); famSpawned = false; }
                return;
            }
            if (famSpawned) return;
            famSpawned = true;
            for (int i = 0; i < 20; i++)
            {
                double an = i * Math.PI * 2 / 20;
                // Guests sit on an ellipse of radius 34, 44 or 54 px (by i % 3), flattened to 0.6
                // vertically.
                float r = 34 + (i % 3) * 10;
                Ped p = NewPed(0, fp.X + (float)Math.Cos(an) * r, fp.Y + (float)Math.Sin(an) * r * 0.6f);
                p.purpose = 15; p.pi = i;
                // Guest 0 is the host; job is forced to 0 only for it.
                p.job = (i == 0) ? 0 : p.job;
                peds.Add(p);
                if (i == 0) p.pname = "Dadabe Rakoto";
            }
        }

        // --------- le Famadihana : les invites, l'hote, le repas
        bool FamGuestAI(Ped p, float dt)
        {
            PointF fp = FamPlace();
            if (p.pi == 0)
            {
                // The host is pinned to the centre every frame, facing direction 0.
                p.x = fp.X; p.y = fp.Y; p.state = 0; p.dir = 0;
                if (p.sayT <= 0 && rnd.Next(400) == 0) { p.say = "Tongasoa ! Misakafo miaraka aminay ! (Mange avec nous !)"; p.sayT = 2.5f; }
                return true;
            }
            // ronde autour de l'hote + mouvements de hira gasy
            float an = p.pi * (float)Math.PI * 2 / 20f + gt * 0.35f;
            float r = 34 + (p.pi % 3) * 10;
            float tx = fp.X + (float)Math.Cos(an) * r, ty = fp.Y + (float)Math.Sin(an) * r * 0.6f;
            float dx = tx - p.x, dy = ty - p.y;
            // Each guest eases toward its target, covering min(1, 3·dt) of the gap per frame, so
            // it trails the ring without jumping.
            p.x += dx * Math.Min(1, dt * 3); p.y += dy * Math.Min(1, dt * 3);
            p.animT += dt * 5; p.state = 1;
            // Facing follows the larger axis of movement.
            if (Math.Abs(dx) > Math.Abs(dy)) p.dir = dx < 0 ? 2 : 3; else p.dir = dy < 0 ? 1 : 0;
            // Guests speak only when the player is within 250 px.
            if (p.sayT <= 0 && rnd.Next(500) == 0 && U.Dist(p.x, p.y, px, py) < 250)
            {
                String[] c = { "Hira gasy ! Mandihiza ! (Danse !)", "Tsara ny fety ! (Belle fete !)", "Ho an'ny razana ! (Pour les ancetres !)", "Misy hena omby sy vary ! (Il y a du zebu et du riz !)" };
                p.say = c[rnd.Next(c.Length)]; p.sayT = 2;
            }
            return true;
        }

        public void OpenFamadihana()
        {
            OpenShop("Famadihana - Dadabe Rakoto (l'hote)", delegate()
            {
                // Dancing adds 30 minutes and 8 health; the meal refills hunger and thirst once
                // per day through famDay, and the 2000 rum gift is the only item that returns
                // true.
                return new List<ShopItem> {
                    new ShopItem("Danser la ronde avec la famille (30 min)", 0, delegate() { time += 30; health = Math.Min(100, health + 8); Say("Tu danses au son du hira gasy ! (+8 vie)", Color.Gold); return false; }),
                    new ShopItem(famDay == day ? "Tu as deja partage le repas" : "Partager le grand repas (vary sy hena omby)", 0, delegate() { if (famDay == day) return false; famDay = day; hunger = 100; thirst = 100; Say("Vary, hena omby et ranovola a volonte... Faim et soif au maximum !", Color.LightGreen); return false; }),
                    new ShopItem("Offrir une bouteille de toaka gasy (rhum)", 2000, delegate() { Say("Dadabe : \"Misaotra betsaka anaka ! Tahio anie ianao.\" (Sois beni.)", Color.LightGreen); return true; }),
                    new ShopItem("Demander ce qu'est le Famadihana", 0, delegate() { Say("Dadabe : \"C'est la fete ou les familles honorent leurs ancetres, tous ensemble, avec musique et repas.\"", Color.White); return false; }),
                    new ShopItem("Fermer", 0, null) };
            });
        }

        /// <summary>
        /// The discount applies on Fridays before 15h only.
        /// </summary>
        public float FoodPriceMul() { return (IsZoma() && Hour() < 15) ? 0.8f : 1; }   // Zoma : -20 % sur la nourriture
    }
}
