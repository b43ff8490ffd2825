/*
 * Lets the player act on the world and runs vehicle movement each frame. Interact finds the
 * nearest counter, well or fruit tree around the player, sets the prompt, and acts when E is
 * pressed. EnterCar and ExitCar move the player into and out of a vehicle through the shared pcar,
 * lastCar and fallOff fields. Shove and HitPed resolve contact between cars and pedestrians, drop
 * pickups, and raise stars through AddWanted, which uses PoliceNear. Drive and DriveHeli turn
 * throttle and steering into speed, heading and position, with CarFree as the collision test.
 * PlanNext and UpdateAICar route traffic over road nodes, sharing lockBy and lockTime so only one
 * car holds each junction.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace GasyCity
{
    partial class Game
    {
        /// <summary>
        /// Each branch either only sets prompt or also acts when Hit(Keys.E) is true, then returns.
        /// The counters with fixed M codes are checked before the generic food branch at the end,
        /// which would otherwise claim every type-10 tile.
        /// </summary>
        private void Interact()
        {
            // While DadaNight() is true the method returns before any prompt is set, so nothing on
            // foot can be used.
            if (DadaNight()) return;
            // The search is centred on (px, py - 4), the same point the distance test below uses.
            int px0 = (int)Math.Floor(px / 16f), py0 = (int)Math.Floor((py - 4) / 16f);
            // best starts at 24 px, so a tile centre must be nearer than that to count; bx stays
            // -1 when no tile qualifies.
            int bx = -1, by = -1; float best = 24;
            // Scans the 3x3 tiles around the player for the usable types handled below: 10
            // (counters and stalls), 11 (well), 14 (mango tree) and 13 (coconut tree).
            for (int yy = -1; yy <= 1; yy++) for (int xx = -1; xx <= 1; xx++)
            {
                byte t = w.At(px0 + xx, py0 + yy);
                if (t == 10 || t == 11 || t == 14 || t == 13)
                {
                    // Distance is taken to the tile centre (tile*16+8). Example: a player at
                    // (40,52) is measured from (40,48) in tile (2,3). Tiles (2,2) and (2,3) both
                    // have centres 8 px away, and the strict < keeps the one scanned first, (2,2).
                    float d = U.Dist((px0 + xx) * 16 + 8, (py0 + yy) * 16 + 8, px, py - 4);
                    if (d < best) { best = d; bx = px0 + xx; by = py0 + yy; }
                }
            }
            if (bx < 0) return;
            byte bt = w.T[bx, by];
            // Packs the tile into one key for the treeCd cooldown map; keys stay distinct only
            // while bx is below 1000.
            int pkey = by * 1000 + bx;
            // rdy is the game time when this tree bears again. For a tree never picked,
            // TryGetValue leaves it 0, so the tree counts as ready.
            float rdy; treeCd.TryGetValue(pkey, out rdy);
            if (bt == 10 && w.M[bx, by] == 43) // Gasy Express : delivery job terminal
            {
                prompt = "[E] Gasy Express : livraisons (" + Fmt(DELIVERY_PAY) + " Ar / colis)";
                if (Hit(Keys.E)) OpenDelivery();
                return;
            }
            if (bt == 10 && w.M[bx, by] == 44) // Dadarabe : traditional healer
            {
                prompt = "[E] Dadarabe : fanafody gasy (guerisseur traditionnel)";
                if (Hit(Keys.E)) OpenDadarabe();
                return;
            }
            // GameStall and ExtraStall see the tile first and return true when they claimed it;
            // they must stay ahead of the generic food branch.
            if (GameStall(bt, bx, by)) return;
            if (ExtraStall(bt, bx, by)) return;
            if (bt == 10 && w.M[bx, by] == 41) // cock fight : wager on a match
            {
                prompt = "[E] Kianja ady akoho : combat de coqs (paris)";
                if (Hit(Keys.E)) OpenCockFight();
                return;
            }
            if (bt == 10 && w.M[bx, by] == 40) // ferry quay : boat-taxi ticket window for Nosy Be
            {
                prompt = "[E] Guichet du lakana (bateau-taxi pour Nosy Be)";
                if (Hit(Keys.E)) OpenFerry();
                return;
            }
            // TradePostAt is called twice: once to test for a wholesale desk and once to keep the
            // region index for TW.Short and OpenTradePost.
            if (bt == 10 && TradePostAt(bx, by) >= 0) // wholesale post : buy/sell a region's goods at its desk
            {
                int tp = TradePostAt(bx, by);
                prompt = "[E] Grossiste de " + TW.Short[tp] + " : acheter / vendre des marchandises";
                if (Hit(Keys.E)) OpenTradePost(tp);
                return;
            }
            // M codes 20 to 29 map to weapon slots 1 to 10, so slot 0 is never sold at a counter.
            if (bt == 10 && w.M[bx, by] >= 20 && w.M[bx, by] < 30) // armurier
            {
                int wi = w.M[bx, by] - 19;
                // The first purchase sells the weapon with WAmmoN starting ammo and makes it the
                // current weapon. After that the counter sells ammo instead, except for slot 1.
                if (!hasW[wi])
                {
                    prompt = "[E] Acheter " + WN[wi] + " - " + WPrice[wi] + " Ar";
                    if (Hit(Keys.E))
                    {
                        if (money < WPrice[wi]) { Say("Tsy ampy ny vola ! (Pas assez d'argent)", Color.Salmon); return; }
                        money -= WPrice[wi];
                        hasW[wi] = true; ammo[wi] += WAmmoN[wi]; curW = wi;
                        Say("Armurier : \"Tandremo e ! (Fais attention)\"  -> " + WN[wi], Color.Gold);
                    }
                }
                else if (wi >= 2)
                {
                    // Only slots 2 and up offer refills; slot 1, once owned, falls through to the
                    // "already owned" message.
                    prompt = "[E] Munitions " + WN[wi] + " (+" + WAmmoN[wi] + ") - " + WAmmoPrice[wi] + " Ar";
                    if (Hit(Keys.E))
                    {
                        if (money < WAmmoPrice[wi]) { Say("Tsy ampy ny vola ! (Pas assez d'argent)", Color.Salmon); return; }
                        money -= WAmmoPrice[wi]; ammo[wi] += WAmmoN[wi];
                        Say("+" + WAmmoN[wi] + " munitions", Color.Gold);
                    }
                }
                else prompt = "Tu as deja : " + WN[wi];
            }
            else if (bt == 10)
            {
                // Any other M code wraps round the food list by modulo, so each stall sells the
                // one item its code selects.
                int fi = w.M[bx, by] % FN.Length;
                // Stall #8 buys the player's picked mangoes at 150 Ar each.
                if (fi == 8 && mangoes > 0) { prompt = "[E] Vendre tes " + mangoes + " mangues (150 Ar/piece)"; if (Hit(Keys.E)) { money += mangoes * 150; Say("Mpivarotra : \"Misaotra !\"  +" + (mangoes * 150) + " Ar", Color.LightGreen); mangoes = 0; } return; }
                // Items 0, 1 and 4 scale their base price by 0.7 + 0.3*RiceFactor() and round down
                // to 50 Ar. Example: FP 1100 with RiceFactor 0.5 gives 935, floored to 900.
                int pr = (fi == 0 || fi == 1 || fi == 4) ? (int)(FP[fi] * (0.7f + 0.3f * RiceFactor()) / 50f) * 50 : FP[fi];
                // FoodPriceMul applies to every item and is again floored to 50 Ar, with 50 Ar as
                // the minimum, so no item is ever free. Example: 900 with a multiplier of 1.2
                // gives 1080, floored to 1050.
                pr = Math.Max(50, (int)(pr * FoodPriceMul() / 50f) * 50);
                prompt = "[E] Acheter " + FN[fi] + " - " + pr + " Ar";
                if (Hit(Keys.E))
                {
                    // Money and fullness are both checked before anything is deducted, so a
                    // refused purchase costs nothing.
                    if (money < pr) { Say("Tsy ampy ny vola ! (Pas assez d'argent)", Color.Salmon); return; }
                    if (TooFull(FH[fi], FT[fi])) return;  // not hungry/thirsty enough — don't waste the food
                    money -= pr;
                    hunger = Math.Min(100, hunger + FH[fi]);
                    thirst = Math.Min(100, thirst + FT[fi]);
                    // Item 7 also sets drunkT to 25 and shows its own message instead of the
                    // vendor's thanks.
                    if (fi == 7) { drunkT = 25; Say("Hmm... la THB monte a la tete !", Color.Orange); }
                    else Say("Mpivarotra : \"Misaotra tompoko !\" (" + FN[fi] + ")", Color.LightGreen);
                }
            }
            else if (bt == 11)
            {
                prompt = "[E] Boire au puits (Fantsakana)";
                // Wells have no cooldown and cost nothing; each press adds 40 thirst, capped at
                // 100.
                if (Hit(Keys.E)) { thirst = Math.Min(100, thirst + 40); Say("Glou glou... rano madio !", Color.LightBlue); }
            }
            else if (bt == 14)
            {
                if (rdy > gt) { prompt = "Pas de mangue mure ici pour l'instant..."; return; }
                prompt = "[E] Cueillir une mangue";
                // The cooldown starts only when AddItem returns true, so a refused pick leaves the
                // tree ready. Mangoes come back after 40 units of gt and coconuts after 60.
                if (Hit(Keys.E) && AddItem(0, 1)) treeCd[pkey] = gt + 40;
            }
            else if (bt == 13)
            {
                if (rdy > gt) { prompt = "Plus de noix de coco ici..."; return; }
                prompt = "[E] Cueillir une noix de coco";
                if (Hit(Keys.E) && AddItem(1, 1)) treeCd[pkey] = gt + 60;
            }
        }
        /// <summary>
        /// Boats are refused while a cyclone runs. Otherwise the car is handed to the player: any
        /// occupant is thrown out, cargo links are cut, AI routing is cleared and pcar is set.
        /// </summary>
        private void EnterCar(Car c)
        {
            if (c.type == 6 && cyclone) { Say("Mer demontee par le cyclone " + cycName + " : impossible de prendre le bateau !", Color.OrangeRed); return; }
            GhostTake(c); CarBanner(c);
            // Drivers 1 and 3 mean someone else is at the wheel; that person is spawned 14 px to
            // the car's side. Driver 3 is a cruiser (as PoliceNear treats it), so its driver comes
            // out as kind 3 in state 3 and the theft costs 2 stars instead of 1.
            if (c.driver == 1 || c.driver == 3)
            {
                Ped v = NewPed(c.driver == 3 ? 3 : 0, c.x + (float)Math.Cos(c.ang + 1.57) * 14, c.y + (float)Math.Sin(c.ang + 1.57) * 14 + 6);
                v.state = c.driver == 3 ? 3 : 2; v.t = 3; v.say = c.driver == 3 ? "Hey !!" : "Mpangalatra !! (Voleur !)"; v.sayT = 2.5f;
                peds.Add(v);
                AddWanted(c.driver == 3 ? 2 : 1, "Vol de voiture !");
            }
            if (c.ship != null)                      // taking the wheel of a ferrying transport truck = hijacking its cargo
            {
                // The ship's back-link is cleared only if it still points at this car, so another
                // vehicle assigned to that ship keeps its link.
                if (c.ship.car == c) c.ship.car = null;
                c.ship = null;
                Say("Tu detournes le " + CT[c.type].name + " ! Sa cargaison continue sans lui...", Color.Orange);
            }
            c.bus = false; c.stopT = 0; c.hire = false;    // taken the wheel
            // driver 2 marks the player's vehicle, as HitPed and EnterCar's callers test. Clearing
            // wp drops any AI route the car was following.
            c.driver = 2; c.wp.Clear();
            // fallOff is reset so a fall from an earlier vehicle does not carry into this one.
            pcar = c; lastCar = c; fallOff = false;
            MarkDriven(c);
            if (c.type == 5) Say("Tu pilotes un helicoptere ! Fleches pour voler, F pour atterrir.", Color.LightSkyBlue);
            else if (c.type == 6) Say("Tu pilotes un lakana (bateau) ! Nosy Be est au large d'Ankify, au Nord-Ouest.", Color.LightSkyBlue);
            else Say("Tu conduis : " + CT[c.type].name + (CT[c.type].taxi ? "  (E = mission taxi)" : ""), Color.LightSkyBlue);
        }
        /// <summary>
        /// Looks for a walkable spot beside the vehicle, trying both sides first, then behind, then
        /// in front, relative to its heading.
        /// </summary>
        private void ExitCar()
        {
            Car v = pcar;
            // With no vehicle, only fallOff is cleared.
            if (v == null) { fallOff = false; return; }
            float[] angs = { 1.57f, -1.57f, 3.14f, 0f };
            bool ok = false;
            // Boats get three passes, each 10 px farther out, so the player can reach a quay some
            // way off. Other vehicles get one pass.
            for (int pass = 0; pass < (v.type == 6 ? 3 : 1) && !ok; pass++)
                foreach (float a in angs)
                {
                    // The ends (a of 0 or 3.14) use half the length plus 8 px; the sides use half
                    // the width plus 9 px. Example: a vehicle 30 long and 14 wide tries 16 px to
                    // each side and 23 px behind and in front.
                    float d = (a == 0 || a == 3.14f ? CT[v.type].len / 2 + 8 : CT[v.type].wid / 2 + 9) + pass * 10;
                    float tx = v.x + (float)Math.Cos(v.ang + a) * d;
                    // The 4 px added to y mirrors the py - 4 that Interact and Shove use as the
                    // body point.
                    float ty = v.y + (float)Math.Sin(v.ang + a) * d + 4;
                    if (Walk(tx, ty)) { px = tx; py = ty; ok = true; break; }
                }
            // A wrecked boat with no landing spot kills the player; driver and pcar are cleared
            // before Die is called.
            if (!ok && v.type == 6 && v.wreck) { v.driver = 0; pcar = null; Say("Ton bateau a coule !", Color.OrangeRed); Die(); return; }
            // A boat still afloat with nowhere to land keeps the player aboard, with fallOff
            // cleared.
            if (!ok && v.type == 6) { Say("Approche-toi d'un quai ou d'une plage pour descendre du bateau !", Color.Salmon); fallOff = false; return; }
            v.driver = 0; pcar = null; pdir = 0;
            // Leaving the vehicle ends any taxi mission in progress (mState > 0).
            if (mState > 0) { Say("Mission taxi annulee.", Color.Salmon); CancelMission(); }
        }
        /// <summary>
        /// Moves a pedestrian sideways out of a car's path instead of knocking them down. Kinds 0
        /// and 8 are an exception when the car is fast enough.
        /// </summary>
        private void Shove(Ped p, Car c)
        {
            float sx = (float)Math.Cos(c.ang), sy = (float)Math.Sin(c.ang);
            float rx = p.x - c.x, ry = p.y - 4 - c.y;
            float side = -rx * sy + ry * sx;                               // +: right of travel direction
            // A pedestrian within 1 px of the centre line is sent to a random side.
            float dir = Math.Abs(side) > 1 ? Math.Sign(side) : (rnd.Next(2) == 0 ? 1 : -1);
            // The push clears half the car's width plus 14 px from where the pedestrian stands,
            // plus up to 26 px from speed. Example: a 14-wide car at speed 100 with the pedestrian
            // 3 px to the right gives 7+14-3+15 = 33 px.
            float push = CT[c.type].wid / 2f + 14 - Math.Abs(side) + Math.Min(26, Math.Abs(c.spd) * 0.15f);
            for (int attempt = 0; attempt < 2; attempt++)                 // sidestep to one side, else to the other
            {
                // The sideways direction is the heading turned 90 degrees; the step also moves 6
                // px along the heading.
                float nx = p.x - sy * dir * push + sx * 6;
                float ny = p.y + sx * dir * push + sy * 6;
                // A move is accepted only onto a non-solid pixel that InPen allows. If both sides
                // fail, the pedestrian stays put.
                if (!w.SolidPx(nx, ny) && InPen(p, nx, ny)) { p.x = nx; p.y = ny; break; }
                dir = -dir;
            }
            Burst(p.x, p.y - 6, U.C(200, 180, 150), 5);
            // Every shove costs the car 8% of its speed, and the knockdown test below uses the
            // reduced speed.
            c.spd *= 0.92f;
            bool hit = Math.Abs(c.spd) > 85 && (p.kind == 0 || p.kind == 8);
            if (hit) { p.state = 3; p.t = 2.5f; p.say = "Aiiie !!"; p.sayT = 1.2f; }
            else
            {
                p.state = 2; p.t = 1.5f;
                if (p.kind >= 5 && p.kind <= 7) { p.say = AnimalSound(p.kind); p.sayT = 1; }
                else if (p.kind == 1) { p.say = "Mooo !"; p.sayT = 1; }
                else if (p.kind == 2) { p.say = AnimalSound(2); p.sayT = 1; }
                else if (rnd.Next(2) == 0) { p.say = "Hoy !! Tandremo ry mpamily !"; p.sayT = 1.3f; }
            }
            // A positive hornT blocks a new honk, so each shove honks at most once until hornT
            // runs out.
            if (c.hornT <= 0) { c.hornT = 1.2f; c.say = "Tit tiiit ! Mialà !"; c.sayT = 1.2f; }
        }
        /// <summary>
        /// Passes 0 as the knock time, so HitPed uses its defaults: 6 when hit by a car, 3.5 on
        /// foot.
        /// </summary>
        private void HitPed(Ped p, Car c) { HitPed(p, c, 0); }
        /// <summary>
        /// A null car means a hit on foot. A null car or driver 2 counts as the player's doing when
        /// wanted stars are added. Ponies, cases ThugHit claims, animals and zebus all return
        /// before any knockdown or star.
        /// </summary>
        private void HitPed(Ped p, Car c, float knock)
        {
            bool player = c == null || c.driver == 2;
            GhostHit(p);
            if (p.kind == 2)                              // pony: startles, bolts
            {
                p.state = 2; p.t = 2;
                p.x += rnd.Next(-20, 20); p.y += rnd.Next(-20, 20);
                return;
            }
            if (ThugHit(p)) return;
            if (p.kind >= 5 && p.kind <= 7) { p.state = 2; p.t = 2.5f; p.say = AnimalSound(p.kind); p.sayT = 1.2f; return; }   // animals: startle, bolt
            if (p.kind == 1)                              // zebu
            {
                p.state = 2; p.t = 3; p.say = "Mooo !"; p.sayT = 1.5f;
                if (c != null)
                {
                    // A zebu damages the car instead: 25 hp taken straight off hp, which bypasses
                    // Damage and so cannot call Explode here, and speed cut to 15%.
                    c.hp -= 25; c.spd *= 0.15f; shake = 6;
                    Burst(p.x, p.y - 8, U.C(255, 240, 150), 8);
                    if (c == pcar) Say("Tu as percute un zebu... aie la voiture !", Color.Orange);
                }
                return;
            }
            // Passengers are never knocked down or pushed.
            if (p.passenger) return;
            p.state = 3; p.t = knock > 0 ? knock : (c != null ? 6 : 3.5f);
            // The pedestrian is pushed 8 px along the car's heading, or away from the player on
            // foot, unless PedStuckAt reports that spot blocked.
            float a = c != null ? c.ang : (float)Math.Atan2(p.y - py, p.x - px);
            float fx = p.x + (float)Math.Cos(a) * 8, fy = p.y + (float)Math.Sin(a) * 8;
            if (!PedStuckAt(fx, fy)) { p.x = fx; p.y = fy; }
            p.say = c != null ? "Aaaah !" : "Aie !"; p.sayT = 1.5f;
            Burst(p.x, p.y - 10, U.C(255, 240, 90), 6);
            if (p.kind == 4)  // dahalo: knocked down, drops cash for the thief who shot/rammed him
            {
                // purpose 9 marks a dahalo already neutralised, so the loot drops only once; p.t
                // of 20 keeps him down longer than the default.
                if (p.purpose != 9)
                {
                    p.t = 20f;
                    // The loot is p.pi when purpose was 8, plus 3000 to 9900 Ar in steps of 100.
                    // Example: pi 5000 with rnd.Next(70) = 20 gives 5000 + 5000 = 10000 Ar.
                    int loot = (p.purpose == 8 ? p.pi : 0) + (30 + rnd.Next(70)) * 100;
                    Pickup dp = new Pickup();
                    dp.x = p.x; dp.y = p.y + 4; dp.amount = loot;
                    picks.Add(dp);
                    p.purpose = 9;
                    p.say = "Aaah... miala tsiny ! (Pardon !)"; p.sayT = 2f;
                    Say("Dahalo neutralise ! Il lache son butin.", Color.LightGreen);
                }
                // Returning here means knocking down a dahalo never raises the wanted level.
                return;
            }
            if (c == null && p.kind == 0 && rnd.Next(10) < 7)  // pedestrian drops some ariary
            {
                Pickup pu = new Pickup();
                pu.x = p.x + rnd.Next(-6, 7); pu.y = p.y + 4;
                // Dropped cash is 100 to 2000 Ar in steps of 100.
                pu.amount = (1 + rnd.Next(20)) * 100;
                picks.Add(pu);
            }
            // crimeCd allows at most one star per cooldown. A hit on kind 3 always counts, a car
            // hit counts as hit-and-run, and a hit on foot counts only with police within 260 px
            // or on a 30% roll.
            if (player && crimeCd <= 0)
            {
                crimeCd = 1f;
                if (p.kind == 3) AddWanted(1, "Tu as agresse un policier !");
                else if (c != null) AddWanted(1, "Delit de fuite !");
                else if (PoliceNear(260) || rnd.Next(10) < 3) AddWanted(1, "Quelqu'un a vu l'agression !");
            }
        }
        // Is there a cop, on foot or in a cruiser, within r px of the player?
        private bool PoliceNear(float r)
        {
            // Ghosted cops and cruisers never count as nearby.
            foreach (Ped q in peds) if (q.kind == 3 && !q.ghost && U.Dist(q.x, q.y, px, py) < r) return true;
            foreach (Car q in cars) if (q.driver == 3 && !q.shGhost && U.Dist(q.x, q.y, px, py) < r) return true;
            return false;
        }
        // Raise the wanted stars (max 5), unless an immunity or overlay timer is running.
        private void AddWanted(int n, string why)
        {
            // A running immuneT or overlayT throws the increase away rather than delaying it.
            if (immuneT > 0 || overlayT > 0) return;
            int prev = wanted;
            // wantedT is reset even when already at 5 stars, but the message shows only when the
            // level actually rose.
            wanted = Math.Min(5, wanted + n); wantedT = 0;
            if (wanted > prev) Say(why + "  Polisy mitady anao !", Color.OrangeRed);
        }
        /// <summary>
        /// Always uses CT[5] stats; Drive sends type 5 here.
        /// </summary>
        private void DriveHeli(Car c, float thr, float st, float dt)
        {
            CarType t = CT[5];
            // A wreck ignores controls, losing 40 altitude per unit time and speed at twice its
            // value.
            if (c.wreck) { c.alt = Math.Max(0, c.alt - 40 * dt); c.spd -= c.spd * 2 * dt; return; }
            if (c.landing)
            {
                c.alt -= 16 * dt; c.spd -= c.spd * 3 * dt;
                // Touchdown clears landing and, for the player's craft, sets heliLanded.
                if (c.alt <= 0) { c.alt = 0; c.landing = false; if (c == pcar) heliLanded = true; }
            }
            else if (c.driver == 2) c.alt = Math.Min(30, c.alt + 16 * dt);
            // Throttle is ignored below 8 altitude and steering below 4. A player-driven craft
            // climbs at 16 per unit time to a cap of 30 before it can move.
            if (c.alt < 8) thr = 0;
            c.spd += thr * t.acc * dt;
            c.spd -= c.spd * 0.7f * dt;
            c.spd = U.Cl(c.spd, -90, t.max);
            if (c.alt > 4) c.ang += st * 2.3f * dt;
            // Position is clamped 20 px inside the map edge, as the helicopter has no CarFree
            // test.
            c.x = U.Cl(c.x + (float)Math.Cos(c.ang) * c.spd * dt, 20, World.N * 16 - 20);
            c.y = U.Cl(c.y + (float)Math.Sin(c.ang) * c.spd * dt, 20, World.N * 16 - 20);
        }
        /// <summary>
        /// Turns throttle thr, steering st and handbrake hb into motion for every vehicle except
        /// the helicopter; wrecks get zero input.
        /// </summary>
        private void Drive(Car c, float thr, float st, bool hb, float dt)
        {
            if (c.type == 5) { DriveHeli(c, thr, st, dt); return; }
            CarType t = CT[c.type];
            if (c.wreck) { thr = 0; st = 0; }
            // Throttle against the current motion uses the brake rate, reversing uses 55% of
            // acceleration, and no throttle lets speed decay at 1.1 times its value per unit time.
            if (thr > 0) { if (c.spd < 0) c.spd += t.brake * dt; else c.spd += t.acc * thr * dt; }
            else if (thr < 0) { if (c.spd > 0) c.spd -= t.brake * dt; else c.spd -= t.acc * 0.55f * dt; }
            else c.spd -= c.spd * 1.1f * dt;
            if (hb) c.spd -= c.spd * 2.8f * dt;
            float mul = MudMul(c);                                   // off-road slowdown
            // Reverse is capped at 40% of top speed, and both limits are scaled by MudMul.
            c.spd = U.Cl(c.spd, -t.max * 0.4f * mul, t.max * mul);
            // Steering grows with speed up to 55, so a stopped car cannot turn on the spot; at
            // speed 27.5 it turns at half rate. Type 4 turns faster, and Math.Sign(spd) flips
            // steering when reversing.
            float sf = Math.Min(1f, Math.Abs(c.spd) / 55f);
            c.ang += st * (c.type == 4 ? 3.6f : 2.7f) * sf * Math.Sign(c.spd) * dt * (hb ? 1.5f : 1);
            float nx = c.x + (float)Math.Cos(c.ang) * c.spd * dt, ny = c.y + (float)Math.Sin(c.ang) * c.spd * dt;
            // The move is taken only if CarFree accepts the new corners; otherwise it counts as a
            // collision.
            if (CarFree(c, nx, ny, c.ang)) { c.x = nx; c.y = ny; }
            else
            {
                float impact = Math.Abs(c.spd);
                if (c.type == 4 && c == pcar && impact > 125) fallOff = true;
                if (impact > 70)
                {
                    // Damage starts above impact 70, at 0.22 per unit over, and driver health is
                    // lost only above 160. Example: impact 200 gives 28.6 car damage and 3.2
                    // health.
                    Damage(c, (impact - 70) * 0.22f);
                    if (c == pcar)
                    {
                        shake = Math.Min(8, impact / 30);
                        if (impact > 160) { health -= (impact - 160) * 0.08f; hurtBy = "accident de voiture"; }
                    }
                    Burst(c.x + (float)Math.Cos(c.ang) * 12, c.y + (float)Math.Sin(c.ang) * 12, U.C(255, 220, 120), 5);
                }
                // The car bounces back at a quarter of its speed.
                c.spd = -c.spd * 0.25f;
                // Stuck inside a wall: move to the nearest free spot
                if (!CarFree(c, c.x, c.y, c.ang))
                {
                    float bx = c.x, by = c.y;
                    // FindFree searches within a limit of 24 for a spot CarFree accepts; when it
                    // returns false, the car is left where it is.
                    if (FindFree(p2 => CarFree(c, p2.X, p2.Y, c.ang), ref bx, ref by, 24))
                    { c.x = bx; c.y = by; }
                }
            }
            if (hb && Math.Abs(c.spd) > 90 && rnd.Next(3) == 0)
                AddPart(c.x - (float)Math.Cos(c.ang) * 10, c.y - (float)Math.Sin(c.ang) * 10, 0, 0, 0.5f, U.C(60, 60, 60), 2);
        }
        /// <summary>
        /// Tests six points of the car's rectangle at (x, y) and angle a: front, middle and back on
        /// both sides, each pulled 1 px inward. Boats need all six on tile type 5; other vehicles
        /// need all six non-solid.
        /// </summary>
        private bool CarFree(Car c, float x, float y, float a)
        {
            CarType t = CT[c.type];
            float hl = t.len / 2 - 1, hw = t.wid / 2 - 1;
            float cos = (float)Math.Cos(a), sin = (float)Math.Sin(a);
            for (int i = -1; i <= 1; i++) for (int j = -1; j <= 1; j += 2)
                {
                    float lx = i * hl, ly = j * hw;
                    float wx = x + lx * cos - ly * sin, wy = y + lx * sin + ly * cos;
                    if (c.type == 6)
                    {
                        if (w.At((int)Math.Floor(wx / 16), (int)Math.Floor(wy / 16)) != 5) return false;
                    }
                    else if (w.SolidPx(wx, wy)) return false;
                }
            return true;
        }
        private void Damage(Car c, float d)
        {
            // Wrecks take no more damage, so Explode runs once per wreck.
            if (c.wreck) return;
            c.hp -= d;
            if (c.hp <= 0) Explode(c);
        }
        private void Explode(Car c)
        {
            // Type 15 can't be destroyed: it just gets its hp back.
            if (c.type == 15) { c.hp = CT[15].hp; return; }
            c.wreck = true; c.wreckT = 7; c.spd = 0; c.hp = 0;
            for (int i = 0; i < 40; i++)
            {
                double a = rnd.NextDouble() * Math.PI * 2; float sp = (float)(20 + rnd.NextDouble() * 90);
                int[] cols = { U.C(255, 240, 120), U.C(255, 160, 40), U.C(230, 60, 20), U.C(80, 80, 80) };
                AddPart(c.x, c.y, (float)Math.Cos(a) * sp, (float)Math.Sin(a) * sp, 0.4f + (float)rnd.NextDouble() * 0.8f, cols[rnd.Next(4)], 2 + rnd.Next(3));
            }
            if (U.Dist(c.x, c.y, px, py) < 300) shake = 9;
            // Pedestrians within 45 px who are not already down: kinds 0 and 3 are knocked down
            // for 5, the rest flee.
            foreach (Ped p in peds) if (U.Dist(p.x, p.y, c.x, c.y) < 45 && p.state != 3)
                {
                    if (p.kind == 0 || p.kind == 3) { p.state = 3; p.t = 5; }
                    else { p.state = 2; p.t = 3; }
                }
            if (c == pcar)
            {
                // c.wreck is already set, so for a boat with no landing spot ExitCar itself calls
                // Die.
                ExitCar();
                health -= 35; hurtBy = "explosion de sa voiture";
                Say("BOUM ! La voiture a explose !", Color.OrangeRed);
            }
            else if (pcar == null && U.Dist(c.x, c.y, px, py) < 40)
            {
                // Only a player on foot within 40 px takes blast damage from another car.
                health -= 30; hurtBy = "souffle par une voiture qui explose";
            }
        }
        /// <summary>
        /// Moves an AI car one edge along the road graph: na is the node it came from, nb the node
        /// it is heading to. A random neighbour of nb other than na becomes the next target,
        /// falling back to na at a dead end.
        /// </summary>
        private void PlanNext(Car c)
        {
            if (c.nb < 0) return;
            Node A = w.nodes[c.nb];
            List<int> opts = new List<int>();
            foreach (int n in A.nb) if (n != c.na) opts.Add(n);
            int B = opts.Count > 0 ? opts[rnd.Next(opts.Count)] : c.na;
            if (B < 0) return;
            var N = w.nodes[B];
            // Only the signs of the edge direction are kept; rx,ry is that direction turned 90
            // degrees to give the lane offset.
            float dx = Math.Sign(N.x - A.x), dy = Math.Sign(N.y - A.y);
            float rx = -dy, ry = dx;
            // Adds two waypoints: one 6 px past the current node, flagged -1 so it is never
            // locked, and one 14 px short of node B carrying B for the junction lock. Example:
            // heading east (dx 1, dy 0) gives rx 0, ry 1, so both points sit 8 px below the centre
            // line.
            c.wp.Add(new float[] { A.X + rx * 8 + dx * 6, A.Y + ry * 8 + dy * 6, -1 });
            c.wp.Add(new float[] { N.X + rx * 8 - dx * 14, N.Y + ry * 8 - dy * 14, B });
            c.na = c.nb; c.nb = B;
        }
        private void UpdateAICar(Car c, float dt)
        {
            // While stopT runs, the car only brakes at 260 per unit time and coasts along its
            // heading.
            if (c.stopT > 0) { c.stopT -= dt; c.spd = Math.Max(0, c.spd - 260 * dt); c.x += (float)Math.Cos(c.ang) * c.spd * dt; c.y += (float)Math.Sin(c.ang) * c.spd * dt; return; }
            if (c.wp.Count == 0)
            {
                if (c.hire) { c.spd = Math.Max(0, c.spd - 200 * dt); c.x += (float)Math.Cos(c.ang) * c.spd * dt; c.y += (float)Math.Sin(c.ang) * c.spd * dt; return; }  // rented car: rolls to a stop
                // Buses and cargo trucks take their next leg from RoutedEnd. They fall through to
                // random roaming only when it set no waypoint and no stop.
                if (c.bus || c.ship != null) { RoutedEnd(c); if (c.wp.Count > 0 || c.stopT > 0) return; }
                if (c.nb < 0 || c.nb >= w.nodes.Count)
                {
                    // A car with an invalid nb first releases any junction it still holds, then
                    // snaps to the nearest node.
                    if (c.lockNode >= 0 && lockBy != null && c.lockNode < lockBy.Length && lockBy[c.lockNode] == c.id) lockBy[c.lockNode] = 0;
                    c.lockNode = -1; c.nb = NearestNode(c.x, c.y); c.na = -1;
                }
                PlanNext(c);
            }
            if (c.wp.Count == 0) { c.spd = 0; return; }
            float[] wpt = c.wp[0];
            float dx = wpt[0] - c.x, dy = wpt[1] - c.y;
            float dist = (float)Math.Sqrt(dx * dx + dy * dy);
            // A waypoint counts as reached within 9 px; the frame ends there and the next waypoint
            // is aimed at on the next call.
            if (dist < 9) { c.wp.RemoveAt(0); BusStopCheck(c); return; }
            float ta = (float)Math.Atan2(dy, dx);
            float da = U.AD(ta, c.ang);
            float turnRate = 3.4f * dt;
            // Turning is limited to 3.4 rad per unit time.
            c.ang += U.Cl(da, -turnRate, turnRate);
            float target = CT[c.type].ai * MudMul(c);
            // A heading error over 0.35 rad sets the target to 55 for the turn.
            if (Math.Abs(da) > 0.35f) target = 55;
            float cos = (float)Math.Cos(c.ang), sin = (float)Math.Sin(c.ang);
            if (c.revT > 0) c.revT -= dt;                  // wriggle backwards to free a blocked lot
            // gap grows with speed; at speed 100 it is 42 px.
            bool wriggle = c.revT > 0; float gap = 14 + c.spd * 0.28f;
            // Airborne helicopters (alt > 3) are ignored, and a car with revT running skips these
            // checks altogether.
            if (!wriggle) foreach (Car o in cars) if (o != c && !(o.type == 5 && o.alt > 3))
                    {
                        if (Math.Cos(o.ang - c.ang) < -0.3)   // oncoming lane: keep well right
                        {
                            float ox = o.x-c.x, oy = o.y-c.y;
                            // lx1,ly1 are the other car's position in this car's frame: lx along
                            // the heading, ly sideways.
                            float lx1 = ox*cos+oy*sin, ly1 = -ox*sin+oy*cos;
                            if (lx1 > 0 && lx1 < CT[o.type].rad+CT[c.type].rad+4 && Math.Abs(ly1) < 6) target = 0;
                        }
                        else
                        {
                            float odx = o.x - c.x, ody = o.y - c.y;
                            if (Math.Abs(odx) > 80 || Math.Abs(ody) > 80) continue;  // too far away to matter
                            float lx = odx*cos+ody*sin, ly = -odx*sin+ody*cos;
                            float rsum = CT[o.type].rad+CT[c.type].rad;
                            // A car ahead within 11 px of the lane stops this one inside rsum+gap,
                            // and within another 45 px limits it to that car's forward speed plus
                            // 8. A moving car off to the side within 22 px slows this one to 15.
                            if (lx > 0 && Math.Abs(ly) < 11) {
                                if (lx < rsum+gap) { target = 0;
                                    if (o.driver == 2 && c.hornT <= 0 && rnd.Next(200) == 0) { c.hornT = 0.5f; c.say = "Tit tit !"; c.sayT = 1.2f; } }
                                else if (lx < rsum+gap+45) { float ls = Math.Max(0,o.spd*(float)Math.Cos(o.ang-c.ang)); target = Math.Min(target, ls+8); } }
                            else if (lx > 0 && lx < rsum+18 && Math.Abs(ly) < 22 && Math.Abs(o.spd) > 15) {
                                target = Math.Min(target, 15); }
                        }
                    }
            // intersection lock: only one car crosses each junction at a time.
            if (lockBy == null || lockBy.Length != w.nodes.Count) { lockBy = new int[w.nodes.Count]; lockTime = new float[w.nodes.Count]; }
            int tn = wpt.Length > 2 ? (int)wpt[2] : (c.wp.Count == 1 ? c.nb : -1);   // only junction waypoints get locked
            if (tn >= w.nodes.Count) tn = -1;
            // The lock is dropped once the target junction changes. While the car moves faster
            // than 5, lockTime is refreshed so others cannot claim the junction through the 4-unit
            // timeout.
            if (c.lockNode >= 0) { if (tn >= 0 && tn != c.lockNode) { if (lockBy[c.lockNode] == c.id) lockBy[c.lockNode] = 0; c.lockNode = -1; } else if (c.spd > 5) lockTime[c.lockNode] = gt; }  // keep-alive while moving
            if (c.bus && BusAtStop(c)) { c.stopT = 3.5f; c.say = BusCall(c); c.sayT = 2.4f; }
            // A lock is requested within 48 px of the junction waypoint. It is granted if the
            // junction is free, already held by this car, or stale for over 4 units; otherwise the
            // car stops within 32 px and is held to 30 before that.
            if (!wriggle && tn >= 0 && c.lockNode != tn && dist < 48f)
            {
                int junc = tn;
                bool grant = lockBy[junc] == 0 || lockBy[junc] == c.id || gt - lockTime[junc] > 4;
                if (grant) { lockBy[junc] = c.id; lockTime[junc] = gt; c.lockNode = junc; }
                else target = dist < 32 ? 0 : Math.Min(target, 30);
            }
            if (pcar == null && !c.hire)                          // stop for the player on foot
            {
                float pdx2 = px - c.x, pdy2 = py - c.y;
                float pfwd = pdx2*cos + pdy2*sin, plat = -pdx2*sin + pdy2*cos;
                if (pfwd > 0 && pfwd < 30 && Math.Abs(plat) < 11) { target = 0;
                    if (c.hornT <= 0 && rnd.Next(120) == 0) { c.hornT = 0.5f; c.say = "Tit tit ! Mialà !"; c.sayT = 1.4f; } }
            }
            foreach (Ped p in peds)              // honk at pedestrians on the road ahead
            {
                float pdx = p.x - c.x, pdy = p.y - 4 - c.y;
                if (Math.Abs(pdx) > 40 || Math.Abs(pdy) > 40 || !World.IsRoad(w.At((int)(p.x / 16), (int)((p.y - 2) / 16)))) continue;
                float fwd2 = pdx * cos + pdy * sin, lat2 = -pdx * sin + pdy * cos;
                if (fwd2 > 0 && fwd2 < 60 && Math.Abs(lat2) < 14 && c.hornT <= 0 && rnd.Next(40) == 0) { c.hornT = 1f; c.say = "Tit tit !"; c.sayT = 0.8f; }
            }
            // stuckT builds only while the car is told to stop and is nearly still. After 3.5 it
            // sets revT to 1.6, during which other cars and the junction request are ignored.
            if (target < 1 && c.spd < 5)
            {
                c.stuckT += dt; if (c.stuckT > 3.5f) { c.revT = 1.6f; c.stuckT = 0; }   // nose-to-nose deadlock -> back up
            } else c.stuckT = 0;
            float dv = target - c.spd;
            // Speed moves toward target by at most +110 or -260 per unit time, so AI cars brake
            // faster than they accelerate.
            float accel = U.Cl(dv, -260 * dt, 110 * dt);
            c.spd += accel;
            c.x += cos * c.spd * dt; c.y += sin * c.spd * dt;
            // jamT grows while the car is nearly stopped and drains at twice that rate once it
            // moves.
            if (Math.Abs(c.spd) < 3) c.jamT += dt; else c.jamT = Math.Max(0, c.jamT - dt * 2);
        }
    }
}
