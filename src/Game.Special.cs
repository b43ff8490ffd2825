/*
 * Draws the weapons and status inventory tabs and plots other network players on the map, then
 * runs the town's timed street life. UpdateLife is the per-frame driver. On first use it calls
 * InitLife to find the office door and the free stall tiles. It then counts peds by purpose,
 * spawns commuters, leavers and vendors on countdown timers, and advances the bat flocks. Each
 * spawned walker carries a list of waypoints along the corridor streets, which LifePed follows
 * until the last point, where the ped is removed. The shared state is the peds list, officeCount,
 * leftToday and the timers, and NpcPresent turns schedule codes into hour windows.
 */
using System;
using System.Drawing;
using System.Collections.Generic;

namespace GasyCity {
// =====================  MISC SYSTEMS  =====================

// ---------- WEAPONS TAB ----------
partial class Game {
    /// <summary>
    /// One row per entry of WeaponList; invSel holds the row index, not the weapon id, so the
    /// selection follows list position.
    /// </summary>
    void TabWeapons(Graphics g, float s, float x, float y, float pw, float ph) {
        var ws = WeaponList();
        float bh = 34 * s, bx = x + 14 * s, by = y + 14 * s, bw = pw - 28 * s;
        for (int i = 0; i < ws.Count; i++) {
            int w = ws[i];
            float yy = by + i * (bh + 4 * s);
            bool sel = i == invSel;
            // Registers the row as a tap target, binding invSel through a getter and a setter
            // lambda.
            TapRow(bx, yy, bw, bh, i, () => invSel, v => invSel = v, 69);
            using (var br = new SolidBrush(sel ? Color.FromArgb(255, 236, 160) : Color.FromArgb(226, 224, 214))) g.FillRectangle(br, bx, yy, bw, bh);
            using (var pn = new Pen(sel ? Color.FromArgb(200, 40, 40) : Color.FromArgb(160, 156, 146), sel ? Math.Max(1, 2*s) : Math.Max(1, s))) g.DrawRectangle(pn, bx, yy, bw, bh);
            // icon
            Bitmap wb = Art.WeaponBmp[w];
            // The icon is scaled by 2.2·s and centred vertically: a 10 px tall bitmap at s=1 in a
            // 34 px row gets top = yy + (34 − 22)/2 = yy + 6.
            float ws2 = 2.2f * s;
            g.DrawImage(wb, bx + 8 * s, yy + (bh - wb.Height * ws2) / 2f, wb.Width * ws2, wb.Height * ws2);
            DText(g, WN[w], fM, Color.FromArgb(30, 30, 36), bx + 70 * s, yy + 4 * s);
            // Ids below 2 are melee and show no count; from 2 up the ammo count is shown, and in
            // red when it is zero.
            string stat = w < 2 ? "Corps a corps" : "Munitions : " + ammo[w];
            DText(g, stat, fS, w >= 2 && ammo[w] == 0 ? Color.FromArgb(200, 40, 40) : Color.FromArgb(80, 80, 90), bx + 70 * s, yy + 18 * s);
            // The equipped badge follows curW, independently of the highlighted row.
            if (w == curW) {
                using (var br = new SolidBrush(Color.FromArgb(40, 140, 60))) g.FillRectangle(br, bx + bw - 70 * s, yy + 9 * s, 62 * s, 16 * s);
                DText(g, "EQUIPEE", fS, Color.White, bx + bw - 62 * s, yy + 12 * s);
            }
        }
        // With fewer than five weapons the fifth row slot is empty, and this y lands inside it: by
        // + 5(bh+4s) − 20s equals that slot's top plus bh − 16s.
        if (ws.Count < 5) DText(g, "D'autres armes : Armurerie (A sur la carte) ou cachees dans l'ile...", fS, Color.DimGray, bx, by + 5 * (bh + 4 * s) - 20 * s);
    }

