/*
 * Serves the tax records for listing, adding, changing status, editing and deleting, and returns
 * each result inside a ResponseDto with an HTTP-style status code and message rather than
 * throwing. Every public method first reads the caller's id from the JWT through _jwtToken and
 * stops with 401 if that value is not a GUID. Writes are staged through the tax repository and
 * persisted only when _unitOfWork.SaveChangesAsync runs afterwards. In every method, a
 * cancellation becomes 408 and any other exception becomes 500, with the exception message
 * appended to the response message.
 */
using AutoMapper;
using Microsoft.AspNetCore.Http;
using Solvono.Business.Abstract.JwtToken;
using System.Net;
using Solvono.DataObject.DTOs.Tax;
using Solvono.DataObject.Entities;
using Solvono.Business.Abstract.SuperAdmin;
using Solvono.Infrastructure.Repositories.Abstract.UnitOfWork;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Shared.Helpers;
using Solvono.Shared.Models.Pagination;
using Solvono.Shared.Helpers.Pagination;
using Solvono.Shared.Helpers.TimeZoneHelper;
using Serilog;
using Microsoft.EntityFrameworkCore;
using Solvono.DataObject.DTOs.Response;

namespace Solvono.Business.Concrete.SuperAdmin;

/// <summary>
/// The constructor passes the unit of work, JWT reader, mapper, time zone helper and logger to
/// BaseService, which exposes them here as _unitOfWork, _jwtToken, _mapper, _timeZoneHelper and
/// _logger.
/// </summary>
public class TaxService : BaseService, ITaxService
{
    /// <summary>
    /// Reads Tax entities and stages adds, updates and deletes on them.
    /// </summary>
    private ITaxRepository _TaxRepository;
    /// <summary>
    /// Used only by UpdateTaxAsync to look up the caller's time zone.
    /// </summary>
    private IUserRepository _userRepository;
    /// <summary>
    /// Turns a page of rows and the total row count into paging metadata.
    /// </summary>
    private readonly IPaginationHelper _paginationHelper;

    public TaxService(ITaxRepository TaxRepository, IUserRepository userRepository, IPaginationHelper paginationHelper,
        IUnitOfWork unitOfWork, IMapper mapper, ITimeZoneHelper timeZoneHelper, IJwtToken jwtToken, ILogger logger)
        : base(unitOfWork, jwtToken, mapper, timeZoneHelper, logger)
    {
        _TaxRepository = TaxRepository;
        _userRepository = userRepository;
        _paginationHelper = paginationHelper;
    }

