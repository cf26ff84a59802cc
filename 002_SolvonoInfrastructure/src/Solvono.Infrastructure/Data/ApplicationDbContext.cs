/*
 * Maps the Solvono domain entities onto a relational database through Entity Framework Core. The
 * context exposes one DbSet per entity for querying and saving. OnModelCreating, which EF Core
 * runs when it first builds the model, first fixes decimal(18, 2) column types for money,
 * percentage, commission and distance values on top of convention mapping. It then sets foreign
 * keys and delete behaviour for the relationships. Most relationships configured here use
 * Restrict, so a parent row that still has dependents cannot be deleted until they are removed or
 * repointed. Among them only Rider, DeliveryDistanceCharge and Refund cascade, and an order's
 * address link is set to null instead.
 */
using System;
using Solvono.DataObject.Entities;
using Microsoft.EntityFrameworkCore;

namespace Solvono.Infrastructure.Data
{
  /// <summary>
  /// Each instance tracks the entities it loads and writes their changes on SaveChanges, so one
  /// instance should not be shared by concurrent operations.
  /// </summary>
  public class ApplicationDbContext : DbContext
  {
    /// <summary>
    /// Provider and connection settings arrive fully built in options. The generic options type
    /// ties them to this context, so options meant for another context type cannot be passed in.
    /// </summary>
    public ApplicationDbContext(DbContextOptions<ApplicationDbContext> options)
        : base(options)
    {
    }

    #region Solvono ****************

    /// <summary>
    /// Each DbSet below is the query and add/remove entry point for one entity. By EF Core
    /// convention the table name comes from the property name unless the entity maps it otherwise,
    /// so renaming a property here can rename its table in the next generated schema.
    /// </summary>
    public DbSet<Banner> Banners { get; set; }
    public DbSet<BillingPlan> BillingPlans { get; set; }
    public DbSet<BillingPlanFeatures> BillingPlanFeatures { get; set; }

    public DbSet<Category> Categories { get; set; }
    /// <summary>
    /// A customer with orders, favourites, reviews, likes, replies, complaints or claimed
    /// promotions cannot be deleted, because every one of those links to Customer is configured
    /// with Restrict.
    /// </summary>
    public DbSet<Customer> Customers { get; set; }
    /// <summary>
    /// Deleting an address does not remove or block its orders: Order.CustomerAddressId is
    /// configured with SetNull, so those orders keep their rows with no address attached.
    /// </summary>
    public DbSet<CustomerAddress> CustomerAddresses { get; set; }
    public DbSet<FAQ> Faqs { get; set; }
    public DbSet<FoodItem> FoodItems { get; set; }
    /// <summary>
    /// Images hang off FoodItem with Restrict, as do size variants, sections and favourites. A food
    /// item's images, variants, sections and favourites must be deleted before the item itself.
    /// </summary>
    public DbSet<FoodItem_Image> FoodItem_Images { get; set; }

    public DbSet<InviteFriend> InviteFriends { get; set; }
    public DbSet<Keyword> Keywords { get; set; }
    public DbSet<Kitchen> Kitchens { get; set; }
    /// <summary>
    /// Rows here belong to a Geofence and are deleted together with it, because of the cascade set
    /// near the end of OnModelCreating. Their From, To and Price values are all decimal(18, 2).
    /// </summary>
    public DbSet<DeliveryDistanceCharge> DeliveryDistanceCharges { get; set; }
    public DbSet<KitchenImage> KitchenImages { get; set; }
    public DbSet<KitchenTiming> KitchenTimings { get; set; }

    public DbSet<SolvonoInfo> SolvonoInfos { get; set; }
    public DbSet<SolvonoTax> SolvonoTaxes { get; set; }
    public DbSet<SolvonoYearlyTax> SolvonoYearlyTaxes { get; set; }
    public DbSet<Module> Modules { get; set; }
    /// <summary>
    /// Order depends on Kitchen, Customer and Rider through Restrict, so none of those can be
    /// deleted while an order references them. Order line items, time requests, notifications,
    /// reviews and wallet transactions in turn block deleting the order itself.
    /// </summary>
    public DbSet<Order> Orders { get; set; }
    public DbSet<OrderFoodItems> OrderFoodItems { get; set; }
    /// <summary>
    /// This entity has no single key property. Its primary key is the pair FoodItemId and Path, so
    /// one food item cannot list the same path twice, while the same path may repeat across
    /// different food items.
    /// </summary>
    public DbSet<OrderFoodItemImage> OrderFoodItemImages { get; set; }
    public DbSet<OrderFoodItemSection> OrderFoodItemSections { get; set; }
    public DbSet<OrderFoodItemSectionOption> OrderFoodItemSectionOptions { get; set; }

