/*
 * Packs and unpacks opaque ARGB colours held in plain ints, and provides hashed value noise plus a
 * few angle and distance helpers. Sprite stores a row-major array of those ints, and 0 marks an
 * empty pixel. All drawing goes through Set, which clips, and Outline, Rot90 and Rotate each
 * return a new sprite. EArt builds two sprites on first access and returns the cached copies
 * afterwards.
 */
using System;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

// =========================================================
namespace GasyCity {
// ---------- couleurs, bruit et petits calculs ----------
internal static class U {
    public const int W = 480, H = 270;
    /// <summary>
    /// Every colour from C is ORed with this, so its alpha is 255 and it can never be 0, the value
    /// Sprite treats as empty.
    /// </summary>
    public const int A = -16777216;          // alpha opaque

    /// <summary>
    /// Each channel is clamped to 0..255 before packing, so C(300,-5,128) gives red 255, green 0,
    /// blue 128.
    /// </summary>
    public static int C(int r, int g, int b) {
        r = r < 0 ? 0 : (r > 255 ? 255 : r);
        g = g < 0 ? 0 : (g > 255 ? 255 : g);
        b = b < 0 ? 0 : (b > 255 ? 255 : b);
        return A | (r << 16) | (g << 8) | b;
    }
    public static int R(int c) { return (c >> 16) & 255; }
    public static int G(int c) { return (c >> 8) & 255; }
    public static int B(int c) { return c & 255; }
    /// <summary>
    /// Each channel is scaled and truncated, and C clamps the result. For example,
    /// Sh(C(200,100,50), 1.3f) gives 255,130,65.
    /// </summary>
    public static int Sh(int c, float f) { return C((int)(R(c) * f), (int)(G(c) * f), (int)(B(c) * f)); }
    /// <summary>
    /// This is a linear blend: t=0 gives a and t=1 gives b. Black mixed with white at t=0.5 gives
    /// 127 on each channel.
    /// </summary>
    public static int Mix(int a, int b, float t) {
        return C((int)(R(a) + (R(b) - R(a)) * t), (int)(G(a) + (G(b) - G(a)) * t), (int)(B(a) + (B(b) - B(a)) * t));
    }
    /// <summary>
    /// The multiplications wrap around in the default unchecked context, and the final mask drops
    /// the sign bit. The result is therefore always non-negative, and the same (x,y,s) always
    /// yields the same value.
    /// </summary>
    public static int Hash(int x, int y, int s) {
        uint h = (uint)(x * 374761393 + y * 668265263 + s * -2048144777);
        h = (h ^ (h >> 13)) * 1274126177u;
        h ^= h >> 16;
        return (int)h & int.MaxValue;
    }
    /// <summary>
    /// The result lies in [0, 0.9999] in steps of 0.0001.
    /// </summary>
    public static float H01(int x, int y, int s) { return Hash(x, y, s) % 10000 / 10000f; }
    /// <summary>
    /// This is value noise. The four lattice corners around (x,y) get H01 values, which are blended
    /// bilinearly using smoothstep weights 3t²−2t³. At an integer point the function returns
    /// H01(ix,iy,s) exactly. Math.Floor keeps negative coordinates on the correct cell.
    /// </summary>
    public static float Noise(float x, float y, int s) {
        int ix = (int)Math.Floor(x), iy = (int)Math.Floor(y);
        float fx = x - ix, fy = y - iy;
        fx = fx * fx * (3f - 2f * fx);
        fy = fy * fy * (3f - 2f * fy);
        float a = H01(ix, iy, s), b = H01(ix + 1, iy, s), c = H01(ix, iy + 1, s), d = H01(ix + 1, iy + 1, s);
        return a + (b - a) * fx + (c - a) * fy + (a - b - c + d) * fx * fy;
    }
    public static float Cl(float v, float a, float b) { return v < a ? a : (v > b ? b : v); }
    /// <summary>
    /// The difference is wrapped into [−π, π]. For example, AD(0.1, 6.2) starts at −6.1 and becomes
    /// about 0.183 after adding 2π.
    /// </summary>
    public static float AD(float a, float b) {
        float d = a - b;
        while (d > Math.PI) d -= (float)(Math.PI * 2);
        while (d < -Math.PI) d += (float)(Math.PI * 2);
        return d;
    }
    public static float Dist(float x1, float y1, float x2, float y2) {
        float dx = x2 - x1, dy = y2 - y1;
        return (float)Math.Sqrt(dx * dx + dy * dy);
    }
}

// ---------- sprite pixel-art (ARGB) ----------
internal class Sprite {
    /// <summary>
    /// P is indexed y*W+x. A value of 0 means an empty pixel, which Outline, Rotate and the
    /// out-of-range case of Get all rely on.
    /// </summary>
    public int W, H;
    public int[] P;
    public Sprite(int w, int h) { W = w; H = h; P = new int[w * h]; }

