/*
 * Declares the asynchronous operations of the public-facing service: food search, kitchen lookups,
 * order tracking, banners, categories, top picks, terms, FAQs, wallet payouts and withdrawals,
 * one-time-code sending and user image lookup. Every result comes wrapped in ResponseDto, and
 * paged listings take a PaginationFilter and nest their list inside Response.
 */
using Solvono.DataObject.DTOs.Banner;
using Solvono.DataObject.DTOs.Category;
using Solvono.DataObject.DTOs.Customer;
using Solvono.DataObject.DTOs.Faq;
using Solvono.DataObject.DTOs.Food;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Order;
using Solvono.DataObject.DTOs.Response;
using Solvono.Shared.Models.Pagination;
using Stripe;
using Solvono.DataObject.DTOs.Stripe;
using System.Threading;
using Solvono.DataObject.DTOs.User;
using Microsoft.AspNetCore.Mvc;

namespace Solvono.Business.Abstract;

public interface IPublicService
{
    Task<ResponseDto<Response<List<FindFoodsViewModel>>>> FindFoodsAsync(FindFoodDto findFoodDto,
        CancellationToken cancellationToken = default);

    Task<ResponseDto<object>>
        GetKitchenDetailsAsync(Guid KitchenId, CancellationToken cancellationToken = default);

    Task<ResponseDto<TrackOrderViewModel>>
        GetTrackOrderAsync(string OrderId, CancellationToken cancellationToken = default);

    Task<ResponseDto<Response<List<BannerViewModel>>>> GetBannersAsync(PaginationFilter filter,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Unlike GetBannersAsync, this takes no filter and returns a bare list rather than a paged
    /// Response.
    /// </summary>
    Task<ResponseDto<List<DashboardBannersViewModel>>> GetDashboardBannersAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Location arrives as one combined string, not two numeric values, alongside the paging
    /// filter.
    /// </summary>
    Task<ResponseDto<Response<List<KitchenWithOrderCountDto>>>> GetAllKitchensAsync(string LongitudeLatitude,PaginationFilter filter,
        CancellationToken cancellationToken = default);

    Task<ResponseDto<Response<List<CategoriesViewModel>>>> GetCategoriesAsync(PaginationFilter filter,
        CancellationToken cancellationToken = default);

    Task<ResponseDto<Response<List<TopPicksViewModel>>>> GeTopPicksAsync(PaginationFilter filter,
        CancellationToken cancellationToken = default);

    Task<ResponseDto<string>> GetTermsConditionsAsync(CancellationToken cancellationToken = default);

    Task<ResponseDto<Response<List<FaqsViewModel>>>> GetFAQsAsync([FromQuery] PaginationFilter filter,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// This and WithdrawAmountAsync give the token no default, so every caller must pass one.
    /// </summary>
    Task<ResponseDto<string>> PayOutFromSolvonoWallet(PaymentRequestDto paymentRequestDto,
        CancellationToken cancellationToken);

    Task<ResponseDto<string>> WithdrawAmountAsync(PaymentWithdrawlRequestDto paymentRequestDto,
        CancellationToken cancellationToken);

    Task<ResponseDto<object>> SendOTP(string to, CancellationToken cancellationToken = default);
    /// <summary>
    /// Looks up by user id and returns the result as a string.
    /// </summary>
    Task<ResponseDto<string>> GetImageById(Guid userid, CancellationToken cancellationToken = default);
}
