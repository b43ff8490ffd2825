using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace GasyCity.Tests
{
    /// <summary>
    /// Runs the program the way its users do: a headless mode as its own process, or a Game stepped
    /// frame by frame with keys set in hit/kd, as Program.cs's Run does.
    /// </summary>
    static class H
    {
        public static string Exe { get { return typeof(Game).Assembly.Location; } }

        public static string NewDir(string name)
        {
            string d = Path.Combine(Path.GetTempPath(), "gasytest_" + name + "_" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(d); return d;
        }

        /// <summary>Runs `GasyCity.exe --mode PREFIX` and returns PREFIX; fails on CRASH.txt.</summary>
        public static string Mode(string mode, string extraDir = null)
        {
            string pre = NewDir(mode) + "/";
            var psi = new ProcessStartInfo("mono", "\"" + Exe + "\" --" + mode + " " + pre) { UseShellExecute = false, WorkingDirectory = extraDir ?? Path.GetDirectoryName(Exe) };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var p = Process.Start(psi)) Assert.True(p.WaitForExit(20 * 60 * 1000), mode + " did not finish");
            Assert.False(File.Exists(pre + "CRASH.txt"), File.Exists(pre + "CRASH.txt") ? File.ReadAllText(pre + "CRASH.txt") : "");
            return pre;
        }

        /// <summary>A game in test mode with its saves in a folder of its own, past the splash and into play.</summary>
        public static Game Play()
        {
            Game.TestMode = true; Game.SaveRootOverride = NewDir("save");
            var g = new Game(); g.splashT = 0f; g.hit[13] = true; Run(g, 0.2f);
            return g;
        }

        /// <summary>Reads or sets a private member of Game, for state the game keeps to itself.</summary>
        public static T Get<T>(object o, string name)
        {
            var f = o.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
            return (T)f.GetValue(f.IsStatic ? null : o);
        }
        public static void Set(object o, string name, object v)
        {
            var f = o.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
            f.SetValue(f.IsStatic ? null : o, v);
        }

        /// <summary>Selects the open menu's first row starting with text and confirms it with E.</summary>
        public static void Pick(Game g, string text)
        {
            string[] rows = g.TestShopLines().Split(new[] { " | " }, StringSplitOptions.None).Skip(1).ToArray();
            int i = Array.FindIndex(rows, r => r.StartsWith(text));
            Assert.True(i >= 0, text + " not in " + g.TestShopLines());
            Set(g, "shopSel", i); Press(g, 69);
        }

        /// <summary>Parks a vehicle of the type 20 px right of the player, with no other car within reach.</summary>
        public static Car ParkBeside(Game g, int type)
        {
            g.TestCargoNear(type, 20f);
            Car car = g.cars[g.cars.Count - 1];
            g.cars.RemoveAll(c => c != car && Math.Abs(c.x - g.px) + Math.Abs(c.y - g.py) < 200);
            return car;
        }

        public static void Run(Game g, float sec) { for (int i = 0; i < sec * 60f; i++) g.Update(1f / 60f); }
        public static void Press(Game g, int key) { g.hit[key] = true; Run(g, 0.02f); }
        public static void Hold(Game g, int key, float sec) { g.kd[key] = true; Run(g, sec); g.kd[key] = false; Run(g, 0.02f); }
    }
}
