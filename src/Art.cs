/*
 * Generates every game sprite in code instead of loading image files, covering ground tiles,
 * roofs, house fronts, stalls, trees, people, animals, weapons, vehicles and a few landmark
 * buildings. Build must run once first, because it fills the public static arrays the rest of the
 * program reads. Each Random it uses has a fixed seed, so the art is identical on every run. Most
 * makers paint into a Sprite with Speck, Rect, Set and ellipse calls, then return Outline(OUT);
 * vehicles are drawn once and pre-rotated into 64 headings. SetPlayer later rebuilds only the
 * player's person and motorbike entries from an appearance array cleaned by FixApp, and a few
 * single sprites are built lazily on first request and cached in private fields.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;

namespace GasyCity
{
    /// <summary>
    /// All members are static, and the public arrays stay null until Build has run, so indexing
    /// them earlier throws.
    /// </summary>
    internal static class Art
    {
        /// <summary>
        /// Skin palette indexed by appearance slot 0; AppMax[0] = 8 matches its eight entries, and
        /// SkinN holds the label for each entry at the same index.
        /// </summary>
        public static readonly int[] SkinP = { U.C(84, 54, 38), U.C(98, 64, 44), U.C(118, 78, 52), U.C(146, 102, 70),
            U.C(170, 124, 88), U.C(200, 158, 120), U.C(232, 190, 160), U.C(248, 218, 196) };
        public static readonly string[] SkinN = { "Tres foncee", "Foncee", "Brune", "Metisse", "Caramel", "Claire", "Rosee", "Tres claire" };
        /// <summary>
        /// Labels for slot 1, the head style passed to MakePerson as hatStyle: 0 draws hair only,
        /// while 1 and 2 add the two hat shapes. AppMax[1] = 3 matches.
        /// </summary>
        public static readonly string[] HatN = { "Cheveux", "Chapeau", "Casquette" };
        /// <summary>
        /// Hair palette indexed by slot 2, with AppMax[2] = 6 matching its six entries.
        /// </summary>
        public static readonly int[] HairP = { U.C(26, 20, 18), U.C(60, 40, 26), U.C(96, 62, 34), U.C(150, 70, 30),
            U.C(214, 178, 90), U.C(200, 200, 204) };
        public static readonly string[] HairN = { "Noirs", "Bruns fonces", "Chatains", "Roux", "Blonds", "Gris" };
        /// <summary>
        /// Cloth palette shared by slots 3 and 4; both have AppMax 13, one per entry.
        /// </summary>
        public static readonly int[] ClothP = { U.C(214, 40, 44), U.C(30, 30, 34), U.C(240, 240, 236), U.C(60, 120, 210),
            U.C(240, 200, 60), U.C(60, 170, 90), U.C(230, 120, 40), U.C(140, 80, 170), U.C(60, 190, 190),
            U.C(200, 90, 140), U.C(222, 200, 140), U.C(110, 110, 120), U.C(232, 186, 40) };
        public static readonly string[] ClothN = { "Rouge", "Noir", "Blanc", "Bleu", "Jaune", "Vert", "Orange", "Violet", "Turquoise", "Rose", "Paille", "Gris", "Or (Premium)" };
        /// <summary>
        /// Trouser palette for slot 6, with AppMax[6] = 10 matching its ten entries.
        /// </summary>
        public static readonly int[] PantP = { U.C(46, 66, 120), U.C(60, 56, 50), U.C(120, 100, 70), U.C(40, 40, 44),
            U.C(90, 110, 80), U.C(220, 80, 110), U.C(80, 120, 220), U.C(240, 170, 50), U.C(170, 60, 140), U.C(236, 236, 230) };
        public static readonly string[] PantN = { "Jean", "Brun", "Beige", "Noir", "Kaki", "Rose", "Bleu vif", "Jaune", "Prune", "Blanc" };
        /// <summary>
        /// Exclusive upper bound for each of the eight appearance slots, read by FixApp. Slot 0 is
        /// skin, 1 head style, 2 hair, 3 and 4 cloth colours, 6 trousers, and 5 and 7 are on/off
        /// flags with bound 2. Each other bound equals the length of the palette or label array
        /// that its slot indexes.
        /// </summary>
        public static readonly int[] AppMax = { 8, 3, 6, 13, 13, 2, 10, 2 };
        /// <summary>
        /// Fallback value for each slot, used whenever a supplied value is missing or out of range;
        /// every entry is below its matching AppMax.
        /// </summary>
        public static readonly int[] AppDefault = { 2, 2, 0, 1, 0, 0, 0, 0 };
        /// <summary>
        /// Index of the last of the 13 ClothP/ClothN entries.
        /// </summary>
        public const int GOLD = 12;
        public const int OUT = unchecked((int)0xFF1A1614);
        /// <summary>
        /// Rider colours that MakeMoto reads when rider is 0. SetPlayer overwrites them before
        /// rebuilding MotoRider[0], so Build draws with these initial values.
        /// </summary>
        public static int RiderShirt = U.C(214, 40, 44), RiderSkin = U.C(118, 78, 52), RiderHelm = U.C(30, 30, 34);
        /// <summary>
        /// Lazy caches filled on first call by Dadarabe, DadaSit, DadaPray and BongoHut; null means
        /// the sprite has not been built yet.
        /// </summary>
        private static Sprite[][] dadaSpr;
        private static Sprite dadaSit, dadaPray, hutSpr;
        /// <summary>
        /// Colours shared by DadaSit and DadaPray. DSKIN equals the skin colour used by Dadarabe
        /// and DHAIR its hair colour, so all three figures match.
        /// </summary>
        private static readonly int DSKIN = U.C(92, 60, 42), DSLIP = U.C(232, 230, 222), DHAIR = U.C(200, 200, 204);

        /// <summary>
        /// Tile is [type][variant] with 19 type slots, of which only 0 to 8 are filled, four
        /// variants each. Roof is [roof type][variant] with five types and two variants.
        /// </summary>
        public static Sprite[][] Tile, Roof;
        /// <summary>
        /// Facade tiles indexed [roof type, wall colour]. FacL adds a third index: 0 for windows, 1
        /// for a door.
        /// </summary>
        public static Sprite[,] FacU;
        public static Sprite[,,] FacL;
        /// <summary>
        /// Five stall variants; variant 4 has its own stripe colour and fixed bars on the counter
        /// instead of random goods.
        /// </summary>
        public static Sprite[] Stall;
        /// <summary>
        /// Single sprites made in Build; Cross is the only one not passed through Outline.
        /// </summary>
        public static Sprite Well, Lamp, Money, Cross;
        public static Sprite[] Tree;
        /// <summary>
        /// Person is [look][direction][walk step]: NLOOK looks, three directions and four steps,
        /// where step 2 is the same object as step 0. Entry 0 belongs to the player and is replaced
        /// by SetPlayer. Team is [team][direction][step] with the same layout.
        /// </summary>
        public static Sprite[][][] Person;
        public static Sprite[][][] Team;
        /// <summary>
        /// Worker and Soldier are [direction][step] with the same four-step layout.
        /// </summary>
        public static Sprite[][] Worker, Soldier;
        /// <summary>
        /// Lying[l] is the front standing sprite of look l passed through Rot90.
        /// </summary>
        public static Sprite[] Lying;
        /// <summary>
        /// Zebu is [colour variant][frame] with four variants and two frames; Lemur holds two
        /// frames.
        /// </summary>
        public static Sprite[][] Zebu;
        public static Sprite[] Lemur;
        /// <summary>
        /// Car is [vehicle type][variant][heading] with 64 headings per base sprite. MotoRider is
        /// [rider][bike colour][heading], where rider 0 carries the player's colours and rider 1
        /// fixed ones.
        /// </summary>
        public static Sprite[][][] Car, MotoRider;
        /// <summary>
        /// Weapon sprites by index 0 to 9, plus Bitmap copies made once by ToBmp at the same
        /// indexes.
        /// </summary>
        public static Sprite[] Weapon;
        public static Bitmap[] WeaponBmp;
        public static int NLOOK;
        /// <summary>
        /// PlaneE is the plane as drawn; PlaneS is that sprite rotated by a quarter turn.
        /// </summary>
        public static Sprite PlaneE, PlaneS;
        /// <summary>
        /// TreeSway is [tree][sway]: sway 0 and 2 lean in opposite directions and 1 is unshifted,
        /// all made by Sway from the matching Tree entry.
        /// </summary>
        public static Sprite[][] TreeSway;

        /// <summary>
        /// Returns a fresh eight-slot array, so the caller's array is never modified, and a bad
        /// entry resets only its own slot.
        /// </summary>
        public static int[] FixApp(int[] a)
        {
            // Starting from a copy of AppDefault means a null array, or one shorter than eight,
            // leaves the remaining slots at their defaults; entries past eight are ignored.
            int[] r = (int[])AppDefault.Clone();
            // A slot is kept only if 0 <= a[i] < AppMax[i]. For example, {9, 1} gives {2, 1, 0, 1,
            // 0, 0, 0, 0}: 9 is not below 8, so skin falls back to 2, and head style 1 is kept.
            if (a != null)
                for (int i = 0; i < r.Length && i < a.Length; i++)
                    if (a[i] >= 0 && a[i] < AppMax[i]) r[i] = a[i];
            return r;
        }

        /// <summary>
        /// Builds a [direction][step] set for one appearance: three directions, each with four
        /// steps, where step 2 reuses the step 0 object, giving the cycle stand, stride, stand,
        /// other stride.
        /// </summary>
        public static Sprite[][] BuildPerson(int[] a)
        {
            a = FixApp(a);
            // Slot 4 ends up in MakePerson's shirt position and slot 3 in its hat-colour position.
            // SetPlayer matches this, taking the rider shirt from slot 4 and the helmet from slot
            // 3.
            int sk = SkinP[a[0]], hair = HairP[a[2]], hatC = ClothP[a[3]], shirt = ClothP[a[4]], pa = PantP[a[6]];
            // Slot 7 is passed in MakePerson's lamba position and slot 5 in its dress position.
            // Slot 7 therefore adds the white wrap and slot 5 switches to the dress body.
            bool dress = a[5] == 1, lamba = a[7] == 1;
            Sprite[][] r = new Sprite[3][];
            for (int d = 0; d < 3; d++)
            {
                r[d] = new Sprite[4];
                r[d][0] = MakePerson(d, 0, sk, shirt, pa, a[1], hatC, lamba, hair, dress);
                r[d][1] = MakePerson(d, 1, sk, shirt, pa, a[1], hatC, lamba, hair, dress);
                r[d][2] = r[d][0];
                r[d][3] = MakePerson(d, 2, sk, shirt, pa, a[1], hatC, lamba, hair, dress);
            }
            return r;
        }

        /// <summary>
        /// Rebuilds the player's entries after a change of looks. Build must have run first,
        /// because Person, Lying and MotoRider are written into here, not created. Other looks and
        /// MotoRider[1] are left unchanged.
        /// </summary>
        public static void SetPlayer(int[] app)
        {
            app = FixApp(app);
            Person[0] = BuildPerson(app);
            // Lying[0] is derived from the old Person[0] front sprite, so it must be refreshed as
            // well.
            Lying[0] = Person[0][0][0].Rot90();
            int sh = ClothP[app[4]], hat = ClothP[app[3]];
            // With head style 0 (hair only) the helmet takes the hair colour; otherwise it takes
            // the slot-3 cloth colour.
            RiderShirt = sh; RiderSkin = SkinP[app[0]]; RiderHelm = app[1] == 0 ? HairP[app[2]] : hat;
            // The rider fields must be set before MakeMoto runs, since it reads them when rider is
            // 0. All four bike colours are regenerated and each is rotated into 64 headings, 2π/64
            // apart.
            for (int r = 0; r < 4; r++)
            {
                Sprite b = MakeMoto(r, 0);
                MotoRider[0][r] = new Sprite[64];
                for (int i = 0; i < 64; i++) MotoRider[0][r][i] = b.Rotate(i * Math.PI * 2 / 64);
            }
        }

        /// <summary>
        /// Returns a cached figure with fixed looks; dir is 0 to 2 and fr only 0 or 1, because just
        /// two frames are made per direction, unlike the four-step sets elsewhere.
        /// </summary>
        public static Sprite Dadarabe(int dir, int fr)
        {
            // Built on the first call and kept; later calls only index the cache.
            if (dadaSpr == null)
            {
                dadaSpr = new Sprite[3][];
                for (int d = 0; d < 3; d++)
                {
                    dadaSpr[d] = new Sprite[2];
                    dadaSpr[d][0] = MakePerson(d, 0, U.C(92, 60, 42), U.C(176, 120, 60), U.C(96, 70, 46), 1, U.C(222, 200, 140), true, U.C(200, 200, 204), false);
                    dadaSpr[d][1] = MakePerson(d, 1, U.C(92, 60, 42), U.C(176, 120, 60), U.C(96, 70, 46), 1, U.C(222, 200, 140), true, U.C(200, 200, 204), false);
                }
            }
            return dadaSpr[dir][fr];
        }

        /// <summary>
        /// Seated figure built once from the front-facing standing sprite. Shirt and trousers are
        /// painted in the skin tone, so the DSLIP strips are the only cloth.
        /// </summary>
        public static Sprite DadaSit()
        {
            if (dadaSit != null) return dadaSit;
            Sprite b = MakePerson(0, 0, DSKIN, DSKIN, DSKIN, 0, 0, false, DHAIR, false);
            int w = b.W;
            Sprite s = new Sprite(w + 4, 19);
            // Only the top 15 rows are copied, moved 2 pixels right into a canvas 4 pixels wider,
            // which drops the standing legs. Rows 15 to 18 then get an outlined horizontal block
            // in the skin tone spanning nearly the full width.
            for (int y = 0; y < 15; y++) for (int x = 0; x < w; x++) s.Set(x + 2, y, b.Get(x, y));
            s.Rect(5, 13, w - 6, 2, DSLIP);
            s.Rect(5, 15, w - 6, 1, U.Sh(DSLIP, 0.8f));
            s.Rect(1, 15, w + 2, 4, OUT);
            s.Rect(2, 16, w, 2, DSKIN);
            s.Rect(2, 17, w, 1, U.Sh(DSKIN, 0.8f));
            s.Rect(5, 13, w - 6, 2, DSLIP);
            // Darker pixels at both ends of the block round it off.
            s.Set(2, 16, U.Sh(DSKIN, 0.7f));
            s.Set(w + 1, 16, U.Sh(DSKIN, 0.7f));
            dadaSit = s;
            return s;
        }

        /// <summary>
        /// Builds, once, a back-facing figure with raised arms. The standing sprite is moved 8 rows
        /// down into a taller canvas 4 pixels wider, leaving rows 0 to 7 free for the arms and
        /// hands.
        /// </summary>
        public static Sprite DadaPray()
        {
            if (dadaPray != null) return dadaPray;
            Sprite b = MakePerson(1, 0, DSKIN, DSKIN, DSKIN, 0, 0, false, DHAIR, false);
            int w = b.W, h = b.H;
            Sprite s = new Sprite(w + 4, h + 8);
            for (int y = 0; y < h; y++) for (int x = 0; x < w; x++) s.Set(x + 2, y + 8, b.Get(x, y));
            s.Rect(5, 21, w - 6, 3, DSLIP);
            // Each arm is a 3-wide OUT line from row 18 up to row 3, with a 1-wide skin line
            // inside it. The 2x2 skin squares at rows 2 and 3 sit just above the line ends.
            s.Line(3, 18, 1, 3, OUT, 3);
            s.Line(w, 18, w + 2, 3, OUT, 3);
            s.Line(4, 18, 2, 4, DSKIN, 1);
            s.Line(w, 18, w + 1, 4, DSKIN, 1);
            s.Rect(1, 2, 2, 2, DSKIN);
            s.Rect(w + 1, 2, 2, 2, DSKIN);
            dadaPray = s;
            return s;
        }

        /// <summary>
        /// Builds, once, a 60x70 hut with a round base. Random(77) makes the speckle, marks and
        /// roof edge identical on every run. Draw order matters: the roof pass overwrites the top
        /// of the wall.
        /// </summary>
        public static Sprite BongoHut()
        {
            if (hutSpr != null) return hutSpr;
            Sprite s = new Sprite(60, 70);
            Random rnd = new Random(77);
            int w = U.C(0xA4, 0x78, 0x50), d = U.C(0xB2, 0x94, 0x58);
            // Wall covers rows 34 to 68 and columns 6 to 53. Shade falls from about 1.12 at the
            // left to 0.77 at the right, with a random change of up to ±0.06.
            for (int y = 34; y < 69; y++)
                for (int x = 6; x < 54; x++)
                {
                    float dx = (x - 30) / 24f;
                    // Below row 63, pixels outside an ellipse of half-width 24 and half-height 6
                    // around (30, 63) are skipped to round the base. At x = 6 every row past 63 is
                    // dropped; at x = 30 rows down to 68 stay, since 5·5/36 ≈ 0.69 ≤ 1.
                    if (y > 63 && dx * dx + (y - 63) * (y - 63) / 36f > 1) continue;
                    float f = 1.12f - 0.35f * ((x - 6) / 48f) + (float)(rnd.NextDouble() - 0.5) * 0.12f;
                    s.Set(x, y, U.Sh(w, f));
                }
            // Fourteen short, darker two-pixel marks scattered over the lower wall.
            for (int i = 0; i < 14; i++)
            {
                int x = 8 + rnd.Next(44), y = 46 + rnd.Next(18);
                s.Set(x, y, U.Sh(w, 0.75f));
                s.Set(x + 1, y, U.Sh(w, 0.8f));
            }
            // Doorway 12 pixels wide from row 46 to the bottom, with a lighter top row.
            s.Rect(24, 46, 12, 22, U.C(26, 18, 14));
            s.Rect(24, 46, 12, 1, U.C(60, 44, 30));
            // Roof cone: half-width 2 + 0.75y grows from 2 at the apex to about 34 at row 43. That
            // is wider than the 30-pixel half canvas, so the lowest roof rows fill the full width
            // and cover wall rows 34 to 43. Subtracting up to 1.5 at random from each distance
            // makes the edge ragged.
            for (int y = 0; y < 44; y++)
            {
                float halfw = 2f + y * 0.75f;
                for (int x = 0; x < 60; x++)
                {
                    float d0 = Math.Abs(x + 0.5f - 30f) - (float)(rnd.NextDouble() * 1.5);
                    if (d0 > halfw) continue;
                    // Shade drops from left to right and darkens the last five rows (39 to 43). It
                    // also dims every pixel where 7x + 3y is a multiple of 5, giving a repeating
                    // fibre pattern.
                    float f = 1.15f - 0.3f * (x / 60f) - (y > 38 ? 0.25f : 0) + ((x * 7 + y * 3) % 5 == 0 ? -0.18f : 0) + (float)(rnd.NextDouble() - 0.5) * 0.1f;
                    s.Set(x, y, U.Sh(d, f));
                }
            }
            // A strand every 3 columns hangs from row 41 to row 44 or 45, leaning one pixel left
            // when left of centre and one pixel right otherwise.
            for (int x = 2; x < 58; x += 3)
                s.Line(x, 41, x + (x < 30 ? -1 : 1), 44 + rnd.Next(2), U.Sh(d, 0.6f), 1);
            // Small dark cap on the apex, columns 28 to 31.
            s.Rect(28, 0, 4, 3, U.Sh(d, 0.55f));
            hutSpr = s.Outline(OUT);
            return hutSpr;
        }

        /// <summary>
        /// Fills every pixel of s, so it must be called before anything else is drawn. Each pixel
        /// takes one random draw: shaded by lo with probability p, by hi with probability p,
        /// otherwise plain c. For p = 0.14 that is about 14% dark, 14% light and 72% plain. Because
        /// it uses one draw per pixel, everything drawn afterwards with the same Random depends on
        /// the sprite size.
        /// </summary>
        static void Speck(Sprite s, int c, Random r, float lo, float hi, double p)
        {
            for (int i = 0; i < s.P.Length; i++)
            {
                double v = r.NextDouble();
                if (v < p) s.P[i] = U.Sh(c, lo);
                else if (v < p * 2) s.P[i] = U.Sh(c, hi);
                else s.P[i] = c;
            }
        }

        /// <summary>
        /// Builds one 16x16 ground tile of type t and variant v. The seed t·977 + v·31 + 5 gives
        /// each pair its own fixed pattern; for t = 1, v = 2 it is 977 + 62 + 5 = 1044.
        /// </summary>
        static Sprite MakeTile(int t, int v)
        {
            Random rnd = new Random(t * 977 + v * 31 + 5);
            Sprite s = new Sprite(16, 16);
            switch (t)
            {
                // Type 0: speckle plus six 1x2 vertical strokes and three small three-row
                // clusters. Variants 1 and 3 add one or two single accent pixels.
                case 0:
                    Speck(s, U.C(0x5C, 0xA2, 0x42), rnd, 0.86f, 1.1f, 0.14);
                    for (int i = 0; i < 6; i++)
                    {
                        int x = rnd.Next(16), y = rnd.Next(15);
                        s.Set(x, y, U.C(0x46, 0x84, 0x32));
                        s.Set(x, y + 1, U.C(0x46, 0x84, 0x32));
                    }
                    for (int n = 0; n < 3; n++)
                    {
                        // bx stays in 1 to 13, so its left and right neighbours stay inside the
                        // tile; by stays in 2 to 13, so by + 2 is at most 15.
                        int bx = rnd.Next(13) + 1, by = rnd.Next(12) + 2;
                        s.Set(bx, by, U.C(0x8C, 0xCC, 0x60));
                        s.Set(bx - 1, by + 1, U.C(0x78, 0xBE, 0x50));
                        s.Set(bx + 1, by + 1, U.C(0x78, 0xBE, 0x50));
                        s.Set(bx, by + 1, U.C(0x3E, 0x78, 0x2C));
                        s.Set(bx - 1, by + 2, U.C(0x3E, 0x78, 0x2C));
                        s.Set(bx + 1, by + 2, U.C(0x3E, 0x78, 0x2C));
                    }
                    if (v == 1) { s.Set(4, 5, U.C(0xFA, 0xF0, 0x78)); s.Set(11, 12, U.C(0xFA, 0xFA, 0xFA)); }
                    if (v == 3) s.Set(9, 3, U.C(0xF0, 0x78, 0xAA));
                    break;
                // Type 1: speckle plus three diagonal pixel pairs, one lighter and one darker.
                case 1:
                    Speck(s, U.C(0xB4, 0x58, 0x34), rnd, 0.84f, 1.12f, 0.16);
                    for (int i = 0; i < 3; i++)
                    {
                        int x = rnd.Next(15), y = rnd.Next(15);
                        s.Set(x, y, U.C(0xCE, 0x82, 0x5A));
                        s.Set(x + 1, y + 1, U.C(0x82, 0x3C, 0x24));
                    }
                    break;
                // Type 2: speckle, then variant 2 adds a three-pixel cluster, variant 1 a crooked
                // line, and variant 3 a small ellipse with two coloured pixels.
                case 2:
                    Speck(s, U.C(0x4A, 0x4A, 0x50), rnd, 0.9f, 1.08f, 0.1);
                    if (v == 2) { s.Set(5, 9, U.C(0x32, 0x32, 0x36)); s.Set(6, 9, U.C(0x32, 0x32, 0x36)); s.Set(6, 10, U.C(0x32, 0x32, 0x36)); }
                    if (v == 1)
                    {
                        // The crooked line starts at (3, 4) and takes 7 steps, each one row down
                        // and randomly zero or one column right. One branch pixel is then added
                        // two rows above its end.
                        int x = 3, y = 4;
                        for (int i = 0; i < 7; i++)
                        {
                            s.Set(x, y, U.C(0x30, 0x30, 0x34));
                            x += rnd.Next(2);
                            y++;
                        }
                        s.Set(x + 1, y - 2, U.C(0x30, 0x30, 0x34));
                    }
                    if (v == 3)
                    {
                        s.Ell(10, 10, 3, 2, U.C(0x38, 0x38, 0x40));
                        s.Set(9, 9, U.C(0x5A, 0x50, 0x6E));
                        s.Set(11, 10, U.C(0x46, 0x60, 0x64));
                    }
                    for (int i = 0; i < 5; i++) s.Set(rnd.Next(16), rnd.Next(16), U.C(0x68, 0x68, 0x6E));
                    break;
                // Type 3: denser speckle (0.18) plus four stray single pixels.
                case 3:
                    Speck(s, U.C(0xBE, 0x68, 0x40), rnd, 0.85f, 1.1f, 0.18);
                    for (int i = 0; i < 4; i++) { int x = rnd.Next(16), y = rnd.Next(16); s.Set(x, y, U.C(0x96, 0x8C, 0x82)); }
                    break;
                // Type 4 draws joint lines only on row 0, column 0, row 8 and column 8. When tiles
                // are placed side by side, the next tile's row 0 or column 0 supplies the far
                // edge, so the 8x8 grid stays even across tile borders.
                case 4:
                    Speck(s, U.C(0xB2, 0xAC, 0xA2), rnd, 0.95f, 1.04f, 0.1);
                    for (int i = 0; i < 16; i++) { s.Set(i, 0, U.C(0x92, 0x8C, 0x84)); s.Set(0, i, U.C(0x92, 0x8C, 0x84)); s.Set(i, 8, U.C(0xA0, 0x9A, 0x92)); s.Set(8, i, U.C(0xA0, 0x9A, 0x92)); }
                    if (v == 1) { s.Set(3, 4, U.C(0x8C, 0x86, 0x7E)); s.Set(4, 4, U.C(0x8C, 0x86, 0x7E)); }
                    break;
                // Type 5 ignores rnd and reseeds Random(77), so every variant gets the same seven
                // streaks. v only shifts them right by 2v columns, wrapping at 16, so variants 0
                // to 3 form a sequence of shifted copies.
                case 5:
                    s.Rect(0, 0, 16, 16, U.C(0x28, 0x70, 0xC0));
                    {
                        Random w = new Random(77);
                        for (int i = 0; i < 7; i++)
                        {
                            int x = w.Next(16), y = w.Next(16);
                            int len = 2 + w.Next(3);
                            // Each streak is 2 to 4 pixels long, with one darker pixel one row
                            // below its end.
                            for (int k = 0; k < len; k++) s.Set((x + k + v * 2) % 16, y, U.C(0x60, 0xA6, 0xE2));
                            s.Set((x + v * 2 + len) % 16, y + 1, U.C(0x1E, 0x5C, 0xAA));
                        }
                    }
                    break;
                case 6:
                    Speck(s, U.C(232, 210, 152), rnd, 0.93f, 1.04f, 0.15);
                    if (v == 2) { s.Set(6, 7, U.C(250, 240, 230)); s.Set(7, 7, U.C(236, 180, 170)); }
                    break;
                // Type 7: small dot groups on rows 1, 5, 9 and 13, every third column, starting at
                // column 0 or 1 on alternate rows.
                case 7:
                    Speck(s, U.C(92, 128, 104), rnd, 0.92f, 1.08f, 0.1);
                    for (int y = 1; y < 16; y += 4)
                        for (int x = (y / 4) % 2; x < 16; x += 3)
                        { s.Set(x, y, U.C(132, 200, 80)); s.Set(x, y + 1, U.C(104, 170, 64)); s.Set(x + 1, y, U.C(150, 214, 96)); }
                    break;
                // Type 8: a course line every 4 rows, and vertical joints every 8 columns that
                // shift by 4 columns on every other course, so the joints alternate between
                // courses.
                case 8:
                    Speck(s, U.C(198, 162, 128), rnd, 0.94f, 1.05f, 0.1);
                    for (int y = 0; y < 16; y += 4)
                    {
                        for (int x = 0; x < 16; x++) s.Set(x, y, U.C(160, 126, 98));
                        int off = (y / 4) % 2 == 0 ? 0 : 4;
                        for (int x = off; x < 16; x += 8)
                            for (int k = 0; k < 4; k++) s.Set(x, y + k, U.C(160, 126, 98));
                    }
                    break;
                // Any other type gets a flat fill; Build only asks for types 0 to 8.
                default:
                    s.Rect(0, 0, 16, 16, U.C(255, 0, 255));
                    break;
            }
            return s;
        }

        /// <summary>
        /// Builds a 16x16 roof texture; rt must be 0 to 4 because RoofCols has five entries.
        /// Speckle is laid first, then a pattern per type, seeded with rt·50 + v.
        /// </summary>
        static Sprite MakeRoof(int rt, int v)
        {
            Random rnd = new Random(rt * 50 + v);
            Sprite s = new Sprite(16, 16);
            int col = RoofCols[rt];
            Speck(s, col, rnd, 0.93f, 1.06f, 0.08);
            switch (rt)
            {
                case 0:
                    // Type 0: every 4 rows a light top line and a dark bottom line, plus short
                    // dark marks every 6 columns, offset by 3 columns on alternate courses.
                    for (int y = 0; y < 16; y += 4)
                    {
                        for (int x = 0; x < 16; x++) { s.Set(x, y + 3, U.Sh(col, 0.72f)); s.Set(x, y, U.Sh(col, 1.15f)); }
                        for (int x = (y / 4) % 2 * 3; x < 16; x += 6) s.Set(x, y + 1, U.Sh(col, 0.8f));
                    }
                    break;
                case 1:
                    // Type 1: a light and a dark column every 3 columns, then 3 + 2v random
                    // patches, so variant 0 has 3 patches and variant 1 has 5.
                    for (int x = 0; x < 16; x += 3)
                        for (int y = 0; y < 16; y++)
                        {
                            s.Set(x, y, U.Sh(col, 1.2f));
                            s.Set(x + 1, y, U.Sh(col, 0.85f));
                        }
                    for (int i = 0; i < 3 + v * 2; i++)
                    {
                        int x = rnd.Next(15), y = rnd.Next(15);
                        s.Rect(x, y, 2, 1 + rnd.Next(2), U.C(160, 92, 56));
                    }
                    break;
                case 2:
                    // Type 2: forty short vertical streaks three rows tall, getting lighter
                    // downward; y stops at 13, so y + 2 stays inside the tile.
                    for (int i = 0; i < 40; i++)
                    {
                        int x = rnd.Next(16), y = rnd.Next(14);
                        s.Set(x, y, U.Sh(col, 0.78f));
                        s.Set(x, y + 1, U.Sh(col, 0.86f));
                        s.Set(x, y + 2, U.Sh(col, 0.9f));
                    }
                    break;
                case 3:
                    // Type 3 only darkens the top row and left column, so tiled copies show a
                    // square grid.
                    for (int i = 0; i < 16; i++) { s.Set(i, 0, U.Sh(col, 0.88f)); s.Set(0, i, U.Sh(col, 0.88f)); }
                    break;
                default:
                    // Other types (only 4 in Build): a dark line every 3 rows, with 2-pixel marks
                    // between them every 5 columns, offset by 2 on alternating lines.
                    for (int y = 0; y < 16; y += 3)
                    {
                        for (int x = 0; x < 16; x++) s.Set(x, y, U.Sh(col, 0.7f));
                        for (int x = y / 3 % 2 * 2; x < 16; x += 5) { s.Set(x, y + 1, U.Sh(col, 0.7f)); s.Set(x, y + 2, U.Sh(col, 0.7f)); }
                    }
                    break;
            }
            return s;
        }

        /// <summary>
        /// Paints a w x h window at (x, y) on a wall of colour wall. It draws a darker 1-pixel
        /// surround, the pane, a light top row plus one light pixel below its left end, and a
        /// crossbar at mid-height only when h &gt; 3. It adds optional 1-wide shutters two pixels
        /// out from each side and a light sill line under the surround.
        /// </summary>
        static void Window(Sprite s, int x, int y, int w, int h, int wall, bool shutters)
        {
            s.Rect(x - 1, y - 1, w + 2, h + 2, U.Sh(wall, 0.7f));
            s.Rect(x, y, w, h, U.C(44, 62, 96));
            s.Rect(x, y, w, 1, U.C(110, 140, 180));
            s.Set(x, y + 1, U.C(110, 140, 180));
            if (h > 3) for (int i = 0; i < w; i++) s.Set(x + i, y + h / 2, U.Sh(wall, 0.85f));
            if (shutters) { s.Rect(x - 2, y, 1, h, U.C(70, 120, 80)); s.Rect(x + w + 1, y, 1, h, U.C(70, 120, 80)); }
            s.Rect(x - 1, y + h + 1, w + 2, 1, U.Sh(wall, 1.15f));
        }

        /// <summary>
        /// Builds the upper facade tile for roof type rt and wall index wall. Roof type 2 always
        /// uses WallCols[7] regardless of wall, so its eight FacU entries share one wall colour.
        /// </summary>
        static Sprite MakeFacU(int rt, int wall)
        {
            Random rnd = new Random(rt * 13 + wall * 7);
            Sprite s = new Sprite(16, 16);
            int wc = rt == 2 ? WallCols[7] : WallCols[wall];
            Speck(s, wc, rnd, 0.95f, 1.04f, 0.08);
            int r = RoofCols[rt];
            // Rows 0 to 2 take a dark roof shade, row 3 a darker one, and row 4 a dark wall line.
            s.Rect(0, 0, 16, 3, U.Sh(r, 0.6f));
            s.Rect(0, 3, 16, 1, U.Sh(r, 0.4f));
            s.Rect(0, 4, 16, 1, U.Sh(wc, 0.62f));
            // Type 2 gets a dotted line on row 3 and no windows; the other types get two 3x5
            // windows, with shutters only for type 0.
            if (rt == 2) { for (int x = 0; x < 16; x += 2) s.Set(x, 3, U.Sh(r, 0.7f)); }
            else { Window(s, 3, 7, 3, 5, wc, rt == 0); Window(s, 10, 7, 3, 5, wc, rt == 0); }
            return s;
        }

        /// <summary>
        /// Builds the lower facade tile; door is 1 for a doorway and 0 for windows, and the seed
        /// combines all three indexes.
        /// </summary>
        static Sprite MakeFacL(int rt, int wall, int door)
        {
            Random rnd = new Random(rt * 17 + wall * 5 + door);
            Sprite s = new Sprite(16, 16);
            int wc = rt == 2 ? WallCols[7] : WallCols[wall];
            Speck(s, wc, rnd, 0.95f, 1.04f, 0.08);
            // Doorway: a dark frame 6 wide from row 4 to the bottom, a panel in a different colour
            // for roof type 3, a lighter top row, and one knob pixel at (8, 10).
            if (door == 1)
            {
                s.Rect(5, 4, 6, 12, U.Sh(wc, 0.6f));
                s.Rect(6, 5, 4, 11, rt == 3 ? U.C(120, 170, 200) : U.C(110, 64, 34));
                s.Rect(6, 5, 4, 1, U.C(140, 88, 50));
                s.Set(8, 10, U.C(230, 200, 90));
            }
            else if (rt != 2) { Window(s, 3, 3, 3, 5, wc, rt == 0); Window(s, 10, 3, 3, 5, wc, rt == 0); }
            else s.Rect(6, 6, 3, 3, U.C(60, 40, 30));
            // Rows 13 to 15 form a darker base band, drawn last so it covers the bottom of the
            // door.
            s.Rect(0, 14, 16, 2, U.Sh(wc, 0.55f));
            s.Rect(0, 13, 16, 1, U.Sh(wc, 0.75f));
            return s;
        }

        /// <summary>
        /// Builds a market stall tile; v must be 0 to 4 because it indexes the five-entry array c.
        /// </summary>
        static Sprite MakeStall(int v)
        {
            Sprite s = new Sprite(16, 16);
            int[] c = { U.C(220, 50, 50), U.C(50, 110, 220), U.C(60, 170, 70), U.C(240, 150, 40), U.C(40, 40, 46) };
            int a = c[v], b = v == 4 ? U.C(170, 30, 30) : U.C(245, 240, 230);
            // Awning rows 0 to 5 are 2-pixel stripes that alternate a and b as x/2 is even or odd.
            // Row 5 is then shaded, and row 6 gets a fringe pixel on even columns.
            for (int y = 0; y < 6; y++) for (int x = 0; x < 16; x++) s.Set(x, y, (x / 2) % 2 == 0 ? a : b);
            for (int x = 0; x < 16; x++)
            {
                s.Set(x, 5, U.Sh((x / 2) % 2 == 0 ? a : b, 0.75f));
                if (x % 2 == 0) s.Set(x, 6, U.Sh(a, 0.8f));
            }
            // Posts at columns 1 and 14, a counter on rows 10 and 11, and a darker front on rows
            // 12 to 14.
            s.Rect(1, 6, 1, 9, U.C(110, 70, 40));
            s.Rect(14, 6, 1, 9, U.C(110, 70, 40));
            s.Rect(1, 10, 14, 2, U.C(170, 120, 70));
            s.Rect(1, 10, 14, 1, U.C(200, 150, 96));
            s.Rect(2, 12, 12, 3, U.C(120, 80, 46));
            Random rnd = new Random(v + 3);
            int[] items = { U.C(250, 200, 50), U.C(230, 110, 30), U.C(130, 200, 60), U.C(200, 60, 60), U.C(240, 230, 200), U.C(160, 100, 50) };
            // Variant 4 shows fixed dark bars on rows 8 and 9. The others place six random goods
            // every 2 columns from 2 to 12, each a 2x2 group with a lighter top pixel.
            if (v == 4)
            {
                s.Rect(2, 8, 5, 1, U.C(50, 50, 56));
                s.Rect(2, 9, 2, 1, U.C(90, 60, 40));
                s.Rect(8, 8, 6, 1, U.C(60, 60, 66));
                s.Rect(8, 9, 3, 1, U.C(140, 90, 50));
            }
            else for (int x = 2; x < 14; x += 2)
                {
                    int c2 = items[rnd.Next(items.Length)];
                    s.Set(x, 9, c2);
                    s.Set(x + 1, 9, U.Sh(c2, 0.8f));
                    s.Set(x, 8, U.Sh(c2, 1.1f));
                }
            return s;
        }

        /// <summary>
        /// Builds one tree-like sprite for t from 12 to 18, each case with its own canvas size; t =
        /// 16 and any unlisted value fall to the default case. Random(t·101) fixes the leaf speckle
        /// per type.
        /// </summary>
        static Sprite MakeTree(int t)
        {
            Random rnd = new Random(t * 101);
            Sprite s;
            switch (t)
            {
                case 12:
                    s = new Sprite(26, 46);
                    int bark = U.C(170, 130, 98);
                    // Trunk from row 14 down: half-width is 4.2 + 0.07 per row, plus 0.6 per row
                    // past 41 to flare the base. At row 45 that is 4.2 + 2.17 + 2.4 ≈ 8.77.
                    for (int y = 14; y < 46; y++)
                    {
                        float wd = 4.2f + (y - 14) * 0.07f;
                        if (y > 41) wd += (y - 41) * 0.6f;
                        for (int x = 0; x < 26; x++)
                        {
                            float dx = x + 0.5f - 13f;
                            if (Math.Abs(dx) > wd) continue;
                            // Shade runs from 1.15 at the left edge to 0.7 at the right, with a
                            // darker band wherever x + y/6 is a multiple of 4.
                            float f = 1.15f - 0.45f * (dx / wd * 0.5f + 0.5f);
                            if ((x + y / 6) % 4 == 0) f *= 0.88f;
                            s.Set(x, y, U.Sh(bark, f));
                        }
                    }
                    int leaves = U.C(84, 146, 62);
                    // All angles are negative, and because y grows downward a negative sine points
                    // up. The six branches therefore fan upward from (12, 15), each 7 to 10 pixels
                    // long and capped with a leaf ellipse.
                    double[] ang = { -2.7, -2.25, -1.85, -1.3, -0.9, -0.45 };
                    foreach (double a in ang)
                    {
                        float l = 7 + rnd.Next(4);
                        float fx = 13 + (float)Math.Cos(a) * l, fy = 15 + (float)Math.Sin(a) * l;
                        s.Line(12, 15, fx, fy, U.Sh(bark, 0.85f), 2);
                        s.EllS(fx, fy - 1, 3.5f, 2.4f, leaves, rnd, 0.25f);
                    }
                    s.EllS(13, 6, 4f, 2.5f, leaves, rnd, 0.25f);
                    break;
                case 13:
                    s = new Sprite(26, 40);
                    int trunk = U.C(150, 112, 70);
                    // Trunk 3 pixels wide from row 10 to 39. Its centre bends by up to 4 pixels
                    // via sin((40 - y)·0.055), and every third row is darker.
                    for (int y = 10; y < 40; y++)
                    {
                        int cx = 12 + (int)(Math.Sin((40 - y) * 0.055) * 4);
                        int c2 = y % 3 == 0 ? U.Sh(trunk, 0.78f) : trunk;
                        s.Set(cx, y, U.Sh(c2, 1.15f));
                        s.Set(cx + 1, y, c2);
                        s.Set(cx + 2, y, U.Sh(c2, 0.8f));
                    }
                    int frond = U.C(60, 150, 60);
                    double[] ang2 = { -3.1, -2.5, -1.9, -1.3, -0.7, -0.1, 0.5, 2.6 };
                    foreach (double a in ang2)
                    {
                        // Each frond is 11 points along its angle from (16, 10), sinking by
                        // 0.07·i² so it droops: 7 pixels at i = 10. Every point also gets a darker
                        // pixel below it.
                        for (int i = 0; i < 11; i++)
                        {
                            float fx = 16 + (float)Math.Cos(a) * i, fy = 10 + (float)Math.Sin(a) * i + i * i * 0.07f;
                            s.Set((int)fx, (int)fy, U.Sh(frond, 1.2f - i * 0.04f));
                            s.Set((int)fx, (int)fy + 1, U.Sh(frond, 0.8f));
                        }
                    }
                    // Two small ellipses under the frond centre.
                    s.Ell(14, 11, 1.6f, 1.6f, U.C(110, 76, 40));
                    s.Ell(17, 12, 1.6f, 1.6f, U.C(96, 66, 34));
                    break;
                case 14:
                    s = new Sprite(28, 30);
                    s.Rect(12, 18, 4, 12, U.C(110, 76, 48));
                    s.Rect(12, 18, 1, 12, U.C(140, 100, 64));
                    s.EllS(14, 12, 13, 10, U.C(44, 116, 52), rnd, 0.18f);
                    // Nine two-pixel accents scattered over the crown.
                    for (int i = 0; i < 9; i++)
                    {
                        int x = 4 + rnd.Next(20), y = 6 + rnd.Next(12);
                        s.Set(x, y, U.C(250, 180, 40));
                        s.Set(x, y + 1, U.C(230, 120, 30));
                    }
                    break;
                case 15:
                    s = new Sprite(26, 36);
                    s.Rect(11, 24, 4, 12, U.C(90, 64, 44));
                    s.EllS(13, 20, 11, 7, U.C(30, 92, 46), rnd, 0.2f);
                    s.EllS(13, 11, 10, 9, U.C(38, 110, 52), rnd, 0.2f);
                    for (int i = 0; i < 6; i++)
                    {
                        int x = 4 + rnd.Next(18), y = 4 + rnd.Next(18);
                        s.Set(x, y, U.C(90, 170, 80));
                    }
                    break;
                case 18:
                    // Type 18 is a 16x13 post-and-rail shape: two posts, two rails (rows 3–4 and
                    // 8–9, each with a darker lower row), and lighter post tops on row 0.
                    s = new Sprite(16, 13);
                    int wood = U.C(150, 104, 62);
                    s.Rect(1, 1, 3, 12, wood);
                    s.Rect(12, 1, 3, 12, wood);
                    s.Rect(1, 1, 1, 12, U.Sh(wood, 1.25f));
                    s.Rect(14, 1, 1, 12, U.Sh(wood, 0.7f));
                    s.Rect(0, 3, 16, 2, U.Sh(wood, 1.1f));
                    s.Rect(0, 8, 16, 2, U.Sh(wood, 1.05f));
                    s.Rect(0, 4, 16, 1, U.Sh(wood, 0.8f));
                    s.Rect(0, 9, 16, 1, U.Sh(wood, 0.8f));
                    s.Set(2, 0, U.Sh(wood, 1.3f));
                    s.Set(13, 0, U.Sh(wood, 1.3f));
                    break;
                case 17:
                    s = new Sprite(26, 34);
                    int cstem = U.C(168, 160, 150);
                    // Each entry is {base x, base y, maximum half-width, length}. Each shape runs
                    // from row by - len to by - 1 and widens downward.
                    int[][] kw = { new[] { 7, 33, 6, 26 }, new[] { 14, 33, 7, 33 }, new[] { 20, 33, 5, 22 }, new[] { 11, 33, 4, 18 } };
                    foreach (int[] k in kw)
                    {
                        int bx = k[0], by = k[1], wr = k[2], len = k[3];
                        for (int j = 0; j < len; j++)
                        {
                            float v = (float)j / len;
                            // halfw = (int)(wr·j/len) + 1; for the first entry at j = 13 that is
                            // (int)(6·0.5) + 1 = 4. Columns left of centre are lit and columns
                            // right of it are shaded.
                            int halfw = (int)(wr * v) + 1;
                            for (int dx = -halfw; dx <= halfw; dx++)
                            {
                                float f = dx < 0 ? 1.15f : 0.78f;
                                if ((dx + j) % 5 == 0) f *= 0.9f;
                                s.Set(bx + dx, by - len + j, U.Sh(cstem, f));
                            }
                        }
                    }
                    for (int n = 0; n < 6; n++) s.Set(4 + rnd.Next(18), 20 + rnd.Next(12), U.C(80, 140, 70));
                    break;
                default:
                    s = new Sprite(28, 30);
                    s.Rect(12, 18, 4, 12, U.C(100, 74, 56));
                    // Default case: a round crown on a short trunk, like case 14 but in another
                    // colour, with 14 light speckles.
                    s.EllS(14, 12, 13, 10, U.C(150, 104, 206), rnd, 0.22f);
                    for (int i = 0; i < 14; i++)
                    {
                        int x = 3 + rnd.Next(22), y = 4 + rnd.Next(14);
                        s.Set(x, y, U.C(206, 170, 245));
                    }
                    break;
            }
            // Every tree is outlined here, so Sway later shifts these outlined pixels along with
            // the rest.
            return s.Outline(OUT);
        }

        /// <summary>
        /// A ring ellipse, an inner ellipse with a smaller highlight, two posts joined by a
        /// crossbar along the top, and a short line hanging from the bar's middle.
        /// </summary>
        static Sprite MakeWell()
        {
            Sprite s = new Sprite(16, 16);
            Random rnd = new Random(9);
            s.EllS(8, 10, 7, 5, U.C(150, 146, 140), rnd, 0.2f);
            s.Ell(8, 10, 4.5f, 3, U.C(30, 60, 110));
            s.Ell(7, 9.5f, 2, 1, U.C(80, 130, 190));
            s.Rect(2, 1, 1, 9, U.C(110, 70, 40));
            s.Rect(13, 1, 1, 9, U.C(110, 70, 40));
            s.Rect(2, 1, 12, 2, U.C(140, 90, 50));
            s.Rect(8, 3, 1, 4, U.C(200, 190, 160));
            return s.Outline(OUT);
        }

        public static int[] WallCols = { U.C(234, 206, 160), U.C(226, 150, 128), U.C(168, 204, 224), U.C(240, 222, 128), U.C(204, 124, 84), U.C(166, 206, 150), U.C(240, 238, 230), U.C(156, 100, 64) };
        public static int[] RoofCols = { U.C(172, 64, 46), U.C(150, 158, 168), U.C(198, 166, 94), U.C(226, 226, 222), U.C(150, 72, 52) };

        /// <summary>
        /// Draws one 12x20 figure. dir 0 and 1 share the front layout, with dir 0 adding eyes and
        /// mouth and dir 1 covering the head with hair; dir 2 is a side view with one eye. frame 0
        /// stands and frames 1 and 2 are the two strides. dress swaps the trousers for a skirt
        /// shape over bare lower legs.
        /// </summary>
        static Sprite MakePerson(int dir, int frame, int skin, int shirt, int pants,
            int hatStyle, int hatCol, bool lamba, int hair, bool dress)
        {
            Sprite s = new Sprite(12, 20);
            int skinH = skin, skinS = U.Sh(skin, 0.78f);
            int shH = shirt, shS = U.Sh(shirt, 0.74f), shHH = U.Sh(shirt, 1.16f);
            int paH = pants, paS = U.Sh(pants, 0.74f);
            int shoe = U.C(36, 28, 24), white = U.C(246, 244, 236), eye = U.C(20, 14, 14);
            if (dir < 2)
            {
                // In a stride one leg is a row shorter and its shoe one row higher: frame 1 lifts
                // the left leg (columns 3 to 5), frame 2 the right leg (columns 6 to 8).
                int legA = frame == 1 ? 1 : 0, legB = frame == 2 ? 1 : 0;
                if (!dress)
                {
                    s.Rect(3, 14, 3, 5 - legA, paH); s.Rect(6, 14, 3, 5 - legB, paS);
                    s.Rect(3, 19 - legA, 3, 1, shoe); s.Rect(6, 19 - legB, 3, 1, shoe);
                }
                else
                {
                    s.Rect(4, 17, 1, 2 - legA, skinH); s.Rect(7, 17, 1, 2 - legB, skinS);
                    s.Rect(3, 19 - legA, 3, 1, shoe); s.Rect(6, 19 - legB, 3, 1, shoe);
                    s.Rect(3, 13, 6, 4, paH);
                    s.Rect(2, 16, 8, 1, paS);
                    s.Rect(3, 13, 1, 4, U.Sh(paH, 1.15f));
                }
                // Torso covers rows 8 to 13, lit on its left column and shaded on its right.
                s.Rect(3, 8, 6, 6, shH);
                s.Rect(3, 8, 1, 6, shHH);
                s.Rect(8, 8, 1, 6, shS);
                if (!dress) s.Rect(3, 13, 6, 1, U.Sh(paH, 0.6f));
                // The arm opposite the lifted leg is one row shorter, and its hand pixel moves up
                // with it.
                int aR = frame == 2 ? 1 : 0, aL = frame == 1 ? 1 : 0;
                s.Rect(2, 8, 1, 5 - aR, shHH);
                s.Set(2, 13 - aR, skinH);
                s.Rect(9, 8, 1, 5 - aL, shS);
                s.Set(9, 13 - aL, skinS);
                s.Rect(5, 7, 2, 1, skinS);
                s.Rect(4, 2, 4, 5, skinH);
                s.Rect(7, 2, 1, 5, skinS);
                s.Set(3, 4, skinH); s.Set(8, 4, skinS);
                // The front view gets a hair fringe, two eye pixels and two mouth pixels; the back
                // view fills head rows 1 to 5 with hair.
                if (dir == 0)
                {
                    s.Rect(4, 1, 4, 2, hair); s.Set(3, 2, hair); s.Set(8, 2, hair);
                    s.Set(5, 4, eye); s.Set(6, 4, eye);
                    s.Set(5, 6, U.Sh(skinH, 0.62f)); s.Set(6, 6, U.Sh(skinH, 0.62f));
                }
                else
                {
                    s.Rect(4, 1, 4, 5, hair);
                    s.Set(3, 2, hair); s.Set(8, 2, hair); s.Set(3, 3, hair); s.Set(8, 3, hair);
                }
                // Hair highlight: the hair colour shaded by 2.2 and 1.6 on row 1.
                s.Set(5, 1, U.Sh(hair, 2.2f)); s.Set(6, 1, U.Sh(hair, 1.6f));
                s.Set(4, 3, U.Sh(skinH, 1.12f)); s.Set(4, 4, U.Sh(skinH, 1.08f));
                s.Set(3, 9, shS); s.Set(8, 9, U.Sh(shS, 0.85f));
                if (dir == 0)
                {
                    s.Set(5, 8, skinS); s.Set(6, 8, skinS);
                    s.Set(4, 8, shHH); s.Set(7, 8, shHH);
                    // In front view, a figure without a lamba gets three shirt pixels on the
                    // centre line; one without a dress gets a two-pixel accent on waist row 13.
                    if (!lamba) { s.Set(6, 10, shHH); s.Set(6, 12, shHH); s.Set(5, 11, U.Sh(shH, 0.9f)); }
                    if (!dress) { s.Set(5, 13, U.C(222, 190, 80)); s.Set(6, 13, U.C(180, 150, 60)); }
                }
                else s.Rect(4, 8, 4, 1, U.Sh(shH, 0.88f));
                s.Set(3, 19 - legA, U.Sh(shoe, 2.4f));
                s.Set(6, 19 - legB, U.Sh(shoe, 2.0f));
                s.Set(3, 14, U.Sh(paH, 1.2f));
                s.Set(8, 15, U.Sh(paS, 0.85f));
                // The lamba is painted after the shirt so it covers it. It draws two white rows
                // across the chest and a strip down the left arm, then either a drape on the right
                // (front view) or a full extra band (back view).
                if (lamba)
                {
                    s.Rect(3, 8, 6, 2, white);
                    s.Rect(2, 8, 1, 3, white);
                    if (dir == 0) { s.Set(7, 10, white); s.Set(8, 10, white); s.Set(8, 11, white); }
                    else { s.Rect(3, 10, 6, 2, white); s.Rect(3, 11, 6, 1, U.C(210, 208, 200)); }
                }
            }
            else
            {
                // Side view: frame 0 shows a single leg. The strides split it into two legs,
                // swapping the lit and shaded trouser colours between frames 1 and 2.
                if (frame == 0) { s.Rect(5, 14, 3, 5, paH); s.Rect(4, 19, 4, 1, shoe); }
                else
                {
                    int la = frame == 1 ? paH : paS, lb = frame == 1 ? paS : paH;
                    s.Rect(7, 14, 2, 5, lb); s.Rect(7, 19, 3, 1, shoe);
                    s.Rect(3, 14, 2, 5, la); s.Rect(2, 19, 3, 1, shoe);
                    s.Rect(4, 14, 4, 1, paH);
                }
                if (dress) { s.Rect(4, 13, 5, 4, paH); s.Rect(3, 16, 7, 1, paS); }
                s.Rect(4, 8, 5, 6, shH);
                s.Rect(4, 8, 1, 6, shHH);
                s.Rect(8, 8, 1, 6, shS);
                if (!dress) s.Rect(4, 13, 5, 1, U.Sh(paH, 0.6f));
                // The near arm hangs centred in frame 0 and swings back or forward, one row
                // shorter, in the strides, with a hand pixel at its end.
                if (frame == 0) { s.Rect(6, 9, 2, 4, shS); s.Set(6, 13, skinH); }
                else if (frame == 1) { s.Rect(4, 9, 2, 3, shS); s.Set(3, 12, skinH); }
                else { s.Rect(7, 9, 2, 3, shS); s.Set(9, 12, skinH); }
                s.Rect(5, 7, 2, 1, skinS);
                s.Rect(4, 2, 5, 5, skinH);
                s.Rect(8, 2, 1, 5, skinS);
                s.Set(3, 4, skinH); s.Set(5, 4, eye); s.Set(4, 6, U.Sh(skinH, 0.62f));
                s.Rect(5, 1, 4, 2, hair); s.Rect(8, 2, 1, 3, hair); s.Set(4, 1, hair);
                s.Set(7, 4, skinS); s.Set(6, 1, U.Sh(hair, 2.2f)); s.Set(5, 3, U.Sh(skinH, 1.12f));
                s.Set(4, 8, shHH);
                s.Set(5, 8, U.Sh(shH, 0.85f));
                if (!dress) s.Set(5, 13, U.C(222, 190, 80));
                s.Set(2, 19, U.Sh(shoe, 2.2f));
                s.Set(4, 19, U.Sh(shoe, 2.2f));
                if (lamba) { s.Rect(4, 8, 5, 2, white); s.Rect(7, 8, 2, 4, white); }
            }
            // Style 1 draws a hat with a 10-wide brim row; style 2 draws a 4-wide crown with a
            // brim strip that sticks out to the left in side view. Hats are painted before the
            // stride shift below, so they move with the body.
            if (hatStyle == 1)
            {
                int rim = U.Sh(hatCol, 0.8f);
                s.Rect(3, 0, 6, 2, hatCol);
                s.Rect(3, 1, 6, 1, U.Sh(hatCol, 0.55f));
                s.Rect(1, 2, 10, 1, rim);
            }
            else if (hatStyle == 2)
            {
                s.Rect(4, 0, 4, 2, hatCol);
                s.Rect(4, 0, 4, 1, U.Sh(hatCol, 1.2f));
                if (dir == 0) s.Rect(4, 2, 5, 1, U.Sh(hatCol, 0.7f));
                else if (dir == 2) s.Rect(2, 2, 3, 1, U.Sh(hatCol, 0.7f));
            }
            if (frame != 0)
            {
                // In stride frames rows 0 to 13 slide down one pixel, so the upper body bobs.
                // Working from row 13 upward moves each row before it is overwritten. Row 13
                // copies only non-zero pixels, so it cannot blank leg pixels on row 14, and row 0
                // is cleared afterwards.
                for (int y = 13; y >= 0; y--)
                    for (int x = 0; x < 12; x++)
                    {
                        int c = s.Get(x, y);
                        if (c != 0 || y < 13) s.Set(x, y + 1, c);
                    }
                for (int x = 0; x < 12; x++) s.Set(x, 0, 0);
            }
            // Outline runs after the shift, so it sees the shifted pixels.
            return s.Outline(OUT);
        }

        /// <summary>
        /// Builds a 24x16 side-view animal in four colour variants (v 0 to 3) and two frames. Frame
        /// 1 moves legs 0 and 2 one column left and legs 1 and 3 one column right.
        /// </summary>
        static Sprite MakeZebu(int v, int frame)
        {
            Sprite s = new Sprite(24, 16);
            Random rnd = new Random(v * 7 + 1);
            int[] cols = { U.C(136, 84, 52), U.C(214, 208, 196), U.C(60, 48, 40), U.C(190, 120, 70) };
            int c = cols[v], dark = U.Sh(c, 0.72f), black = U.C(30, 24, 20);
            int[] lx = { 8, 10, 17, 19 };
            for (int i = 0; i < 4; i++)
            {
                int x = lx[i] + (frame == 1 ? (i % 2 == 0 ? -1 : 1) : 0);
                s.Rect(x, 11, 1, 4, dark);
                s.Set(x, 15, black);
            }
            // The body ellipse is drawn after the legs so it covers their tops; v = 3 adds five
            // light patches.
            s.EllS(14, 8, 8, 4, c, rnd, 0.1f);
            if (v == 3) for (int i = 0; i < 5; i++) s.Ell(9 + rnd.Next(10), 6 + rnd.Next(4), 1.5f, 1.2f, U.C(240, 236, 226));
            // hump
            s.EllS(10, 4, 2.6f, 2.2f, U.Sh(c, 1.05f), rnd, 0.1f);
            // head
            s.Rect(2, 5, 5, 5, U.Sh(c, 0.92f));
            s.Rect(2, 5, 5, 1, U.Sh(c, 1.1f));
            s.Rect(1, 8, 2, 2, U.C(70, 50, 46));
            s.Set(3, 6, U.C(10, 10, 10));
            // horns
            int horn = U.C(236, 226, 196);
            s.Set(2, 4, horn); s.Set(1, 3, horn); s.Set(1, 2, horn); s.Set(2, 1, horn);
            s.Set(5, 4, horn); s.Set(6, 3, horn); s.Set(6, 2, horn); s.Set(5, 1, horn);
            s.Set(6, 5, U.Sh(c, 0.7f));
            // tail
            s.Rect(22, 6, 1, 5, U.Sh(c, 0.8f));
            s.Rect(22, 11, 1, 2, black);
            return s.Outline(OUT);
        }

        /// <summary>
        /// Builds a 16x13 side-view animal in two frames; frame 1 shortens the first and third legs
        /// by one row. Random(4) is reseeded on every call, so both frames share the same speckle.
        /// </summary>
        static Sprite MakeLemur(int frame)
        {
            Sprite s = new Sprite(16, 13);
            Random rnd = new Random(4);
            int fur = U.C(164, 158, 152), dark = U.C(30, 28, 28), cream = U.C(240, 240, 236);
            int legA = frame == 1 ? 1 : 0;
            s.Rect(5, 9, 1, 3 - legA, U.Sh(fur, 0.7f));
            s.Rect(7, 9, 1, 3, U.Sh(fur, 0.7f));
            s.Rect(10, 9, 1, 3 - legA, U.Sh(fur, 0.7f));
            s.Rect(11, 9, 1, 3, U.Sh(fur, 0.7f));
            s.EllS(8, 8, 4, 2.6f, fur, rnd, 0.1f);
            s.EllS(3.5f, 6, 2.6f, 2.3f, U.C(200, 196, 192), rnd, 0.05f);
            s.Set(2, 6, cream); s.Set(3, 7, cream); s.Set(2, 5, dark);
            s.Set(4, 5, U.C(230, 140, 30));
            s.Set(1, 6, dark); s.Set(4, 3, dark); s.Set(5, 3, fur);
            // ringed tail
            int[,] tail = { { 12, 7 }, { 13, 6 }, { 14, 5 }, { 14, 4 }, { 14, 3 }, { 14, 2 }, { 13, 1 }, { 13, 0 } };
            // The eight points climb from the rear of the body. Even points are dark and odd ones
            // cream, each 2 pixels wide, giving alternating rings.
            for (int i = 0; i < tail.GetLength(0); i++)
            {
                int c = i % 2 == 0 ? dark : cream;
                s.Set(tail[i, 0], tail[i, 1], c);
                s.Set(tail[i, 0] + 1, tail[i, 1], c);
            }
            return s.Outline(OUT);
        }

        /// <summary>
        /// Builds one top-down road vehicle of L x Wd pixels for types 0 to 3 and 12 to 15; any
        /// other type takes the default size and body colour. variant picks the body colour modulo
        /// each palette's length, and flash only affects the type 3 light bar.
        /// </summary>
        public static Sprite MakeCar(int type, int variant, bool flash)
        {
            int L, Wd, body, bodyHi;
            int[] bodies = { U.C(200, 40, 40), U.C(40, 80, 190), U.C(40, 140, 70), U.C(236, 236, 230), U.C(40, 40, 46), U.C(236, 190, 40) };
            int[] cream = { U.C(236, 236, 230), U.C(60, 140, 200), U.C(220, 200, 60) };
            // Sizes per type, with 24x13 as the fallback. With L = 24, the derived values below
            // are secLen = 10, gx = 15, hoodX = 17, wind = 15 and cab = 10.
            if (type == 2) { L = 32; Wd = 15; }
            else if (type == 3) { L = 25; Wd = 13; }
            else if (type == 12) { L = 28; Wd = 15; }
            else if (type == 13) { L = 28; Wd = 14; }
            else if (type == 14) { L = 25; Wd = 12; }
            else if (type == 15) { L = 26; Wd = 13; }
            else { L = 24; Wd = 13; }
            switch (type)
            {
                case 0: body = U.C(232, 220, 172); bodyHi = U.C(240, 232, 196); break;
                case 1: body = bodies[variant % bodies.Length]; bodyHi = U.Sh(body, 1.1f); break;
                case 2: body = cream[variant % cream.Length]; bodyHi = body; break;
                case 12: { int[] mc = { U.C(86, 100, 60), U.C(236, 236, 230), U.C(36, 36, 40), U.C(196, 170, 120) }; body = mc[variant % mc.Length]; bodyHi = U.Sh(body, 1.08f); break; }
                case 13: { int[] bc = { U.C(190, 40, 36), U.C(236, 236, 230), U.C(40, 80, 170), U.C(140, 140, 146) }; body = bc[variant % bc.Length]; bodyHi = U.Sh(body, 1.1f); break; }
                case 14: { int[] tc = { U.C(220, 30, 30), U.C(250, 200, 20), U.C(24, 24, 28), U.C(250, 120, 20) }; body = tc[variant % tc.Length]; bodyHi = U.Sh(body, 0.85f); break; }
                case 15: body = U.C(232, 186, 40); bodyHi = U.C(250, 214, 90); break;
                default: body = U.C(36, 56, 120); bodyHi = U.C(236, 236, 236); break;
            }
            Sprite s = new Sprite(L, Wd);
            int tyre = U.C(40, 58, 92), tyreH = U.C(110, 140, 180), hub = U.C(20, 20, 24);
            // Four 5x2 wheel blocks touch the top and bottom edges at x = 4 and x = L - 9. The
            // body then fills the inside, with a light top row and a dark bottom row.
            s.Rect(4, 0, 5, 2, hub);
            s.Rect(L - 9, 0, 5, 2, hub);
            s.Rect(4, Wd - 2, 5, 2, hub);
            s.Rect(L - 9, Wd - 2, 5, 2, hub);
            s.Rect(1, 1, L - 2, Wd - 2, body);
            for (int x = 1; x < L - 1; x++) { s.Set(x, 1, U.Sh(body, 1.22f)); s.Set(x, Wd - 2, U.Sh(body, 0.68f)); }
            // Setting the four body corners to 0 rounds them.
            s.Set(1, 1, 0); s.Set(L - 2, 1, 0); s.Set(1, Wd - 2, 0); s.Set(L - 2, Wd - 2, 0);
            // Type 2 carries a load of random 3x3 blocks spaced 3 or 4 pixels apart.
            // Random(variant + 11) gives each variant a stable load, and a front section follows
            // at columns 24 to 29.
            if (type == 2)
            {
                s.Rect(1, Wd / 2, L - 6, 1, U.C(200, 40, 40));
                s.Rect(3, 2, 21, Wd - 4, U.C(90, 60, 36));
                Random lr = new Random(variant + 11);
                int[] load = { U.C(200, 60, 60), U.C(60, 100, 200), U.C(230, 200, 80), U.C(140, 100, 60), U.C(90, 160, 90), U.C(220, 220, 210) };
                for (int x = 4; x < 23; x += 3 + lr.Next(2))
                    for (int y = 3; y < Wd - 4; y += 3 + lr.Next(2))
                    {
                        int col = load[lr.Next(load.Length)];
                        s.Rect(x, y, 3, 3, col);
                        s.Rect(x, y, 3, 1, U.Sh(col, 1.2f));
                        s.Rect(x + 2, y, 1, 3, U.Sh(col, 0.75f));
                    }
                s.Rect(24, 2, 2, Wd - 4, tyre);
                s.Rect(24, 2, 1, Wd - 4, tyreH);
                s.Rect(26, 2, 4, Wd - 4, U.Sh(body, 1.05f));
            }
            else
            {
                // Other types get a section from x = 5 of length L - 14 in bodyHi, a 2-wide band
                // before it, a 3-wide band after it, and a lighter 5-column hood at L - 7. For L =
                // 24 the section spans 5 to 14, the band after it starts at 15, and the hood
                // starts at 17.
                int axF = 3, axRw = 2, secX = 5, secLen = L - 14;
                int gx = secX + secLen;
                s.Rect(axF, 2, axRw, Wd - 4, tyre);
                s.Rect(secX, 2, secLen, Wd - 4, bodyHi);
                s.Rect(secX, 2, secLen, 1, U.Sh(bodyHi, 1.15f));
                s.Rect(secX, Wd - 3, secLen, 1, U.Sh(bodyHi, 0.8f));
                s.Rect(gx, 2, 3, Wd - 4, tyre);
                s.Rect(gx, 2, 1, Wd - 4, tyreH);
                int hoodX = L - 7;
                s.Rect(hoodX, 3, 5, Wd - 6, U.Sh(body, 1.07f));
                // Type 0 adds a 3-wide block on the section at x = 9.
                if (type == 0)
                {
                    s.Rect(9, 4, 3, Wd - 8, U.C(250, 220, 60));
                    s.Rect(9, 4, 3, 1, U.C(255, 250, 160));
                }
                // Type 12: dark slats every 3 columns across the section, edge rails, and a 2x5
                // dark block centred on the rear edge.
                if (type == 12)
                {
                    int x0 = 5;
                    for (int x = x0 + 1; x < x0 + secLen - 1; x += 3)
                    {
                        s.Rect(x, 3, 1, Wd - 6, U.C(60, 60, 66));
                    }
                    s.Rect(5, 3, secLen, 1, U.C(80, 80, 86));
                    s.Rect(5, Wd - 4, secLen, 1, U.C(80, 80, 86));
                    s.Rect(0, Wd / 2 - 2, 2, 5, U.C(24, 24, 28));
                    s.Set(0, Wd / 2, U.C(120, 120, 126));
                }
                // Type 13 covers the rear part, from x = 2 for L/2 - 1 columns, with ribs every 3
                // columns.
                if (type == 13)
                {
                    int tx = 2, tw = L / 2 - 1;
                    s.Rect(tx, 2, tw, Wd - 4, U.C(58, 50, 44));
                    for (int x = tx + 2; x < tw; x += 3)
                    {
                        s.Rect(x, 3, 1, Wd - 6, U.C(80, 70, 60));
                    }
                    s.Rect(tx, 2, tw, 1, U.Sh(body, 1.1f));
                    s.Rect(tx, Wd - 3, tw, 1, U.Sh(body, 0.8f));
                    s.Rect(tx, 2, 1, Wd - 4, U.Sh(body, 0.9f));
                }
                // Type 14: two full-length stripes on either side of the centre row, white unless
                // variant is 2, plus a dark rear strip.
                if (type == 14)
                {
                    int stripe = variant == 2 ? U.C(230, 30, 30) : U.C(245, 245, 245);
                    s.Rect(1, Wd / 2 - 1, L - 2, 1, stripe);
                    s.Rect(1, Wd / 2 + 1, L - 2, 1, stripe);
                    s.Rect(0, 1, 2, Wd - 2, U.C(30, 30, 34));
                }
                if (type == 15)
                {
                    s.Set(8, 3, U.C(255, 250, 210));
                    s.Set(9, 3, U.C(255, 250, 210));
                    s.Set(15, Wd - 4, U.C(255, 240, 170));
                    s.Set(L - 6, 4, U.C(255, 255, 230));
                    s.Rect(1, Wd / 2, L - 2, 1, U.C(200, 150, 20));
                }
                // Type 3 gets a two-half light bar, and flash swaps which half is bright. Build
                // makes variant 1 the flashing phase, so switching between variants 0 and 1
                // animates it.
                if (type == 3)
                {
                    int red = flash ? U.C(255, 60, 60) : U.C(120, 20, 20);
                    int blue = flash ? U.C(60, 60, 120) : U.C(80, 140, 255);
                    s.Rect(10, 2, 3, (Wd - 4) / 2, red);
                    s.Rect(10, 2 + (Wd - 4) / 2, 3, Wd - 4 - (Wd - 4) / 2, blue);
                    s.Rect(5, 1, 3, 1, U.C(240, 240, 240));
                    s.Rect(5, Wd - 2, 3, 1, U.C(200, 200, 200));
                }
            }
            // Light columns at both ends between rows 3 and Wd - 4, with the one at x = 1 shaded.
            for (int y = 3; y < Wd - 3; y++)
            {
                s.Set(L - 2, y, U.C(196, 198, 206));
                s.Set(1, y, U.Sh(U.C(196, 198, 206), 0.8f));
            }
            s.Set(6, 0, U.C(120, 120, 128));
            s.Set(L - 7, 0, U.C(120, 120, 128));
            s.Set(6, Wd - 1, U.C(120, 120, 128));
            s.Set(L - 7, Wd - 1, U.C(120, 120, 128));
            // Non-type-2 vehicles get edge marks at the column L - 9 and at the section centre 5 +
            // (L - 14)/2; type 2 gets a dark rear strip with two lighter pixels instead.
            if (type != 2)
            {
                int wind = L - 9;
                s.Set(wind, 0, body); s.Set(wind, Wd - 1, U.Sh(body, 0.7f));
                int cab = 5 + (L - 14) / 2;
                s.Set(cab, 1, U.Sh(body, 0.75f)); s.Set(cab, Wd - 2, U.Sh(body, 0.5f));
                s.Set(wind + 1, 3, U.C(170, 200, 230)); s.Set(wind + 2, 4, U.C(140, 170, 210));
            }
            else
            {
                s.Rect(1, 3, 1, Wd - 6, U.C(80, 80, 86));
                s.Set(2, 4, U.C(150, 150, 156)); s.Set(2, Wd - 5, U.C(150, 150, 156));
            }
            // Pixel pairs at columns L - 2 and L - 3 and at columns 1 and 2 mark lights at the two
            // ends of the vehicle.
            s.Set(L - 2, 2, U.C(255, 250, 200)); s.Set(L - 2, Wd - 3, U.C(255, 250, 200));
            s.Set(L - 3, 2, U.C(230, 220, 170)); s.Set(L - 3, Wd - 3, U.C(230, 220, 170));
            s.Set(1, 2, U.C(210, 30, 30)); s.Set(1, Wd - 3, U.C(210, 30, 30));
            s.Set(2, 2, U.C(240, 140, 40)); s.Set(2, Wd - 3, U.C(240, 140, 40));
            return s.Outline(U.C(16, 16, 20));
        }

        /// <summary>
        /// Builds an 18x8 top-down motorbike with the headlight at the right end. rider -1 gives an
        /// empty bike, 0 uses the Rider fields, and any other value gives a fixed rider. v picks
        /// the bike colour modulo 4.
        /// </summary>
        static Sprite MakeMoto(int v, int rider)
        {
            int[] bikes = { U.C(200, 30, 30), U.C(34, 34, 40), U.C(40, 90, 200), U.C(230, 230, 226) };
            Sprite s = new Sprite(18, 8);
            int body = bikes[v % bikes.Length];
            int blk = U.C(22, 22, 26), metal = U.C(150, 150, 158);
            // wheels
            s.Rect(0, 3, 4, 2, blk); s.Rect(14, 3, 4, 2, blk);
            s.Set(1, 3, U.C(70, 70, 76)); s.Set(15, 3, U.C(70, 70, 76));
            // fairing
            s.Rect(4, 2, 9, 4, body);
            s.Rect(4, 2, 9, 1, U.Sh(body, 1.25f));
            s.Rect(4, 5, 9, 1, U.Sh(body, 0.7f));
            // seat
            s.Rect(5, 3, 5, 2, U.C(30, 26, 24)); s.Rect(5, 3, 5, 1, U.C(60, 54, 50));
            s.Rect(10, 2, 3, 4, U.Sh(body, 1.1f));
            s.Set(11, 3, U.Sh(body, 1.4f));
            // handlebar
            s.Rect(13, 0, 1, 8, metal);
            s.Set(13, 0, U.C(40, 40, 40)); s.Set(13, 7, U.C(40, 40, 40));
            // headlight
            s.Set(17, 3, U.C(255, 250, 200)); s.Set(17, 4, U.C(255, 250, 200));
            s.Set(3, 3, U.C(220, 30, 30)); s.Set(3, 4, U.C(220, 30, 30));
            s.Rect(2, 5, 3, 1, U.C(120, 120, 128));
            if (rider >= 0)
            {
                int sh = rider == 0 ? RiderShirt : U.C(60, 120, 210);
                int skin = rider == 0 ? RiderSkin : U.C(118, 78, 52);
                int helm = rider == 0 ? RiderHelm : U.C(230, 196, 60);
                Random r = new Random(3);
                // Random(3) is reseeded on every call, so every rider's body speckle is identical.
                s.EllS(7.5f, 4, 2.6f, 3.7f, sh, r, 0.05f);
                // arms on handlebars
                s.Line(9, 1, 12, 0, skin, 1);
                s.Line(9, 6, 12, 7, skin, 1);
                s.Ell(9, 4, 2.2f, 2.2f, helm);
                s.Set(8, 3, U.Sh(helm, 1.5f));
                s.Set(10, 3, U.C(60, 80, 110));
                s.Set(10, 4, U.C(60, 80, 110));
            }
            return s.Outline(U.C(16, 16, 20));
        }

        /// <summary>
        /// Builds a 30x16 top-down helicopter: rotor tips on rows 1 and 14, a tail boom from x = 1
        /// to 13 with a fin at its left end, the cabin ellipse centred at x = 19.5, and a glass
        /// nose around x = 25. v picks the body colour modulo 3.
        /// </summary>
        static Sprite MakeHeli(int v)
        {
            int[] cols = { U.C(210, 40, 40), U.C(40, 90, 190), U.C(240, 190, 40) };
            int body = cols[v % cols.Length];
            int white = U.C(240, 240, 236), blk = U.C(50, 50, 56), glass = U.C(70, 130, 190);
            Sprite s = new Sprite(30, 16);
            Random r = new Random(v + 9);
            s.Rect(13, 1, 15, 1, blk);
            s.Rect(13, 14, 15, 1, blk);
            s.Rect(16, 2, 1, 2, blk); s.Rect(24, 2, 1, 2, blk);
            s.Rect(16, 12, 1, 2, blk); s.Rect(24, 12, 1, 2, blk);
            s.Rect(1, 7, 13, 2, body);
            s.Rect(1, 7, 13, 1, U.Sh(body, 1.3f));
            s.Rect(0, 4, 3, 8, U.Sh(body, 0.8f));
            s.Rect(1, 2, 1, 12, blk);
            s.EllS(19.5f, 8, 9, 5.5f, body, r, 0.05f);
            s.Rect(12, 7, 14, 2, white);
            s.Ell(25, 8, 3.5f, 4, glass);
            s.Set(25, 6, U.C(190, 230, 255)); s.Set(26, 7, U.C(150, 200, 240));
            s.Ell(19, 8, 1.6f, 1.6f, blk);
            return s.Outline(U.C(16, 16, 20));
        }

        /// <summary>
        /// Builds a 28x12 boat whose hull keeps full height up to x = 17 and then tapers linearly.
        /// Half-height is h = (int)(5.5·taper + 0.5), so at x = 23 taper = 0.5 and h = 3, covering
        /// rows 3 to 8.
        /// </summary>
        static Sprite MakeBoat(int v)
        {
            int[] cols = { U.C(240, 240, 236), U.C(60, 130, 200), U.C(220, 70, 50) };
            int body = cols[v % cols.Length];
            int wood = U.C(150, 100, 60), dark = U.C(50, 40, 34);
            Sprite s = new Sprite(28, 12);
            // hull
            for (int x = 0; x < 28; x++)
            {
                float taper = x < 18 ? 1f : 1 - (x - 18) / 10f;
                int h = (int)(5.5f * taper + 0.5f);
                for (int y = 6 - h; y < 6 + h; y++)
                {
                    // The top and bottom edge rows and column 0 use the body colour, lit above the
                    // centre row and shaded below it; the interior is wood.
                    bool edge = y == 6 - h || y == 5 + h || x == 0;
                    s.Set(x, y, edge ? U.Sh(body, y < 6 ? 1.2f : 0.7f) : wood);
                }
            }
            s.Rect(4, 4, 2, 4, U.Sh(wood, 0.75f));
            s.Rect(11, 4, 2, 4, U.Sh(wood, 0.75f));
            s.Rect(1, 4, 3, 4, dark);
            s.Rect(0, 5, 1, 2, U.C(90, 90, 96));
            s.Rect(19, 5, 4, 2, U.Sh(body, 0.9f));
            return s.Outline(U.C(20, 24, 30));
        }

        /// <summary>
        /// Builds a 62x54 top-down plane with the nose at the right (x = 55) and the wings and tail
        /// mirrored about the fuselage. Each pass of the wing and fin loops draws one horizontal
        /// span.
        /// </summary>
        static Sprite MakePlane()
        {
            Sprite s = new Sprite(62, 54);
            int cream = U.C(242, 242, 238), grey = U.C(170, 174, 184), red = U.C(200, 30, 40);
            int green = U.C(30, 140, 70), blk = U.C(40, 60, 90);
            // Wing rows 3 to 23 and their mirrors 53 - y: t falls from 1 at row 3 to 0 at row 23.
            // The span grows from columns 16–22 at the tip (width 7) to 24–35 at the root (width
            // 12), Max keeps at least 2 pixels, and the mirrored side is shaded 0.92.
            for (int y = 3; y <= 23; y++)
            {
                float t = (23 - y) / 20f;
                int x0 = (int)(24f - t * 8);
                int x1 = (int)(36f - t * 13);
                s.Rect(x0, y, Math.Max(2, x1 - x0), 1, y == 3 ? grey : cream);
                s.Rect(x0, 53 - y, Math.Max(2, x1 - x0), 1, y == 3 ? grey : U.Sh(cream, 0.92f));
            }
            s.Rect(26, 11, 6, 4, grey);
            s.Rect(26, 39, 6, 4, grey);
            s.Rect(31, 12, 1, 2, U.C(60, 60, 66));
            s.Rect(31, 40, 1, 2, U.C(60, 60, 66));
            // tail fin
            for (int y = 14; y <= 23; y++)
            {
                // Fin rows 14 to 23: at row 14, t = 1 gives columns 3 to 6; at row 23, t = 0 gives
                // columns 4 to 10.
                float t = (23 - y) / 9f;
                int x0 = (int)(4f - t * 1);
                int x1 = (int)(11f - t * 4);
                s.Rect(x0, y, x1 - x0, 1, cream);
                s.Rect(x0, 53 - y, x1 - x0, 1, U.Sh(cream, 0.92f));
            }
            // Fuselage covers rows 23 to 30 across columns 3 to 54, with the nose ellipse at 55
            // and a dot every 3 columns on row 24 from 10 to 49.
            s.Rect(3, 23, 52, 8, cream);
            s.Rect(3, 23, 52, 1, U.C(255, 255, 255));
            s.Rect(3, 30, 52, 1, U.Sh(cream, 0.8f));
            s.Ell(55, 27, 5, 4, cream);
            s.Rect(56, 25, 2, 4, blk);
            for (int x = 10; x < 52; x += 3) s.Set(x, 24, blk);
            // stripes
            s.Rect(3, 27, 50, 1, red);
            s.Rect(3, 28, 50, 1, green);
            // tail stripe
            s.Rect(1, 25, 10, 4, red);
            return s.Outline(U.C(30, 30, 36));
        }

        /// <summary>
        /// Builds weapon sprite i; indexes 1 to 9 have their own shapes, and anything else,
        /// including 0, takes the default. Build asks for 0 to 9.
        /// </summary>
        static Sprite MakeWeapon(int i)
        {
            Sprite s;
            int blk = U.C(40, 40, 46);
            int met = U.C(96, 98, 108), wood = U.C(140, 86, 44), shine = U.C(206, 212, 220);
            switch (i)
            {
                case 1: // machete
                    s = new Sprite(16, 5);
                    s.Rect(0, 1, 5, 3, wood);
                    s.Rect(0, 1, 5, 1, U.Sh(wood, 1.25f));
                    s.Rect(5, 0, 1, 5, met);
                    s.Rect(6, 1, 9, 2, shine);
                    s.Rect(6, 1, 9, 1, U.C(245, 248, 252));
                    s.Rect(6, 3, 7, 1, U.Sh(shine, 0.75f));
                    s.Set(15, 1, shine);
                    break;
                case 2: // pistol
                    s = new Sprite(12, 8);
                    s.Rect(0, 0, 12, 3, blk);
                    s.Rect(0, 0, 12, 1, met);
                    s.Rect(1, 3, 4, 5, U.C(64, 46, 34));
                    s.Rect(1, 3, 1, 5, U.C(90, 66, 48));
                    s.Rect(5, 3, 3, 1, blk);
                    s.Set(7, 4, blk);
                    break;
                case 3: // ak-47
                    s = new Sprite(24, 6);
                    s.Rect(0, 1, 8, 4, wood);
                    s.Rect(0, 1, 8, 1, U.Sh(wood, 1.25f));
                    s.Rect(8, 1, 16, 2, blk);
                    s.Rect(8, 1, 16, 1, met);
                    s.Rect(12, 3, 6, 2, U.Sh(wood, 0.9f));
                    s.Rect(8, 3, 2, 2, blk);
                    break;
                case 5: // grenade launcher
                    s = new Sprite(28, 9);
                    s.Rect(0, 2, 22, 5, U.C(84, 96, 52));
                    s.Rect(0, 2, 22, 1, U.C(120, 134, 76));
                    s.Rect(0, 6, 22, 1, U.C(54, 62, 34));
                    s.Rect(0, 1, 3, 7, U.C(60, 66, 40));
                    s.Rect(19, 1, 3, 7, U.C(60, 66, 40));
                    s.Rect(22, 3, 4, 3, U.C(200, 60, 40));
                    s.Set(26, 4, U.C(230, 90, 60));
                    s.Set(27, 4, U.C(180, 40, 30));
                    s.Rect(8, 7, 2, 2, blk);
                    s.Rect(12, 7, 2, 2, blk);
                    s.Rect(10, 0, 4, 2, blk);
                    break;
                case 4: // m16
                    s = new Sprite(24, 9);
                    s.Rect(0, 1, 7, 3, wood);
                    s.Rect(0, 1, 7, 1, U.Sh(wood, 1.25f));
                    s.Rect(7, 0, 8, 3, blk);
                    s.Rect(7, 0, 8, 1, met);
                    s.Rect(15, 1, 9, 1, blk);
                    s.Rect(15, 0, 4, 1, wood);
                    s.Rect(8, 3, 2, 3, U.Sh(wood, 0.8f));
                    s.Rect(11, 3, 2, 2, blk);
                    s.Rect(12, 5, 2, 2, blk);
                    s.Rect(13, 7, 2, 2, blk);
                    break;
                case 6:
                    s = new Sprite(16, 10);
                    s.Rect(0, 1, 13, 4, blk);
                    s.Rect(0, 1, 13, 1, met);
                    s.Rect(13, 2, 3, 1, blk);
                    s.Rect(5, 5, 3, 5, U.C(30, 30, 34));
                    s.Rect(5, 5, 1, 5, met);
                    s.Rect(1, 5, 2, 2, blk);
                    break;
                case 7: // sniper
                    s = new Sprite(30, 8);
                    s.Rect(0, 3, 9, 4, wood);
                    s.Rect(0, 3, 9, 1, U.Sh(wood, 1.25f));
                    s.Rect(9, 3, 8, 3, blk);
                    s.Rect(17, 4, 13, 1, blk);
                    s.Rect(9, 0, 8, 2, U.C(30, 30, 36));
                    s.Set(9, 0, U.C(120, 200, 240));
                    s.Rect(12, 2, 1, 1, blk);
                    s.Rect(10, 6, 2, 2, blk);
                    break;
                case 8: // law rocket launcher
                    s = new Sprite(24, 10);
                    s.Rect(0, 2, 7, 7, U.C(190, 40, 30));
                    s.Rect(0, 2, 7, 1, U.C(230, 90, 70));
                    s.Rect(7, 4, 12, 3, met);
                    s.Rect(7, 4, 12, 1, shine);
                    s.Rect(19, 3, 3, 5, blk);
                    s.Set(22, 5, U.C(255, 170, 40));
                    s.Set(23, 5, U.C(255, 220, 90));
                    s.Rect(10, 7, 2, 3, blk);
                    break;
                case 9:
                    s = new Sprite(9, 11);
                    s.Ell(4, 6.5f, 4, 4.2f, U.C(70, 90, 48));
                    s.Rect(2, 4, 5, 1, U.C(110, 134, 76));
                    s.Rect(1, 6, 7, 1, U.C(46, 60, 32));
                    s.Rect(1, 8, 7, 1, U.C(46, 60, 32));
                    s.Rect(3, 0, 3, 2, met);
                    s.Rect(6, 1, 2, 4, shine);
                    s.Set(1, 1, U.C(220, 200, 80));
                    s.Set(2, 1, U.C(220, 200, 80));
                    break;
                default: // rock
                    s = new Sprite(10, 9);
                    int r = U.C(140, 96, 64);
                    s.Ell(5, 4.5f, 4.5f, 4, r);
                    s.Rect(2, 2, 6, 1, U.Sh(r, 1.2f));
                    for (int k = 0; k < 3; k++) s.Set(3 + k * 2, 3, U.Sh(r, 0.7f));
                    break;
            }
            return s.Outline(OUT);
        }

        /// <summary>
        /// Returns a copy of t whose rows above top = (int)(H·part) are shifted sideways: the upper
        /// half of that band by 2·dir, the rest by dir, and lower rows not at all. For H = 46 and
        /// part 0.35, top = 16, so rows 0 to 7 move 2 pixels and rows 8 to 15 move 1. part 0 shifts
        /// nothing.
        /// </summary>
        static Sprite Sway(Sprite t, int dir, float part)
        {
            Sprite s = new Sprite(t.W, t.H);
            int top = (int)(t.H * part);
            for (int y = 0; y < t.H; y++)
            {
                int sh = y < top ? dir * (y < top / 2 ? 2 : 1) : 0;
                for (int x = 0; x < t.W; x++) s.Set(x + sh, y, t.Get(x, y));
            }
            return s;
        }

        /// <summary>
        /// Copies a sprite's pixel array into a new 32-bit ARGB Bitmap that the caller owns.
        /// Marshal.Copy writes s.P straight from Scan0. This matches because each row of a 32bpp
        /// bitmap is exactly W·4 bytes, so P must hold W·H values in row order, each taken as one
        /// ARGB pixel.
        /// </summary>
        public static Bitmap ToBmp(Sprite s)
        {
            Bitmap b = new Bitmap(s.W, s.H, PixelFormat.Format32bppArgb);
            BitmapData d = b.LockBits(new Rectangle(0, 0, s.W, s.H), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            Marshal.Copy(s.P, 0, d.Scan0, s.P.Length);
            b.UnlockBits(d);
            return b;
        }

        /// <summary>
        /// Fills every public sprite array; it must run before anything reads them and before
        /// SetPlayer. All Randoms here are seeded, so repeated runs give identical art.
        /// </summary>
        public static void Build()
        {
            Weapon = new Sprite[10];
            WeaponBmp = new Bitmap[10];
            // Each weapon gets its Sprite and a Bitmap copy at the same index.
            for (int i = 0; i < 10; i++) { Weapon[i] = MakeWeapon(i); WeaponBmp[i] = ToBmp(Weapon[i]); }
            MotoRider = new Sprite[2][][];
            // Motorbike riders are built here; rider 0 uses the initial Rider field values until
            // SetPlayer rebuilds that set.
            for (int rider = 0; rider < 2; rider++)
            {
                MotoRider[rider] = new Sprite[4][];
                for (int v = 0; v < 4; v++)
                {
                    Sprite mb = MakeMoto(v, rider);
                    MotoRider[rider][v] = new Sprite[64];
                    // The rotation step is 2π/64 radians (5.625 degrees), so heading i is an angle
                    // of i·5.625 degrees and index 16 is a quarter turn.
                    for (int i = 0; i < 64; i++) MotoRider[rider][v][i] = mb.Rotate(i * Math.PI * 2 / 64);
                }
            }

            // Only types 0 to 8 are made; entries 9 to 18 stay null.
            Tile = new Sprite[19][];
            foreach (int t in new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8 })
            {
                Tile[t] = new Sprite[4];
                for (int v = 0; v < 4; v++) Tile[t][v] = MakeTile(t, v);
            }
            Roof = new Sprite[5][];
            for (int r = 0; r < 5; r++)
            {
                Roof[r] = new Sprite[2];
                for (int v = 0; v < 2; v++) Roof[r][v] = MakeRoof(r, v);
            }
            FacU = new Sprite[5, 8];
            FacL = new Sprite[5, 8, 2];
            // All 40 roof and wall pairs get an upper tile and both lower tiles.
            for (int r = 0; r < 5; r++)
                for (int w = 0; w < 8; w++)
                {
                    FacU[r, w] = MakeFacU(r, w);
                    for (int d = 0; d < 2; d++) FacL[r, w, d] = MakeFacL(r, w, d);
                }
            Stall = new Sprite[5];
            for (int v = 0; v < 5; v++) Stall[v] = MakeStall(v);
            Well = MakeWell();
            Tree = new Sprite[7];
            TreeSway = new Sprite[7][];
            // Tree v is MakeTree(12 + v), so Tree[4] comes from the default case (t = 16). Sway
            // index sw maps to dir -1, 0 and 1. Trees 5 and 6 use part 0, so their three entries
            // are unshifted copies; tree 0 moves its top 35% and the others their top 55%.
            for (int v = 0; v < 7; v++)
            {
                Tree[v] = MakeTree(12 + v);
                TreeSway[v] = new Sprite[3];
                for (int sw = 0; sw < 3; sw++)
                    TreeSway[v][sw] = Sway(Tree[v], sw - 1, v >= 5 ? 0f : v == 0 ? 0.35f : 0.55f);
            }
            // Lamp, Money and Cross are drawn inline here; Cross is left without an outline.
            Lamp = new Sprite(5, 24);
            Lamp.Rect(2, 4, 1, 20, U.C(70, 74, 80));
            Lamp.Rect(1, 22, 3, 2, U.C(60, 60, 66));
            Lamp.Rect(0, 1, 5, 3, U.C(60, 60, 66));
            Lamp.Rect(1, 3, 3, 1, U.C(255, 240, 170));
            Lamp = Lamp.Outline(OUT);
            Money = new Sprite(9, 6);
            Money.Rect(0, 0, 9, 6, U.C(110, 180, 110));
            Money.Rect(1, 1, 7, 4, U.C(80, 150, 90));
            Money.Ell(4.5f, 3f, 1.5f, 1.5f, U.C(220, 240, 200));
            Money = Money.Outline(OUT);
            Cross = new Sprite(14, 14);
            Cross.Rect(0, 0, 14, 14, U.C(250, 250, 250));
            Cross.Rect(5, 2, 4, 10, U.C(220, 30, 40));
            Cross.Rect(2, 5, 10, 4, U.C(220, 30, 40));

            // A single seeded Random supplies every random look, so the order of the cr calls
            // below decides all of them; adding or reordering a call changes every later look.
            Random cr = new Random(2024);
            int[] skD = { U.C(124, 82, 56), U.C(98, 64, 44), U.C(146, 102, 70), U.C(84, 54, 38), U.C(160, 118, 84), U.C(186, 142, 104), U.C(200, 158, 120) };
            int[] skL = { U.C(240, 204, 178), U.C(232, 190, 160), U.C(248, 218, 196), U.C(226, 178, 146) };
            int[] hr = { U.C(26, 20, 18), U.C(96, 62, 34), U.C(214, 178, 90), U.C(150, 70, 30), U.C(60, 40, 26) };
            int[] shirts = { U.C(220, 60, 60), U.C(60, 120, 210), U.C(240, 200, 60), U.C(60, 170, 90), U.C(240, 240, 236),
                U.C(230, 120, 40), U.C(140, 80, 170), U.C(60, 190, 190), U.C(200, 90, 140), U.C(110, 110, 120) };
            int[] pantsD = { U.C(50, 70, 120), U.C(60, 56, 50), U.C(120, 100, 70), U.C(40, 40, 44), U.C(90, 110, 80) };
            int[] pantsB = { U.C(220, 80, 110), U.C(80, 120, 220), U.C(240, 170, 50), U.C(120, 180, 90), U.C(170, 60, 140) };
            // Looks 0, 1 and NLOOK - 1 are fixed; the rest are drawn from the arrays above.
            NLOOK = 30;
            Person = new Sprite[NLOOK][][];
            Lying = new Sprite[NLOOK];
            for (int l = 0; l < NLOOK; l++)
            {
                int skin, shirt, pants; int hat, hatCol; bool lamba, dress = false;
                int hairC = U.C(26, 20, 18);
                if (l == 0) { skin = U.C(0x76, 0x4E, 0x34); shirt = U.C(0xD6, 0x28, 0x2C); pants = U.C(0x2E, 0x42, 0x78); hat = 2; hatCol = U.C(30, 30, 34); lamba = false; dress = false; }
                else if (l == 1) { skin = U.C(0x6E, 0x48, 0x32); shirt = U.C(0x2C, 0x46, 0x82); pants = U.C(0x1E, 0x2C, 0x5A); hat = 2; hatCol = U.C(0x1E, 0x2C, 0x5A); lamba = false; dress = false; }
                else if (l == NLOOK - 1) { skin = U.C(0x60, 0x3E, 0x2A); shirt = U.C(0x46, 0x38, 0x28); pants = U.C(0x22, 0x1E, 0x1C); hat = 2; hatCol = U.C(0xB4, 0x1E, 0x1E); lamba = false; dress = false; }
                else
                {
                    // Every third look (3, 6, …, 27) takes a light skin and a random hair colour
                    // from hr; the others keep the default hair colour.
                    bool light = (l % 3 == 0);
                    skin = light ? skL[cr.Next(skL.Length)] : skD[cr.Next(skD.Length)];
                    if (light) hairC = hr[cr.Next(hr.Length)];
                    // A dress comes up one time in three and then takes trousers from pantsB. Hat
                    // style is 1 for r 0 to 3, 2 for r 4 to 5 and 0 otherwise, so 40%, 20% and
                    // 40%. A lamba comes up 3 times in 10.
                    dress = cr.Next(3) == 0;
                    shirt = shirts[cr.Next(shirts.Length)];
                    pants = dress ? pantsB[cr.Next(pantsB.Length)] : pantsD[cr.Next(pantsD.Length)];
                    int r = cr.Next(10);
                    hat = r < 4 ? 1 : r < 6 ? 2 : 0;
                    hatCol = hat == 1 ? U.C(222, 200, 140) : shirts[cr.Next(shirts.Length)];
                    lamba = cr.Next(10) < 3;
                }
                // Same four-step layout as BuildPerson, with step 2 sharing the step 0 object.
                Person[l] = new Sprite[3][];
                for (int d = 0; d < 3; d++)
                {
                    Person[l][d] = new Sprite[4];
                    Person[l][d][0] = MakePerson(d, 0, skin, shirt, pants, hat, hatCol, lamba, hairC, dress);
                    Person[l][d][1] = MakePerson(d, 1, skin, shirt, pants, hat, hatCol, lamba, hairC, dress);
                    Person[l][d][2] = Person[l][d][0];
                    Person[l][d][3] = MakePerson(d, 2, skin, shirt, pants, hat, hatCol, lamba, hairC, dress);
                }
                Lying[l] = Person[l][0][0].Rot90();
            }
            // Both teams share skin and hair and use hat style 0.
            Team = new Sprite[2][][];
            for (int t = 0; t < 2; t++)
            {
                Team[t] = new Sprite[3][];
                int sh = t == 0 ? U.C(210, 40, 40) : U.C(40, 90, 200);
                int pants = t == 0 ? U.C(30, 140, 70) : U.C(240, 240, 240);
                for (int d = 0; d < 3; d++)
                {
                    Team[t][d] = new Sprite[4];
                    Team[t][d][0] = MakePerson(d, 0, U.C(110, 72, 50), sh, pants, 0, 0, false, U.C(26, 20, 18), false);
                    Team[t][d][1] = MakePerson(d, 1, U.C(110, 72, 50), sh, pants, 0, 0, false, U.C(26, 20, 18), false);
                    Team[t][d][2] = Team[t][d][0];
                    Team[t][d][3] = MakePerson(d, 2, U.C(110, 72, 50), sh, pants, 0, 0, false, U.C(26, 20, 18), false);
                }
            }
            // Worker and Soldier differ only in their colours; both wear hat style 2.
            Worker = new Sprite[3][];
            for (int d = 0; d < 3; d++)
            {
                int skin = U.C(118, 80, 56), shirt = U.C(40, 130, 70), pants = U.C(30, 100, 56);
                Worker[d] = new Sprite[4];
                Worker[d][0] = MakePerson(d, 0, skin, shirt, pants, 2, U.C(240, 200, 40), false, U.C(26, 20, 18), false);
                Worker[d][1] = MakePerson(d, 1, skin, shirt, pants, 2, U.C(240, 200, 40), false, U.C(26, 20, 18), false);
                Worker[d][2] = Worker[d][0];
                Worker[d][3] = MakePerson(d, 2, skin, shirt, pants, 2, U.C(240, 200, 40), false, U.C(26, 20, 18), false);
            }
            Soldier = new Sprite[3][];
            for (int d = 0; d < 3; d++)
            {
                int skin = U.C(112, 74, 50), shirt = U.C(110, 120, 70), pants = U.C(90, 100, 58);
                Soldier[d] = new Sprite[4];
                Soldier[d][0] = MakePerson(d, 0, skin, shirt, pants, 2, U.C(200, 30, 40), false, U.C(26, 20, 18), false);
                Soldier[d][1] = MakePerson(d, 1, skin, shirt, pants, 2, U.C(200, 30, 40), false, U.C(26, 20, 18), false);
                Soldier[d][2] = Soldier[d][0];
                Soldier[d][3] = MakePerson(d, 2, skin, shirt, pants, 2, U.C(200, 30, 40), false, U.C(26, 20, 18), false);
            }
            Zebu = new Sprite[4][];
            for (int v = 0; v < 4; v++)
            {
                Zebu[v] = new Sprite[2];
                for (int fr = 0; fr < 2; fr++) Zebu[v][fr] = MakeZebu(v, fr);
            }
            Lemur = new Sprite[2];
            for (int fr = 0; fr < 2; fr++) Lemur[fr] = MakeLemur(fr);
            // Variant count per vehicle type. Several match palette sizes inside the makers: 6
            // bodies for type 1; 3 for types 2, 5 and 6; 4 for types 4 and 12 to 14. Type 3 has 2
            // for its two light phases. The counts total 51 base sprites, or 3264 rotated ones.
            int[] counts = { 1, 6, 3, 2, 4, 3, 3, 3, 3, 4, 4, 2, 4, 4, 4, 1 };
            Car = new Sprite[counts.Length][][];
            PlaneE = MakePlane();
            PlaneS = PlaneE.Rotate(Math.PI * 0.5);
            for (int t = 0; t < counts.Length; t++)
            {
                Car[t] = new Sprite[counts[t]][];
                for (int v = 0; v < counts[t]; v++)
                {
                    // Dispatch by type: 12 and above use MakeCar, 11 XArt.Tank, 7 to 10 TArt.Make,
                    // 6 the boat, 5 the helicopter, 4 a riderless motorbike, and 0 to 3 MakeCar,
                    // with flash on only for type 3 variant 1.
                    Sprite bs = t >= 12 ? MakeCar(t, v, false) : t == 11 ? XArt.Tank(v) : t >= 7 ? TArt.Make(t, v) : t == 6 ? MakeBoat(v) : t == 5 ? MakeHeli(v) : t == 4 ? MakeMoto(v, -1) : MakeCar(t, v, t == 3 && v == 1);
                    Car[t][v] = new Sprite[64];
                    for (int i = 0; i < 64; i++) Car[t][v][i] = bs.Rotate(i * Math.PI * 2 / 64);
                }
            }
        }

        static Sprite[][] vipSpr;

        /// <summary>
        /// Returns one step of a fixed-look figure built on first call through BuildPerson. Its
        /// slots select skin 5, hair only, hair 0, cloth 1 for both the hat and shirt slots,
        /// trousers 3, and no lamba or dress. d is 0 to 2 and fr 0 to 3.
        /// </summary>
        public static Sprite Vip(int d, int fr)
        {
            if (vipSpr == null) vipSpr = BuildPerson(new int[] { 5, 0, 0, 1, 1, 0, 3, 0 });
            return vipSpr[d][fr];
        }
        static Sprite towerSpr;

        /// <summary>
        /// Builds, once, a 112x210 tower: a glass body on rows 26 to 173, a strip down the left,
        /// two stepped blocks and a mast on top, and a base block on rows 174 to 209. Random(5)
        /// fixes which panes are lit.
        /// </summary>
        public static Sprite RedlandTower()
        {
            if (towerSpr != null) return towerSpr;
            int w = 112, h = 210;
            Sprite s = new Sprite(w, h);
            Random rnd = new Random(5);
            int glass = U.C(70, 122, 156), frame = U.C(200, 206, 214), crimson = U.C(196, 34, 44), baseCol = U.C(214, 206, 192);
            for (int y = 26; y < h - 36; y++)
            {
                for (int x = 8; x < w - 8; x++)
                {
                    float dx = (x - 8f) / (w - 16f);
                    float shade = 1.15f - 0.45f * dx;
                    // A diagonal highlight band appears where (x + 2y) mod 37 is below 6. Frame
                    // lines take priority, first every 5th row from 26, then every 8th column from
                    // 8. Only the remaining glass has a 1 in 60 chance of a lit pane.
                    if ((x + y * 2) % 37 < 6) shade += 0.18f;
                    int c = U.Sh(glass, shade);
                    if ((y - 26) % 5 == 0) c = U.Sh(frame, shade * 0.85f);
                    else if ((x - 8) % 8 == 0) c = U.Sh(frame, shade * 0.75f);
                    else if (rnd.Next(60) == 0) c = U.C(255, 236, 160);
                    s.Set(x, y, c);
                }
            }
            // A 6-wide strip on columns 16 to 21, and a darker column at w - 9.
            for (int y = 26; y < h - 36; y++)
            {
                s.Rect(16, y, 6, 1, U.Sh(crimson, (y % 5 == 0) ? 0.8f : 1f));
                s.Set(w - 9, y, U.Sh(glass, 0.6f));
            }
            s.Rect(14, 14, w - 28, 12, U.Sh(frame, 0.95f));
            s.Rect(14, 14, w - 28, 3, crimson);
            s.Rect(14, 23, w - 28, 3, U.Sh(frame, 0.7f));
            s.Rect(30, 6, w - 60, 8, U.Sh(glass, 0.9f));
            s.Rect(30, 6, w - 60, 2, crimson);
            s.Rect(w / 2 - 1, 0, 2, 6, U.C(90, 90, 96));
            s.Set(w / 2, 0, U.C(255, 40, 40));
            // Base shade falls from 1.1 at the left to about 0.8 at the right.
            for (int y = h - 36; y < h; y++)
                for (int x = 2; x < w - 2; x++)
                    s.Set(x, y, U.Sh(baseCol, 1.1f - 0.3f * (x / (float)w)));
            // Five 14x10 windows at columns 8, 28, 48, 68 and 88, then a band, a door on columns
            // 46 to 65 with a centre bar, and a dark bottom line.
            for (int i = 0; i < 5; i++) s.Rect(8 + i * 20, h - 30, 14, 10, U.Sh(glass, 1.2f));
            s.Rect(40, h - 20, w - 80, 4, crimson);
            s.Rect(38, h - 21, w - 76, 1, U.Sh(crimson, 0.6f));
            s.Rect(46, h - 16, 20, 16, U.C(40, 64, 84));
            s.Rect(55, h - 16, 2, 16, U.C(150, 170, 186));
            s.Rect(2, h - 2, w - 4, 2, U.Sh(baseCol, 0.6f));
            towerSpr = s.Outline(OUT);
            return towerSpr;
        }
    }
}