    public DbSet<PaymentMethod> PaymentMethods { get; set; }
    /// <summary>
    /// Each transaction is one-to-one with an order through OrderId and many-to-one with a user
    /// through UserId. Both links are Restrict, so an order or user with a transaction cannot be
    /// deleted.
    /// </summary>
    public DbSet<PaymentTransaction> PaymentTransactions { get; set; }
    /// <summary>
    /// A promotion links to both a user and a kitchen with Restrict. Claims against it through
    /// ClaimedPromotions also block its deletion.
    /// </summary>
    public DbSet<Promotion> Promotions { get; set; }
    /// <summary>
    /// Each Rider is tied one-to-one to a User through UserId and is deleted when that user is
    /// deleted. This is one of the three relationships configured here as Cascade.
    /// </summary>
    public DbSet<Rider> Riders { get; set; }
    public DbSet<RiderDocuments> RiderDocuments { get; set; }
    public DbSet<RiderAvailabilityLog> RiderAvailabilityLogs { get; set; }
    public DbSet<RiderVehicle> RiderVehicles { get; set; }
    /// <summary>
    /// Users reference their role with Restrict, so a role still assigned to any user cannot be
    /// deleted.
    /// </summary>
    public DbSet<Role> Roles { get; set; }
    public DbSet<RoleModulePermission> RoleModulePermissions { get; set; }
    public DbSet<SizeVariant> SizeVariants { get; set; }
    /// <summary>
    /// User is the principal for role, block and verification links to kitchens, riders and
    /// customers, all configured with Restrict. A user who blocked or verified anything cannot be
    /// deleted while those rows still point at them.
    /// </summary>
    public DbSet<User> Users { get; set; }
    public DbSet<UserDetail> UserDetails { get; set; }

    public DbSet<KitchenColumn> KitchenColumns { get; set; }
    public DbSet<FoodItemSection> FoodItemSections { get; set; }
    public DbSet<FoodItemSectionOption> FoodItemSectionOptions { get; set; }
    public DbSet<Deal> Deals { get; set; }
    public DbSet<OrderDeal> OrderDeals { get; set; }
    public DbSet<DealFood> DealFoods { get; set; }
    /// <summary>
    /// KitchenCustomerChat restricts on its customer, and KitchenRiderChat restricts on its rider.
    /// A customer or rider with chats therefore cannot be deleted.
    /// </summary>
    public DbSet<KitchenCustomerChat> KitchenCustomerChats { get; set; }
    public DbSet<KitchenCustomerChatHistory> KitchenCustomerChatHistories { get; set; }
    public DbSet<KitchenRiderChat> KitchenRiderChats { get; set; }
    public DbSet<KitchenRiderChatHistory> KitchenRiderChatHistories { get; set; }


    /// <summary>
    /// Favourites restrict on both sides. Neither the favourited kitchen or food item nor the
    /// customer can be deleted while a favourite row refers to it.
    /// </summary>
    public DbSet<FavouriteKitchen> FavouriteKitchens { get; set; }
    public DbSet<FavouriteFood> FavouriteFoods { get; set; }


    public DbSet<TopPicksLogs> TopPicksLogs { get; set; }

    public DbSet<AppKitchenNotification> AppKitchenNotifications { get; set; }
    public DbSet<AppCustomerNotification> AppCustomerNotifications { get; set; }
    public DbSet<AppRiderNotification> AppRiderNotifications { get; set; }
    public DbSet<AdminNotification> AdminNotifications { get; set; }
    public DbSet<ClaimedPromotions> ClaimedPromotions { get; set; }
    public DbSet<OrderTimeRequest> OrderTimeRequests { get; set; }
    public DbSet<Geofence> Geofences { get; set; }
    public DbSet<Coordinate> Coordinates { get; set; }
    public DbSet<OrderRiderSearch> OrderRiderSearches { get; set; }
    public DbSet<CustomerOrderReview> CustomerOrderReviews { get; set; }
    public DbSet<CustomerRiderReview> CustomerRiderReviews { get; set; }
    public DbSet<RiderCustomerReview> RiderCustomerReviews { get; set; }
    public DbSet<ReplyTo_CustomerReviewToOrder> ReplyTo_CustomerReviewToOrders { get; set; }
    public DbSet<CustomerReviewToOrder_Like> CustomerReviewToOrder_Likes { get; set; }
    public DbSet<ReplyTo_CustomerReviewToOrder_Like> ReplyTo_CustomerReviewToOrder_Likes { get; set; }
    public DbSet<KitchenComplaint> KitchenComplaints { get; set; }
    public DbSet<RiderComplaint> RiderComplaints { get; set; }
    /// <summary>
    /// StripeAccount holds UserId as a one-to-one foreign key. EF Core gives such a key a unique
    /// index, so each user has at most one account, and Restrict blocks deleting the user while the
    /// account exists.
    /// </summary>
    public DbSet<StripeAccount> StripeAccounts { get; set; }
    /// <summary>
    /// Wallet is one-to-one with User through UserId in the same way as StripeAccount. Balance is
    /// decimal(18, 2), the same scale as each WalletTransaction.Amount.
    /// </summary>
    public DbSet<Wallet> Wallets { get; set; }
    public DbSet<WalletTransaction> WalletTransactions { get; set; }
    public DbSet<Tax> Taxes { get; set; }


    public DbSet<RiderColumn> RiderColumns { get; set; }
    public DbSet<CustomerColumn> CustomerColumns { get; set; }
    /// <summary>
    /// The lower-case property names here feed straight into EF Core's table naming convention, so
    /// the tables follow these exact names unless the entities override them.
    /// </summary>
    public DbSet<PhoneVerfication> phoneVerfications { get; set; }

    public DbSet<KitchenDocuments> kitchenDocuments { get; set; }

    /// <summary>
    /// Refund rows are deleted together with their Kitchen through the cascade at the end of
    /// OnModelCreating. ActiveOrders and PendingOrder are stored as decimal(18, 2).
    /// </summary>
    public DbSet<Refund> Refunds { get; set; }
    /// <summary>
    /// Holds the same three commission columns as Geofence: ServiceFeeCommission, RiderCommission
    /// and KitchenCommission, each at decimal(18, 2).
    /// </summary>
    public DbSet<DefaultCommissions> DefaultCommissions { get; set; }





    #endregion

