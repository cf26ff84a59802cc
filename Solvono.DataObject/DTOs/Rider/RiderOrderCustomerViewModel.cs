/*
 * A small customer card nested in RiderOrdersViewModel, with Id, name and profile image key.
 */
namespace Solvono.DataObject.DTOs.Rider
{
    public class RiderOrderCustomerViewModel
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string ProfileImageKey { get; set; }
    }
}
