/*
 * Defines the rider-facing and super-admin operations on riders: dashboard figures, order
 * handling, wallet and Stripe payments, documents, reviews, notifications and profile updates.
 * Every member is asynchronous, and all except GetWorkGraphAsync wrap their result in ResponseDto.
 * Paged lists nest a Response<List<T>> inside it, with the page chosen by a PaginationFilter. Many
 * members take no rider or user id, so whose data they act on is not a parameter of the contract.
 * Some members give their CancellationToken no default, so callers must pass one.
 */
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Notifcation;
using Solvono.DataObject.DTOs.Order;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.Review;
using Solvono.DataObject.DTOs.Rider;
using Solvono.DataObject.DTOs.Stripe;
using Solvono.DataObject.DTOs.SuperAdmin.Rider;
using Solvono.DataObject.Entities;
using Solvono.Shared.Enums;
using Solvono.Shared.Models.Pagination;
using System.Dynamic;
using System.Security.Claims;

namespace Solvono.Business.Abstract
{
    public interface IRiderService
    {
        #region Dashboard
        /// <summary>
        /// Returns a bare ExpandoObject rather than a ResponseDto, so callers get no status
        /// wrapper; the period comes from GlobalEnums.TimePeriodFilter.
        /// </summary>
        public Task<ExpandoObject> GetWorkGraphAsync(GlobalEnums.TimePeriodFilter timePeriodFilter, CancellationToken cancellationToken = default);
        /// <summary>
        /// RiderOrdersDto carries the order criteria and PaginationFilter picks the page.
        /// </summary>
        Task<ResponseDto<Response<List<RiderOrdersViewModel>>>> GetRiderOrdersAsync(RiderOrdersDto riderOrdersDto, PaginationFilter filter, CancellationToken cancellationToken = default);
        Task<ResponseDto<RiderCurrentOrderViewModel>> GetCurrentOrderAsync(Guid orderid, CancellationToken cancellationToken = default);
        Task<ResponseDto<int>> GetPendingRiderCountAsync(CancellationToken cancellationToken = default);
        Task<ResponseDto<ExpandoObject>> GetMeAsync(CancellationToken cancellationToken = default);
        Task<ResponseDto<RiderDashboardCountsViewModel>> GetDashboardCountsAsync(CancellationToken cancellationToken = default);
        #endregion

        #region Super Admin

        /// <summary>
        /// Filters by one GlobalEnums.UserStatus plus free-text key, search and sorting strings on
        /// top of the page filter.
        /// </summary>
        Task<ResponseDto<Response<List<RiderViewModel>>>> GetAllRidersAsync(PaginationFilter filter, GlobalEnums.UserStatus status, string key, string search, string sorting, CancellationToken cancellationToken = default);
        /// <summary>
        /// Both dates are nullable, so a call may give no range, one bound or both.
        /// </summary>
        Task<ResponseDto<RiderDetailDataById>> GetRiderData(Guid riderId, DateTime? startdate, DateTime? enddate, CancellationToken cancellationToken = default);
        #endregion