    /// <summary>
    /// EF Core calls this once per context type while building the model and caches the result.
    /// Nothing here can depend on per-instance or per-request state.
    /// </summary>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
      // Runs the base configuration first, so every call below is applied on top of it and wins
      // where both set the same thing.
      base.OnModelCreating(modelBuilder);
      // decimal(18, 2) allows 18 digits with 2 after the point, so the largest storable value is
      // 9999999999999999.99. A value such as 12.345 cannot keep its third decimal place. Pinning
      // the type here fixes the column definition in any schema EF Core generates from this model.
      modelBuilder.Entity<BillingPlan>()
          .Property(a => a.Price)
          .HasColumnType("decimal(18, 2)");
      modelBuilder.Entity<FoodItem>()
          .Property(a => a.Discount)
          .HasColumnType("decimal(18, 2)");
      modelBuilder.Entity<FoodItem>()
          .Property(a => a.GstTaxPercentage)
          .HasColumnType("decimal(18, 2)");
      modelBuilder.Entity<SizeVariant>()
          .Property(a => a.Amount)
          .HasColumnType("decimal(18, 2)");
      // The lambda must name the property exactly as it is spelled on Kitchen, Commisiion.
      // Renaming the property on the entity means changing this line as well.
      modelBuilder.Entity<Kitchen>()
          .Property(a => a.Commisiion)
          .HasColumnType("decimal(18, 2)");
      modelBuilder.Entity<SolvonoTax>()
          .Property(a => a.Amount)
          .HasColumnType("decimal(18, 2)");
      modelBuilder.Entity<SolvonoYearlyTax>()
          .Property(a => a.Amount)
          .HasColumnType("decimal(18, 2)");
      // Order keeps its fee percentages alongside DeliveryFee, Discount, SubTotal and GrandTotal
      // at two decimals each. A percentage of 7.5 is held as 7.50, and any computed amount with
      // more places cannot keep them once saved.
      modelBuilder.Entity<Order>()
          .Property(a => a.DeliveryFee)
          .HasColumnType("decimal(18, 2)");
      modelBuilder.Entity<Order>()
          .Property(a => a.ServiceFeePercentage)
          .HasColumnType("decimal(18, 2)");
      modelBuilder.Entity<Order>()
          .Property(a => a.KitchenFeePercentage)
          .HasColumnType("decimal(18, 2)");
      modelBuilder.Entity<Order>()
          .Property(a => a.RiderFeePercentage)
          .HasColumnType("decimal(18, 2)");
      modelBuilder.Entity<Order>()
          .Property(a => a.Discount)
          .HasColumnType("decimal(18, 2)");

      modelBuilder.Entity<Order>()
          .Property(a => a.GrandTotal)
          .HasColumnType("decimal(18, 2)");

      modelBuilder.Entity<Order>()
          .Property(a => a.SubTotal)
          .HasColumnType("decimal(18, 2)");
      // Order line items use the same decimal(18, 2) scale as FoodItem for Discount and
      // GstTaxPercentage. UnitPrice here is also decimal(18, 2).
      modelBuilder.Entity<OrderFoodItems>()
          .Property(a => a.UnitPrice)
          .HasColumnType("decimal(18, 2)");
      modelBuilder.Entity<OrderFoodItems>()
          .Property(a => a.Discount)
          .HasColumnType("decimal(18, 2)");
      modelBuilder.Entity<OrderFoodItems>()
          .Property(a => a.GstTaxPercentage)
          .HasColumnType("decimal(18, 2)");

      modelBuilder.Entity<OrderFoodItemSectionOption>()
          .Property(a => a.UnitPrice)
          .HasColumnType("decimal(18, 2)");
      // Amount and RefundAmount share one scale, so both are held with exactly two decimals.
      modelBuilder.Entity<PaymentTransaction>()
          .Property(a => a.Amount)
          .HasColumnType("decimal(18, 2)");
      modelBuilder.Entity<PaymentTransaction>()
          .Property(a => a.RefundAmount)
          .HasColumnType("decimal(18, 2)");
      modelBuilder.Entity<Promotion>()
          .Property(a => a.Discount)
          .HasColumnType("decimal(18, 2)");
      modelBuilder.Entity<Promotion>()
          .Property(a => a.MinBasketValue)
          .HasColumnType("decimal(18, 2)");
      
      modelBuilder.Entity<Wallet>()
          .Property(a => a.Balance)
          .HasColumnType("decimal(18, 2)");

      // Uses the same scale as Wallet.Balance, so both columns store amounts with two decimals.
      modelBuilder.Entity<WalletTransaction>()
         .Property(a => a.Amount)
         .HasColumnType("decimal(18, 2)");