    /// <summary>
    /// Returns one page of taxes, newest first, optionally filtered by a search key and text; an
    /// empty page still gives status 200.
    /// </summary>
    public async Task<ResponseDto<Response<List<TaxesViewModel>>>> GetTaxesAsync(PaginationFilter filter, string key, string search, CancellationToken cancellationToken)
    {
        try
        {
            var userIdExtracted = await _jwtToken.ExtractUserId(cancellationToken);
            // When parsing fails, UserId holds Guid.Empty, so the log line shows the empty GUID
            // and not the raw token value.
            if (!Guid.TryParse(userIdExtracted, out Guid UserId))
            {
                _logger.Error($@"

 GetAllTaxesAsync Invalid GUID! UserId: {UserId}");
                var notFoundResult = new ResponseDto<Response<List<TaxesViewModel>>>
                {
                    Data = null,
                    Message = "Invalid user ID format!",
                    Status = (int)HttpStatusCode.Unauthorized
                };
                return notFoundResult;
            }
            // From here on the page number and size come from validFilter, for both the query and
            // the returned metadata.
            var validFilter = new PaginationFilter(filter.PageNumber, filter.PageSize);

            // Stays null when key does not parse as SearchAll, when search is blank, or when the
            // key is a member with no case below, so the query is unfiltered.
            System.Linq.Expressions.Expression<Func<Tax, bool>>? searchExpression = null;

            // The ordering is the same for every request: most recent CreatedAt first.
            Func<IQueryable<Tax>, IOrderedQueryable<Tax>> orderByClause = (query) => { return query.OrderByDescending(k => k.CreatedAt); };
            // The key is matched case-insensitively, so "taxname" selects TaxName; Enum.TryParse
            // also accepts numeric strings that match a member's value.
            if (Enum.TryParse<Solvono.Shared.Enums.GlobalEnums.SearchAll>(key, ignoreCase: true, out var searchKeyEnum) && !string.IsNullOrWhiteSpace(search))
            {
                switch (searchKeyEnum)
                {
                    case Solvono.Shared.Enums.GlobalEnums.SearchAll.TaxName:
                        // Matches the search text anywhere inside the tax's own name.
                        searchExpression = k => k.Name.Contains(search);
                        break;
                    case Solvono.Shared.Enums.GlobalEnums.SearchAll.Name:
                        // Matches against the name of the user linked to the tax, not the tax
                        // name.
                        searchExpression = k => k.User.Name.Contains(search);
                        break;
                }
            }

            // The repository returns the requested page together with the total count of matching
            // rows, which the paging math needs.
            var (Taxes, totalCount) = await _TaxRepository
                .GetTaxesAsync(searchExpression, orderByClause, validFilter.PageNumber, validFilter.PageSize, true, cancellationToken);

            // The helper works out totalPages, hasPrevious and hasNext from totalCount and
            // validFilter; for example, 25 rows at page size 10 give 3 pages.
            var pagedResponse = _paginationHelper.CreatePagedResponse(Taxes, validFilter, totalCount);

            // Copies the helper's figures but takes currentPage and pageSize directly from
            // validFilter.
            var response = new Response<List<TaxesViewModel>>
            {
                ResponseData = pagedResponse.ResponseData,
                currentPage = validFilter.PageNumber,
                pageSize = validFilter.PageSize,
                totalCount = pagedResponse.totalCount,
                totalPages = pagedResponse.totalPages,
                hasPrevious = pagedResponse.hasPrevious,
                hasNext = pagedResponse.hasNext,
            };

            // Status is 200 whether or not rows were found; only the message tells the two cases
            // apart.
            var result = new ResponseDto<Response<List<TaxesViewModel>>>
            {
                Data = response,
                Message = response.ResponseData.Any() ? "Taxes found" : "Taxes not found!",
                Status = 200
            };

            return result;
        }
        catch (OperationCanceledException)
        {
            // This catch must sit before the general Exception catch, because
            // OperationCanceledException derives from Exception and C# rejects a base-type catch
            // placed ahead of it.
            _logger.Error("Operation was canceled during All Taxes.");
            return new ResponseDto<Response<List<TaxesViewModel>>>
            {
                Status = 408,
                Message = "Operation timed out.",
                Data = null
            };
        }
        catch (Exception ex)
        {
            _logger.Error("An error occurred while retrieving Taxes: " + ex.Message);
            return new ResponseDto<Response<List<TaxesViewModel>>>
            {
                Status = 500,
                Message = "An error occurred while retrieving Taxes: " + ex.Message,
                Data = null
            };
        }

    }

    /// <summary>
    /// Creates a tax owned by the caller, unless a tax with the same name already exists, and
    /// returns the new record's Id.
    /// </summary>
    public async Task<ResponseDto<Guid>> AddTaxAsync(AddTaxDto addTaxDto, CancellationToken cancellationToken)
    {
        var response = new ResponseDto<Guid>();

        try
        {
            var userIdExtracted = await _jwtToken.ExtractUserId(cancellationToken);
            // The initial value is always overwritten by TryParse's out parameter.
            Guid UserId = new();

            if (!Guid.TryParse(userIdExtracted, out UserId))
            {
                _logger.Error($@"

 AddTaxAsync Invalid GUID! UserId: {UserId}");
                response.Status = (int)HttpStatusCode.Unauthorized;
                response.Message = "Invalid user ID format!";
                return response;
            }

            // The duplicate check is exact equality on Name against the requested name.
            System.Linq.Expressions.Expression<Func<Solvono.DataObject.Entities.Tax, bool>> expression = (query) => query.Name == addTaxDto.Name;
            var taxExists = await _TaxRepository.GetHasAnyAsync(expression, cancellationToken);
            // A duplicate returns 400 and nothing is added.
            if (taxExists)
            {
                response.Status = (int)HttpStatusCode.BadRequest;
                response.Message = "Tax already exist!";
                return response;
            }
            // AutoMapper builds the entity from the DTO; UserId is set afterwards because it comes
            // from the token, not the request.
            var Tax = _mapper.Map<Solvono.DataObject.Entities.Tax>(addTaxDto);
            Tax.UserId = UserId;
            await _TaxRepository.AddAsync(Tax, cancellationToken);
            // Without this call the staged add is never persisted.
            await _unitOfWork.SaveChangesAsync(cancellationToken);

            // Read after the save, so the caller receives the Id of the stored record.
            response.Data = Tax.Id;
            response.Status = (int)HttpStatusCode.OK;
            response.Message = "Tax added successfully.";
        }
        catch (OperationCanceledException)
        {
            _logger.Error("Operation was canceled during AddTaxAsync.");
            response.Status = (int)HttpStatusCode.RequestTimeout;
            response.Message = "Operation timed out.";
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "An unexpected error occurred during AddTaxAsync.");
            response.Status = (int)HttpStatusCode.InternalServerError;
            response.Message = "An unexpected error occurred." + ex.Message;
        }

        return response;
    }

    /// <summary>
    /// Switches a tax's IsActive flag and rejects requests that would leave it unchanged.
    /// </summary>
    public async Task<ResponseDto<string>> UpdateTaxStatusAsync(UpdateTaxStatusDto updateTaxStatusDto, CancellationToken cancellationToken)
    {
        var response = new ResponseDto<string>();

        try
        {
            var userIdExtracted = await _jwtToken.ExtractUserId(cancellationToken);
            Guid UserId = new();

            if (!Guid.TryParse(userIdExtracted, out UserId))
            {
                _logger.Error($@"

 UpdateTaxStatus Invalid GUID! UserId: {UserId}");
                response.Status = (int)HttpStatusCode.Unauthorized;
                response.Message = "Invalid user ID format!";
                response.Data = null;
                return response;
            }
            var taxRecord = await _TaxRepository.GetByIdAsync(updateTaxStatusDto.Id, cancellationToken: cancellationToken);
            // A missing tax returns 400 here, while DeleteTaxAsync uses 409 for the same case.
            if (taxRecord == null)
            {
                response.Data = null;
                response.Status = (int)HttpStatusCode.BadRequest;
                response.Message = "Tax not found!";
                return response;
            }
            // If the requested value equals the stored one, the method returns 400 and writes
            // nothing, so UpdatedAt keeps its old value.
            if (taxRecord.IsActive == updateTaxStatusDto.IsActive)
            {
                response.Data = null;
                response.Status = (int)HttpStatusCode.BadRequest;
                response.Message = "Status is already the same!";
                return response;
            }
            taxRecord.IsActive = updateTaxStatusDto.IsActive;
            // Timestamps are stored in UTC; UpdateTaxAsync converts them to local time only for
            // display.
            taxRecord.UpdatedAt = DateTime.UtcNow;
            await _TaxRepository.UpdateAsync(taxRecord, cancellationToken);
            await _unitOfWork.SaveChangesAsync(cancellationToken);
            response.Status = (int)HttpStatusCode.OK;
            response.Message = "Tax status updated sucessfully";
        }
        catch (OperationCanceledException)
        {
            _logger.Error("Operation was canceled during UpdateTaxStatus.");
            response.Status = (int)HttpStatusCode.RequestTimeout;
            response.Message = "Operation timed out.";
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "An unexpected error occurred during UpdateTaxStatus.");
            response.Status = (int)HttpStatusCode.InternalServerError;
            response.Message = "An unexpected error occurred." + ex.Message;
        }

        return response;
    }

    /// <summary>
    /// Applies a partial edit in which any null field in the DTO keeps its stored value, then
    /// returns the new name, percentage and, when the user has a time zone, the local update time.
    /// </summary>
    public async Task<ResponseDto<UpdateTaxViewModel>> UpdateTaxAsync(UpdateTaxDto udpateTaxDto, CancellationToken cancellationToken)
    {
        var response = new ResponseDto<UpdateTaxViewModel>();

        try
        {
            var userIdExtracted = await _jwtToken.ExtractUserId(cancellationToken);
            Guid UserId = new();

            if (!Guid.TryParse(userIdExtracted, out UserId))
            {
                _logger.Error($@"

 UpdateTaxAsync Invalid GUID! UserId: {UserId}");
                response.Status = (int)HttpStatusCode.Unauthorized;
                response.Message = "Invalid user ID format!";
                response.Data = null;
                return response;
            }
            var taxRecord = await _TaxRepository
                .GetByIdAsync(udpateTaxDto.Id, cancellationToken: cancellationToken);

            if (taxRecord == null)
            {
                response.Data = null;
                response.Status = (int)HttpStatusCode.BadRequest;
                response.Message = "Tax not found!";
                return response;
            }
            // For example, Name null and Percentage 5 changes only the percentage; IsActive
            // follows the same rule.
            taxRecord.Name = udpateTaxDto.Name ?? taxRecord.Name;
            taxRecord.Percentage = udpateTaxDto.Percentage ?? taxRecord.Percentage;
            taxRecord.IsActive = udpateTaxDto.IsActive ?? taxRecord.IsActive;
            // Refreshed on every successful call, even when all DTO fields are null and nothing
            // else changes.
            taxRecord.UpdatedAt = DateTime.UtcNow;
            await _TaxRepository.UpdateAsync(taxRecord, cancellationToken);
            await _unitOfWork.SaveChangesAsync(cancellationToken);
            // The returned view model carries Name and Percentage but not IsActive.
            var updatedData = new UpdateTaxViewModel
            {
                Name = taxRecord.Name,
                Percentage = taxRecord.Percentage,
            };
            // The time zone is looked up for the caller from the token, not for the tax's owner.
            var userTimeZone = await _userRepository.GetUserTimeZoneAsync(UserId, cancellationToken);
            // Without a stored time zone, UpdatedAt stays unset in the response, but the edit is
            // already saved.
            if (userTimeZone != null)
                updatedData.UpdatedAt = _timeZoneHelper.ConvertUtcToUserLocalTime(userTimeZone, taxRecord.UpdatedAt).ToString("dd/MM/yyyy HH:mm:ss");
            response.Status = (int)HttpStatusCode.OK;
            response.Message = "Tax updated sucessfully";
            response.Data = updatedData;
        }
        catch (OperationCanceledException)
        {
            _logger.Error("Operation was canceled during UpdateTaxAsync.");
            response.Status = (int)HttpStatusCode.RequestTimeout;
            response.Message = "Operation timed out.";
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "An unexpected error occurred during UpdateTaxAsync.");
            response.Status = (int)HttpStatusCode.InternalServerError;
            response.Message = "An unexpected error occurred." + ex.Message;
        }

        return response;
    }
    /// <summary>
    /// Removes a tax by Id after confirming it exists through GetTaxAsync.
    /// </summary>
    public async Task<ResponseDto<string>> DeleteTaxAsync(Guid Id, CancellationToken cancellationToken)
    {
        var response = new ResponseDto<string>();

        try
        {
            var userIdExtracted = await _jwtToken.ExtractUserId(cancellationToken);
            Guid UserId = new();

            if (!Guid.TryParse(userIdExtracted, out UserId))
            {
                _logger.Error($@"

 DeleteTaxAsync Invalid GUID! UserId: {UserId}");
                response.Status = (int)HttpStatusCode.Unauthorized;
                response.Message = "Invalid user ID format!";
                response.Data = null;
                return response;
            }
            var taxRecord = await _TaxRepository.GetTaxAsync(Id, cancellationToken);
            // A missing tax returns 409 Conflict and no delete is attempted.
            if (taxRecord == null)
            {
                response.Data = null;
                response.Status = (int)HttpStatusCode.Conflict;
                response.Message = "Tax not found!";
                return response;
            }
            // The deletion is staged by Id and takes effect only when the following
            // SaveChangesAsync commits it.
            await _TaxRepository.DeleteAsync(Id, cancellationToken);
            await _unitOfWork.SaveChangesAsync(cancellationToken);
            response.Status = (int)HttpStatusCode.OK;
            response.Message = "Tax deleted sucessfully.";
            response.Data = null;
        }
        catch (OperationCanceledException)
        {
            _logger.Error("Operation was canceled during DeleteTaxAsync.");
            response.Status = (int)HttpStatusCode.RequestTimeout;
            response.Message = "Operation timed out.";
        }
        catch (Exception ex)
        {
            // The exception object is logged in full, while the response carries only its message.
            _logger.Error(ex, "An unexpected error occurred during DeleteTaxAsync.");
            response.Status = (int)HttpStatusCode.InternalServerError;
            response.Message = "An unexpected error occurred." + ex.Message;
        }

        return response;
    }
}
