namespace Solvono.Shared.Constants
{
    public static class NotificationConstants
    {
        public static class Payload
        {
            public const string TYPE = "type";
        }

        public static class AdminFirebaseNotification
        {
            public const string CustomerRegistrationRequest = "Customer Registration Request";
            public const string KitchenRegistration = "Kitchen Registration";
            public const string RiderRegistrationRequest = "Rider Registration Request";
        }

        public static class OrderFirebaseNotification
        {
            public static class NewOrder
            {
                public const string Title = "New Order";
                public const string Type = "NewOrder";
            }

            public static class OrderAccepted
            {
                public const string Title = "Order Accepted";
                public const string Type = "OrderAccepted";
            }

            public static class OrderStatusUpdate
            {
                public const string Title = "Order Status Update";
                public const string Type = "OrderStatusUpdate";
            }

            public static class OrderTimeRequest
            {
                public const string Type = "OrderTimeRequest";
            }

            public static class DeliveryRequest
            {
                public const string Type = "DeliveryRequest";
            }

            public static class KitchenVerified
            {
                public const string Title = "Kitchen Verified";
            }
        }
    }
}
