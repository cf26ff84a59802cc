/*
 * Holds fixed seed values: the app's info record, the Guid keys of five roles, the super-admin
 * account, sixteen admin modules with their keys and names, and the column flags turned on for the
 * super admin's kitchen, rider and customer tables. Because each Guid is built from a literal, the
 * same keys come back on every run. RiderColumnSuberAdmin and CustomerColumnSuberAdmin reuse
 * SuperAdmin_Key as their UserId, which ties those column settings to the super-admin user.
 */
using Solvono.Shared.Enums;

namespace Solvono.Shared.Constants
{
    public static class SolvonoInitialData
    {
        public static class SolvonoApp
        {
            /// <summary>
            /// Guid cannot be a C# const, so this Id and every other Guid key in this file is
            /// static readonly instead.
            /// </summary>
            public static readonly Guid Id = new("c2934441-6206-4d87-bb60-b6551f58f879");
            public const string Name = "Solvono";
            public const string About = "Solvono brings home-made food from local kitchens to your door.";
            public const string TermsConditions = "By using Solvono you agree to order, pay and review in good faith.";
            public const string License = "Solvono";
            /// <summary>
            /// ReturningVisitorsDays and the URL, name, about, terms and licence values match the
            /// fields of SolvonoInfo.
            /// </summary>
            public const int ReturningVisitorsDays = 30;
            public const string PlayStoreURL = "https://play.google.com/store/apps/details?id=com.solvono.app";
            public const string AdminBaseURL = "http://localhost:4200";
            public const string AdminURL = "http://localhost:4200/login";
            /// <summary>
            /// DefaultCommissions is a decimal constant of 10.
            /// </summary>
            public const decimal DefaultCommissions = 10;
            /// <summary>
            /// SignupType is a mutable static property rather than a constant: any code can set it,
            /// and one value is shared across the whole process, including all threads and
            /// requests.
            /// </summary>
            public static int SignupType { get; set; }
        }

        /// <summary>
        /// Five fixed role Ids; User.RoleId holds a role's Guid, so it can be compared with these
        /// keys.
        /// </summary>
        public static class SolvonoRoles
        {
            public static readonly Guid SuperAdmin_Role_Key = new("5f941073-30e7-4f73-a02f-e10971ba68c9");
            public static readonly Guid SubAdmin_Role_Key = new("f3a9ecbe-6732-4e7b-8c6a-251bc3c33bc6");
            public static readonly Guid Kitchen_Role_Key = new("6d66cf74-105c-4104-8824-48fe2cb9139a");
            public static readonly Guid Rider_Role_Key = new("36eb56bf-4dd1-4376-9577-1bd412cb1366");
            public static readonly Guid Customer_Role_Key = new("4d3b67f0-8afd-47c9-9c13-10600b2b134c");
        }

        /// <summary>
        /// Values for the initial super-admin User; the Status uses GlobalEnums.UserStatus.Active,
        /// the same enum type as User.Status.
        /// </summary>
        public static class SolvonoSuperAdmin
        {
            public static readonly Guid SuperAdmin_Key = new("b0618163-be60-4e4f-a3c4-a6c71332bf2b");
            public const string SuperAdmin_Name = "Super Admin";
            public const string SuperAdmin_Email = "superadmin@solvono.com";
            public const string SuperAdmin_Password = "Admin@12345";
            public const string SuperAdmin_SolvonoNumber = "SOL-00001";
            public const string SuperAdmin_TimeZone = "UTC";
            public const GlobalEnums.UserStatus SuperAdmin_Status = GlobalEnums.UserStatus.Active;
        }

