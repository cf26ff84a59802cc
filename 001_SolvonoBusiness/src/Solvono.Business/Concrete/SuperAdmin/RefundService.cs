/*
 * Runs the super-admin refund operations: add, read one, list all, list a page with an optional
 * kitchen-name search, update, delete, and a kitchen list for picking a kitchen. Each public
 * method wraps its work in a try block and returns a ResponseDto carrying a status code, a message
 * and, on success, data. Requests reach refunds by two paths: the generic Refund repository for
 * writes and id lookups, and the kitchen repository for refund reads, paged queries and the
 * kitchen list. Writes are committed through the shared unit of work. Failures are turned into
 * responses rather than rethrown.
 */
using AutoMapper;
using Solvono.Business.Abstract.SuperAdmin;
using Solvono.Business.Abstract.JwtToken;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.SuperAdmin.Faq;
using Solvono.Infrastructure.Repositories.Abstract.Generic;
using Solvono.Infrastructure.Repositories.Abstract.UnitOfWork;
using Microsoft.Extensions.Configuration;
using Serilog;
using Solvono.Shared.Helpers.TimeZoneHelper;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Shared.Helpers.Pagination;
using Solvono.Shared.Models.Pagination;
using Solvono.Shared.Enums;
using Solvono.DataObject.DTOs.Kitchen;
using System.Linq.Expressions;
using System.Collections.Generic;
using Solvono.DataObject.Entities;

namespace Solvono.Business.Concrete.SuperAdmin
{
    /// <summary>
    /// Refund service built on BaseService, which supplies the _mapper, _unitOfWork and _logger
    /// members used below; none of them is declared in this class.
    /// </summary>
    public class RefundService : BaseService, IRefundService
    {
        /// <summary>
        /// Generic repository for Refund entities. Add, update, delete and the id lookups that come
        /// before update and delete all go through it.
        /// </summary>
        private readonly IGenericRepository<Refund> _RefunRepository;
        /// <summary>
        /// Kitchen repository used for every refund read: by kitchen, by id, all, and paged with a
        /// count. It also supplies the kitchen list.
        /// </summary>
        private readonly IKitchenRepository _kitchenRepository;
        private readonly IPaginationHelper _paginationHelper;
        /// <summary>
        /// The generic Refund repository comes in through the faqRepository parameter and is stored
        /// in _RefunRepository. The unit of work, token, mapper, time-zone helper and logger are
        /// passed to the base class.
        /// </summary>
        public RefundService(IMapper mapper, IGenericRepository<Refund> faqRepository, IKitchenRepository kitchenRepository,
            IPaginationHelper paginationHelper, IUnitOfWork unitOfWork, ITimeZoneHelper timeZoneHelper, IJwtToken jwtToken, ILogger logger) : base(unitOfWork, jwtToken, mapper, timeZoneHelper, logger)
        {
            _RefunRepository = faqRepository;
            _kitchenRepository = kitchenRepository;
            _paginationHelper = paginationHelper;
        }
        /// <summary>
        /// Adds a refund only when the kitchen repository finds no refund for refundDto.KitchenId.
        /// Otherwise it returns before any mapping or write, so a kitchen that already has one gets
        /// no second refund through this method.
        /// </summary>
        public async Task<ResponseDto<Refund>> AddRefundAsync(RefundDto refundDto, CancellationToken cancellationToken)
        {
            try
            {
                // Any non-null result from this lookup stops the add. The DTO's other fields play
                // no part in the check.
                var kitchenRefunds = await _kitchenRepository.GetRefundByKitchenIdAsync(refundDto.KitchenId, cancellationToken);
                if (kitchenRefunds != null)
                {
                    return new ResponseDto<Refund>
                    {
                        Status = 404,
                        Message = "Refund Already found!",
                        Data = null
                    };
                }

                // The new entity is built wholly from the DTO by the mapper. No fields are set
                // here by hand.
                var refund = _mapper.Map<Refund>(refundDto);

                await _RefunRepository.AddAsync(refund);
                // The commit uses the caller's token. A cancellation raised here, or during the
                // lookup above, lands in the OperationCanceledException handler rather than the
                // general one.
                await _unitOfWork.SaveChangesAsync(cancellationToken);

                // The response carries the saved entity itself, not a DTO.
                return new ResponseDto<Refund>
                {
                    Status = 200,
                    Message = "Refund added successfully.",
                    Data = refund
                };
            }
            catch (OperationCanceledException)
            {
                // Cancellation is caught before the general Exception handler. That order matters,
                // because OperationCanceledException is also an Exception and would otherwise
                // reach the 500 branch.
                _logger.Error("Operation was canceled during Adding Refund.");

                return new ResponseDto<Refund>
                {
                    Status = 408,
                    Message = "Operation timed out."
                };
            }
            catch (Exception ex)
            {
                // Any other failure ends here, and the exception message is appended to the
                // response message.
                _logger.Error("Operation was canceled during Refund Adding.");
                return new ResponseDto<Refund>
                {
                    Status = 500,
                    Message = "Error adding Refund: " + ex.Message,
                    Data = null
                };
            }
        }

