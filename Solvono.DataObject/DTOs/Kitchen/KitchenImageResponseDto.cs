/*
 * A stored image's Id paired with its URL.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class KitchenImageResponseDto
    {
        public Guid Id { get; set; }
        public string Url { get; set; }
    }
}
