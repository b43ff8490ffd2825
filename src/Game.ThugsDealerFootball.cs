/*
 * Runs several city systems on one shared Game state. At night, knife-wielding thugs chase and
 * stab the player on foot, and drop money when hit. The Materauto dealer sells cars and its
 * workshop repairs and refuels them, reached through a prompt at the repair bay. A weekend
 * football match spawns players and a crowd, moves the ball each tick and draws it and the pitch
 * tiles. The file also holds cock-fight setup helpers and test hooks that drive these paths and
 * report counts and state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace GasyCity {
partial class Game {
 /// <summary>
 /// Returns true when this AI has steered the ped this frame, and false to leave it to the normal
 /// ped logic. dx, dy and dp are the offset and distance from the ped to the player.
 /// </summary>
 bool ThugAI(Ped p, float dt, float dx, float dy, float dp) {
  // Purpose 9 (set by ThugHit) and state 3 take the thug out of this AI for good or for a while.
  if (p.kind!=8 || p.purpose==9 || p.state==3) return false;
  // By day the thug is switched once to state 2 with an 8 s timer, then handed back.
  if (!Night(Hour())) { if (p.state!=2){p.state=2;p.t=8;} return false; }
  // The thug only attacks a player who is on foot and outdoors, with no title or overlay showing,
  // and within 480 px.
  bool engaged = Night(Hour()) && pcar==null && rideState!=2 && inside==null && !title && overlayT<=0 && dp < 480;
  if (!engaged) { if (p.state==4){p.state=0;p.t=1;} return false; }
  p.state=4;
  if (p.sayT<=0 && rnd.Next(160)==0) {
   string[] lines={"Omeo ahy ny findainao ! (Ton telephone !)","Aza mihetsika ! (Bouge pas !)","Ny volanao ! (Ton argent !)","Eh, ry zalahy... (Eh, toi...)"};
   p.say=lines[rnd.Next(lines.Length)]; p.sayT=1.8f;
  }
  if (p.cd>0) p.cd-=dt;
  float move=72;
  // Inside 15 px the thug stops walking. Inside 11 px it is pushed back along the player line to
  // exactly 11 px, which keeps the two sprites from overlapping.
  if (dp<15) {
   move=0;
   if (dp<11) { p.x-=dx/dp*(11-dp); p.y-=dy/dp*(11-dp); }
   if (p.cd<=0) {
    // Stabs come 1.2–1.7 s apart and deal 7–11 damage.
    p.cd=1.2f+(float)rnd.NextDouble()*0.5f;
    float dmg=7+rnd.Next(5); health-=dmg; shake=4; hurtBy="poignarde par un malfrat";
    Burst(px,py-10,U.C(230,230,240),5);
    p.say="Tsak !"; p.sayT=0.6f;
    Say("Un malfrat te donne un coup de couteau ! -"+(int)dmg+" vie  (frappe-le ou fuis !)",Color.OrangeRed);
   }
  }
  if (move>0) {
   float ddx=dx/dp, ddy=dy/dp;
   // The low bit of the variant picks the side a thug strafes to, so two thugs stuck on the same
   // wall split apart.
   float strafe=(p.variant&1)==0 ? 1 : -1;
   // While a detour timer runs, the remembered sidestep replaces the direct heading.
   if (p.t>0) { ddx=p.vx; ddy=p.vy; p.t-=dt; }
   // Moves are tried in order: straight at the player, along x only, along y only, then the two
   // perpendicular sidesteps. The first free position wins.
   float[][] tries=new float[][] {
    new float[]{ddx,ddy},new float[]{Math.Sign(ddx),0},new float[]{0,Math.Sign(ddy)},
    new float[]{-ddy*strafe,ddx*strafe}, new float[]{ddy*strafe,-ddx*strafe}};
   for (int i=0;i<tries.Length;i++) {
    float ax=tries[i][0], ay=tries[i][1];
    if (ax==0 && ay==0) continue;
    float nx=p.x+ax*move*dt, ny=p.y+ay*move*dt;
    if (PedFree(nx,ny,false,p)) {
     p.x=nx; p.y=ny;
     // Only a sidestep (index 3 or 4) is remembered, for 0.6 s, so the thug keeps rounding the
     // obstacle instead of turning straight back into it.
     if (i<3) break;
     p.t=0.6f; p.vx=ax; p.vy=ay;
     break;
    }
   }
   p.animT+=dt*move*0.2f;
  } else p.animT=0;
  // Without a detour, vx/vy hold the direct heading and drive the facing on the next line.
  if (p.t<=0) { p.vx=dx/dp; p.vy=dy/dp; }
  if (Math.Abs(p.vx)>Math.Abs(p.vy)) p.dir= p.vx<0?2:3; else p.dir= p.vy<0?1:0;
  return true;
 }
 /// <summary>
 /// Returns false for non-thugs so the caller can handle other peds.
 /// </summary>
 bool ThugHit(Ped p) {
  if (p.kind!=8) return false;
  // Only the first hit drops loot: 5–29 × 100 Ar, for example rnd 0 gives 500 and rnd 24 gives
  // 2900. Purpose 9 then makes later hits drop nothing.
  if (p.purpose!=9) {
   p.purpose=9;
   Pickup k=new Pickup(); k.x=p.x; k.y=p.y+4; k.amount=(5+rnd.Next(25))*100;
   picks.Add(k);
   Say("Malfrat neutralise ! Il lache ce qu'il avait vole.",Color.LightGreen);
  }
  // State 3 with an 8 s timer keeps ThugAI off this ped.
  p.state=3; p.t=8; p.say="Aie ! Miala tsiny !"; p.sayT=1.5f;
  return true;
 }
 void OpenCarShop()  {
  OpenShop("Materauto - Fiara vaovao (voitures neuves)", () => {
   List<ShopItem> it=new List<ShopItem>();
   string[] cols=new string[]{"rouge","bleue","verte","blanche","noire","jaune"};
   // Copying i into v gives each lambda its own colour index. Capturing the loop variable itself
   // would leave every item sharing its final value.
   for(int i=0;i<6;i++){ int v=i; it.Add(new ShopItem("Voiture "+cols[v]+" (neuve)",300000,()=>BuyCar(1,v))); }
   it.Add(new ShopItem("Moto",120000,()=>BuyCar(4,rnd.Next(Art.Car[4].Length))));
   it.Add(new ShopItem("Taxi 4L (pour faire des courses)",180000,()=>BuyCar(0,0)));
   it.Add(new ShopItem("Kamiao (camion, 60 places de marchandises)",650000,()=>BuyCar(7,rnd.Next(3))));
   it.Add(new ShopItem("Fermer",0,null));
   return it; });
 }
 bool BuyCar(int type,int v) {
  // Only one owned car exists at a time. The old one is removed unless the player is driving it.
  if (ownedCar!=null && cars.Contains(ownedCar) && ownedCar!=pcar) cars.Remove(ownedCar);
  // The modulo keeps any variant index inside the art table for that type.
  Car c=new Car(); c.type=type; c.variant=v % Art.Car[type].Length; c.hp=CT[type].hp; c.driver=0;
  c.fuel=100; c.owned=true;
  c.x=w.materLot.X; c.y=w.materLot.Y; c.ang=(float)(Math.PI/2);
  cars.Add(c); ownedCar=c; lastCar=c; shop=null;
  ShowDlg(new string[]{"Vendeur : Arahabaina ! (Felicitations !) Voici les cles de ton "+CT[type].name+".",
   "Elle t'attend sur le parking de Materauto, devant l'atelier. Elle est a toi : pas de police !"});
  return true;
 }
 /// <summary>
 /// Missing hp × 80, divided by 500 and truncated, then × 500, gives a cost rounded down to 500 Ar
 /// steps with a 2000 floor. For example, 300 missing gives 24000/500 = 48, so 24000 Ar; 10 missing
 /// gives 800/500 = 1, so 500, raised to 2000.
 /// </summary>
 int RepairCost(Car c) { return c==null?0:Math.Max(2000,(int)((CT[c.type].hp-c.hp)*80/500)*500); }
 Car CarToRepair() {
  // Picks, among the owned, last and current cars, the one nearest the bay within 420 px. Wrecks
  // and types 5 and 6 are skipped.
  Car best=null; float bd=420;
  foreach (Car c in cars) {
   if (c.wreck || c.type==5 || c.type==6) continue;
   if (c==ownedCar || c==lastCar || c==pcar) {
    float d=U.Dist(c.x,c.y,w.materBay.X,w.materBay.Y);
    if (d<bd) { bd=d; best=c; }
   }
  }
  return best;
 }
 void OpenRepair() {
  OpenShop("Materauto - Atelier de reparation", () => {
   List<ShopItem> it=new List<ShopItem>();
   Car c=CarToRepair();
   // Information lines use actions that return false.
   if (c==null) it.Add(new ShopItem("Amene ta voiture devant l'atelier (baie jaune).",0,()=>false));
   else if (c.hp>=CT[c.type].hp-0.5f) it.Add(new ShopItem("Ton "+CT[c.type].name+" est en parfait etat !",0,()=>false));
   else { int cost=RepairCost(c);
    it.Add(new ShopItem("Reparer "+CT[c.type].name+" ("+(int)(100f*c.hp/CT[c.type].hp)+"% -> 100%)",cost,()=>{
     c.hp=CT[c.type].hp; c.smokeT=0; shop=null; Say("Mecanicien : \"Vita ! Toy ny vaovao !\" (Fini ! Comme neuve !)",Color.LightGreen); return true; }));
   }
   // The fuel price scales with the missing percentage and costs at least 500 Ar. The closure
   // fills the same car c that was found above.
   if (c!=null && c.fuel<99) it.Add(new ShopItem("Faire le plein au passage",Math.Max(500,(int)((100-c.fuel)*FuelUnit())),()=>{ c.fuel=100; return true; }));
   it.Add(new ShopItem("Fermer",0,null));
   return it; });
 }
 bool RepairBayPrompt(Car c) {
  // The prompt needs an existing workshop, a car within 40 px of the bay and a speed of at most
  // 30.
  if (w.materB.Width==0 || U.Dist(c.x,c.y,w.materBay.X,w.materBay.Y)>40 || Math.Abs(c.spd)>30) return false;
  prompt = c.hp<CT[c.type].hp-0.5f ? ("[E] Atelier Materauto : reparer ("+Fmt(RepairCost(c))+" Ar)") : "[E] Atelier Materauto";
  if (Hit((int)Keys.E)) { OpenRepair(); return true; }
  return false;
 }
 void StadiumTick(float dt) {
  if (w.pitch.Width==0) return;
  bool on=MatchOn();
  // Pitch rectangles are in 16 px tiles, and these are the pixel coordinates of its centre.
  float cxx=(w.pitch.X+w.pitch.Width/2f)*16, cyy=(w.pitch.Y+w.pitch.Height/2f)*16;
  bool near=U.Dist(px,py,cxx,cyy)<650;
  // matchDay makes the score reset and kickoff happen once per day, not on every tick.
  if (on && matchDay!=day) { matchDay=day; scoreA=0; scoreB=0; ResetBall(); }
  // On the falling edge of the match, players and crowd are released to purpose 4 and matchSpawned
  // is cleared for the next match.
  if (!on && matchWas) {
   foreach (Ped p in peds) if (p.purpose==10 || p.purpose==11) { p.purpose=4; p.t=0; }
   if (near) Say("Sifflet final a Mahamasina : Barea "+scoreA+" - "+scoreB+" Mpanjaka !",Color.Gold);
   matchSpawned=false;
  }
  matchWas=on;
  if (!on) return;
  // Far from the stadium, match peds are deleted and matchSpawned is cleared, so returning
  // respawns them.
  if (!near) { matchSpawned=false; peds.RemoveAll(q=>q.purpose==10||q.purpose==11); return; }
  if (!matchSpawned) {
   matchSpawned=true;
   // Five players per team are placed with variant = team and pi = role, which StadiumPed uses to
   // pick home spots.
   for (int team=0;team<2;team++) for (int i=0;i<5;i++) {
    Ped q=NewPed(0, PitchX(team==0 ? 0.15f+i*0.07f : 0.85f-i*0.07f), PitchY(0.15f+i*0.17f));
    q.purpose=10; q.variant=team; q.pi=i; peds.Add(q);
   }
   for (int i=0;i<44;i++) {   // the crowd in the stands, waving
    bool upper=i%2==0;
    float sx=(w.stadeB.X+1.5f+rnd.Next(12))*16+rnd.Next(10);
    float sy=(upper? w.stadeB.Y+1.5f : w.stadeB.Bottom-2.5f)*16+rnd.Next(14);
    Ped q=NewPed(0,sx,sy); q.purpose=11; q.dir=upper?0:1; q.t=(float)rnd.NextDouble()*3; peds.Add(q);
   }
   Say("Week-end : match de foot au stade de Mahamasina ! Barea vs Mpanjaka",Color.Gold);
  }
  // During the 2.5 s goal pause the ball freezes, then goes back to the centre.
  if (goalT>0) { goalT-=dt; if (goalT<=0) ResetBall(); return; }
  ballX+=ballVX*dt; ballY+=ballVY*dt;
  // Multiplying by 0.45^dt leaves 45% of the speed after one second at any frame rate.
  ballVX*=(float)Math.Pow(0.45,dt); ballVY*=(float)Math.Pow(0.45,dt);
  float left=w.pitch.X*16+4, right=w.pitch.Right*16-4, top=w.pitch.Y*16+4, bot=w.pitch.Bottom*16-4;
  if (ballY<top) { ballY=top; ballVY=Math.Abs(ballVY); }
  if (ballY>bot) { ballY=bot; ballVY=-Math.Abs(ballVY); }
  // The goal mouth spans 24 px either side of the centre line, matching the 48 px goals drawn by
  // SpecialTile.
  bool inMouth=Math.Abs(ballY-cyy)<24;
  if (ballX<left) { if (inMouth) Goal(1); else { ballX=left; ballVX=Math.Abs(ballVX); } }
  if (ballX>right) { if (inMouth) Goal(0); else { ballX=right; ballVX=-Math.Abs(ballVX); } }
  if (kickCd>0) kickCd-=dt;
 }
 float PitchX(float f) { return (w.pitch.X+f*w.pitch.Width)*16; }
 float PitchY(float f) { return (w.pitch.Y+0.5f+f*(w.pitch.Height-1))*16; }
 /// <summary>
 /// Kickoff rolls the ball 40 px/s left or right, and kickCd holds off kicks for 0.5 s.
 /// </summary>
 void ResetBall() { ballX=PitchX(0.5f); ballY=PitchY(0.5f); ballVX=(rnd.Next(2)==0?-1:1)*40; ballVY=0; kickCd=0.5f; }
 void Goal(int team) {
  if (team==0) scoreA++; else scoreB++;
  goalT=2.5f;
  string who=team==0?"BAREA":"MPANJAKA";
  Say("BUUUUT !!! "+who+" marque !  Barea "+scoreA+" - "+scoreB+" Mpanjaka",Color.Gold);
  foreach (Ped p in peds) if (p.purpose==11 && rnd.Next(2)==0) { p.say= team==0?"BAREA !!! BAREA !!!" : "Ooooh non..."; p.sayT=2; }
 }
 bool StadiumPed(Ped p, float dt) {
  if (p.purpose==11) {
   // The sine phase offset by x makes neighbouring spectators bob out of step.
   p.state=0; p.t-=dt; p.animT=(float)Math.Abs(Math.Sin(gt*6+p.x))*2;
   if (p.t<=0) {
    p.t=4+(float)rnd.NextDouble()*6;
    // Every 4–10 s, a fan within 300 px of the player has a 1 in 3 chance to chant.
    if (rnd.Next(3)==0 && U.Dist(p.x,p.y,px,py)<300) {
     string[] lines={"Barea ! Barea !","Allez Mpanjaka !","Tirez ! Tirez !","Arbitra, maso jamba ! (Arbitre aveugle !)","Oleeee !"};
     p.say=lines[rnd.Next(lines.Length)]; p.sayT=1.6f;
    }
   }
   return true;
  }
  if (p.purpose!=10) return false;
  {
   int team=p.variant&1, role=p.pi;
   // role*37%5 scatters the vertical slots: roles 0–4 map to 0, 2, 4, 1, 3, giving y fractions of
   // 0.12, 0.50, 0.88, 0.31 and 0.69.
   float homeX=PitchX(team==0 ? 0.12f+role*0.18f : 0.88f-role*0.18f), homeY=PitchY(0.12f+(role*37%5)*0.19f);
   bool chaser=true;
   float bd=U.Dist(p.x,p.y,ballX,ballY);
   // The chaser is the teammate nearest the ball. The comparison is strict, so tied players all
   // chase.
   foreach (Ped q in peds) if (q!=p && q.purpose==10 && (q.variant&1)==team && U.Dist(q.x,q.y,ballX,ballY)<bd) { chaser=false; break; }
   // Non-chasers hold their home x, shifted by 30% of the ball's offset from the halfway line, and
   // their home y.
   float tx=(chaser && goalT<=0)?ballX:homeX + (ballX-PitchX(0.5f))*0.3f;
   float ty=(chaser && goalT<=0)?ballY:homeY;
   float dx=tx-p.x, dy=ty-p.y, d=(float)Math.Sqrt(dx*dx+dy*dy);
   float run=chaser ? 62 : 40;
   if (d>3) { p.x+=dx/d*Math.Min(d,run*dt); p.y+=dy/d*Math.Min(d,run*dt); p.animT+=dt*run*0.2f; p.state=1; }
   else { p.animT=0; p.state=0; }
   if (Math.Abs(dx)>Math.Abs(dy)) p.dir= dx<0?2:3; else p.dir= dy<0?1:0;
   // kick: the chaser hits the ball toward the opponent's goal mouth
   if (chaser && bd<9 && kickCd<=0 && goalT<=0) {
    // The aim point is 10 px beyond the opponent's goal line, with up to 30 px of vertical jitter.
    float gx = team==0 ? w.pitch.Right*16+10 : w.pitch.X*16-10;
    float gy = PitchY(0.5f)+rnd.Next(-30,31);
    float kx=gx-ballX, ky=gy-ballY, kd=(float)Math.Sqrt(kx*kx+ky*ky)+0.01f;
    // Within 90 px of the aim point the ball is struck at 230 px/s, otherwise at 130–189. kickCd
    // is shared, so no one kicks again for 0.35 s.
    float sp = kd<90 ? 230 : 130+rnd.Next(60);
    ballVX=kx/kd*sp + rnd.Next(-25,26); ballVY=ky/kd*sp + rnd.Next(-40,41); kickCd=0.35f;
   }
  }
  return true;
 }
 void StadiumDrawables() {
  if (!MatchOn() || !matchSpawned) return;
  // The ball is culled outside the 480×270 view offset by ox/oy, with a 20 px margin.
  if (ballX<ox-20 || ballX>ox+480+20 || ballY<oy-20 || ballY>oy+270+20) return;
  Shadow(ballX,ballY+2,3,1.5f);
  FillR((int)ballX-2-ox,(int)ballY-3-oy,4,4,U.C(250,250,250));
  FillR((int)ballX-1-ox,(int)ballY-2-oy,2,2,U.C(40,40,40));
 }
 bool SpecialTile(byte t, byte m, int x, int y, int tx, int ty) {
  if (m==202) { // stairs
   FillR(x,y,16,16,U.C(120,120,126));
   if ((tx+ty)%2==0) FillR(x+2,y+2,12,12,U.C(110,110,116));
   // A yellow edge is drawn on each side whose neighbour tile is not stairs.
   if (w.M[tx-1,ty]!=202) FillR(x,y,2,16,U.C(240,200,40));
   if (w.M[tx+1,ty]!=202) FillR(x+14,y,2,16,U.C(240,200,40));
   if (w.M[tx,ty-1]!=202) FillR(x,y,16,2,U.C(240,200,40));
   if (w.M[tx,ty+1]!=202) FillR(x,y+14,16,2,U.C(240,200,40));
   return true;
  }
  if (m==205) { // crossing: striped asphalt + white zebra along the boundary
   FillR(x,y,16,16,U.C(78,80,86));
   if ((tx*7+ty*13&3)==0) FillR(x+(tx*5&15)%13,y+(ty*3&15)%13,2,1,U.C(92,94,100));
   int w2=U.C(236,236,230);
   int hxZone=w.homeB.X+1;
   bool atStopLine=w.M[tx,ty-1]!=205;   // north boundary of the crossing (onto the road)
   bool multiRow=w.M[tx,ty+1]==205;
   // Zebra stripes fall on every other column, counted from homeB.X+1.
   if (((tx-hxZone)&1)==0) {
    FillR(x,y,1,atStopLine||multiRow?16:10,w2);
   }
   if (w.M[tx+1,ty]!=205) FillR(x+15,y,1,16,w2);
   if (atStopLine) {                    // stop line for cars on the access road
    FillR(x,y,16,1,w2);
    if (((tx-hxZone)&1)==0) FillR(x+6,y+3,10,2,U.C(230,190,40));
    else FillR(x,y+3,10,2,U.C(230,190,40));
   }
   if (w.M[tx,ty+1]!=205 && ((tx-hxZone)&1)==1) { // a walk sign on the curb (back row only)
    FillR(x-4,y+4,8,8,U.C(40,90,190));
    FillR(x-2,y+5,1,6,w2); FillR(x-1,y+5,2,1,w2); FillR(x+1,y+6,1,2,w2); FillR(x-1,y+8,2,1,w2);
   }
   return true;
  }
  if (m==203) { // window shutters
   FillR(x,y,16,16,U.C(150,150,156));
   for (int k=0;k<4;k++) FillR(x,y+k*4,16,1,U.C(110,110,118));
   if (tx%2==0) FillR(x+2,y+1,4,2,ty%2==0?U.C(200,40,40):U.C(40,140,70));
   return true;
  }
  if (m==204) { // stadium pitch: lawn stripes + white markings
   Rectangle z=w.pitch;
   FillR(x,y,16,16, tx%2==0 ? U.C(70,150,60) : U.C(80,165,68));
   int white=U.C(235,240,235);
   if (tx==z.X) FillR(x,y,1,16,white);
   if (tx==z.Right-1) FillR(x+15,y,1,16,white);
   if (ty==z.Y) FillR(x,y,16,1,white);
   if (ty==z.Bottom-1) FillR(x,y+15,16,1,white);
   int cx=z.X+z.Width/2;
   if (tx==cx) FillR(x,y,1,16,white);                                   // halfway line
   float gx=cx*16, gy=(z.Y+z.Height/2f)*16;
   // 32 points on a 22 px radius are sampled, and each tile plots only those inside its own 16 px
   // square.
   for (int a=0;a<32;a++) {                                             // centre circle
    int ax2=(int)(gx+Math.Cos(a*Math.PI/16)*22)-tx*16, ay2=(int)(gy+Math.Sin(a*Math.PI/16)*22)-ty*16;
    if (ax2>=0 && ax2<16 && ay2>=0 && ay2<16) FillR(x+ax2,y+ay2,1,1,white);
   }
   int gy0=(int)(gy-24), gy1=(int)(gy+24);                              // goals (both ends)
   if (tx==z.X || tx==z.Right-1) for (int k=0;k<16;k++) {
    int ry=ty*16+k;
    if (ry>=gy0 && ry<=gy1) FillR(tx==z.X? x : x+13, y+k, 3,1, ry==gy0||ry==gy1 ? white : U.C(200,200,205));
   }
   return true;
  }
  return false;
 }
 // ------------------------------------------------------------- Cock-fighting game
 public void OpenCockFight() { cfOpen=true; cfPhase=0; cfSel=0; cfBet=0; feathers.Clear(); cfMsg=""; }
 /// <summary>
 /// The stake is taken up front. With too little money, a message is shown and the fight doesn't
 /// start.
 /// </summary>
 void StartFight() {
  int bet=Bets[cfBet];
  if (money<bet) { cfMsg="Tsy ampy ny vola ! (Pas assez d'argent)"; cfMsgT=2; cfMsgC=Color.Salmon; return; }
  // The opponent is one of three cocks, and its hp comes from the same CHp table as the player's.
  money-=bet; cfOpp=rnd.Next(3); cfOppOwner=Owners[rnd.Next(Owners.Length)];
  cfHp1=CHp[cfSel]; cfHp2=CHp[cfOpp];
  cfCur=0; cfCurDir=1; cfCd=0.5f; cfOppT=2; cfWarn=0; cfL1=cfL2=0; cfT=0; cfDodgeT=0;
  feathers.Clear(); cfPhase=1; Shout("Andao ! Ady ! (Que le combat commence !)");
 }
 void Shout(string s) { cfShout=s; cfShoutT=2.2f; }
 void Msg(string s, Color c) { cfMsg=s; cfMsgT=1.1f; cfMsgC=c; }
 /// <summary>
 /// Each particle holds x, y, a horizontal speed of ±80, an upward speed of 40–130, a random value
 /// of 0.9–1.5 and the colour.
 /// </summary>
 void Feathers(float x,float y,int col,int n) {
  for (int i=0;i<n;i++) feathers.Add(new float[]{x,y,(float)(rnd.NextDouble()-0.5)*160,-40-(float)rnd.NextDouble()*90,0.9f+(float)rnd.NextDouble()*0.6f,col});
 }
 // --------------------------------------------------------------------- city-life test harness
 public string TestCityLife(Action<float> run, Action<string> shot) {
  string s="";
  s+="jour 1 = "+DateStr()+" ; ";
  // day is set to 6 briefly to format that date and the weekend flag, then restored.
  int d0=day; day=6; s+="jour 6 = "+DateStr()+" (week-end : "+IsWeekend()+") ; "; day=d0;
  return s;
 }
 // Buy a car at Materauto, have it repaired at the workshop, then get in.
 public string TestMaterauto(Action<float> run, Action<string> shot) {
  string s="";
  // 400000 Ar covers a new car and leaves some for the repair.
  money=400000;
  TestGoto(w.materLot.X, w.materLot.Y+30); run.Invoke(1.0f); shot("ma_materauto_ext.png");
  TestEnter(14); run.Invoke(0.1f); shot("mb_materauto_int.png");
  OpenCarShop(); run.Invoke(0.05f); shot("mc_materauto_achat.png");
  // Setting hit[E] simulates a key press, handled during the next run step.
  hit[(int)Keys.E]=true; run.Invoke(0.05f);
  s+="achat : argent="+money+" voiture possedee="+(ownedCar!=null && cars.Contains(ownedCar))+" ; ";
  dlg.Clear(); TestExit(); run.Invoke(0.2f);
  if (ownedCar!=null) {
   ownedCar.hp=40;                       // a wreck to fix
   int before=money; OpenRepair(); run.Invoke(0.05f); shot("md_materauto_repar.png");
   hit[(int)Keys.E]=true; run.Invoke(0.05f);
   s+="reparation : vie "+(int)ownedCar.hp+"/"+(int)CT[ownedCar.type].hp+" pour "+(before-money)+" Ar ; ";
   shop=null;
   // The player is placed 20 px beside the car before F is pressed to enter it. A second F press
   // afterwards gets back out.
   px=ownedCar.x+20; py=ownedCar.y+4; hit[(int)Keys.F]=true; run.Invoke(0.1f);
   s+="monte dans sa voiture = "+(pcar==ownedCar)+", recherche police = "+wanted;
   if (pcar!=null) { hit[(int)Keys.F]=true; run.Invoke(0.1f); }
  }
  return s;
 }
 // Debug: state of the purse-snatchers.
 public string TestThugInfo() {
  string s="";
  // Lists each thug's state, purpose, distance to the player and attack cooldown.
  foreach (Ped p in peds) if (p.kind==8) s+=$"[st={p.state} pu={p.purpose} d={(int)U.Dist(p.x,p.y,px,py)} cd={p.cd:0.0}]";
  return s+$" h={Hour():0.0} pcar={pcar!=null} inside={inside!=null} title={title} ov={overlayT}";
 }
 // Test instrumentation
 public int CountCivilians() { int n=0; foreach (Ped p in peds) if (p.kind==0 && p.purpose==0 && !p.passenger) n++; return n; }
 public int CountKind(int k) { int n=0; foreach (Ped p in peds) if (p.kind==k) n++; return n; }
 public int CountPurpose(int k) { int n=0; foreach (Ped p in peds) if (p.purpose==k) n++; return n; }
}
}
