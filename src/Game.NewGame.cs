/*
 * Holds the core game state and starts or restarts a game. The constructor builds the art, loads
 * the profile and purchases, and generates the world. It then builds the buildings and the map,
 * and finally calls NewGame. NewGame resets player stats, inventory, weapons, clock, missions,
 * building and economy. It then empties every entity list and refills it with pedestrians, pickups
 * and parked vehicles. ParkFixed looks for an existing vehicle near each fixed spot before parking
 * one, so calling it again adds no duplicates.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

namespace GasyCity
{
    partial class Game{
        public World w=new World();
        Random rnd=new Random();
        /// <summary>
        /// 480 × 270 = 129600, one entry per pixel of the back bitmap; lm has the same length.
        /// </summary>
        public int[] buf=new int[129600];
        byte[] lm=new byte[129600];
        Bitmap back=new Bitmap(480,270,PixelFormat.Format32bppRgb);
        /// <summary>
        /// Indexed by Windows virtual key code. kd holds the keys currently down, and hit holds
        /// only presses seen this frame, which ClearHits wipes on every update.
        /// </summary>
        public bool[] kd=new bool[256];
        public bool[] hit=new bool[256];
        public bool title=true;
        public float health=100, hunger=85, thirst=85;
        public int money=5000;
        /// <summary>
        /// Minutes of the day: Update wraps at 1440 and adds a day, so 480 is 8:00.
        /// </summary>
        public float time=480;
        public int day=1;
        public List<Car> cars=new List<Car>();
        public List<Ped> peds=new List<Ped>();
        List<Pickup> picks=new List<Pickup>();
        List<Part> parts=new List<Part>();
        List<Msg> msgs=new List<Msg>();
        string prompt="", overlayText="", mDest="";
        Dictionary<int,float> treeCd=new Dictionary<int,float>();
        float planeT=40;
        List<DI> dl=new List<DI>();
        List<Car> helis=new List<Car>();
        float fScale=-1;
        public List<Bld> blds=new List<Bld>();
        Dictionary<int,Interior> interiors=new Dictionary<int,Interior>();
        Queue<string> dlg=new Queue<string>();
        string shopTitle="";
        int robbedDay=-1;
        string iPrompt="";
        public string wInput="";
        string wFeed="";
        int workDay=-1, primeDay=-1;
        public int[] inv=new int[21];
        public bool mapPeers=true;
        float birdT=15;
        List<Bird> birds=new List<Bird>();
        public string joinCode="", roomInput="", netName="", hostCode="";
        List<System.Net.IPEndPoint> netBcast=new List<System.Net.IPEndPoint>();
        public Dictionary<int,NetPlayer> netPeers=new Dictionary<int,NetPlayer>();
        public Dictionary<int,NetHost> netHosts=new Dictionary<int,NetHost>();
        public HashSet<int> hostMembers=new HashSet<int>();
        HashSet<int> sessMembers=new HashSet<int>();
        byte[] netRx=new byte[2048];
        public string joinMsg="", netRoom="";
        string carBan="", carBan2="";
        int goldWeekSeen=-1, goldTakenWeek=-1;
        bool gareFirst=true;
        public float jetFuel=100;
        string mgMsg="";
        Color mgMsgC=Color.White;
        float[] zx=new float[4], zv=new float[4];
        readonly List<Action> webDone=new List<Action>();
        string profLast="", profName="";
        Dictionary<int,int[]> hchest=new Dictionary<int,int[]>();
        int wchestH=-1;
        string wchestMsg="";
        int pcTab=1;
        public int tradeRisk=1;
        public double mIdx=1000;
        long lastTick=-1;
        List<float> idxHist=new List<float>(), balHist=new List<float>();
        List<string> mktNews=new List<string>();
        Dictionary<string,TxtEntry> txtCache=new Dictionary<string,TxtEntry>(), bubCache=new Dictionary<string,TxtEntry>();
        string rideDest="";
        int rideDestNode=-1;
        List<int> ridePath=new List<int>();
        readonly Dictionary<long,NetDrop> netDrops=new Dictionary<long,NetDrop>();
        readonly HashSet<long> dropCredited=new HashSet<long>();
        float lastHitT=-99;
        string lastHitName="";
        readonly Queue<string> qCard=new Queue<string>();
        float qPrevHunger=-1, qPrevThirst=-1, qPrevFuel=-1;
        public string title2="", redeemText="", redeemMsg="";
        Color redeemCol=Color.White;
        readonly object redeemLock=new object();
        Interior[] redFloors=new Interior[33];
        public int douDay=-1;
        float dockNext=-1;
        public int pingMs=-1;
        int pingLastOk=-1;
        string[] slotInfo=new string[3];
        List<PointF> anchors=new List<PointF>();
        string shareNearName="";
        Dictionary<int,float> persSeen=new Dictionary<int,float>();
        public float splashT=SPLASH;
        readonly List<TapZ> tapZones=new List<TapZ>();
        Dictionary<long,List<int>> routeCache=new Dictionary<long,List<int>>();
        string mmTo="";
        int mmAmt=5000;
        public string mmNameIn="", mmAmtIn="";
        string mmDay="";
        List<string> mmHist=new List<string>(), mmSeen=new List<string>();
        HashSet<long> mmUdpSeen=new HashSet<long>();
        float mmPollT=3;
        int mmServerLeft=-1;
        List<VolaTx> mmOut=new List<VolaTx>();
        public string cycName="";
        int wxDay=-1;
        float rainStart=-1, rainEnd=-1, cycStart=-1, cycEnd=-1;
        /// <summary>
        /// World generation must run before BuildBuildings and before w.start is read. NewGame
        /// comes last, so it resets state on top of the built world.
        /// </summary>
        public Game(){Art.Build();LoadProfile();LoadPurchases();w.Gen();BuildBuildings();px=w.start.X;py=w.start.Y;pdir=0;camX=px;camY=py;BuildMap();NewGame();}
        public void NewGame(){
            ResetInside();
            ResetLife();
            px=w.start.X;py=w.start.Y;pdir=0;paim=1.57f;camX=px;camY=py;
            if(pcar!=null){pcar=null;}
            lastCar=null;
            // Money restarts at 5000, the same as the field's initial value. All 21 inventory
            // slots are zeroed except slot 16, which is set to 1.
            health=100;hunger=85;thirst=85;money=5000;for(int k=0;k<21;k++)inv[k]=0;inv[16]=1;ride=null;rideState=0;hchest.Clear();ownedCar=null;delOn=false;delCount=0;delEarned=0;tradeBal=0;tradeIn=0;tradeRisk=1;mIdx=1000;lastTick=-1;idxHist.Clear();balHist.Clear();mktNews.Clear();pcOpen=false;invOpen=false;
            // nouvelle aventure : missions, journee, flags a remettre a zero
            QuestReset();
            BuildReset();
            wanted=0;wantedT=0;bustT=0;crimeCd=0;drunkT=0;overlayT=0;
            // Weapons return to the same layout as the field initializers: only slot 0 owned, no
            // ammo, slot 0 selected.
            time=480;day=1;for(int b=0;b<10;b++){hasW[b]=b==0;ammo[b]=0;}curW=0;mState=0;mPassenger=null;
            // The lists are emptied before spawning, so a restart never keeps vehicles or
            // pedestrians from the previous game.
            cars.Clear();peds.Clear();picks.Clear();bullets.Clear();parts.Clear();msgs.Clear();treeCd.Clear();
            // quelques pietons d'abord, pour que la ville soit vivante des le depart
            for(int i=0;i<80;i++)Spawn(true);
            // Each world spot gives x, y and a third value copied into wt.
            foreach(int[] p in w.wspots){Pickup pk=new Pickup();pk.x=p[0];pk.y=p[1];pk.wt=p[2];picks.Add(pk);}
            // quelques motos garees au depart
            Park(4,w.start.X+30,w.start.Y+2,0);Park(4,w.start.X-40,w.start.Y+2,2);Park(4,(w.gare.X+4)*16,(w.gare.Y+5)*16,1);
            // les engins fixes : helicos aux heliport, bateaux au ponton
            ParkFixed();
            // The plane timer goes back to the same 40 as its field initializer.
            planeOn=false;planeT=40;
            // l'economie globale
            ResetEconomy();
        }
        // helicopteres sur les heliports, bateaux au ponton : toujours la meme chose
        void ParkFixed(){
            // Boats take variant i%3, so spots 0 to 5 get variants 0,1,2,0,1,2. Helicopters take
            // their pad index.
            for(int i=0;i<w.helipads.Count;i++)if(!ParkedNear(5,w.helipads[i]))Park(5,w.helipads[i].X,w.helipads[i].Y,i);
            for(int i=0;i<w.boats.Count;i++)if(!ParkedNear(6,w.boats[i]))Park(6,w.boats[i].X,w.boats[i].Y,i%3);
            // motos du depot
            foreach(PointF spot in w.depotMotos)if(!ParkedNear(4,spot))cars.Add(new Car{type=4,variant=1,hp=CT[4].hp,x=spot.X,y=spot.Y,ang=-1.57f,owned=true,depot=true,fuel=100});
            ParkTanks();
        }
        /// <summary>
        /// Returns true when a car of that type lies closer than 24 units, which stops ParkFixed
        /// from stacking duplicates.
        /// </summary>
        bool ParkedNear(int type,PointF p){foreach(Car c in cars)if(c.type==type&&U.Dist(c.x,c.y,p.X,p.Y)<24)return true;return false;}
        /// <summary>
        /// The car is added only when CarFree accepts the spot; otherwise it is dropped without
        /// notice, so a blocked spot yields no vehicle.
        /// </summary>
        void Park(int type,float x,float y,int v){Car c=new Car();c.type=type;c.variant=v;c.x=x;c.y=y;c.ang=0;c.driver=0;c.hp=CT[type].hp;if(CarFree(c,x,y,0))cars.Add(c);}


    }
}
