/*
 * One product attached to a deal, with its product and category Ids, name, image, and two string
 * item type fields, ItemType and ItemTypeEnum.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class DealProductsViewModel
    {
        public Guid CategoryId { get; set; }
        public string ItemImage { get; set; }
        public string ItemName { get; set; }
        public string ItemType { get; set; }
        public string ItemTypeEnum { get; set; }
        public Guid ProductId { get; set; }
    }
}
