/*
 * Complaint target; both ids are nullable, so either may be left unset.
 */
namespace Solvono.DataObject.DTOs.Customer
{
    public class ComplaintDto
    {
        public Guid? KitchenId { get; set; }
        public Guid? RiderId { get; set; }
    }
}
