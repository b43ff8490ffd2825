/*
 * Starts either the game window or one of ten headless test runs chosen by the first argument.
 * Each test drives one or more Game instances frame by frame and writes PNG captures and text
 * reports under the path prefix given as the second argument. Run and Shot are shared by every
 * test: Run advances a Game by fixed 1/60 s steps, and Shot renders the current state at 1280x720
 * to a file. Tests feed input by setting entries of the Game's hit and kd arrays before stepping,
 * then read public fields and Test* hooks to build the report. Catalog lays out sprite sheets
 * through Sheet, FromBmp and CatRow, while FullMap and MapDump build whole-world images.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.InteropServices;


namespace GasyCity
{
/// <summary>
/// Holds only static members; the error counter below is shared by every Log call in the process.
/// </summary>
static class Program
{
    /// <summary>
    /// Number of exceptions Log has already written; once it exceeds 20, further calls do nothing.
    /// </summary>
    static int logged;
    public static void Log(Exception ex)
    {
        // The counter is checked before it is incremented, so entries are written while it is 0
        // through 20. That allows at most 21 exceptions per run, and the 22nd call returns at
        // once.
        if (logged > 20) return; logged++;
        // Appends a timestamp and the full exception text to a file next to the executable. Any
        // failure to write is swallowed, so logging never raises a second error.
        try { File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"GasyCity_erreurs.txt"),
            DateTime.Now+"\r\n"+ex+"\r\n\r\n"); } catch { }
    }

    /// <summary>
    /// Windows Forms needs the main thread in a single-threaded apartment for the window started
    /// below.
    /// </summary>
    [STAThread]
    static void Main(string[] args)
    {
        // tout argument commençant par -- active le mode essai
        if (args.Length >= 1 && args[0].StartsWith("--"))
            Game.TestMode = true;
        // Every test mode needs the prefix as a second argument. With only one argument nothing
        // matches and the normal window starts, still in test mode if that argument began with --.
        // Each mode catches its own exception and writes it to prefix + CRASH.txt instead of
        // letting the process fail.
        if (args.Length >= 2 && args[0] == "--jobs")
        {
            try { JobsTest(args[1]); } catch (Exception ex) { File.WriteAllText(args[1] + "CRASH.txt", ex.ToString()); }
            return;
        }
        if (args.Length >= 2 && args[0] == "--autosave")
        {
            // Test mode, set just above by the -- prefix, is switched off again before any Game is
            // built, because this run covers purchases ("mode achat").
            Game.TestMode = false;   // mode achat
            try { AutoSaveTest(args[1]); } catch (Exception ex) { File.WriteAllText(args[1] + "CRASH.txt", ex.ToString()); }
            return;
        }
        if (args.Length >= 2 && args[0] == "--fullmap")
        {
            try { FullMap(args[1]); } catch (Exception ex) { File.WriteAllText(args[1] + "CRASH.txt", ex.ToString()); }
            return;
        }
        if (args.Length >= 2 && args[0] == "--catalog")
        {
            try { Catalog(args[1]); } catch (Exception ex) { File.WriteAllText(args[1] + "CRASH.txt", ex.ToString()); }
            return;
        }
        if (args.Length >= 2 && args[0] == "--map")
        {
            try { MapDump(args[1]); } catch (Exception ex) { File.WriteAllText(args[1] + "CRASH.txt", ex.ToString()); }
            return;
        }
        if (args.Length >= 2 && args[0] == "--dev")
        {
            try { DevTest(args[1]); } catch (Exception ex) { File.WriteAllText(args[1] + "CRASH.txt", ex.ToString()); }
            return;
        }
        if (args.Length >= 2 && args[0] == "--bench")
        {
            try { Bench(args[1]); } catch (Exception ex) { File.WriteAllText(args[1] + "CRASH.txt", ex.ToString()); }
            return;
        }
        if (args.Length >= 2 && args[0] == "--redeem")
        {
            // For the same reason as in the autosave run, test mode is switched off first: gift
            // codes grant purchases.
            Game.TestMode = false;   // mode achat
            try { RedeemTest(args[1]); } catch (Exception ex) { File.WriteAllText(args[1] + "CRASH.txt", ex.ToString()); }
            return;
        }
        if (args.Length >= 2 && args[0] == "--lan")
        {
            try { LanTest(args[1]); } catch (Exception ex) { File.WriteAllText(args[1] + "CRASH.txt", ex.ToString()); }
            return;
        }

        if (args.Length >= 2 && args[0] == "--shot")
        {
            try { Shots(args[1]); } catch (Exception ex) { File.WriteAllText(args[1] + "CRASH.txt", ex.ToString()); }
            return;
        }
        // Reached with no arguments or with an unrecognised switch; Application.Run blocks until
        // the window closes.
        Application.EnableVisualStyles();
        Application.Run(new GameForm());   // sans argument : jeu normal
    }

    // ---------- outils de simulation pour tester sans écran ----------
    static void Shot(Game g, string path)
    {
        // Draws one frame of g into a 1280x720 bitmap and saves it as PNG. It does not advance the
        // game, so callers step with Run first.
        using (Bitmap b = new Bitmap(1280, 720))
        using (Graphics og = Graphics.FromImage(b)) { g.Render(og, 1280, 720); b.Save(path, ImageFormat.Png); }
    }
    static void Run(Game g, float sec)
    {
        // Advances g by sec * 60 fixed steps of 1/60 s, so timing is deterministic and independent
        // of real time. For example, sec = 1.5 gives 90 Update calls. With sec = 0.02 the bound is
        // 1.2, so the loop runs for i = 0 and 1, which is two frames.
        for (int i = 0; i < sec * 60f; i++) g.Update(1f / 60f);
    }
    // Mesure la cadence : après quelques secondes de jeu, on chronomètre 240 images (calcul = Update, dessin = Render)
    // et on en fait la moyenne.
    static void Bench(string pre)
    {
        // Skips the splash, presses key index 13 to leave the title as the other tests do, and
        // lets the game settle briefly. It then moves to the market at time 600, which is 10:00
        // because time counts minutes of the day.
        Game g = new Game(); g.splashT = 0f; g.hit[13] = true; Run(g, 0.2f);
        // Three seconds of play fill the area with pedestrians and vehicles before timing starts.
        g.time = 600f; g.TestGoto((g.w.market.X + 7) * 16, (g.w.market.Y + 16) * 16); Run(g, 3f);
        string r = "";
        Size[] sizes = { new Size(1280, 720), new Size(1920, 1080) };
        foreach (Size s in sizes)
        {
            // A BufferedGraphics allocated against the desktop device context gives an off-screen
            // surface of each size, so Render draws into a window-style buffer rather than a plain
            // Bitmap.
            using (Graphics og = Graphics.FromHwnd(IntPtr.Zero))
            using (BufferedGraphics bg = BufferedGraphicsManager.Current.Allocate(og, new Rectangle(0, 0, s.Width, s.Height)))
            {
                // fastBlit stays on for both sizes. Update and Render of each frame are timed
                // separately against one Stopwatch.
                Graphics bOg = bg.Graphics; g.fastBlit = true;
                var sw = System.Diagnostics.Stopwatch.StartNew();
                double tUpdate = 0, tDraw = 0; int frames = 240;
                for (int i = 0; i < frames; i++)
                {
                    var t0 = sw.Elapsed; g.Update(1f / 60f); var t1 = sw.Elapsed;
                    g.Render(bOg, s.Width, s.Height); var t2 = sw.Elapsed;
                    tUpdate += (t1 - t0).TotalMilliseconds; tDraw += (t2 - t1).TotalMilliseconds;
                }
                // Averages over 240 frames and derives the frame rate from the sum of both
                // averages. For example, 2.00 ms of update and 6.00 ms of drawing give 1000 / 8 =
                // 125 fps possible. The world, scaling and HUD figures are read from the Game
                // after the loop.
                r += s.Width + "x" + s.Height + " : calcul " + (tUpdate / frames).ToString("0.00") + " ms, dessin " + (tDraw / frames).ToString("0.00")
                    + " ms (monde " + g.pfWorld.ToString("0.00") + ", agrandi " + g.pfBlit.ToString("0.00") + ", interface " + g.pfHud.ToString("0.00")
                    + ") => " + (1000.0 / (tUpdate / frames + tDraw / frames)).ToString("0") + " fps possibles ; pietons " + g.peds.Count + " vehicules " + g.cars.Count + "\r\n";
            }
        }
        // One line per screen size, in the order of the sizes array.
        File.WriteAllText(pre + "bench.txt", r);
    }
    // Teste les petits boulots (pêche) : paiement, limite par jour, faim et soif, capacité de transport.
    static void JobsTest(string pre)
    {
        // Each check changes one condition from the state left by the previous one and records the
        // money difference. The lines therefore read as a sequence: first payment, repeat on the
        // same day, daily limit, next day, hunger, then carrying capacity.
        string r = "";
        Game g = new Game(); g.splashT = 0f; g.started = true; Run(g, 0.2f);
        // The same fisherman Ped is reused below to test that one fisher pays only once per day.
        Ped fisher = g.TestPed(2);
        int m0 = g.money; float h0 = g.hunger, t0 = g.thirst;
        g.OddJobTest(fisher);
        r += "1re peche : argent +" + (g.money - m0) + " faim " + h0 + "->" + g.hunger + " soif " + t0 + "->" + g.thirst + "\r\n";
        m0 = g.money; g.OddJobTest(fisher);
        r += "2e peche meme pecheur, meme jour : argent +" + (g.money - m0) + " (attendu 0) msg=" + g.TestLastMsg() + "\r\n";
        int gain = 0;
        // Hunger and thirst are refilled to 100 before each of twenty new fishermen, so only the
        // per-day job count can stop payment. The report expects at most 4 paid jobs.
        for (int i = 0; i < 20; i++) { g.hunger = 100f; g.thirst = 100f; int m = g.money; g.OddJobTest(g.TestPed(2)); gain += g.money - m; }
        r += "20 autres pecheurs le meme jour : boulots payes = " + g.TestOddCount() + "/4 max, gain " + gain + "\r\n";
        // Incrementing day is expected to lift both limits, so the first fisherman pays again.
        g.day++; g.hunger = 100f; g.thirst = 100f; m0 = g.money; g.OddJobTest(fisher);
        r += "lendemain : de nouveau paye +" + (g.money - m0) + "\r\n";
        // Hunger and thirst are dropped to 10 on a fresh day, which isolates the rule that a
        // starving player is not paid.
        g.hunger = 10f; g.thirst = 10f; g.day++; m0 = g.money; g.OddJobTest(g.TestPed(2));
        r += "affame : paye +" + (g.money - m0) + " (attendu 0)\r\n";
        r += "a pied sans vehicule : capacite " + g.TestCapacity() + "\r\n";
        // TestCargoNear parks a vehicle of the given type at the given pixel distance. The report
        // expects 2 at 600 px, so a vehicle that far away should not add capacity.
        r += "camion gare a 60 px : capacite " + g.TestCargoNear(7, 60f) + "\r\n";
        r += "taxi-brousse gare a 60 px : capacite " + g.TestCargoNear(2, 60f) + "\r\n";
        r += "taxi-brousse gare a 600 px : capacite " + g.TestCargoNear(2, 600f) + " (attendu 2)\r\n";
        File.WriteAllText(pre + "jobs.txt", r);
    }

    // Teste la sauvegarde automatique et la reprise au lancement suivant.
    static void AutoSaveTest(string pre)
    {
        // The folder is wiped and recreated so the first launch sees no save. SaveRootOverride
        // redirects saving into it, and save files land in its sauvegardes subfolder.
        string dir = pre + "autosave_dir";
        if (Directory.Exists(dir)) Directory.Delete(dir, true); Directory.CreateDirectory(dir);
        Game.SaveRootOverride = dir;
        string r = "";
        Game g = new Game(); g.splashT = 0f; Run(g, 0.1f);
        // Menu entries are recorded before pressing play so the second launch can be compared
        // against them.
        r += "1er lancement : menu = " + String.Join(", ", g.TestMenuItems()) + "\r\n";
        g.hit[13] = true; Run(g, 0.2f);   // Jouer
        r += "apres Jouer : started=" + g.started + " argent=" + g.money + "\r\n";
        Run(g, 4f);
        // Slot 1 must exist after four seconds of play.
        r += "fichier apres 4 s : " + File.Exists(dir + "\\sauvegardes\\emplacement1.sav") + "\r\n";
        // A large money jump and two units of item 8 mimic a purchase. The next 7 s of play must
        // write them to slot 1, which is checked by searching the file for the money= line.
        g.money += 12345; g.AddItem(8, 2);   // achat : argent + 2 litchis
        Run(g, 7f);
        string s1 = File.ReadAllText(dir + "\\sauvegardes\\emplacement1.sav");
        r += "apres un achat (+12345 Ar, litchis) : sauvegarde contient argent " + (s1.Contains("money=" + g.money) ? "OUI (" + g.money + ")" : "NON") + "\r\n";
        // A second change made less than 6 s after the last save must not be written yet. Five
        // more seconds later, 7 s in all, it must be.
        g.money += 1; Run(g, 2f);   // nouvelle somme moins de 6 secondes après : attend encore
        r += "changement trop rapproche (< 6 s) : pas encore sauve = " + !File.ReadAllText(dir + "\\sauvegardes\\emplacement1.sav").Contains("money=" + g.money) + "\r\n";
        Run(g, 5f);
        r += "... puis sauve = " + File.ReadAllText(dir + "\\sauvegardes\\emplacement1.sav").Contains("money=" + g.money) + "\r\n";
        DateTime t1 = File.GetLastWriteTime(dir + "\\sauvegardes\\emplacement1.sav");
        // The one-second sleep lets the file's last-write time advance measurably. TestAutoT(299)
        // puts the periodic timer just under five minutes, so 1.5 s of play must trigger a save
        // even though nothing changed.
        Thread.Sleep(1100); g.TestAutoT(299f); Run(g, 1.5f);   // toutes les 5 min, même rien ne change
        r += "toutes les 5 min (sans rien changer) : resauve = " + (File.GetLastWriteTime(dir + "\\sauvegardes\\emplacement1.sav") > t1) + "\r\n";
        int money = g.money, day = g.day;
        // A second Game in the same process acts as the next launch and reads the same override
        // folder. Its menu, its money after pressing play, and its item 8 count should match what
        // the first instance saved.
        Game g2 = new Game(); g2.splashT = 0f; Run(g2, 0.1f);
        r += "2e lancement : menu = " + String.Join(", ", g2.TestMenuItems()) + "\r\n";
        g2.hit[13] = true; Run(g2, 0.2f);
        r += "apres Jouer : started=" + g2.started + " argent=" + g2.money + " (attendu " + money + ") litchis=" + g2.inv[8] + "\r\n";
        Shot(g2, pre + "autosave_reprise.png");
        File.WriteAllText(pre + "autosave.txt", r);
    }
    // Teste les codes cadeaux avec un faux serveur local.
    static void RedeemTest(string pre)
    {
        // A fresh save folder means no earlier redemption or purchase file affects the results.
        string dir = pre + "redeem_dir";
        if (Directory.Exists(dir)) Directory.Delete(dir, true); Directory.CreateDirectory(dir);
        Game.SaveRootOverride = dir;
        // In-memory code table for the fake server. Each code maps to a reward string. A
        // redemption adds a separate "used:" + code entry holding the body the client sent.
        var db = new System.Collections.Generic.Dictionary<string, string>();
        db["GASY-AAAA-1111"] = "money:1000000";
        db["GASY-PREM-2222"] = "premium";
        db["GASY-HELI-3333"] = "vehicle:heli";
        db["GASY-TITR-4444"] = "title:Mpanjaka";
        db["GASY-DADA-5555"] = "pack:dadarabe";
        db["GASY-BATO-6666"] = "vehicle:bateau";
        // Listens on a fixed localhost port; Game.RedeemUrl is pointed at it below, so the game's
        // requests reach this thread.
        HttpListener hl = new HttpListener(); hl.Prefixes.Add("http://localhost:47801/"); hl.Start();
        new Thread(delegate ()
        {
            // Serves one request at a time until Stop, which makes GetContext throw and ends the
            // loop. The thread is a background thread, so it never keeps the process alive.
            while (hl.IsListening)
            {
                HttpListenerContext c;
                try { c = hl.GetContext(); } catch { break; }
                string path = c.Request.Url.AbsolutePath;
                string reqBody = new StreamReader(c.Request.InputStream).ReadToEnd();
                string body = "null"; int stat = 200;
                // Accepts only /codes/<code>.json, optionally with /usedBy or /usedAt before
                // .json. For example, /codes/GASY-PREM-2222/usedBy.json gives group 1 =
                // GASY-PREM-2222 and group 2 = /usedBy. Any other path gets 401.
                System.Text.RegularExpressions.Match mm = System.Text.RegularExpressions.Regex.Match(path, @"^/codes/([^/]+?)(/usedBy|/usedAt)?\.json$");
                // The lock covers both the read and the update of the table, so the
                // check-then-mark of a redemption happens as one step.
                lock (db)
                {
                    if (!mm.Success) { stat = 401; body = "{\"error\":\"Permission denied\"}"; }
                    else
                    {
                        string code = mm.Groups[1].Value, sfx = mm.Groups[2].Value;
                        // A GET of the bare code returns the reward, plus usedBy once the code has
                        // been redeemed; an unknown code gets the literal body null with status
                        // 200. A PUT to /usedBy succeeds only once per known code: it stores the
                        // body without quotes and echoes it, and a second attempt gets 401. A PUT
                        // to /usedAt always returns a fixed number.
                        if (c.Request.HttpMethod == "GET" && sfx == "")
                        { if (db.ContainsKey(code)) body = "{\"label\":\"x\",\"reward\":\"" + db[code] + "\"" + (db.ContainsKey("used:" + code) ? ",\"usedBy\":\"" + db["used:" + code] + "\"" : "") + "}"; }
                        else if (c.Request.HttpMethod == "PUT" && sfx == "/usedBy")
                        { if (!db.ContainsKey(code) || db.ContainsKey("used:" + code)) { stat = 401; body = "{\"error\":\"Permission denied\"}"; } else { db["used:" + code] = reqBody.Trim('"'); body = reqBody; } }
                        else if (c.Request.HttpMethod == "PUT" && sfx == "/usedAt")
                        { body = "1700000000000"; }
                        else { stat = 401; body = "{\"error\":\"Permission denied\"}"; }
                    }
                }
                // The status code is set before the body is written, because HttpListener sends
                // the headers with the first bytes of output.
                byte[] bb = Encoding.UTF8.GetBytes(body);
                c.Response.StatusCode = stat; c.Response.OutputStream.Write(bb, 0, bb.Length);
                c.Response.Close();
            }
        }) { IsBackground = true }.Start();
        Game.RedeemUrl = "http://localhost:47801";
        // The Game is created after RedeemUrl is set, so it talks to the local server.
        Game g = new Game(); g.splashT = 0f; g.hit[13] = true; Run(g, 0.3f);
        string r = "";
        // Starts a redemption, then alternates game frames with 10 ms sleeps while the request is
        // busy, up to 300 rounds. It returns the code together with the resulting message.
        Func<string, string> go = delegate (string code)
        {
            g.StartRedeem(code);
            for (int i = 0; i < 300 && g.TestRedeemBusy(); i++) { g.Update(1f / 60f); Thread.Sleep(10); }
            g.Update(1f / 60f);   // une image pour faire partir le message de validation
            return code + " -> " + g.redeemMsg;
        };
        int money0 = g.money;
        // Order matters. An unknown code comes first, then the lowercase form of a valid code,
        // then that same code in uppercase. The uppercase result therefore depends on what the
        // lowercase attempt did on the server.
        r += go("GASY-ZZZZ-9999") + "\r\n";
        r += go("gasy-aaaa-1111") + "  (argent " + money0 + " -> " + g.money + ")\r\n";
        r += go("GASY-AAAA-1111") + "\r\n";
        r += go("GASY-PREM-2222") + "  premium=" + g.premium + "\r\n";
        // Pay is called with a base of 5000 so the premium rate appears next to the base amount.
        r += "salaire livraison Premium : " + g.Pay(5000) + " Ar (au lieu de " + 5000 + ")\r\n";
        r += go("GASY-HELI-3333") + "  vehicule perso : " + g.TestOwnedCar() + "\r\n";
        r += go("GASY-TITR-4444") + "  nom en multi : " + g.NetShownName() + "\r\n";
        r += go("GASY-DADA-5555") + "  potions : " + g.inv[17] + "\r\n";
        Shot(g, pre + "redeem_jeu.png");
        // Opens the code entry screen and types four letters by key index to capture it
        // mid-typing. Key index 27 then leaves it, and the menu page and pause are reset by hand.
        g.paused = true; g.OpenRedeem();
        foreach (int k in new int[] { 71, 65, 83, 89 }) { g.hit[k] = true; Run(g, 0.02f); }   // G A S Y
        Shot(g, pre + "redeem_ecran.png");
        g.hit[27] = true; Run(g, 0.02f); g.menuPage = 0; g.paused = false;
        // saisie par caractères reçus : le code tapé sans tirets, puis ENTREE
        Game.HasKeyChars = true;
        // With HasKeyChars on, the code is typed without dashes. A letter uses its own character
        // code as key index, and a digit uses 48 + (ch - 48), which is also its character code:
        // '6' gives 54. After Enter, the same polling as in go waits for the server.
        g.paused = true; g.OpenRedeem();
        { string typed = "GASYBATO6666"; foreach (char ch in typed) { int kk = (ch >= 'A' && ch <= 'Z') ? ch : 48 + (ch - 48); g.hit[kk] = true; Run(g, 0.02f); } }
        string entered = g.redeemText;
        g.hit[13] = true; Run(g, 0.02f);
        for (int i = 0; i < 300 && g.TestRedeemBusy(); i++) { g.Update(1f / 60f); Thread.Sleep(10); }
        g.Update(1f / 60f);
        r += "PC : tape \"" + entered + "\" + ENTREE -> " + g.redeemMsg + "\r\n";
        Game.HasKeyChars = false;
        g.menuPage = 0; g.paused = false;
        // New instances read what the redemptions saved in the folder, so premium and the title
        // should survive a restart.
        Game g2 = new Game();
        r += "nouveau lancement : premium=" + g2.premium + " titre=" + g2.title2 + "\r\n";
        // fichier "achats.txt" modifié à la main : doit être refusé
        string fA = Path.Combine(dir, "achats.txt"); string[] lA = File.ReadAllLines(fA);
        // Edits the first line of achats.txt by hand, setting soutien to 1. A Game built
        // afterwards is expected to reject the edited file, which the report shows through its
        // premium and supporter values.
        lA[0] = lA[0].Replace("premium=1", "premium=1").Replace("soutien=0", "soutien=1");
        File.WriteAllLines(fA, lA);
        Game g4 = new Game();
        r += "fichier achats modifie a la main : premium=" + g4.premium + " soutien=" + g4.supporter + " (doit etre refuse)\r\n";
        // Stopping the listener ends the server thread's loop.
        hl.Stop();
        File.WriteAllText(pre + "redeem.txt", r);
    }
    static void DevTest(string pre)
    {
        // Enters play, then types the digits 4, 2, 3 and 5 by key index to open the developer
        // menu. The menu is navigated only with repeated presses of key index 40 followed by
        // Enter, so the press counts pick fixed entries: 5 for the submenu, 4 more for a teleport
        // target, then 9 (the vehicle submenu, after the debug entry) and 9 for a vehicle.
        Game g = new Game(); g.splashT = 0f; g.hit[13] = true; Run(g, 0.2f);   // Jouer
        string r = "";
        // code 4235 : ouvre le menu de développement
        foreach (int k in new int[] { 52, 50, 51, 53 }) { g.hit[k] = true; Run(g, 0.02f); }
        r += "menu ouvert apres 4235 : " + g.ShopTitleDbg() + "\r\n";
        Shot(g, pre + "dev_menu.png");
        int money0 = g.money;
        // The first entry takes effect immediately, so money is compared right after one Enter.
        g.hit[13] = true; Run(g, 0.02f);   // l'argent s'ajoute tout de suite
        r += "argent +" + (g.money - money0) + "\r\n";
        // The menu is reopened before each press sequence, so each count is measured from the
        // state right after opening.
        g.OpenDev();
        for (int i = 0; i < 5; i++) { g.hit[40] = true; Run(g, 0.02f); }
        g.hit[13] = true; Run(g, 0.02f);
        r += "sous-menu : " + g.ShopTitleDbg() + "\r\n";
        Shot(g, pre + "dev_tp.png");
        for (int i = 0; i < 4; i++) { g.hit[40] = true; Run(g, 0.02f); }
        g.hit[13] = true; Run(g, 0.5f);
        // The zone at the player's new position shows where the teleport landed.
        r += "apres teleport : zone = " + g.w.Zone(g.px, g.py) + "\r\n";
        g.OpenDev();
        for (int i = 0; i < 9; i++) { g.hit[40] = true; Run(g, 0.02f); }
        g.hit[13] = true; Run(g, 0.02f);
        for (int i = 0; i < 9; i++) { g.hit[40] = true; Run(g, 0.02f); }
        // Comparing the vehicle count before and after the last Enter shows whether a vehicle was
        // spawned.
        int n0 = g.cars.Count;
        g.hit[13] = true; Run(g, 0.3f);
        r += "vehicules : " + n0 + " -> " + g.cars.Count + "\r\n";
        Shot(g, pre + "dev_heli.png");
        File.WriteAllText(pre + "dev.txt", r);
    }
    static void FullMap(string pre)
    {
        // Stitches the whole world from many game-sized views into one half-scale image, adds
        // place names, and saves it with a reduced copy. It then renders the game's own big map in
        // 4K.
        Game g = new Game();
        g.splashT = 0f; g.hit[13] = true;
        Run(g, 0.2f);
        // Noon lighting, with the drunk effect and clouds disabled, so every view is rendered the
        // same way.
        g.time = 12 * 60f;
        g.TestDrunk = 0f;        // image propre : pas d'effet d'ivresse
        Game.NoClouds = true;    // pas de nuages sur la carte
        // World size in pixels: N tiles of 16 px each.
        int W = World.N * 16;
        const int t = 270;                    // hauteur d'une vue du jeu
        int full = W / 2;                     // image finale à moitié taille, chaque pixel = 2x2
        // One int per output pixel, row-major; each one covers a 2x2 block of world pixels.
        int[] stitch = new int[full * full];
        for (int y0 = 0; y0 < W; y0 += t)
        {
            // Views are 480x270, matching the row width of g.buf used below. The last row and
            // column of views are clamped to end exactly at the world edge, so they overlap the
            // previous view instead of reading past it. The overlapped pixels are simply written
            // again.
            int y = Math.Min(y0, W - t);
            for (int x0 = 0; x0 < W; x0 += 480)
            {
                int x = Math.Min(x0, W - 480);
                // Centring the camera at x + 240, y + 135 puts the view's top-left corner at (x,
                // y).
                g.camX = x + 240f; g.camY = y + 135f;
                g.TestRenderWorld();
                int[] buf = g.buf;
                for (int py = 0; py < t; py += 2)
                    for (int px = 0; px < 480; px += 2)
                    {
                        // Reads the four pixels of one 2x2 block; py and px step by 2, so the even
                        // view size keeps every block inside buf.
                        int c1 = buf[py * 480 + px], c2 = buf[py * 480 + px + 1], c3 = buf[(py + 1) * 480 + px], c4 = buf[(py + 1) * 480 + px + 1];
                        // Each channel is averaged by summing four values and shifting right by 2.
                        // For example, 100 + 101 + 102 + 103 = 406, and 406 >> 2 = 101.
                        int R = (U.R(c1) + U.R(c2) + U.R(c3) + U.R(c4)) >> 2;
                        int G = (U.G(c1) + U.G(c2) + U.G(c3) + U.G(c4)) >> 2;
                        int B = (U.B(c1) + U.B(c2) + U.B(c3) + U.B(c4)) >> 2;
                        // The output position is the world position halved, so a clamped view
                        // lands on the same output pixels as the views it overlaps.
                        stitch[((y + py) / 2) * full + (x + px) / 2] = U.C(R, G, B);
                    }
            }
        }
        using (Bitmap b = new Bitmap(full, full, PixelFormat.Format32bppRgb))
        {
            // The stitched ints are copied straight into the locked 32-bit bitmap. At 4 bytes per
            // pixel the row stride is full * 4, so one contiguous copy fills every row.
            BitmapData d = b.LockBits(new Rectangle(0, 0, full, full), ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);
            Marshal.Copy(stitch, 0, d.Scan0, stitch.Length); b.UnlockBits(d);
            // noms des lieux, dessinés sur l'image
            using (Graphics og = Graphics.FromImage(b))
            {
                og.SmoothingMode = SmoothingMode.AntiAlias; og.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                Font fz = new Font("Arial", 22, FontStyle.Bold);
                // Draws text centred on (x, y) over a translucent black box that extends 4 px past
                // the text on each side.
                Action<string, float, float> label = delegate (string s, float x, float y)
                {
                    SizeF m = og.MeasureString(s, fz);
                    using (SolidBrush bk = new SolidBrush(Color.FromArgb(170, 0, 0, 0))) og.FillRectangle(bk, x - m.Width / 2 - 4, y - m.Height / 2, m.Width + 8, m.Height);
                    og.DrawString(s, fz, Brushes.White, x - m.Width / 2, y - m.Height / 2);
                };
                // The capital gets a fixed label position in output pixels.
                label("ANTANANARIVO", 2904f, 1924f);
                foreach (TownArea ta in g.w.towns)
                {
                    // Drops any parenthesised suffix: "Name (extra)" becomes "Name". The test par
                    // > 0 leaves names that start with " (" untouched.
                    string name = ta.name; int par = name.IndexOf(" ("); if (par > 0) name = name.Substring(0, par);
                    // Town rectangles are in tiles, and a 16 px tile is 8 px at half scale, hence
                    // the factor 8. The label sits 20 px above the town's top edge.
                    label(name, (ta.r.X + ta.r.Width / 2) * 8, ta.r.Y * 8 - 20);
                }
                label("GASY CITY - Nosy Mena  :  carte complete", full / 2, 40);
            }
            b.Save(pre + "GasyCity_map_complete_4608.png", ImageFormat.Png);
            // version réduite : 2304 pixels
            using (Bitmap small = new Bitmap(2304, 2304))
            { using (Graphics og = Graphics.FromImage(small)) { og.InterpolationMode = InterpolationMode.HighQualityBicubic; og.DrawImage(b, 0, 0, 2304, 2304); small.Save(pre + "GasyCity_map_complete_2304.png", ImageFormat.Png); } }
        }
        // grande carte du jeu avec les lieux, en 4K
        g.bigMap = true; g.mapPOI = true; Run(g, 0.02f);
        // bigMap and mapPOI make Render draw the in-game map with points of interest. One short
        // Run applies them before the 3840x2160 capture.
        using (Bitmap full4 = new Bitmap(3840, 2160)) { using (Graphics og = Graphics.FromImage(full4)) { g.Render(og, 3840, 2160); full4.Save(pre + "GasyCity_carte_lieux_4K.png", ImageFormat.Png); } }
    }
    // Planche de vérification : une ligne par sujet, avec ses images et sa description.
    static void Sheet(string path, string title, System.Collections.Generic.List<CatRow> rows, int scale)
    {
        // The first pass measures the widest row of images and the tallest image over all rows, so
        // every row gets the same height and the text column starts at the same x. For example,
        // two 16x16 sprites at scale 4 make a row 2 * (64 + 10) = 148 wide and 64 high. That gives
        // rowH = max(64, 46) + 14 = 78 and a text column at max(148 + 40, 200) = 200.
        int rowH = 0, w = 0;
        foreach (CatRow cr in rows) { int x = 0, h = 0; foreach (Sprite s in cr.img) { x += s.W * scale + 10; h = Math.Max(h, s.H * scale); } w = Math.Max(w, x); rowH = Math.Max(rowH, h); }
        // Row height has a 46 px minimum for the two text lines, plus 14 px of spacing. The width
        // leaves at least 760 px for text and is never under 1100. The header takes 90 px.
        rowH = Math.Max(rowH, 46) + 14; int W = Math.Max(1100, w + 760), H = 90 + rows.Count * rowH + 20;
        using (Bitmap b = new Bitmap(W, H))
        using (Graphics og = Graphics.FromImage(b))
        {
            og.Clear(Color.FromArgb(28, 30, 36)); og.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
            // Nearest-neighbour sampling with a half-pixel offset keeps scaled pixel art sharp and
            // aligned to whole pixels.
            og.InterpolationMode = InterpolationMode.NearestNeighbor; og.PixelOffsetMode = PixelOffsetMode.Half;
            using (SolidBrush red = new SolidBrush(Color.FromArgb(252, 61, 50))) og.FillRectangle(red, 0, 0, W, 6);
            og.DrawString(title, Game.TitleFont(30, GraphicsUnit.Point), Brushes.Gold, 20, 18);
            Font f1 = new Font("Arial", 15, FontStyle.Bold), f2 = new Font("Arial", 11);
            int y = 90;
            for (int ri = 0; ri < rows.Count; ri++)
            {
                CatRow cr = rows[ri];
                // Every other row, starting with the first, gets a slightly lighter band behind
                // it.
                if (ri % 2 == 0) { using (SolidBrush zb = new SolidBrush(Color.FromArgb(36, 39, 46))) og.FillRectangle(zb, 0, y - 6, W, rowH); }
                int x = 20;
                foreach (Sprite s in cr.img)
                {
                    // Each sprite is centred vertically in the row height minus the 14 px spacing.
                    using (Bitmap sb = Art.ToBmp(s)) og.DrawImage(sb, x, y + (rowH - 14 - s.H * scale) / 2, s.W * scale, s.H * scale);
                    x += s.W * scale + 10;
                }
                x = Math.Max(w + 40, 200);   // texte après les images
                og.DrawString(cr.a, f1, Brushes.White, x, y + 2);
                // The description wraps inside a rectangle that fills the rest of the row; a null
                // description is drawn as empty text.
                og.DrawString(cr.b ?? "", f2, Brushes.Silver, new RectangleF(x, y + 26, W - x - 20, rowH - 30));
                y += rowH;
            }
            b.Save(path, ImageFormat.Png);
        }
    }
    /// <summary>
    /// Copies a bitmap pixel by pixel into a new Sprite's ARGB array, row-major at index y * width
    /// + x.
    /// </summary>
    static Sprite FromBmp(Bitmap b)
    {
        Sprite s = new Sprite(b.Width, b.Height);
        for (int y = 0; y < b.Height; y++) for (int x = 0; x < b.Width; x++) s.P[y * b.Width + x] = b.GetPixel(x, y).ToArgb();
        return s;
    }
    /// <summary>
    /// One sheet row: images drawn left to right, a title line a, and a description b that may be
    /// null.
    /// </summary>
    class CatRow { public Sprite[] img; public string a, b; }

    static void Catalog(string pre)
    {
        // A Game is created and stepped a few frames only to initialise the game, as its comment
        // says; the instance itself is discarded.
        Run(new Game() { splashT = 0f }, 0.05f);   // pour initialiser le jeu
        string listing = "";
        // les objets du sac
        System.Collections.Generic.List<CatRow> rows = new System.Collections.Generic.List<CatRow>();
        // listing gathers the same entries as the sheets, as plain text written at the end.
        listing += "=== OBJETS (" + 21 + ") ===\r\n";
        // Item stats are listed only where positive. For example, hunger 20 and health 5 give
        // "faim +20  vie +5", which is appended in brackets.
        for (int k = 0; k < 21; k++)
        {
            string b = (IT.Hun[k] > 0 ? "faim +" + IT.Hun[k] + "  " : "") + (IT.Thi[k] > 0 ? "soif +" + IT.Thi[k] + "  " : "") + (IT.Hea[k] > 0 ? "vie +" + IT.Hea[k] : "");
            rows.Add(new CatRow { img = new Sprite[] { FromBmp(IT.Icon(k)) }, a = IT.Name[k], b = IT.Desc[k] + (b != "" ? "   [" + b.Trim() + "]" : "") });
            listing += "- " + IT.Name[k] + " : " + IT.Desc[k] + (b != "" ? " [" + b.Trim() + "]" : "") + "\r\n";
        }
        Sheet(pre + "1_objets.png", "OBJETS DU SAC  (" + 21 + ")", rows, 4);
        rows = new System.Collections.Generic.List<CatRow>();
        listing += "\r\n=== EMPLOIS DES HABITANTS (" + 17 + ") ===\r\n";
        for (int k = 0; k < 17; k++)
        {
            // Job 16 uses the worker sprites; the others use Person[2 + k % 27], which for k up to
            // 15 is simply Person[2 + k]. Each row shows the five frames named in its description.
            Sprite[][] g = (k == 16) ? Art.Worker : Art.Person[2 + k % 27];
            rows.Add(new CatRow { img = new Sprite[] { g[0][0], g[0][1], g[0][3], g[1][0], g[2][0] }, a = JB.Name[k] + "  -  " + JB.Mg[k], b = "Frames : face (debout, pas gauche, pas droit), dos, profil" });
            listing += "- " + JB.Name[k] + " (" + JB.Mg[k] + ")\r\n";
        }
        // Fixed characters follow the jobs with the same five-frame pick: Person[1], the last look
        // NLOOK - 1, the soldier set, and Person[0] for the player.
        rows.Add(new CatRow { img = new Sprite[] { Art.Person[1][0][0], Art.Person[1][0][1], Art.Person[1][0][3], Art.Person[1][1][0], Art.Person[1][2][0] }, a = "Policier  -  Polisy", b = "Te poursuit quand tu as des etoiles" });
        rows.Add(new CatRow { img = new Sprite[] { Art.Person[Art.NLOOK - 1][0][0], Art.Person[Art.NLOOK - 1][0][1], Art.Person[Art.NLOOK - 1][0][3], Art.Person[Art.NLOOK - 1][1][0], Art.Person[Art.NLOOK - 1][2][0] }, a = "Dahalo (bandit)", b = "Voleurs de zebus dans la brousse" });
        rows.Add(new CatRow { img = new Sprite[] { Art.Soldier[0][0], Art.Soldier[0][1], Art.Soldier[0][3], Art.Soldier[1][0], Art.Soldier[2][0] }, a = "Soldat (defile du 26 juin)", b = "" });
        rows.Add(new CatRow { img = new Sprite[] { Art.Person[0][0][0], Art.Person[0][0][1], Art.Person[0][0][3], Art.Person[0][1][0], Art.Person[0][2][0] }, a = "Le joueur", b = "Personnalisable dans le menu (peau, habits...)" });
        Sheet(pre + "2_emplois.png", "EMPLOIS ET PERSONNAGES  (" + 17 + " metiers)", rows, 4);
        // les véhicules (toutes les variantes)
        int[] cap = { 10, 10, 30, 10, 4, 12, 0, 60, 10, 20, 15, 6, 10, 10, 10, 10 };
        // cap holds one cargo capacity per vehicle type and is indexed by type, so it needs at
        // least Game.CT.Length entries.
        rows = new System.Collections.Generic.List<CatRow>(); listing += "\r\n=== VEHICULES ===\r\n";
        for (int k = 0; k < Game.CT.Length; k++)
        {
            // Type 4 is skipped here because it gets its own sheet, which is why the title counts
            // CT.Length - 1 types. Frame 48 of every variant is shown.
            if (k == 4) continue;        // la moto a sa propre planche
            System.Collections.Generic.List<Sprite> im = new System.Collections.Generic.List<Sprite>();
            foreach (Sprite[] s in Art.Car[k]) im.Add(s[48]);
            string b = "Vitesse max " + (int)Game.CT[k].max + "   Solidite " + (int)Game.CT[k].hp + "   Cargaison " + cap[k]
                + "   Variantes : " + Art.Car[k].Length + (Game.CT[k].taxi ? "   (taxi)" : "");
            rows.Add(new CatRow { img = im.ToArray(), a = Game.CT[k].name, b = b }); listing += "- " + Game.CT[k].name + " : " + b + "\r\n";
        }
        Sheet(pre + "3_vehicules.png", "VEHICULES  (" + (Game.CT.Length - 1) + " types)", rows, 3);
        // les motos : seule, avec le joueur, avec un civil, de côté
        rows = new System.Collections.Generic.List<CatRow>(); listing += "\r\n=== MOTOS ===\r\n";
        for (int k = 0; k < Art.Car[4].Length; k++)
        {
            // Each moto variant shows frame 48 alone, with the player, and with a civilian, then
            // frame 0 for the side view.
            rows.Add(new CatRow
            {
                img = new Sprite[] { Art.Car[4][k][48], Art.MotoRider[0][k][48], Art.MotoRider[1][k][48], Art.Car[4][k][0] },
                a = "Moto - variante " + (k + 1),
                b = "Frames : moto seule, avec le joueur, avec un civil, de cote. Vitesse max " + (int)Game.CT[4].max + ", cargaison 4"
            });
            listing += "- Moto variante " + (k + 1) + "\r\n";
        }
        Sheet(pre + "4_motos.png", "MOTOS  (" + Art.Car[4].Length + " modeles)", rows, 4);
        // les animaux
        rows = new System.Collections.Generic.List<CatRow>(); listing += "\r\n=== ANIMAUX ===\r\n";
        rows.Add(new CatRow { img = new Sprite[] { Art.Zebu[0][0], Art.Zebu[0][1], Art.Zebu[1][0], Art.Zebu[2][0], Art.Zebu[3][0] }, a = "Omby (zebu)", b = "4 robes, 2 frames de marche. Elevage, enclos, charrette, dahalo" });
        rows.Add(new CatRow { img = new Sprite[] { Art.Lemur[0], Art.Lemur[1] }, a = "Varika (lemurien / maki)", b = "2 frames. Ne parle pas : \"Hiii hiii !\"" });
        string[] small = { "Akoho (poule)", "Bitro (lapin)", "Kisoa (cochon)" };
        // FArt.Animal kinds 5, 6 and 7 give the three farm animals named in small, in that order.
        for (int k = 0; k < 3; k++) rows.Add(new CatRow
            { img = new Sprite[] { FArt.Animal(5 + k, 0, 0), FArt.Animal(5 + k, 0, 1), FArt.Animal(5 + k, 1, 0), FArt.Animal(5 + k, 2, 0) },
                a = small[k], b = "3 variantes, 2 frames. A ta ferme, se mange" });
        rows.Add(new CatRow { img = new Sprite[] { FromBmp(CArt.Rooster(0, true)), FromBmp(CArt.Rooster(1, true)), FromBmp(CArt.Rooster(2, true)) }, a = "Akoho lahy (coq de combat)", b = "Combat de coqs (paris)" });
        foreach (var cr in rows) listing += "- " + cr.a + " : " + cr.b + "\r\n";
        Sheet(pre + "5_animaux.png", "ANIMAUX", rows, 4);
        // les armes
        rows = new System.Collections.Generic.List<CatRow>(); listing += "\r\n=== ARMES ===\r\n";
        for (int k = 0; k < Game.WN.Length; k++)
        {
            // A price of 0 prints as free. Ammo appears only when positive, damage only when
            // positive, and the pellet count only above 1. The fire interval is always shown.
            string b = "Prix " + (Game.WPrice[k] == 0 ? "gratuit" : Game.WPrice[k] + " Ar") + (Game.WAmmoN[k] > 0 ? "   Munitions : " + Game.WAmmoN[k] + " pour " + Game.WAmmoPrice[k] + " Ar" : "") + (Game.WDmg[k] > 0 ? "   Degats " + Game.WDmg[k] + (Game.WPel[k] > 1 ? " x" + Game.WPel[k] + " plombs" : "") : "") + "   Cadence " + Game.WRate[k] + " s";
            rows.Add(new CatRow { img = new Sprite[] { Art.Weapon[k] }, a = Game.WN[k], b = b });
            listing += "- " + Game.WN[k] + " : " + b + "\r\n";
        }
        Sheet(pre + "6_armes.png", "ARMES  (" + Game.WN.Length + ")", rows, 5);
        File.WriteAllText(pre + "listes.txt", listing);
    }

    static void MapDump(string pre)
    {
        // Paints one pixel per tile. Value 5 is blue and is counted as sea below, road tiles are
        // grey, values 9, 6 and 1 and trees have their own colours, and anything else is green.
        Game g = new Game();
        World w = g.w;
        int N = World.N;
        Bitmap b = new Bitmap(N, N);
        string txt = "";
        int roadsOut = 0;
        for (int y = 0; y < N; y++)
            for (int x = 0; x < N; x++)
            {
                byte c = w.At(x, y);
                Color col = c == 5 ? Color.FromArgb(60, 120, 200) : World.IsRoad(c) ? Color.FromArgb(60, 60, 64)
                    : c == 9 ? Color.FromArgb(190, 70, 60) : c == 6 ? Color.FromArgb(230, 215, 150)
                    : World.IsTree(c) ? Color.FromArgb(30, 100, 40) : c == 1 ? Color.FromArgb(170, 110, 60) : Color.FromArgb(90, 160, 70);
                b.SetPixel(x, y, col);
                // Counts road tiles that are neither land by MadaLand nor inside the 256-tile
                // square from (235, 150), the same square drawn in red below.
                if (World.IsRoad(c) && !World.MadaLand(x, y))
                    if (x < 235 || x >= 491 || y < 150 || y >= 406) roadsOut++;
            }
        using (Graphics og = Graphics.FromImage(b))
        {
            Font f = new Font("Arial", 8);
            // Town names are cut at the first space for the small labels. Towns are outlined in
            // yellow, other areas in orange, and docks are 5x5 magenta squares.
            foreach (TownArea t in w.towns) { og.DrawRectangle(Pens.Yellow, t.r); og.DrawString(t.name.Split(' ')[0], f, Brushes.White, t.r.X, t.r.Y - 11); }
            foreach (TownArea t in w.areas) og.DrawRectangle(Pens.Orange, t.r);
            og.DrawRectangle(Pens.Red, 235, 150, 256, 256);   // le cadre de l'île
            foreach (Point p in w.docks) og.FillRectangle(Brushes.Magenta, p.X - 2, p.Y - 2, 5, 5);
        }
        b.Save(pre + "fullmap.png", ImageFormat.Png);
        foreach (TownArea t in w.towns)
        {
            int wt = 0, all = 0;
            // The sea share is an integer percent with a divisor of at least 1. For example, 30
            // sea tiles out of 400 give 3000 / 400 = 7%.
            for (int yy = t.r.Y; yy < t.r.Bottom; yy++) for (int xx = t.r.X; xx < t.r.Right; xx++) { all++; if (w.At(xx, yy) == 5) wt++; }
            txt += t.name + " : " + t.r + " mer=" + (100 * wt / Math.Max(1, all)) + "%\r\n";
        }
        // Lists only road nodes inside the window x 230..440, y 140..230, each with the
        // coordinates of its neighbours.
        foreach (Node n in w.nodes)
            if (n.x >= 230 && n.x <= 440 && n.y >= 140 && n.y <= 230)
            {
                txt += "noeud (" + n.x + "," + n.y + ") ->";
                foreach (int nb in n.nb) txt += " (" + w.nodes[nb].x + "," + w.nodes[nb].y + ")";
                txt += "\r\n";
            }
        txt += "batiments abimes supprimes : " + w.fixedBlds + "\r\ncases de route hors de l'ile : " + roadsOut + "\r\nquais : " + w.docks.Count + "\r\n";
        File.WriteAllText(pre + "map.txt", txt);
    }
    // Test du jeu en réseau (un seul ordinateur, trois partenaires)
    static void LanTest(string pre)
    {
        // Three Game instances in one process act as three computers. Each presses play, and the
        // names set below are what their peers display.
        Game a = new Game(), b = new Game(), c = new Game();
        a.splashT = 0f; b.splashT = 0f; c.splashT = 0f;
        a.hit[13] = true; Run(a, 0.1f); b.hit[13] = true; Run(b, 0.1f); c.hit[13] = true; Run(c, 0.1f);
        a.netName = "Alsavia-PC"; b.netName = "Tel-Dralalin"; c.netName = "Intrus";
        // Steps all three games one frame each, n times, with a 4 ms sleep per round so the
        // network traffic between them has real time to arrive.
        Action<int> sync = delegate (int n)   // les trois jeux tournent ensemble, comme sur trois ordinateurs
        {
            for (int i = 0; i < n; i++) { a.Update(1f / 60f); b.Update(1f / 60f); c.Update(1f / 60f); Thread.Sleep(4); }
        };
        string r = "";
        // A hosts with password 1234 at a set hour and day, so the report shows whether B takes on
        // A's time and day after joining.
        a.hostCode = "1234"; a.time = 15 * 60f; a.day = 4;
        a.NetHostStart();
        b.NetScan(); c.NetScan();
        sync(40);
        r += "B voit " + b.netHosts.Count + " partie(s) : ";
        foreach (NetHost hst in b.netHosts.Values) r += hst.name + " (" + hst.players + " joueur, mdp=" + hst.locked + ") ";
        r += "\r\n";
        // The wrong password comes first: B must stay out and show the refusal message, and then
        // the right code must let it join.
        b.NetJoin(a.NetId, "0000");   // mauvais mot de passe
        sync(40);
        r += "B avec un mauvais mot de passe : en jeu=" + b.netOn + " message='" + b.joinMsg + "'\r\n";
        b.NetJoin(a.NetId, "1234");
        sync(40);
        r += "B avec 1234 : en jeu=" + b.netOn + " role=" + b.netRole + "\r\n";
        // B is moved near A so each should see the other as a peer; C never joined and should see
        // no one.
        b.px = a.px + 40; b.py = a.py + 10;
        sync(60);
        r += "A voit " + a.netPeers.Count + " joueur(s), B voit " + b.netPeers.Count + ", C (pas dans la partie) voit " + c.netPeers.Count + "\r\n";
        r += "heure synchronisee : A " + (int)a.time + " jour " + a.day + " / B " + (int)b.time + " jour " + b.day + "\r\n";
        r += "statut A : " + a.NetStatus() + " | B : " + b.NetStatus() + "\r\n";
        // B prend un véhicule : A le voit bien en voiture
        Car vv = new Car(); vv.type = 1; vv.variant = 2; vv.hp = Game.CT[1].hp; vv.x = b.px + 30; vv.y = b.py; vv.driver = 0;
        // A local Car is added to B and entered, after which A's record of B should report vehicle
        // type 1.
        b.cars.Add(vv); b.TestEnterCar(vv); sync(20);
        r += "B en voiture : A le voit en vehicule = " + (a.netPeers[b.NetId].carType == 1) + "\r\n";
        // B sort du véhicule
        b.TestExitCar(); sync(20);
        // After B gets out, A should show B on foot and hold exactly one netGhost car for B's
        // parked vehicle; its position is printed next to B's copy.
        int garees = 0; Car deGarde = null;
        foreach (Car x0 in a.cars) if (x0.netGhost) { garees++; deGarde = x0; }
        r += "B sort de la voiture : A voit B a pied = " + (a.netPeers[b.NetId].carType < 0) + ", voiture garee chez A = " + garees
            + (deGarde != null ? " (type " + deGarde.type + " a " + (int)deGarde.x + "," + (int)deGarde.y + " / chez B " + (int)vv.x + "," + (int)vv.y + ")" : "") + "\r\n";
        // il y remonte
        b.TestEnterCar(vv); sync(20);
        // Getting back in should remove the parked copy on A's side.
        garees = 0; foreach (Car x0 in a.cars) if (x0.netGhost) garees++;
        r += "B remonte : voitures garees chez A = " + garees + "\r\n";
        // il en sort, et c'est A qui conduit : un seul exemplaire doit rester
        b.TestExitCar(); sync(20);
        // When A takes over B's parked car, the ghost count checks that no duplicate remains; this
        // step is skipped if A has no ghost.
        deGarde = null; foreach (Car x0 in a.cars) if (x0.netGhost) deGarde = x0;
        if (deGarde != null)
        {
            a.TestEnterCar(deGarde); sync(20);
            garees = 0; foreach (Car x0 in a.cars) if (x0.netGhost) garees++;
            r += "A emprunte la voiture de B : A conduit = " + (a.pcar == deGarde) + ", doublon = " + garees + "\r\n";
            a.TestExitCar();
        }
        Shot(a, pre + "lan_voiture.png");
        // les deux joueurs entrent dans la même maison
        a.TestEnter(2); b.TestEnter(2);
        // Both players enter interior 2. B moves inside, and A counts the peers reported in the
        // same room.
        sync(5);
        b.TestMoveInside(16, 0); sync(25);
        int meme = 0;
        foreach (NetPlayer p in a.netPeers.Values) if (a.TestSameRoom(p)) meme++;
        r += "meme maison (" + a.TestInsideName() + ") : A voit B dans la piece = " + meme + "\r\n";
        // le chat, puis la mort
        b.ChatSend("On mange ici ?");
        // One chat message is sent inside the house and one after both have left, so A's capture
        // and chat state show both.
        sync(10);
        Shot(a, pre + "lan_maison.png");
        a.TestExit(); b.TestExit(); sync(5);
        b.ChatSend("Salama ! Aiza ianao ?");
        sync(10);
        // Health 0 together with a cause string is used to test how a death appears in each
        // player's chat.
        b.hurtBy = "abattu par la police"; b.health = 0; sync(10);
        r += "chat chez A : " + a.TestChatState() + "\r\n";
        r += "chat chez B : " + b.TestChatState() + "\r\n";
        Shot(a, pre + "lan_A.png");
        a.paused = true; a.OpenMulti(); Run(a, 0.02f); Shot(a, pre + "lan_menu.png");
        a.menuPage = 0; a.paused = false;
        // C leaves networking, opens the multiplayer menu and selects an entry, then waits 40
        // rounds for the host list. It then opens the password prompt and types four keys,
        // capturing each screen before backing out.
        c.NetStop(); c.paused = true; c.OpenMulti();
        c.hit[40] = true; Run(c, 0.02f); c.hit[13] = true; Run(c, 0.05f);
        sync(40);
        Shot(c, pre + "lan_liste.png");
        c.hit[13] = true; Run(c, 0.05f);
        foreach (int k in new int[] { 57, 57, 57, 57 }) { c.hit[k] = true; Run(c, 0.02f); }
        Shot(c, pre + "lan_mdp.png");
        c.hit[27] = true; Run(c, 0.02f); c.menuPage = 0; c.paused = false;
        // l'hôte s'arrête
        a.NetStop(); sync(60);
        // After the host stops, B should no longer be in the game within 60 rounds.
        r += "apres depart de l'hote : B en jeu=" + b.netOn + "\r\n";
        b.NetStop(); c.NetStop();
        File.WriteAllText(pre + "lan.txt", r);
    }
    // Tour complet du jeu : captures d'écran et rapports texte pour chaque partie.
    static void Shots(string pre)
    {
        // Walks one Game through the whole game in a fixed order. Later sections reset time,
        // wanted level and health explicitly because earlier sections leave them changed.
        Game g = new Game();
        // The first capture is taken while the splash is still up; setting splashT to 0 then ends
        // it before the title capture.
        Run(g, 1.2f); Shot(g, pre + "00_splash.png");
        g.splashT = 0f; Run(g, 1f); Shot(g, pre + "0_title.png");
        g.hit[13] = true; Run(g, 0.5f);
        // Key index 114 (F3) toggles the debug overlay on here and, two lines down, off again.
        g.hit[114] = true; Run(g, 1.2f); Shot(g, pre + "0d_debug_f3.png");   // F3
        File.WriteAllText(pre + "debug.txt", "F3 actif = " + g.dbgOn + " fps=" + g.dbgFps);
        g.hit[114] = true; Run(g, 0.02f);
        // personnalisation du joueur, puis annulation
        g.paused = false; g.title = true; g.started = false;
        int[] look0 = (int[])g.look.Clone(); string name0 = g.playerName;
        g.OpenCustom(); Run(g, 0.3f);
        g.hit[40] = true; Run(g, 0.02f);
        g.hit[39] = true; Run(g, 0.02f);
        g.hit[39] = true; Run(g, 0.02f);
        Shot(g, pre + "0b_perso.png");
        g.hit[38] = true; Run(g, 0.02f);
        g.hit[13] = true; Run(g, 0.02f);
        // Four letter keys type a name, so the report can show that it was typed and then dropped
        // by the cancel that follows.
        foreach (int k in new int[] { 82, 65, 68, 79 }) { g.hit[k] = true; Run(g, 0.02f); }
        g.hit[40] = true; Run(g, 0.02f);
        Shot(g, pre + "0c_clavier.png");
        g.hit[27] = true; Run(g, 0.02f);
        string typed = g.playerName;
        g.hit[27] = true; Run(g, 0.02f);
        File.WriteAllText(pre + "perso.txt", "nom tape = " + typed + " ; apres annulation = '" + g.playerName + "' look="
            + String.Join(",", Array.ConvertAll(g.look, x => x.ToString())) + " menuPage=" + g.menuPage + "\r\n");
        // Look and name are restored by hand, and Art.SetPlayer rebuilds the player's sprites so
        // later captures show the original player.
        g.look = look0; g.playerName = name0; Art.SetPlayer(look0);
        g.hit[13] = true; Run(g, 2f); Shot(g, pre + "1_start.png");
        g.hit[27] = true; Run(g, 0.05f);
        g.hit[40] = true; Run(g, 0.02f); Shot(g, pre + "8_pause.png");
        g.hit[27] = true; Run(g, 0.05f);
        // la banque
        g.TestOutsideBank(); Run(g, 0.3f); Shot(g, pre + "a_bank_out.png");
        // Enters interior 4, holds key index 87 for 1.6 s, then two presses of key index 69 bring
        // up the dialog and the menu for the bank captures.
        g.TestEnter(4); Run(g, 0.1f);
        g.kd[87] = true; Run(g, 1.6f); g.kd[87] = false; Run(g, 0.05f);
        Shot(g, pre + "b_bank_in.png");
        g.hit[69] = true; Run(g, 0.05f); Shot(g, pre + "c_bank_dlg.png");
        g.hit[69] = true; Run(g, 0.05f); Shot(g, pre + "d_bank_menu.png");
        g.hit[27] = true; Run(g, 0.05f);
        g.paused = false;
        // les intérieurs
        g.TestExit(); g.TestEnter(0); Run(g, 0.1f); Shot(g, pre + "e_house.png");
        // Each interior is entered by its index right after leaving the previous one, so only one
        // interior is active at a time.
        g.TestExit(); g.TestEnter(2); Run(g, 0.1f); Shot(g, pre + "f_hotely.png");
        g.TestExit(); g.TestEnter(9); Run(g, 0.1f); Shot(g, pre + "g_rova.png");
        g.TestExit(); g.TestEnter(6); Run(g, 0.1f); Shot(g, pre + "h_police.png");
        g.TestExit(); g.TestEnter(1); Run(g, 0.1f); Shot(g, pre + "i_hut.png");
        g.TestExit(); g.TestEnter(10); Run(g, 0.1f); Shot(g, pre + "j_cenco_lobby.png");
        // Rooms 0 to 3 of the current building are each captured. TestWork then starts work, and
        // wInput = "1" is set directly instead of being typed.
        for (int i = 0; i < 4; i++) { g.TestRoom(i); Run(g, 0.1f); Shot(g, pre + "k_room" + i + ".png"); }
        g.TestRoom(0); g.TestWork();
        g.hit[13] = true; Run(g, 0.05f);
        g.wInput = "1"; Run(g, 0.05f);
        Shot(g, pre + "l_work.png");
        g.working = false; g.TestExit();
        // les armes
        g.px = g.w.start.X; g.py = g.w.start.Y; g.camX = g.px; g.camY = g.py;
        // Weapons 1 to 4 are given, and weapon 4 is fired by holding key index 32 for 0.35 s.
        for (int i = 1; i < 5; i++) g.GiveWeapon(i);
        g.curW = 4; g.paim = 0f; g.pdir = 3;
        g.kd[32] = true; Run(g, 0.35f); g.kd[32] = false; Run(g, 0.03f);
        Shot(g, pre + "6_guns.png");
        // la moto libre la plus proche
        Car moto = null; float best = 1e9f;
        // Picks the nearest type 4 vehicle with driver 0; the starting distance of 1e9 lets any
        // vehicle win. If none exists, the capture is still taken without riding.
        foreach (Car c in g.cars) { float d = U.Dist(c.x, c.y, g.px, g.py); if (c.type == 4 && c.driver == 0 && d < best) { best = d; moto = c; } }
        if (moto != null)
        {
            g.px = moto.x; g.py = moto.y + 4f;
            g.hit[70] = true; Run(g, 0.05f);
            g.kd[87] = true; Run(g, 0.35f); g.kd[87] = false; Run(g, 0.1f);
        }
        Shot(g, pre + "7_moto.png");
        // Key index 70 is also used to get off, and is pressed only if the player is in a vehicle.
        if (g.pcar != null) { g.hit[70] = true; Run(g, 0.05f); }
        // la voiture conduite la plus proche
        Car car = null; best = 1e9f;
        // The nearest vehicle with driver 1 is taken. Forward input is held for 1.5 s whether or
        // not one was found.
        foreach (Car c in g.cars) { float d = U.Dist(c.x, c.y, g.px, g.py); if (c.driver == 1 && d < best) { best = d; car = c; } }
        if (car != null) { g.px = car.x; g.py = car.y + 2f; g.hit[70] = true; Run(g, 0.1f); }
        g.kd[87] = true; Run(g, 1.5f); g.kd[87] = false;
        g.camX = g.px; g.camY = g.py; Run(g, 0.5f);
        Shot(g, pre + "2_car.png");
        // Time 1260 is 21:00 for the night capture; 720 then sets noon again.
        g.time = 1260f; Run(g, 0.5f); Shot(g, pre + "3_night.png");
        g.time = 720f; g.px = 4400f; g.py = 4328f;
        // The vehicle, if any, is moved with the player and stopped so the capture is still.
        if (g.pcar != null) { g.pcar.x = g.px; g.pcar.y = g.py; g.pcar.ang = 3.14f; g.pcar.spd = 0f; }
        g.camX = g.px; g.camY = g.py; Run(g, 1.5f);
        Shot(g, pre + "4_baobab.png");
        g.bigMap = true; Shot(g, pre + "5_map.png"); g.bigMap = false;
        // After TestBust, three more seconds pass before the state after the arrest is captured.
        g.TestBust(); Run(g, 1f); Shot(g, pre + "9a_bust.png");
        Run(g, 3f); Shot(g, pre + "9b_apres.png");
        // l'aéroport et l'hélicoptère
        g.wanted = 0; g.time = 780f;
        g.TestAirport(); Run(g, 0.3f); Shot(g, pre + "o_airport.png");
        // Flight inputs only run when TestHeli puts the player in a helicopter.
        if (g.TestHeli())
        {
            g.kd[87] = true; Run(g, 2.5f); g.kd[87] = false;
            g.kd[68] = true; Run(g, 0.6f); g.kd[68] = false; Run(g, 0.3f);
        }
        Shot(g, pre + "p_heli.png");
        g.hit[70] = true; Run(g, 3f); Shot(g, pre + "q_heli_landed.png");
        g.TestEnter(11); Run(g, 0.2f); Shot(g, pre + "r_bar.png");
        g.TestExit(); g.TestEnter(12); Run(g, 0.1f); Shot(g, pre + "s_airport_in.png");
        g.TestExit();
        // The camera is moved 60 px left after the teleport to frame the bar's front.
        g.TestGoto((g.w.barB.X + 7) * 16, (g.w.barB.Y + 10) * 16); g.camX -= 60f; Run(g, 0.2f);
        Shot(g, pre + "t_bar_out.png");
        // la circulation
        string tr1 = "Ville : " + g.TestTraffic(90f);
        Shot(g, pre + "u_traffic.png");
        string tr2 = "Route aeroport : " + g.TestTraffic(90f, 4784f, 3856f);
        Shot(g, pre + "v_traffic_airport.png");
        // Time 585 is 9:45, when the report expects buses and trucks at the market.
        g.time = 585f;
        string tr3 = "Analakely 9h45 (bus, camions) : " + g.TestTraffic(150f, (g.w.market.X + 15) * 16, (g.w.market.Y - 1) * 16);
        Shot(g, pre + "v2_traffic_marche.png");
        File.WriteAllText(pre + "animaux.txt", g.TestAnimalTalk());
        File.WriteAllText(pre + "traffic.txt", tr1 + "\r\n" + tr2 + "\r\n" + tr3 + "\r\npietons coinces dans un mur / sur un toit : " + g.TestStuck() + " sur " + g.peds.Count + " " + g.TestStuckInfo());
        // la vie des bureaux
        string life = "";
        // The run starts at 7:30 in front of the office building. The report labels assume one
        // second of Run is one game minute: 450 plus 30 s is reported as 7:30 + 30 min, and after
        // 52 more seconds as 8:50.
        g.wanted = 0; g.time = 450f;
        g.TestCencoFront(); Run(g, 30f);
        life += "7h30 + 30 min : " + g.TestCounts() + "\r\n";
        Run(g, 50f); g.TestCencoFront(); Run(g, 2f);
        Shot(g, pre + "w_matin.png");
        life += "8h50 : " + g.TestCounts() + "\r\n";
        // Rooms are shown at 10:00, 12:30 and 22:00 by setting time before each capture.
        g.time = 600f; g.TestEnter(10); g.TestRoom(0); Run(g, 0.1f); Shot(g, pre + "x_bureau_10h.png");
        g.time = 750f; g.TestRoom(1); Run(g, 0.1f); Shot(g, pre + "y_cantine_midi.png");
        g.time = 1320f; g.TestRoom(0); Run(g, 0.1f); Shot(g, pre + "z_bureau_nuit.png");
        g.TestExit();
        // Time 1014 (16:54) plus 30 s is reported as 17:25. officeCount is set to 12 before this
        // evening check.
        g.time = 1014f; g.officeCount = 12; g.TestCencoFront(); Run(g, 30f);
        Shot(g, pre + "za_soir.png");
        life += "17h25 : " + g.TestCounts() + "\r\n";
        g.time = 600f; g.TestGoto((g.w.market.X + 7) * 16, (g.w.market.Y + 8) * 16); Run(g, 8f);
        Shot(g, pre + "zb_marche.png");
        life += "marche 10h : " + g.TestCounts() + "\r\n";
        File.WriteAllText(pre + "life.txt", life);
        File.WriteAllText(pre + "economy.txt", g.TestEconomy() + "\r\n" + g.TestTrade() + "\r\n");
        // commerce, carte, villes
        g.time = 660f;
        // Each trade or station screen is closed with key index 27 before the next one opens.
        g.TestShowTrade(1); Run(g, 0.05f); Shot(g, pre + "zc_grossiste.png");
        g.hit[27] = true; Run(g, 0.05f);
        g.TestShowStation(); Run(g, 0.05f); Shot(g, pre + "zd_station.png");
        g.hit[27] = true; Run(g, 0.05f);
        g.TestGoto(g.w.start.X, g.w.start.Y);
        g.TestInv(3); Run(g, 0.05f); Shot(g, pre + "ze_eco_tab.png");
        g.invOpen = false;
        g.bigMap = true; Run(g, 0.02f); Shot(g, pre + "zf_bigmap.png");
        g.mapPOI = true; Shot(g, pre + "zf2_bigmap_lieux.png");
        g.mapPOI = false; g.bigMap = false;
        g.time = 600f; g.wanted = 0;
        g.TestGoto(5696f, 6880f); Run(g, 1.5f); Shot(g, pre + "zg_fianarantsoa.png");
        g.TestGoto(5936f, 640f); Run(g, 1.5f); Shot(g, pre + "zh_diego.png");
        g.TestGoto(World.Tsingy.X * 16f, (World.Tsingy.Y + 6f) * 16f); Run(g, 1f); Shot(g, pre + "zi_tsingy.png");
        g.TestGoto(World.Isalo.X * 16f, (World.Isalo.Y + 12f) * 16f); g.health = 100f; Run(g, 6f); Shot(g, pre + "zj_isalo.png");
        g.health = 100f; g.wanted = 0;
        g.TestShowTrade(7); Run(g, 0.05f); Shot(g, pre + "zk_contrat.png");
        g.hit[27] = true; Run(g, 0.05f);
        g.TestInv(2); Run(g, 0.05f); Shot(g, pre + "zl_statut.png");
        g.invOpen = false;
        // le sac
        g.AddItem(0, 3); g.AddItem(1, 1); g.AddItem(3, 2); g.AddItem(6, 1); g.AddItem(7, 2); g.AddItem(9, 1);
        // Items are added and contract is set so all three inventory tabs have content. Key index
        // 69 is then pressed on tab 0.
        g.contract = true;
        for (int i = 0; i < 3; i++) { g.TestInv(i); Run(g, 0.02f); Shot(g, pre + "n_inv" + i + ".png"); }
        g.TestInv(0);
        g.hit[69] = true; Run(g, 0.02f);
        g.invOpen = false;
        // les charrettes
        g.time = 600f; g.wanted = 0;
        string carts = "";
        // Three spots are each watched for 25 s, counting type 10 vehicles (carts) apart from
        // other driven vehicles. The first time carts appear, the player is placed 40 px left of
        // and 30 px below one for a single capture.
        PointF[] spots = { new PointF(5280f, 2760f), new PointF(3200f, 3528f), new PointF((g.w.market.X + 7) * 16, (g.w.market.Y + 15) * 16 + 8) };
        foreach (PointF sp in spots)
        {
            g.TestGoto(sp.X, sp.Y); Run(g, 25f);
            int nCarts = 0, nOther = 0;
            foreach (Car c in g.cars) { if (c.type == 10) nCarts++; else if (c.driver == 1) nOther++; }
            carts += g.w.Zone(sp.X, sp.Y) + " : charrettes=" + nCarts + " autres vehicules=" + nOther + " (joueur : " + g.w.Zone(g.px, g.py) + ", vie " + (int)g.health + ")\r\n";
            if (nCarts > 0 && !File.Exists(pre + "ch_charrette.png"))
            {
                foreach (Car c in g.cars) if (c.type == 10) { g.px = c.x - 40f; g.py = c.y + 30f; g.camX = c.x; g.camY = c.y; break; }
                Run(g, 0.05f);
                Shot(g, pre + "ch_charrette.png");
            }
        }
        File.WriteAllText(pre + "carts.txt", carts);
        // tests confiés au jeu
        Action<float> run = t => Run(g, t);
        // run and shot let the game's own Test* scenarios advance time and save captures under the
        // same prefix.
        Action<string> shot = f => Shot(g, pre + f);
        g.time = 660f;
        File.WriteAllText(pre + "bazooka.txt", g.TestBazooka(run, shot));
        g.wanted = 0; g.health = 100f;
        string meteo = g.TestWeather(run, shot);
        meteo += g.TestFestivals(run, shot);
        File.WriteAllText(pre + "meteo_fetes.txt", meteo);
        g.time = 660f; g.wanted = 0; g.health = 100f;
        File.WriteAllText(pre + "pompistes.txt", g.TestPompistes(run, shot));
        g.wanted = 0; g.health = 100f;
        File.WriteAllText(pre + "church.txt", g.TestChurch(run, shot));
        g.time = 600f; g.wanted = 0; g.health = 100f;
        string deliv = g.TestDelivery(run, shot);
        g.TestEnter(15); Run(g, 0.1f); Shot(g, pre + "le_depot_int.png"); g.TestExit();
        File.WriteAllText(pre + "delivery.txt", deliv);
        // les habitants
        g.time = 600f; g.wanted = 0; g.health = 100f;
        g.TestGoto((g.w.market.X + 7) * 16, (g.w.market.Y + 15) * 16 + 8); Run(g, 3f);
        string cit = "Tana : " + g.TestCitizens(run, shot) + "\r\n";
        g.TestGoto(4512f, 2248f); Run(g, 3f);
        // The countryside call wraps shot so its captures get a camp_ prefix and do not overwrite
        // the town ones.
        cit += "Campagne : " + g.TestCitizens(run, f => Shot(g, pre + "camp_" + f)) + "\r\n";
        File.WriteAllText(pre + "citizens.txt", cit);
        // la vie de la ville au fil de la journée
        string city = g.TestCityLife(run, shot) + "\r\n";
        // The day is remembered so the stadium check can set day 6 and restore it afterwards.
        int day0 = g.day;
        g.wanted = 0; g.health = 100f;
        PointF mk = new PointF((g.w.market.X + 7) * 16, (g.w.market.Y + 15) * 16 + 8);
        // Times 960, 1100, 1155 and 1260 are 16:00, 18:20, 19:15 and 21:00 before the runs. Labels
        // give the time after play: 1100 plus 20 s is reported as 18:40.
        g.time = 960f; g.TestGoto(mk.X, mk.Y); Run(g, 5f);
        city += "16h : passants=" + g.CountCivilians() + "\r\n";
        g.time = 1100f; Run(g, 20f);
        city += "18h40 : passants=" + g.CountCivilians() + " (en train de rentrer : " + g.CountPurpose(4) + ")\r\n";
        g.time = 1155f; Run(g, 15f);
        Shot(g, pre + "wa_19h_rues_vides.png");
        city += "19h30 : passants=" + g.CountCivilians() + " (en train de rentrer : " + g.CountPurpose(4) + ")\r\n";
        g.time = 1260f; g.health = 100f; Run(g, 25f);
        // Health is reset to 100 beforehand, so the value after 25 s of standing still shows only
        // what the night street did to the player.
        city += "21h : malfrats=" + g.CountKind(8) + ", vie apres 25 s sans bouger = " + (int)g.health + " " + g.TestThugInfo() + "\r\n";
        Shot(g, pre + "wb_nuit_malfrats.png");
        g.health = 100f; g.time = 450f; Run(g, 10f);
        city += "7h40 : malfrats restants=" + g.CountKind(8) + "\r\n";
        g.time = 660f;
        city += g.TestMaterauto(run, shot) + "\r\n";
        // Day 6 is reported as Saturday. Purposes 10 and 11 are counted as players and supporters
        // at 15:00 and again after 1021 (17:01) plus 3 s.
        g.day = 6; g.time = 900f; g.health = 100f;
        g.TestGoto((g.w.stadeB.X + 7) * 16, (g.w.stadeB.Bottom + 1) * 16 + 4); Run(g, 25f);
        city += "samedi 15h stade : joueurs=" + g.CountPurpose(10) + " supporters=" + g.CountPurpose(11) + " date=" + g.DateStr() + "\r\n";
        g.camY -= 60f;
        Shot(g, pre + "wc_stade_match.png");
        g.time = 1021f; Run(g, 3f);
        city += "17h : joueurs=" + g.CountPurpose(10) + " supporters=" + g.CountPurpose(11) + "\r\n";
        g.day = day0; g.time = 660f;
        File.WriteAllText(pre + "citylife.txt", city);
        // les régions
        string zones = "";
        g.time = 660f; g.wanted = 0; g.health = 100f;
        // Each region is reached by fixed pixel coordinates, and the zone name at the player's
        // position is recorded next to the capture.
        g.TestGoto(6544f, 2152f); Run(g, 2f); Shot(g, pre + "va_sambava.png");
        zones += "Sambava : " + g.w.Zone(g.px, g.py) + "\r\n";
        g.TestGoto(3968f, 6856f); Run(g, 2f); Shot(g, pre + "vb_manja.png");
        zones += "Manja : " + g.w.Zone(g.px, g.py) + "\r\n";
        g.TestGoto(5280f, 2760f); Run(g, 3f); Shot(g, pre + "vc_campagne.png");
        zones += "Campagne : " + g.w.Zone(g.px, g.py) + "\r\n";
        g.TestGoto((g.w.arena.X + 2) * 16 + 8, (g.w.arena.Y + 7) * 16 + 8); Run(g, 1f); Shot(g, pre + "vd_arene.png");
        zones += "arene : " + g.w.Zone(g.px, g.py) + "\r\n";
        zones += g.TestCockFight(run, f => Shot(g, pre + "v" + f)) + "\r\n";
        zones += g.TestRouteLen() + "\r\n";
        File.WriteAllText(pre + "dadarabe.txt", g.TestDadarabe(run, shot));
        File.WriteAllText(pre + "redland.txt", g.TestRedland(run, shot));
        File.WriteAllText(pre + "zones.txt", zones);
        // les transports
        string trans = "";
        g.time = 540f; g.wanted = 0; g.health = 100f;
        g.TestGoto((g.w.market.X + 7) * 16, (g.w.market.Y + 8) * 16);
        // Stations 0 to 3 are drained first, then 45 s of play pass before the transport report.
        for (int i = 0; i < 4; i++) g.TestDrainStation(i);
        Run(g, 45f);
        trans += g.TestTransport(run);
        trans += "-> " + g.TestGotoConvoy(false) + "\r\n";
        Run(g, 3f);
        trans += "camions de convoi visibles : " + g.TestVisible(7) + "\r\n";
        Run(g, 3f);
        Shot(g, pre + "tf_camion.png");
        trans += "-> " + g.TestGotoConvoy(true) + "\r\n";
        Run(g, 6f);
        trans += "citernes visibles : " + g.TestVisible(8) + "\r\n";
        Shot(g, pre + "tg_citerne.png");
        g.TestGoto((g.w.market.X + 7) * 16, (g.w.market.Y + 8) * 16); Run(g, 8f);
        trans += g.TestBus(run);
        Shot(g, pre + "th_taxibe.png");
        g.bigMap = true; Run(g, 0.02f); Shot(g, pre + "ti_carte_convois.png"); g.bigMap = false;
        File.WriteAllText(pre + "transport.txt", trans);
        // les dahalo
        g.time = 660f;
        g.TestGoto(4880f, 4480f); Run(g, 0.5f);
        // Four dahalo scenarios run back to back on the same game. No frame passes between the two
        // captures after them, so both images show the same state.
        File.WriteAllText(pre + "dahalo.txt", g.TestDahalo(run) + "\r\n" + g.TestDahaloInCar(run) + "\r\n" + g.TestRunOver(run, false) + "\r\n" + g.TestRunOver(run, true));
        Shot(g, pre + "pf_esquive.png");
        Shot(g, pre + "pe_dahalo.png");
        g.health = 100f; g.money = 5000;
        // l'ordinateur de la maison : virements et trading
        string pc = "";
        g.time = 600f; g.wanted = 0; g.health = 100f;
        g.TestGoto((g.w.market.X + 7) * 16, (g.w.market.Y + 8) * 16); Run(g, 15f);
        pc += "Route (marche) : " + g.TestRoadPeds() + "\r\n";
        g.TestGoto(4880f, 4480f); Run(g, 15f);
        pc += "Route (campagne) : " + g.TestRoadPeds() + "\r\n";
        Shot(g, pre + "pa_campagne.png");
        g.TestEnter(13); Run(g, 0.1f); Shot(g, pre + "pb_maison_pc.png");
        // The PC transfer is tried three ways: 500k out of a 600000 bank balance, a refused
        // transfer after the bank is cut to 50000, and a full withdrawal. Key index 69 confirms
        // each one.
        g.bankMoney = 600000; g.TestPC(1, 1);
        g.hit[69] = true; Run(g, 0.05f);
        pc += "apres virement 500k : BRED=" + g.bankMoney + " trading=" + (int)g.tradeBal + "\r\n";
        g.TestPC(1, 0); g.bankMoney = 50000;
        g.hit[69] = true; Run(g, 0.05f);
        pc += "virement refuse (solde 50k) : trading=" + (int)g.tradeBal + "\r\n";
        // TestAdvance(600) moves the market forward before the trading capture; the report calls
        // it 10 hours.
        g.bankMoney = 100000; g.TestAdvance(600); Run(g, 0.05f);
        Shot(g, pre + "pc_trading.png");
        pc += "apres 10h de marche (equilibre) : trading=" + (int)g.tradeBal + " indice=" + g.mIdx.ToString("0.0") + "\r\n";
        g.TestPC(0, 0); Run(g, 0.05f); Shot(g, pre + "pd_vaovao.png");
        g.TestPC(1, 4); g.hit[69] = true; Run(g, 0.05f);
        pc += "retrait total : BRED=" + g.bankMoney + " trading=" + (int)g.tradeBal + "\r\n";
        g.pcOpen = false; g.TestExit();
        File.WriteAllText(pre + "pc.txt", pc);
        // le taxi appelé par téléphone
        string taxi = "";
        g.time = 600f; g.wanted = 0; g.health = 100f;
        g.TestGoto(g.w.start.X, g.w.start.Y);
        g.OpenPhone(); Run(g, 0.05f); Shot(g, pre + "ta_phone.png");
        g.hit[27] = true; Run(g, 0.02f);
        taxi += g.TestRide() + "\r\n";
        float wait = 0f;
        // Polls in 0.5 s steps while the taxi is coming (rideState 1) and still has waypoints,
        // giving up after 60 s; wait ends up as the time it took.
        for (; g.rideState == 1 && g.ride != null && g.ride.wp.Count > 0 && wait < 60f; wait += 0.5f) Run(g, 0.5f);
        taxi += "taxi arrive en " + wait + " s, distance au joueur " + (g.ride != null ? (int)U.Dist(g.ride.x, g.ride.y, g.px, g.py) : -1) + "\r\n";
        Shot(g, pre + "tb_taxi_arrive.png");
        // The player is placed 10 px right of and 18 px below the taxi before key index 70.
        // rideState 2 then means on board.
        if (g.ride != null) { g.px = g.ride.x + 10f; g.py = g.ride.y + 18f; }
        g.hit[70] = true; Run(g, 0.05f);
        taxi += "monte = " + (g.rideState == 2) + "\r\n";
        Run(g, 4f);
        Shot(g, pre + "tc_taxi_trajet.png");
        float trip = 0f;
        // Key index 32 is held during the ride, which the report notes as x4. The loop ends when
        // rideState leaves 2 or after 150 s. Arrival is judged by rideState 0 and the distance in
        // tiles to the point below the cencoB rectangle.
        g.kd[32] = true;
        for (; g.rideState == 2 && trip < 150f; trip += 0.5f) Run(g, 0.5f);
        g.kd[32] = false;
        Rectangle cenco = g.w.cencoB;
        taxi += "trajet " + trip + " s (x4), arrive = " + (g.rideState == 0) + ", distance au Cencotrincs = "
            + (int)(U.Dist(g.px, g.py, (cenco.X + cenco.Width / 2f) * 16f, (cenco.Bottom + 1) * 16) / 16f) + " tuiles\r\n";
        Run(g, 0.5f);
        Shot(g, pre + "td_taxi_depose.png");
        File.WriteAllText(pre + "taxi.txt", taxi);
        // la ferme, le coffre, le ferry et le bateau
        string farm = "";
        g.time = 600f; g.wanted = 0; g.health = 100f;
        g.TestGoto(g.w.start.X, g.w.start.Y); Run(g, 2f);
        Shot(g, pre + "zm_maison_out.png");
        farm += "maison : " + g.TestFarmCounts() + "\r\n";
        // Looks for the nearest animal of kind 5 within 400 px. The menu sequence runs only if one
        // is found, while the inv[11] count is reported either way.
        Ped hen = g.TestNearAnimal(5, 400f);
        if (hen != null)
        {
            g.px = hen.x + 14f; g.py = hen.y;
            g.OpenAnimalMenu(hen); Run(g, 0.05f);
            Shot(g, pre + "zn_poulet_menu.png");
            g.hit[40] = true; Run(g, 0.02f);
            g.hit[69] = true; Run(g, 0.02f);
            g.hit[27] = true; Run(g, 0.02f);
        }
        farm += "oeufs=" + g.inv[11] + "\r\n";
        g.TestEnter(13); Run(g, 0.1f); Shot(g, pre + "zo_maison_in.png");
        // The stash is opened inside the house, and key index 69 makes the deposit. The report
        // lists the whole stash array.
        g.OpenStash(); Run(g, 0.05f); Shot(g, pre + "zp_coffre.png");
        g.hit[69] = true; Run(g, 0.02f);
        g.hit[27] = true; Run(g, 0.02f);
        farm += "coffre apres depot : " + String.Join(",", Array.ConvertAll(g.stash, x => x.ToString())) + "\r\n";
        g.TestExit();
        // The player is placed centred under pens[1], one tile below its bottom edge plus 6 px.
        Enclos pen = g.w.pens[1];
        g.TestGoto((pen.r.X + pen.r.Width / 2) * 16, (pen.r.Bottom + 1) * 16 + 6); Run(g, 3f);
        Shot(g, pre + "zq_enclos_cochons.png");
        farm += "Antsirabe : " + g.TestFarmCounts() + "\r\n";
        Ped pig = g.TestNearAnimal(7, 300f);
        if (pig != null)
        {
            g.OpenAnimalMenu(pig); Run(g, 0.05f);
            Shot(g, pre + "zr_cochon_menu.png");
            g.hit[27] = true; Run(g, 0.02f);
        }
        // The ferry is opened at the first dock. Money is set to 20000 to pay for it, and the
        // earlier amount is restored after the farm section.
        Point dock = g.w.docks[0];
        g.TestGoto(dock.X * 16 + 8, dock.Y * 16 + 8); Run(g, 1f);
        Shot(g, pre + "zs_quai_ankify.png");
        farm += "Ankify : " + g.TestFarmCounts() + "\r\n";
        g.OpenFerry(); Run(g, 0.05f); Shot(g, pre + "zt_ferry.png");
        int money0 = g.money;
        g.money = 20000;
        g.hit[69] = true; Run(g, 0.05f);
        Run(g, 1f);
        // The distance to Nosy Be is in tiles, since the player's pixel position is divided by 16.
        farm += "traversee -> distance Nosy Be = " + (int)U.Dist(g.px / 16f, g.py / 16f, World.NosyBe.X, World.NosyBe.Y) + " tuiles, argent " + g.money + "\r\n";
        Shot(g, pre + "zu_nosybe.png");
        Car boat = null; best = 1e9f;
        // The nearest type 6 vehicle is boarded with key index 70. After 1.2 s of forward input,
        // the tile under it is checked for value 5, the sea value used throughout.
        foreach (Car c in g.cars) { float d = U.Dist(c.x, c.y, g.px, g.py); if (c.type == 6 && d < best) { best = d; boat = c; } }
        if (boat != null)
        {
            g.px = boat.x; g.py = boat.y;
            g.hit[70] = true; Run(g, 0.05f);
            farm += "dans le bateau = " + (g.pcar == boat) + "\r\n";
            g.kd[87] = true; Run(g, 1.2f); g.kd[87] = false; Run(g, 0.2f);
            Shot(g, pre + "zv_bateau.png");
            farm += "bateau sur l'eau = " + (g.w.At((int)(boat.x / 16f), (int)(boat.y / 16f)) == 5) + "\r\n";
            // If the player is still aboard, key index 70 is pressed again to get off.
            if (g.pcar != null) { g.pcar.x = boat.x; g.hit[70] = true; Run(g, 0.05f); }
        }
        File.WriteAllText(pre + "farm.txt", farm);
        g.money = money0;
        // sauvegarde puis rechargement d'un emplacement
        g.wanted = 0; g.health = 100f;
        // Distinctive values are set before saving slot 2 so each can be checked after reloading.
        // NewGame must bring money back to 5000, which is the reset check.
        g.stash[12] = 5; g.tradeBal = 234567; g.money = 12345; g.day = 3; g.bankMoney = 777; g.contract = true;
        g.GiveWeapon(3);
        float savedX = g.px, savedY = g.py;
        bool saved = g.SaveSlot(2);
        g.NewGame();
        bool reset = g.money == 5000;
        // The position counts as restored when both coordinates are within 1 px of their values
        // before saving.
        bool loaded = g.LoadSlot(2);
        File.WriteAllText(pre + "savetest.txt", "save=" + saved + " reset=" + reset + " load=" + loaded + " money=" + g.money + " day=" + g.day
            + " bank=" + g.bankMoney + " contract=" + g.contract + " fusil=" + g.hasW[3] + " coffre_hena=" + g.stash[12] + " trading=" + (int)g.tradeBal
            + " voiture_achetee=" + (g.ownedCar != null) + " pos=" + (Math.Abs(g.px - savedX) < 1f && Math.Abs(g.py - savedY) < 1f));
        // Clearing hit[27] stops a leftover press from acting on the paused state before the load
        // menu is opened and captured.
        g.paused = true; g.hit[27] = false; Run(g, 0.02f);
        g.TestOpenLoadMenu(); Run(g, 0.02f);
        Shot(g, pre + "m_loadmenu.png");
        // Removes emplacement3.sav from the sauvegardes folder under the application directory,
        // ignoring any failure.
        try { File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sauvegardes", "emplacement3.sav")); } catch { }
    }
}   // class Program
}   // namespace
