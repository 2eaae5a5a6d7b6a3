namespace CannonRun
{
    public static class BalancingValues
    {
        /// <summary>
        /// How far the player may fall below the last cannon left before dying.
        /// </summary>
        public const float MaxFallHeight = 10f;
    }
}
