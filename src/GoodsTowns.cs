/*
 * Static lookup tables for six goods and thirteen towns, plus a shipment record. Every array in GD
 * is indexed by the goods constants, and every array in TW is indexed by the town constants. The
 * Prod and Cons matrices are indexed [town, good], so the order of both constant lists must match
 * the rows and columns. Ship only holds data: endpoints, good, quantity and travel fields that
 * other code fills in.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Forms;

// =========================================================
namespace GasyCity {
internal static class GD {
    /// <summary>
    /// N is the count of goods and the length every GD array must have. Adding a good means
    /// extending Name, Short, Unit, Base and Col, and adding a column to both TW.Prod and TW.Cons.
    /// </summary>
    public const int RIZ=0, POISSON=1, ZEBU=2, FRUITS=3, VANILLE=4, ESSENCE=5, N=6;
    public static string[] Name  = new[]{"Vary (riz)","Trondro (poisson)","Hena omby (zebu)","Voankazo (fruits)","Lavanila (vanille)","Lasantsy (essence)"};
    public static string[] Short = new[]{"Riz","Poisson","Zebu","Fruits","Vanille","Essence"};
    public static string[] Unit  = new[]{"sac","caisse","quartier","cagette","kilo","bidon"};
    /// <summary>
    /// For example, 10 units of VANILLE at the base price come to 10 × 45000 = 450000.
    /// </summary>
    public static int[]    Base  = new[]{8000, 7000, 12000, 3000, 45000, 3000};   // Ar par unité
    public static Color[]  Col   = new[]{ Color.FromArgb(240,230,200), Color.FromArgb(120,190,240), Color.FromArgb(200,90,70),
                                           Color.FromArgb(250,170,50), Color.FromArgb(150,100,60), Color.FromArgb(240,200,60) };
}

// =========================================================
internal static class TW {
    /// <summary>
    /// N is 13. Name, Short, Tiny, Pos, and the rows of Prod and Cons each hold exactly 13 entries,
    /// in this constant order.
    /// </summary>
    public const int TANA=0,ANTSIRABE=1,TOAMASINA=2,MORONDAVA=3,ANDASIBE=4,MAHAJANGA=5,DIEGO=6,FIANAR=7,TOLIARA=8,BELO=9,MOROMBE=10,MANANJARY=11,AMBOVOMBE=12,N=13;
    public static string[]  Name  = {"Tana (Analakely)","Antsirabe","Toamasina","Morondava","Andasibe","Mahajanga","Antsiranana (Diego)","Fianarantsoa","Toliara","Belo-sur-Tsiribihina","Port de Morombe","Mananjary","Ambovombe"};
    public static string[]  Short = {"Tana","Antsirabe","Toamasina","Morondava","Andasibe","Mahajanga","Diego","Fianar.","Toliara","Belo","Morombe","Mananjary","Ambovombe"};
    public static string[]  Tiny  = {"Tana","Antsir.","Toamas.","Morond.","Andas.","Mahaj.","Diego","Fianar.","Toliara","Belo","Moromb.","Mananj.","Ambov."};
    /// <summary>
    /// Entry i belongs to town constant i, so Pos[TANA] is (356,263).
    /// </summary>
    public static Point[]   Pos   = {new Point(356,263), new Point(345,350), new Point(445,265), new Point(255,258), new Point(333,178),
                                     new Point(176,150), new Point(371,44),  new Point(363,436), new Point(184,472), new Point(268,312),
                                     new Point(248,390), new Point(443,377), new Point(338,508)};
    // production par ville  [ville, denrée]
    public static float[,]  Prod  = {
        { 0,0,0, 0,0,0 },          // Tana
        {15,0,0, 1,0,0 },          // Antsirabe
        { 0,4,0, 1,1.2f,9.5f },    // Toamasina
        { 2,1,5, 0,0,0 },          // Morondava
        { 0,0,0, 4,0.3f,0 },       // Andasibe
        { 4,4,0.5f,1,0,2 },        // Mahajanga
        { 0,2.5f,0.5f,1,0.8f,0 },  // Diego
        { 9,0,0.5f,3,0,0 },        // Fianarantsoa
        { 0,3.5f,2,0,0,0 },        // Toliara
        { 7,1.5f,2,0.5f,0,0 },     // Belo
        { 0,7,0,0.5f,0,3 },        // Morombe
        { 1,2,0,4,1.5f,0 },        // Mananjary
        { 0,1,4,0.5f,0,0 }         // Ambovombe
    };
    // consommation [ville, denrée]
    public static float[,] Cons = {
        { 7, 5,2.5f,3.5f, 2,    5 },
        { 1.5f,0.5f,0.5f, 0.5f, 0, 0.5f },
        { 2.5f,1,0.5f,    0.5f, 0, 0.8f },
        { 1.5f,0.3f,0.5f, 0.5f, 0, 0.3f },
        { 1,0.3f,0.3f,    0.5f, 0, 0.2f },
        { 3,1.5f,1,        1,   0, 1.5f },
        { 3,1,1,           1.5f,0,1.2f },
        { 3,1.5f,1,        1,   0.3f,1 },
        { 3.5f,1,0.8f,     1.5f,0,1.2f },
        { 2,0.8f,0.6f,     1,   0, 0.6f },
        { 2.5f,1,1,        1.2f,0,1 },
        { 2,0.8f,0.8f,     0.6f,0,0.8f },
        { 2.5f,1,0.5f,     1.5f,0,1 }
    };
    /// <summary>
    /// Sights a driver can point the way to: x and y in pixels, then the name.
    /// </summary>
    public static Poi[][] POI = {
        new Poi[]{ World.Tsingy.X * 16,   World.Tsingy.Y * 16,   "Tsingy de Bemaraha" },
        new Poi[]{ World.Isalo.X * 16,    World.Isalo.Y * 16,    "Massif de l'Isalo" },
        new Poi[]{ World.NosyBe.X * 16,   World.NosyBe.Y * 16,   "Nosy Be" },
        new Poi[]{ World.Ankarana.X * 16, World.Ankarana.Y * 16, "Ankarana" }
    };
    /// <summary>
    /// One field of a POI row: a coordinate reads as a float, the name as text.
    /// </summary>
    internal struct Poi {
        float v; string s;
        public static implicit operator Poi(float v) { Poi p; p.v = v; p.s = null; return p; }
        public static implicit operator Poi(string s) { Poi p; p.v = 0; p.s = s; return p; }
        public static implicit operator float(Poi p) { return p.v; }
        public override string ToString() { return s ?? v.ToString(); }
    }
}

// =========================================================
internal class Ship {
    /// <summary>
    /// from and to take TW constants, g takes a GD constant, and q is a quantity.
    /// </summary>
    public int from, to, g, q;
    public float left, total;
    public List<int> path;
    /// <summary>
    /// cum, len and prog are float companions to path and are left for other code to fill.
    /// </summary>
    public float[] cum;
    public float len;
    public float prog;
    /// <summary>
    /// car starts null and station starts at -1, so a fresh shipment refers to neither.
    /// </summary>
    public Car car = null;
    public int station = -1;
}

}
