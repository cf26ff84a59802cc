namespace Solvono.DataObject.DTOs.Promotions
{
    public class UpdateAppPromotionStatsDto
    {
        public Guid Id { get; set; }
        public string status { get; set; }
    }
}
