/*
 * Draws the four big road vehicles seen from above: the truck (type 7), the fuel tanker (8), the
 * taxi-be minibus (9) and the zebu cart (10). Each sprite is len × wid of its CarType, front at
 * the right like Art.MakeCar, and is outlined before Art.Build pre-rotates it into 64 headings.
 * v picks the colours (and the truck's load, the bus's line number, the cart's zebu coat).
 * Nothing is cached and every Random is seeded, so each call gives the same sprite.
 */
using System;

// =========================================================
namespace GasyCity {
// ---------- camion, citerne, taxi-be, charrette a zebus ----------
internal static class TArt {
    public static Sprite Make(int t, int v) {
        if (t == 7) return Truck(v);
        if (t == 8) return Tanker(v);
        if (t == 9) return Bus(v);
        return Cart(v);
    }

    // roues vues du dessus : blocs sombres qui depassent en haut et en bas
    static void Wheels(Sprite s, int Wd, int[] xs) {
        int hub = U.C(20, 20, 24), rim = U.C(120, 120, 128);
        foreach (int x in xs) {
            s.Rect(x, 0, 5, 2, hub); s.Rect(x, Wd - 2, 5, 2, hub);
            s.Set(x + 2, 0, rim); s.Set(x + 2, Wd - 1, rim);
        }
    }

    // cabine avancee du camion et de la citerne, de x0 jusqu'au pare-chocs
    static void Cab(Sprite s, int x0, int L, int Wd, int body) {
        s.Rect(x0, 1, L - 1 - x0, Wd - 2, body);
        s.Rect(x0, 1, L - 1 - x0, 1, U.Sh(body, 1.22f));
        s.Rect(x0, Wd - 2, L - 1 - x0, 1, U.Sh(body, 0.68f));
        s.Rect(x0 + 1, 2, 5, Wd - 4, U.Sh(body, 1.08f));                 // toit
        s.Rect(x0 + 1, 2, 5, 1, U.Sh(body, 1.3f));
        s.Rect(x0 + 6, 2, 2, Wd - 4, U.C(60, 90, 130));                   // pare-brise
        s.Rect(x0 + 6, 3, 1, 2, U.C(170, 200, 230));
        s.Rect(L - 3, 2, 1, Wd - 4, U.Sh(body, 0.85f));                   // capot
        s.Rect(L - 2, 3, 1, Wd - 6, U.C(196, 198, 206));                  // calandre
        s.Set(L - 2, 2, U.C(255, 250, 200)); s.Set(L - 2, Wd - 3, U.C(255, 250, 200));
        s.Set(x0 + 4, 0, U.C(40, 40, 46)); s.Set(x0 + 4, Wd - 1, U.C(40, 40, 46));   // retroviseurs
    }

