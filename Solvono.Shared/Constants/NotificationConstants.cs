/*
 * NotifierDto carries one title, type and detail text. The AdminFirebaseNotification methods build
 * a new one on each call and insert the given name into its detail text. OrderFirebaseNotification
 * groups plain string constants by order event, and Payload.TYPE names the key under which a type
 * string is placed.
 */
namespace Solvono.Shared.Constants
{
    public class NotifierDto
    {
        public string Title { get; set; }
        public string Type { get; set; }
        public string Details { get; set; }
    }

    // Titles and types of the pushes and admin notifications the program sends
    public static class NotificationConstants
    {
        public static class Payload
        {
            /// <summary>
            /// TYPE is the payload key, "type", that the Type strings below are paired with.
            /// </summary>
            public const string TYPE = "type";
        }

        public static class AdminFirebaseNotification
        {
            /// <summary>
            /// For example, CustomerRegistrationRequest("Test") gives the Details "Test registered
            /// as a customer."; a null name is interpolated as an empty string.
            /// </summary>
            public static NotifierDto CustomerRegistrationRequest(string name) => new() { Title = "New customer", Type = "CustomerRegistration", Details = $"{name} registered as a customer." };
            public static NotifierDto RiderRegistrationRequest(string name) => new() { Title = "New rider request", Type = "RiderRegistration", Details = $"{name} asked to join as a rider." };
            public static NotifierDto KitchenRegistration(string name) => new() { Title = "New kitchen request", Type = "KitchenRegistration", Details = $"{name} asked to join as a kitchen." };
        }

        public static class OrderFirebaseNotification
        {
            public static class NewOrder
            {
                public const string Title = "New order";
                public const string Type = "NewOrder";
            }

            public static class OrderAccepted
            {
                public const string Title = "Order accepted";
                public const string Type = "OrderAccepted";
            }

            public static class OrderStatusUpdate
            {
                public const string Title = "Order status updated";
                public const string Type = "OrderStatusUpdate";
            }

            /// <summary>
            /// DeliveryRequest and OrderTimeRequest define only a Type, and KitchenVerified only a
            /// Title, so no constant exists for their missing part.
            /// </summary>
            public static class DeliveryRequest
            {
                public const string Type = "DeliveryRequest";
            }

            public static class OrderTimeRequest
            {
                public const string Type = "OrderTimeRequest";
            }

            public static class KitchenVerified
            {
                public const string Title = "Kitchen verified";
            }
        }
    }
}
