/*
 * Declares the kitchen repository contract, which adds one asynchronous query for a kitchen's
 * revenue details over an optional date range to the generic Kitchen repository.
 */
using System;
using System.Dynamic;
using System.Threading;
using System.Threading.Tasks;
using Solvono.DataObject.Entities;
using Solvono.DataObject.Utility;
using Solvono.DataObject.DTOs.KitchenOwner.Kitchen.Response;
using Solvono.DataObject.DTOs.KitchenOwner.Kitchen.Request;
using Solvono.Infrastructure.Repositories.Abstract.Generic;
using Solvono.Shared.Utility.Enums;
using Solvono.DataObject.DTOs.SuperAdmin.Dashboard;

namespace Solvono.Infrastructure.Repositories.Abstract;

public interface IKitchenRepository : IGenericRepository<Kitchen>
{
  /// <summary>
  /// The result is a dynamic object, so callers read its members by name.
  /// </summary>
  Task<ExpandoObject?> GetKitchenDetailsAsync(
    Guid kitchenId,
    DateTime? startDate,
    DateTime? endDate,
    CancellationToken cancellationToken = default);
}
