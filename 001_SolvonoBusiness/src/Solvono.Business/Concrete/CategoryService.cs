/*
 * Manages food categories that belong to the kitchens of the user whose id is taken from the JWT.
 * It lists them page by page, creates them with an optional image, renames them or replaces their
 * image, and deletes them. Each public method first parses the user id and returns 401 if it is
 * not a GUID. It then checks existence or ownership through the repositories, writes through them,
 * and turns every outcome into a ResponseDto status and message: cancellation gives 408 and any
 * other exception gives 500. Image files are stored in object storage under a configured folder,
 * and the category row keeps the object key. Old objects are removed only after the database save
 * succeeds, and errors from removal are ignored.
 */
using AutoMapper;
using Solvono.Business.Abstract;
using Solvono.Business.Abstract.JwtToken;
using Solvono.DataObject.DTOs.Category;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Abstract.UnitOfWork;
using Solvono.Infrastructure.Services.ObjectStorage;
using Solvono.Shared.Constants;
using Solvono.Shared.Helpers.Pagination;
using Solvono.Shared.Helpers.TimeZoneHelper;
using Solvono.Shared.Models.Pagination;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using Serilog;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Solvono.Business.Concrete;

public class CategoryService : BaseService, ICategoryService
{
    /// <summary>
    /// Used for the page query, the duplicate-name check, the ownership check and the category
    /// writes.
    /// </summary>
    private ICategoryRepository _categoryRepository;
    /// <summary>
    /// Used to find the user's newest kitchen when adding a category, and to save changes on update
    /// and delete.
    /// </summary>
    private IKitchenRepository _kitchenRepository;
    private readonly IObjectStorageService _objectStorageService;
    private readonly IConfiguration _config;
    private readonly IPaginationHelper _paginationHelper;
    public CategoryService(ICategoryRepository categoryRepository
     , IKitchenRepository kitchenRepository
     , IObjectStorageService objectStorageService, IConfiguration config
     , IPaginationHelper paginationHelper, IUnitOfWork unitOfWork, IMapper mapper, ITimeZoneHelper timeZoneHelper, IJwtToken jwtToken, ILogger logger) : base(unitOfWork, jwtToken, mapper, timeZoneHelper, logger)
    {

        _categoryRepository = categoryRepository;
        _kitchenRepository = kitchenRepository;
        _objectStorageService = objectStorageService;
        _config = config;
        _paginationHelper = paginationHelper;
    }

    /// <summary>
    /// Returns one page of the categories in every kitchen owned by the current user, newest first.
    /// The repository returns both the page and the total count across all pages. The pagination
    /// helper turns these into paging metadata, which is copied into the response envelope.
    /// </summary>
    public async Task<ResponseDto<Response<List<CategoriesViewModel>>>> GetAllCategoriesAsync(Guid? KitchenId, PaginationFilter filter, CancellationToken cancellationToken)
    {
        try
        {
            if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out Guid UserId))
            {
                // When TryParse fails it sets its out value to Guid.Empty, so this log line shows
                // the empty GUID, not the raw value from the token.
                _logger.Error($"\n\n GetAllCategoriesAsync Invalid GUID! UserId: {UserId}");
                return new ResponseDto<Response<List<CategoriesViewModel>>>
                {
                    Data = null,
                    Message = "Invalid user ID format!",
                    Status = 401,
                };
            }
            // Default filter copy to not overwrite original one
            var validFilter = new PaginationFilter(filter.PageNumber, filter.PageSize);
            // Execute
            Expression<Func<Category, bool>> filterExpression = category => category.Kitchen.UserId == UserId;
            Func<IQueryable<Category>, IOrderedQueryable<Category>> orderBy = query =>
            {
                return query.OrderByDescending(k => k.CreatedAt);
            };
            // Item1 is the current page of items. Item2 is the total matching row count, which the
            // helper needs to work out the page count and the previous/next flags.
            var result = await _categoryRepository.GetAllCategoriesWithCountAsync(UserId, filterExpression, orderBy, validFilter.PageNumber, validFilter.PageSize, asNoTracking: false, cancellationToken);
            var Categories = result.Item1;
            int total = result.Item2;

