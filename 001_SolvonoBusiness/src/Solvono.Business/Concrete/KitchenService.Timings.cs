/*
 * Updates the signed-in user's kitchen timings. The user id comes from the JWT, the posted DTOs
 * are mapped to KitchenTiming entities, each is stamped with the user's kitchen id, and the
 * repository update is then saved. Results are reported as ResponseDto status codes, not thrown
 * exceptions.
 */
using AutoMapper;
using Solvono.Business.Abstract;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.User;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Shared.Enums;
using Solvono.Shared.Extensions;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System.Security.Cryptography;

namespace Solvono.Business.Concrete
{
public partial class KitchenService : BaseService, IKitchenService
{
public async Task<ResponseDto<List<UpdateKitchenTimingsDto>>> UpdateKtchenTimingsAsync(List<UpdateKitchenTimingsDto> kitchenTimingDto, CancellationToken cancellationToken)
{
ResponseDto<List<UpdateKitchenTimingsDto>> response = new();
try
{
string UserId = await _jwtToken.ExtractUserId(cancellationToken);
// A user id that is not a GUID ends the call with 401 and an empty list, before any mapping or
// repository access.
if (!Guid.TryParse(UserId, out Guid guidUserId))
{
_logger.Error($"\n\n Update GetOnlineStatusAsync Invalid GUID! UserId: {guidUserId}");
response.Status = 401;
response.Message = "Invalid user ID format!";
response.Data = new List<UpdateKitchenTimingsDto>();
return response;
}
List<KitchenTiming> kitchentimings = _mapper.Map<List<KitchenTiming>>(kitchenTimingDto);
// Null or empty input gives 400 with null data, and nothing is written.
if (kitchentimings == null || kitchentimings.Count() == 0)
{
response.Status = 400;
response.Message = "Invalid kitchen timings posted!";
response.Data = null;
return response;
}

    Guid KitchenId = await _kitchenRepository.GetUsersKitchenIdAsync(guidUserId, cancellationToken);
    // Any kitchen id sent by the client is overwritten with the caller's own kitchen.
    kitchentimings.ForEach(item => { item.KitchenId = KitchenId; });
    await _kitchenRepository.UpdateKitchenTimings(kitchentimings, cancellationToken);
    await _kitchenRepository.SaveChangesAsync(cancellationToken);
    response.Status = 200;
    response.Message = "Kitchen timings updated sucessfully";
    // The response echoes the posted DTOs, not the saved entities.
    response.Data = kitchenTimingDto; 
}
catch (OperationCanceledException)
{
    // Cancellation is caught ahead of the general handler, so it reports 408 rather than 500.
    _logger.Error("Operation was canceled during UpdatekitchenAsync.");
    response.Status = 408;
    response.Message = "Operation timed out.";
}
catch (Exception ex)
{
    _logger.Error(ex, "An unexpected error occurred during UpdatekitchenAsync.");
    response.Status = 500;
    response.Message = "An unexpected error occurred." + ex.Message;
}
return response;
}

}
}
