/*
 * Handles the signed-in customer's own orders: paged lists by status, the details for ordering a
 * past order again, new orders from chosen foods or from a deal, cancelling, deleting an unpaid
 * order and accepting a kitchen's time request. Both create paths price their foods first, then
 * hand the subtotal to BuildOrderAsync, which checks kitchen, delivery, address and promotion and
 * computes the charges. They then open a unit-of-work transaction and add the order and its lines.
 * StartPaymentAsync then saves, creates a Stripe payment sheet, records the unpaid transaction and
 * commits. An exception in a create path rolls the transaction back.
 */
using System.Text.RegularExpressions;
using Solvono.Business.Abstract;
using Solvono.DataObject.DTOs.Customer;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Order;
using Solvono.DataObject.DTOs.Promotions;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.Stripe;
using Solvono.DataObject.Entities;
using Solvono.Shared.Enums;
using Solvono.Shared.Helpers.CalculateCharges;
using Solvono.Shared.Models.Pagination;
using Microsoft.AspNetCore.Http;

namespace Solvono.Business.Concrete;

// Orders of the signed-in customer: lists, creation with payment, cancellation, deletion, order again, time requests
public partial class CustomerService : BaseService, ICustomerService
{
    #region Order lists

    /// <summary>
    /// Returns only the current customer's orders with exactly the given status, newest created
    /// first.
    /// </summary>
    public async Task<ResponseDto<Response<List<CustomerOrderViewModel>>>> GetCustomerOrdersAsync(GlobalEnums.OrderStatus status, PaginationFilter filter, CancellationToken cancellationToken = default)
    {
        try
        {
            var customerId = await CurrentCustomerIdAsync(cancellationToken);
            if (customerId is null)
                return Answer<Response<List<CustomerOrderViewModel>>>(StatusCodes.Status401Unauthorized, "Invalid user ID format!");

            var validFilter = new PaginationFilter(filter.PageNumber, filter.PageSize);
            var page = await _customerRepository.GetCustomerOrdersAsync(order => order.CustomerId == customerId && order.Status == status,
                query => query.OrderByDescending(o => o.CreatedAt), validFilter, true, cancellationToken);
            return Paged(page, validFilter, "Orders found", "Orders not found!");
        }
        catch (Exception ex)
        {
            return Failed<Response<List<CustomerOrderViewModel>>>(ex, "GetCustomerOrdersAsync");
        }
    }

    /// <summary>
    /// Uses the same filter as the list above but orders by UpdatedAt descending, so the most
    /// recently changed order comes first; the status passed is used as given.
    /// </summary>
    public async Task<ResponseDto<Response<List<CustomerOrderKitchenViewModel>>>> GetCustomerCompletedCancelledOrdersAsync(GlobalEnums.OrderStatus status, PaginationFilter filter, CancellationToken cancellationToken = default)
    {
        try
        {
            var customerId = await CurrentCustomerIdAsync(cancellationToken);
            if (customerId is null)
                return Answer<Response<List<CustomerOrderKitchenViewModel>>>(StatusCodes.Status401Unauthorized, "Invalid user ID format!");

            var validFilter = new PaginationFilter(filter.PageNumber, filter.PageSize);
            var page = await _customerRepository.GetCustomerCompletedCancelledOrdersAsync(order => order.CustomerId == customerId && order.Status == status,
                query => query.OrderByDescending(o => o.UpdatedAt), validFilter, true, cancellationToken);
            return Paged(page, validFilter, "Orders found", "Orders not found!");
        }
        catch (Exception ex)
        {
            return Failed<Response<List<CustomerOrderKitchenViewModel>>>(ex, "GetCustomerCompletedCancelledOrdersAsync");
        }
    }

    public async Task<ResponseDto<ReOrderViewModel>> GetOrderAgainDetailsAsync(Guid OrderId, CancellationToken cancellationToken = default)
    {
        try
        {
            var customerId = await CurrentCustomerIdAsync(cancellationToken);
            if (customerId is null)
                return Answer<ReOrderViewModel>(StatusCodes.Status401Unauthorized, "Invalid user ID format!");

            var order = await _customerRepository.GetOrderAsync(OrderId, cancellationToken);
            // A missing order and another customer's order give the same 404, so the reply doesn't
            // reveal which case it was.
            if (order is null || order.CustomerId != customerId)
                return Answer<ReOrderViewModel>(StatusCodes.Status404NotFound, "Order not found!");

            // The previous order's lines are looked up first, and only a non-empty list reaches
            // the detail query that builds the reorder.
            var previousItems = await _customerRepository.GetSizeVariantsExistsAsync(OrderId, cancellationToken);
            if (previousItems is null || !previousItems.Any())
                return Answer<ReOrderViewModel>(StatusCodes.Status404NotFound, "Order has no foods to order again!");

            var reOrder = await _customerRepository.GetReOrderFoodsDetailsAsync(previousItems, cancellationToken);
            return Answer(StatusCodes.Status200OK, "Order details found", reOrder);
        }
        catch (Exception ex)
        {
            return Failed<ReOrderViewModel>(ex, "GetOrderAgainDetailsAsync");
        }
    }

