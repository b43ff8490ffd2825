/*
 * Draws text and scenery sprites: the tank, the cash machine, bus shelters with an advert board,
 * and fuel station signs. Text stamps glyphs from IArt.Glyph into any sprite, and the other
 * builders use it for their lettering. Atm, Shelter and Totem keep their outlined result in static
 * fields and return it on later calls. Tank is redrawn on every call.
 */
using System;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

// =========================================================
namespace GasyCity {
// ---------- lettres pixel, char, ATM, abribus, totems de stations-service ----------
internal static class XArt {
    /// <summary>
    /// Each glyph string is read row-major as 5 rows of 3 characters, and '#' marks a filled cell.
    /// Every character advances 4 columns (3 plus a gap), and each cell is an sc×sc block.
    /// </summary>
    public static void Text(Sprite s, int x, int y, string t, int col, int sc) {
        for (int i = 0; i < t.Length; i++) {
            string g = IArt.Glyph(t[i]);
            for (int r = 0; r < 5; r++)
                for (int cc = 0; cc < 3; cc++)
                    if (g[r * 3 + cc] == '#') s.Rect(x + (i * 4 + cc) * sc, y + r * sc, sc, sc, col);
        }
    }
    /// <summary>
    /// The trailing gap is left out, so "ATM" at scale 1 is 3×4−1 = 11 pixels wide.
    /// </summary>
    public static int TextW(string t, int sc) { return (t.Length * 4 - 1) * sc; }

    // ===== char vu du dessus =====
    public static Sprite Tank(int v) {
        // v==0 gives the green body. Any other v gives the tan one, and only v==1 adds spots.
        int W = 60, H = 26;
        var s = new Sprite(W, H);
        int car = (v == 0 ? U.C(92, 104, 56) : U.C(176, 156, 100));
        int shd = U.Sh(car, 0.68f), hil = U.Sh(car, 1.22f), dk = U.C(38, 38, 40), sil = U.C(78, 78, 82);
        s.Rect(8, 1, 44, 5, dk); s.Rect(8, 20, 44, 5, dk);                       // chenilles
        for (int x = 9; x < 51; x += 3) { s.Rect(x, 1, 1, 5, sil); s.Rect(x, 20, 1, 5, sil); }
        s.Rect(10, 5, 40, 16, car);                                              // caisse
        s.Rect(10, 5, 40, 1, hil); s.Rect(10, 20, 40, 1, shd);
        s.Rect(46, 6, 4, 14, U.Sh(car, 1.08f)); s.Rect(46, 6, 1, 14, hil); s.Rect(10, 6, 3, 14, shd);
        for (int y = 8; y < 19; y += 2) s.Rect(14, y, 7, 1, shd);
        // The fixed seed 5 gives the same nine spots on every call.
        if (v == 1) { var rnd = new Random(5); for (int i = 0; i < 9; i++) s.Ell(14 + rnd.Next(32), 7 + rnd.Next(12), 2.5f, 1.8f, U.Sh(car, 0.8f)); }
        // tourelle et canon
        s.Ell(30, 13, 9.5f, 7.5f, shd);
        s.Ell(30, 13, 8.5f, 6.5f, U.Sh(car, 1.10f));
        s.Ell(29, 12, 5.5f, 4.2f, U.Sh(car, 1.20f));
        s.Ell(26.5f, 11, 2.2f, 2.2f, shd);
        s.Rect(38, 12, 18, 3, U.Sh(car, 0.86f)); s.Rect(38, 12, 18, 1, hil);
        s.Rect(55, 11, 4, 5, shd);
        s.Rect(21, 9, 1, 3, U.C(250, 250, 250)); s.Rect(22, 9, 2, 1, U.C(220, 40, 40)); s.Rect(22, 10, 2, 2, U.C(30, 140, 60));
        // The returned sprite is 62×28.
        return s.Outline(U.C(26, 22, 20));
    }

    // ===== distributeur ATM =====
    public static Sprite Atm() {
        // The sprite is built once and cached in _atm.
        if (_atm != null) return _atm;
        var s = new Sprite(13, 20);
        s.Rect(0, 0, 13, 20, U.C(74, 78, 90));
        s.Rect(0, 0, 13, 1, U.C(120, 124, 136));
        s.Rect(12, 0, 1, 20, U.C(50, 52, 60));
        // panneau ATM
        s.Rect(0, 0, 13, 7, U.C(200, 20, 40));
        // The 11-pixel word fits in the 13-pixel-wide red band starting at x=1, using rows 1 to 5.
        Text(s, 1, 1, "ATM", U.C(255, 255, 255), 1);
        // écran
        s.Rect(2, 8, 9, 5, U.C(20, 30, 40));
        s.Rect(3, 9, 7, 3, U.C(70, 160, 230));
        s.Rect(3, 9, 7, 1, U.C(150, 210, 250));
        // clavier + fente + distributeur
        for (int r = 0; r < 2; r++)
            for (int c = 0; c < 3; c++)
                s.Set(3 + c * 2, 14 + r * 2, U.C(200, 200, 205));
        s.Rect(9, 14, 2, 1, U.C(20, 20, 20));       // fente à billets
        s.Rect(9, 17, 2, 1, U.C(40, 200, 80));      // billets
        return _atm = s.Outline(U.C(26, 22, 20));
    }
    private static Sprite _atm;

