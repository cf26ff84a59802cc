/*
 * Contract for wrapping one already-fetched page of items with its paging figures.
 */
using Solvono.Shared.Models.Pagination;

namespace Solvono.Shared.Helpers.Pagination
{
    public interface IPaginationHelper
    {
        Response<List<T>> CreatePagedResponse<T>(List<T> pagedData, PaginationFilter validFilter, int totalRecords);
    }
}
