/*
 * Runs the home computer, its simulated stock market and several drawing and travel helpers, all
 * on one shared game state. StepMarket moves the GASY-20 index by a small random trend, sometimes
 * adds a news shock, and applies a risk-weighted return to the trading balance. Both series go
 * into rolling histories that the PC screen plots. PCInput advances the clock, ticks trading and
 * sends menu keys to Deposit and Withdraw, which move whole amounts between bankMoney and tradeBal
 * while tradeIn tracks the money put in. Txt and Bubble draw text through bitmap caches, FastBlit
 * copies the framebuffer in one stretched call, and the phone menu prices taxi rides while
 * Dijkstra builds shortest-path parents over road nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace GasyCity {
  internal partial class Game {
    // ---------- bourse et trading fantome ----------
    private void StepMarket() {
      // Each step starts from a tiny positive drift plus Gauss noise scaled by 0.004, so Gauss() =
      // 1 gives a trend of 0.00406, a 0.406% rise.
      double trend = 0.00006 + 0.004 * Gauss();
      // About one step in 220 brings a market event, and its shock adds to the trend for this step
      // only.
      if (rnd.Next(220) == 0) {
        bool good = rnd.Next(100) < 52;
        // The shock size is uniform between 3% and 11%, signed by the news direction. For example,
        // NextDouble 0.5 gives 0.07, shown as +7.0 or -7.0.
        double shock = (0.03 + rnd.NextDouble() * 0.08) * (good ? 1 : -1);
        trend += shock;
        string[] up = { "La vanille de Sambava s'envole a l'export !", "Gros contrat minier signe a Toamasina.",
          "Le tourisme explose a Nosy Be.", "La Banque centrale baisse ses taux.", "Record d'exportation de litchis !" };
        string[] down = { "Cyclone sur la cote Est : les marches chutent.", "Delestage geant de la Jirama : panique en bourse.",
          "Le prix du riz flambe, l'inquietude monte.", "Greve des transporteurs : les valeurs plongent.", "Scandale financier a Antaninarenina !" };
        // The "+" prefix is added only for good news, because a negative number already prints its
        // own "-".
        string news = (good ? up[rnd.Next(up.Length)] : down[rnd.Next(down.Length)])
          + "  (GASY-20 " + (good ? "+" : "") + (shock * 100).ToString("0.0") + "%)";
        // The newest item goes first and the list is capped at six, dropping the oldest from the
        // end.
        mktNews.Insert(0, "J" + day + " " + Clock() + " - " + news);
        if (mktNews.Count > 6) mktNews.RemoveAt(mktNews.Count - 1);
      }
      // The index compounds multiplicatively and is floored at 50 points, so repeated bad shocks
      // never take it to zero or below.
      mIdx = Math.Max(50, mIdx * (1 + trend));
      if (tradeBal > 0) {
        // The account follows the market trend scaled by RiskBeta for the chosen algorithm, plus
        // its own noise. The factor (tradeRisk + 1) * 0.5 makes that noise 0.5, 1 and 1.5 times as
        // large for the three levels.
        double r = RiskBeta[tradeRisk] * trend + (0.00002 + 0.0015 * Gauss()) * (tradeRisk + 1) * 0.5;
        // A loss above 100% empties the account instead of making it negative.
        tradeBal = Math.Max(0, tradeBal * (1 + r));
      }
      // Both histories are appended and trimmed together, so they stay aligned index by index at
      // up to 160 points; PCScreen relies on this when it walks balHist backwards.
      idxHist.Add((float)mIdx); balHist.Add((float)tradeBal);
      if (idxHist.Count > 160) { idxHist.RemoveAt(0); balHist.RemoveAt(0); }
    }
    /// <summary>
    /// time counts minutes since midnight, so 754.6 becomes 754 and prints as "12h34".
    /// </summary>
    private string Clock() { int m = (int)time; return (m / 60).ToString("00") + "h" + (m % 60).ToString("00"); }

    // ---------- Finday : trading fantome et PC de maison ----------
    public void OpenPC() { pcOpen = true; pcSel = 0; TradeTick(); }
    /// <summary>
    /// The labels are rebuilt on each call because the last one shows the current algorithm. Their
    /// order must match the case numbers in PCInput and its pcSel == 5 checks.
    /// </summary>
    private string[] PCActions() {
      return new string[] {
        "Virer 100 000 Ar  BRED -> Trading",
        "Virer 500 000 Ar  BRED -> Trading",
        "Virer tout le compte BRED -> Trading",
        "Retirer 50%  Trading -> BRED",
        "Retirer tout  Trading -> BRED",
        "Algorithme : < " + RiskName[tradeRisk] + " >",
      };
    }
    // La plateforme : tu virees d'abord de l'argent de ton compte BRED vers le
    // compte Trading - puis tu choisis ton algorithme, comme a la bourse.
    private void PCInput(float dt) {
      // The game clock keeps running while the PC is open. One subtraction handles one midnight
      // wrap per call, while TestAdvance loops for large jumps.
      time += dt; if (time >= 1440) { time -= 1440; day++; }
      TradeTick();
      // Escape or Backspace closes the PC before any other key is handled.
      if (Hit(Keys.Escape) || Hit(Keys.Back)) { pcOpen = false; return; }
      // Left and Right switch tabs only from the news tab, because on the trading tab those keys
      // change the algorithm.
      if (Hit(Keys.Tab) || ((Hit(Keys.Left) || Hit(Keys.Right)) && pcTab == 0)) pcTab = 1 - pcTab;
      if (Hit(Keys.D1)) pcTab = 0;
      if (Hit(Keys.D2)) pcTab = 1;
      // Menu moves and actions exist only on the trading tab.
      if (pcTab != 1) return;
      string[] acts = PCActions();
      // Adding acts.Length - 1 before the modulo steps up with wraparound and never goes negative:
      // from 0 with six actions it gives 5.
      if (Hit(Keys.Up) || Hit(Keys.W) || Hit(Keys.Z)) pcSel = (pcSel + acts.Length - 1) % acts.Length;
      if (Hit(Keys.Down) || Hit(Keys.S)) pcSel = (pcSel + 1) % acts.Length;
      // Adding 2 modulo 3 steps backwards through the three risk levels: 0 goes to 2, and 2 goes
      // to 1.
      if (pcSel == 5 && (Hit(Keys.Left) || Hit(Keys.A) || Hit(Keys.Q))) tradeRisk = (tradeRisk + 2) % 3;
      if (pcSel == 5 && (Hit(Keys.Right) || Hit(Keys.D))) tradeRisk = (tradeRisk + 1) % 3;
      if (!(Hit(Keys.E) || Hit(Keys.Enter) || Hit(Keys.Space))) return;
      switch (pcSel) {
        case 0: Deposit(MIN_DEPOSIT); break;
        case 1: Deposit(500000); break;
        // Moving the whole bank balance still passes through Deposit's checks, so a balance below
        // MIN_DEPOSIT is refused.
        case 2: Deposit(bankMoney); break;
        case 3: Withdraw(tradeBal * 0.5); break;
        case 4: Withdraw(tradeBal); break;
        case 5: tradeRisk = (tradeRisk + 1) % 3; Say("Algorithme de trading : " + RiskName[tradeRisk], Color.Gold); break;
      }
    }
    private void Deposit(int amount) {
      // Amounts below MIN_DEPOSIT are refused first, then amounts above the bank balance; neither
      // refusal changes any money.
      if (amount < MIN_DEPOSIT) { Say("Virement minimum : 100 000 Ar.", Color.Salmon); return; }
      if (bankMoney < amount) { Say("Solde BRED insuffisant (" + Fmt(bankMoney) + " Ar). Depose de l'argent a la banque !", Color.Salmon); return; }
      // tradeIn adds up the deposited principal, which PCScreen subtracts from tradeBal to show
      // gain or loss.
      bankMoney -= amount; tradeBal += amount; tradeIn += amount;
      // The latest chart point is overwritten rather than appended, so the transfer shows at once
      // without adding a time step. The guard covers histories that are still empty.
      if (balHist.Count > 0) balHist[balHist.Count - 1] = (float)tradeBal;
      Say("Virement BRED -> Trading : " + Fmt(amount) + " Ar", Color.LightGreen);
    }
    private void Withdraw(double amount) {
      // Only whole ariary move: half of 12 345.8 is 6 172.9, which becomes 6 172.
      int a = (int)Math.Floor(amount);
      if (a <= 0) { Say("Rien a retirer sur la plateforme.", Color.Salmon); return; }
      // A remainder under 1 is zeroed, so leftover fractions from the floor do not keep tradeBal >
      // 0. That condition drives both market returns and the portfolio chart.
      tradeBal -= a; if (tradeBal < 1) tradeBal = 0;
      // tradeIn never drops below zero, so withdrawing gains beyond the principal leaves it at 0.
      tradeIn = Math.Max(0, tradeIn - a);
      bankMoney += a;
      if (balHist.Count > 0) balHist[balHist.Count - 1] = (float)tradeBal;
      Say("Virement Trading -> BRED : " + Fmt(a) + " Ar (dispo a la banque / au distributeur)", Color.LightGreen);
    }
    private List<string> NewsLines() {
      List<string> L = new List<string>();
      L.Add("ECONOMIE - Prix du jour au marche d'Analakely :");
      // Lists the first six goods, with Price(0, i) truncated to whole ariary.
      for (int i = 0; i < 6; i++) L.Add("   " + GD.Name[i] + " : " + Fmt((int)Price(0, i)) + " Ar / " + GD.Unit[i]);
      float fr = RiceFactor();
      // A RiceFactor above 1.15 reads as expensive, below 0.85 as cheap, and anything between as
      // stable.
      L.Add(fr > 1.15f ? "   Le riz est cher en ce moment : les familles se serrent la ceinture."
        : fr < 0.85f ? "   Bonne recolte : le riz est bon marche cette semaine !" : "   Le prix du riz reste stable.");
      // Var over the whole index history gives the change since the oldest kept point, up to 160
      // steps back.
      L.Add("BOURSE - GASY-20 : " + mIdx.ToString("0.0") + " pts (" + Var(idxHist) + " sur la periode)");
      foreach (string nl in mktNews) L.Add("   " + nl);
      if (mktNews.Count == 0) L.Add("   Seance calme a la bourse d'Antananarivo.");
      L.Add("FAITS DIVERS");
      if (wanted > 0) L.Add("   La police recherche activement un individu dangereux a Tana (" + wanted + " etoiles) !");
      else L.Add("   Nuit calme a Tana selon le commissariat central.");
      L.Add("METEO");
      L.Add("   " + WeatherForecast());
      L.Add("FETES ET MARCHES");
      // NextFestival separates its items with '|', and each item gets its own indented line.
      string[] nf = NextFestival().Split('|');
      for (int i = 0; i < nf.Length; i++) L.Add("   " + nf[i].Trim());
      string[] people = { "SPORT - Les Barea preparent la CAN, le stade de Mahamasina affiche complet.",
        "SANTE - Campagne de vaccination gratuite a l'hopital HJRA.",
        "EMPLOI - Cencotrincs recrute a Ankorondrano : 500 Ar par calcul juste !",
        "CULTURE - Concert de salegy ce soir au Bar Kitonotono.",
        "TOURISME - Les baleines sont arrivees a Sainte-Marie.",
        "TRANSPORT - Les lakana pour Nosy Be partent du quai d'Ankify." };
      // The rotation key adds one step per two-hour block, and the story picks are d, d + 2 and d
      // + 4 modulo six. For example, d = 9 picks stories 3, 5 and 1.
      int d = day * 7 + (int)(time / 120);
      for (int i = 0; i < 3; i++) L.Add(people[(d + i * 2) % people.Length]);
      return L;
    }
    /// <summary>
    /// Returns the percent change from the first to the last point, so 100 to 103.5 gives "+3.5%".
    /// Fewer than two points, or a start value that is not positive, gives "+0.0%" so there is
    /// never a division by zero.
    /// </summary>
    private static string Var(List<float> h) {
      if (h.Count < 2 || h[0] <= 0) return "+0.0%";
      double v = (h[h.Count - 1] / h[0] - 1) * 100;
      return (v >= 0 ? "+" : "") + v.ToString("0.0") + "%";
    }

    // ---------- test de vol : outils de diagnostic ----------
    public void TestPC(int tab, int sel) { pcOpen = true; pcTab = tab; pcSel = sel; }
    public void TestAdvance(int minutes) {
      // The loop lets jumps of several days count correctly: 3000 minutes from midnight leaves
      // time at 120 and adds two days.
      time += minutes; while (time >= 1440) { time -= 1440; day++; }
      TradeTick();
    }
    public string TestRoadPeds() {
      int onRoad = 0, tot = 0, animals = 0;
      foreach (Ped p in peds) {
        // Pedestrians of kind 3, passengers and purposes 1 and 2 are left out of both counts.
        if (p.kind == 3 || p.passenger || p.purpose == 1 || p.purpose == 2) continue;
        tot++;
        // Pixel positions are divided by 16 to get the tile that is tested.
        if (World.IsRoad(w.At((int)(p.x / 16), (int)(p.y / 16)))) { onRoad++; if (p.kind != 0) animals++; }
      }
      return onRoad + " / " + tot + " pietons-animaux libres sur la chaussee (dont " + animals + " animaux)";
    }
    /// <summary>
    /// Draws over the view rectangle dx, dy, dw, dh, with every size multiplied by s. The computer
    /// panel is 450 by 232 units, centred in that rectangle.
    /// </summary>
    private void PCScreen(Graphics g, float s, int dx, int dy, int dw, int dh) {
      using (SolidBrush fond = new SolidBrush(Color.FromArgb(170, 0, 0, 0))) g.FillRectangle(fond, dx, dy, dw, dh);
      float w = 450 * s, h = 232 * s, x0 = dx + (dw - w) / 2, y0 = dy + (dh - h) / 2;
      using (SolidBrush cadre = new SolidBrush(Color.FromArgb(40, 40, 46))) g.FillRectangle(cadre, x0 - 6 * s, y0 - 22 * s, w + 12 * s, h + 30 * s);
      using (SolidBrush ecran = new SolidBrush(Color.FromArgb(14, 20, 34))) g.FillRectangle(ecran, x0, y0, w, h);
      using (SolidBrush barre = new SolidBrush(Color.FromArgb(30, 60, 120))) g.FillRectangle(barre, x0, y0 - 16 * s, w, 14 * s);
      DText(g, "GasyOS  -  Ordinateur de ta maison", fS, Color.White, x0 + 4 * s, y0 - 14 * s);
      DText(g, DateStr() + "  " + Clock(), fS, Color.White, x0 + w - 130 * s, y0 - 14 * s);
      string[] tabs = { "1  VAOVAO (actualites)", "2  TRADING" };
      for (int t = 0; t < 2; t++) {
        float tx = x0 + 6 * s + t * 120 * s, ty = y0 + 4 * s;
        using (SolidBrush bt = new SolidBrush(t == pcTab ? Color.FromArgb(220, 160, 30) : Color.FromArgb(60, 70, 90)))
          g.FillRectangle(bt, tx, ty, 114 * s, 13 * s);
        DText(g, tabs[t], fS, t == pcTab ? Color.Black : Color.White, tx + 4 * s, ty + 2 * s);
      }
      float ty2 = y0 + 22 * s;
      if (pcTab == 0) {
        foreach (string nl in NewsLines()) {
          // Headings are the NewsLines entries with no leading spaces, and everything indented is
          // drawn in the lighter colour.
          bool titre = !nl.StartsWith(" ");
          DText(g, nl, fS, titre ? Color.FromArgb(255, 200, 80) : Color.FromArgb(210, 220, 235), x0 + 8 * s, ty2);
          // Lines sit 9.2 units apart, and drawing stops once the next line passes the bottom
          // margin, so extra news is cut off.
          ty2 += 9.2f * s; if (ty2 > y0 + h - 10f * s) break;
        }
      } else {
        double profit = tradeBal - tradeIn;
        DText(g, "Compte BRED : " + Fmt(bankMoney) + " Ar", fM, Color.FromArgb(255, 120, 130), x0 + 8 * s, ty2);
        DText(g, "Plateforme : " + Fmt((int)tradeBal) + " Ar", fM, Color.FromArgb(120, 230, 140), x0 + 8 * s, ty2 + 12 * s);
        DText(g, "Gain / perte : " + (profit >= 0 ? "+" : "") + Fmt((int)profit) + " Ar", fS, profit >= 0 ? Color.LightGreen : Color.Salmon, x0 + 8 * s, ty2 + 25 * s);
        DText(g, "GASY-20 : " + mIdx.ToString("0.0") + "  (" + Var(idxHist) + ")", fS, Color.FromArgb(180, 200, 230), x0 + 8 * s, ty2 + 35 * s);
        string[] acts = PCActions();
        for (int i = 0; i < acts.Length; i++) {
          // Rows are 13 units apart in PCActions order, so the highlighted row is the one pcSel
          // selects.
          float ay = ty2 + 50 * s + i * 13 * s;
          if (i == pcSel) using (SolidBrush hl = new SolidBrush(Color.FromArgb(60, 90, 150))) g.FillRectangle(hl, x0 + 6 * s, ay - 1 * s, 182 * s, 12 * s);
          DText(g, (i == pcSel ? "> " : "  ") + acts[i], fS, Color.White, x0 + 8 * s, ay + 1 * s);
        }
        DText(g, "Min. 100 000 Ar  -  retrait a tout moment", fS, Color.FromArgb(150, 160, 180), x0 + 8 * s, ty2 + 132 * s);
        string[] descr = { "Prudent : suit 40% du marche, peu de risque.", "Equilibre : suit le marche (GASY-20).",
          "Agressif : levier x2.4, gros gains... ou grosses pertes !" };
        DText(g, descr[tradeRisk], fS, Color.FromArgb(240, 200, 100), x0 + 8 * s, ty2 + 142 * s);
        // The chart fills the right part of the panel, starting 196 units in.
        float gx = x0 + 196 * s, gy = ty2, gw = w - 204 * s, gh = h - 40 * s;
        using (SolidBrush gf = new SolidBrush(Color.FromArgb(8, 12, 22))) g.FillRectangle(gf, gx, gy, gw, gh);
        using (Pen gp = new Pen(Color.FromArgb(40, 60, 90), 1f))
          for (int i = 1; i < 4; i++) g.DrawLine(gp, gx, gy + gh * i / 4, gx + gw, gy + gh * i / 4);
        bool pf = tradeBal > 0;
        List<float> h2 = pf ? new List<float>() : idxHist;
        // A funded account is plotted only back to its most recent zero entry, which is the time
        // since it was last empty. Walking backwards and inserting at the front keeps the points
        // in time order. With fewer than two points the chart falls back to the index.
        if (pf) { for (int i = balHist.Count - 1; i >= 0 && balHist[i] > 0; i--) h2.Insert(0, balHist[i]); if (h2.Count < 2) { h2 = idxHist; pf = false; } }
        DText(g, pf ? "Ton portefeuille (" + Var(h2) + ")" : "Indice GASY-20", fS, Color.FromArgb(200, 210, 230), gx + 4 * s, gy + 3 * s);
        if (h2.Count >= 2) {
          float vmin = float.MaxValue, vmax = float.MinValue;
          foreach (float v in h2) { float fv = v; vmin = Math.Min(vmin, fv); vmax = Math.Max(vmax, fv); }
          // A flat series is widened by one on each side, so the scaling below never divides by
          // zero and the line sits mid-chart.
          if (vmax - vmin < 0.001f) { vmax += 1; vmin -= 1; }
          PointF[] pts = new PointF[h2.Count];
          for (int i = 0; i < h2.Count; i++)
            pts[i] = new PointF(gx + 4 * s + (gw - 8 * s) * i / (h2.Count - 1), gy + 14 * s + (gh - 20 * s) * (1 - (h2[i] - vmin) / (vmax - vmin)));
          // The curve is green when the last value is at least the first, otherwise red.
          bool monte = h2[h2.Count - 1] >= h2[0];
          // The smoothing mode is saved and restored, so anti-aliasing applies only to this curve.
          var sm = g.SmoothingMode; g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
          using (Pen cp = new Pen(monte ? Color.FromArgb(90, 230, 120) : Color.FromArgb(240, 90, 90), Math.Max(1.5f, 1.2f * s))) g.DrawLines(cp, pts);
          g.SmoothingMode = sm;
          DText(g, Fmt((int)vmax), fS, Color.FromArgb(140, 150, 170), gx + gw - 52 * s, gy + 12 * s);
          DText(g, Fmt((int)vmin), fS, Color.FromArgb(140, 150, 170), gx + gw - 52 * s, gy + gh - 12 * s);
        }
        DText(g, "(un point = 5 min de jeu)", fS, Color.FromArgb(110, 120, 140), gx + 4 * s, gy + gh + 2 * s);
      }
      Txt(g, "1-2 / TAB : onglet    Haut/Bas : choisir    Gauche/Droite : algo    E : valider    Echap : eteindre",
        fS, Color.Silver, dx + dw / 2, y0 + h + 12 * s, 1);
    }

    // Texte cache con contorno - a escala real, no escalado por el Graphics.
    private void Txt(Graphics g, string s, Font f, Color c, float x, float y, int align = 0) {
      // Draws text at real scale from a cached outlined bitmap. An empty string draws nothing.
      if (string.IsNullOrEmpty(s)) return;
      // Alpha below 250 is rounded down to a multiple of 32, with 16 as the floor, so
      // fading text reuses a few cache entries instead of one per alpha value.
      if (c.A < 250) c = Color.FromArgb(Math.Max(16, Math.Min(255, (c.A + 16) / 32 * 32)), c.R, c.G, c.B);
      // The key joins the text, font name, size to two decimals, style and final colour, separated
      // by \x01.
      string key = s + "\x01" + f.Name + f.Size.ToString("0.00") + (int)f.Style + "\x01" + c.ToArgb();
      TxtEntry e;
      if (!txtCache.TryGetValue(key, out e)) {
        // Past 700 entries the whole cache is emptied, and every bitmap is disposed first.
        if (txtCache.Count > 700) { foreach (TxtEntry x0 in txtCache.Values) x0.bmp.Dispose(); txtCache.Clear(); }
        SizeF sz = g.MeasureString(s, f);
        // The outline offset o grows with font size but is at least one pixel, and the bitmap is
        // padded by 2o + 2 each way.
        float o = Math.Max(1, f.Size / 10f);
        int bw = (int)Math.Ceiling(sz.Width + o * 2 + 2), bh = (int)Math.Ceiling(sz.Height + o * 2 + 2);
        Bitmap bmp = new Bitmap(Math.Max(1, bw), Math.Max(1, bh), PixelFormat.Format32bppPArgb);
        using (Graphics gb = Graphics.FromImage(bmp)) {
          gb.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
          using (SolidBrush crayon = new SolidBrush(Color.FromArgb(220, 10, 10, 12))) {
            // The dark brush is drawn at offsets around the centre (o, o), and the text colour
            // goes on top at that centre.
            gb.DrawString(s, f, crayon, 0, o); gb.DrawString(s, f, crayon, o * 2, o);
            gb.DrawString(s, f, crayon, o, 0); gb.DrawString(s, f, crayon, o, o * 2);
            gb.DrawString(s, f, crayon, o * 2, o * 2);
          }
          using (SolidBrush luz = new SolidBrush(c)) gb.DrawString(s, f, luz, o, o);
        }
        // w stores the measured text width rather than the bitmap width, so alignment ignores the
        // padding.
        e = new TxtEntry(); e.bmp = bmp; e.w = sz.Width; e.o = o; txtCache[key] = e;
      }
      // align 0 keeps x as the left edge, 1 centres the text and 2 right-aligns it.
      if (align == 1) x -= e.w / 2; else if (align == 2) x -= e.w;
      // Subtracting o puts the glyphs at (x, y) despite the padding. Whole pixels and the bitmap's
      // own size mean the text is drawn unscaled.
      int cx = (int)Math.Round(x - e.o), cy = (int)Math.Round(y - e.o);
      g.DrawImage(e.bmp, new RectangleF(cx, cy, e.bmp.Width, e.bmp.Height));
    }
    private void Bubble(Graphics g, string t, float x, float y, float s) {
      // Bubble colours are fixed, so the text and font size are enough for the key.
      string key = t + "\x01" + fS.Size.ToString("0.00");
      TxtEntry e;
      if (!bubCache.TryGetValue(key, out e)) {
        if (bubCache.Count > 200) { foreach (TxtEntry x0 in bubCache.Values) x0.bmp.Dispose(); bubCache.Clear(); }
        SizeF zone = g.MeasureString(t, fS);
        // The body is 4s wider than the text, leaving 2s of padding on each side.
        float w = zone.Width + 4 * s, h = zone.Height;
        Bitmap nub = new Bitmap((int)Math.Ceiling(w + 2), (int)Math.Ceiling(h + 3 * s + 2), PixelFormat.Format32bppPArgb);
        using (Graphics gb = Graphics.FromImage(nub)) {
          gb.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
          RectangleF cuerpo = new RectangleF(0, 0, w, h);
          using (SolidBrush fond = new SolidBrush(Color.FromArgb(235, 255, 255, 250))) gb.FillRectangle(fond, cuerpo);
          using (Pen marco = new Pen(Color.FromArgb(30, 30, 30), Math.Max(1f, s * 0.6f))) gb.DrawRectangle(marco, 0, 0, w - 1, h - 1);
          using (SolidBrush punta = new SolidBrush(Color.FromArgb(235, 255, 255, 250))) {
            float cx2 = w / 2;
            // The tail is a triangle 4s wide at the bottom centre, with its point 3s below the
            // body.
            gb.FillPolygon(punta, new[] { new PointF(cx2 - 2 * s, h - 1f), new PointF(cx2 + 2 * s, h - 1f), new PointF(cx2, h + 3 * s) });
          }
          using (SolidBrush tinta = new SolidBrush(Color.FromArgb(20, 20, 20))) gb.DrawString(t, fS, tinta, 2 * s, 0);
        }
        // o holds the body height, so drawing at y - o puts the bottom of the body at y and the
        // tail below it.
        e = new TxtEntry(); e.bmp = nub; e.w = w; e.o = h; bubCache[key] = e;
      }
      g.DrawImage(e.bmp, new RectangleF((float)Math.Round(x - e.w / 2), (float)Math.Round(y - e.o), e.bmp.Width, e.bmp.Height));
    }

    // Una sola copia del framebuffer hacia pantalla, con el escalado hardware:
    // ni un tratamiento de la imagen a resolucion completa por fotograma.
    private bool FastBlit(Graphics g, int dx, int dy, int dw, int dh) {
      // Returns false when fast blitting is off, so the caller can draw another way.
      if (!fastBlit) return false;
      BMIH h = new BMIH();
      h.biSize = Marshal.SizeOf(typeof(BMIH));
      // A negative height makes the 480 by 270 32-bit DIB top-down, so the first row of buf is the
      // top of the image.
      h.biWidth = 480; h.biHeight = -270; h.biPlanes = 1; h.biBitCount = 32;
      // The device context is released in finally, because the Graphics cannot be used while it is
      // held.
      IntPtr hdc = g.GetHdc();
      try {
        // Mode 3 is COLORONCOLOR, and 0x00CC0020 below is SRCCOPY, so the source is scaled and
        // copied as is.
        SetStretchBltMode(hdc, 3);
        StretchDIBits(hdc, dx, dy, dw, dh, 0, 0, 480, 270, buf, ref h, 0, 0x00CC0020u);
      } catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException) { fastBlit = false; return false; } // no gdi32 (Mono): the caller draws
      finally { g.ReleaseHdc(hdc); }
      return true;
    }
    private List<Dest> Destinations() {
      List<Dest> d = new List<Dest>();
      // pos gives the point one tile below a building's bottom edge at its horizontal centre, in
      // pixels. For example, X 10, width 4 and bottom 20 give (12 * T, 21 * T).
      Func<Rectangle, PointF> pos = r => new PointF((r.X + r.Width / 2f) * 16, (r.Bottom + 1) * 16);
      d.Add(new Dest("Ta maison (Ampitatafika)", pos(w.homeB).X, pos(w.homeB).Y));
      d.Add(new Dest("Cencotrincs (Ankorondrano)", pos(w.cencoB).X, pos(w.cencoB).Y));
      d.Add(new Dest("Tour Redland (Ankorondrano)", pos(w.redB).X, pos(w.redB).Y));
      d.Add(new Dest("Banky BRED (Antaninarenina)", pos(w.bankB).X, pos(w.bankB).Y));
      d.Add(new Dest("Tsena Analakely (marche)", pos(w.market).X, pos(w.market).Y));
      d.Add(new Dest("Bar Kitonotono", pos(w.barB).X, pos(w.barB).Y));
      d.Add(new Dest("Gare routiere", pos(w.gare).X, pos(w.gare).Y));
      // The hospital uses w.hosp directly rather than pos.
      d.Add(new Dest("Hopitaly HJRA", w.hosp.X, w.hosp.Y));
      d.Add(new Dest("Aeroport d'Ivato", pos(w.terminal).X, pos(w.terminal).Y));
      // Towns use their rectangle's centre and the first word of their name.
      foreach (TownArea t in w.towns) d.Add(new Dest(t.name.Split(' ')[0], (t.r.X + t.r.Width / 2f) * 16, (t.r.Y + t.r.Height / 2f) * 16));
      return d;
    }
    public void OpenPhone() {
      // The item list comes from a callback, so it reflects the current ride state.
      OpenShop("Finday (telephone)", () => {
        List<ShopItem> L = new List<ShopItem>();
        L.Add(new ShopItem("Alefa vola - envoyer de l'argent", 0, () => { OpenVola(); return false; }));
        if (rideState != 0) {
          L.Add(new ShopItem(rideState == 1 ? "Ton taxi arrive... (" + rideDest + ")" : "Tu es dans le taxi.", 0, () => false));
          L.Add(new ShopItem("Annuler le taxi", 0, () => { CancelRide("Tu annules le taxi."); shop = null; return true; }));
        } else {
          L.Add(new ShopItem("Appeler un taxi - ou veux-tu aller ?", 0, () => false));
          foreach (Dest dd in Destinations()) {
            // Copying into d gives each lambda its own destination. The distance is a straight
            // line from the player, truncated to whole tiles.
            Dest d = dd; int tiles = (int)(U.Dist(d.p.X, d.p.Y, px, py) / 16);
            // Destinations closer than 12 tiles are skipped.
            if (tiles < 12) continue; // quasiment sur place
            int price = RidePrice(tiles);
            // The price is computed when the menu is built, and the lambda captures it.
            L.Add(new ShopItem("  " + d.name, price, () => { shop = null; return CallTaxi(d.name, d.p, price); }));
          }
        }
        L.Add(new ShopItem("Raccrocher", 0, null));
        return L;
      });
    }
    private static int RidePrice(int tiles) {
      // Starts from 1500 plus 12 per tile and rounds down to a multiple of 100 using
      // integer division, with a floor of 2000.
      return Math.Max(2000, (1500 + tiles * 12) / 100 * 100);
    }
    private int NearestNode(float x, float y) {
      // Nodes with no neighbours are skipped, and -1 comes back when no node qualifies.
      int best = -1; float bd = 1e9f;
      for (int i = 0; i < w.nodes.Count; i++) {
        Node n = w.nodes[i]; if (n.nb.Count == 0) continue;
        float d = U.Dist(n.X, n.Y, x, y);
        if (d < bd) { bd = d; best = i; }
      }
      return best;
    }
    // retourne parent[] + distances (Manhattan) depuis 'root'
    private int[] Dijkstra(int root, out int[] dist) {
      int n = w.nodes.Count; dist = new int[n]; int[] par = new int[n];
      for (int i = 0; i < n; i++) { dist[i] = int.MaxValue; par[i] = -1; }
      // Each queue key packs the distance above bit 20 and the node index in the low 20 bits, so
      // Min is the closest node. For example, distance 7 at node 3 gives 7340035. Indices must
      // stay below 1048576.
      SortedSet<long> q = new SortedSet<long>();
      dist[root] = 0; q.Add(((long)root));
      while (q.Count > 0) {
        long k = q.Min; q.Remove(k);
        int ni = (int)(k & 0xFFFFF); int d = (int)(k >> 20);
        // Outdated queue entries are skipped once a shorter distance has been recorded for that
        // node.
        if (d > dist[ni]) continue;
        Node nd = w.nodes[ni];
        foreach (int m in nd.nb) {
          Node mm = w.nodes[m];
          // Edge cost is the Manhattan distance between the two nodes' x and y.
          int nd2 = d + Math.Abs(nd.x - mm.x) + Math.Abs(nd.y - mm.y);
          // par keeps each node's predecessor, so following it back leads to root. The root and
          // unreachable nodes keep -1.
          if (nd2 < dist[m]) { dist[m] = nd2; par[m] = ni; q.Add(((long)nd2 << 20) | (long)m); }
        }
      }
      return par;
    }
  }
}
