namespace Solvono.DataObject.DTOs.Category
{
    public class PromoDetailsViewModel
    {
    }
}
