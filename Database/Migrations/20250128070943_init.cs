using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Database.Migrations
{
    // No steps of its own: the program makes the schema at start with EnsureCreated.
    public partial class init
    {
        /// <summary>
        /// Empty body, so applying this migration leaves the database as it is.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
        }
    }
}
