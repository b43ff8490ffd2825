/*
 * Purchases and gift codes (Premium). What the player has unlocked (premium, soutien, title, the
 * gifted helicopter and boat, the Dadarabe potions pack) is kept in achats.txt beside profil.txt:
 * one line of key=value pairs, then a check line computed from that line and the device, so a
 * file edited by hand unlocks nothing. StartRedeem sends a code to the code store (RedeemUrl, or
 * the address in cadeaux.txt beside the executable) on a pool thread; RedeemTick applies the
 * answer on the game thread. Menu page 6 (OpenRedeem, RedeemInput, DrawRedeem) types a code on
 * the on-screen keyboard, and PremiumHud shows the status under the stats panel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace GasyCity
{
    partial class Game
    {
        public bool premium, supporter;
        // vehicles and pack obtained through codes, kept in achats.txt
        bool ownHeli, ownBoat, packDada;
        // redeem request: busy while the store is asked, done once its answer waits for RedeemTick (under redeemLock)
        bool rdBusy, rdDone;
        string rdReward, rdFail;

        // ============ achats.txt : first line the values, second line its check ============
        private static string PurchasePath() { return Path.Combine(SaveRoot(), "achats.txt"); }
        string PurchaseLine() { return "premium=" + (premium ? 1 : 0) + ";soutien=" + (supporter ? 1 : 0) + ";titre=" + title2 + ";heli=" + (ownHeli ? 1 : 0) + ";bateau=" + (ownBoat ? 1 : 0) + ";dadarabe=" + (packDada ? 1 : 0); }
        // The check ties the line to this device: SHA-256 of the line and DeviceId, in hex.
        string PurchaseCheck(string line)
        { using (SHA256 h = SHA256.Create()) return BitConverter.ToString(h.ComputeHash(Encoding.UTF8.GetBytes(line + "\n" + DeviceId()))).Replace("-", "").ToLowerInvariant(); }
        private void LoadPurchases()
        {
            // Like the autosave, test runs neither read nor write purchases.
            if (TestMode) return;
            try
            {
                if (!File.Exists(PurchasePath())) return;
                string[] l = File.ReadAllLines(PurchasePath());
                // A line that no longer matches its check (edited, or from another device) unlocks nothing.
                if (l.Length < 2 || l[1] != "verif=" + PurchaseCheck(l[0]))
                { redeemMsg = "achats.txt modifie ou venu d'un autre appareil : achats refuses."; redeemCol = Color.Salmon; return; }
                foreach (string kv in l[0].Split(';'))
                {
                    int e = kv.IndexOf('='); if (e < 0) continue;
                    string k = kv.Substring(0, e), v = kv.Substring(e + 1);
                    if (k == "premium") premium = v == "1"; else if (k == "soutien") supporter = v == "1"; else if (k == "titre") title2 = v;
                    else if (k == "heli") ownHeli = v == "1"; else if (k == "bateau") ownBoat = v == "1"; else if (k == "dadarabe") packDada = v == "1";
                }
            }
            catch { }
        }
        private void SavePurchases()
        {
            if (TestMode) return;
            try { string a = PurchaseLine(); File.WriteAllLines(PurchasePath(), new[] { a, "verif=" + PurchaseCheck(a) }); }
            catch { }
        }

        // ============ Gift codes against the code store ============
        // cadeaux.txt next to the executable points the store at another address, as serveur.txt does
        // for the relay; a RedeemUrl already on this machine (the --redeem fake store) is kept.
        static string RedeemBase()
        {
            string a = RedeemUrl;
            try
            {
                string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cadeaux.txt");
                if (File.Exists(file) && !new Uri(a).IsLoopback) a = File.ReadAllText(file).Trim();
            }
            catch { }
            return a.TrimEnd('/');
        }
        // Upper case, so "gasy-aaaa-1111" is GASY-AAAA-1111; twelve letters and digits typed
        // without dashes are set out as XXXX-XXXX-XXXX.
        static string RedeemCode(string t)
        {
            string u = "";
            foreach (char c in (t ?? "").ToUpperInvariant()) if ((c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-') u += c;
            return u.Length == 12 && u.IndexOf('-') < 0 ? u.Substring(0, 4) + "-" + u.Substring(4, 4) + "-" + u.Substring(8) : u;
        }
        public void StartRedeem(string text)
        {
            string code = RedeemCode(text);
            lock (redeemLock)
            {
                if (rdBusy || rdDone) return;
                if (code == "") { redeemMsg = "Tape un code cadeau (ex. GASY-XXXX-0000)."; redeemCol = Color.Salmon; return; }
                rdBusy = true;
            }
            redeemMsg = "Verification du code " + code + "..."; redeemCol = Color.LightSkyBlue;
            string url = RedeemBase(), dev = DeviceId();
            ThreadPool.QueueUserWorkItem(_ => RedeemWork(url, code, dev));
        }
        // Pool thread: reads the code, then claims it through usedBy (the store takes it once) and
        // stamps usedAt. Only the reward or the refusal goes back, under redeemLock.
        void RedeemWork(string url, string code, string dev)
        {
            string reward = null, fail = null; int st;
            string path = url + "/codes/" + Uri.EscapeDataString(code);
            string body = (WebCall("GET", path + ".json", null, WebTimeout, out st) ?? "").Trim();
            Match m = Regex.Match(body, "\"reward\"\\s*:\\s*\"([^\"]*)\"");
            if (st < 0) fail = "Serveur des codes injoignable : reessaie plus tard.";
            else if (st != 200) fail = "Code refuse par le serveur : " + code;
            else if (!m.Success) fail = "Code inconnu : " + code;
            else if (body.Contains("\"usedBy\"")) fail = "Code deja utilise : " + code;
            else
            {
                WebCall("PUT", path + "/usedBy.json", "\"" + dev + "\"", WebTimeout, out st);
                if (st < 0) fail = "Serveur des codes injoignable : reessaie plus tard.";
                else if (st != 200) fail = "Code deja utilise : " + code;
                else { WebCall("PUT", path + "/usedAt.json", "{\".sv\":\"timestamp\"}", WebTimeout, out st); reward = m.Groups[1].Value; }
            }
            lock (redeemLock) { rdBusy = false; rdDone = true; rdReward = reward; rdFail = fail; }
        }
        public bool TestRedeemBusy() { lock (redeemLock) return rdBusy; }
        // Game thread, every frame: applies a waiting answer, saves the purchases and tells the player.
        void RedeemTick()
        {
            string rw, fl;
            lock (redeemLock) { if (!rdDone) return; rdDone = false; rw = rdReward; fl = rdFail; }
            if (fl != null) { redeemMsg = fl; redeemCol = Color.Salmon; }
            else { GiveReward(rw); SavePurchases(); }
            Say(redeemMsg, redeemCol);
        }
        void GiveReward(string r)
        {
            redeemCol = Color.Gold;
            if (r.StartsWith("money:")) { int n; int.TryParse(r.Substring(6), out n); money += n; redeemMsg = "Code valide ! +" + Fmt(n) + " Ar"; }
            else if (r == "premium") { premium = true; redeemMsg = "Code valide ! Premium Mpanjaka : habits en or et meilleure paie."; }
            else if (r == "vehicle:heli") { ownHeli = true; GiftCar(5); redeemMsg = "Code valide ! " + CT[5].name + " offert, il t'attend (F pour monter)."; }
            else if (r == "vehicle:bateau") { ownBoat = true; GiftCar(6); redeemMsg = "Code valide ! " + CT[6].name + " offert, il t'attend au ponton (F pour monter)."; }
            else if (r.StartsWith("title:")) { title2 = CleanName(r.Substring(6)); redeemMsg = "Code valide ! Titre en multijoueur : " + title2; }
            else if (r == "pack:dadarabe")
            {
                packDada = true;
                AddItem(IID.FANAFODY, 5); AddItem(IID.POTO_MAHERY, 2); AddItem(IID.POTO_HAING, 2); AddItem(IID.POTO_ARO, 2);
                redeemMsg = "Code valide ! Pack fanafody du Dadarabe dans ton sac (I).";
            }
            else { redeemMsg = "Recompense inconnue : " + r + " (mets le jeu a jour)."; redeemCol = Color.Salmon; }
        }
        // The gifted vehicle becomes the owned one: on a free spot around the player as in DevCar,
        // otherwise on the nearest helipad or pontoon.
        void GiftCar(int type)
        {
            Car c = new Car();
            c.type = type; c.variant = rnd.Next(Art.Car[type].Length); c.hp = CT[type].hp; c.driver = 0; c.fuel = 100; c.owned = true;
            bool ok = false;
            if (inside == null)
                for (int r = 30; r < 200 && !ok; r += 8)
                    for (int q = 0; q < 16 && !ok; q++)
                    {
                        double an = q * Math.PI / 8;
                        float x = px + (float)Math.Cos(an) * r, y = py + (float)Math.Sin(an) * r;
                        if (CarFree(c, x, y, 0)) { c.x = x; c.y = y; ok = true; }
                    }
            if (!ok)
            {
                var spots = new List<PointF>();
                if (type == 5) foreach (PointF p in w.helipads) spots.Add(p); else foreach (PointF p in w.boats) spots.Add(p);
                float bd = float.MaxValue;
                foreach (PointF p in spots) { float d = U.Dist(p.X, p.Y, px, py); if (d < bd) { bd = d; c.x = p.X; c.y = p.Y; ok = true; } }
            }
            if (ok) { cars.Add(c); ownedCar = c; lastCar = c; }
        }

        // ============ Menu page 6 : Code cadeau / Premium ============
        // Opens the page with the keyboard on an empty code (kbCode 3).
        public void OpenRedeem() { menuPage = 6; redeemText = ""; kbCode = 3; kbChat = false; kbOpen = true; kbX = 0; kbY = 0; kbCaps = true; }
        void RedeemInput()
        {
            // The keyboard takes every key while open; its OK goes through CodeOk to StartRedeem.
            if (kbOpen) { KeyboardInput(); return; }
            if (Hit(27) || Hit(8)) { menuPage = 0; return; }
            if (Hit(13) || Hit(32) || Hit(69)) OpenRedeem();
        }
        string OwnedText()
        {
            var l = new List<string>();
            if (premium) l.Add("Premium"); if (supporter) l.Add("Soutien"); if (title2 != "") l.Add("titre " + title2);
            if (ownHeli) l.Add("helico"); if (ownBoat) l.Add("bateau"); if (packDada) l.Add("pack Dadarabe");
            return l.Count == 0 ? "aucun" : string.Join(", ", l.ToArray());
        }
        void DrawRedeem(Graphics g, float s, float dx, float dw, float y, float dh)
        {
            float box = 300 * s, bx = dx + dw / 2 - box / 2, boxH = 80 * s;
            using (var bk = new SolidBrush(Color.FromArgb(190, 8, 10, 14)))
                g.FillRectangle(bk, bx, y - 8 * s, box, boxH);
            using (var fr = new Pen(Color.FromArgb(160, 255, 220, 60), Math.Max(1, s)))
                g.DrawRectangle(fr, bx, y - 8 * s, box, boxH);
            Txt(g, "CODE CADEAU / PREMIUM", fM, Color.Gold, dx + dw / 2, y - 4 * s, 1);
            Txt(g, premium ? "Premium Mpanjaka ACTIF : habits en or, meilleure paie" : "Premium Mpanjaka : habits en or, meilleure paie",
                fS, premium ? Color.Gold : Color.Silver, dx + dw / 2, y + 9 * s, 1);
            Txt(g, "Tes achats : " + OwnedText(), fS, Color.White, dx + dw / 2, y + 20 * s, 1);
            float ry = y + 34 * s;
            if (!kbOpen)
            {
                using (var bf = new SolidBrush(Color.FromArgb(170, 200, 40, 30)))
                    g.FillRectangle(bf, bx + 8 * s, ry - 1 * s, box - 16 * s, 13 * s);
                using (var pr = new Pen(Color.FromArgb(255, 220, 60), Math.Max(1, s)))
                    g.DrawRectangle(pr, bx + 8 * s, ry - 1 * s, box - 16 * s, 13 * s);
            }
            Txt(g, "Entrer un code cadeau", fS, !kbOpen ? Color.FromArgb(255, 240, 160) : Color.White, dx + dw / 2, ry + 1 * s, 1);
            if (redeemMsg != "") Txt(g, redeemMsg, fS, redeemCol, dx + dw / 2, ry + 18 * s, 1);
            if (kbOpen) DrawKeyboard(g, s, (int)dx, (int)(y - 100 * s), (int)dw, (int)dh);
            else Txt(g, "E / ENTREE : taper un code    Echap : retour", fS, Color.Silver, dx + dw / 2, y + dh - 118 * s, 1);
        }
        // Under the stats panel: the Premium or soutien badge.
        void PremiumHud(Graphics g, float s, float x, float y)
        {
            if (premium) Txt(g, "* Premium Mpanjaka *", fS, Color.Gold, x, y, 0);
            else if (supporter) Txt(g, "* Mpanohana (soutien) *", fS, Color.Gold, x, y, 0);
        }
    }
}
