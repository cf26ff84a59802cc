/*
 * Admin-facing customer operations: a filtered, sorted and paged customer list, one customer's
 * details with order counts and spending over a date range, status changes and blocking, and the
 * current user's column settings for the customer list. Each method gets what it needs from the
 * repositories and returns either a result or an HTTP status with a message through Answer or
 * Paged. Any exception becomes Failed with the method's name. Status and block changes write the
 * customer and its user together and persist through the unit of work, while column changes
 * persist through the customer repository.
 */
using System.Linq.Expressions;
using Solvono.Business.Abstract;
using Solvono.DataObject.DTOs.Customer;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.SuperAdmin.Customer;
using Solvono.DataObject.Entities;
using Solvono.Shared.Enums;
using Solvono.Shared.Models.Pagination;
using Microsoft.AspNetCore.Http;

namespace Solvono.Business.Concrete;

// The admin's side of customers: list, details, status, block and the list's columns
public partial class CustomerService : BaseService, ICustomerService
{
    #region Admin

    /// <summary>
    /// Filters combine as follows: status All keeps every status, and a search applies only when
    /// key parses case-insensitively as a SearchAll value and search is not blank. Sorting defaults
    /// to newest join first, and a leading '-' flips the direction, so '-name' sorts by name
    /// descending and 'email' sorts by email ascending.
    /// </summary>
    public async Task<ResponseDto<Response<List<CustomerViewModel>>>> GetAllCustomersAsync(PaginationFilter filter, GlobalEnums.UserStatus status, string key, string search, string sorting, CancellationToken cancellationToken = default)
    {
        try
        {
            var userId = await CurrentUserIdAsync(cancellationToken);
            if (userId is null)
                return Answer<Response<List<CustomerViewModel>>>(StatusCodes.Status401Unauthorized, "Invalid user ID format!");

            // The admin's user record is loaded only for its time zone; a missing user leaves the
            // join dates in UTC.
            var user = await _userRepository.GetById(userId.Value, cancellationToken);
            var validFilter = new PaginationFilter(filter.PageNumber, filter.PageSize);

            // With no usable search, only this status test applies; a key such as Date, which has
            // no search case below, also leaves it unchanged.
            Expression<Func<Customer, bool>> predicate = customer => status == GlobalEnums.UserStatus.All || customer.User.Status == status;
            if (Enum.TryParse<GlobalEnums.SearchAll>(key, true, out var searchAll) && !string.IsNullOrWhiteSpace(search))
            {
                // Each case repeats the status test inside its own lambda, so the search narrows
                // the status filter rather than replacing it.
                switch (searchAll)
                {
                    case GlobalEnums.SearchAll.Email:
                        predicate = c => (status == GlobalEnums.UserStatus.All || c.User.Status == status) && c.User.Email.Contains(search);
                        break;
                    case GlobalEnums.SearchAll.Name:
                        predicate = c => (status == GlobalEnums.UserStatus.All || c.User.Status == status) && c.User.Name.Contains(search);
                        break;
                    case GlobalEnums.SearchAll.PhoneNumber:
                        predicate = c => (status == GlobalEnums.UserStatus.All || c.User.Status == status) && c.PhoneNumber.Contains(search);
                        break;
                    case GlobalEnums.SearchAll.SolvonoNumber:
                        predicate = c => (status == GlobalEnums.UserStatus.All || c.User.Status == status) && c.User.SolvonoNumber.Contains(search);
                        break;
                }
            }

            Func<IQueryable<Customer>, IOrderedQueryable<Customer>> orderBy = query => query.OrderByDescending(c => c.User.CreatedAt);
            if (!string.IsNullOrWhiteSpace(sorting))
            {
                bool isDescending = sorting.StartsWith("-");
                // Text that doesn't parse, or a SearchAll value without a sort case, keeps the
                // default newest-first order.
                if (Enum.TryParse<GlobalEnums.SearchAll>(isDescending ? sorting.Substring(1) : sorting, true, out var sortOption))
                {
                    orderBy = sortOption switch
                    {
                        GlobalEnums.SearchAll.Name => isDescending ? query => query.OrderByDescending(c => c.User.Name) : query => query.OrderBy(c => c.User.Name),
                        GlobalEnums.SearchAll.Email => isDescending ? query => query.OrderByDescending(c => c.User.Email) : query => query.OrderBy(c => c.User.Email),
                        GlobalEnums.SearchAll.Date => isDescending ? query => query.OrderByDescending(c => c.User.CreatedAt) : query => query.OrderBy(c => c.User.CreatedAt),
                        _ => orderBy
                    };
                }
            }

            // The predicate, ordering and page all go to one repository call, which returns the
            // page's customers together with a total for paging.
            var (customers, total) = await _customerRepository.GetAllCustomersWithCountAsync(predicate, orderBy, validFilter, true, cancellationToken);
            // Join dates are converted to the admin's local time only after the page is fetched,
            // so ordering by date was decided on UTC values.
            if (!string.IsNullOrEmpty(user?.TimeZone))
                customers.ForEach(c => c.JoiningDate = _timeZoneHelper.ConvertUtcToUserLocalTime(user.TimeZone, c.JoiningDate));
            return Paged((customers, total), validFilter, "Customers found", "Customers not found!");
        }
        catch (Exception ex)
        {
            return Failed<Response<List<CustomerViewModel>>>(ex, "GetAllCustomersAsync");
        }
    }

