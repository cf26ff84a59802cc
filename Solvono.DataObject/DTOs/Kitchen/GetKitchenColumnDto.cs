/*
 * Adds nothing to KitchenColumnDto; it only gives that type another name.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class GetKitchenColumnDto : KitchenColumnDto
    {
    }
}
