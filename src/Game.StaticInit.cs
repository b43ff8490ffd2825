/*
 * Fills the static tables of the partial Game class once, in its static constructor, and declares
 * the small private record classes the rest of the class works with. Most tables are parallel
 * arrays that share one index: cars, weapons, foods, difficulty levels, the C, Z and M groups, and
 * the Red and Dou groups. Adding or removing an entry means editing every array of its group in
 * step. A few story objectives test named class constants, so changing such a constant also
 * changes those objectives. The story chapters hold objective predicates that read live
 * fields of the Game passed to them, so they keep no state of their own.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO.Compression;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace GasyCity
{
    partial class Game
    {

  /// <summary>
  /// Runs once, before the first access to any static member or the first Game instance, so every
  /// table below is ready before any game code reads it. An exception thrown here would leave the
  /// Game type unusable for the rest of the run.
  /// </summary>
  static Game()
  {
    Riddles = new string []
    {
      "La ou les aiguilles de pierre percent le ciel, a l'Ouest...",
      "Au fond du canyon de gres rouge, dans le grand Sud...",
      "Sur l'ile aux parfums, au Nord-Ouest, entouree par la mer...",
      "Tout au bout du Nord, la ou l'ile se termine...",
      "Sur une plage du Sud-Est, pres du vieux fort...",
      "Dans la foret humide, a l'est des rizieres en terrasses..."
    };
    // A four-byte signature. It and the other *Magic arrays in this constructor are all four bytes
    // long and differ from one another. Any change must keep them distinct, and every peer must
    // use the same bytes.
    ChatMagic = new byte[] { (byte)'G', (byte)'C', (byte)'M', (byte)'1' };
    // Ten quick phrases, each in Malagasy followed by its French gloss in parentheses, so each
    // whole string is one entry.
    ChatQuick = new string[]
    {
      "Salama ! (Salut !)", "Aiza ianao ? (T'es ou ?)", "Avia aty ! (Viens ici !)",
      "Andao hiara-dia ! (On y va ensemble !)", "Miandrasa kely ! (Attends-moi !)",
      "Polisy ! Mandosira ! (La police ! Fuyez !)", "Ampio aho ! (Aide-moi !)",
      "Misaotra ! (Merci !)", "Tsara be ! (Super !)", "Veloma ! (A plus !)"
    };
    CpTabs = new[] { "Tout", "Messages", "Morts", "Infos" };
    // Thirty names. OWNERS below repeats the first eighteen of them in the same order.
    FirstNames = new[]
    {
      "Rakoto", "Rabe", "Rasoa", "Ravao", "Randria", "Rafidy", "Haingo", "Fara", "Mamy", "Tiana",
      "Nirina", "Hery", "Lalao", "Bodo", "Faly", "Voahangy", "Andry", "Soa", "Miora", "Njaka",
      "Fidy", "Lova", "Noro", "Zo", "Tojo", "Hasina", "Mialy", "Toky", "Volana", "Ando"
    };
    ForeignNames = new[] { "Pierre", "Sophie", "John", "Anna", "Marco", "Lea", "Hans", "Emma", "Yuki", "Carlos" };
    // Calendar anchor. WDay and WDayFr start at Sunday, the same order as System.DayOfWeek, so
    // (int)date.DayOfWeek indexes either of them directly.
    Day1 = new DateTime(2027, 3, 1);   // 1 March 2027 was a Monday
    WDay = new[] { "Alahady (dim.)", "Alatsinainy (lun.)", "Talata (mar.)", "Alarobia (mer.)", "Alakamisy (jeu.)", "Zoma (ven.)", "Asabotsy (sam.)" };
    WDayFr = new[] { "Dimanche", "Lundi", "Mardi", "Mercredi", "Jeudi", "Vendredi", "Samedi" };
    // Slot 0 is empty so that DateTime.Month, which runs from 1 to 12, indexes the array directly.
    // For example, Month 3 gives "mars".
    MonthFr = new[] { "", "janvier", "fevrier", "mars", "avril", "mai", "juin", "juillet", "aout", "septembre", "octobre", "novembre", "decembre" };
    // CName, CPow, CHp, CWin, CCd and CDesc are parallel. Index i describes the same one of three
    // choices in every array, so all six must keep three entries in the same order.
    CName = new[] { "Mena (Le Rouge)", "Fotsy (Le Blanc)", "Mainty (Le Noir)" };
    CPow = new float[] { 12, 8, 10f };
    CHp = new float[] { 100, 115, 125 };
    CWin = new float[] { 0.32f, 0.50f, 0.40f };
    CCd = new float[] { 0.5f, 0.45f, 0.60f };
    CDesc = new[] { "Puissant mais fragile", "Rapide, frappe souvent, esquive facile", "Equilibre et resistant" };
    Bets = new int[] { 2000, 5000, 10000, 25000 };
    Owners = new[] { "Rakoto", "Randria", "Dadabe Solo", "Ndriana", "Bebe Lalao", "Ra-Naivo" };
    // BN and BP are parallel ten-entry arrays holding a name and a price. Entry 0 costs nothing.
    BN = new[] { "Demolir", "Mur bois", "Mur brique", "Sol", "Porte", "Fenetre", "Lit", "Table", "Plante", "Toit tole" };
    BP = new int[] { 0, 300, 600, 150, 2000, 900, 8000, 1500, 500, 400 };
    // Four rows of exactly ten characters each form a 4 by 10 grid of 40 keys, and KbSpecial adds
    // four more. A row of a different length would make the grid ragged.
    KbRows = new[] { "ABCDEFGHIJ", "KLMNOPQRST", "UVWXYZ0123", "456789-'._" };
    KbSpecial = new[] { "MAJ", "ESPACE", "EFFACER", "OK" };
    CuRows = new[] { "Nom", "Peau", "Coiffure", "Cheveux", "Couleur chapeau", "Haut", "Tenue", "Couleur du bas", "Lamba (chale)", "Au hasard !", "Terminer" };
    Parcels = new[] { "un colis", "un sac de riz", "des medicaments", "un telephone neuf", "des documents",
                      "un gateau d'anniversaire", "des pieces detachees", "un panier de litchis",
                      "des vetements", "une enveloppe" };
    // Index 0 is the no-team entry, so the two teams sit at 1 and 2.
    TeamName = new[] { "Aucune", "Rouge", "Bleue" };
    HitMagic = new byte[] { (byte)'G', (byte)'C', (byte)'H', (byte)'1' };
    AnimalCries = new[] { "Mooo !", "* Hiii hiii ! *", "* Krr krr *", "Kotkotkot !", "Kokoriko !", "Kotkot !", "* snif snif *", "Groin groin !" };
    // Sixteen vehicle types. Only the first and third set taxi. ai is 0 for the helicopter, the
    // boat, the tank and the golden car.
    CT = new[]
    {
      new CarType { name="Taxi 4L", len=24, wid=13, max=190, acc=150, brake=330, rad=10f, hp=100, ai=100, taxi=true },
      new CarType { name="Voiture", len=24, wid=13, max=240, acc=195, brake=360, rad=10f, hp=110, ai=115 },
      new CarType { name="Taxi-brousse", len=32, wid=15, max=170, acc=110, brake=280, rad=13, hp=180, ai=110, taxi=true },
      new CarType { name="Fiaran'ny Polisy", len=25, wid=13, max=255, acc=215, brake=380f, rad=10f, hp=170, ai=130 },
      new CarType { name="Moto", len=18, wid=8, max=275, acc=270, brake=420, rad=7, hp=60f, ai=125 },
      new CarType { name="Helikoptera", len=30, wid=14, max=300, acc=170, brake=260, rad=11, hp=160, ai=0 },
      new CarType { name="Lakana (bateau)", len=28, wid=12, max=210, acc=120, brake=200, rad=11, hp=140, ai=0 },
      new CarType { name="Kamiao (camion)", len=40, wid=16, max=150, acc=80, brake=240, rad=15, hp=260, ai=85 },
      new CarType { name="Citerne d'essence", len=40, wid=16, max=145, acc=75, brake=230, rad=15, hp=200, ai=80 },
      new CarType { name="Taxi-be", len=34, wid=15, max=160, acc=95, brake=270, rad=13, hp=200, ai=90 },
      new CarType { name="Sarety (charrette a zebus)", len=42, wid=18, max=70, acc=40, brake=160, rad=15, hp=150, ai=36 },
      new CarType { name="Tank (char d'assaut)", len=44, wid=24, max=125, acc=70, brake=260, rad=17, hp=1400, ai=0 },
      new CarType { name="4x4 tout-terrain", len=28, wid=15, max=235, acc=180, brake=340, rad=12, hp=190, ai=110 },
      new CarType { name="Pick-up", len=28, wid=14, max=225, acc=170, brake=330, rad=11, hp=150, ai=110 },
      new CarType { name="Voiture de sport", len=25, wid=12, max=335, acc=300, brake=440, rad=10f, hp=95, ai=140 },
      new CarType { name="FIARA VOLAMENA (voiture en or, indestructible)", len=26, wid=13, max=360, acc=320, brake=470, rad=10f, hp=9999, ai=0 }
    };
    // WN, WPrice, WAmmoPrice, WAmmoN, WRate, WDmg, WPel and WSpread are parallel ten-entry arrays
    // indexed by weapon. The first two weapons have zero in every price and ammo column. WDmg is
    // also zero for the bazooka and the grenades. WPel above 1 (5 for the shotgun, 3 for the
    // flamethrower) goes with the widest WSpread values, 0.22 and 0.20.
    WN = new[] { "Totohondry (poings)", "Antsy (coupe-coupe)", "Basy poleta (pistolet)", "Fusil a pompe", "Kalachnikov", "Bazooka (lance-roquettes)", "Uzi (mitraillette)", "Fusil de precision", "Lance-flammes", "Grenades" };
    WPrice = new int[] { 0, 1500, 8000, 20000, 40000, 150000, 30000, 60000, 90000, 25000 };
    WAmmoPrice = new int[] { 0, 0, 1000, 1500, 3000, 9000, 2500, 4000, 5000, 6000 };
    WAmmoN = new int[] { 0, 0, 24, 8, 60, 3, 80, 10, 150, 4 };
    WRate = new[] { 0.30f, 0.35f, 0.33f, 0.90f, 0.10f, 1.40f, 0.065f, 1.30f, 0.05f, 1.0f };
    WDmg = new float[] { 0, 0, 16, 11, 13, 0, 9, 70, 4, 0 };
    WPel = new[] { 0, 0, 1, 5, 1, 1, 1, 1, 3, 1 };
    WSpread = new[] { 0f, 0f, 0.04f, 0.22f, 0.09f, 0, 0.14f, 0.005f, 0.20f, 0 };
    // DN and every D-prefixed array down to DCarSpawn hold three values indexed by the same
    // difficulty level, 0 to 2. A fourth level would need an entry in each of them. DCarSpawn and
    // DBustFoot fall as difficulty rises, while DNear, DCarSpd, DPedSpd and DChase rise.
    DN = new[] { "Facile", "Normale", "Difficile" };
    DDecay = new[] { 6f, 9f, 12f };
    DNear = new[] { 230f, 290f, 330f };
    DCarSpd = new[] { 0.55f, 0.7f, 0.85f };
    DThr = new[] { 0.5f, 0.7f, 0.9f };
    DPedSpd = new[] { 48f, 58f, 70f };
    DChase = new[] { 250f, 320f, 400f };
    DShoot = new[] { 4, 3, 3 };
    DBustFoot = new[] { 1.1f, 0.8f, 0.6f };
    DBustCar = new float[] { 2.8f, 2.0f, 1.6f };
    DCarSpawn = new[] { 9, 5, 4 };
    // FN, FP, FH and FT are parallel nine-entry arrays. FH is zero for the three drinks at indices
    // 5 to 7, and FT is zero for the first four foods.
    FN = new[] { "Mofo gasy", "Koba ravina", "Sambos", "Masikita (brochettes zebu)", "Vary sy romazava", "Ranovola", "Jus de fruits", "Biere THB", "Voankazo (litchis)" };
    FP = new int[] { 200, 500, 300, 1000, 2500, 100, 800, 3000, 400 };
    FH = new int[] { 12, 20, 14, 30, 60, 0, 0, 0, 10 };
    FT = new int[] { 0, 0, 0, 0, 10, 30, 50, 35, 10 };
    // A separate array from the six-name Owners table above, despite the similar name. Its
    // contents match the first eighteen FirstNames entries.
    OWNERS = new[] { "Rakoto", "Rabe", "Rasoa", "Ravao", "Randria", "Rafidy", "Haingo", "Fara", "Mamy", "Tiana", "Nirina", "Hery", "Lalao", "Bodo", "Faly", "Voahangy", "Andry", "Soa" };
    // Unlike the other signatures, the last byte here is the number 50 rather than a character.
    // PongMagic works the same way.
    NetMagic = new byte[] { (byte)'G', (byte)'C', (byte)'L', 50 };
    JoinMagic = new byte[] { (byte)'G', (byte)'C', (byte)'J', (byte)'1' };
    AnsMagic = new byte[] { (byte)'G', (byte)'C', (byte)'A', (byte)'1' };
    RelayHost = "203.0.113.10";
    RelayHello = new byte[] { (byte)'G', (byte)'R', (byte)'H', (byte)'1' };
    ColName = new[] { "rouge", "bleue", "verte", "blanche", "noire", "jaune" };
    MgBets = new int[] { 1000, 5000, 10000, 25000, 50000 };
    // ZName, ZOdds, ZBase, ZChance and ZCol are parallel four-entry arrays. ZChance sums to
    // exactly 1 (0.45 + 0.28 + 0.17 + 0.10). ZOdds rises as ZChance falls, from 2 at 0.45 to 8 at
    // 0.10, so reordering one array without the others breaks that pairing.
    ZName = new[] { "Mavokely", "Tsy Maty", "Rainimena", "Kintana" };
    ZOdds = new[] { 2f, 3f, 5f, 8f };
    ZBase = new[] { 0.122f, 0.120f, 0.118f, 0.116f };
    ZChance = new[] { 0.45f, 0.28f, 0.17f, 0.10f };
    ZCol = new[] { 9132587, 15920612, 3812904, 12615744 };
    // MName and the other M arrays hold one entry for each of three opponents. MBet, MMult, MHp
    // and MDmg rise across the three, while MWarn and MIdle fall, so the last entry is the hardest
    // on every axis.
    MName = new[] { "Rabe (debutant)", "Kototsara (costaud)", "Ra-Mahery (champion)" };
    MBet = new int[] { 2000, 10000, 30000 };
    MMult = new[] { 2f, 2.3f, 2.8f };
    MHp = new[] { 70f, 105f, 140f };
    MDmg = new[] { 8f, 12f, 16f };
    MWarn = new[] { 0.85f, 0.65f, 0.5f };
    MIdle = new[] { 1.9f, 1.5f, 1.1f };
    WebTimeout = 8000;
    // RiskName and RiskBeta share an index, and RiskBeta runs from 0.4 up to 2.4 across the three
    // levels.
    RiskName = new[] { "Prudent", "Equilibre", "Agressif" };
    RiskBeta = new[] { 0.4f, 1.0f, 2.4f };
    DropMagic = new byte[] { (byte)'G', (byte)'C', (byte)'D', (byte)'1' };

    // Chapters are stored in array order. Each objective is built by O from its text, a completion
    // test and a progress formatter that may be null. The tests read only the Game passed in, so
    // the same delegates serve any instance. qFlags bits 1, 2 and 4, and bit 8, are each tested by
    // a different objective. In chapter 3, progress divides qDist by 1000 and formats it with
    // "0.0", so qDist 2360 gives "2.4 / 5 km" while the test itself needs qDist of at least 5000.
    QC = new QChap[5]
    {
      new QChap
      {
        // The first two objectives test qFlags bits 1 and 2 and have no progress formatter. The
        // third checks pocket money only, not the bank, with Pr(g.money, 10000) reporting
        // progress. The next chapter switches to money + bankMoney.
        title = "Chapitre 1 - Tonga eto Tana", sub = "Arrivee a la capitale",
        intro = new[]{"Taxi-brousse, 6 heures du matin. Tu descends a Tana avec un sac, un telephone et 5 000 Ar en poche.", "Neny t'a dit : \"Mandehana, anaka ! Va, et reviens quand tu seras quelqu'un.\"", "Ton histoire commence ici. Les objectifs s'affichent a droite de l'ecran (touche-les pour les cacher)."},
        obj = new[]{ O("Ouvre ton sac (bouton SAC ou touche I)", (Game g) => (g.qFlags & 1) != 0, null),
                     O("Mange ou bois quelque chose", (Game g) => (g.qFlags & 2) != 0, null),
                     O("Aie 10 000 Ar sur toi", (Game g) => g.money >= 10000, (Game g) => Pr(g.money, 10000)) },
        reward = 5000,
        outro = new[]{"Tu tiens debout dans la grande ville. Mais pour rester, il te faut un vrai travail."} },
      new QChap
      {
        title = "Chapitre 2 - Asa voalohany", sub = "Le premier travail",
        intro = new[]{"Le depot Gasy Express cherche des livreurs. Et la banque BRED garde ton argent a l'abri des voleurs."},
        obj = new[]{ O("Fais 3 livraisons pour Gasy Express", (Game g) => g.delCount >= 3, (Game g) => Pr(g.delCount, 3)),
                     O("Depose de l'argent a la banque BRED", (Game g) => g.bankMoney > 0, null),
                     O("Possede 50 000 Ar (poche + banque)", (Game g) => g.money + g.bankMoney >= 50000, (Game g) => Pr(g.money + g.bankMoney, 50000)) },
        reward = 15000,
        outro = new[]{"Le patron de Gasy Express te serre la main : \"Mahay ianao ! Tu es doue.\" Il est temps d'avoir tes propres roues."} },
      new QChap
      {
        title = "Chapitre 3 - Eny an-dalana", sub = "Sur la route",
        intro = new[]{"Une moto, une voiture ou un taxi : avec ton propre vehicule, toute l'ile s'ouvre a toi."},
        obj = new[]{ O("Achete ton propre vehicule", (Game g) => g.ownedCar != null, null),
                     O("Fais le plein dans une station", (Game g) => (g.qFlags & 4) != 0, null),
                     O("Roule 5 km avec ton vehicule", (Game g) => g.qDist >= 5000f, (Game g) => (g.qDist / 1000f).ToString("0.0") + " / 5 km") },
        reward = 30000,
        outro = new[]{"Les routes de Madagascar n'ont plus de secret pour toi. Maintenant, fais travailler ton argent !"} },
      new QChap
      {
        title = "Chapitre 4 - Mpandraharaha", sub = "L'entrepreneur",
        intro = new[]{"Les grossistes ($ sur la carte) vendent moins cher dans une ville et achetent plus cher dans une autre. Le port et la douane embauchent aussi."},
        obj = new[]{ O("Achete une marchandise chez un grossiste", (Game g) => (g.qFlags & 8) != 0, null),
                     O("Travaille a la douane ou comme docker", (Game g) => g.douScore > 0 || (g.qFlags & QF_DOCKER) != 0, null),
                     O("Possede 200 000 Ar (poche + banque)", (Game g) => g.money + g.bankMoney >= 200000, (Game g) => Pr(g.money + g.bankMoney, 200000)) },
        reward = 60000,
        outro = new[]{"On parle de toi dans les marches. Il ne te reste plus qu'a devenir vraiment riche."} },
      new QChap
      {
        title = "Chapitre 5 - Olona malaza", sub = "Quelqu'un de connu",
        intro = new[]{"Mets de l'argent de cote a la banque : 300 000 Ar, pour offrir une vraie vie a ta famille.", "Monte au port et a la douane jusqu'a devenir Inspecteur, et vise le million."},
        obj = new[]{ O("Aie 300 000 Ar a la banque", (Game g) => g.bankMoney >= 300000, (Game g) => Pr(g.bankMoney, 300000)),
                     O("Deviens Inspecteur des douanes (25 points)", (Game g) => g.douScore >= DOU_INSP, (Game g) => Pr(g.douScore, DOU_INSP)),
                     O("Possede 1 000 000 Ar (poche + banque)", (Game g) => g.money + g.bankMoney >= 1000000, (Game g) => Pr(g.money + g.bankMoney, 1000000)) },
        reward = 250000,
        outro = new[]{"Neny vient te voir en ville. Elle pleure de joie : \"Olona malaza ianao izao ! Tu es devenu quelqu'un.\"", "L'histoire principale est terminee... mais l'ile est grande. Continue a explorer et a faire fortune !"} }
    };
    RedeemUrl = "https://redeem-storage.example";
    // RedName, RedTheme and RedLogo are all sized 33 and share an index, so a new slot needs an
    // entry in all three. RedTheme values run from 0 to 8 and RedLogo values from 0 to 5.
    RedName = new string [33];
    RedName[0] = "Hall d'accueil - Tour Redland";
    RedName[1] = "Orange Madagascar - Agence clients";
    RedName[2] = "Orange Madagascar - Service clients (call center)";
    RedName[3] = "Orange Business Services";
    RedName[4] = "Orange Telecom - Reseau et technique";
    RedName[5] = "Orange Money";
    RedName[6] = "Orange Madagascar - Direction";
    RedName[7] = "Allo Mada - Centre d'appels";
    RedName[8] = "Vanilla Contact - Centre d'appels";
    RedName[9] = "Iarivo Relation Client - Centre d'appels";
    RedName[10] = "Nosy Call - Centre d'appels";
    RedName[11] = "Ravinala BPO - Centre d'appels";
    RedName[12] = "Tsara Voice - Centre d'appels";
    RedName[13] = "Gasy Connect - Centre d'appels";
    RedName[14] = "Mada Hotline - Centre d'appels";
    RedName[15] = "Restaurant d'entreprise Redland";
    RedName[16] = "Iarivo Bank";
    RedName[17] = "Aro Assurances";
    RedName[18] = "Rakoto & Associes - Avocats";
    RedName[19] = "Lemur Labs - Start-up tech";
    RedName[20] = "Tsingy Travel - Agence de voyages";
    RedName[21] = "Baobab Consulting";
    RedName[22] = "Salegy Media - Agence de pub";
    RedName[23] = "Radio Redland FM";
    RedName[24] = "Fiteny Academy - Ecole de langues";
    RedName[25] = "Vanille d'Or SARL - Import-export";
    RedName[26] = "Trano Design - Architectes";
    RedName[27] = "Hub Ankorondrano - Coworking";
    RedName[28] = "Salle des serveurs (data center)";
    RedName[29] = "Salle de conference panoramique";
    RedName[30] = "Direction de la tour (bureau du chef)";
    RedName[31] = "Secretariat de la presidence";
    RedName[32] = "Bureau de M. Tahina Rasolofo";
    RedTheme = new int[33] { 0, 1, 3, 2, 2, 2, 4, 3, 3, 3, 3, 3, 3, 3, 3, 5, 2, 2, 2, 2, 1, 2, 2, 2, 2, 2, 2, 2, 6, 7, 4, 4, 8 };
    RedLogo = new int[33] { 1, 0, 0, 0, 0, 0, 0, 2, 3, 2, 2, 3, 4, 3, 2, 1, 2, 2, 5, 4, 3, 5, 4, 1, 4, 3, 5, 4, 5, 1, 1, 1, 1 };
    // DouRanks and DouPay share an index, with pay rising with rank from 1500 to 4000.
    DouRanks = new string [3];
    DouRanks[0] = "Agent des douanes";
    DouRanks[1] = "Inspecteur des douanes";
    DouRanks[2] = "Responsable douanier";
    DouPay = new int[3] { 1500, 2500, 4000 };
    // DouVeh, DouFrom and DouContra have seven entries each, but DouSusp has six and DouCalm five.
    // Any index into these pools must stay within that array's own length.
    DouVeh = new string [7];
    DouVeh[0] = "Camion";
    DouVeh[1] = "Camionnette";
    DouVeh[2] = "Taxi-brousse";
    DouVeh[3] = "Conteneur debarque d'un cargo";
    DouVeh[4] = "Boutre (voilier de commerce)";
    DouVeh[5] = "Charrette a zebus";
    DouVeh[6] = "4x4 d'un touriste";
    DouFrom = new string [7];
    DouFrom[0] = "Port d'Ehoala";
    DouFrom[1] = "Maurice";
    DouFrom[2] = "La Reunion";
    DouFrom[3] = "les Comores";
    DouFrom[4] = "Mayotte";
    DouFrom[5] = "Durban (Afrique du Sud)";
    DouFrom[6] = "Mombasa (Kenya)";
    DouContra = new string [7];
    DouContra[0] = "du bois de rose (interdit !)";
    DouContra[1] = "des tortues radiata (espece protegee !)";
    DouContra[2] = "des saphirs non declares";
    DouContra[3] = "de l'or de contrebande";
    DouContra[4] = "de la vanille de contrebande";
    DouContra[5] = "des faux medicaments";
    DouContra[6] = "des lemuriens en cage (!)";
    DouSusp = new string [6];
    DouSusp[0] = "Le chauffeur transpire et evite ton regard.";
    DouSusp[1] = "Le poids de la cargaison ne correspond pas a la declaration.";
    DouSusp[2] = "Les papiers ont l'air neufs... trop neufs.";
    DouSusp[3] = "Une odeur de bois precieux sort de la bache.";
    DouSusp[4] = "Le chauffeur insiste : \"Tsy misy olana, tompoko !\" (aucun probleme)";
    DouSusp[5] = "Des caisses portent des marques effacees.";
    DouCalm = new string [5];
    DouCalm[0] = "Papiers en ordre, tampon de la mairie.";
    DouCalm[1] = "Le chauffeur te salue : \"Manao ahoana !\"";
    DouCalm[2] = "Cargaison bien rangee, rien d'anormal.";
    DouCalm[3] = "Facture et bon de livraison correspondent.";
    DouCalm[4] = "Le chauffeur montre ses papiers sans qu'on lui demande.";
    // Written as byte values rather than characters. PongMagic differs from it only in the last
    // byte, which is 50.
    PingMagic = new byte[4] { 71, 67, 81, 49 };
    PongMagic = new byte[4] { 71, 67, 81, 50 };
    ShareMagic = new byte[4] { 71, 67, 83, 49 };
    ShareEvMagic = new byte[4] { 71, 67, 69, 49 };
    PersMagic = new byte[4] { 71, 67, 80, 49 };
    spScale = -1f;
    SplashTips = new string [5];
    SplashTips[0] = "Astuce : appelle un taxi avec ton telephone (sac).";
    SplashTips[1] = "Astuce : le Zoma du vendredi, la nourriture est moins chere a Analakely.";
    SplashTips[2] = "Astuce : apres 20h, les malfrats rodent... reste en voiture !";
    SplashTips[3] = "Astuce : Cencotrincs paie 500 Ar par calcul juste.";
    SplashTips[4] = "Astuce : la BRED garde ton argent a l'abri des voleurs.";
    BusName = new string [4];
    BusName[0] = "Ligne 119 Analakely - Ampitatafika";
    BusName[1] = "Ligne 147 Analakely - Ankorondrano";
    BusName[2] = "Ligne 194 Gare - Ivato";
    BusName[3] = "Ligne 133 Ampitatafika - Ankorondrano";
    VolaMagic = new byte[4] { 71, 67, 86, 49 };
    // Five preset amounts. CashAmounts repeats them with 20000 inserted after 10000, so the two
    // arrays do not share indices beyond the third entry.
    VolaAmounts = new int[5] { 1000, 5000, 10000, 50000, 100000 };
    CashAmounts = new int[6] { 1000, 5000, 10000, 20000, 50000, 100000 };
    CycNames = new string [8];
    CycNames[0] = "Kalo";
    CycNames[1] = "Tsiory";
    CycNames[2] = "Fanja";
    CycNames[3] = "Hasina";
    CycNames[4] = "Lova";
    CycNames[5] = "Mahery";
    CycNames[6] = "Voary";
    CycNames[7] = "Rivo";
  }

        /// <summary>
        /// Holds a sprite with integer coordinates x and yy, a separate float y, a flip flag and a
        /// shade value.
        /// </summary>
        private class DI
        {
            public float y;
            public Sprite s;
            public int x;
            public int yy;
            public bool flip;
            public float shade;
        }

        /// <summary>
        /// A named point. The constructor packs the two floats into a PointF.
        /// </summary>
        private class Dest
        {
            public string name;
            public PointF p;

            public Dest(string n, float x, float y)
            {
                name = n;
                p = new PointF(x, y);
            }
        }

        /// <summary>
        /// Apart from Mine and Key, every member is a plain field. ownerName starts as an empty
        /// string rather than null, and the numeric fields start at zero.
        /// </summary>
        private class NetDrop
        {
            public int owner;
            public int seq;
            public int amount;
            public int winner;
            public float x;
            public float y;
            public float life;
            public float resend;
            public float claimT;
            public float keep;
            public string ownerName = "";

            public bool Mine(int me)
            {
                return owner == me;
            }

            /// <summary>
            /// Puts owner in the high 32 bits and seq in the low 32, so each owner and seq pair
            /// maps to a distinct long. The uint cast stops a negative seq from sign-extending over
            /// the owner bits. For example, owner 3 and seq 7 give 3 × 2^32 + 7 = 12884901895, and
            /// seq -1 fills only the low 32 bits.
            /// </summary>
            public long Key
            {
                get { return (long)owner << 32 | (uint)seq; }
            }
        }

        /// <summary>
        /// prog may be null, as several chapter objectives show. Every objective in the tables
        /// above supplies ok.
        /// </summary>
        private class QObj
        {
            public string txt;
            public Func<Game, bool> ok;
            public Func<Game, string> prog;
        }

        /// <summary>
        /// reward is a single amount for the whole chapter. intro and outro are arrays so a chapter
        /// can carry several lines of text.
        /// </summary>
        private class QChap
        {
            public string title;
            public string sub;
            public string[] intro;
            public string[] outro;
            public QObj[] obj;
            public int reward;
        }

        /// <summary>
        /// One inspection case: five text fields, the contra flag and a bribe amount.
        /// </summary>
        private class DouCase
        {
            public string veh;
            public string from;
            public string decl;
            public string clue;
            public string what;
            public bool contra;
            public int bribe;
        }

        /// <summary>
        /// name and web start as empty strings rather than null. The remaining fields start at zero
        /// or false.
        /// </summary>
        private class VolaTx
        {
            public int to;
            public int tx;
            public int amt;
            public int fee;
            public int tries;
            public bool cash;
            public float t;
            public string name = "";
            public string web = "";
        }
    }
}
