/*
 * Declares no properties, so instances carry no data.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class KitchenImageDto
    {
    }
}
