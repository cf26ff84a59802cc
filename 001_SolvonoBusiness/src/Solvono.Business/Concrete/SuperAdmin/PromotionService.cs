/*
 * Implements the super-admin promotion operations: creating, reading one, listing with search and
 * paging, editing, changing status and deleting. The caller's user id is read from the JWT through
 * the base class's _jwtToken. That user's TimeZone turns the stored UTC start and end dates into
 * local time for display. Writes go through the promotion repository and are persisted by
 * _unitOfWork.SaveChangesAsync; only the status change also opens an explicit transaction.
 * Failures inside each method's try block are caught and returned as a ResponseDto carrying an
 * HTTP-style status code and message instead of being thrown.
 */
using Solvono.Business.Abstract.JwtToken;
using Solvono.Business.Abstract.SuperAdmin;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.SuperAdmin.Promotion;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Abstract.UnitOfWork;
using Solvono.Shared.Enums;
using static Solvono.Shared.Enums.GlobalEnums;
using Solvono.Shared.Helpers.GeneralHelpers;
using Solvono.Shared.Helpers.Pagination;
using Solvono.Shared.Helpers.TimeZoneHelper;
using Solvono.Shared.Models.Pagination;
using System.Linq.Expressions;
using AutoMapper;
using Serilog;

namespace Solvono.Business.Concrete.SuperAdmin
{
    /// <summary>
    /// Inherits _unitOfWork, _jwtToken, _mapper, _timeZoneHelper and _logger from BaseService,
    /// which the constructor hands on; the four fields below are the only dependencies this class
    /// keeps itself.
    /// </summary>
    public class PromotionService : BaseService, IPromotionService
    {
        /// <summary>
        /// Promotion data access, used both for entity rows and for ready-made PromotionViewModel
        /// results.
        /// </summary>
        private readonly IPromotionRepository _promotionRepository;
        /// <summary>
        /// Checked on add and update so that a promotion cannot point at a kitchen id that returns
        /// no data.
        /// </summary>
        private readonly IKitchenRepository _kitchenRepository;
        /// <summary>
        /// Loads the calling user, mainly for the TimeZone used in date conversion.
        /// </summary>
        private readonly IUserRepository _userRepository;
        /// <summary>
        /// Turns a page of items plus a total count into paging metadata such as total pages and
        /// previous/next flags.
        /// </summary>
        private readonly IPaginationHelper _paginationHelper;
        public PromotionService(IPromotionRepository promotionRepository, IMapper mapper, IUnitOfWork unitOfWork, ITimeZoneHelper timeZoneHelper, IKitchenRepository kitchenRepository, IUserRepository userRepository, IPaginationHelper paginationHelper, IJwtToken jwtToken, ILogger logger) : base(unitOfWork, jwtToken, mapper, timeZoneHelper, logger)
        {
            _promotionRepository = promotionRepository;
            _kitchenRepository = kitchenRepository;
            _userRepository = userRepository;
            _paginationHelper = paginationHelper;
        }
        /// <summary>
        /// Creates a promotion owned by the calling user; returns 401 for an unparseable user id,
        /// 404 for an unknown kitchen, and 200 once the row is saved.
        /// </summary>
        public async Task<ResponseDto<string>> AddPromotionAsync(PromotionDto promotionDto, CancellationToken cancellationToken = default)
        {
            var response = new ResponseDto<string>();
            try
            {
                // ExtractUserId yields a string, so it is parsed here; any value that isn't a GUID
                // stops the request before the database is touched.
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out Guid UserId))
                {
                    _logger.Error($"\n\n AddPromotionAsync Invalid GUID! UserId: {UserId}");
                    response.Status = 401;
                    response.Message = "Invalid user ID format!";
                    return response;
                }
                // Runs before any mapping, so a bad KitchenId returns 404 with nothing added to
                // the repository.
                var kitchen = await _kitchenRepository.GetKitchenData(promotionDto.KitchenId);
                if (kitchen == null)
                {
                    _logger.Error("No such kitchen found!");
                    response.Status = 404;
                    response.Message = "No such kitchen exist, please choose valid kitchen";
                    return response;
                }
                var user = await _userRepository.GetById(UserId, cancellationToken);

