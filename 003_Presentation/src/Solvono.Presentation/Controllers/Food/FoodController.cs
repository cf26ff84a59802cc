/*
 * ASP.NET Core API controller that exposes food-item management over HTTP under the "food" route.
 * Each action hands its bound inputs and the request's cancellation token straight to the injected
 * food service and returns that service's response wrapper unchanged. The controller holds no
 * state beyond that service, so all validation and persistence happen behind it. Reads sit with
 * adds, updates and deletes of items, size variants, sections, section options and images.
 */
using Solvono.DataObject.DTOs.Food;
using Solvono.Business.Abstract;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Solvono.DataObject.DTOs.Response;
using Solvono.Shared.Enums;
using Solvono.Presentation.Controllers.Auth;

namespace Solvono.Presentation.Controllers.Food
{
    /// <summary>
    /// This class-level policy applies to every action. Method-level Authorize attributes add to it
    /// rather than replace it, so KitchenPolicy actions must satisfy both policies.
    /// </summary>
    [Authorize(Policy = "AppUsersPolicy")]
    [Route("food")]
    [ApiController]
    public class FoodController : BaseController
    {
        /// <summary>
        /// The only dependency, set once by constructor injection; nothing else is shared between
        /// requests.
        /// </summary>
        private readonly IFoodService _foodService;

        public FoodController(IFoodService foodService)
        {
            _foodService = foodService;
        }

        #region Get
        /// <summary>
        /// This is the only action without KitchenPolicy, so any caller passing AppUsersPolicy can
        /// read details. Under ApiController, the Guid is bound from the query string.
        /// </summary>
        [HttpGet("details")]
        public Task<ResponseDto<FoodDetailsViewModel>> GetFoodsDetails(Guid FoodItemId, CancellationToken cancellationToken)
        {
            // The service task is returned without awaiting; the framework awaits it, so
            // exceptions still surface at that point.
            return _foodService.GetFoodsDetailsAsync(FoodItemId, cancellationToken);
        }

        [Authorize(Policy = "KitchenPolicy")]
        [HttpGet("food-images")]
        public Task<ResponseDto<List<FoodImagesViewModel>>> GetFoodImages(Guid FoodItemId, CancellationToken cancellationToken)
        {
            return _foodService.GetFoodImagesAsync(FoodItemId, cancellationToken);
        }
        #endregion


        #region Add
        [Authorize(Policy = "KitchenPolicy")]
        [HttpPost]
        public async Task<ResponseDto<string>> AddFood([FromForm] FoodDto foodDto, CancellationToken cancellationToken)
        {
            // Request.Form is the whole form collection, not just the files. It is passed along
            // with the bound DTO so the service can read the uploaded files itself.
            var files = HttpContext.Request.Form;
            var result = await _foodService.AddFoodAsync(foodDto, files, cancellationToken);
            return result;
        }



        /// <summary>
        /// With ApiController, this complex parameter is bound from the JSON request body, unlike
        /// the form-bound AddFood.
        /// </summary>
        [Authorize(Policy = "KitchenPolicy")]
        [HttpPost("size-variants")]
        public Task<ResponseDto<List<FoodSizeVariantViewModel>>> AddSizeVariants(AddFoodSizeVariantsDto addFoodSizeVariantDto, CancellationToken cancellationToken)
        {
            return _foodService.AddSizeVariantsAsync(addFoodSizeVariantDto, cancellationToken);
        }

        [Authorize(Policy = "KitchenPolicy")]
        [HttpPost("food-sections")]
        public Task<ResponseDto<FoodItemSectionsWithOptionsViewModel>> AddFoodSections(AddFoodItemSectionsDto addFoodItemSectionsDto, CancellationToken cancellationToken)
        {
            return _foodService.AddFoodSectionsAsync(addFoodItemSectionsDto, cancellationToken);
        }

        [Authorize(Policy = "KitchenPolicy")]
        [HttpPost("food-sections-options")]
        public Task<ResponseDto<FoodSectionOptionsViewModel>> AddFoodSectionOptions(AddFoodSectionOptionsDto addFoodSectionOptionsDto, CancellationToken cancellationToken)
        {
            return _foodService.AddFoodSectionOptionsAsync(addFoodSectionOptionsDto, cancellationToken);
        }
        #endregion

