using Solvono.Business.Abstract.SuperAdmin;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.SuperAdmin.Faq;
using Solvono.DataObject.Entities;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Solvono.Presentation.Controllers.SuperAdmin.FAQ
{
    /// <summary>
    /// All FAQ endpoints require AdminsOnlyPolicy.
    /// </summary>
    [Authorize(Policy = "AdminsOnlyPolicy")]
    [Route("superadmin/faq")]
    [ApiController]
    public class FAQController : ControllerBase
    {
        private readonly IFAQService _faqService;

        public FAQController(IFAQService faqService)
        {
            _faqService = faqService;
        }

        [HttpPost("add")]
        public async Task<ResponseDto<DataObject.Entities.FAQ>> AddFAQAsync([FromBody] FAQDto faqDto, CancellationToken cancellationToken)
        {
            // This returns the FAQ entity type, not FAQDto, so changes to the entity's shape
            // change this response.
            return await _faqService.AddFAQAsync(faqDto, cancellationToken);
        }

        [HttpGet("get")]
        public async Task<ResponseDto<FAQDto>> GetFAQByIdAsync([FromQuery] Guid id, CancellationToken cancellationToken)
        {
            return await _faqService.GetFAQByIdAsync(id, cancellationToken);
        }

        [HttpGet("all")]
        public async Task<ResponseDto<IEnumerable<FAQDto>>> GetAllFAQsAsync(CancellationToken cancellationToken)
        {
            return await _faqService.GetAllFAQsAsync(cancellationToken);
        }

        [HttpPut("update")]
        public async Task<ResponseDto<DataObject.Entities.FAQ>> UpdateFAQAsync([FromBody] FAQDto faqDto, CancellationToken cancellationToken)
        {
            // There is no separate id parameter, so the FAQ to update is identified only by what
            // the body carries.
            return await _faqService.UpdateFAQAsync(faqDto, cancellationToken);
        }

        [HttpDelete("delete")]
        public async Task<ResponseDto<string>> DeleteFAQAsync([FromQuery] Guid id, CancellationToken cancellationToken)
        {
            // id is read from the query string, not the route.
            return await _faqService.DeleteFAQAsync(id, cancellationToken);
        }
    }
}
