/*
 * Declares the asynchronous business-layer contract for managing food items and their parts:
 * images, size variants, sections and section options. Every result is wrapped in ResponseDto, and
 * every member's CancellationToken has a default.
 */
using Solvono.DataObject.DTOs.Food;
using Solvono.DataObject.DTOs.Response;
using Solvono.Shared.Enums;
using Microsoft.AspNetCore.Http;

namespace Solvono.Business.Abstract;
public interface IFoodService
{
    #region GET api's
    /// <summary>
    /// Details and images are fetched separately, each keyed by the same food item Guid.
    /// </summary>
    Task<ResponseDto<FoodDetailsViewModel>> GetFoodsDetailsAsync(Guid FoodItemId, CancellationToken cancellationToken = default(CancellationToken));
    Task<ResponseDto<List<FoodImagesViewModel>>> GetFoodImagesAsync(Guid FoodItemId,CancellationToken cancellationToken = default(CancellationToken));
    #endregion
    #region Post api's
    /// <summary>
    /// AddFoodAsync receives the bound FoodDto together with the raw IFormCollection. Form fields
    /// or uploaded files can therefore reach the implementation outside the DTO.
    /// </summary>
    Task<ResponseDto<string>> AddFoodAsync(FoodDto foodDto,IFormCollection keyValuePairs, CancellationToken cancellationToken = default(CancellationToken));
    /// <summary>
    /// Unlike the section and size-variant updates, this returns only a string rather than echoing
    /// the updated DTO.
    /// </summary>
    Task<ResponseDto<string>> UpdateFoodAsync(UpdateFoodDto foodDto, CancellationToken cancellationToken = default(CancellationToken));
    /// <summary>
    /// Adding size variants returns the created variants as a list of view models.
    /// </summary>
    Task<ResponseDto<List<FoodSizeVariantViewModel>>> AddSizeVariantsAsync(AddFoodSizeVariantsDto addFoodSizeVariantDto, CancellationToken cancellationToken = default(CancellationToken));
    Task<ResponseDto<Solvono.DataObject.DTOs.Food.FoodItemSectionsWithOptionsViewModel>> AddFoodSectionsAsync(AddFoodItemSectionsDto addFoodItemSectionsDto, CancellationToken cancellationToken = default(CancellationToken));
    Task<ResponseDto<FoodSectionOptionsViewModel>> AddFoodSectionOptionsAsync(AddFoodSectionOptionsDto addFoodSectionOptionsDto, CancellationToken cancellationToken = default(CancellationToken));
    #endregion
    #region Put api's

    Task<ResponseDto<UpdateFoodItemSectionDto>> UpdateFoodSectionAsync(UpdateFoodItemSectionDto updateFoodItemSectionDto, CancellationToken cancellationToken = default(CancellationToken));
    Task<ResponseDto<UpdateFoodSizeVariantDto>> UpdateSizeVariantAsync(UpdateFoodSizeVariantDto updateFoodSizeVariantDto, CancellationToken cancellationToken = default(CancellationToken));
    /// <summary>
    /// Activation uses the Status enum, while stock is a plain bool. A caller switching an item off
    /// chooses between these two separate flags.
    /// </summary>
    Task<ResponseDto<string>> ItemActiveInactiveAsync(Guid Id, GlobalEnums.Status status, CancellationToken cancellationToken = default(CancellationToken));
    Task<ResponseDto<string>> ItemOutOfStockAsync(Guid Id, bool status, CancellationToken cancellationToken = default(CancellationToken));
    #endregion
    #region Delete api's
    /// <summary>
    /// Each delete takes only an Id Guid, so the method called decides which kind of entity that Id
    /// names.
    /// </summary>
    Task<ResponseDto<string>> DeleteFoodAsync(Guid Id, CancellationToken cancellationToken = default(CancellationToken));
    Task<ResponseDto<string>> DeleteSizeVariantAsync(Guid Id, CancellationToken cancellationToken = default(CancellationToken));
    Task<ResponseDto<string>> DeleteFoodSectionAsync(Guid Id, CancellationToken cancellationToken = default(CancellationToken));
    Task<ResponseDto<string>> DeleteFoodSectionOptionAsync(Guid Id, CancellationToken cancellationToken = default(CancellationToken));
    Task<ResponseDto<string>> DeleteFoodImageAsync(Guid Id, CancellationToken cancellationToken = default(CancellationToken));

    #endregion
}
