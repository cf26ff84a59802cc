namespace Solvono.DataObject.DTOs.PaymentMethod
{
    public class PaymentSheetViewModel
    {
    }
}
