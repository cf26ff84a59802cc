namespace Solvono.Shared.Constants
{
    public static class NotificationConstants
    {
        public static class OrderFirebaseNotification
        {
            public static class NewOrder
            {
                public const string Title = "New Order";
                public const string Type = "Order";
            }
        }
    }
}
