/*
 * Builds the plank pier tile and the walking animal sprites, each drawn once and then served from
 * static caches. Animal fills an 18-entry table on its first call by running Make for every kind,
 * variant and frame and outlining the result. Make picks its palette by variant and moves the legs
 * by frame. Its Random is seeded by kind and variant only, so both frames of a variant get
 * identical grain and spots. Only the legs differ between the two frames, which gives the walking
 * effect.
 */
using System;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Net.Sockets;
using System.Windows.Forms;

// =========================================================
namespace GasyCity {
// ---------- Sprites pixel-art ----------
internal static class FArt {
    private static Sprite[][][] anim;
    private static Sprite pier;

    // ---------- ponton en planches ----------
    public static Sprite Pier {
        get {
            if (pier == null) {
                var s = new Sprite(16, 16);
                // Columns 4, 9 and 14 are blue gaps, rows 0 and 15 are darker, and pixels where
                // (x+3y)%11==0 get a darker wood grain.
                for (int y = 0; y < 16; y++)
                    for (int x = 0; x < 16; x++) {
                        int c = U.C(150, 104, 64);
                        if (x % 5 == 4) c = U.C(40, 90, 150);                       // eau entre les planches
                        else if (y == 0 || y == 15) c = U.C(110, 74, 44);
                        else if ((x + y * 3) % 11 == 0) c = U.C(128, 88, 52);
                        s.Set(x, y, c);
                    }
                s.Rect(0, 7, 1, 2, U.C(90, 60, 36)); s.Rect(15, 7, 1, 2, U.C(90, 60, 36));
                // This sprite is not outlined, so it stays 16×16.
                pier = s;
            } return pier;
        }
    }

    // ---------- animaux déambulants ----------
    // 3 espèces x 3 couleurs x 2 images (pattes alternées), dessinées une seule fois.
    public static Sprite Animal(int kind, int v, int frame) {
        // All three kinds × three variants × two frames are drawn on the first call.
        if (anim == null) {
            anim = new Sprite[3][][];
            for (int k = 0; k < 3; k++) {
                anim[k] = new Sprite[3][];
                for (int vv = 0; vv < 3; vv++) {
                    anim[k][vv] = new Sprite[2];
                    for (int fr = 0; fr < 2; fr++)
                        anim[k][vv][fr] = Make(k + 5, vv, fr).Outline(U.C(26, 22, 20));
                }
            }
        }
        // kind must be 5 to 7. v is taken modulo 3, and frame&1 keeps only parity, so a running
        // frame counter alternates; frame 7 picks image 1.
        return anim[kind - 5][v % 3][frame & 1];
    }

    private static Sprite Make(int kind, int v, int f) {
        // Both frames of a variant use rnd in the same order, so the grain and spots line up
        // between them.
        var rnd = new Random(kind * 10 + v);   // same colours every frame of a given variant
        Sprite s; int L = U.C(40, 30, 26);
        if (kind == 5) {                                        // lion (12x11)
            int[] cs = { U.C(245, 242, 232), U.C(170, 100, 50), U.C(60, 50, 44) };
            int c = cs[v];
            s = new Sprite(12, 11);
            // The legs are drawn before the body so the body covers their tops. Frame 0 puts them
            // at x=4 and 7, and frame 1 at x=5 and 6.
            s.Rect(4 + f, 8, 1, 3, U.C(230, 170, 40));          // pattes arrière
            s.Rect(7 - f, 8, 1, 3, U.C(230, 170, 40));          // (alternent : la marche)
            s.EllS(6.5f, 6, 4.5f, 3.2f, c, rnd, 0.05f);         // corps
            s.Rect(9, 3, 2, 4, U.Sh(c, 0.85f));                 // encolure
            s.Set(10, 2, U.Sh(c, 0.7f)); s.Set(11, 3, U.Sh(c, 0.7f));
            s.EllS(3, 3.5f, 2.2f, 2.2f, c, rnd, 0.05f);         // tête
            s.Rect(2, 0, 3, 2, U.C(220, 30, 30));               // foulard rouge
            s.Set(0, 4, U.C(240, 180, 30)); s.Set(1, 4, U.C(240, 180, 30));   // museau
            s.Set(2, 3, L);
            s.Set(2, 6, U.C(210, 40, 40));
        } else if (kind == 6) {                                  // bush baby (13x11)
            int[] cs = { U.C(150, 140, 130), U.C(240, 238, 232), U.C(140, 100, 70) };
            int c = cs[v];
            s = new Sprite(13, 11);
            // The feet sit at x=3 and 8 in frame 0, and at x=2 and 9 in frame 1.
            s.Rect(3 - f, 9, 2, 2, U.Sh(c, 0.75f));             // pattes (alternent)
            s.Rect(8 + f, 9, 2, 2, U.Sh(c, 0.75f));
            s.EllS(7, 7, 4.5f, 3, c, rnd, 0.05f);               // corps
            s.EllS(3.5f, 5, 2.4f, 2.2f, c, rnd, 0.05f);         // tête
            s.Rect(3, 0, 1, 4, U.Sh(c, 0.9f));                  // oreilles
            s.Rect(5, 0, 1, 4, U.Sh(c, 0.85f));
            s.Set(3, 1, U.C(230, 160, 170)); s.Set(5, 1, U.C(230, 160, 170));   // intérieur des oreilles
            s.Set(2, 4, L);                                      // œil
            s.Set(1, 6, U.C(200, 120, 130));                    // menton
            s.Ell(11.5f, 6.5f, 1.4f, 1.4f, U.C(250, 250, 250)); // touffe de la queue
        } else {                                                 // lémurien
            int[] cs = { U.C(240, 170, 170), U.C(220, 150, 140), U.C(70, 56, 52) };
            int c = cs[v];
            s = new Sprite(18, 12);
            int sh = U.Sh(c, 0.75f);
            int[] lx = { 4, 7, 12, 15 };
            for (int i = 0; i < 4; i++) {                        // 4 pattes (les 2 paires alternent)
                // In frame 1 the even-index legs shift left and the odd ones right, giving x=3, 8,
                // 11, 16 instead of 4, 7, 12, 15.
                int xx = lx[i] + (f == 1 ? (i % 2 == 0 ? -1 : 1) : 0);
                s.Rect(xx, 9, 2, 3, sh); s.Set(xx, 11, L);
            }
            s.EllS(10, 6.5f, 7.5f, 4, c, rnd, 0.05f);            // corps + queue
            s.EllS(3.5f, 6, 3, 2.8f, c, rnd, 0.05f);             // tête
            s.Rect(0, 5, 2, 3, U.Sh(c, 0.85f));
            s.Set(0, 6, L);
            s.Set(1, 6, U.Sh(c, 0.6f));
            s.Set(4, 2, U.Sh(c, 0.8f)); s.Set(5, 2, U.Sh(c, 0.8f));
            s.Set(5, 3, U.Sh(c, 0.75f));                         // oreilles
            s.Set(3, 5, L);                                      // œil
            s.Set(17, 4, U.Sh(c, 0.7f)); s.Set(17, 3, U.Sh(c, 0.7f));
            s.Set(16, 2, U.Sh(c, 0.7f));                        // touffe de queue
            // Variant 2 gets no markings. The extra rnd calls come after both shaded ellipses, so
            // they do not change the grain.
            if (v != 2)
                for (int i = 0; i < 3; i++) s.Set(7 + rnd.Next(8), 4 + rnd.Next(4), U.C(120, 80, 60));   // zébrures
        }
        return s;
    }

}
}