        /// <summary>
        /// Each module pairs a Guid key with a display name, sixteen pairs in all.
        /// </summary>
        public static class SolvonoModules
        {
            public static readonly Guid Module_Dashboard_Key = new("c7a2be78-815e-4ba4-b3be-58e8f6356aa1");
            public const string Module_Dashboard_Name = "Dashboard";
            public static readonly Guid Module_Kitchens_Key = new("9227ec3f-07be-4f10-b118-a15b7c12ad62");
            public const string Module_Kitchens_Name = "Kitchens";
            public static readonly Guid Module_Riders_Key = new("6ea0d177-784d-4395-a156-f5b377bab6fd");
            public const string Module_Riders_Name = "Riders";
            public static readonly Guid Module_Customers_Key = new("c2cb7673-7e78-4c93-8994-b01ad038a031");
            public const string Module_Customers_Name = "Customers";
            public static readonly Guid Module_Banners_Key = new("743df0c7-ffef-4c56-af6c-2ae2b1eb01de");
            public const string Module_Banners_Name = "Banners";
            public static readonly Guid Module_Promotions_Key = new("8948d484-d866-4ae8-a9e9-70182bf81b14");
            public const string Module_Promotions_Name = "Promotions";
            public static readonly Guid Module_Billings_Key = new("f785e88a-dd01-4e3f-a761-e6219422117b");
            public const string Module_Billings_Name = "Billings";
            public static readonly Guid Module_Reports_Key = new("ef38aa4e-c597-49c1-b121-10152b6b02d6");
            public const string Module_Reports_Name = "Reports";
            public static readonly Guid Module_HelpGuide_Key = new("a3d22288-3fa9-4ec4-af5e-826a3f188f72");
            public const string Module_HelpGuide_Name = "Help Guide";
            public static readonly Guid Module_TeamRoles_Key = new("03e63148-dad5-4a6a-85b8-9b3a0ce2c9f6");
            public const string Module_TeamRoles_Name = "Team Roles";
            public static readonly Guid Module_TeamUsers_Key = new("aa6658f7-ee13-4fb4-893f-62cfaab8c5ac");
            public const string Module_TeamUsers_Name = "Team Users";
            /// <summary>
            /// The key and name differ in wording here (Module_Geofencing_Key with
            /// Module_Geofences_Name), and likewise for Module_Tax_Key with Module_Taxes_Name, so a
            /// search by one spelling misses the other.
            /// </summary>
            public static readonly Guid Module_Geofencing_Key = new("53004d35-6005-4514-99a4-50a5373be228");
            public const string Module_Geofences_Name = "Geofences";
            public static readonly Guid Module_Tax_Key = new("9c0d3489-5472-4f4c-95c0-471ce8b23610");
            public const string Module_Taxes_Name = "Taxes";
            public static readonly Guid Module_GeofenceSetting_Key = new("5e29570b-7d93-47a4-9397-f23ac4447398");
            public const string Module_GeofenceSetting_Name = "Geofence Setting";
            public static readonly Guid Module_Permission_Key = new("30203bc6-c7c2-4049-b058-6dc21421c712");
            public const string Module_Permission_Name = "Permission";
            public static readonly Guid Module_Refund_Key = new("7b5c7800-830c-4eee-93a8-a9b0003cd3fe");
            public const string Module_Refund_Name = "Refund";
        }

        /// <summary>
        /// Unlike the rider and customer classes, this one has no Id or UserId; all seven flags are
        /// true, and KitchenId here is a bool flag, not a key.
        /// </summary>
        public static class KitchenColumnSuberAdmin
        {
            public const bool KitchenId = true;
            public const bool Name = true;
            public const bool ownerName = true;
            public const bool formattedCreatedAt = true;
            public const bool TotalOrders = true;
            public const bool Revenue = true;
            public const bool Commission = true;
        }

        /// <summary>
        /// Values for the super admin's RiderColumn row: every flag listed is true, while
        /// RiderColumn's PhoneNumber flag gets no value from this class.
        /// </summary>
        public static class RiderColumnSuberAdmin
        {
            public static readonly Guid Id = new("5dd26a73-350f-43a3-ad7f-c544b491b6b1");
            public const bool Name = true;
            public const bool SolvonoNumber = true;
            public const bool formattedCreatedAt = true;
            public static readonly Guid UserId = SolvonoSuperAdmin.SuperAdmin_Key;
            public const bool Email = true;
            public const bool Revenue = true;
            public const bool Orders = true;
        }

        /// <summary>
        /// Values for the super admin's customer column settings: all six flags are true, and
        /// UserId is the super admin's key.
        /// </summary>
        public static class CustomerColumnSuberAdmin
        {
            public static readonly Guid Id = new("8226bb4c-87a8-4651-aca8-f289a4f564d5");
            public const bool Name = true;
            public const bool SolvonoNumber = true;
            public const bool formattedJoiningDate = true;
            public static readonly Guid UserId = SolvonoSuperAdmin.SuperAdmin_Key;
            public const bool Email = true;
            public const bool PhoneNumber = true;
            public const bool OtpVerified = true;
        }
    }
}