      modelBuilder.Entity<FoodItemSectionOption>()
          .Property(a => a.Amount)
          .HasColumnType("decimal(18, 2)");
      modelBuilder.Entity<Geofence>()
          .Property(a => a.KitchenCommission)
          .HasColumnType("decimal(18, 2)");
      modelBuilder.Entity<Geofence>()
          .Property(a => a.RiderCommission)
          .HasColumnType("decimal(18, 2)");
      modelBuilder.Entity<Geofence>()
          .Property(a => a.ServiceFeeCommission)
          .HasColumnType("decimal(18, 2)");
      // Distance bounds are stored at two decimals, so a range given as 2.5 to 5 is held as 2.50
      // to 5.00.
      modelBuilder.Entity<DeliveryDistanceCharge>()
          .Property(a => a.From)
          .HasColumnType("decimal(18, 2)");
      modelBuilder.Entity<DeliveryDistanceCharge>()
          .Property(a => a.To)
          .HasColumnType("decimal(18, 2)");
      modelBuilder.Entity<DeliveryDistanceCharge>()
          .Property(a => a.Price)
          .HasColumnType("decimal(18, 2)");
      modelBuilder.Entity<Tax>()
         .Property(a => a.Percentage)
         .HasColumnType("decimal(18, 2)");
      modelBuilder.Entity<Deal>()
         .Property(a => a.Discount)
         .HasColumnType("decimal(18, 2)");
      modelBuilder.Entity<OrderDeal>()
         .Property(a => a.Discount)
         .HasColumnType("decimal(18, 2)");
      modelBuilder.Entity<Refund>()
        .Property(a => a.ActiveOrders)
        .HasColumnType("decimal(18, 2)");
      modelBuilder.Entity<Refund>()
        .Property(a => a.PendingOrder)
        .HasColumnType("decimal(18, 2)");
      // These three columns match Geofence's three commission columns in name and in scale.
      modelBuilder.Entity<DefaultCommissions>()
        .Property(a => a.ServiceFeeCommission)
        .HasColumnType("decimal(18, 2)");    
      modelBuilder.Entity<DefaultCommissions>()
        .Property(a => a.RiderCommission)
        .HasColumnType("decimal(18, 2)");     
      modelBuilder.Entity<DefaultCommissions>()
        .Property(a => a.KitchenCommission)
        .HasColumnType("decimal(18, 2)");

      // Prevent cascade delete on User Role
      modelBuilder.Entity<User>()
          .HasOne(r => r.Role)
          .WithMany(u => u.Users)
          .HasForeignKey(r => r.RoleId)
          .OnDelete(DeleteBehavior.Restrict);
      // Prevent cascade delete on RiderAvailabilityLogs
      modelBuilder.Entity<RiderAvailabilityLog>().HasOne(rd => rd.Rider)
          .WithMany(r => r.RiderAvailabilityLogs)
          .HasForeignKey(rd => rd.RiderId)
          .OnDelete(DeleteBehavior.Restrict);

      //prevent cascade for taxes on user 
      modelBuilder.Entity<Tax>().HasOne(rd => rd.User)
         .WithMany(r => r.Taxes)
         .HasForeignKey(rd => rd.UserId)
         .OnDelete(DeleteBehavior.Restrict);

      //Prevent Cascade Delete on user stripe account
      modelBuilder.Entity<StripeAccount>()
          .HasOne(r => r.User)
          .WithOne(u => u.StripeAccount)
          .HasForeignKey<StripeAccount>(pt => pt.UserId)
          .OnDelete(DeleteBehavior.Restrict);



      // Prevent cascade delete on User Kitchen BlockBy
      modelBuilder.Entity<User>()
          .HasMany(u => u.BlockKitchens)
          .WithOne(c => c.BlockBy)
          .HasForeignKey(c => c.BlockById)
          .OnDelete(DeleteBehavior.Restrict);
      // Prevent cascade delete on User Kitchen Verified 
      modelBuilder.Entity<User>()
          .HasMany(u => u.VerifiedKitchens)
          .WithOne(c => c.VerifiedBy)
          .HasForeignKey(c => c.VerifiedById)
          .OnDelete(DeleteBehavior.Restrict);


      //prevent cascade delete on user rider Verified By
      modelBuilder.Entity<User>()
         .HasMany(u => u.VerifiedRiders)
         .WithOne(c => c.VerifiedByRider)
         .HasForeignKey(c => c.VerifiedById)
         .OnDelete(DeleteBehavior.Restrict);

      // Prevent cascade delete on FoodItem FavouriteFood
      modelBuilder.Entity<FavouriteFood>()
          .HasOne(f => f.FoodItem)
          .WithMany(f => f.FavouriteFoods)
          .HasForeignKey(f => f.FoodItemId)
          .OnDelete(DeleteBehavior.Restrict);
      // Prevent cascade delete on Customer FavouriteFood
      modelBuilder.Entity<FavouriteFood>()
          .HasOne(f => f.Customer)
          .WithMany(f => f.FavouriteFoods)
          .HasForeignKey(f => f.CustomerId)
          .OnDelete(DeleteBehavior.Restrict);
      // Prevent cascade delete on Kitchen FavouriteKitchen
      modelBuilder.Entity<FavouriteKitchen>()
          .HasOne(k => k.Kitchen)
          .WithMany(k => k.FavouriteKitchens)
          .HasForeignKey(k => k.KitchenId)
          .OnDelete(DeleteBehavior.Restrict);
      // Prevent cascade delete on Customer FavouriteKitchen
      modelBuilder.Entity<FavouriteKitchen>()
          .HasOne(k => k.Customer)
          .WithMany(k => k.FavouriteKitchens)
          .HasForeignKey(k => k.CustomerId)
          .OnDelete(DeleteBehavior.Restrict);


      // Prevent cascade delete on Customer KitchenCustomerChat
      modelBuilder.Entity<KitchenCustomerChat>()
          .HasOne(k => k.Customer)
          .WithMany(u => u.KitchenCustomerChats)
          .HasForeignKey(k => k.CustomerId)
          .OnDelete(DeleteBehavior.Restrict);

      // Prevent cascade delete on Rider KitchenRiderChat
      modelBuilder.Entity<KitchenRiderChat>()
          .HasOne(k => k.Rider)
          .WithMany(u => u.KitchenRiderChats)
          .HasForeignKey(k => k.RiderId)
          .OnDelete(DeleteBehavior.Restrict);




