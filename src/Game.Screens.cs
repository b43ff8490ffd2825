/*
 * Holds the splash screen, the touch and mouse input and the story objectives on the HUD. Each
 * Render starts with TapBeginFrame, which empties tapZones; the drawing code then registers a
 * TapZone (or a TapRow, or a CloseBtn) for every button it paints, in window pixels. Tap only
 * remembers where the click landed. ProcessTap, at the top of the next Update, runs the action of
 * the topmost zone under it, which sets hit[key] like a key press, so the screen's own input code
 * handles the rest. QuestHud draws the chapter's objectives at the right and the story cards in
 * front of everything. NativeText is an optional hook for a platform text box.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace GasyCity
{
    partial class Game
    {
        /// <summary>
        /// Optional native text entry (title, initial text, callback with the typed text). It stays
        /// null on the desktop, where the on-screen keyboard is used instead.
        /// </summary>
        public static Action<string, string, Action<string>> NativeText;

        // a tap waiting for the next Update, in window pixels
        bool tapPend;
        float tapX, tapY;
        // the splash tip, chosen once per launch
        int splashTip = -1;

        //--- Entree tactile / souris -------------------------------------------
        /// <summary>
        /// Left mouse button released (GameForm). Only the last tap before an Update counts.
        /// </summary>
        public void Tap(int x, int y) { tapPend = true; tapX = x; tapY = y; }

        /// <summary>
        /// Wheel or swipe: -1 goes up a row, +1 down, as the Up and Down arrows do in every list.
        /// </summary>
        public void Swipe(int d) { hit[d < 0 ? 38 : 40] = true; }

        /// <summary>
        /// Called at the start of each frame drawing: the zones are registered again by what is drawn.
        /// </summary>
        void TapBeginFrame() { tapZones.Clear(); }

        /// <summary>
        /// Runs the zone under the pending tap. Zones drawn later lie on top, so the list is read
        /// from the end and only the first match runs.
        /// </summary>
        void ProcessTap()
        {
            if (!tapPend) return;
            tapPend = false;
            for (int i = tapZones.Count - 1; i >= 0; i--)
                if (tapZones[i].r.Contains(tapX, tapY)) { tapZones[i].a(); return; }
        }

        void TapZone(float x, float y, float w2, float h2, Action a)
        {
            TapZ z = new TapZ(); z.r = new RectangleF(x, y, w2, h2); z.a = a; tapZones.Add(z);
        }

        /// <summary>
        /// A list row: the first tap selects row i, a tap on the row already selected presses key.
        /// </summary>
        void TapRow(float x, float y, float w2, float h2, int i, Func<int> get, Action<int> set, int key)
        {
            TapZone(x, y, w2, h2, () => { if (get() == i) hit[key] = true; else set(i); });
        }

        /// <summary>
        /// Red X button on the top-right corner (x, y) of a panel; a tap presses key.
        /// </summary>
        void CloseBtn(Graphics g, float x, float y, float s, int key)
        {
            float sz = 14 * s, bx = x - sz + 4 * s, by = y - 4 * s;
            using (var b = new SolidBrush(Color.FromArgb(200, 30, 40))) g.FillRectangle(b, bx, by, sz, sz);
            using (var p = new Pen(Color.FromArgb(40, 40, 50), Math.Max(1, s))) g.DrawRectangle(p, bx, by, sz, sz);
            using (var p = new Pen(Color.White, Math.Max(1, 2 * s)))
            {
                g.DrawLine(p, bx + 4 * s, by + 4 * s, bx + sz - 4 * s, by + sz - 4 * s);
                g.DrawLine(p, bx + sz - 4 * s, by + 4 * s, bx + 4 * s, by + sz - 4 * s);
            }
            // The zone is a little larger than the button, for fingers.
            TapZone(bx - 4 * s, by - 4 * s, sz + 8 * s, sz + 8 * s, () => hit[key] = true);
        }

        //--- Ecran d'accueil -----------------------------------------------------
        /// <summary>
        /// Splash over the whole window: flag bar, title, a tip from SplashTips and a loading bar
        /// filled by progress (0..1). It fades in over the first 0.4 s of elapsed. After one second
        /// a tap anywhere presses Enter, which Update reads to cut the splash short.
        /// </summary>
        void DrawSplash(Graphics g, int cw, int ch, float elapsed, float progress)
        {
            float s = Math.Min(cw / 480f, ch / 270f);
            int dw = (int)(480 * s), dh = (int)(270 * s), dx = (cw - dw) / 2, dy = (ch - dh) / 2;
            Fonts(s);
            g.FillRectangle(Brushes.Black, 0, 0, cw, ch);
            int a = (int)(255 * U.Cl(elapsed / 0.4f, 0, 1));
            using (var back = new LinearGradientBrush(new RectangleF(dx, dy, dw, dh),
                Color.FromArgb(a, 24, 14, 10), Color.FromArgb(a, 6, 4, 3), LinearGradientMode.Vertical))
                g.FillRectangle(back, dx, dy, dw, dh);
            // Same flag bar as the title screen: white third, then red over green.
            float fy = dy + 70f * s, bh = 4f * s, bw = 220f * s, bx = dx + dw / 2 - 110f * s;
            using (var br = new SolidBrush(Color.FromArgb(a, 255, 255, 255))) g.FillRectangle(br, bx, fy, bw / 3, bh);
            using (var br = new SolidBrush(Color.FromArgb(a, 252, 61, 50))) g.FillRectangle(br, bx + bw / 3, fy, bw * 2 / 3, bh / 2);
            using (var br = new SolidBrush(Color.FromArgb(a, 0, 126, 58))) g.FillRectangle(br, bx + bw / 3, fy + bh / 2, bw * 2 / 3, bh / 2);
            Txt(g, "GASY CITY", fT, Color.FromArgb(a, 255, 220, 60), dx + dw / 2, dy + 76f * s, 1);
            Txt(g, "~ Nosy Mena ~", fM, Color.FromArgb(a, 240, 90, 70), dx + dw / 2, dy + 124f * s, 1);
            if (SplashTips != null && SplashTips.Length > 0)
            {
                if (splashTip < 0) splashTip = (Environment.TickCount & 0x7fffffff) % SplashTips.Length;
                Txt(g, SplashTips[splashTip], fS, Color.FromArgb(a, 220, 220, 210), dx + dw / 2, dy + 170f * s, 1);
            }
            // Loading bar.
            float lw = 200f * s, lx = dx + dw / 2 - 100f * s, ly = dy + 196f * s, lh = 5f * s;
            using (var br = new SolidBrush(Color.FromArgb(a, 40, 36, 32))) g.FillRectangle(br, lx, ly, lw, lh);
            using (var br = new SolidBrush(Color.FromArgb(a, 255, 220, 60))) g.FillRectangle(br, lx, ly, lw * U.Cl(progress, 0, 1), lh);
            using (var p = new Pen(Color.FromArgb(a, 120, 110, 90), Math.Max(1f, s))) g.DrawRectangle(p, lx, ly, lw, lh);
            if (elapsed > 1f)
            {
                Txt(g, "ENTREE / ESPACE / toucher : commencer", fS, Color.Silver, dx + dw / 2, dy + dh - 24f * s, 1);
                TapZone(0, 0, cw, ch, () => hit[13] = true);
            }
            else Txt(g, "Chargement...", fS, Color.FromArgb(a, 160, 160, 160), dx + dw / 2, dy + dh - 24f * s, 1);
        }

        /// <summary>
        /// A small player icon: shoulders in the shirt colour c, head and hair above, in a box
        /// size wide whose top-left corner is (x, y).
        /// </summary>
        void PlayerHead(Graphics g, float x, float y, float size, Color c)
        {
            float hs = size * 0.62f, hx = x + (size - hs) / 2;
            using (var p = new Pen(Color.FromArgb(30, 20, 16), Math.Max(1f, size / 8)))
            {
                using (var b = new SolidBrush(c)) g.FillEllipse(b, x, y + size * 0.55f, size, size * 0.9f);
                g.DrawEllipse(p, x, y + size * 0.55f, size, size * 0.9f);
                using (var b = new SolidBrush(Color.FromArgb(150, 100, 66))) g.FillEllipse(b, hx, y, hs, hs);
                using (var b = new SolidBrush(Color.FromArgb(36, 26, 20))) g.FillPie(b, hx, y, hs, hs, 180, 180);
                g.DrawEllipse(p, hx, y, hs, hs);
            }
        }

        //--- Histoire : objectifs et cartes ----------------------------------------
        /// <summary>
        /// The current chapter's objectives sit at the right below the clock, ticked when done,
        /// with their progress; a tap folds them into a small tab (qHide) and back. While qCard
        /// holds cards, the front one is shown in a panel over everything; a tap on it presses
        /// Enter, which QuestCardInput reads to pass to the next card.
        /// </summary>
        void QuestHud(Graphics g, float s, int dx, int dy, int dw, int dh)
        {
            if (title || paused) return;
            if (qCard.Count > 0) { QuestCard(g, s, dx, dy, dw, dh); return; }
            if (!qIntro || qChap >= 5 || invOpen || bigMap || pcOpen || cfOpen || shop != null || working || dlg.Count > 0) return;
            QChap ch = QC[qChap];
            int done = 0; foreach (QObj o in ch.obj) if (o.ok(this)) done++;
            float r = dx + dw - 6 * s, top = dy + 44 * s;
            if (qHide)
            {
                string tab = "Objectifs " + done + "/" + ch.obj.Length + "  <";
                float tw = g.MeasureString(tab, fS).Width + 6 * s;
                using (var b = new SolidBrush(Color.FromArgb(150, 10, 14, 20))) g.FillRectangle(b, r - tw, top - 2 * s, tw + 3 * s, 11 * s);
                Txt(g, tab, fS, Color.FromArgb(255, 220, 60), r, top, 2);
                TapZone(r - tw, top - 2 * s, tw + 3 * s, 11 * s, () => qHide = false);
                return;
            }
            float w2 = 168 * s, x = r - w2, y = top;
            int rows = 1; foreach (QObj o in ch.obj) rows += o.prog != null && !o.ok(this) ? 2 : 1;
            float h2 = rows * 9 * s + 6 * s;
            using (var b = new SolidBrush(Color.FromArgb(150, 10, 14, 20))) g.FillRectangle(b, x - 3 * s, y - 3 * s, w2 + 6 * s, h2);
            Txt(g, ch.title, fS, Color.FromArgb(255, 220, 60), x, y, 0);
            y += 9 * s;
            foreach (QObj o in ch.obj)
            {
                bool ok = o.ok(this);
                Txt(g, (ok ? "[x] " : "[ ] ") + o.txt, fS, ok ? Color.FromArgb(120, 230, 120) : Color.White, x, y, 0);
                y += 9 * s;
                if (o.prog != null && !ok) { Txt(g, "    " + o.prog(this), fS, Color.Silver, x, y, 0); y += 9 * s; }
            }
            TapZone(x - 3 * s, top - 3 * s, w2 + 6 * s, h2, () => qHide = true);
        }

        // the front story card, centred, with the count of cards still to read
        void QuestCard(Graphics g, float s, int dx, int dy, int dw, int dh)
        {
            using (var dim = new SolidBrush(Color.FromArgb(120, 0, 0, 0))) g.FillRectangle(dim, dx, dy, dw, dh);
            string card = qCard.Peek();
            float w2 = 300 * s, h2 = 96 * s, x = dx + (dw - w2) / 2, y = dy + (dh - h2) / 2;
            Panel(g, x, y, w2, h2, s);
            string head = null, body = card;
            // A chapter card starts with its "~ TITLE ~" line.
            if (card.StartsWith("~") && card.IndexOf('\n') > 0) { head = card.Substring(0, card.IndexOf('\n')); body = card.Substring(card.IndexOf('\n') + 1); }
            float ty = y + 10 * s;
            if (head != null) { DText(g, head, fM, Color.FromArgb(200, 20, 40), x + 12 * s, ty); ty += 14 * s; }
            Color bc = card.StartsWith("RECOMPENSE") ? Color.FromArgb(170, 110, 10) : Color.FromArgb(30, 30, 36);
            using (var b = new SolidBrush(bc)) g.DrawString(body, head != null ? fS : fM, b, new RectangleF(x + 12 * s, ty, w2 - 24 * s, y + h2 - 16 * s - ty));
            string more = qCard.Count > 1 ? "   (" + (qCard.Count - 1) + " de plus)" : "";
            DText(g, "ENTREE / toucher : continuer" + more, fS, Color.FromArgb(110, 110, 120), x + 12 * s, y + h2 - 14 * s);
            TapZone(x, y, w2, h2, () => hit[13] = true);
        }
    }
}
