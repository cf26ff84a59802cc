/*
 * Generates random codes from a cryptographic random source and works out the next number in a
 * prefixed sequence.
 */
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace Solvono.Shared.Helpers.GeneralHelpers
{
    public static class GeneralHelpers
    {
        // Six random digits
        public static string OtpGenerator() => RandomNumberGenerator.GetInt32(100000, 1000000).ToString();

        // The Solvono number that follows the last one given ("SOL-00007" -> "SOL-00008")
        public static string SolvonoFormattedNumber(string lastNumber, int digits)
        {
            // Null or no trailing digits starts the count at 1, so digits 5 gives "SOL-00001".
            // PadLeft never truncates: 123456 stays six digits.
            var match = Regex.Match(lastNumber ?? "", @"(\d+)$");
            long next = (match.Success ? long.Parse(match.Value) : 0) + 1;
            return "SOL-" + next.ToString().PadLeft(digits, '0');
        }
    }

    public static class PromoCodeGeneratorHelper
    {
        private const string Characters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

        public static string GeneratePromoCode(int length)
        {
            // Each character is drawn independently from 36 symbols, and length 0 gives an empty
            // string.
            return new string(Enumerable.Range(0, length).Select(_ => Characters[RandomNumberGenerator.GetInt32(Characters.Length)]).ToArray());
        }
    }
}
