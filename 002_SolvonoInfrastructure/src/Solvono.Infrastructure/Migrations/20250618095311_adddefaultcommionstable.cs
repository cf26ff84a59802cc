/*
 * Creates the DefaultCommissions table, which holds kitchen, rider and service-fee commission
 * amounts with creation and update timestamps, using PostgreSQL column types. EF Core applies the
 * Up step when the database is migrated to this version.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Metadata;
using Solvono.Infrastructure.Data;
#nullable disable

namespace Solvono.Infrastructure.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250618095311_adddefaultcommionstable")]
    public partial class adddefaultcommionstable : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Every column is non-nullable, so each insert must supply all six values. The
            // numeric(18,2) columns keep two decimal places, so 12.345 is stored as 12.35.
            migrationBuilder.CreateTable(
                name: "DefaultCommissions",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    KitchenCommission = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                    RiderCommission = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                    ServiceFeeCommission = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false)
                },
                constraints: table =>
                {
                    // The key is Id alone, and the column declares no default, so each row's Guid
                    // comes from the inserting side.
                    table.PrimaryKey("PK_DefaultCommissions", x => x.Id);
                });
        }
    }
}
