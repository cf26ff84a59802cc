/*
 * Kitchen as shown to a customer, combining profile text, delivery settings, availability, ratings
 * and nested lists of categories, images, promotions and timings. The lists are reference types
 * with no initializer, so they are null unless set, and a consumer must handle a kitchen sent
 * without them.
 */
using Solvono.DataObject.DTOs.Category;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.Shared.Enums;

namespace Solvono.DataObject.DTOs.Customer
{
    public class CustomerKitchenViewModel
    {
        public string Biography { get; set; }
        public List<CategoriesViewModel> Categories { get; set; }
        /// <summary>
        /// Delivery charge and delivery distance are whole numbers, unlike the decimal Distance and
        /// ETA below.
        /// </summary>
        public int DeliveryCharges { get; set; }
        public int DeliveryDistance { get; set; }
        public GlobalEnums.DeliveryType DeliveryType { get; set; }
        public bool DineIn { get; set; }
        public decimal Distance { get; set; }
        public Guid Id { get; set; }
        public string Image { get; set; }
        public List<KitchenImagesViewModel> Images { get; set; }
        public bool IsAvailable { get; set; }
        public string LongitudeLatitude { get; set; }
        public string Name { get; set; }
        public List<KitchenPromotionsViewModel> Promotions { get; set; }
        public int RatedByUsers { get; set; }
        public double Rating { get; set; }
        public List<KitchenTimingsViewModel> Timings { get; set; }
        public decimal ETA { get; set; }
        /// <summary>
        /// Three commission values carried alongside the kitchen as decimals.
        /// </summary>
        public decimal KitchenCommission { get; set; }
        public decimal ServiceFeeCommission { get; set; }
        public decimal RiderCommission { get; set; }
    }
}
