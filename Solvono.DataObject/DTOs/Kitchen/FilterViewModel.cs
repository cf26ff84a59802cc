/*
 * Paging and search input: page number and size, keyword, sort key, and a radius held as a string.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class FilterViewModel
    {
        public int CurrentPage { get; set; }
        public string Keyword { get; set; }
        public int PageSize { get; set; }
        public string Radius { get; set; }
        public string SortBy { get; set; }
    }
}
