/*
 * One food line of a customer order, with chosen size, sections, note and status. Price is a
 * decimal, while ItemPirce is a string and TotalPirce an int holding whole numbers only.
 */
namespace Solvono.DataObject.DTOs.Customer
{
    public class CustomerOrderFoodItemsViewModel
    {
        public Guid FoodId { get; set; }
        /// <summary>
        /// Option groups and options arrive here as single strings; Sections gives the choices as
        /// structured pairs.
        /// </summary>
        public string FoodOptionGroups { get; set; }
        public string FoodOptions { get; set; }
        public string FoodStatus { get; set; }
        public decimal GstTaxPercentage { get; set; }
        public Guid Id { get; set; }
        public string Image { get; set; }
        public string ItemPirce { get; set; }
        public string Name { get; set; }
        public string Note { get; set; }
        public decimal Price { get; set; }
        public int Quantity { get; set; }
        public List<CustomerSectionsViewModel> Sections { get; set; }
        public string Size { get; set; }
        public int TotalPirce { get; set; }
    }
}
