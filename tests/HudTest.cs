using System;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using Game;
using LethalConfig;
using UnityEngine;
using Xunit;

// the patch, Time and the settings are shared by all tests
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LethalUI.Tests
{
    // The loader starts the plug-ins of the tests' folder once, as the game's loader does; each test then plays
    // a new HUD and player through the start's session and puts the settings back afterwards.
    public abstract class HudTest : IDisposable
    {
        private static readonly TextWriter console = Console.Out;
        protected static readonly string ConfigPath = Path.Combine(AppContext.BaseDirectory, "BepInEx", "config", "LethalUI.cfg");
        protected static readonly string StartLog;

        protected readonly StringWriter Log = new StringWriter();
        protected readonly Session Game;
        private readonly object[] settings;

        static HudTest()
        {
            // a value saved at an earlier start
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            File.WriteAllText(ConfigPath, "[Tooltips]\nTooltipsShowSeconds = 4\n");
            var log = new StringWriter();
            Console.SetOut(log);
            Chainloader.Start(AppContext.BaseDirectory);
            StartLog = log.ToString();
        }

        protected HudTest()
        {
            Console.SetOut(Log);
            Game = new Session();
            settings = LethalConfigManager.Items.Select(i => i.Entry.BoxedValue).ToArray();
        }

        public void Dispose()
        {
            for (int i = 0; i < settings.Length; i++) LethalConfigManager.Items[i].Entry.BoxedValue = settings[i];
            Screen.width = 1920;
            Screen.height = 1080;
            Console.SetOut(console);
        }

        protected void Run(params string[] commands)
        {
            foreach (var command in commands) Game.Do(command);
        }

        protected Transform Part(string name)
            => Game.Hud.HUDContainer.GetComponentsInChildren<CanvasRenderer>(true).First(r => r.name == name).transform;

        protected float Alpha(params string[] names)
        {
            var alphas = names.Select(n => Session.Alpha(Part(n).gameObject.GetComponent<CanvasRenderer>())).Distinct().ToList();
            Assert.Single(alphas);
            return alphas[0];
        }

        protected (float X, float Y, float Scale) At(string name)
        {
            var t = Part(name);
            return (MathF.Round(t.position.x, 1), MathF.Round(t.position.y, 1), MathF.Round(t.lossyScale.x, 3));
        }
    }
}
