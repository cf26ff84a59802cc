namespace Solvono.DataObject.DTOs.SuperAdmin.Faq
{
    public class RefundDto
    {
        public Guid KitchenId { get; set; }
    }
}