      // Prevent cascade delete on Customer BlockBy
      modelBuilder.Entity<User>()
          .HasMany(u => u.BlockCustomers)
          .WithOne(c => c.BlockBy)
          .HasForeignKey(c => c.BlockById)
          .OnDelete(DeleteBehavior.Restrict);
      // Deleting a User deletes its Rider
      modelBuilder.Entity<Rider>()
          .HasOne(r => r.User)
          .WithOne(u => u.Rider)
          .HasForeignKey<Rider>(r => r.UserId)
          .OnDelete(DeleteBehavior.Cascade);
      // Prevent cascade delete on User Rider BlockBy
      modelBuilder.Entity<User>()
          .HasMany(u => u.BlockRiders)
          .WithOne(c => c.BlockBy)
          .HasForeignKey(c => c.BlockById)
          .OnDelete(DeleteBehavior.Restrict);
      // Prevent cascade delete on RiderDocument (the Rider Itself)
      modelBuilder.Entity<RiderDocuments>().HasOne(rd => rd.Rider)
          .WithMany(r => r.Documents)
          .HasForeignKey(rd => rd.RiderId)
          .OnDelete(DeleteBehavior.Restrict);  // To prevent cascade delete (deleting the document if rider is deleted)
      // Prevent cascade delete on Fooditem_Image (FoodItem)
      modelBuilder.Entity<FoodItem_Image>()
          .HasOne(fa => fa.FoodItem)
          .WithMany(f => f.FoodItem_Images)
          .HasForeignKey(fa => fa.FoodItemId)
          .OnDelete(DeleteBehavior.Restrict);
      // Prevent cascade delete on SizeVariant (FoodItem)
      modelBuilder.Entity<SizeVariant>()
          .HasOne(fa => fa.FoodItem)
          .WithMany(f => f.SizeVariants)
          .HasForeignKey(fa => fa.FoodItemId)
          .OnDelete(DeleteBehavior.Restrict);
      // Prevent cascade delete on FoodItem (Category)
      modelBuilder.Entity<FoodItem>()
          .HasOne(f => f.Category)
          .WithMany(c => c.FoodItems)
          .HasForeignKey(f => f.CategoryId)
          .OnDelete(DeleteBehavior.Restrict);
      // Prevent cascade delete on FoodItemSection (FoodItem)
      modelBuilder.Entity<FoodItemSection>()
          .HasOne(s => s.FoodItem)
          .WithMany(f => f.FoodItemSections)
          .HasForeignKey(s => s.FoodItemId)
          .OnDelete(DeleteBehavior.Restrict);
      // Prevent cascade delete on FoodItemSectionOption (FoodItemSection)
      modelBuilder.Entity<FoodItemSectionOption>()
          .HasOne(o => o.FoodItemSection)
          .WithMany(s => s.FoodItemSectionOptions)
          .HasForeignKey(o => o.FoodItemSectionId)
          .OnDelete(DeleteBehavior.Restrict);
      // Prevent cascade delete on Order (Kitchen)
      modelBuilder.Entity<Order>()
          .HasOne(o => o.Kitchen)
          .WithMany(k => k.Orders)
          .HasForeignKey(o => o.KitchenId)
          .OnDelete(DeleteBehavior.Restrict);
      // Prevent cascade delete on Order (Customer)
      modelBuilder.Entity<Order>()
          .HasOne(o => o.Customer)
          .WithMany(u => u.Orders)
          .HasForeignKey(o => o.CustomerId)
          .OnDelete(DeleteBehavior.Restrict);
      // Prevent cascade delete on Order (Rider)
      modelBuilder.Entity<Order>()
          .HasOne(o => o.Rider)
          .WithMany(o => o.Orders)
          .HasForeignKey(o => o.RiderId)
          .OnDelete(DeleteBehavior.Restrict);
      // Prevent cascade delete on OrderFoodItem (Order)
      modelBuilder.Entity<OrderFoodItems>()
          .HasOne(of => of.Order)
          .WithMany(o => o.OrderFoodItems)
          .HasForeignKey(of => of.OrderId)
          .OnDelete(DeleteBehavior.Restrict);
      // Composite key on OrderFoodItemImage (FoodItemId, Path)
      modelBuilder.Entity<OrderFoodItemImage>(o => o.HasKey(ofi => new { ofi.FoodItemId, ofi.Path }));

      // Prevent cascade delete on OrderFoodItemSection (OrderFoodItem)
      modelBuilder.Entity<OrderFoodItemSection>()
          .HasOne(of => of.OrderFoodItems)
          .WithMany(o => o.OrderFoodItemSections)
          .HasForeignKey(of => of.OrderFoodItemId)
          .OnDelete(DeleteBehavior.Restrict);
      // Prevent cascade delete on OrderFoodItemSectionOption (OrderFoodItemSection)
      modelBuilder.Entity<OrderFoodItemSectionOption>()
          .HasOne(ofiso => ofiso.OrderFoodItemSection)
          .WithMany(ofi => ofi.OrderFoodItemSectionOptions)
          .HasForeignKey(ofiso => ofiso.OrderFoodItemSectionId)
          .OnDelete(DeleteBehavior.Restrict);
      // Prevent cascade delete on OrderTimeRequest (Order)
      modelBuilder.Entity<OrderTimeRequest>()
          .HasOne(ot => ot.Order)
          .WithMany(ot => ot.OrderTimeRequests)
          .HasForeignKey(ot => ot.OrderId)
          .OnDelete(DeleteBehavior.Restrict);
      // Ensures that deleting a CustomerAddress does not cascade delete
      modelBuilder.Entity<Order>()
          .HasOne(o => o.CustomerAddress)
          .WithMany()  // No inverse navigation is defined
          .HasForeignKey(o => o.CustomerAddressId)
          .OnDelete(DeleteBehavior.SetNull);

