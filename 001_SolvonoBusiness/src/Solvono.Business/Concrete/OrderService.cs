/*
 * Looks up one order's details for the user named in the current JWT and wraps the outcome in a
 * ResponseDto with an HTTP-style status code. The token's user ID is parsed as a GUID and mapped
 * to a customer ID. The order repository is then queried with that customer ID and the requested
 * order ID. The token reader and logger come from BaseService.
 */
using AutoMapper;
using Solvono.Business.Abstract;
using Solvono.Business.Abstract.JwtToken;
using Solvono.DataObject.DTOs.Order;
using Solvono.DataObject.DTOs.Response;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Abstract.UnitOfWork;
using Solvono.Shared.Helpers.TimeZoneHelper;
using Serilog;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Solvono.Business.Concrete;

public class OrderService : BaseService, IOrderService
{
    private readonly IOrderRepository _orderRepository;
    private readonly ICustomerRepository _customerRepository;
    public OrderService(IOrderRepository orderRepository, ICustomerRepository customerRepository, IUnitOfWork unitOfWork, IJwtToken jwtToken, IMapper mapper, ITimeZoneHelper timeZoneHelper, Serilog.ILogger logger)
            :
        base(unitOfWork, jwtToken, mapper, timeZoneHelper, logger)
    {
        _orderRepository = orderRepository;
        _customerRepository = customerRepository;

    }
    public async Task<ResponseDto<OrderDetailsViewModel>> GetOrderDetailsAsync(string OrderId, CancellationToken cancellationToken = default)
    {
        ResponseDto<OrderDetailsViewModel> response = new ResponseDto<OrderDetailsViewModel>();

        try
        {
            var userId = await _jwtToken.ExtractUserId(cancellationToken);

            // A user ID that is not a valid GUID returns status 401 with null data before any
            // repository call is made.
            if (!Guid.TryParse(userId, out Guid parsedUserId))
            {
                _logger.Error($"\n\n Update GetOrderDetailsAsync Invalid GUID! UserId: {userId}");
                response.Status = 401;
                response.Message = "Invalid user ID format!";
                response.Data = null;
                return response;
            }

            // The customer ID can be null and is passed to the order query unchanged.
            Guid? customerId = await _customerRepository.GetCustomerIdByUserIdAsync(parsedUserId, cancellationToken);
            var orderDetails = await _orderRepository.GetOrderDetailsAsync(customerId, OrderId, cancellationToken);

            response.Data = orderDetails ?? null;
            response.Status = 200;
            // A missing order still gives status 200 and null data. Only the message tells "found"
            // from "not found".
            response.Message = orderDetails != null ? "Order details retrieved successfully" : "Order not found";
        }
        catch (OperationCanceledException)
        {
            // Cancellation is reported as 408 instead of going to the general handler, so this
            // catch has to stay above the Exception catch.
            _logger.Error("Operation was canceled during GetOrderDetailsAsync.");
            response.Status = 408;
            response.Message = "Operation timed out.";
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "An unexpected error occurred during GetOrderDetailsAsync.");
            response.Status = 500;
            response.Message = "An unexpected error occurred." + ex.Message;
        }

        return response;
    }

}
