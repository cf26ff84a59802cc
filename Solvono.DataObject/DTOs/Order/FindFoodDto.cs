/*
 * Pairs a search keyword with a pagination filter for food search.
 */
using Solvono.Shared.Models.Pagination;

namespace Solvono.DataObject.DTOs.Order
{
    public class FindFoodDto
    {
        public PaginationFilter filter { get; set; }
        public string Keyword { get; set; }
    }
}
