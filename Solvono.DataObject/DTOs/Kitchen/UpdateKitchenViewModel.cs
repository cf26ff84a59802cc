/*
 * Holds a kitchen's editable profile values. Unlike UpdateKitchenDto, it lists images as
 * Kitchen_Images view models instead of uploaded files.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class UpdateKitchenViewModel
    {
        public string Address { get; set; }
        public string Biography { get; set; }
        public List<KitchenImagesViewModel> Kitchen_Images { get; set; }
        public string LongitudeLatitude { get; set; }
        public string Name { get; set; }
        public string OwnerName { get; set; }
        public string PhoneNumber { get; set; }
    }
}
