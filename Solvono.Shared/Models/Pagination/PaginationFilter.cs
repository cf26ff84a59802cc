/*
 * Holds the requested page, its size and a time zone, with both constructors starting page number
 * and size at 1 or more.
 */
namespace Solvono.Shared.Models.Pagination
{
    public class PaginationFilter
    {
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        public string TimeZone { get; set; }

        public PaginationFilter()
        {
            PageNumber = 1;
            PageSize = 10;
        }

        /// <summary>
        /// Values below 1 are replaced, so (0, -5) gives page 1 of size 10. The property setters
        /// make no such check.
        /// </summary>
        public PaginationFilter(int pageNumber, int pageSize)
        {
            PageNumber = pageNumber < 1 ? 1 : pageNumber;
            PageSize = pageSize < 1 ? 10 : pageSize;
        }
    }
}
