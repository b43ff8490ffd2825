/*
 * Keeps network passenger seating and the local save system for the game. PassengerTry seats the
 * player in the nearest eligible peer's vehicle by setting pasOf. PassengerTick then holds the
 * player's position on the driver each frame, handles aiming and firing, and calls PasExit to set
 * the player back down on foot. The save side first picks a root folder once: an AppData folder
 * when it can be written to, else the program folder. On the first run with an empty root it
 * copies the newest old saves found on disk. SaveSlot and LoadSlot turn game state into key=value
 * lines and back, and RefreshSlots and SlotMenuInput drive the three-slot screen.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;

namespace GasyCity{
internal partial class Game{
    // ---- passager d'un autre joueur en reseau ----
    bool PassengerTry()
    {
        // Boarding is offered only in network play, never while the jet is on, and never when
        // already a passenger (pasOf non-zero).
        if(!netOn||jetOn||pasOf!=0)return false;
        // Nearest-candidate search: bd starts at 30, so a peer must be closer than 30 units to be
        // offered at all.
        NetPlayer best=null;float bd=30;
        foreach(NetPlayer np in netPeers.Values){
            // Skips peers who are inside, bots, vehicles with no passenger seat, and carType
            // values past the end of CT, so CT[best.carType] below is in range.
            if(np.inside||IsBot(np)||!PasSeat(np.carType)||np.carType>=CT.Length)continue;
            if(np.carType==5&&np.alt>3)continue; // deja en l'air
            // Distance is measured from a point 4 units above the player (py-4), not from px,py
            // itself.
            float dd=U.Dist(np.x,np.y,px,py-4);
            if(dd<bd){bd=dd;best=np;}
        }
        if(best==null)return false;
        // A driver takes only one passenger: if any peer already has pasOf equal to best.id,
        // boarding is refused.
        foreach(NetPlayer o in netPeers.Values)
            if(o.pasOf==best.id){
                // The seat-taken message is set only when no other prompt is already set this
                // frame.
                if(string.IsNullOrEmpty(prompt))prompt="La place passager de "+best.name+" est deja prise";
                return false;
            }
        prompt="[F] Monter avec "+best.name+" (passager du "+CT[best.carType].name+")";
        // Until F (key 70) is pressed, the function only shows the prompt and returns false.
        if(!Hit(70))return false;
        // Clears the F press once boarding is accepted, so the same press is not also read as the
        // F-to-exit press.
        hit[70]=false;
        // Boarding moves the player onto the driver's position at once, before the first
        // PassengerTick.
        pasOf=best.id;px=best.x;py=best.y;
        Say("Tu montes avec "+best.name+" ! Fleches = viser, ESPACE/CTRL = tirer par la fenetre, F = descendre.",Color.LightSkyBlue);
        return true;
    }
    bool PassengerTick(float dt)
    {
        // Returns false only when the player is not a passenger, and true on every frame it
        // handles, including frames that end in an exit.
        if(pasOf==0)return false;
        NetPlayer drv;
        // If network play stopped or the driver's id is no longer in netPeers, the player gets out
        // at their own position with angle 0.
        if(!netOn||!netPeers.TryGetValue(pasOf,out drv)){PasExit(px,py,0,"Le conducteur n'est plus la : tu descends.");return true;}
        // A driver with carType below zero or marked inside no longer has a vehicle, so the
        // passenger is set down beside the driver's last position and heading.
        if(drv.carType<0||drv.inside){PasExit(drv.x,drv.y,drv.ang,drv.name+" est descendu : tu descends aussi.");return true;}
        px=drv.x;py=drv.y;
        float ax=0,ay=0;
        // Virtual key codes: arrows plus both QWERTY and AZERTY letter layouts (A and Q for left,
        // W and Z for up) build the aim vector.
        if(Key(37)||Key(65)||Key(81))ax--;
        if(Key(39)||Key(68))ax++;
        if(Key(38)||Key(87)||Key(90))ay--;
        if(Key(40)||Key(83))ay++;
        if(ax!=0||ay!=0){
            // The aim angle keeps its last value while no key is held, because it is only updated
            // inside this branch.
            paim=(float)Math.Atan2(ay,ax);
            // The facing follows the stronger axis, and a tie goes to horizontal: up-left gives
            // ax=-1, ay=-1, so pdir=2 and paim=atan2(-1,-1), about -2.36.
            if(Math.Abs(ax)>=Math.Abs(ay))pdir=ax<0?2:3;else pdir=ay<0?1:0;
        }
        // The walk animation is held at frame 0 while seated.
        panim=0;
        // Weapons for which AutoW is true fire for as long as Space or Ctrl is held. Others fire
        // once per press.
        bool fire=AutoW(curW)?(Key(32)||Key(17)):(Hit(32)||Hit(17));
        // Only weapons with index 2 or higher can fire from the window.
        if(fire&&curW>=2)Fire(false);
        prompt="Passager de "+drv.name+"   [F] descendre   fleches = viser   ESPACE = tirer";
        if(Hit(70)){
            // The F press is refused while a driver with carType 5 is above altitude 3. The same
            // test is used in PassengerTry to reject boarding.
            if(drv.carType==5&&drv.alt>3)Say("Trop haut pour sauter ! Attends qu'il se pose.",Color.Orange);
            else PasExit(drv.x,drv.y,drv.ang,"Tu descends du vehicule de "+drv.name+".");
        }
        return true;
    }
    void PasExit(float cx,float cy,float ang,string msg)
    {
        // pasOf is cleared first, so the player is already off the seat when the message below is
        // shown.
        pasOf=0;
        bool placed=false;
        // Candidate sides relative to the vehicle heading: a quarter turn each way, behind, then
        // straight ahead.
        float[] sides={1.57f,-1.57f,3.14f,0f};
        for(int r=0;r<6&&!placed;r++)
            foreach(float sd in sides){
                // Six rings of growing radius, 16, 24 and so on up to 56. The first walkable spot
                // in ring order, then side order, is used.
                float dist=16+r*8;
                // Example: with ang 0 and the first side (1.57) at r=0, the point is about (cx,
                // cy+16+4). The +4 matches the offset used when measuring boarding distance.
                float nx=cx+(float)Math.Cos(ang+sd)*dist,ny=cy+(float)Math.Sin(ang+sd)*dist+4;
                if(Walk(nx,ny)){px=nx;py=ny;placed=true;break;}
            }
        // If none of the 24 candidates is walkable, the player is placed 14 units below the
        // vehicle centre without a walkability check.
        if(!placed){px=cx;py=cy+14;}
        pdir=0;
        Say(msg,Color.Silver);
    }
    string MyPassengers()
    {
        // Lists passengers only while the local player is driving (pcar set) in network play.
        // Otherwise it returns an empty string, which PasHud reads as nothing to show.
        if(!netOn||pcar==null)return "";
        var names=new List<string>();
        foreach(NetPlayer np in netPeers.Values)if(np.pasOf==netId)names.Add(np.name);
        return string.Join(", ",names.ToArray());
    }
    string PasNames(NetPlayer drv)
    {
        string s="";
        // Builds " + name" for each peer riding with drv, skipping drv itself. Example: one
        // passenger Ana gives " + Ana".
        foreach(NetPlayer np in netPeers.Values)if(np.pasOf==drv.id&&np.id!=drv.id)s=s+" + "+np.name;
        // The local player is not in netPeers, so they are added as TOI when riding with this
        // driver.
        if(pasOf==drv.id)s+=" + TOI";
        return s;
    }
    void PasHud(Graphics g,float s,int dx,int dy,int dw)
    {
        // Nothing is drawn on the title screen.
        if(title)return;
        string mine=MyPassengers();
        // While the jet is on, the own-passengers line is drawn lower (30 instead of 8, scaled by
        // s), off the top line.
        if(mine!="")Txt(g,"Passager : "+mine,fS,Color.FromArgb(120,200,255),dx+dw/2,dy+(jetOn?30:8)*s,1);
        NetPlayer drv;
        // The carType range check guards the CT index, since a driver's vehicle can change between
        // frames.
        if(pasOf!=0&&netPeers.TryGetValue(pasOf,out drv)&&drv.carType>=0&&drv.carType<CT.Length)
            Txt(g,"Passager de "+drv.name+" ("+CT[drv.carType].name+")",fS,Color.FromArgb(120,200,255),dx+dw/2,dy+8*s,1);
    }
    // ---- secours de sauvegarde : le profil ne doit pas se perdre silencieusement ----
    //  1) racine DUR du PC (%AppData%) essayee en premier : l'historique ne depend
    //     ni du dossier du programme ni du changement d'appareil ;
    //  2) repli sur le dossier du programme si %AppData% est inaccessible ;
    //  3) migration : au premier demarrage sur une racine vide, on copie les dernieres
    //     sauvegardes trouvees sur la machine, profil et appareil ;
    //     jamais d'ecrasement d'une racine deja pleine.
    static string PcSaveRoot(){
        // Any failure to create the folder or to write and delete a probe file falls back to the
        // program folder. Migration is then skipped for that run.
        string d;
        try{
            d=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),"GasyCity");
            Directory.CreateDirectory(Path.Combine(d,"sauvegardes"));
            File.WriteAllText(Path.Combine(d,"test.tmp"),"ok");File.Delete(Path.Combine(d,"test.tmp"));
        }catch{return AppDomain.CurrentDomain.BaseDirectory;}
        // Migration errors are swallowed so that a failed copy still leaves a usable save root.
        try{MigrateOld(d);}catch{}
        return d;
    }
    /// <summary>
    /// Returns the latest write time among emplacement*.sav files. DateTime.MinValue means no slot
    /// file was found or the folder could not be read.
    /// </summary>
    static DateTime NewestSave(string dir){DateTime best=DateTime.MinValue;try{
        foreach(string f in Directory.GetFiles(Path.Combine(dir,"sauvegardes"),"emplacement*.sav"))
            {DateTime t=File.GetLastWriteTime(f);if(t>best)best=t;}}catch{}return best;}
    static void FindOld(string dir,int depth,List<string> found)
    {   if(depth<0 || found.Count>40)return;
        try{
            // A folder counts only if it has a sauvegardes subfolder holding at least one slot
            // file.
            if(Directory.Exists(Path.Combine(dir,"sauvegardes")) && NewestSave(dir)>DateTime.MinValue)found.Add(dir);
            if(depth==0)return;
            foreach(string sub in Directory.GetDirectories(dir)){
                string nm=Path.GetFileName(sub).ToLowerInvariant();
                // Hidden and system-like folders (names starting with . or $, appdata, windows,
                // program files, node_modules) are not walked into.
                if(nm.StartsWith(".")||nm.StartsWith("$")||nm=="appdata"||nm=="windows"||nm=="node_modules"||nm=="program files"||nm=="program files (x86)")continue;
                FindOld(sub,depth-1,found);
            }
        }catch{}
    }
    static void MigrateOld(string fixe){
        // racines fouillees : parent du programme, Bureau, Telechargements et Documents de l'utilisateur (OneDrive inclus)
        string exe=AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\');
        string home=Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        // Roots that do not exist, such as a missing OneDrive folder or the localized downloads
        // folder, are filtered out later.
        var roots=new List<string>{
            Path.GetDirectoryName(exe),
            Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
            Path.Combine(home,"Downloads"),Path.Combine(home,"Telechargements"),
            Environment.GetFolderPath(Environment.SpecialFolder.Personal),
            Path.Combine(home,"OneDrive","Desktop"),Path.Combine(home,"OneDrive","Bureau"),
            Path.Combine(home,"OneDrive","Documents")
        };
        MigrateOld(fixe,exe,roots);
    }
    public static string TestMigrate(string fixe,string exe,string root){
        // Runs migration against a single root and returns the source folder used, or null when
        // nothing was copied.
        MigratedFrom=null;MigrateOld(fixe,exe,new List<string>{root});return MigratedFrom;}
    static void MigrateOld(string fixe,string exe,List<string> roots){
        string marker=Path.Combine(fixe,"recuperation.txt");
        // Runs only once per root: a marker file or any existing slot save in the target stops it,
        // so a filled root is never overwritten.
        if(File.Exists(marker) || NewestSave(fixe)>DateTime.MinValue)return;
        var found=new List<string>();
        // The program folder itself is checked at depth 0, meaning only its own sauvegardes folder
        // is looked at.
        FindOld(exe,0,found);   // ancienne version : dossier du programme
        // Each root is searched up to 3 folder levels below it.
        foreach(string r in roots)if(!string.IsNullOrEmpty(r)&&Directory.Exists(r))FindOld(r,3,found);
        string src=null;DateTime best=DateTime.MinValue;
        foreach(string d in found){
            string same=d.TrimEnd('\\');
            // The target root is compared case-insensitively without a trailing backslash, so it
            // is never picked as its own source.
            if(same.Equals(fixe.TrimEnd('\\'),StringComparison.OrdinalIgnoreCase))continue;
            DateTime nd=NewestSave(d);
            // The source is the found folder with the most recent slot save. A tie keeps the first
            // one found.
            if(nd>best){best=nd;src=d;}
        }
        if(src!=null){
            // Every file in the source sauvegardes folder is copied, not just slot files, and
            // existing files with the same name are overwritten.
            foreach(string f in Directory.GetFiles(Path.Combine(src,"sauvegardes")))
                File.Copy(f,Path.Combine(fixe,"sauvegardes",Path.GetFileName(f)),true);
            foreach(string side in new[]{"profil.txt","achats.txt"})
                if(File.Exists(Path.Combine(src,side)))File.Copy(Path.Combine(src,side),Path.Combine(fixe,side),true);
            // appareil : le plus ancien fichier trouve, avec les achats de son dossier
            string bestApp=null;DateTime bt=DateTime.MaxValue;
            foreach(string d in found){string f=Path.Combine(d,"appareil.txt");
                // Unlike the saves, appareil.txt is taken from the folder where its creation time
                // is oldest, across all found folders.
                if(File.Exists(f)){DateTime t=File.GetCreationTime(f);if(t<bt){bt=t;bestApp=f;}}}
            if(bestApp!=null){File.Copy(bestApp,Path.Combine(fixe,"appareil.txt"),true);
                string buysFile=Path.Combine(Path.GetDirectoryName(bestApp),"achats.txt");
                // This achats.txt replaces any achats.txt copied above from the save source.
                if(File.Exists(buysFile))File.Copy(buysFile,Path.Combine(fixe,"achats.txt"),true);}
            MigratedFrom=src;
        }
        // The marker is written even when nothing was found, so the disk search never runs again
        // for this root.
        File.WriteAllText(marker,src!=null?("Sauvegardes recuperees le "+DateTime.Now+" depuis : "+src)
            :("Aucune ancienne sauvegarde trouvee ("+DateTime.Now+")"));
    }
    // ---- sauvegarde : jusqu'a 3 emplacements dans le dossier "sauvegardes" du jeu ----
    static string SaveRoot(){if(SaveRootOverride!=null)return SaveRootOverride;if(pcRoot==null)pcRoot=PcSaveRoot();return pcRoot;}
    static string SaveDir(){string d=Path.Combine(SaveRoot(),"sauvegardes");Directory.CreateDirectory(d);return d;}
    /// <summary>
    /// Slot indexes are 0-based, so slot 0 is stored as emplacement1.sav.
    /// </summary>
    static string SlotPath(int i){return Path.Combine(SaveDir(),"emplacement"+(i+1)+".sav");}
    /// <summary>
    /// Invariant culture keeps decimal points as '.', matching the invariant parsing in Fl and In.
    /// </summary>
    static string Inv(object v){return Convert.ToString(v,System.Globalization.CultureInfo.InvariantCulture);}
    public bool SaveSlot(int i)
    {
        try{
            System.Text.StringBuilder sb=new System.Text.StringBuilder();
            // Each value is written as one key=value line, with invariant formatting applied
            // through Inv.
            Action<string,object> put=delegate(string k,object v){sb.Append(k).Append('=').Append(Inv(v)).Append('\n');};
            put("version",2);
            put("ctG",ctG);put("ctQ",ctQ);put("ctTo",ctTo);
            put("ctReward",ctReward);put("ctDeadline",ctDeadline);
            put("date",DateTime.Now.ToString("dd/MM/yyyy HH:mm"));
            // While driving, the car's position is saved as the player's position, because
            // LoadSlot places a saved car at the player's position.
            float spx=pcar!=null?pcar.x:px,spy=pcar!=null?pcar.y:py;
            put("zone",w.Zone(spx,spy));                 // apercu visible sur l'ecran de sauvegarde
            put("px",spx);put("py",spy);
            put("health",health);put("hunger",hunger);put("thirst",thirst);
            put("money",money);put("oddDay",oddDay);put("oddCount",oddCount);put("mangoes",mangoes);
            put("wanted",wanted);put("time",time);put("day",day);put("diff",diff);
            var hw=new List<string>();var am=new List<string>();
            for(int j=0;j<10;j++){hw.Add(hasW[j]?"1":"0");am.Add(Inv(ammo[j]));}
            var iv=new List<string>();for(int j=0;j<21;j++)iv.Add(Inv(inv[j]));
            put("inv",string.Join(",",iv.ToArray()));
            var st=new List<string>();for(int j=0;j<21;j++)st.Add(Inv(stash[j]));
            put("stash",string.Join(",",st.ToArray()));
            put("momDay",momDay);
            put("hchest",ChestsSave());
            // Station fuel values are truncated to whole numbers when saved.
            if(stationFuel!=null){var fu=new List<string>();foreach(float fn in stationFuel)fu.Add(Inv((int)fn));put("stfuel",string.Join(",",fu.ToArray()));}
            if(ownedCar!=null && !ownedCar.wreck){
                // The owned car is stored as a flag when it is the one being driven. Otherwise it
                // is stored as "type;variant;x;y;hp;fuel", with whole-number values that LoadSlot
                // parses back.
                if(ownedCar==pcar)put("carowned",1); // la voiture possedee est celle qu'on conduit
                else put("own",ownedCar.type+";"+ownedCar.variant+";"+(int)ownedCar.x+";"+(int)ownedCar.y+";"+(int)ownedCar.hp+";"+(int)ownedCar.fuel);
            }
            put("delCount",delCount);put("delEarned",delEarned); // metier Rider
            DouSave(put); // metier Douanes
            BSave(put); // metier Boxeur
            // trading : solde, mise et risque
            put("tradeBal",tradeBal);put("tradeIn",tradeIn);put("tradeRisk",tradeRisk);
            put("mIdx",mIdx); // valeur de l'indice
            put("hasW",string.Join(",",hw.ToArray()));
            put("ammo",string.Join(",",am.ToArray()));
            put("curW",curW);
            put("jet",hasJet?1:0);put("jetFuel",(int)jetFuel);
            put("bank",bankMoney);put("robbedDay",robbedDay);put("contract",contract?1:0);
            put("totalSolved",totalSolved);put("totalEarned",totalEarned);put("totalErrors",totalErrors);
            put("solvedToday",solvedToday);put("earnedToday",earnedToday);put("workDay",workDay);put("primeDay",primeDay);
            // The current car is saved only if it is not a wreck. Its fuel is written separately
            // below as carfuel.
            if(pcar!=null && !pcar.wreck){
                put("car",pcar.type);put("carv",pcar.variant);put("carhp",pcar.hp);put("carang",pcar.ang);
            }
            var stk=new List<string>();
            // The 13x6 stock grid is written row by row as 78 values. LoadSlot rebuilds it with
            // q/6 and q%6.
            for(int p=0;p<13;p++)for(int m=0;m<6;m++)stk.Add(Inv((int)stock[p,m]));
            put("stocks",string.Join(",",stk.ToArray()));
            var ch=new List<string>();for(int m=0;m<6;m++)ch.Add(Inv(cargo[m]));
            put("cargo",string.Join(",",ch.ToArray()));
            put("fields",fields);put("harvest",(int)harvest);
            if(pcar!=null)put("carfuel",(int)pcar.fuel);
            var lw=new List<string>();
            foreach(Pickup pk in picks)
                if(pk.wt>0)lw.Add(Inv((int)pk.x)+":"+Inv((int)pk.y)+":"+pk.wt);
            put("wpicks",string.Join(";",lw.ToArray()));
            File.WriteAllText(SlotPath(i),sb.ToString(),System.Text.Encoding.UTF8);
            // RefreshSlots runs after writing so the slot screen shows the new summary.
            Say("Partie sauvegardee (emplacement "+(i+1)+")",Color.LightGreen);RefreshSlots();return true;
        }catch(Exception ex){Program.Log(ex);Say("Erreur : impossible de sauvegarder.",Color.Salmon);return false;}
    }
    static Dictionary<string,string> ReadSlot(int i)
    {
        try{
            string p=SlotPath(i);if(!File.Exists(p))return null;
            var d=new Dictionary<string,string>();
            foreach(string line in File.ReadAllLines(p,System.Text.Encoding.UTF8)){
                int k=line.IndexOf('=');
                // Splits at the first '=', so values may themselves contain '='. Lines without a
                // key are ignored, and a repeated key keeps its last value.
                if(k>0)d[line.Substring(0,k)]=line.Substring(k+1);}
            return d;
        }catch{return null;}
    }
    static float Fl(Dictionary<string,string> d,string k,float def){string s;float v;
        // A missing or unparsable key returns def, so older saves load with defaults.
        return d.TryGetValue(k,out s)&&float.TryParse(s,System.Globalization.NumberStyles.Float,System.Globalization.CultureInfo.InvariantCulture,out v)?v:def;}
    static int In(Dictionary<string,string> d,string k,int def){string s;int v;
        return d.TryGetValue(k,out s)&&int.TryParse(s,System.Globalization.NumberStyles.Integer,System.Globalization.CultureInfo.InvariantCulture,out v)?v:def;}
    public bool LoadSlot(int i)
    {
        var d=ReadSlot(i);
        if(d==null){Say("Cet emplacement est vide.",Color.Salmon);return false;}
        try{
            // NewGame resets everything first, and only keys present in the save override those
            // defaults.
            NewGame();
            int ver=In(d,"version",1);
            // Version 1 saves use a shifted origin, so their coordinates get these offsets.
            // Version 2 and later use offsets of 0.
            int dx=ver<2?3760:0, dy=ver<2?2400:0; // monde reancre : anciennes remises a niveau
            // The default is px-dx so that a missing key gives back NewGame's position. Example: a
            // version 1 save with px=100 loads at 3860.
            px=Fl(d,"px",px-dx)+dx;py=Fl(d,"py",py-dy)+dy;
            ctG=In(d,"ctG",-1);ctQ=In(d,"ctQ",0);ctTo=In(d,"ctTo",0);
            ctReward=In(d,"ctReward",0);ctDeadline=Fl(d,"ctDeadline",0);
            // A contract whose ctTo is 13 or more is dropped by setting ctG to -1.
            if(ctTo>=13)ctG=-1; // contrat deja complet : on repart propre
            health=Fl(d,"health",100);hunger=Fl(d,"hunger",85);thirst=Fl(d,"thirst",85);
            money=In(d,"money",5000);oddDay=In(d,"oddDay",-1);oddCount=In(d,"oddCount",0);oddDone.Clear();mangoes=In(d,"mangoes",0);
            wanted=In(d,"wanted",0);time=Fl(d,"time",8*60);day=In(d,"day",1);diff=In(d,"diff",diff);
            string s;
            if(d.TryGetValue("inv",out s)){string[] p=s.Split(',');
                // Each inventory count is clamped to 0..20. Entries missing from a shorter list
                // keep their NewGame values.
                for(int i2=0;i2<21&&i2<p.Length;i2++){int.TryParse(p[i2],out inv[i2]);inv[i2]=Math.Max(0,Math.Min(20,inv[i2]));}}
            if(d.TryGetValue("hasW",out s)){string[] p=s.Split(',');
                for(int i2=0;i2<10&&i2<p.Length;i2++)hasW[i2]=p[i2]=="1";}
            // Weapon 0 is always owned, so curW can fall back to it on the next line.
            hasW[0]=true;
            if(d.TryGetValue("ammo",out s)){string[] p=s.Split(',');
                for(int i2=0;i2<10&&i2<p.Length;i2++)int.TryParse(p[i2],out ammo[i2]);}
            // A weapon index out of range or not owned resets the current weapon to 0.
            curW=In(d,"curW",0);if(curW<0||curW>=10||!hasW[curW])curW=0;
            hasJet=In(d,"jet",0)==1;jetFuel=Math.Max(0,Math.Min(100,In(d,"jetFuel",100)));jetOn=false;jetAlt=0;
            stash=new int[21];
            if(d.TryGetValue("stash",out s)){string[] p=s.Split(',');
                for(int i2=0;i2<21&&i2<p.Length;i2++){int.TryParse(p[i2],out stash[i2]);stash[i2]=Math.Max(0,stash[i2]);}}
            momDay=In(d,"momDay",-1);
            d.TryGetValue("hchest",out s);ChestsLoad(s);
            // Default station stocks are set before stfuel is read, so a save without stfuel still
            // has values.
            InitStations(); // stocks par defaut : une ancienne sauvegarde n'en a pas
            if(d.TryGetValue("stfuel",out s)){string[] p=s.Split(',');
                for(int i2=0;i2<stationFuel.Length&&i2<p.Length;i2++){int v2;if(int.TryParse(p[i2],out v2))stationFuel[i2]=Math.Max(0,Math.Min(100,v2));}}
            DouLoad(d); // metier Douanes : le type du coffre est sauvegarde
            BLoad(d); // metier Boxeur
            delCount=In(d,"delCount",0);delEarned=In(d,"delEarned",0);delOn=false; // pas de livraison en cours
            tradeBal=Math.Max(0.0,Fl(d,"tradeBal",0));tradeIn=Math.Max(0.0,Fl(d,"tradeIn",0));tradeRisk=Math.Max(0,Math.Min(2,In(d,"tradeRisk",1)));
            mIdx=Math.Max(50f,Fl(d,"mIdx",1000));
            lastTick=-1;idxHist.Clear();balHist.Clear(); // graphes : repartent du compte charge
            pcOpen=false; // le PC est ferme au chargement
            // If item 16 is in neither the inventory nor the stash, one is given back.
            if(inv[16]==0 && stash[16]==0)inv[16]=1; // ancienne sauvegarde : l'objet manquant est rendu
            bankMoney=In(d,"bank",0);robbedDay=In(d,"robbedDay",-1);
            contract=In(d,"contract",0)==1;
            totalSolved=In(d,"totalSolved",0);totalEarned=In(d,"totalEarned",0);totalErrors=In(d,"totalErrors",0);
            solvedToday=In(d,"solvedToday",0);earnedToday=In(d,"earnedToday",0);workDay=In(d,"workDay",-1);primeDay=In(d,"primeDay",-1);
            if(d.TryGetValue("stocks",out s)){string[] p=s.Split(',');
                // The flat list maps to stock[q/6, q%6]. Example: q=14 gives stock[2,2]. Values
                // that do not parse are skipped.
                for(int q=0;q<p.Length&&q<78;q++){int x;if(int.TryParse(p[q],out x))stock[q/6,q%6]=x;}}
            if(d.TryGetValue("cargo",out s)){string[] p=s.Split(',');
                for(int m=0;m<p.Length&&m<6;m++)int.TryParse(p[m],out cargo[m]);}
            fields=In(d,"fields",0);harvest=In(d,"harvest",0);
            // Pickups with wt above 0 are removed before saved ones are added, so they are not
            // doubled. Version 1 saves keep those with wt 10.
            if(ver<2)picks.RemoveAll(delegate(Pickup pk){return pk.wt>0&&pk.wt!=10;}); // ancienne version : lots mal places
            else picks.RemoveAll(delegate(Pickup pk){return pk.wt>0;});
            if(d.TryGetValue("wpicks",out s)&&s!=""){
                foreach(string lot in s.Split(';')){
                    string[] v=lot.Split(':');
                    // Entries with fewer than 3 fields are skipped. A field that is not a number
                    // throws, and the load then ends in the catch below.
                    if(v.Length>=3){Pickup pk=new Pickup();
                        pk.x=int.Parse(v[0],System.Globalization.CultureInfo.InvariantCulture)+dx;
                        pk.y=int.Parse(v[1],System.Globalization.CultureInfo.InvariantCulture)+dy;
                        pk.wt=int.Parse(v[2]);picks.Add(pk);}}}
            // The world is cleared before cars are rebuilt, and the camera is placed straight on
            // the player.
            cars.Clear();peds.Clear();parts.Clear();bullets.Clear();ride=null;rideState=0;ParkFixed();camX=px;camY=py;
            lastCar=null;pcar=null;
            int t=In(d,"car",-1);
            if(t>=0&&t<CT.Length){
                Car c=new Car();c.type=t;
                c.variant=Math.Min(In(d,"carv",0),Art.Car[t].Length-1);
                c.x=px;c.y=py;c.ang=Fl(d,"carang",0);c.hp=Fl(d,"carhp",CT[t].hp);
                // driver=2 marks the restored car as the one the player drives. Without carfuel it
                // starts at 80.
                c.driver=2;c.fuel=Fl(d,"carfuel",80); // la voiture de depart ne se remplit pas magiquement
                cars.Add(c);pcar=c;lastCar=c;
                if(In(d,"carowned",0)==1){c.owned=true;ownedCar=c;} // la voiture conduite est la voiture possedee
            }
            // ownedCar is kept only if the car being driven was restored as owned. A parked owned
            // car may set it again below.
            if(pcar==null || !pcar.owned)ownedCar=null; // pas de voiture possedee sans voiture conduite
            if(d.TryGetValue("own",out s)){ // voiture possedee garee ailleurs
                string[] o=s.Split(';');
                int ot,ov,ox,oy,ohp,ofu;
                if(o.Length>=6 && int.TryParse(o[0],out ot) && ot>=0 && ot<CT.Length
                   && int.TryParse(o[1],out ov) && int.TryParse(o[2],out ox) && int.TryParse(o[3],out oy)
                   && int.TryParse(o[4],out ohp) && int.TryParse(o[5],out ofu)){
                    Car oc=new Car();oc.type=ot;oc.variant=Math.Min(ov,Art.Car[ot].Length-1);
                    // The parked owned car gets the same version offset as the player, and its hp
                    // is at least 1.
                    oc.x=ox+dx;oc.y=oy+dy;oc.hp=Math.Max(1,ohp);
                    oc.fuel=ofu;oc.driver=0;oc.owned=true;
                    cars.Add(oc);ownedCar=oc;
                    if(lastCar==null)lastCar=oc;
                }
            }
            // 80 spawn calls fill the surroundings at once instead of over the next frames.
            for(int i2=0;i2<80;i2++)Spawn(true); // repeuple les alentours immediatement
            // immuneT=3 gives a short grace period after loading.
            started=true;title=false;paused=false;menuPage=0;overlayT=0;immuneT=3;msgs.Clear();
            Say("Partie chargee : jour "+day+", "+((int)(time/60)).ToString("00")+":"+((int)(time%60)).ToString("00"),Color.Gold);
            return true;
        }catch(Exception ex){Program.Log(ex);Say("Erreur : sauvegarde illisible.",Color.Salmon);return false;}
    }
    // ---- ecran Sauvegarder / Charger ----
    void RefreshSlots()
    {
        for(int i=0;i<3;i++){
            var d=ReadSlot(i);
            if(d==null)slotInfo[i]="Emplacement "+(i+1)+" :  (vide)";
            else{
                float t=Fl(d,"time",0); string z,dt;
                d.TryGetValue("zone",out z); d.TryGetValue("date",out dt); // endroit ou on etait
                slotInfo[i]="Emplacement "+(i+1)+" :  Jour "+In(d,"day",1)+"  "
                    +((int)(t/60)).ToString("00")+":"+((int)(t%60)).ToString("00")
                    +"  -  "+Fmt(In(d,"money",0)+In(d,"bank",0))+" Ar\n"
                    +(z??"")+"   ("+(dt??"")+")";
            }
        }
    }
    // tests : ouvre l'ecran de chargement sur le dernier emplacement
    public void TestOpenLoadMenu(){RefreshSlots();menuPage=3;slotSel=2;}

    // ---- navigation des ecrans de partie (Charger / Sauvegarder) + Quitter ----
    void SlotMenuInput()
    {
        // Four entries: slots 0 to 2 plus Quitter at index 3. Adding 3 modulo 4 moves up with
        // wraparound, so 0 goes to 3.
        if(Hit(38)||Hit(87)||Hit(90))slotSel=(slotSel+3)%4; // Haut
        if(Hit(40)||Hit(83))slotSel=(slotSel+1)%4;           // Bas
        if(Hit(27)||Hit(8)){menuPage=0;return;}              // Echap/Retour : retour au menu
        if(Hit(13)||Hit(32)||Hit(69)){ // Entree/Espace/E : valider
            if(slotSel==3){menuPage=0;return;} // Quitter
            // menuPage 2 is the save screen. Any other page that reaches this line loads.
            if(menuPage==2){SaveSlot(slotSel);return;}        // Sauvegarder
            // On a failed load the menu stays open. LoadSlot has already shown the error message.
            if(LoadSlot(slotSel)){menuSel=0;return;}          // Charger (reprend sur Play)
        }
    }
}
}
