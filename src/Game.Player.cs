/*
 * Runs the player's per-frame logic. StuckTick watches whether the player or their vehicle is on
 * blocked ground and, after 1.5 s, moves them with FindFree's spiral search or, failing that,
 * RoadSpot. UpdatePlayer reads keys for weapon switching, then either walks the player, using Walk
 * as the collision test, or drives pcar, handing off to many interaction helpers that may end the
 * frame early. Fire spends cooldown and ammo, aims with AutoAim on foot, and spawns bullets,
 * rockets or grenades or calls Melee; UpdateBullets then moves every projectile and resolves hits.
 * prompt is cleared at the start of each UpdatePlayer and most handlers only set it while it is
 * still empty, so the first match wins.
 */
using System;
using System.Drawing;

namespace GasyCity
{
    /// <summary>Etat de jeu, mise a jour (temps reel) et rendu.</summary>
    partial class Game
    {
        private void StuckTick(float dt)
        {
            // Any frame where something else controls the player's position resets the timer, so
            // the 1.5 s must be spent stuck without a break.
            if (title || paused || inside != null || overlayT > 0f ||
                (ride != null && rideState == 2) || pasOf != 0 || jetOn)
            { stuckT = 0; return; }
            bool stuck;
            // Vehicle types 5 and 6 are exempt, so they are never counted as stuck; other vehicles
            // are tested at their current heading.
            if (pcar != null) stuck = pcar.type != 5 && pcar.type != 6 && !CarFree(pcar, pcar.x, pcar.y, pcar.ang);
            else stuck = !Walk(px, py);
            // One free frame resets the count: stuck for 1.0 s, free for one frame, then stuck for
            // 1.0 s again never triggers a move.
            if (!stuck) { stuckT = 0; return; }
            stuckT += dt;
            // At 60 fps this means about 90 stuck frames in a row before a move.
            if (stuckT < 1.5f) return;               // anti-coincage immediat
            // Reset before moving, so another full 1.5 s is needed before the next move.
            stuckT = 0;
            if (pcar != null)
            {
                Car c = pcar;
                float qx = c.x, qy = c.y;
                // Keeps the car's heading fixed and searches up to radius 1500; if nothing fits,
                // the car is placed on a road node.
                if (!FindFree(p => CarFree(c, p.X, p.Y, c.ang), ref qx, ref qy, 1500))
                    RoadSpot(ref qx, ref qy);
                // Speed is zeroed so the car does not carry its old speed into the new spot.
                c.x = qx; c.y = qy; c.spd = 0;
                px = qx; py = qy;          // le marqueur suit le vehicule
                Say("Vehicule coince : ramene sur la terre ferme.", Color.Khaki);
            }
            else
            {
                float qx = px, qy = py;
                // Same search as for cars, with the walking footprint as the test.
                if (!FindFree(p => Walk(p.X, p.Y), ref qx, ref qy, 1500))
                    RoadSpot(ref qx, ref qy);
                px = qx; py = qy;
                Say("Tu etais coince : ramene sur la terre ferme.", Color.Khaki);
            }
        }
        /// <summary>Cherche en spirale le point libre le plus proche.</summary>
        private bool FindFree(Func<PointF, bool> ok, ref float x, ref float y, int maxR)
        {
            // If the start already passes, x and y are left unchanged.
            if (ok(new PointF(x, y))) return true;
            // Rings grow by 8 px and the first accepted point wins, so the result lies on the
            // smallest ring that has one, at the lowest angle counted from +x.
            for (int r = 8; r <= maxR; r += 8)
            {
                // Samples grow with radius to keep spacing roughly even: r=8 gives max(8,2)=8
                // points, r=300 gives 100, r=1500 gives 500; from r=24 on, spacing is about 2π·3 ≈
                // 18.8 px.
                int steps = Math.Max(8, r / 3);
                for (int k = 0; k < steps; k++)
                {
                    double ang = k * Math.PI * 2 / steps;
                    float nx = x + (float)Math.Cos(ang) * r, ny = y + (float)Math.Sin(ang) * r;
                    if (ok(new PointF(nx, ny))) { x = nx; y = ny; return true; }
                }
            }
            // On failure, the caller's x and y keep their original values.
            return false;
        }
        /// <summary>Recale sur le noeud de route le plus proche (dernier recours).</summary>
        private void RoadSpot(ref float x, ref float y)
        {
            // The index is range-checked; a negative or too-large result sends the position to
            // w.start instead.
            int best = NearestNode(x, y);
            if (best >= 0 && best < w.nodes.Count) { x = w.nodes[best].X; y = w.nodes[best].Y; }
            else { x = w.start.X; y = w.start.Y; }
        }
        /// <summary>
        /// A point is walkable only if AtmSolid is false and all four corners of an 8×4 footprint
        /// around the feet (x±4, y-3 and y+1) are non-solid.
        /// </summary>
        private bool Walk(float x, float y)
        {
            if (AtmSolid(x, y)) return false;
            return !w.SolidPx(x - 4, y - 3) && !w.SolidPx(x + 4, y - 3) && !w.SolidPx(x - 4, y + 1) && !w.SolidPx(x + 4, y + 1);
        }

