/*
 * Plays online and gift-code scenarios against the GasyStubs.exe process on localhost. xUnit
 * builds the class once per test, so each test gets a new stubs process and freshly written
 * serveur.txt and cadeaux.txt in the base directory, and Dispose kills the process and deletes
 * both files. Wait drives a Game in real time so replies from the network can arrive between
 * frames.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace GasyCity.Tests
{
    /// <summary>
    /// Online play and gift codes against the stand-ins of stubs/ (GasyStubs.exe), which the game
    /// finds through serveur.txt and cadeaux.txt beside the executable.
    /// </summary>
    [Collection("net")]
    public class OnlineTests : IDisposable
    {
        readonly Process stubs;
        readonly string dir = AppDomain.CurrentDomain.BaseDirectory;

        public OnlineTests()
        {
            File.WriteAllText(Path.Combine(dir, "serveur.txt"), "127.0.0.1");
            File.WriteAllText(Path.Combine(dir, "cadeaux.txt"), "http://127.0.0.1:47802");
            stubs = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "GasyStubs.exe") + "\"") { UseShellExecute = false });
            // A fixed 1.5 s pause gives the stubs process time to start listening; nothing checks
            // that it is ready.
            Thread.Sleep(1500);
        }

        public void Dispose()
        {
            // Kill throws when the process has already exited; swallowing that still lets the two
            // files be deleted.
            try { stubs.Kill(); } catch { }
            File.Delete(Path.Combine(dir, "serveur.txt")); File.Delete(Path.Combine(dir, "cadeaux.txt"));
        }

        static void Wait(Game g, Func<bool> done, float sec)
        {
            // At most sec*100 frames with a 10 ms sleep each, so 15 s allows 1500 frames, though
            // each frame advances the game only 1/60 s.
            for (int i = 0; i < sec * 100 && !done(); i++) { g.Update(1f / 60f); Thread.Sleep(10); }
        }

        [Fact]
        public void PublicWorldKeepsTheProfileOnTheServer()
        {
            var g = H.Play(); string save = Game.SaveRootOverride;
            g.netName = "Testeur-Profil";
            g.JoinWorld();
            bool welcome = false;
            // The |= keeps welcome true once the message was seen, even if it later leaves msgs,
            // while profState must still reach 2.
            Wait(g, () => (welcome |= H.Get<System.Collections.Generic.List<Msg>>(g, "msgs").Exists(m => m.text.StartsWith("Bienvenue dans le monde public"))) && H.Get<int>(g, "profState") == 2, 15f);
            Assert.True(g.InWorld && welcome);
            g.money = 7777;
            // ProfileUpload is private, so it is called through reflection with true.
            typeof(Game).GetMethod("ProfileUpload", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(g, new object[] { true });
            // A condition that is never met makes Wait run its full second, giving the upload time
            // to go out.
            Wait(g, () => false, 1f);
            g.NetStop();

            // The second game reuses the first game's save folder and joins under the same name,
            // then must end up with the 7777 set before the upload.
            Game.SaveRootOverride = save;
            var g2 = new Game(); g2.splashT = 0f; g2.hit[13] = true; H.Run(g2, 0.2f);
            g2.netName = "Testeur-Profil";
            g2.JoinWorld();
            Wait(g2, () => g2.money == 7777, 15f);
            Assert.Equal(7777, g2.money);
            g2.NetStop();
        }

        [Fact]
        public void PublicWorldWithoutARelayKeepsTheReasonShown()
        {
            var g = H.Play();
            // An empty serveur.txt is left for Dispose to delete.
            File.WriteAllText(Path.Combine(dir, "serveur.txt"), "");
            g.JoinWorld();
            H.Run(g, 1f);
            Assert.Equal("Serveur en ligne pas encore configure.", H.Get<string>(g, "joinMsg"));
        }

        [Fact]
        public void GiftCodeScreenShowsTheStoreRefusal()
        {
            var g = H.Play();
            g.paused = true; g.OpenRedeem();
            Game.HasKeyChars = true;                 // the window delivers typed characters
            try { foreach (char ch in "GASYABCD1234") H.Press(g, ch); H.Press(g, 13); }
            finally { Game.HasKeyChars = false; }
            Assert.Equal("GASYABCD1234", g.redeemText);
            Wait(g, () => !g.TestRedeemBusy(), 10f);
            // One more frame is run after the request finishes before redeemMsg is read.
            g.Update(1f / 60f);
            Assert.StartsWith("Code inconnu", g.redeemMsg);
            Assert.False(g.premium);
        }
    }
}