        /// <summary>
        /// Looks up one refund by id through the kitchen repository and maps it to GetRefundDto. A
        /// null result returns before mapping, so the mapper never sees null.
        /// </summary>
        public async Task<ResponseDto<GetRefundDto>> GetRefundByIdAsync(Guid id, CancellationToken cancellationToken)
        {
            try
            {
                var refund = await _kitchenRepository.GetRefundByIdAsync(id, cancellationToken);

                if (refund is null)
                {
                    return new ResponseDto<GetRefundDto>
                    {
                        Status = 404,
                        Message = "Refund not found!",
                        Data = null
                    };
                }

                var refundDto = _mapper.Map<GetRefundDto>(refund);

                return new ResponseDto<GetRefundDto>
                {
                    Status = 200,
                    Message = "Refund retrieved successfully.",
                    Data = refundDto
                };
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during Get Refund.");

                // The cancellation response leaves Data unset.
                return new ResponseDto<GetRefundDto>
                {
                    Status = 200,
                    Message = "Operation timed out."
                };
            }
            catch (Exception ex)
            {
                _logger.Error("Operation was canceled during Refund Getting By Id.");

                return new ResponseDto<GetRefundDto>
                {
                    Status = 500,
                    Message = "An error occurred while retrieving the Refund: " + ex.Message,
                    Data = null
                };
            }
        }

        /// <summary>
        /// Unfiltered, unpaged list of every refund from the kitchen repository, mapped to
        /// GetRefundDto. There is no not-found branch, so an empty result still returns status 200.
        /// </summary>
        public async Task<ResponseDto<IEnumerable<GetRefundDto>>> GetAllRefundsAsync(CancellationToken cancellationToken)
        {
            try
            {
                var refund = await _kitchenRepository.GetAllRefundByIdAsync(cancellationToken);

                var refundDto = _mapper.Map<IEnumerable<GetRefundDto>>(refund);

                return new ResponseDto<IEnumerable<GetRefundDto>>
                {
                    Status = 200,
                    Message = "Refund retrieved successfully.",
                    Data = refundDto
                };
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during Get Refund.");

                return new ResponseDto<IEnumerable<GetRefundDto>>
                {
                    Status = 200,
                    Message = "Operation timed out."
                };
            }
            catch (Exception ex)
            {
                _logger.Error("Operation was canceled during Refund Getting.");

                return new ResponseDto<IEnumerable<GetRefundDto>>
                {
                    Status = 500,
                    Message = "An error occurred while retrieving Refund: " + ex.Message,
                    Data = null
                };
            }
        }

