/*
 * Wraps a page the caller already cut out with totals derived from the record count and the
 * filter.
 */
using Solvono.Shared.Models.Pagination;

namespace Solvono.Shared.Helpers.Pagination
{
    public class PaginationHelper : IPaginationHelper
    {
        public Response<List<T>> CreatePagedResponse<T>(List<T> pagedData, PaginationFilter validFilter, int totalRecords)
        {
            // Rounds up, so 25 records at size 10 give 3 pages. With 0 records there are 0 pages,
            // and hasNext is false even on page 1.
            var totalPages = (int)Math.Ceiling(totalRecords / (double)validFilter.PageSize);
            return new Response<List<T>>
            {
                ResponseData = pagedData,
                currentPage = validFilter.PageNumber,
                pageSize = validFilter.PageSize,
                totalCount = totalRecords,
                totalPages = totalPages,
                hasPrevious = validFilter.PageNumber > 1,
                hasNext = validFilter.PageNumber < totalPages
            };
        }
    }
}
