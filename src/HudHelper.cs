using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;

namespace LethalUI
{
    // A set of HUD parts that appear together and has to disappear together.
    // Fading is done by our own CanvasGroup added to the root of the part - the game
    // never touches its alpha, so the two never fight over the same group
    internal class HudGroup
    {
        public readonly string Name;
        // one CanvasGroup per top-level part (filter, batteries, slot icons...)
        public readonly List<CanvasGroup> CanvasGroups = new List<CanvasGroup>();
        // parts that already have the game's own CanvasGroup (SelfRed): we never
        // touch that one - the game fades it itself - so we also fade its renderers
        public readonly List<CanvasRenderer> Renderers = new List<CanvasRenderer>();
        public readonly List<GameObject> Objects = new List<GameObject>();

        /// <summary>
        /// Starting far in the past keeps a fresh group inactive: at Time.time 0 the gap is 999
        /// seconds, far above any show time the sliders allow (15).
        /// </summary>
        public float LastActive = -999f;
        /// <summary>
        /// Starts fully visible, so a new group fades out from the stock look instead of popping
        /// away.
        /// </summary>
        public float Alpha = 1f;
        // what we last set the group to - ONE source of truth. We never read the renderer
        // back: the game toggles some HUD parts after us within the same frame
        // (e.g. tooltips pop the frame AFTER they get their text), and anything we set earlier
        // that frame would make us skip the change.
        private float appliedAlpha = -1f;

        public HudGroup(string name) => Name = name;

        public void Touch() => LastActive = Time.time;

        /// <summary>
        /// Inclusive, and Time.time stays fixed within a frame, so a show time of 0 still shows the
        /// part in the frame it was touched.
        /// </summary>
        public bool IsActive(float showSeconds) => Time.time - LastActive <= showSeconds;

        public void Add(Transform t)
        {
            if (t != null) Add(t.gameObject);
        }

        public void Add(GameObject go)
        {
            if (go == null) return;
            // A part inside a root already in this group is faded by that root's CanvasGroup.
            // Adding it again would fade it twice, because nested CanvasGroup alphas multiply.
            if (Objects.Any(o => o != null && go.transform.IsChildOf(o.transform)))
            {
                // already part of a frame that got added on its own - fine
                return;
            }
            Objects.Add(go);
            if (go.GetComponent<CanvasGroup>() != null)
            {
                // The renderer list is taken once, here, with inactive children included, so parts
                // hidden at bind time still fade when they show up.
                Renderers.AddRange(go.GetComponentsInChildren<CanvasRenderer>(includeInactive: true));
                Plugin.logger.LogDebug($"{Name}: '{go.name}' has the game's own CanvasGroup, fading its renderers instead");
            }
            else
            {
                CanvasGroups.Add(go.AddComponent<CanvasGroup>());
            }
        }

        public void AddChildrenOf(Transform container)
        {
            if (container == null) return;
            foreach (Transform child in container) Add(child);
        }

        // target alpha for this frame: 1 while active, a floor while hidden, eased over FadeDuration
        public void Apply(Enums.HudMode mode, float showSeconds, float floor = 0f)
        {
            float target;
            switch (mode)
            {
                case Enums.HudMode.AlwaysVisible: target = 1f; break;
                case Enums.HudMode.Hidden: target = 0f; break;
                default:
                    target = IsActive(showSeconds)
                        ? 1f
                        : Mathf.Max(Mathf.Clamp01(Plugin.HiddenAlpha.Value), Mathf.Clamp01(floor));
                    break;
            }

            // Step per frame as a share of the full 0..1 range. With FadeDuration 0.5 and
            // deltaTime 0.02 the step is 0.04, so a full fade takes 0.5 s. A duration of 0 or less
            // jumps in one frame.
            float speed = Plugin.FadeDuration.Value <= 0f ? 999f : Time.deltaTime / Plugin.FadeDuration.Value;
            Alpha = Mathf.MoveTowards(Alpha, target, speed);

            // only write when the value changes. The value comes from ONE source (Alpha),
            // never read back from the renderer: the game toggles some HUD parts after us
            // within the same frame, and we must not be fooled by it.
            if (Alpha != appliedAlpha) SetAlpha(Alpha);
        }

