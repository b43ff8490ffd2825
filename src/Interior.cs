/*
 * Plain data types for building interiors and their contents, plus a lookup from furniture codes
 * to French display names. An Interior owns lists of furniture, indoor characters and warps. Each
 * Warp references another Interior, and an Interior also holds a parent reference with parentX and
 * parentY, so rooms link into a graph. Furn.type holds an FU code that FU.Name resolves to a
 * label. ShopItem pairs a name and price with a purchase callback.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace GasyCity
{
    /// <summary>
    /// A position x, y plus the Interior it leads to and a label. Since to is a plain reference,
    /// any number of warps may point at the same interior.
    /// </summary>
    internal class Warp
    {
        public int x, y;
        public Interior to;
        public string label;
    }

    internal static class FU
    {
        /// <summary>
        /// Codes run from 1 to 58 without gaps, so zero is never a furniture code.
        /// </summary>
        public const int BED = 1, TABLE = 2, CHAIR = 3, TV = 4, PLANT = 5, SHELF = 6, FRIDGE = 7,
            STOVE = 8, RUG = 9, COUNTER = 10, VAULT = 11, ATM = 12, BENCH = 13, BARS = 14,
            DESK = 15, CABINET = 16, RACK = 17, THRONE = 18, DISPLAY = 19, POT = 20,
            SLEEPMAT = 21, BASKET = 22, PC = 23, SOFA = 24, WINDOW = 25, PICTURE = 26, CLOCK = 27,
            FLAG = 28, CROSS = 29, MAP = 30, HOSPBED = 31, CARPET = 32, ROPE = 33, POSTER = 34,
            GONDOLA = 35, WORKDESK = 36, COFFEE = 37, WATER = 38, WHITEBOARD = 39, PRINTER = 40,
            BABYFOOT = 41, BOTTLES = 42, DANCEFLOOR = 43, SPEAKER = 44, POOL = 45, DJTABLE = 46,
            BOARD = 47, STASH = 48, CARSHOW = 49, ALTAR = 50, HOLYCROSS = 51, STAINED = 52,
            ELEVATOR = 53, LOGO = 54, GAMERPC = 55, GAMERCHAIR = 56, LAMP = 57, NEON = 58;

        /// <summary>
        /// Any code without a case falls through to "Objet". That covers 0, negatives and values
        /// above 58. RUG (9) and CARPET (32) also have no case, so they get "Objet" too.
        /// </summary>
        public static string Name(int t)
        {
            switch (t)
            {
                case BED: return "Lit";
                case TABLE: return "Table";
                case CHAIR: return "Chaise";
                case TV: return "Television";
                case PLANT: return "Plante";
                case SHELF: return "Etagere";
                case FRIDGE: return "Frigo";
                case STOVE: return "Cuisiniere";
                case COUNTER: return "Comptoir";
                case VAULT: return "Coffre-fort";
                case ATM: return "Distributeur";
                case BENCH: return "Banc";
                case BARS: return "Barreaux";
                case DESK: return "Bureau";
                case CABINET: return "Armoire";
                case RACK: return "Ratelier";
                case THRONE: return "Trone royal";
                case DISPLAY: return "Vitrine";
                case POT: return "Vilany (marmite)";
                case SLEEPMAT: return "Tsihy (natte)";
                case BASKET: return "Sobika (panier)";
                case PC: return "Ordinateur";
                case SOFA: return "Canape";
                case WINDOW: return "Fenetre";
                case PICTURE: return "Tableau";
                case CLOCK: return "Horloge";
                case FLAG: return "Drapeau";
                case CROSS: return "Croix rouge";
                case MAP: return "Carte";
                case HOSPBED: return "Lit d'hopital";
                case ROPE: return "Barriere";
                case POSTER: return "Affiche";
                case GONDOLA: return "Rayon";
                case WORKDESK: return "Poste de travail";
                case COFFEE: return "Machine a kafe";
                case WATER: return "Fontaine a eau";
                case WHITEBOARD: return "Tableau blanc";
                case PRINTER: return "Imprimante";
                case BABYFOOT: return "Baby-foot";
                case BOTTLES: return "Bouteilles";
                case DANCEFLOOR: return "Piste de danse";
                case SPEAKER: return "Enceinte";
                case POOL: return "Billard";
                case DJTABLE: return "Platines du DJ";
                case BOARD: return "Tableau des departs";
                case STASH: return "Coffre";
                case CARSHOW: return "Voiture d'exposition";
                case ALTAR: return "Autel";
                case HOLYCROSS: return "Croix";
                case STAINED: return "Vitrail";
                case ELEVATOR: return "Ascenseur";
                case LOGO: return "Logo de l'entreprise";
                case GAMERPC: return "PC gamer";
                case GAMERCHAIR: return "Chaise gamer";
                case LAMP: return "Lampe";
                case NEON: return "Neon GASY";
            }
            return "Objet";
        }
    }

    internal class Bld
    {
        public Rectangle r;
        public int rt, wall, kind, id;
        public string name, owner;
    }

    internal class Furn
    {
        /// <summary>
        /// type holds an FU code. solid starts true, so a Furn counts as solid unless code sets it
        /// false.
        /// </summary>
        public int type, x, y, w, h, state, pal, idx;
        public bool solid = true;
    }

    internal class INpc
    {
        /// <summary>
        /// Position is kept in floats here, while tx and ty are separate ints.
        /// </summary>
        public float x, y;
        public int tx, ty, look, dir, role, sched;
        public string name;
        /// <summary>
        /// lines has no initialiser and stays null until assigned, so readers must handle null.
        /// </summary>
        public string[] lines;
    }

    internal class ShopItem
    {
        public string name;
        public int price;
        public Func<bool> act;
        /// <summary>
        /// icon stays -1 unless Ic is called.
        /// </summary>
        public int icon = -1;
        public ShopItem(string n, int p, Func<bool> a) { name = n; price = p; act = a; }
        /// <summary>
        /// Ic sets the icon and returns the same instance, so it chains after the constructor. For
        /// example, new ShopItem("X", 100, f).Ic(3) gives an item with icon 3.
        /// </summary>
        public ShopItem Ic(int i) { icon = i; return this; }
    }

    internal class Interior
    {
        public int w, h, floor, wallC, doorX, kind;
        /// <summary>
        /// A 2D byte grid. No size is set here, so whoever builds the interior must allocate it.
        /// </summary>
        public byte[,] t;
        public Bld b;
        public string name;
        public Interior parent;
        public int parentX, parentY;
        /// <summary>
        /// Both fields start at -1, which is distinct from any value zero or above stored later.
        /// </summary>
        public int fridgeDay = -1, potDay = -1;
        /// <summary>
        /// All three lists start empty rather than null, so callers can add or iterate without
        /// checks.
        /// </summary>
        public List<Furn> furn = new List<Furn>();
        public List<INpc> npcs = new List<INpc>();
        public List<Warp> warps = new List<Warp>();
    }
}