    // ---------- STATUS ----------
    void TabStatus(Graphics g, float s, float x, float y, float pw, float ph) {
        // The player portrait bitmap is built once on the first status draw and cached; the job
        // badge reuses it.
        if (playerBmp == null) playerBmp = Art.ToBmp(Art.Person[0][0][0]);
        float px0 = x + 16 * s, py0 = y + 14 * s;
        using (var br = new SolidBrush(Color.FromArgb(200, 220, 240))) g.FillRectangle(br, px0, py0, 70 * s, 92 * s);
        using (var pn = new Pen(Color.FromArgb(60, 60, 70), Math.Max(1, s))) g.DrawRectangle(pn, px0, py0, 70 * s, 92 * s);
        g.DrawImage(playerBmp, px0 + 7 * s, py0 + 4 * s, playerBmp.Width * 4 * s, playerBmp.Height * 4 * s);
        DText(g, "Toi", fM, Color.FromArgb(30, 30, 36), px0, py0 + 96 * s);
        // The stat column starts 84·s right of the 70·s wide portrait box, so it clears the box by
        // 14·s.
        float sx = x + 16 * s + 84 * s;
        float sy = y + 14 * s;
        DText(g, "Vie", fS, Color.FromArgb(200, 30, 40), sx, sy); SmallBar(g, sx + 50 * s, sy + 2 * s, 100 * s, 6 * s, health, Color.FromArgb(220, 50, 50)); sy += 12 * s;
        DText(g, "Hanina", fS, Color.FromArgb(200, 110, 20), sx, sy); SmallBar(g, sx + 50 * s, sy + 2 * s, 100 * s, 6 * s, hunger, Color.FromArgb(240, 150, 40)); sy += 12 * s;
        DText(g, "Rano", fS, Color.FromArgb(30, 100, 200), sx, sy); SmallBar(g, sx + 50 * s, sy + 2 * s, 100 * s, 6 * s, thirst, Color.FromArgb(60, 150, 240)); sy += 16 * s;
        DText(g, "Argent sur toi : " + Fmt(money) + " Ar", fS, Color.FromArgb(30, 120, 50), sx, sy); sy += 10f * s;
        DText(g, "Banky BRED : " + Fmt(bankMoney) + " Ar", fS, Color.FromArgb(180, 30, 40), sx, sy); sy += 10f * s;
        // time is split as hours = time/60 and minutes = time%60, so 545 prints "09:05".
        DText(g, DateStr() + " (jour " + day + ")  -  " + ((int)(time / 60)).ToString("00") + ":" + ((int)(time % 60)).ToString("00"), fS, Color.FromArgb(60, 60, 70), sx, sy); sy += 10f * s;
        DText(g, "Recherche par la police : " + wanted + " etoile(s)", fS, wanted > 0 ? Color.FromArgb(200, 30, 40) : Color.FromArgb(60, 60, 70), sx, sy); sy += 10f * s;
        DText(g, "Police : " + DN[diff], fS, Color.FromArgb(60, 60, 70), sx, sy); sy += 14 * s;
        // emploi (CENCOTRINCS) - droite
        float rx = x + pw - 120 * s, ry = y + 14 * s;
        // The job panel hangs 120·s in from the right edge: filled with earnings when contract is
        // set, otherwise a dashed outline with a hint.
        if (contract) {
            using (var br = new SolidBrush(Color.FromArgb(30, 60, 140))) g.FillRectangle(br, rx, ry, 106 * s, 64 * s);
            using (var br = new SolidBrush(Color.FromArgb(255, 220, 80))) g.FillRectangle(br, rx, ry, 106 * s, 12 * s);
            DText(g, "CENCOTRINCS", fS, Color.FromArgb(30, 60, 140), rx + 18 * s, ry + 1 * s);
            // personnage
            g.DrawImage(playerBmp, rx + 6 * s, ry + 16 * s, playerBmp.Width * 2 * s, playerBmp.Height * 2 * s);
            DText(g, "Badge employe", fS, Color.White, rx + 36 * s, ry + 18 * s);
            DText(g, totalSolved + " calculs", fS, Color.FromArgb(200, 220, 255), rx + 36 * s, ry + 30 * s);
            DText(g, Fmt(totalEarned) + " Ar", fS, Color.FromArgb(200, 220, 255), rx + 36 * s, ry + 42 * s);
        } else {
            using (var pn = new Pen(Color.FromArgb(160, 156, 146), Math.Max(1, s)) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dash })
                g.DrawRectangle(pn, rx, ry, 106 * s, 64 * s);
            // Passing a RectangleF makes DrawString wrap the hint inside the 100×56·s box.
            g.DrawString("Pas d'emploi. Signe un contrat aux RH de Cencotrincs (C sur la carte).", fS, Brushes.DimGray, new RectangleF(rx + 4 * s, ry + 8 * s, 100 * s, 56 * s));
        }
        // Today's totals appear only while workDay equals day, so they vanish once the day counter
        // moves on; they sit at the sy left after the stat lines.
        if (workDay == day && contract) DText(g, "Aujourd'hui : " + solvedToday + " calculs justes, " + Fmt(earnedToday) + " Ar", fS, Color.FromArgb(30, 60, 140), sx, sy);
        // The log starts at a fixed y + 140·s, below both the portrait and the job panel.
        AdventureLog(g, s, x + 16 * s, y + 140 * s, pw - 32 * s);
    }
}

