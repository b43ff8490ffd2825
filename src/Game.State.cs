/*
 * Holds the instance state of the game that the other parts of Game share: menus and panels,
 * player status, police, work and jobs, bank and trading, weather, the minigames (cock fight,
 * zebu race, moraingy, football), deliveries, rides, the story quest, multiplayer and its relay,
 * crowd sharing, fonts and bitmaps, and the debug and frame timers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace GasyCity
{
    partial class Game
    {
        // ---------- menus et partie ----------
        public bool started, paused;
        public int menuPage;
        int menuSel, slotSel;
        public bool quit;
        /// <summary>
        /// Police difficulty, the index into DN and the D* tables: 0 Facile, 1 Normale, 2 Difficile.
        /// </summary>
        int diff=1;
        /// <summary>
        /// Save folder found once by PcSaveRoot; static like SaveRoot, which fills it.
        /// </summary>
        static string pcRoot;

        // ---------- boutiques, dialogues, interieurs ----------
        /// <summary>
        /// The room the player is in; null outdoors. ipx/ipy is the player's position in it and
        /// doorTX/doorTY the outdoor door tile it was entered from.
        /// </summary>
        Interior inside;
        float ipx, ipy;
        int doorTX, doorTY;
        List<ShopItem> shop;
        Func<List<ShopItem>> shopBuilder;
        int shopSel;
        Action afterDlg;
        bool homeBedMenu;
        short[,] bmap;
        Bld churchBld;
        float churchT;

        // ---------- ecran, polices, cartes ----------
        Font fS, fM, fB, fT;
        Bitmap mapBmp, atlasBmp, playerBmp;
        public bool bigMap, mapPOI;
        public bool fastBlit;
        float overlayT;
        bool overlayDead;
        float carBanT, gareT;

        // ---------- inventaire, PC ----------
        public bool invOpen;
        int invSel, invTab;
        public bool pcOpen;
        int pcSel;

        // ---------- clavier a l'ecran, chat ----------
        bool kbOpen, kbChat, kbCaps;
        int kbCode, kbX, kbY;
        bool chatPanel;
        int cpTab, cpScroll;
        int chatSeq;
        float mySayT;
        string nativeChat;

        // ---------- personnalisation ----------
        int cuSel;
        float cuSpin;
        int[] cuBackup;
        string cuNameBackup="";

        // ---------- joueur, police ----------
        float immuneT, wantedT, bustT, crimeCd, alarmT, wCd;
        bool fallOff, heliLanded, noDodge;
        float stuckT;
        bool warnH, warnT;
        float noRunMsgT;
        bool lowFuelWarned;
        int blastKind;
        float tankNext;
        Car lastCar;
        float aroEnd, heryEnd, hainganaEnd;
        bool devGod;

        // ---------- jetpack ----------
        bool hasJet, jetOn;
        float jetWarnT;
        /// <summary>
        /// Built once by the static JetArt and shared by every game.
        /// </summary>
        static Sprite[] jetSpr, jetFlame;

        // ---------- circulation, foule ----------
        int aiBumps;
        int[] lockBy;
        float[] lockTime;
        float spawnT, spX, spY;
        float plSpd;
        int drivenSeq, pedSeq;
        List<List<int>> busLines;
        float busT, transT;
        int atmCand;
        List<Point> stallSpots;
        Point cencoDoor, cencoCorr;
        public int officeCount;
        int leftToday;
        float commuteT, leaveT, vendorT;
        bool paradeSpawned, famSpawned;

        // ---------- taxi, bus, missions taxi ----------
        public Car ride;
        int ridePrice;
        float rideT;
        PointF rideTarget;
        bool wantOff;
        Ped mPassenger;
        int mReward;

        // ---------- travail au bureau ----------
        public bool working;
        public bool contract;
        int wa, wb, wop, wAns;
        float wFeedT;
        bool wFeedOk;
        int solvedToday, earnedToday, totalSolved, totalEarned, totalErrors;
        int oddCount;

        // ---------- livraisons ----------
        bool delOn;
        Bld delBld;
        float delX, delY, delT;
        int delCount, delEarned;

        // ---------- contrats de transport ----------
        int ctQ, ctTo, ctReward;
        float ctDeadline;

        // ---------- douane ----------
        bool douOn;
        int douCtl, douGain, douScore, douShifts;
        DouCase dc;

        // ---------- banque, bourse, economie ----------
        public int bankMoney;
        public double tradeBal;
        double tradeIn;
        float tradeT=5, microT=2;
        int evKind, evGood;
        float evLeft;
        int fields;
        float harvest;
        float[] stationFuel;

        // ---------- meteo ----------
        float rain, rainPow, wet, windX;
        bool cyclone, cycWarned;
        float flashT, thunderT;

        // ---------- construction ----------
        bool buildMode, hasPlot;
        int plotX, plotY;

        // ---------- combat de coqs ----------
        bool cfOpen;
        int cfPhase, cfSel, cfBet, cfOpp, cfWins, cfLosses;
        float cfHp1, cfHp2, cfCur, cfCd, cfOppT, cfWarn, cfL1, cfL2, cfT, cfDodgeT, cfShake, cfMsgT, cfShoutT;

        // ---------- mini-jeux : course de zebus, moraingy ----------
        int mgOpen, mgPhase, mgSel, mgBet, mgWins, mgLosses;
        float mgMsgT;
        float zT, zBoostT, zNoiseT;
        int zBoosts, zFated=-1, zWinner=-1;
        float mHp1, mHp2, mWarn, mIdle, mOpenT, mCd, mGuardT, mDodgeT, mHitT1, mHitT2;

        // ---------- football a Mahamasina ----------
        float ballX, ballY, ballVX, ballVY, kickCd, goalT;
        int scoreA, scoreB;
        bool matchSpawned, matchWas;

        // ---------- quete ----------
        int qChap, qFlags;
        float qDist, qLastX, qLastY, qT;
        bool qIntro, qHide;

        // ---------- sauvegarde automatique ----------
        float autoT, autoFlashT;
        long autoSig;
        bool autoSigSet;

        // ---------- sommeil partage ----------
        bool sleepWait;
        float sleepSendT;

        // ---------- multijoueur ----------
        public bool netOn;
        public int netRole;
        bool netOnline, netScan;
        int netId, netSession, netTeam;
        System.Net.Sockets.Socket netSock;
        float netSendT, netIfT, netAnnT;
        bool netPanel;
        int mpView, mpSel;
        int joinTarget, joinHash, joinPick;
        float joinT, joinResend;
        bool worldJoin;
        Action onJoined;
        bool pvpOn, friendlyFire;
        int lastHitId;
        int hitSeq, dropSeq;
        float hitMsgT;
        int rxNet, rxRej;

        // ---------- relais en ligne ----------
        System.Net.IPEndPoint relayEp;
        int relayState, relayCount;
        float relayWait, relayHelloT;

        // ---------- debit et ping ----------
        long txBytes, rxBytes, txLast, rxLast;
        float txRate, rxRate, rateT;
        int pingSeq;
        float pingT;
        /// <summary>
        /// Cache of the static NetworkLabel: the last label read in the background and when.
        /// </summary>
        static string netLabel;
        static DateTime netLabelT;

        // ---------- monde partage (foule) ----------
        int shareMaster;
        bool shareSending;
        float shareSendT, shareSeen, shareMX, shareMY;
        int shareTx, shareRx;

        // ---------- profil et coffre en ligne ----------
        int profState;
        float profT;
        bool profBusy;
        int[] wchest;
        bool wchestBusy;

        // ---------- Mvola ----------
        bool mmCash, mmConfirm, mmPollBusy;
        int mmCashId, mmToId, mmSent;

        // ---------- debug et mesures ----------
        public bool dbgOn;
        public float dbgFps;
        float dbgFrameMs;
        int dbgFrames, dbgUpdN, dbgRenN;
        double dbgFpsT, dbgLastFrame, dbgUpdStart, dbgRenStart, dbgUpdAcc, dbgRenAcc, dbgUpdMs, dbgRenMs;
        public double pfWorld, pfBlit, pfHud;
        /// <summary>
        /// Set to -1 in the static constructor (Game.StaticInit.cs).
        /// </summary>
        static float spScale;
    }
}