    // ----- panneau publicitaire YAS -----
    private static void YasAd(Sprite s, int x, int y, int w, int h) {
        // The scale is 2 only when w ≥ TextW("YAS",2)+2 = 24 and h ≥ 12. The horizontal shelter
        // board (25×22) gets scale 2, text at x+1, a rule at y+13 and "MIXX" at x+5. The vertical
        // board (14×9) gets scale 1 with the text at y+2 and no second line.
        s.Rect(x - 1, y - 1, w + 2, h + 2, U.C(40, 40, 46));
        s.Rect(x, y, w, h, YasBg);
        int sc = (w < TextW("YAS", 2) + 2 || h < 12) ? 1 : 2;
        Text(s, x + (w - TextW("YAS", sc)) / 2, y + (sc == 2 ? 2 : (h - 5) / 2), "YAS", YasInk, sc);
        if (h >= 18) {
            s.Rect(x + 2, y + 13, w - 4, 1, YasInk);
            Text(s, x + (w - TextW("MIXX", 1)) / 2, y + h - 6, "MIXX", YasInk, 1);
        }
    }

    /// <summary>
    /// The two orientations have separate caches.
    /// </summary>
    public static Sprite Shelter(bool vertical) {
        if (!vertical && _shelterH != null) return _shelterH;
        if (vertical && _shelterV != null) return _shelterV;
        int fr = U.C(60, 66, 76), met = U.C(150, 154, 162), gl = U.C(176, 206, 224), wood = U.C(130, 84, 46);
        Sprite s;
        if (!vertical) {                              // horizontal
            s = new Sprite(56, 28);
            s.Rect(0, 2, 2, 26, met); s.Rect(26, 2, 2, 26, met);
            s.Rect(2, 5, 24, 13, gl); s.Rect(2, 5, 24, 1, U.C(220, 236, 246));
            s.Rect(4, 19, 20, 3, wood); s.Rect(4, 19, 20, 1, U.Sh(wood, 1.25f));
            s.Rect(5, 22, 1, 4, U.C(60, 60, 60)); s.Rect(22, 22, 1, 4, U.C(60, 60, 60));
            s.Rect(0, 0, 29, 4, fr); s.Rect(0, 0, 29, 1, U.Sh(fr, 1.4f));
            Text(s, 3, 6, "TAXI-BE", U.C(40, 60, 90), 1);
            YasAd(s, 30, 1, 25, 22);                 // panneau
            s.Rect(41, 24, 3, 4, met);
        } else {                                      // vertical
            s = new Sprite(20, 34);
            s.Rect(1, 4, 2, 30, met); s.Rect(17, 4, 2, 30, met);
            s.Rect(3, 6, 14, 6, gl);
            s.Rect(4, 22, 12, 3, wood); s.Rect(4, 22, 12, 1, U.Sh(wood, 1.25f));
            s.Rect(0, 1, 20, 4, fr); s.Rect(0, 1, 20, 1, U.Sh(fr, 1.4f));
            YasAd(s, 3, 12, 14, 9);                  // panneau
        }
        // After outlining, the horizontal shelter is 58×30 and the vertical one is 22×36.
        s = s.Outline(U.C(26, 22, 20));
        if (vertical) _shelterV = s; else _shelterH = s;
        return s;
    }
    // ===== totem : pilier + plaque =====
    public static int YasBg = U.C(255, 214, 0), YasInk = U.C(24, 20, 60);
    /// <summary>
    /// brand indexes the two-entry totem cache, so only 0 and 1 are valid.
    /// </summary>
    public static Sprite Totem(int brand) {
        if (totem[brand] != null) return totem[brand];
        string txt = brand == 0 ? "JOVENNA" : "SHELL";
        int plate = brand == 0 ? U.C(244, 128, 24) : U.C(252, 214, 20);
        int ink = brand == 0 ? U.C(255, 255, 255) : U.C(220, 30, 30);
        int band = brand == 0 ? U.C(20, 120, 70) : U.C(220, 30, 30);
        // Width is the text width plus 6: 33 for "JOVENNA" and 25 for "SHELL". Brand 1 gets a
        // taller plate to fit the emblem above its text. The extra 15 rows hold the pole, which
        // starts at ph−1 and runs 16 rows down to the bottom edge.
        int w = TextW(txt, 1) + 6, ph = brand == 1 ? 19 : 15, h = ph + 15;
        var s = new Sprite(w, h);
        s.Rect(w / 2 - 1, ph - 1, 3, 16, U.C(110, 114, 122));
        s.Rect(0, 0, w, ph, U.Sh(plate, 0.6f));
        s.Rect(1, 1, w - 2, ph - 2, plate);
        s.Rect(1, 1, w - 2, 1, U.Sh(plate, 1.2f));
        if (brand == 1) {
            float cx = w / 2f - .5f;
            s.Ell(cx, 6, 4.5f, 4, U.C(220, 30, 30));
            s.Ell(cx, 6, 3.2f, 2.8f, U.C(252, 214, 20));
            // Draws three vertical strokes at cx−2, cx and cx+2 across the inner ellipse.
            for (int k = -1; k <= 1; k++)
                s.Rect((int)cx + k * 2, 4, 1, 4, U.C(220, 30, 30));
            Text(s, 3, 11, txt, ink, 1);
            s.Rect(1, ph - 2, w - 2, 1, band);
        } else {
            Text(s, 3, 3, txt, ink, 1);
            s.Rect(1, 9, w - 2, 2, band);
            s.Rect(1, 11, w - 2, 2, U.C(30, 80, 160));
        }
        return totem[brand] = s.Outline(U.C(26, 22, 20));
    }
    private static Sprite _shelterH, _shelterV;
    private static Sprite[] totem = new Sprite[2];
}
}