// ---------- BIG MAP ----------
partial class Game {
    /// <summary>
    /// True only for the big map outside the title screen.
    /// </summary>
    public bool MapOpen { get { return bigMap && !title; } }

    // Petits points de couleur sur la carte pour les AUTRES joueurs connus.
    // Certains sont PILOTES PAR L'ORDINATEUR (bots) : ils n'ont rien a
    // voir avec un vrai joueur, on les montre donc a part, en gris
    // et plus petits.
    public static bool IsBot(NetPlayer p) { return p != null && (uint)p.id >> 24 == 66 && p.name.EndsWith("(bot)"); }

    /// <summary>
    /// P maps world coordinates to map points, and r0 is the base dot radius before scaling by s.
    /// Nothing is drawn unless both mapPeers and netOn are set.
    /// </summary>
    void MapPeers(Graphics g, float s, Func<float, float, PointF> P, float r0) {
        if (!mapPeers || !netOn) return;
        foreach (var p in netPeers.Values) {
            // The WORLD_HOST entry and players who are inside are never plotted.
            if (p.id == WORLD_HOST || p.inside) continue;
            bool bot = IsBot(p);
            PointF c = P(p.x, p.y);
            float rr = (bot ? r0 * 0.7f : r0) * s;
            // Bots are grey; otherwise team 1 is red, team 2 blue and any other team cyan.
            Color col = bot ? Color.FromArgb(200, 200, 200) : (p.team == 1 ? Color.FromArgb(240, 70, 70) : p.team == 2 ? Color.FromArgb(70, 130, 250) : Color.FromArgb(40, 220, 255));
            using (var b = new SolidBrush(col)) g.FillEllipse(b, c.X - rr, c.Y - rr, 2 * rr, 2 * rr);
            g.DrawEllipse(Pens.Black, c.X - rr, c.Y - rr, 2 * rr, 2 * rr);
            // Bot labels appear only on the big map, so the small map shows bots as bare dots.
            if (!bot || bigMap) {
                // Names are cut to NAME_MAX characters and centred on a translucent black strip
                // just above the dot.
                string nm = p.name.Length > NAME_MAX ? p.name.Substring(0, NAME_MAX) : p.name;
                var sz = g.MeasureString(nm, fS);
                using (var bg = new SolidBrush(Color.FromArgb(150, 0, 0, 0))) g.FillRectangle(bg, c.X - sz.Width / 2, c.Y - rr - sz.Height, sz.Width, sz.Height);
                using (var bt = new SolidBrush(bot ? Color.FromArgb(210, 210, 210) : Color.White)) g.DrawString(nm, fS, bt, c.X - sz.Width / 2, c.Y - rr - sz.Height);
            }
        }
    }
}