    // ===== kamiao (camion) =====
    static Sprite Truck(int v) {
        int L = 40, Wd = 16;
        int[] cabs = { U.C(40, 90, 170), U.C(200, 50, 40), U.C(236, 236, 230) };
        int cab = cabs[v % cabs.Length];
        var s = new Sprite(L, Wd);
        Wheels(s, Wd, new[] { 3, 9, L - 10 });
        s.Rect(1, 1, L - 2, Wd - 2, U.C(50, 50, 56));                     // chassis
        // plateau en planches, ridelles plus sombres
        int wood = U.C(150, 104, 60);
        s.Rect(1, 1, 27, Wd - 2, wood);
        for (int y = 3; y < Wd - 3; y += 2) s.Rect(2, y, 25, 1, U.Sh(wood, 0.86f));
        s.Rect(1, 1, 27, 1, U.Sh(wood, 1.2f)); s.Rect(1, Wd - 2, 27, 1, U.Sh(wood, 0.65f));
        s.Rect(1, 1, 1, Wd - 2, U.Sh(wood, 0.7f)); s.Rect(27, 1, 1, Wd - 2, U.Sh(wood, 0.7f));
        Random r = new Random(v + 21);
        if (v % 3 == 0) {
            // bache verte tendue avec cordes
            int tarp = U.C(62, 110, 70);
            s.Rect(2, 2, 25, Wd - 4, tarp);
            s.Rect(2, 2, 25, 1, U.Sh(tarp, 1.25f)); s.Rect(2, Wd - 3, 25, 1, U.Sh(tarp, 0.7f));
            s.Rect(2, Wd / 2, 25, 1, U.Sh(tarp, 1.12f));
            for (int x = 4; x < 27; x += 5) s.Rect(x, 2, 1, Wd - 4, U.C(200, 184, 140));
        } else if (v % 3 == 1) {
            // sacs de riz empiles
            int sack = U.C(226, 214, 180);
            for (int x = 3; x < 25; x += 5)
                for (int y = 3; y < Wd - 4; y += 4) {
                    int c = U.Sh(sack, 0.9f + (float)r.NextDouble() * 0.18f);
                    s.Rect(x, y, 4, 3, c);
                    s.Rect(x, y, 4, 1, U.Sh(c, 1.1f)); s.Rect(x + 3, y, 1, 3, U.Sh(c, 0.8f));
                    s.Set(x + 1, y + 1, U.C(60, 110, 60));
                }
        } else {
            // regimes de bananes et caisses
            int[] load = { U.C(236, 200, 50), U.C(150, 190, 60), U.C(170, 120, 70) };
            for (int x = 3; x < 25; x += 3 + r.Next(2))
                for (int y = 3; y < Wd - 4; y += 3 + r.Next(2)) {
                    int c = load[r.Next(load.Length)];
                    s.Rect(x, y, 3, 3, c);
                    s.Rect(x, y, 3, 1, U.Sh(c, 1.2f)); s.Rect(x + 2, y, 1, 3, U.Sh(c, 0.75f));
                }
        }
        s.Rect(28, 2, 1, Wd - 4, U.C(30, 30, 34));                        // entre plateau et cabine
        Cab(s, 29, L, Wd, cab);
        s.Set(1, 2, U.C(210, 30, 30)); s.Set(1, Wd - 3, U.C(210, 30, 30));
        return s.Outline(U.C(16, 16, 20));
    }

    // ===== citerne d'essence =====
    static Sprite Tanker(int v) {
        int L = 40, Wd = 16;
        // cabine et bandes aux couleurs de la marque : orange et vert, jaune et rouge, blanc et bleu
        int[] cabs = { U.C(244, 128, 24), U.C(252, 214, 20), U.C(236, 236, 230) };
        int[] band = { U.C(20, 120, 70), U.C(220, 30, 30), U.C(30, 80, 160) };
        int cab = cabs[v % cabs.Length], bd = band[v % band.Length];
        int tank = U.C(206, 208, 214);
        var s = new Sprite(L, Wd);
        Wheels(s, Wd, new[] { 2, 8, L - 10 });
        s.Rect(1, 1, L - 2, Wd - 2, U.C(50, 50, 56));
        // cuve cylindrique : eclairee au-dessus du milieu, sombre sur les bords
        int y0 = 1, h = Wd - 2;
        for (int y = y0; y < y0 + h; y++) {
            float a = (y - y0 + .5f) / h;
            float f = 0.62f + 0.62f * (float)Math.Sin(Math.PI * a) - (a > .5f ? 0.12f : 0);
            s.Rect(1, y, 27, 1, U.Sh(tank, f));
        }
        // fonds bombes aux deux bouts
        s.Set(1, 1, 0); s.Set(1, Wd - 2, 0); s.Set(27, 1, 0); s.Set(27, Wd - 2, 0);
        s.Rect(1, 2, 1, Wd - 4, U.Sh(tank, 0.7f));
        // bandes de la marque de part et d'autre de la passerelle
        s.Rect(2, 3, 25, 1, bd); s.Rect(2, Wd - 4, 25, 1, bd);
        s.Rect(2, 4, 25, 1, cab); s.Rect(2, Wd - 5, 25, 1, cab);
        // passerelle et trous d'homme
        s.Rect(3, Wd / 2 - 1, 23, 2, U.C(150, 152, 160));
        for (int x = 3; x < 26; x += 2) s.Set(x, Wd / 2 - 1, U.C(110, 112, 120));
        for (int k = 0; k < 3; k++) {
            int hx = 6 + k * 8;
            s.Ell(hx + 1.5f, Wd / 2f, 2.2f, 2.2f, U.C(120, 122, 130));
            s.Ell(hx + 1.5f, Wd / 2f, 1.3f, 1.3f, U.C(176, 178, 186));
        }
        // plaque orange de danger a l'arriere
        s.Rect(1, Wd / 2 - 2, 2, 4, U.C(240, 120, 20));
        s.Rect(28, 2, 1, Wd - 4, U.C(30, 30, 34));
        Cab(s, 29, L, Wd, cab);
        s.Set(0, 3, U.C(210, 30, 30)); s.Set(0, Wd - 4, U.C(210, 30, 30));
        return s.Outline(U.C(16, 16, 20));
    }

