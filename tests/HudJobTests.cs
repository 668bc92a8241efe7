/*
 * Drives the HUD with text commands in the form Session.Do reads and checks the alpha, position
 * and scale of named HUD parts after simulated frames of 0.02 s. Each test covers one part's rule
 * for showing: which change makes it appear, how long it stays and how it fades. Further tests
 * cover the global modes, hidden alpha, fade time, scale and edge gap, and the cases where the
 * whole HUD is handed back to the game. Waits are chosen around show time plus fade, so a part
 * checked at 1 has finished fading in and one checked at 0 has finished fading out.
 */
using Xunit;

namespace LethalUI.Tests
{
    // Show times are the defaults (3 s, stamina 2 s, tooltips 4 s as saved), a full fade takes 0.5 s.
    public class HudJobTests : HudTest
    {
        [Fact]
        public void SettingsComeFromTheFileAndTheMenuAppliesThemOnTheNextFrame()
        {
            // The default is 5 s, so 4 shows that the value saved in the file overrode it.
            Assert.Equal(4f, Plugin.TooltipsShowSeconds.Value);
            Run("menu");
            Assert.Contains("Context-dependent HUD: parts appear only when they matter.", Log.ToString());
            Assert.Contains("[Layout] HudScale (slider 0.3..2) = 1", Log.ToString());

            // The scale changes between frames: the frame after the change is the first to use it,
            // so a single 0.02 s wait is enough.
            Run("wait 1.1", "menu HudScale 0.5");
            Assert.Equal(1f, At("Slot0").Scale);
            Run("wait 0.02");
            Assert.Equal(0.5f, At("Slot0").Scale);
            // The menu clamps to each slider's range: 5 becomes the HudScale maximum of 2, and -1
            // becomes the HiddenAlpha minimum of 0.
            Run("menu HudScale 5", "menu HiddenAlpha -1");
            Assert.Equal(2f, Plugin.HudScale.Value);
            Assert.Equal(0f, Plugin.HiddenAlpha.Value);
        }

        [Fact]
        public void HotbarAndUtilitySlotShowOnSlotAndItemChanges()
        {
            // The start counts as a change: the hotbar fades in within 0.6 s, and by 3.6 s it is
            // gone (3 s shown plus 0.5 s fade).
            Run("wait 0.6");
            Assert.Equal(1f, Alpha("Slot0", "Slot3", "UtilitySlot"));
            Run("wait 3");
            Assert.Equal(0f, Alpha("Slot0", "Slot3", "UtilitySlot"));
            // A slot switch, an added item and a removed item each restart the 3 s show.
            foreach (var change in new[] { "player currentItemSlot 2", "item 3", "item 3 none" })
            {
                Run(change, "wait 0.6");
                Assert.Equal(1f, Alpha("Slot1", "UtilitySlot", "WeightUI"));
                Run("wait 3");
                Assert.Equal(0f, Alpha("Slot1", "UtilitySlot", "WeightUI"));
            }
            // Set apart from the hotbar, the utility slot shows on its own while the hotbar stays
            // hidden.
            Run("menu UtilityMode AlwaysVisible", "wait 0.6");
            Assert.Equal(1f, Alpha("UtilitySlot"));
            Assert.Equal(0f, Alpha("Slot1"));
        }

        [Fact]
        public void HealthShowsOnDamageHealAndWhileCritical()
        {
            Run("wait 1", "player health 80", "wait 0.6");
            Assert.Equal(1f, Alpha("Self", "SelfRed", "RedGlowBodyParts"));
            // Healing from 80 to 90 also shows the card while HealthShowOnHeal is on; with it off,
            // healing to 100 leaves the card hidden.
            Run("wait 3", "player health 90", "wait 0.6");
            Assert.Equal(1f, Alpha("Self"));
            Run("menu HealthShowOnHeal false", "wait 3", "player health 100", "wait 0.6");
            Assert.Equal(0f, Alpha("Self", "SelfRed"));
            // Critical injury keeps the card after 5 s, longer than show time plus fade.
            Run("player criticallyInjured true", "wait 5");
            Assert.Equal(1f, Alpha("Self"));
            // With the critical rule off and the stamina bar shown by sprinting, the card ends at
            // HealthAlphaWithStamina, 0.3, and not at 1.
            Run("menu HealthAlwaysWhenCritical false", "menu HealthAlphaWithStamina 0.3", "player isSprinting true", "wait 4");
            Assert.Equal(0.3f, Alpha("Self"), 3);
        }

