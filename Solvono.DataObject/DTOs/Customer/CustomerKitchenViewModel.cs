namespace Solvono.DataObject.DTOs.Customer
{
    public class CustomerKitchenViewModel
    {
        public string Biography { get; set; }
        public string Categories { get; set; }
        public int DeliveryCharges { get; set; }
        public int DeliveryDistance { get; set; }
        public string DeliveryType { get; set; }
        public string DineIn { get; set; }
        public string Distance { get; set; }
        public Guid Id { get; set; }
        public string Image { get; set; }
        public string Images { get; set; }
        public bool IsAvailable { get; set; }
        public string LongitudeLatitude { get; set; }
        public string Name { get; set; }
        public string Promotions { get; set; }
        public int RatedByUsers { get; set; }
        public int Rating { get; set; }
        public string Timings { get; set; }
    }
}
