/*
 * Builds the first version of the database schema through Entity Framework Core's migration
 * builder. Up creates every table with its columns, primary key and foreign keys, and then adds
 * the indexes. Statements run in the order written, so tables that reference nothing come first
 * and each dependent table follows every table its foreign keys name. The indexes come last
 * because each one needs its table to exist already. Column types are PostgreSQL type names (uuid,
 * text, numeric(18,2), timestamp without time zone, interval, double precision), and the delete
 * rule chosen per foreign key decides which later deletes succeed, cascade or fail.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations;

#nullable disable

namespace Solvono.Infrastructure.Migrations
{
    /// <inheritdoc />
    public partial class Initial : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // None of the tables created from here down to UserDetails declares a foreign key, so
            // they can come first and in any order among themselves. Their UserId columns, here
            // and in several tables that follow, are plain uuids that the database never matches
            // against Users. Price is numeric(18,2): a value is rounded to two decimals on write,
            // so 19.999 is stored as 20.00, and a value of 10^16 or more is rejected with a
            // numeric overflow error rather than truncated.
            migrationBuilder.CreateTable(
                name: "BillingPlans",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    Price = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    UserId = table.Column<Guid>(type: "uuid", nullable: false),
                    Name = table.Column<string>(type: "text", nullable: true),
                    Description = table.Column<string>(type: "text", nullable: true),
                    DurationInMonths = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    // Like almost every table here, the key is a single uuid Id with no default
                    // value, so the inserting code must supply it. PostgreSQL backs every primary
                    // key with its own unique index, which is why the index section at the end
                    // never indexes an Id column.
                    table.PrimaryKey("PK_BillingPlans", x => x.Id);
                });

            // Holds one boolean per named column, none nullable and none with a default, so an
            // insert that leaves any of them out fails the NOT NULL check instead of falling back
            // to false. Names such as solvonoNumber keep their lower-case first letter. The
            // generated SQL quotes identifiers, so hand-written SQL must write "solvonoNumber"
            // with the quotes, or PostgreSQL folds the name to lower case and finds no such
            // column. UserId is not unique, so a user may own several rows.
            migrationBuilder.CreateTable(
                name: "CustomerColumns",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Email = table.Column<bool>(type: "boolean", nullable: false),
                    FormattedJoiningDate = table.Column<bool>(type: "boolean", nullable: false),
                    Name = table.Column<bool>(type: "boolean", nullable: false),
                    OtpVerified = table.Column<bool>(type: "boolean", nullable: false),
                    PhoneNumber = table.Column<bool>(type: "boolean", nullable: false),
                    UserId = table.Column<Guid>(type: "uuid", nullable: false),
                    solvonoNumber = table.Column<bool>(type: "boolean", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CustomerColumns", x => x.Id);
                });

            // Question and Answer are nullable text with no length limit, while CreatedAt and
            // UserId are required. A row with both texts null is still accepted, because the
            // schema declares no check constraints on any table.
            migrationBuilder.CreateTable(
                name: "Faqs",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Question = table.Column<string>(type: "text", nullable: true),
                    Answer = table.Column<string>(type: "text", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    UserId = table.Column<Guid>(type: "uuid", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Faqs", x => x.Id);
                });

            // The three commission columns are numeric(18,2), so a commission of 7.125 is stored
            // as 7.13, since PostgreSQL rounds numeric half away from zero. Status is a bare
            // integer with no check, so any 32-bit value is accepted. Coordinates and
            // DeliveryDistanceCharges are created later with cascading keys to this table, so
            // deleting a geofence also removes their rows.
            migrationBuilder.CreateTable(
                name: "Geofences",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    KitchenCommission = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                    Name = table.Column<string>(type: "text", nullable: true),
                    RiderCommission = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                    ServiceFeeCommission = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                    Status = table.Column<int>(type: "integer", nullable: false),
                    UserId = table.Column<Guid>(type: "uuid", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Geofences", x => x.Id);
                });

            // Only an Id and a CustomerId. CustomerId has no foreign key, so the database accepts
            // any uuid here and leaves these rows in place when a customer is deleted.
            migrationBuilder.CreateTable(
                name: "InviteFriends",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    CustomerId = table.Column<Guid>(type: "uuid", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_InviteFriends", x => x.Id);
                });

            // KitchenId is not tied to Kitchens by a foreign key, so deleting a kitchen neither
            // removes these rows nor is blocked by them. Name is nullable and has no unique index,
            // so the same name can be stored twice for one kitchen.
            migrationBuilder.CreateTable(
                name: "Keywords",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    KitchenId = table.Column<Guid>(type: "uuid", nullable: false),
                    Name = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Keywords", x => x.Id);
                });

            // Same all-boolean layout as CustomerColumns. KitchenId in this table is a boolean
            // column, unlike every other KitchenId in this schema, which is a uuid, so it cannot
            // be joined to Kitchens.Id.
            migrationBuilder.CreateTable(
                name: "KitchenColumns",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Commission = table.Column<bool>(type: "boolean", nullable: false),
                    KitchenId = table.Column<bool>(type: "boolean", nullable: false),
                    Name = table.Column<bool>(type: "boolean", nullable: false),
                    OwnerName = table.Column<bool>(type: "boolean", nullable: false),
                    Revenue = table.Column<bool>(type: "boolean", nullable: false),
                    TotalOrders = table.Column<bool>(type: "boolean", nullable: false),
                    UserId = table.Column<Guid>(type: "uuid", nullable: false),
                    formattedCreatedAt = table.Column<bool>(type: "boolean", nullable: false),
                    solvonoNumber = table.Column<bool>(type: "boolean", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_KitchenColumns", x => x.Id);
                });

            // The Can_ flags plus Permission are stored per module, each required with no default.
            // RoleModulePermissions, created later, references this table with a cascading key, so
            // deleting a module also deletes every per-role permission row that points at it.
            migrationBuilder.CreateTable(
                name: "Modules",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Can_Accept_Reject = table.Column<bool>(type: "boolean", nullable: false),
                    Can_Active_InActive = table.Column<bool>(type: "boolean", nullable: false),
                    Can_Block_UnBlock = table.Column<bool>(type: "boolean", nullable: false),
                    Can_Create_Update = table.Column<bool>(type: "boolean", nullable: false),
                    Can_Delete = table.Column<bool>(type: "boolean", nullable: false),
                    Can_Verify_UnVerify = table.Column<bool>(type: "boolean", nullable: false),
                    Can_View = table.Column<bool>(type: "boolean", nullable: false),
                    Name = table.Column<string>(type: "text", nullable: true),
                    Permission = table.Column<bool>(type: "boolean", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Modules", x => x.Id);
                });

            // The one table without an Id column: its primary key is the pair (FoodItemId, Path),
            // so the same path may appear under different food items but only once under each.
            // Path is non-nullable here, unlike every other Path column in the schema, because
            // PostgreSQL requires primary key columns to be NOT NULL. No foreign key links
            // FoodItemId to FoodItems, so these rows are not checked against it or removed with
            // it.
            migrationBuilder.CreateTable(
                name: "OrderFoodItemImages",
                columns: table => new
                {
                    FoodItemId = table.Column<Guid>(type: "uuid", nullable: false),
                    Path = table.Column<string>(type: "text", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_OrderFoodItemImages", x => new { x.FoodItemId, x.Path });
                });

            // OrderId has no foreign key to Orders, so these rows neither block deleting an order
            // nor go away with it. RadiusInKm is double precision, so 2.5 is exact but 0.1 is held
            // as the nearest binary fraction; MaxRiders is a required integer with no range check,
            // so 0 or a negative value is accepted.
            migrationBuilder.CreateTable(
                name: "OrderRiderSearches",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    DemandLevel = table.Column<string>(type: "text", nullable: true),
                    MaxRiders = table.Column<int>(type: "integer", nullable: false),
                    OrderId = table.Column<Guid>(type: "uuid", nullable: false),
                    RadiusInKm = table.Column<double>(type: "double precision", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_OrderRiderSearches", x => x.Id);
                });

            // The table name starts with a lower-case letter; because identifiers are quoted,
            // hand-written queries must use "phoneVerfications" exactly as written here. OTP and
            // PhoneNumber are nullable text while IsVerified and CreatedAt are required, and no
            // unique index limits the table to one row per phone number.
            migrationBuilder.CreateTable(
                name: "phoneVerfications",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    IsVerified = table.Column<bool>(type: "boolean", nullable: false),
                    OTP = table.Column<string>(type: "text", nullable: true),
                    PhoneNumber = table.Column<string>(type: "text", nullable: true),
                    UserSignupAs = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_phoneVerfications", x => x.Id);
                });

            // Third table in the all-boolean pattern, with Orders and PhoneNumber flags that
            // KitchenColumns lacks. As with the other two, UserId is neither a foreign key nor
            // unique, so nothing stops two rows for one user.
            migrationBuilder.CreateTable(
                name: "RiderColumns",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Email = table.Column<bool>(type: "boolean", nullable: false),
                    Name = table.Column<bool>(type: "boolean", nullable: false),
                    Orders = table.Column<bool>(type: "boolean", nullable: false),
                    Revenue = table.Column<bool>(type: "boolean", nullable: false),
                    UserId = table.Column<Guid>(type: "uuid", nullable: false),
                    formattedCreatedAt = table.Column<bool>(type: "boolean", nullable: false),
                    solvonoNumber = table.Column<bool>(type: "boolean", nullable: false),
                    PhoneNumber = table.Column<bool>(type: "boolean", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RiderColumns", x => x.Id);
                });

            // Must exist before Users, whose RoleId references it. CreatedBy is a nullable uuid
            // with no foreign key, and UpdatedAt is required even though the table has no
            // CreatedAt column.
            migrationBuilder.CreateTable(
                name: "Roles",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    CreatedBy = table.Column<Guid>(type: "uuid", nullable: true),
                    Name = table.Column<string>(type: "text", nullable: true),
                    IsActive = table.Column<bool>(type: "boolean", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Roles", x => x.Id);
                });

            // Nullable text fields plus ReturningVisitorsDays, a required integer. The schema does
            // not limit this table to a single row; if several rows exist, choosing among them is
            // left to whoever reads the table.
            migrationBuilder.CreateTable(
                name: "SolvonoInfos",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    About = table.Column<string>(type: "text", nullable: true),
                    AdminBaseURL = table.Column<string>(type: "text", nullable: true),
                    AdminURL = table.Column<string>(type: "text", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    License = table.Column<string>(type: "text", nullable: true),
                    Name = table.Column<string>(type: "text", nullable: true),
                    PlayStoreURL = table.Column<string>(type: "text", nullable: true),
                    ReturningVisitorsDays = table.Column<int>(type: "integer", nullable: false),
                    TermsConditions = table.Column<string>(type: "text", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SolvonoInfos", x => x.Id);
                });

            // SolvonoTaxes and SolvonoYearlyTaxes have the same shape, an Id and a numeric(18,2)
            // Amount, so an amount like 3.456 is stored as 3.46 in either table. Neither table has
            // a foreign key or a date column.
            migrationBuilder.CreateTable(
                name: "SolvonoTaxes",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Amount = table.Column<decimal>(type: "numeric(18,2)", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SolvonoTaxes", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "SolvonoYearlyTaxes",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Amount = table.Column<decimal>(type: "numeric(18,2)", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SolvonoYearlyTaxes", x => x.Id);
                });

            // Count is a required 32-bit integer, so it cannot exceed 2147483647. Term is nullable
            // and not unique, so two rows may hold the same term.
            migrationBuilder.CreateTable(
                name: "TopPicksLogs",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Count = table.Column<int>(type: "integer", nullable: false),
                    Term = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TopPicksLogs", x => x.Id);
                });

            // UserId is required but has no foreign key to Users and no unique index, so a row can
            // outlive its user and several rows may share one UserId.
            migrationBuilder.CreateTable(
                name: "UserDetails",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    City = table.Column<string>(type: "text", nullable: true),
                    Country = table.Column<string>(type: "text", nullable: true),
                    DeviceToken = table.Column<string>(type: "text", nullable: true),
                    Image = table.Column<string>(type: "text", nullable: true),
                    Phone = table.Column<string>(type: "text", nullable: true),
                    State = table.Column<string>(type: "text", nullable: true),
                    UserId = table.Column<Guid>(type: "uuid", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_UserDetails", x => x.Id);
                });

            // First table with a foreign key, so it must follow BillingPlans. The key cascades:
            // deleting a billing plan deletes all of its feature rows in the same statement, and
            // since nothing references BillingPlanFeatures, that cascade can never be blocked
            // further down.
            migrationBuilder.CreateTable(
                name: "BillingPlanFeatures",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    BillingPlanId = table.Column<Guid>(type: "uuid", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    Feature = table.Column<string>(type: "text", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_BillingPlanFeatures", x => x.Id);
                    table.ForeignKey(
                        name: "FK_BillingPlanFeatures_BillingPlans_BillingPlanId",
                        column: x => x.BillingPlanId,
                        principalTable: "BillingPlans",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The Lattitude and Longitude columns are double precision, so a value such as 51.5074
            // is stored as the nearest binary fraction, not an exact decimal. The rows carry no
            // sequence column, so the table itself keeps no order among the rows of one geofence.
            migrationBuilder.CreateTable(
                name: "Coordinates",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    GeofenceId = table.Column<Guid>(type: "uuid", nullable: false),
                    Lattitude = table.Column<double>(type: "double precision", nullable: false),
                    Longitude = table.Column<double>(type: "double precision", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Coordinates", x => x.Id);
                    // Cascade here means removing a geofence removes each of its coordinate rows.
                    // Nothing references Coordinates, so that cascade never meets a Restrict key
                    // and cannot fail for that reason.
                    table.ForeignKey(
                        name: "FK_Coordinates_Geofences_GeofenceId",
                        column: x => x.GeofenceId,
                        principalTable: "Geofences",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // From, To and Price are numeric(18,2), and the database checks neither that From is
            // below To nor that the ranges of one geofence avoid overlapping. CreatedBy is a
            // required uuid without a foreign key. GeofenceId is nullable, so a charge row may
            // belong to no geofence at all.
            migrationBuilder.CreateTable(
                name: "DeliveryDistanceCharges",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    CreatedBy = table.Column<Guid>(type: "uuid", nullable: false),
                    From = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                    GeofenceId = table.Column<Guid>(type: "uuid", nullable: true),
                    IsActive = table.Column<bool>(type: "boolean", nullable: false),
                    Price = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                    To = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DeliveryDistanceCharges", x => x.Id);
                    // Cascade on a nullable column: deleting a geofence removes the charge rows
                    // that name it, while rows whose GeofenceId is null are never touched by any
                    // geofence delete.
                    table.ForeignKey(
                        name: "FK_DeliveryDistanceCharges_Geofences_GeofenceId",
                        column: x => x.GeofenceId,
                        principalTable: "Geofences",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Links one role to one module with seven Is_ flags. Both parents must exist first, so
            // this comes after Modules and Roles. No unique index covers (RoleId, ModuleId), so
            // the same pair can be inserted twice and the database keeps both rows.
            migrationBuilder.CreateTable(
                name: "RoleModulePermissions",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    IsVerify_UnVerify = table.Column<bool>(type: "boolean", nullable: false),
                    Is_Accept_Reject = table.Column<bool>(type: "boolean", nullable: false),
                    Is_Active_InActive = table.Column<bool>(type: "boolean", nullable: false),
                    Is_Block_UnBlock = table.Column<bool>(type: "boolean", nullable: false),
                    Is_Create_Update = table.Column<bool>(type: "boolean", nullable: false),
                    Is_Delete = table.Column<bool>(type: "boolean", nullable: false),
                    Is_View = table.Column<bool>(type: "boolean", nullable: false),
                    ModuleId = table.Column<Guid>(type: "uuid", nullable: false),
                    RoleId = table.Column<Guid>(type: "uuid", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RoleModulePermissions", x => x.Id);
                    table.ForeignKey(
                        name: "FK_RoleModulePermissions_Modules_ModuleId",
                        column: x => x.ModuleId,
                        principalTable: "Modules",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a role cascades into its permission rows, but Users.RoleId below
                    // uses Restrict. So a role delete succeeds only when no user holds that role;
                    // when it does succeed, the permissions are removed in the same statement.
                    table.ForeignKey(
                        name: "FK_RoleModulePermissions_Roles_RoleId",
                        column: x => x.RoleId,
                        principalTable: "Roles",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Users is the principal for most later tables, so it comes after Roles and before
            // Customers, Kitchens, Riders and the rest. Nullable DateTime columns such as OtpTime
            // and RefreshTokenExpiryTime hold null until set. Status and RegistrationPlatform are
            // bare integers with no range check. Email has no unique index, so the database itself
            // does not reject two users with the same email.
            migrationBuilder.CreateTable(
                name: "Users",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    APIKey = table.Column<string>(type: "text", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    Currency = table.Column<string>(type: "text", nullable: true),
                    Email = table.Column<string>(type: "text", nullable: true),
                    EmailOtp = table.Column<string>(type: "text", nullable: true),
                    Is_EmailOtpVerified = table.Column<bool>(type: "boolean", nullable: false),
                    Is_FirstTime = table.Column<bool>(type: "boolean", nullable: false),
                    Is_SmsOtpVerified = table.Column<bool>(type: "boolean", nullable: false),
                    Name = table.Column<string>(type: "text", nullable: true),
                    OtpTime = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    Password = table.Column<string>(type: "text", nullable: true),
                    RefreshToken = table.Column<string>(type: "text", nullable: true),
                    RefreshTokenExpiryTime = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    RegistrationPlatform = table.Column<int>(type: "integer", nullable: false),
                    RoleId = table.Column<Guid>(type: "uuid", nullable: false),
                    Send_Email = table.Column<bool>(type: "boolean", nullable: false),
                    Send_Push = table.Column<bool>(type: "boolean", nullable: false),
                    Send_SMS = table.Column<bool>(type: "boolean", nullable: false),
                    SolvonoNumber = table.Column<string>(type: "text", nullable: true),
                    Status = table.Column<int>(type: "integer", nullable: false),
                    TimeZone = table.Column<string>(type: "text", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    FirstName = table.Column<string>(type: "text", nullable: true),
                    LastName = table.Column<string>(type: "text", nullable: true),
                    PhoneNumber = table.Column<string>(type: "text", nullable: true),
                    ProfileImageKey = table.Column<string>(type: "text", nullable: true),
                    ImageUrl = table.Column<string>(type: "text", nullable: true),
                    Rating = table.Column<double>(type: "double precision", nullable: true),
                    SmsOtp = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Users", x => x.Id);
                    // Restrict: a role cannot be deleted while any user references it. RoleId is
                    // also non-nullable, so every user must name an existing role at insert time,
                    // and at least one Roles row must be present before the first user can be
                    // inserted.
                    table.ForeignKey(
                        name: "FK_Users_Roles_RoleId",
                        column: x => x.RoleId,
                        principalTable: "Roles",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // ReferenceId is a nullable uuid with no foreign key, so it can hold any id and is
            // never checked. ReadAt is the only nullable timestamp here; Push and Status are
            // required integers.
            migrationBuilder.CreateTable(
                name: "AdminNotifications",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    Details = table.Column<string>(type: "text", nullable: true),
                    Push = table.Column<int>(type: "integer", nullable: false),
                    ReadAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    ReferenceId = table.Column<Guid>(type: "uuid", nullable: true),
                    Title = table.Column<string>(type: "text", nullable: true),
                    Type = table.Column<string>(type: "text", nullable: true),
                    UserId = table.Column<Guid>(type: "uuid", nullable: false),
                    Status = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AdminNotifications", x => x.Id);
                    // Restrict means a user who has admin notifications cannot be deleted until
                    // those notification rows are removed first.
                    table.ForeignKey(
                        name: "FK_AdminNotifications_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // A customer row hangs off Users through two keys with different delete rules: UserId
            // cascades while BlockById restricts. The UserId index created later is not unique, so
            // several customer rows may share one user, unlike Riders, whose UserId index is
            // unique.
            migrationBuilder.CreateTable(
                name: "Customers",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Biography = table.Column<string>(type: "text", nullable: true),
                    DeviceToken = table.Column<string>(type: "text", nullable: true),
                    Image = table.Column<string>(type: "text", nullable: true),
                    PhoneNumber = table.Column<string>(type: "text", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    UserId = table.Column<Guid>(type: "uuid", nullable: false),
                    BlockById = table.Column<Guid>(type: "uuid", nullable: true),
                    BlockReason = table.Column<string>(type: "text", nullable: true),
                    FirstName = table.Column<string>(type: "text", nullable: true),
                    MiddleName = table.Column<string>(type: "text", nullable: true),
                    LastName = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Customers", x => x.Id);
                    // BlockById restricts, so a user recorded as the blocker of any customer
                    // cannot be deleted while that value stays set. It is nullable, so customers
                    // nobody has blocked simply hold null here.
                    table.ForeignKey(
                        name: "FK_Customers_Users_BlockById",
                        column: x => x.BlockById,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Because UserId cascades, deleting a user also tries to delete that user's
                    // customer rows. The cascade fails if any Restrict key, such as
                    // Orders.CustomerId or FavouriteKitchens.CustomerId, still points at one of
                    // those customers, and then the whole user delete is rolled back with an
                    // error.
                    table.ForeignKey(
                        name: "FK_Customers_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Carries three keys to Users: UserId (cascade), and BlockById and VerifiedById (both
            // restrict). Commisiion is numeric(18,2), so 12.345 becomes 12.35. LongitudeLatitude
            // is a single text value rather than two numbers, so the database cannot compare or
            // index it as a position. DeliveryType is a required integer with no range check.
            migrationBuilder.CreateTable(
                name: "Kitchens",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Address = table.Column<string>(type: "text", nullable: true),
                    Address1 = table.Column<string>(type: "text", nullable: true),
                    Address2 = table.Column<string>(type: "text", nullable: true),
                    Apartment = table.Column<string>(type: "text", nullable: true),
                    ApprovalReason = table.Column<string>(type: "text", nullable: true),
                    AdditionalNotes = table.Column<string>(type: "text", nullable: true),
                    Biography = table.Column<string>(type: "text", nullable: true),
                    BlockById = table.Column<Guid>(type: "uuid", nullable: true),
                    BlockReason = table.Column<string>(type: "text", nullable: true),
                    City = table.Column<string>(type: "text", nullable: true),
                    Commisiion = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                    Country = table.Column<string>(type: "text", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    DeliveryType = table.Column<int>(type: "integer", nullable: false),
                    DeviceToken = table.Column<string>(type: "text", nullable: true),
                    DineIn = table.Column<bool>(type: "boolean", nullable: false),
                    FirstName = table.Column<string>(type: "text", nullable: true),
                    FoodHandlersPermit = table.Column<string>(type: "text", nullable: true),
                    FreeDelivery = table.Column<bool>(type: "boolean", nullable: false),
                    Image = table.Column<string>(type: "text", nullable: true),
                    IsAvailable = table.Column<bool>(type: "boolean", nullable: false),
                    LastName = table.Column<string>(type: "text", nullable: true),
                    License = table.Column<string>(type: "text", nullable: true),
                    LongitudeLatitude = table.Column<string>(type: "text", nullable: true),
                    Name = table.Column<string>(type: "text", nullable: true),
                    PhoneNumber = table.Column<string>(type: "text", nullable: true),
                    PostCode = table.Column<string>(type: "text", nullable: true),
                    SocialSecurityNumber = table.Column<string>(type: "text", nullable: true),
                    State = table.Column<string>(type: "text", nullable: true),
                    Street = table.Column<string>(type: "text", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    UserId = table.Column<Guid>(type: "uuid", nullable: false),
                    VerifiedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    VerifiedById = table.Column<Guid>(type: "uuid", nullable: true),
                    VerifiedReason = table.Column<string>(type: "text", nullable: true),
                    MiddleName = table.Column<string>(type: "text", nullable: true),
                    Has_OnlinePayment = table.Column<bool>(type: "boolean", nullable: false),
                    Has_CashPayment = table.Column<bool>(type: "boolean", nullable: false),
                    Language = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Kitchens", x => x.Id);
                    table.ForeignKey(
                        name: "FK_Kitchens_Users_BlockById",
                        column: x => x.BlockById,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Deleting the owning user cascades here and, from Kitchens, further into
                    // Categories, Deals, kitchenDocuments, KitchenImages, KitchenTimings, Refunds
                    // and both chat tables. Any Restrict reference along the way, such as
                    // Orders.KitchenId, FavouriteKitchens.KitchenId or FoodItems under a category,
                    // stops the whole chain and the user delete fails.
                    table.ForeignKey(
                        name: "FK_Kitchens_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // VerifiedById, like BlockById, restricts: a user recorded as verifier or
                    // blocker of some kitchen cannot be deleted while those kitchen rows still
                    // name them; both columns are nullable and hold null until set.
                    table.ForeignKey(
                        name: "FK_Kitchens_Users_VerifiedById",
                        column: x => x.VerifiedById,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // ExpiryDate is a nullable timestamp and CardType a required integer. UserId restricts
            // user deletes, and its index is not unique, so one user may have many payment
            // methods.
            migrationBuilder.CreateTable(
                name: "PaymentMethods",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    CardNumber = table.Column<string>(type: "text", nullable: true),
                    CardType = table.Column<int>(type: "integer", nullable: false),
                    ExpiryDate = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    PaymentMethodId = table.Column<string>(type: "text", nullable: true),
                    UserId = table.Column<Guid>(type: "uuid", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    CardHolderName = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PaymentMethods", x => x.Id);
                    table.ForeignKey(
                        name: "FK_PaymentMethods_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Like Kitchens, Riders has three keys to Users, but its UserId gets a unique index
            // further down, so each user has at most one rider row. OrderPickIds is plain text, so
            // any ids kept in it are outside every foreign key check. PickTime and VerifiedAt are
            // nullable timestamps.
            migrationBuilder.CreateTable(
                name: "Riders",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Address = table.Column<string>(type: "text", nullable: true),
                    Address1 = table.Column<string>(type: "text", nullable: true),
                    Address2 = table.Column<string>(type: "text", nullable: true),
                    Apartment = table.Column<string>(type: "text", nullable: true),
                    Back = table.Column<string>(type: "text", nullable: true),
                    Biography = table.Column<string>(type: "text", nullable: true),
                    BlockById = table.Column<Guid>(type: "uuid", nullable: true),
                    City = table.Column<string>(type: "text", nullable: true),
                    Country = table.Column<string>(type: "text", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    DeviceToken = table.Column<string>(type: "text", nullable: true),
                    FirstName = table.Column<string>(type: "text", nullable: true),
                    FoodHandlersPermit = table.Column<string>(type: "text", nullable: true),
                    Front = table.Column<string>(type: "text", nullable: true),
                    Image = table.Column<string>(type: "text", nullable: true),
                    InsuranceCard = table.Column<string>(type: "text", nullable: true),
                    IsAvailable = table.Column<bool>(type: "boolean", nullable: false),
                    IsInsuredBy = table.Column<string>(type: "text", nullable: true),
                    Is_Online = table.Column<bool>(type: "boolean", nullable: false),
                    LastName = table.Column<string>(type: "text", nullable: true),
                    LongitudeLatitude = table.Column<string>(type: "text", nullable: true),
                    MiddleName = table.Column<string>(type: "text", nullable: true),
                    OrderPickIds = table.Column<string>(type: "text", nullable: true),
                    PhoneNumber = table.Column<string>(type: "text", nullable: true),
                    PostCode = table.Column<string>(type: "text", nullable: true),
                    Shift = table.Column<string>(type: "text", nullable: true),
                    SocialSecurityNumber = table.Column<string>(type: "text", nullable: true),
                    State = table.Column<string>(type: "text", nullable: true),
                    Street = table.Column<string>(type: "text", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    UserId = table.Column<Guid>(type: "uuid", nullable: false),
                    VerifiedById = table.Column<Guid>(type: "uuid", nullable: true),
                    PickTime = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    ApprovalReason = table.Column<string>(type: "text", nullable: true),
                    BlockReason = table.Column<string>(type: "text", nullable: true),
                    VerifiedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    VerifiedReason = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Riders", x => x.Id);
                    table.ForeignKey(
                        name: "FK_Riders_Users_BlockById",
                        column: x => x.BlockById,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Cascade: deleting a user removes the rider row, which in turn deletes its
                    // RiderVehicles. The delete still fails while any Restrict reference remains,
                    // such as Orders.RiderId, RiderDocuments, RiderComplaints,
                    // RiderAvailabilityLogs, the two rider review tables or AppRiderNotifications.
                    table.ForeignKey(
                        name: "FK_Riders_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_Riders_Users_VerifiedById",
                        column: x => x.VerifiedById,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // UserId is restricted here and uniquely indexed below, so a user has at most one row
            // in this table and cannot be deleted while that row exists. StripeAccountId is
            // nullable text.
            migrationBuilder.CreateTable(
                name: "StripeAccounts",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    StripeAccountId = table.Column<string>(type: "text", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    UserId = table.Column<Guid>(type: "uuid", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_StripeAccounts", x => x.Id);
                    table.ForeignKey(
                        name: "FK_StripeAccounts_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Percentage is numeric(18,2), so 8.875 is stored as 8.88. IsActive is required with
            // no default, and nothing limits a user to a single active tax row.
            migrationBuilder.CreateTable(
                name: "Taxes",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    IsActive = table.Column<bool>(type: "boolean", nullable: false),
                    Name = table.Column<string>(type: "text", nullable: true),
                    Percentage = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                    UserId = table.Column<Guid>(type: "uuid", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Taxes", x => x.Id);
                    table.ForeignKey(
                        name: "FK_Taxes_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Balance is numeric(18,2) with no check, so the database accepts a negative balance.
            // The unique index on UserId created later allows one wallet per user, and
            // WalletTransactions restricts deleting any wallet that has transactions.
            migrationBuilder.CreateTable(
                name: "Wallets",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Balance = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    IsActive = table.Column<bool>(type: "boolean", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    UserId = table.Column<Guid>(type: "uuid", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Wallets", x => x.Id);
                    table.ForeignKey(
                        name: "FK_Wallets_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Cascades from Customers, so a customer's addresses are removed with the customer.
            // IsDefault is a plain flag, and nothing stops two default addresses for one customer.
            // It must precede Orders, whose CustomerAddressId points here.
            migrationBuilder.CreateTable(
                name: "CustomerAddresses",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    CustomerId = table.Column<Guid>(type: "uuid", nullable: false),
                    IsDefault = table.Column<bool>(type: "boolean", nullable: false),
                    LongitudeLatitude = table.Column<string>(type: "text", nullable: true),
                    Address = table.Column<string>(type: "text", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    Street = table.Column<string>(type: "text", nullable: true),
                    Apartment = table.Column<string>(type: "text", nullable: true),
                    PostCode = table.Column<string>(type: "text", nullable: true),
                    City = table.Column<string>(type: "text", nullable: true),
                    State = table.Column<string>(type: "text", nullable: true),
                    Country = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CustomerAddresses", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CustomerAddresses_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // KitchenId is nullable and its foreign key passes no onDelete, while UserId
            // restricts. StartDate and EndDate are both required, but the database does not check
            // that StartDate comes before EndDate.
            migrationBuilder.CreateTable(
                name: "Banners",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    Filename = table.Column<string>(type: "text", nullable: true),
                    Image = table.Column<string>(type: "text", nullable: true),
                    KitchenId = table.Column<Guid>(type: "uuid", nullable: true),
                    StartDate = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    Status = table.Column<int>(type: "integer", nullable: false),
                    Title = table.Column<string>(type: "text", nullable: true),
                    UserId = table.Column<Guid>(type: "uuid", nullable: false),
                    Description = table.Column<string>(type: "text", nullable: true),
                    EndDate = table.Column<DateTime>(type: "timestamp without time zone", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Banners", x => x.Id);
                    // Without an onDelete argument, EF Core creates the key as NO ACTION. In
                    // PostgreSQL this also rejects deleting a kitchen that a banner still names;
                    // unlike RESTRICT, the check runs at the end of the statement rather than at
                    // once. Banners whose KitchenId is null are never checked.
                    table.ForeignKey(
                        name: "FK_Banners_Kitchens_KitchenId",
                        column: x => x.KitchenId,
                        principalTable: "Kitchens",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_Banners_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Cascades from Kitchens but is itself the principal of FoodItems with Restrict. So a
            // kitchen delete that reaches a category still holding food items fails, and the whole
            // delete rolls back.
            migrationBuilder.CreateTable(
                name: "Categories",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    Image = table.Column<string>(type: "text", nullable: true),
                    KitchenId = table.Column<Guid>(type: "uuid", nullable: false),
                    Name = table.Column<string>(type: "text", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Categories", x => x.Id);
                    table.ForeignKey(
                        name: "FK_Categories_Kitchens_KitchenId",
                        column: x => x.KitchenId,
                        principalTable: "Kitchens",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // From and To are full timestamps while SheduleFrom and SheduleTo are interval values;
            // 18:30 is stored as an interval of 18 hours 30 minutes. The database checks neither
            // From before To nor SheduleFrom before SheduleTo. Discount is numeric(18,2) and
            // DiscountType an integer, with no rule tying the two together.
            migrationBuilder.CreateTable(
                name: "Deals",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Discount = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                    DiscountType = table.Column<int>(type: "integer", nullable: false),
                    From = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    Image = table.Column<string>(type: "text", nullable: true),
                    IsActive = table.Column<bool>(type: "boolean", nullable: false),
                    IsFreeDelivery = table.Column<bool>(type: "boolean", nullable: false),
                    ItemAvailability = table.Column<int>(type: "integer", nullable: false),
                    KitchenId = table.Column<Guid>(type: "uuid", nullable: false),
                    Name = table.Column<string>(type: "text", nullable: true),
                    SheduleFrom = table.Column<TimeSpan>(type: "interval", nullable: false),
                    SheduleTo = table.Column<TimeSpan>(type: "interval", nullable: false),
                    To = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Deals", x => x.Id);
                    table.ForeignKey(
                        name: "FK_Deals_Kitchens_KitchenId",
                        column: x => x.KitchenId,
                        principalTable: "Kitchens",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Both keys restrict, so a customer or kitchen with favourites cannot be deleted until
            // those rows go. No unique index covers (CustomerId, KitchenId), so the same pair can
            // be stored twice.
            migrationBuilder.CreateTable(
                name: "FavouriteKitchens",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    CustomerId = table.Column<Guid>(type: "uuid", nullable: false),
                    KitchenId = table.Column<Guid>(type: "uuid", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_FavouriteKitchens", x => x.Id);
                    table.ForeignKey(
                        name: "FK_FavouriteKitchens_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_FavouriteKitchens_Kitchens_KitchenId",
                        column: x => x.KitchenId,
                        principalTable: "Kitchens",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Same two restricting keys as FavouriteKitchens, and no text, date or status column
            // of its own, so each row only links a customer to a kitchen.
            migrationBuilder.CreateTable(
                name: "KitchenComplaints",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    CustomerId = table.Column<Guid>(type: "uuid", nullable: false),
                    KitchenId = table.Column<Guid>(type: "uuid", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_KitchenComplaints", x => x.Id);
                    table.ForeignKey(
                        name: "FK_KitchenComplaints_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_KitchenComplaints_Kitchens_KitchenId",
                        column: x => x.KitchenId,
                        principalTable: "Kitchens",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // CustomerId here references Users, not Customers, so it holds a user id. Deleting the
            // kitchen cascades into the chat and then into its history rows, while deleting the
            // referenced user is restricted.
            migrationBuilder.CreateTable(
                name: "KitchenCustomerChats",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    ChatDeleteFor = table.Column<int>(type: "integer", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    CustomerId = table.Column<Guid>(type: "uuid", nullable: false),
                    KitchenId = table.Column<Guid>(type: "uuid", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_KitchenCustomerChats", x => x.Id);
                    table.ForeignKey(
                        name: "FK_KitchenCustomerChats_Kitchens_KitchenId",
                        column: x => x.KitchenId,
                        principalTable: "Kitchens",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_KitchenCustomerChats_Users_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Lower-case table name, so hand-written SQL must quote "kitchenDocuments" exactly.
            // Rows cascade away with their kitchen; Path is nullable.
            migrationBuilder.CreateTable(
                name: "kitchenDocuments",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    KitchenId = table.Column<Guid>(type: "uuid", nullable: false),
                    Path = table.Column<string>(type: "text", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_kitchenDocuments", x => x.Id);
                    table.ForeignKey(
                        name: "FK_kitchenDocuments_Kitchens_KitchenId",
                        column: x => x.KitchenId,
                        principalTable: "Kitchens",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Same shape as kitchenDocuments and likewise cascades with its kitchen, unlike
            // FoodItem_Images, which restricts deletes of its food item.
            migrationBuilder.CreateTable(
                name: "KitchenImages",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    KitchenId = table.Column<Guid>(type: "uuid", nullable: false),
                    Path = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_KitchenImages", x => x.Id);
                    table.ForeignKey(
                        name: "FK_KitchenImages_Kitchens_KitchenId",
                        column: x => x.KitchenId,
                        principalTable: "Kitchens",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // RiderId references Users.Id, not Riders.Id, so it takes a user id. Deleting that
            // user is restricted while the chat exists, while deleting the kitchen cascades
            // through the chat into KitchenRiderChatHistories.
            migrationBuilder.CreateTable(
                name: "KitchenRiderChats",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    ChatDeleteFor = table.Column<int>(type: "integer", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    KitchenId = table.Column<Guid>(type: "uuid", nullable: false),
                    RiderId = table.Column<Guid>(type: "uuid", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_KitchenRiderChats", x => x.Id);
                    table.ForeignKey(
                        name: "FK_KitchenRiderChats_Kitchens_KitchenId",
                        column: x => x.KitchenId,
                        principalTable: "Kitchens",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_KitchenRiderChats_Users_RiderId",
                        column: x => x.RiderId,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // OpeningTime and ClosingTime are intervals, so a 09:00 to 17:30 row stores 9 hours
            // and 17 hours 30 minutes, and a closing value below the opening value is not
            // rejected. SpecificDate and DayOfWeek are both nullable with no check, so a row may
            // carry either, both or neither. KitchenTimingType is a required integer.
            migrationBuilder.CreateTable(
                name: "KitchenTimings",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    KitchenId = table.Column<Guid>(type: "uuid", nullable: false),
                    SpecificDate = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    KitchenTimingType = table.Column<int>(type: "integer", nullable: false),
                    OpeningTime = table.Column<TimeSpan>(type: "interval", nullable: false),
                    ClosingTime = table.Column<TimeSpan>(type: "interval", nullable: false),
                    DayOfWeek = table.Column<int>(type: "integer", nullable: true),
                    Status = table.Column<bool>(type: "boolean", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_KitchenTimings", x => x.Id);
                    table.ForeignKey(
                        name: "FK_KitchenTimings_Kitchens_KitchenId",
                        column: x => x.KitchenId,
                        principalTable: "Kitchens",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // DiscountPercentage is plain numeric with no precision, so 12.345 keeps all three
            // decimals, while Discount and MinBasketValue are rounded to two. KitchenId is
            // nullable and UserId required. PromoCode has no unique index, so two promotions may
            // share a code. PromoQuantity is a required integer with no lower bound.
            migrationBuilder.CreateTable(
                name: "Promotions",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    CodeName = table.Column<string>(type: "text", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    Discount = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                    DiscountPercentage = table.Column<decimal>(type: "numeric", nullable: false),
                    EndDate = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    KitchenId = table.Column<Guid>(type: "uuid", nullable: true),
                    MinBasketValue = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                    PictureUri = table.Column<string>(type: "text", nullable: true),
                    PromoCode = table.Column<string>(type: "text", nullable: true),
                    Status = table.Column<int>(type: "integer", nullable: false),
                    Title = table.Column<string>(type: "text", nullable: true),
                    UserId = table.Column<Guid>(type: "uuid", nullable: false),
                    ForUsers = table.Column<int>(type: "integer", nullable: false),
                    StartDate = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    Description = table.Column<string>(type: "text", nullable: true),
                    Is_Percentage = table.Column<bool>(type: "boolean", nullable: false),
                    PromoQuantity = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Promotions", x => x.Id);
                    // Restrict on both keys: a kitchen or user named by a promotion cannot be
                    // deleted. Because Kitchens hangs off Users with a cascading key, a promotion
                    // on a kitchen also blocks deleting that kitchen's owning user.
                    table.ForeignKey(
                        name: "FK_Promotions_Kitchens_KitchenId",
                        column: x => x.KitchenId,
                        principalTable: "Kitchens",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Promotions_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // ActiveOrders and PendingOrder are numeric(18,2), so values like 2.5 are kept as
            // 2.50. Rows cascade away with their kitchen.
            migrationBuilder.CreateTable(
                name: "Refunds",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    ActiveOrders = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    KitchenId = table.Column<Guid>(type: "uuid", nullable: false),
                    PendingOrder = table.Column<decimal>(type: "numeric(18,2)", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Refunds", x => x.Id);
                    table.ForeignKey(
                        name: "FK_Refunds_Kitchens_KitchenId",
                        column: x => x.KitchenId,
                        principalTable: "Kitchens",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Rows reference Riders with Restrict, so a rider with any availability log cannot be
            // deleted, and neither can that rider's user through the cascade. StatusChangedAt is
            // required, and only RiderId is indexed later.
            migrationBuilder.CreateTable(
                name: "RiderAvailabilityLogs",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    IsOnline = table.Column<bool>(type: "boolean", nullable: false),
                    RiderId = table.Column<Guid>(type: "uuid", nullable: false),
                    StatusChangedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RiderAvailabilityLogs", x => x.Id);
                    table.ForeignKey(
                        name: "FK_RiderAvailabilityLogs_Riders_RiderId",
                        column: x => x.RiderId,
                        principalTable: "Riders",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Same two restricting keys as KitchenComplaints, but pointing at Riders, and this
            // table adds a required CreatedAt and an integer Status.
            migrationBuilder.CreateTable(
                name: "RiderComplaints",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    CustomerId = table.Column<Guid>(type: "uuid", nullable: false),
                    RiderId = table.Column<Guid>(type: "uuid", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    Status = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RiderComplaints", x => x.Id);
                    table.ForeignKey(
                        name: "FK_RiderComplaints_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_RiderComplaints_Riders_RiderId",
                        column: x => x.RiderId,
                        principalTable: "Riders",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Restricts Riders, whereas kitchenDocuments cascades from Kitchens; a rider's
            // documents must be removed before the rider, or before the user that cascades into
            // the rider.
            migrationBuilder.CreateTable(
                name: "RiderDocuments",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    Image = table.Column<string>(type: "text", nullable: true),
                    RiderId = table.Column<Guid>(type: "uuid", nullable: false),
                    Title = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RiderDocuments", x => x.Id);
                    table.ForeignKey(
                        name: "FK_RiderDocuments_Riders_RiderId",
                        column: x => x.RiderId,
                        principalTable: "Riders",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // The only table under Riders whose key cascades, so vehicles go with their rider.
            // IsInsuranceCompleted and IsLisenceCompleted are required flags, and VehicalType and
            // Status are integers with no range check. The RiderId index is not unique, so a rider
            // can hold several vehicles.
            migrationBuilder.CreateTable(
                name: "RiderVehicles",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    RiderId = table.Column<Guid>(type: "uuid", nullable: false),
                    VehicalType = table.Column<int>(type: "integer", nullable: false),
                    VehicleModel = table.Column<string>(type: "text", nullable: true),
                    VehicleNumber = table.Column<string>(type: "text", nullable: true),
                    LicenseNumber = table.Column<string>(type: "text", nullable: true),
                    VehicleArea = table.Column<string>(type: "text", nullable: true),
                    VehicleImageKey = table.Column<string>(type: "text", nullable: true),
                    IsInsuranceCompleted = table.Column<bool>(type: "boolean", nullable: false),
                    IsLisenceCompleted = table.Column<bool>(type: "boolean", nullable: false),
                    Status = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RiderVehicles", x => x.Id);
                    table.ForeignKey(
                        name: "FK_RiderVehicles_Riders_RiderId",
                        column: x => x.RiderId,
                        principalTable: "Riders",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Depends on Categories with Restrict. Discount and GstTaxPercentage are
            // numeric(18,2), so a rate of 17.255 becomes 17.26. Keywords and Ingredients are
            // single text values held on this row, with no foreign key to the Keywords table.
            migrationBuilder.CreateTable(
                name: "FoodItems",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    CategoryId = table.Column<Guid>(type: "uuid", nullable: false),
                    Description = table.Column<string>(type: "text", nullable: true),
                    Discount = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                    GstTaxPercentage = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                    Ingredients = table.Column<string>(type: "text", nullable: true),
                    Is_OutofStock = table.Column<bool>(type: "boolean", nullable: false),
                    Name = table.Column<string>(type: "text", nullable: true),
                    Status = table.Column<int>(type: "integer", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    DiscountType = table.Column<int>(type: "integer", nullable: false),
                    Is_FreeDelivery = table.Column<bool>(type: "boolean", nullable: false),
                    ItemAvailability = table.Column<int>(type: "integer", nullable: false),
                    Keywords = table.Column<string>(type: "text", nullable: true),
                    MenuType = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_FoodItems", x => x.Id);
                    // This Restrict is what stops a cascading kitchen delete from removing food
                    // items: a category that still has food items cannot be deleted, directly or
                    // through its kitchen.
                    table.ForeignKey(
                        name: "FK_FoodItems_Categories_CategoryId",
                        column: x => x.CategoryId,
                        principalTable: "Categories",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // FoodSizeVariantId has no foreign key, so it is not checked against SizeVariants.
            // DealId restricts, so a deal reached by a cascading kitchen delete blocks that delete
            // while it still has DealFoods rows.
            migrationBuilder.CreateTable(
                name: "DealFoods",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    DealId = table.Column<Guid>(type: "uuid", nullable: false),
                    FoodSizeVariantId = table.Column<Guid>(type: "uuid", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DealFoods", x => x.Id);
                    table.ForeignKey(
                        name: "FK_DealFoods_Deals_DealId",
                        column: x => x.DealId,
                        principalTable: "Deals",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Message rows cascade with their chat, so a kitchen delete flows from Kitchens to
            // KitchenCustomerChats to here. Mode and ChatDeleteFor are integers with no range
            // check.
            migrationBuilder.CreateTable(
                name: "KitchenCustomerChatHistories",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    ChatDeleteFor = table.Column<int>(type: "integer", nullable: false),
                    KitchenCustomerChatId = table.Column<Guid>(type: "uuid", nullable: false),
                    Message = table.Column<string>(type: "text", nullable: true),
                    Mode = table.Column<int>(type: "integer", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_KitchenCustomerChatHistories", x => x.Id);
                    // The constraint name ends with a tilde because the full name would exceed
                    // PostgreSQL's 63-character identifier limit, so EF Core shortens it. A later
                    // migration that drops or alters this key must use this exact shortened
                    // string.
                    table.ForeignKey(
                        name: "FK_KitchenCustomerChatHistories_KitchenCustomerChats_KitchenCu~",
                        column: x => x.KitchenCustomerChatId,
                        principalTable: "KitchenCustomerChats",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Mirrors KitchenCustomerChatHistories for rider chats: rows cascade from
            // KitchenRiderChats, which cascades from Kitchens, and the foreign key name is
            // shortened with a tilde for the same length limit.
            migrationBuilder.CreateTable(
                name: "KitchenRiderChatHistories",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    ChatDeleteFor = table.Column<int>(type: "integer", nullable: false),
                    KitchenRiderChatId = table.Column<Guid>(type: "uuid", nullable: false),
                    Message = table.Column<string>(type: "text", nullable: true),
                    Mode = table.Column<int>(type: "integer", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_KitchenRiderChatHistories", x => x.Id);
                    table.ForeignKey(
                        name: "FK_KitchenRiderChatHistories_KitchenRiderChats_KitchenRiderCha~",
                        column: x => x.KitchenRiderChatId,
                        principalTable: "KitchenRiderChats",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Both keys restrict, and no unique index covers (CustomerId, PromotionId), so the
            // database lets a customer claim the same promotion more than once.
            migrationBuilder.CreateTable(
                name: "ClaimedPromotions",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    CustomerId = table.Column<Guid>(type: "uuid", nullable: false),
                    PromotionId = table.Column<Guid>(type: "uuid", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ClaimedPromotions", x => x.Id);
                    table.ForeignKey(
                        name: "FK_ClaimedPromotions_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_ClaimedPromotions_Promotions_PromotionId",
                        column: x => x.PromotionId,
                        principalTable: "Promotions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Must follow CustomerAddresses, Customers, Kitchens, Promotions and Riders, all named
            // by its foreign keys. Money columns mix numeric(18,2) (SubTotal, GrandTotal,
            // DeliveryFee, Discount) with unbounded numeric (Amount, CustomerCharges,
            // RiderRevenueFromOrder), so 10.005 is kept as is in Amount but stored as 10.01 in
            // GrandTotal. No constraint ties any total to the others. DealId is a nullable uuid
            // without a foreign key.
            migrationBuilder.CreateTable(
                name: "Orders",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    CustomerAddressId = table.Column<Guid>(type: "uuid", nullable: true),
                    CustomerId = table.Column<Guid>(type: "uuid", nullable: false),
                    DeletedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    DeliveryFee = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                    Discount = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                    GrandTotal = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                    InvoiceNo = table.Column<string>(type: "text", nullable: true),
                    KitchenFeePercentage = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                    KitchenId = table.Column<Guid>(type: "uuid", nullable: false),
                    PromotionId = table.Column<Guid>(type: "uuid", nullable: true),
                    RiderFeePercentage = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                    RiderId = table.Column<Guid>(type: "uuid", nullable: true),
                    ServiceFeePercentage = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                    Status = table.Column<int>(type: "integer", nullable: false),
                    SubTotal = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                    CookingTime = table.Column<int>(type: "integer", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    CancelReason = table.Column<string>(type: "text", nullable: true),
                    DealId = table.Column<Guid>(type: "uuid", nullable: true),
                    DeliverBy = table.Column<int>(type: "integer", nullable: false),
                    PaymentOption = table.Column<string>(type: "text", nullable: true),
                    SpecialInstructions = table.Column<string>(type: "text", nullable: true),
                    TrackingCode = table.Column<string>(type: "text", nullable: true),
                    Amount = table.Column<decimal>(type: "numeric", nullable: false),
                    CustomerCharges = table.Column<decimal>(type: "numeric", nullable: false),
                    OrderRating = table.Column<double>(type: "double precision", nullable: true),
                    OrderReview = table.Column<string>(type: "text", nullable: true),
                    OrderReviewImages = table.Column<string>(type: "text", nullable: true),
                    AssignedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    AssignTimeoutMinutes = table.Column<int>(type: "integer", nullable: false),
                    ReportResolvedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    OrderCompletionTime = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    DeliveredImage = table.Column<string>(type: "text", nullable: true),
                    OutForDeiveryTime = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    RiderRevenueFromOrder = table.Column<decimal>(type: "numeric", nullable: false),
                    RejectReason = table.Column<string>(type: "text", nullable: true),
                    CancelledBy = table.Column<int>(type: "integer", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Orders", x => x.Id);
                    // SetNull needs CustomerAddressId to be nullable, which it is. Deleting an
                    // address, directly or through a cascade, clears the link instead of failing:
                    // if orders A and B point at address X, deleting X leaves both with a null
                    // CustomerAddressId. A customer delete still fails while orders exist, because
                    // of the next key.
                    table.ForeignKey(
                        name: "FK_Orders_CustomerAddresses_CustomerAddressId",
                        column: x => x.CustomerAddressId,
                        principalTable: "CustomerAddresses",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // Restrict: a customer with any order cannot be deleted, and neither can the
                    // user whose cascade would reach that customer.
                    table.ForeignKey(
                        name: "FK_Orders_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // A kitchen with orders likewise cannot be deleted, so the kitchen cascade
                    // started by a user delete stops here too.
                    table.ForeignKey(
                        name: "FK_Orders_Kitchens_KitchenId",
                        column: x => x.KitchenId,
                        principalTable: "Kitchens",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // No onDelete, so NO ACTION: a promotion used by an order cannot be deleted.
                    // PromotionId is nullable, and orders without a promotion simply hold null.
                    table.ForeignKey(
                        name: "FK_Orders_Promotions_PromotionId",
                        column: x => x.PromotionId,
                        principalTable: "Promotions",
                        principalColumn: "Id");
                    // RiderId is nullable, so an order can exist before a rider is set; once set,
                    // that rider cannot be deleted while the order remains.
                    table.ForeignKey(
                        name: "FK_Orders_Riders_RiderId",
                        column: x => x.RiderId,
                        principalTable: "Riders",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Both keys restrict, so favourites block deleting the customer or the food item. No
            // unique index covers (CustomerId, FoodItemId), so one pair can be stored twice.
            migrationBuilder.CreateTable(
                name: "FavouriteFoods",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    CustomerId = table.Column<Guid>(type: "uuid", nullable: false),
                    FoodItemId = table.Column<Guid>(type: "uuid", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_FavouriteFoods", x => x.Id);
                    table.ForeignKey(
                        name: "FK_FavouriteFoods_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_FavouriteFoods_FoodItems_FoodItemId",
                        column: x => x.FoodItemId,
                        principalTable: "FoodItems",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Unlike OrderFoodItemImages, this table has its own Id, a nullable Path and a foreign
            // key to FoodItems that restricts deleting a food item that still has images.
            migrationBuilder.CreateTable(
                name: "FoodItem_Images",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    FoodItemId = table.Column<Guid>(type: "uuid", nullable: false),
                    Path = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_FoodItem_Images", x => x.Id);
                    table.ForeignKey(
                        name: "FK_FoodItem_Images_FoodItems_FoodItemId",
                        column: x => x.FoodItemId,
                        principalTable: "FoodItems",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // HasPrice and IsRequired are required flags and SectionType is free text. Sections
            // restrict deletes of their food item, and FoodItemSectionOptions in turn restricts
            // deletes of a section, so removal runs options, then sections, then the item.
            migrationBuilder.CreateTable(
                name: "FoodItemSections",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    FoodItemId = table.Column<Guid>(type: "uuid", nullable: false),
                    HasPrice = table.Column<bool>(type: "boolean", nullable: false),
                    IsRequired = table.Column<bool>(type: "boolean", nullable: false),
                    SectionType = table.Column<string>(type: "text", nullable: true),
                    Title = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_FoodItemSections", x => x.Id);
                    table.ForeignKey(
                        name: "FK_FoodItemSections_FoodItems_FoodItemId",
                        column: x => x.FoodItemId,
                        principalTable: "FoodItems",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Amount is numeric(18,2). No table references SizeVariants by foreign key:
            // OrderFoodItems.SizeVariantId and DealFoods.FoodSizeVariantId are unchecked uuids, so
            // a variant can be deleted while orders or deals still name it.
            migrationBuilder.CreateTable(
                name: "SizeVariants",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Amount = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                    FoodItemId = table.Column<Guid>(type: "uuid", nullable: false),
                    Name = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SizeVariants", x => x.Id);
                    table.ForeignKey(
                        name: "FK_SizeVariants_FoodItems_FoodItemId",
                        column: x => x.FoodItemId,
                        principalTable: "FoodItems",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // OrderId is nullable with Restrict, so notifications without an order are allowed
            // while an order that has notifications cannot be deleted. IsRead is required with no
            // default.
            migrationBuilder.CreateTable(
                name: "AppCustomerNotifications",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    CustomerId = table.Column<Guid>(type: "uuid", nullable: false),
                    Details = table.Column<string>(type: "text", nullable: true),
                    OrderId = table.Column<Guid>(type: "uuid", nullable: true),
                    Push = table.Column<int>(type: "integer", nullable: false),
                    Title = table.Column<string>(type: "text", nullable: true),
                    Type = table.Column<string>(type: "text", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    IsRead = table.Column<bool>(type: "boolean", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AppCustomerNotifications", x => x.Id);
                    table.ForeignKey(
                        name: "FK_AppCustomerNotifications_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_AppCustomerNotifications_Orders_OrderId",
                        column: x => x.OrderId,
                        principalTable: "Orders",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Has more target fields than the other notification tables, but only KitchenId and
            // OrderId are foreign keys; TargetId and DestinationId are unchecked nullable uuids.
            // Is_Read and ModifiedAt are required.
            migrationBuilder.CreateTable(
                name: "AppKitchenNotifications",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    Details = table.Column<string>(type: "text", nullable: true),
                    KitchenId = table.Column<Guid>(type: "uuid", nullable: false),
                    OrderId = table.Column<Guid>(type: "uuid", nullable: true),
                    Push = table.Column<int>(type: "integer", nullable: false),
                    Title = table.Column<string>(type: "text", nullable: true),
                    Type = table.Column<string>(type: "text", nullable: true),
                    Is_Read = table.Column<bool>(type: "boolean", nullable: false),
                    ImageUrl = table.Column<string>(type: "text", nullable: true),
                    TargetUrl = table.Column<string>(type: "text", nullable: true),
                    TargetId = table.Column<Guid>(type: "uuid", nullable: true),
                    TargetType = table.Column<string>(type: "text", nullable: true),
                    Url = table.Column<string>(type: "text", nullable: true),
                    Channel = table.Column<string>(type: "text", nullable: true),
                    DestinationType = table.Column<string>(type: "text", nullable: true),
                    DestinationId = table.Column<Guid>(type: "uuid", nullable: true),
                    ModifiedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AppKitchenNotifications", x => x.Id);
                    table.ForeignKey(
                        name: "FK_AppKitchenNotifications_Kitchens_KitchenId",
                        column: x => x.KitchenId,
                        principalTable: "Kitchens",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_AppKitchenNotifications_Orders_OrderId",
                        column: x => x.OrderId,
                        principalTable: "Orders",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Same pattern as AppCustomerNotifications but keyed to Riders; both keys restrict, so
            // a rider or an order with notifications cannot be deleted.
            migrationBuilder.CreateTable(
                name: "AppRiderNotifications",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    Details = table.Column<string>(type: "text", nullable: true),
                    OrderId = table.Column<Guid>(type: "uuid", nullable: true),
                    Push = table.Column<int>(type: "integer", nullable: false),
                    RiderId = table.Column<Guid>(type: "uuid", nullable: false),
                    Title = table.Column<string>(type: "text", nullable: true),
                    Type = table.Column<string>(type: "text", nullable: true),
                    IsRead = table.Column<bool>(type: "boolean", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AppRiderNotifications", x => x.Id);
                    table.ForeignKey(
                        name: "FK_AppRiderNotifications_Orders_OrderId",
                        column: x => x.OrderId,
                        principalTable: "Orders",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_AppRiderNotifications_Riders_RiderId",
                        column: x => x.RiderId,
                        principalTable: "Riders",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // OrderId is nullable but gets a unique index later, so an order can have at most one
            // review here, while any number of reviews may have a null OrderId, because PostgreSQL
            // unique indexes treat nulls as distinct. Rating is an integer without a range check,
            // so 0 or 6 is accepted.
            migrationBuilder.CreateTable(
                name: "CustomerOrderReviews",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    CustomerId = table.Column<Guid>(type: "uuid", nullable: false),
                    IsReported = table.Column<bool>(type: "boolean", nullable: false),
                    KitchenId = table.Column<Guid>(type: "uuid", nullable: true),
                    OrderId = table.Column<Guid>(type: "uuid", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    Rating = table.Column<int>(type: "integer", nullable: false),
                    Comment = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CustomerOrderReviews", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CustomerOrderReviews_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_CustomerOrderReviews_Kitchens_KitchenId",
                        column: x => x.KitchenId,
                        principalTable: "Kitchens",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_CustomerOrderReviews_Orders_OrderId",
                        column: x => x.OrderId,
                        principalTable: "Orders",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Same shape as CustomerOrderReviews but aimed at a required RiderId instead of a
            // nullable KitchenId, and with no IsReported or UpdatedAt. OrderId is uniquely indexed
            // later as well, giving at most one such review per order.
            migrationBuilder.CreateTable(
                name: "CustomerRiderReviews",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    CustomerId = table.Column<Guid>(type: "uuid", nullable: false),
                    OrderId = table.Column<Guid>(type: "uuid", nullable: true),
                    RiderId = table.Column<Guid>(type: "uuid", nullable: false),
                    Rating = table.Column<int>(type: "integer", nullable: false),
                    Comment = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CustomerRiderReviews", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CustomerRiderReviews_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_CustomerRiderReviews_Orders_OrderId",
                        column: x => x.OrderId,
                        principalTable: "Orders",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_CustomerRiderReviews_Riders_RiderId",
                        column: x => x.RiderId,
                        principalTable: "Riders",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // OrderId is required and uniquely indexed later, so each order has at most one
            // OrderDeals row, and the row carries no DealId column of its own.
            migrationBuilder.CreateTable(
                name: "OrderDeals",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Discount = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                    OrderId = table.Column<Guid>(type: "uuid", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_OrderDeals", x => x.Id);
                    table.ForeignKey(
                        name: "FK_OrderDeals_Orders_OrderId",
                        column: x => x.OrderId,
                        principalTable: "Orders",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // FoodItemName, SizeVariantName and UnitPrice are columns on this row, and FoodItemId
            // and SizeVariantId have no foreign key, so deleting or editing a food item leaves
            // existing order lines untouched. No line total is stored: for Quantity 3 and
            // UnitPrice 4.50 the total of 13.50 has to be computed from the two columns.
            migrationBuilder.CreateTable(
                name: "OrderFoodItems",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Discount = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                    GstTaxPercentage = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                    OrderId = table.Column<Guid>(type: "uuid", nullable: false),
                    SizeVariantId = table.Column<Guid>(type: "uuid", nullable: false),
                    UnitPrice = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                    FoodItemId = table.Column<Guid>(type: "uuid", nullable: false),
                    FoodItemName = table.Column<string>(type: "text", nullable: true),
                    Quantity = table.Column<int>(type: "integer", nullable: false),
                    SizeVariantName = table.Column<string>(type: "text", nullable: true),
                    Notes = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_OrderFoodItems", x => x.Id);
                    table.ForeignKey(
                        name: "FK_OrderFoodItems_Orders_OrderId",
                        column: x => x.OrderId,
                        principalTable: "Orders",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // ExpiryTime is an interval, a length of time and not a timestamp; adding 00:15 to a
            // CreatedAt of 12:00 yields 12:15. The OrderId index is not unique, so an order may
            // have several requests, and each restricts deleting the order.
            migrationBuilder.CreateTable(
                name: "OrderTimeRequests",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    OrderId = table.Column<Guid>(type: "uuid", nullable: false),
                    Status = table.Column<int>(type: "integer", nullable: false),
                    ExpiryTime = table.Column<TimeSpan>(type: "interval", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_OrderTimeRequests", x => x.Id);
                    table.ForeignKey(
                        name: "FK_OrderTimeRequests_Orders_OrderId",
                        column: x => x.OrderId,
                        principalTable: "Orders",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // OrderId is nullable and uniquely indexed later, allowing at most one transaction per
            // order and any number with no order. RefundAmount is required numeric(18,2), and the
            // database does not keep it at or below Amount. IsPaid and IsRefunded are independent
            // flags.
            migrationBuilder.CreateTable(
                name: "PaymentTransactions",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Amount = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                    InvoiceId = table.Column<string>(type: "text", nullable: true),
                    IsPaid = table.Column<bool>(type: "boolean", nullable: false),
                    IsRefunded = table.Column<bool>(type: "boolean", nullable: false),
                    OrderId = table.Column<Guid>(type: "uuid", nullable: true),
                    PaymentIntentId = table.Column<string>(type: "text", nullable: true),
                    PaymentType = table.Column<int>(type: "integer", nullable: false),
                    RefundAmount = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                    RefundDate = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    TransactionDate = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    UserId = table.Column<Guid>(type: "uuid", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PaymentTransactions", x => x.Id);
                    table.ForeignKey(
                        name: "FK_PaymentTransactions_Orders_OrderId",
                        column: x => x.OrderId,
                        principalTable: "Orders",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_PaymentTransactions_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Same keys as CustomerRiderReviews, each restricting, with a uniquely indexed
            // OrderId, but there is no Comment column, only an integer Rating.
            migrationBuilder.CreateTable(
                name: "RiderCustomerReviews",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    CustomerId = table.Column<Guid>(type: "uuid", nullable: false),
                    OrderId = table.Column<Guid>(type: "uuid", nullable: true),
                    RiderId = table.Column<Guid>(type: "uuid", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    Rating = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RiderCustomerReviews", x => x.Id);
                    table.ForeignKey(
                        name: "FK_RiderCustomerReviews_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_RiderCustomerReviews_Orders_OrderId",
                        column: x => x.OrderId,
                        principalTable: "Orders",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_RiderCustomerReviews_Riders_RiderId",
                        column: x => x.RiderId,
                        principalTable: "Riders",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Must follow Wallets and Orders. Amount is numeric(18,2) while BalanceUsed is
            // unbounded numeric. Wallets.Balance is a separate column, so the database does not
            // keep it equal to any sum of these rows.
            migrationBuilder.CreateTable(
                name: "WalletTransactions",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Amount = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                    BalanceUsed = table.Column<decimal>(type: "numeric", nullable: false),
                    Currency = table.Column<string>(type: "text", nullable: true),
                    Description = table.Column<string>(type: "text", nullable: true),
                    OrderId = table.Column<Guid>(type: "uuid", nullable: true),
                    Status = table.Column<int>(type: "integer", nullable: false),
                    StripeTransactionId = table.Column<string>(type: "text", nullable: true),
                    TransactionDate = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    TransactionType = table.Column<int>(type: "integer", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    WalletId = table.Column<Guid>(type: "uuid", nullable: false),
                    PaymentMethod = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_WalletTransactions", x => x.Id);
                    table.ForeignKey(
                        name: "FK_WalletTransactions_Orders_OrderId",
                        column: x => x.OrderId,
                        principalTable: "Orders",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_WalletTransactions_Wallets_WalletId",
                        column: x => x.WalletId,
                        principalTable: "Wallets",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Options restrict deletes of their section, and Amount is numeric(18,2), so 0.499 is
            // stored as 0.50.
            migrationBuilder.CreateTable(
                name: "FoodItemSectionOptions",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Amount = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                    FoodItemSectionId = table.Column<Guid>(type: "uuid", nullable: false),
                    Title = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_FoodItemSectionOptions", x => x.Id);
                    table.ForeignKey(
                        name: "FK_FoodItemSectionOptions_FoodItemSections_FoodItemSectionId",
                        column: x => x.FoodItemSectionId,
                        principalTable: "FoodItemSections",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // CustomerId and KitchenId are both nullable, so a like may name either, both or
            // neither; no check requires exactly one. No unique index stops the same customer
            // liking one review twice.
            migrationBuilder.CreateTable(
                name: "CustomerReviewToOrder_Likes",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    CustomerId = table.Column<Guid>(type: "uuid", nullable: true),
                    CustomerOrderReviewId = table.Column<Guid>(type: "uuid", nullable: false),
                    KitchenId = table.Column<Guid>(type: "uuid", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CustomerReviewToOrder_Likes", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CustomerReviewToOrder_Likes_CustomerOrderReviews_CustomerOr~",
                        column: x => x.CustomerOrderReviewId,
                        principalTable: "CustomerOrderReviews",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_CustomerReviewToOrder_Likes_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_CustomerReviewToOrder_Likes_Kitchens_KitchenId",
                        column: x => x.KitchenId,
                        principalTable: "Kitchens",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Same nullable CustomerId and KitchenId pair as the likes table. The
            // CustomerOrderReviewId index is not unique, so a review can have many replies, and
            // every reply restricts deleting its review.
            migrationBuilder.CreateTable(
                name: "ReplyTo_CustomerReviewToOrders",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    CustomerId = table.Column<Guid>(type: "uuid", nullable: true),
                    CustomerOrderReviewId = table.Column<Guid>(type: "uuid", nullable: false),
                    KitchenId = table.Column<Guid>(type: "uuid", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    Message = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ReplyTo_CustomerReviewToOrders", x => x.Id);
                    table.ForeignKey(
                        name: "FK_ReplyTo_CustomerReviewToOrders_CustomerOrderReviews_Custome~",
                        column: x => x.CustomerOrderReviewId,
                        principalTable: "CustomerOrderReviews",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_ReplyTo_CustomerReviewToOrders_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_ReplyTo_CustomerReviewToOrders_Kitchens_KitchenId",
                        column: x => x.KitchenId,
                        principalTable: "Kitchens",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // FoodItemSectionId has no foreign key and Title is held on the row. Restrict to
            // OrderFoodItems means sections must be deleted before the order line they belong to.
            migrationBuilder.CreateTable(
                name: "OrderFoodItemSections",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    OrderFoodItemId = table.Column<Guid>(type: "uuid", nullable: false),
                    Title = table.Column<string>(type: "text", nullable: true),
                    FoodItemSectionId = table.Column<Guid>(type: "uuid", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_OrderFoodItemSections", x => x.Id);
                    table.ForeignKey(
                        name: "FK_OrderFoodItemSections_OrderFoodItems_OrderFoodItemId",
                        column: x => x.OrderFoodItemId,
                        principalTable: "OrderFoodItems",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Created after ReplyTo_CustomerReviewToOrders because it references that table. All
            // three keys restrict, so a reply with likes cannot be deleted until its likes are
            // gone.
            migrationBuilder.CreateTable(
                name: "ReplyTo_CustomerReviewToOrder_Likes",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    CustomerId = table.Column<Guid>(type: "uuid", nullable: true),
                    KitchenId = table.Column<Guid>(type: "uuid", nullable: true),
                    ReplyTo_CustomerReviewToOrderId = table.Column<Guid>(type: "uuid", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ReplyTo_CustomerReviewToOrder_Likes", x => x.Id);
                    table.ForeignKey(
                        name: "FK_ReplyTo_CustomerReviewToOrder_Likes_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_ReplyTo_CustomerReviewToOrder_Likes_Kitchens_KitchenId",
                        column: x => x.KitchenId,
                        principalTable: "Kitchens",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_ReplyTo_CustomerReviewToOrder_Likes_ReplyTo_CustomerReviewT~",
                        column: x => x.ReplyTo_CustomerReviewToOrderId,
                        principalTable: "ReplyTo_CustomerReviewToOrders",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Last table, at the bottom of the order tree. To remove an order, rows must go
            // bottom-up: OrderFoodItemSectionOptions, then OrderFoodItemSections, then
            // OrderFoodItems, then the order itself, once its notifications, reviews, deals, time
            // requests and transactions are gone, because every link on that path restricts.
            migrationBuilder.CreateTable(
                name: "OrderFoodItemSectionOptions",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    FoodItemSectionOptionId = table.Column<Guid>(type: "uuid", nullable: false),
                    OrderFoodItemSectionId = table.Column<Guid>(type: "uuid", nullable: false),
                    UnitPrice = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                    Title = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_OrderFoodItemSectionOptions", x => x.Id);
                    table.ForeignKey(
                        name: "FK_OrderFoodItemSectionOptions_OrderFoodItemSections_OrderFood~",
                        column: x => x.OrderFoodItemSectionId,
                        principalTable: "OrderFoodItemSections",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Index creation starts only once every table exists. The non-unique indexes each
            // cover a foreign key column: PostgreSQL indexes primary keys but not referencing
            // columns, so without them a delete on a principal such as Users would scan each
            // dependent table to apply its Restrict or Cascade rule.
            migrationBuilder.CreateIndex(
                name: "IX_AdminNotifications_UserId",
                table: "AdminNotifications",
                column: "UserId");

            migrationBuilder.CreateIndex(
                name: "IX_AppCustomerNotifications_CustomerId",
                table: "AppCustomerNotifications",
                column: "CustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_AppCustomerNotifications_OrderId",
                table: "AppCustomerNotifications",
                column: "OrderId");

            migrationBuilder.CreateIndex(
                name: "IX_AppKitchenNotifications_KitchenId",
                table: "AppKitchenNotifications",
                column: "KitchenId");

            migrationBuilder.CreateIndex(
                name: "IX_AppKitchenNotifications_OrderId",
                table: "AppKitchenNotifications",
                column: "OrderId");

            migrationBuilder.CreateIndex(
                name: "IX_AppRiderNotifications_OrderId",
                table: "AppRiderNotifications",
                column: "OrderId");

            migrationBuilder.CreateIndex(
                name: "IX_AppRiderNotifications_RiderId",
                table: "AppRiderNotifications",
                column: "RiderId");

            migrationBuilder.CreateIndex(
                name: "IX_Banners_KitchenId",
                table: "Banners",
                column: "KitchenId");

            migrationBuilder.CreateIndex(
                name: "IX_Banners_UserId",
                table: "Banners",
                column: "UserId");

            // Besides speeding reads of a plan's features, this index lets the cascade from
            // BillingPlans find the rows to delete without scanning the whole table.
            migrationBuilder.CreateIndex(
                name: "IX_BillingPlanFeatures_BillingPlanId",
                table: "BillingPlanFeatures",
                column: "BillingPlanId");

            migrationBuilder.CreateIndex(
                name: "IX_Categories_KitchenId",
                table: "Categories",
                column: "KitchenId");

            migrationBuilder.CreateIndex(
                name: "IX_ClaimedPromotions_CustomerId",
                table: "ClaimedPromotions",
                column: "CustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_ClaimedPromotions_PromotionId",
                table: "ClaimedPromotions",
                column: "PromotionId");

            // Supports the cascade from Geofences into Coordinates; the DeliveryDistanceCharges
            // index below does the same for the other cascading child of Geofences.
            migrationBuilder.CreateIndex(
                name: "IX_Coordinates_GeofenceId",
                table: "Coordinates",
                column: "GeofenceId");

            migrationBuilder.CreateIndex(
                name: "IX_CustomerAddresses_CustomerId",
                table: "CustomerAddresses",
                column: "CustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_CustomerOrderReviews_CustomerId",
                table: "CustomerOrderReviews",
                column: "CustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_CustomerOrderReviews_KitchenId",
                table: "CustomerOrderReviews",
                column: "KitchenId");

            // Unique on OrderId: inserting a second review for the same order fails with a unique
            // violation, while rows with a null OrderId never collide with one another.
            migrationBuilder.CreateIndex(
                name: "IX_CustomerOrderReviews_OrderId",
                table: "CustomerOrderReviews",
                column: "OrderId",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_CustomerReviewToOrder_Likes_CustomerId",
                table: "CustomerReviewToOrder_Likes",
                column: "CustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_CustomerReviewToOrder_Likes_CustomerOrderReviewId",
                table: "CustomerReviewToOrder_Likes",
                column: "CustomerOrderReviewId");

            migrationBuilder.CreateIndex(
                name: "IX_CustomerReviewToOrder_Likes_KitchenId",
                table: "CustomerReviewToOrder_Likes",
                column: "KitchenId");

            migrationBuilder.CreateIndex(
                name: "IX_CustomerRiderReviews_CustomerId",
                table: "CustomerRiderReviews",
                column: "CustomerId");

            // Same rule for rider reviews: one review per non-null OrderId, any number with null.
            migrationBuilder.CreateIndex(
                name: "IX_CustomerRiderReviews_OrderId",
                table: "CustomerRiderReviews",
                column: "OrderId",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_CustomerRiderReviews_RiderId",
                table: "CustomerRiderReviews",
                column: "RiderId");

            migrationBuilder.CreateIndex(
                name: "IX_Customers_BlockById",
                table: "Customers",
                column: "BlockById");

            // Non-unique, so the database allows several customer rows for one user; compare the
            // unique Riders index further down.
            migrationBuilder.CreateIndex(
                name: "IX_Customers_UserId",
                table: "Customers",
                column: "UserId");

            migrationBuilder.CreateIndex(
                name: "IX_DealFoods_DealId",
                table: "DealFoods",
                column: "DealId");

            migrationBuilder.CreateIndex(
                name: "IX_Deals_KitchenId",
                table: "Deals",
                column: "KitchenId");

            migrationBuilder.CreateIndex(
                name: "IX_DeliveryDistanceCharges_GeofenceId",
                table: "DeliveryDistanceCharges",
                column: "GeofenceId");

            migrationBuilder.CreateIndex(
                name: "IX_FavouriteFoods_CustomerId",
                table: "FavouriteFoods",
                column: "CustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_FavouriteFoods_FoodItemId",
                table: "FavouriteFoods",
                column: "FoodItemId");

            migrationBuilder.CreateIndex(
                name: "IX_FavouriteKitchens_CustomerId",
                table: "FavouriteKitchens",
                column: "CustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_FavouriteKitchens_KitchenId",
                table: "FavouriteKitchens",
                column: "KitchenId");

            migrationBuilder.CreateIndex(
                name: "IX_FoodItem_Images_FoodItemId",
                table: "FoodItem_Images",
                column: "FoodItemId");

            // Used by the Restrict check when a category is deleted, which is also what decides
            // whether a cascading kitchen delete can proceed.
            migrationBuilder.CreateIndex(
                name: "IX_FoodItems_CategoryId",
                table: "FoodItems",
                column: "CategoryId");

            migrationBuilder.CreateIndex(
                name: "IX_FoodItemSectionOptions_FoodItemSectionId",
                table: "FoodItemSectionOptions",
                column: "FoodItemSectionId");

            migrationBuilder.CreateIndex(
                name: "IX_FoodItemSections_FoodItemId",
                table: "FoodItemSections",
                column: "FoodItemId");

            migrationBuilder.CreateIndex(
                name: "IX_KitchenComplaints_CustomerId",
                table: "KitchenComplaints",
                column: "CustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_KitchenComplaints_KitchenId",
                table: "KitchenComplaints",
                column: "KitchenId");

            // Supports the cascade from KitchenCustomerChats into its history rows; the
            // KitchenRiderChatHistories index below plays the same role for rider chats.
            migrationBuilder.CreateIndex(
                name: "IX_KitchenCustomerChatHistories_KitchenCustomerChatId",
                table: "KitchenCustomerChatHistories",
                column: "KitchenCustomerChatId");

            migrationBuilder.CreateIndex(
                name: "IX_KitchenCustomerChats_CustomerId",
                table: "KitchenCustomerChats",
                column: "CustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_KitchenCustomerChats_KitchenId",
                table: "KitchenCustomerChats",
                column: "KitchenId");

            migrationBuilder.CreateIndex(
                name: "IX_kitchenDocuments_KitchenId",
                table: "kitchenDocuments",
                column: "KitchenId");

            migrationBuilder.CreateIndex(
                name: "IX_KitchenImages_KitchenId",
                table: "KitchenImages",
                column: "KitchenId");

            migrationBuilder.CreateIndex(
                name: "IX_KitchenRiderChatHistories_KitchenRiderChatId",
                table: "KitchenRiderChatHistories",
                column: "KitchenRiderChatId");

            migrationBuilder.CreateIndex(
                name: "IX_KitchenRiderChats_KitchenId",
                table: "KitchenRiderChats",
                column: "KitchenId");

            migrationBuilder.CreateIndex(
                name: "IX_KitchenRiderChats_RiderId",
                table: "KitchenRiderChats",
                column: "RiderId");

            migrationBuilder.CreateIndex(
                name: "IX_Kitchens_BlockById",
                table: "Kitchens",
                column: "BlockById");

            migrationBuilder.CreateIndex(
                name: "IX_Kitchens_UserId",
                table: "Kitchens",
                column: "UserId");

            migrationBuilder.CreateIndex(
                name: "IX_Kitchens_VerifiedById",
                table: "Kitchens",
                column: "VerifiedById");

            migrationBuilder.CreateIndex(
                name: "IX_KitchenTimings_KitchenId",
                table: "KitchenTimings",
                column: "KitchenId");

            // Unique on a non-nullable OrderId, so every OrderDeals row names a distinct order and
            // a second row for an order is rejected.
            migrationBuilder.CreateIndex(
                name: "IX_OrderDeals_OrderId",
                table: "OrderDeals",
                column: "OrderId",
                unique: true);

            // The order line tree is indexed from the top down here and in the next two
            // statements, matching the bottom-up delete order the Restrict keys require.
            migrationBuilder.CreateIndex(
                name: "IX_OrderFoodItems_OrderId",
                table: "OrderFoodItems",
                column: "OrderId");

            migrationBuilder.CreateIndex(
                name: "IX_OrderFoodItemSectionOptions_OrderFoodItemSectionId",
                table: "OrderFoodItemSectionOptions",
                column: "OrderFoodItemSectionId");

            migrationBuilder.CreateIndex(
                name: "IX_OrderFoodItemSections_OrderFoodItemId",
                table: "OrderFoodItemSections",
                column: "OrderFoodItemId");

            // Five indexes on Orders, one per foreign key. The one on CustomerAddressId lets the
            // SetNull rule find the orders to update when an address is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_Orders_CustomerAddressId",
                table: "Orders",
                column: "CustomerAddressId");

            migrationBuilder.CreateIndex(
                name: "IX_Orders_CustomerId",
                table: "Orders",
                column: "CustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_Orders_KitchenId",
                table: "Orders",
                column: "KitchenId");

            migrationBuilder.CreateIndex(
                name: "IX_Orders_PromotionId",
                table: "Orders",
                column: "PromotionId");

            migrationBuilder.CreateIndex(
                name: "IX_Orders_RiderId",
                table: "Orders",
                column: "RiderId");

            migrationBuilder.CreateIndex(
                name: "IX_OrderTimeRequests_OrderId",
                table: "OrderTimeRequests",
                column: "OrderId");

            migrationBuilder.CreateIndex(
                name: "IX_PaymentMethods_UserId",
                table: "PaymentMethods",
                column: "UserId");

            // Unique on a nullable OrderId: at most one payment transaction per order, while
            // transactions without an order are unlimited.
            migrationBuilder.CreateIndex(
                name: "IX_PaymentTransactions_OrderId",
                table: "PaymentTransactions",
                column: "OrderId",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_PaymentTransactions_UserId",
                table: "PaymentTransactions",
                column: "UserId");

            migrationBuilder.CreateIndex(
                name: "IX_Promotions_KitchenId",
                table: "Promotions",
                column: "KitchenId");

            migrationBuilder.CreateIndex(
                name: "IX_Promotions_UserId",
                table: "Promotions",
                column: "UserId");

            migrationBuilder.CreateIndex(
                name: "IX_Refunds_KitchenId",
                table: "Refunds",
                column: "KitchenId");

            migrationBuilder.CreateIndex(
                name: "IX_ReplyTo_CustomerReviewToOrder_Likes_CustomerId",
                table: "ReplyTo_CustomerReviewToOrder_Likes",
                column: "CustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_ReplyTo_CustomerReviewToOrder_Likes_KitchenId",
                table: "ReplyTo_CustomerReviewToOrder_Likes",
                column: "KitchenId");

            // The index name is shortened with a trailing tilde to fit PostgreSQL's 63-character
            // identifier limit, the same way as the matching foreign key name.
            migrationBuilder.CreateIndex(
                name: "IX_ReplyTo_CustomerReviewToOrder_Likes_ReplyTo_CustomerReviewT~",
                table: "ReplyTo_CustomerReviewToOrder_Likes",
                column: "ReplyTo_CustomerReviewToOrderId");

            migrationBuilder.CreateIndex(
                name: "IX_ReplyTo_CustomerReviewToOrders_CustomerId",
                table: "ReplyTo_CustomerReviewToOrders",
                column: "CustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_ReplyTo_CustomerReviewToOrders_CustomerOrderReviewId",
                table: "ReplyTo_CustomerReviewToOrders",
                column: "CustomerOrderReviewId");

            migrationBuilder.CreateIndex(
                name: "IX_ReplyTo_CustomerReviewToOrders_KitchenId",
                table: "ReplyTo_CustomerReviewToOrders",
                column: "KitchenId");

            migrationBuilder.CreateIndex(
                name: "IX_RiderAvailabilityLogs_RiderId",
                table: "RiderAvailabilityLogs",
                column: "RiderId");

            migrationBuilder.CreateIndex(
                name: "IX_RiderComplaints_CustomerId",
                table: "RiderComplaints",
                column: "CustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_RiderComplaints_RiderId",
                table: "RiderComplaints",
                column: "RiderId");

            migrationBuilder.CreateIndex(
                name: "IX_RiderCustomerReviews_CustomerId",
                table: "RiderCustomerReviews",
                column: "CustomerId");

            // Third unique OrderId index on a review table, so each of the three review tables
            // holds at most one review per order.
            migrationBuilder.CreateIndex(
                name: "IX_RiderCustomerReviews_OrderId",
                table: "RiderCustomerReviews",
                column: "OrderId",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_RiderCustomerReviews_RiderId",
                table: "RiderCustomerReviews",
                column: "RiderId");

            migrationBuilder.CreateIndex(
                name: "IX_RiderDocuments_RiderId",
                table: "RiderDocuments",
                column: "RiderId");

            migrationBuilder.CreateIndex(
                name: "IX_Riders_BlockById",
                table: "Riders",
                column: "BlockById");

            // Unique on Riders.UserId: a second rider row for the same user is rejected, unlike
            // Customers and Kitchens, where UserId is not unique.
            migrationBuilder.CreateIndex(
                name: "IX_Riders_UserId",
                table: "Riders",
                column: "UserId",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_Riders_VerifiedById",
                table: "Riders",
                column: "VerifiedById");

            migrationBuilder.CreateIndex(
                name: "IX_RiderVehicles_RiderId",
                table: "RiderVehicles",
                column: "RiderId");

            // Supports the cascades from Modules and Roles into RoleModulePermissions; it speeds
            // lookups by ModuleId or RoleId but does not stop duplicate role and module pairs.
            migrationBuilder.CreateIndex(
                name: "IX_RoleModulePermissions_ModuleId",
                table: "RoleModulePermissions",
                column: "ModuleId");

            migrationBuilder.CreateIndex(
                name: "IX_RoleModulePermissions_RoleId",
                table: "RoleModulePermissions",
                column: "RoleId");

            migrationBuilder.CreateIndex(
                name: "IX_SizeVariants_FoodItemId",
                table: "SizeVariants",
                column: "FoodItemId");

            // Unique, so each user has at most one StripeAccounts row.
            migrationBuilder.CreateIndex(
                name: "IX_StripeAccounts_UserId",
                table: "StripeAccounts",
                column: "UserId",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_Taxes_UserId",
                table: "Taxes",
                column: "UserId");

            // Used by the Restrict check on FK_Users_Roles_RoleId whenever a role is deleted, as
            // well as by lookups of users by role.
            migrationBuilder.CreateIndex(
                name: "IX_Users_RoleId",
                table: "Users",
                column: "RoleId");

            // Unique, so each user has at most one wallet.
            migrationBuilder.CreateIndex(
                name: "IX_Wallets_UserId",
                table: "Wallets",
                column: "UserId",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_WalletTransactions_OrderId",
                table: "WalletTransactions",
                column: "OrderId");

            // Last index; WalletTransactions.WalletId is restricted, so this index also serves the
            // check made when a wallet is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_WalletTransactions_WalletId",
                table: "WalletTransactions",
                column: "WalletId");
        }
    }
}
