/*
 * Plays the game the way a user does, by setting Windows virtual-key codes in hit and kd (27
 * Escape, 13 Enter, 38 Up, 39 Right, 40 Down, 69 E, 70 F, 73 I, 77 M, 87 W, 114 F3) and stepping
 * frames through H. Most tests start from H.Play, which sets the static TestMode and a fresh save
 * folder; the window test builds GameForm instead and feeds it mouse and key events. Private state
 * is read and set by field name through H.Get and H.Set. The three classes share the "net"
 * collection, so none runs alongside another.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace GasyCity.Tests
{
    /// <summary>What a player does in the window, played through Game with keys set in hit/kd.</summary>
    [Collection("net")]
    public class PlayTests
    {
        [Fact]
        public void WindowShowsSplashThenTitleThenPlays()
        {
            Game.TestMode = true; Game.SaveRootOverride = H.NewDir("save");
            using (var f = new GameForm())
            {
                f.Show();
                // Thirty rounds of DoEvents with 10 ms sleeps let the new window handle its
                // pending messages before it is checked.
                for (int i = 0; i < 30; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(10); }
                Assert.True(f.Visible);
                Action<string, object> on = (m, e) => typeof(GameForm).GetMethod(m, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(f, new[] { e });
                // 0x100 is WM_KEYDOWN; PreProcessMessage returns true when the form handled the
                // key.
                Func<Keys, bool> key = k => { var msg = Message.Create(f.Handle, 0x100, (IntPtr)(int)k, IntPtr.Zero); return f.PreProcessMessage(ref msg); };
                var g = H.Get<Game>(f, "game");
                Assert.True(g.splashT > 0);
                H.Run(g, 1.2f);
                using (var bmp = new Bitmap(f.ClientSize.Width, f.ClientSize.Height))
                {
                    using (var gr = Graphics.FromImage(bmp)) on("OnPaint", new PaintEventArgs(gr, f.ClientRectangle));
                    // Fifty samples down the centre column must show more than three colours,
                    // which rules out a blank frame.
                    Assert.True(Enumerable.Range(0, 50).Select(i => bmp.GetPixel(bmp.Width / 2, i * bmp.Height / 50)).Distinct().Count() > 3);
                }
                on("OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));   // toucher : coupe l'accueil
                H.Run(g, 0.05f);
                Assert.True(g.splashT <= 0 && g.title);
                Assert.Equal("Jouer", g.TestMenuItems()[0]);
                // A wheel delta of -120 is one notch down, moving the title menu selection from 0
                // to 1.
                on("OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 0, 0, -120)); H.Run(g, 0.02f);
                Assert.Equal(1, H.Get<int>(g, "menuSel"));
                Assert.True(key(Keys.Up)); H.Run(g, 0.02f);
                Assert.Equal(0, H.Get<int>(g, "menuSel"));
                Assert.True(key(Keys.Return)); H.Run(g, 0.02f);
                Assert.True(g.started && !g.title);
                on("OnKeyDown", new KeyEventArgs(Keys.Escape)); H.Run(g, 0.02f);
                Assert.True(g.paused);
            }
        }

        [Fact]
        public void PauseMenuSavesSlotTwoAndLoadsItBack()
        {
            var g = H.Play();
            g.money = 4321;
            H.Press(g, 27); Assert.True(g.paused);
            // Down then Enter opens the save page (menuPage 2); Down then Enter again picks the
            // second slot.
            H.Press(g, 40); H.Press(g, 13);          // Sauvegarder
            Assert.Equal(2, g.menuPage);
            H.Press(g, 40); H.Press(g, 13);          // emplacement 2
            H.Press(g, 27); H.Press(g, 27);
            Assert.False(g.paused);
            g.money = 1;
            // Three Downs from the top of the pause menu reach the load row.
            H.Press(g, 27); for (int i = 0; i < 3; i++) H.Press(g, 40);
            H.Press(g, 13);                          // Charger une partie
            Assert.Equal(3, g.menuPage);
            H.Press(g, 40); H.Press(g, 13);
            Assert.Equal(4321, g.money);
        }

        [Fact]
        public void WalkThenEnterACarAndDriveIt()
        {
            var g = H.Play();
            float x0 = g.px;
            H.Hold(g, 39, 0.5f);
            Assert.True(g.px > x0 + 20);
            Car car = H.ParkBeside(g, 1);
            H.Press(g, 70);
            Assert.Same(car, g.pcar);
            float cx = car.x, cy = car.y;
            H.Hold(g, 38, 1f);
            Assert.True(Math.Abs(car.x - cx) + Math.Abs(car.y - cy) > 20);
        }

        [Fact]
        public void BankTakesADepositAndRefusesAnOverdraw()
        {
            var g = H.Play();
            Assert.True(g.TestEnter(4)); H.Run(g, 0.1f);
            // Key 87 is held for 1.6 s and E pressed twice before the bank's menu title is
            // expected.
            g.kd[87] = true; H.Run(g, 1.6f); g.kd[87] = false; H.Run(g, 0.05f);
            H.Press(g, 69); H.Press(g, 69);
            Assert.StartsWith("Banky BRED", g.ShopTitleDbg());
            int cash = g.money;
            H.Press(g, 13);                          // Deposer tout
            Assert.Equal(0, g.money); Assert.Equal(cash, g.bankMoney);
            // The second row deposits 10 000 with no cash on hand, so the balance stays put and
            // the last message must mention the amount.
            H.Press(g, 40); H.Press(g, 13);          // Deposer 10 000 Ar, sans argent sur soi
            Assert.Equal(cash, g.bankMoney);
            Assert.Contains("10 000", g.TestLastMsg());
        }
    }
}
namespace GasyCity.Tests
{
    [Collection("net")]
    public class PlayTests2
    {
        [Fact]
        public void TradeBuysInOneTownAndSellsInAnother()
        {
            var g = H.Play();
            g.money = 500000;
            g.TestShowTrade(1);
            // Get returns the game's own array, so cargo[good] later shows the sale as long as the
            // game keeps the same array.
            int[] cargo = H.Get<int[]>(g, "cargo");
            H.Pick(g, "Acheter 1 ");
            int good = Array.FindIndex(cargo, c => c > 0);
            Assert.True(good >= 0);
            int paid = 500000 - g.money;
            Assert.True(paid > 0);
            g.TestShowTrade(6);
            int m = g.money;
            // Pick matches with StartsWith, so the row's leading spaces must be given exactly.
            H.Pick(g, "   Vendre 1 ");
            Assert.Equal(0, cargo[good]);
            Assert.True(g.money > m);
        }

        [Fact]
        public void ZebuRaceTakesTheStakeAndPaysTheWinnerOnly()
        {
            var g = H.Play();
            g.OpenMini(1);
            g.money = 0; H.Press(g, 69);
            Assert.Equal(0, g.money);                       // pas assez d'argent : rien ne part
            g.money = 1000000;
            int paid = 0;
            // Races repeat, up to twenty, until one pays out; each takes the stake on E, then 20 s
            // of play must reach mgPhase 2.
            for (int n = 0; n < 20 && paid == 0; n++)                // jusqu'a ce que ton zebu gagne
            {
                int m = g.money; H.Press(g, 69);
                int bet = m - g.money;
                Assert.True(bet > 0);
                H.Run(g, 20f);
                Assert.Equal(2, H.Get<int>(g, "mgPhase"));
                int sel = H.Get<int>(g, "mgSel"), won = g.money - (m - bet);
                // won is the change since the stake was taken; a win pays bet * ZOdds[sel]
                // truncated to int, so a 1000 stake at odds 2.5 returns 2500, and a loss returns
                // 0.
                Assert.Equal(H.Get<int>(g, "zWinner") == sel ? (int)(bet * H.Get<float[]>(g, "ZOdds")[sel]) : 0, won);
                paid += won;
                H.Press(g, 69);                                      // rejouer
            }
            Assert.True(paid > 0);
        }

        [Fact]
        public void StoryChapterOnePaysWhenItsObjectivesAreMet()
        {
            var g = H.Play();
            Assert.Equal(0, H.Get<int>(g, "qChap"));
            g.AddItem(0, 1);
            H.Press(g, 73); H.Press(g, 69); H.Press(g, 73);   // sac, manger la mangue
            g.money = 10000;
            H.Run(g, 1.5f);
            Assert.Equal(1, H.Get<int>(g, "qChap"));
            // Meeting chapter 0's objectives moves qChap to 1 and adds exactly DELIVERY_PAY to the
            // money set just before.
            Assert.Equal(10000 + H.Get<int>(g, "DELIVERY_PAY"), g.money);
        }

        [Fact]
        public void ScreensOpenWithTheirKeys()
        {
            var g = H.Play();
            H.Press(g, 77); Assert.True(g.bigMap);
            H.Press(g, 77); Assert.False(g.bigMap);
            H.Press(g, 73); Assert.True(g.invOpen);
            H.Press(g, 73); Assert.False(g.invOpen);
            H.Press(g, 114); Assert.True(g.dbgOn);
        }
    }
}
namespace GasyCity.Tests
{
    [Collection("net")]
    public class PlayTests3
    {
        [Fact]
        public void TaxiMissionPicksUpAndPaysAtTheDestination()
        {
            var g = H.Play();
            Car taxi = H.ParkBeside(g, 0); H.Press(g, 70);
            Assert.Same(taxi, g.pcar);
            H.Press(g, 69);
            Assert.Equal(1, H.Get<int>(g, "mState"));
            // Legs run with leg 2 then 0: each places the taxi still on the current target read
            // from mX and mY, which are read afresh so the second pass uses the target set after
            // the first, and expects mState to equal leg after 0.1 s.
            for (int leg = 2; leg >= 0; leg -= 2)
            {
                g.pcar.x = H.Get<float>(g, "mX"); g.pcar.y = H.Get<float>(g, "mY"); g.pcar.spd = 0;
                int m = g.money, reward = H.Get<int>(g, "mReward");
                H.Run(g, 0.1f);
                Assert.Equal(leg, H.Get<int>(g, "mState"));
                // mReward is read before the final step, and only the last leg must add exactly
                // that amount.
                if (leg == 0) Assert.Equal(m + reward, g.money);
            }
        }

        [Fact]
        public void DevWeatherBringsAStormThenSun()
        {
            var g = H.Play();
            g.OpenDev(); H.Pick(g, "Meteo"); H.Pick(g, "Orage"); H.Press(g, 27);
            float r0 = H.Get<float>(g, "rain");
            H.Run(g, 2f);
            Assert.True(H.Get<float>(g, "rain") > r0);             // l'orage monte
            Assert.True(H.Get<float>(g, "wet") > 0f);              // le sol se detrempe
            // time is moved 30 past rainEnd * 60, and six more seconds of play must bring rain
            // below 0.25.
            g.time = H.Get<float>(g, "rainEnd") * 60f + 30f;      // l'averse est passee
            H.Run(g, 6f);
            Assert.True(H.Get<float>(g, "rain") < 0.25f);
        }

        [Fact]
        public void LanCashGiftReachesTheOtherPlayerOnce()
        {
            Game.TestMode = true;
            Game a = new Game(), b = new Game();
            foreach (var x in new[] { a, b }) { x.splashT = 0f; x.hit[13] = true; H.Run(x, 0.1f); }
            a.netName = "Hote"; b.netName = "Invite";
            // Both games are stepped in turn with a 4 ms sleep, so messages between host and guest
            // have time to pass within one process.
            Action<int> sync = n => { for (int i = 0; i < n; i++) { a.Update(1f / 60f); b.Update(1f / 60f); System.Threading.Thread.Sleep(4); } };
            a.hostCode = ""; a.NetHostStart(); b.NetScan(); sync(40);
            b.NetJoin(a.NetId, ""); sync(40);
            Assert.True(b.netOn);
            // The guest is placed 30 px beside the host before the gift is sent.
            b.px = a.px + 30; b.py = a.py; sync(40);
            int ma = a.money, mb = b.money;
            b.OpenVola(); H.Pick(b, "   -> Hote"); H.Pick(b, "   1 000 Ar");
            H.Pick(b, ">> ");
            // A confirm row is picked only when the menu shows one.
            if (b.TestShopLines().Contains(">> CONFIRMER")) H.Pick(b, ">> CONFIRMER");
            sync(60);
            Assert.Equal(ma + 1000, a.money);
            // The host gains exactly 1000, while the guest must lose at least 1000, allowing for
            // any further deduction.
            Assert.True(b.money <= mb - 1000);
            a.NetStop(); b.NetStop();
        }
    }
}