        #region RiderColumn
        Task<ResponseDto<GetRiderColumnDto>> GetRiderColumnByUserIdAsync(CancellationToken cancellationToken = default);
        #endregion
        Task<ResponseDto<Response<List<WalletTransactionViewModel>>>> GetWalletHistoryAsync(DatesFilterDto datesFilterDto, PaginationFilter filter, CancellationToken cancellationToken = default);
        Task<ResponseDto<Response<List<RiderNotificationsViewModel>>>> GetNotificationsAsync(NotificationDto notificationDto, PaginationFilter filter, CancellationToken cancellationToken = default);
        Task<ResponseDto<Response<List<DocumentViewModel>>>> GetDocumentsAsync(PaginationFilter filter, CancellationToken cancellationToken = default);
        Task<ResponseDto<DocumentViewModel>> AddDocumentAsync(AddDocumentDto addDocumentDto, CancellationToken cancellationToken = default);
        /// <summary>
        /// Takes a whole CompleteRiderOrderDto, though the parameter is named OrderId, while
        /// OrderCancelAsync below takes a bare Guid.
        /// </summary>
        Task<ResponseDto<string>> MarkOrderCompleteAsync(CompleteRiderOrderDto OrderId, CancellationToken cancellationToken = default);
        Task<ResponseDto<string>> OrderCancelAsync(Guid OrderId, CancellationToken cancellationToken = default);
        Task<ResponseDto<string>> AddReviewToCustomerAsync(RiderCustomerReviewDto review, CancellationToken cancellationToken = default);
        Task<ResponseDto<string>> AddCustomerReviewAsync(RiderCustomerReviewDto review, CancellationToken cancellationToken = default);
        Task<ResponseDto<string>> AddStripeAccountAsync(string StripeAccountId, CancellationToken cancellationToken = default);
        /// <summary>
        /// Top-up yields a TopupPymentSheetViewModel, whereas WithdrawAmountAsync answers with a
        /// string; both take the amount as a decimal.
        /// </summary>
        Task<ResponseDto<TopupPymentSheetViewModel>> TopUpAsync(decimal Amount, CancellationToken cancellationToken = default);
        Task<ResponseDto<string>> WithdrawAmountAsync(decimal Amount, CancellationToken cancellationToken = default);
        /// <summary>
        /// Its CancellationToken has no default, so every caller must supply one.
        /// </summary>
        Task<ResponseDto<string>> PayOutFromSolvonoWallet(PaymentRequestDto paymentRequestDto, CancellationToken cancellationToken);
        /// <summary>
        /// Shares RiderRequestDto with BlockRider, and both take the target rider's Guid
        /// explicitly.
        /// </summary>
        Task<ResponseDto<string>> ApproveOrRejectRiderRequestAsync(Guid riderId, RiderRequestDto dto, CancellationToken cancellationToken = default);
        Task<ResponseDto<string>> BlockRider(Guid riderId, RiderRequestDto dto, CancellationToken cancellationToken = default);
        Task<ResponseDto<bool>> UpdateOnlineStatusAsync(bool Status, CancellationToken cancellationToken = default);


        /// <summary>
        /// The new status is a GlobalEnums.UserStatus and the reply is an UpdateRiderStatusDto; the
        /// token must be passed.
        /// </summary>
        Task<ResponseDto<UpdateRiderStatusDto>> UpdateRiderStatusAsync(Guid riderId, GlobalEnums.UserStatus status, CancellationToken cancellationToken);        
        Task<ResponseDto<UpdateRiderProfileViewModel>> UpdateRiderAsync(UpdateRiderProfileDto updateRiderProfileDto, CancellationToken cancellationToken = default);
        /// <summary>
        /// AcceptOrderAsync, OutforDeliveryAsync and AcceptOrderAsync1 all take an order Guid and
        /// return RiderOrderNotificationDetailsViewModel.
        /// </summary>
        Task<ResponseDto<RiderOrderNotificationDetailsViewModel>> AcceptOrderAsync(Guid OrderId, CancellationToken cancellationToken = default);
        Task<ResponseDto<RiderOrderNotificationDetailsViewModel>> OutforDeliveryAsync(Guid OrderId, CancellationToken cancellationToken = default);
        Task<ResponseDto<string>> DeleteDocumentAsync(Guid DocumentId, CancellationToken cancellationToken = default);
        Task<ResponseDto<RiderColumnDto>> UpdateRiderColumnAsync(RiderColumnDto RiderColumn, CancellationToken cancellationToken);
        Task<ResponseDto<List<TrackOrdersViewModel>>> GetActiveOrderAsync(CancellationToken cancellationToken = default);        
        Task<ResponseDto<string>> DeleteRiderByIdAsync(Guid riderId, CancellationToken cancellationToken = default);
        Task<ResponseDto<string>> VerifiedOrUnVerified(Guid riderId, KitchenRequestDto dto, CancellationToken cancellationToken = default);
        Task<ResponseDto<RiderOrderNotificationDetailsViewModel>> AcceptOrderAsync1(Guid OrderId, CancellationToken cancellationToken = default);
        /// <summary>
        /// These three split profile edits into personal info, address and documents. Each returns
        /// an ExpandoObject inside ResponseDto and each requires a token.
        /// </summary>
        Task<ResponseDto<ExpandoObject>>UpdateRiderPersonalInfoAsync(UpdateRiderPersonalInoDto updateRiderProfileDto, CancellationToken cancellationToken);
        Task<ResponseDto<ExpandoObject>> UpdateRiderAddressAsync(RiderLocationUpdateDto riderLocationUpdateDto, CancellationToken cancellationToken);
        Task<ResponseDto<ExpandoObject>> UpdateRiderDocumentAsync(UpdateRiderDocumentDto updateRiderProfileDto, CancellationToken cancellationToken);
    }
}
