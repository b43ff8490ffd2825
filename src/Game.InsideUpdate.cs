/*
 * Runs the player's time inside buildings, called every frame. UpdateInside lowers the wanted
 * level over time, then gives input to only one thing, in this order: queued dialogue, the work
 * loop, an open shop, or walking. When walking, it handles exit and warp tiles and then checks the
 * tile the player faces with NpcAt and FurnAt to choose a prompt. Talk queues an NPC's lines and
 * stores an afterDlg callback, which runs only after the last line is dismissed, so shops open
 * after the greeting. Shop entries call Eat, Drink, Travel, Fly, the bank actions and Rob, which
 * all change the shared money, needs and police state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace GasyCity
{
    internal partial class Game
    {
        /// <summary>
        /// Clears iPrompt first, so a prompt shows only if this frame sets it again. Each early
        /// return skips movement and prompts for that frame.
        /// </summary>
        private void UpdateInside(float dt)
        {
            var I = inside; iPrompt = "";
            // While the alarm timer is above zero, the wanted level cannot drop.
            if (alarmT > 0f) alarmT -= dt;
            // police give up if you lay low for a while without being harassed
            if (wanted > 0 && alarmT <= 0f)
            {
                // wantedT grows 1.5 times faster than real time. When it passes the threshold for
                // the current difficulty, one star is removed and the timer restarts, so clearing
                // three stars takes three full periods with no alarm.
                wantedT += dt * 1.5f;
                if (wantedT > DDecay[diff])
                {
                    wanted--; wantedT = 0f;
                    Say(wanted == 0 ? "Caché ici, la police a perdu ta trace." : "La police perd ta trace...", Color.LightGreen);
                }
            }
            // Work takes over the frame only when no dialogue is queued, so messages raised during
            // work are read before input goes back to UpdateWork.
            if (working && dlg.Count == 0) { UpdateWork(dt); return; }
            if (dlg.Count > 0)
            {
                // Any of four keys dismisses the front line. The callback is copied and cleared
                // before it runs, so a callback that sets a new afterDlg does not have it cleared
                // afterwards.
                if (Hit(Keys.E) || Hit(Keys.Return) || Hit(Keys.Space) || Hit(Keys.Escape)) { dlg.Dequeue(); if (dlg.Count == 0 && afterDlg != null) { var a = afterDlg; afterDlg = null; a(); } }
                return;
            }
            // While a shop is open, the shop takes all input and the player does not move.
            if (shop != null) { ShopInput(); return; }
            // Tab moves to the next owned weapon slot, wrapping from 9 back to 0. The loop needs
            // at least one true entry in hasW.
            if (Hit(Keys.Tab)) { do { curW = (curW + 1) % 10; } while (!hasW[curW]); }
            // D1 to D9 select slots 0 to 8 and D0 selects slot 9. A key for a slot that is not
            // owned does nothing.
            for (int i = 0; i < 10; i++) if (Hit(i == 9 ? Keys.D0 : Keys.D1 + i) && hasW[i]) curW = i;
            float dx = 0, dy = 0;
            if (Key(Keys.Left) || Key(Keys.A) || Key(Keys.Q)) dx--;
            if (Key(Keys.Right) || Key(Keys.D)) dx++;
            if (Key(Keys.Up) || Key(Keys.W) || Key(Keys.Z)) dy--;
            if (Key(Keys.Down) || Key(Keys.S)) dy++;
            // The length of the input vector, used to normalise diagonal movement. For dx=1,
            // dy=-1, m is about 1.414, each component becomes about 0.707, and diagonal speed
            // matches straight speed.
            float m = (float)Math.Sqrt(dx * dx + dy * dy);

            // The player's cell uses 16-pixel tiles, measured at a point two pixels above ipy.
            int gx0 = (int)Math.Floor(ipx / 16f), gy0 = (int)Math.Floor((ipy - 2) / 16f);
            // When the player walks up in row 2 below a row-1 tile of type 5, x eases toward a
            // target worked out from the column. Each frame closes min(1, 12·dt) of the gap, so at
            // dt=0.05 it closes 60%.
            if (dy < 0 && gy0 == 2 && gx0 >= 0 && gx0 < I.w && I.t[gx0, 1] == 5)
                ipx += (gx0 * 16 + 8 - ipx) * Math.Min(1f, dt * 12);

            if (m > 0.1f)
            {
                dx /= m; dy /= m;
                // Speed is 95 pixels per second when CanRun allows it, otherwise 58.
                float spd = CanRun() ? 95 : 58;
                float nx = ipx + dx * spd * dt, ny = ipy + dy * spd * dt;
                // X and Y are tested separately, so when one axis is blocked the player still
                // slides along the other.
                if (IWalk(nx, ipy)) ipx = nx;
                if (IWalk(ipx, ny)) ipy = ny;
                // The walk animation advances in step with the distance covered, and is reset to 0
                // when the player stands still.
                panim += dt * spd * 0.19f;
                // Direction codes are 0 down, 1 up, 2 left and 3 right. When horizontal and
                // vertical input are equal, the vertical direction is used.
                if (Math.Abs(dx) > Math.Abs(dy)) pdir = dx < 0 ? 2 : 3; else pdir = dy < 0 ? 1 : 0;
            }
            else panim = 0;

            // The cell is worked out again after moving, so tile triggers use the new position.
            int gx = (int)Math.Floor(ipx / 16f), gy = (int)Math.Floor((ipy - 2) / 16f);
            // A type-4 tile leaves the room, either to the parent room at its stored position or
            // out of the building when there is no parent. The return stops any further use of the
            // room that was just left.
            if (gx >= 0 && gy >= 0 && gx < I.w && gy < I.h && I.t[gx, gy] == 4)
            {
                if (I.parent != null) GoRoom(I.parent, I.parentX, I.parentY, 0); else ExitBuilding();
                return;
            }
            // A type-5 tile looks up the warp in that column and arrives at the target's doorX,
            // two rows above its bottom. If no warp matches the column, nothing happens.
            if (gx >= 0 && gy >= 0 && gx < I.w && gy < I.h && I.t[gx, gy] == 5)
                foreach (var wp in I.warps) if (wp.x == gx) { GoRoom(wp.to, wp.to.doorX, wp.to.h - 2, 1); return; }
            // The exit prompt appears only on the door column, in the bottom two rows, while the
            // player presses down.
            if (gy >= I.h - 2 && gx == I.doorX && dy > 0) iPrompt = "Sortir";

            // Offset of the tile the player faces, taken from pdir. For example, pdir 3 gives (1,
            // 0).
            int fx = pdir == 2 ? -1 : pdir == 3 ? 1 : 0, fy = pdir == 0 ? 1 : pdir == 1 ? -1 : 0;
            int cx = gx + fx, cy = gy + fy;
            INpc n = NpcAt(cx, cy); Furn f = FurnAt(cx, cy);
            // If the tile in front holds furniture of type 10 or 15, the NPC one tile further in
            // the same direction is used instead, so the player can talk across that furniture.
            if (n == null && f != null && (f.type == 10 || f.type == 15)) n = NpcAt(cx + fx, cy + fy);
            // Facing an empty row-1 tile of type 5 shows the warp's destination name with a fixed
            // prefix removed. If several warps share the column, the last one sets the prompt.
            if (n == null && f == null && cy == 1 && cx >= 0 && cx < I.w && I.t[cx, 1] == 5)
                foreach (var wp in I.warps) if (wp.x == cx) iPrompt = "Entrer : " + wp.to.name.Replace("Cencotrincs - ", "");
            // An NPC prompt wins over a furniture prompt, and both replace the warp or exit prompt
            // set above.
            if (n != null) iPrompt = "[E] Parler : " + n.name;
            else if (f != null) iPrompt = "[E] Examiner : " + FU.Name(f.type);
            if (Hit(Keys.E) || Hit(Keys.Return) || Hit(Keys.Space))
            {
                // Before talking, the NPC turns to face the player, taking the opposite of pdir
                // (0↔1, 2↔3).
                if (n != null) { n.dir = pdir == 0 ? 1 : pdir == 1 ? 0 : pdir == 2 ? 3 : 2; Talk(n); }
                else if (f != null) UseFurn(f);
            }
        }
        /// <summary>
        /// Returns the first NPC on the tile that NpcPresent accepts. NPCs that are not present
        /// cannot be talked to here.
        /// </summary>
        INpc NpcAt(int x, int y) { foreach (var n in inside.npcs) if (n.tx == x && n.ty == y && NpcPresent(n)) return n; return null; }
        Furn FurnAt(int x, int y)
        {
            Furn hit = null;
            // Only solid furniture and types 21 and 43 count. A solid piece replaces any earlier
            // match, so the last solid piece wins, and a non-solid piece is kept only if nothing
            // has matched yet.
            foreach (var f in inside.furn) if ((f.solid || f.type == 21 || f.type == 43) && x >= f.x && x < f.x + f.w && y >= f.y && y < f.y + f.h && (hit == null || f.solid)) hit = f;
            // Fallback for row 1: the first furniture spanning that column and row 1 is returned,
            // whether it is solid or not.
            if (hit == null && y == 1) foreach (var f in inside.furn) if (x >= f.x && x < f.x + f.w && f.y <= 1 && f.y + f.h > 1) return f;
            return hit;
        }

        /// <summary>
        /// Adds the NPC's name in front of each of its lines, then the role decides which extra
        /// lines are added and which action runs after the dialogue.
        /// </summary>
        void Talk(INpc n)
        {
            var lines = new List<string>();
            foreach (var l in n.lines) lines.Add(n.name + " : " + l);
            switch (n.role)
            {
                case 21: // CAR SALESMAN
                    ShowDlg(lines.ToArray()); afterDlg = () => OpenCarShop(); break;
                case 23: // DELIVERY
                    ShowDlg(lines.ToArray()); afterDlg = () => OpenDelivery(); break;
                case 24: // PRIEST
                    ShowDlg(lines.ToArray()); afterDlg = () => OpenChurch(); break;
                case 27:
                    ShowDlg(lines.ToArray()); afterDlg = () => OpenDadarabe();  break;
                case 22: // MECHANIC
                    ShowDlg(lines.ToArray()); afterDlg = () => OpenRepair(); break;
                case 20: // MOM
                    // If the player has not eaten here today but both needs are already at FULL_AT
                    // or above, she refuses without setting momDay, so the meal is still available
                    // later that day.
                    if (momDay != day && hunger >= FULL_AT && thirst >= FULL_AT)
                    { ShowDlg("Neny : Efa voky ianao ? Hatramin'ny hariva ary ! (Tu n'as plus faim ? Garde de la place pour plus tard !)"); break; }
                    // The meal fills hunger and thirst to 100, and momDay limits it to once per
                    // day.
                    if (momDay != day) { momDay = day; hunger = 100; thirst = 100; ShowDlg("Neny : Tonga ihany ianao ! Vary sy romazava no nahandroiko. (Je t'ai fait du riz et du romazava.)", "Tu manges le repas de Neny... Faim et soif au maximum !", "Neny : Aza adino ny mamahana ny akoho ao an-tokotany ! (N'oublie pas les poulets dans la cour !)"); }
                    else { var s = new[] { "Neny : Efa nihinana ianao androany. Miverena rahampitso ! (Tu as deja mange, reviens demain.)", "Neny : Mitandrema amin'ny polisy, anaka ! (Fais attention a la police !)", "Neny : Ranges tes affaires dans le coffre, pas sous le lit !", "Neny : Ton lit est fait. Tu peux dormir et sauvegarder ici." }; ShowDlg(s[rnd.Next(s.Length)]); }
                    break;
                case 1: // Hotely - food
                    ShowDlg(lines.ToArray()); afterDlg = () => OpenShop("Hotely - Sakafo", () => new List<ShopItem>{
                        new ShopItem("Vary sy laoka (riz + plat)", 1500, ()=>Eat(50,5,"Vary sy laoka... matsiro be ! (delicieux)")),
                        new ShopItem("Mi-sao (nouilles sautees)", 2000, ()=>Eat(55,0,"Mi-sao bien chaud !")),
                        new ShopItem("Soupe chinoise", 1800, ()=>Eat(40,20,"Une bonne soupe chinoise.")),
                        new ShopItem("Kafe (cafe)", 300, ()=>Eat(0,12,"Un petit kafe bien sucre.")),
                        new ShopItem("Ranovola (eau de riz)", 100, ()=>Eat(0,30,"Ranovola, rafraichissant !")),
                        new ShopItem("Fermer", 0, null) }); break;
                case 2: // SuperMarket
                    ShowDlg(lines.ToArray()); afterDlg = () => OpenShop("Epicerie - Caisse", () => new List<ShopItem>{
                        new ShopItem("Rano (bouteille d'eau)  -> sac", 500, ()=>AddItem(3,1)),
                        new ShopItem("Mofo gasy  -> sac", 200, ()=>AddItem(2,1)),
                        new ShopItem("Biscuits  -> sac", 600, ()=>AddItem(4,1)),
                        new ShopItem("Soda bien frais  -> sac", 1000, ()=>AddItem(5,1)),
                        new ShopItem("Koba ravina  -> sac", 700, ()=>AddItem(7,1)),
                        new ShopItem("Kit de soin (+40 vie)  -> sac", 2500, ()=>AddItem(6,1)),
                        new ShopItem("Biere THB  -> sac", 3000, ()=>AddItem(9,1)),
                        new ShopItem("Fermer", 0, null) }); break;
                case 3: // Banky
                    ShowDlg(lines.ToArray()); afterDlg = () => OpenShop("Banky BRED", BankMenu); break;
                case 5: // Hospital HJRA
                    ShowDlg(lines.ToArray()); afterDlg = () => OpenShop("Hopitaly HJRA", () => new List<ShopItem>{
                        new ShopItem("Soins complets (vie 100%)", 1500, ()=>{ health=100; Say("Docteur : \"Salama tsara ianao izao !\" (Te voila en forme)",Color.LightGreen); return true; }),
                        new ShopItem("Vitamines (+20 vie)", 500, ()=>{ health=Math.Min(100,health+20); Say("+20 vie",Color.LightGreen); return true; }),
                        new ShopItem("Fermer", 0, null) }); break;
                case 6: // Police
                    ShowDlg(lines.ToArray()); afterDlg = () => OpenShop("Polisy", () => {
                        var l = new List<ShopItem>();
                        // The fine costs 2500 per star, so 3 stars cost 7500. Paying also resets
                        // both timers, so no leftover alarm carries over.
                        if (wanted > 0) l.Add(new ShopItem("Payer l'amende (efface " + wanted + " etoile(s))", 2500 * wanted, () =>
                        { wanted = 0; wantedT = 0; alarmT = 0; Say("Polisy : \"Mandehana ary, ary aza manao intsony !\" (Va, et ne recommence pas)", Color.LightGreen); return true; }));
                        // Closes the shop by setting shop to null, then shows the directions as
                        // dialogue.
                        l.Add(new ShopItem("Demander son chemin", 0, () => { ShowDlg("Polisy : Le marche Analakely est au centre. La banque BRED est juste a droite du marche.", "Polisy : L'armurerie est au nord-est, a Antanimena."); shop = null; return false; }));
                        l.Add(new ShopItem("Fermer", 0, null)); return l; });
                    break;
                case 7: // Armurerie
                    ShowDlg(lines.ToArray()); afterDlg = () => OpenShop("Armurerie", GunShopItems); break;
                case 8: // Taxi-brousse depart
                    ShowDlg(lines.ToArray());
                    // Most destinations go through OX/OY, which add 235 and 150, so Andasibe lands
                    // at (335, 184). The last three use absolute coordinates.
                    afterDlg = () => OpenShop("Gare routiere - Billets de taxi-brousse", () => new List<ShopItem>{
                        new ShopItem("Andasibe (foret, makis)", 3000, ()=>Travel("Andasibe",OX(100),OY(34),-1)),
                        new ShopItem("Moramanga", 2500, ()=>Travel("Moramanga",OX(198),OY(90),-1)),
                        new ShopItem("Toamasina (plage)", 5000, ()=>Travel("Toamasina",OX(212),OY(122),-1)),
                        new ShopItem("Antsirabe (rizieres)", 4000, ()=>Travel("Antsirabe",OX(118),OY(208),-1)),
                        new ShopItem("Morondava (baobabs)", 6000, ()=>Travel("Morondava",OX(22),OY(114),-1)),
                        new ShopItem("Fianarantsoa (RN7)", 8000, ()=>Travel("Fianarantsoa",356,438,-1)),
                        new ShopItem("Mahajanga (RN4)", 10000, ()=>Travel("Mahajanga",176,152,-1)),
                        new ShopItem("Toliara (Sud)", 14000, ()=>Travel("Toliara",184,472,-1)),
                        new ShopItem("Fermer",0,null) });
                    break;
                case 17: // Bar
                    ShowDlg(lines.ToArray());
                    afterDlg = () => OpenShop("Bar Kitonotono", () => new List<ShopItem>{
                        new ShopItem("THB (biere)", 3500, ()=>Drink(35,25,"Une THB bien fraiche ! Mazotoa !")),
                        new ShopItem("Toaka gasy (rhum local)", 1500, ()=>{ health=Math.Max(1,health-5); return Drink(10f,45,"Ouh ! Le toaka gasy, ca brule !"); }),
                        new ShopItem("Rhum arrange (vanille, litchi)", 2500, ()=>Drink(15,35,"Le rhum arrange maison... delicieux.")),
                        new ShopItem("Jus de fruits frais", 1000, ()=>Drink(40,0,"Un jus de mangue-passion bien frais.")),
                        new ShopItem("Soda", 1200, ()=>Drink(35,0,"Psshhht !")),
                        new ShopItem("Payer une tournee generale !", 15000, ()=>{ shop=null; ShowDlg("Toi : Tournee generale !!","Tout le bar : WOUUUUH !! Misaotra betsaka !!","Tu es la star de Kitonotono ce soir."); drunkT+=10f; return true; }),
                        new ShopItem("Fermer", 0, null) }); break;
                case 18: // DJ
                    ShowDlg(lines.ToArray());
                    afterDlg = () => OpenShop("DJ - Demander une chanson", () => new List<ShopItem>{
                        new ShopItem("Un salegy endiable", 500, ()=>{ Say("Le DJ envoie du salegy ! Tout le monde danse !",Color.Violet); return true; }),
                        new ShopItem("Du tsapiky du Sud", 500, ()=>{ Say("Tsapiky a fond ! Les guitares s'enflamment !",Color.Violet); return true; }),
                        new ShopItem("Un vieux hira gasy", 500, ()=>{ Say("Un hira gasy... les anciens applaudissent.",Color.Violet); return true; }),
                        new ShopItem("Fermer", 0, null) }); break;
                case 19: // Ivato pilot
                    ShowDlg(lines.ToArray());
                    afterDlg = () => OpenShop("Vols Ivato (avion)", () => new List<ShopItem>{
                        new ShopItem("Vol vers Toamasina", 15000, ()=>Fly("Toamasina",OX(212),OY(122))),
                        new ShopItem("Vol vers Antsiranana (Diego)", 30000, ()=>Fly("Antsiranana",371,44)),
                        new ShopItem("Vol vers Nosy Be", 35000, ()=>Fly("Nosy Be",(int)World.NosyBe.X,(int)World.NosyBe.Y+4)),
                        new ShopItem("Vol vers Mahajanga", 22000, ()=>Fly("Mahajanga",176,152)),
                        new ShopItem("Vol vers Toliara", 28000, ()=>Fly("Toliara",184,472)),
                        new ShopItem("Vol vers Fort-Dauphin", 32000, ()=>Fly("Taolagnaro",412,512)),
                        new ShopItem("Fermer", 0, null) }); break;
                case 12: // boss
                    // The boss adds a line that depends on the contract, then a second line that
                    // depends on the hour.
                    if (!contract) lines.Add(n.name + " : Tu veux travailler ici ? Passe d'abord a la salle RH (la porte tout a droite).");
                    else lines.Add(n.name + " : Le Bureau est a gauche, la Cantine et la salle de Pause au milieu, les RH a droite.");
                    // The hour ranges are before 9, 9–12, 12–13, 13–17 and after 17. At 12.5, for
                    // example, the cantine line is chosen.
                    double hh = Hour(); lines.Add(n.name + " : " + (hh < 9 ? "Les collegues arrivent, on commence a 9h !" : hh < 12 ? "Tout le monde est au bureau." : hh < 13 ? "C'est l'heure de manger, tout le monde est a la cantine." : hh < 17 ? "Tout le monde est au bureau." : "La journee est finie, les collegues sont rentres."));
                    ShowDlg(lines.ToArray()); break;
                case 13: // staff
                    // The score line appears only if the player worked today. At 20 or more
                    // correct answers it gives the praise text.
                    if (contract && workDay == day) lines.Add(n.name + " : Aujourd'hui tu as fait " + solvedToday + " calculs justes. " + (solvedToday >= 20 ? "Tsara be ! (Tres bien !)" : "Tu peux mieux faire !"));
                    if (!contract) lines.Add(n.name + " : Tu n'as meme pas de contrat ! File aux RH.");
                    ShowDlg(lines.ToArray()); break;
                case 14: // RH
                    ShowDlg(lines.ToArray()); afterDlg = () => OpenShop("Ressources Humaines", () => {
                        var l = new List<ShopItem>();
                        if (!contract) l.Add(new ShopItem("Signer le contrat de travail", 0, () =>
                        { contract = true; shop = null; ShowDlg("RH : Tongasoa ! Te voila employe chez Cencotrincs.", "RH : Ton poste est dans le Bureau : celui avec le post-it jaune.", "RH : 500 Ar par calcul juste. Horaires : 9h - 17h, pause de midi 12h - 13h. Bon courage !"); return false; }));
                        else
                        {
                        l.Add(new ShopItem("Fiche de paie", 0, () => { shop = null; ShowDlg("Fiche de paie - Cencotrincs",
                            "Aujourd'hui : " + (workDay == day ? solvedToday : 0) + " calculs justes, " + Fmt(workDay == day ? earnedToday : 0) + " Ar.",
                            "Total : " + totalSolved + " calculs justes, " + totalErrors + " erreurs, " + Fmt(totalEarned) + " Ar gagnes."); return false; }));
                        // Checked when the menu is built and captured by the item below: the
                        // player must have worked today, have at least 20 correct answers, and not
                        // have taken the bonus yet today.
                        bool canPrime = workDay == day && solvedToday >= 20 && primeDay != day;
                        l.Add(new ShopItem(canPrime ? "Toucher la prime du jour (+2 000 Ar)" : "Prime du jour (20 calculs justes requis)", 0, () =>
                        { if (!canPrime) { Say("RH : Fais au moins 20 calculs justes aujourd'hui.", Color.Salmon); return false; } primeDay = day; money += 2000; Say("Prime d'assiduite : +2 000 Ar !", Color.LightGreen); return false; }));
                        // Resigning only clears contract. The totals and today's counters stay as
                        // they are.
                        l.Add(new ShopItem("Demissionner", 0, () => { contract = false; shop = null; ShowDlg("RH : Dommage... Ton badge, s'il te plait. Au revoir !"); return false; }));
                        }
                        l.Add(new ShopItem("Fermer", 0, null)); return l; });
                    break;
                case 15: // Cafeteria
                    ShowDlg(lines.ToArray()); afterDlg = () => OpenShop("Cantine Cencotrincs (prix employes)", () => new List<ShopItem>{
                        new ShopItem("Vary sy henakisoa (riz + porc)", 800, ()=>Eat(45,5,"Vary sy henakisoa, comme a la maison !")),
                        new ShopItem("Vary sy tsaramaso (riz + haricots)", 600, ()=>Eat(40,5,"Bien nourrissant.")),
                        new ShopItem("Soupe de legumes", 400, ()=>Eat(20,15,"Une soupe bien chaude.")),
                        new ShopItem("Mofo gasy", 150, ()=>Eat(10f,0,"Un petit mofo gasy.")),
                        new ShopItem("Jus de goyave", 300, ()=>Eat(0,30,"Jus de goyave bien frais !")),
                        new ShopItem("Fermer", 0, null) }); break;
                default: ShowDlg(lines.ToArray()); break;
            }
        }

        /// <summary>
        /// Win chance is 30% if drunkT is above zero, otherwise 45%, and each game adds 15 to time.
        /// A win adds twice the bet to money.
        /// </summary>
        bool Billard(int bet)
        {
            double chance = drunkT > 0f ? 0.30 : 0.45; // a bit drunk -> harder shots
            time += 15f;
            if (rnd.NextDouble() < chance) { money += bet * 2; Say("Tu rentres la noire ! Gagne : +" + Fmt(bet) + " Ar", Color.LightGreen); }
            else Say("Rate... ton adversaire gagne. Perdu : -" + Fmt(bet) + " Ar", Color.Salmon);
            return true;
        }

        /// <summary>
        /// Thirst is capped at 100 and drunkT at 90, so 70 plus 35 gives 90. Unlike Eat, there is
        /// no TooFull check.
        /// </summary>
        bool Drink(float t, float drunk, string msg)
        {
            thirst = Math.Min(100, thirst + t);
            if(drunk>0) drunkT = Math.Min(90f, drunkT + drunk);
            Say(msg, Color.Violet); return true;
        }

        /// <summary>
        /// OX and OY shift map coordinates by fixed offsets that the travel menus use.
        /// </summary>
        static int OX(int x) { return x + 235; }
        static int OY(int y) { return y + 150; }
        /// <summary>
        /// Refuses when the player is wanted or holds slot 2 or higher. After a successful Travel,
        /// 60 is subtracted from time and the result wraps back into range with 1440, and old
        /// messages are cleared.
        /// </summary>
        bool Fly(string name, int tx, int ty)
        {
            if (wanted >= 1) { Say("Douane : Tsy afaka ! Tu es recherche par la police.", Color.Salmon); return false; }
            if (curW >= 2) { Say("Douane : Pas d'arme a feu en main dans l'aeroport ! (range-la : touche 1)", Color.Salmon); return false; }
            bool ok = Travel(name, tx, ty, -1);
            if (ok) { time -= 60f; if (time < 0) time += 1440; msgs.Clear(); Say("Vol Ivato - " + name + " : atterrissage en douceur. Bienvenue !", Color.Gold); }
            return ok;
        }

        private bool Eat(float h, float t, string msg)
        {
            // If TooFull refuses, nothing changes and false is returned.
            if (TooFull(h, t)) return false;
            hunger = Math.Min(100, hunger + h); thirst = Math.Min(100, thirst + t); Say(msg, Color.LightGreen); return true;
        }

        /// <summary>
        /// Labels show the balances at the moment the menu is built, while each action reads money
        /// and bankMoney when it runs.
        /// </summary>
        private List<ShopItem> BankMenu()
        {
            var l = new List<ShopItem>();
            // Moves all cash into the bank. The check stops empty or negative cash from being
            // deposited.
            l.Add(new ShopItem("Deposer tout (" + Fmt(money) + " Ar)", 0, () => { if (money <= 0) return false; bankMoney += money; Say("Depose : " + Fmt(money) + " Ar", Color.LightGreen); money = 0; return false; }));
            // Fixed 10,000 deposit, refused with a message when the player holds less.
            l.Add(new ShopItem("Deposer 10 000 Ar", 0, () => { if (money < 10000) { Say("Tu n'as pas 10 000 Ar sur toi.", Color.Salmon); return false; } money -= 10000; bankMoney += 10000; return false; }));
            // Fixed 10,000 withdrawal, refused when the bank balance is under 10,000.
            l.Add(new ShopItem("Retirer 10 000 Ar", 0, () => { if (bankMoney < 10000) { Say("Solde insuffisant.", Color.Salmon); return false; } bankMoney -= 10000; money += 10000; return false; }));
            l.Add(new ShopItem("Retirer tout (" + Fmt(bankMoney) + " Ar)", 0, () => { money += bankMoney; Say("Retire : " + Fmt(bankMoney) + " Ar", Color.LightGreen); bankMoney = 0; return false; }));
            // The robbery option appears only while a weapon in slot 2 or higher is held and the
            // bank has not been robbed today.
            if (curW >= 2 && robbedDay != day) l.Add(new ShopItem("!! BRAQUER LA BANQUE !!", 0, () => { Rob(); return false; }));
            l.Add(new ShopItem("Fermer", 0, null));
            return l;
        }

        /// <summary>
        /// Formats with N0 grouping, then turns comma or non-breaking-space separators into plain
        /// spaces, so 1234567 shows as "1 234 567".
        /// </summary>
        private static string Fmt(int v) { return v.ToString("N0").Replace(",", " ").Replace("\u00A0", " "); }

        private void Rob()
        {
            // rnd.Next(81) gives 0 to 80, so the loot is between 40,000 and 120,000. robbedDay
            // stops a second robbery the same day.
            int loot = (40 + rnd.Next(81)) * 1000; money += loot; robbedDay = day;
            // A 25-second alarm stops the wanted level from dropping until it runs out.
            alarmT = 25f;
            // Wanted is raised to at least 4 and never lowered, and the decay timer restarts.
            wanted = Math.Max(wanted, 4); wantedT = 0; immuneT = 0;
            shop = null; // ferme le menu en cours
            ShowDlg("Toi : HAUT LES MAINS ! Omeo ahy ny vola !! (Donne l'argent !)", "Guichetier : Aoka ! Aza mitifitra ! (Ne tirez pas !) ... *remplit un sac*", "Tu as vole " + Fmt(loot) + " Ar !  L'ALARME SONNE ! Fuis vite, la police arrive !");
            // NPCs with role 11 or 4 turn to direction 1.
            foreach (var p in inside.npcs) if (p.role == 11 || p.role == 4) p.dir = 1;
            // Sets shake to 4.
            shake = 4f;
        }
    }
}
