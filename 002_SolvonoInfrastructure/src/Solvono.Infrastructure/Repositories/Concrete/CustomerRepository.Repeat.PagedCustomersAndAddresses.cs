/*
 * Reads paged lists for customers, their saved addresses and their orders, each returned with the
 * total count of rows matching the filter. Each method builds a query from _context, applies the
 * caller's tracking choice, substitutes a match-all predicate for a null filter and sets an order.
 * It counts the filtered rows, then pages the query with validFilter and projects each row into a
 * view model. When the count is zero it returns an empty list and runs no second query.
 */
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Context;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Infrastructure.Extensions;
using Solvono.Infrastructure.Paging;
using Solvono.Shared.Models.Pagination;
using Microsoft.EntityFrameworkCore;
using Solvono.DataObject.DTOs.Customer;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.SuperAdmin.Customer;
using Solvono.Infrastructure.Services.ObjectStorage;

namespace Solvono.Infrastructure.Repositories.Concrete;

public partial class CustomerRepository : GenericRepository<DataObject.Entities.Customer>, ICustomerRepository
{
    /// <summary>
    /// A null orderBy falls back to newest users first, by User.CreatedAt. Image is filled through
    /// _objectStorageService only when the stored key is non-empty, and Address is always an empty
    /// string here.
    /// </summary>
    public async Task<(List<CustomerViewModel> data, int totalRecords)> GetPagedCustomerReponseAsync(bool asNoTracking, System.Linq.Expressions.Expression<Func<DataObject.Entities.Customer, bool>> queryFilter, Func<IQueryable<DataObject.Entities.Customer>, IOrderedQueryable<DataObject.Entities.Customer>> orderBy, CancellationToken cancellationToken, PaginationFilter validFilter)
    {
        // The User include comes before the filter and projection, which read User fields such as
        // Name, Email and Status.
        var query = _context.Customers
            .ApplyTracking(asNoTracking)                  // 1. Read vs Write Context
            .ApplyInclude(k => k.User)                   // 2. Eager Loading Related Data
            .Where(queryFilter ?? (k => true));       // 3. Filtering (Searching/Status)
        // Sorting is set before counting and paging so that every page is cut from the same stable
        // order.
        query = orderBy != null ? orderBy(query) : query.OrderByDescending(k => k.User.CreatedAt); // 4. Sorting (Optional)

        // 5. Get Total Count BEFORE Pagination (Crucial for Frontend Pagination UI)
        var totalRecords = await query.CountAsync(cancellationToken);
        // Skips the paged query when nothing matches, returning an empty list with a total of 0.
        if (totalRecords == 0)
            return (new List<CustomerViewModel>(), totalRecords);

        // 6. Pagination & Projection (Selecting only needed columns)
        var data = await query.ApplyPagination(validFilter)
            .Select(k => new CustomerViewModel
            {
                Id = k.Id,
                Name = k.User.Name,
                SolvonoNum = k.User.SolvonoNumber,
                Email = k.User.Email,
                Image = !string.IsNullOrEmpty(k.Image) ? _objectStorageService.GetObject(k.Image, 30) : null,
                PhoneNumber = k.PhoneNumber,
                JoiningDate = k.User.CreatedAt,
                OtpVerified = k.User.Is_SmsOtpVerified,
                BlockReason = k.BlockReason,
                Address = ""
                ,
                Status = k.User.Status,

            })
            .ToListAsync(cancellationToken);

        // totalRecords counts all filtered rows, not just this page. If 45 customers match, it is
        // 45 while data holds only the rows ApplyPagination selects from them.
        return (data, totalRecords);
    }

