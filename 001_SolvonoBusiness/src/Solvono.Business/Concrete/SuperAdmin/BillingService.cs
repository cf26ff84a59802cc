/*
 * Manages billing plans for the super-admin area: it creates, reads, updates and deletes plans
 * together with their feature rows, and it reads kitchen transactions along with a payment total.
 * The write operations open a unit-of-work transaction and stage their changes through the
 * repositories. They then save and commit, and roll back in their catch blocks. The read
 * operations call the billing repository directly, with no transaction. Each public operation
 * catches its own exceptions and returns a ResponseDto with status 200, 404 or 500, so a caller
 * always gets a response object rather than a thrown exception.
 */
using AutoMapper;
using Solvono.Business.Abstract.JwtToken;
using Solvono.Business.Abstract.SuperAdmin;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.SuperAdmin.Billing;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Abstract.Generic;
using Solvono.Infrastructure.Repositories.Abstract.UnitOfWork;
using Solvono.Shared.Helpers.TimeZoneHelper;
using Microsoft.AspNetCore.Http;
using Serilog;

namespace Solvono.Business.Concrete.SuperAdmin;

/// <summary>
/// The _unitOfWork, _mapper and _logger members used below are not declared in this class; they are
/// reached through BaseService, which receives them from this constructor.
/// </summary>
public class BillingService : BaseService, IBillingService
{
    /// <summary>
    /// Used for inserting a plan, loading it tracked by id, updating it and deleting it by id.
    /// </summary>
    private readonly IGenericRepository<BillingPlan> _billingPlanRepository;
    /// <summary>
    /// Only inserts go through this repository; feature rows are removed in bulk through
    /// _billingRepository instead.
    /// </summary>
    private readonly IGenericRepository<BillingPlanFeatures> _billingPlanFeaturesRepository;
    /// <summary>
    /// Supplies the read projections (plans with features, kitchen transactions, payment total) and
    /// the bulk removal of a plan's features by plan id.
    /// </summary>
    private readonly IBillingRepository _billingRepository;

    /// <summary>
    /// Shared dependencies are forwarded to the base class, and only the three repositories are
    /// kept as fields here.
    /// </summary>
    public BillingService(
        IMapper mapper,
        IGenericRepository<BillingPlan> billingPlanRepository,
        IGenericRepository<BillingPlanFeatures> billingPlanFeaturesRepository,
        IUnitOfWork unitOfWork,
        ITimeZoneHelper timeZoneHelper,
        IJwtToken jwtToken,
        ILogger logger,
        IBillingRepository billingRepository) : base(unitOfWork, jwtToken, mapper, timeZoneHelper, logger)
    {
        _billingPlanRepository = billingPlanRepository;
        _billingPlanFeaturesRepository = billingPlanFeaturesRepository;
        _billingRepository = billingRepository;
    }

    /// <summary>
    /// Maps the DTO to a new plan entity, stamps it, adds it and then adds one feature row per
    /// string in Features, all inside one transaction that is saved and committed together. Data in
    /// the success response is the incoming DTO, not the saved entity, so values set here, such as
    /// the timestamps, do not appear in it.
    /// </summary>
    public async Task<ResponseDto<BillingPlanDto>> AddBillingPlanAsync(BillingPlanDto billingPlanDto, CancellationToken cancellationToken)
    {
        try
        {
            await _unitOfWork.BeginTransactionAsync(cancellationToken);

            // Any Id carried by the DTO goes to the entity through the mapper; the feature rows
            // below depend on that Id.
            var billingPlan = _mapper.Map<BillingPlan>(billingPlanDto);
            // The two stamps come from separate DateTime.UtcNow calls, so they can differ by a few
            // ticks.
            billingPlan.CreatedAt = DateTime.UtcNow;
            billingPlan.UpdatedAt = DateTime.UtcNow;

            // The loop below reads billingPlan.Id right after this call, so the Id must already be
            // set, either by the mapper or by AddAsync, before SaveChangesAsync runs; otherwise
            // the feature rows would not point at the saved plan.
            await _billingPlanRepository.AddAsync(billingPlan, cancellationToken);

            // Each string becomes its own row and duplicates are not merged: Features ["Wifi",
            // "Wifi"] produces two rows. A null Features makes Any throw, which the general catch
            // turns into a 500 with a rollback.
            if (billingPlanDto.Features.Any())
            {
                foreach (var feature in billingPlanDto.Features)
                {
                    var billingPlanFeature = new BillingPlanFeatures
                    {
                        BillingPlanId = billingPlan.Id,
                        Feature = feature
                    };
                    billingPlanFeature.CreatedAt = DateTime.UtcNow;
                    billingPlanFeature.UpdatedAt = DateTime.UtcNow;
                    await _billingPlanFeaturesRepository.AddAsync(billingPlanFeature, cancellationToken);
                }
            }

            // The plan and all of its feature rows are written in this one save, and the
            // transaction is committed only afterwards. If the save fails, the catch rolls back
            // and nothing is kept.
            await _unitOfWork.SaveChangesAsync(cancellationToken);
            await _unitOfWork.CommitAsync(cancellationToken);

            return new ResponseDto<BillingPlanDto>
            {
                Status = StatusCodes.Status200OK,
                Message = "Billing plan added successfully.",
                Data = billingPlanDto
            };
        }
        catch (OperationCanceledException)
        {
            // A cancellation is logged apart from other failures, but the caller sees the same 500
            // status, this time without an exception message.
            _logger.Error("Operation was canceled during Adding Billing.");
            await _unitOfWork.RollbackAsync(cancellationToken);
            return new ResponseDto<BillingPlanDto>
            {
                Status = StatusCodes.Status500InternalServerError,
                Message = "An error occurred while adding the billing plan",
                Data = null
            };
        }
        catch (Exception ex)
        {
            // The exception message goes into both the log and the response message returned to
            // the caller.
            _logger.Error("An error occurred while adding the billing plan: " + ex.Message);
            await _unitOfWork.RollbackAsync(cancellationToken);
            return new ResponseDto<BillingPlanDto>
            {
                Status = StatusCodes.Status500InternalServerError,
                Message = "An error occurred while adding the billing plan: " + ex.Message,
                Data = null
            };
        }
    }