        [Fact]
        public void StaminaShowsWhileSprintingAfterwardsAndWhileExhausted()
        {
            Run("player isSprinting true", "wait 5");
            Assert.Equal(1f, Alpha("SprintMeter"));
            // At 1.9 s after sprinting the 2 s show still holds; by 2.6 s the 0.5 s fade after it
            // is over.
            Run("player isSprinting false", "wait 1.9");
            Assert.Equal(1f, Alpha("SprintMeter"));
            Run("wait 0.7");
            Assert.Equal(0f, Alpha("SprintMeter"));
            Run("player isExhausted true", "wait 3");
            Assert.Equal(1f, Alpha("SprintMeter"));
            Run("menu StaminaShowWhileExhausted false", "wait 3");
            Assert.Equal(0f, Alpha("SprintMeter"));
        }

        [Fact]
        public void BatteryShowsOnSwitchingToItWhileUsedAndOnChargeChange()
        {
            // A battery item in a slot that is not held shows no charge.
            Run("item 1 battery", "wait 4");
            Assert.Equal(0f, Alpha("Batteries", "BatteriesOff"));
            Run("player currentItemSlot 1", "wait 0.6");
            Assert.Equal(1f, Alpha("Batteries", "BatteriesOff"));
            Run("wait 3", "use on", "wait 5");
            Assert.Equal(1f, Alpha("Batteries"));
            // 3.6 s is longer than the 3 s show plus the 0.5 s fade.
            Run("use off", "wait 3.6");
            Assert.Equal(0f, Alpha("Batteries"));
            Run("charge 0.5", "wait 0.6");
            Assert.Equal(1f, Alpha("Batteries"));

            // a battery put into the held item: its first charge is a baseline, not a change
            var held = Game.Player.ItemSlots[1];
            Run("wait 3.6");
            held.insertedBattery = null;
            Run("wait 0.1");
            held.insertedBattery = new Battery { charge = 0.3f };
            Run("wait 0.1");
            Assert.Equal(0f, Alpha("Batteries"));
        }

        [Fact]
        public void TooltipsShowWhenALineGetsVisibleText()
        {
            // Text present before the first frame is the starting state, not a change, so no tips
            // show.
            Game.Hud.controlTipLines[0].text = "Grab : [E]";
            Run("wait 1");
            Assert.Equal(0f, Alpha("Tip0", "Tip3"));
            // A change to one line shows every tip line, Tip0 and Tip3 included.
            Run("tip 1 Drop : [G]", "wait 0.6");
            Assert.Equal(1f, Alpha("Tip0", "Tip3"));
            Run("wait 4.2");
            Assert.Equal(0f, Alpha("Tip0"));
            // Emptying lines is not a change that shows them.
            Run("tip 0", "tip 1", "wait 0.6");
            Assert.Equal(0f, Alpha("Tip0"));
        }