// ---------- POPULATION DE LA VILLE (gens et vie autour de Cencotrincs) ----------
partial class Game {
    /// <summary>
    /// Clears counters, timers and flocks; peds and stallSpots are left as they are, so InitLife is
    /// not rerun.
    /// </summary>
    void ResetLife() { officeCount = 0; leftToday = 0; commuteT = leaveT = 0; birds.Clear(); }

    // chemins toujours le long des rues (colonnes VX et lignes HY)
    static bool IsVX(int x) { foreach (int v0 in World.LX) if (x == v0 - 1 || x == v0 + 2) return true; return false; }
    /// <summary>
    /// A street corridor row lies one row before or two rows after an LY entry; IsVX applies the
    /// same rule to LX columns.
    /// </summary>
    static bool IsHY(int y) { foreach (int v0 in World.LY) if (y == v0 - 1 || y == v0 + 2) return true; return false; }
    /// <summary>
    /// Checks both corridor columns of every LX entry and keeps the closest; strict &lt; keeps the
    /// first on ties. LX entry 10 gives candidates 9 and 12, so x = 11 picks 12.
    /// </summary>
    static int NearestVX(int x) {
        int best = x, bd = 9999;
        foreach (int v0 in World.LX) foreach (int v in new[] { v0 - 1, v0 + 2 })
            if (Math.Abs(v - x) < bd) { bd = Math.Abs(v - x); best = v; }
        return best;
    }
    static int NearestHY(int y) {
        int best = y, bd = 9999;
        foreach (int v0 in World.LY) foreach (int v in new[] { v0 - 1, v0 + 2 })
            if (Math.Abs(v - y) < bd) { bd = Math.Abs(v - y); best = v; }
        return best;
    }
    /// <summary>
    /// Tile to pixel for 16 px tiles, horizontally centred and 2 px below the vertical centre: tile
    /// (3,5) gives (56,90).
    /// </summary>
    static PointF TP(int x, int y) { return new PointF(x * 16 + 8, y * 16 + 10); }
    /// <summary>
    /// Builds an L-shaped route that leaves out the start tile. It first steps sideways to a
    /// corridor column, then runs along it to the corridor row nearest b. It ends with a horizontal
    /// leg to b, plus a final vertical leg when b's row is not itself a corridor row.
    /// </summary>
    static List<PointF> Corridor(Point a, Point b) {
        var path = new List<PointF>();
        int cx = IsVX(a.X) ? a.X : NearestVX(a.X);
        if (cx != a.X) path.Add(TP(cx, a.Y));
        int cy = IsHY(b.Y) ? b.Y : NearestHY(b.Y);
        path.Add(TP(cx, cy));
        if (IsHY(b.Y)) path.Add(TP(b.X, b.Y));
        else { path.Add(TP(b.X, cy)); path.Add(TP(b.X, b.Y)); }
        return path;
    }

    /// <summary>
    /// Picks one of the 6×6 blocks indexed into World.LX/LY, which therefore need at least six
    /// entries. It then picks a random tile on one of the block's four edges, running from +2 to
    /// +15 tiles from the block origin.
    /// </summary>
    Point RandomHome() {
        int bi = rnd.Next(6), bj = rnd.Next(6);
        int x0 = World.LX[bi] + 2, x1 = World.LX[bi] + 15;
        int y0 = World.LY[bj] + 2, y1 = World.LY[bj] + 15;
        switch (rnd.Next(4)) {
            case 0: return new Point(x0 + rnd.Next(14), y0);
            case 1: return new Point(x0 + rnd.Next(14), y1);
            case 2: return new Point(x0, y0 + rnd.Next(14));
            default: return new Point(x1, y0 + rnd.Next(14));
        }
    }