    // ===== taxi-be (minibus de ville) =====
    static Sprite Bus(int v) {
        int L = 34, Wd = 15;
        int[] bodies = { U.C(232, 220, 180), U.C(240, 240, 236), U.C(120, 170, 210), U.C(236, 200, 70) };
        int[] stripe = { U.C(200, 40, 40), U.C(40, 120, 70), U.C(236, 236, 230), U.C(40, 80, 170) };
        string[] line = { "119", "194", "133", "147" };
        int body = bodies[v % bodies.Length], st = stripe[v % stripe.Length];
        var s = new Sprite(L, Wd);
        Wheels(s, Wd, new[] { 4, L - 10 });
        s.Rect(1, 1, L - 2, Wd - 2, body);
        s.Rect(1, 1, L - 2, 1, U.Sh(body, 1.15f)); s.Rect(1, Wd - 2, L - 2, 1, U.Sh(body, 0.68f));
        s.Set(1, 1, 0); s.Set(L - 2, 1, 0); s.Set(1, Wd - 2, 0); s.Set(L - 2, Wd - 2, 0);
        // vitres laterales, montants tous les 5 pixels
        int glass = U.C(50, 70, 100);
        s.Rect(3, 2, L - 11, 1, glass); s.Rect(3, Wd - 3, L - 11, 1, glass);
        for (int x = 7; x < L - 8; x += 5) { s.Set(x, 2, body); s.Set(x, Wd - 3, body); }
        // toit avec deux filets de la couleur de la ligne
        s.Rect(3, 3, L - 11, Wd - 6, U.Sh(body, 1.06f));
        s.Rect(3, 3, L - 11, 1, st); s.Rect(3, Wd - 4, L - 11, 1, U.Sh(st, 0.85f));
        // deux aerateurs et une galerie arriere
        s.Rect(6, 5, 3, 2, U.C(120, 122, 130)); s.Rect(6, Wd - 7, 3, 2, U.C(120, 122, 130));
        s.Rect(2, 3, 2, Wd - 6, U.C(70, 70, 76));
        // panneau du numero de ligne sur l'avant du toit
        s.Rect(L - 21, 4, 13, 7, U.C(250, 250, 246));
        s.Rect(L - 21, 10, 13, 1, U.C(190, 190, 186));
        XArt.Text(s, L - 20, 5, line[v % line.Length], U.C(20, 20, 24), 1);
        // pare-brise, museau court, phares
        s.Rect(L - 6, 2, 2, Wd - 4, U.C(60, 90, 130));
        s.Rect(L - 6, 3, 1, 3, U.C(170, 200, 230));
        s.Rect(L - 4, 2, 2, Wd - 4, U.Sh(body, 0.95f));
        s.Set(L - 2, 2, U.C(255, 250, 200)); s.Set(L - 2, Wd - 3, U.C(255, 250, 200));
        s.Set(1, 2, U.C(210, 30, 30)); s.Set(1, Wd - 3, U.C(210, 30, 30));
        s.Set(L - 8, 0, U.C(40, 40, 46)); s.Set(L - 8, Wd - 1, U.C(40, 40, 46));
        return s.Outline(U.C(16, 16, 20));
    }