    #endregion

    #region Create orders

    public async Task<ResponseDto<PaymentSheetViewModel>> CreateOrderAsync(CreateOrder createOrder, CancellationToken cancellationToken = default)
    {
        try
        {
            var userId = await CurrentUserIdAsync(cancellationToken);
            // The customer id is resolved from the user id; a missing user and a user with no
            // customer record both end in 401.
            var customerId = userId is null ? null : await _customerRepository.GetCustomerIdByUserIdAsync(userId.Value, cancellationToken);
            if (customerId is null)
                return Answer<PaymentSheetViewModel>(StatusCodes.Status401Unauthorized, "Invalid user ID format!");

            if (createOrder.FoodItems is null || !createOrder.FoodItems.Any())
                return Answer<PaymentSheetViewModel>(StatusCodes.Status400BadRequest, "Order has no foods!");
            // Every line needs a quantity of at least 1, since LineTotal multiplies by it and a
            // negative line would lower the subtotal.
            if (createOrder.FoodItems.Any(f => f.Quantity < 1))
                return Answer<PaymentSheetViewModel>(StatusCodes.Status400BadRequest, "Quantity must be at least 1!");

            // Foods with their size variants and chosen options, priced as the kitchen has them now
            var orderFoodItems = new List<(OrderFoodItems Item, List<OrderFoodItemSection> Sections, List<string> Images, bool FreeDelivery)>();
            decimal subTotal = 0;
            foreach (var food in createOrder.FoodItems)
            {
                // Prices come from the kitchen's current variant, not from the request; a food the
                // kitchen doesn't have in that size ends the whole order with 404.
                var variant = await _customerRepository.GetVariantPriceAsync(createOrder.KitchenId, food.FoodItemId, food.SizeVariantId, cancellationToken);
                if (variant is null)
                    return Answer<PaymentSheetViewModel>(StatusCodes.Status404NotFound, "Food not found in this kitchen!");

                var sections = new List<OrderFoodItemSection>();
                foreach (var optionId in food.SectionOptionIds ?? new List<Guid>())
                {
                    var option = await _customerRepository.GetFoodSectionWithOptionAsync(optionId, cancellationToken);
                    if (option is null)
                        return Answer<PaymentSheetViewModel>(StatusCodes.Status404NotFound, "Food option not found!");

                    // Options are grouped by the Id the lookup returns, so options of one section
                    // share a single OrderFoodItemSection; sections are kept per food line, never
                    // across lines.
                    var section = sections.FirstOrDefault(s => s.FoodItemSectionId == option.Id);
                    if (section is null)
                    {
                        section = new OrderFoodItemSection { FoodItemSectionId = option.Id, Title = option.Title, OrderFoodItemSectionOptions = new List<OrderFoodItemSectionOption>() };
                        sections.Add(section);
                    }
                    // An option without a price adds 0 but is still stored, so the order shows
                    // what was chosen.
                    section.OrderFoodItemSectionOptions.Add(new OrderFoodItemSectionOption
                    {
                        FoodItemSectionOptionId = optionId,
                        Title = option.OptionTitle,
                        UnitPrice = option.HasPrice ? option.OptionAmount : 0
                    });
                }

                var item = new OrderFoodItems
                {
                    FoodItemId = food.FoodItemId,
                    FoodItemName = variant.FoodName,
                    SizeVariantId = food.SizeVariantId,
                    SizeVariantName = variant.SizeVariantName,
                    Quantity = food.Quantity,
                    UnitPrice = variant.Amount,
                    Discount = FoodDiscount(variant.Amount, variant.Discount),
                    GstTaxPercentage = variant.GstTaxPercentage,
                    Notes = food.Notes
                };
                // Worked line: a price of 10.00 with a 20% food discount gives 2.00 off; with
                // options of 1.50, GST of 5% and quantity 2, the line is (10.00 - 2.00 + 1.50) *
                // 1.05 * 2 = 19.95. The subtotal is the sum of such taxed lines.
                subTotal += LineTotal(item.UnitPrice, item.Discount, sections.SelectMany(s => s.OrderFoodItemSectionOptions).Sum(o => o.UnitPrice), item.GstTaxPercentage, item.Quantity);
                // The variant's images and free-delivery flag travel with the line; the order gets
                // food-based free delivery only when every line has the flag.
                orderFoodItems.Add((item, sections, variant.Images?.Select(i => i.Image).ToList() ?? new List<string>(), variant.Is_FreeDelivery));
            }

            // All kitchen, delivery, address and promotion checks happen before any write, so an
            // error here returns without opening a transaction.
            var (order, error) = await BuildOrderAsync(customerId.Value, createOrder.KitchenId, createOrder.CustomerAddressId, createOrder.DeliverBy, createOrder.PromoId,
                subTotal, orderFoodItems.All(f => f.FreeDelivery), cancellationToken);
            if (order is null)
                return error!;
            // Payment option and special instructions are copied onto the order only after it is
            // built.
            order.PaymentOption = createOrder.PaymentOption;
            order.SpecialInstructions = createOrder.SpecialInstructions;

            // The order is added before its lines, whose OrderId is the id BuildOrderAsync
            // assigned up front.
            await _unitOfWork.BeginTransactionAsync(cancellationToken);
            await _orderRepository.AddAsync(order, cancellationToken);
            var savedImages = new HashSet<(Guid, string)>(); // a food ordered in two sizes keeps its images once
            foreach (var (item, sections, images, _) in orderFoodItems)
            {
                item.OrderId = order.Id;
                // Sections are attached before the line is added, and no separate call adds them.
                item.OrderFoodItemSections = sections;
                await _customerRepository.AddOrderFoodItemAsync(item, cancellationToken);
                // The savedImages.Add inside the filter both tests and records the pair, so a path
                // already saved for that food is skipped; empty paths are skipped as well.
                foreach (var image in images.Where(i => !string.IsNullOrEmpty(i) && savedImages.Add((item.FoodItemId, i))))
                    await _customerRepository.AddOrderFoodItemImageAsync(new OrderFoodItemImage { FoodItemId = item.FoodItemId, Path = image }, cancellationToken);
            }
            // StartPaymentAsync finishes the transaction opened above by saving and committing.
            return await StartPaymentAsync(userId.Value, customerId.Value, order, cancellationToken);
        }
        catch (Exception ex)
        {
            await _unitOfWork.RollbackAsync(cancellationToken);
            return Failed<PaymentSheetViewModel>(ex, "CreateOrderAsync");
        }
    }