    /// <summary>
    /// The door is the bottom centre of the first building of kind 10; the corridor point is the
    /// nearest corridor row from two tiles below it. With no such building both points keep their
    /// previous values.
    /// </summary>
    void InitLife() {
        foreach (var b2 in blds) if (b2.kind == 10) {
            int cx = b2.r.X + b2.r.Width / 2;
            cencoDoor = new Point(cx, b2.r.Bottom); cencoCorr = new Point(cx, NearestHY(b2.r.Bottom + 2));
            break;
        }
        // emplacements de vendeurs dans le marche et la gare (sol libre au-dessus d'un trottoir)
        stallSpots = new List<Point>();
        foreach (var area in new[] { w.market, w.gare }) {
            for (int yy = area.Y; yy < area.Bottom; yy++) for (int xx = area.X; xx < area.Right; xx++) {
                // A stall spot is the non-solid tile above a tile of type 10 inside the market or
                // station area.
                if (w.T[xx, yy] == 10 && !World.Solid(w.At(xx, yy - 1))) stallSpots.Add(new Point(xx, yy - 1));
            }
        }
    }
    /// <summary>
    /// Hour() is fractional, so 7.4 is 7:24. officeCount resets between 5 and 6 h and leftToday
    /// before 16.9 h.
    /// </summary>
    void UpdateLife(float dt) {
        if (stallSpots == null) InitLife();
        float h = Hour();
        if (h >= 5f && h < 6f) officeCount = 0;
        if (h < 16.9f) leftToday = 0;
        int commuters = 0, leavers = 0, vendors = 0;
        foreach (var q in peds) { if (q.purpose == 1) commuters++; else if (q.purpose == 2) leavers++; else if (q.purpose == 3) vendors++; }
        // arrivees au bureau
        if (h >= 7.4f && h < 8.95f && !IsWeekend()) {
            commuteT -= dt;
            // On weekdays from 7.4 to 8.95 h, one commuter spawns every 1 to 2.5 s while fewer
            // than 14 are walking.
            if (commuteT <= 0f && commuters < 14) { commuteT = 1 + (float)rnd.NextDouble() * 1.5f; SpawnCommuter(); }
        }
        // sorties du bureau a 17h
        if (h >= 17f && h < 18.3f && !IsWeekend() && leftToday < Math.Max(officeCount, 10)) {
            // Every 2 to 4 s between 17 and 18.3 h, one departure is counted and officeCount
            // decremented, up to max(officeCount, 10) a day. A visible leaver spawns only when the
            // player is within 900 px of the door, so the count also drains unseen.
            leaveT -= dt;
            if (leaveT <= 0f && leavers < 16) { leaveT = 2.0f + (float)rnd.NextDouble() * 2f; leftToday++; if (officeCount > 0) officeCount--; if (U.Dist(px, py, cencoDoor.X * 16, cencoDoor.Y * 16) < 900f) SpawnLeaver(); }
        }
        // marchands
        bool marketOpen = h >= 6f && h < 18f;
        // Vendors spawn every 0.3 s only while the market is open and the player is within 520 px
        // of a point 7 tiles into it, capped at the smaller of 12 and the stall count.
        if (marketOpen && vendors < Math.Min(12, stallSpots.Count) && U.Dist(px, py, (w.market.X + 7) * 16, (w.market.Y + 7) * 16) < 520) {
            vendorT -= dt;
            if (vendorT <= 0f) { vendorT = 0.3f; SpawnVendor(); }
        }
        // At closing, vendors become ordinary peds with a farewell line, so LifePed no longer pins
        // them to their stall.
        if (!marketOpen) foreach (var q in peds) if (q.purpose == 3) { q.purpose = 0; q.state = 1; q.t = 2; q.say = "Veloma ! (Au revoir !)"; q.sayT = 1.5f; }
        UpdateBirds(dt, h);
    }

