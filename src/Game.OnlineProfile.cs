/*
 * Draws status bars and boxer figures, and keeps the player's progress on an HTTP server without
 * blocking the game loop. Requests run on pool threads, and their callbacks are queued in webDone,
 * then run by OnlineTick on the tick thread, so all game state changes happen there. ProfileTick
 * runs a state machine in profState: 0 waits to start, 1 is loading, 2 is synced and re-uploads
 * changes every 30 s, 3 means the name is refused. House chests use a local dictionary offline or
 * a server copy online, where wchestBusy allows one move at a time. The file also caches a network
 * label computed off-thread and advances the market in fixed game-time steps.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace GasyCity
{
    partial class Game
    {
        /// <summary>
        /// Draws a translucent black track of width w2 and height 8*s, fills the share v of it in
        /// green above 0.35 (orange-red at or below), and writes the label just under the bar.
        /// </summary>
        void HpBar2(System.Drawing.Graphics g, float x, float y, float w2, float v, string label, float s)
        {
            // Clamps v so the fill never has a negative width or runs past the track; for example,
            // v=1.4 fills the whole width w2.
            v = Math.Max(0f, Math.Min(1f, v));
            using (var b = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(160, 0, 0, 0))) g.FillRectangle(b, x, y, w2, 8 * s);
            using (var b = new System.Drawing.SolidBrush(v > 0.35f ? System.Drawing.Color.LimeGreen : System.Drawing.Color.OrangeRed))
                g.FillRectangle(b, x, y, w2 * v, 8 * s);
            DText(g, label, fS, System.Drawing.Color.White, x, y + 9 * s);
        }

        /// <summary>
        /// Builds the figure from a head, trunk, two legs, one arm with a glove, and shorts, all
        /// scaled by s from the top-left corner (x, y).
        /// </summary>
        void DrawBoxer(System.Drawing.Graphics g, float x, float y, float s, System.Drawing.Color shorts, bool guard, int pose)
        {
            // Facing comes only from the shorts colour: ForestGreen reaches toward +x and any
            // other colour toward -x.
            bool flip = shorts == System.Drawing.Color.ForestGreen; var skin = System.Drawing.Color.FromArgb(120, 80, 54);
            int f = flip ? 1 : -1;                      // coup : on part chercher la VICTIME
            using (var b = new System.Drawing.SolidBrush(skin))
            {
                g.FillEllipse(b, x + 6 * s, y, 14 * s, 14 * s);
                g.FillRectangle(b, x + 5 * s, y + 13 * s, 16 * s, 20 * s);
                g.FillRectangle(b, x + 6 * s, y + 42 * s, 5 * s, 16 * s);
                g.FillRectangle(b, x + 15 * s, y + 42 * s, 5 * s, 16 * s);
                // The glove sits 22*s from the shoulder for pose 1, 6*s when guarding, and 12*s
                // otherwise, and it rises to y+10*s under guard; for example, s=1, f=1, pose 1
                // gives fx = x+35.
                float fx = x + 13 * s + f * (pose == 1 ? 22 : guard ? 6 : 12) * s, fy = y + (guard ? 10 : 18) * s;
                using (var pn = new System.Drawing.Pen(skin, 4 * s)) g.DrawLine(pn, x + 13 * s, y + 18 * s, fx, fy);
                using (var gl = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(90, 60, 40))) g.FillEllipse(gl, fx - 3 * s, fy - 3 * s, 7 * s, 7 * s);
            }
            // The shorts are drawn after the body so they cover the gap between the trunk, which
            // ends at y+33*s, and the legs, which start at y+42*s.
            using (var c = new System.Drawing.SolidBrush(shorts)) g.FillRectangle(c, x + 4 * s, y + 32 * s, 18 * s, 11 * s);
            // Pose -1 adds a red circle from (x+2s, y-4s) that spans 22*s and surrounds the 14*s
            // head.
            if (pose == -1) using (var red = new System.Drawing.Pen(System.Drawing.Color.Red, 1.5f * s)) g.DrawEllipse(red, x + 2 * s, y - 4 * s, 22 * s, 22 * s);
        }


        /// <summary>
        /// Every Web call and ProfileLeave prefixes its path with this base.
        /// </summary>
        static string ApiBase() { return "http://" + RelayAddress() + ":" + API_PORT; }

        // Appel HTTP EN ARRIERE-PLAN : ne bloque jamais le rendu ni le clavier.
        void Web(string method, string path, string body, Action<int, string> cb)
        {
            // The URL is built on the calling thread before the work item is queued.
            string url = ApiBase() + path;
            ThreadPool.QueueUserWorkItem(_ =>
            {
                // Runs the blocking request on the pool thread; when there is no answer, code is
                // -1 and text is empty.
                int code; string text = WebCall(method, url, body, WebTimeout, out code);
                // Does not call cb here: the call is wrapped and queued under the webDone lock, so
                // it runs later in OnlineTick on the game thread.
                lock (webDone) webDone.Add(() => cb(code, text));
            });
        }

        // code = -1 si le serveur ne repond pas.
        static string WebCall(string method, string url, string body, int timeout, out int code)
        {
            // Stays -1 when an exception comes before any HTTP response.
            code = -1;
            try
            {
                // The same timeout bounds the connection and the stream reads and writes, and
                // Proxy=null sends the request straight to the server.
                var req = (HttpWebRequest)WebRequest.Create(url); req.Method = method; req.Timeout = timeout; req.ReadWriteTimeout = timeout; req.Proxy = null;
                // GET callers pass a null body, so no request stream is opened.
                if (body != null)
                {
                    byte[] data = Encoding.UTF8.GetBytes(body);
                    req.ContentType = "text/plain; charset=utf-8"; req.ContentLength = data.Length;
                    using (var rs = req.GetRequestStream()) rs.Write(data, 0, data.Length);
                }
                // On success, returns the status code and the whole body read as UTF-8.
                using (var resp = (HttpWebResponse)req.GetResponse())
                using (var sr = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
                { code = (int)resp.StatusCode; return sr.ReadToEnd(); }
            }
            catch (WebException ex)
            {
                // HTTP error statuses raise WebException but still carry a response, so their code
                // and body reach the caller; the chest code needs the body sent with 409 and 507.
                var resp = ex.Response as HttpWebResponse;
                if (resp != null)
                { code = (int)resp.StatusCode; try { using (var sr = new StreamReader(resp.GetResponseStream(), Encoding.UTF8)) return sr.ReadToEnd(); } catch { return ""; } }
                // With no response (timeout, refused connection), code stays -1 and the text is
                // empty.
                return "";
            }
            catch { return ""; }
        }

        // Traite les retours reseau en attente puis la sauvegarde en ligne.
        void OnlineTick(float dt)
        {
            // Soldat : le message arrive APRES l'ecran d'ouverture,
            // pour ne pas etre efface avant d'etre lu.
            if (MigratedFrom != null && splashT <= 0f)
            {
                // Shown only once splashT has run out.
                Say("Tes parties de l'ancienne version ont ete recuperees !", Color.LightGreen);
                // Clearing MigratedFrom makes the message appear a single time.
                Journal(4, "", "Sauvegardes recuperees depuis : " + MigratedFrom); MigratedFrom = null;
            }
            // Swaps the pending list out under the lock and runs it outside the lock, so a
            // callback that calls Web again queues for the next tick instead of waiting on
            // webDone.
            List<Action> done = null;
            // A new list is made only when something is pending, so an empty queue allocates
            // nothing.
            lock (webDone) { if (webDone.Count > 0) { done = new List<Action>(webDone); webDone.Clear(); } }
            // A failing callback is logged and does not stop the remaining callbacks.
            if (done != null) foreach (var cb in done) { try { cb(); } catch (Exception ex) { Program.Log(ex); } }
            // Runs after the callbacks so ProfileTick sees the profState they just set.
            ProfileTick(dt);

            VolaTick(dt);
        }

        /// <summary>
        /// netName wins over ShownName when it is not empty; the name is trimmed and cut to 30
        /// characters, and profName is compared against this result.
        /// </summary>
        public string ProfileName() { string n = (netName != "" ? netName : ShownName()).Trim(); return n.Length > 30 ? n.Substring(0, 30) : n; }

        void ProfileTick(float dt)
        {
            // Outside the world or offline, every state except an in-flight load (1) drops to 0
            // with profT=0, so the profile starts again at once on return; this also clears a
            // refused state 3.
            if (!InWorld || !netOn) { if (profState != 1) profState = 0; profT = 0; return; }
            // State 0 counts profT down: 0 starts at once, and 15 after a failed GET waits about
            // 15 s.
            if (profState == 0) { profT -= dt; if (profT <= 0) ProfileStart(); return; }
            if (profState == 2)
            {
                // A name change while synced sends the state machine back to 0 to load the profile
                // of the new name.
                if (ProfileName() != profName) { profState = 0; profT = 0; return; }   // changement de nom difere -> renouveler
                profT += dt;
                // Every 30 s an upload is tried; ProfileUpload itself skips unchanged text.
                if (profT >= 30f) { profT = 0; ProfileUpload(false); }
            }
        }

        void ProfileStart()
        {
            // Clearing profLast makes sure the next comparison treats any text as new.
            profName = ProfileName(); profState = 1; profLast = ""; profT = 0;
            // nm is captured so the callback can throw away the reply to a request made under an
            // older name.
            string nm = profName;
            Web("GET", "/jeu/profil?nom=" + Uri.EscapeDataString(nm) + "&id=" + Uri.EscapeDataString(DeviceId()), null, (code, text) =>
            {
                // Returning to 0 keeps local progress and lets ProfileTick retry.
                if (!InWorld || !netOn || nm != profName) { profState = 0; return; }   // voyage / hors-ligne / nom change entre-temps : local conserve
                if (code == 200)
                {
                    // Server data overwrites local state, then profLast is regenerated so the next
                    // 30 s tick does not resend what was just loaded.
                    ProfileApply(text); profState = 2; profLast = ProfileText();
                    Say("Ta sauvegarde du monde public est chargee (" + nm + ").", Color.LightGreen);
                }
                else if (code == 404)
                {
                    // State 2 must be set before the upload because ProfileUpload returns early in
                    // any other state; force sends the first copy even though profLast is empty.
                    profState = 2; ProfileUpload(true);
                    Say("Profil en ligne cree pour " + nm + " : sac, coffre, argent, position et stats sont gardes sur le serveur.", Color.LightGreen);
                }
                else if (code == 403)
                {
                    // State 3 blocks every upload until leaving the world or going offline resets
                    // it.
                    profState = 3;
                    Say("Le nom \"" + nm + "\" appartient a un autre appareil : ta progression ne sera pas sauvegardee. Change de nom (menu Multijoueur).", Color.Orange);
                }
                else { profState = 0; profT = 15f; }    // serveur injoignable : on reessaie dans ~15 s
            });
        }

        void ProfileUpload(bool force)
        {
            // Allows at most one upload in flight, and only while synced.
            if (profState != 2 || profBusy) return;
            string txt = ProfileText();
            // Sends nothing when the text equals the last copy the server accepted.
            if (!force && txt == profLast) return;
            profBusy = true;
            // The body has three newline-separated parts: profile name, device id, then the
            // key=value profile text.
            Web("POST", "/jeu/profil", profName + "\n" + DeviceId() + "\n" + txt, (code, text) =>
            {
                profBusy = false;
                // Records the text sent, not the current text, so changes made during the request
                // are still uploaded on the next tick; other failures keep profLast and retry
                // later.
                if (code == 200) profLast = txt;
                else if (code == 403) profState = 3;
            });
        }

        // Derniere ecriture avant de quitter vers une autre partie (execution bornee ~3 s).
        void ProfileLeave()
        {
            // Any state other than synced is simply reset, with nothing sent.
            if (profState != 2) { profState = 0; return; }
            // State 0 is set before the send so ProfileTick cannot start a new exchange meanwhile.
            string txt = ProfileText(); profState = 0;
            if (txt == profLast) return;
            string url = ApiBase() + "/jeu/profil", body = profName + "\n" + DeviceId() + "\n" + txt;
            // A foreground thread keeps the process alive until the POST ends or its 3000 ms
            // timeout expires; WebCall is used directly, so no callback is queued.
            var th = new Thread(() => { int c; WebCall("POST", url, body, 3000, out c); }); th.IsBackground = false; th.Start();
        }

        string ProfileText()
        {
            var sb = new StringBuilder();
            // L appends one "key=value" line, with the value formatted by Inv.
            Action<string, object> L = (k, v) => { sb.Append(k).Append('=').Append(Inv(v)).Append('\n'); };
            float px2 = px, py2 = py;
            // In a car the car's position is saved; inside a building, a point derived from the
            // door tile (doorTX, doorTY) is saved, so the restored spot is outdoors.
            if (pcar != null) { px2 = pcar.x; py2 = pcar.y; }         // en voiture : la voiture
            else if (inside != null) { px2 = doorTX * 16 + 8; py2 = (doorTY + 1) * 16 + 11; }
            L("v", 1); L("zone", w.Zone(px2, py2)); L("px", (int)px2); L("py", (int)py2);
            L("health", (int)health); L("hunger", (int)hunger); L("thirst", (int)thirst);
            L("money", money); L("bank", bankMoney); L("wanted", wanted);
            L("inv", Ints(inv)); L("stash", Ints(stash));
            var hw = new List<string>(); var am = new List<string>();
            // Always writes exactly 10 weapon slots: ownership as 0/1 and ammo through Inv.
            for (int k = 0; k < 10; k++) { hw.Add(hasW[k] ? "1" : "0"); am.Add(Inv(ammo[k])); }
            L("hasW", string.Join(",", hw.ToArray())); L("ammo", string.Join(",", am.ToArray())); L("curW", curW);
            L("jet", hasJet ? 1 : 0); L("jetFuel", (int)jetFuel);
            L("totalSolved", totalSolved); L("totalEarned", totalEarned);
            L("delCount", delCount); L("delEarned", delEarned);
            DouSave(L); VolaSave(L);
            // The "sac", "coffre" and "armes" lines are readable copies; ProfileApply's own reads
            // use inv, stash, hasW and ammo.
            L("sac", Readable(inv)); L("coffre", Readable(stash));
            var arm = new List<string>();
            // Starts at slot 1, so slot 0, which ProfileApply always marks as owned, is left out
            // of the list.
            for (int k = 1; k < 10 && k < WN.Length; k++) if (hasW[k]) arm.Add(WN[k] + " (" + ammo[k] + " balles)");
            L("armes", arm.Count > 0 ? string.Join(", ", arm.ToArray()) : "aucune");
            return sb.ToString();
        }

        static string Readable(int[] a)
        {
            var l = new List<string>();
            // Looks only at the first 21 ids and skips zero counts; for example, counts {0,2,0,1}
            // give "IT.Name[1] x2, IT.Name[3] x1", and an all-zero array gives "vide".
            for (int k = 0; k < a.Length && k < 21; k++) if (a[k] > 0) l.Add(IT.Name[k] + " x" + a[k]);
            return l.Count > 0 ? string.Join(", ", l.ToArray()) : "vide";
        }

        /// <summary>
        /// Comma-joins every entry, zeros included, so the position of a value is its item id.
        /// </summary>
        static string Ints(int[] a) { var s = new List<string>(); foreach (var v in a) s.Add(Inv(v)); return string.Join(",", s.ToArray()); }

        static void ReadInts(Dictionary<string, string> d, string k, int[] dst, int max)
        {
            string v; if (!d.TryGetValue(k, out v)) return;
            var p = v.Split(',');
            // Fills all of dst: missing or unparsable entries become 0 and values are clamped to
            // [0,max]; for example, "3,x,-25" into 4 slots with max 20 gives 3,0,0,0.
            for (int i = 0; i < dst.Length; i++) { int x = 0; if (i < p.Length) int.TryParse(p[i], out x); dst[i] = Math.Max(0, Math.Min(max, x)); }
        }

        void ProfileApply(string text)
        {
            var d = new Dictionary<string, string>();
            // Splits each line at its first '=' and trims the value; lines with no key are
            // skipped, and a repeated key keeps its last value.
            foreach (var line in text.Split('\n')) { int q = line.IndexOf('='); if (q > 0) d[line.Substring(0, q)] = line.Substring(q + 1).Trim(); }
            // An empty or unreadable reply leaves every field unchanged.
            if (d.Count == 0) return;
            // Health is clamped to at least 1, while hunger and thirst may reach 0.
            health = Math.Max(1, Math.Min(100, Fl(d, "health", health)));
            hunger = Math.Max(0, Math.Min(100, Fl(d, "hunger", hunger)));
            thirst = Math.Max(0, Math.Min(100, Fl(d, "thirst", thirst)));
            money = Math.Max(0, In(d, "money", money));
            bankMoney = Math.Max(0, In(d, "bank", bankMoney));
            // A missing wanted key resets the level to 0, whereas missing money keeps the current
            // amount.
            wanted = Math.Max(0, Math.Min(5, In(d, "wanted", 0)));
            // Bag counts are capped at 20 per item, the same cap as the take and move code; stash
            // counts are capped at 99999.
            ReadInts(d, "inv", inv, 20); ReadInts(d, "stash", stash, 99999);
            string s; if (d.TryGetValue("hasW", out s)) { var p = s.Split(','); for (int i = 0; i < 10 && i < p.Length; i++) hasW[i] = p[i] == "1"; }
            // Slot 0 is always owned, whatever the text says.
            hasW[0] = true;
            // A failed parse leaves 0 because TryParse writes 0; negative values are raised to 0.
            if (d.TryGetValue("ammo", out s)) { var p = s.Split(','); for (int i = 0; i < 10 && i < p.Length; i++) { int.TryParse(p[i], out ammo[i]); ammo[i] = Math.Max(0, ammo[i]); } }
            // Falls back to slot 0 when the chosen weapon is out of range or not owned.
            curW = In(d, "curW", 0); if (curW < 0 || curW >= 10 || !hasW[curW]) curW = 0;
            // Fuel is clamped to [0, 100], and flight state is reset so the player never
            // loads in mid-air.
            hasJet = In(d, "jet", 0) == 1; jetFuel = Math.Max(0, Math.Min(100, In(d, "jetFuel", 100))); jetOn = false; jetAlt = 0;
            totalSolved = In(d, "totalSolved", totalSolved); totalEarned = In(d, "totalEarned", totalEarned);
            delCount = In(d, "delCount", delCount);
            delEarned = In(d, "delEarned", delEarned);
            VolaLoad(d);
            DouLoad(d);
            // The -1 defaults fail the >0 test, so a profile without a position keeps the current
            // one.
            float lx = Fl(d, "px", -1), ly = Fl(d, "py", -1);
            // A position is applied only on foot and outdoors, inside the map and on a spot where
            // Walk allows walking; the camera is snapped there to avoid a pan.
            if (pcar == null && inside == null && lx > 0 && ly > 0 && lx < World.N * 16 && ly < World.N * 16 && Walk(lx, ly)) { px = lx; py = ly; camX = px; camY = py; }
        }

        // Coffre de maison : sur le SERVEUR si le jeu est en ligne, coffre LOCAL sinon.
        void OpenHouseChest(Bld b)
        {
            if (b == null) return;
            string title = "Coffre - " + b.name;
            // When online the chest is never read from hchest; its contents come from the server.
            if (InWorld && netOn) { OpenWorldChest(b, title); return; }
            int[] h;
            // Each building gets a 21-slot chest, created the first time it is opened.
            if (!hchest.TryGetValue(b.id, out h)) { h = new int[21]; hchest[b.id] = h; }
            OpenShop(title, () =>
            {
                var list = new List<ShopItem>();
                for (int k = 0; k < 21; k++)
                {
                    // Copies k so each closure keeps its own item id.
                    int i = k;
                    // A deposit happens only while the chest holds fewer than CHEST_MAX of that
                    // item.
                    if (inv[i] > 0) list.Add(new ShopItem("Deposer 1 " + IT.Name[i] + "  (sac : " + inv[i] + ")", 0, () => { if (h[i] < CHEST_MAX) { inv[i]--; h[i]++; } return false; }).Ic(i));
                }
                for (int k = 0; k < 21; k++)
                {
                    int i = k;
                    if (h[i] > 0) list.Add(new ShopItem("Prendre 1 " + IT.Name[i] + "  (coffre : " + h[i] + ")", 0, () =>
                    {
                        // Taking an item not yet in the bag needs a free slot, and SlotsUsed()
                        // reaching 16 blocks it.
                        if (inv[i] == 0 && SlotsUsed() >= 16) { Say("Ton sac est plein !", Color.Salmon); return false; }
                        // Caps each bag item at 20, the same limit ProfileApply applies.
                        if (inv[i] >= 20) return false;
                        h[i]--; inv[i]++; return false;
                    }).Ic(i));
                }
                // Keeps the list from showing only "Fermer" when there is nothing to move.
                if (list.Count == 0) list.Add(new ShopItem("Le coffre et ton sac sont vides.", 0, () => false));
                list.Add(new ShopItem("Fermer", 0, null));
                return list;
            });
        }

        // Coffre partage : lecture puis mouvement 1 PAR 1, chaque mouvement aller-retour au serveur.
        // Le serveur est l'arbitre : deux passants ne peuvent pas sortir le meme objet deux fois
        // (409 motif=vide), ni remplir un coffre au-dela de 999 (507 motif=plein).
        void OpenWorldChest(Bld b, string title)
        {
            // h is captured so later replies can be matched to the chest that asked for them.
            int h = b.id;
            // wchestH marks this chest as the one open, and wchest=null makes the list show the
            // waiting row until the GET returns.
            wchestH = h; wchest = null; wchestBusy = true; wchestMsg = "";
            Web("GET", "/jeu/coffre?h=" + h, null, (code, text) =>
            {
                // A reply for a chest that is no longer open is ignored.
                if (wchestH != h) return;
                wchestBusy = false;
                // On failure wchest stays null and the waiting row shows this message instead.
                if (code == 200) wchest = ParseChest(text); else wchestMsg = "Serveur injoignable : reessaie dans un instant.";
                // Rebuilds the list only if this chest's window is still the one open.
                RefreshShop(title);
            });
            OpenShop(title, () =>
            {
                var list = new List<ShopItem>();
                if (wchest == null) { list.Add(new ShopItem(wchestMsg != "" ? wchestMsg : "Ouverture du coffre...", 0, () => false)); list.Add(new ShopItem("Fermer", 0, null)); return list; }   // en attendant
                list.Add(new ShopItem("(Coffre partage : les autres joueurs le voient aussi)", 0, () => false));
                for (int k = 0; k < 21; k++)
                {
                    int i = k;
                    if (inv[i] > 0) list.Add(new ShopItem("Deposer 1 " + IT.Name[i] + "  (sac : " + inv[i] + ")", 0, () => { WorldChestMove(h, title, i, +1); return false; }).Ic(i));
                }
                for (int k = 0; k < 21; k++)
                {
                    int i = k;
                    // Taking does not touch the bag here; WorldChestMove adds the item only after
                    // the server agrees.
                    if (wchest[i] > 0) list.Add(new ShopItem("Prendre 1 " + IT.Name[i] + "  (coffre : " + wchest[i] + ")", 0, () =>
                    {
                        if (inv[i] == 0 && SlotsUsed() >= 16) { Say("Ton sac est plein !", Color.Salmon); return false; }
                        if (inv[i] >= 20) return false;
                        WorldChestMove(h, title, i, -1); return false;
                    }).Ic(i));
                }
                // Marks a move in progress.
                if (wchestBusy) list.Add(new ShopItem("...", 0, () => false));
                list.Add(new ShopItem("Fermer", 0, null));
                return list;
            });
        }

        void WorldChestMove(int h, string title, int item, int dq)
        {
            // Refuses a second move while one is pending or before the chest has loaded.
            if (wchestBusy || wchest == null) return;                       // un mouvement a la fois
            // Removes a deposited item from the bag at once, so it cannot be deposited twice
            // during the round trip.
            if (dq > 0) { if (inv[item] < dq) return; inv[item] -= dq; }    // deposer : optimiste, sera annule en cas de refus
            wchestBusy = true;
            // The body has six newline-separated fields: house id, item id, signed quantity,
            // profile name, device id, item name.
            Web("POST", "/jeu/coffre", h + "\n" + item + "\n" + dq + "\n" + ProfileName() + "\n" + DeviceId() + "\n" + IT.Name[item], (code, text) =>
            {
                wchestBusy = false;
                if (code == 200)
                {
                    // A take adds -dq to the bag, capped at 20; for example, dq=-1 with 3 in the
                    // bag gives 4.
                    if (dq < 0) inv[item] = Math.Min(20, inv[item] - dq);
                    // The 200 body is the new chest contents, used only if that chest is still
                    // open.
                    if (wchestH == h) wchest = ParseChest(text);
                    // Saves the changed bag at once, without waiting for the 30 s tick.
                    if (profState == 2) ProfileUpload(true);   // sauvegarde du profil tout de suite apres l'echange
                }
                else
                {
                    // Gives back the deposit the server refused.
                    if (dq > 0) inv[item] += dq;                            // serveur a refuse : le coffre n'a pas bouge
                    if (code == 409) Say("Trop tard : un autre joueur l'a deja pris !", Color.Orange);
                    else if (code == 507) Say("Ce coffre est plein.", Color.Orange);
                    else if (code == 403) Say("Action refusee par le serveur.", Color.Salmon);
                    else Say("Serveur injoignable : rien n'a bouge.", Color.Salmon);             // 5xx / timeout : etat INCONNU
                    // Sur un refus 409/507, le coffre renvoye est l'etat autoritaire : on re-aligne l'affichage.

                    if (wchestH == h && (code == 409 || code == 507)) wchest = ParseChest(text);
                }
                // Redraws with the result and without the busy row.
                RefreshShop(title);
            });
            // Redraws at once so the busy row and the reduced bag count show while the request is
            // pending.
            RefreshShop(title);
        }

        /// <summary>
        /// Rebuilds only when the open shop has this title, then pulls the selection back to the
        /// last row if the list got shorter.
        /// </summary>
        void RefreshShop(string title) { if (shop != null && shopBuilder != null && shopTitle == title) { shop = shopBuilder(); if (shopSel >= shop.Count) shopSel = shop.Count - 1; } }

        // Format "13:2,8:1" (0 = vide) - borne aux 21 ids connus.
        static int[] ParseChest(string s)
        {
            // For example, "13:2,8:1" sets a[13]=2 and a[8]=1; malformed pairs and ids outside
            // 0..20 are ignored, negative counts become 0, and null gives an empty chest.
            var a = new int[21];
            foreach (var part in (s ?? "").Split(','))
            {
                int i, q; var kv = part.Split(':');
                if (kv.Length == 2 && int.TryParse(kv[0], out i) && int.TryParse(kv[1], out q) && i >= 0 && i < a.Length) a[i] = Math.Max(0, q);
            }
            return a;
        }

        // Coffres des maisons en texte : "maison:objet.qte/objet.qte;...".
        string ChestsSave()
        {
            // For example, house 7 holding 2 of item 3 and 1 of item 5 is written "7:3.2/5.1";
            // empty chests are left out entirely.
            var outer = new List<string>();
            foreach (var kv in hchest)
            {
                var ps = new List<string>();
                for (int k = 0; k < kv.Value.Length; k++) if (kv.Value[k] > 0) ps.Add(k + "." + kv.Value[k]);
                if (ps.Count > 0) outer.Add(kv.Key + ":" + string.Join("/", ps.ToArray()));
            }
            return string.Join(";", outer.ToArray());
        }

        void ChestsLoad(string s)
        {
            // Clears first, so loading replaces every chest instead of merging.
            hchest.Clear(); if (string.IsNullOrEmpty(s)) return;
            foreach (var g in s.Split(';'))
            {
                // Skips a group with no ':' or with a non-numeric house id before it.
                int c, bid; if ((c = g.IndexOf(':')) <= 0 || !int.TryParse(g.Substring(0, c), out bid)) continue;
                var a = new int[21];
                // Pairs are "item.qty"; bad pairs and ids outside 0..20 are ignored, and counts
                // are clamped to [0, CHEST_MAX].
                foreach (var p in g.Substring(c + 1).Split('/')) { var kv = p.Split('.'); int i, q; if (kv.Length == 2 && int.TryParse(kv[0], out i) && int.TryParse(kv[1], out q) && i >= 0 && i < a.Length) a[i] = Math.Max(0, Math.Min(CHEST_MAX, q)); }
                hchest[bid] = a;
            }
        }

        /// <summary>
        /// Returns true only when opening the chest actually opened a shop.
        /// </summary>
        public bool TestOpenChest() { if (inside == null || inside.b == null) return false; OpenHouseChest(inside.b); return shop != null; }
        /// <summary>
        /// Acts on the chest and window currently open.
        /// </summary>
        public void TestChestMove(int item, int dq) { WorldChestMove(wchestH, shopTitle, item, dq); }
        public string TestChestState() { if (wchest == null) return wchestBusy ? "(chargement)" : "(rien) " + wchestMsg; return "coffre maison #" + wchestH + " : " + Readable(wchest) + (wchestBusy ? " (en cours)" : ""); }
        public string TestShopLines() { if (shop == null) return "(ferme)"; var l = new List<string>(); foreach (var it in shop) l.Add(it.name); return shopTitle + " | " + string.Join(" | ", l.ToArray()); }
        /// <summary>
        /// Returns -1 when not inside; otherwise it creates the chest if needed and adds without
        /// any bound.
        /// </summary>
        public int TestLocalChest(int item, int add) { if (inside == null) return -1; int[] h; if (!hchest.TryGetValue(inside.b.id, out h)) { h = new int[21]; hchest[inside.b.id] = h; } h[item] += add; return h[item]; }

        // -------- Soldat : pastille - wifi ou ethernet + nom du Wi-Fi --------
        // Detectee via l'interface reseau active + netsh (lecture SANS privilege). Cache 30 s, hors thread d'affichage.
        static string NetworkLabel()
        {
            // A label younger than 30 s is returned without any new lookup.
            if (netLabel != null && (DateTime.UtcNow - netLabelT).TotalSeconds < 30) return netLabel;
            // The timestamp is set before the refresh, so at most one background read starts every
            // 30 s.
            netLabelT = DateTime.UtcNow;
            // Shows "?" until the first read ends.
            if (netLabel == null) netLabel = "?";
            // Returns the old label at once; the new value appears on a later call, and a failed
            // read keeps the old one.
            ThreadPool.QueueUserWorkItem(_ => { try { netLabel = ReadNetwork(); } catch { } });
            return netLabel;
        }

        static string ReadNetwork()
        {
            // Takes the first interface that is up, is neither loopback nor tunnel, and has a real
            // IPv4 gateway.
            foreach (var ni in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                if (ni.OperationalStatus != System.Net.NetworkInformation.OperationalStatus.Up) continue;
                if (ni.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Loopback) continue;
                if (ni.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Tunnel) continue;
                bool hasGateway = false;
                foreach (var g in ni.GetIPProperties().GatewayAddresses)
                    if (g.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork && !g.Address.Equals(System.Net.IPAddress.Any)) hasGateway = true;
                if (!hasGateway) continue;
                // Wireless adds the network name when netsh reports one.
                if (ni.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Wireless80211)
                {
                    string ssid = WifiName();
                    return "Wi-Fi" + (ssid != "" ? " \"" + ssid + "\"" : "");
                }
                // Any other kind of interface is labelled Ethernet, with its description cut to 30
                // characters.
                return "Ethernet (" + (ni.Description.Length > 30 ? ni.Description.Substring(0, 30) : ni.Description) + ")";
            }
            return "?";
        }

        static string WifiName()
        {
            try
            {
                // Runs netsh with no window and captures its output.
                var psi = new System.Diagnostics.ProcessStartInfo("netsh", "wlan show interfaces"){ UseShellExecute = false, RedirectStandardOutput = true, CreateNoWindow = true};
                using (var proc = System.Diagnostics.Process.Start(psi))
                {
                    // Reads all output before waiting, so a full pipe cannot hold the process.
                    string output = proc.StandardOutput.ReadToEnd(); proc.WaitForExit(3000);
                    foreach (var line in output.Split('\n'))
                    {
                        string t = line.Trim();
                        // Takes the first line that starts with SSID but not BSSID, and returns
                        // what follows its first colon, trimmed.
                        if (t.StartsWith("SSID", StringComparison.OrdinalIgnoreCase) && !t.StartsWith("BSSID", StringComparison.OrdinalIgnoreCase))
                        { int colon = t.IndexOf(':'); if (colon > 0) return t.Substring(colon + 1).Trim(); }
                    }
                }
            }
            catch { }
            // Empty when netsh fails or reports no SSID line.
            return "";
        }

        void TradeTick()
        {
            // One step per 5 units of day*1440+time; for example, day 2 at time 600 gives
            // (2880+600)/5 = 696.
            long cur = (day * 1440L + (long)time) / 5;
            // The first call only sets the baseline and seeds the history with the current index
            // and balance, so no catch-up burst runs at start.
            if (lastTick < 0) { lastTick = cur; if (idxHist.Count == 0) { idxHist.Add((float)mIdx); balHist.Add((float)tradeBal); } return; }
            // For example, lastTick 100 and cur 800 run 600 steps, not 700; if cur falls below
            // lastTick, steps is negative and nothing runs.
            long steps = Math.Min(cur - lastTick, 600);               //plafond : ~50 h de jeu d'un coup
            lastTick = cur;
            for (long k = 0; k < steps; k++) StepMarket();
        }

        // Box-Muller.
        double Gauss()
        {
            // u1 lies in (0,1], so Math.Log never receives 0; the result follows a standard normal
            // distribution.
            double u1 = 1 - rnd.NextDouble(), u2 = rnd.NextDouble();
            return Math.Sqrt(-2 * Math.Log(u1)) * Math.Cos(2 * Math.PI * u2);
        }
    }
}
