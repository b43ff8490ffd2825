/*
 * Declares the named constants of the Game class and its static tables. The tables are filled once
 * by the static constructor in Game.StaticInit.cs; only the few that are set elsewhere
 * (HasKeyChars by the window) start here. DOU_INSP also serves a story objective in
 * Game.StaticInit.cs, so changing it changes that objective too.
 */
using System;

namespace GasyCity
{
    partial class Game
    {
        // ---------- argent ----------
        private const int ATM_FEE = 300;            // frais d'un retrait au distributeur
        private const int DELIVERY_PAY = 5000;      // paie d'une livraison Gasy Express
        private const int PLOT_PRICE = 50000;
        private const int MIN_DEPOSIT = 100000;     // virement minimum BRED -> trading
        private const int JET_REFUEL = 30000;       // recharge du jetpack
        private const int CHEST_MAX = 999;          // par objet et par coffre

        // ---------- joueur et jeu ----------
        private const int FULL_AT = 95;             // faim (et soif) a partir de laquelle on n'a plus faim
        private const float STARVE_DMG = 0.5f;      // vie perdue par seconde le ventre vide
        private const int DOU_INSP = 25;            // points de douane pour devenir Inspecteur
        private const float GREN_G = 380f;          // gravite des grenades
        private const int AUTO_PERIOD = 300;        // sauvegarde auto periodique : 5 min
        private const float SPLASH = 3.2f;          // duree de l'ecran d'accueil (s)

        // ---------- reseau ----------
        private const int VERSION = 57;
        private const int API_PORT = 47778;         // API web du relais (profils, coffres, vola)
        private const string WORLD_ROOM = "MONDE";  // le salon du monde public
        private const int WORLD_HOST = 1;           // id du serveur qui fait vivre le monde public
        private const float SHARE_NEAR = 900f;      // portee du monde partage
        private const float FOLLOW_IN = 900f;       // on commence a suivre un meneur a cette distance
        private const float FOLLOW_OUT = 1100f;     // et on le lache au-dela de celle-ci
        private const string VolaTitle = "Alefa vola";

        /// <summary>
        /// World tile codes, as At returns them.
        /// </summary>
        enum W { WATER = 5 }

        // ---------- tables remplies par le constructeur statique (Game.StaticInit.cs) ----------
        static string[] Riddles;
        static byte[] ChatMagic, HitMagic, NetMagic, JoinMagic, AnsMagic, RelayHello, DropMagic;
        static byte[] PingMagic, PongMagic, ShareMagic, ShareEvMagic, PersMagic, VolaMagic;
        static string[] ChatQuick, CpTabs, FirstNames, ForeignNames;
        static DateTime Day1;
        static string[] WDay, WDayFr, MonthFr;
        static string[] CName, CDesc;
        static float[] CPow, CHp, CWin, CCd;
        static int[] Bets;
        static string[] Owners;
        static string[] BN;
        static int[] BP;
        static string[] KbRows, KbSpecial, CuRows, Parcels, TeamName, AnimalCries;
        public static string[] WN;
        public static int[] WPrice, WAmmoPrice, WAmmoN, WPel;
        public static float[] WRate, WDmg;
        static float[] WSpread;
        static string[] DN;
        static float[] DDecay, DNear, DCarSpd, DThr, DPedSpd, DChase, DBustFoot, DBustCar;
        static int[] DShoot, DCarSpawn;
        static string[] FN;
        static int[] FP, FH, FT;
        static string[] OWNERS;
        static string RelayHost;
        static string[] ColName;
        static int[] MgBets;
        static string[] ZName;
        static float[] ZOdds, ZBase, ZChance;
        static int[] ZCol;
        static string[] MName;
        static int[] MBet;
        static float[] MMult, MHp, MDmg, MWarn, MIdle;
        static int WebTimeout;
        static string[] RiskName;
        static float[] RiskBeta;
        static QChap[] QC;
        /// <summary>
        /// Base address of the gift-code server; the --redeem mode points it at its own local one.
        /// </summary>
        public static string RedeemUrl;
        static string[] RedName;
        static int[] RedTheme, RedLogo;
        static string[] DouRanks;
        static int[] DouPay;
        static string[] DouVeh, DouFrom, DouContra, DouSusp, DouCalm;
        static string[] SplashTips, BusName;
        static int[] VolaAmounts, CashAmounts;
        static string[] CycNames;

        /// <summary>
        /// True when the window delivers real typed characters (set by GameForm).
        /// </summary>
        public static bool HasKeyChars;
    }
}
