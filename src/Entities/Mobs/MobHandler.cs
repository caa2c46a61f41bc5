namespace SpaceGame.Entities.Mobs
{
    /// <summary>
    /// Server-side bookkeeping for creature deaths.
    /// </summary>
    class MobHandler
    {
        /// <summary>
        /// Credits a kill to the player whose damage finished the creature. The server calls this
        /// once per death, so the log holds one line per credited kill.
        /// </summary>
        public static void PlayerKilledMob(PlayerEntity player, LivingEntity mob)
        {
            Logger.Info("Player " + player.PlayerId + " killed " + mob.GetType().Name);
        }
    }
}
