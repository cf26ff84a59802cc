/*
 * An accept or reject flag with a reason text.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class KitchenRequestDto
    {
        public bool Accepted { get; set; }
        public string Reason { get; set; }
    }
}
