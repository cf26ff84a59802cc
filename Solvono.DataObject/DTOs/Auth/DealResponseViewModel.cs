/*
 * Declares a public class that has no members at all.
 */
namespace Solvono.DataObject.DTOs.Auth
{
    public class DealResponseViewModel
    {
    }
}
