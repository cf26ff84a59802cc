/*
 * Kitchen coordinates as a string plus its list of distance charge bands.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class OrderKitchenCoordsAndChargesViewModel
    {
        public string Coordinates { get; set; }
        public List<OrderKitchenDistanceChargesViewModel> DistanceCharges { get; set; }
    }
}
