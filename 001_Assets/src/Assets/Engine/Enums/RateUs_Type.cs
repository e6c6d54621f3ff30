namespace Assets.Engine.Enums
{
    public enum RateUs_Type
    {
        NotAskedYet = 0,
        NeverAskAgain,
        /// <summary>
        /// Numbering is implicit, so adding values anywhere but the end shifts stored choices.
        /// </summary>
        AskLater, 	//so they can rate us later
        Rating
    }
}
