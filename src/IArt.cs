/*
 * Builds every sprite in code by calling drawing methods on new Sprite objects, and keeps the
 * results in one dictionary shared by all the public methods. Get packs an object type, its size
 * in tiles and a palette index into a long key, and calls Make only when that key is missing. Make
 * sizes the canvas at 16 pixels per tile and seeds its Random from the same inputs, so scattered
 * details come out the same on every rebuild. It then draws one switch case per type, mostly
 * through the Box helper. Floor, WallTop, WallFace, Door and Mat follow the same pattern of
 * checking the cache, drawing and storing, each with its own key. Glyph lazily fills a table of
 * 3x5 letter masks that Make reads when it puts text on a sign.
 */
using System;
using System.Collections.Generic;

namespace GasyCity
{
    // Arte generado por código: sprites de 16x16 por casilla, sin archivos de imagen.
    static class IArt
    {
        // caché de sprites por clave (tipo, tamaño, paleta)
        private static Dictionary<long, Sprite> cache = new Dictionary<long, Sprite>();

        /// <summary>
        /// Six palette colors. Make picks its main color as PAL[pal % PAL.Length], so any
        /// non-negative pal wraps around: pal 8 gives 8 % 6 = 2, the third entry. Several cases
        /// also draw random entries from it for spines and lights, so adding or reordering entries
        /// changes those sprites too.
        /// </summary>
        public static int[] PAL = { U.C(200, 60, 60), U.C(60, 110, 200), U.C(70, 160, 90), U.C(230, 180, 60), U.C(170, 90, 170), U.C(240, 140, 60) };
        /// <summary>
        /// Public table of eleven wall colors for callers; WallTop and WallFace below take a color
        /// value directly, not an index into this table.
        /// </summary>
        public static int[] WALLS = { U.C(214, 196, 160), U.C(176, 206, 222), U.C(226, 200, 150), U.C(236, 232, 220), U.C(200, 222, 196), U.C(150, 100, 64), U.C(240, 214, 120), U.C(120, 128, 140), U.C(150, 60, 50), U.C(244, 238, 226), U.C(70, 64, 60) };

        // caja 3D plana
        static void Box(Sprite s, int x, int y, int w, int h, int c)
        {
            // Box layers four rectangles, each drawn after the one before: the full box in U.Sh(c,
            // 0.42f), then the interior inset by one pixel in c, then the interior's top row with
            // factor 1.2 and its bottom row with factor 0.78.
            s.Rect(x, y, w, h, U.Sh(c, 0.42f));
            // A box 2 pixels or less in either direction has no interior, so only the first
            // rectangle is drawn; Box(s, 0, 0, 2, 5, c) leaves a solid 2x5 block.
            if (w > 2 && h > 2)
            {
                s.Rect(x + 1, y + 1, w - 2, h - 2, c);
                s.Rect(x + 1, y + 1, w - 2, 1, U.Sh(c, 1.2f));
                // The bottom band sits at y + h - 2, just inside the outer row. With h = 3 it
                // lands on the same row as the top band and, drawn later, replaces it.
                s.Rect(x + 1, y + h - 2, w - 2, 1, U.Sh(c, 0.78f));
            }
        }

        /// <summary>
        /// Returns the cached sprite for a type, a size in tiles and a palette index, and builds it
        /// with Make on the first request. Later calls with the same four values return the same
        /// instance, so callers share it.
        /// </summary>
        public static Sprite Get(int type, int tw, int th, int pal)
        {
            // Key layout: type from bit 32 up, tw in bits 24-31, th in bits 16-23, pal in the low
            // 16 bits. Keys stay distinct only while tw and th are 0-255 and pal is 0-65535.
            // Example: type 6, 1x3 tiles, pal 2 gives (6 << 32) | (1 << 24) | (3 << 16) | 2.
            long k = ((long)type << 32) | ((long)tw << 24) | ((long)th << 16) | pal;
            Sprite s;
            // Make runs once per distinct key. A type with no case is cached too, as the untouched
            // canvas Make returns for it.
            if (!cache.TryGetValue(k, out s)) { s = Make(type, tw, th, pal); cache[k] = s; }
            return s;
        }