        public void SetAlpha(float a)
        {
            // Recorded here rather than in Apply, so direct calls such as the hand-back also keep
            // Apply's change check in step.
            appliedAlpha = a;
            foreach (var g in CanvasGroups) if (g != null) g.alpha = a;
            foreach (var r in Renderers) if (r != null) r.SetAlpha(a);
        }
    }

    // HUDManager.Update runs every frame while playing: that is where it re-reads the
    // hotbar and the health, which makes it the simplest reliable "something changed" hook
    [HarmonyPatch(typeof(HUDManager), "Update")]
    internal static class HudHelper
    {
        /// <summary>
        /// A different HUDManager instance means every cached group, line and scale member points
        /// at the old HUD, so all are rebuilt in Bind.
        /// </summary>
        private static HUDManager boundTo;

        private static HudGroup hotbar, utility, health, stamina, battery, tooltips;
        private static HudGroup[] all = Array.Empty<HudGroup>();

        private static Component[] tipLines = Array.Empty<Component>();

        private static int lastSlot = -1;
        private static GrabbableObject[] lastItems = Array.Empty<GrabbableObject>();
        private static int lastHealth = -1;
        private static float lastCharge = -1f;
        private static string[] lastTipTexts = Array.Empty<string>();

        private static bool loggedError;
        /// <summary>
        /// The hand-back writes full alpha once, then leaves the HUD to the game for as long as the
        /// mod stays idle.
        /// </summary>
        private static bool handedBack;
        private static GrabbableObject lastHeld;
        private static bool haveTipTexts;

        // ---- HUD scale: every scaling UNIT is resized as one piece around its own anchor
        // point, so its parts keep their mutual positions.
        private static Canvas hudCanvas;

        private class ScaleMember
        {
            public RectTransform Rect;
            public Vector3 OriginalWorld;
            public Vector3 OriginalScale;
            public Vector2 OriginalScreen;
        }

        private class ScaleUnit
        {
            public string Name;
            // the screen point the unit is scaled around
            public Vector2 Anchor;
            // distance of the unit's own bounds from the anchor - the part that is added back
            // when the clearance grows or is taken away
            public Vector2 Gap;
            public readonly List<ScaleMember> Members = new List<ScaleMember>();
        }

        private static readonly List<(string Name, List<RectTransform> Members)> unitDefs =
            new List<(string, List<RectTransform>)>();
        private static readonly List<ScaleUnit> scaleUnits = new List<ScaleUnit>();
        private static bool unitsCaptured;
        private static float bindTime;
        private static float appliedScale = 1f;
        private static float appliedGap = 1f;
        private static Vector2 capturedScreenSize;

