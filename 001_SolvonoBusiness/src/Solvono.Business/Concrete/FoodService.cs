/*
 * Runs the food-menu operations for a kitchen: reading item details and images, creating items
 * with their size variants, option sections and uploaded images, editing and deleting those parts,
 * and toggling item status and stock. Each public method builds a ResponseDto, does its work
 * through the food and kitchen repositories, and persists with SaveChangesAsync on the repository
 * or the unit of work. Methods that act for the signed-in user first parse a user id from the JWT,
 * and item lookups are filtered to items whose category's kitchen belongs to that user. Image
 * files go to object storage, and only their paths are stored on FoodItem_Image rows. Every method
 * catches cancellation as a 408 response and any other exception as a 500 response instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Solvono.Business.Abstract;
using Solvono.Business.Abstract.JwtToken;
using Solvono.Business.Common.Abstract;
using Solvono.DataObject.DTOs.Food;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Abstract.UnitOfWork;
using Solvono.Infrastructure.Services.ObjectStorage;
using Solvono.Shared.Helpers.Pagination;
using Solvono.Shared.Helpers.TimeZoneHelper;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Serilog;
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.Business.Concrete
{
    /// <summary>
    /// The base class supplies _unitOfWork, _jwtToken, _mapper, _timeZoneHelper and _logger, which
    /// the methods below use next to the repositories injected here.
    /// </summary>
    public class FoodService : BaseService, IFoodService
    {
        private readonly IFoodRepository _foodRepository;
        private readonly IKitchenRepository _kitchenRepository;
        /// <summary>
        /// Holds uploaded food images. Upload results are read through statusCode and message, and
        /// removal is called on stored paths after database deletes.
        /// </summary>
        private readonly IObjectStorageService _objectStorageService;
        /// <summary>
        /// Read only for the "FilePaths:FoodImagesPath" key, which is the storage folder prefixed
        /// to every uploaded food image path.
        /// </summary>
        private readonly IConfiguration _config;
        private readonly IPaginationHelper _paginationHelper;
        /// <summary>
        /// Used only to look up a kitchen's geofence zone so that its service fee commission can be
        /// attached to food details.
        /// </summary>
        private readonly ICommonService _commonService;

        /// <summary>
        /// Receives the repositories, storage, configuration and shared helpers. Unit of work, JWT
        /// access, mapper, time zone helper and logger are passed on to the base service.
        /// </summary>
        public FoodService(IFoodRepository foodRepository,
                            IKitchenRepository kitchenRepository,
                            ICommonService commonService,
                            IObjectStorageService objectStorageService,
                            IConfiguration config,
                            IPaginationHelper paginationHelper,
                            IUnitOfWork unitOfWork,
                            IMapper mapper,
                            ITimeZoneHelper timeZoneHelper,
                            IJwtToken jwtToken,
                            ILogger logger)
            : base(unitOfWork, jwtToken, mapper, timeZoneHelper, logger)
        {
            _foodRepository = foodRepository;
            _kitchenRepository = kitchenRepository;
            _objectStorageService = objectStorageService;
            _config = config;
            _paginationHelper = paginationHelper;
            _commonService = commonService;
        }

        /// <summary>
        /// Returns one food item's full details, with the service fee percentage taken from its
        /// kitchen's geofence zone.
        /// </summary>
        public async Task<ResponseDto<FoodDetailsViewModel>> GetFoodsDetailsAsync(Guid FoodItemId, CancellationToken cancellationToken)
        {
            var response = new ResponseDto<FoodDetailsViewModel>();
            try
            {
                // Fetch the food item with its sizes, sections, and options
                var foodItemDetails = await _foodRepository.GetFoodItemWithDetailsAsync(FoodItemId, cancellationToken);
                // The item's KitchenId selects the zone. The zone's ServiceFeeCommission is then
                // copied onto the view model as ServiceFeePercentage, so the returned fee follows
                // the kitchen's current zone and not a value stored on the item.
                KitchenZoneDataViewModel kitchenGeofenceZone = await _commonService.GetKitchensGeofenceZoneDataAsync(foodItemDetails.KitchenId, cancellationToken);
                foodItemDetails.ServiceFeePercentage = kitchenGeofenceZone.ServiceFeeCommission;

                response.Data = foodItemDetails;
                response.Status = 200;
                response.Message = "Food item details";
            }
            catch (OperationCanceledException)
            {
                // Cancellation, whether from the token or from a timeout, is reported to the
                // caller as 408 with no data.
                _logger.Error("Operation was canceled during GetFoodDetailsAsync.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during GetFoodDetailsAsync.");
                response.Status = 500;
                // The exception text is appended straight after the fixed message, so callers see
                // both in one string.
                response.Message = "An unexpected error occurred." + ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Lists the images of one food item. An empty list is still a 200 response, and only the
        /// message changes.
        /// </summary>
        public async Task<ResponseDto<List<FoodImagesViewModel>>> GetFoodImagesAsync(Guid FoodItemId, CancellationToken cancellationToken)
        {
            var response = new ResponseDto<List<FoodImagesViewModel>>();
            try
            {
                // Fetch all food images
                var images = await _foodRepository.GetFoodImagesAsync(FoodItemId, cancellationToken);
                response.Data = images;
                response.Status = 200;
                // For example, zero images gives status 200, Data set to the empty list, and "Food
                // images not found!".
                response.Message = images.Count == 0 ? "Food images not found!" : "Food images retrieved!";
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during GetFoodImagesAsync.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during GetFoodImagesAsync.");
                response.Status = 500;
                response.Message = "An unexpected error occurred." + ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Creates a food item for the caller's most recent kitchen. Multipart JSON fields, mapped
        /// child collections, uploaded images and comma-separated keywords are merged into one new
        /// entity, which is saved once at the end.
        /// </summary>
        public async Task<ResponseDto<string>> AddFoodAsync(FoodDto foodDto, IFormCollection? all_posted_data, CancellationToken cancellationToken)
        {
            var response = new ResponseDto<string>();
            try
            {
                Guid UserId = new Guid();
                // Guid.TryParse leaves UserId as Guid.Empty when parsing fails, so the logged
                // value is the empty GUID whenever this branch runs.
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out UserId))
                {
                    _logger.Error($"\n\n AddFoodItem Invalid GUID! UserId: {UserId}");
                    response.Status = 401;
                    response.Message = "Invalid user ID format!";
                    response.Data = null;
                    return response;
                }

                // Handle food size variants if provided
                if (all_posted_data != null)
                {
                    if (all_posted_data.ContainsKey("FoodSizeVariantDtos") && !string.IsNullOrEmpty(all_posted_data["FoodSizeVariantDtos"]))
                    {
                        var data = all_posted_data["FoodSizeVariantDtos"].ToString();

                        var str = data;
                        // A value with no brackets is wrapped so it parses as a list. For example,
                        // {"Name":"Small"} or {"Name":"Small"},{"Name":"Large"} becomes a JSON
                        // array of one or two objects, while a value already written as [...] is
                        // used as is.
                        if (!data.Contains("[") && !data.Contains("]"))
                        {
                            str = "[" + data + "]";
                        }
                        List<FoodSizeVariantDto> foodSizeVariants = JsonConvert.DeserializeObject<List<FoodSizeVariantDto>>(str);
                        foodDto.foodSizeVariantDtos = foodSizeVariants;
                    }
                    if (all_posted_data.ContainsKey("FoodItemSectionDtos") && !string.IsNullOrEmpty(all_posted_data["FoodItemSectionDtos"]))
                    {
                        var data = all_posted_data["FoodItemSectionDtos"].ToString();

                        // The sections value is always wrapped in brackets, so it is expected as
                        // one or more comma-separated JSON objects with no surrounding array
                        // brackets.
                        List<FoodItemSectionDto> foodItemSectionsData = JsonConvert.DeserializeObject<List<FoodItemSectionDto>>("[" + data + "]");
                        foodDto.FoodItemSectionDtos = foodItemSectionsData;
                    }
                }
                // A name counts as a duplicate only within the requested category. The same name
                // under a different CategoryId passes this check.
                Expression<Func<FoodItem, bool>> filter = query => query.CategoryId == foodDto.CategoryId && query.Name == foodDto.Name;

                bool alreadyAdded = await _foodRepository.GetHasAnyAsync(filter, cancellationToken);

                if (alreadyAdded)
                {
                    response.Status = 400;
                    response.Message = "Food already found!";
                    return response;
                }
                // Saving food item details
                var fooditem = _mapper.Map<FoodItem>(foodDto);

                // Add food item sections if provided
                if (foodDto.FoodItemSectionDtos != null && foodDto.FoodItemSectionDtos.Count() > 0)
                {
                    var foodItemSections = _mapper.Map<List<FoodItemSection>>(foodDto.FoodItemSectionDtos);
                    fooditem.FoodItemSections = foodItemSections;
                }

                // Add food size variants if provided
                if (foodDto.foodSizeVariantDtos != null && foodDto.foodSizeVariantDtos.Count() > 0)
                {
                    var foodSizeVariants = _mapper.Map<List<SizeVariant>>(foodDto.foodSizeVariantDtos);
                    fooditem.SizeVariants = foodSizeVariants;
                }

                // Handle food images if provided
                if (foodDto.Images != null && foodDto.Images.Count() > 0)
                {
                    // Images are uploaded one by one in order. The first upload whose statusCode
                    // is not 200 ends the method with that status and message, and nothing is
                    // saved to the database.
                    List<FoodItem_Image> newFoodItemImages = new List<FoodItem_Image>();
                    var kichenimages = foodDto.Images;
                    for (int i = 0; i < kichenimages.Count(); i++)
                    {
                        // Each image row takes its FoodItemId from the mapped entity's Id, and is
                        // also attached through the FoodItem_Images collection assigned after the
                        // loop.
                        var foodItem_Image = new FoodItem_Image { FoodItemId = fooditem.Id };
                        var data = kichenimages[i];

                        string folder = _config["FilePaths:FoodImagesPath"];
                        // The path is the configured folder, a slash, the current UTC tick count
                        // and the original file name. For example, folder "food" and file
                        // "pizza.jpg" at 638400000000000000 ticks gives
                        // "food/638400000000000000pizza.jpg", so repeated names rarely collide.
                        string fooditemPicPath = folder + "/" + DateTime.UtcNow.Ticks.ToString() + data.FileName;

                        var uploadPic = await _objectStorageService.CreateObject(fooditemPicPath, data);
                        if (uploadPic.statusCode == 200)
                        {
                            foodItem_Image.Path = fooditemPicPath;
                            newFoodItemImages.Add(foodItem_Image);
                        }
                        else
                        {
                            response.Status = uploadPic.statusCode;
                            response.Message = uploadPic.message;
                            return response;
                        }
                    }
                    // Assign new images to the food item
                    fooditem.FoodItem_Images = newFoodItemImages;
                }

                // Ordering by CreatedAt descending makes the first row the user's most recently
                // created kitchen. That kitchen's Id is stamped on the keywords.
                Func<IQueryable<Kitchen>, IOrderedQueryable<Kitchen>> Kitchenorderby = query => query.OrderByDescending(k => k.CreatedAt);
                var kitchen = await _kitchenRepository.GetFirstRowByUserIdAsync(UserId, null, Kitchenorderby, true, cancellationToken);
                // This check comes after the image uploads, so a user with no kitchen still
                // reaches storage before the 404 is returned.
                if (kitchen == null)
                {
                    _logger.Information("Kitchen not found AddCategoryAsync. UserId: " + UserId);
                    response.Status = 404;
                    response.Message = "Kitchen not found.";
                    return response;
                }

                var keywords = new List<Keyword>();
                if (!string.IsNullOrEmpty(foodDto.Keywords))
                {
                    // Each comma-separated entry is trimmed into its own Keyword. For example,
                    // "spicy, veg ,hot" gives three keywords named "spicy", "veg" and "hot", all
                    // tied to the kitchen found above.
                    keywords = foodDto.Keywords.Split(",").Select(keyword => new Keyword
                    {
                        Name = keyword.Trim(),
                        KitchenId = kitchen.Id
                    }).ToList();
                }

                // Null description and ingredients are stored as empty strings, so these columns
                // never hold null for new items.
                if (foodDto.Description == null) fooditem.Description = string.Empty;

                if (foodDto.Ingredients == null) fooditem.Ingredients = string.Empty;

                // The item goes to the repository together with its keyword list. A single
                // SaveChangesAsync afterwards writes whatever that call has tracked, including the
                // child collections attached above.
                await _foodRepository.AddFoodKeywordAsync(fooditem, keywords, cancellationToken);
                await _foodRepository.SaveChangesAsync(cancellationToken);
                response.Status = 200;
                response.Message = "Food item added successfully.";
                response.Data = null;
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during AddFoodItem.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during AddFoodItem.");
                response.Status = 500;
                response.Message = "An unexpected error occurred." + ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Adds size variants to an existing item owned by the caller, and returns the saved
        /// variants mapped to view models.
        /// </summary>
        public async Task<ResponseDto<List<FoodSizeVariantViewModel>>> AddSizeVariantsAsync(AddFoodSizeVariantsDto addFoodSizeVariantsDto, CancellationToken cancellationToken = default)
        {
            var response = new ResponseDto<List<FoodSizeVariantViewModel>>();
            try
            {

                Guid UserId = new Guid();
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out UserId))
                {
                    _logger.Error($"\n\n AddSizeVariantsAsync Invalid GUID! UserId: {UserId}");
                    response.Status = 401;
                    response.Message = "Invalid user ID format!";
                    response.Data = null;
                    return response;
                }

                // The filter matches only items whose category's kitchen belongs to the caller, so
                // another user's item id gives the same "Food not found!" result as an id that
                // does not exist.
                var foodItem = await _foodRepository.GetByIdAsync(addFoodSizeVariantsDto.FoodItemId, food => food.Category.Kitchen.UserId == UserId, null, false, cancellationToken);


                if (foodItem == null)
                {
                    response.Status = 400;
                    response.Message = "Food not found!";
                    return response;
                }

                // Mapping and adding new size variants
                var sizeVariants = _mapper.Map<List<SizeVariant>>(addFoodSizeVariantsDto.foodSizeVariantDtos);
                // The target item id from the request overrides any FoodItemId that mapping may
                // have set on individual variants.
                sizeVariants.ForEach(s =>
                {
                    s.FoodItemId = addFoodSizeVariantsDto.FoodItemId;
                });
                await _kitchenRepository.AddSizeVariantsAsync(sizeVariants, cancellationToken);
                await _unitOfWork.SaveChangesAsync(cancellationToken);

                // Mapping happens after the save, so the view models reflect the entities as they
                // stand after persistence.
                var foodOptionVariant = _mapper.Map<List<FoodSizeVariantViewModel>>(sizeVariants);
                response.Status = 200;
                response.Message = "Size variants added successfully.";
                response.Data = foodOptionVariant;
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during AddSizeVariantsAsync.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during AddSizeVariantsAsync.");
                response.Status = 500;
                response.Message = "An unexpected error occurred." + ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Adds option sections, with any nested options the mapper carries, to an item the caller
        /// owns, and echoes them back grouped under the item id.
        /// </summary>
        public async Task<ResponseDto<FoodItemSectionsWithOptionsViewModel>> AddFoodSectionsAsync(AddFoodItemSectionsDto addFoodItemSectionsDto, CancellationToken cancellationToken = default)
        {
            var response = new ResponseDto<FoodItemSectionsWithOptionsViewModel>();
            try
            {
                Guid UserId = new Guid();
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out UserId))
                {
                    _logger.Error($"\n\n AddFoodItem Invalid GUID! UserId: {UserId}");
                    response.Status = 401;
                    response.Message = "Invalid user ID format!";
                    response.Data = null;
                    return response;
                }

                // The ownership check is the same as for size variants: the item must sit in a
                // category of a kitchen whose UserId is the caller's.
                var foodItem = await _foodRepository.GetByIdAsync(addFoodItemSectionsDto.FoodItemId, food => food.Category.Kitchen.UserId == UserId, null, false, cancellationToken);

                if (foodItem == null)
                {
                    response.Status = 400;
                    response.Message = "Food not found!";
                    return response;
                }

                // Mapping and adding new food item sections
                var foodItemSections = _mapper.Map<List<FoodItemSection>>(addFoodItemSectionsDto.foodItemSectionDtos);
                // Every mapped section is bound to the requested item, whatever ids the incoming
                // DTOs held.
                foodItemSections.ForEach(s =>
                {
                    s.FoodItemId = addFoodItemSectionsDto.FoodItemId;
                });
                await _kitchenRepository.AddFoodItemSectionsAsync(foodItemSections, cancellationToken);
                await _unitOfWork.SaveChangesAsync(cancellationToken);
                var foodItemSectionsOptions = new FoodItemSectionsWithOptionsViewModel();
                foodItemSectionsOptions.FoodItemId = addFoodItemSectionsDto.FoodItemId;
                // The section list is filled in only when at least one section carries a non-null
                // options collection. Otherwise the response carries only FoodItemId, plus
                // whatever default the view model gives its section list.
                if (foodItemSections.Any(f => f.FoodItemSectionOptions != null))
                {
                    var foodSectionOptions = _mapper.Map<List<FoodItemSectionViewModel>>(foodItemSections);
                    foodItemSectionsOptions.foodItemSections = foodSectionOptions;
                }
                response.Status = 200;
                response.Message = "Food item sections added successfully.";
                response.Data = foodItemSectionsOptions;
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during AddFoodSectionsAsync.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during AddFoodSectionsAsync.");
                response.Status = 500;
                response.Message = "An unexpected error occurred." + ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Appends options to an existing section, found by section id alone, and returns the saved
        /// options under that section id.
        /// </summary>
        public async Task<ResponseDto<FoodSectionOptionsViewModel>> AddFoodSectionOptionsAsync(AddFoodSectionOptionsDto addFoodSectionOptionsDto, CancellationToken cancellationToken = default)
        {
            var response = new ResponseDto<FoodSectionOptionsViewModel>();
            try
            {
                Guid UserId = new Guid();
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out UserId))
                {
                    _logger.Error($"\n\n AddFoodSectionOptionsAsync Invalid GUID! UserId: {UserId}");
                    response.Status = 401;
                    response.Message = "Invalid user ID format!";
                    response.Data = null;
                    return response;
                }
                var foodSection = await _kitchenRepository.GetFoodSectionAsync(addFoodSectionOptionsDto.FoodSectionId, cancellationToken);

                if (foodSection == null)
                {
                    response.Status = 400;
                    response.Message = "Food section not found!";
                    return response;
                }

                // Mapping and adding new section options
                var foodItemSectionOptions = _mapper.Map<List<FoodItemSectionOption>>(addFoodSectionOptionsDto.foodItemSectionOptionDtos);
                // Each option is attached to the requested section, so all of them land under
                // FoodSectionId.
                foodItemSectionOptions.ForEach(s =>
                {
                    s.FoodItemSectionId = addFoodSectionOptionsDto.FoodSectionId;
                });
                await _kitchenRepository.AddFoodItemSectionOptionsAsync(foodItemSectionOptions, cancellationToken);
                await _unitOfWork.SaveChangesAsync(cancellationToken);
                // The options are mapped after saving, so the returned view models reflect the
                // persisted entities.
                var foodSectionOptions = _mapper.Map<List<FoodItemSectionOptionViewModel>>(foodItemSectionOptions);
                var itemSectionOptions = new FoodSectionOptionsViewModel
                {
                    FoodSectionId = addFoodSectionOptionsDto.FoodSectionId,
                    sectionOptions = foodSectionOptions
                };

                response.Status = 200;
                response.Message = "Food item sections options added successfully.";
                response.Data = itemSectionOptions;
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during AddFoodSectionOptionsAsync.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during AddFoodSectionOptionsAsync.");
                response.Status = 500;
                response.Message = "An unexpected error occurred." + ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Partially updates a section. Null fields in the request keep their stored values, and
        /// the request DTO is returned with the final values filled in.
        /// </summary>
        public async Task<ResponseDto<UpdateFoodItemSectionDto>> UpdateFoodSectionAsync(UpdateFoodItemSectionDto updateFoodItemSectionDto, CancellationToken cancellationToken = default)
        {
            var response = new ResponseDto<UpdateFoodItemSectionDto>();
            try
            {
                Guid UserId = new Guid();
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out UserId))
                {
                    _logger.Error($"\n\n UpdateFoodSectionAsync Invalid GUID! UserId: {UserId}");
                    response.Status = 401;
                    response.Message = "Invalid user ID format!";
                    response.Data = null;
                    return response;
                }
                var foodItemSection = await _kitchenRepository.GetFoodSectionAsync(updateFoodItemSectionDto.Id, cancellationToken);

                if (foodItemSection == null)
                {
                    response.Status = 400;
                    response.Message = "Food section not found!";
                    return response;
                }

                // Null-coalescing merge: for example, a request with Title null and HasPrice true
                // keeps the existing title and sets HasPrice to true.
                foodItemSection.Title = updateFoodItemSectionDto.Title ?? foodItemSection.Title;
                foodItemSection.SectionType = updateFoodItemSectionDto.SectionType ?? foodItemSection.SectionType;
                foodItemSection.HasPrice = updateFoodItemSectionDto.HasPrice ?? foodItemSection.HasPrice;
                foodItemSection.IsRequired = updateFoodItemSectionDto.IsRequired ?? foodItemSection.IsRequired;
                _kitchenRepository.UpdateFoodItemSectionAsync(foodItemSection);
                await _unitOfWork.SaveChangesAsync(cancellationToken);
                // The merged values are written back into the request DTO, so the response shows
                // the section's full state after the update and not just the fields that were
                // sent.
                updateFoodItemSectionDto.Title = foodItemSection.Title;
                updateFoodItemSectionDto.SectionType = foodItemSection.SectionType;
                updateFoodItemSectionDto.HasPrice = foodItemSection.HasPrice;
                updateFoodItemSectionDto.IsRequired = foodItemSection.IsRequired;

                response.Status = 200;
                response.Message = "Food item section updated successfully.";
                response.Data = updateFoodItemSectionDto;
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during UpdateFoodSectionAsync.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during UpdateFoodSectionAsync.");
                response.Status = 500;
                response.Message = "An unexpected error occurred." + ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Partially updates a size variant's name and amount. A null field keeps its stored value,
        /// and the merged values are echoed back.
        /// </summary>
        public async Task<ResponseDto<UpdateFoodSizeVariantDto>> UpdateSizeVariantAsync(UpdateFoodSizeVariantDto updateFoodSizeVariantDto, CancellationToken cancellationToken = default)
        {
            var response = new ResponseDto<UpdateFoodSizeVariantDto>();
            try
            {
                Guid UserId = new Guid();
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out UserId))
                {
                    _logger.Error($"\n\n UpdateSizeVariantAsync Invalid GUID! UserId: {UserId}");
                    response.Status = 401;
                    response.Message = "Invalid user ID format!";
                    response.Data = null;
                    return response;
                }

                var sizevariant = await _kitchenRepository.GetSizeVariantAsync(updateFoodSizeVariantDto.Id, cancellationToken);

                if (sizevariant == null)
                {
                    response.Status = 400;
                    response.Message = "Size variant not found!";
                    return response;
                }

                // For example, a request with Name null and Amount 12 leaves the name unchanged
                // and sets the amount to 12.
                sizevariant.Name = updateFoodSizeVariantDto.Name ?? sizevariant.Name;
                sizevariant.Amount = updateFoodSizeVariantDto.Amount ?? sizevariant.Amount;
                _kitchenRepository.UpdateSizeVariantAsync(sizevariant);
                await _unitOfWork.SaveChangesAsync(cancellationToken);
                updateFoodSizeVariantDto.Name = sizevariant.Name;
                updateFoodSizeVariantDto.Amount = sizevariant.Amount;

                response.Status = 200;
                response.Message = "Size variant updated successfully.";
                response.Data = updateFoodSizeVariantDto;
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during UpdateSizeVariantAsync.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during UpdateSizeVariantAsync.");
                response.Status = 500;
                response.Message = "An unexpected error occurred." + ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Edits an item the caller owns inside a unit-of-work transaction. Scalar fields are
        /// merged, new images are added, keywords are appended, and the work is committed only
        /// after all steps succeed.
        /// </summary>
        public async Task<ResponseDto<string>> UpdateFoodAsync(UpdateFoodDto foodDto, CancellationToken cancellationToken)
        {
            var response = new ResponseDto<string>();
            try
            {
                Guid UserId = new Guid();
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out UserId))
                {
                    _logger.Error($"\n\n UpdateFoodAsync Invalid GUID! UserId: {UserId}");
                    response.Status = 401;
                    response.Message = "Invalid user ID format!";
                    response.Data = null;
                    return response;
                }

                var fooditem = await _foodRepository.GetByIdAsync(foodDto.Id, food => food.Category.Kitchen.UserId == UserId, null, false, cancellationToken);
                if (fooditem == null)
                {
                    response.Status = 400;
                    response.Message = "Food not found!";
                    return response;
                }
                // The duplicate-name check runs only when the requested category differs from the
                // stored one. It then looks for the requested name in the target category.
                if (foodDto.CategoryId != fooditem.CategoryId)
                {
                    // Checking if food already exists with the same name and category
                    Expression<Func<FoodItem, bool>> filter = query => query.CategoryId == foodDto.CategoryId && query.Name == foodDto.Name;
                    var alreadyAdded = await _foodRepository.GetHasAnyAsync(filter, cancellationToken);
                    if (alreadyAdded)
                    {
                        response.Status = 400;
                        response.Message = "Food already found!";
                        return response;
                    }
                }
                // The transaction starts only after the ownership and duplicate checks, so the
                // early returns above it need no rollback, while every failure path below calls
                // RollbackAsync.
                await _unitOfWork.BeginTransactionAsync(cancellationToken);
                // Update food item details
                fooditem.CategoryId = foodDto.CategoryId ?? fooditem.CategoryId;
                fooditem.MenuType = foodDto.MenuType ?? fooditem.MenuType;
                fooditem.Name = foodDto.Name ?? fooditem.Name;
                fooditem.Description = foodDto.Description ?? fooditem.Description;
                fooditem.Ingredients = foodDto.Ingredients ?? fooditem.Ingredients;
                fooditem.GstTaxPercentage = foodDto.GstTaxPercentage ?? fooditem.GstTaxPercentage;
                fooditem.DiscountType = foodDto.DiscountType ?? fooditem.DiscountType;
                fooditem.Discount = foodDto.Discount ?? fooditem.Discount;
                fooditem.Keywords = foodDto.Keywords ?? fooditem.Keywords;
                fooditem.ItemAvailability = foodDto.ItemAvailability ?? fooditem.ItemAvailability;
                fooditem.Is_OutofStock = foodDto.Is_OutofStock ?? fooditem.Is_OutofStock;
                fooditem.Is_FreeDelivery = foodDto.Is_FreeDelivery ?? fooditem.Is_FreeDelivery;

                // Handle new images if provided
                if (foodDto.Images != null && foodDto.Images.Count() > 0)
                {
                    // New images are added to the existing ones and replace nothing. Paths follow
                    // the same folder, tick count and file name pattern used when creating an
                    // item.
                    List<FoodItem_Image> newFoodItemImages = new List<FoodItem_Image>();
                    var foodimages = foodDto.Images;
                    for (int i = 0; i < foodimages.Count(); i++)
                    {
                        var foodItem_Image = new FoodItem_Image { FoodItemId = fooditem.Id };
                        var data = foodimages[i];

                        string folder = _config["FilePaths:FoodImagesPath"];
                        string fooditemPicPath = folder + "/" + DateTime.UtcNow.Ticks.ToString() + data.FileName;

                        var uploadPic = await _objectStorageService.CreateObject(fooditemPicPath, data);
                        if (uploadPic.statusCode == 200)
                        {
                            foodItem_Image.Path = fooditemPicPath;
                            newFoodItemImages.Add(foodItem_Image);
                        }
                        else
                        {
                            // A failed upload rolls back the open transaction and returns the
                            // storage status and message to the caller.
                            await _unitOfWork.RollbackAsync(cancellationToken);
                            response.Status = uploadPic.statusCode;
                            response.Message = uploadPic.message;
                            return response;
                        }
                    }
                    // Add new images to the food item
                    await _kitchenRepository.AddFoodImagesAsync(newFoodItemImages, cancellationToken);
                }
                // Guid.Empty stands for no kitchen. That case rolls back everything done so far,
                // including the image rows queued above.
                var KitchenId = await _kitchenRepository.GetUsersKitchenIdAsync(UserId, cancellationToken);
                if (KitchenId == Guid.Empty)
                {
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    _logger.Information("Kitchen not found UpdateFoodAsync. UserId: " + UserId);
                    response.Status = 404;
                    response.Message = "Kitchen not found.";
                    return response;
                }

                // Handle keywords
                var keywords = new List<Keyword>();
                if (!string.IsNullOrEmpty(foodDto.Keywords))
                {
                    // Keywords are split, trimmed and tied to the caller's kitchen, as in
                    // AddFoodAsync. They are added as new rows and existing keywords are not
                    // touched.
                    keywords = foodDto.Keywords.Split(",").Select(keyword => new Keyword
                    {
                        Name = keyword.Trim(),
                        KitchenId = KitchenId
                    }).ToList();
                    await _kitchenRepository.AddFoodKeywordsAsync(keywords, cancellationToken);
                }
                // Updating food item details
                await _foodRepository.UpdateAsync(fooditem, cancellationToken);
                await _unitOfWork.SaveChangesAsync(cancellationToken);
                await _unitOfWork.CommitAsync(cancellationToken);
                response.Status = 200;
                response.Message = "Food item updated successfully.";
                response.Data = null;
            }
            catch (OperationCanceledException)
            {
                // Both catch branches roll back, so a cancellation or error after
                // BeginTransactionAsync leaves no partial update behind.
                await _unitOfWork.RollbackAsync(cancellationToken);
                _logger.Error("Operation was canceled during UpdateFoodAsync.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                await _unitOfWork.RollbackAsync(cancellationToken);
                _logger.Error(ex, "An unexpected error occurred during UpdateFoodAsync.");
                response.Status = 500;
                response.Message = "An unexpected error occurred." + ex.Message;
            }
            return response;
        }


        /// <summary>
        /// Switches an item between Active and Inactive by id and refuses every other status value.
        /// </summary>
        public async Task<ResponseDto<string>> ItemActiveInactiveAsync(Guid Id, Status status, CancellationToken cancellationToken)
        {
            var response = new ResponseDto<string>();
            try
            {
                // Any status besides Active and Inactive is rejected with 400 before the
                // repository is called.
                if (status != Status.Active && status != Status.Inactive)
                {
                    response.Status = 400;
                    response.Message = "Wrong status type selected!";
                    return response;
                }
                // A false result from the repository is reported as 500, and nothing is saved.
                if (!await _foodRepository.ItemActiveInactiveAsync(Id, status, cancellationToken))
                {
                    response.Status = 500;
                    response.Message = "cannot update item status!";
                    return response;
                }
                await _foodRepository.SaveChangesAsync(cancellationToken);
                response.Status = 200;
                response.Message = "Food item status updated successfully!";
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during AddFoodItem.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during DeleteFoodAsync.");
                response.Status = 500;
                response.Message = "An unexpected error occurred." + ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Sets an item's out-of-stock flag to the given boolean through the repository, then
        /// saves.
        /// </summary>
        public async Task<ResponseDto<string>> ItemOutOfStockAsync(Guid Id, bool status, CancellationToken cancellationToken)
        {
            var response = new ResponseDto<string>();
            try
            {
                // A false result from the repository means the flag was not changed. It is
                // reported as 500 and the save is skipped.
                if (!await _foodRepository.ItemOutOfStockAsync(Id, status, cancellationToken))
                {
                    response.Status = 500;
                    response.Message = "cannot update item stock status!";
                    return response;
                }
                await _foodRepository.SaveChangesAsync(cancellationToken);
                response.Status = 200;
                response.Message = "Stock status updated successfully";
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during AddFoodItem.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during DeleteFoodAsync.");
                response.Status = 500;
                response.Message = "An unexpected error occurred." + ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Deletes a food item with its sections and options, then removes its stored image files.
        /// Removal happens only when none of its size variants has been ordered.
        /// </summary>
        public async Task<ResponseDto<string>> DeleteFoodAsync(Guid foodId, CancellationToken cancellationToken = default)
        {
            var response = new ResponseDto<string>();
            try
            {
                // This lookup returns the item together with a HasOrdered flag on each size
                // variant. The flags decide whether removal may go ahead.
                var foodItem = await _foodRepository.GetFoodItemWithDetailsOrderedStatusAsync(foodId, cancellationToken);
                if (foodItem == null)
                {
                    response.Status = 404;
                    response.Message = "Food item not found!";
                    return response;
                }
                string[] imagesarray = null;

                // If any variant has been ordered, RemoveFoodItem is not called and imagesarray
                // stays null, so no storage objects are touched. SaveChangesAsync and the success
                // response still follow.
                if (!foodItem.foodSizeVariants.Any(s => s.HasOrdered))
                {
                    // Remove food item and associated sections and options if not ordered
                    imagesarray = _foodRepository.RemoveFoodItem(foodId);
                }
                // Saving comes before storage cleanup, so files are removed only after the
                // database change has been written.
                await _foodRepository.SaveChangesAsync(cancellationToken);
                // remove images from object storage
                if (imagesarray != null)
                {
                    foreach (var image in imagesarray)
                    {
                        // Each removal has its own empty catch, so one failing path neither stops
                        // the others nor changes the success response.
                        try
                        {
                            if (image != null)
                            {
                                _objectStorageService.RemoveObject(image);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                response.Status = 200;
                response.Message = "Food item has been deleted successfully.";
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during AddFoodItem.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during DeleteFoodAsync.");
                response.Status = 500;
                response.Message = "An unexpected error occurred." + ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Deletes a size variant only if its item keeps at least one other variant and no order
        /// uses it.
        /// </summary>
        public async Task<ResponseDto<string>> DeleteSizeVariantAsync(Guid SizeVariantId, CancellationToken cancellationToken = default)
        {
            var response = new ResponseDto<string>();
            try
            {
                // Check if the size variant exists
                var (sizeVariant, foodsizes) = await _kitchenRepository.GetSizeVariantWithCountAsync(SizeVariantId, cancellationToken);
                if (sizeVariant == null || foodsizes == 0)
                {
                    response.Status = 404;
                    response.Message = "Size variant not found!";
                    return response;
                }
                // A count of 1 means this is the item's last variant, so deletion is refused. For
                // example, with 2 variants one may be deleted and 1 remains.
                if (foodsizes < 2)
                {
                    response.Status = 400;
                    response.Message = "Atleast one food size variant is required! Please add another first and try agian!";
                    return response;
                }

                // Check if the size variant is ordered before deleting
                if (await _kitchenRepository.HasSizeVariantOrderdAsync(SizeVariantId, cancellationToken))
                {
                    response.Status = 404;
                    response.Message = "Cannot delete! Size variant is used in orders.";
                    return response;
                }
                _kitchenRepository.DeleteSizeVariantAsync(sizeVariant);
                await _unitOfWork.SaveChangesAsync(cancellationToken);
                response.Status = 200;
                response.Message = "Size variant has been deleted successfully.";
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during DeleteSizeVariantAsync.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during DeleteSizeVariantAsync.");
                response.Status = 500;
                response.Message = "An unexpected error occurred." + ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Deletes a section together with all of its options, unless any option in it has been
        /// ordered.
        /// </summary>
        public async Task<ResponseDto<string>> DeleteFoodSectionAsync(Guid FoodSectionId, CancellationToken cancellationToken = default)
        {
            var response = new ResponseDto<string>();
            try
            {
                var section = await _kitchenRepository.GetFoodSectionAsync(FoodSectionId, cancellationToken);
                if (section == null)
                {
                    response.Status = 404;
                    response.Message = "Food section not found!";
                    return response;
                }
                // The order check covers the section's options as a group, so one ordered option
                // blocks deletion of the whole section.
                if (await _kitchenRepository.HasSectionOptionsOrderdAsync(FoodSectionId, cancellationToken))
                {
                    response.Status = 404;
                    response.Message = "Cannot delete! Section options are used in orders.";
                    return response;
                }
                var sectionoptions = await _kitchenRepository.GetFoodSectionOptionsAsync(FoodSectionId);
                if (sectionoptions.Any())
                {
                    // Options are marked for deletion before the section, and a single
                    // SaveChangesAsync then writes both.
                    _kitchenRepository.DeleteFoodSectionOptions(sectionoptions);
                }
                _kitchenRepository.DeleteFoodSectionsAsync(section);
                await _unitOfWork.SaveChangesAsync(cancellationToken);
                response.Status = 200;
                response.Message = "Food Section with its options has been deleted successfully.";
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during DeleteFoodSectionAsync.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during DeleteFoodSectionAsync.");
                response.Status = 500;
                response.Message = "An unexpected error occurred." + ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Deletes one section option by id, unless the option appears in an order.
        /// </summary>
        public async Task<ResponseDto<string>> DeleteFoodSectionOptionAsync(Guid SectionOptionId, CancellationToken cancellationToken = default)
        {
            var response = new ResponseDto<string>();
            try
            {
                var sectionOption = await _kitchenRepository.GetFoodSectionOptionAsync(SectionOptionId, cancellationToken);
                if (sectionOption == null)
                {
                    response.Status = 404;
                    response.Message = "Section option not found!";
                    return response;
                }
                // An option used in any order is kept, and the response carries status 404 with an
                // explanatory message.
                if (await _kitchenRepository.HasSectionOptionOrderdAsync(SectionOptionId, cancellationToken))
                {
                    response.Status = 404;
                    response.Message = "Cannot delete! Section option is used in orders.";
                    return response;
                }
                _kitchenRepository.DeleteFoodSectionOptionAsync(sectionOption);
                await _unitOfWork.SaveChangesAsync(cancellationToken);
                response.Status = 200;
                response.Message = "Section option has been deleted successfully.";
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during DeleteFoodSectionOptionAsync.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during DeleteFoodSectionOptionAsync.");
                response.Status = 500;
                response.Message = "An unexpected error occurred." + ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Deletes one food image row, then its stored file, while keeping at least one image on
        /// the item.
        /// </summary>
        public async Task<ResponseDto<string>> DeleteFoodImageAsync(Guid ImageId, CancellationToken cancellationToken = default)
        {
            var response = new ResponseDto<string>();
            try
            {
                // The tuple holds the image and the number of images its food item has. A null
                // image or a count of 0 both mean not found.
                var (image, images) = await _kitchenRepository.GetFoodImageAsync(ImageId, cancellationToken); // Get image and count

                if (image == null || images == 0)
                {
                    response.Status = 404;
                    response.Message = "Image not found!";
                    return response;
                }
                // A count of 1 means this is the item's only image, so the delete is refused with
                // 400.
                if (images < 2)
                {
                    response.Status = 400;
                    response.Message = "Food item should have atleast one image! Please add another first and try agian!";
                    return response;
                }
                // The path is read before the row is deleted and saved, so it is still available
                // for the storage removal afterwards.
                var imagePath = image.Path;
                _kitchenRepository.DeleteFoodImageAsync(image);
                await _unitOfWork.SaveChangesAsync(cancellationToken);
                // remove image from object storage
                if (!string.IsNullOrEmpty(imagePath))
                {
                    // Storage removal failures are swallowed, so once the database delete is saved
                    // the response reports success whatever storage does.
                    try
                    {
                        if (imagePath != null)
                        {
                            _objectStorageService.RemoveObject(imagePath);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                response.Status = 200;
                response.Message = "Food image has been deleted successfully.";
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during DeleteFoodImageAsync.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during DeleteFoodImageAsync.");
                response.Status = 500;
                response.Message = "An unexpected error occurred." + ex.Message;
            }
            return response;
        }

    }
}