        /// <summary>
        /// Paged list, newest first by CreatedAt, optionally narrowed to refunds whose kitchen name
        /// contains the search text. The filter, the ordering and the page go to the repository
        /// together, and the repository returns one page plus the total count.
        /// </summary>
        public async Task<ResponseDto<Response<List<GetRefundDto>>>> GetAllRefundsAsync(PaginationFilter filter, string key, string search, CancellationToken cancellationToken)
        {
            try
            {
                // A fresh filter is built from the caller's page number and size. It is used both
                // for the query and for the currentPage and pageSize echoed in the response.
                var paginationFilter = new PaginationFilter(filter.PageNumber, filter.PageSize);
                // The default predicate matches every refund. It stays in force unless the search
                // branch below replaces it.
                Expression<Func<Refund, bool>> filterExp = refund => true;
                Func<IQueryable<Refund>, IOrderedQueryable<Refund>> orderBy = query => query.OrderByDescending(r => r.CreatedAt);

                // Narrowing happens only when search is non-blank and key parses, ignoring case,
                // to SearchAll.KitchenName. For example, key "kitchenname" with search "Pizza"
                // keeps refunds whose Kitchen.Name contains "Pizza". Key "Other", an unparseable
                // key or a blank search all return every refund.
                if (!string.IsNullOrWhiteSpace(search))
                {
                    // Enum.TryParse also accepts numeric strings, so a key holding KitchenName's
                    // underlying number selects the same filter.
                    if (Enum.TryParse<GlobalEnums.SearchAll>(key, true, out var searchType) && searchType == GlobalEnums.SearchAll.KitchenName)
                    {
                        filterExp = r => r.Kitchen.Name.Contains(search);
                    }
                }

                // The repository returns the page of entities and the total count as a tuple. The
                // count sizes the paging metadata below.
                var (refundList, count) = await _kitchenRepository.GetAllRefundsWithCountAsync(
                    filterExp, orderBy, paginationFilter, true, cancellationToken);
                var refundDTO = _mapper.Map<List<GetRefundDto>>(refundList);
                // The helper works out totalCount, totalPages, hasPrevious and hasNext from the
                // mapped page, the filter and the count.
                var pagedReponse = _paginationHelper.CreatePagedResponse(refundDTO, paginationFilter, count);

                // The helper's result is copied into a new Response, with currentPage and pageSize
                // taken from paginationFilter.
                var validFilter = new Response<List<GetRefundDto>>
                {
                    ResponseData = pagedReponse.ResponseData,
                    currentPage = paginationFilter.PageNumber,
                    pageSize = paginationFilter.PageSize,
                    totalCount = pagedReponse.totalCount,
                    totalPages = pagedReponse.totalPages,
                    hasPrevious = pagedReponse.hasPrevious,
                    hasNext = pagedReponse.hasNext
                };

                return new ResponseDto<Response<List<GetRefundDto>>>
                {
                    Status = 200,
                    Message = "Refunds retrieved successfully.",
                    Data = validFilter
                };
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during GetAllRefunds.");

                return new ResponseDto<Response<List<GetRefundDto>>>
                {
                    Status = 408,
                    Message = "Operation timed out."
                };
            }
            catch (Exception ex)
            {
                _logger.Error("An error occurred while retrieving refunds: " + ex.Message);
                return new ResponseDto<Response<List<GetRefundDto>>>
                {
                    Status = 500,
                    Message = "An error occurred: " + ex.Message
                };
            }
        }

