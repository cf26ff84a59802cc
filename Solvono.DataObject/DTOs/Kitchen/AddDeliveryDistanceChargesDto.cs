/*
 * One distance band from From to To, with the Price that applies within it.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class AddDeliveryDistanceChargesDto
    {
        public decimal From { get; set; }
        public decimal Price { get; set; }
        public decimal To { get; set; }
    }
}
