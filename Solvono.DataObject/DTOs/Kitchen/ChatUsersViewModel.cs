/*
 * Flat row for one chat entry. It mixes chat fields, the last message with its media and source,
 * message counts, and name and image fields for a user, a kitchen and a rider, so one shape can
 * describe chats with different kinds of participants.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class ChatUsersViewModel
    {
        public Guid ChatId { get; set; }
        public string ChatName { get; set; }
        public DateTime CreatedAt { get; set; }
        public string FirstName { get; set; }
        public Guid Id { get; set; }
        public string Image { get; set; }
        public Guid KitchenId { get; set; }
        public string KitchenName { get; set; }
        public string KitchenRestaurantName { get; set; }
        public string LastMessage { get; set; }
        public string LastMessageMedia { get; set; }
        public string LastMessageSource { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// Count as an int; NewMessages below is a separate string field and is not derived from
        /// it.
        /// </summary>
        public int MessageCount { get; set; }
        public string Name { get; set; }
        public string NewMessages { get; set; }
        public string ProfileImage { get; set; }
        public string ProfilePicture { get; set; }
        public Guid RiderId { get; set; }
        public string RiderName { get; set; }
        public string Role { get; set; }
        public Guid UserId { get; set; }
    }
}
