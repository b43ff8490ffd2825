/*
 * Draws and drives the in-building interface and the bag screen. HUDInside draws the room name,
 * then either the work screen or the prompt, the front dialogue line and the shop list from
 * DrawShop. ShopInput moves shopSel and runs purchases against money, rebuilding the list through
 * shopBuilder. AddItem and UseItem keep the inv counts within slot and stack limits.
 * InventoryInput and InventoryScreen share invTab and invSel: input clamps the selection that the
 * drawing code then reads, and tap zones set hit flags that input consumes like keys.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
namespace GasyCity {
internal partial class Game {
/// <summary>
/// Opens the bag on the given tab with the second entry selected; on the item tab InventoryInput
/// clamps this when fewer items are held.
/// </summary>
public void TestInv(int tab) { invOpen = true; invTab = tab; invSel = 1; }
void HUDInside(Graphics g, float s, int dx,int dy,int dw,int dh){
 Interior it=inside; string nm=it.name??it.b.name;
 Txt(g,nm,fM,Color.FromArgb(255,236,170),dx+dw/2,dy+5*s,1);
 // The work screen replaces everything else, so the return skips dialogue and shop drawing.
 if(working){WorkScreen(g,s,dx,dy,dw,dh);return;}
 // The prompt shows only when neither dialogue nor shop is open, so the texts never overlap.
 if(dlg.Count==0 && shop==null && iPrompt!="") Txt(g,iPrompt,fM,Color.FromArgb(255,250,220),dx+dw/2,dy+dh-18*s,1);
 if(dlg.Count>0){
  // The box spans the width less 40*s margins and sits 8*s above the bottom; with s=2 and dw=800,
  // bw is 640 and bh is 88.
  float bw=dw-80*s, bx=dx+40*s, bh=44*s, by0=dy+dh-bh-8*s;
  using(var bb=new SolidBrush(Color.FromArgb(250,250,248,240))) g.FillRectangle(bb,bx,by0,bw,bh);
  using(var bp=new Pen(Color.FromArgb(40,40,50),Math.Max(2,2*s))) g.DrawRectangle(bp,bx,by0,bw,bh);
  using(var bp=new Pen(Color.FromArgb(120,140,180),Math.Max(1,s))) g.DrawRectangle(bp,bx+3*s,by0+3*s,bw-6*s,bh-6*s);
  // Only the front of the dlg queue is shown; Peek leaves it queued.
  using(var bb=new SolidBrush(Color.FromArgb(30,30,36))) g.DrawString(dlg.Peek(),fM,bb,new RectangleF(bx+8*s,by0+7*s,bw-16*s,bh-12*s));
  // (int)(gt*3)&1 flips every third of a gt unit, so the arrow blinks: gt=0.7 gives 2 (shown),
  // gt=0.5 gives 1 (hidden).
  if(((int)(gt*3)&1)==0){float cx=bx+bw-12*s,cy=by0+bh-10*s; using(var bb=new SolidBrush(Color.FromArgb(200,40,40))) g.FillPolygon(bb,new PointF[]{new PointF(cx,cy),new PointF(cx+6*s,cy),new PointF(cx+3*s,cy+4*s)});}
 }
 // The shop is drawn last so it lies over the dialogue box.
 if(shop!=null) DrawShop(g,s,dx,dy,dw,dh);
}
void ShopInput(){
 // Adding Count-1 before the modulo keeps the wrap non-negative: shopSel 0 with 5 rows becomes 4.
 if(Hit(38)||Hit(87)||Hit(90))shopSel=(shopSel+shop.Count-1)%shop.Count;
 if(Hit(40)||Hit(83))shopSel=(shopSel+1)%shop.Count;
 // Closing returns before any purchase is read in the same frame.
 if(Hit(27)||Hit(8)){shop=null;return;}
 if(Hit(69)||Hit(13)||Hit(32)){var it=shop[shopSel];
  // A row without an action works as a close entry.
  if(it.act==null){shop=null;return;}
  if(it.price>money)Say("Tsy ampy ny vola ! (Pas assez d'argent)",Color.Salmon);
  else if(it.act()) money-=it.price;
  // The list is rebuilt so names and prices reflect the purchase, and shopSel is clamped if it
  // shrank; if the action closed the shop, nothing is rebuilt.
  if(shop!=null&&shopBuilder!=null){shop=shopBuilder();if(shopSel>=shop.Count)shopSel=shop.Count-1;}
 }
}
void DrawShop(Graphics g, float s, int dx,int dy,int dw,int dh){
 // Titles starting with Grossiste or Station get a wider minimum panel.
 bool dist=shopTitle.StartsWith("Grossiste")||shopTitle.StartsWith("Station");
 // mx estimates the widest row in characters, adding 12 for priced rows and 4 for an icon.
 int mx=0;foreach(var it in shop)mx=Math.Max(mx,it.name.Length+(it.price>0?12:0)+(it.icon>=0?4:0));
 // Width is mx*4.6+24 capped at 300 and floored at 200, or 270 for those titles, then scaled:
 // mx=40 gives 208, or 270.
 float bw2=Math.Max(dist?270:200,Math.Min(300,mx*4.6f+24))*s;
 // Lists over 14 rows use a smaller font; visible rows fill the height less two header rows, never
 // below 5.
 float fsz=(shop.Count>14?11.5f:13)*s, step=fsz, rows=Math.Max(5,(int)((dh-52*s)/step)-2);
 // The window centres on shopSel and is clamped to the list: 30 rows, vis 10, shopSel 25 gives
 // first 20, showing 20 to 29.
 int vis=Math.Min(shop.Count,(int)rows), first=shop.Count>vis?Math.Max(0,Math.Min(shop.Count-vis,shopSel-vis/2)):0;
 // The two extra rows hold the title and the wallet line.
 float bh=(vis+2)*step+10*s, bx2=dx+dw-bw2-14*s, by2=dy+20*s;
 using(var bb=new SolidBrush(Color.FromArgb(250,250,248,240))) g.FillRectangle(bb,bx2,by2,bw2,bh);
 using(var bp=new Pen(Color.FromArgb(40,40,50),Math.Max(2,2*s))) g.DrawRectangle(bp,bx2,by2,bw2,bh);
 using(var bb=new SolidBrush(Color.FromArgb(200,20,40))) g.DrawString(shopTitle,fM,bb,bx2+8*s,by2+4*s);
 // The bank balance appears only in kind 4 interiors or in shops titled Distrib.
 bool hasBank=(inside!=null&&inside.kind==4)||shopTitle.StartsWith("Distrib");
 string wallet="Sur toi : "+Fmt(money)+" Ar"+(hasBank?"   |   Banque : "+Fmt(bankMoney)+" Ar":"");
 using(var bb=new SolidBrush(Color.FromArgb(70,70,80))) g.DrawString(wallet,fS,bb,bx2+8*s,by2+4*s+step);
 for(int t=first;t<first+vis;t++){
  float ty=by2+6*s+(t-first+2)*step;var it=shop[t];
  TapRow(bx2,ty-1*s,bw2,step,t,()=>shopSel,v=>shopSel=v,13);
  // && binds tighter than ||, so rows starting with "Prix :" are shaded whatever their action or
  // price.
  if(it.act!=null&&it.price==0&&it.name.StartsWith("Ta cargaison")||it.name.StartsWith("Prix :"))using(var bb=new SolidBrush(Color.FromArgb(225,235,225)))g.FillRectangle(bb,bx2+4*s,ty-1*s,bw2-8*s,step);
  if(t==shopSel){using(var bb2=new SolidBrush(Color.FromArgb(255,236,160)))g.FillRectangle(bb2,bx2+4*s,ty-1*s,bw2-8*s,step);
   using(var bb3=new SolidBrush(Color.FromArgb(200,40,40)))g.FillPolygon(bb3,new PointF[]{new PointF(bx2+6*s,ty+2*s),new PointF(bx2+6*s,ty+9*s),new PointF(bx2+11*s,ty+5.5f*s)});}
  // Rows starting with "!!" are red, rows above the cash in hand are grey, the rest dark.
  Color cc=it.name.StartsWith("!!")?Color.FromArgb(200,20,30):it.price>money?Color.FromArgb(150,150,150):Color.FromArgb(30,30,36);
  float lx=bx2+14*s;
  // Icons are drawn only for ids 0 to 20, the same range as the inv slots.
  if(it.icon>=0 && it.icon<21){float isz=step-1*s;g.DrawImage(IT.Icon(it.icon),lx,ty-0.5f*s,isz,isz);lx+=isz+3*s;}
  using(var bb=new SolidBrush(cc))g.DrawString(it.name,fS,bb,lx,ty);
  // The price is measured so it ends 8*s from the right edge.
  if(it.price>0){string pr=Fmt(it.price)+" Ar";var sz=g.MeasureString(pr,fS);using(var bb=new SolidBrush(cc))g.DrawString(pr,fS,bb,bx2+bw2-8*s-sz.Width,ty);}
 }
 // These hints count the rows hidden above and below the scroll window.
 if(first>0)using(var bb=new SolidBrush(Color.FromArgb(200,40,40)))g.DrawString("^ "+first+" de plus",fS,bb,bx2+bw2-70*s,by2+4*s+step);
 if(first+vis<shop.Count)using(var bb=new SolidBrush(Color.FromArgb(200,40,40)))g.DrawString("v "+(shop.Count-first-vis)+" de plus",fS,bb,bx2+bw2-70*s,by2+bh-step+1*s);
 CloseBtn(g,bx2+bw2,by2,s,27);
 Txt(g,"Toucher : choisir, toucher encore : valider   (Haut/Bas + E aussi)   X : fermer",fS,Color.Silver,dx+dw/2,dy+dh-12*s,1);
}
/// <summary>
/// mangoes reads and writes inv slot 0 directly.
/// </summary>
public int mangoes { get{return inv[0];} set{inv[0]=value;} }
/// <summary>
/// Counts distinct item kinds held, not the total quantity.
/// </summary>
int SlotsUsed(){int n=0;for(int i=0;i<21;i++)if(inv[i]>0)n++;return n;}
public bool AddItem(int id,int n){
 // The 16-slot limit applies only to a new kind; adding to a held kind skips it.
 if(inv[id]==0 && SlotsUsed()>=16){Say("Ton sac est plein !",Color.Salmon);return false;}
 // Each kind caps at 20 and nothing is added partially: holding 18, adding 3 is refused.
 if(inv[id]+n>20){Say("Tu ne peux pas porter plus de "+20+" x "+IT.Name[id]+".",Color.Salmon);return false;}
 inv[id]+=n;Say("+"+n+" "+IT.Name[id]+"  (I : sac)",Color.Gold);return true;
}
/// <summary>
/// Order of handling: phone, then UsePotion, then the fuel can, then food and drink.
/// </summary>
void UseItem(int id){
 if(inv[id]<=0)return;
 // The phone opens without being used up.
 if(id==16){invOpen=false;OpenPhone();return;}
 if(UsePotion(id)) return;
 // The driven car pcar comes first, else the first car within 30 units that is not wrecked and has
 // driver 0.
 if(id==10){Car fc=pcar;if(fc==null)foreach(var c in cars)if(!c.wreck&&c.driver==0&&U.Dist(c.x,c.y,px,py)<30){fc=c;break;}
  if(fc==null){Say("Il faut etre dans un vehicule (ou juste a cote) pour verser l'essence.",Color.Salmon);return;}
  // Adds 35 fuel capped at 100, so 80 becomes 100, and rearms the low fuel warning.
  inv[id]--;fc.fuel=Math.Min(100,fc.fuel+35);lowFuelWarned=false;Say("Glou glou... +35 d'essence ("+(int)fc.fuel+"%)",Color.LightGreen);return;}
 // The fullness check is skipped for healing items while health is below 100; if TooFull returns
 // true, nothing is consumed.
 if(IT.Hea[id]<=0||health>=100){if(TooFull(IT.Hun[id],IT.Thi[id]))return;} // +Vie always usable
 inv[id]--;
 // Each stat is capped at 100.
 hunger=Math.Min(100,hunger+IT.Hun[id]);thirst=Math.Min(100,thirst+IT.Thi[id]);health=Math.Min(100,health+IT.Hea[id]);
 Say(id==6?"Tu te soignes : +40 vie.":id==9?"Glou glou... la THB monte a la tete !":(id==1||id==3||id==5)?"Ca desaltere !":"Miam ! "+IT.Name[id]+".",Color.LightGreen);
 // The 25 here matches the 25 s intoxication shown in the item details.
 if(id==9)drunkT=25;
}
/// <summary>
/// Ids come in ascending order, and TabItems places grid cells in this same order.
/// </summary>
List<int> InvList(){var l=new List<int>();for(int i=0;i<21;i++)if(inv[i]>0)l.Add(i);return l;}
List<int> WeaponList(){var l=new List<int>();for(int i=0;i<10;i++)if(hasW[i])l.Add(i);return l;}
void InventoryInput(){
 if(Hit(73)||Hit(27)||Hit(8)){invOpen=false;return;}
 // Tab cycles the four tabs; every tab change resets the selection.
 if(Hit(9)){invTab=(invTab+1)%4;invSel=0;}
 if(Hit(49)){invTab=0;invSel=0;} if(Hit(50)){invTab=1;invSel=0;} if(Hit(51)){invTab=2;invSel=0;} if(Hit(52)){invTab=3;invSel=0;}
 if(invTab==0){
  var list=InvList();int n=list.Count; if(n==0)return;
  // Left and right step one cell with wrap; up and down move four, one grid row, clamped without
  // wrap.
  if(Hit(37)||Hit(65)||Hit(81))invSel=(invSel+n-1)%n; if(Hit(39)||Hit(68))invSel=(invSel+1)%n;
  if(Hit(38)||Hit(87)||Hit(90))invSel=Math.Max(0,invSel-4); if(Hit(40)||Hit(83))invSel=Math.Min(n-1,invSel+4);
  if(invSel>=n)invSel=n-1;
  int id=list[invSel];
  if(Hit(69)||Hit(13)||Hit(32))UseItem(id);
  // The phone cannot be dropped; any other item drops one unit per press.
  if((Hit(88)||Hit(46))&&id==16)Say("Tu gardes ton telephone, il peut toujours servir !",Color.Silver);else if(Hit(88)||Hit(46)){inv[id]--;Say("Tu jettes : "+IT.Name[id],Color.Silver);}
  // Using or dropping the last unit of a kind shortens the list, so the selection is clamped
  // again.
  var l2=InvList();if(invSel>=l2.Count)invSel=Math.Max(0,l2.Count-1);
 }else if(invTab==1){
  var wl=WeaponList();int n=wl.Count;
  // Every direction key steps through the weapon list with wrap.
  if(Hit(38)||Hit(87)||Hit(90)||Hit(37)||Hit(65)||Hit(81))invSel=(invSel+n-1)%n;
  if(Hit(40)||Hit(83)||Hit(39)||Hit(68))invSel=(invSel+1)%n; if(invSel>=n)invSel=0;
  if(Hit(69)||Hit(13)||Hit(32)){curW=wl[invSel];Say("Arme equipee : "+WN[curW],Color.Gold);}
 }
}
void Panel(Graphics g,float x,float y,float w2,float h2,float s){
 using(var b=new SolidBrush(Color.FromArgb(246,250,248,238)))g.FillRectangle(b,x,y,w2,h2);
 using(var p=new Pen(Color.FromArgb(40,40,50),Math.Max(2,2*s)))g.DrawRectangle(p,x,y,w2,h2);
 using(var p=new Pen(Color.FromArgb(120,140,180),Math.Max(1,s)))g.DrawRectangle(p,x+3*s,y+3*s,w2-6*s,h2-6*s);
}
void DText(Graphics g,string t,Font f,Color c,float x,float y){using(var b=new SolidBrush(c))g.DrawString(t,f,b,x,y);}
/// <summary>
/// The fill is v/100 clamped to 0..1, so v=50 fills half and v=130 fills all.
/// </summary>
void SmallBar(Graphics g,float x,float y,float w2,float h2,float v,Color c){
 using(var b=new SolidBrush(Color.FromArgb(60,60,66)))g.FillRectangle(b,x,y,w2,h2);
 using(var b=new SolidBrush(c))g.FillRectangle(b,x,y,w2*U.Cl(v/100,0,1),h2);
}
void InventoryScreen(Graphics g,float s,int dx,int dy,int dw,int dh){
 // A translucent black layer dims the game behind the bag.
 using(var b=new SolidBrush(Color.FromArgb(150,0,0,0)))g.FillRectangle(b,dx,dy,dw,dh);
 float w=440*s, h=220*s, px=dx+(dw-w)/2, py=dy+(dh-h)/2;
 Panel(g,px,py,w,h,s);
 string[] tabs={"1  OBJETS","2  ARMES","3  STATUT","4  ECONOMIE"};
 // Tabs sit 14*s above the panel top, outside the frame.
 float tw=82*s, th=py-14*s;
 // ti copies i because the lambda would otherwise capture the single loop variable and see its
 // final value.
 for(int i=0;i<4;i++){float ttx=px+10*s+i*(tw+6*s);bool on=i==invTab;int ti=i;
  /* tab tap zone + visual */
  TapZone(ttx,th-4*s,tw,20*s,()=>{invTab=ti;invSel=0;});
  using(var b=new SolidBrush(on?Color.FromArgb(200,30,40):Color.FromArgb(90,90,100)))g.FillRectangle(b,ttx,th,tw,16*s);
  using(var p=new Pen(Color.FromArgb(40,40,50),Math.Max(1,s)))g.DrawRectangle(p,ttx,th,tw,16*s);
  var sz=g.MeasureString(tabs[i],fM);DText(g,tabs[i],fM,Color.White,ttx+(tw-sz.Width)/2,th+2*s);}
 // Nearest neighbour keeps scaled icons sharp; the previous mode is restored afterwards.
 var prev = g.InterpolationMode; g.InterpolationMode = InterpolationMode.NearestNeighbor;
 if(invTab==0)TabItems(g,s,px,py,w,h);else if(invTab==1)TabWeapons(g,s,px,py,w,h);
 else if(invTab==2)TabStatus(g,s,px,py,w,h);else TabEconomy(g,s,px,py,w,h);
 g.InterpolationMode = prev;
 CloseBtn(g,px+w,py,s,73);
 Txt(g,"Toucher : choisir, toucher encore : utiliser    TAB / 1-4 : onglet    E : utiliser    X : jeter    I : fermer      Ar "+Fmt(money),fS,Color.Silver,dx+dw/2,py+h+6*s,1);
}
void TabItems(Graphics g,float s,float x,float y,float pw,float ph){
 var list=InvList();
 float th=38*s;
 float gx=x+12*s, gy=y+14*s;
 DText(g,"Sac : "+list.Count+" / "+16+" emplacements",fS,Color.FromArgb(90,90,100),gx,y+6*s-2*s); gy+=6*s;
 // The 4x4 grid is always drawn; filled cells come first, and taps register only on those.
 for(int slot=0;slot<16;slot++){
  float cx=gx+(slot%4)*(th+4*s),cy=gy+(slot/4)*(th+4*s);
  bool sel=slot==invSel&&slot<list.Count;
  // Code 69 is the key InventoryInput reads as use.
  if(slot<list.Count){int j=slot;TapRow(cx,cy,th,th,j,()=>invSel,v=>invSel=v,69);}
  using(var b=new SolidBrush(sel?Color.FromArgb(255,236,160):Color.FromArgb(226,224,214)))g.FillRectangle(b,cx,cy,th,th);
  using(var p=new Pen(sel?Color.FromArgb(200,40,40):Color.FromArgb(160,156,146),Math.Max(1,sel?2*s:s)))g.DrawRectangle(p,cx,cy,th,th);
  if(slot<list.Count){int id=list[slot];var im=IT.Icon(id);float sz=30*s;
   g.DrawImage(im,cx+(th-sz)/2,cy+(th-sz)/2-2*s,sz,sz);
   var cnt="x"+inv[id];var ct=g.MeasureString(cnt,fS);DText(g,cnt,fS,Color.FromArgb(30,30,36),cx+th-ct.Width-1*s,cy+th-ct.Height+1*s);}
 }
 float detx=gx+4*(th+4*s)+8*s;
 float detw=x+pw-detx-12*s;
 using(var pen=new Pen(Color.FromArgb(180,176,166),Math.Max(1,s)))g.DrawLine(pen,detx-6*s,y+14*s,detx-6*s,y+ph-14*s);
 if(list.Count==0){DText(g,"Ton sac est vide.",fM,Color.FromArgb(60,60,70),detx,y+20*s);
  g.DrawString("Cueille des mangues (E pres d'un manguier), des noix de coco sur la plage, achete a l'epicerie ou fouille les maisons !",fS,Brushes.DimGray,new RectangleF(detx,y+40*s,detw,80*s));return;}
 // Min guards against invSel being past the end before input has clamped it.
 int id2=list[Math.Min(invSel,list.Count-1)];
 g.DrawImage(IT.Icon(id2),detx,y+18*s,48*s,48*s);
 DText(g,IT.Name[id2],fM,Color.FromArgb(200,20,40),detx+54*s,y+22*s);
 DText(g,"Quantite : "+inv[id2],fS,Color.FromArgb(70,70,80),detx+54*s,y+36*s);
 g.DrawString(IT.Desc[id2],fS,Brushes.Black,new RectangleF(detx,y+74*s,detw,40*s));
 float dy=y+116*s;
 if(IT.Hun[id2]>0){DText(g,"Hanina (faim)  +"+IT.Hun[id2],fS,Color.FromArgb(200,110,20),detx,dy);dy+=10*s;}
 if(IT.Thi[id2]>0){DText(g,"Rano (soif)    +"+IT.Thi[id2],fS,Color.FromArgb(30,100,200),detx,dy);dy+=10*s;}
 if(IT.Hea[id2]>0){DText(g,"Vie            +"+IT.Hea[id2],fS,Color.FromArgb(200,30,40),detx,dy);dy+=10*s;}
 if(id2==9){DText(g,"Effet : ivresse 25 s",fS,Color.FromArgb(160,100,20),detx,dy);dy+=10*s;}
 float by2=y+ph-30*s;
 using(var b=new SolidBrush(Color.FromArgb(200,30,40)))g.FillRectangle(b,detx,by2,70*s,16*s);DText(g,"E : Utiliser",fS,Color.White,detx+6*s,by2+3*s);
 // The buttons set hit flags so InventoryInput handles them as E and X presses.
 TapZone(detx,by2-2*s,70*s,20*s,()=>hit[69]=true);               // Use
 TapZone(detx+76*s,by2-2*s,60*s,20*s,()=>hit[88]=true);          // Drop
 using(var b=new SolidBrush(Color.FromArgb(110,110,120)))g.FillRectangle(b,detx+76*s,by2,60*s,16*s);DText(g,"X : Jeter",fS,Color.White,detx+82*s,by2+3*s);
}
}}