        /// <summary>
        /// Steps run in a fixed order (timers, prompt, ride, weapon keys, passenger, jetpack, then
        /// foot or vehicle), and each early return skips the rest; while RideTick returns true,
        /// weapons cannot be switched.
        /// </summary>
        void UpdatePlayer(float dt)
        {
            if (punchT > 0) punchT -= dt;
            if (wCd > 0) wCd -= dt;
            // Cleared every frame so a prompt disappears once its condition stops holding.
            prompt = "";
            if (RideTick(dt)) return;
            // armes : [TAB] suivant, [1]-[0] directes
            if (Hit(9))
                do { curW = (curW + 1) % 10; } while (!hasW[curW]);
            for (int i = 0; i < 10; i++)
                if (Hit(i == 9 ? 48 : 49 + i) && hasW[i]) curW = i;
            if (PassengerTick(dt)) return;
            JetKeys();
            JetAlt(dt);
            // With the jetpack on foot, only JetMove runs and the frame ends, so there are no
            // pickups, doors or shots; the fire keys only show a warning, which is blocked again
            // while jetWarnT is above 0.
            if (pcar == null && jetOn) { JetMove(dt); if ((Hit(32) || Hit(17)) && jetWarnT <= 0) { jetWarnT = 2.5f; Say("Pas d'arme en jetpack ! Atterris (J) pour tirer.", Color.Orange); } return; }
            if (pcar == null)
            {
                float mx = 0, my = 0;
                // Arrows plus both letter layouts: A or Q for left, W or Z for up.
                if (Key(37) || Key(65) || Key(81)) mx -= 1;
                if (Key(39) || Key(68)) mx += 1;
                if (Key(38) || Key(87) || Key(90)) my -= 1;
                if (Key(40) || Key(83)) my += 1;
                // Running and paim are derived from the keys before the drunk wobble, so the
                // wobble alone never makes the player run or changes the aim.
                bool running = (mx != 0 || my != 0) && CanRun();
                if (mx != 0 || my != 0) paim = (float)Math.Atan2(my, mx);
                // The wobble is added before normalising and reaches length 0.6, above the 0.1
                // threshold, so a drunk player drifts even with no key held.
                if (drunkT > 0) { mx += (float)Math.Sin(gt * 2.1) * 0.6f; my += (float)Math.Cos(gt * 1.7) * 0.4f; }
                float len = (float)Math.Sqrt(mx * mx + my * my);
                if (len > 0.1f)
                {
                    // Normalised so diagonal movement is no faster than straight movement.
                    mx /= len; my /= len;
                    // Walking is 62 px/s and running 105, times 1.5 when HainganaOn: running with
                    // it gives 157.5 px/s.
                    float sp = (running ? 105 : 62) * (HainganaOn() ? 1.5f : 1f), nx = px + mx * sp * dt, ny = py + my * sp * dt;
                    // Each axis is tested on its own, so the player slides along a wall instead of
                    // stopping dead.
                    if (Walk(nx, py)) px = nx;
                    if (Walk(px, ny)) py = ny;
                    panim += dt * sp * 0.19f;
                    if (running && rnd.Next(4) == 0)
                    {
                        // Tiles are 16 px; dust appears only on tile values 1, 3 or 6 (6 uses a
                        // paler colour) and on about one running frame in four.
                        byte tt = w.At((int)(px / 16), (int)(py / 16));
                        if (tt == 1 || tt == 3 || tt == 6)
                            AddPart(px + rnd.Next(-3, 4), py, rnd.Next(-8, 9), -6, 0.4f, tt == 6 ? U.C(236, 220, 176) : U.C(206, 140, 100), 2);
                    }
                    // pdir 2 is left, 3 right, 1 up and 0 down; horizontal wins only when strictly
                    // larger.
                    if (Math.Abs(mx) > Math.Abs(my)) pdir = mx < 0 ? 2 : 3; else pdir = my < 0 ? 1 : 0;
                }
                else panim = 0;
                // obstacles (voitures)
                foreach (Car c in cars)
                {
                    // A type-5 vehicle above alt 3 is skipped, so the player passes underneath.
                    if (c.type == 5 && c.alt > 3) continue;
                    // Collision is against a circle of the vehicle radius plus 4, measured from 3
                    // px above the feet.
                    float mind = CT[c.type].rad + 4;
                    float d = U.Dist(c.x, c.y, px, py - 3);
                    // The d > 0.01 bound keeps the division below away from zero.
                    if (d < mind && d > 0.01f)
                    {
                        float nx = (px - c.x) / d, ny = (py - 3 - c.y) / d;
                        // Only a driven, non-wrecked car above speed 70 hurts, at 0.06 per unit of
                        // speed each frame while overlapping: at speed 100 that is 6 per frame.
                        if (Math.Abs(c.spd) > 70 && c.driver != 0 && !c.wreck)
                        {
                            health -= Math.Abs(c.spd) * 0.06f; shake = 4; hurtBy = "renverse par une voiture";
                            Burst(px, py - 8, U.C(255, 230, 80), 6);
                            // Only driver-1 cars stop after running the player over.
                            if (c.driver == 1) c.spd = 0;
                        }
                        // Pushes the player out to exactly the contact distance; if that spot is
                        // not walkable, the player stays overlapping.
                        float nx2 = px + nx * (mind - d), ny2 = py + ny * (mind - d);
                        if (Walk(nx2, ny2)) { px = nx2; py = ny2; }
                    }
                }
                // tirer a pied ([Espace]/[Ctrl] une fois ou enfonce en mode auto)
                bool fire = AutoW(curW) ? Key(32) || Key(17) : Hit(32) || Hit(17);
                if (fire) Fire(false);
                // ramasser les pickups
                for (int i = picks.Count - 1; i >= 0; i--)
                    if (U.Dist(picks[i].x, picks[i].y, px, py - 4) < 12)
                    {
                        Pickup p = picks[i];
                        // wt 10 is treasure, a positive wt is a weapon and anything else is cash.
                        if (p.wt == 10)
                        {
                            // rnd.Next(56) gives 0..55, so treasure pays 25,000 to 80,000 in steps
                            // of 1000.
                            int g = (25 + rnd.Next(56)) * 1000;
                            money += g; Say("TRESOR TROUVE ! Un vieux coffre de pirate : +" + Fmt(g) + " Ar !", Color.Gold);
                            Say("Tresors restants : " + (TreasuresLeft() - 1) + " / 6", Color.Gold); shake = 3;
                        }
                        else if (p.wt > 0) { GiveWeapon(p.wt); curW = p.wt; Say("Tu as trouve : " + WN[p.wt] + " !  (TAB pour changer d'arme)", Color.Gold); }
                        else { money += p.amount; Say("+" + p.amount + " Ar", Color.LightGreen); }
                        // The loop runs backwards so RemoveAt does not skip the next item.
                        picks.RemoveAt(i);
                    }
                // Each handler from here can end the frame, and the later ones then do not run.
                if (CashTry()) return;
                if (PassengerTry()) return;
                Interact();
                if (NearPump(px, py - 4))
                {
                    prompt = "[E] Pompiste : bidon d'essence";
                    if (Hit(69)) { OpenStation(); return; }
                }
                if (HeliFuelFoot()) return;
                if (AtmFoot()) return;
                BusStopFoot();
                // Animals and citizens are offered only when no earlier handler set a prompt;
                // citizens also need rideState 0.
                if (string.IsNullOrEmpty(prompt))
                {
                    Ped ani = NearAnimal(30);
                    if (ani != null)
                    {
                        prompt = "[E] " + AnimalName(ani.kind) + " : interagir";
                        if (Hit(69)) { OpenAnimalMenu(ani); return; }
                    }
                }
                if (string.IsNullOrEmpty(prompt) && rideState == 0)
                {
                    Ped cit = NearCitizen(24);
                    if (cit != null)
                    {
                        prompt = "[E] Parler a " + cit.pname + " (" + JobName(cit.job) + ")";
                        if (Hit(69)) { TalkCitizen(cit); return; }
                    }
                }
                if (DeliveryFoot()) return;
                if (RideFoot()) return;
                DoorCheck();
                // DoorCheck may put the player inside, which ends on-foot handling for this frame.
                if (inside != null) return;
                // F or Enter enters the nearest car strictly within 30 px that is neither wrecked
                // nor for hire.
                if (Hit(70) || Hit(13))
                {
                    Car best = null; float bd = 30;
                    foreach (Car c in cars)
                    {
                        if (c.wreck || c.hire) continue;
                        float d = U.Dist(c.x, c.y, px, py - 4);
                        if (d < bd) { bd = d; best = c; }
                    }
                    if (best != null) EnterCar(best);
                }
                else
                {
                    // indication contextuelle
                    foreach (Car c in cars)
                        if (!c.wreck && !c.hire && string.IsNullOrEmpty(prompt) && U.Dist(c.x, c.y, px, py - 4) < 30)
                        { prompt = "[F] Monter dans : " + CT[c.type].name + (c.depot ? " (moto de livraison)" : c.owned ? " (ta voiture)" : (c.driver == 1 || c.driver == 3 ? " (voler !)" : "")); break; }
                }
            }
            else
            {
                Car c = pcar;
                // Same key layouts as on foot: up/down accelerate or brake, left/right steer.
                float tAcc = 0, tSteer = 0;
                if (Key(38) || Key(87) || Key(90)) tAcc += 1;
                if (Key(40) || Key(83)) tAcc -= 1;
                if (Key(37) || Key(65) || Key(81)) tSteer -= 1;
                if (Key(39) || Key(68)) tSteer += 1;
                if (drunkT > 0) tSteer += (float)Math.Sin(gt * 1.9) * 0.5f;
                // UseFuel can change tAcc before Drive reads it.
                UseFuel(c, dt, ref tAcc);
                Drive(c, tAcc, tSteer, Key(32), dt);
                // Drive can clear pcar; fallOff is then reset and the frame ends.
                if (pcar == null) { fallOff = false; return; }
                px = c.x; py = c.y;
                if (heliLanded) { heliLanded = false; ExitCar(); Say("Atterrissage reussi !", Color.LightGreen); return; }
                // A type 6 above speed 40 leaves particles 14 px behind it along its heading on
                // about half of all frames.
                if (c.type == 6 && Math.Abs(c.spd) > 40 && rnd.Next(2) == 0)
                    AddPart(c.x - (float)Math.Cos(c.ang) * 14 + rnd.Next(-3, 4), c.y - (float)Math.Sin(c.ang) * 14 + rnd.Next(-3, 4), rnd.Next(-8, 9), rnd.Next(-8, 9), 0.8f, U.C(230, 245, 255), 2);
                if (DeliveryCar(c)) return;
                if (RepairBayPrompt(c)) return;
                // The pump prompt needs speed below 30 and is never shown for a type 5 at alt 1 or
                // more.
                if (NearPump(c.x, c.y) && Math.Abs(c.spd) < 30 && !(c.type == 5 && c.alt >= 1))
                {
                    prompt = "[E] Station-service : faire le plein (" + (int)c.fuel + "%)";
                    if (Hit(69)) { OpenStation(); return; }
                }
                // This branch always returns, so fallOff, the tank, the horn and exiting are never
                // handled for type 5.
                if (c.type == 5)
                {
                    prompt = c.landing ? "Atterrissage..." : (c.alt < 8 ? "Decollage..." : "F : atterrir   (fleches : piloter)");
                    if (Hit(70) || Hit(13))
                    {
                        // A landing can be requested only above alt 1 and when not already
                        // landing.
                        if (!c.landing && c.alt > 1)
                        {
                            // Five probes: the centre, ±10 px horizontally and ±8 px vertically,
                            // and all must be non-solid.
                            bool ok = !w.SolidPx(c.x, c.y) && !w.SolidPx(c.x - 10, c.y) && !w.SolidPx(c.x + 10, c.y) && !w.SolidPx(c.x, c.y - 8) && !w.SolidPx(c.x, c.y + 8);
                            if (ok) c.landing = true; else Say("Impossible d'atterrir ici (eau, arbre ou batiment) !", Color.Salmon);
                        }
                    }
                    // Slots 0 and 1 are excluded, matching Fire's refusal of melee in a vehicle;
                    // only Ctrl fires here.
                    if (curW >= 2 && (AutoW(curW) ? Key(17) : Hit(17))) Fire(true);
                    if (Hit(72)) { c.say = "Vrrrr vrrrr !"; c.sayT = 1; }
                    return;
                }
                if (fallOff)
                {
                    // Falling off ejects the player and costs 12 health.
                    fallOff = false; ExitCar(); health -= 12; shake = 5; hurtBy = "tombe de sa moto";
                    Say("Lavo ! Tu es tombe de la moto !", Color.Orange);
                    return;
                }
                if (c.type == TANK)
                {
                    TankFire(c);
                    TankCrush(c, dt);
                    // The tank hint appears only when nearly stopped and no other prompt is set.
                    if (string.IsNullOrEmpty(prompt) && Math.Abs(c.spd) < 5f) prompt = "TANK : CTRL / TIRER = obus   F = sortir";
                }
                else if (curW >= 2 && (AutoW(curW) ? Key(17) : Hit(17))) Fire(true);
                if (Hit(72))
                {
                    c.hornT = 0.6f; c.say = "Tiiit tiiit !"; c.sayT = 1.2f;
                    // The horn scares peds within 70 px whose kind is not 3 and whose state is 0
                    // or 1, putting them in state 2 with t = 2.
                    foreach (Ped p in peds) if (p.kind != 3 && p.state < 2 && U.Dist(p.x, p.y, c.x, c.y) < 70) { p.state = 2; p.t = 2; }
                }
                bool left = false;
                // Exiting needs speed below 70; left stops the taxi hint from being set in the
                // same frame.
                if ((Hit(70) || Hit(13)) && Math.Abs(c.spd) < 70) { ExitCar(); left = true; }
                // The taxi hint is left out near a pump, so the refuel prompt stays.
                if (!left && CT[c.type].taxi && mState == 0 && !NearPump(c.x, c.y)) prompt = "[E] Chercher un client (mission taxi)";
                if (Hit(69) && CT[c.type].taxi && mState == 0) StartTaxi();
            }
        }
        /// <summary>
        /// Returns the bearing from (fx, fy) to the target closest to direction a, within 0.32 rad
        /// (about 18°) and 4..230 px, otherwise a itself. Peds are aimed 9 px above their feet: a
        /// ped at (fx+100, fy+29) gives dy = 20 and a bearing of about 0.197, so with a = 0 it is
        /// chosen.
        /// </summary>
        float AutoAim(float a, float fx, float fy)
        {
            // vise la cible la plus proche de la direction dans le cone
            float best = 0.32f, ba = a, dx, dy, off, dist;
            foreach (Ped p in peds)
                if (p.state != 3 && !p.passenger && p.kind != 2)
                { dx = p.x - fx; dy = p.y - 9 - fy;
                  dist = (float)Math.Sqrt(dx * dx + dy * dy); if (dist > 230 || dist < 4) continue; off = Math.Abs(U.AD((float)Math.Atan2(dy, dx), a)); if (off < best) { best = off; ba = (float)Math.Atan2(dy, dx); } }
            // Cars count only if they are driven, not wrecked and not the player's own.
            foreach (Car c in cars)
                if (c != pcar && !c.wreck && c.driver != 0)
                { dx = c.x - fx; dy = c.y - fy;
                  dist = (float)Math.Sqrt(dx * dx + dy * dy); if (dist > 230 || dist < 4) continue; off = Math.Abs(U.AD((float)Math.Atan2(dy, dx), a)); if (off < best) { best = off; ba = (float)Math.Atan2(dy, dx); } }
            return ba;
        }

