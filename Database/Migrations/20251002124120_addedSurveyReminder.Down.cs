/*
 * Rolls the database back from the addedSurveyReminder migration: EF Core calls Down when the
 * database is migrated to an earlier target, and it runs the steps in the order they are written.
 * Down removes the CustomerSurveyTracker and SurveySettings tables and the InboundOutboundId
 * column of CustomerSurvey. It then rewrites the Created_at value of a fixed set of seeded rows in
 * AspNetRoles, CategoryColors and CoverImages. Each call only queues an operation on the
 * MigrationBuilder, which EF Core turns into SQL. System is imported for DateTime.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Database.Migrations
{
    /// <inheritdoc />
    public partial class addedSurveyReminder : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping a table deletes all of its rows with it, and nothing here copies them
            // anywhere first, so that data is lost on rollback.
            migrationBuilder.DropTable(
                name: "CustomerSurveyTracker");

            // SurveySettings is dropped as a separate operation, after CustomerSurveyTracker.
            migrationBuilder.DropTable(
                name: "SurveySettings");

            // Removing InboundOutboundId discards whatever each CustomerSurvey row held in that
            // column, while the rest of the table and its rows stay in place.
            migrationBuilder.DropColumn(
                name: "InboundOutboundId",
                table: "CustomerSurvey");

            // Each UpdateData call targets one row, the one whose Id column equals keyValue, and
            // writes one literal into Created_at, leaving rows with other keys untouched. The key
            // is passed as a string for AspNetRoles and as an int for the other two tables.
            migrationBuilder.UpdateData(
                table: "AspNetRoles",
                keyColumn: "Id",
                keyValue: "9a1156c092d4",
                column: "Created_at",
                value: new DateTime(2025, 9, 29, 10, 23, 11, 892, DateTimeKind.Utc).AddTicks(3686));

            // One tick is 100 nanoseconds, so AddTicks(3682) adds 368.2 microseconds on top of the
            // 892 milliseconds. That gives the literal a sub-millisecond part that the DateTime
            // constructor alone cannot express.
            migrationBuilder.UpdateData(
                table: "AspNetRoles",
                keyColumn: "Id",
                keyValue: "a2cbd6671c55",
                column: "Created_at",
                value: new DateTime(2025, 9, 29, 10, 23, 11, 892, DateTimeKind.Utc).AddTicks(3682));

            // DateTimeKind.Utc marks each literal as a UTC time, and the same pattern is used for
            // every row below.
            migrationBuilder.UpdateData(
                table: "AspNetRoles",
                keyColumn: "Id",
                keyValue: "qQepZRgd1GFY",
                column: "Created_at",
                value: new DateTime(2025, 9, 29, 10, 23, 11, 892, DateTimeKind.Utc).AddTicks(3687));

            // The six CategoryColors rows, keys 1 through 6, get values that differ only in their
            // ticks. For example, 4271 versus 4272 is a gap of one tick, or 0.1 microseconds.
            migrationBuilder.UpdateData(
                table: "CategoryColors",
                keyColumn: "Id",
                keyValue: 1,
                column: "Created_at",
                value: new DateTime(2025, 9, 29, 10, 23, 11, 892, DateTimeKind.Utc).AddTicks(4271));

            migrationBuilder.UpdateData(
                table: "CategoryColors",
                keyColumn: "Id",
                keyValue: 2,
                column: "Created_at",
                value: new DateTime(2025, 9, 29, 10, 23, 11, 892, DateTimeKind.Utc).AddTicks(4272));

            migrationBuilder.UpdateData(
                table: "CategoryColors",
                keyColumn: "Id",
                keyValue: 3,
                column: "Created_at",
                value: new DateTime(2025, 9, 29, 10, 23, 11, 892, DateTimeKind.Utc).AddTicks(4274));

            migrationBuilder.UpdateData(
                table: "CategoryColors",
                keyColumn: "Id",
                keyValue: 4,
                column: "Created_at",
                value: new DateTime(2025, 9, 29, 10, 23, 11, 892, DateTimeKind.Utc).AddTicks(4275));

            migrationBuilder.UpdateData(
                table: "CategoryColors",
                keyColumn: "Id",
                keyValue: 5,
                column: "Created_at",
                value: new DateTime(2025, 9, 29, 10, 23, 11, 892, DateTimeKind.Utc).AddTicks(4276));

            migrationBuilder.UpdateData(
                table: "CategoryColors",
                keyColumn: "Id",
                keyValue: 6,
                column: "Created_at",
                value: new DateTime(2025, 9, 29, 10, 23, 11, 892, DateTimeKind.Utc).AddTicks(4277));

            // CoverImages keys 1 through 15 are each set by their own call. The calls are
            // independent, so no row's value is derived from another's.
            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 1,
                column: "Created_at",
                value: new DateTime(2025, 9, 29, 10, 23, 11, 892, DateTimeKind.Utc).AddTicks(4174));

            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 2,
                column: "Created_at",
                value: new DateTime(2025, 9, 29, 10, 23, 11, 892, DateTimeKind.Utc).AddTicks(4176));

            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 3,
                column: "Created_at",
                value: new DateTime(2025, 9, 29, 10, 23, 11, 892, DateTimeKind.Utc).AddTicks(4178));

            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 4,
                column: "Created_at",
                value: new DateTime(2025, 9, 29, 10, 23, 11, 892, DateTimeKind.Utc).AddTicks(4180));

            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 5,
                column: "Created_at",
                value: new DateTime(2025, 9, 29, 10, 23, 11, 892, DateTimeKind.Utc).AddTicks(4182));

            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 6,
                column: "Created_at",
                value: new DateTime(2025, 9, 29, 10, 23, 11, 892, DateTimeKind.Utc).AddTicks(4183));

            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 7,
                column: "Created_at",
                value: new DateTime(2025, 9, 29, 10, 23, 11, 892, DateTimeKind.Utc).AddTicks(4185));

            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 8,
                column: "Created_at",
                value: new DateTime(2025, 9, 29, 10, 23, 11, 892, DateTimeKind.Utc).AddTicks(4187));

            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 9,
                column: "Created_at",
                value: new DateTime(2025, 9, 29, 10, 23, 11, 892, DateTimeKind.Utc).AddTicks(4188));

            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 10,
                column: "Created_at",
                value: new DateTime(2025, 9, 29, 10, 23, 11, 892, DateTimeKind.Utc).AddTicks(4190));

            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 11,
                column: "Created_at",
                value: new DateTime(2025, 9, 29, 10, 23, 11, 892, DateTimeKind.Utc).AddTicks(4191));

            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 12,
                column: "Created_at",
                value: new DateTime(2025, 9, 29, 10, 23, 11, 892, DateTimeKind.Utc).AddTicks(4193));

            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 13,
                column: "Created_at",
                value: new DateTime(2025, 9, 29, 10, 23, 11, 892, DateTimeKind.Utc).AddTicks(4195));

            // Here the ticks jump from 4195 to 4203. Because every value is a literal, changing
            // one row means editing only its own call.
            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 14,
                column: "Created_at",
                value: new DateTime(2025, 9, 29, 10, 23, 11, 892, DateTimeKind.Utc).AddTicks(4203));

            // This is the last step of Down. After it returns, EF Core executes the queued
            // operations and removes this migration's entry from its migrations history table.
            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 15,
                column: "Created_at",
                value: new DateTime(2025, 9, 29, 10, 23, 11, 892, DateTimeKind.Utc).AddTicks(4205));
        }
    }
}