                // The DTO is mapped first, and the fields below are then set on the server side,
                // overriding whatever the mapping put there.
                var promotion = _mapper.Map<Promotion>(promotionDto);
                promotion.Status = OfferStatus.Publish;
                promotion.UserId = UserId;
                // Each new promotion gets a fresh 8-character code from the helper; this method
                // does not check it against existing codes.
                promotion.PromoCode = PromoCodeGeneratorHelper.GeneratePromoCode(8);
                await _promotionRepository.AddAsync(promotion, cancellationToken);
                // AddAsync only stages the entity; the row is written when the unit of work saves.
                await _unitOfWork.SaveChangesAsync(cancellationToken);
                response.Status = 200;
                response.Message = "Promotion added successfully.";
            }
            catch (OperationCanceledException ex)
            {
                // This handler sits ahead of the general one because OperationCanceledException
                // derives from Exception; with the order reversed the general clause would take it
                // and the code would not compile.
                _logger.Error("Operation was canceled during AddPromotion.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                // The exception message is both logged and returned to the caller in the response
                // text.
                _logger.Error("An error occurred while adding the promotion: " + ex.Message);
                response.Status = 500;
                response.Message = "Error while adding promotion: " + ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Returns one promotion by id, with its start and end dates shifted from UTC into the
        /// calling user's time zone.
        /// </summary>
        public async Task<ResponseDto<PromotionViewModel>> GetPromotionByIdAsync(Guid id, CancellationToken cancellationToken = default)
        {
            try
            {
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out Guid UserId))
                {
                    _logger.Error($"\n\n GetPromotionByIdAsync Invalid GUID! UserId: {UserId}");
                    return new ResponseDto<PromotionViewModel>() { Message = "Invalid user ID format!", Status = 401 };
                }
                // The repository returns a PromotionViewModel directly, so the date changes below
                // alter only the returned object, not a tracked entity.
                var promotion = await _promotionRepository.GetPromotionAsync(id, cancellationToken);
                if (promotion == null)
                {
                    return new ResponseDto<PromotionViewModel>
                    {
                        Status = 404,
                        Message = "Promotion not found."
                    };
                }
                var user = await _userRepository.GetById(UserId, cancellationToken);
                // StartDate and EndDate are read with .Value; if either is null an
                // InvalidOperationException is thrown and the general catch turns it into a 500.
                promotion.StartDate = _timeZoneHelper.ConvertUtcToUserLocalTime(user.TimeZone, promotion.StartDate.Value);
                promotion.EndDate = _timeZoneHelper.ConvertUtcToUserLocalTime(user.TimeZone, promotion.EndDate.Value);
                return new ResponseDto<PromotionViewModel>
                {
                    Status = 200,
                    Message = "Promotion retrieved successfully.",
                    Data = promotion
                };
            }
            catch (OperationCanceledException ex)
            {
                _logger.Error("Operation was canceled during Get Promotion.");
                return new ResponseDto<PromotionViewModel>()
                {
                    Status = 408,
                    Message = "Operation timed out."
                };
            }
            catch (Exception ex)
            {
                _logger.Error("An error occurred while retrieving the promotion: " + ex.Message);
                return new ResponseDto<PromotionViewModel>
                {
                    Status = 500,
                    Message = "An error occurred while retrieving the promotion: " + ex.Message,
                };
            }
        }

        /// <summary>
        /// Lists the caller's promotions that are not Deleted, newest CreatedAt first, optionally
        /// narrowed by a title or end-date search, and wraps the page in paging metadata.
        /// </summary>
        public async Task<ResponseDto<Response<List<PromotionViewModel>>>> GetAllPromotionsAsync(PaginationFilter filter, string key, string search, CancellationToken cancellationToken = default)
        {
            try
            {
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out Guid UserId))
                {
                    _logger.Error($"\n\n GetAllPromotionsAsync Invalid GUID! UserId: {UserId}");
                    return new ResponseDto<Response<List<PromotionViewModel>>>() { Message = "Invalid user ID format!", Status = 401 };
                }
                var user = await _userRepository.GetById(UserId, cancellationToken);
                // A new filter is built from the incoming page number and size, and this copy is
                // what gets passed on and echoed back as currentPage and pageSize.
                var validFilter = new PaginationFilter(filter.PageNumber, filter.PageSize);
                // The default criterion is the owner plus not Deleted; every search branch repeats
                // both conditions so that searching can never widen the result.
                Expression<Func<Promotion, bool>> searchCriteria = promotion => promotion.UserId == UserId && promotion.Status != OfferStatus.Deleted;
                Func<IQueryable<Promotion>, IOrderedQueryable<Promotion>> orderBy = query => query.OrderByDescending(p => p.CreatedAt);
                // The key is matched case-insensitively against SearchAll names, so "title" and
                // "Title" both work; an unknown key or an empty or whitespace search leaves the
                // default criterion in place.
                if (Enum.TryParse<SearchAll>(key, true, out var searchKey) && !string.IsNullOrWhiteSpace(search))
                {
                    switch (searchKey)
                    {
                        case SearchAll.Title:
                            // Title search is a substring match on CodeName, so a search of "SUM"
                            // also finds a code name that only contains those letters.
                            searchCriteria = k => k.UserId == UserId && k.Status != OfferStatus.Deleted && k.CodeName.Contains(search);
                            break;
                        case SearchAll.Date:
                            // If the text does not parse as a date (for example "abc"), the
                            // criterion is left unchanged, so the full unfiltered list is returned
                            // instead of an empty one.
                            if (DateTime.TryParse(search, out var parsedDate))
                            {
                                // Compares calendar days only, so any time of day in EndDate or in
                                // the search text is ignored.
                                searchCriteria = k => k.UserId == UserId && k.Status != OfferStatus.Deleted && k.EndDate.Date == parsedDate.Date;
                            }
                            break;
                    }
                }

