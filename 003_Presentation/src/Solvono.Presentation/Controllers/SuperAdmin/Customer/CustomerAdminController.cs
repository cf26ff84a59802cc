using Solvono.Business.Abstract;
using Solvono.DataObject.DTOs.Customer;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.SuperAdmin.Customer;
using Solvono.Shared.Enums;
using Solvono.Shared.Models.Pagination;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Solvono.Presentation.Controllers.SuperAdmin.Customer
{
    /// <summary>
    /// All customer admin endpoints require AdminsOnlyPolicy.
    /// </summary>
    [Authorize(Policy = "AdminsOnlyPolicy")]
    [Route("superadmin/customer")]
    [ApiController]
    public class CustomerAdminController : ControllerBase
    {
        private readonly ICustomerService _customerService;

        public CustomerAdminController(ICustomerService customerService)
        {
            _customerService = customerService;
        }

        [HttpGet("all")]
        public async Task<ResponseDto<Response<List<CustomerViewModel>>>> GetAllCustomersAsync([FromQuery] PaginationFilter filter, [FromQuery] GlobalEnums.UserStatus status, string key, string search, string sorting, CancellationToken cancellationToken)
        {
            // status is parsed from the query string as a UserStatus enum. key, search and sorting
            // go to the service unchanged for it to interpret.
            return await _customerService.GetAllCustomersAsync(filter, status, key, search, sorting, cancellationToken);
        }

        [HttpGet("get-customer")]
        public async Task<ResponseDto<CustomerGetByIdViewModel>> GetCustomerAsync([FromQuery] Guid customerId, DateTime? startdate, DateTime? enddate, CancellationToken cancellationToken)
        {
            // startdate and enddate are optional, and a null for either is passed through to the
            // service as-is.
            return await _customerService.GetCustomerAsync(customerId, startdate, enddate, cancellationToken);
        }

        [HttpPut("update-status")]
        public async Task<ResponseDto<UpdateCustomerStatusDto>> UpdateCustomerStatusAsync([FromQuery] Guid customerId, [FromQuery] GlobalEnums.UserStatus status, CancellationToken cancellationToken)
        {
            return await _customerService.UpdateCustomerStatusAsync(customerId, status, cancellationToken);
        }

        [HttpPut("block-customer")]
        public async Task<ResponseDto<UpdateCustomerStatusDto>> BlockCustomer([FromQuery] Guid customerId, [FromBody] BlockCustomerDto dto, CancellationToken cancellationToken)
        {
            // customerId comes from the query string, and the block details come from the JSON
            // body.
            return await _customerService.BlockCustomer(customerId, dto, cancellationToken);
        }

        [HttpGet("columns")]
        public async Task<ResponseDto<GetCustomerColumnDto>> GetCustomerColumnByUserIdAsync(CancellationToken cancellationToken)
        {
            // No user id is passed despite the method name, so the service decides whose column
            // settings to return.
            return await _customerService.GetCustomerColumnByUserIdAsync(cancellationToken);
        }

        [HttpPut("columns")]
        public async Task<ResponseDto<CustomerColumnDto>> UpdateCustomerColumnAsync([FromBody] CustomerColumnDto customerColumn, CancellationToken cancellationToken)
        {
            // The "columns" route serves GET for reading the settings and PUT for saving them,
            // told apart only by HTTP verb.
            return await _customerService.UpdateCustomerColumnAsync(customerColumn, cancellationToken);
        }
    }
}
