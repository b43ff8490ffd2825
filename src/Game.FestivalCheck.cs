/*
 * Runs a scripted check of the dated festivals. It moves the clock to chosen days and minutes,
 * advances the game through the run callback, counts the special pedestrians and fireworks that
 * appear, and takes pictures through the shot callback. It then undoes all of it and returns a
 * text report. The file also limits how many cars keep the driven mark, and holds chat, journal
 * and damage-source state.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;

namespace GasyCity
{
    partial class Game
    {
        public string TestFestivals(Action<float> run, Action<string> shot)
        {
            string s="";
            // Day and time are saved here and written back at the end, so the test leaves the
            // running game's clock as it found it.
            int savD=day; float savT=time;
            s+="aujourd'hui : "+DateStr()+" -> "+NextFestival()+"\r\n";
            day=5; time=600; s+=DateStr()+" : Zoma = "+IsZoma()+", prix nourriture x"+FoodPriceMul()+"\r\n";
            day=6; time=660; TestGoto(FamPlace().X,FamPlace().Y+70);run(2f);
            int fc=0; Ped host=null;
            foreach(Ped p in peds) if(p.purpose==15){fc++;if(p.pi==0)host=p;}
            s+=DateStr()+" 11h : Famadihana = "+IsFamadihana()+", invites = "+fc+"\r\n";
            shot("fa_famadihana.png");
            if(host!=null){px=host.x+12;py=host.y+4;run(0.05f);s+="pres de l'hote : "+prompt+"\r\n";}
            day=118; time=600; TestGoto((w.stadeB.X+7)*16,(w.stadeB.Bottom+1)*16+4); run(3f);
            int so=0; foreach(Ped p in peds) if(p.purpose==14) so++;
            s+=DateStr()+" 10h : Independance = "+IsIndependence()+", soldats au defile = "+so+"\r\n";
            camY-=60f; shot("fb_defile.png");
            time=1230; run(6f);
            s+="20h30 : feux d'artifice en l'air = "+fw.Count+", rues interdites aux passants = "+StreetsEmpty(Hour())+" (sauf fete : "+IndependenceEvening()+")\r\n";
            camY-=60f; shot("fc_feux.png");
            // Pedestrians with purpose 14 or 15, the fireworks and both spawn flags are cleared,
            // so the normal festival logic can spawn them again later.
            peds.RemoveAll(p=>p.purpose>=14&&p.purpose<=15);fw.Clear();paradeSpawned=false;famSpawned=false;day=savD;time=savT;
            return s;
        }

        void MarkDriven(Car c)
        {
            // drivenN takes a strictly rising number, so a smaller value means the car was marked
            // earlier. The count includes c, but c is never picked as oldest. Example: marking a
            // 16th car gives n=16, so the car with the lowest drivenN loses its mark and 15
            // remain. Wrecks are neither counted nor unmarked.
            c.driven=true; c.drivenN=++drivenSeq;
            int n=0; Car oldest=null;
            foreach(Car o in cars)
                if(o.driven && !o.wreck){ n++; if(o!=c && (oldest==null||o.drivenN<oldest.drivenN)) oldest=o; }
            if(n>15 && oldest!=null) oldest.driven=false;
        }

        // ---------- discussion ----------
        int ctG=-1, ofG=-1, ofFrom=-1; float autoCd=3f;
    public List<ChatLine> chat=new List<ChatLine>(); HashSet<long> chatSeen=new HashSet<long>();
    string mySay="";
    public string hurtBy="";
    public List<JLine> journal=new List<JLine>();
    readonly object nativeLock=new object();
    }
}
