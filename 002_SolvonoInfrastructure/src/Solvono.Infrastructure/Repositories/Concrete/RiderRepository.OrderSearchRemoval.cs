/*
 * Carries out the rider order-removal operations by changing entities through the shared context.
 * Neither method calls SaveChanges, so the changes reach the database only when the caller saves
 * the context.
 */
#region

using Solvono.DataObject.DTOs.Order;
using Solvono.DataObject.DTOs.Rider;
using Solvono.DataObject.DTOs.SuperAdmin.Dashboard;
using Solvono.DataObject.DTOs.SuperAdmin.Report;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Data;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Microsoft.EntityFrameworkCore;
using Serilog;

#endregion

namespace Solvono.Infrastructure.Repositories.Concrete;

public partial class RiderRepository : GenericRepository<Rider>, IRiderRepository
{
    public void RemoveOrderSearchRiderAsync(OrderRiderSearch orderRiderSearch)
    {
        // This only marks the record as Deleted in the change tracker; the row is removed when the
        // context is saved.
        _context.OrderRiderSearches.Remove(orderRiderSearch);
    }

    public void RemoveOrderPickId(Rider rider, Guid orderIdToRemove)
    {
        // Splits the comma-separated ids, parses each one and drops every entry equal to the given
        // id. A malformed entry makes Guid.Parse throw.
        List<Guid>? orderPickIds = rider.OrderPickIds?
                                        .Split(',', StringSplitOptions.RemoveEmptyEntries)
                                        .Select(Guid.Parse)
                                        .Where(id => id != orderIdToRemove)
                                        .ToList();

        // A null list becomes an empty string. For example, ids A,B,C with B removed are written
        // back as "A,C", with each Guid in its default format.
        rider.OrderPickIds = string.Join(",", orderPickIds ?? new List<Guid>());
    }
}
