/*
 * Names a promotion and gives its discount and percentage flag.
 */
namespace Solvono.DataObject.DTOs.Promotions
{
    public class UpdateAppPromotionDto
    {
        public int Discount { get; set; }
        public Guid Id { get; set; }
        public bool Is_Percentage { get; set; }
    }
}
