// The start, standing in for the game and its mod loader, which can't be had: it starts the plug-ins of a
// folder through the loader stand-in, builds the HUD and the local player, then runs frames and the
// player's actions from commands read one a line (see the README).
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using GameNetcodeStuff;
using LethalConfig;
using UnityEngine;

namespace Game
{
    public class Session
    {
        private static readonly MethodInfo update = typeof(HUDManager).GetMethod("Update", BindingFlags.Instance | BindingFlags.NonPublic);
        private static int frames;

        public readonly HUDManager Hud = new GameObject("Systems").AddComponent<HUDManager>();
        public readonly PlayerControllerB Player = new PlayerControllerB { health = 100, ItemSlots = new GrabbableObject[4] };

        public Session() => GameNetworkManager.Instance = new GameNetworkManager { localPlayerController = Player };

        public static void Main(string[] args)
        {
            Chainloader.Start(args.Length > 0 ? args[0] : AppContext.BaseDirectory);
            var session = new Session();
            string line;
            while ((line = Console.ReadLine()) != null) session.Do(line);
        }

        public void Do(string line)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            try
            {
                switch (words.Length > 0 ? words[0] : "")
                {
                    case "":
                        break;
                    case "wait":
                        for (int n = (int)Math.Round(Number(words[1]) * 50); n > 0; n--)
                        {
                            // the held item is the item in the current slot, as in the game
                            Player.currentlyHeldObjectServer = Player.ItemSlots[Player.currentItemSlot];
                            // Every frame here lasts exactly 0.02 s, so wait 1 runs 50 frames; in
                            // Unity the engine calls Update itself and deltaTime varies with the
                            // frame rate.
                            Time.deltaTime = 0.02f;
                            Time.time = ++frames * 0.02f;
                            update.Invoke(Hud, null);
                        }
                        break;
                    case "player":
                        var field = typeof(PlayerControllerB).GetField(words[1]) ?? throw new FormatException("no such player field");
                        field.SetValue(Player, Convert.ChangeType(words[2], field.FieldType, CultureInfo.InvariantCulture));
                        break;
                    case "item":
                        Player.ItemSlots[int.Parse(words[1])] = (words.Length > 2 ? words[2] : "") switch
                        {
                            "" => new GrabbableObject { itemProperties = new Item() },
                            "battery" => new GrabbableObject { itemProperties = new Item { requiresBattery = true }, insertedBattery = new Battery { charge = 1f } },
                            "none" => null,
                            _ => throw new FormatException("item SLOT [battery|none]")
                        };
                        break;
                    case "charge":
                        Held().insertedBattery.charge = Number(words[1]);
                        break;
                    case "use":
                        Held().isBeingUsed = words[1] == "on";
                        break;
                    case "tip":
                        Hud.controlTipLines[int.Parse(words[1])].text = string.Join(" ", words.Skip(2));
                        break;
                    case "menu":
                        Menu(words);
                        break;
                    case "screen":
                        Screen.width = int.Parse(words[1]);
                        Screen.height = int.Parse(words[2]);
                        break;
                    case "show":
                        foreach (var part in Hud.HUDContainer.GetComponentsInChildren<CanvasRenderer>(true))
                        {
                            var p = part.transform.position;
                            Console.WriteLine(FormattableString.Invariant(
                                $"{part.name,-18} alpha {Alpha(part):0.00}  at {p.x:0.#},{p.y:0.#}  scale {part.transform.lossyScale.x:0.###}"));
                        }
                        break;
                    default:
                        throw new FormatException("unknown command");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"cannot read '{line}': {(e as TargetInvocationException)?.InnerException.Message ?? e.Message}");
            }
        }

        // its own alpha times those of the CanvasGroups on it and above it
        public static float Alpha(CanvasRenderer part)
        {
            float alpha = part.GetAlpha();
            for (var t = part.transform; t != null; t = t.parent)
                alpha *= t.gameObject.GetComponent<CanvasGroup>()?.alpha ?? 1f;
            return alpha;
        }

        private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

        private GrabbableObject Held() => Player.ItemSlots[Player.currentItemSlot] ?? throw new InvalidOperationException("no item in the current slot");

        private static void Menu(string[] words)
        {
            if (!Chainloader.PluginInfos.ContainsKey("ainavt.lc.lethalconfig"))
            {
                Console.WriteLine("LethalConfig is not installed");
                return;
            }
            if (words.Length > 1)
            {
                var item = LethalConfigManager.Items.FirstOrDefault(i => i.Entry.Definition.Key == words[1])
                           ?? throw new FormatException("no such menu item");
                item.Set(words[2]);
                Console.WriteLine($"{words[1]} = {item.Entry.GetSerializedValue()}");
                return;
            }
            Console.WriteLine(LethalConfigManager.ModDescription);
            foreach (var item in LethalConfigManager.Items)
                Console.WriteLine($"  [{item.Entry.Definition.Section}] {item.Entry.Definition.Key} ({item.Control}) = {item.Entry.GetSerializedValue()}");
        }
    }
}