    /// <summary>
    /// The customer lookup fails first with 404, so no figures are computed for an unknown id.
    /// Otherwise spending and the three order counts each come from their own repository query, run
    /// one after another, and all use the same optional start and end dates.
    /// </summary>
    public async Task<ResponseDto<CustomerGetByIdViewModel>> GetCustomerAsync(Guid customerId, DateTime? startdate, DateTime? enddate, CancellationToken cancellationToken = default)
    {
        try
        {
            var customer = await _customerRepository.GetCustomerAsync(customerId, cancellationToken);
            if (customer is null)
                return Answer<CustomerGetByIdViewModel>(StatusCodes.Status404NotFound, "Customer not found!");

            return Answer(StatusCodes.Status200OK, "Customer found", new CustomerGetByIdViewModel
            {
                Customer = customer,
                Spending = await _customerRepository.GetCustomerSpendingByIdAsync(customerId, startdate, enddate, cancellationToken),
                CompletedOrders = await _customerRepository.GetCompletedOrderByCustomerIdAsync(customerId, startdate, enddate, cancellationToken),
                PendingOrders = await _customerRepository.GetPendingOrderByCustomerIdAsync(customerId, startdate, enddate, cancellationToken),
                CancelledOrders = await _customerRepository.GetCancelledOrderByCustomerIdAsync(customerId, startdate, enddate, cancellationToken)
            });
        }
        catch (Exception ex)
        {
            return Failed<CustomerGetByIdViewModel>(ex, "GetCustomerAsync");
        }
    }

    public async Task<ResponseDto<UpdateCustomerStatusDto>> UpdateCustomerStatusAsync(Guid customerId, GlobalEnums.UserStatus status, CancellationToken cancellationToken)
    {
        try
        {
            var customer = await _customerRepository.GetCustomerWithUserAsync(customerId, false, cancellationToken);
            if (customer is null)
                return Answer<UpdateCustomerStatusDto>(StatusCodes.Status404NotFound, "Customer not found!");

            // Any status may be set here. Leaving Blocked clears who blocked and why, while
            // setting Blocked through this method keeps whatever block details were already
            // stored, since only BlockCustomer records them.
            customer.User.Status = status;
            // The user and the customer get one shared timestamp.
            customer.User.UpdatedAt = customer.UpdatedAt = DateTime.UtcNow;
            if (status != GlobalEnums.UserStatus.Blocked)
            {
                customer.BlockById = null;
                customer.BlockReason = null;
            }
            // There is no explicit update call: the changes to the loaded customer and user are
            // written by the unit of work's save.
            await _unitOfWork.SaveChangesAsync(cancellationToken);
            return Answer(StatusCodes.Status200OK, "Customer status updated successfully", new UpdateCustomerStatusDto { CustomerId = customerId, Status = status });
        }
        catch (Exception ex)
        {
            return Failed<UpdateCustomerStatusDto>(ex, "UpdateCustomerStatusAsync");
        }
    }

