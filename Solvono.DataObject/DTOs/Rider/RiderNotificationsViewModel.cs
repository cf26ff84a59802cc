/*
 * One notification entry for a rider, tied to an order through OrderId.
 */
namespace Solvono.DataObject.DTOs.Rider
{
    public class RiderNotificationsViewModel
    {
        public string Body { get; set; }
        public DateTime CreatedAt { get; set; }
        public string Details { get; set; }
        public Guid Id { get; set; }
        public Guid OrderId { get; set; }
        /// <summary>
        /// Not nullable, so an unset ReadAt reads as DateTime.MinValue, not null.
        /// </summary>
        public DateTime ReadAt { get; set; }
        public string Title { get; set; }
        public string Type { get; set; }
    }
}
