/*
 * Defines operations open to any user: review replies and likes, notifications, and the user's own
 * location, language, address and account. Each returns a Task of ResponseDto. Review replies come
 * back paged as a Response<List<T>>, and most writes report only a string. None takes a user id,
 * and every token has a default.
 */
using Solvono.DataObject.DTOs.Notifcation;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.Review;
using Solvono.DataObject.DTOs.Rider;
using Solvono.DataObject.DTOs.SharedUsers;
using Solvono.Shared.Models.Pagination;
using Solvono.Shared.Wrappers;

namespace Solvono.Business.Abstract
{
    public interface ISharedUsersService
    {
        #region Reviews
        /// <summary>
        /// Replies are fetched for one review Guid, a page at a time.
        /// </summary>
        Task<ResponseDto<Response<List<ReviewRepliesViewModel>>>> GetReviewRepliesAsync(Guid ReviewId, PaginationFilter filter, CancellationToken cancellationToken = default);
        Task<ResponseDto<string>> AddReplyTo_CustomerReviewToOrderAsync(ReplyTo_CustomersReviewToOrderDto replyTo_CustomersReviewToOrderDto, CancellationToken cancellationToken = default);
        #endregion
        Task<ResponseDto<string>> SendNotificationAsync(SendNotificationDto sendNotificationDto, CancellationToken cancellationToken = default);

        #region User
        Task<ResponseDto<string>> UpdateLocationAsync(SharedUsersLocationDto sharedUsersLocationDto, CancellationToken cancellationToken = default);
        Task<ResponseDto<string>> UpdateLanguageAsync(SharedUsersLanguageDto sharedUsersLanguageDto, CancellationToken cancellationToken = default);
        /// <summary>
        /// Unlike the other updates here, it returns a UserAddressDto rather than a string.
        /// </summary>
        Task<ResponseDto<UserAddressDto>> UpdateAddressAsync(UserAddressDto sharedUsersAddressDto, CancellationToken cancellationToken = default);
        Task<ResponseDto<string>> UpdateNotificationStatusAsync(SharedUsersNotificationDto sharedUsersNotificationDto, CancellationToken cancellationToken = default);
        Task<ResponseDto<string>> ReadNotificationAsync(NotificationReadDto notificationReadDto, CancellationToken cancellationToken = default);

        Task<ResponseDto<string>> LikeUnlike_CustomerReviewToOrderAsync(LikeUnlike_CustomerReviewToOrderDto likeUnlike_CustomerReviewToOrderDto, CancellationToken cancellationToken = default);
        Task<ResponseDto<string>> LikeUnlike_ReplyTo_CustomerReviewToOrderAsync(LikeUnlike_ReplyTo_CustomerReviewToOrderDto ReplyToReviewDto, CancellationToken cancellationToken = default);
        #endregion
        Task<ResponseDto<string>> DeleteReplyTo_CustomerReviewToOrderAsync(DeleteReplyTo_CustomersReviewToOrderDto replyDto, CancellationToken cancellationToken = default);
        /// <summary>
        /// Takes the password as its only input besides the token.
        /// </summary>
        Task<ResponseDto<string>> DeleteMyUserAccountAsync(string password, CancellationToken cancellationToken = default);
    }
}
