namespace LethalUI
{
    public static class Enums
    {
        // how a HUD part shows: when it matters, always, or never
        public enum HudMode
        {
            Contextual,
            AlwaysVisible,
            Hidden
        }
    }
}
