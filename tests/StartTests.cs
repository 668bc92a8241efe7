/*
 * Checks plugin startup through the HudTest base. Config entries exposed as public static fields
 * of Plugin must match LethalConfig's registered items and appear in the config file. Each game
 * session logs one bind summary. A detached HUD part or a throwing tip yields warnings and a
 * single error. A separate game process without LethalConfig still binds the HUD.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx.Configuration;
using LethalConfig;
using Xunit;

namespace LethalUI.Tests
{
    public class StartTests : HudTest
    {
        private class BrokenTip : TipText
        {
            /// <summary>
            /// Reading this property always throws, giving a tip line that fails during a frame.
            /// </summary>
            public new string text => throw new InvalidOperationException("broken");
        }

        [Fact]
        public void LoaderStartsThePluginAndTheFirstFrameBindsEachHud()
        {
            // Assert.Equal compares these values as ordered sequences, so the field order must
            // match the order LethalConfig lists its items.
            var entries = typeof(Plugin).GetFields().Select(f => f.GetValue(null)).OfType<ConfigEntryBase>().ToList();
            Assert.Equal(entries, LethalConfigManager.Items.Select(i => i.Entry));
            var file = File.ReadAllText(ConfigPath);
            Assert.All(entries, e => Assert.Contains($"{e.Definition.Key} = ", file));
            Assert.Contains("LethalConfig menu registered.", StartLog);

            Run("wait 0.02");
            // A second session runs its own frames, so the bind summary should match exactly
            // twice, once per session.
            new Game.Session().Do("wait 0.02");
            Assert.Equal(2, Regex.Matches(Log.ToString(),
                @"LethalUI bound: Hotbar 4, Utility 2, Health 3, Stamina 1, Battery 2, Tooltips 4 \| 8 scale units").Count);
        }

        [Fact]
        public void MissingPartIsOnlyWarnedAndAFrameErrorIsLoggedOnce()
        {
            Part("WeightUI").parent = null;
            Game.Hud.controlTipLines[0] = Part("Tip0").gameObject.AddComponent<BrokenTip>();
            Run("wait 1");
            var log = Log.ToString();
            Assert.Contains("HUD part 'WeightUI' not found under 'TopLeftCorner'", log);
            // With WeightUI detached, the Utility count drops from the usual 2 to 1.
            Assert.Contains("Utility 1,", log);
            // One match after a full second of frames means the error is reported only once.
            Assert.Single(Regex.Matches(log, @"LethalUI error \(shown once\)"));
        }

        [Fact]
        public void WithoutLethalConfigTheMenuIsNotRegistered()
        {
            // The folder holds only LethalUI.dll, so the game launched with it has no LethalConfig
            // to load.
            var folder = Directory.CreateTempSubdirectory().FullName;
            File.Copy(Path.Combine(AppContext.BaseDirectory, "LethalUI.dll"), Path.Combine(folder, "LethalUI.dll"));
            var start = new ProcessStartInfo("dotnet", $"Game.dll {folder}")
                { WorkingDirectory = AppContext.BaseDirectory, RedirectStandardInput = true, RedirectStandardOutput = true };
            using var game = Process.Start(start);
            game.StandardInput.Write("menu\nwait 0.1\n");
            // Closing input ends the command stream, which lets the process exit and ReadToEnd
            // return.
            game.StandardInput.Close();
            var output = game.StandardOutput.ReadToEnd();
            game.WaitForExit();
            Assert.Contains("LethalConfig is not installed", output);
            Assert.Contains("LethalUI bound:", output);
            Assert.DoesNotContain("menu registered", output);
        }
    }
}
