/*
 * Exposes the rider-facing HTTP API under /rider. Every action is a thin pass-through: ASP.NET
 * Core binds the request into the listed parameters, the action calls the matching IRiderService
 * method, and the service's task is returned as is. Results, the status carried in ResponseDto,
 * and any exceptions therefore all come from the service. The controller holds no state beyond the
 * injected service, and no parameter names a rider. Each CancellationToken is bound by ASP.NET
 * Core to the request's abort signal, so the service can stop when the client disconnects.
 */
using Solvono.Business.Abstract;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Notifcation;
using Solvono.DataObject.DTOs.Order;
using Solvono.DataObject.DTOs.Rider;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.Review;
using Solvono.DataObject.DTOs.Stripe;
using Solvono.Shared.Enums;
using Solvono.Shared.Models.Pagination;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Dynamic;
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.Presentation.Controllers.Rider
{
    /// <summary>
    /// The policy sits on the class and no action overrides it, so a caller who fails RiderPolicy
    /// is rejected before any service call is made.
    /// </summary>
    [Authorize(Policy = "RiderPolicy")]
    [Route("rider")]
    [ApiController]
    public class RiderController : ControllerBase
    {
        private readonly IRiderService _riderService;
        public RiderController(IRiderService riderService)
        {
            _riderService = riderService;
        }

        // POST
        [HttpPost("document")]
        public Task<ResponseDto<DocumentViewModel>> AddDocument([FromForm] AddDocumentDto addDocumentDto, CancellationToken cancellationToken)
        {
            // The DTO is read from form fields, multipart or URL-encoded, which is what lets file
            // parts travel with the other values.
            return _riderService.AddDocumentAsync(addDocumentDto, cancellationToken);
        }

        /// <summary>
        /// Scalar inputs such as this account id and the amounts below come from the query string.
        /// Key matching is case-insensitive, so stripeAccountId=... binds to StripeAccountId.
        /// </summary>
        [HttpPost("stripe-account")]
        public Task<ResponseDto<string>> StripeAccount([FromQuery] string StripeAccountId, CancellationToken cancellationToken)
        {
            return _riderService.AddStripeAccountAsync(StripeAccountId, cancellationToken);
        }

        [HttpPost("top-up")]
        public Task<ResponseDto<TopupPymentSheetViewModel>> TopUp([FromQuery] decimal Amount, CancellationToken cancellationToken)
        {
            return _riderService.TopUpAsync(Amount, cancellationToken);
        }

        [HttpPost("withdraw")]
        public Task<ResponseDto<string>> WithdrawAmount([FromQuery] decimal Amount, CancellationToken cancellationToken)
        {
            return _riderService.WithdrawAmountAsync(Amount, cancellationToken);
        }

        /// <summary>
        /// Unlike its neighbours, this action awaits the call and reads its PaymentRequestDto from
        /// the JSON body rather than the query string.
        /// </summary>
        [HttpPost("payOut-wallet")]
        public async Task<ResponseDto<string>> PayOut([FromBody] PaymentRequestDto dto, CancellationToken cancellationToken)
            => await _riderService.PayOutFromSolvonoWallet(dto, cancellationToken);

        [HttpPost("order-complete")]
        public Task<ResponseDto<string>> MarkOrderComplete([FromForm] CompleteRiderOrderDto completeRiderOrderDto, CancellationToken cancellationToken)
        {
            return _riderService.MarkOrderCompleteAsync(completeRiderOrderDto, cancellationToken);
        }


        /// <summary>
        /// Both review routes bind the same RiderCustomerReviewDto from the JSON body. This one
        /// calls AddReviewToCustomerAsync and the next calls AddCustomerReviewAsync.
        /// </summary>
        [HttpPost("add-review-to-customer")]
        public Task<ResponseDto<string>> AddReviewToCustomer([FromBody] RiderCustomerReviewDto review, CancellationToken cancellationToken)
        {
            return _riderService.AddReviewToCustomerAsync(review, cancellationToken);
        }

        [HttpPost("add-customer-review")]
        public Task<ResponseDto<string>> AddCustomerReview([FromBody] RiderCustomerReviewDto review, CancellationToken cancellationToken)
        {
            return _riderService.AddCustomerReviewAsync(review, cancellationToken);
        }

        /// <summary>
        /// A malformed Guid fails binding, and [ApiController] answers with 400 before the service
        /// runs.
        /// </summary>
        [HttpDelete("document")]
        public Task<ResponseDto<string>> DeleteDocument([FromQuery] Guid DocumentId, CancellationToken cancellationToken)
        {
            return _riderService.DeleteDocumentAsync(DocumentId, cancellationToken);
        }

        [HttpPut("online-status")]
        public Task<ResponseDto<bool>> UpdateOnlineStatus([FromQuery] bool Status, CancellationToken cancellationToken)
        {
            return _riderService.UpdateOnlineStatusAsync(Status, cancellationToken);
        }


        /// <summary>
        /// Personal info, the document update and PUT /rider all return ExpandoObject, so the JSON
        /// shape is whatever properties the service adds at run time.
        /// </summary>
        [HttpPut("personal-info")]
        public Task<ResponseDto<ExpandoObject>> UpdateRiderPersonalInfo([FromForm] UpdateRiderPersonalInoDto updateRiderPersonalInoDto, CancellationToken cancellationToken)
        {
            return _riderService.UpdateRiderPersonalInfoAsync(updateRiderPersonalInoDto, cancellationToken);
        }

        [HttpPut("document-update")]
        public Task<ResponseDto<ExpandoObject>> UpdateRiderDocument([FromForm] UpdateRiderDocumentDto updateRiderDocumentDto, CancellationToken cancellationToken)
        {
            return _riderService.UpdateRiderDocumentAsync(updateRiderDocumentDto, cancellationToken);
        }

        /// <summary>
        /// There is no binding attribute here. Under [ApiController] a complex type is inferred as
        /// [FromBody], so the location update is read from JSON rather than from form or query.
        /// </summary>
        [HttpPut("addresses")]
        public Task<ResponseDto<ExpandoObject>> UpdateRiderAddresses(RiderLocationUpdateDto riderLocationUpdateDto, CancellationToken cancellationToken)
        {
            return _riderService.UpdateRiderAddressAsync(riderLocationUpdateDto, cancellationToken);
        }

        [HttpPut("order-cancel")]
        public Task<ResponseDto<string>> OrderCancel([FromQuery] Guid OrderId, CancellationToken cancellationToken)
        {
            return _riderService.OrderCancelAsync(OrderId, cancellationToken);
        }
        /// <summary>
        /// With no template, this maps to PUT /rider itself.
        /// </summary>
        [HttpPut]
        public Task<ResponseDto<UpdateRiderProfileViewModel>> UpdateRider([FromForm] UpdateRiderProfileDto updateRiderProfileDto, CancellationToken cancellationToken)
        {
            return _riderService.UpdateRiderAsync(updateRiderProfileDto, cancellationToken);
        }

       

        // GET
        [HttpGet("graph")]
        public Task<ExpandoObject> GetWorkGraph([FromQuery] TimePeriodFilter timePeriodFilter, CancellationToken cancellationToken)
        {
            // Returns a bare ExpandoObject with no ResponseDto wrapper, so callers receive the
            // service's object directly.
            return _riderService.GetWorkGraphAsync(timePeriodFilter, cancellationToken);
        }

        [HttpGet("me")]
        public Task<ResponseDto<ExpandoObject>> Me(CancellationToken cancellationToken)
        {
            return _riderService.GetMeAsync(cancellationToken);
        }

        [HttpGet("document")]
        public Task<ResponseDto<Shared.Models.Pagination.Response<List<DocumentViewModel>>>> GetDocuments([FromQuery] PaginationFilter filter, CancellationToken cancellationToken)
        {
            // Each PaginationFilter property binds from its own query key. The page comes back
            // wrapped twice, as Response<List<...>> inside ResponseDto.
            return _riderService.GetDocumentsAsync(filter, cancellationToken);
        }

        /// <summary>
        /// The route is spelled dasboard-counts, and notifications uses notificatons. These strings
        /// are the literal URLs, so changing either one changes the endpoint clients must call.
        /// </summary>
        [HttpGet("dasboard-counts")]
        public Task<ResponseDto<RiderDashboardCountsViewModel>> DashboardCounts(CancellationToken cancellationToken)
        {
            return _riderService.GetDashboardCountsAsync(cancellationToken);
        }

        [HttpGet("orders")]
        public Task<ResponseDto<Shared.Models.Pagination.Response<List<RiderOrdersViewModel>>>> RiderOrdersAsync([FromQuery] RiderOrdersDto riderOrdersDto, [FromQuery] PaginationFilter filter, CancellationToken cancellationToken)
        {
            return _riderService.GetRiderOrdersAsync(riderOrdersDto, filter, cancellationToken);
        }


        [HttpGet("current-order")]
        public Task<ResponseDto<RiderCurrentOrderViewModel>> CurrentOrder([FromQuery] Guid OrderId, CancellationToken cancellationToken)
        {
            return _riderService.GetCurrentOrderAsync(OrderId, cancellationToken);
        }

        [HttpGet("active-orders")]
        public Task<ResponseDto<List<TrackOrdersViewModel>>> ActiveOrdersAsync(CancellationToken cancellationToken)
        {
            return _riderService.GetActiveOrderAsync(cancellationToken);
        }

        [HttpGet("wallet-history")]
        public Task<ResponseDto<Shared.Models.Pagination.Response<List<WalletTransactionViewModel>>>> WalletHistory([FromQuery] DatesFilterDto datesFilterDto, [FromQuery] PaginationFilter filter, CancellationToken cancellationToken)
        {
            return _riderService.GetWalletHistoryAsync(datesFilterDto, filter, cancellationToken);
        }

        [HttpGet("notificatons")]
        public Task<ResponseDto<Shared.Models.Pagination.Response<List<RiderNotificationsViewModel>>>> NotificationsAsync([FromQuery] NotificationDto notificationDto, [FromQuery] PaginationFilter filter, CancellationToken cancellationToken)
        {
            return _riderService.GetNotificationsAsync(notificationDto, filter, cancellationToken);
        }

        [HttpPost("accept-order")]
        public Task<ResponseDto<RiderOrderNotificationDetailsViewModel>> AcceptOrder([FromQuery] Guid OrderId, CancellationToken cancellationToken)
        {
            return _riderService.AcceptOrderAsync(OrderId, cancellationToken);
        }

        /// <summary>
        /// Takes the same OrderId query value and returns the same view model type as accept-order,
        /// but it is wired to the separate service method AcceptOrderAsync1.
        /// </summary>
        [HttpPost("accept-order1")]
        public Task<ResponseDto<RiderOrderNotificationDetailsViewModel>> AcceptOrder1([FromQuery] Guid OrderId, CancellationToken cancellationToken)
        {
            return _riderService.AcceptOrderAsync1(OrderId, cancellationToken);
        }

        [HttpPost("out-for-delivery")]
        public Task<ResponseDto<RiderOrderNotificationDetailsViewModel>> OutforDelivery([FromQuery] Guid OrderId, CancellationToken cancellationToken)
        {
            return _riderService.OutforDeliveryAsync(OrderId, cancellationToken);
        }
    }
}