        void Fire(bool inCar)
        {
            // wCd is counted down in UpdatePlayer.
            if (wCd > 0) return;
            int wi = curW;
            if (inCar && wi < 2) return;                          // pas d'armes de corps a corps en voiture
            // The cooldown is set before the ammo check, and an empty weapon replaces it with 0.6
            // s so its message repeats at most that often.
            wCd = WRate[wi];
            // Slots 0 and 1 go to Melee and use no ammo.
            if (wi < 2) { Melee(wi); return; }
            if (ammo[wi] <= 0) { Say("Plus de munitions ! Va a l'armurerie (A sur la carte)", Color.Salmon); wCd = 0.6f; return; }
            ammo[wi]--;
            float a, bx, by;
            if (inCar)
            {
                a = pcar.ang;
                // In a vehicle, shots start half the vehicle length plus 5 px ahead along its
                // heading.
                float off = CT[pcar.type].len / 2f + 5;
                bx = pcar.x + (float)Math.Cos(a) * off; by = pcar.y + (float)Math.Sin(a) * off;
            }
            else
            {
                a = AutoAim(paim, px, py - 9);
                // On foot, shots start 9 px above the feet; the vertical offset is 6 rather than
                // 9, and facing and aim follow the chosen angle.
                bx = px + (float)Math.Cos(a) * 9; by = py - 9 + (float)Math.Sin(a) * 6;
                if (Math.Abs(Math.Cos(a)) > Math.Abs(Math.Sin(a))) pdir = Math.Cos(a) < 0 ? 2 : 3;
                else pdir = Math.Sin(a) < 0 ? 1 : 0;
                paim = a;
                punchT = 0.12f;
            }
            // Slot 5 fires a rocket; slot 9 throws a grenade that inherits the vehicle's velocity.
            if (wi == 5) FireRocket(bx, by, a);
            else if (wi == 9) { float kx = inCar ? (float)Math.Cos(pcar.ang) * pcar.spd : 0f, ky = inCar ? (float)Math.Sin(pcar.ang) * pcar.spd : 0f; ThrowGrenade(bx, by, a, kx, ky); }
            else
            {
                // Each of WPel pellets gets a random spread within ±WSpread. Range is speed times
                // life: 470×0.6 = 282 px by default, 470×0.38 ≈ 179 for slot 3, 900×0.75 = 675 for
                // slot 7, and 260×0.22 ≈ 57 for slot 8, which also sets fire.
                for (int k = 0; k < WPel[wi]; k++)
                {
                    float aa = a + (float)(rnd.NextDouble() - 0.5) * 2 * WSpread[wi];
                    bullets.Add(new Bullet { x = bx, y = by, vx = (float)Math.Cos(aa) * (wi == 8 ? 260 : wi == 7 ? 900 : 470), vy = (float)Math.Sin(aa) * (wi == 8 ? 260 : wi == 7 ? 900 : 470), life = wi == 8 ? 0.22f : wi == 7 ? 0.75f : wi == 3 ? 0.38f : 0.6f, dmg = WDmg[wi], owner = 0, fire = (wi == 8) });
                }
            }
            AddPart(bx, by, 0, 0, 0.06f, U.C(255, 240, 150), 5);                       // flash
            AddPart(bx + (float)Math.Cos(a) * 3, by + (float)Math.Sin(a) * 3, 0, 0, 0.05f, U.C(255, 200, 80), 3);
            if (wi == 3) shake = Math.Max(shake, 2.5f); else shake = Math.Max(shake, 0.8f);
            // les civils paniquent au coup de feu
            foreach (Ped p in peds)
                if (p.kind == 0 && p.state < 2 && !p.passenger && U.Dist(p.x, p.y, px, py) < 170)
                { p.state = 2; p.t = 3 + (float)rnd.NextDouble() * 2;
                  if (rnd.Next(5) == 0) { p.say = rnd.Next(2) == 0 ? "Basy !!" : "Vonjeo aho !!"; p.sayT = 1.5f; } }
            // Wanted level can rise only when crimeCd has reached zero, and it is set to 3 here.
            if (crimeCd <= 0)
            {
                crimeCd = 3;
                // Below level 2 it rises when diff > 0, police are within 300 px, or on a coin
                // flip; otherwise it needs police within 220 px and a 1-in-6 roll.
                if (wanted < 2 && (diff > 0 || PoliceNear(300) || rnd.Next(2) == 0)) AddWanted(1, "Coups de feu signales !");
                else if (PoliceNear(220) && rnd.Next(6) == 0) AddWanted(1, "Tu tires devant la police !");
            }
        }