    /// <summary>
    /// A read-only lookup with no transaction; the repository already returns the view model with
    /// its features, so no mapping happens here. A null result becomes a 404.
    /// </summary>
    public async Task<ResponseDto<BillingPlanViewModel>> GetBillingPlanByIdAsync(Guid id,
        CancellationToken cancellationToken = default)
    {
        try
        {
            var billingPlan = await _billingRepository.GetBillingPlanAndFeaturesByIdAsync(id, cancellationToken);

            if (billingPlan == null)
            {
                return new ResponseDto<BillingPlanViewModel>
                {
                    Status = StatusCodes.Status404NotFound,
                    Message = "Billing plan not found.",
                    Data = null
                };
            }

            return new ResponseDto<BillingPlanViewModel>
            {
                Status = StatusCodes.Status200OK,
                Message = "Billing plan retrieved successfully.",
                Data = billingPlan
            };
        }
        catch (OperationCanceledException)
        {
            // Cancellation and other failures both produce a 500; only the general case appends
            // ex.Message.
            _logger.Error("Operation was canceled during Retriving Billing.");
            return new ResponseDto<BillingPlanViewModel>
            {
                Status = StatusCodes.Status500InternalServerError,
                Message = "An error occurred while retrieving the billing plan",
                Data = null
            };
        }
        catch (Exception ex)
        {
            _logger.Error("An error occurred while retreving the billing plan: " + ex.Message);
            return new ResponseDto<BillingPlanViewModel>
            {
                Status = StatusCodes.Status500InternalServerError,
                Message = "An error occurred while retrieving the billing plan: " + ex.Message,
                Data = null
            };
        }
    }

    /// <summary>
    /// There is no null or empty check: whatever list the repository returns, including an empty
    /// one, is sent back with status 200.
    /// </summary>
    public async Task<ResponseDto<List<BillingPlanViewModel>>> GetAllBillingPlansAsync(
        CancellationToken cancellationToken = default)
    {
        try
        {
            var billingPlans = await _billingRepository.GetBillingPlanAndFeaturesAsync(cancellationToken);

            return new ResponseDto<List<BillingPlanViewModel>>
            {
                Status = StatusCodes.Status200OK,
                Message = "Billing plans retrieved successfully.",
                Data = billingPlans
            };
        }
        catch (OperationCanceledException)
        {
            _logger.Error("Operation was canceled during Getting Billing.");
            return new ResponseDto<List<BillingPlanViewModel>>
            {
                Status = StatusCodes.Status500InternalServerError,
                Message = "An error occurred while retrieving billing plans",
                Data = null
            };
        }
        catch (Exception ex)
        {
            _logger.Error("An error occurred while retreving the billing plans: " + ex.Message);
            return new ResponseDto<List<BillingPlanViewModel>>
            {
                Status = StatusCodes.Status500InternalServerError,
                Message = "An error occurred while retrieving billing plans: " + ex.Message,
                Data = null
            };
        }
    }

