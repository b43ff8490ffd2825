/*
 * Starts each headless mode of the game as its own process through H.Mode and reads back the text
 * reports and images it leaves in a fresh temporary folder. Each test checks only exact lines,
 * counts and pixels from those files, not the game's state in memory. Line finds a report line by
 * its opening words, and Colours counts sampled pixel colours to tell a drawn image from an empty
 * one. All tests share the "net" collection, so xUnit runs them one after another and never
 * alongside the online and play tests.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;

namespace GasyCity.Tests
{
    /// <summary>The ten headless modes, each run as `GasyCity.exe --MODE PREFIX`, with its report read back.</summary>
    [Collection("net")]
    public class ModeTests
    {
        /// <summary>
        /// First throws when no line starts with start, so a missing report line fails the test
        /// before any assertion on its text.
        /// </summary>
        static string Line(string report, string start) { return File.ReadAllLines(report).First(l => l.StartsWith(start)); }
        static int Colours(string png, int top = 0, int right = 1 << 20)   // distinct colours of every 4th pixel below top and left of right
        {
            // Rows start at top/4 and number (Height - top)/4, columns number min(Width, right)/4;
            // for a 720-high sheet with top 90 that samples y = 88, 92, ... 712, i.e. 157 rows.
            using (var b = new Bitmap(png)) return Enumerable.Range(top / 4, (b.Height - top) / 4).SelectMany(y => Enumerable.Range(0, System.Math.Min(b.Width, right) / 4).Select(x => b.GetPixel(x * 4, y * 4).ToArgb())).Distinct().Count();
        }

        [Fact]
        public void JobsPayOncePerFisherAndFourJobsADay()
        {
            // Mode returns the folder path ending in "/", so the report name is simply appended;
            // it has already failed the test if the process ran past 20 minutes or wrote
            // CRASH.txt.
            string r = H.Mode("jobs") + "jobs.txt";
            Assert.StartsWith("1re peche : argent +4000", Line(r, "1re peche"));
            Assert.Contains("argent +0 (attendu 0)", Line(r, "2e peche"));
            Assert.Contains("boulots payes = 4/4 max", Line(r, "20 autres"));
            Assert.Contains("paye +0 (attendu 0)", Line(r, "affame"));
            Assert.EndsWith("capacite 60", Line(r, "camion gare a 60 px"));
            Assert.Contains("capacite 2 (attendu 2)", Line(r, "taxi-brousse gare a 600 px"));
        }

        [Fact]
        public void AutosaveWritesOnChangeAfterCooldownAndResumes()
        {
            string pre = H.Mode("autosave"), r = pre + "autosave.txt";
            Assert.EndsWith("True", Line(r, "fichier apres 4 s"));
            Assert.Contains("argent OUI", Line(r, "apres un achat"));
            Assert.EndsWith("= True", Line(r, "changement trop rapproche"));
            Assert.EndsWith("= True", Line(r, "... puis sauve"));
            Assert.EndsWith("= True", Line(r, "toutes les 5 min"));
            Assert.StartsWith("2e lancement : menu = Jouer, Nouvelle partie", Line(r, "2e lancement"));
            string resumed = File.ReadAllLines(r).Last();
            // The backreference \1 requires the money after "argent=" to be exactly the number
            // given as expected in parentheses.
            Assert.Matches(@"argent=(\d+) \(attendu \1\) litchis=2", resumed);
            Assert.True(File.Exists(pre + "autosave_reprise.png"));
        }

        [Fact]
        public void FullmapDrawsTheWholeWorld()
        {
            string pre = H.Mode("fullmap");
            using (var b = new Bitmap(pre + "GasyCity_map_complete_4608.png")) Assert.Equal(4608, b.Width);
            using (var b = new Bitmap(pre + "GasyCity_map_complete_2304.png")) Assert.Equal(2304, b.Width);
            // More than 1000 distinct sampled colours is taken as a fully drawn map rather than a
            // blank or single-colour image.
            foreach (string s in new[] { "map_complete_4608", "map_complete_2304", "carte_lieux_4K" }) Assert.True(Colours(pre + "GasyCity_" + s + ".png") > 1000, s);
        }

        [Fact]
        public void CatalogListsEveryItemJobVehicleAndWeapon()
        {
            string pre = H.Mode("catalog");
            foreach (string s in new[] { "1_objets", "2_emplois", "3_vehicules", "4_motos", "5_animaux", "6_armes" }) Assert.True(Colours(pre + s + ".png", 90, 200) > 10, s);   // the picture column holds sprites, not only the sheet's two bands
            string[] l = File.ReadAllLines(pre + "listes.txt");
            // IndexOf gives -1 when the header is absent, hence the check; the 21 lines after it
            // must then all be "- " entries, matching the count in the header.
            int items = System.Array.IndexOf(l, "=== OBJETS (21) ===");
            Assert.True(items >= 0);
            Assert.All(l.Skip(items + 1).Take(21), x => Assert.StartsWith("- ", x));
            Assert.Contains("=== EMPLOIS DES HABITANTS (17) ===", l);
            Assert.Contains(l, x => x.StartsWith("- Sarety (charrette a zebus) : "));
        }

        [Fact]
        public void MapReportsTownsOnLandAndRoadsOnTheIsland()
        {
            string pre = H.Mode("map"), r = pre + "map.txt";
            string[] l = File.ReadAllLines(r);
            // Exactly twelve report lines carry " mer=", and each of them must end with a zero
            // share.
            Assert.Equal(12, l.Count(x => x.Contains(" mer=")));
            Assert.All(l.Where(x => x.Contains(" mer=")), x => Assert.EndsWith("mer=0%", x));
            Assert.Equal("cases de route hors de l'ile : 0", Line(r, "cases de route"));
            // The full map image must be exactly World.N pixels wide.
            using (var b = new Bitmap(pre + "fullmap.png")) Assert.Equal(World.N, b.Width);
        }

        [Fact]
        public void DevCodeOpensTheMenuThatGivesMoneyTeleportsAndSpawns()
        {
            string r = H.Mode("dev") + "dev.txt";
            // The menu title must be quoted exactly as the report line gives it after the code is
            // entered.
            Assert.Equal("menu ouvert apres 4235 : MODE DEV  -  4235", Line(r, "menu ouvert"));
            Assert.Equal("argent +1000000", Line(r, "argent"));
            Assert.Equal("sous-menu : MODE DEV  -  Teleportation", Line(r, "sous-menu"));
            Assert.Equal("apres teleport : zone = Antsirabe", Line(r, "apres teleport"));
            // The first number is the vehicle count before spawning and the second the count
            // after; only an increase is required, since traffic may add more.
            var m = System.Text.RegularExpressions.Regex.Match(Line(r, "vehicules"), @"(\d+) -> (\d+)");
            Assert.True(int.Parse(m.Groups[2].Value) > int.Parse(m.Groups[1].Value), m.Value);   // traffic may add more
        }

        [Fact]
        public void BenchTimesBothSizes()
        {
            string[] l = File.ReadAllLines(H.Mode("bench") + "bench.txt");
            Assert.Contains(l, x => x.StartsWith("1280x720 : ") && x.Contains("fps possibles"));
            Assert.Contains(l, x => x.StartsWith("1920x1080 : ") && x.Contains("fps possibles"));
        }

        [Fact]
        public void RedeemHonoursEachCodeOnceAndRefusesAnEditedFile()
        {
            string pre = H.Mode("redeem");
            string[] l = File.ReadAllLines(pre + "redeem.txt");
            // The first four report lines are checked by position, so the codes must be tried in
            // this order; the later lines may appear anywhere.
            Assert.StartsWith("GASY-ZZZZ-9999 -> Code inconnu", l[0]);
            Assert.Contains("(argent 5000 -> 1005000)", l[1]);
            Assert.StartsWith("GASY-AAAA-1111 -> Code deja utilise", l[2]);
            Assert.EndsWith("premium=True", l[3]);
            Assert.Contains(l, x => x.StartsWith("GASY-HELI-3333 -> Code valide") && x.EndsWith("Helikoptera"));
            Assert.Contains(l, x => x.StartsWith("GASY-DADA-5555 -> Code valide") && x.EndsWith("potions : 5"));
            Assert.Contains(l, x => x.StartsWith("PC : tape \"GASYBATO6666\" + ENTREE -> Code valide"));
            Assert.Contains("nouveau lancement : premium=True titre=Mpanjaka", l);
            // The last line must record that the hand-edited purchases file gives neither premium
            // nor support.
            Assert.Equal("fichier achats modifie a la main : premium=False soutien=False (doit etre refuse)", l.Last());
            using (var b = new Bitmap(pre + "redeem_ecran.png"))
            {
                // the keyboard's "Code : GASY_" in its light blue: twelve monospaced glyphs, a letter fewer falls under 160 px
                var x = Enumerable.Range(0, b.Width * b.Height).Where(i => b.GetPixel(i % b.Width, i / b.Width).ToArgb() == Color.FromArgb(120, 200, 255).ToArgb()).Select(i => i % b.Width).DefaultIfEmpty().ToList();
                Assert.InRange(x.Max() - x.Min(), 160, 200);
            }
        }

        [Fact]
        public void LanJoinsWithTheRightPasswordOnly()
        {
            string r = H.Mode("lan") + "lan.txt";
            Assert.Contains("mdp=True", Line(r, "B voit 1 partie"));
            Assert.Contains("en jeu=False message='Mot de passe incorrect !'", Line(r, "B avec un mauvais"));
            Assert.Equal("B avec 1234 : en jeu=True role=2", Line(r, "B avec 1234"));
            Assert.Equal("A voit 1 joueur(s), B voit 1, C (pas dans la partie) voit 0", Line(r, "A voit"));
            // The backreference demands that A and B report the same value before "jour 4".
            Assert.Matches(@"A (\d+) jour 4 / B \1 jour 4$", Line(r, "heure synchronisee"));
            Assert.EndsWith("= True", Line(r, "B en voiture"));
            Assert.EndsWith("A voit B dans la piece = 1", Line(r, "meme maison"));
            Assert.Equal("chat chez A : Tel-Dralalin: On mange ici ? | Tel-Dralalin: Salama ! Aiza ianao ? | Tel-Dralalin: Tel-Dralalin est mort : abattu par la police", Line(r, "chat chez A"));
            // B sees its own messages under "Toi" and its own death with an empty sender, while A
            // sees the same three under B's name.
            Assert.Equal("chat chez B : Toi: On mange ici ? | Toi: Salama ! Aiza ianao ? | : Tu es mort : abattu par la police", Line(r, "chat chez B"));
            Assert.Equal("apres depart de l'hote : B en jeu=False", Line(r, "apres depart"));
        }

        [Fact]
        public void ShotTourRunsThroughTheGame()
        {
            string pre = H.Mode("shot");
            // More than 100 screenshots show that the tour ran through most of the game rather
            // than stopping early.
            Assert.True(Directory.GetFiles(pre, "*.png").Length > 100);
            Assert.EndsWith("sorti = True", File.ReadAllLines(pre + "redland.txt").Last());
            Assert.Contains("arrive = True", File.ReadAllText(pre + "taxi.txt"));
            // The anchored pattern must match the whole savetest.txt, so any extra field or
            // trailing text fails.
            Assert.Matches(@"^save=True reset=True load=True money=12345 day=3 bank=777 contract=True fusil=True coffre_hena=5 trading=234567 voiture_achetee=\w+ pos=True$", File.ReadAllText(pre + "savetest.txt"));
        }
    }
}