    /// <summary>
    /// The deal must exist, and the current UTC time must lie within its From–To window, with both
    /// ends inclusive. Each of the deal's foods becomes one line of quantity 1 with no options,
    /// discounted by the deal's percentage of that food's price.
    /// </summary>
    public async Task<ResponseDto<PaymentSheetViewModel>> OrderdealAsync(OrderDeaDto orderDeaDto, CancellationToken cancellationToken = default)
    {
        try
        {
            var userId = await CurrentUserIdAsync(cancellationToken);
            var customerId = userId is null ? null : await _customerRepository.GetCustomerIdByUserIdAsync(userId.Value, cancellationToken);
            if (customerId is null)
                return Answer<PaymentSheetViewModel>(StatusCodes.Status401Unauthorized, "Invalid user ID format!");

            var deal = await _customerRepository.GetOrderDealWithFoodsAsync(orderDeaDto.DealId, cancellationToken);
            if (deal is null)
                return Answer<PaymentSheetViewModel>(StatusCodes.Status404NotFound, "Deal not found!");

            var now = DateTime.UtcNow;
            if (deal.From > now || deal.To < now)
                return Answer<PaymentSheetViewModel>(StatusCodes.Status400BadRequest, "Deal is not available now!");

            var variants = await _customerRepository.GetOrderDealFoodsVariantDeatailAsync(deal.Id, cancellationToken);
            if (variants is null || !variants.Any())
                return Answer<PaymentSheetViewModel>(StatusCodes.Status404NotFound, "Deal has no foods!");

            // The deal's discount comes off each of its foods
            var items = variants.Select(v => new OrderFoodItems
            {
                FoodItemId = v.FoodItemId,
                FoodItemName = v.FoodName,
                SizeVariantId = v.SizeVariantId,
                SizeVariantName = v.SizeVariantName,
                Quantity = 1,
                UnitPrice = v.Amount,
                Discount = FoodDiscount(v.Amount, deal.Discount),
                GstTaxPercentage = v.GstTaxPercentage
            }).ToList();
            // Worked deal: two foods at 8.00 and 12.00 with a 25% deal and 10% GST get discounts
            // of 2.00 and 3.00, giving lines of 6.60 and 9.90 and a subtotal of 16.50.
            decimal subTotal = items.Sum(i => LineTotal(i.UnitPrice, i.Discount, 0, i.GstTaxPercentage, i.Quantity));

            // Deals take no promo code, and free delivery depends only on the deal's own flag.
            var (order, error) = await BuildOrderAsync(customerId.Value, deal.KitchenId, orderDeaDto.CustomerAddressId, orderDeaDto.DeliverBy, null,
                subTotal, deal.IsFreeDelivery, cancellationToken);
            if (order is null)
                return error!;
            order.DealId = deal.Id;
            order.SpecialInstructions = orderDeaDto.SpecialInstructions;

            await _unitOfWork.BeginTransactionAsync(cancellationToken);
            await _orderRepository.AddAsync(order, cancellationToken);
            // The OrderDeal row stores the summed per-unit discounts, which equal the total
            // discount because every line has quantity 1; in the example above that is 5.00.
            await _customerRepository.AddOrderDealAsync(new OrderDeal { OrderId = order.Id, Discount = items.Sum(i => i.Discount) }, cancellationToken);
            foreach (var item in items)
            {
                item.OrderId = order.Id;
                await _customerRepository.AddOrderFoodItemAsync(item, cancellationToken);
            }
            return await StartPaymentAsync(userId.Value, customerId.Value, order, cancellationToken);
        }
        catch (Exception ex)
        {
            await _unitOfWork.RollbackAsync(cancellationToken);
            return Failed<PaymentSheetViewModel>(ex, "OrderdealAsync");
        }
    }

