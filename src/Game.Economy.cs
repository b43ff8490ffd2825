/*
 * Runs the country-wide trading economy and the menus the player uses to take part in it.
 * EconTick, driven with the frame's dt, applies production and consumption to the shared stock
 * table, grows owned rice harvests, moves convoys in the ships list, and fires timers for
 * PlanTrades, MicroTrade and NewEvent. The trade post and station menus read and change the same
 * stock, cargo, money, fields and harvest state through ShopItem delegates. UseFuel and the
 * helicopter refuel helpers manage fuel, TabEconomy draws a summary of all this state, and two
 * headless tests drive Update and Drive directly to report what happened.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;

namespace GasyCity {
partial class Game {
void EconTick(float dt){
    // h scales every rate below by dt/60, so production, consumption and harvest growth all
    // advance at the same pace.
    float h=dt/60f;
    // production / consommation partout dans le pays
    for(int t=0;t<13;t++) for(int gd=0;gd<6;gd++){
        float d=TW.Prod[t,gd]*ProdMul(t,gd)-TW.Cons[t,gd]*ConsMul(t,gd);
        // Each town and good stock is clamped to 0..220, so it can never go negative or grow past
        // 220 whatever the production minus consumption is.
        stock[t,gd]=U.Cl(stock[t,gd]+d*h,0,220);
    }
    // Harvest grows by fields*2.5*h but is capped at fields*50; with no fields the
    // harvest is left untouched.
    if(fields>0) harvest=Math.Min(fields*50, harvest+fields*2.5f*h);
    CheckContract();
    // Iterates backwards so that RemoveAt on an arrived ship does not shift the ships still to be
    // visited.
    for(int i=ships.Count-1;i>=0;i--){ var s=ships[i]; ShipProgress(s,dt);
        if(s.left<=0){ ShipArrived(s); ships.RemoveAt(i);} }
    StationTick(h);

    // convois entre grossistes + petites operations entre habitants (visibles dans le journal)
    tradeT-=dt;
    // The next convoy planning is due 15 to 26 time units later, since rnd.Next(12) returns 0..11.
    if(tradeT<=0){ tradeT=15+rnd.Next(12); PlanTrades(); }
    microT-=dt;
    // Neighbour deals fire every 6 to 15 time units.
    if(microT<=0){ microT=6+rnd.Next(10); MicroTrade(); }
    // evenements
    if(evLeft>0){ evLeft-=dt; if(evLeft<=0){ Log("Fin de l'evenement : "+evText); evTown=-1; evMul=1f; } }
    eventT-=dt;
    // A new event is due 360 to 839 time units later, and it may start while another is still
    // running.
    if(eventT<=0){ eventT=360+rnd.Next(480); NewEvent(); }
}

// convois : du grossiste le moins cher (avec du stock) vers la ville qui paie le plus
void PlanTrades(){
    // Each good gets at most one new convoy per call, and planning stops once 24 ships are on the
    // road.
    for(int gd=0; gd<6 && ships.Count<24; gd++){
        int src=-1, dst=-1; float lo=1e9f, hi=0f;
        for(int t=0;t<13;t++){
            float p=Price(t,gd);
            // Only a town holding more than 14 units can be a source; the destination is the
            // highest price anywhere, even with no stock.
            if(stock[t,gd]>14f && p<lo){ lo=p; src=t; }
            if(p>hi){ hi=p; dst=t; }
        }
        // A convoy needs a real price gap: with lo=1000 the destination must pay at least 1350.
        if(src<0 || dst<0 || src==dst || hi<lo*1.35f) continue;
        int same=0; foreach(var o in ships) if(o.g==gd && o.to==dst) same++;
        if(same>=3) continue;                           // pas plus de 3 convois par marchandise vers la meme ville
        // Loads up to 30 units and leaves 8 behind: stock 40 gives q=30, stock 15 gives q=7, and a
        // result below 3 is skipped.
        int q=(int)Math.Min(30f, stock[src,gd]-8f);
        if(q<3) continue;
        stock[src,gd]-=q;
        float dist=U.Dist(TW.Pos[src].X,TW.Pos[src].Y,TW.Pos[dst].X,TW.Pos[dst].Y);
        var sh=new Ship(); sh.from=src; sh.to=dst; sh.g=gd; sh.q=q;
        // Travel time is 30 plus 1.1 per unit of distance, so a distance of 100 gives
        // total=left=140, counted down by ShipProgress.
        sh.total=sh.left=30f+dist*1.1f;
        // The route key src*100+dst identifies a directed town pair, and positions are multiplied
        // by 16 before Route is called.
        AttachRoute(sh, Route(src*100+dst, new PointF(TW.Pos[src].X*16, TW.Pos[src].Y*16), new PointF(TW.Pos[dst].X*16, TW.Pos[dst].Y*16)));
        ships.Add(sh);
        // A convoy with no path is logged as a trader; otherwise good 5 is carried by a tanker and
        // the others by a truck.
        Log((sh.path!=null ? (gd==5?"Une citerne":"Un camion") : "Un commercant")+" charge "+q+" "+GD.Unit[gd]+"s de "+GD.Short[gd]+" a "+TW.Short[src]+" pour "+TW.Short[dst]);
    }
}

// MICRO-ECONOMIE : les habitants achetent, vendent et echangent entre eux (visible dans le journal)
void MicroTrade(){
    // Picks town 0 with probability 6/10, otherwise any of the 13 towns, which can again be town
    // 0.
    int town = rnd.Next(10)<6 ? 0 : rnd.Next(13);   // plutot a la capitale mais partout ailleurs aussi
    int good = rnd.Next(6);
    // Below one unit in stock, only a shortage is logged and no deal is made.
    if(stock[town,good] < 1f){
        Log("Penurie de "+GD.Short[good]+" a "+TW.Short[town]+" ! Les gens cherchent partout.");
        return;
    }
    int qty = 1+rnd.Next(3);
    string a = OWNERS[rnd.Next(OWNERS.Length)];
    string b = OWNERS[rnd.Next(OWNERS.Length)];
    // When both names come out the same, the second party becomes a neighbour so no one trades
    // with themselves.
    if(a==b) b="un voisin";
    // The price is truncated to whole hundreds before being multiplied by 100: a price of
    // 1250 gives 12*100.
    int ari = (int)(Price(town,good)/100f)*100;
    string verb = new string[]{" achete "," echange "," vend "}[rnd.Next(3)];
    if(verb==" echange ")
        Log(a+" echange "+qty+" "+GD.Short[good]+" contre du riz avec "+b+" ("+TW.Short[town]+")");
    else
        Log(a+verb+qty+" "+GD.Unit[good]+(qty>1?"s":"")+" de "+GD.Short[good]+(verb==" achete "?" a ":" a ")+b+" : "+Fmt(ari*qty)+" Ar ("+TW.Short[town]+")");
}

// ====== EVENEMENTS qui changent les prix a Madagascar ======
void NewEvent(){
    // Cases 0 to 5 and the default each have a 1/7 chance; evLeft is set to 180..479 time units
    // before the case is chosen.
    int k = rnd.Next(7);
    evLeft = 180+rnd.Next(300);
    switch(k){
        case 0: evKind=0;evTown=1;evGood=0;evMul=2.2f; evText="Bonne recolte de riz a Antsirabe ! Le riz va baisser."; break;
        case 1: evKind=0;evTown=2;evGood=1;evMul=0f;   evText="Cyclone sur la cote Est : la peche est arretee a Toamasina !"; break;
        case 2: evKind=0;evTown=2;evGood=5;evMul=0f;   evText="Le petrolier est en retard au port : penurie d'essence en vue !"; break;
        case 3: evKind=1;evTown=0;evGood=2;evMul=3f;   evText="Fete a Tana : tout le monde veut de la viande de zebu !"; break;
        case 4: evKind=0;evTown=4;evGood=3;evMul=2.5f; evText="Saison des litchis et des mangues a Andasibe !"; break;
        case 5: evKind=0;evTown=1;evGood=0;evMul=0.2f; evText="Secheresse a Antsirabe : la recolte de riz est mauvaise..."; break;
        default:evKind=1;evTown=0;evGood=4;evMul=4f;   evText="Des acheteurs etrangers raflent la vanille a Tana !"; break;
    }
    Log("EVENEMENT : "+evText);
    // The event banner is only shown when title is false; the log entry is always written.
    if(!title) Say("Vaovao (Infos) : "+evText, Color.Gold);
}

// ---------------------------------------------------------
//  TRADE POSTS : les grossistes de chaque ville
// ---------------------------------------------------------
public void OpenTradePost(int town){
    // MakeOffer runs before the menu opens, and the list delegate then includes ContractItems for
    // this town.
    MakeOffer(town);
    OpenShop("Grossiste - "+TW.Name[town], delegate {
        var list=new List<ShopItem>();
        // An information line with price 0 and an action that always returns false, so selecting
        // it does nothing.
        list.Add(new ShopItem("Ta cargaison : "+CargoCount()+" / "+Capacity()+(CargoCar()!=null?"  ("+CT[CargoCar().type].name+")":"  (a pied : gare ton vehicule a cote ; taxi-brousse 30, camion 60)"), 0, ()=>false));
        ContractItems(town,list);
        for(int g=0;g<6;g++){
            // Copies the loop variable so each delegate captures its own good rather than the
            // shared g, which would be 6 once the loop ends.
            int gg=g;
            int b=BuyPrice(town,gg), s=SellPrice(town,gg), st=(int)stock[town,gg];
            // --- acheter ---
            if(st>=1) list.Add(new ShopItem("Acheter 1 "+GD.Unit[gg]+" de "+GD.Short[gg]+"  (stock "+st+")", b, delegate{
                // Refuses the purchase when cargo is full; the hint shown depends on whether a
                // cargo vehicle is nearby.
                if(CargoCount()>=Capacity()){ Say(CargoCar()==null?"A pied tu ne portes que 2 : gare ton vehicule juste a cote (voiture 10, taxi-brousse 30, camion 60).":"Plus de place ! Il faut un vehicule plus grand (voiture 10, taxi-brousse 30, camion 60).", Color.Salmon); return false; }
                // Returns true after moving one unit from the town stock into cargo; the item
                // carries price b, while a sale below uses price 0.
                cargo[gg]++; stock[town,gg]-=1; return true; }));
            else list.Add(new ShopItem("Rupture de stock : "+GD.Short[gg], 0, ()=>false));
            // --- vendre ---
            if(cargo[gg]>0) list.Add(new ShopItem("   Vendre 1 "+GD.Short[gg]+" (tu en as "+cargo[gg]+")   +"+Fmt(s)+" Ar", 0, delegate{
                // A sale credits money itself, using the price s read when the list was built, and
                // puts the unit back into the town's stock.
                money+=s; cargo[gg]--; stock[town,gg]+=1; return false; }));
        }
        // tout vendre d'un coup
        if(CargoCount()>0){
            int tot=0;
            // The total shown uses prices before any unit is sold, so it can differ from what is
            // finally earned.
            for(int g=0;g<6;g++) tot+=cargo[g]*SellPrice(town,g);
            list.Add(new ShopItem("Tout vendre ici   (+"+Fmt(tot)+" Ar)", 0, delegate{
                int gain=0;
                // SellPrice is read again for every unit, after the previous unit has been added
                // to the stock.
                for(int g=0;g<6;g++){ while(cargo[g]>0){ int s=SellPrice(town,g); gain+=s; money+=s; cargo[g]--; stock[town,g]+=1; } }
                Say("Vendu ! +"+Fmt(gain)+" Ar", Color.LightGreen);
                Log("Tu vends ta cargaison a "+TW.Short[town]+" (+"+Fmt(gain)+" Ar)");
                return false; }));
        }
        // RIZIERES (Antsirabe) : achat / recolte
        if(town==1){
            // Only Antsirabe's post (town 1) sells plots, at 80000 each, up to 3 plots.
            if(fields<3) list.Add(new ShopItem("Acheter une parcelle de riziere ("+(fields+1)+"/3)", 80000, delegate{
                fields++; Say("Tu possedes maintenant "+fields+" parcelle(s) de riziere ! Elles produisent du riz toutes seules.", Color.Gold);
                Log("Tu achetes une parcelle de riziere a Antsirabe"); return true; }));
            if(fields>0){
                int hv=(int)harvest;
                list.Add(new ShopItem("Recolter ton riz : "+hv+" sacs  -> cargaison", 0, delegate{
                    // Takes the smaller of free room and whole harvested units: with room 5 and
                    // harvest 12.7, 5 go to cargo and 7.7 stay.
                    int room=Capacity()-CargoCount(); int g=Math.Min(room,(int)harvest);
                    // hv is the harvest read when the list was built, which picks between the
                    // not-ready and no-room messages.
                    if(g<=0){ Say(hv<=0?"Le riz n'est pas encore pret.":"Plus de place dans ta cargaison !", Color.Salmon); return false; }
                    cargo[0]+=g; harvest-=g; Say("Recolte : +"+g+" sacs de riz", Color.Gold); return false; }));
                list.Add(new ShopItem("Vendre ta recolte ici : "+hv+" sacs  (+"+Fmt(hv*SellPrice(town,0))+" Ar)", 0, delegate{
                    // Only whole units are sold and the fractional rest of harvest stays; each
                    // unit is priced after the previous one was added to stock.
                    int h=(int)harvest; if(h<=0)return false; int t=0;
                    for(int i2=0;i2<h;i2++){ int s=SellPrice(town,0); t+=s; stock[town,0]+=1; }
                    money+=t; harvest-=h; Say("Recolte vendue : +"+Fmt(t)+" Ar", Color.LightGreen); return false; }));
            }
        }
        // The closing item has a null action.
        list.Add(new ShopItem("Fermer", 0, null));
        return list;
    });
}

/// <summary>
/// Opens the fuel menu for the station nearest the player and ties refuelling and jerrycan
/// purchases to that station's tank level.
/// </summary>
public void OpenStation(){
    OpenShop("Station "+NearStationBrand()+" (lasantsy)", delegate{
        var list=new List<ShopItem>(); int si=NearestStation(px,py);
        // Rebuilds the station tanks whenever their count no longer matches the number of station
        // signs.
        if(stationFuel==null||stationFuel.Length!=w.stationSigns.Count) InitStations();
        // With no station found (si<0), the tank is treated as 50, and below 3 the station counts
        // as dry.
        float sf=si>=0?stationFuel[si]:50f; bool dry=sf<3f;
        int u=FuelUnit();
        // Flags a tanker on the way when any ship has this station as its target.
        bool arriving=false; foreach(var c2 in ships) if(c2.station==si) arriving=true;
        list.Add(new ShopItem("Prix : "+Fmt(u)+" Ar l'unite   "+(dry?"*** CUVE VIDE ***":"cuve de la station : "+(int)sf+"%")+(arriving?"  (citerne en route)":""), 0, ()=>false));
        if(!dry){
            if(pcar!=null && pcar.fuel<99){
                // Buys the missing fuel rounded up: fuel 37.4 gives need 63, costing 63*u, and
                // takes 63/6=10.5 off the station tank.
                int need=(int)Math.Ceiling(100-pcar.fuel);
                list.Add(new ShopItem("Faire le plein ("+need+" unites)", need*u, delegate{ pcar.fuel=100; if(si>=0) stationFuel[si]=Math.Max(0f,stationFuel[si]-need/6f); Say("Le plein est fait !", Color.LightGreen); lowFuelWarned=false; return true; }));
            } else if(pcar==null)
                list.Add(new ShopItem("(Viens en vehicule pour faire le plein)", 0, ()=>false));
            // The jerrycan costs 35 fuel units and is added with AddItem(10,1), whose result is
            // returned as the action's result.
            list.Add(new ShopItem("Acheter un bidon d'essence (+35)  -> sac", u*35, delegate{ return AddItem(10,1); }));
        }
        list.Add(new ShopItem("Fermer", 0, null));
        return list;
    });
}

// ---------------------------------------------------------
//  CONSOMMATION D'ESSENCE + PANNE SECHE
// ---------------------------------------------------------
void UseFuel(Car c, float dt, ref float thr){
    // Drains fuel from car c each frame, and when it runs dry it forces the throttle to zero
    // through thr.
    if(c.type==10) return;                       // pas d'essence
    // The drain rate per unit of speed depends on the type: 5 uses .008, 4 uses .002, 2 uses .005,
    // and others .0035.
    float rate = c.type==5? .008f : c.type==4? .002f : c.type==2? .005f : .0035f;
    // helico : consommation en plus quand il vole en l'air
    if(c.type==5 && c.alt>2) c.fuel -= .25f*dt;
    // Drain follows the absolute speed, so reversing burns fuel too: type 2 at speed 100 for one
    // second loses 0.5.
    c.fuel = Math.Max(0, c.fuel - Math.Abs(c.spd)*dt*rate);
    if(c.fuel<=0){ thr=0;
        // Landing is started only once, and only for a helicopter still in the air.
        if(c.type==5 && !c.landing && c.alt>0){ c.landing=true; Say("Panne seche ! L'helicoptere descend...", Color.OrangeRed); }
        prompt="PANNE SECHE ! Bidon (I) ou station-service"; return; }
    // Each warning is shown once below 15, until a refuel resets lowFuelWarned.
    if(c.fuel<15 && !lowFuelWarned && c.type==5){ lowFuelWarned=true; Say("Helico presque vide ! Pose-toi sur un helipad (Ivato) ou pres d'une station (S), descends et [E] a cote.", Color.Orange); }
    else if(c.fuel<15 && !lowFuelWarned){ lowFuelWarned=true; Say("Reservoir presque vide ! Trouve une station-service (S sur la carte).", Color.Orange); }
}

// helico au sol a cote d'un helipad ou d'une pompe : plein depuis l'helico
Car HeliToFuel(){
    // Returns a parked, undriven, intact helicopter within 44 of the player that is near fuel, or
    // null.
    foreach(var c in cars){
        // The first helicopter that passes this filter decides the result, as the loop returns
        // right after checking it.
        if(c.type!=5 || c.wreck || c.driver!=0 || c.alt>=1 || U.Dist(c.x,c.y,px,py)>=44) continue;
        bool ok=false;
        // A helipad within 90 or a pump within 110 counts as a fuel point.
        foreach(var pd in w.helipads) if(U.Dist(pd.X,pd.Y,c.x,c.y)<90) ok=true;
        foreach(var pp in w.pumps) if(U.Dist(pp.X,pp.Y,c.x,c.y)<110) ok=true;
        return ok?c:null;
    }
    return null;
}
/// <summary>
/// Returns true only when E was pressed and handled, whether or not the player could pay; otherwise
/// only the prompt is set.
/// </summary>
bool HeliFuelFoot(){
    Car c=HeliToFuel(); if(c==null || c.fuel>=99) return false;
    // Cost is the missing fuel rounded up times FuelUnit: fuel 20 gives 80 units.
    int need=(int)Math.Ceiling(100-c.fuel), cost=need*FuelUnit();
    prompt="[E] Faire le plein de l'helicoptere ("+(int)c.fuel+"%) : "+Fmt(cost)+" Ar";
    if(Hit(Keys.E)){
        if(money<cost) Say("Pas assez d'argent pour le plein ("+Fmt(cost)+" Ar). Un bidon (sac) marche aussi.", Color.Salmon);
        else { money-=cost; c.fuel=100; lowFuelWarned=false; Say("Plein de l'helicoptere fait !", Color.LightGreen); }
        return true;
    }
    return false;
}

// test HEADLESS : grossiste de chaque ville + a pied en mer -> remonte + camion bloque par l'eau
public string TestV57(){
    // verifier que chaque ville a son grossiste
    string msg = "grossistes :";
    // Marks every town found behind a trade post so that towns with none can be listed as missing.
    bool[] got=new bool[13];
    // A post that maps to no town is reported with its T and M values so the cause can be seen.
    foreach(var p in w.posts){ int t=TradePostAt(p.X,p.Y); if(t>=0){got[t]=true; msg+=" "+TW.Short[t]+"("+p.X+","+p.Y+")";} else msg+=" ??("+p.X+","+p.Y+" T="+w.T[p.X,p.Y]+" M="+w.M[p.X,p.Y]+")"; }
    msg+=" ["+w.posts.Count+"]"; for(int t=0;t<13;t++) if(!got[t]) msg+="  MANQUE:"+TW.Short[t];
    msg+="\r\n";
    // pas de cabine UI modale (overlay) qui bloque Update en headless
    msg+="inside="+(inside!=null)+" overlay="+overlayT+"\r\n";
    // Clears every modal state so that Update can run the simulation without waiting on the
    // interface.
    inside=null; overlayT=0; title=false; paused=false; shop=null;
    px=96; py=96; pcar=null;
    // 150 frames of 1/60 second, about 2.5 seconds of play.
    for(int i=0;i<150;i++) Update(1f/60);
    msg+="a pied en mer -> sur terre : "+Walk(px,py)+" ("+(int)px+","+(int)py+")\r\n";
    // camion en mer : doit remonter sur terre et/ou etre bloque
    var tr=new Car{type=7,x=128,y=128,hp=260,fuel=80}; cars.Add(tr); EnterCar(tr);
    for(int i=0;i<150;i++) Update(1f/60);
    msg+="camion en mer -> sur terre : "+CarFree(tr,tr.x,tr.y,tr.ang)+" ("+(int)tr.x+","+(int)tr.y+")\r\n";
    // un camion pousse pendant 10 s ne doit pas finir dans l'eau
    bool splashed=false;
    // Drives at full throttle for 600 frames, flipping steering every 60 frames (one second).
    for(int i=0;i<600;i++){ Drive(tr,1f,(i/60)%2==0?1:-1,false,1f/60);
        // Counts a splash only when the truck is blocked, on a solid pixel and on a tile that
        // returns 5.
        if(CarFree(tr,tr.x,tr.y,tr.ang)==false && w.SolidPx(tr.x,tr.y) && w.At((int)(tr.x/16),(int)(tr.y/16))==5) splashed=true; }
    msg+="camion pousse dans l'eau : "+splashed+"\r\n";
    return msg;
}

// test HEADLESS : helicoptere pose a l'helipad, plein a pied avec [E]
public string TestHeliFuel(){
    // Needs at least one helipad, since it reads helipads[0].
    var pad=w.helipads[0];
    var tr=new Car{type=5,x=pad.X,y=pad.Y,hp=100,fuel=20}; cars.Add(tr);
    // money is set high so the cost never blocks the refill, and m0 keeps it so the amount paid
    // can be reported.
    px=pad.X+20; py=pad.Y+10f; money=1000000; int m0=money;
    // reservoirs des helicos a 20
    foreach(var c2 in cars) if(c2.type==5) c2.fuel=20;
    // Simulates a single E press by setting the hit flag around the call and clearing it
    // afterwards.
    hit[(int)Keys.E]=true; bool did=HeliFuelFoot(); hit[(int)Keys.E]=false;
    var h=HeliToFuel();
    return "helico plein : "+did+" fuel="+(h!=null?(int)h.fuel:-1)+" paye="+(m0-money);
}

/// <summary>
/// True when a pump lies within 36 of x,y.
/// </summary>
bool NearPump(float x,float y){ foreach(var p in w.pumps) if(U.Dist(p.X,p.Y,x,y)<36) return true; return false; }

// grossiste d'une ville : renvoie l'id de ville ou -1
int TradePostAt(int tx,int ty){ return World.PostTown(w.M[tx,ty]); }

// ---- decor : pompes + panneaux ----
void EconDrawables(){
    foreach(var p in w.pumps){
        // Skips pumps outside the 480x270 view offset by ox,oy plus a margin.
        if(p.X<ox-30||p.X>ox+480+30||p.Y<oy-30||p.Y>oy+270+40)continue;
        Shadow(p.X+1,p.Y+2,6,2);
        var sh=EArt.Pump; Add(p.Y+2, sh, (int)p.X-sh.W/2-ox, (int)p.Y-sh.H+3-oy);
    }
}
void EconSigns(){
    foreach(var pt in w.posts){
        // Post coordinates are multiplied by 16, with 8 added on x, before the visibility
        // test.
        int cx=pt.X*16+8, cy=pt.Y*16;
        if(cx<ox-40||cx>ox+480+40||cy<oy-20||cy>oy+270+20)continue;
        Sign(cx-19-ox, cy-11-oy, "GROSSISTE", U.C(40,90,50), U.C(255,240,150));
    }
    for(int i=0;i<w.stationSigns.Count;i++){
        var po=w.stationSigns[i];
        if(po.X<ox-40||po.X>ox+480+40||po.Y<oy-20||po.Y>oy+270+20)continue;
        // Even-indexed station signs get the first brand label and odd-indexed ones the second.
        if(i%2==0) Sign((int)po.X-18-ox, (int)po.Y-oy, "JOVENNA", U.C(244,128,24), U.C(255,255,255));
        else Sign((int)po.X-12-ox, (int)po.Y-oy, "SHELL", U.C(252,214,20), U.C(220,30,30));
    }
}

// ---- petites phrases en malgache pour le marche ----
string PriceShout(){
    // Only the first four goods are announced, always with town 0's price, truncated to hundreds
    // like MicroTrade's price.
    int g=rnd.Next(4);
    return GD.Short[g]+" : "+Fmt((int)(Price(0,g)/100f)*100)+" Ar ny "+GD.Unit[g]+" !";
}
string PriceRemark(){
    int g=rnd.Next(4);
    // Compares town 0's price with the good's base price: above 1.30 it is called too dear, below
    // 0.80 cheap.
    float r=Price(0,g)/GD.Base[g];
    if(r>1.30f) return "Lafo be ny "+GD.Short[g].ToLower()+" androany ! (Trop cher !)";
    if(r<0.80f) return "Mora ny "+GD.Short[g].ToLower()+" androany ! (Pas cher !)";
    return "Ohatrinona ny "+GD.Short[g].ToLower()+" ? (C'est combien ?)";
}
// ---- page Prix + Convois ----
void TabEconomy(Graphics g,float s,float x,float y,float pw,float ph){
    float left=x+10f*s, top=y+10f*s;
    // The column width is capped at 38*s and also fits 14 columns, 13 towns plus the player's own,
    // after the label column.
    float colW=54*s; float cw=Math.Min(38*s, (pw-20*s-colW)/14f);
    DText(g,"PRIX (Ar)",fS, Color.FromArgb(200,20,40), left, top);
    for(int t=0;t<13;t++) DText(g,TW.Tiny[t],fS, Color.FromArgb(60,60,70), left+colW+t*cw, top);
    DText(g,"Toi",fS, Color.FromArgb(60,60,70), left+colW+13*cw, top);
    for(int gd=0; gd<6; gd++){
        float yy=top+(gd+1)*11*s;
        using(var b=new SolidBrush(GD.Col[gd])) g.FillRectangle(b, left, yy+2*s, 5*s, 5*s);
        DText(g,GD.Short[gd],fS, Color.FromArgb(30,30,36), left+8*s, yy);
        for(int t=0;t<13;t++){
            float p=Price(t,gd), r=p/GD.Base[gd];
            // vert = pas cher / rouge = cher
            Color c=(r>1.25f)? Color.FromArgb(200,30,40) : (r<0.8f)? Color.FromArgb(30,140,60) : Color.FromArgb(50,50,60);
            // Shows -- when stock is below 1; a price of 10000 or more is shown in thousands
            // (12345 gives 12k).
            string v = stock[t,gd]<1? "--" : (p>=10000? ((int)(p/1000))+"k" : Fmt((int)(p/50)*50));
            DText(g,v,fS, c, left+colW+t*cw, yy);
        }
        DText(g,cargo[gd]>0? "x"+cargo[gd] : "-",fS, Color.FromArgb(30,30,36), left+colW+13*cw, yy);
    }
    float barY=top+88*s;
    DText(g,"Vert = pas cher (achete ici)   Rouge = cher (vends ici)   Cargaison : "+CargoCount()+"/"+Capacity(),fS, Color.FromArgb(90,90,100), left, barY-6*s);
    DText(g,"Rizieres : "+fields+"/3"+(fields>0? "   recolte prete : "+(int)harvest+" sacs (Antsirabe)" : "   (a acheter chez le grossiste d'Antsirabe)"), fS, Color.FromArgb(40,110,50), left, barY+6*s);
    // An active event takes the line; otherwise the contract text is shown if ContractText returns
    // one.
    if(evLeft>0) DText(g,"Evenement : "+evText,fS,Color.FromArgb(200,110,20), left, barY+17*s);
    // sinon le contrat de livraison en cours
    else if(ContractText()!=null) DText(g,ContractText(),fS,Color.FromArgb(160,90,20), left, barY+17*s);
    // convois
    float cyy=barY+30*s;
    DText(g,"CONVOIS EN ROUTE",fS, Color.FromArgb(200,20,40), left, cyy);
    int row=0;
    foreach(var sh in ships){
        if(row>=4)break; float yy=cyy+(row+1)*10*s;
        // Progress follows remaining time: left 35 of total 140 gives 75%.
        float pct=100f*(1- sh.left/sh.total);
        // A ship with a station target shows station instead of a town name.
        DText(g,sh.q+" "+GD.Short[sh.g]+"  "+TW.Short[sh.from]+" > "+(sh.station>=0?"station":TW.Short[sh.to]),fS, Color.FromArgb(40,40,50), left, yy);
        SmallBar(g,left+150*s,yy+2*s,40*s,5*s, pct, Color.FromArgb(60,150,240));
        row++;
    }
    // Only the first four convoys are listed.
    if(ships.Count==0) DText(g,"(aucun)",fS, Color.DimGray, left, cyy+10f*s);
    // activite de la journee
    float lx=x+pw/2+14*s;
    DText(g,"ACTIVITE (les gens echangent)",fS, Color.FromArgb(200,20,40), lx, cyy);
    for(int i=0;i<Math.Min(5,econLog.Count);i++){
        // Log lines longer than 46 characters are cut to 45 followed by an ellipsis, and only the
        // first five entries are shown.
        string ln=econLog[i]; if(ln.Length>46) ln=ln.Substring(0,45)+"...";
        DText(g,ln,fS, Color.FromArgb(50,50,60), lx, cyy+(i+1)*10*s);
    }
}

// ---------------------------------------------------------
//  Taxi-be : arrets
// ---------------------------------------------------------
void BuildBusStops(){ busStops=new List<BusStop>(); }
/// <summary>
/// Builds the stop list on first use, then reports whether bus c has just reached a stop it did not
/// use last.
/// </summary>
bool BusAtStop(Car c){
    if(busStops==null) BuildBusStops();
    for(int i=0;i<busStops.Count;i++){ var b=busStops[i];
        if(i==c.lastStop) continue;                     // pas 2 fois le meme arret sur le meme trajet
        // The bus must be within 14 on both axes of the stop's lx,ly point.
        if(Math.Abs(c.x-b.lx)>14f || Math.Abs(c.y-b.ly)>14f) continue;
        // cos>0.7 accepts headings within about 45 degrees of the stop's direction.
        if(Math.Cos(c.ang-b.ang)<0.7) continue;         // pas a contresens
        // Storing the stop index prevents the same stop from firing again on the following frames.
        c.lastStop=i; return true; } return false;
}
// phrases de receveur quand le taxi-be arrive a l'arret
string BusCall(Car c){
    // Uses an empty name when lastStop is outside the list.
    string stn = c.lastStop>=0 && c.lastStop<busStops.Count ? busStops[c.lastStop].name : "";
    string[] say=new string[]{"Arret "+stn+" ! Miakatra !", stn+" ! "+stn+" !", "Tsy feno ! Miakatra ! (Pas plein !)","600 Ariary ! Miakatra !"};
    return say[rnd.Next(say.Length)];
}
// a pied pres d'un arret de taxi-be : affiche l'invite ; [E] n'est jamais consomme ici.
bool BusStopFoot(){
    if(busStops==null) return false;
    foreach(var b in busStops){
        // The walking zone is 26 wide on x and 22 on y around the stop's sx,sy, and the prompt is
        // written only when no other prompt is set.
        if(Math.Abs(b.sx-px)<26 && Math.Abs(b.sy-py)<22){
            if(string.IsNullOrEmpty(prompt)) prompt="Arret de taxi-be ("+b.name+") : attends, il s'arrete ici - 600 Ar";
            return false;   // on laisse un passant potentiel faire signe ; l'invite reste affichee
        }
    }
    return false;
}
}}
