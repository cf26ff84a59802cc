/*
 * Manages banner records through create, edit, single and paged reads, delete and status changes.
 * Each public method wraps its work in a try block: cancellation becomes a 408 response and any
 * other exception becomes a 500 whose message carries the exception text, so callers get a
 * ResponseDto rather than a thrown exception. Uploaded images go to object storage under a
 * configured folder, and the stored key and original file name are saved on the entity. Create and
 * the reads resolve the caller from the JWT, and reads convert stored UTC dates into that user's
 * time zone. Writes call a repository add, update or delete and then SaveChangesAsync to commit.
 */
using AutoMapper;
using Solvono.Business.Abstract.JwtToken;
using Solvono.Business.Abstract.SuperAdmin;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.SuperAdmin.Banner;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Abstract.UnitOfWork;
using Solvono.Infrastructure.Services.ObjectStorage;
using Solvono.Shared.Enums;
using Solvono.Shared.Helpers.Pagination;
using Solvono.Shared.Helpers.TimeZoneHelper;
using Solvono.Shared.Models.Pagination;
using Microsoft.Extensions.Configuration;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Solvono.Business.Concrete.SuperAdmin
{
    /// <summary>
    /// Besides the fields below, it uses _jwtToken, _mapper, _timeZoneHelper and _logger, which
    /// come from BaseService through the constructor's base call.
    /// </summary>
    public class BannerService : BaseService, IBannerService
    {
        private readonly IBannerRepository _bannerRepository;
        /// <summary>
        /// Read only for the "FilePaths:BannerImagesPath" key, which is the folder prefix for
        /// uploaded banner images.
        /// </summary>
        private readonly IConfiguration _config;
        private readonly IObjectStorageService _objectStorageService;
        /// <summary>
        /// Used only to confirm that the kitchen named in an add or update request exists before
        /// anything is written.
        /// </summary>
        private readonly IKitchenRepository _kitchenRepository;
        /// <summary>
        /// Loads the calling user so their TimeZone can drive UTC-to-local conversion in the read
        /// methods.
        /// </summary>
        private readonly IUserRepository _userRepository;
        /// <summary>
        /// Turns a page of rows plus the total row count into paging metadata for
        /// GetAllBannersAsync.
        /// </summary>
        private readonly IPaginationHelper _paginationHelper;

        public BannerService(IBannerRepository bannerRepository, IObjectStorageService objectStorageService , IKitchenRepository kitchenRepository, IUserRepository userRepository ,IPaginationHelper paginationHelper, IUnitOfWork unitOfWork, IMapper mapper, ITimeZoneHelper timeZoneHelper, IConfiguration config, IJwtToken jwtToken, ILogger logger) : base(unitOfWork, jwtToken, mapper, timeZoneHelper, logger)
        {
            _bannerRepository = bannerRepository;
            _kitchenRepository = kitchenRepository;
            _userRepository = userRepository;
            _objectStorageService = objectStorageService;
            _paginationHelper = paginationHelper;
            _config = config;
        }

        /// <summary>
        /// Creates an Active banner owned by the caller, uploading the optional image first so that
        /// a failed upload returns before any row is added.
        /// </summary>
        public async Task<ResponseDto<string>> AddBannerAsync(AddBannerDto bannerDto, CancellationToken cancellationToken)
        {
            var response = new ResponseDto<string>();

            try
            {
                // The user id claim must parse as a Guid; otherwise the method stops with 401 and
                // touches neither storage nor the database.
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out Guid UserId))
                {
                    _logger.Error($"\n\n AddBannerAsync Invalid GUID! UserId: {UserId}");
                    response.Status = 401;
                    response.Message = "Invalid user ID format!";
                    return response;
                }

                // A null result means the requested KitchenId is unknown, and the request ends
                // with 404 before mapping or upload.
                var existingKitchenId = await _kitchenRepository.GetKitchenData(bannerDto.KitchenId);
                if (existingKitchenId == null)
                {
                    _logger.Error($"No such kitchen found!");
                    response.Status = 404;
                    response.Message = "No such kitchen exist, please choose valid kitchen";
                    return response;
                }

                // Mapping copies the request fields; Image, Filename, UserId and Status are then
                // set explicitly below, so whatever the mapper put there is overwritten.
                Banner banner = _mapper.Map<Banner>(bannerDto);


                if (bannerDto.Image != null)
                {
                    var Bannerimage = bannerDto.Image.FileName;
                    var BannerImagesPath = _config["FilePaths:BannerImagesPath"];
                    // The key is folder + "/" + current UTC ticks + original name, with no
                    // separator after the ticks; for example folder "banners", ticks
                    // 638000000000000000 and file "a.png" give "banners/638000000000000000a.png".
                    // The tick prefix lets two uploads with the same file name land under
                    // different keys.
                    var BannerPicPath = BannerImagesPath + "/" + ((DateTime.UtcNow.Ticks).ToString()) + Bannerimage;
                    // The result is dynamic, so statusCode and message are bound at run time; if
                    // the returned object lacks them, the binder exception falls into the general
                    // catch and yields 500.
                    dynamic r = await _objectStorageService.CreateObject(BannerPicPath, bannerDto.Image);
                    if (r.statusCode == 200)
                    {
                        banner.Image = BannerPicPath;
                        banner.Filename = Bannerimage;
                        _logger.Information("Banner file image name {Image}", bannerDto.Image);
                    }
                    else
                    {
                        // The storage service's own status code and message are passed straight
                        // back to the caller, and no banner row is added.
                        response.Status = r.statusCode;
                        response.Message = r.message;
                        return response;
                    }
                }
                else
                {
                    // With no upload the banner keeps an empty image path and Filename stays as
                    // mapped.
                    banner.Image = "";
                }
                


                banner.UserId = UserId;
                banner.Status = GlobalEnums.Status.Active;

                // AddAsync alone does not commit; the row is persisted only by the
                // SaveChangesAsync that follows.
                await _bannerRepository.AddAsync(banner, cancellationToken);
                await _bannerRepository.SaveChangesAsync(cancellationToken);

                response.Status = 200;
                response.Message = "Banner added successfully.";
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during adding Banner.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during adding Banner.");
                response.Status = 500;
                response.Message = "An unexpected error occurred." + ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Overwrites title, description, kitchen and schedule of a non-deleted banner, and
        /// replaces its image only when a new file with a different name is supplied.
        /// </summary>
        public async Task<ResponseDto<string>> UpdateBannerAsync(Guid Id, UpdateBannerDto bannerDto, CancellationToken cancellationToken)
        {
            var response = new ResponseDto<string>();

            try
            {
                // The predicate excludes banners whose Status is Deleted, so a soft-deleted banner
                // answers 404 here.
                var existingBanner = await _bannerRepository.GetByIdAsync(Id, x => x.Status != GlobalEnums.Status.Deleted, null, true, cancellationToken);
                if (existingBanner == null)
                {
                    return new ResponseDto<string> { Status = 404, Message = "Banner not found." };
                }

                var existingKitchen = await _kitchenRepository.GetByIdAsync(bannerDto.KitchenId, null, null, true, cancellationToken);
                if (existingKitchen == null)
                {
                    response.Status = 404;
                    response.Message = "No such kitchen exist, please choose valid kitchen";
                    return response;
                }

                // The comparison is on the original file name stored in Filename, not the storage
                // key, so re-sending a file with the same name skips the upload even if its
                // content changed.
                if (bannerDto.Image != null && bannerDto.Image.FileName != existingBanner.Filename)
                {
                    var Bannerimage = bannerDto.Image.FileName;
                    var BannerImagesPath = _config["FilePaths:BannerImagesPath"];
                    var BannerPicPath = BannerImagesPath + "/" + ((DateTime.UtcNow.Ticks).ToString()) + Bannerimage;

                    // The old object is removed before the new one is created, and this call is
                    // not awaited.
                    _objectStorageService.RemoveObject(existingBanner.Image);

                    dynamic r = await _objectStorageService.CreateObject(BannerPicPath, bannerDto.Image);
                    
                    if (r.statusCode == 200)
                    {
                        existingBanner.Image = BannerPicPath;
                        existingBanner.Filename = Bannerimage;

                    }
                    else
                    {
                        // On a failed upload the method returns before the field assignments
                        // below, so no text fields are saved either.
                        response.Status = r.statusCode;
                        response.Message = r.message;
                        return response;
                    }
                    
                }


                // These assignments run whether or not an image was sent, so every listed field is
                // replaced by the request's values, and UpdatedAt is stamped in UTC.
                existingBanner.Title = bannerDto.Title;
                existingBanner.Description = bannerDto.Description;
                existingBanner.KitchenId = bannerDto.KitchenId;
                existingBanner.StartDate = bannerDto.StartDate;
                existingBanner.EndDate = bannerDto.EndDate;
                existingBanner.UpdatedAt = DateTime.UtcNow;

                await _bannerRepository.UpdateAsync(existingBanner);

                await _bannerRepository.SaveChangesAsync(cancellationToken);

                return new ResponseDto<string> { Status = 200, Message = "Banner updated successfully." };
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during updating Banner.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred during updating Banner.");
                response.Status = 500;
                response.Message = "An unexpected error occurred." + ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Returns one banner with its dates shifted into the caller's local time zone.
        /// </summary>
        public async Task<ResponseDto<GetBannerDto>> GetBannerByIdAsync(Guid id, CancellationToken cancellationToken = default)
        {
            var response = new ResponseDto<GetBannerDto>();

            try
            {
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out Guid UserId))
                {
                    _logger.Error($"\n\n GetBannerAsync Invalid GUID! UserId: {UserId}");
                    response.Status = 401;
                    response.Message = "Invalid user ID format!";
                    return response;
                }
                // The lookup uses the id alone; the caller's id is used only to pick a time zone,
                // not to limit which banner can be read.
                var banner = await _bannerRepository.GetBannerAsync(id, cancellationToken);
                if (banner == null)
                {
                    _logger.Error("Banner not found.");
                    return new ResponseDto<GetBannerDto> { Status = 404, Message = "Banner not found." };
                }

                // If no user is found, User is null and reading User.TimeZone below throws, which
                // the general catch turns into 500.
                var User = await _userRepository.GetById(UserId,cancellationToken);

                var bannerDto = _mapper.Map<GetBannerDto>(banner);

                #region timezone
                // The entity's UTC values are converted rather than the mapped DTO values, so the
                // result does not depend on how the mapper handled dates.
                bannerDto.StartDate = _timeZoneHelper.ConvertUtcToUserLocalTime(User.TimeZone, banner.StartDate);
                bannerDto.EndDate = _timeZoneHelper.ConvertUtcToUserLocalTime(User.TimeZone, banner.EndDate);
                bannerDto.CreatedAt = _timeZoneHelper.ConvertUtcToUserLocalTime(User.TimeZone, banner.CreatedAt);
                bannerDto.UpdatedAt = _timeZoneHelper.ConvertUtcToUserLocalTime(User.TimeZone, banner.UpdatedAt);
                #endregion

                return new ResponseDto<GetBannerDto>
                {
                    Status = 200,
                    Message = "Banner retrieved successfully.",
                    Data = bannerDto
                };
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled while retrieving Banner.");
                response.Status = 408;
                response.Message = "Operation timed out.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unexpected error occurred while retrieving Banner.");
                response.Status = 500;
                response.Message = "An unexpected error occurred." + ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Lists the caller's non-deleted banners a page at a time, newest first, with an optional
        /// search chosen by key.
        /// </summary>
        public async Task<ResponseDto<Response<List<GetBannerDto>>>> GetAllBannersAsync(PaginationFilter filter, string key, string search, CancellationToken cancellationToken = default)
        {
            try
            {
                if (!Guid.TryParse(await _jwtToken.ExtractUserId(cancellationToken), out Guid UserId))
                {
                    _logger.Error($"\n\n GetAllKitchens Invalid GUID! UserId: {UserId}");
                    return new ResponseDto<Response<List<GetBannerDto>>>
                    {
                        Message = "Invalid user ID format!",
                        Status = 401
                    };
                }

                var user = await _userRepository.GetById(UserId, cancellationToken);

                // A fresh filter is built from the incoming page number and size, and it is this
                // copy that is used for the query and for the currentPage and pageSize in the
                // response.
                var paginationFilter = new PaginationFilter(filter.PageNumber, filter.PageSize);

                // The default predicate limits rows to the caller and hides deleted banners; each
                // search case below repeats both conditions and adds its own.
                System.Linq.Expressions.Expression<Func<Banner, bool>> predicate = banner => banner.UserId == UserId && banner.Status != GlobalEnums.Status.Deleted;
                Func<IQueryable<Banner>, IOrderedQueryable<Banner>> orderBy = query => query.OrderByDescending(k => k.CreatedAt);

                // The key is parsed case-insensitively into SearchAll, and the search applies only
                // when the key parses and search has non-whitespace text; otherwise the default
                // predicate stands.
                if (Enum.TryParse(key, true, out GlobalEnums.SearchAll searchType) && !string.IsNullOrWhiteSpace(search))
                {
                    switch (searchType)
                    {
                        case GlobalEnums.SearchAll.Title:
                            predicate = k => k.UserId == UserId && k.Status != GlobalEnums.Status.Deleted && k.Title.Contains(search);
                            break;
                        case GlobalEnums.SearchAll.ClientName:
                            // ClientName matches against the related User's Name; any other
                            // SearchAll value falls through the switch and keeps the default
                            // predicate.
                            predicate = k => k.UserId == UserId && k.Status != GlobalEnums.Status.Deleted && k.User.Name.Contains(search);
                            break;
                    }
                }

                var (bannerDto, totalRecords) = await _bannerRepository.GetAllBannersAsync(
                predicate,
                orderBy,
                paginationFilter,
                asNoTracking: true,
                cancellationToken);
                // Select mutates and returns each DTO in place, and ToList forces the conversion
                // to run once over the page.
                bannerDto = bannerDto.Select(b =>
                    {
                        b.StartDate = _timeZoneHelper.ConvertUtcToUserLocalTime(user.TimeZone, b.StartDate);
                        b.EndDate = _timeZoneHelper.ConvertUtcToUserLocalTime(user.TimeZone, b.EndDate);
                        // The formatted strings are built after conversion, so they show local
                        // time, using the full month name, two-digit day, four-digit year and a
                        // 12-hour clock with an AM/PM designator.
                        b.FormaatedStartDate = b.StartDate.ToString("MMMM dd yyyy, hh:mm tt");
                        b.FormaatedEndDate = b.EndDate.ToString("MMMM dd yyyy, hh:mm tt");
                        b.CreatedAt = _timeZoneHelper.ConvertUtcToUserLocalTime(user.TimeZone, b.CreatedAt);
                        b.UpdatedAt = _timeZoneHelper.ConvertUtcToUserLocalTime(user.TimeZone, b.UpdatedAt);
                        return b;
                    }
               ).ToList();

                // totalRecords is the count the repository reports for the whole filtered set,
                // which the helper uses to work out total pages and the previous/next flags.
                var pagedResponse = _paginationHelper.CreatePagedResponse(bannerDto, paginationFilter, totalRecords);

                var paginationModel = new Response<List<GetBannerDto>>
                {
                    ResponseData = pagedResponse.ResponseData,
                    currentPage = paginationFilter.PageNumber,
                    pageSize = paginationFilter.PageSize,
                    totalCount = pagedResponse.totalCount,
                    totalPages = pagedResponse.totalPages,
                    hasPrevious = pagedResponse.hasPrevious,
                    hasNext = pagedResponse.hasNext
                };

                return new ResponseDto<Response<List<GetBannerDto>>>
                {
                    Status = 200,
                    Message = paginationModel.ResponseData.Any() ? "Banners retreived successfully" : "Banners not found!",
                    Data = paginationModel
                };
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled during GetAllKitchens.");
                return new ResponseDto<Response<List<GetBannerDto>>>
                {
                    Message = "Operation timed out.",
                    Status = 408
                };
            }
            catch (Exception ex)
            {
                // Only the exception message is logged here, not the exception object with its
                // stack trace.
                _logger.Error("An error occurred while retreving the banners: " + ex.Message);

                return new ResponseDto<Response<List<GetBannerDto>>>
                {
                    Message = "An error occurred while retrieving banners: " + ex.Message,
                    Status = 500
                };
            }
        }

        /// <summary>
        /// Looks the banner up by id without a status filter, marks it Deleted and then calls the
        /// repository delete before saving.
        /// </summary>
        public async Task<ResponseDto<string>> DeleteBannerAsync(Guid id, CancellationToken cancellationToken = default)
        {
            try
            {
                var banner = await _bannerRepository.GetByIdAsync(id, null, null, true, cancellationToken);
                if (banner == null)
                {
                    _logger.Error("Banner not found.");
                    return new ResponseDto<string> { Status = 404, Message = "Banner not found." };
                }
                // The status is set on the loaded entity before DeleteAsync is called with the id,
                // and SaveChangesAsync commits whatever the two steps tracked.
                banner.Status = GlobalEnums.Status.Deleted;
                await _bannerRepository.DeleteAsync(id, cancellationToken);
                await _bannerRepository.SaveChangesAsync(cancellationToken);

                return new ResponseDto<string>
                {
                    Status = 200,
                    Message = "Banner deleted successfully."
                };
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled while deleting the banner.");
                return new ResponseDto<string> { Message = "Operation timed out.", Status = 408 };
            }
            catch (Exception ex)
            {
                _logger.Error("An error occurred while deleting the banner: " + ex.Message);
                return new ResponseDto<string> { Status = 500, Message = "An error occurred while deleting the banner: " + ex.Message };
            }
        }

        /// <summary>
        /// Sets any supplied status, Deleted included, on a banner found by id with no status
        /// filter, and stamps UpdatedAt in UTC.
        /// </summary>
        public async Task<ResponseDto<string>> UpdateBannerStatusAsync(Guid Id, GlobalEnums.Status status, CancellationToken cancellationToken = default)
        {
            try
            {
                var banner = await _bannerRepository.GetByIdAsync(Id, null, null, true, cancellationToken);

                if (banner == null)
                {
                    _logger.Error("Banner not found.");
                    return new ResponseDto<string> { Status = 404, Message = "Banner not found." };
                }

                banner.Status = status;
                banner.UpdatedAt = DateTime.UtcNow;

                // Unlike UpdateBannerAsync, this call passes the cancellation token to
                // UpdateAsync.
                await _bannerRepository.UpdateAsync(banner, cancellationToken);
                await _bannerRepository.SaveChangesAsync(cancellationToken);

                return new ResponseDto<string> { Status = 200, Message = "Banner status updated successfully." };
            }
            catch (OperationCanceledException)
            {
                _logger.Error("Operation was canceled while updating the banner status.");
                return new ResponseDto<string> { Message = "Operation timed out.", Status = 408 };
            }
            catch (Exception ex)
            {
                _logger.Error("An error occurred while updating the banner status: " + ex.Message);
                return new ResponseDto<string> { Status = 500, Message = "An error occurred while updating the banner status: " + ex.Message };
            }
        }
    }
}