    // Discount of one unit: the food's discount is a percentage of its price
    private static decimal FoodDiscount(decimal unitPrice, decimal discountPercentage)
        => Math.Round(unitPrice * discountPercentage / 100, 2);

    // One order line: (price less discount, plus options) with the food's tax, times the quantity
    private static decimal LineTotal(decimal unitPrice, decimal discount, decimal optionsPrice, decimal gstTaxPercentage, int quantity)
        => Math.Round((unitPrice - discount + optionsPrice) * (1 + gstTaxPercentage / 100) * quantity, 2);

    // The order with its charges: promotion, service fee and delivery charge, checked as the order is made
    private async Task<(Order? Order, ResponseDto<PaymentSheetViewModel>? Error)> BuildOrderAsync(Guid customerId, Guid kitchenId, Guid? customerAddressId,
        GlobalEnums.OrderDeliverBy deliverBy, Guid? promoId, decimal subTotal, bool foodsFreeDelivery, CancellationToken cancellationToken)
    {
        // A kitchen without coordinates is rejected like a missing one, even for pickup.
        var kitchen = await _customerRepository.GetKitchenCoordinatesWithChargesAsync(kitchenId, cancellationToken);
        if (kitchen is null || string.IsNullOrEmpty(kitchen.Coordinates))
            return (null, Answer<PaymentSheetViewModel>(StatusCodes.Status404NotFound, "Kitchen not found!"));

        var delivery = await _customerRepository.GetKitchensDeliveryTypeWithServiceFeeAsync(kitchenId, cancellationToken);
        // A pickup-only kitchen refuses every delivery option and a delivery-only kitchen refuses
        // customer pickup; any other delivery type accepts both.
        if (deliverBy != GlobalEnums.OrderDeliverBy.CustomerPickup && delivery.DeliveryType == GlobalEnums.DeliveryType.Pickup)
            return (null, Answer<PaymentSheetViewModel>(StatusCodes.Status400BadRequest, "This kitchen offers pickup only!"));
        if (deliverBy == GlobalEnums.OrderDeliverBy.CustomerPickup && delivery.DeliveryType == GlobalEnums.DeliveryType.Delivery)
            return (null, Answer<PaymentSheetViewModel>(StatusCodes.Status400BadRequest, "This kitchen offers delivery only!"));

        decimal deliveryFee = 0;
        if (deliverBy != GlobalEnums.OrderDeliverBy.CustomerPickup)
        {
            // The address must belong to this customer, so another customer's address id, or no id
            // at all, ends in 404.
            var address = customerAddressId is null ? null
                : await _customerAddressRepository.GetByIdAsync(customerAddressId.Value, a => a.CustomerId == customerId, null, false, cancellationToken);
            if (address is null)
                return (null, Answer<PaymentSheetViewModel>(StatusCodes.Status404NotFound, "Address not found!"));

            var charge = DeliveryCharge(kitchen, address.LongitudeLatitude);
            if (charge is null)
                return (null, Answer<PaymentSheetViewModel>(StatusCodes.Status400BadRequest, "Delivery is not available at this distance!"));
            // Free delivery comes from either the kitchen's setting or the foods. The distance is
            // still checked first, so an out-of-range address is refused even when delivery would
            // be free.
            deliveryFee = delivery.FreeDelivery || foodsFreeDelivery ? 0 : charge.Value;
        }

        decimal discount = 0;
        if (promoId is not null)
        {
            var promo = await _customerRepository.GetPromoAsync(promoId.Value, cancellationToken);
            // A null result means promo was found and valid, which is why promo! is used below.
            string? promoError = await PromoErrorAsync(customerId, promoId.Value, promo, subTotal, cancellationToken);
            if (promoError is not null)
                return (null, Answer<PaymentSheetViewModel>(StatusCodes.Status400BadRequest, promoError));
            discount = PromoDiscount(promo!, subTotal);
        }

        var fees = await _customerRepository.GetKitchenServiceFeesAsync(kitchenId, cancellationToken);
        // The service fee is the kitchen's percentage of the subtotal before the promo discount:
        // 10% of 19.95 is 1.995, which Math.Round's default to-even rounding makes 2.00.
        decimal serviceFee = Math.Round(fees.ServiceFeeCommission / 100 * subTotal, 2);
        var now = DateTime.UtcNow;
        // The id is set here rather than by the store, so lines and the payment sheet can refer to
        // it before anything is saved; InvoiceNo follows the last order's invoice.
        var order = new Order
        {
            Id = Guid.NewGuid(),
            CustomerId = customerId,
            KitchenId = kitchenId,
            CustomerAddressId = customerAddressId,
            DeliverBy = deliverBy,
            PromotionId = promoId,
            Status = GlobalEnums.OrderStatus.Pending,
            InvoiceNo = NextInvoiceId(await _customerRepository.GetPreviousOrderIncoiveId(cancellationToken)),
            SubTotal = subTotal,
            Discount = discount,
            DeliveryFee = deliveryFee,
            CustomerCharges = serviceFee,
            ServiceFeePercentage = fees.ServiceFeeCommission,
            KitchenFeePercentage = fees.KitchenCommission,
            RiderFeePercentage = fees.RiderCommission,
            GrandTotal = OrderGrandTotal(subTotal, discount, serviceFee, deliveryFee),
            CreatedAt = now,
            UpdatedAt = now
        };
        // Amount starts equal to the grand total.
        order.Amount = order.GrandTotal;
        return (order, null);
    }