            var pagedCategories = _paginationHelper.CreatePagedResponse(Categories, validFilter, total);

            // currentPage and pageSize come from validFilter, not from the helper's result. The
            // other paging fields come from the helper.
            var response = new Response<List<CategoriesViewModel>>
            {
                ResponseData = pagedCategories.ResponseData,
                currentPage = validFilter.PageNumber,
                pageSize = validFilter.PageSize,
                totalCount = pagedCategories.totalCount,
                totalPages = pagedCategories.totalPages,
                hasPrevious = pagedCategories.hasPrevious,
                hasNext = pagedCategories.hasNext
            };


            return new ResponseDto<Response<List<CategoriesViewModel>>>
            {
                Data = response,
                Message = response.ResponseData.Any() ? "Categories found" : "Categories not found!",
                Status = 200
            };
        }
        catch (OperationCanceledException)
        {
            _logger.Error("Operation was canceled during All Categories.");
            return new ResponseDto<Response<List<CategoriesViewModel>>>
            {
                Status = 408,
                Message = "Operation timed out.",
                Data = null
            };
        }
        catch (Exception ex)
        {
            _logger.Error("An error occurred while retrieving categories: " + ex.Message);
            return new ResponseDto<Response<List<CategoriesViewModel>>>
            {
                Status = 500,
                Message = "An error occurred while retrieving categories: " + ex.Message,
                Data = null
            };
        }
    }


    /// <summary>
    /// Creates a category in the current user's most recently created kitchen. It refuses a name
    /// that already exists in that kitchen, uploads the optional image, saves, and returns the new
    /// id, name and an image link.
    /// </summary>
    public async Task<ResponseDto<CategoriesViewModel?>> AddCategoryAsync(AddCategoryDto addCategoryDto, CancellationToken cancellationToken)
    {
        var response = new ResponseDto<CategoriesViewModel?>();
        try
        {
            if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out Guid UserId))
            {
                _logger.Error($"\n\n AddCategoryAsync Invalid GUID! UserId: {UserId}");
                response.Status = 401;
                response.Message = "Invalid user ID format!";
                response.Data = null;
                return response;
            }
            Func<IQueryable<Solvono.DataObject.Entities.Kitchen>, IOrderedQueryable<Solvono.DataObject.Entities.Kitchen>> orderBy = query =>
            {
                return query.OrderByDescending(k => k.CreatedAt);
            };
            // The query is ordered by CreatedAt descending and takes the first row, so a user with
            // several kitchens always adds to the newest one. Track is true because its Id is used
            // for the new row.
            var Kitchen = await _kitchenRepository.GetFirstRowByUserIdAsync(UserId, orderByDesc: orderBy,Track: true, cancellationToken:cancellationToken);
            if (Kitchen is null)
            {
                _logger.Information("Kitchen not found AddCategoryAsync. UserId: " + UserId);
                response.Data = null;
                response.Status = 404;
                response.Message = "Kitchen not found.";
                return response;
            }
            //Check the given category already exists or not
            Expression<Func<Category, bool>> filter = query => query.Name == addCategoryDto.Name
            && query.KitchenId == Kitchen.Id;
            // The duplicate check is scoped to this kitchen only, so the same name can exist in
            // another kitchen. It runs as a separate query before the insert.
            bool isCategoryExists = await _categoryRepository.GetHasAnyAsync(filter, cancellationToken);
            if (isCategoryExists)
            {
                response.Status = 400;
                response.Data = null;
                response.Message = "Category already exist!";
                return response;
            }
            var category = _mapper.Map<Category>(addCategoryDto);
            // The kitchen id is set here after mapping, so whatever the DTO carries cannot decide
            // which kitchen the category belongs to.
            category.KitchenId = Kitchen.Id;

            //If Image file is not null then save and edit
            if (addCategoryDto.Image is not null)
            {
                var CategoryImgFile = addCategoryDto.Image;
                var CategoryPath = $"{_config["FilePaths:CategoryImagesPath"]}";
                // The current UTC tick count is put in front of the uploaded file name, so two
                // uploads of the same file name get different object keys.
                var CategoryPicPath = $"{CategoryPath}/{DateTime.UtcNow.Ticks}{CategoryImgFile.FileName}";
                var objCategoryPic = await _objectStorageService.CreateObject(CategoryPicPath, CategoryImgFile);
                // If the upload returns any status other than 200, this code does not set Image.
                // The category is still created, and Image keeps the value the mapper gave it.
                if (objCategoryPic.statusCode == 200)
                {
                    category.Image = CategoryPicPath;
                }
            }
            else
            {
                // An empty string marks "no image". Later checks use string.IsNullOrEmpty to skip
                // building a link or removing an object.
                category.Image = "";
            }

            await _categoryRepository.AddAsync(category, cancellationToken);
            // The category's Id is read only after this save.
            await _categoryRepository.SaveChangesAsync(cancellationToken);

            response.Data = new CategoriesViewModel() {
                Id = category.Id,
                Name = category.Name,
                Image = !string.IsNullOrEmpty(category.Image) ? _objectStorageService.GetObject(category.Image, 30) : ""
            };
            response.Status = 200;
            response.Message = "Category created successfully.";
        }
        catch (OperationCanceledException)
        {
            // Handle operation cancellation caused by timeout or cancellation request
            _logger.Error("Operation was canceled during AddCategoryAsync.");
            response.Data = null;
            response.Status = 408; // Request Timeout
            response.Message = "Operation timed out.";
        }
        catch (Exception ex)
        {
            // Log the exception if needed
            _logger.Error(ex, "An unexpected error occurred during AddCategoryAsync.");
            response.Data = null;
            response.Status = 500; // Internal Server Error
            response.Message = "An unexpected error occurred." + ex.Message;
        }
        return response;
    }



    /// <summary>
    /// Renames a category the current user owns and, if a new file uploads successfully, replaces
    /// its image. The old image object is removed only after the save.
    /// </summary>
    public async Task<ResponseDto<string?>> UpdateCategoryAsync(UpdateCategoryDto udpateCategoryDto, CancellationToken cancellationToken)
    {
        var response = new ResponseDto<string?>();
        try
        {
            if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out Guid UserId))
            {
                _logger.Error($"\n\n UpdateCategoryAsync Invalid GUID! UserId: {UserId}");
                response.Status = 401;
                response.Message = "Invalid user ID format!";
                response.Data = null;
                return response;
            }
            //Get Category
            var isMyCategory = await _categoryRepository.IsMyCreatedCategory(UserId, udpateCategoryDto.Id, cancellationToken);
            // A failed ownership check returns 400 before the row is even loaded.
            if (!isMyCategory)
            {
                response.Data = null;
                response.Status = 400;
                response.Message = "Cannot update! You do not created this category!";
                return response;
            }
            // The entity is loaded with tracking so the changed Name, UpdatedAt and Image are
            // persisted by the save below.
            var category = await _categoryRepository.GetByIdAsync(udpateCategoryDto.Id, tracking: true, cancellationToken: cancellationToken);
            if (category is null)
            {
                response.Data = null;
                response.Status = 400;
                response.Message = "Category not found!";
                return response;
            }

            category.Name = udpateCategoryDto.Name;
            category.UpdatedAt = DateTime.UtcNow;
            // The old key is captured before Image may be overwritten, so the old object can still
            // be found and removed after the save.
            var prevImage = category.Image;
            bool deletePrevImage = false;
            if (udpateCategoryDto.Image is not null)
            {
                var CategoryImgFile = udpateCategoryDto.Image;
                var CategoryPath = $"{_config["FilePaths:CategoryImagesPath"]}";
                var CategoryPicPath = $"{CategoryPath}/{DateTime.UtcNow.Ticks}{CategoryImgFile.FileName}";
                var objCategoryPic = await _objectStorageService.CreateObject(CategoryPicPath, CategoryImgFile);
                if (objCategoryPic.statusCode == 200)
                {
                    category.Image = CategoryPicPath;
                    // The flag is set only when the new upload succeeded. A failed upload keeps
                    // the old image and its object.
                    deletePrevImage = true;
                }
            }
            await _categoryRepository.UpdateAsync(category, cancellationToken);
            // The save happens before the old object is removed. If the save throws, the catch
            // returns 500 and the old object stays in storage, still referenced by the unchanged
            // row.
            await _kitchenRepository.SaveChangesAsync(cancellationToken);

            // Removal needs both a previous key and a successful replacement upload. With bool
            // operands, & gives the same result as &&.
            if (!string.IsNullOrEmpty(prevImage) & deletePrevImage)
            {
                try
                {
                    // Any exception from removal is swallowed here, so the request still reports
                    // success and the old object may stay in storage.
                    _objectStorageService.RemoveObject(prevImage);
                }
                catch (Exception)
                {
                    // ignored
                }
            }
            response.Status = 200;
            response.Message = "Category updated sucessfully";
            response.Data = null;
        }
        catch (OperationCanceledException)
        {
            // Handle operation cancellation caused by timeout or cancellation request
            _logger.Error("Operation was canceled during UpdateCategoryAsync.");
            response.Status = 408; // Request Timeout
            response.Message = "Operation timed out.";
        }
        catch (Exception ex)
        {
            // Log the exception if needed
            _logger.Error(ex, "An unexpected error occurred during UpdateCategoryAsync.");
            response.Status = 500; // Internal Server Error
            response.Message = "An unexpected error occurred." + ex.Message;
        }
        return response;
    }



    /// <summary>
    /// Deletes a category the current user owns, but only if it has no foods. After the row is
    /// removed and saved, it removes the category's image object.
    /// </summary>
    public async Task<ResponseDto<string?>> DeleteCategoryAsync(Guid Id, CancellationToken cancellationToken)
    {
        var response = new ResponseDto<string?>();
        try
        {
            if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out Guid UserId))
            {
                _logger.Error($"\n\n DeleteCategoryAsync Invalid GUID! UserId: {UserId}");
                response.Status = 401;
                response.Message = "Invalid user ID format!";
                response.Data = null;
                return response;
            }
            // Check if this user created this category
            var isMyCategory = await _categoryRepository.IsMyCreatedCategory(UserId, Id, cancellationToken);
            // A failed ownership check returns 400 before any other lookup.
            if (!isMyCategory)
            {
                response.Data = null;
                response.Status = 400;
                response.Message = "Cannot delete! You do not created this category!";
                return response;
            }
            //Get Category
            var category = await _categoryRepository.GetCategoryFoodAsync(Id, cancellationToken);
            if (category is null)
            {
                response.Data = null;
                response.Status = 409;
                response.Message = "Category not found!";
                return response;
            }
            // A category that still has foods is refused with 409 and is left untouched.
            if (category.HasFoods)
            {
                response.Data = null;
                response.Status = 409;
                response.Message = "Foods found! Category cannot be deleted.";
                return response;
            }
            // The image key is captured before the row is deleted, because it is needed after the
            // save to remove the stored object.
            var deleteImage = category.Image;

            await _categoryRepository.DeleteAsync(Id, cancellationToken);

            // The object is removed only after this save, so a failed delete never leaves a row
            // pointing to a missing image.
            await _kitchenRepository.SaveChangesAsync(cancellationToken);

            if (!string.IsNullOrEmpty(deleteImage))
            {
                try
                {
                    // Any exception from removal is ignored, so the deletion is still reported as
                    // successful.
                    _objectStorageService.RemoveObject(deleteImage);
                }
                catch (Exception)
                {
                    // ignored
                }
            }
            response.Status = 200;
            response.Message = "Category deleted sucessfully.";
            response.Data = null;
        }
        catch (OperationCanceledException)
        {
            // Handle operation cancellation caused by timeout or cancellation request
            _logger.Error("Operation was canceled during DeleteCategoryAsync.");
            response.Status = 408; // Request Timeout
            response.Message = "Operation timed out.";
        }
        catch (Exception ex)
        {
            // Log the exception if needed
            _logger.Error(ex, "An unexpected error occurred during DeleteCategoryAsync.");
            response.Status = 500; // Internal Server Error
            response.Message = "An unexpected error occurred." + ex.Message;
        }
        return response;
    }
}