    /// <summary>
    /// Out-of-range writes are ignored, so shapes may overhang the sprite edges.
    /// </summary>
    public void Set(int x, int y, int c) { if (x >= 0 && y >= 0 && x < W && y < H) P[y * W + x] = c; }
    public int Get(int x, int y) { return (x >= 0 && y >= 0 && x < W && y < H) ? P[y * W + x] : 0; }
    public void Rect(int x, int y, int w, int h, int c) {
        for (int yy = y; yy < y + h; yy++)
            for (int xx = x; xx < x + w; xx++) Set(xx, yy, c);
    }
    /// <summary>
    /// Every pixel centre of the whole sprite is tested against the ellipse equation, so the cost
    /// is W×H whatever the radii.
    /// </summary>
    public void Ell(float cx, float cy, float rx, float ry, int c) {
        for (int yy = 0; yy < H; yy++)
            for (int xx = 0; xx < W; xx++) {
                float dx = (xx + .5f - cx) / rx, dy = (yy + .5f - cy) / ry;
                if (dx * dx + dy * dy <= 1f) Set(xx, yy, c);
            }
    }
    // ellipse ombrée (lumière en haut à gauche) avec un peu de grain
    public void EllS(float cx, float cy, float rx, float ry, int c, Random r, float noise) {
        for (int yy = 0; yy < H; yy++)
            for (int xx = 0; xx < W; xx++) {
                float dx = (xx + .5f - cx) / rx, dy = (yy + .5f - cy) / ry;
                if (dx * dx + dy * dy <= 1f) {
                    // (dx+dy)*.5+.5 runs from about −0.21 at the top-left rim, through 0.5 at the
                    // centre, to about 1.21 at the bottom-right. The shade factor therefore falls
                    // from about 1.27, through 0.97, to about 0.67, plus random grain within
                    // ±noise/2. One r.NextDouble() is consumed per filled pixel.
                    float sh = 1.18f - 0.42f * ((dx + dy) * .5f + .5f) + (float)(r.NextDouble() - .5) * noise;
                    Set(xx, yy, U.Sh(c, sh));
                }
            }
    }
    /// <summary>
    /// n is the longer axis span, so the line gets one th×th square per step, anchored at its
    /// top-left. Clamping n to 1 makes a zero-length line still stamp a square.
    /// </summary>
    public void Line(float x0, float y0, float x1, float y1, int c, int th = 1) {
        float n = Math.Max(Math.Abs(x1 - x0), Math.Abs(y1 - y0));
        if (n < 1f) n = 1f;
        for (int i = 0; i <= n; i++) {
            float t = i / n;
            Rect((int)(x0 + (x1 - x0) * t), (int)(y0 + (y1 - y0) * t), th, th, c);
        }
    }
    // copie agrandie d'un pixel de chaque côté, contour de couleur oc autour des pixels pleins
    public Sprite Outline(int oc) {
        // The copy is offset by one pixel in an image two pixels larger. Outline pixels go into
        // the separate array q, so a newly coloured pixel cannot spread the outline further. Only
        // the four direct neighbours count, so diagonal corners stay empty.
        var o = new Sprite(W + 2, H + 2);
        for (int y = 0; y < H; y++)
            for (int x = 0; x < W; x++) o.P[(y + 1) * o.W + x + 1] = P[y * W + x];
        var q = (int[])o.P.Clone();
        for (int y = 0; y < o.H; y++)
            for (int x = 0; x < o.W; x++)
                if (o.P[y * o.W + x] == 0 &&
                    (o.Get(x - 1, y) != 0 || o.Get(x + 1, y) != 0 || o.Get(x, y - 1) != 0 || o.Get(x, y + 1) != 0))
                    q[y * o.W + x] = oc;
        o.P = q;
        return o;
    }
    /// <summary>
    /// Pixel (x,y) moves to (H−1−y, x), a quarter turn clockwise on screen with y pointing down.
    /// The top-left pixel ends at the top-right.
    /// </summary>
    public Sprite Rot90() {
        var r = new Sprite(H, W);
        for (int y = 0; y < H; y++)
            for (int x = 0; x < W; x++) r.Set(H - 1 - y, x, P[y * W + x]);
        return r;
    }
    /// <summary>
    /// The square side n is the diagonal plus one, so every angle fits; a 60×26 sprite gives a
    /// 67×67 result. Each destination pixel centre is mapped back into the source and sampled with
    /// floor. Points outside the source read 0 through Get and stay empty.
    /// </summary>
    public Sprite Rotate(double a) {
        int n = (int)Math.Ceiling(Math.Sqrt(W * W + H * H)) + 1;
        var r = new Sprite(n, n);
        double co = Math.Cos(a), si = Math.Sin(a);
        for (int y = 0; y < n; y++)
            for (int x = 0; x < n; x++) {
                double dx = x + .5 - n / 2d, dy = y + .5 - n / 2d;
                double sx = co * dx + si * dy + W / 2d;
                double sy = -si * dx + co * dy + H / 2d;
                r.P[y * n + x] = Get((int)Math.Floor(sx), (int)Math.Floor(sy));
            }
        return r;
    }
}

internal static class EArt {
    private static Sprite chest, pump;
    public static Sprite Chest {
        get {
            // The sprite is drawn only on the first read; later reads return the cached outlined
            // copy, which is 18×15.
            if (chest == null) {
                var s = new Sprite(16, 13);
                int b = U.C(130, 80, 40), g = U.C(230, 190, 60);
                s.Rect(1, 4, 14, 9, b); s.Rect(1, 4, 14, 1, U.Sh(b, 1.30f)); s.Rect(1, 12, 14, 1, U.Sh(b, 0.6f));
                s.Ell(8, 4, 7, 3.5f, U.Sh(b, 1.10f)); s.Rect(1, 4, 14, 1, U.Sh(b, 0.7f));
                s.Rect(1, 2, 1, 11, g); s.Rect(14, 2, 1, 11, g); s.Rect(7, 1, 2, 12, g);
                s.Rect(7, 6, 2, 3, U.C(60, 50, 30));
                s.Set(5, 3, U.C(255, 240, 160));
                chest = s.Outline(U.C(26, 22, 20));
            } return chest;
        }
    }
    public static Sprite Pump {
        get {
            if (pump == null) {
                var p = new Sprite(12, 22);
                p.Rect(1, 20, 10, 2, U.C(90, 90, 96));
                p.Rect(2, 2, 8, 18, U.C(210, 40, 40));
                p.Rect(2, 2, 8, 1, U.C(250, 100, 100)); p.Rect(9, 2, 1, 18, U.C(150, 20, 20));
                p.Rect(3, 4, 6, 4, U.C(30, 30, 36));
                p.Rect(4, 5, 4, 1, U.C(90, 240, 120));
                p.Rect(4, 7, 3, 1, U.C(240, 200, 60));
                p.Rect(3, 10, 6, 3, U.C(245, 245, 240));
                p.Rect(10, 8, 1, 7, U.C(30, 30, 30));
                p.Rect(10, 14, 2, 3, U.C(60, 60, 60));
                // Outline makes the cached pump 14×24.
                pump = p.Outline(U.C(26, 22, 20));
            } return pump;
        }
    }
}
}