    // The order is saved with its unpaid transaction; the payment sheet starts the payment that the webhook confirms
    private async Task<ResponseDto<PaymentSheetViewModel>> StartPaymentAsync(Guid userId, Guid customerId, Order order, CancellationToken cancellationToken)
    {
        // This runs inside the transaction the caller opened; it saves and commits but never
        // begins one. The promotion is claimed together with the order, so the same code is
        // refused on the next order even before payment.
        if (order.PromotionId is not null)
            await _customerRepository.AddClaimedPromotionsAsync(new ClaimedPromotions { CustomerId = customerId, PromotionId = order.PromotionId.Value }, cancellationToken);
        // This first save writes the order, its lines and the claim before Stripe is called; if
        // the Stripe call throws, the caller's catch rolls all of it back.
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        string userEmail = await _userRepository.GetMailByUserId(userId, cancellationToken);
        // The sheet is created for the grand total in USD and tagged with the transaction type and
        // the order id.
        var sheet = await _stripeService.CreatePaymentSheet(userEmail, userId, order.GrandTotal, "usd", GlobalEnums.TransactionType.Order, order.Id, cancellationToken);

        var now = DateTime.UtcNow;
        // The transaction starts unpaid and keeps the payment intent id, which the cancel and
        // delete paths below use to refund or stop the payment. Its invoice number follows the
        // last transaction's, a separate sequence from orders.
        await _customerRepository.CreateOrderTransactionAsync(new PaymentTransaction
        {
            OrderId = order.Id,
            UserId = userId,
            Amount = order.GrandTotal,
            PaymentType = GlobalEnums.TransactionType.Order,
            PaymentIntentId = sheet.PaymentIntentId,
            InvoiceId = NextInvoiceId(await _customerRepository.GetPreviousTransactionIncoiveId(cancellationToken)),
            IsPaid = false,
            TransactionDate = now,
            UpdatedAt = now
        }, cancellationToken);
        // A second save stores the transaction row, and the commit then makes the order, lines,
        // claim and transaction permanent together.
        await _unitOfWork.SaveChangesAsync(cancellationToken);
        await _unitOfWork.CommitAsync(cancellationToken);

        return Answer(StatusCodes.Status200OK, "Order created, payment initiated successfully.", new PaymentSheetViewModel
        {
            OrderId = order.Id,
            Customer = sheet.Customer,
            EphemeralKey = sheet.EphemeralKey,
            PaymentIntent = sheet.PaymentIntent,
            PublishableKey = sheet.PublishableKey
        });
    }