    Ped NewWalker(int purpose, float x, float y, List<PointF> path) {
        var p = NewPed(0, x, y);
        // state 1 marks the ped as walking, and pi = 0 starts it at the first waypoint.
        p.purpose = purpose; p.path = path; p.pi = 0; p.state = 1; p.job = 14;
        peds.Add(p);
        return p;
    }
    /// <summary>
    /// Makes up to 30 tries for a home that is outside the office block, 200 to 720 px from the
    /// player, off screen and not solid. If every try fails nothing spawns, and the timer has
    /// already been reset.
    /// </summary>
    void SpawnCommuter() {
        for (int k = 0; k < 30; k++) {
            Point home = RandomHome();
            if (w.cencoB.Contains(home)) continue;
            float x = home.X * 16 + 8, y = home.Y * 16 + 10;
            float d = U.Dist(x, y, px, py);
            if (d < 200 || d > 720 || !OffScreen(x, y) || World.Solid(w.At(home.X, home.Y))) continue;
            // The route runs through the corridor point and ends on the door tile, where LifePed
            // removes the commuter and counts it into the office.
            var path = Corridor(home, cencoCorr);
            path.Add(TP(cencoDoor.X, cencoDoor.Y));
            var q = NewWalker(1, x, y, path);
            if (rnd.Next(3) == 0) { q.say = rnd.Next(2) == 0 ? "Tara amin'ny asa aho ! (Je suis en retard !)" : "Mankany Cencotrincs aho."; q.sayT = 2.5f; }
            break;
        }
    }
    /// <summary>
    /// Leavers start at the door, head first to the corridor point, then follow the corridor to a
    /// random home, which is not checked for solidity.
    /// </summary>
    void SpawnLeaver() {
        Point home = RandomHome();
        var path = new List<PointF> { TP(cencoCorr.X, cencoCorr.Y) };
        path.AddRange(Corridor(cencoCorr, home));
        var q = NewWalker(2, cencoDoor.X * 16 + 8, cencoDoor.Y * 16 + 6, path);
        // An initial downward velocity sets the walker's facing before its first movement update.
        q.vy = 1;
        if (rnd.Next(3) == 0) { string[] ph = { "Vita ny asa ! (Fini le travail !)", "Mody aho izao. (Je rentre.)", "Ouf, quelle journee de calculs...", "Veloma, rahampitso ! (A demain !)" }; q.say = ph[rnd.Next(ph.Length)]; q.sayT = 2.5f; }
    }
    void SpawnVendor() {
        // place libre ?
        var spots = new List<Point>();
        foreach (var s2 in stallSpots) {
            bool busy = false;
            // A stall counts as taken when a vendor's tile, from x/16 and (y − 2)/16, matches it.
            foreach (var q in peds) if (q.purpose == 3 && (int)(q.x / 16) == s2.X && (int)((q.y - 2) / 16) == s2.Y) { busy = true; break; }
            if (!busy) spots.Add(s2);
        }
        // Returns quietly when every stall is taken.
        if (spots.Count == 0) return;
        Point sp = spots[rnd.Next(spots.Count)];
        var seller = NewPed(0, sp.X * 16 + 8, sp.Y * 16 + 12);
        seller.purpose = 3; seller.state = 0; seller.dir = 0; seller.job = 15; seller.t = (float)rnd.NextDouble() * 8;
        peds.Add(seller);
    }

