/*
 * Carries out the signed-in customer's own requests: profile and name edits, favourite kitchens
 * and foods, delivery addresses, saved cards, notifications, order and rider reviews, complaints
 * and friend invitations. Each public method first resolves the caller, either the user id from
 * CurrentUserIdAsync or the customer id through CurrentCustomerIdAsync, and answers 401 when that
 * yields null. It then validates input, loads rows filtered by the caller's id so one customer
 * can't reach another's data, stages changes through the repositories and commits them with one
 * _unitOfWork.SaveChangesAsync call. Results are wrapped by Answer, list endpoints go through
 * Paged, and any exception becomes a response through Failed with the method's name. Object
 * storage, e-mail and push calls are ordered around the save, so a failing external step doesn't
 * leave the database pointing at missing data.
 */
using System.Dynamic;
using System.Linq.Expressions;
using Solvono.Business.Abstract;
using Solvono.DataObject.DTOs.Customer;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Notifcation;
using Solvono.DataObject.DTOs.PaymentMethod;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.Review;
using Solvono.DataObject.Entities;
using Solvono.Shared.Enums;
using Solvono.Shared.Models.Mail;
using Solvono.Shared.Models.Pagination;
using Microsoft.AspNetCore.Http;

namespace Solvono.Business.Concrete;

// Profile, favourites, addresses, cards, notifications, reviews, complaints and invitations of the signed-in customer
public partial class CustomerService : BaseService, ICustomerService
{
    #region Profile

    /// <summary>
    /// Applies a partial profile edit: only fields present in the DTO are changed, and the user row
    /// and the customer row are written together in one save.
    /// </summary>
    public async Task<ResponseDto<UpdateCustomerProfileViewModel>> UpdateCustomerAsync(UpdateCustomerProfileDto updateUserProfileDto, CancellationToken cancellationToken = default)
    {
        try
        {
            var userId = await CurrentUserIdAsync(cancellationToken);
            if (userId is null)
                return Answer<UpdateCustomerProfileViewModel>(StatusCodes.Status401Unauthorized, "Invalid user ID format!");

            var customer = await _customerRepository.GetUserWithCustomerAsync(userId.Value, false, cancellationToken);
            if (customer is null)
                return Answer<UpdateCustomerProfileViewModel>(StatusCodes.Status404NotFound, "Customer not found!");

            // Name is skipped when null, empty or whitespace, so the display name can't be blanked
            // here, unlike PhoneNumber and Biography below.
            if (!string.IsNullOrWhiteSpace(updateUserProfileDto.Name))
                customer.User.Name = updateUserProfileDto.Name;
            // PhoneNumber and Biography are skipped only when null, so an empty string does clear
            // them; the phone is copied to both the customer and its user so the two stay equal.
            if (updateUserProfileDto.PhoneNumber is not null)
                customer.PhoneNumber = customer.User.PhoneNumber = updateUserProfileDto.PhoneNumber;
            if (updateUserProfileDto.Biography is not null)
                customer.Biography = updateUserProfileDto.Biography;
            string previousImage = null;
            // The new image is uploaded before the save, and the old path is kept in previousImage
            // so it can be removed only once the new path is committed.
            if (updateUserProfileDto.Image is not null)
            {
                previousImage = customer.Image;
                // Each upload gets a fresh Guid name under the customer's folder and keeps the
                // upload's extension, e.g. "me.png" becomes customers/{customer.Id}/{new
                // guid}.png, so a new image never overwrites the old object.
                string path = $"customers/{customer.Id}/{Guid.NewGuid()}{Path.GetExtension(updateUserProfileDto.Image.FileName)}";
                await _objectStorageService.CreateObject(path, updateUserProfileDto.Image);
                customer.Image = path;
            }
            // Both rows get the same UTC timestamp even when only one of them had a field changed.
            customer.UpdatedAt = customer.User.UpdatedAt = DateTime.UtcNow;
            await _unitOfWork.SaveChangesAsync(cancellationToken);
            // The old object is deleted only after SaveChangesAsync succeeds; if the save throws,
            // the catch returns first and the stored row still points at the old image.
            if (!string.IsNullOrEmpty(previousImage))
                await _objectStorageService.RemoveObject(previousImage);

            // The response reads the values back from the tracked entities, so fields left out of
            // the DTO come back with their stored values; Image is the result of GetObject for the
            // stored path, or "" when there is no image.
            return Answer(StatusCodes.Status200OK, "Profile updated successfully", new UpdateCustomerProfileViewModel
            {
                Name = customer.User.Name,
                PhoneNumber = customer.PhoneNumber,
                Biography = customer.Biography,
                Image = string.IsNullOrEmpty(customer.Image) ? "" : _objectStorageService.GetObject(customer.Image, 30)
            });
        }
        catch (Exception ex)
        {
            return Failed<UpdateCustomerProfileViewModel>(ex, "UpdateCustomerAsync");
        }
    }

    /// <summary>
    /// Replaces first and last name and rebuilds the display name from them, returning the three
    /// values in an ExpandoObject.
    /// </summary>
    public async Task<ResponseDto<ExpandoObject>> UpdateCustomerNameAsync(UpdateCustomerNameDto updateCustomerNameDto, CancellationToken cancellationToken)
    {
        try
        {
            var userId = await CurrentUserIdAsync(cancellationToken);
            if (userId is null)
                return Answer<ExpandoObject>(StatusCodes.Status401Unauthorized, "Invalid user ID format!");

            // FirstName is required; LastName may be null and is stored as null in that case.
            if (string.IsNullOrWhiteSpace(updateCustomerNameDto.FirstName))
                return Answer<ExpandoObject>(StatusCodes.Status400BadRequest, "First name is required!");

            var customer = await _customerRepository.GetUserWithCustomerAsync(userId.Value, false, cancellationToken);
            if (customer is null)
                return Answer<ExpandoObject>(StatusCodes.Status404NotFound, "Customer not found!");

            customer.User.FirstName = updateCustomerNameDto.FirstName.Trim();
            customer.User.LastName = updateCustomerNameDto.LastName?.Trim();
            // Name is rebuilt from the trimmed parts and trimmed again, e.g. FirstName " Ana "
            // with LastName null gives FirstName "Ana" and Name "Ana" with no trailing space.
            customer.User.Name = $"{customer.User.FirstName} {customer.User.LastName}".Trim();
            customer.User.UpdatedAt = DateTime.UtcNow;
            await _unitOfWork.SaveChangesAsync(cancellationToken);

            // The ExpandoObject is built from the saved entity values, so the caller sees the
            // trimmed forms rather than its own input.
            dynamic data = new ExpandoObject();
            data.FirstName = customer.User.FirstName;
            data.LastName = customer.User.LastName;
            data.Name = customer.User.Name;
            return Answer<ExpandoObject>(StatusCodes.Status200OK, "Name updated successfully", data);
        }
        catch (Exception ex)
        {
            return Failed<ExpandoObject>(ex, "UpdateCustomerNameAsync");
        }
    }

