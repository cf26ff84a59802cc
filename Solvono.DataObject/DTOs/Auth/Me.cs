/*
 * Holds profile data in which City, Country and State are integers, while Currency, Status and
 * Timezone are strings. Permissions carries a list of ModulePermissionDto entries alongside the
 * IsSuperAdmin flag.
 */
using Solvono.DataObject.DTOs.SuperAdmin.SubAdmin;

namespace Solvono.DataObject.DTOs.Auth
{
    public class Me
    {
        public int City { get; set; }
        public int Country { get; set; }
        public string Currency { get; set; }
        public string Email { get; set; }
        public Guid Id { get; set; }
        public string Image { get; set; }
        public bool IsSuperAdmin { get; set; }
        public string Name { get; set; }
        public List<ModulePermissionDto> Permissions { get; set; }
        public string Phone { get; set; }
        public string RoleName { get; set; }
        public int State { get; set; }
        public string Status { get; set; }
        public string Timezone { get; set; }
    }
}
