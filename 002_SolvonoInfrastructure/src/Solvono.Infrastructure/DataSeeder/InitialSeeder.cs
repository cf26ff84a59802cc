/*
 * Fills an ApplicationDbContext with the baseline rows the application expects: app info, default
 * commissions, roles, a super-admin user and its wallet, permission modules, and one
 * column-settings row each for kitchens, riders and customers. Seeder first makes sure the
 * database exists, then runs a fixed sequence of guarded blocks, each of which inserts only when
 * its table is empty (or, for the wallet and the later modules, when a specific key is absent) and
 * saves at once. Saving per block puts earlier rows in the database before later blocks refer to
 * their keys, and the guards let the method be called repeatedly without inserting the same rows
 * twice. Every value comes from SolvonoInitialData constants or literals here, apart from the UTC
 * timestamps.
 */
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Data;
using Solvono.Shared.Constants;
using Solvono.Shared.Enums;
using Microsoft.EntityFrameworkCore;

namespace Solvono.Infrastructure.DataSeeder
{
    /// <summary>
    /// Stateless holder for the seeding routine; it keeps no fields, so all state lives in the
    /// context passed in.
    /// </summary>
    public static class InitialSeeder
    {
        /// <summary>
        /// Runs synchronously against the given context, issuing one SaveChanges per block that
        /// actually adds rows, so a run where every table is already populated writes nothing. The
        /// guards test only whether a table is empty, not whether its contents match, so a table
        /// holding any rows is left exactly as it is, even if its rows differ from the defaults
        /// below. The modules table is the exception, since it gets a second pass that adds
        /// specific keys when they are missing. If a SaveChanges throws, the blocks before it stay
        /// committed and the later ones do not run.
        /// </summary>
        public static void Seeder(ApplicationDbContext context)
        {
            // EnsureCreated builds the database and schema from the current model only when the
            // database does not exist yet; against an existing database it changes nothing, so
            // later model changes are not applied here.
            context.Database.EnsureCreated();

            // SolvonoApp Info Seeder
            if (!context.SolvonoInfos.Any())
            {
                // Inserted with a fixed Id from the constants, so the app-info row has a known
                // key. CreatedAt and UpdatedAt each read DateTime.UtcNow separately, so the two
                // can differ by a few ticks.
                context.SolvonoInfos.Add(new SolvonoInfo
                {
                    Id = SolvonoInitialData.SolvonoApp.Id,
                    Name = SolvonoInitialData.SolvonoApp.Name,
                    About = SolvonoInitialData.SolvonoApp.About,
                    TermsConditions = SolvonoInitialData.SolvonoApp.TermsConditions,
                    License = SolvonoInitialData.SolvonoApp.License,
                    ReturningVisitorsDays = SolvonoInitialData.SolvonoApp.ReturningVisitorsDays,
                    PlayStoreURL = SolvonoInitialData.SolvonoApp.PlayStoreURL,
                    AdminBaseURL = SolvonoInitialData.SolvonoApp.AdminBaseURL,
                    AdminURL = SolvonoInitialData.SolvonoApp.AdminURL,
                    CreatedAt = DateTime.UtcNow,
                    UpdatedAt = DateTime.UtcNow
                });
                context.SaveChanges();
            }

            // Default Commissions and service fee
            if (!context.DefaultCommissions.Any())
            {
                // All three commission fields receive the same single constant, so kitchen, rider
                // and service-fee commissions start equal until edited elsewhere.
                context.DefaultCommissions.Add(new DefaultCommissions
                {
                    Id = Guid.Empty,
                    KitchenCommission = SolvonoInitialData.SolvonoApp.DefaultCommissions,
                    RiderCommission = SolvonoInitialData.SolvonoApp.DefaultCommissions,
                    ServiceFeeCommission = SolvonoInitialData.SolvonoApp.DefaultCommissions,
                    CreatedAt = DateTime.UtcNow,
                    UpdatedAt = DateTime.UtcNow
                });
                context.SaveChanges();
            }

            // Roles Seeder
            if (!context.Roles.Any())
            {
                // The five roles get fixed keys from the constants but literal display names
                // written here. CreatedBy is null because no user exists yet when roles are first
                // seeded. This block runs before the user block because the super-admin's RoleId
                // below points at SuperAdmin_Role_Key.
                context.Roles.AddRange(
                    new Role { Id = SolvonoInitialData.SolvonoRoles.SuperAdmin_Role_Key, Name = "SuperAdmin", CreatedBy = null },
                    new Role { Id = SolvonoInitialData.SolvonoRoles.SubAdmin_Role_Key, Name = "Sub-Admin", CreatedBy = null },
                    new Role { Id = SolvonoInitialData.SolvonoRoles.Kitchen_Role_Key, Name = "Kitchen", CreatedBy = null },
                    new Role { Id = SolvonoInitialData.SolvonoRoles.Rider_Role_Key, Name = "Rider", CreatedBy = null },
                    new Role { Id = SolvonoInitialData.SolvonoRoles.Customer_Role_Key, Name = "Customers", CreatedBy = null }
                );
                context.SaveChanges();
            }

            // SuperAdminSeeder
            if (!context.Users.Any())
            {
                // Runs only when the Users table has no rows at all, so the super-admin is created
                // just on a fresh database. Both OTP flags are set true, and RegistrationPlatform
                // is API. Password is assigned straight from the constant; no transformation is
                // applied in this method.
                context.Users.Add(new User
                {
                    Id = SolvonoInitialData.SolvonoSuperAdmin.SuperAdmin_Key,
                    Name = SolvonoInitialData.SolvonoSuperAdmin.SuperAdmin_Name,
                    Email = SolvonoInitialData.SolvonoSuperAdmin.SuperAdmin_Email,
                    Password = SolvonoInitialData.SolvonoSuperAdmin.SuperAdmin_Password,
                    SolvonoNumber = SolvonoInitialData.SolvonoSuperAdmin.SuperAdmin_SolvonoNumber,
                    TimeZone = SolvonoInitialData.SolvonoSuperAdmin.SuperAdmin_TimeZone,
                    RoleId = SolvonoInitialData.SolvonoRoles.SuperAdmin_Role_Key,
                    RegistrationPlatform = GlobalEnums.RegistrationPlatform.API,
                    Status = SolvonoInitialData.SolvonoSuperAdmin.SuperAdmin_Status,
                    Is_EmailOtpVerified = true,
                    Is_SmsOtpVerified = true,
                    CreatedAt = DateTime.UtcNow,
                    UpdatedAt = DateTime.UtcNow
                });
                context.SaveChanges();
            }

            // **Ensure SuperAdmin Has a Wallet**
            if (!context.Wallets.Any(w => w.UserId == SolvonoInitialData.SolvonoSuperAdmin.SuperAdmin_Key))
            {
                // Unlike the earlier blocks, this check looks for a wallet belonging to
                // SuperAdmin_Key rather than testing whether the table is empty, so a database
                // that already had users and wallets still gets one for the super-admin. Only
                // UserId is set; every other wallet property keeps its default value.
                context.Wallets.Add(new Wallet
                {
                    UserId = SolvonoInitialData.SolvonoSuperAdmin.SuperAdmin_Key,
                });
                context.SaveChanges();
            }

            // Modules Seeder
            if (!context.Modules.Any())
            {
                // First-time module list of thirteen entries, each with a fixed key and a set of
                // Can_* permission flags. Every module is viewable; the other flags vary by
                // module. This list is inserted only when the Modules table is completely empty.
                context.Modules.AddRange(
                new Module
                {
                    Id = SolvonoInitialData.SolvonoModules.Module_Dashboard_Key,
                    Name = SolvonoInitialData.SolvonoModules.Module_Dashboard_Name,
                    Can_View = true,
                    Can_Block_UnBlock = false,
                    Can_Delete = false,
                    Can_Active_InActive = false,
                    Can_Create_Update = false,
                    Can_Accept_Reject = false,
                    Can_Verify_UnVerify = false
                },
                new Module
                {
                    Id = SolvonoInitialData.SolvonoModules.Module_Kitchens_Key,
                    Name = SolvonoInitialData.SolvonoModules.Module_Kitchens_Name,
                    Can_View = true,
                    Can_Block_UnBlock = true,
                    Can_Delete = false,
                    Can_Active_InActive = true,
                    Can_Create_Update = false,
                    Can_Accept_Reject = true,
                    Can_Verify_UnVerify = true
                },
                new Module
                {
                    Id = SolvonoInitialData.SolvonoModules.Module_Riders_Key,
                    Name = SolvonoInitialData.SolvonoModules.Module_Riders_Name,
                    Can_View = true,
                    Can_Block_UnBlock = true,
                    Can_Delete = false,
                    Can_Active_InActive = true,
                    Can_Create_Update = false,
                    Can_Accept_Reject = true,
                    Can_Verify_UnVerify = true
                },
                new Module
                {
                    Id = SolvonoInitialData.SolvonoModules.Module_Customers_Key,
                    Name = SolvonoInitialData.SolvonoModules.Module_Customers_Name,
                    Can_View = true,
                    Can_Block_UnBlock = true,
                    Can_Delete = false,
                    Can_Active_InActive = true,
                    Can_Create_Update = false,
                    Can_Accept_Reject = false,
                    Can_Verify_UnVerify = false
                },
                new Module
                {
                    Id = SolvonoInitialData.SolvonoModules.Module_Banners_Key,
                    Name = SolvonoInitialData.SolvonoModules.Module_Banners_Name,
                    Can_View = true,
                    Can_Block_UnBlock = false,
                    Can_Delete = true,
                    Can_Active_InActive = false,
                    Can_Create_Update = true,
                    Can_Accept_Reject = false,
                    Can_Verify_UnVerify = false
                },
                new Module
                {
                    Id = SolvonoInitialData.SolvonoModules.Module_Promotions_Key,
                    Name = SolvonoInitialData.SolvonoModules.Module_Promotions_Name,
                    Can_View = true,
                    Can_Block_UnBlock = false,
                    Can_Delete = true,
                    Can_Active_InActive = false,
                    Can_Create_Update = true,
                    Can_Accept_Reject = false,
                    Can_Verify_UnVerify = false
                },
                new Module
                {
                    Id = SolvonoInitialData.SolvonoModules.Module_Billings_Key,
                    Name = SolvonoInitialData.SolvonoModules.Module_Billings_Name,
                    Can_View = true,
                    Can_Block_UnBlock = false,
                    Can_Delete = true,
                    Can_Active_InActive = false,
                    Can_Create_Update = true,
                    Can_Accept_Reject = false,
                    Can_Verify_UnVerify = false
                },
                new Module
                {
                    Id = SolvonoInitialData.SolvonoModules.Module_Reports_Key,
                    Name = SolvonoInitialData.SolvonoModules.Module_Reports_Name,
                    Can_View = true,
                    Can_Block_UnBlock = false,
                    Can_Delete = false,
                    Can_Active_InActive = false,
                    Can_Create_Update = false,
                    Can_Accept_Reject = false,
                    Can_Verify_UnVerify = false
                },
                new Module
                {
                    Id = SolvonoInitialData.SolvonoModules.Module_HelpGuide_Key,
                    Name = SolvonoInitialData.SolvonoModules.Module_HelpGuide_Name,
                    Can_View = true,
                    Can_Block_UnBlock = false,
                    Can_Delete = true,
                    Can_Active_InActive = false,
                    Can_Create_Update = true,
                    Can_Accept_Reject = false,
                    Can_Verify_UnVerify = false
                },
                new Module
                {
                    Id = SolvonoInitialData.SolvonoModules.Module_TeamRoles_Key,
                    Name = SolvonoInitialData.SolvonoModules.Module_TeamRoles_Name,
                    Can_View = true,
                    Can_Block_UnBlock = false,
                    Can_Delete = true,
                    Can_Active_InActive = true,
                    Can_Create_Update = true,
                    Can_Accept_Reject = false,
                    Can_Verify_UnVerify = false
                },
                new Module
                {
                    Id = SolvonoInitialData.SolvonoModules.Module_TeamUsers_Key,
                    Name = SolvonoInitialData.SolvonoModules.Module_TeamUsers_Name,
                    Can_View = true,
                    Can_Block_UnBlock = false,
                    Can_Delete = true,
                    Can_Active_InActive = true,
                    Can_Create_Update = true,
                    Can_Accept_Reject = false,
                    Can_Verify_UnVerify = false
                },
                new Module
                {
                    Id = SolvonoInitialData.SolvonoModules.Module_Geofencing_Key,
                    Name = SolvonoInitialData.SolvonoModules.Module_Geofences_Name,
                    Can_View = true,
                    Can_Block_UnBlock = false,
                    Can_Delete = true,
                    Can_Active_InActive = true,
                    Can_Create_Update = true,
                    Can_Accept_Reject = false,
                    Can_Verify_UnVerify = false
                },
                new Module
                {
                    Id = SolvonoInitialData.SolvonoModules.Module_Tax_Key,
                    Name = SolvonoInitialData.SolvonoModules.Module_Taxes_Name,
                    Can_View = true,
                    Can_Block_UnBlock = false,
                    Can_Delete = true,
                    Can_Active_InActive = false,
                    Can_Create_Update = true,
                    Can_Accept_Reject = false,
                    Can_Verify_UnVerify = false
                }
            );
                // Saved before the key lookup below, so on a fresh database the lookup already
                // sees these thirteen ids.
                context.SaveChanges();
            }

            // **Get existing module IDs from the database**
            var existingModuleIds = context.Modules.Select(m => m.Id).ToHashSet();

            // **List of modules to check and add if missing**
            var newModules = new List<Module>();

            // Example: on a fresh database, Geofencing was already inserted by the list above, so
            // this check is false and the flags in this block are never used. On a database whose
            // modules came from a list without Geofencing, this block inserts it with
            // Can_Block_UnBlock and Can_Accept_Reject set true and Can_Delete set false. Those
            // flags differ from the first-time list, so the stored permissions depend on which of
            // the two paths created the row.
            if (!existingModuleIds.Contains(SolvonoInitialData.SolvonoModules.Module_Geofencing_Key))
            {
                newModules.Add(new Module
                {
                    Id = SolvonoInitialData.SolvonoModules.Module_Geofencing_Key,
                    Name = SolvonoInitialData.SolvonoModules.Module_Geofences_Name,
                    Can_View = true,
                    Can_Block_UnBlock = true,
                    Can_Delete = false,
                    Can_Active_InActive = true,
                    Can_Create_Update = true,
                    Can_Accept_Reject = true,
                    Can_Verify_UnVerify = false
                });
            }

            // Tax appears in the first-time list with identical flags, so it ends up the same
            // whichever path inserts it.
            if (!existingModuleIds.Contains(SolvonoInitialData.SolvonoModules.Module_Tax_Key))
            {
                newModules.Add(new Module
                {
                    Id = SolvonoInitialData.SolvonoModules.Module_Tax_Key,
                    Name = SolvonoInitialData.SolvonoModules.Module_Taxes_Name,
                    Can_View = true,
                    Can_Block_UnBlock = false,
                    Can_Delete = true,
                    Can_Active_InActive = false,
                    Can_Create_Update = true,
                    Can_Accept_Reject = false,
                    Can_Verify_UnVerify = false
                });
            }

            // Geofence settings, permissions and refunds are not in the first-time list, so they
            // are always added by this pass. On an empty database the first pass inserts 13
            // modules and this pass adds these 3, for 16 in total.
            if (!existingModuleIds.Contains(SolvonoInitialData.SolvonoModules.Module_GeofenceSetting_Key))
            {
                newModules.Add(new Module
                {
                    Id = SolvonoInitialData.SolvonoModules.Module_GeofenceSetting_Key,
                    Name = SolvonoInitialData.SolvonoModules.Module_GeofenceSetting_Name,
                    Can_View = true,
                    Can_Block_UnBlock = false,
                    Can_Delete = true,
                    Can_Active_InActive = true,
                    Can_Create_Update = true,
                    Can_Accept_Reject = false,
                    Can_Verify_UnVerify = false
                });
            }

            if (!existingModuleIds.Contains(SolvonoInitialData.SolvonoModules.Module_Permission_Key))
            {
                newModules.Add(new Module
                {
                    Id = SolvonoInitialData.SolvonoModules.Module_Permission_Key,
                    Name = SolvonoInitialData.SolvonoModules.Module_Permission_Name,
                    Can_View = true,
                    Can_Block_UnBlock = false,
                    Can_Delete = true,
                    Can_Active_InActive = false,
                    Can_Create_Update = true,
                    Can_Accept_Reject = false,
                    Can_Verify_UnVerify = false
                });
            }

            if (!existingModuleIds.Contains(SolvonoInitialData.SolvonoModules.Module_Refund_Key))
            {
                newModules.Add(new Module
                {
                    Id = SolvonoInitialData.SolvonoModules.Module_Refund_Key,
                    Name = SolvonoInitialData.SolvonoModules.Module_Refund_Name,
                    Can_View = true,
                    Can_Block_UnBlock = false,
                    Can_Delete = true,
                    Can_Active_InActive = false,
                    Can_Create_Update = true,
                    Can_Accept_Reject = false,
                    Can_Verify_UnVerify = false
                });
            }

            // **Add only missing modules**
            if (newModules.Any())
            {
                // Runs only when at least one key was missing, so a database that already has all
                // the keys gets no extra SaveChanges.
                context.Modules.AddRange(newModules);
                context.SaveChanges();
            }

            // KitcheneColumnsSeeder
            if (!context.KitchenColumns.Any())
            {
                // A single row is seeded when the table is empty. UserId is the super-admin key,
                // and solvonoNumber takes the same constant as KitchenId. Totals, revenue and
                // commission start from the constants rather than being computed from orders.
                context.KitchenColumns.Add(new KitchenColumn
                {
                    KitchenId = SolvonoInitialData.KitchenColumnSuberAdmin.KitchenId,
                    Name = SolvonoInitialData.KitchenColumnSuberAdmin.Name,
                    OwnerName = SolvonoInitialData.KitchenColumnSuberAdmin.ownerName,
                    solvonoNumber = SolvonoInitialData.KitchenColumnSuberAdmin.KitchenId,
                    formattedCreatedAt = SolvonoInitialData.KitchenColumnSuberAdmin.formattedCreatedAt,
                    UserId = SolvonoInitialData.SolvonoSuperAdmin.SuperAdmin_Key,
                    TotalOrders = SolvonoInitialData.KitchenColumnSuberAdmin.TotalOrders,
                    Revenue = SolvonoInitialData.KitchenColumnSuberAdmin.Revenue,
                    Commission = SolvonoInitialData.KitchenColumnSuberAdmin.Commission
                });
                context.SaveChanges();
            }

            // RiderCoulumnsSeeder
            if (!context.RiderColumns.Any())
            {
                // Unlike the kitchen row, this row takes its Id and UserId from its own
                // RiderColumnSuberAdmin constants instead of the super-admin key. The same guard
                // applies: it is inserted only when the table has no rows.
                context.RiderColumns.Add(new RiderColumn
                {
                    Id = SolvonoInitialData.RiderColumnSuberAdmin.Id,
                    Name = SolvonoInitialData.RiderColumnSuberAdmin.Name,
                    solvonoNumber = SolvonoInitialData.RiderColumnSuberAdmin.SolvonoNumber,
                    formattedCreatedAt = SolvonoInitialData.RiderColumnSuberAdmin.formattedCreatedAt,
                    UserId = SolvonoInitialData.RiderColumnSuberAdmin.UserId,
                    Email = SolvonoInitialData.RiderColumnSuberAdmin.Email,
                    Revenue = SolvonoInitialData.RiderColumnSuberAdmin.Revenue,
                    Orders = SolvonoInitialData.RiderColumnSuberAdmin.Orders
                });
                context.SaveChanges();
            }

            // CustomerColumnsSeeder
            if (!context.CustomerColumns.Any())
            {
                // Mirrors the rider block, with its Id and UserId taken from
                // CustomerColumnSuberAdmin. FormattedJoiningDate and OtpVerified come from the
                // constants as given. This is the last block, so a failure here leaves every
                // earlier block's rows committed.
                context.CustomerColumns.Add(new CustomerColumn
                {
                    Id = SolvonoInitialData.CustomerColumnSuberAdmin.Id,
                    Name = SolvonoInitialData.CustomerColumnSuberAdmin.Name,
                    solvonoNumber = SolvonoInitialData.CustomerColumnSuberAdmin.SolvonoNumber,
                    FormattedJoiningDate = SolvonoInitialData.CustomerColumnSuberAdmin.formattedJoiningDate,
                    UserId = SolvonoInitialData.CustomerColumnSuberAdmin.UserId,
                    Email = SolvonoInitialData.CustomerColumnSuberAdmin.Email,
                    PhoneNumber = SolvonoInitialData.CustomerColumnSuberAdmin.PhoneNumber,
                    OtpVerified = SolvonoInitialData.CustomerColumnSuberAdmin.OtpVerified
                });
                context.SaveChanges();
            }
        }
    }
}