        [HarmonyPostfix]
        private static void Postfix(HUDManager __instance)
        {
            try
            {
                if (boundTo != __instance) Bind(__instance);

                // Runs before the enabled/player check, so turning the mod off or dying still
                // restores the stock scale (ApplyScale falls back to 1 when disabled).
                ApplyScale();

                var player = GameNetworkManager.Instance != null ? GameNetworkManager.Instance.localPlayerController : null;
                if (!Plugin.Enabled.Value || player == null || player.isPlayerDead)
                {
                    // hand the HUD back to the game: without this, the faded state would
                    // linger into the ship, the terminal and the menus
                    if (!handedBack)
                    {
                        // Alpha is reset too, so coming back fades down from full instead of
                        // jumping back to the old faded value.
                        foreach (var g in all) { g.Alpha = 1f; g.SetAlpha(1f); }
                        handedBack = true;
                    }
                    // Called every idle frame so the baselines stay current: items or health that
                    // changed meanwhile don't count as news on return. With no player, health goes
                    // back to -1 and the first read is skipped.
                    ResetState(player);
                    return;
                }
                handedBack = false;

                DetectHotbar(player);
                // the utility slot reacts to the SAME events as the hotbar
                // (a scroll, an item appearing or disappearing, putting one away)
                utility.LastActive = hotbar.LastActive;
                DetectHealth(player);
                DetectStamina(player);
                DetectBattery(player);
                DetectTooltips();

                hotbar.Apply(Plugin.HotbarMode.Value, Plugin.HotbarShowSeconds.Value);
                utility.Apply(Plugin.UtilityMode.Value, Plugin.HotbarShowSeconds.Value);
                stamina.Apply(Plugin.StaminaMode.Value, Plugin.StaminaShowSecondsAfterSprint.Value);

                // health and stamina live on the same card; the card follows the stronger of the two
                bool staminaShown = Plugin.StaminaMode.Value == Enums.HudMode.AlwaysVisible ||
                                    (Plugin.StaminaMode.Value == Enums.HudMode.Contextual &&
                                     stamina.IsActive(Plugin.StaminaShowSecondsAfterSprint.Value));
                health.Apply(Plugin.HealthMode.Value, Plugin.HealthShowSeconds.Value,
                    staminaShown ? Plugin.HealthAlphaWithStamina.Value : 0f);

                battery.Apply(Plugin.BatteryMode.Value, Plugin.BatteryShowSeconds.Value);
                tooltips.Apply(Plugin.TooltipsMode.Value, Plugin.TooltipsShowSeconds.Value);
            }
            catch (Exception e)
            {
                // logged once: this postfix runs every frame and must never spam the log
                if (!loggedError)
                {
                    Plugin.logger.LogError($"LethalUI error (shown once): {e}");
                    loggedError = true;
                }
            }
        }

        private static void DetectHotbar(PlayerControllerB p)
        {
            // After Bind or a reset without a player, lastSlot is -1 and the items are empty. The
            // first frame with a live player therefore counts as a change and shows the hotbar
            // once.
            bool changed = p.currentItemSlot != lastSlot;
            var items = p.ItemSlots ?? Array.Empty<GrabbableObject>();
            if (items.Length != lastItems.Length) changed = true;
            else
            {
                for (int i = 0; i < items.Length; i++)
                {
                    // Compared by reference: the same slot holding a different item counts as a
                    // change.
                    if (items[i] != lastItems[i]) { changed = true; break; }
                }
            }
            if (changed)
            {
                hotbar.Touch();
                lastSlot = p.currentItemSlot;
                // A copy, not the game's array. If the game refills that array in place, comparing
                // against it would never see a difference.
                lastItems = (GrabbableObject[])items.Clone();
            }
        }

        private static void DetectHealth(PlayerControllerB p)
        {
            // -1 marks "no reading yet", so the first value only sets the baseline.
            if (lastHealth >= 0)
            {
                if (p.health < lastHealth) health.Touch();
                else if (p.health > lastHealth && Plugin.HealthShowOnHeal.Value) health.Touch();
            }
            lastHealth = p.health;
            // Touched every frame while critical, so the card stays up for as long as the state
            // lasts.
            if (Plugin.HealthAlwaysWhenCritical.Value && p.criticallyInjured) health.Touch();
        }

        private static void DetectStamina(PlayerControllerB p)
        {
            // Touched every frame while sprinting, so the show time counts from the end of the
            // sprint.
            if (p.isSprinting) stamina.Touch();
            if (Plugin.StaminaShowWhileExhausted.Value && p.isExhausted) stamina.Touch();
        }

        private static void DetectBattery(PlayerControllerB p)
        {
            var held = p.currentlyHeldObjectServer;
            bool hasBattery = held != null && held.itemProperties != null &&
                              held.itemProperties.requiresBattery && held.insertedBattery != null;
            if (hasBattery)
            {
                // Switching to another battery item shows the charge at once.
                if (held != lastHeld) battery.Touch();
                // the flashlight flickers when the batteries are dying: being used shows it anyway
                if (held.isBeingUsed) battery.Touch();
                // Charge is only compared on the same item. The 0.0001 margin keeps float noise
                // from counting as a change.
                if (lastCharge >= 0f && held == lastHeld && Mathf.Abs(held.insertedBattery.charge - lastCharge) > 0.0001f)
                    battery.Touch();
                lastCharge = held.insertedBattery.charge;
            }
            else
            {
                // Cleared so the next battery item's first charge becomes a baseline, not a
                // change.
                lastCharge = -1f;
            }
            lastHeld = held;
        }

