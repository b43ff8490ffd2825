/*
 * Adds headless test scenarios, random bandit spawning, adventure HUD text, change-driven
 * automatic saving, rocket flight and blasts, and the chat panel with its message journal to the
 * game. AutoSaveTick runs the autosave: it hashes progress fields with AutoSignature and saves
 * slot 0 when a period elapses, or when the signature changed and a cooldown has passed, but only
 * while AutoStable reports that nothing is open. Rockets are bullets flagged rocket; RocketStep
 * moves them in sub-steps and calls RocketBlast on any hit or timeout. Chat arrives through
 * ChatSend or ChatRead and goes to AddChat, which feeds Journal, whose lines ChatPanel filters by
 * tab through CpShows.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace GasyCity
{
    internal partial class Game
    {
        /// <summary>
        /// Only whether this is null enters AutoSignature, so gaining or losing the car counts as a
        /// progress change for autosave.
        /// </summary>
        public Car ownedCar;

        /// <summary>
        /// True only while the on-screen keyboard is open in chat mode; ChatPanel uses it to
        /// reserve room for the input line and to draw the typing box.
        /// </summary>
        public bool ChatTyping
        {
            get { return kbOpen && kbChat; }
        }

        /// <summary>
        /// Headless scenario: drives a fresh car at speed 150 toward eight standing peds on a
        /// straight in-town road for 30 steps of 0.1 s with W held, then reports how many were
        /// knocked down. The dodge flag sets noDodge for the run only, and noDodge is reset to
        /// false afterwards in both cases.
        /// </summary>
        public string TestRunOver(Action<float> run, bool dodge)
        {
            // Any car the player already drives is released first, so the new test car can become
            // pcar.
            if (pcar != null)
            {
                pcar.driver = 0;
                pcar = null;
            }
            int start = -1;
            // Finds the first node that has a neighbour on the same y at least 25 to its right and
            // lies in town; the outer condition stops once start is set, and break leaves the
            // inner loop.
            for (int n = 0; n < w.nodes.Count && start < 0; n++)
            {
                foreach (int nb in w.nodes[n].nb)
                {
                    if (w.nodes[nb].y == w.nodes[n].y && w.nodes[nb].x - w.nodes[n].x >= 25 && w.InTown(w.nodes[n].x, w.nodes[n].y))
                    {
                        start = n;
                        break;
                    }
                }
            }
            if (start < 0) return "pas de route droite";

            Node node = w.nodes[start];
            // The car starts 20 right and 8 down from the node; the targets are laid out further
            // along +x from this point.
            float roadY = node.Y + 8f;
            float roadX = node.X + 20f;
            Car car = new Car();
            car.type = 1;
            car.variant = 0;
            car.hp = CT[1].hp;
            car.x = roadX;
            car.y = roadY;
            car.ang = 0f;
            car.spd = 150f;
            car.driver = 2;
            cars.Add(car);
            pcar = car;
            px = car.x;
            py = car.y;
            camX = px;
            camY = py;
            // Clearing all peds, and every car except the test car and those whose type Fixed
            // accepts, leaves only the targets and the test car to affect the count.
            peds.Clear();
            cars.RemoveAll(o => o != car && !Fixed(o.type));

            List<Ped> targets = new List<Ped>();
            for (int i = 0; i < 8; i++)
            {
                // Targets are 40 apart starting 70 ahead, with y cycling through three lanes: i=0
                // gives roadY, i=1 gives roadY+4, i=2 gives roadY+8, then the pattern repeats.
                Ped p = NewPed(0, roadX + 70f + i * 40, roadY + 4f + (i % 3 - 1) * 4);
                p.state = 0;
                p.t = 5f;
                peds.Add(p);
                targets.Add(p);
            }
            noDodge = !dodge;
            for (int k = 0; k < 30; k++)
            {
                // W is set again before every step, so it is held for all 30 steps (3 s in total).
                kd[(int)Keys.W] = true;
                run(0.1f);
            }
            kd[(int)Keys.W] = false;
            noDodge = false;

            int down = 0;
            // A target counts as down when it is in state 3 or has been removed from peds.
            foreach (Ped p in targets)
                if (p.state == 3 || !peds.Contains(p)) down++;
            pcar.driver = 0;
            pcar = null;
            return (dodge ? "avec esquive" : "sans esquive") + " : " + down + " / 8 pietons renverses";
        }

        /// <summary>
        /// Headless check: puts the player in a fresh car with 5000 money and 100 health, places
        /// one kind 4 ped 50 to the right, runs 5 s and reports money, health and that ped's state,
        /// so any loss shows against these known starting values. The test car is removed
        /// afterwards.
        /// </summary>
        public string TestDahaloInCar(Action<float> run)
        {
            money = 5000;
            health = 100f;
            wanted = 0;
            Car car = new Car();
            car.type = 1;
            car.hp = CT[1].hp;
            car.x = px;
            car.y = py;
            car.driver = 2;
            cars.Add(car);
            pcar = car;
            // Existing kind 4 peds are removed first, so only the new one can act during the run.
            peds.RemoveAll(q => q.kind == 4);
            Ped bandit = NewPed(4, px + 50f, py);
            bandit.look = Art.NLOOK - 1;
            peds.Add(bandit);
            run(5f);
            string result = "en voiture, 5 s a cote d'un dahalo : argent=" + money + " vie=" + (int)health + " etat dahalo=" + bandit.state;
            pcar.driver = 0;
            pcar = null;
            cars.Remove(car);
            return result;
        }

        /// <summary>
        /// Spawns a pair of kind 4 peds 260 to 380 from the player when fewer than four non-ghost
        /// ones exist, the player's tile passes w.BanditZone, no title or interior is active, and a
        /// 1-in-30 roll succeeds. With three already present, a pair brings the total to five.
        /// </summary>
        private void SpawnBandits()
        {
            int count = 0;
            foreach (Ped p in peds)
                if (p.kind == 4 && !p.ghost) count++;
            // Pixel position divided by 16 gives the tile coordinates that w.BanditZone and w.At
            // take.
            int tx = (int)(px / 16f);
            int ty = (int)(py / 16f);
            if (count >= 4 || !w.BanditZone(tx, ty) || title || inside != null || rnd.Next(30) != 0) return;

            // Up to ten random angles are tried; a point on a tile that World.Solid accepts is
            // skipped, and if all ten fail, nothing spawns on this call.
            for (int tries = 0; tries < 10; tries++)
            {
                double ang = rnd.NextDouble() * Math.PI * 2d;
                float dist = 260f + (float)rnd.NextDouble() * 120f;
                float bx = px + (float)Math.Cos(ang) * dist;
                float by = py + (float)Math.Sin(ang) * dist;
                if (World.Solid(w.At((int)(bx / 16f), (int)(by / 16f)))) continue;
                for (int j = 0; j < 2; j++)
                {
                    // The second ped is offset 14 right and 6 down from the first so the two don't
                    // start on the same spot.
                    Ped p = NewPed(4, bx + j * 14, by + j * 6);
                    p.look = Art.NLOOK - 1;
                    peds.Add(p);
                }
                Say("Des dahalo (voleurs de zebus) rodent dans le coin... Attention !", Color.OrangeRed);
                return;
            }
        }

        /// <summary>
        /// Draws the contract text centred near the top only when ContractText returns non-null;
        /// the line sits at 16 scaled units instead of 6 when mState is positive.
        /// </summary>
        private void AdventureHUD(Graphics g, float s, int dx, int dy, int dw)
        {
            string text = ContractText();
            if (text != null)
                Txt(g, text, fS, Color.FromArgb(255, 220, 120), dx + dw / 2, dy + (mState > 0 ? 16 : 6) * s, 1);
        }

        /// <summary>
        /// The header count is 6 minus TreasuresLeft, while the list walks every Riddles entry and
        /// ticks each one by TreasureFound(i); rows are 9 scaled units apart below the header.
        /// </summary>
        private void AdventureLog(Graphics g, float s, float x, float y, float width)
        {
            int left = TreasuresLeft();
            DText(g, "CARNET D'AVENTURE  -  Tresors de pirates : " + (6 - left) + " / 6 trouves", fS, Color.FromArgb(160, 90, 20), x, y);
            for (int i = 0; i < Riddles.Length; i++)
            {
                bool found = TreasureFound(i);
                DText(g, (found ? "[x] " : "[ ] ") + Riddles[i], fS, found ? Color.FromArgb(40, 140, 60) : Color.FromArgb(70, 60, 50), x + 4f * s, y + (i + 1) * 9 * s);
            }
        }

        public string[] TestMenuItems()
        {
            return Items();
        }

        /// <summary>
        /// Lets a test set the autosave timer directly, for example to AUTO_PERIOD, to reach the
        /// periodic branch of AutoSaveTick.
        /// </summary>
        public void TestAutoT(float t)
        {
            autoT = t;
        }

        /// <summary>
        /// Always false in test mode, so headless runs never report or resume the real slot 0 save.
        /// </summary>
        public static bool AutoSlotExists()
        {
            return !TestMode && File.Exists(SlotPath(0));
        }

        /// <summary>
        /// Folds progress fields into one long with the multiply-by-31 hash, so a change to money,
        /// bank, trade values, inventory, stash, weapons, day, interior, car ownership, deliveries,
        /// solves, contract, momDay, driven car type or cargo almost surely changes the value.
        /// Position and health are not included, so moving around never causes a change-driven
        /// save.
        /// </summary>
        private long AutoSignature()
        {
            long sig = 17L;
            sig = sig * 31L + money;
            sig = sig * 31L + bankMoney;
            sig = sig * 31L + (long)tradeBal;
            sig = sig * 31L + (long)tradeIn;
            for (int i = 0; i < 21; i++)
            {
                sig = sig * 31L + inv[i];
                sig = sig * 31L + stash[i];
            }
            for (int i = 0; i < 10; i++)
                sig = sig * 31L + (hasW[i] ? 1 : 0);
            sig = sig * 31L + day;
            sig = sig * 31L + (inside != null ? 1 + inside.b.id : 0);
            sig = sig * 31L + (ownedCar != null ? 1 : 0);
            sig = sig * 31L + delCount;
            sig = sig * 31L + totalSolved;
            sig = sig * 31L + (contract ? 1 : 0);
            sig = sig * 31L + momDay;
            sig = sig * 31L + (pcar != null ? 1 + pcar.type : 0);
            for (int i = 0; i < 6; i++)
                sig = sig * 31L + cargo[i];
            return sig;
        }

        /// <summary>
        /// True only when the game is started, with no title, pause, overlay, shop, dialog, work,
        /// cfOpen, inventory, PC, ride, splash or keyboard active and the player alive;
        /// AutoSaveTick waits for this before it saves.
        /// </summary>
        private bool AutoStable()
        {
            return started && !title && !paused && overlayT <= 0f && shop == null && dlg.Count == 0 && !working && !cfOpen && !invOpen && !pcOpen && rideState == 0 && health > 0f && splashT <= 0f && !kbOpen;
        }

        private void AutoSaveTick(float dt)
        {
            // The flash fades even in test mode or on the title screen, before the early return.
            if (autoFlashT > 0f) autoFlashT -= dt;
            if (TestMode || !started || title) return;
            // Both timers advance while the game is unstable, so a save that came due during a
            // menu fires as soon as the game settles.
            autoT += dt;
            autoCd -= dt;
            if (!AutoStable()) return;
            long sig = AutoSignature();
            bool changed = !autoSigSet || sig != autoSig;
            // && binds tighter than ||, so the 6 s cooldown gates only the change branch. Example:
            // buying something 2 s after a save changes the signature, but the save waits 4 more
            // seconds; after AUTO_PERIOD, it saves even with no change.
            if (autoT >= AUTO_PERIOD || changed && autoCd <= 0f)
                AutoSaveNow();
        }

        public void AutoSaveNow()
        {
            if (TestMode || !started || title || health <= 0f) return;
            // Signature and timers are recorded before writing, so even a failed SaveSlot is not
            // retried until the next change or period.
            autoSig = AutoSignature();
            autoSigSet = true;
            autoT = 0f;
            autoCd = 6f;
            if (SaveSlot(0))
            {
                autoFlashT = 2.5f;
                // On success, any message starting with the slot 1 save text is removed, so the
                // 2.5 s flash drawn by AutoSaveHud is the only feedback.
                msgs.RemoveAll(m => m.text.StartsWith("Partie sauvegardee (emplacement 1)"));
            }
        }

        /// <summary>
        /// The loaded state becomes the baseline signature with a fresh cooldown, so resuming alone
        /// does not trigger an immediate autosave.
        /// </summary>
        private bool AutoLoad()
        {
            if (!AutoSlotExists()) return false;
            if (!LoadSlot(0)) return false;
            autoSig = AutoSignature();
            autoSigSet = true;
            autoT = 0f;
            autoCd = 6f;
            Say("Bon retour ! Ta partie a ete rechargee (sauvegarde automatique).", Color.Gold);
            return true;
        }

        private void AutoSaveHud(Graphics g, float s, int dx, int dy, int dw)
        {
            if (autoFlashT <= 0f || title) return;
            // Alpha stays 255 until the last second of the 2.5 s flash, then falls linearly:
            // autoFlashT 0.5 gives (int)127.5 = 127.
            int alpha = (int)(255f * Math.Min(1f, autoFlashT));
            Txt(g, "Sauvegarde auto...", fS, Color.FromArgb(alpha, 150, 230, 150), dx + dw - 6f * s, dy + 34f * s, 2);
        }

        private static bool AutoW(int w)
        {
            return w == 4 || w == 6 || w == 8;
        }

        /// <summary>
        /// Launches a rocket bullet at 290 per second along ang with a 1.3 s life, so it flies at
        /// most about 377 before it bursts on timeout. dmg is 0 because harm comes from
        /// RocketBlast; the eight smoke particles are thrown back, opposite the flight.
        /// </summary>
        private void FireRocket(float sx, float sy, float ang)
        {
            Bullet b = new Bullet();
            b.x = sx;
            b.y = sy;
            b.vx = (float)Math.Cos(ang) * 290f;
            b.vy = (float)Math.Sin(ang) * 290f;
            b.life = 1.3f;
            b.dmg = 0f;
            b.owner = 0;
            b.rocket = true;
            bullets.Add(b);
            shake = Math.Max(shake, 4f);
            float cx = (float)Math.Cos(ang), cy = (float)Math.Sin(ang);
            for (int i = 0; i < 8; i++)
                AddPart(sx - cx * 6f, sy - cy * 6f, rnd.Next(-40, 41) - cx * 60f, rnd.Next(-40, 41) - cy * 60f, 0.5f, U.C(200, 200, 200), 3);
        }

        /// <summary>
        /// Moves the rocket in three sub-steps per call so fast flight does not pass through thin
        /// walls, peds or cars; at dt 0.1 each sub-step covers about 9.7. Returns true once
        /// RocketBlast has run, false while the rocket is still flying.
        /// </summary>
        private bool RocketStep(Bullet b, float dt)
        {
            b.life -= dt;
            if (rnd.Next(2) == 0)
                AddPart(b.x - b.vx * 0.03f, b.y - b.vy * 0.03f, rnd.Next(-8, 9), rnd.Next(-8, 9), 0.7f, rnd.Next(3) == 0 ? U.C(255, 170, 60) : U.C(180, 180, 180), 3);
            for (int step = 0; step < 3; step++)
            {
                b.x += b.vx * dt / 3f;
                b.y += b.vy * dt / 3f;
                // Running out of life counts as a hit, so every rocket ends in a blast at its last
                // position.
                bool boom = b.life <= 0f || w.SolidPx(b.x, b.y);
                if (!boom)
                {
                    foreach (Ped p in peds)
                    {
                        // The ped hit box reaches 7 either side in x and 10 in y around p.y - 8;
                        // passengers and state 3 peds are ignored.
                        if (!p.passenger && p.state != 3 && Math.Abs(p.x - b.x) < 7f && Math.Abs(p.y - 8f - b.y) < 10f)
                        {
                            boom = true;
                            break;
                        }
                    }
                }
                if (!boom)
                {
                    foreach (Car c in cars)
                    {
                        // The player's own car and wrecks never stop a rocket, and type 5 cars
                        // with alt above 3 are skipped too.
                        if (c == pcar || c.wreck) continue;
                        if (c.type == 5 && c.alt > 3f) continue;
                        if (U.Dist(c.x, c.y, b.x, b.y) < CT[c.type].rad + 3f)
                        {
                            boom = true;
                            break;
                        }
                    }
                }
                if (!boom && NetNear(b.x, b.y, 9f)) boom = true;
                if (boom)
                {
                    RocketBlast(b.x, b.y, b.tank);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Headless scenario: places the player at a fixed tile offset from w.armB, presses E to
        /// buy there, then fires weapon 5 at a car parked 90 to the right. It records the prompt,
        /// ownership, rockets, money, wreck state and wanted level, with screenshots through shot
        /// between steps.
        /// </summary>
        public string TestBazooka(Action<float> run, Action<string> shot)
        {
            money = 200000;
            wanted = 0;
            health = 100f;
            // Tile to pixel: (X + 11) * 16 + 8 is the horizontal centre of that tile.
            px = (w.armB.X + 11) * 16 + 8;
            py = (w.armB.Y + 9) * 16 + 6;
            camX = px;
            camY = py;
            run(0.3f);
            // The prompt is captured after 0.3 s, before E is pressed, so it shows the stall's
            // offer.
            string result = "etal bazooka : " + prompt;
            hit[(int)Keys.E] = true;
            run(0.05f);
            result += " | achete = " + hasW[5] + ", roquettes = " + ammo[5] + ", argent = " + money;
            shot("ba_armurerie.png");
            Car target = new Car();
            target.type = 1;
            target.hp = CT[1].hp;
            target.x = px + 90f;
            target.y = py - 9f;
            target.driver = 0;
            cars.Add(target);
            curW = 5;
            paim = 0f;
            pdir = 3;
            wCd = 0f;
            hit[(int)Keys.Space] = true;
            run(0.12f);
            shot("bb_roquette.png");
            run(0.5f);
            shot("bc_explosion.png");
            result += " | voiture detruite = " + target.wreck + ", roquettes restantes = " + ammo[5] + ", etoiles = " + wanted;
            run(2f);
            // Wanted is cleared after the run so the blast's star does not carry into later
            // scenarios.
            wanted = 0;
            return result;
        }

        private void RocketBlast(float x, float y)
        {
            RocketBlast(x, y, false);
        }

        /// <summary>
        /// Sends the blast to peers through NetBlast, then shakes, throws 36 particles in three
        /// colour sets, damages cars within 64, affects peds within 56, hurts the player on foot
        /// within 38, and always adds one wanted star. blastKind 2 changes only the texts and the
        /// NetBlast flag here.
        /// </summary>
        private void RocketBlast(float x, float y, bool tank)
        {
            NetBlast(x, y, tank, blastKind == 2);
            shake = Math.Max(shake, 10f);
            for (int i = 0; i < 36; i++)
            {
                double ang = rnd.NextDouble() * Math.PI * 2d;
                float sp = 30f + (float)rnd.NextDouble() * 110f;
                int col = i % 3 == 0 ? U.C(255, 240, 160) : i % 3 == 1 ? U.C(255, 140, 40) : U.C(90, 90, 96);
                AddPart(x, y, (float)Math.Cos(ang) * sp, (float)Math.Sin(ang) * sp - 20f, 0.5f + (float)rnd.NextDouble() * 0.7f, col, i % 3 == 2 ? 5 : 3);
            }
            Burst(x, y, U.C(255, 200, 80), 12);

            // Iterates snapshot copies, so entries that Damage or HitPed add or remove during the
            // loop don't break the enumeration.
            foreach (Car c in cars.ToArray())
            {
                if (c.wreck) continue;
                if (c.type == 5 && c.alt > 3f) continue;
                float d = U.Dist(c.x, c.y, x, y);
                // Car damage falls linearly from 560 at the centre to 140 at the edge: at d 32,
                // 140 + 420 * 0.5 = 350.
                if (d < 64f) Damage(c, 140f + 420f * (1f - d / 64f));
            }
            foreach (Ped p in peds.ToArray())
            {
                if (p.passenger || p.state == 3) continue;
                float d = U.Dist(p.x, p.y - 6f, x, y);
                if (d > 56f) continue;
                // Kinds 1, 2 and 5 to 7 are not hit; they get state 2 for 3 s and are pushed 40%
                // further from the centre, so a ped 20 away ends 28 away. Every other ped goes
                // through HitPed with 14.
                if (p.kind == 1 || p.kind == 2 || p.kind >= 5 && p.kind <= 7)
                {
                    p.state = 2;
                    p.t = 3f;
                    p.x += (p.x - x) * 0.4f;
                    p.y += (p.y - y) * 0.4f;
                }
                else HitPed(p, (Car)null, 14f);
            }
            // Only a player on foot takes this 30 damage; the driven car is not skipped by the car
            // loop above, so a driver's car takes the damage instead.
            if (pcar == null && U.Dist(px, py - 6f, x, y) < 38f)
            {
                health -= 30f;
                hurtBy = tank ? "pris dans l'explosion de son propre obus" : blastKind == 2 ? "pris dans l'explosion de sa grenade" : "pris dans l'explosion d'une roquette";
                Say("Trop pres de l'explosion !", Color.OrangeRed);
            }
            AddWanted(1, blastKind == 2 ? "Explosion de grenade !" : "Explosion de roquette !");
        }

        /// <summary>
        /// Shows forMe locally as a system line with an empty sender, which AddChat files as
        /// journal kind 2, and broadcasts forOthers as a system packet when networked.
        /// </summary>
        private void DeathNews(string forOthers, string forMe)
        {
            AddChat("", forMe, true, true);
            if (netOn && netSock != null) SendChatPacket(forOthers, true);
        }

        /// <summary>
        /// Appends a timestamped line unless the text is empty or equal to the last line's text, so
        /// a repeat in a row is kept once. The journal is capped at 150 lines by dropping the
        /// oldest.
        /// </summary>
        private void Journal(int kind, string who, string text)
        {
            if (string.IsNullOrEmpty(text)) return;
            if (journal.Count > 0 && journal[journal.Count - 1].text == text) return;
            JLine line = new JLine();
            line.time = DateTime.Now.ToString("HH:mm");
            line.who = who ?? "";
            line.text = text;
            line.kind = kind;
            journal.Add(line);
            if (journal.Count > 150) journal.RemoveAt(0);
            // While the panel is scrolled back and the new line belongs to the current tab,
            // cpScroll grows by one so the same lines stay on screen.
            if (chatPanel && cpScroll > 0 && CpShows(line)) cpScroll++;
        }

        /// <summary>
        /// Tab 1 shows chat kinds 0 and 1 plus server kind 3, tab 2 shows deaths (kind 2), tab 3
        /// shows kinds 3 and above, and tab 0 or any other value shows everything.
        /// </summary>
        private bool CpShows(JLine j)
        {
            if (cpTab == 1) return j.kind <= 1 || j.kind == 3;
            if (cpTab == 2) return j.kind == 2;
            return cpTab != 3 || j.kind >= 3;
        }

        public void OpenChat()
        {
            chatPanel = true;
            cpScroll = 0;
            ClearHits();
            if (HasKeyChars && netOn) StartChatInput();
        }

        private void ChatPanelKeys()
        {
            // Adding 3 mod 4 steps left with wrap, so tab 0 goes to 3; scroll resets because each
            // tab lists a different number of lines.
            if (Hit((int)Keys.Left)) { cpTab = (cpTab + 3) % 4; cpScroll = 0; }
            if (Hit((int)Keys.Right)) { cpTab = (cpTab + 1) % 4; cpScroll = 0; }
            // Up scrolls toward older lines; the upper bound is applied in ChatPanel at draw time.
            if (Hit((int)Keys.Up)) cpScroll++;
            if (Hit((int)Keys.Down)) cpScroll = Math.Max(0, cpScroll - 1);
            if (Hit((int)Keys.PageUp)) cpScroll += 8;
            if (Hit((int)Keys.PageDown)) cpScroll = Math.Max(0, cpScroll - 8);
        }

        /// <summary>
        /// Esc or T closes the panel. E or Enter shows a hint when offline; with HasKeyChars it
        /// starts typing, otherwise it opens the quick-message menu.
        /// </summary>
        private void ChatPanelInput()
        {
            ChatPanelKeys();
            if (Hit((int)Keys.Escape) || Hit((int)Keys.T))
            {
                chatPanel = false;
                return;
            }
            if (Hit((int)Keys.E) || Hit((int)Keys.Enter))
            {
                if (!netOn)
                {
                    Say("Pour ecrire : Echap > Multijoueur > \"Monde public\" (ou une partie en ligne).", Color.Salmon);
                    return;
                }
                if (HasKeyChars)
                {
                    StartChatInput();
                    return;
                }
                OpenChatMenu();
            }
        }

        private void ChatTypingInput()
        {
            if (chatPanel) ChatPanelKeys();
            // Esc is sampled before KeyboardInput runs; with the panel open it also closes the
            // panel, and if typing ended some other way, input restarts so the panel stays in
            // typing mode.
            bool esc = Hit((int)Keys.Escape);
            KeyboardInput();
            if (chatPanel)
            {
                if (esc)
                {
                    chatPanel = false;
                    return;
                }
                if (!kbOpen) StartChatInput();
            }
        }

        private void ChatPanel(Graphics g, float s, int dx, int dy, int dw, int dh)
        {
            float x0 = dx + dw * 0.06f;
            float y0 = dy + dh * 0.07f;
            float pw = dw * 0.88f;
            float ph = dh * 0.78f;
            using (SolidBrush back = new SolidBrush(Color.FromArgb(250, 12, 16, 28)))
                g.FillRectangle(back, x0, y0, pw, ph);
            using (Pen border = new Pen(Color.FromArgb(90, 150, 220), 1.5f * s))
                g.DrawRectangle(border, x0, y0, pw, ph);

            string mode = !netOn ? "hors ligne" : InWorld ? "MONDE PUBLIC (tout le monde voit tes messages)" : "partie en ligne";
            Txt(g, "CHAT  -  " + mode, fM, Color.White, x0 + 8f * s, y0 + 5f * s, 0);

            float tabX = x0 + 8f * s;
            float tabY = y0 + 20f * s;
            for (int k = 0; k < CpTabs.Length; k++)
            {
                float tabW = 52f * s;
                bool sel = k == cpTab;
                using (SolidBrush tb = new SolidBrush(sel ? Color.FromArgb(60, 130, 220) : Color.FromArgb(40, 48, 66)))
                    g.FillRectangle(tb, tabX, tabY, tabW, 11f * s);
                Txt(g, CpTabs[k], fS, sel ? Color.White : Color.Silver, tabX + tabW / 2f, tabY + 1.5f * s, 1);
                tabX += tabW + 4f * s;
            }

            List<JLine> lines = new List<JLine>();
            foreach (JLine j in journal)
                if (CpShows(j)) lines.Add(j);

            float lineH = 9f * s;
            float top = tabY + 15f * s;
            // While typing, the list stops 12 scaled units higher to leave room for the input box.
            float bottom = y0 + ph - (ChatTyping ? 30 : 18) * s;
            int rows = Math.Max(1, (int)((bottom - top) / lineH));
            // Scroll is clamped so the view can't go past the oldest line: with 50 lines and 20
            // rows it stays within 0 to 30.
            cpScroll = Math.Max(0, Math.Min(cpScroll, Math.Max(0, lines.Count - rows)));
            // last is the newest visible line, counting back cpScroll from the end, and first
            // fills up to rows lines above it: 50 lines, 20 rows and cpScroll 5 show indices 25 to
            // 44.
            int last = lines.Count - 1 - cpScroll;
            int first = Math.Max(0, last - rows + 1);
            if (lines.Count == 0)
                Txt(g, cpTab == 2 ? "Aucune mort pour l'instant." : "Rien pour l'instant. Les messages, morts et infos s'afficheront ici.", fS, Color.Gray, x0 + 10f * s, top, 0);

            float ly = top;
            // The character limit is estimated from the panel width at 4.6 scaled units per
            // character, never below 30; longer lines are cut and end in "...".
            int maxLen = Math.Max(30, (int)(pw / (4.6f * s)));
            for (int i = first; i <= last; i++)
            {
                JLine j = lines[i];
                Color col = j.kind == 0 ? Color.FromArgb(255, 236, 150)
                    : j.kind == 1 ? Color.FromArgb(200, 230, 255)
                    : j.kind == 2 ? Color.FromArgb(255, 120, 110)
                    : j.kind == 3 ? Color.FromArgb(255, 170, 90)
                    : Color.FromArgb(170, 200, 170);
                string tag = j.kind == 2 ? "[MORT] " : j.kind == 3 ? "[SERVEUR] " : j.kind == 4 ? "[INFO] " : "";
                string text = "[" + j.time + "] " + tag + (j.kind <= 1 ? j.who + " : " : "") + j.text;
                if (text.Length > maxLen) text = text.Substring(0, maxLen - 3) + "...";
                Txt(g, text, fS, col, x0 + 10f * s, ly, 0);
                ly += lineH;
            }
            if (cpScroll > 0)
                Txt(g, "(plus recent en bas : fleche BAS)", fS, Color.Gray, x0 + pw - 8f * s, y0 + 6f * s, 2);

            if (ChatTyping && HasKeyChars)
            {
                float iy = y0 + ph - 26f * s;
                using (SolidBrush ib = new SolidBrush(Color.FromArgb(220, 30, 36, 52)))
                    g.FillRectangle(ib, x0 + 6f * s, iy, pw - 12f * s, 12f * s);
                // The cursor blinks as the parity of cuSpin * 2 flips every 0.5 s; cuSpin advances
                // only while typing.
                Txt(g, "Message : " + chatText + ((((int)(cuSpin * 2f)) & 1) == 0 ? "_" : " "), fS, Color.White, x0 + 10f * s, iy + 1.5f * s, 0);
                Txt(g, "ENTREE envoyer   <- -> onglets   HAUT/BAS defiler   Echap fermer", fS, Color.Silver, x0 + pw / 2f, y0 + ph - 12f * s, 1);
                return;
            }
            if (HasKeyChars)
            {
                Txt(g, (netOn ? "ENTREE ecrire   " : "") + "<- -> onglets   HAUT/BAS defiler   Echap / T fermer", fS, Color.Silver, x0 + pw / 2f, y0 + ph - 12f * s, 1);
                return;
            }
            Txt(g, (netOn ? "E : ecrire / messages rapides   " : "") + "<- -> onglets   HAUT/BAS defiler   CHAT / Retour : fermer", fS, Color.Silver, x0 + pw / 2f, y0 + ph - 12f * s, 1);
        }

        /// <summary>
        /// Builds a shop-style menu whose first entry starts typing, followed by one entry per
        /// ChatQuick string that sends it; each action clears shop before acting.
        /// </summary>
        private void OpenChatMenu()
        {
            OpenShop("Messages", () =>
            {
                List<ShopItem> items = new List<ShopItem>();
                items.Add(new ShopItem("Ecrire un message...", 0, () =>
                {
                    shop = null;
                    StartChatInput();
                    return false;
                }));
                foreach (string quick in ChatQuick)
                {
                    string msg = quick;
                    items.Add(new ShopItem(msg, 0, () =>
                    {
                        shop = null;
                        ChatSend(msg);
                        return false;
                    }));
                }
                items.Add(new ShopItem("Fermer", 0, null));
                return items;
            });
        }

        private void StartChatInput()
        {
            // When NativeText is set, its callback stores the text under nativeLock in case it
            // arrives from another thread, and ChatTick later takes it and sends it. Otherwise the
            // on-screen keyboard opens in chat mode with an empty text, at key 0,0, with caps off.
            if (NativeText != null)
            {
                NativeText("Message aux joueurs", "", t =>
                {
                    lock (nativeLock) nativeChat = t;
                });
                ClearHits();
                return;
            }
            kbChat = true;
            kbOpen = true;
            chatText = "";
            kbX = 0;
            kbY = 0;
            kbCaps = false;
            ClearHits();
        }

        public void ChatSend(string text)
        {
            // Trims, ignores empty text and cuts to 70 characters, the same limit ChatRead applies
            // on receipt.
            text = (text ?? "").Trim();
            if (text == "") return;
            if (text.Length > 70) text = text.Substring(0, 70);
            if (!netOn || netSock == null)
            {
                Say("Multijoueur desactive : message non envoye.", Color.Salmon);
                return;
            }
            SendChatPacket(text, false);
            AddChat("Toi", text, true, false);
            // The player's own line is kept for 5 s, counted down in ChatTick, alongside the
            // peers' say timers.
            mySay = text;
            mySayT = 5f;
        }

        /// <summary>
        /// Writes ChatMagic, netId, a new chatSeq, name, text, session and the sys flag; ChatRead
        /// reads them back in this order after skipping the first 4 bytes. Each packet is broadcast
        /// twice, and receivers drop the copy by id and seq.
        /// </summary>
        private void SendChatPacket(string text, bool sys)
        {
            chatSeq++;
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            bw.Write(ChatMagic);
            bw.Write(netId);
            bw.Write(chatSeq);
            bw.Write(netName);
            bw.Write(text);
            bw.Write(netSession);
            bw.Write(sys);
            bw.Flush();
            byte[] packet = ms.ToArray();
            for (int i = 0; i < 2; i++)
                NetBroadcast(packet, null);
        }

        /// <summary>
        /// Accepts a packet only when networked, in the same session, not sent by this player, and
        /// either in the public world or from a known peer. Session and sys are optional trailing
        /// fields that default to 0 and false; any parse error is swallowed and the packet is
        /// dropped.
        /// </summary>
        private void ChatRead(byte[] data, int len)
        {
            try
            {
                BinaryReader br = new BinaryReader(new MemoryStream(data, 4, len - 4));
                int id = br.ReadInt32();
                if (id == netId) return;
                int seq = br.ReadInt32();
                string who = br.ReadString();
                string text = br.ReadString();
                int session = br.BaseStream.Position < br.BaseStream.Length ? br.ReadInt32() : 0;
                bool sys = br.BaseStream.Position < br.BaseStream.Length && br.ReadBoolean();
                if (!netOn || session != netSession || !InWorld && !netPeers.ContainsKey(id)) return;
                // id * 1,000,000 + seq identifies one message (id 7, seq 12 gives 7000012), so the
                // second copy of a broadcast fails chatSeen.Add and is ignored.
                long key = id * 1000000L + seq;
                if (!chatSeen.Add(key)) return;
                // Incoming names are cut to 16 characters and texts to 70, so long values from a
                // peer can't widen the display.
                if (who.Length > 16) who = who.Substring(0, 16);
                if (text.Length > 70) text = text.Substring(0, 70);
                AddChat(who, text, false, sys);
                if (sys)
                {
                    Say(text, Color.Salmon);
                    return;
                }
                NetPlayer peer;
                if (netPeers.TryGetValue(id, out peer))
                {
                    peer.say = text;
                    peer.sayT = 5f;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Keeps the last 30 lines for on-screen display and files each one in the journal: own
        /// messages as kind 1, others as 0, system lines from "Serveur" as 3 and other system lines
        /// as 2.
        /// </summary>
        private void AddChat(string who, string text, bool me, bool sys)
        {
            ChatLine line = new ChatLine();
            line.who = who;
            line.text = text;
            line.t = 0f;
            line.me = me;
            line.sys = sys;
            chat.Add(line);
            if (chat.Count > 30) chat.RemoveAt(0);
            Journal(sys ? (who == "Serveur" ? 3 : 2) : (me ? 1 : 0), who, text);
        }

        private void ChatTick(float dt)
        {
            // nativeChat is swapped out under the lock, so each natively typed text is sent
            // exactly once; then chat lines age and the say timers count down.
            string pending;
            lock (nativeLock)
            {
                pending = nativeChat;
                nativeChat = null;
            }
            if (!string.IsNullOrEmpty(pending)) ChatSend(pending);
            foreach (ChatLine line in chat)
                line.t += dt;
            if (mySayT > 0f) mySayT -= dt;
            foreach (NetPlayer peer in netPeers.Values)
                if (peer.sayT > 0f) peer.sayT -= dt;
            if (ChatTyping) cuSpin += dt;
        }
    }
}
