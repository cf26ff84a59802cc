namespace Main.Solvono.Shared.TaltevioConstant
{
    /// <summary>
    /// The namespace does not follow the folder path. Import Main.Solvono.Shared.TaltevioConstant.
    /// </summary>
    public static class Constants
    {
        // What a saved card shows in place of its number
        public const string DefaultStripeCardDisplay = "**** **** **** ****";
    }
}