      // Prevent cascade delete on PaymentTransaction (Order)
      modelBuilder.Entity<PaymentTransaction>()
          .HasOne(pt => pt.Order)  // PaymentTransaction has one Order
          .WithOne(o => o.PaymentTransaction) // One-to-one relationship
          .HasForeignKey<PaymentTransaction>(pt => pt.OrderId) // Foreign key
          .OnDelete(DeleteBehavior.Restrict);

      // Prevent cascade delete on PaymentTransaction (User)
      modelBuilder.Entity<PaymentTransaction>()
          .HasOne(pt => pt.User)  //  PaymentTransaction has one user 
          .WithMany(o => o.PaymentTransactions) //  One-to-many relationship
          .HasForeignKey(pt => pt.UserId) // Foreign key
          .OnDelete(DeleteBehavior.Restrict);
      // OrderDeal ***************

      // Prevent cascade delete on PaymentTransaction (Order)
      modelBuilder.Entity<PaymentTransaction>()
          .HasOne(pt => pt.Order)  // PaymentTransaction has one Order
          .WithOne(o => o.PaymentTransaction) // One-to-one relationship
          .HasForeignKey<PaymentTransaction>(pt => pt.OrderId) // Foreign key
          .OnDelete(DeleteBehavior.Restrict);
      // One to One

      modelBuilder.Entity<OrderDeal>()
          .HasOne(d => d.Order)
          .WithOne(d => d.OrderDeal)
          .HasForeignKey<OrderDeal>(d => d.OrderId)
          .OnDelete(DeleteBehavior.Restrict);

      // Each DealFood row points at one Deal through DealId, and a deal can have many of them.
      // With Restrict, a deal that still has DealFood rows cannot be deleted, so those rows must
      // go first. This differs from OrderDeal, which is one-to-one with Order.
      modelBuilder.Entity<DealFood>()
          .HasOne(pt => pt.Deal)
          .WithMany(o => o.DealFoods)
          .HasForeignKey(pt => pt.DealId)
          .OnDelete(DeleteBehavior.Restrict);

      // One To Many

      modelBuilder.Entity<Banner>()
          .HasOne(b => b.User)
          .WithMany(u => u.Banners)
          .HasForeignKey(b => b.UserId)
          .OnDelete(DeleteBehavior.Restrict);


      //New Modules

      // App Kitchen Notifications
      modelBuilder.Entity<AppKitchenNotification>()
          .HasOne(n => n.Kitchen)
          .WithMany(n => n.AppKitchenNotifications)
          .HasForeignKey(n => n.KitchenId)
          .OnDelete(DeleteBehavior.Restrict);

      // App Kitchen Notifications
      modelBuilder.Entity<AppKitchenNotification>()
          .HasOne(n => n.Order)
          .WithMany(n => n.AppKitchenNotifications)
          .HasForeignKey(n => n.OrderId)
          .OnDelete(DeleteBehavior.Restrict);

      // The explicit Guid type argument only compiles if KitchenId is a non-nullable Guid.
      // IsRequired then makes the column non-null, so every kitchen notification must name a
      // kitchen, while its Order link is configured separately.
      modelBuilder.Entity<AppKitchenNotification>().Property<Guid>(n => n.KitchenId).IsRequired();


      // App Customer Notifications
      modelBuilder.Entity<AppCustomerNotification>()
          .HasOne(n => n.Customer)
          .WithMany(n => n.AppCustomerNotifications)
          .HasForeignKey(n => n.CustomerId)
          .OnDelete(DeleteBehavior.Restrict);

      // App Customer Notifications
      modelBuilder.Entity<AppCustomerNotification>()
          .HasOne(n => n.Order)
          .WithMany(n => n.AppCustomerNotifications)
          .HasForeignKey(n => n.OrderId)
          .OnDelete(DeleteBehavior.Restrict);

      // Same rule as for kitchen notifications: CustomerId is a required Guid, so a customer
      // notification cannot be saved without a customer.
      modelBuilder.Entity<AppCustomerNotification>().Property<Guid>(n => n.CustomerId).IsRequired();

      //AppRider Notifictaions
      modelBuilder.Entity<AppRiderNotification>()
          .HasOne(n => n.Rider)
          .WithMany(n => n.AppRiderNotifications)
          .HasForeignKey(n => n.RiderId)
          .OnDelete(DeleteBehavior.Restrict);

      // App Rider Notifications
      modelBuilder.Entity<AppRiderNotification>()
          .HasOne(n => n.Order)
          .WithMany(n => n.AppRiderNotifications)
          .HasForeignKey(n => n.OrderId)
          .OnDelete(DeleteBehavior.Restrict);

      // RiderId is likewise a required Guid, so every rider notification names a rider.
      modelBuilder.Entity<AppRiderNotification>().Property<Guid>(n => n.RiderId).IsRequired();


      // App Admin Notifications
      modelBuilder.Entity<AdminNotification>()
          .HasOne(n => n.User)
          .WithMany(n => n.AdminNotifications)
          .HasForeignKey(n => n.UserId)
          .OnDelete(DeleteBehavior.Restrict);

      //Review

      modelBuilder.Entity<CustomerOrderReview>()
          .HasOne(e => e.Customer)
          .WithMany(e => e.CustomerOrderReviews)
          .HasForeignKey(e => e.CustomerId)
          .OnDelete(DeleteBehavior.Restrict);

