/*
 * A banner as returned for display. It holds StartDate and EndDate beside preformatted string
 * copies, creation and update times, a Status enum and a nested kitchen summary. The formatted
 * strings are not computed from the dates here, so both forms must be set together to stay
 * consistent.
 */
using Solvono.Shared.Enums;

namespace Solvono.DataObject.DTOs.SuperAdmin.Banner
{
    public class GetBannerDto
    {
        public string FormaatedEndDate { get; set; }
        public string FormaatedStartDate { get; set; }
        public DateTime CreatedAt { get; set; }
        public string CreatedBy { get; set; }
        public string Description { get; set; }
        public DateTime EndDate { get; set; }
        public string Filename { get; set; }
        public Guid Id { get; set; }
        public string Image { get; set; }
        public GetBannerKitchenDto Kitchen { get; set; }
        public DateTime StartDate { get; set; }
        public GlobalEnums.Status Status { get; set; }
        public string Title { get; set; }
        public DateTime UpdatedAt { get; set; }
    }
}
