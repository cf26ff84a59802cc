using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations;

#nullable disable

namespace Solvono.Infrastructure.Migrations
{
    /// <inheritdoc />
    public partial class Initial : Migration
    {
    }
}
