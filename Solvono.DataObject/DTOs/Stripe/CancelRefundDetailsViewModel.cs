/*
 * Amount of a cancel or refund operation, with its result as a PaymentIntentOperationStatus enum.
 */
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.DataObject.DTOs.Stripe
{
    public class CancelRefundDetailsViewModel
    {
        public decimal Amount { get; set; }
        public PaymentIntentOperationStatus Status { get; set; }
    }
}
