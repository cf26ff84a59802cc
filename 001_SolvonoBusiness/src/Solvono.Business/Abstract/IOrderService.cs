/*
 * Declares order lookup, fetching details by an order id passed as a string.
 */
using Solvono.DataObject.DTOs.Order;
using Solvono.DataObject.DTOs.Response;

namespace Solvono.Business.Abstract;

public interface IOrderService
{
    Task<ResponseDto<OrderDetailsViewModel>> GetOrderDetailsAsync(string OrderId,
        CancellationToken cancellationToken = default);
}
