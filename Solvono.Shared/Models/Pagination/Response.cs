namespace Solvono.Shared.Models.Pagination
{
    // One page of results and where it stands among the others
    public class Response<T>
    {
        public T ResponseData { get; set; }
        public int currentPage { get; set; }
        public int pageSize { get; set; }
        public int totalCount { get; set; }
        public int totalPages { get; set; }
        public bool hasPrevious { get; set; }
        public bool hasNext { get; set; }
    }
}
