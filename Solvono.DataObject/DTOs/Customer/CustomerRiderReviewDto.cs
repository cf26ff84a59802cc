/*
 * Rider review input; Rating uses the shared Rating enum rather than a raw integer.
 */
using Solvono.Shared.Enums;

namespace Solvono.DataObject.DTOs.Customer
{
    public class CustomerRiderReviewDto
    {
        public Guid OrderId { get; set; }
        public GlobalEnums.Rating Rating { get; set; }
        public string Comment { get; set; }
    }
}
