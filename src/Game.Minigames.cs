/*
 * Draws a pulsing gold dot on the minimap, runs the jetpack (J toggles flight, each frame moves
 * the player and burns fuel, altitude eases up or down, sprites and particles are drawn), handles
 * multiplayer sleep by rebroadcasting a sleeping flag until every counted player sleeps, and runs
 * two betting minigames. The minigames share the mg* fields: GameStall opens one through OpenMini,
 * MiniInput routes each frame to ZebuInput or MoraInput by mgOpen, and MiniScreen draws the
 * matching screen. Both games step mgPhase from 0 (choose and pay) to 1 (race or fight, Escape
 * ignored) to 2 (result; E returns to 0). DrawJetpack calls JetArt before it reads the cached
 * jetpack sprites.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.IO;

namespace GasyCity
{
    internal partial class Game
    {
        private void GoldMinimap(Func<float, float, PointF> P, Graphics g, float s)
        {
            // Nothing is drawn unless GoldDay holds and goldTakenWeek differs from GoldWeek.
            if (!GoldDay || goldTakenWeek == GoldWeek) return;
            // pastille dorée pulsée sur le point amassé
            PointF gp = GoldSpot();
            // The point from GoldSpot is passed through P, and the dot is centred on the result.
            PointF gm = P(gp.X, gp.Y);
            // The radius swings between 1.5*s and 3.5*s as gt advances. For example, at gt = 0 it
            // is 2.5*s.
            float pulse = (2.5f + (float)Math.Sin(gt * 6f)) * s;
            using (SolidBrush br = new SolidBrush(Color.Gold))
                g.FillEllipse(br, gm.X - pulse, gm.Y - pulse, pulse * 2, pulse * 2);
            // The pen width is floored at 1, so the outline keeps a visible width even when s is
            // very small.
            using (Pen pn = new Pen(Color.Black, Math.Max(1f, s * 0.6f)))
                g.DrawEllipse(pn, gm.X - pulse, gm.Y - pulse, pulse * 2, pulse * 2);
        }

        // ------------------------------------------------------------------
        // JETPACK (recharge à l'armurerie)
        // État : hasJet (détenu), jetOn (volant), panim clampé quand jetOn.
        // Vol : touche J (depuis le sol). Pas d'arme ni d'intérieurs en vol.
        // ------------------------------------------------------------------
        public bool HasJet { get { return hasJet && pcar == null && inside == null; } }

        private void JetKeys()
        {
            // Without a jetpack, or while in a car or an interior, J does nothing. Getting into a
            // car while flying also clears jetOn and drops jetAlt to 0 at once, skipping the
            // gradual descent.
            if (!hasJet || pcar != null || inside != null) { if (jetOn && pcar != null) { jetOn = false; jetAlt = 0f; } return; }
            if (!Hit(Keys.J)) return;
            if (jetOn)
            {
                // Landing needs Walk to accept the current spot. Otherwise the flight simply
                // continues and only a message is shown.
                if (!Walk(px, py)) { Say("Impossible d'atterrir ici (eau, arbre ou batiment) !", Color.Salmon); return; }
                jetOn = false; JetDust(); Say("Atterrissage.", Color.LightSkyBlue);
                return;
            }
            // Take-off needs at least 5 fuel. At the hovering burn of 1.3 per second, 5 fuel lasts
            // only about 3.8 seconds.
            if (jetFuel < 5f) { Say("Jetpack vide ! Recharge-le a l'armurerie (" + Fmt(JET_REFUEL) + " Ar).", Color.Salmon); return; }
            // shake is raised to at least 1.5 but is never lowered if it is already larger.
            jetOn = true; JetDust(); shake = Math.Max(shake, 1.5f);
            Say("JETPACK ! Fleches pour voler, J pour atterrir. (pas d'arme en vol)", Color.Gold);
        }

        private void JetMove(float dt)
        {
            float ix = 0, iy = 0;
            if (Key(Keys.Left) || Key(Keys.A) || Key(Keys.Q)) ix -= 1;
            if (Key(Keys.Right) || Key(Keys.D)) ix += 1;
            if (Key(Keys.Up) || Key(Keys.W) || Key(Keys.Z)) iy -= 1;
            if (Key(Keys.Down) || Key(Keys.S)) iy += 1;
            // Input is normalised so that diagonals are not faster. Up+Right gives (1,-1), of
            // length 1.414, which becomes about (0.707,-0.707).
            float l = (float)Math.Sqrt(ix * ix + iy * iy);
            if (l > 0.1f)
            {
                ix /= l; iy /= l; paim = (float)Math.Atan2(iy, ix);
                // Holding Shift gives 230 units per second instead of 160.
                float sp = (Key(Keys.ShiftKey) ? 230f : 160f);
                // Both axes are clamped to the range from 40 to World.N*16-40.
                px = Math.Max(40f, Math.Min((float)(World.N * 16 - 40), px + ix * sp * dt));
                py = Math.Max(40f, Math.Min((float)(World.N * 16 - 40), py + iy * sp * dt));
                // The horizontal direction wins only when it is strictly larger, so an exact
                // diagonal picks the vertical one. The values are 0 for down, 1 for up, 2 for left
                // and 3 for right.
                if (Math.Abs(ix) > Math.Abs(iy)) pdir = (ix < 0 ? 2 : 3); else pdir = (iy < 0 ? 1 : 0);
            }
            // While flying, panim is held at 0, or at 0.01 when moving, instead of advancing.
            panim = 0f; jetMoving = l > 0.1f; if (jetMoving) panim = 0.01f;
            if (jetWarnT > 0f) jetWarnT -= dt;
            // carburant
            jetFuel -= dt * (jetMoving ? 1.9f : 1.3f);
            // Running dry clears jetOn directly, and JetAlt then brings the altitude down over the
            // next frames.
            if (jetFuel <= 0f) { jetFuel = 0f; jetOn = false; Say("Le jetpack n'a plus de carburant !", Color.OrangeRed); }
        }

        private static void JetArt()
        {
            // The sprites are stored in static fields, so they are built only on the first call
            // and shared afterwards.
            if (jetSpr != null) return;
            int steel = U.C(150, 156, 168), dk = U.C(64, 68, 80), hi = U.C(214, 220, 230), red = U.C(205, 45, 35);
            // deux réservoirs (vue de dos ou de face)
            Sprite s0 = new Sprite(10, 11);
            s0.Rect(0, 1, 4, 9, steel); s0.Rect(6, 1, 4, 9, steel);
            s0.Rect(0, 1, 1, 9, hi); s0.Rect(6, 1, 1, 9, hi);
            s0.Rect(3, 1, 1, 9, dk); s0.Rect(9, 1, 1, 9, dk);
            s0.Rect(0, 0, 4, 1, dk); s0.Rect(6, 0, 4, 1, dk);
            s0.Rect(4, 3, 2, 5, dk);                 // cage centrale
            s0.Rect(0, 5, 4, 1, red); s0.Rect(6, 5, 4, 1, red);
            s0.Rect(1, 10, 2, 1, dk); s0.Rect(7, 10, 2, 1, dk);
            // vue de profil : un seul bloc
            Sprite s1 = new Sprite(5, 11);
            s1.Rect(0, 1, 5, 9, steel);
            s1.Rect(0, 1, 1, 9, hi); s1.Rect(4, 1, 1, 9, dk);
            s1.Rect(0, 0, 5, 1, dk);
            s1.Rect(0, 5, 5, 1, red);
            s1.Rect(1, 10, 3, 1, dk);
            jetSpr = new[] { s0, s1 };
            // flammes : 4 trames de hauteur différente, du blanc au bord au rouge à la pointe
            jetFlame = new Sprite[4];
            for (int f = 0; f < 4; f++)
            {
                // The flame heights are 4, 7, 10 and 13 rows. DrawJetpack uses frames 0 to 1 when
                // hovering and frames 2 to 3 when moving.
                int h = 4 + f * 3;
                Sprite fl = new Sprite(3, h);
                for (int y = 0; y < h; y++)
                {
                    // t runs from 0 at the top row to 1 at the bottom, and h is always at least 4,
                    // so h-1 is never zero. With h = 4 the rows get t = 0, 0.33, 0.67 and 1, one
                    // in each colour band.
                    float t = (float)y / (h - 1);
                    int c = t < 0.25f ? U.C(255, 255, 225) : t < 0.5f ? U.C(255, 220, 80) : t < 0.8f ? U.C(255, 140, 30) : U.C(215, 90, 20);
                    // Rows are 3 wide for t below 0.65, then 1 wide. (3-hw)/2 gives an offset of 0
                    // or 1, which centres the narrow tip.
                    int hw = t < 0.65f ? 3 : 1;
                    fl.Rect((3 - hw) / 2, y, hw, 1, c);
                }
                jetFlame[f] = fl;
            }
        }

        /// <summary>
        /// The sway is plus or minus 1.3, and its phase is shifted by x so that things at different
        /// x values bob out of step.
        /// </summary>
        private float JetBob(float x) { return (float)Math.Sin(gt * 5f + x * 0.013f) * 1.3f; }

        private void DrawJetpack(float x, float y, float alt, int dir, bool moving, float sortY)
        {
            JetArt();
            // alt raises everything drawn here above the ground position y.
            float baseY = y - alt;                 // ces pieds-là sont en l'air
            bool side = (dir == 2 || dir == 3), up = (dir == 1);
            Sprite s = jetSpr[side ? 1 : 0];
            // The side sprite is placed at x+1 for dir 2 and at x-6 for dir 3, and the 10-wide
            // front sprite at x-5. Only dir 3 passes true to Add's flag.
            int dx = side ? (int)x + (dir == 2 ? 1 : -6) : (int)x - 5;   // côté défini : dir 2=gauche, 3=droite
            int dyv = (int)baseY - 16;
            // The pack's key is sortY+0.05 when facing up (dir 1) and sortY-0.05 otherwise. The
            // flames below use +0.04 and -0.06.
            Add(sortY + (up ? 0.05f : -0.05f), s, dx - ox, dyv - oy, dir == 3, 1f);
            // flammes : trame alternée chaque frame, plus longues en mouvement
            int fi = ((int)(gt * 18f + x) & 1) + (moving ? 2 : 0);
            Sprite fl = jetFlame[fi];
            // There is one nozzle for side views and two for front views, at dx+2 and dx+8,
            // roughly under each tank.
            float[] nx = side ? new[] { dx + 2.5f } : new[] { dx + 2f, dx + 8f };
            foreach (float b in nx)
            {
                // Flames start at the bottom of the tank sprite, and particles spawn at the flame
                // tip fy.
                int by = dyv + 11;
                Add(sortY + (up ? 0.04f : -0.06f), fl, (int)b - 1 - ox, by - oy, false, 1f);
                float fy = by + fl.H;
                // rnd.Next(1) is always 0, so a moving jetpack emits a spark from each nozzle
                // every frame, and a hovering one about half the time. Smoke appears in about one
                // frame out of four.
                if (rnd.Next(moving ? 1 : 2) == 0)
                    AddPart(b + rnd.Next(-1, 2), fy, rnd.Next(-12, 13), 60 + rnd.Next(40), 0.22f, rnd.Next(2) == 0 ? U.C(255, 210, 70) : U.C(255, 110, 30), 2);
                if (rnd.Next(4) == 0)
                    AddPart(b + rnd.Next(-2, 3), fy + 2, rnd.Next(-10, 11), 18 + rnd.Next(30), 0.7f, rnd.Next(2) == 0 ? U.C(175, 175, 180) : U.C(130, 130, 136), 3);
            }
        }

        private void JetDust()
        {
            // 18 dust particles leave in random directions at 40 to 90 units per second. Their
            // vertical speed is scaled by 0.45, which flattens the burst into an ellipse.
            for (int i = 0; i < 18; i++)
            {
                double a = rnd.NextDouble() * Math.PI * 2; float sp = 40f + (float)rnd.NextDouble() * 50f;
                AddPart(px, py, (float)Math.Cos(a) * sp, (float)Math.Sin(a) * sp * 0.45f, 0.55f, rnd.Next(2) == 0 ? U.C(196, 170, 130) : U.C(160, 140, 110), 3);
            }
            // Six extra sparks start 4 units above py with mostly upward-biased random speeds.
            for (int i = 0; i < 6; i++)
                AddPart(px + rnd.Next(-3, 4), py - 4, rnd.Next(-20, 21), 40 + rnd.Next(30), 0.30f, U.C(255, 180, 60), 2);
        }

        private void JetAlt(float dt)
        {
            // The altitude moves a fraction min(1, dt*5) of the way toward 18 when flying, or
            // toward 0 otherwise. At dt = 0.016 the fraction is 0.08, so the first frame lifts it
            // from 0 to 1.44.
            jetAlt += ((jetOn ? 18f : 0f) - jetAlt) * Math.Min(1f, dt * 5f);
            // Values under 0.2 snap to exactly 0, so the endless approach toward 0 ends.
            if (jetAlt < 0.2f) jetAlt = 0f;
        }

        // La machine « trop pleine » : on ne peut pas manger si on n'a plus faim.
        // h<=0 : pas de faim à combler ; t<=0 : pas de notion de soif ici.
        public bool TooFull(float h, float t)
        {
            // Refusal needs hunger to have reached FULL_AT. When t > 0, thirst must also have
            // reached it, so an item with both stays allowed while either gauge is lower.
            if (h <= 0 || hunger < FULL_AT) return false;
            if (t > 0 && thirst < FULL_AT) return false;
            Say("Voky aho ! (Je n'ai plus faim)", Color.Orange);
            return true;
        }

        // Remplit le réservoir. Retourne true si fait.
        public bool JetRefuel()
        {
            // A tank at 99 or more counts as full. false means nothing was done.
            if (!hasJet || jetFuel >= 99f) return false;       // pas de jetpack, ou déjà plein
            jetFuel = 100f;
            Say("Jetpack recharge : 100 %", Color.LightGreen);
            return true;
        }

        // ---- DORMIR (multijoueur) : la nuit passe quand tous les joueurs dorment ----
        private bool SleepMulti()
        {
            // Outside network play this returns false and changes nothing.
            if (!netOn) return false;
            // Resetting sleepSendT to 0 makes the next SleepTick in the world broadcast at once.
            sleepWait = true; sleepSendT = 0f;
            Say("Tu te couches. La nuit passera quand tous les joueurs dormiront.", Color.LightSkyBlue);
            return true;
        }
        private void SleepCount(out int n, out int tot)
        {
            // The local player counts as 1 in tot and in n only while sleepWait is set. Bots are
            // skipped, and so is the peer whose id equals netSession while InWorld. For example,
            // the local player asleep, two humans of which one sleeps, and one bot give n = 2 and
            // tot = 3.
            n = sleepWait ? 1 : 0; tot = 1;
            foreach (NetPlayer p in netPeers.Values)
                if (!(InWorld && p.id == netSession) && !IsBot(p)) { tot++; if (p.sleeping) n++; }
        }
        private void SleepTick(float dt)
        {
            if (!sleepWait) return;
            float h = Hour();
            // Offline, WakeUp(false) ends the wait without the rest bonus. Online, an hour between
            // 6 and 20 ends it with the bonus.
            if (!netOn || (h >= 6f && h < 20f && h > 0f)) { WakeUp(netOn); return; }   // la matinée arrive
            if (Hit(Keys.Escape) || Hit(Keys.Back)) { sleepWait = false; ClearHits(); Say("Tu te leves.", Color.Silver); return; }
            int n, tot; SleepCount(out n, out tot);
            // Only netRole 1 moves the clock forward. Others stay waiting until their own Hour
            // falls in the morning range checked above.
            if (netRole == 1 && n == tot)
            {   // tout le monde dort : le jour se lève (l'hôte fait passer la nuit)
                // day is incremented only when the hour is 20 or later. At an hour below 6 it is
                // left as is.
                if (h >= 20f) day++;
                time = 390f; WakeUp(true);
                return;
            }
            // While InWorld the same packet is rebroadcast once per second: a fixed 4-byte header,
            // then netId, then true.
            sleepSendT -= dt;
            if (InWorld && sleepSendT <= 0f)
            {
                sleepSendT = 1f;
                MemoryStream ms = new MemoryStream(); BinaryWriter bw = new BinaryWriter(ms);
                bw.Write(new byte[] { 71, 67, 90, 49 }); bw.Write(netId); bw.Write(true); bw.Flush();
                NetBroadcast(ms.ToArray(), null);
            }
        }
        private void WakeUp(bool night)
        {
            sleepWait = false; ClearHits();
            if (night)
            {   // reposé : on récupère, mais on a un peu faim et soif
                // Rest sets health to 100 and lowers hunger and thirst by 15, floored at 0. For
                // example, hunger 10 becomes 0.
                health = 100f; hunger = Math.Max(0, hunger - 15); thirst = Math.Max(0, thirst - 15);
                ShowDlg("Zzz... Zzz...", "Natory tsara ianao ! (Tu as bien dormi.) Bonjour, il est " + Clock() + ", jour " + day + ".");
            }
        }

        private bool GameStall(byte tt, int bx, int by)
        {
            // Only tile type 10 can hold a stall. The value at w.M picks the game: 45 opens game 1
            // and 46 opens game 2. true tells the caller that the tile was handled.
            if (tt != 10) return false;
            int ct = w.M[bx, by];
            if (ct == 45) { prompt = "[E] Hazakazaka omby : course de zebus (paris)"; if (Hit(Keys.E)) OpenMini(1); return true; }
            if (ct == 46) { prompt = "[E] Moraingy : combat de boxe traditionnelle (mise)"; if (Hit(Keys.E)) OpenMini(2); return true; }
            return false;
        }

        /// <summary>
        /// Each opening starts at the choice phase, with the first selection, stake index 1 and no
        /// message.
        /// </summary>
        public void OpenMini(int k) { mgOpen = k; mgPhase = 0; mgSel = 0; mgBet = 1; mgMsg = ""; mgMsgT = 0; }
        private void MgMsg(string t, Color c, float d) { mgMsg = t; mgMsgC = c; mgMsgT = d; }

        private void MiniInput(float dt)
        {
            // Messages with a duration of 90 or more never count down, so the result messages set
            // with 999 stay until they are replaced.
            if (mgMsgT > 0 && mgMsgT < 90) mgMsgT -= dt;
            // Echap : on quitte le jeu, sauf pendant une course ou un combat.
            if (mgPhase != 1 && (Hit(Keys.Escape) || Hit(Keys.Back))) { mgOpen = 0; return; }
            // mgOpen 1 goes to the zebu race, and any other value goes to moraingy.
            if (mgOpen == 1) { ZebuInput(dt); return; }
            MoraInput(dt);
        }

        private void ZebuInput(float dt)
        {
            if (mgPhase == 0)
            {
                // Adding 3 modulo 4 steps one place left with wrap-around, so 0 becomes 3.
                if (Hit(Keys.Left) || Hit(Keys.A) || Hit(Keys.Q)) mgSel = (mgSel + 3) % 4;
                if (Hit(Keys.Right) || Hit(Keys.D)) mgSel = (mgSel + 1) % 4;
                if (Hit(Keys.Up) || Hit(Keys.W) || Hit(Keys.Z)) mgBet = (mgBet + 1) % MgBets.Length;
                if (Hit(Keys.Down) || Hit(Keys.S)) mgBet = (mgBet + MgBets.Length - 1) % MgBets.Length;
                if (Hit(Keys.E) || Hit(Keys.Enter) || Hit(Keys.Space))
                {
                    int bet = MgBets[mgBet];
                    // The stake is taken only when affordable. A win later adds bet times odds, so
                    // the net gain is bet*(odds-1).
                    if (money < bet) { MgMsg("Tsy ampy ny vola ! (Pas assez d'argent)", Color.Salmon, 2); return; }
                    money -= bet;
                    // Every racer restarts at 0 with its base speed, three boosts are available,
                    // and no fated winner has been drawn yet.
                    for (int i = 0; i < 4; i++) { zx[i] = 0; zv[i] = ZBase[i]; }
                    zT = 0; zBoostT = 0; zNoiseT = 0; zBoosts = 3; zWinner = -1;
                    zFated = -1;
                    mgPhase = 1; MgMsg("Mandeha ! (C'est parti !)  TIRER / Espace = encourager ton zebu (3 fois)", Color.Gold, 3);
                }
                return;
            }
            if (mgPhase == 2) { if (Hit(Keys.E) || Hit(Keys.Enter)) mgPhase = 0; return; }
            zT += dt; zNoiseT -= dt; if (zBoostT > 0) zBoostT -= dt;
            // Every 0.4 seconds all speeds are re-rolled to 60 to 140 percent of ZBase. With a
            // ZBase of 0.2, a zebu covers between 0.12 and 0.28 of the track per second.
            if (zNoiseT <= 0) { zNoiseT = 0.4f; for (int i = 0; i < 4; i++) zv[i] = ZBase[i] * (0.6f + (float)rnd.NextDouble() * 0.8f); }
            // A boost lasts 0.9 seconds. A press while one is still active is ignored rather than
            // spent.
            if (Hit(Keys.Space) || Hit(Keys.ControlKey) || Hit(Keys.E))
                if (zBoosts > 0 && zBoostT <= 0) { zBoosts--; zBoostT = 0.9f; MgMsg("Haingana " + ZName[mgSel] + " ! (Plus vite !)", Color.LightGreen, 1); }
            // À 80 % de la course, le vainqueur est tiré au sort selon les chances de chacun.
            float lead = 0; for (int i = 0; i < 4; i++) lead = Math.Max(lead, zx[i]);
            // The draw happens only once, in the frame where the leader first reaches 0.8.
            if (zFated < 0 && lead >= 0.8f)
            {   // les encouragements utilisés augmentent la chance de ton zebu
                float[] weight = new float[4]; float tw = 0;
                // Each boost used adds 9 percent to the chosen zebu's weight, up to 1.27 times
                // after all three. With equal ZChance values, that makes 1.27 out of 4.27, about
                // 30 percent instead of 25.
                for (int i = 0; i < 4; i++) { weight[i] = ZChance[i] * (i == mgSel ? 1f + 0.09f * (3 - zBoosts) : 1f); tw += weight[i]; }
                // This is a weighted draw. zFated starts at 3 so that rounding, which can leave r
                // just above 0 after the loop, still picks the last zebu.
                float r = (float)rnd.NextDouble() * tw; zFated = 3;
                for (int i = 0; i < 4; i++) { r -= weight[i]; if (r <= 0) { zFated = i; break; } }
            }
            for (int i = 0; i < 4; i++)
            {
                // The fated zebu gets an extra 0.05 per second, and an active boost adds 0.07 to
                // the chosen one.
                float spd = zv[i] + (i == mgSel && zBoostT > 0 ? 0.07f : 0) + (i == zFated ? 0.05f : 0);
                zx[i] += spd * dt;
                // Les autres coureurs restent juste derrière le vainqueur tiré au sort.
                if (zFated >= 0 && i != zFated && zx[i] > 0.85f && zx[i] > zx[zFated] - 0.01f) zx[i] = Math.Max(0.85f, zx[zFated] - 0.01f);
                // The first index to reach 1 in this loop wins. Later crossings are ignored.
                if (zx[i] >= 1f && zWinner < 0) zWinner = i;
            }
            if (zWinner >= 0)
            {
                mgPhase = 2; int bet = MgBets[mgBet];
                // The payout is truncated to an integer. For example, a stake of 100 at odds 2.5
                // pays 250.
                if (zWinner == mgSel) { int g = (int)(bet * ZOdds[mgSel]); money += g; mgWins++; MgMsg(ZName[zWinner] + " GAGNE ! Tu touches " + Fmt(g) + " Ar !", Color.Gold, 999); }
                else { mgLosses++; MgMsg(ZName[zWinner] + " gagne... tu perds " + Fmt(bet) + " Ar.", Color.Salmon, 999); }
            }
        }

        private void MoraInput(float dt)
        {
            if (mgPhase == 0)
            {
                // There are three opponents, and adding 2 modulo 3 steps left with wrap-around.
                if (Hit(Keys.Left) || Hit(Keys.A) || Hit(Keys.Q)) mgSel = (mgSel + 2) % 3;
                if (Hit(Keys.Right) || Hit(Keys.D)) mgSel = (mgSel + 1) % 3;
                if (Hit(Keys.E) || Hit(Keys.Enter) || Hit(Keys.Space))
                {
                    // The stake is fixed by the chosen opponent; there is no separate stake
                    // choice.
                    int bet = MBet[mgSel];
                    if (money < bet) { MgMsg("Tsy ampy ny vola ! (Pas assez d'argent)", Color.Salmon, 2); return; }
                    money -= bet;
                    // The player starts at 100 and the opponent at MHp[mgSel]. The first attack
                    // warning comes after 1.5 seconds.
                    mHp1 = 100; mHp2 = MHp[mgSel]; mWarn = 0; mIdle = 1.5f; mOpenT = 0; mCd = 0; mGuardT = 0; mDodgeT = 0;
                    mHitT1 = mHitT2 = 0;
                    mgPhase = 1; MgMsg("Ady ! TIRER = frapper   GAUCHE = esquiver   HAUT = garde", Color.Gold, 3);
                }
                return;
            }
            if (mgPhase == 2) { if (Hit(Keys.E) || Hit(Keys.Enter)) mgPhase = 0; return; }
            // phase combat
            if (mCd > 0) mCd -= dt; if (mOpenT > 0) mOpenT -= dt; if (mGuardT > 0) mGuardT -= dt; if (mDodgeT > 0) mDodgeT -= dt;
            if (mHitT1 > 0) mHitT1 -= dt; if (mHitT2 > 0) mHitT2 -= dt;
            // Guard covers 0.5 seconds after a press.
            if (Hit(Keys.Up) || Hit(Keys.W) || Hit(Keys.Z)) mGuardT = 0.5f;
            // A dodge locks further dodges for 0.45 seconds. It cancels the incoming blow only
            // while a warning is running. It then opens the opponent for 1 second and re-rolls the
            // idle time to 70 to 130 percent of MIdle.
            if (Hit(Keys.Left) || Hit(Keys.A) || Hit(Keys.Q))
                if (mDodgeT <= 0) { mDodgeT = 0.45f; if (mWarn > 0) { mWarn = 0; mOpenT = 1.0f; mIdle = MIdle[mgSel] * (0.7f + (float)rnd.NextDouble() * 0.6f); MgMsg("Esquive ! Il est ouvert : FRAPPE !", Color.LightGreen, 1); } }
            if (Hit(Keys.Space) || Hit(Keys.ControlKey) || Hit(Keys.E))
                if (mCd <= 0)
                {
                    // Punches are 0.4 seconds apart, and the first 0.15 seconds show the strike
                    // pose.
                    mCd = 0.4f;
                    // An open opponent always takes 14. Otherwise 35 percent of punches are
                    // blocked and the rest deal 6.
                    if (mOpenT > 0) { mHp2 -= 14; mHitT2 = 0.25f; MgMsg("COUP PARFAIT ! -14", Color.Gold, 0.8f); }
                    else if (rnd.NextDouble() < 0.35) { MgMsg("Il bloque...", Color.Silver, 0.6f); }
                    else { mHp2 -= 6; mHitT2 = 0.2f; MgMsg("Paf ! -6", Color.White, 0.6f); }
                }
            if (mWarn > 0)
            {
                mWarn -= dt;
                if (mWarn <= 0)
                {
                    // The blow lands when the warning runs out and deals 0.8 to 1.2 times MDmg, or
                    // 30 percent of that under guard. An MDmg of 20 gives 16 to 24, or 4.8 to 7.2
                    // when guarded.
                    float dmg = MDmg[mgSel] * (0.8f + (float)rnd.NextDouble() * 0.4f);
                    if (mGuardT > 0) { dmg *= 0.3f; MgMsg("Garde ! Tu encaisses -" + (int)dmg, Color.Khaki, 0.8f); }
                    else MgMsg("Tu prends un coup ! -" + (int)dmg, Color.Salmon, 0.8f);
                    mHp1 -= dmg; mHitT1 = 0.25f;
                    mIdle = MIdle[mgSel] * (0.7f + (float)rnd.NextDouble() * 0.6f);
                }
            }
            else
            {
                // Idle time counts down, then a warning of MWarn[mgSel] seconds starts.
                mIdle -= dt;
                if (mIdle <= 0) mWarn = MWarn[mgSel];
            }
            // If both fall to 0 or below in the same frame, the player loses the stake.
            if (mHp1 <= 0 || mHp2 <= 0)
            {
                mgPhase = 2; int bet = MBet[mgSel];
                // The payout is the stake times MMult, truncated.
                if (mHp2 <= 0 && mHp1 > 0) { int g = (int)(bet * MMult[mgSel]); money += g; mgWins++; MgMsg("TU GAGNES LE MORAINGY ! +" + Fmt(g) + " Ar", Color.Gold, 999); }
                else { mgLosses++; MgMsg("K.O. ... tu perds ta mise de " + Fmt(bet) + " Ar", Color.Salmon, 999); }
            }
        }

        private void MiniScreen(Graphics g, float s, int dx, int dy, int dw, int dh)
        {
            // The whole given area is darkened, then a 440 by 238 panel scaled by s is centred in
            // it.
            using (SolidBrush d = new SolidBrush(Color.FromArgb(190, 0, 0, 0))) g.FillRectangle(d, dx, dy, dw, dh);
            float pw = 440 * s, ph = 238 * s, x = dx + (dw - pw) / 2, y = dy + (dh - ph) / 2;
            if (mgOpen == 1) ZebuScreen(g, s, x, y, pw, ph); else MoraScreen(g, s, x, y, pw, ph);
            DText(g, "Victoires " + mgWins + " / Defaites " + mgLosses + "    Ar " + Fmt(money), fS, Color.Silver, x + pw - 170 * s, y + ph - 12 * s);
            if (mgMsg != "" && mgMsgT > 0) Txt(g, mgMsg, fM, mgMsgC, x + pw / 2, y + ph - 58 * s, 1);
        }

        private void ZebuScreen(Graphics g, float s, float x, float y, float pw, float ph)
        {
            using (SolidBrush bg = new SolidBrush(Color.FromArgb(70, 110, 60))) g.FillRectangle(bg, x, y, pw, ph);
            DText(g, "HAZAKAZAKA OMBY - course de zebus", fM, Color.Gold, x + 8 * s, y + ph - 14 * s);
            // Four lanes, each 30*s high, with the white finish line drawn at lx+rw.
            float lx = x + 70 * s, rw = pw - 110 * s, ty = y + 30 * s, lane = 30 * s;
            using (Pen wp = new Pen(Color.White, 2f * s)) g.DrawLine(wp, lx + rw, ty - 6 * s, lx + rw, ty + 4 * lane);
            for (int i = 0; i < 4; i++)
            {
                float ly = ty + i * lane;
                using (SolidBrush ln = new SolidBrush(i % 2 == 0 ? Color.FromArgb(150, 110, 70) : Color.FromArgb(160, 120, 78))) g.FillRectangle(ln, lx - 6 * s, ly, rw + 6 * s, lane - 4 * s);
                DText(g, ZName[i] + " x" + ZOdds[i], fS, i == mgSel ? Color.Gold : Color.White, x + 6 * s, ly + 8 * s);
                // During the choice phase every zebu is shown at the start. zx is capped at 1, so
                // overshooting racers stay at the line.
                float prog = mgPhase == 0 ? 0 : Math.Min(1f, zx[i]);
                // The bob only applies while racing, and the lane index offsets its phase.
                float bob = mgPhase == 1 ? (float)Math.Abs(Math.Sin(gt * 12 + i)) * 2 * s : 0;
                // Subtracting 24*s means a zebu at 1 ends with its body at the finish line.
                DrawZebu(g, lx + prog * (rw - 24 * s), ly + 4 * s - bob, s, ZCol[i], i == mgSel);
            }
            if (mgPhase == 0)
            {
                // The line shows the payout the current stake would bring on the chosen zebu.
                Txt(g, "Gauche/Droite : ton zebu   Haut/Bas : mise " + Fmt(MgBets[mgBet]) + " Ar  (gain x" + ZOdds[mgSel] + " = " + Fmt((int)(MgBets[mgBet] * ZOdds[mgSel])) + " Ar)", fS, Color.White, x + pw / 2, y + ph - 44 * s, 1);
                Txt(g, "E : lancer la course     Echap : partir", fS, Color.Silver, x + pw / 2, y + ph - 30 * s, 1);
            }
            else if (mgPhase == 1)
                Txt(g, "Encouragements restants : " + zBoosts + "  (TIRER / Espace)", fS, Color.White, x + pw / 2, y + ph - 30 * s, 1);
            else
                Txt(g, "E : rejouer     Echap : partir", fS, Color.Silver, x + pw / 2, y + ph - 30 * s, 1);
        }

        private void DrawZebu(Graphics g, float x, float y, float s, int col, bool mine)
        {
            // col is read as 0xRRGGBB: bits 16 to 23 give red, 8 to 15 green, and 0 to 7 blue.
            Color c = Color.FromArgb(col >> 16 & 255, col >> 8 & 255, col & 255);
            using (SolidBrush b = new SolidBrush(c))
            {
                g.FillEllipse(b, x, y + 6 * s, 20 * s, 11 * s);          // corps
                g.FillEllipse(b, x + 5 * s, y + 2 * s, 7 * s, 7 * s);    // bosse
                g.FillEllipse(b, x + 18 * s, y + 5 * s, 8 * s, 7 * s);   // tête
                g.FillRectangle(b, x + 3 * s, y + 15 * s, 2 * s, 6 * s);
                g.FillRectangle(b, x + 15 * s, y + 15 * s, 2 * s, 6 * s);
            }
            using (Pen p = new Pen(Color.FromArgb(240, 230, 200), 1.5f * s))
            { g.DrawLine(p, x + 21 * s, y + 5 * s, x + 19 * s, y + 1 * s); g.DrawLine(p, x + 24 * s, y + 5 * s, x + 27 * s, y + 1 * s); }
            // A gold marker is drawn above the player's chosen zebu.
            if (mine) { using (SolidBrush a = new SolidBrush(Color.Gold)) g.FillPolygon(a, new[] { new PointF(x + 8 * s, y - 6 * s), new PointF(x + 12 * s, y - 6 * s), new PointF(x + 10 * s, y - 2 * s) }); }
        }

        private void MoraScreen(Graphics g, float s, float x, float y, float pw, float ph)
        {
            using (SolidBrush bg = new SolidBrush(Color.FromArgb(120, 80, 60))) g.FillRectangle(bg, x, y, pw, ph);
            using (SolidBrush ring = new SolidBrush(Color.FromArgb(200, 160, 110))) g.FillEllipse(ring, x + 40 * s, y + 40 * s, pw - 80 * s, ph - 90 * s);
            DText(g, "MORAINGY - boxe traditionnelle", fM, Color.Gold, x + 8 * s, y + ph - 14 * s);
            if (mgPhase == 0)
            {
                DText(g, "Choisis ton adversaire (Gauche/Droite)", fM, Color.White, x + 90 * s, y + 18 * s);
                for (int i = 0; i < 3; i++)
                {
                    // The three opponent cards sit 120*s apart, and the selected one is framed in
                    // gold.
                    float cx = x + 70 * s + i * 120 * s, cy = y + 40 * s;
                    if (i == mgSel) using (Pen p = new Pen(Color.Gold, 2f * s)) g.DrawRectangle(p, cx - 12 * s, cy - 8 * s, 90 * s, 100 * s);
                    DrawBoxer(g, cx + 22 * s, cy, s, i == 0 ? Color.SteelBlue : (i == 1 ? Color.DarkOrange : Color.DarkRed), false, 0);
                    DText(g, MName[i], fS, i == mgSel ? Color.Gold : Color.White, cx - 8 * s, cy + 40 * s);
                    DText(g, "Mise " + Fmt(MBet[i]) + " -> " + Fmt((int)(MBet[i] * MMult[i])), fS, Color.FromArgb(240, 220, 180), cx - 8 * s, cy + 70 * s);
                }
                Txt(g, "TIRER = frapper   GAUCHE = esquiver le coup (\"!\")   HAUT = garde", fS, Color.White, x + pw / 2, y + ph - 44 * s, 1);
                Txt(g, "E : combattre     Echap : partir", fS, Color.Silver, x + pw / 2, y + ph - 30 * s, 1);
            }
            else
            {
                // The player is shifted 8*s left when hit and 14*s when dodging. The opponent is
                // shifted 8*s right when hit.
                float p1x = x + 150 * s + (mHitT1 > 0 ? -8 * s : 0) + (mDodgeT > 0 ? -14 * s : 0), p2x = x + pw - 190 * s + (mHitT2 > 0 ? 8 * s : 0);
                // mCd starts at 0.4, so the strike pose covers the first 0.15 seconds after a
                // punch.
                bool strike = mCd > 0.25f;
                DrawBoxer(g, p1x + (strike ? 14 * s : 0), y + 62 * s, s, Color.ForestGreen, mGuardT > 0, strike ? 1 : 0);
                Color oc = mgSel == 0 ? Color.SteelBlue : (mgSel == 1 ? Color.DarkOrange : Color.DarkRed);
                // The opponent shows pose -1 for the whole warning and lunges 14*s during its last
                // 0.2 seconds.
                DrawBoxer(g, p2x - (mWarn > 0 && mWarn < 0.2f ? 14 * s : 0), y + 62 * s, s, oc, false, mWarn > 0 ? -1 : 0);   // menace visible : le poing recule
                if (mWarn > 0) Txt(g, "!", fB, Color.Red, x + pw - 170 * s, y + 30 * s, 1);
                if (mOpenT > 0) Txt(g, "OUVERT !", fM, Color.Gold, x + pw - 170 * s, y + 34 * s, 1);
                HpBar2(g, x + 30 * s, y + 12 * s, 150 * s, mHp1 / 100f, "Toi", s);
                // The opponent's bar is filled as a share of that opponent's own starting MHp.
                HpBar2(g, x + pw - 180 * s, y + 12 * s, 150 * s, mHp2 / MHp[mgSel], MName[mgSel], s);
                if (mgPhase == 2) Txt(g, "E : rejouer     Echap : partir", fS, Color.Silver, x + pw / 2, y + ph - 30 * s, 1);
            }
        }
    }
}
