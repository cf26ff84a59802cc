/*
 * Adds nothing to RiderColumnDto; it only gives that type another name.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class GetRiderColumnDto : RiderColumnDto
    {
    }
}
