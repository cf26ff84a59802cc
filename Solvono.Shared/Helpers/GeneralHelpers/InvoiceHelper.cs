using System.Text.RegularExpressions;

namespace Solvono.Shared.Helpers.GeneralHelpers
{
    public static class InvoiceHelper
    {
        // The transaction invoice id that follows the last one given ("TRX-000007" -> "TRX-000008")
        public static string GenerateTransactionInvoiceId(string lastInvoiceId)
        {
            var match = Regex.Match(lastInvoiceId ?? "", @"(\d+)$");
            long next = (match.Success ? long.Parse(match.Value) : 0) + 1;
            return "TRX-" + next.ToString().PadLeft(6, '0');
        }
    }
}
