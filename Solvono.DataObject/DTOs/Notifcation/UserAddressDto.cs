/*
 * Declares no members and serializes as {} when returned.
 */
namespace Solvono.DataObject.DTOs.Notifcation
{
    public class UserAddressDto
    {
    }
}
