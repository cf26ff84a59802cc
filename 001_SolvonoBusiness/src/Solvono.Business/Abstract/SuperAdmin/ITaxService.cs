/*
 * Taxes are listed a page at a time with key and search filters. Full updates and status changes
 * use separate DTOs, and the update returns an UpdateTaxViewModel.
 */
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.Tax;
using Solvono.Shared.Models.Pagination;

namespace Solvono.Business.Abstract.SuperAdmin
{
    public interface ITaxService
    {
        #region Tax

        Task<ResponseDto<Response<List<TaxesViewModel>>>> GetTaxesAsync(PaginationFilter filter, string key, string search, CancellationToken cancellationToken = default);
        /// <summary>
        /// Returns a Guid rather than a string message, unlike the status update and delete.
        /// </summary>
        Task<ResponseDto<Guid>> AddTaxAsync(AddTaxDto addTaxDto, CancellationToken cancellationToken = default);
        Task<ResponseDto<UpdateTaxViewModel>> UpdateTaxAsync(UpdateTaxDto updateTaxDto, CancellationToken cancellationToken = default);
        Task<ResponseDto<string>> UpdateTaxStatusAsync(UpdateTaxStatusDto updateTaxStatusDto, CancellationToken cancellationToken = default);
        Task<ResponseDto<string>> DeleteTaxAsync(Guid Id, CancellationToken cancellationToken = default);
        #endregion

    }
}
