/*
 * Builds the menus that townspeople offer, chosen by each person's job, and runs the actions
 * behind the choices: buying items, cargo trade, banking, fines, repairs and odd jobs capped per
 * day. Odd jobs share the per-day state oddDay, oddCount and oddDone; OddReset clears it whenever
 * the day number changes, before any check reads it. Calendar helpers turn the day counter into a
 * weekday and a French date. Each evening, EveningTick gives idle citizens the walk-home purpose
 * (4), and WalkHome then moves them each frame until they are removed. After dark, SpawnThugs adds
 * thugs out of view, up to a cap that depends on where the player stands.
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
        /// Every menu starts with a chat entry and ends with a goodbye entry that has no action.
        /// Between them, the entries come from the ped's job. Each ShopItem takes a label, a price
        /// and a lambda that returns a bool. Job 15 shares job 3's menu, and a job with no case
        /// gets only the chat and goodbye entries.
        /// </summary>
        List<ShopItem> CitizenMenu(Ped p)
        {
            var list = new List<ShopItem> { new ShopItem("Discuter", 0, () => { CitizenLine(p); return false; }) };
            switch (p.job)
            {
                // The resale price of a rice sack is computed as (int)(Price(0,0) * 0.7 / 50),
                // with the fraction dropped, and then multiplied by 50. For example, a
                // Price of 1000 gives 700 / 50 = 14, so the entry costs 14 * 50. The
                // sack is only offered while cargo slot 0 holds fewer than 99.
                case 0: list.Add(new ShopItem("Acheter 3 oeufs (atody)", 900, () => AddItem(11, 3))); list.Add(new ShopItem("Acheter des mangues", 600, () => AddItem(0, 3))); list.Add(new ShopItem("L'aider aux rizieres (1 h, +3 000 Ar)" + JobLeft(p), 0, () => Work("rice_field", 60, 3000, 14f, 14f, "Dona Rizo : \"Misaotra {0} ! Voila +{1} Ar pour ta peine.\""))); if (cargo[0] < 99) list.Add(new ShopItem("Acheter 1 sac de riz (a revendre)", (int)(Price(0, 0) * 0.7f / 50) * 50, () => BuyCargo(0))); break;
                // The zebu quarter uses the same truncating formula as the rice sack, but on
                // Price(3, 2) and with a factor of 0.8.
                case 1: list.Add(new ShopItem("Acheter de la viande de zebu", 7000, () => AddItem(12, 1))); list.Add(new ShopItem("Garder ses zebus (1 h, +3 500 Ar)" + JobLeft(p), 0, () => Work("cattle_pen", 60, 3500, 14f, 16f, "Tonton Bongo : \"Veloma {0} ! Voila +{1} Ar.\""))); list.Add(new ShopItem("Acheter 1 quartier de zebu (a revendre)", (int)(Price(3, 2) * 0.8f / 50) * 50, () => BuyCargo(2))); break;
                case 2: list.Add(new ShopItem("Acheter 1 caisse de poisson (a revendre)", (int)(Price(2, 1) * 0.75f / 50) * 50, () => BuyCargo(1))); list.Add(new ShopItem("Acheter un poisson grille (manger)", 1500, () => Eat(30, 0, "Trondro natono... delicieux !"))); list.Add(new ShopItem("Partir a la peche avec lui (1 h)" + JobLeft(p), 0, () => OddJob(p, 60, 4000, 7, 12, "Tonton Vato : \"Arahaba, pecheur. Voici +{1} Ar de poisson fume.\""))); break;
                case 3: case 15:
                    list.Add(new ShopItem("Rano (eau)", 500, () => AddItem(3, 1)));
                    list.Add(new ShopItem("Mofo gasy", 300, () => AddItem(2, 1)));
                    list.Add(new ShopItem("Koba ravina", 800, () => AddItem(7, 1)));
                    list.Add(new ShopItem("Soda", 1200, () => AddItem(5, 1)));
                    if (inv[0] > 0) list.Add(new ShopItem("Lui vendre une mangue (+300 Ar)", 0, () => { inv[0]--; money += 300; return false; }));
                    break;
                case 4:
                    // The fine grows with the wanted level. At 2 stars it costs 16 000 Ar and
                    // drops the level to 1. It also resets wantedT, and Math.Max keeps the level
                    // from going below zero.
                    if (wanted > 0) list.Add(new ShopItem("Payer une amende au bureau (-1 etoile)", 8000 * wanted, () => { wanted = Math.Max(0, wanted - 1); wantedT = 0; Say("Le fonctionnaire tamponne ton dossier : -1 etoile.", Color.LightGreen); return true; }));
                    list.Add(new ShopItem("Faire legaliser un papier", 2000, () => Work("permit_bureau", 15, 0, 2, 2, "{0} tamponne et soupire : \"Voila.\" (+{1} Ar de frais)")));
                    list.Add(new ShopItem("Demander l'heure de fermeture", 0, () => { Say(Night(Hour()) ? "Le fonctionnaire ferme son guichet : \"Le bureau ouvre du lundi au samedi, 9h a 17h.\"" : "Le fonctionnaire regarde sa montre : \"Le guichet ferme a 17h, et c'est tous les soirs, meme le dimanche quand le caporal n'est pas la.\"", Color.White); return false; })); break;
                case 5:
                    // Say formats the amount before money is set to zero. Swapping those two steps
                    // would make the message report 0 Ar.
                    if (money > 0) list.Add(new ShopItem("Deposer tout ton liquide sur ton compte BRED (" + Fmt(money) + " Ar)", 0, () => { bankMoney += money; Say("Depose a la BRED : " + Fmt(money) + " Ar", Color.LightGreen); money = 0; return false; }));
                    // A withdrawal always takes exactly 20 000 Ar, so the entry appears only when
                    // the balance can cover the full amount.
                    if (bankMoney >= 20000) list.Add(new ShopItem("Retirer 20 000 Ar de ton compte", 0, () => { bankMoney -= 20000; money += 20000; Say("Retire : 20 000 Ar", Color.LightGreen); return false; }));
                    list.Add(new ShopItem("Conseil d'investissement", 0, () => { Say("\"Forex, actions : j'ai perdu des millions de mon compte... Ici, la regle c'est : place ton argent doucement, et ne le touche pas quand le marche plonge. Le proprietaire de cette BRED et moi, on a forge la compagnie ensemble. Tiens, prends ca.\"  (+2 000 Ar)", Color.Gold); money += 2000; return false; })); break;
                case 6:
                    list.Add(new ShopItem("Lui demander de te conduire quelque part", 0, () => { shop = null; OpenPhone(); return true; }));
                    list.Add(new ShopItem("Demander la route", 0, () =>
                    {
                        // This is a linear search for the point of interest nearest the player. If
                        // TW.POI is empty, best stays -1 and the reply falls back to a fixed
                        // direction.
                        int best = -1; float bd = 1e9f;
                        for (int i = 0; i < TW.POI.Length; i++) { float d = U.Dist(px, py, TW.POI[i][0], TW.POI[i][1]); if (d < bd) { bd = d; best = i; } }
                        string where = best >= 0 ? Way(TW.POI[best][0], TW.POI[best][1]) + " : " + TW.POI[best][2] : "au nord-est";
                        Say("\"Ici " + TW.Name[AreaOf(px, py)] + ". Fikambanana mpamily! Le plus proche, c'est " + where + ".\"", Color.White); return false;
                    })); break;
                case 7:
                    if (health < 100) list.Add(new ShopItem("Consultation (vie au maximum)", 4000, () => Work("diag_centre", 30, 0, 2, 3, "{0} ausculte et prescrit un traitement. +{1} Ar")));
                    list.Add(new ShopItem("Acheter un kit de soin", 3500, () => AddItem(6, 1)));
                    break;
                case 8:
                    // The mechanic works on lastCar when it is not a wreck and is within 120 px of
                    // the player; otherwise he uses pcar. A repair is offered only if that car has
                    // lost more than 0.5 hp below its type's maximum.
                    var c = lastCar != null && !lastCar.wreck && U.Dist(lastCar.x, lastCar.y, px, py) < 120 ? lastCar : (pcar ?? null);
                    // The repair price is RepairCost * 1.3, rounded down to a multiple of 500. For
                    // example, a RepairCost of 3000 gives 3900, then 7 * 500 = 3500. The same
                    // formula is recomputed inside the action, and the car's hp is restored only
                    // if Money accepts the charge.
                    if (c != null && c.hp < CT[c.type].hp - 0.5f) list.Add(new ShopItem("Reparer ton " + CT[c.type].name + " sur place", (int)(RepairCost(c) * 1.3f / 500) * 500, () => { if (Money(-(int)(RepairCost(c) * 1.3f / 500) * 500)) { c.hp = CT[c.type].hp; Say("Mechanique : '" + CT[c.type].name + " remis a neuf. Veloma !'", Color.LightGreen); } return false; }));
                    else list.Add(new ShopItem("(Amene une voiture abimee pres de lui)", 0, () => false));
                    list.Add(new ShopItem("Acheter un bidon d'essence", FuelUnit() * 40, () => AddItem(10, 1)));
                    break;
                case 9: list.Add(new ShopItem("Apprendre un mot de malgache", 0, () => { Say("\"Veloma = au revoir. Salama tsara = bonjour. Azafady = pardon/merci. Anona aho = je suis la par hasard. Maninona? = comment ca va ? Tsara aho = je vais bien. Misaotra = merci.\" (et sur la route : \"Mandeha! Mandehana ny fiara! Arosoa aty!\")", Color.White); return false; })); list.Add(new ShopItem("Faire un don pour l'ecole", 2000, () => Work("school_main", 10, 0, 2, 2, "{0} sourit. Un mot de plus pour tes compas. (-{1} Ar)"))); break;
                case 10: list.Add(new ShopItem("Lui offrir un kafe", 500, () => Work("cafe", 15, 0, 2, 2, "{0} sourit et boit tranquillement. Merci pour le kafe."))); list.Add(new ShopItem("Payer des cours particuliers (travail mieux paye)", 0, () => Work("school_annex", 30, 0, 2, 3, "{0} explique patiemment pendant une demi-heure. (-{1} Ar)"))); break;
                case 11: list.Add(new ShopItem("Visite guidee : indice sur un tresor cache", 5000, () => { string hint = TreasureHint(); hunger = Math.Min(100, hunger + 2); thirst = Math.Min(100, thirst + 2); Say("Le guide te parleept: \"" + hint + "\" (-" + Fmt(5000) + " Ar)", Color.Gold); Money(-5000); return false; })); list.Add(new ShopItem("Parler des parcs nationaux", 0, () => { Say("\"L'Isalo est a l'exterieur de la ville. Encore plus beau : l'Andringitra ! Il y a des lemuriens.\"", Color.White); return false; })); break;
                // The offer to sell the whole cargo is added only while at least one unit is
                // carried. SellAllCargo does the selling.
                case 12: list.Add(new ShopItem("Decharger un bateau avec lui (1 h, +4 000 Ar)" + JobLeft(p), 0, () => Work("port_dock", 60, 4000, 12, 16, "{0} sourit : \"Misaotra be ! Dors tranquille.\" (+{1} Ar)"))); if (CargoCount() > 0) list.Add(new ShopItem("Lui vendre toute ta cargaison (au prix du port)", 0, () => { SellAllCargo(); return false; })); break;
                case 13: if (inv[0] > 0) list.Add(new ShopItem("Lui vendre une mangue (+1 000 Ar)", 0, () => Work("fruit_stall", 5, 1000, 0, 0, "{0} compte sa recette. (+{1} Ar)"))); if (inv[1] > 0) list.Add(new ShopItem("Lui vendre une noix de coco (+1 500 Ar)", 0, () => { inv[1]--; money += 1500; return false; })); list.Add(new ShopItem("Lui servir de guide (30 min, +2 500 Ar)" + JobLeft(p), 0, () => Work("fruit_stall", 30, 2500, 8, 8, "{0} : \"Misaotra be ! Voila +{1} Ar pour ta journee.\""))); break;
                case 16: list.Add(new ShopItem("Faire le plein / acheter de l'essence", 0, () => { shop = null; OpenStation(); return true; })); list.Add(new ShopItem("Nettoyer le pare-brise (pourboire)", 500, () => { if (Money(-500)) Say("L'employe applique gouttelettes et chiffon : \"C'est OK !\"", Color.White); return false; })); list.Add(new ShopItem("Verifier la pression des pneus", 0, () => { Say("Il regarde les pneus, verifie la jauge : \"Tout va bien, Gasy! Bon voyage!\"", Color.White); return false; })); break;
                // The reply depends on whether the cargo count has reached Capacity(), and shows
                // both numbers when it has.
                case 14: list.Add(new ShopItem("Parler du travail", 0, () => { Say(CargoCount() >= Capacity() ? "On n'a plus de place pour ta cargaison (" + CargoCount() + "/" + Capacity() + ")." : "Bien, range ta cargaison. On n'a plein de commandes aujourd'hui.", Color.White); return false; })); break;
            }
            list.Add(new ShopItem("Au revoir (Veloma)", 0, null));
            return list;
        }
        /// <summary>
        /// Puts a random line from the ped's job pool into both a short speech bubble and the
        /// message log.
        /// </summary>
        void CitizenLine(Ped p)
        {
            // There is one row per job, 0 to 16, so the row index must match the job number. The
            // rice row includes the current price of a rice sack.
            string[][] gen = new string[][] {
                new string[]{"La saison des pluies arrive, il faut repiquer le riz.","Mes rizieres donnent bien cette annee !","Le prix du riz a Tana est de "+Fmt((int)Price(0,0))+" Ar le sac."},
                new string[]{"Mes zebus valent plus que ma maison !","Attention aux dahalo dans le Sud...","Un bon zebu, c'est la fierte de la famille."},
                new string[]{"La mer est calme aujourd'hui.","Les langoustes de Nosy Be, ca se vend cher !","Je pars en pirogue avant l'aube."},
                new string[]{"Les affaires vont bien, merci !","Les camions de marchandises arrivent en retard...","Le vanille est hors de prix en ce moment !"},
                new string[]{"Le dossier ? Il faut 3 tampons et une photocopie.","Repassez lundi, le chef est en reunion.","L'administration, c'est la patience."},
                new string[]{"Ouvre un compte a la BRED, c'est plus sur que sous le matelas !","Le trading, ca monte et ca descend...","Les malfrats volent le liquide la nuit : depose ton argent !"},
                new string[]{"Les embouteillages a Analakely, quelle galere !","Taxi ! Je t'emmene ou tu veux !","Ma 4L a 40 ans et elle roule toujours !"},
                new string[]{"Bois beaucoup d'eau, il fait chaud.","Evite de te battre la nuit, je suis deborde !","L'hopital HJRA est a Ampefiloha."},
                new string[]{"Une 4L, ca se repare avec un fil de fer !","Materauto vend des voitures neuves a 300 000 Ar.","Ta voiture fait un drole de bruit, non ?"},
                new string[]{"L'education, c'est l'avenir de Madagascar.","Mes eleves sont tres doues en calcul !","Fianaran-tsoa : apprendre, c'est le bonheur."},
                new string[]{"Les examens approchent, je stresse...","Le week-end, on va voir les Barea a Mahamasina !","Tu connais une bonne gargote pas chere ?"},
                new string[]{"Je connais chaque pierre de l'Isalo.","Les touristes adorent les lemuriens !","Il y a des tresors de pirates caches dans l'ile..."},
                new string[]{"Le port ne dort jamais.","Un sac de riz pese 50 kilos, tu sais ?","Les bateaux de Toamasina viennent de loin."},
                new string[]{"Madagascar is so beautiful !","Ou est-ce que je peux voir des baobabs ?","J'adore le mofo gasy !"},
                new string[]{"Encore une journee de calculs...","Le directeur est severe mais juste.","La cantine sert du romazava le jeudi."},
                new string[]{"Mora be ! Pas cher !","Mes legumes sont frais de ce matin.","Le marche ferme a 18h."},
                new string[]{"Feno ve ? (Le plein ?)","La citerne passe quand la cuve descend sous 45 %.","Je travaille ici jour et nuit, la station ne ferme jamais !","Le prix de l'essence suit le port de Toamasina."},
            };
            // The job is clamped to the table's range, so a job of -1 reads row 0 and anything
            // above 16 reads the last row.
            var pool = gen[Math.Max(0, Math.Min(gen.Length - 1, p.job))];
            string line = pool[rnd.Next(pool.Length)];
            // A line longer than 40 characters is cut to 38 and followed by "...", which makes the
            // bubble at most 41 characters. The bubble stays for 2.5 seconds, and the full line
            // still goes to the log.
            p.say = line.Length > 40 ? line.Substring(0, 38) + "..." : line; p.sayT = 2.5f;
            Say(p.pname + " (" + JB.Name[p.job] + ") : \"" + line + "\"", Color.White);
        }
        /// <summary>
        /// Adds one unit of good g to the cargo if there is room, and returns true only in that
        /// case. When CargoCar() is null, the refusal message also tells the player to park a
        /// vehicle nearby.
        /// </summary>
        bool BuyCargo(int g)
        {
            if (CargoCount() >= Capacity()) { Say("Plus de place pour la cargaison (" + Capacity() + " max" + (CargoCar() == null ? " a pied : gare ton vehicule juste a cote (taxi-brousse 30, camion 60)" : "") + ").", Color.Salmon); return false; }
            cargo[g]++;
            Say("+1 " + GD.Unit[g] + " de " + GD.Short[g] + " dans ta cargaison (revends-la chez un grossiste $).", Color.Gold);
            return true;
        }
        /// <summary>
        /// Sells every carried unit at whichever of the 13 market positions is nearest the player.
        /// </summary>
        void SellAllCargo()
        {
            int earned = 0, bestM = 2; float bm = 1e9f;
            // TW.Pos is stored in tiles and multiplied by 16 to compare it with the player's pixel
            // position. bestM starts at 2 but is replaced by the nearest market on the first pass.
            for (int m = 0; m < 13; m++) { float d = U.Dist(TW.Pos[m].X * 16, TW.Pos[m].Y * 16, px, py); if (d < bm) { bm = d; bestM = m; } }
            // The six goods are sold one unit at a time. Each unit is priced by SellPrice for the
            // chosen market, added to the total and to money, and adds one to that market's stock.
            for (int g = 0; g < 6; g++) while (cargo[g] > 0) { int v = SellPrice(bestM, g); earned += v; money += v; cargo[g]--; stock[bestM, g] += 1; }
            Say("Cargaison vendue au port : +" + Fmt(earned) + " Ar", Color.LightGreen);
        }
        /// <summary>
        /// Looks for the nearest pickup with wt 10 and describes its bearing and distance from the
        /// player.
        /// </summary>
        string TreasureHint()
        {
            Pickup best = null; float bd = 1e9f;
            foreach (var pk in picks) if (pk.wt == 10) { float d = U.Dist(pk.x, pk.y, px, py); if (d < bd) { bd = d; best = pk; } }
            if (best == null) return "Tous les tresors ont deja ete trouves... bravo !";
            float dx = best.x - px, dy = best.y - py;
            // A compass word is used for an axis only if that axis's offset exceeds 40% of the
            // straight-line distance. For example, dx=100 and dy=-30 give a distance of about 104
            // and a threshold of about 42, so only "a l'est" appears. dx=100 and dy=-100 give "au
            // nord-est", because the north part is followed by the "-est" suffix. If the player
            // stands on the chest, the direction is empty.
            string dir = (dy < -bd * 0.4f ? "au nord" : dy > bd * 0.4f ? "au sud" : "") + (dx > bd * 0.4f ? (dy < -bd * 0.4f || dy > bd * 0.4f ? "-est" : "a l'est") : dx < -bd * 0.4f ? (dy < -bd * 0.4f || dy > bd * 0.4f ? "-ouest" : "a l'ouest") : "");
            // The distance in "pas" is the pixel distance divided by 16, which gives whole tiles.
            return "Un coffre de pirate est cache " + dir + ", a environ " + (int)(bd / 16) + " pas d'ici. Cherche bien !";
        }

        /// <summary>
        /// Counts human NPCs (kind 0) and how many of them have a job and a name, listing the jobs
        /// with their counts. It then tries a real interaction through the given callbacks. This
        /// moves the player next to the chosen citizen, and the player stays there afterwards.
        /// </summary>
        public string TestCitizens(Action<float> run, Action<string> shot)
        {
            int[] per = new int[17]; int humans = 0, named = 0;
            foreach (var p in peds) if (p.kind == 0) { humans++; if (p.job >= 0) { per[p.job]++; if (!string.IsNullOrEmpty(p.pname)) named++; } }
            string s = "PNJ humains : " + humans + ", avec metier et nom : " + named + " -> ";
            for (int k = 0; k < 17; k++) if (per[k] > 0) s += JB.Name[k] + "=" + per[k] + " ";
            // Only a human with a job and purpose 0 is used, so the chosen citizen is not busy
            // walking home or doing anything else.
            Ped pick = null; foreach (var p in peds) if (p.kind == 0 && p.job >= 0 && p.purpose == 0) { pick = p; break; }
            if (pick != null)
            {
                // The player is placed 14 px to the right of the citizen, then one 0.05 s step
                // runs so the interaction prompt can appear.
                px = pick.x + 14; py = pick.y; run(0.05f);
                s += "\r\nprompt pres de " + pick.pname + " : " + prompt;
                // Setting hit for the E key and running another step opens the citizen's menu,
                // just like a key press. The shop is cleared after the screenshot so the game is
                // not left with a menu open.
                hit[(int)Keys.E] = true; run(0.05f);
                s += "\r\nmenu ouvert : " + (shop != null ? shopTitle + " (" + shop.Count + " choix)" : "NON");
                shot("cz_dialogue.png");
                shop = null;
            }
            return s;
        }
        Ped OddKey(Ped p) { return p; }
        /// <summary>
        /// Resets the daily odd-job counter and the set of citizens already worked for, but only
        /// the first time it is called on a new day. Every odd-job check calls it first.
        /// </summary>
        void OddReset()
        {
            if (oddDay != day) { oddDay = day; oddCount = 0; oddDone.Clear(); }
        }
        /// <summary>
        /// Returns a suffix for the menu label when this citizen's job is already done today or the
        /// four-job limit is reached. Otherwise it returns an empty string.
        /// </summary>
        string JobLeft(Ped p)
        {
            OddReset();
            if (oddDone.Contains(OddKey(p))) return "  [deja fait aujourd'hui]";
            if (oddCount >= 4) return "  [trop fatigue pour aujourd'hui]";
            return "";
        }
        // a daily, time-boxed odd job with a belly and thirst: must be hungry AND thirsty-ish to work
        bool OddJob(Ped p, int minutes, int pay, float hungerCost, float thirstCost, string thanks)
        {
            // The checks run in this order: this citizen already done today, then the daily limit
            // of 4, then the needs. Only after all three pass are the citizen and the count
            // recorded.
            OddReset();
            if (oddDone.Contains(OddKey(p))) { Say(p.pname + " : \"Efa ampy ho anio, misaotra ! Miverena rahampitso.\" (Ca suffit pour aujourd'hui, reviens demain.)", Color.Silver); return false; }
            if (oddCount >= 4) { Say("Tu as deja fait " + 4 + " petits boulots aujourd'hui : tu es epuise. Reviens demain !", Color.Salmon); return false; }
            // Hunger and thirst work as reserves here: each must be at least the job's cost plus
            // 5. For the fishing job, which costs 7 and 12, that means hunger of 12 or more and
            // thirst of 17 or more.
            if (hunger < hungerCost + 5 || thirst < thirstCost + 5) { Say("Tu as trop faim ou trop soif pour travailler. Mange et bois d'abord !", Color.Salmon); return false; }
            oddDone.Add(OddKey(p)); oddCount++;
            // The job moves game time forward by its length and takes its cost from both needs,
            // without letting either drop below zero. The amount paid comes from Pay, not straight
            // from the pay argument.
            time += minutes; hunger = Math.Max(0, hunger - hungerCost); thirst = Math.Max(0, thirst - thirstCost);
            int got = Pay(pay); money += got;
            Say(string.Format(thanks, p.pname, Fmt(got)) + "  (petits boulots aujourd'hui : " + oddCount + "/" + 4 + ")", Color.LightGreen);
            return false;
        }

        /// <summary>
        /// Day 1 maps to Day1, and day values of 0 or less are clamped to that same date.
        /// </summary>
        DateTime Today() { return Day1.AddDays(Math.Max(0, day - 1)); }
        /// <summary>
        /// Follows DayOfWeek numbering, so 0 is Sunday and 6 is Saturday.
        /// </summary>
        public int WeekDay() { return (int)Today().DayOfWeek; }
        public bool IsWeekend() { int d = WeekDay(); return d == 0 || d == 6; }
        /// <summary>
        /// MonthFr is indexed by the month number, which runs from 1 to 12.
        /// </summary>
        public string DateStr() { DateTime d = Today(); return WDayFr[(int)d.DayOfWeek] + " " + d.Day + " " + MonthFr[d.Month]; }
        /// <summary>
        /// A match is on only on Saturday or Sunday, from 14:00 up to but not including 17:00.
        /// </summary>
        public bool MatchOn() { float h = Hour(); return IsWeekend() && h >= 14 && h < 17; }

        // the city turns in for the night: from ~18:00 people drift home, after 19:00 the streets are empty
        // until dawn, and night proper runs from 20:00 to 5:00.
        public static bool Night(float h) { return h >= 20f || h < 5f; }
        /// <summary>
        /// Streets are treated as empty from 19:00 to 5:30, which covers all of Night's range plus
        /// extra time at both ends.
        /// </summary>
        public static bool StreetsEmpty(float h) { return h >= 19f || h < 5.5f; }
        /// <summary>
        /// Sends idle citizens home during the evening window. The chance rises as 19:00 gets
        /// closer, and after that everyone goes.
        /// </summary>
        void EveningTick()
        {
            float h = Hour();
            if (IndependenceEvening()) return;          // independence evening: everyone stays out
            bool evening = h >= 18f || h < 5.5f;
            if (!evening) return;
            // The loop runs backwards because peds can be removed partway through.
            for (int i = peds.Count - 1; i >= 0; i--)
            {
                Ped p = peds[i];
                // Only human pedestrians on foot with purpose 0 and not in state 3 are considered,
                // so passengers and busy peds are left alone.
                if (p.kind != 0 || p.passenger || p.state == 3 || p.purpose != 0) continue;
                // Before 19:00, a citizen goes home if rnd.Next(max(2, (int)(70 * (19 - h))))
                // returns 0. That is 1 in 70 at 18:00, 1 in 35 at 18:30, and never better than 1
                // in 2. From 19:00 until 5:30, StreetsEmpty sends everyone.
                if (StreetsEmpty(h) || rnd.Next(Math.Max(2, (int)(70 * (19 - h)))) == 0)
                {
                    if (OffScreen(p.x, p.y)) { peds.RemoveAt(i); continue; }   // off-screen: just removed
                    p.purpose = 4; p.t = 0; p.state = 1;                       // walk home
                    if (rnd.Next(3) == 0) { var l = new[]{ "Efa hariva, mody aho. (Il se fait tard, je rentre.)", "Mody ! Mampidi-doza ny alina. (La nuit est dangereuse.)", "Veloma, rahampitso !" }; p.say = l[rnd.Next(l.Length)]; p.sayT = 2f; }
                }
            }
        }

        // head home: walk to the door of the nearest building
        bool WalkHome(Ped p, float dt)
        {
            p.t += dt;
            Bld home = null; float best = 1e9f;
            // The door point is the horizontal centre of the building and 6 px below its bottom
            // edge. The building's rectangle is in tiles, so it is scaled by 16.
            foreach (var b in blds) { float hx = (b.r.X + b.r.Width / 2f) * 16, hy = (b.r.Bottom * 16 + 4) + 2; float d = U.Dist(hx, hy, p.x, p.y); if (d < best) { best = d; home = b; } }
            // The ped is removed when there is no building, when it is within 10 of the
            // door, when it has walked for more than 14 seconds, or when the nearest door is
            // farther than 900.
            if (home == null || best < 10f || p.t > 14 || best > 900f) { peds.Remove(p); return true; }   // home reached / walked too long / too far away: removed
            // Adding 0.001 to the distance keeps the division from ever being by zero. The walking
            // speed is 48 px per second.
            float tx = (home.r.X + home.r.Width / 2f) * 16, ty = (home.r.Bottom * 16 + 4) + 2, dx = tx - p.x, dy = ty - p.y, d2 = (float)Math.Sqrt(dx * dx + dy * dy) + 0.001f, sp = 48f;
            float nx = p.x + dx / d2 * sp * dt, ny = p.y + dy / d2 * sp * dt;
            // If the full step is blocked, the ped tries moving along x only, then along y only,
            // so it can slide along walls instead of stopping.
            if (PedFree(nx, ny, false, p)) { p.x = nx; p.y = ny; }
            else if (PedFree(nx, p.y, false, p)) p.x = nx;
            else if (PedFree(p.x, ny, false, p)) p.y = ny;
            p.vx = dx / d2; p.vy = dy / d2; p.state = 1; p.animT += dt * sp * 0.2f;
            // The facing follows the larger velocity component: 2 for left, 3 for right, 1 for up
            // (negative y) and 0 for down.
            if (Math.Abs(p.vx) > Math.Abs(p.vy)) p.dir = p.vx < 0 ? 2 : 3; else p.dir = p.vy < 0 ? 1 : 0;
            return true;
        }

        // the streets after dark: thugs now and then appear just past the screen, until dawn.
        void SpawnThugs()
        {
            float h = Hour();
            int squad = 0;
            // Thugs with purpose 9 or the ghost flag do not count toward the cap. The count is
            // taken before the night check but is used only after it.
            foreach (var p in peds) if (p.kind == 8 && p.purpose != 9 && !p.ghost) squad++;   // purpose 9 ones are not counted
            if (!Night(h)) return;                        // only after dark
            int qx = (int)(px / 16), qy = (int)(py / 16);
            // The cap is 6 when the player's tile is in town and 2 outside.
            int target = w.InTown(qx, qy) ? 6 : 2;                    // more in town than out in the open; none while inside a building
            // Nothing spawns once the cap is reached, on the title screen, or while the player is
            // inside a building. Otherwise a spawn happens only when rnd.Next(25) returns 0.
            if (squad >= target || title || inside != null || rnd.Next(25) != 0) return;
            for (int tries = 0; tries < 10; tries++)
            {
                // The spawn point is picked in a random direction at a distance of 240 to 400 px.
                // It gets up to 10 tries and is rejected if it is on screen, on a solid tile or on
                // water.
                double a = rnd.NextDouble() * 3.141592653589793 * 2;
                float d = 240 + (float)rnd.NextDouble() * 160;   // just off-screen (never pops in front of you)
                float x = px + (float)Math.Cos(a) * d, y = py + (float)Math.Sin(a) * d;
                if (!OffScreen(x, y)) continue;
                byte c = w.At((int)(x / 16), (int)(y / 16));
                if (World.Solid(c) || c == (byte)W.WATER) continue;
                var p = NewPed(8, x, y);
                p.look = Art.NLOOK - 1;      // the last outfit
                p.cd = 1.5f;
                peds.Add(p);
                // The warning is shown only when there were no counted thugs before this spawn, so
                // it appears once per wave rather than for every thug.
                if (squad == 0) Say("Il fait nuit... des jiolahy (malfrats) rodent dans les rues. Mefie-toi !", Color.OrangeRed);
                break;
            }
        }
    }
}