                // The repository applies the filter, order and paging and returns a tuple of the
                // page's items and the total matching count before paging.
                var pagedData = await _promotionRepository.GetAllPromotionsAsync(searchCriteria, orderBy, validFilter, true, cancellationToken);
                var (promotion, totalCount) = pagedData;

                // ToList runs the lambda at once, so each item on the page is formatted exactly
                // once here and not again whenever the sequence is enumerated later.
                promotion = promotion.Select
                (b =>
                {
                    // The display string is built after conversion to local time, in the form of a
                    // three-letter month, a two-digit day and a four-digit year.
                    b.FormattedStartDate = _timeZoneHelper.ConvertUtcToUserLocalTime(user.TimeZone, b.StartDate.Value).ToString("MMM dd, yyyy");
                    b.FormattedEndDate = _timeZoneHelper.ConvertUtcToUserLocalTime(user.TimeZone, b.EndDate.Value).ToString("MMM dd, yyyy");
                    return b;

                }).ToList();

                // The total count, not the page length, drives the page math: 25 matches with a
                // page size of 10 give 3 total pages.
                var paginatedPromotions = _paginationHelper.CreatePagedResponse<PromotionViewModel>(promotion, validFilter, totalCount);
                var promotions = new Response<List<PromotionViewModel>>
                {
                    ResponseData = paginatedPromotions.ResponseData,
                    currentPage = validFilter.PageNumber,
                    pageSize = validFilter.PageSize,
                    totalCount = paginatedPromotions.totalCount,
                    totalPages = paginatedPromotions.totalPages,
                    hasPrevious = paginatedPromotions.hasPrevious,
                    hasNext = paginatedPromotions.hasNext
                };
                return new ResponseDto<Response<List<PromotionViewModel>>>
                {
                    Status = 200,
                    Message = "Promotions retrieved successfully.",
                    Data = promotions
                };
            }
            catch (OperationCanceledException ex)
            {
                _logger.Error("Operation was canceled during Get Promotions.");
                return new ResponseDto<Response<List<PromotionViewModel>>>
                {
                    Status = 408,
                    Message = "Operation timed out."
                };
            }
            catch (Exception ex)
            {
                _logger.Error("An error occurred while retrieving promotions: " + ex.Message);
                return new ResponseDto<Response<List<PromotionViewModel>>>
                {
                    Status = 500,
                    Message = "An error occurred while retrieving promotions: " + ex.Message
                };
            }
        }

        /// <summary>
        /// Overwrites an existing promotion with the DTO's values after checking that both the
        /// promotion and its kitchen exist.
        /// </summary>
        public async Task<ResponseDto<string>> UpdatePromotionAsync(Guid Id, PromotionDto promotionDto, CancellationToken cancellationToken = default)
        {
            try
            {
                var DbPromotion = await _promotionRepository.GetByIdAsync(Id, null, null, true, cancellationToken);
                if (DbPromotion == null )
                {
                    return new ResponseDto<string>
                    {
                        Status = 404,
                        Message = "Promotion not found."
                    };
                }
                var isKitchenExist = await _kitchenRepository.GetKitchenData(promotionDto.KitchenId, cancellationToken);
                if (isKitchenExist == null)
                {
                    return new ResponseDto<string>
                    {
                        Status = 404,
                        Message = "No such kitchen exist, please choose valid kitchen"
                    };
                }
                // AutoMapper's two-argument Map writes the DTO values onto the loaded entity
                // instead of creating a new one, so its key and any members the mapping leaves out
                // are kept.
                _mapper.Map(promotionDto, DbPromotion);
                await _promotionRepository.UpdateAsync(DbPromotion, cancellationToken);
                // The update is only persisted here; if either lookup above fails, the method
                // returns before reaching this point and nothing is written.
                await _unitOfWork.SaveChangesAsync(cancellationToken);
                return new ResponseDto<string>
                {
                    Status = 200,
                    Message = "Promotion updated successfully."
                };
            }
            catch (OperationCanceledException ex)
            {
                _logger.Error("Operation was canceled during Get Promotions.");
                return new ResponseDto<string>
                {
                    Status = 404,
                    Message = "Operation timed out"
                };
            }
            catch (Exception ex)
            {
                _logger.Error("An error occurred while updating the promotion: " + ex.Message);
                return new ResponseDto<string>
                {
                    Status = 500,
                    Message = "An error occurred while updating the promotion: " + ex.Message
                };
            }
        }

        /// <summary>
        /// Deletes a promotion, keeping it as a soft-deleted row if orders refer to it and removing
        /// it outright otherwise.
        /// </summary>
        public async Task<ResponseDto<string>> DeletePromotionAsync(Guid id, CancellationToken cancellationToken = default)
        {
            try
            {
                var Dbpromotion = await _promotionRepository.GetPromotionRowAsync(id, cancellationToken);
                if (Dbpromotion == null)
                {
                    return new ResponseDto<string>
                    {
                        Status = 404,
                        Message = "Promotion not found."
                    };
                }
                // Asks the repository whether any order uses this promotion id; the answer decides
                // between the two branches below.
                var isPromoUsedInOrder = await _promotionRepository.GetPromoUsedInOrderAsync(id, cancellationToken);

                // Only a result of exactly true keeps the row; it gets Deleted status, which the
                // list query filters out, so orders that refer to it still find it.
                if(isPromoUsedInOrder == true)
                {
                Dbpromotion.Status = OfferStatus.Deleted;
                await _promotionRepository.UpdateAsync(Dbpromotion, cancellationToken);
                }
                else
                {
                // With no order using it, the row is removed by id rather than through the entity
                // loaded above.
                await _promotionRepository.DeleteAsync(id, cancellationToken);
                }
                // One save covers both branches, so the soft or hard delete is written here and
                // nowhere else.
                await _unitOfWork.SaveChangesAsync(cancellationToken);
                return new ResponseDto<string>
                {
                    Status = 200,
                    Message = "Promotion deleted successfully."
                };
            }
            catch (OperationCanceledException ex)
            {
                _logger.Error("Operation was canceled during Delete Promotions.");
                return new ResponseDto<string>
                {
                    Status = 404,
                    Message = "Operation timed out"
                };
            }
            catch (Exception ex)
            {
                _logger.Error("An error occurred while deleting the promotion: " + ex.Message);
                return new ResponseDto<string>
                {
                    Status = 500,
                    Message = "An error occurred while deleting the promotion: " + ex.Message
                };
            }
        }
        
        /// <summary>
        /// Sets only the Status of one promotion inside an explicit transaction, rolling back on
        /// not-found and on any caught exception.
        /// </summary>
        public async Task<ResponseDto<string>> UpdatePromotionStatusAsync(UpdatePromotionDto updatePromotionDto, CancellationToken cancellationToken = default)
        {
            try
            {
                // The transaction is opened before the lookup, so each early return and each catch
                // below must roll it back.
                await _unitOfWork.BeginTransactionAsync(cancellationToken);
                var promotion = await _promotionRepository.GetByIdAsync(updatePromotionDto.Id, null, null, true, cancellationToken);
                if (promotion == null)
                {
                    // Rollback if the promotion is not found
                    await _unitOfWork.RollbackAsync(cancellationToken);
                    return new ResponseDto<string>
                    {
                        Status = 404,
                        Message = "Promotion not found."
                    };
                }
                promotion.Status = updatePromotionDto.status;
                await _promotionRepository.UpdateAsync(promotion, cancellationToken);
                // Save happens before commit so that the change is written inside the open
                // transaction; committing first would end the transaction before the update is
                // sent.
                await _unitOfWork.SaveChangesAsync(cancellationToken);
                await _unitOfWork.CommitAsync(cancellationToken); 
                return new ResponseDto<string>
                {
                    Status = 200,
                    Message = "Promotion status updated successfully."
                };
            }
            catch (OperationCanceledException ex)
            {
                _logger.Error("Operation was canceled during Update Promotions.");
                await _unitOfWork.RollbackAsync(cancellationToken);
                return new ResponseDto<string>
                {
                    Status = 404,
                    Message = "Operation timed out"
                };
            }
            catch (Exception ex)
            {
                _logger.Error("An error occurred while updating the promotion status: " + ex.Message);
                // The same token is passed to RollbackAsync; if this call throws, the exception
                // leaves this method instead of being turned into a response.
                await _unitOfWork.RollbackAsync(cancellationToken);
                return new ResponseDto<string>
                {
                    Status = 500,
                    Message = "An error occurred while updating the promotion status: " + ex.Message
                };
            }
        }
    }
}
