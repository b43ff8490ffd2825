/*
 * Draws the chat overlay and runs the church, the townspeople's jobs and the start of a
 * conversation, all on the shared Game state. ChatHud reads the chat list, the network peers and
 * the typing state to draw speech bubbles, recent lines and the input line. ChurchBld finds the
 * church once and caches it. ChurchTick, OpenChurch, WalkToChurch and TestChurch all use that
 * building's door as their anchor. Townspeople get a job and a first name from AssignJob the first
 * time TalkCitizen talks to them, and the rest of the conversation runs through OpenShop.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using WF = System.Windows.Forms;

namespace GasyCity {
  partial class Game {
    void ChatHud(Graphics g, float s, int dx, int dy, int dw, int dh) {
      // Nothing is drawn when the list is empty and the game is offline, but online peers' bubbles
      // still need drawing with an empty list.
      if (chat.Count == 0 && !netOn) return;
      // Indoor and outdoor bubbles use different coordinates, ipx/ipy and dix/diy against px/py
      // and x/y, so only one branch may run per frame.
      if (inside != null) {
        // en interieur : bulles au-dessus du perso (soi + les autres de la meme salle)
        if (mySayT > 0 && mySay != "") Bubble(g, mySay, SX(ipx, s, dx), SY(ipy - 30, s, dy), s);
        foreach (NetPlayer np in netPeers.Values) {
          if (np.sayT > 0 && !String.IsNullOrEmpty(np.say) && SameRoom(np))
            Bubble(g, np.name + " : " + np.say, SX(np.dix, s, dx), SY(np.diy - 38, s, dy), s);
        }
      }
      if (inside == null) {
        // dehors : bulles au-dessus du perso / vehicule (seulement ceux de la rue)
        if (mySayT > 0 && mySay != "") Bubble(g, mySay, SX(px, s, dx), SY(py - 30, s, dy), s);
        foreach (NetPlayer np in netPeers.Values) {
          if (np.sayT <= 0 || String.IsNullOrEmpty(np.say) || np.inside) continue;
          // Peers in a vehicle (carType 0 or more) get their bubble 24 units up instead of 38.
          Bubble(g, np.name + " : " + np.say, SX(np.x, s, dx), SY(np.y - (np.carType >= 0 ? 24 : 38), s, dy), s);
        }
      }
      // Bubbles are drawn even with the panel open, but the message list and input line are not.
      if (chatPanel) return; // versions plein-ecran gerees par le panneau
      // liste des messages (style menu)
      float by = dy + dh - (ChatTyping && HasKeyChars ? 128 : 118) * s;
      // The first loop only counts the lines to show so the online header can be sized before the
      // lines are drawn from the bottom up. When not typing, only lines younger than 5 seconds
      // count, at most 5 of them.
      int show = ChatTyping ? 12 : 5, shown = 0, skip = 0;
      for (int i = chat.Count - 1; i >= 0 && shown < show; i--) {
        if (ChatTyping || chat[i].t < 5f) shown++;
      }
      if (ChatTyping && netOn && shown > 0) { // en-tete du chat en ligne
        using (SolidBrush bg = new SolidBrush(Color.FromArgb(150, 8, 12, 20)))
          g.FillRectangle(bg, dx + 3 * s, by - (shown - 1) * 8.5f * s - 11 * s, dw * 0.55f, shown * 8.5f * s + 12 * s);
        Txt(g, InWorld ? "CHAT MONDE (tout le monde le voit)" : "CHAT DE LA PARTIE", fS, Color.FromArgb(200, 150, 200, 255), dx + 6 * s, by - (shown - 1) * 8.5f * s - 10 * s);
      }
      for (int i = chat.Count - 1; i >= 0 && skip < show; i--) {
        ChatLine c = chat[i];
        // Lines fade out over their last 0.8 seconds. For example, t = 4.6 gives (5 - 4.6) / 0.8 =
        // 0.5, so the text alpha is 127. Any line at 5 seconds or older gives 0 or less and is
        // skipped without using up a slot.
        float a = ChatTyping ? 1f : Math.Min(1f, (5f - c.t) / 0.8f);
        if (a <= 0) continue;
        if (!ChatTyping) { // fond translucide
          string tw = c.sys ? "+ " + c.text : c.who + " : " + c.text;
          var ms = g.MeasureString(tw, fS);
          using (SolidBrush bg = new SolidBrush(Color.FromArgb((int)(110 * a), 8, 12, 20)))
            g.FillRectangle(bg, dx + 4 * s, by - 0.5f * s, ms.Width + 4 * s, 8.5f * s);
        }
        // skip counts only the lines drawn, so at most show visible lines appear, newest at the
        // bottom.
        skip++;
        Color col = c.sys ? Color.FromArgb((int)(255 * a), 255, 110, 100)
                 : c.me ? Color.FromArgb((int)(255 * a), 200, 230, 255)
                 : Color.FromArgb((int)(255 * a), 255, 236, 150);
        Txt(g, c.sys ? "+ " + c.text : c.who + " : " + c.text, fS, col, dx + 6 * s, by);
        by -= 8.5f * s;
      }
      if (ChatTyping) {
        if (HasKeyChars) { // saisie acceptee du clavier reel
          float ty = dy + dh - 112 * s;
          using (SolidBrush bg = new SolidBrush(Color.FromArgb(200, 10, 14, 24)))
            g.FillRectangle(bg, dx + 4 * s, ty - 2 * s, dw * 0.6f, 12 * s);
          // The cursor blinks by flipping between "_" and a space on the low bit of cuSpin * 2.
          string shown2 = chatText + (((int)(cuSpin * 2) & 1) == 0 ? "_" : " ");
          Txt(g, "Message : " + shown2, fS, Color.White, dx + 8 * s, ty);
          Txt(g, "ENTREE : envoyer   Echap : annuler", fS, Color.Silver, dx + dw / 2, dy + dh - 12 * s, 1);
        } else {
          DrawKeyboard(g, s, dx, dy, dw, dh);
        }
      }
    }

    /// <summary>
    /// Joins every chat line as "who: text" with " | ", including system lines, so tests can read
    /// the whole chat.
    /// </summary>
    public string TestChatState() {
      List<string> lines = new List<string>();
      foreach (ChatLine c in chat) lines.Add(c.who + ": " + c.text);
      return String.Join(" | ", lines.ToArray());
    }

    // ====================== EGLISE / FIANGONANA (Mompera) ======================
    Bld ChurchBld() {
      // Scans blds once for kind 16 and caches the first match. If none is found it scans again on
      // every call.
      if (churchBld == null) {
        foreach (Bld b in blds) if (b.kind == 16) { churchBld = b; break; }
      }
      return churchBld;
    }
    // Messes : samedi et dimanche, 8h-12h et 15h-17h
    public static bool MassTime(float h) { return (h >= 8f && h < 12f) || (h >= 15f && h < 17f); }

    public void OpenChurch() {
      OpenShop("Fiangonana Andohalo - Mompera", delegate() {
        List<ShopItem> l = new List<ShopItem>();
        // The label is built when the menu is built, and the handler checks prayDay again, so one
        // prayer per day holds either way. Each prayer also moves time forward by 20.
        l.Add(new ShopItem(prayDay == day ? "Tu as deja prie aujourd'hui" : "Prier (vie +15, paix interieure)", 0, delegate() {
          if (prayDay == day) return false;
          prayDay = day; health = Math.Min(100, health + 15); time += 20; // prier prend du temps
          Say("Tu pries un moment en silence... Tu te sens apaise. (+15 vie)", Color.LightSkyBlue); return false;
        }));
        // Confession is offered only while wanted is above 0. It lowers it by one star, never
        // below 0, and resets wantedT.
        if (wanted > 0) l.Add(new ShopItem(confessDay == day ? "Tu t'es deja confesse aujourd'hui" : "Se confesser (-1 etoile de police)", 0, delegate() {
          if (confessDay == day) return false;
          confessDay = day; wanted = Math.Max(0, wanted - 1); wantedT = 0;
          Say("Mompera : \"Mandehana am-pilaminana, anaka.\" (Va en paix.) -1 etoile", Color.LightGreen); return false;
        }));
        // The offering is the only entry with a price and the only handler that returns true.
        l.Add(new ShopItem("Faire une offrande", 1000, delegate() {
          Say("Mompera : \"Misaotra ! Ho an'ny mahantra izany.\" (Pour les pauvres.)", Color.LightGreen); return true;
        }));
        l.Add(new ShopItem("Horaires des messes", 0, delegate() {
          Say("Messes : samedi et dimanche, 8h - 12h et 15h - 17h. Aujourd'hui : " + DateStr() + (IsWeekend() ? " (jour de messe !)" : " (pas de messe)"), Color.White);
          return false;
        }));
        // "Fermer" has no handler.
        l.Add(new ShopItem("Fermer", 0, null));
        return l;
      });
    }

    // Les fideles vont a l'eglise pour les messes (et en repartent apres)
    void ChurchTick(float dt) {
      // Everything depends on the church door, so the tick does nothing on a map without a church.
      Bld ch = ChurchBld();
      if (ch == null) return;
      PointF start = DoorFront(ch);
      float hr = Hour();
      float dPlace = U.Dist(px, py, start.X, start.Y);
      // Sonnerie annoncee (une fois par service)
      bool weekend = IsWeekend();
      // bellId is 1 in the half hour before 8h and 2 in the half hour before 15h, on weekends
      // only.
      int bellId = (weekend && hr >= 7.5f && hr < 8f) ? 1 : ((weekend && hr >= 14.5f && hr < 15f) ? 2 : 0);
      // bellKey remembers the last bell as day * 10 + bellId. For example, day 7 with the morning
      // bell gives 71, so each bell rings once per day, and only while the player is within 900 of
      // the door.
      int bellKeyNow = day * 10 + bellId;
      if (bellId > 0 && bellKey != bellKeyNow && dPlace < 900) {
        bellKey = bellKeyNow;
        Say("Dong... dong... Les cloches d'Andohalo sonnent : la messe va commencer !", Color.LightSkyBlue);
      }
      // Worshippers only come and go on weekends, while the player is within 520 of the door.
      if (!weekend || dPlace > 520) return;
      churchT -= dt;
      if (churchT > 0) return;
      // Spawning is throttled to one attempt every 1.2 seconds.
      churchT = 1.2f;
      // Arrivals run a little before and after each bell (7.4h to 8.3h, 14.4h to 15.3h).
      // Departures run in the first 0.6 hours after each mass ends.
      bool mass = (hr >= 7.4f && hr < 8.3f) || (hr >= 14.4f && hr < 15.3f);
      bool @out = (hr >= 12.0f && hr < 12.6f) || (hr >= 17.0f && hr < 17.6f);
      if (mass) {
        int here = 0;
        foreach (Ped p in peds) if (p.purpose == 12) here++;
        // No more than 10 purpose-12 pedestrians exist at once.
        if (here >= 10) return;
        for (int tries = 0; tries < 8; tries++) { // quelques essais pour trouver une place libre
          double a = rnd.NextDouble() * Math.PI * 2;
          float r = 150 + (float)rnd.NextDouble() * 150;
          float tx = start.X + (float)Math.Cos(a) * r;
          // Taking the absolute value of the sine keeps spawn points 40 or more units south of the
          // door, at 150 to 300 units away.
          float ty = start.Y + 40 + (float)Math.Abs(Math.Sin(a)) * r; // au sud de la porte
          // A spot is rejected when it is both on screen and within 120 of the player. Solid tiles
          // are rejected too. After 8 failed tries, nobody spawns this tick.
          if (!OffScreen(tx, ty) && U.Dist(tx, ty, px, py) < 120) continue;
          if (World.Solid(w.At((int)(tx / 16), (int)(ty / 16)))) continue;
          Ped q = NewPed(0, tx, ty);
          q.purpose = 12; q.state = 1; q.t = 0;
          if (rnd.Next(3) == 0) {
            string[] hs = new string[] { "Mankany am-piangonana aho. (Je vais a l'eglise.)", "Vite, la messe commence !", "Tonga ny fotoana ! (C'est l'heure !)" };
            q.say = hs[rnd.Next(hs.Length)]; q.sayT = 2;
          }
          peds.Add(q); break;
        }
      } else if (@out) {
        // Departing worshippers are plain pedestrians (purpose 0). New ones stop appearing once 6
        // are within 60 of the door.
        int nearOut = 0;
        foreach (Ped p in peds) if (p.purpose == 0 && U.Dist(p.x, p.y, start.X, start.Y) < 60) nearOut++;
        if (nearOut >= 6) return;
        Ped q = NewPed(0, start.X + rnd.Next(-8, 9), start.Y);
        q.state = 1; q.t = 2 + (float)rnd.NextDouble() * 2;
        // They leave heading south (vy = 1) with a small random sideways drift.
        q.vx = (float)(rnd.NextDouble() - 0.5); q.vy = 1f;
        if (rnd.Next(3) == 0) {
          string[] hs = new string[] { "Tsara ny toriteny androany. (Beau sermon aujourd'hui.)", "Amen ! A la semaine prochaine.", "Andao hisakafo ! (Allons manger !)" };
          q.say = hs[rnd.Next(hs.Length)]; q.sayT = 2.2f;
        }
        peds.Add(q);
      }
    }

    bool WalkToChurch(Ped p, float dt) {
      Bld ch = ChurchBld();
      // Without a church the purpose is cleared and false is returned. Every other path returns
      // true.
      if (ch == null) { p.purpose = 0; return false; }
      PointF d = DoorFront(ch);
      p.t += dt;
      float dx = d.X - p.x, dy = d.Y - p.y;
      float dist = (float)Math.Sqrt(dx * dx + dy * dy) + 0.001f;
      // The pedestrian is removed on reaching within 10 of the door or after 25 seconds of
      // walking. The 0.001 added above keeps the division safe at distance zero.
      if (dist < 10 || p.t > 25) { peds.Remove(p); return true; } // arrive (ou abandonne)
      float sp = 44f;
      float nx = p.x + dx / dist * sp * dt, ny = p.y + dy / dist * sp * dt;
      // If the diagonal step is blocked, it tries moving along each axis alone so the pedestrian
      // slides along obstacles.
      if (PedFree(nx, ny, false, p)) { p.x = nx; p.y = ny; }
      else if (PedFree(nx, p.y, false, p)) p.x = nx;
      else if (PedFree(p.x, ny, false, p)) p.y = ny;
      p.vx = dx / dist; p.vy = dy / dist; p.state = 1; p.animT += dt * sp * 0.2f;
      // The facing follows the larger axis of the direction: dir 2 or 3 for horizontal, 1 or 0 for
      // vertical.
      if (Math.Abs(p.vx) > Math.Abs(p.vy)) p.dir = p.vx < 0 ? 2 : 3; else p.dir = p.vy < 0 ? 1 : 0;
      return true;
    }

    public string TestChurch(Action<float> run, Action<string> shot) {
      string o = "";
      Bld ch = ChurchBld();
      if (ch == null) return "pas d'eglise !";
      PointF dr = DoorFront(ch);
      // The scenario overwrites day and time and puts them back before returning.
      int d0 = day; float t0 = time;
      day = 7; time = 7 * 60 + 35; // dimanche, 7h35 (avant le debut a 8h)
      TestGoto(dr.X, dr.Y + 90);
      // run(20) advances the game so the worshippers have time to spawn.
      run(20); // les fideles arrivent
      int here = 0;
      foreach (Ped p in peds) if (p.purpose == 12) here++;
      o += DateStr() + " " + Clock() + " : fideles en route vers l'eglise = " + here + "\r\n";
      shot("ea_eglise_dimanche.png");
      time = 9 * 60; TestEnter(16); run(0.1f);
      int inNow = 0;
      foreach (INpc n in inside.npcs) if (NpcPresent(n)) inNow++;
      o += "dimanche 9h, dans l'eglise : " + inNow + " personnes (dont le pretre)\r\n";
      shot("eb_messe.png");
      // Day 3 checks the weekday case: how many are in the church at 9h outside mass days.
      TestExit(); day = 3; time = 9 * 60; TestEnter(16); run(0.1f);
      int inWeek = 0;
      foreach (INpc n in inside.npcs) if (NpcPresent(n)) inWeek++;
      o += DateStr() + " 9h (semaine) : " + inWeek + " personne(s) dans l'eglise\r\n";
      shot("ec_eglise_semaine.png");
      TestExit(); day = d0; time = t0;
      return o;
    }

    // ====================== PEDESTRES: METIERS ======================
    void AssignJob(Ped p) {
      // Pixel positions are turned into tiles of 16 units.
      int x = (int)(p.x / 16), y = (int)(p.y / 16);
      bool town = w.InTown(x, y), city = World.InCity(x, y);
      bool nearPark = false;
      // The park check samples a 5x5 grid, every third tile within 6 tiles around.
      for (int dy = -6; dy <= 6 && !nearPark; dy += 3)
        for (int dx = -6; dx <= 6 && !nearPark; dx += 3) if (w.At(x + dx, y + dy) == 5) nearPark = true;
      bool docks = false;
      foreach (Point k in w.docks) if (Math.Abs(k.X - x) < 25 && Math.Abs(k.Y - y) < 25) docks = true;
      bool creative = U.Dist(x, y, World.NosyBe.X, World.NosyBe.Y) < 40 || U.Dist(x, y, World.Isalo.X, World.Isalo.Y) < 45
                      || U.Dist(x, y, World.Tsingy.X, World.Tsingy.Y) < 45 || w.rova.Contains(x, y);
      int r = rnd.Next(100);
      int job;
      // Special zones are checked in order: creative spots, then docks, then parks, each applying
      // to only part of the roll (r under 30 or 35). The remaining pedestrians fall through to the
      // city, town or country bags.
      if (creative && r < 30) job = rnd.Next(2) == 0 ? 13 : 11;
      else if (docks && r < 35) job = rnd.Next(2) == 0 ? 12 : 2;
      else if (nearPark && r < 30) job = 2;
      else if (city) {
        // Repeated entries weight the draw. In this bag, 4, 6, 3 and 10 each come up 2 times in
        // 13.
        int[] bag = new int[] { 4, 4, 5, 6, 6, 3, 3, 7, 8, 9, 10, 10, 13 };
        job = bag[rnd.Next(bag.Length)];
      } else if (town) {
        int[] bag = new int[] { 3, 3, 6, 4, 7, 8, 9, 10, 0, 5 };
        job = bag[rnd.Next(bag.Length)];
      } else {
        int[] bag = new int[] { 0, 0, 0, 1, 1, 9, 3 };
        job = bag[rnd.Next(bag.Length)];
      }
      p.job = job;
      // les etrangers portent un prenom etranger
      p.pname = job == 13 ? ForeignNames[rnd.Next(ForeignNames.Length)] : FirstNames[rnd.Next(FirstNames.Length)];
    }

    /// <summary>
    /// Jobs outside 0 to 16 fall back to "Habitant".
    /// </summary>
    public static string JobName(int j) { return j >= 0 && j < 17 ? JB.Name[j] : "Habitant"; }

    Ped NearCitizen(float r) {
      // best starts as null at distance r, so only pedestrians strictly closer than r count. With
      // nobody in range, the result is null.
      Ped best = null; float bd = r;
      foreach (Ped p in peds) {
        // Passengers, pedestrians of non-zero kind, state 2 or above, and purposes 10 and 4 are
        // skipped.
        if (p.kind != 0 || p.passenger || p.state >= 2 || p.purpose == 10 || p.purpose == 4) continue;
        float d = U.Dist(p.x, p.y - 4, px, py - 4);
        if (d < bd) { bd = d; best = p; }
      }
      return best;
    }

    public void TalkCitizen(Ped p) {
      // The organizer (purpose 15, pi 0) opens the famadihana instead of the usual menu.
      if (p.purpose == 15 && p.pi == 0) { // l'organisateur de la famadihana
        p.say = "Tongasoa eto amin'ny famadihana !"; p.sayT = 2;
        OpenFamadihana(); return;
      }
      // The job and name are assigned once, on first talk, and kept afterwards.
      if (p.job < 0) AssignJob(p);
      if (String.IsNullOrEmpty(p.pname)) p.pname = FirstNames[rnd.Next(FirstNames.Length)];
      // The pedestrian is stopped and then turned to face the player with the same rule as in
      // WalkToChurch.
      p.state = 0; p.t = 8; p.animT = 0;
      float dx2 = px - p.x, dy2 = py - p.y;
      if (Math.Abs(dx2) > Math.Abs(dy2)) p.dir = dx2 < 0 ? 2 : 3; else p.dir = dy2 < 0 ? 1 : 0;
      string[] hello = new string[] { "Manao ahoana !", "Salama tompoko !", "Akory aby ?", "Bonjour !" };
      p.say = p.job == 13 ? "Hello ! Bonjour !" : hello[rnd.Next(hello.Length)];
      p.sayT = 1.5f;
      // The menu closes over p, so CitizenMenu rebuilds its entries for this same pedestrian each
      // time.
      OpenShop(p.pname + " - " + JB.Name[p.job] + " (" + JB.Mg[p.job] + ")", delegate() { return CitizenMenu(p); });
    }
  }
}
