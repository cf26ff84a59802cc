/*
 * Provides add, get-by-id, get-all, update and delete operations for FAQ records. Each method
 * calls the FAQ repository, saves through the shared unit of work when it writes, and wraps the
 * outcome in a ResponseDto carrying an HTTP status code, a message and optional data. AutoMapper
 * converts between FAQDto and the FAQ entity in both directions. Exceptions raised inside each try
 * block are caught and returned as responses instead of propagating. Cancellations through the
 * token are handled apart from other errors.
 */
using AutoMapper;
using Solvono.Business.Abstract.JwtToken;
using Solvono.Business.Abstract.SuperAdmin;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract.Generic;
using Solvono.Infrastructure.Repositories.Abstract.UnitOfWork;
using Solvono.DataObject.DTOs.SuperAdmin.Faq;
using Solvono.Shared.Helpers.TimeZoneHelper;
using Microsoft.AspNetCore.Http;
using Serilog;

namespace Solvono.Business.Concrete.SuperAdmin;

/// <summary>
/// Receives _mapper, _unitOfWork and _logger from BaseService, whose constructor is fed the
/// injected services. Only the FAQ repository is held directly by this class.
/// </summary>
public class FAQService : BaseService, IFAQService
{
    /// <summary>
    /// Repository for FAQ entities. All lookups and writes in this class go through it, while
    /// committing is left to _unitOfWork.
    /// </summary>
    private readonly IGenericRepository<FAQ> _faqRepository;

    public FAQService(IMapper mapper, IGenericRepository<FAQ> faqRepository, IUnitOfWork unitOfWork, ITimeZoneHelper timeZoneHelper, IJwtToken jwtToken,ILogger logger)
        : base(unitOfWork, jwtToken, mapper, timeZoneHelper, logger)
    {
        _faqRepository = faqRepository;
    }
    
    /// <summary>
    /// Maps the incoming DTO to a new FAQ entity, adds it, and commits with SaveChangesAsync. On
    /// success, Data holds that same entity instance rather than a DTO.
    /// </summary>
    public async Task<ResponseDto<FAQ>> AddFAQAsync(FAQDto faqDto , CancellationToken cancellationToken)
    {
        try
        {
            var faq = _mapper.Map<FAQ>(faqDto);
            await _faqRepository.AddAsync(faq);
            // Only this call receives the cancellation token. A cancelled save throws
            // OperationCanceledException, which the first catch turns into a 408 response.
            await _unitOfWork.SaveChangesAsync(cancellationToken);

            return new ResponseDto<FAQ>
            {
                Status = StatusCodes.Status200OK,
                Message = "FAQ added successfully.",
                Data = faq
            };
        }
        catch (OperationCanceledException)
        {
            _logger.Error("Operation was canceled during Adding Faq.");
            return new ResponseDto<FAQ>
            {
                Status = StatusCodes.Status408RequestTimeout,
                Message = "Operation timed out."
            };
        }
        catch (Exception ex)
        {
            _logger.Error("Operation was canceled during Faq Adding.");
            return new ResponseDto<FAQ>
            {
                Status = StatusCodes.Status500InternalServerError,
                Message = "Error adding FAQ: " + ex.Message,
                Data = null
            };
        }
    }

    /// <summary>
    /// Returns 404 with null Data when the repository finds nothing for the id. Otherwise it
    /// returns 200 with the entity mapped to a FAQDto.
    /// </summary>
    public async Task<ResponseDto<FAQDto?>> GetFAQByIdAsync(Guid id, CancellationToken cancellationToken)
    {
        try
        {
            var faq = await _faqRepository.GetByIdAsync(id, null, null, true, cancellationToken);
            if (faq is null)
            {
                return new ResponseDto<FAQDto?>
                {
                    Status = StatusCodes.Status404NotFound,
                    Message = "FAQ not found!",
                    Data = null
                };
            }
            // The entity is converted to a DTO here, so callers of this method receive a FAQDto
            // and not the FAQ entity.
            var faqDto = _mapper.Map<FAQDto>(faq);
            return new ResponseDto<FAQDto?>
            {
                Status = StatusCodes.Status200OK,
                Message = "FAQ retrieved successfully.",
                Data = faqDto
            };
        }
        catch (OperationCanceledException)
        {
            _logger.Error("Operation was canceled during Get Faq.");
            return new ResponseDto<FAQDto?>
            {
                Status = StatusCodes.Status200OK,
                Message = "Operation timed out."
            };
        }
        catch (Exception ex)
        {
            _logger.Error("Operation was canceled during Faq Getting By Id.");
            return new ResponseDto<FAQDto?>
            {
                Status = StatusCodes.Status500InternalServerError,
                Message = "An error occurred while retrieving the FAQ: " + ex.Message,
                Data = null
            };
        }
    }

