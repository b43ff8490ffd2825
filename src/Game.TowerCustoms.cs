/*
 * Builds and caches the tower's themed floor interiors, moves the player between them through a
 * lift menu, and draws the tower and its sign in the outdoor view. Runs the customs job as a menu:
 * OpenDouane shows either the shift offer or the current case, each choice goes to DouDecide,
 * which pays, scores and draws the next case until DouEnd settles the shift into money. DouSave
 * and DouLoad keep the score and the daily shift counter. Also counts network bytes, sends a ping
 * every second and turns echoed replies into a smoothed round-trip time for the F2 panel.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Linq;
using System.Media;
using System.Net;
using System.Net.Sockets;

namespace GasyCity
{
    partial class Game
    {
        // ================== TOUR REDLAND (32 etages) ==================
        // Chaque etage est construit une seule fois selon son theme (RedTheme) puis garde en cache.
        private Interior RedFloor(Bld b, int k)
        {
            // The null check means each floor index k is built only on its first visit and the
            // same object is reused afterwards, so furniture and NPCs keep their places between
            // visits.
            if (redFloors[k] != null) return redFloors[k];
            // Seeding from k gives each floor its own sequence of NPC looks and repeats the same
            // looks if that floor is ever rebuilt.
            Random r = new Random(k * 977 + 13);
            // Next(Art.NLOOK - 3) gives 0 to NLOOK-4, and adding 2 makes the result run from 2 to
            // NLOOK-2 inclusive.
            Func<int> look = () => 2 + r.Next(Art.NLOOK - 3);
            // The theme code picks one layout branch below; codes 1, 3, 4, 5, 6, 7 and 8 have
            // their own branch and every other code gets the generic office layout.
            int th = RedTheme[k];
            // The five carpet colours cycle by floor index, e.g. floor 7 uses carpet[7 % 5] =
            // carpet[2].
            int[] carpet = { U.C(236, 232, 224), U.C(230, 236, 240), U.C(240, 232, 220), U.C(222, 230, 222), U.C(236, 226, 236) };

            // The room title combines the floor number with RedName[k]; themes 4 and 8 pass 5 for
            // the same RRoom argument, theme 5 passes 0 and all others pass 2.
            Interior I = RRoom(b, k + "e etage - " + RedName[k], 16, 11,
                (th == 4 || th == 8) ? 5 : (th == 5 ? 0 : 2), carpet[k % carpet.Length], false);
            // commun : ascenseur + porte de secours, logo du groupe
            F(I, 53, 7, 1, 2, 2, true, 0); // ascenseur
            // RedLogo[k] goes in the last F argument, so this piece changes from floor to floor
            // while the lift and other shared pieces do not.
            F(I, 54, 3, 1, 2, 1, true, RedLogo[k]);   // logo entree
            F(I, 25, 11, 1, 1, 1, true, 1); F(I, 25, 13, 1, 1, 1, true, 1); // jardinieres
            F(I, 27, 1, 1, 1, 1, true, 0); // point propre

            // Operateur / fournisseur
            string brand = RedName[k].Split(new[] { " - " }, StringSplitOptions.None)[0];
            // brand, used in NPC names and lines below, is the part of RedName[k] before the first
            // " - ", or the whole name when it has no separator.
            if (th == 1)
            {
                F(I, 10, 2, 5, 12, 1, true, 0); // banniere service client
                N(I, 4, 4, 11, look(), "Conseiller " + brand, new[] {
                    "Manao ahoana ! Une recharge, une puce, un forfait internet ?",
                    "Nos offres sont affichees au mur. Prenez un ticket !" });
                N(I, 11, 4, 11, look(), "Conseillere " + brand, new[] { "Votre telephone est repare, ca fait 15 000 Ar." });
                F(I, 19, 14, 3, 1, 2, true, 0); F(I, 19, 0, 3, 1, 2, true, 1); // gerbes
                N(I, 5, 7, 11, look(), "Client", new[] { "Ma connexion 4G coupe tout le temps a Ambohimanarina..." });
                N(I, 9, 8, 11, look(), "Cliente", new[] { "Je viens changer ma carte SIM." });
                F(I, 13, 2, 9, 3, 1, true, 0); F(I, 13, 11, 9, 3, 1, true, 0);
            }
            // Call center
            else if (th == 3)
            {
                // Each seated agent takes one of these lines, offset by k, so the same desk says a
                // different line on different floors.
                string[] sc = {
                    "Allo, "+brand+" bonjour, que puis-je faire pour vous ?",
                    "Je comprends votre frustration, monsieur, je regarde ca tout de suite.",
                    "Pouvez-vous me rappeler votre numero client ?",
                    "Votre dossier est transfere au service technique.",
                    "Merci de votre appel, bonne journee !",
                    "Ne quittez pas, je vous mets en attente...",
                    "Oui madame, le technicien passera demain entre 8h et 12h.",
                    "Bonjour, vous etes bien chez "+brand+" !" };
                // si counts the agents placed so far, so consecutive agents take consecutive
                // lines.
                int si = 0;
                foreach (int row in new[] { 3, 5, 7 })
                    foreach (int x in new[] { 1, 4, 10, 13 })
                    {
                        // Twelve desks on a 3 by 4 grid; (x + row) % 5 changes the last F argument
                        // from desk to desk.
                        F(I, 36, x, row, 2, 1, true, (x + row) % 5); // poste (bureau+ecran+chaise)
                        // A desk stays empty when x*7 + row + k is divisible by 3, so about two
                        // thirds are staffed; e.g. on floor 0 the desk at x=1, row=3 gives 10,
                        // which leaves remainder 1, so it gets an agent.
                        if ((x * 7 + row + k) % 3 != 0)
                            N(I, x, row + 1, 11, look(), "Teleconseiller", new[] { sc[(si++ + k) % sc.Length] });
                    }
                N(I, 7, 8, 11, look(), "Superviseur", new[] { "Objectif du jour : 300 appels traites ! On est a 214, courage l'equipe !",
                    "Temps d'attente moyen : 47 secondes. Il faut descendre sous 30 !" });
                F(I, 39, 9, 1, 2, 1, true, 0); // tableau objectifs
                F(I, 38, 15, 2, 1, 2, true, 0); // machine a cafe
                F(I, 37, 0, 9, 1, 1, true, 0); // palmier
            }
            // Direction : salle de reunion (secretaire au 31e, chef de la tour au 30e)
            else if (th == 4)
            {
                F(I, 15, 6, 6, 4, 1, true, 0); // grande table
                F(I, 3, 7, 8, 1, 1, true, 0); F(I, 3, 8, 8, 1, 1, true, 0);
                // The name and both dialogue lines depend on k, not on the theme, so every theme-4
                // floor other than 30 and 31 gets the generic director.
                N(I, 8, 5, 11, look(), k == 31 ? "Secretaire de direction" : (k == 30 ? "Chef de la tour" : "Directeur"), new[] {
                    k == 31 ? "M. Randriamanana est a l'etage au-dessus. Il vous recevra si vous avez rendez-vous." : (k == 30 ? "Je suis le chef de la tour Redland : 32 etages, 40 entreprises, et tout doit marcher !" : "Le reseau 4G doit couvrir tout Madagascar, de Diego a Fort-Dauphin !"),
                    k == 30 ? "Les ascenseurs ont ete revises ce matin. Aucune panne cette semaine, record !" : "Asseyez-vous, je vous en prie." });
                F(I, 24, 1, 7, 2, 1, true, 3);
                F(I, 24, 13, 7, 2, 1, true, 3); // fauteuils
                F(I, 26, 9, 1, 1, 1, true, 0);
                F(I, 28, 15, 1, 1, 1, true, 0);
                F(I, 5, 0, 3, 1, 1, true, 0); F(I, 5, 15, 4, 1, 1, true, 0); // pots
                F(I, 16, 0, 5, 1, 2, true, 0); // armoire secours
                F(I, 9, 7, 9, 2, 2, false, 1); // tapis
            }
            // Cantine
            else if (th == 5)
            {
                F(I, 8, 0, 2, 1, 2, true, 0); F(I, 7, 1, 2, 1, 2, true, 0); // feux
                F(I, 10, 0, 4, 5, 1, true, 0);
                N(I, 2, 3, 11, look(), "Chef cuisinier", new[] { "Aujourd'hui : romazava, vary sy henakisoa et mofo gasy en dessert !" });
                // Two table rows, at row 4 and row 7, each with chairs at x 7 and 10 on the left
                // and one chair at 14 on the right.
                foreach (int row in new[] { 4, 7 })
                {
                    F(I, 2, 8, row, 2, 1, true, 0); F(I, 3, 7, row, 1, 1, true, 0); F(I, 3, 10, row, 1, 1, true, 0);
                    F(I, 2, 12, row, 2, 1, true, 0); F(I, 3, 14, row, 1, 1, true, 0);
                }
                N(I, 9, 5, 11, look(), "Employe d'Orange", new[] { "La vue sur le lac Anosy depuis ici... magnifique !" });
                N(I, 13, 8, 11, look(), "Teleconseillere", new[] { "Pause dejeuner de 30 minutes, apres je reprends les appels..." });
            }
            // Local technique (serveurs)
            else if (th == 6)
            {
                // Six columns of cabinets in two rows, at rows 3 and 6, each piece two tiles tall.
                foreach (int x in new[] { 1, 3, 5, 10, 12, 14 })
                { F(I, 16, x, 3, 1, 2, true, 1); F(I, 16, x, 6, 1, 2, true, 1); }
                N(I, 8, 5, 11, look(), "Technicien reseau", new[] {
                    "Ici tournent les serveurs de la moitie des entreprises de la tour.",
                    "Il fait 18 degres, c'est la climatisation. Ne touche a rien !" });
            }
            // Cabinet de conseil / banque
            else if (th == 7)
            {
                F(I, 2, 4, 5, 8, 1, true, 0); // grand comptoir
                // Seats go at even x on row 4 and at the next odd x on row 6, stopping before x
                // reaches 12.
                for (int x = 4; x < 12; x += 2) { F(I, 3, x, 4, 1, 1, true, 0); F(I, 3, x + 1, 6, 1, 1, true, 0); } // postes
                F(I, 39, 9, 1, 2, 1, true, 0);
                N(I, 3, 5, 11, look(), "Consultant", new[] { "...et donc, au prochain trimestre, on double le chiffre d'affaires !" });
                N(I, 12, 5, 11, look(), "Directrice financiere", new[] { "Avec quel budget, exactement ?" });
            }
            // Sommet de la tour : bureau du proprietaire
            else if (th == 8)
            {
                F(I, 15, 6, 6, 4, 1, true, 0); F(I, 3, 7, 8, 1, 1, true, 0); F(I, 3, 8, 8, 1, 1, true, 0);
                // This NPC is created with 28 and 0 where other NPCs get 11 and look(), and
                // TestRedland later finds it by checking role 28.
                N(I, 8, 5, 28, 0, "M. Haja Randriamanana", new[] {
                    "Bienvenue au sommet de la tour Redland, au 32e etage.",
                    "D'ici, on voit tout Antananarivo : Ankorondrano, le lac Anosy, le Rova...",
                    "Cette tour, c'est des milliers d'emplois a Tana. Travaillez dur et vous irez loin !" });
                F(I, 24, 1, 7, 2, 1, true, 4); F(I, 24, 13, 7, 2, 1, true, 4);
                F(I, 26, 9, 1, 1, 1, true, 1); F(I, 28, 15, 1, 1, 1, true, 0); // plante basse + palmier
                F(I, 5, 0, 3, 1, 1, true, 0); F(I, 5, 15, 4, 1, 1, true, 0); F(I, 5, 0, 9, 1, 1, true, 0); F(I, 5, 15, 9, 1, 1, true, 0);
                F(I, 9, 6, 9, 4, 2, false, 3); F(I, 19, 0, 5, 1, 2, true, 2);
            }
            // Les autres etages : bureaux
            else
            {
                string[] office = {
                    "Le rapport doit etre pret pour 16h !", "Reunion a 10h au 29e etage, salle panoramique.",
                    "Encore un mail du client...", "On recrute ! Envoie ton CV a l'accueil.",
                    "Le wifi est meilleur ici qu'a la maison !", "Je finis ce dossier et je descends manger.",
                    "Cette annee, on ouvre une agence a Toamasina.", "Mazotoa miasa ! (Bon travail !)" };
                // Eight desks on two rows; a desk is staffed when x + row + k is even, so floors
                // of opposite parity staff the complementary desks.
                foreach (int row in new[] { 4, 7 })
                    foreach (int x in new[] { 1, 4, 10, 13 })
                    {
                        // (x + k) % 5 changes the desk variant from column to column and from
                        // floor to floor.
                        F(I, 36, x, row, 2, 1, true, (x + k) % 5);
                        if ((x + row + k) % 2 == 0)
                            N(I, x, row + 1, 11, look(), "Employe de " + brand, new[] { office[(x + row * 3 + k) % office.Length] });
                    }
                N(I, 7, 9, 11, look(), "Responsable", new[] { "Bienvenue chez " + brand + " ! Les ascenseurs sont derriere toi." });
                F(I, 40, 15, 9, 1, 1, true, 0);
                F(I, 5, 0, 9, 1, 1, true, 0);
                F(I, 38, 15, 2, 1, 2, true, 0);
            }
            // The floor is cached only once its layout is complete, and OpenElevator finds the
            // current floor by comparing object references with this cache.
            redFloors[k] = I;
            return I;
        }

        // Ascenseur (touche E dans le hall) : menu des etages, point d'arrivee = ascenseur de l'etage
        public void OpenElevator()
        {
            // The current floor is matched by reference identity with the cached floors; any other
            // interior, including the ground hall, counts as floor 0.
            int curF = -1;
            for (int k = 0; k < redFloors.Length; k++) if (ReferenceEquals(inside, redFloors[k])) curF = k;
            if (curF < 0) curF = 0; // rez de chaussee
            OpenShop("Ascenseur - Tour Redland  (tu es : " + (curF == 0 ? "RDC" : curF + "e") + ")", () =>
            {
                var l = new List<ShopItem>();
                for (int k = 0; k < RedName.Length; k++)
                {
                    // kk copies the loop variable so that each item's lambda keeps its own floor
                    // number instead of sharing the variable of the for loop.
                    int kk = k;
                    // The current floor is left out, so the menu holds one entry fewer than
                    // RedName, followed by the Fermer item.
                    if (kk == curF) continue;
                    // Choosing an entry moves the player through RedGo and returns false.
                    l.Add(new ShopItem((kk == 0 ? "RDC" : kk + "e") + " - " + RedName[kk], 0, () => { RedGo(kk); return false; }));
                }
                l.Add(new ShopItem("Fermer", 0, null));
                return l;
            });
            // Because the current floor is missing from the list, index curF is the floor just
            // above it, e.g. on floor 5 index 5 is floor 6, and on the ground floor index 0 is
            // floor 1.
            shopSel = Math.Min(curF, 31);
        }
        private void RedGo(int k)
        {
            // The move uses the building of the interior the player is in, so RedGo does nothing
            // when the player is outside.
            Bld b = inside != null ? inside.b : null;
            if (b == null) return;
            if (k == 0)
            {
                Interior ground;
                // The ground floor is the building's interior stored under b.id, not a cached
                // floor; if none is stored, the call returns without moving and without a message.
                if (!interiors.TryGetValue(b.id, out ground)) return;
                GoRoom(ground, 3, 3, 0);
            }
            else GoRoom(RedFloor(b, k), 8, 3, 0);
            Say("Ding ! " + (k == 0 ? "Rez-de-chaussee" : "Etage " + k) + " : " + RedName[k], Color.LightSkyBlue);
        }
        // la tour dessinee sur son ilot, avec son ombre
        private void RedDrawables()
        {
            // A zero-width w.redT means the map has no tower, so nothing is drawn.
            Rectangle t = w.redT; if (t.Width == 0) return;
            // Skips drawing when the footprint, scaled by 16, lies outside a margin around
            // the view at ox, oy; the check leaves 160 extra above because the sprite rises high
            // over its base.
            if (t.X * 16 < ox - 140 || t.X * 16 > ox + 480 + 40 || t.Bottom * 16 < oy - 20 || t.Y * 16 - 160 > oy + 270) return;
            Sprite s = Art.RedlandTower();
            // The sprite is centred on x + Width * 8, and its bottom edge sits 2 below the bottom
            // of the footprint.
            int sx = t.X * 16 + t.Width * 8 - s.W / 2, sy = t.Bottom * 16 + 2 - s.H;
            Shadow(t.X * 16 + t.Width * 8 + 14, t.Bottom * 16 - 2, t.Width * 9, 8f);
            // The tower's base line minus one is the first argument, and the sprite position is
            // made relative to the view by subtracting ox and oy.
            Add(t.Bottom * 16 - 1, s, sx - ox, sy - oy, false, 1f);
        }
        private void RedOverlay()
        {
            Rectangle t = w.redT; if (t.Width == 0) return;
            // The sign sits near the foot of the tower, offset 26 to the left of the same centre
            // the sprite uses and 44 above the base.
            int x = t.X * 16 + t.Width * 8 - 26 - ox, y = t.Bottom * 16 - 44 - oy; // ecriteau sur le RDC (bas de tour)
            // The sign is skipped when it falls outside a small margin around the screen.
            if (x < -80 || x > 500 || y < -20 || y > 290) return;
            Sign(x, y, "TOUR REDLAND", U.C(196, 34, 44), U.C(255, 255, 255));
        }

        // Test Redland : rendu exterieur, menu ascenseur (bas/haut qui tournent), chaque etage, fermeture
        public string TestRedland(Action<float> run, Action<string> shot)
        {
            string log = "tour : " + w.redT + " ilot " + w.redB + "\r\n";
            if (w.redT.Width == 0) return log + "ERREUR : pas de tour\r\n";
            // Puts the player just below the middle of the tower at a fixed time and day, then
            // runs briefly so that the zone and the prompt update before they are logged.
            TestGoto((w.redT.X + w.redT.Width / 2) * 16 + 8, (w.redT.Bottom + 1) * 16 + 10);
            time = 660; day = 3; run(0.3f);
            log += "zone : " + w.Zone(px, py) + " ; prompt : " + prompt + "\r\n";
            shot("red_dehors.png");
            // Stands at the door and presses E; if that does not enter, TestEnter(18) is called
            // instead.
            px = (w.redT.X + w.redT.Width / 2) * 16 + 8; py = w.redT.Bottom * 16 + 10; hit[(int)Keys.E] = true;
            run(0.05f);
            if (inside == null) TestEnter(18);
            log += "dedans : " + (inside != null ? inside.name : "non") + "\r\n";
            run(0.05f); shot("red_hall.png");
            OpenElevator();
            log += "ascenseur : " + shopTitle + " (" + shop.Count + " choix)\r\n";
            shot("red_ascenseur.png");
            // bas jusqu'au RDC puis verifier le menu et l'arrivee
            for (int k = 0; k < 27; k++) { hit[(int)Keys.Down] = true; run(0.02f); }
            log += "selection apres 27 x bas : " + shop[shopSel].name + "\r\n";
            shot("red_ascenseur_bas.png");
            hit[(int)Keys.Enter] = true; run(0.05f);
            log += "arrive : " + (inside != null ? inside.name : "-") + "\r\n";
            // chaque etage via l'ascenseur
            foreach (int k in new[] { 2, 3, 7, 15, 30, 32 })
            {
                // Clearing shop closes the menu before RedGo is called directly, so each listed
                // floor is built, entered and logged with its NPC count.
                shop = null; RedGo(k); run(0.05f);
                log += "etage " + k + " : " + inside.name + " (" + inside.npcs.Count + " personnes)\r\n";
                shot("red_etage" + k + ".png");
            }
            // Talks to the role-28 NPC on the last floor visited and logs its lines; dlg and
            // afterDlg are then cleared so no conversation stays open.
            foreach (INpc ni in inside.npcs) { if (ni.role == 28) { Talk(ni); log += "dialogue : " + string.Join(" | ", dlg.ToArray()) + "\r\n"; } }
            dlg.Clear(); afterDlg = null;
            // retour au RDC puis dehors
            RedGo(0); run(0.05f);
            log += "retour : " + inside.name + "\r\n";
            ExitBuilding();
            log += "sorti = " + (inside == null) + "\r\n";
            return log;
        }

        // ================== POSTE DE DOUANE D'AMBOVOMBE ==================
        // Grade du douanier selon ses points
        public int DouRank
        {
            // Rank is 0 below DOU_INSP points, 1 from DOU_INSP until DOU_CHEF, and 2 from DOU_CHEF
            // upward.
            get { if (douScore < DOU_CHEF) return douScore >= DOU_INSP ? 1 : 0; return 2; }
        }

        // stands speciaux : poste de douane et chef de quai du port
        private bool ExtraStall(byte tt, int bx, int by)
        {
            // Only tile type 10 can be a special stall; the map cell value 47 or 48 then chooses
            // customs or the dock, and any other value returns false so the caller handles it.
            if (tt != 10) return false;
            int c = w.M[bx, by];
            // The prompt is set on every frame spent here, but the post opens only on the frame E
            // is hit; returning true marks the stall as handled.
            if (c == 47) { prompt = "[E] Poste de douane d'Ambovombe : travailler (" + DouRanks[DouRank] + ")"; if (Hit((int)Keys.E)) OpenDouane(); return true; }
            if (c == 48) { prompt = "[E] Chef de quai du port de Morombe : decharger un bateau (docker)"; if (Hit((int)Keys.E)) DockerWork(); return true; }
            return false;
        }

        // je genere un cas : vehicule, marchandise declaree / reelle, indice, pot-de-vin eventuel
        private void DouNewCase()
        {
            DouCase c = new DouCase();
            c.veh = DouVeh[rnd.Next(DouVeh.Length)];
            // One vehicle in three comes from a DouFrom origin, and the rest come from the first
            // 13 entries of TW.Short.
            c.from = rnd.Next(3) == 0 ? DouFrom[rnd.Next(DouFrom.Length)] : TW.Short[rnd.Next(13)];
            int u = rnd.Next(6);
            // The quantity runs from 5 to 30, and the declared goods come from one of six units.
            int qty = 5 + rnd.Next(26);
            c.decl = qty + " " + GD.Unit[u] + "s de " + GD.Short[u];
            // 35% of cases carry contraband; what is drawn for every case but is only shown in the
            // contraband outcomes.
            c.contra = rnd.NextDouble() < 0.35;
            c.what = DouContra[rnd.Next(DouContra.Length)];
            // The clue is suspicious with 75% chance for contraband and 22% for a clean vehicle,
            // so a suspicious clue means contraband about 0.2625 / (0.2625 + 0.143) ≈ 65% of the
            // time.
            bool suspect = c.contra ? rnd.NextDouble() < 0.75 : rnd.NextDouble() < 0.22;
            c.clue = suspect ? DouSusp[rnd.Next(DouSusp.Length)] : DouCalm[rnd.Next(DouCalm.Length)];
            // 40% of contraband cases offer a bribe of (5 + Next(16)) thousand Ar; clean
            // cases never carry one, so bribe stays 0.
            if (c.contra && rnd.NextDouble() < 0.4) c.bribe = (5 + rnd.Next(16)) * 1000;
            // dc is the current case, shared by the menu and DouDecide.
            dc = c;
        }

        public void OpenDouane()
        {
            // douShifts is reset the first time the post is opened on a new game day; since
            // DouLoad defaults douDay to -1, a game loaded without that key also resets it.
            if (douDay != day) { douDay = day; douShifts = 0; } // nouveau jour : compteur de services remis a zero
            OpenShop("Poste de douane d'Ambovombe", () =>
            {
                var l = new List<ShopItem>();
                int r = DouRank;
                // Off duty, the menu shows the rank, the next goal and the offer to start a shift;
                // on duty it shows the current case and the actions.
                if (!douOn)
                {
                    l.Add(new ShopItem("Grade : " + DouRanks[r] + "   (points : " + douScore + ")", 0, () => { return false; }));
                    l.Add(new ShopItem(r == 1 ? "Responsable douanier a " + DOU_CHEF + " points" : r == 0 ? "Inspecteur a " + DOU_INSP + " points, Responsable a " + DOU_CHEF : "Tu diriges le poste : prime de chef a chaque service", 0, () => { return false; }));
                    // At most 3 shifts a day; after that only the message to come back tomorrow is
                    // offered.
                    if (douShifts < 3)
                        l.Add(new ShopItem("Prendre ton service : " + 6 + " controles (" + Fmt(DouPay[r]) + " Ar / controle)", 0, () =>
                        {
                            // Starting a shift resets the counter and the shift gain, uses one of
                            // the day's shifts and draws a case, so dc is set before the on-duty
                            // view reads it.
                            douOn = true; douCtl = 0; douGain = 0; douShifts++; DouNewCase();
                            Say("Chef de poste : \"Ouvre l'oeil ! Le bois de rose et les tortues ne doivent pas passer.\"", Color.Gold);
                            return false;
                        }));
                    else l.Add(new ShopItem("Tu as deja fait " + 3 + " services aujourd'hui : reviens demain.", 0, () => { return false; }));
                    l.Add(new ShopItem("Fermer", 0, null));
                    return l;
                }
                // dc is set whenever douOn is true, because a shift starts with DouNewCase and
                // every decision either draws a new case or ends the shift.
                l.Add(new ShopItem("Controle " + (douCtl + 1) + "/6 : " + dc.veh + " venant de " + dc.from, 0, () => { return false; }));
                l.Add(new ShopItem("Declare : " + dc.decl, 0, () => { return false; }));
                l.Add(new ShopItem("Indice : " + dc.clue, 0, () => { return false; }));
                l.Add(new ShopItem("Laisser passer", 0, () => { DouDecide(0); return false; }));
                l.Add(new ShopItem("Fouiller la cargaison", 0, () => { DouDecide(1); return false; }));
                // The bribe action appears only when the case carries a bribe.
                if (dc.bribe > 0) l.Add(new ShopItem("!! Le chauffeur te glisse " + Fmt(dc.bribe) + " Ar : accepter le bakchich ?", 0, () => { DouDecide(2); return false; }));
                l.Add(new ShopItem("Gain du service : " + Fmt(douGain) + " Ar", 0, () => { return false; }));
                l.Add(new ShopItem("Quitter le poste (fin du service)", 0, () => { DouEnd(); return false; }));
                return l;
            });
        }
        private void DouDecide(int a) // 0 = laisser passer, 1 = fouiller, 2 = prendre le bakchich
        {
            // The pay per control depends on rank and is read again on every decision, so a
            // promotion during a shift raises the pay at once.
            int r = DouRank, pay = DouPay[r];
            if (a == 1)
            {
                // A successful search adds pay*4 to the shift gain and 3 points; a clean search
                // still earns pay/2, e.g. with a pay of 2000 that is 8000 or 1000.
                if (dc.contra) { douGain += pay * 4; douScore += 3; Say("SAISIE ! Tu trouves " + dc.what + " sous la cargaison ! Prime : +" + Fmt(pay * 3) + " Ar", Color.LightGreen); Log("Douane d'Ambovombe : saisie de " + dc.what); }
                else { douGain += pay / 2; Say("Rien a signaler... Le chauffeur rale : \"Very fotoana !\" (temps perdu)", Color.Khaki); }
            }
            else if (a == 0)
            {
                // Letting a vehicle pass always credits pay first; with contraband there is a 40%
                // chance of a pay*3 fine and a loss of 4 points, floored at 0, so that control
                // nets -2*pay.
                douGain += pay;
                if (dc.contra && rnd.NextDouble() < 0.4) { douGain -= pay * 3; douScore = Math.Max(0, douScore - 4); Say("Le chef a fouille derriere toi : il y avait " + dc.what + " ! Amende sur ta paie.", Color.Salmon); }
                else { douScore++; Say("Vehicule controle : bonne route !", Color.White); }
            }
            else
            {
                // The bribe goes straight into money, not into the shift gain, and is kept even
                // when caught; there is a 35% chance of losing 12 points and of AddWanted
                // being called with 2.
                money += dc.bribe;
                if (rnd.NextDouble() < 0.35) { douScore = Math.Max(0, douScore - 12); Say("Pris la main dans le sac ! Corruption a la douane : la police arrive.", Color.OrangeRed); AddWanted(2, "Corruption a la douane d'Ambovombe !"); }
                else Say("Tu empoches " + Fmt(dc.bribe) + " Ar... et " + dc.what + " passent la frontiere.", Color.Khaki);
            }
            // After the sixth control the shift ends without a menu choice.
            douCtl++;
            if (douCtl >= 6) DouEnd(); else DouNewCase();
        }
        private void DouEnd()
        {
            // This guard stops a second call, such as the quit item after the automatic end, from
            // paying the shift twice.
            if (!douOn) return;
            douOn = false;
            // Rank is read after the shift's points are counted, so a promotion earned during the
            // shift counts; the 10000 bonus needs rank 2 and all six controls, so quitting early
            // loses it.
            int prime = DouRank == 2 && douCtl >= 6 ? 10000 : 0;
            int total = douGain + prime;
            // The total can be negative because of fines; money is floored at 0, so a bad shift
            // cannot push it below zero.
            money = Math.Max(0, money + total);
            Say("Fin du service a la douane : " + (total >= 0 ? "+" : "") + Fmt(total) + " Ar" + (prime > 0 ? " (dont prime de chef 10 000)" : "") + "  -  " + DouRanks[DouRank], total >= 0 ? Color.LightGreen : Color.Salmon);
            Log("Service a la douane : " + Fmt(total) + " Ar");
        }
        // boulot de docker a Morombe (drapeau de quete)
        private void DockerWork()
        {
            // Work is refused until AbsMin() reaches dockNext; the wait shown adds 1 before
            // truncating, e.g. 3.2 minutes left shows as 4.
            float now = AbsMin(); if (dockNext > now) { Say("Chef de quai : \"Pas de bateau a decharger pour l'instant, reviens dans " + (int)(dockNext - now + 1) + " min.\"", Color.Khaki); return; }
            // Hunger and thirst must both be at least 20.
            if (hunger < 20 || thirst < 20) { Say("Tu es trop faible pour porter des sacs : mange et bois d'abord !", Color.Salmon); return; }
            // The pay is 2500 to 4500 Ar in steps of 500.
            int pay = 2500 + rnd.Next(5) * 500;
            // Costs 10 hunger and 12 thirst, both floored at 0, and the next boat is ready
            // 45 after now.
            money += pay; hunger = Math.Max(0, hunger - 10f); thirst = Math.Max(0, thirst - 12); dockNext = now + 45;
            Say("Tu decharges un boutre (sacs de riz, caisses de poisson) : +" + Fmt(pay) + " Ar", Color.LightGreen);
            // The quest flag QF_DOCKER is set every time the work succeeds.
            Log("Docker au port de Morombe : +" + Fmt(pay) + " Ar"); QFlag(QF_DOCKER);
        }
        // sauvegarde de la douane
        private void DouSave(Action<string, object> A) { A("douScore", douScore); A("douDay", douDay); A("douShifts", douShifts); QSave(A); }
        /// <summary>
        /// Defaults come first, so a missing or non-numeric key leaves score 0, day -1 and shifts
        /// 0; negative score and shifts are raised to 0, douOn is always cleared so no shift is
        /// resumed, and QLoad then reads the quest state.
        /// </summary>
        private void DouLoad(Dictionary<string, string> d) { douScore = 0; douDay = -1; douShifts = 0; int t; string v; if (d.TryGetValue("douScore", out v) && int.TryParse(v, out t)) douScore = Math.Max(0, t); if (d.TryGetValue("douDay", out v) && int.TryParse(v, out t)) douDay = t; if (d.TryGetValue("douShifts", out v) && int.TryParse(v, out t)) douShifts = Math.Max(0, t); douOn = false; QLoad(d); }

        // ================== STATISTIQUES RESEAU ==================
        private void NetCountTx(int n) { txBytes += n; }
        /// <summary>
        /// The byte totals only grow; NetStatsTick turns them into per-second rates.
        /// </summary>
        private void NetCountRx(int n) { rxBytes += n; }
        // debits par seconde + ping envoye toutes les secondes
        private void NetStatsTick(float dt)
        {
            // rateT collects frame time, and once it reaches a second the rate is bytes since the
            // last sample divided by the real elapsed time, e.g. 3000 bytes over 1.2 s gives 2500
            // bytes per second.
            rateT += dt;
            if (rateT >= 1f)
            {
                txRate = (txBytes - txLast) / rateT; rxRate = (rxBytes - rxLast) / rateT;
                txLast = txBytes; rxLast = rxBytes; rateT = 0;
            }
            // When the network is off, pingMs is set to -1, while the rate counting above keeps
            // running.
            if (!netOn) { pingMs = -1; return; }
            pingT -= dt;
            if (pingT <= 0)
            {
                // Resets the countdown so that one ping goes out about every second.
                pingT = 1;
                MemoryStream ms = new MemoryStream();
                BinaryWriter bw = new BinaryWriter(ms);
                // PingRead reads the id at offset 4, the sequence at 8 and the send tick at offset
                // 12, so this write order must stay matched with it.
                bw.Write(PingMagic); bw.Write(netId); bw.Write(++pingSeq); bw.Write(Environment.TickCount); bw.Flush();
                byte[] pkt = ms.ToArray();
                // Online mode uses NetBroadcast; otherwise the packet goes to each peer with a
                // known endpoint, send errors are ignored, and only sends that succeed are
                // counted.
                if (netOnline) NetBroadcast(pkt, null);
                else
                    foreach (NetPlayer p in netPeers.Values)
                        if (p.ep != null) { try { netSock.SendTo(pkt, p.ep); NetCountTx(pkt.Length); } catch { } }
                // While pingLastOk is non-negative, more than 4 unanswered pings set pingMs to -2,
                // which the panel shows as lost.
                if (pingLastOk >= 0 && pingSeq - pingLastOk > 4) pingMs = -2; // plus de reponse
            }
        }
        // ping recu : on renvoie l'echo a l'autre joueur, ou on mesure notre propre aller-retour
        private void PingRead(byte[] b, int len, IPEndPoint from)
        {
            // Packets shorter than 16 bytes are dropped before any field is read.
            if (len < 16) return;
            int id = BitConverter.ToInt32(b, 4);
            // A value of 49 at byte 3 is another player's request: it is sent back to the sender
            // with byte 3 set to 50, unless it carries our own id or online mode is on.
            if (b[3] == 49)
            {
                if (id == netId || netOnline) return;
                b[3] = 50;
                try { netSock.SendTo(b, 0, len, SocketFlags.None, from); NetCountTx(len); } catch { }
                return;
            }
            // Any other marker is treated as a reply and is only used when it carries our own id.
            if (id != netId) return;
            int seq = BitConverter.ToInt32(b, 8), sent = BitConverter.ToInt32(b, 12);
            // Replies at or below the last accepted sequence are dropped, so late or duplicate
            // echoes do not change the measurement.
            if (seq <= pingLastOk) return;
            pingLastOk = seq;
            // The round trip is the current tick count minus the tick written into the packet, and
            // a negative difference is clamped to 0.
            int rtt = Math.Max(0, Environment.TickCount - sent);
            // The first reply sets the value directly; later ones weight the old value 2 to 1,
            // e.g. 90 ms and then a 120 ms reply give (180 + 120) / 3 = 100 ms.
            pingMs = pingMs < 0 ? rtt : (pingMs * 2 + rtt) / 3;
        }
        private int NetPlayerCount()
        {
            // Offline, only the local player is counted; in the public world the peer count is
            // shown with a minimum of 1, otherwise the peers plus the local player.
            if (!netOn) return 1;
            return InWorld ? Math.Max(1, netPeers.Count) : netPeers.Count + 1;
        }
        private static string Ko(float bps)
        {
            // Below 10 Ko/s the value shows one decimal, and from there up a truncated
            // whole number.
            float k = bps / 1024f;
            return (k < 10f ? k.ToString("0.0") : ((int)k).ToString()) + " Ko/s";
        }
        // panneau reseau (F2) : mode, ping, debits, joueurs
        private void NetPanel(Graphics g, float s, int dx, int dy, int dw)
        {
            // Nothing is drawn while the panel is off or the title screen is shown.
            if (!netPanel || title) return;
            float pw = 112 * s, ph = 50 * s;
            // The panel is anchored to the right edge of the drawing area and moves lower when
            // wanted is above 0.
            float x = dx + dw - pw - 6 * s, y = dy + (wanted > 0 ? 34 : 20) * s;
            using (SolidBrush br = new SolidBrush(Color.FromArgb(215, 8, 14, 24))) g.FillRectangle(br, x, y, pw, ph);
            using (Pen pen = new Pen(Color.FromArgb(150, 120, 200, 255), Math.Max(1f, s * 0.6f))) g.DrawRectangle(pen, x, y, pw, ph);
            float lx = x + 4 * s, ly = y + 2 * s, rx = x + pw - 4 * s;
            Txt(g, "RESEAU  (F2)", fS, Color.FromArgb(120, 200, 255), lx, ly, 0);
            string mode = !netOn ? "hors ligne" : InWorld ? "monde public" : netOnline ? "en ligne" : "Wi-Fi local";
            Txt(g, mode, fS, Color.Silver, rx, ly, 2);
            ly += 9 * s;
            // pingMs -2 means lost, any other negative value means no reply yet, and any other
            // value is milliseconds.
            string ping = !netOn ? "-" : pingMs == -2 ? "perdu !" : pingMs < 0 ? "..." : pingMs + " ms";
            // Silver while offline or waiting, red when lost or at 250 ms and above, gold from 120
            // ms, and green below that.
            Color pc = !netOn || pingMs == -1 ? Color.Silver : pingMs == -2 || pingMs >= 250 ? Color.OrangeRed : pingMs >= 120 ? Color.Gold : Color.LightGreen;
            Txt(g, "Ping", fS, Color.White, lx, ly, 0);
            Txt(g, ping, fS, pc, rx, ly, 2);
            ly += 9 * s;
            Txt(g, "Envoi", fS, Color.White, lx, ly, 0);
            Txt(g, Ko(txRate), fS, Color.White, rx, ly, 2);
            ly += 9 * s;
            Txt(g, "Recu", fS, Color.White, lx, ly, 0);
            Txt(g, Ko(rxRate), fS, Color.White, rx, ly, 2);
            ly += 9 * s;
            int players = NetPlayerCount();
            Txt(g, "Joueurs", fS, Color.White, lx, ly, 0);
            // The "/ 30" cap is shown only in the public world.
            Txt(g, players + (InWorld ? " / 30" : ""), fS, Color.White, rx, ly, 2);
        }
        /// <summary>
        /// True for any non-negative car type except TANK; negative values give false.
        /// </summary>
        private static bool PasSeat(int carType) { return carType >= 0 && carType != TANK; }
    }
}
