/*
 * Reuses every member of KitchenTimingDto unchanged under an update-specific type name.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class UpdateKitchenTimingsDto : KitchenTimingDto
    {
    }
}