        /// <summary>
        /// Draws one object sprite. W and H are the tile counts times 16, so a 2x1 object is 32x16
        /// pixels. Cases with fixed coordinates assume one size and ignore tw and th, while cases
        /// written in W and H stretch with the size.
        /// </summary>
        static Sprite Make(int t, int tw, int th, int pal)
        {
            int W = tw * 16, H = th * 16; Sprite s = new Sprite(W, H);
            // The seed depends on type, palette and width, so random details such as leaves,
            // spines and jars repeat exactly whenever the sprite is rebuilt. th is not in the
            // seed, so two heights of the same object get the same draw sequence.
            Random rnd = new Random(t * 31 + pal * 7 + tw);
            int c0 = PAL[pal % PAL.Length];
            // Wood pair and ink shared by many cases below.
            int wood = U.C(150, 98, 58), woodL = U.C(184, 128, 80), ink = U.C(40, 36, 34);

            switch (t)
            {
                // Fixed 16x32 layout: wood outer box with a shaded top band, a pale panel holding
                // an inner box, then a palette block from y = 13 with lines at y = 18, 22 and 26.
                case 1:
                    Box(s, 0, 0, 16, 32, wood); s.Rect(1, 1, 14, 5, U.Sh(wood, 0.8f));
                    Box(s, 2, 5, 12, 25, U.C(240, 238, 232)); Box(s, 3, 6, 10, 6, U.C(252, 252, 250));
                    s.Rect(4, 10, 8, 1, U.C(220, 218, 214));
                    Box(s, 2, 13, 12, 17, c0); s.Rect(3, 14, 10, 1, U.Sh(c0, 1.3f));
                    for (int y = 18; y < 29; y += 4) s.Rect(3, y, 10, 1, U.Sh(c0, 0.85f));
                    break;

                // Same fixed 16x32 arrangement as case 1 but in fixed colors, with two 2x2 ink
                // marks at the bottom corners.
                case 31:
                    Box(s, 0, 0, 16, 32, U.C(200, 204, 210)); s.Rect(1, 1, 14, 4, U.C(170, 176, 184));
                    Box(s, 2, 4, 12, 26, U.C(246, 246, 246)); Box(s, 3, 5, 10, 6, U.C(255, 255, 255));
                    Box(s, 2, 13, 12, 17, U.C(150, 196, 230)); s.Rect(3, 14, 10, 1, U.C(200, 230, 250));
                    s.Rect(0, 30, 2, 2, ink); s.Rect(14, 30, 2, 2, ink);
                    break;
                case 2: // mesa con plato
                    // The legs are drawn first, and the top Box covers H - 3 rows, so only the
                    // last 3 rows of each leg stay visible. Grain lines repeat every 7 pixels from
                    // x = 4 while x < W - 2, which at W = 16 gives x = 4 and 11.
                    s.Rect(2, H - 4, 2, 4, U.Sh(wood, 0.6f)); s.Rect(W - 4, H - 4, 2, 4, U.Sh(wood, 0.6f));
                    Box(s, 0, 0, W, H - 3, woodL);
                    for (int x = 4; x < W - 2; x += 7) s.Rect(x, 2, 1, H - 7, U.Sh(woodL, 0.9f));
                    // The plate is centered on the top area, not on the whole canvas: (H - 3) / 2f
                    // is 6.5 at H = 16.
                    s.Ell(W / 2f, (H - 3) / 2f, 5, 3.5f, U.C(244, 240, 230));
                    s.Ell(W / 2f, (H - 3) / 2f - 1, 2.5f, 1.8f, U.C(240, 240, 240));
                    // Integer division puts the center pixel at (8, 6) for a 16x16 sprite.
                    s.Set(W / 2, (H - 3) / 2, U.C(120, 70, 40));
                    break;
                case 3: // silla
                    s.Rect(4, 12, 1, 4, U.Sh(wood, 0.6f)); s.Rect(11, 12, 1, 4, U.Sh(wood, 0.6f));
                    Box(s, 3, 0, 10, 6, wood); Box(s, 3, 6, 10, 7, woodL);
                    break;
                case 4: // pantalla sobre mueble
                    // The lower Box covers rows 10-15 and the screen Box rows 0-10. They share row
                    // 10, and the screen is drawn second.
                    Box(s, 1, 10, 14, 6, U.Sh(wood, 0.8f));
                    Box(s, 2, 0, 12, 11, U.C(74, 74, 80)); s.Rect(4, 2, 8, 6, U.C(40, 70, 130));
                    s.Rect(5, 3, 3, 1, U.C(140, 180, 230)); s.Set(5, 4, U.C(110, 150, 210));
                    s.Set(12, 9, U.C(230, 60, 60));
                    break;
                case 5: // maceta
                    Box(s, 4, 9, 8, 7, U.C(190, 96, 60)); s.Rect(5, 10, 6, 1, U.C(120, 70, 40));
                    // EllS receives rnd, so any draws it takes shift the sequence that the
                    // highlight loop below sees.
                    s.EllS(8, 6, 6.5f, 5.5f, U.C(56, 146, 70), rnd, 0.25f);
                    // Five highlight pixels fall within x = 3..12 and y = 2..8. Two can land on
                    // the same pixel.
                    for (int i = 0; i < 5; i++) s.Set(3 + rnd.Next(10), 2 + rnd.Next(7), U.C(120, 200, 110));
                    break;
                case 6: // estantería de libros
                    // Shelf boards sit every 10 rows from y = 10 while y < H - 2. At H = 48 (three
                    // tiles high) that gives y = 10, 20, 30 and 40.
                    Box(s, 0, 0, W, H, wood); s.Rect(2, 2, W - 4, H - 4, U.Sh(wood, 0.55f));
                    for (int y = 10; y < H - 2; y += 10) s.Rect(2, y, W - 4, 2, woodL);
                    for (int row = 0; row < 3; row++)
                    {
                        // The three rows of books start at py = 3, 13 and 23. Each book starts at
                        // py + (7 - ph), so its bottom always ends at py + 7.
                        int py = 3 + row * 10; int x = 3;
                        // Each book is 2-3 pixels wide and 5-6 tall, in a random PAL color with a
                        // top row of U.Sh(c2, 1.3f). x then advances by the book's width, plus a
                        // 2-pixel gap when rnd.Next(5) == 0 (chance 1 in 5). The loop stops once x
                        // reaches W - 4, so the last book can start at W - 5.
                        while (x < W - 4) { int pw = 2 + rnd.Next(2), ph = 5 + rnd.Next(2); int c2 = PAL[rnd.Next(PAL.Length)]; s.Rect(x, py + (7 - ph), pw, ph, c2); s.Rect(x, py + (7 - ph), pw, 1, U.Sh(c2, 1.3f)); x += pw + (rnd.Next(5) == 0 ? 2 : 0); }
                    }
                    break;
                case 35: // hilera de libros
                    Box(s, 0, 0, W, 16, U.C(222, 222, 216));
                    // Two rows of spines at y = 2 and 8, one every 3 pixels from x = 2 while x < W
                    // - 3. Each spine is 2x5 in a random PAL color, with one top pixel of U.Sh(c,
                    // 1.4f).
                    for (int y = 0; y < 2; y++) for (int x = 2; x < W - 3; x += 3)
                        { int c = PAL[rnd.Next(PAL.Length)]; s.Rect(x, 2 + y * 6, 2, 5, c); s.Set(x, 2 + y * 6, U.Sh(c, 1.4f)); }
                    break;
                case 7: // nevera
                    Box(s, 0, 0, 16, 32, U.C(236, 238, 240));
                    // A divider row at y = 12, and one vertical strip at x = 12 above it and one
                    // below it.
                    s.Rect(1, 12, 14, 1, U.C(170, 172, 178)); s.Rect(12, 4, 1, 6, U.C(130, 132, 140)); s.Rect(12, 15, 1, 8, U.C(130, 132, 140));
                    // These three dots use PAL entries 0, 3 and 1 directly, not the pal argument,
                    // so every palette gets the same dots.
                    s.Set(4, 5, PAL[0]); s.Set(6, 7, PAL[3]); s.Set(5, 18, PAL[1]);
                    break;
                case 8:
                    Box(s, 0, 0, 16, 32, U.C(206, 206, 200));
                    s.Ell(5, 8, 3.5f, 2.5f, ink); s.Ell(11, 8, 3.5f, 2.5f, ink);
                    s.Ell(5, 7, 3.5f, 2.6f, U.C(170, 172, 182)); s.Rect(3, 6, 5, 1, U.C(220, 222, 230));
                    s.Set(5, 3, U.C(230, 230, 230)); s.Set(6, 2, U.C(210, 210, 210));
                    Box(s, 2, 15, 12, 14, U.C(80, 80, 86)); s.Rect(4, 18, 8, 5, U.C(60, 40, 30)); s.Rect(4, 25, 8, 1, U.C(190, 190, 196));
                    break;
                case 9: // alfombra
                    // Three nested rectangles give a c0 border, a band of U.Sh(c0, 1.15f) and a c0
                    // center. Dots then run along row H / 2 every 4 pixels from x = 4 while x < W
                    // - 4, with a small ellipse at the center.
                    Box(s, 0, 0, W, H, c0); s.Rect(2, 2, W - 4, H - 4, U.Sh(c0, 1.15f));
                    s.Rect(3, 3, W - 6, H - 6, c0); for (int x = 4; x < W - 4; x += 4) s.Set(x, H / 2, U.C(240, 220, 120));
                    s.Ell(W / 2f, H / 2f, 3, 2, U.C(240, 220, 120));
                    break;
                case 32: // tapiz rojo con cintas doradas
                    // Stripes at x = 1 and x = W - 2 run the full height. The center pair of
                    // pixels at W / 2 - 1 and W / 2 repeats every 8 rows, starting at y = 4.
                    s.Rect(0, 0, W, H, U.C(160, 26, 36));
                    s.Rect(1, 0, 1, H, U.C(220, 180, 60)); s.Rect(W - 2, 0, 1, H, U.C(220, 180, 60));
                    for (int y = 4; y < H; y += 8) { s.Set(W / 2 - 1, y, U.C(220, 180, 60)); s.Set(W / 2, y, U.C(220, 180, 60)); }
                    break;
                case 10: // mostrador
                    { int dk = pal == 3 ? U.C(70, 66, 64) : pal == 2 ? U.C(240, 244, 246) : pal == 1 ? U.C(234, 232, 226) : woodL;
                    int rim = pal == 3 ? U.C(46, 42, 40) : pal == 2 ? U.C(160, 200, 220) : pal == 1 ? U.C(180, 24, 40) : wood;
                    // The top 7 rows are redrawn over the rim box in U.Sh(dk, 0.5f). Rows 1-5 then
                    // become dk, with a first row of factor 1.15.
                    Box(s, 0, 0, W, 16, rim); s.Rect(0, 0, W, 7, U.Sh(dk, 0.5f));
                    s.Rect(1, 1, W - 2, 5, dk); s.Rect(1, 1, W - 2, 1, U.Sh(dk, 1.15f));
                    // Seams every 8 pixels from x = 8; at W = 32 they fall at x = 8, 16 and 24.
                    for (int x = 8; x < W - 2; x += 8) s.Rect(x, 8, 1, 7, U.Sh(rim, 0.7f));
                    // Only for pal 1: 6x4 blocks every 16 pixels from x = 4, each with a line
                    // inside. W = 32 gives blocks at x = 4 and 20.
                    if (pal == 1) for (int x = 4; x < W - 2; x += 16) { s.Rect(x, 1, 6, 4, U.C(250, 250, 250)); s.Rect(x + 1, 2, 4, 1, U.C(170, 170, 170)); }
                    break; }
                case 11: // reloj de pared
                    // Fixed 32x32 design, whatever tw and th are.
                    Box(s, 0, 0, 32, 32, U.C(110, 114, 122));
                    s.Ell(16, 17, 13, 13, U.C(70, 72, 80));
                    s.Ell(16, 16, 12, 12, U.C(176, 182, 192));
                    s.Ell(16, 16, 8, 8, U.C(150, 156, 166));
                    s.Line(16, 9, 16, 23, U.C(90, 94, 102));   // minutero
                    s.Line(9, 16, 23, 16, U.C(90, 94, 102));   // hora
                    s.Ell(16, 16, 2.5f, 2.5f, U.C(220, 190, 80));
                    // Eight marks at 45-degree steps on radius 10 around (16, 16). The casts
                    // truncate toward zero, so i = 1 turns 7.07 into 7 and marks (23, 23), and i =
                    // 3 turns -7.07 into -7 and marks (9, 23).
                    for (int i = 0; i < 8; i++) { double a = i * Math.PI / 4; s.Set(16 + (int)(Math.Cos(a) * 10), 16 + (int)(Math.Sin(a) * 10), U.C(220, 224, 230)); }
                    break;
                case 12:
                    Box(s, 0, 0, 16, 32, U.C(60, 70, 90));
                    s.Rect(1, 1, 14, 5, U.C(200, 24, 40)); s.Rect(3, 3, 10, 1, U.C(255, 255, 255));
                    s.Rect(3, 8, 10, 7, U.C(80, 180, 220)); s.Rect(4, 9, 4, 1, U.C(200, 240, 255));
                    // A grid of single pixels 2 apart, at x = 4, 6, 8, 10 and y = 18, 20, 22, 24,
                    // giving 4x4 dots.
                    for (int y = 18; y < 25; y += 2) for (int x = 4; x < 12; x += 2) s.Set(x, y, U.C(200, 200, 206));
                    s.Rect(4, 27, 8, 1, ink);
                    break;
                case 13: case 24: // banco (24: color de paleta)
                    // Type 24 takes the palette color and type 13 takes wood; from here on both
                    // draw the same way. jc has no braces, so it lives in the scope shared by the
                    // whole switch and no other case can declare a jc.
                    int jc = t == 24 ? c0 : wood;
                    s.Rect(2, 12, 2, 4, U.Sh(jc, 0.5f)); s.Rect(W - 4, 12, 2, 4, U.Sh(jc, 0.5f));
                    Box(s, 0, 0, W, 6, U.Sh(jc, 0.85f)); Box(s, 0, 5, W, 8, jc);
                    // Seams every 8 pixels from x = 8 while x < W - 2.
                    for (int x = 8; x < W - 2; x += 8) s.Rect(x, 6, 1, 6, U.Sh(jc, 0.75f));
                    break;
                case 14: // reja
                    // Bars every 3 pixels at x = 1, 4, 7, 10 and 13, each 2 wide with a
                    // differently colored left column. The two rails at y = 2 and y = 12 are drawn
                    // afterwards, across them.
                    for (int x = 1; x < 16; x += 3) { s.Rect(x, 0, 2, 16, U.C(120, 124, 132)); s.Rect(x, 0, 1, 16, U.C(190, 194, 202)); }
                    s.Rect(0, 2, 16, 2, U.C(110, 114, 122)); s.Rect(0, 12, 16, 2, U.C(110, 114, 122));
                    break;
                case 15: // escritorio con papel y pantalla
                    // The screen is placed from the right edge at W - 10, so it stays in that
                    // corner at any width.
                    s.Rect(2, 12, 2, 4, U.Sh(wood, 0.5f)); s.Rect(W - 4, 12, 2, 4, U.Sh(wood, 0.5f));
                    Box(s, 0, 0, W, 13, U.Sh(wood, 0.85f));
                    s.Rect(4, 3, 7, 5, U.C(246, 244, 236)); s.Rect(5, 4, 5, 1, U.C(160, 160, 160)); s.Rect(5, 6, 4, 1, U.C(160, 160, 160));
                    s.Rect(W - 10, 2, 6, 4, ink); s.Rect(W - 9, 3, 4, 2, U.C(60, 120, 200));
                    break;
                case 16: // archivador
                    Box(s, 0, 0, 16, 32, U.C(150, 156, 164));
                    for (int y = 3; y < 30; y += 9) { Box(s, 2, y, 12, 8, U.C(170, 176, 184)); s.Rect(6, y + 3, 4, 1, U.C(90, 94, 100)); }
                    break;
                case 17:
                    Box(s, 0, 2, W, 12, U.Sh(wood, 0.7f));
                    // One unit per full 10 pixels of width: W / 10 is 3 at W = 32, placed at x =
                    // 3, 13 and 23.
                    for (int i = 0; i < W / 10; i++) { int bx = 3 + i * 10; s.Rect(bx, 5, 7, 2, U.C(40, 40, 46)); s.Rect(bx, 7, 2, 3, U.C(120, 80, 44)); s.Rect(bx + 5, 4, 2, 1, U.C(90, 92, 100)); }
                    break;
                case 18: // sillón
                    { int gold = U.C(222, 182, 60), red = U.C(170, 26, 40);
                    // Fixed 32x32 layout. The inner Rect and the band below both use red, and the
                    // seat Box is drawn after the back.
                    Box(s, 4, 0, 24, 22, gold); s.Rect(6, 2, 20, 18, red);
                    s.Rect(8, 4, 16, 1, U.Sh(red, 1.3f));
                    Box(s, 6, 18, 20, 10, gold); s.Rect(8, 19, 16, 7, red);
                    s.Rect(6, 28, 3, 4, gold); s.Rect(23, 28, 3, 4, gold);
                    s.Rect(14, 0, 4, 2, U.C(255, 230, 120)); s.Set(15, 0, U.C(220, 40, 60));
                    break; }
                case 19: // acuario
                    Box(s, 1, 9, 14, 7, U.C(140, 100, 64));
                    Box(s, 2, 1, 12, 10, U.C(170, 212, 232));
                    // The ellipse and its spot use c0, so each palette gives a different fill
                    // inside the tank.
                    s.Ell(8, 6, 3.5f, 2.5f, c0); s.Set(7, 5, U.Sh(c0, 1.5f)); s.Rect(3, 2, 1, 6, U.C(230, 246, 255));
                    break;
                case 20: // olla al fuego
                    // The stones and fire are drawn before the pot ellipses, so the pot is drawn
                    // over them wherever the shapes overlap.
                    s.Ell(3, 13, 2.5f, 2, U.C(130, 126, 120)); s.Ell(13, 13, 2.5f, 2, U.C(130, 126, 120));
                    s.Ell(8, 14.5f, 2.5f, 1.5f, U.C(130, 126, 120));
                    s.Rect(5, 12, 6, 2, U.C(255, 150, 40));
                    s.Set(7, 11, U.C(255, 230, 100)); s.Set(9, 12, U.C(255, 220, 80));
                    s.Ell(8, 8, 6, 4.5f, U.C(40, 40, 44)); s.Ell(8, 6, 5, 2, U.C(70, 70, 76));
                    s.Ell(8, 6, 3.5f, 1.2f, U.C(240, 236, 220));
                    s.Set(6, 2, U.C(220, 220, 220)); s.Set(9, 1, U.C(200, 200, 200));
                    break;
                case 21:
                    s.Rect(1, 2, 14, 29, U.C(212, 182, 112));
                    // Lines every 3 rows from y = 3 up to y = 30, then one colored column at each
                    // edge and a pale box at the top.
                    for (int y = 3; y < 31; y += 3) s.Rect(1, y, 14, 1, U.C(184, 150, 86));
                    s.Rect(1, 2, 1, 29, U.C(170, 40, 40)); s.Rect(14, 2, 1, 29, U.C(40, 120, 60));
                    Box(s, 2, 2, 12, 6, U.C(246, 244, 236));
                    break;
                case 22: case 26: // cesta (22) / cuadro de paisaje (26)
                    // Types 22 and 26 share this section. Type 26 draws its frame and scene and
                    // leaves through its own break, so everything below it draws only type 22.
                    if (t == 26)
                    {
                        Box(s, 2, 3, 12, 10, U.C(200, 160, 70));
                        s.Rect(3, 4, 10, 4, U.C(150, 200, 240));   // cielo
                        s.Rect(3, 8, 10, 4, U.C(90, 170, 80));
                        s.Rect(3, 9, 4, 1, U.C(120, 200, 100));
                        s.Set(10, 5, U.C(255, 230, 120)); s.Set(5, 7, U.C(70, 140, 60));
                        break;
                    }
                    s.Ell(8, 10, 6.5f, 5, U.C(190, 150, 90));
                    // Weave on the even rows 6..14. The start column alternates through (ey / 2) %
                    // 2, so row 6 starts at x = 3 and row 8 at x = 2, then every second pixel.
                    // Only pixels where Get returns nonzero are recolored, which keeps the pattern
                    // inside the ellipse drawn above.
                    for (int ey = 6; ey < 15; ey += 2) for (int ex = 2 + ey / 2 % 2; ex < 15; ex += 2) if (s.Get(ex, ey) != 0) s.Set(ex, ey, U.C(160, 120, 66));
                    s.Ell(8, 7, 5, 2, U.C(110, 80, 44));
                    // Two lines meet at (8, 1) above the rim ellipse.
                    s.Line(3, 7, 8, 1, U.C(150, 110, 60)); s.Line(8, 1, 13, 7, U.C(150, 110, 60));
                    break;
                case 23: // radio
                    Box(s, 2, 0, 12, 9, U.C(222, 216, 198));
                    s.Rect(4, 2, 8, 5, U.C(60, 120, 200)); s.Rect(5, 3, 3, 1, U.C(160, 200, 240));
                    s.Rect(7, 9, 2, 2, U.C(180, 176, 160)); Box(s, 2, 11, 12, 4, U.C(222, 216, 198));
                    break;
                case 25: // ventana
                    Box(s, 1, 2, 14, 11, U.C(236, 232, 220));
                    s.Rect(2, 3, 12, 9, U.C(140, 200, 240)); s.Rect(2, 3, 12, 3, U.C(176, 220, 250));
                    s.Rect(7, 3, 2, 9, U.C(236, 232, 220)); s.Rect(2, 7, 12, 1, U.C(236, 232, 220));
                    // The side strips in c0 are drawn last, over the frame edges at x 0-2 and
                    // 13-15.
                    s.Rect(0, 1, 3, 13, c0); s.Rect(13, 1, 3, 13, c0);
                    break;
                case 27: // reloj pequeño
                    s.Ell(8, 7, 6, 6, U.C(140, 92, 50));
                    s.Ell(8, 7, 4.6f, 4.6f, U.C(246, 244, 236));
                    s.Line(8, 7, 8, 3, ink); s.Line(8, 7, 11, 7, ink);
                    break;
                case 28: // bandera
                    s.Rect(1, 2, 14, 11, ink);
                    s.Rect(2, 3, 4, 9, U.C(250, 250, 250));
                    s.Rect(6, 3, 8, 5, U.C(252, 61, 50));
                    s.Rect(6, 8, 8, 4, U.C(0, 126, 58));
                    break;
                case 29: // cruz roja
                    Box(s, 2, 2, 12, 12, U.C(250, 250, 250));
                    s.Rect(6, 4, 4, 8, U.C(220, 30, 40)); s.Rect(4, 6, 8, 4, U.C(220, 30, 40));
                    break;
                case 30: // mapa
                    Box(s, 1, 1, 14, 13, U.C(200, 170, 110));
                    s.Rect(2, 2, 12, 11, U.C(80, 150, 210));
                    s.Ell(9, 7.5f, 2.6f, 5, U.C(90, 170, 80));
                    s.Set(10, 3, U.C(90, 170, 80)); s.Set(7, 11, U.C(90, 170, 80));
                    s.Set(9, 7, U.C(220, 40, 40));
                    break;
                case 34: // retrato
                    Box(s, 3, 1, 10, 13, U.C(236, 224, 190));
                    s.Ell(8, 5, 2.5f, 2.5f, U.C(110, 74, 50));
                    s.Rect(6, 8, 4, 2, U.C(214, 40, 44));
                    s.Rect(5, 11, 6, 1, ink);
                    break;
                case 36: // máquina de café
                    { int body = U.C(206, 202, 192), head = U.C(44, 44, 50), screen = pal == 5 ? U.C(40, 160, 90) : U.C(50, 100, 180);
                    s.Rect(2, 12, 2, 4, U.C(90, 90, 96)); s.Rect(W - 4, 12, 2, 4, U.C(90, 90, 96)); // patas
                    Box(s, 0, 3, W, 10, body);
                    Box(s, 10, 0, 12, 9, head);           // cabezal
                    s.Rect(11, 1, 10, 6, screen);         // pantalla
                    s.Rect(12, 2, 4, 1, U.C(200, 230, 255)); s.Rect(12, 4, 6, 1, U.C(160, 200, 240));
                    s.Rect(15, 9, 2, 1, U.C(60, 60, 66));
                    s.Rect(11, 10, 10, 2, U.C(230, 230, 226)); s.Rect(11, 11, 10, 1, U.C(180, 180, 176));
                    s.Rect(3, 6, 5, 4, U.C(250, 250, 246)); s.Rect(4, 7, 3, 1, U.C(160, 160, 160)); // taza
                    s.Ell(26, 8, 2, 2, pal == 5 ? U.C(230, 200, 40) : U.C(200, 60, 60));
                    s.Set(26, 7, U.C(90, 50, 30));
                    if (pal == 5) { s.Rect(23, 2, 4, 4, U.C(250, 230, 90)); s.Set(24, 3, U.C(120, 100, 30)); }
                    break; }
                case 37:
                    Box(s, 0, 0, 16, 32, U.C(60, 40, 36));
                    // Fixed 16x32 layout built from stacked rectangles.
                    s.Rect(2, 2, 12, 6, U.C(140, 30, 30)); s.Rect(4, 4, 8, 2, U.C(255, 220, 160));
                    s.Rect(3, 10, 10, 3, U.C(40, 200, 120)); s.Set(4, 11, U.C(200, 255, 220));
                    Box(s, 4, 16, 8, 10, U.C(30, 26, 24)); s.Rect(6, 22, 4, 3, U.C(240, 240, 236));
                    s.Rect(7, 18, 2, 3, U.C(120, 70, 40)); s.Rect(1, 28, 14, 2, U.C(100, 100, 106));
                    break;
                case 38:
                    s.Ell(8, 6, 5, 6, U.C(120, 190, 240));
                    s.Rect(5, 3, 2, 5, U.C(190, 230, 255));
                    Box(s, 2, 11, 12, 21, U.C(236, 238, 240));
                    s.Rect(5, 15, 2, 2, U.C(40, 120, 220)); s.Rect(9, 15, 2, 2, U.C(220, 50, 50));
                    s.Rect(4, 20, 8, 1, U.C(160, 160, 166));
                    break;
                case 39: // pizarra blanca con trazos
                    Box(s, 0, 1, W, 13, U.C(180, 184, 190));
                    s.Rect(2, 3, W - 4, 9, U.C(248, 248, 246));
                    // Stroke coordinates reach x = 28, so they need a W of at least 29, that is
                    // two tiles wide.
                    s.Line(4, 5, 10, 5, U.C(40, 80, 200)); s.Line(4, 8, 13, 8, U.C(40, 80, 200)); s.Line(15, 4, 20, 10, U.C(220, 40, 40));
                    s.Line(20, 4, 15, 10, U.C(220, 40, 40));
                    s.Line(23, 6, 28, 6, U.C(30, 150, 70)); s.Line(23, 8, 28, 8, U.C(30, 150, 70));
                    break;
                case 40:
                    Box(s, 1, 5, 14, 10, U.C(220, 220, 214));
                    s.Rect(3, 6, 10, 2, U.C(60, 60, 66)); s.Rect(4, 1, 8, 6, U.C(252, 252, 250));
                    s.Set(12, 11, U.C(60, 200, 90));
                    break;
                case 41:
                    s.Rect(2, 12, 2, 4, U.C(80, 60, 40)); s.Rect(W - 4, 12, 2, 4, U.C(80, 60, 40));
                    Box(s, 0, 0, W, 13, U.C(120, 80, 48));
                    // A line at W / 2 splits the inner area. Four posts at x = 6, 13, 20 and 27
                    // run the full top height, each with two 3x2 blocks that alternate between two
                    // colors by i % 2.
                    s.Rect(2, 2, W - 4, 9, U.C(60, 150, 70)); s.Rect(W / 2, 2, 1, 9, U.C(230, 240, 230));
                    for (int i = 0; i < 4; i++) { int fx = 6 + i * 7; s.Rect(fx, 0, 1, 13, U.C(190, 190, 196));
                        int fc = i % 2 == 0 ? U.C(220, 40, 40) : U.C(40, 80, 220);
                        s.Rect(fx - 1, 4, 3, 2, fc); s.Rect(fx - 1, 8, 3, 2, fc); }
                    s.Set(W / 2 + 2, 6, U.C(255, 255, 255));
                    break;
                case 42: // estante con frascos
                    Box(s, 0, 0, W, H, U.C(60, 36, 28)); s.Rect(2, 2, W - 4, H - 4, U.C(150, 170, 180));
                    for (int y = 10; y < H - 2; y += 10) s.Rect(2, y, W - 4, 2, U.C(110, 70, 44));
                    for (int i = 0; i < 3; i++) for (int px = 3; px < W - 4; px += 3)
                        { int fc = new int[]{U.C(40, 120, 50), U.C(120, 70, 30), U.C(230, 230, 220), U.C(160, 40, 40), U.C(220, 170, 50)}[rnd.Next(5)];
                        int py = 3 + i * 10; s.Rect(px, py + 2, 2, 5, fc); s.Set(px, py + 1, U.Sh(fc, 0.7f)); s.Set(px, py + 3, U.Sh(fc, 1.4f)); }
                    break;
                case 43: // mosaico de colores
                    // Tiles are 8x8, and H / 8 and W / 8 drop any partial tile, so a 16x16 sprite
                    // gets a 2x2 grid.
                    for (int ty = 0; ty < H / 8; ty++) for (int tx = 0; tx < W / 8; tx++)
                        { int cc = new int[]{U.C(230, 40, 140), U.C(40, 200, 240), U.C(250, 220, 40), U.C(120, 60, 230), U.C(40, 220, 110)}[(tx + ty * 2 + pal) % 5];
                        // la mitad mas oscuro
                        if ((tx + ty + pal) % 2 == 0) cc = U.Sh(cc, 0.45f);
                        // Each tile gets an 8x8 square of U.Sh(cc, 0.6f), a 6x6 block of cc and
                        // one pixel at offset (2, 2). The index (tx + ty * 2 + pal) % 5 moves one
                        // color per column and two per row. With tx = 1, ty = 0 and pal = 0 it
                        // picks the second color, and the odd sum 1 skips the 0.45 shade.
                        s.Rect(tx * 8, ty * 8, 8, 8, U.Sh(cc, 0.6f));
                        s.Rect(tx * 8 + 1, ty * 8 + 1, 6, 6, cc);
                        s.Set(tx * 8 + 2, ty * 8 + 2, U.Sh(cc, 1.5f)); }
                    break;
                case 44: // altavoz
                    Box(s, 0, 0, 16, 32, U.C(30, 30, 34));
                    s.Ell(8, 9, 5, 5, U.C(70, 70, 76)); s.Ell(8, 9, 2, 2, U.C(20, 20, 22));
                    s.Ell(8, 23, 4, 4, U.C(70, 70, 76)); s.Ell(8, 23, 1.5f, 1.5f, U.C(20, 20, 22));
                    s.Set(13, 2, U.C(60, 240, 100));
                    break;
                case 45: // mesa de juego
                    s.Rect(2, 12, 2, 4, U.C(80, 50, 30)); s.Rect(W - 4, 12, 2, 4, U.C(80, 50, 30));
                    // The marker pixels use W - 3 and W / 2, so they follow the width. The six
                    // colored pixels use fixed x = 20..22 and need a W of at least 23.
                    Box(s, 0, 0, W, 13, U.C(120, 70, 40)); s.Rect(2, 2, W - 4, 9, U.C(30, 120, 70));
                    s.Set(2, 2, U.C(10, 10, 10)); s.Set(W - 3, 2, U.C(10, 10, 10));     // esquinas oscuras
                    s.Set(2, 10, U.C(10, 10, 10)); s.Set(W - 3, 10, U.C(10, 10, 10));
                    s.Set(W / 2, 2, U.C(10, 10, 10)); s.Set(W / 2, 10, U.C(10, 10, 10)); // marcas al centro
                    s.Set(8, 6, U.C(250, 250, 250));                                    // brillo
                    var cubeCols = new int[]{ U.C(230,200,30), U.C(200,30,30), U.C(30,60,200), U.C(240,120,30), U.C(20,20,20), U.C(120,30,160) };
                    // Array.IndexOf returns each color's position, which works because the six
                    // colors all differ. Position p lands at (20 + p % 3, 4 + p), so p = 4 goes to
                    // (21, 8).
                    foreach (int cc in cubeCols) s.Set(20 + (Array.IndexOf(cubeCols, cc)) % 3, 4 + Array.IndexOf(cubeCols, cc), cc); // diagonal de cubos
                    break;
                case 46: // equipo con dos luces
                    { Box(s, 0, 2, W, 12, U.C(36, 36, 40));
                    s.Ell(8,8,4.5f,4.5f, U.C(70,70,76)); s.Ell(8,8,1.2f,1.2f, U.C(220,40,40));   // luz roja
                    s.Ell(24,8,4.5f,4.5f, U.C(70,70,76)); s.Ell(24,8,1.2f,1.2f, U.C(40,180,240)); // luz azul
                    // Four pixels alternate between x = 15 and 16 at y = 5, 7, 9 and 11, with one
                    // color for even i and another for odd i.
                    for(int i=0;i<4;i++) s.Set(15+i%2,5+i*2, i%2==0?U.C(60,240,100):U.C(250,200,40)); }
                    break;
                case 47: // panel negro con luces
                    { Box(s, 0, 1, W, 14, U.C(24,24,28));   // fondo negro
                    s.Rect(2, 3, W-4, 2, U.C(250,200,40));  // linea amarilla arriba
                    // Dots every 2 pixels from x = 3 on rows 7, 9 and 11. Each dot is drawn only
                    // when rnd.Next(4) != 0 (chance 3 in 4), and the middle row (k == 1) has its
                    // own color.
                    for(int k=0;k<3;k++) for(int i=3;i<W-4;i+=2) if(rnd.Next(4)!=0) s.Set(i,7+k*2, k==1?U.C(80,220,110):U.C(250,200,40)); }
                    break;
                case 49: // coche centrado
                    { Sprite bdy = Art.Car[1][pal % Art.Car[1].Length][0];
                    // Centering uses integer halves. A body larger than the canvas gives negative
                    // offsets, and the bounds check on sx and sy then drops every pixel that falls
                    // outside.
                    int bx = (W - bdy.W) / 2, by = (H - bdy.H) / 2;
                    // Entries equal to 0 are skipped and leave the canvas pixel as it was.
                    for(int y=0;y<bdy.H;y++) for(int x=0;x<bdy.W;x++){ int ci=bdy.P[y*bdy.W+x]; if(ci==0)continue;
                        int sx=x+bx, sy=y+by; if(sx>=0 && sy>=0 && sx<W && sy<H) s.Set(sx,sy,ci);
                    } }
                    break;
                case 50:
                    Box(s, 0, 2, W, H - 2, U.C(200, 190, 170));       // marco
                    s.Rect(1, 2, W - 2, 5, U.C(250, 250, 246));       // tablero
                    s.Rect(1, 6, W - 2, 1, U.C(220, 190, 60));        // franja oro
                    // Three marks spread across the width: fx = 5 + i * (W - 10) / 2, with the
                    // product taken before the division, so W = 32 gives 5, 16 and 27.
                    for (int i = 0; i < 3; i++) { int fx = 5 + i * (W - 10) / 2;
                      s.Rect(fx, 0, 1, 3, U.C(250, 248, 230)); s.Set(fx, 0, U.C(255, 200, 60)); }
                    s.Rect(W / 2 - 2, 8, 4, 4, U.C(220, 190, 60));
                    break;
                case 51: // cruz de madera
                    s.Rect(6, 0, 4, 16, U.C(120, 76, 40)); s.Rect(2, 4, 12, 4, U.C(120, 76, 40));
                    s.Rect(7, 0, 1, 16, U.C(160, 110, 64)); s.Rect(2, 5, 12, 1, U.C(160, 110, 64));
                    break;
                case 52:
                    { int[] rc = { U.C(200, 40, 50), U.C(40, 90, 200), U.C(240, 200, 50), U.C(50, 160, 80), U.C(160, 60, 170) };
                    Box(s, 3, 1, 10, 14, U.C(60, 60, 70));
                    // The dot color index (x + y + pal) % 5 changes along diagonals. x = 4, y = 2
                    // and pal = 0 give 6 % 5 = 1, the second entry of rc, and pal rotates the
                    // whole pattern.
                    for (int y = 2; y < 14; y += 3) for (int x = 4; x < 12; x += 3) s.Rect(x, y, 2, 2, rc[(x + y + pal) % rc.Length]); // puntos
                    s.Ell(8, 2, 4, 2, U.C(60, 60, 70)); }
                    break;
                case 53:
                    { int body = U.C(150, 154, 162);
                    Box(s, 0, 0, W, H, body);
                    // Every coordinate here is written in W and H, so the design stretches with
                    // the size. The middle line sits at W / 2 - 1 and the two side lines at x = 5
                    // and W / 2 + 2.
                    s.Rect(3, 6, W - 6, H - 6, U.C(186, 192, 200)); s.Rect(3, 6, W - 6, 1, U.C(220, 226, 232));
                    s.Rect(W / 2 - 1, 6, 2, H - 6, U.C(96, 100, 108)); // linea del medio
                    s.Rect(5, 8, 1, H - 10, U.C(214, 220, 228)); s.Rect(W / 2 + 2, 8, 1, H - 10, U.C(214, 220, 228));
                    s.Rect(W / 2 - 5, 1, 10, 4, U.C(20, 20, 24));  // visor
                    s.Set(W / 2 - 3, 2, U.C(255, 90, 60)); s.Set(W / 2 - 2, 3, U.C(255, 90, 60));
                    s.Set(W / 2 + 2, 2, U.C(90, 255, 130)); s.Set(W / 2 + 1, 3, U.C(90, 255, 130));
                    s.Rect(W - 3, H / 2, 2, 4, U.C(60, 64, 70)); s.Set(W - 2, H / 2 + 1, U.C(255, 220, 90)); } // boton
                    break;
                case 55:
                    { int bezel = U.C(30,30,36);
                    s.Rect(2,13,2,3,U.C(20,20,24)); s.Rect(W-4,13,2,3,U.C(20,20,24));   // patitas
                    Box(s, 0, 4, W, 10, U.C(40,40,48));
                    // Row 12 cycles three colors in 4-pixel bands through i / 4 % 3: pixels 1-3
                    // take the first, 4-7 the second, 8-11 the third, and the cycle then repeats.
                    for(int i=1;i<W-1;i++) s.Set(i,12, i/4%3==0?U.C(255,40,160):i/4%3==1?U.C(60,200,255):U.C(140,70,255));
                    Box(s, 2, 0, 12, 8, bezel);
                    s.Rect(3,1,10,3,U.C(70,150,240)); s.Rect(3,4,10,2,U.C(70,170,80));
                    s.Rect(6,2,2,2,U.C(250,220,60)); s.Set(10,3,U.C(240,60,60));
                    Box(s, 14, 0, 12, 8, bezel);
                    s.Rect(15,1,10,5,U.C(40,20,70)); s.Rect(16,2,3,1,U.C(255,70,170)); s.Rect(16,4,6,1,U.C(90,220,255)); s.Rect(20,2,4,1,U.C(140,255,120));
                    s.Rect(7,8,2,1,bezel); s.Rect(19,8,2,1,bezel);
                    Box(s, 26, 0, 6, 12, U.C(22,22,26));
                    s.Rect(27,1,4,10,U.C(50,40,70));
                    s.Set(28,3,U.C(255,60,170)); s.Set(29,3,U.C(255,60,170));
                    s.Set(28,6,U.C(60,210,255)); s.Set(29,6,U.C(60,210,255));
                    s.Set(28,9,U.C(120,255,120)); s.Set(29,9,U.C(120,255,120));
                    // Pixels x = 6..17 on row 9 are overwritten with PAL[i % PAL.Length], so
                    // neighboring pixels step through the palette.
                    s.Rect(5,9,14,2,U.C(22,22,26)); for(int i=6;i<18;i++) s.Set(i,9,PAL[i%PAL.Length]);
                    s.Rect(21,9,2,2,U.C(22,22,26)); s.Set(21,9,U.C(60,210,255)); break; }
                case 56:
                    { int body = U.C(28,28,32), red = U.C(210,30,50);
                    s.Rect(7,13,2,1,U.C(80,80,86));
                    s.Set(3,15,body); s.Set(8,15,body); s.Set(12,15,body); s.Rect(4,14,8,1,U.C(60,60,66));
                    Box(s, 3, 0, 10, 8, body);
                    s.Rect(5,1,1,6,red); s.Rect(10,1,1,6,red);
                    s.Rect(6,1,4,2,U.C(60,60,66));
                    Box(s, 2, 7, 12, 6, body);
                    s.Rect(6,8,4,4,red);
                    s.Rect(1,7,2,5,U.C(50,50,56)); s.Rect(13,7,2,5,U.C(50,50,56)); }
                    break;
                case 57: // lampara de pie
                    // The stand depends on H. The base sits at H - 3 and the tube covers H - 11
                    // rows from y = 9, so a taller sprite only lengthens the tube.
                    s.Ell(8,H-3,4.5f,1.8f,U.C(40,40,46));  // base
                    s.Rect(7,9,2,H-11,U.C(70,70,78)); s.Rect(7,9,1,H-11,U.C(120,120,130)); // tubo
                    Box(s, 2, 0, 12, 10, U.C(240,214,150)); // pantalla
                    s.Rect(3,1,10,2,U.C(255,240,200));     // brillo
                    s.Rect(4,8,8,1,U.C(255,230,120));      // luz
                    break;
                case 58: // cartel de pared "GASY"
                    { int fr = U.C(255,70,180), tx = U.C(90,230,255);
                    s.Rect(1,2,W-2,12,U.C(26,22,36));  // tablero oscuro
                    s.Rect(1,2,W-2,1,fr); s.Rect(1,13,W-2,1,fr); s.Rect(1,2,1,12,fr); s.Rect(W-2,2,1,12,fr);
                    // The text is 4 glyphs of 3 pixels plus 3 one-pixel gaps, 15 pixels in all.
                    // left centers it with integer division, so W = 32 gives (32 - 15) / 2 = 8.
                    string gy="GASY"; int left=(W-(gy.Length*4-1))/2;   // 1px de hueco
                    // Each glyph is 15 characters read row by row. Character pi goes to column pi
                    // % 3 and row 5 + pi / 3, glyphs are 4 pixels apart, and only '#' characters
                    // are drawn.
                    for(int i=0;i<gy.Length;i++){ string glf=Glyph(gy[i]);
                        for(int pi=0;pi<15;pi++) if(glf[pi]=='#') s.Set(left+i*4+pi%3, 5+pi/3, tx); } } // glifo 3x5
                    break;
                case 54:
                    {
                        // colores que rotan con la paleta
                        int[] cols = { U.C(255,121,0), U.C(196,34,44), U.C(40,90,190), U.C(40,150,90), U.C(140,60,170), U.C(60,64,72) };
                        // pal wraps over the six entries. With pal 0 the first entry is used only
                        // for the square inside the dark box.
                        int chosenClr = cols[pal % cols.Length];
                        // pal==0: caja negra con recuadro de color; el resto, caja del color elegido
                        Box(s, 0, 3, W, H - 5, pal == 0 ? U.C(20, 20, 22) : chosenClr);                // caja principal
                        if (pal == 0) {
                            s.Rect(3, 5, 8, 8, chosenClr);
                            s.Rect(4, 11, 6, 1, U.C(255, 255, 255));
                            s.Rect(13, 7, W - 16, 2, U.C(240, 240, 240));
                        } else {
                            s.Rect(3, 6, W - 6, 2, U.C(255, 255, 255));
                            // The second bar spans two thirds of the inner width, (W - 6) * 2 / 3,
                            // multiplied before dividing, so W = 32 gives 17.
                            s.Rect(3, 9, (W - 6) * 2 / 3, 2, U.C(235, 235, 235));
                        }
                        break;
                    }
                case 48: // cesta de pan
                    Box(s, 1, 3, 14, 12, U.C(130, 80, 40));
                    s.Rect(2, 4, 12, 4, U.C(170, 110, 60)); s.Rect(2, 4, 12, 1, U.C(200, 140, 80));
                    s.Rect(1, 8, 14, 1, U.C(80, 50, 26));
                    s.Rect(3, 3, 1, 12, U.C(190, 170, 90)); s.Rect(12, 3, 1, 12, U.C(190, 170, 90));
                    s.Rect(7, 8, 2, 3, U.C(230, 200, 80)); s.Set(7, 10, U.C(60, 40, 20));
                    break;
                case 33: // pancarta entre dos palos
                    // pole and foot are declared without braces, in the scope shared by the whole
                    // switch.
                    int pole = U.C(214, 176, 70), foot = U.C(150, 120, 50);
                    s.Rect(2, 4, 2, 11, pole); s.Rect(12, 4, 2, 11, pole);   // dos palos
                    s.Ell(3, 4, 1.8f, 1.8f, U.C(240, 210, 110)); s.Ell(13, 4, 1.8f, 1.8f, U.C(240, 210, 110)); // extremos
                    s.Rect(1, 14, 4, 2, foot); s.Rect(11, 14, 4, 2, foot); // pies
                    // The banner follows half a sine wave: yy = 6 + (int)(sin((i - 3) / 10 * pi) *
                    // 3). i = 3 gives 6, i = 8 gives sin(pi / 2) = 1 and so 9, and i = 12 gives
                    // about 0.31 * 3, truncated to 0, so 6. A second pixel sits under each one.
                    for (int i = 3; i < 13; i++)                             // la banderita roja al medio
                    { int yy = 6 + (int)(Math.Sin((i - 3) / 10.0 * Math.PI) * 3); s.Set(i, yy, U.C(190, 30, 40)); s.Set(i, yy + 1, U.C(140, 20, 30)); }
                    break;
            }
            return s;
        }

