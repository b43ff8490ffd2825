/*
 * Advances the city by one frame: UpdateWorld ticks the plane, moves each car by its driver code,
 * resolves car-car and car-ped contact, then updates peds, bullets, particles and spawning. Police
 * cars head for the player's car, or the player on foot, and use look-ahead probes and a reverse
 * timer to get clear of walls. Each ped runs a priority chain (unstick, dodge, daily routine,
 * leave road, thug logic), and the first handler that returns true ends its turn. Otherwise the
 * ped idles, walks, flees or chases, and every step it takes is checked through PedFree.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace GasyCity
{
    internal partial class Game
    {
        private void UpdatePolice(Car c, float dt)
        {
            // With wanted at zero the car only gets Drive with zero throttle and steering and the
            // true flag, and never chases.
            if (wanted == 0)
            {
                Drive(c, 0f, 0f, true, dt);
                return;
            }
            float tx = pcar != null ? pcar.x : px, ty = pcar != null ? pcar.y : py;
            float dx = tx - c.x, dy = ty - c.y, dist = (float)Math.Sqrt(dx * dx + dy * dy);
            float desired = (float)Math.Atan2(dy, dx);
            float err = U.AD(desired, c.ang);
            // While revT runs, the car backs up at full reverse and steers with the opposite sign
            // of err; the rest of the chase is skipped until the timer ends.
            if (c.revT > 0) { c.revT -= dt; Drive(c, -1f, -Math.Sign(err), false, dt); return; }
            // err is scaled by 2.2 before U.Cl with bounds -1 and 1.
            float steer = U.Cl(err * 2.2f, -1f, 1f);
            // obstacle look-ahead
            float la = 22f + Math.Abs(c.spd) * 0.22f;
            float hx = (float)Math.Cos(c.ang), hy = (float)Math.Sin(c.ang);
            // The probe distance la grows with speed; at spd 100 it is 22 + 22 = 44 px. When that
            // point is solid, two more probes 0.7 rad to either side pick the swerve.
            if (w.SolidPx(c.x + hx * la, c.y + hy * la))
            {
                bool L = w.SolidPx(c.x + (float)Math.Cos(c.ang - 0.7) * la, c.y + (float)Math.Sin(c.ang - 0.7) * la);
                bool R = w.SolidPx(c.x + (float)Math.Cos(c.ang + 0.7) * la, c.y + (float)Math.Sin(c.ang + 0.7) * la);
                // Steer toward the clear side. If both are clear, keep err's sign. If both are
                // blocked, steer 0 and let the stuck timer below start a reverse.
                if (!L && R) steer = -1; else if (!R && L) steer = 1; else if (!L && !R) steer = err < 0 ? -1f : 1f; else steer = 0;
            }
            // Throttle steps down with distance: 1 beyond 70 px, 0.5 from 30 to 70, 0.1 closer; at
            // 50 px it is 0.5 before the difficulty factor.
            float thr = dist > 70f ? 1f : (dist > 30f ? 0.5f : 0.1f);
            if (pcar == null && dist < 40f) thr = -0.3f;   // player on foot: don't ram them
            // Only forward throttle gets DThr, so the -0.3 back-off near a player on foot is never
            // scaled.
            if (thr > 0f) thr *= DThr[diff];
            Drive(c, thr, steer, false, dt);
            // After Drive, speed is capped at CT[3].max times DCarSpd, whatever this car's type.
            c.spd = Math.Min(c.spd, CT[3].max * DCarSpd[diff]);
            // A car pushing forward below 10 gathers stuckT. After 1.1 s it reverses for
            // 0.8 s via revT, and any other frame resets the count.
            if (Math.Abs(c.spd) < 10f && thr > 0f) { c.stuckT += dt; if (c.stuckT > 1.1f) { c.revT = 0.8f; c.stuckT = 0; } }
            else c.stuckT = 0;
            // hornT gates the shout: a 1-in-300 roll per frame, then 2 s before the next roll.
            if (c.hornT <= 0f && rnd.Next(300) == 0) { c.say = "Ajanony !! (Stop !)"; c.sayT = 1.6f; c.hornT = 2f; }
        }

        private void UpdatePlane(float dt)
        {
            planeT -= dt;
            // A flight starts when planeT runs out: on the ground at speed 20, offset 2 from the
            // runway's X and Y and scaled by 16.
            if (!planeOn && planeT <= 0)
            {
                planeOn = true;
                plX = (w.runway.X + 2) * 16;
                plY = (w.runway.Y + 2) * 16;
                plAlt = 0; plSpd = 20;
            }
            if (!planeOn) return;
            // Speed rises by 50 per second up to 320, so from 20 it peaks after 6 s. The plane
            // moves only along X.
            plSpd = Math.Min(320f, plSpd + 50f * dt);
            plX += plSpd * dt;
            // It climbs at 28 per second, to at most 150, once past runway.X + 28 scaled; that
            // takes about 5.4 s from the ground.
            if (plX > (w.runway.X + 28) * 16) plAlt = Math.Min(150f, plAlt + 28f * dt);
            // Past the far edge plus 120 the flight ends, and the next one waits 120 plus a random
            // extra below 60.
            if (plX > World.N * 16 + 120) { planeOn = false; planeT = 120 + rnd.Next(60); }
        }

        // -- WORLD ------------------------------------------------------------
        private void UpdateWorld(float dt)
        {
            // Shake decays 15 per second; a shake of 7 is gone in about 0.47 s.
            if (shake > 0) shake = Math.Max(0, shake - dt * 15f);
            UpdatePlane(dt);
            UpdateLife(dt);
            for (int i = cars.Count - 1; i >= 0; i--)
            {
                Car c = cars[i];
                if (c.hornT > 0) c.hornT -= dt;
                if (c.sayT > 0) c.sayT -= dt;
                // Type 5 cars with no driver sink toward alt 0 at 20 per second; wrecked ones fall
                // at 40.
                if (c.type == 5 && c.driver == 0 && !c.wreck)
                    c.alt = Math.Max(0, c.alt - 20 * dt);
                // Wrecks only burn and smoke and skip everything below. Fire comes on a third of
                // frames while wreckT is positive, and smoke on a quarter of frames with no end.
                if (c.wreck)
                {
                    if (c.type == 5) c.alt = Math.Max(0, c.alt - 40 * dt);
                    c.wreckT -= dt;
                    if (c.wreckT > 0 && rnd.Next(3) == 0)
                        AddPart(c.x + rnd.Next(-6, 7), c.y + rnd.Next(-6, 7), rnd.Next(-8, 9), -30 - rnd.Next(30), 0.6f,
                            rnd.Next(2) == 0 ? U.C(255, 150, 40) : U.C(240, 70, 30), 2);
                    if (rnd.Next(4) == 0) AddPart(c.x, c.y - 4f, rnd.Next(-6, 7), -25f, 1.2f, U.C(60, 60, 64), 3);
                    continue;
                }
                if (c.shGhost) { GhostCar(c, dt); continue; }
                // Driver 1 goes to UpdateAICar and 3 to UpdatePolice. Driver 0 coasts, with speed
                // losing 3 times itself per second along the heading. Other codes are not moved in
                // this loop.
                if (c.driver == 1) UpdateAICar(c, dt);
                else if (c.driver == 3) UpdatePolice(c, dt);
                else if (c.driver == 0) { c.spd -= c.spd * 3f * dt; c.x += (float)Math.Cos(c.ang) * c.spd * dt; c.y += (float)Math.Sin(c.ang) * c.spd * dt; }
                // dust from the tyres on dirt
                if (Math.Abs(c.spd) > 70 && rnd.Next(3) == 0 && Math.Abs(c.x - camX) < 300 && Math.Abs(c.y - camY) < 200)
                {
                    // Dust starts 0.45 of the type's length behind the center, only above speed 70
                    // and within 300 by 200 of the camera.
                    float tx = c.x - (float)Math.Cos(c.ang) * CT[c.type].len * 0.45f;
                    float ty = c.y - (float)Math.Sin(c.ang) * CT[c.type].len * 0.45f;
                    byte g = w.At((int)(tx / 16f), (int)(ty / 16f));
                    // Only bytes 3, 1, 6 and 0 give a dust color; any other gives 0, and no
                    // particle is added.
                    int dust = (g == 3 || g == 1) ? U.C(206, 132, 92) : (g == 6 ? U.C(238, 222, 178) : (g == 0 ? U.C(150, 140, 110) : 0));
                    if (dust != 0) AddPart(tx + rnd.Next(-4, 5), ty + rnd.Next(-4, 5), rnd.Next(-10, 11), rnd.Next(-14, 2), 0.7f, dust, 3);
                }
                // Smoke starts below 35% of the type's hp, one puff every 0.08 s, and turns dark
                // below 15%; with 100 hp, 30 gives grey and 10 gives dark.
                if (c.hp < CT[c.type].hp * 0.35f)
                {
                    c.smokeT -= dt;
                    if (c.smokeT <= 0) { c.smokeT = 0.08f;
                        AddPart(c.x + rnd.Next(-3, 4), c.y + rnd.Next(-3, 4), rnd.Next(-5, 6), -20, 1f,
                            c.hp < CT[c.type].hp * 0.15f ? U.C(40, 40, 40) : U.C(150, 150, 150), 3); }
                }
            }
            // car-car collision
            for (int a = 0; a < cars.Count; a++)
            {
                // b starts after a, so each pair is tested once: n cars make n(n-1)/2 checks.
                for (int b = a + 1; b < cars.Count; b++)
                {
                    Car A = cars[a], B = cars[b];
                    if (A.type == 5 && A.alt > 3) continue; if (B.type == 5 && B.alt > 3) continue;
                    float ra = CT[A.type].rad, rb = CT[B.type].rad;
                    float dxx = B.x - A.x, dyy = B.y - A.y;
                    float dd = dxx * dxx + dyy * dyy;
                    // Squared distances skip pairs beyond the radius sum without a square root; dd
                    // under 0.01 is skipped too, so the normal never divides by zero.
                    if (dd > (ra + rb) * (ra + rb) || dd < 0.01f) continue;
                    // Each car moves half the overlap along the normal; radii 10 and 12 at
                    // distance 18 give ov 2. Wrecks never move, and each wreck doubles ov, so the
                    // other car takes the full 4. A push is dropped if CarFree rejects the spot.
                    float dist = (float)Math.Sqrt(dd), ov = (ra + rb - dist) / 2f;
                    float nx = dxx / dist, ny = dyy / dist;
                    float avx = (float)Math.Cos(A.ang) * A.spd, avy = (float)Math.Sin(A.ang) * A.spd;
                    float bvx = (float)Math.Cos(B.ang) * B.spd, bvy = (float)Math.Sin(B.ang) * B.spd;
                    // vrel is U.Dist of the two velocity vectors.
                    float vrel = U.Dist(avx, avy, bvx, bvy);
                    if (A.wreck) ov *= 2;
                    if (B.wreck) ov *= 2;
                    if (!A.wreck && CarFree(A, A.x - nx * ov, A.y - ny * ov, A.ang)) { A.x -= nx * ov; A.y -= ny * ov; }
                    if (!B.wreck && CarFree(B, B.x + nx * ov, B.y + ny * ov, B.ang)) { B.x += nx * ov; B.y += ny * ov; }
                    // Driver 3 counts here too, so police crashes deal damage; crashes between
                    // other cars only push apart.
                    bool anyPlayer = A.driver == 2 || B.driver == 2 || A.driver == 3 || B.driver == 3;
                    // aiBumps counts deep overlaps, under 80% of the radius sum, between two AI
                    // cars.
                    if (!anyPlayer && A.driver == 1 && B.driver == 1 && dist < (ra + rb) * 0.8f) aiBumps++;
                    if (vrel > 60f)
                    {
                        if (anyPlayer)
                        {
                            // Damage is 0.16 of vrel's excess over 60, the same to both cars;
                            // an excess of 100 gives 16 each. Both speeds then drop to 55%.
                            float dmg = (vrel - 60f) * 0.16f;
                            Damage(A, dmg); Damage(B, dmg);
                            A.spd *= 0.55f; B.spd *= 0.55f;
                            Burst((A.x + B.x) / 2, (A.y + B.y) / 2, U.C(255, 220, 120), 4);
                            if (A == pcar || B == pcar)
                                if (pcar.type == 4 && vrel > 95) fallOff = true;
                            // Shake is vrel/40 capped at 7. An AI car the player hits stops dead
                            // and shouts.
                            if (A == pcar || B == pcar) { shake = Math.Min(7f, vrel / 40f); Car other = (A == pcar ? B : A);
                                if (other.driver == 1) { other.say = "Eeeh ! Adala !"; other.sayT = 1.6f; other.spd = 0; } }
                        }
                    }
                }
            }
            // cars hit/scare peds
            foreach (Car c in cars)
            {
                if (c.wreck || c.shGhost || c.type == 5) continue;
                // AI cars affect peds from speed 8, other cars only from 45.
                if (Math.Abs(c.spd) < (c.driver == 1 ? 8 : 45)) continue;
                float hitR = CT[c.type].rad + 4;
                foreach (Ped p in peds)
                {
                    if (p.state == 3 || p.passenger) continue;
                    // The 30 px box cheaply rejects far peds. The hit test measures from 4 px
                    // above the ped.
                    if (Math.Abs(p.x - c.x) > 30 || Math.Abs(p.y - c.y) > 30) continue;
                    if (U.Dist(p.x, p.y - 4, c.x, c.y) < hitR)
                    {
                        // AI cars only Shove. Other cars HitPed, and a type 4 halves its speed,
                        // throwing the player off one time in three.
                        if (c.driver == 1) Shove(p, c);
                        else { HitPed(p, c); if (c.type == 4) { c.spd *= 0.5f; if (c == pcar && rnd.Next(3) == 0) fallOff = true; } }
                    }
                }
            }
            // Reverse order because UpdatePed can remove the current ped through Unstick.
            for (int i = peds.Count - 1; i >= 0; i--) UpdatePed(peds[i], dt);
            UpdateBullets(dt);
            // Reverse order so RemoveAt skips nothing. Velocity keeps 1 - 2dt each frame, so 96.8%
            // at dt 0.016.
            for (int i = parts.Count - 1; i >= 0; i--)
            {
                Part p = parts[i];
                p.life -= dt;
                if (p.life <= 0) { parts.RemoveAt(i); continue; }
                p.x += p.vx * dt;
                p.y += p.vy * dt;
                p.vx *= 1f - 2f * dt;
                p.vy *= 1f - 2f * dt;
            }
            spawnT -= dt;
            if (spawnT <= 0) { spawnT = 0.2f; Spawn(false); }
        }

        // PEDESTRIANS
        private Ped NewPed(int kind, float x, float y)
        {
            // kind 4 gets NLOOK-1 and kind 3 gets 1; other kinds draw from 2 to NLOOK-2, never
            // those two.
            Ped p = new Ped {
                kind = kind, x = x, y = y,
                look = kind == 4 ? Art.NLOOK - 1 : (kind == 3 ? 1 : 2 + rnd.Next(Art.NLOOK - 3)),
                variant = rnd.Next(4), t = (float)rnd.NextDouble() * 2f, dir = rnd.Next(4)
            };
            if (kind == 0) AssignJob(p);  // walkers have a daily job
            return p;
        }

        private bool PedStuckAt(float x, float y)
        {
            // Solid at any corner of a box 3 px left and right, 2 up and 1 down from the feet.
            // PedFree uses the same probes.
            return w.SolidPx(x - 3, y - 2) || w.SolidPx(x + 3, y - 2) || w.SolidPx(x - 3, y + 1) || w.SolidPx(x + 3, y + 1);
        }

        /// <summary>
        /// Returns true only if the ped was removed. It tries rings from 4 to 64 px in steps of 4,
        /// 16 angles each, nearest first, up to 256 probes, and removes the ped if all fail.
        /// </summary>
        private bool Unstick(Ped p)
        {
            if (!PedStuckAt(p.x, p.y)) return false;
            for (int r = 4; r <= 64; r += 4)
                for (int a = 0; a < 16; a++)
                {
                    double ang = a * Math.PI / 8;
                    float nx = p.x + (float)Math.Cos(ang) * r, ny = p.y + (float)Math.Sin(ang) * r;
                    if (!PedStuckAt(nx, ny)) { p.x = nx; p.y = ny; return false; }
                }
            peds.Remove(p);
            return true;
        }

        private void UpdatePed(Ped p, float dt)
        {
            if (p.sayT > 0) p.sayT -= dt;
            if (p.ghost) { GhostPed(p, dt); return; }
            AnimalMute(p);
            if (p.passenger) { p.dir = 0; return; }
            // a ped stuck in a wall moves to the nearest free spot, or is dropped
            if (p.purpose != 7 && p.state != 3 && Unstick(p)) return;
            // jump aside from a car heading at them
            if (p.state != 3 && DodgeCars(p, dt)) return;
            // daily life routine
            if (p.purpose != 0 && LifePed(p, dt)) return;
            // peds standing on a road step off it
            if (p.kind != 3 && p.state != 3 && p.state != 4 && LeaveRoad(p, dt)) return;
            // Target is the player's car when driving, else the player on foot. The added 0.001
            // keeps dist from being zero in the divisions below.
            float tx = pcar != null ? pcar.x : px, ty = pcar != null ? pcar.y : py;
            float dx = tx - p.x, dy = ty - p.y, dist = (float)Math.Sqrt(dx * dx + dy * dy) + 0.001f;
            if (ThugAI(p, dt, dx, dy, dist)) return;
            // State 3 is a timed pause. When it ends, kind 3 goes idle and others flee for 3 s.
            if (p.state == 3) { p.t -= dt; if (p.t <= 0) { p.state = (p.kind == 3 ? 0 : 2); p.t = 3f;
                    if (p.kind == 0) { p.say = "Hmm... ?!"; p.sayT = 1.0f; } } return; }
            // State 4 is chasing. Kind 3 chases within DChase when wanted and immuneT is over.
            // Kind 4 with purpose below 8 chases a player on foot within 230 px when inside is
            // null, overlayT is over and rideState isn't 2. A chaser meeting neither drops to idle
            // for 1 s.
            if (p.kind == 3 && wanted > 0 && dist < DChase[diff] && !title && immuneT <= 0) p.state = 4;
            else if (p.kind == 4 && p.purpose < 8 && dist < 230f && !title && inside == null && overlayT <= 0 && rideState != 2 && pcar == null)
                p.state = 4; // dahalo go after a player on foot who hasn't been robbed by them yet
            else if (p.state == 4) { p.state = 0; p.t = 1f; }
            float spd = 0;
            if (p.state == 4)
            {
                p.vx = dx / dist; p.vy = dy / dist;
                spd = p.kind == 4 ? 64 : DPedSpd[diff];
                if (p.kind == 4 && p.sayT <= 0 && rnd.Next(200) == 0) { p.say = rnd.Next(2) == 0 ? "Omeo ahy ny volanao !! (Ton argent !)" : "Dahalo izahay !! Aza mihetsika !"; p.sayT = 1.8f; }
                if (p.kind == 3 && p.sayT <= 0 && rnd.Next(150) == 0) { p.say = "Ajanony ! Polisy !"; p.sayT = 1.5f; }
                if (dist < 12 && pcar == null && p.kind == 3) Busted();
                // Kind 4 stops within 15 px and is pushed back out to 11; at 8 px it moves 3 px
                // away.
                if (p.kind == 4 && dist < 15)
                {
                    spd = 0;
                    if (dist < 11) { p.x -= dx / dist * (11 - dist); p.y -= dy / dist * (11 - dist); }
                }
                if (dist < 16 && pcar == null && rideState != 2 && p.kind == 4)
                {
                    // The take is money capped by 1000 to 3999; with 5000 and a roll of 1500, 2500
                    // goes. Purpose 8 stops further chasing, and pi holds the take.
                    int take = Math.Min(money, 1000 + rnd.Next(3000));
                    money -= take; health -= 8; shake = 3;
                    hurtBy = "attaque par des dahalo";
                    p.purpose = 8; p.pi = take;
                    p.state = 2; p.t = 9;
                    if (take > 0) { p.say = "Hahaha ! Misaotra !"; Say("Un dahalo te vole " + Fmt(take) + " Ar et s'enfuit ! Neutralise-le pour les recuperer.", Color.OrangeRed); }
                    else { p.say = "Tsy manana vola ianao ?! (T'as rien ?!)"; Say("Le dahalo te bouscule mais tu n'as pas un ariary... il s'enfuit.", Color.Orange); }
                    p.sayT = 1.8f;
                    return;
                }
                // Kind 4 always shoots, and others once wanted reaches DShoot, between 28 and 170
                // px. Shots come every 1.1 to 2.0 s with ±0.15 rad of aim jitter.
                if (((p.kind == 4) || wanted >= DShoot[diff]) && dist < 170 && dist > 28)
                {
                    p.cd -= dt;
                    if (p.cd <= 0)
                    {
                        p.cd = 1.1f + (float)rnd.NextDouble() * 0.9f;
                        float ang = (float)Math.Atan2(dy, dx) + (float)(rnd.NextDouble() - 0.5) * 0.3f;
                        // The bullet starts from 9 px above the ped, offset 8 px in x and 6 in y
                        // along the aim. The shooter slows to 25 on that frame.
                        Bullet b = new Bullet { x = p.x + (float)Math.Cos(ang) * 8f,
                            y = p.y - 9f + (float)Math.Sin(ang) * 6f, vx = (float)Math.Cos(ang) * 380f,
                            vy = (float)Math.Sin(ang) * 380f, life = 0.6f, dmg = 7f, owner = 1 };
                        bullets.Add(b);
                        AddPart(b.x, b.y, 0, 0, 0.06f, U.C(255, 240, 150), 4);
                        spd = 25;
                    }
                }
            }
            else if (p.state == 2)
            {
                // Flight runs straight away from the player until t ends, then the ped idles for 1
                // s.
                p.t -= dt; p.vx = -dx / dist; p.vy = -dy / dist;
                spd = p.kind == 1 ? 55 : (p.kind == 2 ? 75 : (p.kind == 5 ? 60 : (p.kind == 6 ? 80 : (p.kind == 7 ? 40 : 92))));
                if (p.t <= 0) { p.state = 0; p.t = 1f; }
            }
            else
            {
                p.t -= dt;
                AmbientChat(p);
                // Kind 2 bolts for 1.5 s when the player is within 45 px.
                if (p.kind == 2 && dist < 45) { p.state = 2; p.t = 1.5f; }
                if (p.t <= 0)
                {
                    // Idles 1 to 3 s with chance 35 in 100, else walks 1 to 4 s. d4 uses
                    // dir's codes: 0 +y, 1 -y, 2 -x, 3 +x.
                    if (rnd.Next(100) < 35) { p.state = 0; p.t = 1f + (float)rnd.NextDouble() * 2f; }
                    else { p.state = 1; p.t = 1f + (float)rnd.NextDouble() * 3f; int d4 = rnd.Next(4); p.vx = d4 == 2 ? -1 : (d4 == 3 ? 1 : 0); p.vy = d4 == 1 ? -1 : (d4 == 0 ? 1 : 0); }
                }
                if (p.state == 1) spd = p.kind == 1 ? 14 : (p.kind == 2 ? 40 : (p.kind == 5 ? 20 : (p.kind == 6 ? 34 : (p.kind == 7 ? 12 : 30))));
            }
            if (spd > 0)
            {
                bool wandering = p.state == 1 || p.state == 2;
                // Axes are tried separately so the ped slides along walls. A blocked axis zeroes t
                // for a walker, so it picks a new action next frame.
                float nx = p.x + p.vx * spd * dt, ny = p.y + p.vy * spd * dt;
                if (PedFree(nx, p.y, wandering, p)) p.x = nx;
                else if (p.state == 1) p.t = 0;
                if (PedFree(p.x, ny, wandering, p)) p.y = ny;
                else if (p.state == 1) p.t = 0;
                p.animT += dt * spd * (p.kind == 0 || p.kind == 3 ? 0.2f : 0.12f);
                if (Math.Abs(p.vx) > Math.Abs(p.vy)) p.dir = p.vx < 0 ? 2 : 3;
                else p.dir = p.vy < 0 ? 1 : 0;
            }
            else p.animT = 0;
        }

        // A ped jumps aside from a fast player or police car heading at it.
        private bool DodgeCars(Ped p, float dt)
        {
            // noDodge turns off all dodging.
            if (noDodge) return false;
            foreach (Car c in cars)
            {
                if (c.wreck || (c.driver != 2 && c.driver != 3)) continue;   // players + cops only
                if (Math.Abs(c.spd) < 25) continue;
                if (c.type == 5 && c.alt > 3) continue;   // plane overhead, not oncoming
                if (c.type == 6) continue;
                float lx = p.x - c.x, ly = p.y - 4 - c.y;
                if (Math.Abs(lx) > 140 || Math.Abs(ly) > 140) continue;
                // fx, fy follow the direction of travel, flipped in reverse, so along is the
                // distance ahead and across the sideways offset.
                int ds = c.spd < 0 ? -1 : 1;
                float fx = (float)Math.Cos(c.ang) * ds, fy = (float)Math.Sin(c.ang) * ds;
                float along = lx * fx + ly * fy, across = -lx * fy + ly * fx;
                // The zone runs from half the length behind to half the length + 26 + 1.15×speed
                // ahead, cut by the 140 box above; a car of length 30 at 100 reaches 156. Its
                // width is half the car's width + 20 to each side.
                if (along < -(float)CT[c.type].len / 2f
                        || along > (float)CT[c.type].len / 2f + 26f + Math.Abs(c.spd) * 1.15f) continue;
                if (Math.Abs(across) > (float)CT[c.type].wid / 2f + 20f) continue;
                // flee sideways, trying the other side if that one is blocked
                int side = Math.Abs(across) > 2f ? Math.Sign(across) : ((p.variant & 1) == 0 ? 1 : -1);
                float spd = p.kind == 0 || p.kind == 3 || p.kind == 4 ? 160 : (p.kind == 7 ? 90 : 120);
                // The other side is tried if the first is blocked. If both are, the next car is
                // checked.
                for (int tries = 0; tries < 2; tries++)
                {
                    float nx = -fy * side, ny = fx * side;   // sideways direction
                    float gx = p.x + nx * spd * dt, gy = p.y + ny * spd * dt;
                    if (PedFree(gx, gy, false, p))
                    {
                        p.x = gx; p.y = gy; p.vx = nx; p.vy = ny;
                        if (p.sayT <= 0 && p.kind == 0 && rnd.Next(4) == 0)
                        { string[] shouts = { "Hoy !! Tandremo !", "Wouah ! Fiara !", "Aiiie !" };
                          p.say = shouts[rnd.Next(shouts.Length)]; p.sayT = 1.2f; }
                        else if (p.sayT <= 0 && p.kind >= 5 && rnd.Next(5) == 0) { p.say = AnimalSound(p.kind); p.sayT = 1.0f; }
                        p.animT += dt * spd * 0.2f;
                        if (Math.Abs(p.vx) > Math.Abs(p.vy)) p.dir = p.vx < 0 ? 2 : 3; else p.dir = p.vy < 0 ? 1 : 0;
                        return true;
                    }
                    side = -side;
                }
            }
            return false;
        }

        // step off the road: head for the nearest tile that is neither road nor solid
        private bool LeaveRoad(Ped p, float dt)
        {
            int gx = (int)(p.x / 16), gy = (int)(p.y / 16);
            if (!World.IsRoad(w.At(gx, gy))) return false;
            float tx = 0, ty = 0; float best = 1e9f;
            // Only ring borders are scanned, via the Max test. The first ring with any free tile
            // ends the search, and its nearest tile wins.
            for (int ring = 1; ring <= 4 && best > 1e8f; ring++)
                for (int oy = -ring; oy <= ring; oy++)
                    for (int ox = -ring; ox <= ring; ox++)
                    {
                        if (Math.Max(Math.Abs(ox), Math.Abs(oy)) != ring) continue;
                        byte g = w.At(gx + ox, gy + oy);
                        if (World.IsRoad(g) || World.Solid(g)) continue;
                        // The target is the tile's center in x and 2 px below center in y.
                        float cx = (gx + ox) * 16 + 8, cy = (gy + oy) * 16 + 10;
                        float d = U.Dist(cx, cy, p.x, p.y);
                        if (d < best) { best = d; tx = cx; ty = cy; }
                    }
            // With no free tile within 4 rings, the ped goes on with its normal update.
            if (best > 1e8f) return false;
            float dx = tx - p.x, dy = ty - p.y, dist = (float)Math.Sqrt(dx * dx + dy * dy) + 0.001f;
            float spd = p.kind == 1 ? 30 : (p.kind == 7 ? 28 : 60);
            float nx = p.x + dx / dist * spd * dt, ny = p.y + dy / dist * spd * dt;
            // jump straight to the target if the step is blocked
            if (!w.SolidPx(nx, ny) && InPen(p, nx, ny)) { p.x = nx; p.y = ny; }
            else { p.x = tx; p.y = ty; }
            // The ped then walks on for 0.5 s in that direction.
            p.vx = dx / dist; p.vy = dy / dist; p.state = 1; p.t = 0.5f;
            p.animT += dt * spd * 0.15f;
            if (Math.Abs(p.vx) > Math.Abs(p.vy)) p.dir = p.vx < 0 ? 2 : 3; else p.dir = p.vy < 0 ? 1 : 0;
            return true;
        }

        private bool PedFree(float x, float y, bool avoidRoad, Ped p)
        {
            if (w.SolidPx(x - 3, y - 2) || w.SolidPx(x + 3, y - 2) || w.SolidPx(x - 3, y + 1) || w.SolidPx(x + 3, y + 1)) return false;
            if (!InPen(p, x, y)) return false;
            // Unless purpose is 10, a ped outside the pitch can't enter it, but one inside moves
            // freely.
            if (p.purpose != 10 && w.pitch.Contains((int)(x / 16), (int)(y / 16)) && !w.pitch.Contains((int)(p.x / 16), (int)(p.y / 16))) return false; // keep clear of the match
            if (avoidRoad)
            {
                // A ped off the road can't step onto one, while one already on a road can move
                // along it; kind 0 likewise can't enter byte 7 from elsewhere.
                bool already = World.IsRoad(w.At((int)(p.x / 16), (int)(p.y / 16)));
                if (!already && World.IsRoad(w.At((int)(x / 16), (int)(y / 16)))) return false;
                if (p.kind == 0 && w.At((int)(x / 16), (int)(y / 16)) == 7 && w.At((int)(p.x / 16), (int)(p.y / 16)) != 7) return false;
            }
            return true;
        }

    }
}