    /// <summary>
    /// Worked total: subtotal 19.95, promo 2.00, service fee 2.00 and delivery 3.50 give 23.45.
    /// </summary>
    private static decimal OrderGrandTotal(decimal subTotal, decimal discount, decimal serviceFee, decimal deliveryFee)
        => Math.Round(subTotal - discount + serviceFee + deliveryFee, 2);

    /// <summary>
    /// The discount never exceeds the subtotal: a fixed 25.00 off a 19.95 basket gives 19.95, and a
    /// 10% promo on 19.95 gives 2.00 after rounding.
    /// </summary>
    private static decimal PromoDiscount(OrderPromoViewModel promo, decimal subTotal)
        => Math.Min(subTotal, Math.Round(promo.Is_Percentage ? subTotal * promo.Discount / 100 : promo.Discount, 2));

    // The delivery charge of the distance band the customer's point falls in; null when no band holds it
    private static decimal? DeliveryCharge(OrderKitchenCoordsAndChargesViewModel kitchen, string customerCoordinates)
    {
        // Both coordinate strings are trimmed before the helper parses them and measures the
        // distance.
        var distance = (decimal)CalculateDistanceChargesHelper.CalculateDistanceWithParsingLatLong(kitchen.Coordinates.Trim(), customerCoordinates.Trim());
        // Bands are inclusive at both ends, so a distance on a shared edge takes the first
        // matching band in list order; no bands or no match gives null.
        return kitchen.DistanceCharges?.FirstOrDefault(c => distance >= c.From && distance <= c.To)?.Price;
    }

    // Why a promotion doesn't apply to this order, or null when it does
    private async Task<string?> PromoErrorAsync(Guid customerId, Guid promoId, OrderPromoViewModel? promo, decimal subTotal, CancellationToken cancellationToken)
    {
        // The checks run in this order, and the first one that fails is the message returned.
        if (promo is null)
            return "Promo code not found!";
        var today = DateTime.UtcNow;
        // Start and end dates are compared with the current UTC time.
        if (promo.StartDate > today || promo.EndDate < today)
            return "Promo code has expired!";
        // Any claim by this customer for this promotion counts as used, and StartPaymentAsync adds
        // such a claim with every order that carries a promo.
        if (await _claimedPromotionRepository.GetHasAnyAsync(c => c.CustomerId == customerId && c.PromotionId == promoId, cancellationToken))
            return "Promo code already used!";
        // The minimum is compared with the taxed subtotal, before service fee and delivery.
        if (subTotal < promo.MinBasketValue)
            return $"Minimum basket value for this promo code is {promo.MinBasketValue}!";
        if (promo.ForUsers != PromoForUsers.Both)
        {
            // New and existing customers are told apart by whether the customer has any order with
            // a paid transaction; unpaid orders don't count.
            bool hasOrdered = await _orderRepository.GetHasAnyAsync(o => o.CustomerId == customerId && o.PaymentTransaction.IsPaid, cancellationToken);
            if (promo.ForUsers == PromoForUsers.New && hasOrdered)
                return "Promo code is for new customers only!";
            if (promo.ForUsers == PromoForUsers.Existing && !hasOrdered)
                return "Promo code is for existing customers only!";
        }
        return null;
    }

