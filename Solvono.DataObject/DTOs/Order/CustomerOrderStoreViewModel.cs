/*
 * Identifies a store by identifier, name and slug, with mobile and WhatsApp contacts.
 */
namespace Solvono.DataObject.DTOs.Order
{
    public class CustomerOrderStoreViewModel
    {
        public string Mobile { get; set; }
        public string SlugName { get; set; }
        public string StoreIdentifier { get; set; }
        public string StoreName { get; set; }
        public string WhatsApp { get; set; }
    }
}
