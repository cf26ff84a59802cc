/*
 * Serves the signed-in kitchen user's food listings and images, and notifies riders near an order.
 * Each user-facing method reads the user id from the JWT, builds a LINQ expression that limits
 * rows to that user's kitchen, and passes it to a repository. The results are wrapped in a
 * ResponseDto. Failures never escape as exceptions: a bad id gives 401, cancellation gives 408 and
 * any other error gives 500. The three food listings share one paging path: the repository returns
 * one page plus the total row count, and _paginationHelper derives the page metadata.
 * GetNearByRiders pushes a Firebase message to each eligible rider it finds, then rewrites the
 * order's OrderRiderSearch record.
 */
using Hangfire;
using Solvono.Business.Abstract;
using Solvono.DataObject.DTOs.Rider;
using Solvono.DataObject.DTOs.Deal;
using Solvono.DataObject.DTOs.Food;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Extensions;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Services.NotificationService;
using Solvono.Shared.Constants;
using Solvono.Shared.Enums;
using Solvono.Shared.Helpers.Pagination;
using Solvono.Shared.Models.Pagination;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Solvono.Business.Concrete
{
	public partial class KitchenService : BaseService, IKitchenService
	{
		/// <summary>
		/// Returns one page of foods from the caller's kitchen, optionally limited to a single
		/// category, using the repository's GetTopFoodsAsync query.
		/// </summary>
		public async Task<ResponseDto<Response<List<PopularFoodsViewModel>>>> GetTopFoodsAsync(Guid? CategoryId, PaginationFilter filter, CancellationToken cancellationToken)
		{
			try
			{
				Guid UserId;
				// When the token holds no parsable GUID, TryParse sets UserId to Guid.Empty, so
				// that is the value written to the log below.
				var isValid = Guid.TryParse((await _jwtToken.ExtractUserId(cancellationToken)), out UserId);
				if (!isValid)
				{
					_logger.Error($"\n\n GetTopFoodsAsync Invalid GUID! UserId: {UserId}");
					return new ResponseDto<Response<List<PopularFoodsViewModel>>>
					{
						Status = StatusCodes.Status401Unauthorized,
						Message = "Invalid user ID format!",
						Data = null
					};
				}

				var validFilter = new PaginationFilter(filter.PageNumber, filter.PageSize);
				// Ownership is checked through Category.Kitchen.UserId, so a food only matches if
				// its category belongs to a kitchen owned by the caller. The filter is kept as an
				// expression so the repository can compose it into its query.
				System.Linq.Expressions.Expression<Func<FoodItem, bool>> whereClause = food => food.Category.Kitchen.UserId == UserId;
				if (CategoryId.HasValue)
				{
					// This branch runs only when a category is given; with a null CategoryId only
					// the ownership clause is applied.
					whereClause = QueryExtensions.CombineFilters<FoodItem>(whereClause, food => food.CategoryId == CategoryId);
				}


				// The repository returns a tuple: the items on the requested page, and the total
				// number of matching rows before paging.
				var (OrdersList, totalRecords) = await _foodRepository.GetTopFoodsAsync(
					queryFilter: whereClause,
					orderBy: null,
					validFilter: new PaginationFilter() { PageNumber = validFilter.PageNumber, PageSize = validFilter.PageSize },
					asNoTracking: true,
					cancellationToken: CancellationToken.None
				);
				var foods = OrdersList;
				var totalCount = totalRecords;

				// currentPage and pageSize are taken from validFilter, while totalCount,
				// totalPages and the previous/next flags come from the helper's result.
				var pagedFoods = _paginationHelper.CreatePagedResponse(foods, validFilter, totalCount);
				var mappedData = new Response<List<PopularFoodsViewModel>>
				{
					ResponseData = pagedFoods.ResponseData,
					currentPage = validFilter.PageNumber,
					pageSize = validFilter.PageSize,
					totalCount = pagedFoods.totalCount,
					totalPages = pagedFoods.totalPages,
					hasPrevious = pagedFoods.hasPrevious,
					hasNext = pagedFoods.hasNext
				};

				// An empty page still returns 200; only the message tells "found" apart from "not
				// found".
				return new ResponseDto<Response<List<PopularFoodsViewModel>>>
				{
					Data = mappedData,
					Message = mappedData.ResponseData.Any() ? "Foods found" : "Foods  not found!",
					Status = StatusCodes.Status200OK,
				};
			}
			catch (OperationCanceledException)
			{
				// Cancellation is reported to the client as a 408 timeout with no data.
				_logger.Error("Operation was canceled during All Foods.");
				return new ResponseDto<Response<List<PopularFoodsViewModel>>>
				{
					Status = StatusCodes.Status408RequestTimeout,
					Message = "Operation timed out.",
					Data = null
				};
			}
			catch (Exception ex)
			{
				_logger.Error("An error occurred while retrieving GetFoodsAsync: " + ex.Message);
				return new ResponseDto<Response<List<PopularFoodsViewModel>>>
				{
					Status = StatusCodes.Status500InternalServerError,
					Message = "An error occurred while retrieving GetFoodsAsync: " + ex.Message,
					Data = null
				};
			}
		}

		/// <summary>
		/// Lists the caller's kitchen foods for picking into a deal, optionally narrowed by a name
		/// substring.
		/// </summary>
		public async Task<ResponseDto<Response<List<FoodsForDealViewModel>>>> FoodsForDealAsync(string Name, PaginationFilter filter, CancellationToken cancellationToken)
		{
			try
			{
				Guid UserId;
				var isValid = Guid.TryParse((await _jwtToken.ExtractUserId(cancellationToken)), out UserId);
				if (!isValid)
				{
					_logger.Error($"\n\n FoodsForDealAsync Invalid GUID! UserId: {UserId}");
					return new ResponseDto<Response<List<FoodsForDealViewModel>>>
					{
						Status = StatusCodes.Status401Unauthorized,
						Message = "Invalid user ID format!",
						Data = null
					};
				}
				// The kitchen is looked up first, and its id is then compared with
				// Category.KitchenId, unlike the top-foods query which joins through
				// Kitchen.UserId.
				var kitchenid = await _kitchenRepository.GetKitchenByUserIdAsync(UserId, cancellationToken);

				var validFilter = new PaginationFilter(filter.PageNumber, filter.PageSize);
				// The cast on the first branch gives both sides of the conditional the same
				// expression type. A null or empty Name falls back to the kitchen-only filter,
				// while any other value also requires food.Name to contain it.
				var whereClause = !string.IsNullOrEmpty(Name) ? (System.Linq.Expressions.Expression<Func<FoodItem, bool>>)(food => food.Category.KitchenId == kitchenid && food.Name.Contains(Name)) : (food => food.Category.KitchenId == kitchenid);

				var (OrdersList, totalRecords) = await _foodRepository.FoodsForDealAsync(
					queryFilter: whereClause,
					orderBy: null,
					validFilter: new PaginationFilter() { PageNumber = validFilter.PageNumber, PageSize = validFilter.PageSize },
					asNoTracking: true,
					cancellationToken: CancellationToken.None
				);
				var foods = OrdersList;
				var totalCount = totalRecords;

				var pagedFoods = _paginationHelper.CreatePagedResponse(foods, validFilter, totalCount);
				var mappedData = new Response<List<FoodsForDealViewModel>>
				{
					ResponseData = pagedFoods.ResponseData,
					currentPage = validFilter.PageNumber,
					pageSize = validFilter.PageSize,
					totalCount = pagedFoods.totalCount,
					totalPages = pagedFoods.totalPages,
					hasPrevious = pagedFoods.hasPrevious,
					hasNext = pagedFoods.hasNext
				};

				return new ResponseDto<Response<List<FoodsForDealViewModel>>>
				{
					Data = mappedData,
					Message = mappedData.ResponseData.Any() ? "Foods found" : "Foods  not found!",
					Status = StatusCodes.Status200OK,
				};
			}
			catch (OperationCanceledException)
			{
				_logger.Error("Operation was canceled during All Foods.");
				return new ResponseDto<Response<List<FoodsForDealViewModel>>>
				{
					Status = StatusCodes.Status408RequestTimeout,
					Message = "Operation timed out.",
					Data = null
				};
			}
			catch (Exception ex)
			{
				_logger.Error("An error occurred while retrieving FoodsForDealAsync: " + ex.Message);
				return new ResponseDto<Response<List<FoodsForDealViewModel>>>
				{
					Status = StatusCodes.Status500InternalServerError,
					Message = "An error occurred while retrieving data: " + ex.Message,
					Data = null
				};
			}
		}

		/// <summary>
		/// Pages the caller's kitchen foods ranked by the repository over a date window chosen by
		/// dateRangeFilter.
		/// </summary>
		public async Task<ResponseDto<Response<List<KitchenTopPicksViewModel>>>> GetKitchensPopularFoodsAsync(GlobalEnums.DateRangeFilter dateRangeFilter, PaginationFilter filter, CancellationToken cancellationToken)
		{
			try
			{

				Guid UserId;
				var isValid = Guid.TryParse((await _jwtToken.ExtractUserId(cancellationToken)), out UserId);
				if (!isValid)
				{
					_logger.Error($"\n\n GetKitchensPopularFoodsAsync Invalid GUID! UserId: {UserId}");
					return new ResponseDto<Response<List<KitchenTopPicksViewModel>>>
					{
						Status = StatusCodes.Status401Unauthorized,
						Message = "Invalid user ID format!",
						Data = null
					};
				}
				// The window is computed in the kitchen's own time zone, so week and month
				// boundaries follow the kitchen's local calendar.
				var pk_timezone = await _kitchenRepository.GetKitchenTimeZone(UserId, cancellationToken);
				// Current time in the kitchen's local time zone
				var utcNow = _timeZoneHelper.ConvertUtcToUserLocalTime(pk_timezone, DateTime.UtcNow);
				// Both bounds start at the current local moment. Any enum value not handled by the
				// switch keeps that window, which is the same as Today.
				DateTime StartDate = utcNow;
				DateTime EndDate = utcNow;
				switch (dateRangeFilter)
				{
					case GlobalEnums.DateRangeFilter.Today:
						StartDate = utcNow;
						EndDate = utcNow;
						break;

					// DayOfWeek counts Sunday as 0. On a Wednesday (3) at 14:30, the offset is
					// -3+1 = -2, giving Monday at 14:30. On a Sunday the offset is +1, which gives
					// the next Monday, so seven days are subtracted. The time of day is kept, not
					// reset to midnight.
					case GlobalEnums.DateRangeFilter.CurrentWeek:
						// Subtract days to get to the start of the week (Monday)
						StartDate = utcNow.AddDays(-((int)utcNow.DayOfWeek) + 1);

						// On Sunday the computed start lies in the future, so go back to the previous week
						if (StartDate > utcNow)
							StartDate = StartDate.AddDays(-7);
						EndDate = utcNow;
						break;

					// For example, 17 March at 14:30:05 becomes 1 March at 14:30:05. Milliseconds
					// are dropped because they are not passed to the constructor.
					case GlobalEnums.DateRangeFilter.CurrentMonth:
						// First day of the month, keeping the current time of day
						StartDate = new DateTime(utcNow.Year, utcNow.Month, 1, utcNow.Hour, utcNow.Minute, utcNow.Second);
						EndDate = utcNow;
						break;
				}
				// Treat the dates as the kitchen's local time and convert them to UTC
				StartDate = _timeZoneHelper.ConvertUserLocalTimeToUtc(pk_timezone, StartDate);
				EndDate = _timeZoneHelper.ConvertUserLocalTimeToUtc(pk_timezone, EndDate);
				// The UTC bounds travel to the repository in a KitchenDashboardFilterDto,
				// separately from the ownership expression.
				var OrderFilter = new KitchenDashboardFilterDto() { StartDate = StartDate, EndDate = EndDate };
				var validFilter = new PaginationFilter(filter.PageNumber, filter.PageSize);

				// Popular foods are scoped to the caller's kitchen through
				// Category.Kitchen.UserId.
				var whereClause = (System.Linq.Expressions.Expression<Func<FoodItem, bool>>)(food => food.Category.Kitchen.UserId == UserId);

				var (OrdersList, totalRecords) = await _kitchenRepository.GetKitchensPopularFoodsAsync(
					OrderFilter,
					whereClause,
					orderBy: null,
					validFilter: new PaginationFilter { PageNumber = validFilter.PageNumber, PageSize = validFilter.PageSize },
					asNoTracking: true,
					cancellationToken: CancellationToken.None
				);
				var foods = OrdersList;
				var totalCount = totalRecords;

				var pagedFoods = _paginationHelper.CreatePagedResponse(foods, validFilter, totalCount);
				var mappedData = new Response<List<KitchenTopPicksViewModel>>
				{
					ResponseData = pagedFoods.ResponseData,
					currentPage = validFilter.PageNumber,
					pageSize = validFilter.PageSize,
					totalCount = pagedFoods.totalCount,
					totalPages = pagedFoods.totalPages,
					hasPrevious = pagedFoods.hasPrevious,
					hasNext = pagedFoods.hasNext
				};

				return new ResponseDto<Response<List<KitchenTopPicksViewModel>>>
				{
					Data = mappedData,
					Message = mappedData.ResponseData.Any() ? "Foods found" : "Foods  not found!",
					Status = StatusCodes.Status200OK,
				};
			}
			catch (OperationCanceledException)
			{
				_logger.Error("Operation was canceled during All Foods.");
				return new ResponseDto<Response<List<KitchenTopPicksViewModel>>>
				{
					Status = StatusCodes.Status408RequestTimeout,
					Message = "Operation timed out.",
					Data = null
				};
			}
			catch (Exception ex)
			{
				_logger.Error("An error occurred while retrieving GetKitchensPopularFoodsAsync: " + ex.Message);
				return new ResponseDto<Response<List<KitchenTopPicksViewModel>>>
				{
					Status = StatusCodes.Status500InternalServerError,
					Message = "An error occurred while retrieving GetKitchensPopularFoodsAsync: " + ex.Message,
					Data = null
				};
			}
		}

		/// <summary>
		/// Returns every image of the caller's kitchen without paging.
		/// </summary>
		public async Task<ResponseDto<List<KitchenImagesViewModel>>> GetKitchenImagesAsync(CancellationToken cancellationToken)
		{
			var response = new ResponseDto<List<KitchenImagesViewModel>>();
			try
			{
				Guid UserId;
				var isValid = Guid.TryParse((await _jwtToken.ExtractUserId(cancellationToken)), out UserId);
				if (!isValid)
				{
					_logger.Error($"\n\n Update AddDealAsync Invalid GUID! UserId: {UserId}");
					return new ResponseDto<List<KitchenImagesViewModel>>
					{
						Status = StatusCodes.Status401Unauthorized,
						Message = "Invalid user ID format!",
						Data = null
					};
				}
				// Images are filtered by owner through Kitchen.UserId and sorted newest first by
				// CreatedAt.
				var kitchenImages = await _kitchenRepository.GetKitchenImagesAsync(v => v.Kitchen.UserId == UserId, query => query.OrderByDescending(v => v.CreatedAt), true, cancellationToken);

				response.Data = kitchenImages;
				// An empty list still returns 200, as in the listings above.
				response.Message = kitchenImages.Any() ? "Kitchen images found" : "Kitchen images not found";
				response.Status = StatusCodes.Status200OK;
				return response;
			}
			catch (OperationCanceledException)
			{
				_logger.Error("Operation was canceled during GetKitchenImagesAsync.");
				return new ResponseDto<List<KitchenImagesViewModel>>
				{
					Data = null,
					Message = "Operation timed out.",
					Status = StatusCodes.Status408RequestTimeout
				};
			}
			catch (Exception ex)
			{
				_logger.Error("An error occurred while retrieving GetKitchenImagesAsync: " + ex.Message);
				return new ResponseDto<List<KitchenImagesViewModel>>
				{
					Status = StatusCodes.Status500InternalServerError,
					Message = "An error occurred while retrieving near by riders: " + ex.Message,
					Data = null
				};
			}
		}

		/// <summary>
		/// Finds riders near an order and sends them a delivery request. Unlike the other methods,
		/// it does not read the JWT: the order and search settings all come from
		/// kitchenNearRidersDto.
		/// </summary>
		public async Task<ResponseDto<List<NearRidersViewModel>>> GetNearByRiders(KitchenNearRidersDto kitchenNearRidersDto, CancellationToken cancellationToken)
		{
			var response = new ResponseDto<List<NearRidersViewModel>>();
			try
			{
				// Which riders count as nearby is decided entirely by the repository from the DTO.
				var riders = await _kitchenRepository.GetNearByRiders(kitchenNearRidersDto, cancellationToken);
				if(riders.Any())
				{
					// Order details are loaded only when at least one rider was found. With no
					// riders, no notification is built, but the search record below is still
					// rewritten.
					var order = await _kitchenRepository.GetOrderDetails(kitchenNearRidersDto.OrderId, cancellationToken);
					var notificationTitle = NotificationConstants.OrderFirebaseNotification.NewOrder.Title;
					// In this interpolated string the first $ starts the interpolation and the
					// second is a literal dollar sign placed before GrandTotal.
					var notificationBody =
						$"You have a new order worth ${order.GrandTotal}. Please check your app for details.";
					// The payload nests a summary of the order (kitchen, customer location,
					// delivery fee) under "Order", beside a "type" key that tells the app this is
					// a delivery request.
					var data = new Dictionary<string, object>
					{
						["Order"] = new
						{
							Id = order.Id,
							Kitchen = new
							{
								Id = order.Kitchen.Id,
								Name = order.Kitchen.Name,
								Image = order.Kitchen.Image,
								Geolocation = order.Kitchen.Geolocation,
								Distance = order.Kitchen.Distance,
								Address = order.Kitchen.Address,
								Rating = new
								{
									Total = order.Kitchen.Rating.TotalRatings,
									Rated = order.Kitchen.Rating.RatedByUsers
								}
							},
							Customer = new
							{
								Address = order.Customer.Address,
								Geolocation = order.Customer.Geolocation
							},
							DeliveryFee = order.DeliveryFee
						},
						["type"] = NotificationConstants.OrderFirebaseNotification.DeliveryRequest.Type
					};
					// Firebase data payloads carry string values only, so each entry is serialized
					// to JSON. "Order" becomes a JSON object string, and a string "type" keeps its
					// surrounding quotes after serialization.
					Dictionary<string, string> newData = new Dictionary<string, string>();
					if (data != null)
					{
						foreach (var item in data)
						{
							var propValue = JsonConvert.SerializeObject(item.Value);
							newData.Add(item.Key, propValue);
						}
					}
					foreach (var rider in riders)
					{
						// check if user can get push notif
						if (rider.Send_Push && !string.IsNullOrEmpty(rider.DeviceToken) && rider.DeviceToken.Length > 10)
						{
							// Each send has its own try, so one failed send is logged with the
							// order id, rider id and token, and the loop moves on to the next
							// rider.
							try
							{
								await _firebaseNotificationService.SendNotificationAsync(rider.DeviceToken,
									notificationTitle, notificationBody, newData, cancellationToken);
							}
							catch (Exception ex1)
							{
								_logger.Error(ex1, $"GetNearByRiders: failed to send notification to rider. OrderId: {order.Id}; RiderId: {rider.Id}; DeviceToken: {rider.DeviceToken}");
							}
						}
					}
				}
				// A failure while recording the search is logged and swallowed, so the caller
				// still receives 200 with the riders.
				try
				{
					// Any existing search record for this order is removed first, then the new one
					// is added, and SaveChangesAsync is called once after both steps.
					await _kitchenRepository.RemoveOrderRiderSearchAsync(kitchenNearRidersDto.OrderId, cancellationToken);
					var orderToSearchRider = new OrderRiderSearch()
					{
						OrderId = kitchenNearRidersDto.OrderId,
						DemandLevel = kitchenNearRidersDto.DemandLevel,
						RadiusInKm = kitchenNearRidersDto.RadiusInKm,
						MaxRiders = kitchenNearRidersDto.MaxRiders
					};
					// The new record copies DemandLevel, RadiusInKm and MaxRiders from the request
					// for this OrderId.
					await _kitchenRepository.AddOrderToSearchRiderAsync(orderToSearchRider, cancellationToken);
					await _unitOfWork.SaveChangesAsync();
				}
				catch (Exception exjob)
				{
					_logger.Error(exjob, $"An error occurred while retrieving GetNearByRiders add OrderRiderSearch against orderid: {kitchenNearRidersDto.OrderId}");
				}
				// The rider list is returned whether or not any notification was actually sent.
				response.Data = riders;
				response.Message = riders.Any() ? "Found nearby riders" : "riders not found";
				response.Status = StatusCodes.Status200OK;
				return response;
			}
			catch (OperationCanceledException)
			{
				_logger.Error("Operation was canceled during GetNearByRiders.");
				return new ResponseDto<List<NearRidersViewModel>>
				{
					Data = null,
					Message = "Operation timed out.",
					Status = StatusCodes.Status408RequestTimeout
				};
			}
			catch (Exception ex)
			{
				// Only the exception message is logged here, while the per-rider and search
				// failures above log the full exception.
				_logger.Error("An error occurred while retrieving GetNearByRiders: " + ex.Message);
				return new ResponseDto<List<NearRidersViewModel>>
				{
					Status = StatusCodes.Status500InternalServerError,
					Message = "An error occurred while retrieving near by riders: " + ex.Message,
					Data = null
				};
			}
		}

	}
}