        private static void DetectTooltips()
        {
            // A changed line count invalidates the stored texts, so the next read is a new
            // baseline.
            if (lastTipTexts.Length != tipLines.Length)
            {
                lastTipTexts = new string[tipLines.Length];
                haveTipTexts = false;
            }
            bool changed = false;
            bool visibleText = false;
            for (int i = 0; i < tipLines.Length; i++)
            {
                string t = GetText(tipLines[i]);
                if (!string.IsNullOrWhiteSpace(t)) visibleText = true;
                // the very first read does not count as a change (boot does not flash the HUD)
                if (haveTipTexts && t != lastTipTexts[i]) changed = true;
                lastTipTexts[i] = t;
            }
            haveTipTexts = true;
            // A change that empties every line, such as tips being cleared, does not bring the
            // tooltips up.
            if (changed && visibleText) tooltips.Touch();
        }

        private static void ResetState(PlayerControllerB p)
        {
            lastSlot = p != null ? p.currentItemSlot : -1;
            lastItems = p != null && p.ItemSlots != null ? (GrabbableObject[])p.ItemSlots.Clone() : Array.Empty<GrabbableObject>();
            lastHealth = p != null ? p.health : -1;
            lastHeld = p != null ? p.currentlyHeldObjectServer : null;
            lastCharge = -1f;
            haveTipTexts = false;
        }

        private static void Bind(HUDManager hud)
        {
            boundTo = hud;
            hotbar = new HudGroup("Hotbar");
            utility = new HudGroup("Utility");
            health = new HudGroup("Health");
            stamina = new HudGroup("Stamina");
            battery = new HudGroup("Battery");
            tooltips = new HudGroup("Tooltips");
            all = new[] { hotbar, utility, health, stamina, battery, tooltips };
            // Cleared per HUD, so each new HUD instance can log its first error once.
            loggedError = false;
            handedBack = false;

            var container = GetObjects(hud, "HUDContainer").FirstOrDefault();
            var top = container != null ? container.transform : null;
            var tl = Find(top, "TopLeftCorner");
            var tr = Find(top, "TopRightCorner");
            var br = Find(top, "BottomRightCorner");
            var bottomMiddle = Find(top, "BottomMiddle");
            var inventory = Find(top, "Inventory");

            // one icon frame per inventory slot: exactly how the game fades the hotbar
            foreach (var icon in GetObjects(hud, "itemSlotIconFrames")) hotbar.Add(icon);

            // the health/stamina card: its parts belong together
            health.Add(Find(tl, "Self"));
            health.Add(Find(tl, "SelfRed"));        // the red vignette of low health
            health.Add(Find(tl, "RedGlowBodyParts"));
            // the cyan sprint bar: the game already fades it on its own (SelfStamina),
            // this just lets our group control HOW it fades
            stamina.Add(Find(tl, "SprintMeter"));
            battery.Add(Find(tl, "Batteries"));
            battery.Add(Find(tl, "BatteriesOff"));
            utility.Add(Find(tl, "UtilitySlot"));
            utility.Add(Find(tl, "WeightUI"));

            // the tooltips sit in the top right corner
            tooltips.AddChildrenOf(tr);

            var lines = GetField(hud, "controlTipLines") as Array;
            // Entries that are not Components, or are null, are dropped. Without the field the
            // list is empty and tooltips never get touched.
            tipLines = (lines?.OfType<Component>().Where(c => c != null).ToArray()) ?? Array.Empty<Component>();

            // Scaling units. Each is resized as ONE piece around a fixed point so its parts keep
            // their mutual positions.
            hudCanvas = container != null ? container.GetComponentInParent<Canvas>() : null;
            // A nested canvas has no render mode or camera of its own, so pixel size and camera
            // come from the root.
            if (hudCanvas != null) hudCanvas = hudCanvas.rootCanvas;
            unitDefs.Clear();
            // the player panel - filter, health, sprint, batteries, slot - without the clock,
            // the compass and the cinematic graphics
            AddUnitDef("Player panel", ChildrenExcept(tl, "Clock", "Compass", "CinematicGraphics"));
            AddUnitDef("Clock", Find(tl, "Clock"));
            AddUnitDef("Quota", Find(top, "ProfitQuota"));
            // the tooltips hug the top right corner
            AddUnitDef("Tooltips", tr);
            // the hotbar: the whole run of item icons is one unit
            AddUnitDef("Hotbar", inventory);
            AddUnitDef("Bottom right", br);
            // every part of the bottom middle is a unit of its own
            if (bottomMiddle != null)
            {
                foreach (Transform child in bottomMiddle) AddUnitDef(child.name, child);
            }

            // Everything glues to its nearest edge / corner, the horizontal and vertical gaps
            // independently.
            scaleUnits.Clear();
            unitsCaptured = false;
            bindTime = Time.time;
            appliedScale = 1f;
            appliedGap = 1f;
            // Baselines go back to "nothing seen", since the old ones belonged to the previous
            // HUD.
            ResetState(null);
            Plugin.logger.LogInfo(
                $"LethalUI bound: {string.Join(", ", all.Select(g => $"{g.Name} {g.Objects.Count}"))} | {unitDefs.Count} scale units");
        }