        /// <summary>
        /// Updates a refund chosen by refundDto.Id. It loads the entity through the generic
        /// repository, copies the DTO onto it, calls UpdateAsync and commits. A missing id returns
        /// before anything is mapped or saved.
        /// </summary>
        public async Task<ResponseDto<Refund>> UpdateRefundAsync(GetRefundDto refundDto, CancellationToken cancellationToken)
        {
            try
            {
                var refund = await _RefunRepository.GetByIdAsync(refundDto.Id, cancellationToken: cancellationToken);

                if (refund == null)
                {
                    return new ResponseDto<Refund>
                    {
                        Status = 404,
                        Message = "Refund not found!",
                        Data = null
                    };
                }

                // Mapping onto the loaded instance keeps that object and overwrites whichever
                // properties the mapping covers. The returned Data is this same updated instance.
                _mapper.Map(refundDto, refund);

                await _RefunRepository.UpdateAsync(refund);

                await _unitOfWork.SaveChangesAsync(cancellationToken);

                return new ResponseDto<Refund>
                {
                    Status = 200,
                    Message = "Refund updated successfully.",
                    Data = refund
                };
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during Updating Faq.");

                return new ResponseDto<Refund>
                {
                    Status = 408,
                    Message = "Operation timed out."
                };
            }
            catch (Exception ex)
            {
                // Any non-cancellation failure, including one from the commit, returns status 500
                // with the exception message.
                _logger.Error("Operation was canceled during Updating Faq");
                return new ResponseDto<Refund>
                {
                    Status = 500,
                    Message = "An error occurred while updating the FAQ: " + ex.Message,
                    Data = null
                };
            }
        }

        /// <summary>
        /// Deletes by id after first checking that the refund exists, so an unknown id returns
        /// early and DeleteAsync is never called for it.
        /// </summary>
        public async Task<ResponseDto<string>> DeleteRefundAsync(Guid id, CancellationToken cancellationToken)
        {
            try
            {
                var refund = await _RefunRepository.GetByIdAsync(id, cancellationToken: cancellationToken);

                if (refund is null)
                {
                    return new ResponseDto<string>
                    {
                        Status = 404,
                        Message = "Refund not found!",
                        Data = null
                    };
                }

                // The delete is passed the id, not the entity loaded above. The existence check
                // only decides whether to proceed.
                await _RefunRepository.DeleteAsync(id);
                // The commit follows the delete and uses the caller's token.
                await _unitOfWork.SaveChangesAsync(cancellationToken);

                // On success Data holds a fixed confirmation string, not the deleted entity.
                return new ResponseDto<string>
                {
                    Status = 200,
                    Message = "Refund deleted successfully.",
                    Data = "Refund has been successfully deleted."
                };
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during Delete Refund.");

                return new ResponseDto<string>
                {
                    Status = 408,
                    Message = "Operation timed out."
                };
            }
            catch (Exception ex)
            {
                _logger.Error("An error occurred while deleting the Refund: " + ex.Message);

                return new ResponseDto<string>
                {
                    Status = 500,
                    Message = "An error occurred while deleting the Refund: " + ex.Message,
                    Data = null
                };
            }
        }

        /// <summary>
        /// Returns the kitchen repository's KitchenBasicViewModel list as it is, with no mapping
        /// step and no empty-list check.
        /// </summary>
        public async Task<ResponseDto<List<KitchenBasicViewModel>>> GetAllKitchensByNameAsync(CancellationToken cancellationToken)
        {
            try
            {
                // The repository returns view models directly, so the mapper is not involved here.
                var kitchenPs = await _kitchenRepository.GetKitchenByNamesAsync(cancellationToken);
                return new ResponseDto<List<KitchenBasicViewModel>>
                {
                    Status = 200,
                    Message = "Refund retrieved successfully.",
                    Data = kitchenPs
                };
            }
            catch (OperationCanceledException)
            {
                // On cancellation the response leaves Data unset.
                _logger.Error("Operation was canceled during Get Refund.");

                return new ResponseDto<List<KitchenBasicViewModel>>
                {
                    Status = 200,
                    Message = "Operation timed out."
                };
            }
            catch (Exception ex)
            {
                // Any other failure returns status 500 with the exception message and null Data.
                _logger.Error("Operation was canceled during Refund Getting.");

                return new ResponseDto<List<KitchenBasicViewModel>>
                {
                    Status = 500,
                    Message = "An error occurred while retrieving Refund: " + ex.Message,
                    Data = null
                };
            }
        }
    }
}
