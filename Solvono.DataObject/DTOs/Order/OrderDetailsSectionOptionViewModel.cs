/*
 * Holds the title of one chosen section option.
 */
namespace Solvono.DataObject.DTOs.Order
{
    public class OrderDetailsSectionOptionViewModel
    {
        public string Title { get; set; }
    }
}
