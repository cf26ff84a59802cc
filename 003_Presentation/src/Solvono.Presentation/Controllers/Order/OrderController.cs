/*
 * Serves GET order/order-details to callers passing the AppUsersPolicy authorization policy,
 * handing the order id and cancellation token to the order service and returning its ResponseDto
 * unchanged.
 */
using Microsoft.AspNetCore.Authorization;

namespace Solvono.Presentation.Controllers.Order
{
    [Authorize("AppUsersPolicy")]
    [Route("order")]
    [ApiController]
    public class OrderController : ControllerBase
    {
        private readonly IOrderService _orderService;

        #region Constructor
        public OrderController(IOrderService orderService)
        {
            _orderService = orderService;
        }
        #endregion
        #region Order Details
        /// <summary>
        /// This EndPoint is to get order details
        /// </summary>
        [HttpGet("order-details")]
        public Task<ResponseDto<OrderDetailsViewModel>> GetOrderDetailsAsync(string OrderId, CancellationToken cancellationToken)
        {
            // OrderId has no source attribute; being a simple type under ApiController, it binds
            // from the query string.
            return _orderService.GetOrderDetailsAsync(OrderId, cancellationToken);
        }
        #endregion
    }
}
