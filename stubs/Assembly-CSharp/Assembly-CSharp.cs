// Stand-in for the game's own types (Assembly-CSharp.dll), which can't be had: HUDManager builds a small HUD
// on a 1920x1080 screen-space overlay canvas, with the parts and fields that the mod looks up by name, and
// the player and item classes hold the fields the mod reads. None of them does the game's own work.
using GameNetcodeStuff;
using UnityEngine;

public class HUDManager : MonoBehaviour
{
    public GameObject HUDContainer;
    public GameObject[] itemSlotIconFrames = new GameObject[4];
    public TipText[] controlTipLines = new TipText[4];

    // Screen coordinates: the origin is the bottom left corner, a part's position is its centre.
    private void Awake()
    {
        var canvas = new GameObject("Canvas").AddComponent<Canvas>();
        HUDContainer = Part(canvas.transform, "HUDContainer", 960, 540).gameObject;
        var top = HUDContainer.transform;

        var tl = Part(top, "TopLeftCorner", 0, 1080);
        Part(tl, "Self", 110, 960, 140, 160);
        Part(tl, "SelfRed", 110, 960, 140, 160).gameObject.AddComponent<CanvasGroup>();
        Part(tl, "RedGlowBodyParts", 110, 960, 120, 150);
        Part(tl, "SprintMeter", 110, 960, 160, 170);
        Part(tl, "Batteries", 250, 1010, 60, 30);
        Part(tl, "BatteriesOff", 250, 1010, 60, 30);
        Part(tl, "UtilitySlot", 250, 950, 50, 50);
        Part(tl, "WeightUI", 110, 860, 80, 24);
        Part(tl, "Clock", 960, 1020, 200, 50);
        Part(tl, "Compass", 960, 1065, 400, 20);
        Part(tl, "CinematicGraphics", 400, 540, 20, 20);

        var tr = Part(top, "TopRightCorner", 1920, 1080);
        for (int i = 0; i < controlTipLines.Length; i++)
            controlTipLines[i] = Part(tr, "Tip" + i, 1780, 1040 - 30 * i, 260, 26).gameObject.AddComponent<TipText>();

        Part(Part(top, "BottomRightCorner", 1920, 0), "ScanInfo", 1800, 80, 200, 60);
        var bottomMiddle = Part(top, "BottomMiddle", 960, 0);
        Part(bottomMiddle, "HoldProgress", 960, 200, 200, 20);
        Part(bottomMiddle, "Subtitle", 960, 150, 600, 30);

        var inventory = Part(top, "Inventory", 960, 60);
        for (int i = 0; i < itemSlotIconFrames.Length; i++)
            itemSlotIconFrames[i] = Part(inventory, "Slot" + i, 855 + 70 * i, 60, 60, 60).gameObject;
        Part(top, "ProfitQuota", 960, 960, 300, 40);
    }

    // the game's per-frame work is not done here: this is only the hook that the mod patches
    private void Update() { }

    // a part with a size draws something; one without is a plain container
    private static RectTransform Part(Transform parent, string name, float x, float y, float width = 0, float height = 0)
    {
        var rect = (RectTransform)new GameObject(name).transform;
        rect.parent = parent;
        rect.position = new Vector3(x, y, 0f);
        rect.sizeDelta = new Vector2(width, height);
        if (width > 0) rect.gameObject.AddComponent<CanvasRenderer>();
        return rect;
    }
}

// the text component of a tip line
public class TipText : Component
{
    public string text { get; set; }
}

public class GameNetworkManager
{
    public static GameNetworkManager Instance { get; set; }
    public PlayerControllerB localPlayerController;
}

public class GrabbableObject
{
    public Item itemProperties;
    public Battery insertedBattery;
    public bool isBeingUsed;
}

public class Item
{
    public bool requiresBattery;
}

public class Battery
{
    public float charge;
}

namespace GameNetcodeStuff
{
    public class PlayerControllerB
    {
        public int health;
        public int currentItemSlot;
        public GrabbableObject[] ItemSlots;
        public GrabbableObject currentlyHeldObjectServer;
        public bool isSprinting, isExhausted, criticallyInjured, isPlayerDead;
    }
}
