using Solvono.Shared.Enums;

namespace Solvono.DataObject.DTOs.SuperAdmin.Promotion
{
    /// <summary>
    /// Changes the OfferStatus of one promotion chosen by Id and carries nothing else.
    /// </summary>
    public class UpdatePromotionDto
    {
        public Guid Id { get; set; }
        public GlobalEnums.OfferStatus status { get; set; }
    }
}