    // pieton en "vie de quartier" (retour a la maison etc.)
    bool LifePed(Ped p, float dt) {
        // Special purposes go to their own handlers first; purpose 13 is handed over whatever its
        // state.
        if (p.state < 2 && p.purpose == 4) return WalkHome(p, dt);
        if (p.state < 2 && p.purpose == 12) return WalkToChurch(p, dt);
        if (p.purpose == 13) return PompisteAI(p, dt);
        if (p.state < 2 && p.purpose == 14) return SoldierAI(p, dt);
        if (p.state < 2 && p.purpose == 15) return FamGuestAI(p, dt);
        if (p.state < 2 && (p.purpose == 10 || p.purpose == 11)) return StadiumPed(p, dt);
        // Returning false leaves the ped to the caller, both for state 2 and above and for purpose
        // 7 and above.
        if (p.state >= 2 || p.purpose >= 7) return false;
        if (p.purpose == 3) { // vendeur au marche
            // A vendor stays idle facing down and shouts every 5 to 14 s, only when the player is
            // outdoors and within 260 px; half the shouts are prices.
            p.dir = 0; p.animT = 0; p.state = 0;
            p.t -= dt;
            if (p.t <= 0) {
                p.t = 5f + (float)rnd.NextDouble() * 9f;
                if (U.Dist(p.x, p.y, px, py) < 260 && inside == null) {
                    string[] ph = { "Mofo gasy mafana !", "Voankazo tsara ! (Bons fruits !)", "Mora be ! (Pas cher !)", "Koba ! Koba ravina !", "Mangahazo ! Mangahazo !", "Akondro ! (Bananes !)", "Ento ho anao, tompoko !" };
                    p.say = rnd.Next(10) < 5 ? PriceShout() : ph[rnd.Next(ph.Length)]; p.sayT = 2.2f;
                }
            }
            return true;
        }
        // With no path, or with the path finished, the ped drops to purpose 0 and is handed back.
        if (p.path == null || p.pi >= p.path.Count) { p.purpose = 0; return false; }
        var t = p.path[p.pi];
        float dx = t.X - p.x, dy = t.Y - p.y, d = (float)Math.Sqrt(dx * dx + dy * dy);
        // Within 4 px of a waypoint the ped moves on to the next; past the last one it is removed,
        // and a commuter increments officeCount.
        if (d < 4) { p.pi++; if (p.pi >= p.path.Count) { if (p.purpose == 1) officeCount++; peds.Remove(p); } return true; }
        // Base speed is 36 px/s, 52 for commuters after 8:45, and 70 for any walker on a road
        // tile.
        float sp = p.purpose == 1 && Hour() > 8.75f ? 52 : 36; // rattrape son retard a pied
        if (World.IsRoad(w.At((int)(p.x / 16), (int)(p.y / 16)))) sp = 70;   // voies rapides : on traverse vite
        float vx = dx / d, vy = dy / d;
        float nx = p.x + vx * sp * dt, ny = p.y + vy * sp * dt;
        bool moved = false;
        // Tries the full step, then x alone, then y alone, so walkers slide along obstacles.
        if (PedFree(nx, ny, false, p)) { p.x = nx; p.y = ny; moved = true; }
        else if (PedFree(nx, p.y, false, p)) { p.x = nx; moved = true; }
        else if (PedFree(p.x, ny, false, p)) { p.y = ny; moved = true; }
        if (moved) p.t = 0;
        else { p.t += dt; if (p.t > 3) { p.x = t.X; p.y = t.Y; p.t = 0; } }
        p.vx = vx; p.vy = vy; p.state = 1; p.animT += dt * sp * 0.2f;
        // The dominant axis picks the facing: vx = −0.8, vy = 0.6 gives 2 (left); vertical gives 1
        // up or 0 down.
        if (Math.Abs(vx) > Math.Abs(vy)) p.dir = vx < 0 ? 2 : 3; else p.dir = vy < 0 ? 1 : 0;
        return true;
    }

    // petites discussions entre passants
    void AmbientChat(Ped p) {
        // Only idle ordinary peds speak, and only when they are not already speaking, the player
        // is outdoors and the player is within 220 px.
        if (p.kind != 0 || p.purpose != 0 || p.sayT > 0 || inside != null) return;
        if (U.Dist(p.x, p.y, px, py) > 220) return;
        // In the market each call has a 1 in 500 chance of a price remark; elsewhere the chance of
        // a greeting is 1 in 1400.
        if (w.market.Contains((int)(p.x / 16), (int)(p.y / 16)) && rnd.Next(500) == 0) { p.say = PriceRemark(); p.sayT = 2.2f; return; }
        if (rnd.Next(1400) != 0) return;
        string[] ph = { "Salama !", "Manao ahoana !", "Akory ?", "Mafana be ny andro !", "Efa nisakafo ve ianao ?", "Mandeha any an-tsena aho.", "Tsara ny andro anio !", "Aiza ny taxi-brousse ?" };
        p.say = ph[rnd.Next(ph.Length)]; p.sayT = 2f;
    }

