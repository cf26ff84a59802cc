#region Using Directives
using Solvono.DataObject.DTOs;
using Solvono.DataObject.DTOs.Customer;
using Solvono.DataObject.DTOs.Food;
using Solvono.DataObject.DTOs.Public;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Data;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Shared;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Solvono.DataObject.DTOs.Kitchen;
#endregion

namespace Solvono.Infrastructure.Repositories.Concrete;

public partial class CustomerRepository : GenericRepository<Customer>, ICustomerRepository
{
    public async Task<OrderKitchenCoordsAndChargesViewModel?> GetKitchenCoordinatesWithChargesAsync(Guid KitchenId, CancellationToken cancellationToken = default)
    {
        var response = await _context.Kitchens
            .AsNoTracking()
            .Where(k => k.Id == KitchenId)
            .Select(k => new OrderKitchenCoordsAndChargesViewModel
            {
                Coordinates = k.LongitudeLatitude,
                DistanceCharges = _context.DeliveryDistanceCharges.Any()
                    ? _context.DeliveryDistanceCharges
                        .OrderBy(sc => sc.CreatedAt)
                        .Select(sc => new OrderKitchenDistanceChargesViewModel
                        {
                            From = sc.From,
                            To = sc.To,
                            Price = sc.Price
                        })
                        .ToList()
                    : new()
            })
            .FirstOrDefaultAsync(cancellationToken);

        return response;
    }

#if OTHER_PROGRAM // stays out: another program's (KitchenDayOffs, KitchenStatuses, KitchenSchedules, AutoMapper ProjectTo); built from CustomerRepository.KitchenDetails.cs
    public async Task<CustomerKitchenViewModel> GetCustomerKitchen(Guid UserId, PublicCustomerKitchenVisitDto publicCustomerKitchenVisitDto, CancellationToken cancellationToken = default)
    {
        var CurrentDateTime = DateTime.UtcNow;
        var currentUtcTime = await DateTimeProvider.GetCurrentUtcTime();

        var currentDateTimeLocal = CurrentDateTime.ToEgyptTime();
        if (_context.KitchenDayOffs.Where(_context => DateOnly.FromDateTime(_context.Day) == DateOnly.FromDateTime(currentDateTimeLocal)).Any())
        {
            return new CustomerKitchenViewModel()
            {
                KitchenStatus = KitchenStatus.KitchenDayOff
            };
        }

        var kitchenStatus = _context.KitchenStatuses
            .OrderByDescending(k => k.From)
            .FirstOrDefault(k => k.From <= currentDateTimeLocal);

        var dateFilterByCook = DateTime.Parse(currentDateTimeLocal.ToString("yyyy-MM-dd"));
        var schedule = _context.KitchenSchedules.FirstOrDefault(k => k.From <= dateFilterByCook && dateFilterByCook <= k.To);

        var VisitDate = DateOnly.FromDateTime(currentDateTimeLocal);
        var VisitTime = TimeOnly.FromDateTime(currentDateTimeLocal);
        var SearchOption = StatisticsSearchOption.Actual;
        var recentParam = new UpdateKitchenVisitParam
        {
            VisitCode = null,
            Count = 1,
            DeviceId = publicCustomerKitchenVisitDto.DeviceId,
            KitchenId = publicCustomerKitchenVisitDto.KitchenId,
            VisitDate = VisitDate,
            VisitTime = VisitTime,
            SearchOption = SearchOption,
            PlanStatus = true,
            IsGuest = publicCustomerKitchenVisitDto.IsGuest,
        };
        await _generalService.UpdateKitchenVisit(recentParam, cancellationToken);

        KitchenStatus resKitchenStatus;
        if (kitchenStatus == null || kitchenStatus.Status == KitchenStatus.KitchenClosed)
        {
            resKitchenStatus = KitchenStatus.KitchenClosed;
        }
        else
        {
            if (kitchenStatus.TemporaryClosedUntil == null)
            {
                if (kitchenStatus.Status == KitchenStatus.KitchenOpen)
                {
                    resKitchenStatus = KitchenStatus.KitchenOpen;
                }
                else
                {
                    resKitchenStatus = KitchenStatus.KitchenClosed;
                }
            }
            else
            {
                if (kitchenStatus.TemporaryClosedUntil.Value <= currentDateTimeLocal)
                {
                    if (kitchenStatus.Status == KitchenStatus.KitchenOpen)
                    {
                        resKitchenStatus = KitchenStatus.KitchenOpen;
                    }
                    else
                    {
                        resKitchenStatus = KitchenStatus.KitchenClosed;
                    }
                }
                else
                {
                    if (schedule == null)
                    {
                        resKitchenStatus = KitchenStatus.KitchenOpen;
                    }
                    else
                    {
                        var IsInAvailableSchedule = _generalService.SchedulValidate(schedule, publicCustomerKitchenVisitDto.Local);
                        if (IsInAvailableSchedule)
                        {
                            resKitchenStatus = KitchenStatus.KitchenOpen;
                        }
                        else
                        {
                            resKitchenStatus = KitchenStatus.KitchenClosed;
                        }
                    }
                }
            }
        }

        var GuestIsBlocked = false;

        if (UserId != Guid.Empty && publicCustomerKitchenVisitDto.IsGuest == false)
        {
            GuestIsBlocked = await _context.CustomerKitchenBlackListGuests.AnyAsync(a => a.KitchenId == publicCustomerKitchenVisitDto.KitchenId && a.CustomerId == UserId);
        }

        return await _context.Kitchens.Where(a => a.Id == publicCustomerKitchenVisitDto.KitchenId)
            .ProjectTo<CustomerKitchenViewModel>(_mapper.ConfigurationProvider, new { UserId = UserId })
            .FirstOrDefaultAsync(cancellationToken);
    }
#endif

#if OTHER_PROGRAM // stays out: another program's (context function GetFilteredFreeDeliveryFoods); called by nothing
    public async Task<(List<FreeDeliveryFoodsViewModel>, int)> GetFreeDeliveryFoods(Guid KitchenId, int Skip, int Take, CancellationToken cancellationToken = default)
    {
        var query = _context.GetFilteredFreeDeliveryFoods(KitchenId).Skip(Skip).Take(Take);
        var TotalCount = query.Count();

        return (new(), TotalCount);
    }
#endif
}