        // ----- suelos 16x16 por estilo y variante -----
        public static Sprite Floor(int style, int v)
        {
            // Floors share the dictionary with the object sprites. The key is a fixed constant
            // ORed with style * 8 + v, and * and + bind tighter than |, so style 1 with v 2 puts
            // 10 in the low bits.
            long k = 4290672328704L | style * 8 + v; Sprite s;
            if (cache.TryGetValue(k, out s)) return s;
            // Seeded from style * 50 + v, so each variant's random specks come out the same
            // whenever the tile is rebuilt.
            s = new Sprite(16, 16); Random rnd = new Random(style * 50 + v);
            switch (style)
            {
                case 0: // 0 damero crema
                    for (int y = 0; y < 16; y++) for (int x = 0; x < 16; x++)
                        { bool d = ((x + y) >> 2 & 1) == ((x - y + 16) >> 2 & 1);
                          s.Set(x, y, d ? U.C(228, 224, 212) : U.C(204, 198, 186)); }
                    break;
                case 1: // 1 tarima madera
                    for (int y = 0; y < 16; y++) for (int x = 0; x < 16; x++)
                        { int c = U.C(178, 124, 78);
                          // Rows with y % 4 == 3 are plank seams. Each 4-row plank has one joint
                          // where (x + y / 4 * 5 + v * 3) % 16 == 0: with v = 0 the first plank's
                          // joint is at x = 0 and the second's at x = 11, and each variant shifts
                          // them by 3. Other pixels take the grain color with chance 1 in 9.
                          if (y % 4 == 3) c = U.C(130, 86, 50);
                          else if ((x + y / 4 * 5 + v * 3) % 16 == 0) c = U.C(140, 94, 56);
                          else if (rnd.Next(9) == 0) c = U.C(166, 114, 70);
                          s.Set(x, y, c); }
                    break;
                case 2: // 2 azulejo claro
                    for (int y = 0; y < 16; y++) for (int x = 0; x < 16; x++)
                        s.Set(x, y, x == 0 || y == 0 ? U.C(200, 198, 194) : U.C(238, 236, 232));
                    // Two streaks, each of 7 pixels going down one row per step and right half a
                    // column: offsets (0,0), (0,1), (1,2), (1,3) and so on to (3,6).
                    for (int n = 0; n < 2; n++)
                    { int sx = rnd.Next(14), sy = rnd.Next(8);
                      for (int i = 0; i < 7; i++) s.Set(sx + i / 2, sy + i, U.C(210, 208, 206)); }
                    break;
                case 3: // 3 baldosa arena
                    for (int y = 0; y < 16; y++) for (int x = 0; x < 16; x++)
                        s.Set(x, y, (x / 2 + y / 2) % 2 == 0 ? U.C(214, 186, 120) : U.C(194, 164, 100));
                    break;
                case 6: // 6 pizarra azul
                    for (int y = 0; y < 16; y++) for (int x = 0; x < 16; x++)
                        { int c = U.C(94, 108, 134);
                          // The second color falls on the slanted lines where (x + y * 3) % 7 ==
                          // 0; elsewhere a third color appears with chance 1 in 8.
                          if ((x + y * 3) % 7 == 0) c = U.C(104, 120, 148);
                          else if (rnd.Next(8) == 0) c = U.C(86, 98, 122);
                          s.Set(x, y, c); }
                    break;
                case 8: // 8 parquet oscuro
                    for (int y = 0; y < 16; y++) for (int x = 0; x < 16; x++)
                        { int c = U.C(108, 74, 52);
                          // Same plank scheme as style 1, with joints shifted 6 per plank and 5
                          // per variant. The second random draw happens only when the first
                          // misses, so the third color has chance 1/8 and the fourth (7/8) x
                          // (1/11).
                          if (y % 4 == 3) c = U.C(70, 46, 32);
                          else if ((x + y / 4 * 6 + v * 5) % 16 == 0) c = U.C(78, 52, 36);
                          else if (rnd.Next(8) == 0) c = U.C(120, 84, 60);
                          else if (rnd.Next(11) == 0) c = U.C(98, 66, 46);
                          s.Set(x, y, c); }
                    break;
                case 4: // 4 cuadricula hospital
                    for (int y = 0; y < 16; y++) for (int x = 0; x < 16; x++)
                        s.Set(x, y, x % 8 == 0 || y % 8 == 0 ? U.C(196, 212, 218) : U.C(228, 238, 242));
                    break;
                default: // loseta terrosa
                    // Every style without its own case, 5 and 7 included, gets this pattern. Seams
                    // run along rows 0 and 8. The vertical joint is at x = 0 in the top half and
                    // at x = 8 in the bottom half, because y / 8 * 8 adds 8 there.
                    for (int y = 0; y < 16; y++) for (int x = 0; x < 16; x++)
                        { int c = U.C(172, 160, 146);
                          if (y % 8 == 0 || (x + y / 8 * 8) % 16 == 0) c = U.C(136, 126, 114);
                          else if (rnd.Next(7) == 0) c = U.C(160, 148, 134);
                          s.Set(x, y, c); }
                    break;
            }
            // Stored only after drawing, so later calls with the same style and variant return
            // this instance.
            cache[k] = s; return s;
        }