    // vols de roussettes
    void UpdateBirds(float dt, float h) {
        birdT -= dt;
        // Flocks appear between 6 and 18.5 h, at most three at once, 18 to 43 s apart. The timer
        // keeps falling at night, so the first flock comes as soon as 6 h arrives.
        if (birdT <= 0 && h >= 6f && h < 18.5f && birds.Count < 3) {
            birdT = 18 + (float)rnd.NextDouble() * 25;
            var b = new Bird();
            bool right = rnd.Next(2) == 0;
            // A right-bound flock starts 300 px left of camX.
            b.x = camX + (right ? -300 : 300);
            b.y = camY + rnd.Next(-120, 120);
            float sp = 45 + (float)rnd.NextDouble() * 25;
            b.vx = right ? sp : -sp;
            b.vy = (float)(rnd.NextDouble() - 0.5) * 20;
            // 4 to 9 bats form a V. Even and odd indices alternate sides, depth grows every two
            // bats, and each rank trails 7 px behind the heading and spreads 5 px. Flying right, i
            // = 3 sits at (−14, −10).
            b.n = 4 + rnd.Next(6); b.ox = new float[b.n]; b.oy = new float[b.n];
            for (int i = 0; i < b.n; i++) { // formation V
                int side = i % 2 == 0 ? 1 : -1;
                int depth = (i + 1) / 2;
                b.ox[i] = -Math.Sign(b.vx) * depth * 7; b.oy[i] = side * depth * 5;
            }
            birds.Add(b);
        }
        for (int i = birds.Count - 1; i >= 0; i--) {
            var b = birds[i]; b.x += b.vx * dt; b.y += b.vy * dt; b.phase += dt * 9;
            // A flock is dropped once it is more than 420 px horizontally from the camera.
            if (Math.Abs(b.x - camX) > 420) birds.RemoveAt(i);
        }
    }
    void DrawBirds() {
        int cc = U.C(30, 28, 30);
        foreach (var b in birds) for (int i = 0; i < b.n; i++) {
            float bx = b.x + b.ox[i], by = b.y + b.oy[i];
            int sx = (int)bx - ox, sy = (int)by - oy;
            // Adding i to the phase, which grows 9 radians per second, makes each bat flap out of
            // step with its neighbours.
            bool up = Math.Sin(b.phase + i) > 0;
            FillR(sx, sy, 1, 1, cc);                       // corps
            FillR(sx - 2, sy - (up ? 2 : 0), 2, 1, cc);    // aile
            FillR(sx + 1, sy - (up ? 2 : 0), 2, 1, cc);
            FillR(sx - 1, sy - (up ? 1 : 0), 1, 1, cc);    // aile avant
            FillR(sx + 1, sy - (up ? 1 : 0), 1, 1, cc);
            Shadow(bx + 30, by + 40, 1.5f, 1f);
        }
    }

    // presence des personnages selon leur horaire
    bool NpcPresent(INpc n) {
        float h = Hour();
        // Schedule codes map to hour windows. Code 1, for example, is absent at 12:30 and present
        // at 13:00, and codes without a case are always present.
        switch (n.sched) {
            case 1: return h >= 9f && h < 12f || h >= 13f && h < 17f;
            case 2: return h >= 12f && h < 13f;
            case 4: return h >= 8f && h < 18f;
            case 5: return h >= 10f && h < 10.5f || h >= 15f && h < 15.5f || h >= 12.5f && h < 13f;
            case 6: return h >= 7f && h < 19f;
            case 8: return !DadaPrays(h);
            case 7: return IsWeekend() && (h >= 8f && h < 12f || h >= 15f && h < 17f);
            default: return true;
        }
    }
}
}
