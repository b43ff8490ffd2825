/*
 * Renders the full-screen island map, the title screen and the pause menu onto a Graphics supplied
 * by the caller, all sized by a scale factor s and a destination rectangle dx, dy, dw, dh. BigMap
 * fills the sea, draws the atlas bitmap as a centred square and sends every position through one
 * local projection, so roads, towns, landmarks, optional icons, ships, peers and the player all
 * line up with the image. Icon is the shared badge helper for map markers. TitleScreen and
 * PauseScreen paint a backdrop, then pick one page to draw from the shared menuPage value and
 * return as soon as that page is drawn.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace GasyCity
{
    internal partial class Game
    {
        /// <summary>
        /// Draws a one-character badge: a filled square of side 8*s centred on p, then t in fS just
        /// inside the square's top-left corner. With s = 2 the square spans p-8 to p+8 on both
        /// axes.
        /// </summary>
        private void Icon(Graphics g, PointF p, string t, Color fg, Color bg, float s)
        {
            float r = 4f * s;
            using (var br = new SolidBrush(bg)) g.FillRectangle(br, p.X - r, p.Y - r, 2 * r, 2 * r);
            using (var br = new SolidBrush(fg))
                g.DrawString(t, fS, br, p.X - r + s * 0.5f, p.Y - r - s * 0.5f);
        }

        /// <summary>
        /// Draws the map in layers, each painting over the ones before it: sea, atlas, fixed
        /// labels, road names, towns, areas, landmarks, optional place icons, peers, the player and
        /// finally the legend strip.
        /// </summary>
        private void BigMap(Graphics g, float s, int dx, int dy, int dw, int dh)
        {
            Color blue = Color.FromArgb(156, 212, 240), ink = Color.FromArgb(30, 70, 140);
            using (var br = new SolidBrush(blue)) g.FillRectangle(br, dx, dy, dw, dh);
            // The map square has side f, which is 30*s shorter than the area so the title fits
            // above it and the legend fits below. For dh = 600 and s = 2, f = 540 and the square
            // starts 32 pixels below dy, centred horizontally.
            float f = dh - 30f * s;
            float ix = dx + (dw - f) / 2, iy = dy + 16f * s;
            g.DrawImage(atlasBmp, new RectangleF(ix, iy, f, f));
            // k is screen pixels per map unit, so P maps coordinates 0..World.N onto the drawn
            // square. Every later position goes through P, which keeps labels aligned with the
            // atlas at any window size.
            float k = f / World.N;
            Func<float, float, PointF> P = (tx, ty) => new PointF(ix + tx * k, iy + ty * k);
            Txt(g, "MADAGASIKARA - Nosy Mena   (M pour fermer)", fM, Color.FromArgb(255, 236, 150),
                dx + dw / 2, dy + 4f * s, 1);
            Txt(g, "Canal de", fS, Color.FromArgb(70, 130, 200), P(95, 150f).X, P(95, 150f).Y, 1);
            Txt(g, "Mozambique", fS, Color.FromArgb(70, 130, 200), P(95, 162f).X, P(95, 162f).Y, 1);
            Txt(g, "OCEAN", fS, Color.FromArgb(70, 130, 200), P(530, 330).X, P(530, 330).Y, 1);
            Txt(g, "INDIEN", fS, Color.FromArgb(70, 130, 200), P(530, 342).X, P(530, 342).Y, 1);
            // Dashed line spanning the full map width at map row 476, with its pen never thinner
            // than one pixel.
            using (var pen = new Pen(Color.FromArgb(150, 40, 90, 160), Math.Max(1f, s * 0.6f)) { DashStyle = DashStyle.Dash })
                g.DrawLine(pen, P(0, 476).X, P(0, 476).Y, P(World.N, 476).X, P(World.N, 476).Y);
            Txt(g, "Tropique du Capricorne", fS, Color.FromArgb(70, 120, 190), P(470, 468).X, P(470, 468).Y, 0);
            {
                // North arrow: the N sits above the anchor, the shaft runs from 6*s to 18*s below
                // it, and two short strokes from the shaft top form the arrowhead.
                PointF np = P(30, 30);
                Txt(g, "N", fM, ink, np.X, np.Y - 4f * s, 1);
                using (Pen pen = new Pen(ink, Math.Max(1f, s)))
                {
                    g.DrawLine(pen, np.X, np.Y + 6f * s, np.X, np.Y + 18f * s);
                    g.DrawLine(pen, np.X, np.Y + 6f * s, np.X - 3f * s, np.Y + 10f * s);
                    g.DrawLine(pen, np.X, np.Y + 6f * s, np.X + 3f * s, np.Y + 10f * s);
                }
                // The scale bar is 92 map units converted with k, so its length follows the map
                // zoom. Its end ticks are 4*s tall.
                PointF bar = P(20, 530); float len = 92f * k;
                using (Pen pen = new Pen(ink, Math.Max(1f, s)))
                {
                    g.DrawLine(pen, bar.X, bar.Y, bar.X + len, bar.Y);
                    g.DrawLine(pen, bar.X, bar.Y - 2f * s, bar.X, bar.Y + 2f * s);
                    g.DrawLine(pen, bar.X + len, bar.Y - 2f * s, bar.X + len, bar.Y + 2f * s);
                }
                Txt(g, "200 km", fS, ink, bar.X + len / 2, bar.Y - 10f * s, 1);
            }
            {
                // hw and hp are parallel arrays, with name i drawn at point row i. RN 7 appears
                // twice, so that road is labelled at two places. Each box is sized by
                // MeasureString and outlined in the same red as its text, so it fits the string at
                // any font scale.
                string[] hw = { "RN 6", "RN 4", "RN 7", "RN 13", "RN 2", "RN 7" };
                float[,] hp = { { 392, 92 }, { 240, 212 }, { 368, 404 }, { 384, 476 }, { 440, 262 }, { 310, 484 } };
                for (int i = 0; i < hw.Length; i++)
                {
                    PointF q = P(hp[i, 0], hp[i, 1]);
                    SizeF sz = g.MeasureString(hw[i], fS);
                    using (var cb = new SolidBrush(Color.FromArgb(255, 250, 240)))
                        g.FillRectangle(cb, q.X - sz.Width / 2 - 1f * s, q.Y, sz.Width + 2f * s, sz.Height);
                    using (var pen = new Pen(Color.FromArgb(200, 70, 40), Math.Max(1f, s * 0.6f)))
                        g.DrawRectangle(pen, q.X - sz.Width / 2 - 1f * s, q.Y, sz.Width + 2f * s, sz.Height);
                    using (var tb = new SolidBrush(Color.FromArgb(200, 70, 40)))
                        g.DrawString(hw[i], fS, tb, q.X - sz.Width / 2, q.Y);
                }
            }
            {
                // L draws a place marker: a black dot with a white centre at 0.45 of its radius,
                // larger and with fM when big is true, plus a translucent label box. With left
                // set, the label ends 1*s left of the dot instead of starting 1*s to its right.
                Action<float, float, string, bool, bool> L = (tx, ty, nm, big, left) =>
                {
                    PointF q = P(tx, ty);
                    float r = (big ? 3.4f : 2.4f) * s;
                    g.FillEllipse(Brushes.Black, q.X - r, q.Y - r, r * 2, r * 2);
                    g.FillEllipse(Brushes.White, q.X - r * 0.45f, q.Y - r * 0.45f, r * 0.9f, r * 0.9f);
                    Font ft2 = big ? fM : fS;
                    SizeF sz = g.MeasureString(nm, ft2);
                    float lx = left ? q.X - r - 1f * s - sz.Width : q.X + r + 1f * s;
                    using (var bg = new SolidBrush(Color.FromArgb(150, 255, 250, 225)))
                        g.FillRectangle(bg, lx, q.Y - sz.Height / 2, sz.Width, sz.Height);
                    using (var tb = new SolidBrush(Color.FromArgb(20, 20, 24)))
                        g.DrawString(nm, ft2, tb, lx, q.Y - sz.Height / 2);
                };
                L(363, 270, "TANANARIVE", true, true);
                L(461, 276, "Tamatave", false, false);
                L(345, 336, "Antsirabe", false, false);
                L(435, 220, "Moramanga", false, false);
                L(255, 246, "Morondava", false, false);
                // Town markers sit at the centre of each town rectangle.
                foreach (var a in w.towns)
                {
                    string nm = a.name;
                    // A name such as "Foo (Bar)" splits at " (": nm becomes "Foo" and sub becomes
                    // "(Bar)", and they are rejoined with one space, so the visible text is
                    // unchanged. When sub begins "(capitale", only "Foo" is shown. Names without "
                    // (", or that start with it, stay whole.
                    int sp2 = nm.IndexOf(" ("); string sub = sp2 > 0 ? nm.Substring(sp2 + 1) : "";
                    if (sp2 > 0) nm = nm.Substring(0, sp2);
                    if (sub.StartsWith("(capitale")) sub = "";
                    // The label goes on the left for towns passing the column 300 and row 400 test,
                    // and always for Ambovombe.
                    L(a.r.X + a.r.Width / 2, a.r.Y + a.r.Height / 2, nm + (sub != "" ? " " + sub : ""), false,
                        (a.r.X < 300 && a.r.Y > 400) || nm == "Ambovombe");
                }
                foreach (var a in w.areas)
                {
                    // Area names lose "Campagne de " and are centred two map units below the
                    // area's bottom edge.
                    PointF q = P(a.r.X + a.r.Width / 2, a.r.Bottom + 2);
                    using (var tb = new SolidBrush(Color.FromArgb(60, 110, 40)))
                    {
                        string nm2 = a.name.Replace("Campagne de ", "");
                        SizeF sz = g.MeasureString(nm2, fS);
                        g.DrawString(nm2, fS, tb, q.X - sz.Width / 2, q.Y);
                    }
                }
                // A negative X means no arena or games spot, so no icon is drawn.
                if (w.arena.X >= 0) Icon(g, P(w.arena.X, w.arena.Y), "V", Color.Black, Color.FromArgb(250, 200, 60), s);
                if (w.games.X >= 0) Icon(g, P(w.games.X, w.games.Y), "J", Color.Black, Color.FromArgb(120, 220, 120), s);
                // Positions in the finer units are divided by 16 before P, the same conversion
                // used below for hosp, pol, ships, signs, ATMs and the player, so all of them
                // share one screen mapping.
                GoldMinimap((wx, wy) => P(wx / 16f, wy / 16f), g, s * 1.6f);
                string[] gw = { "Tsingy de Bemaraha", "Massif de l'Isalo", "Nosy Be", "Ankarana" };
                PointF[] gp = { World.Tsingy, World.Isalo, World.NosyBe, World.Ankarana };
                for (int i = 0; i < gw.Length; i++)
                {
                    // The Nosy Be label is raised 18 units and the others 4. The small black
                    // square is placed 9*s below the top of the text.
                    PointF q = P(gp[i].X, gp[i].Y + (i == 2 ? -18 : -4));
                    g.FillRectangle(Brushes.Black, q.X - 1.5f * s, q.Y + 9f * s, 3 * s, 3 * s);
                    using (var tb = new SolidBrush(Color.FromArgb(40, 100, 40)))
                    {
                        SizeF sz = g.MeasureString(gw[i], fS);
                        g.DrawString(gw[i], fS, tb, q.X - sz.Width / 2, q.Y);
                    }
                }
                // Place icons are drawn only when mapPOI is set. Their letters match the legend
                // lines in hk, and building rectangles are offset 7 units from their corner.
                if (mapPOI)
                {
                    Icon(g, P(w.hosp.X / 16f, w.hosp.Y / 16f), "H", Color.White, Color.Crimson, s);
                    Icon(g, P(w.pol.X / 16f, w.pol.Y / 16f), "P", Color.White, Color.RoyalBlue, s);
                    PointF mp = P(w.market.X + 7, w.market.Y + 7);
                    Icon(g, mp, "T", Color.Black, Color.Orange, s);
                    Icon(g, P(w.armB.X + 7, w.armB.Y + 7), "A", Color.White, Color.FromArgb(60, 60, 66), s);
                    Icon(g, P(w.bankB.X + 7, w.bankB.Y + 7), "B", Color.White, Color.FromArgb(200, 20, 40), s);
                    Icon(g, P(w.gare.X + 7, w.gare.Y + 7), "G", Color.White, Color.FromArgb(230, 130, 40), s);
                    Icon(g, P(w.cencoB.X + 7, w.cencoB.Y + 7), "C", Color.White, Color.FromArgb(30, 60, 140), s);
                    Icon(g, P(w.barB.X + 7, w.barB.Y + 7), "K", Color.White, Color.FromArgb(200, 40, 140), s);
                    Icon(g, P(w.materB.X + 7, w.materB.Y + 7), "R", Color.Black, Color.FromArgb(250, 200, 40), s);
                    Icon(g, P(w.stadeB.X + 7, w.stadeB.Y + 7), "F", Color.White, Color.FromArgb(40, 150, 70), s);
                    foreach (var pp in w.posts)
                        Icon(g, P(pp.X, pp.Y), "$", Color.White, Color.FromArgb(40, 120, 60), s);
                    Icon(g, P(w.homeB.X + w.homeB.Width / 2, w.homeB.Y + w.homeB.Height / 2), "M", Color.Black, Color.FromArgb(120, 230, 120), s);
                    PointF hm = P(w.homeB.X + w.homeB.Width / 2, w.homeB.Bottom + 1);
                    Txt(g, "Ampitatafika", fS, Color.FromArgb(170, 255, 170), hm.X, hm.Y, 1);
                    foreach (var dk in w.docks)
                        Icon(g, P(dk.X, dk.Y), "~", Color.White, Color.FromArgb(30, 110, 200), s);
                    // Ships without a path are skipped. The position comes from ShipPos, and the
                    // fill is orange unless the ship has a station of zero or more or a g of 5.
                    foreach (var sh in ships)
                        if (sh.path != null)
                        {
                            int mn2;
                            PointF pos = ShipPos(sh, out mn2);
                            PointF mp2 = P(pos.X / 16f, pos.Y / 16f);
                            using (var br = new SolidBrush(sh.station >= 0 || sh.g == 5 ? Color.FromArgb(230, 50, 50) : Color.FromArgb(250, 160, 40)))
                                g.FillRectangle(br, mp2.X - 2.5f * s, mp2.Y - 2f * s, 5 * s, 4 * s);
                            g.DrawRectangle(Pens.Black, mp2.X - 2.5f * s, mp2.Y - 2f * s, 5 * s, 4 * s);
                        }
                    foreach (var e in w.pens)
                    {
                        // Pens whose names start with "Tes" get no icon.
                        if (e.name.StartsWith("Tes")) continue;
                        Icon(g, P(e.r.X + e.r.Width / 2, e.r.Y + e.r.Height / 2), "E", Color.Black, Color.FromArgb(240, 170, 170), s);
                    }
                    foreach (var sg in w.stationSigns)
                        Icon(g, P(sg.X / 16f, sg.Y / 16f), "S", Color.White, Color.FromArgb(210, 40, 40), s);
                    Icon(g, P(w.terminal.X + 10, w.terminal.Y + 2), "I", Color.White, Color.FromArgb(40, 140, 200), s);
                    PointF iv = P(w.terminal.X + 10, w.terminal.Y - 12);
                    Txt(g, "Aeroport Ivato", fS, Color.White, iv.X, iv.Y, 1);
                    // When mState is above zero, a gold dot marks mX, mY. When delOn is set, an
                    // outlined gold dot marks delX, delY.
                    if (mState > 0)
                    {
                        PointF q = P(mX / 16f, mY / 16f);
                        g.FillEllipse(Brushes.Gold, q.X - 4f * s, q.Y - 4f * s, 8 * s, 8 * s);
                    }
                    if (delOn)
                    {
                        PointF q = P(delX / 16f, delY / 16f);
                        g.FillEllipse(Brushes.Gold, q.X - 4 * s, q.Y - 4 * s, 8 * s, 8 * s);
                        g.DrawEllipse(Pens.Black, q.X - 4 * s, q.Y - 4 * s, 8 * s, 8 * s);
                    }
                    Icon(g, P(w.depotB.X + 7, w.depotB.Y + 7), "L", Color.White, Color.FromArgb(230, 120, 30), s);
                    Icon(g, P(w.churchB.X + 7, w.churchB.Y + 7), "+", Color.White, Color.FromArgb(110, 30, 40), s);
                    if (w.dada.X >= 0) Icon(g, P(w.dada.X, w.dada.Y), "D", Color.White, Color.FromArgb(150, 90, 30), s);
                    if (w.redT.Width > 0) Icon(g, P(w.redT.X + 3, w.redT.Y + 2), "#", Color.White, Color.FromArgb(196, 34, 44), s);
                    // When atms is null, no @ icons are drawn.
                    if (atms != null)
                        foreach (var an in atms)
                            Icon(g, P(an.X / 16f, an.Y / 16f), "@", Color.White, Color.FromArgb(200, 20, 40), s);
                    // The loop breaks after its first pass, so only the first spot TankSpots
                    // yields gets an X. If it yields none, nothing is drawn.
                    foreach (var tk in TankSpots())
                    {
                        Icon(g, P(tk.X / 16f, tk.Y / 16f), "X", Color.White, Color.FromArgb(80, 96, 50), s);
                        break;
                    }
                }
                // Peers are drawn before the player so the player's dot stays on top.
                MapPeers(g, s, (wx, wy) => P(wx / 16f, wy / 16f), 2.8f);
                {
                    PointF hm = P(px / 16f, py / 16f);
                    // (int)(gt*4) & 1 switches the fill each time gt advances by 0.25, which makes
                    // the dot blink. For example, gt = 1.1 gives 4 and white, and gt = 1.3 gives 5
                    // and red.
                    g.FillEllipse(((int)(gt * 4) & 1) == 0 ? Brushes.White : Brushes.Red,
                        hm.X - 3 * s, hm.Y - 3 * s, 6 * s, 6 * s);
                    g.DrawEllipse(Pens.Black, hm.X - 3 * s, hm.Y - 3 * s, 6 * s, 6 * s);
                }
                // One legend line per string, used only when icons are shown.
                string[] hk = {
                    "T Tsena   H Hopital   P Polisy   A Armes   B BRED   G Gare   C Cencotrincs",
                    "K Bar   I Ivato   L Livraisons   R Materauto   F Stade   $ Grossiste   S Station   M Maison",
                    "~ Quai   E Enclos   + Eglise   V Coqs   D Dadarabe   # Redland   @ Distributeur   X Tank   [orange] camion   [rouge] citerne" };
                // Without mapPOI, one hint line sits 12*s above the bottom on a 13*s band, and its
                // text offers to hide or show players according to mapPeers. With mapPOI, the
                // three legend lines start 30*s up and are spaced 9.5*s apart, on a 32*s band that
                // covers all of them.
                if (!mapPOI)
                {
                    float by = dy + dh - 12f * s;
                    using (var bg = new SolidBrush(Color.FromArgb(150, 0, 0, 0))) g.FillRectangle(bg, dx, by - 3 * s, dw, 13 * s);
                    Txt(g, "TAB (ou ARME) : afficher les lieux   -   L (ou JOUEURS) : " + (mapPeers ? "cacher" : "afficher") + " les joueurs   -   le point blanc = toi",
                        fS, Color.FromArgb(230, 230, 230), dx + dw / 2, by, 1);
                }
                else
                {
                    float by = dy + dh - 30f * s;
                    using (var bg = new SolidBrush(Color.FromArgb(170, 0, 0, 0))) g.FillRectangle(bg, dx, by - 3 * s, dw, 32 * s);
                    foreach (var ln in hk) { Txt(g, ln, fS, Color.Silver, dx + dw / 2, by, 1); by += 9.5f * s; }
                }
            }
        }

        /// <summary>
        /// Paints a vertical gradient that darkens toward the bottom, a small three-colour bar, a
        /// bobbing title, then the page chosen by menuPage. The checks for 1, 4 and 5 come before
        /// the menuPage &gt;= 2 test; moving that test up would send those pages to DrawSlots.
        /// Values below 2 other than 1 show the main menu with its key hint.
        /// </summary>
        private void TitleScreen(Graphics g, float s, int dx, int dy, int dw, int dh)
        {
            using (var back = new LinearGradientBrush(new RectangleF(dx, dy, dw, dh),
                Color.FromArgb(70, 0, 0, 0), Color.FromArgb(200, 10, 6, 4), LinearGradientMode.Vertical))
                g.FillRectangle(back, dx, dy, dw, dh);
            float fy = dy + 22f * s;
            // The bar is 220*s wide and centred. Its left third is white, and the right two thirds
            // are split into a red upper half and a green lower half, each bh/2 tall.
            float bh = 3f * s, bw = 220f * s, bx = dx + dw / 2 - 110f * s;
            g.FillRectangle(Brushes.White, bx, fy, bw / 3, bh);
            using (var br = new SolidBrush(Color.FromArgb(252, 61, 50))) g.FillRectangle(br, bx + bw / 3, fy, bw * 2 / 3, bh / 2);
            using (var br = new SolidBrush(Color.FromArgb(0, 126, 58))) g.FillRectangle(br, bx + bw / 3, fy + bh / 2, bw * 2 / 3, bh / 2);
            // bob swings between -2*s and +2*s with sin(gt*2), so the title drifts up and down as
            // gt grows.
            float bob = (float)Math.Sin(gt * 2) * 2f * s;
            Txt(g, "GASY CITY", fT, Color.FromArgb(255, 220, 60), dx + dw / 2, dy + 28f * s + bob, 1);
            Txt(g, "~ Nosy Mena ~", fM, Color.FromArgb(240, 90, 70), dx + dw / 2, dy + 74f * s, 1);
            if (menuPage == 1)
            {
                // Help is shifted up 4*s so it clears the return hint at the bottom.
                Help(g, s, dx, dy - 4f * s, dw, dh, false);
                Txt(g, "ENTREE / Echap : retour", fS, Color.Silver, dx + dw / 2, dy + dh - 14f * s, 1);
                return;
            }
            if (menuPage == 4)
            {
                DrawCustom(g, s, dx, dy, dw, dh);
                return;
            }
            if (menuPage == 5)
            {
                DrawMulti(g, s, dx, dw, dy + 100f * s, dh);
                return;
            }
            if (menuPage >= 2)
            {
                DrawSlots(g, s, dx, dw, dy + 112f * s);
                return;
            }
            DrawMenu(g, s, dx, dw, dy + 100f * s);
            Txt(g, "Haut/Bas : choisir    ENTREE : valider    Gauche/Droite : difficulte", fS,
                Color.Silver, dx + dw / 2, dy + dh - 14f * s, 1);
        }

        /// <summary>
        /// Dims the game view under a translucent fill, then dispatches on menuPage like the title
        /// screen but with higher offsets. Page 6 draws the redeem page only here, and other values
        /// of 2 or more go to DrawSlots. Below 2, the PAUSE heading and menu are shown with the
        /// resume hint.
        /// </summary>
        private void PauseScreen(Graphics g, float s, int dx, int dy, int dw, int dh)
        {
            using (var dim = new SolidBrush(Color.FromArgb(170, 6, 8, 12)))
                g.FillRectangle(dim, dx, dy, dw, dh);
            if (menuPage == 1)
            {
                // Help is drawn 50*s higher here than on the title screen, because this backdrop
                // has no title block.
                Help(g, s, dx, dy - 50f * s, dw, dh, false);
                Txt(g, "ENTREE / Echap : retour", fS, Color.Silver, dx + dw / 2, dy + dh - 14f * s, 1);
                return;
            }
            if (menuPage == 5 || menuPage == 6)
            {
                if (menuPage == 5) DrawMulti(g, s, dx, dw, dy + 70f * s, dh);
                else DrawRedeem(g, s, dx, dw, dy + 70f * s, dh);
                return;
            }
            if (menuPage >= 2)
            {
                DrawSlots(g, s, dx, dw, dy + 90f * s);
                return;
            }
            Txt(g, "PAUSE", fB, Color.Gold, dx + dw / 2, dy + 30f * s, 1);
            DrawMenu(g, s, dx, dw, dy + 78f * s);
            Txt(g, "Echap : reprendre", fS, Color.Silver, dx + dw / 2, dy + dh - 14f * s, 1);
        }
    }
}
