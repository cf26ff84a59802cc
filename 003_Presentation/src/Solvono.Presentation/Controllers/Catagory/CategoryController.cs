/*
 * Exposes category listing, creation, update and deletion under the "category" route. Each action
 * forwards its bound arguments and the request's cancellation token to ICategoryService and
 * returns that service's ResponseDto unchanged.
 */
using Solvono.Business.Abstract;
using Solvono.DataObject.DTOs.Category;
using Solvono.Presentation.Controllers.Auth;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Solvono.Presentation.Controllers.Catagory;

/// <summary>
/// Every action inherits this policy. With [ApiController], a request whose model binding fails is
/// answered with a 400 before the action body runs.
/// </summary>
[Authorize(Policy = "SolvonoAllUsersPolicy")]
[Route("category")]
[ApiController]
public class CategoryController : BaseController
{
    private readonly ICategoryService _categoryService;

    public CategoryController(ICategoryService categoryService) =>
        _categoryService = categoryService;

    /// <summary>
    /// KitchenId is a nullable simple type, so it is read from the query string and is null when
    /// omitted.
    /// </summary>
    [HttpGet]
    public Task<
        Solvono.DataObject.DTOs.Response.ResponseDto<
            Solvono.Shared.Models.Pagination.Response<List<CategoriesViewModel>>
        >
    > GetAllCategoriesAsync(
        Guid? KitchenId,
        [FromQuery] Shared.Models.Pagination.PaginationFilter filter,
        CancellationToken cancellationToken
    ) => _categoryService.GetAllCategoriesAsync(KitchenId, filter, cancellationToken);

    /// <summary>
    /// There is no binding attribute here, because [ApiController] reads a complex DTO like this
    /// from the JSON request body.
    /// </summary>
    [HttpPost]
    public Task<
        Solvono.DataObject.DTOs.Response.ResponseDto<CategoriesViewModel>
    > AddCategory(AddCategoryDto addCategoryDto, CancellationToken cancellationToken) =>
        _categoryService.AddCategoryAsync(addCategoryDto, cancellationToken);

    [HttpPut]
    public Task<
        Solvono.DataObject.DTOs.Response.ResponseDto<string>
    > UpdateCategory(UpdateCategoryDto updateCategoryDto, CancellationToken cancellationToken) =>
        _categoryService.UpdateCategoryAsync(updateCategoryDto, cancellationToken);

    [HttpDelete]
    public Task<
        Solvono.DataObject.DTOs.Response.ResponseDto<string>
    > DeleteCategory(Guid Id, CancellationToken cancellationToken) =>
        _categoryService.DeleteCategoryAsync(Id, cancellationToken);
}
