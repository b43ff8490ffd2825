/*
 * Renders each frame and its overlays. BuildMap colours the minimap bitmap from w.T and then calls
 * BuildAtlas, so the minimap and the terrain atlas are always rebuilt together. Render wraps
 * RenderCore between debug timing hooks. RenderCore either draws the splash and stops, or draws
 * the world into buf, copies it into the fixed 480x270 back bitmap and scales that into the window
 * with black letterbox bands. It then draws the HUD layers on top, with the scale s and offsets
 * dx, dy shared by every helper. Later calls paint over earlier ones, so the order of calls sets
 * what ends up on top.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace GasyCity
{
    internal partial class Game
    {
        //--- Minimap (256x256) -----------------------------------------------
        private void BuildMap()
        {
            // Both bitmaps are 32bppRgb, so each row is exactly N*4 bytes with no padding, and one
            // Marshal.Copy of a row-major int array fills the whole image.
            mapBmp = new Bitmap(World.N, World.N, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            int[] data = new int[World.N * World.N];
            for (int y = 0; y < World.N; y++)
            {
                for (int x = 0; x < World.N; x++)
                {
                    int c;
                    // Each tile value maps to one fixed colour, and any value not listed falls to
                    // the default. The minimap holds one pixel per tile.
                    switch (w.T[x, y])
                    {
                        case 0: c = U.C(84, 150, 62); break;
                        case 1: c = U.C(170, 92, 56); break;
                        case 2: c = U.C(64, 64, 70); break;
                        case 3: c = U.C(196, 120, 76); break;
                        case 4: c = U.C(170, 164, 156); break;
                        case 5: c = U.C(40, 104, 184); break;
                        case 6: c = U.C(228, 208, 150); break;
                        case 7: c = U.C(120, 186, 92); break;
                        case 8: c = U.C(196, 164, 132); break;
                        // M is masked with & 7, giving an index from 0 to 7, so Art.RoofCols must
                        // hold at least eight entries.
                        case 9: c = U.Sh(Art.RoofCols[w.M[x, y] & 7], 0.9f); break;
                        case 10: c = U.C(230, 80, 60); break;
                        case 11: c = U.C(90, 120, 220); break;
                        case 12: c = U.C(140, 108, 76); break;
                        case 16: c = U.C(150, 104, 200); break;
                        case 17: c = U.C(150, 140, 130); break;
                        case 18: c = U.C(120, 84, 50); break;
                        default: c = U.C(36, 100, 46); break; // arbre
                    }
                    // Writing at y*N+x follows the bitmap's top-down scan order, which is what
                    // makes the single block copy below line up.
                    data[y * World.N + x] = c;
                }
            }
            var bd = mapBmp.LockBits(new Rectangle(0, 0, World.N, World.N),
                System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            Marshal.Copy(data, 0, bd.Scan0, data.Length);
            mapBmp.UnlockBits(bd);
            // Calling BuildAtlas here keeps the atlas in step with the minimap whenever the tile
            // data is recoloured.
            BuildAtlas();
        }

        /// <summary>
        /// Builds a second N x N bitmap with a softer palette. Tile 5 is split between the shal and
        /// sea colours and one mid tone, and tiles with no explicit branch get a radial gradient.
        /// </summary>
        private void BuildAtlas()
        {
            //--- Atlas de décor (sol + eau) ---------------------------------
            int S = World.N;
            int[] d = new int[S * S];
            int sea = U.C(156, 212, 240), shal = U.C(110, 176, 226), L = U.C(250, 244, 192), D = U.C(246, 232, 170);
            for (int y = 0; y < S; y++)
                for (int x = 0; x < S; x++)
                {
                    byte t = w.T[x, y];
                    int c;
                    if (t == 5)
                    {
                        // A tile 5 cell takes the shal colour when any cell in its 3x3 block,
                        // itself included, read through w.At, is neither 5 nor 0. The outer loop
                        // stops as soon as sh becomes true, because the inner break only leaves
                        // the inner loop.
                        bool sh = false;
                        for (int dy = -1; dy <= 1 && !sh; dy++)
                            for (int dx = -1; dx <= 1; dx++)
                            {
                                byte nb = w.At(x + dx, y + dy);
                                if (nb != 5 && nb != 0) { sh = true; break; }
                            }
                        // The mid tone is used only away from the side edges (x from 41 to S-41)
                        // where World.MadaLand holds. Elsewhere non-shallow cells use sea.
                        bool bg = x > 40 && x < S - 40 && World.MadaLand(x, y);
                        c = sh ? shal : (bg ? U.C(120, 190, 235) : sea);
                    }
                    else if (t == 2) c = U.C(222, 92, 52);
                    else if (t == 3) c = U.C(236, 150, 100);
                    else if (t == 9 || t == 4 || t == 8 || t == 10) c = U.C(232, 196, 160);
                    else if (World.IsTree(t) && t != 12) c = U.C(214, 230, 166);
                    else if (t == 7) c = U.C(226, 238, 170);
                    else if (t == 17) c = U.C(222, 196, 150);
                    else if (t == 6) c = U.C(246, 236, 170);
                    else
                    {
                        // ev falls with distance from (370, 300). At distance 64 it is 1.4-0.4 =
                        // 1.0, so the colour is fully D. At distance 224 it is 1.4-1.4 = 0, so the
                        // colour is L. Values in between blend each channel linearly.
                        float ev = U.Cl(1.4f - U.Dist(x, y, 370f, 300f) / 160f, 0f, 1f);
                        // The channels are read back by shifting, so this relies on the packed
                        // values holding red in bits 16-23, green in bits 8-15 and blue in the low
                        // byte.
                        int R1 = (L >> 16) & 255,
                            G1 = (L >> 8) & 255,
                            B1 = L & 255,
                            R2 = (D >> 16) & 255,
                            G2 = (D >> 8) & 255,
                            B2 = D & 255;
                        c = U.C((int)(R1 + (R2 - R1) * ev), (int)(G1 + (G2 - G1) * ev), (int)(B1 + (B2 - B1) * ev));
                    }
                    d[y * S + x] = c;
                }
            atlasBmp = new Bitmap(S, S, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            var ad = atlasBmp.LockBits(new Rectangle(0, 0, S, S),
                System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            Marshal.Copy(d, 0, ad.Scan0, d.Length);
            atlasBmp.UnlockBits(ad);
        }

        /// <summary>
        /// Recreates the four HUD fonts, disposing the old ones, only when the scale moves by 0.01 or
        /// more, so steady frames reuse them. At s=2 the sizes are 13, 17, 60 and 80 pixels. At
        /// s=0.5 the Max floors hold them at 6, 8, 16 and 20.
        /// </summary>
        private void Fonts(float s)
        {
            if (Math.Abs(s - fScale) < 0.01f) return;   // unchanged scale
            fScale = s;
            if (fS != null) fS.Dispose();
            if (fM != null) fM.Dispose();
            if (fB != null) fB.Dispose();
            if (fT != null) fT.Dispose();
            fS = new Font("Consolas", Math.Max(6f, 6.5f * s), FontStyle.Bold, GraphicsUnit.Pixel);
            fM = new Font("Consolas", Math.Max(8f, 8.5f * s), FontStyle.Bold, GraphicsUnit.Pixel);
            fB = TitleFont(Math.Max(16f, 30f * s), GraphicsUnit.Pixel);
            fT = TitleFont(Math.Max(20f, 40f * s), GraphicsUnit.Pixel);
        }
        /// <summary>
        /// Impact where the machine has it, else the sans-serif in bold: without Impact (Mono),
        /// fontconfig may hand over a symbol font under that name.
        /// </summary>
        internal static Font TitleFont(float size, GraphicsUnit unit)
        {
            using (var t = new Font("Impact", 10f))
                return t.Name == "Impact" ? new Font("Impact", size, FontStyle.Regular, unit) : new Font(FontFamily.GenericSansSerif, size, FontStyle.Bold, unit);
        }
        /// <summary>
        /// Draws a gauge for a value v on a 0-100 scale. It paints a dark frame s pixels larger on
        /// every side, the full track in a third of colour c, then the filled part, whose width is
        /// v/100 passed through U.Cl with 0 and 1. A translucent white strip over the top third of
        /// the fill is drawn last. With v=45 and wdt=90 the fill is 40.5 pixels wide.
        /// </summary>
        private void Bar(Graphics g, float x, float y, float wdt, float h, float v, Color c, float s)
        {
            using (var back = new SolidBrush(Color.FromArgb(200, 20, 20, 24)))
                g.FillRectangle(back, x - s, y - s, wdt + 2 * s, h + 2 * s);
            using (var dim = new SolidBrush(Color.FromArgb(255, c.R / 3, c.G / 3, c.B / 3)))
                g.FillRectangle(dim, x, y, wdt, h);
            using (var br = new SolidBrush(c))
                g.FillRectangle(br, x, y, wdt * U.Cl(v / 100f, 0, 1), h);
            using (var gloss = new SolidBrush(Color.FromArgb(90, 255, 255, 255)))
                g.FillRectangle(gloss, x, y, wdt * U.Cl(v / 100f, 0, 1), h / 3f);
        }
        private void Star(Graphics g, float cx, float cy, float r, bool on)
        {
            // The ten points alternate between the outer radius r and the inner radius 0.45r, 36
            // degrees apart, starting straight up, which gives a five-pointed star.
            PointF[] pts = new PointF[10];
            for (int i = 0; i < 10; i++)
            {
                double a = -Math.PI / 2 + i * Math.PI / 5;
                float rad = i % 2 == 0 ? r : r * 0.45f;
                pts[i] = new PointF(cx + (float)Math.Cos(a) * rad, cy + (float)Math.Sin(a) * rad);
            }
            // A lit star turns white instead of gold only while wanted is above 0, PoliceNear
            // returns true for DNear[diff], and (int)(gt*4) is even. That means it alternates
            // every quarter unit of gt.
            bool flash = on && wanted > 0 && ((int)(gt * 4) & 1) == 0 && PoliceNear(DNear[diff]);
            using (var br = new SolidBrush(on ? (flash ? Color.White : Color.Gold) : Color.FromArgb(120, 60, 60, 60)))
                g.FillPolygon(br, pts);
            using (var pen = new Pen(Color.FromArgb(220, 20, 20, 20), Math.Max(1f, r / 5)))
                g.DrawPolygon(pen, pts);
        }

        //--- Rendu d'une frame -----------------------------------------------
        public void Render(Graphics g, int cw, int ch)
        {
            // DbgRenderEnd sits in finally so the debug timing closes even when RenderCore throws.
            DbgRenderBegin();
            try { RenderCore(g, cw, ch); }
            finally { DbgRenderEnd(); }
        }

        // Corps de Render extrait : Render n'est plus qu'un wrapper begin/finally DbgRenderEnd.
        private void RenderCore(Graphics g, int cw, int ch)
        {
            // During the splash, DrawSplash gets the elapsed time SPLASH - splashT and a progress
            // fraction from 0 to 1. The method then returns before any world, blit or HUD work.
            TapBeginFrame();
            //--- Splash screen -----------------------------------------------
            if (splashT > 0f)
            {
                g.CompositingMode = CompositingMode.SourceOver;
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                g.SmoothingMode = SmoothingMode.AntiAlias;
                DrawSplash(g, cw, ch, SPLASH - splashT, 1f - splashT / SPLASH);
                g.SmoothingMode = SmoothingMode.None;
                return;
            }
            double t0 = dbgClock.Elapsed.TotalMilliseconds;
            // An interior view replaces the world only outside the title screen. Fireworks and
            // weather overlays are drawn into the world frame only when not on the title.
            if (inside != null && !title) RenderInside(); else { RenderWorld(); if (!title) { FireworksOverlay(); WeatherOverlay(); } }
            // Marshal.Copy writes buf.Length ints into a locked 480x270 area, so buf must hold no
            // more than 480*270 pixels.
            var bdlk = back.LockBits(new Rectangle(0, 0, 480, 270),
                System.Drawing.Imaging.ImageLockMode.WriteOnly,
                System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            Marshal.Copy(buf, 0, bdlk.Scan0, buf.Length);
            back.UnlockBits(bdlk);
            // Each perf figure is a running average that keeps 90% of the previous value and adds
            // 10% of this frame's time, which smooths out single slow frames.
            double t1 = dbgClock.Elapsed.TotalMilliseconds;
            // F3 perf : monde (incl. LockBits/Marshal/UnlockBits ci-dessus).
            pfWorld = pfWorld * 0.9 + (t1 - t0) * 0.1;

            //--- Mise à l'échelle + bandes noires ----------------------------
            float s = Math.Min(cw / 480f, ch / 270f);
            // s is the largest uniform scale that fits 480x270 into the client area. For a
            // 1000x700 window, s is about 2.083, giving dw2=1000 and dh2=562, so dx=0 and dy=69.
            // Only the top and bottom bands are filled in that case.
            int dw2 = (int)(480 * s), dh2 = (int)(270 * s);
            int dx = (cw - dw2) / 2, dy = (ch - dh2) / 2;
            // SourceCopy, nearest-neighbour sampling and a half-pixel offset blit the
            // low-resolution frame as hard-edged pixel blocks without blending at the edges.
            g.CompositingMode = CompositingMode.SourceCopy;
            g.InterpolationMode = InterpolationMode.NearestNeighbor;
            g.PixelOffsetMode = PixelOffsetMode.Half;
            if (dx > 0)
            {
                g.FillRectangle(Brushes.Black, 0, 0, dx, ch);
                g.FillRectangle(Brushes.Black, dx + dw2, 0, cw - dx - dw2, ch);
            }
            if (dy > 0)
            {
                g.FillRectangle(Brushes.Black, 0, 0, cw, dy);
                g.FillRectangle(Brushes.Black, 0, dy + dh2, cw, ch - dy - dh2);
            }
            // When FastBlit returns false, GDI+ DrawImage performs the same scaled copy instead.
            if (!FastBlit(g, dx, dy, dw2, dh2))
                g.DrawImage(back, new Rectangle(dx, dy, dw2, dh2));
            double t2 = dbgClock.Elapsed.TotalMilliseconds;
            // F3 perf : blit (FastBlit + fallback DrawImage).
            pfBlit = pfBlit * 0.9 + (t2 - t1) * 0.1;

            //--- HUD en texte ------------------------------------------------
            g.CompositingMode = CompositingMode.SourceOver;
            // Blending is switched back to SourceOver so the translucent panels and antialiased
            // text drawn next mix with the frame below.
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
            g.SmoothingMode = SmoothingMode.None;
            Fonts(s);
            BuildHud(g, s, dx, dy, dw2, dh2);
            HUD(g, s, dx, dy, dw2, dh2);
            QuestHud(g, s, dx, dy, dw2, dh2);
            double t3 = dbgClock.Elapsed.TotalMilliseconds;
            // F3 perf : HUD (texte + QuestHud). Le texte DebugOverlay suit (dernier dessin).
            pfHud = pfHud * 0.9 + (t3 - t2) * 0.1;
            DebugOverlay(g, s, dx, dy, dw2, dh2);
        }

        /// <summary>
        /// Converts world coordinates to window coordinates through the camera origin ox and oy.
        /// With ox=100, wx=150, s=2 and dx=0, the result is 100.
        /// </summary>
        private float SX(float wx, float s, int dx) { return dx + (wx - ox) * s; }
        private float SY(float wy, float s, int dy) { return dy + (wy - oy) * s; }

        /// <summary>
        /// Paints the HUD layers in a fixed order, from speech bubbles through the stats panel,
        /// clock, weapon, vehicle gauges, minimap, taxi guidance, messages and modal screens, down
        /// to the death or arrest overlay and the pause screen. Anything drawn later covers what
        /// was drawn earlier.
        /// </summary>
        private void HUD(Graphics g, float s, int dx, int dy, int dw2, int dh2)
        {
            //--- Bulles texte ------------------------------------------------
            if (inside == null)
            {
                // Speech bubbles are drawn before the title check, so they also appear over the
                // title screen when no interior is open.
                foreach (Ped pd in peds)
                    if (pd.sayT > 0 && pd.say != null)
                        Bubble(g, pd.say, SX(pd.x, s, dx), SY(pd.y - 26, s, dy), s);
                foreach (Car c in cars)
                    if (c.sayT > 0 && c.say != null)
                        Bubble(g, c.say, SX(c.x, s, dx), SY(c.y - 20, s, dy), s);
            }

            //--- Titre -------------------------------------------------------
            if (title) { TitleScreen(g, s, dx, dy, dw2, dh2); return; }
            // cx and cy anchor the stats panel 6 scaled pixels inside the top-left corner of the
            // game area. Every row below is offset from them.
            float cx = dx + 6 * s, cy = dy + 6 * s;
            using (var panel = new SolidBrush(Color.FromArgb(150, 10, 14, 20)))
                g.FillRectangle(panel, cx - 3 * s, cy - 3 * s, 118 * s, 58 * s);
            // Group separators from N0, including non-breaking spaces, are turned into plain
            // spaces, so 1234567 shows as "Ar 1 234 567".
            Txt(g, "Ar " + money.ToString("N0").Replace(",", " ").Replace("\u00A0", " "),
                fM, Color.FromArgb(120, 230, 120), cx, cy - 1 * s);
            Txt(g, "+", fS, Color.FromArgb(255, 90, 90), cx, cy + 11 * s);
            Bar(g, cx + 10f * s, cy + 13 * s, 90 * s, 5 * s, health, Color.FromArgb(230, 50, 50), s);
            Txt(g, "Hanina", fS, Color.FromArgb(255, 180, 80), cx, cy + 21 * s);
            Bar(g, cx + 30 * s, cy + 23 * s, 70 * s, 4 * s, hunger, Color.FromArgb(240, 150, 40), s);
            Txt(g, "Rano", fS, Color.FromArgb(120, 190, 255), cx, cy + 30 * s);
            Bar(g, cx + 30 * s, cy + 32 * s, 70 * s, 4 * s, thirst, Color.FromArgb(60, 150, 240), s);
            Txt(g, DateStr() + "   [I] Sac (" + SlotsUsed() + "/16)", fS,
                Color.Silver, cx, cy + 40 * s);
            if (bankMoney > 0)
                Txt(g, "Banky BRED : " + Fmt(bankMoney) + " Ar", fS,
                    Color.FromArgb(255, 150, 150), cx, cy + 48 * s);
            // Rows after the bank line stack downward in steps of 8*s. The bank, network and buff
            // lines each push later rows down only when they are shown.
            float cy2 = cy + (bankMoney > 0 ? 56 : 48) * s;
            if (netOn) { Txt(g, NetStatus(), fS, Color.FromArgb(120, 200, 255), cx, cy2); cy2 += 8 * s; }
            string b = BuffText();
            if (b != "") { Txt(g, b, fS, Color.FromArgb(255, 190, 90), cx, cy2); cy2 += 8 * s; }
            PremiumHud(g, s, cx, cy2);

            float r = dx + dw2 - 6 * s;
            // time is treated as minutes of the day, so 754 shows as "12:34".
            int hh = (int)(time / 60), mm = (int)(time % 60);
            Txt(g, hh.ToString("00") + ":" + mm.ToString("00"), fM, Color.White,
                r, cy - 1 * s, 2);
            // Weather under the clock.
            if (inside == null)
                Txt(g, WeatherText(), fS,
                    cyclone ? Color.OrangeRed : rain > 0.25f ? Color.LightSkyBlue : Color.FromArgb(255, 230, 150),
                    r - 40 * s, cy + 1 * s, 2);
            DeliveryHUD(g, s, dx, dy, dw2);
            AutoSaveHud(g, s, dx, dy, dw2);
            // Stars are laid out right to left, with i=0 the rightmost. Star i is lit when 5-i <=
            // wanted, so wanted=2 lights i=3 and i=4, the two leftmost stars.
            if (wanted > 0)
                for (int i = 0; i < 5; i++)
                    Star(g, r - 6 * s - i * 13 * s, cy + 18 * s, 5.5f * s, (5 - i) <= wanted);
            if (drunkT > 0)
                Txt(g, "~ Mamo (ivre) ~", fS, Color.Orange, r, cy + 27 * s, 2);

            //--- Arme + munitions courantes ----------------------------------
            var wbmp = Art.WeaponBmp[curW];
            float ws = 1.6f * s;           // compact icon
            float wx = r - 46 * s - wbmp.Width * ws;
            float wy = dy + dh2 - 8 * s - wbmp.Height * ws;
            using (var bg = new SolidBrush(Color.FromArgb(150, 10, 14, 20)))
                g.FillRectangle(bg, wx - 4 * s, dy + dh2 - 33 * s, r - wx + 6 * s, 30 * s);
            g.DrawImage(wbmp, wx, wy, wbmp.Width * ws, wbmp.Height * ws);
            // Weapon slots 0 and 1 show "oo" instead of an ammo count. Other slots show their
            // count, drawn in salmon when it reaches zero.
            string cnt = curW < 2 ? "oo" : ammo[curW].ToString();
            Txt(g, cnt, fM, curW >= 2 && ammo[curW] == 0 ? Color.Salmon : Color.White, r,
                dy + dh2 - 17 * s, 2);
            Txt(g, WN[curW], fS, Color.Silver, r, dy + dh2 - 32 * s, 2);
            //--- Jauge véhicule (vitesse / carburant / cargaison) ------------
            if (pcar != null)
            {
                // Speed is shown as |spd| times 0.5. Health is shown as the percentage pcar.hp /
                // t.hp * 100. The fuel bar turns red below 15.
                CarType t = CT[pcar.type];
                float by = dy + dh2 - 62 * s;
                Txt(g, t.name, fS, Color.LightSkyBlue, r, by, 2);
                Txt(g, (int)(Math.Abs(pcar.spd) * 0.5f) + " km/h", fM, Color.White, r, by + 8 * s, 2);
                Bar(g, r - 60 * s, by - 6 * s, 60 * s, 3 * s, pcar.hp / t.hp * 100f, Color.FromArgb(200, 200, 210), s);
                Bar(g, r - 60 * s, by - 13 * s, 60 * s, 3 * s, pcar.fuel,
                    pcar.fuel < 15 ? Color.FromArgb(230, 60, 40) : Color.FromArgb(240, 180, 40), s);
                Txt(g, "Essence", fS, Color.FromArgb(240, 180, 40), r - 60 * s - 4 * s, by - 17 * s, 2);
                if (CargoCount() > 0)
                    Txt(g, "Cargaison " + CargoCount() + "/" + Capacity(), fS,
                        Color.FromArgb(200, 230, 160), r - 60 * s - 4 * s, by - 9 * s, 2);
            }
            // The minimap is an 86*s square anchored 92*s above the bottom of the game area, with
            // the current zone or building name 10*s above it.
            MiniMap(g, s, dx + 6 * s, dy + dh2 - 92 * s, 86 * s);
            Txt(g, inside != null ? inside.b.name : w.Zone(px, py), fS, Color.White,
                dx + 6 * s, dy + dh2 - 102 * s);
            AdventureHUD(g, s, dx, dy, dw2);

            //--- Barre de message --------------------------------------------
            float by0 = dy + dh2 - 30 * s;
            // Taxi objective + off-screen arrow.
            if (mState > 0 && inside == null)
            {
                float dist = U.Dist(px, py, mX, mY) / 4f;   // pixels -> metres (16 px = 4 m)
                // Past 1000 m the distance switches to kilometres with one decimal, so 2500 m
                // reads "2.5 km".
                string obj = mState == 1
                    ? "TAXI : Va chercher le client (" + (int)dist + " m)"
                    : "TAXI : Depose le client a " + mDest + " (" + (dist > 1000 ? (dist / 1000).ToString("0.0") + " km" : ((int)dist) + " m") + ")  +" + mReward + " Ar";
                Txt(g, obj, fS, Color.Gold, dx + dw2 / 2, dy + 6 * s, 1);
                float tx = SX(mX, s, dx), ty = SY(mY, s, dy);
                // The arrow is drawn only when the target's screen position falls outside the game
                // area.
                bool off = tx < dx || tx > dx + dw2 || ty < dy || ty > dy + dh2;
                if (off) Arrow(g, s, dx, dy, dw2, dh2, tx, ty);
            }
            // Chat lines (newest closest to bottom bar).
            float my = by0;
            // Walking the list from the end puts the newest message on by0, with older ones 9*s
            // higher each. Alpha is 255*min(1, t), so a message with t=0.5 shows at alpha 127.
            for (int i = msgs.Count - 1; i >= 0; i--)
            {
                var mg = msgs[i];
                int ma = (int)(255f * Math.Min(1f, mg.t));
                Txt(g, mg.text, fS, Color.FromArgb(ma, mg.col), dx + dw2 / 2, my, 1);
                my -= 9 * s;
            }
            // Only one of the interior HUD, the shop or the prompt is drawn. The full-screen
            // panels after it can stack on top of each other.
            if (inside != null) HUDInside(g, s, dx, dy, dw2, dh2);
            else if (shop != null) DrawShop(g, s, dx, dy, dw2, dh2);
            else if (prompt != "")
                Txt(g, prompt, fM, Color.FromArgb(255, 250, 220), dx + dw2 / 2, dy + dh2 - 18 * s, 1);
            if (bigMap) BigMap(g, s, dx, dy, dw2, dh2);
            if (invOpen) InventoryScreen(g, s, dx, dy, dw2, dh2);
            if (pcOpen) PCScreen(g, s, dx, dy, dw2, dh2);
            if (cfOpen) CockScreen(g, s, dx, dy, dw2, dh2);
            NewHud(g, s, dx, dy, dw2, dh2);
            ChatHud(g, s, dx, dy, dw2, dh2);
            if (kbOpen && kbCode >= 5 && !title) DrawKeyboard(g, s, dx, dy, dw2, dh2);
            if (chatPanel && shop == null && !title && !paused) ChatPanel(g, s, dx, dy, dw2, dh2);
            //--- Overlay écran -----------------------------------------------
            if (overlayT > 0)
            {
                // Dim alpha is 140*min(1, (3.5-overlayT)*2). When overlayT is 3.5 it is 0, and
                // from 3.0 down it reaches the full 140.
                using (var dim = new SolidBrush(Color.FromArgb((int)(140 * Math.Min(1, (3.5f - overlayT) * 2)),
                    overlayDead ? 80 : 10, 10, overlayDead ? 10 : 60)))
                    g.FillRectangle(dim, dx, dy, dw2, dh2);
                Txt(g, overlayText, fB, overlayDead ? Color.FromArgb(230, 40, 40) : Color.FromArgb(80, 140, 255),
                    dx + dw2 / 2, dy + dh2 / 2 - 22 * s, 1);
                Txt(g, overlayDead ? "(Tu es mort...)" : "(Arrete par la police !)", fM, Color.White, dx + dw2 / 2, dy + dh2 / 2 + 12 * s, 1);
            }
            if (paused) PauseScreen(g, s, dx, dy, dw2, dh2);
        }

        /// <summary>
        /// Places a gold arrow on the edge of a rectangle inset 22*s from the game area's borders,
        /// on the line from the centre toward the off-screen target. The arrow's tip points
        /// outward.
        /// </summary>
        private void Arrow(Graphics g, float s, int dx, int dy, int dw2, int dh2, float tx, float ty)
        {
            float cx = dx + dw2 / 2f, cy = dy + dh2 / 2f;
            float ax = tx - cx, ay = ty - cy, len = (float)Math.Sqrt(ax * ax + ay * ay);
            ax /= len; ay /= len;
            // ex is the distance along the unit ray to whichever inset edge is hit first. The
            // Max(0.01) keeps an axis-aligned ray from dividing by zero. For a target straight to
            // the right, ay=0, so the x bound wins.
            float ex = Math.Min((dw2 / 2f - 22 * s) / Math.Max(0.01f, Math.Abs(ax)),
                                (dh2 / 2f - 22 * s) / Math.Max(0.01f, Math.Abs(ay)));
            float px2 = cx + ax * ex, py2 = cy + ay * ex, a = 8 * s;
            // The tip lies a past the edge point along the ray. The two base corners sit 0.5a back
            // from it and 0.6a to either side.
            var tri = new PointF[] {
                new PointF(px2 + ax * a, py2 + ay * a),
                new PointF(px2 - ay * a * 0.6f - ax * a * 0.5f, py2 + ax * a * 0.6f - ay * a * 0.5f),
                new PointF(px2 + ay * a * 0.6f - ax * a * 0.5f, py2 - ax * a * 0.6f - ay * a * 0.5f) };
            using (var gb = new SolidBrush(Color.Gold)) g.FillPolygon(gb, tri);
            using (var pn = new Pen(Color.Black, Math.Max(1f, s))) g.DrawPolygon(pn, tri);
        }

        /// <summary>
        /// Shows a 56-tile window of mapBmp centred on the player, with world pixels divided by 16
        /// to get tiles. sc is the number of screen pixels per tile. When size is 172, sc is about
        /// 3.07.
        /// </summary>
        private void MiniMap(Graphics g, float s, float x, float y, float size)
        {
            int view = 56;
            var src = new RectangleF(px / 16f - view / 2f, py / 16f - view / 2f,
                view, view);
            using (var bg = new SolidBrush(Color.FromArgb(220, 10, 10, 14)))
                g.FillRectangle(bg, x - 2 * s, y - 2 * s, size + 4 * s, size + 4 * s);
            // Clipping to the square between Save and Restore keeps the map and the markers near
            // its edge inside it. The frame and label are drawn after Restore, so they are not
            // clipped.
            var state = g.Save();
            g.SetClip(new RectangleF(x, y, size, size));
            g.FillRectangle(Brushes.MidnightBlue, x, y, size, size);
            g.DrawImage(mapBmp, new RectangleF(x, y, size, size), src, GraphicsUnit.Pixel);
            float sc = size / view;

            // to maps a world position to minimap coordinates with the same divide-by-16 and
            // source offset used for the drawn image, so markers line up with the terrain.
            Func<float, float, PointF> to = (wx, wy) => new PointF(
                x + (wx / 16f - src.X) * sc, y + (wy / 16f - src.Y) * sc);

            //--- Flics : voitures de police (clignotant rouge/bleu) ---------
            foreach (Car c in cars)
            {
                if (c.driver != 3) continue;
                var cp = to(c.x, c.y);
                // Cars whose driver is 3 alternate between red and blue every sixth of a unit of
                // gt.
                g.FillRectangle(((int)(gt * 6) & 1) == 0 ? Brushes.Red : Brushes.Blue,
                    cp.X - 2 * s, cp.Y - 2 * s, 4 * s, 4 * s);
            }
            foreach (Ped p in peds)
            {
                // Peds of kind 3 are marked only while wanted is above 0.
                if (p.kind != 3 || wanted <= 0) continue;
                var pp = to(p.x, p.y);
                g.FillRectangle(Brushes.Red, pp.X - 1.5f * s, pp.Y - 1.5f * s, 3 * s, 3 * s);
            }
            //--- Client mission (gold dot) ---------------------------------
            if (mState > 0)
            {
                var mp = to(mX, mY);
                g.FillEllipse(Brushes.Gold, mp.X - 3 * s, mp.Y - 3 * s, 6 * s, 6 * s);
                g.DrawEllipse(Pens.Black, mp.X - 3 * s, mp.Y - 3 * s, 6 * s, 6 * s);
            }
            if (delOn)                              // delivery depot (gold)
            {
                var db = to(delX, delY);
                g.FillEllipse(Brushes.Gold, db.X - 3 * s, db.Y - 3 * s, 6 * s, 6 * s);
                g.DrawEllipse(Pens.Black, db.X - 3 * s, db.Y - 3 * s, 6 * s, 6 * s);
            }
            GoldMinimap(to, g, s);
            MapPeers(g, s, to, 3f);
            // Points d'intérêt
            Icon(g, to(w.hosp.X, w.hosp.Y), "H", Color.White, Color.Crimson, s);
            Icon(g, to(w.pol.X, w.pol.Y), "P", Color.White, Color.RoyalBlue, s);
            var me = to(px, py);
            // On foot, the facing comes from pdir: 0 gives +1.57, 1 gives -1.57, 2 gives 3.14, and
            // anything else gives 0. In a car, pcar.ang is used instead.
            float dir = pcar != null ? pcar.ang : (pdir == 0 ? 1.57f :
                        pdir == 1 ? -1.57f : pdir == 2 ? 3.14f : 0f);
            float ba = 4 * s;

            // The tip points along dir. The two rear corners sit 2.4 radians to either side, which
            // gives a narrow pointer.
            var tri = new PointF[] {
                new PointF(me.X + (float)Math.Cos(dir) * ba, me.Y + (float)Math.Sin(dir) * ba),
                new PointF(me.X + (float)Math.Cos(dir + 2.4) * ba, me.Y + (float)Math.Sin(dir + 2.4) * ba),
                new PointF(me.X + (float)Math.Cos(dir - 2.4) * ba, me.Y + (float)Math.Sin(dir - 2.4) * ba) };
            g.FillPolygon(Brushes.White, tri);
            g.DrawPolygon(Pens.Black, tri);
            g.Restore(state);
            using (var pen = new Pen(Color.FromArgb(200, 230, 230, 230), Math.Max(1f, s)))
                g.DrawRectangle(pen, x, y, size, size);
            Txt(g, "M = carte", fS, Color.Silver, x + size + 3 * s, y + size - 8 * s);
        }
    }
}
