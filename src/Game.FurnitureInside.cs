/*
 * Moves the player between towns by bush taxi, handles every kind of interior furniture the player
 * can use, draws building interiors and sign boards into the shared pixel buffer, and paints the
 * work computer panel with GDI+. Travel and UseFurn change the shared game state (position, clock,
 * day, hunger, thirst, health, money) and report back through Say or ShowDlg. RenderInside, Sign,
 * PText and DrawSigns all write into buf, a 480x270 array, and turn world pixels into screen
 * pixels by subtracting ox/oy. RenderInside sets ox/oy itself, while DrawSigns uses whatever
 * values its caller has already set. Sprites that stand on the floor are queued with Add and
 * sorted by y before drawing, while flat and wall-mounted pieces are blitted at once. WorkScreen
 * draws on a Graphics surface scaled by s and never touches buf.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace GasyCity {
    internal partial class Game {
        /// <summary>
        /// Returns false and changes nothing while wanted is 2 or more. Otherwise it places the
        /// player on a free spot near tile (tx,ty), moves the clock forward, lowers hunger and
        /// thirst, removes most vehicles and returns true. The default minutes of -1 means a random
        /// trip length.
        /// </summary>
        private bool Travel(string name, int tx, int ty, int minutes = -1) {
            if (wanted >= 2) {
                Say("Guichet : Tsy afaka ! La police surveille la gare...", Color.Salmon);
                return false;
            }
            // If the search below finds no free tile, the player lands on the centre of the target
            // tile, even if that tile is solid.
            PointF spot = new PointF(tx * 16 + 8, ty * 16 + 8);
            // Each radius scans the whole square, so inner tiles are checked again. Radius 0 tests
            // only the target tile, and radius 11 covers a 23x23 area. The scan goes row by row
            // from the top-left, so the first match is the top-left free tile of the smallest
            // square that has one, which is not always the closest tile.
            for (int radius = 0; radius < 12; radius++) {
                bool found = false;
                for (int dy = -radius; dy <= radius && !found; dy++) {
                    for (int dx = -radius; dx <= radius && !found; dx++) {
                        byte tile = w.At(tx + dx, ty + dy);
                        // A tile counts as free only if both it and the tile directly above it are
                        // non-solid.
                        if (!World.Solid(tile) && !World.Solid(w.At(tx + dx, ty + dy - 1))) {
                            // The +12 puts the spot 4 px below the tile centre. For example, tile
                            // (10,5) gives the point (168,92).
                            spot = new PointF((tx + dx) * 16 + 8, (ty + dy) * 16 + 12);
                            found = true;
                        }
                    }
                }
                if (found) {
                    break;
                }
            }
            // Clearing inside and shop moves the player outdoors and closes any open menu.
            inside = null;
            shop = null;
            px = spot.X;
            py = spot.Y;
            // The camera jumps straight to the new spot, so it does not pan across the map.
            camX = px;
            camY = py;
            pdir = 0;
            // time counts minutes in the day. rnd.Next(120) returns 0 to 119, so a default trip
            // adds 120 to 239 minutes. Only one day rollover is handled: 1400 + 200 = 1600 becomes
            // 160, and day goes up by one.
            time += minutes >= 0 ? minutes : 120 + rnd.Next(120);
            if (time >= 1440f) {
                time -= 1440f;
                day++;
            }
            // Needs go down and are clamped at 0. Eating in UseFurn raises them, so higher means
            // better fed.
            hunger = Math.Max(0f, hunger - 10f);
            thirst = Math.Max(0f, thirst - 12f);
            // Every pedestrian is removed. A car is kept only if it is lastCar, ride, owned, of a
            // Fixed type, or driven and not wrecked. ParkFixed then runs on the cars that remain.
            peds.Clear();
            cars.RemoveAll(c => c != lastCar && !Fixed(c.type) && c != ride && !c.owned && (!c.driven || c.wreck));
            ParkFixed();
            Say("Taxi-brousse : apres un long voyage cahoteux... bienvenue a " + name + " !", Color.Gold);
            return true;
        }

        /// <summary>
        /// Reads inside straight away, so it must only be called while inside is set. A few
        /// furniture types are handled first, some only in room kind 13, and the rest go through
        /// the switch. Every branch returns, so one use does exactly one thing.
        /// </summary>
        private void UseFurn(Furn f) {
            Interior room = inside;
            float hour = Hour();
            if (f.type == 48) {
                if (room.kind == 13) {
                    OpenStash();
                    return;
                }
                OpenHouseChest(room.b);
                return;
            }
            if (f.type == 53) {
                OpenElevator();
                return;
            }
            // Outside kind 13, type 23 drops through to its switch message. Type 55 has no switch
            // case, so it does nothing there.
            if (f.type == 23 || f.type == 55) {
                if (room.kind == 13) {
                    OpenPC();
                    return;
                }
            }
            if (f.type == 56) {
                ShowDlg(new string[] { "Ta chaise gamer. Assieds-toi au PC a cote pour jouer, lire les actus ou faire du trading." });
                return;
            }
            if (f.type == 57) {
                ShowDlg(new string[] { "Une lumiere chaude et douce. Ambiance !" });
                return;
            }
            if (f.type == 58) {
                ShowDlg(new string[] { "Le neon GASY brille en rose et bleu. Trop style !" });
                return;
            }
            // In kind 13, types 7 and 8 share the single momDay counter, so there is one meal per
            // game day for both. In other rooms they fall through to the switch, which tracks each
            // room's fridgeDay and potDay separately.
            if (f.type == 7 || f.type == 8) {
                if (room.kind == 13) {
                    // TooFull is asked only while the meal is still available. If it returns true,
                    // nothing is eaten and momDay stays the same, so the meal can be taken later
                    // that day.
                    if (momDay != day && TooFull(45f, 35f)) {
                        return;
                    }
                    if (momDay != day) {
                        momDay = day;
                        hunger = Math.Min(100f, hunger + 45f);
                        thirst = Math.Min(100f, thirst + 35f);
                        ShowDlg(new string[] { "Tu te prepares un vary sy laoka avec ce qu'il reste dans le frigo... Miam !" });
                        return;
                    }
                    ShowDlg(new string[] { "Le frigo est vide pour aujourd'hui. Il faudra faire les courses au tsena !" });
                    return;
                }
            }
            // The bed in kind 13 opens a menu instead of sleeping at once. The sleep item sets
            // homeBedMenu, calls UseFurn again so that this check is skipped and the sleep case
            // below runs, and then clears the flag.
            if (f.type == 1 && room.kind == 13 && !homeBedMenu) {
                OpenShop("Ton lit", () => new List<ShopItem> {
                    new ShopItem("Dormir / se reposer", 0, () => {
                        shop = null;
                        homeBedMenu = true;
                        UseFurn(f);
                        homeBedMenu = false;
                        return true;
                    }),
                    new ShopItem("Sauvegarder (emplacement 1)", 0, () => {
                        shop = null;
                        // Slot index 0 is the one shown to the player as slot 1.
                        Say(SaveSlot(0) ? "Partie sauvegardee (emplacement 1) !" : "Echec de la sauvegarde.", Color.LightGreen);
                        return true;
                    }),
                    new ShopItem("Fermer", 0, null)
                });
                return;
            }
            switch (f.type) {
            case 1:
            case 21:
            case 31:
                // Sleep is possible only from 20:00 to before 06:00. If SleepMulti returns true,
                // it has taken over and nothing else happens here.
                if (hour >= 20f || hour < 6f) {
                    if (SleepMulti()) {
                        return;
                    }
                }
                if (hour >= 20f || hour < 6f) {
                    // After midnight the day has already rolled over, so only sleep that starts at
                    // 20:00 or later adds a day. Waking time 390 is 6.5 hours, which is 06:30.
                    if (hour >= 20f) {
                        day++;
                    }
                    time = 390f;
                    health = 100f;
                    hunger = Math.Max(0f, hunger - 15f);
                    thirst = Math.Max(0f, thirst - 15f);
                    ShowDlg(new string[] { "Zzz... Zzz...", "Natory tsara ianao ! (Tu as bien dormi.) Il est 6h30, jour " + day + "." });
                    return;
                }
                // During the day the bed only rests the player: +15 health, capped at 100, and 30
                // minutes pass. This increase does not check for the end of the day.
                health = Math.Min(100f, health + 15f);
                time += 30f;
                ShowDlg(new string[] { "Tsy mbola alina... (Pas encore la nuit.) Tu te reposes un peu : +15 vie." });
                return;
            case 4: {
                string[] news = new string[] {
                    "TVM : Les Barea gagnent 2-1 ! Toute l'ile fait la fete !",
                    "Meteo : orage sur Tana ce soir, prenez vos parapluies.",
                    "Vaovao : le prix du vary augmente au marche d'Analakely.",
                    "Un clip de salegy passe a fond... tu ne peux pas t'empecher de danser !",
                    "Reportage : la migration des baleines a Sainte-Marie.",
                    "Faits divers : un voleur de taxi-brousse court toujours a Tana... c'est toi ?"
                };
                ShowDlg(new string[] { "Ny fahitalavitra : " + news[rnd.Next(news.Length)] });
                return;
            }
            case 23:
                ShowDlg(new string[] { "L'ordinateur affiche Facebook... 47 notifications. Tu refermes vite." });
                return;
            // This case is reached only outside kind 13, or in kind 13 when the early check did
            // not return. Kinds 2 and 3 show a message only. Other rooms feed the player once per
            // day, tracked by the room's fridgeDay.
            case 7:
                if (room.kind == 3 || room.kind == 2) {
                    ShowDlg(new string[] { "Des boissons fraiches. Va payer a la caisse." });
                    return;
                }
                if (room.fridgeDay != day && TooFull(25f, 20f)) {
                    return;
                }
                if (room.fridgeDay != day) {
                    room.fridgeDay = day;
                    hunger = Math.Min(100f, hunger + 25f);
                    thirst = Math.Min(100f, thirst + 20f);
                    ShowDlg(new string[] { "Tu trouves des restes de vary sy laoka et un jus de goyave. Miam !" });
                    return;
                }
                ShowDlg(new string[] { "Le frigo est vide... reviens demain." });
                return;
            // Same daily rule as case 7, using potDay. TooFull(35, 0) is used because this only
            // adds hunger.
            case 8:
            case 20:
                if (room.kind == 2) {
                    ShowDlg(new string[] { "Ca sent bon le romazava... commande au comptoir !" });
                    return;
                }
                if (room.potDay != day && TooFull(35f, 0f)) {
                    return;
                }
                if (room.potDay != day) {
                    room.potDay = day;
                    hunger = Math.Min(100f, hunger + 35f);
                    ShowDlg(new string[] { "Vary mafana ! (Du riz chaud) Tu te sers une bonne assiette." });
                    return;
                }
                ShowDlg(new string[] { "La marmite est vide." });
                return;
            // Searchable furniture: state 0 means not yet searched. The state is set to 1 before
            // the roll, so each piece gives loot at most once. In kind 3, only type 22 can be
            // searched.
            case 6:
            case 16:
            case 22:
            case 35:
                if (room.kind == 3 && f.type != 22) {
                    ShowDlg(new string[] { "Plein de produits. Va payer a la caisse." });
                    return;
                }
                if (f.state == 0) {
                    f.state = 1;
                    // roll is 0 to 99. Under 35 gives cash (35%), 35 to 59 gives an item (25%),
                    // and the rest gives nothing (40%).
                    int roll = rnd.Next(100);
                    if (roll < 35) {
                        // rnd.Next(25) is 0 to 24, so cash is 200 to 2600 Ar. For example, 10
                        // gives 1200.
                        int cash = (2 + rnd.Next(25)) * 100;
                        money += cash;
                        ShowDlg(new string[] { "Tu fouilles... et tu trouves " + Fmt(cash) + " Ar !" });
                        return;
                    }
                    if (roll < 60) {
                        // An item id is picked evenly from this table. If AddItem fails, the item
                        // is lost but the piece still counts as searched.
                        int[] loot = new int[] { 0, 2, 4, 3, 6, 7, 8 };
                        int item = loot[rnd.Next(loot.Length)];
                        if (AddItem(item, 1)) {
                            ShowDlg(new string[] { "Tu fouilles... et tu trouves : " + IT.Name[item] + " ! (I : sac)" });
                            return;
                        }
                        ShowDlg(new string[] { "Tu trouves " + IT.Name[item] + ", mais ton sac est plein." });
                        return;
                    }
                    ShowDlg(new string[] { "Tu fouilles... Tsy misy na inona na inona. (Rien du tout.)" });
                    return;
                }
                ShowDlg(new string[] { "Deja fouille." });
                return;
            case 27:
                // Hours come from time / 60 and minutes from time % 60. For example, time 754
                // shows "12:34".
                ShowDlg(new string[] { "Il est " + ((int)(time / 60f)).ToString("00") + ":" + ((int)(time % 60f)).ToString("00") + "." });
                return;
            case 28:
                ShowDlg(new string[] { "Le drapeau malgache : Tanindrazana, Fahafahana, Fandrosoana." });
                return;
            case 25:
                ShowDlg(new string[] { "Dehors, la vie continue a Tana..." });
                return;
            case 26:
                ShowDlg(new string[] { room.kind == 9 ? "Portrait d'un souverain de l'Imerina." : "Un tableau : les rizieres en terrasses d'Ambositra." });
                return;
            case 5:
                ShowDlg(new string[] { "Une jolie plante. Elle aurait bien besoin d'eau..." });
                return;
            case 11:
                ShowDlg(new string[] { "Le coffre-fort de la banque. Ferme a double tour.", "(Pour braquer la banque, parle a un guichetier avec une arme a feu en main...)" });
                return;
            case 12:
                OpenShop("Distributeur BRED", new Func<List<ShopItem>>(BankMenu));
                return;
            case 14:
                ShowDlg(new string[] { "Les barreaux sont solides." });
                return;
            case 17:
                ShowDlg(new string[] { "Des armes exposees. Parle a l'armurier pour acheter." });
                return;
            case 18:
                ShowDlg(new string[] { "Le trone royal. Fady ! (Interdit de s'asseoir !)" });
                return;
            case 19: {
                string[] showcases = new string[] {
                    "Vitrine : le Satroka (chapeau) d'une reine de l'Imerina.",
                    "Vitrine : un Lefona, la sagaie des guerriers merina.",
                    "Vitrine : d'anciennes pieces d'argent coupees, utilisees comme monnaie.",
                    "Vitrine : un Lamba mena, linceul de soie rouge.",
                    "Vitrine : un plateau de Fanorona, le jeu de strategie national.",
                    "Vitrine : une Valiha, la cithare en bambou."
                };
                // f.state is used as the showcase index and wraps every 6. For example, state 7
                // shows entry 1.
                if (room.kind == 9) {
                    ShowDlg(new string[] { showcases[f.state % showcases.Length] });
                    return;
                }
                ShowDlg(new string[] { "Une vitrine bien gardee." });
                return;
            }
            case 30:
                ShowDlg(new string[] { "Carte de Madagascar : Tana au centre, Toamasina a l'est, Morondava a l'ouest." });
                return;
            case 29:
                ShowDlg(new string[] { "Hopitaly HJRA - Joseph Ravoahangy Andrianavalona." });
                return;
            case 34:
                ShowDlg(new string[] { room.kind == 6 ? "Avis de recherche... Le dessin te ressemble un peu !" : "Affiche : \"Promo sur le vary ce week-end !\"" });
                return;
            case 15:
                ShowDlg(new string[] { "Des papiers administratifs, des tampons... beaucoup de tampons." });
                return;
            // Sitting gives +3 health, capped at 100, and no time passes.
            case 3:
            case 13:
            case 24:
                ShowDlg(new string[] { "Tu t'assois un moment. Ca fait du bien." });
                health = Math.Min(100f, health + 3f);
                return;
            case 2:
                ShowDlg(new string[] { "Une table avec un napperon et une tasse de kafe." });
                return;
            case 10:
                ShowDlg(new string[] { "Il n'y a personne derriere le comptoir." });
                return;
            case 33:
                ShowDlg(new string[] { "Faites la queue, s'il vous plait." });
                return;
            // Only the desk with pal 5 belongs to the player. The checks run in this order, so the
            // message shown is for the first one that fails: contract, weekend, 9 to 17 hours,
            // then the 12 to 13 lunch break. StartWork runs only if all of them pass.
            case 36:
                if (f.pal != 5) {
                    ShowDlg(new string[] { "C'est le poste d'un collegue. Le tien a un post-it jaune." });
                    return;
                }
                if (!contract) {
                    ShowDlg(new string[] { "Ton ordinateur est verrouille.", "Va d'abord signer ton contrat a la salle RH." });
                    return;
                }
                if (IsWeekend()) {
                    ShowDlg(new string[] { "C'est le week-end (" + DateStr() + ") : Cencotrincs est ferme.", "Va plutot voir le match de foot au stade de Mahamasina (14h - 17h) !" });
                    return;
                }
                if (hour < 9f || hour >= 17f) {
                    ShowDlg(new string[] { "Horaires de travail : 9h - 17h. " + (hour < 9f ? "C'est bientot l'heure, patiente un peu !" : "La journee est finie, reviens demain matin !") });
                    return;
                }
                if (hour >= 12f && hour < 13f) {
                    ShowDlg(new string[] { "C'est la pause de midi ! Tout le monde est a la cantine. Reprise a 13h." });
                    return;
                }
                StartWork();
                return;
            case 42:
                ShowDlg(new string[] { "Toaka gasy, rhum arrange vanille, litchi, gingembre... Demande au barman !" });
                return;
            case 44:
                ShowDlg(new string[] { "BOUM BOUM BOUM ! La musique est a fond, ca fait vibrer le sol." });
                return;
            case 46:
                ShowDlg(new string[] { "Les platines du DJ. Parle-lui pour demander une chanson." });
                return;
            case 47:
                ShowDlg(new string[] { "DEPARTS : Toamasina 14:20 - A L'HEURE  |  Morondava 15:05 - RETARDE  |  Antsirabe 16:40 - A L'HEURE" });
                return;
            // A dance picks a random message. It costs 10 minutes and 5 thirst and gives 5 health.
            case 43: {
                string[] moves = new string[] {
                    "Tu danses le salegy comme un pro ! Les gens applaudissent.",
                    "Tu tentes un pas de tsapiky... pas mal du tout !",
                    "Tu enchaines les pas, tout le monde fait un cercle autour de toi !"
                };
                ShowDlg(new string[] { moves[rnd.Next(moves.Length)] });
                time += 10f;
                health = Math.Min(100f, health + 5f);
                thirst = Math.Max(0f, thirst - 5f);
                return;
            }
            // Each bet item carries its stake as its price. What the bet does is decided by
            // Billard.
            case 45:
                OpenShop("Billard - Parier", () => new List<ShopItem> {
                    new ShopItem("Parier 1 000 Ar", 1000, () => Billard(1000)),
                    new ShopItem("Parier 5 000 Ar", 5000, () => Billard(5000)),
                    new ShopItem("Parier 20 000 Ar", 20000, () => Billard(20000)),
                    new ShopItem("Fermer", 0, null)
                });
                return;
            // Case 37 gives +15 thirst and +5 health. Case 38 below gives +30 thirst. Both are
            // capped at 100 and cost no time.
            case 37:
                thirst = Math.Min(100f, thirst + 15f);
                health = Math.Min(100f, health + 5f);
                ShowDlg(new string[] { "Bzzzz... Un kafe bien serre. Te voila en forme !" });
                return;
            case 38:
                thirst = Math.Min(100f, thirst + 30f);
                ShowDlg(new string[] { "Glou glou... de l'eau fraiche." });
                return;
            case 39:
                ShowDlg(new string[] { "Objectif du mois : 10 000 calculs justes ! Courage l'equipe !", "(Quelqu'un a ecrit en petit : \"7 x 8 = 56, pas 54 !\")" });
                return;
            case 40:
                ShowDlg(new string[] { "L'imprimante est encore en panne... classique." });
                return;
            case 41: {
                // The opponent's score is 0 to 9, and a separate coin flip decides whether the
                // player wins or loses. Either way, 10 minutes pass.
                int score = rnd.Next(10);
                if (rnd.Next(2) == 0) {
                    ShowDlg(new string[] { "Tu joues au baby-foot... Tu gagnes 10 a " + score + " ! Ton collegue est vexe." });
                } else {
                    ShowDlg(new string[] { "Tu joues au baby-foot... Tu perds " + score + " a 10. La revanche demain !" });
                }
                time += 10f;
                return;
            }
            default:
                return;
            }
        }

        /// <summary>
        /// Draws the current interior into buf: background, tiles, frame, signs, flat furniture,
        /// then the depth-sorted furniture, NPCs, other players and the player. An optional alarm
        /// tint is applied last.
        /// </summary>
        private void RenderInside() {
            Interior room = inside;
            // The whole buffer is cleared first, so the area around the room stays dark.
            int bg = U.C(14, 12, 12);
            for (int i = 0; i < buf.Length; i++) {
                buf[i] = bg;
            }
            // Centres the room on the 480x270 screen and moves it 4 px lower. For example, a 20x12
            // room gives left 80 and top 43.
            int left = (480 - room.w * 16) / 2;
            int top = (270 - room.h * 16) / 2 + 4;
            float shakeX = 0f;
            float shakeY = 0f;
            if (shake > 0f) {
                // Each axis gets a random offset between -shake and +shake, which changes every
                // frame.
                shakeX = (float)(rnd.NextDouble() - 0.5) * shake * 2f;
                shakeY = (float)(rnd.NextDouble() - 0.5) * shake * 2f;
            }
            // Screen x is world x minus ox, so room pixel 0 lands at left. The shake is truncated
            // toward zero when cast to int.
            ox = -left + (int)shakeX;
            oy = -top + (int)shakeY;
            for (int ty = 0; ty < room.h; ty++) {
                for (int tx = 0; tx < room.w; tx++) {
                    byte tile = room.t[tx, ty];
                    // Tile 2 is drawn as wall top and tile 1 as wall face. Every other tile gets a
                    // floor variant, picked by (tx+ty*3)&3 to vary the pattern: tile (2,1) gives
                    // 5&3 = 1. Tiles 4 and 5 are then drawn over that floor.
                    Sprite spr = tile == 2 ? IArt.WallTop(room.wallC) : tile == 1 ? IArt.WallFace(room.wallC) : IArt.Floor(room.floor, (tx + ty * 3) & 3);
                    Blit(spr, tx * 16 - ox, ty * 16 - oy, false, 1f);
                    if (tile == 4) {
                        Blit(IArt.Mat(), tx * 16 - ox, ty * 16 - oy, false, 1f);
                    }
                    if (tile == 5) {
                        Blit(IArt.WallFace(room.wallC), tx * 16 - ox, ty * 16 - oy, false, 1f);
                        Blit(IArt.Door(), tx * 16 - ox, ty * 16 - oy, false, 1f);
                    }
                    // Tile 3 in row 2 gets a 3 px band in a darker shade (0.72) of the floor's
                    // first pixel colour.
                    if (tile == 3 && ty == 2) {
                        FillR(tx * 16 - ox, ty * 16 - oy, 16, 3, U.Sh(IArt.Floor(room.floor, 0).P[0], 0.72f));
                    }
                }
            }
            // Frame: 3 px on the left, right and bottom edges, and a darker 2 px strip along the
            // top.
            int frame = U.C(54, 46, 40);
            FillR(left - 3, top, 3, room.h * 16, frame);
            FillR(left + room.w * 16, top, 3, room.h * 16, frame);
            FillR(left - 3, top + room.h * 16, room.w * 16 + 6, 3, frame);
            FillR(left - 3, top - 2, room.w * 16 + 6, 2, U.Sh(frame, 0.6f));
            if (room.kind == 4) {
                Sign(19 - ox, 19 - oy, "BRED", U.C(200, 20, 40), U.C(255, 255, 255));
                Sign(164 - ox, 19 - oy, "BANKY", U.C(200, 20, 40), U.C(255, 255, 255));
            }
            // Warp labels use the same width formula as Sign, so each label is centred on its warp
            // column at x*16+8, near the top of the room.
            foreach (Warp warp in room.warps) {
                int width = warp.label.Length * 4 + 5;
                Sign(warp.x * 16 + 8 - width / 2 - ox, 3 - oy, warp.label, U.C(30, 60, 140), U.C(255, 255, 255));
            }
            if (room.kind == 10 && room.parent == null) {
                Sign(112 - ox, 19 - oy, "CENCOTRINCS", U.C(30, 60, 140), U.C(255, 220, 80));
            }
            // First pass: non-solid pieces, and solid pieces that lie entirely in the top two
            // rows, are blitted at once, under everything that is sorted. Type 43 cycles through
            // palettes 0 to 4, three steps per unit of gt.
            foreach (Furn fu in room.furn) {
                bool onWall = fu.y + fu.h <= 2;
                int pal = fu.type == 43 ? (int)(gt * 3f) % 5 : fu.pal;
                if (!fu.solid || onWall) {
                    Blit(IArt.Get(fu.type, fu.w, fu.h, pal), fu.x * 16 - ox, fu.y * 16 - oy, false, 1f);
                }
            }
            // The draw list is reused every frame. dlN counts the entries Add has written and is
            // reset here.
            dlN = 0;
            foreach (Furn fu in room.furn) {
                // Standing pieces are sorted by their bottom pixel row, (y+h)*16-1, so anything
                // whose feet are lower is drawn in front of them.
                if (fu.solid && fu.y + fu.h > 2) {
                    Shadow(fu.x * 16 + fu.w * 8 + 1, (fu.y + fu.h) * 16 - 1, fu.w * 7, 2.5f);
                    Sprite spr = IArt.Get(fu.type, fu.w, fu.h, fu.pal);
                    Add((fu.y + fu.h) * 16 - 1, spr, fu.x * 16 - ox, fu.y * 16 - oy, false, 1f);
                }
            }
            foreach (INpc npc in room.npcs) {
                if (NpcPresent(npc)) {
                    int dir = npc.dir;
                    int step = 0;
                    int bob = 0;
                    // Roles 16 and 18 animate at 4 ticks per unit of gt, shifted by tx*3 so they
                    // do not move in step. Step alternates between 1 and 3, and bob lifts the
                    // sprite 1 px on odd ticks. Role 16 also turns one quarter every 2 ticks.
                    if (npc.role == 16 || npc.role == 18) {
                        int tick = (int)(gt * 4f + npc.tx * 3);
                        if (npc.role == 16) {
                            dir = tick / 2 & 3;
                        }
                        step = 1 + (tick & 1) * 2;
                        bob = tick & 1;
                    }
                    // Direction 3 reuses the direction-2 sprite, flipped by the dir == 3 argument
                    // below.
                    int facing = dir == 3 ? 2 : dir;
                    Sprite spr = npc.role == 27 ? Art.DadaSit() : npc.role == 28 ? Art.Vip(facing, step) : Art.Person[npc.look][facing][step];
                    Shadow(npc.x, npc.y, 6f, 2f);
                    // The sprite is drawn from its feet: centred on npc.x with its bottom 2 px
                    // below npc.y, which is also its sort key.
                    Add(npc.y, spr, (int)npc.x - spr.W / 2 - ox, (int)npc.y - spr.H + 2 - bob - oy, dir == 3, 1f);
                }
            }
            NetInsideDrawables();
            // While panim is positive the walk frame is ((int)panim+1)&3, and 0 when standing.
            // Indoors the player is drawn at ipx/ipy, not px/py.
            int walk = panim > 0f ? ((int)panim + 1) & 3 : 0;
            int pface = pdir == 3 ? 2 : pdir;
            Sprite me = Art.Person[0][pface][walk];
            Shadow(ipx, ipy, 6f, 2f);
            Add(ipy, me, (int)ipx - me.W / 2 - ox, (int)ipy - me.H + 2 - oy, pdir == 3, 1f);
            // Only the first dlN entries are valid. They are sorted by ascending y, so lower
            // sprites are drawn later and appear in front.
            List<DI> items = dl.GetRange(0, dlN);
            items.Sort((p, q) => p.y.CompareTo(q.y));
            foreach (DI item in items) {
                Blit(item.s, item.x, item.yy, item.flip, item.shade);
            }
            NetInsideOverlay();
            // The alarm tint is on for every other quarter of a gt unit. It adds 50 to the red
            // channel, capped at 255, keeps green and blue, and forces full alpha. For example,
            // 0xFF804020 becomes 0xFFB24020.
            if (alarmT > 0f && ((int)(gt * 4f) & 1) == 0) {
                for (int i = 0; i < buf.Length; i++) {
                    int px0 = buf[i];
                    buf[i] = unchecked((int)0xFF000000) | Math.Min(255, ((px0 >> 16) & 255) + 50) << 16 | px0 & 0xFFFF;
                }
            }
        }

        /// <summary>
        /// Draws a 3x5 pixel font in which each glyph is a 15-character row-major string and '#'
        /// marks a lit pixel. Characters are 4 px apart, which leaves a 1 px gap. Each pixel is
        /// checked against the 480x270 bounds, so text that runs off the screen never writes
        /// outside buf. x and y are screen coordinates.
        /// </summary>
        private void PText(int x, int y, string s, int col) {
            for (int i = 0; i < s.Length; i++) {
                string glyph = IArt.Glyph(s[i]);
                for (int row = 0; row < 5; row++) {
                    for (int column = 0; column < 3; column++) {
                        if (glyph[row * 3 + column] == '#') {
                            int gx = x + i * 4 + column;
                            int gy = y + row;
                            if (gx >= 0 && gy >= 0 && gx < 480 && gy < 270) {
                                buf[gy * 480 + gx] = col;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Width is 4 px per character plus 5, so "GARE" is 21 px. Height 9 fits the 5 px text with
        /// 2 px of padding above and below. The layers are a dark outline (0.45), the body colour,
        /// and a lighter top line (1.25).
        /// </summary>
        private void Sign(int x, int y, string text, int bgc, int fg) {
            int width = text.Length * 4 + 5;
            int height = 9;
            FillR(x, y, width, height, U.Sh(bgc, 0.45f));
            FillR(x + 1, y + 1, width - 2, height - 2, bgc);
            FillR(x + 1, y + 1, width - 2, 1, U.Sh(bgc, 1.25f));
            PText(x + 3, y + 2, text, fg);
        }

        /// <summary>
        /// Culls buildings in tile units using the camera offset. The margins are wider on the left
        /// and bottom: 12 tiles to the left, 8 below, and 2 on the other sides.
        /// </summary>
        private void DrawSigns() {
            int minX = ox / 16 - 12;
            int maxX = (ox + 480) / 16 + 2;
            int minY = oy / 16 - 2;
            int maxY = (oy + 270) / 16 + 8;
            foreach (Bld bld in blds) {
                // Kinds 0 and 1 never get a sign, and kind 13 is skipped by the continue. Kind 12
                // is labelled only when its top-left tile is inside w.terminal. Any kind not
                // listed gets the default text.
                if (bld.kind != 0 && bld.kind != 1 && bld.r.Right >= minX && bld.r.X <= maxX && bld.r.Bottom >= minY && bld.r.Y <= maxY) {
                    string text;
                    int back;
                    int fore = U.C(255, 255, 255);
                    switch (bld.kind) {
                    case 13:
                        continue;
                    case 4:
                        text = "BRED";
                        back = U.C(200, 20, 40);
                        break;
                    case 10:
                        text = "CENCOTRINCS";
                        back = U.C(30, 60, 140);
                        fore = U.C(255, 220, 80);
                        break;
                    case 11:
                        text = "KITONOTONO";
                        // Kind 11 switches between two background colours every half unit of gt.
                        back = ((int)(gt * 2f) & 1) == 0 ? U.C(220, 40, 150) : U.C(150, 30, 200);
                        fore = U.C(255, 250, 200);
                        break;
                    case 12:
                        if (!w.terminal.Contains(bld.r.X, bld.r.Y)) {
                            continue;
                        }
                        text = "AEROPORT IVATO";
                        back = U.C(40, 120, 190);
                        break;
                    case 2:
                        text = "HOTELY";
                        back = U.C(240, 200, 50);
                        fore = U.C(60, 30, 20);
                        break;
                    case 3:
                        text = "EPICERIE";
                        back = U.C(50, 150, 80);
                        break;
                    case 5:
                        text = "HOPITALY";
                        back = U.C(250, 250, 250);
                        fore = U.C(210, 30, 40);
                        break;
                    case 6:
                        text = "POLISY";
                        back = U.C(40, 70, 160);
                        break;
                    case 7:
                        text = "ARMURERIE";
                        back = U.C(50, 46, 44);
                        fore = U.C(240, 80, 60);
                        break;
                    case 8:
                        text = "GARE";
                        back = U.C(230, 130, 40);
                        break;
                    case 16:
                        text = "+ FIANGONANA +";
                        back = U.C(110, 30, 40);
                        fore = U.C(255, 230, 150);
                        break;
                    case 15:
                        text = "GASY EXPRESS";
                        back = U.C(230, 120, 30);
                        fore = U.C(255, 255, 255);
                        break;
                    case 14:
                        text = "MATERAUTO";
                        back = U.C(30, 30, 36);
                        fore = U.C(250, 200, 40);
                        break;
                    default:
                        text = "ROVA";
                        back = U.C(120, 50, 30);
                        fore = U.C(240, 200, 90);
                        break;
                    }
                    // The sign is centred across the building and placed 2 tiles above its bottom
                    // edge plus 5 px. For example, r = (10,4,6,5) gives sy = 7*16+5 = 117.
                    int width = text.Length * 4 + 5;
                    int sx = bld.r.X * 16 + bld.r.Width * 8 - width / 2;
                    int sy = (bld.r.Bottom - 2) * 16 + 5;
                    Sign(sx - ox, sy - oy, text, back, fore);
                }
            }
        }

        /// <summary>
        /// Draws a 300x170 panel scaled by s, centred in the given rectangle and moved 4*s lower,
        /// with an 8*s bezel. It shows the current expression from WExpr with the typed wInput and
        /// a blinking cursor, feedback while wFeedT is above 0, and today's totals. Each brush is
        /// disposed by its using block.
        /// </summary>
        private void WorkScreen(Graphics g, float s, int dx, int dy, int dw, int dh) {
            float width = 300f * s;
            float height = 170f * s;
            float left = dx + (dw - width) / 2f;
            float top = dy + (dh - height) / 2f + 4f * s;
            using (SolidBrush bezel = new SolidBrush(Color.FromArgb(240, 36, 36, 42))) {
                g.FillRectangle(bezel, left - 8f * s, top - 8f * s, width + 16f * s, height + 16f * s);
            }
            using (SolidBrush screen = new SolidBrush(Color.FromArgb(250, 22, 40, 86))) {
                g.FillRectangle(screen, left, top, width, height);
            }
            using (SolidBrush titleBar = new SolidBrush(Color.FromArgb(255, 30, 60, 140))) {
                g.FillRectangle(titleBar, left, top, width, 14f * s);
            }
            using (SolidBrush white = new SolidBrush(Color.White)) {
                g.DrawString("CENCOTRINCS  -  Logiciel de calcul v2.0", fS, white, left + 5f * s, top + 3f * s);
            }
            using (SolidBrush yellow = new SolidBrush(Color.FromArgb(255, 220, 80))) {
                // Shows the number of the calculation in progress, one more than solvedToday.
                g.DrawString("Calcul n." + (solvedToday + 1), fS, yellow, left + width - 60f * s, top + 3f * s);
            }
            // The cursor is shown when (int)(gt*2.5) is even, so it blinks 1.25 times per unit of
            // gt.
            bool cursorOn = ((int)(gt * 2.5f) & 1) == 0;
            string line = WExpr() + " = " + wInput + (cursorOn ? "_" : " ");
            Txt(g, line, fB, Color.White, left + width / 2f, top + 34f * s, 1);
            // Feedback appears only while its timer runs and the text is not empty. It is green
            // when wFeedOk is true and red otherwise.
            if (wFeedT > 0f && wFeed != "") {
                Txt(g, wFeed, fM, wFeedOk ? Color.FromArgb(120, 240, 140) : Color.FromArgb(255, 110, 100), left + width / 2f, top + 88f * s, 1);
            }
            using (SolidBrush rule = new SolidBrush(Color.FromArgb(60, 255, 255, 255))) {
                g.FillRectangle(rule, left + 10f * s, top + 108f * s, width - 20f * s, 1f * s);
            }
            Txt(g, "Calculs justes aujourd'hui : " + solvedToday + "     Gagne : " + Fmt(earnedToday) + " Ar", fS, Color.FromArgb(200, 220, 255), left + width / 2f, top + 114f * s, 1);
            Txt(g, "500 Ar par calcul juste   |   Prime RH a 20 calculs : +2 000 Ar", fS, Color.FromArgb(160, 180, 220), left + width / 2f, top + 126f * s, 1);
            Txt(g, "Chiffres + ENTREE : valider    RETOUR : effacer    ECHAP : quitter le poste", fS, Color.Silver, left + width / 2f, top + 152f * s, 1);
        }
    }
}
