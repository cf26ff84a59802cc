/*
 * Declares the super-admin contract for geofences, delivery distance charges and default
 * commissions. Geofences get create, update by id, read by id, paged listing with key and search,
 * delete and status change. Distance charges get list, add, update, delete and status update
 * through dedicated DTOs, and default commissions can be read and updated. Every method is
 * asynchronous and returns a ResponseDto.
 */
using Solvono.DataObject.Entities;
using Solvono.Shared.Models.Pagination;
using Solvono.Shared.Enums;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NetTopologySuite.Geometries;
using Solvono.DataObject.DTOs.SuperAdmin.Geofencing;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Geofence;
using System.Threading;
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.Business.Concrete.SuperAdmin
{
    public interface IGeofencingService
    {
        Task<ResponseDto<string>> AddGeofenceAsync(GeofencingDto bannerDto, CancellationToken cancellationToken);

        /// <summary>
        /// Update takes the target Id separately from the GeofencingDto used by add, so one payload
        /// shape serves both calls.
        /// </summary>
        Task<ResponseDto<string>> UpdateGeofenceAsync(Guid Id, GeofencingDto bannerDto, CancellationToken cancellationToken);

        Task<ResponseDto<GeofencingVM>> GetGeofenceByIdAsync(Guid id, CancellationToken cancellationToken = default);

        /// <summary>
        /// Here search is nullable, unlike the plain string search of the role and user listings.
        /// </summary>
        Task<ResponseDto<Response<List<GeofencingVM>>>> GetAllGeofencesAsync(PaginationFilter filter, string key, string? search, CancellationToken cancellationToken = default);

        Task<ResponseDto<string>> DeleteGeofenceAsync(Guid id, CancellationToken cancellationToken = default);

        /// <summary>
        /// Status arrives as a GlobalEnums.Status value with the id, not wrapped in a DTO.
        /// </summary>
        Task<ResponseDto<string>> UpdateGeofenceStatusAsync(Guid Id, GlobalEnums.Status status, CancellationToken cancellationToken = default);

        Task<ResponseDto<List<DeliveryDistanceChargesViewModel>>> GetDeliveryDistanceChargesAsync(CancellationToken cancellationToken = default);

        Task<ResponseDto<string>> AddDeliveryDistanceChargesAsync(AddDeliveryDistanceChargesDto addDeliveryDistanceChargesDto, CancellationToken cancellationToken = default);

        Task<ResponseDto<string>> UpdateDeliveryDistanceCharges(UpdateDeliveryDistanceChargesDto updateDeliveryDistanceChargesDto, CancellationToken cancellationToken = default);

        Task<ResponseDto<string>> DeleteDeliveryDistanceChargeAsync(Guid Id, CancellationToken cancellationToken = default);

        /// <summary>
        /// Distance-charge status changes go through a DTO, whereas geofence status takes an id and
        /// enum directly.
        /// </summary>
        Task<ResponseDto<string>> StatusUpdateDeliveryDistanceCharges(StatusUpdateDeliveryDistanceChargesDto statusupdateDeliveryDistanceChargesDto, CancellationToken cancellationToken = default);
        Task<ResponseDto<DefaultCommissions>> GetDefaultCommissionsAsync(CancellationToken cancellationToken = default);
        /// <summary>
        /// Update answers with the same UpdateDefaultCommissionsDto type it receives, while the
        /// read returns a DefaultCommissions value.
        /// </summary>
        Task<ResponseDto<UpdateDefaultCommissionsDto>> UpdateDefaultCommissionsAsync(UpdateDefaultCommissionsDto updateDefaultCommissionsDto, CancellationToken cancellationToken = default);
    }
}
