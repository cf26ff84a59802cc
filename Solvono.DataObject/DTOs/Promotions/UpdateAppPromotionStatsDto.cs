/*
 * Names a promotion and the offer status to give it.
 */
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.DataObject.DTOs.Promotions
{
    public class UpdateAppPromotionStatsDto
    {
        public Guid Id { get; set; }
        public OfferStatus status { get; set; }
    }
}
