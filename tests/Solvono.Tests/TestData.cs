/*
 * Builds database rows for tests, each with a unique name. Unique appends random hex to a prefix.
 * AddKitchen saves a kitchen together with an active kitchen-role user, and AddFood saves a food
 * item under a new category with one size variant. Both save at once, so the returned entities
 * have their keys set.
 */
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Data;
using Solvono.Shared.Constants;
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.Tests
{
    // Rows each test makes for itself, with unique names so tests don't depend on each other
    public static class TestData
    {
        /// <summary>
        /// Keeps the prefix, the dash and 12 hex digits of a new GUID. For example, "tax" (3
        /// characters) becomes "tax-" plus 12 hex digits, which is 16 characters, cut from 3 + 13.
        /// </summary>
        public static string Unique(string prefix) => $"{prefix}-{Guid.NewGuid():N}"[..(prefix.Length + 13)];

        /// <summary>
        /// The user and the kitchen share one name, which tests use to search for the kitchen or to
        /// find it in CSV output.
        /// </summary>
        public static Kitchen AddKitchen(ApplicationDbContext context, string name = null)
        {
            var user = new User
            {
                Name = name ?? Unique("kitchen"),
                Email = Unique("kitchen") + "@test.local",
                RoleId = SolvonoInitialData.SolvonoRoles.Kitchen_Role_Key,
                Status = UserStatus.Active,
                TimeZone = "UTC",
                CreatedAt = DateTime.UtcNow,
                UpdatedAt = DateTime.UtcNow
            };
            // Every kitchen gets the same fixed coordinates string and is marked available.
            var kitchen = new Kitchen { User = user, Name = user.Name, LongitudeLatitude = "51.5,-0.12", IsAvailable = true, CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow };
            context.Kitchens.Add(kitchen);
            context.SaveChanges();
            return kitchen;
        }

        public static FoodItem AddFood(ApplicationDbContext context, Kitchen kitchen, string name, decimal price, bool outOfStock = false)
        {
            // Each food item gets its own new category under the given kitchen.
            var category = new Category { KitchenId = kitchen.Id, Name = Unique("category"), CreatedAt = DateTime.UtcNow };
            var food = new FoodItem
            {
                Category = category,
                Name = name,
                Status = Status.Active,
                Is_OutofStock = outOfStock,
                SizeVariants = [new SizeVariant { Name = "Regular", Amount = price }],
                CreatedAt = DateTime.UtcNow,
                UpdatedAt = DateTime.UtcNow
            };
            context.FoodItems.Add(food);
            context.SaveChanges();
            return food;
        }
    }
}