        // tapa de muro y cara frontal de muro (16x16)
        public static Sprite WallTop(int c) { long k = (4286377361408L) | (uint)c; Sprite s; if (cache.TryGetValue(k, out s)) return s;
            // The key is a fixed constant ORed with the color. The (uint) cast makes the color
            // zero-extend to long, so its top bit cannot spread into the upper 32 bits of the key.
            // The top is U.Sh(c, 0.38f) throughout, with a three-row bottom band of factor 0.6
            // whose last row uses 0.8.
            s = new Sprite(16, 16); int dk = U.Sh(c, 0.38f);
            s.Rect(0, 0, 16, 16, dk); s.Rect(0, 13, 16, 3, U.Sh(c, 0.6f)); s.Rect(0, 15, 16, 1, U.Sh(c, 0.8f));
            cache[k] = s; return s; }
        /// <summary>
        /// Keyed like WallTop but with its own constant. The face is c, with lines every 4 pixels
        /// over rows 2-12 and a two-row top band of factor 1.12. The three-row bottom band uses
        /// fixed colors that do not depend on c.
        /// </summary>
        public static Sprite WallFace(int c) { long k = (4282082394112L) | (uint)c; Sprite s; if (cache.TryGetValue(k, out s)) return s;
            s = new Sprite(16, 16); s.Rect(0, 0, 16, 16, c);
            for (int x = 0; x < 16; x += 4) s.Rect(x, 2, 1, 11, U.Sh(c, 0.92f));
            s.Rect(0, 0, 16, 2, U.Sh(c, 1.12f)); s.Rect(0, 13, 16, 3, U.C(110, 70, 40)); s.Rect(0, 13, 16, 1, U.C(150, 100, 60));
            cache[k] = s; return s; }
        // puerta de madera 16x16 con tirador
        public static Sprite Door() { long k = (4273492459520L); Sprite s; if (cache.TryGetValue(k, out s)) return s;
            // Takes no arguments, so one fixed key holds the single door sprite after the first
            // call.
            s = new Sprite(16, 16); s.Rect(1,0,14,16,U.C(70,50,36)); s.Rect(2,1,12,15,U.C(150,100,60));
            s.Rect(2,1,12,1,U.C(186,132,84));
            s.Rect(4,3,8,5,U.C(130,86,50)); s.Rect(4,10,8,5,U.C(130,86,50));
            s.Set(11,9,U.C(240,210,100)); s.Set(11,10,U.C(200,170,70));
            cache[k] = s; return s; }
        // felpudo de bienvenida
        public static Sprite Mat() {
            // One fixed key, as with Door. Stripes every 2 pixels at x = 3..11 over rows 4-11 sit
            // inside a Box with a one-pixel rim.
            long k = (4277787426816L);
            Sprite s; if (cache.TryGetValue(k, out s)) return s;
            s = new Sprite(16, 16);
            Box(s,1,2,14,12,U.C(150,60,50));
            for (int x=3; x<13; x+=2) s.Rect(x,4,1,8,U.C(120,44,36));   // rayas de tejido
            cache[k] = s; return s; }

