/*
 * Declares the asynchronous contract for listing, adding, updating and deleting categories, with
 * every result wrapped in a ResponseDto and every call taking an optional cancellation token.
 */
using Solvono.DataObject.DTOs.Category;
using Solvono.DataObject.DTOs.Response;
using Solvono.Shared.Models.Pagination;

namespace Solvono.Business.Abstract
{
    public interface ICategoryService
    {
        /// <summary>
        /// The kitchen id is nullable, so callers may omit it; paging comes from the filter.
        /// </summary>
        Task<ResponseDto<Response<List<CategoriesViewModel>>>> GetAllCategoriesAsync(Guid? KitchenId,PaginationFilter filter, CancellationToken cancellationToken = default);


        /// <summary>
        /// Adding returns the created category as a view model, while update and delete return only
        /// a string payload.
        /// </summary>
        Task<ResponseDto<CategoriesViewModel>> AddCategoryAsync(AddCategoryDto addCategoryDto, CancellationToken cancellationToken = default);

        Task<ResponseDto<string>> UpdateCategoryAsync(UpdateCategoryDto updateCategoryDto, CancellationToken cancellationToken = default);

        Task<ResponseDto<string>> DeleteCategoryAsync(Guid Id, CancellationToken cancellationToken = default);
    }
}