        void Melee(int wi)
        {
            punchT = 0.3f;
            // Converts pdir to a unit vector: 0 down, 1 up, 2 left, 3 right.
            float dx = pdir == 2 ? -1 : pdir == 3 ? 1 : 0, dy = pdir == 0 ? 1 : pdir == 1 ? -1 : 0;
            // Slot 1 reaches 14 px with an 18 px hit radius; slot 0 reaches 11 px with 15 px.
            float reach = wi == 1 ? 14 : 11;
            float ex = px + dx * reach, ey = py - 7 + dy * (reach - 1);
            // Picks the ped closest to the strike point, measured 7 px above its feet.
            Ped hit = null; float bd = wi == 1 ? 18 : 15;
            foreach (Ped p in peds)
                if (p.state != 3 && !p.passenger)
                { float d = U.Dist(p.x, p.y - 7, ex, ey); if (d < bd) { bd = d; hit = p; } }
            if (wi == 1) for (int k = 0; k < 4; k++) AddPart(ex + rnd.Next(-5, 6), ey + rnd.Next(-5, 6), 0, 0, 0.12f, U.C(230, 236, 245), 2);
            // HitPed gets 6 for slot 1 and 0 for slot 0; with no ped hit, NetMelee is tried before
            // a miss puff.
            if (hit != null) { HitPed(hit, null, wi == 1 ? 6 : 0); HeryPunch(hit, dx, dy); }
            else if (!NetMelee(ex, ey, wi)) Burst(ex, ey, U.C(240, 240, 240), 2);
        }

