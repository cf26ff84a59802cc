/*
 * Groups the public/ endpoints for food search, OTP, kitchens, content pages, order tracking and
 * wallet operations. Each action forwards its bound input and the request cancellation token to
 * the injected public service and returns that service's ResponseDto as is, so the actions do no
 * checks of their own. Unlike the order and payment-method controllers, the class carries no
 * Authorize attribute.
 */
namespace Solvono.Presentation.Controllers.Public
{
    [Route("public")]
    [ApiController]
    public class PublicController : ControllerBase
    {
        private readonly IPublicService _publicService;
        public PublicController(IPublicService publicService) {
            _publicService = publicService;
        }
        #region HomePage
        [HttpPost("find-foods")]
        public Task<ResponseDto<Response<List<FindFoodsViewModel>>>> FindFoodsAsync([FromBody] FindFoodDto findFoodDto, CancellationToken cancellationToken)
        {
            return _publicService.FindFoodsAsync(findFoodDto, cancellationToken);
        }
        /// <summary>
        /// The body binds as a single JSON string, so clients send a quoted string literal rather
        /// than an object.
        /// </summary>
        [HttpPost("send-otp")]
        public Task<ResponseDto<object>> SendOTP([FromBody] string to, CancellationToken cancellationToken)
        {
            return _publicService.SendOTP(to, cancellationToken);
        }
        /// <summary>
        /// KitchenId binds as a Guid, so a malformed id fails model binding and gets the
        /// ApiController automatic 400 before reaching the service.
        /// </summary>
        [HttpGet("kitchen-details")]
        public Task<ResponseDto<object>> KitchenDetails([FromQuery] Guid KitchenId, CancellationToken cancellationToken)
        {
            return _publicService.GetKitchenDetailsAsync(KitchenId, cancellationToken);
        }

        /// <summary>
        /// Paging values arrive as query parameters bound onto PaginationFilter, the same filter
        /// type used by banners, kitchens and categories.
        /// </summary>
        [HttpGet("faqs")]
        public Task<ResponseDto<Response<List<FaqsViewModel>>>> FAQs([FromQuery] PaginationFilter filter, CancellationToken cancellationToken)
        {
            return _publicService.GetFAQsAsync(filter,cancellationToken);
        }
        [HttpGet("banners")]
        public Task<ResponseDto<Response<List<BannerViewModel>>>> Banners([FromQuery] PaginationFilter filter, CancellationToken cancellationToken)
        {
            return _publicService.GetBannersAsync(filter, cancellationToken);
        }

        /// <summary>
        /// Unlike banners, this takes no filter and returns a plain list without the paged Response
        /// wrapper.
        /// </summary>
        [HttpGet("dashboard-banners")]
        public Task<ResponseDto<List<DashboardBannersViewModel>>> DashboardBanners(CancellationToken cancellationToken)
        {
            return _publicService.GetDashboardBannersAsync(cancellationToken);
        }

        /// <summary>
        /// LongitudeLatitude comes in as one raw query string; parsing it is left to the service.
        /// </summary>
        [HttpGet("kitchens")]
        public Task<ResponseDto<Response<List<KitchenWithOrderCountDto>>>> AllKitchensAsync([FromQuery] string LongitudeLatitude, [FromQuery] PaginationFilter filter, CancellationToken cancellationToken)
        {
            return _publicService.GetAllKitchensAsync(LongitudeLatitude, filter, cancellationToken);
        }
        [HttpGet("categories")]
        public Task<ResponseDto<Response<List<CategoriesViewModel>>>> CategoriesAsync([FromQuery] PaginationFilter filter, CancellationToken cancellationToken)
        {
            return _publicService.GetCategoriesAsync(filter, cancellationToken);
        }
        [HttpGet("track-order")]
        public Task<ResponseDto<TrackOrderViewModel>> TrackOrder([FromQuery] string OrderId, CancellationToken cancellationToken)
        {
            return _publicService.GetTrackOrderAsync(OrderId, cancellationToken);
        }
        [HttpGet("get-image-by-userid")]
        public Task<ResponseDto<string>> GetImage([FromQuery] Guid userid, CancellationToken cancellationToken)
        {
            return _publicService.GetImageById(userid, cancellationToken);
        }
      

        [HttpGet("terms-conditions")]
        public Task<ResponseDto<string>> TermsConditions(CancellationToken cancellationToken)
        {
            return _publicService.GetTermsConditionsAsync(cancellationToken);
        }


        /// <summary>
        /// Awaiting and returning gives the same result as returning the task directly, as the
        /// other actions do.
        /// </summary>
        [HttpPost("payOut-wallet")]
        public async Task<ResponseDto<string>> PayOut([FromBody] PaymentRequestDto dto, CancellationToken cancellationToken)
        {
            var response = await _publicService.PayOutFromSolvonoWallet(dto, cancellationToken);
            return response;
        }
        #endregion
        #region Wallet
        /// <summary>
        /// Withdrawal has its own region and route but, like payout, takes a JSON body DTO and
        /// leaves every check to the service.
        /// </summary>
        [HttpPost("solvono-wallet-withdral")]
        public async Task<ResponseDto<string>> koorwalletwithdral([FromBody] PaymentWithdrawlRequestDto dto, CancellationToken cancellationToken)
        {
            var response = await _publicService.WithdrawAmountAsync(dto, cancellationToken);
            return response;
        }
        #endregion


    }



   
}
