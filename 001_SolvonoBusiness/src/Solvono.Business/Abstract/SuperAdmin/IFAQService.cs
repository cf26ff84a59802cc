/*
 * FAQ create, read, update and delete. Add and update return the FAQ entity while reads return
 * FAQDto. Update takes no separate id, and every token is required.
 */
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.SuperAdmin.Faq;
using Solvono.DataObject.Entities;

namespace Solvono.Business.Abstract.SuperAdmin
{
    public interface IFAQService
    {
        #region FAQ

        Task<ResponseDto<FAQ>> AddFAQAsync(FAQDto faqDto, CancellationToken cancellationToken);
        Task<ResponseDto<FAQDto>> GetFAQByIdAsync(Guid id, CancellationToken cancellationToken);
        Task<ResponseDto<IEnumerable<FAQDto>>> GetAllFAQsAsync(CancellationToken cancellationToken);
        Task<ResponseDto<FAQ>> UpdateFAQAsync(FAQDto faqDto, CancellationToken cancellationToken);
        Task<ResponseDto<string>> DeleteFAQAsync(Guid id, CancellationToken cancellationToken);

        #endregion
    }
}
