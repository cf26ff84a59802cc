namespace Solvono.DataObject.DTOs.Customer
{
    public class FavouriteFoodsViewModel
    {
    }
}