    /// <summary>
    /// Loads FAQs through GetAllAsyncDetail with null as its first argument and maps the whole
    /// sequence in one call. If no rows come back, AutoMapper maps the empty source to an empty
    /// sequence and the response is still 200.
    /// </summary>
    public async Task<ResponseDto<IEnumerable<FAQDto>>> GetAllFAQsAsync(CancellationToken cancellationToken)
    {
        try
        {
            var faqs = await _faqRepository.GetAllAsyncDetail(null, cancellationToken);
            var faqDtos = _mapper.Map<IEnumerable<FAQDto>>(faqs);
            return new ResponseDto<IEnumerable<FAQDto>>
            {
                Status = StatusCodes.Status200OK,
                Message = "FAQs retrieved successfully.",
                Data = faqDtos
            };
        }
        catch (OperationCanceledException)
        {
            _logger.Error("Operation was canceled during Get Faqs.");
            return new ResponseDto<IEnumerable<FAQDto>>
            {
                Status = StatusCodes.Status200OK,
                Message = "Operation timed out."
            };
        }
        catch (Exception ex)
        {
            _logger.Error("Operation was canceled during Faq Getting.");
            return new ResponseDto<IEnumerable<FAQDto>>
            {
                Status = StatusCodes.Status500InternalServerError,
                Message = "An error occurred while retrieving FAQs: " + ex.Message,
                Data = null
            };
        }
    }

    /// <summary>
    /// Loads the existing FAQ using the Id carried in the DTO. When no record matches, it returns
    /// 404 and performs no write.
    /// </summary>
    public async Task<ResponseDto<FAQ>> UpdateFAQAsync(FAQDto faqDto , CancellationToken cancellationToken)
    {
        try
        {   
            var faq = await _faqRepository.GetByIdAsync(faqDto.Id, null, null, true, cancellationToken);
            if (faq is null)
            {
                return new ResponseDto<FAQ>
                {
                    Status = StatusCodes.Status404NotFound,
                    Message = "FAQ not found!",
                    Data = null
                };
            }
            
            // This two-argument Map overload copies the DTO's values onto the loaded entity
            // instead of creating a new one. UpdateAsync and the save therefore work on the
            // instance the repository returned.
            _mapper.Map(faqDto, faq);
            await _faqRepository.UpdateAsync(faq);
            await _unitOfWork.SaveChangesAsync(cancellationToken);

            return new ResponseDto<FAQ>
            {
                Status = StatusCodes.Status200OK,
                Message = "FAQ updated successfully.",
                Data = faq
            };
        }
        catch (OperationCanceledException)
        {
            _logger.Error("Operation was canceled during Updating Faq.");
            return new ResponseDto<FAQ>
            {
                Status = StatusCodes.Status408RequestTimeout,
                Message = "Operation timed out."
            };
        }
        catch (Exception ex)
        {
            _logger.Error("Operation was canceled during Updating Faq");
            return new ResponseDto<FAQ>
            {
                Status = StatusCodes.Status500InternalServerError,
                Message = "An error occurred while updating the FAQ: " + ex.Message,
                Data = null
            };
        }
    }

    /// <summary>
    /// Looks the record up first, so an unknown id yields 404 before DeleteAsync is reached. For
    /// example, a Guid with no matching row makes GetByIdAsync return null, and neither DeleteAsync
    /// nor SaveChangesAsync runs.
    /// </summary>
    public async Task<ResponseDto<string>> DeleteFAQAsync(Guid id, CancellationToken cancellationToken)
    {
        try
        {
            var faq = await _faqRepository.GetByIdAsync(id, null, null, true, cancellationToken);
            if (faq is null)
            {
                return new ResponseDto<string>
                {
                    Status = StatusCodes.Status404NotFound,
                    Message = "FAQ not found!",
                    Data = null
                };
            }
            
            // DeleteAsync receives the id rather than the loaded entity. The removal is committed
            // by the SaveChangesAsync call that follows.
            await _faqRepository.DeleteAsync(id);
            await _unitOfWork.SaveChangesAsync(cancellationToken);
            return new ResponseDto<string>()
            {
                Status = StatusCodes.Status200OK,
                Message = "FAQ deleted successfully.",
                Data = "FAQ has been successfully deleted."
            };

        }
        catch (OperationCanceledException)
        {
            _logger.Error("Operation was canceled during Delete Faq.");
            return new ResponseDto<string>()
            {
                Status = StatusCodes.Status408RequestTimeout,
                Message = "Operation timed out."
            };
        }
        catch (Exception ex)
        {
            // This handler puts the exception's message into both the log entry and the response
            // message. The response sets no Data, so it stays at its default.
            _logger.Error("An error occurred while deleting the FAQ: " + ex.Message);
            return new ResponseDto<string>()
            {
                Status = StatusCodes.Status500InternalServerError,
                Message = "An error occurred while deleting the FAQ: " + ex.Message
            };
        }
        
    }
}