      // A kitchen can have many order reviews, and with Restrict a kitchen that has reviews cannot
      // be deleted.
      modelBuilder.Entity<CustomerOrderReview>()
          .HasOne(e => e.Kitchen)
          .WithMany(e => e.CustomerOrderReviews)
          .HasForeignKey(e => e.KitchenId)
          .OnDelete(DeleteBehavior.Restrict);

      // HasForeignKey<CustomerOrderReview> puts OrderId on the review, making the review the
      // dependent side. EF Core gives a one-to-one foreign key a unique index, so an order carries
      // at most one such review.
      modelBuilder.Entity<CustomerOrderReview>()
          .HasOne(e => e.Order)
          .WithOne(e => e.CustomerOrderReview)
          .HasForeignKey<CustomerOrderReview>(e => e.OrderId)
          .OnDelete(DeleteBehavior.Restrict);

      //CustomerRiderReview

      modelBuilder.Entity<CustomerRiderReview>()
          .HasOne(e => e.Order)
          .WithOne(e => e.CustomerRiderReview)
          .HasForeignKey<CustomerRiderReview>(e => e.OrderId)
          .OnDelete(DeleteBehavior.Restrict);

      // IsRequired makes CustomerId non-null, so a rider review cannot be saved without its
      // customer. Restrict keeps that customer from being deleted while the review exists.
      modelBuilder.Entity<CustomerRiderReview>()
          .HasOne(e => e.Customer)
          .WithMany(e => e.CustomerRiderReviews)
          .HasForeignKey(e => e.CustomerId)
          .IsRequired()
          .OnDelete(DeleteBehavior.Restrict);

      // The rider side is required in the same way, so every rider review names both a customer
      // and a rider.
      modelBuilder.Entity<CustomerRiderReview>()
          .HasOne(e => e.Rider)
          .WithMany(e => e.CustomerRiderReviews)
          .HasForeignKey(e => e.RiderId)
          .IsRequired()
          .OnDelete(DeleteBehavior.Restrict);
      //Rider Customer Review
      modelBuilder.Entity<RiderCustomerReview>()
          .HasOne(e => e.Order)
          .WithOne(e => e.RiderCustomerReview)
          .HasForeignKey<RiderCustomerReview>(e => e.OrderId)
          .OnDelete(DeleteBehavior.Restrict);
      //Rider Customer Review
      modelBuilder.Entity<RiderCustomerReview>()
          .HasOne(e => e.Customer)
          .WithMany(e => e.RiderCustomerReviews)
          .HasForeignKey(e => e.CustomerId)
          .IsRequired()
          .OnDelete(DeleteBehavior.Restrict);
      //Rider Customer Review
      modelBuilder.Entity<RiderCustomerReview>()
          .HasOne(e => e.Rider)
          .WithMany(e => e.RiderCustomerReviews)
          .HasForeignKey(e => e.RiderId)
          .IsRequired()
          .OnDelete(DeleteBehavior.Restrict);
      //CustomerReviewToOrder_Like

      modelBuilder.Entity<CustomerReviewToOrder_Like>(entity =>
      {

        // This builder-lambda style has the same effect as the chained calls above. Each like
        // points at one kitchen, and a kitchen with likes cannot be deleted.
        entity.HasOne(e => e.Kitchen)
        .WithMany(e => e.CustomerReviewToOrder_Likes)
        .HasForeignKey(e => e.KitchenId)
        .OnDelete(DeleteBehavior.Restrict);

        // A customer who has liked a review cannot be deleted while the like row exists.
        entity.HasOne(e => e.Customer)
        .WithMany(e => e.CustomerReviewToOrder_Likes)
        .HasForeignKey(e => e.CustomerId)
        .OnDelete(DeleteBehavior.Restrict);

        // Likes are many-to-one with a review, so one review can collect any number of likes. The
        // review cannot be deleted until all of them are removed.
        entity.HasOne(e => e.CustomerOrderReview)
        .WithMany(e => e.CustomerReviewToOrder_Likes)
        .HasForeignKey(e => e.CustomerOrderReviewId)
        .OnDelete(DeleteBehavior.Restrict);

      });

      // Replies are many-to-one with a review, unlike the one-to-one review-to-order link. One
      // review can therefore hold several replies.
      modelBuilder.Entity<ReplyTo_CustomerReviewToOrder>(entity =>
      {
        // The kitchen that a reply refers to is Restrict, so a kitchen with replies cannot be
        // deleted.
        entity.HasOne(e => e.Kitchen)
        .WithMany(e => e.ReplyTo_CustomerReviewToOrders)
        .HasForeignKey(e => e.KitchenId)
        .OnDelete(DeleteBehavior.Restrict);

        // The customer link is Restrict as well, blocking deletion of a customer who has replies.
        entity.HasOne(e => e.Customer)
        .WithMany(e => e.ReplyTo_CustomerReviewToOrders)
        .HasForeignKey(e => e.CustomerId)
        .OnDelete(DeleteBehavior.Restrict);

        // Deleting a review requires removing its replies first, and each reply needs its own
        // likes removed before that.
        entity.HasOne(e => e.CustomerOrderReview)
        .WithMany(e => e.ReplyTo_CustomerReviewToOrders)
        .HasForeignKey(e => e.CustomerOrderReviewId)
        .OnDelete(DeleteBehavior.Restrict);

      });