        private static Transform Find(Transform parent, string name)
        {
            if (parent == null) return null;
            var t = parent.Find(name);
            if (t == null) Plugin.logger.LogWarning($"HUD part '{name}' not found under '{parent.name}'");
            return t;
        }

        private static IEnumerable<Transform> ChildrenExcept(Transform parent, params string[] names)
        {
            if (parent == null) yield break;
            foreach (Transform child in parent)
                if (!names.Contains(child.name)) yield return child;
        }

        private static void AddUnitDef(string name, Transform single)
        {
            if (single != null) AddUnitDef(name, new[] { single });
        }

        private static void AddUnitDef(string name, IEnumerable<Transform> members)
        {
            // Plain Transforms carry no screen rectangle and are dropped. A unit left with no
            // members is never defined.
            var list = members.OfType<RectTransform>().Where(r => r != null).ToList();
            if (list.Count > 0) unitDefs.Add((name, list));
        }

        // ---------------- HUD scaling ----------------

        // the canvas renders on its own camera in the big canvas modes: convert in BOTH
        // directions through the same one, so the screen picture stays square
        private static Camera HudCamera
            => (hudCanvas != null && hudCanvas.renderMode != RenderMode.ScreenSpaceOverlay)
                ? hudCanvas.worldCamera : null;

        private static Rect ScreenRect()
            => hudCanvas != null ? hudCanvas.pixelRect : new Rect(0, 0, Screen.width, Screen.height);