    // A promo code the customer types: it exists, is active, has claims left and was not used by this customer
    private async Task<(AppPromotion_StatusViewModel? Promo, string Message)> CheckPromoCodeAsync(Guid userId, string promoCode, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(promoCode))
            return (null, "Promo code is required!");
        var promo = await _customerRepository.GetPromoAsync(promoCode.Trim(), cancellationToken);
        if (promo is null)
            return (null, "Invalid promo code!");
        if (promo.Status != GlobalEnums.OfferStatus.Active)
            return (null, "Promo code is not active!");
        // A quantity of 0 or less puts no limit on claims.
        if (promo.PromoQuantity > 0 && promo.ClaimsCount >= promo.PromoQuantity)
            return (null, "Promo code limit reached!");
        if (await _customerRepository.GetPromoAppliedAsync(userId, promo.Id, cancellationToken))
            return (null, "Promo code already used!");
        // Success returns the promo with an empty message.
        return (promo, "");
    }

    // The invoice number after the last one ("SOLVONO-ORDER-INV-009" -> "SOLVONO-ORDER-INV-010")
    private static string NextInvoiceId(string lastInvoiceId)
    {
        // The lazy prefix and the digits anchored at the end split off the trailing number, which
        // is incremented and padded to its old width: 'X-0099' gives 'X-0100', while 'X-999' grows
        // to 'X-1000'.
        var match = Regex.Match(lastInvoiceId ?? "", @"^(.*?)(\d+)$");
        // Text without a trailing number gets '001' appended, so 'ABC' gives 'ABC001'; null gives
        // '001'.
        if (!match.Success)
            return (lastInvoiceId ?? "") + "001";
        string number = (long.Parse(match.Groups[2].Value) + 1).ToString().PadLeft(match.Groups[2].Value.Length, '0');
        return match.Groups[1].Value + number;
    }

    #endregion

    #region Change orders

    /// <summary>
    /// Only a pending order can be cancelled. What happens to the payment depends on the
    /// transaction: a paid one is refunded through Stripe with its refund fields set to the full
    /// amount, an unpaid one has its intent cancelled, and with no transaction or no intent id only
    /// the order changes.
    /// </summary>
    public async Task<ResponseDto<string>> CancelOrderAsync(CancelOrderDto cancelOrderDto, CancellationToken cancellationToken = default)
    {
        try
        {
            var customerId = await CurrentCustomerIdAsync(cancellationToken);
            if (customerId is null)
                return Answer<string>(StatusCodes.Status401Unauthorized, "Invalid user ID format!");

            var order = await _customerRepository.GetOrderAsync(cancelOrderDto.OrderId, cancellationToken);
            if (order is null || order.CustomerId != customerId)
                return Answer<string>(StatusCodes.Status404NotFound, "Order not found!");

            if (order.Status == GlobalEnums.OrderStatus.Cancelled)
                return Answer<string>(StatusCodes.Status400BadRequest, "Order is already cancelled!");
            if (order.Status != GlobalEnums.OrderStatus.Pending)
                return Answer<string>(StatusCodes.Status400BadRequest, "Order can't be cancelled once the kitchen has accepted it!");

            // A paid order is refunded in full; an unpaid one has its payment stopped
            var transaction = await _customerRepository.GetOrdersPaymentTransactionAsync(order.Id, cancellationToken);
            string message = "Order cancelled successfully";
            if (transaction is not null && !string.IsNullOrEmpty(transaction.PaymentIntentId))
            {
                if (transaction.IsPaid)
                {
                    await _stripeService.RefundPaymentIntentAsync(transaction.PaymentIntentId, 0, cancellationToken);
                    // The refund fields are set on the loaded transaction and saved together with
                    // the order below.
                    transaction.IsRefunded = true;
                    transaction.RefundAmount = transaction.Amount;
                    transaction.RefundDate = DateTime.UtcNow;
                    transaction.UpdatedAt = DateTime.UtcNow;
                    message = "Order cancelled successfully, payment refunded";
                }
                else
                {
                    await _stripeService.CancelUnpaidTransaction(transaction.PaymentIntentId, cancellationToken);
                }
            }

            order.Status = GlobalEnums.OrderStatus.Cancelled;
            order.CancelReason = cancelOrderDto.CancelReason;
            order.UpdatedAt = DateTime.UtcNow;
            // The kitchen is told only when the order was paid: a stored notification, saved with
            // the order, and a push sent after the save.
            if (transaction?.IsPaid == true)
            {
                await _customerRepository.AddKitchenNotificationAsync(new AppKitchenNotification
                {
                    KitchenId = order.KitchenId,
                    OrderId = order.Id,
                    Title = "Order cancelled",
                    Details = $"Order {order.InvoiceNo} was cancelled by the customer.",
                    Type = "Order",
                    CreatedAt = DateTime.UtcNow,
                    ModifiedAt = DateTime.UtcNow
                }, cancellationToken);
            }
            await _unitOfWork.SaveChangesAsync(cancellationToken);
            if (transaction?.IsPaid == true)
                await NotifyAsync(await _customerRepository.GetKitchenDetailsByOrderIdAsync(order.Id, cancellationToken), "Order cancelled", $"Order {order.InvoiceNo} was cancelled by the customer.", cancellationToken);

            return Answer<string>(StatusCodes.Status200OK, message);
        }
        catch (Exception ex)
        {
            return Failed<string>(ex, "CancelOrderAsync");
        }
    }

    /// <summary>
    /// Deletes an unpaid order together with its transaction and the customer's claim of its
    /// promotion, so the promo code can be used again. A paid transaction blocks deletion; an order
    /// with no transaction is still deleted.
    /// </summary>
    public async Task<ResponseDto<string>> DeleteUnpaidOrderAsync(Guid OrderId, CancellationToken cancellationToken = default)
    {
        try
        {
            var customerId = await CurrentCustomerIdAsync(cancellationToken);
            if (customerId is null)
                return Answer<string>(StatusCodes.Status401Unauthorized, "Invalid user ID format!");

            var order = await _customerRepository.GetOrderAsync(OrderId, cancellationToken);
            if (order is null || order.CustomerId != customerId)
                return Answer<string>(StatusCodes.Status404NotFound, "Order not found!");

            var transaction = await _customerRepository.GetOrdersPaymentTransactionAsync(OrderId, cancellationToken);
            if (transaction is not null && transaction.IsPaid)
                return Answer<string>(StatusCodes.Status400BadRequest, "Paid orders can't be deleted!");

            // This Stripe call is made before, and outside, the database transaction below.
            if (transaction is not null && !string.IsNullOrEmpty(transaction.PaymentIntentId))
                await _stripeService.CancelUnpaidTransaction(transaction.PaymentIntentId, cancellationToken);

            await _unitOfWork.BeginTransactionAsync(cancellationToken);
            // Dependent rows are removed before the order row itself, and all the deletes commit
            // together.
            await _customerRepository.DeleteUnpaidOrderAsync(OrderId, cancellationToken);
            if (transaction is not null)
                _customerRepository.DeletePaymentTransaction(transaction);
            if (order.PromotionId is not null)
                await _claimedPromotionRepository.DeleteRangeAsync(c => c.CustomerId == customerId && c.PromotionId == order.PromotionId, cancellationToken);
            await _orderRepository.DeleteAsync(OrderId, cancellationToken);
            await _unitOfWork.SaveChangesAsync(cancellationToken);
            await _unitOfWork.CommitAsync(cancellationToken);
            return Answer<string>(StatusCodes.Status200OK, "Order deleted successfully");
        }
        catch (Exception ex)
        {
            await _unitOfWork.RollbackAsync(cancellationToken);
            return Failed<string>(ex, "DeleteUnpaidOrderAsync");
        }
    }

    public async Task<ResponseDto<string>> OrderTimeRequestAcceptAsync(Guid OrderTimeRequestId, CancellationToken cancellationToken = default)
    {
        try
        {
            var customerId = await CurrentCustomerIdAsync(cancellationToken);
            if (customerId is null)
                return Answer<string>(StatusCodes.Status401Unauthorized, "Invalid user ID format!");

            var timeRequest = await _customerRepository.OrderTimeRequestAcceptAsync(OrderTimeRequestId, cancellationToken);
            // The request is resolved to its order so ownership can be checked; a missing request,
            // a missing order and another customer's order all give the same 404.
            var order = timeRequest is null ? null : await _customerRepository.GetOrderAsync(timeRequest.OrderId, cancellationToken);
            if (timeRequest is null || order is null || order.CustomerId != customerId)
                return Answer<string>(StatusCodes.Status404NotFound, "Time request not found!");

            // Only a pending request can be accepted, and only until CreatedAt plus ExpiryTime has
            // passed.
            if (timeRequest.Status != GlobalEnums.Status.Pending)
                return Answer<string>(StatusCodes.Status400BadRequest, "Time request is already answered!");
            if (timeRequest.CreatedAt + timeRequest.ExpiryTime < DateTime.UtcNow)
                return Answer<string>(StatusCodes.Status400BadRequest, "Time request has expired!");

            // Accepting marks the request Active and touches the order's UpdatedAt. Both are saved
            // before the kitchen is looked up, so a kitchen that isn't found only skips the push.
            timeRequest.Status = GlobalEnums.Status.Active;
            order.UpdatedAt = DateTime.UtcNow;
            await _unitOfWork.SaveChangesAsync(cancellationToken);

            var kitchen = await _customerRepository.GetOrderKitchenDetails(order.KitchenId, cancellationToken);
            if (kitchen is not null)
                await NotifyAsync(new DataObject.DTOs.Notifcation.ReviewNotificationViewModel { Id = order.Id, Send_Push = kitchen.Send_Push, DeviceToken = kitchen.DeviceToken },
                    "Time request accepted", $"The customer accepted the new time for order {order.InvoiceNo}.", cancellationToken);
            return Answer<string>(StatusCodes.Status200OK, "Time request accepted");
        }
        catch (Exception ex)
        {
            return Failed<string>(ex, "OrderTimeRequestAcceptAsync");
        }
    }

    #endregion
}
