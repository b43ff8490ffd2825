/*
 * Runs the per-tick world simulation around the player and does low-level drawing into a 480 by
 * 270 integer pixel buffer. Spawn first culls distant pedestrians and cars, then counts what
 * remains and tops each group up toward targets set by time of day, rain, sharing and wanted
 * level, with SpawnCar placing vehicles on random road edges. UpdateWanted leads to Busted and
 * Stats leads to Die; both set overlayT and overlayDead, and Respawn reads overlayDead to choose
 * between the hospital and police-station penalties. The taxi mission is a small state machine in
 * mState: 0 idle, 1 waiting for pickup, 2 driving to the destination. The drawing helpers write
 * buf directly, subtract the world offset ox, oy and clip every pixel to the buffer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace GasyCity
{
    partial class Game
    {
        private void Spawn(bool init)
        {
            // The player's pixel position becomes a 16-pixel tile index for the zone checks; every
            // tile lookup below uses the same /16 mapping.
            int ptx = (int)(px / 16), pty = (int)(py / 16);
            bool inTown = w.InTown(ptx, pty);
            bool inForest = w.Forest(ptx, pty);

            // Culling runs backwards so RemoveAt does not skip the element that slides into the
            // freed index. Passengers and ghosts are never culled here, and the listed purposes
            // keep their own larger radius before the general 560 px rule applies.
            for (int i = peds.Count - 1; i >= 0; i--)
            {
                Ped p = peds[i];
                if (p.passenger || p.ghost) continue;
                // Shared pedestrians are measured with AnchorDist instead of the distance to the
                // player.
                float dd = SharedPed(p) ? AnchorDist(p.x, p.y) : U.Dist(p.x, p.y, px, py);
                if ((p.purpose == 1 || p.purpose == 2) && dd < 1800f)
                    continue; //1800px is > 560px for normal cleanup
                if (p.purpose == 7 && dd < SHARE_NEAR) continue;
                if ((p.purpose == 10 || p.purpose == 11 || p.purpose == 14 || p.purpose == 15)
                    && dd < SHARE_NEAR) continue;
                if (p.purpose == 13 && dd < SHARE_NEAR) continue;
                // Kind 8 pedestrians are removed as soon as they are off-screen whenever Night is
                // false, whatever their distance.
                if (p.kind == 8 && !Night(Hour()) && OffScreen(p.x, p.y)) { peds.RemoveAt(i); continue; }
                // Kind 3 pedestrians, counted below as foot police, are dropped from 350 px when
                // nobody is wanted, but only while off-screen, so none vanish in view.
                if (dd > 560f || (p.kind == 3 && wanted == 0 && dd > 350f && OffScreen(p.x, p.y))) peds.RemoveAt(i);
            }
            for (int i = cars.Count - 1; i >= 0; i--)
            {
                Car c = cars[i];
                // Cars tied to the player or to mission state are exempt; of the rest, only
                // undriven or wrecked ones are culled.
                if (c == pcar || Fixed(c.type) || c == ride || c.owned || c.shGhost || KeepGold(c)) continue;
                if (!c.driven || c.wreck)
                {
                    float dd = SharedCar(c) ? AnchorDist(c.x, c.y) : U.Dist(c.x, c.y, px, py);
                    // The last car keeps a much wider 1500 px radius; when it finally goes,
                    // lastCar is cleared so no reference to a removed car remains.
                    if (c == lastCar) { if (dd > 1500) { cars.RemoveAt(i); lastCar = null; } continue; }
                    // Jammed driver-1 traffic is removed after 10 seconds once off-screen,
                    // or after 25 s once more than 110 px away.
                    if (c.driver == 1 && ((c.jamT > 10f && OffScreen(c.x, c.y)) || (c.jamT > 25f && dd > 110f)))
                    {
                        // The node lock is released only if lockBy still records this car's id, so
                        // another car's lock is left alone; the ship link is cleared too.
                        if (c.lockNode >= 0 && lockBy != null && c.lockNode < lockBy.Length && lockBy[c.lockNode] == c.id) lockBy[c.lockNode] = 0;
                        if (c.ship != null) c.ship.car = null;
                        cars.RemoveAt(i); continue;
                    }
                    if (dd > 720f || (c.driver == 3 && wanted == 0 && dd > 320f && OffScreen(c.x, c.y))) cars.RemoveAt(i);
                }
            }

            // Ghosts are excluded. Kind 3 pedestrians and unwrecked driver-3 cars count as police,
            // and only purpose-0 pedestrians and undriven road cars count toward the civilian
            // targets.
            int nFoot = 0, nCopFoot = 0, nTraffic = 0, nCop = 0;
            foreach (Ped p in peds)
            {
                if (p.ghost) continue;
                if (p.kind == 3) nCopFoot++;
                else if (p.purpose == 0) nFoot++;
            }
            foreach (Car c in cars)
            {
                if (c.shGhost) continue;
                if (c.driver == 3 && !c.wreck) nCop++;
                else if (RoadCar(c.type) && !c.driven) nTraffic++;
            }
            // sc is 1 unless sharing, then up to 3 anchors. Targets scale by (1 + sc) / 2 in
            // integer math: sc 1 keeps them, sc 2 gives about 1.5 times, sc 3 doubles them.
            int sc = shareSending ? Math.Min(3, anchors.Count) : 1;
            if (Following) { nFoot = 9999; nTraffic = 9999; } //a guest's own world is never populated locally
            float ch = Hour();
            bool rush = (ch >= 7f && ch < 9.5f) || (ch >= 16.5f && ch < 19f);
            bool late = ch >= 22f || ch < 5f; //22:00-05:00
            int footTgt = inTown ? (late ? 15 : 48) : (late ? 6 : 16);
            // Rain thins the crowd by up to 55 percent. Example: in town by day with rain 0.5, 48
            // × 0.725 = 34.8 truncates to 34, and with three anchors the scaling gives 34 × 4 / 2
            // = 68.
            footTgt = (int)(footTgt * (1f - 0.55f * rain));
            if (IsZoma() && ch >= 6f && ch < 15f && U.Dist(px, py, (w.market.X + 7) * 16, (w.market.Y + 7) * 16) < 600f) footTgt += 22; //zoma: market day crowd
            int npcTgt = inTown ? (rush ? 38 : (late ? 12 : 28)) : (rush ? 16 : (late ? 5 : 11)); //cars; at night noticeably fewer on the roads
            footTgt = footTgt * (1 + sc) / 2;
            npcTgt = npcTgt * (1 + sc) / 2;
            // init also skips the HiddenFromAll check below, so the starting population may appear
            // in view.
            float minD = init ? 30 : 250; //spawnen aus dem dunkeln (off-screen): min. abstand zum spieler
            if (nFoot < footTgt)
            {
                PickAnchor();
                for (int t = 0; t < 10; t++)
                {
                    // At most one pedestrian is added per call, from up to 10 random points in a
                    // ring of radius minD to 460 around spX, spY, which the end of the previous
                    // call set to the player position.
                    double a = rnd.NextDouble() * Math.PI * 2; float r = minD + (float)rnd.NextDouble() * (460f - minD); float fx = spX + (float)Math.Cos(a) * r, fy = spY + (float)Math.Sin(a) * r;
                    if (!init && !HiddenFromAll(fx, fy)) continue; //nicht im eigenen blick, nicht in einem anderen gesehen
                    int tx = (int)(fx / 16), ty = (int)(fy / 16); byte tt = w.At(tx, ty);
                    if (World.Solid(tt) || World.IsRoad(tt)) continue; //nie im strassenraum spawnen
                    // night is true when StreetsEmpty holds, or after 18:00 with a three-in-four
                    // chance, except on IndependenceEvening; it only blocks kind 0 below.
                    int k = 0; bool night = !IndependenceEvening() && (StreetsEmpty(Hour()) || (Hour() >= 18f && rnd.Next(4) > 0));
                    bool ok = tt == 0 || tt == 1;
                    // Kind is chosen by zone: in town, 1 in 12 picks on tile 0 or 1 become kind 5;
                    // in forest 70 percent become kind 2; elsewhere, on tiles 0, 1 or 7, half the
                    // rolls pick 1, 5, 6 or 7 with weights 40, 30, 12 and 18.
                    if (w.InTown(tx, ty)) k = ok && rnd.Next(12) == 0 ? 5 : 0;
                    else if (w.Forest(tx, ty)) k = rnd.Next(10) < 7 ? 2 : 0;
                    else if (ok || tt == 7)
                    {
                        if (rnd.Next(2) == 0) { int v = rnd.Next(100); k = v < 40 ? 1 : v < 70 ? 5 : v < 82 ? 6 : 7; }
                    }
                    // Outside town, a kind-0 pick is discarded two times in three unless the
                    // player stands in forest.
                    if (k == 0 && !w.InTown(tx, ty) && rnd.Next(3) > 0 && !inForest) continue; //in den wäldern nicht mehr ganz so menschenleer, auch untertags ein paar
                    if (k == 0 && night) continue;
                    if (PedStuckAt(fx, fy + 8)) continue;
                    peds.Add(NewPed(k, fx, fy + 8));
                    break;
                }
            }
            // With no wanted level there is one foot patrol in town when diff is above 0;
            // otherwise the target is wanted plus one, capped by difficulty. Example: diff 1,
            // wanted 2 gives min(3, 4) = 3; diff 0, wanted 5 gives min(5, 3) = 3.
            int footCopTgt = wanted <= 0 ? (inTown && diff > 0 ? 1 : 0) : Math.Min((diff == 0 ? 0 : 1) + wanted, diff == 0 ? 3 : diff == 1 ? 4 : 6);
            if (nCopFoot < footCopTgt) for (int t = 0; t < 10; t++)
                {
                    // Foot police are placed 230 to 350 px from the player, not from spX, and only
                    // need to be off the local screen.
                    double a = rnd.NextDouble() * Math.PI * 2; float d = 230f + (float)rnd.NextDouble() * 120f, fx = px + (float)Math.Cos(a) * d, fy = py + (float)Math.Sin(a) * d; //aus dem dunkeln
                    if (!OffScreen(fx, fy) && !init) continue;
                    byte tt = w.At((int)(fx / 16), (int)(fy / 16));
                    if (World.Solid(tt) || PedStuckAt(fx, fy)) continue;
                    peds.Add(NewPed(3, fx, fy)); break;
                }
            if (nTraffic < npcTgt) { PickAnchor(); SpawnCar(1, init); } //fahrzeuge am eigenen straßennetz
            // spX, spY are updated only after this call's spawning, so the next call's pedestrian
            // ring is centred here.
            spX = px; spY = py;
            SpawnBandits(); SpawnPens(); SpawnThugs(); SpawnPompistes(); EveningTick();
            // On diff 0 police cars lag one level behind and cap at 3, so wanted 1 gives 0; higher
            // difficulties cap at 3 or 4. A 1 in DCarSpawn[diff] chance per call further throttles
            // spawning.
            int nCopT = wanted == 0 ? 0 : diff == 0 ? Math.Min(wanted - 1, 3) : Math.Min(wanted, diff == 1 ? 3 : 4);
            if (nCop < nCopT && rnd.Next(DCarSpawn[diff]) == 0) SpawnCar(3, false);
        }
        /// <summary>
        /// Off-screen means more than 270 px horizontally or 175 px vertically from camX, camY; the
        /// spawn code uses it so entities appear and vanish out of view.
        /// </summary>
        private bool OffScreen(float x, float y) { return Math.Abs(x - camX) > 270f || Math.Abs(y - camY) > 175f; }

        //spawn on the road network (cars only where there is no other car)
        private void SpawnCar(int driver, bool init)
        {
            // Each attempt picks a random edge and a point 10 to 90 percent along it; if all
            // 25 attempts fail, no car is added.
            for (int attempt = 0; attempt < 25; attempt++)
            {
                int[] e = w.edges[rnd.Next(w.edges.Count)];
                Node A = w.nodes[e[0]], B = w.nodes[e[1]];
                float tt = (float)rnd.NextDouble() * 0.8f + 0.1f; //not directly at a junction
                float sx = Math.Sign(B.X - A.X), sy = Math.Sign(B.Y - A.Y);
                // The point is shifted 8 px sideways using the signs of the edge direction.
                // Example: A (0,0) to B (100,0) gives sx 1, sy 0, so the car sits at y + 8 facing
                // angle 0.
                float fx = A.X + (B.X - A.X) * tt - sy * 8, fy = A.Y + (B.Y - A.Y) * tt + sx * 8;
                // Civilian traffic is measured from spX, spY when sharing, police always from the
                // player; the point must lie between the minimum distance and 520 px.
                float proxD = driver == 1 && shareSending ? U.Dist(fx, fy, spX, spY) : U.Dist(fx, fy, px, py);
                if (proxD > 520f) continue;
                if (proxD < (init ? 60 : 260)) continue; //nicht im eigenen sichtbereich spawnen - autos ploppen sonst in der nähe auf
                if (!init && (driver == 1 ? !HiddenFromAll(fx, fy) : !OffScreen(fx, fy))) continue; //never spawn inside someone's view
                // Any existing car within 40 px rejects the point, so spawns never overlap.
                bool occ = false; foreach (Car c in cars) if (U.Dist(c.x, c.y, fx, fy) < 40) { occ = true; break; }
                if (occ) continue;
                Car v = new Car();
                v.x = fx; v.y = fy; v.ang = (float)Math.Atan2(sy, sx); v.driver = driver;
                bool inTown = w.InTown((int)(fx / 16), (int)(fy / 16));
                if (driver == 3) { v.type = 3; v.spd = 40; }
                else
                {
                    int r = rnd.Next(100);
                    // Town weights are type 0 at 40, 1 at 30, 4 at 20 and 2 at 10 percent; in
                    // FarCountry, 30 percent become type 10, and the rest use the rural table.
                    if (inTown) v.type = r < 40 ? 0 : r < 70 ? 1 : r < 90 ? 4 : 2;
                    else if (FarCountry(fx, fy) && r < 30) v.type = 10;
                    else v.type = r < 45 ? 2 : r < 58 ? 1 : r < 72 ? 7 : r < 90 ? 4 : 0;
                    int r2 = rnd.Next(100);
                    // A second roll turns some cars into type 12, 13 or 14; in town this only
                    // applies to type 1, outside town to types 1 and 2.
                    if (v.type == 1 && inTown) v.type = r2 < 22 ? 12 : r2 < 36 ? 13 : r2 < 50 ? 14 : 1;
                    else if ((v.type == 1 || v.type == 2) && !inTown)
                        v.type = r2 < 25 ? 12 : r2 < 45 ? 13 : v.type;
                    // Traffic starts at 70 percent of its type's ai speed and gets one waypoint at
                    // node B, with the same side offset, pulled 14 px back along the edge; in the
                    // example above that is (86, 8), with e[1] as its third element.
                    v.spd = CT[v.type].ai * 0.7f;
                    v.na = e[0]; v.nb = e[1];
                    v.wp.Add(new float[] { B.X - sy * 8 - sx * 14, B.Y + sx * 8 - sy * 14, e[1] });
                }
                // Police cars always use variant 0; other types pick a random entry from their art
                // list. Hit points come from the type table.
                v.variant = v.type == 3 ? 0 : rnd.Next(Art.Car[v.type].Length);
                v.hp = CT[v.type].hp;
                cars.Add(v); return;
            }
        }

        private void UpdateWanted(float dt)
        {
            // Without a wanted level, the arrest timer is held at zero so nothing accumulates.
            if (wanted == 0) { bustT = 0; return; }
            bool seen = PoliceNear(DNear[diff]);
            // Being seen by police within DNear[diff] resets the decay timer; each DDecay[diff]
            // seconds unseen drops one level.
            if (seen) wantedT = 0; else wantedT += dt;
            if (wantedT > DDecay[diff]) { wanted--; wantedT = 0;
                Say(wanted == 0 ? "Tu as semé la police. Tranquille !" : "La police perd ta trace...", System.Drawing.Color.LightGreen); } //police have lost the trail

            bool near = false;
            foreach (Car c in cars)
                if (c.driver == 3 && !c.wreck && !c.shGhost && U.Dist(c.x, c.y, px, py) < (pcar != null ? 30 : 22)) near = true;
            foreach (Ped p in peds)
                if (p.kind == 3 && p.state == 4 && !p.ghost && U.Dist(p.x, p.y, px, py) < 22) near = true;
            // An arrest needs police within 22 px (30 px when in a car) and, in a car, a speed
            // under 22; bustT then grows until the difficulty limit calls Busted. Moving away lets
            // it decay gradually instead of resetting.
            if (near && (pcar == null || Math.Abs(pcar.spd) < 22)) { bustT += dt; if (bustT > (pcar == null ? DBustFoot[diff] : DBustCar[diff])) Busted(); }
            else bustT = Math.Max(0, bustT - dt);
        }
        /// <summary>
        /// Immunity is cleared first so Busted is not ignored.
        /// </summary>
        public void TestBust() { immuneT = 0; wanted = 2; Busted(); }

        private void Busted()
        {
            // Ignored while an overlay is already showing or during post-respawn immunity;
            // overlayDead false later sends Respawn down the police branch.
            if (overlayT > 0 || immuneT > 0) return;
            overlayT = 3.5f; overlayText = "VOASAMBORY !"; overlayDead = false;
            DeathNews(netName + " s'est fait arreter par la police", "Tu t'es fait arreter par la police");
        }
        private void Die()
        {
            if (overlayT > 0) return;
            // Unlike Busted, Die is not blocked by immuneT and clears it.
            overlayT = 3.5f; overlayText = "MATY !"; overlayDead = true; immuneT = 0;
            string what = hurtBy != "" ? hurtBy : "mort mysterieuse";
            // A hurtBy starting with the kill prefix triggers PvpDeathDrop; other deaths reset
            // lastHitId instead.
            if (hurtBy.StartsWith("tue par ")) PvpDeathDrop(); else lastHitId = 0;
            DeathNews(netName + " est mort : " + what, "Tu es mort : " + what);
            hurtBy = "";
        }

        private void Respawn()
        {
            // Interaction state is cleared first so no shop, dialogue or car stays attached across
            // the move.
            inside = null; shop = null; dlg.Clear(); afterDlg = null;
            alarmT = 0; working = false;
            if (pcar != null) { pcar.driver = 0; pcar = null; }
            CancelMission();
            int fine;
            if (overlayDead)
            {
                // The hospital takes a fifth of the money, at least 500, never more than the
                // player has. Examples: 10000 gives 2000, 1000 gives 500, 300 gives 300, so money
                // never goes negative.
                fine = Math.Min(money, Math.Max(500, money / 5));
                px = w.hosp.X; py = w.hosp.Y; health = 100;
                Say("Hopitaly HJRA : frais medicaux -" + fine + " Ar", System.Drawing.Color.Salmon);
            }
            else
            {
                // The police fine is 30 percent with a minimum of 1000, again capped by money;
                // 5000 gives 1500.
                fine = Math.Min(money, Math.Max(1000, money * 3 / 10));
                px = w.pol.X; py = w.pol.Y; health = Math.Max(health, 60f); //60
                Say("Commissariat : amende de -" + fine + " Ar", System.Drawing.Color.Salmon);
                //at the police station the police take the weapons from you
                bool hadW = false;
                // Slots 2 to 9 lose their weapons and ammo; if the selected weapon was one of
                // them, slot 0 is selected.
                for (int i = 2; i < 10; i++) { if (hasW[i]) hadW = true; hasW[i] = false; ammo[i] = 0; }
                if (curW >= 2) curW = 0;
                if (hadW) Say("La police a confisque tes armes a feu !", System.Drawing.Color.Salmon);
            }
            // Raising hunger and thirst to at least 50 also lifts them above the warning
            // thresholds.
            money -= fine; hunger = Math.Max(hunger, 50); thirst = Math.Max(thirst, 50);
            // immuneT 8 backs the message below; Busted ignores arrests during it.
            wanted = 0; wantedT = 0; bustT = 0; drunkT = 0; crimeCd = 0; overlayT = 0; immuneT = 8; punchT = 0; wCd = 0.5f;
            // All 256 key states are cleared so keys held at death or arrest do not keep acting.
            for (int i = 0; i < 256; i++) kd[i] = false;
            camX = px; camY = py;
            // Pedestrians with gPers always survive; other foot police and anyone within 60 px of
            // the new position are removed, as are all non-gPers police cars.
            peds.RemoveAll(p => !p.gPers && (p.kind == 3 || U.Dist(p.x, p.y, px, py) < 60f)); //far-away pedestrians stay
            cars.RemoveAll(c => c.driver == 3 && !c.gPers);
            bullets.Clear();
            Say("Tu as 8 secondes de tranquillite...", System.Drawing.Color.LightGreen);
            // Runs after the hospital coordinates are set, so if no kind 5 building exists the
            // player stays at w.hosp.
            if (overlayDead) WakeInHospital();
        }
        //you wake up at the hospital, not at the police station
        private void WakeInHospital()
        {
            // Only the first kind 5 building is used. The door is the first tile on its bottom row
            // with bit 128 set in M, defaulting to the middle column.
            foreach (Bld b in blds)
            {
                if (b.kind != 5) continue;
                int dx = b.r.X + b.r.Width / 2, dy = b.r.Bottom - 1;
                for (int x = b.r.X; x < b.r.Right; x++) if ((w.M[x, dy] & 128) != 0) { dx = x; break; }
                // The player is placed half a tile across and just over one tile below that row,
                // outside the door, before EnterBuilding.
                px = dx * 16 + 8; py = (dy + 1) * 16 + 10;
                camX = px; camY = py;
                EnterBuilding(b, dx, dy); //through the door
                return;
            }
        }
        private bool CanRun()
        {
            // Running requires the key and some thirst left; the refusal message repeats at most
            // every 4 seconds of gt.
            if (!Key(16)) return false;
            if (thirst > 0) return true;
            if (gt > noRunMsgT) { noRunMsgT = gt + 4; Say("Trop soif pour courir ! Bois quelque chose.", System.Drawing.Color.LightBlue); }
            return false;
        }

        private void Stats(float dt)
        {
            bool running = pcar == null && CanRun();
            if (devGod) { health = 100; hunger = 100; thirst = 100; } // mode dev : invincible
            // Hunger drains 0.2 per second and thirst 0.28, multiplied by 1.6 and 1.8 while
            // running on foot; walking, hunger falls from 50 to 0 in 250 s.
            hunger -= 0.2f * dt * (running ? 1.6f : 1f);
            thirst -= 0.28f * dt * (running ? 1.8f : 1f);
            if (hunger < 0) hunger = 0; if (thirst < 0) thirst = 0;
            // This check handles health already at zero; the last one catches starvation damage
            // applied this tick.
            if (health <= 0) { health = 0; Die(); return; }
            if (hunger <= 0) { health -= STARVE_DMG * dt; hurtBy = "mort de faim"; }
            else if (hunger > 50 && thirst > 50) health = Math.Min(100, health + 0.6f * dt); //well fed AND hydrated: vitality restores just from living
            // Each warning fires below 20 and rearms only above 30, so it shows once per dip.
            if (hunger < 20 && !warnH) { warnH = true; Say("Noana aho... (J'ai faim ! Va au marche)", System.Drawing.Color.Orange); }
            if (hunger > 30) warnH = false;
            if (thirst < 20 && !warnT) { warnT = true;
                Say("Mangetaheta aho... (J'ai soif ! Cherche un puits : a sec, tu ne pourras plus courir)", System.Drawing.Color.LightBlue); }
            if (thirst > 30) warnT = false;
            if (health <= 0) { health = 0; Die(); }
        }

        private void StartTaxi()
        {
            // Tries 60 random nodes; the pickup must be 220 px to 900 px from the player
            // and on a free pixel. If all fail, nothing starts and mState is unchanged.
            for (int i = 0; i < 60; i++)
            {
                Node n = w.nodes[rnd.Next(w.nodes.Count)];
                float d = U.Dist(n.X, n.Y, px, py);
                if (d < 220) continue;
                if (d > 900f) continue;
                mX = n.X + 22; mY = n.Y + 26;
                if (w.SolidPx(mX, mY)) continue; //Startpunkt muss frei sein - sonst läuft der passagier in die wand
                mPassenger = NewPed(0, mX, mY);
                // sayT 999 keeps the call bubble up for the whole wait.
                mPassenger.passenger = true; mPassenger.say = "Taxi !"; mPassenger.sayT = 999f;
                peds.Add(mPassenger);
                mState = 1;
                Say("Un client attend a " + w.Zone(mX, mY) + " (marqueur jaune)", System.Drawing.Color.Gold);
                return;
            }
        }
        private void CancelMission()
        {
            // The waiting passenger is released as an ordinary pedestrian, so normal culling can
            // remove it.
            if (mPassenger != null) { mPassenger.passenger = false; mPassenger.sayT = 0f; }
            mPassenger = null; mState = 0;
        }
        private void UpdateMission()
        {
            if (mState == 0 || pcar == null) return;
            // Both pickup and drop-off trigger within 40 px of the marker at a speed under 50.
            if (U.Dist(pcar.x, pcar.y, mX, mY) < 40 && Math.Abs(pcar.spd) < 50)
            {
                if (mState == 1)
                {
                    // The waiting pedestrian is removed; the destination is a free point 600 to
                    // 2600 px from the player, found in up to 80 node tries.
                    peds.Remove(mPassenger); mPassenger = null;
                    for (int t = 0; t < 80; t++)
                    {
                        Node n = w.nodes[rnd.Next(w.nodes.Count)];
                        float d = U.Dist(n.X, n.Y, px, py);
                        if (d < 600 || d > 2600) continue;
                        float d2x = n.X + 22, d2y = n.Y + 26;
                        if (w.SolidPx(d2x, d2y)) continue; //Zielpunkt muss auch frei sein
                        mX = d2x; mY = d2y;
                        //fare depending on distance
                        mReward = (int)(d / 16 * 45) / 100 * 100 + 500;
                        if (pcar.type == 2) mReward *= 2; //higher fare
                        mDest = w.Zone(mX, mY);
                        mState = 2;
                        string[] msg = { "Salama ! Ento any " + mDest + " azafady.", "Manao ahoana ! Vite, a " + mDest + " !", "Bonjour chauffeur, direction " + mDest + "." };
                        Say("Client : \"" + msg[rnd.Next(msg.Length)] + "\"", System.Drawing.Color.Gold);
                        return;
                    }
                    return;
                }
                //arrived: passenger leaves, money
                money += mReward;
                Say("Course terminee ! Misaotra !  +" + mReward + " Ar", System.Drawing.Color.LightGreen);
                // A new pedestrian stands in for the passenger at the destination, in state 1 with
                // timer 3.
                Ped p = NewPed(0, mX, mY); p.state = 1; p.t = 3f; p.say = "Misaotra !"; p.sayT = 2f; //he thanks you and walks off
                peds.Add(p);
                mState = 0;
            }
        }

        private void AddPart(float x, float y, float vx, float vy, float life, int col, int size)
        {
            // Above 600 particles, new ones are silently dropped, which bounds the per-frame work.
            if (parts.Count > 600) return;
            Part p = new Part(); p.x = x; p.y = y; p.vx = vx; p.vy = vy; p.life = p.max = life; p.col = col; p.size = size;
            parts.Add(p);
        }
        private void Burst(float x, float y, int col, int n)
        {
            for (int i = 0; i < n; i++)
            {
                // Particles fly out in a uniform random direction at speed 30 to 80 and live 0.35
                // s.
                double ang = rnd.NextDouble() * Math.PI * 2; float sp = 30 + (float)rnd.NextDouble() * 50;
                AddPart(x, y, (float)Math.Cos(ang) * sp, (float)Math.Sin(ang) * sp, 0.35f, col, 2);
            }
        }

        //sprite blit with transparency and shade
        private void Blit(Sprite s, int x, int y, bool flip = false, float shade = 1f)
        {
            // x, y are screen coordinates; the target rectangle is clipped to the buffer, si
            // indexes the source row, value 0 is transparent and flip mirrors the source columns.
            int x0 = Math.Max(0, x), y0 = Math.Max(0, y);
            int x1 = Math.Min(480, x + s.W), y1 = Math.Min(270, y + s.H);
            for (int py = y0; py < y1; py++)
            {
                int si = (py - y) * s.W, row = py * 480;
                for (int px = x0; px < x1; px++)
                {
                    int sx = px - x; if (flip) sx = s.W - 1 - sx;
                    int c = s.P[si + sx]; if (c == 0) continue;
                    if (shade != 1f) c = U.Sh(c, shade);
                    buf[row + px] = c;
                }
            }
        }
        private void Shadow(float cx, float cy, float rx, float ry) //under all vehicles
        {
            // The ellipse bounds are converted to screen space and then clamped to the buffer.
            int x0 = (int)(cx - rx) - ox, x1 = (int)(cx + rx) - ox;
            int y0 = (int)(cy - ry) - oy, y1 = (int)(cy + ry) - oy;
            for (int py = Math.Max(0, y0); py <= Math.Min(269, y1); py++)
                for (int px = Math.Max(0, x0); px <= Math.Min(479, x1); px++)
                {
                    float dx = (px + ox + 0.5f - cx) / rx, dy = (py + oy + 0.5f - cy) / ry;
                    // Only pixels whose centre lies inside the ellipse are darkened.
                    if (dx * dx + dy * dy > 1f) continue;
                    int c = buf[py * 480 + px];
                    // Each channel becomes a half plus an eighth of its value, about 62.5 percent,
                    // with alpha forced opaque; the masks stop bits from bleeding between channels
                    // after the shift.
                    buf[py * 480 + px] = -16777216 | ((c >> 1 & 0x7F7F7F) + (c >> 3 & 0x1F1F1F));
                }
        }
        private void FillR(int x, int y, int ww, int hh, int c)
        {
            for (int yy = Math.Max(0, y); yy < Math.Min(270, y + hh); yy++)
                for (int xx = Math.Max(0, x); xx < Math.Min(480, x + ww); xx++) buf[yy * 480 + xx] = c;
        }
        private void Ring(float cx, float cy, float r, int c)
        {
            for (int i = 0; i < 48; i++)
            {
                double a = i * Math.PI * 2 / 48;
                // 48 points on a circle whose y radius is scaled by 0.6, drawn two pixels wide,
                // with each pixel bounds-checked.
                int tx = (int)(cx + Math.Cos(a) * r) - ox, ty = (int)(cy + Math.Sin(a) * r * 0.6) - oy;
                if (tx >= 0 && ty >= 0 && tx < 480 && ty < 270) buf[ty * 480 + tx] = c;
                if (tx + 1 >= 0 && ty >= 0 && tx + 1 < 480 && ty < 270) buf[ty * 480 + tx + 1] = c;
            }
        }

        private void Add(float sortY, Sprite s, int x, int y, bool flip = false, float shade = 1f)
        {
            DI d;
            // Draw items are pooled: the object at index dlN is reused when it exists, and a new
            // one is allocated only past the end of dl.
            if (dlN < dl.Count) d = dl[dlN]; else { d = new DI(); dl.Add(d); }
            dlN++;
            d.y = sortY; d.s = s; d.x = x; d.yy = y; d.flip = flip; d.shade = shade;
        }
        private bool Inter(int tx, int ty)
        {
            // Tiles outside the map and tiles whose T is not 2 never count; a match also needs
            // bits in both mask fields 3 and 12.
            if (tx < 0 || ty < 0 || tx >= World.N || ty >= World.N || w.T[tx, ty] != 2) return false;
            byte m = w.M[tx, ty];
            return (m & 3) != 0 && (m & 12) != 0;
        }
        private bool Zebra(int tx, int ty, byte m, int x, int y)
        {
            // A tile with only one mask field set gets four 2 px stripes, at offsets 1, 5, 9 and
            // 13, when a matching tile lies beside it across that field; returns true when stripes
            // were drawn.
            int wh = U.C(232, 232, 226); bool ns = (m & 3) != 0 && (m & 12) == 0; bool ew = (m & 12) != 0 && (m & 3) == 0;
            if (ns && (Inter(tx - 1, ty) || Inter(tx + 1, ty))) { for (int i = 1; i < 16; i += 4) FillR(x + 5, y + i, 7, 2, wh); return true; }
            if (ew && (Inter(tx, ty - 1) || Inter(tx, ty + 1))) { for (int i = 1; i < 16; i += 4) FillR(x + i, y + 5, 2, 7, wh); return true; }
            return false;
        }
        private void DarkRect(int wx, int wy, int ww, int hh)
        {
            // Takes world coordinates; each pixel maps to its tile with >> 4 (the same as /16) and
            // to the screen through ox, oy.
            for (int yy = wy; yy < wy + hh; yy++)
            {
                int sy = yy - oy; if (sy < 0 || sy >= 270) continue;
                for (int xx = wx; xx < wx + ww; xx++)
                {
                    int sx = xx - ox; if (sx < 0 || sx >= 480) continue;
                    byte t = w.At(xx >> 4, yy >> 4);
                    if (t == 9 || t == 5) continue; //water/roads stay bright
                    int c = buf[sy * 480 + sx];
                    buf[sy * 480 + sx] = -16777216 | ((c >> 1 & 0x7F7F7F) + (c >> 3 & 0x1F1F1F)); //dim
                }
            }
        }
        //thick rotor blade
        private void LineW(float x0, float y0, float x1, float y1, int col, int th)
        {
            // Steps along the longer axis one pixel at a time, stamping a th by th square; the
            // length is clamped to 1 so a zero-length line still draws once.
            float dx = Math.Max(Math.Abs(x1 - x0), Math.Abs(y1 - y0));
            if (dx < 1f) dx = 1f;
            for (int i = 0; i <= dx; i++)
            {
                float tt = i / dx;
                FillR((int)(x0 + (x1 - x0) * tt) - ox, (int)(y0 + (y1 - y0) * tt) - oy, th, th, col);
            }
        }
        //helicopter: rotating main + tail rotor
        private void DrawHeli(Car c)
        {
            // Maps the angle to one of 64 frames; the double modulo keeps negative angles in
            // range. Example: ang -0.1 rounds -1.02 to -1, then (-1 % 64 + 64) % 64 = 63.
            int i = ((int)Math.Round(c.ang / (Math.PI * 2) * 64) % 64 + 64) % 64;
            Sprite hb = Art.Car[5][c.variant][i];
            float liftY = c.y - c.alt;
            // The body is drawn raised by alt and shaded to 0.3 when wrecked; wrecks get no
            // rotors.
            Blit(hb, (int)c.x - hb.W / 2 - ox, (int)liftY - hb.H / 2 - oy, false, c.wreck ? 0.3f : 1f);
            if (c.wreck) return;
            //rotors: long 2-blade beams rotating over the cabin
            float tx = c.x + (float)Math.Cos(c.ang) * 4.5f, ty = liftY + (float)Math.Sin(c.ang) * 4.5f; //rotor mast slightly ahead of the sprite center
            bool spin = c.driver != 0 || c.alt > 0.5f;
            float rot = spin ? gt * 26f : 0.7f; //main rotor spins while in use, otherwise a fixed resting angle
            // Two perpendicular blades 42 px across; while spinning, a lighter copy 0.35 rad
            // behind each is drawn first so the dark blade sits on top.
            for (int j = 0; j < 2; j++)
            {
                double a = rot + j * Math.PI / 2; float rx = (float)Math.Cos(a) * 21f, ry = (float)Math.Sin(a) * 21f;
                if (spin) { double a1 = a - 0.35; float ex1 = (float)Math.Cos(a1) * 21f, ey1 = (float)Math.Sin(a1) * 21f; LineW(tx - ex1, ty - ey1, tx + ex1, ty + ey1, U.C(120, 124, 132), 1); } //blurred rotor disc (ghost blade)
                LineW(tx - rx, ty - ry, tx + rx, ty + ry, U.C(36, 36, 42), 2);
            }
            //rotor hub
            FillR((int)tx - 1 - ox, (int)ty - 1 - oy, 3, 3, U.C(200, 200, 206));
        }

        private void AirportDecals()
        {
            Rectangle a = w.runway;
            // Skips all markings when the runway, with margins of 400 px below and 40 above, is
            // outside the view.
            if (a.Right * 16 < ox || a.X * 16 > ox + 480 || a.Bottom * 16 + 400 < oy || a.Y * 16 - 40 > oy + 270) return;
            int white = U.C(236, 236, 230), yellow = U.C(240, 200, 40);
            int midY = (a.Y + a.Height / 2) * 16;
            // Dashes are 14 px long every 28 px, leaving 56 px clear at each end for the threshold
            // stripes and numbers.
            for (int x = a.X * 16 + 56; x < a.Right * 16 - 56; x += 28) FillR(x - ox, midY - 1 - oy, 14, 2, white); //dashed centerline between the two thresholds (over the concrete)
            for (int i = 0; i < 6; i++)
            {
                // Six stripes 5 px tall at 10 px spacing, starting 5 px below the runway's top
                // edge.
                FillR(a.X * 16 + 10 - ox, a.Y * 16 + 5 + i * 10 - oy, 24, 5, white); //stripes AT the threshold (where the runway starts), towards the center
                FillR(a.Right * 16 - 34 - ox, a.Y * 16 + 5 + i * 10 - oy, 24, 5, white); //same at the far threshold, mirrored inward
            }
            PText(a.X * 16 + 40 - ox, midY - 2 - oy, "07", white);
            PText(a.Right * 16 - 50 - ox, midY - 2 - oy, "25", white);
            FillR(-ox + a.X * 16, a.Y * 16 - oy, a.Width * 16, 1, white); //solid boundary lines over the gray concrete
            FillR(a.X * 16 - ox, a.Bottom * 16 - 1 - oy, a.Width * 16, 1, white);
            // Runs at tile column X + 23 from the runway's bottom edge to ten tiles below its top,
            // as 6 px dashes every 10 px.
            for (int y = a.Bottom * 16; y < (a.Y + 10) * 16; y += 10) FillR((a.X + 23) * 16 - ox, y - oy, 2, 6, yellow); //dashed yellow line
            foreach (PointF h in w.helipads)
            {
                // Radii 13 and 12 together give a two-pixel-thick outline.
                Ring(h.X, h.Y, 13f, yellow);
                Ring(h.X, h.Y, 12f, yellow);
                PText((int)h.X - 1 - ox, (int)h.Y - 3 - oy, "H", white);
            }
        }
    }
}