        /// <summary>
        /// Same flow as the customer list, but over CustomerAddress rows, defaulting to newest
        /// CreatedAt first. The projection reads only the address's own columns, not the included
        /// Customer or User.
        /// </summary>
        public async Task<(List<AddressVeiwModel> data, int totalRecords)> GetPagedCustomerAddressReponseAsync(bool asNoTracking, System.Linq.Expressions.Expression<Func<CustomerAddress, bool>> queryFilter, Func<IQueryable<CustomerAddress>, IOrderedQueryable<CustomerAddress>> orderBy, CancellationToken cancellationToken, PaginationFilter validFilter)
    {
        // Include and ThenInclude return an include-typed query, so AsQueryable turns it back into
        // a plain IQueryable before the extension calls run.
        var query = _context.CustomerAddresses.Include(ca => ca.Customer).ThenInclude(customer => customer.User).AsQueryable()
            .ApplyTracking(asNoTracking)                   // 1. Read vs Write Context
            .Where(queryFilter ?? (k => true));       // 3. Filtering (Searching/Status)
        // A caller-supplied orderBy replaces the CreatedAt default entirely.
        query = orderBy != null ? orderBy(query) : query.OrderByDescending(k => k.CreatedAt);       // 4. Sorting (Optional)

        // 5. Get Total Count BEFORE Pagination (Crucial for Frontend Pagination UI)
        var totalRecords = await query.CountAsync(cancellationToken);
        // An empty match returns at once with a total of 0.
        if (totalRecords == 0) return (new List<AddressVeiwModel>(), totalRecords);

        // 6. Pagination & Projection (Selecting only needed columns)
        var data = await query.Select(ca => new AddressVeiwModel
            {
                Id = ca.Id,                
                LongitudeLatitude = ca.LongitudeLatitude,
                Address = ca.Address,
                AddressType = ca.AddressType,
                Apartment = ca.Apartment,
                Street = ca.Street,
                PostCode = ca.PostCode,
                City = ca.City,
                State = ca.State,
                Country = ca.Country,
                IsDefault = ca.IsDefault
            })
            .ApplyPagination(validFilter)
            .ToListAsync(cancellationToken);

        // Projection runs before ApplyPagination here, so paging applies to the projected, already
        // ordered rows.
        return (data, totalRecords);
    }

    /// <summary>
    /// Unlike the other two methods, this one takes no orderBy, so the order is always fixed. Each
    /// order is projected with its items nested as a list.
    /// </summary>
    public async Task<(List<CustomerOrderKitchenViewModel> data, int totalRecords)>
        GetPagedOrderKitchedOfCustomerReponseAsync(
            bool asNoTracking,
            System.Linq.Expressions.Expression<Func<Order, bool>>
                queryFilter,
            CancellationToken cancellationToken, PaginationFilter validFilter)
    {
        // OrderItems and KitchenDish are included, but the projection reads only OrderItems
        // columns, such as KitchenDishId.
        var query = _context.Orders.AsQueryable()
            .ApplyTracking(asNoTracking)                   // 1. Read vs Write Context
            .Include(k => k.OrderItems)
            .ThenInclude(value => value.KitchenDish)         // 2. Eager Loading Related Data
            .Where(queryFilter ?? (k => true));        // 3. Filtering (Searching/Status)
        // Highest Id first, which fixes paging order with no caller input.
        query = query.OrderByDescending(k => k.Id);       // 4. Sorting

        // 5. Get Total Count BEFORE Pagination (Crucial for Frontend Pagination UI)
        var totalRecords = await query.CountAsync(cancellationToken);
        // With no matching orders, the item projection and paging query never run.
        if (totalRecords == 0) return (new List<CustomerOrderKitchenViewModel>(), totalRecords);
        // 6. Pagination & Projection (Selecting only needed columns)
        var data = await query.Select(k => new CustomerOrderKitchenViewModel
            {
                OrderId = k.Id,
                Status = k.Status,
                OrderNumber = k.OrderNumber,
                DeliveryType = k.DeliveryType,
                CompletedTime = k.CompletedTime,
                PrepartionTime = k.PrepartionTime,
                Notes = k.Notes,
                UserId = k.UserId,
                Subtotal=k.Subtotal,
                TotalAmount=k.TotalAmount,
                ServiceFees = k.ServiceFees,
                DiscountAmount = k.DiscountAmount,
                Items = k.OrderItems.Select(dish => new CustomerKitchenDishListViewModel
                {
                    KitchenDishId = dish.KitchenDishId,
                    Quantity = dish.Quantity,
                    Price = dish.Price,
                    Subtotal = dish.Subtotal,
                }).ToList()
            })
            .ApplyPagination(validFilter)
            .ToListAsync(cancellationToken);

        // totalRecords counts orders, not order items, so a page of N orders can carry any number
        // of nested items.
        return (data, totalRecords);
    }
}
