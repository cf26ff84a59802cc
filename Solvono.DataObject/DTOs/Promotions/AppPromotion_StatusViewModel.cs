namespace Solvono.DataObject.DTOs.Promotions
{
    public class AppPromotion_StatusViewModel
    {
    }
}