        /// <summary>
        /// Glyph table, built on the first Glyph call and reused for the life of the program.
        /// </summary>
        static Dictionary<char, string> G;
        // glifos 3x5 (letras, cifras, " " y "-"); los desconocidos salen en blanco
        public static string Glyph(char ch)
        {
            // The null check builds the table only once, on the first Glyph call.
            if (G == null) {
            G = new Dictionary<char, string>();
            // Each entry reads as the character, a colon, then five rows separated by '|'. row[0]
            // is the key, Substring(2) drops the key and colon, and removing '|' leaves 15
            // characters, three per row from top to bottom.
            foreach (string row in new string[]{
            "A:.#.|#.#|###|#.#|#.#","B:##.|#.#|##.|#.#|##.","C:.##|#..|#..|#..|.##","D:##.|#.#|#.#|#.#|##.",
            "E:###|#..|##.|#..|###","F:###|#..|##.|#..|#..","G:.##|#..|#.#|#.#|.##","H:#.#|#.#|###|#.#|#.#",
            "I:###|.#.|.#.|.#.|###","J:..#|..#|..#|#.#|.#.","K:#.#|#.#|##.|#.#|#.#","L:#..|#..|#..|#..|###",
            "M:#.#|###|###|#.#|#.#","N:##.|#.#|#.#|#.#|#.#","O:.#.|#.#|#.#|#.#|.#.","P:##.|#.#|##.|#..|#..",
            "Q:.#.|#.#|#.#|##.|.##","R:##.|#.#|##.|#.#|#.#","S:.##|#..|.#.|..#|##.","T:###|.#.|.#.|.#.|.#.",
            "U:#.#|#.#|#.#|#.#|###","V:#.#|#.#|#.#|#.#|.#.","W:#.#|#.#|###|###|#.#","X:#.#|#.#|.#.|#.#|#.#",
            "Y:#.#|#.#|.#.|.#.|.#.","Z:###|..#|.#.|#..|###","-:...|...|###|...|...",
            " :...|...|...|...|...", "0:###|#.#|#.#|#.#|###","1:.#.|##.|.#.|.#.|###","2:##.|..#|.#.|#..|###",
            "3:##.|..#|.#.|..#|##.","4:#.#|#.#|###|..#|..#","5:###|#..|##.|..#|##.","6:.##|#..|###|#.#|###",
            "7:###|..#|.#.|.#.|.#.","8:###|#.#|###|#.#|###","9:###|#.#|###|..#|##."})
                G[row[0]] = row.Substring(2).Replace("|", "");
            }
            // ch is upper-cased before the lookup, so 'g' and 'G' share a glyph. A character not
            // in the table returns 15 dots, which case 58 draws as nothing.
            string g; return G.TryGetValue(char.ToUpper(ch), out g) ? g : "...............";
        }
    }
}
