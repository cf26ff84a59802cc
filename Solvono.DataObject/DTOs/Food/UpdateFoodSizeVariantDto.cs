/*
 * Size variant update keyed by Id, with a nullable Amount.
 */
namespace Solvono.DataObject.DTOs.Food
{
    public class UpdateFoodSizeVariantDto
    {
        public decimal? Amount { get; set; }
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
