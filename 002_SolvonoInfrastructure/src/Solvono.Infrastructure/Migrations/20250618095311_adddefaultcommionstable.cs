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
    }
}