        [Fact]
        public void ModesHiddenAlphaAndFadeDuration()
        {
            // Hidden mode gives 0 even after damage, whereas parts that are simply not needed in
            // Contextual mode rest at HiddenAlpha, 0.25.
            Run("menu HotbarMode AlwaysVisible", "menu HealthMode Hidden", "menu HiddenAlpha 0.25", "player health 50", "wait 4");
            Assert.Equal(1f, Alpha("Slot0"));
            Assert.Equal(0f, Alpha("Self"));
            Assert.Equal(0.25f, Alpha("Tip0", "SprintMeter"));

            // Alpha moves by 1/FadeDuration each second: starting from 0.25 at 1 per second, 0.5 s
            // gives 0.75.
            Run("menu FadeDuration 1", "player isSprinting true", "wait 0.5");
            Assert.Equal(0.75f, Alpha("SprintMeter"), 3);
            // 0 jumps, and a show time of 0 still shows the part in the frame it was touched
            Run("player isSprinting false", "menu FadeDuration 0", "menu StaminaShowSecondsAfterSprint 0", "wait 0.02");
            Assert.Equal(0.25f, Alpha("SprintMeter"));
            Run("player isExhausted true", "wait 0.02");
            Assert.Equal(1f, Alpha("SprintMeter"));

            // a file value outside the slider is clamped
            Plugin.HiddenAlpha.Value = 1.5f;
            Run("wait 0.02");
            Assert.Equal(1f, Alpha("Tip0"));
        }

        [Fact]
        public void HudIsHandedBackWhenDisabledDeadOrWithoutPlayer()
        {
            // Disabling brings every part to full alpha within one frame.
            Run("item 0 battery", "wait 4", "menu Enabled false", "wait 0.02");
            Assert.Equal(1f, Alpha("Slot0", "UtilitySlot", "Self", "SelfRed", "SprintMeter", "Batteries", "Tip0"));
            // what changed meanwhile is no news: it all fades again
            Run("item 2", "player health 50", "wait 1", "menu Enabled true", "wait 0.02");
            // Starting from 1 and fading at 2 per second (a full fade takes 0.5 s), one 0.02 s
            // frame gives 0.96.
            Assert.Equal(0.96f, Alpha("Slot0"), 3);
            Run("wait 0.6");
            Assert.Equal(0f, Alpha("Slot0", "Self", "Batteries"));
            // A dead player, or no local player at all, also hands the HUD back at full alpha.
            Run("player isPlayerDead true", "wait 0.02");
            Assert.Equal(1f, Alpha("Slot0", "Self"));
            Run("player isPlayerDead false", "wait 0.6");
            GameNetworkManager.Instance.localPlayerController = null;
            Run("wait 0.02");
            Assert.Equal(1f, Alpha("Slot0", "Self"));
        }

        [Fact]
        public void ScaleAndEdgeGapResizeEachUnitAroundItsEdge()
        {
            // At 0.5 s the stock position and scale still hold; the new scale has appeared by 1.5
            // s.
            Run("menu HudScale 0.5", "wait 0.5");
            Assert.Equal((855f, 60f, 1f), At("Slot0"));
            // the hotbar keeps its middle and the bottom edge, the tips their top right corner
            Run("wait 1");
            // Halving around x 960 and y 0 turns 855 into 960 + (855 - 960) * 0.5 = 907.5 and 60
            // into 30; the tips scale around 1920, 1080, so 1780 becomes 1850 and 1040 becomes
            // 1060.
            Assert.Equal((907.5f, 30f, 0.5f), At("Slot0"));
            Assert.Equal((1850f, 1060f, 0.5f), At("Tip0"));
            // With EdgeGap 0 the tips move 5 right and 13.5 up, and the hotbar moves 15 down.
            Run("menu EdgeGap 0", "wait 1");
            Assert.Equal((1855f, 1073.5f, 0.5f), At("Tip0"));
            Assert.Equal((907.5f, 15f, 0.5f), At("Slot0"));

            Run("menu EdgeGap 1", "menu HudScale 1", "wait 0.02");
            Assert.Equal((1780f, 1040f, 1f), At("Tip0"));
            // Disabling restores the stock layout, even with HudScale still at 0.5.
            Run("menu HudScale 0.5", "wait 0.02", "menu Enabled false", "wait 0.02");
            Assert.Equal((1780f, 1040f, 1f), At("Tip0"));

            // A new screen size makes the parts get measured again, and the new measurement is
            // logged.
            Run("menu Enabled true", "screen 2560 1440", "wait 0.02");
            Assert.Contains("measured 8 HUD parts on a 2560x1440 screen", Log.ToString());
            Assert.Equal((2170f, 1240f, 0.5f), At("Tip0"));
        }
    }
}