        private static void ApplyScale()
        {
            if (hudCanvas == null) return;
            // While the mod is disabled it must not touch the HUD at all, or turning it
            // off at runtime would leave the HUD shrunk. And at the stock scale there is
            // nothing to do.
            float scale = Plugin.Enabled.Value ? Mathf.Clamp(Plugin.HudScale.Value, 0.3f, 2f) : 1f;
            float gap = Plugin.Enabled.Value ? Mathf.Clamp(Plugin.EdgeGap.Value, 0f, 2f) : 1f;
            // Gap 1 keeps the stock distance from the edges.
            bool stock = Mathf.Approximately(scale, 1f) && Mathf.Approximately(gap, 1f);

            if (!unitsCaptured)
            {
                // Measuring waits until the first non-stock setting, so a HUD that is never
                // resized is never touched.
                if (stock) return;
                // let the game initialize its HUD first: measuring right after binding
                // would capture garbage
                if (Time.time - bindTime < 1f) return;
                CaptureUnits();
            }
            // the resolution changed: every original position was measured on the old one
            if (ScreenRect().size != capturedScreenSize)
            {
                // Stock positions are restored before measuring again. CaptureUnits sets the
                // applied values back to 1, so the current settings are reapplied right below.
                RestoreOriginals();
                CaptureUnits();
            }
            if (Mathf.Approximately(scale, appliedScale) && Mathf.Approximately(gap, appliedGap)) return;

            if (stock) RestoreOriginals();
            else
            {
                foreach (var unit in scaleUnits)
                {
                    foreach (var m in unit.Members)
                    {
                        if (m.Rect == null) continue;
                        // the anchor point is fixed and the unit's own spread is multiplied:
                        // shrinking keeps everything inside, growing eats up its free room
                        Vector2 newScreen = unit.Anchor - (unit.Anchor - m.OriginalScreen) * scale
                                          + unit.Gap * scale * (gap - 1f);
                        // Always derived from the original, so repeated applies never compound.
                        m.Rect.localScale = m.OriginalScale * scale;
                        m.Rect.position = ScreenToWorld(newScreen, m.OriginalWorld);
                    }
                }
            }
            appliedScale = scale;
            appliedGap = gap;
        }

        // measures each unit on the CURRENT screen - called while the HUD is still stock.
        // Every unit is glued to its nearest edge/corner (the gap is whichever side of the
        // screen its center is on), so resolution and gap changes both re-anchor the HUD.
        private static void CaptureUnits()
        {
            scaleUnits.Clear();
            var screen = ScreenRect();
            foreach (var def in unitDefs)
            {
                // A unit that draws nothing has no bounds and is left out.
                if (!TryGetScreenBounds(def.Members, out Rect bounds)) continue;

                PickAxis(bounds.xMin, bounds.xMax, bounds.center.x, screen.xMin, screen.xMax,
                    out float ax, out float gx);
                PickAxis(bounds.yMin, bounds.yMax, bounds.center.y, screen.yMin, screen.yMax,
                    out float ay, out float gy);

                var unit = new ScaleUnit { Name = def.Name, Anchor = new Vector2(ax, ay), Gap = new Vector2(gx, gy) };
                foreach (var r in def.Members)
                {
                    if (r == null) continue;
                    unit.Members.Add(new ScaleMember
                    {
                        Rect = r,
                        OriginalWorld = r.position,
                        OriginalScale = r.localScale,
                        OriginalScreen = WorldToScreen(r.position),
                    });
                }
                scaleUnits.Add(unit);
            }
            capturedScreenSize = screen.size;
            unitsCaptured = true;
            // Measuring is done on the stock HUD, so the applied values describe that state.
            appliedScale = 1f;
            appliedGap = 1f;
            Plugin.logger.LogInfo($"LethalUI scaling: measured {scaleUnits.Count} HUD parts on a {screen.width:0}x{screen.height:0} screen");
        }

        private static void RestoreOriginals()
        {
            foreach (var unit in scaleUnits)
                foreach (var m in unit.Members)
                    if (m.Rect != null)
                    {
                        m.Rect.position = m.OriginalWorld;
                        m.Rect.localScale = m.OriginalScale;
                    }
            appliedScale = 1f;
            appliedGap = 1f;
        }

        private static Vector2 WorldToScreen(Vector3 world)
            => RectTransformUtility.WorldToScreenPoint(HudCamera, world);

        // a point on the plane of the HUD's canvas
        private static Vector3 ScreenToWorld(Vector2 screenPos, Vector3 originalWorld)
        {
            var cam = HudCamera;
            // In Overlay mode screen pixels and world position coincide; only z is kept.
            if (cam == null) return new Vector3(screenPos.x, screenPos.y, originalWorld.z);
            var ray = cam.ScreenPointToRay(screenPos);
            // A plane through the member's original position, facing the camera, keeps it at the
            // same depth.
            var plane = new Plane(-cam.transform.forward, originalWorld);
            // If the ray misses the plane, the member stays where it was.
            return plane.Raycast(ray, out float enter) ? ray.GetPoint(enter) : originalWorld;
        }

