using Solvono.Business.Concrete.SuperAdmin;
using Solvono.DataObject.DTOs.Geofence;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.Entities;
using Solvono.Shared.Enums;
using Solvono.Shared.Models.Pagination;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Solvono.Presentation.Controllers.SuperAdmin.Geofencing
{
    /// <summary>
    /// All geofencing endpoints require AdminsOnlyPolicy. The service interface is imported from
    /// the Business.Concrete.SuperAdmin namespace.
    /// </summary>
    [Authorize(Policy = "AdminsOnlyPolicy")]
    [Route("superadmin/geofencing")]
    [ApiController]
    public class GeofencingController : ControllerBase
    {
        private readonly IGeofencingService _geofencingService;

        public GeofencingController(IGeofencingService geofencingService)
        {
            _geofencingService = geofencingService;
        }

        [HttpPost("add")]
        public async Task<ResponseDto<string>> AddGeofenceAsync([FromBody] GeofencingDto dto, CancellationToken cancellationToken)
        {
            return await _geofencingService.AddGeofenceAsync(dto, cancellationToken);
        }

        [HttpPut("update")]
        public async Task<ResponseDto<string>> UpdateGeofenceAsync([FromQuery] Guid id, [FromBody] GeofencingDto dto, CancellationToken cancellationToken)
        {
            // The geofence id comes from the query string, and its new values come from the JSON
            // body.
            return await _geofencingService.UpdateGeofenceAsync(id, dto, cancellationToken);
        }

        [HttpGet("get")]
        public async Task<ResponseDto<GeofencingVM>> GetGeofenceByIdAsync([FromQuery] Guid id, CancellationToken cancellationToken)
        {
            return await _geofencingService.GetGeofenceByIdAsync(id, cancellationToken);
        }

        [HttpGet("all")]
        public async Task<ResponseDto<Response<List<GeofencingVM>>>> GetAllGeofencesAsync([FromQuery] PaginationFilter filter, string key, string search, CancellationToken cancellationToken)
        {
            // Paging values come from PaginationFilter query fields. key and search pass to the
            // service unchanged.
            return await _geofencingService.GetAllGeofencesAsync(filter, key, search, cancellationToken);
        }

        [HttpDelete("delete")]
        public async Task<ResponseDto<string>> DeleteGeofenceAsync([FromQuery] Guid id, CancellationToken cancellationToken)
        {
            return await _geofencingService.DeleteGeofenceAsync(id, cancellationToken);
        }

        [HttpPut("update-status")]
        public async Task<ResponseDto<string>> UpdateGeofenceStatusAsync([FromQuery] Guid id, [FromQuery] GlobalEnums.Status status, CancellationToken cancellationToken)
        {
            // status is parsed from the query string as a GlobalEnums.Status value.
            return await _geofencingService.UpdateGeofenceStatusAsync(id, status, cancellationToken);
        }

        [HttpGet("delivery-charges")]
        public async Task<ResponseDto<List<DeliveryDistanceChargesViewModel>>> GetDeliveryDistanceChargesAsync(CancellationToken cancellationToken)
        {
            // GET, POST, PUT and DELETE on "delivery-charges" reach four different actions by HTTP
            // verb alone, so renaming the route moves all four.
            return await _geofencingService.GetDeliveryDistanceChargesAsync(cancellationToken);
        }

        [HttpPost("delivery-charges")]
        public async Task<ResponseDto<string>> AddDeliveryDistanceChargesAsync([FromBody] AddDeliveryDistanceChargesDto dto, CancellationToken cancellationToken)
        {
            return await _geofencingService.AddDeliveryDistanceChargesAsync(dto, cancellationToken);
        }

        [HttpPut("delivery-charges")]
        public async Task<ResponseDto<string>> UpdateDeliveryDistanceCharges([FromBody] UpdateDeliveryDistanceChargesDto dto, CancellationToken cancellationToken)
        {
            // Update and the status change below find their target through the body DTO, while
            // delete takes its id from the query string.
            return await _geofencingService.UpdateDeliveryDistanceCharges(dto, cancellationToken);
        }

        [HttpDelete("delivery-charges")]
        public async Task<ResponseDto<string>> DeleteDeliveryDistanceChargeAsync([FromQuery] Guid id, CancellationToken cancellationToken)
        {
            return await _geofencingService.DeleteDeliveryDistanceChargeAsync(id, cancellationToken);
        }

        [HttpPut("delivery-charges/status")]
        public async Task<ResponseDto<string>> StatusUpdateDeliveryDistanceCharges([FromBody] StatusUpdateDeliveryDistanceChargesDto dto, CancellationToken cancellationToken)
        {
            return await _geofencingService.StatusUpdateDeliveryDistanceCharges(dto, cancellationToken);
        }

        [HttpGet("default-commissions")]
        public async Task<ResponseDto<DefaultCommissions>> GetDefaultCommissionsAsync(CancellationToken cancellationToken)
        {
            // This returns the DefaultCommissions entity type directly, so entity changes alter
            // the response shape.
            return await _geofencingService.GetDefaultCommissionsAsync(cancellationToken);
        }

        [HttpPut("default-commissions")]
        public async Task<ResponseDto<UpdateDefaultCommissionsDto>> UpdateDefaultCommissionsAsync([FromBody] UpdateDefaultCommissionsDto dto, CancellationToken cancellationToken)
        {
            // The response echoes the update DTO type rather than the stored entity.
            return await _geofencingService.UpdateDefaultCommissionsAsync(dto, cancellationToken);
        }
    }
}