    #endregion

    #region Favourites

    /// <summary>
    /// Looks favourites up by user id rather than customer id and returns whatever the repository
    /// gives, even null.
    /// </summary>
    public async Task<ResponseDto<FavouriteKitchensFoodsViewModel>> GetFavouriteKitchensFoodsAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var userId = await CurrentUserIdAsync(cancellationToken);
            if (userId is null)
                return Answer<FavouriteKitchensFoodsViewModel>(StatusCodes.Status401Unauthorized, "Invalid user ID format!");

            var favourites = await _customerRepository.GetFavouriteKitchensFoodsAsync(userId.Value, cancellationToken);
            // The status is 200 in every case; only the message depends on whether FavouriteBucket
            // has any entry, and a null result or null bucket counts as "not found".
            return Answer(StatusCodes.Status200OK, favourites?.FavouriteBucket?.Any() == true ? "Favourites found" : "Favourites not found!", favourites);
        }
        catch (Exception ex)
        {
            return Failed<FavouriteKitchensFoodsViewModel>(ex, "GetFavouriteKitchensFoodsAsync");
        }
    }

    /// <summary>
    /// Pages the caller's favourite kitchens, filtered by customer id, with no explicit ordering.
    /// </summary>
    public async Task<ResponseDto<Response<List<FavouriteKitchensViewModel>>>> GetFavouriteKitchensAsync(PaginationFilter paginationFilter, CancellationToken cancellationToken = default)
    {
        try
        {
            var customerId = await CurrentCustomerIdAsync(cancellationToken);
            if (customerId is null)
                return Answer<Response<List<FavouriteKitchensViewModel>>>(StatusCodes.Status401Unauthorized, "Invalid user ID format!");

            // A new PaginationFilter is built from the incoming page number and size, and that
            // same object is passed both to the repository and to Paged so the page metadata
            // matches the query.
            var validFilter = new PaginationFilter(paginationFilter.PageNumber, paginationFilter.PageSize);
            // The null argument is the ordering, so the repository's own order decides how
            // favourites are listed.
            var page = await _customerRepository.GetFavouriteKitchenAsync(fav => fav.CustomerId == customerId, null, validFilter, true, cancellationToken);
            return Paged(page, validFilter, "Favourite kitchens found", "Favourite kitchens not found!");
        }
        catch (Exception ex)
        {
            return Failed<Response<List<FavouriteKitchensViewModel>>>(ex, "GetFavouriteKitchensAsync");
        }
    }

    /// <summary>
    /// Same flow as GetFavouriteKitchensAsync, applied to favourite foods.
    /// </summary>
    public async Task<ResponseDto<Response<List<FavouriteFoodsViewModel>>>> GetFavouriteFoodsAsync(PaginationFilter paginationFilter, CancellationToken cancellationToken = default)
    {
        try
        {
            var customerId = await CurrentCustomerIdAsync(cancellationToken);
            if (customerId is null)
                return Answer<Response<List<FavouriteFoodsViewModel>>>(StatusCodes.Status401Unauthorized, "Invalid user ID format!");

            var validFilter = new PaginationFilter(paginationFilter.PageNumber, paginationFilter.PageSize);
            var page = await _customerRepository.GetFavouriteFoodAsync(fav => fav.CustomerId == customerId, null, validFilter, true, cancellationToken);
            return Paged(page, validFilter, "Favourite foods found", "Favourite foods not found!");
        }
        catch (Exception ex)
        {
            return Failed<Response<List<FavouriteFoodsViewModel>>>(ex, "GetFavouriteFoodsAsync");
        }
    }

    /// <summary>
    /// Adds a kitchen to the caller's favourites after checking the kitchen exists and isn't
    /// already a favourite.
    /// </summary>
    public async Task<ResponseDto<string>> AddFavouriteKitchenAsync(Guid KitchenId, CancellationToken cancellationToken = default)
    {
        try
        {
            var customerId = await CurrentCustomerIdAsync(cancellationToken);
            if (customerId is null)
                return Answer<string>(StatusCodes.Status401Unauthorized, "Invalid user ID format!");

            // Kitchen existence is tested through GetKitchenCoordinatesWithChargesAsync, and a
            // null result is treated as "not found".
            if (await _customerRepository.GetKitchenCoordinatesWithChargesAsync(KitchenId, cancellationToken) is null)
                return Answer<string>(StatusCodes.Status404NotFound, "Kitchen not found!");

            // A duplicate answers 409 instead of inserting a second row for the same customer and
            // kitchen.
            if (await _customerRepository.GetIsKitchenFavouriteAsync(customerId.Value, KitchenId, cancellationToken))
                return Answer<string>(StatusCodes.Status409Conflict, "Kitchen is already in favourites!");

            await _customerRepository.AddFavouriteKitchenAsync(new FavouriteKitchen { CustomerId = customerId.Value, KitchenId = KitchenId }, cancellationToken);
            await _unitOfWork.SaveChangesAsync(cancellationToken);
            return Answer<string>(StatusCodes.Status200OK, "Kitchen added to favourites");
        }
        catch (Exception ex)
        {
            return Failed<string>(ex, "AddFavouriteKitchenAsync");
        }
    }

    /// <summary>
    /// Adds a food item to favourites, using the same check order as AddFavouriteKitchenAsync:
    /// caller, food existence, duplicate, insert.
    /// </summary>
    public async Task<ResponseDto<string>> AddFavouriteFoodAsync(Guid KitchenId, CancellationToken cancellationToken = default)
    {
        // The controller sends the food's id here
        Guid FoodId = KitchenId;
        try
        {
            var customerId = await CurrentCustomerIdAsync(cancellationToken);
            if (customerId is null)
                return Answer<string>(StatusCodes.Status401Unauthorized, "Invalid user ID format!");

            // Food existence is checked with GetHasAnyAsync on the food item repository, not
            // through the customer repository.
            if (!await _foodItemRepository.GetHasAnyAsync(food => food.Id == FoodId, cancellationToken))
                return Answer<string>(StatusCodes.Status404NotFound, "Food not found!");

            if (await _customerRepository.GetIsFoodFavouriteAsync(customerId.Value, FoodId, cancellationToken))
                return Answer<string>(StatusCodes.Status409Conflict, "Food is already in favourites!");

            await _customerRepository.AddFavouriteFoodAsync(new FavouriteFood { CustomerId = customerId.Value, FoodItemId = FoodId }, cancellationToken);
            await _unitOfWork.SaveChangesAsync(cancellationToken);
            return Answer<string>(StatusCodes.Status200OK, "Food added to favourites");
        }
        catch (Exception ex)
        {
            return Failed<string>(ex, "AddFavouriteFoodAsync");
        }
    }

    /// <summary>
    /// Removes a favourite kitchen; the id goes to the same GetIsKitchenFavouriteAsync check used
    /// by AddFavouriteKitchenAsync, in the kitchen-id position.
    /// </summary>
    public async Task<ResponseDto<string>> DeleteFavouriteKitchenAsync(Guid FavouriteKitchenId, CancellationToken cancellationToken = default)
    {
        try
        {
            var customerId = await CurrentCustomerIdAsync(cancellationToken);
            if (customerId is null)
                return Answer<string>(StatusCodes.Status401Unauthorized, "Invalid user ID format!");

            // A missing favourite answers 404 before any delete is staged, so nothing is removed
            // for an id the caller doesn't have.
            if (!await _customerRepository.GetIsKitchenFavouriteAsync(customerId.Value, FavouriteKitchenId, cancellationToken))
                return Answer<string>(StatusCodes.Status404NotFound, "Kitchen is not in favourites!");

            await _customerRepository.DeleteFavouriteKitchenAsync(FavouriteKitchenId, customerId.Value, cancellationToken);
            await _unitOfWork.SaveChangesAsync(cancellationToken);
            return Answer<string>(StatusCodes.Status200OK, "Kitchen removed from favourites");
        }
        catch (Exception ex)
        {
            return Failed<string>(ex, "DeleteFavouriteKitchenAsync");
        }
    }

    /// <summary>
    /// Mirrors DeleteFavouriteKitchenAsync for foods: check with GetIsFoodFavouriteAsync, then
    /// delete scoped to the caller's customer id.
    /// </summary>
    public async Task<ResponseDto<string>> DeleteFavouriteFoodAsync(Guid FavouriteFoodId, CancellationToken cancellationToken = default)
    {
        try
        {
            var customerId = await CurrentCustomerIdAsync(cancellationToken);
            if (customerId is null)
                return Answer<string>(StatusCodes.Status401Unauthorized, "Invalid user ID format!");

            if (!await _customerRepository.GetIsFoodFavouriteAsync(customerId.Value, FavouriteFoodId, cancellationToken))
                return Answer<string>(StatusCodes.Status404NotFound, "Food is not in favourites!");

            await _customerRepository.DeleteFavouriteFoodAsync(FavouriteFoodId, customerId.Value, cancellationToken);
            await _unitOfWork.SaveChangesAsync(cancellationToken);
            return Answer<string>(StatusCodes.Status200OK, "Food removed from favourites");
        }
        catch (Exception ex)
        {
            return Failed<string>(ex, "DeleteFavouriteFoodAsync");
        }
    }

    #endregion

    #region Addresses

    /// <summary>
    /// Lists the caller's addresses with the default one first, then the newest by CreatedAt.
    /// </summary>
    public async Task<ResponseDto<Response<List<AddressVeiwModel>>>> GetCustomerAddressAsync(PaginationFilter paginationFilter, CancellationToken cancellationToken = default)
    {
        try
        {
            var customerId = await CurrentCustomerIdAsync(cancellationToken);
            if (customerId is null)
                return Answer<Response<List<AddressVeiwModel>>>(StatusCodes.Status401Unauthorized, "Invalid user ID format!");

            var validFilter = new PaginationFilter(paginationFilter.PageNumber, paginationFilter.PageSize);
            // OrderByDescending on a bool puts true first, so the default address leads the page
            // and ThenByDescending orders the rest newest first.
            var page = await _customerRepository.GetCustomerAddressesWithCountAsync(address => address.CustomerId == customerId,
                query => query.OrderByDescending(a => a.IsDefault).ThenByDescending(a => a.CreatedAt), validFilter, true, cancellationToken);
            return Paged(page, validFilter, "Addresses found", "Addresses not found!");
        }
        catch (Exception ex)
        {
            return Failed<Response<List<AddressVeiwModel>>>(ex, "GetCustomerAddressAsync");
        }
    }

    /// <summary>
    /// Adds an address, making it the default when asked or when the customer has none yet.
    /// </summary>
    public async Task<ResponseDto<string>> AddCustomerAddressAsync(AddressDto addressDto, CancellationToken cancellationToken = default)
    {
        try
        {
            var customerId = await CurrentCustomerIdAsync(cancellationToken);
            if (customerId is null)
                return Answer<string>(StatusCodes.Status401Unauthorized, "Invalid user ID format!");

            // The coordinate string must be non-blank and split on ',' into exactly two parts,
            // e.g. "24.8,67.0" passes while "24.8" (one part) and "1,2,3" (three parts) answer
            // 400; the parts aren't parsed as numbers here.
            if (string.IsNullOrWhiteSpace(addressDto.LongitudeLatitude) || addressDto.LongitudeLatitude.Split(',').Length != 2)
                return Answer<string>(StatusCodes.Status400BadRequest, "Invalid coordinates provided! Please try again with valid coordinates.");

            // Duplicates are found by the coordinate string for this customer, so the same point
            // written differently, such as with an extra space, doesn't match.
            if (await _customerRepository.GetCustomerAddressExistsAsync(customerId.Value, addressDto.LongitudeLatitude, cancellationToken))
                return Answer<string>(StatusCodes.Status409Conflict, "Address already exists!");

            // The first address is the default one
            bool isDefault = addressDto.IsDefault || !await _customerRepository.GetCustomerHasAddressesAsync(customerId.Value, cancellationToken);
            // RemoveIsDefaultFromPreviousAddressesAsync runs only when the new address will be
            // default; e.g. a first address with IsDefault false still becomes default because the
            // customer has no addresses.
            if (isDefault)
                await _customerRepository.RemoveIsDefaultFromPreviousAddressesAsync(customerId.Value, cancellationToken);

            // The mapper fills the address from the DTO, and the lines after it override
            // CustomerId, IsDefault and CreatedAt so the request can't set them.
            var address = _mapper.Map<CustomerAddress>(addressDto);
            address.CustomerId = customerId.Value;
            address.IsDefault = isDefault;
            address.CreatedAt = DateTime.UtcNow;
            await _customerRepository.AddCustomerAddressAsync(address, cancellationToken);
            await _unitOfWork.SaveChangesAsync(cancellationToken);
            return Answer<string>(StatusCodes.Status200OK, "Address added successfully");
        }
        catch (Exception ex)
        {
            return Failed<string>(ex, "AddCustomerAddressAsync");
        }
    }

    /// <summary>
    /// Updates an address the caller owns, keeping its creation time and never turning a default
    /// address into a non-default one.
    /// </summary>
    public async Task<ResponseDto<UpdateAddressDto>> UpdateCustomerAddressAsync(UpdateAddressDto addressDto, CancellationToken cancellationToken = default)
    {
        try
        {
            var customerId = await CurrentCustomerIdAsync(cancellationToken);
            if (customerId is null)
                return Answer<UpdateAddressDto>(StatusCodes.Status401Unauthorized, "Invalid user ID format!");

            // GetByIdAsync is given a filter on CustomerId, so an address of another customer
            // reads as null and answers 404.
            var address = await _customerAddressRepository.GetByIdAsync(addressDto.Id, a => a.CustomerId == customerId, null, true, cancellationToken);
            if (address is null)
                return Answer<UpdateAddressDto>(StatusCodes.Status404NotFound, "Address not found!");

            // Other defaults are cleared only when this address is being promoted; re-saving an
            // address that is already default leaves the others alone.
            if (addressDto.IsDefault && !address.IsDefault)
                await _customerRepository.RemoveIsDefaultFromPreviousAddressesAsync(customerId.Value, cancellationToken);

            // CreatedAt and IsDefault are captured before _mapper.Map because the map into the
            // existing entity overwrites them with the DTO's values.
            var createdAt = address.CreatedAt;
            var wasDefault = address.IsDefault;
            _mapper.Map(addressDto, address);
            // Default can be added but not removed here: DTO true gives true, DTO false on a
            // default address still gives true, and DTO false on a non-default one gives false.
            address.IsDefault = addressDto.IsDefault || wasDefault;
            // CustomerId is reset to the caller after mapping so an id in the DTO can't move the
            // address to another customer.
            address.CustomerId = customerId.Value;
            address.CreatedAt = createdAt;
            _customerRepository.UpdateCustomerAddressAsync(address);
            await _unitOfWork.SaveChangesAsync(cancellationToken);
            // The response is mapped from the saved entity, so it shows the kept CreatedAt and the
            // resolved IsDefault rather than the raw request.
            return Answer(StatusCodes.Status200OK, "Address updated successfully", _mapper.Map<UpdateAddressDto>(address));
        }
        catch (Exception ex)
        {
            return Failed<UpdateAddressDto>(ex, "UpdateCustomerAddressAsync");
        }
    }

    /// <summary>
    /// Makes one of the caller's addresses the default.
    /// </summary>
    public async Task<ResponseDto<string>> MarkAsDefaultAddressAsync(Guid AddressId, CancellationToken cancellationToken = default)
    {
        try
        {
            var customerId = await CurrentCustomerIdAsync(cancellationToken);
            if (customerId is null)
                return Answer<string>(StatusCodes.Status401Unauthorized, "Invalid user ID format!");

            var address = await _customerAddressRepository.GetByIdAsync(AddressId, a => a.CustomerId == customerId, null, true, cancellationToken);
            if (address is null)
                return Answer<string>(StatusCodes.Status404NotFound, "Address not found!");

            // Other defaults are cleared before this address is set, and both changes are
            // committed by the single save below.
            await _customerRepository.RemoveIsDefaultFromPreviousAddressesAsync(customerId.Value, cancellationToken);
            address.IsDefault = true;
            await _unitOfWork.SaveChangesAsync(cancellationToken);
            return Answer<string>(StatusCodes.Status200OK, "Address marked as default");
        }
        catch (Exception ex)
        {
            return Failed<string>(ex, "MarkAsDefaultAddressAsync");
        }
    }

    /// <summary>
    /// Deletes an address of the caller unless it is tied to orders or is the default one.
    /// </summary>
    public async Task<ResponseDto<string>> DeleteCustomerAddressAsync(Guid CustomerId, CancellationToken cancellationToken = default)
    {
        // The controller sends the address's id here
        Guid AddressId = CustomerId;
        try
        {
            var customerId = await CurrentCustomerIdAsync(cancellationToken);
            if (customerId is null)
                return Answer<string>(StatusCodes.Status401Unauthorized, "Invalid user ID format!");

            var address = await _customerAddressRepository.GetByIdAsync(AddressId, a => a.CustomerId == customerId, null, true, cancellationToken);
            if (address is null)
                return Answer<string>(StatusCodes.Status404NotFound, "Address not found!");

            // The order check runs before the default check, so a default address with orders
            // answers with the orders message.
            if (await _customerRepository.GetAddressHasOrders(AddressId, cancellationToken))
                return Answer<string>(StatusCodes.Status400BadRequest, "Address has orders in progress and can't be deleted!");

            if (address.IsDefault)
                return Answer<string>(StatusCodes.Status400BadRequest, "Default address can't be deleted!");

            await _customerAddressRepository.DeleteAsync(AddressId, cancellationToken);
            await _unitOfWork.SaveChangesAsync(cancellationToken);
            return Answer<string>(StatusCodes.Status200OK, "Address deleted successfully");
        }
        catch (Exception ex)
        {
            return Failed<string>(ex, "DeleteCustomerAddressAsync");
        }
    }

    #endregion

    #region Cards

    /// <summary>
    /// Cards are keyed by user id, not customer id, unlike the address and favourite lists.
    /// </summary>
    public async Task<ResponseDto<Response<List<PaymentMethodViewModel>>>> GetPaymentMethodsAsync(PaginationFilter filter, CancellationToken cancellationToken = default)
    {
        try
        {
            var userId = await CurrentUserIdAsync(cancellationToken);
            if (userId is null)
                return Answer<Response<List<PaymentMethodViewModel>>>(StatusCodes.Status401Unauthorized, "Invalid user ID format!");

            var validFilter = new PaginationFilter(filter.PageNumber, filter.PageSize);
            var page = await _paymentMethodRepository.GetPaymentMethodsAsync(card => card.UserId == userId, validFilter, true, cancellationToken);
            return Paged(page, validFilter, "Cards found", "Cards not found!");
        }
        catch (Exception ex)
        {
            return Failed<Response<List<PaymentMethodViewModel>>>(ex, "GetPaymentMethodsAsync");
        }
    }

    /// <summary>
    /// Saves a new card for the caller and returns it through CardView.
    /// </summary>
    public async Task<ResponseDto<PaymentMethodViewModel>> AddPaymentMethodAsync(PaymentMethodDto paymentMethodDto, CancellationToken cancellationToken = default)
    {
        try
        {
            var userId = await CurrentUserIdAsync(cancellationToken);
            if (userId is null)
                return Answer<PaymentMethodViewModel>(StatusCodes.Status401Unauthorized, "Invalid user ID format!");

            // GetPaymentMethodExistsAsync receives the whole DTO, so the repository decides which
            // fields make two cards equal; a match answers 409.
            if (await _paymentMethodRepository.GetPaymentMethodExistsAsync(paymentMethodDto, cancellationToken))
                return Answer<PaymentMethodViewModel>(StatusCodes.Status409Conflict, "Card already exists!");

            // CardType is set to Master for every card added here, whatever the DTO holds, and
            // PaymentMethodId is copied from the request.
            var card = new PaymentMethod
            {
                UserId = userId.Value,
                CardNumber = paymentMethodDto.CardNumber,
                ExpiryDate = paymentMethodDto.ExpiryDate,
                CardHolderName = paymentMethodDto.CardHolderName,
                PaymentMethodId = paymentMethodDto.PaymentMethodId,
                CardType = GlobalEnums.CardType.Master,
                CreatedAt = DateTime.UtcNow
            };
            await _paymentMethodRepository.AddAsync(card, cancellationToken);
            await _unitOfWork.SaveChangesAsync(cancellationToken);

            // The view is built from the entity after the save so that Id carries the stored key.
            return Answer(StatusCodes.Status200OK, "Card added successfully", CardView(card));
        }
        catch (Exception ex)
        {
            return Failed<PaymentMethodViewModel>(ex, "AddPaymentMethodAsync");
        }
    }

    /// <summary>
    /// Edits number, expiry and holder name of a card owned by the caller.
    /// </summary>
    public async Task<ResponseDto<string>> UpdatePaymentMethodAsync(UpdatePaymentMethodDto paymentMethodDto, CancellationToken cancellationToken = default)
    {
        try
        {
            var userId = await CurrentUserIdAsync(cancellationToken);
            if (userId is null)
                return Answer<string>(StatusCodes.Status401Unauthorized, "Invalid user ID format!");

            // The UserId filter makes a card of another user read as null, answering 404.
            var card = await _paymentMethodRepository.GetByIdAsync(paymentMethodDto.Id, c => c.UserId == userId, null, true, cancellationToken);
            if (card is null)
                return Answer<string>(StatusCodes.Status404NotFound, "Card not found!");

            // The duplicate check runs only when the number or the expiry changes; changing only
            // the holder name skips it, so a card is never reported as a duplicate of itself.
            if ((card.CardNumber != paymentMethodDto.CardNumber || card.ExpiryDate != paymentMethodDto.ExpiryDate)
                && await _paymentMethodRepository.GetUpdatePaymentMethodExistsAsync(paymentMethodDto, cancellationToken))
                return Answer<string>(StatusCodes.Status409Conflict, "Card already exists!");

            card.CardNumber = paymentMethodDto.CardNumber;
            card.ExpiryDate = paymentMethodDto.ExpiryDate;
            card.CardHolderName = paymentMethodDto.CardHolderName;
            await _unitOfWork.SaveChangesAsync(cancellationToken);
            return Answer<string>(StatusCodes.Status200OK, "Card updated successfully");
        }
        catch (Exception ex)
        {
            return Failed<string>(ex, "UpdatePaymentMethodAsync");
        }
    }

    /// <summary>
    /// Deletes a card only after confirming it belongs to the caller.
    /// </summary>
    public async Task<ResponseDto<string>> DeletePaymentMethodAsync(Guid PaymentMethodId, CancellationToken cancellationToken = default)
    {
        try
        {
            var userId = await CurrentUserIdAsync(cancellationToken);
            if (userId is null)
                return Answer<string>(StatusCodes.Status401Unauthorized, "Invalid user ID format!");

            // This lookup is the ownership check; DeleteAsync below takes just the id, so removing
            // this lookup would let any id be deleted.
            var card = await _paymentMethodRepository.GetByIdAsync(PaymentMethodId, c => c.UserId == userId, null, true, cancellationToken);
            if (card is null)
                return Answer<string>(StatusCodes.Status404NotFound, "Card not found!");

            await _paymentMethodRepository.DeleteAsync(PaymentMethodId, cancellationToken);
            await _unitOfWork.SaveChangesAsync(cancellationToken);
            return Answer<string>(StatusCodes.Status200OK, "Card deleted successfully");
        }
        catch (Exception ex)
        {
            return Failed<string>(ex, "DeletePaymentMethodAsync");
        }
    }

    /// <summary>
    /// Maps a card to its view; ExpiryDate becomes month and two-digit year with "MM/yy", and a
    /// null expiry stays null through ?. instead of throwing.
    /// </summary>
    private static PaymentMethodViewModel CardView(PaymentMethod card) => new PaymentMethodViewModel
    {
        Id = card.Id,
        CardHolderName = card.CardHolderName,
        CardNumber = card.CardNumber,
        CardType = card.CardType,
        ExpiryDate = card.ExpiryDate?.ToString("MM/yy")
    };

    #endregion

    #region Notifications

    /// <summary>
    /// Pages the caller's notifications newest first, optionally limited to a range of whole days.
    /// </summary>
    public async Task<ResponseDto<Response<List<NotificationViewModel>>>> GetNotificationsAsync(NotificationDto notificationDto, PaginationFilter filter, CancellationToken cancellationToken = default)
    {
        try
        {
            var customerId = await CurrentCustomerIdAsync(cancellationToken);
            if (customerId is null)
                return Answer<Response<List<NotificationViewModel>>>(StatusCodes.Status401Unauthorized, "Invalid user ID format!");

            var validFilter = new PaginationFilter(filter.PageNumber, filter.PageSize);
            Expression<Func<AppCustomerNotification, bool>> queryFilter = notification => notification.CustomerId == customerId;
            // The range applies only when both dates are set; with one of them missing the range
            // is ignored and all the caller's notifications are listed.
            if (notificationDto.StartDate != default && notificationDto.EndDate != default)
            {
                DateTime startDate = ((DateTime)notificationDto.StartDate).Date;
                // Start is cut to midnight and end moves to the next midnight with an exclusive
                // bound, e.g. StartDate day 3 at 15:00 and EndDate day 5 give the window from day
                // 3 00:00 up to, not including, day 6 00:00.
                DateTime endDate = ((DateTime)notificationDto.EndDate).Date.AddDays(1);
                // The range filter repeats the CustomerId condition because it replaces
                // queryFilter rather than adding to it.
                queryFilter = notification => notification.CustomerId == customerId && notification.CreatedAt >= startDate && notification.CreatedAt < endDate;
            }
            var page = await _customerRepository.GetNotificationsAsync(queryFilter, query => query.OrderByDescending(n => n.CreatedAt), validFilter, true, cancellationToken);
            return Paged(page, validFilter, "Notifications found", "Notifications not found");
        }
        catch (Exception ex)
        {
            return Failed<Response<List<NotificationViewModel>>>(ex, "GetNotificationsAsync");
        }
    }

    /// <summary>
    /// Marks one notification as read if it belongs to the caller.
    /// </summary>
    public async Task<ResponseDto<string>> ReadNotificationAsync(Guid CustomerNotificatoinId, CancellationToken cancellationToken)
    {
        try
        {
            var customerId = await CurrentCustomerIdAsync(cancellationToken);
            if (customerId is null)
                return Answer<string>(StatusCodes.Status401Unauthorized, "Invalid user ID format!");

            var notification = await _customerRepository.GetNotificationAsync(CustomerNotificatoinId, cancellationToken);
            // A missing notification and one owned by another customer give the same 404, so the
            // answer doesn't reveal which case occurred.
            if (notification is null || notification.CustomerId != customerId)
                return Answer<string>(StatusCodes.Status404NotFound, "Notification not found!");

            notification.IsRead = true;
            _customerRepository.UpdateNotificationAsync(notification);
            await _unitOfWork.SaveChangesAsync(cancellationToken);
            return Answer<string>(StatusCodes.Status200OK, "Notification read");
        }
        catch (Exception ex)
        {
            return Failed<string>(ex, "ReadNotificationAsync");
        }
    }

    #endregion

    #region Reviews and complaints

    /// <summary>
    /// Lists the caller's orders that can still get an order review, most recently updated first.
    /// </summary>
    public async Task<ResponseDto<Response<List<CustomerPendingOrderReviewViewModel>>>> GetPendingReviewsToOrdersAsync(PaginationFilter filter, CancellationToken cancellationToken = default)
    {
        try
        {
            var customerId = await CurrentCustomerIdAsync(cancellationToken);
            if (customerId is null)
                return Answer<Response<List<CustomerPendingOrderReviewViewModel>>>(StatusCodes.Status401Unauthorized, "Invalid user ID format!");

            var validFilter = new PaginationFilter(filter.PageNumber, filter.PageSize);
            // An order qualifies when it is Delivered or Completed and has no CustomerOrderReview;
            // once reviewed it drops out of this list.
            var page = await _customerRepository.GetPendingReviewsToOrdersAsync(
                order => order.CustomerId == customerId && (order.Status == GlobalEnums.OrderStatus.Delivered || order.Status == GlobalEnums.OrderStatus.Completed) && order.CustomerOrderReview == null,
                query => query.OrderByDescending(o => o.UpdatedAt), validFilter, true, cancellationToken);
            return Paged(page, validFilter, "Pending reviews found", "Pending reviews not found!");
        }
        catch (Exception ex)
        {
            return Failed<Response<List<CustomerPendingOrderReviewViewModel>>>(ex, "GetPendingReviewsToOrdersAsync");
        }
    }

    /// <summary>
    /// Like GetPendingReviewsToOrdersAsync but for riders: it also needs a RiderId and no
    /// CustomerRiderReview.
    /// </summary>
    public async Task<ResponseDto<Response<List<CustomerRiderReviewViewModel>>>> GetPendingReviewsToRdersAsync(PaginationFilter filter, CancellationToken cancellationToken = default)
    {
        try
        {
            var customerId = await CurrentCustomerIdAsync(cancellationToken);
            if (customerId is null)
                return Answer<Response<List<CustomerRiderReviewViewModel>>>(StatusCodes.Status401Unauthorized, "Invalid user ID format!");

            var validFilter = new PaginationFilter(filter.PageNumber, filter.PageSize);
            var page = await _customerRepository.GetPendingReviewsToRdersAsync(
                order => order.CustomerId == customerId && order.RiderId != null && (order.Status == GlobalEnums.OrderStatus.Delivered || order.Status == GlobalEnums.OrderStatus.Completed) && order.CustomerRiderReview == null,
                query => query.OrderByDescending(o => o.UpdatedAt), validFilter, true, cancellationToken);
            return Paged(page, validFilter, "Pending reviews found", "Pending reviews not found!");
        }
        catch (Exception ex)
        {
            return Failed<Response<List<CustomerRiderReviewViewModel>>>(ex, "GetPendingReviewsToRdersAsync");
        }
    }

    /// <summary>
    /// Records a 1–5 review of a delivered or completed order, copies it onto the order and then
    /// pushes a notice to the kitchen.
    /// </summary>
    public async Task<ResponseDto<string>> AddOrderReviewAsync(CustomerOrderReviewDto review, CancellationToken cancellationToken = default)
    {
        try
        {
            var userId = await CurrentUserIdAsync(cancellationToken);
            // The customer id is resolved inline so userId stays at hand for
            // GetOrderReviewExistsAsync, which is keyed by user id; either step yielding null
            // answers 401.
            var customerId = userId is null ? null : await _customerRepository.GetCustomerIdByUserIdAsync(userId.Value, cancellationToken);
            if (customerId is null)
                return Answer<string>(StatusCodes.Status401Unauthorized, "Invalid user ID format!");

            // Rating is an int here, checked to the closed range 1..5, e.g. 0 and 6 answer 400 and
            // 5 passes.
            if (review.Rating < 1 || review.Rating > 5)
                return Answer<string>(StatusCodes.Status400BadRequest, "Rating must be from 1 to 5!");

            var order = await _customerRepository.GetOrderAsync(review.OrderId, cancellationToken);
            // An order of another customer reads as 404, the same as a missing one.
            if (order is null || order.CustomerId != customerId)
                return Answer<string>(StatusCodes.Status404NotFound, "Order not found!");

            if (order.Status != GlobalEnums.OrderStatus.Delivered && order.Status != GlobalEnums.OrderStatus.Completed)
                return Answer<string>(StatusCodes.Status400BadRequest, "Only delivered orders can be reviewed!");

            // A second review of the same order answers 409.
            if (await _customerRepository.GetOrderReviewExistsAsync(userId.Value, review.OrderId, cancellationToken))
                return Answer<string>(StatusCodes.Status409Conflict, "Order is already reviewed!");

            // KitchenId is taken from the order, not from the request, so the review is always
            // filed against the kitchen that made the order.
            await _customerRepository.AddOrderReviewAsync(new CustomerOrderReview
            {
                CustomerId = customerId.Value,
                OrderId = order.Id,
                KitchenId = order.KitchenId,
                Rating = review.Rating,
                Comment = review.Comment,
                CreatedAt = DateTime.UtcNow,
                UpdatedAt = DateTime.UtcNow
            }, cancellationToken);
            // Rating and comment are also copied onto the order so it carries them directly; both
            // writes go into the one save below.
            order.OrderRating = review.Rating;
            order.OrderReview = review.Comment;
            await _unitOfWork.SaveChangesAsync(cancellationToken);

            // The push happens after the save and NotifyAsync catches its own errors, so a failed
            // push still returns 200 with the review stored.
            await NotifyAsync(await _customerRepository.GetKitchenDetailsByOrderIdAsync(order.Id, cancellationToken), "New review", $"Order {order.InvoiceNo} got a {review.Rating} star review.", cancellationToken);
            return Answer<string>(StatusCodes.Status200OK, "Review added successfully");
        }
        catch (Exception ex)
        {
            return Failed<string>(ex, "AddOrderReviewAsync");
        }
    }

    /// <summary>
    /// Records a review of the rider who delivered an order, using the GlobalEnums.Rating enum
    /// instead of an int.
    /// </summary>
    public async Task<ResponseDto<string>> AddRiderReviewAsync(CustomerRiderReviewDto review, CancellationToken cancellationToken = default)
    {
        try
        {
            var customerId = await CurrentCustomerIdAsync(cancellationToken);
            if (customerId is null)
                return Answer<string>(StatusCodes.Status401Unauthorized, "Invalid user ID format!");

            // The range is checked against Rating.One and Rating.Five, which matters because an
            // enum can hold values outside its named members.
            if (review.Rating < GlobalEnums.Rating.One || review.Rating > GlobalEnums.Rating.Five)
                return Answer<string>(StatusCodes.Status400BadRequest, "Rating must be from 1 to 5!");

            var order = await _customerRepository.GetOrderAsync(review.OrderId, cancellationToken);
            if (order is null || order.CustomerId != customerId)
                return Answer<string>(StatusCodes.Status404NotFound, "Order not found!");

            // The rider check comes before the status check, so an order without a rider answers
            // "no rider" whatever its status.
            if (order.RiderId is null)
                return Answer<string>(StatusCodes.Status400BadRequest, "Order has no rider to review!");

            if (order.Status != GlobalEnums.OrderStatus.Delivered && order.Status != GlobalEnums.OrderStatus.Completed)
                return Answer<string>(StatusCodes.Status400BadRequest, "Only delivered orders can be reviewed!");

            // The duplicate check includes the rider, so at most one review per customer, order
            // and rider is added here.
            if (await _customerRepository.GetRiderReviewExistsAsync(customerId.Value, order.Id, order.RiderId.Value, cancellationToken))
                return Answer<string>(StatusCodes.Status409Conflict, "Rider is already reviewed for this order!");

            await _customerRepository.AddRiderReviewAsync(new CustomerRiderReview
            {
                CustomerId = customerId.Value,
                OrderId = order.Id,
                RiderId = order.RiderId.Value,
                Rating = review.Rating,
                Comment = review.Comment,
                CreatedAt = DateTime.UtcNow
            }, cancellationToken);
            await _unitOfWork.SaveChangesAsync(cancellationToken);

            // The message casts the rating to int so it shows a number, e.g. "a 4 star review",
            // rather than the enum name.
            await NotifyAsync(await _customerRepository.GetRiderDetailsByOrderIdAsync(order.Id, cancellationToken), "New review", $"You got a {(int)review.Rating} star review for order {order.InvoiceNo}.", cancellationToken);
            return Answer<string>(StatusCodes.Status200OK, "Review added successfully");
        }
        catch (Exception ex)
        {
            return Failed<string>(ex, "AddRiderReviewAsync");
        }
    }

    /// <summary>
    /// Changes rating and comment of an order review the caller wrote.
    /// </summary>
    public async Task<ResponseDto<UpdateReviewDto>> UpdateOrderReviewAsync(UpdateReviewDto review, CancellationToken cancellationToken = default)
    {
        try
        {
            var customerId = await CurrentCustomerIdAsync(cancellationToken);
            if (customerId is null)
                return Answer<UpdateReviewDto>(StatusCodes.Status401Unauthorized, "Invalid user ID format!");

            if (review.Rating < 1 || review.Rating > 5)
                return Answer<UpdateReviewDto>(StatusCodes.Status400BadRequest, "Rating must be from 1 to 5!");

            var orderReview = await _customerRepository.GetOrderReviewAsync(review.Id, cancellationToken);
            // A missing review and a review by another customer both answer 404.
            if (orderReview is null || orderReview.CustomerId != customerId)
                return Answer<UpdateReviewDto>(StatusCodes.Status404NotFound, "Review not found!");

            orderReview.Rating = review.Rating;
            orderReview.Comment = review.Comment;
            orderReview.UpdatedAt = DateTime.UtcNow;
            _customerRepository.UpdateOrderReviewAsync(orderReview);
            await _unitOfWork.SaveChangesAsync(cancellationToken);
            // The response echoes the request DTO rather than re-reading the saved review.
            return Answer(StatusCodes.Status200OK, "Review updated successfully", review);
        }
        catch (Exception ex)
        {
            return Failed<UpdateReviewDto>(ex, "UpdateOrderReviewAsync");
        }
    }

    /// <summary>
    /// Changes rating and comment of a rider review the caller wrote.
    /// </summary>
    public async Task<ResponseDto<UpdateReviewDto>> UpdateRiderReviewAsync(UpdateReviewDto review, CancellationToken cancellationToken = default)
    {
        try
        {
            var customerId = await CurrentCustomerIdAsync(cancellationToken);
            if (customerId is null)
                return Answer<UpdateReviewDto>(StatusCodes.Status401Unauthorized, "Invalid user ID format!");

            if (review.Rating < 1 || review.Rating > 5)
                return Answer<UpdateReviewDto>(StatusCodes.Status400BadRequest, "Rating must be from 1 to 5!");

            var riderReview = await _customerRepository.GetRiderReviewAsync(review.Id, cancellationToken);
            if (riderReview is null || riderReview.CustomerId != customerId)
                return Answer<UpdateReviewDto>(StatusCodes.Status404NotFound, "Review not found!");

            // The DTO's int rating is cast to the enum after the 1..5 check above, so only those
            // values reach the entity.
            riderReview.Rating = (GlobalEnums.Rating)review.Rating;
            riderReview.Comment = review.Comment;
            _customerRepository.UpdateRiderReviewAsync(riderReview);
            await _unitOfWork.SaveChangesAsync(cancellationToken);
            return Answer(StatusCodes.Status200OK, "Review updated successfully", review);
        }
        catch (Exception ex)
        {
            return Failed<UpdateReviewDto>(ex, "UpdateRiderReviewAsync");
        }
    }

    /// <summary>
    /// Files a complaint against a kitchen, a rider or both, committing the rows together in one
    /// save.
    /// </summary>
    public async Task<ResponseDto<string>> AddComplaintAsync(ComplaintDto complaintDto, CancellationToken cancellationToken = default)
    {
        try
        {
            var customerId = await CurrentCustomerIdAsync(cancellationToken);
            if (customerId is null)
                return Answer<string>(StatusCodes.Status401Unauthorized, "Invalid user ID format!");

            // At least one target is required; when both are given, one complaint row is added for
            // each.
            if (complaintDto.KitchenId is null && complaintDto.RiderId is null)
                return Answer<string>(StatusCodes.Status400BadRequest, "A kitchen or a rider is required!");

            if (complaintDto.KitchenId is not null)
            {
                // Kitchen existence again uses GetKitchenCoordinatesWithChargesAsync, with null
                // meaning "not found".
                if (await _customerRepository.GetKitchenCoordinatesWithChargesAsync(complaintDto.KitchenId.Value, cancellationToken) is null)
                    return Answer<string>(StatusCodes.Status404NotFound, "Kitchen not found!");
                await _customerRepository.AddKitchenComplaintAsync(new KitchenComplaint { CustomerId = customerId.Value, KitchenId = complaintDto.KitchenId.Value }, cancellationToken);
            }
            if (complaintDto.RiderId is not null)
            {
                // If the rider is missing this returns 404 before SaveChangesAsync, even when a
                // kitchen complaint was already staged above.
                if (!await _riderRepository.GetHasAnyAsync(rider => rider.Id == complaintDto.RiderId, cancellationToken))
                    return Answer<string>(StatusCodes.Status404NotFound, "Rider not found!");
                await _customerRepository.AddRiderComplaintAsync(new RiderComplaint { CustomerId = customerId.Value, RiderId = complaintDto.RiderId.Value, CreatedAt = DateTime.UtcNow }, cancellationToken);
            }
            // The single save commits every complaint staged in this call.
            await _unitOfWork.SaveChangesAsync(cancellationToken);
            return Answer<string>(StatusCodes.Status200OK, "Complaint added successfully");
        }
        catch (Exception ex)
        {
            return Failed<string>(ex, "AddComplaintAsync");
        }
    }

    #endregion

    #region Invite

    /// <summary>
    /// Sends an invitation e-mail in the caller's name and records the invitation once the e-mail
    /// has gone out.
    /// </summary>
    public async Task<ResponseDto<string>> InviteFriendAsync(InviteFriendDto inviteFriendDto, CancellationToken cancellationToken = default)
    {
        try
        {
            var userId = await CurrentUserIdAsync(cancellationToken);
            // The full customer with its user is loaded because the e-mail text uses
            // customer.User.Name; a missing user or customer answers 401.
            var customer = userId is null ? null : await _customerRepository.GetUserWithCustomerAsync(userId.Value, true, cancellationToken);
            if (customer is null)
                return Answer<string>(StatusCodes.Status401Unauthorized, "Invalid user ID format!");

            // Only a light shape check is made: the address must be non-blank and contain '@', so
            // "a@b" passes.
            if (string.IsNullOrWhiteSpace(inviteFriendDto.Email) || !inviteFriendDto.Email.Contains('@'))
                return Answer<string>(StatusCodes.Status400BadRequest, "A valid email is required!");

            // The e-mail is sent before anything is saved; when SendEmail returns false the method
            // answers 500 and no InviteFriend row is added.
            bool sent = await _emailService.SendEmail(new EmailModel(inviteFriendDto.Email, "You are invited to Solvono",
                $"{customer.User.Name} invites you to order home-made food on Solvono.", false), cancellationToken);
            if (!sent)
                return Answer<string>(StatusCodes.Status500InternalServerError, "Invitation could not be sent!");

            // The invitation row holds only the customer id, so the invited address itself isn't
            // stored here.
            await _customerRepository.AddInviteFriendAsync(new InviteFriend { CustomerId = customer.Id }, cancellationToken);
            await _unitOfWork.SaveChangesAsync(cancellationToken);
            return Answer<string>(StatusCodes.Status200OK, "Invitation sent successfully");
        }
        catch (Exception ex)
        {
            return Failed<string>(ex, "InviteFriendAsync");
        }
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Turns the signed-in user into a customer id in two steps and yields null when there is no
    /// user or no matching customer; callers answer 401 for both.
    /// </summary>
    private async Task<Guid?> CurrentCustomerIdAsync(CancellationToken cancellationToken)
    {
        var userId = await CurrentUserIdAsync(cancellationToken);
        return userId is null ? null : await _customerRepository.GetCustomerIdByUserIdAsync(userId.Value, cancellationToken);
    }

    // A push to the device when the user allows pushes; a failed push doesn't fail the job
    private async Task NotifyAsync(ReviewNotificationViewModel target, string title, string body, CancellationToken cancellationToken)
    {
        try
        {
            // A push is sent only for a non-null target with Send_Push on and a non-empty
            // DeviceToken; otherwise this returns quietly, and the data payload carries target.Id
            // under the key "OrderId".
            if (target is not null && target.Send_Push && !string.IsNullOrEmpty(target.DeviceToken))
                await _firebaseNotificationService.SendNotificationAsync(target.DeviceToken, title, body, new Dictionary<string, string> { { "OrderId", target.Id.ToString() } }, cancellationToken);
        }
        catch (Exception ex)
        {
            // The exception is logged as a warning and not rethrown, so the caller's response is
            // decided by the work already saved.
            _logger.Warning(ex, "Push notification failed.");
        }
    }

    #endregion
}
