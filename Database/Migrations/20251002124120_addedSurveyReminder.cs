/*
 * Applies one schema step in Up: it adds a required bigint InboundOutboundId to the CustomerSurvey
 * table, creates CustomerSurveyTracker for scheduled survey sends and SurveySettings for reminder
 * settings tied to a tenant, and sets Created_at to fixed values on seeded rows of AspNetRoles,
 * CategoryColors and CoverImages. The steps run in the order written, and the order matters.
 * SurveySettings must exist before its TenantId index is created at the end. The foreign key also
 * needs the Tenant table to already exist. The DbContext and Migration attributes bind this class
 * to ApplicationDbContext and give the ID that Entity Framework uses to sort and record applied
 * migrations.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20251002124120_addedSurveyReminder")]
    public partial class addedSurveyReminder : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is not nullable and has a default of 0L, so every existing CustomerSurvey
            // row gets 0 when the column is added. Later inserts that leave the value out also get
            // 0, never NULL.
            migrationBuilder.AddColumn<long>(
                name: "InboundOutboundId",
                table: "CustomerSurvey",
                type: "bigint",
                nullable: false,
                defaultValue: 0L);

            // Each row is one planned send: ScheduledSendTime keeps its UTC offset as
            // datetimeoffset, IsSent starts as a required bit, and SentAt is the only nullable
            // column, so rows not yet sent can hold NULL there. Phase is free text capped at 50
            // characters.
            migrationBuilder.CreateTable(
                name: "CustomerSurveyTracker",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CustomerSurveyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    InboundOutboundId = table.Column<long>(type: "bigint", nullable: false),
                    SurveyToken = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    UserId = table.Column<int>(type: "int", nullable: false),
                    Phase = table.Column<string>(type: "nvarchar(50)", nullable: false),
                    ScheduledSendTime = table.Column<DateTimeOffset>(type: "datetimeoffset", nullable: false),
                    IsSent = table.Column<bool>(type: "bit", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    SentAt = table.Column<DateTime>(type: "datetime2", nullable: true)
                },
                constraints: table =>
                {
                    // The Guid key has no database default or identity, so inserting code must
                    // supply Id. Only a primary key is declared here. CustomerSurveyId,
                    // InboundOutboundId and UserId are therefore not checked by the database
                    // against any other table.
                    table.PrimaryKey("PK_CustomerSurveyTracker", x => x.Id);
                });

            // Unlike the tracker, this table uses a bigint identity key and a required foreign key
            // to Tenant. RemindAfterHours and ReminderType are both stored as nvarchar(50) text,
            // so any numeric meaning of RemindAfterHours must be parsed by the reading code.
            migrationBuilder.CreateTable(
                name: "SurveySettings",
                columns: table => new
                {
                    Id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    TenantId = table.Column<int>(type: "int", nullable: false),
                    UserId = table.Column<int>(type: "int", nullable: false),
                    RemindAfterHours = table.Column<string>(type: "nvarchar(50)", nullable: false),
                    ReminderType = table.Column<string>(type: "nvarchar(50)", nullable: false),
                    SurveyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true)
                },
                constraints: table =>
                {
                    // Identity "1, 1" means seed 1 and increment 1: the first inserted row gets Id
                    // 1 and the next gets 2. Inserts must not set Id explicitly.
                    table.PrimaryKey("PK_SurveySettings", x => x.Id);
                    // Cascade means deleting a Tenant row also deletes every SurveySettings row
                    // whose TenantId points at it. A TenantId with no matching Tenant.Id is
                    // rejected on insert or update.
                    table.ForeignKey(
                        name: "FK_SurveySettings_Tenant_TenantId",
                        column: x => x.TenantId,
                        principalTable: "Tenant",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Rewrites Created_at on an existing AspNetRoles row, matched by its string Id. The
            // value is built with DateTimeKind.Utc, but the datetime2 column stores no kind or
            // offset. Readers therefore get back an unspecified-kind DateTime unless the model
            // converts it.
            migrationBuilder.UpdateData(
                table: "AspNetRoles",
                keyColumn: "Id",
                keyValue: "9a1156c092d4",
                column: "Created_at",
                value: new DateTime(2025, 10, 2, 12, 41, 19, 54, DateTimeKind.Utc).AddTicks(321));

            // AddTicks adds 100-nanosecond units, so 318 ticks places this value 31.8 microseconds
            // after the base second-and-millisecond value.
            migrationBuilder.UpdateData(
                table: "AspNetRoles",
                keyColumn: "Id",
                keyValue: "a2cbd6671c55",
                column: "Created_at",
                value: new DateTime(2025, 10, 2, 12, 41, 19, 54, DateTimeKind.Utc).AddTicks(318));

            migrationBuilder.UpdateData(
                table: "AspNetRoles",
                keyColumn: "Id",
                keyValue: "qQepZRgd1GFY",
                column: "Created_at",
                value: new DateTime(2025, 10, 2, 12, 41, 19, 54, DateTimeKind.Utc).AddTicks(322));

            // CategoryColors rows with keys 1 through 6 get the same base time plus 884 to 889
            // ticks, one more tick per key. This keeps each stored value distinct.
            migrationBuilder.UpdateData(
                table: "CategoryColors",
                keyColumn: "Id",
                keyValue: 1,
                column: "Created_at",
                value: new DateTime(2025, 10, 2, 12, 41, 19, 54, DateTimeKind.Utc).AddTicks(884));

            migrationBuilder.UpdateData(
                table: "CategoryColors",
                keyColumn: "Id",
                keyValue: 2,
                column: "Created_at",
                value: new DateTime(2025, 10, 2, 12, 41, 19, 54, DateTimeKind.Utc).AddTicks(885));

            migrationBuilder.UpdateData(
                table: "CategoryColors",
                keyColumn: "Id",
                keyValue: 3,
                column: "Created_at",
                value: new DateTime(2025, 10, 2, 12, 41, 19, 54, DateTimeKind.Utc).AddTicks(886));

            migrationBuilder.UpdateData(
                table: "CategoryColors",
                keyColumn: "Id",
                keyValue: 4,
                column: "Created_at",
                value: new DateTime(2025, 10, 2, 12, 41, 19, 54, DateTimeKind.Utc).AddTicks(887));

            migrationBuilder.UpdateData(
                table: "CategoryColors",
                keyColumn: "Id",
                keyValue: 5,
                column: "Created_at",
                value: new DateTime(2025, 10, 2, 12, 41, 19, 54, DateTimeKind.Utc).AddTicks(888));

            migrationBuilder.UpdateData(
                table: "CategoryColors",
                keyColumn: "Id",
                keyValue: 6,
                column: "Created_at",
                value: new DateTime(2025, 10, 2, 12, 41, 19, 54, DateTimeKind.Utc).AddTicks(889));

            // CoverImages rows with keys 1 through 15 are updated one statement each, with the
            // same base time and small increasing tick offsets. Example: 739 ticks is 73.9
            // microseconds past the base.
            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 1,
                column: "Created_at",
                value: new DateTime(2025, 10, 2, 12, 41, 19, 54, DateTimeKind.Utc).AddTicks(739));

            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 2,
                column: "Created_at",
                value: new DateTime(2025, 10, 2, 12, 41, 19, 54, DateTimeKind.Utc).AddTicks(741));

            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 3,
                column: "Created_at",
                value: new DateTime(2025, 10, 2, 12, 41, 19, 54, DateTimeKind.Utc).AddTicks(743));

            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 4,
                column: "Created_at",
                value: new DateTime(2025, 10, 2, 12, 41, 19, 54, DateTimeKind.Utc).AddTicks(744));

            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 5,
                column: "Created_at",
                value: new DateTime(2025, 10, 2, 12, 41, 19, 54, DateTimeKind.Utc).AddTicks(746));

            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 6,
                column: "Created_at",
                value: new DateTime(2025, 10, 2, 12, 41, 19, 54, DateTimeKind.Utc).AddTicks(747));

            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 7,
                column: "Created_at",
                value: new DateTime(2025, 10, 2, 12, 41, 19, 54, DateTimeKind.Utc).AddTicks(749));

            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 8,
                column: "Created_at",
                value: new DateTime(2025, 10, 2, 12, 41, 19, 54, DateTimeKind.Utc).AddTicks(750));

            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 9,
                column: "Created_at",
                value: new DateTime(2025, 10, 2, 12, 41, 19, 54, DateTimeKind.Utc).AddTicks(751));

            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 10,
                column: "Created_at",
                value: new DateTime(2025, 10, 2, 12, 41, 19, 54, DateTimeKind.Utc).AddTicks(753));

            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 11,
                column: "Created_at",
                value: new DateTime(2025, 10, 2, 12, 41, 19, 54, DateTimeKind.Utc).AddTicks(754));

            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 12,
                column: "Created_at",
                value: new DateTime(2025, 10, 2, 12, 41, 19, 54, DateTimeKind.Utc).AddTicks(755));

            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 13,
                column: "Created_at",
                value: new DateTime(2025, 10, 2, 12, 41, 19, 54, DateTimeKind.Utc).AddTicks(757));

            // The offset rises from 757 to 764 ticks here rather than by one or two. These are the
            // stored values, so any reader that compares these timestamps sees that gap.
            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 14,
                column: "Created_at",
                value: new DateTime(2025, 10, 2, 12, 41, 19, 54, DateTimeKind.Utc).AddTicks(764));

            // This is the last seeded-row update. After it, only the index on the newly created
            // SurveySettings table remains.
            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 15,
                column: "Created_at",
                value: new DateTime(2025, 10, 2, 12, 41, 19, 54, DateTimeKind.Utc).AddTicks(766));

            // This index is non-unique, so a tenant may have many SurveySettings rows. It covers
            // TenantId for lookups by tenant and for the cascade deletes from Tenant. It must
            // follow the CreateTable for SurveySettings, because the table has to exist first.
            migrationBuilder.CreateIndex(
                name: "IX_SurveySettings_TenantId",
                table: "SurveySettings",
                column: "TenantId");
        }
    }
}
