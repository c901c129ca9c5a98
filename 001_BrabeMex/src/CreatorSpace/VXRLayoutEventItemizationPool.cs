namespace CreatorSpace
{
    /// <summary>
    /// The Photon event codes of the creator room's layout events. Telegram's static messages use
    /// 197, so these stay below it.
    /// </summary>
    public static class VXRLayoutEventItemizationPool
    {
        public enum CustomEventTypes : byte
        {
            SpawnoidSync = 1,
            SpawnoidDelete = 2
        }
    }
}
