/*
 * Provides the parcel delivery job, the F3 debug overlay, the developer menus and the trading
 * economy's prices and cargo limits. A delivery starts in OpenDelivery or StartDelivery, which
 * pick a door and set the del fields. Each frame, DeliveryTick, DeliveryHUD and the foot or car
 * checks read those fields, and CompleteDelivery pays out and clears delOn. The developer menus
 * are shop lists whose items change shared game state directly (money, time, weather, wanted
 * level, cars) and reopen OpenDev to go back. The economy keeps a stock per town and good, from
 * which Price builds the trader buy and sell prices.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace GasyCity
{
    partial class Game
    {        
        /// <summary>
        /// Builds two text columns of live state and draws them under the top of the view, with
        /// game state on the left and engine counts on the right. It returns at once unless dbgOn
        /// is set, which F3 or the dev menu toggles.
        /// </summary>
        void DebugOverlay(Graphics g,float s,int dx,int dy,int dw,int dh)
        {
            // Position uses the car when driving, so the tile and zone lines follow the vehicle
            // rather than the stored walking position.
            if(!dbgOn)return;
            string[] cn={"Sud","Nord","Ouest","Est"};
            float pxr=pcar!=null?pcar.x:px, pyr=pcar!=null?pcar.y:py;
            int pH=0,pA=0,pP=0,pM=0;
            // Pedestrians are bucketed by kind: 0 humans, 3 police, 4 and 8 thugs, and every other
            // kind counted as an animal.
            foreach(Ped q in peds){if(q.kind==0)pH++;else if(q.kind==3)pP++;else if(q.kind==4||q.kind==8)pM++;else pA++;}
            int vT=0,vP=0,vW=0;
            // Wrecks are counted first, so a wreck with a driver still counts as a wreck; a live
            // car with driver 0 counts as parked.
            foreach(Car q in cars){if(q.wreck)vW++;else if(q.driver==0)vP++;else vT++;}
            // Managed heap size in whole megabytes (1048576 bytes each), read without forcing a
            // collection.
            long mb=GC.GetTotalMemory(false)/1048576L;
            var a=new List<string>();
            a.Add("Gasy City v71 (Nosy Mena)  -  F3 : fermer");
            // A minimum above 99 is shown as "-", which treats such a value as not yet measured.
            a.Add(((int)dbgFps)+" fps   (min "+(dbgMinFps>99f?"-":((int)dbgMinFps).ToString())+")   image "+dbgFrameMs.ToString("0.0")+" ms");
            a.Add("calcul "+dbgUpdMs.ToString("0.00")+" ms   dessin "+dbgRenMs.ToString("0.00")+" ms (monde "+pfWorld.ToString("0.0")+", agrandi "+pfBlit.ToString("0.0")+", interface "+pfHud.ToString("0.0")+")");
            a.Add("");
            a.Add("XY : "+pxr.ToString("0.0")+" / "+pyr.ToString("0.0")+"   case : "+((int)(pxr/16))+" / "+((int)(pyr/16)));
            // pdir is clamped to 0..3 so it always indexes the four direction names; in a car, the
            // angle is shown in degrees instead.
            a.Add("Direction : "+(pcar!=null?"en vehicule, "+(((int)(pcar.ang*180f/Math.PI))%360)+" deg":cn[Math.Max(0,Math.Min(3,pdir))]));
            a.Add("Zone : "+w.Zone(pxr,pyr));
            a.Add("Lieu : "+(inside!=null?inside.b.name:"dehors")+"   camera : "+((int)camX)+" / "+((int)camY));
            if(pcar!=null)a.Add("Vehicule : "+CT[pcar.type].name+"  vitesse "+((int)Math.Abs(pcar.spd))+"  vie "+((int)pcar.hp)+"  essence "+((int)pcar.fuel)+"%");
            a.Add("");
            a.Add("Jour "+day+" ("+DateStr()+")   "+Clock()+"   meteo : "+WeatherText());
            a.Add("Pluie "+rain.ToString("0.00")+"  sol mouille "+wet.ToString("0.00")+"  cyclone "+(cyclone?"OUI":"non"));
            a.Add("Recherche "+wanted+"/5   vie "+((int)health)+"  faim "+((int)hunger)+"  soif "+((int)thirst));
            string bt=BuffText();
            if(bt!="")a.Add(bt);
            if(devGod)a.Add("MODE DEV : invincible");
            var b=new List<string>();
            b.Add("Ecran : "+dw+" x "+dh+"  (monde "+U.W+" x "+U.H+")");
            b.Add("Memoire : "+mb+" Mo");
            b.Add("Carte : "+World.N+" x "+World.N+" cases, "+blds.Count+" batiments");
            b.Add("");
            b.Add("Pietons : "+peds.Count+"  (hum "+pH+", animaux "+pA+", police "+pP+", malfrats "+pM+")");
            b.Add("Vehicules : "+cars.Count+"  (IA "+vT+", gares "+vP+", epaves "+vW+")");
            b.Add("Balles "+bullets.Count+"   particules "+parts.Count+"   objets au sol "+picks.Count);
            b.Add("Convois en route : "+ships.Count+"   interieurs charges : "+interiors.Count);
            b.Add("Multijoueur : "+(netOn?(netPeers.Count+" autre(s) joueur(s)"):"non"));
            // Both columns start 62 scaled pixels below the view top, at the same line height, so
            // their rows stay level.
            float lh=8.5f*s,yy=dy+62*s;
            DbgColumn(g,a,dx+4*s,yy,lh,false);
            DbgColumn(g,b,dx+dw-4*s,yy,lh,true);
        }

        /// <summary>
        /// Draws each line on a translucent dark strip sized to the measured text. When right is
        /// true, x is the right edge and the text ends there.
        /// </summary>
        void DbgColumn(Graphics g,List<string>lines,float x,float y,float lh,bool right)
        {
            foreach(string t in lines)
            {
                // Empty strings draw nothing but still advance y by one line, so they work as
                // spacers between groups.
                if(t!="")
                {
                    SizeF sz=g.MeasureString(t,fS);
                    float tx=right?x-sz.Width:x;
                    using(SolidBrush sh=new SolidBrush(Color.FromArgb(150,40,40,44)))
                        g.FillRectangle(sh,tx-1,y,sz.Width+2,lh);
                    using(SolidBrush wb=new SolidBrush(Color.FromArgb(235,235,235)))
                        g.DrawString(t,fS,wb,tx,y-.5f);
                }
                y+=lh;
            }
        }
        /// <summary>
        /// Opens the depot menu. Without a parcel it offers a new one; with a parcel it shows the
        /// current job and a cancel option, plus the running totals.
        /// </summary>
        public void OpenDelivery()
        {
            OpenShop( "Gasy Express - Livraisons (" + Fmt(DELIVERY_PAY) + " Ar / livraison)", delegate
            {
                var a = new List<ShopItem>();
                if (!delOn)
                    a.Add(new ShopItem("Prendre un colis a livrer", 0, delegate { shop = null; StartDelivery(); return true; }));
                else
                {
                    // Info rows have an action that only returns false and changes nothing.
                    a.Add(new ShopItem("Colis en cours : " + delWhat + " pour " + delTo, 0, delegate { return false; }));
                    // Cancelling only clears delOn; the picked building and door stay in the del
                    // fields until the next StartDelivery replaces them.
                    a.Add(new ShopItem("Annuler cette livraison", 0, delegate { shop = null; delOn = false; Say("Livraison annulee. Le colis reste au depot.", Color.Silver); return true; }));
                }
                a.Add(new ShopItem("Livraisons faites : " + delCount + "  (" + Fmt(delEarned) + " Ar gagnes)", 0, delegate { return false; }));
                a.Add(new ShopItem("Astuce : les motos de livraison sont gratuites (parking du depot)", 0, delegate { return false; }));
                a.Add(new ShopItem("Fermer", 0, null));
                return a;
            });
        }

        // porte principale d'un batiment : exterieur juste devant la porte (bas du batiment)
        PointF DoorFront(Bld b)
        {
            // Scans the bottom row of the building for a tile of type 9 with bit 128 set and
            // returns the point just below it. If none is found, it falls back to below the bottom
            // edge at the horizontal middle.
            for (int tx = b.r.X; tx < b.r.Right; tx++)
            {
                int by = b.r.Bottom - 1;
                if (w.T[tx, by] == 9 && (w.M[tx, by] & 128) != 0)
                    return new PointF(tx * 16 + 8, (by + 1) * 16 + 10);
            }
            return new PointF((b.r.X + b.r.Width / 2f) * 16f, b.r.Bottom * 16 + 10);
        }

        /// <summary>
        /// Picks a random customer door and fills delBld, delX/delY, delTo, delAddr and delWhat,
        /// then sets delOn and resets the timer.
        /// </summary>
        void StartDelivery()
        {
            // destinations : les portes de la ville (hors la maison du joueur)
            var cand = new List<Bld>();
            // Reference point is 7 tiles right and down from the depot block origin.
            float ddx = (w.depotB.X + 7) * 16, ddy = (w.depotB.Y + 7) * 16;
            foreach (Bld b in blds)
            {
                if ((b.kind == 0 || b.kind == 2 || b.kind == 3 || b.kind == 1) && World.InCity(b.r.X, b.r.Y) && !w.homeB.Contains(b.r.X, b.r.Y))
                {
                    PointF dpt = DoorFront(b);
                    float dd = U.Dist(dpt.X, dpt.Y, ddx, ddy);
                    // Only doors between 250 and 1700 world units from that point qualify, so jobs
                    // are never right next to the depot or too far away. With no candidate, no job
                    // starts.
                    if (dd >= 250 && dd <= 1700) cand.Add(b);
                }
            }
            if (cand.Count == 0) { Say("Aucun colis a livrer pour le moment.", Color.Silver); return; }
            delBld = cand[rnd.Next(cand.Count)];
            PointF front = DoorFront(delBld);
            delX = front.X; delY = front.Y;
            // The title is random and independent of the building; CompleteDelivery later strips
            // it back off at the first space.
            delTo = (rnd.Next(2) == 0 ? "Mme " : "M. ") + delBld.owner;
            // The zone is sampled 20 units above the door, inside the building rather than on the
            // street in front of it.
            delAddr = w.Zone(delX, delY - 20);
            delWhat = Parcels[rnd.Next(Parcels.Length)];
            delOn = true;
            delT = 0;
            string[] msgs = { "Chef de depot : \"Ity ny entana ! (Voici le colis !)\"",
                              "Livre " + delWhat + " a " + delTo + " (" + delAddr + "). Suis la fleche jaune et la pastille doree sur la carte (M).",
                              "Paie : " + Fmt(DELIVERY_PAY) + " Ar a la livraison." };
            // Inside a building the three lines go to a dialog; outdoors they become gold
            // messages.
            if (inside != null) ShowDlg(msgs);
            else foreach (string msg in msgs) Say(msg, Color.Gold);
        }

        // colis porte a pied : marcher jusqu a la porte du client
        bool DeliveryFoot()
        {
            // Returns true once the player is within 28 units of the door, which tells the caller
            // the interaction prompt is taken. Pressing E (key 69) completes the job.
            if (!delOn) return false;
            if (U.Dist(px, py, delX, delY) > 28) return false;
            prompt = "[E] Livrer " + delWhat + " a " + delTo + "  (+" + Fmt(DELIVERY_PAY) + " Ar)";
            if (Hit(69)) { CompleteDelivery(); return true; }
            return true;
        }
        // colis : arriver en voiture devant la porte
        bool DeliveryCar(Car c)
        {
            // A car gets twice the reach (56 units) but must be nearly stopped. Above speed 25 it
            // only shows a stop hint and returns false, so the prompt may be replaced by other
            // checks.
            if (!delOn || U.Dist(c.x, c.y, delX, delY) > 56) return false;
            if (Math.Abs(c.spd) > 25) { prompt = "Arrete-toi devant la porte pour livrer le colis"; return false; }
            prompt = "[E] Livrer " + delWhat + " a " + delTo + "  (+" + Fmt(DELIVERY_PAY) + " Ar)";
            if (Hit(69)) { CompleteDelivery(); return true; }
            return true;
        }
        void CompleteDelivery()
        {
            // delOn is cleared first, so a second press in the same frame cannot pay twice.
            delOn = false;
            // Pay is called separately for the total and for money, and both add its result rather
            // than the raw constant.
            delCount++; delEarned += Pay(DELIVERY_PAY); money += Pay(DELIVERY_PAY);
            Ped cl = NewPed(0, delX, delY - 2);   // le client vient a votre rencontre
            // The greeting pedestrian takes the owner name after the first space of delTo, e.g.
            // "Mme Rakoto" gives "Rakoto".
            cl.pname = delTo.Substring(delTo.IndexOf(' ') + 1); cl.dir = 0; cl.purpose = 4; cl.t = 0; cl.say = "Misaotra betsaka ! (Merci beaucoup !)"; cl.sayT = 2.5f;
            peds.Add(cl);
            Say("Colis livre a " + delTo + " : +" + Fmt(DELIVERY_PAY) + " Ar  (" + delCount + " livraison" + (delCount > 1 ? "s" : "") + ")  -> retourne au depot Gasy Express pour le suivant", Color.Gold);
        }

        void DeliveryTick(float dt) { if (delOn) delT += dt; }

        /// <summary>
        /// Draws the job banner with the distance in metres (16 world units each). It then draws
        /// either a bobbing gold pin over the door or, if that is off view, an arrow on the view
        /// edge pointing at it. Nothing is drawn inside buildings.
        /// </summary>
        void DeliveryHUD(Graphics g, float s, int dx, int dy, int dw)
        {
            if (!delOn || inside != null) return;
            int dist = (int)(U.Dist(pcar != null ? pcar.x : px, pcar != null ? pcar.y : py, delX, delY) / 16f);
            Txt(g, "Livraison : " + delWhat + " -> " + delTo + " (" + delAddr + ")  " + dist + " m", fS, Color.Gold, dx + dw / 2, dy + 6 * s, 1);
            float k = dw / (float)U.W;                                 // facteur monde -> ecran
            // Anchor is in view coordinates: 28 units above the door, bobbing 2 units up and down
            // with game time.
            float sx = delX - ox, sy = delY - oy - 28 + (float)Math.Sin(gt * 6) * 2;  // ancre de la pastille
            using(SolidBrush gold = new SolidBrush(Color.FromArgb(255, 255, 210, 40)))
            using (Pen gp = new Pen(Color.FromArgb(255, 60, 40, 10), Math.Max(1f, 1.2f * s)))
            {
                // Pins within 6 units of the view border are treated as off view, so the pin never
                // hugs the edge.
                if (sx > 6 && sx < U.W - 6 && sy > 6 && sy < U.H - 6) { // a l'ecran : pastille
                    float qx = dx + sx * k, qy = dy + sy * k, r = 5 * k;
                    PointF[] pin = { new PointF(qx - r, qy - r), new PointF(qx + r, qy - r), new PointF(qx, qy + r) };
                    g.FillPolygon(gold, pin); g.DrawPolygon(gp, pin);
                    Txt(g, "COLIS", fS, Color.Gold, qx, qy - r - 10f * s, 1);
                }
                else                                                 // hors ecran : fleche vers le bord
                {
                    float hwS = U.W / 2f, hhS = U.H / 2f;                                   // demi-ecran en monde
                    float ddx = sx - hwS, ddy = sy - hhS;
                    // tS scales the offset from the view centre so it lands on a border inset 14
                    // units. For a half view of 160 by 90 and an offset of (400, 100), the factors
                    // are 146/400 = 0.365 and 76/100 = 0.76; the smaller one, 0.365, puts the
                    // arrow at (146, 36.5) from centre. Max(1, ...) avoids division by zero on a
                    // straight axis.
                    float tS = Math.Min((hwS - 14) / Math.Max(1, Math.Abs(ddx)), (hhS - 14) / Math.Max(1, Math.Abs(ddy)));
                    float qx = dx + (hwS + ddx * tS) * k, qy = dy + (hhS + ddy * tS) * k;
                    float ang = (float)Math.Atan2(ddy, ddx), r = 7 * k;
                    // A triangle with its tip along the bearing and two back corners 2.4 radians
                    // either side.
                    PointF[] pin = { new PointF(qx + (float)Math.Cos(ang) * r, qy + (float)Math.Sin(ang) * r),
                                     new PointF(qx + (float)Math.Cos(ang + 2.4) * r, qy + (float)Math.Sin(ang + 2.4) * r),
                                     new PointF(qx + (float)Math.Cos(ang - 2.4) * r, qy + (float)Math.Sin(ang - 2.4) * r) };
                    g.FillPolygon(gold, pin); g.DrawPolygon(gp, pin);
                    // The distance label sits 2.2 radii behind the arrow, on the side toward the
                    // view centre.
                    Txt(g, dist + " m", fS, Color.Gold, qx - (float)Math.Cos(ang) * r * 2.2f, qy - (float)Math.Sin(ang) * r * 2.2f - 4 * s, 1);
                }
            }
        }

        /// <summary>
        /// Scripted run of a full delivery. run advances the game by the given seconds and shot
        /// captures an image. It returns a text log of prompts, positions and the money gained.
        /// </summary>
        public string TestDelivery(Action<float> run, Action<string> shot)
        {
            string log = "";
            int m0 = money;
            px = (w.depotB.X + 10) * 16 + 8; py = (w.depotB.Y + 8) * 16 + 8; camX = px; camY = py; // depot Gasy Express (Analakely)
            run(1);
            shot("la_depot.png");
            log += "depot : prompt = " + prompt + "\r\n";
            // Pressing 69 marks the key hit for the next step, and dlg is cleared so the pickup
            // dialog does not block the walk to the door.
            OpenDelivery(); hit[69] = true; run(0.05f); dlg.Clear(); run(0.05f); // prendre un colis
            log += "livraison en cours = " + delOn + " -> " + delWhat + " pour " + delTo + " (" + delAddr + ") a " + (int)(U.Dist(px, py, delX, delY) / 16f) + " m\r\n";
            run(0.5f);
            shot("lb_fleche.png");
            if (delOn)
            {
                // The player is placed 6 units below the door, within DeliveryFoot's 28-unit
                // reach.
                TestGoto(delX, delY + 6);
                run(0.3f); shot("lc_porte.png");
                log += "a la porte : prompt = " + prompt + "  (joueur " + (int)px + "," + (int)py + " porte " + (int)delX + "," + (int)delY + " depot " + w.depotB + " bat " + delBld.r + ")\r\n";
                hit[69] = true; run(0.05f);
                // The gain is measured against money before the test, so any other income during
                // the run is included.
                log += "livre = " + !delOn + ", gain = " + (money - m0) + " Ar, total livraisons = " + delCount + "\r\n";
                run(1); shot("ld_livre.png");
            }
            return log;
        }

        /// <summary>
        /// Returns the open shop's title for checks, or a placeholder when no shop is open.
        /// </summary>
        public string ShopTitleDbg() { return shop != null ? shopTitle : "(aucun)"; }
        // ----------- mode dev -----------
        /// <summary>
        /// Keeps the last four digits typed (top row or keypad) in devKeys; 4235 opens the developer menu.
        /// </summary>
        void DevCode()
        {
            if (title || ChatTyping || kbOpen) return;
            for (int k = 48; k <= 57; k++)
                if (hit[k] || hit[k + 48])
                {
                    devKeys += (char)k; if (devKeys.Length > 4) devKeys = devKeys.Substring(devKeys.Length - 4);
                    if (devKeys == "4235") { devKeys = ""; OpenDev(); }
                }
        }
        /// <summary>
        /// Root developer menu. Every action returns false and many reopen a sub-menu; the money,
        /// wanted and weapon entries change state directly.
        /// </summary>
        public void OpenDev()
        {
            OpenShop("MODE DEV  -  4235", delegate
            {
                return new List<ShopItem> {
                    new ShopItem("Argent +1 000 000 Ar   (actuel : " + Fmt(money) + " Ar)",0,delegate { money+=1000000; Say("+1 000 000 Ar",Color.LightGreen); return false; }),
                    new ShopItem("Invincible (vie, faim, soif) : "+(devGod?"OUI":"non"),0,delegate{ devGod=!devGod; return false; }),
                    new ShopItem("Police : effacer les etoiles",0,delegate{ wanted=0;wantedT=0; Say("Recherche annulee.",Color.LightGreen); return false; }),
                    new ShopItem("Police : +1 etoile   (actuel : "+wanted+")",0,delegate{ wanted=Math.Min(5,wanted+1);wantedT=0; return false; }),
                    new ShopItem("Toutes les armes + munitions",0,delegate{ for(int i=0;i<10;i++){hasW[i]=true;ammo[i]=Math.Max(ammo[i],WAmmoN[i]*10);} Say("Arsenal complet !",Color.LightGreen); return false; }),
                    new ShopItem("Se teleporter  >",0,delegate{ OpenDevTeleport(); return false; }),
                    new ShopItem("Heure / jour  >",0,delegate{ OpenDevTime(); return false; }),
                    new ShopItem("Meteo  >",0,delegate{ OpenDevWeather(); return false; }),
                    new ShopItem("Ecran debug (F3) : "+(dbgOn?"OUI":"non"),0,delegate{ dbgOn=!dbgOn; return false; }),
                    new ShopItem("Faire apparaitre un vehicule  >",0,delegate{ OpenDevCars(); return false; }),
                    new ShopItem("Fermer",0,null) };
            });
        }
        /// <summary>
        /// Teleports to a tile position. If that spot is not walkable, it searches growing squares
        /// of radius 1 to 29 tiles and uses the first walkable tile centre. If none is found, the
        /// player stays where TestGoto put them.
        /// </summary>
        void DevGo(string name, float tx, float ty)
        {
            shop = null;
            TestGoto(tx * 16 + 8, ty * 16 + 8);
            if (!Walk(px, py))                                // petit detour si encore bloque
            {
                for (int rr = 1; rr < 30; rr++)
                {
                    bool done = false;
                    for (int dy = -rr; dy <= rr && !done; dy++)
                        for (int dx = -rr; dx <= rr; dx++)
                        {
                            float x = (tx + dx) * 16 + 8, y = (ty + dy) * 16 + 8;
                            // break only leaves the dx loop; the done flag stops the dy loop and
                            // then the radius loop.
                            if (Walk(x, y)) { px = x; py = y; camX = x; camY = y; done = true; break; }
                        }
                    if (done) break;
                }
            }
            Say("Teleporte : " + name, Color.Magenta);
        }
        void OpenDevTeleport()
        {
            OpenShop("MODE DEV  -  Teleportation", delegate
            {
                var a = new List<ShopItem>();
                a.Add(new ShopItem("Ma maison (Ampitatafika)", 0, delegate { DevGo("Ampitatafika", w.homeB.X + w.homeB.Width / 2, w.homeB.Bottom + 2); return false; }));
                a.Add(new ShopItem("Tana - Analakely (marche)", 0, delegate { DevGo("Analakely", w.market.X + 7, w.market.Y + 16); return false; }));
                a.Add(new ShopItem("Tour Redland (Ankorondrano)", 0, delegate { DevGo("Tour Redland", w.redT.X + 3, w.redT.Bottom + 1); return false; }));
                a.Add(new ShopItem("Aeroport d'Ivato", 0, delegate { DevGo("Ivato", w.runway.X + 24, w.runway.Y + 12); return false; }));
                // Each delegate captures its own copy tt, so every entry teleports to its own town
                // and not to the last one in the loop.
                foreach (TownArea t in w.towns) { TownArea tt = t; a.Add(new ShopItem(tt.name, 0, delegate { DevGo(tt.name, tt.r.X + tt.r.Width / 2, tt.r.Y + tt.r.Height / 2); return false; })); }
                foreach (TownArea t in w.areas) { TownArea tt = t; a.Add(new ShopItem(tt.name, 0, delegate { DevGo(tt.name, tt.r.X + tt.r.Width / 2, tt.r.Y + tt.r.Height / 2); return false; })); }
                // A negative X means the Dadarabe site is absent, so the entry is left out.
                if (w.dada.X >= 0) a.Add(new ShopItem("Dadarabe (Antsiranana)", 0, delegate { DevGo("Dadarabe", w.dada.X, w.dada.Y + 2); return false; }));
                a.Add(new ShopItem("Nosy Be", 0, delegate { DevGo("Nosy Be", World.NosyBe.X, World.NosyBe.Y); return false; }));
                a.Add(new ShopItem("Tsingy de Bemaraha", 0, delegate { DevGo("Tsingy", World.Tsingy.X, World.Tsingy.Y + 6); return false; }));
                a.Add(new ShopItem("Massif de l'Isalo", 0, delegate { DevGo("Isalo", World.Isalo.X, World.Isalo.Y + 12); return false; }));
                a.Add(new ShopItem("< Retour", 0, delegate { OpenDev(); return false; }));
                return a;
            });
        }
        void OpenDevTime()
        {
            OpenShop("MODE DEV  -  Heure : " + Clock() + "  (" + DateStr() + ")", delegate
            {
                var a = new List<ShopItem>();
                // time counts minutes since midnight, so hh * 60 sets the hour exactly, e.g. 18
                // gives 1080.
                int[] hs = { 6, 8, 12, 16, 18, 20, 23 };
                foreach (int h in hs)
                {
                    int hh = h;
                    a.Add(new ShopItem(hh + "h00", 0, delegate { time = hh * 60; Say("Il est " + hh + "h.", Color.Magenta); return false; }));
                }
                a.Add(new ShopItem("Jour suivant", 0, delegate { day++; Say("Nous sommes " + DateStr(), Color.Magenta); return false; }));
                // Advances day until IsWeekend is true; if it already is, the day does not change.
                // It then sets the time to 600, which is 10h00.
                a.Add(new ShopItem("Aller au samedi (match, messe, Famadihana)", 0, delegate
                {
                    while (!IsWeekend()) day++;
                    time = 600; Say("Nous sommes " + DateStr(), Color.Magenta); return false;
                }));
                a.Add(new ShopItem("< Retour", 0, delegate { OpenDev(); return false; }));
                return a;
            });
        }
        void OpenDevWeather()
        {
            OpenShop("MODE DEV  -  Meteo : " + WeatherText(), delegate
            {
                var a = new List<ShopItem>();
                // Overwrites today's weather: a rain window from the current hour lasting 3 hours
                // (capped at 23.9) at 80% of its power, and an optional 6-hour cyclone. Power 0
                // also dries the ground. Setting wxDay to today appears meant to keep the new
                // weather from being replaced.
                Action<float, bool> Set = delegate (float pow, bool cyc)
                {
                    wxDay = day;
                    float h = Hour();
                    cyclone = false; cycStart = cycEnd = -1;
                    if (pow <= 0) { rainStart = rainEnd = -1; rain = 0; wet = 0; }
                    else { rainStart = h; rainEnd = Math.Min(23.9f, h + 3); rainPow = pow; rain = pow * .8f; }
                    if (cyc) { cycStart = h; cycEnd = h + 6; cycName = "Dev"; cycWarned = true; }
                };
                a.Add(new ShopItem("Grand soleil", 0, delegate { Set(0, false); return false; }));
                a.Add(new ShopItem("Pluie", 0, delegate { Set(0.5f, false); return false; }));
                a.Add(new ShopItem("Orage", 0, delegate { Set(0.95f, false); return false; }));
                a.Add(new ShopItem("Cyclone", 0, delegate { Set(1f, true); return false; }));
                a.Add(new ShopItem("< Retour", 0, delegate { OpenDev(); return false; }));
                return a;
            });
        }
        void OpenDevCars()
        {
            OpenShop("MODE DEV  -  Vehicules", delegate
            {
                var a = new List<ShopItem>();
                // hp, the art variant and a full tank come from the chosen type; driver 0 makes
                // the spawned car a parked one.
                int[] kinds = { 1, 4, 3, 0, 2, 9, 7, 8, 10, 5 };   // quelques types
                foreach (int k in kinds)
                {
                    int tt = k;
                    a.Add(new ShopItem(CT[tt].name, 0, delegate { DevCar(tt); return false; }));
                }
                a.Add(new ShopItem("< Retour", 0, delegate { OpenDev(); return false; }));
                return a;
            });
        }
        /// <summary>
        /// Tries rings from 30 to 192 units around the player in steps of 8, at angles of q times
        /// pi/8. The car is added at the first spot CarFree accepts. The menu closes only on
        /// success.
        /// </summary>
        void DevCar(int type)
        {
            if (inside != null) { Say("Sors du batiment d'abord.", Color.Salmon); return; }
            Car c = new Car();
            c.type = type; c.variant = rnd.Next(Art.Car[type].Length); c.hp = CT[type].hp; c.driver = 0; c.fuel = 100;
            for (int r = 30; r < 200; r += 8)
            {
                for (int q = 0; q < 16; q++)
                {
                    double an = q * Math.PI / 8;
                    float x = px + (float)Math.Cos(an) * r, y = py + (float)Math.Sin(an) * r;
                    if (CarFree(c, x, y, 0)) { c.x = x; c.y = y; cars.Add(c); shop = null; Say(CT[type].name + " pose a cote de toi (F pour monter).", Color.Magenta); return; }
                }
            }
            Say("Pas de place ici pour ce vehicule.", Color.Salmon);
        }
        // ----------- economie gasy -----------
        // nouvelle partie : stocks de depart, cargaison vide, evenements remis a zero
        void ResetEconomy()
        {
            for (int t = 0; t < 13; t++)
                for (int g = 0; g < 6; g++)
                    stock[t, g] = 40f;
            stock[0, 0] = 30f;
            stock[1, 0] = 80f;
            stock[2, 5] = 70f;
            for (int g = 0; g < 6; g++) cargo[g] = 0;
            fields = 0; harvest = 0; ships.Clear();
            econLog.Clear();
            InitStations();
            tradeT = 5; microT = 2; eventT = 120;
            evLeft = 0; evTown = -1; evMul = 1; evText = "";
            Log("L'economie de l'ile se reveille. Bon commerce !");
        }
        /// <summary>
        /// Adds a line stamped HH:MM from the minute clock (605 gives "10:05"), newest first,
        /// keeping at most 9 lines.
        /// </summary>
        void Log(string s)
        {
            econLog.Insert(0, ((int)(time / 60f)).ToString("00") + ":" + ((int)(time % 60f)).ToString("00") + "  " + s);
            if (econLog.Count > 9) econLog.RemoveAt(econLog.Count - 1);
        }
        // prix d'une caisse = prix de reference corrige par l'offre et la demande
        public float Price(int t, int g)
        {
            // Stock 40 gives f = (40/44)^0.75 ≈ 0.93. f reaches the 3.2 cap at about 4.5 crates or
            // fewer and the 0.35 floor at about 158 or more.
            double f = Math.Pow(40d / (stock[t, g] + 4f), 0.75);
            if (f < 0.35) f = 0.35; if (f > 3.2) f = 3.2;    // pas de pénurie infinie
            return (float)(GD.Base[g] * f);
        }
        int BuyPrice(int t, int g)  // ce qu'on paie au commercant (marge d'achat)
        {
            // The buy price rounds down to 50 and adds 50: a 1000 price gives 1050, then 1100.
            return (int)(Price(t, g) * 1.05f / 50f) * 50 + 50;
        }
        int SellPrice(int t, int g) // ce qu'il nous paie
        {
            // The sell price rounds down to 50 with no addition: a 1000 price gives 920, then 900.
            // Prices below about 55 sell for 0.
            return (int)(Price(t, g) * 0.92f / 50f) * 50;
        }
        float RiceFactor() { return Price(0, 0) / GD.Base[0]; }
        /// <summary>
        /// A fuel unit follows the town 0 price of good 5 divided by 20, never below 10.
        /// </summary>
        public int FuelUnit() { return Math.Max(10, (int)(Price(0, 5) / 20)); }
        int CargoCount() { int a = 0; for (int g = 0; g < 6; g++) a += cargo[g]; return a; }
        /// <summary>
        /// While driving it returns the player's car. On foot it returns the closer of lastCar and
        /// ownedCar within 140 units, skipping wrecks, type 6 and cars no longer in the world.
        /// Inside a building it always returns null.
        /// </summary>
        Car CargoCar()              // le vehicule ou fonctionne l'ecran de fret (soi, ou voiture garee a cote)
        {
            if (pcar != null) return pcar;
            Car best = null; float bd = 140f;
            foreach (Car k in new[] { lastCar, ownedCar })
            {
                if (k != null && !k.wreck && k.type != 6 && cars.Contains(k))
                {
                    float d = U.Dist(k.x, k.y, px, py);
                    if (d < bd) { bd = d; best = k; }
                }
            }
            return inside != null ? null : best;
        }
        /// <summary>
        /// With no usable vehicle, capacity is 2, what the player can carry on foot.
        /// </summary>
        int Capacity() { Car c = CargoCar(); return c == null ? 2 : CapacityOf(c.type); }
        int CapacityOf(int type)
        {
            switch (type) { case 2: return 30; case 4: return 4; case 5: return 12; case 7: return 60; case 8: return 10; case 11: return 6; case 9: return 20; case 10: return 15; default: return 10; }
        }
        /// <summary>
        /// Gives evMul only for the event's town and good while evKind is 0; ConsMul does the same
        /// for evKind 1. Otherwise both give 1.
        /// </summary>
        float ProdMul(int t, int g) { return evKind == 0 && evTown == t && evGood == g ? evMul : 1f; }
        float ConsMul(int t, int g) { return evKind == 1 && evTown == t && evGood == g ? evMul : 1f; }
    }
}