    /// <summary>
    /// Both the signed-in user and a non-blank reason are checked before the customer is loaded, so
    /// a bad request costs no lookup. The current user's id is stored as the one who blocked.
    /// </summary>
    public async Task<ResponseDto<UpdateCustomerStatusDto>> BlockCustomer(Guid customerId, BlockCustomerDto dto, CancellationToken cancellationToken)
    {
        try
        {
            var userId = await CurrentUserIdAsync(cancellationToken);
            if (userId is null)
                return Answer<UpdateCustomerStatusDto>(StatusCodes.Status401Unauthorized, "Invalid user ID format!");

            if (string.IsNullOrWhiteSpace(dto.BlockReason))
                return Answer<UpdateCustomerStatusDto>(StatusCodes.Status400BadRequest, "Block reason is required!");

            var customer = await _customerRepository.GetCustomerWithUserAsync(customerId, false, cancellationToken);
            if (customer is null)
                return Answer<UpdateCustomerStatusDto>(StatusCodes.Status404NotFound, "Customer not found!");

            customer.User.Status = GlobalEnums.UserStatus.Blocked;
            customer.BlockById = userId;
            customer.BlockReason = dto.BlockReason;
            customer.User.UpdatedAt = customer.UpdatedAt = DateTime.UtcNow;
            await _unitOfWork.SaveChangesAsync(cancellationToken);
            return Answer(StatusCodes.Status200OK, "Customer blocked successfully",
                new UpdateCustomerStatusDto { CustomerId = customerId, Status = GlobalEnums.UserStatus.Blocked, BlockReason = dto.BlockReason });
        }
        catch (Exception ex)
        {
            return Failed<UpdateCustomerStatusDto>(ex, "BlockCustomer");
        }
    }

    #endregion

    #region Columns

    /// <summary>
    /// Column settings are keyed by the signed-in user, not by a customer; a user without a stored
    /// settings row gets 404 rather than defaults.
    /// </summary>
    public async Task<ResponseDto<GetCustomerColumnDto>> GetCustomerColumnByUserIdAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var userId = await CurrentUserIdAsync(cancellationToken);
            if (userId is null)
                return Answer<GetCustomerColumnDto>(StatusCodes.Status401Unauthorized, "Invalid user ID format!");

            var columns = await _customerRepository.GetCustomerColumnsAsync(userId.Value, cancellationToken);
            if (columns is null)
                return Answer<GetCustomerColumnDto>(StatusCodes.Status404NotFound, "Customer Column not found.");

            return Answer(StatusCodes.Status200OK, "Customer Column retrieved successfully.", _mapper.Map<GetCustomerColumnDto>(columns));
        }
        catch (Exception ex)
        {
            return Failed<GetCustomerColumnDto>(ex, "GetCustomerColumnByUserIdAsync");
        }
    }

    public async Task<ResponseDto<CustomerColumnDto>> UpdateCustomerColumnAsync(CustomerColumnDto CustomerColumn, CancellationToken cancellationToken)
    {
        try
        {
            var userId = await CurrentUserIdAsync(cancellationToken);
            if (userId is null)
                return Answer<CustomerColumnDto>(StatusCodes.Status401Unauthorized, "Invalid user ID format!");

            // Settings are only updated here, never created, so the row must already exist.
            var columns = await _customerRepository.GetCustomerColumnsAsync(userId.Value, cancellationToken);
            if (columns is null)
                return Answer<CustomerColumnDto>(StatusCodes.Status404NotFound, "No record found.");

            // The DTO's solvonoNum feeds the entity's solvonoNumber; the other five fields match
            // by name.
            columns.solvonoNumber = CustomerColumn.solvonoNum;
            columns.Name = CustomerColumn.Name;
            columns.Email = CustomerColumn.Email;
            columns.PhoneNumber = CustomerColumn.PhoneNumber;
            columns.FormattedJoiningDate = CustomerColumn.FormattedJoiningDate;
            columns.OtpVerified = CustomerColumn.OtpVerified;
            // This saves through the customer repository rather than the unit of work, and the
            // reply is mapped from the updated entity.
            await _customerRepository.CustomerColumnsUpdateAsync(columns, cancellationToken);

            return Answer(StatusCodes.Status200OK, "Customer Column updated sucessfully", _mapper.Map<CustomerColumnDto>(columns));
        }
        catch (Exception ex)
        {
            return Failed<CustomerColumnDto>(ex, "UpdateCustomerColumnAsync");
        }
    }

    #endregion
}
