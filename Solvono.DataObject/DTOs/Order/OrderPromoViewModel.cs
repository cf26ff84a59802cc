namespace Solvono.DataObject.DTOs.Order
{
    public class OrderPromoViewModel
    {
    }
}
