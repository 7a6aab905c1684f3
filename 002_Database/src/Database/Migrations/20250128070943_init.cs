using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Database.Migrations
{
    // The first commit shipped this migration's attributes only; the schema is made with EnsureCreated.
    public partial class init
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
        }
    }
}
