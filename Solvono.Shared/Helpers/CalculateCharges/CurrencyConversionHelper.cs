/*
 * Converts money amounts between whole units and smallest units, multiplying or dividing by 100
 * except for currencies in the zero-decimal set. It also reports whether a currency code is in the
 * supported set, and both sets ignore letter case.
 */
namespace Solvono.Shared.Helpers.CalculateCharges
{
    // Stripe takes amounts in the currency's smallest unit (cents); zero-decimal currencies have none
    public static class CurrencyConversionHelper
    {
        private static readonly HashSet<string> SupportedCurrencies = new(StringComparer.OrdinalIgnoreCase) { "usd", "eur", "gbp", "cad", "aud", "jpy" };
        private static readonly HashSet<string> ZeroDecimalCurrencies = new(StringComparer.OrdinalIgnoreCase) { "jpy" };

        /// <summary>
        /// A null code gives false instead of reaching the set.
        /// </summary>
        public static bool IsSupportedCurrency(string currency) => currency != null && SupportedCurrencies.Contains(currency);

        /// <summary>
        /// Math.Round on decimal rounds halves to even before the cast, so 10.125 usd gives 1012.5
        /// and then 1012, while 10.135 gives 1014.
        /// </summary>
        public static long ConvertToSmallestUnit(decimal amount, string currency)
            => ZeroDecimalCurrencies.Contains(currency) ? (long)Math.Round(amount) : (long)Math.Round(amount * 100);

        public static decimal ConvertFromSmallestUnit(long amount, string currency)
            => ZeroDecimalCurrencies.Contains(currency) ? amount : amount / 100m;

        /// <summary>
        /// The decimal overload keeps fractions, so 1012.5 usd gives 10.125.
        /// </summary>
        public static decimal ConvertFromSmallestUnit(decimal amount, string currency)
            => ZeroDecimalCurrencies.Contains(currency) ? amount : amount / 100m;
    }
}
