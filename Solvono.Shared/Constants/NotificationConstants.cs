namespace Solvono.Shared.Constants
{
    // Titles and types of the push notifications the services send
    public static class NotificationConstants
    {
        public static class Payload
        {
            public const string TYPE = "type";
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

            public static class DeliveryRequest
            {
                public const string Type = "DeliveryRequest";
            }
        }
    }
}