    // ===== sarety : charrette tiree par deux zebus =====
    static Sprite Cart(int v) {
        int L = 42, Wd = 18;
        // memes robes que Art.Zebu
        int[] cols = { U.C(136, 84, 52), U.C(214, 208, 196), U.C(60, 48, 40), U.C(190, 120, 70) };
        int c = cols[v % cols.Length];
        var s = new Sprite(L, Wd);
        Random r = new Random(v * 7 + 1);
        // grandes roues en bois de chaque cote
        int wh = U.C(90, 60, 36), iron = U.C(60, 60, 64);
        s.Rect(4, 0, 11, 2, wh); s.Rect(4, Wd - 2, 11, 2, wh);
        s.Rect(4, 0, 1, 2, iron); s.Rect(14, 0, 1, 2, iron); s.Rect(4, Wd - 2, 1, 2, iron); s.Rect(14, Wd - 2, 1, 2, iron);
        s.Rect(9, 0, 1, 2, U.C(40, 30, 24)); s.Rect(9, Wd - 2, 1, 2, U.C(40, 30, 24));
        // caisse en planches
        int wood = U.C(164, 114, 66);
        s.Rect(1, 2, 18, Wd - 4, wood);
        for (int y = 3; y < Wd - 3; y += 2) s.Rect(2, y, 16, 1, U.Sh(wood, 0.85f));
        s.Rect(1, 2, 18, 1, U.Sh(wood, 1.2f)); s.Rect(1, Wd - 3, 18, 1, U.Sh(wood, 0.62f));
        s.Rect(1, 2, 1, Wd - 4, U.Sh(wood, 0.7f)); s.Rect(18, 2, 1, Wd - 4, U.Sh(wood, 0.7f));
        // chargement : sacs de riz (v pair) ou bottes de paille (v impair)
        int load = v % 2 == 0 ? U.C(226, 214, 180) : U.C(214, 188, 96);
        for (int x = 3; x < 12; x += 4)
            for (int y = 4; y < Wd - 5; y += 4) {
                int lc = U.Sh(load, 0.9f + (float)r.NextDouble() * 0.18f);
                s.Rect(x, y, 3, 3, lc); s.Rect(x, y, 3, 1, U.Sh(lc, 1.12f)); s.Rect(x + 2, y, 1, 3, U.Sh(lc, 0.78f));
            }
        // le bouvier assis a l'avant, chapeau de paille
        s.Ell(15.5f, Wd / 2f, 2.6f, 3.2f, U.C(60, 120, 210));
        s.Ell(15.5f, Wd / 2f, 2.2f, 2.2f, U.C(222, 200, 140));
        s.Ell(15.5f, Wd / 2f, 1f, 1f, U.C(190, 166, 104));
        // timon entre les deux betes jusqu'au joug
        s.Rect(19, Wd / 2 - 1, 17, 2, U.C(120, 80, 46));
        s.Rect(19, Wd / 2 - 1, 17, 1, U.C(150, 104, 62));
        // les deux zebus, vus de dessus
        float[] cy = { 4f, Wd - 4f };
        int horn = U.C(236, 226, 196), dark = U.Sh(c, 0.72f);
        foreach (float y in cy) {
            s.Rect(21, (int)y, 2, 1, dark);                                       // queue
            s.Set(20, (int)y, U.C(30, 24, 20));
            s.EllS(29.5f, y, 7f, 3.6f, c, r, 0.1f);                              // corps
            if (v == 3) for (int i = 0; i < 3; i++) s.Ell(26 + r.Next(7), y - 1 + r.Next(3), 1.2f, 1f, U.C(240, 236, 226));
            s.EllS(33f, y, 2.4f, 2.4f, U.Sh(c, 1.08f), r, 0.1f);                 // bosse
            s.Rect(36, (int)y - 1, 4, 2, U.Sh(c, 0.92f));                         // tete
            s.Rect(40, (int)y - 1, 1, 2, U.C(70, 50, 46));                        // mufle
            s.Set(38, (int)y - 3, horn); s.Set(38, (int)y + 2, horn);             // cornes en lyre
            s.Set(37, (int)y - 2, horn); s.Set(37, (int)y + 1, horn);
            s.Set(39, (int)y - 3, horn); s.Set(39, (int)y + 2, horn);
        }
        // joug pose sur les cous, devant les bosses
        s.Rect(35, 1, 1, Wd - 2, U.C(110, 72, 40));
        s.Set(35, 1, U.C(150, 104, 62)); s.Set(35, Wd - 2, U.C(90, 60, 36));
        return s.Outline(Art.OUT);
    }
}
}
