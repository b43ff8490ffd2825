/*
 * Builds the interior rooms for each building kind and runs the office sums mini-game; it also
 * tests which pixel positions inside a room can be walked on. MakeInterior picks the room builder
 * from the building's kind. Each builder seeds its own Random from the building id, so a building
 * gets the same layout, looks and lines on every visit. GoRoom sets the current interior that
 * ISolidPx and IWalk then read. Work play follows StartWork, then NewProblem, then UpdateWork on
 * every frame. UpdateWork calls NewProblem again after each answer and ends the session on Escape,
 * at 17h or at noon.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace GasyCity
{
partial class Game {
  private Interior MakeAirport(Bld b){
    // The seed comes from the building id, so the airport is rebuilt the same way each time. look
    // gives a value from 2 to Art.NLOOK-2. Every look() call draws from the same stream r, so
    // adding or reordering calls here changes the looks that follow.
    Random r=new Random(b.id*23+5);Func<int> look=()=>2+r.Next(Art.NLOOK-3);
    // kind is set to 12 after Room returns, which keeps it equal to the b.kind value MakeInterior
    // used to choose this builder.
    Interior ro=Room(b,b.name,16,10,2,U.C(200,222,236),8);ro.kind=12;
    F(ro,47,1,1,3,1,true);F(ro,27,5,1,1,1,true);F(ro,30,7,1,1,1,true);F(ro,28,9,1,1,1,true);
    F(ro,25,11,1,1,1,true,1);F(ro,25,13,1,1,1,true,1);
    F(ro,10,0,4,6,1,true,1);N(ro,2,3,19,look(),"Agent d'escale",new string[]{"Tongasoa eto Ivato ! Ho aiza ianao ? (Tu vas ou ?)"});N(ro,4,3,19,look(),"Agent d'escale",new string[]{"Tongasoa eto Ivato ! Ho aiza ianao ? (Tu vas ou ?)"});F(ro,13,9,4,2,1,true,1);F(ro,13,12,4,2,1,true,1);F(ro,13,9,6,2,1,true,1);F(ro,13,12,6,2,1,true,1);
    F(ro,22,11,5,1,1,true);F(ro,22,14,7,1,1,true,1);
    N(ro,10,5,11,look(),"Voyageur",new string[]{"Mon vol pour Toamasina a 2 heures de retard... comme d'habitude !"});N(ro,13,7,11,look(),"Touriste",new string[]{"Bonjour ! I came to see the lemurs and the baobabs !"});N(ro,6,8,4,1,"Douanier",new string[]{"Aza mitondra basy anaty fiaramanidina ! (Pas d'armes dans l'avion !)"});
    F(ro,5,0,8,1,1,true);F(ro,5,15,8,1,1,true);F(ro,5,15,2,1,1,true);
    return ro;}
  private Interior MakeChurch(Bld b){
    // The church has its own seed multiplier, so a church never shares a random stream with an
    // airport that has the same id.
    Random r=new Random(b.id*41+3);Func<int> look=()=>2+r.Next(Art.NLOOK-3);
    Interior ro=Room(b,"Fiangonana Andohalo",14,12,5,IArt.WALLS[1],7);ro.kind=16;
    F(ro,51,7,0,1,2,true);
    F(ro,52,2,1,1,1,true);F(ro,52,4,1,1,1,true,1);F(ro,52,10,1,1,1,true,2);F(ro,52,12,1,1,1,true,3);
    F(ro,50,6,2,3,1,true);
    F(ro,32,7,3,1,8,false);
    N(ro,8,3,24,1,"Mompera (le pretre)",new string[]{"Ho tahian'Andriamanitra ianao ! (Que Dieu te benisse !)","La messe a lieu le samedi et le dimanche : 8h - 12h, et 15h - 17h."});
    // There are four bench rows, at y = 5, 7, 9 and 11.
    for(int rw=0;rw<4;rw++){int y=5+rw*2;
      F(ro,13,2,y,4,1,true);F(ro,13,9,y,4,1,true);
      // r.Next(10)>=2 holds for 8 of the 10 values, so each seat is filled with 80% chance. This
      // makes the number of worshippers, and every later draw from r, depend on the seed.
      for(int c=0;c<4;c++) if(r.Next(10)>=2){
        INpc w=N(ro,c<2?2+c*2+r.Next(2):9+(c-2)*2+r.Next(2),y,25,look(),"Fidele",new string[]{
          new string[]{"Miangavy aho... (Je prie...)","Chut ! C'est la messe.","Amen.","Andriamanitra ô, tahio ny fianakaviako. (Benis ma famille.)","Je prie pour que les Barea gagnent ce week-end..."}[r.Next(5)]});
        // Every worshipper gets dir 1 and sched 7. The choir below uses the same sched but dir 3.
        w.dir=1;w.sched=7;
      }
    }
    // The three choir members stand at x = 1, 2 and 3 on row 3. Their looks also come from r, so
    // they change whenever the number of worshippers changes.
    for(int c=0;c<3;c++){INpc w=N(ro,1+c,3,26,look(),"Choriste",new string[]{"Haleloia ! Haleloia !"});w.dir=3;w.sched=7;}
    F(ro,5,0,10,1,1,true);F(ro,5,13,10,1,1,true);F(ro,5,13,3,1,1,true);
    return ro;}
  private Interior MakeDepot(Bld b){
    // The depot's look values come from a separate seeded stream. Only the two staff members draw
    // from it.
    Random r=new Random(b.id*13+9);Func<int> look=()=>2+r.Next(Art.NLOOK-3);
    Interior ro=Room(b,"Gasy Express - Depot",12,8,0,IArt.WALLS[4],6);ro.kind=15;
    F(ro,6,0,1,2,2,true,2);F(ro,6,2,1,2,2,true,3);F(ro,6,9,1,2,2,true,4);
    F(ro,34,5,1,1,1,true);F(ro,27,7,1,1,1,true);
    F(ro,10,4,4,4,1,true,1);
    N(ro,6,3,23,look(),"Chef de depot",new string[]{"Tongasoa eto Gasy Express ! Misy entana hatitra. (Il y a des colis a livrer.)","5 000 Ar par livraison, pas de minimum !"});
    F(ro,22,0,5,1,1,true);F(ro,22,1,5,1,1,true,1);F(ro,22,10,5,1,1,true,2);F(ro,22,11,6,1,1,true,3);
    N(ro,2,6,11,look(),"Livreur",new string[]{"Je fais 15 livraisons par jour a moto !","Prends une moto de livraison sur le parking, c'est gratuit."});
    F(ro,5,11,1,1,1,true);
    return ro;}
  private Interior MakeMaterauto(Bld b){
    // The dealer's seed uses multiplier 31 and offset 7, so its looks depend only on the building
    // id.
    Random r=new Random(b.id*31+7);Func<int> look=()=>2+r.Next(Art.NLOOK-3);
    Interior ro=Room(b,"Materauto - Ankorondrano",16,10,2,IArt.WALLS[9],8);ro.kind=14;
    F(ro,34,1,1,1,1,true);F(ro,34,3,1,1,1,true,1);F(ro,27,6,1,1,1,true);
    F(ro,25,8,1,1,1,true,3);F(ro,25,10,1,1,1,true,3);
    F(ro,49,1,3,2,1,true);F(ro,49,5,3,2,1,true,1);F(ro,49,1,6,2,1,true,3);F(ro,49,5,6,2,1,true,5);
    F(ro,10,11,3,4,1,true,1);N(ro,13,2,21,look(),"Vendeur Materauto",new string[]{"Tongasoa eto Materauto ! Mila fiara vaovao ve ianao ? (Tu veux une voiture neuve ?)"});
    F(ro,17,12,6,2,1,true);
    F(ro,16,15,5,1,2,true);N(ro,13,7,22,look(),"Mecanicien",new string[]{"Manao ahoana ! Simba ny fiaranao ? (Ta voiture est abimee ?)","Gare-la dans la baie jaune devant l'atelier, ou parle-moi ici."});
    F(ro,5,0,8,1,1,true);F(ro,5,9,8,1,1,true);
    F(ro,13,9,5,2,1,true,2);
    return ro;}
  private Interior MakeHome(Bld b){
    // The home builder creates no Random and draws no random values, so every home is furnished
    // the same way.
    Interior ro=Room(b,"Tranonao - Ampitatafika",14,9,8,U.C(74,88,118),7);ro.kind=13;
    F(ro,1,0,2,1,2,true,4);F(ro,48,1,2,1,1,true);F(ro,6,2,1,1,2,true);F(ro,34,3,1,1,1,true);
    F(ro,25,4,1,1,1,true,4);F(ro,4,5,1,1,1,true);F(ro,25,6,1,1,1,true,4);F(ro,58,8,1,2,1,true);
    F(ro,27,10,1,1,1,true);F(ro,26,11,1,1,1,true,1);F(ro,8,12,1,1,2,true);F(ro,7,13,1,1,2,true);
    F(ro,9,3,5,4,2,false,4);F(ro,24,4,4,2,1,true,4);F(ro,57,6,3,1,2,true);F(ro,5,3,4,1,1,true);
    F(ro,2,10,4,2,1,true);F(ro,3,9,4,1,1,true);F(ro,3,12,4,1,1,true);
    F(ro,44,0,4,1,2,true);F(ro,55,0,6,2,1,true);F(ro,56,1,7,1,1,true);F(ro,44,2,5,1,2,true);
    F(ro,5,13,7,1,1,true);F(ro,5,12,7,1,1,true,2);
    return ro;}
  private void StartWork(){
    // The daily counters reset only when the day has changed since the last shift. Leaving and
    // coming back on the same day keeps the running totals.
    if(workDay!=day){workDay=day;solvedToday=earnedToday=0;}
    // The feedback text and its timer are cleared before the first problem, so a message from an
    // earlier shift is not shown.
    working=true;wFeed="";wFeedT=0;NewProblem();}
  private void NewProblem(){
    wop=rnd.Next(3);
    // wop 0 is addition of two numbers from 2 to 49, giving 4 to 98. wop 1 picks wa from 10 to 99
    // and wb from 1 to wa, so the answer runs from 0 to wa-1 and is never negative. Otherwise wa
    // runs from 2 to 12 and wb from 2 to 10. For example, wa=37 and wb=12 give 25 for a
    // subtraction.
    if(wop==0){wa=2+rnd.Next(48);wb=2+rnd.Next(48);wAns=wa+wb;}
    else if(wop==1){wa=10+rnd.Next(90);wb=1+rnd.Next(wa);wAns=wa-wb;}
    else{wa=2+rnd.Next(11);wb=2+rnd.Next(9);wAns=wa*wb;}
    // The typed answer is cleared so that digits from the last problem do not carry over.
    wInput="";}
  /// <summary>
  /// With wop=1, wa=37 and wb=12 this gives "37 - 12".
  /// </summary>
  private string WExpr(){return wa+(wop==0?" + ":wop==1?" - ":" x ")+wb;}
  private void UpdateWork(float dt){
    // wFeedT counts down by the frame time. It is set to 2.2 after each answer.
    if(wFeedT>0)wFeedT-=dt;
    // Key 27 is Keys.Escape. It is checked first and returns, so no other key pressed in the same
    // frame is handled.
    if(Hit(27)){working=false;Say("Tu quittes ton poste. Gagne aujourd'hui : "+Fmt(earnedToday)+" Ar",Color.LightGreen);return;}
    // Both top-row and keypad digits are read. Input stops at 5 characters, so the text always
    // parses to a value that fits in an int.
    for(int k=0;k<10;k++) if(Hit((int)Keys.D0+k)||Hit((int)Keys.NumPad0+k)){if(wInput.Length<5)wInput+=(char)('0'+k);}
    // Key 8 is Keys.Back. It removes the last typed digit and does nothing when the input is
    // empty.
    if(Hit(8)&&wInput.Length>0)wInput=wInput.Substring(0,wInput.Length-1);
    // Keys 13, 69 and 32 are Enter, E and Space. Any of them submits the answer.
    if(Hit(13)||Hit(69)||Hit(32)){
      // An empty input is ignored, so no error is counted and the problem stays the same.
      if(wInput!=""){int v;int.TryParse(wInput,out v);
        // A correct answer adds Pay(500) to the money, to the day's earnings and to the running
        // total, and bumps both solved counters.
        if(v==wAns){money+=Pay(500);solvedToday++;earnedToday+=Pay(500);totalSolved++;totalEarned+=Pay(500);
          wFeed="Marina ! (Juste)  "+WExpr()+" = "+wAns+"   +500 Ar";wFeedOk=true;}
        else{totalErrors++;wFeed="Diso ! (Faux)  "+WExpr()+" = "+wAns+"  (pas "+wInput+")";wFeedOk=false;}
        // Every answer, right or wrong, moves time on by 1 and draws a new problem. The feedback
        // stays on screen for 2.2 time units.
        wFeedT=2.2f;time+=1;NewProblem();}}
    // This check runs before the noon check, so after 17h the end-of-day summary always wins.
    if(Hour()>=17f){working=false;ShowDlg(new string[]{"Directeur : 17h ! Fin de journee, mody ianao ! (Rentre chez toi)","Aujourd'hui : "+solvedToday+" calculs justes, "+Fmt(earnedToday)+" Ar gagnes."});return;}
    // The lunch break fires only while Hour() is at least 12 and below 12.05. Work started after
    // that window is not stopped at noon.
    if(Hour()>=12f&&Hour()<12.05f){working=false;ShowDlg(new string[]{"Collegue : Midi ! On va manger a la cantine ? Reprise a 13h."});return;}}
  private Interior MakeInterior(Bld b){
    // Kinds 10 to 18 have their own builders. All other kinds are built inline below.
    if(b.kind==10)return MakeCenco(b);
    if(b.kind==11)return MakeBar(b);
    if(b.kind==12)return MakeAirport(b);
    if(b.kind==13)return MakeHome(b);
    if(b.kind==14)return MakeMaterauto(b);
    if(b.kind==15)return MakeDepot(b);
    if(b.kind==16)return MakeChurch(b);
    if(b.kind==17)return MakeDada(b);
    if(b.kind==18)return MakeRedLobby(b);
    // This seed uses 7919 and 13, so these rooms do not share a stream with the dedicated
    // builders.
    Random ir=new Random(b.id*7919+13);Interior ro=new Interior();ro.b=b;ro.kind=b.kind;
    // All three looks are drawn before the kind switch, in a fixed order. Every building kind
    // therefore gets the same first three values from ir.
    int look=2+ir.Next(Art.NLOOK-3),look2=2+ir.Next(Art.NLOOK-3),look3=2+ir.Next(Art.NLOOK-3);
    switch(b.kind){
      case 1:ro.w=7;ro.h=6;ro.floor=3;ro.wallC=IArt.WALLS[5];break;       // baraka
      case 2:ro.w=12;ro.h=8;ro.floor=1;ro.wallC=IArt.WALLS[6];break;      // hotely
      case 3:ro.w=10;ro.h=8;ro.floor=0;ro.wallC=IArt.WALLS[4];break;      // shop
      case 4:ro.w=16;ro.h=11;ro.floor=2;ro.wallC=IArt.WALLS[9];break;     // banky
      case 5:ro.w=14;ro.h=9;ro.floor=4;ro.wallC=IArt.WALLS[1];break;      // hopitaly
      case 6:ro.w=14;ro.h=9;ro.floor=0;ro.wallC=IArt.WALLS[7];break;      // polisy
      case 7:ro.w=10;ro.h=8;ro.floor=1;ro.wallC=IArt.WALLS[10];break;     // mpivarotra basy
      case 8:ro.w=12;ro.h=8;ro.floor=0;ro.wallC=IArt.WALLS[2];break;      // assuri
      case 9:ro.w=14;ro.h=10;ro.floor=5;ro.wallC=IArt.WALLS[8];break;     // rova
      // Unknown kinds draw floor and wall from ir here. The furniture draws below then come later
      // in the stream.
      default:ro.w=10;ro.h=8;ro.floor=ir.Next(2);ro.wallC=IArt.WALLS[ir.Next(5)];break;
    }
    // By default the door is the middle column, for example 10/2 = 5 for a shop. Kinds 2 and 8 use
    // 6, and kind 9 uses 7.
    ro.doorX=ro.w/2;if(b.kind==2||b.kind==8)ro.doorX=6;if(b.kind==9)ro.doorX=7;
    ro.t=new byte[ro.w,ro.h];
    // Row 0 is filled with 2, row 1 with 1 and every other row with 3. ISolidPx treats only 3, 4
    // and 5 as walkable, so the top two rows always block.
    for(int y=0;y<ro.h;y++)for(int x=0;x<ro.w;x++)ro.t[x,y]=(byte)(y==0?2:(y==1?1:3));
    // The door cell on the bottom row becomes 4, which is walkable.
    ro.t[ro.doorX,ro.h-1]=4;
    switch(b.kind){
      case 1:// Baraka / hutte
        F(ro,21,0,2,1,2,false);F(ro,20,5,2,1,1,true);F(ro,22,6,4,1,1,true);F(ro,22,0,4,1,1,true,1);F(ro,48,6,2,1,1,true);
        if(ir.Next(2)==0)F(ro,28,3,1,1,1,true);
        N(ro,4,3,0,look,b.owner,new string[]{HutLine(ir),HutLine(ir)});break;
      case 2:// Hotely
        F(ro,8,0,1,1,2,true);F(ro,7,4,1,1,2,true);F(ro,10,0,3,5,1,true);
        N(ro,2,2,1,look,b.owner,new string[]{"Tongasoa eto amin'ny Hotely "+b.owner+" !","Inona no hohaninao ? (Qu'est-ce que tu manges ?)"});
        F(ro,2,8,3,2,1,true);F(ro,3,7,3,1,1,true);F(ro,3,10,3,1,1,true);
        F(ro,2,8,5,2,1,true);F(ro,3,7,5,1,1,true);F(ro,3,10,5,1,1,true);
        F(ro,25,7,1,1,1,true,3);F(ro,25,9,1,1,1,true,3);F(ro,26,11,1,1,1,true);
        F(ro,4,6,1,1,1,true);F(ro,5,0,6,1,1,true);F(ro,5,11,6,1,1,true);
        N(ro,9,4,11,look2,"Client",new string[]{"Ny mi-sao eto no tsara indrindra ao Tana !","(Le mi-sao ici est le meilleur de Tana !)"});break;
      case 3:// Magazin / shop
        F(ro,6,0,1,2,2,true);F(ro,6,2,1,2,2,true,1);F(ro,7,9,1,1,2,true);F(ro,7,8,1,1,2,true,1);
        F(ro,10,5,3,3,1,true);N(ro,6,2,2,look,b.owner,new string[]{"Bonjour ! Mila inona ianao ? (Tu as besoin de quoi ?)"});
        F(ro,35,0,4,2,1,true,2);F(ro,35,0,6,2,1,true,3);F(ro,35,2,5,2,1,true,4);
        F(ro,5,9,6,1,1,true);F(ro,34,5,1,1,1,true);
        break;
      case 4:// Banky / banque
        F(ro,11,7,0,2,2,true);F(ro,16,0,1,1,2,true);F(ro,16,15,1,1,2,true);
        F(ro,27,3,1,1,1,true);F(ro,26,12,1,1,1,true);
        F(ro,10,1,4,14,1,true,1);
        // This teller's look comes from the id instead of ir, and it falls in the same 2 to
        // NLOOK-2 range. For example, id 5 gives 2+16%(Art.NLOOK-3).
        N(ro,4,3,3,2+(b.id*3+1)%(Art.NLOOK-3),"Guichetier",new string[]{"Tongasoa eto amin'ny Banky BRED !"});
        N(ro,8,3,3,look2,"Guichetiere",new string[]{"Tongasoa eto amin'ny Banky BRED !"});
        N(ro,11,3,3,look3,"Guichetier",new string[]{"Tongasoa eto amin'ny Banky BRED !"});
        F(ro,33,3,6,1,1,true);F(ro,33,5,6,1,1,true);F(ro,33,10,6,1,1,true);F(ro,33,12,6,1,1,true);
        F(ro,12,15,5,1,2,true);F(ro,13,1,8,2,1,true);F(ro,13,12,8,2,1,true);F(ro,5,0,9,1,1,true);F(ro,5,15,9,1,1,true);
        F(ro,9,7,8,2,2,false);
        N(ro,10,9,4,1,"Gardien",new string[]{"Mirary soa ! Aza misy korontana ato, azafady.","(Pas de grabuge ici, s'il te plait.)"});
        N(ro,4,5,11,look3,"Cliente",new string[]{"Ela be ny filaharana... (La queue est longue...)"});
        break;
      case 5:// Hopitaly / hopital
        F(ro,16,0,1,1,2,true);F(ro,29,3,1,1,1,true);F(ro,27,6,1,1,1,true);
        F(ro,10,1,3,5,1,true,2);N(ro,3,2,5,look,"Infirmiere",new string[]{"Manao ahoana ! Marary ve ianao ? (Tu es malade ?)"});
        F(ro,31,8,2,1,2,true);F(ro,31,10,2,1,2,true);F(ro,31,12,2,1,2,true);
        F(ro,13,1,6,2,1,true);F(ro,13,10,6,2,1,true);F(ro,5,0,7,1,1,true);F(ro,5,13,7,1,1,true);
        N(ro,9,5,11,look2,"Patient",new string[]{"Narary kibo aho... (J'ai mal au ventre...)","Aza mihinana sakay be loatra ! (Pas trop de piment !)"});
        break;
      case 6:// Polisy / police
        F(ro,16,0,1,1,2,true);F(ro,16,1,1,1,2,true);F(ro,34,3,1,1,1,true);F(ro,34,4,1,1,1,true,1);
        F(ro,28,7,1,1,1,true);F(ro,15,5,3,2,1,true);
        N(ro,5,2,6,1,"Polisy",new string[]{"Inona no olana ? (Quel est le probleme ?)"});
        for(int x=2;x<=5;x++)F(ro,14,10,x,1,1,true);for(int x=11;x<=13;x++)F(ro,14,x,5,1,1,true);
        F(ro,13,11,2,2,1,true);
        N(ro,12,3,10,look2,"Prisonnier",new string[]{"Avotsy aho !! Tsy nanao na inona na inona aho !","(Liberez-moi ! J'ai rien fait !)"});
        F(ro,13,1,6,2,1,true);F(ro,5,0,7,1,1,true);
        break;
      case 7:// Mpivarotra basy / armurerie
        F(ro,17,1,1,2,1,true);F(ro,17,4,1,2,1,true);F(ro,17,7,1,2,1,true);
        F(ro,10,2,4,6,1,true,3);N(ro,5,3,7,look,"Armurier",new string[]{"Mila basy ve ianao ? (Tu veux une arme ?)","Tandremo fa mampidi-doza ! (Attention, c'est dangereux !)"});
        F(ro,19,0,5,1,1,true,4);F(ro,19,9,5,1,1,true,1);F(ro,16,9,1,1,2,true);
        break;
      case 8:// Assuranskantso / assurance
        F(ro,10,0,3,4,1,true);N(ro,2,2,8,look,"Guichet",new string[]{"Ho aiza ianao ? (Tu vas ou ?)"});
        F(ro,27,6,1,1,1,true);F(ro,30,9,1,1,1,true);F(ro,30,10,1,1,1,true);
        F(ro,13,7,3,2,1,true);F(ro,13,10,3,2,1,true);F(ro,13,7,5,2,1,true);F(ro,13,10,5,2,1,true);
        F(ro,22,9,6,1,1,true);
        N(ro,8,4,11,look2,"Voyageur",new string[]{"Miandry ny taxi-brousse mankany Toamasina aho.","(J'attends le taxi-brousse pour Toamasina.)"});
        N(ro,11,6,11,look3,"Voyageuse",new string[]{"Ela be ny dia mankany Morondava ! (Le voyage est long !)"});
        break;
      case 9:// Rova
        F(ro,32,6,4,2,5,false);F(ro,18,6,2,2,2,true);F(ro,28,3,1,1,1,true);F(ro,28,10,1,1,1,true);F(ro,26,5,1,1,1,true,1);F(ro,26,8,1,1,1,true,2);
        // Each call's returned object gets state equal to the index passed last: 0 to 2 for the
        // calls at x=2 and 3 to 5 for those at x=11.
        for(int k=0;k<3;k++){F(ro,19,2,3+k*2,1,1,true,k).state=k;F(ro,19,11,3+k*2,1,1,true,k+3).state=k+3;}
        N(ro,4,8,9,look,"Guide",new string[]{"Tongasoa eto amin'ny Rova Manjakamiadana !",
          "Le Rova etait le palais des souverains de l'Imerina, sur la plus haute colline de Tana.",
          "Le roi Andrianampoinimerina a unifie l'Imerina a la fin du XVIIIe siecle.",
          "Le palais a brule en 1995... il a ete restaure depuis.",
          "Ranavalona III fut la derniere reine, exilee en 1897."});break;
      // This default layout draws from ir several times, some of them conditionally. Which
      // branches run changes the values that later draws return.
      default:F(ro,1,0,2,1,2,true,ir.Next(6));F(ro,6,2,1,2,2,true);F(ro,25,4,1,1,1,true,ir.Next(6));
        if(ir.Next(2)==0)F(ro,26,5,1,1,1,true);else F(ro,28,5,1,1,1,true);
        F(ro,27,6,1,1,1,true);F(ro,7,8,1,1,2,true);F(ro,8,9,1,1,2,true);
        F(ro,2,4,4,2,1,true);F(ro,3,3,4,1,1,true);F(ro,3,6,4,1,1,true);
        if(ir.Next(2)==0)F(ro,4,1,5,1,1,true);else F(ro,23,1,5,1,1,true);
        if(ir.Next(2)==0)F(ro,24,7,6,2,1,true,ir.Next(6));
        F(ro,5,0,6,1,1,true);F(ro,5,9,4,1,1,true);F(ro,9,4,6,2,1,false,ir.Next(6));F(ro,22,2,3,1,1,true);F(ro,48,8,4,1,1,true);
        // ir.Next(10)<8 puts the owner in the room 8 times in 10. Both of the owner's lines come
        // from ir and may be the same line.
        if(ir.Next(10)<8)N(ro,7,3,0,look,b.owner,new string[]{HouseLine(ir),HouseLine(ir)});break;
    }return ro;}
  /// <summary>
  /// Picks one line uniformly from the list using the caller's Random, so a seeded caller always
  /// gets the same line.
  /// </summary>
  private static string HouseLine(Random r){
    string[] l={"Manao ahoana ! Tongasoa ato an-trano. (Bienvenue chez moi !)","Te hisotro kafe ve ianao ? (Tu veux un cafe ?)","Ny zanako any an-tsekoly izao. (Mes enfants sont a l'ecole.)",
      "Mafana be ny andro anio ! (Il fait tres chaud aujourd'hui !)","Aza adino ny mihinana vary ! (N'oublie pas de manger du riz !)",
      "Efa nahita ny Allee des Baobabs ve ianao ? C'est magnifique au coucher du soleil.","Hey... tsy tranonao ity ! (Ce n'est pas ta maison !)",
      "Rahampitso dia handeha any Antsirabe aho. (Demain je vais a Antsirabe.)","Fady ny mitsoka rano mafana amin'ny alina... c'est ce que disait ma grand-mere.",
      "Ny Barea no ekipa tsara indrindra ! (Les Barea, la meilleure equipe !)"};
    return l[r.Next(l.Length)];}
  /// <summary>
  /// Works the same way as HouseLine, picking uniformly from five hut lines.
  /// </summary>
  private static string HutLine(Random r){string[] l={"Mandrosoa, tompoko. (Entrez, je vous en prie.)","Ny omby no harenay. (Les zebus sont notre richesse.)","Efa nihinana vary ve ianao ? (Tu as mange du riz ?)","Tsara ny vokatra amin'ity taona ity. (La recolte est bonne cette annee.)","Ho avy ny orana rahampitso angamba. (Il pleuvra demain peut-etre.)"};return l[r.Next(l.Length)];}
  /// <summary>
  /// Converts tile coordinates to pixels: x is the tile centre (tx*16+8) and y sits 12 pixels into
  /// the tile. For example, tile (5,9) gives (88,156). The shop is cleared when the player changes
  /// room.
  /// </summary>
  private void GoRoom(Interior to,int tx,int ty,int dir){inside=to;ipx=tx*16+8;ipy=ty*16+12;pdir=dir;panim=0;shop=null;}
  private bool ISolidPx(float x,float y){
    // Math.Floor keeps negative pixels out of tile 0. For example, -0.5 maps to -1, which the
    // bounds check then rejects.
    Interior ro=inside;int tx=(int)Math.Floor(x/16),ty=(int)Math.Floor(y/16);
    // Any position outside the grid counts as solid, so the player can never leave the room array.
    if(tx<0||ty<0||tx>=ro.w||ty>=ro.h)return true;
    // Only tile codes 3, 4 and 5 can be walked on. Code 5 is never written in this builder.
    byte c=ro.t[tx,ty];if(c!=3&&c!=4&&c!=5)return true;
    // A tile is blocked by any furniture whose solid flag is set and whose rectangle, from f.x to
    // f.x+f.w-1 and from f.y to f.y+f.h-1, covers it.
    foreach(Furn f in ro.furn)if(f.solid&&tx>=f.x&&tx<f.x+f.w&&ty>=f.y&&ty<f.y+f.h)return true;
    // An NPC blocks its own tile only while NpcPresent returns true for it.
    foreach(INpc nn in ro.npcs)if(nn.tx==tx&&nn.ty==ty&&NpcPresent(nn))return true;
    return false;}
  /// <summary>
  /// Tests the four corners of a box 8 pixels wide and 4 pixels tall around the feet. At (88,156)
  /// it checks x 84 and 92 against y 153 and 157, which all fall in tile (5,9).
  /// </summary>
  private bool IWalk(float x,float y){return !ISolidPx(x-4,y-3)&&!ISolidPx(x+4,y-3)&&!ISolidPx(x-4,y+1)&&!ISolidPx(x+4,y+1);}
}
}
