/*
 * Restructures the address–specialty link schema and adds tables that tie a UserEntities row, held
 * in ServiceProviderId, to an entity address and to specialties at that address. Up first strips
 * the foreign keys and primary key from EntityAddressSpecialty, renames the table and its indexes
 * to the plural EntityAddressSpecialties, then puts the key back under the new name. It then
 * creates SPLinkedEntityAddress and its child table SPLinkedEntityAddressSpecialties, rewrites
 * Created_at on seeded rows, and adds indexes. The old table's two foreign keys are re-created
 * only at the very end, under names that match the new table name.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250206080738_addSPLinkedEntityAddresses")]
    public partial class addSPLinkedEntityAddresses : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Both foreign keys carry the old table name in their constraint names, so they are
            // dropped here and re-added at the end of Up under new names rather than left behind
            // with stale names after the rename.
            migrationBuilder.DropForeignKey(
                name: "FK_EntityAddressSpecialty_EntityAddress_EntityAddressId",
                table: "EntityAddressSpecialty");

            migrationBuilder.DropForeignKey(
                name: "FK_EntityAddressSpecialty_EntitySpecialties_EntitySpecialtyId",
                table: "EntityAddressSpecialty");

            // The primary key is dropped only so it can be re-created as
            // PK_EntityAddressSpecialties after the rename; the table has no key between this step
            // and the AddPrimaryKey call below.
            migrationBuilder.DropPrimaryKey(
                name: "PK_EntityAddressSpecialty",
                table: "EntityAddressSpecialty");

            // Renaming keeps the existing rows and columns in place, so no data is copied between
            // tables.
            migrationBuilder.RenameTable(
                name: "EntityAddressSpecialty",
                newName: "EntityAddressSpecialties");

            // Indexes are renamed, not dropped and rebuilt, so the index data is kept. The table
            // argument must already be the new name because the rename above has run.
            migrationBuilder.RenameIndex(
                name: "IX_EntityAddressSpecialty_EntitySpecialtyId",
                table: "EntityAddressSpecialties",
                newName: "IX_EntityAddressSpecialties_EntitySpecialtyId");

            migrationBuilder.RenameIndex(
                name: "IX_EntityAddressSpecialty_EntityAddressId",
                table: "EntityAddressSpecialties",
                newName: "IX_EntityAddressSpecialties_EntityAddressId");

            // The key stays on the single Id column, so the pair of EntityAddressId and
            // EntitySpecialtyId is not made unique by this key.
            migrationBuilder.AddPrimaryKey(
                name: "PK_EntityAddressSpecialties",
                table: "EntityAddressSpecialties",
                column: "Id");

            // This table must exist before SPLinkedEntityAddressSpecialties is created, because
            // that table's foreign keys point at it.
            migrationBuilder.CreateTable(
                name: "SPLinkedEntityAddress",
                columns: table => new
                {
                    Id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    EntityAddressId = table.Column<long>(type: "bigint", nullable: false),
                    ServiceProviderId = table.Column<long>(type: "bigint", nullable: false),
                    UserEntityId = table.Column<long>(type: "bigint", nullable: true),
                    Created_at = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Updated_at = table.Column<DateTime>(type: "datetime2", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SPLinkedEntityAddress", x => x.Id);
                    // With Restrict, deleting an EntityAddress row fails while any link row still
                    // points to it, so link rows must be removed first.
                    table.ForeignKey(
                        name: "FK_SPLinkedEntityAddress_EntityAddress_EntityAddressId",
                        column: x => x.EntityAddressId,
                        principalTable: "EntityAddress",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // ServiceProviderId and UserEntityId both reference UserEntities. Restrict
                    // here blocks deleting a user entity that is still used as the provider on a
                    // link row.
                    table.ForeignKey(
                        name: "FK_SPLinkedEntityAddress_UserEntities_ServiceProviderId",
                        column: x => x.ServiceProviderId,
                        principalTable: "UserEntities",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // NoAction, like Restrict, leaves dependent rows in place and makes the
                    // database reject the delete of a referenced user entity.
                    table.ForeignKey(
                        name: "FK_SPLinkedEntityAddress_UserEntities_UserEntityId",
                        column: x => x.UserEntityId,
                        principalTable: "UserEntities",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.NoAction);
                });

            // Each row here attaches one EntitySpecialties row to one SPLinkedEntityAddress row,
            // so one linked address can carry many specialties.
            migrationBuilder.CreateTable(
                name: "SPLinkedEntityAddressSpecialties",
                columns: table => new
                {
                    Id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    SPLinkedEntityAddressId = table.Column<long>(type: "bigint", nullable: false),
                    ServiceProviderSpecialtyId = table.Column<long>(type: "bigint", nullable: false),
                    SPLinkedEntityAddressId1 = table.Column<long>(type: "bigint", nullable: true),
                    Created_at = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Updated_at = table.Column<DateTime>(type: "datetime2", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SPLinkedEntityAddressSpecialties", x => x.Id);
                    // ServiceProviderSpecialtyId references EntitySpecialties, so a specialty that
                    // any link row uses cannot be deleted.
                    table.ForeignKey(
                        name: "FK_SPLinkedEntityAddressSpecialties_EntitySpecialties_ServiceProviderSpecialtyId",
                        column: x => x.ServiceProviderSpecialtyId,
                        principalTable: "EntitySpecialties",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // With Restrict, a linked address with specialty rows cannot be deleted until
                    // those rows are removed.
                    table.ForeignKey(
                        name: "FK_SPLinkedEntityAddressSpecialties_SPLinkedEntityAddress_SPLinkedEntityAddressId",
                        column: x => x.SPLinkedEntityAddressId,
                        principalTable: "SPLinkedEntityAddress",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_SPLinkedEntityAddressSpecialties_SPLinkedEntityAddress_SPLinkedEntityAddressId1",
                        column: x => x.SPLinkedEntityAddressId1,
                        principalTable: "SPLinkedEntityAddress",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.NoAction);
                });

            // Each UpdateData call sets Created_at on one seeded row, found by its key, to a fixed
            // UTC value. Values are written as a base DateTime plus ticks; one tick is 100
            // nanoseconds, so AddTicks(3069) adds 306.9 microseconds.
            migrationBuilder.UpdateData(
                table: "AspNetRoles",
                keyColumn: "Id",
                keyValue: "9a1156c092d4",
                column: "Created_at",
                value: new DateTime(2025, 2, 6, 8, 7, 37, 357, DateTimeKind.Utc).AddTicks(3069));

            migrationBuilder.UpdateData(
                table: "AspNetRoles",
                keyColumn: "Id",
                keyValue: "a2cbd6671c55",
                column: "Created_at",
                value: new DateTime(2025, 2, 6, 8, 7, 37, 357, DateTimeKind.Utc).AddTicks(3065));

            migrationBuilder.UpdateData(
                table: "AspNetRoles",
                keyColumn: "Id",
                keyValue: "qQepZRgd1GFY",
                column: "Created_at",
                value: new DateTime(2025, 2, 6, 8, 7, 37, 357, DateTimeKind.Utc).AddTicks(3070));

            // CategoryColors rows with keys 1 through 6 each get their own tick offset, 3535 to
            // 3541, so the stored values differ only below the millisecond.
            migrationBuilder.UpdateData(
                table: "CategoryColors",
                keyColumn: "Id",
                keyValue: 1,
                column: "Created_at",
                value: new DateTime(2025, 2, 6, 8, 7, 37, 357, DateTimeKind.Utc).AddTicks(3535));

            migrationBuilder.UpdateData(
                table: "CategoryColors",
                keyColumn: "Id",
                keyValue: 2,
                column: "Created_at",
                value: new DateTime(2025, 2, 6, 8, 7, 37, 357, DateTimeKind.Utc).AddTicks(3536));

            migrationBuilder.UpdateData(
                table: "CategoryColors",
                keyColumn: "Id",
                keyValue: 3,
                column: "Created_at",
                value: new DateTime(2025, 2, 6, 8, 7, 37, 357, DateTimeKind.Utc).AddTicks(3538));

            migrationBuilder.UpdateData(
                table: "CategoryColors",
                keyColumn: "Id",
                keyValue: 4,
                column: "Created_at",
                value: new DateTime(2025, 2, 6, 8, 7, 37, 357, DateTimeKind.Utc).AddTicks(3539));

            migrationBuilder.UpdateData(
                table: "CategoryColors",
                keyColumn: "Id",
                keyValue: 5,
                column: "Created_at",
                value: new DateTime(2025, 2, 6, 8, 7, 37, 357, DateTimeKind.Utc).AddTicks(3540));

            migrationBuilder.UpdateData(
                table: "CategoryColors",
                keyColumn: "Id",
                keyValue: 6,
                column: "Created_at",
                value: new DateTime(2025, 2, 6, 8, 7, 37, 357, DateTimeKind.Utc).AddTicks(3541));

            // CoverImages rows with keys 1 through 15 are updated the same way. Key 14 jumps to
            // 3478 from 3469 for key 13, so the offsets do not rise by a fixed step.
            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 1,
                column: "Created_at",
                value: new DateTime(2025, 2, 6, 8, 7, 37, 357, DateTimeKind.Utc).AddTicks(3449));

            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 2,
                column: "Created_at",
                value: new DateTime(2025, 2, 6, 8, 7, 37, 357, DateTimeKind.Utc).AddTicks(3451));

            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 3,
                column: "Created_at",
                value: new DateTime(2025, 2, 6, 8, 7, 37, 357, DateTimeKind.Utc).AddTicks(3453));

            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 4,
                column: "Created_at",
                value: new DateTime(2025, 2, 6, 8, 7, 37, 357, DateTimeKind.Utc).AddTicks(3455));

            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 5,
                column: "Created_at",
                value: new DateTime(2025, 2, 6, 8, 7, 37, 357, DateTimeKind.Utc).AddTicks(3456));

            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 6,
                column: "Created_at",
                value: new DateTime(2025, 2, 6, 8, 7, 37, 357, DateTimeKind.Utc).AddTicks(3458));

            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 7,
                column: "Created_at",
                value: new DateTime(2025, 2, 6, 8, 7, 37, 357, DateTimeKind.Utc).AddTicks(3460));

            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 8,
                column: "Created_at",
                value: new DateTime(2025, 2, 6, 8, 7, 37, 357, DateTimeKind.Utc).AddTicks(3461));

            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 9,
                column: "Created_at",
                value: new DateTime(2025, 2, 6, 8, 7, 37, 357, DateTimeKind.Utc).AddTicks(3463));

            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 10,
                column: "Created_at",
                value: new DateTime(2025, 2, 6, 8, 7, 37, 357, DateTimeKind.Utc).AddTicks(3464));

            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 11,
                column: "Created_at",
                value: new DateTime(2025, 2, 6, 8, 7, 37, 357, DateTimeKind.Utc).AddTicks(3466));

            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 12,
                column: "Created_at",
                value: new DateTime(2025, 2, 6, 8, 7, 37, 357, DateTimeKind.Utc).AddTicks(3468));

            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 13,
                column: "Created_at",
                value: new DateTime(2025, 2, 6, 8, 7, 37, 357, DateTimeKind.Utc).AddTicks(3469));

            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 14,
                column: "Created_at",
                value: new DateTime(2025, 2, 6, 8, 7, 37, 357, DateTimeKind.Utc).AddTicks(3478));

            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 15,
                column: "Created_at",
                value: new DateTime(2025, 2, 6, 8, 7, 37, 357, DateTimeKind.Utc).AddTicks(3480));

            // One index is created for each foreign key column of the new tables, so lookups by
            // that column are indexed, and so are the checks the database runs when a referenced
            // row is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_SPLinkedEntityAddress_EntityAddressId",
                table: "SPLinkedEntityAddress",
                column: "EntityAddressId");

            // Separate indexes on ServiceProviderId and UserEntityId let each reference to
            // UserEntities be searched on its own.
            migrationBuilder.CreateIndex(
                name: "IX_SPLinkedEntityAddress_ServiceProviderId",
                table: "SPLinkedEntityAddress",
                column: "ServiceProviderId");

            migrationBuilder.CreateIndex(
                name: "IX_SPLinkedEntityAddress_UserEntityId",
                table: "SPLinkedEntityAddress",
                column: "UserEntityId");

            // These indexes are created after both new tables exist, since each names a column of
            // SPLinkedEntityAddressSpecialties.
            migrationBuilder.CreateIndex(
                name: "IX_SPLinkedEntityAddressSpecialties_ServiceProviderSpecialtyId",
                table: "SPLinkedEntityAddressSpecialties",
                column: "ServiceProviderSpecialtyId");

            migrationBuilder.CreateIndex(
                name: "IX_SPLinkedEntityAddressSpecialties_SPLinkedEntityAddressId",
                table: "SPLinkedEntityAddressSpecialties",
                column: "SPLinkedEntityAddressId");

            migrationBuilder.CreateIndex(
                name: "IX_SPLinkedEntityAddressSpecialties_SPLinkedEntityAddressId1",
                table: "SPLinkedEntityAddressSpecialties",
                column: "SPLinkedEntityAddressId1");

            // The key dropped at the start of Up is re-added here under the plural table name.
            // With Cascade, deleting an EntityAddress row also deletes its
            // EntityAddressSpecialties rows. SPLinkedEntityAddress uses Restrict on the same
            // principal, so an address that still has link rows cannot be deleted at all.
            migrationBuilder.AddForeignKey(
                name: "FK_EntityAddressSpecialties_EntityAddress_EntityAddressId",
                table: "EntityAddressSpecialties",
                column: "EntityAddressId",
                principalTable: "EntityAddress",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            // Cascade here means deleting an EntitySpecialties row removes its address–specialty
            // rows. The Restrict key from SPLinkedEntityAddressSpecialties still blocks the delete
            // while any of its rows use that specialty.
            migrationBuilder.AddForeignKey(
                name: "FK_EntityAddressSpecialties_EntitySpecialties_EntitySpecialtyId",
                table: "EntityAddressSpecialties",
                column: "EntitySpecialtyId",
                principalTable: "EntitySpecialties",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
        }
    }
}
