/*
 * Runs a rooster-fight minigame, a pair of self-test scenarios, a home-building block store and
 * sleeping at home. CockInput advances the fight once per frame from dt and key presses, and
 * CockScreen draws the same cf* fields. cfPhase 0 is coop and bet selection, 1 is the live fight,
 * and 2 is the result screen. Built blocks live in one dictionary keyed tx*4096+ty, which BSave
 * writes and BLoad reads back. HouseDone judges that dictionary, and SleepAtHome restores stats
 * and saves slot 0.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
namespace GasyCity
{
    partial class Game
    {
        // =========================== tournoi de coqs ===========================
        void CockInput(float dt)
        {
            // Message, shout and shake timers run down in every phase, so text and shake still
            // fade while on the selection or result screen.
            if (cfMsgT > 0) cfMsgT -= dt;
            if (cfShoutT > 0) cfShoutT -= dt;
            if (cfShake > 0) cfShake = Math.Max(0, cfShake - dt * 20);
            // Walks the list backwards so RemoveAt does not skip the next feather. Each float[]
            // holds x, y, vx, vy, remaining life and a packed colour.
            for (int i = feathers.Count - 1; i >= 0; i--)
            {
                var f = feathers[i];
                // Gravity adds 120 to vy each second, and vx is damped by 3% per frame; life
                // counts down in seconds and also sets the fade alpha in CockScreen.
                f[0] += f[2] * dt; f[1] += f[3] * dt; f[3] += 120 * dt; f[2] *= 0.97f; f[4] -= dt;
                if (f[4] <= 0) feathers.RemoveAt(i);
            }
            if (cfPhase == 0)
            {
                if (Hit(27) || Hit(8)) { cfOpen = false; return; }
                // Adding 2 modulo 3 steps one coop left with wrap-around (0 becomes 2); the bet
                // index below wraps the same way over Bets.
                if (Hit(37) || Hit(65) || Hit(81)) cfSel = (cfSel + 2) % 3;
                if (Hit(39) || Hit(68)) cfSel = (cfSel + 1) % 3;
                if (Hit(38) || Hit(87) || Hit(90)) cfBet = (cfBet + Bets.Length - 1) % Bets.Length;
                if (Hit(40) || Hit(83)) cfBet = (cfBet + 1) % Bets.Length;
                if (Hit(69) || Hit(13) || Hit(32)) StartFight();
            }
            else if (cfPhase == 2)
            {
                // Escape or Backspace closes the screen, while E or Enter returns to phase 0 for
                // another bet.
                if (Hit(27) || Hit(8)) { cfOpen = false; }
                else if (Hit(69) || Hit(13)) cfPhase = 0;
            }
            else
            {
                cfT += dt;
                // Lunge offsets drain at 4 per second, so a lunge set to 1 is gone after 0.25 s.
                if (cfL1 > 0) cfL1 -= dt * 4; if (cfL2 > 0) cfL2 -= dt * 4; if (cfDodgeT > 0) cfDodgeT -= dt;
                // The cursor sweeps 0..1 at 1.7 per second and bounces at each end, so one
                // crossing takes about 0.59 s.
                cfCur += cfCurDir * dt * 1.7f;
                if (cfCur > 1) { cfCur = 1; cfCurDir = -1; }
                if (cfCur < 0) { cfCur = 0; cfCurDir = 1; }
                if (cfCd > 0) cfCd -= dt;
                if (Hit(32) && cfCd <= 0)
                {
                    cfCd = CCd[cfSel];
                    // Distance from the bar centre picks the outcome. Cursor 0.52 gives d=0.02, a
                    // perfect hit at 1.6x power; 0.60 gives 0.10, a normal hit; 0.70 gives 0.20, a
                    // miss that costs your rooster 4 HP.
                    float d = Math.Abs(cfCur - 0.5f);
                    if (d < 0.045f) Damage2(CPow[cfSel] * 1.6f, "COUP PARFAIT !", Color.Gold);
                    else if (d < 0.16f) Damage2(CPow[cfSel], "Paf !", Color.White);
                    else { Msg("Rate... il contre-attaque !", Color.Salmon); cfL2 = 1; cfHp1 -= 4; cfShake = 3; Feathers(170, 150, CArtCol(cfSel), 4); }
                }
                if (Hit(37) || Hit(65) || Hit(81))
                {
                    // A dodge counts only in the final CWin[cfSel]+0.1 seconds of the 0.85 s
                    // warning. Zeroing cfWarn cancels the incoming hit and reschedules the next
                    // attack 1.2 to 2.2 s later.
                    if (cfWarn > 0 && cfWarn < CWin[cfSel] + 0.1f)
                    { cfDodgeT = 0.5f; cfWarn = 0; cfOppT = 1.2f + (float)rnd.NextDouble(); Msg("Esquive !", Color.LightGreen); Shout("Mahay ! (Bien joue !)"); }
                }
                if (cfWarn > 0)
                {
                    cfWarn -= dt;
                    // An undodged warning lands the opponent's blow at 80%–120% of its base power,
                    // then waits 1.2 to 2.3 s before the next attack.
                    if (cfWarn <= 0)
                    {
                        float dmg = CPow[cfOpp] * (0.8f + (float)rnd.NextDouble() * 0.4f);
                        cfHp1 -= dmg; cfL2 = 1; cfShake = 5; Feathers(170, 150, CArtCol(cfSel), 8);
                        Msg("Ton coq prend un coup ! -" + (int)dmg, Color.Salmon);
                        cfOppT = 1.2f + (float)rnd.NextDouble() * 1.1f;
                    }
                }
                else { cfOppT -= dt; if (cfOppT <= 0) cfWarn = 0.85f; }
                // The 1-in-240 roll is made per frame, so the taunt rate depends on frame rate.
                if (rnd.Next(240) == 0) { string[] taunt = { "Mena ! Mena !", "Fotsy ! Fotsy !", "Ataovy ! (Vas-y !)", "Hoy ! Tsara be io !", "Mainty ! Mainty !" }; Shout(taunt[rnd.Next(taunt.Length)]); }
                if (cfHp1 <= 0 || cfHp2 <= 0)
                {
                    cfPhase = 2;
                    int bet = Bets[cfBet];
                    // A win needs the opponent at 0 or below while your rooster is still above 0.
                    // A double knockout in the same frame counts as a loss.
                    if (cfHp2 <= 0 && cfHp1 > 0)
                    { money += bet * 2; cfWins++; cfMsg = "TON COQ GAGNE ! +" + Fmt(bet * 2) + " Ar"; cfMsgC = Color.Gold; Shout("Resy " + cfOppOwner + " ! Ianao no mpandresy !"); }
                    else { cfLosses++; cfMsg = "Ton coq abandonne... tu perds " + Fmt(bet) + " Ar"; cfMsgC = Color.Salmon; Shout(cfOppOwner + " : \"Hahaha ! Misaotra tompoko !\""); }
                    // 999 s keeps the result text on screen until the player leaves or starts
                    // again.
                    cfMsgT = 999;
                }
            }
        }
        /// <summary>
        /// Applies a player hit to the opponent and starts the player's lunge. Hits over 20 damage
        /// shake harder and throw 14 feathers instead of 7.
        /// </summary>
        void Damage2(float d, string txt, Color c)
        {
            cfHp2 -= d; cfL1 = 1; cfShake = d > 20 ? 6 : 3;
            Feathers(310, 150, CArtCol(cfOpp), d > 20 ? 14 : 7);
            Msg(txt + "  -" + (int)d, c);
        }
        /// <summary>
        /// Returns the feather colour for rooster v, stored in the feather's sixth slot and
        /// unpacked as 0xRRGGBB when drawn.
        /// </summary>
        static int CArtCol(int v) { return v == 1 ? U.C(245, 245, 240) : v == 0 ? U.C(200, 70, 30) : U.C(50, 45, 50); }

        /// <summary>
        /// Draws the minigame as a 440x238 panel scaled by s and centred in the given rectangle.
        /// Feather positions and fixed offsets are in unscaled panel units multiplied by s.
        /// </summary>
        void CockScreen(Graphics g, float s, int dx, int dy, int dw, int dh)
        {
            using (var dim = new SolidBrush(Color.FromArgb(190, 0, 0, 0))) g.FillRectangle(dim, dx, dy, dw, dh);
            float pw = 440 * s, ph = 238 * s, px0 = dx + (dw - pw) / 2f, py0 = dy + (dh - ph) / 2f;
            // Shake becomes a random horizontal jitter that changes every frame and is applied to
            // the ring and both roosters.
            float sx = cfShake > 0 ? (float)(rnd.NextDouble() - 0.5) * cfShake * s : 0;
            using (var bg = new SolidBrush(Color.FromArgb(60, 40, 28))) g.FillRectangle(bg, px0, py0, pw, ph);
            // The fixed seed rebuilds the same crowd positions and colours every frame, so only
            // the sine bob animates. The crowd bobs more during a fight.
            var rg = new Random(5);
            for (int i = 0; i < 60; i++)
            {
                float gx = px0 + 6 * s + rg.Next((int)(pw - 12 * s)), gy = py0 + 4 * s + rg.Next((int)(30 * s));
                float hop = (float)Math.Sin(gt * 6 + i) * (cfPhase == 1 ? 1.5f : 0.4f) * s;
                using (var pc = new SolidBrush(Color.FromArgb(255, 90 + rg.Next(80), 60 + rg.Next(50), 40 + rg.Next(30)))) g.FillEllipse(pc, gx, gy + hop, 7 * s, 7 * s);
            }
            using (var ring = new SolidBrush(Color.FromArgb(170, 110, 60))) g.FillEllipse(ring, px0 + 30 * s + sx, py0 + 40 * s, pw - 60 * s, ph - 80 * s);
            using (var rp = new Pen(Color.FromArgb(110, 70, 40), 3 * s)) g.DrawEllipse(rp, px0 + 30 * s + sx, py0 + 40 * s, pw - 60 * s, ph - 80 * s);
            DText(g, "KIANJA ADY AKOHO", fM, Color.Gold, px0 + 8 * s, py0 + ph - 14 * s);
            DText(g, "Victoires " + cfWins + " / Defaites " + cfLosses + "    Ar " + Fmt(money), fS, Color.Silver, px0 + pw - 170 * s, py0 + ph - 12 * s);
            // Nearest-neighbour sampling keeps the scaled pixel-art roosters sharp. Both modes are
            // restored after the roosters are drawn.
            var oldInterp = g.InterpolationMode; g.InterpolationMode = InterpolationMode.NearestNeighbor;
            var oldOffset = g.PixelOffsetMode; g.PixelOffsetMode = PixelOffsetMode.Half;
            float sc = 4.2f * s;
            float rowY = py0 + 80 * s;
            if (cfPhase == 0)
            {
                DText(g, "Choisis ton coq (Gauche/Droite) et ta mise (Haut/Bas)", fM, Color.White, px0 + 46 * s, py0 + 46 * s);
                for (int i = 0; i < 3; i++)
                {
                    float cxx = px0 + 70 * s + i * 110 * s;
                    var art = CArt.Rooster(i, true);
                    float yy = (i == cfSel) ? (float)Math.Sin(gt * 8) * 2 * s : 0;
                    if (i == cfSel) using (var pp = new Pen(Color.Gold, 2 * s)) g.DrawRectangle(pp, cxx - 8 * s, rowY - 8 * s, art.Width * sc * 0.75f + 16 * s, art.Height * sc * 0.75f + 30 * s);
                    // draw smaller scale in select row
                    g.DrawImage(art, cxx, rowY + yy, art.Width * sc * 0.75f, art.Height * sc * 0.75f);
                    DText(g, CName[i], fS, i == cfSel ? Color.Gold : Color.White, cxx - 4 * s, rowY + art.Height * sc * 0.75f + 2 * s);
                    DText(g, CDesc[i], fS, Color.FromArgb(220, 200, 170), cxx - 4 * s, rowY + art.Height * sc * 0.75f + 11 * s);
                }
                Txt(g, "Mise : < " + Fmt(Bets[cfBet]) + " Ar >   (gain si victoire : " + Fmt(Bets[cfBet] * 2) + " Ar)", fM, Color.Gold, px0 + pw / 2, py0 + ph - 44 * s, 1);
                Txt(g, "E : lancer le combat     Echap : partir", fS, Color.Silver, px0 + pw / 2, py0 + ph - 30 * s, 1);
            }
            else
            {
                var A = CArt.Rooster(cfSel, true); var B = CArt.Rooster(cfOpp, false);
                float jumpA = cfPhase == 1 ? (float)Math.Abs(Math.Sin(gt * 7)) * 3 * s : 0;
                float jumpB = cfPhase == 1 ? (float)Math.Abs(Math.Sin(gt * 7 + 1.3f)) * 3 * s : 0;
                // cfL1 pushes your rooster right toward the opponent after you hit, cfL2 pushes
                // the opponent left after it hits, and a dodge pulls yours 30 units back.
                float nudgeA = Math.Max(0, cfL1) * 60 * s, nudgeB = Math.Max(0, cfL2) * 60 * s;
                float dodgeOff = cfDodgeT > 0 ? -30 * s : 0;
                float yA = rowY + 10 * s - jumpA;
                float yB = rowY + 10 * s - jumpB;
                bool aKO = cfPhase == 2 && cfHp1 <= 0, bKO = cfPhase == 2 && cfHp2 <= 0;
                DrawRooster(g, A, px0 + 110 * s + nudgeA + dodgeOff + sx, yA, sc, aKO);
                DrawRooster(g, B, px0 + pw - 110 * s - B.Width * sc - nudgeB + sx, yB, sc, bKO);
                // The "!" turns red under the same condition CockInput uses to accept a dodge, so
                // the colour change marks the dodge window.
                if (cfWarn > 0 && cfPhase == 1) Txt(g, "!", fB, cfWarn < CWin[cfSel] + 0.1f ? Color.OrangeRed : Color.Yellow, px0 + pw - 110 * s - B.Width * sc / 2, yB - 34 * s, 1);
                // Alpha is life*255 capped at 255, so a feather fades only in its last second.
                foreach (var f2 in feathers) using (var fb = new SolidBrush(Color.FromArgb(Math.Min(255, (int)(f2[4] * 255)), (int)f2[5] >> 16 & 255, (int)f2[5] >> 8 & 255, (int)f2[5] & 255))) g.FillRectangle(fb, px0 + f2[0] * s, py0 + f2[1] * s, 3 * s, 2 * s);
                HpBar(g, px0 + 40 * s, py0 + 42 * s, 150 * s, cfHp1 / CHp[cfSel], "Toi : " + CName[cfSel], s);
                HpBar(g, px0 + pw - 190 * s, py0 + 42 * s, 150 * s, cfHp2 / CHp[cfOpp], cfOppOwner + " : " + CName[cfOpp], s);
                if (cfPhase == 1)
                {
                    float barL = px0 + pw / 2 - 110 * s, barT = py0 + ph - 46 * s, barW = 220 * s, barH = 12 * s;
                    using (var bb = new SolidBrush(Color.FromArgb(50, 50, 56))) g.FillRectangle(bb, barL, barT, barW, barH);
                    // The green zone spans 0.34–0.66 and the gold zone 0.455–0.545, matching the
                    // 0.16 and 0.045 thresholds in CockInput. The cursor turns grey while on
                    // cooldown.
                    using (var ok = new SolidBrush(Color.FromArgb(70, 170, 80))) g.FillRectangle(ok, barL + barW * 0.34f, barT, barW * 0.32f, barH);
                    using (var gold = new SolidBrush(Color.Gold)) g.FillRectangle(gold, barL + barW * 0.455f, barT, barW * 0.09f, barH);
                    using (var cur = new SolidBrush(cfCd > 0 ? Color.Gray : Color.White)) g.FillRectangle(cur, barL + barW * cfCur - 2 * s, barT - 3 * s, 4 * s, barH + 6 * s);
                    Txt(g, "ESPACE : frapper (zone or = coup parfait)     GAUCHE quand le \"!\" devient rouge : esquiver", fS, Color.Silver, px0 + pw / 2, barT + barH + 4 * s, 1);
                }
                else Txt(g, "E : nouveau combat     Echap : partir", fS, Color.Silver, px0 + pw / 2, py0 + ph - 30 * s, 1);
            }
            g.InterpolationMode = oldInterp; g.PixelOffsetMode = oldOffset;
            if (cfShoutT > 0) Txt(g, cfShout, fM, Color.FromArgb(255, 240, 200), px0 + pw / 2, py0 + (cfPhase == 0 ? 30 : 60) * s, 1);
            if (cfMsgT > 0 && cfMsg != "") Txt(g, cfMsg, cfPhase == 2 ? fB : fM, cfMsgC, px0 + pw / 2, py0 + (cfPhase == 2 ? 150 : 170) * s, 1);
        }
        /// <summary>
        /// A knocked-out rooster is drawn rotated 90 degrees about its horizontal centre at 80% of
        /// its height. Save and Restore put the prior transform back.
        /// </summary>
        void DrawRooster(Graphics g, Bitmap b, float x, float y, float sc, bool ko)
        {
            if (!ko) { g.DrawImage(b, x, y, b.Width * sc, b.Height * sc); return; }
            var st = g.Save(); g.TranslateTransform(x + b.Width * sc / 2f, y + b.Height * sc * 0.8f); g.RotateTransform(90);
            g.DrawImage(b, -b.Width * sc / 2f, -b.Height * sc / 2f, b.Width * sc, b.Height * sc); g.Restore(st);
        }
        void HpBar(Graphics g, float x, float y, float w2, float v, string label, float s)
        {
            // The ratio is clamped so overkill or overheal cannot draw outside the bar. The fill
            // is green above 0.5, yellow above 0.25 and red otherwise.
            v = U.Cl(v, 0, 1);
            using (var bg = new SolidBrush(Color.FromArgb(40, 30, 26))) g.FillRectangle(bg, x, y, w2, 9 * s);
            using (var f = new SolidBrush(v > 0.5f ? Color.FromArgb(90, 200, 90) : v > 0.25f ? Color.FromArgb(230, 190, 50) : Color.FromArgb(220, 70, 60))) g.FillRectangle(f, x, y, w2 * v, 9 * s);
            using (var p = new Pen(Color.Black, Math.Max(1f, s))) g.DrawRectangle(p, x, y, w2, 9 * s);
            DText(g, label, fS, Color.White, x, y - 10 * s);
        }

        // ===================== AUTO-TEST : deplacements joueur/PNJ =====================
        public string TestRouteLen()
        {
            // Tile coordinates times 16 give pixel positions; each Route call gets its own id.
            var A = new PointF((w.market.X + 7) * 16, (w.market.Y + 8) * 16);
            var r1 = Route(300001, A, new PointF(6544, 2016));   // -> Sambava
            var r2 = Route(300002, A, new PointF(3200, 5616));   // -> Manja
            var r3 = Route(300003, A, new PointF(ArenaPt().X, ArenaPt().Y));
            return "route Tana->Sambava " + (r1 != null ? r1.Count + " noeuds" : "AUCUNE") +
                   ", Tana->Manja " + (r2 != null ? r2.Count + " noeuds" : "AUCUNE") +
                   ", Tana->campagne " + (r3 != null ? r3.Count + " noeuds" : "AUCUNE");
        }
        /// <summary>
        /// The arena entry point is the tile column of w.arena, eight tiles below its Y, in pixels.
        /// </summary>
        System.Drawing.PointF ArenaPt() { return new System.Drawing.PointF(w.arena.X * 16, (w.arena.Y + 8) * 16); }

        // scenario combat de coqs rejoue de bout en bout + captures
        public string TestCockFight(Action<float> run, Action<string> shot)
        {
            // Makes sure the player can afford the bet before the fight starts.
            money = Math.Max(money, 30000);
            OpenCockFight(); run(0.05f);
            shot("vb_coq_choix.png");
            // Setting hit[69] simulates pressing E, so the next run step starts the fight through
            // the normal input path.
            cfSel = 2; cfBet = 1; hit[69] = true; run(0.05f);            // choisit le Mainty, mise 500, lance
            string before = "combat lance = " + (cfPhase == 1);
            float elapsed = 0; bool shotDone = false;
            // The 60 s cap stops the loop if neither rooster ever falls.
            while (cfPhase == 1 && elapsed < 60)
            {
                // The 0.03 strike threshold sits inside the 0.045 perfect zone. The dodge below
                // waits for a window 0.1 s narrower than the game allows, so both are scripted to
                // succeed.
                if (Math.Abs(cfCur - 0.5f) < 0.03f && cfCd <= 0) hit[32] = true;   // frappe quand la flèche est au centre
                if (cfWarn > 0 && cfWarn < CWin[cfSel]) hit[37] = true;            // esquive à temps
                run(1f / 60); elapsed += 1f / 60;
                if (!shotDone && elapsed > 3) { shot("vc_coq_combat.png"); shotDone = true; }
            }
            shot("vd_coq_fin.png");
            string result = before + ", duree " + elapsed.ToString("0.0") + " s, resultat : " + cfMsg + " (vie ton coq " + (int)cfHp1 + ", adversaire " + (int)cfHp2 + ")";
            cfOpen = false;
            return result;
        }

        // =========================== CONSTRUCTION ===========================
        private static bool BSolid(int t) { return t == 1 || t == 2 || t == 5 || t == 6 || t == 7 || t == 8; }
        /// <summary>
        /// Wall types are a subset of the solid types.
        /// </summary>
        private static bool BWall(int t) { return t == 1 || t == 2 || t == 5; }

        public bool CanBuild { get { return false; } }

        /// <summary>
        /// Clears the plot, blocks and World.Extra and reselects block type 1. BLoad calls it first
        /// so that keys missing from the save leave no stale house.
        /// </summary>
        void BuildReset()
        {
            buildMode = false;
            hasPlot = false;
            blocks.Clear(); World.Extra.Clear(); bSel = 1;
        }
        void BSave(Action<string, object> A)
        {
            // With no plot nothing is written, so a save without a plot carries no building data.
            if (!hasPlot) return;
            // format : x bloc y valeur ; + "plot" = x,y
            A("plot", plotX + "," + plotY);
            var sb = new System.Text.StringBuilder();
            // Each entry is "x:y:type;", with the key split back by /4096 and %4096. For example,
            // key 10*4096+25 with type 2 writes "10:25:2;".
            foreach (var kv in blocks) sb.Append(kv.Key / 4096).Append(':').Append(kv.Key % 4096).Append(':').Append(kv.Value).Append(';');
            A("blocks", sb.ToString());
        }
        void BLoad(Dictionary<string, string> d)
        {
            BuildReset();
            string v;
            if (d.TryGetValue("plot", out v))
            {
                string[] p = v.Split(',');
                int px0, py0;
                // The plot is set only when both numbers parse. Otherwise hasPlot stays false and
                // the blocks entry is ignored.
                if (p.Length == 2 && int.TryParse(p[0], out px0) && int.TryParse(p[1], out py0)) { hasPlot = true; plotX = px0; plotY = py0; }
            }
            if (hasPlot && d.TryGetValue("blocks", out v))
            foreach (var it in v.Split(';'))
            {
                var f = it.Split(':'); int x, y, t;
                // Malformed pieces are skipped, including the empty piece after the trailing ';'.
                // Types outside 1..BN.Length-1 and tiles outside the plot are also skipped.
                if (f.Length == 3 && int.TryParse(f[0], out x) && int.TryParse(f[1], out y) && int.TryParse(f[2], out t) && t > 0 && t < BN.Length && InPlot(x, y)) blocks[x * 4096 + y] = (byte)t;
            }
            BRefreshSolid();
        }
        void BRefreshSolid() { World.Extra.Clear(); }
        /// <summary>
        /// The plot is PLOT_W tiles wide and 10 tall, starting at plotX, plotY.
        /// </summary>
        bool InPlot(int tx, int ty) { return hasPlot && tx >= plotX && ty >= plotY && tx < plotX + Game.PLOT_W && ty < plotY + 10; }
        /// <summary>
        /// Returns 0 for an empty tile.
        /// </summary>
        int BAt(int tx, int ty) { byte t; return blocks.TryGetValue(tx * 4096 + ty, out t) ? t : 0; }
        int BCount(Func<int, bool> f)
        {
            int n = 0;
            foreach (var kv in blocks) if (f(kv.Value)) n++;
            return n;
        }
        /// <summary>
        /// A house is done with at least 12 wall-type blocks, one block of type 4 and one of
        /// type 6.
        /// </summary>
        public bool HouseDone()
        {
            if (!hasPlot) return false;
            if (BCount(BWall) < 12) return false;
            if (BCount(t => t == 4) < 1) return false;
            return BCount(t => t == 6) >= 1;
        }
        string HouseProg()
        {
            if (!hasPlot) return "pas de terrain";
            // Counts are capped at their targets, so extra blocks never show as more than the
            // goal.
            return "murs " + Math.Min(12, BCount(BWall)) + "/12, porte " + Math.Min(1, BCount(t => t == 4)) + "/1, lit " + Math.Min(1, BCount(t => t == 6)) + "/1";
        }
        bool PlotFree(int x0, int y0)
        {
            // Scans the plot plus a one-tile border. Types 9, 10 and 5 anywhere reject the spot,
            // and inside the plot only types 0, 1, 6 and 7 are allowed.
            for (int yy = y0 - 1; yy <= y0 + 10; yy++) for (int xx = x0 - 1; xx <= x0 + Game.PLOT_W; xx++)
            {
                byte b = w.At(xx, yy);
                bool edge = xx < x0 || yy < y0 || xx >= x0 + Game.PLOT_W || yy >= y0 + 10;
                if (b == 9 || b == 10 || b == 5) return false;
                if (!edge && b != 0 && b != 1 && b != 6 && b != 7) return false;
            }
            return true;
        }
        void BCursor(out int cx, out int cy)
        {
            // The player's tile uses py-2, the same rule BPlace uses to stop you building on your
            // own tile.
            int tx = (int)Math.Floor(px / 16f), ty = (int)Math.Floor((py - 2) / 16f);
            // Steps one tile by facing: pdir 2 means x-1, 3 means x+1, 0 means y+1 and 1 means
            // y-1.
            cx = tx + (pdir == 2 ? -1 : pdir == 3 ? 1 : 0);
            cy = ty + (pdir == 0 ? 1 : pdir == 1 ? -1 : 0);
        }
        void BPlace(int tx, int ty)
        {
            if (!InPlot(tx, ty)) { Say("Tu ne peux construire que sur TON terrain (cadre jaune).", Color.Salmon); return; }
            int cur = BAt(tx, ty);
            // Selection 0 demolishes and refunds half the price using integer division, so a price
            // of 15 refunds 7.
            if (bSel == 0)
            {
                if (cur == 0) return;
                blocks.Remove(tx * 4096 + ty); money += BP[cur] / 2;
                Say("Demoli : " + BN[cur] + " (+" + Fmt(BP[cur] / 2) + " Ar)", Color.Silver);
                BRefreshSolid(); return;
            }
            // Occupied tiles must be demolished first, so placing never silently replaces a block
            // or its cost.
            if (cur != 0) { Say("Il y a deja " + BN[cur] + " ici : choisis Demolir d'abord.", Color.Salmon); return; }
            int px0 = (int)Math.Floor(px / 16f), py0 = (int)Math.Floor((py - 2) / 16f);
            // A solid block may not go on the tile the player stands on.
            if (BSolid(bSel) && tx == px0 && ty == py0) { Say("Pousse-toi un peu : tu es sur cette case !", Color.Salmon); return; }
            if (money < BP[bSel]) { Say("Tsy ampy ny vola ! " + BN[bSel] + " = " + Fmt(BP[bSel]) + " Ar", Color.Salmon); return; }
            // Money is taken only after every check passes, so a refused placement costs nothing.
            money -= BP[bSel];
            blocks[tx * 4096 + ty] = (byte)bSel;
            BRefreshSolid();
            // Shown only when the block just placed is type 6, it is the only one, and the house
            // now counts as done.
            if (HouseDone() && BCount(t => t == 6) == 1 && bSel == 6) Say("Ta maison est prete ! E pres du lit : dormir et sauvegarder.", Color.Gold);
        }
        void BuildTick(float dt) { buildMode = false; }

        void SleepAtHome()
        {
            // time is in minutes of the day, so 1230 gives hour 20.
            int hour = (int)(time / 60);
            // From 20:00 to 05:59 the player sleeps through to 6:30. The day advances only when
            // sleeping before midnight.
            if (hour >= 20 || hour < 6)
            {
                if (hour >= 20) day++;
                // A full sleep sets health to 100 and lowers hunger and thirst by 15 each, floored
                // at 0.
                time = 6 * 60 + 30; health = 100; hunger = Math.Max(0, hunger - 15); thirst = Math.Max(0, thirst - 15);
                Say("Natory tsara tao an-tranonao ! Il est 6h30, jour " + day + ".", Color.LightGreen);
            }
            else { health = Math.Min(100, health + 15); time += 30; Say("Tu te reposes dans ta maison : +15 vie.", Color.LightGreen); }
            // Both branches save to slot 0.
            SaveSlot(0);
        }

        void BuildRenderWorld(int tx0, int ty0, int tx1, int ty1) { }
    }
}
