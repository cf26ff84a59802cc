/*
 * Declares the rider repository operations that detach a rider from an order: deleting an order
 * rider search record, and dropping one order id from the pick list stored on a rider.
 */
#region

using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract.Generic;
using Solvono.DataObject.DTOs.Order;
using Solvono.DataObject.DTOs.Rider;
using Solvono.DataObject.DTOs.SuperAdmin.Dashboard;
using Solvono.DataObject.DTOs.SuperAdmin.Report;
using Microsoft.AspNetCore.Http;

#endregion

namespace Solvono.Infrastructure.Repositories.Abstract;

public partial interface IRiderRepository : IGenericRepository<Rider>
{
    void RemoveOrderSearchRiderAsync(OrderRiderSearch orderRiderSearch);

    void RemoveOrderPickId(Rider rider, Guid orderIdToRemove);
}
