/*
 * Declares an empty type, so its instances carry no data.
 */
namespace Solvono.DataObject.DTOs.SharedUsers
{
    public class SharedUsersLocationDto
    {
    }
}