        // one axis of a unit, given its screen extent: near the middle keeps the current
        // place (gap 0), otherwise glued to the nearest side - and the gap then grows or
        // shrinks with the HUD gap on either side
        private static void PickAxis(float min, float max, float center, float screenMin, float screenMax,
            out float anchor, out float gap)
        {
            float middle = (screenMin + screenMax) * 0.5f;
            // The offset runs from -0.5 to 0.5 of the screen size, and Max(1, ...) avoids a
            // division by zero. On 1920 pixels, a center between 672 and 1248 (the middle 30%)
            // keeps its place.
            float offset = (center - middle) / Mathf.Max(1f, screenMax - screenMin);
            if (Mathf.Abs(offset) < 0.15f) { anchor = center; gap = 0f; return; }
            // The gap is positive on the min side and negative on the max side, so Gap * (gap - 1)
            // always pushes away from the anchored edge.
            if (offset < 0f) { anchor = screenMin; gap = min - screenMin; }
            else { anchor = screenMax; gap = max - screenMax; }
        }

        // screen-space bounds over EVERYTHING a unit draws (children included): hidden containers
        // still occupy room in the layout, which is what keeps the picture stable while an
        // element fades in and out
        private static bool TryGetScreenBounds(IEnumerable<RectTransform> roots, out Rect bounds)
        {
            bounds = default;
            bool any = false;
            float minX = 0f, minY = 0f, maxX = 0f, maxY = 0f;
            var corners = new Vector3[4];
            foreach (var root in roots)
            {
                if (root == null) continue;
                foreach (var r in root.GetComponentsInChildren<CanvasRenderer>(true))
                {
                    if (!(r.transform is RectTransform rt)) continue;
                    // a rotated part still counts by the WORLD-AXIS rectangle it occupies
                    rt.GetWorldCorners(corners);
                    foreach (var c in corners)
                    {
                        var s = WorldToScreen(c);
                        // The first corner seeds all four limits; later corners only widen them.
                        if (!any) { minX = maxX = s.x; minY = maxY = s.y; any = true; }
                        else
                        {
                            minX = Mathf.Min(minX, s.x); maxX = Mathf.Max(maxX, s.x);
                            minY = Mathf.Min(minY, s.y); maxY = Mathf.Max(maxY, s.y);
                        }
                    }
                }
            }
            if (any) bounds = Rect.MinMaxRect(minX, minY, maxX, maxY);
            return any;
        }

        private static object GetField(object owner, string name)
        {
            if (owner == null) return null;
            var f = AccessTools.Field(owner.GetType(), name);
            if (f == null) { Plugin.logger.LogWarning($"Field '{name}' not found on {owner.GetType().Name}"); return null; }
            return f.GetValue(owner);
        }

        // the game declares some references as GameObjects and some as Components:
        // accept both so a tiny game update cannot break the whole mod
        private static IEnumerable<GameObject> GetObjects(object owner, string name)
        {
            var v = GetField(owner, name);
            // A type match alone is not enough: Unity's != also rejects objects that have been
            // destroyed.
            if (v is GameObject go) { if (go != null) yield return go; yield break; }
            if (v is Component c) { if (c != null) yield return c.gameObject; yield break; }
            if (v is Array arr)
            {
                foreach (var e in arr)
                {
                    if (e is GameObject g && g != null) yield return g;
                    else if (e is Component ec && ec != null) yield return ec.gameObject;
                }
            }
        }

        // TMP_Text has a `text` property: avoid pulling TextMeshPro into the build just for this
        private static readonly Dictionary<Type, PropertyInfo> textProperties = new Dictionary<Type, PropertyInfo>();
        private static string GetText(Component c)
        {
            if (c == null) return null;
            var type = c.GetType();
            // A missing property is cached as null too, so the lookup runs once per type.
            if (!textProperties.TryGetValue(type, out var p)) textProperties[type] = p = type.GetProperty("text");
            return p?.GetValue(c) as string;
        }
    }
}