        #region Update
        [Authorize(Policy = "KitchenPolicy")]
        [HttpPut("food-section")]
        public Task<ResponseDto<UpdateFoodItemSectionDto>> UpdateFoodSection(UpdateFoodItemSectionDto updateFoodItemSectionDto, CancellationToken cancellationToken)
        {
            return _foodService.UpdateFoodSectionAsync(updateFoodItemSectionDto, cancellationToken);
        }

        [Authorize(Policy = "KitchenPolicy")]
        [HttpPut("size-variant")]
        public Task<ResponseDto<UpdateFoodSizeVariantDto>> UpdateSizeVariant(UpdateFoodSizeVariantDto updateFoodSizeVariantDto, CancellationToken cancellationToken)
        {
            return _foodService.UpdateSizeVariantAsync(updateFoodSizeVariantDto, cancellationToken);
        }

        /// <summary>
        /// The DTO is form-bound, but only the DTO reaches the service; the raw form collection is
        /// not forwarded here as it is in AddFood.
        /// </summary>
        [Authorize(Policy = "KitchenPolicy")]
        [HttpPut]
        public async Task<ResponseDto<string>> UpdateFood([FromForm] UpdateFoodDto foodDto, CancellationToken cancellationToken)
        {
            var result = await _foodService.UpdateFoodAsync(foodDto, cancellationToken);
            return result;
        }

        /// <summary>
        /// Both the item id and the enum status come from the query string, and the status value is
        /// passed through as given.
        /// </summary>
        [Authorize(Policy = "KitchenPolicy")]
        [HttpPut("item-active-inactive")]
        public Task<ResponseDto<string>> ItemActiveInctive(Guid Id, GlobalEnums.Status status, CancellationToken cancellationToken)
        {
            return _foodService.ItemActiveInactiveAsync(Id, status, cancellationToken);
        }

        /// <summary>
        /// The boolean is forwarded unchanged; what true or false means is decided by the service.
        /// </summary>
        [Authorize(Policy = "KitchenPolicy")]
        [HttpPut("item-out-of-stock")]
        public Task<ResponseDto<string>> ItemOutOfStock(Guid Id, bool status, CancellationToken cancellationToken)
        {
            return _foodService.ItemOutOfStockAsync(Id, status, cancellationToken);
        }
        #endregion

        #region Delete
        /// <summary>
        /// Delete actions take a single id from the query string and return the service's string
        /// response.
        /// </summary>
        [Authorize(Policy = "KitchenPolicy")]
        [HttpDelete]
        public Task<ResponseDto<string>> DeleteFood(Guid Id, CancellationToken cancellationToken)
        {
            return _foodService.DeleteFoodAsync(Id, cancellationToken);
        }

        [Authorize(Policy = "KitchenPolicy")]
        [HttpDelete("size-variant")]
        public Task<ResponseDto<string>> DeleteSizeVariant(Guid Id, CancellationToken cancellationToken)
        {
            return _foodService.DeleteSizeVariantAsync(Id, cancellationToken);
        }

        [Authorize(Policy = "KitchenPolicy")]
        [HttpDelete("food-section")]
        public Task<ResponseDto<string>> DeleteFoodSection(Guid Id, CancellationToken cancellationToken)
        {
            return _foodService.DeleteFoodSectionAsync(Id, cancellationToken);
        }

        [Authorize(Policy = "KitchenPolicy")]
        [HttpDelete("food-section-option")]
        public Task<ResponseDto<string>> DeleteFoodSectionOption(Guid Id, CancellationToken cancellationToken)
        {
            return _foodService.DeleteFoodSectionOptionAsync(Id, cancellationToken);
        }

        /// <summary>
        /// Removes a single image by its own id, not by the food item id used in GetFoodImages.
        /// </summary>
        [Authorize(Policy = "KitchenPolicy")]
        [HttpDelete("food-image")]
        public Task<ResponseDto<string>> DeleteFoodImage(Guid Id, CancellationToken cancellationToken)
        {
            return _foodService.DeleteFoodImageAsync(Id, cancellationToken);
        }
        #endregion
    }
}