      //ReplyTo_CustomerReviewToOrder liked
      modelBuilder.Entity<ReplyTo_CustomerReviewToOrder_Like>(entity =>
      {
        // Likes on replies mirror likes on reviews, pointing at a kitchen, a customer and the
        // reply itself.
        entity.HasOne(e => e.Kitchen)
        .WithMany(e => e.ReplyTo_CustomerReviewToOrder_Likes)
        .HasForeignKey(e => e.KitchenId)
        .OnDelete(DeleteBehavior.Restrict);

        // A customer with reply likes cannot be deleted while those likes remain.
        entity.HasOne(e => e.Customer)
        .WithMany(e => e.ReplyTo_CustomerReviewToOrder_Likes)
        .HasForeignKey(e => e.CustomerId)
        .OnDelete(DeleteBehavior.Restrict);

        // This gives the full deletion order for a review's thread: reply likes first, then
        // replies and review likes, and only then the review.
        entity.HasOne(e => e.ReplyTo_CustomerReviewToOrder)
        .WithMany(e => e.ReplyTo_CustomerReviewToOrder_Likes)
        .HasForeignKey(e => e.ReplyTo_CustomerReviewToOrderId)
        .OnDelete(DeleteBehavior.Restrict);

      });
      //KitchenComplaint
      modelBuilder.Entity<KitchenComplaint>(entity =>
      {
        // A kitchen with complaints cannot be deleted while they exist.
        entity.HasOne(e => e.Kitchen)
        .WithMany(e => e.KitchenComplaints)
        .HasForeignKey(e => e.KitchenId)
        .OnDelete(DeleteBehavior.Restrict);

        // The complaining customer is restricted in the same way.
        entity.HasOne(e => e.Customer)
        .WithMany(e => e.KitchenComplaints)
        .HasForeignKey(e => e.CustomerId)
        .OnDelete(DeleteBehavior.Restrict);

      });
      //RiderComplaint
      modelBuilder.Entity<RiderComplaint>(entity =>
      {
        // Rider complaints block deleting the rider they name.
        entity.HasOne(e => e.Rider)
        .WithMany(e => e.RiderComplaints)
        .HasForeignKey(e => e.RiderId)
        .OnDelete(DeleteBehavior.Restrict);

        // They also block deleting the customer who made them.
        entity.HasOne(e => e.Customer)
        .WithMany(e => e.RiderComplaints)
        .HasForeignKey(e => e.CustomerId)
        .OnDelete(DeleteBehavior.Restrict);

      });

      // Promotion User Relationship
      modelBuilder.Entity<Promotion>()
         .HasOne(n => n.User)
         .WithMany(n => n.Promotions)
         .HasForeignKey(n => n.UserId)
         .OnDelete(DeleteBehavior.Restrict);

      // Promotion Kitchen Relationship
      modelBuilder.Entity<Promotion>()
         .HasOne(n => n.Kitchen)
         .WithMany(n => n.Promotions)
         .HasForeignKey(n => n.KitchenId)
         .OnDelete(DeleteBehavior.Restrict);

      // ClaimedPromotions Cutomer Relationship
      modelBuilder.Entity<ClaimedPromotions>()
         .HasOne(b => b.Customer)
         .WithMany(u => u.ClaimedPromotions)
         .HasForeignKey(b => b.CustomerId)
         .OnDelete(DeleteBehavior.Restrict);

      // ClaimedPromotions Promotion Relationship
      modelBuilder.Entity<ClaimedPromotions>()
         .HasOne(b => b.Promotion)
         .WithMany(u => u.ClaimedPromotions)
         .HasForeignKey(b => b.PromotionId)
         .OnDelete(DeleteBehavior.Restrict);

      //Wallet Relationship
      modelBuilder.Entity<Wallet>()
         .HasOne(rw => rw.User)
         .WithOne(r => r.Wallet)
         .HasForeignKey<Wallet>(rw => rw.UserId)
         .OnDelete(DeleteBehavior.Restrict);


      //WalletTransaction Relationship

      modelBuilder.Entity<WalletTransaction>()
      .HasOne(kwt => kwt.Wallet)
      .WithMany(kw => kw.WalletTransactions)
      .HasForeignKey(kwt => kwt.WalletId)
      .OnDelete(DeleteBehavior.Restrict);

      // Each wallet transaction links to an order as well as to its wallet. With Restrict on both
      // links, neither the order nor the wallet can be deleted while the transaction exists.
      modelBuilder.Entity<WalletTransaction>()
      .HasOne(kwt => kwt.Order)
      .WithMany(kw => kw.WalletTransactions)
      .HasForeignKey(kwt => kwt.OrderId)
      .OnDelete(DeleteBehavior.Restrict);


      //PaymentMEthods
      modelBuilder.Entity<PaymentMethod>()
          .HasOne(p => p.User)
          .WithMany(p => p.PaymentMethods)
          .HasForeignKey(p => p.UserId)
          .OnDelete(DeleteBehavior.Restrict);



      //DeliveryDistanceCharge

      //deleting a Geofence deletes its DeliveryDistanceCharges
      modelBuilder.Entity<DeliveryDistanceCharge>().HasOne(d => d.Geofence)
           .WithMany(g => g.DeliveryDistanceCharges)
           .HasForeignKey(d => d.GeofenceId)
           .OnDelete(DeleteBehavior.Cascade);

      //deleting a Kitchen deletes its Refunds
      modelBuilder.Entity<Refund>()
          .HasOne(r => r.Kitchen)
          .WithMany(k => k.Refunds)
          .HasForeignKey(r => r.KitchenId)
          .OnDelete(DeleteBehavior.Cascade);

    }


  }
}
