/*
 * Wraps one image string so that variant images form a list of objects.
 */
namespace Solvono.DataObject.DTOs.Customer
{
    public class VariantDetailsImagesViewModel
    {
        public string Image { get; set; }
    }
}
