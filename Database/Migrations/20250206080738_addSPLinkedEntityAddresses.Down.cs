/*
 * Rolls the database schema back when this migration is reverted. It removes the two link tables,
 * restores the singular name of the address-specialty join table along with its primary key and
 * index names, and writes fixed UTC Created_at values back onto seeded rows. The steps run in a
 * strict order. Constraints that carry the plural table name are dropped before the table is
 * renamed. The key, indexes and foreign keys are then rebuilt under names that match the singular
 * table.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using System;

#nullable disable

namespace Database.Migrations
{
    public partial class addSPLinkedEntityAddresses : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Both foreign keys carry the plural table name in their identifiers, so they come off
            // first. Left in place, they would keep the old naming after the rename, and the
            // AddForeignKey calls at the end would create a second pair of constraints on the same
            // columns.
            migrationBuilder.DropForeignKey(
                name: "FK_EntityAddressSpecialties_EntityAddress_EntityAddressId",
                table: "EntityAddressSpecialties");

            // The specialty-side constraint is removed for the same reason as the address-side
            // one. It is recreated at the end under its singular name.
            migrationBuilder.DropForeignKey(
                name: "FK_EntityAddressSpecialties_EntitySpecialties_EntitySpecialtyId",
                table: "EntityAddressSpecialties");

            // Removes the link tables, which destroys every row stored in them; rolling back again
            // does not restore that data. The specialties table is dropped before the address
            // table it is named after.
            migrationBuilder.DropTable(
                name: "SPLinkedEntityAddressSpecialties");

            migrationBuilder.DropTable(
                name: "SPLinkedEntityAddress");

            // The primary key is dropped before the rename so that it can be recreated as
            // PK_EntityAddressSpecialty. Renaming a table does not rename its constraints.
            migrationBuilder.DropPrimaryKey(
                name: "PK_EntityAddressSpecialties",
                table: "EntityAddressSpecialties");

            // Every later call on this table refers to it as EntityAddressSpecialty. Those calls
            // would fail if they ran before this rename.
            migrationBuilder.RenameTable(
                name: "EntityAddressSpecialties",
                newName: "EntityAddressSpecialty");

            // The table argument already uses the singular name because the rename above has run.
            // Only the index name changes; the indexed column stays the same.
            migrationBuilder.RenameIndex(
                name: "IX_EntityAddressSpecialties_EntitySpecialtyId",
                table: "EntityAddressSpecialty",
                newName: "IX_EntityAddressSpecialty_EntitySpecialtyId");

            // This index is renamed the same way, so the EntityAddressId index also matches the
            // singular table name.
            migrationBuilder.RenameIndex(
                name: "IX_EntityAddressSpecialties_EntityAddressId",
                table: "EntityAddressSpecialty",
                newName: "IX_EntityAddressSpecialty_EntityAddressId");

            // Puts the key back on the Id column. The table has no primary key between the
            // DropPrimaryKey above and this call.
            migrationBuilder.AddPrimaryKey(
                name: "PK_EntityAddressSpecialty",
                table: "EntityAddressSpecialty",
                column: "Id");

            // Each UpdateData sets one column on the single row whose key column equals keyValue.
            // Here it writes a fixed Created_at onto a seeded role row. AddTicks adds
            // 100-nanosecond ticks to the whole-second-plus-milliseconds value, so two rows built
            // from the same DateTime can still differ. For example, AddTicks(1443) and
            // AddTicks(1440) differ by 3 ticks, which is 300 nanoseconds.
            migrationBuilder.UpdateData(
                table: "AspNetRoles",
                keyColumn: "Id",
                keyValue: "9a1156c092d4",
                column: "Created_at",
                value: new DateTime(2025, 2, 6, 8, 0, 44, 341, DateTimeKind.Utc).AddTicks(1443));

            migrationBuilder.UpdateData(
                table: "AspNetRoles",
                keyColumn: "Id",
                keyValue: "a2cbd6671c55",
                column: "Created_at",
                value: new DateTime(2025, 2, 6, 8, 0, 44, 341, DateTimeKind.Utc).AddTicks(1440));

            migrationBuilder.UpdateData(
                table: "AspNetRoles",
                keyColumn: "Id",
                keyValue: "qQepZRgd1GFY",
                column: "Created_at",
                value: new DateTime(2025, 2, 6, 8, 0, 44, 341, DateTimeKind.Utc).AddTicks(1444));

            // The six CategoryColors rows, keyed by integers 1 through 6, get the same base
            // timestamp plus ascending tick offsets, from 2009 up to 2015. The values are
            // literals, so a rollback writes the same Created_at every time it runs.
            migrationBuilder.UpdateData(
                table: "CategoryColors",
                keyColumn: "Id",
                keyValue: 1,
                column: "Created_at",
                value: new DateTime(2025, 2, 6, 8, 0, 44, 341, DateTimeKind.Utc).AddTicks(2009));

            migrationBuilder.UpdateData(
                table: "CategoryColors",
                keyColumn: "Id",
                keyValue: 2,
                column: "Created_at",
                value: new DateTime(2025, 2, 6, 8, 0, 44, 341, DateTimeKind.Utc).AddTicks(2011));

            migrationBuilder.UpdateData(
                table: "CategoryColors",
                keyColumn: "Id",
                keyValue: 3,
                column: "Created_at",
                value: new DateTime(2025, 2, 6, 8, 0, 44, 341, DateTimeKind.Utc).AddTicks(2012));

            migrationBuilder.UpdateData(
                table: "CategoryColors",
                keyColumn: "Id",
                keyValue: 4,
                column: "Created_at",
                value: new DateTime(2025, 2, 6, 8, 0, 44, 341, DateTimeKind.Utc).AddTicks(2013));

            migrationBuilder.UpdateData(
                table: "CategoryColors",
                keyColumn: "Id",
                keyValue: 5,
                column: "Created_at",
                value: new DateTime(2025, 2, 6, 8, 0, 44, 341, DateTimeKind.Utc).AddTicks(2014));

            migrationBuilder.UpdateData(
                table: "CategoryColors",
                keyColumn: "Id",
                keyValue: 6,
                column: "Created_at",
                value: new DateTime(2025, 2, 6, 8, 0, 44, 341, DateTimeKind.Utc).AddTicks(2015));

            // The fifteen CoverImages rows, keyed by integers 1 through 15, follow the same
            // pattern. Their tick offsets rise from 1924 to 1955 in step with the key. If one of
            // these keys matches no row, that single update changes nothing.
            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 1,
                column: "Created_at",
                value: new DateTime(2025, 2, 6, 8, 0, 44, 341, DateTimeKind.Utc).AddTicks(1924));

            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 2,
                column: "Created_at",
                value: new DateTime(2025, 2, 6, 8, 0, 44, 341, DateTimeKind.Utc).AddTicks(1927));

            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 3,
                column: "Created_at",
                value: new DateTime(2025, 2, 6, 8, 0, 44, 341, DateTimeKind.Utc).AddTicks(1929));

            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 4,
                column: "Created_at",
                value: new DateTime(2025, 2, 6, 8, 0, 44, 341, DateTimeKind.Utc).AddTicks(1930));

            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 5,
                column: "Created_at",
                value: new DateTime(2025, 2, 6, 8, 0, 44, 341, DateTimeKind.Utc).AddTicks(1932));

            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 6,
                column: "Created_at",
                value: new DateTime(2025, 2, 6, 8, 0, 44, 341, DateTimeKind.Utc).AddTicks(1934));

            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 7,
                column: "Created_at",
                value: new DateTime(2025, 2, 6, 8, 0, 44, 341, DateTimeKind.Utc).AddTicks(1936));

            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 8,
                column: "Created_at",
                value: new DateTime(2025, 2, 6, 8, 0, 44, 341, DateTimeKind.Utc).AddTicks(1937));

            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 9,
                column: "Created_at",
                value: new DateTime(2025, 2, 6, 8, 0, 44, 341, DateTimeKind.Utc).AddTicks(1939));

            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 10,
                column: "Created_at",
                value: new DateTime(2025, 2, 6, 8, 0, 44, 341, DateTimeKind.Utc).AddTicks(1940));

            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 11,
                column: "Created_at",
                value: new DateTime(2025, 2, 6, 8, 0, 44, 341, DateTimeKind.Utc).AddTicks(1942));

            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 12,
                column: "Created_at",
                value: new DateTime(2025, 2, 6, 8, 0, 44, 341, DateTimeKind.Utc).AddTicks(1944));

            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 13,
                column: "Created_at",
                value: new DateTime(2025, 2, 6, 8, 0, 44, 341, DateTimeKind.Utc).AddTicks(1946));

            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 14,
                column: "Created_at",
                value: new DateTime(2025, 2, 6, 8, 0, 44, 341, DateTimeKind.Utc).AddTicks(1953));

            migrationBuilder.UpdateData(
                table: "CoverImages",
                keyColumn: "Id",
                keyValue: 15,
                column: "Created_at",
                value: new DateTime(2025, 2, 6, 8, 0, 44, 341, DateTimeKind.Utc).AddTicks(1955));

            // The constraint is recreated only after the rename and the new primary key, so its
            // name and table argument both use the singular form. With cascade delete, removing an
            // EntityAddress row also removes every join row whose EntityAddressId points to it.
            migrationBuilder.AddForeignKey(
                name: "FK_EntityAddressSpecialty_EntityAddress_EntityAddressId",
                table: "EntityAddressSpecialty",
                column: "EntityAddressId",
                principalTable: "EntityAddress",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            // The matching constraint toward EntitySpecialties. Its principal table keeps its
            // plural name, so only the dependent half of the identifier changes. Cascade delete
            // here removes join rows when their specialty row is deleted.
            migrationBuilder.AddForeignKey(
                name: "FK_EntityAddressSpecialty_EntitySpecialties_EntitySpecialtyId",
                table: "EntityAddressSpecialty",
                column: "EntitySpecialtyId",
                principalTable: "EntitySpecialties",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
        }
    }
}