    /// <summary>
    /// Fetches a single kitchen transaction by id; a null result gives a 404 and a found one gives
    /// a 200. The response texts reuse the wording of the plan lookup.
    /// </summary>
    public async Task<ResponseDto<KitchenTransactionDto>> DownloadTransactionMethod(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            var billingPlan = await _billingRepository.GetKitchenTransactionsByIdAsync(id, cancellationToken);

            if (billingPlan == null)
            {
                return new ResponseDto<KitchenTransactionDto>
                {
                    Status = StatusCodes.Status404NotFound,
                    Message = "Billing plan not found.",
                    Data = null
                };
            }

            return new ResponseDto<KitchenTransactionDto>
            {
                Status = StatusCodes.Status200OK,
                Message = "Billing plan retrieved successfully.",
                Data = billingPlan
            };
        }
        catch (OperationCanceledException)
        {
            _logger.Error("Operation was canceled during Retriving Billing.");
            return new ResponseDto<KitchenTransactionDto>
            {
                Status = StatusCodes.Status500InternalServerError,
                Message = "An error occurred while retrieving the billing plan",
                Data = null
            };
        }
        catch (Exception ex)
        {
            _logger.Error("An error occurred while retreving the billing plan: " + ex.Message);
            return new ResponseDto<KitchenTransactionDto>
            {
                Status = StatusCodes.Status500InternalServerError,
                Message = "An error occurred while retrieving the billing plan: " + ex.Message,
                Data = null
            };
        }
    }

    /// <summary>
    /// Combines two separate repository reads into one response; if either throws, the caller gets
    /// a 500 and neither part is returned.
    /// </summary>
    public async Task<ResponseDto<KitchenTransactionResponseDto>> GetAllKitchenTransactionAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // The two calls are awaited one after the other, not run at the same time.
            var kitchenTranscations = await _billingRepository.GetKitchenTransactionsAsync(cancellationToken);
            var totalOrder = await _billingRepository.GetTotalPaymentAmountAsync(cancellationToken);

            // The payment total from the second call is placed in OnlineOrders, next to the
            // transaction list.
            var response = new KitchenTransactionResponseDto()
            {
                KitchenTransactions = kitchenTranscations,
                OnlineOrders = totalOrder
            };

            return new ResponseDto<KitchenTransactionResponseDto>
            {
                Status = StatusCodes.Status200OK,
                Message = "All KitchenTransaction retrieved successfully.",
                Data = response
            };
        }
        catch (OperationCanceledException)
        {
            _logger.Error("Operation was canceled during Getting All KitchenTransaction.");
            return new ResponseDto<KitchenTransactionResponseDto>
            {
                Status = StatusCodes.Status500InternalServerError,
                Message = "An error occurred while retrieving All KitchenTransaction",
                Data = null
            };
        }
        catch (Exception ex)
        {
            _logger.Error("An error occurred while retrieving the All KitchenTranscation: " + ex.Message);
            return new ResponseDto<KitchenTransactionResponseDto>
            {
                Status = StatusCodes.Status500InternalServerError,
                Message = "An error occurred while retrieving AllKitchenTranscation: " + ex.Message,
                Data = null
            };
        }
    }

    /// <summary>
    /// Loads the plan tracked, copies the DTO fields onto it through the mapper, stamps UpdatedAt,
    /// and then replaces its feature list wholesale. For example, if the plan has features [A, B,
    /// C] and the DTO sends [B, D], then after commit only B and D remain, both as new rows with
    /// fresh CreatedAt. An empty Features clears every feature.
    /// </summary>
    public async Task<ResponseDto<UpdateBillingPlanDto>> UpdateBillingPlanAsync(
        UpdateBillingPlanDto billingPlanDto,
        CancellationToken cancellationToken = default)
    {
        try
        {
            await _unitOfWork.BeginTransactionAsync(cancellationToken);

            // tracking: true lets the field values mapped onto the entity below be detected when
            // the changes are saved.
            var existingBillingPlan = await _billingPlanRepository.GetByIdAsync(billingPlanDto.Id, tracking: true, cancellationToken: cancellationToken);
            // This return comes after BeginTransactionAsync, with no commit or rollback on this
            // path.
            if (existingBillingPlan == null)
            {
                return new ResponseDto<UpdateBillingPlanDto>
                {
                    Status = StatusCodes.Status404NotFound,
                    Message = "Billing plan not found.",
                    Data = null
                };
            }

            // Map the updated fields
            _mapper.Map(billingPlanDto, existingBillingPlan);
            existingBillingPlan.UpdatedAt = DateTime.UtcNow;
            // The entity is already tracked; this call stages the update, which is written by
            // SaveChangesAsync further down.
            await _billingPlanRepository.UpdateAsync(existingBillingPlan, cancellationToken);

            // Update the features if needed
            await _billingRepository.RemoveBillingPlanFeaturesByIdAsync(billingPlanDto.Id, cancellationToken);

            if (billingPlanDto.Features.Any())
            {
                foreach (var feature in billingPlanDto.Features)
                {
                    // The plan id comes from the DTO, which has just been confirmed to match an
                    // existing plan.
                    var billingPlanFeature = new BillingPlanFeatures
                    {
                        BillingPlanId = billingPlanDto.Id,
                        Feature = feature
                    };
                    billingPlanFeature.CreatedAt = DateTime.UtcNow;
                    billingPlanFeature.UpdatedAt = DateTime.UtcNow;
                    await _billingPlanFeaturesRepository.AddAsync(billingPlanFeature, cancellationToken);
                }
            }

            // The plan update, the feature removal and the new feature rows are committed
            // together; a failure before commit rolls back all three through the catch blocks.
            await _unitOfWork.SaveChangesAsync(cancellationToken);
            await _unitOfWork.CommitAsync(cancellationToken);

            return new ResponseDto<UpdateBillingPlanDto>
            {
                Status = StatusCodes.Status200OK,
                Message = "Billing plan updated successfully.",
                Data = billingPlanDto
            };
        }
        catch (OperationCanceledException)
        {
             _logger.Error("Operation was canceled during Update Billing.");
            await _unitOfWork.RollbackAsync(cancellationToken);
            return new ResponseDto<UpdateBillingPlanDto>
            {
                Status = StatusCodes.Status500InternalServerError,
                Message = "An error occurred while updating the billing plan: ",
                Data = null
            };
        }
        catch (Exception ex)
        {
            _logger.Error("An error occurred while updating the billing plan: " + ex.Message);
            await _unitOfWork.RollbackAsync(cancellationToken);
            return new ResponseDto<UpdateBillingPlanDto>
            {
                Status = StatusCodes.Status500InternalServerError,
                Message = "An error occurred while updating the billing plan: " + ex.Message,
                Data = null
            };
        }
    }

    /// <summary>
    /// Confirms that the plan exists, then deletes the plan and its feature rows inside one
    /// transaction, so a failure before commit rolls both back. A missing id returns a 404.
    /// </summary>
    public async Task<ResponseDto<string>> DeleteBillingPlanAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            await _unitOfWork.BeginTransactionAsync(cancellationToken);

            // The loaded entity is used only for the null test; the delete below works by id.
            var existingBillingPlan = await _billingPlanRepository.GetByIdAsync(id, tracking: true, cancellationToken: cancellationToken);
            if (existingBillingPlan == null)
            {
                return new ResponseDto<string>
                {
                    Status = StatusCodes.Status404NotFound,
                    Message = "Billing plan not found.",
                    Data = null
                };
            }

            // Remove features and delete the plan
            await _billingPlanRepository.DeleteAsync(id, cancellationToken);
            // The feature rows are removed after the plan delete call, within the same
            // transaction, and then saved and committed together.
            await _billingRepository.RemoveBillingPlanFeaturesByIdAsync(id, cancellationToken);

            await _unitOfWork.SaveChangesAsync(cancellationToken);
            await _unitOfWork.CommitAsync(cancellationToken);

            // On success, Data holds a fixed confirmation string instead of the deleted plan.
            return new ResponseDto<string>
            {
                Status = StatusCodes.Status200OK,
                Message = "Billing plan deleted successfully.",
                Data = "Billing plan has been successfully deleted."
            };
        }
        catch (OperationCanceledException)
        {
            _logger.Error("Operation was canceled during deleting Billing.");
            await _unitOfWork.RollbackAsync(cancellationToken);
            return new ResponseDto<string>
            {
                Status = StatusCodes.Status500InternalServerError,
                Message = "An error occurred while deleting the billing plan",
                Data = null
            };
        }
        catch (Exception ex)
        {
            // As in the other write operations, the rollback runs before the 500 response that
            // carries the exception message.
            _logger.Error("An error occurred while deleting the billing plan: " + ex.Message);
            await _unitOfWork.RollbackAsync(cancellationToken);
            return new ResponseDto<string>
            {
                Status = StatusCodes.Status500InternalServerError,
                Message = "An error occurred while deleting the billing plan: " + ex.Message,
                Data = null
            };
        }
    }
}
