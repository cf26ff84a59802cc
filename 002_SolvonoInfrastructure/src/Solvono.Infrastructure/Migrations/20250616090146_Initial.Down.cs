/*
 * Rolls the database back from the Initial migration by dropping each table it names, one
 * DropTable call per table, inside the Down override of the partial Initial migration class. The
 * calls run in the written order, and that order is what matters here. Small detail tables such as
 * notifications, images, logs and join tables go first. Broad ones such as Orders, Kitchens,
 * Customers, Users and Roles go last. No rows are kept or copied, so running Down removes the data
 * along with the tables.
 */
#nullable disable
#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Solvono.Infrastructure.Migrations
{
    /// <inheritdoc />
    public partial class Initial : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Where a foreign key links two tables, the referencing table has to be dropped before
            // the table it points at, or the database rejects the drop. A new table added to this
            // list therefore belongs above every table it refers to.
            migrationBuilder.DropTable(
                name: "AdminNotifications");

            migrationBuilder.DropTable(
                name: "AppCustomerNotifications");

            migrationBuilder.DropTable(
                name: "AppKitchenNotifications");

            migrationBuilder.DropTable(
                name: "AppRiderNotifications");

            migrationBuilder.DropTable(
                name: "Banners");

            migrationBuilder.DropTable(
                name: "BillingPlanFeatures");

            migrationBuilder.DropTable(
                name: "ClaimedPromotions");

            migrationBuilder.DropTable(
                name: "Coordinates");

            migrationBuilder.DropTable(
                name: "CustomerColumns");

            migrationBuilder.DropTable(
                name: "CustomerReviewToOrder_Likes");

            migrationBuilder.DropTable(
                name: "CustomerRiderReviews");

            migrationBuilder.DropTable(
                name: "DealFoods");

            migrationBuilder.DropTable(
                name: "DeliveryDistanceCharges");

            migrationBuilder.DropTable(
                name: "Faqs");

            migrationBuilder.DropTable(
                name: "FavouriteFoods");

            migrationBuilder.DropTable(
                name: "FavouriteKitchens");

            migrationBuilder.DropTable(
                name: "FoodItem_Images");

            migrationBuilder.DropTable(
                name: "InviteFriends");

            migrationBuilder.DropTable(
                name: "Keywords");

            migrationBuilder.DropTable(
                name: "KitchenColumns");

            migrationBuilder.DropTable(
                name: "KitchenComplaints");

            migrationBuilder.DropTable(
                name: "KitchenCustomerChatHistories");

            // Names are plain strings and must match the created tables exactly, including the
            // lowercase first letter of kitchenDocuments and phoneVerfications. A mismatch makes
            // the migration fail at that call.
            migrationBuilder.DropTable(
                name: "kitchenDocuments");

            migrationBuilder.DropTable(
                name: "KitchenImages");

            migrationBuilder.DropTable(
                name: "KitchenRiderChatHistories");

            migrationBuilder.DropTable(
                name: "KitchenTimings");

            migrationBuilder.DropTable(
                name: "SolvonoInfos");

            migrationBuilder.DropTable(
                name: "SolvonoTaxes");

            // The order detail tables (OrderDeals, the OrderFoodItem option and image tables,
            // rider searches and time requests) are removed well before Orders and OrderFoodItems
            // further down. Any link they hold to those tables is then already gone.
            migrationBuilder.DropTable(
                name: "OrderDeals");

            migrationBuilder.DropTable(
                name: "OrderFoodItemImages");

            migrationBuilder.DropTable(
                name: "OrderFoodItemSectionOptions");

            migrationBuilder.DropTable(
                name: "OrderRiderSearches");

            migrationBuilder.DropTable(
                name: "OrderTimeRequests");

            migrationBuilder.DropTable(
                name: "PaymentMethods");

            migrationBuilder.DropTable(
                name: "PaymentTransactions");

            migrationBuilder.DropTable(
                name: "phoneVerfications");

            migrationBuilder.DropTable(
                name: "Refunds");

            migrationBuilder.DropTable(
                name: "ReplyTo_CustomerReviewToOrder_Likes");

            migrationBuilder.DropTable(
                name: "RiderAvailabilityLogs");

            migrationBuilder.DropTable(
                name: "RiderColumns");

            migrationBuilder.DropTable(
                name: "RiderComplaints");

            migrationBuilder.DropTable(
                name: "RiderCustomerReviews");

            migrationBuilder.DropTable(
                name: "RiderDocuments");

            migrationBuilder.DropTable(
                name: "RiderVehicles");

            migrationBuilder.DropTable(
                name: "RoleModulePermissions");

            migrationBuilder.DropTable(
                name: "SizeVariants");

            migrationBuilder.DropTable(
                name: "StripeAccounts");

            migrationBuilder.DropTable(
                name: "Taxes");

            migrationBuilder.DropTable(
                name: "TopPicksLogs");

            migrationBuilder.DropTable(
                name: "UserDetails");

            migrationBuilder.DropTable(
                name: "WalletTransactions");

            // A second tier starts here. Deals, Geofences, the chat header tables and the food
            // item option tables are held until after the detail tables above. Any of those that
            // refer to these tables have already been dropped.
            migrationBuilder.DropTable(
                name: "Deals");

            migrationBuilder.DropTable(
                name: "Geofences");

            migrationBuilder.DropTable(
                name: "KitchenCustomerChats");

            migrationBuilder.DropTable(
                name: "KitchenRiderChats");

            migrationBuilder.DropTable(
                name: "FoodItemSectionOptions");

            // OrderFoodItemSections comes after OrderFoodItemSectionOptions above and before
            // OrderFoodItems below. This mirrors the nesting of item, section and option.
            migrationBuilder.DropTable(
                name: "OrderFoodItemSections");

            migrationBuilder.DropTable(
                name: "BillingPlans");

            migrationBuilder.DropTable(
                name: "SolvonoYearlyTaxes");

            migrationBuilder.DropTable(
                name: "ReplyTo_CustomerReviewToOrders");

            migrationBuilder.DropTable(
                name: "Modules");

            migrationBuilder.DropTable(
                name: "Wallets");

            migrationBuilder.DropTable(
                name: "FoodItemSections");

            migrationBuilder.DropTable(
                name: "OrderFoodItems");

            migrationBuilder.DropTable(
                name: "CustomerOrderReviews");

            migrationBuilder.DropTable(
                name: "FoodItems");

            // Orders follows every Order-prefixed table and CustomerOrderReviews. Moving it
            // earlier could fail if any of those still references it.
            migrationBuilder.DropTable(
                name: "Orders");

            migrationBuilder.DropTable(
                name: "Categories");

            migrationBuilder.DropTable(
                name: "CustomerAddresses");

            migrationBuilder.DropTable(
                name: "Promotions");

            // Riders, Customers and Kitchens are dropped after their addresses, documents,
            // columns, chats, reviews and complaints.
            migrationBuilder.DropTable(
                name: "Riders");

            migrationBuilder.DropTable(
                name: "Customers");

            migrationBuilder.DropTable(
                name: "Kitchens");

            // Users precedes Roles, so a Users table that refers to Roles never blocks the final
            // drop.
            migrationBuilder.DropTable(
                name: "Users");

            migrationBuilder.DropTable(
                name: "Roles");
        }
    }
}
