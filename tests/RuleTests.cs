/*
 * Checks the game's core rules against a live Game built by H.Play: money charges, office wages
 * and the premium, bag limits, the wanted level after a car theft, the ferry round trip, and road
 * links between towns. Game methods are reached by name through reflection. The "net" collection
 * keeps these tests from running in parallel with other test classes in the same collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace GasyCity.Tests
{
    /// <summary>The rules the jobs rest on: money, wages, the bag, the police, the ferry and the island.</summary>
    [Collection("net")]
    public class RuleTests
    {
        static object Call(Game g, string name, params object[] a)
        {
            // Public and non-public instance methods are both found; Invoke returns a boxed
            // result, so callers cast it.
            return typeof(Game).GetMethod(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).Invoke(g, a);
        }

        [Fact]
        public void MoneyRefusesAChargeThePlayerCannotPay()
        {
            var g = H.Play();
            g.money = 100;
            // A charge of 200 against 100 is refused and leaves the balance alone, while a charge
            // equal to the balance succeeds and ends at exactly 0.
            Assert.False((bool)Call(g, "Money", -200));
            Assert.Equal(100, g.money);
            Assert.True((bool)Call(g, "Money", -100));
            Assert.Equal(0, g.money);
        }

        [Fact]
        public void OfficeSumsPayTheWageAndPremiumRaisesIt()
        {
            var g = H.Play();
            Assert.True(g.TestEnter(10)); g.TestRoom(0);
            g.TestWork(); int m = g.money;
            H.Press(g, 13);
            // The expected credit is Pay(500) itself, so this holds with or without the premium.
            Assert.Equal(m + g.Pay(500), g.money);
            foreach (int k in new[] { 57, 57, 57, 57, 57 }) H.Press(g, k);   // 99999 : faux
            m = g.money; H.Press(g, 13);
            Assert.Equal(m, g.money);
            Assert.Equal(500, g.Pay(500));
            g.premium = true;
            Assert.True(g.Pay(500) > 500);
        }

        [Fact]
        public void BagTakesSixteenKindsAndTwentyOfEach()
        {
            var g = H.Play();
            // Clearing the bag first keeps starting items from counting toward the sixteen kinds.
            Array.Clear(g.inv, 0, g.inv.Length);
            for (int i = 0; i < 16; i++) Assert.True(g.AddItem(i, 1));
            Assert.False(g.AddItem(17, 1));
            // 1 already held plus 19 reaches the cap of 20, so the next single item is refused.
            Assert.True(g.AddItem(0, 19));
            Assert.False(g.AddItem(0, 1));
            Assert.Equal(20, g.inv[0]);
        }

        [Fact]
        public void StealingADrivenCarBringsThePolice()
        {
            var g = H.Play();
            Car c = H.ParkBeside(g, 1);
            c.driver = 1;
            Assert.Equal(0, g.wanted);
            H.Press(g, 70);
            Assert.Same(c, g.pcar);
            Assert.Equal(1, g.wanted);
        }

        [Fact]
        public void FerryCrossesFromAnkifyToNosyBeAndBack()
        {
            var g = H.Play(); g.money = 20000;
            System.Drawing.Point ankify = g.w.docks[0];
            // Tile coordinates times 16 plus 8 put the player at the centre of the dock's 16-pixel
            // tile.
            g.TestGoto(ankify.X * 16 + 8, ankify.Y * 16 + 8);
            g.OpenFerry(); H.Pick(g, "Traversee vers Nosy Be");
            Assert.True(U.Dist(g.px / 16f, g.py / 16f, World.NosyBe.X, World.NosyBe.Y) < 20);
            g.OpenFerry(); H.Pick(g, "Retour vers Ankify");
            Assert.True(U.Dist(g.px / 16f, g.py / 16f, ankify.X, ankify.Y) < 3);
        }

        [Fact]
        public void EveryTownIsJoinedToTanaByRoad()
        {
            var w = new World(); w.Gen();
            // Picks the road node closest by Manhattan distance; node positions are in pixels, so
            // town tiles are scaled by 16 before lookup.
            Func<float, float, int> nearest = (x, y) => Enumerable.Range(0, w.nodes.Count).OrderBy(i => Math.Abs(w.nodes[i].X - x) + Math.Abs(w.nodes[i].Y - y)).First();
            var seen = new HashSet<int> { nearest(w.start.X, w.start.Y) };
            var todo = new Queue<int>(seen);
            while (todo.Count > 0) foreach (int n in w.nodes[todo.Dequeue()].nb) if (seen.Add(n)) todo.Enqueue(n);
            foreach (var t in w.towns)
            {
                int cx = t.r.X + t.r.Width / 2, cy = t.r.Y + t.r.Height / 2;
                Assert.Contains(nearest(cx * 16, cy * 16), seen);
            }
        }
    }
}
