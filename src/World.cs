/*
 * The island map every part of the game reads: an N x N grid of 16 px tiles, T the tile type and M
 * a meta byte per tile, shaped on Madagascar by MadaLand. Gen lays out the land, Tana's street grid
 * (LX/LY) with its named places, the airport of Ivato, the twelve other towns, the national roads
 * (also kept as the road graph nodes/edges that cars walk), docks, pens, fuel stations, trade posts,
 * landmarks and pickup spots. Only hashes with fixed seeds are used, so every run gets the same world.
 * Tiles: 0 grass, 1 red earth, 2 asphalt, 3 dirt track, 4 sidewalk, 5 water, 6 sand, 7 rice field,
 * 8 paving, 9 building, 10 counter, 11 well, 12 baobab, 13 coconut palm, 14 mango tree, 15 forest
 * tree, 16 jacaranda, 17 stone needles, 18 fence.
 * M: building roof 0-2 / wall 3-5 / 128 door; road lane marks 1,2 (row) 4,8 (column); counters name
 * their trade (0-19 food, 20-28 weapons, 40 ferry, 41 cockfight, 43 Gasy Express, 44 Dadarabe, 45/46
 * games, 47 customs, 48 docker, 50+town trade post); 200 pier; 202 repair bay; 204 football pitch;
 * 205 zebra crossing; M_WALL on walls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace GasyCity {
internal class World {
    public const int N = 576;
    /// <summary>Meta bit of a sidewalk tile that runs along a wall (nothing stands against it).</summary>
    public const int M_WALL = 64;
    public byte[,] T = new byte[N, N], M = new byte[N, N];

    // ---------- road graph (node x,y = top-left tile of a 2x2 road square) ----------
    public List<Node> nodes = new List<Node>();
    public List<int[]> edges = new List<int[]>();

    // ---------- towns and countryside areas (tiles) ----------
    public List<TownArea> towns = new List<TownArea>(), areas = new List<TownArea>();

    // ---------- Tana: places as tile rectangles ----------
    public Rectangle market, homeB, bankB, barB, cencoB, redB, redT, stadeB, churchB, hospB, polB, depotB,
                     materB, armB, dadaB, gare, terminal, airport, runway, pitch, rova;
    /// <summary>Pixel points: respawn in front of the hospital / police, start, the cross, Materauto.</summary>
    public PointF hosp, pol, start, cross, materBay, materLot;
    /// <summary>Tile points; X &lt; 0 means missing. dada is the tile just below the hut's door.</summary>
    public Point dada = new Point(-1, -1), arena = new Point(-1, -1), games = new Point(-1, -1);
    public List<Point> docks = new List<Point>(), posts = new List<Point>();
    public List<PointF> boats = new List<PointF>(), helipads = new List<PointF>(), pumps = new List<PointF>(),
                        stationSigns = new List<PointF>(), lamps = new List<PointF>(), planes = new List<PointF>(),
                        depotMotos = new List<PointF>();
    public List<Enclos> pens = new List<Enclos>();
    /// <summary>Pickup spots {x px, y px, weapon}: the six pirate chests (10) come first, in the order of the riddles.</summary>
    public List<int[]> wspots = new List<int[]>();
    /// <summary>Damaged building groups (not a full rectangle, too small, or without a door) turned back into ground.</summary>
    public int fixedBlds;

    /// <summary>Tana's street grid: roads on columns LX..LX+1 and rows LY..LY+1, blocks of 14 in between.</summary>
    public static readonly int[] LX = { 308, 324, 340, 356, 372, 388, 404 }, LY = { 230, 246, 262, 278, 294, 310, 326 };
    /// <summary>Landmarks, in tiles.</summary>
    public static readonly PointF Tsingy = new PointF(236, 284), Isalo = new PointF(296, 472), NosyBe = new PointF(296, 70), Ankarana = new PointF(378, 82);
    /// <summary>Extra solid tiles (key tx*4096+ty), honoured by SolidPx while ExtraOn.</summary>
    public static HashSet<int> Extra = new HashSet<int>();
    public static bool ExtraOn = true;

    static readonly Rectangle City = new Rectangle(306, 228, 104, 104);
    static readonly string[,] Quarter = {
        { "Ambohimanarina", "Isotry", "Andavamamba", "Anosibe", "Ampitatafika", "Ampitatafika" },
        { "Haute-Ville", "Ambondrona", "Ambohidahy", "Mahamasina", "Anosizato", "Itaosy" },
        { "Andohalo", "Analakely", "Tsaralalana", "Anosy", "Ankadimbahoaka", "Andoharanofotsy" },
        { "Antanimena", "Analakely", "Antaninarenina", "Isoraka", "Ambohipo", "Ambohimiandra" },
        { "Ankorondrano", "Behoririka", "Soarano", "Ampefiloha", "Ampandrana", "Ivandry" },
        { "Ankorondrano", "Ankorondrano", "Ankadifotsy", "Ambanidia", "Ankatso", "Alarobia" } };
    static readonly Rectangle[] Forests = { new Rectangle(348, 160, 34, 40), new Rectangle(380, 416, 46, 36), new Rectangle(412, 140, 16, 56), new Rectangle(366, 70, 22, 22) };

    // Madagascar's coast, clockwise from Cap d'Ambre (tiles).
    static readonly int[] Coast = {
        370,12, 380,20, 388,34, 396,52, 402,72, 408,92, 414,112, 420,130, 426,150, 432,170, 436,192, 442,215,
        448,238, 453,262, 454,285, 453,310, 452,335, 450,360, 449,385, 446,405, 441,428, 434,452, 426,476,
        421,498, 426,512, 421,525, 405,531, 385,533, 360,532, 338,529, 315,523, 292,515, 268,507, 245,501,
        222,497, 200,493, 184,487, 173,477, 171,462, 180,448, 194,432, 212,414, 228,402, 238,396, 236,388,
        226,382, 212,374, 200,364, 192,350, 188,330, 186,310, 184,290, 182,270, 181,250, 180,230, 178,210,
        172,192, 166,176, 163,160, 165,146, 172,136, 184,126, 200,118, 220,110, 244,104, 268,100, 292,99,
        314,99, 326,97, 334,88, 340,76, 346,62, 352,46, 358,30, 364,18 };
    static bool[] land;

    /// <summary>True on Madagascar's main island (Nosy Be and the sea are false).</summary>
    public static bool MadaLand(int x, int y) {
        if (x < 0 || y < 0 || x >= N || y >= N) return false;
        if (land == null) {
            bool[] l = new bool[N * N];
            int n = Coast.Length / 2; List<float> xs = new List<float>();
            for (int yy = 0; yy < N; yy++) {
                xs.Clear(); float fy = yy + 0.5f;
                for (int i = 0; i < n; i++) {
                    int j = (i + 1) % n; float ax = Coast[i * 2], ay = Coast[i * 2 + 1], bx = Coast[j * 2], by = Coast[j * 2 + 1];
                    if ((ay <= fy) != (by <= fy)) xs.Add(ax + (fy - ay) / (by - ay) * (bx - ax));
                }
                xs.Sort();
                for (int k = 0; k + 1 < xs.Count; k += 2)
                    for (int xx = Math.Max(0, (int)Math.Ceiling(xs[k] - 0.5f)); xx < N && xx + 0.5f < xs[k + 1]; xx++) l[yy * N + xx] = true;
            }
            land = l;
        }
        return land[y * N + x];
    }

    // ---------- tile queries ----------
    /// <summary>The tile, or sea (5) outside the map.</summary>
    public byte At(int x, int y) { return x < 0 || y < 0 || x >= N || y >= N ? (byte)5 : T[x, y]; }
    public static bool IsRoad(byte t) { return t == 2 || t == 3; }
    /// <summary>Trees with a crown and a shadow: baobab, palm, mango, forest tree, jacaranda.</summary>
    public static bool IsTree(byte t) { return t >= 12 && t <= 16; }
    /// <summary>Blocks walkers and cars: water, buildings, counters, wells, trees and rocks (not fences).</summary>
    public static bool Solid(byte t) { return t == 5 || (t >= 9 && t <= 17); }
    public bool SolidPx(float x, float y) {
        int tx = (int)Math.Floor(x / 16f), ty = (int)Math.Floor(y / 16f);
        return Solid(At(tx, ty)) || (ExtraOn && Extra.Count > 0 && Extra.Contains(tx * 4096 + ty));
    }
    public static bool InCity(int x, int y) { return City.Contains(x, y); }
    public bool InTown(int x, int y) {
        if (City.Contains(x, y)) return true;
        foreach (TownArea t in towns) if (t.r.Contains(x, y)) return true;
        return false;
    }
    public bool Forest(int x, int y) { foreach (Rectangle r in Forests) if (r.Contains(x, y)) return true; return false; }
    /// <summary>Dahalo country: open land of the west and the south, away from towns, Tana and the airport.</summary>
    public bool BanditZone(int x, int y) {
        if (!MadaLand(x, y) || At(x, y) == 5 || InTown(x, y) || airport.Contains(x, y)) return false;
        if (x > City.X - 20 && x < City.Right + 20 && y > City.Y - 20 && y < City.Bottom + 20) return false;
        foreach (TownArea t in towns) if (x > t.r.X - 8 && x < t.r.Right + 8 && y > t.r.Y - 8 && y < t.r.Bottom + 8) return false;
        return x < 335 || y > 330;
    }
    /// <summary>Buildings outside the first map's frame are numbered after the others.</summary>
    public bool Late(int x, int y) { return x < 235 || x >= 491 || y < 150 || y >= 406; }
    public string NamedAt(int x, int y) { string s; return named.TryGetValue(x * 4096 + y, out s) ? s : null; }
    /// <summary>The town (TW index) whose wholesaler stands at a counter with this meta, or -1.</summary>
    public static int PostTown(int m) { return m >= 50 && m < 50 + TW.N ? m - 50 : -1; }

    /// <summary>The name of the place at a pixel position.</summary>
    public string Zone(float px, float py) {
        int x = (int)Math.Floor(px / 16f), y = (int)Math.Floor(py / 16f);
        if (City.Contains(x, y)) {
            int i = Math.Max(0, Math.Min(5, (x - LX[0] - 1) / 16)), j = Math.Max(0, Math.Min(5, (y - LY[0] - 1) / 16));
            return Quarter[i, j];
        }
        if (airport.Contains(x, y)) return "Ivato (aeroport)";
        foreach (TownArea t in towns) if (t.r.Contains(x, y)) { int p = t.name.IndexOf(" ("); return p > 0 ? t.name.Substring(0, p) : t.name; }
        if (U.Dist(x, y, NosyBe.X, NosyBe.Y) < 20) return "Nosy Be";
        if (U.Dist(x, y, Tsingy.X, Tsingy.Y) < 20) return "Tsingy de Bemaraha";
        if (U.Dist(x, y, Isalo.X, Isalo.Y - 6) < 20) return "Massif de l'Isalo";
        if (U.Dist(x, y, Ankarana.X, Ankarana.Y) < 14) return "Ankarana";
        foreach (TownArea a in areas) if (a.r.Contains(x, y)) return a.name;
        if (At(x, y) == 5 && !MadaLand(x, y)) return x < 300 ? "Canal de Mozambique" : "Ocean Indien";
        int best = 0; float bd = 1e9f;
        for (int t = 0; t < TW.N; t++) { float d = U.Dist(x, y, TW.Pos[t].X, TW.Pos[t].Y); if (d < bd) { bd = d; best = t; } }
        return (Forest(x, y) ? "Foret, region de " : "Campagne, region de ") + TW.Short[best];
    }

    // =====================================================================================
    //  generation
    // =====================================================================================
    Dictionary<int, string> named = new Dictionary<int, string>();
    bool[,] keep;                                   // tiles no tree may take
    List<int[]> segs = new List<int[]>();           // x1,y1,x2,y2,kind (node coordinates)
    // Town grids: TW index, street columns, street rows (node coordinates).
    static readonly int[][] TownGrid = {
        new[]{1}, new[]{334,345,356}, new[]{340,350,361},
        new[]{2}, new[]{434,445}, new[]{255,265,275},
        new[]{3}, new[]{246,257,268}, new[]{248,258,268},
        new[]{4}, new[]{324,334,344}, new[]{168,178,188},
        new[]{5}, new[]{176,187}, new[]{140,150,160},
        new[]{6}, new[]{360,371,382}, new[]{34,44,54},
        new[]{7}, new[]{352,363,374}, new[]{426,436,446},
        new[]{8}, new[]{184,195}, new[]{462,472,482},
        new[]{9}, new[]{257,268,279}, new[]{302,312,322},
        new[]{10}, new[]{248,258}, new[]{380,390,400},
        new[]{11}, new[]{432,443}, new[]{367,377,387},
        new[]{12}, new[]{327,338,349}, new[]{498,508,518} };

    public void Gen() {
        nodes.Clear(); edges.Clear(); towns.Clear(); areas.Clear(); docks.Clear(); posts.Clear(); boats.Clear();
        helipads.Clear(); pumps.Clear(); stationSigns.Clear(); lamps.Clear(); planes.Clear(); depotMotos.Clear();
        pens.Clear(); wspots.Clear(); named.Clear(); segs.Clear(); fixedBlds = 0;
        dada = arena = games = new Point(-1, -1);
        keep = new bool[N, N];
        Terrain();
        PlanRoads();
        foreach (int[] s in segs) PaintSeg(s);
        Sidewalks();
        BuildGraph();
        CityBlocks();
        Airport();
        Towns();
        Country();
        Vegetation();
        FixBuildings();
        Spots();
        keep = null;
    }

    bool In(int x, int y) { return x >= 0 && y >= 0 && x < N && y < N; }
    void Set(int x, int y, byte t, byte m) { if (In(x, y)) { T[x, y] = t; M[x, y] = m; keep[x, y] = true; } }
    void Fill(int x, int y, int w, int h, byte t, byte m) { for (int j = y; j < y + h; j++) for (int i = x; i < x + w; i++) Set(i, j, t, m); }
    void Keep(int x, int y, int w, int h) { for (int j = y; j < y + h; j++) for (int i = x; i < x + w; i++) if (In(i, j)) keep[i, j] = true; }
    bool Ground(int x, int y) { byte t = At(x, y); return t == 0 || t == 1 || t == 6 || t == 7; }
    bool AllGround(int x, int y, int w, int h) { for (int j = y; j < y + h; j++) for (int i = x; i < x + w; i++) if (!Ground(i, j) || keep[i, j]) return false; return true; }
    static PointF Px(float tx, float ty) { return new PointF(tx * 16 + 8, ty * 16 + 8); }

    // ---------- land, beaches, soils ----------
    void Terrain() {
        for (int y = 0; y < N; y++) for (int x = 0; x < N; x++) {
            T[x, y] = 5; M[x, y] = 0;
            bool l = MadaLand(x, y) || U.Dist(x, y, NosyBe.X, NosyBe.Y) < 12.5f + U.Noise(x * .3f, y * .3f, 9) * 2;
            if (!l) continue;
            float n = U.Noise(x * .06f, y * .06f, 3) * .7f + U.Noise(x * .2f, y * .2f, 4) * .3f;
            bool high = x > 300 && x < 405 && y > 150 && y < 470;   // the red highlands
            byte t = 0;
            if (high ? n > .5f : n > .72f) t = 1;
            if (y > 440 && x < 330 && n > .45f) t = 1;           // the dry south
            T[x, y] = t;
        }
        // beaches: land within two tiles of the sea
        for (int y = 0; y < N; y++) for (int x = 0; x < N; x++) {
            if (T[x, y] == 5) continue;
            for (int dy = -2; dy <= 2 && T[x, y] != 6; dy++) for (int dx = -2; dx <= 2; dx++) if (At(x + dx, y + dy) == 5) { T[x, y] = 6; break; }
        }
        // rice fields around the highland towns
        int[][] rice = { new[]{356,263,40}, new[]{345,350,22}, new[]{363,436,22}, new[]{334,178,14} };
        for (int y = 0; y < N; y++) for (int x = 0; x < N; x++) {
            if (T[x, y] != 0 && T[x, y] != 1) continue;
            foreach (int[] r in rice) {
                float d = U.Dist(x, y, r[0], r[1]);
                if (d < r[2] + 18 && d > 8 && U.Noise(x * .15f, y * .15f, 11) > .6f) { T[x, y] = 7; break; }
            }
        }
    }

    // ---------- roads ----------
    void Route(byte kind, params int[] p) {
        for (int i = 0; i + 3 < p.Length; i += 2) {
            int ax = p[i], ay = p[i + 1], bx = p[i + 2], by = p[i + 3];
            if (ax == bx || ay == by) Seg(ax, ay, bx, by, kind);
            else { Seg(ax, ay, bx, ay, kind); Seg(bx, ay, bx, by, kind); }
        }
    }
    void Seg(int ax, int ay, int bx, int by, byte kind) {
        if (ax == bx && ay == by) return;
        segs.Add(new[] { Math.Min(ax, bx), Math.Min(ay, by), Math.Max(ax, bx), Math.Max(ay, by), kind });
    }
    void PlanRoads() {
        // Tana's grid
        foreach (int x in LX) Seg(x, LY[0], x, LY[LY.Length - 1], 2);
        foreach (int y in LY) Seg(LX[0], y, LX[LX.Length - 1], y, 2);
        // town grids
        for (int k = 0; k < TownGrid.Length; k += 3) {
            int[] xs = TownGrid[k + 1], ys = TownGrid[k + 2];
            foreach (int x in xs) Seg(x, ys[0], x, ys[ys.Length - 1], 2);
            foreach (int y in ys) Seg(xs[0], y, xs[xs.Length - 1], y, 2);
        }
        // RN7 Tana - Antsirabe - Fianarantsoa - Isalo - Toliara
        Route(2, 356, 326, 356, 340);
        Route(2, 345, 361, 345, 392, 363, 392, 363, 426);
        Route(2, 363, 446, 363, 460, 310, 460, 310, 484, 220, 484, 220, 472, 195, 472);
        // RN13 to Ambovombe and Taolagnaro
        Route(2, 363, 460, 384, 460, 384, 508, 349, 508);
        Route(2, 384, 508, 412, 508);
        // RN2 Tana - Moramanga - Toamasina
        Route(2, 404, 246, 434, 246, 434, 255);
        // RN4 Tana - Ivato - Mahajanga
        Route(2, 308, 230, 308, 214, 210, 214, 210, 180, 176, 180, 176, 160);
        // RN3 / RN6 Tana - Andasibe - Diego, with Sambava and Ankify
        Route(2, 324, 230, 324, 188);
        Route(2, 334, 168, 334, 150, 392, 150, 392, 54, 382, 54);
        Route(2, 392, 130, 412, 130);
        Route(2, 392, 92, 334, 92);
        // RN34/35 Tana - Morondava - Belo
        Route(2, 308, 278, 268, 278, 268, 268);
        Route(2, 268, 278, 268, 302);
        // RN25 Fianarantsoa - Mananjary
        Route(2, 374, 426, 374, 410, 432, 410, 432, 387);
        // tracks: Tsingy, the west coast, Manja, the hills north-west of Andasibe
        Route(3, 257, 312, 236, 312, 236, 292);
        Route(3, 268, 322, 268, 350, 258, 350, 258, 380);
        Route(3, 248, 400, 248, 484);
        Route(3, 324, 178, 290, 178, 290, 144);
    }
    void PaintSeg(int[] s) {
        byte kind = (byte)s[4];
        bool hor = s[1] == s[3];
        for (int y = s[1]; y <= s[3] + 1; y++) for (int x = s[0]; x <= s[2] + 1; x++) {
            if (!In(x, y)) continue;
            if (!(T[x, y] == 2 && kind == 3)) T[x, y] = kind;
            if (kind == 2) M[x, y] |= (byte)(hor ? (y == s[1] ? 1 : 2) : (x == s[0] ? 4 : 8));
            keep[x, y] = true;
        }
    }
    void Sidewalks() {
        List<Rectangle> rs = new List<Rectangle>();
        rs.Add(City);
        for (int k = 0; k < TownGrid.Length; k += 3) rs.Add(TownRect(k));
        foreach (Rectangle r in rs)
            for (int y = r.Y; y < r.Bottom; y++) for (int x = r.X; x < r.Right; x++) {
                if (!In(x, y) || IsRoad(T[x, y]) || T[x, y] == 5) continue;
                bool nb = false;
                for (int dy = -1; dy <= 1 && !nb; dy++) for (int dx = -1; dx <= 1; dx++) if (T[x, y] != 2 && At(x + dx, y + dy) == 2) { nb = true; break; }
                if (nb) Set(x, y, 4, 0);
            }
    }
    Rectangle TownRect(int k) {
        int[] xs = TownGrid[k + 1], ys = TownGrid[k + 2];
        return new Rectangle(xs[0] - 3, ys[0] - 3, xs[xs.Length - 1] - xs[0] + 8, ys[ys.Length - 1] - ys[0] + 8);
    }
    void BuildGraph() {
        List<int[]> pts = new List<int[]>();
        HashSet<int> seen = new HashSet<int>();
        Action<int, int> add = (x, y) => { if (seen.Add(x * 4096 + y)) pts.Add(new[] { x, y }); };
        foreach (int[] s in segs) { add(s[0], s[1]); add(s[2], s[3]); }
        foreach (int[] h in segs) if (h[1] == h[3])
            foreach (int[] v in segs) if (v[0] == v[2] && v[0] >= h[0] && v[0] <= h[2] && h[1] >= v[1] && h[1] <= v[3]) add(v[0], h[1]);
        Dictionary<int, int> idx = new Dictionary<int, int>();
        HashSet<long> done = new HashSet<long>();
        foreach (int[] s in segs) {
            bool hor = s[1] == s[3];
            List<int[]> on = new List<int[]>();
            foreach (int[] p in pts) if (p[0] >= s[0] && p[0] <= s[2] && p[1] >= s[1] && p[1] <= s[3]) on.Add(p);
            on.Sort((a, b) => hor ? a[0].CompareTo(b[0]) : a[1].CompareTo(b[1]));
            for (int i = 0; i + 1 < on.Count; i++) {
                int a = NodeAt(idx, on[i][0], on[i][1]), b = NodeAt(idx, on[i + 1][0], on[i + 1][1]);
                long key = (long)Math.Min(a, b) * 1000000 + Math.Max(a, b);
                if (a == b || !done.Add(key)) continue;
                nodes[a].nb.Add(b); nodes[b].nb.Add(a); edges.Add(new[] { a, b });
            }
        }
    }
    int NodeAt(Dictionary<int, int> idx, int x, int y) {
        int i;
        if (idx.TryGetValue(x * 4096 + y, out i)) return i;
        Node n = new Node(); n.x = x; n.y = y; nodes.Add(n);
        idx[x * 4096 + y] = nodes.Count - 1;
        return nodes.Count - 1;
    }

    // ---------- buildings ----------
    /// <summary>A building of tile 9 with one door on its bottom row; returns its rectangle.</summary>
    Rectangle House(int x, int y, int w, int h, int rt, int wall, int door) {
        byte m = (byte)(rt | (wall << 3));
        Fill(x, y, w, h, 9, m);
        if (door < 0) door = x + w / 2;
        M[door, y + h - 1] |= 128;
        return new Rectangle(x, y, w, h);
    }
    byte Roof(int x, int y, bool bongo) { int r = U.Hash(x, y, 21) % 5; if (!bongo && r == 2) r = U.Hash(x, y, 22) % 6 == 0 ? 2 : 4; return (byte)r; }
    /// <summary>Fills a block's inside (x,y,w,h) with two rows of houses around a lane.</summary>
    void Houses(int x, int y, int w, int h, byte ground, bool bongo) {
        Fill(x, y, w, h, ground, 0);
        if (w < 3 || h < 4) return;
        // small blocks get one row of houses with a free row below their doors
        int th = h < 7 ? h - 1 : (h - 1) / 2;
        for (int row = 0; row < (h < 7 ? 1 : 2); row++) {
            int yy = row == 0 ? y : y + th + 1, hh = row == 0 ? th : h - th - 1;
            int split = w >= 9 ? w / 2 + (U.Hash(x, yy, 31) % 3) - 1 : w;
            if (w >= 9 && U.Hash(x, yy, 32) % 5 == 0) split = w;
            int[][] parts = split >= w ? new[] { new[] { x, w } } : new[] { new[] { x, split }, new[] { x + split + 1, w - split - 1 } };
            foreach (int[] p in parts) {
                if (p[1] < 3) continue;
                int hgt = hh - (U.Hash(p[0], yy, 33) % 4 == 0 && hh > 4 ? 1 : 0);
                House(p[0], yy + hh - hgt, p[1], hgt, Roof(p[0], yy, bongo), U.Hash(p[0], yy, 34) % 8, -1);
            }
        }
    }
    /// <summary>A block with its ring of sidewalk; returns the inside rectangle.</summary>
    Rectangle Ring(int x0, int y0, int w, int h) {
        for (int y = y0; y < y0 + h; y++) for (int x = x0; x < x0 + w; x++)
            if (x == x0 || y == y0 || x == x0 + w - 1 || y == y0 + h - 1) { if (!IsRoad(At(x, y))) Set(x, y, 4, 0); }
        return new Rectangle(x0 + 1, y0 + 1, w - 2, h - 2);
    }
    void Counter(int x, int y, int m) { Set(x, y, 10, (byte)m); }
    /// <summary>Names the first building (by its top-left tile) found scanning the rectangle row by row.</summary>
    void Name(Rectangle r, string name) {
        for (int y = r.Y; y < r.Bottom; y++) for (int x = r.X; x < r.Right; x++)
            if (At(x, y) == 9 && At(x - 1, y) != 9 && At(x, y - 1) != 9) { named[x * 4096 + y] = name; return; }
    }
    void Station(int fx, int fy) {
        // shop on top, forecourt below it running down to the road
        House(fx + 1, fy - 4, 4, 4, 0, 5, -1);
        Fill(fx, fy, 6, 4, 8, 0);
        stationSigns.Add(new PointF(fx * 16 + 8, fy * 16 + 4));
        pumps.Add(new PointF((fx + 2) * 16 + 8, (fy + 2) * 16 + 6));
        pumps.Add(new PointF((fx + 4) * 16 + 8, (fy + 2) * 16 + 6));
    }
    void Lamp(int x, int y) { lamps.Add(new PointF(x * 16 + 8, y * 16 + 14)); }

    // ---------- Tana ----------
    Rectangle BlockR(int i, int j) { return new Rectangle(LX[i] + 2, LY[j] + 2, 14, 14); }
    void CityBlocks() {
        for (int j = 0; j < 6; j++) for (int i = 0; i < 6; i++) {
            Rectangle b = BlockR(i, j); int X = b.X, Y = b.Y;
            Rectangle r = Ring(X, Y, 14, 14);
            for (int k = 1; k < 14; k += 5) { Lamp(X + k, Y + 13); Lamp(X + k, Y); }
            Fill(r.X, r.Y, r.Width, r.Height, 8, 0);
            switch (j * 10 + i) {
                case 1:  // the Rova on the hill
                    rova = b; Fill(r.X, r.Y, 12, 12, 1, 0);
                    House(X + 3, Y + 2, 8, 6, 3, 2, -1);
                    House(X + 1, Y + 9, 3, 3, 3, 2, -1); House(X + 10, Y + 9, 3, 3, 3, 2, -1);
                    break;
                case 2:  // the cathedral of Andohalo
                    churchB = b; House(X + 3, Y + 1, 8, 8, 4, 1, X + 6);
                    cross = new PointF((X + 6) * 16 + 8, (Y + 11) * 16 + 4);
                    break;
                case 4:  // Cencotrincs
                    cencoB = b; House(X + 2, Y + 1, 10, 9, 1, 4, -1); break;
                case 5:  // Redland tower on its block
                    redB = b; redT = House(X + 3, Y + 6, 7, 4, 1, 6, X + 6);
                    Set(X + 1, Y + 2, 16, 0); Set(X + 12, Y + 2, 16, 0);
                    break;
                case 11: // armoury with its weapon counters
                    armB = b; House(X + 1, Y + 1, 6, 5, 0, 3, X + 3);
                    for (int x = X + 3; x <= X + 11; x++) Counter(x, Y + 8, 20 + ((x - (X + 7) + 9) % 9));
                    break;
                case 12: // the market of Analakely and Tana's wholesaler
                    market = b;
                    for (int row = Y + 3; row <= Y + 9; row += 3) for (int x = X + 2; x <= X + 11; x++) if (x != X + 7) Counter(x, row, U.Hash(x, row, 12) % 9);
                    Counter(X + 12, Y + 12, 50 + TW.TANA); posts.Add(new Point(X + 12, Y + 12));
                    break;
                case 13: // Gasy Express depot
                    depotB = b; House(X + 1, Y + 1, 8, 5, 0, 7, -1);
                    Counter(X + 10, Y + 7, 43);
                    for (int k = 0; k < 3; k++) depotMotos.Add(new PointF((X + 2 + k * 2) * 16 + 8, (Y + 10) * 16 + 8));
                    break;
                case 14: // police
                    polB = b; House(X + 2, Y + 2, 9, 6, 4, 2, X + 6); pol = Px(X + 6, Y + 9); break;
                case 15: // Materauto: workshop, yellow bay, car park
                    materB = b; House(X + 1, Y + 1, 7, 5, 4, 5, X + 4);
                    materBay = new PointF((X + 4) * 16 + 8, (Y + 8) * 16); materLot = new PointF((X + 10) * 16 + 8, (Y + 4) * 16);
                    Fill(X + 3, Y + 7, 3, 2, 8, 202);
                    break;
                case 20: // fuel station
                    House(X + 1, Y + 1, 12, 3, Roof(X, Y, false), 3, -1);
                    Station(X + 3, Y + 9); break;
                case 23: // BRED bank
                    bankB = b; House(X + 2, Y + 2, 10, 7, 1, 0, X + 7); break;
                case 24: // bush-taxi station: yard for the taxis, hall, food counters
                    gare = b; House(X + 1, Y + 9, 8, 4, 3, 3, -1);
                    for (int x = X + 10; x <= X + 12; x++) Counter(x, Y + 10, U.Hash(x, Y, 24) % 9);
                    break;
                case 31: // stadium of Mahamasina
                    stadeB = b; pitch = new Rectangle(X + 1, Y + 3, 12, 8);
                    Fill(pitch.X, pitch.Y, pitch.Width, pitch.Height, 0, 204);
                    for (int x = X; x < X + 14; x++) { M[x, Y] |= M_WALL; M[x, Y + 13] |= M_WALL; }
                    break;
                case 32: // lake Anosy with jacarandas
                    Fill(r.X, r.Y, 12, 12, 0, 0); Fill(X + 2, Y + 2, 10, 10, 5, 0); Fill(X + 6, Y + 6, 2, 2, 0, 0);
                    for (int k = 0; k < 12; k += 3) { Set(r.X + k, r.Y, 16, 0); Set(r.X + k, r.Y + 11, 16, 0); }
                    break;
                case 33: // bar Kitonotono
                    barB = b; House(X + 2, Y + 2, 10, 7, 4, 6, X + 7); break;
                case 34: // hospital HJRA
                    hospB = b; House(X + 1, Y + 1, 11, 7, 0, 0, X + 6); hosp = Px(X + 6, Y + 9); break;
                case 35: // fuel station
                    House(X + 1, Y + 1, 12, 3, Roof(X, Y, false), 2, -1);
                    Station(X + 3, Y + 9); break;
                case 40: // home in Ampitatafika
                    Fill(r.X, r.Y, 12, 12, 0, 0);
                    House(X + 1, Y + 1, 5, 4, 3, 1, -1); House(X + 7, Y + 1, 6, 4, 1, 5, -1);
                    homeB = House(X + 4, Y + 8, 6, 5, 0, 2, X + 6);
                    Fill(homeB.X + 1, homeB.Bottom + 1, 4, 2, 2, 205);   // the zebra crossing in front of the home
                    start = new PointF((X + 6) * 16 + 8, (Y + 13) * 16 + 12);
                    break;
                case 45: // fairground: zebu race and moraingy
                    Fill(r.X, r.Y, 12, 12, 6, 0);
                    Counter(X + 5, Y + 6, 45); Counter(X + 9, Y + 6, 46); games = new Point(X + 7, Y + 7);
                    Set(X + 2, Y + 2, 14, 0); Set(X + 11, Y + 10, 14, 0);
                    break;
                default:
                    Houses(r.X, r.Y, 12, 12, 8, false); break;
            }
        }
        Name(BlockR(3, 0), "Lapan'ny tanana (Hotel de Ville)");
    }

    // ---------- Ivato ----------
    void Airport() {
        runway = new Rectangle(256, 200, 56, 5);
        airport = new Rectangle(252, 196, 64, 18);
        Fill(252, 196, 64, 4, 0, 0); Fill(252, 205, 64, 9, 4, 0);
        Fill(runway.X, runway.Y, runway.Width, runway.Height, 4, 0);
        Fill(252, 200, 4, 5, 0, 0); Fill(312, 200, 4, 5, 0, 0);
        terminal = House(282, 207, 20, 6, 1, 0, 292);
        House(304, 206, 3, 6, 4, 0, -1);                 // control tower
        helipads.Add(Px(309, 208)); helipads.Add(Px(258, 208));
        planes.Add(Px(272, 209));
        Keep(240, 190, 80, 24);
    }

    // ---------- towns ----------
    void Towns() {
        for (int k = 0; k < TownGrid.Length; k += 3) {
            int t = TownGrid[k][0]; int[] xs = TownGrid[k + 1], ys = TownGrid[k + 2];
            Rectangle tr = TownRect(k);
            towns.Add(new TownArea(tr, TW.Name[t]));
            Keep(tr.X, tr.Y, tr.Width, tr.Height);
            bool bongo = t == TW.MORONDAVA || t == TW.BELO || t == TW.MOROMBE || t == TW.AMBOVOMBE || t == TW.MANANJARY;
            bool first = true;
            for (int i = 0; i + 1 < xs.Length; i++) for (int j = 0; j + 1 < ys.Length; j++) {
                int bx = xs[i] + 2, by = ys[j] + 2, bw = xs[i + 1] - xs[i] - 2, bh = ys[j + 1] - ys[j] - 2;
                Rectangle r = Ring(bx, by, bw, bh);
                Lamp(bx + 1, by + bh - 1); Lamp(bx + bw - 2, by);
                Houses(r.X, r.Y, r.Width, r.Height, (byte)(bongo ? 6 : 8), bongo);
                if (first) {
                    first = false;
                    Name(r, "Lapan'ny tanana (mairie) - " + TW.Short[t]);
                    // the wholesaler at the end of the lane of the first block
                    int ly = r.Height < 7 ? r.Bottom - 1 : r.Y + (r.Height - 1) / 2;
                    Counter(r.X, ly, 50 + t); posts.Add(new Point(r.X, ly));
                }
            }
        }
        // fuel stations on the edge of some towns (forecourt above a town street)
        Station(336, 334); Station(436, 249); Station(354, 420); Station(190, 144); Station(373, 28); Station(186, 456); Station(248, 242);
        // customs of Ambovombe on its lane, dock foreman of Morombe at the port
        Counter(340, 513, 47);
        docks.Add(Pier(334, 93, -1, 0, 40, 2));
        docks.Add(Pier((int)NosyBe.X, (int)NosyBe.Y + 6, 0, 1, 40, 1));
        docks.Add(Pier(248, 391, -1, 0, 48, 1));
        docks.Add(Pier(446, 266, 1, 0, -1, 1));
    }
    /// <summary>A pier from land (x,y) toward the sea along (dx,dy), a counter beside its root and boats at its end; returns where to stand.</summary>
    Point Pier(int x, int y, int dx, int dy, int counter, int nboats) {
        while (In(x + dx, y + dy) && T[x + dx, y + dy] != 5) { x += dx; y += dy; }
        Point stand = new Point(x, y);
        if (counter >= 0) Counter(x - dy, y - dx, counter);      // beside the root, off the walk line
        int px = x, py = y;
        for (int k = 1; k <= 5; k++) { px = x + dx * k; py = y + dy * k; if (!In(px, py)) break; Set(px, py, 8, 200); Set(px + dy, py + dx, 8, 200); }
        // boats moored by the end of the pier, within boarding reach, where a boat lying east-west
        // (as Park lays it) has water under both ends
        for (int b = 0, r = 1; b < nboats && r < 10; r++)
            for (int j = -r; j <= r && b < nboats; j++) for (int i = -r; i <= r && b < nboats; i++) {
                if (Math.Max(Math.Abs(i), Math.Abs(j)) != r || At(px + i, py + j) != 5 || At(px + i - 1, py + j) != 5 || At(px + i + 1, py + j) != 5) continue;
                PointF q = Px(px + i, py + j); bool near = false;
                foreach (PointF o in boats) if (U.Dist(o.X, o.Y, q.X, q.Y) < 64) near = true;
                if (!near) { boats.Add(q); b++; }
            }
        return stand;
    }

    // ---------- countryside: areas, hamlets, pens, landmarks ----------
    void Country() {
        areas.Add(new TownArea(new Rectangle(398, 116, 24, 28), "Campagne de Sambava"));
        areas.Add(new TownArea(new Rectangle(234, 412, 30, 34), "Campagne de Manja"));
        areas.Add(new TownArea(new Rectangle(418, 232, 26, 16), "Campagne de Moramanga"));
        areas.Add(new TownArea(new Rectangle(318, 82, 24, 18), "Campagne d'Ankify"));
        areas.Add(new TownArea(new Rectangle(398, 500, 26, 22), "Campagne de Taolagnaro"));
        areas.Add(new TownArea(new Rectangle(274, 134, 22, 20), "Campagne de Mahitsy"));
        areas.Add(new TownArea(new Rectangle(340, 456, 20, 14), "Campagne d'Ambalavao"));
        // pens: the player's farm near Antsirabe first, then zebu parks
        Farm(316, 343);
        Pen(new Rectangle(312, 499, 8, 6), 1, 6, "Parc a zebus d'Ambovombe");
        Pen(new Rectangle(344, 465, 8, 6), 1, 8, "Marche aux zebus d'Ambalavao");
        Pen(new Rectangle(280, 284, 7, 5), 1, 5, "Parc a zebus de la Sakay");
        // hamlets of thatched huts
        int[][] ham = { new[]{414,124}, new[]{426,238}, new[]{336,84}, new[]{406,512}, new[]{300,488}, new[]{242,430},
                        new[]{228,214}, new[]{296,170}, new[]{350,466}, new[]{300,96}, new[]{200,186}, new[]{280,292} };
        foreach (int[] h in ham) {
            for (int k = 0; k < 4; k++) {
                int hx = h[0] + (k % 2) * 5 - 2, hy = h[1] + (k / 2) * 5 - 6;
                if (AllGround(hx - 1, hy - 1, 5, 5)) { House(hx, hy, 3, 3, 2, U.Hash(hx, hy, 5) % 8, -1); Keep(hx - 1, hy - 1, 5, 5); }
            }
            if (AllGround(h[0] + 1, h[1] - 3, 1, 1)) Set(h[0] + 1, h[1] - 3, 11, 0);
        }
        // the cockfight ring beside the Morondava road
        arena = new Point(296, 270);
        Fill(296, 270, 6, 6, 18, 0); Fill(297, 271, 4, 4, 6, 0); Counter(298, 276, 41); Keep(294, 268, 10, 10);
        // Dadarabe's hut south of Diego, and his counter
        dadaB = House(376, 58, 3, 3, 2, 1, 377); dada = new Point(377, 61);
        Fill(375, 61, 5, 5, 1, 0); Counter(380, 61, 44); Keep(372, 56, 10, 11);
        // landmarks
        Rocks((int)Tsingy.X - 4, (int)Tsingy.Y - 4, 14, .5f, new[] { 236, 284, 236, 292, 230, 284, 236, 284, 230, 280, 230, 284 });
        Rocks((int)Isalo.X, (int)Isalo.Y - 7, 13, .35f, new[] { 296, 465, 296, 484 });
        Rocks((int)Ankarana.X, (int)Ankarana.Y, 8, .3f, new int[0]);
        // the alley of baobabs near Morondava
        for (int x = 268; x <= 290; x += 3) { Tree(x, 266, 12); Tree(x, 274, 12); }
        Keep(266, 265, 26, 11);
    }
    void Tree(int x, int y, byte t) { if (Ground(x, y) && !IsRoad(At(x, y + 1))) Set(x, y, t, 0); }
    void Farm(int x, int y) {
        Pen(new Rectangle(x + 1, y + 1, 5, 4), 5, 6, "Tes poules");
        Pen(new Rectangle(x + 8, y + 1, 6, 4), 7, 4, "Tes cochons");
        Pen(new Rectangle(x + 1, y + 8, 5, 4), 6, 5, "Tes lapins");
        House(x + 8, y + 8, 4, 3, 2, 4, -1);
        named[(x + 8) * 4096 + y + 8] = "Ta ferme (Antsirabe)";
        Keep(x - 1, y - 1, 17, 15);
    }
    void Pen(Rectangle r, int kind, int n, string name) {
        for (int y = r.Y - 1; y <= r.Bottom; y++) for (int x = r.X - 1; x <= r.Right; x++) {
            bool edge = x == r.X - 1 || y == r.Y - 1 || x == r.Right || y == r.Bottom;
            if (edge) { if (!(y == r.Bottom && x == r.X + r.Width / 2)) Set(x, y, 18, 0); }
            else Set(x, y, (byte)(kind == 1 ? 1 : 0), 0);
        }
        pens.Add(new Enclos(r, kind, n, name));
    }
    /// <summary>Stone needles (17) on red earth around (cx,cy), leaving open lanes between the given points.</summary>
    void Rocks(int cx, int cy, int rad, float dens, int[] lane) {
        for (int y = cy - rad; y <= cy + rad; y++) for (int x = cx - rad; x <= cx + rad; x++) {
            if (!In(x, y) || T[x, y] == 5 || IsRoad(T[x, y]) || keep[x, y] || U.Dist(x, y, cx, cy) > rad) continue;
            bool open = false;
            // lanes are segments x1,y1,x2,y2 three tiles wide
            for (int k = 0; k + 3 < lane.Length; k += 4)
                if (x >= lane[k] - 1 && x <= lane[k + 2] + 1 && y >= lane[k + 1] - 1 && y <= lane[k + 3] + 1) open = true;
            T[x, y] = open ? (byte)6 : U.H01(x, y, 17) < dens ? (byte)17 : (byte)1;
            M[x, y] = 0; keep[x, y] = true;
        }
    }

    // ---------- trees ----------
    void Vegetation() {
        for (int y = 0; y < N; y++) for (int x = 0; x < N; x++) {
            if (keep[x, y]) continue;
            byte t = T[x, y]; if (t != 0 && t != 1 && t != 6) continue;
            if (IsRoad(At(x, y + 1)) || IsRoad(At(x, y - 1)) || IsRoad(At(x - 1, y)) || IsRoad(At(x + 1, y))) continue;
            float h = U.H01(x, y, 51);
            if (Forest(x, y)) { if (h < .42f && t != 6) T[x, y] = 15; else if (h < .47f) T[x, y] = 14; continue; }
            if (t == 6) { if (x > 400 && h < .12f) T[x, y] = 13; else if (h < .02f) T[x, y] = 13; continue; }
            if (x < 300 && y > 230 && y < 420 && h < .018f) { T[x, y] = 12; continue; }   // baobabs of the west
            if (h < .025f) T[x, y] = 14;
            else if (h < .03f) T[x, y] = 15;
        }
    }

    /// <summary>Turns building groups that are not a full rectangle of at least 2x3, or that have no door, back into ground.</summary>
    void FixBuildings() {
        bool[,] seen = new bool[N, N];
        Stack<int> st = new Stack<int>(); List<int> cells = new List<int>();
        for (int sy = 0; sy < N; sy++) for (int sx = 0; sx < N; sx++) {
            if (T[sx, sy] != 9 || seen[sx, sy]) continue;
            cells.Clear(); st.Push(sy * N + sx); seen[sx, sy] = true;
            int x0 = sx, x1 = sx, y0 = sy, y1 = sy; bool door = false;
            while (st.Count > 0) {
                int k = st.Pop(); int cx = k % N, cy = k / N; cells.Add(k);
                x0 = Math.Min(x0, cx); x1 = Math.Max(x1, cx); y0 = Math.Min(y0, cy); y1 = Math.Max(y1, cy);
                if ((M[cx, cy] & 128) != 0) door = true;
                int[] nx = { cx - 1, cx + 1, cx, cx }, ny = { cy, cy, cy - 1, cy + 1 };
                for (int d = 0; d < 4; d++) if (In(nx[d], ny[d]) && T[nx[d], ny[d]] == 9 && !seen[nx[d], ny[d]]) { seen[nx[d], ny[d]] = true; st.Push(ny[d] * N + nx[d]); }
            }
            if (door && cells.Count == (x1 - x0 + 1) * (y1 - y0 + 1) && x1 - x0 >= 1 && y1 - y0 >= 2) continue;
            foreach (int k in cells) { T[k % N, k / N] = 0; M[k % N, k / N] = 0; }
            fixedBlds++;
        }
    }

    // ---------- pickups ----------
    void Spots() {
        int[][] chest = { new[]{230,281}, new[]{296,466}, new[]{290,64}, new[]{370,22}, new[]{421,516}, new[]{402,440} };
        foreach (int[] c in chest) Spot(c[0], c[1], 10);
        int[][] wpn = { new[]{313,309,1}, new[]{360,290,2}, new[]{340,372,3}, new[]{182,146,4}, new[]{366,450,6},
                        new[]{374,50,7}, new[]{262,262,8}, new[]{440,270,9} };
        foreach (int[] p in wpn) Spot(p[0], p[1], p[2]);
    }
    void Spot(int x, int y, int wt) {
        for (int r = 0; r < 12; r++) for (int dy = -r; dy <= r; dy++) for (int dx = -r; dx <= r; dx++) {
            if (Math.Max(Math.Abs(dx), Math.Abs(dy)) != r) continue;
            int tx = x + dx, ty = y + dy;
            if (!In(tx, ty) || Solid(T[tx, ty]) || IsRoad(T[tx, ty])) continue;
            wspots.Add(new[] { tx * 16 + 8, ty * 16 + 10, wt }); return;
        }
    }
}
}
