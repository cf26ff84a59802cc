/*
 * One selectable option in a reorder section, with its price amount.
 */
namespace Solvono.DataObject.DTOs.Customer
{
    public class ReOrderSectionOptionViewModel
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
        public decimal Amount { get; set; }
    }
}
