/*
 * Runs the per-frame update and the title and pause menu. Update wraps UpdateCore between debug
 * timing calls. UpdateCore advances the background systems first, then lets the first open panel
 * or screen take the input and return early. Only when nothing captures input does it run the
 * clock, player, world, festivals and camera. Every exit path calls ClearHits, so a press is seen
 * by one frame at most.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace GasyCity
{
    partial class Game
    {
        void Say(string s,Color c){
            // Only the five newest messages are kept, dropping the oldest first. Messages go to
            // the journal only outside the title screen.
            Msg m=new Msg();m.text=s;m.t=4.5f;m.col=c;msgs.Add(m);if(msgs.Count>5)msgs.RemoveAt(0);
            if(!title)Journal(4,"",s);
        }
        void Say(string s){Say(s,Color.White);}
        // appui net lu dans la grille : ni un maintien ni le tour d'avant
        bool Hit(int k){return hit[k];}
        bool Hit(System.Windows.Forms.Keys k){return hit[(int)k];}
        bool Key(int k){return kd[k];}
        bool Key(System.Windows.Forms.Keys k){return kd[(int)k];}

    /// <summary>
    /// DbgUpdateEnd sits in finally, so timing is closed even when UpdateCore throws.
    /// </summary>
    public void Update(float dt){
        DbgUpdateBegin();
        try{UpdateCore(dt);}
        finally{DbgUpdateEnd();}
    }

    void UpdateCore(float dt){
        gt+=dt;
        // taps tactiles, renvoyes ici sous forme de raccourcis
        ProcessTap();

        // ECRAN D'ACCUEIL : apres une seconde, un tap (ou espace) le coupe
        if(splashT>0){splashT-=dt;
            if(SPLASH-splashT>1f&&(Hit(13)||Hit(32)||Hit(27)||Hit(69)))splashT=0;
            // Nothing else runs during the splash, networking included.
            ClearHits();return;}

        // These ticks run before any input gate, so networking, quests, autosave and redeem
        // processing go on while panels are open.
        NetTick(dt);
        if(!title) ShareTick(dt);
        if(!title)QuestTick(dt);
        OnlineTick(dt);
        StuckTick(dt);
        DevCode();
        FanafodyTick();
        AutoSaveTick(dt);
        RedeemTick();

        // ---------- DISCUSSION ----------
        ChatTick(dt);
        // clavier ouvert : il prend toutes les touches
        if(ChatTyping){ChatTypingInput();ClearHits();return;}
        if(kbOpen&&kbCode>=5){KeyboardInput();ClearHits();return;}
        // panneau ouvert : le joueur est fige
        if(chatPanel&&shop==null&&!title&&!paused){ChatPanelInput();ClearHits();return;}

        // ---------- ECRAN TITRE ----------
        if(title) {MenuInput();
            camX+=12*dt; // panorama lent pendant le titre
            UpdateWorld(dt);ClearHits();return;}

        // While paused the world is not updated, unlike on the title screen.
        if(paused){MenuInput();ClearHits();return;}
        if(QuestCardInput()){ClearHits();return;}

        // inventaire ouvert : il capture tout, le joueur est fige
        if(invOpen){InventoryInput();ClearHits();return;}
        if(pcOpen){PCInput(dt);ClearHits();return;}
        if(cfOpen){CockInput(dt);ClearHits();return;}
        if(mgOpen!=0){MiniInput(dt);ClearHits();return;}
        // attente : le temps passe, le monde continue
        if(sleepWait){SleepTick(dt);time+=dt;if(time>=1440){time-=1440;day++;}try{UpdateWorld(dt);}catch(Exception e){Program.Log(e);}ClearHits();return;}

        // raccourcis globaux (marchent meme a terre)
        if(Hit(73)&&overlayT<=0&&(inside==null||(dlg.Count==0&&shop==null&&!working))){invOpen=true;invSel=0;ClearHits();return;}
        if(Hit(27)&&shop==null&&(inside==null||(dlg.Count==0&&!working)))
            {paused=true;menuSel=0;menuPage=0;ClearHits();return;}
        if(Hit(77)) bigMap=!bigMap;
        if(Hit(113)) netPanel=!netPanel;
        if(Hit(84)&&shop==null){OpenChat();ClearHits();return;}
        // Tab is cleared at once, so nothing later in this frame also reacts to it.
        if(bigMap&&Hit(9)){mapPOI=!mapPOI;hit[9]=false;}
        if(Hit(76)){mapPeers=!mapPeers;Say(mapPeers?"Carte : position des joueurs AFFICHEE (L pour cacher)":"Carte : position des joueurs CACHEE (L pour afficher)",Color.LightSkyBlue);}
        // F5 saves to slot 0 except during the death overlay. F9 loads that slot and ends the
        // frame, so nothing acts on the state from before the load.
        if(Hit(116)&&overlayT<=0)SaveSlot(0);
        if(Hit(120)){LoadSlot(0);ClearHits();return;}

        // ecran de mort
        if(overlayT>0){
            overlayT-=dt;
            // Skipping is allowed only once less than 2.6 seconds remain.
            if(overlayT<2.6f&&(Hit(13)||Hit(32)||Hit(27)))overlayT=0;
            if(overlayT<=0){Respawn();ClearHits();return;}
            try{UpdateWorld(dt);}catch(Exception e){Program.Log(e);}
            ClearHits();
            return;
        }

        // Example: time 1439.9 plus dt 0.2 becomes 0.1, and day goes up by one.
        time+=dt;if(time>=1440){time-=1440;day++;}
        EconTick(dt);
        TradeTick();
        NewTick(dt);
        if(drunkT>0)drunkT-=dt;
        if(crimeCd>0)crimeCd-=dt;
        if(immuneT>0)immuneT-=dt;
        // Indoors, only the inside logic, stats and message aging run; the outdoor world is not
        // updated.
        if(inside!=null){
            if(shake>0)shake=Math.Max(0,shake-dt*15);
            UpdateInside(dt);Stats(dt);
            for(int i=msgs.Count-1;i>=0;i--){msgs[i].t-=dt;if(msgs[i].t<=0)msgs.RemoveAt(i);}
            ClearHits();
            return;
        }
        // boutique ouverte : interface seule
        if(shop!=null){ShopInput();
            for(int j=msgs.Count-1;j>=0;j--){msgs[j].t-=dt;if(msgs[j].t<=0)msgs.RemoveAt(j);}
            ClearHits();
            return;}
        BuildTick(dt);
        UpdatePlayer(dt);
        UpdateWorld(dt);
        TransportTick(dt);
        StadiumTick(dt);
        ChurchTick(dt);
        WeatherTick(dt);
        FestivalTick(dt);
        // Holding space as a passenger runs up to three extra world steps, each adding dt to the
        // clock. At dt 1/60 the world and clock run four times faster. The loop stops as soon as
        // rideState leaves 2.
        if(rideState==2&&Key(32))for(int i=0;i<3&&rideState==2;i++){UpdateWorld(dt);RideFollow();time+=dt;} // passager : on accelere le temps
        UpdateWanted(dt);
        UpdateMission();
        Stats(dt);
        // la cible de la camera : l'engin qu'on conduit, sinon le pieton
        Car tgt=pcar!=null?pcar:(rideState==2?ride:null);
        // The camera aims ahead along the vehicle's heading: at angle 0 and speed 100 the target
        // is 35 units ahead. On foot it aims 8 units above the player.
        float tx0=tgt!=null?tgt.x+(float)Math.Cos(tgt.ang)*tgt.spd*0.35f:px;
        float ty0=tgt!=null?tgt.y+(float)Math.Sin(tgt.ang)*tgt.spd*0.3f:py-8;
        // At 60 fps fol is 0.1, so the camera closes a tenth of the gap each frame. The clamp at 1
        // keeps a long frame from overshooting.
        float fol=Math.Min(1,dt*6);
        camX+=(tx0-camX)*fol;camY+=(ty0-camY)*fol;
        for(int i=msgs.Count-1;i>=0;i--){msgs[i].t-=dt;if(msgs[i].t<=0)msgs.RemoveAt(i);}
        ClearHits();
    }
    void ClearHits(){for(int k=0;k<256;k++)hit[k]=false;}

        /// <summary>
        /// The labels here must match the strings MenuInput compares, because selection is
        /// dispatched by text.
        /// </summary>
        string[] Items(){
            var l=new List<string>();
            if(title){l.Add(started?"Continuer":"Jouer");if(started||AutoSlotExists())l.Add("Nouvelle partie");l.Add("Personnaliser");}
            else{l.Add("Reprendre");l.Add("Sauvegarder");l.Add("Code cadeau / Premium");}
            l.Add("Charger une partie");l.Add("Commandes");l.Add("Police : < "+DN[diff]+" >");l.Add("Multijoueur");
            if(!title)l.Add("Menu principal");
            l.Add("Quitter");
            return l.ToArray();}
        void MenuInput(){
            if(menuPage==1){if(Hit(13)||Hit(27)||Hit(32)||Hit(8))menuPage=0;return;}
            if(menuPage==2||menuPage==3){SlotMenuInput();return;}
            if(menuPage==4){CustomInput(1f/60);return;}
            if(menuPage==5){cuSpin+=1f/60;MultiInput();return;}
            if(menuPage==6){cuSpin+=1f/60;RedeemInput();return;}
            string[] it=Items();
            // Adding it.Length-1 wraps upward: from 0 in a list of 8 it goes to 7.
            if(Hit(38)||Hit(87)||Hit(90))menuSel=(menuSel+it.Length-1)%it.Length;
            if(Hit(40)||Hit(83))menuSel=(menuSel+1)%it.Length;
            // The list differs between the title and the pause menu, so an index left over from
            // the longer list is reset.
            if(menuSel>=it.Length)menuSel=0;
            string item=it[menuSel];
            // (diff+2)%3 steps back by one, so 0 becomes 2.
            if(item.StartsWith("Police")){if(Hit(37)||Hit(65)||Hit(81))diff=(diff+2)%3;if(Hit(39)||Hit(68))diff=(diff+1)%3;}
            if(paused&&Hit(27)){paused=false;return;}
            if(!Hit(13)&&!Hit(32))return;
            // On a first Jouer, a true result from AutoLoad ends the handler before the welcome
            // messages.
            if(item=="Jouer"||item=="Continuer"||item=="Reprendre")
                {if(item=="Jouer"&&!started&&AutoLoad())return;title=false;paused=false;if(!started){started=true;Say("Tonga soa eto Antananarivo ! (Bienvenue)",Color.Gold);Say("Echap = pause / menu");}
                camX=pcar!=null?pcar.x:px;camY=pcar!=null?pcar.y:py;return;}
            if(item=="Nouvelle partie"){NewGame();title=false;paused=false;started=true;Say("Nouvelle partie ! Tonga soa eto Antananarivo !",Color.Gold);return;}
            if(item=="Commandes"){menuPage=1;return;}
            if(item=="Personnaliser"){OpenCustom();return;}
            if(item=="Sauvegarder"){RefreshSlots();menuPage=2;slotSel=0;return;}
            if(item=="Charger une partie"){RefreshSlots();menuPage=3;slotSel=0;return;}
            if(item.StartsWith("Police")){diff=(diff+1)%3;return;}
            if(item.StartsWith("Multijoueur")){OpenMulti();return;}
            if(item.StartsWith("Code cadeau")){OpenRedeem();return;}
            if(item=="Menu principal"){paused=false;title=true;menuSel=0;return;}
            if(item=="Quitter"){NetStop();quit=true;}
        }
    }
}
