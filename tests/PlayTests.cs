using System;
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
            Game.TestMode = true;
            using (var f = new GameForm())
            {
                f.Show();
                for (int i = 0; i < 30; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(10); }
                Assert.True(f.Visible);
            }
            var g = new Game();
            Assert.True(g.splashT > 0);
            H.Run(g, 4f);
            Assert.True(g.title);
            Assert.Equal("Jouer", g.TestMenuItems()[0]);
            H.Press(g, 13);
            Assert.True(g.started && !g.title);
        }

        [Fact]
        public void PauseMenuSavesSlotTwoAndLoadsItBack()
        {
            var g = H.Play();
            g.money = 4321;
            H.Press(g, 27); Assert.True(g.paused);
            H.Press(g, 40); H.Press(g, 13);          // Sauvegarder
            Assert.Equal(2, g.menuPage);
            H.Press(g, 40); H.Press(g, 13);          // emplacement 2
            H.Press(g, 27); H.Press(g, 27);
            Assert.False(g.paused);
            g.money = 1;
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
            g.TestCargoNear(1, 20f);
            H.Press(g, 70);
            Assert.NotNull(g.pcar);
            float cx = g.pcar.x, cy = g.pcar.y;
            H.Hold(g, 38, 1f);
            Assert.True(Math.Abs(g.pcar.x - cx) + Math.Abs(g.pcar.y - cy) > 20);
        }

        [Fact]
        public void BankTakesADepositAndRefusesAnOverdraw()
        {
            var g = H.Play();
            Assert.True(g.TestEnter(4)); H.Run(g, 0.1f);
            g.kd[87] = true; H.Run(g, 1.6f); g.kd[87] = false; H.Run(g, 0.05f);
            H.Press(g, 69); H.Press(g, 69);
            Assert.StartsWith("Banky BRED", g.ShopTitleDbg());
            int cash = g.money;
            H.Press(g, 13);                          // Deposer tout
            Assert.Equal(0, g.money); Assert.Equal(cash, g.bankMoney);
            H.Press(g, 40); H.Press(g, 13);          // Deposer 10 000 Ar, sans argent sur soi
            Assert.Equal(cash, g.bankMoney);
            Assert.Contains("10 000", g.TestLastMsg());
        }
    }
}
