namespace Solvono.DataObject.DTOs.Kitchen
{
    public class OrderKitchenCoordsAndChargesViewModel
    {
    }
}
