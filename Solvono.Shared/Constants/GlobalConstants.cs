namespace Solvono.Shared.Constants
{
    public static class GlobalConstants
    {
        // Kilometres from a customer's point within which kitchens serve them
        public const double RestaurentMaxDistanceCoverage = 10;
    }
}
