/*
 * Draws the main menu and the help/pause text, simulates and draws thrown grenades, and builds the
 * city's buildings and their interiors. BuildBuildings flood-fills building tiles into numbered
 * blocks stored in bmap. BldAt and DoorCheck read bmap to find the building above the player's
 * door tile. EnterBuilding gets that building's interior from MakeInterior once and caches it by
 * building id until ResetInside clears everything. Interiors are assembled with Room, F and N, and
 * Link wires a lobby's wall warps to child rooms that point back through parent. Grenades are
 * ordinary bullets flagged as grenades, and GrenadeStep advances them until their fuse runs out.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace GasyCity {
    partial class Game {
        /// <summary>
        /// Draws one 17*s-high row per entry from Items(), centred on dx+dw/2 and starting at y.
        /// The backdrop grows with the item count, so 5 items give a height of 5*17*s+12*s. Each
        /// row also registers a tap area that writes its index into menuSel, and the highlight
        /// follows menuSel.
        /// </summary>
        void DrawMenu(Graphics g,float s,float dx,float dw,float y){
            string[] items=Items();
            using(SolidBrush bg=new SolidBrush(Color.FromArgb(160,8,10,14)))
                g.FillRectangle(bg,dx+dw/2-90*s,y-8*s,180*s,items.Length*17*s+12*s);
            using(Pen pf=new Pen(Color.FromArgb(120,255,220,60),Math.Max(1f,s)))
                g.DrawRectangle(pf,dx+dw/2-90*s,y-8*s,180*s,items.Length*17*s+12*s);
            for(int i=0;i<items.Length;i++){
                bool sel=i==menuSel;
                float by=y+i*17*s; float cx=dx+dw/2;
                TapRow(cx-85*s,by-2*s,170*s,17*s,i,()=>menuSel,v=>menuSel=v,13);
                if(sel){
                    using(SolidBrush hl=new SolidBrush(Color.FromArgb(170,200,40,30)))
                        g.FillRectangle(hl,cx-80*s,by-1*s,160*s,14*s);
                    using(Pen pe=new Pen(Color.FromArgb(255,220,60),Math.Max(1f,s)))
                        g.DrawRectangle(pe,cx-80*s,by-1*s,160*s,14*s);
                    // The selection arrow bobs sideways by up to 1.5*s, driven by the game time gt
                    // at 8 radians per unit of time.
                    float ar=cx-74*s+(float)Math.Sin(gt*8)*1.5f*s;
                    Txt(g,">",fM,Color.FromArgb(255,220,60),ar,by,0);
                }
                string lbl=items[i];
                Color col=sel?Color.FromArgb(255,240,160):Color.FromArgb(225,225,225);
                // Entries starting with "Police" show the difficulty by colour only while
                // selected: diff 0 is green, 1 is gold and anything else is salmon.
                if(lbl.StartsWith("Police")) col=sel?(diff==0?Color.LightGreen:diff==1?Color.Gold:Color.Salmon):col;
                if(lbl=="Multijoueur"){
                    // gap fits two heads drawn 1.25 heads apart (1.25 + 1 = 2.25 head widths), so
                    // the label, pad and both heads are centred together as one group of width
                    // total.
                    float head=6*s; float gap=head*2.25f; float pad=4*s;
                    // The label is measured with a trailing "_" and the width of "_" alone is
                    // subtracted, which cancels the padding MeasureString adds and leaves the
                    // label's own width.
                    SizeF full=g.MeasureString(lbl+"_",fM), unit=g.MeasureString("_",fM);
                    float tw=full.Width-unit.Width; float total=tw+pad+gap;
                    float lx=cx-total/2;
                    Txt(g,lbl,fM,col,lx+tw/2,by,1); float hx=lx+tw+pad; float hy=by+1*s;
                    PlayerHead(g,hx,hy,head,Color.FromArgb(220,60,50));
                    PlayerHead(g,hx+head*1.25f,hy,head,Color.FromArgb(60,130,230));
                }else Txt(g,lbl,fM,col,cx,by,1);
            }
        }
        /// <summary>
        /// Draws the control and goal lines centred horizontally, one every 10*s pixels.
        /// With box set, it first draws a dark panel and a PAUSE title, and the text starts
        /// 50*s plus 12*s below dy instead of 96*s.
        /// </summary>
        void Help(Graphics g,float s,float dx,float dy,float dw,float dh,bool box){
            string[] lines={
                "ZQSD / WASD / Fleches : marcher / conduire",
                "SHIFT : courir      ESPACE : frapper / tirer (a pied) / frein a main",
                "TAB ou 1-6 : changer d'arme    CTRL : tirer (aussi depuis un vehicule)",
                "F ou ENTREE : monter / voler / sortir d'une voiture ou d'une moto",
                "E : interagir / entrer dans les batiments / parler (aussi : marcher vers une porte)",
                "I : sac / inventaire (manger, boire, se soigner, armes)     H : klaxon     M : carte",
                "Echap : pause / sauvegarde    F5 : sauvegarde rapide    F9 : chargement rapide    F11 : plein ecran",
                "",
                "Mange (Hanina) et bois (Rano) pour rester en vie !",
                "Gagne des Ariary avec les courses en Taxi 4L ou Taxi-brousse.",
                "Armes : Armurerie (A sur la carte) ou cachees dans l'ile...",
                "Ta maison est a Ampitatafika (M) : coffre, lit = dormir + sauvegarder. Telephone (sac) = appeler un taxi.",
                "E pres d'un animal : caresser, oeufs, viande. Quais (~) : lakana pour Nosy Be.",
                "Gasy Express (L sur la carte) : livre des colis dans Tana, 5 000 Ar par livraison."};
            float yy = dy + (box?50:96)*s;
            if(box){
                using(SolidBrush bg=new SolidBrush(Color.FromArgb(200,10,12,18))) g.FillRectangle(bg,dx+50*s,dy+30*s,dw-100*s,150*s);
                Txt(g,"PAUSE",fB,Color.Gold,dx+dw/2,dy+22*s,1);
                yy+=12*s;
            }
            foreach(string l in lines){
                Txt(g,l,fS,Color.White,dx+dw/2,yy,1);
                yy+=10f*s;
            }
        }
        /// <summary>
        /// Spawns the grenade as a bullet moving at speed 30 along ang plus the vehicle velocity,
        /// so a grenade thrown from a moving car keeps the car's motion. It starts 6 units above
        /// the ground, rising at GREN_VZ, and lives for GREN_FUSE. The count shown is ammo[9] as it
        /// stands, and nothing here changes it.
        /// </summary>
        void ThrowGrenade(float sx,float sy,float ang,float carVx,float carVy){
            Bullet gb=new Bullet(); gb.x=sx; gb.y=sy;
            gb.vx=(float)Math.Cos(ang)*30+carVx; gb.vy=(float)Math.Sin(ang)*30+carVy;
            gb.life=GREN_FUSE; gb.owner=0; gb.grenade=true;
            gb.z=6; gb.vz=GREN_VZ;
            bullets.Add(gb);
            Say("Grenade lachee ! Eloigne-toi vite ! ("+ammo[9]+" restante"+(ammo[9]>1?"s":"")+")",Color.Khaki);
        }
        /// <summary>
        /// Advances one grenade and returns true only on the step where its fuse runs out, after
        /// exploding it; false keeps it in play. Motion is split into two half steps, which halves
        /// the distance a fast grenade jumps per collision test.
        /// </summary>
        bool GrenadeStep(Bullet b,float dt){
            b.life-=dt;
            // blastKind holds 2 only around this RocketBlast call, so only this blast sees that
            // value and later blasts see 0 again.
            if(b.life<=0){ blastKind=2; RocketBlast(b.x,b.y,false); blastKind=0; return true; }
            for(int k=0;k<2;k++){
                float sub=dt/2;
                float nx=b.x+b.vx*sub, ny=b.y+b.vy*sub;
                // The axes are tested separately: the x move is checked at the old y, then the
                // combined position is checked. A wall hit therefore reverses and damps to 45%
                // only the blocked axis, and the grenade keeps moving along the other.
                if(w.SolidPx(nx,b.y)){ b.vx=-b.vx*0.45f; nx=b.x; }
                if(w.SolidPx(nx,ny)){ b.vy=-b.vy*0.45f; ny=b.y; }
                b.x=nx; b.y=ny;
                b.vz-=GREN_G*sub; b.z+=b.vz*sub;
                // On landing, a fall faster than 40 bounces back at 35% of that speed and cuts
                // horizontal speed to 60%. A slower landing stops vertical motion, so the grenade
                // settles.
                if(b.z<=0){ b.z=0;
                    if(b.vz<-40){ b.vz=-b.vz*0.35f; b.vx*=0.6f; b.vy*=0.6f; }
                    else b.vz=0;
                }
                // Ground friction is scaled by step length: 0.02 to the power sub makes speed fall
                // to 2% per unit of time at any frame rate. For example, sub = 0.008 gives a
                // factor of about 0.969.
                if(b.z<=0.5f){ float dd=(float)Math.Pow(0.02,sub); b.vx*=dd; b.vy*=dd; }
            }
            return false;
        }
        /// <summary>
        /// Draws the grenade lifted by its height z above a shadow at its ground point. In the last
        /// 0.6 of its life, the top turns red on alternate sixteenths, so it blinks eight times per
        /// unit of life.
        /// </summary>
        void DrawGrenade(Bullet b){
            int x=(int)b.x-ox, y=(int)b.y-oy;
            Shadow(b.x,b.y+1,3,1);
            int yy=y-2-(int)b.z;
            bool armed=b.life<0.6f && ((int)(b.life*16)%2==0);
            FillR(x-2,yy-1,4,4,U.C(56,74,40)); FillR(x-2,yy-1,4,1,U.C(96,120,66));
            FillR(x-1,yy-3,2,2,armed?U.C(255,70,50):U.C(150,150,150));
        }
        /// <summary>
        /// Labels every group of building tiles (T == 9) joined through their four neighbours as
        /// one building. bmap holds id + 1 per tile, with 0 meaning unlabelled, and that is also
        /// how tiles already claimed by an earlier fill are skipped.
        /// </summary>
        void BuildBuildings(){
            blds.Clear(); bmap=new short[World.N,World.N];
            Stack<int> st=new Stack<int>();
            // Two passes number the groups whose first-scanned tile is not Late before those whose
            // first tile is Late, so Late-seeded buildings get the highest ids. Lateness is
            // checked only at that seed tile.
            for(int pass=0;pass<2;pass++)
            for(int sy=0;sy<World.N;sy++)for(int sx=0;sx<World.N;sx++){
                if(w.T[sx,sy]!=9 || bmap[sx,sy]!=0) continue;
                if(w.Late(sx,sy)!=(pass==1)) continue;
                int id=blds.Count;
                short tag=(short)(id+1);
                int minx=sx,maxx=sx,miny=sy,maxy=sy;
                // An explicit stack of packed indices (y*N+x) does the fill without recursion. The
                // bounding box widens as each tile is popped.
                st.Push(sy*World.N+sx); bmap[sx,sy]=tag;
                while(st.Count>0){
                    int k=st.Pop(); int cx=k%World.N, cy=k/World.N;
                    if(cx<minx)minx=cx; if(cx>maxx)maxx=cx; if(cy<miny)miny=cy; if(cy>maxy)maxy=cy;
                    int[] dxs={cx-1,cx+1,cx,cx}; int[] dys={cy,cy,cy-1,cy+1};
                    for(int d=0;d<4;d++){
                        int nx=dxs[d],ny=dys[d];
                        if(nx<0||ny<0||nx>=World.N||ny>=World.N) continue;
                        if(w.T[nx,ny]!=9 || bmap[nx,ny]!=0) continue;
                        bmap[nx,ny]=tag; st.Push(ny*World.N+nx);
                    }
                }
                Bld b=new Bld(); b.id=id;
                b.r=new Rectangle(minx,miny,maxx-minx+1,maxy-miny+1);
                // Roof type and wall style come from the low three bits and the next three bits of
                // M at the box's top-left corner. For example, M = 26 gives rt 2 and wall 3.
                b.rt=w.M[minx,miny]&7; b.wall=(w.M[minx,miny]>>3)&7;
                // Owner and roll are hashed from the corner, so the same map always yields the
                // same owners, kinds and names.
                b.owner=OWNERS[U.Hash(minx,miny,12)%OWNERS.Length];
                int roll=U.Hash(minx,miny,77)%10;
                // Special places are matched by the first area, in this order, that contains the
                // top-left corner. If none matches, a named spot comes next, then roof type 2,
                // where one in six become a hotel by hash. Otherwise roll 0-1 gives a hotel, 2 a
                // grocery and 3-9 a plain house.
                if(w.homeB.Contains(minx,miny)){ b.kind=13; b.name="Tranonao (ta maison)"; }
                else if(w.materB.Contains(minx,miny)){ b.kind=14; b.name="Materauto Ankorondrano"; }
                else if(w.churchB.Contains(minx,miny)){ b.kind=16; b.name="Fiangonana Andohalo (Cathedrale)"; }
                else if(w.depotB.Contains(minx,miny)){ b.kind=15; b.name="Gasy Express (depot de livraison)"; }
                else if(w.barB.Contains(minx,miny)){ b.kind=11; b.name="Bar Kitonotono"; }
                else if(w.airport.Contains(minx,miny)){ b.kind=12; b.name=w.terminal.Contains(minx,miny)?"Aeroport d'Ivato": minx<30?"Hangar d'Ivato":"Tour de controle d'Ivato"; }
                else if(w.cencoB.Contains(minx,miny)){ b.kind=10; b.name="Cencotrincs"; }
                else if(w.bankB.Contains(minx,miny)){ b.kind=4; b.name="Banky BRED"; }
                else if(w.hospB.Contains(minx,miny)){ b.kind=5; b.name="Hopitaly HJRA"; }
                else if(w.polB.Contains(minx,miny)){ b.kind=6; b.name="Polisy (Commissariat)"; }
                else if(w.armB.Contains(minx,miny)){ b.kind=7; b.name="Armurerie"; }
                else if(w.gare.Contains(minx,miny)){ b.kind=8; b.name="Gare routiere"; }
                else if(w.rova.Contains(minx,miny)){ b.kind=9; b.name="Rova Manjakamiadana"; }
                else if(w.redT.Contains(minx,miny)){ b.kind=18; b.name="Tour Redland"; }
                else if(w.dadaB.Contains(minx,miny)){ b.kind=17; b.name="Trano bongo du Dadarabe"; }
                else if(w.NamedAt(minx,miny)!=null){ b.kind=0; b.name=w.NamedAt(minx,miny); }
                else if(b.rt==2){ if(U.Hash(minx,miny,5)%6==0){ b.kind=2; b.name="Hotely "+b.owner; } else { b.kind=1; b.name="Trano bongo ("+b.owner+")"; } }
                else if(roll<2){ b.kind=2; b.name="Hotely "+b.owner; }
                else if(roll==2){ b.kind=3; b.name="Epicerie Chez "+b.owner; }
                else { b.kind=0; b.name="Tranon'i "+b.owner; }
                blds.Add(b);
            }
        }
        /// <summary>
        /// Returns the building on a tile, or null outside the map or where bmap is 0 (index -1).
        /// </summary>
        Bld BldAt(int tx,int ty){ if(tx<0||ty<0||tx>=World.N||ty>=World.N) return null; int i=bmap[tx,ty]-1; return i<0?null:blds[i]; }

        /// <summary>
        /// Enters the first building of the given kind through a door at its bottom-centre tile,
        /// and returns false when no building has that kind.
        /// </summary>
        public bool TestEnter(int kind){
            foreach(Bld b in blds) if(b.kind==kind){ EnterBuilding(b, b.r.X+b.r.Width/2, b.r.Bottom-1); return true; }
            return false;
        }
        public void TestExit(){ if(inside!=null) ExitBuilding(); }
        /// <summary>
        /// Requires the player to be inside. Climbs to the top-level room, then places the player
        /// at its door (i &lt; 0) or at the door of the room its i-th warp leads to. Warp order
        /// follows the Link calls, so in the Cencotrincs lobby 0 is the office and 3 is HR.
        /// </summary>
        public void TestRoom(int i){
            Interior r=inside; while(r.parent!=null)r=r.parent;
            if(i<0){ GoRoom(r,r.doorX,r.h-2,1); return; }
            Interior c=r.warps[i].to; GoRoom(c,c.doorX,c.h-2,1);
        }
        /// <summary>
        /// Places the player at tile (4,7), just below the only type-36 piece MakeCenco gives
        /// palette 5, at (4,6). It then starts work under contract and fills the input with wAns,
        /// which is read after StartWork.
        /// </summary>
        public void TestWork(){ contract=true; GoRoom(inside,4,7,1); StartWork(); wInput=wAns.ToString();   }
        /// <summary>
        /// Tiles are 16 pixels, so this stands the player at tile offset (7,10) from the bank
        /// area's corner, with the camera 20 pixels above.
        /// </summary>
        public void TestOutsideBank(){ px=(w.bankB.X+7)*16; py=(w.bankB.Y+10)*16; camX=px; camY=py-20; }
        /// <summary>
        /// Also empties the interiors cache, so every building's rooms are rebuilt on the next
        /// entry. Day fields return to -1, meaning no day recorded.
        /// </summary>
        void ResetInside(){ inside=null; shop=null; dlg.Clear(); afterDlg=null; interiors.Clear();
                            bankMoney=0; robbedDay=-1; alarmT=0; working=false; contract=false; solvedToday=0; earnedToday=0; workDay=-1; totalSolved=0; totalEarned=0; totalErrors=0; primeDay=-1; }

        /// <summary>
        /// Offers entry only when the tile directly above the player's feet is a building tile with
        /// bit 128 of M set and the player is not standing on a building tile.
        /// </summary>
        void DoorCheck(){
            int tx=(int)Math.Floor(px/16f);
            // The feet are taken 2 pixels above py, so py = 32 still counts as tile row 1, not row
            // 2.
            int ty=(int)Math.Floor((py-2f)/16f);
            int dx=tx, dy=ty-1;
            if(w.At(dx,dy)!=9||w.At(tx,ty)==9) return;
            if((w.M[dx,dy]&128)==0) return;
            Bld b=BldAt(dx,dy); if(b==null) return;
            prompt="[E] Entrer : "+b.name;
            // Holding up (virtual keys 38 Up arrow, 87 W, 90 Z) walks in without E, but only once
            // py - 3 < ty*16 + 3, that is, within 6 pixels of the tile's top edge.
            bool walk=((Key(38)||Key(87)||Key(90))&&py-3f<ty*16f+3);
            if(Hit(69)||walk) EnterBuilding(b,dx,dy);
        }

        /// <summary>
        /// The interior is built once per building and reused from interiors afterwards, so its
        /// NPCs and furniture keep their state between visits. The door tile is kept for
        /// ExitBuilding, and the player starts at the door column on the second-to-last row.
        /// </summary>
        void EnterBuilding(Bld b,int dx,int dy){
            Interior r;
            if(!interiors.TryGetValue(b.id,out r)){ r=MakeInterior(b); interiors[b.id]=r; }
            inside=r; doorTX=dx; doorTY=dy;
            ipx=r.doorX*16f+8; ipy=(r.h-2)*16f+12;
            pdir=1; panim=0; ClearHits();
            // At the police station, a wanted level of 2 or more ends in arrest once the dialog is
            // dismissed. immuneT is cleared just before Busted, and the early return skips the
            // bank check.
            if(b.kind==6 && wanted>=2){
                ShowDlg("Polisy : Eeeh ! Ianao no tadiavina ! (C'est toi qu'on recherche !)");
                afterDlg=()=>{ immuneT=0; Busted(); };
                return;
            }
            if(b.kind==4 && robbedDay==day && alarmT>0) ShowDlg("*** ALARME *** Le gardien t'a reconnu !");
        }
        void ExitBuilding(){
            inside=null; shop=null;
            // The player reappears one tile below the door. If that spot is not walkable, they are
            // pushed 6 pixels further down without another check.
            px=doorTX*16f+8; py=(doorTY+1)*16f+11; pdir=0;
            if(!Walk(px,py)) py+=6;
            camX=px; camY=py;
            // Leaving while the bank alarm runs raises wanted to at least 3 and restarts wantedT.
            if(alarmT>0){ wanted=Math.Max(wanted,3); wantedT=0; Say("La police encercle la banque ! FUIS !",Color.OrangeRed); }
        }
        void ShowDlg(params string[] lines){ foreach(string l in lines) dlg.Enqueue(l); }
        /// <summary>
        /// The builder is kept beside the list it first produced, so the shop contents can be
        /// rebuilt from it.
        /// </summary>
        void OpenShop(string title,Func<List<ShopItem>> builder){ shopTitle=title; shopBuilder=builder; shop=builder(); shopSel=0; }

        /// <summary>
        /// Appends a furniture piece to the room and records its position in that list as idx, so
        /// idx matches the list index.
        /// </summary>
        Furn F(Interior I,int type,int x,int y,int fw,int fh,bool solid,int pal=0){
            Furn f=new Furn(); f.type=type; f.x=x; f.y=y; f.w=fw; f.h=fh;
            f.solid=solid; f.pal=pal; f.idx=I.furn.Count; I.furn.Add(f); return f;
        }
        /// <summary>
        /// Places an NPC on tile (x,y) at the tile's horizontal centre and 12 pixels down, the same
        /// foot offset the player gets on entry.
        /// </summary>
        INpc N(Interior I,int x,int y,int role,int look,string name,params string[] lines){
            INpc n=new INpc(); n.tx=x; n.ty=y; n.x=x*16f+8; n.y=y*16f+12; n.role=role; n.look=look; n.name=name; n.lines=lines; n.dir=0;
            I.npcs.Add(n); return n;
        }
        /// <summary>
        /// Builds an rw by rh grid whose top row is tile 2, whose second row is tile 1 and whose
        /// other rows are tile 3, with tile 4 as the exit at (doorX, rh-1). kind defaults to 10,
        /// and callers may override it.
        /// </summary>
        Interior Room(Bld b,string name,int rw,int rh,int floor,int wallC,int doorX){
            Interior I=new Interior(); I.b=b; I.kind=10; I.name=name; I.w=rw; I.h=rh;
            I.floor=floor; I.wallC=wallC; I.doorX=doorX;
            I.t=new byte[rw,rh];
            for(int y=0;y<rh;y++)for(int x=0;x<rw;x++)
                I.t[x,y]= y==0?(byte)2 : y==1?(byte)1 : (byte)3;
            I.t[doorX,rh-1]=4;
            return I;
        }
        /// <summary>
        /// Turns wall tile (x,1) into a warp (tile 5) to the child room, and records the point one
        /// row below it, (x,2), as the child's way back.
        /// </summary>
        void Link(Interior from,int x,Interior to,string label){
            from.t[x,1]=5;
            Warp w=new Warp(); w.x=x; w.y=1; w.to=to; w.label=label;
            from.warps.Add(w);
            to.parent=from; to.parentX=x; to.parentY=2;
        }//------------------------------------------------------------------ Cenco HQ (4 wings)
        /// <summary>
        /// Builds the Cencotrincs lobby plus four rooms linked from its back wall and returns the
        /// lobby. The Random is seeded from the building id, so looks repeat each time this
        /// building is built. lk yields looks from 2 to NLOOK-2.
        /// </summary>
        Interior MakeCenco(Bld b){
            Random rg=new Random(b.id*31+7);
            Func<int> lk=()=>2+rg.Next(Art.NLOOK-3);
            Interior lobby=Room(b,"Cencotrincs - Accueil",16,10,2,U.C(196,214,232),8);
            F(lobby,10,5,5,6,1,true,0);
            N(lobby,7,4,12,lk(),"Receptionniste",
                "Tongasoa eto amin'ny Cencotrincs ! (Bienvenue chez Cencotrincs !)");
            F(lobby,27,4,1,1,1,true,0); F(lobby,26,11,1,1,1,true,0); F(lobby,28,15,1,1,1,true,0);
            F(lobby,5,0,2,1,1,true,0); F(lobby,5,15,3,1,1,true,0);
            F(lobby,24,1,7,2,1,true,1); F(lobby,24,13,7,2,1,true,1);
            F(lobby,5,0,8,1,1,true,0); F(lobby,5,15,8,1,1,true,0);
            F(lobby,9,7,7,2,2,false,1);
            N(lobby,13,5,11,lk(),"Visiteur",
                "J'ai un entretien d'embauche... je stresse !");

            Interior bur=Room(b,"Cencotrincs - Bureau (open space)",16,11,6,U.C(222,226,232),8);
            F(bur,16,0,1,1,2,true,0); F(bur,38,15,1,1,2,true,0);
            F(bur,25,3,1,1,1,true,1);
            F(bur,25,5,1,1,1,true,1);
            F(bur,39,7,1,2,1,true,0);
            F(bur,27,10,1,1,1,true,0);
            F(bur,25,12,1,1,1,true,1);
            { int[] deskX=new int[]{1,4,10,13}; bool[] scAct={false,true,false,false};
            // Places eight type-36 pieces in rows y = 3 and 6 at x = 1, 4, 10 and 13. Only the
            // piece at (4,6) gets palette 5.
            for(int f=3;f<=6;f+=3) for(int s2=0;s2<4;s2++){ bool act=scAct[s2]&&f==6;
                F(bur,36,deskX[s2],f,2,1,true,act?5:0); } }
            N(bur,1,4,11,lk(),"Collegue",
                "47 x 3... euh... 141 ! Hehe.",
                "Chaque calcul juste = 500 Ar. Les erreurs ne paient rien !");
            N(bur,10,4,11,lk(),"Collegue","Vivement la pause kafe...");
            N(bur,13,7,11,lk(),"Collegue",
                "Moi je suis a 300 calculs ce mois-ci, record de l'etage !");
            N(bur,1,7,11,lk(),"Collegue","Le patron dit que 7 x 8 = 54... chut, ne lui dis pas !");
            N(bur,8,3,13,lk(),"Directeur",
                "Mpiasa ! Miasa mafy ! (Travaille dur !)",
                "Ton poste, c'est celui avec le post-it jaune. Au boulot !");
            F(bur,40,15,9,1,1,true,0); F(bur,5,0,9,1,1,true,0); F(bur,5,6,9,1,1,true,0); F(bur,5,10,9,1,1,true,0);

            Interior cant=Room(b,"Cencotrincs - Cantine",14,9,0,U.C(240,226,190),7);
            F(cant,8,0,1,1,2,true,0); F(cant,7,4,1,1,2,true,0);
            F(cant,10,0,3,5,1,true,0);
            N(cant,2,2,15,lk(),"Cantiniere","Sakafo mafana ho an'ny mpiasa ! (Repas chaud pour les employes !)");
            F(cant,25,7,1,1,1,true,3); F(cant,25,10,1,1,1,true,3);
            F(cant,5,13,2,1,1,true,0);
            {
                int[] tys={3,6};
                foreach(int ty in tys){
                    F(cant,2,7,ty,2,1,true,0); F(cant,3,6,ty,1,1,true,0); F(cant,3,9,ty,1,1,true,0);
                    F(cant,2,10,ty,2,1,true,0); F(cant,3,12,ty,1,1,true,0);
                }
                N(cant,8,4,11,lk(),"Collegue","Le vary sy henakisoa du jeudi, c'est le meilleur !");
                N(cant,11,7,11,lk(),"Collegue","Mazotoa homana ! (Bon appetit !)");

                Interior cb=Room(b,"Cencotrincs - Salle de pause",12,8,1,U.C(200,230,210),6);
                F(cb,37,0,1,1,2,true,0); F(cb,38,1,1,1,2,true,0);
                F(cb,4,4,2,1,1,true,0);
                F(cb,25,6,1,1,1,true,2); F(cb,25,8,1,1,1,true,2);
                F(cb,26,10,1,1,1,true,0);
                F(cb,41,8,3,2,1,true,0);
                N(cb,7,3,11,lk(),"Collegue","Une partie de baby-foot ? Je t'explose !");
                N(cb,10,3,11,lk(),"Collegue","Chut, le directeur arrive...");
                F(cb,24,1,5,2,1,true,2); F(cb,24,8,6,2,1,true,2);
                F(cb,5,11,2,1,1,true,0); F(cb,5,0,6,1,1,true,0);

                Interior rh=Room(b,"Cencotrincs - Ressources Humaines",10,8,1,U.C(230,220,236),5);
                F(rh,16,0,1,1,2,true,0); F(rh,16,1,1,1,2,true,0);
                F(rh,27,3,1,1,1,true,0); F(rh,34,7,1,1,1,true,1); F(rh,28,8,1,1,1,true,0);
                F(rh,15,4,3,2,1,true,0);
                N(rh,4,2,14,lk(),"Responsable RH","Bonjour ! Ressources Humaines, je vous ecoute.");
                F(rh,3,3,5,1,1,true,0); F(rh,3,6,5,1,1,true,0);
                F(rh,5,9,2,1,1,true,0); F(rh,5,0,6,1,1,true,0);

                // These canteen NPCs are added before the schedule loops below, so they get the
                // canteen's schedule too.
                N(cant,10,4,11,lk(),"Collegue","Ah, la pause de midi... enfin !");
                N(cant,7,7,11,lk(),"Collegue","Tu as fini tes calculs du matin ?");
                N(cant,12,4,11,lk(),"Collegue","Le directeur mange toujours seul dans son bureau.");

                // Schedules are set per room by role: the receptionist, director and cook get
                // their own values, and everyone else gets the room's default.
                foreach(INpc n in lobby.npcs) n.sched=n.role==12?6:1;
                foreach(INpc n in bur.npcs) n.sched=n.role==13?4:1;
                foreach(INpc n in cant.npcs) n.sched=n.role==15?6:2;
                foreach(INpc n in cb.npcs) n.sched=5;
                foreach(INpc n in rh.npcs) n.sched=4;

                // This order fixes warp indices 0 to 3 for TestRoom.
                Link(lobby,2,bur,"BUREAU");
                Link(lobby,6,cant,"CANTINE");
                Link(lobby,10,cb,"PAUSE");
                Link(lobby,13,rh,"RH");
                return lobby;
            }
        }
        // ---------------------------------------------------------------- The Bar Kitonotono
        Interior MakeBar(Bld b){
            // Uses the same seeded look scheme with a different seed mix, then overrides Room's
            // default kind with 11.
            Random rg=new Random(b.id*17+3);
            Func<int> lk=()=>2+rg.Next(Art.NLOOK-3);
            Interior I=Room(b,"Bar Kitonotono",13,9,1,U.C(84,44,100),6);
            I.kind=11;
            F(I,42,0,1,2,2,true,0); F(I,42,2,1,2,2,true,1);
            F(I,10,0,4,5,1,true,3);
            N(I,2,3,17,lk(),"Barman","Tongasoa eto Kitonotono ! Inona no sotroinao ? (Tu bois quoi ?)");
            F(I,3,1,5,1,1,true,0); F(I,3,4,5,1,1,true,0);
            F(I,44,6,1,1,2,true,0); F(I,44,12,1,1,2,true,0);
            F(I,46,8,2,2,1,true,0);
            N(I,10,2,18,lk(),"DJ","Ity ny salegy !! (Voici du salegy !)","Apres je mets du tsapiky, tu vas voir !");
            // This is the only non-solid piece here, so its 3x3 area, where the three dancers
            // stand, stays walkable.
            F(I,43,7,3,3,3,false,0);
            N(I,7,4,16,lk(),"Danseuse","Mandihiza aminay ! (Viens danser avec nous !)");
            N(I,9,5,16,lk(),"Danseur","Ny salegy no tsara indrindra !");
            N(I,8,3,16,lk(),"Danseuse","Wouuuh !!");
            F(I,45,10,6,2,1,true,0);
            N(I,12,6,11,lk(),"Joueur de billard","Une partie de billard ? On parie !",
              "(Utilise la table de billard pour parier.)");
            F(I,2,1,7,2,1,true,0); F(I,3,0,7,1,1,true,0); F(I,3,3,7,1,1,true,0);
            N(I,1,6,11,lk(),"Client","Mazotoa ! (Sante !) ... hic !");
            F(I,5,12,8,1,1,true,0);
            return I;
        }
    }
}
