/*
 * Builds six rooster bitmaps on first request and hands them out afterwards. Each of three colour
 * variants is drawn by Make from seeded rectangles, lines and ellipses and then outlined. It is
 * stored twice: as drawn, with the beak at the left edge so it faces left, and mirrored. Later
 * calls only index the shared cache.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GasyCity
{
    static class CArt
    {
        static Bitmap[,] bmp;
        public static Bitmap Rooster(int v, bool right)            // 3 variants × 2 facings, cached
        {
            // The whole cache is filled on the first call, so later calls do no drawing.
            if (bmp == null)
            {
                bmp = new Bitmap[3, 2];
                for (int vv = 0; vv < 3; vv++)
                {
                    Sprite b = Make(vv).Outline(-15067628);
                    bmp[vv, 0] = Art.ToBmp(b);
                    // A second conversion is needed because RotateFlip changes the bitmap in
                    // place, and index 0 must keep the unflipped image.
                    Bitmap m = Art.ToBmp(b);
                    m.RotateFlip(RotateFlipType.RotateNoneFlipX);
                    bmp[vv, 1] = m;
                }
            }
            // The variant wraps: v = 4 gives 4 % 3 = 1, which is white.
            return bmp[v % 3, right ? 1 : 0];
        }
        static Sprite Make(int v)
        {
            // The seed is fixed for each variant, so the dither comes out the same on every build.
            Random rnd = new Random(77 + v);
            int[] body = { U.C(190, 60, 30), U.C(240, 236, 226), U.C(46, 40, 44) }; // red, white, black
            int[] neck = { U.C(240, 150, 40), U.C(250, 248, 240), U.C(90, 70, 50) };
            int[] tail = { U.C(30, 90, 60), U.C(220, 220, 210), U.C(30, 50, 90) };
            int B = body[v], N = neck[v], T = tail[v];
            Sprite s = new Sprite(26, 24);
            int leg = U.C(220, 170, 60);                           // legs first, body on top
            s.Rect(10, 17, 1, 6, leg); s.Rect(15, 17, 1, 6, leg);
            s.Rect(8, 22, 4, 1, leg); s.Rect(13, 22, 4, 1, leg);
            s.Set(11, 20, leg); s.Set(16, 20, leg);
            for (int k = 0; k < 4; k++)                            // fanned, layered tail
                s.Line(17 + k, 6 + k, 22 + k, 2 + k * 3, U.Sh(T, 1f + k * 0.08f), 2);
            s.EllS(14f, 13f, 7f, 5.5f, B, rnd, 0.08f);             // round body with subtle dither
            s.Ell(12f, 12f, 4f, 3f, U.Sh(B, 1.15f));               // specular shade
            s.Line(9f, 13f, 16f, 15f, U.Sh(B, 0.75f), 1);          // soft form line
            s.EllS(7f, 8f, 3.5f, 4.5f, N, rnd, 0.08f);             // neck
            s.EllS(5f, 4.5f, 3f, 2.8f, N, rnd, 0.05f);             // head
            s.Rect(3, 0, 5, 2, U.C(220, 30, 30));                  // comb
            s.Set(4, 0, 0); s.Set(6, 0, 0);
            s.Rect(2, 7, 2, 2, U.C(210, 30, 30));                  // wattle
            s.Rect(0, 4, 2, 1, U.C(240, 190, 40));                 // beak
            s.Set(1, 5, U.C(200, 150, 30));
            s.Set(4, 3, U.C(250, 200, 40)); s.Set(4, 4, U.C(20, 20, 20)); // eye + pupil
            return s;
        }
    }
}
