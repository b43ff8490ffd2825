/*
 * Renders one 480x270 frame into the integer pixel buffer. It clamps the camera, draws the visible
 * ground tiles and their edge details, then gathers depth-sorted sprites (props, pickups, planes,
 * vehicles, people, animals, player) into a queue that is sorted by foot y and blitted.
 * Helicopters, the flying plane, overlays, the held weapon, bullets and particles are drawn over
 * that. Lighting runs last: it darkens the finished buffer through a per-pixel light map, and
 * CloudPass and Light feed into it. The helpers that Add, Blit, Shadow and the Net/Dada/Red hooks
 * call share ox/oy, which are set at the start of RenderWorld.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace GasyCity
{
    partial class Game
    {
        public const int PLOT_W = 12;
        private const int NAME_MAX = 14;
        public const int TANK = 11;
        private const float GREN_FUSE = 1.6f;
        private const float GREN_VZ = 60f;
        private const float DROP_KEEP = 10f;
        public const int PVP_DROP_PCT = 50;
        private const int QF_DOCKER = 16;
        private const int DOU_CHEF = 60;
        public const int VOLA_MIN = 100;
        /// <summary>
        /// Car type table indexed by Car.type; the renderer reads len from it for shadow size.
        /// </summary>
        public static CarType[] CT;
        /// <summary>
        /// camX/camY is the point the view centres on; shake and drunkT add per-frame jitter and
        /// sway, and gt is the running clock behind every animation below.
        /// </summary>
        public int curW; public float px, py, panim, punchT; public int pdir, wanted; public Car pcar; public float camX, camY; float shake; float drunkT; float gt;
        List<BusStop> busStops = null; List<PointF> atms = null;
        int mState; float mX, mY; int ox, oy;
        /// <summary>
        /// cloud is a 512x512 density map built on first use by CloudPass; dlN counts how many
        /// entries of dl are live in the current frame.
        /// </summary>
        bool planeOn; float plX, plY, plAlt; int dlN; byte[] cloud; public static bool NoClouds;
        public float jetAlt; bool jetMoving; public int rideState, pasOf;
        // dl draw queue with y-sort
        void RenderWorld()
        {
                // The camera centre is clamped by half the 480x270 view so the view never shows
                // past the map edge; vw and vh are half-sizes.
                float tcx=camX,tcy=camY; float vw=240,vh=135;tcx=U.Cl(tcx,vw,World.N*16-vw);tcy=U.Cl(tcy,vh,World.N*16-vh);
                float sx=0,sy=0;
                if(shake>0){sx=(float)(rnd.NextDouble()-.5)*shake*2;sy=(float)(rnd.NextDouble()-.5)*shake*2;}
                // Drunk sway ramps in over the last 5 seconds of drunkT, for example drunkT 2.5
                // gives half strength, up to 7 px horizontally and 5 px vertically.
                if(drunkT>0){float a=Math.Min(1f,drunkT/5f);sx+=(float)Math.Sin(gt*1.7)*7*a;sy+=(float)Math.Cos(gt*1.3)*5*a;}
                // ox/oy is the world position of the screen's top-left pixel; every later
                // world-to-screen conversion subtracts it.
                ox=(int)(tcx-vw+sx);oy=(int)(tcy-vh+sy);
                // The tile range has a one-tile margin, and three extra rows below, so tall
                // sprites whose base is just off screen still get queued.
                int i0=ox/16-1,j0=oy/16-1,i1=(ox+480)/16+1,j1=(oy+270)/16+3;
                int cf=(int)(gt*2.5f);
                dlN=0;
                for(int j=j0;j<=j1;j++)for(int i=i0;i<=i1;i++)
                {
                    // v is a stable per-tile variant 0..3 from a hash, so neighbouring tiles
                    // differ without flickering between frames.
                    int x=i*16-ox,y=j*16-oy;byte t=w.At(i,j);int v=U.Hash(i,j,5)&3;
                    // Tiles outside the map read meta 0, because M is only indexed in bounds.
                    byte m=(i>=0&&j>=0&&i<World.N&&j<World.N)?w.M[i,j]:(byte)0;
                    switch(t)
                    {
                    // Water cycles through 4 frames at 2.5 fps, offset per tile by v so the cells
                    // do not animate in lockstep.
                    case 5:Blit(Art.Tile[5][(cf+v)&3],x,y);
                        // The hash seed changes four times a second, so about one tile in eight
                        // gets a short sparkle at a random spot inside it.
                        int h=U.Hash(i,j,(int)(gt*4));if((h&7)==0){int cx=x+(h>>4)%14+1,cy=y+(h>>8)%14+1;FillR(cx,cy,1,1,U.C(255,255,255));FillR(cx-1,cy,3,1,U.C(190,226,250));FillR(cx,cy,1,1,U.C(255,255,255));}
                        // A light band is drawn where the tile above is not water, with a
                        // sine-rippled line below it, and thin edges are drawn where the side
                        // neighbours are not water.
                        if(w.At(i,j-1)!=5){FillR(x,y,16,2,U.C(200,232,250));
                        for(int q=0;q<16;q++)if(Math.Sin((i*16+q)*.5+gt*3)>.3)FillR(x+q,y+2,1,1,U.C(170,215,245));}
                        if(w.At(i-1,j)!=5)FillR(x,y,1,16,U.C(170,215,245));
                        if(w.At(i+1,j)!=5)FillR(x+15,y,1,16,U.C(170,215,245));break;
                    case 9:{
                        // The building meta byte packs the art set in bits 0-2, a second index in
                        // bits 3-5, and a flag in bit 7 that picks the lower-facade variant.
                        int f=m&7,mi=(m>>3)&7;int mw=(m&128)==0?0:1;
                        // The bottom row of a building block gets the lower facade, the row above
                        // it the upper facade, and everything higher gets roof tiles with a lit
                        // top and left edge and a darkened right edge.
                        if(w.At(i,j+1)!=9)Blit(Art.FacL[f,mi,mw],x,y);
                        else if(w.At(i,j+2)!=9)Blit(Art.FacU[f,mi],x,y);
                        else{Blit(Art.Roof[f][v&1],x,y);
                            if(w.At(i,j-1)!=9)FillR(x,y,16,2,U.Sh(Art.RoofCols[f],1.3f));
                            if(w.At(i-1,j)!=9)FillR(x,y,2,16,U.Sh(Art.RoofCols[f],1.15f));
                            if(w.At(i+1,j)!=9)FillR(x+14,y,2,16,U.Sh(Art.RoofCols[f],.65f));}
                        }break;
                    // Stall art is chosen from meta: 40, 41, 43 and 44 give 1, 30 and above give
                    // 2, 20 and above give 4, and anything else gets a hashed 0..3.
                    case 10:Blit(Art.Tile[8][v],x,y);Blit(Art.Stall[m==40||m==41||m==43||m==44?1:m>=30?2:m>=20?4:U.Hash(i,j,8)&3],x,y);break;
                    // The well is queued at the tile's bottom row (j*16+15) so it sorts against
                    // people standing around it.
                    case 11:Blit(Art.Tile[0][v],x,y);Add(j*16+15,Art.Well,x-1,y-2);break;
                    case 13:case 17:case 12:case 14:case 15:case 16:case 18:
                        // Tree tiles 12-18 draw a ground tile first; type 13 uses ground 6 only
                        // when water is below or to the left, and 18 uses ground 1 when meta bit 0
                        // is set.
                        byte bg=(byte)((t==13)?6:(t==17)?1:(t==18 && (m&1)!=0)?1:0);if(t==13 && w.At(i,j+1)!=6 && w.At(i-1,j)!=6)bg=0;
                        // The sway frame is picked from a per-tile phased sine: above .5 gives
                        // frame 2, below -.5 gives frame 0, otherwise 1. The trunk base is
                        // anchored at the tile's bottom centre.
                        Blit(Art.Tile[bg][v],x,y);float bv=(float)Math.Sin(gt*1.6f+i*.9f+j*.4f);var sp=Art.TreeSway[t-12][bv>.5f?2:bv<-.5f?0:1];Add(j*16+14,sp,x+8-sp.W/2,y+17-sp.H);break;
                    // A pier overrides meta 200 on type 8, and meta 202-205 are handed to
                    // SpecialTile; either one skips the normal tile and its road edging.
                    default:if(t==8 && m == 200){ Blit(FArt.Pier,x,y); continue;} if(m>=202 && m<=205 && SpecialTile(t,m,x,y,i,j)){ continue; } Blit(Art.Tile[t][v],x,y);
                        // Type 4 gets a light line plus a darker band on each side that touches a
                        // road.
                        if(t==4){ int rc=U.C(214,208,198), yc=U.C(96,92,88);
                            if(World.IsRoad(w.At(i,j+1))){FillR(x,y+13,16,1,rc);FillR(x,y+14,16,2,yc);}
                            if(World.IsRoad(w.At(i,j-1))){FillR(x,y,16,1,yc);FillR(x,y+1,16,1,rc);}
                            if(World.IsRoad(w.At(i-1,j))){FillR(x,y,1,16,yc);FillR(x+1,y,1,16,rc);}
                            if(World.IsRoad(w.At(i+1,j))){FillR(x+14,y,1,16,rc);FillR(x+15,y,1,16,yc);} }
                        // A zebra crossing that is drawn in town replaces the lane markings.
                        if(t==2 && w.InTown(i,j) && Zebra(i,j,m,x,y))continue;
                        if(t==2){int wr=U.C(236,226,160);
                            // Lane dashes on road tiles come from meta bits 0-3. Bits 0-1 mark the
                            // bottom and top edges and are suppressed when bits 2-3 are set, and
                            // the reverse, so junction tiles carry no dashes.
                            if((m&1)!=0 && (m&12)==0)FillR(x+2,y+15,9,1,wr);
                            if((m&2)!=0 && (m&12)==0)FillR(x+2,y,9,1,wr);
                            if((m&4)!=0 && (m&3)==0)FillR(x+15,y+2,1,9,wr);
                            if((m&8)!=0 && (m&3)==0)FillR(x,y+2,1,9,wr);}break;
                    }
                }
                // cross
                Blit(Art.Cross,(int)w.cross.X-7-ox,(int)w.cross.Y-7-oy);
                // BuildRenderWorld draws on the ground after the tiles and before any shadows or
                // sprites.
                BuildRenderWorld(i0,j0,i1,j1);
                // building and stall shadows
                for(int j=j0-2;j<=j1;j++)for(int i=i0-1;i<=i1;i++)
                {
                    byte t=w.At(i,j);
                    // These shadow calls pass world coordinates, with no ox/oy subtracted.
                    // Buildings cast 6 px to the right of their right edge and 3 px below their
                    // bottom row, and the row range starts two tiles early so shadows of blocks
                    // above the view still land.
                    if(t==9){if(w.At(i+1,j)!=9)DarkRect(i*16+16,j*16+(w.At(i,j-1)!=9?6:0),6,16);
                        if(w.At(i,j+1)!=9)DarkRect(i*16+2,j*16+16,14+(w.At(i+1,j)!=9?6:0),3);}
                    else if(t==10)DarkRect(i*16+2,j*16+15,14,2);
                }
                DrawSigns();
                AirportDecals();
                EconSigns();
                // tree shadows
                for(int j=j0;j<=j1;j++)for(int i=i0;i<=i1;i++){byte t=w.At(i,j);if(World.IsTree(t))Shadow(i*16+9,j*16+15,t==13?7:11,4);}
                // streetlamps
                foreach(PointF lp in w.lamps)
                {
                    // Lamps are culled with a looser margin downward, since the sprite rises 24 px
                    // above its base point.
                    if(lp.X<ox-20||lp.X>ox+480+20||lp.Y<oy-10||lp.Y>oy+270+40)continue;
                    Shadow(lp.X,lp.Y,4,2);Add(lp.Y,Art.Lamp,(int)lp.X-3-ox,(int)lp.Y-24-oy);
                }
                // pickups
                foreach(Pickup p in picks)
                {
                    // Pickups of type 10 are only drawn within 170 px of the player. Other weapon
                    // pickups get a pulsing ring and a bobbing icon, and type 0 or below is drawn
                    // as money.
                    if(p.x<ox-30||p.x>ox+480+30||p.y<oy-30||p.y>oy+270+30)continue;
                    if(p.wt == 10)
                    {
                        if(U.Dist(p.x,p.y,px,py)>170)continue;
                        var f=EArt.Chest;Shadow(p.x,p.y+2,8,3);
                        Blit(f,(int)p.x-f.W/2-ox,(int)p.y-f.H+4-oy);
                        // The glint shows only when (gt*5 + x) falls on a multiple of 7, giving an
                        // occasional flicker that differs per chest.
                        if((int)(gt*5+p.x)%7==0)FillR((int)p.x-4+(int)(gt*13)%9-ox,(int)p.y-10-oy,2,2,U.C(255,250,200));
                        continue;
                    }
                    if(p.wt>0)
                    {
                        var g=Art.Weapon[p.wt];
                        Ring(p.x,p.y+2,9+(float)Math.Sin(gt*4)*1.5f,U.C(255,220,60));
                        Shadow(p.x,p.y+2,7,2);Blit(g,(int)p.x-g.W/2-ox,(int)(p.y-8-g.H/2+Math.Sin(gt*4+p.x)*2)-oy);
                    }
                    else {Shadow(p.x,p.y+2,5,2);Blit(Art.Money,(int)p.x-5-ox,(int)(p.y-6+Math.Sin(gt*5+p.x)*2)-oy);}
                }
                DrawNetDrops();
                // mission marker
                {if(mState>0){float a=12+(float)Math.Sin(gt*6)*2;Ring(mX,mY,a,U.C(255,220,40));Ring(mX,mY,a-2,U.C(255,240,140));
                    int my2=(int)(mY-34+Math.Sin(gt*5)*3)-oy,cx=(int)mX-ox;
                    for(int i=0;i<6;i++)FillR(cx-5+i,my2+i,11-i*2,1,U.C(255,220,40));
                    FillR(cx-2,my2-6,5,6,U.C(255,220,40));}}
                EconDrawables();
                // ATM and bus stop lists are built lazily on the first frame that needs them.
                if(atms==null)BuildAtms();if(busStops==null)BuildBusStops();ExtraDrawables();
                StadiumDrawables();
                // parked planes
                foreach(PointF pl in w.planes)
                {
                    if(pl.X<ox-60||pl.X>ox+480+60||pl.Y<oy-60||pl.Y>oy+270+60)continue;
                    Shadow(pl.X+3,pl.Y+4,8,28);Shadow(pl.X+3,pl.Y-2,26,6);
                    // Parked planes sort at y+26, near the bottom of their sprite, so people in
                    // front of the nose still draw over them.
                    Add(pl.Y+26,Art.PlaneS,(int)pl.X-Art.PlaneS.W/2-ox,(int)pl.Y-Art.PlaneS.H/2-oy);
                }
                // The list is refilled every frame; stale entries would draw helicopters that have
                // left the view.
                helis.Clear();
                // vehicles top-down sprites 64 angles
                foreach(Car c in cars)
                {
                    if(c.x<ox-60||c.x>ox+480+60||c.y<oy-60||c.y>oy+270+90)continue;
                    if(c.type==5)
                    {
                        // heli: shadow shrinks with altitude, drawn after the sorted queue (helis list)
                        float al=1-Math.Min(.4f,c.alt/80);Shadow(c.x+1,c.y+3,14*al,6*al);
                        // The landing ring under the player's helicopter is red when the ground
                        // below is solid and green otherwise.
                        if(c==pcar && c.alt>4)Ring(c.x,c.y+3,16,w.SolidPx(c.x,c.y)?U.C(230,60,60):U.C(90,230,110));
                        helis.Add(c);continue;
                    }
                    CarType ct=CT[c.type];
                    // Type 4 gets a fixed small shadow, type 6 none, and other types one sized
                    // from their length.
                    if(c.type==4)Shadow(c.x+1,c.y+4,9,4);else if(c.type!=6)Shadow(c.x+2,c.y+4,ct.len*.55f,ct.len*.4f);
                    // The heading is mapped to one of 64 rotated sprites. The double modulo keeps
                    // negative angles in range: ang -π/2 gives -16 and then 48, and ang 2π wraps
                    // 64 to 0.
                    int ai=(((int)Math.Round(c.ang/(Math.PI*2)*64))%64+64)%64;
                    int v=c.variant;
                    // && binds before ||, so type 3 alternates variants 0/1 at 7 Hz when driven by
                    // driver 3 while wanted, or whenever it is the player's car. Otherwise it
                    // stays on 0.
                    if(c.type==3)v=(c.driver==3&&wanted>0||c==pcar)?((int)(gt*7)&1):0;
                    var bm=(c.type==4 && c.driver!=0 && !c.wreck)?Art.MotoRider[c.driver==2?0:1][v][ai]:Art.Car[c.type][v][ai];
                    // Type 6 bobs ±1.5 px on a sine phased by x, and its rider sprite uses the
                    // same offset so they move together.
                    int by=c.type==6?(int)(Math.Sin(gt*2.2+c.x*.05)*1.5):0;
                    // Wrecks are queued with shade .3, which darkens them.
                    Add(c.y+4,bm,(int)c.x-bm.W/2-ox,(int)c.y-bm.H/2+by-oy,false,c.wreck?.3f:1);
                    // When driver is 2, a person sprite sits 8 px behind the centre along the
                    // heading and sorts 1 px after the hull so it draws on top.
                    if(c.type==6 && c.driver==2){float pcx=c.x-(float)Math.Cos(c.ang)*8,pcy=c.y-(float)Math.Sin(c.ang)*8;var ph=Art.Person[0][0][0];Add(c.y+5,ph,(int)pcx-ph.W/2-ox,(int)pcy-ph.H+6+by-oy);}
                }
                foreach(Ped p in peds)
                {
                    if(p.x<ox-30||p.x>ox+480+30||p.y<oy-10||p.y>oy+270+40)continue;
                    bool fl=false;
                    if(p.kind == 1)
                    {
                        // Animals face left by flipping the right-facing sprite (dir 3), and the
                        // walk frame toggles on the integer part of animT.
                        var bm=Art.Zebu[p.variant][(p.animT>0)?((int)p.animT&1):0];fl=p.dir==3;Shadow(p.x,p.y,10,3);
                        Add(p.y,bm,(int)p.x-bm.W/2-ox,(int)(p.y)-bm.H+2-oy,fl);continue;
                    }
                    if(p.kind == 2)
                    {
                        var bm=Art.Lemur[(p.animT>0)?((int)p.animT&1):0];fl=p.dir==3;Shadow(p.x,p.y,6,2);
                        Add(p.y,bm,(int)p.x-bm.W/2-ox,(int)(p.y)-bm.H+2-oy,fl);continue;
                    }
                    if(p.kind >= 5 && p.kind <= 7){var bm=FArt.Animal(p.kind,p.variant,(p.animT>0)?((int)p.animT&1):0);fl=p.dir==3;Shadow(p.x,p.y,p.kind==7?8:5,2);
                        Add(p.y,bm,(int)p.x-bm.W/2-ox,(int)(p.y)-bm.H+2-oy,fl);continue;}
                    // State 3 draws the lying sprite for the ped's look instead of a walk frame.
                    if(p.state==3){var bm=Art.Lying[p.look];Shadow(p.x,p.y,10,3);Add(p.y,bm,(int)p.x-bm.W/2-ox,(int)(p.y)-bm.H+3-oy);continue;}
                    // Walk frames cycle 1, 2, 3, 0 from animT, and standing uses 0. dir 3 reuses
                    // the dir-2 sprites mirrored.
                    int fr=(p.animT>0)?((int)p.animT+1)&3:0;int v=p.dir==3?2:p.dir;fl=p.dir==3;
                    // The sprite set is picked in order: purpose 10 gives a team sprite by variant
                    // parity, purpose 14 a soldier, job 16 a worker, and anything else a person by
                    // look.
                    var b2=p.purpose == 10?Art.Team[p.variant&1][v][fr]:(p.purpose == 14?Art.Soldier[v][fr]:(p.job == 16?Art.Worker[v][fr]:Art.Person[p.look][v][fr]));Shadow(p.x,p.y,6,2);
                        Add(p.y,b2,(int)p.x-b2.W/2-ox,(int)(p.y)-b2.H+2-oy,fl);
                }
                // player
                if(pcar==null && !title && rideState!=2 && pasOf==0)
                {
                    // Frame 1 is held while punchT is above .12.
                    int fr=panim>0?((int)panim+1)&3:0;if(punchT>.12f)fr=1;
                    int v=pdir==3?2:pdir;bool fl=pdir==3;
                    var b2=Art.Person[0][v][fr];
                    // jetpack: shadow shrinks with altitude, sprite rises and sorts 40px lower so cars draw under you
                    float al=jetAlt>1?(jetAlt+JetBob(px)):0;
                    // The shadow shrinks with altitude down to a 3 px floor; for example al 25
                    // gives 6 - 3 = 3.
                    Shadow(px,py,al>1?Math.Max(3,6-al*.12f):6,2);
                    if(al>1)
                    {
                        b2=Art.Person[0][v][0];
                        DrawJetpack(px,py,al,pdir,jetMoving,py+40);
                    }
                    Add(py+(al>1?40:0),b2,(int)px-b2.W/2-ox,(int)(py-al)-b2.H+2-oy,pdir==3);
                }
                NetDrawables();
                DadaDrawables();
                RedDrawables();
                // blit draw queue y-sorted
                var ds=dl.GetRange(0,dlN);
                ds.Sort((a,b)=>a.y.CompareTo(b.y));
                foreach(DI d in ds)Blit(d.s,d.x,d.yy,d.flip,d.shade);
                // helicopters after sort top of everything on ground
                foreach(Car c in helis)DrawHeli(c);
                // flying plane and its shadow
                if(planeOn && plX>ox-100 && plX<ox+480+100 && plY-plAlt<oy+270+60 && plY>oy-60)
                {
                    // The shadow sits below and to the right of the plane by .6 and .8 of its
                    // altitude, and the sprite is lifted by plAlt.
                    float s=plX+plAlt*.6f,t=plY+plAlt*.8f;
                    Shadow(s,t,30,5);Shadow(s-2,t,7,24);
                    Blit(Art.PlaneE,(int)plX-Art.PlaneE.W/2-ox,(int)(plY-plAlt)-Art.PlaneE.H/2-oy);
                }
                DrawBirds();
                NetOverlay();
                DadaOverlay();
                RedOverlay();
                // fist / held weapon, bullets and particles on top
                if(pcar==null && !title && jetAlt<=1){
                    int cdx=pdir==2?-1:(pdir==3?1:0),cdy=pdir==0?1:(pdir==1?-1:0);
                    if(curW==0 && punchT>.15f)FillR((int)(px+cdx*9)-2-ox,(int)(py-9+cdy*6)-2-oy,4,4,U.C(118,78,52));
                    else if(curW>0 && pdir!=1)
                    {
                        // Weapons 2 and up point along paim while punchT is active, otherwise
                        // along the facing direction. Vertical steps are scaled by .8 for the
                        // top-down view.
                        float an=curW>=2 && punchT>0?paim:(float)Math.Atan2(cdy,(double)cdx);float dx=(float)Math.Cos(an),dy=(float)Math.Sin(an);
                        float gx=px+cdx*4+(pdir==0?4:0),gy=py-8;int len=curW==1?7:(curW==2?5:(curW==5?12:(curW==6?6:(curW==7?13:(curW==8?10:(curW==9?3:9))))));
                        int col=curW==1?U.C(220,226,235):(curW==5?U.C(84,96,52):(curW==7?U.C(90,70,50):(curW==8?U.C(170,60,40):(curW==9?U.C(70,90,48):U.C(36,36,42)))));
                        for(int i=0;i<len;i++){int a=(int)(gx+dx*i)-ox,b=(int)(gy+dy*i*.8f)-oy;if(a<0||b<0||a>=480||b>=270)continue;
                            // Every weapon except 1 gets a dark row under its line.
                            buf[b*480+a]=col;if(b+1<270 && curW!=1)buf[(b+1)*480+a]=U.C(20,20,24);}
                    }
                }
                foreach(Bullet b in bullets)
                {
                    if(b.grenade){DrawGrenade(b);continue;}
                    float sp=(float)Math.Sqrt(b.vx*b.vx+b.vy*b.vy);
                    // Rockets paint 10 samples from 2 px ahead to 7 px behind along the flight
                    // direction: a red tip, a body, then a flame tail. The bounds leave a
                    // one-pixel border because a second row is also written.
                    if(b.rocket){ for(int i=-2;i<8;i++){int a=(int)(b.x-b.vx/sp*i)-ox,bb=(int)(b.y-b.vy/sp*i)-oy;if(a<1||bb<1||a>=479||bb>=269)continue;
                        int pc=i<0?U.C(220,50,40):(i<6?U.C(90,104,60):U.C(255,200,60));buf[bb*480+a]=pc;buf[(bb+1)*480+a]=i<6?U.C(50,58,34):U.C(255,120,30);}continue;}
                    // Fire blobs grow as life runs out: life .22 gives 2 px and life 0 gives about
                    // 6 px, and they turn orange below .12.
                    if(b.fire){int s=2+(int)((.22f-b.life)*22);FillR((int)b.x-s/2-ox,(int)b.y-s/2-oy,s,s,b.life>.12f?U.C(255,220,90):U.C(255,120,30));continue;}
                    for(int i=0;i<5;i++){int a=(int)(b.x-b.vx/sp*i)-ox,bb=(int)(b.y-b.vy/sp*i)-oy;if(a<0||bb<0||a>=480||bb>=270)continue;
                        buf[bb*480+a]=i<2?U.C(255,250,200):U.C(255,190,70);}
                }
                // Particles shrink linearly to half their size as life falls to zero, but never
                // below 1 px.
                foreach(Part s in parts){int sz=Math.Max(1,(int)(s.size*(.5f+.5f*s.life/s.max)));FillR((int)s.x-ox,(int)s.y-oy,sz,sz,s.col);}
                Lighting();
        }
        /// <summary>
        /// time counts in minutes, so Hour returns fractional hours; 1110 gives 18.5.
        /// </summary>
        public float Hour(){return time/60f;}
        void Lighting()
        {
            float h=Hour();
            // Ambient light is 255 from 6.5 to 17.5, falls to 85 by 20, stays at 85 overnight, and
            // climbs back from 5 to 6.5. For example, 18.75 gives 255 - .5*170 = 170.
            float amb= h>=6.5f&&h<17.5f?255: h>=17.5f&&h<20?255-(h-17.5f)/2.5f*170: h>=5&&h<6.5f?85+(h-5)/1.5f*170: 85;
            // Clouds are drawn before the early return, so they appear in full daylight too.
            CloudPass(amb);
            // warm sunrise/sunset glow
            float warm=0;if(h>=16.5f && h<19.5f)warm=(float)Math.Sin((h-16.5f)/3*Math.PI);if(h>=5 && h<7)warm=(float)Math.Sin((h-5)/2*Math.PI)*.6f;
            // Between 7 and 16.5 no tint or darkening is needed, so the whole light pass is
            // skipped.
            if(amb>=254 && warm<=0)return;
            byte a0=(byte)amb;for(int i=0;i<lm.Length;i++)lm[i]=a0;
            // Point lights are only added once ambient drops below 230.
            if(amb<230)
            {
                foreach(PointF lp in w.lamps){Light(lp.X,lp.Y-20,46);}
                if(pcar!=null || !title)Light(px,py-8,40);
                foreach(Car c in cars)
                {
                    if(c.wreck)Light(c.x,c.y,40);
                    else if(c.driver != 0)Light(c.x+(float)Math.Cos(c.ang)*34,c.y+(float)Math.Sin(c.ang)*34,30);
                }
                // About one in four bottom-facade building tiles on screen gets a lit window.
                for(int j=oy/16-1;j<=(oy+270)/16+1;j++)for(int i=ox/16-1;i<=(ox+480)/16+1;i++)
                    if(w.At(i,j)==9 && w.At(i,j+1)!=9 && (U.Hash(i,j,4)&3)==0)Light(i*16+8,j*16+12,20);
            }
            float wr=1-warm*.18f,wg=1-warm*.38f;
            // Red is scaled by the light level alone, green by light times (1 - .18*warm) and blue
            // by light times (1 - .38*warm); at warm 1 green keeps 82% and blue 62%.
            for(int i=0;i<buf.Length;i++){int c=buf[i];int m=lm[i];int r=((c>>16)&255)*m>>8, g=(int)((((c>>8)&255)*m>>8)*wr), b=(int)(((c&255)*m>>8)*wg);
                // Dim pixels get a blue lift of (200-m)/6; at night light 85 this adds about 19.
                if(m<200)b+=(200-m)/6;if(b>255)b=255;
                buf[i]=unchecked((int)0xff000000)|(r<<16)|(g<<8)|b;}
        }
        void CloudPass(float amb)
        {
            if(NoClouds)return;
            if(cloud==null)
            {
                // The map is built once: two noise octaves are blended, and only values above .56
                // become cloud, scaled to a density of at most 62.
                cloud=new byte[512*512];
                for(int j=0;j<512;j++)for(int i=0;i<512;i++)
                {
                    float v=U.Noise(i*.018f,j*.018f,41)*.65f+U.Noise(i*.06f,j*.06f,42)*.35f;
                    cloud[j*512+i]=v>.56f?(byte)Math.Min(62,(v-.56f)*520):(byte)0;
                }
            }
            // Clouds are skipped when ambient is below half, so they fade out at night.
            float f=amb/255f;if(f<.5f)return;
            int ox2=(int)(gt*6),oy2=(int)(gt*2.5f);
            for(int y=0;y<270;y++)
            {
                // Clouds are sampled at half resolution, so one cell covers 2x2 pixels, and drift
                // at 6 and 2.5 cells per second. + binds before &, so the &511 wraps the whole sum
                // into the 512 map.
                int cyy=((y+oy)>>1)+oy2&511;int crow=cyy*512,row=y*480;
                for(int x=0;x<480;x++)
                {
                    int c=cloud[crow+(((x+this.ox)>>1)+ox2&511)];
                    if(c==0)continue;
                    // Density is scaled by the daylight factor, so the darkest cloud removes about
                    // 24% of a pixel's brightness.
                    int a=255-(int)(c*f);int px=buf[row+x];
                    buf[row+x]=unchecked((int)0xff000000)|((px>>16)&255)*a>>8<<16|((px>>8)&255)*a>>8<<8|(px&255)*a>>8;
                }
            }
        }
        void Light(float wx,float wy,int R)
        {
            // Lights whose whole square lies off screen are skipped, and the loops clip to the
            // buffer.
            int sx=(int)wx-ox,sy=(int)wy-oy;if(sx<-R||sy<-R||sx>480+R||sy>270+R)return;
            for(int y=Math.Max(0,sy-R);y<Math.Min(270,sy+R);y++)for(int x=Math.Max(0,sx-R);x<Math.Min(480,sx+R);x++)
            {
                int dx=x-sx,dy=y-sy;int d=dx*dx+dy*dy;if(d>=R*R)continue;
                // Light adds a linear falloff peaking at 220 and caps at 255, so overlapping lamps
                // brighten but never wrap; for example, with R 46 a pixel 23 px away gains 110.
                float f=1-(float)Math.Sqrt(d)/R;int v=lm[y*480+x]+(int)(f*220);lm[y*480+x]=(byte)Math.Min(255,v);
            }
        }
    }
}
