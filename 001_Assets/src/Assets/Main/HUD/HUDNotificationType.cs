namespace Assets.Main.HUD
{
    public enum HUDNotificationType
    {
        /// <summary>
        /// Minus one means no notice; real kinds count up from zero with levelup.
        /// </summary>
        None = -1,
        Levelup = 0,
        Ability,
        Achievement,

        /**
         * Represents a message that a new item has been added to your inventory.
         */
        Inventory,
        Map,
        PVPRank,
        PVPRating,
        QuestUpdate,
        Bounty,
        QuestComplete,
        Skill
    }
}
