/*
 * Declares the rider repository's contract for summing one rider's paid amounts over an optional
 * start and end date, returned as grouped totals inside a dynamic ExpandoObject.
 */
using Solvono.DataObject.DTOs;
using Solvono.DataObject.DTOs.SuperAdmin.Rider;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract.Generic;
using System;
using System.Dynamic;
using System.Threading;
using System.Threading.Tasks;

namespace Solvono.Infrastructure.Repositories.Abstract
{
    public partial interface IRiderRepository:IGenericRepository<Rider>
    {
        Task<ExpandoObject> GetPaidAmountsGroupedByDateAsync(
           Guid RiderId,
            DateTime? startDate,
            DateTime? endDate,
            CancellationToken cancellationToken);

    }
}