        private void UpdateBullets(float dt)
        {
            // The loop runs backwards so RemoveAt is safe; rockets and grenades run their own step
            // and return true when they are done.
            for (int b = bullets.Count - 1; b >= 0; b--)
            {
                Bullet bl = bullets[b];
                if (bl.rocket) { if (RocketStep(bl, dt)) bullets.RemoveAt(b); continue; }
                if (bl.grenade) { if (GrenadeStep(bl, dt)) bullets.RemoveAt(b); continue; }
                // Life is spent first, so a bullet that reaches 0 is removed without moving.
                bl.life -= dt; bool rem = bl.life <= 0;
                // Half steps keep fast bullets from passing through targets: slot 7 at 900 px/s
                // moves 15 px per 60 fps frame, and 7.5 px per half step, which fits the
                // 12-px-wide hit box.
                for (int k = 0; k < 2 && !rem; k++)     // impact plus precis (2 sous-pas)
                {
                    bl.x += bl.vx * dt / 2f; bl.y += bl.vy * dt / 2f;
                    if (w.SolidPx(bl.x, bl.y)) { Burst(bl.x, bl.y, U.C(250, 230, 160), 3); rem = true; break; }
                    // Player bullets (owner 0) test peds, then NetBulletHit, then cars; other
                    // owners only test the player's 12×20 box around 9 px above the feet or the
                    // player's vehicle.
                    if (bl.owner == 0)
                    {
                        foreach (Ped p in peds)
                            if (p.state != 3 && !p.passenger && Math.Abs(p.x - bl.x) < 6 && Math.Abs(p.y - 8 - bl.y) < 10)
                            {
                                // Kinds 1, 2 and 5 or more are only startled, not damaged, but
                                // they still stop the bullet.
                                if (p.kind == 1 || p.kind == 2 || p.kind >= 5) { p.state = 2; p.t = 3; if (p.kind == 1) { p.say = "Mooo !"; p.sayT = 1; } }
                                else HitPed(p, null, 9f);
                                rem = true; break;
                            }
                        if (rem) break;
                        if (NetBulletHit(bl)) { rem = true; break; }
                        foreach (Car c in cars)
                            if (c != pcar && !c.wreck && U.Dist(c.x, c.y, bl.x, bl.y) < CT[c.type].rad + 2)
                            {
                                Damage(c, bl.dmg); Burst(bl.x, bl.y, U.C(255, 230, 120), 3);
                                // A driver-1 car has a 1-in-4 chance to eject its driver 14 px to
                                // one side (1.57 rad ≈ 90°), only if PedFree; the car is then left
                                // driverless with its waypoints cleared.
                                if (c.driver == 1 && rnd.Next(4) == 0)        // conducteur blesse
                                {
                                    Ped v = NewPed(0, c.x + (float)Math.Cos(c.ang + 1.57) * 14, c.y + (float)Math.Sin(c.ang + 1.57) * 14 + 6);
                                    if (PedFree(v.x, v.y, false, v)) { v.state = 2; v.t = 4; v.say = "Aaah ! Vonjeo !"; v.sayT = 2; peds.Add(v); c.driver = 0; c.wp.Clear(); }
                                }
                                // Hitting a driver-3 car raises wanted level, limited by crimeCd.
                                if (c.driver == 3 && crimeCd <= 0) { crimeCd = 2; AddWanted(1, "Tu tires sur la police !"); }
                                rem = true; break;
                            }
                    }
                    else if (pcar == null && Math.Abs(px - bl.x) < 6 && Math.Abs(py - 9 - bl.y) < 10)
                    { health -= bl.dmg; hurtBy = bl.owner == 1 ? "abattu par la police" : "touche par une balle"; shake = Math.Max(shake, 2); Burst(bl.x, bl.y, U.C(255, 90, 80), 4); rem = true; break; }
                    else if (pcar != null && U.Dist(pcar.x, pcar.y, bl.x, bl.y) < CT[pcar.type].rad + 2)
                    {
                        // A vehicle takes 70% of the damage, except type 4, which takes it in full
                        // and also passes half to the player's health.
                        Damage(pcar, bl.dmg * (pcar.type == 4 ? 1f : 0.7f));
                        // pcar is checked again because Damage may clear it.
                        if (pcar != null && pcar.type == 4) { health -= bl.dmg * 0.5f; hurtBy = bl.owner == 1 ? "abattu par la police" : "touche par une balle"; }
                        Burst(bl.x, bl.y, U.C(255, 230, 120), 3); rem = true; break;
                    }
                }
                if (rem) bullets.RemoveAt(b);
            }
        }
    }
}
