/*
 * Declares no properties, so binding it carries no values at all.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class CustomerSideDealGetFilter
    {
    }
}
