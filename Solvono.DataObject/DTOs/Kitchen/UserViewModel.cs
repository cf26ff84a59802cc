/*
 * Describes one user account for display: contact details, language, creation time and id.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class UserViewModel
    {
        public string Address { get; set; }
        public DateTime CreatedAt { get; set; }
        public string Email { get; set; }
        public Guid Id { get; set; }
        public string Image { get; set; }
        public string Language { get; set; }
        public string Name { get; set; }
        public string PhoneNumber { get; set; }
        public string SolvonoNumber { get; set; }
        /// <summary>
        /// Plain text here, while UpdateKitchenStatusDto uses the UserStatus enum, so moving
        /// between them needs a conversion.
        /// </summary>
        public string Status { get; set; }
    }
}
